/*
 * Shows a survey invitation dialog with Yes, No and Close, loaded from a resource and placed under
 * one of two overlay panels. Yes and No report true or false through onSubmit, while Close, Escape
 * or C call onCancel; each path destroys the window. Start adds a tag filter, shows the shadow and
 * subscribes to whichever keyboard manager exists, and OnDestroy undoes all of these.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPSSurveyInvitationWindow : MonoBehaviour
{
	public delegate void BoolDelegate(bool value);
	public delegate void VoidDelegate();

	public BoolDelegate onSubmit = null;
	public NPSSurveyInvitationWindow.VoidDelegate onCancel = null;

	public static NPSSurveyInvitationWindow Instantiate(int overlayIndex = 0)
	{
		GameObject newObj = Instantiate(Resources.Load("Dialogs/NPSInvitationWindow")) as GameObject;
		NPSSurveyInvitationWindow NPSSurveyInvitationWindow_window = newObj.GetComponent<NPSSurveyInvitationWindow>();
		GameObject overlayObj = null;

		// Index 0 selects PanelForOverlay, and any other value selects PanelForOverlayDepth1.
		if(overlayIndex == 0)
			overlayObj = GameObject.Find("PanelForOverlay");
		else
			overlayObj = GameObject.Find("PanelForOverlayDepth1");

		if(overlayObj != null)
		{
			newObj.transform.parent = overlayObj.transform;
		}

		newObj.transform.localScale = Vector3.one;
		newObj.transform.localPosition = Vector3.zero;

		UIDragObject dragObject = newObj.GetComponent<UIDragObject>();

		dragObject.restrictWithinPanel = true;
		dragObject.contentRect = newObj.GetComponent<UIWidget>();
		dragObject.panelRegion = UIRoot.list [0].GetComponent<UIPanel>();

		// Draws two depth levels above the overlay panel; this line needs the overlay object to
		// have been found.
		newObj.transform.Find("Panel").GetComponent<UIPanel>().depth = overlayObj.GetComponent<UIPanel>().depth + 2;

		return NPSSurveyInvitationWindow_window;
	}

	private void OnClickOkay()
	{
		if (onSubmit != null)	
			onSubmit(true);

		Destroy(gameObject);
	}

	private void OnClickNo()
	{
		if (onSubmit != null)	
			onSubmit(false);
		
		Destroy(gameObject);
	}

	private void OnClickCancel()
	{
		if (onCancel != null)	
			onCancel();

		Destroy(gameObject);
	}

	private void OnDestroy()
	{
		UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
		PanelForOverlay.HideShadow();

		// Unsubscribes from both managers because Start subscribed to only one, and removing a
		// handler that was never added has no effect.
		KeyboardShortCutManager.onKey -= HandleOnKey;
		Ins_KeyboardShortCutManager.onKey -= HandleOnKey;
	}

	private void Start()
	{
		UICamera.filterEventNotifyByTag.Add("PopUpMessage");

		UIButton yesBtn = transform.Find("Panel").Find("Yes").GetComponent<UIButton>();
		UIButton noBtn = transform.Find("Panel").Find("No").GetComponent<UIButton>();
		
		EventDelegate.Add(yesBtn.onClick, OnClickOkay);
		EventDelegate.Add(noBtn.onClick, OnClickNo);

		transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate(GameObject obj){
			OnClickCancel();
		};

		PanelForOverlay.ShowShadow();

		// When both managers exist, only KeyboardShortCutManager is used.
		if(KeyboardShortCutManager.current != null)
		{
			KeyboardShortCutManager.onKey += HandleOnKey;
		}
		else if(Ins_KeyboardShortCutManager.current != null)
		{
			Ins_KeyboardShortCutManager.onKey += HandleOnKey;
		}
	}

	void HandleOnKey ( KeyCode keyCode)
	{
		// Key presses with any modifier are ignored, using KeyboardShortCutManager's flags
		// whichever manager sent the key.
		if(KeyboardShortCutManager.IsShift ||
			KeyboardShortCutManager.IsCommand ||
			KeyboardShortCutManager.IsCtrl ||
			KeyboardShortCutManager.IsAlt)
			return;

		// Y answers yes and N answers no, while Escape or C cancel; all other keys are ignored.
		switch (keyCode) {
		case KeyCode.Y:
			OnClickOkay();
			break;
		case KeyCode.N:
			OnClickNo();
			break;
		
		case KeyCode.Escape:
		case KeyCode.C:
			OnClickCancel();
			break;

		}
	}
}
