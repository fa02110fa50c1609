/*
 * Drives the redo toolbar button. Each frame it polls UndoRedoManager for an empty redo stack and
 * switches its box collider and look between Disabled and Normal. The OnHover and OnPress
 * callbacks move it through Hover and Pressed, and a completed press calls
 * UndoRedoManager.Instance.Redo. The isPressed field mirrors the last state set and blocks hover
 * changes while the button is held.
 */
using UnityEngine;

public class ToolBar_Redo : MonoBehaviour {
	
	private SBButtonColor buttonColor;
	private SBButtonColor buttonColorText;
	private SBButton button;
	private BoxCollider boxCollider;

	private bool isPressed=false;

	void SetState(SBButtonColor.State state, bool immediate){
		button.SetState(state,immediate);
		buttonColor.SetState(state,immediate);
		buttonColorText.SetState(state,immediate);
		if(state==SBButtonColor.State.Pressed)
		{
			isPressed=true;
		}
		else
		{
			isPressed=false;
		}
	}
	
	void OnHover(bool isOver){
		// Hover is ignored while the button is held or its collider is off, so it never overwrites
		// the Pressed or Disabled look.
		if(!isPressed && boxCollider.enabled)
		{
			SetState(isOver?SBButtonColor.State.Hover:SBButtonColor.State.Normal,false);
		}
	}
	
	void OnPress(bool isPressed){
		if(isPressed)
		{
			SetState(SBButtonColor.State.Pressed,false);
		}
		else
		{
			// A redo fires only when the release belongs to this button. A controller release
			// always counts, and a mouse release counts only if the pointer is still over the
			// button.
			if(UICamera.currentTouch.current==gameObject)
			{
				if(UICamera.currentScheme == UICamera.ControlScheme.Controller)
				{
					UndoRedoManager.Instance.Redo();
					SetState(SBButtonColor.State.Normal,false);
				}
				else if(UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject==gameObject)
				{
					UndoRedoManager.Instance.Redo();
					SetState(SBButtonColor.State.Normal,false);
				}
				else if(!isPressed)
				{
					SetState(SBButtonColor.State.Normal,false);
				}
			}
			else if(!isPressed)
			{
				SetState(SBButtonColor.State.Normal,false);
			}
		}
	}
	
	void getComponents(){
		button		= GetComponent<SBButton>();
		// Takes the second and third SBButtonColor components in their order on the GameObject;
		// with fewer than three this throws IndexOutOfRangeException.
		buttonColor	= GetComponents<SBButtonColor>()[1];
		buttonColorText = GetComponents<SBButtonColor>()[2];
		boxCollider = GetComponent<BoxCollider>();
	}

	void Start () {
		getComponents();
		SetState(SBButtonColor.State.Disabled,false);
	}
	
	void Update () {
		if(UndoRedoManager.Instance.IsEmpty_Redo)
		{
			// SetState runs only when the collider's enabled flag has to change, so the look is
			// not reset every frame.
			if(boxCollider.enabled)
			{
				boxCollider.enabled = false;
				SetState(SBButtonColor.State.Disabled,false);
			}
		}
		else
		{
			if(!boxCollider.enabled)
			{
				boxCollider.enabled = true;
				SetState(SBButtonColor.State.Normal,false);
			}
		}
	}

	void OnTooltip(bool isShow){
		if(isShow)
			UITooltip.Show("Redo the last undone action");
	}
}
