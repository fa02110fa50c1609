/*
 * Draws the last segment of an arrow, which adds the end head and a second controller for the
 * arrow's final point to the line and start head. Redraw places and rotates the segment from p1
 * toward p2, pulls the line in under the heads, and scales both heads from the thickness. The
 * controller overrides act on both controllers together.
 */
using UnityEngine;

public class Ins_PageDesign_ArrowItem_EndSegment : Ins_PageDesign_ArrowItem_Segment
{
	#region Public Member variables
	public UIWidget m_Widget_EndHead;
	public UIEventListener m_EventListener_Controller2;
	public UISprite m_Sprite_Controller2;
	#endregion	// Public Member variables

	#region Unity Messages
	/// <summary>
	/// The highlight is hidden and the overlay panel is kept active from the start.
	/// </summary>
	void Start()
	{
		m_Highlight.gameObject.SetActive(false);
		m_OverlayPanel.gameObject.SetActive(true);
	}
	
	void Update()
	{
	}
	#endregion	// Unity Messages
	
	#region Partial Override
	/// <summary>
	/// Hiding the controllers also deselects the segment.
	/// </summary>
	public override void SetActiveControllers(bool isActive)
	{
		m_EventListener_Controller.gameObject.SetActive(isActive);
		m_EventListener_Controller2.gameObject.SetActive(isActive);

		if (!isActive)
			IsSelected = false;
	}
	
	public override void ClearControllerHighlight()
	{
		m_Sprite_Controller.color = Color.gray;
		m_Sprite_Controller2.color = Color.gray;
	}
	#endregion	// Partial Override
	
	#region Member Functions
	public void Redraw(Vector2 p1, Vector2 p2, Color color, int thickness, 
					   Ins_StyleHelper.ArrowStyleT startStyle, Ins_StyleHelper.ArrowStyleT endStyle)
	{
		float lineLength = Vector2.Distance(p1, p2);
		float xDiff = p2.x - p1.x;
		float yDiff = p2.y - p1.y;
		// Angle of p1→p2 in degrees; it is applied to the contents and controllers so that local x
		// runs along the line.
		float rot_z = Mathf.Atan2(yDiff, xDiff) * 180 / Mathf.PI;
		
		// Normalize Start point
		this.transform.localPosition = p1;
		
		// Rotation
		Transform thisTransform = m_Widget_Contents.transform;
		Quaternion rotation = Quaternion.Euler(0, 0, rot_z); 
		m_Widget_Controllers.transform.localRotation = rotation;
		thisTransform.localRotation = rotation;
		
		// Thickness is split around the line's centre; e.g. thickness 5 gives 2 above and 3 below.
		int topOffset = Mathf.FloorToInt(thickness / 2.0f);
		int bottomOffset = Mathf.CeilToInt(thickness / 2.0f);
		
		// Each line end is pulled in by an amount chosen from the head style at that end; e.g.
		// thickness 5 with an empty circle gives 15 - 3 = 12.
		int leftOffset = 0;
		int rightOffset = 0;
		if (startStyle == Ins_StyleHelper.ArrowStyleT.TriangleEmpty || startStyle == Ins_StyleHelper.ArrowStyleT.TriangleFilled)
		{
			leftOffset = thickness;
		}
		else if (startStyle == Ins_StyleHelper.ArrowStyleT.CircleEmpty || startStyle == Ins_StyleHelper.ArrowStyleT.RectangleEmpty)
		{
			leftOffset = (int)((thickness * 6) / 2.0f) - bottomOffset;
		}
		else if (startStyle == Ins_StyleHelper.ArrowStyleT.Line)
		{
			leftOffset = bottomOffset;
		}

		if (endStyle == Ins_StyleHelper.ArrowStyleT.TriangleEmpty || endStyle == Ins_StyleHelper.ArrowStyleT.TriangleFilled)
		{
			rightOffset = thickness;
		}
		else if (endStyle == Ins_StyleHelper.ArrowStyleT.CircleEmpty || endStyle == Ins_StyleHelper.ArrowStyleT.RectangleEmpty)
		{
			rightOffset = (int)((thickness * 6) / 2.0f) - bottomOffset;
		}
		else if (endStyle == Ins_StyleHelper.ArrowStyleT.Line)
		{
			rightOffset = bottomOffset;
		}
		
		m_Sprite_Line.bottomAnchor.absolute = -topOffset;
		m_Sprite_Line.topAnchor.absolute = bottomOffset;
		m_Sprite_Line.leftAnchor.absolute = leftOffset; 
		m_Sprite_Line.rightAnchor.absolute = Mathf.RoundToInt(lineLength) - rightOffset;
		m_Sprite_Line.color = color;
		
		// Arrowhead images
		UpdateHeadStyle(m_Widget_StartHead, startStyle, color, thickness);

		// The end head sits at the far end of the line in the rotated local space.
		m_Widget_EndHead.transform.localPosition = new Vector3(lineLength, 0, 0);
		UpdateHeadStyle(m_Widget_EndHead, endStyle, color, thickness);
		
		// Update Scale
		if (thickness > 0)
		{
			// Head scale is half the thickness, at least 1, since a thickness below 2 is raised to
			// 2.
			int safedThickness = Mathf.Max(thickness, 2);
			float headSize = safedThickness / 2.0f;
			m_Widget_StartHead.transform.localScale = new Vector3(headSize, headSize, 1);
			m_Widget_EndHead.transform.localScale = new Vector3(headSize, headSize, 1);
		}
		// The second controller sits one line length along local x from the first, i.e. along the
		// rotated line.
		m_Sprite_Controller2.transform.localPosition = m_Sprite_Controller.transform.localPosition + new Vector3(lineLength, 0f, 0f);
		
		m_point1 = p1;
		m_point2 = p2;
	}
	#endregion	// Member Functions
}
