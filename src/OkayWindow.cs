/*
 * Shows a popup message window from a prefab, fills its title, message and button label, and
 * reports the outcome through onSubmit. Instantiate loads and places the window. The Text and
 * ButtonText setters resize the message area and the button, then refresh the anchors. Start
 * registers the "PopUpMessage" event filter, wires the okay and close buttons, and shows the
 * overlay shadow. OnDestroy removes that filter and hides the shadow again.
 */
using UnityEngine;

public class OkayWindow : MonoBehaviour
{
    public delegate void BoolDelegate(bool result);
    public BoolDelegate onSubmit;

	private int SpaceY;

	public static OkayWindow Instantiate(string msg = "", string title = "", bool center = false, string buttonText = null, int spaceY = 0)
	{
		GameObject obj = Instantiate(Resources.Load("UI Elements/OkayWindow")) as GameObject;
		OkayWindow window = obj.GetComponent<OkayWindow>();

		// SpaceY is set before Text because the Text setter's height calculation reads it.
		window.SpaceY = spaceY;

		if (!string.IsNullOrEmpty(msg))
		{
			window.Text = msg;
		}

		if (!string.IsNullOrEmpty(title))
		{
			window.Title = title;
		}

		if (!string.IsNullOrEmpty(buttonText))
		{
			window.ButtonText = buttonText;
		}

		GameObject panelforoverlay = GameObject.Find("PanelForOverlay");
		if (panelforoverlay != null)
		{
			// Without an overlay panel the window keeps no parent, but it is still scaled and
			// centred locally.
			obj.transform.SetParent(panelforoverlay.transform);
		}
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;

		UIDragObject uidrag = obj.GetComponent<UIDragObject>();
		uidrag.restrictWithinPanel = true;
		uidrag.contentRect = obj.GetComponent<UIWidget>();
		uidrag.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

		if (center)
		{
			obj.transform.Find("Panel").Find("Msg").GetComponent<UILabel>().alignment = NGUIText.Alignment.Center;
		}

		return window;
	}

	public string Title
	{
		set
		{
			transform.Find("Panel").Find("Title").Find("Label").GetComponent<UILabel>().text = value;
		}
	}

	public string Text
	{
		set 
		{ 
			transform.Find("Panel").Find("Msg").GetComponent<UILabel>().text = value;
			adjustHeight();
		}
	}

	public string ButtonText
	{
		set
		{
            transform.Find("Panel").Find("Okay").Find("Label").GetComponent<UILabel>().text = value;
			adjustButtonWidth(value);
		}
	}

	private void adjustButtonWidth(string text)
	{
        UIWidget panel = transform.Find("Panel").Find("Okay").GetComponent<UIWidget>();
        // The button's left anchor moves outward by 7 per character plus 6, so a 10-character
        // label gives -48 - 76 = -124.
        panel.leftAnchor.absolute = -48 - (text.Length * 7 + 6);
		SendMessage("UpdateAnchors");
	}

	private void adjustHeight()
	{
		UILabel label = transform.Find("Panel").Find("Msg").GetComponent<UILabel>();

		int lineCount = 0;

		string[] lines = label.text.Split('\n');
		foreach (string line in lines)
		{
			// Each line counts as ceil(length / 45) rows, so a 100-character line counts as 3 rows
			// and an empty line as 0.
			lineCount += (int)Mathf.Ceil(line.Length / (float)45);
		}

		// At least one row is kept even when every line is empty.
		label.maxLineCount = Mathf.Max(1, lineCount);

		// Each row adds 14 plus SpaceY, so with 2 rows and SpaceY 0 the bottom anchor is -88 and
		// the window height is 148.
		label.bottomAnchor.absolute = -60 - label.maxLineCount * (14 + SpaceY);
		label.spacingY = SpaceY;
		GetComponent<UIWidget>().height = 120 + label.maxLineCount * (14 + SpaceY);

		SendMessage("UpdateAnchors");


	}

	private void OnClickOkay(bool isCancel = false)
	{
		if (onSubmit != null)
		{
			// onSubmit receives true for the okay button and false for the close button, and the
			// window destroys itself in both cases.
			onSubmit(!isCancel);
		}

		Destroy(gameObject);
	}

	private void OnDestroy()
	{
		UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
		PanelForOverlay.HideShadow();
	}

	private void Start ()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");

        transform.Find("Panel").Find("Okay").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
        {
            OnClickOkay();
        }));

        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate(GameObject obj)
        {
            OnClickOkay(true);
        };

        PanelForOverlay.ShowShadow();
    }
	
}
