/*
 * Drives a pop-up menu row that can open a nested pop-up. init caches the "Text" label and
 * "Indicator" sprite, shows the indicator when a prefab name or sub items exist, and otherwise
 * adds "..." for dialog-opening rows. ShowChild builds the child pop-up once, from a named prefab
 * or by creating a Style4 row or separator for each SBMenuItemInfo entry. It then places the
 * pop-up at a corner of this row, moves it under the overlay panel, raises its panel depths and
 * forwards its clicks to this row's handlers.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item Style4 : PopUpMenu with child")]
public class SBMenuItem_Style4 : SBMenuItem {
    UILabel mainTextLabel;
    UISprite indicatorSprite;
    /// <summary>
    /// When above zero, it replaces this row's own widget width as the width of every child row.
    /// </summary>
    public int childWidth = -1;
    
    public Color BackgroundColor{
        set{
            transform.GetComponent<UIButton>().defaultColor = value;
        }
    }
    
    public string MainText {
        get {
            if(mainTextLabel == null){
                getComponents();
            }
            return mainTextLabel.text;
        }
        
        set {
            if(mainTextLabel == null){
                getComponents();
            }
            mainTextLabel.text = value;
        }
    }
    
    public override void ShowChild() {
        // Only one child pop-up exists at a time; a call while it is open does nothing.
        if(mChild != null)
            return;
        
        // instantiate: select pre-fab
        SBPopUpList popUpList = null;
        if(subPopUpListPreFabName != string.Empty){
            mChild = (GameObject)GameObject.Instantiate(Resources.Load(subPopUpListPreFabName));
            popUpList = mChild.GetComponent<SBPopUpList>();
        }else if(subItems.Count > 0){
            mChild = (GameObject)GameObject.Instantiate(Resources.Load(UseNewPanel ? defaultPrefabName_NewPanel : defaultPrefabName));
            popUpList = mChild.GetComponent<SBPopUpList>();

            //set item widget
            int w = transform.GetComponent<UIWidget>().width;
            if(childWidth > 0){
                w = childWidth;
            }
            popUpList.mWidth = w;
            
            // Keeps each child sprite's depth within its hundred band but moves it into the band
            // above this row's. A row depth of 205 gives band 2, so a sprite at depth 7 becomes
            // 307 and one at 112 becomes 312.
            int parentDepth = base.GetComponent<UIWidget>().depth / 100;
            UISprite[] sprites = mChild.GetComponentsInChildren<UISprite>();
            foreach(UISprite s in sprites){
                s.depth = (parentDepth + 1) * 100 + s.depth % 100;
            }
            
            //child
            foreach(SBMenuItemInfo info in subItems){
                GameObject obj = null;
                if(info.IsSeparator){
                    obj = (GameObject)GameObject.Instantiate(Resources.Load("UI Elements/PopUpList/Separator"));
                    obj.GetComponent<UIWidget>().width = w;
                    obj.GetComponent<UIWidget>().depth = 101;
                } else {
                    obj = (GameObject)GameObject.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style4"));
                    SBMenuItem_Style4 item = obj.GetComponent<SBMenuItem_Style4>();
                    item.OriginalText = info.Text;
                    item.MainText = info.Text;
                    item.mValue = info.Value;
                    obj.name = info.Text;
                    obj.GetComponent<UIWidget>().width = w;
                }
                // A row goes under a child named "FlowLayout", which is either the pop-up's first
                // child or that child's first child; if neither matches, the row is left
                // unparented.
                if(mChild.transform.GetChild(0).name == "FlowLayout"){
                    obj.transform.SetParent(mChild.transform.GetChild(0));
                } else if(mChild.transform.GetChild(0).GetChild(0) != null && mChild.transform.GetChild(0).GetChild(0).name == "FlowLayout"){
                    obj.transform.SetParent(mChild.transform.GetChild(0).GetChild(0));
                }
                obj.transform.localScale = Vector3.one;
                
            }
            // Lays out all rows in one pass after they have been added.
            mChild.GetComponentInChildren<UIFlow>().Reposition();
            popUpList.initialScrollPosItemIndex = this.initialScrollPosItemIndex;
        }else{ //no data
            return;
        }

        //set parent
        UIWidget w1 = transform.GetComponent<UIWidget>();
        if(w1 != null){
            // Parenting under this row first lets the corner below, given in this row's local
            // space, be applied as a local position. The later move to the overlay panel uses
            // SetParent's default of keeping world position, so the pop-up stays at that corner.
            mChild.transform.SetParent(this.transform);
        }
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
        
        // The pop-up's panel goes one above the panel holding this row. With UseNewPanel, its
        // scroll view and scrollbar panels go two and three above, so the scrollbar draws over the
        // list.
        UIPanel panel = mChild.GetComponent<UIPanel>();
        if(panel != null){
            panel.depth = base.GetComponentInParent<UIPanel>().depth + 1;
        }
        
        if(UseNewPanel){
            Transform scrollView = mChild.transform.Find("Scroll View");
            if(scrollView != null){
                panel = scrollView.GetComponent<UIPanel>();
                if(panel != null){
                    panel.depth = base.GetComponentInParent<UIPanel>().depth + 2;
                }
            }
            Transform scrollbarPanel = mChild.transform.Find("PanelForScrollBar");
            if(scrollbarPanel != null){
                panel = scrollbarPanel.GetComponent<UIPanel>();
                if(panel != null){
                    panel.depth = base.GetComponentInParent<UIPanel>().depth + 3;
                }
            }
        }
        //init callback from child
        popUpList.onClickItem += OnClickItem;
        // Together with the line above, routes plain clicks and history-carrying clicks from the
        // child pop-up to this row's handlers.
        popUpList.onClickItemWithHistory += OnClickSubItemWithHistory;
    }
    
    
    public override void enable() {
        UILabel[] childLabels = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in childLabels) {
            label.color = Color.black;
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


    public override void init() {
        getComponents();
        
        // The original text is captured only once, so a repeated init does not stack dots. For
        // example, "Save" with isOpenDialog stays "Save" as the original, and the label reads
        // "Save..." each time.
        if(originalText == null){
            originalText = mainTextLabel.text;
        }
        
        // A row with a named prefab or any sub items counts as having a child and never gets the
        // "..." suffix, even when isOpenDialog is set.
        if(subPopUpListPreFabName != string.Empty || subItems.Count > 0){
            if(indicatorSprite != null){
                indicatorSprite.gameObject.SetActive(true);
            }
            hasChild = true;
        }else if(isOpenDialog){
            mainTextLabel.text = originalText + "...";
        }
    }
    
    private void getComponents(){
        mainTextLabel = transform.Find("Text").GetComponent<UILabel>();
        indicatorSprite = transform.Find("Indicator").GetComponent<UISprite>();
    }
}
