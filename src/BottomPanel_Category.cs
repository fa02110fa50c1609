using UnityEngine;

/// <summary>
/// The category panel under the palette: keeps its scroll bar in step with the category list.
/// </summary>
public class BottomPanel_Category : MonoBehaviour
{
	public static BottomPanel_Category Current = null;

	public UIScrollView scrollView;
	public UIScrollBar verticalScrollBar;

	/// <summary>
	/// Back to the top of the list.
	/// </summary>
	public void resetScrollBarPos()
	{
		if (scrollView != null)
		{
			scrollView.ResetPosition();
		}
		if (verticalScrollBar != null)
		{
			verticalScrollBar.value = 0f;
		}
		updateScrollBar();
	}

	/// <summary>
	/// Sizes the bar to the list's new length; it hides while the whole list fits.
	/// </summary>
	public void updateScrollBar()
	{
		if (scrollView == null)
		{
			return;
		}
		scrollView.InvalidateBounds();
		scrollView.UpdateScrollbars(true);
		if (verticalScrollBar != null)
		{
			verticalScrollBar.gameObject.SetActive(verticalScrollBar.barSize < 0.999f);
		}
	}

	void Awake()
	{
		Current = this;
	}

	void OnDestroy()
	{
		if (Current == this)
		{
			Current = null;
		}
	}
}
