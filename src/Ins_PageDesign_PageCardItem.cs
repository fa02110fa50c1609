/*
 * Shows one page as a thumbnail card with a selection highlight, a lock icon, a page number and a
 * "more" menu. As with the image item, meta events only set flags and Update applies them, but a
 * full redraw runs at most once every 10 frames. The thumbnail is taken from the meta's cached
 * texture or, when that is stale, rendered asynchronously; the result is dropped if the card has
 * meanwhile been given another page. Clicks and menu choices are forwarded to
 * Ins_PageDesign_PageCardList.Current.
 */
using UnityEngine;

public class Ins_PageDesign_PageCardItem : MonoBehaviour {
	public SBPopupListRoot m_PopUpListRoot;
	public UITexture m_texture;
	public UISprite m_highlight;
    public UILabel m_pageNumber;
	public GameObject m_pageNumberSelectionSprite_Go;
	public UIWidget	m_lockIcon;
	
	
	public SBButton m_moreButton;
	public UIWidget m_moreMenuWidget;
	public SBButton m_insertBeforeButton, m_insertAfterButton, m_deleteButton;
	
	private Ins_PageDesign_PageCardItemMeta m_meta;
	
	/// <summary>
	/// Starts true so the first eligible Update draws the card.
	/// </summary>
	private bool m_IsNeedUpdateAll = true;
	public Ins_PageDesign_PageCardItemMeta ItemMeta {
		get{
			return m_meta;
		}
		set{
			// Handlers move from the old meta to the new one before the redraw is scheduled.
			if( m_meta == value) return;
			RemoveEventHander();
			m_meta = value;
			AddEventHandler();
			IsNeedUpdateAll = true;
		}
	}
	
	public bool IsNeedUpdateAll{
		get{
			return m_IsNeedUpdateAll;
		}
		set{
			m_IsNeedUpdateAll = value;
		}
	}
	
	public bool IsNeedUpdateSelectionState {
		get;
		set;
	}
	
	private void AddEventHandler()
	{
		if( m_meta == null ) return;
		
		m_meta.onChanged += HandleChanged;
		m_meta.onSelectionStateChanged += HandleChangedSelectionState;
	}
	
	private void RemoveEventHander()
	{
		if( m_meta == null ) return;
		
		m_meta.onChanged -= HandleChanged;
		m_meta.onSelectionStateChanged -= HandleChangedSelectionState;
	}
	
	void HandleChanged()
	{
		IsNeedUpdateAll = true;
	}
	
	void HandleChangedSelectionState()
	{
		IsNeedUpdateSelectionState = true;
	}
	
	public void Start()
	{
		initEventHandler();
		// The click and scroll events are static, so OnDestroy must remove both; they close the
		// more menu on outside clicks and on scrolling.
		UICamera.onClick += HandleClickForMoreMenu;
		m_moreMenuWidget.gameObject.SetActive(false);
		Ins_PageDesign_PageCardList.onScroll += HideMoreMenu;
	}
	
	void OnDestroy ()
	{
		UICamera.onClick -= HandleClickForMoreMenu;
		Ins_PageDesign_PageCardList.onScroll -= HideMoreMenu;
		RemoveEventHander();
	}
	
	private int LastDrawingTime {
		get;
		set;
	}

	// Update is called once per frame
	void Update ()
	{
		if ( ItemMeta == null ) return;
		// While fewer than 10 frames have passed since the last redraw, the whole Update returns,
		// selection included; e.g. a redraw at frame 100 blocks frames 101–109.
		if ( (Time.frameCount - LastDrawingTime) < 10 )
		{
			return;
		}
		
		if( IsNeedUpdateAll)
		{
			UpdateAll();
			LastDrawingTime = Time.frameCount;
			
			var pageItemData = ItemMeta.PageItemMeta.PageData;
			// Delete is enabled only when the page neither CanHaveStep nor is locked. Enabled sets
			// the menu background's bottom anchor to 0 and hides the delete label; disabled sets
			// it to -8 and shows the label.
			m_deleteButton.isEnabled = !pageItemData.CanHaveStep && !pageItemData.IsLocked;
			if(m_deleteButton.isEnabled){
				m_moreMenuWidget.transform.Find("Background").GetComponent<UISprite>().bottomAnchor.absolute = 0;
				m_deleteButton.transform.Find("Label").gameObject.SetActive(false);
			}
			else{
				m_moreMenuWidget.transform.Find("Background").GetComponent<UISprite>().bottomAnchor.absolute = -8;
				m_deleteButton.transform.Find("Label").gameObject.SetActive(true);
			}
			
			if(pageItemData.IsLocked){
				m_lockIcon.gameObject.SetActive(true);
			}
			else{
				m_lockIcon.gameObject.SetActive(false);
			}
		}
		
		if( IsNeedUpdateSelectionState)
		{
			UpdateSelection();
		}
	}
	
	private void initEventHandler ()
	{
		GetComponent<UIEventListener>().onClick += HandleOnClick;
		
		//context menu
		m_PopUpListRoot.onSelectMenuItem += HandleOnSelectMenuItem;
		m_PopUpListRoot.onPopup += delegate {
			// If any slot is for a step, the popup's Delete entry is disabled and dimmed; the loop
			// stops at the first such slot.
			foreach(var each in ItemMeta.PageItemMeta.SlotMetaList)
			{
				if(each.IsForStep)
				{
					var deleteButtonTransform = m_PopUpListRoot.PopUpGO.transform.Find("FlowLayout").Find("Delete");
					deleteButtonTransform.GetComponent<UIButton>().isEnabled = false;
					deleteButtonTransform.Find("Text").GetComponent<UILabel>().alpha = .5f;
					break;
				}
			}
		};
		
		// EventDelegate.Set replaces the button's existing onClick delegates rather than adding to
		// them.
		EventDelegate.Set(m_moreButton.onClick, delegate {
			m_moreMenuWidget.gameObject.SetActive(true);
			Ins_PageDesign_PageCardList.Current.HandleOnClick(ItemMeta);
		});
		EventDelegate.Set(m_insertBeforeButton.onClick, delegate {
			Ins_PageDesign_PageCardList.Current.AddEmptyPageBefore(ItemMeta.PageItemMeta);
		});
		EventDelegate.Set(m_insertAfterButton.onClick, delegate {
			Ins_PageDesign_PageCardList.Current.AddEmptyPageAfter(ItemMeta.PageItemMeta, true);
		});		
		EventDelegate.Set(m_deleteButton.onClick, delegate {
			Ins_PageDesign_PageCardList.Current.DeleteEmptyPage(ItemMeta.PageItemMeta);
		});
	}
	
	void HideMoreMenu()
	{
		m_moreMenuWidget.gameObject.SetActive(false);
	}
	
	void HandleClickForMoreMenu(GameObject go)
	{
		var hitWidget = m_moreMenuWidget;
		// The bounds use the widget centre and the diagonal from corner 0 to corner 2; any click
		// whose world position falls outside closes the menu.
		var bounds = new Bounds(hitWidget.worldCenter, hitWidget.worldCorners[2] - hitWidget.worldCorners[0]);
		var worldPosition = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
		if(!bounds.Contains(worldPosition)){
			m_moreMenuWidget.gameObject.SetActive(false);
		}
	}
	
	void HandleOnSelectMenuItem(SBMenuItem item)
	{
		// Only these two texts are handled; "New page" inserts before this page and other texts do
		// nothing.
		switch (item.OriginalText)
		{
		case "Delete":
			Ins_PageDesign_PageCardList.Current.DeleteEmptyPage(ItemMeta.PageItemMeta);
			break;
			
		case "New page":
			Ins_PageDesign_PageCardList.Current.AddEmptyPageBefore(ItemMeta.PageItemMeta);
			break;
		}
	}
	
	public void Resize(int itemWidth, int itemHeight)
	{
		GetComponent<UIWidget>().width = itemWidth;
		GetComponent<UIWidget>().height = itemHeight;
	}
	
	
	public void PageNumber (int value) {
		if (m_pageNumber != null) {
			m_pageNumber.text = value.ToString ();
		}
	}
	
	private int LastRenderedTime {
		get ;
		set ;
	}
	
	void UpdateTexture()
	{
		if( RenderTextureWorld.current != null && ItemMeta != null )
		{
			// A render is requested when nothing is cached or the meta's LastChangedTime is at or
			// after the frame stored here; e.g. rendered at 200 and changed at 205 triggers a new
			// render.
			if( ItemMeta.CachedTexture == null || ItemMeta.LastChangedTime >=  LastRenderedTime)
			{
				LastRenderedTime = Time.frameCount;
				RenderTextureWorld.current.RenderInsPage(ItemMeta.PageItemMeta, HandleRenderComplete);
			}
			else
			{
				m_texture.mainTexture = ItemMeta.CachedTexture;
			}
		}
	}
	
	void HandleRenderComplete(Ins_PageDesign_PageItemMeta pageItemMeta, Texture texture)
	{
		// Results for a page this card no longer shows are discarded.
		if( ItemMeta.PageItemMeta != pageItemMeta )
		{
			return;
		}
		
		m_texture.mainTexture = texture;
		ItemMeta.CachedTexture = texture;
	}
	
	public bool UpdateAll()
	{
		UpdateSelection();
		UpdateTexture();
		IsNeedUpdateAll = false;
		return true;
	}
	
	public void UpdateSelection()
	{
		IsNeedUpdateSelectionState = false;
		
		if ( m_highlight != null )
		{
			m_highlight.gameObject.SetActive(ItemMeta.IsSelected);
		}
		
		if( m_pageNumberSelectionSprite_Go != null )
		{
			m_pageNumberSelectionSprite_Go.SetActive(ItemMeta.IsSelected);
		}
	}
	
	public void HandleOnClick (GameObject obj) {
		var cardItem = obj.GetComponent<Ins_PageDesign_PageCardItem>();
		if (cardItem == null) return;
		var meta = cardItem.ItemMeta;
		var isCtrlD = (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl));
		var isShiftD = (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift));
		var isAltD = (Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt));
		var isCommandD = (Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.LeftCommand));
		
		// On macOS, Command alone goes to the Ctrl/Command handler and Shift alone to the Shift
		// handler. Elsewhere, Ctrl without Shift or Alt goes to the Ctrl/Command handler and
		// Command is ignored. Anything else counts as a plain click.
		if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			if(isCommandD && !isShiftD && !isAltD && !isCtrlD)
			{
				HandleOnClickWithCtrlOfCommand(meta);
			}
			else if(!isCommandD && isShiftD && !isAltD && !isCtrlD)
			{
				HandleOnClickWithShift(meta);
			}
			else
			{
				HandleOnClickWithNoOptionKey(meta);
			}
				
		}
		else if(!isShiftD && !isAltD && isCtrlD )
		{
			HandleOnClickWithCtrlOfCommand(meta);
		}
		else if(isShiftD && !isAltD && !isCtrlD)
		{
			HandleOnClickWithShift(meta);
		}
		else
		{
			HandleOnClickWithNoOptionKey(meta);
		}
	}
	
	/// <summary>
	/// Like the plain-click handler, this uses this card's ItemMeta rather than the meta passed in.
	/// </summary>
	private void HandleOnClickWithCtrlOfCommand(Ins_PageDesign_PageCardItemMeta meta)
	{
		Ins_PageDesign_PageCardList.Current.HandleOnClick(ItemMeta);
	}
	
	private void HandleOnClickWithShift(Ins_PageDesign_PageCardItemMeta meta)
	{
		Ins_PageDesign_PageCardList.Current.HandleOnClickWithShift(meta);
	}
	
	private void HandleOnClickWithNoOptionKey(Ins_PageDesign_PageCardItemMeta meta)
	{
		Ins_PageDesign_PageCardList.Current.HandleOnClick(ItemMeta);
	}
}
