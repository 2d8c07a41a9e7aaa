/*
 * Calls toggleCollision(true) on an entering area's parent and toggleCollision(false) when it
 * leaves.
 */
using Godot;

public partial class CollisionActivator : Area3D
{
	public void OnAreaEntered(Area3D area){
		area.GetParent().Call("toggleCollision", true);
	}

	public void OnAreaExited(Area3D area){
		area.GetParent().Call("toggleCollision", false);
	}
}
