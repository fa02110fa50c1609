/*
 * ActionPalette is a singleton on-screen gizmo for moving and rotating the selected bricks. It has
 * two objects: a UI panel with mode buttons and X/Y/Z coordinate fields, and a separate
 * world-space control object holding a center cube, three axis sliders and a rotation ring. The
 * Instace getter builds both from Resources and hooks up the collision preventers. Start then
 * finds the child handles, registers listeners and centers the gizmo on the header brick, and
 * Update re-projects it every frame. External input calls OnPress, OnDragStart, OnDrag and
 * OnDragEnd, which turn mouse motion into grid-snapped moves or snapped angle steps applied
 * through translateSelectingBricks and rotateBricks, optionally filtered by the collision
 * preventers.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class ActionPalette : MonoBehaviour
{
	/// <summary>
	/// The one live instance. The Instace getter and Start set it, and the static Destroy clears
	/// it; IsInstantiated and IsOnControlling only read it.
	/// </summary>
	static ActionPalette current = null;
	
	/// <summary>
	/// Base scales for the gizmo pieces. The reposition methods multiply them by the square root of
	/// zoomDistance, so handles grow more slowly than distance: at zoomDistance 4 the center cube
	/// goes from 4 to 8.
	/// </summary>
	Vector3 defaultCenterCubeScale = new Vector3 (4f, 4f, 4f);
	Vector3 defaultRotateArrowScale = new Vector3 (1f, 1f, 1f);
	Vector3 defaultSliderScale = new Vector3 (1f, 1f, 1f);
	Vector3 defaultCircleScale = new Vector3 (8f, 8f, 8f);
	Vector3 defaultCurrentDegreeBarScale = new Vector3 (0.1f, 0.5f, 3.75f);
	
	/// <summary>
	/// Sets each slider's offset from the center as defaultSliderDistance / zoomDistance + slider
	/// height × zoomDistance. At zoom 1 the offset is 1 + 1 = 2; at zoom 4 it is 0.25 + 4 = 4.25.
	/// </summary>
	int defaultSliderDistance = 1;
	int defaultConfirmDistance = 24;
	
	/// <summary>
	/// Angle snap step in degrees for ring drags. OnMouseMove resets it to 0.1 on every move, then
	/// raises it according to which ring region is under the pointer.
	/// </summary>
	float rotationUnitByDragging = 1f;
	
	/// <summary>
	/// Translation shows the center cube, sliders and coordinate panel. Rotation shows only the
	/// center cube. RotationX/Y/Z show the ring and degree bar aligned to that axis.
	/// </summary>
	public enum ActionPaletteStateT
	{
		None,
		Translation,
		Rotation,
		RotationX,
		RotationY,
		RotationZ,
	}
	/// <summary>
	/// Changed only through the State property, so the keyboard handler subscriptions and
	/// onStateChanged stay in step with it.
	/// </summary>
	ActionPaletteStateT state = ActionPaletteStateT.None;
	
	public static bool IsInstantiated { get { return current != null; } }
	/// <summary>
	/// True only when an instance exists and its mode is anything other than None.
	/// </summary>
	public static bool IsOnControlling { get { if(current == null) { return false; } if(current.state == ActionPalette.ActionPaletteStateT.None) { return false; } return true;} }
	public static ActionPalette Instace
	{
		get
		{
			// The first access builds the whole palette. Later accesses return the cached instance
			// until the static Destroy clears it.
			if( current == null )
			{
				// The panel prefab is parented and anchored to the current viewport. Its local
				// scale is then forced back to one, because SetParent keeps the world transform by
				// default.
				GameObject actionPaletteFrame = GameObject.Instantiate(Resources.Load("ActionPalette/Action Palette Panel")) as GameObject;
				UIPanel thisPanel = actionPaletteFrame.GetComponent<UIPanel>();
				thisPanel.transform.SetParent(ViewportsManager.Instance.CurrentViewport.transform);
				thisPanel.SetAnchor(ViewportsManager.Instance.CurrentViewport.transform);
				actionPaletteFrame.transform.localScale = Vector3.one;
				actionPaletteFrame.transform.position = ViewportsManager.Instance.CurrentViewport.transform.position * 1f;
				
				// The ActionPalette component sits on the panel's first child, not on the panel.
				// Its transform.parent is the panel, which is what Update and the static Destroy
				// tear down.
				ActionPalette ap = actionPaletteFrame.transform.GetChild(0).GetComponent<ActionPalette>();
				ap.parentViewport = ViewportsManager.Instance.CurrentViewport;
				ap.collisionPreventerTranslation = actionPaletteFrame.transform.GetChild(0).GetComponent<CollisionPreventerTranslation>();
				// The preventers call these back to pull the bricks to a position or angle they
				// accept after rejecting a drag step.
				ap.collisionPreventerTranslation.onRecover += ap.recoverTargetBricksToPosition;
				ap.collisionPreventerRotation = actionPaletteFrame.transform.GetChild(0).GetComponent<CollisionPreventerRotation>();
				ap.collisionPreventerRotation.onRecover += ap.recoverTargetBricksToAngle;
				
				
				// The second prefab is the 3D gizmo, kept at the scene root rather than under the
				// UI panel. Its transform is stored so getChildComponents can find the handles and
				// OnDestroy can remove it, since destroying the panel does not reach it.
				actionPaletteFrame = (GameObject)GameObject.Instantiate(Resources.Load("ActionPalette/Action Palette Control"));
				actionPaletteFrame.transform.SetParent(null);
				actionPaletteFrame.transform.position = Vector3.one;
				ap.mActionPaletteControlTr = actionPaletteFrame.transform;
				
				thisPanel.UpdateAnchors();
				
				// Setting current here means later accesses in the same frame, before Start runs,
				// return this object instead of building another. Start assigns it again.
				current = ap;
			}

			return current;
		}
	}
	
	public bool IsOnDrag{ get { return mIsOnDrag ; }}
	
	public delegate void VoidDelegate();
	/// <summary>
	/// Raised after every actual mode change, including the reset to None in OnDestroy. Setting the
	/// same mode again does not raise it.
	/// </summary>
	public static VoidDelegate onStateChanged = null;
	/// <summary>
	/// Set by the static Destroy so that Update and updateLayout stop touching handles once
	/// teardown has begun.
	/// </summary>
	bool IsDestroyed { get; set; }
	/// <summary>
	/// Toggled by clicking the center cube. When true, setTargetTransform drops the brick rotation
	/// and the sliders follow world axes instead of the brick's own axes.
	/// </summary>
	bool IsUsingGlobalTranslation  { get; set; }
	
	public ActionPalette.ActionPaletteStateT State
	{
		get { return state; }
		set
		{
			// Both keyboard handlers are removed before one is added, so neither is ever
			// subscribed twice. Only Translation and Rotation get a handler; None and
			// RotationX/Y/Z get none.
			if( state != value )
			{
				state = value;
				KeyboardShortCutManager.onKey -= HandleNavigationForTranslation;
				KeyboardShortCutManager.onKey -= HandleNavigationForRotation;
				if( state == ActionPaletteStateT.Translation )
				{
					KeyboardShortCutManager.onKey += HandleNavigationForTranslation;
				}
				else if(state == ActionPaletteStateT.Rotation)
				{
					KeyboardShortCutManager.onKey += HandleNavigationForRotation;
				}
				if(onStateChanged != null)
				{
					onStateChanged();
				}
			}
		}
	}

	/// <summary>
	/// Places the center cube, the three sliders and the rotation hit area around targetPosition in
	/// the targetRotation frame. Each slider is turned so that its local up points from the center
	/// toward the slider: X along targetRotation·left, Y along down, Z along forward.
	/// HandleNavigationForTranslation relies on that up axis as the move direction.
	/// </summary>
	public void repositionTranslationGuide(float zoomDistance)
	{
		Vector3 defaultSliderScaleZoomed = defaultSliderScale * zoomDistance;
		centerCube_Tr.localScale = defaultCenterCubeScale * Mathf.Sqrt(zoomDistance);
		centerCube_Tr.position = this.targetPosition;
		centerCube_Tr.localRotation = this.targetRotation;
			
		float sliderDistance = defaultSliderDistance / zoomDistance + defaultSliderScaleZoomed.y;
		
		sliderX_Tr.localRotation = targetRotation * Quaternion.Euler(Vector3.forward * 90f);
		sliderX_Tr.position = targetPosition + targetRotation * (Vector3.left) * sliderDistance;
		sliderX_Tr.localScale = defaultSliderScale * Mathf.Sqrt(zoomDistance);
		
		sliderY_Tr.localRotation = targetRotation * Quaternion.Euler(Vector3.left * 180f);
		sliderY_Tr.position = targetPosition + targetRotation * (Vector3.down) * sliderDistance;
		sliderY_Tr.localScale = defaultSliderScale * Mathf.Sqrt(zoomDistance);
		
		sliderZ_Tr.localRotation = targetRotation * Quaternion.Euler(Vector3.right * 90f);
		sliderZ_Tr.position = targetPosition + targetRotation * (Vector3.forward) * sliderDistance;
		sliderZ_Tr.localScale = defaultSliderScale * Mathf.Sqrt(zoomDistance);
		
		draggingRegionForRotation_Tr.position = targetPosition;
		draggingRegionForRotation_Tr.localScale = defaultCircleScale * Mathf.Sqrt(zoomDistance);
		
		float confirmDistance = defaultConfirmDistance / zoomDistance + defaultSliderScaleZoomed.y * 2f;
		
		// The coordinate panel sits 80 pixels right of and 20 pixels above the target's screen
		// point, converted into UI-camera world space.
		coordination_Tr.position = uiCamera.ScreenToWorldPoint(targetCamera.WorldToScreenPoint(targetPosition) + new Vector3(80f,20f,0));
	}
	
	/// <summary>
	/// Places and orients the rotation ring for the current RotationX/Y/Z mode. During a drag the
	/// ring uses initialRotation, captured at press, so it holds still. The degree bar uses
	/// targetRotation, which OnUpdateHeaderBrick refreshes as the bricks turn, so the bar shows the
	/// current angle against the fixed ring.
	/// </summary>
	public void repositionRotationGuide(float zoomDistance)
	{
		centerCube_Tr.localScale = defaultCenterCubeScale * Mathf.Sqrt(zoomDistance);
		centerCube_Tr.position = this.targetPosition;
		centerCube_Tr.localRotation = this.targetRotation;
		
		circle_Tr.position = targetPosition;
		circle_Tr.localScale = defaultCircleScale * Mathf.Sqrt(zoomDistance);
		
		draggingRegionForRotation_Tr.position = targetPosition;
		draggingRegionForRotation_Tr.localScale = defaultCircleScale * Mathf.Sqrt(zoomDistance);
		
		Quaternion defaultRotation;
		if( IsOnDrag)
			defaultRotation = initialRotation;
		else
			defaultRotation = targetRotation;
		
		currentDegreeBar_Tr.localScale = defaultCurrentDegreeBarScale * Mathf.Sqrt(zoomDistance);
		
		if( state == ActionPaletteStateT.RotationX )
		{
			circle_Tr.localRotation = defaultRotation * Quaternion.Euler(Vector3.forward * -90f);
			currentDegreeBar_Tr.localRotation = targetRotation * Quaternion.Euler(Vector3.forward * -90f);
			// The bar is pushed along its own forward by five times its z scale. At zoom 1 that is
			// 3.75 × 5 = 18.75 units from the center.
			currentDegreeBar_Tr.position = targetPosition + currentDegreeBar_Tr.localRotation * Vector3.forward * currentDegreeBar_Tr.localScale.z * 5;
		}
		else if( state == ActionPaletteStateT.RotationY )
		{
			circle_Tr.localRotation = defaultRotation * Quaternion.Euler(Vector3.up * -90f);
			currentDegreeBar_Tr.localRotation = targetRotation * Quaternion.Euler(Vector3.up * -90f);
			currentDegreeBar_Tr.position = targetPosition + currentDegreeBar_Tr.localRotation * Vector3.forward * currentDegreeBar_Tr.localScale.z * 5;
		}
		else if( state == ActionPaletteStateT.RotationZ )
		{
			circle_Tr.localRotation = defaultRotation * Quaternion.Euler(Vector3.left * -90f);
			currentDegreeBar_Tr.localRotation = targetRotation * Quaternion.Euler(Vector3.left * -90f);
			currentDegreeBar_Tr.position = targetPosition + currentDegreeBar_Tr.localRotation * Vector3.forward * currentDegreeBar_Tr.localScale.z * 5;
		}
		// The drag collider copies the ring's rotation so its hit area matches the drawn ring.
		draggingRegionForRotation_Tr.localRotation = circle_Tr.localRotation;
	}

	/// <summary>
	/// Zeroing every absolute offset makes the panel fill its anchor target exactly. This needs
	/// uiPanel, which getChildComponents fills, and does nothing until parentViewport is set.
	/// </summary>
	void UpdateAnchors()
	{
		if (parentViewport == null) return;
		uiPanel.bottomAnchor.absolute = uiPanel.topAnchor.absolute = 0;
		uiPanel.leftAnchor.absolute = uiPanel.rightAnchor.absolute = 0;
		uiPanel.UpdateAnchors();
	}

	UIPanel uiPanel = null;
	Transform manualMode_Tr = null;
	Transform flexMode_Tr = null;
	Transform assemblyMode_Tr = null;
	Transform centerCube_Tr = null;
	Transform sliderX_Tr = null;
	Transform sliderY_Tr = null;
	Transform sliderZ_Tr = null;
	Transform circle_Tr = null;
	Transform innerCircle_Tr = null;
	Transform coordination_Tr = null;
	Transform currentDegreeBar_Tr = null;
	Transform draggingRegionForRotation_Tr = null;
	Transform draggingRegionForRotation5_Tr = null;
	Transform draggingRegionForRotation45_Tr = null;
	Transform subMeuButtons_Tr = null;
	Transform coordinationInputFieldX_Tr = null;
	Transform coordinationInputFieldY_Tr = null;
	Transform coordinationInputFieldZ_Tr = null;
	
	UIInput coordinationInputX = null;
	UIInput coordinationInputY = null;
	UIInput coordinationInputZ = null;
	
	public Viewport parentViewport;
	private Camera targetCamera;
	private Camera uiCamera;
	
	CollisionPreventerTranslation collisionPreventerTranslation;
	CollisionPreventerRotation collisionPreventerRotation;
	
	/// <summary>
	/// Captured in OnPress at the start of a drag. repositionRotationGuide uses it to keep the ring
	/// fixed while the bricks rotate.
	/// </summary>
	public Quaternion initialRotation;
	/// <summary>
	/// The frame for sliders and rotation axes: parent rotation times header brick rotation, or
	/// identity in global mode.
	/// </summary>
	public Quaternion targetRotation;
	/// <summary>
	/// World-space gizmo center: the header brick's center passed through the parent combined
	/// matrix.
	/// </summary>
	public Vector3 targetPosition;
	
	/// <summary>
	/// Last snapped angle already applied in the current ring drag, kept in (-180, 180]. It is
	/// reset to 0 when a ring drag starts and ends.
	/// </summary>
	float draggingDegree = 0f;
	/// <summary>
	/// Running correction from the rotation preventer, wrapped to (-180, 180]. It is added to every
	/// raw drag angle so the angle lines up with the recovered pose.
	/// </summary>
	float recoverOffset = 0f;
	
	Vector3 startHitPoint;
	/// <summary>
	/// Previous slider-drag position from getTargetPositionByDrag. OnDragSlider moves the bricks by
	/// the difference between successive values, and confirmUpdateTargetBricks zeroes it.
	/// </summary>
	Vector3 startDragPos;
	
	
	
	
	public string mActionPaletteControlPrefabName;
	public Transform mActionPaletteControlTr;

	private Material mCircleDefaultMaterial, mCircleHoverMaterial, mInnerCircleDefaultMaterial,
		mInnerCircleHoverMaterial,
		mRotateArrowDefaultMaterial, mRotateArrowHoverMaterial,
		mRotateArrowBorderDefaultMaterial, mRotateArrowBorderHoverMaterial,
		mSliderDefaultMaterial, mSliderHoverMaterial,
		mSliderYDefaultMaterial, mSliderYHoverMaterial,
		mCenterCubeDefaultMaterial, mCenterCubeHoverMaterial;
	
	/// <summary>
	/// Each material getter loads its asset from Resources on first use and caches it in the
	/// matching backing field.
	/// </summary>
	Material CircleDefaultMaterial { get {if( mCircleDefaultMaterial == null ) {mCircleDefaultMaterial = Resources.Load("ActionPalette/CircleMaterial" ) as Material;} return mCircleDefaultMaterial;}}
	Material CircleHoverMaterial { get {if( mCircleHoverMaterial == null ) {mCircleHoverMaterial = Resources.Load("ActionPalette/CircleMaterial_Hover" ) as Material;} return mCircleHoverMaterial;}}
	Material InnerCircleDefaultMaterial { get {if( mInnerCircleDefaultMaterial == null ) {mInnerCircleDefaultMaterial = Resources.Load("ActionPalette/InnerCircleMaterial" ) as Material;} return mInnerCircleDefaultMaterial;}}
	Material InnerCircleHoverMaterial { get {if( mInnerCircleHoverMaterial == null ) {mInnerCircleHoverMaterial = Resources.Load("ActionPalette/InnerCircleMaterial_Hover" ) as Material;} return mInnerCircleHoverMaterial;}}
	Material RotateArrowDefaultMaterial { get {if( mRotateArrowDefaultMaterial == null ) {mRotateArrowDefaultMaterial = Resources.Load("ActionPalette/RotateArrowMaterial" ) as Material;} return mRotateArrowDefaultMaterial;}}
	Material RotateArrowHoverMaterial { get {if( mRotateArrowHoverMaterial == null ) {mRotateArrowHoverMaterial = Resources.Load("ActionPalette/RotateArrowMaterial_Hover" ) as Material;} return mRotateArrowHoverMaterial;}}
	Material RotateArrowBorderDefaultMaterial { get {if( mRotateArrowBorderDefaultMaterial == null ) {mRotateArrowBorderDefaultMaterial = Resources.Load("ActionPalette/RotateArrowBorderMaterial" ) as Material;} return mRotateArrowBorderDefaultMaterial;}}
	Material RotateArrowBorderHoverMaterial { get {if( mRotateArrowBorderHoverMaterial == null ) {mRotateArrowBorderHoverMaterial = Resources.Load("ActionPalette/RotateArrowBorderMaterial_Hover" ) as Material;} return mRotateArrowBorderHoverMaterial;}}
	Material SliderDefaultMaterial { get {if( mSliderDefaultMaterial == null ) {mSliderDefaultMaterial = Resources.Load("ActionPalette/SliderMaterial" ) as Material;} return mSliderDefaultMaterial;}}
	Material SliderHoverMaterial { get {if( mSliderHoverMaterial == null ) {mSliderHoverMaterial = Resources.Load("ActionPalette/SliderHoverMaterial" ) as Material;} return mSliderHoverMaterial;}}
	Material SliderYDefaultMaterial { get {if( mSliderYDefaultMaterial == null ) {mSliderYDefaultMaterial = Resources.Load("ActionPalette/SliderYMaterial" ) as Material;} return mSliderYDefaultMaterial;}}
	Material SliderYHoverMaterial { get {if( mSliderYHoverMaterial == null ) {mSliderYHoverMaterial = Resources.Load("ActionPalette/SliderYHoverMaterial" ) as Material;} return mSliderYHoverMaterial;}}
	Material CenterCubeDefaultMaterial { get {if( mCenterCubeDefaultMaterial == null ) {mCenterCubeDefaultMaterial = Resources.Load("ActionPalette/CenterCubeMaterial" ) as Material;} return mCenterCubeDefaultMaterial;}}
	Material CenterCubeHoverMaterial { get {if( mCenterCubeHoverMaterial == null ) {mCenterCubeHoverMaterial = Resources.Load("ActionPalette/CenterCubeMaterial_Hover" ) as Material;} return mCenterCubeHoverMaterial;}}
	
	/// <summary>
	/// The handle that currently has a hover material. OnMouseMove restores its default material
	/// when the pointer moves off it.
	/// </summary>
	Transform prevHoveredTransform;
	
	bool isInitialized = false;
	private bool mIsOnDrag;
	
	/// <summary>
	/// Handle and world hit point recorded on press. Drag calls route by this handle, and it is
	/// kept after release so OnClick can read it. mHitPoint is the fixed reference point for ring
	/// angles.
	/// </summary>
	private Transform mHittedTransform;
	private Vector3 mHitPoint;
	
	/// <summary>
	/// Sets only the stored target; handles move on the next updateLayout. In global mode the
	/// rotation argument is ignored.
	/// </summary>
	public void setTargetTransform(Vector3 pos, Quaternion rotation)
	{
		this.targetPosition = pos;
		if( IsUsingGlobalTranslation )
		{
			this.targetRotation = Quaternion.identity;
		}
		else
		{
			this.targetRotation = rotation;
		}
	}
		
	void updateLayout()
	{
		// Scale factor for the handles. In perspective it is screen depth / 550, so a target 1100
		// units deep gives 2. In orthographic it is orthographicSize / 100, so 300 gives 3. It is
		// clamped at 1 so handles never shrink below their defaults.
		float zoomDistance = targetCamera.WorldToScreenPoint(targetPosition).z / 550f;
		if(targetCamera.orthographic)
		{
			zoomDistance = targetCamera.orthographicSize/100f;
		}
		if( zoomDistance < 1f )
		{
			zoomDistance = 1f;
		}
		if( IsDestroyed )
		{
			return;
		}
		
		// Each placement projects a world point through the viewport camera to the screen, then
		// back out through the UI camera. The manual button is offset (15, -15, 0) ×
		// sqrt(zoomDistance) in world space before projection.
		this.transform.position = uiCamera.ScreenToWorldPoint(targetCamera.WorldToScreenPoint(targetPosition));
		manualMode_Tr.position = uiCamera.ScreenToWorldPoint(targetCamera.WorldToScreenPoint(targetPosition + new Vector3(15, -15, 0) * Mathf.Sqrt(zoomDistance)));
		
		// Flex button sits 26 local units below the manual button.
		flexMode_Tr.localPosition = manualMode_Tr.localPosition + new Vector3(0f, -26f, 0f);
		
		// The flex button shows only when idle, with exactly one selected brick whose part info is
		// flagged flexible, and no flexible brick already active.
		if( state == ActionPaletteStateT.None && SelectionManager.Instance.SelectingCount == 1 && FlexibleBrickManager.Instance.ActiveFlexibleBrick == null
		   && SelectionManager.Instance.SelectingList[0].Model.PartInfo != null && SelectionManager.Instance.SelectingList[0].Model.PartInfo.isFlexible )
		{
			flexMode_Tr.gameObject.SetActive(true);
		}
		else
		{
			flexMode_Tr.gameObject.SetActive(false);
		}
		
		
		// Same test for the assembly button, using the assembly flag and requiring that no part is
		// already being edited as an assembly.
		if( state == ActionPaletteStateT.None && SelectionManager.Instance.SelectingCount == 1 && AssemblyManager.Instance.EditingPart == null 
		   && SelectionManager.Instance.SelectingList[0].Model.PartInfo != null && SelectionManager.Instance.SelectingList[0].Model.PartInfo.isAssembly )
		{
			assemblyMode_Tr.gameObject.SetActive(true);
		}
		else
		{
			assemblyMode_Tr.gameObject.SetActive(false);
		}
		
		// Submenu sits 24 local units to the right of the manual button.
		subMeuButtons_Tr.localPosition = new Vector3(manualMode_Tr.localPosition.x + 24, manualMode_Tr.localPosition.y, manualMode_Tr.localPosition.z);
		
		// Handles are repositioned only while a mode is active, because updateChildGameObjectState
		// hides them in None.
		if(state != ActionPaletteStateT.None && targetCamera != null)
		{
			if( state == ActionPaletteStateT.Translation )
			{
				repositionTranslationGuide(zoomDistance);
			}
			
			if( state == ActionPaletteStateT.Rotation
			   || state == ActionPaletteStateT.RotationX
			   || state == ActionPaletteStateT.RotationY
			   || state == ActionPaletteStateT.RotationZ )
			{
				repositionRotationGuide(zoomDistance);
			}
		}
	}
	
	
	
	void updateCoordinationText()
	{
		// Fetches children on demand when an event arrives before Start has done so.
		if(coordinationInputX == null)
		{
			getChildComponents();
		}
		
		// A field being edited is left alone so typing is not overwritten. Other fields show one
		// decimal: 12.345 becomes "12.3".
		if( !coordinationInputX.isSelected )
		{
			coordinationInputX.Set(string.Format("{0:f1}", targetPosition.x), false);
		}
		if( !coordinationInputY.isSelected )
		{
			coordinationInputY.Set(string.Format("{0:f1}", targetPosition.y), false);
		}
		if( !coordinationInputZ.isSelected )
		{
			coordinationInputZ.Set(string.Format("{0:f1}", targetPosition.z), false);
		}
	}
	
	void OnHoverSubMenuButtons(bool isHover)
	{
		// Only hides on leave. Showing the submenu happens in OnHoverManualMode.
		if( !isHover )
		{
			subMeuButtons_Tr.gameObject.SetActive(false);
		}
	}
	
	void OnHoverManualMode(bool isHover)
	{
		// Hovering the manual, assembly or submenu buttons while idle shows the submenu and clears
		// IsSetToTween. Leaving any of them, or hovering while in a mode, sets it again.
		if(isHover && state == ActionPaletteStateT.None)
		{
			subMeuButtons_Tr.gameObject.SetActive(true);
			subMeuButtons_Tr.GetComponent<SBActiveTween>().IsSetToTween = false;
		}
		else
		{
			subMeuButtons_Tr.GetComponent<SBActiveTween>().IsSetToTween = true;
		}
	}
	
	void OnClickConfirmButton()
	{
		// While a mode is active the manual button acts as confirm, since OnClickSlidingMode swaps
		// its sprite. It returns to None, restores the sprite, hides the handles and closes the
		// palette; when idle the click does nothing.
		if( state != ActionPaletteStateT.None )
		{
			State = ActionPaletteStateT.None;
			manualMode_Tr.GetComponent<UISprite>().spriteName = "manual-regular-hover 24";
			updateChildGameObjectState();
			OnHoverManualMode(true);
			Destroy();
		}
	}
	
	void OnClickFlexButton()
	{
		// Acts on the first selected brick and then closes the palette.
		BelleMexWrapper.Instance.ActivateFlexibleBrick(SelectionManager.Instance.SelectingList[0], true);
		Destroy();
	}
	
	void OnClickAssemblyButton()
	{
		BelleMexWrapper.Instance.EditAssemblyBrick(SelectionManager.Instance.SelectingList[0], true);
		Destroy();
	}
	
	public void OnClickRotationMode(bool force = false)
	{
		ICollection<IConnectivity> rotatingObjects;
		// Rotation goes through the hinge toolbar when isRotatible reports objects to turn. The
		// palette closes either way and never enters Rotation state here.
		if( ToolBar_Hinge.Current.isRotatible(out rotatingObjects) )
		{
			ToolBar_Hinge.Current.OnClickRotation(true, rotatingObjects);
			Destroy();
			return;
		}
		
		Destroy();
	}
	
	public void OnClickSlidingMode(bool force = false)
	{
		if( !force )
		{
			// Unforced clicks count only when UICamera.currentTouchID is -1, the left mouse button
			// in this UI library. Update's forced call skips this check.
			if( UICamera.currentTouchID != -1 )
			{
				return;
			}
		}			
		State = ActionPaletteStateT.Translation;
		// The manual button's sprite becomes the confirm icon, so the next click on it runs
		// OnClickConfirmButton.
		manualMode_Tr.GetComponent<UISprite>().spriteName = "confirm-hover 24";
		
		if(state != ActionPaletteStateT.None )
		{
			isInitialized = true;
		}
		else
		{
			isInitialized = false;
		}
		updateChildGameObjectState();
	}
	
	void updateChildGameObjectState()
	{
		// The submenu is hidden in every mode. The blocks below then show or hide handles to match
		// state, and the text is refreshed at the end.
		subMeuButtons_Tr.gameObject.SetActive(false);
		
		if( state == ActionPaletteStateT.None )
		{
			centerCube_Tr.gameObject.SetActive(false);
			coordination_Tr.gameObject.SetActive(false);
			
			centerCube_Tr.gameObject.SetActive(false);
			sliderX_Tr.gameObject.SetActive(false);
			sliderY_Tr.gameObject.SetActive(false);
			sliderZ_Tr.gameObject.SetActive(false);
			
			circle_Tr.gameObject.SetActive(false);
			currentDegreeBar_Tr.gameObject.SetActive(false);
			draggingRegionForRotation_Tr.gameObject.SetActive(false);
		}
		
		if( state == ActionPaletteStateT.Rotation )
		{
			centerCube_Tr.gameObject.SetActive(true);
			
			sliderX_Tr.gameObject.SetActive(false);
			sliderY_Tr.gameObject.SetActive(false);
			sliderZ_Tr.gameObject.SetActive(false);
			
			coordinationInputFieldX_Tr.gameObject.SetActive(false);
			
			circle_Tr.gameObject.SetActive(false);
			currentDegreeBar_Tr.gameObject.SetActive(false);
			draggingRegionForRotation_Tr.gameObject.SetActive(false);
		}
		
		if( state == ActionPaletteStateT.Translation )
		{
			coordinationInputFieldX_Tr.gameObject.SetActive(true);
			coordination_Tr.gameObject.SetActive(true);
			centerCube_Tr.gameObject.SetActive(true);

			sliderX_Tr.gameObject.SetActive(true);
			sliderY_Tr.gameObject.SetActive(true);
			sliderZ_Tr.gameObject.SetActive(true);
			
			circle_Tr.gameObject.SetActive(false);
			currentDegreeBar_Tr.gameObject.SetActive(false);
			draggingRegionForRotation_Tr.gameObject.SetActive(false);
		}
		
		if( state == ActionPaletteStateT.RotationX || state == ActionPaletteStateT.RotationY || state == ActionPaletteStateT.RotationZ )
		{
			centerCube_Tr.gameObject.SetActive(false);

			sliderX_Tr.gameObject.SetActive(false);
			sliderY_Tr.gameObject.SetActive(false);
			sliderZ_Tr.gameObject.SetActive(false);
			
			circle_Tr.gameObject.SetActive(true);
			draggingRegionForRotation_Tr.gameObject.SetActive(true);
			currentDegreeBar_Tr.gameObject.SetActive(true);
		}
		
		updateCoordinationText();
	}
	
	/// <summary>
	/// Intersects the line from lineFrom toward lineTo with the plane through pOrigin with normal
	/// pn, using t = -pn·(lineFrom - pOrigin) / pn·(lineTo - lineFrom). For plane y=0, from
	/// (0,10,0) to (0,5,0): root = -5, bot = -10, t = 2, result (0,0,0). A t above 1 is allowed.
	/// </summary>
	Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
	{
		Vector3 result;
		Vector3 l = lineTo - lineFrom;
		Vector3 l0 = lineFrom - pOrigin;
		
		float root = Vector3.Dot(pn, l);
		float bot = -Vector3.Dot(pn, l0);
		
		// A line nearly parallel to the plane has no usable intersection, so lineTo is returned
		// unchanged.
		if( Mathf.Abs(root) < 0.0001f )
		{
			return lineTo;
		}
		
		float ratio = bot / root;
		// An intersection behind lineFrom also falls back to lineTo.
		if( ratio < 0 )
		{
			return lineTo;
		}
		
		result = lineFrom + ratio * l;
		return result;
	}
	
	/// <summary>
	/// Translation preventer callback: takes the position it accepts as the new target and moves
	/// the bricks there.
	/// </summary>
	void recoverTargetBricksToPosition(Vector3 position)
	{
		this.targetPosition = position;
		moveTargetBricks();
	}

	void moveTargetBricks()
	{
		// targetPosition is the brick's center, so the world-space center-to-origin offset is
		// subtracted first. The result is then mapped into parent-local space for
		// translateSelectingBricks. It passes false here, while confirmUpdateTargetBricks and
		// OnChangeCoordination pass true.
		var part = SelectionManager.Instance.HeaderBrick; 
		
		var targetMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
		var invertTargetMatrix = targetMatrix.inverse;
			
		var startPosInPalette = invertTargetMatrix.MultiplyPoint3x4 (targetPosition - SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyVector (part.getCenter () - part.Position));

		BelleMexWrapper.Instance.translateSelectingBricks (part, startPosInPalette, false);
	}
	
	public void moveTargetBricks( Vector3 diff )
	{
		// Applies the inverse parent matrix to the header brick's Position plus diff, with no
		// center offset, and moves the selection there with false.
		var part = SelectionManager.Instance.HeaderBrick; 
		var targetMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
		var invertTargetMatrix = targetMatrix.inverse;
			
		var startPosInPalette = invertTargetMatrix.MultiplyPoint3x4 (part.Position + diff);

		BelleMexWrapper.Instance.translateSelectingBricks (part, startPosInPalette, false);
	}

	void recoverTargetBricksToAngle(float angle, float recoverOffsetToAdd)
	{
		// Wraps the gap to 0–360 because rotateTargetBricks takes positive amounts. With angle 10
		// and draggingDegree 30 the gap is -20, which becomes 340, the same turn as -20.
		float prevAngleDiff = angle - draggingDegree;
		if( prevAngleDiff < 0 )
		{
			prevAngleDiff += 360f;
		}

		recoverOffset += recoverOffsetToAdd;
		
		// Keeps the accumulated offset in (-180, 180]: 200 becomes -160, and -180 becomes 180.
		while(recoverOffset > 180)
		{
			recoverOffset -= 360;
		}
		while(recoverOffset <= -180)
		{
			recoverOffset += 360;
		}
		
		
		this.draggingDegree = angle;
		
		//因為本來有個recoverOffset 但recoverAngle時卻沒考慮到recoverOffset
		//改成先將recoverOffset 讓angle校正過來
		//然後既然angle校正過來  之前的rotateTargetBricks(prevAngleDiff); 就只需rotate相對於prevAngleDiff的angle
		//也就是單純把prevAngleDiff這個角度抹消
		rotateTargetBricks(prevAngleDiff);
	}
	
	void rotateTargetBricks(float degree)
	{
		var part = SelectionManager.Instance.HeaderBrick; 
		// The axis is the negative local X, Y or Z of targetRotation for RotationX/Y/Z. In any
		// other state it stays zero.
		Vector3 rotationAxis = Vector3.zero;
		
		if( state == ActionPaletteStateT.RotationX )
		{
			rotationAxis = targetRotation * Vector3.left;
		}
		else if( state == ActionPaletteStateT.RotationY )
		{
			rotationAxis = targetRotation * Vector3.down;
		}
		else if( state == ActionPaletteStateT.RotationZ )
		{
			rotationAxis = targetRotation * Vector3.back;
		}
		
		//calculate originPos
		Matrix4x4 matrixInverse = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse;
		// MultiplyVector maps the axis into parent-local space without translation. The header
		// brick's center is passed as the pivot and the whole selection turns.
		Vector3 originPos = matrixInverse.MultiplyVector (rotationAxis);
		BelleMexWrapper.Instance.rotateBricks (SelectionManager.Instance.SelectingList, originPos, degree, part.getCenter(), false);
		
		updateCoordinationText();
	}
	
	Transform hittest(out Vector3 hitPoint)
	{
		// Casts from the viewport camera through the mouse against the ActionPalette layer only,
		// so only gizmo colliders can be hit. A miss returns null with hitPoint at zero.
		Ray ray = targetCamera.ScreenPointToRay (Input.mousePosition);
		RaycastHit hit;
		
		int layerExcludeFlexibleControlPoints = 1 << LayerMask.NameToLayer ("ActionPalette");
		
		if (Physics.Raycast (ray, out hit, float.PositiveInfinity, layerExcludeFlexibleControlPoints)) {
			Transform target = hit.collider.transform;
			hitPoint = hit.point;
			return target;
		}
		
		hitPoint = Vector3.zero;
		
		return null;
	}
	
	void confirmUpdateTargetBricks()
	{
		// Commits the current pose by passing the header brick's own TransformMatrix with true,
		// then updateInitialTransform records it as the new starting pose.
		startDragPos.Set(0f,0f,0f);
		var part = SelectionManager.Instance.HeaderBrick; 
		BelleMexWrapper.Instance.translateSelectingBricks (part, part.TransformMatrix, true);
		SelectionManager.Instance.updateInitialTransform();
	}

	Vector3 getWorldPositionOnPlane(Vector3 screenPosition, float z)
	{
		// The plane faces along camera forward and passes through (0, 0, z). The returned point is
		// where the mouse ray crosses it.
		Ray ray = targetCamera.ScreenPointToRay (screenPosition);
		Plane xy = new Plane(targetCamera.transform.forward, new Vector3(0,0,z));
		float distance;
		xy.Raycast (ray, out distance); 
		return ray.GetPoint(distance);
	}
	
	Vector3 getTargetPositionByDrag(Transform sliderTr)
	{
		Vector3 moveVector;
		Vector3 normal = -targetCamera.transform.forward;
		Vector3 point = targetPosition;
		
		// The far point is taken at the depth of a spot 10000 units beyond the target along camera
		// forward, so the camera-to-mouse line is long and crosses the target plane below.
		Vector3 planePos = (targetPosition + targetCamera.transform.forward * 10000);
		float viewportZ = planePos.z;
		
		Vector3 mouseWorldPos = getWorldPositionOnPlane (Input.mousePosition, viewportZ);
		
		Vector3 lineStart = targetCamera.transform.position;
		Vector3 lineEnd = mouseWorldPos;
		
		// Both the mouse line and the camera-to-slider line are projected onto the plane through
		// the target facing the camera, so the two vectors can be compared on screen.
		Vector3 planeIntersection = lineToPlaneIntersection( point, normal, lineStart, lineEnd);
		Vector3 sliderIntersection = lineToPlaneIntersection( point, normal, lineStart, sliderTr.position);
		
		Vector3 startVector = planeIntersection - point;
		Vector3 sliderVector = sliderIntersection - point;
		float intersectionAngle = Mathf.Acos (Vector3.Dot (startVector, sliderVector) / startVector.magnitude / sliderVector.magnitude);
		// |mouse vector| × cos(angle) − |slider vector| is the signed distance of the mouse beyond
		// the slider along its direction. A length of 5 at angle 0 with a slider 2 away gives 3,
		// which is then rounded by the grid rounding, with a separate rule for Y.
		float projectDistance = startVector.magnitude * Mathf.Cos (intersectionAngle) - sliderVector.magnitude;
		
		Vector3 moveDistUnitVector = (sliderTr.position - point).normalized;
		
		if( sliderTr == sliderY_Tr ) {
			projectDistance = Extenstions.RoundToGridUnitY ( Preferences.Instance.BelleMexConfig.GridType, projectDistance);
		} else {
			projectDistance = Extenstions.RoundToGridUnit ( Preferences.Instance.BelleMexConfig.GridType, projectDistance);
		}
		
		moveVector = moveDistUnitVector * projectDistance;
		
		Vector3 newPosition = targetPosition + moveVector;
		// Zero-length vectors make Acos produce NaN. In that case the slider's own position is
		// returned.
		if( float.IsNaN(newPosition.x) || float.IsNaN(newPosition.y) || float.IsNaN(newPosition.z) )
		{
			newPosition = sliderTr.position;
		}
		return newPosition;
	}

	void OnDragSlider(Transform targetSlider)
	{
		Vector3 newPosition = getTargetPositionByDrag(targetSlider);
		// A jump over 1000 units between drag steps is treated as no movement, because newPosition
		// is reset to startDragPos.
		if( (newPosition - startDragPos).magnitude > 1000 )
		{
			newPosition = startDragPos;
		}
		Vector3 newTargetPosition = targetPosition + (newPosition - startDragPos);

		// startDragPos advances even when the preventer then rejects the step, so a rejected
		// movement is dropped, not carried into the next step.
		startDragPos = newPosition;
		
		if(Preferences.Instance.BelleMexConfig.UseCollisionCheck)
		{
			if(collisionPreventerTranslation.dragProcess(newTargetPosition) )
			{
				targetPosition = newTargetPosition;
				moveTargetBricks();
			}
		}
		else
		{
			targetPosition = newTargetPosition;
			moveTargetBricks();
		}
	}
	
	void OnDragStartCurrentDegreePoint()
	{
		draggingDegree = 0f;
		recoverOffset = 0;
	}

	/// <summary>
	/// Resets the angle, refreshes the fields and commits the pose as final.
	/// </summary>
	void OnDragEndCurrentDegreePoint()
	{
		draggingDegree = 0f;
		updateCoordinationText();
		
		confirmUpdateTargetBricks();
	}
	
	void OnDragCurrentDegreePoint(Vector2 delta)
	{
		calculateDegreePointPosition();
	}
	
	bool calculateDegreePointPosition()
	{
		Vector3 target = targetPosition;
		// The ring's local up is the plane normal for angle measurement.
		Vector3 axis = circle_Tr.up;
		
		float viewportZ = target.z;
		Vector3 mouseWorldPos = getWorldPositionOnPlane (Input.mousePosition, viewportZ);
		
		Ray ray = targetCamera.ScreenPointToRay(Input.mousePosition);
		Vector3 startRotatePoint = ray.origin;
		
		Vector3 currentPoint = lineToPlaneIntersection (target, axis, startRotatePoint, mouseWorldPos);
		// The reference point is the press hit point projected onto the ring plane. It is fixed
		// for the whole drag, so the computed angle is absolute from the press and draggingDegree
		// tracks how much has already been applied.
		Vector3 prevPoint = lineToPlaneIntersection( target, axis, targetCamera.ScreenPointToRay(targetCamera.WorldToScreenPoint(mHitPoint)).origin, mHitPoint );
		Vector3 startVector = (currentPoint - target);
		Vector3 slideVector = (prevPoint - target);
		
		startVector.Normalize();
		slideVector.Normalize();
		
		float angle = Mathf.Acos(Vector3.Dot(startVector, slideVector));
		float degree = angle * Mathf.Rad2Deg;
		
		// Acos only gives 0 to 180. The cross product's direction against the axis supplies the
		// sign.
		if( Vector3.Dot(Vector3.Cross(startVector, slideVector), axis) < 0 ) 
		{
			degree *= -1;
		}
		
		degree += recoverOffset;
		while( degree > 180f )degree -= 360f;
		while( degree <= -180f )degree += 360f;
		
		if( Single.IsNaN(degree))
		{
			return false;
		}
		
		// Snaps to rotationUnitByDragging. With step 5 and raw 37.2: rounded 35, diffDegree -2.2,
		// newDraggingDegree 35. If draggingDegree was 30, angleDiff is 5; a move from 0 to -10
		// gives -10, wrapped to 350.
		float roundedDegree = Mathf.Round(degree / rotationUnitByDragging) * rotationUnitByDragging;
		float diffDegree = roundedDegree - degree;
		float newDraggingDegree = degree + diffDegree;
		
		float angleDiff = degree - draggingDegree + diffDegree;
		if(angleDiff < 0)
		{
			angleDiff += 360;
		}
		
		if(Preferences.Instance.BelleMexConfig.UseCollisionCheck)
		{
			// With collision checking, the bricks turn and draggingDegree advances only if the
			// preventer accepts the new absolute angle. Otherwise the next drag step measures from
			// the old angle.
			if( collisionPreventerRotation.dragProcess(newDraggingDegree) )
			{
				rotateTargetBricks(angleDiff);
				draggingDegree = newDraggingDegree;
			}
		}
		else
		{
			rotateTargetBricks(angleDiff);
			draggingDegree = newDraggingDegree;
		}
		
		this.updateCoordinationText();
		
		return true;
	}
	
	/// <summary>
	/// Returns the twist around the current rotation axis in degrees. It first finds the shortest
	/// rotation that lines the world axis up with the brick axis, then measures the remaining turn
	/// between a perpendicular reference axis and the brick's own. When ToAngleAxis reports an axis
	/// opposed to the rotation axis, the value is mirrored as 360 - degree.
	/// </summary>
	float extractDegree()
	{
		float degree = 0;
		Vector3 rotateAxis;
		Quaternion rotateAxisLocal = Quaternion.identity;
		Quaternion degreeRotation = Quaternion.identity;
		
		switch(state)
		{
		case ActionPaletteStateT.RotationX:
			rotateAxisLocal = Quaternion.FromToRotation (Vector3.left, targetRotation * Vector3.left);
			degreeRotation = Quaternion.FromToRotation (rotateAxisLocal * Vector3.up, targetRotation * Vector3.up);
			degreeRotation.ToAngleAxis(out degree, out rotateAxis);
			
			if( Vector3.Dot(rotateAxis, targetRotation * Vector3.left) < 0 )
			{
				degree = 360 - degree;
			}
			break;
		case ActionPaletteStateT.RotationY:
			rotateAxisLocal = Quaternion.FromToRotation (Vector3.up, targetRotation * Vector3.up);
			degreeRotation = Quaternion.FromToRotation (rotateAxisLocal * Vector3.forward, targetRotation * Vector3.forward);
			degreeRotation.ToAngleAxis(out degree, out rotateAxis);
			
			if( Vector3.Dot(rotateAxis, targetRotation * Vector3.up) < 0 )
			{
				degree = 360 - degree;
			}
			break;
		case ActionPaletteStateT.RotationZ:
			rotateAxisLocal = Quaternion.FromToRotation (Vector3.back, targetRotation * Vector3.back);
			degreeRotation = Quaternion.FromToRotation (rotateAxisLocal * Vector3.left, targetRotation * Vector3.left);
			degreeRotation.ToAngleAxis(out degree, out rotateAxis);
			
			if( Vector3.Dot(rotateAxis, targetRotation * Vector3.back) < 0 )
			{
				degree = 360 - degree;
			}
			break;
		}
		
		return degree;
	}
	
	void OnUpdateLDrawPrimitiveTransform(LDrawPrimitive primitive)
	{
		// Any primitive transform event refreshes the target from the header brick, whichever
		// primitive changed.
		OnUpdateHeaderBrick();
	}
	
	void OnUpdateHeaderBrick()
	{
		// Without a header brick the previous target is kept, though the fields are still
		// refreshed.
		if( SelectionManager.Instance.HeaderBrick != null )
		{
			var pos = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(SelectionManager.Instance.HeaderBrick.getCenter());
			var rot = Matrix4x4Utility.getQuaternionFromTransformMatrix (SubModelEditingManager.Instance.ParentCombinedTransformMatrix) * SelectionManager.Instance.HeaderBrick.Rotation;
			
			setTargetTransform(pos, rot);
		}
		updateCoordinationText();
	}
	
	#region visual events
	
	
	
	public bool OnClick()
	{
		// Returns false only when the last press hit no handle. Any hit handle consumes the click,
		// but only the center cube does something with it.
		if(mHittedTransform == null)
		{
			return false;
		}
		

		if( mHittedTransform == sliderX_Tr || mHittedTransform == sliderY_Tr || mHittedTransform == sliderZ_Tr )
		{
			//do nothing
		}
		else if( mHittedTransform == draggingRegionForRotation_Tr || mHittedTransform == draggingRegionForRotation5_Tr || mHittedTransform == draggingRegionForRotation45_Tr )
		{
			//do nothing
		}
		else if( mHittedTransform == centerCube_Tr )
		{
			// Flips between world and brick axes and recomputes the target at once so the sliders
			// realign.
			IsUsingGlobalTranslation = ! IsUsingGlobalTranslation;
			OnUpdateHeaderBrick();
		}

		return true;
	}
	
	public bool OnPress(bool isDown)
	{
		if( isDown )
		{
			// A press that hits a handle starts drag tracking and snapshots the rotation for the
			// ring. Release clears the drag flag but returns false, and mHittedTransform is kept.
			mHittedTransform = hittest(out mHitPoint);
			if( mHittedTransform != null )
			{
				mIsOnDrag = true;
				
				initialRotation = this.targetRotation;
				
				return true;
			}
		}
		else
		{
			mIsOnDrag = false;
		}
		
		return false;
	}
	
	public bool OnDragStart()
	{
		if( mIsOnDrag )
		{
			//slider drag
			if( mHittedTransform == sliderX_Tr || mHittedTransform == sliderY_Tr || mHittedTransform == sliderZ_Tr )
			{
				// Seeds startDragPos with the current projected position so the first OnDrag moves
				// the bricks only by the mouse's change since drag start.
				startDragPos = getTargetPositionByDrag(mHittedTransform);
				
				if( Preferences.Instance.BelleMexConfig.UseCollisionCheck)
				{
					collisionPreventerTranslation.dragStart(this.targetPosition);
				}
			}
			//circle drag
			else if( mHittedTransform == draggingRegionForRotation_Tr || mHittedTransform == draggingRegionForRotation5_Tr || mHittedTransform == draggingRegionForRotation45_Tr )
			{
				OnDragStartCurrentDegreePoint();
				
				if( Preferences.Instance.BelleMexConfig.UseCollisionCheck)
				{
					// The preventer gets the starting angle, always 0 after the reset above, and
					// the current center.
					collisionPreventerRotation.dragStart(this.draggingDegree, this.targetPosition);
				}
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Routes each drag step by the handle hit at press. It returns true for any drag that began on
	/// a handle, even when that handle has no drag behavior.
	/// </summary>
	public bool OnDrag(Vector2 delta)
	{
		if( mIsOnDrag )
		{
			//slider drag
			if( mHittedTransform == sliderX_Tr || mHittedTransform == sliderY_Tr || mHittedTransform == sliderZ_Tr )
			{
				OnDragSlider(mHittedTransform);
			}
			//circle drag
			else if( mHittedTransform == draggingRegionForRotation_Tr || mHittedTransform == draggingRegionForRotation5_Tr || mHittedTransform == draggingRegionForRotation45_Tr )
			{
				OnDragCurrentDegreePoint(delta);
			}
			
			return true;
		}
		
		return false;
	}
	
	public bool OnDragEnd()
	{
		// Slider drags commit their pose and close the preventer session here. Ring drags need
		// nothing extra at this point.
		if( mIsOnDrag )
		{
			//slider drag
			if( mHittedTransform == sliderX_Tr || mHittedTransform == sliderY_Tr || mHittedTransform == sliderZ_Tr )
			{
				confirmUpdateTargetBricks();
				
				if( Preferences.Instance.BelleMexConfig.UseCollisionCheck)
				{
					collisionPreventerTranslation.dragEnd();
				}
			}
			//circle drag
			else if( mHittedTransform == draggingRegionForRotation_Tr || mHittedTransform == draggingRegionForRotation5_Tr || mHittedTransform == draggingRegionForRotation45_Tr )
			{
				//do nothing
			}
			
			mIsOnDrag = false;
			return true;
		}
		
		return false;
	}
	
	
	public bool OnMouseMove()
	{
		Vector3 prevHitPoint;
		Transform hittedTransform = hittest(out prevHitPoint);
		
		// Snap step by hovered region: outer ring 1°, the "5" child 5°, the "22.5" child 90°,
		// anything else 0.1°. It is set on every move, including mid-drag, so sliding across
		// regions while dragging changes the step.
		rotationUnitByDragging = 0.1f;
		if( hittedTransform == draggingRegionForRotation_Tr )
		{
			rotationUnitByDragging = 1f;
		}
		else if( hittedTransform == draggingRegionForRotation5_Tr )
		{
			rotationUnitByDragging = 5f;
		}
		else if( hittedTransform == draggingRegionForRotation45_Tr )
		{
			rotationUnitByDragging = 90f;
		}

		// During a drag only the ring and inner ring materials follow the pointer. Cursor and
		// handle hover updates are skipped until release.
		if( mIsOnDrag )
		{
			if( hittedTransform == draggingRegionForRotation5_Tr )
			{
				circle_Tr.GetComponent<MeshRenderer>().material = CircleHoverMaterial;
				innerCircle_Tr.GetComponent<MeshRenderer>().material = InnerCircleDefaultMaterial;
			}
			else if( hittedTransform == draggingRegionForRotation45_Tr )
			{
				circle_Tr.GetComponent<MeshRenderer>().material = CircleDefaultMaterial;
				innerCircle_Tr.GetComponent<MeshRenderer>().material = InnerCircleHoverMaterial;
			}
			else
			{
				circle_Tr.GetComponent<MeshRenderer>().material = CircleDefaultMaterial;
				innerCircle_Tr.GetComponent<MeshRenderer>().material = InnerCircleDefaultMaterial;
			}
			return true;
		}
		
		if( hittedTransform == draggingRegionForRotation_Tr || hittedTransform == draggingRegionForRotation5_Tr || hittedTransform == draggingRegionForRotation45_Tr )
		{
			if( MouseCursorManager.Current != null )
			{
				MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.RotatingBrick);
			}
		}
		else
		{
			if( MouseCursorManager.Current != null )
			{
				MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
			}
		}
		
		// Same handle as last time: the hover material is already applied.
		if(hittedTransform != null && hittedTransform == prevHoveredTransform)
		{
			return true;
		}
		
		// Restores the default material on the handle the pointer left before highlighting the new
		// one; the Y slider uses its own material set.
		if( prevHoveredTransform != null )
		{
			if( prevHoveredTransform == sliderX_Tr || prevHoveredTransform == sliderY_Tr || prevHoveredTransform == sliderZ_Tr )
			{
				prevHoveredTransform.GetComponent<MeshRenderer>().material = prevHoveredTransform == sliderY_Tr ? SliderYDefaultMaterial : SliderDefaultMaterial;
			}
			else if( prevHoveredTransform == centerCube_Tr )
			{
				prevHoveredTransform.GetComponent<MeshRenderer>().material = CenterCubeDefaultMaterial;
			}
		}
		prevHoveredTransform = hittedTransform;
		
		if( hittedTransform == null )
		{
			return false;
		}
			
		if( hittedTransform == sliderX_Tr || hittedTransform == sliderY_Tr || hittedTransform == sliderZ_Tr )
		{
			hittedTransform.GetComponent<MeshRenderer>().material = hittedTransform == sliderY_Tr ? SliderYHoverMaterial : SliderHoverMaterial;
		}
		else if( hittedTransform == centerCube_Tr )
		{
			hittedTransform.GetComponent<MeshRenderer>().material = CenterCubeHoverMaterial;
		}
		
		return true;
	}
	#endregion
	
		
	void handleChangeSnapInUse()
	{
	}
	
	void OnChangeCoordination()
	{
		// Runs when any coordinate field loses focus and dims the panel back to 0.6 alpha.
		coordination_Tr.GetComponent<UIWidget>().alpha = 0.6f;
		
		float x;
		// A field that does not parse as a float keeps the current coordinate for that axis.
		if( !(float.TryParse(coordinationInputX.value, out x)) )
		{
			x = targetPosition.x;
		}
		
		float y;
		if( !(float.TryParse(coordinationInputY.value, out y)) )
		{
			y = targetPosition.y;
		}
		
		float z;
		if( !(float.TryParse(coordinationInputZ.value, out z)) )
		{
			z = targetPosition.z;
		}

		Vector3 newPos = new Vector3(x,y,z);
		// Moves only when the change exceeds 0.001. It converts the typed center to the brick
		// origin the same way moveTargetBricks does and commits with true.
		if( (targetPosition - newPos).magnitude > 0.001f )
		{
			targetPosition = newPos;
			
			var part = SelectionManager.Instance.HeaderBrick; 
			var targetMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
			var invertTargetMatrix = targetMatrix.inverse;
					
			var pos = (targetPosition - SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyVector (part.getCenter () - part.Position));
			newPos = invertTargetMatrix.MultiplyPoint3x4 (pos);

			BelleMexWrapper.Instance.translateSelectingBricks (part, newPos, true);
		}
		
		// Reformats the fields, so 5 typed becomes "5.0".
		updateCoordinationText();
	}
	
	void OnSelecteCoordinationField()
	{
		coordination_Tr.GetComponent<UIWidget>().alpha = 1;
	}
	
	/// <summary>
	/// Must run after getChildComponents. Submit removes focus, so both Enter and clicking away
	/// reach OnChangeCoordination through onDeselected. Hovering the assembly and submenu buttons
	/// also calls OnHoverManualMode, so the submenu stays open as the pointer moves onto them.
	/// OnDestroy removes only the three subscriptions made on outside objects.
	/// </summary>
	void initEventListener()
	{
		//---register event listener
		EventDelegate.Add(coordinationInputX.onSubmit, coordinationInputX.RemoveFocus);
		EventDelegate.Add(coordinationInputY.onSubmit, coordinationInputY.RemoveFocus);
		EventDelegate.Add(coordinationInputZ.onSubmit, coordinationInputZ.RemoveFocus);
		EventDelegate.Add(coordinationInputX.onDeselected, OnChangeCoordination);
		EventDelegate.Add(coordinationInputY.onDeselected, OnChangeCoordination);
		EventDelegate.Add(coordinationInputZ.onDeselected, OnChangeCoordination);
		EventDelegate.Add(coordinationInputX.onSelected, OnSelecteCoordinationField);
		EventDelegate.Add(coordinationInputY.onSelected, OnSelecteCoordinationField);
		EventDelegate.Add(coordinationInputZ.onSelected, OnSelecteCoordinationField);

		
		manualMode_Tr.GetComponent<UIEventListener>().onHover += (GameObject obj, bool isOver) => { OnHoverManualMode(isOver); }; 
		manualMode_Tr.GetComponent<UIEventListener>().onClick += (GameObject obj) => { OnClickConfirmButton(); };
		
		flexMode_Tr.GetComponent<UIEventListener>().onClick += (GameObject obj) => { OnClickFlexButton(); };
		assemblyMode_Tr.GetComponent<UIEventListener>().onClick += (GameObject obj) => { OnClickAssemblyButton(); };
		assemblyMode_Tr.GetComponent<UIEventListener>().onHover += (GameObject obj, bool isOver) => { OnHoverManualMode(isOver); };
		
		subMeuButtons_Tr.Find("RotateModeButton").GetComponent<UIEventListener>().onHover += (GameObject obj, bool isOver) => { OnHoverManualMode(isOver); };
		subMeuButtons_Tr.Find("RotateModeButton").GetComponent<UIEventListener>().onClick += (GameObject obj) => { OnClickRotationMode(); };
		
		subMeuButtons_Tr.Find("SlideModeButton").GetComponent<UIEventListener>().onHover += (GameObject obj, bool isOver) => { OnHoverManualMode(isOver); };
		subMeuButtons_Tr.Find("SlideModeButton").GetComponent<UIEventListener>().onClick += (GameObject obj) => { OnClickSlidingMode(); };
		
		BelleMex.Instance.onTransformPrimitive += OnUpdateLDrawPrimitiveTransform;
		SelectionManager.Instance.onChangeHeaderBrick += OnUpdateHeaderBrick;
		Preferences.Instance.BelleMexConfig.onChangedSnapIn += handleChangeSnapInUse;
	}
	
	void getChildComponents()
	{
		// Needs parentViewport and mActionPaletteControlTr, which the Instace getter assigns. UI
		// parts are found under this transform, 3D handles under the separate control object, and
		// the assembly button inside SubmenuButtons.
		uiPanel = transform.parent.GetComponent<UIPanel>();
		manualMode_Tr = transform.Find("ManualModeButton");
		flexMode_Tr = transform.Find("FlexModeButton");
		assemblyMode_Tr = transform.Find("SubmenuButtons").Find("AssemblyModeButton");
		subMeuButtons_Tr = transform.Find("SubmenuButtons");
		coordination_Tr = transform.Find("Coordination");
		coordinationInputFieldX_Tr = coordination_Tr.Find("InputTextField_X");
		coordinationInputFieldY_Tr = coordination_Tr.Find("InputTextField_Y");
		coordinationInputFieldZ_Tr = coordination_Tr.Find("InputTextField_Z");

		uiCamera = UICamera.list[0].GetComponent<Camera>();
		targetCamera = parentViewport.transform.Find("ViewportCamera").GetComponent<Camera>();
		
		coordinationInputX = coordinationInputFieldX_Tr.GetComponent<UIInput>();
		coordinationInputY = coordinationInputFieldY_Tr.GetComponent<UIInput>();
		coordinationInputZ = coordinationInputFieldZ_Tr.GetComponent<UIInput>();
		
		
		centerCube_Tr = mActionPaletteControlTr.Find("CenterCube");
		
		sliderX_Tr = mActionPaletteControlTr.Find("Slider_X");
		sliderY_Tr = mActionPaletteControlTr.Find("Slider_Y");
		sliderZ_Tr = mActionPaletteControlTr.Find("Slider_Z");
		
		circle_Tr = mActionPaletteControlTr.Find("Circle");
		innerCircle_Tr = circle_Tr.Find("InnerCircle");
		
		currentDegreeBar_Tr = mActionPaletteControlTr.Find("CurrentDegree_Bar");
		
		draggingRegionForRotation_Tr = mActionPaletteControlTr.Find("DraggingRegionForRotation");
		draggingRegionForRotation5_Tr = draggingRegionForRotation_Tr.Find("DraggingRegionForRotation 5");
		draggingRegionForRotation45_Tr = draggingRegionForRotation_Tr.Find("DraggingRegionForRotation 22.5");
	}
	
	/// <summary>
	/// Requests a mode for the next Update. The request is consumed once and reset to None.
	/// </summary>
	public ActionPaletteStateT ForceManualModeOnStart { get; set; }
	
	void HandleNavigationForRotation(KeyCode keyCode)
	{
		// Only Escape matters here, and only when no text box has focus: it closes the palette and
		// marks the key handled.
		if( KeyboardShortCutManager.IsFocusInTextBox() ) {return;}
		
		if( keyCode == KeyCode.Escape )
		{
			KeyboardShortCutManager.current.IsKeyHandled = true;
			Destroy();
		}
	}
	
	void HandleNavigationForTranslation(KeyCode keyCode)
	{
		//---guard
		
		if( KeyboardShortCutManager.IsFocusInTextBox() ) {return;}
		// Arrow keys are ignored while typing in a text box or any coordinate field.
		if( coordinationInputX.isSelected ||  coordinationInputY.isSelected ||  coordinationInputZ.isSelected) {return;}
		
		//---업키를 받은 동작
		Vector3 diffPosition = Vector3.zero;
		
		float stepUnit = 4f; // Grid - 1 second - 4 point
		switch(keyCode)
		{
		case KeyCode.RightArrow:
		case KeyCode.LeftArrow:
		{
			// Picks the slider axis most aligned with the camera's right on screen, signed to
			// match it. For components X -0.9, Y 0.1, Z 0.3, X wins with sign -1, so Right moves
			// along -sliderX.up, which appears rightward. Ties go to X, then Y.
			float rightXComponent = Vector3.Dot( ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right, sliderX_Tr.up);
			float rightYComponent = Vector3.Dot( ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right, sliderY_Tr.up);
			float rightZComponent = Vector3.Dot( ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right, sliderZ_Tr.up);
			
			if( Mathf.Abs(rightXComponent) >= Mathf.Abs(rightYComponent) && Mathf.Abs(rightXComponent) >= Mathf.Abs(rightZComponent) )
			{
				diffPosition = sliderX_Tr.up * (rightXComponent / Mathf.Abs(rightXComponent));
			}
			else if( Mathf.Abs(rightYComponent) >= Mathf.Abs(rightXComponent) && Mathf.Abs(rightYComponent) >= Mathf.Abs(rightZComponent) )
			{
				diffPosition = sliderY_Tr.up * (rightYComponent / Mathf.Abs(rightYComponent));
			}
			else
			{
				diffPosition = sliderZ_Tr.up * (rightZComponent / Mathf.Abs(rightZComponent));
			}
			
			diffPosition *= (keyCode == KeyCode.RightArrow) ? 1 : -1;
		}
			break;
		case KeyCode.UpArrow:
		case KeyCode.DownArrow:
		{
			// Same choice against the camera's up for Up and Down.
			float upXComponent = Vector3.Dot( ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.up, sliderX_Tr.up);
			float upYComponent = Vector3.Dot( ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.up, sliderY_Tr.up);
			float upZComponent = Vector3.Dot( ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.up, sliderZ_Tr.up);
			
			if( Mathf.Abs(upXComponent) >= Mathf.Abs(upYComponent) && Mathf.Abs(upXComponent) >= Mathf.Abs(upZComponent) )
			{
				diffPosition = sliderX_Tr.up * (upXComponent / Mathf.Abs(upXComponent));
			}
			else if( Mathf.Abs(upYComponent) >= Mathf.Abs(upXComponent) && Mathf.Abs(upYComponent) >= Mathf.Abs(upZComponent) )
			{
				diffPosition = sliderY_Tr.up * (upYComponent / Mathf.Abs(upYComponent));
			}
			else
			{
				diffPosition = sliderZ_Tr.up * (upZComponent / Mathf.Abs(upZComponent));
			}
			
			diffPosition *= (keyCode == KeyCode.UpArrow) ? 1 : -1;
		}
			break;
		case KeyCode.Escape:
			KeyboardShortCutManager.current.IsKeyHandled = true;
			Destroy();
			return;
		}
		
		// Modifiers are checked in order, so Alt wins: Alt gives a step of 1, Shift 20, Cmd or
		// Ctrl 8, none 4.
		if(KeyboardShortCutManager.IsAlt)
		{
			stepUnit = 1f;
		}
		else if(KeyboardShortCutManager.IsShift)
		{
			stepUnit = 20f;
		}
		else if(KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
		{
			stepUnit = 8f;
		}
		
		// Other keys leave diffPosition at zero, so they are not marked handled and pass on to
		// other handlers.
		if( diffPosition != Vector3.zero )
		{
			targetPosition = targetPosition + diffPosition * stepUnit;
			moveTargetBricks();
			KeyboardShortCutManager.current.IsKeyHandled = true;
		}			
	}
	
	// Use this for initialization
	void Start()
	{
		// Order matters: children are found before listeners and visibility use them, uiPanel
		// exists before UpdateAnchors, and the target is computed before updateLayout positions
		// anything.
		getChildComponents();
		initEventListener();
		updateChildGameObjectState();
		UpdateAnchors();
		if( SelectionManager.Instance.HeaderBrick != null )
		{
			this.targetPosition = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(SelectionManager.Instance.HeaderBrick.getCenter());
			
			this.targetRotation =  Matrix4x4Utility.getQuaternionFromTransformMatrix(SubModelEditingManager.Instance.ParentCombinedTransformMatrix) * SelectionManager.Instance.HeaderBrick.Rotation;
		}
		updateLayout();
		updateCoordinationText();
		
		current = this;
	}

	#region Unity lifecycle
	// Update is called once per frame
	void Update()
	{		
		// Skipped once teardown has begun.
		if (IsDestroyed) { return; }

		// Forced modes are applied here, after Start has fetched the children they need.
		if(ForceManualModeOnStart == ActionPaletteStateT.Rotation)
		{
			OnClickRotationMode(true);
			ForceManualModeOnStart = ActionPaletteStateT.None;
		}
		else if(ForceManualModeOnStart == ActionPaletteStateT.Translation)
		{
			OnClickSlidingMode(true);
			ForceManualModeOnStart = ActionPaletteStateT.None;
		}

		if(SelectionManager.Instance.SelectingCount == 0)
		{
			// An empty selection destroys the panel at frame end, and OnDestroy cleans up. This
			// path neither sets IsDestroyed nor clears current as the static Destroy does.
			GameObject.Destroy(base.gameObject.transform.parent.gameObject);
			return;
		}
		
		updateLayout();
	}
	
	void OnDestroy()
	{
		// Setting None removes both keyboard handlers and raises onStateChanged if a mode was
		// active.
		State = ActionPaletteStateT.None;
		if( MouseCursorManager.Current != null )
		{
			MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
		}
		BelleMex.Instance.onTransformPrimitive -= OnUpdateLDrawPrimitiveTransform;
		SelectionManager.Instance.onChangeHeaderBrick -= OnUpdateHeaderBrick;
		Preferences.Instance.BelleMexConfig.onChangedSnapIn -= handleChangeSnapInUse;
		
		// The world-space control object is not under the panel, so it must be destroyed
		// separately.
		if(mActionPaletteControlTr != null)
		{
			GameObject.Destroy(mActionPaletteControlTr.gameObject);
		}
	}
	
	public static void Destroy()
	{
		if (IsInstantiated)
		{
			// IsDestroyed is set before DestroyImmediate, which runs OnDestroy at once, so Update
			// and updateLayout bail out. current is cleared even when no instance existed.
			current.IsDestroyed = true;
			GameObject.DestroyImmediate(current.transform.parent.gameObject);
		}
		current = null;
	}
	#endregion
}
