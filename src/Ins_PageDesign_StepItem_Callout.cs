/*
 * Draws one callout box in a page-design view with NGUI: a grid of step items, optional arrows,
 * dividers between lines, a multiplier label and a rounded background, all built from an
 * Ins_PageDesign_CallOutItemMeta. Meta change events, selection changes and hover only set dirty
 * flags. Update then runs at most one of full rebuild, style pass or selection pass per frame,
 * plus a separate depth sync. UpdateAll recreates the child items and then calls UpdateStyle,
 * which lays out the grid through UpdateGrid, sizes the main widget and places it inside the
 * parent slot. Drags on the body, the multiplier label and the resize bars send the new rect,
 * label position or per-line count through BelleMexWrapper.
 */
using UnityEngine;

public class Ins_PageDesign_StepItem_Callout : MonoBehaviour
{
    //For pre-loading of prefab
    public GameObject CalloutStepItemPrefab;
    /// <summary>
    /// CalloutStepItemPrefab above is cloned once per step entry, and this prefab once per arrow
    /// entry, in UpdateAll. Step clones must carry Ins_PageDesign_CalloutStepItem and UIWidget,
    /// because layout and selection code read both without null checks.
    /// </summary>
    public GameObject CalloutArrowItemPrefab;

    /// <summary>
    /// Outer widget of the callout. UpdateGrid sets its width and height, CalculateSlotRect turns
    /// its size into fractions of the slot, and its onChange event sets m_isChangedWidgetSize.
    /// </summary>
    public UIWidget m_MainWidget;

    /// <summary>
    /// Holds one child per step. Every child must have an Ins_PageDesign_CalloutStepItem component,
    /// and UpdateGrid insets this widget's anchors by the padding.
    /// </summary>
    public UIWidget m_Container;

    /// <summary>
    /// Arrow children are destroyed and recreated on every UpdateAll. UpdateStyle null-checks their
    /// component.
    /// </summary>
    public UIWidget m_ArrowParent;

    /// <summary>
    /// Redrawn at the main widget's size on each style pass, and hidden when neither background nor
    /// border is enabled.
    /// </summary>
    public SBRoundedRect m_RoundedRect;

    /// <summary>
    /// Shows "&lt;value&gt;x". When a drag on it ends, its position is stored divided by
    /// ComponentScale.
    /// </summary>
    public UILabel m_Multiplier;

    /// <summary>
    /// The OriginalText of the chosen menu item is passed on to
    /// DepthController.HandleDepthControlCmd.
    /// </summary>
    public SBPopupListRoot m_PopUpListRoot_ContextMenu;

    /// <summary>
    /// Active while the callout is selected or hovered.
    /// </summary>
    public GameObject m_GameObject_OverlayPanel;
    /// <summary>
    /// Each child needs a UIEventListener and a UIDragResize. The UIDragResize pivot decides which
    /// axis the bar resizes.
    /// </summary>
    public GameObject m_GameObject_ResizeBars;
    /// <summary>
    /// Emptied and refilled with divider sprites on each style pass that draws dividers.
    /// </summary>
    public GameObject m_GameObject_DividerContainer;


    /// <summary>
    /// Loaded from Resources the first time a divider of that direction is needed, then shared by
    /// every instance of this class.
    /// </summary>
    private static GameObject s_DividerPrefab_Vert = null;
    private static GameObject s_DividerPrefab_Hori = null;



    /// <summary>
    /// Set when the main widget's onChange event fires; UpdateStyle clears it whenever it places
    /// the multiplier label.
    /// </summary>
    private bool m_isChangedWidgetSize = false;

    /// <summary>
    /// When true, HandleSelectingComponentChanged skips the page view's depth-controller and
    /// collider bookkeeping, and UpdateAll copies the value to every child item.
    /// </summary>
    private bool m_isForRendering = false;

    private Vector2 m_widgetSize = Vector2.zero;
    /// <summary>
    /// CalloutGridMaxPerLine as it was when a resize-bar drag started, restored in
    /// OnDragEndResizeBar; it is -1 before the first drag.
    /// </summary>
    private int m_prevMaxPerLineValue = -1;


    /// <summary>
    /// IsSelected and IsHover decide what UpdateSelectionState shows. The IsNeedUpdate flags are
    /// consumed by Update.
    /// </summary>
    private bool IsSelected { get; set; }
    private bool IsHover { get; set; }
    private bool IsNeedUpdateDepth { get; set; }
    private bool IsNeedUpdateSelectionState { get; set; }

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

    /// <summary>
    /// Must be set before Start or UpdateAll runs, because StepItemMeta, ComponentScale and every
    /// slot lookup go through it.
    /// </summary>
    public Ins_PageDesign_StepItem ParentStepItem { get; set; }

    public Ins_PageDesign_StepItemMeta StepItemMeta
    {
        get
        {
            return ParentStepItem.StepItemMeta;
        }
    }

    /// <summary>
    /// Assigning this field directly skips the event subscription done by the CallOutItemMeta
    /// setter.
    /// </summary>
    public Ins_PageDesign_CallOutItemMeta m_meta;
    public Ins_PageDesign_CallOutItemMeta CallOutItemMeta
    {
        get
        {
            return m_meta;
        }
        set
        {
            // Assigning the same reference again is a no-op, so handlers are never subscribed
            // twice. Assigning null unsubscribes from the old meta and subscribes to nothing.
            if (m_meta == value)
            {
                return;
            }

            RemoveEventHander();

            m_meta = value;

            AddEventHandler();
        }
    }
    /// <summary>
    /// Integer factor applied to every pixel size taken from the data; positions are divided by it
    /// again before they are stored.
    /// </summary>
    public int ComponentScale
    {
        get
        {
            return ParentStepItem.ComponentScale;
        }
    }
    /// <summary>
    /// Highest-priority flag in Update; a full rebuild also runs the style and selection passes.
    /// </summary>
    private bool IsNeedUpdateAll { get; set; }
    public bool IsNeedUpdateStyle { get; set; }


    /// <summary>
    /// Cell size in pixels, computed in UpdateGrid. OnDragResizeBar uses it for its thresholds and
    /// shifts, so it stays zero until the first grid pass.
    /// </summary>
    Vector2 m_StepSize = Vector2.zero;

    /// <summary>
    /// The handlers only raise flags, so several meta events arriving in one frame cause a single
    /// rebuild in Update.
    /// </summary>
    private void AddEventHandler()
    {
        if (m_meta == null)
        {
            return;
        }
        m_meta.onChanged += HandleCallOutDataChanged;
        m_meta.onStyleChanged += HandleCallOutStyleDataChanged;
        m_meta.onDepthChanged += HandleDepthChanged;
    }

    /// <summary>
    /// Must run while m_meta is still the meta that was subscribed; the setter and OnDestroy both
    /// call it before anything changes.
    /// </summary>
    private void RemoveEventHander()
    {
        if (m_meta == null)
        {
            return;
        }

        m_meta.onChanged -= HandleCallOutDataChanged;
        m_meta.onStyleChanged -= HandleCallOutStyleDataChanged;
        m_meta.onDepthChanged -= HandleDepthChanged;
    }

    private void HandleDepthChanged()
    {
        IsNeedUpdateDepth = true;
    }

    private void HandleCallOutDataChanged()
    {
        IsNeedUpdateAll = true;
    }

    private void HandleCallOutStyleDataChanged()
    {
        IsNeedUpdateStyle = true;
    }

    private void HandleWidgetSizeChanged()
    {
        m_isChangedWidgetSize = true;
    }

    // Use this for initialization
    void Start()
    {
        // The static page-view event is removed again in OnDestroy, so a destroyed callout is not
        // called back. CallOutItemMeta must already be set here, because Start reads ItemData.
        m_MainWidget.onChange += HandleWidgetSizeChanged;
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
        //Handle drag events for multiplier
        {
            UIEventListener.VoidDelegate endDrag = delegate (GameObject go)
            {
                // Stores the label position unscaled and resends all the callout's current
                // settings, with only the multiplier position replaced. Example: at scale 2, local
                // position (120, -40) is sent as (60, -20).
                Vector3 draggingLocalPosition = m_Multiplier.transform.localPosition / ComponentScale;
                var itemData = CallOutItemMeta.ItemData;
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                    itemData,
                    itemData.IsUseGlobalStyle,
                    itemData.IsCalloutAsRows,
                    itemData.IsUseBackground,
                    itemData.BgColor,
                    itemData.IsUseBorder,
                    itemData.BorderColor,
                    itemData.BorderThickness,
                    itemData.BorderRadius,
                    itemData.IsShowDivider,
                    itemData.DividerColor,
                    itemData.DividerThickness,
                    itemData.CallOutFontFamily,
                    itemData.CallOutFontStyle,
                    itemData.CallOutFontSize,
                    itemData.CallOutFontColor,
                    itemData.IsShowMultiplier,
                    draggingLocalPosition,
                    itemData.MultiplierFontFamily,
                    itemData.MultiplierFontStyle,
                    itemData.MultiplierFontSize,
                    itemData.MultiplierFontColor,
                    itemData.ArrowStyle,
                    itemData.ArrowThickness,
                    itemData.ArrowColor,
                    itemData.PaddingInMili,
                    itemData.MarginInMili,
                    itemData.PaddingUnit,
                    true
                );
            };
            // The multiplier label needs a UIEventListener component.
            m_Multiplier.GetComponent<UIEventListener>().onDragEnd = endDrag;
        }

        //IMPORTANT : Set for DepthController !!
        GetComponent<DepthController>().m_depth = CallOutItemMeta.ItemData.Depth;

        //Handling Context Menu 
        {
            // Depth commands from the context menu go through this object's DepthController.
            m_PopUpListRoot_ContextMenu.onSelectMenuItem += (SBMenuItem item) =>
            {
                GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
            };
        }

        //Handle resize bars
        {
            // Every bar gets the same three handlers; each handler reads its UIDragResize pivot to
            // know which edge is being dragged.
            for (int i = 0; i < m_GameObject_ResizeBars.transform.childCount; ++i)
            {
                var childGO = m_GameObject_ResizeBars.transform.GetChild(i);
                var drag = childGO.GetComponent<UIEventListener>();
                drag.onDrag = OnDragResizeBar;
                drag.onDragStart = OnDragStartResizeBar;
                drag.onDragEnd = OnDragEndResizeBar;
            }
        }

        m_MainWidget.ResizeCollider();

        // Forces a depth sync on the first Update and computes the initial selection state, since
        // no selection event has arrived yet.
        IsNeedUpdateDepth = true;
        HandleSelectingComponentChanged();
    }

    private void OnDestroy()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
        RemoveEventHander();
    }

    private void HandleSelectingComponentChanged()
    {
        // Selected only when this meta is the selecting one and the selecting component type is
        // CallOut.
        IsSelected = Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta == CallOutItemMeta && Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.CallOut;

        if (!IsForRendering)
        {
            if (IsSelected)
            {
                // Takes the page view's depth-controller slot while selected. On deselect it
                // clears the slot only if it still points at this controller, so another
                // component's claim is not wiped.
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>())
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
            }

            // Only the meta is compared here, not the component type, so step-item colliders are
            // on whenever this callout's meta is the selecting one.
            bool selectd = Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta == CallOutItemMeta;
            for (int i = 0; i < m_Container.transform.childCount; ++i)
            {
                var item = m_Container.transform.GetChild(i).GetComponent<Ins_PageDesign_CalloutStepItem>();
                item.SetEnabledCollider(selectd);
            }
        }

        IsNeedUpdateSelectionState = true;
    }

    private void OnHover(bool isOver)
    {
        IsHover = isOver;
        IsNeedUpdateSelectionState = true;
    }
    /* Mouse Event Callbacks */
    void OnClick()
    {
        // Selecting the callout body passes type None. HandleSelectingComponentChanged therefore
        // gets IsSelected false while step colliders turn on.
        Ins_PageDesign_PageView.Current.SetSelectedComponent(CallOutItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
    }
    void OnDragStart()
    {
        Ins_PageDesign_PageView.Current.SetSelectedComponent(CallOutItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
        // Registers the main widget as the page item's dragging component until OnDragEnd clears
        // it.
        Ins_PageDesign_PageView.Current.m_pageItem.DraggingComponents = m_MainWidget;
    }
    void OnDragEnd()
    {
        // Sends the widget's final rect, as computed by CalculateSlotRect, once the drag ends.
        BelleMexWrapper.Instance.Ins_PageDesign_ChangeCalloutRect(CallOutItemMeta.ItemData, CalculateSlotRect(), true);
        Ins_PageDesign_PageView.Current.m_pageItem.DraggingComponents = null;
    }

    /// <summary>
    /// local origin - left bottom
    /// </summary>
    /// <returns></returns>
    private Rect CalculateSlotRect()
    {
        // The position comes from the slot. Width and height become fractions of the slot size: a
        // 150x100 widget in a 600x400 slot gives 0.25 by 0.25.
        Vector2 startPosition = ParentStepItem.ParentSlot.GetComponentSlotPosition(m_MainWidget);

        return new Rect(
            startPosition.x,
            startPosition.y,
            (float)m_MainWidget.width / ParentStepItem.ParentSlot.SlotWidth,
            (float)m_MainWidget.height / ParentStepItem.ParentSlot.SlotHeight
        );
    }

    public void OnDragResizeBar(GameObject obj, Vector2 delta)
    {
        int childCount = m_Container.transform.childCount;
        int maxPerLine = CallOutItemMeta.ItemData.CalloutGridMaxPerLine;
        // Zero means all steps on one line, so it is replaced by the step count: 5 steps stored as
        // 0 become 5.
        int updatedMaxPerLine = maxPerLine == 0 ? childCount : maxPerLine;

        var bounds = m_MainWidget.CalculateBounds(m_MainWidget.parent.transform);

        Vector3 mouseWorldPoint = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
        Vector3 mouseLocalPoint = m_MainWidget.parent.transform.worldToLocalMatrix.MultiplyPoint3x4(mouseWorldPoint);
        // Pointer position measured from the widget's lower-left bounds corner, in its parent's
        // space.
        Vector3 relativePositionToMainWidget = mouseLocalPoint - bounds.min;

        int tempMaxPerLine = updatedMaxPerLine;
        var dragResize = obj.GetComponent<UIDragResize>();

        Vector2 translatePivot = Vector2.zero;

        // Padding scaled to pixels: x is left, y is right, z is up and w is down as named below.
        Vector4 paddingInPixel = CallOutItemMeta.ItemData.PaddingInPixel * ComponentScale;
        float left = paddingInPixel.x;
        float right = paddingInPixel.y;
        float up = paddingInPixel.z;
        float down = paddingInPixel.w;

        // Rows layout reacts only to the left and right bars; columns layout reacts only to top
        // and bottom. Moving a bar outward adds one step per line only once the pointer passes the
        // widget's edge, and never beyond the step count. Moving it inward removes one step only
        // once the pointer is inside the first cell plus padding, and never below one.
        if (CallOutItemMeta.ItemData.IsCalloutAsRows)
        {
            if (dragResize.pivot == UIWidget.Pivot.Left)
            {
                if (delta.x < 0)
                {
                    //dec
                    if (updatedMaxPerLine >= childCount)
                    {
                        return;
                    }

                    if (relativePositionToMainWidget.x <= 0)
                    {
                        ++tempMaxPerLine;
                    }
                }
                else
                {
                    //inc
                    if (tempMaxPerLine < 2)
                    {
                        return;
                    }

                    if (relativePositionToMainWidget.x >= m_StepSize.x + left)
                    {
                        --tempMaxPerLine;
                    }
                }
                // Half of the size change, signed toward the dragged edge, is later added to the
                // widget position. Example: cell width 80, going from 3 to 4 per line, gives
                // translateCount.x 80 and moves the widget by -40.
                translatePivot = new Vector2(-0.5f, 0.0f);
            }
            else if (dragResize.pivot == UIWidget.Pivot.Right)
            {
                if (delta.x > 0)
                {
                    //dec
                    if (updatedMaxPerLine >= childCount)
                    {
                        return;
                    }

                    if (relativePositionToMainWidget.x >= bounds.size.x)
                    {
                        ++tempMaxPerLine;
                    }
                }
                else
                {
                    //inc
                    if (tempMaxPerLine < 2)
                    {
                        return;
                    }

                    if (relativePositionToMainWidget.x <= bounds.size.x - (m_StepSize.x + right))
                    {
                        --tempMaxPerLine;
                    }
                }
                translatePivot = new Vector2(0.5f, 0.0f);
            }
        }
        else
        {
            if (dragResize.pivot == UIWidget.Pivot.Bottom)
            {
                if (delta.y < 0)
                {
                    //dec
                    if (updatedMaxPerLine >= childCount)
                    {
                        return;
                    }

                    if (relativePositionToMainWidget.y <= 0)
                    {
                        ++tempMaxPerLine;
                    }
                }
                else
                {
                    //inc
                    if (tempMaxPerLine < 2)
                    {
                        return;
                    }

                    if (relativePositionToMainWidget.y >= m_StepSize.y + down)
                    {
                        --tempMaxPerLine;
                    }
                }
                translatePivot = new Vector2(0.0f, -0.5f);
            }
            else if (dragResize.pivot == UIWidget.Pivot.Top)
            {
                if (delta.y > 0)
                {
                    //dec
                    if (updatedMaxPerLine >= childCount)
                    {
                        return;
                    }

                    if (relativePositionToMainWidget.y >= bounds.size.y)
                    {
                        ++tempMaxPerLine;
                    }
                }
                else
                {
                    //inc
                    if (tempMaxPerLine < 2)
                    {
                        return;
                    }

                    if (relativePositionToMainWidget.y <= bounds.size.y - (m_StepSize.y + up))
                    {
                        --tempMaxPerLine;
                    }
                }
                translatePivot = new Vector2(0.0f, 0.5f);
            }
        }

        // A count at or above the step count is stored as 0, the all-on-one-line form: 5 steps at
        // 5 per line is sent as 0.
        int paramCalloutGridMaxPerLine = tempMaxPerLine >= childCount ? 0 : tempMaxPerLine;
        if (maxPerLine != paramCalloutGridMaxPerLine)
        {
            // These are line counts, not per-line counts. Rows example with 5 steps going from 3
            // to 2 per line: lines go from ceil(5/3)=2 to ceil(5/2)=3, so translateCount is
            // (-stepX, +stepY).
            int oldCountPerLine = Mathf.CeilToInt((float)childCount / updatedMaxPerLine);
            int newCountPerLine = Mathf.CeilToInt((float)childCount / tempMaxPerLine);
            Vector2 translateCount;
            if (CallOutItemMeta.ItemData.IsCalloutAsRows)
            {
                translateCount = new Vector2(m_StepSize.x * (tempMaxPerLine - updatedMaxPerLine), m_StepSize.y * (newCountPerLine - oldCountPerLine));
            }
            else
            {
                translateCount = new Vector2(m_StepSize.x * (newCountPerLine - oldCountPerLine), m_StepSize.y * (tempMaxPerLine - updatedMaxPerLine));
            }

            Vector3 translatePosition = new Vector3(
                translateCount.x * translatePivot.x,
                translateCount.y * translatePivot.y, 0.0f
            );

            // The widget is shifted now, so CalculateSlotRect below already reflects the moved
            // position.
            m_MainWidget.transform.localPosition += translatePosition;

            // Sent with false on each change during the drag; OnDragEndResizeBar sends the closing
            // call with true.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeCalloutGridMaxPerLine(CallOutItemMeta.ItemData, paramCalloutGridMaxPerLine, CalculateSlotRect(), false);
        }
    }

    public void OnDragStartResizeBar(GameObject obj)
    {
        m_prevMaxPerLineValue = CallOutItemMeta.ItemData.CalloutGridMaxPerLine;
    }

    public void OnDragEndResizeBar(GameObject obj)
    {
        int endValue = CallOutItemMeta.ItemData.CalloutGridMaxPerLine;
        // Reads the value reached during the drag, puts back the value from drag start, then sends
        // the end value with true. The closing call therefore spans the whole drag.
        CallOutItemMeta.ItemData.CalloutGridMaxPerLine = m_prevMaxPerLineValue;
        BelleMexWrapper.Instance.Ins_PageDesign_ChangeCalloutGridMaxPerLine(CallOutItemMeta.ItemData, endValue, CalculateSlotRect(), true);
    }

    public void UpdateAll()
    {
        // Cleared first so the rebuild runs once per raised flag.
        IsNeedUpdateAll = false;

        float globalScale = CallOutItemMeta.ItemData.ItemScale;
        var stepItemData = CallOutItemMeta.ItemData.GetCalloutStepDataList()[0];

        //Destroy Childs
        for (int i = 0; i < m_Container.transform.childCount; ++i)
        {
            NGUITools.DestroyChildren(m_Container.transform);
        }
        // Unity destroys objects at the end of the frame, so detaching empties the container at
        // once. Later loops this frame then see only the new step items.
        m_Container.transform.DetachChildren();

        //Instantiate Step Items

        int steoNumber = 1;
        // Steps are numbered from 1 in list order.
        foreach (Ins_CalloutStepItemData calloutStepData in CallOutItemMeta.ItemData.GetCalloutStepDataList())
        {
            GameObject stepGO = GameObject.Instantiate(CalloutStepItemPrefab);

            //WorkAround Start
            stepGO.transform.SetParent(m_Container.transform);
            // SetParent keeps the world transform by default, so local scale and position are
            // reset after parenting.
            stepGO.transform.localScale = Vector3.one;
            stepGO.transform.localPosition = Vector3.zero;
            //WorkAround End

            var calloutStepItemMeta = new Ins_PageDesign_CalloutStepItemMeta(calloutStepData);
            // A fresh meta wraps each step's data and links it to the slot and to this callout.
            calloutStepItemMeta.ParentSlotMeta = ParentStepItem.ParentSlot.SlotMeta;
            calloutStepItemMeta.ParentCalloutMeta = CallOutItemMeta;
            calloutStepItemMeta.StepNumber = steoNumber++;

            Ins_PageDesign_CalloutStepItem item = stepGO.GetComponent<Ins_PageDesign_CalloutStepItem>();
            item.IsForRendering = IsForRendering;
            item.CallOutStepItemMeta = calloutStepItemMeta;

            item.ParentCalloutItem = this;
        }

        //Destroy past Arrow items
        NGUITools.DestroyChildren(m_ArrowParent.transform);

        //Instantiate Arrow Items
        foreach (Ins_CalloutArrowItemData calloutArrowData in CallOutItemMeta.ItemData.GetCalloutArrowDataList())
        {
            GameObject arrowGO = GameObject.Instantiate(CalloutArrowItemPrefab);

            //WorkAround Start
            arrowGO.transform.SetParent(m_ArrowParent.transform);
            arrowGO.transform.localScale = Vector3.one;
            arrowGO.transform.localPosition = Vector3.zero;
            //WorkAround End

            var calloutArrowItemMeta = new Ins_PageDesign_CalloutArrowItemMeta(calloutArrowData);
            calloutArrowItemMeta.ParentSlotMeta = ParentStepItem.ParentSlot.SlotMeta;
            calloutArrowItemMeta.ParentCalloutMeta = CallOutItemMeta;


            Ins_PageDesign_CalloutArrowItem item = arrowGO.GetComponent<Ins_PageDesign_CalloutArrowItem>();
            item.ParentCalloutItem = this;
            item.IsForRendering = IsForRendering;
            item.CallOutArrowItemMeta = calloutArrowItemMeta;
        }

        // Depth is refreshed after new children exist. UpdateStyle and UpdateSelectionState then
        // run, which is why Update skips them in a frame that rebuilds.
        GetComponent<DepthController>().Refesh();

        UpdateStyle();

        UpdateSelectionState();
    }

    private void UpdateResizeBar()
    {
        // Bars appear only with more than one step, and only on the axis that changes the per-line
        // count for the current layout.
        bool visible = CallOutItemMeta.ItemData.GetCalloutStepsCount() > 1;

        for (int i = 0; i < m_GameObject_ResizeBars.transform.childCount; ++i)
        {
            GameObject childGO = m_GameObject_ResizeBars.transform.GetChild(i).gameObject;
            var pivot = childGO.GetComponent<UIDragResize>().pivot;

            if (CallOutItemMeta.ItemData.IsCalloutAsRows)
            {
                childGO.SetActive(visible && (pivot == UIWidget.Pivot.Left || pivot == UIWidget.Pivot.Right));
            }
            else
            {
                childGO.SetActive(visible && (pivot == UIWidget.Pivot.Top || pivot == UIWidget.Pivot.Bottom));
            }
        }

    }

    public void UpdateStyle()
    {
        IsNeedUpdateStyle = false;
        var stepItemMeta = CallOutItemMeta;
        var stepItemData = stepItemMeta.ItemData;
        var calloutWidget = m_MainWidget;
        // Font points are converted to pixels and then scaled; the same size pads each cell's
        // height in UpdateGrid when numbers are shown.
        int fontSize_pixel = Ins_FontManager.ConvertFontSizePointsToPixels(stepItemData.CallOutFontSize) * ComponentScale;
        // Step numbers are shown only when there is more than one step.
        bool visibleNumber = stepItemData.GetCalloutStepsCount() > 1;

        for (int i = 0; i < m_Container.transform.childCount; ++i)
        {
            var calloutStepGO = m_Container.transform.GetChild(i);

            var calloutStepItem = calloutStepGO.GetComponent<Ins_PageDesign_CalloutStepItem>();
            var calloutStepData = calloutStepItem.CallOutStepItemMeta.ItemData;

            calloutStepItem.m_stepNumber.gameObject.SetActive(visibleNumber);
            if (visibleNumber)
            {
                // The font is swapped only when family, style or size differ; size and color are
                // set every time.
                if (!calloutStepItem.m_stepNumber.ambigiousFont.name.Equals(stepItemData.CallOutFontFamily) ||
                    calloutStepItem.m_stepNumber.fontStyle != stepItemData.CallOutFontStyle ||
                    calloutStepItem.m_stepNumber.fontSize != fontSize_pixel)
                {
                    Ins_FontManager.Instance.ChangeFontForLabel(calloutStepItem.m_stepNumber, stepItemData.CallOutFontFamily, stepItemData.CallOutFontStyle, fontSize_pixel);
                }
                calloutStepItem.m_stepNumber.fontSize = fontSize_pixel;
                calloutStepItem.m_stepNumber.color = stepItemData.CallOutFontColor;
            }

            // Each step refreshes itself before the grid is laid out.
            calloutStepItem.UpdateAll();
            calloutStepItem.IsReady = true;
        }

        Vector2 stepItemTextureSize = stepItemData.StepItemTextureSize * ComponentScale;
        // Cell size is the step texture size times the scale; it must be known before the
        // multiplier and background, which depend on the widget size.
        UpdateGrid(stepItemTextureSize.x, stepItemTextureSize.y, fontSize_pixel);

        UpdateResizeBar();

        // Shown only when the multiplier value is above 1 and display is switched on.
        bool visibleMultiplier = stepItemData.MultiplierValue > 1 && stepItemData.IsShowMultiplier;
        m_Multiplier.gameObject.SetActive(visibleMultiplier);

        if (visibleMultiplier)
        {
            int fontSize_pixel_for_multiplier = Ins_FontManager.ConvertFontSizePointsToPixels(stepItemData.MultiplierFontSize) * ComponentScale;

            if (!m_Multiplier.ambigiousFont.name.Equals(stepItemData.MultiplierFontFamily) ||
                    m_Multiplier.fontStyle != stepItemData.MultiplierFontStyle ||
                    m_Multiplier.fontSize != fontSize_pixel_for_multiplier)
            {
                Ins_FontManager.Instance.ChangeFontForLabel(m_Multiplier, stepItemData.MultiplierFontFamily, stepItemData.MultiplierFontStyle, fontSize_pixel_for_multiplier);
            }

            m_Multiplier.fontSize = fontSize_pixel_for_multiplier;
            m_Multiplier.color = stepItemData.MultiplierFontColor;


            Vector2 localPosition;

            // Default placement is right-aligned with the widget, just below its bottom edge, with
            // a gap of 4*scale. Example: a 200x100 widget and a 30x20 label, both with centre
            // pivots, give the corner (100, -50) and the label position (85, -64).
            if (!stepItemData.IsInitializedMultiplierPos)
            {
                localPosition =
                    new Vector3(
                        calloutWidget.localSize.x * (1 - calloutWidget.pivotOffset.x),
                        calloutWidget.localSize.y * -(calloutWidget.pivotOffset.y),
                        0);

                Vector2 labelSize = m_Multiplier.printedSize;
                int margin = (int)(4 * ComponentScale);

                localPosition -= new Vector2(
                    labelSize.x * (1 - m_Multiplier.pivotOffset.x),
                    labelSize.y * (1 - m_Multiplier.pivotOffset.y) + margin
                );

                // Stored only at scale 1, so the saved value stays unscaled; at other scales the
                // default is recomputed each time.
                if (ComponentScale == 1)
                {
                    stepItemData.MultiplierPos = localPosition;
                }
            }
            else
            {
                // Scales the stored position back up, the inverse of the division done on drag
                // end.
                localPosition = stepItemData.MultiplierPos;
                localPosition = new Vector2(localPosition.x * ComponentScale, localPosition.y * ComponentScale);
            }

            m_isChangedWidgetSize = false;
            m_Multiplier.transform.localPosition = localPosition;
            m_Multiplier.text = stepItemData.MultiplierValue + "x";
        }

        // A disabled background or border is drawn clear, with border thickness 0; the corner
        // radius is scaled.
        m_RoundedRect.UpdateTexture(
            calloutWidget.width,
            calloutWidget.height,
            stepItemData.IsUseBackground ? stepItemData.BgColor : Color.clear,
            stepItemData.IsUseBorder ? stepItemData.BorderThickness * ComponentScale : 0,
            stepItemData.IsUseBorder ? stepItemData.BorderColor : Color.clear,
            stepItemData.BorderRadius * ComponentScale
        );

        if (!stepItemData.IsUseBackground && !stepItemData.IsUseBorder)
        {
            m_RoundedRect.gameObject.SetActive(false);
        }
        else
        {
            m_RoundedRect.gameObject.SetActive(true);
        }

        for (int i = 0; i < m_ArrowParent.transform.childCount; ++i)
        {
            var item = m_ArrowParent.transform.GetChild(i).GetComponent<Ins_PageDesign_CalloutArrowItem>();
            if (item != null)
            {
                item.UpdateAll();
            }
        }

        m_MainWidget.ResizeCollider();

        Vector2 marginInPixel = stepItemData.MarginInPixel * ComponentScale;

        // Dividers need the option on, a positive per-line limit, and more steps than that limit,
        // which means at least two lines. With limit 0 everything is on one line and nothing is
        // drawn.
        if (stepItemData.IsShowDivider && stepItemData.GetCalloutStepsCount() > stepItemData.CalloutGridMaxPerLine && stepItemData.CalloutGridMaxPerLine > 0)
        {
            NGUITools.DestroyChildren(m_GameObject_DividerContainer.transform);

            // float.MinValue marks that no line has been seen yet.
            float currentPosition = float.MinValue;

            int depth = calloutWidget.depth;
            // Puts dividers at the last depth of the widget's block of ten: depth 23 gives 29.
            depth = depth - depth % 10 + 9;

            // Children are in grid order, so the line coordinate (y for rows, x for columns)
            // changes exactly at the first step of each new line. With 5 steps and 2 per line in
            // rows, that happens twice.
            for (int i = 0; i < m_Container.transform.childCount; ++i)
            {
                Transform childGO = m_Container.transform.GetChild(i);

                if (currentPosition == float.MinValue)
                {
                    //init
                    if (stepItemData.IsCalloutAsRows)
                    {
                        currentPosition = childGO.localPosition.y;
                    }
                    else
                    {
                        currentPosition = childGO.localPosition.x;
                    }
                }
                else
                {
                    if (stepItemData.IsCalloutAsRows)
                    {
                        if (childGO.localPosition.y != currentPosition)
                        {
                            currentPosition = childGO.localPosition.y;

                            if (s_DividerPrefab_Hori == null)
                            {
                                s_DividerPrefab_Hori = (GameObject)(Resources.Load("InstructionMaker/PageDesign/" + "Ins_PageDesign_CalloutDivider_hori"));
                            }
                            var dividerGO = GameObject.Instantiate(s_DividerPrefab_Hori);
                            dividerGO.transform.SetParent(m_GameObject_DividerContainer.transform);
                            dividerGO.transform.localScale = Vector3.one;

                            var widget = dividerGO.GetComponent<UISprite>();
                            // Anchors update every frame, so dividers follow later changes to the
                            // container's size.
                            widget.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
                            // Inset 8*scale from both sides. Bottom and top are both measured from
                            // the container's top, at the new line's y plus half the margin plus
                            // 2*scale and plus (thickness+2)*scale, so the band is
                            // DividerThickness*scale tall.
                            widget.SetAnchor(m_Container.gameObject, 0, 8 * ComponentScale, 1, (int)(currentPosition + marginInPixel.y / 2 + ComponentScale * 2), 1, -8 * ComponentScale, 1, (int)(currentPosition + marginInPixel.y / 2 + (stepItemData.DividerThickness + 2) * ComponentScale));

                            widget.color = stepItemData.DividerColor;
                            widget.depth = depth;
                        }
                    }
                    else
                    {
                        if (childGO.localPosition.x != currentPosition)
                        {
                            currentPosition = childGO.localPosition.x;

                            if (s_DividerPrefab_Vert == null)
                            {
                                s_DividerPrefab_Vert = (GameObject)(Resources.Load("InstructionMaker/PageDesign/" + "Ins_PageDesign_CalloutDivider_vert"));
                            }
                            var dividerGO = GameObject.Instantiate(s_DividerPrefab_Vert);
                            dividerGO.transform.SetParent(m_GameObject_DividerContainer.transform);
                            dividerGO.transform.localScale = Vector3.one;
                            var widget = dividerGO.GetComponent<UISprite>();
                            widget.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
                            // Spans the container's height inset by 8*scale. Left and right sit
                            // half a margin before the new column's x, ending 2*scale short of
                            // that point, so the band is DividerThickness*scale wide.
                            widget.SetAnchor(m_Container.gameObject, 0, (int)(currentPosition - marginInPixel.x / 2 - (stepItemData.DividerThickness + 2) * ComponentScale), 0, 8 * ComponentScale, 0, (int)(currentPosition - marginInPixel.x / 2 - 2 * ComponentScale), 1, -8 * ComponentScale);

                            widget.color = stepItemData.DividerColor;
                            widget.depth = depth;
                        }
                    }
                }
            }


            m_GameObject_DividerContainer.SetActive(true);
        }
        else
        {
            m_GameObject_DividerContainer.SetActive(false);
        }

        // Depth is refreshed again so the newly created dividers are included.
        GetComponent<DepthController>().Refesh();
    }

    private void UpdateGrid(float textureWidth, float textureHeight, float fontSize_pixel)
    {
        var itemData = CallOutItemMeta.ItemData;

        m_StepSize = new Vector2(textureWidth, textureHeight);
        if (itemData.GetCalloutStepsCount() > 1)
        {
            // Cells grow by one font size in height when step numbers are shown.
            m_StepSize.y += fontSize_pixel;
        }

        var calloutWidget = m_MainWidget;
        Vector4 paddingInPixel = itemData.PaddingInPixel * ComponentScale;
        Vector2 marginInPixel = itemData.MarginInPixel * ComponentScale;
        int childCount = m_Container.transform.childCount;
        // Zero per-line limit means all steps share one line.
        int maxPerLine = itemData.CalloutGridMaxPerLine == 0 ? childCount : itemData.CalloutGridMaxPerLine;
        if (itemData.IsCalloutAsRows)
        {
            for (int i = 0; i < m_Container.transform.childCount; ++i)
            {
                var childGO = m_Container.transform.GetChild(i).GetComponent<Ins_PageDesign_CalloutStepItem>();
                var widget = childGO.GetComponent<UIWidget>();
                widget.width = Mathf.CeilToInt(m_StepSize.x);
                widget.height = Mathf.CeilToInt(m_StepSize.y);

                // Rows layout: line i/maxPerLine, slot i%maxPerLine. With 3 per line, index 4
                // lands at (stepX+marginX, -(stepY+marginY)); lines go downward.
                int x = i / maxPerLine;
                int y = i % maxPerLine;
                widget.transform.localPosition = new Vector2(
                    (m_StepSize.x + marginInPixel.x) * (y),
                    -(m_StepSize.y + marginInPixel.y) * (x)
                );
            }
            int maxY = Mathf.CeilToInt((float)childCount / maxPerLine);
            // Width is cells plus gaps between them plus left and right padding: 3 cells of 80
            // with margin 10 and padding 5+5 give 270.
            calloutWidget.width = Mathf.CeilToInt(m_StepSize.x * maxPerLine + marginInPixel.x * (maxPerLine - 1) + (paddingInPixel.x + paddingInPixel.y));
            calloutWidget.height = Mathf.CeilToInt(m_StepSize.y * maxY + marginInPixel.y * (maxY - 1) + (paddingInPixel.z + paddingInPixel.w));
        }
        else
        {
            for (int i = 0; i < m_Container.transform.childCount; ++i)
            {
                var childGO = m_Container.transform.GetChild(i).GetComponent<Ins_PageDesign_CalloutStepItem>();
                var widget = childGO.GetComponent<UIWidget>();
                widget.width = Mathf.CeilToInt(m_StepSize.x);
                widget.height = Mathf.CeilToInt(m_StepSize.y);

                // Columns layout swaps the roles: i%maxPerLine runs down a column and i/maxPerLine
                // picks the column.
                int x = i % maxPerLine;
                int y = i / maxPerLine;
                widget.transform.localPosition = new Vector2(
                    (m_StepSize.x + marginInPixel.x) * (y),
                    -(m_StepSize.y + marginInPixel.y) * (x)
                );
            }
            int maxX = Mathf.CeilToInt((float)childCount / maxPerLine);
            calloutWidget.width = Mathf.CeilToInt(m_StepSize.x * maxX + marginInPixel.x * (maxX - 1) + (paddingInPixel.x + paddingInPixel.y));
            calloutWidget.height = Mathf.CeilToInt(m_StepSize.y * maxPerLine + marginInPixel.y * (maxPerLine - 1) + (paddingInPixel.z + paddingInPixel.w));
        }

        var containerWidget = m_Container.GetComponent<UIWidget>();
        // The container is inset by the padding, so the child positions computed above start
        // inside the padded area.
        containerWidget.leftAnchor.absolute = (int)(paddingInPixel.x);
        containerWidget.rightAnchor.absolute = (int)(-paddingInPixel.y);
        containerWidget.bottomAnchor.absolute = (int)paddingInPixel.z;
        containerWidget.topAnchor.absolute = (int)(-paddingInPixel.w);

        //callout initial positionig if not copied
        if (Vertex.FastApproximately(itemData.CalloutRect.width, 0))
        {
            calloutWidget.transform.localPosition = Vector3.zero;
            itemData.CalloutRect = CalculateSlotRect();
        }
        else
        {
            calloutWidget.transform.localPosition = ParentStepItem.ParentSlot.GetComponentLocalPosition(calloutWidget, itemData.CalloutRect.position);
        }
    }

    private void UpdateSelectionState()
    {
        IsNeedUpdateSelectionState = false;

        if (IsSelected || IsHover)
        {
            m_GameObject_OverlayPanel.SetActive(true);
            // Resize bars follow selection only; hover alone shows just the overlay.
            m_GameObject_ResizeBars.SetActive(IsSelected);
        }
        else
        {
            m_GameObject_OverlayPanel.SetActive(false);
        }
    }

    private void Update()
    {
        // At most one of the three passes runs per frame, highest priority first. UpdateStyle does
        // not clear the selection flag, so a pending selection update waits for a later frame.
        if (IsNeedUpdateAll)
        {
            UpdateAll();
        }
        else if (IsNeedUpdateStyle)
        {
            UpdateStyle();
        }
        else if (IsNeedUpdateSelectionState)
        {
            UpdateSelectionState();
        }

        if (IsNeedUpdateDepth)
        {
            IsNeedUpdateDepth = false;
            // Depth is synced independently of the other flags: the stored depth is copied to the
            // controller and then recalculated.
            GetComponent<DepthController>().m_depth = CallOutItemMeta.ItemData.Depth;
            GetComponent<DepthController>().RecaulateDepth();
        }
    }
}
