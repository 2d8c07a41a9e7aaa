/*
 * Drives the player scene through the Game harness with simulated input, frame steps and timed
 * waits, and checks movement state, horizontal speed, facing, noise and camera behaviour after
 * each step. Each test builds its own Game, fetches nodes by scene path and steps a few frames
 * first so the player is settled on the floor before input arrives. Checks sit between steps, so
 * the order of Press, Release, Tap and Frames calls matters: a check with no frame step before it
 * reads the state produced by the input alone. CameraStopsAtWall is shared by the CameraController
 * and CameraBaseController tests.
 */
using Godot;
using Xunit;
using States = PlayerMovement.States;

public class PlayerTests
{
	/// <summary>
	/// Only X and Z are measured, so jumping or falling never changes the walk and run speeds
	/// compared against it.
	/// </summary>
	private static float Speed(CharacterBody3D body) => new Vector2(body.Velocity.X, body.Velocity.Z).Length();
	/// <summary>
	/// Godot nodes look down negative Z, so a body facing right gives Vector3.Right and a dot
	/// product near 1.
	/// </summary>
	private static Vector3 Facing(Node3D node) => -node.GlobalBasis.Z.Normalized();

	[Fact]
	public void PlayerWalksRunsAndJumpsRelativeToTheCamera()
	{
		var game = new Game();
		var player = game.Get<PlayerEnvirement>("Objects/Player");
		game.Frames(10);
		Assert.True(player.IsOnFloor());
		Assert.Equal(States.Idle, player.state);
		// Kept so the landing height can be compared to two decimals after the jump.
		float floorY = player.Position.Y;

		Game.Press("ui_up");
		game.Frames(20);
		Assert.Equal(States.Walk, player.state);
		Assert.Equal(7f, Speed(player), 2);
		// With the default camera, ui_up moves toward negative Z, so nearly all of the 7 speed
		// lies on that axis.
		Assert.True(player.Velocity.Z < -6.9f);
		Game.Press("ui_sprint");
		game.Frames(20);
		Assert.Equal(States.Run, player.state);
		Assert.Equal(11f, Speed(player), 2);
		Game.Release("ui_sprint");
		Game.Release("ui_up");
		game.Frames(30);
		Assert.Equal(States.Idle, player.state);

		Game.Tap("ui_accept");
		// There is no frame step between the tap and this check, so the 9 upward velocity has to
		// be set by the input itself.
		Assert.Equal(9f, player.Velocity.Y);
		game.Frames(10);
		Assert.Equal(States.Air, player.state);
		Assert.True(player.Position.Y > floorY + 1);
		// Seventy frames after the tap give the jump time to rise past floorY + 1 and fall back to
		// the floor.
		game.Frames(60);
		Assert.True(player.IsOnFloor());
		Assert.Equal(floorY, player.Position.Y, 2);

		Game.Press("ui_right");
		game.Frames(30);
		// A dot product above 0.95 allows the body to be about 18 degrees off the move direction.
		Assert.True(Facing(player).Dot(Vector3.Right) > 0.95f);
	}

	[Fact]
	public void SprintTapDashesOnceInItsCooldown()
	{
		var game = new Game();
		var player = game.Get<PlayerEnvirement>("Objects/Player");
		game.Frames(10);
		Game.Press("ui_up");
		// A sprint tap while moving starts a dash at once, and the whole velocity, vertical part
		// included, has length 25.
		Game.Tap("ui_sprint");
		Assert.Equal(States.Dash, player.state);
		Assert.Equal(25f, player.Velocity.Length(), 3);
		game.Frames(10);
		Assert.NotEqual(States.Dash, player.state);
		// A tap 10 frames after the dash is refused by the cooldown; 1.4 seconds later the next
		// tap is accepted.
		Game.Tap("ui_sprint");
		Assert.NotEqual(States.Dash, player.state);
		game.Seconds(1.4);
		Game.Tap("ui_sprint");
		Assert.Equal(States.Dash, player.state);

		game.Seconds(1);
		// Sprint held for 20 frames counts as running, not a tap, so releasing it must not start a
		// dash.
		Game.Press("ui_sprint");
		game.Frames(20);
		Game.Release("ui_sprint");
		Assert.NotEqual(States.Dash, player.state);
	}

	[Fact]
	public void CrouchingSlowsAndShortensThePlayer()
	{
		var game = new Game();
		var player = game.Get<PlayerEnvirement>("Objects/Player");
		// The cast expects child 2 of the player to be the capsule collision shape.
		var capsule = (CapsuleShape3D)player.GetChild<CollisionShape3D>(2).Shape;
		game.Frames(10);
		// Crouch toggles: the first tap shrinks the capsule from 2 to 1.4 and the second restores
		// it.
		Game.Tap("ui_crouch");
		Assert.Equal(1.4f, capsule.Height, 4);
		Game.Press("ui_up");
		game.Frames(60);
		Assert.Equal(States.Crouched, player.state);
		Assert.Equal(3f, Speed(player), 1);
		Game.Tap("ui_crouch");
		Assert.Equal(2f, capsule.Height);
		game.Frames(30);
		Assert.Equal(States.Walk, player.state);
	}

	[Fact]
	public void FocusingDropsRunningAndTurnsToTheCamera()
	{
		var game = new Game();
		var player = game.Get<PlayerEnvirement>("Objects/Player");
		game.Frames(10);
		Game.Press("ui_up");
		Game.Press("ui_sprint");
		game.Frames(20);
		Assert.Equal(States.Run, player.state);
		// The large mouse move turns the camera well away from the run direction, so the final
		// check shows the body turned to the camera instead of keeping its heading.
		Game.Mouse(1500, 0);
		Game.Press("ui_focus");
		game.Frames(60);
		Assert.Equal(States.Walk, player.state);
		Assert.Equal(7f, Speed(player), 1);
		var camera = game.Tree.Root.GetCamera3D();
		var view = Facing(camera);
		// The camera forward is flattened onto XZ before the comparison because the player only
		// yaws.
		Assert.True(Facing(player).Dot(new Vector3(view.X, 0, view.Z).Normalized()) > 0.95f);
	}

	[Fact]
	public void SingleHandedWeaponTurnsThePlayerToAStraightMove()
	{
		var game = new Game();
		var player = game.Get<PlayerEnvirement>("Objects/Player");
		game.Frames(10);
		// ui_alter selects the single-handed weapon, after which moving right still turns the body
		// toward the move.
		Game.Tap("ui_alter");
		Assert.True(player.holder.isSingleHanded());
		Game.Press("ui_right");
		game.Frames(30);
		Assert.True(Facing(player).Dot(Vector3.Right) > 0.95f);
	}

	[Fact]
	public void NoiseFollowsTheMovementState()
	{
		var game = new Game();
		var player = game.Get<PlayerEnvirement>("Objects/Player");
		game.Frames(10);
		Assert.Equal(1.5f, player.curNoice);
		// Expected noise levels are 1.5 idle, 30 walking, 75 running and 5 crouched; two frames
		// are enough for walk and run to apply.
		Game.Press("ui_up");
		game.Frames(2);
		Assert.Equal(30f, player.curNoice);
		Game.Press("ui_sprint");
		game.Frames(2);
		Assert.Equal(75f, player.curNoice);
		Game.Release("ui_sprint");
		Game.Tap("ui_crouch");
		game.Frames(30);
		Assert.Equal(5f, player.curNoice);
		Game.Release("ui_up");
		game.Frames(30);
		Assert.Equal(1.5f, player.curNoice);
	}

	[Fact]
	public void CameraTurnsSwapsShouldersAimsAndStopsAtWalls()
	{
		var game = new Game();
		var cameraBase = game.Get<CameraController>("Objects/Player/CameraBase");
		var camera = game.Tree.Root.GetCamera3D();
		game.Frames(30);
		// A 100 unit mouse move settles at -6 degrees of yaw, so each unit turns 0.06 degrees with
		// the opposite sign.
		Game.Mouse(100, 0);
		game.Frames(60);
		Assert.Equal(-6f, cameraBase.GlobalRotationDegrees.Y, 1);

		// Focus narrows the FOV from 90 to 60, and releasing it returns to 90 within 60 frames.
		Game.Press("ui_focus");
		game.Frames(60);
		Assert.Equal(60f, camera.Fov);
		Game.Release("ui_focus");
		game.Frames(60);
		Assert.Equal(90f, camera.Fov);

		Game.Tap("ui_swap");
		game.Frames(60);
		Assert.Equal(new Vector3(-1, 0, 0), cameraBase.PositionsHolder.Position);
		Game.Press("ui_alter");
		// Swapping with ui_alter held sets cameraSwap, and a second later the holder's focusedFov
		// is 45.
		Game.Tap("ui_swap");
		Game.Release("ui_alter");
		Assert.True(cameraBase.cameraSwap);
		game.Seconds(1);
		Assert.Equal(45f, cameraBase.Wholder.focusedFov);

		CameraStopsAtWall(game, cameraBase, cameraBase.virtualCamera, cameraBase.predictedPosition);
		// The pitch limit is checked before any frame step: a huge upward move clamps the virtual
		// pitch at 80.
		Game.Mouse(0, -5000);
		Assert.Equal(80f, cameraBase.virtualRotation.X);
	}

	[Fact]
	public void CameraYawWrapsAcross180WithoutSpinningBack()
	{
		var game = new Game();
		var cameraBase = game.Get<CameraController>("Objects/Player/CameraBase");
		game.Frames(5);
		// The yaw is set directly and given two seconds to settle at 175 before the wrap is
		// crossed.
		cameraBase.virtualRotation = new Vector3(0, 175, 0);
		game.Seconds(2);
		Assert.Equal(175f, cameraBase.GlobalRotationDegrees.Y, 1);
		// At 0.06 degrees per unit, -500/3 units turns the yaw by +10, from 175 to 185, which
		// wraps to -175.
		Game.Mouse(-500f / 3, 0);
		for (int i = 0; i < 60; i++)
		{
			game.Frames(1);
			// The magnitude must stay above 170 on every frame, which fails if the yaw swings back
			// through 0.
			Assert.True(Mathf.Abs(cameraBase.GlobalRotationDegrees.Y) > 170f);
		}
		Assert.Equal(-175f, cameraBase.GlobalRotationDegrees.Y, 1);
		Assert.Equal(-175f, cameraBase.virtualRotation.Y, 1);
	}

	[Fact]
	public void CameraBaseTurnsSwapsAndStopsAtWallsForAPlainPlayer()
	{
		// The arena scene carries CameraBaseController, which exposes the same PositionsHolder,
		// virtualCamera and predictedPosition nodes.
		var game = new Game(arena: true);
		var cameraBase = game.Get<CameraBaseController>("Objects/Player/CameraBase");
		game.Frames(30);
		Game.Mouse(-100, 0);
		Game.Tap("ui_swap");
		game.Frames(60);
		Assert.Equal(6f, cameraBase.GlobalRotationDegrees.Y, 1);
		Assert.Equal(new Vector3(-1, 0, 0), cameraBase.PositionsHolder.Position);
		Assert.Equal(90f, game.Tree.Root.GetCamera3D().Fov);
		CameraStopsAtWall(game, cameraBase, cameraBase.virtualCamera, cameraBase.predictedPosition);
	}

	/// <summary>
	/// Confirms the virtual camera starts on the predicted spot, then puts a wall across the ray
	/// from the base to that spot and expects the camera to stop just short of the wall.
	/// </summary>
	private static void CameraStopsAtWall(Game game, Node3D cameraBase, Node3D virtualCamera, Node3D spot)
	{
		Vector3 from = cameraBase.GlobalPosition, to = spot.GlobalPosition;
		Assert.True((to - virtualCamera.GlobalPosition).Length() < 0.01f);
		float wallZ = (from.Z + to.Z) / 2;
		// The wall is 0.2 deep and centred 0.1 past wallZ, so for a spot at greater Z than the
		// base its near face lies exactly at wallZ.
		Game.Wall(game.World, new Vector3(from.X, from.Y, wallZ + 0.1f), new Vector3(20, 20, 0.2f), 1);
		game.Frames(1);
		// Interpolates along the ray to the plane z = wallZ; with from.Z 0 and to.Z 4, wallZ is 2
		// and the fraction is 0.5.
		var hit = from + (to - from) * ((wallZ - from.Z) / (to.Z - from.Z));
		// The camera is expected to sit 0.2 back from the hit, toward the base.
		var expected = hit - (to - from).Normalized() * 0.2f;
		Assert.True((virtualCamera.GlobalPosition - expected).Length() < 0.01f);
	}
}
