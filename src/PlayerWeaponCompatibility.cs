/*
 * Extends player movement with weapon-aware facing. Each physics tick it applies velocity and
 * gravity, then turns the body toward its velocity or toward the camera. The choice depends on the
 * focusing flag, the shoot input and whether the held weapon is single-handed. The input handler
 * sets the shooting flag, which the next tick reads.
 */
using Godot;
using Godot.Bridge;

public partial class PlayerWeaponCompatibility : PlayerMovement
{
	public weaponHolder holder;
	public bool focusing = false;
	bool shooting = false;
	public override void _Ready()
	{
		base._Ready();
		// The weapon holder is expected as the second child node.
		holder = GetChild<weaponHolder>(1);
		parentOverrite = true;
	}
	public override void _PhysicsProcess(double delta)
	{
		base._PhysicsProcess(delta);
		if (!focusing)
		{
			setVelocity((float)delta);
			gravity((float)delta);
			if (holder.isSingleHanded())
			{
				// Rotation is skipped only when there is no horizontal movement.
				if (Velocity.X != 0 || Velocity.Z != 0)
				{
					rotateToVelocity((float)delta, 10f);
				}
			}
			else
			{
				if (shooting)
				{
					rotateToCamera((float)delta, 10f);
				}
				else
				{
					rotateToVelocity((float)delta, 10f);
				}
			}
		}
		else
		{
			if (focusing)
			{
				setVelocity((float)delta);
				gravity((float)delta);
				// While focusing, the body always faces the camera on the ground, but in the air
				// only two-handed weapons keep it facing the camera.
				if (state != States.Air)
				{
					rotateToCamera((float)delta, 10f);
				}
				else
				{
					if (!holder.isSingleHanded())
					{
						rotateToCamera((float)delta, 10f);
					}
				}
			}
		}
		// Focusing caps movement at walking: a Run state drops to Walk and the running flag is
		// cleared.
		if (focusing && state == States.Run)
		{
			running = false;
			state = States.Walk;
		}
	}
	public override void _Input(InputEvent @event)
	{
		base._Input(@event);
		{
			if (@event.IsActionPressed("ui_shoot"))
			{
				shooting = true;
			}
			if (@event.IsActionReleased("ui_shoot"))
			{
				shooting = false;
			}
		}
	}
}
