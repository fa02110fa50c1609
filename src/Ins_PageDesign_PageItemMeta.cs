/*
 * Wraps one page's data for the page design view and turns the data's change events into its own
 * delegates. The constructor builds one slot meta per slot data, and each slot meta points back to
 * this page. While a page data object is attached, its layout, slot size, background and lock
 * events are relayed. A page that follows the global style is also hooked to the style's page
 * background event. Slot size and background changes also raise onChildStateChanged. Destroy
 * removes the hooks and destroys the slot metas.
 */
using System.Collections.Generic;

public class Ins_PageDesign_PageItemMeta
{
    public delegate void VoidDelegate();
    public VoidDelegate onLayoutChanged;
    public VoidDelegate onSlotSizeChanged;
    public VoidDelegate onBgChanged;
    public VoidDelegate onLockChanged;
    public VoidDelegate onSelectionStateChanged;
    public VoidDelegate onChildStateChanged;

    private Ins_PageItemData m_PageData;
    private List<Ins_PageDesign_SlotItemMeta> m_slotMetaList = new List<Ins_PageDesign_SlotItemMeta>();
    private bool m_isSelected;

    public Ins_PageDesign_PageItemMeta(Ins_PageItemData pageData)
    {
        // Going through the property subscribes the handlers and calls NotifyLayoutChanged, which
        // sets IsValid to false; the last line of the constructor sets it back to true.
        PageData = pageData;

        // Runs before the slot metas are built, so they are built from the list as it is after
        // this call.
        m_PageData.CompactContentsItem();

        // Slot metas are added in the same order as SlotDataList, so index n in both lists refers
        // to the same slot.
        for (int n = 0; n < pageData.SlotDataList.Count; ++n)
        {
            Ins_PageDesign_SlotItemMeta slotMeta = new Ins_PageDesign_SlotItemMeta(pageData.SlotDataList[n]);
            slotMeta.ParentPageMeta = this;
            m_slotMetaList.Add(slotMeta);
        }

        IsValid = true;
    }

    public Ins_PageItemData PageData
    {
        get
        {
            return m_PageData;
        }
        set
        {
            // Assigning the same object again does nothing: no re-subscription and no
            // invalidation.
            if (m_PageData == value) return;

            // Unhooks from the old data first, so the old object no longer calls into this meta
            // after the swap.
            if (m_PageData != null)
            {
                RemoveEventHandler();
            }

            m_PageData = value;

            // Invalidates even when the new value is null; handlers are only attached to a
            // non-null value.
            NotifyLayoutChanged();

            if (m_PageData != null)
            {
                AddEventHandler();
            }
        }
    }
    

    // Page 가 TableOfContent에 들어가는 인덱스 페이지 넘버. 원본을 리로드하지 않는한 값을 바꿀 일이 없음.
    public int PageNum { get; set; }
    public bool IsValid { get; set; }

    public bool IsSelected
    {
        get
        {
            return m_isSelected;
        }
        set
        {
            // onSelectionStateChanged fires only when the value actually changes.
            if (m_isSelected == value) return;

            m_isSelected = value;
            NotifyChangedSelectionState();
        }
    }

    public List<Ins_PageDesign_SlotItemMeta> SlotMetaList
    {
        get
        {
            return m_slotMetaList;
        }
    }

    private void AddEventHandler()
    {
        m_PageData.onLayoutChanged += NotifyLayoutChanged;
        m_PageData.onSlotSizeChanged += NotifySlotSizeChanged;
        m_PageData.onBgChanged += NotifyBgChanged;
        // Lock changes are relayed only to onLockChanged and do not raise onChildStateChanged.
        m_PageData.onLockChanged += NotifyLockChanged;

        //글로벌 스타일을 따를 경ㅇ우
        if (m_PageData.IsUseGlobalStyle)
        {
            //배경화면이 바뀌었을 때의 이벤트
            EventDelegate.Add(Ins_StyleData.onChangedPageBackground, NotifyBgChanged);
            EventDelegate.Add(Ins_StyleData.onChangedPageBackground, NotifySlotSizeChanged);
        }
    }

    private void RemoveEventHandler()
    {
        m_PageData.onLayoutChanged -= NotifyLayoutChanged;
        m_PageData.onSlotSizeChanged -= NotifySlotSizeChanged;
        m_PageData.onBgChanged -= NotifyBgChanged;
        // Whether the global style hooks are removed depends on IsUseGlobalStyle at the time of
        // removal.
        m_PageData.onLockChanged -= NotifyLockChanged;

        //글로벌 스타일을 따를 경ㅇ우
        if (m_PageData.IsUseGlobalStyle)
        {
            //배경화면이 바뀌었을 때의 이벤트
            EventDelegate.Remove(Ins_StyleData.onChangedPageBackground, NotifyBgChanged);
            EventDelegate.Remove(Ins_StyleData.onChangedPageBackground, NotifySlotSizeChanged);
        }
    }

    public void NotifyChildStateChanged()
    {
        if (onChildStateChanged != null) onChildStateChanged();
    }

    public void NotifyLayoutChanged()
    {
        // Only marks the meta as stale; no delegate is raised here.
        IsValid = false;
    }

    public void NotifySlotSizeChanged()
    {
        foreach (Ins_PageDesign_SlotItemMeta slot in m_slotMetaList)
        {
            // Slots without a contents object have no step previews to clear.
            if (slot.Contents == null) continue;

            foreach (Ins_IPageDesign_ContentItemMeta content in slot.Contents.ContentsList)
            {
                if (content is Ins_PageDesign_StepItemMeta)
                {
                    (content as Ins_PageDesign_StepItemMeta).ClearCachedStepPreview();
                }
            }
        }

        // Re-checks IsUseGlobalStyle on every call, so a page that switches to or from the global
        // style adds or drops its link to the style background event here.
        if (m_PageData.IsUseGlobalStyle)
        {
            EventDelegate.Add(Ins_StyleData.onChangedPageBackground, NotifySlotSizeChanged);
        }
        else
        {
            EventDelegate.Remove(Ins_StyleData.onChangedPageBackground, NotifySlotSizeChanged);
        }

        if (onSlotSizeChanged != null) onSlotSizeChanged();
        // Raised after onSlotSizeChanged, so page-level listeners run before child-state
        // listeners.
        NotifyChildStateChanged();
    }

    public void NotifyBgChanged()
    {
        // Same re-check as in NotifySlotSizeChanged, for the background handler.
        if (m_PageData.IsUseGlobalStyle)
        {
            EventDelegate.Add(Ins_StyleData.onChangedPageBackground, NotifyBgChanged);
        }
        else
        {
            EventDelegate.Remove(Ins_StyleData.onChangedPageBackground, NotifyBgChanged);
        }

        if (onBgChanged != null) onBgChanged();
        NotifyChildStateChanged();
    }

    public void NotifyLockChanged()
    {
        if (onLockChanged != null) onLockChanged();
    }

    public void NotifyChangedSelectionState()
    {
        if (onSelectionStateChanged != null) onSelectionStateChanged();
    }

    /// <summary>
    /// True when every content in every slot is a BOM item; a page with no content also returns
    /// true. Example: a slot holding [BOM, Step] returns false as soon as the Step is reached.
    /// </summary>
    public bool IsEmptyOrBOMPage()
    {
        bool retVal = true;

        foreach (var slot in SlotMetaList)
        {
            if (slot.Contents != null && slot.Contents.ContentsList.Count > 0)
            {
                for (int i = 0; i < slot.Contents.ContentsList.Count; ++i)
                {
                    if (slot.Contents.ContentsList[i] is Ins_PageDesign_BOMItemMeta == false)
                    {
                        return false;
                    }
                }
            }
        }

        return retVal;
    }

    public bool IsEmptyPage()
    {
        // A slot whose Contents is null counts as empty, so only a non-empty ContentsList makes
        // this false.
        bool retVal = true;

        foreach (var slot in SlotMetaList)
        {
            if (slot.Contents != null && slot.Contents.ContentsList.Count > 0)
            {
                retVal = false;
                break;
            }
        }

        return retVal;
    }

    public void Destroy()
    {
        // The page data's handlers are removed, but the delegates on this meta keep their
        // listeners.
        RemoveEventHandler();

        foreach (var slotMeta in m_slotMetaList)
        {
            slotMeta.Destroy();
        }
    }
}
