/*
 * Base enemy body whose damage handler only logs the amount received.
 */
using Godot;

public partial class EnemieBase : CharacterBody3D
{
	protected float speed = 0.0f;

	public virtual void GetDamage(float amount)
	{
		GD.Print($"{Name} received {amount} DMG.");
	}
}
