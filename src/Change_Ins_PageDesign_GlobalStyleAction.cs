/*
 * Swaps the whole style record on Ins_InsData.Current between the one held before the change and
 * the one after it, replacing the reference instead of writing individual values; it does not call
 * ApplyCurrentSelectingItemMeta.
 */
using UnityEngine;

public class Change_Ins_PageDesign_GlobalStyleAction : Ins_PageDesign_UndoAction
{
    private Ins_StyleData m_oldStyleData;
    private Ins_StyleData m_newStyleData;
    public Change_Ins_PageDesign_GlobalStyleAction(Ins_StyleData styleData, Ins_StyleData newStyleData)
    {
        this.m_oldStyleData = styleData;
        this.m_newStyleData = newStyleData;
      
    }

    public override void undo()
    {
        Ins_InsData.Current.StyleData = this.m_oldStyleData;
    }

    public override void redo()
    {
        Ins_InsData.Current.StyleData = this.m_newStyleData;
    }
}
