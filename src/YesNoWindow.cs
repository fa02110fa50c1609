/*
 * Shows a modal yes/no/cancel dialog. Instantiate loads the prefab, fills in any non-empty texts,
 * sizes the message area and the button row, and places the window under one of two overlay
 * panels. Start wires the Yes, No and title Close controls, shows the overlay shadow and
 * subscribes to a keyboard manager. Each answer calls onSubmit(true), onSubmit(false) or onCancel
 * and then destroys the window, and OnDestroy undoes what Start registered.
 */
using UnityEngine;
using System;

public class YesNoWindow : MonoBehaviour {
	public delegate void BoolDelegate( bool value );
	public BoolDelegate onSubmit;
	public delegate void VoidDelegate();
	public VoidDelegate onCancel;
	
	/// <summary>
	/// Extra vertical spacing added to each message line when the height is computed.
	/// </summary>
	int SpaceY = 0;
	
	public static YesNoWindow Instantiate( string msg = "", string title = "", string yesText = "", string noText = "", bool center = false,
		int overlayIndex = 0, int spaceY = 0) {
		var yesnoWindow = Instantiate(Resources.Load("UI Elements/YesNoWindow")) as GameObject;
		var component = yesnoWindow.GetComponent<YesNoWindow>();
		// SpaceY has to be set before Text, because the Text setter recomputes the height from it.
		component.SpaceY = spaceY;
		if (string.IsNullOrEmpty(msg) != true)
			component.Text = msg;
		if (string.IsNullOrEmpty(title) != true)
			component.Title = title;
		if (string.IsNullOrEmpty(yesText) != true)
			component.YesText = yesText;
		if (string.IsNullOrEmpty(noText) != true)
			component.NoText = noText;
		// Runs after the button texts are set, because the button widths come from the label
		// texts.
		component.adjustLayout ();
		
		GameObject parentObj = null;
		// An overlayIndex of 0 uses the base overlay panel and any other value uses the depth-1
		// panel; if that panel is not found, the window is left unparented.
		if(overlayIndex == 0) {
			parentObj = GameObject.Find("PanelForOverlay");
		} else {
			parentObj = GameObject.Find("PanelForOverlayDepth1");
		}
		if(parentObj != null)
			yesnoWindow.transform.SetParent(parentObj.transform);
		yesnoWindow.transform.localScale = Vector3.one;
		yesnoWindow.transform.localPosition = Vector3.zero;
		
		UIDragObject dragComp = yesnoWindow.transform.GetComponent<UIDragObject>();
		dragComp.restrictWithinPanel = true;
		dragComp.contentRect = yesnoWindow.GetComponent<UIWidget>();
		dragComp.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
		
		if(center) {
			var label = yesnoWindow.transform.Find("Panel").Find("Msg").GetComponent<UILabel>();
			label.alignment = NGUIText.Alignment.Center;
		}
		
		// The dialog's panel depth is set two above the parent panel, so it draws above that
		// panel.
		if(parentObj != null)
			yesnoWindow.transform.Find("Panel").GetComponent<UIPanel>().depth = parentObj.GetComponent<UIPanel>().depth + 2;
		return component;
	}
	
	public string Title {
		set {
			this.transform.Find("Panel").Find("Title").Find("Label").GetComponent<UILabel>().text = value;
		}
	}
	
	public string Text{ 
		set {
			this.transform.Find("Panel").Find("Msg").GetComponent<UILabel>().text = value;
			adjustHeight();
		}
	}
	
	public string YesText {
		set {
			this.transform.Find("Panel").Find("Yes").Find("Label").GetComponent<UILabel>().text = value;
		}
	}
	
	public string NoText {
		set {
			this.transform.Find("Panel").Find("No").Find("Label").GetComponent<UILabel>().text = value;
		}
	}
	
	/// <summary>
	/// Estimates wrapped lines at 45 characters each. A 100-character line plus a 20-character line
	/// give 3 + 1 = 4 lines. With SpaceY 0, the label bottom is then -60 - 4*14 = -116 and the
	/// window is 120 + 56 = 176 high. An empty text still counts as one line.
	/// </summary>
	void adjustHeight() {
		UILabel label = this.transform.Find("Panel").Find("Msg").GetComponent<UILabel>();
		var numOfLine = 0;
		var lines = label.text.Split(new char[]{'\n'});
		foreach(string line in lines) {
			numOfLine += (int)Mathf.Ceil((float)line.Length/45);
		}
		label.maxLineCount = Mathf.Max(1, numOfLine);
		label.bottomAnchor.absolute = -60 - label.maxLineCount * ( 14 + SpaceY ) ;
		this.GetComponent<UIWidget>().height = 120 + label.maxLineCount * ( 14 + SpaceY ) ;
		label.spacingY = SpaceY;
		this.SendMessage( "UpdateAnchors" );
	}
	
	void adjustLayout() {
		UIWidget widOfYesBtn = this.transform.Find("Panel").Find("Yes").GetComponent<UIWidget>();
		UIWidget widOfNoBtn = this.transform.Find("Panel").Find("No").GetComponent<UIWidget>();
		UILabel labelOfYesBtn = widOfYesBtn.GetComponentInChildren<UILabel>();
		UILabel labelOfNoBtn = widOfNoBtn.GetComponentInChildren<UILabel>();
		labelOfYesBtn.UpdateNGUIText();
		// For example, a button width of 80 and a fit offset of 3 give a left anchor of -(80 + 18
		// + 10 + 20) = -128.
		widOfYesBtn.leftAnchor.absolute = -( widOfYesBtn.width +                                    //is the width of button
		                                	NGUIText.CalculateOffsetToFit( labelOfYesBtn.text )	  //calculate length of strings
			                                      	* 6 +                                             //length of one char
		                                    10 +                                                    //for preffix "\n"
		                                    20                                                      //for right padding
		                           );
		// The No button ends 12 units left of Yes and uses the same width formula without the
		// right padding.
		widOfNoBtn.rightAnchor.absolute = widOfYesBtn.leftAnchor.absolute - 12;
		widOfNoBtn.leftAnchor.absolute = widOfNoBtn.rightAnchor.absolute - ( widOfNoBtn.width +
		                            NGUIText.CalculateOffsetToFit( labelOfNoBtn.text )                            
			                          		* 6 + 
		                            10                            
		                            );
		this.SendMessage( "UpdateAnchors" );
	}
	
	void OnClickOkay () 
	{
		if(onSubmit != null ) {
			onSubmit(true);
		}
		Destroy(gameObject);
	}

	void OnClickNo ()
	{
		if(onSubmit != null ) {
			onSubmit(false);
		}
		Destroy(gameObject);
	}
	
	void OnClickCancel () {
		if(onCancel != null) {
			onCancel();
		}
		Destroy(gameObject);
	}
	
	void OnDestroy () 
	{
		// Both keyboard managers are unsubscribed, because Start may have used either one.
		UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
		PanelForOverlay.HideShadow();
		KeyboardShortCutManager.onKey -= HandleOnKey;
		Ins_KeyboardShortCutManager.onKey -= HandleOnKey;
	}
	
	void Start() {
		// Adds the PopUpMessage tag to the UICamera event filter while the window is open;
		// OnDestroy removes it.
		UICamera.filterEventNotifyByTag.Add("PopUpMessage");
		UIButton widOfYesBtn = this.transform.Find("Panel").Find("Yes").GetComponent<UIButton>();
		UIButton widOfNoBtn = this.transform.Find("Panel").Find("No").GetComponent<UIButton>();
		EventDelegate.Add(widOfYesBtn.onClick, this.OnClickOkay);
		EventDelegate.Add(widOfNoBtn.onClick, this.OnClickNo);
		this.transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate(GameObject obj) {
			OnClickCancel();
		};
		PanelForOverlay.ShowShadow ();
		// Only the first keyboard manager that exists is subscribed.
		if(KeyboardShortCutManager.current != null)
			KeyboardShortCutManager.onKey += HandleOnKey;
		else if(Ins_KeyboardShortCutManager.current != null)
			Ins_KeyboardShortCutManager.onKey += HandleOnKey;
	}
	
	void HandleOnKey (KeyCode keyCode)
	{
		// Any held modifier makes the key be ignored, so combinations such as Ctrl+C do not answer
		// the dialog.
		if(KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsAlt) {
			return;
		}
		switch(keyCode) {
		case KeyCode.Y:
			OnClickOkay();
			break;
		case KeyCode.N:
			OnClickNo();
			break;
		case KeyCode.Escape:
		case KeyCode.C:
			OnClickCancel();
			break;
		default:
			break;
		}
	}
}
