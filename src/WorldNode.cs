/*
 * Builds a randomly seeded, domain-warped fractal simplex noise texture of 2001 by 2001 pixels
 * when the node is ready, then hands it to the map tile generator to start the map.
 */
using Godot;



public partial class WorldNode : Node
{
	// this is the noise we use
	public NoiseTexture2D noiseTexture = new NoiseTexture2D();
	public RandomNumberGenerator rng = new RandomNumberGenerator();
	public override void _Ready()
	{
		base._Ready();
		noiseTexture.Width = 2001;
		noiseTexture.Height = 2001;
		// The seed is drawn from 0 to 10000 inclusive, so each run can give a different map.
		noiseTexture.Noise = new FastNoiseLite() {
            NoiseType = FastNoiseLite.NoiseTypeEnum.Simplex,
            Frequency = 0.0005f,
            FractalType = FastNoiseLite.FractalTypeEnum.Fbm,
            FractalOctaves = 10,
            FractalLacunarity = 2.5f,
            FractalGain = 0.6f,
            FractalWeightedStrength = 0.25f,
            Seed = rng.RandiRange(0, 10000),
            DomainWarpEnabled = true,
            DomainWarpType = FastNoiseLite.DomainWarpTypeEnum.Simplex,
            DomainWarpAmplitude = 30,
            DomainWarpFrequency = 0.05f,
            DomainWarpFractalType = FastNoiseLite.DomainWarpFractalTypeEnum.Progressive,
            DomainWarpFractalOctaves = 5,
            DomainWarpFractalLacunarity = 6,
            DomainWarpFractalGain = 0.5f,
        };
		// The generator is found by path and StartInstance is called by name, so that node must
		// exist and expose the method.
		GetNode("Map/MapTileGenerator").Call("StartInstance", noiseTexture);
    }
}
