using UnityEngine;

/// <summary>
/// Asks for a line of text (a name, a description). OK hands the text to onSubmit and closes,
/// unless textChecker refuses it or it is empty: then the error line says why and the window stays.
/// </summary>
public class TextInputWindow : MonoBehaviour
{
	public delegate void StringDelegate(string text);
	public delegate bool StringCheckDelegate(string text);

	public StringDelegate onSubmit;
	public StringCheckDelegate textChecker;
	/// <summary>
	/// The error line when textChecker refuses a text; {0} is the text.
	/// </summary>
	public string textCheckerFailureMessageFormat = "\"{0}\" can't be used.";

	public UILabel titleLabel;
	public UILabel messageLabel;
	public UIInput input;
	public UILabel errorLabel;
	public UIButton okButton;
	public UIButton cancelButton;

	public static TextInputWindow Instantiate(string message = "", string title = "", string defaultText = "", int overlayIndex = 0)
	{
		GameObject go = Instantiate(Resources.Load("UI Elements/TextInputWindow")) as GameObject;
		GameObject parentObj = GameObject.Find(overlayIndex == 0 ? "PanelForOverlay" : "PanelForOverlayDepth1");
		if (parentObj != null)
			go.transform.SetParent(parentObj.transform);
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;

		TextInputWindow window = go.GetComponent<TextInputWindow>();
		window.Message = message;
		window.Title = title;
		window.DefaultText = defaultText;
		window.errorLabel.gameObject.SetActive(false);
		EventDelegate.Add(window.okButton.onClick, window.OnClickOK);
		EventDelegate.Add(window.cancelButton.onClick, window.OnClickCancel);
		EventDelegate.Add(window.input.onSubmit, window.OnClickOK);
		window.input.isSelected = true;
		return window;
	}

	public string Title
	{
		set { titleLabel.text = value; }
	}

	public string Message
	{
		set { messageLabel.text = value; }
	}

	public string DefaultText
	{
		set { input.value = value; }
	}

	void OnClickOK()
	{
		string text = input.value.Trim();
		if (text.Length == 0)
		{
			showError("Please enter a name.");
			return;
		}
		if (textChecker != null && !textChecker(text))
		{
			showError(string.Format(textCheckerFailureMessageFormat, text));
			return;
		}

		Destroy(gameObject);
		if (onSubmit != null)
			onSubmit(text);
	}

	void showError(string text)
	{
		errorLabel.text = text;
		errorLabel.gameObject.SetActive(true);
		input.isSelected = true;
	}

	void OnClickCancel()
	{
		Destroy(gameObject);
	}
}
