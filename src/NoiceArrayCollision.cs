/*
 * Builds heightmap collision from a noise texture. It loads the texture, waits briefly, and
 * samples a square grid of pixels, using each pixel's HSV value times scale as a height. The
 * heights go into a new CollisionShape3D child.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class NoiceArrayCollision : Node3D
{
	public NoiseTexture2D noise;
	public Image noiseTexture;
	public int subdivistions = 2001;
	public float scale = 25f;

	public override void _Ready()
	{
		createNoise();
	}

	public async void createNoise(){
		noise = GD.Load<NoiseTexture2D>("res://Assets/noises/new_noise_texture_2d.tres");
		// NoiseTexture2D generates its image asynchronously, so the image is read only after this
		// delay.
		await ToSignal(GetTree().CreateTimer(.1f),SceneTreeTimer.SignalName.Timeout);
		noiseTexture = noise.GetImage();
		createNoiceCollision();
	}

	public void createNoiceCollision(){
		// Filled row by row (w outer, h inner), matching the width-by-depth layout set below; 2001
		// squared gives 4,004,001 heights.
		List<float> mapData = new List<float>();
		for (int w = 0; w < subdivistions; w++) {
			for (int h = 0; h < subdivistions; h++) {
				Vector3 hsv = new Vector3();
				// Both coordinates step by the texture height; a 512-pixel texture with 2001
				// subdivisions advances about 0.256 pixels per sample.
				noiseTexture.GetPixel((int)((float)noiseTexture.GetHeight()/subdivistions*h),(int)((float)noiseTexture.GetHeight()/subdivistions*w)).ToHsv(out hsv.X,out hsv.Y, out hsv.Z);
				mapData.Add(hsv.Z*scale);
			}
		}

		CollisionShape3D collisionShape = new CollisionShape3D();
		HeightMapShape3D shapeStorage = new HeightMapShape3D();
		shapeStorage.MapWidth = subdivistions;
		shapeStorage.MapDepth = subdivistions;
		shapeStorage.MapData = mapData.ToArray();
		collisionShape.Shape = shapeStorage;

		AddChild(collisionShape);
	}
}
