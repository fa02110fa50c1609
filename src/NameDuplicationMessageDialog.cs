using UnityEngine;

/// <summary>
/// Tells that a name is taken; Rename hands the name back through onSubmit so the caller can edit it again.
/// </summary>
public class NameDuplicationMessageDialog : MonoBehaviour
{
	public delegate void StringDelegate(string name);
	public StringDelegate onSubmit;

	public UILabel messageLabel;
	public UIButton renameButton;
	public UIButton cancelButton;

	/// <summary>
	/// The name that is taken.
	/// </summary>
	public string Rename;

	public static NameDuplicationMessageDialog Instantiate()
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/NameDuplicationMessageDialog");

		NameDuplicationMessageDialog dialog = go.GetComponent<NameDuplicationMessageDialog>();
		EventDelegate.Add(dialog.renameButton.onClick, dialog.OnClickRename);
		EventDelegate.Add(dialog.cancelButton.onClick, () => Destroy(dialog.gameObject));
		return dialog;
	}

	public string Text
	{
		set { messageLabel.text = value; }
	}

	void OnClickRename()
	{
		Destroy(gameObject);
		if (onSubmit != null)
			onSubmit(Rename);
	}
}
