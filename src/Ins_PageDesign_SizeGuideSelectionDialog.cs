using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Chooses the parts a size guide shows: one check box for each part used on the current page.
/// OK answers onClose with the checked parts, Cancel with null.
/// </summary>
public class Ins_PageDesign_SizeGuideSelectionDialog : MonoBehaviour
{
	public delegate void PartListDelegate(List<LDrawPart> parts);
	public PartListDelegate onClose;

	public UIGrid list;
	public UIButton okButton;
	public UIButton cancelButton;

	readonly List<KeyValuePair<UIToggle, LDrawPart>> items = new List<KeyValuePair<UIToggle, LDrawPart>>();

	public static Ins_PageDesign_SizeGuideSelectionDialog Instantiate()
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/Ins_PageDesign_SizeGuideSelectionDialog");

		Ins_PageDesign_SizeGuideSelectionDialog dialog = go.GetComponent<Ins_PageDesign_SizeGuideSelectionDialog>();
		HashSet<string> names = new HashSet<string>();
		foreach (LDrawPart part in PartsOfCurrentPage())
		{
			if (!names.Add(part.PartName))
				continue;
			UIToggle toggle = NGUITools.AddChild<UIToggle>(dialog.list.gameObject);
			NGUITools.AddChild<UILabel>(toggle.gameObject).text = part.Model.Description;
			NGUITools.AddWidgetCollider(toggle.gameObject);
			dialog.items.Add(new KeyValuePair<UIToggle, LDrawPart>(toggle, part));
		}
		dialog.list.Reposition();
		EventDelegate.Add(dialog.okButton.onClick, () => dialog.close(true));
		EventDelegate.Add(dialog.cancelButton.onClick, () => dialog.close(false));
		return dialog;
	}

	/// <summary>
	/// The parts of the steps on the page shown in the page view.
	/// </summary>
	public static List<LDrawPart> PartsOfCurrentPage()
	{
		List<LDrawPart> parts = new List<LDrawPart>();
		foreach (Ins_SlotItemData slot in Ins_PageDesign_PageView.Current.CurrentPageMeta.PageData.SlotDataList)
		{
			if (slot.StepItemData != null && slot.StepItemData.SerializedStep != null)
				parts.AddRange(slot.StepItemData.SerializedStep.LDrawStep.SubParts);
		}
		return parts;
	}

	void close(bool isOkay)
	{
		List<LDrawPart> result = null;
		if (isOkay)
			result = items.FindAll(item => item.Key.value).ConvertAll(item => item.Value);

		Destroy(gameObject);
		if (onClose != null)
			onClose(result);
	}
}
