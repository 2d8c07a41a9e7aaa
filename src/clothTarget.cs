/*
 * Raises a marker above its start position by its horizontal speed, in a wave phased by its depth
 * under a "root" ancestor.
 */
using Godot;
using System;

public partial class clothTarget : Marker3D
{
    public Vector3 lastPosition, startPosition;
    private float time = 0;
    int offset;
    public override void _Ready()
    {
        offset = getOffset();
        lastPosition = GlobalPosition;
        startPosition = Position;
    }
    public override void _PhysicsProcess(double delta)
    {
        Vector3 globP = GlobalPosition;
        Vector3 globChange = globP - lastPosition;
        globChange.Y = 0;
        Vector3 localP = startPosition;

        // Horizontal drift under 0.01 per frame counts as rest.
        if (globChange.Length()<0.01F)
        {
            globChange = Vector3.Zero;
        }

        // Lift is step*(1+cos), so a 0.1 step swings between 0 and 0.2.
        localP.Y += (float)Math.Cos(time - offset)*globChange.Length() + globChange.Length();
        GD.Print(Position);
		
        Position = localP;
        time += (float)delta*7;
        lastPosition = globP;
    }
    public int getOffset()
    {
        Node3D current = this;
        int o = 0;
        if (current.IsInGroup("root")) { return o; }
        else
        {
            while (o < 20)
            {
                // Climbs two levels per hop and gives up after 20 hops.
                current = current.GetParent().GetParent<Node3D>();
                o++;
                if (current.IsInGroup("root")) { return o; }
            }
            return o;
        }
    }
    public Node3D getPlayer()
    {
        Node3D current = this;
        while (!current.IsInGroup("Player"))
        {
            current = current.GetParent<Node3D>();
        }
        return current;
    }
}
