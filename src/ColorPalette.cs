/*
 * Hosts the colour palette panel. Start finds its flow layout, colour indicator and collapsable
 * widget by fixed child paths, then subscribes to the current-colour, favourite-colours and
 * content-colours sections. A colour picked in any of them becomes the current colour through
 * BelleMexWrapper. A section height change repositions the flow layout, refreshes the collapsable
 * height and is passed on through onHeightChanged. The static current reference is set only after
 * this wiring.
 */
using UnityEngine;

public class ColorPalette : MonoBehaviour 
{
	#region Delegates and Events

	public delegate void VoidDelegate();
	public VoidDelegate onHeightChanged;

	#endregion

	#region Static Fields

	public static ColorPalette current = null;

	#endregion

	#region Private Instance Fields

	CP_ColorIndicator cp_colorIndicator = null;
	CollapsableWidget collapsableWidget = null;
	private UIFlow flowLayout = null;

	#endregion

	#region Methods

	/// <summary>
	/// Ignores the flag and runs the same relayout as the parameterless overload.
	/// </summary>
	void OnHeightChanged(bool flag)
	{
		OnHeightChanged ();
	}

	void OnHeightChanged()
	{
		flowLayout.Reposition ();
		collapsableWidget.updateOriginalHeight ();
		if (onHeightChanged != null) {
			onHeightChanged ();
		}
	}

	void getComponents()
	{
		// The child names must match the prefab hierarchy: Transform.Find returns null for a
		// missing child, and the chained Find or GetComponent call then throws.
		flowLayout = transform.Find ("Container").Find ("FlowLayout").GetComponent<UIFlow>();
		cp_colorIndicator = flowLayout.transform.Find ("CurrentColor").Find ("DefaultWidget").Find ("PrimaryColor").GetComponent<CP_ColorIndicator> ();
		collapsableWidget = GetComponent<CollapsableWidget> ();
	}

	void initEventHandler()
	{
		CP_CurrentColor cp_currentColor = transform.Find ("Container").Find ("FlowLayout").Find ("CurrentColor").GetComponent<CP_CurrentColor> ();
		cp_currentColor.onColorSelected += OnColorSelected;

		ColorPalette_MyFavoriteColors colorPalette_MyFavoriteColors = transform.Find ("Container").Find ("FlowLayout").Find ("My Favorite Colors").GetComponent<ColorPalette_MyFavoriteColors> ();
		colorPalette_MyFavoriteColors.onColorSelected += OnColorSelected;
		colorPalette_MyFavoriteColors.onHeightChanged += OnHeightChanged;

		ColorPalette_ContentColors colorPalette_contentColors = transform.Find ("Container").Find ("FlowLayout").Find ("Content Colors").GetComponent<ColorPalette_ContentColors> ();
		colorPalette_contentColors.onColorSelected += OnColorSelected;
		colorPalette_contentColors.onHeightChanged += OnHeightChanged;
	}

	void OnClickCollapseButton(GameObject obj)
	{
		collapsableWidget.OnClickCollapseButton (obj);
		if (onHeightChanged != null) {
			onHeightChanged();
		}
	}

	void OnColorSelected(ColorTile colorTile)
	{
		BelleMexWrapper.Instance.setCurrentColor (colorTile.LDrawColorCode);
	}

	/// <summary>
	/// Needs Start to have run, because cp_colorIndicator is only assigned in getComponents.
	/// </summary>
	public void setIndicatorColor(int colorCode)
	{
		cp_colorIndicator.setColor (colorCode);
	}
	#endregion

	#region MonoBehaviour Methods

	void Start () 
	{
		getComponents ();
		initEventHandler ();

		current = this;
	}
	#endregion
}
