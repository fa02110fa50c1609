using UnityEngine;

/**
 *  Place an inverted 2x2 slope and two 1x3 slopes
 *  around the 1x2 brick on the 2x3 plate
 *  
 */
public class Tutorial_PlaceInverted45_2x2
{
    /// <summary>
    /// Returns bool but nothing here ever invokes onComplete; completion is read through
    /// CheckMissionIsCompleted instead.
    /// </summary>
    public delegate bool BoolDelegate();
    public BoolDelegate onComplete;
    
    private bool m_isCompleted = false;

    private LDrawPart m_1x2Brick;
    private LDrawPart m_2x3Plate;
    private LDrawPart m_inverted2x2Brick;
    private LDrawPart m_1x3Slope_1;
    private LDrawPart m_1x3Slope_2;

    public Tutorial_PlaceInverted45_2x2()
    {
        ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted()
    {
        return m_isCompleted;
    }

    public void ConfigureInitialState()
    {
        // If the config for initial state needs to change, please make sure the checkMission function work well.
        
        // Do something to open some features which were banned while something happened

        // Allow default scene setting
        foreach(Viewport viewport in ViewportsManager.Instance.ViewportList)
            viewport.ViewportBrickControl.IgnoreEvent = false;
        KeyboardShortCutManager.current.IgnoreEvent = false;
        
        // Set a mission

        /* 
         * Create Bricks
         */
        LDrawPart ldPart = null;

        // 1x2 brick
        m_1x2Brick = ldPart = new LDrawPart("3004.dat");
        ldPart.ColorCode = 15;
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-50f, -32f, 0f), Quaternion.Euler(0f, 90f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);

        // 2x3 plate
        m_2x3Plate = ldPart = new LDrawPart("3021.dat");
        ldPart.ColorCode = 15;
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-50f, -8f, 0f), Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(ldPart);
        
        // inverted 2x2 brick
        m_inverted2x2Brick = ldPart = new LDrawPart("3660.dat");
        ldPart.ColorCode = 15;
        // Placed unrotated, while the check wants it facing opposite the 1x2 brick, so the user
        // has to turn it.
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-120, -24f, 0f), Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(ldPart);

        // 1x3 slope
        m_1x3Slope_1 = ldPart = new LDrawPart("4286.dat");
        ldPart.ColorCode = 15;
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(20f, -24f, 0f), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);

        m_1x3Slope_2 = ldPart = new LDrawPart("4286.dat");
        ldPart.ColorCode = 15;
        // The second slope starts tilted 10 degrees so it also fails the up-axis check until the
        // user straightens it.
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(20f, -24f, 30f), Quaternion.Euler(0, 90, -10), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);

        // Add a handler to check mission is completed or not 
        SelectionManager.Instance.onPostChangeDraggingState += OnHandleDraggingStateChanged;
        
        // Block useless scenes
        Tutorial_EventGuard.BlockAllWOScene();
    }

    /*
     * static can make sure the function can be called outside of current instance.
     * Because brick (3660.dat) connecting with two 1x3 bricks may happend in others mission,
     * we implement a static function, which can be called by other classes.
     */
    public static bool checkMission(LDrawPart m_1x2Brick, LDrawPart m_2x3Plate, LDrawPart m_inverted2x2Brick,
                             LDrawPart m_1x3Slope_1, LDrawPart m_1x3Slope_2)
    {
        // check if the depended brick has been placed correctly
        if (!Tutorial_Place2x3Brick.checkMission(m_1x2Brick, m_2x3Plate))
            return false;

        bool isCorrect = true;

        // inverted2x2 brick
        // Validate the position of inverted 2x2 science brick
        if (!Vertex.isEqual(m_inverted2x2Brick.Position + new Vector3(20f, 0, 0), m_1x2Brick.Position, 0.001f))
        {
            isCorrect = false;
        }

        if (!isCorrect)
            return false;

        // The two slopes must be 20 apart on z, so they cannot both take the same side of the
        // brick.
        if (!Vertex.FastApproximately(Mathf.Abs((m_1x3Slope_1.Position - m_1x3Slope_2.Position).z), 20f, 0.001f))
        {
            isCorrect = false;
        }

        if (!isCorrect)
            return false;

        // 1x3 slope_a
        if (!Vertex.isEqual(m_1x3Slope_1.Position + new Vector3(-20f, 0, 10f), m_1x2Brick.Position, 0.001f) &&
            !Vertex.isEqual(m_1x3Slope_1.Position + new Vector3(-20f, 0, -10f), m_1x2Brick.Position, 0.001f))
        {
            isCorrect = false;
        }

        if (!isCorrect)
            return false;

        // 1x3 slope_b
        if (!Vertex.isEqual(m_1x3Slope_2.Position + new Vector3(-20f, 0, 10f), m_1x2Brick.Position, 0.001f) &&
            !Vertex.isEqual(m_1x3Slope_2.Position + new Vector3(-20f, 0, -10f), m_1x2Brick.Position, 0.001f))
        {
            isCorrect = false;
        }

        if (!isCorrect)
            return false;

        // inverted2x2 brick
		// Validate the orientation of the brick
        if (!Vertex.FastApproximately(Vector3.Dot(m_inverted2x2Brick.TransformMatrix.MultiplyVector(Vector3.up), Vector3.up), 1f, 0.001f))
        {
            isCorrect = false;
        }

        if (!isCorrect)
            return false;

        // 1x3 slope_a
		// Validate the orientation of the brick
        if (!Vertex.FastApproximately(Vector3.Dot(m_1x3Slope_1.TransformMatrix.MultiplyVector(Vector3.up), Vector3.up), 1f, 0.001f))
        {
            isCorrect = false;
        }

        if (!isCorrect)
            return false;
        
        // 1x3 slope_b
		// Validate the orientation of the brick
        if (!Vertex.FastApproximately(Vector3.Dot(m_1x3Slope_2.TransformMatrix.MultiplyVector(Vector3.up), Vector3.up), 1f, 0.001f))
        {
            isCorrect = false;
        }

        if (!isCorrect)
            return false;

        // 1x2 brick
        if (!Vertex.FastApproximately(Vector3.Dot(m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.forward), m_inverted2x2Brick.TransformMatrix.MultiplyVector(Vector3.forward)), -1f, 0.001f))
        {
            isCorrect = false;
        }

        if (!isCorrect)
            return false;

        // 1x3 slope_a
        if (!Vertex.FastApproximately(Vector3.Dot(m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.forward), m_1x3Slope_1.TransformMatrix.MultiplyVector(Vector3.forward)), 1f, 0.001f))
        {
            isCorrect = false;
        }

        if (!isCorrect)
            return false;

        // 1x3 slope_b
        if (!Vertex.FastApproximately(Vector3.Dot(m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.forward), m_1x3Slope_2.TransformMatrix.MultiplyVector(Vector3.forward)), 1f, 0.001f))
        {
            isCorrect = false;
        }

        if (!isCorrect)
            return false;

        // so far so good
        return true;
    }

    /*
     * The user of a BIG building usually uses many actions.
     * Every time after the user performs an action, we want to check if the user met the mission requirement.
     * To many events, it is difficult to check whether the user met the mission requirement each time he or she performs an action.
     * We listen on SelectionManager.Instance.onPostChangeDraggingState, which means the user complete a piece, then we check it.
     */
    public void OnHandleDraggingStateChanged()
    {
        // Runs on every drag-state change, including when a drag starts, since this step does not
        // filter out dragging.
        if (!checkMission(m_1x2Brick, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2))
            return;
        
        m_isCompleted = true;

        RestoreConfig();
    }

    /*
     * You need to write your own logic to recover the state of the room to what it was before you change it to what you need for your mission
     */
    public void RestoreConfig()
    {
        SelectionManager.Instance.onPostChangeDraggingState -= OnHandleDraggingStateChanged;
    }
}
