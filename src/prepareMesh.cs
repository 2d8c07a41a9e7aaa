/*
 * Builds a static trimesh collision body from this mesh when the node is ready.
 */
using Godot;

public partial class prepareMesh : MeshInstance3D
{

	public override void _Ready()
	{
		base.CreateTrimeshCollision();

		
	}

}
