/*
 * Keeps one shared manager for the viewport list, the current and hovered viewports, and the split
 * layout. Adding and removing viewports rewrites the Positions and CameraOrientations arrays and
 * NumOfViewport in Preferences.Instance.ViewportsLayoutInfo, then calls its applyChanges. Neither
 * operation touches viewportList. Selection moves through the CurrentViewport setter, which
 * updates each viewport's selected flag and raises onViewportChanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class ViewportsManager
{
	public delegate void VoidDelegate();
	/// <summary>
	/// Raised by NotifyViewportChanged, which the CurrentViewport setter calls each time the
	/// viewport changes.
	/// </summary>
	public VoidDelegate onViewportChanged;
	
	private static ViewportsManager _instance = null;
    private static object syncRoot = new object();
	/// <summary>
	/// ViewportList returns this same list, so callers add and remove entries through it.
	/// </summary>
	private List<Viewport> viewportList; // Don't set value directly.

    private ViewportsManager () 
	{
		viewportList = new List<Viewport>();
    }
	
	public bool IsHoverViewport 
	{
		get{ return this.m_isHoverViewport; }
		set
		{
			// Every assignment, even of an unchanged value, resets the cursor to Normal when a
			// cursor manager exists.
			this.m_isHoverViewport = value;
			
			if (null != MouseCursorManager.Current) {
				MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
			}
		}		
	}
	
    public static ViewportsManager Instance{
		get
		{
			// The lock makes concurrent first reads create only one instance.
			lock(syncRoot)
			{
				if (null == _instance) {
					_instance = new ViewportsManager();
				}
			}
			
			return _instance;
		}		
    }
	
	public Viewport HoverViewport 
	{
		get; set;
	}
	
	private Viewport mCurrentViewport;
	
	public Viewport CurrentViewport
	{
		get
		{
			// When none is chosen, the first list entry is assigned through the setter, so merely
			// reading this property can mark it selected and raise onViewportChanged; an empty
			// list gives null.
			if (null == this.mCurrentViewport && this.viewportList.Count > 0) {
				this.CurrentViewport = this.viewportList [0] as Viewport;
			}
			return this.mCurrentViewport;
		}
		set
		{
			// Only a different reference acts: the old viewport is deselected before the new one
			// is selected, and then listeners run; assigning null clears the selection.
			if (this.mCurrentViewport != value) {
				if (null != this.mCurrentViewport) {
					this.mCurrentViewport.setSelected (false);
				}
				this.mCurrentViewport = value;
				if (null != this.mCurrentViewport) {
					this.mCurrentViewport.setSelected (true);
				}
				this.NotifyViewportChanged ();
			}
		}
	}
	
	private bool m_isHoverViewport;
	
	public List<Viewport> ViewportList
	{
		get{ return this.viewportList; }
	}
	
	private UIWidget uiWidget;
	
	public bool IsPossibleToAddNewViewport() {
		ViewportsLayoutInfo viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo;
			
		ViewportsLayoutInfo.ViewportLayoutT layoutT = viewportsLayoutInfo.Positions [this.CurrentViewport.LocalIndex];
			
		// Only Single, Left and Right slots can be split; quarter slots such as LeftTop cannot.
		if (ViewportsLayoutInfo.ViewportLayoutT.Right != layoutT && 
			ViewportsLayoutInfo.ViewportLayoutT.Left != layoutT && 
			ViewportsLayoutInfo.ViewportLayoutT.Single != layoutT) 
		{
			return false;
		}
		return true;
	}
	
	public bool IsPossibleToRemoveViewport() {
		ViewportsLayoutInfo viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo;
		
		// The last remaining viewport cannot be removed.
		if (viewportsLayoutInfo.NumOfViewport == 1) {
			return false;
		}
		return true;
	}
	
	public void AddNewViewport(int selectingViewportIndex) {
		ViewportsLayoutInfo viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo;
			
		ViewportsLayoutInfo.ViewportLayoutT layoutT = viewportsLayoutInfo.Positions [selectingViewportIndex];
			
		if (ViewportsLayoutInfo.ViewportLayoutT.Single != layoutT &&
			ViewportsLayoutInfo.ViewportLayoutT.Left != layoutT &&
			ViewportsLayoutInfo.ViewportLayoutT.Right != layoutT)
		{
			return;
		}
		// At most four viewports are allowed; e.g., a Single slot at index 0 with one viewport
		// yields Positions [Left, Right], orientation Free for index 1, and NumOfViewport 2.
		if (viewportsLayoutInfo.NumOfViewport < 4) 
		{
			if (ViewportsLayoutInfo.ViewportLayoutT.RightBottom != layoutT) 
			{
				// The new arrays are one entry longer; existing entries are copied and the new
				// viewport always takes the last index, NumOfViewport.
				ViewportsLayoutInfo.ViewportLayoutT[] tTempPosition = new ViewportsLayoutInfo.ViewportLayoutT[viewportsLayoutInfo.NumOfViewport + 1];
				CameraOrientationT[] tTempCameraOrientation = new CameraOrientationT[viewportsLayoutInfo.NumOfViewport + 1];
					
				for (int i = 0; i < viewportsLayoutInfo.NumOfViewport; i++) 
				{
					tTempPosition [i] = viewportsLayoutInfo.Positions [i];
					tTempCameraOrientation[i] = viewportsLayoutInfo.CameraOrientations[i];
				}
				switch (layoutT) 
				{
				case ViewportsLayoutInfo.ViewportLayoutT.Single:
					tTempPosition [selectingViewportIndex] = ViewportsLayoutInfo.ViewportLayoutT.Left;
					tTempPosition [viewportsLayoutInfo.NumOfViewport] = ViewportsLayoutInfo.ViewportLayoutT.Right;
					break;
				case ViewportsLayoutInfo.ViewportLayoutT.Left:
					tTempPosition [selectingViewportIndex] = ViewportsLayoutInfo.ViewportLayoutT.LeftTop;
					tTempPosition [viewportsLayoutInfo.NumOfViewport] = ViewportsLayoutInfo.ViewportLayoutT.LeftBottom;
					break;
				case ViewportsLayoutInfo.ViewportLayoutT.Right:
					tTempPosition [selectingViewportIndex] = ViewportsLayoutInfo.ViewportLayoutT.RightTop;
					tTempPosition [viewportsLayoutInfo.NumOfViewport] = ViewportsLayoutInfo.ViewportLayoutT.RightBottom;
					break;
				}
					
				// Both splits are re-centred in the space left by the side and bottom panels;
				// e.g., a width of 1920 with panels of 200 and 300 puts SplitPosX at 710.
				viewportsLayoutInfo.SplitPosX = (Screen.width - Preferences.Instance.LayoutInfo.RightWidth - Preferences.Instance.LayoutInfo.LeftWidth)/2;
				viewportsLayoutInfo.SplitPosY = (Screen.height - Preferences.Instance.LayoutInfo.BottomHeight - 100)/2;
				tTempCameraOrientation[viewportsLayoutInfo.NumOfViewport] = CameraOrientationT.Free;
				
				// The arrays are replaced and the count raised before applyChanges runs.
				viewportsLayoutInfo.Positions = tTempPosition;
				viewportsLayoutInfo.CameraOrientations = tTempCameraOrientation;
					
					viewportsLayoutInfo.NumOfViewport++;
					
					Preferences.Instance.ViewportsLayoutInfo.applyChanges ();
				}
			}
	}
	
	public void removeViewport(int selectingViewportIndex) {
		ViewportsLayoutInfo viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo;
		
		if (viewportsLayoutInfo.NumOfViewport == 1) {
			return;
		}
		
		// The partner of the removed slot absorbs its space. Removing Left turns Right into
		// Single, and RightTop and RightBottom into Left and Right, so the right column takes over
		// the whole width. Removing a quarter turns its vertical partner into the full half.
		switch (viewportsLayoutInfo.Positions [selectingViewportIndex]) {
		case ViewportsLayoutInfo.ViewportLayoutT.Single:
			return;
		case ViewportsLayoutInfo.ViewportLayoutT.Left:
			for (int i = 0; i < viewportsLayoutInfo.NumOfViewport; i++) {
				switch (viewportsLayoutInfo.Positions[i]) {
				case ViewportsLayoutInfo.ViewportLayoutT.Right:
					viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Single;
					break;
				case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
					viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Left;
					break;
				case ViewportsLayoutInfo.ViewportLayoutT.RightBottom:
					viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Right;
					break;
				}
			}
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.LeftTop:
			for (int i = 0; i < viewportsLayoutInfo.NumOfViewport; i++) {	
				if (ViewportsLayoutInfo.ViewportLayoutT.LeftBottom != viewportsLayoutInfo.Positions[i]) {
					continue;
				}
				viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Left;
			}
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.LeftBottom:
			for (int i = 0; i < viewportsLayoutInfo.NumOfViewport; i++) {
				if (ViewportsLayoutInfo.ViewportLayoutT.LeftTop != viewportsLayoutInfo.Positions[i]) {
					continue;
				}
				viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Left;
			}
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.Right:
			for (int i = 0; i < viewportsLayoutInfo.NumOfViewport; i++) {
				switch (viewportsLayoutInfo.Positions[i]) {
				case ViewportsLayoutInfo.ViewportLayoutT.Left:
					viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Single;
					break;
				case ViewportsLayoutInfo.ViewportLayoutT.LeftTop:
					viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Left;
					break;
				case ViewportsLayoutInfo.ViewportLayoutT.LeftBottom:
					viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Right;
					break;
				}
			}
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
			for (int i = 0; i < viewportsLayoutInfo.NumOfViewport; i++) {
				if (ViewportsLayoutInfo.ViewportLayoutT.RightBottom != viewportsLayoutInfo.Positions[i]) {
					continue;
				}
				viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Right;
			}
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.RightBottom:
			for (int i = 0; i < viewportsLayoutInfo.NumOfViewport; i++) {
				if (ViewportsLayoutInfo.ViewportLayoutT.RightTop != viewportsLayoutInfo.Positions[i]) {
					continue;
				}
				viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Right;
			}
			break;
		}
		
		// Later entries shift down one place so the indices below the new count stay packed; the
		// arrays keep their length, which leaves a stale last entry past the count.
		for (int i = selectingViewportIndex ; i < viewportsLayoutInfo.NumOfViewport-1; i++) {
			viewportsLayoutInfo.Positions[i] = viewportsLayoutInfo.Positions[i+1];
			viewportsLayoutInfo.CameraOrientations[i] = viewportsLayoutInfo.CameraOrientations[i+1];
		}
		
		viewportsLayoutInfo.NumOfViewport--;
		
		Preferences.Instance.ViewportsLayoutInfo.applyChanges ();
	}
	
	/// <summary>
	/// Can be called directly to raise onViewportChanged without changing the selection.
	/// </summary>
	public void NotifyViewportChanged()
	{
		if (null != this.onViewportChanged) 
		{
			this.onViewportChanged();
		}
	}
}
