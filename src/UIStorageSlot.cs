/*
 * Binds an item slot to index slot of a UIItemStorage, reading and swapping the item stored there.
 */
using UnityEngine;



/// <summary>

/// Inventory system's "Storage" slot.

/// </summary>



[AddComponentMenu("NGUI/Examples/UI Storage Slot")]

public class UIStorageSlot : UIItemSlot

{
    public UIItemStorage storage;
    public int slot = 0;
    

    protected override InvGameItem observedItem { get { return (storage != null) ? storage.GetItem(slot) : null; } }
    
    /// <summary>
    /// With no storage assigned, reads give null and Replace returns the given item untouched.
    /// </summary>
    protected override InvGameItem Replace (InvGameItem item) { return (storage != null) ? storage.Replace(slot, item) : item; }
}
