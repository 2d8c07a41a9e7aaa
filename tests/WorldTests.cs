/*
 * Checks the terrain built from world noise: 400 tiles with height collision that switches on only
 * near the player or target, detail that falls with distance, whole-map collision after its wait,
 * grass transforms and placed meshes.
 */
using System.Linq;
using Godot;
using Xunit;

public class WorldTests
{
	/// <summary>
	/// Reads the private shape3D of a tile to see whether its collision is on.
	/// </summary>
	private static bool Disabled(MapTile tile) => ((CollisionShape3D)tile.Get("shape3D")).Disabled;

	[Fact]
	public void WorldNoiseMakesFourHundredTilesWithHeightsCollisionAndDetail()
	{
		var game = new Game();
		var player = game.Get<PlayerEnvirement>("Objects/Player");
		var target = game.Get<EnemieBase>("Objects/Enemies/Target");
		player.GlobalPosition = new Vector3(10, 1, 10);
		game.Frames(3);
		var tiles = game.Get<Node>("Map").GetChildren().OfType<MapTile>().ToList();
		// Tiles are centred every 100 units from -950 to 950 on X and Z, twenty by twenty.
		MapTile Tile(float x, float z) => tiles.Single(t => t.Position == new Vector3(x, 0, z));
		Assert.Equal(400, tiles.Count);

		var image = ((WorldNode)game.World).noiseTexture.GetImage();
		var corner = Tile(-950, -950);
		var heights = (HeightMapShape3D)((CollisionShape3D)corner.Get("shape3D")).Shape;
		Assert.Equal(26 * 26, heights.MapData.Length);
		for (int i = 0; i < 26; i++)
			for (int i2 = 0; i2 < 26; i2++)
			{
				// Each height sample reads every fourth pixel; values at or below 0.14 become 3.5
				// plus the value, others are scaled by 25.
				float value = image.GetPixel(i2 * 4, i * 4).V;
				Assert.Equal(value <= 0.14f ? 3.5f + value : value * 25, heights.MapData[i * 26 + i2], 4);
			}

		Assert.True(Disabled(Tile(950, 950)));
		Assert.True(Disabled(Tile(-150, 50)));
		Assert.False(Disabled(Tile(50, -50)));
		// Moving the player to Z 150 switches off collision on the tile at (50, -50).
		player.GlobalPosition = new Vector3(10, 1, 150);
		game.Frames(1);
		Assert.True(Disabled(Tile(50, -50)));

		// The target near the far corner turns its collision on; raising the target and waiting
		// 5.1 seconds turns it off again.
		target.GlobalPosition = new Vector3(950, 10, 950);
		game.Frames(1);
		Assert.False(Disabled(Tile(950, 950)));
		target.GlobalPosition = new Vector3(950, 100, 950);
		player.GlobalPosition = new Vector3(10, 1, 10);
		game.Seconds(5.1);
		Assert.True(Disabled(Tile(950, 950)));

		int Detail(float x, float z) => ((PlaneMesh)Tile(x, z).mesh.Mesh).SubdivideWidth;
		// Subdivision drops with distance from the player: 24, then 14, then 4.
		Assert.Equal(24, Detail(50, -50));
		Assert.Equal(14, Detail(150, -50));
		Assert.Equal(4, Detail(350, 50));
		Assert.True(Tile(350, 50).Visible);
		Assert.False(Tile(-950, -950).Visible);
	}

	[Fact]
	public void WholeMapCollisionComesFromTheNoiseResourceAfterItsWait()
	{
		var game = new Game(arena: true);
		var terrain = game.Get<NoiceArrayCollision>("Objects/Terrain");
		game.Frames(5);
		// Collision is absent after 5 frames and present by frame 7.
		Assert.Empty(terrain.GetChildren());
		game.Frames(2);
		var heights = (HeightMapShape3D)terrain.GetChild<CollisionShape3D>(0).Shape;
		Assert.Equal(2001, heights.MapWidth);
		Assert.Equal(2001 * 2001, heights.MapData.Length);
		var image = GD.Load<NoiseTexture2D>("res://Assets/noises/new_noise_texture_2d.tres").GetImage();
		Assert.Equal(512, image.GetHeight());
		// 2001 samples map onto 512 pixels, so w = 1000 reads pixel row (int)(1000 * 512 / 2001) =
		// 255.
		foreach (var (w, h) in new[] { (0, 0), (1000, 7), (1999, 2000) })
			Assert.Equal(image.GetPixel((int)(512f / 2001 * h), (int)(512f / 2001 * w)).V * 25, heights.MapData[w * 2001 + h], 4);
	}

	[Fact]
	public void GrassTransformsCarryTheNoiseAndMeshesArePlaced()
	{
		var noise = new NoiseTexture2D { Width = 64, Height = 64, Noise = new FastNoiseLite { Seed = 3, Frequency = 0.2f } };
		// Index 7 is row 1, column 3, so x = -2 + 3 = 1 and y = -1; the noise pixel is 32 plus
		// each coordinate, here (33, 31).
		var grass = new GrassController().GenerateGrassTransforms(noise, 4f, 4);
		Assert.Equal(16, grass.Length);
		Assert.Equal(new Vector3(-2, -2, noise.GetImage().GetPixel(30, 30).V), grass[0].Origin);
		Assert.Equal(new Vector3(1, -1, noise.GetImage().GetPixel(33, 31).V), grass[7].Origin);

		var game = new Game(arena: true);
		var multimesh = game.Get<MultiMeshStart>("Objects/Grass").Multimesh;
		Assert.Equal(new Vector3(0, 0, 100), multimesh.GetInstanceTransform(1).Origin);
		Assert.Equal(new Vector3(100, 0, 0), multimesh.GetInstanceTransform(2).Origin);
		var body = game.Get<Node>("Objects/Rock").GetChildren().OfType<StaticBody3D>().Single();
		Assert.IsType<ConcavePolygonShape3D>(body.GetChild<CollisionShape3D>(0).Shape);
	}
}
