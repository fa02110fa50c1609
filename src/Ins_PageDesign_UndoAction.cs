/*
 * Base class for page-design undo actions. At construction it snapshots the selection state: the
 * selected page cards, the current page, the selected slot and the selected step item. Subclasses
 * call ApplyCurrentSelectingItemMeta to put that state back before they change data. Building an
 * instance requires the Current instances of the page card list and the page view.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Ins_PageDesign_UndoAction : IUndoAction {
    private List<Ins_PageDesign_PageCardItemMeta> m_SelectingPageCardItemMetaList;
    private Ins_PageDesign_PageItemMeta m_SelectingPageItemMeta;
    private Ins_PageDesign_SlotItemMeta m_SelectingSlotItemMeta;
    private Ins_PageDesign_StepItemMeta m_SelectingStepItemMeta;

    public Ins_PageDesign_UndoAction () {
        // The selected cards are copied into a new list, so later selection changes do not alter
        // the snapshot.
        m_SelectingPageCardItemMetaList = new List<Ins_PageDesign_PageCardItemMeta> (Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList);
        m_SelectingPageItemMeta = Ins_PageDesign_PageView.Current.CurrentPageMeta;
        m_SelectingSlotItemMeta = Ins_PageDesign_PageView.Current.SelectingSlotMeta;
        m_SelectingStepItemMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
    }

    public void ApplyCurrentSelectingItemMeta () {
        // The live list is cleared and refilled in place rather than replaced, so anything holding
        // that list object sees the restored selection.
        Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList.Clear ();
        Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList.AddRange (m_SelectingPageCardItemMetaList);

        Ins_PageDesign_PageView.Current.CurrentPageMeta = m_SelectingPageItemMeta;
        Ins_PageDesign_PageView.Current.SelectingSlotMeta = m_SelectingSlotItemMeta;
        Ins_PageDesign_PageView.Current.SelectingStepItemMeta = m_SelectingStepItemMeta;
    }

    public abstract void undo ();

    public abstract void redo ();
}
