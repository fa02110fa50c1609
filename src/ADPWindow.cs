using UnityEngine;

/// <summary>
/// Introduces a new build for the contest. Start hands on to the menu's ADP command; the check box
/// keeps the window from showing again.
/// </summary>
public class ADPWindow : MonoBehaviour
{
	public UIToggle dontShowAgainToggle;
	public UIButton startButton;
	public UIButton cancelButton;

	public static ADPWindow Instantiate()
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/ADPWindow");

		ADPWindow window = go.GetComponent<ADPWindow>();
		window.dontShowAgainToggle.value = Preferences.Instance.ContestConfig.DontShowADPDialog;
		EventDelegate.Add(window.startButton.onClick, window.OnClickStart);
		EventDelegate.Add(window.cancelButton.onClick, () => Destroy(window.gameObject));
		return window;
	}

	void OnClickStart()
	{
		Preferences.Instance.ContestConfig.DontShowADPDialog = dontShowAgainToggle.value;
		Destroy(gameObject);
		MenuHandler.Current.handleADP();
	}
}
