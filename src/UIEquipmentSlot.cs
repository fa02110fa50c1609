/*
 * Binds an NGUI item slot to one equipment slot, showing the item equipped there and swapping
 * items through InvEquipment.Replace.
 */
using UnityEngine;



/// <summary>

/// Inventory system's "Equipment" slot.

/// </summary>



[AddComponentMenu("NGUI/Examples/UI Equipment Slot")]

public class UIEquipmentSlot : UIItemSlot

{
    public InvEquipment equipment;

    public InvBaseItem.Slot slot;
    

    protected override InvGameItem observedItem { get { return (equipment != null) ? equipment.GetItem(slot) : null; } }
    
    /// <summary>
    /// With no equipment assigned, the offered item is handed back unchanged.
    /// </summary>
    protected override InvGameItem Replace (InvGameItem item) { return (equipment != null) ? equipment.Replace(slot, item) : item; }
}
