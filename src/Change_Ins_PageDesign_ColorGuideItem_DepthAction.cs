/*
 * Records a depth change of a color guide item and replays it by setting the item's Depth and then
 * calling NotifyComponenetDepthChanged.
 */
using UnityEngine;

public class Change_Ins_PageDesign_ColorGuideItem_DepthAction : Ins_PageDesign_UndoAction
{
	private Ins_ColorGuideItemData m_itemData;
	private int m_oldDepth;
	private int m_newDepth;
	public Change_Ins_PageDesign_ColorGuideItem_DepthAction(Ins_ColorGuideItemData itemData, int oldDepth, int newDepth)
	{
		this.m_itemData = itemData;
		this.m_oldDepth = oldDepth;
		this.m_newDepth = newDepth;


		// 當下移的時候 要給data再+1  當上移的時候 要給data再-1
		if (this.m_newDepth > this.m_oldDepth)
		{
			// Moving down, for example old 2 and new 5, stores new 6 and old 1.
			this.m_newDepth += 1;
			this.m_oldDepth -= 1;
		}
		else
        {
			// Moving up, for example old 5 and new 2, stores new 1 and old 6; equal depths also
			// land here, so 3 and 3 store new 2 and old 4.
			this.m_newDepth -=1;
			this.m_oldDepth += 1;
		}
	}
	
	public override void undo()
	{
		this.ApplyCurrentSelectingItemMeta();
		this.m_itemData.Depth = this.m_oldDepth;
		this.m_itemData.NotifyComponenetDepthChanged();
	}

	public override void redo()
	{
		this.ApplyCurrentSelectingItemMeta();
		this.m_itemData.Depth = this.m_newDepth;
		this.m_itemData.NotifyComponenetDepthChanged();
	}
}
