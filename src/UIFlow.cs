using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lays its children out one after another in a column (Vertical) or a row (Horizontal), each
/// taking the size of its own widget, so items of different sizes (and collapsed widgets) sit
/// edge to edge. The flow's origin is the top-left corner of the first child; height and width
/// give the size of the whole content after Reposition.
/// </summary>
[AddComponentMenu("SB/Flow Layout")]
public class UIFlow : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public Arrangement arrangement = Arrangement.Vertical;
	public Sorting sorting = Sorting.None;
	/// <summary>
	/// Gap between two children, in pixels.
	/// </summary>
	public float padding = 0f;
	/// <summary>
	/// Inactive children take no place.
	/// </summary>
	public bool hideInactive = true;
	/// <summary>
	/// Set to lay out again on the next Update.
	/// </summary>
	public bool repositionNow = false;

	public System.Comparison<Transform> onCustomSort;

	int mHeight = 0;
	int mWidth = 0;

	/// <summary>
	/// Height of the content after the last Reposition.
	/// </summary>
	public int height
	{
		get { return mHeight; }
	}

	public int width
	{
		get { return mWidth; }
	}

	/// <summary>
	/// Children in layout order (sorted as sorting says), inactive ones left out when hideInactive.
	/// </summary>
	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();

		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf)
			{
				list.Add(t);
			}
		}

		if (sorting != Sorting.None)
		{
			if (sorting == Sorting.Alphabetic) Sort(list, SortByName);
			else if (sorting == Sorting.Horizontal) Sort(list, SortHorizontal);
			else if (sorting == Sorting.Vertical) Sort(list, SortVertical);
			else if (onCustomSort != null) Sort(list, onCustomSort);
		}
		return list;
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return (index < list.Count) ? list[index] : null;
	}

	/// <summary>
	/// Makes trans a child of the flow and lays out again on the next Update.
	/// </summary>
	public void AddChild(Transform trans)
	{
		if (trans != null)
		{
			trans.parent = transform;
			repositionNow = true;
		}
	}

	/// <summary>
	/// Takes trans out of the flow (it is left without a parent); false when it was no child.
	/// </summary>
	public bool RemoveChild(Transform trans)
	{
		if (trans != null && trans.parent == transform)
		{
			trans.parent = null;
			repositionNow = true;
			return true;
		}
		return false;
	}

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			Reposition();
		}
	}

	/// <summary>
	/// Places the children one after another and measures the content.
	/// </summary>
	public void Reposition()
	{
		repositionNow = false;

		List<Transform> list = GetChildList();
		float x = 0f;
		float y = 0f;
		float maxW = 0f;
		float maxH = 0f;
		bool first = true;

		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			UIWidget w = t.GetComponent<UIWidget>();
			float cw = (w != null) ? w.width : 0f;
			float ch = (w != null) ? w.height : 0f;
			Vector2 pivot = (w != null) ? w.pivotOffset : new Vector2(0f, 1f);

			if (!first)
			{
				if (arrangement == Arrangement.Vertical) y += padding;
				else x += padding;
			}
			first = false;

			// The widget's top-left corner goes to the cursor.
			Vector3 pos = t.localPosition;
			pos.x = x + pivot.x * cw;
			pos.y = -y - (1f - pivot.y) * ch;
			t.localPosition = pos;

			if (arrangement == Arrangement.Vertical)
			{
				y += ch;
				maxW = Mathf.Max(maxW, cw);
			}
			else
			{
				x += cw;
				maxH = Mathf.Max(maxH, ch);
			}
		}

		if (arrangement == Arrangement.Vertical)
		{
			mHeight = Mathf.RoundToInt(y);
			mWidth = Mathf.RoundToInt(maxW);
		}
		else
		{
			mHeight = Mathf.RoundToInt(maxH);
			mWidth = Mathf.RoundToInt(x);
		}
	}

	static int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name); }
	static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }
	static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }

	/// <summary>
	/// Stable sort, so children that compare equal keep their order.
	/// </summary>
	static void Sort(List<Transform> list, System.Comparison<Transform> comparison)
	{
		for (int i = 1; i < list.Count; ++i)
		{
			Transform item = list[i];
			int j = i - 1;
			while (j >= 0 && comparison(list[j], item) > 0)
			{
				list[j + 1] = list[j];
				--j;
			}
			list[j + 1] = item;
		}
	}
}
