/*
 * Drives a body that hops toward the node at world/Objects/Player. When grounded and allowed, Jump
 * raycasts ahead for a landing point, sets a launch velocity and locks jumping until a timer of
 * jumpDuration plus half a second ends. Every physics tick then adds gravity, except while
 * grounded and ready, and moves the body. GetDmg only doubles power-type damage and prints it.
 */
using Godot;
using System;

public partial class PAenemieTest : CharacterBody3D
{
    private Node3D Target;
    private float speed = 25;
    private float curSpeed;
    private float grav = -94.1f;
    private Vector3 jumpPosition;
    private float jumpDuration = 3;

    private float[] bonusDir = new float[]{-0.4f,-0.2f, 0, 0.2f, 0.4f};
    private float usedBonusDir = 0;
    private float curBonusDir = 0;
    private bool canChangeDir = true;
    private bool canJump = true;

    private RandomNumberGenerator rng = new RandomNumberGenerator();
    


    public enum PowerTypes{
        piercing,
        power,
        destructive
    }

    public enum state{
        Idle,
        Observing,
        Chasing,
        Attacking
    }
    public override void _Ready(){
        Target = GetTree().Root.GetNode<Node3D>("world/Objects/Player");
        
    }
    public override void _PhysicsProcess(double delta){

        Jump();

        Vector3 vel = Velocity;

        // actual gravity
        vel.Y = Grav(vel.Y, (float)delta);
        

        Velocity = vel;
        MoveAndSlide();
        
    }

    public float Grav(float velocityY, float delta){
        if(!(IsOnFloor() && canJump)){
                return velocityY + grav/5 * delta;
            }
        return 0;
    }

    public async void Jump(){
        if(canJump && IsOnFloor()){
            
            jumpPosition = GetJumpPosition((Target.GlobalPosition - GlobalPosition).Normalized());
            // Horizontal speed covers the gap in jumpDuration seconds; the upward part is 5 * 3 /
            // 2 = 7.5.
            Velocity = ((jumpPosition - GlobalPosition)/jumpDuration) + Vector3.Up * 5 * jumpDuration/2;
            
            // Cleared before the await so Grav, called later this tick, applies gravity instead of
            // zeroing the new upward speed.
            canJump = false;

            await ToSignal(GetTree().CreateTimer(jumpDuration + 0.5f), "timeout");
            canJump = true;
        }
        
    }
    
    public Vector3 GetJumpPosition(Vector3 dir){
        Vector3 from = GlobalPosition + Vector3.Up * 10;
        // The ray runs from 10 above the body to 25 units along dir; its first hit becomes the
        // landing point.
        Vector3 to = GlobalPosition + dir * speed;

        var spaceState = GetWorld3D().DirectSpaceState;
        var query = new PhysicsRayQueryParameters3D();
            query.From = from;
            query.To = to;
			query.CollideWithBodies = true;
            query.CollideWithAreas = true;
            query.CollisionMask = 11;

		var result = spaceState.IntersectRay(query);
        
		if(result.Count == 0){
            return to;
        }
        else{
			return (Vector3)result["position"];
        }
    }

    public void GetDmg(float dmg, int type){
        if(type == (int)PowerTypes.power) dmg = dmg * 2;

        GD.Print("actual dmg: " + dmg.ToString());
    }
}
