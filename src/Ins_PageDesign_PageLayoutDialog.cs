/*
 * Fills a popup with every template except Custom and Empty, followed by the saved custom layouts.
 * Each entry is paired with a (template, id) key in subDatas at the same index. The current choice
 * is kept in layout, and that value is sent to onSubmit when OK or Cancel destroys the dialog.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Chooses a page layout: one of the templates, or a custom layout the user saved. OK answers
/// onSubmit(true, (template, custom layout id or ""), apply to the following pages); Cancel
/// answers onSubmit(false, ...).
/// </summary>
public class Ins_PageDesign_PageLayoutDialog : MonoBehaviour
{
	public delegate void SubmitDelegate(bool ret, KeyValuePair<Ins_PageDesign_TemplateT, string> layout, bool applyToFollowings);
	public SubmitDelegate onSubmit;

	public SBPopupListRoot layoutPopup;
	public UIToggle applyToFollowingsToggle;
	public UIButton okButton;
	public UIButton cancelButton;

	/// <summary>
	/// Built-in templates are paired with an empty id; custom layouts are paired with Custom and
	/// their id.
	/// </summary>
	KeyValuePair<Ins_PageDesign_TemplateT, string> layout;

	public static Ins_PageDesign_PageLayoutDialog Instantiate(Ins_PageDesign_TemplateT template, string customLayoutId)
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/Ins_PageDesign_PageLayoutDialog");

		Ins_PageDesign_PageLayoutDialog dialog = go.GetComponent<Ins_PageDesign_PageLayoutDialog>();
		foreach (Ins_PageDesign_TemplateT type in Enum.GetValues(typeof(Ins_PageDesign_TemplateT)))
		{
			if (type == Ins_PageDesign_TemplateT.Custom || type == Ins_PageDesign_TemplateT.Empty)
				continue;
			dialog.layoutPopup.subItems.Add(type.ToString());
			dialog.layoutPopup.subDatas.Add(new KeyValuePair<Ins_PageDesign_TemplateT, string>(type, string.Empty));
		}
		foreach (Ins_CustomLayoutData customLayout in Preferences.Instance.InstructionMakerPref.CustomLayoutDataList)
		{
			dialog.layoutPopup.subItems.Add(customLayout.name);
			dialog.layoutPopup.subDatas.Add(new KeyValuePair<Ins_PageDesign_TemplateT, string>(Ins_PageDesign_TemplateT.Custom, customLayout.id));
		}

		// The key is built the same way as the entries so KeyValuePair equality can find it; a
		// Custom template whose id is no longer saved gives -1, and the dialog falls back to entry
		// 0.
		int current = dialog.layoutPopup.subDatas.IndexOf(new KeyValuePair<Ins_PageDesign_TemplateT, string>(template,
			template == Ins_PageDesign_TemplateT.Custom ? customLayoutId : string.Empty));
		dialog.select(Math.Max(current, 0));
		// Items are found by their display text, so two entries with the same text resolve to the
		// first one.
		dialog.layoutPopup.onSelectMenuItem += item => dialog.select(dialog.layoutPopup.subItems.IndexOf(item.OriginalText));
		EventDelegate.Add(dialog.okButton.onClick, () => dialog.close(true));
		EventDelegate.Add(dialog.cancelButton.onClick, () => dialog.close(false));
		return dialog;
	}

	void select(int index)
	{
		// Casts back to the pair stored at that index.
		layout = (KeyValuePair<Ins_PageDesign_TemplateT, string>)layoutPopup.subDatas[index];
		layoutPopup.valueLabel.text = layoutPopup.subItems[index];
	}

	void close(bool ret)
	{
		Destroy(gameObject);
		// Cancel also passes the current layout and toggle value, so handlers have to check ret.
		if (onSubmit != null)
			onSubmit(ret, layout, applyToFollowingsToggle.value);
	}
}
