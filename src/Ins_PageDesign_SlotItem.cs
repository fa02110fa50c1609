/*
 * Turns one slot's meta into live UI objects and keeps them current by polling dirty flags. Events
 * from the slot meta and from the slot's step data only set flags, and Update acts on them later:
 * it rebuilds every child through UpdateContents, forwards a step layout change to the step meta,
 * or adds and removes single buffer exchange arrows. AddContents picks a prefab by the concrete
 * meta type. Step items go under m_Container and are sized from the step's rect offsets. Other
 * items go under the parent page's slot container, are tracked in m_insertedItemSet and take the
 * page's depth root. A static field lets only one slot show its highlight at a time.
 */
using System.Collections.Generic;

using UnityEngine;

public class Ins_PageDesign_SlotItem : MonoBehaviour
{
    // Prefabs assigned in inspector.
    public GameObject StepItemPrefab;
    public GameObject ImageItemPrefab;
    public GameObject TextItemPrefab;
    public GameObject ArrowItemPrefab;
    public GameObject SizeGuideItemPrefab;
    public GameObject ColorGuideItemPrefab;
    public GameObject BOMItemPrefab;
    /// <summary>
    /// m_HighlightGO is switched by the Highlight setter; m_Container is the parent only for step
    /// items, since every other content type is placed under the page's slot container.
    /// </summary>
    public GameObject m_HighlightGO;
    public GameObject m_Container;

    /// <summary>
    /// Assigned through SlotMeta so that event subscriptions move with it.
    /// </summary>
    Ins_PageDesign_SlotItemMeta m_slotMeta;

    /// <summary>
    /// Shared by all instances: the slot whose highlight is on, or null when none is.
    /// </summary>
    private static Ins_PageDesign_SlotItem LastHighlightSlot = null;

    /// <summary>
    /// Starts true so that Start builds the contents once when SlotMeta was assigned before the
    /// first frame.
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

    /// <summary>
    /// Set by the meta's onStepLayoutChanged event and cleared in Update, which then notifies
    /// StepItemMeta.
    /// </summary>
    bool m_IsNeedUpdateStepLayout;
    public bool IsNeedUpdateStepLayout {
        get {
            return m_IsNeedUpdateStepLayout;
        }
        set {
            m_IsNeedUpdateStepLayout = value;
        }
    }

    bool m_IsNeedUpdateBufferExchangeArrows;
    public bool IsNeedUpdateBufferExchangeArrows {
        get {
            return m_IsNeedUpdateBufferExchangeArrows;
        }
        set {
            m_IsNeedUpdateBufferExchangeArrows = value;
        }
    }

    /// <summary>
    /// Set by the selection event and cleared in UpdateContents; nothing in this class acts on it
    /// beyond that.
    /// </summary>
    public bool IsNeedUpdateSelectionState { get; set; }

    /// <summary>
    /// IsForRendering and ComponentScale are copied onto each item that AddContents creates, so
    /// they must be set before contents are built.
    /// </summary>
    public bool IsForRendering { get; set; }
    public int ComponentScale { get; set; }

    /// <summary>
    /// Maps each buffer exchange that has a visible arrow to its arrow object, so Update can add or
    /// remove one arrow without a full rebuild. Dictionary.Add throws on a repeated key, so each
    /// exchange may appear only once across the step and its callout steps.
    /// </summary>
    Dictionary<Ins_BufferExchangeItemData, GameObject> m_BufferExchangeDataToGameObjectDic = new Dictionary<Ins_BufferExchangeItemData, GameObject>();

    public Ins_PageDesign_PageItem ParentPageItem { get; set; }

    public Ins_PageDesign_SlotItemMeta SlotMeta {
        get {
            return m_slotMeta;
        }
        set {
            // Reassigning the same meta returns early, which avoids a double subscription and a
            // needless rebuild.
            if (m_slotMeta == value){
                return;
            }

            // Unsubscribe from the old meta before swapping and subscribe to the new one after,
            // then flag a full rebuild for the next Update.
            RemoveEventHander();
    
            m_slotMeta = value;
           
            AddEventHandler();

            IsNeedUpdateAll = true;
        }
    }

    public int SlotWidth {
        get {
            // Read from the UIWidget on this GameObject each time, so the slot needs that
            // component.
            return GetComponent<UIWidget>().width;
        }
    }

    public int SlotHeight {
        get {
            return GetComponent<UIWidget>().height;
        }
    }

    public bool Highlight {
        set {
            // Turning on: if another slot holds the highlight, a recursive call with false turns
            // it off and clears the static field; then this slot lights up and is recorded.
            // Example: A is lit and B.Highlight = true runs, so A's object goes off, the field
            // becomes null, then B's object goes on and the field becomes B.
            if (value){
                if (LastHighlightSlot == this){
                    return;
                }

                if (LastHighlightSlot != null) {
                    LastHighlightSlot.Highlight = false;
                }

                m_HighlightGO.SetActive(value);

                LastHighlightSlot = this;
            }
            else{
                // Setting false on a slot that is not the recorded one also turns the recorded one
                // off, so false clears any highlight.
                if (LastHighlightSlot != null && LastHighlightSlot != this) {
                    LastHighlightSlot.Highlight = false;
                }

                m_HighlightGO.SetActive(value);

                LastHighlightSlot = null;
            }
        }
    }

    void AddEventHandler()
    {
        if (m_slotMeta == null) {
            return;
        }

        m_slotMeta.onChanged += new Ins_PageDesign_SlotItemMeta.VoidDelegate(HandleChanged);

        m_slotMeta.onStepLayoutChanged += new Ins_PageDesign_SlotItemMeta.VoidDelegate(HandleStepLayoutChanged);

        m_slotMeta.onSelectionStateChanged += new Ins_PageDesign_SlotItemMeta.VoidDelegate(HandleChangedSelectionState);

        // The buffer exchange event is subscribed only when the slot's data carries step data;
        // RemoveEventHander uses the same check to undo it.
        if (m_slotMeta.SlotData.StepItemData != null) {
            m_slotMeta.SlotData.StepItemData.onBufferExchangeStateChanged += new Ins_StepItemData.VoidDelegate(HandleBufferExchangeStateChanged);
        }
    }

    void RemoveEventHander()
    {
        if (m_slotMeta == null) {
            return;
        }

        // Removing with a newly built delegate works because C# delegate equality compares target
        // and method, not the instance.
        m_slotMeta.onChanged -= new Ins_PageDesign_SlotItemMeta.VoidDelegate(HandleChanged);

        m_slotMeta.onStepLayoutChanged -= new Ins_PageDesign_SlotItemMeta.VoidDelegate(HandleStepLayoutChanged);

        m_slotMeta.onSelectionStateChanged -= new Ins_PageDesign_SlotItemMeta.VoidDelegate(HandleChangedSelectionState);

        if (m_slotMeta.SlotData.StepItemData != null) {
            m_slotMeta.SlotData.StepItemData.onBufferExchangeStateChanged -= new Ins_StepItemData.VoidDelegate(HandleBufferExchangeStateChanged);
        }
    }

    /// <summary>
    /// Each handler only raises a flag, so several events in one frame lead to one rebuild in
    /// Update.
    /// </summary>
    void HandleChanged()
    {
        IsNeedUpdateAll = true;
    }

    void HandleStepLayoutChanged()
    {
        IsNeedUpdateStepLayout = true;
    }

    void HandleChangedSelectionState()
    {
        IsNeedUpdateSelectionState = true;
    }

    void HandleBufferExchangeStateChanged()
    {
        IsNeedUpdateBufferExchangeArrows = true;
    }

    /// <summary>
    /// Flags are cleared before the rebuild, so an event raised while items are being added sets
    /// them again for the next frame.
    /// </summary>
    public void UpdateContents() 
    {
        IsNeedUpdateAll = false;

        IsNeedUpdateSelectionState = false;

        m_BufferExchangeDataToGameObjectDic.Clear();

        // Destroys the step items, which are the only items parented here; items under the page
        // container must be destroyed through the tracked set.
        NGUITools.DestroyChildren(m_Container.transform);

        // Destory inserted items.
        DestroyInsertedItems();

        foreach (Ins_IPageDesign_ContentItemMeta meta in SlotMeta.Contents.ContentsList) {
            AddContents(meta);
        }
    }

    /// <summary>
    /// Holds items parented to the page's slot container rather than to this slot, which destroying
    /// this slot's children would not reach.
    /// </summary>
    HashSet<GameObject> m_insertedItemSet = new HashSet<GameObject>();

    void DestroyInsertedItems()
    {
        foreach (GameObject item in m_insertedItemSet) {
            // GameObject.Destroy takes effect at the end of the frame, not right away.
            GameObject.Destroy(item);
        }
    }

    /// <summary>
    /// NGUI sends OnClick to a clicked object with a collider; this makes the slot's meta the
    /// selected slot on the current page view and clears any selected component.
    /// </summary>
    void OnClick()
    {
        // Show selecting cursor
        Ins_PageDesign_PageView.Current.SelectingSlotMeta = SlotMeta;

        Ins_PageDesign_PageView.Current.SetSelectedComponent(null, Ins_PageDesign_PageView.SelectingComponentT.None, null);
    }

    /// <summary>
    /// Chooses a branch by the meta's runtime type. If none matches, nothing is created and null is
    /// returned. Callers use the returned object to record arrows.
    /// </summary>
    public GameObject AddContents(Ins_IPageDesign_ContentItemMeta meta)
    {
        GameObject newItem = null;
        if (meta is Ins_PageDesign_StepItemMeta) {
            newItem = GameObject.Instantiate(StepItemPrefab) as GameObject;
            newItem.transform.SetParent(m_Container.transform);
            newItem.transform.localScale = Vector3.one;
            newItem.SetActive(true);

            Ins_PageDesign_StepItem stepItem = newItem.GetComponent<Ins_PageDesign_StepItem>();
            stepItem.ParentSlot = this;
            stepItem.StepItemMeta = meta as Ins_PageDesign_StepItemMeta;
            stepItem.IsForRendering = IsForRendering;
            stepItem.SetComponentScale(ComponentScale);

            // Remembered so Update can forward layout changes; when a slot holds several step
            // metas, the last one added is kept.
            StepItemMeta = meta as Ins_PageDesign_StepItemMeta;

            {
                var widget = newItem.GetComponent<UIWidget>();
                // Offsets are fractions of the slot size. Example: a 400x300 slot with xMin 0.1,
                // xMax 0.1, yMin 0.2 and yMax 0 gives x 40, y 60, width 400*0.8=320 and height
                // 300*0.8=240.
                widget.SetRect(
                    StepItemMeta.CachedStepItemData.m_rectOffset.xMin * SlotWidth, StepItemMeta.CachedStepItemData.m_rectOffset.yMin * SlotHeight, 
                    SlotWidth * (1 - StepItemMeta.CachedStepItemData.m_rectOffset.xMin - StepItemMeta.CachedStepItemData.m_rectOffset.xMax), 
                    SlotHeight * (1 - StepItemMeta.CachedStepItemData.m_rectOffset.yMin - StepItemMeta.CachedStepItemData.m_rectOffset.yMax));
            }

            // Each active exchange that shows an arrow gets one through a recursive call, which
            // takes the arrow branch and lands under the page container.
            foreach (var item in (meta as Ins_PageDesign_StepItemMeta).CachedStepItemData.m_BufferExchanges) {
                if (item.IsActivated && item.IsShowArrow) {
                    m_BufferExchangeDataToGameObjectDic.Add(item, AddContents(new Ins_PageDesign_ArrowItemMeta(item.ArrowItemData)));
                }
            }

            // Arrows for steps inside this step's callouts are also created and kept in the same
            // map, keyed by exchange data.
            List<Ins_CallOutItemData> callouts = (meta as Ins_PageDesign_StepItemMeta).CachedStepItemData.GetCallouts();
            foreach (var callout in callouts) {
                var calloutStepList = callout.GetCalloutStepDataList();
                foreach (var calloutStepData in calloutStepList) {
                    var stepItemData = calloutStepData.StepItemData;
                    foreach (var item in stepItemData.m_BufferExchanges) {
                        if (item.IsActivated && item.IsShowArrow) {
                            m_BufferExchangeDataToGameObjectDic.Add(item, AddContents(new Ins_PageDesign_ArrowItemMeta(item.ArrowItemData)));
                        }
                    }
                }
            }

            

        }
        else if(meta is Ins_PageDesign_ImageItemMeta)
        {
            newItem = GameObject.Instantiate(ImageItemPrefab) as GameObject;
            // Unlike step items, this item lives under the page's slot container and is sized to
            // the full page canvas.
            newItem.transform.SetParent(ParentPageItem.m_slotContainer.transform);
            newItem.transform.localScale = Vector3.one;
            newItem.SetActive(true);

            {
                var widget = newItem.GetComponent<UIWidget>();
                widget.SetRect(0, 0, ParentPageItem.PageCanvasWidth, ParentPageItem.PageCanvasHeight);
            }
            

            Ins_PageDesign_ImageItem imageItem = newItem.GetComponent<Ins_PageDesign_ImageItem>();
            imageItem.ParentSlot = this;
            imageItem.ItemMeta = meta as Ins_PageDesign_ImageItemMeta;
            imageItem.IsForRendering = IsForRendering;
            imageItem.ComponentScale = ComponentScale;

            m_insertedItemSet.Add(newItem);
            newItem.GetComponent<DepthController>().m_root = ParentPageItem.m_depthRoot;
        }
        else if (meta is Ins_PageDesign_TextItemMeta)
        {
            Ins_PageDesign_TextItemMeta textItemMeta = meta as Ins_PageDesign_TextItemMeta;
            newItem = GameObject.Instantiate(TextItemPrefab) as GameObject;
            newItem.transform.SetParent(ParentPageItem.m_slotContainer.transform);
            newItem.transform.localScale = Vector3.one;
            newItem.SetActive(true);

            {
                UIWidget text = newItem.GetComponent<UIWidget>();
                text.SetRect(0, 0, ParentPageItem.PageCanvasWidth, ParentPageItem.PageCanvasHeight);
            }

            Ins_PageDesign_TextItem textItem = newItem.GetComponent<Ins_PageDesign_TextItem>();
            textItem.ParentSlot = this;
            textItem.ItemMeta = textItemMeta;
            textItem.IsForRendering = IsForRendering;
            textItem.ComponentScale = ComponentScale;
            // Text items are the only ones here refreshed right away with UpdateAll after their
            // properties are set.
            textItem.UpdateAll();

            m_insertedItemSet.Add(newItem);
            newItem.GetComponent<DepthController>().m_root = ParentPageItem.m_depthRoot;
        }
        else if (meta is Ins_PageDesign_ArrowItemMeta) 
        {
            Ins_PageDesign_ArrowItemMeta arrowItemMeta = meta as Ins_PageDesign_ArrowItemMeta;
            newItem = GameObject.Instantiate(ArrowItemPrefab) as GameObject;
            newItem.transform.SetParent(ParentPageItem.m_slotContainer.transform);
            newItem.transform.localScale = Vector3.one;
            newItem.SetActive(true);

            {
                var widget = newItem.GetComponent<UIWidget>();
                widget.SetRect(0, 0, ParentPageItem.PageCanvasWidth, ParentPageItem.PageCanvasHeight);
            }

            Ins_PageDesign_ArrowItem arrowItem = newItem.GetComponent<Ins_PageDesign_ArrowItem>();
            arrowItem.ParentSlot = this;
            arrowItem.ItemMeta = arrowItemMeta;
            arrowItem.IsForRendering = IsForRendering;
            arrowItem.ComponentScale = ComponentScale;

            m_insertedItemSet.Add(newItem);
            newItem.GetComponent<DepthController>().m_root = ParentPageItem.m_depthRoot;
        }
        else if (meta is Ins_PageDesign_SizeGuideItemMeta)
        {
            Ins_PageDesign_SizeGuideItemMeta sizeGuideItemMeta = meta as Ins_PageDesign_SizeGuideItemMeta;
            newItem = GameObject.Instantiate(SizeGuideItemPrefab) as GameObject;
            newItem.transform.SetParent(ParentPageItem.m_slotContainer.transform);
            newItem.transform.localScale = Vector3.one;
            newItem.SetActive(true);

            {
                var widget = newItem.GetComponent<UIWidget>();
                widget.SetRect(0, 0, ParentPageItem.PageCanvasWidth, ParentPageItem.PageCanvasHeight);
            }

            Ins_PageDesign_SizeGuideItem sizeGuideItem = newItem.GetComponent<Ins_PageDesign_SizeGuideItem>();
            sizeGuideItem.ParentSlot = this;
            sizeGuideItem.ItemMeta = sizeGuideItemMeta;
            sizeGuideItem.IsForRendering = IsForRendering;
            sizeGuideItem.ComponentScale = ComponentScale;

            m_insertedItemSet.Add(newItem);
            newItem.GetComponent<DepthController>().m_root = ParentPageItem.m_depthRoot;
        }
        else if (meta is Ins_PageDesign_ColorGuideItemMeta)
        {
            Ins_PageDesign_ColorGuideItemMeta colorGuideItemMeta = meta as Ins_PageDesign_ColorGuideItemMeta;
            newItem = GameObject.Instantiate(ColorGuideItemPrefab) as GameObject;
            newItem.transform.SetParent(ParentPageItem.m_slotContainer.transform);
            newItem.transform.localScale = Vector3.one;
            newItem.SetActive(true);

            {
                var widget = newItem.GetComponent<UIWidget>();
                widget.SetRect(0, 0, ParentPageItem.PageCanvasWidth, ParentPageItem.PageCanvasHeight);
            }

            Ins_PageDesign_ColorGuideItem colorGuideItem = newItem.GetComponent<Ins_PageDesign_ColorGuideItem>();
            colorGuideItem.ParentSlot = this;
            colorGuideItem.ItemMeta = colorGuideItemMeta;
            colorGuideItem.IsForRendering = IsForRendering;
            colorGuideItem.ComponentScale = ComponentScale;



            m_insertedItemSet.Add(newItem);
            newItem.GetComponent<DepthController>().m_root = ParentPageItem.m_depthRoot;
        }
        else if (meta is Ins_PageDesign_BOMItemMeta)
        {
            // The BOM item gets no ParentSlot and no SetRect; it is given the page item instead,
            // and its drag region is bound to the page slot container's widget with contentRect
            // cleared.
            newItem = GameObject.Instantiate(BOMItemPrefab) as GameObject;
            newItem.transform.SetParent(ParentPageItem.m_slotContainer.transform);
            newItem.transform.localScale = Vector3.one;
            newItem.SetActive(true);

            Ins_PageDesign_BOMItem bomItem = newItem.GetComponent<Ins_PageDesign_BOMItem>();
            bomItem.ItemMeta = meta as Ins_PageDesign_BOMItemMeta;
            bomItem.IsForRendering = IsForRendering;
            bomItem.ParentPageItem = ParentPageItem;
            bomItem.ComponentScale = ComponentScale;

            newItem.GetComponent<UIDragObject>().widgetRegion = ParentPageItem.m_slotContainer.GetComponent<UIWidget>();
            newItem.GetComponent<UIDragObject>().contentRect = null;

            m_insertedItemSet.Add(newItem);
            newItem.GetComponent<DepthController>().m_root = ParentPageItem.m_depthRoot;
        }

        return newItem;
    }

    /// <summary>
    /// Start runs before the first Update, and UpdateContents clears IsNeedUpdateAll, so the first
    /// Update does not build a second time.
    /// </summary>
    void Start() 
    {
        if (SlotMeta != null && IsNeedUpdateAll) {
            UpdateContents();
        }
    }

    /// <summary>
    /// Unsubscribes first so meta events stop reaching this component, then destroys the page-level
    /// items, which would not go away with this object.
    /// </summary>
    void OnDestroy()
    {
        // Remove event handler.
        RemoveEventHander();

        // Destory inserted items.
        DestroyInsertedItems();
    }

    /// <summary>
    /// Order matters: a full rebuild clears the pending layout flag, so no layout notice is sent in
    /// that frame, and arrow changes are then applied against the freshly filled map.
    /// </summary>
    void Update()
    {
        if(SlotMeta == null)
        {
            return;
        }

        // if the step contents was changed, the component item will be re-created.
        if (IsNeedUpdateAll) {
            IsNeedUpdateStepLayout = false;
            UpdateContents();
        }

        if (IsNeedUpdateStepLayout) {
            IsNeedUpdateStepLayout = false;
            if (StepItemMeta != null) {
                // Forwards the change to the step meta that AddContents recorded.
                StepItemMeta.NotifyChangedStepLayout();
            }
        }

        if (IsNeedUpdateBufferExchangeArrows) {
            IsNeedUpdateBufferExchangeArrows = false;
            // Reconciles arrows only for the slot's own step data, not for callout steps. An
            // exchange that is active, shown and has no arrow gets one; an inactive or hidden
            // exchange with an arrow has it destroyed at once and removed from the map; any other
            // case is left as it is.
            if (m_slotMeta.SlotData.StepItemData != null) {
                GameObject arrowObj = null;
                foreach (Ins_BufferExchangeItemData item in m_slotMeta.SlotData.StepItemData.m_BufferExchanges) {
                    // TryGetValue sets arrowObj to null when the key is missing, so reusing the
                    // variable across iterations does not carry a stale object.
                    m_BufferExchangeDataToGameObjectDic.TryGetValue(item, out arrowObj);
                    if (item.IsActivated && item.IsShowArrow && arrowObj == null){
                        m_BufferExchangeDataToGameObjectDic.Add(item, AddContents(new Ins_PageDesign_ArrowItemMeta(item.ArrowItemData)));
                    }
                    else if(!item.IsActivated || !item.IsShowArrow){
                        if (arrowObj != null) {
                            GameObject.DestroyImmediate(arrowObj);
                            m_BufferExchangeDataToGameObjectDic.Remove(item);
                        }
                    }
                }
            }
        }
     
    }

    Ins_PageDesign_StepItemMeta StepItemMeta { get; set; }

    /// <summary>
    /// Converts the widget's pivot-based local position to its top-left corner, divided by the slot
    /// size. Example: a 100x50 widget with pivot (0.5,0.5) at (200,150) has its corner at
    /// (150,175); in a 400x300 slot that gives about (0.375,0.583).
    /// </summary>
    public Vector2 GetComponentSlotPosition(UIWidget widget)
    {
        Vector3 slotLocalPosition = widget.transform.localPosition + new Vector3(-widget.width * widget.pivotOffset.x, widget.height * (1 - widget.pivotOffset.y), 0);

        Vector2 slotPosition = new Vector2((slotLocalPosition.x) / (SlotWidth), (slotLocalPosition.y) / (SlotHeight));
        return slotPosition;
    }

    /// <summary>
    /// Inverse of GetComponentSlotPosition: (0.375*400+50, 0.583*300-25) gives (200,150) again for
    /// the same widget.
    /// </summary>
    public Vector2 GetComponentLocalPosition(UIWidget widget, Vector2 slotPosition)
    {
        Vector2 pivot = widget.pivotOffset;

        Vector2 m_localPosition = new Vector2(slotPosition.x * SlotWidth + widget.width * pivot.x, (slotPosition.y * SlotHeight - widget.height * (1 - pivot.y)));

        return m_localPosition;
    }
}
