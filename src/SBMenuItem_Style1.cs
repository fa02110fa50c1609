/*
 * Toolbar sub-menu item that shows or hides its "icon" and "indicator" children and shows enabled
 * labels in white. ShowChild builds a popup either from a custom prefab or from the default one,
 * filled with a Style1 item or separator per subItems entry. Entries are placed under a
 * "FlowLayout" and laid out by UIFlow. The popup is then set at a corner of this item's widget,
 * moved to the overlay panel, and wired to report clicks through this item.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item Style1 : Toolbar SubMenuItem")]
public class SBMenuItem_Style1 : SBMenuItem
{
	#region Function

    /// <summary>
    /// A null spriteName keeps the icon's current sprite.
    /// </summary>
    public void showIcon(bool flag, string spriteName = null)
    {
        if (flag == true)
        {
            transform.Find("icon").gameObject.SetActive(true);
            if (spriteName != null)
            {
                transform.Find("icon").GetComponent<UISprite>().spriteName = spriteName;
            }
        }
        else
        {
            transform.Find("icon").gameObject.SetActive(false);
        }
    }

    public void showIndicator(bool flag)
    {
        if (flag == true)
        {
            transform.Find("indicator").gameObject.SetActive(true);
        }
        else
        {
            transform.Find("indicator").gameObject.SetActive(false);
        }
    }

    public void showShortCutKey(bool flag)
    {
    }

    public override void enable()
    {
        UILabel[] labels = GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels)
        {
            label.color = Color.white;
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

    public void setShortCutkey(string key)
    {
    }


    /// <summary>
    /// Returns at once while a popup is open, so repeated calls create nothing.
    /// </summary>
    public override void ShowChild()
    {
        if (mChild != null)
            return;
        
        SBPopUpList subPopUpList = null;
        // custom prefab
        if (subPopUpListPreFabName != string.Empty)
        {
            // The custom prefab is used as built and needs SBPopUpList on its root for the hookup
            // at the end.
            mChild = GameObject.Instantiate(Resources.Load(subPopUpListPreFabName)) as GameObject;
        }
        // subItem
        else if (subItems.Count != 0)
        {
            mChild = GameObject.Instantiate(Resources.Load(defaultPrefabName)) as GameObject;
            int childWidth = this.transform.GetComponent<UIWidget>().width;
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
                    menuItemPrefab = GameObject.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1")) as GameObject;
                    menuItemPrefab.transform.Find("name").GetComponent<UILabel>().text = subItem.Text;
                    menuItemPrefab.name = subItem.Text;

                    menuItemPrefab.GetComponent<UIWidget>().width = childWidth;

                    if (subItem.IsOpenWindow)
                    {
                        menuItemPrefab.GetComponent<SBMenuItem_Style1>().isOpenDialog = true;    //search window 띄우는 메뉴일 경우 해당 플래그 설정.
                        menuItemPrefab.GetComponent<SBMenuItem_Style1>().OriginalText = subItem.Text + "..."; //original text 설정                        
                    }
                    else
                    {
                        menuItemPrefab.GetComponent<SBMenuItem_Style1>().OriginalText = subItem.Text; //original text 설정
                    }
                    if (subItem.IsDisabled)
                    {
                        // Greying out happens when the new item's init runs.
                        menuItemPrefab.GetComponent<SBMenuItem_Style1>().IsDisable = true;
                    }
                }

                // Items go under a "FlowLayout" that is either the popup's first child or that
                // child's first child; otherwise the item stays unparented.
                if (mChild.transform.GetChild(0).name == "FlowLayout")
                {
                    menuItemPrefab.transform.parent = mChild.transform.GetChild(0);
                }
                else if (mChild.transform.GetChild(0).GetChild(0) != null &&
                    mChild.transform.GetChild(0).GetChild(0).name == "FlowLayout")
                {
                    menuItemPrefab.transform.parent = mChild.transform.GetChild(0).GetChild(0);
                }

                // Reparenting keeps world scale, so local scale is reset here.
                menuItemPrefab.transform.localScale = Vector3.one;
            }

            mChild.GetComponentInChildren<UIFlow>().Reposition();
        }
        else
        {
            return;
        }             

        UIWidget pWidget = this.transform.GetComponent<UIWidget>();        
        // Parenting to this item first puts the corner below in this widget's local space. Moving
        // to "PanelForOverlay" afterwards keeps the world position. NGUI's localCorners run
        // bottom-left, top-left, top-right, bottom-right, so indices 3, 2 and 0 match the enum
        // names.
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

        subPopUpList = mChild.GetComponent<SBPopUpList>();
        // Popup clicks surface through this item's own callbacks, with this item added to the
        // history.
        subPopUpList.onClickItem += OnClickItem;
        subPopUpList.onClickItemWithHistory += OnClickSubItemWithHistory;
        
    }

    /// <summary>
    /// 멤버변수 초기화.
    /// </summary>
    /// 
    public override void init()
    {
        // Unlike the base init, this shows no indicator or shortcut child, so only "name" must
        // exist.
        UILabel label = transform.Find("name").GetComponent<UILabel>();
     
        if (originalText == null)
        {
            originalText = label.text;  //현재 텍스트를 originaltext로 할당
        }

        if (subPopUpListPreFabName != string.Empty || subItems.Count != 0)
        {
            hasChild = true;
        }
        else if (isOpenDialog)
        {
            label = transform.Find("name").GetComponent<UILabel>();
            label.text = originalText + "...";
        }
        else if (shortCutKey != string.Empty)
        {
        }

        if (isDisable)
        {
            disable();
        }
    }
        

    #endregion
}
