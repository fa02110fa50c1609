/*
 * Applies one set of named property values to several arrow items and can put the previous values
 * back. The constructor takes the arrow data out of each buffer item, then uses reflection to read
 * the current value of every property named in the parameter dictionary. Redo writes the new
 * values and undo writes the saved ones, both after applying the current selection's meta data.
 */
using System.Collections.Generic;

// 修改箭头参数
public class Change_Ins_PageDesign_Arrow_Action : Ins_PageDesign_UndoAction
{
    // 数据文件集合
    private List<Ins_ArrowItemData> m_DataList = null;

    // 修改的属性变化字典
    private Dictionary<string, object> m_newParamsDic = null;

    // 之前的属性(Undo用)
    private Dictionary<Ins_ArrowItemData, Dictionary<string, object>> m_oldParamsDic = null;

    // 构造
    public Change_Ins_PageDesign_Arrow_Action(List<Ins_BufferExchangeItemData> dataList, Dictionary<string, object> paramsDic)
    {
        m_DataList = new List<Ins_ArrowItemData>();
        // 记录下参数
        m_newParamsDic = paramsDic;
        m_oldParamsDic = new Dictionary<Ins_ArrowItemData, Dictionary<string, object>>();

        // 记录下数据
        foreach (Ins_BufferExchangeItemData item in dataList)
        {
            m_DataList.Add(item.ArrowItemData);
        }

        // 记录下修改前的数据
        foreach (Ins_ArrowItemData arrowitem in m_DataList)
        {
            Dictionary<string, object> oldParams = new Dictionary<string, object>();
            // Dictionary.Add throws if the same arrow data appears twice in the list.
            m_oldParamsDic.Add(arrowitem, oldParams);
            foreach (KeyValuePair<string, object> pair in paramsDic)
            {
                object[] param = new object[] { };

                // Each key must name a public property of the item's runtime type, or GetProperty
                // returns null and this line throws. Example: {Thickness: 3} on an arrow of
                // thickness 1 saves {Thickness: 1}.
                oldParams[pair.Key] = arrowitem.GetType().GetProperty(pair.Key).GetValue(arrowitem, param);
            }
        }
    }

    public override void undo()
    {
        // 更新选择物品
        this.ApplyCurrentSelectingItemMeta();

        // 恢复
        foreach (Ins_ArrowItemData item in m_DataList)
        {
            foreach (KeyValuePair<string, object> pair in m_oldParamsDic[item])
            {
                item.GetType().GetProperty(pair.Key).SetValue(item, pair.Value, null);
            }
        }
    }

    public override void redo()
    {
        this.ApplyCurrentSelectingItemMeta();

        // 修改
        foreach (Ins_ArrowItemData item in m_DataList)
        {
            foreach (KeyValuePair<string, object> pair in m_newParamsDic)
            {
                item.GetType().GetProperty(pair.Key).SetValue(item, pair.Value, null);
            }
        }
    }
}
