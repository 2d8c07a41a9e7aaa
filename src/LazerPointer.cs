/*
 * On ready, builds a sphere and a thin cylinder that share one shader material. It registers both
 * directly as RenderingServer instances in this node's world. Each frame a ray along the node's
 * forward axis, up to lazerLength long, puts the sphere at the hit point. The same ray stretches
 * the cylinder from the node to that hit, or to full length on a miss. Both instances are freed on
 * predeletion.
 */
using Godot;

public partial class LazerPointer : Node3D
{

	private CylinderMesh cylinder;
	private SphereMesh lazerPointer;
	private Rid pointerInstance;
	private Rid lazerInstance;

	public override void _Ready()
	{
		Shader shader = ResourceLoader.Load<Shader>("res://Assets/shaders/lazer.gdshader");
		var shaderMaterial = new ShaderMaterial();
		shaderMaterial.Shader = shader;

		lazerPointer = new SphereMesh();
		lazerPointer.Height = 0.2f;
		lazerPointer.Radius = 0.1f;
		lazerPointer.RadialSegments = 16;
		lazerPointer.Rings = 8;

		lazerPointer.Material = shaderMaterial;
		pointerInstance = RenderingServer.InstanceCreate();
		RenderingServer.InstanceSetBase(pointerInstance, lazerPointer.GetRid());
		RenderingServer.InstanceSetScenario(pointerInstance, GetWorld3D().Scenario);
		// The sphere stays hidden until the first ray hit.
		RenderingServer.InstanceSetVisible(pointerInstance, false);

		cylinder = new CylinderMesh();
		cylinder.TopRadius = 0.01f;
		cylinder.BottomRadius = 0.01f;
		// Placeholder height; _Process overwrites it every frame with the beam length.
		cylinder.Height = 1.0f;
		cylinder.RadialSegments = 8;
		cylinder.Rings = 1;

		cylinder.Material = shaderMaterial;
		lazerInstance = RenderingServer.InstanceCreate();
		RenderingServer.InstanceSetBase(lazerInstance, cylinder.GetRid());
		RenderingServer.InstanceSetScenario(lazerInstance, GetWorld3D().Scenario);
		
	}

	public override void _Process(double delta)
	{
		Vector3 from = GlobalPosition;
		// Godot's forward is -Z, so the ray ends lazerLength units in front of the node.
		Vector3 target = GlobalPosition - GlobalBasis.Z * lazerLength;
		var spaceSt = GetWorld3D().DirectSpaceState;
		PhysicsRayQueryParameters3D query = new();
		query.From = from;
		query.To = target;
		query.CollideWithBodies = true;
		var result = spaceSt.IntersectRay(query);

		if (result.Count > 0)
		{
			RenderingServer.InstanceSetVisible(pointerInstance, true);
			// Identity basis, because the sphere only marks the hit point and needs no
			// orientation.
			Transform3D pointer_xform = new Transform3D(Basis.Identity, (Vector3)result["position"]);
			RenderingServer.InstanceSetTransform(pointerInstance, pointer_xform);
			cylinder.Height = ((Vector3)result["position"] - from).Length();
			// Cylinder meshes extend along local Y, so a quarter turn about X lays the beam along
			// the node's Z axis. Centering it halfway makes it span node to hit: a hit 10 units
			// ahead gives height 10, centered 5 ahead.
			Transform3D cylinder_xform = new Transform3D(GlobalBasis.Rotated(GlobalBasis.X, Mathf.Pi / 2.0f), GlobalPosition + ((Vector3)result["position"] - from) / 2.0f);
			RenderingServer.InstanceSetTransform(lazerInstance, cylinder_xform);
		} else
		{
			RenderingServer.InstanceSetVisible(pointerInstance, false);
			// On a miss the beam shows at full length, so the default 25 centers it 12.5 units
			// ahead.
			cylinder.Height = lazerLength;
			Transform3D cylinder_xform = new Transform3D(GlobalBasis.Rotated(GlobalBasis.X, Mathf.Pi / 2.0f), GlobalPosition + (target - from) / 2.0f);
			RenderingServer.InstanceSetTransform(lazerInstance, cylinder_xform);
		}
		
	}

	private float lazerLength = 25.0f;

	public override void _Notification(int what)
	{
		// The instances are not freed with the node, so they would stay drawn after it is gone.
		if (what == NotificationPredelete)
		{
			RenderingServer.FreeRid(pointerInstance);
			RenderingServer.FreeRid(lazerInstance);
		}
	}
	
}
