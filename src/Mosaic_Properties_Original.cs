/*
 * Keeps a mosaic configuration's crop settings and a properties panel in step in both directions.
 * UpdateContents copies the remembered config into the area tab, orientation tab, ratio list and
 * ratio text, and shows or hides the preview's crop rectangle. Start wires the panel's events and
 * the crop rectangle's edits back into that same config. Each handler snapshots the config with
 * WriteToString before changing it and hands the snapshot to NotifyChanged. Awake publishes the
 * instance through Current.
 */
using System.Collections.Generic;
using UnityEngine;

public class Mosaic_Properties_Original : MonoBehaviour
{
	public static Mosaic_Properties_Original Current;

	public SBTabControl m_TabControl_AreaTab;
	public SBTabControl m_TabControl_AreaOrientation;
	public SBPopupListRoot m_PopUpListRoot_AreaRatio;
	public DropDownList m_DropDown_AreaRatio;
	public GameObject m_GameObject_AreaRatio_Disable;
	public GameObject m_GameObject_AreaOrientation_Disable;

	/// <summary>
	/// The last non-null config passed to UpdateContents; every event handler edits this object and
	/// does nothing while it is null.
	/// </summary>
	private MosaicConfig m_LastConfig;
	private MosaicCreator tempCreator;

	public void UpdateContents(Texture2D texture, MosaicConfig config = null)
	{
		if (config != null)
			m_LastConfig = config;

		// A null config reuses the stored one, so a texture-only call still refreshes the panel.
		if (m_LastConfig == null || texture == null) return;

		m_TabControl_AreaTab.SetActiveTab(m_LastConfig.IsCrop ? 1 : 0, false);

		if (m_LastConfig.IsCrop)
		{
			m_GameObject_AreaRatio_Disable.SetActive(false);
			m_GameObject_AreaOrientation_Disable.SetActive(false);

			// A zero rect means no crop has been set yet. It defaults to a square of the shorter
			// adjusted side at the origin: for a 1920x1080 size, that gives (0, 0, 1080, 1080).
			if (m_LastConfig.CropRect == Vector4.zero)
			{
				Vector2Int size = Mosaic_Preview.GetAdjutedTetureSize(texture);

				int v = Mathf.Min(size.x, size.y);
				m_LastConfig.CropRect = new Vector4(0, 0, v, v);
			}

			Mosaic_Preview.Current.mosaic_CropRect.gameObject.SetActive(true);
			Mosaic_Preview.Current.mosaic_CropRect.UpdatePositionAndSize(m_LastConfig);

			// The third and fourth components serve as width and height throughout, and their
			// ratio picks both the orientation and the preset label.
			float aspect = (float)m_LastConfig.CropRect[2] / m_LastConfig.CropRect[3];

			if (Vertex.FastCompare(aspect, 1f, 0.01f) >= 0)	// Landscape
			{
				m_PopUpListRoot_AreaRatio.subItems.Clear();
				m_PopUpListRoot_AreaRatio.subItems.Add("1:1");
				m_PopUpListRoot_AreaRatio.subItems.Add("3:2");
				m_PopUpListRoot_AreaRatio.subItems.Add("4:3");
				m_PopUpListRoot_AreaRatio.subItems.Add("16:9");
				m_PopUpListRoot_AreaRatio.subItems.Add("Custom");

				m_TabControl_AreaOrientation.SetActiveTab(0, false);

				// A stored custom flag wins over any match. Otherwise the first preset within 0.01
				// is shown: 1200x800 gives 1.5 and shows "3:2", while 1.45 falls through to
				// "Custom".
				if (m_LastConfig.IsCustomRatio)
				{
					m_DropDown_AreaRatio.SetText("Custom");
				}
				else if (Vertex.FastApproximately(aspect, 1f, 0.01f))
				{
					m_DropDown_AreaRatio.SetText("1:1");
				}
				else if (Vertex.FastApproximately(aspect, 3f / 2f, 0.01f))
				{
					m_DropDown_AreaRatio.SetText("3:2");
				}
				else if (Vertex.FastApproximately(aspect, 4f / 3f, 0.01f))
				{
					m_DropDown_AreaRatio.SetText("4:3");
				}
				else if (Vertex.FastApproximately(aspect, 16f / 9f, 0.01f))
				{
					m_DropDown_AreaRatio.SetText("16:9");
				}
				else
				{
					m_DropDown_AreaRatio.SetText("Custom");
				}
			}
			else      // Portrait
			{
				m_PopUpListRoot_AreaRatio.subItems.Clear();
				m_PopUpListRoot_AreaRatio.subItems.Add("1:1");
				m_PopUpListRoot_AreaRatio.subItems.Add("2:3");
				m_PopUpListRoot_AreaRatio.subItems.Add("3:4");
				m_PopUpListRoot_AreaRatio.subItems.Add("9:16");
				m_PopUpListRoot_AreaRatio.subItems.Add("Custom");

				m_TabControl_AreaOrientation.SetActiveTab(1, false);

				if (m_LastConfig.IsCustomRatio)
				{
					m_DropDown_AreaRatio.SetText("Custom");
				}
				else if (Vertex.FastApproximately(aspect, 1f, 0.01f))
				{
					m_DropDown_AreaRatio.SetText("1:1");
				}
				else if (Vertex.FastApproximately(aspect, 2f / 3f, 0.01f))
				{
					m_DropDown_AreaRatio.SetText("2:3");
				}

				else if (Vertex.FastApproximately(aspect, 3f / 4f, 0.01f))
				{
					m_DropDown_AreaRatio.SetText("3:4");
				}
				else if (Vertex.FastApproximately(aspect, 9f / 16f, 0.01f))
				{
					m_DropDown_AreaRatio.SetText("9:16");
				}
				else
				{
					m_DropDown_AreaRatio.SetText("Custom");
				}
			}
		}
		else 
		{
			// Whole-image mode hides the crop rectangle, shows the disable overlays and shows "-"
			// instead of a ratio.
			Mosaic_Preview.Current.mosaic_CropRect.gameObject.SetActive(false);
			m_GameObject_AreaRatio_Disable.SetActive(true);
			m_GameObject_AreaOrientation_Disable.SetActive(true);
			m_DropDown_AreaRatio.SetText("-");
		}
	}

	/// <summary>
	/// Reads the chosen item from the end of the menu history. Landscape presets keep the width and
	/// derive the height, and portrait presets keep the height and derive the width. For example, a
	/// width of 1200 with "16:9" gives a height of 675. The position is left unchanged. Any other
	/// text, such as "Custom", only sets the custom flag and leaves the rect as it is.
	/// </summary>
	void OnAspectRatioItemSelected(List<SBMenuItem> history)
	{
		if (m_LastConfig == null) return;

		string oldContent = m_LastConfig.WriteToString();

		SBMenuItem val = history[history.Count - 1];
		m_LastConfig.IsCustomRatio = false;

		switch (val.OriginalText)
		{
			case "1:1":
				m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1], m_LastConfig.CropRect[2], m_LastConfig.CropRect[2]);
				break;
			case "3:2":
				m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1], m_LastConfig.CropRect[2], Mathf.RoundToInt(m_LastConfig.CropRect[2] * 2 / 3f));
				break;
			case "4:3":
				m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1], m_LastConfig.CropRect[2], Mathf.RoundToInt(m_LastConfig.CropRect[2] * 3 / 4f));
				break;
			case "16:9":
				m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1], m_LastConfig.CropRect[2], Mathf.RoundToInt(m_LastConfig.CropRect[2] * 9 / 16f));
				break;
			case "2:3":
				m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1], Mathf.RoundToInt(m_LastConfig.CropRect[3] * 2 / 3f), m_LastConfig.CropRect[3]);
				break;
			case "3:4":
				m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1], Mathf.RoundToInt(m_LastConfig.CropRect[3] * 3 / 4f), m_LastConfig.CropRect[3]);
				break;
			case "9:16":
				m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1], Mathf.RoundToInt(m_LastConfig.CropRect[3] * 9 / 16f), m_LastConfig.CropRect[3]);
				break;
			default:
				m_LastConfig.IsCustomRatio = true;
				break;
		}

		m_LastConfig.NotifyChanged(true, oldContent);
	}

	/// <summary>
	/// Tab index 1 is portrait. Width and height are swapped only when the current shape disagrees
	/// with the chosen tab, so 1600x900 with index 1 becomes 900x1600, while reselecting a matching
	/// tab changes nothing.
	/// </summary>
	void OnOrientationChanged(int index)
	{
		if (m_LastConfig == null) return;

		string oldContent = m_LastConfig.WriteToString();

		float aspect = (float)m_LastConfig.CropRect[2] / m_LastConfig.CropRect[3];

		if ((aspect >= 1 && index == 1) ||
			(aspect < 1 && index == 0))
		{
			m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1], m_LastConfig.CropRect[3], m_LastConfig.CropRect[2]);
		}

		m_LastConfig.NotifyChanged(true, oldContent);
	}

	void Start()
	{
		// Tab index 1 switches cropping on; any other index uses the whole image.
		m_TabControl_AreaTab.onActived += delegate (int index)
		{
			if (m_LastConfig == null) return;

			string oldContent = m_LastConfig.WriteToString();

			m_LastConfig.IsCrop = index == 1;
			m_LastConfig.NotifyChanged(true, oldContent);

		};

		// Dragging the crop rectangle reads its position and size back into the config. This
		// handler passes false to NotifyChanged, unlike the panel's other handlers.
		Mosaic_Preview.Current.mosaic_CropRect.onChanged += delegate ()
		{
			if (m_LastConfig == null) return;

			string oldContent = m_LastConfig.WriteToString();

			Mosaic_Preview.Current.mosaic_CropRect.ExtractPositionAndSize(m_LastConfig);
			m_LastConfig.NotifyChanged(false, oldContent);
		};

		m_PopUpListRoot_AreaRatio.onSelectMenuItemWithHistory += OnAspectRatioItemSelected;
		m_TabControl_AreaOrientation.onActived += OnOrientationChanged;
	}

	private void Awake()
	{
		// Other components read Current, so this instance must have awoken before they use it.
		Current = this;
	}
}
