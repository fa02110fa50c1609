/*
 * Shows the active model's steps as a virtualized, scrollable column of cards, each 200 units
 * tall, and reuses a small pool of card objects under the flow layout instead of making one per
 * step. Event handlers and public calls mostly just raise flags. Update then does the work in a
 * fixed order each frame: rebuild the step-to-meta map, re-index metas and heights, redraw the
 * visible cards, and scroll so the current step is in view. The vertical scrollbar value and the
 * panel's clip offset are converted into each other, and both scrollbar changes and momentum moves
 * flag a redraw. It also drives auto-scroll near the view's edges while dragging and shows
 * drag-drop highlight widgets.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Ins_StepEditor_StepCardList : MonoBehaviour
{
    /// <summary>
    /// Assigned to the instance in Start.
    /// </summary>
    public static Ins_StepEditor_StepCardList Current;
    public delegate void FloatInputDelegate(float y);
    /// <summary>
    /// Receives the scroll-position change from each momentum move; see AddOnAutoScrollMoveEvent.
    /// </summary>
    private event FloatInputDelegate onAutoScrollMove;

    public GameObject StepEditItemPrefab;
    UIFlow flowlayout = null;
    UIScrollView scrollView = null;
    UIWidget scrollViewWidget = null;
    UIScrollBar verticalScrollBar = null;
    UIPanel uiPanel = null;

    /// <summary>
    /// View height last used for layout. Update compares it with the widget's height every frame,
    /// so its starting 0 makes the first Update clear the pool and redraw.
    /// </summary>
    int m_scrollViewHeight = 0;
    /// <summary>
    /// 1 scrolls toward the top, -1 toward the bottom and 0 stops; set by CheckAutoScrollMove and
    /// acted on in Update.
    /// </summary>
    int m_autoScrollDirection = 0;

    /// <summary>
    /// Scroll view's local y at the last momentum move, used to report how far it moved.
    /// </summary>
    float m_scrollPosition = 0;

    /// <summary>
    /// Deferred-work flags, consumed in Update in the order rebuild, re-index, redraw, adjust
    /// scroll.
    /// </summary>
    bool m_isNeedReDrawAll = false;
    bool m_isNeedRebuildAll = false;
    bool m_isNeedToRecalculateItemIndex = false;
    bool m_isNeedAdjustScrollBarPosToCurrentStep = false;

    LDrawModel m_ActiveModel;
    /// <summary>
    /// Step metas in the model's step order, filled by CalculateIndexingOfItems.
    /// </summary>
    List<Ins_StepEditor_StepItemMeta> m_AllStepMetaList = new List<Ins_StepEditor_StepItemMeta>();
    /// <summary>
    /// Keeps the same meta for a step across re-indexing. Only ReBuildAll clears it, so a rebuild
    /// creates fresh metas.
    /// </summary>
    Dictionary<LDrawStep, Ins_StepEditor_StepItemMeta> m_LDrawStepToStepMetaDic = new Dictionary<LDrawStep, Ins_StepEditor_StepItemMeta>();
    float m_totalHeight = 0;
    /// <summary>
    /// Every item gets this height, so an item's top is 200 times its index.
    /// </summary>
    const int StepItemHeight = 200;

    /// <summary>
    /// Metas and card transforms drawn by the last RedrawAll, in pool slot order.
    /// </summary>
    List<Ins_StepEditor_StepItemMeta> currentVisibleMeta = new List<Ins_StepEditor_StepItemMeta>();
    List<Transform> currentVisibleItem = new List<Transform>();
    /// <summary>
    /// Number of indexed items, recalculated by CalculateIndexingOfItems.
    /// </summary>
    int m_numOfItems = 3;
    /// <summary>
    /// These lists are indexed by item index and hold each item's top y, height and meta;
    /// re-indexing refills all three to the same length.
    /// </summary>
    List<int> m_indexToYPosDic = new List<int>();
    List<int> m_indexToHeightDic = new List<int>();
    List<Ins_StepEditor_StepItemMeta> m_indexToMeta = new List<Ins_StepEditor_StepItemMeta>();
    StepList.DragDropHighlightType dragDropHighlightType = StepList.DragDropHighlightType.None;
    /// <summary>
    /// Highlight widgets keyed by the int value of DragDropHighlightType, filled in getComponents.
    /// </summary>
    Dictionary<int, UIWidget> dragDropHighlightItemList = new Dictionary<int, UIWidget>();

    /// <summary>
    /// Scrolls just enough to bring itemMeta's card into view, working only from the currently
    /// drawn cards. First s and e become the lowest and highest drawn index. Then the loop finds
    /// the first card whose bottom reaches the view top (the scrolled distance is -clipOffset.y)
    /// and the last card whose top is not past the view bottom.
    /// </summary>
    void AdjustScrollBarPositionForItemMeta(Ins_StepEditor_StepItemMeta itemMeta)
    {
        m_scrollViewHeight = this.scrollViewWidget.height;

        int s = m_numOfItems;
        int e = -1;

        for (int i = 0; i < currentVisibleMeta.Count; i++)
        {
            if (currentVisibleMeta[i].Index > e)
                e = currentVisibleMeta[i].Index;

            if (currentVisibleMeta[i].Index < s)
                s = currentVisibleMeta[i].Index;

        }

        int firstVisibleItemIdx = -1;
        int lastVisibleItemIdx = -1;
        for (int i = s; i <= e; i++)
        {
            // Card lies wholly above the view.
            if (this.m_indexToYPosDic[i] + this.m_indexToHeightDic[i] < -1 * uiPanel.clipOffset.y)
            {
                continue;
            }

            if (firstVisibleItemIdx == -1)
            {
                firstVisibleItemIdx = i;
            }

            lastVisibleItemIdx = i;

            // This card's top is below the view, so the previous card is the last visible one.
            if (this.m_indexToYPosDic[i]  > -1 * uiPanel.clipOffset.y + m_scrollViewHeight)
            {
                lastVisibleItemIdx--;
                break;
            }
        }

        // Scrollbar fraction equal to one card: with total 2000 and view 600 it is 200 / 1400 ≈
        // 0.143.
        float scrollBarMovementPerItemHeight = (StepItemHeight) / (this.m_totalHeight - this.m_scrollViewHeight);
        // Target above the view: the first visible card, which may be only partly shown, is bumped
        // by one unless it is the last drawn card. Example: scrolled 700 with view 600, first
        // visible is 3 (600–800). For target 1 it becomes 4, so the bar moves by −3 cards and
        // scrolls to 100, where card 1 (200–400) is fully shown.
        if (itemMeta.Index < firstVisibleItemIdx)
        {
            if(firstVisibleItemIdx < e)
            {
                firstVisibleItemIdx++;
            }
            verticalScrollBar.value += scrollBarMovementPerItemHeight * (itemMeta.Index - firstVisibleItemIdx);

        }
        else if (itemMeta.Index > lastVisibleItemIdx)
        {
            // Target below the view: the last visible card is stepped back one unless it is the
            // first drawn card, and the bar moves down by the difference.
            if (lastVisibleItemIdx > s)
            {
                lastVisibleItemIdx--;
            }
            verticalScrollBar.value += scrollBarMovementPerItemHeight * (itemMeta.Index - lastVisibleItemIdx);

        }

        // A bar size of 1 means the content fits, so scrolling goes back to the top.
        if (verticalScrollBar.barSize == 1)
            verticalScrollBar.value = 0;

        // Applies the new bar value to the panel and flags a redraw.
        OnHandleVerticalScrollBarValueChanged();
    }

    /// <summary>
    /// Adds one 200-unit entry per indexed meta and returns the total height; for 5 metas the tops
    /// are 0, 200, …, 800 and the total is 1000.
    /// </summary>
    private int CalculateHeightOfItems()
    {
        m_indexToHeightDic.Clear();
        m_indexToYPosDic.Clear();
        int currentY = 0;
        for (int i = 0; i < m_indexToMeta.Count; i++)
        {
            m_indexToHeightDic.Add(StepItemHeight);
            m_indexToYPosDic.Add(currentY);
            currentY += StepItemHeight;
        }
        return currentY;
    }

    /// <summary>
    /// Re-indexes from 0 and recomputes heights. It sizes the scrollbar thumb as view/total with a
    /// floor of 0.05, so 600/2000 gives 0.3 and 600/20000 gives 0.05. Then it flags a redraw.
    /// </summary>
    private void CalculateIndexingOfItems()
    {
        this.m_indexToMeta.Clear();
        m_numOfItems = this.CalculateIndexingOfItems(0);
        m_totalHeight = CalculateHeightOfItems();
        verticalScrollBar.barSize = Mathf.Max(this.scrollViewWidget.height / m_totalHeight, 0.05f);
        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// Builds the meta list for every step of the active model, reusing metas from the step map,
    /// and numbers them from index. It returns the next free index, which is the item count when
    /// index is 0. With no step editor or no current step it returns 0 and leaves m_indexToMeta as
    /// the caller cleared it.
    /// </summary>
    private int CalculateIndexingOfItems(int index)
    {
        this.m_AllStepMetaList.Clear();

        if (Ins_StepEditor.Current == null || Ins_StepEditor.Current.CurrentStep == null)
        {
            return 0;
        }

        this.m_ActiveModel = Ins_StepEditor.Current.ActiveModel;

        Ins_StepEditor_StepItemMeta meta;

        for (int i = 0; i < this.m_ActiveModel.Steps.Count; i++)
        {
            if (!this.m_LDrawStepToStepMetaDic.TryGetValue(this.m_ActiveModel.Steps[i], out meta))
            {
                // Position i only sets a new meta's title; a reused meta keeps the title it was
                // created with.
                meta = new Ins_StepEditor_StepItemMeta(this.m_ActiveModel.Steps[i], i);
            }
            m_AllStepMetaList.Add(meta);
            // Reuse is keyed on the step object.
            m_LDrawStepToStepMetaDic[this.m_ActiveModel.Steps[i]] = meta;
        }

        for (int i = 0; i < m_AllStepMetaList.Count; i++)
        {
            meta = m_AllStepMetaList[i];
            meta.Index = index;
            this.m_indexToMeta.Add(meta);
            index++;
        }
        return index;
    }

    /// <summary>
    /// DestroyImmediate removes the children before the redraw that Update runs later in the same
    /// frame.
    /// </summary>
    private void DestroyAllVisibleItem()
    {
        List<Transform> children = flowlayout.GetChildList();
        Transform deleteTarget = null;
        for (int i = 0; i < children.Count; i++)
        {
            deleteTarget = children[i];
            DestroyImmediate(deleteTarget.gameObject);
        }
        currentVisibleItem.Clear();
        currentVisibleMeta.Clear();
    }

    /// <summary>
    /// Clearing the map forces fresh metas. The flag is set before Update's re-index check, so the
    /// re-index runs in the same frame.
    /// </summary>
    private void ReBuildAll()
    {
        m_isNeedToRecalculateItemIndex = true;
        m_LDrawStepToStepMetaDic.Clear();
    }

    /// <summary>
    /// Lays out the card pool for the current scroll position. First s and e become the first and
    /// last items overlapping the view, and s moves up one as a buffer. The pool has
    /// ceil(view/200)+2 slots, and slot i shows an item whose index leaves remainder i when divided
    /// by the pool size, so a card keeps its item while scrolling. Example: view 600 gives 5 slots;
    /// scrolled 700 gives s=2 after the buffer, e=6, realIndexTop=0, and slots 0–4 show items 5, 6,
    /// 2, 3 and 4.
    /// </summary>
    private void RedrawAll()
    {
        currentVisibleMeta.Clear();
        currentVisibleItem.Clear();
        m_scrollViewHeight = scrollViewWidget.height;

        int s = -1;
        int e = -1;
        for (int i = 0; i < m_numOfItems; i++)
        {
            if (this.m_indexToYPosDic[i] + this.m_indexToHeightDic[i] <= -1 * uiPanel.clipOffset.y)
            {
                continue;
            }
            if (s == -1)
            {
                s = i;
            }
            e = i;
            if (this.m_indexToYPosDic[i] + this.m_indexToHeightDic[i] > -1 * uiPanel.clipOffset.y + m_scrollViewHeight)
            {
                break;
            }
        }

        if (s > 0)
        {
            s--;
        }

        // Draw Step
        int numOfItemsInView = (int)(Mathf.Ceil(m_scrollViewHeight * 1f / StepItemHeight) + 2);
        int realIndexTop = (s / numOfItemsInView) * numOfItemsInView;
        // Items are placed downward from half the view height: each rect's bottom is at ysubtract
        // − ypos − height.
        int ysubtract = m_scrollViewHeight / 2;
        List<Transform> children = flowlayout.GetChildList();
        Transform child = null;
        for (int i = 0; i < numOfItemsInView; i++)
        {
            int index = realIndexTop + i;

            // An index outside s..e is shifted by one pool length, but only when the result stays
            // in range.
            if (index < s && index + numOfItemsInView < m_numOfItems)
            {
                index += numOfItemsInView;
            }
            else if (index > e && index - numOfItemsInView >= 0)
            {
                index -= numOfItemsInView;
            }
            // Reuses the child at this slot, or leaves it null so a card is created below.
            if (i >= children.Count)
            {
                child = null;
            }
            else
            {
                child = children[i];
            }
            Ins_StepEditor_StepItemMeta meta = null;
            if (m_indexToMeta.Count > index)
            {
                meta = m_indexToMeta[index];
                int height = m_indexToHeightDic[index];
                int ypos = m_indexToYPosDic[index];

                // Only StepItem metas get a card; other types leave child unchanged.
                switch (meta.MetaType)
                {
                    case MetaTypeT.StepItem:
                        if (child == null)
                        {
                            child = GameObject.Instantiate(StepEditItemPrefab).transform;
                            child.gameObject.SetActive(true);
                            child.SetParent(this.flowlayout.transform);
                            child.localScale = Vector3.one;
                        }
                        child.GetComponent<Ins_StepEditor_StepCardItem>().StepItemMeta = meta;
                        break;
                }

                // Sibling order follows slot order, and the rect spans the view's full width,
                // centred horizontally.
                if (child != null)
                {
                    child.SetSiblingIndex(i);
                    currentVisibleMeta.Add(meta);
                    currentVisibleItem.Add(child);
                    child.GetComponent<UIWidget>().SetRect(-this.scrollViewWidget.width / 2, -ypos - height + ysubtract, scrollViewWidget.width, height);
                }
            }
            // Slots with no item lose their card; e.g. with 2 items and 5 slots, the children in
            // slots 2–4 are destroyed.
            if (meta == null && child != null)
            {
                DestroyImmediate(child.gameObject);
                child = null;
            }
        }
        // The bar value is the scrolled fraction: scrolled 700 with total 2000 and view 600 gives
        // 0.5.
        this.verticalScrollBar.value = (-1 * this.uiPanel.clipOffset.y) /
            (this.m_totalHeight - this.m_scrollViewHeight);

        // The bar is hidden when the thumb covers (nearly) the whole track.
        if (verticalScrollBar.barSize > 0.999f)
        {
            verticalScrollBar.gameObject.SetActive(false);
        }
        else
        {
            verticalScrollBar.gameObject.SetActive(true);
        }

        // The content fits the view, so the panel is pinned to the top.
        if (m_totalHeight <= m_scrollViewHeight)
        {
            this.uiPanel.clipOffset = Vector2.zero;
            this.uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1;
            verticalScrollBar.value = 0;
        }
    }

    /// <summary>
    /// Reports the scroll delta to auto-scroll listeners, resets to the top when the panel is
    /// taller than the content, and flags a redraw.
    /// </summary>
    private void OnScrollViewMove()
    {
        float previousY = m_scrollPosition;
        m_scrollPosition = scrollView.transform.localPosition.y;

        if (onAutoScrollMove != null)
        {
            onAutoScrollMove(previousY - m_scrollPosition);
        }
        if (scrollView.GetComponent<UIPanel>().height > m_totalHeight)
        {
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1;
            verticalScrollBar.value = 0;
        }
        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// Inverse of the bar value set in RedrawAll: value 0.5 with total 2000 and view 600 gives
    /// clipOffset.y −700 and panel y 700, so the panel moves opposite to the clip offset.
    /// </summary>
    private void OnHandleVerticalScrollBarValueChanged()
    {
        this.uiPanel.clipOffset = new Vector2(0, -1 * verticalScrollBar.value * (m_totalHeight - m_scrollViewHeight));
        this.uiPanel.transform.localPosition = new Vector3(0, -1 * uiPanel.clipOffset.y, 0);

        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// Rebuilds the target step's part list. Unselected parts come first in their existing order,
    /// then the selected parts in SortedSelectingList order, and the result is committed through
    /// updateStepInfo. With a target part, the selected parts go in front of it and non-part
    /// primitives are skipped.
    /// </summary>
    public void MoveSelectedBricks(Ins_StepEditor_StepItemMeta targetStepItemMeta, Ins_StepEditor_PartItemMeta targetPartItemMeta)
    {
        if (targetStepItemMeta == null)
            return;

        List<LDrawPart> committedList = new List<LDrawPart>();
        if (targetPartItemMeta == null)
        {
            List<LDrawPrimitive> stepSubprimitiveList = targetStepItemMeta.Step.SubPrimitives;
            for (int i = 0; i < stepSubprimitiveList.Count; i++)
            {
                if (!SelectionManager.Instance.isAlreadySelecting(stepSubprimitiveList[i] as LDrawPart))
                {
                    committedList.Add(stepSubprimitiveList[i] as LDrawPart);
                }
            }
            committedList.AddRange(SelectionManager.Instance.SortedSelectingList);
        }
        else
        {
            List<LDrawPrimitive> stepSubprimitiveList = targetStepItemMeta.Step.SubPrimitives;
            // Stays at Count if the target part is not found, so the second loop adds nothing.
            int t = stepSubprimitiveList.Count;
            for (int i = 0; i < stepSubprimitiveList.Count; i++)
            {
                if (!(stepSubprimitiveList[i] is LDrawPart))
                    continue;

                LDrawPart currPart = stepSubprimitiveList[i] as LDrawPart;
                // The target part is added by the loop after the selection, so it lands right
                // after the selected parts unless it is itself selected.
                if (currPart == targetPartItemMeta.Part)
                {
                    t = i;
                    break;
                }
                if (!SelectionManager.Instance.isAlreadySelecting(currPart))
                {
                    committedList.Add(currPart);
                }
            }
            committedList.AddRange(SelectionManager.Instance.SortedSelectingList);
            // The unselected parts from the target part on follow the selected parts.
            for (int i = t; i < stepSubprimitiveList.Count; i++)
            {
                if (!(stepSubprimitiveList[i] is LDrawPart))
                    continue;
                LDrawPart currPart = stepSubprimitiveList[i] as LDrawPart;
                if (!SelectionManager.Instance.isAlreadySelecting(currPart))
                {
                    committedList.Add(currPart);
                }
            }
        }
        BelleMexWrapper.Instance.updateStepInfo(targetStepItemMeta.Step, committedList);
        SelectionManager.Instance.clearSelection();
        // The list is re-indexed on the next Update.
        m_isNeedToRecalculateItemIndex = true;

        // Step Index values are refreshed before they are read below.
        if (!Ins_StepEditor.Current.CurrentStep.ParentModel.IsValidStepIndex)
        {
            Ins_StepEditor.Current.CurrentStep.ParentModel.UpdateStepIndex();
        }

        int min = Ins_StepEditor.Current.CurrentStep.Index;
        int max = targetStepItemMeta.Step.Index;

        LDrawModel currentModel = targetStepItemMeta.Step.ParentModel;
        if (min > max)
        {
            int t = min;
            min = max;
            max = t;
        }

        // Steps strictly between the current and target step are told their contents changed, so
        // their metas raise onStepContentsChanged; e.g. current 2 and target 6 notify steps 3, 4
        // and 5.
        for (int i = min + 1; i < max; i++)
        {
            currentModel.Steps[i].NotifyChangedSubPrimitive(null);
        }
    }

    /// <summary>
    /// Called from Update after a current-step change. A different active model flags a full
    /// rebuild for the next frame; otherwise the list scrolls to the current step's meta, if it is
    /// indexed.
    /// </summary>
    void HandleOnCurrentStepChanged()
    {
        if (Ins_StepEditor.Current == null)
        {
            return;
        }

        if (Ins_StepEditor.Current.ActiveModel != m_ActiveModel)
        {
            this.m_ActiveModel = Ins_StepEditor.Current.ActiveModel;
            this.m_isNeedRebuildAll = true;
        }
        else
        {
            for (int i = 0; i < this.m_indexToMeta.Count; i++)
            {
                if (this.m_indexToMeta[i].Step == Ins_StepEditor.Current.CurrentStep)
                {
                    AdjustScrollBarPositionForItemMeta(this.m_indexToMeta[i]);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Step add, remove and reindex events all just request a re-index.
    /// </summary>
    void HandleNeedRecalculateItemIndex(LDrawStep step)
    {
        m_isNeedToRecalculateItemIndex = true;
    }

    /// <summary>
    /// Last current step seen, so repeated change events for the same step do not scroll again.
    /// </summary>
    LDrawStep lastUpdatedCurrentStep;
    /// <summary>
    /// The subscribed handlers only set flags or apply scroll state; the list work happens in
    /// Update.
    /// </summary>
    private void initEventHandler()
    {
        EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleNeedAdjustScrollBarPosToCurrentStep);
        scrollView.onMomentumMove += OnScrollViewMove;
        EventDelegate.Add(verticalScrollBar.onChange, OnHandleVerticalScrollBarValueChanged);
        BelleMex.Instance.onAddStep += HandleNeedRecalculateItemIndex;
        BelleMex.Instance.onRemoveStep += HandleNeedRecalculateItemIndex;
        BelleMex.Instance.onChangeIndexStep += HandleNeedRecalculateItemIndex;

        Preferences.Instance.onScreenSizeChanged += SetIsNeedReDrawAll;
    }

    void OnDestroy()
    {
        Preferences.Instance.onScreenSizeChanged -= SetIsNeedReDrawAll;
        EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleNeedAdjustScrollBarPosToCurrentStep);
        BelleMex.Instance.onAddStep -= HandleNeedRecalculateItemIndex;
        BelleMex.Instance.onRemoveStep -= HandleNeedRecalculateItemIndex;
        BelleMex.Instance.onChangeIndexStep -= HandleNeedRecalculateItemIndex;
    }

    void SetIsNeedReDrawAll()
    {
        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// Finds parts by name: "Scroll View" below this object holding "Flow", and
    /// "OverlayPanelForScrollBar/Scrollbar" under the scroll view's parent. Of highlight types 0–2,
    /// only Box and LineItem get a widget, and each starts hidden.
    /// </summary>
    void getComponents()
    {
        scrollView = transform.Find("Scroll View").GetComponent<UIScrollView>();

        m_scrollPosition = scrollView.transform.localPosition.y;

        scrollViewWidget = scrollView.transform.parent.GetComponent<UIWidget>();
        flowlayout = scrollView.transform.Find("Flow").GetComponent<UIFlow>();
        verticalScrollBar = scrollView.transform.parent.Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();
        uiPanel = scrollView.GetComponent<UIPanel>();

        dragDropHighlightItemList.Clear();
        int dragDropHighlightTypeMax = 3;
        for (int i = 0; i < dragDropHighlightTypeMax; i++)
        {
            UIWidget targetWidget = null;
            switch ((StepList.DragDropHighlightType)i)
            {
                case StepList.DragDropHighlightType.Box:
                    targetWidget = scrollView.transform.Find("HighlightBox").GetComponent<UIWidget>();
                    break;
                case StepList.DragDropHighlightType.LineItem:
                    targetWidget = scrollView.transform.Find("HighlightLinePart").GetComponent<UIWidget>();
                    break;
            }
            if (targetWidget == null)
                continue;

            targetWidget.transform.gameObject.SetActive(false);
            dragDropHighlightItemList.Add(i, targetWidget);
        }
    }

    void HandleNeedAdjustScrollBarPosToCurrentStep()
    {
        if (Ins_StepEditor.Current.CurrentStep != lastUpdatedCurrentStep)
        {
            this.lastUpdatedCurrentStep = Ins_StepEditor.Current.CurrentStep;
            // Adjust Scroll Bar Position 
            m_isNeedAdjustScrollBarPosToCurrentStep = true;
        }
    }
    /// <summary>
    /// Clears any selection, looks up components if not yet found, subscribes, and flags a rebuild
    /// so the first Update builds and draws the list.
    /// </summary>
    void Start()
    {
        SelectionManager.Instance.clearSelection();

        if (scrollView == null)
        {
            getComponents();
        }
        initEventHandler();
        m_isNeedRebuildAll = true;
        Current = this;
    }

    /// <summary>
    /// A resized view is handled first, so later steps use the new height. Each step can set flags
    /// for the steps after it, and those run in the same frame.
    /// </summary>
    void Update()
    {
        if (m_scrollViewHeight != scrollViewWidget.height)
        {
            DestroyAllVisibleItem();
            m_isNeedReDrawAll = true;
        }

        if (m_isNeedRebuildAll)
        {
            m_isNeedRebuildAll = false;
            ReBuildAll();
            m_isNeedReDrawAll = true;
        }

        if (m_isNeedToRecalculateItemIndex)
        {
            m_isNeedToRecalculateItemIndex = false;
            CalculateIndexingOfItems();
            m_isNeedAdjustScrollBarPosToCurrentStep = true;
        }

        if (m_isNeedReDrawAll)
        {
            m_isNeedReDrawAll = false;
            RedrawAll();
        }

        if (m_isNeedAdjustScrollBarPosToCurrentStep)
        {
            m_isNeedAdjustScrollBarPosToCurrentStep = false;
            HandleOnCurrentStepChanged();
        }

        // Auto-scroll up stops once the clip offset goes positive, past the top.
        if (m_autoScrollDirection > 0)
        {
            float currentClipOffset = uiPanel.clipOffset.y;
            if (currentClipOffset > 0)
            {
                m_autoScrollDirection = 0;
            }
            else
            {
                this.scrollView.Scroll(0.04f);
            }
        }
        else if (m_autoScrollDirection < 0)
        {
            // Content left below the view: total 2000, view 600 and clipOffset −1300 give 100, so
            // scrolling continues; at −1500 it is −100 and stops.
            float clipOffsetLimit = m_totalHeight + (uiPanel.clipOffset.y) - (scrollViewWidget.height);
            if (clipOffsetLimit < 0)
            {
                m_autoScrollDirection = 0;
            }
            else
            {
                this.scrollView.Scroll(-0.04f);
            }
        }
    }

    /// <summary>
    /// Sets the auto-scroll direction from a drag position y, which is first moved down by half the
    /// view height. Within 50 of clipOffset.y it scrolls up; within 50 of a line view-height − 100
    /// below that it scrolls down. Example: clipOffset.y −400 and view 600 give up near −400 and
    /// down near −900. forceStop always stops.
    /// </summary>
    public void CheckAutoScrollMove(float y, bool forceStop = false)
    {
        if (forceStop)
        {
            m_autoScrollDirection = 0;
            return;
        }
        y = y - 0.5f * this.scrollViewWidget.height;
        float clipCenterPosition = this.uiPanel.clipOffset.y;
        float clipBottomPosition = clipCenterPosition - this.scrollViewWidget.height + 100;
        float threshold = 50;
        if (Mathf.Abs(clipCenterPosition - y) < threshold)
        {
            m_autoScrollDirection = 1;
        }
        else if (Mathf.Abs(clipBottomPosition - y) < threshold)
        {
            m_autoScrollDirection = -1;
        }
        else
        {
            m_autoScrollDirection = 0;
        }
    }

    public void AddOnAutoScrollMoveEvent(FloatInputDelegate func)
    {
        // Resets the recorded position so the next delta is measured from now.
        this.m_scrollPosition = scrollView.transform.localPosition.y;
        this.onAutoScrollMove += func;
    }

    public void RemoveOnAutoScrollMoveEvent(FloatInputDelegate func)
    {
        this.m_scrollPosition = scrollView.transform.localPosition.y;
        this.onAutoScrollMove -= func;
    }

    /// <summary>
    /// Hides the current highlight, then shows the widget for type at the given local position.
    /// Only the types filled in by getComponents have widgets.
    /// </summary>
    public void highlightItem(StepList.DragDropHighlightType type, Vector2 position)
    {
        UIWidget targetWidget = dragDropHighlightItemList[(int)type];
        if (targetWidget == null)
            return;

        unhighlightItem();

        this.dragDropHighlightType = type;
        Vector2 targetPosition = position; 
        targetWidget.transform.localPosition = targetPosition;
        targetWidget.transform.gameObject.SetActive(true);
    }

    public void unhighlightItem()
    {
        // No-op when nothing is highlighted.
        if (dragDropHighlightType == StepList.DragDropHighlightType.None)
            return;

        UIWidget currentWidget = dragDropHighlightItemList[(int)dragDropHighlightType];
        currentWidget.transform.gameObject.SetActive(false);

        this.dragDropHighlightType = StepList.DragDropHighlightType.None;
    }
}
