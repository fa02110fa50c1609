/// <summary>
/// Angle unit factors: degrees times Deg2Rad gives radians, radians times Rad2Deg gives degrees.
/// </summary>
public static class Define
{
	public const float Deg2Rad = (float)(System.Math.PI / 180.0);
	public const float Rad2Deg = (float)(180.0 / System.Math.PI);
}
