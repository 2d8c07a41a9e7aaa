/*
 * Exposes an enemy body's health and invincibility, which hit colliders check and lower.
 */
using Godot;

public partial class EnemieBase : CharacterBody3D
{
	[Export]
	public float health = 100;
	[Export]
	public float absorption = 0;
	[Export]
	public bool invincible = false;
}
