/*
 * Undoes or redoes turning step items into a callout or back, by exchanging page items in the
 * loaded file's InsData at one start index. Redo passes the removed list before the added list to
 * ChangePageDataList, and undo passes them in the opposite order, so the two calls mirror each
 * other.
 */
using System.Collections.Generic;

public class Change_Ins_PageDesign_StepItem_ConvertCallOutAction : Ins_PageDesign_UndoAction
{
	Ins_StepItemData m_StepData;

	Ins_CallOutItemData m_calloutData;

	bool m_IsConvertIntoCallOut = false;

	/// <summary>
	/// The position at which the two lists are exchanged; the same index is used in both
	/// directions.
	/// </summary>
	int m_startIndex;
	List<Ins_PageItemData> m_removedPageItemDataList;
	List<Ins_PageItemData> m_addedPageItemDataList;

	public Change_Ins_PageDesign_StepItem_ConvertCallOutAction(Ins_StepItemData stepData, Ins_CallOutItemData callOutData, bool isConvertIntoCallOut,  int startIndex, 
		List<Ins_PageItemData> removedPageItemDataList, List<Ins_PageItemData> addedPageItemDataList)
	{
		m_StepData = stepData;

		m_calloutData = callOutData;

		m_IsConvertIntoCallOut = isConvertIntoCallOut;


		m_startIndex = startIndex;
		m_removedPageItemDataList = removedPageItemDataList;
		m_addedPageItemDataList = addedPageItemDataList;
	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta();

		BelleMex.Instance.LoadedFile.InsData.ChangePageDataList(m_startIndex, m_addedPageItemDataList, m_removedPageItemDataList, true);
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();
		BelleMex.Instance.LoadedFile.InsData.ChangePageDataList(m_startIndex, m_removedPageItemDataList, m_addedPageItemDataList, true);
	}

}
