/*
 * Wraps one size-guide data object as page content. It turns the data's change, style and depth
 * events, plus the global part-size-guide style event, into four delegates that a view subscribes
 * to. Data, style and depth notices also reach the parent page meta through the parent slot when
 * both are set. It holds the selection state: clearing selection ends editing, and starting
 * editing selects.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ins_PageDesign_SizeGuideItemMeta : Ins_IPageDesign_ContentItemMeta {

	#region Definition deledate
	public delegate void VoidDelegate();
	#endregion

	#region Information to handle externally
	public VoidDelegate onChanged;
	public VoidDelegate onStyleChanged;
	public VoidDelegate onDepthChanged;
	public VoidDelegate onSelectionStateChanged;
	#endregion

	public Ins_PageDesign_SizeGuideItemMeta() {
		// The field is set directly, so no change notice is raised before the handlers are hooked.
		m_ItemData = new Ins_SizeGuideItemData();
		AddEventHandler();
	}

	public Ins_PageDesign_SizeGuideItemMeta(Ins_SizeGuideItemData data) {
		// Going through the property raises NotifyChanged and hooks handlers only for non-null
		// data.
		ItemData = data;
	}

	#region Properties
	private Ins_SizeGuideItemData m_ItemData;
	public Ins_SizeGuideItemData ItemData {
		get { return m_ItemData; }
		// Assigning the same data does nothing; the old data is unhooked first so its events no
		// longer reach this meta.
		set {
			if (m_ItemData == value) {
				return;
			}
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

	public long ContentsKey {
		// Always −1 for size guides.
		get { return -1; }
	}
	public Ins_IContentItemData ContentsItemData {
		get { return m_ItemData; }
		set { ItemData = (Ins_SizeGuideItemData)value; }
	}

	public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

	private bool m_isSelected;

	public bool IsSelected {
		get{ return m_isSelected; }
		// The selection event is raised on every assignment, even when the value does not change.
		set {
			m_isSelected = value;
			if (!m_isSelected) {
				m_isEditing = false;
			}
			NotifyChangedSelectionState();
		}
	}
	private bool m_isEditing;
	public bool IsEditing {
		get { return m_isEditing; }
		// Raises no event itself; setting true notifies through IsSelected.
		set { 
			m_isEditing = value;
			if (m_isEditing) {
				IsSelected = true;
			}
		}
	}
	#endregion

	#region Notifying states changed
	void AddEventHandler() {
		m_ItemData.onDataChanged += NotifyChanged;
		m_ItemData.onStyleChanged += NotifyStyleChanged;
		m_ItemData.onComponentDepthChanged += NotifyDepthChanged;
		// Every meta with data joins this shared list, so one global part-size-guide style change
		// restyles all of them.
		EventDelegate.Add(Ins_StyleData.onChangedPartSizeGuide, NotifyStyleChanged);
	}
	void RemoveEventHandler() {
		m_ItemData.onDataChanged -= NotifyChanged;
		m_ItemData.onStyleChanged -= NotifyStyleChanged;
		m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;
		EventDelegate.Remove(Ins_StyleData.onChangedPartSizeGuide, NotifyStyleChanged);
	}

	public void NotifyChanged() {
		if (onChanged != null) {
			onChanged();
		}

		if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}
	public void NotifyStyleChanged() {
		if (onStyleChanged != null) {
			onStyleChanged();
		}

		if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}
	public void NotifyDepthChanged() {
		if (onDepthChanged != null) {
			onDepthChanged();
		}

		if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}
	public void NotifyChangedSelectionState() {
		if (onSelectionStateChanged != null) {
			onSelectionStateChanged();
		}
	}
	#endregion

	#region Inherit Ins_IPageDesign_ContentItemMeta
	public void Destroy() {
		// Also unhooks the global style listener, so this meta is not kept alive after it is
		// destroyed.
		if (m_ItemData != null) {
			RemoveEventHandler();
		}
	}
	#endregion
}
