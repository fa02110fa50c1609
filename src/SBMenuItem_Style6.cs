/*
 * Drives a menubar menu row with an icon, text, a shortcut label and a sub-menu indicator. init
 * caches these children and takes the label's text as the original text. It marks the row as
 * having a child when a prefab name or sub items exist, matches the indicator to that, hides the
 * icon, fills the shortcut label and greys the row out if it is flagged disabled. ShowChild builds
 * the sub-menu once from a prefab name or from the SBMenuItemInfo list, places it at a corner of
 * this row, moves it to the overlay panel and forwards its clicks here.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item Style6 : Menubar MenuItem")]
public class SBMenuItem_Style6 : SBMenuItem {
    UISprite iconSprite;
    UILabel textLabel;
    UILabel shortCutTextLabel;
    UISprite submenuIndicatorSprite;
    
    bool isShowIcon;
    /// <summary>
    /// Remembered so that enable and disable can restore or hide the indicator without deciding
    /// again whether the row has a child.
    /// </summary>
    bool isShowSubMenuIndicator;
    
    //value is for manipulation by other component
    public string value;
    
    public override string OriginalText {
        get {
            return originalText;
        }
        // Setting the original text also rewrites the label and appends "..." when isOpenDialog is
        // already true, so that flag has to be set first.
        set {
            if(textLabel == null){
                getChildComponents();
            }
            originalText = value;
            if(isOpenDialog){
                textLabel.text = originalText + "...";
            }else{
                textLabel.text = originalText;
            }
        }
    }
    
    public void showIcon(bool flag){
        if(iconSprite == null){
            getChildComponents();
        }
        if(flag){
            iconSprite.gameObject.SetActive(true);
        }else{
            iconSprite.gameObject.SetActive(false);
        }
        isShowIcon = flag;
    }
    
    public void showSubMenuIndicator(bool flag){
        // All four children are looked up together, so a null icon stands for all of them being
        // uncached.
        if(iconSprite == null){
            getChildComponents();
        }
        if(flag){
            submenuIndicatorSprite.gameObject.SetActive(true);
        }else{
            submenuIndicatorSprite.gameObject.SetActive(false);
        }
        isShowSubMenuIndicator = flag;
    }
    
    public void showShortCutKey(bool flag){
        if(iconSprite == null){
            getChildComponents();
        }
        shortCutTextLabel.text = shortCutKey;
    }
    
    public override void enable() {
        UILabel[] childLabels = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in childLabels) {
            // Menubar rows use white labels when enabled, unlike the black of pop-up rows.
            label.color = Color.white;
        }
        GetComponent<BoxCollider>().enabled = true;
        // The indicator is hidden on disable and shown again on enable only for rows that have a
        // sub-menu.
        if(isShowSubMenuIndicator){
            submenuIndicatorSprite.gameObject.SetActive(true);
        }
    }
    
    public override void disable() {
        UILabel[] childLabels = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in childLabels) {
            label.color = Color.gray; //gray
        }
        GetComponent<BoxCollider>().enabled = false;
        if(isShowSubMenuIndicator){
            submenuIndicatorSprite.gameObject.SetActive(false);
        }
    }
    
    public void setShortCutkey(string key) {
    }
    
    public override void ShowChild() {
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
                    obj = (GameObject)GameObject.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style6"));
                    obj.transform.Find("Text").GetComponent<UILabel>().text = info.Text;
                    obj.name = info.Text;
                    obj.GetComponent<UIWidget>().width = w;                 
                    if(info.IsOpenWindow){
                        // isOpenDialog is set before OriginalText so that the setter sees it when
                        // it writes the label.
                        obj.GetComponent<SBMenuItem_Style6>().isOpenDialog = true;
                        obj.GetComponent<SBMenuItem_Style6>().OriginalText = info.Text + "...";
                    }else{
                        obj.GetComponent<SBMenuItem_Style6>().OriginalText = info.Text;
                    }
                    if(info.IsDisabled){
                        // Only disabled entries set IsDisable; the others keep the prefab's
                        // setting.
                        obj.GetComponent<SBMenuItem_Style6>().IsDisable = true;
                    }
                    obj.GetComponent<SBMenuItem_Style6>().mValue = info.Value;
                }
                // A row goes under a "FlowLayout" child, found either as the pop-up's first child
                // or as that child's first child; otherwise it stays unparented.
                if(mChild.transform.GetChild(0).name == "FlowLayout"){
                    obj.transform.SetParent(mChild.transform.GetChild(0));
                } else if(mChild.transform.GetChild(0).GetChild(0) != null && mChild.transform.GetChild(0).GetChild(0).name == "FlowLayout"){
                    obj.transform.SetParent(mChild.transform.GetChild(0).GetChild(0));
                }
                obj.transform.localScale = Vector3.one;
            }
            // Positions all rows in one pass after they have been added.
            mChild.GetComponentInChildren<UIFlow>().Reposition();
        }else{ //no data
            return;
        }

        //set parent
        UIWidget w1 = transform.GetComponent<UIWidget>();
        // Parenting under this row makes the corner below, which is in this row's local space, the
        // local position. SetParent keeps world position by default, so the later move to the
        // overlay panel leaves the sub-menu at that corner.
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
        // Clicks inside the sub-menu, with or without history, are routed to this row's handlers.
        popUpList.onClickItem += OnClickItem;
        popUpList.onClickItemWithHistory += OnClickSubItemWithHistory;
    }
    
    private void getChildComponents() {
        iconSprite = transform.Find("Icon").GetComponent<UISprite>();
        textLabel = transform.Find("Text").GetComponent<UILabel>();
        shortCutTextLabel = transform.Find("ShortCutText").GetComponent<UILabel>();
        submenuIndicatorSprite = transform.Find("SubMenuIndicator").GetComponent<UISprite>();
    }
    
    public override void init() {
        getChildComponents();
        
        //get original Text
        if(originalText == null){
            // The original text is captured only once, so repeated init calls keep it without
            // dots. For example, "Open" with isOpenDialog stays "Open" as the original, and the
            // label reads "Open...".
            originalText = textLabel.text;
        }
        
        if(subPopUpListPreFabName != string.Empty || subItems.Count != 0){
            hasChild = true;
        }else if(isOpenDialog){
            textLabel.text = originalText + "...";
        }
        
        // Runs before the disabled check, so that disable can hide the indicator that was just
        // shown.
        showSubMenuIndicator(hasChild);
        showIcon(false);
        if(shortCutKey != null && !shortCutKey.Equals(string.Empty)){
            showShortCutKey(true);
        }else{
            showShortCutKey(false);
        }
        
        if(isDisable){
            disable();
        }
    }   
}
