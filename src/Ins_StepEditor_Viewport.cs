/*
 * Runs the step editor's 3D viewport camera: it switches between preset orientations and
 * perspective or orthographic projection, zooms and fits the view to the model, and handles the
 * viewport's context menu. Start finds the child camera and its OrbitControl, then subscribes to
 * orbit, dropdown, button, popup and loader events, and OnDestroy removes most of those
 * subscriptions. When the prepare-open event fires, the orbit state of the active model is saved
 * in a per-model dictionary. When the active model changes, that state is restored, or the orbit
 * is reset and a fit is deferred to Update until the model is fully loaded. Fitting projects the
 * model's bounds through the viewport camera and scales the orbit's zoom distance until they fill
 * the viewport's screen rectangle.
 */
using UnityEngine;

public class Ins_StepEditor_Viewport : MonoBehaviour
{
    /// <summary>
    /// Backing field for IsOrthogonalViewMode; assign it through the property so the camera
    /// projection is updated at the same time.
    /// </summary>
    bool isOrthogonalViewMode = false;
	/// <summary>
	/// The child object named "ViewportCamera", which holds the Camera, UIViewport and OrbitControl
	/// used below; it stays null until getChildComponents runs.
	/// </summary>
	GameObject viewportCamera_go = null;
	UIWidget viewport_Widget = null;
	OrbitControl orbitControl = null;

	public DropDownList m_dropdownListForCamera = null;
	public SBButton m_Button_ReturnToMainModel = null;
	public SBButton m_HighlightNewBricks = null;

    /// <summary>
    /// Set when the newly active model has no saved camera state; Update clears it and runs
    /// zoomToFit once the model reports IsFullyLoaded.
    /// </summary>
    bool isNeedZoomToFit = false;

    /// <summary>
    /// Cached on the first access that finds the component; while it is missing, every get repeats
    /// the GetComponent lookup.
    /// </summary>
    Ins_StepEditor_Viewport_BrickControl m_viewportBrickControl = null;
	public Ins_StepEditor_Viewport_BrickControl ViewportBrickControl
	{
		get
		{
			if (m_viewportBrickControl == null)
			{
				m_viewportBrickControl = GetComponent<Ins_StepEditor_Viewport_BrickControl>();
			}

			return m_viewportBrickControl;
		}
	}

    public OrbitControl OrbitControl
    {
        get
        {
            return orbitControl;
        }
    }

    public static Ins_StepEditor_Viewport Current = null;

    /// <summary>
    /// The setter calls updateViewportCamera, so the projection and orthographic size change as
    /// soon as the flag is assigned.
    /// </summary>
    public bool IsOrthogonalViewMode
    {
        set
        {
            isOrthogonalViewMode = value;

            updateViewportCamera();
        }
        get
        {
            return isOrthogonalViewMode;
        }
    }

    /// <summary>
    /// Saved orbit state keyed by model reference; a record is created on a model's first save and
    /// then reused for later saves of the same model.
    /// </summary>
    System.Collections.Generic.Dictionary<LDrawModel, CameraControlInfo> modelToCameraControlInfoDic = new System.Collections.Generic.Dictionary<LDrawModel, CameraControlInfo>();

	public GameObject ViewportCamera_go
	{
		get { return viewportCamera_go; }
	}

    /// <summary>
    /// Applies the orbit pose first, then the dropdown icon, then the projection, so every
    /// orientation except Free ends in orthographic mode. Free and Orthogonal also record
    /// isPerspectiveDefault, which OnChangeCameraRotation later uses to pick a mode when the user
    /// rotates away from a preset.
    /// </summary>
    public void SetCameraOrientation(CameraOrientationT orientationT)
    {
			orbitControl.setFromPosByCameraOrientation (orientationT);

            string spriteNameForOrientation = null;
            
            switch (orientationT)
            {
                case CameraOrientationT.Front:
                {
                    spriteNameForOrientation = "viewport-front";
                }
                    break;
                case CameraOrientationT.Back:
                {
                    spriteNameForOrientation = "viewport-back";
                }
                    break;
                case CameraOrientationT.Left:
                {
                    spriteNameForOrientation = "viewport-left";
                }
                    break;
                case CameraOrientationT.Right:
                {
                    spriteNameForOrientation = "viewport-right";
                }
                    break;
                case CameraOrientationT.Top:
                {
                    spriteNameForOrientation = "viewport-bottom";
                }
                    break;
                case CameraOrientationT.Bottom:
                {
                    spriteNameForOrientation = "viewport-top";
                }
                    break;
                case CameraOrientationT.Free:
                {
                    spriteNameForOrientation = "viewport-camera";
                    isPerspectiveDefault = true;
                }
                    break;
                case CameraOrientationT.Orthogonal:
                {
                    spriteNameForOrientation = "viewport-orthogonal";
                    isPerspectiveDefault = false;
                }
                    break;
            }

            // An enum value with no case leaves the icon unchanged, but the projection below is
            // still switched.
            if (spriteNameForOrientation != null)
            {
				m_dropdownListForCamera.SetSpriteByName (spriteNameForOrientation);
            }

            if (orientationT == CameraOrientationT.Free)
            {
                IsOrthogonalViewMode = false;
            }
            else
            {
                IsOrthogonalViewMode = true;
            }
    }

    /// <summary>
    /// Matches the selected menu object's GameObject name; an unknown name changes nothing except
    /// closing the popup below.
    /// </summary>
    void OnCameraOrientationSelected(SBMenuItem item)
    {
        SBMenuItem menuItem = item;
        string objectName = menuItem.name;

        switch (objectName)
        {
            case "Free":
            {
                  SetCameraOrientation(CameraOrientationT.Free);
                  // Free resets the orbit after switching to perspective; the fixed views only
                  // reposition it.
                  orbitControl.reset(true);
            }
                break;
            case "Front":
            {
                SetCameraOrientation(CameraOrientationT.Front);
            }
                break;
            case "Back":
            {
                SetCameraOrientation(CameraOrientationT.Back);
            }
                break;
            case "Left":
            {
                SetCameraOrientation(CameraOrientationT.Left);
            }
                break;
            case "Right":
            {
                SetCameraOrientation(CameraOrientationT.Right);
            }
                break;
            case "Top":
            {
                SetCameraOrientation(CameraOrientationT.Top);
            }
                break;
            case "Bottom":
            {
                SetCameraOrientation(CameraOrientationT.Bottom);
            }
                break;

            case "Orthogonal":
            {
                SetCameraOrientation(CameraOrientationT.Orthogonal);
            }
                break;
        }

        // Runs for every selection, so the dropdown closes even when no orientation matched.
        OnPopUpMenuCanceled();
    }

    /// <summary>
    /// Remembers whether the last explicitly chosen free mode was perspective (Free) or
    /// orthographic (Orthogonal).
    /// </summary>
    bool isPerspectiveDefault = true;
    /// <summary>
    /// Called by the orbit control's onChangeRotation. Choosing Orthogonal and then Front and
    /// rotating lands in Orthogonal and stays orthographic; choosing Free and then Front and
    /// rotating returns to perspective Free, because Front does not touch isPerspectiveDefault.
    /// </summary>
    void OnChangeCameraRotation()
    {
        if (isPerspectiveDefault)
        {
            SetCameraOrientation(CameraOrientationT.Free);
        }
        else
        {
            SetCameraOrientation(CameraOrientationT.Orthogonal);
        }
   }

    void OnPopUpMenuCanceled()
    {
        if (m_dropdownListForCamera != null)
        {
            m_dropdownListForCamera.GetComponent<UIToggle>().value = false;
        }
    }

    /// <summary>
    /// In orthographic mode the UIViewport's fullSize follows a quarter of the zoom distance, for
    /// example a distance of 400 gives a size of 100. It runs from the IsOrthogonalViewMode setter
    /// and on every zoom change, so the orthographic size keeps tracking the zoom.
    /// </summary>
    void updateViewportCamera()
    {
        if (isOrthogonalViewMode)
        {
            // camera size
            if (viewportCamera_go == null)
            {
                getChildComponents();
            }

            Camera viewportCamera = viewportCamera_go.GetComponent<Camera>();
            viewportCamera.orthographic = true;

            UIViewport viewport = viewportCamera_go.GetComponent<UIViewport>();

            viewport.fullSize = orbitControl.ZoomDistance / 4.0f;
        }
        else // Perspective mode
        {
            Camera viewportCamera = viewportCamera_go.GetComponent<Camera>();
            viewportCamera.orthographic = false;
        }
    }
    
    /// <summary>
    /// Each zoom step is multiplicative, so zoomIn followed by zoomOut leaves 0.8 × 1.2 = 0.96 of
    /// the original distance, not the original.
    /// </summary>
    public void zoomIn()
    {
        orbitControl.ZoomDistance *= 0.8f;
    }
    
    public void zoomOut()
    {
        orbitControl.ZoomDistance *= 1.2f;
    }

	/// <summary>
	/// Runs on each onLoadingModelBoundsUpdated event while a model loads, and eases the camera
	/// instead of jumping. The target moves at most 1000 units per second toward the bounds centre,
	/// and the zoom only grows, by at most a factor of 1 + deltaTime per call, so repeated calls
	/// animate the fit.
	/// </summary>
	public void ZoomToFitWithBounds(Bounds bounds)
	{
		Camera cameraOfUICamera = UICamera.list [0].GetComponent<Camera> ();
		Camera cameraOfViewport = viewportCamera_go.GetComponent<Camera> ();

		UIViewport viewport = viewportCamera_go.GetComponent<UIViewport> ();
		
		// The viewport's corner anchors are mapped through the UI camera to screen pixels; screen
		// y grows upward, so height is top.y minus bottom.y.
		Vector3 topLeft = cameraOfUICamera.WorldToScreenPoint (viewport.topLeft.position);
		Vector3 bottomRight = cameraOfUICamera.WorldToScreenPoint (viewport.bottomRight.position);
		Vector3 viewportCenter = new Vector3 ((topLeft.x + bottomRight.x) / 2, (topLeft.y + bottomRight.y) / 2, 0);
		Vector3 viewportSize = new Vector3 (bottomRight.x - topLeft.x, topLeft.y - bottomRight.y, 0);

        Vector3 oldTargetPos = orbitControl.TargetPos;
        Vector3 newTargetPos = bounds.center;

        Vector3 delta = newTargetPos - oldTargetPos;
        // Frame-time scaling: at 0.02 s per frame the target moves up to 20 units per call and
        // snaps when it is closer than that.
        float moveStep = 1000.0f * Time.deltaTime;

        if (delta.magnitude < moveStep)
        {
            orbitControl.TargetPos = newTargetPos;
        }
        else
        {
            orbitControl.TargetPos = oldTargetPos + delta.normalized * moveStep;
        }

		Vector3 v;
		Vector3 vScreen;

		// Only min and max are stored; the triple loop below combines their x, y and z to visit
		// all eight corners of the box.
		Vector3[] verteces = new Vector3[2];
		verteces[0] = bounds.min;
		verteces[1] = bounds.max;

		// Largest horizontal and vertical pixel distance of any projected corner from the viewport
		// centre, starting at 0.
		float localMaxX = 0, localMaxY = 0;
		
		for( int i = 0 ; i <2 ; ++i )
		{
			for( int j = 0 ; j < 2 ; ++j )
			{
				for( int k = 0 ; k < 2 ; ++k )
				{
					v.x = verteces[i].x;
					v.y = verteces[j].y;
					v.z = verteces[k].z;
					
					vScreen = cameraOfViewport.WorldToScreenPoint(v);
					
					localMaxX = Mathf.Max(localMaxX, Mathf.Abs(vScreen.x - viewportCenter.x));
					localMaxX = Mathf.Max(localMaxX, Mathf.Abs(vScreen.x - viewportCenter.x));
					
					localMaxY = Mathf.Max(localMaxY, Mathf.Abs(vScreen.y - viewportCenter.y));
					localMaxY = Mathf.Max(localMaxY, Mathf.Abs(vScreen.y - viewportCenter.y));
				}
			}
		}

		// A ratio above 1 means some corner lies outside the viewport: a half-extent of 300 px
		// against a 400 px width gives 2 × 300 / 400 = 1.5.
		float xCoeff = 2.0f * localMaxX / viewportSize.x;
		float yCoeff = 2.0f * localMaxY / viewportSize.y;

		float coeff = Mathf.Max (xCoeff, yCoeff);

        // Caps growth per call: at deltaTime 0.02 a needed ratio of 1.5 becomes 1.02, so the zoom
        // distance grows by 2% this frame.
        float maxZoomOutCoeff = 1.0f * Time.deltaTime;

		// A ratio of 1 or less leaves the distance alone, so this method never zooms in.
		if (coeff > 1)
		{
            if (coeff > 1 + maxZoomOutCoeff)
            {
                coeff = 1 + maxZoomOutCoeff;
            }
			orbitControl.ZoomDistance *= coeff;
		}
	}

	/// <summary>
	/// Fits the whole active model at once. A temporary LDrawPart pointing at the active model
	/// supplies its bounds vertices, sub-brick count and centre. The target is moved to that
	/// centre, then the distance is rescaled until the model fills the viewport.
	/// </summary>
	public void zoomToFit()
	{
		Camera cameraOfUICamera = UICamera.list [0].GetComponent<Camera> ();
		Camera cameraOfViewport = viewportCamera_go.GetComponent<Camera> ();
		
		UIViewport viewport = viewportCamera_go.GetComponent<UIViewport> ();
		
		Vector3 topLeft = cameraOfUICamera.WorldToScreenPoint (viewport.topLeft.position);
		Vector3 bottomRight = cameraOfUICamera.WorldToScreenPoint (viewport.bottomRight.position);
		Vector3 viewportCenter = new Vector3 ((topLeft.x + bottomRight.x) / 2, (topLeft.y + bottomRight.y) / 2, 0);
		Vector3 viewportSize = new Vector3 (bottomRight.x - topLeft.x, topLeft.y - bottomRight.y, 0);
        
        LDrawPart dummyPart = new LDrawPart();
        dummyPart.Model = Ins_StepEditor.Current.ActiveModel;
        
		Vector3 v;
		Vector3 vScreen;

		Vector3[] verteces = dummyPart.getBoundsVertices();

        Vector3 targetPos = dummyPart.getCenter();
        // The target is set before measuring, so the projected extents below are measured around
        // the new centre.
        orbitControl.TargetPos = targetPos;
		
		// With no bounds or no sub-bricks there is nothing to measure, so a fixed distance of 400
		// is used.
		if (verteces == null || dummyPart.AllSubBricks.Count == 0)
		{
			orbitControl.ZoomDistance = 400;
		}
		else
		{
			// first 10 try
			for (int line = 0 ; line < 10 ; ++line)
			{
				float localMaxX = 0, localMaxY = 0;
				
				foreach (Vector3 tempV in verteces)
				{
					v.x = tempV.x;
					v.y = tempV.y;
					v.z = tempV.z;
					
					vScreen = cameraOfViewport.WorldToScreenPoint(v);
					
					localMaxX = Mathf.Max(localMaxX, Mathf.Abs(vScreen.x - viewportCenter.x));
					localMaxX = Mathf.Max(localMaxX, Mathf.Abs(vScreen.x - viewportCenter.x));
					
					localMaxY = Mathf.Max(localMaxY, Mathf.Abs(vScreen.y - viewportCenter.y));
					localMaxY = Mathf.Max(localMaxY, Mathf.Abs(vScreen.y - viewportCenter.y));
				}
				
				float xCoeff = 2.0f * localMaxX / viewportSize.x;
				float yCoeff = 2.0f * localMaxY / viewportSize.y;
				
				float coeff = Mathf.Max (xCoeff, yCoeff);

                // For example, a ratio of 1.3 multiplies the distance by 1.3 and measures again,
                // and a next ratio of 0.97 stops the loop.
                if (coeff > 0.95f && coeff < 1.05)
				{
                    break;
				}
				
				orbitControl.ZoomDistance *= coeff;
			}
		}

        // Unlinks the temporary part from the active model once measuring is done.
        dummyPart.Model = null;
	}

    public Color GetBackgroundColor()
    {
        return viewportCamera_go.GetComponent<Camera>().backgroundColor;
    }

    /// <summary>
    /// Resets the camera background to the colour stored in the appearance preferences; the
    /// overload below applies a given colour instead.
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
    /// Hooked to the parent widget's onUpdateParentAnchors in Start. It reapplies the preference
    /// background, re-anchors this widget to its parent so it follows parent anchor updates, and
    /// refreshes the anchors of every child widget.
    /// </summary>
    public void reConfigure()
    {
        viewportCamera_go.GetComponent<Camera>().backgroundColor = Preferences.Instance.Appearance.BackGroundColor;

        viewport_Widget.SetAnchor (transform.parent);
        viewport_Widget.updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;

        UIWidget[] widgets = GetComponentsInChildren<UIWidget> ();

        foreach (UIWidget widget in widgets)
        {
            widget.UpdateAnchors ();
        }
    }

    #region delegates

    /// <summary>
    /// Matches the item's untranslated OriginalText. "Set as origin" pivots the orbit on the brick
    /// under the pointer, falling back to the header brick, and sets IsNeedToSetTransform so the
    /// orbit control applies the new target.
    /// </summary>
    void OnPopUpMenuItemSelected(SBMenuItem menuItem)
    {
        string strValue = menuItem.OriginalText;

        switch (strValue)
        {
            case "Set as origin":
            {
                if (SelectionManager.Instance.PointingBrick != null)
                {
                    orbitControl.TargetPos = SelectionManager.Instance.PointingBrick.Position;
                }
                else
                {
                    orbitControl.TargetPos = SelectionManager.Instance.HeaderBrick.Position;
                }
                
                orbitControl.IsNeedToSetTransform = true;
            }
                break;
            case "Reset origin":
            {
                zoomToFit();
            }
                break;
        }
    }

    /// <summary>
    /// The list runs from the clicked leaf item to its top-level menu, so the last entry selects
    /// the category and the first selects the action. For example, picking "Move To", then "Step 5"
    /// gives oldest "Step 5" and lastOne "Move To".
    /// </summary>
    void OnPopUpMenuItemWithHistorySelected(System.Collections.Generic.List<SBMenuItem> menuItemList)
    {
        if (menuItemList == null || menuItemList.Count == 0)
            return;

        SBMenuItem oldestChild = menuItemList[0];
        SBMenuItem lastChild = menuItemList[menuItemList.Count - 1];

        string oldest = oldestChild.OriginalText;
        string lastOne = lastChild.OriginalText;


        switch (lastOne)
        {
            case "Set as origin":
                {
                    if (SelectionManager.Instance.PointingBrick != null)
                    {
                        orbitControl.TargetPos = SelectionManager.Instance.PointingBrick.Position;
                    }
                    else
                    {
                        orbitControl.TargetPos = SelectionManager.Instance.HeaderBrick.Position;
                    }

                    orbitControl.IsNeedToSetTransform = true;
                }
                break;
            case "Reset origin":
                {
                    zoomToFit();
                }
                break;
            case "Submodel":
                {
                    switch (oldest)
                    {
                        case "View":
                            {
                                if (Ins_StepEditor.Current != null)
                                {
                                    // Needs a non-empty selection; the active model becomes the
                                    // model of the first selected brick.
                                    Ins_StepEditor.Current.ActiveModel = SelectionManager.Instance.SelectingList[0].Model;
                                }
                            }
                            break;
                        case "Create":
                            {
                                if (Ins_StepEditor_Viewport_UI.Current != null)
                                {
                                    Ins_StepEditor_Viewport_UI.Current.HandleCreateASubModel();
                                }
                            }
                            break;
                        case "Release":
                            {
                                if (Ins_StepEditor_Viewport_UI.Current != null)
                                {
                                    Ins_StepEditor_Viewport_UI.Current.HandlePartsOutASubModel();
                                }
                            }
                            break;
                        case "Unlink":
                            {
                                // Unlike the other submodel actions, this one is not guarded by a
                                // Current check and acts on the first selected brick.
                                BelleMexWrapper.Instance.unlinkSubModel(SelectionManager.Instance.SelectingList[0], true);
                            }
                            break;
                        case "Link":
                            {
                                if (Ins_StepEditor_Viewport_UI.Current != null)
                                {
                                    Ins_StepEditor_Viewport_UI.Current.HandleLinkSubmodels();
                                }
                            }
                            break;
                    }
                }
                break;
            case "Orientation":
                {
                    switch (oldest)
                    {
                        case "Rotate CW":
                            {
                                // The menu rotations reuse the arrow-key axis mapping, so each
                                // item rotates the same way as its keyboard shortcut.
                                BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.LeftArrow), true);
                            }
                            break;
                        case "Rotate CCW":
                            {
                                BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.RightArrow), true);
                            }
                            break;
                        case "Flip 90'":
                            {
                                BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.UpArrow), true);
                            }
                            break;
                        case "Flip -90'":
                            {
                                BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.DownArrow), true);
                            }
                            break;
                    }
                }
                break;
            case "Move To":
                {
                    switch (oldest)
                    {
                        case "New Step Before":
                        {
                            Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(true);
                        }
                            break;
                        case "New Step After":
                        {
                            Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(true);
                        }
                            break;
                        case "Step Before":
                        {
                            Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(false);
                        }
                            break;
                        case "Step After":
                        {
                            Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(false);
                        }
                            break;
                        case "First Step":
                        {
                            if (Ins_StepEditor.Current != null)
                            {
                                Ins_StepEditor_Viewport_UI.MoveSelectedBricksToStep(Ins_StepEditor.Current.ActiveModel.Steps[0]);
                            }
                        }
                            break;
                        case "Last Step":
                        {
                            if (Ins_StepEditor.Current != null)
                            {
                                Ins_StepEditor_Viewport_UI.MoveSelectedBricksToStep(Ins_StepEditor.Current.ActiveModel.Steps[Ins_StepEditor.Current.ActiveModel.Steps.Count - 1]);
                            }
                        }
                            break;
                        default:
                        {
                            // Step items are expected as a word followed by a one-based number.
                            // "Step 5" splits to "5" and selects Steps[4] of the loaded file's
                            // active model. int.Parse throws if the second word is not a number,
                            // and a one-item list is skipped.
                            if (menuItemList.Count <= 1)
                                break;
                                
                            string stepNumberStr = oldest.Split(' ')[1];
                            int stepNumber = int.Parse(stepNumberStr);
                            LDrawStep moveToStep = BelleMex.Instance.LoadedFile.ActiveModel.Steps[stepNumber - 1];

                            if (Ins_StepEditor.Current != null)
                            {
                                Ins_StepEditor_Viewport_UI.MoveSelectedBricksToStep(moveToStep);
                            }
                        }
                            break;
                    }
                }
                break;

	            
	        }
    }

    /// <summary>
    /// When the prepare-open event fires, the current orbit state of the active model is written
    /// into its record, and a record is created the first time a model is saved.
    /// </summary>
    void OnHandlePrepareOpenLDrawFile()
    {
        LDrawModel model = null;
        if (Ins_StepEditor.Current != null)
        {
            model = Ins_StepEditor.Current.ActiveModel;
        }
        if (model != null)
        {
            CameraControlInfo cameraControlInfo;

            if (!modelToCameraControlInfoDic.TryGetValue(model, out cameraControlInfo))
            {
                cameraControlInfo = new CameraControlInfo();
                modelToCameraControlInfoDic.Add(model, cameraControlInfo);
            }            

            orbitControl.exportTo(cameraControlInfo);
        }
    }

    /// <summary>
    /// Hooked to onActiveModelChanged. A model with saved state gets its orbit restored, and one
    /// without gets a reset plus a deferred fit, since its bounds may not be loaded yet. The
    /// return-to-main button shows only when the active model is not the first entry of SubModels.
    /// </summary>
    void OnHandleCompleteOpenModel()
	{
        LDrawModel model = Ins_StepEditor.Current.ActiveModel;

        CameraControlInfo cameraControlInfo;

        if (!modelToCameraControlInfoDic.TryGetValue(model, out cameraControlInfo))
        {
            isNeedZoomToFit = true;
            orbitControl.reset (false);
        }
        else
        {
            orbitControl.apply (cameraControlInfo, false, false);
        }

		m_Button_ReturnToMainModel.gameObject.SetActive (model != BelleMex.Instance.LoadedFile.SubModels [0]);
	}

	/// <summary>
	/// Closing everything and opening a file both return the orbit to its default pose; the saved
	/// per-model states are kept.
	/// </summary>
	void OnHandleCloseAll()
	{
		orbitControl.reset (false);
	}

	void OnHandleOpenFile()
	{
		orbitControl.reset (false);
	}

	#endregion

	/// <summary>
	/// If the "ViewportCamera" child is missing, Find returns null and .gameObject throws, so this
	/// component needs that child to work.
	/// </summary>
	void getChildComponents()
	{
		viewportCamera_go = transform.Find ("ViewportCamera").gameObject;
		orbitControl = viewportCamera_go.GetComponent<OrbitControl> ();
		viewport_Widget = GetComponent<UIWidget> ();
	}

	/// <summary>
	/// Child references are loaded first because every handler wired below uses orbitControl or the
	/// camera; Current is published only after setup is complete.
	/// </summary>
	void Start()
	{
		getChildComponents ();

        transform.parent.GetComponent<UIWidget>().onUpdateParentAnchors += reConfigure;

		GetComponent<SBPopupListRoot> ().onSelectMenuItemWithHistory += OnPopUpMenuItemWithHistorySelected;

		orbitControl.onChangeRotation += OnChangeCameraRotation;
		// Any zoom change re-runs updateViewportCamera, so the orthographic size keeps following
		// the distance.
		orbitControl.onChangeZoom += ()=>{ updateViewportCamera(); };

		// Assigned, not added, so this replaces any earlier onItemSelect handler on the dropdown.
		m_dropdownListForCamera.onItemSelect = OnCameraOrientationSelected;

		EventDelegate.Add(m_Button_ReturnToMainModel.onClick, () =>
		{
			if(Ins_StepEditor_SubModelSelectionDropDown.Current != null)
			{
			Ins_StepEditor_SubModelSelectionDropDown.Current.ReturnToParent();
			}
		});

		EventDelegate.Add(m_HighlightNewBricks.onClick, HandleHighlightNewBricks);
		// The pressed state means highlighting is on, which is the case when ghost mode is off;
		// the button starts in step with that setting.
		if (InstructionModeUIManager.Current != null && !InstructionModeUIManager.Current.UseGhostModeInBuildingSteps)
		{
			m_HighlightNewBricks.IsChecked = true;
			m_HighlightNewBricks.SetState(SBButtonColor.State.Pressed, false);
		}

		BelleMex.Instance.onPrepareOpenLDrawFile += OnHandlePrepareOpenLDrawFile;
		BelleMex.Instance.onOpenLDrawFile += OnHandleOpenFile;
		BelleMex.Instance.onCloseAll += OnHandleCloseAll;

		BelleMex.Instance.onLoadingModelBoundsUpdated += ZoomToFitWithBounds;
		EventDelegate.Add(Ins_StepEditor.onActiveModelChanged, OnHandleCompleteOpenModel);

		reConfigure ();

        Current = this;
    }

	/// <summary>
	/// Flips ghost mode and notifies a step change so the current step is shown again in the new
	/// mode, then syncs the button: pressed when ghost mode is off, normal when it is on.
	/// </summary>
	void HandleHighlightNewBricks()
	{
		InstructionModeUIManager.Current.UseGhostModeInBuildingSteps = !InstructionModeUIManager.Current.UseGhostModeInBuildingSteps;
		Ins_StepEditor.Current.NotifyCurrentStepChanged();

		if (!InstructionModeUIManager.Current.UseGhostModeInBuildingSteps)
		{
			m_HighlightNewBricks.IsChecked = true;
			m_HighlightNewBricks.SetState(SBButtonColor.State.Pressed, false);
		}
		else
		{
			m_HighlightNewBricks.IsChecked = false;
			m_HighlightNewBricks.SetState(SBButtonColor.State.Normal, false);
		}
	}

    /// <summary>
    /// Does nothing until a file is loaded. The deferred fit waits for the active model to finish
    /// loading, and the flag is cleared first so the fit runs only once per model change.
    /// </summary>
    void Update()
    {
        if (BelleMex.Instance.LoadedFile == null)
        {
            // no file loaded
            return;
        }

        if (isNeedZoomToFit)
        {
            if (Ins_StepEditor.Current != null && Ins_StepEditor.Current.ActiveModel.IsFullyLoaded)
            {
                isNeedZoomToFit = false;
                zoomToFit();
            }
        }
    }

    /// <summary>
    /// Removes the subscriptions made in Start on the highlight button, the parent widget, the
    /// loader events and onActiveModelChanged.
    /// </summary>
    void OnDestroy()
	{
		EventDelegate.Remove(m_HighlightNewBricks.onClick, HandleHighlightNewBricks);

        transform.parent.GetComponent<UIWidget>().onUpdateParentAnchors -= reConfigure;

		BelleMex.Instance.onPrepareOpenLDrawFile -= OnHandlePrepareOpenLDrawFile;
		BelleMex.Instance.onOpenLDrawFile -= OnHandleOpenFile;
		BelleMex.Instance.onCloseAll -= OnHandleCloseAll;

		BelleMex.Instance.onLoadingModelBoundsUpdated -= ZoomToFitWithBounds;
		EventDelegate.Remove(Ins_StepEditor.onActiveModelChanged, OnHandleCompleteOpenModel);
	}
}
