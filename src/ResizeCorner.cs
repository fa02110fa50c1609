/*
 * Sets the mouse cursor while the pointer is over a resize corner: entering picks the resize
 * cursor for pivotDirection, and leaving restores the normal cursor.
 */
using UnityEngine;

public class ResizeCorner : MonoBehaviour
{
	#region Public Instance Fields

	public DirectionT pivotDirection;

	#endregion

	#region Private Instance Methods

	void OnHover(bool isOver)
	{
		if (isOver) {
			// A direction without a case here leaves the cursor as it was on entry.
			switch (pivotDirection) {
			case DirectionT.Horizontal:
				MouseCursorManager.Current.UpdateCursor (MouseCursorManager.MouseState.Resize_Horizontal);
				break;
			case DirectionT.Vertical:
				MouseCursorManager.Current.UpdateCursor (MouseCursorManager.MouseState.Resize_Vertical);
				break;

			case DirectionT.Diagonal_LeftTop:
				MouseCursorManager.Current.UpdateCursor (MouseCursorManager.MouseState.Resize_DiagonalLeftTop);
				break;

			case DirectionT.Diagonal_RightTop:
				MouseCursorManager.Current.UpdateCursor (MouseCursorManager.MouseState.Resize_DiagonalRightTop);
				break;
			}
			
		} else {
			MouseCursorManager.Current.UpdateCursor (MouseCursorManager.MouseState.Normal);
		}
	}
	#endregion
}
