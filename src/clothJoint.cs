/*
 * Frees a cloth rigid body from its parent's transform and keeps jittering its constant force
 * around its starting wind.
 */
using Godot;
using System;

public partial class clothJoint : RigidBody3D
{
    RandomNumberGenerator rng = new RandomNumberGenerator();
	Vector3 wind;
	float distance;
	Node3D parent;
	public override void _Ready()
	{
		distance = Position.Length();
		parent = GetParent<Node3D>();
		TopLevel = true;
		// Stored once so each jitter offsets the base force instead of accumulating.
		wind = ConstantForce;
		windRandomizer();
	}
	/// <summary>
	/// Waits 0–1 s, shifts each axis up to ±0.3, then repeats itself.
	/// </summary>
	public async void windRandomizer()
	{
		await ToSignal(GetTree().CreateTimer(rng.RandfRange(0,1)), SceneTreeTimer.SignalName.Timeout);
		ConstantForce = wind + new Vector3(rng.RandfRange(-0.3F,0.3F), rng.RandfRange(-0.3F,0.3F), rng.RandfRange(-0.3F,0.3F));
		windRandomizer();
	}
}
