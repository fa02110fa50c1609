/*
 * Toolbar toggle for collision checking. A click flips UseCollisionCheck in the shared config. The
 * handler on onChangedCollisionCheck shows the button pressed while checking is on, and Start
 * applies the same rule once so the look matches the stored setting. The tooltip names what a
 * click would do.
 */
using UnityEngine;

public class ToolBar_Collision : MonoBehaviour {
	SBButton button;
	
	bool isPressed = false;
	
	void SetState(SBButtonColor.State state, bool immediate) {
		button.SetState(state, immediate);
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
	
	/// <summary>
	/// A press shows Pressed at once. On release, the click counts for a controller, or for a mouse
	/// only while still hovered; otherwise the button goes back to Normal, since isPressed here is
	/// the parameter and is false in this branch.
	/// </summary>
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
	}
	
	void OnClickItem() {
        Preferences.Instance.BelleMexConfig.UseCollisionCheck = !Preferences.Instance.BelleMexConfig.UseCollisionCheck;
	}

	void HandleChangeCollisionCheck() {
        if (Preferences.Instance.BelleMexConfig.UseCollisionCheck) {
			SetState( SBButtonColor.State.Pressed, false );
		}
		else {
			SetState( SBButtonColor.State.Normal, false );
		}
	}

	void initEventHandler() {
        // Registered through an EventDelegate list, so OnDestroy must remove the same method with
        // EventDelegate.Remove.
        EventDelegate.Add(Preferences.Instance.BelleMexConfig.onChangedCollisionCheck, HandleChangeCollisionCheck);
	}

	void OnDestroy() {
        EventDelegate.Remove(Preferences.Instance.BelleMexConfig.onChangedCollisionCheck, HandleChangeCollisionCheck);
	}

	// Use this for initialization
	void Start () {
		getComponents();
		initEventHandler();

        if (Preferences.Instance.BelleMexConfig.UseCollisionCheck) {
			SetState( SBButtonColor.State.Pressed, false );
		}
		else {
			SetState( SBButtonColor.State.Normal, false );
		}
	}
	
	void OnTooltip(bool isShow) {
		if( isShow ) {
            if (Preferences.Instance.BelleMexConfig.UseCollisionCheck) {
				UITooltip.Show( "Turn off collision detection" );
			}
			else {
				UITooltip.Show( "Turn on collision detection" );
			}
		}
	}
}
