/*
 * Lays out the parts list of one step: it filters and sorts the step's parts, flows one cell per
 * part into rows that wrap at a width limit, and reuses or creates
 * Ins_PageDesign_StepItem_PartItem children under m_Container. It then sizes the panel and
 * restyles it. StepItemMeta, ParentStepItem, StepWidth, StepHeight and ComponentScale must be set
 * before UpdateAll runs. Editor input selects the list through the page view, sends drag and
 * resize results back as a rect in step units, and turns context-menu choices into depth changes.
 * Start subscribes to the page view's static selection event and OnDestroy removes that
 * subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Ins_PageDesign_StepItem_PartList : MonoBehaviour
{
    public GameObject PartItemPrefab;

    public UIWidget m_Widget;

    public Transform m_Container;

    public GameObject m_GameObject_OverlayPanel;

    public GameObject m_GameObject_ResizeBar;

    public UIEventListener m_EventListener;

    public UIEventListener m_ResizeBar_Right;

    public SBRoundedRect m_RoundedRect_Background;

    public SBPopupListRoot m_PopUpListRoot_ContextMenu;

    /// <summary>
    /// Copied into newly created part items and used to skip the selection visuals.
    /// </summary>
    private bool m_isForRendering;

    private int m_componentScale = 1;

    /// <summary>
    /// PartListRect captured when a resize drag starts; each update of that drag sends it as the
    /// previous rect.
    /// </summary>
    private Rect m_oldRect;

    public bool IsHidedByEmptyPartsList
    {
        get;
        set;
    }

    private bool IsSelected
    {
        get;
        set;
    }

    private bool IsHover
    {
        get;
        set;
    }

    public bool IsForRendering
    {
        get
        {
            return m_isForRendering;
        }
        set
        {
            m_isForRendering = value;
        }
    }

    public Ins_PageDesign_StepItem ParentStepItem
    {
        get;
        set;
    }

    public int ComponentScale
    {
        get
        {
            return m_componentScale;
        }
        set
        {
            m_componentScale = value;
        }
    }

    public float StepWidth
    {
        get;
        set;
    }

    public float StepHeight
    {
        get;
        set;
    }

    public Ins_PageDesign_StepItemMeta StepItemMeta
    {
        get;
        set;
    }

    /// <summary>
    /// Marks the list hidden unless some part has a model that is not a user-level submodel. An
    /// empty list counts as hidden, and a null StepItemMeta leaves the flag as it was.
    /// </summary>
    public void CheckIsHidedByEmtpy()
    {
        if (StepItemMeta != null)
        {
            List<LDrawPart> partList = StepItemMeta.PartList;
            IsHidedByEmptyPartsList = true;
            foreach (LDrawPart part in partList)
            {
                if (!(part.Model == null) && !part.Model.IsUserLevelSubModel)
                {
                    IsHidedByEmptyPartsList = false;
                    break;
                }
            }
        }
    }

    public void UpdateAll()
    {
        Ins_StepItemData cachedStepItemData = StepItemMeta.CachedStepItemData;
        // The widget follows the show flag; when the list is hidden, only UpdateStyle runs.
        m_Widget.gameObject.SetActive(cachedStepItemData.IsShow_PartList);
        if (cachedStepItemData.IsShow_PartList)
        {
            // Filtering a copy keeps StepItemMeta.PartList unchanged.
            List<LDrawPart> parts = new List<LDrawPart>(StepItemMeta.PartList);
            parts.RemoveAll((LDrawPart part) => part.Model == null || part.Model.IsUserLevelSubModel);
            int shownCount = 0;
            // Sorts ascending by a weighted bounding-box size in which height counts most: extents
            // (20,8,20) weigh 6+4.8+7=17.8 and come before (20,24,20) at 6+14.4+7=27.4. Equal
            // weights fall back to ColorCode, then to PartName.
            parts.Sort(delegate(LDrawPart a, LDrawPart b)
            {
                Vector3 sizeA = a.getRightBottomFarCorner() - a.getLeftTopNearCorner();
                float weightA = sizeA.x * 0.3f + sizeA.z * 0.35f + sizeA.y * 0.6f;
                Vector3 sizeB = b.getRightBottomFarCorner() - b.getLeftTopNearCorner();
                float weightB = sizeB.x * 0.3f + sizeB.z * 0.35f + sizeB.y * 0.6f;
                if (weightA > weightB)
                {
                    return 1;
                }
                if (weightA < weightB)
                {
                    return -1;
                }
                int colorDiff = a.ColorCode - b.ColorCode;
                if (colorDiff != 0)
                {
                    return colorDiff;
                }
                return a.PartName.CompareTo(b.PartName);
            });
            List<Rect> cellRects = new List<Rect>();
            List<Texture> cellTextures = new List<Texture>();
            float cursorX = 0f;
            float cursorY = 0f;
            float height = 0f;
            float width = 0f;
            float contentWidth = 0f;
            float fontSizePx = Ins_FontManager.ConvertFontSizePointsToPixels(cachedStepItemData.PartsListFontSize) * ComponentScale;
            // Padding components map to left, right, bottom and top. Like the spacing and the font
            // offset, they are converted from millimetres to pixels and multiplied by
            // ComponentScale.
            Vector4 padding = (Ins_StyleHelper.LengthUnit.ConvertUnits(cachedStepItemData.PartsListPaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3)) * (float)ComponentScale;
            float paddingLeft = padding.x;
            float paddingRight = padding.y;
            float paddingBottom = padding.z;
            float paddingTop = padding.w;
            Vector2 spacing = (Ins_StyleHelper.LengthUnit.ConvertUnits(cachedStepItemData.PartsListSpacingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3)) * (float)ComponentScale;
            float spacingX = spacing.x;
            float spacingY = spacing.y;
            float rowWidthLimit = 0f;
            Ins_StepItem_CornerT stepItemCorner = ParentStepItem.GetStepItemCorner(m_Widget);
            // Right-anchored lists grow to the left; see the position shift after sizing.
            bool isRightAnchored = stepItemCorner == Ins_StepItem_CornerT.RightBottom || stepItemCorner == Ins_StepItem_CornerT.RightTop;
            if (stepItemCorner == Ins_StepItem_CornerT.None)
            {
                rowWidthLimit = StepWidth;
            }
            else
            {
                // Anchored lists may use the room between the widget and the far step edge.
                // Right-anchored lists measure from the step's left edge to the widget's right
                // edge, others from the widget's left edge to the step's right edge, minus the
                // padding on that side.
                rowWidthLimit = ((!isRightAnchored) ? ((float)Mathf.CeilToInt(StepWidth - m_Widget.transform.localPosition.x) - paddingRight) : ((float)Mathf.CeilToInt(m_Widget.transform.localPosition.x + (float)m_Widget.localSize.x) - paddingLeft));
                // A stored width of zero means no width was set. Otherwise it is a fraction of
                // StepWidth and caps the limit, e.g. 0.4 of 500 gives 200.
                if (!Vertex.FastApproximately(cachedStepItemData.PartListRect.width, 0f, 0.001f))
                {
                    rowWidthLimit = (int)Mathf.Min(Mathf.RoundToInt(cachedStepItemData.PartListRect.width * StepWidth), rowWidthLimit);
                }
            }
            Rect referenceRect = default(Rect);
            bool isFirstRow = true;
            Texture texture = default(Texture);
            float partsListPartScale = Ins_PageDesign_StepItem_PartItem.PartItemScaleBase * cachedStepItemData.PartsListPartScale;
            float minRowWidth = StepWidth;
            float lowestY = 0f;
            Vector2 fontOffset = Ins_StyleHelper.LengthUnit.ConvertUnits(StepItemMeta.CachedStepItemData.PartsListFontOffsetInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels);
            fontOffset = fontOffset * (float)ComponentScale;
            // A negative serialized step index skips the layout, so shownCount stays 0 and the
            // list is hidden.
            if (cachedStepItemData.SerializedStepIndex >= 0)
            {
                for (int i = 0; i < parts.Count; i++)
                {
                    LDrawPart part = parts[i];
                    if (part.Model == null || part.Model.IsUserLevelSubModel)
                    {
                        continue;
                    }
                    Vector2 textureSize;
                    texture = TextureSizeManager.CreateTexture(part, partsListPartScale, ComponentScale, out textureSize);
                    // Each cell is the texture plus 4*ComponentScale on every side.
                    width = textureSize.x + (float)(8 * ComponentScale);
                    height = textureSize.y + (float)(8 * ComponentScale);
                    // The width is at least one font size per digit of the count plus one for the
                    // x: a count of 12 gives floor(log10 12)=1, so 3*fontSizePx.
                    width = Mathf.Max(width, fontSizePx * (float)(2 + Mathf.FloorToInt(Mathf.Log10(StepItemMeta.GetPartCount(part)))));
                    // minRowWidth is the narrowest cell plus padding, and the row width limit never
                    // goes below it, so one cell always fits in a row.
                    minRowWidth = Mathf.Min(minRowWidth, width + paddingLeft + paddingRight);
                    if (rowWidthLimit < minRowWidth)
                    {
                        rowWidthLimit = minRowWidth;
                    }
                    // The first cell's top sits paddingTop below zero.
                    if (i == 0)
                    {
                        cursorX = paddingLeft;
                        cursorY = -height - paddingTop;
                    }
                    // Wrapping drops by the current cell's height, not by the tallest cell in the
                    // row, so the overlap loop below resolves any clash with taller cells above.
                    if (cursorX + width > rowWidthLimit)
                    {
                        cursorX = paddingLeft;
                        cursorY -= height + spacingY;
                        isFirstRow = false;
                    }
                    // Tracks the rightmost cell edge plus the right padding, for the final width.
                    contentWidth = Mathf.Max(contentWidth, cursorX + width + paddingRight);
                    Rect cellRect = new Rect(cursorX, cursorY, width, height);
                    // Moves the cell down 2*ComponentScale per pass until it overlaps no placed
                    // cell. The step is also taken on the pass that finds no overlap, so every
                    // cell ends at least 2*ComponentScale lower.
                    while (true)
                    {
                        bool overlaps = false;
                        foreach (Rect placedRect in cellRects)
                        {
                            if (cellRect.Overlaps(placedRect))
                            {
                                overlaps = true;
                                break;
                            }
                        }
                        cellRect.y -= 2 * ComponentScale;
                        if (!overlaps)
                        {
                            break;
                        }
                    }
                    // The stored rect is lowered by the label height (font size plus vertical font
                    // offset), and later cells are tested against these lowered rects.
                    cellRect.y -= fontSizePx + fontOffset.y;
                    cursorX += width + spacingX;
                    cellRects.Add(cellRect);
                    cellTextures.Add(texture);
                    // The reference is the first cell, replaced by any taller cell in the first
                    // row.
                    if (i == 0 || (isFirstRow && referenceRect.height < cellRect.height))
                    {
                        referenceRect.Set(cellRect.x, cellRect.y, cellRect.width, cellRect.height);
                    }
                }
                // Shifts all cells so the reference cell's top lands at -paddingTop: ref y=-70,
                // height 40 and paddingTop 5 give shiftY=-25, which moves its top from -30 to -5.
                int shiftY = (int)(referenceRect.y + referenceRect.height + paddingTop);
                for (int j = 0; j < cellRects.Count; j++)
                {
                    cellRects[j] = new Rect(cellRects[j].x, cellRects[j].y - shiftY, cellRects[j].width, cellRects[j].height);
                    // lowestY keeps the lowest cell bottom, starting from 0, for the panel height.
                    if (cellRects[j].yMin < lowestY)
                    {
                        lowestY = cellRects[j].yMin;
                    }
                }
                // parts and cellRects share indexes because the filtered list skips no part in the
                // loop above.
                for (int k = 0; k < cellRects.Count; k++)
                {
                    LDrawPart part = parts[k];
                    if (!(part.Model == null) && !part.Model.IsUserLevelSubModel)
                    {
                        Rect cellRect = cellRects[k];
                        Transform child = null;
                        // Children are matched by index, so cell k reuses child k when it exists.
                        if (k < m_Container.childCount)
                        {
                            child = m_Container.GetChild(k);
                        }
                        Ins_PageDesign_StepItem_PartItem partItem;
                        if (child == null)
                        {
                            GameObject cellObject = UnityEngine.Object.Instantiate(PartItemPrefab);
                            cellObject.SetActive(true);
                            cellObject.transform.SetParent(m_Container);
                            cellObject.transform.localScale = Vector3.one;
                            partItem = cellObject.GetComponent<Ins_PageDesign_StepItem_PartItem>();
                            // IsForRendering is copied only at creation; reused children keep
                            // their value.
                            partItem.IsForRendering = IsForRendering;
                        }
                        else
                        {
                            partItem = child.GetComponent<Ins_PageDesign_StepItem_PartItem>();
                        }
                        // The texture size is held to at least 8*ComponentScale on each side.
                        partItem.TextureWidth = Mathf.Max(cellTextures[k].width, 8 * ComponentScale);
                        partItem.TextureHeight = Mathf.Max(cellTextures[k].height, 8 * ComponentScale);
                        partItem.m_texture.mainTexture = cellTextures[k];
                        UIWidget widget = partItem.GetComponent<UIWidget>();
                        widget.SetRect(cellRect.x, cellRect.y, cellRect.width, cellRect.height);
                        // SetComponentScale lays out only when the scale changes, so UpdateLayout
                        // is called again once the texture size and rect are set.
                        partItem.SetComponentScale(ComponentScale);
                        partItem.SetFontStyle(cachedStepItemData.PartsListFontFamily, cachedStepItemData.PartsListFontStyle, cachedStepItemData.PartsListFontSize, cachedStepItemData.PartsListFontColor);
                        partItem.UpdateLayout();
                        partItem.Count = StepItemMeta.GetPartCount(part);
                        partItem.Part = part;
                        partItem.StepItemData = StepItemMeta.CachedStepItemData;
                        // Forcing the dirty flag rewrites the count text even when the count
                        // equals the item's previous one.
                        partItem.IsNeedUpdateAll = true;
                        partItem.UpdateAll();
                        shownCount++;
                    }
                }
            }
            if (shownCount == 0)
            {
                m_Widget.gameObject.SetActive(false);
                IsHidedByEmptyPartsList = true;
            }
            else
            {
                IsHidedByEmptyPartsList = false;
                m_Widget.gameObject.SetActive(true);
                int oldWidth = m_Widget.width;
                // The height covers the lowest cell, 4*ComponentScale, the bottom padding and the
                // label under the lowest cell.
                m_Widget.height = Mathf.CeilToInt((int)(-lowestY) + 4 * ComponentScale + paddingBottom + (fontSizePx + fontOffset.y));
                // The width never drops below minRowWidth.
                m_Widget.width = (int)Mathf.Ceil(Mathf.Max(contentWidth, minRowWidth));
                if (isRightAnchored)
                {
                    // Keeps the right edge fixed for right-anchored lists: growing from 100 to 130
                    // moves the widget 30 to the left.
                    m_Widget.transform.localPosition += new Vector3(-(m_Widget.width - oldWidth), 0f, 0f);
                }
                // Destroys extra children from the last one down, so each destroy leaves the
                // remaining indexes in place.
                for (int l = m_Container.childCount - 1; l >= shownCount; l--)
                {
                    UnityEngine.Object.DestroyImmediate(m_Container.GetChild(l).gameObject);
                }
            }
        }
        // The background and label fonts refresh on every call, including when the list is hidden.
        UpdateStyle();
    }

    private void OnHover(bool isOver)
    {
        // Records the hover state and refreshes the overlay.
        IsHover = isOver;
        UpdateSelectionState();
    }

    private void OnClick()
    {
        // Selects this step's parts list in the current page view, if one exists.
        if (Ins_PageDesign_PageView.Current != null)
        {
            Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
        }
    }

    private void HandleUpdateLayout(bool useUndo = true)
    {
        // Sends the previous rect and the widget's rect in step-relative units. x, bottom y (top
        // position minus height) and width are divided by StepWidth, and height by StepHeight;
        // StepWidth 500 with x 100 and width 200 gives x 0.2 and width 0.4. useUndo is false for
        // the intermediate drag updates.
        BelleMexWrapper.Instance.Ins_PageDesign_ChangePartsListRect(StepItemMeta.ContentsItemData as Ins_StepItemData, m_oldRect, new Rect(m_Widget.transform.localPosition.x / StepWidth, (m_Widget.transform.localPosition.y - (float)m_Widget.height) / StepWidth, (float)m_Widget.width / StepWidth, (float)m_Widget.height / StepHeight), useUndo);
    }

    private void Start()
    {
        // Every handler first reselects the parts list, so dragging also selects it.
        m_ResizeBar_Right.onDragEnd += delegate
        {
            if (Ins_PageDesign_PageView.Current != null)
            {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
            }
            HandleUpdateLayout();
        };
        m_ResizeBar_Right.onDragStart += delegate
        {
            if (Ins_PageDesign_PageView.Current != null)
            {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
            }
            // Captured before any HandleUpdateLayout of this drag runs.
            m_oldRect = StepItemMeta.CachedStepItemData.PartListRect;
        };
        // Live updates during the drag skip undo; the drag end records one undoable change from
        // m_oldRect.
        m_ResizeBar_Right.onDrag += delegate
        {
            if (Ins_PageDesign_PageView.Current != null)
            {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
            }
            HandleUpdateLayout(false);
        };
        m_EventListener.onDragEnd += delegate
        {
            if (Ins_PageDesign_PageView.Current != null)
            {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
            }
        };
        m_EventListener.onDragStart += delegate
        {
            if (Ins_PageDesign_PageView.Current != null)
            {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
            }
        };
        // The DepthController applies the menu item's text as a command and changes
        // PartsListDepth. The reported range reaches one beyond both depths, e.g. 3 raised to 5
        // reports 2 and 6, and 5 lowered to 3 reports 6 and 2.
        m_PopUpListRoot_ContextMenu.onSelectMenuItem += delegate(SBMenuItem item)
        {
            int oldDepth = StepItemMeta.CachedStepItemData.PartsListDepth;
            GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
            int newDepth = StepItemMeta.CachedStepItemData.PartsListDepth;
            if (newDepth > oldDepth)
            {
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.PartsList, oldDepth - 1, newDepth + 1);
            }
            else
            {
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.PartsList, oldDepth + 1, newDepth - 1);
            }
        };
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
        // The depth controller starts from the stored depth, and the initial selection state is
        // applied at once.
        GetComponent<DepthController>().m_depth = StepItemMeta.CachedStepItemData.PartsListDepth;
        HandleSelectingComponentChanged();
    }

    private void OnDestroy()
    {
        // Removes the static subscription so the event no longer reaches a destroyed list.
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
    }

    private void UpdatePartsListBackground()
    {
        if (!(StepItemMeta == null))
        {
            Ins_StepItemData stepItemData = StepItemMeta.ContentsItemData as Ins_StepItemData;
            // An unused background or border becomes a clear color and a zero border thickness;
            // the thickness and radius scale with ComponentScale.
            m_RoundedRect_Background.UpdateTexture(m_Widget.width, m_Widget.height, stepItemData.IsPartsListUseBackground ? stepItemData.PartsListBgColor : Color.clear, stepItemData.IsPartsListUseBorder ? (stepItemData.PartsListBorderThickness * ComponentScale) : 0, stepItemData.IsPartsListUseBorder ? stepItemData.PartsListBorderColor : Color.clear, stepItemData.PartsListBorderRadius * ComponentScale);
            // With neither background nor border, the background object is hidden.
            if (!stepItemData.IsPartsListUseBackground && !stepItemData.IsPartsListUseBorder)
            {
                m_RoundedRect_Background.gameObject.SetActive(false);
            }
            else
            {
                m_RoundedRect_Background.gameObject.SetActive(true);
            }
        }
    }

    private void UpdatePartCountFont()
    {
        if (!(StepItemMeta == null))
        {
            Ins_StepItemData stepItemData = StepItemMeta.ContentsItemData as Ins_StepItemData;
            int childCount = m_Container.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Ins_PageDesign_StepItem_PartItem partItem = m_Container.GetChild(i).GetComponent<Ins_PageDesign_StepItem_PartItem>();
                // Children without a part item component are skipped.
                if (!(partItem == null))
                {
                    partItem.SetFontStyle(stepItemData.PartsListFontFamily, stepItemData.PartsListFontStyle, stepItemData.PartsListFontSize, stepItemData.PartsListFontColor);
                    partItem.UpdateFontStyle();
                }
            }
        }
    }

    public void UpdateStyle()
    {
        // Background first, then the label fonts of every child.
        UpdatePartsListBackground();
        UpdatePartCountFont();
    }

    private void UpdateSelectionState()
    {
        // Rendering mode never shows the selection visuals.
        if (!IsForRendering)
        {
            if (IsSelected || IsHover)
            {
                m_GameObject_OverlayPanel.SetActive(true);
                // The resize bar shows only when the list is selected, not on hover; the other
                // branch leaves its state as it is.
                m_GameObject_ResizeBar.SetActive(IsSelected);
            }
            else
            {
                m_GameObject_OverlayPanel.SetActive(false);
            }
        }
    }

    private void HandleSelectingComponentChanged()
    {
        if (!IsForRendering)
        {
            // Selected only when the page view's selected step is this one and the selected
            // component type is the parts list.
            IsSelected = (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == StepItemMeta && Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.PartList);
            if (IsSelected)
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>())
            {
                // Releases the shared depth-controller slot only if this list holds it, so another
                // component's claim is not cleared.
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
            }
            UpdateSelectionState();
        }
    }
}
