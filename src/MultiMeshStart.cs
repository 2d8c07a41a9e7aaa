/*
 * Places three unrotated mesh instances at startup: one at the origin, one 100 units along Z and
 * one 100 units along X. The MultiMesh must hold at least three instances.
 */
using Godot;

public partial class MultiMeshStart : MultiMeshInstance3D
{
	public override void _Ready()
	{
		Multimesh.SetInstanceTransform(0,
			new Transform3D(Basis.Identity, Vector3.Zero));
		Multimesh.SetInstanceTransform(1,
			new Transform3D(Basis.Identity, new Vector3(0, 0, 100)));
		 Multimesh.SetInstanceTransform(2,
			new Transform3D(Basis.Identity, new Vector3(100, 0, 0)));
	}
}
