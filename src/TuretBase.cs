/*
 * Godot node that overrides the ready and per-frame hooks with empty bodies.
 */
using Godot;

public partial class TuretBase : Node
{
    public override void _Ready()
    {
    }

    public override void _Process(double delta)
    {
    }
}
