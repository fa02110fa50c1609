/*
 * Shows a dialog built from a prefab with a title, a message and a preset check box. It reports
 * which button closed it, and the box's state at that moment, through onSubmit; the caller sets
 * onSubmit after Instantiate returns.
 */
using UnityEngine;

/// <summary>
/// A message with a check box ("Don't show this again"); OK answers onSubmit(true, checked), the
/// close button onSubmit(false, checked).
/// </summary>
public class AlertWindowWithCheckBox : MonoBehaviour
{
	public delegate void BoolBoolDelegate(bool isYes, bool isChecked);
	public BoolBoolDelegate onSubmit;

	public UILabel titleLabel;
	public UILabel messageLabel;
	public UILabel checkBoxLabel;
	public UIToggle checkBox;
	public UIButton okButton;
	public UIButton closeButton;

	public static AlertWindowWithCheckBox Instantiate(string msg, string title, string checkBoxText, bool isChecked)
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/AlertWindowWithCheckBox");

		AlertWindowWithCheckBox window = go.GetComponent<AlertWindowWithCheckBox>();
		window.messageLabel.text = msg;
		window.titleLabel.text = title;
		window.checkBoxLabel.text = checkBoxText;
		window.checkBox.value = isChecked;
		EventDelegate.Add(window.okButton.onClick, () => window.close(true));
		EventDelegate.Add(window.closeButton.onClick, () => window.close(false));
		return window;
	}

	void close(bool isYes)
	{
		// The window is destroyed before the callback runs, but checkBox.value can still be read
		// because Unity carries out Destroy at the end of the frame.
		Destroy(gameObject);
		if (onSubmit != null)
			onSubmit(isYes, checkBox.value);
	}
}
