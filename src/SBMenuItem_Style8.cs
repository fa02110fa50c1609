/*
 * Drives a drop-down row with an "icon" sprite and a "name" label. init takes the label's text as
 * the original text and marks the row as having a child when a prefab name or sub items exist.
 * Otherwise it adds "..." for dialog-opening rows, and it greys out disabled rows. The showIcon
 * overloads mark a row as selected by toggling the icon. ShowChild builds the drop-down once,
 * places it at a corner of this row, moves it to the overlay panel and forwards its clicks here.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item Style8 : Instruction Maker Drop Down")]
public class SBMenuItem_Style8 : SBMenuItem {
    public UISprite Icon {
        get{
            // Looks the sprite up on every read; nothing is cached.
            return transform.Find("icon").GetComponent<UISprite>();
        }
    }
    
    public void showIcon(bool flag, string spriteName = null){
        if(flag){
            transform.Find("icon").gameObject.SetActive(true);
            
            // With no sprite name, the icon is shown with its current sprite.
            if(spriteName != null){
                transform.Find("icon").GetComponent<UISprite>().spriteName = spriteName;
            }
        }else{
            transform.Find("icon").gameObject.SetActive(false);
        }
    }
    
    //check the current selected index, touch it to represent we select an item
    public void showIcon(string currentSelected){
        UILabel l = transform.Find("name").GetComponent<UILabel>();
        // Compares against the "name" label's text, so a row labelled "Arrow" shows its icon only
        // when currentSelected is "Arrow".
        if(currentSelected.Equals(l.text)){
            transform.Find("icon").gameObject.SetActive(true);
        }else{
            transform.Find("icon").gameObject.SetActive(false);
        }
    }
    
    public void showShortCutKey(bool flag){
        //do nothing, this menu is style8, which don't have ShortCutLabel
    }   
    
    public override void enable() {
        UILabel[] childLabels = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in childLabels) {
            // Labels are white when enabled; disable greys them and turns off the collider that
            // receives clicks.
            label.color = Color.white;
        }
        GetComponent<BoxCollider>().enabled = true;
    }
    
    public override void disable() {
        UILabel[] childLabels = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in childLabels) {
            label.color = Color.gray; //gray
        }
        GetComponent<BoxCollider>().enabled = false;
    }
    
    public void setShortCutkey(string key) {
    }
    
    public override void ShowChild() {
        // Only one drop-down exists at a time; a call while it is open does nothing.
        if(mChild != null)
            return;
        
        // instantiate: select pre-fab
        SBPopUpList popUpList = null;
        if(subPopUpListPreFabName != string.Empty){
            mChild = (GameObject)GameObject.Instantiate(Resources.Load(subPopUpListPreFabName));
        }else if(subItems.Count > 0){
            mChild = (GameObject)GameObject.Instantiate(Resources.Load(defaultPrefabName));
            
            //set item widget
            int w = transform.GetComponent<UIWidget>().width;
            //child
            foreach(SBMenuItemInfo info in subItems){
                GameObject obj = null;
                if(info.IsSeparator){
                    obj = (GameObject)GameObject.Instantiate(Resources.Load("UI Elements/PopUpList/Separator"));
                    obj.GetComponent<UIWidget>().width = w;
                    obj.GetComponent<UIWidget>().depth = 101;
                } else {
                    obj = (GameObject)GameObject.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style8"));
                    obj.transform.Find("name").GetComponent<UILabel>().text = info.Text;
                    obj.name = info.Text;
                    obj.GetComponent<UIWidget>().width = w;                 
                    if(info.IsOpenWindow){
                        // The new row records whether it opens a dialog, along with its original
                        // text; its label was already set above without dots.
                        obj.GetComponent<SBMenuItem_Style8>().isOpenDialog = true;
                        obj.GetComponent<SBMenuItem_Style8>().OriginalText = info.Text + "...";
                    }else{
                        obj.GetComponent<SBMenuItem_Style8>().OriginalText = info.Text;
                    }
                }
                // A row goes under a "FlowLayout" child, found either as the drop-down's first
                // child or as that child's first child; otherwise it stays unparented.
                if(mChild.transform.GetChild(0).name == "FlowLayout"){
                    obj.transform.SetParent(mChild.transform.GetChild(0));
                } else if(mChild.transform.GetChild(0).GetChild(0) != null && mChild.transform.GetChild(0).GetChild(0).name == "FlowLayout"){
                    obj.transform.SetParent(mChild.transform.GetChild(0).GetChild(0));
                }
                obj.transform.localScale = Vector3.one;
            }
            mChild.GetComponentInChildren<UIFlow>().Reposition();
        }else{ //no data
            return;
        }

        //set parent
        UIWidget w1 = transform.GetComponent<UIWidget>();
        // Parenting under this row makes the corner below, which is in this row's local space, the
        // local position. SetParent keeps world position by default, so the later move to the
        // overlay panel leaves the drop-down at that corner.
        mChild.transform.SetParent(this.transform);
        mChild.transform.localScale = Vector3.one;
        
        //set position (LocalCorners array index 0~4:LB,LT,RT,RB,Center)
        if(position == Position.RightBottom){
            mChild.transform.localPosition = w1.localCorners[3];
        }else if(position == Position.RightTop){
            mChild.transform.localPosition = w1.localCorners[2];
        }else if(position == Position.LeftBottom){
            mChild.transform.localPosition = w1.localCorners[0];
        }
        
        //set parent to the panel of overlay
        mChild.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        
        //init callback from child
        popUpList = mChild.GetComponent<SBPopUpList>();
        // Clicks inside the drop-down, with or without history, are routed to this row's handlers.
        popUpList.onClickItem += OnClickItem;
        popUpList.onClickItemWithHistory += OnClickSubItemWithHistory;
    }
    
    public override void init() {
        UILabel l = transform.Find("name").GetComponent<UILabel>();
        //get original Text
        if(originalText == null){
            // The original text is captured only once, so repeated init calls keep it without
            // dots. For example, "Arrow" with isOpenDialog stays "Arrow" as the original, and the
            // label reads "Arrow...".
            originalText = l.text;
        }
        
        // Rows with a named prefab or any sub items count as having a child and skip the "..."
        // suffix.
        if(subPopUpListPreFabName != string.Empty || subItems.Count != 0){
            hasChild = true;
        }else if(isOpenDialog){
            l = transform.Find("name").GetComponent<UILabel>();
            l.text = originalText + "...";
        }
        
        if(isDisable){
            disable();
        }
    } 
}
