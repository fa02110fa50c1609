/*
 * Drives a toolbar button that puts the editor into connect mode and snaps the selected bricks so
 * that a chosen source point meets a chosen target point. A click writes the shared ToolMode, and
 * HandleChangedToolMode then sets IsToolOn, which recolours the button and clears the chosen
 * points. Other code fills FromConnectivity, ToConnectivity, their offsets and, for two-point
 * snaps, the second points, and then calls PerformSnap. When the selection has exactly one free
 * rotation axis, a two-point snap first swings parts about that hinge so the source points sit as
 * far apart as the target points, then computes the connecting transform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ToolBar_SnapTool : MonoBehaviour
{
    private SBButtonColor buttonColor;
    private SBButton button;
    private BoxCollider boxCollider;

    /// <summary>
    /// Mirrors whether the last SetState call was Pressed, so OnHover does not overwrite the
    /// pressed look.
    /// </summary>
    private bool isPressed = false;

    private bool m_isToolOn = false;
    private bool m_IsMultiPointConnect = false;

    /// <summary>
    /// Cached distance between the two source points. The value -1 means not yet computed; the
    /// IsMultiPointConnect setter and PerformSnap reset it to -1.
    /// </summary>
    private float m_FromConnDistance = -1f;
    private bool m_IsHingeable = false;

    /// <summary>
    /// Start assigns this, so it points at the instance that started most recently. PerformSnap
    /// reads the source points and hinge through it.
    /// </summary>
    public static ToolBar_SnapTool Current = null;

    public bool IsMultiPointConnect
    {
        get { return m_IsMultiPointConnect; }
        // Any change of mode drops the cached source distance, so it is recomputed from the
        // current points.
        set
        {
            m_IsMultiPointConnect = value;
            m_FromConnDistance = -1f;
        }
    }

    public bool IsIgnoreHinge
    {
        get { return KeyboardShortCutManager.IsShift; }
    }

    /// <summary>
    /// getRotatibleConnectivities sets this only when exactly one candidate survives its filters.
    /// PerformSnap rotates about its Position along its DirectionVector.
    /// </summary>
    public IConnectivity HingeableConn { get; set; }

    public bool IsHingeable
    {
        get
        {
            // The search runs lazily, once per selection, because handleSelectingBrickChanged
            // clears IsCheckedHingeable. Running the search also sets HingeableConn as a side
            // effect. The setter changes the cached value without marking it checked, so an
            // unchecked read later replaces it.
            if (!IsCheckedHingeable)
            {
                m_IsHingeable = getRotatibleConnectivities().Count == 1;
                IsCheckedHingeable = true;
            }
            return m_IsHingeable;
        }
        set { m_IsHingeable = value; }
    }

    public bool IsCheckedHingeable { get; set; }

    public float FromConnDistance
    {
        get
        {
            // Computed only in multi-point mode; in single-point mode it stays -1. Example: source
            // points at (0,0,0) and (3,4,0) with zero offsets give 5.
            if (m_FromConnDistance < 0f && IsMultiPointConnect)
            {
                m_FromConnDistance = (FromConnectivity.Position + FromOffset -
                    FromConnectivity_SecondPoint.Position - FromOffset_SecondPoint).magnitude;
            }
            return m_FromConnDistance;
        }
    }

    public float ToConnDistance
    {
        get 
        {
            // This value is recomputed on every read rather than cached. Outside multi-point mode
            // it returns -1.
            if (IsMultiPointConnect)
            {
                return (ToConnectivity.Position + ToOffset -
                    ToConnectivity_SecondPoint.Position - ToOffset_SecondPoint).magnitude;
            }
            else
            {
                return -1f;
            }
        }
    }

    // From Point
    public IConnectivity FromConnectivity { get; set; }
    // To Point
    public IConnectivity ToConnectivity { get; set; }

    public Vector3 FromOffset { get; set; }
    public Vector3 ToOffset { get; set; }

    // Multi Point Connection
    public IConnectivity FromConnectivity_SecondPoint { get; set; }
    public IConnectivity ToConnectivity_SecondPoint { get; set; }

    public Vector3 FromOffset_SecondPoint { get; set; }
    public Vector3 ToOffset_SecondPoint { get; set; }

    public bool IsSecondClick { get; set; }

    public LDrawPart FromPart { get; set; }

    public bool IsToolOn
    {
        set
        {
            // The early return stops a repeated assignment of the same value from wiping the
            // chosen points.
            if (m_isToolOn == value)
            {
                return;
            }
            this.IsSecondClick = false;
            m_isToolOn = value;

            if (m_isToolOn)
            {
                SetState(SBButtonColor.State.Pressed, false);
            }
            else
            {
                SetState(SBButtonColor.State.Normal, false);
            }

            // Switching on or off discards the chosen From and To points. Setting
            // IsMultiPointConnect also resets the cached source distance.
            this.FromConnectivity = this.ToConnectivity = null;
            this.IsMultiPointConnect = false;
        }
        get
        {
            return m_isToolOn;
        }
    }

    /// <summary>
    /// Disabled turns off the collider so the button stops receiving hover and press events; any
    /// other state turns it back on.
    /// </summary>
    void SetState(SBButtonColor.State state, bool immediate)
    {
        if (state == SBButtonColor.State.Disabled)
        {
            boxCollider.enabled = false;
        }
        else
        {
            boxCollider.enabled = true;
        }
        button.SetState(state, immediate);
        buttonColor.SetState(state, immediate);
        if (state == SBButtonColor.State.Pressed)
        {
            isPressed = true;
        }
        else
        {
            isPressed = false;
        }
    }

    void OnHover(bool isOver)
    {
        if (!isPressed)
        {
            if (boxCollider.enabled)
            {
                SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
            }
        }
    }

    /// <summary>
    /// Press-down shows the pressed look. A release counts as a click only on this object: always
    /// with a controller, and with a mouse only while the pointer still hovers it. Any other
    /// release leaves the state as it is.
    /// </summary>
    void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else if (UICamera.currentTouch.current == gameObject)
        {
            if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
            {
                OnClickItem();
            }
            else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse)
            {
                if (UICamera.hoveredObject == gameObject)
                {
                    OnClickItem();
                }
            }
        }
    }

    /// <summary>
    /// The result only reports that both From and To were set. A transform that fails still returns
    /// true and moves nothing.
    /// </summary>
    public bool PerformSnap()
    {
        bool isContinue = false;

        if (FromConnectivity != null && ToConnectivity != null)
        {
            isContinue = true;

            ConnectivityTestResult transformResult = null;

            if (IsMultiPointConnect)
            {
                if (IsHingeable)
                {
                    // Projects each source point, taken relative to the hinge, onto the plane
                    // normal to the hinge axis. This gives their radius vectors about the axis;
                    // initRot is the current signed angle between them.
                    Vector3 o1 = Vector3.ProjectOnPlane(Current.FromConnectivity.Position + Current.FromOffset - Current.HingeableConn.Position, HingeableConn.DirectionVector);
                    Vector3 o2 = Vector3.ProjectOnPlane(Current.FromConnectivity_SecondPoint.Position + Current.FromOffset_SecondPoint - Current.HingeableConn.Position, HingeableConn.DirectionVector);
                    float initRot = Vector3.SignedAngle(o1, o2, HingeableConn.DirectionVector);

                    // This is the law of cosines for radii a and b and chord c = ToConnDistance.
                    // Example: a = b = 1 and c = √2 give a cosine of 0, so the angle is 90°.
                    float cosValue = (Mathf.Pow(o1.magnitude, 2) + Mathf.Pow(o2.magnitude, 2) - Mathf.Pow(ToConnDistance, 2) ) / (2 * o1.magnitude * o2.magnitude);
                    cosValue = Mathf.Clamp(cosValue, -1f, 1f);
                    // cosValue falls outside [-1, 1] when the target distance cannot be reached by
                    // swinging about this hinge, so it is clamped to the nearest reachable angle.
                    float angleR = Mathf.Acos(cosValue) * Mathf.Rad2Deg;
                    float finalRot = 0f;
                    // The target angle keeps the sign of the current one. With angleR 90, initRot
                    // -30 gives finalRot 60, and initRot 30 gives -60.
                    if (initRot < 0)
                    {
                        finalRot = angleR + initRot;
                    }
                    else
                    {
                        finalRot = -angleR + initRot;
                    }

                    // These are the parts that turn with the hinge. The direction is reversed when
                    // the source point's own part is among them.
                    List<LDrawPart> rotatedParts = new List<LDrawPart>(GlobalConnectivityManager.Instance.getConnectedPartsForRotation(HingeableConn, null, null));
                    if (rotatedParts.Contains(FromConnectivity.ParentPart))
                    {
                        finalRot *= -1;
                    }
                    BelleMexWrapper.Instance.rotateBricks(rotatedParts, HingeableConn.DirectionVector, -finalRot, HingeableConn.Position, false);
                    // After the rotation, both source points refresh their orientation and the
                    // cached distance is cleared, so the following transform and later reads use
                    // the moved positions.
                    FromConnectivity.updateConnectivityOrientationInfo();
                    FromConnectivity_SecondPoint.updateConnectivityOrientationInfo();
                    m_FromConnDistance = -1f;
                }
                transformResult = FromConnectivity.getTransformMatrixForConnection(ToConnectivity,
                    FromOffset, ToOffset, FromConnectivity_SecondPoint, ToConnectivity_SecondPoint, FromOffset_SecondPoint, ToOffset_SecondPoint);
            }
            else
            {
                // A target with a non-zero Length uses the overload that takes offsets; a
                // zero-length target ignores them.
                if (ToConnectivity.Length != 0)
                {
                    transformResult = FromConnectivity.getTransformMatrixForConnection(ToConnectivity,
                        FromOffset, ToOffset);
                }
                else
                {
                    transformResult = FromConnectivity.getTransformMatrixForConnection(ToConnectivity);
                }
            }
            // Only a successful result moves the selected bricks, which are passed along with
            // FromPart.
            if (transformResult.IsSuccess)
                BelleMexWrapper.Instance.translateSelectingBricks(FromPart, transformResult.NewTransform, true);
        }

        return isContinue;
    }

    void getComponents()
    {
        button = GetComponent<SBButton>();
        buttonColor = GetComponent<SBButtonColor>();
        boxCollider = GetComponent<BoxCollider>();
    }

    void OnClickItem()
    {
        // If the config raises onChangedToolMode, HandleChangedToolMode assigns true again, and
        // the setter's early return ignores it.
        IsToolOn = true;

        Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.ConnectTool;
    }

    void handleSelectingBrickChanged()
    {
        // A new selection can have a different hinge, so the next read of IsHingeable reruns the
        // search.
        this.IsCheckedHingeable = false;
    }

    /// <summary>
    /// Both subscriptions made here are removed in OnDestroy.
    /// </summary>
    void Start()
    {
        getComponents();

        Preferences.Instance.BelleMexConfig.onChangedToolMode += HandleChangedToolMode;
        EventDelegate.Add(SelectionManager.Instance.onChanged, handleSelectingBrickChanged);
        Current = this;
    }

    void OnDestroy()
    {
        Preferences.Instance.BelleMexConfig.onChangedToolMode -= HandleChangedToolMode;
        EventDelegate.Remove(SelectionManager.Instance.onChanged, handleSelectingBrickChanged);
    }

    void HandleChangedToolMode()
    {
        // Any mode other than ConnectTool turns the tool off and clears the chosen points.
        IsToolOn = (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.ConnectTool);
    }

    void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            UITooltip.Show("Connect Tool");
        }
    }

    /// <summary>
    /// When hinge point is connected, then calculat the orientation of each connectivities
    /// If orientations are different, then check if rotation works.
    /// </summary>
    /// <returns>rotatible connectivities list</returns>
    ICollection<IConnectivity> getRotatibleConnectivities()
    {
        // An empty selection yields no candidates, so IsHingeable becomes false.
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            return new List<IConnectivity>();
        }

        // when the number of selecting bricks and connected bricks are different, cannot check
        if (SelectionManager.Instance.SelectingCount != GlobalConnectivityManager.Instance.getConnectedParts(SelectionManager.Instance.SelectingList[0], null).Count)
        {
            return new List<IConnectivity>();
        }

        // Maps each candidate connectivity of the selected parts to whatever it is directly
        // connected to. Dictionary.Add throws on a key that is already present.
        var connectivites = new Dictionary<IConnectivity, ICollection<IConnectivity>>();
        System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
        long m1 = stopwatch.ElapsedMilliseconds;

        // Exectue exhaustive search first
        foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
        {
            foreach (Connectivity conn in part.ConnectivityList)
            {
                // From ConnectivityList, only hinge, ball and undefined types count; every
                // connected stud and hole matrix item is considered whatever its type.
                if (conn.ConnType == PhysicalT.Hinge || conn.ConnType == PhysicalT.Ball || conn.ConnType == PhysicalT.Undefined)
                {
                    var connected = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivitiesOfSelectingBricks(conn);
                    if (connected == null || connected.Count == 0)
                    {
                        continue;
                    }
                    connectivites.Add(conn, connected);
                }
            }

            foreach (var conn in part.StudMatrixItemList)
            {
                var connected = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivitiesOfSelectingBricks(conn);
                if (connected == null || connected.Count == 0)
                {
                    continue;
                }
                connectivites.Add(conn, connected);
            }

            foreach (var conn in part.HoleMatrixItemList)
            {
                var connected = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivitiesOfSelectingBricks(conn);
                if (connected == null || connected.Count == 0)
                {
                    continue;
                }
                connectivites.Add(conn, connected);
            }
        }
        // First filter: drop each connectivity whose rotation set has as many parts as the
        // selection, because turning it would carry the whole selection together.
        var same = new HashSet<IConnectivity>();
        foreach (var conn in connectivites.Keys)
        {
            if (GlobalConnectivityManager.Instance.getConnectedPartsForRotation(conn, null, null).Count == SelectionManager.Instance.SelectingCount)
            {
                same.Add(conn);
            }
        }
        foreach (var conn in same)
        {
            connectivites.Remove(conn);
        }
        same.Clear();

        // Second filter, applied only while more than one candidate remains. A candidate stays
        // only if both source points lie more than 0.01 from it and off its axis, where |cos| <
        // 0.999 (about 2.6°). Both source points must therefore be set before IsHingeable is first
        // read.
        if (connectivites.Keys.Count > 1)
        {
            foreach (var conn in connectivites.Keys)
            {
                Vector3 dir1 = FromConnectivity.Position - conn.Position;
                Vector3 dir2 = FromConnectivity_SecondPoint.Position - conn.Position;

                if (dir1.magnitude > 0.01f && Mathf.Abs(Vector3.Dot(dir1.normalized, conn.DirectionVector)) < 0.999f
                    && dir2.magnitude > 0.01f && Mathf.Abs(Vector3.Dot(dir2.normalized, conn.DirectionVector)) < 0.999f)
                {
                    continue;
                }
                same.Add(conn);
            }
        }
        foreach (var conn in same)
        {
            connectivites.Remove(conn);
        }
        same.Clear();

        // Compare their hinge lines
        if (connectivites.Keys.Count > 1)
        {
            // Third filter: keep the first key and drop every later key within 0.01 of it, or
            // parallel to it with the offset along its axis, meaning on the same hinge line. Keys
            // on distinct lines all stay, which leaves more than one and makes IsHingeable false.
            IConnectivity firstKey = null;
            foreach (var conn in connectivites.Keys)
            {
                if (firstKey == null)
                {
                    firstKey = conn;
                    continue;
                }

                if ((firstKey.Position - conn.Position).magnitude > 0.01f)
                {
                    if (Mathf.Abs(Vector3.Dot(firstKey.DirectionVector, conn.DirectionVector)) < 0.999f ||
                        Mathf.Abs(Vector3.Dot((firstKey.Position - conn.Position).normalized, firstKey.DirectionVector)) < 0.999f)
                    {
                        continue;
                    }
                }
                
                same.Add(conn);
            }
        }
        foreach (var conn in same)
        {
            connectivites.Remove(conn);
        }
        same.Clear();

        // Search single part item in connectivites
        if (connectivites.Keys.Count == 1)
        {
            foreach (var conn in connectivites.Keys)
            {
                // HingeableConn changes only when exactly one candidate remains; otherwise it
                // keeps its earlier value.
                HingeableConn = conn;
                break;
            }
        }

        // Returns the surviving keys; IsHingeable uses only their Count.
        return connectivites.Keys;
    }
}
