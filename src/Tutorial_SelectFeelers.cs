/*
 * Rebuilds an eleven-part model and pre-fills the part search. It completes once the model still
 * passes Tutorial_PlaceFeelers.checkMission and the selection is the four lever pieces.
 * ConfigureInitialState, run by the constructor, enables the viewports, shortcut keys and search
 * box, and registers OnHandleDraggingStateChanged on SelectionManager.onChanged. It also adds the
 * parts while keeping a reference to each, then blocks other UI areas. Each selection change made
 * outside a drag runs the static checkMission over the stored parts; on success the flag is set
 * and the handler unregisters.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tutorial_SelectFeelers
{
    public delegate bool BoolDelegate();
    public BoolDelegate onComplete;

    /// <summary>
    /// Set once by OnHandleDraggingStateChanged and never cleared.
    /// </summary>
    bool m_isCompleted;
    /// <summary>
    /// References kept so that checkMission can test these exact instances later. Each is assigned
    /// once in ConfigureInitialState; the two 4592 and two 4593 parts are the ones the selection
    /// test looks for.
    /// </summary>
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

    public Tutorial_SelectFeelers()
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
        // Registered before any part is added, so any call made during setup returns early unless
        // the selection already holds four parts that pass both checks.
        EventDelegate.Add(SelectionManager.Instance.onChanged, OnHandleDraggingStateChanged);

        // setup the initial mission state
        LDrawPart part = null;

        // serach "Lever small"
        SearchBox.Current.Search("lever small");

        // 3004
        m_1x2Brick_1 = part = new LDrawPart("3004.dat");
        // Each part is built the same way: file name, ColorCode 15, a translation, a Y-axis
        // rotation of 0, 90 or -90 degrees, and unit scale, then handed to
        // BelleMex.Instance.addBrick.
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
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-30, -56, 0),
      Quaternion.Euler(0f, -90f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);


        // lever Base
        m_lever_Base_1 = part = new LDrawPart("4592.dat");
        // Bases and sticks share positions pairwise at x -90, y -64 and z -10 or 10, so each stick
        // starts at the same origin as its base.
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-90, -64, -10),
      Quaternion.Euler(0f, 0f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // lever Base
        m_lever_Base_2 = part = new LDrawPart("4592.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-90, -64, 10),
      Quaternion.Euler(0f, 0f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);


        // lever Stick
        m_lever_Stick_1 = part = new LDrawPart("4593.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-90, -64, -10),
      Quaternion.Euler(0f, 0f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // lever Stick
        m_lever_Stick_2 = part = new LDrawPart("4593.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3(-90, -64, 10),
      Quaternion.Euler(0f, 0f, 0f), Vector3.one);
        BelleMex.Instance.addBrick(part);


        // Blocks six named UI areas after the scene is built; the viewports, shortcut keys and
        // search box colliders enabled above are not among them.
        Tutorial_EventGuard.BlockToolBar();
        Tutorial_EventGuard.BlockTabBar();
        Tutorial_EventGuard.BlockRightPanel();
        Tutorial_EventGuard.BlockStatusBar();
        Tutorial_EventGuard.BlockBottomPanel();
        Tutorial_EventGuard.BlockMenubarForWindow();
    }


    /// <summary>
    /// Static test that takes every part explicitly. Example: if the placement check passes and the
    /// bases and sticks are selected, SelectingCount is 4 and all four lookups succeed, so the
    /// result is true. Selecting a fifth part makes the count 5, and the result is false even
    /// though the lookups still pass.
    /// </summary>
    public static bool checkMission(
        LDrawPart m_1x2Brick_1,
        LDrawPart m_1x2Brick_2,
        LDrawPart m_2x3Plate,
        LDrawPart m_inverted2x2Brick,
        LDrawPart m_1x3Slope_1,
        LDrawPart m_1x3Slope_2,
        LDrawPart m_3x2Slope,
        LDrawPart m_lever_Base_1,
        LDrawPart m_lever_Base_2,
        LDrawPart m_lever_Stick_1,
        LDrawPart m_lever_Stick_2)
    {
        // The model must first pass the placement step's check, so a part moved out of place also
        // keeps this step open.
        if (!Tutorial_PlaceFeelers.checkMission(
            m_1x2Brick_1,
             m_1x2Brick_2,
             m_2x3Plate,
             m_inverted2x2Brick,
             m_1x3Slope_1,
             m_1x3Slope_2,
             m_3x2Slope,
             m_lever_Base_1,
             m_lever_Base_2,
             m_lever_Stick_1,
                m_lever_Stick_2))
        {
            return false;
        }

        if (SelectionManager.Instance.SelectingCount != 4)
            return false;

        if (!SelectionManager.Instance.isAlreadySelecting(m_lever_Base_1))
            return false;
        if (!SelectionManager.Instance.isAlreadySelecting(m_lever_Base_2))
            return false;
        if (!SelectionManager.Instance.isAlreadySelecting(m_lever_Stick_1))
            return false;
        if (!SelectionManager.Instance.isAlreadySelecting(m_lever_Stick_2))
            return false;

        return true;
    }

    void OnHandleDraggingStateChanged()
    {
        // Skips the check while a brick is being dragged, so a selection change in mid-drag cannot
        // complete the step before the drop.
        if (SelectionManager.Instance.IsOnDraggingBrick)
            return;

        if (!checkMission(
             m_1x2Brick_1,
             m_1x2Brick_2,
             m_2x3Plate,
             m_inverted2x2Brick,
             m_1x3Slope_1,
             m_1x3Slope_2,
             m_3x2Slope,
             m_lever_Base_1,
             m_lever_Base_2,
             m_lever_Stick_1,
                m_lever_Stick_2))
            return;

        m_isCompleted = true;

        // After unregistering, later selection changes, including deselecting the levers, cannot
        // test or reset the flag.
        RestoreConfig();
    }

    public void RestoreConfig()
    {
        EventDelegate.Remove(SelectionManager.Instance.onChanged, OnHandleDraggingStateChanged);
    }
}
