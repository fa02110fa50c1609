/*
 * Toolbar drop-down for picking the grid type. Pressing and then releasing on it opens its
 * attached popup list. The text of the chosen item is mapped to a GridType in the shared
 * preferences. Start must fetch the sibling components before it subscribes, because both handlers
 * read them.
 */
using UnityEngine;
using System.Collections.Generic;


public class ToolBar_GridMedium_DropDownButton : MonoBehaviour {
	private SBButton button;
	private SBPopupListRoot popUpListRoot;
	/// <summary>
	/// SetState sets this flag. While it is true, hover events are ignored, so the pressed look
	/// stays.
	/// </summary>
	private bool isPressed = false;


	public ToolBar_GridMedium_DropDownButton ()
	{}


	public void SetState (SBButtonColor.State state, bool immediate)
	{
		button.SetState (state, immediate);

		if (state == SBButtonColor.State.Pressed) {
			isPressed = true;
		} else {
			isPressed = false;
		}
	}


	private void OnHover(bool isOver)
	{
		if (!isPressed) {
			SetState ((isOver == true) ? SBButtonColor.State.Highlight : SBButtonColor.State.Normal,
				false);
		}
	}
	private void OnPress(bool isPressed)
	{
		// A release opens the list only if the touch ended on this object. With a mouse, the
		// object must also still be hovered.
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

	private void onSelectMenuItem(List<SBMenuItem> menuItemList)
	{
		// Only the first item of the selection history is read. A text that matches none of the
		// four names leaves GridType unchanged.
		if (menuItemList.Count == 0) {
			return;
		}

		string menuText = menuItemList[0].OriginalText;

		if (menuText.Equals("Grid_Coarse")) {
			Preferences.Instance.BelleMexConfig.GridType = GridType.Coarse;
		} else if (menuText.Equals ("Grid_Medium")) {
			Preferences.Instance.BelleMexConfig.GridType = GridType.Medium;
		} else if (menuText.Equals ("Grid_Medium_Plate")) {
			Preferences.Instance.BelleMexConfig.GridType = GridType.Medium_Plate;
		} else if (menuText.Equals ("Grid_Fine")) {
			Preferences.Instance.BelleMexConfig.GridType = GridType.Fine;
		}
	}

	void initEventHandler ()
	{
		popUpListRoot.onSelectMenuItemWithHistory += onSelectMenuItem;
	}

	private void getComponents ()
	{
		button = gameObject.GetComponent<SBButton> ();
		popUpListRoot = gameObject.GetComponent<SBPopupListRoot> ();
	}

	// Use this for initialization
	void Start () {
		getComponents ();
		initEventHandler ();
	}
}
