/*
 * Builds the keyboard-shortcut preferences page and edits a working copy of the key bindings until
 * the preferences window confirms. Start copies the manager's key-to-command map into a local map,
 * derives a command-to-key map, then builds one collapsible family widget per family with one row
 * per command. CheckIsValid, UpdateShortcut and RemoveShortcut change only the local maps and the
 * row widgets; they also show a warning when a key is taken from another command and flag the
 * window as changed. On OK, HandleApplyChanges passes the whole local key map to the manager, but
 * only if some command was touched. Clicking the command name in the warning scrolls the list to
 * that command's row.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ins_Preferences_Input : MonoBehaviour
{
    public static Ins_Preferences_Input Current;
    public Transform m_flowlayoutTr;
    public UIScrollView m_ScrollView;
    public UILabel m_warningLabel;
    public UILabel m_messageLabel;
    public SBButton m_setToDefaultButton;
    public UISprite m_clickableAreaSpriteOnWarningMsg;
    public UIEventListener m_clickableAreaEventListenerOnWarningMsg;
    /// <summary>
    /// Row widget for each command, filled in generateContents; every later lookup of a row by
    /// command goes through this map.
    /// </summary>
    Dictionary<KeyboardShortcutItemT, KeyboardShortcutItem> m_shortcutItemTypeToItem = new Dictionary<KeyboardShortcutItemT, KeyboardShortcutItem>();
    /// <summary>
    /// Family name to its commands, read from the manager; it drives the order and grouping of the
    /// built widgets.
    /// </summary>
    Dictionary<string, List<KeyboardShortcutItemT>> m_cachedShortCutFamilyNametoShortcutItemListDic;
    /// <summary>
    /// Commands touched since the page opened; HandleApplyChanges only checks whether this set is
    /// empty.
    /// </summary>
    HashSet<KeyboardShortcutItemT> m_updatedShortcutItemTSet = new HashSet<KeyboardShortcutItemT>();
    Dictionary<KeyboardShortcutItemT, string> m_shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();
    /// <summary>
    /// Working key-to-command map: each key string is bound to at most one command, and this is the
    /// map handed to the manager on OK.
    /// </summary>
    Dictionary<string, KeyboardShortcutItemT> m_keyStringToShortcutItemDic;
    List<KeyboardShortCutFamilyItem> m_FamiltyItemList = new List<KeyboardShortCutFamilyItem>();
    Dictionary<KeyboardShortCutFamilyItem, List<KeyboardShortcutItem>> m_familyItemToShortItemListDic = new Dictionary<KeyboardShortCutFamilyItem, List<KeyboardShortcutItem>>();
    /// <summary>
    /// Command named in the current warning; HandleClickOverwritedCommand scrolls to its row.
    /// </summary>
    KeyboardShortcutItemT m_lastlyOverwritedCommand;

    //---------------------------------------------------------------------------------------------
    //-- Public Interface
    //-- 
    //---------------------------------------------------------------------------------------------
    public bool CheckIsValid(KeyboardShortcutItemT item, string newKeyString)
    {
        KeyboardShortcutItemT overritedItem;
        if (m_keyStringToShortcutItemDic.TryGetValue(newKeyString, out overritedItem))
        {
            if (overritedItem != item)
            {                
                return false;
            }
        }
        return true;
    }

    public bool RemoveShortcut(KeyboardShortcutItemT item, string prevKeyString)
    {
        // An empty previous key means nothing is bound, so there is nothing to remove and the call
        // counts as a success.
        if (string.IsNullOrEmpty(prevKeyString))
        {            
            return true;
        }

        m_messageLabel.gameObject.SetActive(false);
        m_warningLabel.gameObject.SetActive(false);
        m_keyStringToShortcutItemDic.Remove(prevKeyString);
        // Empty string rather than removal, so the command keeps an entry and its row shows no
        // key.
        m_shortcutItemToKeyStringDic[item] = string.Empty;
        m_shortcutItemTypeToItem[item].UpdateKeyString(string.Empty);
        m_updatedShortcutItemTSet.Add(item);
        if (Ins_PreferencesWindow.Current != null)
        {
            Ins_PreferencesWindow.Current.IsChanged = true;
        }        
        return true;
    }

    public bool UpdateShortcut(KeyboardShortcutItemT item, string prevKeyString, string newKeyString)
    {
        // Re-entering the current key changes nothing and is reported as success.
        if (prevKeyString.Equals(newKeyString))
        {
            return true;
        }
        m_messageLabel.gameObject.SetActive(false);
        KeyboardShortcutItemT overritedItem = KeyboardShortcutItemT.None;
        if (m_keyStringToShortcutItemDic.ContainsKey(newKeyString))
        {
            overritedItem = m_keyStringToShortcutItemDic[newKeyString];
        }
        // Static shortcuts cannot be taken over: a warning is shown, the maps stay as they are and
        // false is returned. The clickable area is hidden because no takeover happened.
        if (overritedItem.IsStaticShortcut() && overritedItem != KeyboardShortcutItemT.None)
        {
            m_warningLabel.gameObject.SetActive(true);
            m_warningLabel.text = "The shortcut is in use by " + overritedItem + ". Please try other key.";
            m_warningLabel.UpdateNGUIText();
            m_clickableAreaSpriteOnWarningMsg.gameObject.SetActive(false);            
            m_lastlyOverwritedCommand = overritedItem;            
            return false;
        }
        else
        {
            // The old key is freed first so that the command ends with only the new key in the key
            // map.
            if (!string.IsNullOrEmpty(prevKeyString))
            {
                m_keyStringToShortcutItemDic.Remove(prevKeyString);
            }
            // A command that loses its key keeps an empty entry and is marked touched. Its row is
            // cleared in HandleShortcutOverwrited.
            if (overritedItem != KeyboardShortcutItemT.None)
            {
                overritedItem = m_keyStringToShortcutItemDic[newKeyString];
                m_shortcutItemToKeyStringDic[overritedItem] = string.Empty;
                m_updatedShortcutItemTSet.Add(overritedItem);
            }           
            m_keyStringToShortcutItemDic[newKeyString] = item;
            m_shortcutItemToKeyStringDic[item] = newKeyString;
            m_updatedShortcutItemTSet.Add(item);
            HandleShortcutOverwrited(item, newKeyString, overritedItem);
            if (Ins_PreferencesWindow.Current != null)
            {
                Ins_PreferencesWindow.Current.IsChanged = true;
            }            
            return true;
        }
    }
    //---------------------------------------------------------------------------------------------
    //-- Private Funcs
    //-- 
    //---------------------------------------------------------------------------------------------
    void initializeData()
    {
        // Copies the manager's bindings entry by entry, so edits here don't reach the manager
        // until HandleApplyChanges.
        m_cachedShortCutFamilyNametoShortcutItemListDic = Ins_KeyboardShortCutManager.current.FamilyNameToCustomShortcutItemListDic;
        m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
        foreach (var item in Ins_KeyboardShortCutManager.current.KeyStringToShortcutItemDic)
        {
            m_keyStringToShortcutItemDic.Add(item.Key, item.Value);
        }
        m_shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();
        foreach (var item in m_keyStringToShortcutItemDic)
        {
            // When several keys map to one command, only the first key seen in enumeration is kept
            // for that command's row.
            if (!m_shortcutItemToKeyStringDic.ContainsKey(item.Value))
            {
                m_shortcutItemToKeyStringDic[item.Value] = item.Key;   
            }
        }
    }
    /// <summary>
    /// Rebuilds the list under the flow layout: a header, then for each family its widget and rows.
    /// Each row's Y_Pos is its offset inside its family, counted from the family widget's own
    /// height. For example, a 30-high family widget with 20-high rows gives Y_Pos 30, 50, 70 and
    /// TotalHeight 90, which is the family's expanded height.
    /// </summary>
    void generateContents()
    {
        NGUITools.DestroyChildren(m_flowlayoutTr);
        m_FamiltyItemList.Clear();
        m_familyItemToShortItemListDic.Clear();

        GameObject obj = GameObject.Instantiate(Resources.Load("UI Elements/KeyboardShortcut/KeyboardShortcutHeaderItem") as GameObject);
        obj.transform.parent = m_flowlayoutTr;
        obj.transform.localScale = Vector3.one;

        int totalHeight = 0;
        foreach (var familyItem in m_cachedShortCutFamilyNametoShortcutItemListDic)
        {
            totalHeight = 0;
            KeyboardShortCutFamilyItem itemFamily = KeyboardShortCutFamilyItem.Instance(familyItem.Key);
            itemFamily.transform.parent = m_flowlayoutTr;
            itemFamily.transform.localScale = Vector3.one;
            // Every collapse or expand tween re-flows the list and refreshes the scroll bounds.
            itemFamily.GetComponent<CollapsableWidget>().onFinishTween += HandleChildCollapsableWidgetTween;
            totalHeight += itemFamily.GetComponent<UIWidget>().height;
            List<KeyboardShortcutItem> listShortcutItem = new List<KeyboardShortcutItem>();
            m_familyItemToShortItemListDic.Add(itemFamily, listShortcutItem);
            foreach (var childItem in familyItem.Value)
            {
                KeyboardShortcutItem shortcutItem = itemFamily.AddItem(childItem, m_shortcutItemToKeyStringDic.ContainsKey(childItem) ?
                    m_shortcutItemToKeyStringDic[childItem] :
                    string.Empty);
                // Dictionary.Add throws on a duplicate key, so a command may appear in only one
                // family list.
                m_shortcutItemTypeToItem.Add(childItem, shortcutItem);
                listShortcutItem.Add(shortcutItem);
                shortcutItem.Y_Pos = totalHeight;
                totalHeight += shortcutItem.GetComponent<UIWidget>().height;
            }
            // Runs after all rows are added, so the stored original height includes them.
            itemFamily.GetComponent<CollapsableWidget>().updateOriginalHeight();
            itemFamily.TotalHeight = totalHeight;
            m_FamiltyItemList.Add(itemFamily);
        }
        // One manual re-layout, because no tween has run yet for the freshly built widgets.
        HandleChildCollapsableWidgetTween(false);
        m_ScrollView.ResetPosition();
    }
    /// <summary>
    /// Re-positions the flow children and recomputes the scroll view's bounds and scrollbars; the
    /// collapsed flag is not used.
    /// </summary>
    void HandleChildCollapsableWidgetTween(bool isCollapsed)
    {
        m_flowlayoutTr.GetComponent<UIFlow>().Reposition();
        m_ScrollView.InvalidateBounds();
        m_ScrollView.UpdateScrollbars();
    }
	
    /// <summary>
    /// Only when the key was taken from a command that has a row is that row cleared and the
    /// warning shown; otherwise any earlier warning is hidden.
    /// </summary>
    void HandleShortcutOverwrited(KeyboardShortcutItemT command, string shortcut, KeyboardShortcutItemT oldCommand)
    {
        if (oldCommand != KeyboardShortcutItemT.None && m_shortcutItemTypeToItem.ContainsKey(oldCommand))
        {
            m_shortcutItemTypeToItem[oldCommand].UpdateKeyString(string.Empty);            
            m_warningLabel.gameObject.SetActive(true);
            m_warningLabel.text = "The shortcut was in use by " + oldCommand + " and is now assigned to " + command;
            m_warningLabel.UpdateNGUIText();
            // Widens the clickable sprite from its left anchor by the printed width of the
            // displaced command's name. This runs after UpdateNGUIText, so the width is measured
            // with the warning label's text settings.
            m_clickableAreaSpriteOnWarningMsg.rightAnchor.absolute = (int)m_clickableAreaSpriteOnWarningMsg.leftAnchor.absolute + (int)NGUIText.CalculatePrintedSize(string.Empty + oldCommand).x;           
            m_lastlyOverwritedCommand = oldCommand;
            m_clickableAreaSpriteOnWarningMsg.gameObject.SetActive(true);
        }
        else
        {
            m_warningLabel.gameObject.SetActive(false);   
        }
    }
    /// <summary>
    /// Subscribed to the preferences window's OK. It sends nothing when no command was touched, so
    /// an unchanged page leaves the manager as it was.
    /// </summary>
    void HandleApplyChanges()
    {
        if (m_updatedShortcutItemTSet.Count == 0)
        {
            return;
        }
        Ins_KeyboardShortCutManager.current.UpdateShortcut(m_keyStringToShortcutItemDic);
    }
    /// <summary>
    /// Computes the scroll offset of the warned command. It starts at 32 and adds the height of
    /// each family before the command's family: the widget height if that family is collapsed, its
    /// TotalHeight if expanded. It then adds the command's Y_Pos and expands its family if needed.
    /// For example, 32 + 90 + 50 = 172 gives 172 / (600 − 400) = 0.86 for a 600-high list in a
    /// 400-high panel.
    /// </summary>
    void HandleClickOverwritedCommand(GameObject obj)
    {
        float destinationScrollHeight = 32;
        for (int i = 0; i < m_FamiltyItemList.Count; i++)
        {
            KeyboardShortCutFamilyItem familyItem = m_FamiltyItemList[i];
            CollapsableWidget familyItemCollapsableItem = familyItem.GetComponent<CollapsableWidget>();
            if (m_familyItemToShortItemListDic[familyItem].Contains(m_shortcutItemTypeToItem[m_lastlyOverwritedCommand]))
            {
                destinationScrollHeight += m_shortcutItemTypeToItem[m_lastlyOverwritedCommand].Y_Pos;
                if (familyItemCollapsableItem.isCollapsed)
                {
                    familyItemCollapsableItem.expand();
                    HandleChildCollapsableWidgetTween(false);
                }
                break;
            }
            else
            {
                if (familyItemCollapsableItem.isCollapsed)
                {
                    destinationScrollHeight += familyItem.GetComponent<UIWidget>().height;
                }
                else
                {
                    destinationScrollHeight += familyItem.TotalHeight;
                }
            }
        }
        m_ScrollView.verticalScrollBar.Set(destinationScrollHeight * 1f / (m_flowlayoutTr.GetComponent<UIFlow>().height - m_ScrollView.GetComponent<UIPanel>().height), true);
    }
    void initEventListener()
    {
        // Reset to defaults replaces both working maps with fresh ones built from the manager's
        // defaults. Commands without a default key get an empty row. Every row is marked touched
        // so that OK always sends the result.
        EventDelegate.Add(m_setToDefaultButton.onClick, delegate()
        {
            m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
            m_shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();
            m_messageLabel.gameObject.SetActive(true);
            m_warningLabel.gameObject.SetActive(false);

            foreach (var item in Ins_KeyboardShortCutManager.current.DefaultKeyStringToShortcutItemDic)
            {
                m_keyStringToShortcutItemDic[item.Key] = item.Value;
                // Unlike initializeData, here a later key overwrites an earlier one for the same
                // command.
                m_shortcutItemToKeyStringDic[item.Value] = item.Key;
            }
            foreach (KeyboardShortcutItemT item in m_shortcutItemTypeToItem.Keys)
            {
                if (m_shortcutItemToKeyStringDic.ContainsKey(item))
                {
                    m_shortcutItemTypeToItem[item].UpdateKeyString(m_shortcutItemToKeyStringDic[item]);
                }
                else
                {
                    m_shortcutItemTypeToItem[item].UpdateKeyString(string.Empty);
                }
                m_updatedShortcutItemTSet.Add(item);
            }

            if (Ins_PreferencesWindow.Current != null)
            {
                Ins_PreferencesWindow.Current.IsChanged = true;
            }            
        });

        m_clickableAreaEventListenerOnWarningMsg.onClick += HandleClickOverwritedCommand;

        m_clickableAreaEventListenerOnWarningMsg.onHover += (GameObject obj, bool isOver) =>
        {
            if (isOver)
            {
                if (MouseCursorManager.Current != null)
                {
                    MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Link);
                }
            }
            else
            {
                MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
            }
        };

        // A static event, so OnDestroy must unsubscribe it, or OK would call into a destroyed
        // page.
        Ins_PreferencesWindow.onOkay += HandleApplyChanges;
    }
    //---------------------------------------------------------------------------------------------
    //-- LyfeCycle Funcs
    //-- 
    //---------------------------------------------------------------------------------------------
    void Start()
    {
        // Data must exist before generateContents, which reads the command-to-key map to fill each
        // row.
        initializeData();
        generateContents();
        initEventListener();
        Current = this;
        m_messageLabel.gameObject.SetActive(false);
    }
	
    void OnDestroy()
    {
        Current = null;
        Ins_PreferencesWindow.onOkay -= HandleApplyChanges;
    }
}
