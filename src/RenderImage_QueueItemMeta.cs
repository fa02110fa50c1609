
/// <summary>
/// Wraps a RenderQueueItem with the row state the queue UI needs (whether it is selected, whether
/// its data files are missing, whether move-to-last is enabled) and reports changes through two
/// callbacks. Assigning RenderQueueItem moves the status subscription from the old item to the new
/// one and raises onChanged, as does every status change of the subscribed item. The three flag
/// setters raise onSelectionStateChanged only when the value actually changes. Destroy drops the
/// status subscription.
/// </summary>
public class RenderImage_QueueItemMeta
{
    #region fields

    public delegate void VoidDelegate();

    public VoidDelegate onChanged;

    public VoidDelegate onSelectionStateChanged;

    private bool m_isSelected;
    private bool m_IsDataFileMissing;
    private RenderQueueItem m_RenderQueueItem;
    private bool m_IsEnabledMoveToLast = true;

    #endregion

    #region constructors

    /// <summary>
    /// Assigning through the property subscribes a non-null item and raises onChanged, although no
    /// listener is attached yet at that point.
    /// </summary>
    public RenderImage_QueueItemMeta(RenderQueueItem renderQueueItem)
    {
        this.RenderQueueItem = renderQueueItem;
    }

    #endregion

    #region properties

    public bool IsSelected
    {
        get { return m_isSelected; }
        set
        {
            if (m_isSelected == value)
            {
                return;
            }
            m_isSelected = value;
            NotifyChangedSelectionState();
        }
    }

    public bool IsEnabledMoveToLast
    {
        get { return m_IsEnabledMoveToLast; }
        set
        {
            if (m_IsEnabledMoveToLast == value)
            {
                return;
            }
            m_IsEnabledMoveToLast = value;
            NotifyChangedSelectionState();
        }
    }

    public bool IsDataFileMissing
    {
        get { return m_IsDataFileMissing; }
        set
        {
            if (m_IsDataFileMissing == value)
            {
                return;
            }
            m_IsDataFileMissing = value;
            NotifyChangedSelectionState();
        }
    }

    public RenderQueueItem RenderQueueItem
    {
        get { return m_RenderQueueItem; }
        set
        {
            if (m_RenderQueueItem == value)
            {
                return;
            }

            RemoveEventHander();

            m_RenderQueueItem = value;

            AddEventHandler();

            NotifyChanged();
        }
    }

    #endregion

    private void AddEventHandler()
    {
        if (m_RenderQueueItem == null)
        {
            return;
        }
        m_RenderQueueItem.onChangeStatus += HandleChanged;
    }

    private void RemoveEventHander()
    {
        if (m_RenderQueueItem == null)
        {
            return;
        }
        m_RenderQueueItem.onChangeStatus -= HandleChanged;
    }

    /// <summary>
    /// The shouldFlush argument is ignored; every status change notifies.
    /// </summary>
    private void HandleChanged(bool shouldFlush)
    {
        NotifyChanged();
    }

    private void HandleChangedSelectionState()
    {
        NotifyChangedSelectionState();
    }
    

    /// <summary>
    /// Frame number of the most recent NotifyChanged call, stamped from Time.frameCount.
    /// </summary>
    public int LastChangedTime { get; set; }

    public void NotifyChanged()
    {
        LastChangedTime = UnityEngine.Time.frameCount;
        if (onChanged != null)
        {
            onChanged();
        }
    }

    public void NotifyChangedSelectionState()
    {
        if (onSelectionStateChanged != null)
        {
            onSelectionStateChanged();
        }
    }

    public void Destroy()
    {
        RemoveEventHander();
    }
}
