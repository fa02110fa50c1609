/*
 * Open button. Releasing on it shows its popup list. The picked item is either sent to MenuHandler
 * as a menu command or opened as a model path. The popup list resets the button's look from
 * outside through the public SetState when it goes away.
 */
using UnityEngine;


public class ToolBar_Open : MonoBehaviour {
	private SBButtonColor buttonColor;
	private SBButton button;
	private SBPopupListRoot popUpListRoot;
	private bool isPressed = false;

	public ToolBar_Open ()
	{}

	public void SetState (SBButtonColor.State state, bool immediate)
	{
		button.SetState (state, immediate);
		buttonColor.SetState (state, immediate);

		if (state == SBButtonColor.State.Pressed) {
			isPressed = true;
		} else {
			isPressed = false;
		}
	}


	private void OnHover(bool isOver)
	{
		// While the button is pressed, hover leaves its look alone until some other state is set.
		if (!isPressed) {
			SetState ((isOver == true) ? SBButtonColor.State.Highlight : SBButtonColor.State.Normal,
				false);
		}
	}
	private void OnPress(bool isPressed)
	{
		if (isPressed) {
			SetState (SBButtonColor.State.Pressed, false);
		} else if(UICamera.currentTouch.current == this.gameObject) {
			if (UICamera.currentScheme == UICamera.ControlScheme.Controller) {
				popUpListRoot.Show ();
			} else if ((UICamera.currentScheme == UICamera.ControlScheme.Mouse) 
				&& (UICamera.hoveredObject == this.gameObject)) {

				popUpListRoot.Show ();
			} else if(isPressed == false) {
				SetState (SBButtonColor.State.Normal, false);
			}
		} else if(isPressed == false) {
			SetState (SBButtonColor.State.Normal, false);		
		}
	}

	private void OnSelectMenuItem (SBMenuItem menuItem)
	{
		// The three fixed labels are passed to MenuHandler by their text. Any other item is a
		// recent-file entry whose mValue holds the full path.
		if (menuItem.OriginalText.Equals("Open File...")) {
			MenuHandler.Current.handleMenuSelection (menuItem.OriginalText, null, true);
		} else if (menuItem.OriginalText.Equals ("Import Model...")) {
			MenuHandler.Current.handleMenuSelection (menuItem.OriginalText, null, true);
		} else if (menuItem.OriginalText.Equals ("Import Official LEGO Set...")) {
			MenuHandler.Current.handleMenuSelection (menuItem.OriginalText, null, true);
		} else {
			BelleMexWrapper.Instance.openModelByPath (menuItem.mValue, false);
		}
	}

	private void OnTooltip (bool isShow)
	{
		if (isShow) {
			UITooltip.Show ("Open a file or import a model into the current file");
		}
	}

	private void getComponents ()
	{
		button = gameObject.GetComponent<SBButton> ();
		// Takes the second SBButtonColor on this object, so at least two must exist.
		buttonColor = gameObject.GetComponents<SBButtonColor> ()[1];
		popUpListRoot = gameObject.GetComponent<SBPopupListRoot> ();
	}

	// Use this for initialization
	void Start () {
		getComponents ();
		// Subscribes only after getComponents, which is what fills popUpListRoot.
		popUpListRoot.onSelectMenuItem += OnSelectMenuItem;
	}
}
