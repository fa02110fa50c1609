/*
 * Arrow head styles, with MAX naming the highest value (Line, 7), and length units.
 */
namespace Ins_StyleHelper
{
	public enum ArrowStyleT
	{
		None = -1,
		NoHeads = 0,
		TriangleEmpty = 1,
		TriangleFilled = 2,
		RectangleEmpty = 3,
		RectangleFilled = 4,
		CircleEmpty = 5,
		CircleFilled = 6,
		Line = 7,
		MAX = Line,
	}

	public enum LengthUnitT
	{
		Inches,
		Millimeters,
		Pixels,
	}
}
