/*
 * Orbits a camera around a target point using two angles in radians (theta about world up, fai
 * about the camera's right axis) and a zoom distance from the target. Mouse presses, moves and
 * scrolls arrive through UICamera events. These store a pending rotation (f0Dir) or pan (loc_x,
 * loc_y), or change the distance. setTransform then folds those into the angles and target, clamps
 * the distance, rebuilds the transform and clears the pending values. Callers that only set
 * IsNeedToSetTransform get the rebuild in LateUpdate, after which onSetTransform fires.
 */
using System;
using UnityEngine;

public class OrbitControl : MonoBehaviour
{
	public delegate void VoidDelegate();

	public VoidDelegate onChangePan;

	public VoidDelegate onChangePosition;

	public VoidDelegate onChangeRotation;

	public VoidDelegate onChangeZoom;

	public VoidDelegate onSetTransform;

	public VoidDelegate onApplyOtherControl;

	public VoidDelegate onChangeRotationByMouse;

	public GameObject parentGO;

	public Transform m_subCameraTr;

	/// <summary>
	/// Rotation about world up in radians; mouse rotation in setTransform changes it by one degree
	/// per unit of horizontal delta.
	/// </summary>
	public float theta;

	/// <summary>
	/// Pending pan offsets along the camera's right and up axes; setTransform adds them to
	/// targetPos and then zeroes them.
	/// </summary>
	private float loc_x;

	private float loc_y;

	public bool isViewerMode;

	public const float ZOOM_DISTANCE_MIN = 10f;

	public const float ZOOM_DISTANCE_MAX = 50000f;

	public bool isPressed;

	/// <summary>
	/// Last orientation given to setFromPosByCameraOrientation; reset reapplies it, and any value
	/// other than zero fixes the camera distance in setTransform.
	/// </summary>
	private CameraOrientationT prevOrientation;

	public bool IsOnControlOrbitControl;

	/// <summary>
	/// Recomputed on every setTransform: true when the magnitude of fai is at least π/2, which
	/// skips the final 180-degree roll.
	/// </summary>
	public bool m_isInverted;

	public Vector3 targetPos = default(Vector3);

	/// <summary>
	/// Pending rotation in degrees, x for theta and negated y for fai; zeroed at the end of
	/// setTransform.
	/// </summary>
	private Vector3 f0Dir = Vector3.zero;

	private float zoomDistance = 400f;

	/// <summary>
	/// Rotation about the camera's right axis in radians; setTransform wraps it back between -π and
	/// π.
	/// </summary>
	public float fai = -0.7f;

	private float panWeight = 1f;

	public bool isAllowPanning = true;

	public bool isAllowRotation = true;

	public bool isAllowMoveTargetPos = true;

	/// <summary>
	/// Applied after the min and max clamps, so a value below ZOOM_DISTANCE_MIN wins; the default
	/// leaves only the max in effect.
	/// </summary>
	public float ZOOM_DISTANCE_LIMIT = float.MaxValue;

	public static float ConvertZoomScaleToZoomDistance(float zoomScale)
	{
		// A scale of 0.5 gives 400, the starting zoomDistance.
		return zoomScale * 800f;
	}

	public static float ConvertZoomDistanceToZoomScale(float zoomDist)
	{
		return zoomDist / 800f;
	}

	public Vector3 TargetPos
	{
		get
		{
			return targetPos;
		}
		set
		{
			// Unity's Vector3 equality is approximate, so very small moves neither rebuild the
			// transform nor raise onChangePosition.
			if (value != targetPos)
			{
				targetPos = value;
				setTransform();
				if (onChangePosition != null)
				{
					onChangePosition();
				}
			}
		}
	}

	public float ZoomDistance
	{
		get
		{
			return zoomDistance;
		}
		set
		{
			if (zoomDistance != value)
			{
				// Stored as given, then clamped by setTransform, so setting 5 reads back as at
				// least 10 unless ZOOM_DISTANCE_LIMIT is lower.
				zoomDistance = value;
				setTransform();
				if (onChangeZoom != null)
				{
					onChangeZoom();
				}
			}
		}
	}

	public float ZoomScale
	{
		get
		{
			return zoomDistance / 800f;
		}
		set
		{
			ZoomDistance = value * 800f;
		}
	}

	public void reset(bool onlyAngle = false)
	{
		// With onlyAngle the current zoom and target are kept.
		if (!onlyAngle)
		{
			zoomDistance = 400f;
			targetPos = Vector3.zero;
		}
		theta = 0f;
		fai = -0.7f;
		loc_x = 0f;
		loc_y = 0f;
		panWeight = 1f;
		// Overwrites theta and fai for the listed orientations; for any other value the -0.7
		// default stays. Nothing is rebuilt until LateUpdate, and no zoom or position delegate
		// fires.
		setFromPosByCameraOrientation(prevOrientation);
		IsNeedToSetTransform = true;
	}

	public void setFromPosByCameraOrientation(CameraOrientationT orientationT)
	{
		switch (orientationT)
		{
		case CameraOrientationT.Front:
			theta = 0f;
			fai = 0f;
			break;
		case CameraOrientationT.Back:
			theta = (float)Math.PI;
			fai = 0f;
			break;
		case CameraOrientationT.Left:
			theta = (float)Math.PI / 2f;
			fai = 0f;
			break;
		case CameraOrientationT.Right:
			theta = -(float)Math.PI / 2f;
			fai = 0f;
			break;
		case CameraOrientationT.Top:
			theta = 0f;
			fai = -(float)Math.PI / 2f;
			break;
		case CameraOrientationT.Bottom:
			theta = 0f;
			fai = (float)Math.PI / 2f;
			break;
		}
		prevOrientation = orientationT;
		IsNeedToSetTransform = true;
	}

	private void Start()
	{
		// Removed again in OnDestroy; each handler ignores events that do not concern parentGO.
		UICamera.onPress += OnPress;
		UICamera.onMouseMove += OnMouseMove;
		UICamera.onScroll += OnScroll;
		setTransform();
	}

	private void OnDestroy()
	{
		UICamera.onPress -= OnPress;
		UICamera.onMouseMove -= OnMouseMove;
		UICamera.onScroll -= OnScroll;
	}

	private void OnScroll(GameObject scrolledGO, float delta)
	{
		if (scrolledGO != parentGO)
		{
			return;
		}
		// On macOS the step is a fifth of delta times the distance, at least 0.005 in size: delta
		// 0.1 at distance 400 moves in by 8, to 392. A delta of zero takes the negative branch and
		// moves out by 0.005.
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			float step = delta * 0.2f * zoomDistance;
			step = ((step > 0f) ? Mathf.Max(step, 0.005f) : Mathf.Min(step, -0.005f));
			zoomDistance -= step;
		}
		else
		{
			// Elsewhere delta is a fraction of the distance: 0.1 at 400 gives 360. A delta of 1 or
			// more drives it to zero or below, which setTransform brings back to at least the
			// minimum.
			zoomDistance -= delta * zoomDistance;
		}
		setTransform();
		if (onChangeZoom != null)
		{
			onChangeZoom();
		}
	}

	private void OnPress(GameObject pressedGO, bool isPress)
	{
		// Only presses on parentGO itself update isPressed, which gates OnMouseMove until release.
		if (pressedGO != parentGO)
		{
			return;
		}
		GameObject ancestorGO = pressedGO;
		while (true)
		{
			if (ancestorGO == parentGO)
			{
				isPressed = isPress;
			}
			else
			{
				if (!(ancestorGO.transform.parent == null))
				{
					ancestorGO = ancestorGO.transform.parent.gameObject;
					continue;
				}
			}
			break;
		}
	}

	public void pan(Vector2 delta)
	{
		// Pan speed grows with distance: delta.x 10 at zoom 400 gives 10 * 400 * 0.5 / 800 = 2.5
		// units along the camera's right axis.
		loc_x = delta.x * panWeight * zoomDistance * 0.5f / 800f;
		loc_y = delta.y * panWeight * zoomDistance * 0.5f / 800f;
		setTransform();
		if (onChangePan != null)
		{
			onChangePan();
		}
		if (onChangePosition != null)
		{
			onChangePosition();
		}
		// Also requests a LateUpdate rebuild, which fires onSetTransform.
		IsNeedToSetTransform = true;
	}

	public void OnMouseMove(Vector2 delta)
	{
		// Cleared first so that it ends true only when this move actually rotated or panned.
		IsOnControlOrbitControl = false;
		if (!isPressed)
		{
			return;
		}
		bool hasMoved = false;
		bool hasRotated = false;
		// Rotation uses the right button without Shift or Space, or the left button with Ctrl.
		// When rotation is locked the method returns before setTransform.
		if ((Input.GetMouseButton(1) && !KeyboardShortCutManager.IsShift && !Input.GetKey(KeyCode.Space)) || (Input.GetMouseButton(0) && KeyboardShortCutManager.IsCtrl))
		{
			if (!isAllowRotation)
			{
				ProgressMsg.Show("The viewport rotation lock is on.", 0.3f);
				return;
			}
			// The signs flip here and again for fai in setTransform, so a drag of (dx, dy) changes
			// theta by -dx degrees and fai by dy degrees.
			f0Dir = new Vector3(-delta.x, -delta.y, 0f);
			hasMoved = true;
			hasRotated = true;
		}
		else if (Input.GetMouseButton(2) || ((KeyboardShortCutManager.IsShift || Input.GetKey(KeyCode.Space)) && (Input.GetMouseButton(1) || Input.GetMouseButton(0))) || (isViewerMode && Input.GetMouseButton(0)))
		{
			if (!isAllowPanning)
			{
				return;
			}
			// Pan uses the middle button, Shift or Space with left or right, or the left button
			// alone in viewer mode. The delta is negated compared with pan().
			loc_x = -delta.x * panWeight * zoomDistance * 0.5f / 800f;
			loc_y = -delta.y * panWeight * zoomDistance * 0.5f / 800f;
			hasMoved = true;
			if (onChangePan != null)
			{
				onChangePan();
			}
		}
		// Runs even when no button combination matched, with nothing pending.
		setTransform();
		if (hasRotated)
		{
			if (onChangeRotation != null)
			{
				onChangeRotation();
			}
			if (onChangeRotationByMouse != null)
			{
				onChangeRotationByMouse();
			}
		}
		if (onChangePosition != null && hasMoved)
		{
			onChangePosition();
		}
		IsOnControlOrbitControl = hasMoved;
	}

	private void LateUpdate()
	{
		if (IsNeedToSetTransform)
		{
			// Cleared before the rebuild, so a flag set by an onSetTransform handler is served on
			// the next frame.
			IsNeedToSetTransform = false;
			setTransform();
			if (onSetTransform != null)
			{
				onSetTransform();
			}
		}
	}

	public void apply(OrbitControl other)
	{
		// Copies the angles, distance and target but not pending pan, rotation lock or
		// orientation, and rebuilds at once.
		fai = other.fai;
		zoomDistance = other.zoomDistance;
		theta = other.theta;
		targetPos = other.targetPos;
		setTransform();
		if (onApplyOtherControl != null)
		{
			onApplyOtherControl();
		}
	}

	public bool IsNeedToSetTransform { get; set; }

	public void apply(CameraControlInfo other, bool onlyRotation = false, bool forceToUpdate = false)
	{
		fai = other.fai;
		theta = other.theta;
		isAllowRotation = other.IsAllowRotation;
		if (!onlyRotation)
		{
			// A source distance of zero or less is ignored and the current one kept.
			if (other.zoomDistance > 0f)
			{
				zoomDistance = other.zoomDistance;
			}
			targetPos = other.targetPos;
		}
		// Without forceToUpdate the rebuild waits for LateUpdate, yet onApplyOtherControl still
		// fires now, before the transform changes.
		if (!forceToUpdate)
		{
			IsNeedToSetTransform = true;
		}
		else
		{
			setTransform();
		}
		if (onApplyOtherControl != null)
		{
			onApplyOtherControl();
		}
	}

	public void exportTo(CameraControlInfo cameraInfo)
	{
		// Writes back the four values that apply reads, but not the rotation lock.
		cameraInfo.fai = fai;
		cameraInfo.zoomDistance = zoomDistance;
		cameraInfo.theta = theta;
		cameraInfo.targetPos = targetPos;
	}

	private void setTransform()
	{
		// Example: fai 3.0 plus 0.2 passes π and wraps to about -3.08, whose magnitude is past
		// π/2, so the view counts as inverted.
		fai += -(float)Math.PI / 180f * f0Dir.y;
		if (fai >= (float)Math.PI)
		{
			fai -= (float)Math.PI * 2f;
		}
		else if (fai <= (float)-Math.PI)
		{
			fai += (float)Math.PI * 2f;
		}
		if (Mathf.Abs(fai) >= (float)Math.PI / 2f)
		{
			m_isInverted = true;
		}
		else
		{
			m_isInverted = false;
		}
		theta += (float)Math.PI / 180f * f0Dir.x;
		if (m_isInverted)
		{
			f0Dir.x *= -1f;
		}
		// Zooming in below the minimum moves the pivot instead. A ray from the camera toward the
		// target on the GameWorld, Default and Ignore Raycast layers moves targetPos to the first
		// hit and measures the distance to it.
		if (zoomDistance < ZOOM_DISTANCE_MIN && isAllowMoveTargetPos)
		{
			Ray ray = new Ray(base.transform.position, (targetPos - base.transform.position).normalized);
			RaycastHit hitInfo;
			if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, 1 << LayerMask.NameToLayer("GameWorld") | (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Ignore Raycast"))))
			{
				targetPos = hitInfo.point;
				zoomDistance = (base.transform.position - targetPos).magnitude;
			}
			else
			{
				// With no hit, the segment 500000 units toward the target goes to
				// Viewport_BrickControl.lineToPlaneIntersection with the origin and a downward
				// vector. If the returned point is farPoint itself or within the minimum of the
				// target, only the distance is reset.
				Vector3 farPoint = base.transform.position + (targetPos - base.transform.position).normalized * 500000f;
				bool isIntersecting;
				Vector3 groundPoint = Viewport_BrickControl.lineToPlaneIntersection(Vector3.zero, Vector3.down, base.transform.position, farPoint, out isIntersecting);
				if (groundPoint == farPoint || (groundPoint - targetPos).magnitude < ZOOM_DISTANCE_MIN)
				{
					zoomDistance = ZOOM_DISTANCE_MIN;
				}
				else
				{
					targetPos = groundPoint;
					zoomDistance = (base.transform.position - targetPos).magnitude;
				}
			}
		}
		// Whatever the branch above produced is clamped here, ZOOM_DISTANCE_LIMIT last.
		if (zoomDistance < ZOOM_DISTANCE_MIN)
		{
			zoomDistance = ZOOM_DISTANCE_MIN;
		}
		if (zoomDistance > ZOOM_DISTANCE_MAX)
		{
			zoomDistance = ZOOM_DISTANCE_MAX;
		}
		if (zoomDistance > ZOOM_DISTANCE_LIMIT)
		{
			zoomDistance = ZOOM_DISTANCE_LIMIT;
		}
		Vector3 up = base.transform.up;
		// Uses the camera axes from the previous rebuild, since the transform is reset below.
		Vector3 panOffset = loc_y * up + loc_x * base.transform.right;
		targetPos += panOffset;
		// The camera goes along world forward from the target with its rotation cleared, then
		// swings about the target by theta around world up and by -fai around its own right axis.
		// When prevOrientation's value is not zero, the distance is a fixed 25000 instead of
		// zoomDistance.
		base.transform.position = targetPos + ((prevOrientation != 0) ? 25000f : zoomDistance) * Vector3.forward;
		base.transform.rotation = default(Quaternion);
		base.transform.RotateAround(targetPos, Vector3.up, theta * Mathf.Rad2Deg);
		base.transform.RotateAround(targetPos, base.transform.right, -fai * Mathf.Rad2Deg);
		Vector3 lookUp = Vector3.up;
		int turns = (int)Math.Truncate(fai / ((float)Math.PI * 2f));
		float wrappedFai = fai - (float)turns * ((float)Math.PI * 2f);
		// At fai near ±π/2 the view lines up with world up, which LookAt cannot use, so the up
		// hint becomes the -Z or +Z axis turned by theta. Example: Top sets fai to -π/2 and takes
		// the -Z case.
		if (Vertex.FastApproximately(wrappedFai, (float)(-Math.PI / 2.0), 1E-05f) || Vertex.FastApproximately(wrappedFai, (float)Math.PI * 3f, 1E-05f))
		{
			lookUp = Quaternion.Euler(0f, theta * Mathf.Rad2Deg, 0f) * new Vector3(0f, 0f, -1f);
		}
		else if (Vertex.FastApproximately(wrappedFai, (float)Math.PI / 2f, 1E-05f) || Vertex.FastApproximately(wrappedFai, -(float)Math.PI * 3f, 1E-05f))
		{
			lookUp = Quaternion.Euler(0f, theta * Mathf.Rad2Deg, 0f) * new Vector3(0f, 0f, 1f);
		}
		base.transform.LookAt(targetPos, lookUp);
		if (!m_isInverted)
		{
			base.transform.RotateAround(targetPos, base.transform.forward, 180f);
		}
		// Pending pan and rotation are consumed once; left in place they would be applied again on
		// every later rebuild.
		loc_x = (loc_y = 0f);
		f0Dir.x = 0f;
		f0Dir.y = 0f;
		if (m_subCameraTr != null)
		{
			// A sub-camera, when set, copies the final pose.
			m_subCameraTr.position = base.transform.position;
			m_subCameraTr.rotation = base.transform.rotation;
		}
	}
}
