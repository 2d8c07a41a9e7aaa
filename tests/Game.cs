using System;
using System.IO;
using Godot;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A scene built by the start's own code, under a new scene tree, run frame by frame.</summary>
public class Game
{
	public readonly SceneTree Tree = new();
	public readonly Node World;

	public Game(bool arena = false)
	{
		Detach();
		World = arena ? Scenes.ArenaScene() : Scenes.MainScene();
		Tree.Root.AddChild(World);
	}

	public T Get<T>(string path) where T : class => World.GetNode<T>(path);

	/// <summary>The game's async void methods run on no synchronization context, so a test does not wait for them.</summary>
	private static void Detach() => System.Threading.SynchronizationContext.SetSynchronizationContext(null);

	public void Frames(int count)
	{
		Detach();
		for (int i = 0; i < count; i++) Tree.ProcessFrame();
	}

	public void Seconds(double seconds) => Frames((int)Math.Round(seconds * 60));

	public static void Press(string action, bool pressed = true)
	{
		Detach();
		Input.ParseInputEvent(new InputEventAction { Action = action, Pressed = pressed });
	}

	public static void Release(string action) => Press(action, false);

	public static void Tap(string action)
	{
		Press(action);
		Release(action);
	}

	public static void Mouse(float dx, float dy) => Input.ParseInputEvent(new InputEventMouseMotion { Relative = new Vector2(dx, dy) });

	/// <summary>What the code printed while the action ran.</summary>
	public static string Printed(Action action)
	{
		var saved = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try { action(); }
		finally { Console.SetOut(saved); }
		return output.ToString();
	}

	public static StaticBody3D Wall(Node parent, Vector3 position, Vector3 size, uint layer)
	{
		var wall = new StaticBody3D { Name = "TestWall", CollisionLayer = layer, Position = position };
		wall.AddChild(new CollisionShape3D { Shape = new BoxShape3D { Size = size } });
		parent.AddChild(wall);
		return wall;
	}
}
