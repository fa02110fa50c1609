/*
 * Toggle button for automatic part snapping. A completed press flips UseSnapIn, and the
 * onChangedSnapIn event calls handleEvent, which shows Pressed when snapping is on and Normal when
 * it is off. Start runs handleEvent once so the look matches the setting before any change event.
 * While the button shows Pressed, hover is ignored.
 */
using UnityEngine;

public class ToolBar_Snap : MonoBehaviour {
	private SBButton button;
	
	private bool isPressed=false;

	void SetState(SBButtonColor.State state, bool immediate){
		button.SetState(state,immediate);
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
		button = GetComponent<SBButton>();
	}

	/// <summary>
	/// Only flips the setting; the look follows through the change event rather than being set
	/// here.
	/// </summary>
	private void OnClickItem(){
		Preferences.Instance.BelleMexConfig.UseSnapIn = !Preferences.Instance.BelleMexConfig.UseSnapIn;
	}
	
	private void handleEvent(){
		if(Preferences.Instance.BelleMexConfig.UseSnapIn)
		{
			SetState(SBButtonColor.State.Pressed,false);
		}
		else
		{
			SetState(SBButtonColor.State.Normal,false);
		}
	}
	
	private void initEventHandler(){
		Preferences.Instance.BelleMexConfig.onChangedSnapIn += handleEvent;
	}

	void OnDestroy(){
		Preferences.Instance.BelleMexConfig.onChangedSnapIn -= handleEvent;
	}

	void Start () {
		getComponents();
		initEventHandler();
		handleEvent();
	}
	
	void OnTooltip(bool isShow){
		if(isShow)
		{
			if(Preferences.Instance.BelleMexConfig.UseSnapIn)
			{
				UITooltip.Show("Turn off automatic part snapping");
			}
			else
			{
				UITooltip.Show("Turn on automatic part snapping");
			}
		}
	}
}
