/*
 * Each physics frame casts a ray 100 units straight down on collision layer 1 to pick a state. It
 * adds downward velocity only in the Air state, then always moves with MoveAndSlide. Target is
 * fetched once, by an absolute scene path, in _Ready.
 */
using Godot;

public partial class Digger : CharacterBody3D
{
	enum States{
		UnderGround,
		Air
	}

	public Node3D Target;
	public float speed;
	public float curSpeed;
	public float rotationSpeed;


	public override void _Ready()
	{
		Target = GetTree().Root.GetNode<Node3D>("world/Objects/Player");
	}



	public override void _PhysicsProcess(double delta)
	{
		StateMashine();
		// Add the gravity.
		if (state == States.UnderGround){

		}else if(state== States.Air){
			Grav((float)delta);
		}

		MoveAndSlide();
	}


	public void Grav(float delta){
		// Adds one unit per second of downward speed each second, so at delta 1/60 velocity grows
		// by about 0.0167 per frame.
		Velocity += Vector3.Down*delta;
	}

	public void StateMashine(){
		Vector3 from = GlobalPosition;
		Vector3 target = GlobalPosition + Vector3.Down*100;
		PhysicsRayQueryParameters3D query = new();
		query.From = from;
		query.To = target;
		query.CollisionMask = 1;
		var result = GetWorld3D().DirectSpaceState.IntersectRay(query);
		// Any body within 100 units below counts as Air, and none counts as UnderGround.
		if (result.Count>0){
			state = States.Air;
		}else {
			state = States.UnderGround;
		}
	}

	public float gravForce = -19;
	private States state = States.Air;
}
