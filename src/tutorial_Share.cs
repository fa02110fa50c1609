/*
 * Rebuilds the finished lever model and enables the scene, the search box and the
 * Toolbar_LogIntoPriviNex entry. The step is marked complete on that entry's OnShow.
 * ConfigureInitialState, called by the constructor, subscribes OnHandleLoginToPrivinexShow,
 * enables two colliders under the entry, adds a blinking highlight, places eleven parts and blocks
 * other UI areas. Unlike the selection steps, completion does not unsubscribe; RestoreConfig must
 * be called to remove the handler and destroy the highlight.
 */
using UnityEngine;

/// <summary>
/// Tutorial step that rebuilds the coloured lever model and completes when the login-to-PriviNex
/// panel is shown.
/// </summary>
public class Tutorial_Share
{
    public delegate bool BoolDelegate();
    public BoolDelegate onComplete;

    /// <summary>
    /// Set by the OnShow handler and never cleared.
    /// </summary>
    private bool m_isCompleted;
    private LDrawPart m_1x2Brick_1;
    private LDrawPart m_1x2Brick_2;
    private LDrawPart m_2x3Plate;
    private LDrawPart m_inverted2x2Brick;
    private LDrawPart m_1x3Slope_1;
    private LDrawPart m_1x3Slope_2;
    private LDrawPart m_3x2Slope;
    private LDrawPart m_lever_Base_1;
    private LDrawPart m_lever_Base_2;
    private LDrawPart m_lever_Stick_1;
    private LDrawPart m_lever_Stick_2;

    /// <summary>
    /// Highlight created over the login toolbar widget and destroyed by RestoreConfig.
    /// </summary>
    private Tutorial_BlinkSprite m_blinkSprite;

    public Tutorial_Share()
    {
        ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted()
    {
        return m_isCompleted;
    }

    public void ConfigureInitialState()
    {
        // enable controlling in 3D viewport
        foreach (Viewport viewport in ViewportsManager.Instance.ViewportList)
        {
            viewport.ViewportBrickControl.IgnoreEvent = false;
        }

        // enable shortcut keyboard
        KeyboardShortCutManager.current.IgnoreEvent = false;

        // enable search part manually
        SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = true;
        SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = true;

        // enable login to priviNex
        Toolbar_LogIntoPriviNex.Current.OnShow += OnHandleLoginToPrivinexShow;
        // Turns on the colliders of the UserNameDropDown and LogInToPriviNex children so that they
        // receive clicks.
        Toolbar_LogIntoPriviNex.Current.transform.Find("UserNameDropDown").GetComponent<BoxCollider>().enabled = true;
        Toolbar_LogIntoPriviNex.Current.transform.Find("LogInToPriviNex").GetComponent<BoxCollider>().enabled = true;

        // apply blink effect
        m_blinkSprite = Tutorial_BlinkSprite.Instantiate(Toolbar_LogIntoPriviNex.Current.GetComponent<UIWidget>());

        // setup the initial mission state
        LDrawPart part = null;

        // 3004
        m_1x2Brick_1 = part = new LDrawPart("3004.dat");
        // The first six parts match the placement in Tutorial_SelectFeelers; the later parts
        // differ in colour and, for the sticks, in position.
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3((float)(-50), (float)(-32), (float)0),
      Quaternion.Euler(0f, 90f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // 3021
        m_2x3Plate = part = new LDrawPart("3021.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3((float)(-50), (float)(-8), (float)0),
      Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(part);

        // 3660
        m_inverted2x2Brick = part = new LDrawPart("3660.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3((float)(-70), (float)(-32), (float)0),
      Quaternion.Euler(0f, -90f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // 4286.dat
        m_1x3Slope_1 = part = new LDrawPart("4286.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-30, -32, -10),
      Quaternion.Euler(0f, 90f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // 4286.dat
        m_1x3Slope_2 = part = new LDrawPart("4286.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-30, -32, 10),
      Quaternion.Euler(0f, 90f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // 3004
        m_1x2Brick_2 = part = new LDrawPart("3004.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-90, -56, 0),
      Quaternion.Euler(0f, 90f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);


        // 3298
        m_3x2Slope = part = new LDrawPart("3298.dat");
        // The slope gets ColorCode 4 instead of the 15 used by the other bricks.
        part.ColorCode = 4;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-30, -56, 0),
      Quaternion.Euler(0f, -90f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);


        // lever Base
        m_lever_Base_1 = part = new LDrawPart("4592.dat");
        // All four lever parts use ColorCode 0.
        part.ColorCode = 0;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-90, -64, -10),
      Quaternion.Euler(0f, 0f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // lever Base
        m_lever_Base_2 = part = new LDrawPart("4592.dat");
        part.ColorCode = 0;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-90, -64, 10),
      Quaternion.Euler(0f, 0f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);


        // lever Stick
        m_lever_Stick_1 = part = new LDrawPart("4593.dat");
        part.ColorCode = 0;
        // The sticks sit at y -66, two units off the bases' -64, unlike the shared origin used in
        // the selection step.
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-90, -66, -10),
      Quaternion.Euler(0f, 0f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // lever Stick
        m_lever_Stick_2 = part = new LDrawPart("4593.dat");
        part.ColorCode = 0;
        // Only this stick is tilted, by -20 degrees about the X axis.
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-90, -66, 10),
      Quaternion.Euler(-20f, 0f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // Uses BlockToolBarWOLogIntoPriviNex in place of BlockToolBar; the other five block calls
        // match the selection step.
        Tutorial_EventGuard.BlockToolBarWOLogIntoPriviNex();
        Tutorial_EventGuard.BlockTabBar();
        Tutorial_EventGuard.BlockStatusBar();
        Tutorial_EventGuard.BlockRightPanel();
        Tutorial_EventGuard.BlockBottomPanel();
        Tutorial_EventGuard.BlockMenubarForWindow();
    }


    /// <summary>
    /// Runs on every OnShow until RestoreConfig removes it, and each run only sets the flag.
    /// </summary>
    void OnHandleLoginToPrivinexShow()
    {
        m_isCompleted = true;
    }

    public void RestoreConfig()
    {
        // Unity's null comparison is also true for a destroyed object, so this skips a highlight
        // that is missing or already gone.
        if (m_blinkSprite != null)
        {
            GameObject.Destroy(m_blinkSprite.gameObject);
        }

        // Once the handler is removed, later OnShow events no longer touch this step.
        Toolbar_LogIntoPriviNex.Current.OnShow -= OnHandleLoginToPrivinexShow;

    }


}
