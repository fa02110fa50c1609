/*
 * Lays out and draws one page of a page-design editor with NGUI widgets: a background sprite, an
 * optional rounded border, an optional image, one slot widget per slot meta, and draggable resize
 * bars between slots. Changes on the attached page meta only raise dirty flags. Once Start has run
 * and the meta is valid, Update turns those flags into redraws, and UpdateAll rebuilds everything
 * through GenerateSlots. Slot edges are stored as fractions of the page canvas on shared resize
 * bars, so slot rectangles and bar rectangles both come from the same ResizebarList offsets. While
 * a component is dragged, the same frame loop snaps it to slot edges and shows guide lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Ins_PageDesign_PageItem : MonoBehaviour {

    public GameObject ResizeBarPrefab;
    public GameObject SlotPrefab;

    public UISprite m_page;
    public UITexture m_backgroundTexture;
    public SBRoundedRect m_RoundedRect_Border;

    Ins_PageDesign_PageItemMeta m_meta;

    public UIWidget m_slotContainer;
    public UIWidget m_resizeBarContainer;

    public UILabel m_pageNumber;

    public SBButton m_locked;
    public SBButton m_unlocked;

    /// <summary>
    /// Multiplier applied to border thickness and radius, slot spacing, separator thickness and the
    /// resize bar gap; starts at 1.
    /// </summary>
    int m_componentScale = 1;

    bool m_isStarted;

    /// <summary>
    /// Unscaled page size in page units; the widget keeps this size, and on-screen scaling goes
    /// through localScale instead.
    /// </summary>
    Vector2 m_pageSizeOrig;
    /// <summary>
    /// Shared by every page item; only instances that are not used for rendering overwrite it in
    /// AdjustPageSize.
    /// </summary>
    public static float CurrentPageViewScale = 1f;
    Vector2 m_pageSize;
    /// <summary>
    /// By use below, z and w are the left and right margins, and y and x are the bottom and top
    /// margins; y and z also give the canvas origin.
    /// </summary>
    Vector4 m_pageMargins;

    /// <summary>
    /// Two tinted sprites under "StackedEffects", filled by getComponents; the list stays empty
    /// when that child is absent.
    /// </summary>
    List<UISprite> m_pageStackedEffects = new List<UISprite>();

    public DepthControlRoot m_depthRoot;

    /// <summary>
    /// When set, UpdateBgColor makes the page sprite transparent and hides the border.
    /// </summary>
    public bool IsTransBgForExport = false;

    #region For Component SnapIn
    public GameObject m_GameObject_OverlayPanel;

    public UISprite m_SnapInGuideLeft;
    public UISprite m_SnapInGuideRight;
    public UISprite m_SnapInGuideBottom;
    public UISprite m_SnapInGuideTop;
    public UISprite m_SnapInGuideCenterHorizontal;
    public UISprite m_SnapInGuideCenterVertical;

    /// <summary>
    /// Drag start state in slot-container space, captured by the DraggingComponents setter and read
    /// each frame by UpdateSnapInGuide.
    /// </summary>
    Bounds m_draggingStartBounds;
    Vector3 m_draggingStartMousePosition;
    /// <summary>
    /// Targets the dragged widget may align to, each inset by 8 on every side.
    /// </summary>
    List<Rect> m_draggingSnappableRectList = new List<Rect>();

    UIWidget m_draggingComponents;
    /// <summary>
    /// Setting a widget starts a drag: the setter records the widget's starting bounds and the
    /// mouse position in slot-container space, then builds the snap targets. Setting null skips all
    /// of that and only hides the overlay.
    /// </summary>
    public UIWidget DraggingComponents {
        get {
            return m_draggingComponents;
        }
        set {
            m_draggingComponents = value;
            if (m_draggingComponents != null) {
                m_draggingStartBounds = m_draggingComponents.CalculateBounds(m_slotContainer.transform);
                m_draggingStartMousePosition = m_slotContainer.transform.worldToLocalMatrix.MultiplyPoint3x4(UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition));
                m_draggingSnappableRectList.Clear();
                // Adds one rect per slot widget, built from the bounds min and the widget size
                // shrunk by 8 on each side; a 200x100 slot at (0,0) gives (8,8,184,84). In CallOut
                // selection mode only the currently selected slot becomes a target.
                foreach (Ins_PageDesign_SlotItem item in m_slotContainer.GetComponentsInChildren<Ins_PageDesign_SlotItem>()) {
                    UIWidget widget = item.GetComponent<UIWidget>();
                    if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.CallOut 
                        && widget.GetComponent<Ins_PageDesign_SlotItem>().SlotMeta != Ins_PageDesign_PageView.Current.SelectingSlotMeta) {
                        continue;
                    }
                    var widgetBounds = widget.CalculateBounds(m_slotContainer.transform);
                    m_draggingSnappableRectList.Add(new Rect(widgetBounds.min.x + 8, widgetBounds.min.y + 8, widget.width - 16, widget.height - 16));
                }
                // The container-wide rect, also inset by 8, is added only when there are at least
                // two slot targets; with zero or one it is left out.
                if (m_draggingSnappableRectList.Count > 1) {
                    m_draggingSnappableRectList.Add(new Rect(8, 8, m_slotContainer.localSize.x - 16, m_slotContainer.localSize.y - 16));
                }
            }
            if (m_GameObject_OverlayPanel != null) {
                m_GameObject_OverlayPanel.gameObject.SetActive(value != null);
            }
        }
    }
    #endregion

    bool m_isForRendering = false;
    /// <summary>
    /// When true, slots created by GenerateSlots fill their contents at once, and AdjustPageSize
    /// leaves CurrentPageViewScale unchanged.
    /// </summary>
    public bool IsForRendering {
        get {
            return m_isForRendering;
        }
        set {
            m_isForRendering = value;
        }
    }

    public Vector2 PageSizeOrig {
        get {
            return m_pageSizeOrig;
        }
    }

    public Vector4 PageMargins {
        get {
            return m_pageMargins;
        }
        set {
            m_pageMargins = value;
        }
    }

    /// <summary>
    /// Usable width between the left (z) and right (w) margins, truncated to int. An 800x600 page
    /// with margins (10,20,30,40) gives 730 here and 570 for the height below.
    /// </summary>
    public int PageCanvasWidth {
        get {
            return (int)(m_pageSizeOrig.x - (m_pageMargins.z + m_pageMargins.w));
        }
    }

    public int PageCanvasHeight {
        get {
            return (int)(m_pageSizeOrig.y - (m_pageMargins.x + m_pageMargins.y));
        }
    }

	/// <summary>
	/// Assigning the same meta does nothing. Otherwise the handlers move from the old meta to the
	/// new one, and a full redraw is requested for the next Update.
	/// </summary>
	public Ins_PageDesign_PageItemMeta ItemMeta {
		get {
			return m_meta;
		}
		set {
			if (m_meta == value) {
				return;
			}
			RemoveEventHander();
			m_meta = value;
			AddEventHandler();
			IsNeedUpdateAll = true;
		}
	}

    static UIEventListener.VoidDelegate onMouseClick;

    /// <summary>
    /// Starts true so the first valid Update after Start builds the page.
    /// </summary>
    bool m_IsNeedUpdateAll = true;
    public bool IsNeedUpdateAll {
        get {
            return m_IsNeedUpdateAll;
        }
        set {
            m_IsNeedUpdateAll = value;
        }
    }

    public bool IsNeedUpdateBg { get; set; }
    public bool IsNeedUpdateLock { get; set; }
    public bool IsNeedUpdateSelectionState { get; set; }
    
    /// <summary>
    /// Layout and slot size changes both force a full rebuild, while background, lock and selection
    /// changes each set only their own narrower flag. Does nothing for a null meta.
    /// </summary>
    void AddEventHandler() {
        if (m_meta == null) {
            return;
        }
        m_meta.onLayoutChanged += HandleLayoutChanged;
        m_meta.onSlotSizeChanged += HandleLayoutChanged;
        
        m_meta.onBgChanged += HandleChangedBackground;
        m_meta.onLockChanged += HandleChangedLock;
        m_meta.onSelectionStateChanged += HandleChangedSelectionState;
    }

    /// <summary>
    /// Mirror of AddEventHandler. It runs before the meta is replaced and on destroy, so the meta's
    /// events stop calling into this component.
    /// </summary>
    void RemoveEventHander() {
        if (m_meta == null) {
            return;
        }
        m_meta.onLayoutChanged -= HandleLayoutChanged;
        m_meta.onSlotSizeChanged -= HandleLayoutChanged;
        m_meta.onSelectionStateChanged -= HandleChangedSelectionState;
        
        m_meta.onBgChanged -= HandleChangedBackground;
        m_meta.onLockChanged -= HandleChangedLock;
    }

    void HandleLayoutChanged() {
        IsNeedUpdateAll = true;
    }

    void HandleChangedBackground() {
        IsNeedUpdateBg = true;
    }

    void HandleChangedLock() {
        IsNeedUpdateLock = true;
    }

    void HandleChangedSelectionState() {
        IsNeedUpdateSelectionState = true;
    }

    // Use this for initialization
    public void Start() {
        getComponents();

        m_isStarted = true;

        if (m_GameObject_OverlayPanel != null) {
            m_GameObject_OverlayPanel.gameObject.SetActive(false);
        }
    }

    void OnDestroy() {
        RemoveEventHander();
    }

    // Update is called once per frame
    void Update() {
        if (!m_isStarted || ItemMeta == null) {
			return;
		}
		if (!ItemMeta.IsValid) {
			return;
		}

        if (DraggingComponents != null) {
            UpdateSnapInGuide();
        }

        if (IsNeedUpdateAll) {
            UpdateAll();
        }
        // A background change also re-lays the resize bars, whose thickness and style read the
        // page's separator settings.
        if (IsNeedUpdateBg) {
            UpdateBgColor();
            UpdateBgImage();
            UpdateResizeBars();
        }
        if (IsNeedUpdateLock) {
            UpdateLock();
        }
        if (IsNeedUpdateSelectionState) {
            UpdateSelection();
        }
    }

    ///<summary> For PageCard Stack Status </summary>
    public void UpdatePageStackedEffects(ref List<Ins_PageDesign_PageCardItemMeta> selectedPageCardItemMetas) {
        if (selectedPageCardItemMetas.Count <= 1) {
            m_pageStackedEffects[0].gameObject.SetActive(false);
            m_pageStackedEffects[1].gameObject.SetActive(false);
        }
        else if (selectedPageCardItemMetas.Count == 2) {
            m_pageStackedEffects[0].gameObject.SetActive(true);
            m_pageStackedEffects[0].color = (selectedPageCardItemMetas[1].PageItemMeta.PageData.IsPageUseBgColor) ?
                selectedPageCardItemMetas[1].PageItemMeta.PageData.PageBgColor : Color.clear;
            m_pageStackedEffects[1].gameObject.SetActive(false);
        }
        else if (selectedPageCardItemMetas.Count > 2) {
            m_pageStackedEffects[0].gameObject.SetActive(true);
            m_pageStackedEffects[0].color = (selectedPageCardItemMetas[1].PageItemMeta.PageData.IsPageUseBgColor) ?
                selectedPageCardItemMetas[1].PageItemMeta.PageData.PageBgColor : Color.clear;
            m_pageStackedEffects[1].gameObject.SetActive(true);
            m_pageStackedEffects[1].color = (selectedPageCardItemMetas[2].PageItemMeta.PageData.IsPageUseBgColor) ?
                selectedPageCardItemMetas[2].PageItemMeta.PageData.PageBgColor : Color.clear;
        }

    }

    void getComponents() {
        #region For PageCard Stack
        // Expects children named "1" and "2" under "StackedEffects"; each sprite starts hidden.
        Transform stackedEffects = transform.Find("StackedEffects");
        if (stackedEffects != null) {
            for (int i = 0; i < 2; i++) {
                var sprite = stackedEffects.Find((i + 1).ToString()).GetComponent<UISprite>();
                m_pageStackedEffects.Add(sprite);
                sprite.gameObject.SetActive(false);
            }
        }
        #endregion
    }

    /// <summary>
    /// NGUI sends OnClick to this object when the page itself is clicked, and that clears the
    /// component selection in the current page view.
    /// </summary>
    void OnClick() {
        Ins_PageDesign_PageView.Current.SetSelectedComponent(null, Ins_PageDesign_PageView.SelectingComponentT.None, null);
    }

    #region Public Methods

    /// <summary>
    /// Fits the page into the preview viewport minus its margins and never enlarges it. For a
    /// 1800x1200 page in a 1000x800 viewport with margins 50 and 40, the width gives 900/1800 = 0.5
    /// and the height gives 720/1200 = 0.6, so the scale is 0.5. A page smaller than the viewport
    /// stays at 1.
    /// </summary>
    public void AdjustPageSize(Vector2 pageSize, Vector4 pageMargins, Vector2 previewViewPortSize, int previewViewPortMarginX, int previewViewPortMarginY) {
        float scale = (previewViewPortSize.x - previewViewPortMarginX * 2) / pageSize.x;
        scale = Mathf.Min(scale, (previewViewPortSize.y - previewViewPortMarginY * 2) / pageSize.y);
        if (scale > 1f) {
            scale = 1f;
        }
        AdjustPageSize(pageSize, pageMargins, scale);
    }

    /// <summary>
    /// Adjust Page Size On PageView
    /// </summary>
    public void AdjustPageSize(Vector2 pageSize, Vector4 pageMargins, float scale = 1f) {
        if (!IsForRendering) {
            CurrentPageViewScale = scale;
        }

        m_pageSizeOrig = pageSize;
        m_pageMargins = pageMargins;
        m_pageSize = pageSize * scale;

        GetComponent<UIWidget>().width = (int)m_pageSizeOrig.x;
        GetComponent<UIWidget>().height = (int)m_pageSizeOrig.y;
        GetComponent<UIWidget>().transform.localScale = new Vector2(scale, scale);

        m_slotContainer.SetRect(-PageSizeOrig.x / 2 + m_pageMargins.z, -PageSizeOrig.y / 2 + m_pageMargins.y, PageCanvasWidth, PageCanvasHeight);
        m_resizeBarContainer.SetRect(-PageSizeOrig.x / 2 + m_pageMargins.z, -PageSizeOrig.y / 2 + m_pageMargins.y, PageCanvasWidth, PageCanvasHeight);
        if (GetComponent<BoxCollider>() != null) {
            GetComponent<BoxCollider>().size = m_pageSizeOrig;
        }

        IsNeedUpdateAll = true;
    }

    /// <summary>
    /// Stores a new multiplier and re-applies the container rects; an unchanged value returns at
    /// once. This method sets no dirty flag, so the drawing methods use the new multiplier only
    /// when they next run.
    /// </summary>
    public void SetComponentScale(int scale) {
        if (m_componentScale == scale) {
            return;
        }
        m_componentScale = scale;
            m_slotContainer.SetRect(-PageSizeOrig.x / 2 + m_pageMargins.z, -PageSizeOrig.y / 2 + m_pageMargins.y, PageCanvasWidth, PageCanvasHeight);
            m_resizeBarContainer.SetRect(-PageSizeOrig.x / 2 + m_pageMargins.z, -PageSizeOrig.y / 2 + m_pageMargins.y, PageCanvasWidth, PageCanvasHeight);
    }

    public void Resize(float ratio) {
        GetComponent<UIWidget>().transform.localScale = new Vector3(ratio, ratio, 0);
        SetComponentScale(m_componentScale);
    }

    /// <summary>
    /// Writes the number into the meta as well as the label, so the label is optional but the meta
    /// must be set.
    /// </summary>
    public void PageNumber(int value) {
        ItemMeta.PageNum = value;
        if (m_pageNumber != null) {
            m_pageNumber.text = value.ToString();
        }
    }

    /// <summary>
    /// Draws the background and border into one rounded-rect texture sized to the page widget, with
    /// thickness and radius multiplied by m_componentScale. A disabled border, or a thickness of 0
    /// or less, draws the fill only, with zero thickness and radius. The border object is hidden
    /// when the page uses neither a background color nor a border, and during transparent export.
    /// </summary>
    public void UpdateBgColor() {
        IsNeedUpdateBg = false;

        if (m_RoundedRect_Border != null) {
            int width = GetComponent<UIWidget>().width;
            int height = GetComponent<UIWidget>().height;
            if (IsTransBgForExport) {
                m_page.color = Color.clear;
                m_RoundedRect_Border.gameObject.SetActive(false);
            }
            else {
                m_page.color = Color.white;
                if (ItemMeta.PageData.IsPageUseBorder == false || ItemMeta.PageData.PageBorderThickness <= 0) {
                    // Just bg color, No border
                    m_RoundedRect_Border.UpdateTexture(
                        width, height,
                        ItemMeta.PageData.IsPageUseBgColor ? ItemMeta.PageData.PageBgColor : Color.clear,
                        0, ItemMeta.PageData.IsPageUseBorder ? ItemMeta.PageData.PageBorderColor : Color.clear,
                        0,
                        false, 0);
                }
                else {
                    m_RoundedRect_Border.UpdateTexture(
                        width, height,
                        ItemMeta.PageData.IsPageUseBgColor ? ItemMeta.PageData.PageBgColor : Color.clear,
                        ItemMeta.PageData.PageBorderThickness * m_componentScale,
                        ItemMeta.PageData.IsPageUseBorder ? ItemMeta.PageData.PageBorderColor : Color.clear,
                        ItemMeta.PageData.PageBorderRadius * m_componentScale,
                        true, 0);
                }
                if (!ItemMeta.PageData.IsPageUseBgColor && !ItemMeta.PageData.IsPageUseBorder) {
                    m_RoundedRect_Border.gameObject.SetActive(false);
                }
                else {
                    m_RoundedRect_Border.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Loads PageBgImage from disk into a new texture and sizes the texture widget by display type.
    /// Any failure lands in the catch and clears the texture, including a read error, a decode
    /// error or an unknown display type. An empty path clears the texture without reading.
    /// </summary>
    public void UpdateBgImage() {
        IsNeedUpdateBg = false;
		
		if (m_backgroundTexture == null) {
			return;
		}
		if (string.IsNullOrEmpty(ItemMeta.PageData.PageBgImage)) {
			m_backgroundTexture.mainTexture = null;
            return;
		}

		try {
            m_backgroundTexture.width = (int)m_pageSizeOrig.x;
            m_backgroundTexture.height = (int)m_pageSizeOrig.y;
            m_backgroundTexture.transform.localPosition = Vector3.zero;
			var fileBytes = File.ReadAllBytes(ItemMeta.PageData.PageBgImage);
			// LoadImage replaces the placeholder size with the image's own dimensions, so
			// img.width and img.height below are the file's.
			Texture2D img = new Texture2D((int)m_page.localSize.x, (int)m_page.localSize.y);
			img.LoadImage(fileBytes);
            // The previous texture is destroyed before the new one is assigned, so repeated
            // updates do not keep old textures alive.
            if (m_backgroundTexture.mainTexture != null) {
                DestroyImmediate(m_backgroundTexture.mainTexture, true);
            }
			m_backgroundTexture.mainTexture = img;

			switch (ItemMeta.PageData.PageBgImageDisplayType) {
				// Fill stretches one axis of the page-sized widget so it keeps the image's aspect
				// and covers the page. With page 800x600 and image 400x800, k2 = 800/600 * 800/400
				// = 2.67, so the widget shows 800x1600. With image 1000x500, k1 = 600/800 * 2 =
				// 1.5, so it shows 1200x600.
				case Ins_ImageDisplayT.Fill:
				m_backgroundTexture.type = UISprite.Type.Sliced;
					if (img.width < img.height) {
						float k2 = (m_pageSizeOrig.x) / (m_pageSizeOrig.y) * ((float)img.height / (float)img.width);
                        m_backgroundTexture.transform.localScale = new Vector3(1f, k2, 1f);
					}
					else {
						float k1 = (m_pageSizeOrig.y) / (m_pageSizeOrig.x) * ((float)img.width / (float)img.height);
                        m_backgroundTexture.transform.localScale = new Vector3(k1, 1f, 1f);
					}
				break;
				// Fit scales the opposite axis so the image stays inside the page. Page 800x600
				// with image 1000x500 gives k2 = 800/600 * 500/1000 = 0.67, so the widget shows
				// 800x400.
				case Ins_ImageDisplayT.Fit:
				m_backgroundTexture.type = UISprite.Type.Sliced;
					if (img.width > img.height) {
						float k2 = (m_pageSizeOrig.x) / (m_pageSizeOrig.y) * ((float)img.height / (float)img.width);
                        m_backgroundTexture.transform.localScale = new Vector3(1f, k2, 1f);
					}
					else {
						float k1 = (m_pageSizeOrig.y) / (m_pageSizeOrig.x) * ((float)img.width / (float)img.height);
                        m_backgroundTexture.transform.localScale = new Vector3(k1, 1f, 1f);
					}
				break;
				case Ins_ImageDisplayT.Stretch:
				m_backgroundTexture.type = UISprite.Type.Sliced;
                    m_backgroundTexture.transform.localScale = Vector3.one;
				break;
				// The scale makes the displayed size equal the image's pixel size times
				// PageBgImageScale: 800 * (img.width / 800) = img.width.
				case Ins_ImageDisplayT.Center:
				m_backgroundTexture.type = UISprite.Type.Sliced;
					float px = img.width / m_pageSizeOrig.x;
					float py = img.height / m_pageSizeOrig.y;
					float localScale = ItemMeta.PageData.PageBgImageScale;
                    m_backgroundTexture.transform.localScale = new Vector3(px * localScale, py * localScale, 1f);
				break;
				// Tiles at PageBgImageScale. When one scaled tile is narrower than the page, the
				// count ix is ceil(page / tile), raised to the next odd number if even, and the
				// widget width becomes img.width * ix. For page 800, image 300 and scale 1, ix = 3
				// and the width is 900. For image 400, ceil gives 2, raised to 3, so the width is
				// 1200. A tile at least as wide as the page keeps ix = 1. Height works the same
				// way.
				case Ins_ImageDisplayT.Tile:
				m_backgroundTexture.type = UISprite.Type.Tiled;
					localScale = ItemMeta.PageData.PageBgImageScale;
                    m_backgroundTexture.transform.localScale = new Vector3(localScale, localScale, 1f);
					float ix = 1f;
					float iy = 1;
					float ratioX = img.width * localScale;
					float ratioY = img.height * localScale;
					if (ratioX < m_pageSizeOrig.x) {
						ix = Mathf.CeilToInt(m_pageSizeOrig.x / ratioX);
						if (ix % 2 == 0) {
							ix++;
						}
					}
					if (ratioY < m_pageSizeOrig.y) {
						iy = Mathf.CeilToInt(m_pageSizeOrig.y / ratioY);
						if (iy % 2 == 0) {
							iy++;
						}
					}
					m_backgroundTexture.width = Mathf.CeilToInt(ratioX * ix / localScale);
					m_backgroundTexture.height = Mathf.CeilToInt(ratioY * iy / localScale);
                    break;
				default:
					throw new ArgumentOutOfRangeException();
			}
        } catch {
            m_backgroundTexture.mainTexture = null;
			return;
		}
	}

	/// <summary>
	/// Shows the locked or unlocked button to match the page's IsLocked; either button may be
	/// absent.
	/// </summary>
	public void UpdateLock() {
        IsNeedUpdateLock = false;

        if (m_locked != null) {
            m_locked.gameObject.SetActive(ItemMeta.PageData.IsLocked);
        }
        if (m_unlocked != null) {
            m_unlocked.gameObject.SetActive(!ItemMeta.PageData.IsLocked);
        }

	}

	public void ForceToDraw() {
		UpdateAll();
	}

	/// <summary>
	/// Full rebuild. Returns false and leaves the flag set when Start has not run yet. Each called
	/// method clears its own flag, and this method clears IsNeedUpdateAll last.
	/// </summary>
	public bool UpdateAll() {
		if (!m_isStarted) {
			return false;
		}
        GenerateSlots();
        UpdateSelection();
        UpdateBgColor();
        UpdateBgImage();
        UpdateLock();

        IsNeedUpdateAll = false;
        return true;
	}

	/// <summary>
	/// Only clears the selection flag.
	/// </summary>
	public void UpdateSelection() {
        IsNeedUpdateSelectionState = false;
	}

	/// <summary>
	/// Destroys all slot and resize bar children, then creates one slot per SlotMetaList entry and
	/// one bar per ResizebarList entry. A slot edge index of -1 means the canvas edge. Otherwise
	/// the edge is that bar's offset, a fraction of the canvas size, moved inward by half the slot
	/// spacing: with canvas width 730, left bar offset 0.5 and spacing.x 5, xMin = 365 + 5 = 370.
	/// </summary>
	void GenerateSlots() {
		NGUITools.DestroyChildren(m_slotContainer.transform);
		NGUITools.DestroyChildren(m_resizeBarContainer.transform);

        Rect rect;

        Ins_PageDesign_SlotItemMeta slotMeta;
		Ins_SlotItemData slotData;

        // Page spacing converted from millimeters to pixels and multiplied by the component
        // multiplier. It is halved because the gap between two neighboring slots is split, half
        // inset on each side.
        Vector2 spacing = Ins_StyleHelper.LengthUnit.ConvertUnits(ItemMeta.PageData.PageSlotSpacingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, -1) * m_componentScale / 2;
        for (int i = 0; i < ItemMeta.SlotMetaList.Count; i++) {
			slotMeta = ItemMeta.SlotMetaList [i];
            // Links each slot meta back to this page's meta before the slot item receives it.
            slotMeta.ParentPageMeta = ItemMeta;
			slotData = slotMeta.SlotData;
			
			GameObject fed = (GameObject)Instantiate(SlotPrefab);
			fed.transform.SetParent (m_slotContainer.transform);
			fed.transform.localScale = Vector3.one;
			fed.SetActive (true);

            rect = new Rect();
            rect.xMin = (slotData.RefResizebarIndex_Left == -1) ? 0 : ItemMeta.PageData.ResizebarList[slotData.RefResizebarIndex_Left].offset * PageCanvasWidth + spacing.x;
            rect.xMax = (slotData.RefResizebarIndex_Right == -1) ? PageCanvasWidth : ItemMeta.PageData.ResizebarList[slotData.RefResizebarIndex_Right].offset * PageCanvasWidth - spacing.x;
            rect.yMin = (slotData.RefResizebarIndex_Bottom == -1) ? 0 : ItemMeta.PageData.ResizebarList[slotData.RefResizebarIndex_Bottom].offset * PageCanvasHeight + spacing.y;
            rect.yMax = (slotData.RefResizebarIndex_Top == -1) ? PageCanvasHeight : ItemMeta.PageData.ResizebarList[slotData.RefResizebarIndex_Top].offset * PageCanvasHeight - spacing.y;
            
            UIWidget widget = fed.GetComponent<UIWidget>();
            widget.SetRect(rect.x, rect.y, rect.width, rect.height);

			fed.GetComponent<Ins_PageDesign_SlotItem> ().ComponentScale = m_componentScale;
			fed.GetComponent<Ins_PageDesign_SlotItem> ().SlotMeta = slotMeta;
			fed.GetComponent<Ins_PageDesign_SlotItem> ().ParentPageItem = this;
            fed.GetComponent<Ins_PageDesign_SlotItem>().IsForRendering = IsForRendering;
            
            if (IsForRendering) {
                fed.GetComponent<Ins_PageDesign_SlotItem>().UpdateContents();
            }
		}

        // Bars are created in list order with running indices, so each bar's Index and name match
        // its position in ResizebarList; the drag handler and UpdateResizeBars depend on that. A
        // vertical bar sits at x = offset and spans between the offsets of refIndex1 and
        // refIndex2, which default to 0 and 1 when negative; horizontal bars swap the axes. The 4
        // is a provisional thickness.
        int resizeBarIndex = 0;
		foreach (Ins_PageItemData_ResizeBar resizeBar in ItemMeta.PageData.ResizebarList) {
			if (resizeBar.isVertical) {
                float x = resizeBar.offset;
                float y = (resizeBar.refIndex1 < 0) ? 0 : ItemMeta.PageData.ResizebarList[resizeBar.refIndex1].offset;
                float height = (resizeBar.refIndex2 < 0) ? 1 : ItemMeta.PageData.ResizebarList[resizeBar.refIndex2].offset;
                AddResizeBar(true, (int)(x * PageCanvasWidth), (int)(y * PageCanvasHeight), 4, (int)((height - y) * PageCanvasHeight), resizeBarIndex++);
			}
			else {
                float y = resizeBar.offset;
                float x = (resizeBar.refIndex1 < 0) ? 0 : ItemMeta.PageData.ResizebarList[resizeBar.refIndex1].offset;
                float width = (resizeBar.refIndex2 < 0) ? 1 : ItemMeta.PageData.ResizebarList[resizeBar.refIndex2].offset;
                AddResizeBar(false, (int)(x * PageCanvasWidth), (int)(y * PageCanvasHeight), (int)((width - x) * PageCanvasWidth), 4, resizeBarIndex++);
			}
		}

        // Repositions the slots without notifying their metas, then re-lays the bars with their
        // real thickness and gaps.
        UpdateContents(true);
        UpdateResizeBars();
    }

	/// <summary>
	/// Bars draw at depth 20000 with their line sprites at 20001, so the sprites draw over the bar
	/// widget. Dragging is locked to one axis: a vertical bar moves along x and a horizontal one
	/// along y.
	/// </summary>
	void AddResizeBar(bool isVertical, int x, int y, int width, int height, int resizeBarIndex) {
		GameObject resizebar = (GameObject)Instantiate (ResizeBarPrefab);
		Transform trans = resizebar.transform;
		trans.SetParent (m_resizeBarContainer.transform);
		trans.localScale = Vector3.one;
        UIWidget widget = trans.GetComponent<UIWidget>();
        if (isVertical) {
            // A vertical bar is centered on x by subtracting half its width.
            widget.SetRect(x - width / 2, y, width, height);
        } else {
            widget.SetRect(x, y, width, height - width / 2);
        }
        widget.depth = 20000;
        trans.GetComponent<Resizebar>().m_GameObject_HorizontalSprite.GetComponent<UIWidget>().depth = 20001;
        trans.GetComponent<Resizebar>().m_GameObject_VerticalSprite.GetComponent<UIWidget>().depth = 20001;
        UIDragObject dragObj = trans.GetComponent<UIDragObject>();
        dragObj.dragMovement = new Vector3(isVertical ? 1 : 0, isVertical ? 0 : 1, 0);
		resizebar.name = "" + resizeBarIndex;
        trans.GetComponent<Resizebar>().isResizeTopBottom = isVertical;
        trans.GetComponent<Resizebar>().Index = resizeBarIndex;
        trans.GetComponent<Resizebar>().UpdateStyle(ItemMeta.PageData.IsPageUseLineSeparator_Columns, ItemMeta.PageData.IsPageUseLineSeparator_Rows, ItemMeta.PageData.PageLineSeparatorColor, ItemMeta.PageData.PageLineSeparatorThickness * m_componentScale);
        
        UIEventListener listener = trans.GetComponent<UIEventListener>();
        // On drag end, the bar's local position divided by the canvas size gives the new
        // fractional offset, which is passed with this bar's index to ResizeSlots. The index is a
        // method parameter, so each handler keeps its own value.
        listener.onDragStart += (obj) => {
            obj.GetComponent<Resizebar>().SetColor(true);
        };
        listener.onDragEnd += (obj) => {
            if (ItemMeta.PageData.ResizebarList[resizeBarIndex].isVertical) {
                BelleMexWrapper.Instance.Ins_PageDesign_PageItem_ResizeSlots(ItemMeta.PageData, resizeBarIndex, obj.transform.localPosition.x / PageCanvasWidth, true);
            } else {
                BelleMexWrapper.Instance.Ins_PageDesign_PageItem_ResizeSlots(ItemMeta.PageData, resizeBarIndex, obj.transform.localPosition.y / PageCanvasHeight, true);
            }
            obj.GetComponent<Resizebar>().SetColor(false);
        };
	}

    /// <summary>
    /// A separator thickness of 0 stays 0, and any other value is raised to at least 2; then both
    /// thickness and gap are multiplied by m_componentScale. Each bar is centered on its offset and
    /// shortened by the gap at both ends. Thickness 1 at multiplier 2 gives 4 with a gap of 16, so
    /// a full-height vertical bar at 0.5 on a 730x570 canvas gets rect (363, 16, 4, 538).
    /// </summary>
    void UpdateResizeBars() {
        int barThickness = ItemMeta.PageData.PageLineSeparatorThickness;
        if (barThickness != 0) {
            barThickness = Mathf.Max(barThickness, 2);
        }
        barThickness *= m_componentScale;
        int gap = 8 * m_componentScale;

        for (int i = 0; i < m_resizeBarContainer.transform.childCount; i++) {
            Resizebar resizebar = m_resizeBarContainer.transform.GetChild(i).GetComponent<Resizebar>();
            UIWidget widget = resizebar.GetComponent<UIWidget>();
            // Looks up the bar's data by its stored Index, which GenerateSlots set to the list
            // position.
            var resizeBarData = ItemMeta.PageData.ResizebarList[resizebar.Index];
            if (resizeBarData.isVertical) {
                float x = resizeBarData.offset;
                float y = (resizeBarData.refIndex1 < 0) ? 0 : ItemMeta.PageData.ResizebarList[resizeBarData.refIndex1].offset;
                float height = (resizeBarData.refIndex2 < 0) ? 1 : ItemMeta.PageData.ResizebarList[resizeBarData.refIndex2].offset;
                widget.SetRect((int)(x * PageCanvasWidth) - barThickness / 2, (int)(y * PageCanvasHeight) + gap, barThickness, (int)((height - y) * PageCanvasHeight) - gap * 2);
            }
            else {
                float y = resizeBarData.offset;
                float x = (resizeBarData.refIndex1 < 0) ? 0 : ItemMeta.PageData.ResizebarList[resizeBarData.refIndex1].offset;
                float width = (resizeBarData.refIndex2 < 0) ? 1 : ItemMeta.PageData.ResizebarList[resizeBarData.refIndex2].offset;
                widget.SetRect((int)(x * PageCanvasWidth) + gap, (int)(y * PageCanvasHeight) - barThickness / 2, (int)((width - x) * PageCanvasWidth) - gap * 2, barThickness);
            }
            resizebar.UpdateStyle(ItemMeta.PageData.IsPageUseLineSeparator_Columns, ItemMeta.PageData.IsPageUseLineSeparator_Rows, ItemMeta.PageData.PageLineSeparatorColor, barThickness);
            widget.UpdateAnchors();
        }
    }

    /// <summary>
    /// Recomputes each slot rect from the current bar offsets, using the same rules as
    /// GenerateSlots, and skips children without a slot item. Outside initialization, every
    /// repositioned slot's meta also gets NotifyChanged.
    /// </summary>
    void UpdateContents(bool isInitialize = false) {
        Rect rect;
        UIWidget widget;
        Ins_PageDesign_SlotItemMeta slotMeta;
        Ins_SlotItemData slotData;
        Ins_PageDesign_SlotItem slot;
        Vector2 spacing = Ins_StyleHelper.LengthUnit.ConvertUnits(ItemMeta.PageData.PageSlotSpacingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, -1) * m_componentScale / 2;
        for (int i = 0; i < m_slotContainer.transform.childCount; i++) {
            widget = m_slotContainer.transform.GetChild(i).GetComponent<UIWidget>();
            slot = widget.GetComponent<Ins_PageDesign_SlotItem>();
            if (slot == null) {
                continue;
            }
            slotMeta = slot.SlotMeta;
            slotData = slotMeta.SlotData;
            
            rect = new Rect();
            if (slotData.RefResizebarIndex_Left == -1) {
                rect.xMin = 0;
            }
            else {
                rect.xMin = ItemMeta.PageData.ResizebarList[slotData.RefResizebarIndex_Left].offset * PageCanvasWidth + spacing.x;
            }
            if (slotData.RefResizebarIndex_Right == -1) {
                rect.xMax = (float)PageCanvasWidth;
            }
            else {
                rect.xMax = ItemMeta.PageData.ResizebarList[slotData.RefResizebarIndex_Right].offset * PageCanvasWidth - spacing.x;
            }
            if (slotData.RefResizebarIndex_Bottom == -1) {
                rect.yMin = 0;
            }
            else {
                rect.yMin = ItemMeta.PageData.ResizebarList[slotData.RefResizebarIndex_Bottom].offset * PageCanvasHeight + spacing.y;
            }
            if (slotData.RefResizebarIndex_Top == -1) {
                rect.yMax = (float)PageCanvasHeight;
            }
            else {
                rect.yMax = ItemMeta.PageData.ResizebarList[slotData.RefResizebarIndex_Top].offset * PageCanvasHeight - spacing.y;
            }
            
            widget.SetRect(rect.x, rect.y, rect.width, rect.height);
            if (!isInitialize) {
				slotMeta.NotifyChanged();
            }
        }
    }

    /// <summary>
    /// Holding Command, Shift or Ctrl turns snapping and guides off during a drag.
    /// </summary>
    public bool IsCombinationKeyPressed() {
        return Ins_KeyboardShortCutManager.IsCommand || Ins_KeyboardShortCutManager.IsShift || Ins_KeyboardShortCutManager.IsCtrl;
    }

    /// <summary>
    /// Moves the dragged widget each frame and shows the guides. The candidate bounds are the start
    /// bounds shifted by the mouse movement since the drag began, all in slot-container space.
    /// </summary>
    void UpdateSnapInGuide() {
        m_SnapInGuideLeft.gameObject.SetActive(false);
        m_SnapInGuideRight.gameObject.SetActive(false);
        m_SnapInGuideBottom.gameObject.SetActive(false);
        m_SnapInGuideTop.gameObject.SetActive(false);
        m_SnapInGuideCenterHorizontal.gameObject.SetActive(false);
        m_SnapInGuideCenterVertical.gameObject.SetActive(false);

        Vector3 mousePos = m_slotContainer.transform.worldToLocalMatrix.MultiplyPoint3x4(UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition));
        Vector3 delta = mousePos - m_draggingStartMousePosition;
        Bounds test = new Bounds(m_draggingStartBounds.center + delta, m_draggingStartBounds.size);

        Bounds testOrig = new Bounds(test.center, test.size);

        // For each axis, the smallest signed distance from the candidate's min edge, max edge or
        // center to the matching part of any target wins. The search starts from 20, so only
        // distances under 20 can win. A candidate min.x of 95 and a target xMin of 100 give 5,
        // moving the widget right by 5. If nothing is closer, the distance stays 20, fails the
        // check below, and no shift happens.
        if (!IsCombinationKeyPressed()) {
            float snapInSpace = 20f;
            float selfProposeDistancePosHorizontal = snapInSpace;
            float selfProposeDistancePosVertical = snapInSpace;
            for (int i = 0; i < m_draggingSnappableRectList.Count; i++) {
                Rect rect = m_draggingSnappableRectList[i];
                float xSnapMinDiff = rect.xMin - test.min.x;
                float xSnapMaxDiff = rect.xMax - test.max.x;
                float ySnapMinDiff = rect.yMin - test.min.y;
                float ySnapMaxDiff = rect.yMax - test.max.y;
                if (Mathf.Abs(xSnapMinDiff) < Mathf.Abs(selfProposeDistancePosHorizontal)) {
                    selfProposeDistancePosHorizontal = xSnapMinDiff;
                }
                if (Mathf.Abs(xSnapMaxDiff) < Mathf.Abs(selfProposeDistancePosHorizontal)) {
                    selfProposeDistancePosHorizontal = xSnapMaxDiff;
                }
                if (Mathf.Abs(ySnapMinDiff) < Mathf.Abs(selfProposeDistancePosVertical)) {
                    selfProposeDistancePosVertical = ySnapMinDiff;
                }
                if (Mathf.Abs(ySnapMaxDiff) < Mathf.Abs(selfProposeDistancePosVertical)) {
                    selfProposeDistancePosVertical = ySnapMaxDiff;
                }

                float xSnapCenterDiff = rect.center.x - test.center.x;
                float ySnapCenterDiff = rect.center.y - test.center.y;
                if (Mathf.Abs(xSnapCenterDiff) < Mathf.Abs(selfProposeDistancePosHorizontal)) {
                    selfProposeDistancePosHorizontal = xSnapCenterDiff;
                }
                if (Mathf.Abs(ySnapCenterDiff) < Mathf.Abs(selfProposeDistancePosVertical)) {
                    selfProposeDistancePosVertical = ySnapCenterDiff;
                }
            }
            Vector3 selfProposeDistancePos = Vector3.zero;
            if (selfProposeDistancePosHorizontal < snapInSpace) {
                selfProposeDistancePos += new Vector3(selfProposeDistancePosHorizontal, 0, 0);
            }
            if (selfProposeDistancePosVertical < snapInSpace) {
                selfProposeDistancePos += new Vector3(0, selfProposeDistancePosVertical, 0);
            }

                test.center += selfProposeDistancePos;
        }

        // Keeps the candidate from leaving the page background. If it lies wholly beyond one side,
        // it is pushed back until 8 units overlap that side.
        Bounds pageBg = m_backgroundTexture.CalculateBounds(m_slotContainer.transform);
        int damp = 8;
        if (test.max.x <= pageBg.min.x + damp) {
            test.center = test.center + new Vector3(pageBg.min.x + damp - test.max.x, 0, 0);
        }
        else if (test.min.x >= pageBg.max.x - damp) {
            test.center = test.center + new Vector3(pageBg.max.x - damp - test.min.x, 0, 0);
        }
        if (test.max.y <= pageBg.min.y + damp) {
            test.center = test.center + new Vector3(0, pageBg.min.y + damp - test.max.y, 0);
        }
        else if (test.min.y >= pageBg.max.y - damp) {
            test.center = test.center + new Vector3(0, pageBg.max.y - damp - test.min.y, 0);
        }


        // Computes the candidate's pivot point as bounds min plus pivotOffset times size, then
        // maps it from slot-container space into the dragged widget's parent space.
        Vector3 offset = test.min + new Vector3(DraggingComponents.pivotOffset.x * test.size.x, DraggingComponents.pivotOffset.y * test.size.y);
        DraggingComponents.transform.localPosition = DraggingComponents.transform.parent.transform.worldToLocalMatrix.MultiplyPoint3x4(m_slotContainer.transform.localToWorldMatrix.MultiplyPoint3x4(offset));

        // A guide is shown wherever an edge or center of the final candidate matches a target
        // within 0.001. Each guide is centered on the container and spans its length minus 16.
        if (!IsCombinationKeyPressed()) {
            for (int i = 0; i < m_draggingSnappableRectList.Count; i++) {
                Rect rect = m_draggingSnappableRectList[i];
                if (Vertex.FastApproximately(test.min.x, rect.xMin, 0.001f)) {
                    m_SnapInGuideLeft.transform.localPosition = new Vector3(rect.xMin, m_slotContainer.localSize.y / 2, 0);
                    m_SnapInGuideLeft.height = m_slotContainer.height - 16;
                    m_SnapInGuideLeft.gameObject.SetActive(true);
                }
                if (Vertex.FastApproximately(test.max.x, rect.xMax, 0.001f)) {
                    m_SnapInGuideRight.transform.localPosition = new Vector3(rect.xMax, m_slotContainer.localSize.y / 2, 0);
                    m_SnapInGuideRight.height = m_slotContainer.height - 16;
                    m_SnapInGuideRight.gameObject.SetActive(true);
                }
                if (Vertex.FastApproximately(test.min.y, rect.yMin, 0.001f)) {
                    m_SnapInGuideBottom.transform.localPosition = new Vector3(m_slotContainer.localSize.x / 2, rect.yMin, 0);
                    m_SnapInGuideBottom.width = m_slotContainer.width - 16;
                    m_SnapInGuideBottom.gameObject.SetActive(true);
                }
                if (Vertex.FastApproximately(test.max.y, rect.yMax, 0.001f)) {
                    m_SnapInGuideTop.transform.localPosition = new Vector3(m_slotContainer.localSize.x / 2, rect.yMax, 0);
                    m_SnapInGuideTop.width = m_slotContainer.width - 16;
                    m_SnapInGuideTop.gameObject.SetActive(true);
                }
                if (Vertex.FastApproximately(test.center.x, rect.center.x, 0.001f)) {
                    m_SnapInGuideCenterVertical.transform.localPosition = new Vector3(rect.center.x, m_slotContainer.localSize.y / 2, 0);
                    m_SnapInGuideCenterVertical.height = m_slotContainer.height - 16;
                    m_SnapInGuideCenterVertical.gameObject.SetActive(true);
                }
                if (Vertex.FastApproximately(test.center.y, rect.center.y, 0.001f)) {
                    m_SnapInGuideCenterHorizontal.transform.localPosition = new Vector3(m_slotContainer.localSize.x / 2, rect.center.y, 0);
                    m_SnapInGuideCenterHorizontal.width = m_slotContainer.width - 16;
                    m_SnapInGuideCenterHorizontal.gameObject.SetActive(true);
                }
            }
        }
    }
    #endregion
}
