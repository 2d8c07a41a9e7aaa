/*
 * Positions this control once, on ready, at a fraction of the visible viewport size, optionally
 * pulled back by its own size.
 */
using Godot;

public partial class UiPositioner : Control
{
    [Export]
    public Vector2 UV = new(0, 0);
    [Export]
    public bool sizeTrimX = false, sizeTrimY = false;

    public override void _Ready()
    {
        float x = GetViewport().GetVisibleRect().Size.X * UV.X;
        // Subtracting the width puts the right edge at the fraction, so UV.X 1 on a 1920-wide view
        // ends flush with the screen edge.
        if(sizeTrimX)
            x -= Size.X;

        float y = GetViewport().GetVisibleRect().Size.Y * UV.Y;
        if (sizeTrimY)
            y -= Size.Y;


        Position = new Vector2(x, y);
    }
}
