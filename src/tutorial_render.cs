/*
 * Rebuilds the same coloured lever model as the share step. It enables the current viewport, the
 * shortcut keys, the search box and the ToolBar_Render button, and completes on that button's
 * OnShow. ConfigureInitialState, run by the constructor, subscribes OnHandleRenderImageShow,
 * enables the button's collider, adds a blinking highlight over it and places eleven parts. This
 * step makes no Tutorial_EventGuard calls. Completion leaves the handler attached; RestoreConfig
 * removes it and destroys the highlight.
 */
using UnityEngine;

public class Tutorial_Render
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
    /// Highlight over the render button widget, destroyed by RestoreConfig.
    /// </summary>
    private Tutorial_BlinkSprite m_blinkSprite;

    public Tutorial_Render()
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
        ViewportsManager.Instance.CurrentViewport.GetComponent<BoxCollider>().enabled = true;
        // Unlike the share step, only the current viewport is enabled, and its own BoxCollider is
        // enabled as well.
        ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IgnoreEvent = false;

        // enable shortcut keyboard
        KeyboardShortCutManager.current.IgnoreEvent = false;

        // enable search part manually
        SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = true;
        SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = true;

        // enable show rener dialog
        ToolBar_Render.Current.OnShow += OnHandleRenderImageShow;
        // The collider is enabled only after the handler is subscribed, so OnShow already has this
        // listener when a click can first arrive.
        ToolBar_Render.Current.GetComponent<BoxCollider>().enabled = true;

        // apply blink effect
        m_blinkSprite = Tutorial_BlinkSprite.Instantiate(ToolBar_Render.Current.GetComponent<UIWidget>());

        // setup the initial mission state
        LDrawPart part = null;

        // 3004
        m_1x2Brick_1 = part = new LDrawPart("3004.dat");
        // Every part below uses the same file, colour and transform as in Tutorial_Share: the
        // ColorCode 4 slope, ColorCode 0 levers, sticks at y -66 and the -20 degree X tilt on the
        // second stick.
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
        part.ColorCode = 4;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-30, -56, 0),
      Quaternion.Euler(0f, -90f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);


        // lever Base
        m_lever_Base_1 = part = new LDrawPart("4592.dat");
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
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-90, -66, -10),
      Quaternion.Euler(0f, 0f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // lever Stick
        m_lever_Stick_2 = part = new LDrawPart("4593.dat");
        part.ColorCode = 0;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-90, -66, 10),
      Quaternion.Euler(-20f, 0f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);
    }

    void OnHandleRenderImageShow()
    {
        // Each OnShow sets the flag again until RestoreConfig unsubscribes.
        m_isCompleted = true;
    }

    public void RestoreConfig()
    {
        // GameObject.Destroy is deferred until after the current Update loop, so the highlight is
        // removed at the end of this frame rather than at once.
        if(m_blinkSprite != null)
        {
            GameObject.Destroy(m_blinkSprite.gameObject);
        }
        
        // After removal, opening the render dialog no longer touches this step's flag.
        ToolBar_Render.Current.OnShow -= OnHandleRenderImageShow;

    }
}
