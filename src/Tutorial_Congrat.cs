/*
 * Builds the finished scene shown after the color step. The constructor calls
 * ConfigureInitialState, which opens input for the viewports, keyboard, palette and hinge tool. It
 * then places the same eleven parts, with the 3x2 slope already at color code 4 and the lever
 * sticks moved, and covers the rest of the interface with Tutorial_EventGuard overlays. Unlike the
 * color step, it subscribes to no event and runs no check.
 */
using UnityEngine;

public class Tutorial_Congrat {

    public delegate bool BoolDelegate();

    public Tutorial_Congrat.BoolDelegate onComplete;    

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
    /// Every new instance adds another eleven parts to the scene, so constructing it twice doubles
    /// the model.
    /// </summary>
    public Tutorial_Congrat() {
        this.ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted() {
        return this.m_isCompleted;
    }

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
        
        // Enable hinge tool
        ((Collider)ToolBar_Hinge.Current.GetComponent<BoxCollider>()).enabled = true;
        
        // Add a initial state

        // 1x2 bricks (Direction is outside) - 3004
        this.m_1x2Brick_1 = new LDrawPart("3004.dat") {
            ColorCode = 15,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -32, 0), Quaternion.Euler(0, 90, 0), Vector3.one)
        };
        // Positions and rotations match the color step, so the model looks the same apart from the
        // slope color and the lever sticks.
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
        // 3x2 slope with its changed color - 3298
        this.m_3x2Slope =new LDrawPart("3298.dat") {
            ColorCode = 4,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -56, 0), Quaternion.Euler(0, -90, 0), Vector3.one)
        };
        // Color code 4 is the value Tutorial_ChangeColors_Shell.checkMission requires, so the
        // scene starts as that step would leave it when completed.
        BelleMex.Instance.addBrick(this.m_3x2Slope);        

        // Lever bases - 4592
        this.m_lever_Base_1 = new LDrawPart("4592.dat") {
            ColorCode = 0,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, -10), Quaternion.Euler(0, 0, 0), Vector3.one)
        };
        BelleMex.Instance.addBrick(this.m_lever_Base_1);
        this.m_lever_Base_2 = new LDrawPart("4592.dat") {
            ColorCode = 0,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, 10), Quaternion.Euler(0, 0, 0), Vector3.one)
        };
        BelleMex.Instance.addBrick(this.m_lever_Base_2);
        // Lever sticks - 4593
        this.m_lever_Stick_1 = new LDrawPart("4593.dat") {
            ColorCode = 0,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -66, -10), Quaternion.Euler(0, 0, 0), Vector3.one)
        };
        // The sticks sit at Y = -66 while their bases stay at -64; in the color step, stick and
        // base share one position.
        BelleMex.Instance.addBrick(this.m_lever_Stick_1);
        // The second stick is also turned -20 degrees about X, while the first keeps zero
        // rotation, so the two levers end up in different poses.
        this.m_lever_Stick_2 = new LDrawPart("4593.dat") {
            ColorCode = 0,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -66, 10), Quaternion.Euler(-20, 0, 0), Vector3.one)
        };
        BelleMex.Instance.addBrick(this.m_lever_Stick_2);

        // The toolbar is covered button by button except Hinge, matching the hinge collider
        // enabled above. The right panel is blocked here as well.
        Tutorial_EventGuard.BlockToolBarWOHinge();
        Tutorial_EventGuard.BlockTabBar();
        Tutorial_EventGuard.BlockStatusBar();
        Tutorial_EventGuard.BlockRightPanel();
        Tutorial_EventGuard.BlockBottomPanel();
        Tutorial_EventGuard.BlockMenubarForWindow();
    }

    /// <summary>
    /// Empty: nothing was subscribed, and this class does not remove the guards or the parts.
    /// </summary>
    public void RestoreConfig() {
    }

}
