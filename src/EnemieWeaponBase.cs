/*
 * Each physics frame this node turns toward a target body taken from a fixed scene-tree path. Once
 * its child raycast hits something while aiming is allowed, it charges and fades in the beam mesh.
 * A separate physics ray query from the fire point sets the beam's length. When the charge reaches
 * 1, the material is reset, shoot runs, and aiming stays blocked until a cooldown timer ends.
 */
using Godot;
using Godot.Collections;
using System;

public partial class EnemieWeaponBase : Node3D
{
    private Node3D firePoint;
    private MeshInstance3D lazer;
    private StandardMaterial3D lazerMaterial;
    private float maxRange = 50;
    private float dmg = 10;
    private float chargeTime = 4;
    private float curCharge = 0;
    private float shootCooldown = 6;

    private bool aimed = false;
    private bool canAim = true;

    private RayCast3D ColliderRay;
    private Dictionary ray;
    private PhysicsRayQueryParameters3D rayParams = new PhysicsRayQueryParameters3D();

    public CharacterBody3D target;

    public override void _Ready() {
        target = GetTree().Root.GetChild(0).GetChild(2).GetChild<CharacterBody3D>(0);
        firePoint = GetChild<Node3D>(2);
        lazer = GetChild<MeshInstance3D>(1);
        // Assumes the laser child's mesh is a CylinderMesh holding a StandardMaterial3D, whose
        // colours are then changed in place.
        lazerMaterial = (StandardMaterial3D)((CylinderMesh)lazer.Mesh).Material;
        ColliderRay = firePoint.GetChild<RayCast3D>(0);
        lazerMaterial.AlbedoColor = new Color(0, 0, 0, 0);
    }

    public override void _PhysicsProcess(double delta) {
        GlobalTransform = GDLibrary.rotateToDirection(GlobalTransform, target.GlobalPosition - GlobalPosition, (float)delta * 10);
        // aimed is only set here, so charging continues even if the raycast later stops colliding.
        if (ColliderRay.IsColliding() && canAim) {
            aimed = true;
        }
        PrepareShot((float)delta);
        getRay();
    }

    private void getRay() {
        Vector3 from = firePoint.GlobalPosition;
        // -Z of the basis is forward in Godot, so the ray ends maxRange units ahead of the fire
        // point.
        Vector3 to = -firePoint.GlobalBasis.Z * maxRange + firePoint.GlobalPosition;
        var SpaceState = GetWorld3D().DirectSpaceState;
        rayParams.From = from;
        rayParams.To = to;
        rayParams.CollideWithBodies = true;
        rayParams.CollideWithAreas = true;
        rayParams.CollisionMask = 7;
        ray = SpaceState.IntersectRay(rayParams);
        if (aimed) renderLazer(from, to);
    }

    private void renderLazer(Vector3 from, Vector3 to) {
        if (ray.Count != 0) {
            // Y scale becomes the hit distance, and the mesh is moved half that distance along -Z
            // so it spans from fire point to hit; a hit 20 units away gives scale 20 and offset
            // -10.
            lazer.Scale = new Vector3(1, ((Vector3)ray["position"] - firePoint.GlobalPosition).Length(), 1);
            lazer.Position = firePoint.Position + new Vector3(0, 0, -((Vector3)ray["position"] - firePoint.GlobalPosition).Length() / 2);
        }
        else {
            lazer.Scale = new Vector3(1, maxRange, 1);
            lazer.Position = firePoint.Position + new Vector3(0, 0, -maxRange / 2);
        }
    }

    private void PrepareShot(float delta) {
        if (aimed) {
            // With chargeTime 4, each aimed second adds 0.25, so a full charge takes about four
            // seconds.
            curCharge += delta / chargeTime;
            lazerMaterial.AlbedoColor = new Color(0, 0, 0, curCharge);
            if (curCharge >= 0.9f) {
                // Above 0.9, red fades from 1 to 0 while blue rises from 0 to 1; at 0.95 both are
                // 0.5.
                lazerMaterial.Emission = new Color((1 - curCharge) * 10, 0, (curCharge - 0.9f) * 10);
            }
            if (curCharge >= 1) {
                curCharge = 0;
                lazerMaterial.AlbedoColor = new Color(0, 0, 0, 0);
                lazerMaterial.Emission = new Color(1, 0, 0, 1);
                shoot();
                aimed = false;
                canAim = false;
                // Not awaited, so this returns at once and canAim turns true only when the timer
                // fires.
                ShootCd(shootCooldown);
            }
        }
    }

    public void shoot() {
        if (ColliderRay.IsColliding()) {
        }
    }

    private async void ShootCd(float time) {
        await ToSignal(GetTree().CreateTimer(time), "timeout");
        canAim = true;
    }
}
