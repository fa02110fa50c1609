/// <summary>
/// Holds an arrow's data and its selection state, and forwards data and depth changes to its
/// listeners and to the parent page.
/// </summary>
public class Ins_PageDesign_ArrowItemMeta : Ins_IPageDesign_ContentItemMeta {
    public VoidDelegate onChanged;
    public VoidDelegate onDepthChanged;
    public VoidDelegate onSelectionStateChanged;

    private bool m_isSelected = false;    // for rendering.

    private Ins_ArrowItemData m_ItemData;
    public Ins_ArrowItemData ItemData {
        get { return m_ItemData; }
        set {
            // Handlers move from the old data to the new data. Listeners are notified even when
            // the new value is null.
            if (m_ItemData == value) return;
            if (m_ItemData != null) {
                RemoveEventHandler();
            }
            m_ItemData = value;
            NotifyChanged();
            if (m_ItemData != null) {
                AddEventHandler();
            }
        }
    }

    /// <summary>
    /// Arrows have no contents key, so this is always -1.
    /// </summary>
    public long ContentsKey {
        get { return -1; }
    }

    public Ins_IContentItemData ContentsItemData {
        get { return m_ItemData; }
        set {
            // The explicit cast throws if data that is not arrow data is assigned here.
            ItemData = (Ins_ArrowItemData)value;
        }
    }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

    public bool IsSelected {
        get { return m_isSelected; }
        // Every set raises the selection event, even when the value is unchanged.
        set { m_isSelected = value; NotifyChangedSelectionState(); }
    }

    // the index of selected endpoint of the arrow.
    // convention: if the arrow has n endpoints, then SelectedPointIndex range from 0 to n - 1.
    private int m_SelectedPointIndex = -1;
    public int SelectedPointIndex {
        get { return m_SelectedPointIndex; }
        set {
            m_SelectedPointIndex = value;
        }
    }

    private int m_SelectedSegmentIndex = -1;
    // the index of selected arrow segment of the arrow.
    // convention: if the arrow has n endpoints, then:
    //      1) SelectedSegmentIndex == 0 means the segment connecting head-1, index from 0 to n - 2.
    //      2) SelectedSegmentIndex == n, means the 'lazy segment', index == SelectedPointsIndex - 1.
    //      3) Any SelectedSegmentIndex other than what's described above means no segment is selected.
    public int SelectedSegmentIndex {
        get { return m_SelectedSegmentIndex; }
        set {
            m_SelectedSegmentIndex = value;
        }
    }

    public Ins_PageDesign_ArrowItemMeta() {
        m_ItemData = new Ins_ArrowItemData();
        AddEventHandler();
    }

    public Ins_PageDesign_ArrowItemMeta(Ins_ArrowItemData data) {
        ItemData = data;
    }

    private void AddEventHandler() {
        m_ItemData.onDataChanged += NotifyChanged;
        m_ItemData.onComponentDepthChanged += NotifyDepthChanged;
    }

    private void RemoveEventHandler() {
        m_ItemData.onDataChanged -= NotifyChanged;
        m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;
    }

    /// <summary>
    /// The page is notified only when both the slot and its page are set; an unattached meta
    /// reports only to its own listener.
    /// </summary>
    public void NotifyChanged() {
        if (onChanged != null) onChanged();
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
    }

    public void NotifyDepthChanged() {
        if (onDepthChanged != null) onDepthChanged();
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
    }

    public void NotifyChangedSelectionState() {
        if (onSelectionStateChanged != null) onSelectionStateChanged();
    }

    public delegate void VoidDelegate();

    /// <summary>
    /// Detaches from the data's events so the data no longer keeps this meta alive or calls into
    /// it.
    /// </summary>
    public void Destroy() {
        if (m_ItemData != null) RemoveEventHandler();
    }
}
