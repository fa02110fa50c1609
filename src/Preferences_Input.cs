/*
 * Edits keyboard shortcuts in a preferences panel on a local copy of the shortcut manager's key
 * bindings, and hands them back only when the preferences window reports OK. Start copies the
 * bindings into two maps, one from key string to command and one from command to key string. It
 * then builds one collapsible family group per family with one row per command, and wires the
 * reset button, the warning link and the OK handler. The public methods keep both maps and the
 * rows in step, record each touched command and flag the window as changed. After an overwrite,
 * clicking the warning text scrolls to and expands the row that lost its key.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class Preferences_Input : MonoBehaviour
{

    public static Preferences_Input Current = null;
    #region unity objects
    public Transform m_flowlayoutTr;
    public UIScrollView m_ScrollView;
    public UILabel m_warningLabel;
    public UILabel m_messageLabel;
    public SBButton m_setToDefaultButton;
    public UISprite m_clickableAreaSpriteOnWarningMsg;
    public UIEventListener m_clickableAreaEventListenerOnWarningMsg;

    #endregion


    #region runtime data    
    /// <summary>
    /// Family name to the commands listed under it, in the order the groups and rows are built.
    /// </summary>
    Dictionary<string, List<KeyboardShortcutItemT>> m_cachedShortCutFamilyNametoShortcutItemListDic;
    /// <summary>
    /// One row per command, filled by generateContents; each command may appear in only one family,
    /// because Add throws on a repeated key.
    /// </summary>
    Dictionary<KeyboardShortcutItemT, KeyboardShortcutItem> m_shortcutItemTypeToItem = new Dictionary<KeyboardShortcutItemT, KeyboardShortcutItem>();
    /// <summary>
    /// Commands changed since load; HandleApplyChanges does nothing while this is empty.
    /// </summary>
    HashSet<KeyboardShortcutItemT> m_updatedShortcutItemTSet = new HashSet<KeyboardShortcutItemT>();
    /// <summary>
    /// Kept as the inverse of the map below: a key string bound to a command here has that command
    /// mapped back to it there, while an unbound command maps to the empty string or is absent.
    /// </summary>
    Dictionary<string, KeyboardShortcutItemT> m_keyStringToShortcutItemDic;
    Dictionary<KeyboardShortcutItemT, string> m_shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();

    List<KeyboardShortCutFamilyItem> m_FamiltyItemList = new List<KeyboardShortCutFamilyItem>();

    Dictionary<KeyboardShortCutFamilyItem, List<KeyboardShortcutItem>> m_familyItemToShortItemListDic = new Dictionary<KeyboardShortCutFamilyItem, List<KeyboardShortcutItem>>();
    /// <summary>
    /// Command named in the last warning; HandleClickOverwritedCommand scrolls to its row.
    /// </summary>
    KeyboardShortcutItemT m_lastlyOverwritedCommand;

    #endregion

    #region interactions

    /// <summary>
    /// Returns false only when newKeyString is already bound to a different command; a free key, or
    /// the key this command already holds, is accepted. Nothing is changed here.
    /// </summary>
    public bool CheckIsValid(KeyboardShortcutItemT item, string newKeyString)
    {
        KeyboardShortcutItemT existedItem;
        if (m_keyStringToShortcutItemDic.TryGetValue(newKeyString, out existedItem))
        {
            if (existedItem != item)
            {
                return false;
            }
        }
        
        return true;
    }    

    public bool RemoveShortcut(KeyboardShortcutItemT item, string prevKeyString)
    {
        // An empty previous key means the command had no binding, so nothing is removed and
        // nothing is marked changed.
        if(string.IsNullOrEmpty(prevKeyString)) {
            return true;
        }
        m_messageLabel.gameObject.SetActive(false);
        m_warningLabel.gameObject.SetActive(false);
        m_keyStringToShortcutItemDic.Remove(prevKeyString);
        m_shortcutItemToKeyStringDic[item] = string.Empty;

        m_shortcutItemTypeToItem[item].UpdateKeyString(string.Empty);        


        // Marking the command updated lets the OK handler pass the maps on even when the only
        // change is a removal.
        m_updatedShortcutItemTSet.Add(item);
        if(PreferencesWindow.Current != null) PreferencesWindow.Current.IsChanged = true;

        return true;
    }

    public bool UpdateShortcut(KeyboardShortcutItemT item, string prevKeyString, string newKeyString)
    {
        // Rebinding to the same key reports success without hiding labels or flagging a change.
        if(prevKeyString.Equals(newKeyString)) {
			return true;
		}        

        m_messageLabel.gameObject.SetActive(false);
        KeyboardShortcutItemT overwitedItem = KeyboardShortcutItemT.None;
        // None means the new key is free; otherwise overwitedItem is the command currently holding
        // it.
        if (m_keyStringToShortcutItemDic.ContainsKey(newKeyString))
        {
            overwitedItem = m_keyStringToShortcutItemDic[newKeyString];
        }

        // A key held by a static shortcut cannot be taken: nothing changes, the warning names the
        // holder and false is returned. The clickable link area is hidden, so this message offers
        // no scroll-to-row click.
        if(overwitedItem.IsStaticShortcut() && overwitedItem != KeyboardShortcutItemT.None) {
            m_warningLabel.gameObject.SetActive(true);
            m_warningLabel.text = "The shortcut is in use by " + overwitedItem + ". Please try other key.";
            m_warningLabel.UpdateNGUIText();
            m_clickableAreaSpriteOnWarningMsg.gameObject.SetActive(false);
            m_lastlyOverwritedCommand = overwitedItem;
            return false;
        }

        // Example of an accepted key: Save moves from Ctrl+S to Ctrl+O, which Open holds. Ctrl+S
        // is dropped, Open's reverse entry becomes empty and is marked updated, and Ctrl+O maps to
        // Save both ways. Save is marked updated, and HandleShortcutOverwrited clears Open's row
        // and shows the warning.
        if (!string.IsNullOrEmpty(prevKeyString))
        {
            m_keyStringToShortcutItemDic.Remove(prevKeyString);            
        }
        if (overwitedItem != KeyboardShortcutItemT.None)
        {
            overwitedItem = m_keyStringToShortcutItemDic[newKeyString];
            m_shortcutItemToKeyStringDic[overwitedItem] = string.Empty;
            m_updatedShortcutItemTSet.Add(overwitedItem);
        }
        m_keyStringToShortcutItemDic[newKeyString] = item;
        m_shortcutItemToKeyStringDic[item] = newKeyString;

        m_updatedShortcutItemTSet.Add(item);

        HandleShortcutOverwrited(item, newKeyString, overwitedItem);
        if(PreferencesWindow.Current != null) PreferencesWindow.Current.IsChanged = true;

        return true;
    }
    #endregion

    #region 
    void initializeData()
    {
        m_cachedShortCutFamilyNametoShortcutItemListDic = KeyboardShortCutManager.current.FamilyNameToCustomShortcutItemListDic;

        // The key bindings are copied entry by entry into maps owned by this panel, so edits stay
        // local until HandleApplyChanges.
        m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
        foreach (var item in KeyboardShortCutManager.current.KeyStringToShortcutItemDic)
        {
            m_keyStringToShortcutItemDic.Add(item.Key, item.Value);
        }

        m_shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();
        foreach (var item in m_keyStringToShortcutItemDic)
        {
            // If a command has several key strings, only the first one enumerated is kept in the
            // reverse map, and that is the one its row shows.
            if (!m_shortcutItemToKeyStringDic.ContainsKey(item.Value))
            {
                m_shortcutItemToKeyStringDic[item.Value] = item.Key;
            }
        }
    }

    void generateContents()
    {

        // Old rows and family groups are destroyed and the lists that point at them cleared before
        // new ones are created.
        NGUITools.DestroyChildren(m_flowlayoutTr);
        m_FamiltyItemList.Clear();
        m_familyItemToShortItemListDic.Clear();

        GameObject headerObj = (GameObject)GameObject.Instantiate(Resources.Load("UI Elements/KeyboardShortcut/KeyboardShortcutHeaderItem") as GameObject);
        headerObj.transform.SetParent(m_flowlayoutTr);
        headerObj.transform.localScale = Vector3.one;

        int curIndex = 0;
        foreach (var familyNameToKeystringItemPair in m_cachedShortCutFamilyNametoShortcutItemListDic)
        {
            // curIndex measures downward from the top of the current family group, starting below
            // its header. With a 40-pixel header and three 30-pixel rows, the rows get Y_Pos 40,
            // 70 and 100 and TotalHeight becomes 130.
            curIndex = 0;

            KeyboardShortCutFamilyItem familyItem = KeyboardShortCutFamilyItem.Instance(familyNameToKeystringItemPair.Key);
            familyItem.transform.SetParent(m_flowlayoutTr);
            familyItem.transform.localScale = Vector3.one;
            // Each expand or collapse re-flows the layout and refreshes the scroll bars through
            // HandleChildCollapsableWidgetTween.
            familyItem.GetComponent<CollapsableWidget>().onFinishTween += HandleChildCollapsableWidgetTween;
            curIndex += familyItem.GetComponent<UIWidget>().height;

            List<KeyboardShortcutItem> itemList = new List<KeyboardShortcutItem>();
            m_familyItemToShortItemListDic.Add(familyItem, itemList);

            foreach (var item in familyNameToKeystringItemPair.Value)
            {
                // Commands with no binding get an empty key string for their row.
                KeyboardShortcutItem dataItem = familyItem.AddItem(item, ((m_shortcutItemToKeyStringDic.ContainsKey(item)) ? m_shortcutItemToKeyStringDic[item] : string.Empty));
                m_shortcutItemTypeToItem.Add(item, dataItem);
                itemList.Add(dataItem);

                dataItem.Y_Pos = curIndex;
                curIndex += dataItem.GetComponent<UIWidget>().height;
            }

            familyItem.GetComponent<CollapsableWidget>().updateOriginalHeight();
            familyItem.TotalHeight = curIndex;

            m_FamiltyItemList.Add(familyItem);
        }

        // Runs the re-flow once after all groups exist so the scroll view's bounds and scroll bars
        // match the new content.
        HandleChildCollapsableWidgetTween(false);//do this for scrollbar

        m_ScrollView.ResetPosition();
    }

    void HandleChildCollapsableWidgetTween(bool isCollapsed)
    {
        // The flow layout is repositioned first so the bounds recomputed next reflect the current
        // group heights.
        m_flowlayoutTr.GetComponent<UIFlow>().Reposition();
        m_ScrollView.InvalidateBounds();
        m_ScrollView.UpdateScrollbars();
    }


    void HandleShortcutOverwrited(KeyboardShortcutItemT command, string shortcut, KeyboardShortcutItemT oldCommand)
    {
        // oldCommand is None when the new key was free; then any earlier warning is hidden.
        if (oldCommand != KeyboardShortcutItemT.None)
        {
            m_shortcutItemTypeToItem[oldCommand].UpdateKeyString(string.Empty);

            m_warningLabel.gameObject.SetActive(true);
            m_warningLabel.text = "The shortcut was in use by " + oldCommand + " and is now assigned to " + command;
            m_warningLabel.UpdateNGUIText();
            // UpdateNGUIText comes first so CalculatePrintedSize measures the command name with
            // this label's text settings; the clickable sprite's right edge is then placed that
            // many pixels past its left edge.
            m_clickableAreaSpriteOnWarningMsg.rightAnchor.absolute = m_clickableAreaSpriteOnWarningMsg.leftAnchor.absolute + (int)NGUIText.CalculatePrintedSize("" + oldCommand).x;
            m_lastlyOverwritedCommand = oldCommand;
            m_clickableAreaSpriteOnWarningMsg.gameObject.SetActive(true);
        }
        else
        {
            m_warningLabel.gameObject.SetActive(false);
        }

    }

    void HandleApplyChanges()
    {       
        // With no touched command the manager is left alone; otherwise the whole local key map is
        // passed to it in one call, not just the changed entries.
        if(m_updatedShortcutItemTSet.Count == 0) {
            return;
        }

        KeyboardShortCutManager.current.UpdateShortcut(m_keyStringToShortcutItemDic);
    }



    void HandleClickOverwritedCommand(GameObject obj)
    {
        // tot accumulates the pixel offset of the target row from the top of the content, starting
        // from a fixed 32.
        int tot = 32;
        for (int i = 0; i < m_FamiltyItemList.Count; i++)
        {
            KeyboardShortCutFamilyItem familyItem = m_FamiltyItemList[i];
            CollapsableWidget widget = familyItem.GetComponent<CollapsableWidget>();
            // Groups are walked in display order. Each group above the target adds its header
            // height if collapsed, or its full TotalHeight if expanded. The target group adds the
            // row's Y_Pos and is expanded if needed.
            if (m_familyItemToShortItemListDic[familyItem].Contains(m_shortcutItemTypeToItem[m_lastlyOverwritedCommand]))
            {
                tot += m_shortcutItemTypeToItem[m_lastlyOverwritedCommand].Y_Pos;
                if (widget.isCollapsed)
                {
                    widget.expand();
                    HandleChildCollapsableWidgetTween(false);
                }
                break;
            }
            else
            {
                if (widget.isCollapsed)
                {
                    tot += familyItem.GetComponent<UIWidget>().height;
                }
                else
                {
                    tot += familyItem.TotalHeight;
                }
            }
        }

        // The offset is divided by the scrollable distance, content height minus panel height, to
        // get the scroll bar value: with tot 232, content 1000 and panel 400 it is 232 / 600,
        // about 0.39.
        m_ScrollView.verticalScrollBar.Set(tot * 1.0f / (m_flowlayoutTr.GetComponent<UIFlow>().height - m_ScrollView.GetComponent<UIPanel>().height), true);
    }

    #endregion
    void initEventListener()
    {
        EventDelegate.Add(m_setToDefaultButton.onClick, () =>
        {
            // Reset builds fresh maps from the manager's defaults; unlike initializeData, a
            // command with several default keys ends up mapped to the last one enumerated.
            m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
            m_shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();
            m_messageLabel.gameObject.SetActive(true);
            m_warningLabel.gameObject.SetActive(false);
            foreach(var item in KeyboardShortCutManager.current.DefaultKeyStringToShortcutItemDic) {
                m_keyStringToShortcutItemDic[item.Key] = item.Value;
                m_shortcutItemToKeyStringDic[item.Value] = item.Key;
            }

            // Every row is refreshed and every command marked updated, so pressing OK passes the
            // defaults on even for commands that did not change.
            foreach (var item in m_shortcutItemTypeToItem.Keys)
            {
                if(m_shortcutItemToKeyStringDic.ContainsKey(item)) {
                    m_shortcutItemTypeToItem[item].UpdateKeyString(m_shortcutItemToKeyStringDic[item]);
                }
                else {
                    m_shortcutItemTypeToItem[item].UpdateKeyString(string.Empty);
                }
                
                m_updatedShortcutItemTSet.Add(item);
            }
            if(PreferencesWindow.Current != null) PreferencesWindow.Current.IsChanged = true;
        });

        m_clickableAreaEventListenerOnWarningMsg.onClick += HandleClickOverwritedCommand;
        m_clickableAreaEventListenerOnWarningMsg.onHover += (obj, isOver) =>
        {
            if (isOver)
            {
                if (MouseCursorManager.Current != null) MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Link);
            }
            else
            {
                MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
            }
        };
        // onOkay is static, so OnDestroy must remove this handler.
        PreferencesWindow.onOkay += HandleApplyChanges;
    }

    // Use this for initialization
    void Start()
    {
        // The maps must exist before generateContents reads them for row text, and Current is set
        // only after everything is built.
        initializeData();
        generateContents();
        initEventListener();
        Current = this;
        m_messageLabel.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        Current = null;
        PreferencesWindow.onOkay -= HandleApplyChanges;
    }
}
