/*
 * Undo record for relinking a group of parts to one submodel. For each part it keeps the previous
 * model and transform, in lists indexed in parallel with partList. It reads the parts' current
 * transforms as the new ones, so it has to be built after the parts are linked and placed.
 */
using UnityEngine;
using System.Collections.Generic;

public class LinkSubmodelsAction : UndoAction {
    private List<LDrawModel> oldModelList;
    private LDrawModel newModel;
    private List<LDrawPart> partList;
    private List<Matrix4x4> oldTransformList;
    private List<Matrix4x4> newTransformList;

    public LinkSubmodelsAction () {
    }

    public LinkSubmodelsAction (List<LDrawPart> partList, List<LDrawModel> oldModelList, List<Matrix4x4> oldTransformList, LDrawModel newModel) : this () {
        this.oldModelList = oldModelList;
        this.newModel = newModel;
        this.partList = partList;
        this.oldTransformList = oldTransformList;
        this.newTransformList = new List<Matrix4x4> ();
        foreach (LDrawPart part in partList) {
            // Transforms are read now, so they capture the state after the link.
            newTransformList.Add (part.TransformMatrix);
        }
    }

    public override void undo () {
        setEditingPart ();
        for (int i = 0; i < partList.Count; i++) {
            // A part that already belongs to the target model is skipped, and its transform is
            // left unchanged.
            if (partList [i].Model == oldModelList [i]) {
                continue;
            }
            BelleMexWrapper.Instance.linkAPartToSubModel (partList [i], oldModelList [i], false);
            // The transform is set after relinking, which replaces whatever transform the link
            // call left on the part.
            partList [i].TransformMatrix = oldTransformList [i];
        }
    }

    public override void redo () {
        setEditingPart ();
        for (int i = 0; i < partList.Count; i++) {
            if (partList [i].Model == newModel) {
                continue;
            }
            BelleMexWrapper.Instance.linkAPartToSubModel (partList [i], newModel, false);
            partList [i].TransformMatrix = newTransformList [i];
        }
    }
}
