using UnityEngine;

/// <summary>
/// Gives a part its own copy of its submodel. Undo relinks the part to the shared model and drops
/// the copy from the file; redo puts the copy back and relinks the part to it.
/// </summary>
public class UnlinkSubmodelAction : UndoAction {
    private LDrawPart part;
    private LDrawModel oldModel;
    private LDrawModel newModel;

    public UnlinkSubmodelAction () {
    }

    /// <summary>
    /// newModel is the copy the unlink made; it is already in the loaded file.
    /// </summary>
    public UnlinkSubmodelAction (LDrawPart part, LDrawModel oldModel, LDrawModel newModel) : this () {
        this.part = part;
        this.oldModel = oldModel;
        this.newModel = newModel;
    }

    public override void undo () {
        setEditingPart ();
        BelleMexWrapper.Instance.linkAPartToSubModel (part, oldModel, false);
        BelleMex.Instance.LoadedFile.removeSubModel (newModel);
    }

    public override void redo () {
        setEditingPart ();
        BelleMex.Instance.LoadedFile.addSubModel (newModel, true);
        BelleMexWrapper.Instance.linkAPartToSubModel (part, newModel, false);
    }
}
