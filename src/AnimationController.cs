/*
 * Sways the skeleton's spine bone on every physics tick. It offsets the bone from its rest
 * position using leg-timer values, scaled by the parent player's speed and the exported
 * clumsiness.
 */
using Godot;

public partial class AnimationController : Node3D
{
	Skeleton3D playerSkeleton;
	legIkController legController;
	PlayerEnvirement player;
	Vector3 spineBasePosition;
	[Export]
	public Vector3 bodyMovement = new Vector3(1f,.5f,.25f);
	[Export]
	private float clumsiness = 0f;

	public override void _Ready()
	{
		// Relies on a fixed child layout: the skeleton sits three levels down the first child, and
		// the leg controller is the second child.
		playerSkeleton = GetChild(0).GetChild(0).GetChild<Skeleton3D>(0);
		legController = GetChild<legIkController>(1);
		player = GetParent<PlayerEnvirement>();
		spineBasePosition = playerSkeleton.GetBonePosePosition(playerSkeleton.FindBone("spine"));
	}

	public override void _PhysicsProcess(double delta)
	{
		ControllSpine();
	}

	public void ControllSpine(){
		// The offset is zero while clumsiness is 0 or the player is still; at speed 10 with
		// clumsiness 1, the leg-timer sway is scaled by 0.05.
		Vector3 spineMovement = spineBasePosition+((new Vector3(bodyMovement.X,0,0)*legController.LegTimer(3.14f)-new Vector3(0,bodyMovement.Y,0)+new Vector3(0,bodyMovement.Y,bodyMovement.Z)*Mathf.Abs(legController.LegTimer(1.57f)))*(player.Velocity.Length()/10)*.05f*clumsiness);
		playerSkeleton.SetBonePosePosition(playerSkeleton.FindBone("spine"),spineMovement);
		playerSkeleton.SetBonePoseRotation(playerSkeleton.FindBone("spine"),new Quaternion(0.125f,0,spineMovement.X/3,1f));
	}
}
