/*
 * Every physics frame, compares the camera's global height with watherLvl.
 */
using Godot;

public partial class CameraFx : Camera3D
{
    public override void _PhysicsProcess(double delta)
    {
        base._PhysicsProcess(delta);
		if(GlobalPosition.Y < watherLvl){

		}
		else {

		}
    }

	public float watherLvl = 5;
}
