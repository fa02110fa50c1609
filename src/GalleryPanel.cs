/*
 * Shows the parts of the current palette as a scrolling grid of rendered tiles, grouped under
 * category titles, and shows a description area when there is nothing to list. The grid is
 * virtualized: only enough tile objects for the visible rows plus two spare rows are created, and
 * they are moved to new grid slots as the view scrolls. Event handlers from the library,
 * preferences and UI mostly just set dirty flags, and Update handles them each frame in a fixed
 * order: re-init, size change, layout rebuild, scroll reset, then tile rendering. Layout lives in
 * two index maps. Each item gets a grid slot, each category is padded to whole rows, and each slot
 * carries a vertical offset that grows by 24 pixels per category title above it. A background
 * thread debounces search keystrokes and runs the cached search once typing has paused for 200 ms.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// The center panel of the building interface. 
/// This method will render the parts and will also 
/// display their descriptions in a scollable area.
/// </summary>

public class GalleryPanel : MonoBehaviour
{
    /// <summary>
    /// Signature of onGalleryPanelUpdated, which repositionTextures raises each time it lays tiles
    /// out for a new visible range.
    /// </summary>
    public delegate void VoidDelegate();

    /// <summary>
    /// Set in Start and OnEnable to the instance that last ran them; the search thread is created
    /// from the method of this instance.
    /// </summary>
    public static GalleryPanel current = null;

    private int mItemWidth = 64;
    /// <summary>
    /// Tile edge in pixels. Submodel palettes use 1.5 times the configured width, so 64 becomes 96,
    /// which also crosses the 96-pixel threshold at which each tile's Desc child is shown.
    /// </summary>
    private int ItemWidth
    {
        get
        {
            if (defaultBucket != null && defaultBucket.IsASubmodelPalette)
            {
                return (int)((float)mItemWidth * 1.5f);
            }
            return mItemWidth;
        }
    }

    public Bucket Bucket
    {
        get
        {
            return defaultBucket;
        }
    }

    /// <summary>
    /// numOfItem counts every grid slot, including the padding slots that end each category's last
    /// row. numOfImage is the number of tile objects created, never more than numOfItem once
    /// prepareTextures has run.
    /// </summary>
    int numOfItem;
    int numOfImage;
    
    /// <summary>
    /// One render target per tile, kept in the same order as the grid's children, so tile i always
    /// renders into texture i.
    /// </summary>
    private List<Texture2D> texture2dList;
    /// <summary>
    /// Camera info returned by the first render of each item. It is reused for later renders and
    /// for right-drag rotation, and its isChanged flag marks the item for re-rendering.
    /// </summary>
    private Dictionary<BucketItem, CameraControlInfo> cameraTransformMap;

    private Bucket defaultBucket;
    private UIGrid uiGridForBrickTexture;
    /// <summary>
    /// Set whenever tiles are added or removed, so that ChildListOfGridForBrickTexture fetches the
    /// grid's child list again.
    /// </summary>
    private bool isNeedToUpdateChildOfGridForBrickTexture = false;
    private UIGrid uiGridForCategoryTitles;
    private UIWidget scrollViewWidget = null;

    private UIPanel uiPanel;
    private UIScrollView uiScrollView;

    private UIWidget uiDescriptionArea;
    private UILabel uiDescription;
    private UISprite uiDescription_icon;
    private UILabel uiDescription_title;

    private UIWidget m_partDesignerWidget;
    private SBButton m_partDesignerButton;

    private UIScrollBar verticalScrollBar;

    public Texture2D defaultTextureForLoading;

    /// <summary>
    /// Title offset of the last category laid out. It is used as the y offset for any slot missing
    /// from indexToYOffsetMap.
    /// </summary>
    int m_LastOffset = 0;

    [NonSerialized]
    public VoidDelegate onGalleryPanelUpdated = null;

    private static GameObject TexturePrefab = null;

    /// <summary>
    /// Maps a grid slot to the item shown there. Padding slots have no entry, and
    /// repositionTextures hides tiles placed on them.
    /// </summary>
    private Dictionary<int, BucketItem> indexToBucketItemMap = new Dictionary<int, BucketItem>();
    /// <summary>
    /// Maps a grid slot to the total height of the category titles above it; a tile's y is its row
    /// times ItemWidth plus this value.
    /// </summary>
    private Dictionary<int, int> indexToYOffsetMap = new Dictionary<int, int>();
    /// <summary>
    /// Visible slot range of the last layout. repositionTextures returns early when the range is
    /// unchanged, and prepareTextures resets both to -1 to force a new layout.
    /// </summary>
    private int prevStartIndex = -1;
    private int prevEndIndex = -1;
    /// <summary>
    /// Last palette color seen, so a repeated notice for the same color does not mark every tile
    /// for re-rendering.
    /// </summary>
    private int previouseColorCode = -1;

    private List<Bucket> categoryList = new List<Bucket>();
    /// <summary>
    /// Title y position for each laid-out category, used to anchor the title widgets and by
    /// ScrollToCategory.
    /// </summary>
    private Dictionary<Bucket, int> categoryYOffsetForTitleMap = new Dictionary<Bucket, int>();

    private List<Transform> m_childListForBrickTexture = null;

    /// <summary>
    /// Full content height computed by repositionTextures; it converts between the scroll bar value
    /// and the panel clip offset.
    /// </summary>
    private float mTotalHeight = 0;
    private bool m_isNeedUpdateBuildingPaletteSizeChanged = false;

    private string recentTitle = "Place a part in the viewport first to see recent parts.";
    private string recentDesc = "Your recently used parts will be displayed here.";
    /// <summary>
    /// Title and text UpdateDescriptionAndLayout shows for an empty custom palette; the hidden-part
    /// and no-result strings below cover its other two cases.
    /// </summary>
    private string customTitle = "Add parts to custom palettes that you manage";
    private string customDesc = "To add a part to a palette, right-click any part in the Master Palette, select \"Add to Palette\" and choose the palette you would like to add to.\n\nTo create a new palette, choose \"Config\" at the bottom of the palette list. \nYou can rename or delete any custom palette by selecting the corresponding option next to the palette name on the Custom Palettes Config Window.";
    private string noSearchResult = "There are no results that match your search.";
    private string hiddenTitle = "Hide parts that you rarely use.";
    private string hiddenDesc = "To hide a part from the master palette, right-click any part and select \"Hide\".\nYou can always restore parts by right-click on a part and select \"Restore\".";

    /// <summary>
    /// Dirty flags consumed by Update. They start true, so the first frame that passes Update's
    /// readiness checks does a full build.
    /// </summary>
    private bool isNeedReposition = true;
    private bool isNeedReInit = true;
    private bool isNeedRedrawCategoryTitles = true;
    private bool isNeedResetScrollPos = true;
    
    /// <summary>
    /// Set by OnSearchKeywordChanged and cleared by the search thread just before it runs the
    /// query.
    /// </summary>
    private bool mIsNeedtoUpdateSearch = false;
    private Thread threadForSearch = null;

    /// <summary>
    /// Use this variable to only run the search (query to the database) when the search is not changed
    /// for 200ms.
    /// </summary>
    private long prevSearchTime = -1;

    /// <summary>
    /// Shared clock for the search debounce, read by both the main thread and the search thread.
    /// </summary>
    System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();


    /// <summary>
    /// Columns that fit the widget width minus a 24-pixel margin; e.g. width 300 and ItemWidth 64
    /// give 276 / 64 = 4. Never returns less than 1.
    /// </summary>
    private int getNumOfColumn()
    {

        int numOfColumn = ((int)this.scrollViewWidget.width - 24) / ItemWidth;
        if (numOfColumn < 1) numOfColumn = 1;
        
        return numOfColumn;

    }

    /// <summary>
    /// getComponents must run before initEventHanlder, because the handlers attach to the scroll
    /// bar and part designer button it finds. current must be set before the thread is built from
    /// it.
    /// </summary>
    private void Start()
    {
        cameraTransformMap = new Dictionary<BucketItem, CameraControlInfo>();
        texture2dList = new List<Texture2D>();

        getComponents();

        initEventHanlder();
        
        current = this;

        mItemWidth = Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth;

        // Unity calls OnEnable before Start, so the thread normally exists already and this check
        // keeps a second one from starting.
        if (threadForSearch == null)
        {
            threadForSearch = new Thread(GalleryPanel.current.threadWorkForSearch);
            threadForSearch.Start();
        }
    }

    void OnEnable()
    {
        current = this;

        if (threadForSearch == null)
        {
            threadForSearch = new Thread(GalleryPanel.current.threadWorkForSearch);
            threadForSearch.Start();
        }

        mItemWidth = Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth;
    }

    /// <summary>
    /// Aborts the search thread and clears the field so the next OnEnable starts a fresh one; any
    /// exception from the abort is discarded.
    /// </summary>
    void OnDisable()
    {
        try
        {
            if (threadForSearch != null)
                threadForSearch.Abort();
            threadForSearch = null;
        }
        catch
        {
        }
    }

    #region event handler

    /// <summary>
    /// Handles palette reloads, palette switches, category library changes and filter or category
    /// mode changes. Clearing the camera map makes every item render again with a new camera, and
    /// any drag in progress is stopped before its tile can be reassigned.
    /// </summary>
    private void OnCurrentBucketChanged()
    {
        defaultBucket = BucketLibrary.Instance.CurrentPalette;
        
        this.isNeedReInit = true;
        
        if (cameraTransformMap != null)
            cameraTransformMap.Clear();
        
        if (DragDropBrick.draggingDragDropBrick != null)
            DragDropBrick.draggingDragDropBrick.StopDragging(null, true);
    }

	/// <summary> 
	/// The below statment is meant to use for expanding / shrinking the height of the entire palette widget. It may reposition all the textures and categoryTitles.
	/// This statement has a overhead, instead of updateAnchors() . You better use updateAnchors()
	/// </summary>
    public void OnBuildingPaletteSizeChanged()
    {
        // Only sets flags; Update applies the size change next frame, before the layout rebuild in
        // the same frame.
        this.m_isNeedUpdateBuildingPaletteSizeChanged = true;

        this.isNeedRedrawCategoryTitles = true;
        this.isNeedReposition = true;
    }

    /// <summary>
    /// Marks every rendered item as changed, so UpdateBrickTextures redraws them in the new palette
    /// color.
    /// </summary>
    private void OnCurrentColorChanged(int colorCode)
    {
        if (previouseColorCode != colorCode)
        {
            foreach (var v in cameraTransformMap.Values)
            {
                v.isChanged = true;
            }
        }
        previouseColorCode = colorCode;
    }

    /// <summary>
    /// Also bound to the rendering quality change; both force every cached tile to render again.
    /// </summary>
    private void OnOutlineEdgeChanged()
    {
        foreach (var v in cameraTransformMap.Values)
        {
            v.isChanged = true;
        }
    }

    /// <summary>
    /// The new width takes effect at once in ItemWidth, and the re-init in Update recreates the
    /// textures at that size.
    /// </summary>
    private void OnItemSizeChanged()
    {
        mItemWidth = Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth;

        this.isNeedReInit = true;

    }

    /// <summary>
    /// Also assigned to each group head's collapsing callback, so expanding or collapsing a group
    /// rebuilds the layout.
    /// </summary>
    private void OnBucketUpdated()
    {
        this.isNeedReposition = true;
        this.isNeedRedrawCategoryTitles = true;
    }

    /// <summary>
    /// Records when the keyword changed; the search thread waits until 200 ms pass with no newer
    /// change. For keystrokes at 1000 and 1150 ms, the query runs at the first poll at or after
    /// 1350 ms. Exceptions from resetting the category scroll bar are ignored.
    /// </summary>
    private void OnSearchKeywordChanged()
    {
        this.prevSearchTime = sw.ElapsedMilliseconds;
        this.mIsNeedtoUpdateSearch = true;
        try
        {
            if (BottomPanel_Category.Current != null)
                BottomPanel_Category.Current.resetScrollBarPos();
        }
        catch
        {
        }
    }

    /// <summary>
    /// http://answers.unity3d.com/questions/801898/c-how-to-use-and-kill-system-threading-thread-when.html
    /// </summary>
    private void threadWorkForSearch()
    {
        // Polls every 50 ms while no search is pending. The flag is cleared before the query runs,
        // so a keystroke during the query sets it again and triggers another run. A query that
        // throws is not retried until the next keystroke.
        while (true)
        {
            if (!mIsNeedtoUpdateSearch)
            {
                Thread.Sleep(50);
                continue;
            }

            if (sw.ElapsedMilliseconds - prevSearchTime >= 200 && BucketLibrary.Instance.IsPaletteReady)
            {
                try
                {
                    this.mIsNeedtoUpdateSearch = false;
                    BucketLibrary.Instance.updateCachedSearchResult(BuildingPaletteSearch.Instance.SearchKeyword);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Raised by the library after a cached search completes. Update then rebuilds the layout and
    /// scrolls back to the top.
    /// </summary>
    private void OnSearchResultChanged()
    {
        isNeedReposition = true;
        this.isNeedRedrawCategoryTitles = true;
        this.isNeedResetScrollPos = true;
    }

    /// <summary>
    /// Destroys every tile texture and creates a new one at the current ItemWidth for each existing
    /// tile, resizing the tile widgets and colliders to match. The tile count is not changed here;
    /// prepareTextures adjusts it later. mainTexture is cleared so no tile keeps showing a
    /// destroyed texture.
    /// </summary>
    private void resizeTexture()
    {
        foreach (Texture2D t in texture2dList)
        {
            UnityEngine.Object.Destroy(t);
        }
        texture2dList.Clear();

        UITexture uiTexture;

        List<Transform> childList = this.ChildListOfGridForBrickTexture;
        for (int i = 0; i < numOfImage; i++)
        {
            uiTexture = childList[i].GetComponent<UITexture>();

            if (ItemWidth < 96)
            {
                uiTexture.transform.Find("Desc").gameObject.SetActive(false);
            }
            else
            {
                uiTexture.transform.Find("Desc").gameObject.SetActive(true);
            }

            UIWidget uiWidget = uiTexture.GetComponent<UIWidget>();
            uiWidget.width = ItemWidth;
            uiWidget.height = ItemWidth;
            uiTexture.GetComponent<BrickTexture>().updateSize();
            uiWidget.ResizeCollider();

            uiTexture.mainTexture = null;
            texture2dList.Add(new Texture2D(ItemWidth, ItemWidth));
        }
    }

    /// <summary>
    /// Display title, description, and hide BottomPanel_Description for hiddent part and custom palette.
    /// </summary>
    private void UpdateDescriptionAndLayout()
    {
        // Checks three cases in order: empty hidden-parts palette, empty custom palette, then no
        // items at all, such as a search with no matches. In any other case the area is hidden.
        // The part designer widget starts hidden and is shown only in the no-results case, and
        // only when the download URL starts with "http".
        bool isToActiveAreaForDescription = false;
        m_partDesignerWidget.gameObject.SetActive(false);

        if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.HiddenParts
        && (BucketLibrary.Instance.CurrentPalette.AllBucketItemList.Count == 0)
        )
        {
            this.uiDescription_title.text = this.hiddenTitle;
            this.uiDescription.text = this.hiddenDesc;
            this.uiDescription_icon.spriteName = "transparent";
            this.uiDescriptionArea.UpdateAnchors();
            isToActiveAreaForDescription = true;
        }
        else if (BucketLibrary.Instance.IsCurrentCustomPalette()
         && (BucketLibrary.Instance.CurrentPalette.AllBucketItemList.Count == 0))
        {
            this.uiDescription_title.text = this.customTitle;
            this.uiDescription.text = this.customDesc;
            this.uiDescription_icon.spriteName = "custom";
            this.uiDescriptionArea.UpdateAnchors();
            isToActiveAreaForDescription = true;
        }
        else if (this.numOfItem == 0)
        {
            this.uiDescription_title.text = string.Empty;
            this.uiDescription.text = this.noSearchResult;
            this.uiDescription_icon.spriteName = "transparent";

            if(MenuHandler.PartDesignerDownloadURL.StartsWith("http"))
            {
                m_partDesignerWidget.gameObject.SetActive(true);
                m_partDesignerWidget.UpdateAnchors();
            }

            this.uiDescriptionArea.UpdateAnchors();
            isToActiveAreaForDescription = true;
        }
        uiDescriptionArea.gameObject.SetActive(isToActiveAreaForDescription);
    }

    #endregion

    #region prepare data

    /// <summary>
    /// Rebuilds the slot maps, category list and title widgets. It returns at once unless
    /// isNeedRedrawCategoryTitles is set, so the repositioning done on every scroll does not
    /// rebuild them. Favorite buckets come first, then the mode's categories not yet placed, then
    /// the custom parts palette, then a submodel palette.
    /// </summary>
    private void prepareCategoryTitlesAndBucketItemMap()
    {
        if (this.uiPanel == null)
            return;

        if (this.uiGridForCategoryTitles == null)
            return;
        if (!this.isNeedRedrawCategoryTitles)
            return;

        indexToBucketItemMap.Clear();
        indexToYOffsetMap.Clear();

        categoryYOffsetForTitleMap.Clear();

        categoryList.Clear();
        this.m_LastOffset = 0;

        int numOfColumn = this.getNumOfColumn();

        int index = 0;
        // Starts at 24 for the first title and grows by 24 per placed category, so the items of
        // the k-th category (counting from 1) sit 24 * k pixels below their grid rows.
        int offsetForNextCategory = 24;


        // Each of the three palette modes selects its own favorites collection here and its own
        // category collection in the second pass.
        System.Collections.ICollection bucketIterator = null;
        if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
        {
            bucketIterator = BucketLibrary.Instance.FavoriteBuckets_XP;
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BricksAndLogic)
        {
            bucketIterator = BucketLibrary.Instance.FavoriteBuckets_BL;
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color)
        {
            bucketIterator = BucketLibrary.Instance.FavoriteBuckets_Color;
        }
        foreach (Bucket b in bucketIterator)
        {
            List<BucketItem> list = b.CachedBucketItemList;
            // Empty and meta categories get no title and no slots.
            if (list.Count == 0)
                continue;
            if (b.IsMetaCategory)
                continue;

            categoryList.Add(b);
            {
                // Title y is the title offset plus the height of the rows before it; e.g. 4
                // columns, ItemWidth 64, a category starting at slot 8 with offset 48 gives 48 + 2
                // * 64 = 176.
                categoryYOffsetForTitleMap.Add(b, offsetForNextCategory + index / numOfColumn * this.ItemWidth);

                // Items are laid out one per slot when the palette does not group bricks, and
                // always in Color mode.
                if (BucketLibrary.Instance.CurrentPalette.IsUsingGroupedBrick == false
                    || Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        indexToBucketItemMap.Add(index + i, list[i]);
                        indexToYOffsetMap.Add(index + i, offsetForNextCategory);
                    }

                    // Rounds up to whole rows so the next category starts on a new row; 10 items
                    // in 4 columns take 12 slots, and slots 10 and 11 stay empty.
                    index += Mathf.CeilToInt(list.Count * 1.0f / numOfColumn) * numOfColumn;
                }
                else // grouped
                {
                    // Grouped layout: each group head always takes a slot, and its members follow
                    // only while it is expanding. The head's collapsing callback is pointed at
                    // OnBucketUpdated.
                    int indexForDisplay = 0;
                    foreach (KeyValuePair<BucketItem, List<BucketItem>> KVPair in b.GroupedBucketItemList)
                    {
                        KVPair.Key.onCollapsingStateChanged = this.OnBucketUpdated;
                        indexToBucketItemMap.Add(index + indexForDisplay, KVPair.Key);
                        indexToYOffsetMap.Add(index + indexForDisplay, offsetForNextCategory);
                        indexForDisplay++;
                        if (KVPair.Key.IsExpanding)
                        {
                            for (int i = 0; i < KVPair.Value.Count; i++)
                            {
                                indexToBucketItemMap.Add(index + indexForDisplay, KVPair.Value[i]);
                                indexToYOffsetMap.Add(index + indexForDisplay, offsetForNextCategory);
                                indexForDisplay++;
                            }
                        }
                    }
                    index += Mathf.CeilToInt(indexForDisplay * 1.0f / numOfColumn) * numOfColumn;
                }
            }
            this.m_LastOffset = offsetForNextCategory;
            offsetForNextCategory += 24;
        }

        // The second pass uses the same layout rules over the full category list for the current
        // mode.
        if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
        {
            bucketIterator = BucketLibrary.Instance.CategoriesForXPMode;
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BricksAndLogic)
        {
            bucketIterator = BucketLibrary.Instance.CategoriesForBLMode;
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color)
        {
            bucketIterator = BucketLibrary.Instance.CategoriesForColorMode;
        }
        foreach (Bucket b in bucketIterator)
        {
            List<BucketItem> list = b.CachedBucketItemList;
            if (list.Count == 0)
                continue;
            if (b.IsMetaCategory)
                continue;
            // Skips categories already placed in the favorites pass; a second Dictionary.Add for
            // the same key would throw.
            if (categoryYOffsetForTitleMap.ContainsKey(b))
                continue;

            categoryList.Add(b);
            {
                categoryYOffsetForTitleMap.Add(b, offsetForNextCategory + index / numOfColumn * this.ItemWidth);

                if (BucketLibrary.Instance.CurrentPalette.IsUsingGroupedBrick == false
                    || Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        indexToBucketItemMap.Add(index + i, list[i]);
                        indexToYOffsetMap.Add(index + i, offsetForNextCategory);
                    }

                    index += Mathf.CeilToInt(list.Count * 1.0f / numOfColumn) * numOfColumn;
                }
                else // grouped
                {
                    int indexForDisplay = 0;
                    foreach (KeyValuePair<BucketItem, List<BucketItem>> KVPair in b.GroupedBucketItemList)
                    {
                        KVPair.Key.onCollapsingStateChanged = this.OnBucketUpdated;
                        indexToBucketItemMap.Add(index + indexForDisplay, KVPair.Key);
                        indexToYOffsetMap.Add(index + indexForDisplay, offsetForNextCategory);
                        indexForDisplay++;
                        if (KVPair.Key.IsExpanding)
                        {
                            for (int i = 0; i < KVPair.Value.Count; i++)
                            {
                                indexToBucketItemMap.Add(index + indexForDisplay, KVPair.Value[i]);
                                indexToYOffsetMap.Add(index + indexForDisplay, offsetForNextCategory);
                                indexForDisplay++;
                            }
                        }
                    }
                    index += Mathf.CeilToInt(indexForDisplay * 1.0f / numOfColumn) * numOfColumn;
                }
            }
            this.m_LastOffset = offsetForNextCategory;
            offsetForNextCategory += 24;
        }
        //Custom parts
        if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.CustomParts)
        {
            // The custom parts palette is added as one more category only while it is the current
            // palette, always with one item per slot.
            categoryList.Add(BucketLibrary.Instance.CustomParts);
            {
                this.categoryYOffsetForTitleMap.Add(BucketLibrary.Instance.CustomParts, offsetForNextCategory + index / numOfColumn * this.ItemWidth);

                for (int i = 0; i < BucketLibrary.Instance.CustomParts.CachedBucketItemList.Count; i++)
                {
                    indexToBucketItemMap.Add(index + i, BucketLibrary.Instance.CustomParts.CachedBucketItemList[i]);
                    indexToYOffsetMap.Add(index + i, offsetForNextCategory);
                }

                int m_LastCheckCount = Mathf.CeilToInt(BucketLibrary.Instance.CustomParts.CachedBucketItemList.Count * 1.0f / numOfColumn) * numOfColumn;
                index += m_LastCheckCount;

                this.m_LastOffset = offsetForNextCategory;
                offsetForNextCategory += 24;
            }
        }
        //Favorite Submodel
        if (BucketLibrary.Instance.CurrentPalette.IsASubmodelPalette)
        {
            categoryList.Add(BucketLibrary.Instance.CurrentPalette);
            {
                this.categoryYOffsetForTitleMap.Add(BucketLibrary.Instance.CurrentPalette, offsetForNextCategory + index / numOfColumn * this.ItemWidth);
                
                for (int i = 0; i < BucketLibrary.Instance.CurrentPalette.CachedBucketItemList.Count; i++)
                {
                    indexToBucketItemMap.Add(index + i, BucketLibrary.Instance.CurrentPalette.CachedBucketItemList[i]);
                    indexToYOffsetMap.Add(index + i, offsetForNextCategory);
                }
                
                int m_LastCheckCount = Mathf.CeilToInt(BucketLibrary.Instance.CurrentPalette.CachedBucketItemList.Count * 1.0f / numOfColumn) * numOfColumn;
                index += m_LastCheckCount;
                
                this.m_LastOffset = offsetForNextCategory;
                offsetForNextCategory += 24;
            }
        }

        // Every category takes a whole number of rows, so numOfItem is always a multiple of the
        // column count.
        this.numOfItem = index;
        
        // Old title widgets are destroyed and one title per category is instantiated, labelled
        // with the bucket name and its item count. Unity's Destroy is deferred to the end of the
        // frame.
        List<Transform> childList = this.uiGridForCategoryTitles.GetChildList();

        foreach (Transform child in childList)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }

        //Add category label
        foreach (Bucket b in categoryList)
        {
            GameObject go = UnityEngine.Object.Instantiate(Resources.Load("CategoryTitle")) as GameObject;
            go.transform.parent = this.uiGridForCategoryTitles.transform;
            go.transform.localScale = Vector3.one;
            go.transform.position = Vector3.zero;
            go.transform.Find("Label").GetComponent<UILabel>().text = b.BucketName + " (" + b.CachedBucketItemList.Count + ")";

            UIWidget wg = go.GetComponent<UIWidget>();
            wg.topAnchor.target = this.uiGridForCategoryTitles.transform;
            wg.bottomAnchor.target = this.uiGridForCategoryTitles.transform;
            wg.leftAnchor.target = this.uiGridForCategoryTitles.transform;
            wg.rightAnchor.target = this.uiGridForCategoryTitles.transform;

            // Each title spans 24 pixels, from 20 above to 4 below its negated offset; for offset
            // 176 the top anchor is -156 and the bottom -180.
            wg.topAnchor.absolute = -categoryYOffsetForTitleMap[b] + 20;
            wg.bottomAnchor.absolute = -categoryYOffsetForTitleMap[b] - 4;
            wg.leftAnchor.absolute = 0;
            wg.rightAnchor.absolute = 0;

            // The anchors are resolved once when the widget starts rather than every frame.
            wg.updateAnchors = UIRect.AnchorUpdate.OnStart;
        }

        this.isNeedRedrawCategoryTitles = false;
    }

    /// <summary>
    /// Call this after the screen resize. Initialize should be called only once, since this will destroy 
    /// all textures (that have been cached) and recreate a lot of them.
    /// </summary>
    private void prepareTextures()
    {
        // Sizes the tile pool as the visible rows, rounded up, plus two spare rows, times the
        // columns, capped at the item count. E.g. height 300, ItemWidth 64 and 4 columns give
        // ceil(300 / 64) = 5 rows and (5 + 2) * 4 = 28 tiles; with 20 items only 20 are kept.
        if (this.uiPanel == null)
            return;

        if (this.uiGridForBrickTexture == null)
            return;


        int numOfColumn = this.getNumOfColumn();
        int numOfRow = Mathf.CeilToInt(scrollViewWidget.height * 1.0f / ItemWidth);
        if (numOfRow < 1)
            numOfRow = 1;

        int need_numOfImage = (numOfRow + 2) * numOfColumn;
        need_numOfImage = Mathf.Min(need_numOfImage, numOfItem);

        // Reset even when the pool size is unchanged, so the next repositionTextures lays out
        // again.
        prevStartIndex = -1;
        prevEndIndex = -1;

        if (numOfImage == need_numOfImage)
            return;

        isNeedToUpdateChildOfGridForBrickTexture = true;

        if (numOfImage > need_numOfImage)
        {
            // Removes at index need_numOfImage on every pass so the remaining entries shift down.
            // DestroyImmediate takes the child out at once; a deferred Destroy would leave
            // GetChild returning the same child on the next pass.
            for (int i = need_numOfImage; i < numOfImage; i++)
            {
                UnityEngine.Object.Destroy(texture2dList[need_numOfImage]);
                texture2dList.RemoveAt(need_numOfImage);

                UnityEngine.Object.DestroyImmediate(uiGridForBrickTexture.GetChild(need_numOfImage).gameObject);
            }
        }
        else
        {
            // The tile prefab is loaded once and kept in a static field shared by all instances.
            if (GalleryPanel.TexturePrefab == null)
                GalleryPanel.TexturePrefab = Resources.Load("Texture_Collapsable") as GameObject;
            for (int i = numOfImage; i < need_numOfImage; i++)
            {
                GameObject go = (GameObject)UnityEngine.Object.Instantiate(TexturePrefab);
                go.transform.parent = this.uiGridForBrickTexture.transform;
                // Named by index at first; UpdateBrickTextures later renames each tile to its
                // model file name.
                go.name = "" + i;

                UITexture uiTexture = go.GetComponent<UITexture>();
                uiTexture.mainTexture = null;
                go.transform.localScale = Vector3.one;
                go.transform.position = Vector3.zero;

                uiTexture.depth = 1;

                if (ItemWidth < 96)
                {
                    go.transform.Find("Desc").gameObject.SetActive(false);
                }
                else
                {
                    go.transform.Find("Desc").gameObject.SetActive(true);
                }

                UIWidget uiWidget = uiTexture.GetComponent<UIWidget>();
                uiWidget.width = ItemWidth;
                uiWidget.height = ItemWidth;
                uiWidget.UpdateAnchors();

                texture2dList.Add(new Texture2D(ItemWidth, ItemWidth));
            }


        }
        numOfImage = need_numOfImage;
    }

    #endregion

    #region draw
    /// <summary>
    /// Cached child list of the tile grid, fetched again after the tile count changes.
    /// </summary>
    private List<Transform> ChildListOfGridForBrickTexture
    {
        get
        {
            if (this.m_childListForBrickTexture == null || this.isNeedToUpdateChildOfGridForBrickTexture)
            {
                this.m_childListForBrickTexture = this.uiGridForBrickTexture.GetChildList();
                this.isNeedToUpdateChildOfGridForBrickTexture = false;
            }

            return this.m_childListForBrickTexture;
        }
    }

    /// <summary>
    /// Sets the content height and scroll bar, finds the visible slot range from the clip offset,
    /// then gives each tile a slot inside a window of numOfImage slots around that range.
    /// </summary>
    private void repositionTextures()
    {

        if (this.uiPanel == null)
            return;

        if (this.uiGridForBrickTexture == null)
            return;

        int numOfColumn = this.getNumOfColumn();
        int numOfRow_inPage = Mathf.CeilToInt(scrollViewWidget.height * 1.0f / ItemWidth);
        int validNumOfRow_inPage = Mathf.FloorToInt(scrollViewWidget.height * 1.0f / ItemWidth);
        if (numOfColumn < 1)
            numOfColumn = 1;

        int offsetForNextCategory;
        // The last slot's title offset gives the total title height added to the rows.
        if (indexToYOffsetMap.TryGetValue(numOfItem - 1, out offsetForNextCategory) == false)
            offsetForNextCategory = this.m_LastOffset;

        // Rows times ItemWidth plus title offsets; e.g. 24 slots, 4 columns, width 64 and offset
        // 48 give 6 * 64 + 48 = 432.
        mTotalHeight = numOfItem * 1.0f / numOfColumn * ItemWidth + offsetForNextCategory;
        // The bar size is the visible fraction, at least 0.05, and the bar is hidden when all the
        // content fits.
        verticalScrollBar.barSize = Mathf.Max(scrollViewWidget.height / mTotalHeight, 0.05f);
        verticalScrollBar.value = (-uiPanel.clipOffset.y) / (mTotalHeight - scrollViewWidget.height);
        if (verticalScrollBar.barSize > 0.9999999f)
            verticalScrollBar.gameObject.SetActive(false);
        else
            verticalScrollBar.gameObject.SetActive(true);

        Vector2 pos = uiGridForBrickTexture.transform.localPosition;
        
        pos.y = scrollViewWidget.height / 2;
        uiGridForBrickTexture.transform.localPosition = pos;

        pos = uiGridForCategoryTitles.transform.localPosition;
        
        pos.y = scrollViewWidget.height / 2;
        uiGridForCategoryTitles.transform.localPosition = pos;

        int startIndex = 0;
        int endIndex = 0;
        
        int offsetForCurrentCategory = 0;
        // With no items, the scroll bar is updated but the tiles keep their previous slots.
        if (numOfItem == 0)
        {
            return;
        }

        
        offsetForCurrentCategory = 0;
        // A first guess ignores titles. Each pass then takes the title offset of the guessed slot
        // and recomputes, so the guess can settle on a slot whose offset matches. E.g. clip -200,
        // width 64, 4 columns: (200 - 0) / 64 = 3 rows gives slot 12; if slot 12 has offset 48,
        // (200 - 48) / 64 = 2 gives slot 8.
        for (int tryTime = 0; tryTime < 2; tryTime++) // repeated because the yOffset map holds variable heights
        {
            startIndex = (int)(-uiPanel.clipOffset.y - offsetForCurrentCategory) / ItemWidth * numOfColumn;
            startIndex = Mathf.Max(startIndex, 0);
            if (indexToYOffsetMap.TryGetValue(startIndex, out offsetForCurrentCategory) == false)
                offsetForCurrentCategory = this.m_LastOffset;
        }
        startIndex = (int)(-uiPanel.clipOffset.y - offsetForCurrentCategory) / ItemWidth * numOfColumn;

        startIndex = Mathf.Max(startIndex, 0);
        
        // One page of rows from the start slot, capped by the last item and by the number of
        // tiles.
        endIndex = startIndex + numOfRow_inPage * numOfColumn - 1;

        endIndex = Mathf.Min(new int[]{
			endIndex,
			numOfItem-1,
			startIndex + numOfImage-1 
		});
        // Unchanged range: the tiles already sit on the right slots.
        if (startIndex == prevStartIndex && endIndex == prevEndIndex)
        {
            return;
        }
        prevStartIndex = startIndex;
        prevEndIndex = endIndex;

        UITexture uiTexture;

        // Tile i shows slot startIndexOfPage + i. It is shifted forward by numOfImage when that
        // slot lies more than a row before the start, or back when it lies more than a row past
        // the end. With 28 tiles, 4 columns and start 40, tile 0 moves from slot 28 to 56 while
        // tile 15 stays on 43, so each tile keeps a fixed slot modulo the pool size.
        int startIndexOfPage = startIndex / numOfImage * numOfImage;

        int xOffset, yOffset;

        xOffset = -scrollViewWidget.width / 2 + ItemWidth / 2;
        yOffset = scrollViewWidget.height / 2 - ItemWidth / 2;

        // Tiles are inset 4 pixels from the left and sit 4 pixels below their category's title
        // offset.
        xOffset = 4;
        yOffset = -4;
        BrickTexture brickTexture;
        BucketItem bucketItem;

        List<Transform> childList = this.ChildListOfGridForBrickTexture;
        for (int i = numOfImage - 1; i >= 0; i--)
        {
            uiTexture = childList[i].GetComponent<UITexture>();

            brickTexture = uiTexture.GetComponent<BrickTexture>();
            int row = 0;
            int column = 0;

            int itemIndex = startIndexOfPage + i;
            if (itemIndex < startIndex - numOfColumn && itemIndex + numOfImage < numOfItem)
            {
                itemIndex += numOfImage;
            }
            else if (itemIndex > endIndex + numOfColumn && itemIndex - numOfImage >= 0)
            {
                itemIndex -= numOfImage;
            }

            row = itemIndex / numOfColumn;
            column = itemIndex % numOfColumn;

            int current_offsetForCurrentCategory = 0;
            if (indexToYOffsetMap.TryGetValue(itemIndex, out current_offsetForCurrentCategory))
                yOffset = -current_offsetForCurrentCategory - 4;
            else
                yOffset = -this.m_LastOffset - 4;

            // Padding slots and slots past the data hide their tile and clear its item.
            if (indexToBucketItemMap.TryGetValue(itemIndex, out bucketItem))
            {
                uiTexture.gameObject.SetActive(true);
                brickTexture.BucketItem = bucketItem;
            }
            else
            {
                brickTexture.BucketItem = null;
                uiTexture.gameObject.SetActive(false);
            }

            // x = column * ItemWidth + 4, and the tile's bottom edge sits (row + 1) * ItemWidth
            // plus the title offset plus 4 below the grid origin.
            uiTexture.SetRect(column * ItemWidth + xOffset, -row * ItemWidth - ItemWidth + yOffset, ItemWidth, ItemWidth);

            if (brickTexture.BucketItem != null)
            {
                ModelLibrary.Instance.isModelOptimized(brickTexture.BucketItem.ModelFileName);
            }
        }

        // If all items fit within the fully visible rows, the view is snapped to the top.
        if (numOfItem < validNumOfRow_inPage * numOfColumn)
        {
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1f;
            verticalScrollBar.value = 0f;
        }

        // Makes the scroll view recompute its bounds for the new tile positions before listeners
        // are notified.
        uiScrollView.InvalidateBounds();
        if (this.onGalleryPanelUpdated != null)
            this.onGalleryPanelUpdated();
    }

    /// <summary>
    /// Sets the scroll bar value so the category's title is 24 pixels above the top of the view; a
    /// null or unknown bucket gives value 0, the top.
    /// </summary>
    public void ScrollToCategory(Bucket bucket)
    {
        int currentYOffsetForTileMap = 0;
        currentYOffsetForTileMap = 0;

        if (bucket != null && categoryYOffsetForTitleMap.TryGetValue(bucket, out currentYOffsetForTileMap))
        {
            currentYOffsetForTileMap -= 24;
        }

        verticalScrollBar.value = (currentYOffsetForTileMap * 1.0f) / (mTotalHeight - scrollViewWidget.height);
    }
    /// <summary>
    /// Momentum scrolling only marks the layout dirty; Update recomputes the visible range.
    /// </summary>
    private void OnScrollViewMove()
    {
        isNeedReposition = true;

    }

    private void UpdateAnchors()
    {
        if (BuildingPalettePanel.Current == null)
            return;
        this.uiGridForBrickTexture.transform.localPosition = new Vector2(-this.uiPanel.width / 2, this.uiPanel.height / 2);
        this.uiGridForCategoryTitles.transform.localPosition = new Vector2(-this.uiPanel.width / 2, this.uiPanel.height / 2);

        isNeedReposition = true;

    }

    /// <summary>
    /// Acts only while the right button alone is held over a pressed tile, and not while event
    /// filter tags are active. The mouse delta goes to the camera info of that tile's item.
    /// </summary>
    private void OnMouseMove(Vector2 delta)
    {
        if (Input.GetMouseButton(0)) return;
        if (Input.GetMouseButton(2)) return;
        if (!Input.GetMouseButton(1)) return;

        if (UICamera.filterEventNotifyByTag.Count != 0)
        {
            return;
        }

        Collider currentCollider = UICamera.lastHit.collider;
        if (currentCollider != null && currentCollider.gameObject.GetComponent<UITexture>() != null)
        {
            if (UICamera.IsPressed(currentCollider.gameObject) == false) return;

            BucketItem bucketItem = currentCollider.gameObject.GetComponent<DragDropBrick>().BucketItem;
            if (bucketItem == null) return;

            CameraControlInfo cameraControlInfo;
            if (cameraTransformMap.TryGetValue(bucketItem, out cameraControlInfo))
                cameraControlInfo.OnMouseMove(delta);
        }

    }

    #endregion

    /// <summary>
    /// Child objects are found by fixed names, so the prefab must keep them. The scroll wheel
    /// factor is halved in the Windows player.
    /// </summary>
    private void getComponents()
    {
        this.uiGridForBrickTexture = this.transform.Find("Grid").GetComponent<UIGrid>();
        this.uiGridForCategoryTitles = this.transform.Find("CategoryTitleContainer").GetComponent<UIGrid>();
        uiPanel = this.transform.GetComponent<UIPanel>();
        this.scrollViewWidget = uiPanel.GetComponentInParent<UIWidget>();
        uiScrollView = this.transform.GetComponent<UIScrollView>();
        this.verticalScrollBar = this.transform.parent.Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();

        this.uiDescriptionArea = this.transform.Find("DescriptionArea").GetComponent<UIWidget>();
        this.uiDescription = this.uiDescriptionArea.transform.Find("Description").GetComponent<UILabel>();
        this.uiDescription_title = this.uiDescriptionArea.transform.Find("Title").GetComponent<UILabel>();
        this.uiDescription_icon = this.uiDescriptionArea.transform.Find("Icon").GetComponent<UISprite>();

        this.m_partDesignerWidget = this.transform.Find("PartDesigner").GetComponent<UIWidget>();
        this.m_partDesignerButton = this.m_partDesignerWidget.transform.Find("Button").GetComponent<SBButton>();

        if (Application.platform == RuntimePlatform.WindowsPlayer)
            uiScrollView.scrollWheelFactor = 0.5f;
    }

    /// <summary>
    /// Five different library and preference events all go to OnCurrentBucketChanged, so each
    /// causes a full re-init.
    /// </summary>
    void initEventHanlder()
    {
        UICamera.onMouseMove += this.OnMouseMove;
        this.GetComponent<UIScrollView>().onMomentumMove += this.OnScrollViewMove;
        BuildingPaletteSearch.Instance.onChanged += this.OnSearchKeywordChanged;

        BucketLibrary.Instance.onCachedSearchResultUpdated += this.OnSearchResultChanged;
        BucketLibrary.Instance.onPaletteReloaded += this.OnCurrentBucketChanged;
        BucketLibrary.Instance.onCurrentPaletteChanged += this.OnCurrentBucketChanged;
        BucketLibrary.Instance.onCategoryBucketLibraryChanged += this.OnCurrentBucketChanged;
        BelleMex.Instance.onChangedBuildingPaletteColor += this.OnCurrentColorChanged;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteTextureWidth += this.OnItemSizeChanged;

        Preferences.Instance.Appearance.onOutlineEdgeChanged += this.OnOutlineEdgeChanged;
        Preferences.Instance.Appearance.onBrickRenderingQualityChanged += this.OnOutlineEdgeChanged;

        Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged += this.OnBuildingPaletteSizeChanged;
        BuildingPalettePanel.onChangedPanelSize += this.OnBuildingPaletteSizeChanged;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += this.OnCurrentBucketChanged;
        Preferences.Instance.BelleMexConfig.onChangedCategoryMode += this.OnCurrentBucketChanged;
        EventDelegate.Add(verticalScrollBar.onChange, UpdateUIPanelTransformBasedOnScrollBarPosition);
        EventDelegate.Add(m_partDesignerButton.onClick, OnPartEditorClick);

        LoadedModelPartManager.Instance.onChanged += this.OnBucketUpdated;
    }

    /// <summary>
    /// Waits until colors are loaded and a palette color is set, and subscribes to the current
    /// palette on first use. Re-init runs before the layout rebuild because it sets the rebuild
    /// flags for the same frame, and tile rendering runs last so it draws the newly placed tiles.
    /// </summary>
    private void Update()
    {

        if (!ColorLibrary.Instance.IsLoaded)
            return;
        if (BelleMex.Instance.BuildingPaletteColor == null)
            return;

        if (defaultBucket == null)
        {
            defaultBucket = BucketLibrary.Instance.CurrentPalette;
            if (defaultBucket == null)
                return;

            defaultBucket.onChange += this.OnBucketUpdated;
        }

        // Recreates textures, scrolls to the top, moves the onChange subscription from the old
        // palette to the current one, and marks every cached camera entry as changed.
        if (isNeedReInit)
        {
            isNeedReInit = false;
            resizeTexture();
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1f;
            verticalScrollBar.value = 0f;

            if (defaultBucket != null)
                defaultBucket.onChange -= this.OnBucketUpdated;
            defaultBucket = BucketLibrary.Instance.CurrentPalette;
            foreach (var v in cameraTransformMap.Values)
            {
                if (v != null)
                    v.isChanged = true;
            }

            if (defaultBucket != null && defaultBucket.IsLoaded)
            {
                defaultBucket.onChange += this.OnBucketUpdated;
                uiPanel.transform.localPosition = Vector3.zero;
                uiPanel.clipOffset = Vector2.zero;
            }

            this.isNeedReposition = true;
            this.isNeedRedrawCategoryTitles = true;
        }

        // Applies a size change: moves the panel to match the scroll bar, refreshes the
        // description area and re-anchors both grids.
        if (this.m_isNeedUpdateBuildingPaletteSizeChanged)
        {
            this.m_isNeedUpdateBuildingPaletteSizeChanged = false;
            this.UpdateUIPanelTransformBasedOnScrollBarPosition();
            this.UpdateDescriptionAndLayout();
            this.uiGridForBrickTexture.GetComponent<UIWidget>().UpdateAnchors();
            this.uiGridForCategoryTitles.GetComponent<UIWidget>().UpdateAnchors();
        }

        if (isNeedReposition)
        {
            isNeedReposition = false;
            this.prepareCategoryTitlesAndBucketItemMap();
            prepareTextures();
            repositionTextures();
            UpdateDescriptionAndLayout();
        }

        // Runs after the rebuild so the bar resets against the new content height.
        if (isNeedResetScrollPos)
        {
            isNeedResetScrollPos = false;
            verticalScrollBar.value = 0f;
        }

        UpdateBrickTextures();
    }

    /// <summary>
    /// Runs every frame over all tiles. A tile is skipped when its item has cached camera info that
    /// is not marked changed and the tile has no pending redraw. Until the model is optimized, the
    /// tile shows the loading texture and tries again next frame.
    /// </summary>
    private void UpdateBrickTextures()
    {
        UnityEngine.GameObject gameObj = null;
        UITexture uiTexture;
        BucketItem bucketItem;
        CameraControlInfo cameraControlInfo = null;
        BrickTexture brickTexture;
        DragDropBrick dragdropBrick;
        Texture2D texture;

        List<Transform> childList = this.ChildListOfGridForBrickTexture;

        bool isOrthographic = true;
        for (int i = 0; i < numOfImage; i++)
        {
            cameraControlInfo = null;
            gameObj = childList[i].gameObject;
            brickTexture = gameObj.GetComponent<BrickTexture>();
            uiTexture = gameObj.GetComponent<UITexture>();

            bucketItem = brickTexture.BucketItem;
            dragdropBrick = gameObj.GetComponent<DragDropBrick>();

            if (bucketItem == null)
            {
                uiTexture.mainTexture = null;
                dragdropBrick.BucketItem = null;
            }
            else
            {
                cameraTransformMap.TryGetValue(bucketItem, out cameraControlInfo);

                if (cameraControlInfo != null && !cameraControlInfo.isChanged && !brickTexture.IsNeedReDraw)
                    continue;

                // The drag item is cleared while the tile is out of date and set back only after a
                // successful render, so a loading tile cannot be dragged.
                dragdropBrick.BucketItem = null;

                if (ModelLibrary.Instance.isModelOptimized(bucketItem.ModelFileName) == false)
                {
                    uiTexture.mainTexture = defaultTextureForLoading;
                    continue;
                }

                texture = texture2dList[i];
                if (cameraControlInfo == null || cameraControlInfo.isChanged || dragdropBrick.BucketItem == null)
                {
                    LDrawPart ldrawPart = new LDrawPart();
                    ldrawPart.PartName = bucketItem.ModelFileName;
                    // Color code 16 follows the current palette color; any other code is fixed for
                    // that item.
                    if (bucketItem.ColorCode == 16)//current part color
                        ldrawPart.ColorCode = BelleMex.Instance.BuildingPaletteColor.LDrawColorCode;
                    else//fixed coder
                        ldrawPart.ColorCode = bucketItem.ColorCode;

                    ldrawPart.Model = ModelLibrary.Instance.getModelForFileName(bucketItem.ModelFileName);
                    
                    // The first render of an item passes no camera info and stores the one
                    // returned; later renders reuse the stored instance.
                    if (cameraControlInfo == null)
                    {
                        cameraTransformMap[bucketItem] =
                            RenderTextureWorld.current.RenderGameWorldToRenderTexture(
                                ldrawPart, cameraControlInfo, texture,
                                isOrthographic, null, false, 1.4f);
                    }
                    else
                    {
                        RenderTextureWorld.current.RenderGameWorldToRenderTexture(
                                ldrawPart, cameraControlInfo, texture,
                                isOrthographic, null, false, 1.4f);
                    }

                }

                uiTexture.mainTexture = texture;
                gameObj.name = bucketItem.ModelFileName;

                dragdropBrick.BucketItem = bucketItem;
                brickTexture.BucketItem = bucketItem;
                brickTexture.IsNeedReDraw = false;
            }
        }

    }

    /// <summary>
    /// Maps the scroll bar's 0 to 1 value onto a clip offset from 0 to -(mTotalHeight - view
    /// height) and moves the panel the opposite way. E.g. value 0.5, total 432, height 300: clip y
    /// -66, panel y 66.
    /// </summary>
    private void UpdateUIPanelTransformBasedOnScrollBarPosition()
    {
        uiPanel.clipOffset = new Vector2(0, -verticalScrollBar.value * (mTotalHeight - scrollViewWidget.height));
        uiPanel.transform.localPosition = new Vector3(0, -uiPanel.clipOffset.y);
        isNeedReposition = true;
    }

    /// <summary>
    /// Dropping all camera info makes every visible tile render again next frame with a fresh
    /// camera.
    /// </summary>
    public void ReDraw()
    {
        this.cameraTransformMap.Clear();
    }

    /// <summary>
    /// Removes the handlers added in initEventHanlder and aborts the search thread.
    /// </summary>
    public void OnDestroy()
    {
        UICamera.onMouseMove -= this.OnMouseMove;
        BuildingPaletteSearch.Instance.onChanged -= this.OnSearchKeywordChanged;

        BucketLibrary.Instance.onCachedSearchResultUpdated -= this.OnSearchResultChanged;
        BucketLibrary.Instance.onPaletteReloaded -= this.OnCurrentBucketChanged;
        BucketLibrary.Instance.onCurrentPaletteChanged -= this.OnCurrentBucketChanged;
        BelleMex.Instance.onChangedBuildingPaletteColor -= this.OnCurrentColorChanged;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteTextureWidth -= this.OnItemSizeChanged;

        Preferences.Instance.Appearance.onOutlineEdgeChanged -= this.OnOutlineEdgeChanged;
        Preferences.Instance.Appearance.onBrickRenderingQualityChanged -= this.OnOutlineEdgeChanged;


        Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged -= this.OnBuildingPaletteSizeChanged;
        BuildingPalettePanel.onChangedPanelSize -= this.OnBuildingPaletteSizeChanged;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= this.OnCurrentBucketChanged;
        Preferences.Instance.BelleMexConfig.onChangedCategoryMode -= this.OnCurrentBucketChanged;

        LoadedModelPartManager.Instance.onChanged -= this.OnBucketUpdated;

        if (threadForSearch != null)
        {
            threadForSearch.Abort();
            threadForSearch = null;
        }
    }
    /// <summary>
    /// Opens the part designer through the menu handler's named menu action.
    /// </summary>
    private void OnPartEditorClick()
    {
        MenuHandler.Current.handleMenuSelection("Part Designer", null, true);


    }
}
