using UnityEngine;

/// <summary>
/// Attach to a button to give the player a random item.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour
{
	public InvEquipment equipment;

	void OnClick ()
	{
		// Does nothing without an equipment target or when the first database has no items.
		if (equipment == null) return;

		// This assumes that there is only one database, which would be a common case
		var items = InvDatabase.list[0].items;

		if (items.Count == 0) return;
		// Integer Random.Range excludes the upper bound, giving quality 0 to 11 and index 0 to
		// Count - 1.
		int qualityCount = 12;

		// Fetch a random base item
		int index = Random.Range(0, items.Count);
		InvBaseItem b = items[index];

		// Random quality for fun
		InvGameItem item = new InvGameItem(index, b);
		item.quality = (InvGameItem.Quality)Random.Range(0, qualityCount);

		// Random item level since we currently have no stats attached to this item
		item.itemLevel = NGUITools.RandomRange(b.minItemLevel, b.maxItemLevel);

		// Equip the item
		equipment.Equip(item);
	}
}
