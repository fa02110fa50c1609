/*
 * Popup menu item whose main label, indicator and check sprite are assigned in the inspector. The
 * checked state is the check sprite's active flag. ShowChild works like the Style1 item's, but
 * sub-items use the childWidth override, the popup receives that width as mWidth, and each entry's
 * Value is copied to the new item's mValue. init shows the indicator when there is a sub-popup.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item TextWithCheckBox : PopUpMenu with child")]
public class SBMenuItem_Style_TextWithCheckBox : SBMenuItem
{
    public UILabel mainTextLabel;
    public UISprite indicatorSprite;
    public UISprite checkSprite;

    /// <summary>
    /// A value of 0 or less makes sub-items as wide as this item; a positive value overrides that
    /// width.
    /// </summary>
    public int childWidth = -1;

    #region Property
    public bool IsChecked
    {
        get
        {
            // Reads the sprite's own active flag, not whether it is visible in the hierarchy.
            return checkSprite.gameObject.activeSelf;
        }

        set
        {
            checkSprite.gameObject.SetActive(value);
        }
    }

    public Color BackgroundColor  
    {
        set
        {
            // Requires a UIButton on this object; only its default colour changes.
            transform.GetComponent<UIButton>().defaultColor = value;
        }       
    }

    public string MainText
    {
        get
        {
            return mainTextLabel.text;
        }

        set
        {
            mainTextLabel.text = value;
        }
    }

	
    #endregion

    #region Function

    public override void ShowChild()
    {

		 
	if (mChild != null)
            return;
        
        SBPopUpList subPopUpList = null;
        // custom prefab
        if (subPopUpListPreFabName != string.Empty)
        {
            mChild = GameObject.Instantiate(Resources.Load(subPopUpListPreFabName)) as GameObject;
            subPopUpList = mChild.GetComponent<SBPopUpList>();
        }
        // subItem
        else if (subItems.Count != 0)
        {

            mChild = GameObject.Instantiate(Resources.Load(defaultPrefabName)) as GameObject;
           
            subPopUpList = mChild.GetComponent<SBPopUpList>();
            // Example: with the field at 200, the items and popup are 200 wide; at -1, this item's
            // widget width (say 150) is used instead.
            int childWidth = this.transform.GetComponent<UIWidget>().width;
            if (this.childWidth > 0)
            {
                childWidth = this.childWidth;
            }
            subPopUpList.mWidth = childWidth;
            foreach (SBMenuItemInfo subItem in subItems)
            {
                GameObject menuItemPrefab = null;

                if (subItem.IsSeparator)
                {
                    menuItemPrefab = GameObject.Instantiate(Resources.Load("UI Elements/PopUpList/Separator")) as GameObject;
                    menuItemPrefab.GetComponent<UIWidget>().width = childWidth;
                    menuItemPrefab.GetComponent<UIWidget>().depth = 101;
                }
                else
                {
                    menuItemPrefab = GameObject.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style_TextWithCheckBox")) as GameObject;
                    // Each entry is filled through the prefab's SBMenuItem_Style4 component with
                    // text, original text, and the entry's Value as mValue.
                    SBMenuItem_Style4 menuItem = menuItemPrefab.GetComponent<SBMenuItem_Style4>();
                    menuItem.OriginalText = subItem.Text;
                    menuItem.MainText = subItem.Text;
                    menuItem.mValue = subItem.Value;
                    menuItemPrefab.name = subItem.Text;

                    menuItemPrefab.GetComponent<UIWidget>().width = childWidth;
                }

                // Items go under the first child or its first child named "FlowLayout"; otherwise
                // they stay unparented.
                if (mChild.transform.GetChild(0).name == "FlowLayout")
                {
                    menuItemPrefab.transform.parent = mChild.transform.GetChild(0);
                }
                else if (mChild.transform.GetChild(0).GetChild(0) != null &&
                    mChild.transform.GetChild(0).GetChild(0).name == "FlowLayout")
                {
                    menuItemPrefab.transform.parent = mChild.transform.GetChild(0).GetChild(0);
                }

                menuItemPrefab.transform.localScale = Vector3.one;
            }

            mChild.GetComponentInChildren<UIFlow>().Reposition();
        }
        else
        {
            return;
        }

        UIWidget pWidget = this.transform.GetComponent<UIWidget>();
        // Placed at the chosen corner in this item's space, then moved under "PanelForOverlay"
        // keeping its world position.
        mChild.transform.parent = this.transform;

        mChild.transform.localScale = Vector3.one;
        if (position == SBMenuItem.Position.RightBottom)
        {
            mChild.transform.localPosition = pWidget.localCorners[3];
        }
        else if (position == SBMenuItem.Position.RightTop)
        {
            mChild.transform.localPosition = pWidget.localCorners[2];
        }
        else if (position == SBMenuItem.Position.LeftBottom)
        {
            mChild.transform.localPosition = pWidget.localCorners[0];
        }


        mChild.transform.parent = GameObject.Find("PanelForOverlay").transform;

        
        // Popup clicks come back through this item's callbacks, which extend the history.
        subPopUpList.onClickItem += OnClickItem;
        subPopUpList.onClickItemWithHistory += OnClickSubItemWithHistory;
        
    }

    public override void enable()
    {
        UILabel[] labels = GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels)
        {
            label.color = Color.black;
        }
        GetComponent<BoxCollider>().enabled = true;
    }

    public override void disable()
    {
        UILabel[] labels = GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels)
        {
            label.color = Color.gray;
        }
        GetComponent<BoxCollider>().enabled = false;
    }

    /// <summary>
    /// 멤버변수 초기화.
    /// </summary>
    /// 
 
    public override void init()
    {
        // Uses the inspector-assigned label and indicator rather than finding children by name.
        if (originalText == null)
        {
            originalText = mainTextLabel.text;  //현재 텍스트를 originaltext로 할당
        }

        if (subPopUpListPreFabName != string.Empty || subItems.Count != 0)
        {
            indicatorSprite.gameObject.SetActive(true);
            hasChild = true;
        }
        else if (isOpenDialog)
        {
            mainTextLabel.text = originalText + "...";
        }
        else if (shortCutKey != string.Empty)
        {
        }
    }
        

    #endregion
}
