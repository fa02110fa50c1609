/*
 * Applies, undoes and redoes one set of property changes across several buffer-exchange items by
 * reflection, with property names as dictionary keys. The constructor reads each named property
 * off each item as that item's old value; redo writes the shared new values onto every item and
 * undo writes each item's own old values back. Both then clear each item's parent step's default
 * camera control info, tell that step its data changed, and notify only the first item in the
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
public class Change_Ins_PageDesign_BufferExchange_Action : Ins_PageDesign_UndoAction
{
    private List<Ins_BufferExchangeItemData> m_DataList;
    private Dictionary<string, object> m_newParamsDic;
    private Dictionary<Ins_BufferExchangeItemData, Dictionary<string, object>> m_oldParamsDic;
    public Change_Ins_PageDesign_BufferExchange_Action(List<Ins_BufferExchangeItemData> dataList, Dictionary<string, object> paramsDic)
    {
        // The list is copied so later changes to the caller's list don't change which items undo
        // and redo touch; the items themselves are shared.
        m_DataList = new List<Ins_BufferExchangeItemData>(dataList);
        m_newParamsDic = paramsDic;
        m_oldParamsDic =
            new Dictionary<Ins_BufferExchangeItemData, Dictionary<string, object>>();
        foreach (Ins_BufferExchangeItemData item in dataList)
        {
            Dictionary<string, object> valOldDic = new Dictionary<string, object>();
            // Add throws if the same item appears twice in the list, since each item is a key.
            m_oldParamsDic.Add(item, valOldDic);
            foreach (KeyValuePair<string, object> val in paramsDic)
            {
                // Each key must name a public property on the item's runtime type; otherwise
                // GetProperty returns null and this line throws.
                valOldDic[val.Key] = item.GetType().GetProperty(val.Key).GetValue(item, new object[] { });
            }
        }
    }

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        foreach (Ins_BufferExchangeItemData item in m_DataList)
        {
            foreach (KeyValuePair<string, object> val in m_oldParamsDic[item])
            {
                item.GetType().GetProperty(val.Key).SetValue(item, val.Value, null);
            }

            if (item.CachedParentStepItemData != null)
            {
                item.CachedParentStepItemData.DefaultCameraControlInfo = null;
                item.CachedParentStepItemData.NotifyStepDataChanged();
            }
        }

        if (m_newParamsDic.ContainsKey("DisplacementDiff"))
        {
            foreach (Ins_BufferExchangeItemData item in m_DataList)
            {
                // Runs after the old values were restored, so DisplacementDiff ends as the negated
                // new value rather than the snapshot: a new value of (1, 2, 0) leaves (-1, -2, 0).
                item.GetType().GetProperty("DisplacementDiff").SetValue(item, -1 * ((Vector3)m_newParamsDic["DisplacementDiff"]), null);
            }
        }

        // Only the first item is notified; an empty list skips both notifications.
        if (m_DataList.Count > 0 && m_newParamsDic.ContainsKey("IsShowArrow"))
        {
            m_DataList[0].NotifyActiveStateChanged();
        }
        if (m_DataList.Count > 0)
        {
            m_DataList[0].NotifyDataChanged();
        }
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        foreach (Ins_BufferExchangeItemData item in m_DataList)
        {
            foreach (KeyValuePair<string, object> val in m_newParamsDic)
            {
                item.GetType().GetProperty(val.Key).SetValue(item, val.Value, null);
            }

            if (item.CachedParentStepItemData != null)
            {
                item.CachedParentStepItemData.DefaultCameraControlInfo = null;
                item.CachedParentStepItemData.NotifyStepDataChanged();
            }
        }

        if (m_DataList.Count > 0 && m_newParamsDic.ContainsKey("IsShowArrow"))
        {
            m_DataList[0].NotifyActiveStateChanged();
        }
        if (m_DataList.Count > 0)
        {
            m_DataList[0].NotifyDataChanged();
        }
    }
}
