/*
 * Save toolbar button. A completed press opens the popup list from SBPopupListRoot, and choosing
 * an item forwards its OriginalText to MenuHandler.Current.handleMenuSelection. After the press
 * the button stays Pressed until ToolBar_SavePopUpList sets it back to Normal when the popup is
 * destroyed. Update also serves two one-shot flags that open or complete the shared ProgressBox.
 */
using UnityEngine;

public class ToolBar_Save : MonoBehaviour {
	private SBButtonColor buttonColor;
	private SBButton button;
	
	private SBPopupListRoot popUpListRoot;

	private bool isPressed=false;
	
	private bool 	isNeedToInitiateProgressBar=false;

	private bool 	isNeedToHideProgressBar=false;
	
	/// <summary>
	/// Public so the popup's OnDestroy can reset the look on close.
	/// </summary>
	public void SetState(SBButtonColor.State state, bool immediate){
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
					// The state is left Pressed here while the popup is open.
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

	void OnSelectMenuItem(SBMenuItem menuItem){
		MenuHandler.Current.handleMenuSelection(menuItem.OriginalText, null, true);
	}

    void OnTooltip(bool isShow)
    {
        if (isShow)
            UITooltip.Show("Save current file or export it in different formats");
    }
	
	void Update(){
		// Each flag is cleared before acting, so each request is handled once, and a new
		// ProgressBox is created only when none is open.
		if(isNeedToInitiateProgressBar)
		{
			isNeedToInitiateProgressBar = false;
			if(ProgressBox.current==null)
			{
				ProgressBox.Instance(true, true);
				ProgressBox.current.Text = "Exporting...";
				ProgressBox.current.setProgressInfo(0,1);
			}
		}

		if(isNeedToHideProgressBar)
		{
			isNeedToHideProgressBar = false;
			if(ProgressBox.current!=null)
			{
				ProgressBox.current.Complete();
			}
		}
	}

	private void getComponents(){
		button 					= GetComponent<SBButton>();
		buttonColor 			= GetComponents<SBButtonColor>()[1];
		popUpListRoot			= GetComponent<SBPopupListRoot>();
	}

	void Start () {
		getComponents();
		popUpListRoot.onSelectMenuItem += OnSelectMenuItem;
	}
}
