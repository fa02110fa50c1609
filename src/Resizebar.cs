/*
 * Draws one resize bar. Start shows the vertical or horizontal sprite by orientation, UpdateStyle
 * applies colour and thickness, and SetColor switches between the hover colour and the stored
 * style colour.
 */
using UnityEngine;

public class Resizebar : MonoBehaviour
{
	#region Public Instance Fields

	public GameObject m_GameObject_VerticalSprite;
	public GameObject m_GameObject_HorizontalSprite;
	/// <summary>
	/// True pairs the vertical sprite, the horizontal resize cursor and the isUseColumns flag;
	/// false pairs the horizontal ones with isUseRows.
	/// </summary>
	public bool isResizeTopBottom = true;

	#endregion

	#region Private Instance Fields

	private Color m_color;

	#endregion

	#region Properties

	public int Index { get; set; }

	#endregion

	#region Methods

	void OnHover(bool isOver)
	{
		if (isOver) {
			if (isResizeTopBottom) {
				MouseCursorManager.Current.UpdateCursor (MouseCursorManager.MouseState.Resize_Horizontal);
			} else {
				MouseCursorManager.Current.UpdateCursor (MouseCursorManager.MouseState.Resize_Vertical);
			}
		} else {
			MouseCursorManager.Current.UpdateCursor (MouseCursorManager.MouseState.Normal);
		}
	}

	void Start () {

		if (isResizeTopBottom) {
			m_GameObject_VerticalSprite.SetActive(true);
		} else {
			m_GameObject_HorizontalSprite.SetActive(true);
		}
	}

	public void UpdateStyle(bool isUseColumns, bool isUseRows, Color newColor, int thickness)
	{
		m_GameObject_VerticalSprite.GetComponent<UISprite> ().color = newColor;
		m_GameObject_HorizontalSprite.GetComponent<UISprite> ().color = newColor;
		GetComponent<SBButtonColor> ().defaultColor = newColor;
		m_color = newColor;

		if (isResizeTopBottom && thickness!=0 && isUseColumns) {
			m_GameObject_VerticalSprite.SetActive(true);
			UIWidget widget = m_GameObject_VerticalSprite.GetComponent<UIWidget> ();
			// The anchors split the thickness around the centre line, with the odd pixel on the
			// right: thickness 5 gives half 2, left -2 and right 3, a width of 5.
			int halfThirck = thickness / 2;
			
			widget.leftAnchor.absolute = -halfThirck;
			
			widget.rightAnchor.absolute = thickness - halfThirck;
		} else if (!isResizeTopBottom && thickness != 0 && isUseRows)
		{
			m_GameObject_HorizontalSprite.SetActive (true);
			UIWidget widget = m_GameObject_HorizontalSprite.GetComponent<UIWidget> ();
			int halfThirck = thickness / 2;
			widget.bottomAnchor.absolute = -halfThirck;
			widget.topAnchor.absolute = thickness - halfThirck;
		}
		else
		{
			// With zero thickness, or with the matching columns or rows flag off, the bar is made
			// invisible by clearing both sprite colours and the button default.
			m_GameObject_HorizontalSprite.GetComponent<UISprite> ().color = Color.clear;
			m_GameObject_VerticalSprite.GetComponent<UISprite> ().color = Color.clear;
			GetComponent<SBButtonColor> ().defaultColor = Color.clear;
		}

		
	}

	public void SetColor(bool isHover)
	{
		if (isHover) {
			// Hover uses the SBButtonColor hover colour for both sprites and the default; leaving
			// restores the colour last passed to UpdateStyle.
			Color color = GetComponent<SBButtonColor> ().hover;
			m_GameObject_VerticalSprite.GetComponent<UISprite> ().color = color;
			
			m_GameObject_HorizontalSprite.GetComponent<UISprite> ().color = color;
			GetComponent<SBButtonColor> ().defaultColor = color;
		} else {
			m_GameObject_VerticalSprite.GetComponent<UISprite> ().color = m_color;
			
			m_GameObject_HorizontalSprite.GetComponent<UISprite> ().color = m_color;
			GetComponent<SBButtonColor> ().defaultColor = m_color;
		}
	}
	#endregion
}
