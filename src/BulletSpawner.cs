/*
 * Loads a scene from the exported path at startup; each bulletInstantiate call spawns it here and
 * launches it.
 */
using Godot;

public partial class bulletSpawner : Node3D
{
    [Export]
	private Vector3 bulletDirection = new Vector3(0.0f, 0.0f, 0.0f);
	[Export]
	private float power = 0;
    [Export]
    private string bulletPath;
    PackedScene bulletScene;
    public override void _Ready()
    {
        bulletScene = ResourceLoader.Load<PackedScene>(bulletPath);
	}

    public void bulletInstantiate(){
		RigidBody3D bulletInstance = (RigidBody3D)bulletScene.Instantiate();

		AddChild(bulletInstance);
		bulletInstance.GlobalPosition = GlobalPosition;

		// The direction is rotated into world space by this node's basis; a power of 0 gives no
		// push.
		bulletInstance.ApplyImpulse(GlobalBasis * bulletDirection.Normalized() * power);

        // TopLevel stops the bullet following this node's later moves.
        bulletInstance.TopLevel = true;
	}
}
