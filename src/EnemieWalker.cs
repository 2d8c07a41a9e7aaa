/*
 * Each physics frame the enemy builds up detection while it hears the player, then chases the
 * player across the ground under gravity and turns to face its motion. On first detection it calls
 * detect on every node in reinforcements, which the enter and exit handlers keep up to date.
 */
using System.Collections.Generic;
using Godot;

public partial class EnemieWalker : EnemieBase
{
   public float grav = 9.14f;
   public bool isHearing = false;


   public float detectionCur = 0;
   public float detectionMax = 1;


   public bool detected = false;

   public PlayerEnvirement Player;

   public float speed = 7;

   public List<Node3D> reinforcements = new List<Node3D>();

   public override void _Ready()
   {
      health = 50;
      Player = GetNode<PlayerEnvirement>("../../Player");
   }

   public override void _PhysicsProcess(double delta)
   {
      // Detection runs first so a detection made this frame already steers the velocity, and
      // MoveAndSlide comes last to apply it.
      detection((float)delta);
      setVelocity((float)delta);
      rotateToVelocity((float)delta);
      MoveAndSlide();
   }

   public Godot.Vector3 Grav(Godot.Vector3 velocity, Godot.Vector3 gravDirection, float delta)
   {
      // Only the per-frame increment is returned; at a delta of 1/60 it adds about 0.15 downward.
      return gravDirection.Normalized() * grav * delta;
   }

   public void setVelocity(float delta)
   {
      Godot.Vector3 vel = Velocity;

      if (detected)
      {
         Vector3 temp = Player.GlobalPosition - GlobalPosition;
         temp.Y = 0;
         temp = temp.Normalized();
         temp *= speed;
         // Keeping the old vertical speed lets gravity keep building while chasing; an offset of
         // (3,y,4) becomes (0.6,0,0.8) times 7, so (4.2,0,5.6).
         temp.Y = Velocity.Y;
         vel = temp;
      }
      if (!IsOnFloor())
      {
         vel += Grav(vel, Godot.Vector3.Down, delta);
      }



      Velocity = vel;
   }

   public void rotateToVelocity(float delta, float speed = 10f)
   {
      Vector3 tempVel = Velocity;
      tempVel.Y = 0;

      if (tempVel != Vector3.Zero)
      {
         Vector3 target = Velocity + Position;
         // Flattening the target to the enemy's own height limits the turn to yaw; a weight of 10
         // times 1/60 closes about a sixth of the gap per frame.
         target.Y = Position.Y;
         Transform3D wantedTransform = Transform.LookingAt(target, Vector3.Up);
         Transform = Transform.InterpolateWith(wantedTransform, speed * delta);
      }
   }

   public bool IsPlayerHeard()
   {
      float localNoice = Player.curNoice;
      Godot.Vector3 selfPos = GlobalPosition;

      Godot.Vector3 playerPos = Player.GlobalPosition;

      var spaceState = GetWorld3D().DirectSpaceState;

      var query = new PhysicsRayQueryParameters3D()
      {
         From = selfPos,
         To = playerPos,
         CollideWithBodies = true,
         CollisionMask = 2,
      };

      var result = spaceState.IntersectRay(query);

      if (result.Count > 0)
      {
         localNoice /= 2;
      }

      var distance = (playerPos - selfPos).Length();

      // The player's curNoice acts as a hearing range, halved when the ray hits something: a noise
      // of 10 near a wall reaches only 5.
      return distance <= localNoice;
   }

   public void detection(float delta)
   {
      if (!detected)
      {
         if (IsPlayerHeard())
         {
            detectionCur += delta;
            if (detectionCur >= detectionMax)
            {
               detect();
            }
         }
         // Decay also runs on frames when the player is heard, so the net gain is delta/2 and
         // reaching a detectionMax of 1 takes about two seconds.
         if (detectionCur > 0)
         {
            detectionCur -= delta / 2;
         }
      }
   }

   public void callReinforcements()
   {
      foreach (Node3D i in reinforcements)
      {
         i.Call("detect");
      }
   }

   public void detect()
   {
      // This guard stops two enemies that list each other from calling detect back and forth
      // forever.
      if (!detected)
      {
         detected = true;
         callReinforcements();
      }
   }

   void OnEnemieEntered(Node3D node)
   {
      reinforcements.Add(node);
   }

   void OnEnemieExited(Node3D node)
   {
      reinforcements.Remove(node);
   }
}
