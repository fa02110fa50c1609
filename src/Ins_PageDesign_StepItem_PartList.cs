using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out and styles the parts list panel of one step, and handles its selection, resize and
/// depth commands.
/// </summary>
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

    private bool m_isForRendering;

    private int m_componentScale = 1;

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
    /// Hidden unless at least one part has a Model that is not a user-level submodel; with no meta
    /// the flag is left unchanged.
    /// </summary>
    public void CheckIsHidedByEmtpy()
    {
        if (StepItemMeta != null)
        {
            List<LDrawPart> partList = StepItemMeta.PartList;
            IsHidedByEmptyPartsList = true;
            foreach (LDrawPart item in partList)
            {
                if (!(item.Model == null) && !item.Model.IsUserLevelSubModel)
                {
                    IsHidedByEmptyPartsList = false;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the panel: filters and sorts the parts, flows them into rows, reuses or creates
    /// child cells, then sizes the widget.
    /// </summary>
    public void UpdateAll()
    {
        Ins_StepItemData cachedStepItemData = StepItemMeta.CachedStepItemData;
        m_Widget.gameObject.SetActive(cachedStepItemData.IsShow_PartList);
        if (cachedStepItemData.IsShow_PartList)
        {
            List<LDrawPart> list = new List<LDrawPart>(StepItemMeta.PartList);
            // Works on a copy so that the filtering and sorting leave StepItemMeta.PartList as it
            // is.
            list.RemoveAll((LDrawPart part) => part.Model == null || part.Model.IsUserLevelSubModel);
            int num = 0;
            // Weighted size first, with height (y) counted most, then colour code, then name, so
            // equal parts sort the same way each time.
            list.Sort(delegate(LDrawPart a, LDrawPart b)
            {
                Vector3 vector = a.getRightBottomFarCorner() - a.getLeftTopNearCorner();
                float num4 = vector.x * 0.3f + vector.z * 0.35f + vector.y * 0.6f;
                Vector3 vector2 = b.getRightBottomFarCorner() - b.getLeftTopNearCorner();
                float num5 = vector2.x * 0.3f + vector2.z * 0.35f + vector2.y * 0.6f;
                if (num4 > num5)
                {
                    return 1;
                }
                if (num4 < num5)
                {
                    return -1;
                }
                int num6 = a.ColorCode - b.ColorCode;
                if (num6 != 0)
                {
                    return num6;
                }
                return a.PartName.CompareTo(b.PartName);
            });
            List<Rect> list2 = new List<Rect>();
            List<Texture> list3 = new List<Texture>();
            float num2 = 0f;
            float num3 = 0f;
            float height = 0f;
            float width = 0f;
            float num4 = 0f;
            float num5 = Ins_FontManager.ConvertFontSizePointsToPixels(cachedStepItemData.PartsListFontSize) * ComponentScale;
            // Padding is a Vector4 used as x = left, y = right, z = bottom and w = top by the code
            // below.
            Vector4 vector = (Ins_StyleHelper.LengthUnit.ConvertUnits(cachedStepItemData.PartsListPaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3)) * (float)ComponentScale;
            float x = vector.x;
            float y = vector.y;
            float z = vector.z;
            float w = vector.w;
            Vector2 vector2 = (Ins_StyleHelper.LengthUnit.ConvertUnits(cachedStepItemData.PartsListSpacingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3)) * (float)ComponentScale;
            float x2 = vector2.x;
            float y2 = vector2.y;
            float num6 = 0f;
            Ins_StepItem_CornerT stepItemCorner = ParentStepItem.GetStepItemCorner(m_Widget);
            // When anchored on the right, the panel grows leftward, so the free width is measured
            // from its right edge.
            bool flag = stepItemCorner == Ins_StepItem_CornerT.RightBottom || stepItemCorner == Ins_StepItem_CornerT.RightTop;
            if (stepItemCorner == Ins_StepItem_CornerT.None)
            {
                num6 = StepWidth;
            }
            else
            {
                // Free width is the room left between the panel and the far edge of the step,
                // minus padding.
                num6 = ((!flag) ? ((float)Mathf.CeilToInt(StepWidth - m_Widget.transform.localPosition.x) - y) : ((float)Mathf.CeilToInt(m_Widget.transform.localPosition.x + (float)m_Widget.localSize.x) - x));
                // A stored relative width of nearly zero means the user never resized, so only the
                // free room applies.
                if (!Vertex.FastApproximately(cachedStepItemData.PartListRect.width, 0f, 0.001f))
                {
                    num6 = (int)Mathf.Min(Mathf.RoundToInt(cachedStepItemData.PartListRect.width * StepWidth), num6);
                }
            }
            Rect rect = default(Rect);
            bool flag2 = true;
            Texture item = default(Texture);
            float partsListPartScale = Ins_PageDesign_StepItem_PartItem.PartItemScaleBase * cachedStepItemData.PartsListPartScale;
            float b = StepWidth;
            float num7 = 0f;
            Vector2 nonEmptyAvgInMili = Ins_StyleHelper.LengthUnit.ConvertUnits(StepItemMeta.CachedStepItemData.PartsListFontOffsetInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels);
            nonEmptyAvgInMili = nonEmptyAvgInMili * (float)ComponentScale;
            // A negative step index lays out no parts, which leaves the count at zero and hides
            // the panel.
            if (cachedStepItemData.SerializedStepIndex >= 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    LDrawPart lDrawPart = list[i];
                    if (lDrawPart.Model == null || lDrawPart.Model.IsUserLevelSubModel)
                    {
                        continue;
                    }
                    Vector2 textureSize;
                    item = TextureSizeManager.CreateTexture(lDrawPart, partsListPartScale, ComponentScale, out textureSize);
                    width = textureSize.x + (float)(8 * ComponentScale);
                    height = textureSize.y + (float)(8 * ComponentScale);
                    // The cell must be wide enough for the count label: (2 + digits) characters
                    // wide, e.g. a count of 12 gives 4 font-size widths.
                    width = Mathf.Max(width, num5 * (float)(2 + Mathf.FloorToInt(Mathf.Log10(StepItemMeta.GetPartCount(lDrawPart)))));
                    // b is the narrowest cell plus padding, and the row width limit never goes
                    // below it, so one cell always fits in a row.
                    b = Mathf.Min(b, width + x + y);
                    if (num6 < b)
                    {
                        num6 = b;
                    }
                    if (i == 0)
                    {
                        num2 = x;
                        num3 = 0f - height - w;
                    }
                    // Wraps to a new row when this cell would run past the row width limit.
                    if (num2 + width > num6)
                    {
                        num2 = x;
                        num3 -= height + y2;
                        flag2 = false;
                    }
                    num4 = Mathf.Max(num4, num2 + width + y);
                    Rect rect2 = new Rect(num2, num3, width, height);
                    // Moves the cell down 2 px per scale step until it overlaps no cell already
                    // placed; it always moves at least one step, even with no overlap.
                    while (true)
                    {
                        bool flag3 = false;
                        foreach (Rect item2 in list2)
                        {
                            if (rect2.Overlaps(item2))
                            {
                                flag3 = true;
                                break;
                            }
                        }
                        rect2.y -= 2 * ComponentScale;
                        if (!flag3)
                        {
                            break;
                        }
                    }
                    // Leaves room below the image for the count label and its offset.
                    rect2.y -= num5 + nonEmptyAvgInMili.y;
                    num2 += width + x2;
                    list2.Add(rect2);
                    list3.Add(item);
                    // Records the first cell, or a taller one while still on the first row; its
                    // top is used below to align the rows.
                    if (i == 0 || (flag2 && rect.height < rect2.height))
                    {
                        rect.Set(rect2.x, rect2.y, rect2.width, rect2.height);
                    }
                }
                // Shifts every cell so the top of that reference cell sits the top padding below
                // the panel top, and tracks the lowest edge.
                int num8 = (int)(rect.y + rect.height + w);
                for (int j = 0; j < list2.Count; j++)
                {
                    list2[j] = new Rect(list2[j].x, list2[j].y - num8, list2[j].width, list2[j].height);
                    if (list2[j].yMin < num7)
                    {
                        num7 = list2[j].yMin;
                    }
                }
                // list and list2 share indexes because the filtered list skips no part in the loop
                // above.
                for (int k = 0; k < list2.Count; k++)
                {
                    LDrawPart lDrawPart2 = list[k];
                    if (!(lDrawPart2.Model == null) && !lDrawPart2.Model.IsUserLevelSubModel)
                    {
                        Rect rect3 = list2[k];
                        Transform transform = null;
                        // Existing children are reused by index and new cells are made only as
                        // needed; extra ones are destroyed after layout.
                        if (k < m_Container.childCount)
                        {
                            transform = m_Container.GetChild(k);
                        }
                        Ins_PageDesign_StepItem_PartItem ins_PageDesign_StepItem_PartItem;
                        if (transform == null)
                        {
                            GameObject gameObject = UnityEngine.Object.Instantiate(PartItemPrefab);
                            gameObject.SetActive(true);
                            gameObject.transform.SetParent(m_Container);
                            gameObject.transform.localScale = Vector3.one;
                            ins_PageDesign_StepItem_PartItem = gameObject.GetComponent<Ins_PageDesign_StepItem_PartItem>();
                            ins_PageDesign_StepItem_PartItem.IsForRendering = IsForRendering;
                        }
                        else
                        {
                            ins_PageDesign_StepItem_PartItem = transform.GetComponent<Ins_PageDesign_StepItem_PartItem>();
                        }
                        ins_PageDesign_StepItem_PartItem.TextureWidth = Mathf.Max(list3[k].width, 8 * ComponentScale);
                        ins_PageDesign_StepItem_PartItem.TextureHeight = Mathf.Max(list3[k].height, 8 * ComponentScale);
                        ins_PageDesign_StepItem_PartItem.m_texture.mainTexture = list3[k];
                        UIWidget component = ins_PageDesign_StepItem_PartItem.GetComponent<UIWidget>();
                        component.SetRect(rect3.x, rect3.y, rect3.width, rect3.height);
                        // SetComponentScale lays out only when the scale changes, so UpdateLayout
                        // is called again after the size change.
                        ins_PageDesign_StepItem_PartItem.SetComponentScale(ComponentScale);
                        ins_PageDesign_StepItem_PartItem.SetFontStyle(cachedStepItemData.PartsListFontFamily, cachedStepItemData.PartsListFontStyle, cachedStepItemData.PartsListFontSize, cachedStepItemData.PartsListFontColor);
                        ins_PageDesign_StepItem_PartItem.UpdateLayout();
                        ins_PageDesign_StepItem_PartItem.Count = StepItemMeta.GetPartCount(lDrawPart2);
                        ins_PageDesign_StepItem_PartItem.Part = lDrawPart2;
                        ins_PageDesign_StepItem_PartItem.StepItemData = StepItemMeta.CachedStepItemData;
                        // Forces the count text to be rewritten even when the count itself is the
                        // same as before.
                        ins_PageDesign_StepItem_PartItem.IsNeedUpdateAll = true;
                        ins_PageDesign_StepItem_PartItem.UpdateAll();
                        num++;
                    }
                }
            }
            if (num == 0)
            {
                m_Widget.gameObject.SetActive(false);
                IsHidedByEmptyPartsList = true;
            }
            else
            {
                IsHidedByEmptyPartsList = false;
                m_Widget.gameObject.SetActive(true);
                int width2 = m_Widget.width;
                // Height covers the lowest cell, its label and offset, 4 px per scale step and the
                // bottom padding.
                m_Widget.height = Mathf.CeilToInt((int)(0f - num7) + 4 * ComponentScale + z + (num5 + nonEmptyAvgInMili.y));
                m_Widget.width = (int)Mathf.Ceil(Mathf.Max(num4, b));
                if (flag)
                {
                    // For a right anchored panel the change in width is taken off x so the right
                    // edge stays put.
                    m_Widget.transform.localPosition += new Vector3(-(m_Widget.width - width2), 0f, 0f);
                }
                // Destroys extra children from the last one down, so each destroy leaves the
                // remaining indexes in place.
                for (int l = m_Container.childCount - 1; l >= num; l--)
                {
                    UnityEngine.Object.DestroyImmediate(m_Container.GetChild(l).gameObject);
                }
            }
        }
        UpdateStyle();
    }

    private void OnHover(bool isOver)
    {
        IsHover = isOver;
        UpdateSelectionState();
    }

    private void OnClick()
    {
        if (Ins_PageDesign_PageView.Current != null)
        {
            Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
        }
    }

    private void HandleUpdateLayout(bool useUndo = true)
    {
        // Stores the rect relative to the step size, with y at the bottom edge; this is the end
        // point of an undo step.
        BelleMexWrapper.Instance.Ins_PageDesign_ChangePartsListRect(StepItemMeta.ContentsItemData as Ins_StepItemData, m_oldRect, new Rect(m_Widget.transform.localPosition.x / StepWidth, (m_Widget.transform.localPosition.y - (float)m_Widget.height) / StepWidth, (float)m_Widget.width / StepWidth, (float)m_Widget.height / StepHeight), useUndo);
    }

    private void Start()
    {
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
            // Keeps the rect from before the drag so that the undoable change on drag end has the
            // right start value.
            m_oldRect = StepItemMeta.CachedStepItemData.PartListRect;
        };
        m_ResizeBar_Right.onDrag += delegate
        {
            if (Ins_PageDesign_PageView.Current != null)
            {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
            }
            // Live updates while dragging are made without undo; only onDragEnd records one.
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
        // Compares the depth before and after the command to pick which way to shift the range of
        // depths given to the wrapper.
        m_PopUpListRoot_ContextMenu.onSelectMenuItem += delegate(SBMenuItem item)
        {
            int partsListDepth = StepItemMeta.CachedStepItemData.PartsListDepth;
            GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
            int partsListDepth2 = StepItemMeta.CachedStepItemData.PartsListDepth;
            if (partsListDepth2 > partsListDepth)
            {
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.PartsList, partsListDepth - 1, partsListDepth2 + 1);
            }
            else
            {
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.PartsList, partsListDepth + 1, partsListDepth2 - 1);
            }
        };
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
        GetComponent<DepthController>().m_depth = StepItemMeta.CachedStepItemData.PartsListDepth;
        // Sets up the first selection state, since no change event has arrived yet.
        HandleSelectingComponentChanged();
    }

    private void OnDestroy()
    {
        // Removes the static event handler so that a destroyed panel is not called.
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
    }

    private void UpdatePartsListBackground()
    {
        if (!(StepItemMeta == null))
        {
            Ins_StepItemData ins_StepItemData = StepItemMeta.ContentsItemData as Ins_StepItemData;
            // Turning off both background and border hides the rounded rect as well as drawing it
            // clear.
            m_RoundedRect_Background.UpdateTexture(m_Widget.width, m_Widget.height, ins_StepItemData.IsPartsListUseBackground ? ins_StepItemData.PartsListBgColor : Color.clear, ins_StepItemData.IsPartsListUseBorder ? (ins_StepItemData.PartsListBorderThickness * ComponentScale) : 0, ins_StepItemData.IsPartsListUseBorder ? ins_StepItemData.PartsListBorderColor : Color.clear, ins_StepItemData.PartsListBorderRadius * ComponentScale);
            if (!ins_StepItemData.IsPartsListUseBackground && !ins_StepItemData.IsPartsListUseBorder)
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
            Ins_StepItemData ins_StepItemData = StepItemMeta.ContentsItemData as Ins_StepItemData;
            int childCount = m_Container.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Ins_PageDesign_StepItem_PartItem component = m_Container.GetChild(i).GetComponent<Ins_PageDesign_StepItem_PartItem>();
                if (!(component == null))
                {
                    component.SetFontStyle(ins_StepItemData.PartsListFontFamily, ins_StepItemData.PartsListFontStyle, ins_StepItemData.PartsListFontSize, ins_StepItemData.PartsListFontColor);
                    component.UpdateFontStyle();
                }
            }
        }
    }

    public void UpdateStyle()
    {
        UpdatePartsListBackground();
        UpdatePartCountFont();
    }

    /// <summary>
    /// Rendering copies never show overlay or resize handles; the resize bar shows only when the
    /// panel is selected.
    /// </summary>
    private void UpdateSelectionState()
    {
        if (!IsForRendering)
        {
            if (IsSelected || IsHover)
            {
                m_GameObject_OverlayPanel.SetActive(true);
                m_GameObject_ResizeBar.SetActive(IsSelected);
            }
            else
            {
                m_GameObject_OverlayPanel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Takes the depth controller while selected and gives it back only if this panel still holds
    /// it.
    /// </summary>
    private void HandleSelectingComponentChanged()
    {
        if (!IsForRendering)
        {
            IsSelected = (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == StepItemMeta && Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.PartList);
            if (IsSelected)
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>())
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
            }
            UpdateSelectionState();
        }
    }
}
