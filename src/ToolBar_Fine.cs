/*
 * Toolbar button for the fine grid, built the same way as the coarse one. A click sets GridType to
 * Fine. The grid-type change handler shows it pressed only while Fine is active and Normal
 * otherwise, so selecting another grid clears it. Start fetches components, subscribes and syncs
 * the look once.
 */
using UnityEngine;

public class ToolBar_Fine : MonoBehaviour {
	SBButtonColor buttonColor;
	SBButton button;
	BoxCollider boxCollider;
	
	bool isPressed = false;
	
	/// <summary>
	/// Disabled turns off the collider; every state is passed to both the SBButton and the second
	/// SBButtonColor.
	/// </summary>
	void SetState(SBButtonColor.State state, bool immediate) {
		if( state == SBButtonColor.State.Disabled ) {
			boxCollider.enabled = false;
		}
		else {
			boxCollider.enabled = true;
		}
		button.SetState(state, immediate);
		buttonColor.SetState(state, immediate);
		if( state == SBButtonColor.State.Pressed ) {
			isPressed = true;
		}
		else {
			isPressed = false;
		}
		
	}
	
	void OnHover(bool isOver) {
		if( !isPressed ) SetState( isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false );
	}
	
	void OnPress(bool isPressed) {
		if( isPressed ) {
			SetState( SBButtonColor.State.Pressed, false );
		}
		else {
			if( UICamera.currentTouch.current == gameObject ) {
				if( UICamera.currentScheme == UICamera.ControlScheme.Controller ) {
					OnClickItem();
				}
				else if( UICamera.currentScheme == UICamera.ControlScheme.Mouse ) {
					if( UICamera.hoveredObject == gameObject ) {
						OnClickItem();
					}
					else {
						// isPressed here is the parameter, false in this branch, so a release away
						// from the button always resets it to Normal.
						if( !isPressed ) SetState( SBButtonColor.State.Normal, false );
					}
				}
			}
			else {
				if( !isPressed ) SetState( SBButtonColor.State.Normal, false );
			}
		}
	}
	
	void getComponents() {
		button = GetComponent<SBButton>();
		// Index 1 requires at least two SBButtonColor components on this object.
		buttonColor = GetComponents<SBButtonColor>()[ 1 ];
		
		boxCollider = GetComponent<BoxCollider>();
	}
	
	void OnClickItem() {
        Preferences.Instance.BelleMexConfig.GridType = GridType.Fine;
	}
	
	void handleEvent() {
        if (Preferences.Instance.BelleMexConfig.GridType == GridType.Fine) {
			SetState( SBButtonColor.State.Pressed, false );
		}
		else {
			SetState( SBButtonColor.State.Normal, false );
		}
	}
	
	void initEventHandler() {
        Preferences.Instance.BelleMexConfig.onChangedGridType += handleEvent;
	}
	
	// Use this for initialization
	void Start () {
		getComponents();
		initEventHandler();
		handleEvent();
	}
	
	void OnDestroy() {
        Preferences.Instance.BelleMexConfig.onChangedGridType -= handleEvent;
	}
	
	void OnTooltip(bool isShow) {
		if( isShow ) {
			UITooltip.Show( "Fine grid" );
		}
	}
}
