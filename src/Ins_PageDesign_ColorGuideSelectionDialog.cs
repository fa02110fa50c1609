using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Chooses the parts and colours a colour guide shows: one check box for each part in each colour
/// used on the current page. OK answers onClose with the checked ones, Cancel with null.
/// </summary>
public class Ins_PageDesign_ColorGuideSelectionDialog : MonoBehaviour
{
	public delegate void PartInfoListDelegate(List<ColorGuidePartInfo> partInfoList);
	public PartInfoListDelegate onClose;

	public UIGrid list;
	public UIButton okButton;
	public UIButton cancelButton;

	readonly List<KeyValuePair<UIToggle, LDrawPart>> items = new List<KeyValuePair<UIToggle, LDrawPart>>();

	public static Ins_PageDesign_ColorGuideSelectionDialog Instantiate()
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/Ins_PageDesign_ColorGuideSelectionDialog");

		Ins_PageDesign_ColorGuideSelectionDialog dialog = go.GetComponent<Ins_PageDesign_ColorGuideSelectionDialog>();
		HashSet<string> keys = new HashSet<string>();
		foreach (LDrawPart part in Ins_PageDesign_SizeGuideSelectionDialog.PartsOfCurrentPage())
		{
			if (!keys.Add(part.PartName + "\t" + part.ColorCode))
				continue;
			UIToggle toggle = NGUITools.AddChild<UIToggle>(dialog.list.gameObject);
			NGUITools.AddChild<UILabel>(toggle.gameObject).text = part.Model.Description + " (" + part.ColorCode + ")";
			NGUITools.AddWidgetCollider(toggle.gameObject);
			dialog.items.Add(new KeyValuePair<UIToggle, LDrawPart>(toggle, part));
		}
		dialog.list.Reposition();
		EventDelegate.Add(dialog.okButton.onClick, () => dialog.close(true));
		EventDelegate.Add(dialog.cancelButton.onClick, () => dialog.close(false));
		return dialog;
	}

	void close(bool isOkay)
	{
		List<ColorGuidePartInfo> result = null;
		if (isOkay)
		{
			// The guide lays its items out; their sizes start at zero.
			result = items.FindAll(item => item.Key.value).ConvertAll(item =>
				new ColorGuidePartInfo(item.Value.PartName, item.Value.ColorCode, true, Vector2.zero, Vector2.zero, Vector2.zero));
		}

		Destroy(gameObject);
		if (onClose != null)
			onClose(result);
	}
}
