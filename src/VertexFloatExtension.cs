/// <summary>
/// Vertex's tolerance test on a float, as in direction.y.FastApproximately(0, 0.1f).
/// </summary>
public static class VertexFloatExtension
{
	public static bool FastApproximately(this float a, float b, float threshold)
	{
		return Vertex.FastApproximately(a, b, threshold);
	}
}
