/*
 * Builds one terrain tile: it samples a noise image into a height-map collider, hands the noise to
 * the tile's shader, and then starts a timed loop that switches the mesh's level of detail by
 * distance to the player. The collider stays disabled until a body enters the tile's watch area,
 * and the loop turns it off again once no bodies are counted.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class MapTile : StaticBody3D
{
    /// <summary>
    /// With 26 samples scaled by collisionScale 4, the height map spans 25 × 4 = 100 units, the
    /// same as the spacing between tiles.
    /// </summary>
    public int subdivistions = 26; public float scale = 25;
    public MeshInstance3D mesh;
    public float CollisionRange = 150f;
    public Image noiseTexture;
    private CollisionShape3D shape3D;
    private Area3D area;
    public PackedScene collisionArea;
    private Node3D player;
    private Godot.RandomNumberGenerator rng = new Godot.RandomNumberGenerator();
    public float collisionScale = 4;

    private int lodLvl; private int lastLodLvl;
    private int objectCounter = 0;
    private ShaderMaterial SMaterial;

    public void ready(NoiseTexture2D noise)
    {
        createNoise(noise);
       player = GetNode<Node3D>("../../Objects/Player");
        mesh = GetChild<MeshInstance3D>(0);
        SMaterial = (ShaderMaterial)((PlaneMesh)mesh.Mesh).Material;
        SMaterial.SetShaderParameter("NOICE_PATTERN", noise);
        process();
    }
    public void createNoise(NoiseTexture2D noise)
    {
        noiseTexture = noise.GetImage();
        createNoiceCollision();
    }
    public void createNoiceCollision()
    {
        List<float> data = new List<float>();
        for (int i = 0; i < subdivistions; i++)
        {
            for (int i2 = 0; i2 < subdivistions; i2++)
            {
                var tempHsv = new Vector3();
                // Adding 950 shifts tile positions from -950..950 to pixel coordinates; the tile
                // at X = -950 samples pixel columns 0, 4, …, 100.
                var imagePoint = noiseTexture.GetPixel((int)(i2 * collisionScale + Position.X + 950), (int)(i * collisionScale + Position.Z + 950));
                imagePoint.ToHsv(out tempHsv.X, out tempHsv.Y, out tempHsv.Z);
                // HSV value is the brightness. Brightness 0.1 gives a height of 3.6 and 0.5 gives
                // 12.5, so dark pixels stay at a floor of at least 3.5.
                if (tempHsv.Z <= 0.14) data.Add(3.5f + tempHsv.Z); else data.Add(tempHsv.Z * scale);
            }

        }
        shape3D = new CollisionShape3D();
        HeightMapShape3D heightMap = new HeightMapShape3D();
        heightMap.MapWidth = subdivistions;
        heightMap.MapDepth = subdivistions;
        heightMap.MapData = data.ToArray();
        shape3D.Shape = heightMap;
        // The collider starts off; OnBodyEntered turns it on.
        shape3D.Disabled = true;
        shape3D.Scale = new Vector3(collisionScale, 1, collisionScale);
        area = new Area3D();
        // Bits 2 and 3 watch physics layers 3 and 4, and layer 0 keeps the area itself
        // undetectable.
        area.CollisionMask = (1 << 2) | (1 << 3);
        area.CollisionLayer = 0;
        area.Monitoring = true;
        area.Monitorable = false;
        CollisionShape3D collision = new CollisionShape3D();

        BoxShape3D box = new BoxShape3D();
        box.Size = new Vector3(100f, 50, 100);

        collision.Shape = box;
        area.AddChild(collision);
        collision.Position = new Vector3(0, 25, 0);
        AddChild(area);
        area.BodyEntered += OnBodyEntered;
        area.BodyExited += OnBodyExited;

        AddChild(shape3D);
    }

    private void OnBodyEntered(Node3D node)
    {
        objectCounter++;
        // Each entry enables the collider, but exits only decrement the counter; process disables
        // the collider on its next tick.
        shape3D.Disabled = false;
    }
    private void OnBodyExited(Node3D node)
    {
        objectCounter--;
    }
    public float distanceToPlayer()
    {
        return (player.GlobalPosition - GlobalPosition).Length();
    }
    public void ScreenEntered()
    {
        mesh.Visible = true;
    }

    public void ScreenExited()
    {
        mesh.Visible = false;
    }
    public void toggleCollision(bool turned)
    {
        shape3D.Disabled = !turned;

    }
    /// <summary>
    /// The method awaits before recursing, so each call ends and the stack never deepens. The timer
    /// runs every 3 to 5 seconds and is jittered so tiles don't all update on the same frame.
    /// </summary>
    public async void process()
    {
        await ToSignal(GetTree().CreateTimer(2f + rng.RandfRange(1f,3f)), "timeout");

        if (objectCounter == 0)
        {
            shape3D.Disabled = true;
        }
        processLod();
        process();
    }

    public void processLod()
    {
        bool toggle = true;

        // Beyond 500 the tile is hidden and its mesh is left alone. At exactly 500 no branch
        // matches, so the previous level stays.
        if (distanceToPlayer() > 500) { toggle = false; Visible = false; }
        if (distanceToPlayer() < 120) { lodLvl = 1; Visible = true; }else
        if (distanceToPlayer() < 240) { lodLvl = 2; Visible = true; } else
        if (distanceToPlayer() < 500) { lodLvl = 3; Visible = true; }
        // Comparing with lastLodLvl means the plane is rebuilt only when the level changes.
        if (toggle && lodLvl != lastLodLvl)
        {
            if (lodLvl == 1) { ((PlaneMesh)mesh.Mesh).SubdivideDepth = 24; ((PlaneMesh)mesh.Mesh).SubdivideWidth = 24; SMaterial.SetShaderParameter("fixSides", true); }
            else if (lodLvl == 2) { ((PlaneMesh)mesh.Mesh).SubdivideDepth = 14; ((PlaneMesh)mesh.Mesh).SubdivideWidth = 14; SMaterial.SetShaderParameter("fixSides", false); }
            else { ((PlaneMesh)mesh.Mesh).SubdivideDepth = 4; ((PlaneMesh)mesh.Mesh).SubdivideWidth = 4; SMaterial.SetShaderParameter("fixSides", false); }
            lastLodLvl = lodLvl;
        }
    }
}
