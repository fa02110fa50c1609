/*
 * Toolbar button for the Select tool, with a popup list of selection modes. Pressing and releasing
 * on the button sets the tool mode to Select. Picking a popup item either changes the selection
 * mode or inverts the selection. Both kinds of change come back through the config's change
 * events, which refresh the icon, the pressed look and the cursor, so the button's look follows
 * the shared preferences rather than its own clicks.
 */
using UnityEngine;

public class Ins_ToolBar_Select : MonoBehaviour {
	SBPopupListRoot popUpListRoot;
	SBButton button;
	public UISprite	targetIcon;
	bool isPressed = false;

	/// <summary>
	/// Records whether the state is Pressed so that hover handling leaves a pressed button alone.
	/// </summary>
	public void SetState(SBButtonColor.State state, bool immediate) {
		button.SetState(state, immediate);
		if( state == SBButtonColor.State.Pressed ) {
			isPressed = true;
		}
		else {
			isPressed = false;
		}
	}

	void OnHover(bool isOver) {
		// Hover only swaps between Hover and Normal while not pressed; a pressed button keeps its
		// look until updateIcon or another SetState call changes it.
		if( !isPressed ) SetState( isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false );
	}
	
	void OnPress(bool isPressed) {
		if( isPressed ) {
			SetState( SBButtonColor.State.Pressed, false );
		}
		else {
			// The release counts only if it ends on this button; there is no hover or
			// control-scheme check here. Setting ToolMode brings back the pressed look through the
			// tool-mode handler.
			if( UICamera.currentTouch.current == gameObject ) {
                Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
			}
		}
	}

	void updateIcon() {
		// A mode not listed here leaves the current sprite as it was.
		switch( Preferences.Instance.BelleMexConfig.SelectionMode ) {
		case SelectionModeType.Default:
			targetIcon.spriteName = "select-14px"; break;
		case SelectionModeType.Color:
			targetIcon.spriteName = "select-color-14px"; break;
		case SelectionModeType.ColorNType:
			targetIcon.spriteName = "select-type-color-14px"; break;
		case SelectionModeType.Connected:
			targetIcon.spriteName = "select-connected-14px"; break;
		case SelectionModeType.Type:
			targetIcon.spriteName = "select-type-14px"; break;
		}

        // The pressed look is tied to ToolMode, so the button reads as pressed whenever Select is
        // the active tool, whatever the selection mode.
        if(Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Select ) {
			SetState( SBButtonColor.State.Pressed, false );
		}
		else {
			SetState( SBButtonColor.State.Normal, false );
		}
	}

	void updateCursor() {
		if( MouseCursorManager.Current != null ) {
			MouseCursorManager.Current.UpdateCursor( MouseCursorManager.MouseState.Normal );
		}
	}

	void hanldeOnChangedSelectionMode() {
		updateIcon();
		updateCursor();
	}

	void initEventHandler() {
        // Selection-mode and tool-mode changes both go to the same handler, so switching to
        // another tool clears the pressed look.
        Preferences.Instance.BelleMexConfig.onChangedSelectionMode += hanldeOnChangedSelectionMode;
        Preferences.Instance.BelleMexConfig.onChangedToolMode += hanldeOnChangedSelectionMode;
		popUpListRoot.onSelectMenuItem += onSelectMenuItem;
	}

	void onSelectMenuItem(SBMenuItem menuItem) {
		// Items are matched by their exact original text, including the padding spaces in the
		// first label; an item whose text differs falls through and does nothing.
		if( menuItem.OriginalText.Equals( "Default Select         (V)" ) ) {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Default;
		}
		else if( menuItem.OriginalText.Equals( "By Color" ) ) {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Color;
		}
		else if( menuItem.OriginalText.Equals( "By Type" ) ) {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Type;
		}
		else if( menuItem.OriginalText.Equals( "By Type and Color" ) ) {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.ColorNType;
		}
		else if( menuItem.OriginalText.Equals( "By Connected" ) ) {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Connected;
		}
		else if( menuItem.OriginalText.Equals( "Invert Selection" ) ) {
			// Falls back to Ins_MenuHandler when no MenuHandler is current.
			if( MenuHandler.Current != null ) {
				MenuHandler.Current.InvertSelection();
			}
			else {
				Ins_MenuHandler.Current.InvertSelection();
			}
		}
	}

	void getComponents() {
		button = GetComponent<SBButton>();
		popUpListRoot = GetComponent<SBPopupListRoot>();
	}

	void OnDestroy() {
        Preferences.Instance.BelleMexConfig.onChangedSelectionMode -= hanldeOnChangedSelectionMode;
        Preferences.Instance.BelleMexConfig.onChangedToolMode -= hanldeOnChangedSelectionMode;
	}

	// Use this for initialization
	void Start () {
		// Components must be fetched before handlers are attached, because initEventHandler
		// subscribes to popUpListRoot; updateIcon then matches the look to the stored preferences.
		getComponents();
		initEventHandler();
		updateIcon();
	}
	
	void OnTooltip(bool isShow) {
		if( isShow ) {
			// The tooltip text follows the current selection mode; a mode not listed shows no
			// tooltip.
			switch( Preferences.Instance.BelleMexConfig.SelectionMode ) {
			case SelectionModeType.Default: UITooltip.Show( "Select and move parts (V)" ); break;
			case SelectionModeType.Color: UITooltip.Show( "Select parts of same color (V)" ); break;
			case SelectionModeType.Type: UITooltip.Show( "Select parts of same type (V)" ); break;
			case SelectionModeType.ColorNType: UITooltip.Show( "Select parts of same type and color (V)" ); break;
			case SelectionModeType.Connected: UITooltip.Show( "Select parts that are connected (V)" ); break;
			}
		}
	}
}
