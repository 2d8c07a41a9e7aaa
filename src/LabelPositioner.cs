/*
 * Positions a label at a fraction of the visible viewport, optionally shifted back by its own
 * size. For example, UV (1, 0) with sizeTrimX on a 1152-wide view and a 40-wide label gives x =
 * 1112, so the label ends at the right edge.
 */
using Godot;
using System;

public partial class LabelPositioner : Godot.Label
{

	[Export] public Vector2 UV = new Vector2(0.0f, 0.0f);
	[Export] public Boolean sizeTrimX;
	[Export] public Boolean sizeTrimY;

	public override void _Ready()
	{
		float x = GetViewport().GetVisibleRect().Size.X * UV.X;
		if (sizeTrimX)
		{
			x -= Size.X;
		}
		float y = GetViewport().GetVisibleRect().Size.Y * UV.Y;
		if (sizeTrimY)
		{
			y -= Size.Y;
		}
		Position = new Vector2(x, y);
	}
}
