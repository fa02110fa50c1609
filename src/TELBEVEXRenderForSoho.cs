/*
 * A settings panel for a render pass. Start restores each field from PlayerPrefs or a default.
 * OnClickRender checks the fields in order and stops at the first bad one; each value that passes
 * is saved right away, so values checked earlier stay saved. Once every field passes, it sets
 * ColladaExporter.IS_FOR_CATALOG_SOHO, hands all values to
 * MenuHandler.Current.OnHandleRenderForSoho and destroys the panel. Instantiate builds the panel
 * from a Resources prefab and places it under PanelForOverlay.
 */
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class TELBEVEXRenderForSoho : MonoBehaviour
{
	public UIButton m_Button_Close;
	public SBButton m_Button_InputFileOpen;
	public UIInput m_Input_InputFile;
	public UIInput m_Input_Samples;
	public UIInput m_Input_SizeWidth;
	public UIInput m_Input_SizeHeight;
	public UIInput m_Input_PaddingX;
	public UIInput m_Input_PaddingY;
	public UIInput m_Input_DiagonalLength_Base;
	public UIInput m_Input_DiagonalLength_Incr;
	public SBTabControl m_Tab_CatalogType;
	public SBTabControl m_Tab_CameraType;
	public SBButton m_Checkbox_ShowLogo;
	public SBButton m_Checkbox_TransFloor;
	public UIButton m_Button_Render;
	public UILabel m_Label_Message;

	/// <summary>
	/// Start uses these only when PlayerPrefs has no stored value for the matching key.
	/// </summary>
	const int DEFAULT_SAMPLES = 256;
	const int DEFAULT_DIAGONAL_LENGTH_BASE = 270;
	const int DEFAULT_DIAGONAL_LENGTH_INCR = 60;
	const int DEFAULT_SIZE_WIDTH = 600;
	const int DEFAULT_SIZE_HEIGHT = 600;
	const int DEFAULT_PADDING_X = 0;
	const int DEFAULT_PADDING_Y = 90;

	/// <summary>
	/// Start reads and OnClickRender writes under these keys; the two flag keys store 1 or 0, and
	/// the floor colour key stores a string from MyColorUtil.
	/// </summary>
	public const string KEY_INPUT = "TELBEVEXForSoho.Input";
	public const string KEY_SAMPLES = "TELBEVEXForSoho.Samples";
	public const string KEY_WIDTH = "TELBEVEXForSoho.Width";
	public const string KEY_HEIGHT = "TELBEVEXForSoho.Height";
	public const string KEY_PADDING_X = "TELBEVEXForSoho.Padding.x";
	public const string KEY_PADDING_Y = "TELBEVEXForSoho.Padding.y";
	public const string KEY_DIAGONAL_LENGTH_BASE = "TELBEVEXForSoho.DiagonalBase";
	public const string KEY_DIAGONAL_LENGTH_INCR = "TELBEVEXForSoho.DiagonalIncr";
	public const string KEY_CATALOG_TYPE = "TELBEVEXForSoho.CatalogType";
	public const string KEY_SHOW_STUD_LOGO = "TELBEVEXForSoho.ShowStudLogo";
	public const string KEY_IS_ORTHOGRAPHIC = "TELBEVEXForSoho.IsOrthographic";
	public const string KEY_FLOOR_COLOR = "TELBEVEXForSoho.FloorColor";

	/// <summary>
	/// Set only from a stored path that still exists or from a Render click that passes every
	/// check; this path is handed to the render call.
	/// </summary>
	string m_inputFilePath = string.Empty;

	/// <summary>
	/// If PanelForOverlay is missing, the panel stays at the scene root. Scale and position are
	/// reset after parenting so the panel sits at its parent's origin at scale one.
	/// </summary>
	public static TELBEVEXRenderForSoho Instantiate()
	{
		GameObject go = GameObject.Instantiate(Resources.Load("UI Elements/TELBEVEXRenderForSoho")) as GameObject;
		var ins = go.GetComponent<TELBEVEXRenderForSoho>();
		var panelForOverlay = GameObject.Find("PanelForOverlay");
		if (panelForOverlay != null)
		{
			go.transform.SetParent(panelForOverlay.transform);
		}
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;

		return ins;
	}

	private void Start()
	{
		// A stored path is restored only while the file still exists, so a moved file leaves the
		// field empty.
		if (PlayerPrefs.HasKey(KEY_INPUT))
		{
			var inputPath = PlayerPrefs.GetString(KEY_INPUT);
			if (File.Exists(inputPath))
			{
				m_Input_InputFile.value = inputPath;
				m_inputFilePath = inputPath;
			}
		}

		m_Input_Samples.Set(PlayerPrefs.GetInt(KEY_SAMPLES, DEFAULT_SAMPLES).ToString(), false);
		m_Input_SizeWidth.Set(PlayerPrefs.GetInt(KEY_WIDTH, DEFAULT_SIZE_WIDTH).ToString(), false);
		m_Input_SizeHeight.Set(PlayerPrefs.GetInt(KEY_HEIGHT, DEFAULT_SIZE_HEIGHT).ToString(), false);
		m_Input_PaddingX.Set(PlayerPrefs.GetInt(KEY_PADDING_X, DEFAULT_PADDING_X).ToString(), false);
		m_Input_PaddingY.Set(PlayerPrefs.GetInt(KEY_PADDING_Y, DEFAULT_PADDING_Y).ToString(), false);
		m_Input_DiagonalLength_Base.Set(PlayerPrefs.GetInt(KEY_DIAGONAL_LENGTH_BASE, DEFAULT_DIAGONAL_LENGTH_BASE).ToString(), false);
		m_Input_DiagonalLength_Incr.Set(PlayerPrefs.GetInt(KEY_DIAGONAL_LENGTH_INCR, DEFAULT_DIAGONAL_LENGTH_INCR).ToString(), false);

		// The catalog tab defaults to index 1, which OnClickRender turns into IS_FOR_CATALOG_SOHO
		// = true. Camera tab 0 means orthographic, which is stored as 1.
		m_Tab_CatalogType.SetActiveTab(PlayerPrefs.GetInt(KEY_CATALOG_TYPE, 1), true);
		var isOrtho = PlayerPrefs.GetInt(KEY_IS_ORTHOGRAPHIC, 1) == 1;
		m_Tab_CameraType.SetActiveTab(isOrtho ? 0 : 1, true);
		m_Checkbox_ShowLogo.IsChecked = PlayerPrefs.GetInt(KEY_SHOW_STUD_LOGO, 1) == 1;
		// With no stored colour the floor is Color.clear with alpha 0, so the box starts checked.
		// OnClickRender only ever stores clear or white.
		var floorClrStr = PlayerPrefs.GetString(KEY_FLOOR_COLOR, string.Empty);
		var floorColor = string.IsNullOrEmpty(floorClrStr) ? Color.clear : MyColorUtil.ParseStringToColor(floorClrStr);
		m_Checkbox_TransFloor.IsChecked = floorColor.a < 1.0f;

		m_Label_Message.gameObject.SetActive(false);

		InitEventHandler();
	}

	void InitEventHandler()
	{
		// Closing discards unsaved edits; only Render writes PlayerPrefs.
		EventDelegate.Set(m_Button_Close.onClick, () =>
		{
			GameObject.Destroy(this.gameObject);
		});

		EventDelegate.Set(m_Button_InputFileOpen.onClick, OnClickInputFileOpen);
		EventDelegate.Set(m_Button_Render.onClick, OnClickRender);

		// Both checkboxes flip their own state on each click, with no other side effect.
		EventDelegate.Set(m_Checkbox_ShowLogo.onClick, () =>
		{
			m_Checkbox_ShowLogo.IsChecked = !m_Checkbox_ShowLogo.IsChecked;
		});

		EventDelegate.Set(m_Checkbox_TransFloor.onClick, () =>
		{
			m_Checkbox_TransFloor.IsChecked = !m_Checkbox_TransFloor.IsChecked;
		});
	}

	void OnClickInputFileOpen()
	{
		// The callback only fills the text field; m_inputFilePath changes when Render passes its
		// file check.
		FileBrowserHelper.OpenDialog("Select input file", new string[] { "tsv" }, "Select", (string filePath) =>
		{
			m_Input_InputFile.value = filePath;
		});
	}

	void OnClickRender()
	{
		// The label is hidden first so an older error does not linger. A missing file shows the
		// label with whatever text it last had.
		m_Label_Message.gameObject.SetActive(false);
		if (!File.Exists(m_Input_InputFile.value))
		{
			m_Label_Message.gameObject.SetActive(true);
			return;
		}

		m_inputFilePath = m_Input_InputFile.value;
		PlayerPrefs.SetString(KEY_INPUT, m_Input_InputFile.value);

		int sampleNum;
		// Text that fails to parse, such as "abc", and any value of 0 or below are rejected. The
		// input path saved just above stays saved.
		if (!int.TryParse(m_Input_Samples.value, out sampleNum) || sampleNum <= 0)
		{
			m_Label_Message.text = "Samples should be greater than 0";
			m_Label_Message.gameObject.SetActive(true);
			return;
		}
		PlayerPrefs.SetInt(KEY_SAMPLES, sampleNum);

		int size;
		if (!int.TryParse(m_Input_SizeWidth.value, out size) || size <= 0)
		{
			m_Label_Message.text = "Width should be greater than 0";
			m_Label_Message.gameObject.SetActive(true);
			return;
		}
		PlayerPrefs.SetInt(KEY_WIDTH, size);

		int size2;
		if (!int.TryParse(m_Input_SizeHeight.value, out size2) || size2 <= 0)
		{
			m_Label_Message.text = "Height should be greater than 0";
			m_Label_Message.gameObject.SetActive(true);
			return;
		}
		PlayerPrefs.SetInt(KEY_HEIGHT, size2);

		int paddingX, paddingY;
		// The || order parses paddingY only after paddingX has passed; zero is allowed for both.
		if (!int.TryParse(m_Input_PaddingX.value, out paddingX) || paddingX < 0 || !int.TryParse(m_Input_PaddingY.value, out paddingY) || paddingY < 0)
		{
			m_Label_Message.text = "Padding should be greater than or equal to 0";
			m_Label_Message.gameObject.SetActive(true);
			return;
		}
		PlayerPrefs.SetInt(KEY_PADDING_X, paddingX);
		PlayerPrefs.SetInt(KEY_PADDING_Y, paddingY);

		int diagonalBase;
		if (!int.TryParse(m_Input_DiagonalLength_Base.value, out diagonalBase) || diagonalBase <= 0)
		{
			m_Label_Message.text = "1x1 diagonal length should be greater than 0";
			m_Label_Message.gameObject.SetActive(true);
			return;
		}
		PlayerPrefs.SetInt(KEY_DIAGONAL_LENGTH_BASE, diagonalBase);

		int diagonalIncr;
		// Unlike the base length, an increment of 0 is accepted.
		if (!int.TryParse(m_Input_DiagonalLength_Incr.value, out diagonalIncr) || diagonalIncr < 0)
		{
			m_Label_Message.text = "diagonal length increment should be greater than or equal to 0";
			m_Label_Message.gameObject.SetActive(true);
			return;
		}
		PlayerPrefs.SetInt(KEY_DIAGONAL_LENGTH_INCR, diagonalIncr);

		var activedTabIndex = m_Tab_CatalogType.ActivedTabIndex;
		PlayerPrefs.SetInt(KEY_CATALOG_TYPE, activedTabIndex);
		ColladaExporter.IS_FOR_CATALOG_SOHO = activedTabIndex == 1;

		var isOrthographic = m_Tab_CameraType.ActivedTabIndex == 0;
		PlayerPrefs.SetInt(KEY_IS_ORTHOGRAPHIC, isOrthographic ? 1 : 0);

		var showLogo = m_Checkbox_ShowLogo.IsChecked;
		PlayerPrefs.SetInt(KEY_SHOW_STUD_LOGO, showLogo ? 1 : 0);

		var isTransFloor = m_Checkbox_TransFloor.IsChecked;
		// The checkbox maps to Color.clear or Color.white; the colour is saved as a string so
		// Start can read it back through its alpha.
		var floorColor = isTransFloor ? Color.clear : Color.white;
		PlayerPrefs.SetString(KEY_FLOOR_COLOR, MyColorUtil.ColorToString(floorColor));

		// The panel destroys itself right after handing over the values, so it is used for one
		// render.
		MenuHandler.Current.OnHandleRenderForSoho(
			m_inputFilePath, sampleNum, size, size2, paddingX, paddingY, diagonalBase, diagonalIncr, showLogo, isOrthographic, floorColor);

		GameObject.Destroy(this.gameObject);
	}
}
