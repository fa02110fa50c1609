using UnityEngine;

/**
 *  04. 3x3 slope and 2x2 slopes
 *  Give the user a 2 units-thick plate, 3x2 slope, 1x3 slope and inverted 2x2 slope
 *  and ask how to connecting with the studs
 *  
 */
public class Tutorial_Place33_3x2
{
    /// <summary>
    /// Returns bool but nothing here ever invokes onComplete; completion is read through
    /// CheckMissionIsCompleted instead.
    /// </summary>
    public delegate bool BoolDelegate();
    public BoolDelegate onComplete;
    
    private bool m_isCompleted = false;

    private LDrawPart m_1x2Brick_1;
    private LDrawPart m_1x2Brick_2;
    private LDrawPart m_2x3Plate;
    private LDrawPart m_inverted2x2Brick;
    private LDrawPart m_1x3Slope_1;
    private LDrawPart m_1x3Slope_2;
    private LDrawPart m_3x2Slope;

    public Tutorial_Place33_3x2()
    {
        // The constructor places the bricks and subscribes to drag events, so building an instance
        // starts the mission straight away.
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
        // Re-enables viewport and keyboard input that an earlier step may have switched off;
        // without this the user could not drag the starter bricks.
        KeyboardShortCutManager.current.IgnoreEvent = false;
        
        // Set a mission

        /* 
         * Create Bricks
         */
        LDrawPart ldPart = null;

        // 1x2 brick
        m_1x2Brick_1 = ldPart = new LDrawPart("3004.dat");
        ldPart.ColorCode = 15;
        // This 1x2 brick and the plate below start where the earlier step's check wants them, so
        // the inherited check can pass from the start.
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
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-70, -32f, 0f), Quaternion.Euler(0, -90, 0), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);

        // 1x3 slope
        m_1x3Slope_1 = ldPart = new LDrawPart("4286.dat");
        ldPart.ColorCode = 15;
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-30f, -32f, -10f), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);

        // Both 1x3 slopes use the same part file; checkMission accepts either one on either side
        // of the 1x2 brick.
        m_1x3Slope_2 = ldPart = new LDrawPart("4286.dat");
        ldPart.ColorCode = 15;
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-30f, -32f, 10f), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);

        // 1x2 brick
        m_1x2Brick_2 = ldPart = new LDrawPart("3004.dat");
        ldPart.ColorCode = 15;
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(10f, -24f, -50f), Quaternion.Euler(0f, 0f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);

        // 3x2 slope
        m_3x2Slope = ldPart = new LDrawPart("3298.dat");
        ldPart.ColorCode = 15;
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(80f, -24f, 20f), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);


        // Add a handler to check mission is completed or not 
        SelectionManager.Instance.onPostChangeDraggingState += OnHandleDraggingStateChanged;
        
        // Block useless scenes
        Tutorial_EventGuard.BlockAllWOScene();
    }

    /// <summary>
    /// Static so a later step can rerun this check on its own bricks. It returns false at the first
    /// failed rule and changes no part.
    /// </summary>
    public static bool checkMission(LDrawPart m_1x2Brick_1, LDrawPart m_1x2Brick_2,
                                    LDrawPart m_2x3Plate, LDrawPart m_inverted2x2Brick,
                                    LDrawPart m_1x3Slope_1, LDrawPart m_1x3Slope_2,
                                    LDrawPart m_3x2Slope)
    {
        // Either 1x2 brick may be the one sitting on the plate, so the earlier step's check is
        // tried with each. The two locals are swapped so that brick_1 always means the base brick
        // below.
        if (!Tutorial_PlaceInverted45_2x2.checkMission(m_1x2Brick_1, m_2x3Plate, 
                    m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2))
        {
            if (!Tutorial_PlaceInverted45_2x2.checkMission(m_1x2Brick_2, m_2x3Plate,
                        m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2))
                return false;

            var temp = m_1x2Brick_1;
            m_1x2Brick_1 = m_1x2Brick_2;
            m_1x2Brick_2 = temp;
        }

        bool isCorrect = true;
        // 1x2 brick_2
        // Validate the position of 1x2 brick_2
        if (!Vertex.isEqual(m_1x2Brick_2.Position + 
                                new Vector3(20f, 24f, 0f), 
                                m_inverted2x2Brick.Position, 
                            0.001f))
        {
            isCorrect = false;
        }
        if (!isCorrect)
            return false;

        // 3x2 slope
        // Validate the position of 3x2 slope
        if (!Vertex.isEqual(m_3x2Slope.Position + 
                                new Vector3(-40f, 24f, 0f), 
                                m_inverted2x2Brick.Position, 
                            0.001f))
        {
            isCorrect = false;
        }
        if (!isCorrect)
            return false;
        
        // 1x2 brick_2
        // Validate the orientation of 1x2 science brick
        if (!Vertex.FastApproximately(Vector3.Dot(m_1x2Brick_2.TransformMatrix.MultiplyVector(Vector3.up), Vector3.up),
                                      1f, 0.001f))
        {
            isCorrect = false;
        }
		if (!isCorrect) 
			return false;

        // 3x2 slope		
        // Validate the orientation of 3x2 science brick
        if (!Vertex.FastApproximately(Vector3.Dot(m_3x2Slope.TransformMatrix.MultiplyVector(Vector3.up), Vector3.up),
                                      1f, 0.001f))
        {
            isCorrect = false;
        }
        if (!isCorrect)
            return false;

        // 1x2 brick_2
        // Validate the direction of 1x2 science brick     
        if (!Vertex.FastApproximately(Vector3.Dot(m_1x2Brick_2.TransformMatrix.MultiplyVector(Vector3.forward), 
                                                  m_1x2Brick_1.TransformMatrix.MultiplyVector(Vector3.forward)), 
                                 1f, 0.001f))
        {
            if (!Vertex.FastApproximately(Vector3.Dot(m_1x2Brick_2.TransformMatrix.MultiplyVector(Vector3.forward), 
                                                      m_1x2Brick_1.TransformMatrix.MultiplyVector(Vector3.forward)), 
                                     -1f, 0.001f))
            {
                isCorrect = false;
            }
        }
        if (!isCorrect)
            return false;
        
        // 3x2 slope       
        // Validate the direction of 3x2 science brick
        if (!Vertex.FastApproximately(Vector3.Dot(m_3x2Slope.TransformMatrix.MultiplyVector(Vector3.forward), 
                                                      m_inverted2x2Brick.TransformMatrix.MultiplyVector(Vector3.forward)),
                                      1f, 0.001f))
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
        if (!checkMission(m_1x2Brick_1, m_1x2Brick_2,m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope))
            return;
        
        // Set before unsubscribing, so CheckMissionIsCompleted stays true after the handler is
        // removed.
        m_isCompleted = true;

        RestoreConfig();
    }

    /*
     * You need to write your own logic to recover the state of the room to what it was before you change it to what you need for your mission
     */
    public void RestoreConfig()
    {
        // Only unsubscribes. The bricks added by ConfigureInitialState stay in the scene.
        SelectionManager.Instance.onPostChangeDraggingState -= OnHandleDraggingStateChanged;
    }
}
