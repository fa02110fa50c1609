/*
 * Selection-mode popup that marks the active mode and closes itself on an outside click. Start
 * hides the indicator on each of the five FlowLayout items except the one matching SelectionMode,
 * relying on the child order Default, Color, Type, ColorNType, Connected. HandleClick listens to
 * every UICamera click and destroys the popup when the mouse lies outside its widget bounds.
 * OnDestroy then resets whichever parent button opened it and removes the click handler.
 */
using UnityEngine;

public class ToolBar_SelectPopUpList : MonoBehaviour {
	private SBPopUpList popUpList;

    void OnDestroy()
    {
        // The parent may be the toolbar drop-down or an Ins_ToolBar_Select; any other parent is
        // left unchanged.
        if (popUpList.Parent != null)
        {
            if (popUpList.Parent.GetComponent<ToolBar_Select_DropDownButton>() != null)
            {
                popUpList.Parent.GetComponent<ToolBar_Select_DropDownButton>().SetState(SBButtonColor.State.Normal, false);
            }
            else if (popUpList.Parent.GetComponent<Ins_ToolBar_Select>() != null)
            {
                popUpList.Parent.GetComponent<Ins_ToolBar_Select>().SetState(SBButtonColor.State.Normal, false);
            }
        }

        UICamera.onClick -= HandleClick;
    }

    void Start()
    {
		popUpList			= GetComponent<SBPopUpList>();
		
		//DefaultSelect
		if(Preferences.Instance.BelleMexConfig.SelectionMode != SelectionModeType.Default){
			((SBMenuItem_Style1)popUpList.transform.Find("FlowLayout").GetComponent<UIFlow>().GetChild(0).GetComponent<SBMenuItem_Style1>()).showIndicator(false);
		}
		
		//Color
		if(Preferences.Instance.BelleMexConfig.SelectionMode != SelectionModeType.Color){
			((SBMenuItem_Style1)popUpList.transform.Find("FlowLayout").GetComponent<UIFlow>().GetChild(1).GetComponent<SBMenuItem_Style1>()).showIndicator(false);
		}
		
		//Type
		if(Preferences.Instance.BelleMexConfig.SelectionMode != SelectionModeType.Type){
			((SBMenuItem_Style1)popUpList.transform.Find("FlowLayout").GetComponent<UIFlow>().GetChild(2).GetComponent<SBMenuItem_Style1>()).showIndicator(false);
		}
		
		//Type and Color
		if(Preferences.Instance.BelleMexConfig.SelectionMode != SelectionModeType.ColorNType){
			((SBMenuItem_Style1)popUpList.transform.Find("FlowLayout").GetComponent<UIFlow>().GetChild(3).GetComponent<SBMenuItem_Style1>()).showIndicator(false);
		}
		
		//Connected
		if(Preferences.Instance.BelleMexConfig.SelectionMode != SelectionModeType.Connected){
			((SBMenuItem_Style1)popUpList.transform.Find("FlowLayout").GetComponent<UIFlow>().GetChild(4).GetComponent<SBMenuItem_Style1>()).showIndicator(false);
		}
		
		UICamera.onClick += HandleClick;
	}

	void HandleClick (GameObject obj) {
		UIWidget widget = GetComponent<UIWidget>();
		
		Bounds b = widget.CalculateBounds();
		
		// Maps the mouse through the UI camera into world space, then through worldToLocalMatrix,
		// and offsets it by localPosition before the bounds test.
		Vector3 relativePos = (Vector3)(transform.worldToLocalMatrix*(Vector4)(UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition))) - transform.localPosition;
		
		if(!b.Contains(relativePos)){
			Destroy(gameObject);
		}
	}
	
}
