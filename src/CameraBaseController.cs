/*
 * Drives a third-person camera rig that trails its parent player. Mouse motion sets a target
 * rotation in _Input. Each physics frame eases the rig's rotation toward that target, then casts a
 * ray so the virtual camera stops short of walls. It also eases the shoulder offset between two
 * positions and eases the viewport camera's field of view. _Ready expects child 0 to hold the
 * position markers and child 1 to be the virtual camera.
 */
using Godot;
using System;

public partial class CameraBaseController : Node3D
{
    public Vector2 mouseSensitivity = new Vector2(0.06f, 0.06f);
    public float cameraMargin = 0.2f;
    public float cameraClamp = 80f;
    public float cameraFov = 90f;
    public bool cameraSwap = false;
    public Vector3 virtualRotation;
    /// <summary>
    /// Local offsets for PositionsHolder: cameraSwap false selects index 0 (x = 1), true selects
    /// index 1 (x = -1).
    /// </summary>
    public Vector3[] CameraPosition = new []{new Vector3(1.0f, 0, 0), new Vector3(-1.0f, 0, 0)};
    public Node3D virtualCamera;
    public Camera3D camera;
    public Node3D predictedPosition;
    public Node3D LookPoint;
    public Node3D PositionsHolder;
    public PlayerMovement Player;
    public float lerpSpeed = 10.0f;
    public bool alter = false;

    public override void _Ready()
    {
        base._Ready();
        // The parent must be a PlayerMovement; its RID is later excluded from the wall raycast.
        Player = GetParent<PlayerMovement>();
        virtualCamera = GetChild<Node3D>(1);
        PositionsHolder = GetChild<Node3D>(0);
        // Within PositionsHolder, child order matters: 0 is the camera target and 1 is the aim
        // point.
        predictedPosition = PositionsHolder.GetChild<Node3D>(0);
        LookPoint = PositionsHolder.GetChild<Node3D>(1);
        // Starting the target at the current rotation keeps the first frames from snapping.
        virtualRotation = GlobalRotationDegrees;
        Input.MouseMode = Input.MouseModeEnum.Captured;
        camera = GetViewport().GetCamera3D();
        camera.Fov = cameraFov;
    }

    public override void _PhysicsProcess(double delta)
    {
        base._PhysicsProcess(delta);
        // Rotation runs before the raycast so that predictedPosition, a descendant of this node,
        // is already turned when the ray is cast.
        smoothRotation((float)delta);
        setCameraPosition();
        smoothCameraSwap((float) delta);
        smoothFov((float)delta);
        // Follows a point 0.4 above the parent; at 60 fps the factor 20 * delta closes about a
        // third of the gap each frame.
        GlobalPosition = GlobalPosition.Lerp(GetParent<Node3D>().GlobalPosition + new Vector3(0, 0.4f, 0),
            20f * (float) delta);
    }

    public override void _Input(InputEvent @event)
    {
        base._Input(@event);
        // Pitch is clamped to ±cameraClamp, while yaw is left unbounded here and wrapped in
        // smoothRotation. For example, Relative.Y = 10 lowers X by 0.6 degrees.
        if (@event is InputEventMouseMotion mouseMotion)
             virtualRotation = new Vector3(Math.Clamp(virtualRotation.X + -mouseMotion.Relative.Y * mouseSensitivity.Y,
                                                                                             -cameraClamp, cameraClamp), 
                                                                                             virtualRotation.Y +
                                                                                             (-mouseMotion.Relative.X *
                                                                                              mouseSensitivity.X), 
                                                                                             0);
        if (@event.IsActionPressed("ui_alter"))
        {
            alter = true;
        }
        if (@event.IsActionReleased("ui_alter"))
        {
            alter = false;
        }
        // Swapping is ignored while ui_alter is held.
        if (@event.IsActionPressed("ui_swap") && !alter)
        {
            if (cameraSwap)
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
        var from = GlobalPosition;
        var to = predictedPosition.GlobalPosition;
        var spaceState = GetWorld3D().DirectSpaceState;
        var query = new PhysicsRayQueryParameters3D{From = from, To = to, CollideWithBodies = true};
        query.Exclude = new Godot.Collections.Array<Rid>{Player.GetRid()};
        // Only collision layer 1 blocks the camera.
        query.CollisionMask = 1;
        var result = spaceState.IntersectRay(query);
        if (result.Count != 0)
        {
            // On a hit, the camera sits cameraMargin (0.2) back from the hit point along the ray
            // toward the rig, so it stays in front of the surface.
            virtualCamera.GlobalPosition = (Vector3)result["position"] - (to - from).Normalized() * cameraMargin;
        }
        else
        {
            virtualCamera.GlobalPosition = to;
        }
        virtualCamera.LookAt(LookPoint.GlobalPosition, Vector3.Up);
    }

    public void smoothCameraSwap(float delta)
    {
        if (!cameraSwap)
        {
            if (PositionsHolder.Position != CameraPosition[0])
            {
                PositionsHolder.Position = PositionsHolder.Position.Lerp(CameraPosition[0], lerpSpeed * delta);
                // Snapping within 0.02 makes the != test fail on later frames, which ends the
                // easing.
                if ((CameraPosition[0] - PositionsHolder.Position).Length() < 0.02f)
                {
                    PositionsHolder.Position = CameraPosition[0];
                }
            }
        }
        else if (cameraSwap)
        {
            if (PositionsHolder.Position != CameraPosition[1])
            {
                PositionsHolder.Position = PositionsHolder.Position.Lerp(CameraPosition[1], lerpSpeed * delta);
                if ((CameraPosition[1] - PositionsHolder.Position).Length() < 0.02f)
                {
                    PositionsHolder.Position = CameraPosition[1];
                }
            }
        }
    }

    public void smoothRotation(float delta)
    {
        var toRotation = GlobalRotationDegrees;
        toRotation = toRotation.Lerp(virtualRotation, (lerpSpeed ) * delta);
        // Both values shift by 360 together, so the remaining lerp gap is unchanged. For example,
        // 185 and 190 become -175 and -170.
        if (toRotation.Y >= 180)
        {
            toRotation.Y -= 360;
            virtualRotation.Y -= 360;
        }
        else if (toRotation.Y <= -180)
        {
            toRotation.Y += 360;
            virtualRotation.Y += 360;
        }
        GlobalRotationDegrees = toRotation;
    }

    public void smoothFov(float delta)
    {
        camera.Fov = GDLibrary.lerpf(camera.Fov, cameraFov, lerpSpeed * delta);
        // Snapping within 0.2 degrees makes the FOV settle exactly on cameraFov.
        if (MathF.Abs(camera.Fov - cameraFov) < 0.2f)
        {
            camera.Fov = cameraFov;
        }
    }
}
