/*
 * Loads the ground-tile scene and fills a 20 × 20 grid of tiles from -950 to 950, with each tile
 * receiving the shared noise texture.
 */
using Godot;

public partial class MapTileGenerator : Node3D
{
    private Node map;
    public int endPosition = 950;
    public PackedScene mapTile;
    public override void _Ready()
    {
        base._Ready();

        map = GetParent();

        mapTile = GD.Load<PackedScene>("res://Assets/objects/GroundTile.tscn");
    }

    public void instanceTile(Vector2 position, NoiseTexture2D noise)
    {
        StaticBody3D temp = mapTile.Instantiate<StaticBody3D>();

        // Deferring both calls queues "ready" after the add, so GetNode inside it runs once the
        // tile is in the tree.
        map.CallDeferred("add_child", temp);
        temp.Position = new Vector3(position.X, 0, position.Y);
        temp.CallDeferred("ready", noise);
    }
    public void StartInstance(NoiseTexture2D noise)
    {

        // Stepping by 100 matches each tile's 100-unit collider width.
        for (int i = -endPosition; i <= endPosition; i+=100)
        {
            for (int i2 = -endPosition; i2 <= endPosition; i2+=100)
            {
                instanceTile(new Vector2(i, i2),noise);
            }
        }
    }
}
