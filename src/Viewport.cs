/*
 * Drives one pane of a multi-viewport 3D editor: it finds its child cameras, resize bars, border,
 * camera dropdown and lock button, lays itself out from the shared layout preferences, and
 * switches both child cameras between perspective and orthographic to match the chosen camera
 * orientation. Start wires it to UI events and to the loader's events; before a file opens or the
 * active model changes, the orbit camera state is saved per model, and afterwards it is restored
 * or a zoom-to-fit is scheduled. Zoom-to-fit is only a flag; Update starts a coroutine once the
 * active model is fully loaded, and that coroutine rescales the zoom distance over several frames
 * until the model fills the pane. A popup-menu handler routes context-menu picks to the clipboard,
 * selection, palette, submodel, align and rotation managers. getChildComponents fills the cached
 * child references, and most members depend on it having run.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Viewport : MonoBehaviour
{
	/// <summary>
	/// Read through IsOrthogonalViewMode, whose setter reapplies the projection to both child
	/// cameras.
	/// </summary>
	private bool isOrthogonalViewMode;
	/// <summary>
	/// Index into the layout preferences' Positions and CameraOrientations and into each recent
	/// file's saved camera list; set to -1 when the pane is closed or destroyed.
	/// </summary>
	private int localIndex;
	/// <summary>
	/// Copied from the layout preferences in reConfigure; selects the anchors, the visible resize
	/// bars and the resizer limits.
	/// </summary>
	private ViewportsLayoutInfo.ViewportLayoutT position;
	/// <summary>
	/// Split position in pixels; reConfigure copies it from the preferences and UpdateAnchors
	/// recomputes it from the current widget sizes.
	/// </summary>
	private int splitPosX;
	private int splitPosY;
	/// <summary>
	/// Both camera objects are found by child name in getChildComponents and are switched between
	/// projections together.
	/// </summary>
	private GameObject viewportCamera_go;
	private GameObject viewportCameraForActionPalette_go;
	private UIWidget mHorizontalResizeBar_UIWidget;
	private UIWidget mVerticalResizeBar_UIWidget;
	private UISprite mBorder_Sprite;
	private UIWidget viewport_Widget;
	private UISprite m_Sprite_Lock;
	private SBButton m_Button_Lock;
	private OrbitControl orbitControl;
	private DropDownList dropdownListForCamera;
	private Transform mRotationToolPanelTrs;
	private Transform mCameraForActionPaletteTrs;
	public Color selectingColor;
	public Color defaultcolor;
	private Viewport_BrickControl m_viewportBrickControl;

	/// <summary>
	/// Set when Free or Orthogonal is chosen; OnChangeCameraRotation uses it to pick which of the
	/// two a fixed axis view turns into when the user rotates.
	/// </summary>
	private bool isPerspectiveDefault = true;
	/// <summary>
	/// Orbit camera state captured per model just before another file or model becomes active, so
	/// returning to a model restores its view.
	/// </summary>
	private Dictionary<LDrawModel, CameraControlInfo> modelToCameraControlInfoDic = new Dictionary<LDrawModel, CameraControlInfo>();

	public Viewport()
	{
	}
	/// <summary>
	/// Looked up on the same GameObject on first access and cached afterwards.
	/// </summary>
	public Viewport_BrickControl ViewportBrickControl
	{
		get
		{
			if (m_viewportBrickControl == null)
			{
				m_viewportBrickControl = GetComponent<Viewport_BrickControl>() ;
			}
			return m_viewportBrickControl ;
		}
	}
	public OrbitControl OrbitControl
	{
		get
		{
			return this.orbitControl ;
		}
	}
	/// <summary>
	/// Setting the value immediately reapplies the projection through updateViewportCamera.
	/// </summary>
	public bool IsOrthogonalViewMode 
	{
		get
		{
			return this.isOrthogonalViewMode ;
		}
		
		set
		{
			this.isOrthogonalViewMode = value ;
			updateViewportCamera() ;
		}
	}
	
	/// <summary>
	/// Found by child name on first access and cached; stays null if no such child exists.
	/// </summary>
	public Transform RotationToolPanelTrs
	{
		get
		{
			if (mRotationToolPanelTrs == null)
			{
				mRotationToolPanelTrs = transform.Find("Rotation Tool Panel") ;
			}
			return mRotationToolPanelTrs ;
		}
	}
	public Transform CameraForActionPaletteTrs
	{
		get
		{
			if (mCameraForActionPaletteTrs == null)
			{
				mCameraForActionPaletteTrs = transform.Find("ViewportCameraForActionPalette") ;
			}
			return mCameraForActionPaletteTrs ;
		}
	}
	public GameObject ViewportCamera_go
	{
		get
		{
			return viewportCamera_go;
		}
	}
	public int LocalIndex
	{
		get { return this.localIndex;}
		set {this.localIndex = value;}	
	}
	public ViewportsLayoutInfo.ViewportLayoutT Position
	{
		get { return this.position;}
		set { this.position = value;}
	}

	/// <summary>
	/// In orthographic mode both cameras get orthographic projection and their UIViewport fullSize
	/// is set to a quarter of the orbit zoom distance, so zooming still changes the visible area;
	/// for example, a distance of 800 gives a fullSize of 200. Only the orthographic branch fills
	/// the child references itself; the other branch expects getChildComponents to have run
	/// already.
	/// </summary>
	private void updateViewportCamera()
	{
		if (isOrthogonalViewMode)
		{
			// Covers the case where the mode is set before Start has gathered the child objects.
			if (viewportCamera_go == null)
			{
				getChildComponents() ;
			}
			Camera camera = viewportCamera_go.GetComponent<Camera>() ;
			camera.orthographic = true ;
			
			UIViewport uiViewport = viewportCamera_go.GetComponent<UIViewport>();
            uiViewport.fullSize = this.orbitControl.ZoomDistance / 4f;
				
			camera = viewportCameraForActionPalette_go.GetComponent<Camera>();
			camera.orthographic = true;
				
			uiViewport = viewportCameraForActionPalette_go.GetComponent<UIViewport>();
            uiViewport.fullSize = this.orbitControl.ZoomDistance / 4f;
		}
		else
		{
			Camera camera = viewportCamera_go.GetComponent<Camera>() ;
			camera.orthographic = false ;
				
			camera = viewportCameraForActionPalette_go.GetComponent<Camera>();
			camera.orthographic = false;
		}
	}

	/// <summary>
	/// Each call shortens the orbit distance to 80%, e.g. 100 to 80; zoomOut multiplies by 1.2, so
	/// zoomIn followed by zoomOut ends at 96 rather than 100.
	/// </summary>
	public void zoomIn()
	{
		orbitControl.ZoomDistance *= 0.8f;
		orbitControl.IsNeedToSetTransform = true ;
	}
	public void zoomOut()
	{
		orbitControl.ZoomDistance *= 1.2f ;
		orbitControl.IsNeedToSetTransform = true ;
	}
	/// <summary>
	/// Runs on each bounds update while a model is loading. It computes the pane's rectangle in
	/// screen pixels from the UIViewport corner transforms, moves the orbit target toward the
	/// bounds center by a capped step, and then projects the box's eight corners to decide whether
	/// the zoom must grow. The zoom is only ever increased here, and by a capped factor per frame,
	/// so the view eases outward as the model grows.
	/// </summary>
	public void ZoomToFitWithBounds(Bounds bounds)
	{
		Camera uiCamera = UICamera.list[0].GetComponent<Camera>() ;
		Camera viewportCamera = viewportCamera_go.GetComponent<Camera>() ;
		UIViewport uiViewport = viewportCamera_go.GetComponent<UIViewport>();
		Vector3 viewportLeftTop = uiCamera.WorldToScreenPoint(uiViewport.topLeft.position) ;
		Vector3 viewportRightBottom = uiCamera.WorldToScreenPoint(uiViewport.bottomRight.position) ;
		Vector3 viewportCenter = new Vector3(
			(viewportLeftTop.x + viewportRightBottom.x)/2f,
			(viewportLeftTop.y + viewportRightBottom.y)/2f,
			0f
			) ;
		// Screen y grows upward, so the height is the top corner's y minus the bottom corner's y.
		Vector3 viewportSize = new Vector3(
			viewportRightBottom.x - viewportLeftTop.x,
			viewportLeftTop.y - viewportRightBottom.y,
			0f
			) ;

		Vector3 center = orbitControl.TargetPos ;
		Vector3 newCenter = bounds.center ;
		
		Vector3 vec = newCenter - center ;
		// Caps target movement at 1000 units per second; at 60 frames per second that is about
		// 16.7 units per frame.
		float maxMoveDist = 1000f * Time.deltaTime ;
		if (vec.magnitude < maxMoveDist)
		{
			orbitControl.TargetPos  = newCenter ;
		}
		else
		{
			orbitControl.TargetPos = center + vec.normalized * maxMoveDist ;
		}

		Vector3 v ;
		Vector3 localVertex ;
		// Minimum and maximum corners; the three nested loops pick x, y and z independently from
		// them, producing all eight box corners.
		Vector3[] boundsVertices = new Vector3[2] ;
		boundsVertices[0] = bounds.min ;
		boundsVertices[1] = bounds.max ;
		
		// Starting at 0 means the results are the largest horizontal and vertical offsets of any
		// corner from the pane center.
		float maxX = 0 ;
		float maxY = 0 ;
		for (int i = 0 ; i < 2 ; i++)
		{
			for (int j = 0 ; j < 2 ; j++)
			{
				for (int k = 0 ; k < 2 ; k++)
				{
					localVertex.x = boundsVertices[i].x ;
					localVertex.y = boundsVertices[j].y ;
					localVertex.z = boundsVertices[k].z ;
					
					// Corners are projected with the pane's own camera, while the center came from
					// the UI camera; both give screen pixels, so they can be compared.
					v = viewportCamera.WorldToScreenPoint(localVertex) ;
					maxX = Mathf.Max(maxX, Mathf.Abs(v.x - viewportCenter.x)) ;
					maxY = Mathf.Max(maxY, Mathf.Abs(v.y - viewportCenter.y)) ;
				}
			}
		}
	
		
		// A ratio above 1 means the box overflows the pane on that axis; for example, maxX 300
		// with a width of 400 gives 2*300/400 = 1.5.
		float scaleX = 2*maxX/viewportSize.x ;
		float scaleY = 2*maxY/viewportSize.y ;
		
		float scaleMax = Mathf.Max(scaleX, scaleY) ;
		// With deltaTime 0.02 the cap is 1.02, so the distance grows by at most 2% per frame; a
		// ratio of 1 or less leaves the zoom unchanged.
		float maxScale = 1 + (1 * Time.deltaTime ) ;
		if (scaleMax > 1f)
		{
			if (scaleMax > maxScale)
			{
				scaleMax = maxScale ;
			}
			orbitControl.ZoomDistance *= scaleMax ;
		}
	}
	
	/// <summary>
	/// Request flag set by zoomToFit and the open handlers; isOnZoomToFit below keeps Update from
	/// starting a second coroutine while one is running.
	/// </summary>
	private bool isNeedZoomToFit = false ;
	private bool isOnZoomToFit   = false ;
	/// <summary>
	/// Only records the request; Update starts the coroutine once a file is loaded and its active
	/// model is fully loaded.
	/// </summary>
	public void zoomToFit()
	{
		isNeedZoomToFit = true ;
	}
	/// <summary>
	/// Wraps the active model in a temporary LDrawPart to get its bounding vertices and center, and
	/// aims the orbit target at that center. It then repeatedly projects the vertices, computes the
	/// same overflow ratio as ZoomToFitWithBounds, and multiplies the zoom distance by it, waiting
	/// one frame between passes. Because this ratio can be below 1, the view can move in as well as
	/// out; for example, a ratio of 0.5 halves the distance. Both flags are cleared at the end.
	/// </summary>
	private IEnumerator zoomToFit_Co()
	{
		Camera uiCamera = UICamera.list[0].GetComponent<Camera>() ;
		Camera viewportCamera = viewportCamera_go.GetComponent<Camera>() ;
		UIViewport uiViewport = viewportCamera_go.GetComponent<UIViewport>();
		Vector3 viewportLeftTop = uiCamera.WorldToScreenPoint(uiViewport.topLeft.position) ;
		Vector3 viewportRightBottom = uiCamera.WorldToScreenPoint(uiViewport.bottomRight.position) ;
		Vector3 viewportCenter = new Vector3(
            (viewportLeftTop.x + viewportRightBottom.x) / 2f,
            (viewportLeftTop.y + viewportRightBottom.y) / 2f,
            0f
			) ;
		Vector3 viewportSize = new Vector3(
            viewportRightBottom.x - viewportLeftTop.x,
            viewportLeftTop.y - viewportRightBottom.y,
            0f
			) ;
		// Temporary part used only for measuring; its Model is released at the end of the
		// coroutine.
		LDrawPart part = new LDrawPart();
		part.Model = BelleMex.Instance.LoadedFile.ActiveModel;
		
		Vector3[] vertices = part.getBoundsVertices();
		Vector3 centerOfModel = part.getCenter();
		orbitControl.TargetPos = centerOfModel;
		
		// With no vertices or no sub-bricks there is nothing to frame, so a fixed distance of 800
		// is used.
		if (vertices == null || part.AllSubBricks.Count == 0)
		{
			orbitControl.ZoomDistance = 800;
		}
		else
		{
                // One multiplication may not land exactly, so up to ten passes are made, one per
                // frame.
                for (int o = 0; o < 10; ++o)
                {
                    float maxX = 0;
                    float maxY = 0;

                    foreach (Vector3 vertex in vertices)
                    {
                        Vector3 vertexInScreen = viewportCamera.WorldToScreenPoint(vertex);
                        maxX = Mathf.Max(maxX, Mathf.Abs(vertexInScreen.x - viewportCenter.x));
                        maxY = Mathf.Max(maxY, Mathf.Abs(vertexInScreen.y - viewportCenter.y));
                    }
                    float scaleX = 2 * maxX / viewportSize.x;
                    float scaleY = 2 * maxY / viewportSize.y;
                    float scaleMax = Mathf.Max(scaleX, scaleY);
                    // A fit within 5% either way is accepted and ends the loop.
                    if (scaleMax > 0.95f && scaleMax < 1.05f)
                    {
                        break;
                    }

                    orbitControl.ZoomDistance *= scaleMax;
                    // Keeps the orthographic size in step with the new distance, since fullSize is
                    // derived from it.
                    updateViewportCamera() ;
                    // Waits a frame so that the next pass measures with the camera as it stands
                    // after this change.
                    yield return null;
                }
		}

		orbitControl.IsNeedToSetTransform = true ;
		part.Model = null ;
		// Clearing both flags lets a later request start a new run; a zoomToFit call made while
		// this run was going is dropped here.
		isOnZoomToFit = false ;
		isNeedZoomToFit = false ;
	}
	
	/// <summary>
	/// Returns the main viewport camera's current clear color.
	/// </summary>
	public Color GetBackgroundColor()
	{
        return viewportCamera_go.GetComponent<Camera>().backgroundColor;
	}
    /// <summary>
    /// One overload reads the color from the appearance preferences; the other takes an explicit
    /// color.
    /// </summary>
    public void reConfigureBackgroundColor()
    {
        viewportCamera_go.GetComponent<Camera>().backgroundColor = Preferences.Instance.Appearance.BackGroundColor;
    }
    public void reConfigureBackgroundColor(Color color)
    {
        viewportCamera_go.GetComponent<Camera>().backgroundColor = color;
    }

	/// <summary>
	/// Called from Start and every time the parent widget updates its anchors. It reads this pane's
	/// entry in the layout preferences, applies its camera orientation, anchors the pane to the
	/// parent, and then, per layout position, shows or hides the resize bars and border, offsets
	/// the anchors by the split position, and limits the drag resizers. Each resizer gets equal min
	/// and max on one axis, so its bar moves along the other axis only, and it keeps at least 100
	/// pixels from the window edges.
	/// </summary>
	public void reConfigure()
	{
		viewportCamera_go.GetComponent<Camera>().backgroundColor = Preferences.Instance.Appearance.BackGroundColor;
		
		transform.localScale = Vector3.one;
		
		ViewportsLayoutInfo viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo;
			
		// localIndex must be a valid index into Positions and CameraOrientations.
		position = viewportsLayoutInfo.Positions[localIndex] ;
		splitPosX = viewportsLayoutInfo.SplitPosX ;
		splitPosY = viewportsLayoutInfo.SplitPosY ;
		
		CameraOrientationT orientation= viewportsLayoutInfo.CameraOrientations[localIndex] ;
		// SetCameraOrientation writes back to the preferences only when the orientation differs,
		// so reapplying the stored value changes nothing there.
		SetCameraOrientation(orientation);			
		
		viewport_Widget.SetAnchor(transform.parent);
		// Re-anchors this widget to the parent each time the parent's anchors update.
		viewport_Widget.updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;
		
		UIDragResize borderResizer = mHorizontalResizeBar_UIWidget.GetComponent<UIDragResize>();
		UIDragResize splitterResizer = mVerticalResizeBar_UIWidget.GetComponent<UIDragResize>();
		UIWidget windowWidget = transform.parent.GetComponent<UIWidget>();
		switch(position)
		{
		case ViewportsLayoutInfo.ViewportLayoutT.Single:
			mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
			mVerticalResizeBar_UIWidget.gameObject.SetActive(false);
			mBorder_Sprite.gameObject.SetActive(false);
			
			viewport_Widget.leftAnchor.absolute = 0;
			viewport_Widget.rightAnchor.absolute = 0;
			viewport_Widget.topAnchor.absolute = 0;
			viewport_Widget.bottomAnchor.absolute = 0;
			viewport_Widget.UpdateAnchors() ;
			
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.Left:
			mVerticalResizeBar_UIWidget.gameObject.SetActive(true);
			mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
			mBorder_Sprite.gameObject.SetActive(true);
				
			viewport_Widget.leftAnchor.absolute = 0;
			// Negative right offset pulls the pane's right edge in; with a window width of 1000
			// and a split at 600 it is -400, so the pane spans 0 to 600.
			viewport_Widget.rightAnchor.absolute = -(windowWidget.width - splitPosX);
			viewport_Widget.topAnchor.absolute = 0;
			viewport_Widget.bottomAnchor.absolute = 0;
			viewport_Widget.UpdateAnchors() ;
			mBorder_Sprite.UpdateAnchors() ;
				
			// The vertical bar may move between 100 and width minus 100, e.g. 100 to 900 for a
			// width of 1000; equal min and max heights fix its height.
			splitterResizer.minWidth = 100;
			splitterResizer.maxWidth = windowWidget.width - 100;
			splitterResizer.minHeight = splitPosY;
			splitterResizer.maxHeight = splitPosY;
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.LeftTop:
			mHorizontalResizeBar_UIWidget.gameObject.SetActive(true);
			mVerticalResizeBar_UIWidget.gameObject.SetActive(true);
			mBorder_Sprite.gameObject.SetActive(true);
				
			viewport_Widget.leftAnchor.absolute = 0;
			viewport_Widget.rightAnchor.absolute = -(windowWidget.width - splitPosX);
			viewport_Widget.topAnchor.absolute = 0;
			// The bottom edge is raised by height minus split; with a height of 800 and a split at
			// 300 the top-left pane keeps the top 300 pixels.
			viewport_Widget.bottomAnchor.absolute = windowWidget.height - splitPosY;
			viewport_Widget.UpdateAnchors() ;
			mBorder_Sprite.UpdateAnchors() ;
				
			splitterResizer.minWidth = 100;
			splitterResizer.maxWidth = windowWidget.width - 100;
			splitterResizer.minHeight = splitPosY;
			splitterResizer.maxHeight = splitPosY;

			// The horizontal bar keeps a fixed width at the split and may move between 100 and
			// height minus 100.
			borderResizer.minWidth = splitPosX;
			borderResizer.maxWidth = splitPosX;
			borderResizer.minHeight = 100;
			borderResizer.maxHeight = windowWidget.height - 100;
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.LeftBottom:
			mVerticalResizeBar_UIWidget.gameObject.SetActive(true);
			mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
			mBorder_Sprite.gameObject.SetActive(true);
				
			viewport_Widget.leftAnchor.absolute = 0;
			viewport_Widget.rightAnchor.absolute = -(windowWidget.width - splitPosX);
			// The top edge drops by the split, so with a split at 300 this pane starts 300 pixels
			// below the window top.
			viewport_Widget.topAnchor.absolute = -(splitPosY);
			viewport_Widget.bottomAnchor.absolute = 0;
			viewport_Widget.UpdateAnchors() ;
			mBorder_Sprite.UpdateAnchors() ;
				
			splitterResizer.minWidth = 100;
			splitterResizer.maxWidth = windowWidget.width - 100;
			splitterResizer.minHeight = windowWidget.height - splitPosY;
			splitterResizer.maxHeight = windowWidget.height - splitPosY;
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.Right:
			mVerticalResizeBar_UIWidget.gameObject.SetActive(false);
			mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
			mBorder_Sprite.gameObject.SetActive(true);
				
			// The left edge starts at the split, so this pane covers everything right of it.
			viewport_Widget.leftAnchor.absolute = (int)splitPosX;
			viewport_Widget.rightAnchor.absolute = 0;
			viewport_Widget.topAnchor.absolute = 0;
			viewport_Widget.bottomAnchor.absolute = 0;
			mBorder_Sprite.UpdateAnchors() ;
			viewport_Widget.UpdateAnchors() ;
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
			mVerticalResizeBar_UIWidget.gameObject.SetActive(false);
			mHorizontalResizeBar_UIWidget.gameObject.SetActive(true);
			mBorder_Sprite.gameObject.SetActive(true);
				
			viewport_Widget.leftAnchor.absolute = (int)splitPosX;
			viewport_Widget.rightAnchor.absolute = 0;
			viewport_Widget.topAnchor.absolute = 0;
			viewport_Widget.bottomAnchor.absolute = (int)(windowWidget.height - splitPosY);
			viewport_Widget.UpdateAnchors() ;
			mBorder_Sprite.UpdateAnchors() ;
				
				
			// Sets the resizer's pivot to bottom-right for this right-side pane; the left-side
			// cases leave the pivot as it was.
			borderResizer.pivot = UIWidget.Pivot.BottomRight;
			borderResizer.minWidth = windowWidget.width - (int)splitPosX;
			borderResizer.maxWidth = windowWidget.width - (int)splitPosX;
			borderResizer.minHeight = 100;
			borderResizer.maxHeight = windowWidget.height - 100;
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.RightBottom:
			mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
			mVerticalResizeBar_UIWidget.gameObject.SetActive(true);
			mBorder_Sprite.gameObject.SetActive(true);
				
			viewport_Widget.leftAnchor.absolute = (int)splitPosX;
			viewport_Widget.rightAnchor.absolute = 0;
			viewport_Widget.topAnchor.absolute = -(int)splitPosY;
			viewport_Widget.bottomAnchor.absolute = 0;
			mBorder_Sprite.UpdateAnchors() ;
			viewport_Widget.UpdateAnchors() ;
			break;
		}			

		// Refreshes every child widget so the border, bars and buttons follow the new anchors.
		UIWidget [] arr = base.GetComponentsInChildren<UIWidget>() ;
		foreach (UIWidget widget in arr)
		{
			widget.UpdateAnchors() ;
		}
	}
	/// <summary>
	/// Derives the split from current pixel sizes and stores it in the preferences. Here
	/// windowWidget is this pane's own widget and viewportWidget is the parent's, the reverse of
	/// the names in reConfigure. For example, in LeftBottom with a parent height of 800 and a pane
	/// height of 500, splitPosY becomes 300.
	/// </summary>
	private void UpdateAnchors()
	{
		ViewportsLayoutInfo viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo ;
		UIWidget windowWidget = GetComponent<UIWidget>() ;
		UIWidget viewportWidget = transform.parent.GetComponent<UIWidget>() ;
		switch(Position)
		{
		case ViewportsLayoutInfo.ViewportLayoutT.Left:
			splitPosX = windowWidget.width ;
			splitPosY = viewportsLayoutInfo.SplitPosY ;
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.LeftTop:
			splitPosX = windowWidget.width ;
			splitPosY = windowWidget.height ;
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.LeftBottom:
			splitPosX = windowWidget.width ;
			splitPosY = viewportWidget.height - windowWidget.height ;
			break;
		case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
			splitPosX = viewportWidget.width - windowWidget.width;
			splitPosY = windowWidget.height ;
			break;
		}
		// Only these four positions border the split, so only they write it back; Single, Right
		// and RightBottom leave the preferences untouched.
		if (
			Position == ViewportsLayoutInfo.ViewportLayoutT.Left
				|| Position == ViewportsLayoutInfo.ViewportLayoutT.LeftTop
				|| Position == ViewportsLayoutInfo.ViewportLayoutT.LeftBottom
				|| Position == ViewportsLayoutInfo.ViewportLayoutT.RightTop
			)
		{
			viewportsLayoutInfo.SplitPosX = splitPosX ;
			viewportsLayoutInfo.SplitPosY = splitPosY ;
			viewportsLayoutInfo.applyChanges();
		}
	}
	/// <summary>
	/// Sets the toggle state with notification, shows the camera dropdown and lock button only on
	/// the selected pane, and colors the border. The current viewport is reassigned only when it is
	/// a different pane.
	/// </summary>
	public void setSelected(bool isSelected)
	{
		GetComponent<UIToggle>().Set(isSelected, true);
		if (mBorder_Sprite == null)
		{
			getChildComponents();
		}

		if (isSelected)
		{
			dropdownListForCamera.gameObject.SetActive(true);
			m_Button_Lock.gameObject.SetActive(true);
			
			mBorder_Sprite.color = selectingColor;
			if (ViewportsManager.Instance.CurrentViewport != this)
			{
				ViewportsManager.Instance.CurrentViewport = this;
			}
		}
		else
		{
			dropdownListForCamera.gameObject.SetActive(false);
			m_Button_Lock.gameObject.SetActive(false);
			mBorder_Sprite.color = defaultcolor ;
		}
	}
	
	/// <summary>
	/// Registered on the UIToggle in Start; recolors the border and makes this pane current when it
	/// turns on.
	/// </summary>
	private void OnToggleChange()
	{
		if (mBorder_Sprite == null)
		{
			getChildComponents();
		}
		
		bool isOn = GetComponent<UIToggle>().value;
		if (isOn)
		{
			mBorder_Sprite.color = selectingColor;
			ViewportsManager.Instance.CurrentViewport = this;
		}
		else
		{
			mBorder_Sprite.color = defaultcolor;
		}
	}
	/// <summary>
	/// removeViewport is called while localIndex still holds this pane's index; only afterwards is
	/// the index set to -1 and the object destroyed.
	/// </summary>
	private void OnClickCloseButton(GameObject obj)
	{
		ViewportsManager.Instance.removeViewport(localIndex);
		if (ViewportsManager.Instance.CurrentViewport == this)
		{
			ViewportsManager.Instance.CurrentViewport = null ;
		}
		localIndex = -1 ;
		GameObject.Destroy(this.gameObject) ;
	}
	/// <summary>
	/// Positions the orbit camera for the orientation, saves the orientation to the preferences if
	/// it changed, picks the dropdown icon, and sets the projection. Only Free is perspective; the
	/// six axis views and Orthogonal are all orthographic. Free and Orthogonal also record which of
	/// them is the default for later rotation.
	/// </summary>
	public void SetCameraOrientation(CameraOrientationT orientationT)
	{
		orbitControl.setFromPosByCameraOrientation(orientationT);
		
		ViewportsLayoutInfo viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo;
		if (viewportsLayoutInfo.CameraOrientations[localIndex] != orientationT)
		{
			viewportsLayoutInfo.CameraOrientations[localIndex] = orientationT; 
			// Assigns the layout object back through the Preferences property so its setter runs
			// with the changed orientation.
			Preferences.Instance.ViewportsLayoutInfo = viewportsLayoutInfo;
		}
		
		string spriteName = null;
		switch (orientationT)
		{
		case CameraOrientationT.Front:
			spriteName = "front view";
			break;
		case CameraOrientationT.Back:
			spriteName = "back view";
			break;
		case CameraOrientationT.Left:
			spriteName = "left view";
			break;
		case CameraOrientationT.Right:
			spriteName = "right view";
			break;
		case CameraOrientationT.Top:
			spriteName = "top view";
			break;
		case CameraOrientationT.Bottom:
			spriteName = "bottom view";
			break;
		case CameraOrientationT.Free:
			spriteName = "camera";
			isPerspectiveDefault = true;
			break;
		case CameraOrientationT.Orthogonal:
			spriteName = "orthogonal view";
			isPerspectiveDefault = false;
			break;
		}
		// An orientation outside the listed cases leaves spriteName null, so the dropdown icon is
		// left unchanged.
		if (spriteName != null)
		{
			dropdownListForCamera.SetSpriteByName(spriteName);
		}

		if (CameraOrientationT.Free == orientationT)
		{
			IsOrthogonalViewMode = false ;
		}
		else
		{
			IsOrthogonalViewMode = true ;
		}
	}
	
	/// <summary>
	/// Matches on the menu item's GameObject name, then closes the dropdown in every case.
	/// </summary>
	private void OnCameraOrientationSelected(SBMenuItem item)
	{
		switch(item.name)
		{
		case "Free":
			SetCameraOrientation(CameraOrientationT.Free);
			break;
		case "Front":
			SetCameraOrientation(CameraOrientationT.Front);
			break;
		case "Back":
			SetCameraOrientation(CameraOrientationT.Back);
			break;
		case "Left":
			SetCameraOrientation(CameraOrientationT.Left);
			break;
		case "Right":
			SetCameraOrientation(CameraOrientationT.Right);
			break;
		case "Top":
			SetCameraOrientation(CameraOrientationT.Top);
			break;
		case "Bottom":
			SetCameraOrientation(CameraOrientationT.Bottom);
			break;
		case "Orthogonal":
			SetCameraOrientation(CameraOrientationT.Orthogonal);
			break;
		}
		OnPopUpMenuCanceled();
	}

	/// <summary>
	/// When the user rotates an axis view, it becomes Free or Orthogonal depending on the last
	/// choice. For example, after choosing Orthogonal and then Top, a rotation switches the pane to
	/// Orthogonal, so it stays orthographic.
	/// </summary>
	private void OnChangeCameraRotation()
	{
		if (isPerspectiveDefault)
		{
			if (Preferences.Instance.ViewportsLayoutInfo.CameraOrientations[LocalIndex] != CameraOrientationT.Orthogonal) 
			{
				SetCameraOrientation(CameraOrientationT.Free);
			}
		}
		else
		{
			if (Preferences.Instance.ViewportsLayoutInfo.CameraOrientations[LocalIndex] != CameraOrientationT.Free) 
			{
				SetCameraOrientation(CameraOrientationT.Orthogonal);
			}
		}
	}

	/// <summary>
	/// The list runs from the clicked leaf at index 0 to the top-level entry at the end; the outer
	/// switch reads the top-level entry and nested cases read the leaf. For a single-level item
	/// both are the same entry.
	/// </summary>
	private void OnPopUpMenuItemWithHistorySelected(List<SBMenuItem> menuItemList)
	{
		if (menuItemList == null || menuItemList.Count == 0)
		{
			return ;
		}
		SBMenuItem lastItem = menuItemList[0];
		
		SBMenuItem item = menuItemList[menuItemList.Count - 1];			
		switch (item.OriginalText)
		{
		case "Front":
			SetCameraOrientation(CameraOrientationT.Front);
			break;
		case "Back":
			SetCameraOrientation(CameraOrientationT.Back);
			break;
		case "Left":
			SetCameraOrientation(CameraOrientationT.Left);
			break;
		case "Right":
			SetCameraOrientation(CameraOrientationT.Right);
			break;
		case "Top":
			SetCameraOrientation(CameraOrientationT.Top);
			break;
		case "Bottom":
			SetCameraOrientation(CameraOrientationT.Bottom);
			break;
		case "Add Viewport":
			ViewportsManager.Instance.AddNewViewport(LocalIndex);
			break;
		case "Delete Viewport":
			OnClickCloseButton(this.gameObject);
			break;
		case "Copy":
			CopyNPasteManager.Instance.Copy(false);
			break;
		case "Cut":
			CopyNPasteManager.Instance.Cut();
			break;
		case "Paste":
			// Pastes at the right-clicked hit position offset by the clipboard's center; on
			// success the first selected brick starts a drag, with both start positions set to its
			// current position.
			if (CopyNPasteManager.Instance.Paste(GetComponent<Viewport_BrickControl>().HittedPosForPopUpMenu - CopyNPasteManager.Instance.CenterPos, true, true))
			{
				SelectionManager.Instance.DraggingBrick = SelectionManager.Instance.SelectingList[0];
				SelectionManager.Instance.StartHitPosInWorld = SelectionManager.Instance.DraggingBrick.Position ;
				SelectionManager.Instance.StartBrickPosInWorld = SelectionManager.Instance.DraggingBrick.Position ;
				SelectionManager.Instance.IsOnDraggingBrick = true;
				
				SelectionManager.Instance.IsOnDraggingBrickByPaste = true;
			}
			break;
		case "Delete":
			BelleMexWrapper.Instance.removeBricks(SelectionManager.Instance.SelectingList) ;
			break;
		case "Hide":
			BelleMexWrapper.Instance.hideBricks(SelectionManager.Instance.SelectingList);
			break;
		case "Set as origin":
			if (MenuHandler.Current != null)
			{
				// The hit point is mapped through the parent's combined transform matrix before
				// being used as the new origin.
				MenuHandler.Current.HandleSetAsOrigin(orbitControl, SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.HittedPosForPopUpMenu), null) ;
			}
			break;
		case "Reset origin":
			// Zoom-to-fit re-aims the orbit target at the model's center, which serves as the
			// origin reset.
			zoomToFit();
			break;
		case "Add To Palette":
			// An empty mValue means the leaf names an existing palette; otherwise the leaf is
			// checked for the new-palette entry.
			if (string.IsNullOrEmpty(lastItem.mValue))
			{
				Bucket bucket = BucketLibrary.Instance.getPalette(lastItem.OriginalText) ;
				// Submodel palettes take the selection as a submodel; a non-colored palette asks
				// for confirmation and adds without color; a colored one adds with color.
				if (bucket.IsASubmodelPalette)
				{
					MenuHandler.HandleAddSelectedBricksToSubmodelFolder(bucket);
				}
				else if (!bucket.IsHavingColoredBricks)									
				{
				    YesNoWindow win = YesNoWindow.Instantiate("You are trying to add colored bricks into a non-colored palette. Color information will be lost. \nDo you really sure to add it?",
					                             "Warnning",
					                             "Okay",
					                             "Cancel",
					                             true,
					                             0,
					                             0);
				    win.onSubmit += delegate(bool isYes)
				    {
				        if (isYes)
				        {
				            MenuHandler.HandleAddSelectedBricksToFolder(bucket, false);
				        }
				    };
				    
			    }
		        else
			    {
				    MenuHandler.HandleAddSelectedBricksToFolder(bucket, true) ;
			    }
			}
			else if (lastItem.OriginalText.Equals("New Palette..."))
			{
                // Picks the first unused name: Custom Palette 1, then 2, 3 and so on until
                // isNewPaletteName accepts it.
                string initText = "Custom Palette 1";
                int i = 2;
                while (!BucketLibrary.Instance.isNewPaletteName(initText))
                {
                    initText = "Custom Palette " + (i++);
                }
                CreateNewPaletteWindow win = CreateNewPaletteWindow.Instantiate("Name", "Create New Palette", initText);
				// The window checks typed names with the same test, so duplicates are refused
				// there too.
				win.textChecker = BucketLibrary.Instance.isNewPaletteName;
				win.onSubmit += delegate(string newName, CreateNewPaletteWindow.PaletteTypeT type) 
				{
					Bucket newBucket = BucketLibrary.Instance.createNewPalette(newName) ;
					if (type == CreateNewPaletteWindow.PaletteTypeT.Submodel)
					{
						// The flags are changed after creation, so listeners are notified
						// explicitly before the bricks are added.
						newBucket.IsASubmodelPalette = true ;
						newBucket.IsHavingColoredBricks = false ;
						BucketLibrary.Instance.notifyBucketLibraryChanged() ;
						
						MenuHandler.HandleAddSelectedBricksToSubmodelFolder(newBucket);
					}
					else
					{
						MenuHandler.HandleAddSelectedBricksToFolder(newBucket, true) ;
					}

				};
			}
			break;
		// Submodel commands are forwarded to MenuHandler as command strings.
		case "Submodel":
			switch (lastItem.OriginalText)
			{
			case "View":
				MenuHandler.Current.handleMenuSelection("View Submodel", null, true);
				break;
			case "Create":
				MenuHandler.Current.handleMenuSelection("Create into Submodel", null, true);
				break;
			case "Edit":
				MenuHandler.Current.handleMenuSelection("Edit Submodel", null, true);
				break;
			case "Release":
				MenuHandler.Current.handleMenuSelection("Release Submodel", null, true);
				break;
			case "Unlink":
				MenuHandler.Current.handleMenuSelection("Unlink Submodel", null, true);
				break;
			}
			break;
		// Front and Back map to the near and far alignments.
		case "Align":
			switch (lastItem.OriginalText)
			{
			case "Left":
				KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Left);
				break;
			case "Right":
				KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Right);
				break;
			case "Front":
				KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Near);
				break;
			case "Back":
				KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Far);
				break;
			case "Top":
				KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Top);
				break;
			case "Bottom":
				KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Bottom);
				break;
			}
			break;
		// Rotations reuse the arrow-key axes: CW uses LeftArrow, CCW RightArrow, and the flips Up
		// and Down.
		case "Orientation":
			switch (lastItem.OriginalText)
			{
			case "Rotate CW":
				BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.LeftArrow), true) ;
				break;
			case "Rotate CCW":
				BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.RightArrow), true) ;
				break;
			case "Flip 90'":
				BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.UpArrow), true) ;
				break;
			case "Flip -90'":
				BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.DownArrow), true) ;
				break;
			}
			break;
		}
	}

	/// <summary>
	/// Hides the dropdown popup before adding a pane next to this one.
	/// </summary>
	private void OnClickAddViewport()
	{
		this.dropdownListForCamera.GetComponent<SBPopupListRoot>().Hide();
		ViewportsManager.Instance.AddNewViewport(LocalIndex);
	}
	private void OnClickRemoveViewport()
	{
		this.dropdownListForCamera.GetComponent<SBPopupListRoot>().Hide();
		OnClickCloseButton(gameObject);
	}
	/// <summary>
	/// Closes the dropdown by turning its toggle off; the null check covers calls made before Start
	/// has found it.
	/// </summary>
	private void OnPopUpMenuCanceled()
	{
		if (dropdownListForCamera != null)
		{
			dropdownListForCamera.GetComponent<UIToggle>().value = false;
		}
	}

	/// <summary>
	/// Before a file opens or the active model changes, the orbit state of the current model is
	/// copied into its dictionary entry along with the projection mode, creating an entry when the
	/// lookup finds none.
	/// </summary>
	private void OnHandlePrepareOpenLDrawFile()
	{
		if (BelleMex.Instance.LoadedFile != null && BelleMex.Instance.LoadedFile.ActiveModel != null)
		{
			CameraControlInfo info;
			if (! modelToCameraControlInfoDic.TryGetValue(BelleMex.Instance.LoadedFile.ActiveModel, out info))
			{
				info = new CameraControlInfo();
				modelToCameraControlInfoDic.Add(BelleMex.Instance.LoadedFile.ActiveModel, info);
			}
			else if (info == null)
			{
				info = new CameraControlInfo();
				modelToCameraControlInfoDic.Add(BelleMex.Instance.LoadedFile.ActiveModel, info);
			}
		
			orbitControl.exportTo(info);
			info.isOrthographicMode = isOrthogonalViewMode;
		}
	}

	/// <summary>
	/// After a file opens or the active model changes, the camera is restored in one of three ways.
	/// With no saved entry and the first submodel active, this pane's camera is taken from the
	/// recent-files list by file path and LocalIndex when present. With a saved entry, that entry
	/// is applied. In every other case the orbit is reset and a zoom-to-fit is requested.
	/// </summary>
	private void OnHandleCompleteOpenModel()
	{
		if (BelleMex.Instance.LoadedFile == null)
		{
			return;
		}
		
		CameraControlInfo info;
		if (! modelToCameraControlInfoDic.TryGetValue(BelleMex.Instance.LoadedFile.ActiveModel, out info)
			&& BelleMex.Instance.LoadedFile.ActiveModel == BelleMex.Instance.LoadedFile.SubModels[0])
		{
			RecentlyOpenedModels recentlyOpenedModelList = Preferences.Instance.RecentlyOpenedModels;
			int index = recentlyOpenedModelList.RecentlyOpenedModelPathList.IndexOf(BelleMex.Instance.LoadedFile.FilePath);
			
			bool boo = false;
			if (index >= 0)
			{
				// Each recent file keeps one saved camera per pane, indexed by LocalIndex.
				if (recentlyOpenedModelList.RecentlyOpenedModelCameraControlList[index].Count > LocalIndex)
				{
					if (recentlyOpenedModelList.RecentlyOpenedModelCameraControlList[index].Count > LocalIndex)
					{
						orbitControl.apply(recentlyOpenedModelList.RecentlyOpenedModelCameraControlList[index][LocalIndex], false, false);
						IsOrthogonalViewMode = recentlyOpenedModelList.RecentlyOpenedModelCameraControlList[index][LocalIndex].isOrthographicMode ;
						boo = true ;
					}
				}
				if (!boo)
				{
					// The file is known but holds no camera for this pane, so the view is reset
					// and refitted.
					isNeedZoomToFit = true;
					orbitControl.reset(false);
				}
			}
			else
			{
				isNeedZoomToFit = true;
				orbitControl.reset(false);
			}
		}
		else if (info != null)
		{
			orbitControl.apply(info, false, false);
			IsOrthogonalViewMode = info.isOrthographicMode ;
		}
		else
		{
			isNeedZoomToFit = true;
			orbitControl.reset(false);
		}
		
		UpdateLockButton() ;
	}

	private void OnHandleCloseAll()
	{
		orbitControl.reset(false);
	}

	private void OnHandleOpenFile()
	{
		orbitControl.reset(false);
	}
	
	/// <summary>
	/// An unlocked camera shows the unlocked icon at 40% opacity and a locked one is fully opaque;
	/// the button's RGB is kept and only alpha changes.
	/// </summary>
	private void UpdateLockButton()
	{
		if (this.orbitControl == null)
		{
			return ;
		}
		
		 if (orbitControl.isAllowRotation)
		{
			m_Sprite_Lock.spriteName = "viewport-unlocked" ;
			m_Button_Lock.defaultColor = new Color(m_Button_Lock.defaultColor.r, m_Button_Lock.defaultColor.g, m_Button_Lock.defaultColor.b, 0.4f) ;
		}
		else
		{
			m_Sprite_Lock.spriteName = "viewport-locked" ;
			m_Button_Lock.defaultColor = new Color(m_Button_Lock.defaultColor.r, m_Button_Lock.defaultColor.g, m_Button_Lock.defaultColor.b, 1f) ;
		}
	}
	
	/// <summary>
	/// Flips whether the orbit camera may rotate and refreshes the button to match.
	/// </summary>
	private void OnClickLock()
	{
		orbitControl.isAllowRotation = ! orbitControl.isAllowRotation ;
		UpdateLockButton() ;
	}

	/// <summary>
	/// Finds every child by fixed name and caches it; Start calls this first, and several members
	/// call it again when their fields are still null. The action-palette camera is given the UI
	/// main camera as its source, and the lock button is refreshed last because that needs
	/// orbitControl and the lock fields set above.
	/// </summary>
	private void getChildComponents()
	{
		
		viewportCamera_go = transform.Find("ViewportCamera").gameObject;
		viewportCameraForActionPalette_go = transform.Find("ViewportCameraForActionPalette").gameObject;
		orbitControl = viewportCamera_go.GetComponent<OrbitControl>() ;
		
		dropdownListForCamera = transform.Find("DropDownMenuForCamera").GetComponent<DropDownList>();
		viewportCameraForActionPalette_go.GetComponent<UIViewport>().sourceCamera = UICamera.mainCamera;
		
		mHorizontalResizeBar_UIWidget = transform.Find("ResizeBar_Horizontal").GetComponent<UIWidget>();
		mVerticalResizeBar_UIWidget = transform.Find("ResizeBar_Vertical").GetComponent<UIWidget>();
		
		mBorder_Sprite = transform.Find("Border").GetComponent<UISprite>();
		
		viewport_Widget = GetComponent<UIWidget>() ;
		
		m_Button_Lock = transform.Find("CameraLockButton").GetComponent<SBButton>();
		m_Sprite_Lock = m_Button_Lock.transform.Find("icon").GetComponent<UISprite>();
		
		UpdateLockButton();
	}
	
	
	
	/// <summary>
	/// getChildComponents must run first because every subscription below uses the fields it fills;
	/// reConfigure runs only after the parent-anchor handler is attached.
	/// </summary>
	private void Start()
	{
		getChildComponents();
		
		transform.parent.GetComponent<UIWidget>().onUpdateParentAnchors += reConfigure;
		EventDelegate.Add(GetComponent<UIToggle>().onChange, OnToggleChange);
		
		dropdownListForCamera.onItemSelect = OnCameraOrientationSelected;
		orbitControl.onChangeRotation += OnChangeCameraRotation ;
		// A zoom change refreshes the cameras so the orthographic size follows the distance.
		orbitControl.onChangeZoom += delegate {updateViewportCamera (); };

		GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory += OnPopUpMenuItemWithHistorySelected;
		dropdownListForCamera.onCancel += OnPopUpMenuCanceled;

		ViewportControl addOrRemoveViewportControl = dropdownListForCamera.transform.Find("ViewportControl").GetComponent<ViewportControl>();
		addOrRemoveViewportControl.onClickAdd += OnClickAddViewport;
		addOrRemoveViewportControl.onClickDelete += OnClickRemoveViewport;
		
		
		EventDelegate.Add(m_Button_Lock.onClick, OnClickLock);
		
		BelleMex.Instance.onPrepareOpenLDrawFile += OnHandlePrepareOpenLDrawFile;
		BelleMex.Instance.onOpenLDrawFile += OnHandleOpenFile;
		BelleMex.Instance.onCompleteOpenModel += OnHandleCompleteOpenModel;
		BelleMex.Instance.onPrepareActiveModelChanged += OnHandlePrepareOpenLDrawFile;
		BelleMex.Instance.onActiveModelChanged += OnHandleCompleteOpenModel;
		BelleMex.Instance.onCloseAll += OnHandleCloseAll;

		// While a model loads, each bounds update nudges the target and zoom through
		// ZoomToFitWithBounds.
		BelleMex.Instance.onLoadingModelBoundsUpdated += ZoomToFitWithBounds;

		reConfigure();
		
		// The last remaining pane cannot be deleted.
		if (Preferences.Instance.ViewportsLayoutInfo.NumOfViewport == 1)
		{
			addOrRemoveViewportControl.IsEnableDelete = false;
		}
		// A pane in a corner position belongs to the four-pane layout, so adding is disabled
		// there.
		if (position == ViewportsLayoutInfo.ViewportLayoutT.LeftBottom
			|| position == ViewportsLayoutInfo.ViewportLayoutT.LeftTop
			|| position == ViewportsLayoutInfo.ViewportLayoutT.RightTop
			|| position == ViewportsLayoutInfo.ViewportLayoutT.RightBottom)
		{
			addOrRemoveViewportControl.IsEnableAdd = false;
		}
	}
	/// <summary>
	/// Starts at most one zoom-to-fit run at a time, and only once the active model reports it is
	/// fully loaded; both flags change before the coroutine starts, so a pending request launches
	/// only once.
	/// </summary>
	private void Update()
	{
		if (BelleMex.Instance.LoadedFile == null)
		{
			return;
		}
		
		if (!isOnZoomToFit
			&&isNeedZoomToFit
		    && BelleMex.Instance.LoadedFile.ActiveModel.IsFullyLoaded)
		{
			isNeedZoomToFit = false ;
			isOnZoomToFit = true ;
			StartCoroutine(zoomToFit_Co()) ;
		}
	}
	/// <summary>
	/// Marks the index invalid and detaches from the parent's anchor updates and from the loader
	/// events that Start subscribed to.
	/// </summary>
	private void OnDestroy()
	{
		localIndex = -1 ;
		
		transform.parent.GetComponent<UIWidget>().onUpdateParentAnchors -= reConfigure;

		BelleMex.Instance.onPrepareOpenLDrawFile -= OnHandlePrepareOpenLDrawFile;
		BelleMex.Instance.onOpenLDrawFile -= OnHandleOpenFile;
		BelleMex.Instance.onCompleteOpenModel -= OnHandleCompleteOpenModel;
		BelleMex.Instance.onCloseAll -= OnHandleCloseAll;
		BelleMex.Instance.onLoadingModelBoundsUpdated -= ZoomToFitWithBounds;
		BelleMex.Instance.onPrepareActiveModelChanged -= OnHandlePrepareOpenLDrawFile ;
		BelleMex.Instance.onActiveModelChanged -= OnHandleCompleteOpenModel ;
	}
}
