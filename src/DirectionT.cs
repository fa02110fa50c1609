/// <summary>
/// Direction in which a resize handle drags (see ResizeCorner).
/// </summary>
public enum DirectionT
{
	Horizontal,
	Vertical,
	Diagonal_LeftTop,
	Diagonal_RightTop,
}
