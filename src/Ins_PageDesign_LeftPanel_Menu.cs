/*
 * Shows the page count and the current page number in the left page-design panel, and adds new
 * pages. It listens to the page card list's static list and current-card events to refresh the
 * count label and the page field. A typed page number, on submit or when the field loses focus,
 * becomes a click on the matching card.
 */
using UnityEngine;
using System;

public class Ins_PageDesign_LeftPanel_Menu : MonoBehaviour
{
	public	UILabel 	m_UILabel_numOfPages;
	public	SBButton 	m_Button_newPages;
	public	UIInput		m_UIInput_currentPage;
	
	private Ins_InsData CurrentInsData {get;set;}
	
	//________________________________________________________________________________
	void Start ()
	{
		// new pages
		EventDelegate.Add (m_Button_newPages.onClick, delegate() {
			
			// A new page goes after the current card, or last when none is current: AddEmptyPageBefore(null)
			// appends, also to a document with no pages.
			if(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta != null)
			{
				Ins_PageDesign_PageCardList.Current.AddEmptyPageAfter(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta.PageItemMeta, true);
			}
			else
			{
				Ins_PageDesign_PageCardList.Current.AddEmptyPageBefore(null);
			}
			
		});
		
		// These events are static, so OnDestroy removes both handlers again.
		Ins_PageDesign_PageCardList.onChangedPageCardList += HandlePageDataChanged;
		Ins_PageDesign_PageCardList.onChangedCurrentPageCard += HandleCurrentPageChanged;
		
		// Both submitting and leaving the field apply the typed number.
		EventDelegate.Add (m_UIInput_currentPage.onSubmit, HandleCurrentPageInputFieldChanged);
		EventDelegate.Add (m_UIInput_currentPage.onDeselected, HandleCurrentPageInputFieldChanged);
	}
	
	//________________________________________________________________________________
	void OnDestroy()
	{
		Ins_PageDesign_PageCardList.onChangedPageCardList -= HandlePageDataChanged;
		Ins_PageDesign_PageCardList.onChangedCurrentPageCard -= HandleCurrentPageChanged;
		
		EventDelegate.Remove (m_UIInput_currentPage.onSubmit, HandleCurrentPageInputFieldChanged);
		EventDelegate.Remove (m_UIInput_currentPage.onDeselected, HandleCurrentPageInputFieldChanged);
	}
	
	//________________________________________________________________________________
	private void HandlePageDataChanged()
	{
		if(Ins_PageDesign_PageCardList.Current != null)
		{
			// For example, this shows "/ 12 Pages"; when no card list exists the count reads 0.
			m_UILabel_numOfPages.text = "/ " + Ins_PageDesign_PageCardList.Current.PageItemMetaList.Count + " Pages";
		}
		else
		{
			m_UILabel_numOfPages.text = "/ 0 Pages";
		}
	}
	
	//________________________________________________________________________________
	private void HandleCurrentPageChanged()
	{
		// With no current card, the field shows 1.
		int pageIndex = 0;
		if (Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta != null) {
			pageIndex = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.IndexOf (Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta);
		}
		
		// Card positions are 0-based and the field shows them 1-based, so index 2 displays "3".
		m_UIInput_currentPage.Set ("" + (pageIndex + 1), false);
	}
	
	//________________________________________________________________________________
	private void HandleCurrentPageInputFieldChanged()
	{
		int pageIndex = 0;
		
		// Non-numeric text falls back to the current card's 1-based position, so the click selects
		// the card already shown.
		if(!int.TryParse(m_UIInput_currentPage.value, out pageIndex))
		{
			pageIndex = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.IndexOf(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta)+1;
		}
		
		// Clamps to the range 1..Count: with 5 cards, "9" selects the fifth and "0" or "-3" the
		// first, before the number is turned back into a 0-based index.
		if(pageIndex < 1)
		{
			pageIndex = 1;
		}
		
		if(pageIndex > Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.Count)
		{
			pageIndex = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.Count;
		}
		
		Ins_PageDesign_PageCardList.Current.HandleOnClick(Ins_PageDesign_PageCardList.Current.m_pageCardMetaList[pageIndex-1]);
	}
}
