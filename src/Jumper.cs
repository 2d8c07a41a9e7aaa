/*
 * Godot node whose ready and per-frame callbacks perform no work.
 */
using Godot;

public partial class Jumper : Node
{
	public override void _Ready()
	{
	}

	public override void _Process(double delta)
	{
	}
}
