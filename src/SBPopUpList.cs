using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A shown list of SBMenuItems (a popup menu). Items sit under a child "FlowLayout" (directly or
/// one level deeper, e.g. inside a "Scroll View"). A click on an item with a child list opens that
/// list; a click on any other item is passed on through onClickItem and onClickItemWithHistory.
/// Hovering an item opens its child list and closes the child lists of the others.
/// </summary>
[AddComponentMenu("SB/PopUp List")]
public class SBPopUpList : MonoBehaviour
{
	public SBMenuItem.SBMenuItemDelegate onClickItem;
	public SBMenuItem.SBMenuItemListDelegate onClickItemWithHistory;

	/// <summary>
	/// Width given to the list by whoever opens it (the opener's width unless set otherwise).
	/// </summary>
	public int mWidth = 100;
	/// <summary>
	/// Item that the scroll view shows first; -1 leaves the scroll position alone.
	/// </summary>
	public int initialScrollPosItemIndex = -1;

	/// <summary>
	/// The object that opened this list (a popup list root or a button).
	/// </summary>
	public GameObject Parent { get; set; }

	HashSet<SBMenuItem> mHookedItems = new HashSet<SBMenuItem>();
	UIFlow mFlow;

	/// <summary>
	/// The flow holding the items: a child named "FlowLayout" one or two levels down, or else the
	/// first UIFlow below.
	/// </summary>
	public UIFlow Flow
	{
		get
		{
			if (mFlow == null)
			{
				Transform trs = transform.Find("FlowLayout");
				if (trs == null)
				{
					for (int i = 0; i < transform.childCount && trs == null; ++i)
					{
						trs = transform.GetChild(i).Find("FlowLayout");
					}
				}
				mFlow = (trs != null) ? trs.GetComponent<UIFlow>() : GetComponentInChildren<UIFlow>();
			}
			return mFlow;
		}
	}

	void Start()
	{
		init();
	}

	/// <summary>
	/// Puts the item at the end of the list.
	/// </summary>
	public void addMenuItem(GameObject menuItem)
	{
		UIFlow flow = Flow;
		menuItem.transform.SetParent(flow != null ? flow.transform : transform);
		menuItem.transform.localScale = Vector3.one;
		if (flow != null)
		{
			flow.repositionNow = true;
		}
	}

	/// <summary>
	/// Connects every item below the flow to this list, lays them out and scrolls to the initial
	/// item. Items already connected are left as they are, so calling it again is safe.
	/// </summary>
	public void init()
	{
		UIFlow flow = Flow;
		Transform root = (flow != null) ? flow.transform : transform;

		foreach (SBMenuItem item in root.GetComponentsInChildren<SBMenuItem>(true))
		{
			if (mHookedItems.Contains(item))
			{
				continue;
			}
			mHookedItems.Add(item);
			item.onClickItem += OnClickItem;
			item.onClickItemWithHistory += OnClickItemWithHistory;
			item.onHoverItem += OnHoverItem;
		}

		if (flow != null)
		{
			flow.Reposition();
		}

		ScrollToInitialItem();
	}

	void ScrollToInitialItem()
	{
		if (initialScrollPosItemIndex < 0 || Flow == null)
		{
			return;
		}
		UIScrollView scrollView = GetComponentInChildren<UIScrollView>();
		List<Transform> children = Flow.GetChildList();
		if (scrollView == null || initialScrollPosItemIndex >= children.Count || Flow.height <= 0)
		{
			return;
		}

		float top = 0f;
		for (int i = 0; i < initialScrollPosItemIndex; ++i)
		{
			UIWidget w = children[i].GetComponent<UIWidget>();
			if (w != null) top += w.height;
		}
		float viewHeight = scrollView.panel.height;
		if (Flow.height > viewHeight)
		{
			scrollView.SetDragAmount(0f, Mathf.Clamp01(top / (Flow.height - viewHeight)), false);
		}
	}

	void OnHoverItem(SBMenuItem item, bool isOver)
	{
		if (!isOver)
		{
			return;
		}
		foreach (SBMenuItem other in mHookedItems)
		{
			if (other != null && other != item)
			{
				other.HideChild();
			}
		}
		if (item.HasChild && !item.IsDisable)
		{
			item.ShowChild();
		}
	}

	void OnClickItem(SBMenuItem item)
	{
		// An item with a child list opens it instead of being chosen.
		if (mHookedItems.Contains(item) && item.HasChild)
		{
			item.ShowChild();
			return;
		}
		if (onClickItem != null)
		{
			onClickItem(item);
		}
	}

	void OnClickItemWithHistory(List<SBMenuItem> history)
	{
		// A direct click holds only the item; an item with a child list was not chosen.
		if (history.Count == 1 && mHookedItems.Contains(history[0]) && history[0].HasChild)
		{
			return;
		}
		if (onClickItemWithHistory != null)
		{
			onClickItemWithHistory(history);
		}
	}
}
