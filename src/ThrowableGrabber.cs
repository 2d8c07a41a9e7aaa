/*
 * Moves a body under a gravity pull that decays by 2% per physics tick, along with its velocity.
 * From -19 it passes -0.1 after about 260 ticks, and the body then stops.
 */
using Godot;

public partial class ThrowableGrabber : CharacterBody3D
{
	private float drag = 0.98f; //factor stlaczania momentum
	private float grav = -19f; //grawitacja
	public override void _PhysicsProcess(double delta)
	{
		if (grav > -0.1f)
		{
			Velocity = Vector3.Zero;
		}
		else
		{
			base._PhysicsProcess(delta);
			var velocity = Velocity;
			velocity.Y += grav * (float)delta;
			Velocity = velocity;
			grav = grav * drag;
			Velocity *= drag;
		}
		MoveAndCollide(Velocity * (float)delta);
	}
}
