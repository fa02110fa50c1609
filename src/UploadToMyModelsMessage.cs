/*
 * Shows one message after a successful upload, with a control that opens a web page and a close
 * control. Instantiate reuses the live message or loads the prefab onto the overlay panel and
 * makes it draggable. The ModelName setter can run before Start, so it fetches the label itself,
 * writes the text and resizes the window to fit. Start wires the controls, adds the PopUpDialog
 * event filter and shows the overlay shadow, and OnDestroy reverses both and clears current.
 */
using UnityEngine;

public class UploadToMyModelsMessage : MonoBehaviour
{
	/// <summary>
	/// Only one message exists at a time; a later Instantiate call returns this one.
	/// </summary>
	public static UploadToMyModelsMessage current = null;
	
	public VoidDelegate onGoView;
	
	
	private UILabel label;
    private UIButton goViewButton;
    private UIButton dismissButton;

    public delegate void VoidDelegate();

    public static UploadToMyModelsMessage Instantiate()
    {
        if (current != null)
        {
            return current;
        }

        GameObject obj = Instantiate(Resources.Load("UI Elements/UploadToMyBaseplateMessage")) as GameObject;
        UploadToMyModelsMessage dlg = obj.GetComponent<UploadToMyModelsMessage>();

        // overlay theme.
        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
        {
            obj.transform.SetParent(panelForOverlay.transform);
        }
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;

        // dialog.
        UIDragObject dragObj = obj.GetComponent<UIDragObject>();
        dragObj.restrictWithinPanel = true;
        dragObj.contentRect = obj.GetComponent<UIWidget>();
        dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        current = dlg;

        return dlg;
    }

    public string ModelName {
        set {
            // The setter is usually called right after Instantiate, before Start has cached the
            // label, so it fetches it here.
            if( label == null ) {
                getComponents();
            }
            label.text = "\"" + value + "\" was successfully uploaded to My Studio.";
            adjustHeight();
        }
    }

    void adjustHeight()
    {
        UILabel msgUILabel = transform.Find("Panel").Find("Msg").GetComponent<UILabel>();
        // Allows about 45 characters per line: a 100-character text gives ceil(2.22) = 3 lines.
        msgUILabel.maxLineCount = (int)Mathf.Ceil(msgUILabel.text.Length / 45f);
        // For 3 lines the bottom anchor sits at -60 - 42 = -102.
        msgUILabel.bottomAnchor.absolute = -60 - msgUILabel.maxLineCount *14;

        // For 3 lines the window height is 120 + 42 = 162.
        gameObject.GetComponent<UIWidget>().height = 120 + msgUILabel.maxLineCount * 14;
        // SendMessage calls UpdateAnchors on this object's components so that the anchors follow
        // the new height.
        SendMessage("UpdateAnchors");
    }

    void OnGoView()
    {
        string url = "https://www.modelsite.example/v2/build/baseplate.page";
        // Application.OpenURL hands the address to the system's browser; the message then closes
        // itself.
        Application.OpenURL(url);
        Destroy(gameObject);
    }

    void OnDismiss()
    {
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        current = null;

        PanelForOverlay.HideShadow();
    }

    void getComponents()
    {
        Transform panelTran = transform.Find("Panel");
        label = panelTran.Find("Msg").GetComponent<UILabel>();
        goViewButton = panelTran.Find("Okay").GetComponent<UIButton>();
    }

    void initEventHandler()
    {
        EventDelegate.Add(goViewButton.onClick, OnGoView);

        // The title's Close control only dismisses the message and opens no page.
        this.transform.Find("Panel").Find("Title").Find("Close").GetComponent <UIEventListener>().onClick += delegate(GameObject obj)
        {
            OnDismiss();
        };
    }

    void Start()
    {
        getComponents();
        initEventHandler();
        
        // stop mouse event from Game.
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        PanelForOverlay.ShowShadow();
    }
}
