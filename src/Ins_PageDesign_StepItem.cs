/*
 * Drives one step box on an NGUI page-design canvas. It sizes the box from fractional insets into
 * its parent slot, then shows the step preview, step number, part list, submodel preview, callouts
 * and rotation indicator from the step's metadata. Metadata events only raise IsNeedUpdate flags,
 * and Update drains those flags once per frame in a fixed order, with layout and depth work last.
 * The step number, part list and submodel preview sit in per-corner ordered lists that
 * _UpdateComponentPositions stacks outward from their corner, while the None list holds components
 * placed by a normalized free offset. A drag runs UpdateSnapInBounds at the start,
 * UpdateSnapInGuide on each move and OnDragEndComponent at the drop, which reorders the lists and
 * sends the whole layout through BelleMexWrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;




/// <summary>
/// Page step item ui controller.
/// </summary>
public class Ins_PageDesign_StepItem : MonoBehaviour 
{
	#region Definition of the components of the settable step item ui.
    /// <summary>
    /// Step preview.
    /// </summary>
    public Ins_PageDesign_StepItem_StepPreview m_StepPreview;

    /// <summary>
    /// Part list.
    /// </summary>
    public Ins_PageDesign_StepItem_PartList m_PartList;

    /// <summary>
    /// Submodel preview.
    /// </summary>
    public Ins_PageDesign_StepItem_SubModelPreview m_SubmodelPreview;

    /// <summary>
    /// Drag component for step rotation indicator.
    /// </summary>
    public UIEventListener m_RotationIndicatorDrag;

    /// <summary>
    /// Step number's overlay panel (= hover panel)
    /// </summary>
    public GameObject m_GameObject_StepNoOverlayPanel;

    /// <summary>
    /// Step number ui widget.
    /// </summary>
    public UIWidget m_StepNoWidget;

    /// <summary>
    /// Step number ui depth controller.
    /// </summary>
    public DepthController m_StepNoDepthContoller;

    /// <summary>
    /// Step number UI event listener
    /// </summary>
    public UIEventListener m_StepNoEventListener;

    /// <summary>
    /// Step number UI label
    /// </summary>
    public UILabel m_StepNoLabel;

    /// <summary>
    /// Submodel preview's ui widget.
    /// </summary>
    public UIWidget m_SubmodelPreviewWidget;

    /// <summary>
    /// ui overlay panel (mouse hovering is detected in this widget)
    /// </summary>
    public GameObject m_GameObject_OverlayPanel;

    /// <summary>
    /// Resize bars (ui edit widget).
    /// </summary>
    public GameObject m_GameObject_ResizeBars;

    /// <summary>
    /// Prefab instance of callout item.
    /// </summary>
    public GameObject CalloutItemPrefab;

    /// <summary>
    /// Callout item root.
    /// </summary>
    public UIWidget m_calloutsWidget;

    /// <summary>
    /// Context menu for step number here.
    /// </summary>
    public SBPopupListRoot m_PopUpListRoot_ContextMenu_StepNumber;
    #endregion

    /// <summary>
    /// The ui widget for this item.
    /// </summary>
    private UIWidget m_MainWidget;

    /// <summary>
    /// The meta data for this item.
    /// </summary>
    private Ins_PageDesign_StepItemMeta m_meta;

	/// <summary>
	/// Gets a value indicating whether this instance is step no selected.
	/// </summary>
	public bool IsStepNoSelected { get; set; }

	/// <summary>
	/// Gets or sets the parent slot.
	/// </summary>
	public Ins_PageDesign_SlotItem ParentSlot { get; set; }

	/// <summary>
	/// Gets or sets the width of the step.
	/// </summary>
	public float StepWidth { get; set; }

	/// <summary>
	/// Gets or sets the height of the step.
	/// </summary>
	public float StepHeight { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this instance is hover.
	/// </summary>
	bool IsHover { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this instance is step no hover.
	/// </summary>
	bool IsStepNoHover { get; set; }
    
    #region [SCALE] Adaptive mode in ldd2ppt.
    /// <summary>
    /// The component scale.
    /// </summary>
    private int m_componentScale = 1;

    /// <summary>
    /// Gets the component scale.
    /// </summary>
    public int ComponentScale { get { return m_componentScale; } }

    /// <summary>
    /// Sets the component scale.
    /// </summary>
    /// <param name="newScale">New scale.</param>
    public void SetComponentScale(int newScale)
    {
        // Setting the current scale again is a no-op.
        if (newScale == m_componentScale)
        {
            return;
        }
        // Only the field changes here and no IsNeedUpdate flag is raised. The new scale takes
        // effect when a later UpdateAll, step preview, part list, submodel or step number pass
        // reads m_componentScale.
        m_componentScale = newScale;
    }
    #endregion

    #region Updating
    /// <summary>
    /// Indicates whether this instance is need update all.
    /// </summary>
    private bool m_IsNeedUpdateAll = true;

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update all.
    /// </summary>
    public bool IsNeedUpdateAll { get { return m_IsNeedUpdateAll; } set { m_IsNeedUpdateAll = value; } }

    /// <summary>
    /// Indicates whether this instance is need update step preview.
    /// </summary>
    private bool m_IsNeedUpdateStepPreview = true;

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update step preview.
    /// </summary>
    public bool IsNeedUpdateStepPreview { get { return m_IsNeedUpdateStepPreview; } set { m_IsNeedUpdateStepPreview = value; } }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update step layout.
    /// </summary>
    public bool IsNeedUpdateStepLayout { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update part list all.
    /// </summary>
    public bool IsNeedUpdatePartListAll { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update step number style.
    /// </summary>
    public bool IsNeedUpdateStepNumberStyle { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update part list style.
    /// </summary>
    public bool IsNeedUpdatePartListStyle { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update sub model all.
    /// </summary>
    public bool IsNeedUpdateSubModelAll { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update sub model style.
    /// </summary>
    public bool IsNeedUpdateSubModelStyle { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update callout all.
    /// </summary>
    public bool IsNeedUpdateCalloutAll { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update callout style.
    /// </summary>
    public bool IsNeedUpdateCalloutStyle { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update rotation indicator.
    /// </summary>
    public bool IsNeedUpdateRotationIndicator { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update selection state.
    /// </summary>
    public bool IsNeedUpdateSelectionState { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is need update component depth.
    /// </summary>
    public bool IsNeedUpdateComponentDepth { get; set; }
    #endregion

    #region Rendering
    /// <summary>
    /// Backing value for IsForRendering. When it is true, UpdateSelection and
    /// HandleSelectingComponentChanged leave the hover and selection overlays and flags untouched.
    /// </summary>
    private bool m_isForRendering;
    /// <summary>
    /// Gets or sets a value indicating whether this instance is for rendering.
    /// </summary>
    /// <value><c>true</c> if this instance is for rendering; otherwise, <c>false</c>.</value>
    public bool IsForRendering
    {
        get { return m_isForRendering; }
        set
        {
            m_isForRendering = value;
            // The step preview keeps its own copy of the flag, so it is forwarded at once. The
            // part list, submodel preview and callouts receive the flag only when their Update
            // methods run.
            m_StepPreview.IsForRendering = value;
        }
    }
    #endregion

    /// <summary>
    /// Sets the step item meta.
    /// </summary>
    /// <value>The step item meta.</value>
	public Ins_PageDesign_StepItemMeta StepItemMeta {
		get { return m_meta; }
		set
        {
			// Assigning the same metadata again returns early, so it does not force a full rebuild
			// on the next frame.
			if (m_meta == value)
            {
				return;
            }

			// Handlers must come off the old metadata before the field changes, because
			// RemoveEventHander works on m_meta. Otherwise the old object would keep raising flags
			// on this item.
			RemoveEventHander();
			m_meta = value;
			AddEventHandler();
			// Every component depends on the metadata, so the next Update runs UpdateAll.
			IsNeedUpdateAll = true;
		}
	}

    /// <summary>
    /// Adds the event handler.
    /// </summary>
    private void AddEventHandler()
    {
        // With no metadata there is nothing to subscribe to. The setter and Start can both reach
        // this state.
        if (m_meta == null)
        {
            return;
        }
        // Each metadata event maps to one IsNeedUpdate flag, and Update consumes that flag on the
        // next frame instead of working inside the event.
        m_meta.onChanged += HandleChanged;
        m_meta.onChangedComponentDepth += this.HandleComponentDepthChanged;
        m_meta.onChangedStepPreview += HandleChangedStepPreview;
        m_meta.onChangedStepLayout += HandleChangedStepLayout;
        m_meta.onChangedStepNumberStyle += HandleChangedStepNumberStyle;
        m_meta.onChangedPartListStyle += HandleChangedPartList;
        m_meta.onChangedPartList += HandleChangedPartList;
        m_meta.onChangedSubModelStyle += HandleChangedSubModelStyle;
        m_meta.onChangedSubModel += HandleChangedSubModelAll;
        m_meta.onSelectionStateChanged += HandleChangedSelectionState;
    }

    /// <summary>
    /// Removes the event hander.
    /// </summary>
    private void RemoveEventHander()
    {
        if (m_meta == null)
        {
            return;
        }
        // Must remove exactly the handlers that AddEventHandler added. The StepItemMeta setter and
        // OnDestroy both rely on the two lists matching.
        m_meta.onChanged -= HandleChanged;
        m_meta.onChangedComponentDepth -= this.HandleComponentDepthChanged;
        m_meta.onChangedStepPreview -= HandleChangedStepPreview;
        m_meta.onChangedStepLayout -= HandleChangedStepLayout;
        m_meta.onChangedStepNumberStyle -= HandleChangedStepNumberStyle;
        m_meta.onChangedPartListStyle -= HandleChangedPartList;
        m_meta.onChangedPartList -= HandleChangedPartList;
        m_meta.onChangedSubModelStyle -= HandleChangedSubModelStyle;
        m_meta.onChangedSubModel -= HandleChangedSubModelAll;
        m_meta.onSelectionStateChanged -= HandleChangedSelectionState;
    }

    /// <summary>
    /// Handles the changed.
    /// </summary>
    private void HandleChanged()
    {
        // A coarse change. On the next frame UpdateAll resets the size and every component.
        IsNeedUpdateAll = true;
    }

    /// <summary>
    /// Handles the component depth changed.
    /// </summary>
    private void HandleComponentDepthChanged()
    {
        // Triggers only the depth block at the end of Update, which copies the four stored depths
        // into their DepthControllers.
        IsNeedUpdateComponentDepth = true;
    }

    /// <summary>
    /// Handles the changed step preview.
    /// </summary>
    private void HandleChangedStepPreview()
    {
        IsNeedUpdateStepPreview = true;
    }

    /// <summary>
    /// Handles the changed step layout.
    /// </summary>
    private void HandleChangedStepLayout()
    {
        IsNeedUpdateStepLayout = true;
    }

    /// <summary>
    /// Handles the changed step number style.
    /// </summary>
    private void HandleChangedStepNumberStyle()
    {
        IsNeedUpdateStepNumberStyle = true;
    }

    /// <summary>
    /// Handles the changed part list style.
    /// </summary>
    private void HandleChangedPartListStyle()
    {
        IsNeedUpdatePartListStyle = true;
    }
    
    /// <summary>
    /// Handles the changed part list.
    /// </summary>
    private void HandleChangedPartList()
    {
        IsNeedUpdatePartListAll = true;
    }

    /// <summary>
    /// Handles the changed sub model all.
    /// </summary>
    private void HandleChangedSubModelAll()
    {
        IsNeedUpdateSubModelAll = true;
    }

    /// <summary>
    /// Handles the changed sub model style.
    /// </summary>
    private void HandleChangedSubModelStyle()
    {
        IsNeedUpdateSubModelStyle = true;
    }
    
    /// <summary>
    /// Handles the changed callout all.
    /// </summary>
    private void HandleChangedCalloutAll()
    {
        IsNeedUpdateCalloutAll = true;
    }

    /// <summary>
    /// Handles the changed callout style.
    /// </summary>
    private void HandleChangedCalloutStyle()
    {
        IsNeedUpdateCalloutStyle = true;
    }

    /// <summary>
    /// Handles the changed selection state.
    /// </summary>
    private void HandleChangedSelectionState()
    {
        IsNeedUpdateSelectionState = true;
    }

    /// <summary>
    /// Handles the changed rotation indicator.
    /// </summary>
    private void HandleChangedRotationIndicator()
    {
        IsNeedUpdateRotationIndicator = true;
    }

    /// <summary>
    /// Raises the hover event.
    /// </summary>
    /// <param name="isOver">If set to <c>true</c> the pointer is over this item.</param>
    private void OnHover(bool isOver)
    {
        // Called through NGUI's hover message on this object's collider. The raised flag makes the
        // next Update run UpdateSelection, which reads IsHover to show or hide the overlay.
        IsNeedUpdateSelectionState = true;
        IsHover = isOver;
    }

    /// <summary>
    /// Raises the click event.
    /// </summary>
    private void OnClick()
    {
        // Selects this step's preview component in the current page view. IsSelected itself is set
        // later by HandleSelectingComponentChanged, which listens to the page view's change event.
        Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.StepPrview, null);
    }

    #region Drawing
    /// <summary>
    /// Record the input position of dragging component.
    /// </summary>
    private Vector3 m_dragStartPosition;

    #region Snap-In component at corner.

    /// <summary>
    /// Selected step component.
    /// </summary>
    private UIWidget m_selectedSnappableStepComponent;

    /// <summary>
    /// Gets the selected component.
    /// </summary>
    public UIWidget SelectedComponent { get { return m_selectedSnappableStepComponent; } }

    /// <summary>
    /// Snap-in target step component.
    /// </summary>
    private UIWidget m_snapInTarget;

    /// <summary>
    /// Snap-in direction.
    /// </summary>
    private Ins_StepItem_DirectionT m_snapInDirection;

    /// <summary>
    /// Snap-in guide overlay panel
    /// </summary>
    public GameObject m_GameObject_OverlayPanelForSnapInGuide;
     
    /// <summary>
    /// The snap in guide.
    /// </summary>
    private UISprite m_snapInGuide;
    #endregion

    /// <summary>
    /// The snappable step component widgets.
    /// </summary>
    private Dictionary<Ins_StepItem_ComponentT, UIWidget> m_snappableStepComponentWidgets = new Dictionary<Ins_StepItem_ComponentT, UIWidget>();
    
    /// <summary>
    /// The layout info dictionary.
    /// </summary>
    private Dictionary<UIWidget, ComponentLayoutItem> m_layoutInfoDict = new Dictionary<UIWidget, ComponentLayoutItem>();

    /// <summary>
    /// The layout infos per corner.
    /// </summary>
    private Dictionary<Ins_StepItem_CornerT, List<ComponentLayoutItem>> m_layoutInfosPerCorner = new Dictionary<Ins_StepItem_CornerT, List<ComponentLayoutItem>>();

    /// <summary>
    /// Snap-in get corner for new layout component.
    /// </summary>
    private Ins_StepItem_CornerT m_snapInCorner = Ins_StepItem_CornerT.None;

    /// <summary>
    /// The snap in corners.
    /// </summary>
    private List<UIWidget> m_snapInCorners = new List<UIWidget>();

    /// <summary>
    /// The accum bounds per corner.
    /// </summary>
    private Dictionary<Ins_StepItem_CornerT, Bounds> m_accumBoundsPerCorner = new Dictionary<Ins_StepItem_CornerT, Bounds>();

    /// <summary>
    /// Pairs a snappable widget with its last measured bounds, relative to this item's transform,
    /// and a private copy of its layout element. Drags edit cachedData, and the slot data changes
    /// only when UpdateSnapIn sends a full copy of all corners.
    /// </summary>
    public class ComponentLayoutItem
    {
        public UIWidget widget;
        public Bounds bounds;
        public Ins_StepItem_LayoutElemData cachedData;
    }

    /// <summary>
    /// Init snap-in UI here.
    /// </summary>
    private void InitLayoutSnapIn()
    {
        // Clears the marker list before refilling it so that it holds exactly the four corner
        // markers.
        m_snapInCorners.Clear();

        Transform tsfSnapInGuide = m_GameObject_OverlayPanelForSnapInGuide.transform.Find("SnapInGuide"); 
        m_snapInGuide = tsfSnapInGuide.GetComponent<UISprite>();
        m_snapInGuide.gameObject.SetActive(false);

        Transform tsfSnapInCorners = m_GameObject_OverlayPanelForSnapInGuide.transform.Find("Corners");
        // The add order LeftTop, LeftBottom, RightTop, RightBottom matters. GetSnapInTargetCorner,
        // ShowSnapInCorner and HideSnapInCorner all treat list index i as the corner value
        // (int)corner, so this order must match the enum's values.
        m_snapInCorners.Add(tsfSnapInCorners.Find("LeftTop").GetComponent<UIWidget>());
        m_snapInCorners.Add(tsfSnapInCorners.Find("LeftBottom").GetComponent<UIWidget>());
        m_snapInCorners.Add(tsfSnapInCorners.Find("RightTop").GetComponent<UIWidget>());
        m_snapInCorners.Add(tsfSnapInCorners.Find("RightBottom").GetComponent<UIWidget>());
        // The Corners container stays active while each marker starts hidden. ShowSnapInCorner
        // later turns on one marker, and the whole guide's visibility is driven by the overlay
        // panel.
        tsfSnapInCorners.gameObject.SetActive(true);

        foreach (var widgetTemp in m_snapInCorners)
        {
            widgetTemp.gameObject.SetActive(false);
        }
        
        // No component is selected until a click or drag start on a snappable widget.
        m_selectedSnappableStepComponent = null;

        // Init the layout infos per corner
        foreach (var it in Enum.GetValues(typeof(Ins_StepItem_CornerT)))
        {
            // Every enum value, None included, gets a list before ReloadStepLayoutData runs,
            // because it clears and fills these lists by key. The None list holds freely placed
            // components.
            m_layoutInfosPerCorner[(Ins_StepItem_CornerT)it] = new List<ComponentLayoutItem>();
        }

        // Must run after the per-corner lists exist, and before the hooks below, which attach only
        // to widgets that already have layout info.
        ReloadStepLayoutData();
        foreach (var kvp in m_snappableStepComponentWidgets)
        {
            ComponentLayoutItem layout;
            var widget = kvp.Value;
            var eventListener = widget.GetComponent<UIEventListener>();
            // Only widgets present in the layout at this point get drag hooks. A widget that
            // ReloadStepLayoutData skips now, such as a submodel preview on a step not marked for
            // submodel preview, stays without them.
            if (!m_layoutInfoDict.TryGetValue(widget, out layout))
            {
                continue;
            }

            // The closures capture the layout item from this first load. Later reloads create new
            // item objects, but SetSelectedSnappableComponent only reads layout.widget, which is
            // the same widget, so the captured item still selects the right component.
            eventListener.onClick += delegate (GameObject obj)
            {
                SetSelectedSnappableComponent(layout);
            };

            // A drag start selects the component, records its start position, and then measures
            // every other component and their union per corner once. The per-move checks then work
            // against fixed targets.
            eventListener.onDragStart += delegate (GameObject obj)
            {
                var selectedComponent = obj.GetComponent<UIWidget>();
                this.SetSelectedSnappableComponent(layout);
                this.UpdateSnapInBounds(selectedComponent);
            };

            eventListener.onDrag += delegate (GameObject obj, Vector2 state)
            {
                // Recomputes the target on every pointer move. forced stays false here, so a drop
                // far from any component or corner zone yields no target.
                this.UpdateSnapInGuide();
            };

            eventListener.onDragEnd += delegate (GameObject obj)
            {
                // The drop is committed or reverted before the guide line and the corner marker
                // are hidden.
                this.OnDragEndComponent();
                this.HideSnapInCorner();
                this.HideSnapInGuide();
            };
        }
    }

    /// <summary>
    /// Reloads the step layout data.
    /// </summary>
    private void ReloadStepLayoutData()
    {
        // Rebuilds both indexes from the slot's current layout data. Clearing the lists instead of
        // replacing them keeps the per-corner keys created in InitLayoutSnapIn.
        m_layoutInfoDict.Clear();
        foreach (var key in m_layoutInfosPerCorner.Keys)
        {
            m_layoutInfosPerCorner[key].Clear();
        }

        // With no metadata the layout stays empty, so snapping and positioning have nothing to act
        // on.
        if (this.StepItemMeta == null)
        {
            return;
        }

        Ins_StepItemData stepItemData = this.StepItemMeta.ContentsItemData as Ins_StepItemData;
        // The layout comes from the parent slot's data, not from the step itself. List order
        // within a corner is the stacking order that _UpdateComponentPositions uses.
        Ins_StepItem_LayoutData currentLayoutData = stepItemData.ParentSlotItemData.GetApplyingStepLayoutData();

        foreach (var it in Enum.GetValues(typeof(Ins_StepItem_CornerT)))
        {
            Ins_StepItem_CornerT cornerType = (Ins_StepItem_CornerT)it;
            List<Ins_StepItem_LayoutElemData> elemList = currentLayoutData.GetElemList(cornerType);

            for (int i = 0; i < elemList.Count; i++)
            {
                Ins_StepItem_ComponentT stepComponentTypeTemp = elemList[i].stepComponentType;
                UIWidget widgetTemp;
                // Element types without a widget registered in Start are ignored.
                if (!m_snappableStepComponentWidgets.TryGetValue(stepComponentTypeTemp, out widgetTemp))
                {
                    continue;
                }

                // A submodel preview element is dropped unless the step is marked for submodel
                // preview. Its widget then has no layout entry and the corner code never positions
                // it.
                if (stepComponentTypeTemp == Ins_StepItem_ComponentT.SubModelPreview && !stepItemData.IsStepForSubmodelPreview)
                {
                    continue;
                }

                ComponentLayoutItem layout = new ComponentLayoutItem();
                // Copied so that drags can edit cachedData freely; the slot's data changes only
                // through the wrapper call at the end of UpdateSnapIn.
                layout.cachedData = new Ins_StepItem_LayoutElemData(elemList[i]);
                layout.widget = m_snappableStepComponentWidgets[elemList[i].stepComponentType];
                layout.bounds = layout.widget.CalculateBounds(this.transform);
                m_layoutInfosPerCorner[cornerType].Add(layout);
                // Add throws if the widget is already present, so each component type may appear
                // only once across all corners of the layout data.
                m_layoutInfoDict.Add(widgetTemp, layout);
            }
        }
    }

    /// <summary>
    /// Indicates whether this instance is judged as selected.
    /// </summary>
    private bool m_IsSelected;
    /// <summary>
    /// Gets or sets a value indicating whether this instance is selected.
    /// </summary>
    public bool IsSelected
    {
        get { return m_IsSelected; }
        set { m_IsSelected = value; }
    }

    /// <summary>
    /// Updates the snap in bounds.
    /// </summary>
    /// <param name="selectedComponent">Selected component.</param>
    private void UpdateSnapInBounds(UIWidget selectedComponent)
    {
        // Rebuilt on each drag start. For each corner it holds the union of the bounds of that
        // corner's components other than the dragged one. Example: LeftTop components spanning x
        // 0..100, y -40..0 and x 0..60, y -80..-40 give a LeftTop union of x 0..100, y -80..0. A
        // corner holding only the dragged component gets no entry.
        this.m_accumBoundsPerCorner.Clear();

        foreach (var kvp in m_layoutInfoDict)
        {
            if (kvp.Key == selectedComponent)
            {
                continue;
            }

            var layout = kvp.Value;
            // Bounds are measured again because positions may have changed since the last reload.
            // The dragged widget was skipped above, since its bounds follow the pointer.
            layout.bounds = kvp.Key.CalculateBounds(this.transform);

            var bounds = layout.bounds;
            var corner = layout.cachedData.snapIn;

            Bounds accumBounds;
            if (m_accumBoundsPerCorner.TryGetValue(corner, out accumBounds))
            {
                // Bounds is a struct, so the enlarged copy must be written back into the
                // dictionary.
                accumBounds.Encapsulate(bounds);
                m_accumBoundsPerCorner[corner] = accumBounds;
            }
            else
            {
                m_accumBoundsPerCorner[corner] = bounds;
            }
        }
    }

    /// <summary>
    /// Sets the selected snappable component.
    /// </summary>
    /// <param name="layout">Layout.</param>
    private void SetSelectedSnappableComponent(ComponentLayoutItem layout)
    {
        var widget = layout.widget;
        // Called on both click and drag start, so a plain click also makes this widget the current
        // snap subject.
        m_selectedSnappableStepComponent = widget;

        // Any earlier target is forgotten, so a drop without a fresh result from UpdateSnapInGuide
        // reverts.
        m_snapInTarget = null;
        m_snapInCorner = Ins_StepItem_CornerT.None;

        if (m_selectedSnappableStepComponent != null)
        {
            // Saved so that OnDragEndComponent or UpdateSnapIn can put the widget back when the
            // drop has no target or changes nothing.
            m_dragStartPosition = m_selectedSnappableStepComponent.transform.localPosition;
        }
    }

    /// <summary>
    /// Gets the step item corner.
    /// </summary>
    /// <returns>The step item corner.</returns>
    /// <param name="widget">Widget.</param>
    public Ins_StepItem_CornerT GetStepItemCorner(UIWidget widget)
    {
        ComponentLayoutItem layout;
        // Reports where a component is docked. Widgets that are not in the layout, or were skipped
        // on load, report None.
        if (m_layoutInfoDict.TryGetValue(widget, out layout))
        {
            return layout.cachedData.snapIn;
        }
        else
        {
            return Ins_StepItem_CornerT.None;
        }
    }

    /// <summary>
    /// Gets the bounds corner position.
    /// </summary>
    /// <returns>The bounds corner position.</returns>
    /// <param name="bounds">Bounds.</param>
    /// <param name="cornerType">Corner type.</param>
    private Vector2 GetBoundsCornerPosition(Bounds bounds, Ins_StepItem_CornerT cornerType)
    {
        // Sentinel returned for None or any other value, far outside normal canvas coordinates.
        // The only caller passes list indices cast to corners.
        Vector2 position = new Vector2(-10000f, -10000f);
        switch (cornerType)
        {
            case Ins_StepItem_CornerT.LeftTop:
                position = new Vector2(bounds.min.x, bounds.max.y);
                break;
            case Ins_StepItem_CornerT.LeftBottom:
                position = bounds.min;
                break;
            case Ins_StepItem_CornerT.RightTop:
                position = new Vector2(bounds.max.x, bounds.max.y);
                break;
            case Ins_StepItem_CornerT.RightBottom:
                position = new Vector2(bounds.max.x, bounds.min.y);
                break;
            default:
                break;
        }

        return position;
    }

    /// <summary>
    /// Gets the snap in target corner.
    /// </summary>
    /// <returns>The snap in target corner.</returns>
    /// <param name="bounds">Bounds.</param>
    /// <param name="forced">If set to <c>true</c> forced.</param>
    private Ins_StepItem_CornerT GetSnapInTargetCorner(Bounds bounds, bool forced)
    {
        // Picks the corner whose hot zone touches the dragged bounds. Each zone is one third of
        // this widget's width and height, placed inside the corner. Example: for bounds x 0..300,
        // y 0..600 the zone is 100 by 200, and the LeftTop zone spans x 0..100, y 400..600. The
        // first overlapping corner in list order wins.
        Rect rectA = new Rect(bounds.min, bounds.size);
        for (int i = 0; i < m_snapInCorners.Count; i++)
        {
            var corner = (Ins_StepItem_CornerT)i;
            Bounds boundsThis = this.GetComponent<UIWidget>().CalculateBounds();
            Vector2 posThis = GetBoundsCornerPosition(boundsThis, corner);
            Vector2 sizeThis = boundsThis.size / 3f; 

            Rect rectButton = new Rect();
            switch ((Ins_StepItem_CornerT)i)
            {
                case Ins_StepItem_CornerT.LeftTop:
                    rectButton = new Rect(posThis - new Vector2(0f, sizeThis.y), sizeThis);
                    break;
                case Ins_StepItem_CornerT.LeftBottom:
                    rectButton = new Rect(posThis, sizeThis);
                    break;
                case Ins_StepItem_CornerT.RightTop:
                    rectButton = new Rect(posThis - sizeThis, sizeThis);
                    break;
                case Ins_StepItem_CornerT.RightBottom:
                    rectButton = new Rect(posThis - new Vector2(sizeThis.x, 0f), sizeThis);
                    break;
            }

            if (rectButton.Overlaps(rectA))
            {
                return (Ins_StepItem_CornerT)i;
            }
        }

        // When forced and no zone is hit, the corner with the smallest distance between matching
        // corners of the two boxes wins, for example the dragged box's top-left against this box's
        // top-left. Ties keep the earlier corner.
        if (forced)
        {
            // Find the mininum distance corner
            float minimumDistance = -1f;
            Ins_StepItem_CornerT minimumDistanceCorner = Ins_StepItem_CornerT.LeftTop;
            for (int i = 0; i < m_snapInCorners.Count; i++)
            {
                var corner = (Ins_StepItem_CornerT)i;
                Bounds boundsThis = this.GetComponent<UIWidget>().CalculateBounds();
                Vector2 posThis = GetBoundsCornerPosition(boundsThis, corner);
                Vector2 posOther = GetBoundsCornerPosition(bounds, corner);

                var distance = Vector2.Distance(posThis, posOther);
                if (minimumDistance < 0f)
                {
                    minimumDistance = distance;
                    minimumDistanceCorner = corner;
                }
                else
                {
                    if (minimumDistance > distance)
                    {
                        minimumDistance = distance;
                        minimumDistanceCorner = corner;
                    }
                }
            }

            // Only the forced path logs its choice.
            Debug.Log("forced " + minimumDistanceCorner);
            return minimumDistanceCorner;
        }

        // An unforced miss returns None, which UpdateSnapInGuide treats as no corner target.
        return Ins_StepItem_CornerT.None;
    }

    /// <summary>
    /// Gets the bound relation.
    /// </summary>
    /// <returns>The bound relation.</returns>
    /// <param name="bounds1">Bounds1.</param>
    /// <param name="bounds2">Bounds2.</param>
    /// <param name="threshold">Threshold.</param>
    private bool GetBoundsRelation(
        Bounds bounds1, Bounds bounds2, float threshold,
        out Ins_StepItem_DirectionT direction, out float distance, out bool overlapped)
    {
        // Relates the dragged box (bounds2) to another component's box (bounds1). Gaps are signed:
        // distY is positive when bounds2 lies fully above, negative when fully below, and left at
        // zero with yOverlapped set when the y ranges meet. distX works the same way for right and
        // left. overlapped is true only when both ranges meet.
        direction = Ins_StepItem_DirectionT.Left;
        distance = 0f;

        float distY = 0f;
        float distX = 0f;

        bool yOverlapped = false;
        bool xOverlapped = false;

        if (bounds2.min.y > bounds1.max.y)
        {
            distY = bounds2.min.y - bounds1.max.y;
        }
        else if (bounds2.max.y < bounds1.min.y)
        {
            distY = bounds2.max.y - bounds1.min.y;
        }
        else
        {
            yOverlapped = true;
        }

        if (bounds2.min.x > bounds1.max.x)
        {
            distX = bounds2.min.x - bounds1.max.x;
        }
        else if (bounds2.max.x < bounds1.min.x)
        {
            distX = bounds2.max.x - bounds1.min.x;
        }
        else
        {
            xOverlapped = true;
        }

        overlapped = xOverlapped && yOverlapped;
        // With a non-negative threshold, a gap larger than the threshold on any separated axis
        // ends the test early with false. A negative threshold disables every distance check,
        // including the one at the end.
        if (threshold >= 0f)
        {
            if ((!xOverlapped && Mathf.Abs(distX) > threshold) || (!yOverlapped && Mathf.Abs(distY) > threshold))
            {
                return false;
            }
        }

        // Separated on one axis only, so the gap on that axis gives the side. Example: bounds1 x
        // 0..100, y 0..50 and bounds2 x 120..200, y 10..40 overlap in y with distX 20, so the
        // result is Right with distance 20.
        if (yOverlapped && (!xOverlapped))
        {
            direction = (distX > 0) ? Ins_StepItem_DirectionT.Right : Ins_StepItem_DirectionT.Left;
            distance = distX;

            return true;
        }
        else if ((!yOverlapped) && xOverlapped)
        {
            direction = (distY > 0) ? Ins_StepItem_DirectionT.Top : Ins_StepItem_DirectionT.Bottom;
            distance = distY;
            return true;
        }
        else if (!(yOverlapped || xOverlapped))
        {
            // Choose closer one
            if (Mathf.Abs(distY) < Mathf.Abs(distX))
            {
                // Separated on both axes: when the y gap is the smaller one, the x gap sets the
                // side and the distance, otherwise the y gap does. Example: distX 30 and distY -10
                // give Right with distance 30.
                direction = (distX > 0) ? Ins_StepItem_DirectionT.Right : Ins_StepItem_DirectionT.Left;
                distance = distX;
            }
            else
            {
                direction = (distY > 0) ? Ins_StepItem_DirectionT.Top : Ins_StepItem_DirectionT.Bottom;
                distance = distY;
            }

            return true;
        }

        // Both ranges overlap, so the side comes from the closest of eight edge pairs, tested y
        // pairs first and then x pairs, with strict less-than keeping the earlier pair on ties.
        // Example: bounds1 x 0..100, y 0..50 and bounds2 x 30..70, y 45..90 make minpoint2.y minus
        // maxpoint1.y (5) the smallest, so the result is Top with distance 5. The distance here is
        // never negative.
        var minpoint1 = bounds1.min;
        var maxpoint1 = bounds1.max;
        var minpoint2 = bounds2.min;
        var maxpoint2 = bounds2.max;

        float minDistance = Mathf.Abs(maxpoint2.y - maxpoint1.y);
        Ins_StepItem_DirectionT minDistDirection = Ins_StepItem_DirectionT.Top;

        float dist = Mathf.Abs(maxpoint2.y - minpoint1.y);
        if (dist < minDistance)
        {
            minDistance = dist;
            minDistDirection = Ins_StepItem_DirectionT.Bottom;
        }

        dist = Mathf.Abs(minpoint2.y - maxpoint1.y);
        if (dist < minDistance)
        {
            minDistance = dist;
            minDistDirection = Ins_StepItem_DirectionT.Top;
        }

        dist = Mathf.Abs(minpoint2.y - minpoint1.y);
        if (dist < minDistance)
        {
            minDistance = dist;
            minDistDirection = Ins_StepItem_DirectionT.Bottom;
        }

        dist = Mathf.Abs(maxpoint2.x - maxpoint1.x);
        if (dist < minDistance)
        {
            minDistance = dist;
            minDistDirection = Ins_StepItem_DirectionT.Right;
        }

        dist = Mathf.Abs(maxpoint2.x - minpoint1.x);
        if (dist < minDistance)
        {
            minDistance = dist;
            minDistDirection = Ins_StepItem_DirectionT.Left;
        }

        dist = Mathf.Abs(minpoint2.x - maxpoint1.x);
        if (dist < minDistance)
        {
            minDistance = dist;
            minDistDirection = Ins_StepItem_DirectionT.Right;
        }

        dist = Mathf.Abs(minpoint2.x - minpoint1.x);
        if (dist < minDistance)
        {
            minDistance = dist;
            minDistDirection = Ins_StepItem_DirectionT.Left;
        }

        direction = minDistDirection;
        distance = minDistance;

        // A side-by-side result is rejected when the two widths together exceed this step's width,
        // and a stacked result when the two heights exceed its height. Example: widths 120 and 100
        // in a 200-wide step fail a Left or Right snap.
        if (direction == Ins_StepItem_DirectionT.Left || direction == Ins_StepItem_DirectionT.Right)
        {
            if (m_MainWidget.width < (bounds1.extents.x + bounds2.extents.x) * 2f)
            {
                return false;
            }
        }
        else if (direction == Ins_StepItem_DirectionT.Top || direction == Ins_StepItem_DirectionT.Bottom)
        {
            if ((bounds1.extents.y + bounds2.extents.y) * 2f > m_MainWidget.height)
            {
                return false;
            }
        }

        // Only the overlapping case reaches this final threshold check; the separated cases have
        // already returned.
        if (threshold >= 0f)
        {
            return distance <= threshold;
        }

        return true;
    }

    /// <summary>
    /// Updates the snap in guide.
    /// </summary>
    /// <param name="forced">If set to <c>true</c> forced.</param>
    private void UpdateSnapInGuide(bool forced = false)
    {
        // Needs a selected component that has layout info, which the drag-start handler provides.
        // The dragged item's stored bounds are refreshed so that the dimension checks below use
        // its current size.
        ComponentLayoutItem selectedLayout = m_layoutInfoDict[m_selectedSnappableStepComponent];
        Bounds sizeBound = m_selectedSnappableStepComponent.CalculateBounds(transform);
        selectedLayout.bounds = sizeBound;

        // Only components within 64 units of the dragged box count. The closest one by absolute
        // distance becomes the target, its side gives the direction, and its corner becomes the
        // destination.
        float threshold = 64f;
        float minimumDistance = threshold;

        ComponentLayoutItem minDistCompLayout = null;
        Ins_StepItem_DirectionT direction = Ins_StepItem_DirectionT.Left;

        bool existOverlaps = false;
        bool found = false;
        bool areAllOfOverlapsInvalid = false;
        bool logging = false;
        foreach (var kvp in m_layoutInfoDict)
        {
            UIWidget widget = kvp.Key;
            if (widget == m_selectedSnappableStepComponent)
            {
                continue;
            }

            var layout = kvp.Value;
            Ins_StepItem_DirectionT dirTemp;
            float distTemp;
            bool overlapped = false;
            bool inRange = GetBoundsRelation(layout.bounds, sizeBound, threshold, out dirTemp, out distTemp, out overlapped);

            // Overlaps are remembered even for components rejected as out of range or too large,
            // so any overlap blocks the corner fallback below.
            if (overlapped)
            {
                existOverlaps = overlapped;
            }

            if (!inRange)
            {
                continue;
            }

            if (Mathf.Abs(distTemp) < minimumDistance)
            {
                found = true;
                minimumDistance = Mathf.Abs(distTemp);
                direction = dirTemp;
                minDistCompLayout = layout;
            }
        }

        if (found)
        {
            // Check layout dimension valid
            int dimension = 0;
            // For a horizontal snap the target corner's row is the first item plus every
            // non-vertical item. The dragged width is added unless it is already in that row,
            // meaning the same corner and horizontal. Example: widths 100 (first), 80 (horizontal)
            // and 60 (vertical) give 180, and a 50-wide component from another corner makes 230,
            // which fails in a 200-wide step.
            if (direction == Ins_StepItem_DirectionT.Left || direction == Ins_StepItem_DirectionT.Right)
            {
                for (int i = 0; i < this.m_layoutInfosPerCorner[minDistCompLayout.cachedData.snapIn].Count; i++)
                {
                    var layout = this.m_layoutInfosPerCorner[minDistCompLayout.cachedData.snapIn][i];
                    if (i == 0 || !layout.cachedData.isVertical)
                    {
                        dimension += (int)layout.bounds.extents.x * 2;
                    }
                }

                if (minDistCompLayout.cachedData.snapIn != m_layoutInfoDict[m_selectedSnappableStepComponent].cachedData.snapIn ||
                    m_layoutInfoDict[m_selectedSnappableStepComponent].cachedData.isVertical)
                {
                    dimension += (int)sizeBound.extents.x * 2;
                }

                if (dimension > m_MainWidget.width)
                {
                    found = false;
                }
            }
            else
            {
                // A vertical snap mirrors this with heights: the first item and every vertical
                // item form the column, and the dragged height is added unless it is already a
                // vertical member of the same corner.
                for (int i = 0; i < this.m_layoutInfosPerCorner[minDistCompLayout.cachedData.snapIn].Count; i++)
                {
                    var layout = this.m_layoutInfosPerCorner[minDistCompLayout.cachedData.snapIn][i];
                    if (i == 0 || layout.cachedData.isVertical)
                    {
                        dimension += (int)layout.bounds.extents.y * 2;
                    }
                }

                if (minDistCompLayout.cachedData.snapIn != m_layoutInfoDict[m_selectedSnappableStepComponent].cachedData.snapIn ||
                    !m_layoutInfoDict[m_selectedSnappableStepComponent].cachedData.isVertical)
                {
                    dimension += (int)sizeBound.extents.y * 2;
                }

                if (dimension > m_MainWidget.height)
                {
                    found = false;
                }
            }
        }

        if (found)
        {
            // A found target is stored for OnDragEndComponent, and the guide line is drawn along
            // that target's chosen side.
            m_snapInTarget = minDistCompLayout.widget;
            m_snapInDirection = direction;
            m_snapInCorner = minDistCompLayout.cachedData.snapIn;

            if (logging)
            {
                Debug.Log("[SNAP-IN] 1 target comp " + minDistCompLayout.cachedData.stepComponentType + " " + minDistCompLayout.bounds);
            }

            ShowSnapInGuide(direction, minDistCompLayout.bounds);
        }
        else
        {
            // With nothing in range, an overlap with any other component cancels snapping
            // outright. With no overlap, the drop position is tested against the corner zones
            // instead.
            if (existOverlaps)
            {
                if (logging)
                {
                    Debug.Log("[SNAP-IN] 2 existOverlaps but all of them are invalid");
                }
                areAllOfOverlapsInvalid = true;
            }
            else
            {
                Ins_StepItem_CornerT corner = this.GetSnapInTargetCorner(sizeBound, forced);
                if (corner == Ins_StepItem_CornerT.None)
                {
                    if (logging)
                    {
                        Debug.Log("[SNAP-IN] 3 not snappable to any corner");
                    }
                    areAllOfOverlapsInvalid = true;
                }
                else if (corner == selectedLayout.cachedData.snapIn && this.m_layoutInfosPerCorner[corner].Count == 1)
                {
                    if (logging)
                    {
                        Debug.Log("[SNAP-IN] 4 snap in to the orig corner and itself was the only component on the corner");
                    }
                    // Dropping back into a corner that the component already holds alone keeps it
                    // there with no reference item. UpdateSnapIn then places it first in that
                    // corner's list.
                    m_snapInTarget = null;
                    m_snapInCorner = corner;
                    ShowSnapInCorner(corner);
                }
                else
                {
                    if (logging)
                    {
                        Debug.Log("[SNAP-IN] 5 target corner" + corner);
                    }
                    if (this.m_layoutInfosPerCorner[corner].Count == 0)
                    {
                        if (logging)
                        {
                            Debug.Log("[SNAP-IN] 5-1 target corner" + corner);
                        }
                        // An empty corner accepts the component with no reference item, and only
                        // that corner's marker is shown.
                        m_snapInTarget = null;
                        m_snapInCorner = corner;
                        ShowSnapInCorner(corner);
                    }
                    else
                    {
                        // In an occupied corner the dragged box is compared with the union of the
                        // corner's other components, gathered at drag start. A side counts only
                        // when the box reaches past that side of the union, and the side with the
                        // smallest overshoot wins. Example: union x 0..200, y 0..100 and box x
                        // -30..20, y 40..60 give Left with 30, since only the box's left edge
                        // passes the union.
                        var accumBounds = this.m_accumBoundsPerCorner[corner];
                        int accumDirection = -1;
                        float accumDist = float.MaxValue;
                        float temp = 0f;

                        // Left?
                        if (sizeBound.max.x <= accumBounds.min.x)
                        {    
                            temp = sizeBound.max.x - accumBounds.min.x;
                        }
                        else
                        {
                            temp = sizeBound.min.x - accumBounds.min.x;
                        }

                        if (temp <= 0f)
                        {
                            accumDirection = (int)Ins_StepItem_DirectionT.Left;
                            accumDist = Mathf.Abs(temp);
                        }

                        // Right?
                        if (sizeBound.min.x >= accumBounds.max.x)
                        {
                            temp = sizeBound.min.x - accumBounds.max.x;
                        }
                        else
                        {
                            temp = sizeBound.max.x - accumBounds.max.x;
                        }
                        
                        if (temp >= 0f)
                        {
                            if (accumDirection < 0 || Mathf.Abs(temp) < accumDist)
                            {
                                accumDirection = (int)Ins_StepItem_DirectionT.Right;
                                accumDist = Mathf.Abs(temp);
                            }
                        }

                        // Top?
                        if (sizeBound.min.y >= accumBounds.max.y)
                        {
                            temp = sizeBound.min.y - accumBounds.max.y;
                        }
                        else
                        {
                            temp = sizeBound.max.y - accumBounds.max.y;
                        }
                        
                        if (temp >= 0f)
                        {
                            if (accumDirection < 0 || Mathf.Abs(temp) < accumDist)
                            {
                                accumDirection = (int)Ins_StepItem_DirectionT.Top;
                                accumDist = Mathf.Abs(temp);
                            }
                        }

                        // Bottom?
                        if (sizeBound.max.y <= accumBounds.min.y)
                        {
                            temp = sizeBound.max.y - accumBounds.min.y;
                        }
                        else
                        {
                            temp = sizeBound.min.y - accumBounds.min.y;
                        }

                        if (temp <= 0f)
                        {
                            if (accumDirection < 0 || Mathf.Abs(temp) < accumDist)
                            {
                                accumDirection = (int)Ins_StepItem_DirectionT.Bottom;
                                accumDist = Mathf.Abs(temp);
                            }
                        }

                        if (accumDirection >= 0)
                        {
                            if (logging)
                            {
                                Debug.Log("[SNAP-IN] 5-2-1 direction to accum: " + ((Ins_StepItem_DirectionT)accumDirection));
                            }
                            var accumDir = (Ins_StepItem_DirectionT)accumDirection;
                            // A side that faces the corner itself means the component goes before
                            // the others, so the first other item becomes the reference and the
                            // corner marker is shown. Any other side appends after the last other
                            // item, with a guide line beside it.
                            var goToPrev = IsLayoutPrevDirection(corner, accumDir);
                            if (logging)
                            {
                                Debug.Log("corner back?" + !goToPrev + " corner_bounds=" + accumBounds + " " + corner + " " + accumDir);
                            }
                            m_snapInDirection = accumDir;
                            m_snapInCorner = corner;
                            if (goToPrev)
                            {
                                foreach (var c in this.m_layoutInfosPerCorner[corner])
                                {
                                    if (c.widget == m_selectedSnappableStepComponent)
                                    {
                                        continue;
                                    }
                                    m_snapInTarget = c.widget;
                                    ShowSnapInCorner(corner);
                                    break;
                                }
                            }
                            else
                            {
                                foreach (var c in this.m_layoutInfosPerCorner[corner].Reverse<ComponentLayoutItem>())
                                {
                                    if (c.widget == m_selectedSnappableStepComponent)
                                    {
                                        continue;
                                    }
                                    m_snapInTarget = c.widget;
                                    if (logging)
                                    {
                                        Debug.Log("ShowSnapInGuide for " + c.cachedData.stepComponentType + " " + c.bounds);
                                    }
                                    ShowSnapInGuide(accumDir, c.bounds);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (logging)
                            {
                                Debug.Log("[SNAP-IN] 5-2-2 canceled because failed to snapin to accum");
                            }

                            // The box stays within the union on all four sides, so no insertion
                            // side can be chosen and snapping is cancelled.
                            areAllOfOverlapsInvalid = true;
                        }
                    }
                }
            }
        }

        if (areAllOfOverlapsInvalid)
        {
            // With both target fields cleared, OnDragEndComponent restores the drag start position
            // unless a modifier key is held.
            HideSnapInGuideAndCorner();

            m_snapInTarget = null;
            m_snapInCorner = Ins_StepItem_CornerT.None;
        }
    }

    /// <summary>
    /// Shows the snap in guide.
    /// </summary>
    /// <param name="direction">Direction.</param>
    /// <param name="bounds">Bounds.</param>
    private void ShowSnapInGuide(Ins_StepItem_DirectionT direction, Bounds bounds)
    {
        // The guide line and the corner marker are exclusive, so the marker is hidden first.
        // Holding Command or Ctrl suppresses only the visual, while the target fields keep their
        // values.
        HideSnapInCorner();
        if (Ins_KeyboardShortCutManager.IsCommand || Ins_KeyboardShortCutManager.IsCtrl)
        {
            return;
        }

        this.m_snapInGuide.gameObject.SetActive(true);
        // The guide is a 2-unit line placed 6 units outside the chosen side of the target.
        // Example: target bounds x 100..200, y 0..50 with Right give a rect at x 204, y 0, 2 wide
        // and 50 tall.
        int margin = 6;
        float lineWidth = 2f;
        switch (direction)
        {
            case Ins_StepItem_DirectionT.Left:
                this.m_snapInGuide.SetRect(bounds.min.x - (float)margin, bounds.min.y, lineWidth, bounds.size.y);
                break;
            case Ins_StepItem_DirectionT.Right:
                this.m_snapInGuide.SetRect(bounds.max.x - lineWidth + (float)margin, bounds.min.y, lineWidth, bounds.size.y);
                break;
            case Ins_StepItem_DirectionT.Bottom:
                this.m_snapInGuide.SetRect(bounds.min.x, bounds.min.y - (float)margin, bounds.size.x, lineWidth);
                break;
            case Ins_StepItem_DirectionT.Top:
                this.m_snapInGuide.SetRect(bounds.min.x, bounds.max.y - lineWidth + (float)margin, bounds.size.x, lineWidth);
                break;
        }
        
        this.m_GameObject_OverlayPanelForSnapInGuide.SetActive(true);
    }

    /// <summary>
    /// Shows the snap in corner.
    /// </summary>
    /// <param name="snapInCorner">Snap in corner.</param>
    private void ShowSnapInCorner(Ins_StepItem_CornerT snapInCorner)
    {
        this.HideSnapInGuide();
        if (Ins_KeyboardShortCutManager.IsCommand || Ins_KeyboardShortCutManager.IsCtrl)
        {
            return;
        }

        // Shows the marker whose list index equals the corner's integer value and turns off every
        // other marker.
        for (int i = 0; i < this.m_snapInCorners.Count; i++)
        {
            var widget = m_snapInCorners[i];
            widget.gameObject.SetActive((int)snapInCorner == i);
        }
        
        this.m_GameObject_OverlayPanelForSnapInGuide.SetActive(true);
    }

    /// <summary>
    /// Hides the snap in guide.
    /// </summary>
    private void HideSnapInGuide()
    {
        this.m_snapInGuide.gameObject.SetActive(false);
        this.m_GameObject_OverlayPanelForSnapInGuide.SetActive(false);
    }

    /// <summary>
    /// Hides the snap in corner.
    /// </summary>
    private void HideSnapInCorner()
    {
        // Only the marker at the index of the currently recorded corner is turned off. The overlay
        // panel is turned off in every case.
        if (this.m_snapInCorner != Ins_StepItem_CornerT.None)
        {
            this.m_snapInCorners[(int)this.m_snapInCorner].gameObject.SetActive(false);
        }

        this.m_GameObject_OverlayPanelForSnapInGuide.SetActive(false);
    }

    /// <summary>
    /// Hides the snap in guide and corner.
    /// </summary>
    private void HideSnapInGuideAndCorner()
    {
        this.HideSnapInGuide();
        this.HideSnapInCorner();
    }

    /// <summary>
    /// Gets the layout snap in position.
    /// </summary>
    /// <returns>The layout snap in position.</returns>
    /// <param name="bounds">Bounds.</param>
    /// <param name="snapInCorner">Snap in corner.</param>
    public Vector2 GetLayoutSnapInPosition(Bounds bounds, Ins_StepItem_CornerT snapInCorner)
    {
        // Gives the start point of a corner's stack. Any value other than the three named corners,
        // None included, falls through to the right-bottom point.
        if (snapInCorner == Ins_StepItem_CornerT.LeftTop)
        {
            return new Vector2(bounds.min.x, bounds.max.y);
        }
        else if (snapInCorner == Ins_StepItem_CornerT.RightTop)
        {
            return new Vector2(bounds.max.x, bounds.max.y);
        }
        else if (snapInCorner == Ins_StepItem_CornerT.LeftBottom)
        {
            return new Vector2(bounds.min.x, bounds.min.y);
        }
        else
        {
            return new Vector2(bounds.max.x, bounds.min.y);
        }
    }

    /// <summary>
    /// Determines whether this instance is layout prev direction the specified snapInCorner direction.
    /// </summary>
    /// <returns><c>true</c> if this instance is layout prev direction the specified snapInCorner direction; otherwise, <c>false</c>.</returns>
    /// <param name="snapInCorner">Snap in corner.</param>
    /// <param name="direction">Direction.</param>
    private bool IsLayoutPrevDirection(Ins_StepItem_CornerT snapInCorner, Ins_StepItem_DirectionT direction)
    {
        // True when the direction points toward the corner's own edges, which means insertion
        // before the reference item. Example: at RightBottom, Right and Bottom return true while
        // Left and Top return false. None always returns false.
        bool isPrev = false;
        if (snapInCorner == Ins_StepItem_CornerT.LeftTop)
        {
            isPrev =
                (direction == Ins_StepItem_DirectionT.Left) ||
                (direction == Ins_StepItem_DirectionT.Top);
        }
        else if (snapInCorner == Ins_StepItem_CornerT.LeftBottom)
        {
            isPrev =
                (direction == Ins_StepItem_DirectionT.Left) ||
                (direction == Ins_StepItem_DirectionT.Bottom);
        }
        else if (snapInCorner == Ins_StepItem_CornerT.RightTop)
        {
            isPrev =
                (direction == Ins_StepItem_DirectionT.Right) ||
                (direction == Ins_StepItem_DirectionT.Top);
        }
        else if (snapInCorner == Ins_StepItem_CornerT.RightBottom)
        {
            isPrev =
                (direction == Ins_StepItem_DirectionT.Right) ||
                (direction == Ins_StepItem_DirectionT.Bottom);
        }
        return isPrev;
    }

    /// <summary>
    /// Updates the snap in.
    /// </summary>
    /// <param name="widgetToSnapIn">Widget to snap in.</param>
    /// <param name="snapInCorner">Snap in corner.</param>
    /// <param name="refWidget">Reference widget.</param>
    /// <param name="snapInDirection">Snap in direction.</param>
    private void UpdateSnapIn(UIWidget widgetToSnapIn, Ins_StepItem_CornerT snapInCorner, UIWidget refWidget, Ins_StepItem_DirectionT snapInDirection)
    {
        // Null means no component was selected, so there is no layout to change.
        if (widgetToSnapIn == null)
        {
            return;
        }

        var layout = m_layoutInfoDict[widgetToSnapIn];
        var cornerBefore = layout.cachedData.snapIn;

        // Free placement. The component leaves its corner list for the None list and its old
        // corner closes up. Its current centre is stored as a normalized free offset so that later
        // layouts keep it in place.
        if (snapInCorner == Ins_StepItem_CornerT.None)
        {
            if (cornerBefore != Ins_StepItem_CornerT.None)
            {
                m_layoutInfosPerCorner[cornerBefore].Remove(layout);
                m_layoutInfosPerCorner[snapInCorner].Add(layout);
                layout.cachedData.snapIn = snapInCorner;
                this._UpdateComponentPositions(cornerBefore);
            }

            layout.cachedData.freeOffset = this.CalculateCustomOffset(layout.widget);
        }
        else
        {
            // A null reference, as in a corner snap, makes IndexOf return -1 below, and with
            // goToPrev false the index becomes 0, so corner snaps insert at the front.
            ComponentLayoutItem refLayout = refWidget == null ? null : m_layoutInfoDict[refWidget];
            // Top and Bottom snaps mark the item vertical, so _UpdateComponentPositions offsets it
            // along y; Left and Right snaps offset it along x.
            bool isVerticalNext = snapInDirection == Ins_StepItem_DirectionT.Top || snapInDirection == Ins_StepItem_DirectionT.Bottom;
            bool goToPrev = false;
            if (refLayout != null)
            {
                goToPrev = IsLayoutPrevDirection(snapInCorner, snapInDirection);
            }

            // The old index is taken before removal so that a drop returning the component to the
            // same slot can be detected below.
            var layoutIndexOld = m_layoutInfosPerCorner[cornerBefore].IndexOf(layout);
            m_layoutInfosPerCorner[cornerBefore].Remove(layout);
            var layoutList = m_layoutInfosPerCorner[snapInCorner];

            int layoutIndex = 0;
            if (layoutList.Count == 0)
            {
                layoutList.Add(layout);
                layoutIndex = 0;
            }
            else
            {
                layoutIndex = layoutList.IndexOf(refLayout);
                if (!goToPrev)
                {
                    layoutIndex++;
                }

                // A new first item pushes the old first item to index 1, so the old first item
                // receives the new stacking flag. The first item's own flag has no effect, because
                // the accumulated bounds are still empty when it is placed.
                if (layoutIndex == 0 && layoutList.Count > 0)
                {
                    layoutList[0].cachedData.isVertical = isVerticalNext;
                }

                layoutList.Insert(layoutIndex, layout);
            }

            if (layout.cachedData.snapIn != Ins_StepItem_CornerT.None)
            {
                // Same corner, same flag and same index mean the layout did not change, so the
                // widget jumps back to its drag start and nothing is sent.
                if (layout.cachedData.snapIn == snapInCorner && layout.cachedData.isVertical == isVerticalNext && layoutIndexOld == layoutIndex)
                {
                    widgetToSnapIn.transform.localPosition = this.m_dragStartPosition;
                    return;
                }
            }

            layout.cachedData.snapIn = snapInCorner;
            layout.cachedData.isVertical = isVerticalNext;
            // Both corners are repositioned, so the old corner closes the gap and the new corner
            // makes room.
            _UpdateComponentPositions(cornerBefore);
            if (snapInCorner != cornerBefore)
            {
                _UpdateComponentPositions(snapInCorner);
            }
        }

        // A deep copy of every corner's elements, None included, goes to the wrapper, so the slot
        // data is replaced as one whole layout rather than one element at a time.
        var layoutInfoData = new Dictionary<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>>();
        foreach (var kvp in m_layoutInfosPerCorner)
        {
            var list = new List<Ins_StepItem_LayoutElemData>();
            layoutInfoData[kvp.Key] = list;
            for (int i = 0; i < kvp.Value.Count; i++)
            {
                var layoutTemp = kvp.Value[i];
                var layoutData = new Ins_StepItem_LayoutElemData(layoutTemp.cachedData);
                list.Add(layoutData);
            }
        }

        BelleMexWrapper.Instance.Ins_PageDesign_SlotItem_UpdateStepCompLayout(this.StepItemMeta.CachedStepItemData.ParentSlotItemData, layoutInfoData, true);
    }

    /// <summary>
    /// Raises the drag end component event.
    /// </summary>
    private void OnDragEndComponent()
    {
        // Holding Shift, Ctrl or Command drops the component freely where it lies. Without a
        // modifier, a drop with no resolved corner puts the widget back at its drag start.
        if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsCommand)
        {
            m_snapInCorner = Ins_StepItem_CornerT.None;
        }
        else
        {
            var layout = m_layoutInfoDict[m_selectedSnappableStepComponent];

            if (m_snapInCorner == Ins_StepItem_CornerT.None)
            {
                m_selectedSnappableStepComponent.transform.localPosition = m_dragStartPosition;
                return;
            }
        }

        this.UpdateSnapIn(m_selectedSnappableStepComponent, m_snapInCorner, m_snapInTarget, m_snapInDirection);
    }

    /// <summary>
    /// Calculates the custom offset.
    /// </summary>
    /// <returns>The custom offset.</returns>
    /// <param name="widget">Widget.</param>
    private Vector2 CalculateCustomOffset(UIWidget widget)
    {
        // Stores the component centre as a fraction of this step's size, measured from its
        // lower-left bound. Example: step bounds starting at (0, -400) with size 300 by 400 and a
        // centre at (150, -100) give (0.5, 0.75).
        Vector3 localCenter = widget.CalculateBounds(transform).center;

        UIWidget resizableWidget = this.GetComponent<UIWidget>();
        Bounds localRectBounds = resizableWidget.CalculateBounds(transform);
        Vector2 customOffset = localCenter - localRectBounds.min;
        customOffset.x = customOffset.x / resizableWidget.localSize.x;
        customOffset.y = customOffset.y / resizableWidget.localSize.y;

        return customOffset;
    }

    /// <summary>
    /// Calculates the local position from custom offset.
    /// </summary>
    /// <returns>The local position from custom offset.</returns>
    /// <param name="widget">Widget.</param>
    /// <param name="customOffset">Custom offset.</param>
    private Vector2 CalculateLocalPositionFromCustomOffset(UIWidget widget, Vector2 customOffset)
    {
        UIWidget resizableWidget = this.GetComponent<UIWidget>();
        Bounds localRectBounds = resizableWidget.CalculateBounds(transform);

        // The inverse of CalculateCustomOffset, so free components follow resizes proportionally;
        // the centre is then moved to the widget's pivot. Example: offset (0.5, 0.75) in that step
        // gives centre (150, -100), and a 60 by 40 widget pivoted top-left lands at (120, -80).
        Vector2 localRectBoundsPosition = localRectBounds.min;
        localRectBoundsPosition.x += customOffset.x * resizableWidget.localSize.x;
        localRectBoundsPosition.y += customOffset.y * resizableWidget.localSize.y;

        Vector2 localPostion = localRectBoundsPosition;
        localPostion.x += (widget.pivotOffset.x - 0.5f) * widget.localSize.x;
        localPostion.y += (widget.pivotOffset.y - 0.5f) * widget.localSize.y;

        return localPostion;
    }

    /// <summary>
    /// Updates the component positions.
    /// </summary>
    /// <param name="widget">Widget.</param>
    private void _UpdateComponentPositions(UIWidget widget)
    {
        ComponentLayoutItem layout;
        // Repositions the whole corner that holds the widget. Widgets that are not in the layout
        // are ignored.
        if (m_layoutInfoDict.TryGetValue(widget, out layout))
        {
            _UpdateComponentPositions(layout.cachedData.snapIn);
        }
    }

    /// <summary>
    /// Updates the component positions.
    /// </summary>
    /// <param name="snapInCorner">Snap in corner.</param>
    private void _UpdateComponentPositions(Ins_StepItem_CornerT snapInCorner)
    {
        List<ComponentLayoutItem> layoutList = m_layoutInfosPerCorner[snapInCorner];
        // An empty corner has nothing to place.
        if (layoutList.Count == 0)
        {
            return;
        }

        // A 4 mm gap converted to pixels and scaled by the component scale is added to each item's
        // reserved box, so consecutive items keep that spacing.
        float halfPixelForGuide = Ins_StyleHelper.LengthUnit.ConvertUnits(4f, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, -1);
        halfPixelForGuide *= this.ComponentScale;
        Bounds accumLayoutBounds = this.GetComponent<UIWidget>().CalculateBounds(transform);

        // None items are placed from their stored free offsets, independently of each other.
        if (snapInCorner == Ins_StepItem_CornerT.None)
        {
            for (int i = 0; i < layoutList.Count; i++)
            {
                var layout = layoutList[i];
                if (!layout.widget.gameObject.activeSelf)
                {
                    continue;
                }
                Vector2 posOfComponentLocal = CalculateLocalPositionFromCustomOffset(layout.widget, layout.cachedData.freeOffset);
                layout.widget.transform.localPosition = posOfComponentLocal;
            }
        }
        else
        {
            Vector2 snapInStartPos = this.GetLayoutSnapInPosition(accumLayoutBounds, snapInCorner);
            // ldx and ldy point from the corner into the step: left corners grow rightward (+1),
            // right corners leftward (-1), bottom corners upward (+1) and top corners downward
            // (-1). pivotShift moves each widget from its corner-side edge to its pivot.
            int ldx = (snapInCorner == Ins_StepItem_CornerT.LeftTop || snapInCorner == Ins_StepItem_CornerT.LeftBottom) ? 1 : -1;
            int ldy = (snapInCorner == Ins_StepItem_CornerT.LeftBottom || snapInCorner == Ins_StepItem_CornerT.RightBottom) ? 1 : -1;
            float pivotShiftX = ldx > 0 ? 0f : -1f;
            float pivotShiftY = ldy > 0 ? 0f : -1f;
            // tempBounds starts as a point at the corner and grows with each placed item. Its
            // size, not its position, sets the next item's offset from the corner.
            Bounds tempBounds = new Bounds(snapInStartPos, Vector3.zero);

            for (int i = 0; i < layoutList.Count; i++)
            {
                var layout = layoutList[i];
                // Hidden widgets take no space, so a hidden part list or step number lets the rest
                // close up.
                if (!layout.widget.gameObject.activeSelf)
                {
                    continue;
                }

                // Each item starts at the corner and is moved by the whole accumulated height when
                // vertical, or by the accumulated width otherwise. Example at LeftTop with start
                // (0, 100), a 4-unit gap and scale 1: a 50 by 20 first item sits with its top-left
                // at (0, 100), tempBounds grows to 54 by 24, and a following horizontal item
                // starts at x 54.
                var posTemp0 = snapInStartPos;
                if (layout.cachedData.isVertical)
                {
                    posTemp0.y += ldy * tempBounds.size.y;
                }
                else
                {
                    posTemp0.x += ldx * tempBounds.size.x;
                }

                Vector2 pivotShift = new Vector2(
                    (layout.widget.pivotOffset.x + pivotShiftX) * layout.widget.localSize.x,
                    (layout.widget.pivotOffset.y + pivotShiftY) * layout.widget.localSize.y);

                // Margins also point into the step and scale with the component scale.
                Vector2 margin = new Vector2(ldx * layout.cachedData.marginX, ldy * layout.cachedData.marginY) * this.ComponentScale;

                layout.widget.transform.localPosition = posTemp0 + pivotShift + margin;

                // The reserved box starts at the corner-side edge, including the margin, and
                // extends into the step by the widget size. The gap is then added to both of its
                // dimensions.
                Bounds requiredBounds0 = new Bounds(posTemp0 + margin + new Vector2(ldx * layout.widget.localSize.x / 2f, ldy * layout.widget.localSize.y / 2f), layout.widget.localSize);
                requiredBounds0.size = requiredBounds0.size + new Vector3(halfPixelForGuide, halfPixelForGuide);

                tempBounds.Encapsulate(requiredBounds0);
            }
        }
    }

    /// <summary>
    /// Handles the update rotation indicator layout.
    /// </summary>
    private void HandleUpdateRotationIndicatorLayout()
    {
        // Saves the dragged indicator as fractions of the step size, the inverse of the
        // stored-rect branch in UpdateRotationIndicator. Example: a 64 by 64 indicator at (544,
        // 238) in a 640 by 540 step is stored as (0.85, about 0.44, 0.1, about 0.12).
        Ins_StepItemData stepItemData = this.StepItemMeta.ContentsItemData as Ins_StepItemData;
        BelleMexWrapper.Instance.Ins_PageDesign_ChangeRotationIndicatorRect(
        stepItemData,
        new Rect(
            m_RotationIndicatorDrag.transform.localPosition.x / this.StepWidth,
            m_RotationIndicatorDrag.transform.localPosition.y / this.StepHeight,
            m_RotationIndicatorDrag.GetComponent<UIWidget>().width / this.StepWidth,
            m_RotationIndicatorDrag.GetComponent<UIWidget>().height / this.StepHeight),
        true);
    }
    #endregion


    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        // Nothing runs until metadata with a step and a parent model is present. Flags raised in
        // the meantime stay set.
        if (this.StepItemMeta == null ||
            this.StepItemMeta.LDrawStep == null ||
            this.StepItemMeta.LDrawStep.ParentModel == null)
        {
            return;
        }

        // Each Update method clears its own flag on entry, and the checks below read their flags
        // after UpdateAll, so work that UpdateAll already did is skipped in the same frame.
        if (IsNeedUpdateAll)
        {
            UpdateAll();
        }

        if (IsNeedUpdateStepPreview)
        {
            this.UpdateStepPreview();
        }
            
        // A style-only refresh runs only when no full refresh is pending in the same frame; the
        // same holds for the submodel and callout pairs below.
        if (IsNeedUpdatePartListAll)
        {
            UpdatePartListAll();
        }
        else if (IsNeedUpdatePartListStyle)
        {
            UpdatePartListStyle();
        }

        if (IsNeedUpdateStepNumberStyle)
        {
            UpdateStepNumber();
        }

        if (IsNeedUpdateSubModelAll)
        {
            UpdateSubModelPreviewAll();
        }
        else if (IsNeedUpdateSubModelStyle)
        {
            UpdateSubModelPreviewStyle();
        }

        if (IsNeedUpdateCalloutAll)
        {
            this.UpdateCalloutAll();
        }
        else if (this.IsNeedUpdateCalloutStyle)
        {
            this.UpdateCalloutStyle();
        }

        if (IsNeedUpdateRotationIndicator)
        {
            this.UpdateRotationIndicator();
        }

        if (IsNeedUpdateSelectionState)
        {
            UpdateSelection();
        }

        // Layout runs after the component refreshes above because UpdatePartListAll raises this
        // flag. The layout is reloaded from the slot, components are positioned and the part list
        // is refreshed. The flag is then cleared again, since UpdatePartListAll sets it, and
        // without that this block would repeat every frame.
        if (IsNeedUpdateStepLayout)
        {
            this.ReloadStepLayoutData();
            UpdateStepLayout();
            this.UpdatePartListAll();
            IsNeedUpdateStepLayout = false;

            this.m_StepNoDepthContoller.RecaulateDepth();
        }

        if (this.IsNeedUpdateComponentDepth)
        {
			// The flag is cleared first, then the depths stored in the step data are copied into
			// each component's DepthController, and the step number controller recalculates.
			this.IsNeedUpdateComponentDepth = false;
			this.m_StepPreview.GetComponent<DepthController>().m_depth = this.StepItemMeta.CachedStepItemData.StepPreviewDepth;
            this.m_StepNoDepthContoller.m_depth = this.StepItemMeta.CachedStepItemData.StepNumberDepth;
            this.m_PartList.GetComponent<DepthController>().m_depth =  this.StepItemMeta.CachedStepItemData.PartsListDepth;
            this.m_SubmodelPreview.GetComponent<DepthController>().m_depth = this.StepItemMeta.CachedStepItemData.SubModelPreviewDepth;
            this.m_StepNoDepthContoller.RecaulateDepth();
        }
    }

	/// <summary>
	/// Updates all.
	/// </summary>
	/// <param name="forRendering">If set to <c>true</c> for rendering.</param>
	public void UpdateAll(bool forRendering = false) {
		IsNeedUpdateAll = false;

        // Update base size and position.
        Ins_StepItemData stepItemData = this.StepItemMeta.ContentsItemData as Ins_StepItemData;
        // The step rect comes from fractional insets into the parent slot. Example: an 800 by 600
        // slot with xMin and xMax 0.1 and yMin and yMax 0.05 gives x 80, y 30, width 640 and
        // height 540.
        this.m_MainWidget.SetRect(
			stepItemData.m_rectOffset.xMin * ParentSlot.SlotWidth, 
			stepItemData.m_rectOffset.yMin * ParentSlot.SlotHeight,
            ParentSlot.SlotWidth * (1f - stepItemData.m_rectOffset.xMin - stepItemData.m_rectOffset.xMax), 
			ParentSlot.SlotHeight * (1f - stepItemData.m_rectOffset.yMin - stepItemData.m_rectOffset.yMax));
        
        // The cached step size is read by the preview, part list, rotation indicator and fraction
        // conversions, so it must be set before the component updates below.
        this.StepWidth = this.m_MainWidget.width;
        this.StepHeight = this.m_MainWidget.height;

        // true asks the preview to recompute its screen rect, since the step size may have
        // changed.
        this.UpdateStepPreview(true);
        this.UpdateSubModelPreviewAll();
        this.UpdateCalloutAll();
        this.UpdateRotationIndicator();

		UpdateStepNumber();

		// Position 또는 size정보가 바뀌었으므로, 배치를 다시 한다.
		this.UpdateStepLayout();
		this.UpdateSelection();
		this.UpdatePartListAll();
        // Layout runs again after the part list refresh, so the corners use the part list's state
        // after its UpdateAll. This also clears the layout flag that UpdatePartListAll raised.
        this.UpdateStepLayout();
    }

    /// <summary>
    /// Updates the step layout.
    /// </summary>
    private void UpdateStepLayout() {
		// Refreshes the three snappable components first, because their widget sizes feed
		// placement, and then positions every corner list, None included.
		IsNeedUpdateStepLayout = false;
		this.UpdateStepNumber();
		this.UpdatePartListStyle();
        this.UpdateSubModelPreviewStyle();
		foreach (var it in Enum.GetValues(typeof(Ins_StepItem_CornerT)))
		{
			this._UpdateComponentPositions((Ins_StepItem_CornerT)it);
		}
    }

    /// <summary>
    /// Updates the selection.
    /// </summary>
    public void UpdateSelection()
    {
		IsNeedUpdateSelectionState = false;
        // Hover & selection transfer.
		if (!IsForRendering)
		{
			// The overlay panel appears on hover or selection, and the resize bars only on
			// selection.
			if (IsSelected || IsHover)
			{
				m_GameObject_OverlayPanel.SetActive(true);
				m_GameObject_ResizeBars.SetActive(IsSelected);
			}
			else
			{
				m_GameObject_OverlayPanel.SetActive(false);
			}

			// The step number overlay follows its own hover and selection flags, independently of
			// the box overlay.
			m_GameObject_StepNoOverlayPanel.SetActive(IsStepNoSelected || IsStepNoHover);
		}
    }

    /// <summary>
    /// Updates the part list all.
    /// </summary>
    private void UpdatePartListAll() {
		IsNeedUpdatePartListAll = false;

        // Runs first so that visibility is decided before the part list is rebuilt; a hidden list
        // skips UpdateAll below.
        UpdatePartListStyle();

        // The part list receives this step, its size, its scale and its rendering mode before
        // rebuilding.
        m_PartList.ParentStepItem = this;
        m_PartList.StepItemMeta = this.StepItemMeta;
		m_PartList.StepWidth = this.StepWidth;
		m_PartList.StepHeight = this.StepHeight;
        m_PartList.ComponentScale = this.m_componentScale;
        m_PartList.IsForRendering = this.IsForRendering;
        bool isActive = m_PartList.gameObject.activeSelf;
        m_PartList.gameObject.SetActive(isActive);
        if (isActive)
        {
            m_PartList.UpdateAll();
        }
        // Requests a relayout on the next Update pass.
        IsNeedUpdateStepLayout = true;
    }

    /// <summary>
    /// Updates the part list style.
    /// </summary>
    private void UpdatePartListStyle() {
        IsNeedUpdatePartListStyle = false;

		bool isActive = false;
		// The empty check must run before IsHidedByEmptyPartsList is read. The list shows only
		// when the step data enables it and it is not hidden for being empty.
		m_PartList.CheckIsHidedByEmtpy();
		isActive = StepItemMeta.CachedStepItemData.IsShow_PartList && !m_PartList.IsHidedByEmptyPartsList;

        // The active state changes only when it differs.
        if (m_PartList.gameObject.activeSelf != isActive)
        {
            m_PartList.gameObject.SetActive(isActive);
        }

        if (isActive)
        {
            m_PartList.UpdateStyle();
        }
    }

    /// <summary>
    /// Updates the step preview.
    /// </summary>
    /// <param name="calculateRect">If set to <c>true</c> calculate rect.</param>
    private void UpdateStepPreview(bool calculateRect = false) {
        IsNeedUpdateStepPreview = false;
	    // The preview receives the current metadata, mode, size and scale on every refresh before
	    // its texture is updated.
	    m_StepPreview.StepItemMeta = StepItemMeta;
	    m_StepPreview.IsForRendering = IsForRendering;
	    m_StepPreview.UpdateSlotSize(StepWidth, StepHeight);
        m_StepPreview.SetComponentScale(m_componentScale);
        if (calculateRect)
        {
            m_StepPreview.IsNeedToUpdateScreenRectForStep = true;
        }
        m_StepPreview.UpdateTexture();
    }

    /// <summary>
    /// Determines whether this instance is visible submodel preview.
    /// </summary>
    /// <returns><c>true</c> if this instance is visible submodel preview; otherwise, <c>false</c>.</returns>
    private bool IsVisibleSubmodelPreview() {
        Ins_StepItemData stepData = this.StepItemMeta.ContentsItemData as Ins_StepItemData;
        bool result = false;

        // Visibility depends only on whether the step data has a submodel preview.
        result = stepData.HasSubmodelPreview();

        return result;
    }

    /// <summary>
    /// Determines whether this instance is visible callout.
    /// </summary>
    /// <returns><c>true</c> if this instance is visible callout; otherwise, <c>false</c>.</returns>
    private bool IsVisibleCallout() {
        Ins_StepItemData stepData = this.StepItemMeta.ContentsItemData as Ins_StepItemData;
        bool result = stepData.HasCalloutSteps();

        return result;
    }

    /// <summary>
    /// Updates the submodel preview.
    /// </summary>
    private void UpdateSubModelPreviewAll() {
        IsNeedUpdateSubModelAll = false;
        m_SubmodelPreview.StepItemMeta = this.StepItemMeta;
        m_SubmodelPreview.ComponentScale = this.m_componentScale;
        m_SubmodelPreview.IsForRendering = this.IsForRendering;
        bool isVisible = this.IsVisibleSubmodelPreview();

        // Toggled only when the state differs; the preview is rebuilt only while visible.
        if (this.m_SubmodelPreviewWidget.gameObject.activeSelf != isVisible)
        {
			this.m_SubmodelPreviewWidget.gameObject.SetActive(isVisible);
        }

        if (isVisible)
        {
            m_SubmodelPreview.UpdateAll();
        }

		// Repositions the submodel preview's corner. If the preview is not in the layout, nothing
		// moves.
		this._UpdateComponentPositions(m_SubmodelPreviewWidget);
    }

    /// <summary>
    /// Updates the submodel preview.
    /// </summary>
    private void UpdateSubModelPreviewStyle() {
        IsNeedUpdateSubModelStyle = false;

        bool isVisible = this.IsVisibleSubmodelPreview();

        if (this.m_SubmodelPreviewWidget.gameObject.activeSelf != isVisible)
        {
            this.m_SubmodelPreviewWidget.gameObject.SetActive(isVisible);
        }

        if (isVisible)
        {
            m_SubmodelPreview.UpdateStyle();
        }

		// Style changes can resize the preview, so its corner is laid out again.
		this._UpdateComponentPositions(m_SubmodelPreviewWidget);
    }

    /// <summary>
    /// Updates the callout all.
    /// </summary>
    private void UpdateCalloutAll() {
        IsNeedUpdateCalloutAll = false;

        Ins_StepItemData stepItemData = this.StepItemMeta.ContentsItemData as Ins_StepItemData;
        // Callouts are rebuilt from scratch: every existing child is destroyed and one prefab
        // instance is made per callout in the step data.
        NGUITools.DestroyChildren(m_calloutsWidget.transform);

        foreach (var calloutItem in stepItemData.GetCallouts())
        {
            GameObject calloutObj = (GameObject)Instantiate(CalloutItemPrefab);
			calloutObj.transform.SetParent(m_calloutsWidget.transform);
			// Reset after parenting so the instance sits at the root's origin at unit scale.
			calloutObj.transform.localScale = Vector3.one;
			calloutObj.transform.localPosition = Vector3.zero;
			
            Ins_PageDesign_StepItem_Callout step = calloutObj.GetComponent<Ins_PageDesign_StepItem_Callout>();
            step.ParentStepItem = this;
            step.IsForRendering = this.IsForRendering;
            // Each callout gets new metadata linked to this step and slot, and its data item is
            // pointed at the slot data before UpdateAll runs.
            step.CallOutItemMeta = new Ins_PageDesign_CallOutItemMeta(calloutItem);
            step.CallOutItemMeta.ParentStepMeta = this.StepItemMeta;
            step.CallOutItemMeta.ParentSlotMeta = this.ParentSlot.SlotMeta;
            calloutItem.ParentSlotItemData = this.ParentSlot.SlotMeta.SlotData;
            step.UpdateAll();
        }

        // The callout root is shown only when it has children.
        m_calloutsWidget.gameObject.SetActive(m_calloutsWidget.transform.childCount != 0);
    }

    /// <summary>
    /// Updates the callout style.
    /// </summary>
    private void UpdateCalloutStyle() {
        IsNeedUpdateCalloutStyle = false;

        for (int i = 0; i < this.m_calloutsWidget.transform.childCount; i++)
        {
            // Every child of the callout root must carry the callout component.
            var calloutStepItemFromGameObject = m_calloutsWidget.transform.GetChild(i).GetComponent<Ins_PageDesign_StepItem_Callout>();
            calloutStepItemFromGameObject.UpdateStyle();
        }
    }

    /// <summary>
    /// Updates the rotation indicator.
    /// </summary>
    private void UpdateRotationIndicator() {
        Ins_StepItemData stepItemData = this.StepItemMeta.CachedStepItemData;

        IsNeedUpdateRotationIndicator = false;
        // The indicator is shown or hidden from the step data on every pass.
        this.m_RotationIndicatorDrag.gameObject.SetActive( stepItemData.IsShowRotationIndicator );
        if (stepItemData.IsShowRotationIndicator)
        {
            // A stored rect with near-zero width or height counts as unset, and a default 64 by 64
            // indicator is placed 96 units from the right edge and centred vertically. Example: a
            // 640 by 540 step gives x 544 and y 238. Otherwise the stored fractions are scaled by
            // the step size.
            if(
            Vertex.FastApproximately(stepItemData.RotationIndicationRect.width,0f,0.001f) || 
               Vertex.FastApproximately(stepItemData.RotationIndicationRect.height, 0f, 0.001f))
            {
                this.m_RotationIndicatorDrag.GetComponent<UIWidget>().SetRect(
                    this.StepWidth - 96,
                    this.StepHeight / 2f - 32f,
                    64f,
                    64f);
            }
            else
            {
                this.m_RotationIndicatorDrag.GetComponent<UIWidget>().SetRect(
                stepItemData.RotationIndicationRect.x * this.StepWidth,
                stepItemData.RotationIndicationRect.y * this.StepHeight,
                stepItemData.RotationIndicationRect.width * this.StepWidth,
                stepItemData.RotationIndicationRect.height * this.StepHeight);
            }
        }
    }
    
    #region Mark Ups
    /// <summary>
    /// Updates the step number size.
    /// </summary>
    private void _UpdateStepNoSize(Ins_StepItemData stepData)
    {
        int stepNumToDisplay = stepData.StepNumber ;

        this.m_StepNoLabel.Update();
        // Shown numbers are one-based, so a stored 0 shows "1". A negative number leaves the label
        // empty.
        if (stepNumToDisplay < 0)
        {
            this.m_StepNoLabel.text = string.Empty;
        }
        else
        {
            this.m_StepNoLabel.text = (stepNumToDisplay + 1).ToString();
        }

        this.m_StepNoLabel.UpdateNGUIText();
        // A very large region width keeps NGUIText from wrapping the measured text.
        NGUIText.regionWidth = 1000000;
        var size = NGUIText.CalculatePrintedSize((stepNumToDisplay + 1).ToString());
        float lw = size.x;
        float lh = size.y;
        
        // An odd whole-pixel size is rounded up to even, for example 37 becomes 38.
        if (lw % 2 == 1) {
            lw += 1;
        }

        if (lh % 2 == 1) {
            lh += 1;
        }

        size = new Vector2(lw, lh);
        
        // Padding comes back as four pixel values: x and y add to the width, z and w add to the
        // height, and the label is offset by x and minus w. Example: text 38 by 24, padding (2, 2,
        // 3, 3) and scale 2 give a widget 84 by 60, a label 76 by 48 and a label position of (4,
        // -6).
        var convertRes = Ins_StyleHelper.LengthUnit.ConvertUnits(stepData.StepNumberPaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3);
        this.m_StepNoWidget.width = Mathf.CeilToInt(size.x + (convertRes.x + convertRes.y)) * this.ComponentScale;
        this.m_StepNoWidget.height = Mathf.CeilToInt(size.y + (convertRes.z + convertRes.w)) * this.ComponentScale;
        this.m_StepNoLabel.width = Mathf.CeilToInt(size.x) * this.ComponentScale;
        this.m_StepNoLabel.height = Mathf.CeilToInt(size.y) * this.ComponentScale;
        this.m_StepNoLabel.transform.localPosition = new Vector2(convertRes.x, -convertRes.w) * (float)this.ComponentScale;
    }

    /// <summary>
    /// Updates the step number.
    /// </summary>
    private void UpdateStepNumber()
    {
        IsNeedUpdateStepNumberStyle = false;

        if (this.StepItemMeta == null)
        {
            return;
        }

        Ins_StepItemData stepData = this.StepItemMeta.ContentsItemData as Ins_StepItemData;
        // Display visibility
        bool showStepNo = stepData.IsShowStepNumber;

        // isStateChanged tracks anything that can move or resize the step number: a visibility
        // flip, a font change or a scaled font size. The corner is repositioned only when it is
        // set.
        bool isStateChanged = (showStepNo != this.m_StepNoWidget.gameObject.activeSelf);
        this.m_StepNoWidget.gameObject.SetActive(showStepNo);

	    if (showStepNo)
	    {
            // The stored font size is in points and is converted to pixels. The font is swapped
            // only when the family, style or size differs from the label's current values.
            int targetFontSize = Ins_FontManager.ConvertFontSizePointsToPixels(stepData.StepNumberFontSize);

            bool fontSizeChanged = (m_StepNoLabel.fontSize != targetFontSize);
            if (
                !m_StepNoLabel.ambigiousFont.name.Equals(stepData.StepNumberFontFamily) ||
                m_StepNoLabel.fontStyle != stepData.StepNumberFontStyle ||
                m_StepNoLabel.fontSize != targetFontSize
                )
            {
                Ins_FontManager.Instance.ChangeFontForLabel(m_StepNoLabel, stepData.StepNumberFontFamily, stepData.StepNumberFontStyle, targetFontSize);
                isStateChanged = true;
            }

            m_StepNoLabel.color = stepData.StepNumberFontColor;
            // Sizing runs after the font and colour are applied, because it measures the printed
            // text.
            _UpdateStepNoSize(stepData);

            // At any scale other than 1, the collider is refitted and the pixel font size is
            // multiplied by the scale, for example 24 px at scale 2 becomes 48.
            if (this.ComponentScale != 1)
            {
                m_StepNoWidget.ResizeCollider();
                if (m_StepNoLabel.fontSize != targetFontSize * this.ComponentScale)
                {
                    m_StepNoLabel.fontSize = targetFontSize * this.ComponentScale;
                    isStateChanged = true;
                }
            }
	    }

        if (isStateChanged)
        {
            _UpdateComponentPositions(m_StepNoWidget);
        }
    }
    #endregion

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    void OnDestroy()
    {
	    // The page view event is static, so this handler must be removed or the destroyed item
	    // would keep receiving selection changes. The metadata handlers are dropped as well.
	    Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
	    RemoveEventHander();
	}

    /// <summary>
    /// Start this instance.
    /// </summary>
    public void Start ()
    {
	   
	    // The main widget is cached first, because GetBoundsRelation, UpdateSnapInGuide, UpdateAll
	    // and the resize handler all read it.
	    m_MainWidget = this.GetComponent<UIWidget>();

        // Registration must come before InitLayoutSnapIn, which looks widgets up by component
        // type.
        this.m_snappableStepComponentWidgets[Ins_StepItem_ComponentT.StepNumber] = this.m_StepNoWidget;
        this.m_snappableStepComponentWidgets[Ins_StepItem_ComponentT.PartsList] = this.m_PartList.m_Widget;
        this.m_snappableStepComponentWidgets[Ins_StepItem_ComponentT.SubModelPreview] = this.m_SubmodelPreviewWidget;

        initEventHandelr();
        // The preview gets the metadata now; the rest is set up by the first UpdateAll, which the
        // meta setter or the initial flag requests.
        m_StepPreview.StepItemMeta = this.StepItemMeta;

        this.InitLayoutSnapIn();

        // Start reads the metadata without a null check, so StepItemMeta must be assigned before
        // Start runs.
        this.m_StepNoDepthContoller.m_depth = this.StepItemMeta.CachedStepItemData.StepNumberDepth;

        // Syncs the selection flags with the page view's current state.
        HandleSelectingComponentChanged();
	}

	/// <summary>
	/// Inits the event handelr.
	/// </summary>
	private void initEventHandelr()
	{
	    //ui callback
		m_StepNoEventListener.onClick+= delegate(GameObject obj ) 
		{
			// Clicking or starting to drag the step number selects it in the current page view.
			// Both handlers check for a page view first.
			if(Ins_PageDesign_PageView.Current!=null)
			{
				Ins_PageDesign_PageView.Current.SetSelectedComponent( StepItemMeta,  Ins_PageDesign_PageView.SelectingComponentT.StepNumber);
			}
		};

        this.m_StepNoEventListener.onDragStart+= delegate(GameObject obj ) 
		{
			if(Ins_PageDesign_PageView.Current!=null)
			{
				Ins_PageDesign_PageView.Current.SetSelectedComponent( StepItemMeta,  Ins_PageDesign_PageView.SelectingComponentT.StepNumber);
			}
		};
        
		this.m_StepNoEventListener.onHover+= delegate(GameObject obj ,bool isOver) 
		{
			// Hovering the step number only updates its flag; UpdateSelection then shows or hides
			// the step number overlay.
			this.IsStepNoHover = isOver;
            IsNeedUpdateSelectionState = true;
        };

		this.m_RotationIndicatorDrag.onDragEnd += delegate(GameObject obj)
		{
	        // After moving the indicator, this step becomes the page view's selected step, and the
	        // new rect is stored as fractions of the step size.
	        if (Ins_PageDesign_PageView.Current != null)
	        {
	            Ins_PageDesign_PageView.Current.SelectingStepItemMeta = this.StepItemMeta;
            }

            this.HandleUpdateRotationIndicatorLayout();
		};
        
		// Subscribed here and removed in OnDestroy.
		Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;

        // Resize bar callbacks from ldgraphic ui.
        foreach (var item in m_GameObject_ResizeBars.transform.GetComponentsInChildren<UIEventListener>())
        {
            // After any resize bar drag, the widget's current position and size are turned back
            // into fractional insets into the slot, clamped at zero. Example: x 80 and width 640
            // in an 800-wide slot give xMin 0.1 and xMax -(80 + 640 - 800) / 800 = 0.1.
            item.onDragEnd += delegate(GameObject obj)
            {
                Rect posOffset = new Rect();
                posOffset.xMin = Mathf.Max(0 , this.m_MainWidget.transform.localPosition.x / ParentSlot.SlotWidth);
				posOffset.xMax = Mathf.Max(0 , -(this.m_MainWidget.transform.localPosition.x + this.m_MainWidget.width - ParentSlot.SlotWidth) / ParentSlot.SlotWidth);
				posOffset.yMin = Mathf.Max(0 , this.m_MainWidget.transform.localPosition.y / ParentSlot.SlotHeight);
				posOffset.yMax = Mathf.Max(0 , -(this.m_MainWidget.transform.localPosition.y + this.m_MainWidget.height - ParentSlot.SlotHeight) / ParentSlot.SlotHeight);
				
					// An unchanged rect only notifies the page data that slot sizes changed. A
					// changed rect is sent to the wrapper as a resize of this step.
					if(posOffset == StepItemMeta.CachedStepItemData.ContentRectOffset)
					{
						StepItemMeta.CachedStepItemData.ParentSlotItemData.ParentPageItemData.NotifySlotSizeChanged();
					}
					else
					{
						BelleMexWrapper.Instance.Ins_PageDesign_StepItem_Resize(this.StepItemMeta.CachedStepItemData, posOffset, true);
					}
			};
        }

        // Step number context menu here.
        m_PopUpListRoot_ContextMenu_StepNumber.onSelectMenuItem += (item =>
        {
            // The depth controller applies the menu command, and then the old and new depths
            // decide the range sent to the wrapper. Moving up from 3 to 5 sends 2 and 6, and
            // moving down from 5 to 3 sends 6 and 2.
            var prevDepth = StepItemMeta.CachedStepItemData.StepNumberDepth;
            m_StepNoWidget.GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
            var newDepth = StepItemMeta.CachedStepItemData.StepNumberDepth;
            if (newDepth > prevDepth)
            {
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(
                    StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.StepNumber,
                    prevDepth - 1, newDepth + 1, true);
            }
            else
            {
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(
                    StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.StepNumber,
                    prevDepth + 1, newDepth - 1, true);
            }
        });
    }

    /// <summary>
    /// Handles the selecting component changed.
    /// </summary>
    void HandleSelectingComponentChanged()
    {
        // Render copies keep their selection flags untouched.
        if (IsForRendering)
        {
            return;
        }
		// Both flags come from the same page view state, so at most one of them is true: step
		// number selected, or step preview selected.
		IsStepNoSelected = this.StepItemMeta == Ins_PageDesign_PageView.Current.SelectingStepItemMeta
	        && Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.StepNumber;
        
		IsSelected = this.StepItemMeta == Ins_PageDesign_PageView.Current.SelectingStepItemMeta
			&& Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.StepPrview;

        // The page view holds this step number's depth controller while the step number is
        // selected. The controller is cleared only if it still points here, so another item's
        // controller is not dropped.
        if (IsStepNoSelected)
        {
            Ins_PageDesign_PageView.Current.SelectingComponentDepthController = m_StepNoDepthContoller;
        }
        else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == m_StepNoDepthContoller)
        {
            Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
        }

		// The overlays change on the next Update through UpdateSelection.
		IsNeedUpdateSelectionState = true;
    }
}
