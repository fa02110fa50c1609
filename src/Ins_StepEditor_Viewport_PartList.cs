/*
 * Shows the parts of the editor's current step as a virtualized grid of fixed 98-pixel cells
 * inside an NGUI scroll view, keeping item objects only for rows near the visible window. Events
 * from the step, the scroll view, the scrollbar, the selection and screen size only raise dirty
 * flags. Update then acts on them in a fixed order: a rebuild recomputes the part order and row
 * positions, and a redraw places, reuses or destroys item objects. Part metadata is cached per
 * part across redraws and disposed on each rebuild.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ins_StepEditor_Viewport_PartList : MonoBehaviour
{
    public GameObject StepEditItemPrefab;
    /// <summary>
    /// Parallel lists refilled by RedrawAll, holding the meta and the item object of each cell
    /// placed in the last redraw; index k of one matches index k of the other.
    /// </summary>
    private List<Ins_StepEditor_PartItemMeta> currentVisibleMeta = new List<Ins_StepEditor_PartItemMeta>();
    private List<Transform> currentVisibleItem = new List<Transform>();
    private UIFlow flowlayout;
    private UIScrollView scrollView;
    private UIWidget scrollViewWidget;
    private UIScrollBar verticalScrollBar;
    private UIPanel uiPanel;
    /// <summary>
    /// Widget height seen at the last redraw; Update compares it with the live height to detect a
    /// resize, and since it starts at 0 the first frame always triggers a full redraw.
    /// </summary>
    private int m_scrollViewHeight;
    private bool m_isScrollGotoBottom;
    private bool m_isNeedReDrawAll;
    private bool m_isNeedRebuildAll;
    private bool m_isNeedToRecalucateItemIndex;
    private float m_totalHeight;
    private int m_countSubModels;
    /// <summary>
    /// Part count from the last rebuild; the starting value is replaced before any redraw because
    /// Start raises the rebuild flag and Update rebuilds before it redraws.
    /// </summary>
    private int m_numOfItems = 3;
    private LDrawStep m_prevStep;
    private List<int> m_indexToYPosDic = new List<int>();   // item index => y position
    /// <summary>
    /// Parts in display order: user-level submodels first, then all other parts, each group in step
    /// order.
    /// </summary>
    private List<LDrawPart> m_subPartsList = new List<LDrawPart>();
	/// <summary>
	/// Keyed by part, not by index; entries are created lazily in RedrawAll and disposed all
	/// together by CalculateIndexOfItems.
	/// </summary>
	private Dictionary<LDrawPart, Ins_StepEditor_PartItemMeta> m_indexToMeta = new Dictionary<LDrawPart, Ins_StepEditor_PartItemMeta>();

	private Ins_StepEditor_StepItemMeta m_tempStepMetaForUpdate;

    public int PartItemImageSize
    {
        get { return 98; }
    }

	public void HandleOnClickPart(Ins_StepEditor_PartItemMeta partItemMeta)
    {
        LDrawPart part = partItemMeta.Part;
    }

    private int CalculateHeightOfItems()
    {
        // Integer division gives whole cells per row, so a 300-wide widget gives 3; the modulo
        // below needs this to be at least 1.
        var width = scrollViewWidget.width / PartItemImageSize;
        m_indexToYPosDic.Clear();

        var height = 0;
        for (int i = 0; i < m_subPartsList.Count; i++)
        {
            // Each index records the running height before the row test, so with 3 per row indices
            // 0 to 3 get 0 and indices 4 to 6 get 98.
            m_indexToYPosDic.Add(height);

            if (i != 0 && i % width == 0)
                height += PartItemImageSize;   // Line changed;
        }

        height += PartItemImageSize;    // For the last item margin.
        return height;
    }

    private void CalculateIndexOfItems()
    {
        // Disposes every cached meta before the part order is rebuilt, so RedrawAll creates fresh
        // metas for the new list.
        foreach (var meta in m_indexToMeta.Values)
        {
            meta.OnDestroy();
        }

        m_indexToMeta.Clear();
        m_subPartsList.Clear();
        m_countSubModels = 0;

		m_numOfItems = CalculateIndexOfItems(0);

        m_totalHeight = CalculateHeightOfItems();
        // Bar size is the visible fraction of the content, floored at 0.05: a 490-high view over
        // 980 of content gives 0.5.
        verticalScrollBar.barSize = Mathf.Max(scrollViewWidget.height / m_totalHeight, 0.05f);

        SetIsNeedReDrawAll();
    }

    private int CalculateIndexOfItems(int index)
	{
        // With no current step nothing is added, so the list stays empty and the count is 0.
        if (Ins_StepEditor.Current.CurrentStep == null)
        {
            return 0;
        }

        var step = Ins_StepEditor.Current.CurrentStep;
        var subParts = step.SubParts;
		for (int i = 0; i < subParts.Count; i++)
		{
            var part = subParts[i];
            if (part.Model.IsUserLevelSubModel)
			{
                // Inserting at the running submodel count keeps submodels ahead of normal parts in
                // their step order: submodels A, B among parts x, y become A, B, x, y.
                m_subPartsList.Insert(m_countSubModels, part);
                m_countSubModels++;
            }
            else
                m_subPartsList.Add(part);

            // Counts every part, so the result is the start index plus subParts.Count.
            index++;
		}

        return index;
	}

    private void DestroyAllVisibleItem()
    {
        // Destroys every item object under the flow layout at once and forgets the visible lists;
        // cached metas are kept.
        var childs = flowlayout.GetChildList();
        Transform selectedItem = null;
        foreach (var child in childs)
        {
            selectedItem = child;

            DestroyImmediate(selectedItem.gameObject);
        }

        currentVisibleItem.Clear();
        currentVisibleMeta.Clear();
    }

    private void ReBuildAll()
	{
        // Only raises the recalculation flag; Update acts on it later in the same frame.
        m_isNeedToRecalucateItemIndex = true;
    }

    private void RedrawAll()
    {
        currentVisibleMeta.Clear();
        currentVisibleItem.Clear();

        // Stored so that Update sees no resize on the next frame.
        m_scrollViewHeight = scrollViewWidget.height;

        var start = -1;
        var end = -1;
        for (int i = 0; i < m_numOfItems; i++)
        {
            // Finds the first item whose bottom edge lies past the scrolled distance; if none
            // does, start stays -1 and is clamped to 0 below.
            if (m_indexToYPosDic[i] + PartItemImageSize > -uiPanel.clipOffset.y)
            {
                start = i;
                break;
            }
        }

        var width = (int)(scrollViewWidget.width / PartItemImageSize);
        // Visible rows rounded up plus two spare: a 490-high view gives 5 + 2 = 7 rows, so with 3
        // per row up to 21 items exist at once.
        var height = (int)(Mathf.Ceil(m_scrollViewHeight * 1f / PartItemImageSize) + 2);

        if (start > 0)
        {
            // Backs up one row so a row above the view is also built.
            start -= width;
        }

        if (start < 0)
            start = 0;

        end = Mathf.Min(m_numOfItems, start + width * height);

        // offSetX is half the view height minus one cell and is used for the vertical coordinate;
        // offSetY is half the width and shifts the horizontal one.
        var offSetX = (int)(m_scrollViewHeight / 2 - PartItemImageSize);
        var offSetY = scrollViewWidget.width / 2;

        var childs = flowlayout.GetChildList();
        Transform item = null;

        // Delete unnecessary item object.
        for (int i = end - start; i < childs.Count; i++)
        {
            DestroyImmediate(childs[i].gameObject);
        }

        for (int i = start; i < end; i++)
        {
            int w = 0;
            int h = 0;

            // Reuses existing children in order by slot i - start, and gets null when more cells
            // are needed than children exist.
            if (i - start >= childs.Count)
                item = null;
            else
                item = childs[i - start];

            // w is the row and h the column of absolute index i; positions are in content space
            // because scrolling moves the panel, not the items.
            w = i / width;
            h = i % width;
            Ins_StepEditor_PartItemMeta itemMeta = null;

            if (m_subPartsList.Count > i)
            {
                if (m_indexToMeta.TryGetValue(m_subPartsList[i], out itemMeta) == false)
                {
                    itemMeta = new Ins_StepEditor_PartItemMeta(m_subPartsList[i], 0);
                    m_indexToMeta[m_subPartsList[i]] = itemMeta;
                }

                int yPos = m_indexToYPosDic[i];
                // Only Common metas get an item created and bound; for other types a reused child
                // is left as it is.
                switch (itemMeta.MetaType)
                {
                    case MetaTypeT.Common:
                        if (item == null)
                        {
                            item = UnityEngine.Object.Instantiate(StepEditItemPrefab).transform;
                            item.gameObject.SetActive(true);
                            item.SetParent(flowlayout.transform);
                            item.localScale = Vector3.one;
                        }

                        item.GetComponent<Ins_StepEditor_PartItem>().PartItemMeta = itemMeta;
                        item.GetComponent<Ins_StepEditor_PartItem>().IsSelected = SelectionManager.Instance.isAlreadySelecting(itemMeta.Part);
                        break;
                    default: break;
                }

                if (item != null)
                {
                    item.SetSiblingIndex(i);
                    currentVisibleMeta.Add(itemMeta);
                    currentVisibleItem.Add(item);
                    // With a 294-wide, 490-high view (offSetY 147, offSetX 147), index 4 at row 1,
                    // column 1 lands at x = 98 - 147 = -49, y = -98 + 147 = 49.
                    item.GetComponent<UIWidget>().SetRect((int)PartItemImageSize * h - offSetY, -w * PartItemImageSize + offSetX, PartItemImageSize, PartItemImageSize);
                }
            }

            if (itemMeta == null && item != null)    // Destroy Unnecessary Item.
            {
                DestroyImmediate(item.gameObject);
                item = null;
            }
        }

        // Value is the scrolled distance over the scrollable range: 245 scrolled of 980 content in
        // a 490 view gives 0.5.
        verticalScrollBar.Set((-uiPanel.clipOffset.y) / (m_totalHeight - m_scrollViewHeight), false);

        // The bar is hidden when the whole content fits in the view.
        if (verticalScrollBar.barSize > 0.999f)
        {
            verticalScrollBar.gameObject.SetActive(false);
        }
        else
        {
            verticalScrollBar.gameObject.SetActive(true);
        }

        // 밑으로 끌고와진것 방지.
        if (m_totalHeight <= m_scrollViewHeight)
        {
            uiPanel.clipOffset = Vector3.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1;
            verticalScrollBar.value = 0;
        }
    }


    private void OnScrollViewMove()
	{
        // When the panel is taller than the content, scrolling is pinned to the top before the
        // redraw.
        if (scrollView.GetComponent<UIPanel>().height > m_totalHeight)
        {
            uiPanel.clipOffset = Vector3.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1;
            verticalScrollBar.value = 0;
        }

        SetIsNeedReDrawAll();
    }
	#region Listener Events..
	private void OnHandleScrollBarValueChanged()
    {
        // Reverses the mapping in RedrawAll: value 0.5 with 980 of content and a 490 view gives
        // clip offset y -245 and panel y 245, moved with opposite signs.
        uiPanel.clipOffset = new Vector2(0f, -(verticalScrollBar.value) * (m_totalHeight - scrollViewWidget.height));
        uiPanel.transform.localPosition = new Vector3(0f, -uiPanel.clipOffset.y, 0);

        SetIsNeedReDrawAll();
    }

    private void HandleOnCurrentStepChanged()
    {
        // A rebuild is requested even when the step object is the same; only the subscription swap
        // is skipped then.
        m_isNeedRebuildAll = true;
        if (object.ReferenceEquals(m_prevStep, Ins_StepEditor.Current.CurrentStep))
        {
            return;
        }

        // Moves the content-change subscription from the old step to the new one, so edits to the
        // old step no longer trigger rebuilds.
        if (m_prevStep != null)
        {
            m_prevStep.onChangedSubPrimitive -= HandleStepContentsChanged;
        }

        m_prevStep = Ins_StepEditor.Current.CurrentStep;

        if (m_prevStep != null)
        {
            m_prevStep.onChangedSubPrimitive += HandleStepContentsChanged;
        }
    }

    private void HandleStepContentsChanged(LDrawPrimitive primitive)
    {
        m_isNeedRebuildAll = true;
    }
    #endregion

    private void initEventHandler()
	{
		EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleOnCurrentStepChanged);
        scrollView.onMomentumMove += OnScrollViewMove;
        EventDelegate.Add(verticalScrollBar.onChange, OnHandleScrollBarValueChanged);

        Preferences.Instance.onScreenSizeChanged += SetIsNeedReDrawAll;
        EventDelegate.Add(SelectionManager.Instance.onChanged, SetIsNeedReDrawAll);
    }

    private void OnDestroy()
    {
        Preferences.Instance.onScreenSizeChanged -= SetIsNeedReDrawAll;
		EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleOnCurrentStepChanged);
        EventDelegate.Remove(SelectionManager.Instance.onChanged, SetIsNeedReDrawAll);

		if (m_prevStep != null)
		{
			m_prevStep.onChangedSubPrimitive -= HandleStepContentsChanged;
		}
    }

    private void SetIsNeedReDrawAll()
    {
        m_isNeedReDrawAll = true;
    }

    private void getComponents()
    {
        // Finds children by fixed names; if one is missing, Find returns null and the GetComponent
        // call throws.
        scrollView = transform.Find("Scroll View").GetComponent<UIScrollView>();
        scrollViewWidget = scrollView.transform.parent.GetComponent<UIWidget>();
        flowlayout = scrollView.transform.Find("Flow").GetComponent<UIFlow>();
        verticalScrollBar = scrollView.transform.parent.Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();

        uiPanel = scrollView.GetComponent<UIPanel>();
    }

    private void Start()
    {
        if (scrollView == null)
        {
            getComponents();
        }

        initEventHandler();

        // Makes the first Update build the part list and row positions before anything is drawn.
        m_isNeedRebuildAll = true;
    }

    // Update is called once per frame
    private void Update()
    {
		if (Ins_StepEditor.Current == null)
    	{
			return;
		}

		// To Update in real-time. (ex. Search)
        if (m_scrollViewHeight != scrollViewWidget.height)
        {
            // A height change destroys every item object so the redraw below builds them fresh at
            // the new size.
            DestroyAllVisibleItem();
            SetIsNeedReDrawAll();
        }

        // Order matters: this flag raises the recalculation flag, which refills the part list and
        // row positions that RedrawAll reads, all in one frame.
        if (m_isNeedRebuildAll)
        {
            m_isNeedRebuildAll = false;
            ReBuildAll();

            SetIsNeedReDrawAll();
        }

        if (m_isNeedToRecalucateItemIndex)
        {
            m_isNeedToRecalucateItemIndex = false;
            CalculateIndexOfItems();
        }

        if (m_isNeedReDrawAll)
        {
			m_isNeedReDrawAll = false;
            RedrawAll();
        }

        if(m_isScrollGotoBottom)
        {
            m_isScrollGotoBottom = false;
            // Resets the panel, sets the bar to its end and applies that value directly, moving
            // the clip offset to the bottom of the content.
            uiPanel.clipOffset = Vector3.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.value = 1;
            OnHandleScrollBarValueChanged();
        }
    }
}
