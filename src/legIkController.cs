/*
 * Places the two feet procedurally: each physics tick it raycasts down from beside the hips,
 * reaching ahead along the body's motion, and eases the two child markers toward the hit points. A
 * sine clock that only advances during horizontal movement picks which leg is swinging, while the
 * other leg is only kept within reach. After the player stops, the feet settle for one second,
 * then take single snap steps whenever one drifts more than legDampDist from its stance point.
 * Step timing, reach and lerp speed are swapped according to the player's movement state.
 */
using Godot;  
using System;

public partial class legIkController : Node3D {
  Marker3D legL;
  Marker3D legR;
  Vector3 legLTarget;
  Vector3 legRTarget;
  Vector3 legLPosition;
  Vector3 legRPosition;
  SkeletonIK3D legLIk;
  SkeletonIK3D legRIk;
  Vector3 legLMagnet;
  Vector3 legRMagnet;
  PlayerEnvirement player;
  float curStepTime;
  float curStepDistance;
  float curStepCd;
  float curLerpSpeed;
  Vector3 startPosition;
  Vector3 lastPosition;

  public override void _Ready() {
    legR = GetChild<Marker3D>(0);
    legL = GetChild<Marker3D>(1);
    // The player is expected to be the grandparent node; a different tree shape makes this cast
    // fail.
    player = GetParent().GetParent<PlayerEnvirement>();
    startPosition = Position;
    legLPosition = legL.GlobalPosition;
    legRPosition = legR.GlobalPosition;
    lastPosition = GlobalPosition;
    // The IK nodes are found purely by child index (4 and 5) under the parent's first child chain,
    // so reordering the scene breaks this.
    legRIk = GetParent().GetChild(0).GetChild(0).GetChild(0).GetChild<SkeletonIK3D>(4);
    legLIk = GetParent().GetChild(0).GetChild(0).GetChild(0).GetChild<SkeletonIK3D>(5);
    legLMagnet = legLIk.Magnet;
    legRMagnet = legRIk.Magnet;
    curStepDistance = walkStepDistance;
    curStepTime = walkStepTime;
    curStepCd = walkStepCd;
    curLerpSpeed = walkLerpSpeed;
  }

  public override void _PhysicsProcess(double delta) {
    controllLegs((float)delta);
    // Stored after the leg update, so on the next tick GlobalPosition - lastPosition is the body's
    // motion over one physics step.
    lastPosition = GlobalPosition;

    // Any other state keeps the previous values. The switch takes effect on the next tick, because
    // this tick's legs were already moved.
    if (player.state == PlayerMovement.States.Run) {
      curStepTime = runStepTime;
      curStepCd = runStepCd;
      curStepDistance = runStepDistance;
      curLerpSpeed = runLerpSpeed;
    }
    else if (player.state == PlayerMovement.States.Walk) {
      curStepDistance = walkStepDistance;
      curStepTime = walkStepTime;
      curStepCd = walkStepCd;
      curLerpSpeed = walkLerpSpeed;
    }
    else if (player.state == PlayerMovement.States.Crouched) {
      curStepTime = crouchStepTime;
      curStepCd = crouchStepCd;
      curLerpSpeed = crouchLerpSpeed;
      curStepDistance = crouchStepDistance;
    }
  }

  /// <summary>
  /// One reusable ray query per leg; getTarget overwrites its endpoints each call.
  /// </summary>
  PhysicsRayQueryParameters3D legLParameters = new();
  PhysicsRayQueryParameters3D legRParameters = new();

  [ExportGroup("running", "")]
  [Export(PropertyHint.None, "")]
  public float runStepDistance = 0.6f;
  [Export(PropertyHint.None, "")]
  public float runStepTime = 0.4f;
  [Export(PropertyHint.None, "")]
  public float runStepCd = 0.3f;
  [Export(PropertyHint.None, "")]
  public float runLerpSpeed = 25f;

  [ExportGroup("walking", "")]
  [Export(PropertyHint.None, "")]
  public float walkStepDistance = 0.5f;
  [Export(PropertyHint.None, "")]
  public float walkStepTime = 0.6f;
  [Export(PropertyHint.None, "")]
  public float walkStepCd = 0.5f;
  [Export(PropertyHint.None, "")]
  public float walkLerpSpeed = 20;

  [ExportGroup("crouching", "")]
  [Export(PropertyHint.None, "")]
  public float crouchStepDistance = 0.4f;
  [Export(PropertyHint.None, "")]
  public float crouchStepTime = 0.7f;
  [Export(PropertyHint.None, "")]
  public float crouchStepCd = 0.8f;
  [Export(PropertyHint.None, "")]
  public float crouchLerpSpeed = 15;
  [ExportGroup("", "")]
  [Export(PropertyHint.None, "")]
  public float legDampDist = 0.3f;
  /// <summary>
  /// Seconds of smooth settling left after movement stops; reset to 1 on every moving tick.
  /// </summary>
  float dampingTime = 1f;
  /// <summary>
  /// Lup/Rup flag a leg mid snap-step, so the other leg cannot start one at the same time.
  /// </summary>
  bool Lup = false;
  bool Rup = false;
  [Export(PropertyHint.None, "")]
  public float legLen = 0.7f;
  float timeOfStep = 0;
  float time = 0f;
  float legController = 0;

  public void controllLegs(float delta) {
    Vector3 velocity = player.Velocity;
    velocity.Y = 0;
    // The clock advances even while airborne, but feet are only stepped on the floor.
    if (velocity != Vector3.Zero) {
      TimeController(delta);
      dampingTime = 1f;
    }
    if ((velocity != Vector3.Zero) && player.IsOnFloor()) {
      if (LegController() == 1) {
        // Left samples 0.2 along the body's +X, right 0.2 along -X.
        legLTarget = getTarget(legLParameters, 0.2f, 0);
        moveLeftLeg(delta);
        dampRightLeg(delta);
        // The planted leg still eases toward its target, which dampRightLeg may just have pulled
        // back within reach.
        legRPosition = legRPosition.Lerp(legRTarget, curLerpSpeed * delta);
        legR.GlobalPosition = legRPosition;
      }
      else if (LegController() == -1) {
        legRTarget = getTarget(legRParameters, -0.2f, 0);
        moveRightLeg(delta);
        dampLeftLeg(delta);
        legLPosition = legLPosition.Lerp(legLTarget, curLerpSpeed * delta);
        legL.GlobalPosition = legLPosition;
      }
      else {
        // Dead zone between swings: neither target is re-raycast, only clamped to reach.
        dampLeftLeg(delta);
        dampRightLeg(delta);
        legLPosition = legLPosition.Lerp(legLTarget, curLerpSpeed * delta);
        legL.GlobalPosition = legLPosition;
        legRPosition = legRPosition.Lerp(legRTarget, curLerpSpeed * delta);
        legR.GlobalPosition = legRPosition;
      }
    }
    else {
      if (dampingTime > 0) {
        // Staggered stance: left foot 0.1 back along Z, right 0.05 forward.
        legLTarget = getTarget(legLParameters, 0.2f, -0.1f);
        legRTarget = getTarget(legRParameters, -0.2f, 0.05f);
        legLPosition = legLPosition.Lerp(legLTarget, curLerpSpeed * delta);
        legRPosition = legRPosition.Lerp(legRTarget, curLerpSpeed * delta);
        legL.GlobalPosition = legLPosition;
        legR.GlobalPosition = legRPosition;
        // Resetting the clock makes walking resume at sin(0)=0, inside the dead zone, so no leg
        // jumps mid-swing.
        time = 0;
        dampingTime -= delta;
      }
      else {
        legLTarget = getTarget(legLParameters, 0.2f, -0.1f);
        legRTarget = getTarget(legRParameters, -0.2f, 0.05f);
        // If both feet exceed the distance in the same tick, left wins: it sets Lup first and the
        // right check then fails.
        if ((legLPosition - legLTarget).Length() > legDampDist && !Rup) {
          Lup = true;
          legLPosition = legLTarget;
          // The stored position jumps to the target while the marker is raised 0.2, and the lerp
          // below lowers it into place.
          legL.GlobalPosition += new Vector3(0, 0.2f, 0);
        }
        if ((legRPosition - legRTarget).Length() > legDampDist && !Lup) {
          Rup = true;
          legRPosition = legRTarget;
          legR.GlobalPosition += new Vector3(0, 0.2f, 0);
        }
        // The lift ends once the marker is within 0.01 of its stored position.
        if ((legL.GlobalPosition - legLPosition).Length() > 0.01f) {
          legL.GlobalPosition = legL.GlobalPosition.Lerp(legLPosition, curLerpSpeed * delta);
        }
        else Lup = false;
        if ((legR.GlobalPosition - legRPosition).Length() > 0.01f) {
          legR.GlobalPosition = legR.GlobalPosition.Lerp(legRPosition, curLerpSpeed * delta);
        }
        else Rup = false;
      }
    }
  }

  public void moveLeftLeg(float delta) {
    timeOfStep += delta;
    legLPosition = legLPosition.Lerp(legLTarget, curLerpSpeed * delta);
    // Left swings while the sine is negative, so negating it makes the lift positive. Example:
    // sine -0.9 with 0.05 m moved this tick gives 0.9/3*0.05*5 = 0.075 m up.
    legL.GlobalPosition = legLPosition + Vector3.Up * LegTimer() * -1 / 3  * (GlobalPosition - lastPosition).Length() * 5;
  }
  
  public void moveRightLeg(float delta) {
    timeOfStep += delta;
    legRPosition = legRPosition.Lerp(legRTarget, curLerpSpeed * delta);
    // Right swings while the sine is positive, so no negation is needed.
    legR.GlobalPosition = legRPosition + Vector3.Up * LegTimer() / 3 * (GlobalPosition - lastPosition).Length() * 5;
  }


  public void dampLeftLeg(float delta) {
    // The hip point is 0.2 along +X. A foot farther than 0.9 from it gets a target on the same
    // line at legLen; a foot 1.2 m away is retargeted 0.7 m out.
    if ((legL.GlobalPosition - (GlobalPosition + 0.2f * GlobalBasis.X)).Length() > 0.9f) {
      Vector3 hipToFoot = (legL.GlobalPosition - (GlobalPosition + 0.2f * GlobalBasis.X)).Normalized() * legLen;
      legLTarget = GlobalPosition + 0.2f * GlobalBasis.X + hipToFoot;
    }
  }

  public void dampRightLeg(float delta) {
    if ((legR.GlobalPosition - (GlobalPosition - 0.2f * GlobalBasis.X)).Length() > 0.9f) {
      Vector3 hipToFoot = (legR.GlobalPosition - (GlobalPosition - 0.2f * GlobalBasis.X)).Normalized() * legLen;
      legRTarget = GlobalPosition - 0.2f * GlobalBasis.X + hipToFoot;
    }
  }

  public float LegTimer(float offset = 0) {
    // One full cycle per unit of time.
    return MathF.Sin(time * (MathF.PI * 2) + offset);
    
  }

  public short LegController() {
    // The threshold is cd/(time+cd); walking gives 0.5/1.1 ≈ 0.45. Left swings below -0.45, right
    // above 0.45, and neither in between, so a longer cooldown widens the pause.
    if (LegTimer() < 0 - curStepCd / (curStepTime + curStepCd)) { //активная фаза
      return 1;
    }
    else if (LegTimer() > 0 + curStepCd / (curStepTime + curStepCd)) { //активная фаза
      return -1;
    }
    else return 0;
  }

  public void TimeController(float delta) {
    // Scaling by the step period makes one cycle last stepTime+stepCd seconds (1.1 s walking).
    time += delta / (curStepTime + curStepCd);
  }

  public Vector3 getTarget (PhysicsRayQueryParameters3D legParameters, float offsetX, float offsetZ) {
    Vector3 displacement = GlobalPosition - lastPosition;
    if (player.state == PlayerMovement.States.Crouched) {
      // Crouching triples the forward reach of the ray.
      displacement = displacement * 3;
    }
    legParameters.From = GlobalPosition + offsetX * GlobalBasis.X + offsetZ * GlobalBasis.Z;
    // The ray drops 1 m and leads by the frame displacement × 5 × stepDistance. Walking 0.05 m per
    // tick gives 0.125 m ahead.
    legParameters.To = legParameters.From  + new Vector3(0, -1, 0) + displacement * new Vector3(1, 0, 1) * 5 * curStepDistance;
    legParameters.CollideWithBodies = true;
    // Excludes the player's own body so the ray cannot hit it.
    legParameters.Exclude = new() { player.GetRid()};
    PhysicsDirectSpaceState3D spaceState = GetWorld3D().DirectSpaceState;
    Godot.Collections.Dictionary hit = spaceState.IntersectRay(legParameters);
    if (hit.Count != 0) {
      return (Vector3)hit["position"];
    }
    else {
      // With no hit, the foot target is the ray's end point in the air.
      return legParameters.To;
    }
  }
}
