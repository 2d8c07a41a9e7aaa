/*
 * Drives a two-weapon holder: one WeaponComponent child is active in front of the camera and the
 * other is stowed at a back pose node, and a key swaps them. Each physics frame it fires while the
 * shoot action is held, moves the active weapon toward its hip or aim pose, decays recoil, and
 * casts an aim ray that sizes a laser mesh and places a sphere marker drawn straight through the
 * RenderingServer. Shots are ray casts with random spread that call GetDmg on what they hit and
 * charge the stowed weapon's overdrive. Firing, reloading and jamming use async timers that set
 * the shared flags canShoot, reloading and jammed, and each flag gates the others.
 */
using Godot;
using Godot.Collections;
using Godot.NativeInterop;
using System;
using System.Dynamic;

public partial class WeaponBase : Node3D
{
	/// <summary>
	/// Found in _Ready by fixed child indices from the scene root; only its focusing flag is read
	/// here.
	/// </summary>
	private PlayerEnvirement Player;
	/// <summary>
	/// Three recoil channels: index 0 is added to this node's rotation in degrees, index 1 to its
	/// position, and index 2 to the camera position, each scaled by delta in RecoilStep.
	/// </summary>
	public Vector3[] curRecoilPower = { Vector3.Zero, Vector3.Zero, Vector3.Zero };
	private SphereMesh pointer;
	/// <summary>
	/// The marker is a rendering-server instance rather than a node, so _Notification frees it by
	/// hand.
	/// </summary>
	private Rid pointerInstance;
	private Node3D firePoint;
	private bulletSpawner spawner;
	private TextMesh TMesh;
	/// <summary>
	/// RecoilStep pulls this node back to baseWeaponPosition; focusedPosition is the active
	/// weapon's local target while aiming, and zero is its hip target.
	/// </summary>
	public Vector3 baseWeaponPosition = new(0.2f, -0.2f, -0.3f);
	public Vector3 focusedPosition = new(-0.1f, 0.2f, -0.4f);

	public Vector3 weaponPosition;
	public Node3D backWeaponNode;
	public bool canShoot = true;
	public bool reloading = false;
	public bool jammed = false;
	public bool shootPressed = false;
	public Camera3D camera;
	[Export] public SkeletonIK3D leftHand, rightHand;
	/// <summary>
	/// Aim-ray result from the last getRay; it is empty on a miss, and renderLazer reads its
	/// "position" on a hit.
	/// </summary>
	private Dictionary ray;
	/// <summary>
	/// Refilled each frame by getRay; shoot copies its From and To, so shots follow the latest aim
	/// ray.
	/// </summary>
	private PhysicsRayQueryParameters3D rayParams = new();
	private RandomNumberGenerator rng = new();
    /// <summary>
    /// Indexed by the integer value of PowerTypes, so its order must match the enum.
    /// </summary>
    private string[] PowerTypesTranslator = { "piercing", "power", "destructive" };
	public enum PowerTypes
	{
		piercing,
		power,
		destructive,
	}

	public WeaponComponent curWeapon; //base
	public WeaponComponent altWeapon; //alt
	/// <summary>
	/// Only 0 or 1; ui_alter flips it, and setupWeapon uses it as a child index.
	/// </summary>
	public int curWeaponType=0;

	public override void _Ready()
	{
		// Child 2 is the stow pose, so children 0 and 1 must be the two weapons.
		backWeaponNode = GetChild<Node3D>(2, false);

		Player = GetTree().Root.GetChild(0).GetChild(1).GetChild<PlayerEnvirement>(0);
		// Must run before the first getRay, because renderLazer uses pointerInstance.
		generateOnServer();

		camera = GetViewport().GetCamera3D();

		weaponPosition = Vector3.Zero;

		// Must run before _PhysicsProcess, which uses curWeapon, altWeapon, firePoint and spawner.
		setupWeapon();

		GetParent().Call("UpdateWeapon");
	}

	public override void _PhysicsProcess(double delta)
	{

		if (shootPressed && !jammed)
		{
			// A non-holdable weapon clears the flag before it fires, so one press gives one shoot
			// call; a holdable one calls shoot every frame and relies on canShoot for spacing.
			if (!curWeapon.canHold)
			{
				shootPressed = false;
			}
			shoot();
		}

		weaponPositioning((float)delta);
		RecoilStep((float)delta);
		// Runs after shoot, so a frame's shots use the ray parameters from the previous frame.
		getRay();
	}
	public override void _Input(InputEvent @event)
	{
		//if below if shows up, check other existing inputs (in Editor, settings, Input Map) for colliding binds
		if (@event.IsActionPressed("ui_shoot", false, false))
		{
			shootPressed = true;
		}
		else if (@event.IsActionReleased("ui_shoot",false))
		{
			shootPressed = false;
		}
		if(@event.IsActionPressed("ui_reload", false, false))
		{
			// Reloads only when the magazine is not full; with 30 of 30 rounds the key does
			// nothing.
			if (curWeapon.curAmmo < curWeapon.magazineSize && !reloading) 
			{
				Reloading(curWeapon.reloadTime);
			}

		}
		if(@event.IsActionPressed("ui_alter", false, false))
		{
			// Switching is blocked during a reload because Reloading refills whatever curWeapon is
			// when its timer ends.
			if(!reloading)
			{
				if (curWeaponType == 0)
				{
					curWeaponType = 1;
				}
				else
				{
					curWeaponType = 0;
				}
				setupWeapon();
			}
		}
	}
	private void setupWeapon()
	{

		// When curWeaponType is 1, child 1 becomes active and child (1+1)%2 = 0 becomes the
		// alternate.
		curWeapon = GetChild<WeaponComponent>(curWeaponType, false);
		altWeapon = GetChild<WeaponComponent>((curWeaponType + 1) % 2, false);

		// Weapon children follow a fixed order: 1 is the mesh, 2 the fire point and 3 the bullet
		// spawner.
		curWeapon.GetChild<MeshInstance3D>(1,false).Visible = true;
		curWeapon.lazer.Visible = true;

		altWeapon.GetChild<MeshInstance3D>(1, false).Visible = false;
		altWeapon.lazer.Visible = false;


		firePoint = curWeapon.GetChild<Node3D>(2, false);
		spawner = curWeapon.GetChild<bulletSpawner>(3, false);
		rightHand.TargetNode = curWeapon.backHand.GetPath();
		leftHand.TargetNode = curWeapon.frontHand.GetPath();
		curWeapon.Call("ammoCheck");
		GetParent().Call("UpdateWeapon");
		GD.Print(curWeapon.TypeName);
	}
	public void weaponPositioning(float delta)
	{
		if (Player.focusing && curWeapon.Transform != new Transform3D(Basis.Identity, focusedPosition))
		{
			// A weight of delta*10 closes about a sixth of the gap per frame at 60 Hz; the 0.02
			// snap below lets the exact transform comparison above become true and stop the
			// easing.
			curWeapon.Transform = curWeapon.Transform.InterpolateWith(new Transform3D(Basis.Identity, focusedPosition), delta * 10);
			if ((curWeapon.Position - focusedPosition).Length() <= 0.02f)
			{
				curWeapon.Position = focusedPosition;
			}
			if (curWeapon.RotationDegrees != Vector3.Zero)
			{
				if (curWeapon.RotationDegrees.Length() <= 0.05f)
				{
					curWeapon.RotationDegrees = Vector3.Zero;
				}
			}
		}
		else if (curWeapon.Transform != new Transform3D(Basis.Identity, Vector3.Zero) && !Player.focusing)
		{
			curWeapon.Transform = curWeapon.Transform.InterpolateWith(new Transform3D(Basis.Identity, Vector3.Zero), delta * 10);
			if (curWeapon.Position.Length() <= 0.02f)
			{
				curWeapon.Position = Vector3.Zero;
			}
			if (curWeapon.RotationDegrees != Vector3.Zero)
			{
				if (curWeapon.RotationDegrees.Length() <= 0.05f)
				{
					curWeapon.RotationDegrees = Vector3.Zero;
				}
			}
		}

		if(altWeapon.Transform != backWeaponNode.Transform) 
		{
			// The stowed weapon uses weight delta*20, about a third of the gap per frame at 60 Hz,
			// so it settles faster than the active one.
			altWeapon.Transform = altWeapon.Transform.InterpolateWith(backWeaponNode.Transform,delta*20);
			if ((altWeapon.Position - backWeaponNode.Position).Length() <= 0.02f)
			{
				altWeapon.Position =backWeaponNode.Position;
			}
			if (altWeapon.RotationDegrees != backWeaponNode.RotationDegrees)
			{
				if ((backWeaponNode.RotationDegrees - altWeapon.RotationDegrees).Length() <= 0.05f)
				{
					altWeapon.RotationDegrees = backWeaponNode.RotationDegrees;
				}
			}
		}
	}
	public void generateOnServer()
	{
		var shader = ResourceLoader.Load<Shader>("res://Assets/shaders/lazer.gdshader", null, ResourceLoader.CacheMode.Reuse);
		var material = new ShaderMaterial();
		material.Shader = shader;

		pointer = new SphereMesh();
		pointer.Height = 0.2f;
		pointer.Radius = 0.1f;
		pointer.RadialSegments = 16;
		pointer.Rings = 8;
		pointer.Material = material;

		// Drawn in this node's world scenario with no shadow and hidden until the aim ray hits
		// something.
		pointerInstance = RenderingServer.InstanceCreate();

		RenderingServer.InstanceSetBase(pointerInstance, pointer.GetRid());
		RenderingServer.InstanceSetScenario(pointerInstance, GetWorld3D().Scenario);
		RenderingServer.InstanceGeometrySetCastShadowsSetting(pointerInstance, RenderingServer.ShadowCastingSetting.Off);

		RenderingServer.InstanceSetVisible(pointerInstance, false);
	}
	public override void _Notification(int what)
	{
		// The pointer instance is not freed with the node, so it would stay drawn after it is gone.
		if (what == NotificationPredelete)
		{
			RenderingServer.FreeRid(pointerInstance);
		}
	}
	private void getRay()
	{
		var from = firePoint.GlobalPosition;
		// The end point lies maxRange along the fire point's forward (-Z) axis; with maxRange 50
		// it is 50 units ahead.
		var to = -firePoint.GlobalBasis.Z * curWeapon.maxRange + firePoint.GlobalPosition;

		var spaceState = GetWorld3D().DirectSpaceState;
		rayParams.From = from;
		rayParams.To = to;
		rayParams.CollideWithBodies = true;
		rayParams.CollideWithAreas = true;
		// shoot uses the same mask, so the laser and the shots hit the same objects.
		rayParams.CollisionMask = 11;

		ray = spaceState.IntersectRay(rayParams);

		renderLazer(from, to);
	}
	private void renderLazer(Vector3 from, Vector3 to)
	{
		if (ray.Count != 0)
		{
			RenderingServer.InstanceSetVisible(pointerInstance, true);
			Transform3D transform = new(Basis.Identity, (Vector3)ray["position"]);
			RenderingServer.InstanceSetTransform(pointerInstance, transform);

			// The laser is stretched on Y to the hit distance and shifted half of it along -Z; a
			// hit 8 units away gives scale 8 and offset -4.
			curWeapon.lazer.Scale = new Vector3(1, ((Vector3)ray["position"] - firePoint.GlobalPosition).Length(), 1);
			curWeapon.lazer.Position = firePoint.Position + new Vector3(0, 0, -((Vector3)ray["position"] - firePoint.GlobalPosition).Length() / 2);
		}
		else
		{
			RenderingServer.InstanceSetVisible(pointerInstance, false);
			curWeapon.lazer.Scale = new Vector3(1, curWeapon.maxRange, 1);
			curWeapon.lazer.Position = firePoint.Position + new Vector3(0, 0, -curWeapon.maxRange / 2);
		}
	}
	private async void shoot()
	{
		// Runs from _PhysicsProcess while shootPressed is held, so canShoot is the only thing
		// spacing shots; it is cleared for the whole burst, then afterShot keeps it cleared for
		// fireRate seconds, so the burst delay and fire rate add up.
		if (canShoot && curWeapon.curAmmo > 0 && !reloading)
		{
			canShoot = false;
			for (int j = 0; j < curWeapon.bulletsPerBurst; j++)
			{
				for (int i = 0; i < curWeapon.bulletsPerShot; i++)
				{
					var tempRayParams = new PhysicsRayQueryParameters3D();
					tempRayParams.From = rayParams.From;
					// The spread offset is scaled by the ray length, so it acts like an angle:
					// spread 0.02 over 50 units moves the end up to 1 unit per axis.
					tempRayParams.To = rayParams.To + new Vector3(rng.RandfRange(-curWeapon.spread, curWeapon.spread) * (rayParams.From-rayParams.To).Length(),
														rng.RandfRange(-curWeapon.spread, curWeapon.spread) * (rayParams.From - rayParams.To).Length(),
														rng.RandfRange(-curWeapon.spread, curWeapon.spread) * (rayParams.From - rayParams.To).Length());
					tempRayParams.CollideWithAreas = true;
					tempRayParams.CollideWithBodies = true;
					tempRayParams.CollisionMask = 11;

					var space = GetWorld3D().DirectSpaceState;
					var tempRay = space.IntersectRay(tempRayParams);
					if (tempRay.Count != 0)
					{
						// Only the first collider on each pellet ray takes damage.
						dealDmg((Node3D)tempRay["collider"]);
					}
				}
				if (curWeapon.bulletsPerBurst > 1)
				{
					// Each burst step uses burstRecoilModifier[0], and [1] is applied once after
					// the burst; single shots use full recoil.
					Recoil(curWeapon.burstRecoilModifier[0]);

				}
				else
				{
					Recoil(1);
				}

				// Ammo is spent once per burst step, not once per pellet.
				curWeapon.curAmmo -= curWeapon.ammoConsumption;
				curWeapon.Call("ammoCheck");
				// The jam check comes after ammo is spent, so a jammed step uses ammo but skips
				// bulletInstantiate until Jammed calls it.
				handleJamming();
				if (jammed)
				{
					break;
				}

				spawner.Call("bulletInstantiate");
				if (curWeapon.curAmmo <= 0)
				{
					// Running dry ends the burst early; afterShot below still restores canShoot.
					Reloading(curWeapon.reloadTime);
					break;
				}
				if (curWeapon.bulletsPerBurst > 1)
				{

					// This await returns control to the engine mid-burst; canShoot stays false, so a
					// held trigger starts no other burst while this one is still running.
					await ToSignal(GetTree().CreateTimer(curWeapon.burstTimer,true,false,false), "timeout");
				}
			}
			if (curWeapon.bulletsPerBurst > 1)
			{
				Recoil(curWeapon.burstRecoilModifier[1]);

			}
			// canShoot stays false for the burst plus fireRate seconds.
			afterShot(curWeapon.fireRate);
		}
		else if (curWeapon.curAmmo <= 0 && !reloading)
		{
			// Firing with an empty magazine starts a reload if none is running.
			Reloading(curWeapon.reloadTime);
		}
	}
	private void dealDmg(Node3D target)
	{
		if (target.HasMethod("GetDmg"))
		{
			// The power type is sent as its enum integer.
			target.Call("GetDmg", curWeapon.dmg, (int)curWeapon.WeaponPower);
            //alt.overdrive shit
            if (curWeapon.WeaponPower == altWeapon.WeaponPower)
            {
                altWeapon.OverdrivePower += 0.0005f * curWeapon.dmg;
            }
            else
            {
                altWeapon.OverdrivePower += 0.001f * curWeapon.dmg;
            }
			GD.Print("Weapon Type: " + PowerTypesTranslator[(int)curWeapon.WeaponPower]+", current overdrive status: ");
			GD.Print(PowerTypesTranslator[(int)curWeapon.WeaponPower] + " type: " + curWeapon.OverdrivePower+", "+ PowerTypesTranslator[(int)altWeapon.WeaponPower]+" type: "+ altWeapon.OverdrivePower);
        }
	}
	private void Recoil(float power = 1.0f)
	{
		if (Player.focusing)
		{
			// The kick is divided by the current pitch clamped to 1..90, so it shrinks once the
			// weapon is raised; recoilX 10 at 5 degrees adds 2, or 1 while aiming.
			curRecoilPower[0].X += curWeapon.recoilX / GDLibrary.clampf(RotationDegrees.X, 1.0f, 90.0f) / 2.0f;
			// This channel is clamped to -1..1, so sideways kick cannot build up without limit.
			curRecoilPower[0].Y = GDLibrary.clampf(curRecoilPower[0].Y + (rng.RandfRange(-1f, 1f) * curWeapon.recoilY / 2.0f), -1.0f, 1.0f);
			curRecoilPower[1].Z += curWeapon.recoilY / 50.0f;
			curRecoilPower[1].X += curWeapon.recoilX / 100.0f;
			curRecoilPower[2].Y += rng.RandfRange(0, curWeapon.recoilY / 20.0f);
			curRecoilPower[2].X += rng.RandfRange(-curWeapon.recoilX / 40.0f, curWeapon.recoilX / 40.0f);
			curRecoilPower[2].Z += rng.RandfRange(0, (curWeapon.recoilX / 10.0f + curWeapon.recoilY / 10.0f) / 2.0f);
		}
		else
		{
			curRecoilPower[0].X += curWeapon.recoilX / GDLibrary.clampf(RotationDegrees.X, 1.0f, 90.0f);
			curRecoilPower[0].Y = GDLibrary.clampf(curRecoilPower[0].Y + (rng.RandfRange(-1f, 1f) * curWeapon.recoilY), -1.0f, 1.0f);
			curRecoilPower[1].Z += curWeapon.recoilY / 25.0f;
			curRecoilPower[1].X += curWeapon.recoilX / 50.0f;
			curRecoilPower[2].Y += rng.RandfRange(0, curWeapon.recoilY / 10.0f);
			curRecoilPower[2].X += rng.RandfRange(-curWeapon.recoilX / 20.0f, curWeapon.recoilX / 20.0f);
			curRecoilPower[2].Z += rng.RandfRange(0, (curWeapon.recoilX / 5.0f + curWeapon.recoilY / 5.0f) / 2.0f);
		}

		// power scales all recoil built up so far, not only this shot's share, so a modifier below
		// 1 also reduces leftover recoil.
		for (int i = 0; i < curRecoilPower.Length; i++)
		{
			curRecoilPower[i] *= power;
		}
	}
	private void RecoilStep(float delta)
	{
		// Channels decay before they are applied; with recoilBack 5 at 60 Hz each keeps about 92%
		// per frame.
		curRecoilPower[0] = GDLibrary.lerpv3(curRecoilPower[0], Vector3.Zero, delta * curWeapon.recoilBack);
		curRecoilPower[1] = GDLibrary.lerpv3(curRecoilPower[1], Vector3.Zero, delta * curWeapon.recoilBack);
		curRecoilPower[2] = GDLibrary.lerpv3(curRecoilPower[2], Vector3.Zero, delta * curWeapon.recoilBack);
		RotationDegrees += curRecoilPower[0] * delta;
		Position += curRecoilPower[1] * delta;
		camera.Position += curRecoilPower[2]*delta;
		if (RotationDegrees != Vector3.Zero)
		{
			// The return rate is divided by weight and by the active kick times 10, clamped to
			// 1..90, so the rotation recovers slowly while recoil is still strong.
			RotationDegrees = GDLibrary.lerpv3(RotationDegrees, Vector3.Zero, curWeapon.recoilBack / curWeapon.weight * delta / GDLibrary.clampf(curRecoilPower[0].Length() * 10, 1, 90));
			if (RotationDegrees.Length() < 0.02)
			{
				RotationDegrees = Vector3.Zero;
			}
		}
		if (Position != baseWeaponPosition)
		{
			// Position returns four times faster than the base rotation rate, and the 0.02 snap
			// stops the easing.
			Position = Position.Lerp(baseWeaponPosition, curWeapon.recoilBack * 4 / curWeapon.weight * delta);
			if ((Position - baseWeaponPosition).Length() < 0.02f)
			{
				Position = baseWeaponPosition; //korekcija na osnovno pozicijo
			}
		}
		if (camera.Position != Vector3.Zero)
		{
			camera.Position = GDLibrary.lerpv3(camera.Position, Vector3.Zero, curWeapon.recoilBack * delta);
		}
	}
	private async void afterShot(float time)
	{
		canShoot = false;
		// The timer's first flag keeps it counting while the tree is paused, and the same holds
		// for Reloading.
		await ToSignal(GetTree().CreateTimer(time,true,false,false), "timeout");
		canShoot = true;
	}
	private async void Reloading(float time)
	{
		reloading = true;
		await ToSignal(GetTree().CreateTimer(time, true, false, false), "timeout");
		// Sets the ammo of whatever curWeapon is when the timer ends, so a full magazine is
		// restored however much was left.
		curWeapon.curAmmo = curWeapon.magazineSize;
		curWeapon.Call("ammoCheck");
		reloading = false;
	}

	public void handleJamming()
	{
		// A uniform draw from 0..100 against the percentage; a value of 5 jams about one burst
		// step in twenty.
		if(rng.RandfRange(0,100) < curWeapon.jamChancePercentage)
		{
			Jammed();
		}
	}

	public async void Jammed()
	{
		jammed = true;
		GD.Print("weapon jammed");
		// After jamTime it clears both jam and reload, releases the trigger so it must be pressed
		// again, and spawns the bullet that the jammed step skipped.
		await ToSignal(GetTree().CreateTimer(curWeapon.jamTime), "timeout");
		jammed = false;
		reloading = false;
		shootPressed = false;
		spawner.Call("bulletInstantiate");
		GD.Print("weapon ready to use");
	}
}
