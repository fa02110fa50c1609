/// <summary>
/// Camera preset of a viewport. Free is the perspective camera and Orthogonal its orthographic
/// counterpart; the six axis views are orthographic. Stored by number in ViewportsLayoutInfo, so the
/// order must not change; 0 (Free) is the default.
/// </summary>
public enum CameraOrientationT
{
	Free,
	Front,
	Back,
	Left,
	Right,
	Top,
	Bottom,
	Orthogonal,
}
