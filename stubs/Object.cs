// Stand-in for the Godot 4 engine, which no registry here serves: objects, signals, calls by name,
// the scene tree with its frame loop, timers, deferred calls and frees.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot
{
	/// <summary>Hands out GodotSharp's own Rid values, each with a new id.</summary>
	internal static class RidSource
	{
		private static ulong last;

		internal static Rid New()
		{
			ulong id = ++last;
			return Unsafe.As<ulong, Rid>(ref id);
		}
	}

	public class GodotObject
	{
		private readonly Dictionary<string, List<Action<object[]>>> connections = new();
		internal bool freed;
		public const int NotificationPredelete = 1;

		public virtual void _Notification(int what) { }

		public object Call(string method, params object[] args)
		{
			var info = FindMethod(method, args.Length);
			if (info == null)
			{
				Console.Error.WriteLine($"ERROR: method '{method}' not found on {GetType().Name}");
				return null;
			}
			var parameters = info.GetParameters();
			var full = new object[parameters.Length];
			for (int i = 0; i < full.Length; i++)
				full[i] = i < args.Length ? ByName.To(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
			return info.Invoke(this, BindingFlags.DoNotWrapExceptions, null, full, null);
		}

		public void CallDeferred(string method, params object[] args) => SceneTree.Current.Defer(() => Call(method, args));

		public bool HasMethod(string method) => FindMethod(method, -1) != null;

		private MethodInfo FindMethod(string name, int argCount)
		{
			foreach (var candidate in new[] { name, ByName.Pascal(name) })
				foreach (var m in GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
				{
					var ps = m.GetParameters();
					if (m.Name == candidate && !m.IsGenericMethodDefinition
						&& (argCount < 0 || (argCount <= ps.Length && ps.Skip(argCount).All(p => p.IsOptional))))
						return m;
				}
			return null;
		}

		/// <summary>Sets a field or property by name, private [Export] fields included, as a scene file would.</summary>
		public void Set(string property, object value)
		{
			// An unknown name throws MissingMemberException in this stub, unlike Godot, whose Set
			// leaves the object unchanged.
			var member = FindMember(property);
			if (member is FieldInfo f) f.SetValue(this, ByName.To(value, f.FieldType));
			else if (member is PropertyInfo p) p.SetValue(this, ByName.To(value, p.PropertyType));
			else throw new MissingMemberException(GetType().Name, property);
		}

		public object Get(string property)
		{
			var member = FindMember(property);
			return member is FieldInfo f ? f.GetValue(this) : (member as PropertyInfo)?.GetValue(this);
		}

		private MemberInfo FindMember(string name)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			for (var type = GetType(); type != null; type = type.BaseType)
				foreach (var candidate in new[] { name, ByName.Pascal(name) })
				{
					MemberInfo m = type.GetField(candidate, flags) ?? (MemberInfo)type.GetProperty(candidate, flags);
					if (m != null) return m;
				}
			return null;
		}

		/// <summary>Connects a signal to a method of target by name, as a scene file does.</summary>
		public void Connect(string signal, GodotObject target, string method) => Listen(signal, args => target.Call(method, args));

		internal void Listen(string signal, Action<object[]> action)
		{
			if (!connections.TryGetValue(signal, out var list)) connections[signal] = list = new();
			list.Add(action);
		}

		internal void EmitSignal(string signal, params object[] args)
		{
			if (connections.TryGetValue(signal, out var list))
				foreach (var action in list.ToArray()) action(args);
		}

		/// <summary>Awaitable that resumes when source emits signal, unless this object was freed by then.</summary>
		public SignalAwaiter ToSignal(GodotObject source, string signal)
		{
			var awaiter = new SignalAwaiter();
			Action<object[]> once = null;
			once = args =>
			{
				source.connections[signal].Remove(once);
				if (!freed) awaiter.Complete(args);
			};
			source.Listen(signal, once);
			return awaiter;
		}
	}

	public class SignalAwaiter : INotifyCompletion
	{
		private Action continuation;
		private object[] result;
		public bool IsCompleted { get; private set; }
		public SignalAwaiter GetAwaiter() => this;
		public object[] GetResult() => result;
		public void OnCompleted(Action action) => continuation = action;

		internal void Complete(object[] args)
		{
			result = args;
			IsCompleted = true;
			continuation?.Invoke();
		}
	}

	/// <summary>Conversions for values handed over by name (calls, Set, resource files).</summary>
	internal static class ByName
	{
		public static string Pascal(string snake) =>
			string.Concat(snake.Split('_', StringSplitOptions.RemoveEmptyEntries).Select(w => char.ToUpperInvariant(w[0]) + w[1..]));

		public static object To(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value)) return value;
			if (type.IsEnum) return Enum.ToObject(type, value);
			return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public partial class Node : GodotObject
	{
		private static int unnamed;
		private readonly List<Node> children = new();
		private readonly HashSet<string> groups = new();
		private Node parent;
		internal SceneTree tree;
		private bool isReady;
		public string Name { get; set; }

		public virtual void _Ready() { }
		public virtual void _Process(double delta) { }
		public virtual void _PhysicsProcess(double delta) { }
		public virtual void _Input(InputEvent @event) { }

		public void AddChild(Node node)
		{
			// Sibling names are not made unique in this stub, unlike Godot, which renames a
			// clashing child; GetNode then finds only the first of them.
			node.Name ??= $"@{node.GetType().Name}@{++unnamed}";
			node.parent = this;
			children.Add(node);
			if (tree == null) return;
			node.Enter(tree);
			node.MakeReady();
		}

		public void RemoveChild(Node node)
		{
			children.Remove(node);
			node.parent = null;
			if (tree != null) node.Exit();
		}

		private void Enter(SceneTree sceneTree)
		{
			tree = sceneTree;
			tree.Changed();
			EnteredTree();
			foreach (var child in children.ToArray()) child.Enter(sceneTree);
		}

		internal virtual void EnteredTree() { }

		private void Exit()
		{
			tree.Changed();
			tree = null;
			foreach (var child in children) child.Exit();
		}

		private void MakeReady()
		{
			foreach (var child in children.ToArray()) child.MakeReady();
			if (isReady || tree == null) return;
			isReady = true;
			_Ready();
		}

		public Node GetChild(int idx, bool includeInternal = false) => children[idx < 0 ? children.Count + idx : idx];
		public T GetChild<T>(int idx, bool includeInternal = false) where T : class => (T)(object)GetChild(idx);
		public Godot.Collections.Array<Node> GetChildren() => new(children);
		public Node GetParent() => parent;
		public T GetParent<T>() where T : class => (T)(object)parent;
		public T GetNode<T>(string path) where T : class => (T)(object)GetNode(path);

		public Node GetNode(string path)
		{
			Node current = this;
			var parts = path.Split('/');
			if (path.StartsWith('/'))
			{
				current = tree.Root;
				parts = parts.Skip(2).ToArray();
			}
			foreach (var part in parts)
			{
				current = part switch
				{
					"" or "." => current,
					".." => current.parent,
					_ => current.children.FirstOrDefault(c => c.Name == part),
				};
				// A missing node throws here, unlike Godot, which prints an error and returns
				// null.
				if (current == null) throw new InvalidOperationException($"Node not found: \"{path}\" from {Name}");
			}
			return current;
		}

		public string GetPath() => parent == null ? "/" + Name : parent.GetPath() + "/" + Name;
		public void AddToGroup(string group) => groups.Add(group);
		public bool IsInGroup(string group) => groups.Contains(group);
		public bool IsInsideTree() => tree != null;
		public SceneTree GetTree() => tree;
		public Viewport GetViewport() => tree?.Root;
		public void QueueFree() => (tree ?? SceneTree.Current).FreeLater(this);

		internal void Free()
		{
			freed = true;
			_Notification(NotificationPredelete);
			foreach (var child in children) child.Free();
		}

		internal IEnumerable<Node> Descendants()
		{
			yield return this;
			foreach (var child in children)
				foreach (var node in child.Descendants()) yield return node;
		}
	}

	public partial class Viewport : Node
	{
		internal Camera3D camera;
		public Camera3D GetCamera3D() => camera;
		/// <summary>
		/// This is a fixed rect the size of Godot's default 1152 by 648 window, whatever the real
		/// window or stretch settings are.
		/// </summary>
		public Rect2 GetVisibleRect() => new(0, 0, 1152, 648);
	}

	public partial class Window : Viewport { }

	public partial class World3D : GodotObject
	{
		public Rid Scenario { get; } = RidSource.New();
		public PhysicsDirectSpaceState3D DirectSpaceState { get; internal init; }
	}

	public partial class SceneTree : GodotObject
	{
		public static SceneTree Current { get; private set; }
		public const double FrameTime = 1.0 / 60.0;
		public Window Root { get; } = new() { Name = "root" };
		internal readonly World3D World;
		private readonly List<SceneTreeTimer> timers = new();
		private readonly Queue<Action> deferred = new();
		private readonly List<Node> toFree = new();
		private List<Node> nodes;

		public SceneTree()
		{
			Current = this;
			World = new World3D { DirectSpaceState = new PhysicsDirectSpaceState3D(this) };
			Input.Reset();
			Root.tree = this;
		}

		internal void Changed() => nodes = null;

		/// <summary>Every node in the tree, parents before children.</summary>
		internal List<Node> Nodes => nodes ??= Root.Descendants().ToList();

		/// <summary>
		/// Only timeSec counts in this stub: the timer counts down once per frame whatever
		/// processInPhysics, processAlways or ignoreTimeScale say, unlike Godot.
		/// </summary>
		public SceneTreeTimer CreateTimer(double timeSec, bool processAlways = true, bool processInPhysics = false, bool ignoreTimeScale = false)
		{
			var timer = new SceneTreeTimer { TimeLeft = timeSec };
			timers.Add(timer);
			return timer;
		}

		internal void Defer(Action action) => deferred.Enqueue(action);
		internal void FreeLater(Node node) { if (!toFree.Contains(node)) toFree.Add(node); }

		/// <summary>Runs one frame of 1/60 s: physics process, physics step, process, timers, deferred calls, frees.</summary>
		public void ProcessFrame()
		{
			foreach (var node in Nodes.ToArray()) if (Live(node)) node._PhysicsProcess(FrameTime);
			World.DirectSpaceState.Step(FrameTime);
			foreach (var node in Nodes.ToArray()) if (Live(node)) node._Process(FrameTime);
			foreach (var player in Nodes.OfType<AudioStreamPlayer>().ToArray()) player.Advance(FrameTime);
			foreach (var timer in timers.ToArray())
			{
				timer.TimeLeft -= FrameTime;
				if (timer.TimeLeft > 1e-9) continue;
				timers.Remove(timer);
				timer.EmitSignal("timeout");
			}
			while (deferred.Count > 0) deferred.Dequeue()();
			foreach (var node in toFree.ToArray())
			{
				node.GetParent()?.RemoveChild(node);
				node.Free();
			}
			toFree.Clear();
		}

		private static bool Live(Node node) => node.IsInsideTree() && !node.freed;
	}

	public partial class SceneTreeTimer : GodotObject
	{
		public double TimeLeft { get; set; }

		public static class SignalName
		{
			public const string Timeout = "timeout";
		}
	}

	public static class Engine
	{
		/// <summary>
		/// This is always 60 in this stub, unlike Godot, which measures the frames actually drawn.
		/// </summary>
		public static double GetFramesPerSecond() => Math.Round(1.0 / SceneTree.FrameTime);
	}

	public static class GD
	{
		public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));
		public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);
	}

	public partial class RandomNumberGenerator : GodotObject
	{
		private readonly Random random = new();
		public float Randf() => random.NextSingle();
		public float RandfRange(float from, float to) => from + random.NextSingle() * (to - from);
		public int RandiRange(int from, int to) => random.Next(from, to + 1);
	}
}

namespace Godot.Collections
{
	public class Array<T> : List<T>
	{
		public Array() { }
		public Array(IEnumerable<T> items) : base(items) { }
	}

	public class Dictionary : System.Collections.Generic.Dictionary<object, object> { }
}
