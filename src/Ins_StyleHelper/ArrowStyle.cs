/*
 * Maps each arrow head style to the name of its dropdown icon; any value without its own case
 * falls back to the filled-triangle icon.
 */
namespace Ins_StyleHelper
{
	public class ArrowStyle
	{
		public static string GetArrowStyleDropdownIconName(ArrowStyleT type)
		{
			switch (type)
			{
			case ArrowStyleT.NoHeads:
				return "arrow-head-nohead-dropdown";
			case ArrowStyleT.TriangleEmpty:
				return "arrow-head-triangle-empty-dropdown";
			case ArrowStyleT.TriangleFilled:
				return "arrow-head-triangle-filled-dropdown";
			case ArrowStyleT.RectangleEmpty:
				return "arrow-head-rectangle-empty-dropdown";
			case ArrowStyleT.RectangleFilled:
				return "arrow-head-rectangle-filled-dropdown";
			case ArrowStyleT.CircleEmpty:
				return "arrow-head-circle-empty-dropdown";
			case ArrowStyleT.CircleFilled:
				return "arrow-head-circle-filled-dropdown";
			case ArrowStyleT.Line:
				return "arrow-head-line-dropdown";
			// Shares the TriangleFilled name, so a value outside the listed cases still gets a
			// real icon.
			default:
				return "arrow-head-triangle-filled-dropdown";
			}
		}
	}
}
