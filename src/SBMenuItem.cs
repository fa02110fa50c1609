/*
 * Abstract base for NGUI menu items, holding their flags, sub-item list, sub-popup reference and
 * click and hover callbacks. Start calls init. init keeps the label's text as originalText and
 * marks the item as having a sub-popup, appends "..." for dialog items, or shows a shortcut key. A
 * click raises onClickItem, then onClickItemWithHistory with a list holding only this item. A
 * sub-popup reports back through OnClickItem and OnClickSubItemWithHistory, and mChild holds that
 * popup until HideChild or OnDestroy destroys it.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("SB/Menu Item")]
public abstract class SBMenuItem : MonoBehaviour
{
    #region Declare
    
    /// <summary>
    /// Picks the corner of the item's widget where a subclass's ShowChild places the sub-popup.
    /// </summary>
    public enum Position
    {
        RightTop,
        RightBottom,
        LeftBottom,
    }

    public delegate void SBMenuItemDelegate(SBMenuItem menuItem);
    public delegate void SBMenuItemListDelegate(List<SBMenuItem> menuItem);
    public delegate void SBMenuItemBoolDelegate(SBMenuItem menuItem, bool isOver);
    #endregion


    #region Class Members
    protected bool isDisable = false;    // disable flag
    public bool isOpenDialog = false;    //search flag
    protected bool hasChild = false;     // subpoplist flag

    /// <summary>
    /// The open sub-popup, or null; isExpandingChild reports on it.
    /// </summary>
    protected GameObject mChild;         //instance of subpoplist
    public Position position = SBMenuItem.Position.RightBottom;
    public string subPopUpListPreFabName = string.Empty;

    public List<SBMenuItemInfo> subItems = new List<SBMenuItemInfo>();
    public string shortCutKey = string.Empty;

    /// <summary>
    /// Stays null until set or until init copies the label text, so a value assigned before Start
    /// is kept.
    /// </summary>
    protected string originalText = null;   
    public string mValue = null;
    public object mData = null;

    public SBMenuItemDelegate onClickItem; 
    public SBMenuItemListDelegate onClickItemWithHistory;
    public SBMenuItemBoolDelegate onHoverItem;

    public bool UseNewPanel = false;
    protected string defaultPrefabName = "UI Elements/PopUpList/PopUpList";
    protected string defaultPrefabName_NewPanel = "UI Elements/PopUpList/PopUpListWithPanel";

    public int initialScrollPosItemIndex = -1;
    #endregion


    #region Property
    /// <summary>
    /// The setter only stores the flag; labels and collider change when init runs or when disable
    /// or enable is called.
    /// </summary>
    public bool IsDisable
    {
        set
        {
            isDisable = value;            
        }

        get
        {
            return isDisable;
        }
    }

    public bool HasChild
    {
        get
        {
            return hasChild;
        }
    }

    public bool isExpandingChild
    {
        get
        {
            return mChild != null;
        }
    }

    public virtual string SpriteName
    {
        get
        {
            if (GetComponentInChildren<UISprite>() != null)
            {
                return GetComponentInChildren<UISprite>().spriteName;
            }
            return null;
        }
    }

    public virtual string OriginalText
    {
        get
        {
            return originalText;
        }
        set
        {
            originalText = value;
        }
    }
    #endregion


    #region Unity Event Callback
    void Start()
    {
        init();
    }

    /// <summary>
    /// NGUI sends OnClick to the collider's object. onClickItem listeners hear first, then
    /// onClickItemWithHistory.
    /// </summary>
    protected virtual void OnClick()
    {
        OnClickItem(this);

        //히스토리를 전달할 필요 없을때(직접 OnClick에서 호출할때는 상단메뉴 등 sub가 아닌경우이므로 히스토리는 자기 자신만 들어있다.)
        if (onClickItemWithHistory != null)
        {
            List<SBMenuItem> menuHistory = new List<SBMenuItem>();
            menuHistory.Add(this);
            onClickItemWithHistory(menuHistory);
        }
    }

    void OnHover(bool isOver)
    {
        if (onHoverItem != null)
        {
            onHoverItem(this, isOver);
        }
        
    }

    #endregion
    
    #region Function
    /// <summary>
    /// disable 에서 enable로 전환시 보여야하는 아이템들은 enable 해준후 보여줘야한다.
    /// </summary>
    public virtual void enable()
    {
        UILabel[] labels = GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels)
        {
            label.color = Color.black;
        }
        GetComponent<BoxCollider>().enabled = true;
    }

    public virtual void disable()
    {
        UILabel[] labels = GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels)
        {
            label.color = Color.gray;
        }
        GetComponent<BoxCollider>().enabled = false;
    }

    public virtual void ShowChild() { }
    protected void OnClickItem(SBMenuItem item)
    {
        if (onClickItem != null)
        {
            onClickItem(item);
        }
    }
    /// <summary>
    /// Appends this item before forwarding, so at each level the list runs from the clicked leaf up
    /// toward the top item. With no listener, the list is left unchanged.
    /// </summary>
    protected void OnClickSubItemWithHistory(List<SBMenuItem> itemHistory)
    {
        if (onClickItemWithHistory != null)
        {            
            itemHistory.Add(this);
            onClickItemWithHistory(itemHistory);
        }
    }
    /// <summary>
    /// Destroy is deferred to the end of the frame, so isExpandingChild stays true until then.
    /// </summary>
    public void HideChild()
    {
        if (mChild != null)
        {
            Destroy(mChild);
        }
    }

    void OnDestroy()
    {
        if (mChild != null)
        {
            Destroy(mChild);
        }
    }


    /// <summary>
    /// 멤버변수 초기화.
    /// </summary>
    /// 
    public virtual void init()
    {
        // Expects a child named "name" with a UILabel; the branches below also look for an
        // "indicator" child.
        UILabel label = transform.Find("name").GetComponent<UILabel>();

        if (originalText == null)
        {
            originalText = label.text;  //현재 텍스트를 originaltext로 할당
        }
               
        // Only the first matching case applies, so an item with a sub-popup never gets the dialog
        // suffix or shortcut key.
        if (subPopUpListPreFabName != string.Empty || subItems.Count != 0)
        {
            UISprite sprite = transform.Find("indicator").Find("indicatoricon").GetComponent<UISprite>();
            sprite.gameObject.SetActive(true);
            hasChild = true;
        }         
        else if (isOpenDialog)
        {
            label = transform.Find("name").GetComponent<UILabel>();
            label.text = originalText + "...";
        }
        else if (shortCutKey != string.Empty)
        {
            transform.Find("indicator").Find("shortcutkey").gameObject.SetActive(true);
        }

        if (isDisable)
        {
            disable();
        }
    }
    #endregion
}
