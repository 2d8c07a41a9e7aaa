// The start: does the engine's part. Builds the main or arena scene, adds it under the stand-in's
// root and runs frames from commands, one a line: press ACTION, release ACTION, mouse DX DY,
// wait N (N frames, then a status line). With no commands given it plays a short sequence.
using System;
using System.Globalization;
using System.Linq;
using Godot;

// Top-level statements keep one SceneTree and one built scene for the whole run. Each press,
// release or mouse line becomes an event that Input.ParseInputEvent records and hands to every
// node at once. Each wait line then runs that many frames, so scripts act on the new state during
// those frames. frame counts every processed frame. MainStatus or ArenaStatus read nodes back by
// the paths that Scenes gives them, so those names must stay in step with Scenes.cs.
bool arena = args.Contains("arena");
var tree = new SceneTree();
var world = arena ? Scenes.ArenaScene() : Scenes.MainScene();
tree.Root.AddChild(world);
int frame = 0;

const string walkAndShoot = "wait 30\npress ui_up\nwait 40\npress ui_sprint\nwait 60\nrelease ui_sprint\nrelease ui_up\nwait 30\n"
	+ "press ui_accept\nrelease ui_accept\nwait 15\nwait 45\nmouse 40 0\nwait 20\npress ui_focus\nwait 30\npress ui_shoot\nwait 120\n"
	+ "release ui_shoot\nwait 10\npress ui_reload\nrelease ui_reload\nwait 200\npress ui_alter\nrelease ui_alter\nwait 30\n"
	+ "press ui_shoot\nwait 1\nrelease ui_shoot\nwait 30\nrelease ui_focus\nwait 30";
// Input is read only when it is redirected, so an interactive run does not block on the keyboard;
// input that is only whitespace falls back to the built-in sequence.
var input = Console.IsInputRedirected ? Console.In.ReadToEnd() : "";
var lines = (input.Trim().Length > 0 ? input : walkAndShoot).Split('\n');

foreach (var line in lines)
{
	var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	if (words.Length == 0) continue;
	switch (words[0])
	{
		case "press":
		case "release":
			Input.ParseInputEvent(new InputEventAction { Action = words[1], Pressed = words[0] == "press" });
			break;
		case "mouse":
			Input.ParseInputEvent(new InputEventMouseMotion { Relative = new Vector2(Number(words[1]), Number(words[2])) });
			break;
		case "wait":
			// A wait always prints a status line, even wait 0. frame is never reset, so wait 30
			// then wait 40 prints [30] and then [70].
			for (int i = int.Parse(words[1]); i > 0; i--, frame++) tree.ProcessFrame();
			Console.WriteLine(arena ? ArenaStatus() : MainStatus());
			break;
		default:
			Console.Error.WriteLine("unknown command: " + line);
			break;
	}
}

static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
static string At(Node3D node) => $"({node.GlobalPosition.X:F1}, {node.GlobalPosition.Y:F1}, {node.GlobalPosition.Z:F1})";

string MainStatus()
{
	var player = world.GetNode<PlayerEnvirement>("Objects/Player");
	var weapon = player.GetNode<WeaponBase>("WeaponHolder/Weapon");
	var status = $"[{frame}] player {At(player)} {player.state} noise {player.curNoice} | fov {tree.Root.GetCamera3D().Fov:F0}"
		+ $" | {weapon.curWeapon.TypeName} {weapon.curWeapon.ammoText}{(weapon.reloading ? " reloading" : "")}";
	// The first arm whose type fits wins, so walkers get the long line ahead of the EnemieBase
	// arm; children of no listed type add nothing.
	foreach (var enemy in world.GetNode("Objects/Enemies").GetChildren())
		status += enemy switch
		{
			EnemieWalker walker => $" | {walker.Name} hp {walker.health} hearing {walker.detectionCur:F2}{(walker.detected ? " DETECTED" : "")} {At(walker)}",
			EnemieBase target => $" | {target.Name} hp {target.health}",
			BoomBot bot => $" | {bot.Name} {At(bot)}",
			_ => "",
		};
	return status + $" | tiles {world.GetNode("Map").GetChildren().OfType<MapTile>().Count()} | {world.GetNode<Label>("HUD/FPS").Text} fps";
}

string ArenaStatus()
{
	var objects = world.GetNode("Objects");
	var player = objects.GetNode<PlayerMovement>("Player");
	return $"[{frame}] player {At(player)} {player.state} | fov {tree.Root.GetCamera3D().Fov:F0}"
		+ $" | follower {At(objects.GetNode<Node3D>("Follower"))} | digger {objects.GetNode("Digger").Get("state")} {At(objects.GetNode<Node3D>("Digger"))}"
		+ $" | jumper {At(objects.GetNode<Node3D>("PAenemie"))} | turret charge {objects.GetNode("Turret").Get("curCharge"):F2}"
		+ $" | throwable {At(objects.GetNode<Node3D>("Throwable"))}";
}
