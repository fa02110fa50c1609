/*
 * Loads the current instruction's page setup into the controls. On OK it checks all six numbers,
 * then writes them to that setup and to the preferences, marks the loaded file modified and
 * resizes the open page view. Choosing a standard paper fills width and height from the size
 * table, while Custom leaves them as typed. If any field fails to parse, or width or height is
 * zero or less, OK does nothing and the dialog stays open.
 */
using UnityEngine;
using System;
using Ins_StyleHelper;

/// <summary>
/// Edits the instruction's page setup: paper, orientation, custom size (mm), margins (mm) and the
/// CMYK colour table. OK applies it to the instruction, keeps it as the default for new ones, and
/// lays the page view out again.
/// </summary>
public class Ins_PageSetupDialog : MonoBehaviour
{
	public SBPopupListRoot paperPopup;
	public UIToggle portraitToggle;
	public UIInput widthInput;
	public UIInput heightInput;
	public UIInput marginLeftInput;
	public UIInput marginTopInput;
	public UIInput marginRightInput;
	public UIInput marginBottomInput;
	public UIToggle cmykToggle;
	public UIButton okButton;
	public UIButton cancelButton;

	/// <summary>
	/// Holds the paper chosen in the popup; it is written to the data only on OK.
	/// </summary>
	Ins_PageSetupData.PaperT paperType;

	public static Ins_PageSetupDialog Instantiate()
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/Ins_PageSetupDialog");

		Ins_PageSetupDialog dialog = go.GetComponent<Ins_PageSetupDialog>();
		Ins_PageSetupData data = Ins_InsData.Current.PageSetupData;
		foreach (string name in Enum.GetNames(typeof(Ins_PageSetupData.PaperT)))
			dialog.paperPopup.subItems.Add(name);
		dialog.paperPopup.onSelectMenuItem += item => dialog.selectPaper((Ins_PageSetupData.PaperT)Enum.Parse(typeof(Ins_PageSetupData.PaperT), item.OriginalText));
		dialog.selectPaper(data.PaperType);
		dialog.portraitToggle.value = data.IsPortrait;
		// For Custom the saved size fills the fields; for other papers selectPaper has already
		// filled them from the table.
		if (data.PaperType == Ins_PageSetupData.PaperT.Custom)
		{
			dialog.widthInput.value = data.CustomSize_mm.x.ToString("0.#");
			dialog.heightInput.value = data.CustomSize_mm.y.ToString("0.#");
		}
		// The Vector4 is ordered x left, y top, z right, w bottom, the same order used to build it
		// on OK.
		dialog.marginLeftInput.value = data.Margins_mm.x.ToString("0.#");
		dialog.marginTopInput.value = data.Margins_mm.y.ToString("0.#");
		dialog.marginRightInput.value = data.Margins_mm.z.ToString("0.#");
		dialog.marginBottomInput.value = data.Margins_mm.w.ToString("0.#");
		dialog.cmykToggle.value = data.UseCMYKColorTable;
		EventDelegate.Add(dialog.okButton.onClick, dialog.OnClickOK);
		EventDelegate.Add(dialog.cancelButton.onClick, () => Destroy(dialog.gameObject));
		return dialog;
	}

	void selectPaper(Ins_PageSetupData.PaperT type)
	{
		paperType = type;
		paperPopup.valueLabel.text = type.ToString();
		// Custom keeps whatever the fields hold, so switching from a standard paper to Custom
		// starts from that paper's size.
		if (type != Ins_PageSetupData.PaperT.Custom)
		{
			widthInput.value = Ins_PageSetupData.PaperSizeTable_mm[type].x.ToString("0.#");
			heightInput.value = Ins_PageSetupData.PaperSizeTable_mm[type].y.ToString("0.#");
		}
	}

	void OnClickOK()
	{
		float width, height, left, top, right, bottom;
		// The margins are not range-checked; only width and height must be positive.
		if (!float.TryParse(widthInput.value, out width) || !float.TryParse(heightInput.value, out height) || width <= 0f || height <= 0f
			|| !float.TryParse(marginLeftInput.value, out left) || !float.TryParse(marginTopInput.value, out top)
			|| !float.TryParse(marginRightInput.value, out right) || !float.TryParse(marginBottomInput.value, out bottom))
			return;

		Ins_PageSetupData data = Ins_InsData.Current.PageSetupData;
		data.PaperType = paperType;
		data.IsPortrait = portraitToggle.value;
		// For a standard paper the stored custom size is left as it was.
		if (paperType == Ins_PageSetupData.PaperT.Custom)
			data.CustomSize_mm = new Vector2(width, height);
		data.Margins_mm = new Vector4(left, top, right, bottom);
		data.UseCMYKColorTable = cmykToggle.value;

		InstructionMakerPref pref = Preferences.Instance.InstructionMakerPref;
		pref.PageSetupPaperType = data.PaperType;
		pref.IsPagePortrait = data.IsPortrait;
		// Preferences keep the custom size in millimetres but the margins in pixels.
		pref.PageSetupCustomSize = data.CustomSize_mm;
		pref.PageSetupMargins = data.GetMargins(LengthUnitT.Pixels);

		BelleMex.Instance.LoadedFile.IsModified = true;
		// The page view is resized only if one is open.
		if (Ins_PageDesign_PageView.Current != null)
			Ins_PageDesign_PageView.Current.SetPageSize(data.GetPaperSize(LengthUnitT.Pixels), data.GetMargins(LengthUnitT.Pixels));
		// The dialog closes only after the setup has been applied.
		Destroy(gameObject);
	}
}
