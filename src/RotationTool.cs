/*
 * Shows an on-screen rotation gizmo for one connectivity point and rotates the currently selected
 * bricks around axes offered as arrows. Each read of Instace builds a new tool: a UI part under
 * the current viewport and a separate world-space control object, with the tool registered in a
 * static list. The static *_Static handlers forward pointer events to each listed tool until one
 * consumes them. A press hit-tests the control object, and a drag on an arrow or on the circle
 * turns mouse motion into a snapped angle and rotates the bricks by the change. Update re-lays out
 * the gizmo every frame from the cached target position and rotation. The confirm button moves
 * between the None and StandByRotation states, and OnDestroy undoes the subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class RotationTool : MonoBehaviour
{
    public delegate void VoidDelegate();
    /// <summary>
    /// Invoked from onClickConfirm, only when confirming from a state other than None.
    /// </summary>
    public static VoidDelegate onConfirmed;

    /// <summary>
    /// None shows only the confirm button, StandByRotation shows the axis arrows and the center
    /// cube, and OnRotation shows the circle, the degree bar, the drag regions and the degree input
    /// field; see updateChildGameObjectState.
    /// </summary>
    public enum RotationToolStateT
    {
        None,
        StandByRotation,
        OnRotation,
    }
    /// <summary>
    /// Every tool created through Instace is added here and removed in OnDestroy, and the static
    /// input forwarders walk it in creation order.
    /// </summary>
    private static List<RotationTool> instanceList = new List<RotationTool>();
    /// <summary>
    /// Set only by DestroyInstancesExcept and cleared by DestroyInstances.
    /// </summary>
    public static RotationTool Current = null;

    private RotationToolStateT state = RotationToolStateT.None;

    /// <summary>
    /// Indexes rotationAxisQuaternionList and rotate_TrList alike; AddRotationAxis appends to both
    /// together, so the same index names the same axis and its arrow.
    /// </summary>
    private int m_rotationAxisIndex = 0; //the index for rotationAxisQuaternionList;
    /// <summary>
    /// One entry per arrow; each is a rotation relative to the target and is combined with
    /// targetRotation at layout time, so the entries do not change when the bricks move.
    /// </summary>
    public List<Quaternion> rotationAxisQuaternionList = new List<Quaternion>(); // -X, Y, Z, rotated based on the target brick quaternion;

    /// <summary>
    /// Set by OnPress when a press hits the control object and cleared on release or at drag end;
    /// the click, drag and mouse-move handlers only act on the gesture while it is true.
    /// </summary>
    private bool mIsOnDrag = false;
    /// <summary>
    /// Recorded at press time and kept for the whole gesture, so drag handlers act on what was
    /// pressed, not on what is under the pointer now.
    /// </summary>
    private Transform mHittedTransform;
    /// <summary>
    /// World point of the press hit; calculateDegreePointPosition measures every drag angle from
    /// this point.
    /// </summary>
    private Vector3 mHitPoint;

    /// <summary>
    /// Taken from the same GameObject in Instace; only consulted when the BelleMex
    /// UseCollisionCheck preference is on.
    /// </summary>
    private CollisionPreventerRotation collisionPreventerRotation;

    /// <summary>
    /// Not a cached singleton: every read instantiates a new tool, so callers must keep the
    /// returned reference and then assign TargetConn.
    /// </summary>
    public static RotationTool Instace
    {
        get
        {
            GameObject rotationToolGo = Instantiate(Resources.Load("RotationTool/Rotation Tool")) as GameObject;
            rotationToolGo.transform.SetParent(ViewportsManager.Instance.CurrentViewport.RotationToolPanelTrs);
            rotationToolGo.transform.localScale = Vector3.one;
            rotationToolGo.transform.position = ViewportsManager.Instance.CurrentViewport.transform.position;
            RotationTool retVal = rotationToolGo.GetComponent<RotationTool>();
            retVal.parentViewport = ViewportsManager.Instance.CurrentViewport;

            retVal.collisionPreventerRotation = rotationToolGo.GetComponent<CollisionPreventerRotation>();
            // Subscribed before Start runs, so recover callbacks can arrive as soon as the
            // preventer is used.
            retVal.collisionPreventerRotation.onRecover += retVal.recoverTargetBricksToAngle;

            GameObject rotationToolControlGo = Instantiate(Resources.Load("RotationTool/Rotation Tool Control")) as GameObject;

            // The control object sits at the scene root, not under the UI part, so OnDestroy has
            // to destroy it on its own; its children are placed with world positions by the layout
            // code.
            rotationToolControlGo.transform.SetParent(null);
            rotationToolControlGo.transform.position = Vector3.one;

            retVal.mRotationToolControlTr = rotationToolControlGo.transform;
            // Registering here is what lets the static input forwarders reach this tool.
            instanceList.Add(retVal);

            return retVal;
        }
    }

    public static bool isInstantiated()
    {
        // True while at least one tool created through Instace has not yet run OnDestroy.
        return !(instanceList.Count == 0);
    }

    public IConnectivity targetConn = null;
    /// <summary>
    /// Each assignment appends an identity axis and a new arrow, so assigning twice leaves two
    /// axes. It then refreshes the cached world position and rotation. Entry 0 is the axis
    /// rotateTargetBricks uses outside OnRotation.
    /// </summary>
    public IConnectivity TargetConn
    {
        get
        {
            return targetConn;
        }
        set
        {
            targetConn = value;
            AddRotationAxis(Quaternion.identity);
            updateTargetPositionNRotation();
        }
    }

    public bool IsOnDrag { get { return mIsOnDrag; } }
    public RotationToolStateT State { get { return state; } }

    /// <summary>
    /// Read by onClickConfirm: when false, confirming from a non-None state destroys every tool;
    /// when true, the tool stays alive in the None state. The value is also passed to
    /// ToolBar_Hinge.
    /// </summary>
    public bool IsReturnToSelectAxisWhenConfirm
    {
        get;set;
    }

    /// <summary>
    /// Snapshot of targetRotation taken at press time; while dragging, repositionRotationGuide
    /// orients the circle from it so the circle stays still while the bricks turn.
    /// </summary>
    public Quaternion initialRotation = Quaternion.identity;
    /// <summary>
    /// World orientation of the target connectivity, rebuilt by updateTargetPositionNRotation.
    /// </summary>
    private Quaternion targetRotation = Quaternion.identity; //cashing rotation
    /// <summary>
    /// World position of the target connectivity; it is the pivot of every guide and is also
    /// shifted by OnDragSlider.
    /// </summary>
    private Vector3 targetPosition = Vector3.zero; //casing position;


    //prevent unnecessary update of rotation tool when code is already in progress
    private Vector3 prevTargetPosition = Vector3.zero;

    /// <summary>
    /// Root of the world-space control object; hittest only accepts colliders under it, which keeps
    /// tools apart when several exist.
    /// </summary>
    public Transform mRotationToolControlTr;
    
    /////////////////////////////// child transforms ///////////////////////////////////
    private List<Transform> rotate_TrList = new List<Transform>();
    /// <summary>
    /// These child references are filled by getChildComponents. Several methods call it when a
    /// field is still null, because the TargetConn setter can run right after Instace and before
    /// Start.
    /// </summary>
    private Transform centerCube_Tr   = null;
    private Transform circle_Tr = null;
    private Transform innerCircle_Tr = null;

    private Transform confirm_Tr = null;

    private Transform currentDegreeBar_Tr = null;
    private Transform draggingRegionForRotation_Tr = null;
    private Transform draggingRegionForRotation5_Tr = null;
    private Transform draggingRegionForRotation45_Tr = null;

    private Transform degreeInputField_Tr = null;

    /////////////////////////////// child components ///////////////////////////////////
    private UIInput rotationDegreeInput;
    private UILabel rotationDegreeLabel;
    public Viewport parentViewport = null;
    private Camera targetCamera = null;
    private Camera uiCamera = null;

    /////////////////////////////// default scales ///////////////////////////////////
    private Vector3 defaultCenterCubeScale = new Vector3(4.0f, 4.0f, 4.0f);
    /// <summary>
    /// These defaults are multiplied by the square root of the zoom distance, so a zoom of 4 gives
    /// a circle scale of 16 and an arrow scale of 2.
    /// </summary>
    private Vector3 defaultRotateArrowScale = new Vector3(1.0f, 1.0f, 1.0f);
    private Vector3 defaultCircleScale = new Vector3(8.0f, 8.0f, 8.0f);
    private Vector3 defaultCurrentDegreeBarScale = new Vector3(0.1f, 0.5f, 3.75f);


    /// <summary>
    /// Snapped angle last applied during the current drag, measured from the drag start; reset to 0
    /// at drag start and at drag end.
    /// </summary>
    private float draggingDegree = 0;
    /// <summary>
    /// Correction added up from collision recover callbacks, kept in (-180, 180] and added to each
    /// raw drag angle; reset only at drag start.
    /// </summary>
    private float recoverOffset = 0;

    /// <summary>
    /// Snap step in degrees for drag rotation, set by OnMouseMove from the hovered region: 1, 5 or
    /// 90, and 0.1 when no region is hovered.
    /// </summary>
    private float rotationUnitByDragging = 1.0f;

    #region materials
    /// <summary>
    /// Each material is loaded from Resources on first use and cached; if the load returns null,
    /// the next access tries again.
    /// </summary>
    private Material mCircleDefaultMaterial;
    private Material CircleDefaultMaterial
    {
        get
        {
            if (mCircleDefaultMaterial == null)
            {
                mCircleDefaultMaterial = Resources.Load("ActionPalette/CircleMaterial") as Material;
            }
            return mCircleDefaultMaterial;
        }
    }
    private Material mCircleHoverMaterial;
    private Material CircleHoverMaterial
    {
        get
        {
            if (mCircleHoverMaterial == null)
            {
                mCircleHoverMaterial = Resources.Load("ActionPalette/CircleMaterial_Hover") as Material;
            }
            return mCircleHoverMaterial;
        }
    }


    private Material mInnerCircleDefaultMaterial;
    private Material InnerCircleDefaultMaterial
    {
        get
        {
            if (mInnerCircleDefaultMaterial == null)
            {
                mInnerCircleDefaultMaterial = Resources.Load("ActionPalette/InnerCircleMaterial") as Material;
            }
            return mInnerCircleDefaultMaterial;
        }
    }
    private Material mInnerCircleHoverMaterial;
    private Material InnerCircleHoverMaterial
    {
        get
        {
            if (mInnerCircleHoverMaterial == null)
            {
                mInnerCircleHoverMaterial = Resources.Load("ActionPalette/InnerCircleMaterial_Hover") as Material;
            }
            return mInnerCircleHoverMaterial;
        }
    }
    private Material mDegreePointDefaultMaterial;
    private Material DegreePointDefaultMaterial
    {
        get
        {
            if (mDegreePointDefaultMaterial == null)
            {
                mDegreePointDefaultMaterial = Resources.Load("ActionPalette/DegreePointMaterial") as Material;
            }
            return mDegreePointDefaultMaterial;
        }
    }
    private Material mDegreePointHoverMaterial;
    private Material DegreePointHoverMaterial
    {
        get
        {
            if (mDegreePointHoverMaterial == null)
            {
                mDegreePointHoverMaterial = Resources.Load("ActionPalette/DegreePointHoverMaterial") as Material;
            }
            return mDegreePointHoverMaterial;
        }
    }


    private Material mRotateArrowDefaultMaterial;
    private Material RotateArrowDefaultMaterial
    {
        get
        {
            if (mRotateArrowDefaultMaterial == null)
            {
                mRotateArrowDefaultMaterial = Resources.Load("ActionPalette/RotateArrowMaterial") as Material;
            }
            return mRotateArrowDefaultMaterial;
        }
    }
    private Material mRotateArrowHoverMaterial;
    private Material RotateArrowHoverMaterial
    {
        get
        {
            if (mRotateArrowHoverMaterial == null)
            {
                mRotateArrowHoverMaterial = Resources.Load("ActionPalette/RotateArrowMaterial_Hover") as Material;
            }
            return mRotateArrowHoverMaterial;
        }
    }


    private Material mRotateArrowBorderDefaultMaterial;

    private Material RotateArrowBorderDefaultMaterial
    {
        get
        {
            if (mRotateArrowBorderDefaultMaterial == null)
            {
                mRotateArrowBorderDefaultMaterial = Resources.Load("ActionPalette/RotateArrowBorderMaterial") as Material;
            }
            return mRotateArrowBorderDefaultMaterial;

        }
    }
    private Material mRotateArrowBorderHoverMaterial;
    private Material RotateArrowBorderHoverMaterial
    {
        get
        {
            if (mRotateArrowBorderHoverMaterial == null)
            {
                mRotateArrowBorderHoverMaterial = Resources.Load("ActionPalette/RotateArrowBorderMaterial_Hover") as Material;
            }
            return mRotateArrowBorderHoverMaterial;

        }
    }
    #endregion

    /// <summary>
    /// Last transform seen by OnMouseMove, so that an arrow's hover material can be reset when the
    /// pointer leaves it.
    /// </summary>
    private Transform prevHoveredTransform = null;

    /// <summary>
    /// All static forwarders follow this pattern: instances are asked in creation order, and the
    /// first one that returns true stops the loop, so only one tool handles each event.
    /// </summary>
    public static bool OnPress_Static(bool isDown)
    {
        foreach (RotationTool rotationTool in instanceList)
        {
            if (rotationTool.OnPress(isDown))
            {
                return true;
            }
        }
        return false;
    }

    public static bool OnClick_Static()
    {
        foreach (RotationTool rotationTool in instanceList)
        {
            if( rotationTool.OnClick())
            {
                return true;
            }
        }
        return false;
    }

    public static bool OnDragStart_Static()
    {
        foreach (RotationTool rotationTool in instanceList)
        {
            if (rotationTool.OnDragStart())
            {
                return true;
            }
        }
        return false;
    }

    public static bool OnDrag_Static(Vector2 delta)
    {
        foreach (RotationTool rotationTool in instanceList)
        {
            if (rotationTool.OnDrag(delta))
            {
                return true;
            }
        }
        return false;
    }

    public static bool OnDragEnd_Static()
    {
        foreach (RotationTool rotationTool in instanceList)
        {
            if (rotationTool.OnDragEnd())
            {
                return true;
            }
        }
        return false;
    }

    public static bool OnMouseMove_Static()
    {
        foreach (RotationTool rotationTool in instanceList)
        {
            if (rotationTool.OnMouseMove())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Destroy is deferred until the end of the frame, so OnDestroy has not yet removed anything
    /// from instanceList while this loop runs over it.
    /// </summary>
    public static void DestroyInstancesExcept(RotationTool rotationTool)
    {
        foreach (RotationTool rt in instanceList)
        {
            if (rt == rotationTool)
            {
                continue;
            }
            Destroy(rt.gameObject);
        }
        Current = rotationTool;
    }

    public static void DestroyInstances()
    {

        // DestroyImmediate runs OnDestroy at once, and OnDestroy removes the tool from
        // instanceList, so the loop must walk a copy.
        List<RotationTool> temporalList = new List<RotationTool>(instanceList);
        foreach (RotationTool rt in temporalList)
        {
            DestroyImmediate(rt.gameObject);
        }
        Current = null;
    }

    /// <summary>
    /// Keeps both lists the same length and order. It needs parentViewport and
    /// mRotationToolControlTr already set, because the lazy getChildComponents call uses them.
    /// </summary>
    public void AddRotationAxis(Quaternion quat)
    {
        rotationAxisQuaternionList.Add(quat);

        if (circle_Tr == null)
        {
           getChildComponents();
        }

        Transform arrowTr = (Instantiate(Resources.Load("RotationTool/RotationArrow")) as GameObject).transform;

        arrowTr.SetParent(mRotationToolControlTr);
        rotate_TrList.Add(arrowTr);

    }

    /// <summary>
    /// Places the center cube and the drag region at the target and scales them by the square root
    /// of the zoom distance, so the gizmo grows more slowly than the distance.
    /// </summary>
    public void repositionTranslationGuide(float zoomDistance)
    {
        if (circle_Tr == null)
        {
            getChildComponents();
        }
        centerCube_Tr.localScale = defaultCenterCubeScale * Mathf.Sqrt(zoomDistance);
        centerCube_Tr.position = targetPosition;
        centerCube_Tr.localRotation = targetRotation;


        draggingRegionForRotation_Tr.position = targetPosition;
        draggingRegionForRotation_Tr.localScale = defaultCircleScale * Mathf.Sqrt(zoomDistance);

        // The target is projected to the screen through the viewport camera and back into the
        // world through the UI camera. Setting z to 0 keeps the confirm button on the UI plane.
        Vector3 confirmTrPosition = uiCamera.ScreenToWorldPoint(targetCamera.WorldToScreenPoint(targetPosition));
        confirmTrPosition.z = 0;
        confirm_Tr.position = confirmTrPosition;

        repositionRotateArrow(zoomDistance);
    }

    /// <summary>
    /// Each arrow gets the target rotation times its axis times a 90-degree turn about Y. It is
    /// placed 25 units behind the target along that rotation, a fixed distance that does not grow
    /// with zoom.
    /// </summary>
    private void repositionRotateArrow(float zoomDistance)
    {
        Vector3 scaleToLocalScale = defaultRotateArrowScale * Mathf.Sqrt(zoomDistance);
        foreach (Transform rotateTr in rotate_TrList)
        {
            rotateTr.localScale = scaleToLocalScale;
        }

        int distance = 25;

        for (int i = 0; i < rotate_TrList.Count; ++i)
        {
            rotate_TrList[i].localRotation = targetRotation * rotationAxisQuaternionList[i] * Quaternion.Euler(Vector3.up * 90);
            rotate_TrList[i].position = targetPosition + (targetRotation * rotationAxisQuaternionList[i] * Quaternion.Euler(Vector3.up * 90) * Vector3.back * distance);
        }
    }

    /// <summary>
    /// While dragging, the circle follows initialRotation so it stays put. The degree bar follows
    /// the live targetRotation, so it sweeps around the circle as the bricks turn.
    /// </summary>
    public void repositionRotationGuide(float zoomDistance)
    {
        circle_Tr.position = targetPosition;
        circle_Tr.localScale = defaultCircleScale * Mathf.Sqrt(zoomDistance);

        draggingRegionForRotation_Tr.position = targetPosition;
        draggingRegionForRotation_Tr.localScale = defaultCircleScale * Mathf.Sqrt(zoomDistance);

        Quaternion rotationToAppyOnCircleTr;
        if (this.IsOnDrag)
        {
            rotationToAppyOnCircleTr = initialRotation;
        }
        else
        {
            rotationToAppyOnCircleTr = targetRotation;
        }

        currentDegreeBar_Tr.localScale = defaultCurrentDegreeBarScale * Mathf.Sqrt(zoomDistance);


       if ( state == RotationToolStateT.OnRotation)
       {
            circle_Tr.localRotation = rotationToAppyOnCircleTr * rotationAxisQuaternionList[m_rotationAxisIndex] * Quaternion.Euler(Vector3.up * 90);

            currentDegreeBar_Tr.localRotation = targetRotation * rotationAxisQuaternionList[m_rotationAxisIndex] * Quaternion.Euler(Vector3.up * -90);
            // The bar is pushed out from the center by five times its depth scale; at zoom 1 that
            // is 3.75 * 5 = 18.75 units.
            currentDegreeBar_Tr.position = targetPosition + currentDegreeBar_Tr.localRotation * Vector3.forward * currentDegreeBar_Tr.localScale.z * 5;
        }

        // The drag region copies the circle's orientation, so its collider lies in the same plane
        // the drag angle is measured in.
        draggingRegionForRotation_Tr.localRotation = circle_Tr.localRotation;

        repositionRotateArrow(zoomDistance);
    }

    /// <summary>
    /// Runs every frame from Update and at drag start. With a perspective camera, zoom is the
    /// target's screen-space depth divided by 550, so a depth of 1100 gives 2 and a scale factor of
    /// about 1.41. With an orthographic camera, zoom is the orthographic size divided by 100.
    /// Values below 1 become 1.
    /// </summary>
    private void updateLayout()
    {
        if (targetCamera == null)
        {
            getChildComponents();
        }

        float zoomDistance = targetCamera.WorldToScreenPoint(targetPosition).z/550.0f;
        if (targetCamera.orthographic)
        {
            zoomDistance = targetCamera.orthographicSize / 100;
        }
        if (zoomDistance < 1.0f)
        {
            zoomDistance = 1.0f;
        }
        if (targetCamera != null)
        {
            repositionTranslationGuide(zoomDistance);
            if (state == RotationToolStateT.OnRotation)
            {
                repositionRotationGuide(zoomDistance);
            }
        }
    }

    /// <summary>
    /// The label is left alone while the input field is selected, so the refresh does not overwrite
    /// what the user is typing. The text has two decimals followed by a backtick.
    /// </summary>
    private void updateRotationDegreeText()
    {
        if (rotationDegreeLabel == null)
        {
            getChildComponents();
        }
        float degree = extractDegree();

        if (!rotationDegreeInput.isSelected)
        {
            rotationDegreeLabel.text = string.Format("{0:f2}`", degree);
        }
    }

    /// <summary>
    /// Measures the target's current turn about the selected axis. The local direction and front
    /// vectors are rotated by the axis entry and carried into world space by the part matrix.
    /// intermediateRotation lines up the direction vectors, and finalRotation is the twist still
    /// needed to line up the front vectors. ToAngleAxis gives 0 to 360 degrees; if its axis points
    /// against the world direction, the angle is flipped, so 90 degrees about the reversed axis
    /// reads as 270.
    /// </summary>
    private float extractDegree()
    {
        Vector3 axisVector;

        float degree = 0;
        Quaternion intermediateRotation = Quaternion.identity;
        Quaternion finalRotation = Quaternion.identity;


        Vector3 rotatedLocalDirectionVector = rotationAxisQuaternionList[m_rotationAxisIndex] * targetConn.LocalDirectionVector;
        Vector3 finalDirectionVector = targetConn.ParentPart.TransformMatrix.MultiplyVector(rotatedLocalDirectionVector); //already normalized
        Vector3 rotatedLocalFrontDirectionVector = rotationAxisQuaternionList[m_rotationAxisIndex] * targetConn.LocalFrontDirectionVector;
        Vector3 finalFrontDirectionVector = targetConn.ParentPart.TransformMatrix.MultiplyVector(rotatedLocalFrontDirectionVector); //already normalized
        intermediateRotation = Quaternion.FromToRotation(rotatedLocalDirectionVector, finalDirectionVector);
        finalRotation = Quaternion.FromToRotation(intermediateRotation * rotatedLocalFrontDirectionVector, finalFrontDirectionVector);

        finalRotation.ToAngleAxis(out degree, out axisVector);

        if (Vector3.Dot(axisVector, finalDirectionVector) < 0)
        {
            degree = 360 - degree;
        }
        return degree;


    }

    /// <summary>
    /// Sets child visibility for the current state; the child transforms must already be resolved.
    /// </summary>
    private void updateChildGameObjectState()
    {
        switch (state)
        {
            case RotationToolStateT.None:
                {
                    centerCube_Tr.gameObject.SetActive(false);
                    confirm_Tr.gameObject.SetActive(true);
                    confirm_Tr.GetComponent<UISprite>().spriteName = "hinge-pivot-hover";

                    confirm_Tr.gameObject.SetActive(true);

                    degreeInputField_Tr.gameObject.SetActive(false);

                    circle_Tr.gameObject.SetActive(false);
                    currentDegreeBar_Tr.gameObject.SetActive(false);

                    draggingRegionForRotation_Tr.gameObject.SetActive(false);
                    draggingRegionForRotation5_Tr.gameObject.SetActive(false);
                    draggingRegionForRotation45_Tr.gameObject.SetActive(false);

                    foreach (Transform rotateTr in rotate_TrList)
                    {
                        rotateTr.gameObject.SetActive(false);
                    }

                    break;
                }
            case RotationToolStateT.StandByRotation:
                {
                    centerCube_Tr.gameObject.SetActive(true);
                    confirm_Tr.gameObject.SetActive(false);
                    confirm_Tr.GetComponent<UISprite>().spriteName = "confirm-hover 24";

                    degreeInputField_Tr.gameObject.SetActive(false);

                    circle_Tr.gameObject.SetActive(false);
                    currentDegreeBar_Tr.gameObject.SetActive(false);

                    draggingRegionForRotation_Tr.gameObject.SetActive(false);
                    draggingRegionForRotation5_Tr.gameObject.SetActive(false);
                    draggingRegionForRotation45_Tr.gameObject.SetActive(false);

                    foreach (Transform rotateTr in rotate_TrList)
                    {
                        rotateTr.gameObject.SetActive(true);
                    }

                    break;
                }
            case RotationToolStateT.OnRotation:
                {
                    centerCube_Tr.gameObject.SetActive(true);
                    confirm_Tr.gameObject.SetActive(false);

                    degreeInputField_Tr.gameObject.SetActive(true);

                    circle_Tr.gameObject.SetActive(true);
                    currentDegreeBar_Tr.gameObject.SetActive(true);

                    draggingRegionForRotation_Tr.gameObject.SetActive(true);
                    draggingRegionForRotation5_Tr.gameObject.SetActive(true);
                    draggingRegionForRotation45_Tr.gameObject.SetActive(true);

                    foreach (Transform rotateTr in rotate_TrList)
                    {
                        rotateTr.gameObject.SetActive(false);
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// Intersects the line from lineFrom through lineTo with the plane through pOrigin with normal
    /// pn. The parameter is s = -(pn·w)/(pn·u), and lineTo is returned when the line is nearly
    /// parallel (|D| &lt; 0.0001) or the hit lies behind lineFrom. s is not capped at 1, so points
    /// beyond lineTo count. Example: plane z = 0, normal (0,0,1), from (0,0,10) to (1,0,5): D = -5,
    /// N = -10, s = 2, result (2,0,0).
    /// </summary>
    private Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
    {
        Vector3 intersection;
        Vector3 u = lineTo - lineFrom;
        Vector3 w = lineFrom - pOrigin;

        float D = Vector3.Dot(pn, u);
        float N = -Vector3.Dot(pn, w);

        if (Mathf.Abs(D) < 0.0001f)
        {         // segment is parallel to plane
            return lineTo;
        }
        // they are not parallel
        // compute intersect param

        float sI = N / D;
        if (sI < 0)
        {
            return lineTo;
        }

        intersection = lineFrom + sI * u;                   // compute segment intersect point

        return intersection;
    }

    /// <summary>
    /// Converts the world targetPosition back into parent space with the inverse combined matrix
    /// and passes false; confirmUpdateTargetBricks passes true.
    /// </summary>
    private void moveTargetBricks()
    {
        LDrawPart headerPart = SelectionManager.Instance.HeaderBrick;
        BelleMexWrapper.Instance.translateSelectingBricks(headerPart,SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(targetPosition), false);
    }

    /// <summary>
    /// Callback from the collision preventer. The step from the current draggingDegree to angle is
    /// wrapped to be non-negative, so angle 10 with draggingDegree 30 gives -20, then 340. The
    /// offset is added up and kept in (-180, 180] before the bricks turn.
    /// </summary>
    private void recoverTargetBricksToAngle(float angle, float recoverOffsetToAdd)
    {
        float otherAngle = angle - draggingDegree;
        if (otherAngle < 0)
        {
            otherAngle += 360;
        }

        recoverOffset += recoverOffsetToAdd;

        while (recoverOffset > 180)
        {
            recoverOffset -= 360;
        }
        while (recoverOffset <= -180)
        {
            recoverOffset += 360;
        }
        draggingDegree = angle;
        rotateTargetBricks(otherAngle);
    }

    public void rotateTargetBricks(float degree)
    {
        targetConn.updateConnectivityOrientationInfo();
        // In OnRotation the axis is the circle's up vector, which was set for the chosen arrow by
        // the layout. Otherwise the axis is derived from entry 0, the path arrow keys use when
        // there is a single axis.
        Vector3 rotationAxis = circle_Tr.up;
        if (this.state != RotationToolStateT.OnRotation) //Initial state..
        {
            rotationAxis = targetRotation * rotationAxisQuaternionList[0] * Quaternion.Euler(Vector3.up * 90) * Vector3.up;
        }

        Matrix4x4 parentMatrixInverse = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse;

        // The axis goes into parent space, the pivot is the connectivity position, and the degree
        // is negated before the bricks are rotated, so callers pass angles with the opposite sign.
        BelleMexWrapper.Instance.rotateBricks(SelectionManager.Instance.SelectingList, parentMatrixInverse.MultiplyVector(rotationAxis), -degree, targetConn.Position, false);

        updateRotationDegreeText();
    }

    /// <summary>
    /// Casts a ray from the viewport camera through the mouse against the ActionPalette layer only.
    /// Physics.Raycast returns the nearest hit, and a hit outside this tool's control root yields
    /// null and a zero point.
    /// </summary>
    private Transform hittest(out Vector3 hitPoint)
    {
        Ray hitCheckRay = targetCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit rayhit;
        if (Physics.Raycast(hitCheckRay, out rayhit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("ActionPalette")))
        {
            Transform hittedTransform = rayhit.collider.transform;
            hitPoint = rayhit.point;
            if (hittedTransform.IsChildOf(mRotationToolControlTr))
            {
                return hittedTransform;
            }
        }

        hitPoint = Vector3.zero;
        return null;

    }

    private void confirmUpdateTargetBricks()
    {
        LDrawPart headerPart = SelectionManager.Instance.HeaderBrick;
        // Passes the header brick's own matrix with true. Selection initial transforms are then
        // refreshed, so the next drag starts from the committed pose.
        BelleMexWrapper.Instance.translateSelectingBricks(headerPart, headerPart.TransformMatrix, true);
        SelectionManager.Instance.updateInitialTransform();
    }

    private Vector3 getWorldPositionOnPlane(Vector3 screenPosition, float z)
    {
        Ray ray = targetCamera.ScreenPointToRay(screenPosition);
        // The plane faces the camera and passes through (0,0,z); only the z of the given point
        // matters.
        Plane plane = new Plane(targetCamera.transform.forward, new Vector3(0, 0, z));
        float dis;
        plane.Raycast(ray, out dis);
        return ray.GetPoint(dis);
    }

    /// <summary>
    /// Projects the mouse point and the slider onto the camera-facing plane through the target,
    /// along lines from the camera. The distance is the mouse vector's component along the slider
    /// direction minus the slider's own distance: with a slider 10 units out and a mouse projection
    /// 14 units along it, the target moves 4 units toward the slider. A zero-length vector makes
    /// Acos yield NaN, and then the slider position is returned.
    /// </summary>
    private Vector3 getTargetPositionByDrag(Transform sliderTr)
    {
        //calculate projected target point on the plane
        Vector3 p1 = targetPosition;
        Vector3 cameraPosition = targetCamera.transform.position;
        float planeZ = (targetPosition + targetCamera.transform.forward * 10000).z;
        Vector3 mousePointOnPlane = getWorldPositionOnPlane(Input.mousePosition, planeZ);
        Vector3 projectedMousePointOnPlane = lineToPlaneIntersection(p1, targetCamera.transform.forward, cameraPosition, mousePointOnPlane);
        Vector3 projectedSliderPointOnPlane = lineToPlaneIntersection(p1, targetCamera.transform.forward, cameraPosition, sliderTr.position);
        Vector3 v1 = projectedMousePointOnPlane - p1, v2 = projectedSliderPointOnPlane - p1;
        float angle = Mathf.Acos(Vector3.Dot(v1, v2) / v1.magnitude / v2.magnitude);
        float distance = v1.magnitude * Mathf.Cos(angle) - v2.magnitude;

        Vector3 retval = targetPosition + (sliderTr.position - p1).normalized * distance;
        if (float.IsNaN(retval.x) || float.IsNaN(retval.y) || float.IsNaN(retval.z))
        {
            retval = sliderTr.position;
        }
        return retval;
    }

    
    private void OnDragSliderStart(Transform targetSlider)
    {
        prevTargetPosition = getTargetPositionByDrag(targetSlider);
    }

    /// <summary>
    /// Only the change since the previous call is applied, so the gap between the grab point and
    /// the slider at drag start does not make the target jump.
    /// </summary>
    private void OnDragSlider(Transform targetSlider)
    {
        Vector3 currentPosition = getTargetPositionByDrag(targetSlider);
        targetPosition += currentPosition - prevTargetPosition;
        prevTargetPosition = currentPosition;
        moveTargetBricks();
    }

    private void OnDegreeTextFieldChanged()
    {
        float inputDegree = 0;
        try
        {
            if (state == RotationToolStateT.OnRotation)
            {
                inputDegree = float.Parse(rotationDegreeLabel.text);
                // rotateTargetBricks negates its argument, so the bricks turn by input minus
                // current angle and end at the typed angle. Each change is committed at once.
                rotateTargetBricks(-inputDegree + extractDegree());
                confirmUpdateTargetBricks();
            }
        }
        catch
        {
            inputDegree = 0;
            rotateTargetBricks(extractDegree());
            confirmUpdateTargetBricks();
        }
    }

    private void OnDragStartCurrentDegreePoint()
    {
        draggingDegree = 0;
        recoverOffset = 0;
    }


    /// <summary>
    /// Commits the pose reached by the drag; recoverOffset is left as is until the next drag start.
    /// </summary>
    private void OnDragEndCurrentDegreePoint()
    {
        draggingDegree = 0;
        updateRotationDegreeText();
        confirmUpdateTargetBricks();
    }

    /// <summary>
    /// The angle comes from the current mouse position, not from delta, and the success result is
    /// ignored.
    /// </summary>
    private void OnDragCurrentDegreePoint(Vector2 delta)
    {
        bool result = calculateDegreePointPosition();
    }

    /// <summary>
    /// Projects the mouse and the press point onto the circle plane along camera rays. Ray origins
    /// come from ScreenPointToRay, so orthographic cameras work too. The angle between the two
    /// directions from the center is signed by the cross product with the circle normal, shifted by
    /// recoverOffset and wrapped into (-180, 180]. If a projection lands on the center the result
    /// is NaN, nothing rotates, and the method returns false.
    /// </summary>
    private bool calculateDegreePointPosition()
    {
        Vector3 p1 = targetPosition;
        Vector3 j = circle_Tr.up;

        Vector3 mousePointOnPlane = getWorldPositionOnPlane(Input.mousePosition, p1.z);
        Vector3 cameraPosition = targetCamera.ScreenPointToRay(Input.mousePosition).origin;

        Vector3 projectionDegreePoint = lineToPlaneIntersection(p1, j, cameraPosition, mousePointOnPlane);
        Vector3 originalPlusDegreePoint = lineToPlaneIntersection(p1, j, targetCamera.ScreenPointToRay(targetCamera.WorldToScreenPoint(mHitPoint)).origin, mHitPoint);

        Vector3 v = projectionDegreePoint - p1;
        v.Normalize();
        Vector3 u = originalPlusDegreePoint - p1;
        u.Normalize();
        float d = Mathf.Acos(Vector3.Dot(u, v));
        float prevDegree = Mathf.Rad2Deg * d;
        if (Vector3.Dot(Vector3.Cross(v, u), j) < 0)
        {
            prevDegree *= -1;
        }
        prevDegree += recoverOffset;
        while (prevDegree > 180)
        {
            prevDegree -= 360;
        }
        while (prevDegree <= -180)
        {
            prevDegree += 360;
        }
        if (float.IsNaN(prevDegree))
        {
            return false;
        }
        // Rounds to the snap step: with step 5, a raw 37.3 gives Round(7.46) * 5 = 35 and dif =
        // -2.3.
        float dif = Mathf.Round(prevDegree / rotationUnitByDragging) * rotationUnitByDragging - prevDegree;
        float currentDegree = prevDegree + dif;
        //calculate degree difference

        float otherAngle = prevDegree - draggingDegree + dif; //이전 위치로 부터

        // The step from the last applied angle is wrapped to be non-negative. From 40 to 35 the
        // step is -5, which becomes 355, the same turn.
        if (otherAngle < 0)
        {
            otherAngle += 360;
        }
        if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
        {
            // With collision checking on, the rotation and the new draggingDegree are applied only
            // when the preventer accepts the snapped angle.
            if (collisionPreventerRotation.dragProcess(currentDegree))
            {
                rotateTargetBricks(otherAngle);
                draggingDegree = currentDegree;
            }
        }
        else
        {
            rotateTargetBricks(otherAngle);
            draggingDegree = currentDegree;
        }

        updateRotationDegreeText();
        return true;
    }

    /// <summary>
    /// Returns true whenever the last press hit the control, which ends the static loop. A hit on a
    /// drag region does nothing. A hit on an arrow selects that axis and enters OnRotation. Any
    /// other hit resets the previously hovered renderer to the degree point material.
    /// </summary>
    public bool OnClick()
    {
        if (mHittedTransform == null) { return false; }

        if (mHittedTransform == draggingRegionForRotation_Tr ||
            mHittedTransform == draggingRegionForRotation5_Tr ||
            mHittedTransform == draggingRegionForRotation45_Tr)
        {
        }
        else if (rotate_TrList.Contains(mHittedTransform))
        {
            state = RotationToolStateT.OnRotation;
            m_rotationAxisIndex = rotate_TrList.IndexOf(mHittedTransform);
            updateChildGameObjectState();
        }
        else
        {
            if (prevHoveredTransform != null && prevHoveredTransform.GetComponent<MeshRenderer>() != null)
            {
                prevHoveredTransform.GetComponent<MeshRenderer>().material = DegreePointDefaultMaterial;
            }
        }
        return true;
    }

    /// <summary>
    /// On press, hit-tests and, on a hit, starts the gesture and snapshots the rotation. A release
    /// always returns false, so it is never consumed, and mHittedTransform keeps its value after
    /// release.
    /// </summary>
    public bool OnPress(bool isDown)
    {
        if (isDown)
        {
            mHittedTransform = hittest(out mHitPoint);
            if (mHittedTransform != null)
            {
                mIsOnDrag = true;
                initialRotation = targetRotation;
                return true;
            }
        }
        else
        {
            mIsOnDrag = false;
        }
        return false;
    }

    /// <summary>
    /// Consumes the event whenever a gesture is active. On an arrow, the axis switches and
    /// updateLayout runs first, so circle_Tr.up already points along the new axis when the first
    /// drag step reads it. Both branches restart angle tracking from 0.
    /// </summary>
    public bool OnDragStart()
    {
        if (mIsOnDrag)
        {
            if (mHittedTransform == draggingRegionForRotation_Tr ||
            mHittedTransform == draggingRegionForRotation5_Tr ||
            mHittedTransform == draggingRegionForRotation45_Tr)
            {
                OnDragStartCurrentDegreePoint();
                if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
                {
                    collisionPreventerRotation.dragStart(draggingDegree, targetPosition);
                }
            }
            else if (rotate_TrList.Contains(mHittedTransform))
            {
                state = RotationToolStateT.OnRotation;
                m_rotationAxisIndex = rotate_TrList.IndexOf(mHittedTransform);
                updateLayout();
                updateChildGameObjectState();
                OnDragStartCurrentDegreePoint();
                if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
                {
                    collisionPreventerRotation.dragStart(draggingDegree, targetPosition);
                }
            }

            return true;
        }
        return false;

    }
    /// <summary>
    /// Arrow drags and region drags take the same path; any other pressed part is consumed without
    /// effect.
    /// </summary>
    public bool OnDrag(Vector2 delta)
    {

        if (mIsOnDrag)
        {
            if (rotate_TrList.Contains(mHittedTransform))
            {
                OnDragCurrentDegreePoint(delta);
            }
            else if (mHittedTransform == draggingRegionForRotation_Tr ||
                mHittedTransform == draggingRegionForRotation5_Tr ||
                mHittedTransform == draggingRegionForRotation45_Tr)
            {
                OnDragCurrentDegreePoint(delta);
            }

            return true;
        }

        return false;

    }

    /// <summary>
    /// A rotation drag ends in StandByRotation with the arrows shown again, and the result is
    /// committed. The gesture flag is cleared in every case.
    /// </summary>
    public bool OnDragEnd()
    {
        if (mIsOnDrag)
        {
            if (rotate_TrList.Contains(mHittedTransform) ||
                mHittedTransform == draggingRegionForRotation_Tr ||
                mHittedTransform == draggingRegionForRotation5_Tr ||
                mHittedTransform == draggingRegionForRotation45_Tr)
            {
                state = RotationToolStateT.StandByRotation;
                updateChildGameObjectState();
                OnDragEndCurrentDegreePoint();
                if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
                {
                    collisionPreventerRotation.dragEnd();
                }
            }
            mIsOnDrag = false;
            return true;
        }
        else
        {
            return false;
        }
    }

    // This function hardly depends on LDraw data structure.
    // May convert into events in the furture.
    private void OnUpdateLDrawPrimitiveTransform(LDrawPrimitive primitive)
    {
        // Refreshes the cache whichever primitive changed.
        updateTargetPositionNRotation();
    }

    /// <summary>
    /// Both branches compute the same values. The position is always mapped through the parent
    /// combined matrix. The rotation includes that matrix only while a submodel or assembly is
    /// being edited.
    /// </summary>
    public void updateTargetPositionNRotation()
    {
        if (targetConn is MatrixItem)
        {
            MatrixItem mat = targetConn as MatrixItem;
            mat.updateConnectivityOrientationInfo();
            targetPosition = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(mat.Position);
            Matrix4x4 matForRotation = Matrix4x4.identity;
            if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
            {
                matForRotation = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * mat.ParentPart.TransformMatrix * mat.TransformMatrix;
            }
            else
            {
                matForRotation = mat.ParentPart.TransformMatrix * mat.TransformMatrix;
            }
            targetRotation = Matrix4x4Utility.getQuaternionFromTransformMatrix(matForRotation);
        }
        else
        {
            targetConn.updateConnectivityOrientationInfo();
            targetPosition = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(targetConn.Position);
            Matrix4x4 matForRotation = Matrix4x4.identity;
            if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
            {
                matForRotation = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * targetConn.ParentPart.TransformMatrix * targetConn.TransformMatrix;
            }
            else
            {
                matForRotation = targetConn.ParentPart.TransformMatrix * targetConn.TransformMatrix;
            }
            targetRotation = Matrix4x4Utility.getQuaternionFromTransformMatrix(matForRotation);
        }
    }



    // Hittest
    public bool OnMouseMove()
    {
        Vector3 hitPoint;
        Transform hittedTransform = hittest(out hitPoint);
        // The snap step is reset on every move and then set from whatever is hovered now, so it
        // can change in the middle of a drag.
        rotationUnitByDragging = 0.1f;

        if (state == RotationToolStateT.OnRotation)
        {
            // In OnRotation, holding Command or Ctrl acts as if the 22.5-named region were
            // hovered, giving 90-degree steps and its hover material.
            if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
            {
                hittedTransform = draggingRegionForRotation45_Tr;
            }
        }

        if (hittedTransform == draggingRegionForRotation_Tr)
        {
            rotationUnitByDragging = 1;
            
        }
        else if (hittedTransform == draggingRegionForRotation5_Tr)
        {
            rotationUnitByDragging = 5;
        }
        else if (hittedTransform == draggingRegionForRotation45_Tr)
        {
            rotationUnitByDragging = 90;
        }

        // During a gesture only the circle materials change, showing the outer circle for the 5
        // region and the inner one for the other region. The event is always consumed.
        if (mIsOnDrag)
        {
            if (hittedTransform == draggingRegionForRotation5_Tr)
            {
                circle_Tr.GetComponent<MeshRenderer>().material = CircleHoverMaterial;
                innerCircle_Tr.GetComponent<MeshRenderer>().material = InnerCircleDefaultMaterial;
            }
            else if (hittedTransform == draggingRegionForRotation45_Tr)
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


        if (hittedTransform == draggingRegionForRotation_Tr ||
            hittedTransform == draggingRegionForRotation5_Tr ||
            hittedTransform == draggingRegionForRotation45_Tr)
        {
            if (MouseCursorManager.Current != null)
            {
                MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.RotatingBrick);
            }
        }
        else
        {
            if (MouseCursorManager.Current != null)
            {
                MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
            }
        }

        //highlights for rotation arrows
        if (hittedTransform != null)
        {
            // The same transform as last time needs no material change.
            if (hittedTransform == prevHoveredTransform)
            {
                return true;
            }
        }

        if (prevHoveredTransform != null)
        {

            if (rotate_TrList.Contains(prevHoveredTransform))
            {
                prevHoveredTransform.GetComponent<MeshRenderer>().material = RotateArrowDefaultMaterial;
            }
        }

        // Stored even when null, so the next move knows nothing was hovered.
        prevHoveredTransform = hittedTransform;

        if (hittedTransform == null)
        {
            // Returning false lets the static forwarder try the next tool.
            return false;
        }


        if (rotate_TrList.Contains(hittedTransform))
        {
            hittedTransform.GetComponent<MeshRenderer>().material = RotateArrowHoverMaterial;
        }

        return true;


    }

    /// <summary>
    /// Wired to the confirm button. First destroys every other tool and makes this one Current.
    /// From a non-None state it returns to None and notifies listeners, then destroys all tools
    /// unless IsReturnToSelectAxisWhenConfirm is set. From None it moves to StandByRotation and
    /// adds the parts connected for rotation to the selection.
    /// </summary>
    public void onClickConfirm(GameObject obj)
    {
        if (confirm_Tr == null)
        {
            getChildComponents();
        }

        DestroyInstancesExcept(this);

        if (state != RotationToolStateT.None)
        {
            state = RotationToolStateT.None;

            if(ToolBar_Hinge.Current != null)
            {
                ToolBar_Hinge.Current.OnClickRotation(IsReturnToSelectAxisWhenConfirm);
            }

            if (onConfirmed != null)
            {
                onConfirmed();
            }

            if (!IsReturnToSelectAxisWhenConfirm) //this means original flow
            {
                DestroyInstances();
                return;
            }
        }
        else
        {
            state = RotationToolStateT.StandByRotation;

            SelectionManager.Instance.addToSelection(
                GlobalConnectivityManager.Instance.getConnectedPartsForRotation(targetConn)
            );


        }

        updateChildGameObjectState();
    }



    /// <summary>
    /// Needs getChildComponents to have run. OnDestroy removes the BelleMex, selection and keyboard
    /// subscriptions. The button and input delegates belong to children of this object.
    /// </summary>
    private void initEventListener()
    {
        confirm_Tr.GetComponent<UIEventListener>().onClick = onClickConfirm;
        EventDelegate.Add(degreeInputField_Tr.GetComponent<UIInput>().onChange, OnDegreeTextFieldChanged);

        BelleMex.Instance.onTransformPrimitive += OnUpdateLDrawPrimitiveTransform;

        EventDelegate.Add(SelectionManager.Instance.onCleared, DestroyInstances);

    }

    /// <summary>
    /// The confirm button and the input field are looked up under this UI object, and the other
    /// parts under the control root; the two extra drag regions are children of the main one.
    /// parentViewport and mRotationToolControlTr must already be set.
    /// </summary>
    private void getChildComponents()
    {
        confirm_Tr = transform.Find("Rotation");
        degreeInputField_Tr = transform.Find("InputTextField");

        // Uses the first registered UI camera.
        uiCamera = UICamera.list[0].GetComponent<Camera>();
        targetCamera = parentViewport.transform.Find("ViewportCamera").GetComponent<Camera>();
        rotationDegreeInput = degreeInputField_Tr.GetComponent<UIInput>();
        rotationDegreeLabel = degreeInputField_Tr.Find("Label").GetComponent<UILabel>();

        centerCube_Tr = mRotationToolControlTr.Find("CenterCube");
        circle_Tr = mRotationToolControlTr.Find("Circle");
        innerCircle_Tr = circle_Tr.Find("InnerCircle");
        currentDegreeBar_Tr = mRotationToolControlTr.Find("CurrentDegree_Bar");

        draggingRegionForRotation_Tr = mRotationToolControlTr.Find("DraggingRegionForRotation");
        draggingRegionForRotation5_Tr = draggingRegionForRotation_Tr.Find("DraggingRegionForRotation 5");
        draggingRegionForRotation45_Tr = draggingRegionForRotation_Tr.Find("DraggingRegionForRotation 22.5");
    }

    // Use this for initialization
    void Start()
    {
        // Order matters: children are resolved before listeners, visibility and layout use them.
        // The label refresh calls extractDegree, which reads targetConn, so TargetConn must be
        // assigned before the first frame.
        getChildComponents();

        initEventListener();
        updateChildGameObjectState();
        updateLayout();
        updateRotationDegreeText();
        KeyboardShortCutManager.onKey += HandleKeyNavigation;
    }

    /// <summary>
    /// Keys are ignored while a text box has focus, and Escape closes every tool. Arrow keys rotate
    /// only in OnRotation or when there is exactly one axis. Step sizes: Shift 5, Ctrl or Command
    /// 1, Alt 0.1, no modifier 45. Shift+Left gives -5, which rotateTargetBricks negates.
    /// </summary>
    private void HandleKeyNavigation(KeyCode keyCode)
    {
        if (KeyboardShortCutManager.IsFocusInTextBox())
        {
            return;
        }

        if (keyCode == KeyCode.Escape)
        {
            KeyboardShortCutManager.current.IsKeyHandled = true;
            DestroyInstances();
            return;
        }


        float deg = 1;
        
        if (State != RotationToolStateT.OnRotation &&
           rotationAxisQuaternionList.Count != 1)
        {
            return;
        }
        

        switch (keyCode)
        {
            case KeyCode.DownArrow:
            case KeyCode.LeftArrow:
                deg = -1;
                break;

            case KeyCode.UpArrow:
            case KeyCode.RightArrow:
                deg = 1;
                break;

            default:
                return;
        }

        if (KeyboardShortCutManager.IsShift)
        {
            deg *= 5;
        }
        else if (KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsCommand)
        {
            deg *= 1;
        }
        else if (KeyboardShortCutManager.IsAlt)
        {
            deg *= 0.1f;
        }
        else
        {
            deg *= 45;
        }

        if (KeyboardShortCutManager.current != null)
        {
            KeyboardShortCutManager.current.IsKeyHandled = true;
        }
        rotateTargetBricks(deg);
    }
    // Update is called once per frame
    void Update()
    {
        // Re-laying out every frame keeps the gizmo on the target and sized to the camera as
        // either one moves.
        updateLayout();
    }

    void OnDestroy()
    {
        // MouseCursorManager.Current is null-checked here, as in OnMouseMove.
        if (MouseCursorManager.Current != null)
        {
            MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
        }

        BelleMex.Instance.onTransformPrimitive -= OnUpdateLDrawPrimitiveTransform;
        instanceList.Remove(this);
        // The control root is not a child of this object, so it is destroyed here, along with the
        // arrows under it.
        if (mRotationToolControlTr != null)
        {
            Destroy(mRotationToolControlTr.gameObject);
        }
        EventDelegate.Remove(SelectionManager.Instance.onCleared, DestroyInstances);
        KeyboardShortCutManager.onKey -= HandleKeyNavigation;
    }
}
