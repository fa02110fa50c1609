/*
 * Measures the distance between two world points in the current viewport and shows it as an arrow
 * plus a text label in studs. The Instace property lazily builds a UI panel anchored to the
 * viewport and a separate control object at scene root holding a cube, arrow and cylinder, keeping
 * one instance in current; the static Destroy tears it down. State, FromPosInWorld and
 * ToPosInWorld are public, and each frame repositionComponent redraws from them. In KnowFromPos
 * the end point follows the viewport's last hit point; in KnowToPos one more update runs before
 * the ruler freezes in StandBy.
 */
using UnityEngine;

public class RulerTool : MonoBehaviour {
    /// <summary>
    /// None hides the ruler. KnowFromPos tracks the pointer. KnowToPos runs one final update and
    /// then switches to StandBy, which is drawn without axis snapping.
    /// </summary>
    public enum RulerStateT {
        None,
        KnowFromPos,
        KnowToPos,
        StandBy
    }
    /// <summary>
    /// Single instance, set by Instace and Start and cleared by Destroy.
    /// </summary>
    private static RulerTool current = null;
    
    public static bool IsInstantiated {
        get {
            return current != null;
        }
    }
    /// <summary>
    /// Creates the ruler on first access. The panel is parented and anchored to the current
    /// viewport, and the component is taken from the panel's first child. The control object is
    /// placed at scene root at (1,1,1) and later positioned part by part.
    /// </summary>
    public static RulerTool Instace {
        get
        {
            if (current == null) {
                GameObject rulerToolGO = Instantiate(Resources.Load("RulerTool/Ruler Tool Panel")) as GameObject;

                UIPanel uiPanel = rulerToolGO.GetComponent<UIPanel>();
                uiPanel.transform.SetParent(ViewportsManager.Instance.CurrentViewport.transform);
                uiPanel.SetAnchor(ViewportsManager.Instance.CurrentViewport.transform);
                rulerToolGO.transform.localScale = Vector3.one;
                rulerToolGO.transform.position = ViewportsManager.Instance.CurrentViewport.transform.position 
                                                * 1.0f;

                // The RulerTool sits on child 0, so ownedPanelGO records the panel root that
                // Destroy must remove.
                RulerTool rulerTool = rulerToolGO.transform.GetChild(0).GetComponent<RulerTool>();
                rulerTool.parentViewport = ViewportsManager.Instance.CurrentViewport;
                rulerTool.State = RulerStateT.None;
                rulerTool.ownedPanelGO = rulerToolGO;

                // generate mControl
                rulerToolGO = (GameObject)Instantiate(Resources.Load("RulerTool/RulerToolControl"));
                rulerToolGO.transform.SetParent(null);
                rulerToolGO.transform.position = Vector3.one;
                rulerTool.mControlTr = rulerToolGO.transform;
                uiPanel.UpdateAnchors();
                current = rulerTool;
            }
            return current;
        }
    }


    public Viewport parentViewport;
    private GameObject ownedPanelGO;
    private Transform mControlTr;
    private UIPanel uiPanel;
    private Camera targetCamera;
    private Camera uiCamera;
    private Transform fromCube_Tr;
    private Transform arrow_Tr;
    private Transform arrowCylinder_Tr;
    private Transform labelTr;
    private UILabel lengthLabelX;

    private Vector3 defaultCubeScale = new Vector3(2f, 2f, 2f);

    public Vector3 FromPosInWorld
    {
        get;
        set;
    } 
    public Vector3 ToPosInWorld
    {
        get;
        set;
    }
    public RulerStateT State
    {
        get;
        set;
    }

    private bool IsDestroyed
    {
        get;
        set;
    }

    /// <summary>
    /// Shows or hides parts for the state, updates the end point, optionally snaps it to an axis,
    /// then places the cube, arrow, cylinder and label.
    /// </summary>
    public void repositionComponent() {
        switch (State) {
            case RulerStateT.None:
                mControlTr.gameObject.SetActive(false);
                labelTr.gameObject.SetActive(false);
                break;
            case RulerStateT.KnowFromPos:
            case RulerStateT.KnowToPos:
                mControlTr.gameObject.SetActive(true);
                labelTr.gameObject.SetActive(true);
                arrow_Tr.gameObject.SetActive(true);
                arrowCylinder_Tr.gameObject.SetActive(true);
                break;
        }

        // In None, hiding the parts is all that is needed.
        if(State == RulerStateT.None) {
            return;
        }

        if(State == RulerStateT.KnowFromPos)
        {
            // While the start is known, the end point follows the viewport's last hit position
            // each frame.
            ToPosInWorld = ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.LastHittedPos;
        }
        Vector3 lengthVector = ToPosInWorld - FromPosInWorld;
        if(State != RulerStateT.StandBy)
        {
            // Holding Ctrl or Command keeps only the dominant axis, with ties going to x and then
            // y; (30,10,-40) becomes (0,0,-40).
            if((KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)) {
                if(Mathf.Abs(lengthVector.x) >= Mathf.Abs(lengthVector.y) &&
                    Mathf.Abs(lengthVector.x) >= Mathf.Abs(lengthVector.z)) {
                    lengthVector.y = lengthVector.z = 0;
                } else if (Mathf.Abs(lengthVector.y) >= Mathf.Abs(lengthVector.x) &&
                    Mathf.Abs(lengthVector.y) >= Mathf.Abs(lengthVector.z)) {
                    lengthVector.x = lengthVector.z = 0;
                } else {
                    lengthVector.x = lengthVector.y = 0;
                }
                ToPosInWorld = FromPosInWorld + lengthVector;
            }
        }

        if(State == RulerStateT.KnowToPos)
        {
            // After this last update, StandBy stops snapping and end-point tracking, leaving
            // ToPosInWorld fixed.
            State = RulerStateT.StandBy;

        }

        fromCube_Tr.position = FromPosInWorld;
        // Zero length leaves only the start cube visible.
        if(lengthVector.magnitude == 0) {
            arrow_Tr.gameObject.SetActive(false);
            arrowCylinder_Tr.gameObject.SetActive(false);
            labelTr.gameObject.SetActive(false);
            return;
        }

        Vector3 middlePoint = (FromPosInWorld + ToPosInWorld) / 2;
        Vector3 middlePointInScreen = targetCamera.WorldToScreenPoint(middlePoint);
        float scalePer = middlePointInScreen.z / 550f;
        if(scalePer < 1) {
            scalePer = 1;
        }

        float magnitude = lengthVector.magnitude;


        // 20 world units make one stud, so a length of 50 shows "2.5 in Stud".
        lengthLabelX.text = string.Format("{0:f1} in Stud", magnitude/20);
        // The arrow head sits 2 units back from the end along the measurement and is rotated so
        // its local +Y points along it.
        arrow_Tr.position = ToPosInWorld + -2 * lengthVector / lengthVector.magnitude;
        arrow_Tr.rotation = Quaternion.FromToRotation(new Vector3(0, 1, 0), lengthVector / magnitude);

        // Cylinder Y scale is (length-2)/2, so 50 gives 24; it is clamped to 0 below length 2 and
        // centred on the midpoint with the arrow's rotation.
        float arrowCylinderSize = (magnitude - 2.0f) / 2.0f;
        if(arrowCylinderSize < 0) {
            arrowCylinderSize = 0;
        }
        arrowCylinder_Tr.position = middlePoint;
        arrowCylinder_Tr.localScale = new Vector3(1.0f, arrowCylinderSize, 1.0f);
        arrowCylinder_Tr.rotation = arrow_Tr.rotation;
        // The label is placed 9 px above the midpoint's screen position through the UI camera,
        // reusing that point's depth from the viewport camera.
        labelTr.position = uiCamera.ScreenToWorldPoint(middlePointInScreen + new Vector3(0, 9.0f, 0));
    }

    /// <summary>
    /// Zeroing all absolute offsets makes the panel fill its anchor target exactly.
    /// </summary>
    private void UpdateAnchors() {
        if(parentViewport == null) {
            return;
        }
        uiPanel.bottomAnchor.absolute = uiPanel.topAnchor.absolute = 0;
        uiPanel.leftAnchor.absolute = uiPanel.rightAnchor.absolute = 0;
        uiPanel.UpdateAnchors();
    }

    /// <summary>
    /// Needs parentViewport and mControlTr, which Instace sets before Start runs; the control parts
    /// are found under mControlTr and the label under this object.
    /// </summary>
    private void getChildComponents() {
        uiPanel = transform.parent.GetComponent<UIPanel>();
        uiCamera = UICamera.list[0].GetComponent<Camera>();
        targetCamera = parentViewport.transform.Find("ViewportCamera").GetComponent<Camera>();
        fromCube_Tr = mControlTr.Find("FromCube");
        arrow_Tr = mControlTr.Find("Arrow");
        arrowCylinder_Tr = mControlTr.Find("ArrowCylinder");
        labelTr = transform.Find("Label");
        lengthLabelX = labelTr.GetComponent<UILabel>();
    }

    /// <summary>
    /// Components must be looked up before the first layout, and current is set here as well.
    /// </summary>
    void Start() {
        getChildComponents();

        UpdateAnchors();
        repositionComponent();
        current = this;
    }

    void Update() {
        repositionComponent();
    }

    /// <summary>
    /// Resets the cursor and destroys the control object, which lives at scene root rather than
    /// under the panel.
    /// </summary>
    void OnDestroy() {
        if(MouseCursorManager.Current != null) {
            MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
        }
        if(mControlTr != null) {
            Destroy(mControlTr.gameObject);
        }
    }

    /// <summary>
    /// Destroys the whole owned panel when known, otherwise this object; current is cleared in both
    /// cases.
    /// </summary>
    public static void Destroy() {
        if(IsInstantiated) {
            current.IsDestroyed = true;
            DestroyImmediate(current.ownedPanelGO != null ? current.ownedPanelGO : current.gameObject);
        }
        current = null;
    }
}
