/*
 * Builds the default or arena scene and checks the HUD layout, the looping music, the laser
 * pointer's render instances and a thrown object's fall, reading private fields through Get and
 * rendering state through RenderingServer.Instances.
 */
using Godot;
using Xunit;

public class ScreenTests
{
	[Fact]
	public void HudShowsTheFrameRateAndPlacesItsControls()
	{
		var game = new Game();
		game.Frames(1);
		var fps = game.Get<FPScounter>("HUD/FPS");
		// After one frame the counter reads 60 and sits 40 pixels from the right of a 1152 wide
		// view; the crosshair is at the centre, 576 by 324.
		Assert.Equal("60", fps.Text);
		Assert.Equal(new Vector2(1152 - 40, 0), fps.Position);
		Assert.Equal(new Vector2(576, 324), game.Get<UiPositioner>("HUD/Crosshair").Position);
	}

	[Fact]
	public void MusicLoopsItsClip()
	{
		var game = new Game();
		var music = game.Get<soundController>("Music");
		int finished = 0;
		music.Finished += () => finished++;
		// The clip lasts 1.0 seconds, so 59 frames end before its first finish and 121 frames
		// cross two finishes, with Playing still true after them.
		game.Frames(59);
		Assert.Equal(0, finished);
		game.Frames(62);
		Assert.Equal(2, finished);
		Assert.True(music.Playing);
		Assert.Same(music.audioLoop, music.Stream);
		Assert.Equal(1.0, music.audioLoop.GetLength(), 3);
	}

	[Fact]
	public void LaserPointerBeamReachesTheHitOrItsLength()
	{
		var game = new Game(arena: true);
		var laser = game.Get<LazerPointer>("Objects/LazerPointer");
		game.Frames(1);
		var pointer = RenderingServer.Instances[(Rid)laser.Get("pointerInstance")];
		var beam = RenderingServer.Instances[(Rid)laser.Get("lazerInstance")];
		var cylinder = (CylinderMesh)laser.Get("cylinder");
		Assert.True(pointer.Visible);
		Assert.Equal(new Vector3(2, 1, -11.5f), pointer.Transform.Origin);
		Assert.Equal(9.5f, cylinder.Height, 4);
		// A beam of length 9.5 ending at the hit at -11.5 has its centre at -6.75, so it starts at
		// -2 and runs along Z.
		Assert.Equal(new Vector3(2, 1, -6.75f), beam.Transform.Origin);
		Assert.Equal(Vector3.Back, beam.Transform.Basis.Y.Round());

		// Turned to face +Z nothing is hit, so the pointer hides and the beam takes its full 25,
		// spanning -2 to 23 around 10.5.
		laser.RotationDegrees = new Vector3(0, 180, 0);
		game.Frames(1);
		Assert.False(pointer.Visible);
		Assert.Equal(25f, cylinder.Height);
		Assert.True((beam.Transform.Origin - new Vector3(2, 1, 10.5f)).Length() < 0.001f);

		laser.QueueFree();
		game.Frames(1);
		Assert.DoesNotContain(pointer, RenderingServer.Instances.Values);
		Assert.DoesNotContain(beam, RenderingServer.Instances.Values);
	}

	[Fact]
	public void ThrownObjectFallsWithDecayingGravityAndComesToRest()
	{
		var game = new Game(arena: true);
		var thrown = game.Get<ThrowableGrabber>("Objects/Throwable");
		game.Frames(1);
		// One frame takes (4, 3) to Y 3 - 19/60 and then scales the whole velocity by 0.98.
		Assert.Equal(new Vector3(4, 3 - 19f / 60, 0) * 0.98f, thrown.Velocity);
		game.Seconds(5);
		Assert.Equal(Vector3.Zero, thrown.Velocity);
		var rest = thrown.GlobalPosition;
		Assert.Equal(0.5f, rest.Y, 2);
		game.Frames(30);
		Assert.Equal(rest, thrown.GlobalPosition);
	}
}
