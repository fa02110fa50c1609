/*
 * Makes the update offer through PanelForOverlay.InstantiateWindow and fills in its message and
 * title. UpdateNowText and CancelText can change the button captions. Each button destroys the
 * window and then calls its delegate, if one is set.
 */
using UnityEngine;

/// <summary>
/// A new version is out: Update answers onSubmit, the other button onCancel.
/// </summary>
public class UpdateCancelWindow : MonoBehaviour
{
	public delegate void VoidDelegate();
	public VoidDelegate onSubmit;
	public VoidDelegate onCancel;

	public UILabel titleLabel;
	public UILabel messageLabel;
	public UIButton updateButton;
	public UILabel updateLabel;
	public UIButton cancelButton;
	public UILabel cancelLabel;

	public static UpdateCancelWindow Instantiate(string msg, string title)
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/UpdateCancelWindow");

		UpdateCancelWindow window = go.GetComponent<UpdateCancelWindow>();
		window.messageLabel.text = msg;
		// A null or empty title keeps the prefab's own title text.
		if (!string.IsNullOrEmpty(title))
			window.titleLabel.text = title;
		EventDelegate.Add(window.updateButton.onClick, window.OnClickUpdate);
		EventDelegate.Add(window.cancelButton.onClick, window.OnClickCancel);
		return window;
	}

	public string UpdateNowText
	{
		set { updateLabel.text = value; }
	}

	public string CancelText
	{
		set { cancelLabel.text = value; }
	}

	void OnClickUpdate()
	{
		// Destroy is deferred to the end of the frame, so the handler runs while the window still
		// exists.
		Destroy(gameObject);
		if (onSubmit != null)
			onSubmit();
	}

	void OnClickCancel()
	{
		Destroy(gameObject);
		if (onCancel != null)
			onCancel();
	}
}
