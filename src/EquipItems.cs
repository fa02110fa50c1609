/*
 * Equips a fixed list of items once at startup. Each ID in itemIDs is looked up, given a random
 * quality and level, and equipped on this object's InvEquipment, which is added if it is missing.
 */
using UnityEngine;



/// <summary>

/// Equip an item.

/// </summary>



[AddComponentMenu("NGUI/Examples/Equip Items")]

public class EquipItems : MonoBehaviour

{
	public int[] itemIDs;



	void Start ()

	{

		if (itemIDs != null && itemIDs.Length > 0)

		{

			InvEquipment equipment = GetComponent<InvEquipment>();



			if (equipment == null)

			{

				equipment = gameObject.AddComponent<InvEquipment>();

			}



			int qualityCount = 12;



			for (int i = 0, imax = itemIDs.Length; i < imax; ++i)

			{

				int itemID = itemIDs[i];

				InvBaseItem b = InvDatabase.FindByID(itemID);



				if (b != null)

				{

					InvGameItem item = new InvGameItem(itemID, b);

					// Random.Range with int bounds excludes the upper bound, so quality runs from
					// 0 through 11.
					item.quality = (InvGameItem.Quality)Random.Range(0, qualityCount);

					item.itemLevel = NGUITools.RandomRange(b.minItemLevel, b.maxItemLevel);

					equipment.Equip(item);

				}

				else Debug.LogWarning("Can't resolve the item ID of " + itemID);

			}

		}

		// Removes only this component, even when itemIDs is empty, so the setup never runs twice.
		Destroy(this);

	}
}
