/*
 * Makes the save prompt through PanelForOverlay.InstantiateWindow and wires its three buttons.
 * Each handler destroys the window before calling the caller's delegate, and a delegate left null
 * is skipped.
 */
using UnityEngine;

/// <summary>
/// "Save changes?": Save answers onSubmit(true), Don't Save onSubmit(false), Cancel onCancel.
/// </summary>
public class SaveNoCancelMessageDialog : MonoBehaviour
{
	public delegate void BoolDelegate(bool value);
	public BoolDelegate onSubmit;
	public BoolDelegate onCancel;

	public UILabel messageLabel;
	public UIButton saveButton;
	public UIButton noButton;
	public UIButton cancelButton;

	public static SaveNoCancelMessageDialog Instantiate()
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/SaveNoCancelMessageDialog");

		SaveNoCancelMessageDialog dialog = go.GetComponent<SaveNoCancelMessageDialog>();
		EventDelegate.Add(dialog.saveButton.onClick, () => dialog.close(true));
		EventDelegate.Add(dialog.noButton.onClick, () => dialog.close(false));
		EventDelegate.Add(dialog.cancelButton.onClick, dialog.OnClickCancel);
		return dialog;
	}

	public string Text
	{
		set { messageLabel.text = value; }
	}

	void close(bool isSave)
	{
		// Destroy takes effect at the end of the frame, so the object still exists while onSubmit
		// runs.
		Destroy(gameObject);
		if (onSubmit != null)
			onSubmit(isSave);
	}

	void OnClickCancel()
	{
		Destroy(gameObject);
		if (onCancel != null)
			onCancel(false);
	}
}
