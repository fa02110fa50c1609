/*
 * Select tool button whose icon and pressed look follow the preferences. A released press sets
 * ToolMode to Select, and the config's selection-mode and tool-mode change events both call back
 * into updateIcon and updateCursor. The button shows Pressed exactly while the tool mode is
 * Select, and its sprite and tooltip depend on the current SelectionMode. Handlers are added in
 * Start and removed in OnDestroy.
 */
using UnityEngine;

public class ToolBar_Select : MonoBehaviour {
	private SBButton button;
	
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
				// The look is not set here; it follows through onChangedToolMode and updateIcon.
				Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
			}
		}
	}
	
	void updateIcon(){
		// A mode not listed here keeps the previous sprite.
		switch(Preferences.Instance.BelleMexConfig.SelectionMode){
			case SelectionModeType.Default:
			button.normalSprite = "select";
			break;
			
			case SelectionModeType.Color:
			button.normalSprite = "select-by-color";			
			break;

			case SelectionModeType.ColorNType:
			button.normalSprite = "select-by-type-color";			
			break;

			case SelectionModeType.Connected:
			button.normalSprite = "select-by-connected";	
			break;

			case SelectionModeType.Type:
			button.normalSprite = "select-by-type";
			break;
		}
		// The toggle look is set last, so a mode change also refreshes Pressed versus Normal.
		if(Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Select)
		{
			SetState(SBButtonColor.State.Pressed,false);
		}
		else
		{
			SetState(SBButtonColor.State.Normal,false);
		}
	}

	void updateCursor(){
		if(MouseCursorManager.Current!=null)
			MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
	}

	void hanldeOnChangedSelectionMode(){
		updateIcon();
		updateCursor();
	}
	
	void initEventHandler(){
		Preferences.Instance.BelleMexConfig.onChangedSelectionMode += hanldeOnChangedSelectionMode;
		// Both events share one handler, so a tool-mode change also refreshes the icon and resets
		// the cursor to Normal.
		Preferences.Instance.BelleMexConfig.onChangedToolMode += hanldeOnChangedSelectionMode;
	}

	private void getComponents(){
		button	= GetComponent<SBButton>();
	}

	void OnDestroy(){
		Preferences.Instance.BelleMexConfig.onChangedSelectionMode -= hanldeOnChangedSelectionMode;
		Preferences.Instance.BelleMexConfig.onChangedToolMode -= hanldeOnChangedSelectionMode;
	}

	void Start () {
		getComponents();
		initEventHandler();
		updateIcon();
	}
	
	void OnTooltip(bool isShow){
		if(isShow)
		{
			switch(Preferences.Instance.BelleMexConfig.SelectionMode){
				case SelectionModeType.Default:
				UITooltip.Show("Select and move parts (V)");
				break;
				case SelectionModeType.Color:
				UITooltip.Show("Select parts of same color (V)");			
				break;	
				case SelectionModeType.Type:
				UITooltip.Show("Select parts of same type (V)");
				break;
				case SelectionModeType.ColorNType:
				UITooltip.Show("Select parts of same type and color (V)");			
				break;
				case SelectionModeType.Connected:
				UITooltip.Show("Select parts that are connected (V)");		
				break;
			}
		}
	}
}
