/*
 * Undo record for renaming a model. The old name is read from the model's FileName at
 * construction, so the action has to be created before the rename takes effect. Undo and redo pass
 * the stored name to the wrapper.
 */
using UnityEngine;

public class RenameModelAction : UndoAction {
    private LDrawModel model;
    private string oldName;

    private string newName;

    public RenameModelAction () {
    }

    public RenameModelAction (LDrawModel model, string newName) : this () {
        this.model = model;
        this.oldName = model.FileName;
        this.newName = newName;
    }

    public override void undo () {
        setEditingPart ();
        BelleMexWrapper.Instance.renameModel (model, oldName, false, true);
    }

    public override void redo () {
        setEditingPart ();
        BelleMexWrapper.Instance.renameModel (model, newName, false, true);
    }
}
