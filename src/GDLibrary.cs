using Godot;

/// <summary>
/// Small math helpers shared by the scripts, called statically or through "using static".
/// </summary>
public static class GDLibrary
{
	public static float lerpf(float from, float to, float weight)
	{
		return Mathf.Lerp(from, to, weight);
	}

	public static float clampf(float value, float min, float max)
	{
		return Mathf.Clamp(value, min, max);
	}

	public static Vector3 lerpv3(Vector3 from, Vector3 to, float weight)
	{
		return from.Lerp(to, weight);
	}

	/// <summary>
	/// Each component is an angle in degrees and takes the short way round, so 170 to -170 passes
	/// through 180 instead of spinning back through 0.
	/// </summary>
	public static Vector3 lerpv3OverAxis(Vector3 from, Vector3 to, float weight)
	{
		return new Vector3(lerpDegrees(from.X, to.X, weight), lerpDegrees(from.Y, to.Y, weight), lerpDegrees(from.Z, to.Z, weight));
	}

	private static float lerpDegrees(float from, float to, float weight)
	{
		return from + (Mathf.PosMod(to - from + 180f, 360f) - 180f) * weight;
	}

	/// <summary>
	/// Turns the transform so its -Z axis faces direction, by weight (0 keeps it, 1 faces it fully);
	/// the origin is kept. A zero or vertical direction has no facing and keeps the transform.
	/// </summary>
	public static Transform3D rotateToDirection(Transform3D transform, Vector3 direction, float weight)
	{
		if (direction.IsZeroApprox() || direction.Cross(Vector3.Up).IsZeroApprox())
		{
			return transform;
		}
		Transform3D target = transform.LookingAt(transform.Origin + direction, Vector3.Up);
		return transform.InterpolateWith(target, weight);
	}

	/// <summary>
	/// Brightness (HSV value) of the pixel under world point (x, z); the image's centre pixel is
	/// world (0, 0).
	/// </summary>
	public static float GetPixelValue(Image image, int x, int z)
	{
		return image.GetPixel(x + image.GetWidth() / 2, z + image.GetHeight() / 2).V;
	}
}
