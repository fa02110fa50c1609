/// <summary>
/// Holds one image element's data and relays its change notifications to the view. Assigning
/// ItemData moves the data, depth and style subscriptions from the old data object to the new one
/// and fires NotifyChanged; the parameterless constructor instead creates empty data and subscribes
/// directly. Each Notify method calls its delegate if one is set, and the data, depth and style
/// ones also tell the parent page, when a slot and page exist, that a child changed; selection
/// changes reach only the delegate. ContentsKey is always -1, and Destroy detaches from the data.
/// </summary>
public class Ins_PageDesign_ImageItemMeta : Ins_IPageDesign_ContentItemMeta
{
	public delegate void VoidDelegate();
	public VoidDelegate onChanged;
	
	public VoidDelegate onDepthChanged;
	
	public VoidDelegate onStyleChanged;
	
	public VoidDelegate onSelectionStateChanged;
	
	private bool m_isSelected;
	
	private Ins_ImageItemData m_ItemData;
	public Ins_ImageItemData ItemData{
		get{
			return m_ItemData;
		}
		set{
			if(m_ItemData == value) return;
			if( m_ItemData != null )
			{
				RemoveEventHandler();
			}
			m_ItemData = value;
			
			NotifyChanged();
			
			if( m_ItemData != null )
			{
				AddEventHandler();
			}
		}
	}
	
	public Ins_PageDesign_ImageItemMeta()
	{
		m_ItemData = new Ins_ImageItemData();
		AddEventHandler();
	}
	
	public Ins_PageDesign_ImageItemMeta(Ins_ImageItemData data)
	{
		ItemData = data;
	}
	
	public byte[] CahcedImageData {
		get {
			if (m_ItemData != null) {
				return m_ItemData.CachedImageData;
			}
			return null;
		}
	}
	
	#region IPageDesign_ContentItemMeta implementation
	public long ContentsKey {
		get {
			return  -1L;
		}
	}
	
	
	
	public Ins_IContentItemData ContentsItemData {
		get {
			return m_ItemData;
		}
		set {
			ItemData = ((Ins_ImageItemData)value);
		}
	}
	#endregion


	public Ins_PageDesign_SlotItemMeta ParentSlotMeta {
		get ;
		set ;
	}
	
	public bool IsSelected
	{
		get{
			return m_isSelected;
		}
		set{
			m_isSelected = value;
			NotifyChangedSelectionState();
		}
	}

	void AddEventHandler()
	{
		if( m_ItemData == null ) return;
		
		m_ItemData.onDataChanged += NotifyChanged;
		m_ItemData.onComponentDepthChanged += NotifyDepthChanged;
		m_ItemData.onStyleChanged += NotifyStyleChanged;
	}
	
	void RemoveEventHandler()
	{
		if( m_ItemData == null ) return;
		
		m_ItemData.onDataChanged -= NotifyChanged;
		m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;
		m_ItemData.onStyleChanged -= NotifyStyleChanged;
	}
	
	public void NotifyChanged()
	{
		if( onChanged != null)
		{
			onChanged();
		}
		
		if( ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null )
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}
	
	public void NotifyDepthChanged()
	{
		if( onDepthChanged != null)
		{
			onDepthChanged();
		}
		
		if( ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null )
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}
	
	public void NotifyStyleChanged()
	{
		if( onStyleChanged != null)
		{
			onStyleChanged();
		}
		
		if( ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null )
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}
	
	public void NotifyChangedSelectionState()
	{
		if( onSelectionStateChanged != null)
		{
			onSelectionStateChanged();
		}
	}
	
	public void Destroy()
	{
		RemoveEventHandler();
	}
}
