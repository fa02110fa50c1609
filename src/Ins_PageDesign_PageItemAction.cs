/*
 * Two page undo actions: one sets the lock flag on one or more pages, and the other moves a single
 * resize bar of a page and then calls NotifySlotSizeChanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class Change_Ins_PageDesign_PageItem_LockAction : Ins_PageDesign_UndoAction
{
	private List<Ins_PageItemData> m_itemDataList;
	private List<bool> m_oldLockList;
	private bool m_newLock;

	public Change_Ins_PageDesign_PageItem_LockAction(List<Ins_PageItemData> pageDataList, bool newLock)
	{
		// The list is copied so that later changes to the caller's list do not change which pages
		// undo and redo touch; m_oldLockList stays index-aligned with it.
		this.m_itemDataList = new List<Ins_PageItemData>(pageDataList);
		this.m_oldLockList = new List<bool>();
		foreach (var pageData in pageDataList)
        {
			this.m_oldLockList.Add(pageData.IsLocked);
		}
		
		this.m_newLock = newLock;
	}

	public Change_Ins_PageDesign_PageItem_LockAction(Ins_PageItemData pageData, bool newLock)
	{
		this.m_itemDataList = new List<Ins_PageItemData>();
		this.m_oldLockList = new List<bool>();
		this.m_itemDataList.Add(pageData);
		this.m_oldLockList.Add(pageData.IsLocked);
		this.m_newLock = newLock;
	}

	public override void undo()
    {
		this.ApplyCurrentSelectingItemMeta();
		// Each page gets back its own earlier lock state, while redo gives every page the same new
		// value; an empty list makes both do nothing.
		for (int i =0; i < this.m_itemDataList.Count; i++)
        {
			this.m_itemDataList[i].IsLocked = this.m_oldLockList[i];
		}
	}

	public override void redo()
    {
		this.ApplyCurrentSelectingItemMeta();
		for (int i = 0; i < this.m_itemDataList.Count; i++)
		{
			this.m_itemDataList[i].IsLocked = this.m_newLock;
		}
	}
}

public class Change_Ins_PageDesign_PageItem_ResizeSlotAction : Ins_PageDesign_UndoAction
{
    private Ins_PageItemData m_itemData;
    private int m_targetResizebarIndex;
    private float m_oldValue;
    private float m_newValue;

    public Change_Ins_PageDesign_PageItem_ResizeSlotAction(Ins_PageItemData itemData, int index, float newValue)
    {
        this.m_itemData = itemData;
        this.m_targetResizebarIndex = index;
        // The old offset is read now, so index must already be a valid position in ResizebarList,
        // and the action must be built before the offset changes.
        this.m_oldValue = itemData.ResizebarList[index].offset;
        this.m_newValue = newValue;
    }

    public override void undo()
    {
        this.ApplyCurrentSelectingItemMeta();
        this.m_itemData.ResizebarList[this.m_targetResizebarIndex].offset = this.m_oldValue;
        this.m_itemData.NotifySlotSizeChanged();
    }

    public override void redo()
    {
        this.ApplyCurrentSelectingItemMeta();
        this.m_itemData.ResizebarList[this.m_targetResizebarIndex].offset = this.m_newValue;
        this.m_itemData.NotifySlotSizeChanged();
    }
}
