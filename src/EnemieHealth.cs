/*
 * Holds editor-set health and an invincibility flag on a plain 3D node.
 */
using Godot;

public partial class EnemieHealth : Node3D
{
	[Export]
	public float health = 100;
	[Export]
	public bool invincible = false;
}
