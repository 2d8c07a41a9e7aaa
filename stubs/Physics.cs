// Stand-in for the Godot 4 engine, which no registry here serves: plain physics. Box, sphere and
// capsule shapes (a capsule taken as its box) meet rays in their own space; areas watch other
// objects' origins; character bodies move as a point at the bottom of their shapes.
using System;
using System.Collections.Generic;
using System.Linq;
using Godot.Collections;

namespace Godot
{
	public partial class Shape3D : Resource
	{
		/// <summary>Half size of the box that the shape is tested as; zero for shapes that only hold data.</summary>
		internal virtual Vector3 Extents => Vector3.Zero;

		internal virtual bool Contains(Vector3 point) =>
			Mathf.Abs(point.X) <= Extents.X && Mathf.Abs(point.Y) <= Extents.Y && Mathf.Abs(point.Z) <= Extents.Z;

		/// <summary>First entry of the segment into the shape, as a fraction of it; none from inside.</summary>
		internal virtual bool Raycast(Vector3 from, Vector3 to, out float fraction, out Vector3 normal)
		{
			fraction = 0f;
			normal = Vector3.Zero;
			if (Extents == Vector3.Zero || (Mathf.Abs(from.X) < Extents.X && Mathf.Abs(from.Y) < Extents.Y && Mathf.Abs(from.Z) < Extents.Z))
				return false;
			float enter = float.NegativeInfinity, leave = float.PositiveInfinity;
			var dir = to - from;
			for (int axis = 0; axis < 3; axis++)
			{
				if (Mathf.Abs(dir[axis]) < 1e-9f)
				{
					if (Mathf.Abs(from[axis]) >= Extents[axis]) return false;
					continue;
				}
				float t1 = (-Extents[axis] - from[axis]) / dir[axis], t2 = (Extents[axis] - from[axis]) / dir[axis];
				if (t1 > t2) (t1, t2) = (t2, t1);
				if (t1 > enter)
				{
					enter = t1;
					normal = Vector3.Zero;
					normal[axis] = -Mathf.Sign(dir[axis]);
				}
				leave = Mathf.Min(leave, t2);
			}
			if (enter > leave || enter < 0f || enter > 1f) return false;
			fraction = enter;
			return true;
		}
	}

	public partial class BoxShape3D : Shape3D
	{
		public Vector3 Size { get; set; } = Vector3.One;
		internal override Vector3 Extents => Size / 2f;
	}

	public partial class CapsuleShape3D : Shape3D
	{
		public float Radius { get; set; } = 0.5f;
		public float Height { get; set; } = 2f;
		internal override Vector3 Extents => new(Radius, Height / 2f, Radius);
	}

	public partial class SphereShape3D : Shape3D
	{
		public float Radius { get; set; } = 0.5f;
		internal override Vector3 Extents => new(Radius, Radius, Radius);
		internal override bool Contains(Vector3 point) => point.Length() <= Radius;

		internal override bool Raycast(Vector3 from, Vector3 to, out float fraction, out Vector3 normal)
		{
			fraction = 0f;
			normal = Vector3.Zero;
			var dir = to - from;
			float a = dir.Dot(dir), b = 2f * from.Dot(dir), c = from.Dot(from) - Radius * Radius;
			float discriminant = b * b - 4f * a * c;
			if (c < 0f || discriminant < 0f || a == 0f) return false;
			fraction = (-b - Mathf.Sqrt(discriminant)) / (2f * a);
			normal = (from + dir * fraction).Normalized();
			return fraction >= 0f && fraction <= 1f;
		}
	}

	/// <summary>Holds its height data only; nothing collides with it here.</summary>
	public partial class HeightMapShape3D : Shape3D
	{
		public int MapWidth { get; set; }
		public int MapDepth { get; set; }
		public float[] MapData { get; set; }
	}

	/// <summary>Nothing collides with it here.</summary>
	public partial class ConcavePolygonShape3D : Shape3D { }

	public partial class CollisionShape3D : Node3D
	{
		public Shape3D Shape { get; set; }
		public bool Disabled { get; set; }
	}

	public partial class CollisionObject3D : Node3D
	{
		private readonly Rid rid = RidSource.New();
		public uint CollisionLayer { get; set; } = 1;
		public uint CollisionMask { get; set; } = 1;
		public Rid GetRid() => rid;

		internal IEnumerable<CollisionShape3D> Shapes() =>
			GetChildren().OfType<CollisionShape3D>().Where(s => !s.Disabled && s.Shape != null);
	}

	public partial class StaticBody3D : CollisionObject3D { }

	public partial class Area3D : CollisionObject3D
	{
		private readonly HashSet<CollisionObject3D> inside = new();
		public bool Monitoring { get; set; } = true;
		public bool Monitorable { get; set; } = true;
		public event Action<Node3D> BodyEntered, BodyExited;
		public event Action<Area3D> AreaEntered, AreaExited;

		/// <summary>Emits entered and exited for the objects whose origin came into or left its shapes.</summary>
		internal void Watch(List<CollisionObject3D> candidates)
		{
			if (!Monitoring && inside.Count == 0) return;
			var shapes = Shapes().Select(s => (s.Shape, Inverse: s.GlobalTransform.AffineInverse())).ToList();
			var now = new HashSet<CollisionObject3D>();
			foreach (var o in candidates)
				if (Monitoring && o != this && (o is not Area3D area || area.Monitorable)
					&& shapes.Any(s => s.Shape.Contains(s.Inverse * o.GlobalPosition)))
					now.Add(o);
			foreach (var o in now) if (!inside.Contains(o)) Notify(o, true);
			foreach (var o in inside.ToArray()) if (!now.Contains(o)) Notify(o, false);
		}

		private void Notify(CollisionObject3D other, bool entered)
		{
			if (entered) inside.Add(other); else inside.Remove(other);
			if (other is Area3D area)
			{
				(entered ? AreaEntered : AreaExited)?.Invoke(area);
				EmitSignal(entered ? "area_entered" : "area_exited", area);
			}
			else
			{
				(entered ? BodyEntered : BodyExited)?.Invoke(other);
				EmitSignal(entered ? "body_entered" : "body_exited", other);
			}
		}
	}

	public partial class CharacterBody3D : CollisionObject3D
	{
		private bool onFloor;
		public Vector3 Velocity { get; set; }
		public Vector3 UpDirection { get; set; } = Vector3.Up;
		public bool IsOnFloor() => onFloor;

		private Vector3 Foot => new(0, Shapes().Select(s => s.Position.Y - s.Shape.Extents.Y).DefaultIfEmpty(0).Min(), 0);

		/// <summary>Moves by Velocity over the frame, stopping on static bodies and sliding along them.</summary>
		public void MoveAndSlide()
		{
			bool wasOnFloor = onFloor;
			onFloor = false;
			// A foot sunk into a floor, as after the body's shape grew, is lifted back onto it.
			if (Cast(-UpDirection, out var sunk, UpDirection))
				GlobalPosition = (Vector3)sunk["position"] - Foot + UpDirection * 0.001f;
			var motion = Velocity * (float)SceneTree.FrameTime;
			for (int i = 0; i < 4 && motion.LengthSquared() > 1e-12f; i++)
			{
				if (!Cast(motion, out var hit))
				{
					GlobalPosition += motion;
					break;
				}
				var normal = (Vector3)hit["normal"];
				var travel = (Vector3)hit["position"] - (GlobalPosition + Foot);
				GlobalPosition += travel + normal * 0.001f;
				onFloor |= normal.Dot(UpDirection) > 0.7f;
				motion -= travel;
				motion -= normal * motion.Dot(normal);
				Velocity -= normal * Mathf.Min(Velocity.Dot(normal), 0f);
			}
			// Floor snap: a body that was on the floor and does not move up stays on it.
			if (!onFloor && wasOnFloor && Velocity.Dot(UpDirection) <= 0f && Cast(-UpDirection * 0.1f, out var floor)
				&& ((Vector3)floor["normal"]).Dot(UpDirection) > 0.7f)
			{
				GlobalPosition = (Vector3)floor["position"] - Foot + UpDirection * 0.001f;
				onFloor = true;
			}
		}

		/// <summary>
		/// Returns nothing in this stub, unlike Godot, which returns a KinematicCollision3D or
		/// null.
		/// </summary>
		public void MoveAndCollide(Vector3 motion)
		{
			if (Cast(motion, out var hit))
				GlobalPosition = (Vector3)hit["position"] - Foot + (Vector3)hit["normal"] * 0.001f;
			else
				GlobalPosition += motion;
		}

		private bool Cast(Vector3 motion, out Dictionary hit, Vector3 start = default)
		{
			var foot = GlobalPosition + Foot + start;
			// Only static bodies stop a character body in this stub, while Godot's character
			// bodies also collide with rigid and other character bodies.
			hit = GetWorld3D().DirectSpaceState.Cast(foot, foot + motion, CollisionMask, o => o is StaticBody3D && o != this);
			return hit.Count != 0;
		}
	}

	public partial class RigidBody3D : CollisionObject3D
	{
		public Vector3 LinearVelocity { get; set; }
		public Vector3 AngularVelocity { get; set; }
		public Vector3 ConstantForce { get; set; }
		public float Mass { get; set; } = 1f;
		/// <summary>
		/// The position argument is ignored here, so an off-centre impulse adds no spin, unlike
		/// Godot.
		/// </summary>
		public void ApplyImpulse(Vector3 impulse, Vector3 position = default) => LinearVelocity += impulse / Mass;
		/// <summary>
		/// Torque impulses are divided by mass here, while Godot uses the inverse inertia.
		/// </summary>
		public void ApplyTorqueImpulse(Vector3 impulse) => AngularVelocity += impulse / Mass;

		/// <summary>
		/// Rigid bodies in this stub pass through every shape, unlike Godot's, which collide.
		/// </summary>
		internal void Integrate(float delta)
		{
			LinearVelocity += (ConstantForce / Mass + Vector3.Down * 9.8f) * delta;
			var global = GlobalTransform;
			global.Origin += LinearVelocity * delta;
			if (AngularVelocity != Vector3.Zero)
				global.Basis = new Basis(AngularVelocity.Normalized(), AngularVelocity.Length() * delta) * global.Basis;
			GlobalTransform = global;
		}
	}

	public partial class RayCast3D : Node3D
	{
		private bool colliding;
		public Vector3 TargetPosition { get; set; } = new(0, -1, 0);
		public uint CollisionMask { get; set; } = 1;
		public bool IsColliding() => colliding;

		internal void Update()
		{
			var parent = GetParent();
			colliding = GetWorld3D().DirectSpaceState.Cast(GlobalPosition, GlobalTransform * TargetPosition, CollisionMask,
				o => o is not Area3D && o != parent).Count != 0;
		}
	}

	public partial class PhysicsRayQueryParameters3D : GodotObject
	{
		public Vector3 From { get; set; }
		public Vector3 To { get; set; }
		public uint CollisionMask { get; set; } = uint.MaxValue;
		public Array<Rid> Exclude { get; set; } = new();
		public bool CollideWithBodies { get; set; } = true;
		public bool CollideWithAreas { get; set; }
	}

	public partial class PhysicsDirectSpaceState3D : GodotObject
	{
		private readonly SceneTree tree;
		internal PhysicsDirectSpaceState3D(SceneTree sceneTree) => tree = sceneTree;

		private IEnumerable<CollisionObject3D> Objects => tree.Nodes.OfType<CollisionObject3D>().Where(o => !o.freed);

		public Dictionary IntersectRay(PhysicsRayQueryParameters3D parameters) =>
			Cast(parameters.From, parameters.To, parameters.CollisionMask,
				o => (o is Area3D ? parameters.CollideWithAreas : parameters.CollideWithBodies) && !parameters.Exclude.Contains(o.GetRid()));

		/// <summary>Nearest hit of the segment on the enabled shapes of the objects in the mask that pass the filter.</summary>
		internal Dictionary Cast(Vector3 from, Vector3 to, uint mask, Func<CollisionObject3D, bool> filter)
		{
			var result = new Dictionary();
			float best = float.MaxValue;
			foreach (var o in Objects)
			{
				if ((o.CollisionLayer & mask) == 0 || !filter(o)) continue;
				foreach (var shape in o.Shapes())
				{
					var global = shape.GlobalTransform;
					var local = global.AffineInverse();
					if (!shape.Shape.Raycast(local * from, local * to, out float fraction, out var normal) || fraction >= best) continue;
					best = fraction;
					result["position"] = from + (to - from) * fraction;
					result["normal"] = (global.Basis.Inverse().Transposed() * normal).Normalized();
					result["collider"] = o;
					result["rid"] = o.GetRid();
				}
			}
			return result;
		}

		/// <summary>The physics step: rigid bodies move, ray casts update, areas report what came in or left.</summary>
		internal void Step(double delta)
		{
			var objects = Objects.ToList();
			foreach (var body in objects.OfType<RigidBody3D>()) body.Integrate((float)delta);
			foreach (var ray in tree.Nodes.OfType<RayCast3D>()) ray.Update();
			var byMask = new System.Collections.Generic.Dictionary<uint, List<CollisionObject3D>>();
			foreach (var area in objects.OfType<Area3D>())
			{
				if (!byMask.TryGetValue(area.CollisionMask, out var candidates))
					byMask[area.CollisionMask] = candidates = objects.FindAll(o => (o.CollisionLayer & area.CollisionMask) != 0);
				area.Watch(candidates);
			}
		}
	}
}
