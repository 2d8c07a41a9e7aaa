using Godot;
using System;

public partial class PlayerMovement : CharacterBody3D
{

	[Export]  public float crouchSpeed = 3.0f;
	[Export]  public float walkSpeed = 7.0f;
	[Export]  public float runSpeed = 11.0f;
					public float airAccel = 4.0f;
					public float grav = -19f;
	[Export]  public float jumpPower = 9.0f;
					public float runHold = 0.0f;

					public Node3D cameraBase;
					public Camera3D camera;

					protected bool running = false;
					private bool crouching = false;

					public float baseHeight;



	public enum States{
		Idle,
		Walk,
		Run,
		Air,
		Crouched,
		Dash
	}
					public States state=States.Idle;
					private float sprintHoldTime = 0f;
					private float dashSpeed = 25f;
					private bool canDash = true;
					private float dashTime = 0.1f; //how long the dash lasts
					private float dashCooldown = 1.5f;

					protected bool parentOverrite = false;

	public override void _Ready()
	{
		cameraBase = GetChild<Node3D>(0);
		camera = GetViewport().GetCamera3D();
		// Child order is relied on: child 0 is the camera base and child 2 the capsule collision
		// shape, whose standing height is kept for uncrouching.
		baseHeight = ((CapsuleShape3D)GetChild<CollisionShape3D>(2).Shape).Height;
	}

	public override void _PhysicsProcess(double delta)
	{
		//we want: On hold sprint: sprintHold time adds up
		if(running){
			sprintHoldTime += (float)delta;
		}
		else{
			sprintHoldTime = 0f;
		}

		// Add the gravity.
		if(!parentOverrite){ 
			if(Velocity.X !=0 || Velocity.Z!=0){
				rotateToVelocity((float)delta, 50); //Player should turn to where he is going
			}
			setVelocity((float)delta);
			gravity((float)delta);
		}
		stateMashine();




		MoveAndSlide();


	}

	public override void _Input(InputEvent @event)
	{
		if (@event.IsActionPressed("ui_accept") && IsOnFloor())
			jump();

		//running and dashing
		if (@event.IsActionPressed("ui_sprint"))
		{
			running = true;

		}

		//Dash also happens when you dont hold sprint too long
		if (@event.IsActionReleased("ui_sprint"))
		{
			running = false;
			// A tap of sprint (held 0.25s or less) dashes; sprintHoldTime is counted in
			// _PhysicsProcess and reset to zero when not running.
			if(sprintHoldTime <= 0.25f){
				dash();
			}
		}
		if(@event.IsActionPressed("ui_crouch")){
			toggleCrouch();
		}
	}

	public void setVelocity(float delta){
		Vector3 targetVelocity = Velocity; //we start with 
		var input_vector = Input.GetVector("ui_left","ui_right","ui_up","ui_down");
		// Input is turned by the camera base; Y is dropped and renormalized so looking up or down
		// doesn't slow movement. With no input this stays zero.
		Vector3 inputDirection = (cameraBase.GlobalBasis * new Vector3(input_vector.X,0,input_vector.Y)).Normalized();
		Vector3 moveDirection = new Vector3(inputDirection.X,0,inputDirection.Z).Normalized();

		//edge case: when standing still for a while toggle back to walking
		if(moveDirection == Vector3.Zero && state == States.Run){
			state = States.Walk;
			running = false;
		}

		if(state == States.Walk || state == States.Idle || (state == States.Air && !running)){
			targetVelocity.X = moveDirection.X * walkSpeed ;
			targetVelocity.Z = moveDirection.Z * walkSpeed ;
		}
		else if(state == States.Run || (state == States.Air && running)){
			targetVelocity.X = moveDirection.X * runSpeed;
			targetVelocity.Z = moveDirection.Z * runSpeed;
		}
		else if(state == States.Crouched){
			targetVelocity.X = moveDirection.X * crouchSpeed;
			targetVelocity.Z = moveDirection.Z * crouchSpeed; 
		}

		//Gradually accelerating/deaccelerating X and Z using lerp 
		if(Velocity.Length() < targetVelocity.Length() && state != States.Air){
			Velocity = targetVelocity;
		}
		else{
			//if we are dashing we lerp back to walk speed
			if(state == States.Dash){
				// Dash speed decays toward walkSpeed along the current direction, keeping the dash
				// direction whatever the input.
				Velocity = Velocity.Lerp(Velocity.Normalized()*walkSpeed,5*delta);
			}
			else if(state != States.Air){
				Velocity = Velocity.Lerp(targetVelocity,10*delta); //interpolation, adding up to targetVelocity with weighted amout per frame

			}
			else{
				Velocity = Velocity.Lerp(targetVelocity,airAccel*delta); //air acceleration is slower so its harder to change movement while jumping
			}
			// Lerp never reaches zero exactly; the snap lets stateMashine see Velocity ==
			// Vector3.Zero and go Idle.
			if(Velocity.Length()<.1f){ //to stop at some point
				Velocity = Vector3.Zero;
			}
		}


		
	}

	//Jumping!s
	public void jump(){
		Vector3 velocity = Velocity;
		velocity.Y = jumpPower;
		Velocity = velocity;
	}

	//Gravity...isnt OP?
	public void gravity(float delta){
		if(!IsOnFloor()){
			Vector3 temp = Velocity;
			temp.Y += grav*delta;
			Velocity = temp;
		}
		else if(Velocity.Y <= 0){ 
			//this part is sticking the player onto the ground
			Vector3 temp = Velocity;
			temp.Y = 0;
			Velocity = temp;
		}
	}

	//Rotates the character to the velocity at time of call with a certain speed (higher = faster)
	public void rotateToVelocity(float delta, float speed = 10){
		Vector3 noY = Velocity;
		noY.Y = 0;
		if(noY != Vector3.Zero){ //this meand y == 0
			// Target is a point one velocity ahead at the same height, so the body turns only
			// around the vertical axis.
			Vector3 target = Velocity+Position;
			target.Y = Position.Y;
			Transform3D wantedTransform = Transform.LookingAt(target,Vector3.Up); //calculates the transformation needed for the object to face somewhere
			Transform = Transform.InterpolateWith(wantedTransform,speed*delta); //smooth it out, adding again
		}
	}

	//same as above, but rotates looking into the camera direction (should be dependend on y though)
	public void rotateToCamera(float delta, float speed = 10){
		Vector3 camera_ray = Position + camera.ProjectRayNormal(GetViewport().GetVisibleRect().Size/2);
		camera_ray.Y = Position.Y;
		Transform3D wantedTransform = Transform.LookingAt(camera_ray,Vector3.Up); //calculates the transformation needed for the object to face somewhere
		Transform = Transform.InterpolateWith(wantedTransform,speed*delta); //smooth it out, adding again
	}

	public void stateMashine(){
		//when we dash movement is changed entirely, state shouldnt be changed before we stop dashing
		if(state != States.Dash){ 
			// Order matters: Idle wins over Air, so a frame with exactly zero velocity in the air
			// counts as Idle.
			if(Velocity==Vector3.Zero){
				state = States.Idle;
			}
			else if(!IsOnFloor()){
				state = States.Air;
			}
			else if(crouching){
				state = States.Crouched;
			}
			else if(running && !crouching ){
				state = States.Run;
			}
			else if(!crouching){
				state = States.Walk;
			}
		}

	}

	//Octopimp!
	public void toggleCrouch(){
		//uncrouch
		if(crouching){
			crouching = false;
			((CapsuleShape3D)GetChild<CollisionShape3D>(2).Shape).Height = baseHeight;
			GetChild<CollisionShape3D>(2).Position = new Vector3(0,.1f,0);
			

			var temp = Position;
			temp.Y += 0.2f;
			Position = temp;
		}
		//crouch
		else{
			crouching = true;
			((CapsuleShape3D)GetChild<CollisionShape3D>(2).Shape).Height = baseHeight*0.7f;
			GetChild<CollisionShape3D>(2).Position = new Vector3(0,.3f,0);

			var temp = Position;
			temp.Y -= 0.1f;
			Position = temp;

		}
	}

	//You can dash!
	public void dash(){
		if(canDash){
			canDash = false;
			//lock in direction etc
			state = States.Dash;
			//set velocity to direction basic
			var input_vector = Input.GetVector("ui_left","ui_right","ui_up","ui_down");
			Vector3 inputDirection = (cameraBase.GlobalBasis * new Vector3(input_vector.X,0,input_vector.Y)).Normalized();
			Vector3 moveDirection = new Vector3(inputDirection.X,0,inputDirection.Z).Normalized();
			Velocity = moveDirection*dashSpeed;

			dashCd(dashTime, dashCooldown);
		}

	}

	//Dash Block, disables dashing for a while
	public async void dashCd(float dashTime, float dashCooldown){

		// The dash ends after dashTime (0.1s); the second wait is dashCooldown - dashTime, so with
		// 1.5 and 0.1 dashing is allowed again 1.5s after it started.
		await ToSignal(GetTree().CreateTimer(dashTime), "timeout");
		// Setting Idle lets stateMashine pick the real state again on the next physics frame,
		// since it never changes state while it is Dash.
		state = States.Idle;

		await ToSignal(GetTree().CreateTimer(dashCooldown-dashTime), "timeout");
		canDash = true;
	}
}
