/*
 * Drop-down button next to the select tool. A completed press opens its popup list, and the chosen
 * item's OriginalText decides the new SelectionMode or runs Invert Selection. Writing
 * SelectionMode raises the config's change event that ToolBar_Select listens to. After opening,
 * the button stays Pressed until ToolBar_SelectPopUpList resets it on close.
 */
using UnityEngine;

public class ToolBar_Select_DropDownButton : MonoBehaviour {

	private SBButton button;
	private SBPopupListRoot popUpListRoot;
	
	private bool isPressed=false;

	public void SetState(SBButtonColor.State state, bool immediate){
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
					popUpListRoot.Show();
				}
				else if(UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject==gameObject)
				{
					popUpListRoot.Show();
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

	void onSelectMenuItem(SBMenuItem menuItem){
		// Matching uses the exact text, including the run of spaces before (V); an item whose text
		// matches none of these does nothing.
		if(menuItem.OriginalText.Equals("Default Select         (V)"))
		{
			Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Default;
		}
		else if(menuItem.OriginalText.Equals("By Color"))
		{
			Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Color;
		}
		else if(menuItem.OriginalText.Equals("By Type"))
		{
			Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Type;
		}
		else if(menuItem.OriginalText.Equals("By Type and Color"))
		{
			Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.ColorNType;
		}
		else if(menuItem.OriginalText.Equals("By Connected"))
		{
			Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Connected;
		}
		else if(menuItem.OriginalText.Equals("Invert Selection"))
		{
			// Falls back to Ins_MenuHandler when no MenuHandler is present.
			if(MenuHandler.Current != null)
			{
				MenuHandler.Current.InvertSelection();
			}
			else
			{
				Ins_MenuHandler.Current.InvertSelection();
			}
		}
	}
	
	void initEventHandler(){
		// Called from Start after getComponents, since popUpListRoot must be set first.
		popUpListRoot.onSelectMenuItem += onSelectMenuItem;
	}
	
	void getComponents(){
		button		= GetComponent<SBButton>();
		popUpListRoot = GetComponent<SBPopupListRoot>();
	}

	void Start () {
		getComponents();
		initEventHandler();
	}
	
	
}
