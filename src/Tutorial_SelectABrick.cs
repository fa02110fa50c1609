/*
 * Places one unselected brick and completes as soon as the selection holds exactly one brick.
 * ConfigureInitialState, run by the constructor, registers OnHandleSelection on
 * SelectionManager.onChanged. That handler sets isCompleted and unregisters itself through
 * RestoreConfig, so later selection changes cannot run it again.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tutorial_SelectABrick
{
    public delegate bool BoolDelegate();
    public BoolDelegate onComplete;

    bool isCompleted = false;

    public Tutorial_SelectABrick()
    {
        ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted()
    {
        return isCompleted;
    }

    public void OnHandleSelection()
    {
        // An empty selection, or one of two or more bricks, leaves the step open until a later
        // change brings the count back to one.
        if(SelectionManager.Instance.SelectingCount == 1)
        {
            isCompleted = true;

            this.RestoreConfig();
        }
    }

    public void ConfigureInitialState()
    {
        EventDelegate.Add(SelectionManager.Instance.onChanged, OnHandleSelection);

        LDrawPart part = new LDrawPart("3004.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
              new Vector3((float)(0), (float)(-24), (float)10),
      Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(part);

        // enable controlling in 3D viewport
        ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IgnoreEvent = false;

        Tutorial_EventGuard.BlockAllWOScene();
    }

    public void RestoreConfig()
    {
        EventDelegate.Remove(SelectionManager.Instance.onChanged, OnHandleSelection);
    }
}
