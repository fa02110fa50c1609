using System.Collections.Generic;

/// <summary>
/// Ins_ colot guide item meta.
/// </summary>
public class Ins_PageDesign_ColorGuideItemMeta : Ins_IPageDesign_ContentItemMeta {

	/// <summary>
    /// Delegate for color guide use
    /// </summary>
	public delegate void VoidDelegate();

    /// <summary>
    /// Called when changed.
    /// </summary>
	public VoidDelegate onChanged;
	/// <summary>
	/// Called when changed style.
	/// </summary>
	public VoidDelegate onStyleChanged;
	/// <summary>
	/// Called when changed depth.
	/// </summary>
	public VoidDelegate onDepthChanged;
	/// <summary>
	/// Called when changed selection state.
	/// </summary>
	public VoidDelegate onSelectionStateChanged;
    /// <summary>
    /// Determines whether is selected.
    /// </summary>
    private bool m_isSelected;
    /// <summary>
    /// determines whether is in editing state.
    /// </summary>
    private bool m_isEditing;
	/// <summary>
	/// color guide item data.
	/// </summary>
	private Ins_ColorGuideItemData m_ItemData;

	/// <summary>
	/// Initializes a new instance of the <see cref="Ins_PageDesign_ColorGuideItemMeta"/> class.
	/// </summary>
	public Ins_PageDesign_ColorGuideItemMeta() {
		ItemData = new Ins_ColorGuideItemData();
	}

	/// <summary>
    /// Initializes a new instance of the <see cref="Ins_PageDesign_ColorGuideItemMeta"/> class.
    /// </summary>
    /// <param name="data">Data.</param>
    public Ins_PageDesign_ColorGuideItemMeta(Ins_ColorGuideItemData data) {
		ItemData = data;
	}

    #region Ins_IPageDesign_ContentItemMeta Implemetation
    /// <summary>
    /// Gets or sets item data.
    /// </summary>
    /// <value>Item data.</value>
    public Ins_ColorGuideItemData ItemData { get{ return m_ItemData; } 
        set { 
            // Setting the same data again does nothing, so handlers are never added twice.
            if (m_ItemData == value)
                return;
            if (m_ItemData != null)
                RemoveEventHandler();
            m_ItemData = value;
            // Listeners are notified even when the new data is null; handlers are only added for
            // non-null data.
            NotifyChanged();
            if (m_ItemData != null)
                AddEventHandler(); 
        } }

    /// <summary>
    /// Gets contents key.
    /// </summary>
    /// <value>The contents key.</value>
    public long ContentsKey { get { return -1; } }

    /// <summary>
    /// Gets or sets contents item data.
    /// </summary>
    /// <value>Contents item data.</value>
    public Ins_IContentItemData ContentsItemData {
        get { return m_ItemData; }
        // The cast throws if given data of another content type.
        set { ItemData = (Ins_ColorGuideItemData)value; }
    }
    #endregion

    /// <summary>
    /// Gets or sets parent meta of slot.
    /// </summary>
    /// <value>Parent meta of slot.</value>
    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

	/// <summary>
	/// Determines whether selected this instance.
	/// </summary>
	/// <returns><c>true</c> if is selected this instance; otherwise, <c>false</c>.</returns>
	public bool IsSelected {
		get {
            return m_isSelected;
        }
		set {
			m_isSelected = value;
			// Deselecting also ends editing, so an item is never editing while unselected.
			if (!m_isSelected) {
				m_isEditing = false;
			}
			NotifyChangedSelectionState();
		}
	}

	/// <summary>
	/// Determines whether is editing.
	/// </summary>
	/// <returns><c>true</c> if is editing; otherwise, <c>false</c>.</returns>
	public bool IsEditing {
		get {
            return m_isEditing;
        }
		set {
			m_isEditing = value;
			// Entering edit mode implies selection, which also raises the selection change event.
			if (m_isEditing) { IsSelected = true; }
		}
	}

    /// <summary>
    /// Adds the event handler.
    /// </summary>
    private void AddEventHandler() {
        m_ItemData.onDataChanged += NotifyChanged;
        m_ItemData.onStyleChanged += NotifyStyleChanged;
        m_ItemData.onComponentDepthChanged += NotifyDepthChanged;

        // Global part color guide style changes also restyle this item, for as long as it holds
        // data.
        EventDelegate.Add(Ins_StyleData.onChangedPartColorGuide, NotifyStyleChanged);
    }

    /// <summary>
    /// Removes the event handler.
    /// </summary>
    private void RemoveEventHandler() {
        m_ItemData.onDataChanged -= NotifyChanged;
        m_ItemData.onStyleChanged -= NotifyStyleChanged;
        m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;

        EventDelegate.Remove(Ins_StyleData.onChangedPartColorGuide, NotifyStyleChanged);
    }

    /// <summary>
    /// Nofies the changed.
    /// </summary>
    public void NotifyChanged() {
        if (onChanged != null) {
            onChanged();
        }
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            // Changes bubble to the page only when the item is attached to a slot that has a page.
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    /// <summary>
    /// Notifies the style changed.
    /// </summary>
    public void NotifyStyleChanged() {
        if (onStyleChanged != null) {
            onStyleChanged();
        }
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    /// <summary>
    /// Notifies the depth changed.
    /// </summary>
    public void NotifyDepthChanged() {
        if (onDepthChanged != null) {
            onDepthChanged();
        }
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    /// <summary>
    /// Notifies the changed selection state.
    /// </summary>
    public void NotifyChangedSelectionState() { 
        if (onSelectionStateChanged != null) {
            onSelectionStateChanged();
        }
    }



    /// <summary>
    /// Destroys this instance.
    /// </summary>
    public void Destroy() {
        // Call before dropping the meta, or the global style event keeps a reference to it.
        if (m_ItemData != null)
            RemoveEventHandler();
    }
}
