/*
 * Builds the Appearance page of the preferences window and keeps edits in private working copies
 * until the user confirms. Start reads the child controls, seeds them and the working copies from
 * Preferences.Instance, then wires click and change handlers. HandleApply writes every working
 * copy back on the window's OK event. Only the background color reaches Preferences before OK,
 * because the color picker previews it live, so HandleCancel restores just that one value.
 */
using UnityEngine;

public class Preference_Appearance : MonoBehaviour {
	
	private Transform backgroundColor_Tile_Tr;
	private Transform renderingQuality_Slider_Tr;
	private Transform outlineEdge_Tr;

	private Transform buildingPaletteHorizontal_Tr;
	private Transform buildingPaletteVertical_Tr;

	private Transform duplexGround_Tr;

    private Transform maxFrameRate30_Tr;
	private Transform maxFrameRate60_Tr;

	/// <summary>
	/// Working copies edited by the controls below. Only HandleApply writes them to Preferences, so
	/// the stored values stay untouched until OK.
	/// </summary>
	private Color m_backgroundColor;
	/// <summary>
	/// Color stored when the page opened. HandleCancel puts it back to undo live color-picker
	/// previews.
	/// </summary>
	private Color m_originalBackgroundColor;
	/// <summary>
	/// Stays -1 until initComponenets copies the stored level. The slider handler then keeps it in
	/// the 0..4 range.
	/// </summary>
	private int m_renderQualityLevel = -1;
	private bool m_useOutlineEdge;

	private bool m_useVerticalBuildingPalette;
	private bool m_useDuplexGround;
	private bool m_use64FrameRate;

	/// <summary>
	/// Runs on PreferencesWindow.onOkay and copies each working value into Preferences in a single
	/// pass.
	/// </summary>
	void HandleApply() {
		Preferences.Instance.Appearance.RenderingQuality = m_renderQualityLevel;
		Preferences.Instance.Appearance.BackGroundColor = m_backgroundColor;
		Preferences.Instance.Appearance.OutlineEdge = m_useOutlineEdge;
		Preferences.Instance.Appearance.DuplexGround = m_useDuplexGround;
		Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette = m_useVerticalBuildingPalette;
		Preferences.Instance.Appearance.UseMaxFrameRate60 = m_use64FrameRate;
	}

	/// <summary>
	/// Only the background color needs undoing, because it is the only value written to Preferences
	/// before OK.
	/// </summary>
	void HandleCancel() {
		Preferences.Instance.Appearance.BackGroundColor = m_originalBackgroundColor;
	}

	/// <summary>
	/// The window events are static, so without these removals they would keep calling handlers on
	/// a destroyed page.
	/// </summary>
	void OnDestroy() {
		PreferencesWindow.onOkay -= HandleApply;
		PreferencesWindow.onCancel -= HandleCancel;
	}

	/// <summary>
	/// getComponents must run first, because both later steps dereference the transforms it caches.
	/// </summary>
	void Start() {
		getComponents();
		initComponenets();
		initEventListener();
	}


	/// <summary>
	/// Transform.Find returns null for a missing child, so a renamed object in the hierarchy makes
	/// the chained Find throw a NullReferenceException here.
	/// </summary>
	void getComponents()
	{
		backgroundColor_Tile_Tr = transform.Find("BackgroundColor").Find("Tile").Find("Tile");
        outlineEdge_Tr = transform.Find("OutlineEdge");

        buildingPaletteHorizontal_Tr = transform.Find("BuildingPalette Layout").Find("Horizontal").Find("RadioButton");
        buildingPaletteVertical_Tr = transform.Find("BuildingPalette Layout").Find("Vertical").Find("RadioButton");

		renderingQuality_Slider_Tr = transform.Find("BrickRenderingQuality").Find("Slider");
		
        duplexGround_Tr = transform.Find("Duplex Ground");
        maxFrameRate30_Tr = transform.Find("Target Frame Rate").Find("30").Find("RadioButton");
        maxFrameRate60_Tr = transform.Find("Target Frame Rate").Find("60").Find("RadioButton");
    }

	void initComponenets()
	{
		backgroundColor_Tile_Tr.GetComponent<UISprite>().color = Preferences.Instance.Appearance.BackGroundColor;
		outlineEdge_Tr.Find("CheckBox").GetComponent<SBButton>().IsChecked = Preferences.Instance.Appearance.OutlineEdge;
        duplexGround_Tr.Find("CheckBox").GetComponent<SBButton>().IsChecked = Preferences.Instance.Appearance.DuplexGround;
		buildingPaletteHorizontal_Tr.GetComponent<SBButton>().IsChecked = !Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette;
		buildingPaletteVertical_Tr.GetComponent<SBButton>().IsChecked = Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette;
		// The slider runs from 0 to 1 and the quality level from 0 to 4, so a stored level of 2
		// places the thumb at 0.5.
		renderingQuality_Slider_Tr.GetComponent<UIScrollBar>().value = (float)Preferences.Instance.Appearance.RenderingQuality / 4f;
		maxFrameRate30_Tr.GetComponent<SBButton>().IsChecked = !Preferences.Instance.Appearance.UseMaxFrameRate60;
		maxFrameRate60_Tr.GetComponent<SBButton>().IsChecked = Preferences.Instance.Appearance.UseMaxFrameRate60;

		// The original and working colors start equal, so cancelling without edits restores the
		// same color.
		m_originalBackgroundColor = m_backgroundColor = Preferences.Instance.Appearance.BackGroundColor;
		m_useOutlineEdge = Preferences.Instance.Appearance.OutlineEdge;
		m_renderQualityLevel = Preferences.Instance.Appearance.RenderingQuality;
		m_useVerticalBuildingPalette = Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette;
		m_useDuplexGround = Preferences.Instance.Appearance.DuplexGround;
		m_use64FrameRate = Preferences.Instance.Appearance.UseMaxFrameRate60;
	}

	void initEventListener()
	{
		// Each click opens a fresh picker and attaches new handlers to that dialog only.
		backgroundColor_Tile_Tr.GetComponent<UIEventListener>().onClick += (GameObject obj) => {
			// Captured per dialog, so Cancel returns to the color in effect when this picker
			// opened, not the page's original color.
			Color prevColor = m_backgroundColor;
			ColorPickerDialog dialog = ColorPickerDialog.Instantiate(prevColor);
			// Live preview: each change is written straight to Preferences so it is visible while
			// the user picks.
			dialog.onColorChange += (Color color)=>{
				Preferences.Instance.Appearance.BackGroundColor = color;
			};
			// OK updates only the swatch and the working copy. Preferences keeps the value the
			// previews last wrote, and HandleApply writes the working copy again on the window's
			// OK.
			dialog.onOkay += (Color color) => {
				backgroundColor_Tile_Tr.GetComponent<UISprite>().color = color;
				m_backgroundColor = color;
			};
			// Undoes the previews and still flags the window as changed.
			dialog.onCancel+=()=>{
				Preferences.Instance.Appearance.BackGroundColor = prevColor;
				if(PreferencesWindow.Current != null)
				{
					PreferencesWindow.Current.IsChanged = true;
				}
			};
		};
        // Flips the working flag and redraws the checkbox from it, so the box always shows the
        // working value.
        EventDelegate.Add(outlineEdge_Tr.Find("CheckBox").GetComponent<SBButton>().onClick, new EventDelegate.Callback(() => {
			m_useOutlineEdge = !m_useOutlineEdge;
			outlineEdge_Tr.Find("CheckBox").GetComponent<SBButton>().IsChecked = m_useOutlineEdge;
			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));
        // This handler and the vertical one below each set both radio buttons from the same flag,
        // which keeps exactly one of them checked.
        EventDelegate.Add(buildingPaletteHorizontal_Tr.GetComponent<SBButton>().onClick, new EventDelegate.Callback(() => {
			m_useVerticalBuildingPalette = false;
			buildingPaletteHorizontal_Tr.GetComponent<SBButton>().IsChecked = !m_useVerticalBuildingPalette;
			buildingPaletteVertical_Tr.GetComponent<SBButton>().IsChecked = m_useVerticalBuildingPalette;
			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));
        EventDelegate.Add(buildingPaletteVertical_Tr.GetComponent<SBButton>().onClick, new EventDelegate.Callback(() => {
			m_useVerticalBuildingPalette = true;
			buildingPaletteHorizontal_Tr.GetComponent<SBButton>().IsChecked = !m_useVerticalBuildingPalette;
			buildingPaletteVertical_Tr.GetComponent<SBButton>().IsChecked = m_useVerticalBuildingPalette;
			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));
        // Rounds the slider position back to the nearest level. For example, 0.6 × 4 = 2.4 gives
        // 2, and 0.9 × 4 = 3.6 gives 4.
        EventDelegate.Add(renderingQuality_Slider_Tr.GetComponent<UIScrollBar>().onChange, new EventDelegate.Callback(() => {
			m_renderQualityLevel = Mathf.RoundToInt(renderingQuality_Slider_Tr.GetComponent<UIScrollBar>().value * 4f);
			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));
        EventDelegate.Add(duplexGround_Tr.Find("CheckBox").GetComponent<SBButton>().onClick, new EventDelegate.Callback(() => {
			m_useDuplexGround = !m_useDuplexGround;
			duplexGround_Tr.Find("CheckBox").GetComponent<SBButton>().IsChecked = m_useDuplexGround;
			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));
        // The 30 and 60 buttons form a radio pair driven by the one flag, which HandleApply copies
        // to UseMaxFrameRate60.
        EventDelegate.Add(maxFrameRate30_Tr.GetComponent<SBButton>().onClick, new EventDelegate.Callback(() => {
			m_use64FrameRate = false;
			maxFrameRate30_Tr.GetComponent<SBButton>().IsChecked = !m_use64FrameRate;
			maxFrameRate60_Tr.GetComponent<SBButton>().IsChecked = m_use64FrameRate;
			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));
        EventDelegate.Add(maxFrameRate60_Tr.GetComponent<SBButton>().onClick, new EventDelegate.Callback(() => {
			m_use64FrameRate = true;
			maxFrameRate30_Tr.GetComponent<SBButton>().IsChecked = !m_use64FrameRate;
			maxFrameRate60_Tr.GetComponent<SBButton>().IsChecked = m_use64FrameRate;
			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));

        // Subscribed last, after all controls are wired. OnDestroy removes both subscriptions.
        PreferencesWindow.onOkay += HandleApply;
		PreferencesWindow.onCancel += HandleCancel;
	}
}
