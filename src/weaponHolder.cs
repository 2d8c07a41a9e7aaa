/*
 * Keeps the weapon 0.4 units above its PlayerEnvirement parent with a damped vertical sway, aiming
 * it at the screen-centre ray or easing it back to the parent's rotation; UpdateWeapon reads FOV
 * and mass from the first child's weapon.
 */
using Godot;

public partial class weaponHolder : Node3D
{
    PlayerEnvirement Parent;

    [Export]
    private float focusedSpeed = 40;
    [Export]
    private float unFocusedSpeed = 15;
    public float focusedFov = 30;
    private float weaponMass = 4;

    private float velocityY;

    public override void _Ready()
    {
        Parent = GetParent<PlayerEnvirement>();

        GlobalPosition = Parent.GlobalPosition + new Vector3(0, 0.4f, 0);

        velocityY = 0;
    }

    public override void _PhysicsProcess(double delta)
    {
        // A tenth of the scaled vertical velocity is added and then damped by 0.8, so rising dips
        // the weapon; velocity 5 at delta 1/60 adds about 0.008.
        velocityY += Parent.Velocity.Y * (float) delta / 10;
        velocityY *= 0.8f;

        GlobalPosition = Parent.GlobalPosition + new Vector3(0, 0.4f - velocityY, 0);

        // With default values, focusing turns at 40/(4/2)=20, shooting at 15/(4/1.5)=5.625 and
        // idle at 40/4=10, each times delta.
        if (Parent.focusing)
         Transform = GDLibrary.rotateToDirection(Transform, GetViewport().GetCamera3D().ProjectRayNormal(GetViewport().GetVisibleRect().Size / 2), focusedSpeed / (weaponMass / 2) * (float)delta);
        else if (Input.IsActionPressed("ui_shoot"))
         Transform = GDLibrary.rotateToDirection(Transform, GetViewport().GetCamera3D().ProjectRayNormal(GetViewport().GetVisibleRect().Size / 2), unFocusedSpeed / (weaponMass / 1.5f) * (float)delta);
        else
         RotationDegrees = GDLibrary.lerpv3OverAxis(RotationDegrees, Parent.RotationDegrees, focusedSpeed / weaponMass * (float)delta);
    }

    public void UpdateWeapon()
    {
        focusedFov = GetChild<WeaponBase>(0).curWeapon.weaponFov;
        weaponMass = GetChild<WeaponBase>(0).curWeapon.weight;
    }

    public bool isSingleHanded()
    {
        return GetChild<WeaponBase>(0).curWeapon.singleHanded;
    }
}
