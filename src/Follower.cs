/*
 * Each physics frame, this body turns and moves horizontally toward a node found at a fixed tree
 * position, then applies gravity and slides.
 */
using Godot;

public partial class Follower : EnemieBase
{
	[Export] public float speed = 4.0f;
	public float grav = -9.14f;
	public CharacterBody3D target;

	public override void _Ready()
	{
		target = GetTree().Root.GetChild(0).GetChild(2).GetChild<CharacterBody3D>(0);
	}

	public override void _PhysicsProcess(double delta)
	{
		Vector3 dir = target.GlobalPosition - GlobalPosition;

		// Zeroing Y keeps facing and chasing level, so height differences never tilt the body.
		dir.Y = 0;

		if(dir != Vector3.Zero)
		{
			LookAt(GlobalPosition + dir);

			Velocity = new Vector3(dir.Normalized().X * speed, Velocity.Y, dir.Normalized().Z * speed);
		}

		gravity((float)delta);

		MoveAndSlide();
	}

	public void gravity(float delta)
	{
		if (!IsOnFloor())
		{
			Velocity += new Vector3(0, grav, 0) * delta;
		}

		else
		{
			// Vertical speed is cleared on the floor unless the body is rising.
			if (Velocity.Y <= 0)
			{
				Velocity *= new Vector3(1, 0, 1);
			}
		}
	}
}
