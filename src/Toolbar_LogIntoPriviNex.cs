using UnityEngine;

/// <summary>
/// The toolbar's account item: signed out, a button that shows the sign-in panel (user id and
/// password, handed to PriviNexManager); signed in, the user's name with a menu to sign out.
/// </summary>
public class Toolbar_LogIntoPriviNex : MonoBehaviour
{
	public delegate void VoidDelegate();
	/// <summary>
	/// Called when the sign-in panel is shown.
	/// </summary>
	public VoidDelegate OnShow;

	public static Toolbar_LogIntoPriviNex Current = null;

	public UIButton LogInToPriviNex;
	public SBPopupListRoot UserNameDropDown;
	public UILabel userNameLabel;
	public GameObject loginPanel;
	public UIInput userIdInput;
	public UIInput passwordInput;
	public UILabel errorLabel;
	public UIButton signInButton;
	public UIButton cancelButton;

	void Awake()
	{
		Current = this;
	}

	void Start()
	{
		EventDelegate.Add(LogInToPriviNex.onClick, ShowLoginPanel);
		EventDelegate.Add(signInButton.onClick, OnClickSignIn);
		EventDelegate.Add(passwordInput.onSubmit, OnClickSignIn);
		EventDelegate.Add(cancelButton.onClick, () => loginPanel.SetActive(false));
		UserNameDropDown.subItems.Add("Sign Out");
		UserNameDropDown.onSelectMenuItem += item => PriviNexManager.Instance.logOut();
		PriviNexManager.Instance.onLogInStateChanged += updateState;
		updateState();
	}

	void OnDestroy()
	{
		PriviNexManager.Instance.onLogInStateChanged -= updateState;
		if (Current == this)
			Current = null;
	}

	public void ShowLoginPanel()
	{
		userIdInput.value = string.Empty;
		passwordInput.value = string.Empty;
		errorLabel.gameObject.SetActive(false);
		loginPanel.SetActive(true);
		userIdInput.isSelected = true;
		if (OnShow != null)
			OnShow();
	}

	void OnClickSignIn()
	{
		if (PriviNexManager.Instance.logIn(userIdInput.value.Trim(), passwordInput.value))
		{
			loginPanel.SetActive(false);
			return;
		}
		errorLabel.text = "The user id or password is wrong, or the service can't be reached.";
		errorLabel.gameObject.SetActive(true);
	}

	void updateState()
	{
		bool isLoggedIn = PriviNexManager.Instance.IsLoggedIn;
		LogInToPriviNex.gameObject.SetActive(!isLoggedIn);
		UserNameDropDown.gameObject.SetActive(isLoggedIn);
		userNameLabel.text = PriviNexManager.Instance.UserName;
		loginPanel.SetActive(false);
	}
}
