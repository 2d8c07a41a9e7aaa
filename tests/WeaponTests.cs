/*
 * Each test gets a fresh Game from the constructor, with both guns' jam chance set to 0 so shots
 * are repeatable unless a test raises it. The rifle and shotgun are children 0 and 1 of the
 * weapon, and the rifle is the one selected at start. Tests press and release shoot, then step
 * frames or seconds and check ammo, casings, reload, jam and burst timing.
 */
using System.Linq;
using Godot;
using Xunit;

public class WeaponTests
{
	private readonly Game game = new();
	private readonly WeaponBase weapon;
	private readonly WeaponComponent rifle, shotgun;
	private readonly EnemieBase target;

	public WeaponTests()
	{
		weapon = game.Get<WeaponBase>("Objects/Player/WeaponHolder/Weapon");
		rifle = weapon.GetChild<WeaponComponent>(0);
		shotgun = weapon.GetChild<WeaponComponent>(1);
		rifle.Set("jamChancePercentage", 0f);
		shotgun.Set("jamChancePercentage", 0f);
		target = game.Get<EnemieBase>("Objects/Enemies/Target");
		game.Frames(10);
	}

	/// <summary>
	/// Holds shoot for the given frames before releasing, so weapons with canHold keep firing while
	/// it is held.
	/// </summary>
	private void Shoot(int frames = 1)
	{
		Game.Press("ui_shoot");
		game.Frames(frames);
		Game.Release("ui_shoot");
	}

	/// <summary>The ammo text shows the count, one character of it possibly glitched.</summary>
	private static void AssertAmmoText(string expected, WeaponComponent gun) =>
		Assert.True(expected.Length == gun.ammoText.Length && expected.Where((c, i) => c != gun.ammoText[i]).Count() <= 1, gun.ammoText);

	/// <summary>
	/// Counts the bullet casings still parented under child 3 of the gun.
	/// </summary>
	private int Bullets(WeaponComponent gun) => gun.GetChild(3).GetChildren().OfType<bullet>().Count();

	[Fact]
	public void ShotHitsTheAimedTargetWithLaserRecoilBulletAndOverdrive()
	{
		Shoot();
		Assert.Equal(90f, target.health);
		Assert.Equal(29, rifle.curAmmo);
		AssertAmmoText("29/30", rifle);
		Assert.True(weapon.curRecoilPower[0].X > 0);
		// A rifle shot builds overdrive on the shotgun rather than on itself.
		Assert.Equal(0.01f, shotgun.OverdrivePower, 5);

		var pointer = RenderingServer.Instances[(Rid)weapon.Get("pointerInstance")];
		var firePoint = rifle.GetChild<Node3D>(2);
		Assert.True(pointer.Visible);
		Assert.Equal(-28.9f, pointer.Transform.Origin.Z, 1);
		// The beam's Y scale equals the distance from the fire point to the pointer at about -28.9
		// on Z.
		Assert.Equal((pointer.Transform.Origin - firePoint.GlobalPosition).Length(), rifle.lazer.Scale.Y, 3);

		var casing = rifle.GetChild(3).GetChildren().OfType<bullet>().Single();
		Assert.True(casing.TopLevel);
		Assert.True(casing.LinearVelocity.Length() > 1.5f);
		// Stepping back one frame of velocity estimates the spawn point, which must lie within
		// 0.03 of BulletSpawner.
		var spawnedAt = casing.GlobalPosition - casing.LinearVelocity * (float)SceneTree.FrameTime;
		Assert.True((spawnedAt - rifle.GetNode<Node3D>("BulletSpawner").GlobalPosition).Length() < 0.03f);
		// A casing is expected to disappear between 14.8 and 15.1 seconds after the shot.
		game.Seconds(14.8);
		Assert.Equal(1, Bullets(rifle));
		game.Seconds(0.3);
		Assert.Equal(0, Bullets(rifle));

		weapon.QueueFree();
		game.Frames(1);
		Assert.DoesNotContain(pointer, RenderingServer.Instances.Values);
	}

	[Fact]
	public void ShotgunFiresSeveralPelletsPerShot()
	{
		Game.Tap("ui_alter");
		game.Frames(30);
		var printed = Game.Printed(() => Shoot());
		// Each of the 8 pellets prints one armour line, so the line count equals the pellets per
		// shot.
		Assert.Equal(8, printed.Split('\n').Count(line => line.Trim() == "No damage, armor"));
		Assert.Equal(5, shotgun.curAmmo);
		Assert.Equal(0.08f, rifle.OverdrivePower, 5);
	}

	[Fact]
	public void ReloadRefillsAfterItsTimeAndSwitchingChangesTheWeapon()
	{
		// A full magazine ignores reload.
		Game.Tap("ui_reload");
		Assert.False(weapon.reloading);
		Shoot();
		Game.Tap("ui_reload");
		Assert.True(weapon.reloading);
		// Switching is refused while a reload runs.
		Game.Tap("ui_alter");
		Assert.Same(rifle, weapon.curWeapon);
		// The refill lands between 2.9 and 3.1 seconds after reload starts.
		game.Seconds(2.9);
		Assert.Equal(29, rifle.curAmmo);
		game.Seconds(0.2);
		Assert.Equal(30, rifle.curAmmo);
		Assert.False(weapon.reloading);

		// Firing the last round starts a reload without any input.
		rifle.curAmmo = 1;
		Shoot();
		Assert.Equal(0, rifle.curAmmo);
		Assert.True(weapon.reloading);
		game.Seconds(3.1);
		Assert.Equal(30, rifle.curAmmo);

		Game.Tap("ui_alter");
		Assert.Same(shotgun, weapon.curWeapon);
		Assert.True(shotgun.GetChild<MeshInstance3D>(1).Visible && shotgun.lazer.Visible);
		Assert.False(rifle.GetChild<MeshInstance3D>(1).Visible || rifle.lazer.Visible);
		Assert.Equal(shotgun.backHand.GetPath(), weapon.rightHand.TargetNode);
		Assert.Equal(shotgun.frontHand.GetPath(), weapon.leftHand.TargetNode);
		var holder = game.Get<weaponHolder>("Objects/Player/WeaponHolder");
		Assert.Equal(45f, holder.focusedFov);
		Assert.Equal(6f, holder.Get("weaponMass"));
		game.Seconds(1);
		// A second after switching, the stowed rifle has moved to BackAnchor.
		Assert.Equal(weapon.GetNode<Node3D>("BackAnchor").Position, rifle.Position);
	}

	[Fact]
	public void JamStopsShootingUntilItClears()
	{
		// With a certain jam, holding shoot spends one round and ejects nothing; after the jam
		// clears a casing appears and shoot must be pressed again.
		rifle.Set("jamChancePercentage", 100f);
		Game.Press("ui_shoot");
		game.Frames(30);
		Assert.True(weapon.jammed);
		Assert.Equal(29, rifle.curAmmo);
		Assert.Equal(0, Bullets(rifle));
		game.Seconds(4);
		Assert.False(weapon.jammed);
		Assert.False(weapon.shootPressed);
		Assert.Equal(1, Bullets(rifle));
		Assert.Equal(29, rifle.curAmmo);
	}

	[Fact]
	public void BurstFiresItsStepsApartThenWaitsForTheFireRate()
	{
		// Three rounds per burst, 3 frames apart, take ammo from 30 to 27; a press during the
		// fire-rate wait fires nothing.
		rifle.Set("bulletsPerBurst", 3);
		rifle.Set("canHold", false);
		Shoot();
		Assert.Equal(29, rifle.curAmmo);
		game.Frames(3);
		Assert.Equal(28, rifle.curAmmo);
		game.Frames(3);
		Assert.Equal(27, rifle.curAmmo);
		game.Frames(4);
		Shoot(5);
		Assert.Equal(27, rifle.curAmmo);
		game.Seconds(0.2);
		Shoot();
		Assert.Equal(26, rifle.curAmmo);

		// The burst begun at 26 finishes within this second at 24, then holding for 10 frames with
		// canHold fires 3 more.
		game.Seconds(1);
		rifle.Set("canHold", true);
		Assert.Equal(24, rifle.curAmmo);
		Shoot(10);
		Assert.Equal(21, rifle.curAmmo);
	}

	[Fact]
	public void HolderFollowsAPlayerTurnAcross180TheShortWay()
	{
		var player = game.Get<PlayerEnvirement>("Objects/Player");
		var holder = game.Get<weaponHolder>("Objects/Player/WeaponHolder");
		player.RotationDegrees = new Vector3(0, 170, 0);
		game.Seconds(2);
		Assert.Equal(170f, holder.RotationDegrees.Y, 0);
		player.RotationDegrees = new Vector3(0, -170, 0);
		// Crossing from 170 to -170 must keep the holder beyond 165 degrees each frame, so it
		// never turns through 0.
		for (int i = 0; i < 120; i++)
		{
			game.Frames(1);
			Assert.True(Mathf.Abs(holder.RotationDegrees.Y) > 165f, holder.RotationDegrees.ToString());
		}
		Assert.Equal(-170f, holder.RotationDegrees.Y, 0);
	}
}
