/*
 * Makes the node trail its parent loosely, easing back to its starting distance whenever it strays
 * farther away.
 */
using Godot;


public partial class PAenemiePart : Node3D {
    private Node3D Parent;
    private float maxLen;

    public override void _Ready() {
        Parent = GetParent<Node3D>();
        maxLen = (GlobalPosition - Parent.GlobalPosition).Length();
        // Ignoring the parent transform after measuring maxLen lets the node lag behind.
        TopLevel = true;
    }

    public override void _PhysicsProcess(double delta) {
        Vector3 dif = GlobalPosition - Parent.GlobalPosition;
        if (dif.Length() > maxLen) {
            Vector3 start = GlobalPosition;
            GlobalPosition = start.Lerp(Parent.GlobalPosition + (GlobalPosition - Parent.GlobalPosition).Normalized() * maxLen, 20 * (float)delta);
        }
    }
}
