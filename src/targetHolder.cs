/*
 * Keeps child markers near fixed offsets from this node. _Ready records each marker's world-space
 * offset. Each frame, a marker that has drifted out of a band around its offset distance is
 * snapped back to its offset, nudged 0.5 units along the parent body's movement direction.
 */
using Godot;
using System.Collections.Generic;

public partial class targetHolder : Node3D
{
	public Marker3D[] targets;
	public Godot.Vector3[] targetsPosition;
	public override void _Ready()
	{
		List<Marker3D> temp = new List<Marker3D>();
		// Every child must be a Marker3D, or the cast in this loop fails.
		foreach (Marker3D marker in GetChildren())
		{
			temp.Add(marker);
		}
		targets = temp.ToArray();
		List<Godot.Vector3> newTargets = new List<Godot.Vector3>();
		foreach (Node3D target in targets)
		{
			newTargets.Add(target.GlobalPosition - GlobalPosition);
		}
		targetsPosition = newTargets.ToArray();
		//print for debug
		foreach (Godot.Vector3 poss in targetsPosition)
		{
			GD.Print(poss);
		}
	}
	public override void _Process(double delta)
	{
		for (int x = 0; x < targets.Length; x++){
			// The band is the offset length ± 0.75, so an offset of length 2 allows distances
			// strictly between 1.25 and 2.75.
			if(!inRange(targets[x].GlobalPosition - GlobalPosition, targetsPosition[x].Length()-0.75f, targetsPosition[x].Length()+0.75f)){
				// The parent must be a CharacterBody3D. The offset is a world-space vector, so it
				// does not turn with this node.
				targets[x].GlobalPosition = GlobalPosition + targetsPosition[x] + GetParent<Godot.CharacterBody3D>().Velocity.Normalized()*0.5f;
			}
		}
	}
	public bool inRange(Godot.Vector3 vector, float from, float to)
	{
		return (vector.Length() > from) && (vector.Length() < to);
	}
}
