/*
 * Opens the result window of a set import; Instantiate only wires OK to destroy the window. The
 * caller then fills the text through initContents, passing the set number and the items that
 * failed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// After a set import: lists the set's items that have no part in the library, with their quantities.
/// </summary>
public class ImportLegoSetResultWindow : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel messageLabel;
	public UILabel listLabel;
	public UIButton okButton;

	public static ImportLegoSetResultWindow Instantiate()
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/ImportLegoSetResultWindow");

		ImportLegoSetResultWindow window = go.GetComponent<ImportLegoSetResultWindow>();
		EventDelegate.Add(window.okButton.onClick, () => Destroy(window.gameObject));
		return window;
	}

	public void initContents(string setNumber, List<BucketItem> errorPartList)
	{
		titleLabel.text = "Set " + setNumber;
		// With no failures the list label is cleared, so no earlier text remains.
		if (errorPartList.Count == 0)
		{
			messageLabel.text = "All parts of the set were imported.";
			listLabel.text = string.Empty;
			return;
		}

		// The count is the number of entries, not the sum of their quantities: two entries of qty
		// 3 read as "2 item(s)".
		messageLabel.text = errorPartList.Count + " item(s) of the set could not be imported:";
		StringBuilder sb = new StringBuilder();
		foreach (BucketItem item in errorPartList)
			sb.Append(item.qty).Append(" x ").Append(item.ModelName).Append(" ").Append(item.Description).Append('\n');
		listLabel.text = sb.ToString();
	}
}
