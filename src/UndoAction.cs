/*
 * Base class for model-editing undo actions. The constructor snapshots the active model, the chain
 * of submodel parts being edited and the assembly editing part. setEditingPart puts that context
 * back, and each subclass calls it before changing the model.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class UndoAction : IUndoAction {
    // 拆分出子模型时可能会同时改变多层的编辑状态
    private List<LDrawPart> submodelEditingHList;

    private LDrawModel avtiveModel;

    // assembly editing part is not in editing part hierachy list
    private LDrawPart assemblyEditingPart;

    public UndoAction () {
        avtiveModel = BelleMex.Instance.LoadedFile.ActiveModel;
        if (SubModelEditingManager.Instance.EditingPartHList != null) {
            submodelEditingHList = new List<LDrawPart> (SubModelEditingManager.Instance.EditingPartHList);
        }
        assemblyEditingPart = AssemblyManager.Instance.EditingPart;
    }

    public void setEditingPart () {
        // The active model is assigned only when it differs from the current one.
        if (avtiveModel != BelleMex.Instance.LoadedFile.ActiveModel) {
            BelleMex.Instance.LoadedFile.ActiveModel = avtiveModel;
        }

        // Editing is reset first, then each part of the saved hierarchy is assigned in the
        // snapshot's order to rebuild the nested editing state level by level.
        SubModelEditingManager.Instance.EditingPart = null;

        if (submodelEditingHList != null && submodelEditingHList.Count > 0) {
            foreach (LDrawPart part in submodelEditingHList) {
                SubModelEditingManager.Instance.EditingPart = part;
            }
        }

        // This is restored even when null, which clears any assembly part that is being edited
        // when the action runs.
        AssemblyManager.Instance.EditingPart = assemblyEditingPart;
    }

    public abstract void undo ();

    public abstract void redo ();
}
