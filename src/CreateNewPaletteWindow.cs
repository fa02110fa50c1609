/*
 * Builds a name prompt from a prefab and wires OK, Return and Cancel to it. On OK the trimmed name
 * is checked before the window destroys itself and calls onSubmit with the name and the type the
 * toggle shows. Callers set onSubmit and textChecker on the returned instance after Instantiate.
 */
using UnityEngine;

/// <summary>
/// Asks for a new palette's name and whether it holds parts or submodels. OK hands both to
/// onSubmit, unless textChecker refuses the name or it is empty.
/// </summary>
public class CreateNewPaletteWindow : MonoBehaviour
{
	public enum PaletteTypeT { Part, Submodel }

	public delegate void StringTypeDelegate(string name, PaletteTypeT type);
	public delegate bool StringCheckDelegate(string name);

	public StringTypeDelegate onSubmit;
	public StringCheckDelegate textChecker;

	public UILabel titleLabel;
	public UILabel messageLabel;
	public UIInput input;
	public UILabel errorLabel;
	public UIToggle submodelToggle;
	public UIButton okButton;
	public UIButton cancelButton;

	public static CreateNewPaletteWindow Instantiate(string message, string title, string defaultText)
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/CreateNewPaletteWindow");

		CreateNewPaletteWindow window = go.GetComponent<CreateNewPaletteWindow>();
		window.messageLabel.text = message;
		window.titleLabel.text = title;
		window.input.value = defaultText;
		window.errorLabel.gameObject.SetActive(false);
		EventDelegate.Add(window.okButton.onClick, window.OnClickOK);
		// Pressing Return in the input field runs the same check as the OK button.
		EventDelegate.Add(window.input.onSubmit, window.OnClickOK);
		EventDelegate.Add(window.cancelButton.onClick, () => Destroy(window.gameObject));
		return window;
	}

	void OnClickOK()
	{
		string name = input.value.Trim();
		// An empty name is refused before textChecker is asked, and a null textChecker accepts any
		// non-empty name; an input of only spaces trims to empty and shows the enter-a-name
		// message.
		if (name.Length == 0 || (textChecker != null && !textChecker(name)))
		{
			// Any refusal by textChecker is reported with the already-in-use wording.
			errorLabel.text = name.Length == 0 ? "Please enter a name." : "\"" + name + "\" is already in use.";
			errorLabel.gameObject.SetActive(true);
			return;
		}

		// Unity's Destroy takes effect at the end of the frame, so submodelToggle is still
		// readable when onSubmit's argument is built below.
		Destroy(gameObject);
		if (onSubmit != null)
			onSubmit(name, submodelToggle.value ? PaletteTypeT.Submodel : PaletteTypeT.Part);
	}
}
