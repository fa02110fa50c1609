/*
 * Sets up a one-brick scene with that brick already selected, and completes once the user presses
 * a key that the preferences map to rotation. The constructor runs ConfigureInitialState, which
 * places and selects the brick, enables the viewports and shortcut keys, and hooks
 * OnHandleKeyInput into UICamera.onKey. That handler sets isCompleted and unhooks itself through
 * RestoreConfig. Callers read the result through CheckMissionIsCompleted.
 */
using UnityEngine;

public class Tutorial_RotateABrick
{
    public delegate bool BoolDelegate();
    public BoolDelegate onComplete;

    bool isCompleted = false;

    public Tutorial_RotateABrick()
    {
        ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted()
    {
        return isCompleted;
    }

    public void OnHandleKeyInput(GameObject obj, KeyCode keyCode)
    {
        // Keys count only while exactly one brick is selected, so every key press does nothing
        // after the brick is deselected or a second brick is added.
        if(SelectionManager.Instance.SelectingCount == 1)
        {
            // Arrow keys count only while they are set to rotate bricks; with the Move keyset they
            // are ignored.
            if (Preferences.Instance.BelleMexConfig.KeysetForArrow == KeySetT.Rotate)
            {
                if (keyCode == KeyCode.LeftArrow || keyCode == KeyCode.RightArrow || keyCode == KeyCode.UpArrow || keyCode == KeyCode.DownArrow)
                {
                    isCompleted = true;
                }
            }
            // The two keysets are tested independently, so when both are set to Rotate, either
            // group of four keys completes the mission.
            if (Preferences.Instance.BelleMexConfig.KeysetForAWSD == KeySetT.Rotate)
            {
                if (keyCode == KeyCode.A || keyCode == KeyCode.W || keyCode == KeyCode.S || keyCode == KeyCode.D)
                {
                    isCompleted = true;
                }
            }

            if (isCompleted)
            {
                // Unhooking on the first success means later key presses never reach this handler
                // again.
                this.RestoreConfig();
            }
        }
    }

    public void ConfigureInitialState()
    {
        LDrawPart part = new LDrawPart("3004.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3((float)(0), (float)(-24), (float)10),
      Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(part);
        SelectionManager.Instance.addToSelection(part, false);

        // enable controlling in 3D viewport
        foreach(Viewport viewport in ViewportsManager.Instance.ViewportList)
        {
            viewport.ViewportBrickControl.IgnoreEvent = false;
        }

        UICamera.onKey += OnHandleKeyInput;

        // enable shortcut keyboard
        KeyboardShortCutManager.current.IgnoreEvent = false;

        Tutorial_EventGuard.BlockAllWOScene();
    }

    public void RestoreConfig()
    {
        UICamera.onKey -= OnHandleKeyInput;
    }
}
