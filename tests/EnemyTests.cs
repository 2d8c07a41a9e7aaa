using System.Linq;
using Godot;
using Xunit;

/// <summary>
/// Each fact builds a Game, in the default level or the arena, and checks one enemy behaviour:
/// damage through armoured colliders, doubled damage, contact hitboxes, chasing, hearing and
/// detection with alerts, walls that cut hearing, the jumper's leap cycle, the digger's states, the
/// turret's charge cycle and the spawner's timing. Facing treats -Z of the global basis as forward,
/// and Level flattens a vector to a horizontal unit vector, so facing checks ignore height. The
/// spawner fact counts 300 frames as five seconds, so it assumes 60 frames per second.
/// </summary>
public class EnemyTests
{
	private static Vector3 Facing(Node3D node) => -node.GlobalBasis.Z.Normalized();
	private static Vector3 Level(Vector3 v) => new Vector3(v.X, 0, v.Z).Normalized();

	[Fact]
	public void CollidersApplyDamageTypesThroughArmourToTheEnemy()
	{
		var game = new Game();
		var target = game.Get<EnemieBase>("Objects/Enemies/Target");
		var colliders = game.Get<Colliders>("Objects/Enemies/Target/Colliders");
		// The target starts at 100 health, and 10 of type 0 takes 10 off. Type 1 has no effect
		// while armoured, and type 2 wears the colliders' own selfHealth (25 to 15) instead. After
		// 40 more of type 2 the armour is gone, so 10 of type 1 takes 20 (90 to 70) and 10 of type
		// 2 takes 5 (70 to 65).
		colliders.GetDmg(10, 0);
		Assert.Equal(90f, target.health);
		colliders.GetDmg(10, 1);
		Assert.Equal(90f, target.health);
		colliders.GetDmg(10, 2);
		Assert.Equal(15f, colliders.Get("selfHealth"));
		Assert.Equal(90f, target.health);
		colliders.GetDmg(40, 2);
		Assert.False((bool)colliders.Get("armored"));
		colliders.GetDmg(10, 1);
		Assert.Equal(70f, target.health);
		colliders.GetDmg(10, 2);
		Assert.Equal(65f, target.health);
		// An invincible target ignores even 100 damage. After that, exactly 65 brings health to
		// zero, and the enemy leaves the tree by the next frame.
		target.invincible = true;
		colliders.GetDmg(100, 0);
		Assert.Equal(65f, target.health);
		target.invincible = false;
		colliders.GetDmg(65, 0);
		game.Frames(1);
		Assert.False(target.IsInsideTree());
	}

	[Fact]
	public void JumperDoublesPowerDamageAndHitboxesReachGetDamage()
	{
		var game = new Game(arena: true);
		var jumper = game.Get<PAenemieTest>("Objects/PAenemie");
		// The jumper reports twice the damage for type 1 (10 gives 20) and the given amount for
		// type 2.
		Assert.Contains("actual dmg: 20", Game.Printed(() => jumper.GetDmg(10, 1)));
		Assert.Contains("actual dmg: 10", Game.Printed(() => jumper.GetDmg(10, 2)));

		var follower = game.Get<Follower>("Objects/Follower");
		game.Frames(5);
		// The follower is placed 1 unit beside the player after five frames, and the contact
		// damage shows in the printed output of the next frame.
		follower.GlobalPosition = game.Get<Node3D>("Objects/Player").GlobalPosition + new Vector3(1, 0, 0);
		Assert.Contains("Follower received 5 DMG.", Game.Printed(() => game.Frames(1)));
	}

	[Fact]
	public void ChasersFaceAndMoveTowardThePlayerOnTheGround()
	{
		var game = new Game();
		var bot = game.Get<BoomBot>("Objects/Enemies/BoomBot");
		var player = game.Get<Node3D>("Objects/Player");
		player.GlobalPosition = new Vector3(10, 1, -20);
		// Moving the player far away lets one second of chasing be measured: the distance drops by
		// 4 to zero decimals while the bot keeps Y velocity 0, faces the player within 0.99 and
		// stays upright.
		float start = bot.GlobalPosition.DistanceTo(player.GlobalPosition);
		game.Seconds(1);
		Assert.Equal(start - 4, bot.GlobalPosition.DistanceTo(player.GlobalPosition), 0);
		Assert.Equal(0f, bot.Velocity.Y);
		Assert.True(Facing(bot).Dot(Level(player.GlobalPosition - bot.GlobalPosition)) > 0.99f);
		Assert.True(bot.GlobalBasis.Y.Dot(Vector3.Up) > 0.99f);

		var arena = new Game(arena: true);
		var follower = arena.Get<Follower>("Objects/Follower");
		var target = arena.Get<Node3D>("Objects/Player");
		// The follower is dropped from Y 6. It falls during the first ten frames, lands at Y 1
		// within two more seconds, and ends within 9 units of the player, facing them.
		follower.GlobalPosition = new Vector3(-15, 6, 5);
		arena.Frames(10);
		Assert.True(follower.Velocity.Y < 0 && follower.GlobalPosition.Y < 6);
		arena.Seconds(2);
		Assert.True(follower.IsOnFloor());
		Assert.Equal(1f, follower.GlobalPosition.Y, 2);
		Assert.True(follower.GlobalPosition.DistanceTo(target.GlobalPosition) < 9);
		Assert.True(Facing(follower).Dot(Level(target.GlobalPosition - follower.GlobalPosition)) > 0.99f);
	}

	[Fact]
	public void WalkerHearsDetectsChasesAndAlertsItsReinforcements()
	{
		var game = new Game();
		var walker = game.Get<EnemieWalker>("Objects/Enemies/Walker");
		var player = game.Get<PlayerEnvirement>("Objects/Player");
		game.Frames(10);
		// Walking with ui_left is not heard and leaves detection at 0. With ui_sprint added, the
		// player is heard and detection reaches about 0.5 after one second.
		Game.Press("ui_left");
		game.Seconds(1);
		Assert.False(walker.IsPlayerHeard());
		Assert.Equal(0f, walker.detectionCur);
		Game.Press("ui_sprint");
		game.Seconds(1);
		Assert.True(walker.IsPlayerHeard());
		Assert.InRange(walker.detectionCur, 0.4f, 0.6f);
		Assert.False(walker.detected);

		// The ally comes from the spawner's first scene and starts 5 to the side and 3 up. After
		// 1.1 more seconds both walkers are detected, the ally has dropped to Y 1, and the walker
		// runs at horizontal speed 7 toward the player.
		var ally = (EnemieWalker)((PackedScene[])game.Get<Spawner>("Objects/Enemies/Spawner").Get("EnemieScenes"))[0].Instantiate();
		walker.GetParent().AddChild(ally);
		ally.GlobalPosition = walker.GlobalPosition + new Vector3(5, 3, 0);
		game.Seconds(1.1);
		Assert.True(walker.detected);
		Assert.True(ally.detected);
		Assert.Equal(1f, ally.GlobalPosition.Y, 1);
		game.Frames(5);
		Assert.Equal(7f, new Vector2(walker.Velocity.X, walker.Velocity.Z).Length(), 2);
		Assert.True(walker.Velocity.Normalized().Dot(Level(player.GlobalPosition - walker.GlobalPosition)) > 0.99f);
	}

	[Fact]
	public void LayerTwoWallsHalveHearing()
	{
		var game = new Game();
		var walker = game.Get<EnemieWalker>("Objects/Enemies/Walker");
		var player = game.Get<PlayerEnvirement>("Objects/Player");
		// At 25 units with noise 30 the walker hears the player, but a 4×4×1 wall on collision
		// layer 2 placed halfway between stops that.
		player.GlobalPosition = walker.GlobalPosition + new Vector3(0, 0, -25);
		player.curNoice = 30;
		Assert.True(walker.IsPlayerHeard());
		Game.Wall(game.World, walker.GlobalPosition + new Vector3(0, 0, -12), new Vector3(4, 4, 1), 2);
		Assert.False(walker.IsPlayerHeard());

		var arena = new Game(arena: true);
		var ear = arena.Get<noiceArea>("Objects/NoiceArea");
		var listener = arena.Get<PlayerMovement>("Objects/Player");
		arena.Frames(1);
		Assert.Equal(new Node3D[] { listener }, ear.inRangeNodes);
		// In the arena the listener is the only node in range. Its start position gives 12.5, half
		// of the 25 it gets at (20, 1, -20), and at (0, 1, 30) it drops out of range after a
		// frame.
		Assert.Equal(12.5f, ear.maxHearingDistance(listener));
		listener.GlobalPosition = new Vector3(20, 1, -20);
		Assert.Equal(25f, ear.maxHearingDistance(listener));
		listener.GlobalPosition = new Vector3(0, 1, 30);
		arena.Frames(1);
		Assert.Empty(ear.inRangeNodes);
	}

	[Fact]
	public void JumperLeapsTowardThePlayerLandsAndLeapsAgain()
	{
		var game = new Game(arena: true);
		var jumper = game.Get<PAenemieTest>("Objects/PAenemie");
		var tail = jumper.GetNode<Node3D>("Tail");
		var player = game.Get<Node3D>("Objects/Player");
		float start = jumper.GlobalPosition.DistanceTo(player.GlobalPosition);
		// Within three frames the jumper is rising, and thirty frames later it is above Y 2. After
		// two more seconds it has landed more than 10 units closer, with its tail 1.5 to 2 units
		// away and pointing against its horizontal velocity. One second later it is rising again.
		game.Frames(3);
		Assert.True(jumper.Velocity.Y > 0);
		game.Frames(30);
		Assert.True(jumper.GlobalPosition.Y > 2);
		game.Seconds(2);
		Assert.True(jumper.IsOnFloor());
		Assert.True(jumper.GlobalPosition.DistanceTo(player.GlobalPosition) < start - 10);
		Assert.InRange(tail.GlobalPosition.DistanceTo(jumper.GlobalPosition), 1.5f, 2f);
		Assert.True((tail.GlobalPosition - jumper.GlobalPosition).Normalized().Dot(Level(jumper.Velocity)) < -0.9f);
		game.Seconds(1);
		Assert.True(jumper.Velocity.Y > 0);
	}

	[Fact]
	public void DiggerFallsOverGroundAndHoldsUnderIt()
	{
		var game = new Game(arena: true);
		var digger = game.Get<Digger>("Objects/Digger");
		// In open air the digger reports the Air state and sits at Y 4.5. Placed deep at Y -150
		// with no velocity, it reports UnderGround and holds that height exactly.
		game.Seconds(1);
		Assert.Equal("Air", digger.Get("state").ToString());
		Assert.Equal(4.5f, digger.GlobalPosition.Y, 1);
		digger.GlobalPosition = new Vector3(10, -150, -5);
		digger.Velocity = Vector3.Zero;
		game.Seconds(1);
		Assert.Equal("UnderGround", digger.Get("state").ToString());
		Assert.Equal(-150f, digger.GlobalPosition.Y);
	}

	[Fact]
	public void TurretFacesChargesFiresAndCoolsDown()
	{
		var game = new Game(arena: true);
		var turret = game.Get<EnemieWeaponBase>("Objects/Turret");
		var player = game.Get<Node3D>("Objects/Player");
		var material = (StandardMaterial3D)((CylinderMesh)turret.GetChild<MeshInstance3D>(1).Mesh).Material;
		// After one second the turret faces the player and its charge is between 0.15 and 0.3, and
		// the material's alpha always equals the charge. At 3.9 seconds the emission still has
		// blue. By 4.4 seconds it has fired: charge 0 and emission pure red. It stays at 0 for
		// another 5.4 seconds and starts charging again within 0.8 more.
		game.Seconds(1);
		Assert.True(Facing(turret).Dot((player.GlobalPosition - turret.GlobalPosition).Normalized()) > 0.99f);
		Assert.InRange((float)turret.Get("curCharge"), 0.15f, 0.3f);
		Assert.Equal((float)turret.Get("curCharge"), material.AlbedoColor.A);
		game.Seconds(2.9);
		Assert.True(material.Emission.B > 0);
		game.Seconds(0.5);
		Assert.Equal(0f, turret.Get("curCharge"));
		Assert.Equal(new Color(1, 0, 0, 1), material.Emission);
		game.Seconds(5.4);
		Assert.Equal(0f, turret.Get("curCharge"));
		game.Seconds(0.8);
		Assert.True((float)turret.Get("curCharge") > 0);
	}

	[Fact]
	public void SpawnerDropsTheFirstSceneEveryFiveSeconds()
	{
		var game = new Game();
		var enemies = game.Get<Node>("Objects/Enemies");
		int Walkers() => enemies.GetChildren().OfType<EnemieWalker>().Count();
		// One walker exists through frame 299, and the second appears on frame 300. It appears at
		// Y 25 with X and Z within ±200, and a third arrives five seconds later.
		game.Frames(299);
		Assert.Equal(1, Walkers());
		game.Frames(1);
		Assert.Equal(2, Walkers());
		var spawned = enemies.GetChildren().OfType<EnemieWalker>().Last();
		Assert.Equal(25f, spawned.GlobalPosition.Y);
		Assert.InRange(spawned.GlobalPosition.X, -200, 200);
		Assert.InRange(spawned.GlobalPosition.Z, -200, 200);
		game.Seconds(5);
		Assert.Equal(3, Walkers());
	}
}
