// Stands in for the inventory example scripts that come with NGUI: items (InvBaseItem, InvGameItem,
// InvStat), item databases (InvDatabase), equipment (InvEquipment) and item slots (UIItemSlot,
// UIItemStorage). Plain stand-in: no icons, sounds or cursor.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class InvStat
{
	public enum Identifier
	{
		Strength,
		Constitution,
		Agility,
		Intelligence,
		Damage,
		Crit,
		Armor,
		Health,
		Mana,
		Other,
	}

	public enum Modifier
	{
		Added,
		Percent,
	}

	public Identifier id;
	public Modifier modifier;
	public int amount;

	static public string GetName (Identifier i) { return i.ToString(); }

	/// <summary>Orders stats by identifier, added ones before percentages, larger amounts first.</summary>
	static public int CompareArmor (InvStat a, InvStat b)
	{
		int ia = (int)a.id;
		int ib = (int)b.id;

		if (a.id == Identifier.Armor) ia -= 10000;
		else if (a.id == Identifier.Damage) ia -= 5000;
		if (b.id == Identifier.Armor) ib -= 10000;
		else if (b.id == Identifier.Damage) ib -= 5000;

		if (a.amount < 0) ia += 1000;
		if (b.amount < 0) ib += 1000;

		if (a.modifier == Modifier.Percent) ia += 100;
		if (b.modifier == Modifier.Percent) ib += 100;

		if (ia < ib) return -1;
		if (ia > ib) return 1;
		return 0;
	}
}

[System.Serializable]
public class InvBaseItem
{
	public enum Slot
	{
		None,
		Weapon,
		Shield,
		Body,
		Shoulders,
		Bracers,
		Boots,
		Trinket,
		_LastDoNotUse,
	}

	public int id16;
	public string name;
	public string description;
	public Slot slot = Slot.None;
	public int minItemLevel = 1;
	public int maxItemLevel = 50;
	public List<InvStat> stats = new List<InvStat>();

	/// <summary>What is shown on the character when the item is equipped.</summary>
	public GameObject attachment;

	public Color color = Color.white;
	public string iconName = "";
}

[System.Serializable]
public class InvGameItem
{
	public enum Quality
	{
		Broken,
		Cursed,
		Damaged,
		Worn,
		Sturdy,
		Polished,
		Improved,
		Crafted,
		Superior,
		Enchanted,
		Epic,
		Legendary,
		_LastDoNotUse,
	}

	[SerializeField] int mBaseItemID = 0;

	public Quality quality = Quality.Sturdy;
	public int itemLevel = 1;

	InvBaseItem mBaseItem;

	public int baseItemID { get { return mBaseItemID; } }

	public InvBaseItem baseItem
	{
		get
		{
			if (mBaseItem == null) mBaseItem = InvDatabase.FindByID(baseItemID);
			return mBaseItem;
		}
	}

	public string name
	{
		get
		{
			if (baseItem == null) return null;
			return quality.ToString() + " " + baseItem.name;
		}
	}

	/// <summary>How much the item's quality and level scale its stats.</summary>
	public float statMultiplier
	{
		get
		{
			float mult = 0f;

			switch (quality)
			{
				case Quality.Cursed: mult = -1f; break;
				case Quality.Broken: mult = 0f; break;
				case Quality.Damaged: mult = 0.25f; break;
				case Quality.Worn: mult = 0.9f; break;
				case Quality.Sturdy: mult = 1f; break;
				case Quality.Polished: mult = 1.1f; break;
				case Quality.Improved: mult = 1.25f; break;
				case Quality.Crafted: mult = 1.5f; break;
				case Quality.Superior: mult = 1.75f; break;
				case Quality.Enchanted: mult = 2f; break;
				case Quality.Epic: mult = 2.5f; break;
				case Quality.Legendary: mult = 3f; break;
			}

			float linear = itemLevel / 50f;
			return mult * Mathf.Lerp(linear, linear * linear, 0.5f);
		}
	}

	/// <summary>The colour that goes with the item's quality.</summary>
	public Color color
	{
		get
		{
			Color c = Color.white;

			switch (quality)
			{
				case Quality.Cursed: c = Color.red; break;
				case Quality.Broken: c = new Color(0.4f, 0.2f, 0.2f); break;
				case Quality.Damaged: c = new Color(0.4f, 0.4f, 0.4f); break;
				case Quality.Worn: c = new Color(0.7f, 0.7f, 0.7f); break;
				case Quality.Sturdy: c = new Color(1.0f, 1.0f, 1.0f); break;
				case Quality.Polished: c = new Color(0.6f, 0.8f, 0.6f); break;
				case Quality.Improved: c = new Color(0.6f, 0.9f, 0.6f); break;
				case Quality.Crafted: c = new Color(0.4f, 0.8f, 0.4f); break;
				case Quality.Superior: c = new Color(0.4f, 0.4f, 1.0f); break;
				case Quality.Enchanted: c = new Color(0.2f, 0.2f, 1.0f); break;
				case Quality.Epic: c = new Color(0.8f, 0.4f, 0.8f); break;
				case Quality.Legendary: c = new Color(1.0f, 0.6f, 0.0f); break;
			}
			return c;
		}
	}

	public InvGameItem (int id) { mBaseItemID = id; }

	public InvGameItem (int id, InvBaseItem bi)
	{
		mBaseItemID = id;
		mBaseItem = bi;
	}

	/// <summary>The base item's stats scaled by quality and level, like stats added together.</summary>
	public List<InvStat> CalculateStats ()
	{
		List<InvStat> stats = new List<InvStat>();

		if (baseItem != null)
		{
			float mult = statMultiplier;
			List<InvStat> baseStats = baseItem.stats;

			for (int i = 0, imax = baseStats.Count; i < imax; ++i)
			{
				InvStat bs = baseStats[i];
				int amount = Mathf.RoundToInt(mult * bs.amount);
				if (amount == 0) continue;

				bool found = false;

				for (int b = 0, bmax = stats.Count; b < bmax; ++b)
				{
					InvStat s = stats[b];

					if (s.id == bs.id && s.modifier == bs.modifier)
					{
						s.amount += amount;
						found = true;
						break;
					}
				}

				if (!found)
				{
					InvStat stat = new InvStat();
					stat.id = bs.id;
					stat.amount = amount;
					stat.modifier = bs.modifier;
					stats.Add(stat);
				}
			}

			stats.Sort(InvStat.CompareArmor);
		}
		return stats;
	}
}

public class InvDatabase : MonoBehaviour
{
	static readonly List<InvDatabase> mList = new List<InvDatabase>();

	/// <summary>The databases that are enabled.</summary>
	static public InvDatabase[] list { get { return mList.ToArray(); } }

	/// <summary>Identifies the database: the high 16 bits of an item's full ID.</summary>
	public int databaseID = 0;

	public List<InvBaseItem> items = new List<InvBaseItem>();

	void OnEnable () { if (!mList.Contains(this)) mList.Add(this); }
	void OnDisable () { mList.Remove(this); }

	InvBaseItem GetItem (int id16)
	{
		for (int i = 0, imax = items.Count; i < imax; ++i)
		{
			InvBaseItem item = items[i];
			if (item.id16 == id16) return item;
		}
		return null;
	}

	static InvDatabase GetDatabase (int dbID)
	{
		for (int i = 0, imax = mList.Count; i < imax; ++i)
		{
			InvDatabase db = mList[i];
			if (db.databaseID == dbID) return db;
		}
		return null;
	}

	/// <summary>The item whose full ID (database ID in the high 16 bits, item ID in the low) is given.</summary>
	static public InvBaseItem FindByID (int id32)
	{
		InvDatabase db = GetDatabase((id32 >> 16));
		return (db != null) ? db.GetItem(id32 & 0xFFFF) : null;
	}

	static public InvBaseItem FindByName (string exact)
	{
		for (int i = 0, imax = mList.Count; i < imax; ++i)
		{
			InvDatabase db = mList[i];

			for (int b = 0, bmax = db.items.Count; b < bmax; ++b)
			{
				InvBaseItem item = db.items[b];
				if (item.name == exact) return item;
			}
		}
		return null;
	}

	static public int FindItemID (InvBaseItem item)
	{
		for (int i = 0, imax = mList.Count; i < imax; ++i)
		{
			InvDatabase db = mList[i];
			if (db.items.Contains(item)) return (db.databaseID << 16) | item.id16;
		}
		return -1;
	}
}

public class InvEquipment : MonoBehaviour
{
	InvGameItem[] mItems;
	MonoBehaviour[] mAttachments;

	// The attachment points (the program's InvAttachmentPoint: a "slot" field and "Attach (GameObject)")
	// are found by name, as this library cannot name the program's class.
	MonoBehaviour[] FindAttachmentPoints ()
	{
		List<MonoBehaviour> points = new List<MonoBehaviour>();
		foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>())
			if (mb != null && mb.GetType().Name == "InvAttachmentPoint") points.Add(mb);
		return points.ToArray();
	}

	static InvBaseItem.Slot AttachmentSlot (MonoBehaviour point)
	{
		System.Reflection.FieldInfo f = point.GetType().GetField("slot");
		return (f != null) ? (InvBaseItem.Slot)f.GetValue(point) : InvBaseItem.Slot.None;
	}

	static GameObject Attach (MonoBehaviour point, GameObject prefab)
	{
		System.Reflection.MethodInfo m = point.GetType().GetMethod("Attach", new System.Type[] { typeof(GameObject) });
		return (m != null) ? m.Invoke(point, new object[] { prefab }) as GameObject : null;
	}

	public InvGameItem[] equippedItems { get { return mItems; } }

	/// <summary>
	/// Puts item in the slot and returns what was there. An item made for another slot is not taken and is
	/// returned. The slot's attachment points show the item's attachment.
	/// </summary>
	public InvGameItem Replace (InvBaseItem.Slot slot, InvGameItem item)
	{
		InvBaseItem baseItem = (item != null) ? item.baseItem : null;

		if (slot != InvBaseItem.Slot.None)
		{
			if (baseItem != null && baseItem.slot != slot) return item;

			if (mItems == null)
			{
				int count = (int)InvBaseItem.Slot._LastDoNotUse;
				mItems = new InvGameItem[count];
			}

			InvGameItem prev = mItems[(int)slot - 1];
			mItems[(int)slot - 1] = item;

			if (mAttachments == null) mAttachments = FindAttachmentPoints();

			for (int i = 0, imax = mAttachments.Length; i < imax; ++i)
			{
				MonoBehaviour ip = mAttachments[i];

				if (AttachmentSlot(ip) == slot)
				{
					GameObject go = Attach(ip, baseItem != null ? baseItem.attachment : null);

					if (baseItem != null && go != null)
					{
						Renderer ren = go.GetComponent<Renderer>();
						if (ren != null && ren.material != null) ren.material.color = baseItem.color;
					}
				}
			}
			return prev;
		}
		else if (item != null)
		{
			Debug.LogWarning("Can't equip \"" + item.name + "\" because it doesn't specify an item slot");
		}
		return item;
	}

	/// <summary>Equips the item in its slot; false when it could not be.</summary>
	public bool Equip (InvGameItem item)
	{
		if (item != null)
		{
			InvBaseItem baseItem = item.baseItem;
			if (baseItem != null) return Replace(baseItem.slot, item) != item;
			else Debug.LogWarning("Can't resolve the item ID of " + item.baseItemID);
		}
		return false;
	}

	public bool Unequip (InvGameItem item)
	{
		if (item != null)
		{
			InvBaseItem baseItem = item.baseItem;
			if (baseItem != null) return Replace(baseItem.slot, null) == item;
		}
		return false;
	}

	public bool Unequip (InvBaseItem.Slot slot) { return Replace(slot, null) != null; }

	public bool HasEquipped (InvGameItem item)
	{
		if (mItems != null)
			for (int i = 0, imax = mItems.Length; i < imax; ++i)
				if (mItems[i] == item) return true;
		return false;
	}

	public bool HasEquipped (InvBaseItem.Slot slot)
	{
		if (mItems != null)
		{
			for (int i = 0, imax = mItems.Length; i < imax; ++i)
			{
				InvBaseItem baseItem = (mItems[i] != null) ? mItems[i].baseItem : null;
				if (baseItem != null && baseItem.slot == slot) return true;
			}
		}
		return false;
	}

	public InvGameItem GetItem (InvBaseItem.Slot slot)
	{
		if (slot != InvBaseItem.Slot.None)
		{
			int index = (int)slot - 1;
			if (mItems != null && index < mItems.Length) return mItems[index];
		}
		return null;
	}
}

/// <summary>
/// A slot that shows an item and lets it be picked up (click or drag) and put down (click or drop). The
/// item held in between is shared by all slots.
/// </summary>
public abstract class UIItemSlot : MonoBehaviour
{
	public UISprite icon;
	public UIWidget background;
	public UILabel label;

	static InvGameItem mDraggedItem;

	InvGameItem mItem;
	string mText = "";

	/// <summary>The item picked up and not yet put down.</summary>
	static public InvGameItem draggedItem { get { return mDraggedItem; } }

	abstract protected InvGameItem observedItem { get; }

	/// <summary>Puts item in the slot and returns the item that was there (or item itself when refused).</summary>
	abstract protected InvGameItem Replace (InvGameItem item);

	void OnTooltip (bool show)
	{
		InvGameItem item = show ? mItem : null;

		if (item != null)
		{
			InvBaseItem bi = item.baseItem;

			if (bi != null)
			{
				string t = item.name + "\n" + item.quality + ", level " + item.itemLevel;

				List<InvStat> stats = item.CalculateStats();

				for (int i = 0, imax = stats.Count; i < imax; ++i)
				{
					InvStat stat = stats[i];
					if (stat.amount == 0) continue;

					t += "\n" + (stat.amount < 0 ? "" : "+") + stat.amount;
					if (stat.modifier == InvStat.Modifier.Percent) t += "%";
					t += " " + stat.id;
				}

				if (!string.IsNullOrEmpty(bi.description)) t += "\n" + bi.description;
				UITooltip.Show(t);
				return;
			}
		}
		UITooltip.Hide();
	}

	void OnClick ()
	{
		if (mDraggedItem != null)
		{
			OnDrop(null);
		}
		else if (mItem != null)
		{
			mDraggedItem = Replace(null);
		}
	}

	void OnDrag (Vector2 delta)
	{
		if (mDraggedItem == null && mItem != null)
		{
			if (UICamera.currentTouch != null) UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
			mDraggedItem = Replace(null);
		}
	}

	void OnDrop (GameObject go)
	{
		InvGameItem item = Replace(mDraggedItem);
		mDraggedItem = item;
	}

	/// <summary>Shows the observed item on the label, icon and background when it changes.</summary>
	void Update ()
	{
		InvGameItem i = observedItem;

		if (mItem != i)
		{
			mItem = i;

			InvBaseItem baseItem = (i != null) ? i.baseItem : null;

			if (label != null)
			{
				string itemName = (i != null) ? i.name : null;
				if (string.IsNullOrEmpty(mText)) mText = label.text;
				label.text = (itemName != null) ? itemName : mText;
			}

			if (icon != null)
			{
				if (baseItem == null || string.IsNullOrEmpty(baseItem.iconName))
				{
					icon.enabled = false;
				}
				else
				{
					icon.spriteName = baseItem.iconName;
					icon.enabled = true;
				}
			}

			if (background != null)
			{
				background.color = (i != null) ? i.color : Color.white;
			}
		}
	}
}

/// <summary>A grid of storage slots made from a template at start, holding up to maxItemCount items.</summary>
public class UIItemStorage : MonoBehaviour
{
	public int maxItemCount = 8;
	public int maxRows = 4;
	public int maxColumns = 4;

	/// <summary>The slot copied for each place (its slot component takes this storage and its index).</summary>
	// Not serialized here, so that AddComponent leaves it null: NGUI reads null as no slots and no background.
	[System.NonSerialized] public GameObject template;

	[System.NonSerialized] public UIWidget background;
	public int spacing = 128;
	public int padding = 10;

	List<InvGameItem> mItems = new List<InvGameItem>();

	public List<InvGameItem> items
	{
		get
		{
			while (mItems.Count < maxItemCount) mItems.Add(null);
			return mItems;
		}
	}

	public InvGameItem GetItem (int slot) { return (slot < items.Count) ? mItems[slot] : null; }

	/// <summary>Puts item in the slot and returns what was there; outside the storage the item is returned.</summary>
	public InvGameItem Replace (int slot, InvGameItem item)
	{
		if (slot < maxItemCount)
		{
			InvGameItem prev = items[slot];
			mItems[slot] = item;
			return prev;
		}
		return item;
	}

	void Start ()
	{
		if (template != null)
		{
			int count = 0;
			Bounds b = new Bounds();

			for (int y = 0; y < maxRows; ++y)
			{
				for (int x = 0; x < maxColumns; ++x)
				{
					GameObject go = NGUITools.AddChild(gameObject, template);
					Transform t = go.transform;
					t.localPosition = new Vector3(padding + (x + 0.5f) * spacing, -padding - (y + 0.5f) * spacing, 0f);

					UIItemSlot slot = go.GetComponent<UIItemSlot>();
					if (slot != null) SetSlot(slot, count);

					b.Encapsulate(new Vector3(padding * 2f + (x + 1) * spacing, -padding * 2f - (y + 1) * spacing, 0f));

					if (++count >= maxItemCount)
					{
						if (background != null) background.cachedTransform.localScale = b.size;
						return;
					}
				}
			}
			if (background != null) background.cachedTransform.localScale = b.size;
		}
	}

	/// <summary>Gives the slot made from the template this storage and its index (its storage and slot fields).</summary>
	void SetSlot (UIItemSlot slot, int index)
	{
		System.Type type = slot.GetType();
		System.Reflection.FieldInfo storage = type.GetField("storage");
		System.Reflection.FieldInfo place = type.GetField("slot");

		if (storage != null && storage.FieldType.IsAssignableFrom(typeof(UIItemStorage))) storage.SetValue(slot, this);
		if (place != null && place.FieldType == typeof(int)) place.SetValue(slot, index);
	}
}
