/*
 * Drives the floating menu over the page view: lock toggling for the selected pages, the layout
 * dialog and the insert popup. Start wires the three controls and subscribes to the page view's
 * current-page event. On each page change, the component moves its lock listener to the current
 * card's page meta and refreshes the lock label and which controls are enabled. A locked page
 * disables both layout change and insertion; an unlocked page allows insertion, and allows layout
 * change only when the page can have steps.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class Ins_PageDesign_PageView_FloatingMenu : MonoBehaviour 
{
	public	SBButton		m_Button_LockPage;

	public	SBButton		m_Button_ChangeLayout;
	
	public	SBPopupListRoot	m_PopUpRoot_Insert;

	public	UILabel			m_Label_Lock;
	public	UISprite		m_Sprite_Lock;

	//________________________________________________________________________________
	void Start ()
	{
		// Lock
		EventDelegate.Add (m_Button_LockPage.onClick, delegate() {

			// If any selected page is locked, all selected pages are unlocked; only when none is
			// locked are they all locked. For example, three selected pages with one locked pass
			// false.
			bool isLockingPages = false;

			foreach(Ins_PageItemData pageData in Ins_PageDesign_PageCardList.Current.SelectedPageDataList)
			{
				if(pageData.IsLocked)
				{
					isLockingPages = true;
					break;
				}
			}

			BelleMexWrapper.Instance.Ins_PageDesign_PageItem_ChangeLock(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, !isLockingPages, true);
			// Refreshes the label and controls right away rather than waiting for a lock event.
			HandleChangedCurrentPage();
		});
		
		EventDelegate.Add (m_Button_ChangeLayout.onClick, delegate() {

			Ins_PageItemData pageData = Ins_PageDesign_PageView.Current.CurrentPageMeta.PageData;
			Ins_PageDesign_PageLayoutDialog d = Ins_PageDesign_PageLayoutDialog.Instantiate(pageData.Template, pageData.CustomLayoutId);
			// Places the dialog at this menu's origin: the point is converted to world space, then
			// into the dialog parent's local space, then lowered by half the dialog's height.
			Vector3 worldPos = this.transform.localToWorldMatrix.MultiplyPoint3x4 (Vector3.zero);
			worldPos = d.transform.parent.worldToLocalMatrix.MultiplyPoint3x4 (worldPos);
			worldPos.y -= d.GetComponent<UIWidget> ().height / 2f;
			d.transform.localPosition = worldPos;

			d.onSubmit += delegate(bool ret, KeyValuePair<Ins_PageDesign_TemplateT, string> pair, bool applyToFollowings) {

				// A dialog closed with ret false changes nothing.
				if(ret)
				{
					Ins_PageDesign_TemplateT catId = pair.Key;
					string layoutId = pair.Value;

					// Choosing the template and layout every selected page already has changes
					// nothing. Only a custom layout is told apart by its id.
					bool unchanged = catId == pageData.Template && (catId != Ins_PageDesign_TemplateT.Custom || layoutId == pageData.CustomLayoutId);
					foreach(Ins_PageDesign_PageCardItemMeta selectedPage in Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList)
					{
						Ins_PageItemData selectedData = selectedPage.PageItemMeta.PageData;
						if(selectedData.Template != catId || catId == Ins_PageDesign_TemplateT.Custom && selectedData.CustomLayoutId != layoutId)
							unchanged = false;
					}
					if(unchanged && !applyToFollowings)
						return;

					if(applyToFollowings)
					{
						// Applies the template from the page shown in the page view onward, with
						// that page's background colour; the selection is not used on this path.
						BelleMexWrapper.Instance.Ins_PageDesign_PageItem_ApplyTemplateToFollowing(pageData, catId, layoutId, pageData.PageBgColor, true);
					}
					else
					{
						// Otherwise the chosen template goes to every selected card's page, again
						// with the shown page's background colour.
						List<Ins_PageItemData> pages = new List<Ins_PageItemData>();
						foreach(Ins_PageDesign_PageCardItemMeta selectedPage in Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList)
						{
							pages.Add(selectedPage.PageItemMeta.PageData);
						}
						
						BelleMexWrapper.Instance.Ins_PageDesign_PageItem_ApplyTemplate(pages, catId, layoutId, pageData.PageBgColor, true, true);
					}
				}
			};

		});

		m_PopUpRoot_Insert.onSelectMenuItem += delegate(SBMenuItem item) {
			// Items are matched by their exact text; any other text matches no case and does
			// nothing.
			switch(item.OriginalText)
			{
				case "Image...":
				FileBrowserHelper.ImportImage(delegate(string filePath) {
					
					// A path that does not name an existing file is ignored; otherwise the whole
					// file is read into memory and handed to the selected slot.
					if(!File.Exists(filePath))
					{
						return;
					}
					
					byte[] imageData = File.ReadAllBytes(filePath);
					
					Ins_PageDesign_PageView.Current.AddImageToSelectingSlot(imageData, true);
				});
				break;
				
				case "Text":
				Ins_PageDesign_PageView.Current.AddTextToSelectingSlot(null);
				break;

				case "Arrow":
				Ins_PageDesign_PageView.Current.AddArrowToSelectingSlot(null);
				break;
				
				case "Flip":
				Ins_PageDesign_PageView.Current.AddImageFromLibraryToSelectingSlot("ins-img-flip", 0.25f, true, 0.5f, 0.5f);
				break;
				
				case "Size Guide":
				Ins_PageDesign_PageView.Current.AddSizeGuideToSelectingPage();
				break;
				
				case "Color Guide":
				Ins_PageDesign_PageView.Current.AddColorGuideToSelectingPage();
				break;
				
				case "Bill of Materials":
				Ins_PageDesign_PageView.Current.AddBOMToSelectingPage();
				break;
			}
		};

		Ins_PageDesign_PageView.onChangedCurrentPage += HandleChangedCurrentPage;
	}
	
	//________________________________________________________________________________
	void OnDestroy()
	{
		Ins_PageDesign_PageView.onChangedCurrentPage -= HandleChangedCurrentPage;
	}

	//________________________________________________________________________________
	private void HandleChangedCurrentPage()
	{
		Ins_PageDesign_PageItemMeta pageMeta = Ins_PageDesign_PageView.Current.CurrentPageMeta;
		
		if(pageMeta != null)
		{
			// Detaches the lock listener from the page meta the page view shows before attaching
			// it to the current card's meta, so the same meta is not subscribed twice when both
			// refer to it.
			pageMeta.onLockChanged -= HandlePageLockStateChanged;
		}

		pageMeta = Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta.PageItemMeta;

		if(pageMeta != null)
		{
			pageMeta.onLockChanged += HandlePageLockStateChanged;
		}

		// Called once directly, so the controls match the new page even if its lock state never
		// changes.
		HandlePageLockStateChanged ();
	}

	//________________________________________________________________________________
	private void HandlePageLockStateChanged()
	{
		Ins_PageItemData pageData = Ins_PageDesign_PageView.Current.CurrentPageMeta.PageData;

		if (pageData.IsLocked)
		{
			m_Label_Lock.text = "Unlock Page";

			m_Button_ChangeLayout.isEnabled = false;
			// The insert popup is disabled through its collider, which stops it from receiving
			// clicks, and it is dimmed to 0.6 alpha like the layout button.
			m_PopUpRoot_Insert.GetComponent<Collider> ().enabled = false;

			m_Button_ChangeLayout.GetComponent<UIWidget>().alpha = 0.6f;
			m_PopUpRoot_Insert.GetComponent<UIWidget>().alpha = 0.6f;
		}
		else
		{
			m_Label_Lock.text = "Lock Page";
			m_PopUpRoot_Insert.GetComponent<Collider> ().enabled = true;
			m_PopUpRoot_Insert.GetComponent<UIWidget>().alpha = 1f;

			// On an unlocked page, the layout button is enabled only when CanHaveStep is true.
			if (pageData.CanHaveStep)
			{
				m_Button_ChangeLayout.isEnabled = true;
				m_Button_ChangeLayout.GetComponent<UIWidget> ().alpha = 1f;
			}
			else
			{
				m_Button_ChangeLayout.isEnabled = false;
				m_Button_ChangeLayout.GetComponent<UIWidget> ().alpha = 0.6f;
			}
		}
	}
}
