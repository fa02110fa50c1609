/*
 * Sets up a tutorial step in which the user recolors the model. The constructor calls
 * ConfigureInitialState, which opens input for the viewports, keyboard and color palette, places
 * eleven parts in the scene through BelleMex, subscribes OnHandleColorChanged to color changes and
 * covers the rest of the interface with Tutorial_EventGuard overlays. Each color change re-runs
 * the static checkMission on the stored parts. Once that check passes, m_isCompleted turns true
 * and the handler unsubscribes itself through RestoreConfig. Callers poll CheckMissionIsCompleted
 * to learn the result.
 */
using UnityEngine;

public class Tutorial_ChangeColors_Shell {

    public delegate bool BoolDelegate();

    public Tutorial_ChangeColors_Shell.BoolDelegate onComplete;    

    /// <summary>
    /// Set only by OnHandleColorChanged and never reset, so once true it stays true for the life of
    /// the instance.
    /// </summary>
    private bool m_isCompleted = false;

    // Bricks, plates and slopes which form the "Shell" of the space ship.
    private LDrawPart m_1x2Brick_1;
    private LDrawPart m_1x2Brick_2;
    private LDrawPart m_2x3Plate;
    private LDrawPart m_inverted2x2Brick;
    private LDrawPart m_1x3Slope_1;
    private LDrawPart m_1x3Slope_2;
    private LDrawPart m_3x2Slope;

    // Levers
    private LDrawPart m_lever_Base_1;
    private LDrawPart m_lever_Base_2;
    private LDrawPart m_lever_Stick_1;
    private LDrawPart m_lever_Stick_2;

    /// <summary>
    /// Construction has side effects: every new instance adds its own eleven parts to the scene and
    /// another color-change subscription.
    /// </summary>
    public Tutorial_ChangeColors_Shell() {
        this.ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted() {
        return this.m_isCompleted;
    }

    /// <summary>
    /// A second call adds a second set of parts and, because += does not check for duplicates, a
    /// second subscription. OnHandleColorChanged would then run twice per change, checking only the
    /// newest parts.
    /// </summary>
    public void ConfigureInitialState() {

        // Allow all viewports to response to user's input
        foreach (var viewport in ViewportsManager.Instance.ViewportList) {
            viewport.ViewportBrickControl.IgnoreEvent = false;
        }
        KeyboardShortCutManager.current.IgnoreEvent = false;

        // Enable color palette
        ((Collider)SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>()).enabled = true;
        ((Collider)SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>()).enabled = true;
        ((Collider)CP_ColorIndicator.Current.GetComponent<BoxCollider>()).enabled = true;
        
        // Transform.Find returns null when no child has the given name, so renaming Container or
        // Grid makes this line throw.
        Transform mfcTransform = ColorPalette_MyFavoriteColors.Current.transform.Find("Container").Find("Grid");
        for (int i = 0; i < mfcTransform.childCount; i++) {
            // GetComponentInChildren also searches the button itself, so the collider may sit on
            // the button or on any descendant; a button with neither throws on the next line.
            Transform button = mfcTransform.GetChild(i);
            ((Collider)button.GetComponentInChildren<BoxCollider>()).enabled = true;
        }

        //Listener
        BelleMex.Instance.onChangeColorPrimitive += this.OnHandleColorChanged;

        // Add a initial state

        // 1x2 bricks (Direction is outside) - 3004
        this.m_1x2Brick_1 = new LDrawPart("3004.dat") {
            ColorCode = 15,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -32, 0), Quaternion.Euler(0, 90, 0), Vector3.one)
        };
        // The TRS matrix places the part at the given position with the given rotation and unit
        // scale. Here the brick sits at (-50, -32, 0), turned 90 degrees about Y, and starts at
        // color code 15 like the other shell parts.
        BelleMex.Instance.addBrick(this.m_1x2Brick_1);
        // 2x3 plate - 3021
        this.m_2x3Plate = new LDrawPart("3021.dat") {
            ColorCode = 15,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -8, 0), Quaternion.identity, Vector3.one)
        };
        BelleMex.Instance.addBrick(this.m_2x3Plate);
        // Inverted 2x2 brick (Direction is inside) - 3660
        this.m_inverted2x2Brick = new LDrawPart("3660.dat") {
            ColorCode = 15,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-70, -32, 0), Quaternion.Euler(0, -90, 0), Vector3.one)
        };
        BelleMex.Instance.addBrick(this.m_inverted2x2Brick);
        // 1x3 slope - 4286
        this.m_1x3Slope_1 = new LDrawPart("4286.dat") {
            ColorCode = 15,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, -10), Quaternion.Euler(0, 90, 0), Vector3.one)
        };
        BelleMex.Instance.addBrick(this.m_1x3Slope_1);
        this.m_1x3Slope_2 = new LDrawPart("4286.dat") {
            ColorCode = 15,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, 10), Quaternion.Euler(0, 90, 0), Vector3.one)
        };
        BelleMex.Instance.addBrick(this.m_1x3Slope_2);
        // 1x2 bricks (Direction is up) - 3004
        this.m_1x2Brick_2 = new LDrawPart("3004.dat") {
            ColorCode = 15,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -56, 0), Quaternion.Euler(0, 90, 0), Vector3.one)
        };
        BelleMex.Instance.addBrick(this.m_1x2Brick_2);
        // 3x2 slope - 3298
        this.m_3x2Slope = new LDrawPart("3298.dat") {
            ColorCode = 15,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -56, 0), Quaternion.Euler(0, -90, 0), Vector3.one)
        };
        // This is the part checkMission tests; it starts at color code 15, so the mission cannot
        // pass until the user changes it to 4.
        BelleMex.Instance.addBrick(this.m_3x2Slope);

        // Lever bases - 4592
        this.m_lever_Base_1 = new LDrawPart("4592.dat") {
            ColorCode = 0,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, -10), Quaternion.Euler(0, 0, 0), Vector3.one)
        };
        // Levers start at color code 0, and each base shares its exact position with one stick,
        // one pair at z = -10 and the other at z = 10.
        BelleMex.Instance.addBrick(this.m_lever_Base_1);
        this.m_lever_Base_2 = new LDrawPart("4592.dat") {
            ColorCode = 0,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, 10), Quaternion.Euler(0, 0, 0), Vector3.one)
        };
        BelleMex.Instance.addBrick(this.m_lever_Base_2);
        // Lever sticks - 4593
        this.m_lever_Stick_1 = new LDrawPart("4593.dat") {
            ColorCode = 0,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, -10), Quaternion.Euler(0, 0, 0), Vector3.one)
        };
        BelleMex.Instance.addBrick(this.m_lever_Stick_1);
        this.m_lever_Stick_2 = new LDrawPart("4593.dat") {
            ColorCode = 0,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, 10), Quaternion.Euler(0, 0, 0), Vector3.one)
        };
        BelleMex.Instance.addBrick(this.m_lever_Stick_2);

        // The guards go up after the parts are placed. The right panel is left uncovered here,
        // unlike in BlockAllWOScene.
        Tutorial_EventGuard.BlockToolBar();
        Tutorial_EventGuard.BlockTabBar();
        Tutorial_EventGuard.BlockStatusBar();
        Tutorial_EventGuard.BlockBottomPanel();
        Tutorial_EventGuard.BlockMenubarForWindow();
    }

    /// <summary>
    /// Static, so it can check any set of parts. It returns true only when
    /// Tutorial_ChangeColors_Feelers.checkMission accepts the same eleven parts and the 3x2 slope
    /// has color code 4. For example, recoloring the slope to 4 while the earlier check fails still
    /// returns false.
    /// </summary>
    public static bool checkMission(LDrawPart m_1x2Brick_1, LDrawPart m_1x2Brick_2, LDrawPart m_2x3Plate, LDrawPart m_inverted2x2Brick, LDrawPart m_1x3Slope_1, LDrawPart m_1x3Slope_2, LDrawPart m_3x2Slope, LDrawPart m_lever_Base_1, LDrawPart m_lever_Base_2, LDrawPart m_lever_Stick_1, LDrawPart m_lever_Stick_2) {
        
        // Previous step should remain satisfied
        if (!Tutorial_ChangeColors_Feelers.checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope, m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2)) {
            return false;
        }

        // Space ship's shell color should be changed to color 4
        if (m_3x2Slope.ColorCode != 4) {
            return false;
        }

        return true;

    }

    /// <summary>
    /// The changed primitive is not used; the stored parts are checked instead, so any color change
    /// anywhere triggers a full check.
    /// </summary>
    private void OnHandleColorChanged(LDrawPrimitive primitive) {

        // Changes reported while a brick is being dragged are skipped; the next change after the
        // drag triggers the check again.
        if (SelectionManager.Instance.IsOnDraggingBrick) {
            return;
        }

        // Space ship's shell color should be changed
        if (!checkMission(this.m_1x2Brick_1, this.m_1x2Brick_2, this.m_2x3Plate, this.m_inverted2x2Brick, this.m_1x3Slope_1, this.m_1x3Slope_2, this.m_3x2Slope, this.m_lever_Base_1, this.m_lever_Base_2, this.m_lever_Stick_1, this.m_lever_Stick_2)) {
            // A failing check leaves the subscription in place, so the next color change is tested
            // again.
            return;
        }

        // All satisfied - Congratulations
        this.m_isCompleted = true;

        // Remove all constraints
        this.RestoreConfig();
    }

    /// <summary>
    /// Only removes the color-change listener; the guards, the parts and the enabled palette
    /// colliders stay as they are.
    /// </summary>
    public void RestoreConfig() {                
        BelleMex.Instance.onChangeColorPrimitive -= this.OnHandleColorChanged;
    }

}
