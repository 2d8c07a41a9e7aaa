/*
 * Keeps a list of bodies in the hear group that are inside the area, and reports a hearing range
 * for a given node: the sphere radius, halved when a ray from the area to that node hits
 * something.
 */
using System.Collections.Generic;
using Godot;

using static Godot.GD;

public partial class noiceArea : Area3D
{
   public List<Node3D> inRangeNodes = new List<Node3D>();

   public CollisionShape3D shape;

   public override void _Ready()
   {
      
      shape = GetChild<CollisionShape3D>(0);
   }

   public void OnBodyEntered(Node3D node)
   {

      if (node.IsInGroup("hear"))
      {
         inRangeNodes.Add(node);
      }
   }

   public void OnBodyExited(Node3D node)
   {
      if (node.IsInGroup("hear"))
      {
         inRangeNodes.Remove(node);
      }
   }

   public float maxHearingDistance(Node3D node)
   {
      // Assumes the first child, read in _Ready, holds a SphereShape3D; a radius of 8 becomes 4
      // when the ray is blocked.
      float radius = ((SphereShape3D)shape.Shape).Radius;
      Godot.Vector3 selfPos = GlobalPosition;

      Godot.Vector3 playerPos = node.GlobalPosition;

      var spaceState = GetWorld3D().DirectSpaceState;

      var query = new PhysicsRayQueryParameters3D()
      {
         From = selfPos,
         To = playerPos,
         CollideWithBodies = true,
         CollisionMask = 2,
      };

      var result = spaceState.IntersectRay(query);

      if (result.Count>0)
      {
         radius /= 2;
      }

      return radius;
   }
}
