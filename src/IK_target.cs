using Godot;

public partial class IK_target : Marker3D
{
	private float maxDistance = 0.5f;
	private CharacterBody3D parent;
	private Vector3 curPosition;
	private bool moving = false;
	private Vector3 velocity;
	private float time;
	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		curPosition = GlobalPosition;
		parent= GetParent<CharacterBody3D>();
		
	}

	// Called every physics frame. 'delta' is the elapsed time since the previous physics frame.
	public override void _PhysicsProcess(double delta)
	{
		// curPosition follows where the body would be from its velocity, while the marker itself
		// stays behind.
		curPosition += parent.Velocity * (float)delta;
		if(((GlobalPosition - curPosition).Length() > maxDistance) || (GlobalPosition - curPosition).Length() < -maxDistance)
		{
			// if distance is too big start moving to new position
			moving = true;
			// Ten times the gap means the marker covers it in 0.1 s, so movement stops after 0.1 s.
			velocity = (curPosition - GlobalPosition)*10;
			time = 0;
		}

		if (moving)
		{
			GlobalPosition += velocity * (float)delta;
			time += (float)delta;
			if (time >= 0.1f)
			{
				moving = false;
			}
		}
	}
}
