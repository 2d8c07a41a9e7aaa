/*
 * Keeps a noise radius that follows the player's movement state and updates it each physics tick
 * after the base update. The radius is only reassigned when the state differs from the one saved
 * on the previous tick.
 */
using Godot;


public partial class PlayerEnvirement : PlayerWeaponCompatibility
{
	/// <summary>
	/// Indexed as Idle, Crouched, Walk, Run; for example, switching to Run sets curNoice to 75.
	/// </summary>
	private float[] noiceRange = new float[]{1.5f,5f,30f,75f};
	public float curNoice;
	public PlayerMovement.States lastState;
	public override void _Ready()
    {
		base._Ready();
		lastState = state;
		curNoice = noiceRange[0];
    }

    public override void _PhysicsProcess(double delta)
    {
		base._PhysicsProcess(delta);
        transformNoiceRange();
		// Saved after the comparison, so a state change is seen for exactly one tick.
		lastState = state;
    }

    public override void _Input(InputEvent @event)
    {
		base._Input(@event);
    }

    public void transformNoiceRange()
    {
        if (lastState != state) {
			if (state == PlayerMovement.States.Idle) curNoice = noiceRange[0];
			else if (state == PlayerMovement.States.Crouched) curNoice = noiceRange[1];
			else if (state == PlayerMovement.States.Walk) curNoice = noiceRange[2];
			else if (state == PlayerMovement.States.Run) curNoice = noiceRange[3];
		}
    }
}
