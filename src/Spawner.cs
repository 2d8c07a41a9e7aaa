/*
 * Earns one point per second and, at five points, spends them to spawn the first exported enemy
 * scene under this node's parent at a random spot 25 units up within ±200 on X and Z.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class Spawner : Node3D
{
	private RandomNumberGenerator rng;
	private Node enemieHolder;
	private int points = 0;
	private List<enemiePrefab> enemiePrefabs = new List<enemiePrefab>();

	[Export] private PackedScene[] EnemieScenes;
	[Export] private int[] EnemiePrices;

	public override void _Ready()
	{
		rng = new RandomNumberGenerator();
		enemieHolder = GetParent<Node>();
		for (int i = 0; i < EnemieScenes.Length; i++)
		{
			// Scenes and prices are paired by index.
			enemiePrefabs.Add(new enemiePrefab(EnemieScenes[i], EnemiePrices[i]));
		}

		MakeStep();
	}

	public async void MakeStep()
	{
		await ToSignal(GetTree().CreateTimer(1.0), "timeout");
		points++;
		if(points >= 5)
		{
			points -= 5;

			CharacterBody3D enemie = (CharacterBody3D)enemiePrefabs[0].getObject().Instantiate();

			enemieHolder.AddChild(enemie);
			enemie.GlobalPosition = new Vector3(rng.RandfRange(-200, 200), 25, rng.RandfRange(-200, 200));
		}

		// Calling itself again after the await keeps the one-second loop running.
		MakeStep();
	}

	private class enemiePrefab
	{
		private PackedScene enemieScene;
		public int enemiePrice;

		public PackedScene getObject() { return enemieScene; }

		public enemiePrefab(PackedScene scene, int price)
		{
			enemieScene = scene;
			enemiePrice = price;
		}
	}
}
