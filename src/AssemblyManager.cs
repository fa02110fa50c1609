/*
 * Tracks the single part being edited as an assembly brick and switches that editing state on and
 * off. Assigning EditingPart first tears down any earlier editing state, then either edits the
 * part as it is or points it at a fresh copy of its model registered as a sub-model, and then
 * notifies the sub-model editing manager. Clearing it ends the edit through the wrapper.
 */
using UnityEngine;

public class AssemblyManager
{
    private static AssemblyManager _instance = null;
    private static readonly object syncRoot = new object();

    private AssemblyManager() { }

    public static AssemblyManager Instance
    {
        get
        {
            lock (syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new AssemblyManager();
                }
            }
            return _instance;
        }
    }


    private LDrawPart m_editingAssemblyBrick;
    public LDrawPart EditingPart
    {
        get
        {
            return m_editingAssemblyBrick;
        }
        set
        {
            // Reassigning the same part, null to null included, does nothing, so the notifications
            // fire only on a real change.
            if (m_editingAssemblyBrick == value)
            {
                return;
            }

            Debug.Log("EditingAssemblyBrick: " + (value == null ? "null" : value.PartName));
            DeactiveAssemblyMode();

            if (value != null)
            {
                // A copy is made when the model is not yet flagged as a modified assembly brick,
                // or is flagged as assigned to more than one part in the world; otherwise the
                // part's own model is edited directly.
                if (value.Model.IsModifiedAssemblyBrick == false || value.Model.IsHaveMoreThanOneAssignedPartInWorld)
                {
                    m_editingAssemblyBrick = generateNewAssemblyLDrawPart(value);
                }
                else
                {
                    m_editingAssemblyBrick = value;
                }
            }

            SubModelEditingManager.Instance.NotifyEditingSubModelChanged();
            SubModelEditingManager.Instance.NotifyPostEditingSubModelChanged();

            if (m_editingAssemblyBrick == null)
            {
                BelleMexWrapper.Instance.EndEditAssemblyBrick(true);
            }
        }
    }

    public LDrawPart generateNewAssemblyLDrawPart(LDrawPart part)
    {
        Debug.Log("generateNewAssemblyLDrawPart");
        // The part leaves connectivity before its model is swapped and is added back afterwards,
        // so connectivity is rebuilt from the new model; the same part object is changed in place
        // and returned.
        GlobalConnectivityManager.Instance.removePart(part.ParentStep, part);

        LDrawModel newModel = generateNewAssemblyLDrawModel(part.Model);


        part.PartName = newModel.FileName;
        part.Model = newModel;

		BelleMex.Instance.LoadedFile.addSubModel(newModel, true);
        part.Model.notifyModified();

        GlobalConnectivityManager.Instance.addPart(part);

        return part;
    }

    public LDrawModel generateNewAssemblyLDrawModel(LDrawModel model)
    {
        LDrawModel assemblyBrickModel = new LDrawModel(BelleMex.Instance.LoadedFile, model);
        assemblyBrickModel.IsSubModel = true;
        if (string.IsNullOrEmpty(assemblyBrickModel.OriginalFilename))
        {
            assemblyBrickModel.OriginalFilename = model.FileName;
        }
        assemblyBrickModel.Description = model.Description;
        assemblyBrickModel.ModelName = model.ModelName;

       
        return assemblyBrickModel;
    }

    private void DeactiveAssemblyMode()
    {
        if (EditingPart == null)
        {
            return;
        }


        SelectionManager.Instance.IsOnDraggingBrick = false;
        SelectionManager.Instance.DraggingBrick = null;
        EditingPart.Model.notifyModified();
        m_editingAssemblyBrick = null;
	}
}
