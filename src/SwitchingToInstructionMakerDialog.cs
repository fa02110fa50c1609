/*
 * A dialog that asks whether to switch to instruction-maker mode. Instantiate clones a resource
 * prefab under the overlay panel and stores it in Current, returning null instead if Current is
 * already set. Start wires the buttons and keyboard shortcuts, adds the tag filter and shows the
 * overlay shadow, and OnDestroy undoes all three. Okay asks the menu handler to switch modes and
 * then destroys the dialog; Cancel only destroys it.
 */
using UnityEngine;

public class SwitchingToInstructionMakerDialog : MonoBehaviour
{
	/// <summary>
	/// Set by Instantiate. While it is non-null, later Instantiate calls return null and create no
	/// second dialog.
	/// </summary>
	private static SwitchingToInstructionMakerDialog Current;

	public UIButton m_Button_Okay;
	public UIButton m_Button_Cancel;
	public SBButton m_Button_DontShowAgain;
	public SBButton m_Button_Close;
	
	public static SwitchingToInstructionMakerDialog Instantiate()
	{
		if (Current != null) {
			return null;
		}

		GameObject a_Object = (GameObject)Instantiate (Resources.Load("SwitchingInstructionModeDialog"));
		a_Object.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
		a_Object.transform.localScale = Vector3.one;
		a_Object.transform.localPosition = Vector3.zero;
		
		UIDragObject a_DragObject = a_Object.transform.GetComponent<UIDragObject>();
		a_DragObject.restrictWithinPanel = true;
		a_DragObject.contentRect = a_Object.GetComponent<UIWidget>();
		// Dragging is kept inside the first UIRoot's panel, measured by the dialog's own widget
		// bounds.
		a_DragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

		Current = a_Object.GetComponent<SwitchingToInstructionMakerDialog>();
		return Current;
	}
	
	private void Start ()
	{
		// Adds the PopUpMessage tag to the camera's notify filter. OnDestroy removes it, so this
		// add and that remove must stay paired.
		UICamera.filterEventNotifyByTag.Add("PopUpMessage");
		
		EventDelegate.Add (m_Button_Close.onClick, HandleCancel);
		EventDelegate.Add (m_Button_Okay.onClick, HandleOkay);
		EventDelegate.Add (m_Button_Cancel.onClick, HandleCancel);
		EventDelegate.Add (m_Button_DontShowAgain.onClick, HandleClickDontShowAgain);

		// The checkbox starts from the saved preference rather than from the prefab's state.
		m_Button_DontShowAgain.IsChecked = Preferences.Instance.BelleMexConfig.DontShowSwitchingToInstructionModeDialog2;
		
		PanelForOverlay.ShowShadow ();
		KeyboardShortCutManager.onKey += HandleOnKey;
	}

	private void HandleOnKey(KeyCode keyCode)
	{
		// Shortcuts act only on unmodified keys, so for example Ctrl+C or Shift+Y are ignored
		// here.
		if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsAlt) {
			return;
		}

		switch (keyCode) {
		case KeyCode.Return:
		case KeyCode.Y:
			HandleOkay();
			break;

		case KeyCode.Escape:
		case KeyCode.C:
		case KeyCode.N:
			HandleCancel();
			break;
		}
	}

	private void OnDestroy()
	{
		UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
		PanelForOverlay.HideShadow ();

		KeyboardShortCutManager.onKey -= HandleOnKey;
	}

	private void HandleOkay()
	{
		// Unsubscribes at once because Destroy takes effect only at the end of the frame.
		// OnDestroy removes the handler again, which does nothing once it is gone.
		KeyboardShortCutManager.onKey -= HandleOnKey;
		MenuHandler.Current.HandleInstMaker2 ();
        GameObject.Destroy(gameObject);
	}
	
	private void HandleCancel()
	{
		KeyboardShortCutManager.onKey -= HandleOnKey;
		GameObject.Destroy (gameObject);
	}

	private void HandleClickDontShowAgain()
	{
		// Flips the stored flag, then copies it to the checkbox so the two stay in agreement.
		Preferences.Instance.BelleMexConfig.DontShowSwitchingToInstructionModeDialog2 = !Preferences.Instance.BelleMexConfig.DontShowSwitchingToInstructionModeDialog2;
		m_Button_DontShowAgain.IsChecked = Preferences.Instance.BelleMexConfig.DontShowSwitchingToInstructionModeDialog2;
	}
}
