/*
 * Undo record for moving or rotating bricks, holding a start and an end transform per part. The
 * transforms can be given up front. Alternatively, the start transforms are read from the parts
 * when a drag begins, and UpdateToTransform is called with the same parts when it ends. Undo or
 * redo applies one set in a single translateBricks call and then has the selection manager update
 * its initial transforms.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * Action from transforming a collection of bricks.
 */
public class TransformBricksAction : UndoAction {
    private Dictionary<LDrawPart, Matrix4x4> partToFromTransform;

    private Dictionary<LDrawPart, Matrix4x4> partToToTransform;

    public TransformBricksAction () {
        this.partToFromTransform = new Dictionary<LDrawPart, Matrix4x4> ();
        this.partToToTransform = new Dictionary<LDrawPart, Matrix4x4> ();
    }

    public TransformBricksAction (LDrawPart part, Matrix4x4 fromTransform, Matrix4x4 toTransform) : this () {
        partToFromTransform.Add (part, fromTransform);
        partToToTransform.Add (part, toTransform);
    }

    public TransformBricksAction (List<LDrawPart> partList, List<Matrix4x4> fromTransforms, List<Matrix4x4> toTransforms) : this () {
        for (int i = 0; i < partList.Count; i++) {
            // With indexer assignment, a part listed twice keeps its last pair. fromTransforms and
            // toTransforms must be at least as long as partList.
            partToFromTransform [partList [i]] = fromTransforms [i];
            partToToTransform [partList [i]] = toTransforms [i];
        }
    }

    public TransformBricksAction (List<LDrawPart> partList) : this () {
        for (int i = 0; i < partList.Count; i++) {
            partToFromTransform [partList [i]] = partList [i].TransformMatrix;
            // To transforms will be instantialized when dragging end
        }
    }

    /// <summary>
    /// Each part's current matrix is taken as its end state. A part not passed here has no end
    /// transform and is left out of redo.
    /// </summary>
    public void UpdateToTransform (List<LDrawPart> partList) {
        for (int i = 0; i < partList.Count; i++) {
            partToToTransform [partList [i]] = partList [i].TransformMatrix;
        }
    }

    public override void undo () {
        setEditingPart ();
        // With nothing recorded there is nothing to restore, and the selection is not touched
        // either.
        if (partToFromTransform.Count == 0) {
            return;
        }
        var partList = new List<LDrawPart> ();
        var transformList = new List<Matrix4x4> ();
        // Both lists are filled together, so transformList[i] always belongs to partList[i].
        foreach (LDrawPart part in partToFromTransform.Keys) {
            partList.Add (part);
            transformList.Add (partToFromTransform [part]);
        }
        BelleMexWrapper.Instance.translateBricks (partList, transformList, false);

        // This runs after the move, so the selection manager's stored initial transforms are
        // updated to the applied ones.
        SelectionManager.Instance.updateInitialTransform ();
    }

    public override void redo () {
        setEditingPart ();
        if (partToToTransform.Count == 0) {
            return;
        }
        var partList = new List<LDrawPart> ();
        var transformList = new List<Matrix4x4> ();
        foreach (LDrawPart part in partToToTransform.Keys) {
            partList.Add (part);
            transformList.Add (partToToTransform [part]);
        }
        BelleMexWrapper.Instance.translateBricks (partList, transformList, false);

        SelectionManager.Instance.updateInitialTransform ();
    }
}
