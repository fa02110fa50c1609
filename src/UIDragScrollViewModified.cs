using UnityEngine;

/// <summary>
/// Lets the mouse wheel over this object scroll a scroll view (the one it sits in when none is
/// set). Unlike a drag-scroll area it leaves press and drag alone, so rows inside can be dragged.
/// </summary>
public class UIDragScrollViewModified : MonoBehaviour
{
	public UIScrollView scrollView;

	void Start()
	{
		if (scrollView == null)
		{
			scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		}
	}

	void OnScroll(float delta)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy)
		{
			scrollView.Scroll(delta);
		}
	}
}
