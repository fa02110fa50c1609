/*
 * Draws and edits an elbow-shaped callout arrow from a start point on the callout's box, through
 * an optional bent second segment and corner piece, to an optional triangle head. Position comes
 * from the meta's ItemData as a Vector4: the start is normalized within the callout bounds, and
 * the end offset is normalized by the parent step's bounds. Style, colour and thickness come from
 * the parent callout's data. Data and selection changes only set flags, and Update runs UpdateAll
 * or UpdateSelectionState on the next frame. Dragging a controller moves its point live, and drag
 * end snaps, reroutes and saves the renormalized Vector4 through the wrapper singleton.
 */
using System;
using UnityEngine;

public class Ins_PageDesign_CalloutArrowItem : MonoBehaviour
{
    public delegate void VoidDelegate();

    public Ins_PageDesign_StepItem_Callout ParentCalloutItem { get; set; }

    public UIWidget m_StartPoint;
    public UISprite m_StartLine;
    public UIWidget m_StartController;
    public GameObject m_StartOverlayPanel;

    public UIWidget m_EndPoint;
    public UISprite m_EndLine;
    public UIWidget m_EndController;
    public UIWidget m_EndHead;
    public GameObject m_EndOverlayPanel;

    public UISprite m_Corner;

    /// <summary>
    /// Callout widget bounds, recalculated only in UpdateAll. Dragged starts are clamped, snapped
    /// and normalized against it and edge tests use it, so drags rely on the values from the last
    /// UpdateAll.
    /// </summary>
    private Bounds m_cachedCalloutBounds;
    /// <summary>
    /// Parent step's bounds relative to this transform. Only its size is used, to scale the end
    /// offset (z, w) to and from local units.
    /// </summary>
    private Bounds m_cachedStepBounds;
    /// <summary>
    /// Routing recorded at the last UpdateAll or drag end. IsHorizontalFirst falls back to it when
    /// the start is off every edge and outside both spans of the callout.
    /// </summary>
    private bool m_prevIsHorizontalFirst;
    /// <summary>
    /// True when the first segment from the start runs horizontally. It is recomputed on every line
    /// update and read by the drag-end realignment in SetStartPoint and SetEndPoint.
    /// </summary>
    private bool m_isHorizontalFirst;
    /// <summary>
    /// Scaled thickness stored by UpdateAll, so that drag redraws, which pass no thickness, keep
    /// the same width.
    /// </summary>
    private int m_thickness;
    /// <summary>
    /// Style stored by UpdateAll. NoHeads drops the space kept for the head when lines are laid
    /// out.
    /// </summary>
    private Ins_StyleHelper.ArrowStyleT m_arrowType;
    private bool m_isSelected;
    private bool m_isForRendering;

    #region scale
    public int ComponentScale
    {
        get { return ParentCalloutItem.ComponentScale; }
    }
    #endregion
    #region IsSelected
    public bool IsSelected
    {
        get { return m_isSelected; }
        set
        {
            // Assigning the same value leaves the refresh flag untouched.
            if (m_isSelected == value)
            {
                return;
            }
            m_isSelected = value;
            IsNeedUpdateSelectionState = true;
        }
    }
    /// <summary>
    /// Set by selection or hover changes and cleared by UpdateSelectionState, which Update calls
    /// only on a frame with no full refresh pending.
    /// </summary>
    private bool IsNeedUpdateSelectionState { get; set; }
    #endregion
    #region IsHover
    private bool IsHover { get; set; }
    #endregion
    #region IsForRendering
    public bool IsForRendering
    {
        get { return m_isForRendering; }
        set
        {
            m_isForRendering = value;
        }
    }
    #endregion

    #region CallOutArrowItemMeta
    public Ins_PageDesign_CalloutArrowItemMeta m_ItemMeta;
    public Ins_PageDesign_CalloutArrowItemMeta CallOutArrowItemMeta
    {
        get { return m_ItemMeta; }
        set
        {
            // Unsubscribing from the old meta before the swap stops its changes from still
            // flagging this item. The new meta, if not null, is subscribed afterwards.
            if (m_ItemMeta == value)
            {
                return;
            }
            RemoveEventHander();
            m_ItemMeta = value;
            AddEventHandler();
        }
    }

    private bool IsNeedUpdateAll { get; set; }

    #region AddRemoveEventHandler

    private void AddEventHandler()
    {
        if (m_ItemMeta == null)
        {
            return;
        }
        m_ItemMeta.onChanged += HandleDataChanged;
    }
    private void RemoveEventHander()
    {
        if (m_ItemMeta == null)
        {
            return;
        }
        m_ItemMeta.onChanged -= HandleDataChanged;
    }
    #endregion

    #region Handler

    /// <summary>
    /// Only sets a flag, so several data changes in one frame lead to a single UpdateAll in Update.
    /// </summary>
    private void HandleDataChanged()
    {
        IsNeedUpdateAll = true;
    }


    #endregion

    #endregion

    #region MonoBehaviour

    private void Start()
    {
        // Requires both controllers, both lines' children named Collider and the end head to carry
        // a UIEventListener. The start controller gets drag start, drag and drag end; the end
        // controller gets only drag and drag end. Every visible part selects the arrow on click.
        UIEventListener startControllerListener = m_StartController.GetComponent<UIEventListener>();
        UIEventListener endControllerListener = m_EndController.GetComponent<UIEventListener>();
        startControllerListener.onDragStart = OnDragStart_StartPoint;
        startControllerListener.onDrag = OnDrag_StartPoint;
        startControllerListener.onDragEnd = OnDragEnd_StartPoint;
        endControllerListener.onDrag = OnDrag_EndPoint;
        endControllerListener.onDragEnd = OnDragEnd_EndPoint;

        startControllerListener.onClick = OnClick;
        endControllerListener.onClick = OnClick;
        m_StartLine.transform.Find("Collider").GetComponent<UIEventListener>().onClick = OnClick;
        m_EndLine.transform.Find("Collider").GetComponent<UIEventListener>().onClick = OnClick;
        m_EndHead.GetComponent<UIEventListener>().onClick = OnClick;

        // Subscribing to the static event and then calling the handler once syncs the initial
        // selection. OnDestroy removes this subscription, because the static event would otherwise
        // keep calling into a destroyed item.
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
        HandleSelectingComponentChanged();
    }

    private void OnDestroy()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
        RemoveEventHander();
    }

    #region Update

    private void HandleSelectingComponentChanged()
    {
        // Selected only when the page view is selecting the callout-arrow type and its selected
        // arrow meta is this one. Requires Ins_PageDesign_PageView.Current to be set.
        IsSelected = 
            Ins_PageDesign_PageView.Current.SelectingCalloutArrowItemMeta == CallOutArrowItemMeta
            && Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.CallOutArrow;
        // Outside rendering mode, the controllers are refreshed even when IsSelected did not
        // change, which bypasses the setter's change check.
        if (!IsForRendering)
        {
            IsNeedUpdateSelectionState = true;
        }
    }
    private void OnHover(GameObject obj, bool isOver)
    {
        IsHover = isOver;
        IsNeedUpdateSelectionState = true;
    }

    private void OnClick(GameObject go)
    {
        if (Ins_PageDesign_PageView.Current != null)
        {
            // Passes this arrow's meta to the page view's selection. Nothing happens when no page
            // view is current.
            Ins_PageDesign_PageView.Current.SetSelectedComponent(CallOutArrowItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
        }
    }


    /// <summary>
    /// Shows or hides the overlay panels of both ends together. UpdateSelectionState drives this
    /// from IsSelected.
    /// </summary>
    public void SetEnabledController(bool value)
    {
        m_StartOverlayPanel.SetActive(value);
        m_EndOverlayPanel.SetActive(value);
    }


    #endregion


    private void Update()
    {
        // A full refresh takes priority, and UpdateAll itself ends with UpdateSelectionState. The
        // flag is cleared before UpdateAll runs, so a change raised during UpdateAll schedules
        // another pass on the next frame.
        if (IsNeedUpdateAll)
        {
            IsNeedUpdateAll = false;
            UpdateAll();
        }
        else if (IsNeedUpdateSelectionState)
        {
            UpdateSelectionState();
        }
    }


    #endregion

    /// <summary>
    /// Rebuilds the whole arrow from data in this order: position, style, colour and thickness,
    /// then both bounds, both ends, routing, head, colour, lines and selection. Requires
    /// m_ItemMeta, its parent callout meta, ParentCalloutItem and its ParentStepItem to be set.
    /// </summary>
    public void UpdateAll()
    {
        Ins_CalloutArrowItemData arrowItemData = m_ItemMeta.ItemData;
        Ins_CallOutItemData calloutItemData = m_ItemMeta.ParentCalloutMeta.ItemData;

        Vector4 arrowPosition = arrowItemData.ArrowPosition;
        Ins_StyleHelper.ArrowStyleT style = calloutItemData.ArrowStyle;
        Color color = calloutItemData.ArrowColor;
        // Thickness is in scaled units, used for the head size, line width and tolerances. For
        // example, ArrowThickness 2 at ComponentScale 2 gives 4.
        int thickness = calloutItemData.ArrowThickness * ComponentScale;

        // An all-zero stored position gets a default. With callout min (-100,-50), callout size
        // (200,100) and step size (800,600), the start lands at (0,-50), the bottom middle, and
        // the end at (0,-110) below it.
        if (arrowPosition.Equals(Vector4.zero))
        {
            arrowPosition = new Vector4(0.5f, 0.0f, 0.0f, -0.1f);
        }

        // Style None hides both ends and returns before bounds, style or thickness are cached, so
        // later drags keep the previous values. The pending selection flag stays set for Update to
        // handle.
        if (style == Ins_StyleHelper.ArrowStyleT.None)
        {
            m_StartPoint.gameObject.SetActive(false);
            m_EndPoint.gameObject.SetActive(false);
            return;
        }
        else
        {
            m_StartPoint.gameObject.SetActive(true);
            m_EndPoint.gameObject.SetActive(true);
        }


        m_thickness = thickness;
        m_arrowType = style;

        // Both bounds must be recalculated before CalculateArrowLocalPosition, which converts the
        // normalized Vector4 with them.
        m_cachedCalloutBounds = ParentCalloutItem.GetComponent<UIWidget>().CalculateBounds();
        m_cachedStepBounds = ParentCalloutItem.ParentStepItem.GetComponent<UIWidget>().CalculateBounds(transform);

        CalculateArrowLocalPosition(
            arrowPosition,
            out var startPosition, out var endPosition);

        SetStartPoint(startPosition);
        SetEndPoint(endPosition);

        // Routing is decided only after both ends are placed. The same value also seeds the
        // fallback used by IsHorizontalFirst.
        m_prevIsHorizontalFirst = m_isHorizontalFirst = IsHorizontalFirst();

        UpdateArrowEndHead(style, thickness);

        UpdateColor(color);
        UpdateLinesBetweenStartAndEnd();

        UpdateSelectionState();
    }

    /// <summary>
    /// Shows child Arrow1 for TriangleEmpty, Arrow2 for TriangleFilled and neither for other
    /// styles, then scales the head by half the thickness (6 gives scale 3). Below 4, the visible
    /// sprite uses its name with -half appended; at 4 and above it uses the plain name. The
    /// EndsWith checks stop the suffix from stacking on repeated calls. A thickness of 0 or less,
    /// including the default -1, skips scaling and renaming.
    /// </summary>
    private void UpdateArrowEndHead(Ins_StyleHelper.ArrowStyleT arrowType, int thickness = -1)
    {
        UISprite arrow1 = m_EndHead.transform.Find("Arrow1").GetComponent<UISprite>();
        UISprite arrow2 = m_EndHead.transform.Find("Arrow2").GetComponent<UISprite>();

        UISprite sprite;
        if (arrowType == Ins_StyleHelper.ArrowStyleT.TriangleEmpty)
        {
            arrow1.gameObject.SetActive(true);
            arrow2.gameObject.SetActive(false);
            sprite = arrow1;
        }
        else if (arrowType == Ins_StyleHelper.ArrowStyleT.TriangleFilled)
        {
            arrow1.gameObject.SetActive(false);
            arrow2.gameObject.SetActive(true);
            sprite = arrow2;
        }
        else
        {
            arrow1.gameObject.SetActive(false);
            arrow2.gameObject.SetActive(false);
            sprite = null;
        }


        if (thickness > 0)
        {
            float halfThickness = thickness / 2f;
            m_EndHead.transform.localScale = new Vector3(halfThickness, halfThickness, 1.0f);
            const string halfName = "-half";
            if (sprite != null)
            {
                if (thickness < 4)
                {
                    // use minihigh sprite
                    if (!sprite.spriteName.EndsWith(halfName))
                    {
                        sprite.spriteName += halfName;
                    }
                }
                else
                {
                    if (sprite.spriteName.EndsWith(halfName))
                    {
                        sprite.spriteName = sprite.spriteName.Substring(0, sprite.spriteName.Length - halfName.Length);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies one colour to both lines, the corner and the UISprites found under the end head.
    /// </summary>
    private void UpdateColor(Color color)
    {
        // callout arrow
        m_StartLine.color = color;
        m_EndLine.color = color;
        // arrow head
        foreach (var a_component in m_EndHead.GetComponentsInChildren<UISprite>())
        {
            a_component.color = color;
        }
        m_Corner.color = color;
    }

    #region ComputeCalloutArrowData

    /// <summary>
    /// Inverse of CalculateArrowLocalPosition: the start is normalized within the callout bounds,
    /// and the start-to-end offset is divided by the step size. Start (0,-50) with min (-100,-50)
    /// and size (200,100) gives (0.5,0), and offset (0,-60) over step size (800,600) gives
    /// (0,-0.1).
    /// </summary>
    private Vector4 CalculateArrowPosition()
    {
        Vector3 startPosition = m_StartPoint.transform.localPosition;
        Vector3 endPosition = m_EndPoint.transform.localPosition;
        Vector2 arrowPosition = new Vector2(
            (startPosition.x - m_cachedCalloutBounds.min.x) / m_cachedCalloutBounds.size.x,
            (startPosition.y - m_cachedCalloutBounds.min.y) / m_cachedCalloutBounds.size.y);
        Vector3 arrowSize = endPosition - startPosition;
        arrowSize.x = arrowSize.x / m_cachedStepBounds.size.x;
        arrowSize.y = arrowSize.y / m_cachedStepBounds.size.y;
        return new Vector4(arrowPosition.x, arrowPosition.y, arrowSize.x, arrowSize.y);
    }

    /// <summary>
    /// Start is the callout min plus the callout size scaled by (x, y). End is the start plus the
    /// step size scaled by (z, w), so z is 0 when both ends share an x.
    /// </summary>
    private void CalculateArrowLocalPosition(Vector4 arrowPosition, out Vector3 startPosition, out Vector3 endPosition)
    {
        startPosition = m_cachedCalloutBounds.min + new Vector3(m_cachedCalloutBounds.size.x * arrowPosition.x, m_cachedCalloutBounds.size.y * arrowPosition.y, 0.0f);
        endPosition = startPosition + new Vector3(m_cachedStepBounds.size.x * arrowPosition.z, m_cachedStepBounds.size.y * arrowPosition.w, 0.0f);
    }

    #endregion

    #region DragControllers

    private void OnDragStart_StartPoint(GameObject go)
    {

    }

    public void OnDrag_StartPoint(GameObject go, Vector2 delta)
    {
        UIWidget calloutUiWidget = ParentCalloutItem.GetComponent<UIWidget>();

        // Converts the mouse's screen position to world space through the current UI camera, then
        // into the callout widget's local space.
        Vector3 mousePositionFromCalloutItem = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
        Vector3 mousePositionLocalFromCalloutItem = calloutUiWidget.transform.worldToLocalMatrix.MultiplyPoint3x4(mousePositionFromCalloutItem);

        // Clamps each axis to the cached callout bounds, so the start stays on or inside the
        // callout box; for example, mouse x 150 with max x 100 becomes 100. Lines are redrawn on
        // every drag step, but nothing is saved until drag end.
        Vector3 clampedNewPosition = new Vector3(
            Mathf.Min(m_cachedCalloutBounds.max.x, Mathf.Max(m_cachedCalloutBounds.min.x, mousePositionLocalFromCalloutItem.x)),
            Mathf.Min(m_cachedCalloutBounds.max.y, Mathf.Max(m_cachedCalloutBounds.min.y, mousePositionLocalFromCalloutItem.y)));

        SetStartPoint(clampedNewPosition);

        UpdateLinesBetweenStartAndEnd();
    }

    /// <summary>
    /// Snaps the start to the edge FindTargetEdge picks by replacing only that axis, then realigns
    /// the end, redraws, records the routing as the new fallback and saves the renormalized
    /// position. If no edge is found, the start keeps its dragged position.
    /// </summary>
    public void OnDragEnd_StartPoint(GameObject go)
    {
        Vector3 startPosition = m_StartPoint.transform.localPosition;
        Vector3 endPosition = m_EndPoint.transform.localPosition;
        CalloutEdgeT onEdge = FindTargetEdge(m_cachedCalloutBounds, startPosition, endPosition, m_isHorizontalFirst);
        if (onEdge == CalloutEdgeT.Left)
        {
            startPosition.x = m_cachedCalloutBounds.min.x;
        }
        else if (onEdge == CalloutEdgeT.Right)
        {
            startPosition.x = m_cachedCalloutBounds.max.x;
        }
        else if (onEdge == CalloutEdgeT.Bottom)
        {
            startPosition.y = m_cachedCalloutBounds.min.y;
        }
        else if (onEdge == CalloutEdgeT.Top)
        {
            startPosition.y = m_cachedCalloutBounds.max.y;
        }
        SetStartPoint(startPosition, true);
        UpdateLinesBetweenStartAndEnd();
        m_prevIsHorizontalFirst = m_isHorizontalFirst;

        BelleMexWrapper.Instance.Ins_PageDesign_ChangeSubModelCalloutArrowPosition(CallOutArrowItemMeta.ItemData, CalculateArrowPosition(), true);
    }

    public void OnDrag_EndPoint(GameObject go, Vector2 delta)
    {
        UIWidget calloutUiWidget = ParentCalloutItem.GetComponent<UIWidget>();

        Vector3 mousePositionFromCalloutItem = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
        Vector3 mousePositionLocalFromCalloutItem = calloutUiWidget.transform.worldToLocalMatrix.MultiplyPoint3x4(mousePositionFromCalloutItem);

        // The end point is not clamped and may go anywhere in callout-local space.
        SetEndPoint(mousePositionLocalFromCalloutItem);

        UpdateLinesBetweenStartAndEnd();
    }

    /// <summary>
    /// Realigns the end with the start if the last draw used the straight layout, then redraws,
    /// records the routing and saves the renormalized position.
    /// </summary>
    public void OnDragEnd_EndPoint(GameObject go)
    {
        Vector3 endPosition = m_EndPoint.transform.localPosition;
        SetEndPoint(endPosition, true);
        UpdateLinesBetweenStartAndEnd();
        m_prevIsHorizontalFirst = m_isHorizontalFirst;

        BelleMexWrapper.Instance.Ins_PageDesign_ChangeSubModelCalloutArrowPosition(CallOutArrowItemMeta.ItemData, CalculateArrowPosition(), true);
    }

    #endregion

    #region ArrowShape

    private enum CalloutEdgeT
    {
        None,
        Left,
        Right,
        Bottom,
        Top
    }

    /// <summary>
    /// Tests left, right, bottom and top in that order, using Vertex.FastCompare with 2 *
    /// ComponentScale as its third argument. The first 0 result wins, so a corner point counts as
    /// Left or Right.
    /// </summary>
    private CalloutEdgeT FindOnEdge(Bounds bounds, Vector3 point)
    {
        CalloutEdgeT calloutEdge = CalloutEdgeT.None;
        if (Vertex.FastCompare(point.x, bounds.min.x, 2f * ComponentScale) == 0)
        {
            calloutEdge = CalloutEdgeT.Left;
        }
        else if (Vertex.FastCompare(point.x, bounds.max.x, 2f * ComponentScale) == 0)
        {
            calloutEdge = CalloutEdgeT.Right;
        }
        else if (Vertex.FastCompare(point.y, bounds.min.y, 2f * ComponentScale) == 0)
        {
            calloutEdge = CalloutEdgeT.Bottom;
        }
        else if (Vertex.FastCompare(point.y, bounds.max.y, 2f * ComponentScale) == 0)
        {
            calloutEdge = CalloutEdgeT.Top;
        }

        return calloutEdge;
    }
    /// <summary>
    /// An edge the start already touches wins. Otherwise, with the end inside the callout, the
    /// start's nearest edge is used. With the end outside, only the side the end has passed on the
    /// routing axis counts: horizontal-first with end x past max x gives Right, and an end within
    /// that axis's span gives None.
    /// </summary>
    private CalloutEdgeT FindTargetEdge(Bounds bounds, Vector3 startPoint, Vector3 endPoint, bool isHorizontalFirst)
    {
        CalloutEdgeT calloutEdge = FindOnEdge(bounds, startPoint);
        if (calloutEdge == CalloutEdgeT.None)
        {
            if (m_cachedCalloutBounds.Contains(endPoint))
            {
                calloutEdge = FindNearestEdge(bounds, startPoint);
            }
            else
            {
                if (isHorizontalFirst)
                {
                    if (endPoint.x > bounds.max.x)
                    {
                        calloutEdge = CalloutEdgeT.Right;
                    }
                    else if (endPoint.x < bounds.min.x)
                    {
                        calloutEdge = CalloutEdgeT.Left;
                    }
                }
                else
                {
                    if (endPoint.y > bounds.max.y)
                    {
                        calloutEdge = CalloutEdgeT.Top;
                    }
                    else if (endPoint.y < bounds.min.y)
                    {
                        calloutEdge = CalloutEdgeT.Bottom;
                    }
                }
            }
        }
        return calloutEdge;
    }
    /// <summary>
    /// Picks the side closest to the point. Ties prefer Left over Right, Bottom over Top, and the
    /// left or right side over the bottom or top. For bounds min (0,0), max (100,50) and point
    /// (10,40), the distances are left 10, right 90, bottom 40 and top 10, so the 10-to-10 tie
    /// gives Left.
    /// </summary>
    private CalloutEdgeT FindNearestEdge(Bounds bounds, Vector3 point)
    {
        CalloutEdgeT onEdge = FindOnEdge(bounds, point);
        if (onEdge == CalloutEdgeT.None)
        {
            Vector2 minDiff = bounds.min - point;
            Vector2 maxDiff = bounds.max - point;
            float minUX = Mathf.Abs(minDiff.x);
            float minLX = Mathf.Abs(maxDiff.x);
            float minIX = Mathf.Abs(minDiff.y);
            float minIy = Mathf.Abs(maxDiff.y);
            bool leftRight = minUX <= minLX;
            bool bottomTop = minIX <= minIy;
            if (leftRight)
            {
                if (bottomTop)
                {
                    onEdge = minUX <= minIX ? CalloutEdgeT.Left : CalloutEdgeT.Bottom;
                }
                else
                {
                    onEdge = minUX <= minIy ? CalloutEdgeT.Left : CalloutEdgeT.Top;
                }
            }
            else
            {
                if (bottomTop)
                {
                    onEdge = minLX <= minIX ? CalloutEdgeT.Right : CalloutEdgeT.Bottom;
                }
                else
                {
                    onEdge = minLX <= minIy ? CalloutEdgeT.Right : CalloutEdgeT.Top;
                }
            }
        }
        Debug.Log("FindNearestEdge p=" + point + ", bounds.min=" + bounds.min + ", bounds.max=" + bounds.max + " -> " + onEdge);
        return onEdge;
    }

    /// <summary>
    /// Truncates toward zero to whole units (12.7 to 12, -3.6 to -3) and drops z. With onDragEnd,
    /// the end moves onto the start's y (horizontal first) or x, but only when the end head is not
    /// at zero. The straight layout offsets the head with y 1 and the bent layout resets it to
    /// zero, so this runs only after a straight-layout draw.
    /// </summary>
    public void SetStartPoint(Vector3 startPosition, bool onDragEnd = false)
    {
        m_StartPoint.transform.localPosition = new Vector2((int)startPosition.x, (int)startPosition.y);
        if (onDragEnd)
        {
            if (!m_EndHead.transform.localPosition.Equals(Vector3.zero))
            {
                if (m_isHorizontalFirst)
                {
                    m_EndPoint.transform.localPosition = new Vector2(
                    m_EndPoint.transform.localPosition.x,
                    m_StartPoint.transform.localPosition.y);
                }
                else
                {
                    m_EndPoint.transform.localPosition = new Vector2(
                    m_StartPoint.transform.localPosition.x,
                    m_EndPoint.transform.localPosition.y);
                }
            }
        }
    }
    /// <summary>
    /// Same truncation and drag-end realignment as SetStartPoint; the end moves onto the start's
    /// row or column.
    /// </summary>
    public void SetEndPoint(Vector3 endPosition, bool onDragEnd = false)
    {
        m_EndPoint.transform.localPosition = new Vector2((int)endPosition.x, (int)endPosition.y);
        if (onDragEnd)
        {
            if (!m_EndHead.transform.localPosition.Equals(Vector3.zero))
            {
                if (m_isHorizontalFirst)
                {
                    m_EndPoint.transform.localPosition = new Vector2(
                    m_EndPoint.transform.localPosition.x,
                    m_StartPoint.transform.localPosition.y);
                }
                else
                {
                    m_EndPoint.transform.localPosition = new Vector2(
                    m_StartPoint.transform.localPosition.x,
                    m_EndPoint.transform.localPosition.y);
                }
            }
        }
    }

    /// <summary>
    /// Chooses the routing. From a start on the Left or Right edge, it is horizontal first when the
    /// end lies outward of or level with the start; on Bottom or Top, when the end lies inward. Off
    /// every edge with the end inside, the nearest edge and the alignment decide. With the end
    /// outside, a start strictly inside the y span gives horizontal, inside the x span gives
    /// vertical, and otherwise m_prevIsHorizontalFirst is kept.
    /// </summary>
    private bool IsHorizontalFirst()
    {
        Vector3 startPosition = m_StartPoint.transform.localPosition;
        Vector3 endPosition = m_EndPoint.transform.localPosition;
        bool isHorizontalFirst = false;
        CalloutEdgeT onEdge = FindOnEdge(m_cachedCalloutBounds, startPosition);
        if (onEdge == CalloutEdgeT.None)
        {
            if (m_cachedCalloutBounds.Contains(endPosition))
            {
                CalloutEdgeT nearestEdge = FindNearestEdge(m_cachedCalloutBounds, startPosition);
                if (nearestEdge == CalloutEdgeT.Left || nearestEdge == CalloutEdgeT.Right)
                {
                    // Nearest edge left or right: horizontal only when the two y values agree
                    // within 1 * ComponentScale. Top or bottom: horizontal unless the two x values
                    // agree.
                    isHorizontalFirst = Vertex.FastCompare(startPosition.y, endPosition.y, 1 * ComponentScale) == 0;
                }
                else
                {
                    isHorizontalFirst = !(Vertex.FastCompare(startPosition.x, endPosition.x, 1 * ComponentScale) == 0);
                }
            }
            else
            {
                if (startPosition.y > m_cachedCalloutBounds.min.y && startPosition.y < m_cachedCalloutBounds.max.y)
                {
                    isHorizontalFirst = true;
                }
                else if (startPosition.x > m_cachedCalloutBounds.min.x && startPosition.x < m_cachedCalloutBounds.max.x)
                {
                    isHorizontalFirst = false;
                }
                else
                {
                    isHorizontalFirst = m_prevIsHorizontalFirst;
                }
            }
        }
        else if (onEdge == CalloutEdgeT.Left)
        {
            isHorizontalFirst = endPosition.x <= startPosition.x;
        }
        else if (onEdge == CalloutEdgeT.Right)
        {
            isHorizontalFirst = endPosition.x >= startPosition.x;
        }
        else if (onEdge == CalloutEdgeT.Bottom)
        {
            isHorizontalFirst = !(endPosition.y <= startPosition.y);
        }
        else if (onEdge == CalloutEdgeT.Top)
        {
            isHorizontalFirst = !(endPosition.y >= startPosition.y);
        }
        return isHorizontalFirst;
    }

    /// <summary>
    /// Redraws both segments from the current end positions; pass a thickness, or -1 to use the
    /// cached one. Odd widths split unevenly: 5 gives 3 to one anchor and 2 to the other. more8 is
    /// the tolerance for drawing a straight arrow, so ComponentScale 1 and thickness 4 give max(8,
    /// 12) = 12. With a head, thickness units are kept free at the joint.
    /// </summary>
    private void UpdateLinesBetweenStartAndEnd(int thickness = -1)
    {
        if (thickness < 0)
        {
            thickness = m_thickness;
        }
        int left = Mathf.CeilToInt(thickness / 2f);
        int right = Mathf.FloorToInt(thickness / 2f);

        Vector3 startPosition = m_StartPoint.transform.localPosition;
        Vector3 endPosition = m_EndPoint.transform.localPosition;
        Vector3 delta = endPosition - startPosition;
        int arrowCornerAreaY = 0;
        float more8 = Mathf.Max(8 * ComponentScale, thickness * 3);
        bool isNeedArrowHead = m_arrowType != Ins_StyleHelper.ArrowStyleT.NoHeads;
        if (isNeedArrowHead)
        {
            arrowCornerAreaY = thickness;
        }

        // Make more flexible horizontal&vertical decision for setting start item's rotation value.
        // With the former code, sometimes the direction indicator is showing in unexpected orientation because of the negative value.
        // (when the negative value reach to zero or above, sprite is suddenly inverted)
        m_isHorizontalFirst = IsHorizontalFirst();

        if (m_isHorizontalFirst)
        {
            bool isLeft = endPosition.x < startPosition.x;
            float startRotationZ = isLeft ? -90 : 90;
            m_StartPoint.transform.localRotation = Quaternion.AngleAxis(startRotationZ, new Vector3(0, 0, 1));
            // The start is rotated ±90 degrees toward the end's side, and its line's bottom anchor
            // reaches by the horizontal distance in that rotated frame, so dx 100 gives -100.
            m_StartLine.bottomAnchor.absolute = (int)-Mathf.Abs(delta.x);
            m_StartLine.leftAnchor.absolute = -left;
            m_StartLine.rightAnchor.absolute = right;

            // Ends within more8 vertically: the second segment is hidden and the head sits at the
            // end of the first segment, shifted by the small vertical gap, with the sign flipped
            // when heading left. Adding the thickness shortens the line for the head, so -100
            // becomes -96 at thickness 4.
            if (Vertex.FastCompare(startPosition.y, endPosition.y, more8) == 0)
            {
                m_EndLine.gameObject.SetActive(false);

                if (isNeedArrowHead)
                {
                    m_EndPoint.transform.localRotation = Quaternion.AngleAxis(startRotationZ + 180, new Vector3(0, 0, 1));
                    float targetlength = endPosition.y - startPosition.y;
                    m_EndHead.transform.localPosition = new Vector3(isLeft ? -targetlength : targetlength, 1, 0);
                    m_StartLine.bottomAnchor.absolute += arrowCornerAreaY;
                }
            }
            else
            {
                // Bent layout: the second segment turns up or down. Its top anchor leaves room at
                // the corner, and its bottom anchor spans the vertical distance.
                bool isReverse = endPosition.y < startPosition.y;
                float endRotationZ = isReverse ? 180 : 0;
                m_EndPoint.transform.localRotation = Quaternion.AngleAxis(endRotationZ, new Vector3(0, 0, 1));
                m_EndLine.topAnchor.absolute = -arrowCornerAreaY;
                m_EndLine.bottomAnchor.absolute = (int)-Mathf.Abs(delta.y);
                m_EndLine.gameObject.SetActive(true);

                m_EndHead.transform.localPosition = Vector3.zero;

                // When the end is below the start, the ceil and floor halves swap anchors,
                // mirroring the width split for the rotated segment.
                if (isReverse)
                {
                    m_EndLine.leftAnchor.absolute = -right;
                    m_EndLine.rightAnchor.absolute = left;
                }
                else
                {
                    m_EndLine.leftAnchor.absolute = -left;
                    m_EndLine.rightAnchor.absolute = right;
                }

                // The corner square sits at the far end of the second segment: |dy| 60 with
                // thickness 4 and a head gives -60 - (-4) = -56.
                m_Corner.transform.localPosition = new Vector3(0, m_EndLine.bottomAnchor.absolute - m_EndLine.topAnchor.absolute, 0);
                m_Corner.width = thickness;
                m_Corner.height = thickness;
            }
        }
        else
        {
            // Vertical-first mirror of the branch above: the start is rotated 0 or 180 degrees and
            // the first segment spans |dy|. The straight test uses x, and the bent second segment
            // turns ±90 degrees and spans |dx|.
            bool isTop = endPosition.y < startPosition.y;
            float startRotationZ = isTop ? 0 : 180;
            m_StartPoint.transform.localRotation = Quaternion.AngleAxis(startRotationZ, new Vector3(0, 0, 1));
            m_StartLine.bottomAnchor.absolute = (int)-Mathf.Abs(delta.y);
            m_StartLine.leftAnchor.absolute = -left;
            m_StartLine.rightAnchor.absolute = right;

            if (Vertex.FastCompare(startPosition.x, endPosition.x, more8) == 0)
            {
                m_EndLine.gameObject.SetActive(false);

                if (isNeedArrowHead)
                {
                    m_EndPoint.transform.localRotation = Quaternion.AngleAxis(startRotationZ + 180, new Vector3(0, 0, 1));
                    float targetlength = endPosition.x - startPosition.x;
                    m_EndHead.transform.localPosition = new Vector3(isTop ? targetlength : -targetlength, 1, 0);
                    m_StartLine.bottomAnchor.absolute += arrowCornerAreaY;
                }
            }
            else
            {
                bool isReverse = endPosition.x < startPosition.x;
                float endRotationZ = isReverse ? 90 : -90;
                m_EndPoint.transform.localRotation = Quaternion.AngleAxis(endRotationZ, new Vector3(0, 0, 1));
                m_EndLine.topAnchor.absolute = -arrowCornerAreaY;
                m_EndLine.bottomAnchor.absolute = (int)-Mathf.Abs(delta.x);
                m_EndLine.gameObject.SetActive(true);

                m_EndHead.transform.localPosition = Vector3.zero;

                if (isReverse)
                {
                    m_EndLine.leftAnchor.absolute = -right;
                    m_EndLine.rightAnchor.absolute = left;
                }
                else
                {
                    m_EndLine.leftAnchor.absolute = -left;
                    m_EndLine.rightAnchor.absolute = right;
                }

                m_Corner.transform.localPosition = new Vector3(0, m_EndLine.bottomAnchor.absolute - m_EndLine.topAnchor.absolute, 0);
                m_Corner.width = thickness;
                m_Corner.height = thickness;
            }
        }
    }

    #endregion

    #region Update

    private void UpdateSelectionState()
    {
        // The flag is cleared first; the overlay panels are then shown only while selected.
        IsNeedUpdateSelectionState = false;

        SetEnabledController(IsSelected);
    }


    #endregion
}
