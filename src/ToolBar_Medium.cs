/*
 * Medium grid button. A click selects either Medium or Medium_Plate, depending on whether the
 * plate label is shown. The button mirrors the current grid type by subscribing to grid type
 * changes. Start subscribes and then syncs once, so the button is correct before any change
 * arrives.
 */
using UnityEngine;


public class ToolBar_Medium : MonoBehaviour {
	private SBButtonColor buttonColor;
	private SBButton button;
	private BoxCollider boxCollider;
	/// <summary>
	/// This label is shown while Medium_Plate is active. Its visibility decides which of the two
	/// medium grids a click selects.
	/// </summary>
	public GameObject m_plateLabelGo;

	private bool isPressed = false;

	public ToolBar_Medium ()
	{}

	private void SetState(SBButtonColor.State state, bool immediate)
	{
		if (state == SBButtonColor.State.Disabled) {
			boxCollider.enabled = false;
		} else {
			boxCollider.enabled = true;
		}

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
		if (!isPressed) {
			SetState ((isOver == true) ? SBButtonColor.State.Highlight : SBButtonColor.State.Normal,
				false);
		}
	}
	private void OnPress(bool isPressed)
	{
		// A press shows the pressed look at once; the click itself only happens on release.
		if (isPressed) {
			SetState (SBButtonColor.State.Pressed, false);
		} else if(UICamera.currentTouch.current == this.gameObject) {
			if (UICamera.currentScheme == UICamera.ControlScheme.Controller) {
				OnClickItem();
			} else if ((UICamera.currentScheme == UICamera.ControlScheme.Mouse) 
				&& (UICamera.hoveredObject == this.gameObject)) {
				OnClickItem();
			} else if(isPressed == false) {
				SetState (SBButtonColor.State.Normal, false);
			}
		} else if(isPressed == false) {
			SetState (SBButtonColor.State.Normal, false);		
		}
	}

	private void getComponents ()
	{
		button = gameObject.GetComponent<SBButton> ();
		// Takes the second SBButtonColor on this object, so at least two must be attached.
		buttonColor = gameObject.GetComponents<SBButtonColor> ()[1];
		boxCollider = gameObject.GetComponent<BoxCollider> ();
	}

	private void OnClickItem ()
	{
		if (m_plateLabelGo.activeSelf) {
			Preferences.Instance.BelleMexConfig.GridType = GridType.Medium_Plate;
		} else {
			Preferences.Instance.BelleMexConfig.GridType = GridType.Medium;
		}
	}

	private void handleEvent ()
	{
		// Medium and Medium_Plate both leave the button pressed, which also stops hover from
		// overriding its look. Any other grid type returns the button to Normal and leaves the
		// label as it was.
		if (Preferences.Instance.BelleMexConfig.GridType == GridType.Medium) {
			SetState (SBButtonColor.State.Pressed, false);
			m_plateLabelGo.SetActive (false);
		} else if (Preferences.Instance.BelleMexConfig.GridType == GridType.Medium_Plate) {
			SetState (SBButtonColor.State.Pressed, false);
			m_plateLabelGo.SetActive (true);
		} else {
			SetState (SBButtonColor.State.Normal, false);
		}
	}

	void initEventHandler ()
	{
		Preferences.Instance.BelleMexConfig.onChangedGridType += handleEvent;
	}

	// Use this for initialization
	void Start () {
		getComponents ();
		initEventHandler ();
		handleEvent ();
	}

	void OnDestroy ()
	{
		Preferences.Instance.BelleMexConfig.onChangedGridType -= handleEvent;
	}

	void OnTooltip (bool isShow)
	{
		if (isShow) {
			UITooltip.Show ("Medium grid");
		}
	}
}
