/// <summary>
/// Sets an arrow item's depth to one of two stored values and calls NotifyComponenetDepthChanged
/// after each write.
/// </summary>
public class Change_Ins_PageDesign_ArrowItem_DepthAction : Ins_PageDesign_UndoAction
{
    private Ins_ArrowItemData m_itemData = null;

    private int m_oldDepth = 0;
    private int m_newDepth = 0;

    public Change_Ins_PageDesign_ArrowItem_DepthAction(Ins_ArrowItemData arrowData, int oldDepth, int newDepth)
    {
        m_itemData = arrowData;
        m_oldDepth = oldDepth;
        m_newDepth = newDepth;

        // 经过限制不会越界
        if (m_newDepth > m_oldDepth)
        {
            m_newDepth++;
            m_oldDepth--;
        }
        else
        {
            m_newDepth--;
            m_oldDepth++;
        }
    }

    public override void undo()
    {
        // 应用当前meta数据(epUI控件深度设置需要)
        this.ApplyCurrentSelectingItemMeta();

        m_itemData.Depth = m_oldDepth;
        m_itemData.NotifyComponenetDepthChanged();
    }

    public override void redo()
    {
        // 应用当前meta数据(epUI控件深度设置需要)
        this.ApplyCurrentSelectingItemMeta();

        m_itemData.Depth = m_newDepth;
        m_itemData.NotifyComponenetDepthChanged();
    }
}
