/*
 * Spins each spawned rigid body randomly, then frees it fifteen seconds later.
 */
using Godot;
using System;

public partial class bullet : RigidBody3D
{
	private RandomNumberGenerator rng = new RandomNumberGenerator();
    public override void _Ready()
    {
		// Each torque axis is drawn between -1 and 1.
		ApplyTorqueImpulse(new Vector3(rng.RandfRange(-1.0f, 1.0f), rng.RandfRange(-1.0f, 1.0f), rng.RandfRange(-1.0f, 1.0f)));
		timer();
	}

    public async void timer(){
		await ToSignal(GetTree().CreateTimer(15.0f), "timeout");

		QueueFree();
	}
}
