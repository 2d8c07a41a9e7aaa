/*
 * Each physics frame the marker eases toward the reverse of the camera's screen-centre ray, then
 * its pitch and yaw are clamped to ±30 and ±45 degrees with roll zeroed.
 */
using Godot;
using static GDLibrary;

public partial class headIk : Marker3D
{

	float lockX=30;
	float lockY=45;

	public override void _PhysicsProcess(double delta)
	{

		GlobalTransform = rotateToDirection(GlobalTransform, -(GetViewport().GetCamera3D().ProjectRayNormal(GetViewport().GetVisibleRect().Size/2)), 10f * (float)delta);
		
		RotationDegrees = new Vector3(Mathf.Clamp(RotationDegrees.X, -lockX, lockX), Mathf.Clamp(RotationDegrees.Y, -lockY, lockY), 0);

	}
}
