// Stand-in for the Godot 4 engine, which no registry here serves: 3D nodes with local and global
// transforms, the camera, meshes, skeletons, audio and the 2D controls.
using System;
using System.Collections.Generic;

namespace Godot
{
	public partial class Node3D : Node
	{
		private Transform3D transform = Transform3D.Identity;
		private Vector3? rotation;
		private bool topLevel;
		public bool Visible { get; set; } = true;

		public Transform3D Transform
		{
			get => transform;
			set { transform = value; rotation = null; }
		}

		public Vector3 Position
		{
			get => transform.Origin;
			set => transform.Origin = value;
		}

		public Vector3 Scale
		{
			get => transform.Basis.Scale;
			set => transform.Basis = Basis.FromEuler(Rotation) * Basis.FromScale(value);
		}

		/// <summary>Euler angles in radians, kept as they were set, as Godot keeps them.</summary>
		public Vector3 Rotation
		{
			get => rotation ?? transform.Basis.Orthonormalized().GetEuler();
			set
			{
				transform.Basis = Basis.FromEuler(value) * Basis.FromScale(Scale);
				rotation = value;
			}
		}

		public Vector3 RotationDegrees
		{
			get => Rotation * (180f / Mathf.Pi);
			set => Rotation = value * (Mathf.Pi / 180f);
		}

		private Node3D Parent3D => topLevel ? null : GetParent() as Node3D;

		public Transform3D GlobalTransform
		{
			get => Parent3D is { } parent ? parent.GlobalTransform * transform : transform;
			set => Transform = Parent3D is { } parent ? parent.GlobalTransform.AffineInverse() * value : value;
		}

		public Vector3 GlobalPosition
		{
			get => GlobalTransform.Origin;
			set => GlobalTransform = new Transform3D(GlobalTransform.Basis, value);
		}

		public Basis GlobalBasis => GlobalTransform.Basis;

		public Vector3 GlobalRotationDegrees
		{
			get => GlobalBasis.Orthonormalized().GetEuler() * (180f / Mathf.Pi);
			set => GlobalTransform = new Transform3D(Basis.FromEuler(value * (Mathf.Pi / 180f)) * Basis.FromScale(GlobalBasis.Scale), GlobalPosition);
		}

		/// <summary>A top-level node keeps its global transform and stops following its parent.</summary>
		public bool TopLevel
		{
			get => topLevel;
			set
			{
				var global = GlobalTransform;
				topLevel = value;
				GlobalTransform = global;
			}
		}

		public void LookAt(Vector3 target, Vector3? up = null)
		{
			var global = GlobalTransform;
			var looking = global.LookingAt(target, up ?? Vector3.Up);
			GlobalTransform = new Transform3D(looking.Basis * Basis.FromScale(global.Basis.Scale), global.Origin);
		}

		public World3D GetWorld3D() => GetTree()?.World;
	}

	public partial class Marker3D : Node3D { }

	public partial class Camera3D : Node3D
	{
		public float Fov { get; set; } = 75f;

		/// <summary>The first camera to enter the tree is the current one.</summary>
		internal override void EnteredTree()
		{
			GetViewport().camera ??= this;
		}

		/// <summary>Direction of the ray through a screen point; Fov is the vertical angle.</summary>
		public Vector3 ProjectRayNormal(Vector2 screenPoint)
		{
			var size = GetViewport().GetVisibleRect().Size;
			float tan = Mathf.Tan(Mathf.DegToRad(Fov) / 2f);
			var local = new Vector3((2f * screenPoint.X / size.X - 1f) * tan * size.X / size.Y, (1f - 2f * screenPoint.Y / size.Y) * tan, -1f);
			return (GlobalBasis.Orthonormalized() * local).Normalized();
		}
	}

	public partial class MeshInstance3D : Node3D
	{
		public Mesh Mesh { get; set; }

		/// <summary>Adds a static body child whose shape is made from the mesh.</summary>
		public void CreateTrimeshCollision()
		{
			var body = new StaticBody3D();
			// The shape here is an empty ConcavePolygonShape3D that ignores Mesh, so the body
			// collides with nothing, unlike Godot, which fills the shape with the mesh's
			// triangles.
			body.AddChild(new CollisionShape3D { Shape = new ConcavePolygonShape3D() });
			AddChild(body);
		}
	}

	public partial class MultiMeshInstance3D : Node3D
	{
		public MultiMesh Multimesh { get; set; }
	}

	public partial class Skeleton3D : Node3D
	{
		private readonly List<string> names = new();
		private readonly List<Vector3> positions = new();
		private readonly List<Quaternion> rotations = new();

		public int AddBone(string name)
		{
			names.Add(name);
			positions.Add(Vector3.Zero);
			rotations.Add(Quaternion.Identity);
			return names.Count - 1;
		}

		public int FindBone(string name) => names.IndexOf(name);
		public Vector3 GetBonePosePosition(int bone) => positions[bone];
		public void SetBonePosePosition(int bone, Vector3 position) => positions[bone] = position;
		public void SetBonePoseRotation(int bone, Quaternion rotation) => rotations[bone] = rotation;
	}

	public partial class SkeletonIK3D : Node3D
	{
		public Vector3 Magnet { get; set; }
		public string TargetNode { get; set; }
	}

	/// <summary>Plays its stream for the stream's length, then emits finished.</summary>
	public partial class AudioStreamPlayer : Node
	{
		private double position;
		private bool playing;
		public AudioStream Stream { get; set; }
		public bool Autoplay { get; set; }
		public event Action Finished;

		public bool Playing
		{
			get => playing;
			set { playing = value && Stream != null; position = 0; }
		}

		internal override void EnteredTree()
		{
			if (Autoplay) Playing = true;
		}

		internal void Advance(double delta)
		{
			if (!playing) return;
			position += delta;
			if (position < Stream.GetLength()) return;
			playing = false;
			Finished?.Invoke();
			EmitSignal("finished");
		}
	}

	public partial class Control : Node
	{
		public Vector2 Position { get; set; }
		public Vector2 Size { get; set; }
	}

	public partial class Label : Control
	{
		public string Text { get; set; } = "";
	}
}
