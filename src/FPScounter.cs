/*
 * Displays the engine's frames per second, truncated to an integer and refreshed each physics
 * tick.
 */
using Godot;

public partial class FPScounter : LabelPositioner
{

	public override void _Ready()
	{
		base._Ready();
	}
	public override void _PhysicsProcess(double delta)
	{
		int fps = (int)Engine.GetFramesPerSecond();
		Text = fps.ToString();
	}
}
