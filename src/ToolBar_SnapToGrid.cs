/*
 * Button that snaps the selected bricks to the active grid through BelleMexWrapper once a press
 * completes, then returns to Normal. Its SetState also switches the box collider, off for Disabled
 * and on for every other state, so a disabled button receives no hover or press. Start sets the
 * Normal state once through handleEvent.
 */
using UnityEngine;

public class ToolBar_SnapToGrid : MonoBehaviour {
	private SBButtonColor buttonColor;
	private SBButton button;
	private BoxCollider boxCollider;

	private bool isPressed=false;

	void SetState(SBButtonColor.State state, bool immediate){
		if(state == SBButtonColor.State.Disabled)
		{
			boxCollider.enabled = false;
		}
		else
		{
			boxCollider.enabled = true;
		}
		button.SetState(state,immediate);
		buttonColor.SetState(state,immediate);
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
		if(!isPressed)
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
			if(UICamera.currentTouch.current==gameObject)
			{
				if(UICamera.currentScheme == UICamera.ControlScheme.Controller)
				{
					OnClickItem();
				}
				else if(UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject==gameObject)
				{
					OnClickItem();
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
	
	private void getComponents(){
		button		= GetComponent<SBButton>();
		// Takes the second SBButtonColor component in its order on the GameObject; with fewer than
		// two this throws IndexOutOfRangeException.
		buttonColor	= GetComponents<SBButtonColor>()[1];
		boxCollider = GetComponent<BoxCollider>();
	}

	private void OnClickItem(){
		BelleMexWrapper.Instance.snapInSelectedBricks();
		// Reset here so the button does not stay Pressed after the action.
		SetState(SBButtonColor.State.Normal,false);
	}
	
	private void handleEvent(){
		SetState(SBButtonColor.State.Normal,false);

	}
	
	private void initEventHandler(){
	}

	void Start () {
		getComponents();
		initEventHandler();
		handleEvent();
	}
	
	void OnTooltip(bool isShow){
		if(isShow)
			UITooltip.Show("Snap to active grid");
	}
}
