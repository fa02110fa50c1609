/*
 * Shows the pages of the loaded file's instruction data as a vertical scrolling list of cards and
 * keeps page metas, card metas and the selection in step. Setters and event handlers mostly raise
 * dirty flags, and Update works through them in a fixed order: rebuild, height recalculation,
 * redraw, then scrolling to the current page. A rebuild refreshes the page meta list from
 * InsData.PageDataList, reusing metas and cards through two dictionaries, and then reselects the
 * card at the old position. RedrawAll keeps a small pool of card objects, the visible count plus
 * two, under the flow layout and moves them onto the items in view. Clicks, shift-clicks and the
 * trash button change the selection list and notify listeners through the static delegates.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Ins_PageDesign_PageCardList : MonoBehaviour {
    /// <summary>
    /// Subscribers receive the list by ref, so they work on the live selection list rather than on
    /// a copy.
    /// </summary>
    public delegate void MultipleSelectionDelegate(ref List<Ins_PageDesign_PageCardItemMeta> selectedList);
    public delegate void VoidDelegate();
    public static VoidDelegate onChangedPageCardList;
    public static VoidDelegate onChangedCurrentPageCard;
    public static MultipleSelectionDelegate onChangedMultipleSelection;
    public static VoidDelegate onScroll;
    /// <summary>
    /// Set in Start, so it refers to the most recently started instance.
    /// </summary>
    public static Ins_PageDesign_PageCardList Current;

    /// <summary>
    /// Page to select on the next scroll-to-current pass in Update; that pass clears it whether or
    /// not a card matches it.
    /// </summary>
    public Ins_PageItemData PostCurrentPageItemData { get; set; }

    /// <summary>
    /// Holds the pages in the order of InsData.PageDataList; m_pageCardMetaList holds one card per
    /// entry in the same order, so an index into one is an index into the other after each rebuild.
    /// </summary>
    List<Ins_PageDesign_PageItemMeta> m_pageMetaList = new List<Ins_PageDesign_PageItemMeta>();
    public List<Ins_PageDesign_PageCardItemMeta> m_pageCardMetaList = new List<Ins_PageDesign_PageCardItemMeta>();
    /// <summary>
    /// Filled in parallel by RedrawAll: the metas shown and the transforms showing them.
    /// </summary>
    List<Ins_PageDesign_PageCardItemMeta> currentVisibleMetaList = new List<Ins_PageDesign_PageCardItemMeta>();
    List<Transform> currentVisiblePageCardItemList = new List<Transform>();

    public List<Ins_PageDesign_PageCardItemMeta> m_selectedPageCardMetaList = new List<Ins_PageDesign_PageCardItemMeta>();

    /// <summary>
    /// These map data to meta and meta to card, so rebuilds reuse existing objects for unchanged
    /// pages; both are cleared and refilled with only the current pages on each rebuild.
    /// </summary>
    Dictionary<Ins_PageDesign_PageItemMeta, Ins_PageDesign_PageCardItemMeta> pageItemMetaToCardItemDic =
        new Dictionary<Ins_PageDesign_PageItemMeta, Ins_PageDesign_PageCardItemMeta>();
    Dictionary<Ins_PageItemData, Ins_PageDesign_PageItemMeta> pageItemDataToPageItemMetaDic =
        new Dictionary<Ins_PageItemData, Ins_PageDesign_PageItemMeta>();

    //Serilized fields
    public GameObject PageCardItemPrefab;
    public UIFlow flowlayout;
    public UIScrollView scrollView;
    public UIWidget scrollViewWidget;
    public UIScrollBar verticalScrollBar;
    public UIPanel uiPanel;
    public UIWidget info;

    /// <summary>
    /// Overwritten with the card count by CalculateHeightOfItems; RedrawAll and the scroll math use
    /// it as the item count.
    /// </summary>
    private int m_numOfItems = 3;
    /// <summary>
    /// Height used by the last RedrawAll; Update compares it with the widget to detect a resize.
    /// </summary>
    private int m_scrollViewHeight;
    private bool m_isStarted;

    /// <summary>
    /// Dirty flags, set from setters and events and cleared by Update when acted on.
    /// </summary>
    private bool m_isNeedReDrawAll;
    private bool m_isNeedRebuildAll;
    private bool m_isNeedToRecalucateItemsHeight;
    private bool m_isNeedToScrollToCurrentPage;

    private LDrawModel m_activeModel;

    private Ins_PageDesign_PageCardItemMeta m_CurrentPageCardMeta;
    /// <summary>
    /// Anchor of a shift-click range; it survives further shift-clicks until a plain click resets
    /// it.
    /// </summary>
    private Ins_PageDesign_PageCardItemMeta m_shiftSelectionStartedFrom;
    private int m_totalHeight;
    private int m_itemHeight;

    public LDrawModel ActiveModel {
        get {
            return m_activeModel;
        }
        // Changing the model forgets the current card, without touching the selection list, and
        // schedules a rebuild; Update does nothing while the model is null.
        set {
            if (m_activeModel == value) {
                return;
            }
            m_activeModel = value;
            m_CurrentPageCardMeta = null;
            m_isNeedRebuildAll = true;
        }
    }

    public Ins_PageDesign_PageCardItemMeta CurrentPageCardMeta {
        get {
            return m_CurrentPageCardMeta;
        }
        // A non-null value is added to the selection and marked selected, but the existing
        // selection is not cleared, so callers like HandleOnClick clear it first. Every
        // assignment, null included, raises both events and asks Unity to unload unused assets.
        set {
            m_CurrentPageCardMeta = value;
            if (m_CurrentPageCardMeta != null) {
                m_selectedPageCardMetaList.Add(value);
                m_CurrentPageCardMeta.IsSelected = true;
                m_isNeedReDrawAll = true;
            }

            if (onChangedCurrentPageCard != null) {
                onChangedCurrentPageCard();
            }

            if(onChangedMultipleSelection != null) {
                onChangedMultipleSelection(ref m_selectedPageCardMetaList);
            }
            Resources.UnloadUnusedAssets();
        }
    }

    public List<Ins_PageDesign_PageCardItemMeta> SelectedPageCardMetaList {
        get {
            return m_selectedPageCardMetaList;
        }
    }

    /// <summary>
    /// Builds a new list on each read, in selection order.
    /// </summary>
    public List<Ins_PageItemData> SelectedPageDataList {
        get {
            List<Ins_PageItemData> pageDataList = new List<Ins_PageItemData>();
            foreach (Ins_PageDesign_PageCardItemMeta itemMeta in m_selectedPageCardMetaList) {
                pageDataList.Add(itemMeta.PageItemMeta.PageData);
            }
            return pageDataList;
        }
    }

    public List<Ins_PageDesign_PageItemMeta> PageItemMetaList {
        get {
            return m_pageMetaList;
        }
    }

    /*-------------------------------------------------------------------*/
    // Behaviour
    /*-------------------------------------------------------------------*/

    public void SetIsNeedRebuildAll(bool redrawall = false) {
        RedrawAllOnReBuild = redrawall;
        m_isNeedRebuildAll = true;
    }

    /// <summary>
    /// Called only from Start.
    /// </summary>
    void initEventHandler() {
        //Local events
        scrollView.onMomentumMove += OnScrollViewMove;
        EventDelegate.Add(verticalScrollBar.onChange, OnHandleVerticalScrollBarValueChanged);
        onChangedMultipleSelection += UpdateInfo;

        //Global events
        Preferences.Instance.onScreenSizeChanged += SetIsNeedToRecalucateItemIndexTrue;

        BelleMex.Instance.onPrepareOpenLDrawFile += HandleOnPrepareOpenLDrawFile;
        BelleMex.Instance.onCompleteOpenModel += HandleOnCompleteOpenModel;

        // The page metas are copied out first because each deletion rebuilds the cards and calls
        // HandleOnClick, which clears m_selectedPageCardMetaList while it would still be iterated.
        // Non-empty pages each ask for confirmation.
        EventDelegate.Set(info.transform.Find("Trash").GetComponent<SBButton>().onClick, () => {
            List<Ins_PageDesign_PageItemMeta> allList = new List<Ins_PageDesign_PageItemMeta>();
            for (int i = 0; i < m_selectedPageCardMetaList.Count; i++) {
                allList.Add(m_selectedPageCardMetaList[i].PageItemMeta);
            }
            for (int i = 0; i < allList.Count; i++) {
                DeleteEmptyPage(allList[i]);
            }
        });
    }

    private void OnDestroy() {
        onChangedMultipleSelection -= UpdateInfo;

        Preferences.Instance.onScreenSizeChanged -= SetIsNeedToRecalucateItemIndexTrue;
        BelleMex.Instance.onPrepareOpenLDrawFile -= HandleOnPrepareOpenLDrawFile;
        BelleMex.Instance.onCompleteOpenModel -= HandleOnCompleteOpenModel;

        RemoveEventHandlerForInsData();
    }

    /// <summary>
    /// The selection is cleared before subscribing, and Current is set last.
    /// </summary>
    void Start() {
        SelectionManager.Instance.clearSelection();
        initEventHandler();
        Current = this;
    }

    /// <summary>
    /// Every card meta with a page item adds itself here, so executing the list deselects all
    /// cards, including those not in the selection list.
    /// </summary>
    public static List<EventDelegate> onPrepareClearSelection = new List<EventDelegate>();

    /// <summary>
    /// Pixel size for card textures, floored from SetSize's result.
    /// </summary>
    public static int s_TextureWidth;
    public static int s_TextureHeight;

    /// <summary>
    /// The offset is the card prefab's size minus its texture size, the frame around the texture.
    /// The texture fills the scroll width minus that frame and keeps the paper's aspect ratio. For
    /// example, width 300, offset (20, 40) and paper 600x800 give a texture of 280 by 373.33, an
    /// item height of 413 and textures of 280x373.
    /// </summary>
    public void SetSize(Vector2 paperSize) {
        int scrollViewContentWidth = scrollViewWidget.width;

        Ins_PageDesign_PageCardItem commonItemPrefabScript = PageCardItemPrefab.GetComponent<Ins_PageDesign_PageCardItem>();
        UITexture commonItemTexture = commonItemPrefabScript.m_texture;
        Vector2 offset = commonItemPrefabScript.GetComponent<UIWidget>().localSize - commonItemTexture.localSize;
        float texWidth = scrollViewContentWidth - offset.x;
        float texHeight = (texWidth / paperSize.x) * paperSize.y;
        float itemHeight = texHeight + offset.y;

        m_itemHeight = (int)itemHeight;

        s_TextureWidth = Mathf.FloorToInt(texWidth);
        s_TextureHeight = Mathf.FloorToInt(texHeight);
    }

    private void Update() {
        // On the first frame only a file that is already loaded is picked up; handling it sets
        // ActiveModel, so the rebuild starts on the next frame.
        if (!m_isStarted) {
            m_isStarted = true;
            if (BelleMex.Instance.LoadedFile != null) {
                HandleOnCompleteOpenModel();
            }
            return;
        }
        if (ActiveModel == null) {
            return;
        }

        // A resized view needs the visible slots laid out again.
        if (m_scrollViewHeight != scrollViewWidget.height) {
            m_isNeedReDrawAll = true;
        }

        // A rebuild sets the height flag, and the height step sets the redraw flag, so this order
        // lets all three run in the same frame.
        if (m_isNeedRebuildAll) {
            m_isNeedRebuildAll = false;
            RebuildAll();
            m_isNeedReDrawAll = true;
        }

        if (m_isNeedToRecalucateItemsHeight) {
            m_isNeedToRecalucateItemsHeight = false;
            CalculateHeightOfItems();
        }
        // The item-height check keeps RedrawAll from dividing by zero before SetSize has run.
        if (m_itemHeight > 0 && m_isNeedReDrawAll) {
            m_isNeedReDrawAll = false;
            RedrawAll();
        }

        if (m_isNeedToScrollToCurrentPage) {
            m_isNeedToScrollToCurrentPage = false;

            // A matching page is clicked, and that sets the scroll flag again, so this block runs
            // once more next frame with PostCurrentPageItemData already null.
            if(PostCurrentPageItemData != null) {
                foreach(Ins_PageDesign_PageCardItemMeta itemMeta in m_pageCardMetaList) {
                    if(itemMeta.PageItemMeta.PageData == PostCurrentPageItemData) {
                        PostCurrentPageItemData = null;
                        HandleOnClick(itemMeta);
                        break;
                    }
                }
                PostCurrentPageItemData = null;
            }

            //Scroll to selected page.
            AdjustScrollBarPositionForItemMeta(m_CurrentPageCardMeta.PageItemMeta);
        }
    }

    /// <summary>
    /// Executes the static list before clearing the tracked selection.
    /// </summary>
    public void ClearSelection() {
        EventDelegate.Execute(onPrepareClearSelection);
        if (m_selectedPageCardMetaList.Count > 0) {
            foreach(Ins_PageDesign_PageCardItemMeta itemMeta in m_selectedPageCardMetaList) {
                itemMeta.IsSelected = false;
            }
            m_selectedPageCardMetaList.Clear();
        }
    }

    /// <summary>
    /// CurrentPageCardMeta already raised onChangedMultipleSelection; it is raised again here after
    /// the shift anchor is reset.
    /// </summary>
    public void HandleOnClick(Ins_PageDesign_PageCardItemMeta meta) {
        ClearSelection();

        CurrentPageCardMeta = meta;
        m_shiftSelectionStartedFrom = null;

        if (onChangedMultipleSelection != null) {
            onChangedMultipleSelection(ref m_selectedPageCardMetaList);
        }

        m_isNeedToScrollToCurrentPage = true;
    }

    /// <summary>
    /// The range runs from the anchor to the clicked card in either direction. For example, anchor
    /// 5 and click 2 swap to 2..5, card 2 becomes current (the setter adds it), ClearSelection
    /// drops it, and the loop selects 2, 3, 4 and 5.
    /// </summary>
    public void HandleOnClickWithShift(Ins_PageDesign_PageCardItemMeta meta) {
        if (m_shiftSelectionStartedFrom == null) {
            m_shiftSelectionStartedFrom = m_CurrentPageCardMeta;
        }

        int firstIndex = m_pageCardMetaList.IndexOf(m_shiftSelectionStartedFrom);
        int lastIndex = m_pageCardMetaList.IndexOf(meta);

        if (firstIndex > lastIndex) {
            // flip
            var temp = firstIndex;
            firstIndex = lastIndex;
            lastIndex = temp;
        }

        // Comparing first avoids raising the events and unloading assets when the current card is
        // already the range start.
        if (CurrentPageCardMeta != m_pageCardMetaList[firstIndex]) {
            CurrentPageCardMeta = m_pageCardMetaList[firstIndex];
        }
        ClearSelection();

        for (int i = firstIndex; i <= lastIndex; i++) {
            m_selectedPageCardMetaList.Add(m_pageCardMetaList[i]);
            m_pageCardMetaList[i].IsSelected = true;
        }

        if(onChangedMultipleSelection != null) {
            onChangedMultipleSelection(ref m_selectedPageCardMetaList);
        }
    }

    /// <summary>
    /// Passes true, so a missing InsData is created from the file before the pages are read.
    /// </summary>
    private void RebuildAll() {
        UpdatePageMetaList(true);
        UpdatePageCardMetaList(RedrawAllOnReBuild);
        RedrawAllOnReBuild = false;
        m_isNeedToScrollToCurrentPage = true;
    }

    public void UpdatePageCardMetaList(bool redrawAll = false) {
        // The position is taken from the old list. Inserting a page before it makes the same
        // position hold a different page after the rebuild.
        int curIndex = 0;
        if (m_CurrentPageCardMeta != null) {
            curIndex = m_pageCardMetaList.IndexOf(m_CurrentPageCardMeta);
        }
        // The card GameObjects are destroyed at once; RedrawAll recreates them for the new list.
        DestroyAllVisibleItem();

        // Card metas whose page is gone call Destroy here so they stop listening to the old item
        // and to the clear-selection list.
        foreach (Ins_PageDesign_PageCardItemMeta cardItemMeta in m_pageCardMetaList) {
            if (!m_pageMetaList.Contains(cardItemMeta.PageItemMeta)) {
                cardItemMeta.Destroy();
            }
        }
        m_pageCardMetaList.Clear();

        Ins_PageDesign_PageCardItemMeta lastCardItemMeta;
        foreach (Ins_PageDesign_PageItemMeta itemMeta in m_pageMetaList) {
            if (pageItemMetaToCardItemDic.TryGetValue(itemMeta, out lastCardItemMeta)) {
                //Reuse last CardItemMeta.
                lastCardItemMeta.PageItemMeta = itemMeta;
                m_pageCardMetaList.Add(lastCardItemMeta);
            } else {
                m_pageCardMetaList.Add(new Ins_PageDesign_PageCardItemMeta(itemMeta));
            }
        }
        pageItemMetaToCardItemDic.Clear();

        foreach (Ins_PageDesign_PageCardItemMeta cardItemMeta in m_pageCardMetaList) {
            // Add throws if the same page meta appears twice in m_pageMetaList.
            pageItemMetaToCardItemDic.Add(cardItemMeta.PageItemMeta, cardItemMeta);
            if (redrawAll) {
                cardItemMeta.NotifyChanged();
            }
        }

        if (m_pageCardMetaList.Count > 0) {
            // When pages were removed past the old position, or the old card is gone, the selection
            // falls back to the first page.
            if (curIndex < 0 || curIndex >= m_pageMetaList.Count) {
                curIndex = 0;
            }
            // HandleOnClick clears the selection, makes this card current and schedules a scroll
            // to it.
            HandleOnClick(m_pageCardMetaList[curIndex]);
        }

        // The card count may have changed, so the heights and scroll bar size are recomputed in
        // the next Update.
        m_isNeedToRecalucateItemsHeight = true;

        if (onChangedPageCardList != null) {
            onChangedPageCardList();
        }
    }

    private void UpdateInfo(ref List<Ins_PageDesign_PageCardItemMeta> selectedList) {
    }

    /// <summary>
    /// Returns -1 for a meta that is not in the list.
    /// </summary>
    public int GetPageIndex(Ins_PageDesign_PageItemMeta itemMeta) {
        return m_pageMetaList.IndexOf(itemMeta);
    }

    public int GetTotalNumPages() {
        return m_pageMetaList.Count;
    }

    private void RebuildPageMetaList() {
        // Requires the loaded file to have InsData.
        Ins_InsData insData = BelleMex.Instance.LoadedFile.InsData;

        //Destroy unused Ins_PageDesign_PageMeta.
        foreach (Ins_PageDesign_PageItemMeta metaItem in m_pageMetaList) {
            // Metas reported invalid are destroyed; the loop below then gives their pages a fresh
            // meta.
            if (!metaItem.IsValid) {
                metaItem.Destroy();
            }
        }

        m_pageMetaList.Clear();
        for (int i = 0; i < insData.PageDataList.Count; i++) {
            Ins_PageItemData pageItemData = insData.PageDataList[i];
            Ins_PageDesign_PageItemMeta pageItemMeta;
            if (!pageItemDataToPageItemMetaDic.TryGetValue(pageItemData, out pageItemMeta)) {
                pageItemMeta = new Ins_PageDesign_PageItemMeta(pageItemData);
            } else if (!pageItemMeta.IsValid) {
                pageItemMeta = new Ins_PageDesign_PageItemMeta(pageItemData);
            }
            m_pageMetaList.Add(pageItemMeta);
        }

        // After this the dictionary holds only the current pages; Add throws if one data object
        // appears twice in PageDataList.
        pageItemDataToPageItemMetaDic.Clear();
        foreach (Ins_PageDesign_PageItemMeta metaItem in m_pageMetaList) {
            pageItemDataToPageItemMetaDic.Add(metaItem.PageData, metaItem);
        }

    }
    public void UpdatePageMetaList (bool fromStepEdit = false) {
        // When InsData is missing it is built from the file, the step item data is rebuilt, and
        // the page-change subscription is added, since the subscribe attempt made when the model
        // opened returned early without InsData.
        if (fromStepEdit) {
            if (BelleMex.Instance.LoadedFile.InsData == null) {
                LDrawFile file = BelleMex.Instance.LoadedFile;
                file.InsData = new Ins_InsData();
                file.InsData.InitWithLDrawFile(file);

                Ins_StepItemDataManager.Instance.Rebuild(file, null);
                AddEventHandlerForInsData();
            }
            else {
                BelleMex.Instance.LoadedFile.InsData.UpdateFromLDrawStep(null);
            }
        }
        RebuildPageMetaList();
    }

    public Ins_PageDesign_PageItemMeta AddEmptyPage(int index, bool focusOnNewPage = true) {
        Ins_PageItemData pageData = BelleMexWrapper.Instance.Ins_PageDesign_AddEmptyPage(index, true);

        Ins_PageDesign_PageItemMeta pageMetaData = new Ins_PageDesign_PageItemMeta(pageData);
        // An index at or past the end appends.
        if (index >= m_pageMetaList.Count) {
            m_pageMetaList.Add(pageMetaData);
        } else {
            m_pageMetaList.Insert(index, pageMetaData);
        }

        // This reselects the old position; the focus below then moves the selection to the new
        // page.
        UpdatePageCardMetaList();

        if (focusOnNewPage) {
            HandleOnClick(m_pageCardMetaList[index]);
        }
        return pageMetaData;
    }

    public void AddEmptyPageBefore(Ins_PageDesign_PageItemMeta itemMeta) {
        // A null meta appends the new page at the end.
        int index = itemMeta == null ? m_pageMetaList.Count : m_pageMetaList.IndexOf(itemMeta);
        AddEmptyPage(index);
    }

    public Ins_PageDesign_PageItemMeta AddEmptyPageAfter(Ins_PageDesign_PageItemMeta itemMeta, bool focusOnNewPage = true) {
        // A null meta inserts at the front; a meta at index 3 gives a new page at index 4.
        int index = itemMeta == null ? 0 : m_pageMetaList.IndexOf(itemMeta) + 1;
        return AddEmptyPage(index, focusOnNewPage);
    }

    public void DeleteEmptyPage(Ins_PageDesign_PageItemMeta itemMeta) {
        if (itemMeta == null) {
            return;
        }
        // Empty pages are deleted at once. Any other page is deleted only after the user confirms,
        // so the deletion happens later in the window's callback.
        if (itemMeta.IsEmptyPage()) {
            _DeleteEmptyPage(itemMeta);
        } else {
            YesNoWindow win = YesNoWindow.Instantiate("Are you sure you want to delete this page? Any placed content inside will be discarded."
                , "Delete Page"
                , "Delete"
                , "Cancel");
            win.onSubmit = (bool ret) => {
                if (ret) {
                    _DeleteEmptyPage(itemMeta);
                }
            };
        }
    }

    private void _DeleteEmptyPage(Ins_PageDesign_PageItemMeta itemMeta) {
        // The page to select afterwards is at the same index, which now holds the next page, or
        // the new last page when the last one is removed. With 5 pages, deleting index 4 selects 3
        // and deleting index 1 selects the new index 1; with one page the index is -1 and nothing
        // is selected.
        int index = m_pageMetaList.Last() == itemMeta ? m_pageMetaList.Count - 2 : m_pageMetaList.IndexOf(itemMeta);
        Ins_InsData.Current.RemoveEmptyPage(itemMeta.PageData, true);
        m_pageMetaList.Remove(itemMeta);

        UpdatePageCardMetaList();

        if (index >= 0) {
            HandleOnClick(m_pageCardMetaList[index]);
        }
    }

    /// <summary>
    /// Subscribed to screen size changes.
    /// </summary>
    public void SetIsNeedToRecalucateItemIndexTrue() {
        m_isNeedToRecalucateItemsHeight = true;
    }

    private void CalculateHeightOfItems() {
        // The paper size in pixels sets the item height before the total height is computed.
        Vector2 paperSize = Ins_InsData.Current.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels);
        SetSize(paperSize);

        m_numOfItems = m_pageCardMetaList.Count;
        m_totalHeight = m_numOfItems * m_itemHeight;

        if (m_totalHeight != 0) {
            // The bar size is the visible fraction, at least 0.05; a 600-pixel view over 10 items
            // of 400 gives 0.15.
            verticalScrollBar.barSize = Mathf.Max((float)scrollViewWidget.height / m_totalHeight, 0.05f);
        } else {
            verticalScrollBar.barSize = 1;
        }
        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// DestroyImmediate removes the children at once, so a later GetChildList in the same frame
    /// does not see them, as it would with deferred Destroy.
    /// </summary>
    private void DestroyAllVisibleItem() {
        List<Transform> childList = flowlayout.GetChildList();
        Transform g = null;
        for (int i = 0; i < childList.Count; i++) {
            g = childList[i];
            DestroyImmediate(g.gameObject);
        }

        currentVisiblePageCardItemList.Clear();
        currentVisibleMetaList.Clear();
    }

    /// <summary>
    /// Set by SetIsNeedRebuildAll and reset by RebuildAll after use.
    /// </summary>
    bool RedrawAllOnReBuild{ get; set; }

    private void RedrawAll() {
        currentVisibleMetaList.Clear();
        currentVisiblePageCardItemList.Clear();

        m_scrollViewHeight = scrollViewWidget.height;
        // numOfItemsInView counts the items that fit fully; the render count rounds up and adds
        // one spare slot on each side.
        int numOfItemsInView = Mathf.FloorToInt((m_scrollViewHeight * 1.0f / m_itemHeight));
        int numOfItemsShouldRender = Mathf.CeilToInt(m_scrollViewHeight * 1.0f / m_itemHeight);
        if (numOfItemsShouldRender < 1) {
            numOfItemsShouldRender = 1;
        }
        numOfItemsShouldRender += 2;

        int itemStartIndex = 0;
        int itemEndIndex = 0;
        {
            // The first index is the number of items scrolled past minus one, held at 0 or above,
            // and the last index is capped by the item count and the slot count.
            itemStartIndex = ((int)-uiPanel.clipOffset.y) / m_itemHeight - 1;
            itemStartIndex = Mathf.Max(itemStartIndex, 0);
            itemEndIndex = itemStartIndex + m_numOfItems - 1;
            itemEndIndex = Mathf.Min(itemEndIndex, m_numOfItems - 1, itemStartIndex + numOfItemsShouldRender - 1);
        }

        // Start of the block of slot-count items that contains the first index; the wrap below
        // keeps each item on slot itemIndex mod slot count. For example, a 600 view with height
        // 250 gives 5 slots; with clipOffset.y -1100 and 20 items the start is 3 and the end 7,
        // and slots 0 to 4 show items 5, 6, 7, 3 and 4.
        int objIndex = ((itemStartIndex) / numOfItemsShouldRender) * numOfItemsShouldRender;
        int centerOffestX = m_scrollViewHeight / 2;
        List<Transform> childList = flowlayout.GetChildList();
        Transform childTransform = null;
        for (int j = 0; j <= numOfItemsShouldRender - 1; j++) {
            int itemIndex = objIndex + j;
            if (itemIndex < itemStartIndex && itemIndex + numOfItemsShouldRender < m_numOfItems) {
                itemIndex += numOfItemsShouldRender;
            } else if (itemIndex > itemEndIndex && itemIndex - numOfItemsShouldRender >= 0) {
                itemIndex -= numOfItemsShouldRender;
            }

            // Slot j reuses the j-th existing child, or a new card is instantiated when there are
            // fewer children.
            if (j >= childList.Count) {
                childTransform = null;
            } else {
                childTransform = childList[j];
                childTransform.gameObject.SetActive(true);
            }

            Ins_PageDesign_PageCardItemMeta meta = null;
            // Slots past the last item get no meta and their child is destroyed below.
            if (m_pageCardMetaList.Count > itemIndex) {
                meta = m_pageCardMetaList[itemIndex];

                if (childTransform == null) {
                    childTransform = GameObject.Instantiate(PageCardItemPrefab).transform;
                    childTransform.gameObject.SetActive(true);
                    childTransform.SetParent(flowlayout.transform);
                    childTransform.localScale = Vector3.one;
                }

                Ins_PageDesign_PageCardItem cardScript = childTransform.GetComponent<Ins_PageDesign_PageCardItem>();
                cardScript.ItemMeta = meta;
                cardScript.Resize(scrollViewWidget.width, m_itemHeight);
                cardScript.PageNumber(itemIndex + 1);
                // Setting the sibling index keeps child j on slot j for the next redraw.
                childTransform.SetSiblingIndex(j);

                currentVisibleMetaList.Add(meta);
                currentVisiblePageCardItemList.Add(childTransform);

                int offsetY = 0;
                // The left edge sits at half the width to the left, and items stack downward from
                // half the view height. For example, item 3 with height 250 in a 600 view sits at
                // y = -750 + 300 = -450.
                childTransform.GetComponent<UIWidget>().transform.localPosition = new Vector3(-scrollViewWidget.width / 2, -itemIndex * m_itemHeight + centerOffestX + offsetY, 0);
            }
            if (meta == null && childTransform != null) {
                DestroyImmediate(childTransform.gameObject);
                childTransform = null;
            }
        }
        // Children beyond the pool are hidden rather than destroyed.
        for(int i = numOfItemsShouldRender; i < childList.Count; ++ i) {
            childList[i].gameObject.SetActive(false);
        }

        scrollView.InvalidateBounds();

        // The bar value is the scrolled distance over the scrollable distance: clipOffset.y -1100,
        // total 5000 and view 600 give 1100 / 4400 = 0.25.
        verticalScrollBar.value = -uiPanel.clipOffset.y / (m_totalHeight - scrollViewWidget.height);

        if (verticalScrollBar.barSize > 0.999f) {
            verticalScrollBar.gameObject.SetActive(false);
        }
        else {
            verticalScrollBar.gameObject.SetActive(true);
        }

        // When even the fully visible count exceeds the items, the list is pinned to the top.
        if (m_numOfItems < numOfItemsInView) {
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1;
            verticalScrollBar.value = 0;
        }
    }

    /// <summary>
    /// Moves the bar just enough to bring the page into the fully visible range; with 20 items, 3
    /// in view (17 out of view) and the view starting at item 4.4, page 2 moves the value by (2 -
    /// 4.4) / 17 = -0.141.
    /// </summary>
    public void AdjustScrollBarPositionForItemMeta (Ins_PageDesign_PageItemMeta itemMeta) {
        if (m_itemHeight == 0 || m_totalHeight == 0) {
            return;
        }

        int index = m_pageMetaList.IndexOf(itemMeta);
        int numOfItemsInView = Mathf.CeilToInt(m_scrollViewHeight * 1.0f / m_itemHeight);
        if (numOfItemsInView < 1) {
            numOfItemsInView = 1;
        }

        float numOfItemsOutOfView = m_numOfItems - numOfItemsInView;

        // Fractional range of item positions in view; rounding inward keeps only the fully visible
        // items.
        float floatItemStartIndex = (-uiPanel.clipOffset.y / m_itemHeight);
        float floatItemEndIndex = floatItemStartIndex + m_scrollViewHeight * 1.0f / m_itemHeight - 1;

        int itemStartIndex = Mathf.CeilToInt(floatItemStartIndex);
        int itemEndIndex = Mathf.FloorToInt(floatItemEndIndex);

        // A page above the view is moved to the top of it, and a page below the view to the
        // bottom.
        if(index < itemStartIndex) {
            verticalScrollBar.value += (index - floatItemStartIndex) / numOfItemsOutOfView;
        } else if(index > itemEndIndex) {
            verticalScrollBar.value += (index - floatItemEndIndex) / numOfItemsOutOfView;
        }

        // A full-size bar means everything fits, so the value returns to the top.
        if(verticalScrollBar.barSize == 1) {
            verticalScrollBar.value = 0;
        }
    }

    private void OnScrollViewMove() {
        // When the panel is taller than the content, the scroll is pinned to the top.
        if (scrollView.GetComponent<UIPanel>().height > m_totalHeight) {
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1;
            verticalScrollBar.value = 0;
        }

        if (onScroll != null) {
            onScroll();
        }
        m_isNeedReDrawAll = true;
    }

    private void OnHandleVerticalScrollBarValueChanged() {
        // This is the inverse of the mapping in RedrawAll: value 0.25 with 5000 total and a 600
        // view gives clipOffset.y -1100, and the panel is moved up by 1100.
        uiPanel.clipOffset = new Vector2(0, -verticalScrollBar.value * (m_totalHeight - scrollViewWidget.height));
        uiPanel.transform.localPosition = new Vector3(0, -uiPanel.clipOffset.y, 0);
        m_isNeedReDrawAll = true;
    }

    private void OnHandlePageDataListModified() {
        // Any page data change leads to a full rebuild in the next Update.
        m_isNeedRebuildAll = true;
    }

    private void HandleOnPrepareOpenLDrawFile() {
        // The subscription sits on the current file's InsData, so it is removed before another
        // file replaces it.
        RemoveEventHandlerForInsData();
    }

    private void AddEventHandlerForInsData() {
        if(BelleMex.Instance.LoadedFile == null || BelleMex.Instance.LoadedFile.InsData == null) {
            return;
        }
        BelleMex.Instance.LoadedFile.InsData.onPageDataChanged += OnHandlePageDataListModified;
    }

    private void RemoveEventHandlerForInsData() {
        if (BelleMex.Instance.LoadedFile == null || BelleMex.Instance.LoadedFile.InsData == null) {
            return;
        }
        BelleMex.Instance.LoadedFile.InsData.onPageDataChanged -= OnHandlePageDataListModified;
    }

    private void HandleOnCompleteOpenModel() {
        // The first submodel becomes the active model, and that setter schedules the rebuild.
        ActiveModel = BelleMex.Instance.LoadedFile.SubModels[0];
        AddEventHandlerForInsData();
    }

    private void HandleOnUpdateStyle() {
        // Only the cards that currently have objects are refreshed.
        foreach (Transform pageCardItemTransform in currentVisiblePageCardItemList) {
            Ins_PageDesign_PageCardItem pageCardItem = pageCardItemTransform.GetComponent<Ins_PageDesign_PageCardItem>();
            pageCardItem.UpdateAll();
        }
    }

    public void OnUpdateLocalStyleForSelectedPages() {
        // Only visible cards whose meta is selected are refreshed.
        foreach (Transform pageCardItemTransform in currentVisiblePageCardItemList) {
            Ins_PageDesign_PageCardItem pageCardItem = pageCardItemTransform.GetComponent<Ins_PageDesign_PageCardItem>();
            if (!pageCardItem.ItemMeta.IsSelected) {
                continue;
            }
            pageCardItem.UpdateAll();
        }
    }
}
