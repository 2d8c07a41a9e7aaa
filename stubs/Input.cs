// Stand-in for the Godot 4 engine, which no registry here serves: input actions and events.
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
	public partial class InputEvent : Resource
	{
		public bool IsActionPressed(string action, bool allowEcho = false, bool exactMatch = false) =>
			this is InputEventAction a && a.Action == action && a.Pressed;

		public bool IsActionReleased(string action, bool exactMatch = false) =>
			this is InputEventAction a && a.Action == action && !a.Pressed;
	}

	public partial class InputEventAction : InputEvent
	{
		public string Action { get; set; }
		public bool Pressed { get; set; }
		public float Strength { get; set; } = 1f;
	}

	public partial class InputEventMouseMotion : InputEvent
	{
		public Vector2 Relative { get; set; }
	}

	public static class Input
	{
		public enum MouseModeEnum { Visible, Hidden, Captured, Confined, ConfinedHidden }

		private static readonly Dictionary<string, float> strengths = new();
		public static MouseModeEnum MouseMode { get; set; }

		internal static void Reset()
		{
			strengths.Clear();
			MouseMode = MouseModeEnum.Visible;
		}

		/// <summary>Updates the action state and hands the event to every node's _Input.</summary>
		public static void ParseInputEvent(InputEvent @event)
		{
			if (@event is InputEventAction action) strengths[action.Action] = action.Pressed ? action.Strength : 0f;
			foreach (var node in SceneTree.Current.Nodes.ToArray())
				if (node.IsInsideTree() && !node.freed) node._Input(@event);
		}

		public static bool IsActionPressed(string action, bool exactMatch = false) => Strength(action) > 0f;

		/// <summary>
		/// The deadzone argument is ignored in this stub, unlike Godot, which applies it, or the
		/// actions' own deadzones when it is -1.
		/// </summary>
		public static Vector2 GetVector(string negativeX, string positiveX, string negativeY, string positiveY, float deadzone = -1f) =>
			new Vector2(Strength(positiveX) - Strength(negativeX), Strength(positiveY) - Strength(negativeY)).LimitLength(1f);

		private static float Strength(string action) => strengths.GetValueOrDefault(action);
	}
}
