using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Exports the instruction's pages: as one PDF file or PNG images into a folder, at a scale of 1,
/// 2 or 4, with a transparent background for PNG, all pages or some ("1-3, 5"). The choices are
/// kept in InstructionMakerPref; Export asks for the file or folder, then answers onSubmit(true,
/// path, page indexes or null for all). Cancel answers onSubmit(false, null, null).
/// </summary>
public class Ins_ExportDialog : MonoBehaviour
{
	public delegate void SubmitDelegate(bool ret, string path, HashSet<int> pages);
	public SubmitDelegate onSubmit;

	public UIToggle pdfToggle;
	public UIToggle transparentToggle;
	public SBPopupListRoot sizePopup;
	public UIInput pagesInput;
	public UILabel errorLabel;
	public UIButton exportButton;
	public UIButton cancelButton;

	public static Ins_ExportDialog Instantiate()
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/Ins_ExportDialog");

		Ins_ExportDialog dialog = go.GetComponent<Ins_ExportDialog>();
		InstructionMakerPref pref = Preferences.Instance.InstructionMakerPref;
		dialog.pdfToggle.value = pref.ExportFormat.Equals("pdf");
		dialog.transparentToggle.value = pref.ExportFormatIsTransBg;
		foreach (int scale in new int[] { 1, 2, 4 })
		{
			if (scale <= pref.MaxExportSizeForCurrentPaperSize)
				dialog.sizePopup.subItems.Add(scale + "x");
		}
		dialog.sizePopup.valueLabel.text = pref.ExportSize + "x";
		dialog.sizePopup.onSelectMenuItem += item =>
		{
			pref.ExportSize = int.Parse(item.OriginalText.TrimEnd('x'));
			dialog.sizePopup.valueLabel.text = item.OriginalText;
		};
		dialog.errorLabel.gameObject.SetActive(false);
		EventDelegate.Add(dialog.exportButton.onClick, dialog.OnClickExport);
		EventDelegate.Add(dialog.cancelButton.onClick, dialog.OnClickCancel);
		return dialog;
	}

	/// <summary>
	/// Page numbers from 1 ("1-3, 5") as indexes from 0; null for all pages; false when the text
	/// names no page of the instruction.
	/// </summary>
	public static bool ParsePages(string text, int pageCount, out HashSet<int> pages)
	{
		pages = null;
		if (string.IsNullOrEmpty(text.Trim()))
			return true;

		pages = new HashSet<int>();
		foreach (string part in text.Split(','))
		{
			string[] range = part.Split('-');
			int from, to;
			if (range.Length > 2 || !int.TryParse(range[0].Trim(), out from) || !int.TryParse(range[range.Length - 1].Trim(), out to)
				|| from < 1 || to > pageCount || from > to)
				return false;
			for (int page = from; page <= to; page++)
				pages.Add(page - 1);
		}
		return true;
	}

	void OnClickExport()
	{
		HashSet<int> pages;
		if (!ParsePages(pagesInput.value, Ins_PageDesign_PageCardList.Current.PageItemMetaList.Count, out pages))
		{
			errorLabel.text = "Please enter pages like 1-3, 5.";
			errorLabel.gameObject.SetActive(true);
			return;
		}

		InstructionMakerPref pref = Preferences.Instance.InstructionMakerPref;
		pref.ExportFormat = pdfToggle.value ? "pdf" : "png";
		pref.ExportFormatIsTransBg = transparentToggle.value;

		FileBrowserHelper.StringDelegator submit = path =>
		{
			pref.ExportDir = pdfToggle.value ? System.IO.Path.GetDirectoryName(path) : path;
			Destroy(gameObject);
			if (onSubmit != null)
				onSubmit(true, path, pages);
		};
		if (pdfToggle.value)
			FileBrowserHelper.ExportInstructionAsPdf(pref.ExportDir, BelleMex.Instance.LoadedFile.ActiveModel.ModelName + ".pdf", submit);
		else
			FileBrowserHelper.ExportInstructionAsPng(pref.ExportDir, submit);
	}

	void OnClickCancel()
	{
		Destroy(gameObject);
		if (onSubmit != null)
			onSubmit(false, null, null);
	}
}
