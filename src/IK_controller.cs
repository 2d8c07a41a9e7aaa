/*
 * Mirrors a two-handed weapon grip across the X axis on demand. _Ready caches the two sibling IK
 * solvers' magnets and the start position and rotation of both hand markers. Holding ui_alter
 * while pressing ui_swap toggles between a mirrored layout and those cached values, which stay
 * unchanged, so each second toggle restores the start pose.
 */
using Godot;

public partial class IK_controller : Node
{
	private bool swapped = false;
	private bool alter = false;

	public SkeletonIK3D leftHand;
	public SkeletonIK3D rightHand;

	public Vector3 leftMagnet;
	public Vector3 rightMagnet;

	public Marker3D markerFront;
	public Marker3D markerBack;

	public Vector3 markerFrontPosition;
	public Vector3 markerBackPosition;

	public Vector3 markerFrontRotation;
	public Vector3 markerBackRotation;
	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		// Expects the parent's first two children to be SkeletonIK3D nodes, left then right; any
		// other order or type fails here.
		leftHand = GetParent().GetChild<SkeletonIK3D>(0);
		rightHand = GetParent().GetChild<SkeletonIK3D>(1);

		leftMagnet = leftHand.Magnet;
		rightMagnet = rightHand.Magnet;

		markerFront = GetNode<Marker3D>("../../../../WeaponHolder/Weapon/IKtarget_FrontHand");
		markerBack = GetNode<Marker3D>("../../../../WeaponHolder/Weapon/IKtarget_BackHand");

		markerFrontPosition = markerFront.Position;
		markerBackPosition = markerBack.Position;

		markerFrontRotation = markerFront.Rotation;
		markerBackRotation = markerBack.Rotation;
	}

    public override void _Input(InputEvent @event)
    {
        if (@event.IsActionPressed("ui_alter"))
        {
			alter = true;
        }
		// Clearing on release means a swap needs ui_alter held while ui_swap is pressed.
		if (@event.IsActionReleased("ui_alter"))
		{
			alter = false;
		}
        if (@event.IsActionPressed("ui_swap") && alter)
        {
			swapHands();
        }
    }



    public void swapHands()
	{
		if (!swapped)
		{
			// The markers trade places mirrored, e.g. a back start of (0.2, 0, -0.3) puts the
			// front marker at (-0.2, 0, -0.3).
			markerFront.Position = swapOnX(markerBackPosition);
			markerBack.Position = swapOnX(markerFrontPosition);

			markerFront.Rotation = markerBackRotation;
			markerBack.RotationDegrees = new Vector3(41.5f, -12.9f, 90.6f);

			leftHand.Magnet = swapOnX(rightMagnet);
			rightHand.Magnet = swapOnX(leftMagnet);
			swapped = true;
		}
		else
		{
			markerFront.Position = markerFrontPosition;
			markerBack.Position = markerBackPosition;

			markerFront.Rotation = markerFrontRotation;
			markerBack.Rotation = markerBackRotation;

			leftHand.Magnet = leftMagnet;
			rightHand.Magnet = rightMagnet;
			swapped = false;
		}


	}
	public Vector3 swapOnX(Vector3 magnet)
	{
		// Negating only X mirrors the vector across the YZ plane.
		return new Vector3(-magnet.X, magnet.Y, magnet.Z);
	}
	public Vector3 overAxisZ(Vector3 vector)
	{
		return new Vector3(vector.X, vector.Y, vector.Z);
	}
}
