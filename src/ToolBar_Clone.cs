/*
 * Toolbar button for the Clone tool. A click sets ToolMode to Clone. The tool-mode handler copies
 * that mode into IsCloneOn and, while Clone is active, copies and pastes the selection and sets up
 * a drag of the pasted parts. IsCloneOn drives the pressed look, so the button stays pressed while
 * cloning and returns to Normal when the tool mode changes away from Clone.
 */
using UnityEngine;
using LitJson;

public class ToolBar_Clone : MonoBehaviour {
	public static ToolBar_Clone Current = null;

	SBButton button;
	BoxCollider boxCollider;
	
	bool isPressed = false;
	bool m_isCloneOn = false;
	/// <summary>
	/// Setting the same value again does nothing, so the look changes only on a real transition.
	/// </summary>
	public bool IsCloneOn {
		set {
			if( m_isCloneOn == value ) return;

			m_isCloneOn = value;
			if( m_isCloneOn ) {
				SetState( SBButtonColor.State.Pressed, false );
			}
			else {
				SetState( SBButtonColor.State.Normal, false );
			}
		}
		get {
			return m_isCloneOn;
		}
	}

	/// <summary>
	/// Disabled also turns off the collider, so the button stops getting hover and press events.
	/// </summary>
	void SetState(SBButtonColor.State state, bool immediate) {
		if( state == SBButtonColor.State.Disabled ) {
			boxCollider.enabled = false;
		}
		else {
			boxCollider.enabled = true;
		}

		button.SetState(state, immediate);
		if( state == SBButtonColor.State.Pressed ) {
			isPressed = true;
		}
		else {
			isPressed = false;
		}
	}
	
	void OnHover(bool isOver) {
		if( !isPressed ) {
			if( boxCollider.enabled ) {
				SetState( isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false );
			}
		}
	}
	
	void OnPress(bool isPressed) {
		if( isPressed ) {
			SetState( SBButtonColor.State.Pressed, false );
		}
		else {
			// A release counts as a click with a controller, or with a mouse only if the pointer
			// is still over the button.
			if( UICamera.currentTouch.current == gameObject ) {
				if( UICamera.currentScheme == UICamera.ControlScheme.Controller ) {
					OnClickItem();
				}
				else if( UICamera.currentScheme == UICamera.ControlScheme.Mouse ) {
					if( UICamera.hoveredObject == gameObject ) {
						OnClickItem();
					}
				}
			}
			// When clone mode is off, the pressed look from the press is dropped on release.
			if( !m_isCloneOn ) {
				SetState( SBButtonColor.State.Normal, false );
			}
		}
	}
	
	void getComponents() {
		button = GetComponent<SBButton>();
		boxCollider = GetComponent<BoxCollider>();
	}

	void OnClickItem() {
		IsCloneOn = true;
        Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Clone;
	}

	/// <summary>
	/// Does nothing when the selection is empty. After a successful paste, the first selected part
	/// becomes the dragging brick, and the start hit point and the pointing point are both set to
	/// the selection's center, so the drag begins with zero offset.
	/// </summary>
	public void PerformClone() {
		if( SelectionManager.Instance.SelectingCount > 0 ) {
			bool isAdded = CopyNPasteManager.Instance.Copy( false );
			
			bool isAllowedPaste = CopyNPasteManager.Instance.Paste( false );
			if( isAllowedPaste ) {
				SelectionManager.Instance.DraggingBrick = SelectionManager.Instance.SelectingList[ 0 ];
				SelectionManager.Instance.StartHitPosInWorld = SelectionManager.Instance.CenterOfSelectingList;
				SelectionManager.Instance.StartBrickPosInWorld = SelectionManager.Instance.DraggingBrick.Position;
				SelectionManager.Instance.PointingPosInWorld = SelectionManager.Instance.StartHitPosInWorld;
				SelectionManager.Instance.IsOnDraggingBrick = true;
				SelectionManager.Instance.IsOnDraggingBrickByPaste = true;
			}
		}
	}

	/// <summary>
	/// Runs PerformClone whenever the tool-mode event fires while Clone is the active mode.
	/// </summary>
	void HandleChangeToolMode() {
        IsCloneOn = Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Clone;
		if( IsCloneOn ) {
			PerformClone();
		}
	}

	void OnDestroy() {
        Preferences.Instance.BelleMexConfig.onChangedToolMode -= HandleChangeToolMode;
	}

	// Use this for initialization
	void Start () {
		getComponents();
		Preferences.Instance.BelleMexConfig.onChangedToolMode += HandleChangeToolMode;

		Current = this;
	}
	
	void OnTooltip(bool isShow) {
		if( isShow ) {
			UITooltip.Show( "Clone selected parts (C)" );
		}
	}
}
