using UnityEngine;

/**
 *  05. Placing feelers
 *  Ask the user to find the small levers in the gallery
 *  and place them on the 1x2 brick
 *  
 */
public class Tutorial_PlaceFeelers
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
    /// <summary>
    /// The lever parts are not created here. The drag handler finds them in the active model after
    /// each drag, so they stay null until the user places them.
    /// </summary>
    private LDrawPart m_lever_Base_1;
    private LDrawPart m_lever_Base_2;
    private LDrawPart m_lever_Stick_1;
    private LDrawPart m_lever_Stick_2;

    public Tutorial_PlaceFeelers()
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
        // Disable search box
        Transform searchBox = SearchBox.Current.transform;
        // Turns off the colliders so the user cannot edit or clear the preset "lever small"
        // search. RestoreConfig does not turn them back on.
        searchBox.Find("text").GetComponent<BoxCollider>().enabled = false;
        searchBox.Find("Delete").GetComponent<BoxCollider>().enabled = false;

        // Looking for lever
        GalleryPanel.current.onGalleryPanelUpdated += OnHandleGalleryPanelUpdated;
        SearchBox.Current.Search("lever small");
        SetBlinkBrickTexture(true);
        // Subscribed before the bricks are added and before input is blocked.
        SelectionManager.Instance.onPostChangeDraggingState += OnHandleDraggingStateChanged;
        
        // Set a mission

        /* 
         * Create Bricks
         */
        LDrawPart ldPart = null;

        // 1x2 brick
        m_1x2Brick_1 = ldPart = new LDrawPart("3004.dat");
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
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-70, -32f, 0f), Quaternion.Euler(0, -90, 0), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);

        // 1x3 slope
        m_1x3Slope_1 = ldPart = new LDrawPart("4286.dat");
        ldPart.ColorCode = 15;
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-30f, -32f, -10f), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);

        m_1x3Slope_2 = ldPart = new LDrawPart("4286.dat");
        ldPart.ColorCode = 15;
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-30f, -32f, 10f), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);

        // 1x2 brick
        m_1x2Brick_2 = ldPart = new LDrawPart("3004.dat");
        ldPart.ColorCode = 15;
        // The bricks from the previous step already start in their solved places, so only the
        // lever check decides completion.
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-90f, -56f, 0f), Quaternion.Euler(0f, 90f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);

        // 3x2 slope
        m_3x2Slope = ldPart = new LDrawPart("3298.dat");
        ldPart.ColorCode = 15;
        ldPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-30f, -56f, 0f), Quaternion.Euler(0, -90, 0), Vector3.one);
        BelleMex.Instance.addBrick(ldPart);
        
        // Block useless scenes
        // When a user start to select a mission, he or she can not use any button except for clicking back button or requested button.
        // Otherwise, it will be a mess.
        Tutorial_EventGuard.BlockToolBar();
        Tutorial_EventGuard.BlockTabBar();
        Tutorial_EventGuard.BlockRightPanel();
        Tutorial_EventGuard.BlockStatusBar();
        Tutorial_EventGuard.BlockBottomPanelWOGallery();
        Tutorial_EventGuard.BlockMenubarForWindow();

    }

    /// <summary>
    /// All eleven parts are passed in. The static check rebuilds the previous step's check and then
    /// adds the lever rules.
    /// </summary>
    public static bool checkMission(LDrawPart m_1x2Brick_1, LDrawPart m_1x2Brick_2, LDrawPart m_2x3Plate,
                                    LDrawPart m_inverted2x2Brick, LDrawPart m_1x3Slope_1, LDrawPart m_1x3Slope_2,
                                    LDrawPart m_3x2Slope, LDrawPart m_lever_Base_1, LDrawPart m_lever_Base_2, 
                                    LDrawPart m_lever_Stick_1, LDrawPart m_lever_Stick_2)
    {
        if (!Tutorial_Place33_3x2.checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, 
                                               m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope))
            return false;

        bool isCorrect = true;

        // make sure is there any part is null (avoid error occured). those parts must be created.
        if (m_lever_Base_1 == null || m_lever_Base_2 == null || m_lever_Stick_1 == null || m_lever_Stick_2 == null)
            return false;
        
        // sort those lever and stick
        if (Vertex.FastCompare(m_lever_Base_1.Position.z, m_lever_Base_2.Position.z, 0.001f) > 0)
        {
            var temp = m_lever_Base_1;
            m_lever_Base_1 = m_lever_Base_2;
            m_lever_Base_2 = temp;
        }
        if (Vertex.FastCompare(m_lever_Stick_1.Position.z, m_lever_Stick_2.Position.z, 0.001f) > 0)
        {
            var temp = m_lever_Stick_1;
            m_lever_Stick_1 = m_lever_Stick_2;
            m_lever_Stick_2 = temp;
        }
        
        // lever_Base_1
        // Validate the position of lever_Base_1
        if (!Vertex.isEqual(m_lever_Base_1.Position + new Vector3(40f, 32f, 10f), m_1x2Brick_1.Position, 0.001f))
        {
        	isCorrect = false;
        }

		if (!isCorrect) 
			return false;
        
        // lever_Base_2
        // Validate the position of lever_Base_2
        if (!Vertex.isEqual(m_lever_Base_2.Position + new Vector3(40f, 32f, -10f), m_1x2Brick_1.Position, 0.001f))
        {
        	isCorrect = false;
        }

		if (!isCorrect) 
			return false;
        
        // lever_Stick_1
        // Validate the position of lever_Stick_1
        if (!Vertex.isEqual(m_lever_Stick_1.Position + new Vector3(40f, 32f, 10f), m_1x2Brick_1.Position, 0.001f))
        {
        	isCorrect = false;
        }

		if (!isCorrect) 
			return false;
        
        // lever_Stick_2
        // Validate the position of lever_Stick_2
        if (!Vertex.isEqual(m_lever_Stick_2.Position + new Vector3(40f, 32f, -10f), m_1x2Brick_1.Position, 0.001f))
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
    private void OnHandleDraggingStateChanged()
    {
        // The event also fires when a drag starts. Checking only once the drag has ended avoids
        // judging a part while it is still moving.
        if (SelectionManager.Instance.IsOnDraggingBrick)
            return;

        // Reset before every scan so a lever that was deleted since the last drag is not kept.
        m_lever_Base_1 = null;
        m_lever_Base_2 = null;
        m_lever_Stick_1 = null;
        m_lever_Stick_2 = null;
        foreach (LDrawPart part in BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList)
        {
            if (part.PartName.Equals("4592.dat"))
            {
                if (m_lever_Base_1 == null)
                    m_lever_Base_1 = part;
                else if (m_lever_Base_2 == null)
                    m_lever_Base_2 = part;
                else
                    return;
            }
            else if (part.PartName.Equals("4593.dat"))
            {
                if (m_lever_Stick_1 == null)
                    m_lever_Stick_1 = part;
                else if (m_lever_Stick_2 == null)
                    m_lever_Stick_2 = part;
                else
                    return;
            }
        }

        if (!checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope, m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2))
            return;
        
        m_isCompleted = true;

        RestoreConfig();
    }

    private void SetBlinkBrickTexture(bool isEnable)
    {
        // Also re-enables each gallery tile's collider, including when blinking is switched off.
        for (int idx = 0; idx < GalleryPanel.current.transform.Find("Grid").childCount; idx++)
        {
            BrickTexture brickTexture = GalleryPanel.current.transform.Find("Grid").GetChild(idx).GetComponent<BrickTexture>();
            brickTexture.GetComponent<BoxCollider>().enabled = true;
            if (isEnable)
            {
                if (brickTexture.BucketItem != null)
                    brickTexture.IsBlinking = brickTexture.BucketItem.ModelFileName.Equals("4592.dat") || GalleryPanel.current.transform.Find("Grid").GetChild(idx).GetComponent<BrickTexture>().BucketItem.ModelFileName.Equals("4593.dat");
                else
                    brickTexture.IsBlinking = false;
            }
            else
                brickTexture.IsBlinking = false;
        }
    }

    /// <summary>
    /// The gallery rebuilds its tiles after a search or refresh, so the blinking must be set again
    /// each time.
    /// </summary>
    private void OnHandleGalleryPanelUpdated()
    {
        SetBlinkBrickTexture(true);
    }

    /*
     * Because the gallery panel will be refresh due to the search filter changed.
     * Even though the filter is not about lever, but the bricktexture instance will be refresh.
     * We need to clean BrickTexture for next mission.
     */
    public void RestoreConfig()
    {
        SelectionManager.Instance.onPostChangeDraggingState -= OnHandleDraggingStateChanged;
        GalleryPanel.current.onGalleryPanelUpdated -= OnHandleGalleryPanelUpdated;
        SetBlinkBrickTexture(false);
        // Clears the search so the gallery shows every part again for the next step.
        SearchBox.Current.Search(string.Empty);
    }
}
