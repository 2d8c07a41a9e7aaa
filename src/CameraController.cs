/*
 * Turns mouse motion and input actions into a smoothed third-person camera. _Input only updates
 * target state: yaw and pitch in virtualRotation, the focus state, and the shoulder-swap flag.
 * Each physics tick then eases the rig's rotation toward the target, ray-casts to place
 * virtualCamera in front of walls, slides the shoulder offset, eases the FOV, and moves the rig
 * toward its parent. _Ready relies on child order: child 0 holds predictedPosition and LookPoint,
 * child 1 is virtualCamera, and the parent's child 1 is the weapon holder.
 */
using Godot;
using System;

public partial class CameraController : Node3D
{
	public Vector2 mouseSensitivity = new Vector2(0.06f, 0.06f);
	public float cameraMargin = 0.2f;
	public float cameraClamp = 80;
	public float cameraFov = 90.0f;
	public bool cameraSwap = false;
	public Vector3 virtualRotation;
	/// <summary>
	/// Local positions for PositionsHolder: index 0 is used while cameraSwap is false, index 1
	/// while it is true.
	/// </summary>
	public Vector3[] CameraPosition = new Vector3[2] {new Vector3(1,0,0), new Vector3(-1,0,0)};
	public Node3D virtualCamera;
	public Camera3D camera;
	public Node3D predictedPosition;
	public Node3D LookPoint;
	public Node3D PositionsHolder;
	public PlayerEnvirement Player;
	public States state = States.Normal;
	public float lerpSpeed = 10f;
	public bool alter = false;
	public weaponHolder Wholder;

	public override void _Ready()
	{
		base._Ready();
		Player = GetParent<PlayerEnvirement>();
		virtualCamera = GetChild<Node3D>(1);
		PositionsHolder = GetChild<Node3D>(0);
		predictedPosition = PositionsHolder.GetChild<Node3D>(0);
		LookPoint = PositionsHolder.GetChild<Node3D>(1);
		virtualRotation = GlobalRotationDegrees;
		Input.MouseMode = Input.MouseModeEnum.Captured;
		camera = GetViewport().GetCamera3D();
		camera.Fov = cameraFov;
		Wholder = Player.GetChild<weaponHolder>(1);
	}
	public override void _PhysicsProcess(double delta)
	{
		base._PhysicsProcess(delta);
		// Rotation is updated before the ray cast so predictedPosition reflects this tick's
		// orientation.
		smoothRotation((float)delta);
		setCameraPosition();
		smoothCameraSwap((float)delta);
		smoothFov((float)delta);
		// Follows the parent 0.4 above its origin; at 60 ticks per second the factor is 20/60,
		// closing a third of the gap each tick.
		GlobalPosition = GlobalPosition.Lerp(GetParent<Node3D>().GlobalPosition + new Vector3(0,0.4f,0), 20 * (float)delta);
	}
	public override void _Input(InputEvent @event)
	{
		base._Input(@event);
		if(@event is InputEventMouseMotion Move)
		{
			// Pitch is clamped to ±cameraClamp degrees while yaw grows without bound until
			// smoothRotation wraps it; a 10-pixel upward move changes pitch by 0.6 degrees.
			this.virtualRotation = new Vector3(
				Math.Clamp(virtualRotation.X + (-Move.Relative.Y * mouseSensitivity.Y), -cameraClamp, cameraClamp),
				virtualRotation.Y + (-Move.Relative.X * mouseSensitivity.X),
				0f
			);
		}
		if(@event.IsActionPressed("ui_focus"))
		{
			this.state = States.Focused;
			Player.focusing = true;
		}
		else if(@event.IsActionReleased("ui_focus"))
		{
			this.state = States.Normal;
			Player.focusing = false;
		}
		if(@event.IsActionPressed("ui_alter"))
		{
			alter = true;
		}
		if(@event.IsActionReleased("ui_alter"))
		{
			alter = false;
		}
		// Swapping is blocked while the alter action is held.
		if(@event.IsActionPressed("ui_swap") && !alter)
		{
			if(cameraSwap)
			{
				cameraSwap = false;
			}
			else
			{
				cameraSwap = true;
			}
		}
	}
	public void setCameraPosition()
	{
        Vector3 CameraPos = GlobalPosition;
        Vector3 desiredPos = predictedPosition.GlobalPosition;
        var direct = GetWorld3D().DirectSpaceState;
        // The ray runs from the rig to the desired camera spot, ignores the player's own body, and
        // only hits collision layer 1.
        var query = new PhysicsRayQueryParameters3D
        {
            From = CameraPos,
            To = desiredPos,
            CollideWithBodies = true,
            Exclude = new Godot.Collections.Array<Godot.Rid> {Player.GetRid()},
            CollisionMask = 0x00000001
        };
        Godot.Collections.Dictionary hit = direct.IntersectRay(query);
        if(hit.Count != 0)
        {
            // Steps back from the hit point toward the rig by cameraMargin, so the camera stays
            // just in front of the surface.
            virtualCamera.GlobalPosition = (Vector3)hit["position"] - ((desiredPos - CameraPos).Normalized() * cameraMargin);
        }
        else
        {
            virtualCamera.GlobalPosition = desiredPos;
        }
        virtualCamera.LookAt(LookPoint.GlobalPosition, Vector3.Up);
    }
	public void smoothCameraSwap(float delta)
	{
		if(!cameraSwap && PositionsHolder.Position != CameraPosition[0])
		{
			PositionsHolder.Position = PositionsHolder.Position.Lerp(CameraPosition[0], lerpSpeed * delta);
			// Snaps once within 0.02 so the inequality check above stops further lerping.
			if((CameraPosition[0] - PositionsHolder.Position).Length() < 0.02f)
			{
				PositionsHolder.Position = CameraPosition[0];
			}
		}
		else if(cameraSwap && PositionsHolder.Position != CameraPosition[1])
		{
			PositionsHolder.Position = PositionsHolder.Position.Lerp(CameraPosition[1], lerpSpeed * delta);
			if((CameraPosition[1] - PositionsHolder.Position).Length() < 0.02f)
			{
				PositionsHolder.Position = CameraPosition[1];
			}
		}
	}
	public void smoothRotation(float delta)
	{
		Vector3 current = GlobalRotationDegrees;
		current = current.Lerp(virtualRotation, lerpSpeed * delta);
		// Both values shift by the same 360 so their gap is preserved; e.g. current 181 and target
		// 190 become -179 and -170, and the easing continues without spinning the long way around.
		if(current.Y > 180f)
		{
			current.Y -= 360f;
			virtualRotation.Y -= 360f;
		}
		else if (current.Y < -180f)
		{
			current.Y += 360f;
			virtualRotation.Y += 360f;
		}
		GlobalRotationDegrees = current;
	}
	public void smoothFov(float delta)
	{
		if(state == States.Focused)
		{
			camera.Fov = GDLibrary.lerpf(camera.Fov, Wholder.focusedFov, lerpSpeed * delta);
			// Snaps within 0.2 degrees so the FOV settles exactly on the target.
			if(MathF.Abs(camera.Fov - Wholder.focusedFov) < 0.2f)
			{
				camera.Fov = Wholder.focusedFov;
			}
		}
		if(state == States.Normal)
		{
			camera.Fov = GDLibrary.lerpf(camera.Fov, cameraFov, lerpSpeed * delta);
			if(MathF.Abs(camera.Fov - cameraFov) < 0.2f)
			{
				camera.Fov = cameraFov;
			}
		}
	}
	public enum States
	{
		Normal,
		Focused
	}
}
