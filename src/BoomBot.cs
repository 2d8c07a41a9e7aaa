using Godot;

//<summary>
//enemy that turns towards the player's position and moves in that direction
//</summary>
public partial class BoomBot : CharacterBody3D
{
	public float speed = 4.0f; // Speed at which the enemy moves forward
	public float rotationSpeed = 10.0f; // Speed at which the enemy rotates to face the player
	public CharacterBody3D player;

	public override void _Ready()
	{
		// Path is relative, so the enemy must sit two levels below a sibling node named Player.
		player = GetNode<CharacterBody3D>("../../Player");
	}
	
	/// <summary>
	///updates every frame to set up everything the enemy needs to approach the player.
	/// </summary>
    public override void _Process(double delta)
    {
		RotateToPlayer((float)delta);

		directionToPlayer();

        MoveAndSlide();
    }
	
	/// <summary>
	/// Rotates the nemy to face the player
	/// </summary>
	///<param name="delta">The amout of time from the last to the current frame</para>
	public void RotateToPlayer(float delta){
		Vector3 dirToPlayer = (player.GlobalPosition - GlobalPosition);
		dirToPlayer.Y = 0;

		dirToPlayer = dirToPlayer.Normalized();

		Transform3D targetXform = Transform.LookingAt(Position + dirToPlayer, UpDirection);
		// Weight is rotationSpeed times delta, e.g. 10 * 0.016 = 0.16 of the remaining turn each
		// frame; long frames can exceed 1.
		Transform = Transform.InterpolateWith(targetXform, rotationSpeed * delta);
	}
	
	/// <summary>
	/// Calculates and stores the direction from the enemy to the player.
	/// </summary>
	public void directionToPlayer(){
		// Distance is normalized first, so speed is constant however far the player is.
		Vector3 vel = (player.GlobalPosition - GlobalPosition).Normalized() * speed;
		// Vertical part is dropped so the enemy stays on the ground and does not climb toward the
		// player.
		vel.Y = 0f;
		Velocity = vel;
	}
    
}
