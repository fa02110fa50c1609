/*
 * Shows a bill-of-materials component on a page. Events from its meta only set dirty flags, and
 * Update services them once per frame. UpdateAll moves later BOM entries onto following pages,
 * sizes the widget from the data rect, lays part thumbnails out in rows or columns, rebuilds the
 * part children and restyles. Body and resize-bar drags write the widget rect back through
 * BelleMexWrapper. The context menu handles delete and depth commands. Selection mirrors the page
 * view through a static event that is subscribed in Start and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ins_PageDesign_BOMItem : MonoBehaviour {
    public GameObject PartItemPrefab;
    public UIWidget m_MainWidget;
    public Transform m_Container;
    public UIEventListener m_EventListener;
    public SBRoundedRect m_RoundedRect_Background;
    public SBPopupListRoot m_PopUpListRoot_ContextMenu;
    public GameObject m_GameObject_OverlayPanel;
    public GameObject m_GameObject_ResizeBars;

    /// <summary>
    /// When true, selection syncing and overlay updates are skipped, and newly created part items
    /// inherit the flag.
    /// </summary>
    private bool m_isForRendering = false;
    public bool IsForRendering {
        get { return m_isForRendering; }
        set { m_isForRendering = value; }
    }

    public Ins_PageDesign_PageItem ParentPageItem { get; set; }
    /// <summary>
    /// Multiplied by the data's ItemScale, this gives the texture scale passed to
    /// TextureSizeManager.
    /// </summary>
    public static float BOMItemScaleBase = 2.5f;

    /// <summary>
    /// Multiplies data-space lengths (content rect, padding, margins, fonts, border) into widget
    /// pixels; HandleUpdateLayout divides by it to convert back.
    /// </summary>
    private int m_componentScale = 1;
    public int ComponentScale {
        get { return m_componentScale; }
        set { m_componentScale = value; }
    }

    #region data changed flag
    /// <summary>
    /// Dirty flags are set by meta events or input and cleared by the matching Update method that
    /// Update calls.
    /// </summary>
    private bool IsNeedUpdateAll { get; set; }
    public bool IsNeedUpdateDepth { get; set; }
    private bool IsNeedUpdateStyle { get; set; }
    private bool IsNeedUpdateSelection { get; set; }
    #endregion

    private bool IsHover { get; set; }

    private Ins_PageDesign_BOMItemMeta m_ItemMeta;
    public Ins_PageDesign_BOMItemMeta ItemMeta {
        get { return m_ItemMeta; }
        set {
            // Assigning the same meta does nothing; a new meta takes over the subscriptions and
            // forces a full rebuild next frame.
            if (m_ItemMeta == value) return;
            if (m_ItemMeta != null) {
                RemoveEventHandler();
            }
            m_ItemMeta = value;
            if (m_ItemMeta != null) {
                AddEventHandler();
            }
            IsNeedUpdateAll = true;
        }
    }

    private void AddEventHandler() {
        m_ItemMeta.onChanged += HandleDataChanged;
        m_ItemMeta.onDepthChanged += HandleDepthChanged;
        m_ItemMeta.onPartsListChanged += HandlePartsListChanged;
        m_ItemMeta.onStyleChanged += HandleStyleChanged;
    }

    private void RemoveEventHandler() {
        m_ItemMeta.onChanged -= HandleDataChanged;
        m_ItemMeta.onDepthChanged -= HandleDepthChanged;
        m_ItemMeta.onPartsListChanged -= HandlePartsListChanged;
        m_ItemMeta.onStyleChanged -= HandleStyleChanged;
    }

    private void HandleDataChanged() {
        IsNeedUpdateAll = true;
    }

    private void HandleDepthChanged() {
        IsNeedUpdateDepth = true;
    }

    private void HandlePartsListChanged() {
        IsNeedUpdateAll = true;
    }

    private void HandleStyleChanged() {
        IsNeedUpdateStyle = true;
    }

    public void UpdateAll() {
        // The flag is cleared first, so a change raised during the rebuild queues another pass.
        IsNeedUpdateAll = false;

        Ins_BOMItemData bomData = ItemMeta.ItemData;

        #region consider and see if we need more pages for BOM
        // The flag is reset here and on each moved entry, so the moved entries do not spill the
        // same list again.
        if (bomData.IsHasNewlyAddedFollowingBOMData == true) {
            bomData.IsHasNewlyAddedFollowingBOMData = false;

            List<Ins_BOMItemData> bomDataList = BOMManager.Instacne.GetBomDataList(bomData.ID); 
            Ins_PageDesign_PageItemMeta parentPageMeta = ParentPageItem.ItemMeta;

            // Each later entry in this ID's list goes to the next page if that page is empty or
            // BOM-only, otherwise to a newly inserted empty page, always in its first slot. With
            // Index 0 in a list of 3, entries 1 and 2 land on the two following pages.
            for (int i = bomData.Index + 1; i < bomDataList.Count; i++) {
                int currentPageIndex = Ins_PageDesign_PageCardList.Current.GetPageIndex(parentPageMeta);
                // find the next empty page or BOM page, if next page is not, create one.
                if (Ins_PageDesign_PageCardList.Current.PageItemMetaList.Count > currentPageIndex + 1 &&
                    Ins_PageDesign_PageCardList.Current.PageItemMetaList[currentPageIndex + 1].IsEmptyOrBOMPage()) {
                    parentPageMeta = Ins_PageDesign_PageCardList.Current.PageItemMetaList[currentPageIndex + 1];
                }
                else {
                    parentPageMeta = Ins_PageDesign_PageCardList.Current.AddEmptyPageAfter(parentPageMeta, false);
                }

                parentPageMeta.SlotMetaList[0].AddContent(bomDataList[i], true);
                bomDataList[i].IsHasNewlyAddedFollowingBOMData = false;
            }
        }
        #endregion

        #region Place Components
        // A zero-width content rect counts as unset: the widget fills the page canvas and the rect
        // is stored in data units, divided by ComponentScale.
        if (Vertex.FastApproximately(bomData.ContentRect.width, 0.0f, 1e-3f)) {
            m_MainWidget.width = ParentPageItem.PageCanvasWidth;
            m_MainWidget.height = ParentPageItem.PageCanvasHeight;
            bomData.ContentRect = new Rect(0.0f, 0.0f, ParentPageItem.PageCanvasWidth / ComponentScale, ParentPageItem.PageCanvasHeight / ComponentScale);
        }
        m_MainWidget.SetRect(bomData.ContentRect.x * ComponentScale, bomData.ContentRect.y * ComponentScale, bomData.ContentRect.width * ComponentScale, bomData.ContentRect.height * ComponentScale);
        #endregion Place Components

        List<KeyValuePair<LDrawPart, int>> partsList = BOMManager.Instacne.GetPartsList(bomData);
        // With no parts left, the item removes itself from its page's first slot and destroys its
        // GameObject before any layout.
        if (partsList == null || partsList.Count == 0) {
            ParentPageItem.ItemMeta.SlotMetaList[0].RemoveContent(ItemMeta, true, true);
            Destroy(gameObject);
            return;
        }

        int currentChildCount = 0;
        // recalculate part 
        List<Rect> rects = new List<Rect>();
        List<Texture> textures = new List<Texture>();

        float currentRecordRowHeight = 0.0f;

        float currentRow = 0.0f;
        float currentColumn = 0.0f;

        #region Layout Parts
        // The padding vector is read as x left, y right, z bottom and w top.
        Vector4 paddingInPixels = Ins_StyleHelper.LengthUnit.ConvertUnits(bomData.PaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3) * ComponentScale;

        float marginLeft = paddingInPixels.x;
        float marginTop = paddingInPixels.w;
        float marginRight = paddingInPixels.y;
        float marginBottom = paddingInPixels.z;

        Vector2 discretePart = Ins_StyleHelper.LengthUnit.ConvertUnits(bomData.MarginInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3) * ComponentScale;
        
        // MarginInMili supplies the horizontal (x) and vertical (y) gaps between part cells.
        float marginH = discretePart.x; 
        float marginV = discretePart.y;

        // Cells may extend to the widget size minus the right and bottom padding. y runs downward
        // as negative values, starting at -marginTop.
        float maxWidth = m_MainWidget.width - marginRight;
        float maxHeight = m_MainWidget.height - marginBottom;

        float scale = BOMItemScaleBase * bomData.ItemScale;

        float recordWith = 0.0f;

        // Each cell reserves label space under it: one font line for the count, or two when an ID
        // is also shown.
        int number_extra_lines = bomData.IdStyle == Ins_BOMItemData.IdStyleT.DoNotShow ? 1 : 2;
        float height_extra_slice = Ins_FontManager.ConvertFontSizePointsToPixels(bomData.FontSize) * ComponentScale * number_extra_lines;

        float extraWidth;
        float extraHeight;

        float offsetX = marginLeft;
        float offsetY = -marginTop;

        // Row mode fills cells left to right and wraps. Before a row is placed, a look-ahead
        // measures the cells that fit in it to find the tallest. Every cell in the row then gets y
        // = currentColumn minus that height.
        if (bomData.IsShownAsRow) {
            currentRow = offsetX;
            currentColumn = offsetY;
            recordWith = currentRow;
            for (int prepareIndex = 0; prepareIndex < partsList.Count; ++prepareIndex) {
                LDrawPart part = partsList[prepareIndex].Key;
                
                Vector2 size;
                TextureSizeManager.CreateTexture(part, scale, ComponentScale, out size);
                // Cell width is the larger of the texture width plus 8 and room for the count,
                // FontSize times (digits + 1). Example: count 12, FontSize 10, scale 1 gives 30,
                // and a 40-pixel texture gives 48, so 48 wins. Height is the texture height plus
                // 8.
                int piecesCountWidth = (int)(Mathf.Max(size.x + 8 * ComponentScale, bomData.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10((float)partsList[prepareIndex].Value))) * ComponentScale));
                size = new Vector2(piecesCountWidth, size.y + 8 * ComponentScale);
                recordWith += (int)size.x;

                // The look-ahead stops at the first cell that passes maxWidth, so only cells that
                // fit affect the row height.
                if (recordWith > maxWidth) {
                    break;
                }
                recordWith += marginH;

                currentRecordRowHeight = Mathf.Max(currentRecordRowHeight, (int)size.y);
            }

            for (int i = 0; i < partsList.Count; ++i) {
                LDrawPart part = partsList[i].Key;

                Vector2 size;
                Texture texture = TextureSizeManager.CreateTexture(part, scale, ComponentScale, out size);
                int piecesCountWidth = (int)(Mathf.Max(size.x + 8 * ComponentScale, bomData.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10((float)partsList[i].Value))) * ComponentScale));
                size = new Vector2(piecesCountWidth, size.y + 8 * ComponentScale);

                extraWidth = (int)size.x;
                extraHeight = (int)size.y;
                // On overflow, y moves down by the previous row height plus the label slice and
                // vertical margin, and x resets to the left padding. The look-ahead then reruns
                // from this cell to size the new row.
                if (currentRow + extraWidth > maxWidth) {
                    currentRow = offsetX;
                    currentColumn = (int)(currentColumn - currentRecordRowHeight - height_extra_slice - marginV);
                    currentRecordRowHeight = 0;

                    recordWith = currentRow;
                    for (int prepareIndex = i; prepareIndex < partsList.Count; ++prepareIndex) {
                        LDrawPart part1 = partsList[prepareIndex].Key;

                        Vector2 size1;
                        TextureSizeManager.CreateTexture(part1, scale, ComponentScale, out size1);
                        int piecesCountWidth1 = (int)(Mathf.Max(size1.x + 8 * ComponentScale, bomData.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10((float)partsList[prepareIndex].Value))) * ComponentScale));
                        size1 = new Vector2(piecesCountWidth1, size1.y + 8 * ComponentScale);
                        recordWith += (int)size1.x;

                        if (recordWith > maxWidth) {
                            break;
                        }
                        recordWith += marginH;

                        currentRecordRowHeight = Mathf.Max(currentRecordRowHeight, size1.y);
                    }
                }
                Rect rect = new Rect(currentRow, currentColumn - currentRecordRowHeight, extraWidth, extraHeight);
                // x advances past the cell and one horizontal gap.
                currentRow += extraWidth + marginH;

                textures.Add(texture);
                rects.Add(rect);
            }
        }
        else {
            // Column mode stacks cells downward. It starts a new column when the next cell and its
            // label would pass -maxHeight, moving right by the widest cell of the finished column
            // plus marginH.
            float currentRecordColumnWith = 0.0f;
            currentRow = offsetX;
            currentColumn = offsetY;
            for (int i = 0; i < partsList.Count; ++i) {
                LDrawPart part = partsList[i].Key;
                
                Vector2 size;
                Texture texture = TextureSizeManager.CreateTexture(part, scale, ComponentScale, out size);
                int piecesCountWidth = (int)(Mathf.Max(size.x + 8 * ComponentScale, bomData.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10((float)partsList[i].Value))) * ComponentScale));
                size = new Vector2(piecesCountWidth, size.y + 8 * ComponentScale);

                extraWidth = (int)size.x;
                extraHeight = (int)size.y;
                if (currentColumn - extraHeight - height_extra_slice < -maxHeight) { 
                    currentRow = (int)(currentRow + currentRecordColumnWith + marginH);
                    currentColumn = offsetY;
                    currentRecordColumnWith = 0;
                }
                currentRecordColumnWith = Mathf.Max(currentRecordColumnWith, (int)size.x);
                
                // Each cell's y is its own top minus its height, so column cells need no
                // look-ahead.
                Rect rect = new Rect(currentRow, currentColumn - extraHeight, extraWidth, extraHeight);
                currentColumn -= extraHeight + height_extra_slice + marginV;

                textures.Add(texture);
                rects.Add(rect);
            }
        }
        #endregion

        #region Update Container 
        // Part children are cleared first; the loop reuses a child still found at index i, and
        // otherwise instantiates PartItemPrefab under the container.
        NGUITools.DestroyChildren(m_Container);

        for (int i = 0; i < rects.Count; ++i) {
            LDrawPart part = partsList[i].Key;
            Rect rect = rects[i];
            Transform child = null;
            if (i < m_Container.childCount) {
                child = m_Container.GetChild(i);
            }

            Ins_PageDesign_BOMItem_PartItem partItem;
            if (child == null) {
                GameObject go = GameObject.Instantiate(PartItemPrefab);
                go.SetActive(true);
                go.transform.SetParent(m_Container);
                go.transform.localScale = Vector3.one;

                partItem = go.GetComponent<Ins_PageDesign_BOMItem_PartItem>();
                partItem.IsForRendering = IsForRendering;
            }
            else {
                partItem = child.GetComponent<Ins_PageDesign_BOMItem_PartItem>();
            }

            // Texture size, font and scale are set before UpdateLayout. Then count, part and data
            // are assigned and a full refresh is forced.
            partItem.TextureWidth = textures[i].width;
            partItem.TextureHeight = textures[i].height;

            partItem.m_texture.mainTexture = textures[i];
            
            UIWidget widget = partItem.GetComponent<UIWidget>();
            widget.SetRect(rect.x, rect.y, rect.width, rect.height);

            partItem.SetFontStyle(bomData.FontFamilty, bomData.FontStyle, bomData.FontSize, bomData.FontColor);
            partItem.SetComponentScale(ComponentScale);
            partItem.UpdateLayout();

            partItem.IdStyle = m_ItemMeta.ItemData.IdStyle;
            partItem.Count = partsList[i].Value;
            partItem.Part = part;
            partItem.BomData = bomData;
            partItem.IsNeedUpdateAll = true;
            partItem.UpdateAll(false);

            ++currentChildCount;
        }
        #endregion

        // After the rebuild, style and selection are reapplied and the DepthController refreshes
        // depth, which now covers the new children.
        UpdateStyle();

        GetComponent<DepthController>().Refesh();
    }

    /// <summary>
    /// Converts the widget's current position and size back into data units (local y minus height
    /// for the rect's y, all divided by ComponentScale). The change is committed through
    /// BelleMexWrapper rather than by writing ContentRect directly.
    /// </summary>
    private void HandleUpdateLayout(bool useUndo = true) {
        Rect rect = new Rect();
        rect.x = m_MainWidget.transform.localPosition.x / ComponentScale;
        rect.y = (m_MainWidget.transform.localPosition.y - m_MainWidget.height) / ComponentScale;
        rect.width = (float)m_MainWidget.width / ComponentScale;
        rect.height = (float)m_MainWidget.height / ComponentScale;

        Ins_BOMItemData bomData = ItemMeta.ItemData;
        BelleMexWrapper.Instance.Ins_PageDesign_BOMItem_Translate(bomData, rect, true);
    }

    private void Start() {
        // Wires input, queues a depth update and syncs selection with the page view once.
        initEventHandler();

        IsNeedUpdateDepth = true;

        HandleSelectingComponentChanged();
    }

    private void initEventHandler() {
        // A drag selects this BOM and registers its main widget as the page's dragging component.
        // Drag end clears that and commits the new rect.
        m_EventListener.onDragStart += delegate(GameObject obj) {
            if (Ins_PageDesign_PageView.Current != null) {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
                Ins_PageDesign_PageView.Current.m_pageItem.DraggingComponents = m_MainWidget;
            }
        };

        m_EventListener.onDragEnd += delegate(GameObject obj) {
            if (Ins_PageDesign_PageView.Current != null) {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
                Ins_PageDesign_PageView.Current.m_pageItem.DraggingComponents = null;
            }
            HandleUpdateLayout();
        };

        m_EventListener.onClick += delegate(GameObject obj) {
            if (Ins_PageDesign_PageView.Current != null) {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
            }
        };

        // Hover only queues a selection refresh; the overlay itself is switched in
        // UpdateSelectionState.
        m_EventListener.onHover += delegate(GameObject obj, bool isOver) {
            IsHover = isOver;
            IsNeedUpdateSelection = true;
        };

        // "Delete" is forwarded to the global menu handler. Any other item text is treated as a
        // depth command for the DepthController. The depths read before and after it go to
        // BelleMexWrapper, with the pair widened by one on each side.
        m_PopUpListRoot_ContextMenu.onSelectMenuItem += delegate(SBMenuItem item) {
            switch (item.OriginalText) {
                case "Delete":
                    if (Ins_MenuHandler.Current != null) {
                        Ins_MenuHandler.Current.HandleDelete(null);
                    }
                    break;
                default:
                    {
                        int oldDepth = m_ItemMeta.ItemData.Depth;
                        GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
                        int newDepth = m_ItemMeta.ItemData.Depth;
                        if (newDepth > oldDepth) {
                            BelleMexWrapper.Instance.Ins_PageDesign_BOMItem_ChangeDepth(m_ItemMeta.ItemData, oldDepth - 1, newDepth + 1, true);
                        }
                        else {
                            BelleMexWrapper.Instance.Ins_PageDesign_BOMItem_ChangeDepth(m_ItemMeta.ItemData, oldDepth + 1, newDepth - 1, true);
                        }
                    }
                    break;
            }
        };

        // Seeds the DepthController with the stored depth before its first refresh.
        GetComponent<DepthController>().m_depth = ItemMeta.ItemData.Depth;
        
        // Each resize bar's drag end commits the resized rect the same way as a body drag.
        UIEventListener[] resizeBarEventListenerList = m_GameObject_ResizeBars.transform.GetComponentsInChildren<UIEventListener>();
        foreach (var itr in resizeBarEventListenerList) {
            itr.onDragEnd += delegate(GameObject gameObject) {
                HandleUpdateLayout();
            };
        }

        // This is a static event, so it is removed in OnDestroy; otherwise the page view would
        // keep a reference to this item after it is destroyed.
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
    }

    private void OnDestroy() {
        // Both the meta subscriptions and the static page-view subscription are dropped here.
        RemoveEventHandler();

        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
    }

    private void HandleSelectingComponentChanged() {
        if (IsForRendering == false) {
            // Selection is derived, not stored: the item is selected only when the page view is
            // selecting a BOM and that BOM's meta is this one.
            ItemMeta.IsSelected = Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.BOM &&
                         Ins_PageDesign_PageView.Current.SelectingBOMItemMeta == ItemMeta;
            if (ItemMeta.IsSelected) {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            } 
            else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>()) {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
            }

            IsNeedUpdateSelection = true;
        }
    }

    #region Updates

    private void UpdateBackgroundStyle() {
        if (ItemMeta == null) {
            return;
        }

        Ins_BOMItemData bomData = ItemMeta.ItemData;
        // A disabled background gives a clear fill and a disabled border gives zero thickness;
        // border thickness and radius scale with ComponentScale.
        m_RoundedRect_Background.UpdateTexture(
            m_MainWidget.width, m_MainWidget.height,
            bomData.IsUseBackground ? bomData.BackgroundColor : Color.clear,
            bomData.IsUseBorder ? bomData.BorderThickness * ComponentScale : 0,
            bomData.IsUseBorder ? bomData.BorderColor : Color.clear,
            bomData.BorderRadius * ComponentScale, false, 0
            );

        // The background object is hidden entirely when neither background nor border is used.
        if (bomData.IsUseBackground == false && bomData.IsUseBorder == false)
            m_RoundedRect_Background.gameObject.SetActive(false);
        else
            m_RoundedRect_Background.gameObject.SetActive(true);
    }

    private void UpdatePartCountFont() {
        if (ItemMeta == null) return;

        for (int i = 0; i < m_Container.childCount; i++) {
            Ins_PageDesign_BOMItem_PartItem child = m_Container.GetChild(i).GetComponent<Ins_PageDesign_BOMItem_PartItem>();
            if (child == null) continue;

            child.IdStyle = m_ItemMeta.ItemData.IdStyle;
            UILabel label = child.m_count;

            int fontSizeInPixel = Ins_FontManager.ConvertFontSizePointsToPixels(ItemMeta.ItemData.FontSize) * ComponentScale;
            // A font swap happens only when the family, style or pixel size differs from the
            // label; size and color are written on every call.
            if (label.ambigiousFont.name.Equals(ItemMeta.ItemData.FontFamilty) == false ||
                label.fontStyle != ItemMeta.ItemData.FontStyle ||
                label.fontSize != fontSizeInPixel) {
                Ins_FontManager.Instance.ChangeFontForLabel(label, ItemMeta.ItemData.FontFamilty, ItemMeta.ItemData.FontStyle, fontSizeInPixel);
            }
            label.fontSize = fontSizeInPixel;

            label.color = ItemMeta.ItemData.FontColor;

            child.UpdateAll(false);
        }
    }

    public void UpdateStyle() {
        // A style pass also ends in UpdateSelectionState, so it covers a pending selection update.
        IsNeedUpdateStyle = false;

        UpdateBackgroundStyle();
        UpdatePartCountFont();
        UpdateSelectionState();
    }

    private void UpdateSelectionState() {
        IsNeedUpdateSelection = false;

        if (IsForRendering == false) {
            // The overlay shows on hover or selection, and the resize bars only while selected.
            // Items used for rendering skip this entirely.
            if (IsHover || ItemMeta.IsSelected) {
                m_GameObject_OverlayPanel.SetActive(true);
                m_GameObject_ResizeBars.SetActive(ItemMeta.IsSelected);
            }
            else {
                m_GameObject_OverlayPanel.SetActive(false);
            }
        }
    }

    #endregion

    void Update() {
        // At most one of the full, style or selection passes runs per frame, in that order. The
        // full pass ends in UpdateStyle, which in turn ends in UpdateSelectionState.
        if (IsNeedUpdateAll == true) {
            UpdateAll();
        }
        else if (IsNeedUpdateStyle == true) {
            UpdateStyle();
        }
        else if (IsNeedUpdateSelection == true) {
            UpdateSelectionState();
        }

        // Depth is handled separately from the chain above and is synced from the data on any
        // frame it is flagged.
        if (IsNeedUpdateDepth == true) {
            IsNeedUpdateDepth = false;

            GetComponent<DepthController>().m_depth = ItemMeta.ItemData.Depth;
            GetComponent<DepthController>().RecaulateDepth();
        }
    }
}
