using System.Linq;
using Godot;
using Xunit;

/// <summary>
/// Each fact builds its own Game, drives it with the static Press, Tap and Release input calls,
/// steps it by frames or seconds, and checks the player's and followers' rigs. The facts cover the
/// spine and alternating feet, the clamped right-leg target, settling, mirrored hand markers and
/// head limits, and snapping foot targets, a trailing step target, cloth smoothing, wind and a
/// bobbing cloth tip. Input goes through static calls while frames are stepped per Game, so a fact
/// releases every action it presses before ending.
/// </summary>
public class AnimationTests
{
	[Fact]
	public void SpineFollowsTheLegTimerAndFeetStepInTurnThenSettle()
	{
		var game = new Game();
		var animation = game.Get<AnimationController>("Objects/Player/Animation");
		// Clumsiness is set through the script property by name before any frame runs, so the walk
		// below uses it from the start.
		animation.Set("clumsiness", 1f);
		var skeleton = animation.GetNode<Skeleton3D>("Armature/Model/Skeleton");
		var legs = animation.GetNode<legIkController>("Legs");
		var feet = new[] { legs.GetNode<Marker3D>("FootL"), legs.GetNode<Marker3D>("FootR") };
		// The rest pose is read after ten idle frames; the fact later asks for this exact value
		// after three seconds of standing.
		game.Frames(10);
		var rest = skeleton.GetBonePosePosition(0);

		Game.Press("ui_up");
		game.Frames(30);
		var spine = skeleton.GetBonePosePosition(0);
		Assert.NotEqual(rest, spine);
		int leftOnly = 0, rightOnly = 0;
		// Over 120 frames, a frame counts for one foot when only that foot moves more than 0.05;
		// both counts must pass 5, so each foot takes steps of its own rather than always moving
		// together.
		for (int i = 0; i < 120; i++)
		{
			var before = feet.Select(f => f.GlobalPosition).ToArray();
			game.Frames(1);
			var moved = feet.Select((f, n) => (f.GlobalPosition - before[n]).Length() > 0.05f).ToArray();
			if (moved[0] && !moved[1]) leftOnly++;
			if (moved[1] && !moved[0]) rightOnly++;
		}
		Assert.True(leftOnly > 5 && rightOnly > 5, $"{leftOnly} {rightOnly}");

		while (legs.LegController() != 1) game.Frames(1);
		var farFoot = new Vector3(-0.2f, -0.5f, 1.5f);
		feet[1].Position = farFoot;
		game.Frames(1);
		var rightHip = legs.GlobalPosition - 0.2f * legs.GlobalBasis.X;
		var reach = (legs.GlobalTransform * farFoot - rightHip).Normalized() * legs.legLen;
		Assert.True(((Vector3)legs.Get("legRTarget") - (rightHip + reach)).Length() < 1e-3f);

		Game.Release("ui_up");
		// Three seconds after ui_up is released, the spine must be back at its rest value exactly,
		// the feet must move less than 1e-4 over ten more frames, and each foot must rest at Y 0
		// to two decimals.
		game.Seconds(3);
		Assert.Equal(rest, skeleton.GetBonePosePosition(0));
		var settled = feet.Select(f => f.GlobalPosition).ToArray();
		game.Frames(10);
		Assert.All(feet, (f, n) => Assert.True((f.GlobalPosition - settled[n]).Length() < 1e-4f));
		Assert.All(settled, foot => Assert.Equal(0f, foot.Y, 2));
	}

	[Fact]
	public void HandTargetsMirrorOnSwapWithAlterAndHeadStaysInItsLimits()
	{
		var game = new Game();
		var hands = game.Get<IK_controller>("Objects/Player/Body/Armature/Skeleton/HandIK");
		var front = hands.markerFront.Position;
		var back = hands.markerBack.Position;
		var leftMagnet = hands.leftHand.Magnet;
		// Without ui_alter held, a swap tap leaves the front marker where it was.
		Game.Tap("ui_swap");
		Assert.Equal(front, hands.markerFront.Position);
		// With ui_alter held, a swap exchanges the front and back markers, negates their X, and
		// gives the left hand the right magnet with X negated.
		Game.Press("ui_alter");
		Game.Tap("ui_swap");
		Assert.Equal(new Vector3(-back.X, back.Y, back.Z), hands.markerFront.Position);
		Assert.Equal(new Vector3(-front.X, front.Y, front.Z), hands.markerBack.Position);
		Assert.Equal(new Vector3(-hands.rightMagnet.X, hands.rightMagnet.Y, hands.rightMagnet.Z), hands.leftHand.Magnet);
		// A second swap while ui_alter is still held restores the original markers and left
		// magnet, so the swap undoes itself.
		Game.Tap("ui_swap");
		Game.Release("ui_alter");
		Assert.Equal(front, hands.markerFront.Position);
		Assert.Equal(leftMagnet, hands.leftHand.Magnet);

		var head = game.Get<headIk>("Objects/Player/Head");
		// After one second the head's yaw magnitude is 45 degrees to one decimal, its pitch stays
		// within ±30 and its roll is exactly zero.
		game.Seconds(1);
		Assert.Equal(45f, Mathf.Abs(head.RotationDegrees.Y), 1);
		Assert.InRange(head.RotationDegrees.X, -30f, 30f);
		Assert.Equal(0f, head.RotationDegrees.Z);
	}

	[Fact]
	public void LegTargetsSnapBackAndClothTrailsBobsAndSways()
	{
		var game = new Game(arena: true);
		var follower = game.Get<Follower>("Objects/Follower");
		var feet = follower.GetNode<targetHolder>("Feet");
		var foot = feet.GetNode<Marker3D>("FootL");
		var step = follower.GetNode<IK_target>("Step");
		// Foot target 0 is stored as the offset (0.3, -0.9, 0) from the holder.
		Assert.True((feet.targetsPosition[0] - new Vector3(0.3f, -0.9f, 0)).Length() < 1e-4f);
		var stepStart = step.GlobalPosition;
		game.Frames(2);
		// The foot is pushed 5 units sideways, and one frame later it lies within 0.51 of holder
		// position plus offset, so it was pulled back and not left in place.
		foot.GlobalPosition += new Vector3(5, 0, 0);
		game.Frames(1);
		Assert.True((foot.GlobalPosition - (feet.GlobalPosition + feet.targetsPosition[0])).Length() <= 0.51f);

		Assert.Equal(stepStart, step.GlobalPosition);
		for (int i = 0; i < 60; i++)
		{
			game.Frames(1);
			// On every frame the step target's global position minus its curPosition has a
			// non-positive dot product with the follower's velocity, so it never leads in the
			// direction of travel.
			Assert.True((step.GlobalPosition - (Vector3)step.Get("curPosition")).Dot(follower.Velocity) <= 0);
		}
		Assert.NotEqual(stepStart, step.GlobalPosition);
		Assert.True(step.GlobalPosition.DistanceTo(follower.GlobalPosition) < 5f);

		var anchor = game.Get<Node3D>("Objects/ClothAnchor");
		var cloth = anchor.GetNode<clothFollower>("Cloth");
		anchor.GlobalPosition += new Vector3(3, 0, 0);
		game.Frames(1);
		// The anchor jumps 3 in X, and after one frame the cloth has closed 25/60 of the gap. That
		// leaves 3 × 35/60 = 1.75 behind, and after 30 more frames the remaining 1.75 × (35/60)^30
		// is below 1e-3. The test takes 60 frames per second here.
		Assert.Equal(anchor.GlobalPosition.X - 3 * (1 - 25f / 60), cloth.GlobalPosition.X, 3);
		game.Frames(30);
		Assert.Equal(anchor.GlobalPosition.X, cloth.GlobalPosition.X, 3);

		var wind = game.Get<clothJoint>("Objects/Cape/Joint").ConstantForce;
		Assert.NotEqual(new Vector3(1, 0, 0), wind);
		Assert.True((wind - new Vector3(1, 0, 0)).Abs() <= new Vector3(0.3f, 0.3f, 0.3f));

		var tip = anchor.GetNode<clothTarget>("ClothRoot/Link/ClothTip");
		Assert.Equal(1, tip.Get("offset"));
		// The anchor is moved 0.1 per frame for 20 frames. The tip's Y must stay within -0.5..-0.3
		// and rise above -0.4 at least once, and two frames after the motion stops it is back at
		// -0.5.
		var heights = Enumerable.Range(0, 20).Select(_ =>
		{
			anchor.GlobalPosition += new Vector3(0.1f, 0, 0);
			game.Frames(1);
			return tip.Position.Y;
		}).ToList();
		Assert.All(heights, y => Assert.InRange(y, -0.5f, -0.3f));
		Assert.True(heights.Max() > -0.4f);
		game.Frames(2);
		Assert.Equal(-0.5f, tip.Position.Y, 4);
	}
}
