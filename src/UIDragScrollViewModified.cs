using UnityEngine;

/// <summary>
/// Lets the mouse wheel over this object scroll the scroll view it sits in. Unlike a drag-scroll
/// area it leaves press and drag alone, so rows inside can be dragged.
/// </summary>
public class UIDragScrollViewModified : MonoBehaviour
{
	UIScrollView scrollView;

	void Start()
	{
		scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}

	void OnScroll(float delta)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy)
		{
			scrollView.Scroll(delta);
		}
	}
}
