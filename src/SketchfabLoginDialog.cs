/*
 * Builds the modal login dialog for Sketchfab and reports the outcome through two caller-set
 * delegates. The static current field allows one instance: Instantiate reuses it or loads and
 * places the prefab, and OnDestroy clears it along with the popup filter and overlay shadow that
 * Start added. Start must fetch the child widgets before wiring the login button, Enter in the
 * password field, the keep-logged-in checkbox and the close button. A successful login calls
 * onSuccessLogIn and destroys the dialog; closing calls onCancel first.
 */
using System.Net;
using UnityEngine;

public class SketchfabLoginDialog : MonoBehaviour
{
    public static SketchfabLoginDialog current = null;

    public delegate void VoidDelegate();

    /// <summary>
    /// Set by the caller after Instantiate. Both are optional and are invoked just before the
    /// dialog destroys itself.
    /// </summary>
    public VoidDelegate onCancel;
    public VoidDelegate onSuccessLogIn;

    private UIInput usernameTextInput;
    private UIInput passworldTextInput;
    private UIButton logInButton;
    private SBButton keepMeLoggedInCheckBox;
    private UILabel errorMsgText;
    private UISprite errorSprite;

    /// <summary>
    /// Instantiate login dialog. If instance already exist, return it.
    /// </summary>
    /// <returns></returns>
    public static SketchfabLoginDialog Instantiate()
    {
        if (current != null)
        {
            return current;
        }

        GameObject dialog = Instantiate(Resources.Load("UI Elements/Sketchfab/SketchfabLogInDialog")) as GameObject;
        SketchfabLoginDialog dialogScript = dialog.GetComponent<SketchfabLoginDialog>();

        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
        {
            dialog.transform.SetParent(panelForOverlay.transform);
        }
        dialog.transform.localScale = Vector3.one;
        dialog.transform.localPosition = Vector3.zero;

        UIDragObject dragObj = dialog.GetComponent<UIDragObject>();
        dragObj.restrictWithinPanel = true;
        dragObj.contentRect = dialog.GetComponent<UIWidget>();
        dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        current = dialogScript;

        return dialogScript;
    }

    /// <summary>
    /// Runs for both the login button and submit in the password field. Earlier error text is
    /// hidden first, so a new attempt starts with no error shown.
    /// </summary>
    void OnLogin()
    {
        errorMsgText.enabled = false;
        errorSprite.enabled = false;

        // Valite user name/password
        if (usernameTextInput.value.Length == 0 || passworldTextInput.value.Length == 0)
        {
            errorMsgText.text = "      Please enter your username and password.";
            errorMsgText.enabled = true;
            errorSprite.enabled = true;
            return;
        }

        HttpStatusCode errorStatus;
        bool shouldKeepLoggedIn = Preferences.Instance.SketchfabPref.IsKeepLoggedIn;
        // The login call returns its result directly, with an HTTP status through the out
        // parameter, and the keep-logged-in preference saved by the checkbox is passed along.
        if (SketchfabManager.Instance.Login(usernameTextInput.value, passworldTextInput.value, shouldKeepLoggedIn, out errorStatus))
        {
            if (onSuccessLogIn != null)
            {
                onSuccessLogIn();
            }
            Destroy(gameObject);
        }
        else
        {
            // A 401 status gets a credentials message; any other failure shows its numeric status
            // code, such as 500, and the dialog stays open for another try.
            if (errorStatus == HttpStatusCode.Unauthorized)
            {
                errorMsgText.text = "      Failed to log in. Please check your username and password.";
            }
            else
            {
                errorMsgText.text = "      Login failed. Please try again. (status code: " + (int)errorStatus + ")";
            }
            
            errorMsgText.enabled = true;
            errorSprite.enabled = true;
        }
    }

    void OnCancel()
    {
        if (onCancel != null)
        {
            onCancel();
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Toggles the checkbox and writes the choice to the preferences at once, so it applies to the
    /// next login even if this one fails.
    /// </summary>
    private void OnClickRememberUsernameCheckBox()
    {
        if (keepMeLoggedInCheckBox.state == SBButtonColor.State.Normal)
        {
            keepMeLoggedInCheckBox.SetState(SBButtonColor.State.Pressed, false);
            Preferences.Instance.SketchfabPref.IsKeepLoggedIn = true;
        }
        else
        {
            keepMeLoggedInCheckBox.SetState(SBButtonColor.State.Normal, false);
            Preferences.Instance.SketchfabPref.IsKeepLoggedIn = false;
        }
    }

	void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");

        current = null;

        PanelForOverlay.HideShadow();
    }

    private void getComponents()
    {
        usernameTextInput = transform.Find("UsernameInputField").GetComponent<UIInput>();
        passworldTextInput = transform.Find("PasswordInputField").GetComponent<UIInput>();
        logInButton = transform.Find("Login").GetComponent<UIButton>();
        keepMeLoggedInCheckBox = transform.Find("KeepMeLoggedInCheckBox").GetComponent<SBButton>();
        errorMsgText = transform.Find("ErrorMsg").GetComponent<UILabel>();
        // The error icon is the first UISprite found under the error label, and it is shown and
        // hidden together with the label.
        errorSprite = errorMsgText.transform.GetComponentInChildren<UISprite>();
    }

    private void initEventHandler()
    {
        EventDelegate.Add(logInButton.onClick, OnLogin);
        EventDelegate.Add(passworldTextInput.onSubmit, OnLogin);
        EventDelegate.Add(keepMeLoggedInCheckBox.onClick, OnClickRememberUsernameCheckBox);

        transform.Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (UIEventListener.VoidDelegate)((obj) =>
            {
                OnCancel();
            });
    }

    private void init()
    {
        // Only the pressed state is set from the preference; otherwise the checkbox keeps whatever
        // state the prefab gives it.
        if (Preferences.Instance.SketchfabPref.IsKeepLoggedIn)
        {
            keepMeLoggedInCheckBox.SetState(SBButtonColor.State.Pressed, false);
        }

        usernameTextInput.isSelected = true;
        errorMsgText.enabled = false;
        errorSprite.enabled = false;
    }

    // Use this for initialization
    void Start()
    {
        getComponents();
        initEventHandler();

        UICamera.filterEventNotifyByTag.Add("PopUpDialog");

        init();

        PanelForOverlay.ShowShadow();
    }
}
