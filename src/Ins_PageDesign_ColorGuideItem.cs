using System;
using UnityEngine;

/// <summary>
/// Used for coloc guide item content.
/// </summary>
public class Ins_PageDesign_ColorGuideItem : MonoBehaviour {

    /// <summary>
    /// current UIWidget.
    /// </summary>
    public UIWidget m_MainWidget;
    /// <summary>
    /// UIEventListener
    /// </summary>
    public UIEventListener m_EventListener;
    /// <summary>
    /// The rectangle of part color guide.
    /// </summary>
    public UIWidget m_Rect;
    /// <summary>
    /// The container for item.
    /// </summary>
    public UIWidget m_Container;
    /// <summary>
    /// The color guide item prefab.
    /// </summary>
    public GameObject m_ItemPrefab;
    /// <summary>
    /// The background.
    /// </summary>
    public SBRoundedRect m_Background;
    /// <summary>
    /// The game object of ooverlay panel.
    /// </summary>
    public GameObject m_GameObject_OverlayPanel;

    /// <summary>
    /// popup list root of context menu
    /// </summary>
    public SBPopupListRoot m_PopUpListRoot_ContextMenu;
    /// <summary>
    /// The part color guide item meta.
    /// </summary>
    private Ins_PageDesign_ColorGuideItemMeta m_ItemMeta;
    /// <summary>
    /// The base scale of color guide item.
    /// </summary>
    public static float ColorGuideItemScaleBase = 1.5f;
    /// <summary>
    /// The string value of color guide item meta.
    /// </summary>
    private string prevStringValue;
    /// <summary>
    /// The float value of color guide item.
    /// </summary>
    private float prevFloatValue;
    /// <summary>
    /// The component scale.
    /// </summary>
    private int m_componentScale = 1;
    /// <summary>
    /// Determins whether need to update all color guide item.
    /// </summary>
    private bool m_IsNeedUpdateAll = true;
    /// <summary>
    /// Determines whether need to update style color guide items.
    /// </summary>
    private bool m_IsNeedUpdateStyle = true;

    /// <summary>
    /// Gets or sets meta for item.
    /// </summary>
    /// <value>The meta for item.</value>
    public Ins_PageDesign_ColorGuideItemMeta ItemMeta {
        // Reassigning the same meta returns early, so handlers are never subscribed twice and no
        // rebuild is queued.
        get { return m_ItemMeta; }
        set {
            if (m_ItemMeta == value) { return; }
            // Unsubscribe from the old meta before swapping, otherwise it would keep raising this
            // item's dirty flags after replacement.
            RemoveEventHander();
            m_ItemMeta = value;
            AddEventHandler();
            // A new meta means the preview children and the size are stale, so the next Update
            // rebuilds both.
            IsNeedUpdateAll = true;
        }
    }

    /// <summary>
    /// Adds the event handler.
    /// </summary>
    private void AddEventHandler() {
        if (m_ItemMeta == null) { return; }

        // Both plain data changes and style changes only mark the style dirty; contents are
        // rebuilt only through IsNeedUpdateAll.
        m_ItemMeta.onChanged += HandleChangedStyle;
        m_ItemMeta.onStyleChanged += HandleChangedStyle;
        m_ItemMeta.onDepthChanged += HandleDepthChanged;
        m_ItemMeta.onSelectionStateChanged += HandleChangedSelectionState;
    }

    /// <summary>
    /// Removes the event hander.
    /// </summary>
    private void RemoveEventHander() {
        if (m_ItemMeta == null) { return; }

        m_ItemMeta.onChanged -= HandleChangedStyle;
        m_ItemMeta.onStyleChanged -= HandleChangedStyle;
        m_ItemMeta.onDepthChanged -= HandleDepthChanged;
        m_ItemMeta.onSelectionStateChanged -= HandleChangedSelectionState;
    }

    /// <summary>
    /// Handles the changed style.
    /// </summary>
    private void HandleChangedStyle() {
        IsNeedUpdateStyle = true;
    }

    /// <summary>
    /// Handles the depth changed.
    /// </summary>
    private void HandleDepthChanged() {
        IsNeedUpdateDepth = true;
    }

    /// <summary>
    /// Handles the changed selection state.
    /// </summary>
    private void HandleChangedSelectionState() {
        IsNeedUpdateSelectionState = true;
    }

    /// <summary>
    /// Gets or sets parent meta for the slot item.
    /// </summary>
    /// <value>The parent meta for the slot item.</value>
    public Ins_PageDesign_SlotItem ParentSlot { get; set; }

    /// <summary>
    /// Determines whether this instance is hover.
    /// </summary>
    /// <value><c>true</c> if this instance is hover; otherwise, <c>false</c>.</value>
    private bool IsHover { get; set; }

    /// <summary>
    /// Determines whether this instance is for rendering.
    /// </summary>
    /// <value><c>true</c> if this instance is for rendering; otherwise, <c>false</c>.</value>
    public bool IsForRendering { get; set; }

    /// <summary>
    /// Gets or sets the scale of component.
    /// </summary>
    /// <value>The scale of component.</value>
    public int ComponentScale {
        get { return m_componentScale; }
        set { m_componentScale = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update all.
    /// </summary>
    /// <value><c>true</c> if this instance is need update all; otherwise, <c>false</c>.</value>
    public bool IsNeedUpdateAll {
        get { return m_IsNeedUpdateAll; }
        set {
            m_IsNeedUpdateAll = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update style.
    /// </summary>
    /// <value><c>true</c> if this instance is need update style; otherwise, <c>false</c>.</value>
    public bool IsNeedUpdateStyle {
        get { return m_IsNeedUpdateStyle; }
        set {
            m_IsNeedUpdateStyle = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update depth.
    /// </summary>
    /// <value><c>true</c> if this instance is need update depth; otherwise, <c>false</c>.</value>
    public bool IsNeedUpdateDepth { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update selection state.
    /// </summary>
    /// <value><c>true</c> if this instance is need update selection state; otherwise, <c>false</c>.</value>
    public bool IsNeedUpdateSelectionState { get; set; }

    /// <summary>
    /// Unity MonoBehaviour function
    /// </summary>
    private void Start() {
        // The prefab is a template kept inactive; UpdateContents activates each clone it
        // instantiates.
        m_ItemPrefab.gameObject.SetActive(false);
        initEventListner();
        // Start reads ItemMeta.ItemData, so the meta must be assigned before the first frame or
        // this throws.
        GetComponent<DepthController>().m_depth = ItemMeta.ItemData.Depth;
        IsNeedUpdateDepth = true;
        // Selection stuff
        HandleSelectingComponentChanged();
    }

    /// <summary>
    /// Called on Destroy
    /// </summary>
    private void OnDestroy() {
        RemoveEventHander();

        // Selection stuff
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
    }

    /// <summary>
    /// Initializes the event listner.
    /// </summary>
    private void initEventListner() {
        // Selection stuff
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
        
        m_EventListener.onClick += delegate(GameObject obj) {
            // Selection stuff
            Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta);
        };
        
        m_EventListener.onDragStart += delegate(GameObject obj) {
            // Selection stuff
            Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta);
            
            // page dragging item
            Ins_PageDesign_PageView.Current.m_pageItem.DraggingComponents = m_Rect;
        };

        m_EventListener.onDragEnd += delegate(GameObject obj) {
            // Writes the dropped position back to the item data so the move survives a re-render.
            HandleUpdateLayout();

            // page dragging item
            Ins_PageDesign_PageView.Current.m_pageItem.DraggingComponents = null;
        };

        m_EventListener.onHover += (delegate(GameObject obj, bool isOver) {
            IsHover = isOver;
            // Selection stuff
            IsNeedUpdateSelectionState = true;
        });

        m_PopUpListRoot_ContextMenu.onSelectMenuItem += delegate(SBMenuItem item) {
            // Clipboard commands go through the global menu handler, which acts on the current
            // selection; the click in onDragStart and onClick makes this item selected first.
            switch (item.OriginalText) {
                case "Copy":
                    if (Ins_MenuHandler.Current != null) {
                        Ins_MenuHandler.Current.HandleCopy(null);
                    }
                    break;
                case "Cut":
                    if (Ins_MenuHandler.Current != null) {
                        Ins_MenuHandler.Current.HandleCut(null);
                    }
                    break;
                case "Paste":
                    if (Ins_MenuHandler.Current != null) {
                        Ins_MenuHandler.Current.HandlePaste(null);
                    }
                    break;
                case "Delete":
                    if (Ins_MenuHandler.Current != null) {
                        Ins_MenuHandler.Current.HandleDelete(null);
                    }
                    break;
                // Any other menu text is treated as a depth command for the DepthController.
                default:
                    int oriDepth = m_ItemMeta.ItemData.Depth;
                    GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
                    int newDepth = m_ItemMeta.ItemData.Depth;
                    // The before and after depths passed on are widened by one on each side,
                    // ordered by direction; for example a move from 3 to 5 passes 2 and 6, and a
                    // move from 5 to 3 passes 6 and 2.
                    if (newDepth > oriDepth) {
                        BelleMexWrapper.Instance.Ins_PageDesign_ColorGuide_ChangeDepth(m_ItemMeta.ItemData, oriDepth - 1, newDepth + 1, true);
                    } else {
                        BelleMexWrapper.Instance.Ins_PageDesign_ColorGuide_ChangeDepth(m_ItemMeta.ItemData, oriDepth + 1, newDepth - 1, true);
                    }
                    break;
                    }
        };
    }

    /// <summary>
    /// Unity MonoBehaviour function.
    /// </summary>
    private void Update() {
        if (m_ItemMeta == null) { return; }
        // At most one of these runs per frame, and each earlier one includes the later: UpdateAll
        // calls UpdateStyle, which calls UpdateSelectionState.
        if (IsNeedUpdateAll) {
            UpdateAll();
        } else if (IsNeedUpdateStyle) {
            UpdateStyle();
        } else if (IsNeedUpdateSelectionState) {
            UpdateSelectionState();
        }
        // Depth is handled apart from the chain above, so a depth change is applied in the same
        // frame as any other update.
        if (IsNeedUpdateDepth) {
            IsNeedUpdateDepth = false;
            // update depth
            GetComponent<DepthController>().m_depth = ItemMeta.ItemData.Depth;
            GetComponent<DepthController>().RecaulateDepth();
        }
    }

    /// <summary>
    /// Handles the selecting component changed.
    /// </summary>
    private void HandleSelectingComponentChanged() {
        // Copies made for rendering never take part in selection and must not take over the page's
        // depth controller.
        if (!IsForRendering) {
            ItemMeta.IsSelected = ItemMeta == Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta;
            if (ItemMeta.IsSelected) {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>()) {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
            }
            IsNeedUpdateSelectionState = true;
        }
    }

    /// <summary>
    /// Updates the state of the selection.
    /// </summary>
    private void UpdateSelectionState() {
        IsNeedUpdateSelectionState = false;
        // The overlay shows both for a hovered item and for a selected one.
        if (ItemMeta.IsSelected || IsHover) {
            m_GameObject_OverlayPanel.SetActive(true);
        } else {
            m_GameObject_OverlayPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Handles the update layout.
    /// </summary>
    private void HandleUpdateLayout() {
        Ins_ColorGuideItemData data = ItemMeta.ItemData;
        Rect rect = CalcuateContentRect();
        // Only the rect comes from the current layout; every other style value is passed back
        // unchanged from the data.
        BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide(
                data,
                data.IsPartColorGuideUseGlobalStyle,

                rect,
                data.IsPartColorGuideUseBackground,
                data.PartColorGuideBgColor,

                data.IsPartColorGuideUseBorder,

                data.PartColorGuideBorderColor,
                data.PartColorGuideBorderThickness,
                data.PartColorGuideBorderRadius,

                data.IsShowColorName,

                data.PartColorGuideFontFamily,
                data.PartColorGuideFontStyle,
                data.PartColorGuideFontSize,
                data.PartColorGuideFontColor,

                data.PartColorGuidePaddingInMili,
                data.PartColorGuideAssemblyMarginInMili,

                data.PaddingUnit,

                true
            );
    }

    /// <summary>
    /// Updates all items.
    /// </summary>
    private void UpdateAll() {
        // Contents must be rebuilt before styling, because UpdateSize measures the container's
        // children.
        IsNeedUpdateAll = false;
        UpdateContents();
        UpdateStyle();
    }

    /// <summary>
    /// Updates the style.
    /// </summary>
    private void UpdateStyle() {
        IsNeedUpdateStyle = false;
        // UpdateSize sets m_Rect's width and height, which the positioning below depends on.
        UpdateSize();
        UpdateSelectionState();
        Ins_ColorGuideItemData data = m_ItemMeta.ItemData;
        // A zero-size content rect means the item has never been placed, so it starts at the
        // top-right of the main widget and that spot is stored.
        if (Vertex.FastApproximately(data.ContentRect.height, 0) || Vertex.FastApproximately(data.ContentRect.width, 0)) {
            m_Rect.transform.localPosition = new Vector2(
                    m_MainWidget.width - m_Rect.width * (1 - m_Rect.pivotOffset.x),
                    m_Rect.height * m_Rect.pivotOffset.y
                );
            data.ContentRect = CalcuateContentRect();
        }
        // ContentRect x and y are fractions of the main widget size; for example x 0.25 on a 400
        // px wide widget puts the left edge at 100 px, then shifted by the pivot.
        m_Rect.transform.localPosition = new Vector2(
                    data.ContentRect.x * m_MainWidget.width + m_Rect.width * m_Rect.pivotOffset.x,
                    data.ContentRect.y * m_MainWidget.height + m_Rect.height * m_Rect.pivotOffset.y
                );
        GetComponent<DepthController>().Refesh();
    }

    /// <summary>
    /// Calcualtes the content rect.
    /// </summary>
    /// <returns>The content rect.</returns>
    private Rect CalcuateContentRect() {
        // Position is stored as a fraction of the main widget, independent of its size, while
        // width and height are stored in millimetres divided by ComponentScale.
        return new Rect(
                (m_Rect.transform.localPosition.x - m_Rect.width * m_Rect.pivotOffset.x) / m_MainWidget.width,
                (m_Rect.transform.localPosition.y - m_Rect.height * m_Rect.pivotOffset.y) / m_MainWidget.height,
                Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.width, -1) / ComponentScale,
                Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.height, -1) / ComponentScale
            );
    }

    /// <summary>
    /// Updates the contents.
    /// </summary>
    private void UpdateContents() {
        // Old previews are destroyed first; this runs even when the meta is null so an item
        // without a meta shows nothing.
        NGUITools.DestroyChildren(m_Container.transform);
        if (m_ItemMeta == null) { return; }
        Ins_ColorGuideItemData data = m_ItemMeta.ItemData;
        CameraControlInfo camera = new CameraControlInfo();
        camera.isOrthographicMode = true;
        // Child order matches InfoList order; UpdateSize relies on this by indexing InfoList with
        // the child index.
        foreach (ColorGuidePartInfo it_info in data.InfoList) {
            LDrawPart part = new LDrawPart(it_info.partName);
            part.ColorCode = it_info.colorCode;
            Vector2 textureSize;
            float scale = 1;
            Texture texture = TextureSizeManager.CreateTexture(part, ColorGuideItemScaleBase * scale, ComponentScale, out textureSize);
            GameObject obj = (GameObject)Instantiate(m_ItemPrefab);
            obj.SetActive(true);
            Transform tr = obj.transform;
            tr.SetParent(m_Container.transform);
            tr.localScale = Vector3.one;
            tr.localPosition = Vector3.zero;
            UISprite ic_sp = tr.Find("Icon").GetComponent<UISprite>();
            // The icon marks whether this colour is used on the current page.
            ic_sp.spriteName = it_info.isForCurrentPage ? "color-guide-yes" : "color-guide-no";
            UITexture ut = tr.Find("Texture").GetComponent<UITexture>();
            ut.mainTexture = texture;
            ut.width = (int)textureSize.x;
            ut.height = (int)textureSize.y;
            UISprite sp = ut.transform.Find("Material").GetComponent<UISprite>();
            Ins_PageDesign_StepItem_PartItem.updateMaterial(sp, part, ColorGuideItemScaleBase * scale, m_componentScale);
        }
    }

    /// <summary>
    /// Updates the background.
    /// </summary>
    private void UpdateBackground() {
        if (m_ItemMeta == null) { return; }
        Ins_ColorGuideItemData data = m_ItemMeta.ItemData;

        m_Background.UpdateTexture(m_Rect.width, m_Rect.height,
                data.IsPartColorGuideUseBackground ? data.PartColorGuideBgColor : Color.clear,
                data.IsPartColorGuideUseBorder ? data.PartColorGuideBorderThickness * ComponentScale : 0,
                data.IsPartColorGuideUseBorder ? data.PartColorGuideBorderColor : Color.clear,
                data.PartColorGuideBorderRadius * ComponentScale
            );
        // When neither background nor border is used the box is hidden entirely rather than drawn
        // clear.
        if (!data.IsPartColorGuideUseBackground && !data.IsPartColorGuideUseBorder) {
            m_Background.gameObject.SetActive(false);
        } else {
            m_Background.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Updates the size.
    /// </summary>
    private void UpdateSize() {
        if (m_ItemMeta == null) { return; }

        Ins_ColorGuideItemData data = m_ItemMeta.ItemData;
        // Each child is looked up in InfoList by index, so the list must have at least as many
        // entries as there are children.
        int count = m_Container.transform.childCount;
        Vector4 padding = Ins_StyleHelper.LengthUnit.ConvertUnits(
                data.PartColorGuidePaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * ComponentScale;
        float paddingLeft = padding.x;
        float paddingRight = padding.y;
        float paddingTop = padding.z;
        float paddingBottom = padding.w;
        Vector2 margin = Ins_StyleHelper.LengthUnit.ConvertUnits(
                data.PartColorGuideAssemblyMarginInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * ComponentScale;
        float maxWidth = 0;
        float lastY = 0;
        for (int i = 0; i < count; i++) {
            Transform child = m_Container.transform.GetChild(i);
            UIWidget item = child.GetComponent<UIWidget>();
            ColorGuidePartInfo info = data.InfoList[i];

            // Set icon size and position
            UISprite icon = child.Find("Icon").GetComponent<UISprite>();
            const int ICON_WIDTH = 24;
            const int ICON_HEIGHT = 18;
            icon.width = ICON_WIDTH * ComponentScale;
            icon.height = ICON_HEIGHT * ComponentScale;
            
            // Set texture size and position
            UITexture ut = child.Find("Texture").GetComponent<UITexture>();
            
            // calculate binding size
            UILabel label = child.Find("Label").GetComponent<UILabel>();
            // A zero cached size means not yet measured; the size is cached unscaled, so scale 2
            // with a 60 px texture stores 30 and renders back at 60.
            if (info.textureSize.Equals(Vector2.zero)) {
                Vector2 textureLocalSize = ut.localSize / ComponentScale;
                info.textureSize = new Vector2(Mathf.RoundToInt(textureLocalSize.x), Mathf.RoundToInt(textureLocalSize.y));
            }
            Vector2 textureSize = info.textureSize * ComponentScale;
            
            // Row width is icon, margin and texture; the label adds another margin and its own
            // width below.
            float width = icon.width + margin.x + textureSize.x;
            float height = Mathf.Max(icon.height, textureSize.y);
            icon.transform.localPosition = new Vector3(0, -height / 2, 0);
            ut.transform.localPosition = new Vector3(icon.width + margin.x, 0, 0);
                
            if (data.IsShowColorName) {
                int labelSize = Ins_FontManager.ConvertFontSizePointsToPixels(data.PartColorGuideFontSize) * ComponentScale;
                // The font is only changed when family, style or size differ, avoiding a font swap
                // on every style update.
                if (!label.ambigiousFont.name.Equals(data.PartColorGuideFontFamily) ||
                    label.fontStyle != data.PartColorGuideFontStyle || label.fontSize != labelSize) {
                    Ins_FontManager.Instance.ChangeFontForLabel(label, data.PartColorGuideFontFamily, data.PartColorGuideFontStyle, labelSize);
                }
                label.color = data.PartColorGuideFontColor;
                int code = data.InfoList[i].colorCode;
                label.text = ColorLibrary.Instance.GetStudioColorForLDrawCode(code).ColorName;
                label.transform.localPosition = new Vector3(ut.transform.localPosition.x + textureSize.x + margin.x, -height/2, 0);
                // Show label
                label.gameObject.SetActive(true);
                if (info.labelSize.Equals(Vector2.zero)) {
                    label.UpdateNGUIText();
                    // A very wide region keeps the label text on one line while it is measured.
                    NGUIText.regionWidth = 1000000;
                    Vector2 calculateSize = NGUIText.CalculatePrintedSize(label.text);
                    Vector2 labelLocalSize = calculateSize / ComponentScale;
                    // One extra unit is added before rounding up so the label is not clipped; for
                    // example 40.2 becomes 42.
                    info.labelSize = new Vector2(Mathf.CeilToInt(labelLocalSize.x + 1), Mathf.CeilToInt(labelLocalSize.y + 1));
                }
                label.width = Mathf.RoundToInt(info.labelSize.x * ComponentScale);
                label.height = Mathf.RoundToInt(info.labelSize.y * ComponentScale);
                width += margin.x + label.width;
                height = Mathf.Max(height, label.height);
            } else {
                // Hide label
                label.gameObject.SetActive(false);
            }
            // The item size is cached once; later label or padding changes do not resize an item
            // whose size is already stored.
            if (info.itemSize.Equals(Vector2.zero)) {
                info.itemSize = new Vector2(Mathf.CeilToInt(width / ComponentScale), Mathf.CeilToInt(height / ComponentScale));
            }
            item.width = (int)info.itemSize.x * ComponentScale;
            item.height = (int)info.itemSize.y * ComponentScale;
            // set items positions
            item.transform.localPosition = new Vector2(0, lastY);
            // update lastY for next position
            lastY -= height;
            // The vertical margin goes only between rows, not after the last one.
            if (i < count - 1)
                lastY -= margin.y;
            maxWidth = Mathf.Max(maxWidth, item.width);
        }
        // Reset Container Rect for fixed width
        m_Container.leftAnchor.absolute = Mathf.CeilToInt(paddingLeft);
        m_Container.rightAnchor.absolute = Mathf.CeilToInt(-paddingRight);
        m_Container.bottomAnchor.absolute = Mathf.CeilToInt(paddingBottom);
        m_Container.topAnchor.absolute = Mathf.CeilToInt(-paddingTop);
        m_Rect.width = Mathf.CeilToInt(maxWidth + paddingLeft + paddingRight);
        // lastY is negative after stacking rows downward, so its negation is the total content
        // height.
        m_Rect.height = Mathf.CeilToInt(-lastY + paddingBottom + paddingTop);
        UpdateBackground();
    }
}
