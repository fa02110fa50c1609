/*
 * Sets up an earlier build step. The constructor calls ConfigureInitialState, which re-enables the
 * current viewport's collider and brick control and the keyboard shortcuts. It then places the
 * seven shell parts through BelleMex, each at color code 15. It adds no levers, blocks no
 * interface regions and subscribes to no event, and RestoreConfig has nothing to undo.
 */
using UnityEngine;

public class Tutorial_Feelers  {

    public delegate bool BoolDelegate();

    public Tutorial_Feelers.BoolDelegate onComplete;    

    private bool m_isCompleted = false;

    // Bricks, plates and slopes which form the "Shell" of the space ship.
    private LDrawPart m_1x2Brick_1;
    private LDrawPart m_1x2Brick_2;
    private LDrawPart m_2x3Plate;
    private LDrawPart m_inverted2x2Brick;
    private LDrawPart m_1x3Slope_1;
    private LDrawPart m_1x3Slope_2;
    private LDrawPart m_3x2Slope;

    /// <summary>
    /// Each new instance adds another seven parts to the scene, so one instance should be created
    /// per run of this step.
    /// </summary>
    public Tutorial_Feelers() {
        this.ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted() {
        return this.m_isCompleted;
    }

    public void ConfigureInitialState() {

        // Put viewport back
        ((Collider)ViewportsManager.Instance.CurrentViewport.GetComponent<BoxCollider>()).enabled = true;
        // Only the current viewport is opened here, while the color steps open every viewport in
        // ViewportsManager's list.
        ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IgnoreEvent = false;
        KeyboardShortCutManager.current.IgnoreEvent = false;
        
        // Add a initial state

        // 1x2 bricks (Direction is outside) - 3004
        this.m_1x2Brick_1 = new LDrawPart("3004.dat") {
            ColorCode = 15,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -32, 0), Quaternion.Euler(0, 90, 0), Vector3.one)
        };
        // Positions and rotations are the same as in the later color and congratulation steps, so
        // each step rebuilds the same shell in the same place.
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
        this.m_3x2Slope =new LDrawPart("3298.dat") {
            ColorCode = 15,
            TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -56, 0), Quaternion.Euler(0, -90, 0), Vector3.one)
        };
        // The 3x2 slope starts at color code 15; the color step later requires 4 on this part.
        BelleMex.Instance.addBrick(this.m_3x2Slope);        
    }

    public void RestoreConfig() {
    }
}
