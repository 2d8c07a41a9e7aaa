/*
 * Detached from its parent's transform, it eases toward the parent Marker3D each physics tick, so
 * it trails behind that marker.
 */
using Godot;

public partial class clothFollower : Node3D
{
	public Vector3 lastPosition;
	public Marker3D marker;
	public override void _Ready()
	{
		lastPosition = GlobalPosition;
		TopLevel = true;
		marker = GetParent<Marker3D>();
	}
	public override void _PhysicsProcess(double delta)
	{
		GlobalPosition = GlobalPosition.Lerp(marker.GlobalPosition, 25 * (float)delta);
		lastPosition = GlobalPosition;
	}
}
