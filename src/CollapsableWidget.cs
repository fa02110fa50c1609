using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A section that folds down to its title. Expanded, the widget is originalHeight high; collapsed,
/// it is as high as its title and the other children are hidden. The height changes by a short
/// tween, during which a parent UIFlow is laid out again; onFinishTween reports the end.
/// </summary>
[AddComponentMenu("SB/Collapsable Widget")]
public class CollapsableWidget : MonoBehaviour
{
	public delegate void VoidDelegator(bool state);

	/// <summary>
	/// Called when a collapse or expand has finished, with isCollapsed.
	/// </summary>
	public VoidDelegator onFinishTween;

	/// <summary>
	/// Part that stays visible when collapsed; the child named "Title" when not set.
	/// </summary>
	public GameObject goTitle;
	/// <summary>
	/// Height when expanded.
	/// </summary>
	public int originalHeight = 0;
	public float duration = 0.15f;

	bool mIsCollapsed = false;
	UIWidget mWidget;
	List<GameObject> mHiddenChildren = new List<GameObject>();

	// height tween
	float mTweenTime = -1f;
	int mTweenFrom;
	int mTweenTo;

	UIWidget Widget
	{
		get
		{
			if (mWidget == null)
			{
				mWidget = GetComponent<UIWidget>();
				// A title without a widget (a field left unset) means the child named "Title".
				if (goTitle == null || goTitle.GetComponent<UIWidget>() == null)
				{
					Transform title = transform.Find("Title");
					if (title != null) goTitle = title.gameObject;
				}
				if (originalHeight <= 0 && mWidget != null && !mIsCollapsed)
				{
					originalHeight = mWidget.height;
				}
			}
			return mWidget;
		}
	}

	/// <summary>
	/// Setting it folds or unfolds at once, without a tween.
	/// </summary>
	public bool isCollapsed
	{
		get { return mIsCollapsed; }
		set
		{
			if (Widget == null) { mIsCollapsed = value; return; }
			mTweenTime = -1f;
			mIsCollapsed = value;
			ShowContents(!value);
			SetHeight(value ? CollapsedHeight : originalHeight);
		}
	}

	int CollapsedHeight
	{
		get
		{
			UIWidget title = (goTitle != null) ? goTitle.GetComponent<UIWidget>() : null;
			return (title != null) ? title.height : 0;
		}
	}

	void Awake()
	{
		// Resolves the title and the expanded height before anyone reads them.
		if (Widget == null)
		{
			return;
		}
	}

	public void collapse()
	{
		if (Widget == null) return;
		mIsCollapsed = true;
		StartTween(CollapsedHeight);
	}

	public void expand()
	{
		if (Widget == null) return;
		mIsCollapsed = false;
		ShowContents(true);
		StartTween(originalHeight);
	}

	public void CollapseNExpansion()
	{
		if (mIsCollapsed) expand();
		else collapse();
	}

	public void OnClickCollapseButton(GameObject obj)
	{
		CollapseNExpansion();
	}

	/// <summary>
	/// Sets the expanded height; an expanded widget takes it at once.
	/// </summary>
	public void ChangeOriginalHeight(int height)
	{
		originalHeight = height;
		if (Widget != null && !mIsCollapsed && mTweenTime < 0f)
		{
			SetHeight(originalHeight);
		}
	}

	/// <summary>
	/// Measures the expanded height from the children: from the top of this widget down to the
	/// lowest child widget (widgets anchored to this one are left out, as they follow its size).
	/// </summary>
	public void updateOriginalHeight()
	{
		UIWidget widget = Widget;
		if (widget == null) return;

		float top = widget.localCorners[1].y;
		float bottom = top;
		bool found = false;
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true))
		{
			if (w == widget || !IsShown(w.transform)) continue;
			if (w.bottomAnchor.target == transform || w.topAnchor.target == transform) continue;
			Bounds b = w.CalculateBounds(transform);
			if (!found || b.min.y < bottom) bottom = b.min.y;
			found = true;
		}
		if (!found) return;

		ChangeOriginalHeight(Mathf.Max(CollapsedHeight, Mathf.RoundToInt(top - bottom)));
	}

	/// <summary>
	/// Active, or inactive only because this widget hid its contents.
	/// </summary>
	bool IsShown(Transform t)
	{
		while (t != null && t != transform)
		{
			if (!t.gameObject.activeSelf && !mHiddenChildren.Contains(t.gameObject)) return false;
			t = t.parent;
		}
		return true;
	}

	void ShowContents(bool show)
	{
		if (show)
		{
			foreach (GameObject go in mHiddenChildren)
			{
				if (go != null) go.SetActive(true);
			}
			mHiddenChildren.Clear();
			return;
		}

		for (int i = 0; i < transform.childCount; ++i)
		{
			GameObject go = transform.GetChild(i).gameObject;
			if (go == goTitle || !go.activeSelf) continue;
			UIWidget w = go.GetComponent<UIWidget>();
			// Backgrounds anchored to this widget fold with it.
			if (w != null && (w.bottomAnchor.target == transform || w.topAnchor.target == transform)) continue;
			go.SetActive(false);
			mHiddenChildren.Add(go);
		}
	}

	void StartTween(int to)
	{
		mTweenFrom = Widget.height;
		mTweenTo = to;
		if (duration <= 0f || !gameObject.activeInHierarchy)
		{
			FinishTween();
			return;
		}
		mTweenTime = 0f;
	}

	void Update()
	{
		if (mTweenTime < 0f) return;

		mTweenTime += Time.unscaledDeltaTime;
		float t = Mathf.Clamp01(mTweenTime / duration);
		SetHeight(Mathf.RoundToInt(Mathf.Lerp(mTweenFrom, mTweenTo, t)));
		if (t >= 1f)
		{
			FinishTween();
		}
	}

	void FinishTween()
	{
		mTweenTime = -1f;
		SetHeight(mTweenTo);
		if (mIsCollapsed) ShowContents(false);
		if (onFinishTween != null)
		{
			onFinishTween(mIsCollapsed);
		}
	}

	void SetHeight(int height)
	{
		if (Widget == null) return;
		Widget.height = height;
		UIFlow parentFlow = (transform.parent != null) ? transform.parent.GetComponent<UIFlow>() : null;
		if (parentFlow != null)
		{
			parentFlow.repositionNow = true;
		}
	}
}
