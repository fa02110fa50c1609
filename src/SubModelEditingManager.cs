/*
 * For each active model of the loaded file, tracks the part being edited as a submodel, the chain
 * of parts entered to reach it, and that chain's combined transform. All three maps are keyed by
 * BelleMex.Instance.LoadedFile.ActiveModel, so switching the active model switches the whole
 * editing context. Setting EditingPart clears the selection, updates the chain and transform,
 * fires the change callbacks, then tells BelleMexWrapper to enter or leave submodel editing.
 * ParentCombinedTransformMatrix combines the stored chain transform with AssemblyManager's editing
 * part.
 */
using System.Collections.Generic;
using UnityEngine;

public class SubModelEditingManager {
    /// <summary>
    /// Per model: the part now being edited, or null when not editing.
    /// </summary>
    private Dictionary<LDrawModel, LDrawPart> modelToPartMap;
    /// <summary>
    /// Per model: the product of the transforms of the chain, with no assembly transform.
    /// </summary>
    private Dictionary<LDrawModel, Matrix4x4> modelToParentCombinedTransformMatrixMap;
    /// <summary>
    /// Per model: the parts entered in order, outermost first, ending with the current one.
    /// </summary>
    private Dictionary<LDrawModel, List<LDrawPart>> modelToEditingPartHMap;

    /// <summary>
    /// Private: the maps are only created by Instance.
    /// </summary>
    private SubModelEditingManager() {
    }

    public LDrawPart EditingPart {
        get {
            // No file loaded means nothing is being edited.
            if(BelleMex.Instance.LoadedFile == null) return null;
            if(!modelToPartMap.ContainsKey(BelleMex.Instance.LoadedFile.ActiveModel)){
                return null;
            }
            return modelToPartMap[BelleMex.Instance.LoadedFile.ActiveModel];
        }
        // Unlike the getter, this reads LoadedFile with no null check, so a file must be loaded
        // before it is set.
        set{
            LDrawPart prevTop = null;
            if(modelToPartMap.ContainsKey(BelleMex.Instance.LoadedFile.ActiveModel)){
                prevTop = modelToPartMap[BelleMex.Instance.LoadedFile.ActiveModel];
            }

            // Setting the same part again does nothing and fires no callbacks.
            if(prevTop == value) return;
            SelectionManager.Instance.clearSelection();
            
            Matrix4x4 curCombinedTransfrom;
            List<LDrawPart> curMultiLevel = null;
            if(!modelToEditingPartHMap.TryGetValue(BelleMex.Instance.LoadedFile.ActiveModel, out curMultiLevel)){
                curMultiLevel = new List<LDrawPart>();
                modelToEditingPartHMap.Add(BelleMex.Instance.LoadedFile.ActiveModel, curMultiLevel);
            }
            LDrawPart prev = prevTop;
            LDrawPart curTop = value;
            // Null leaves submodel editing for this model: the transform returns to identity and
            // the chain is emptied.
            if(curTop == null){
                modelToParentCombinedTransformMatrixMap[BelleMex.Instance.LoadedFile.ActiveModel] = Matrix4x4.identity;
                curMultiLevel.Clear();
            }else{
                // The new part's transform is multiplied on the right to go one level deeper.
                // Entering A then B stores A.TransformMatrix * B.TransformMatrix.
                if( modelToParentCombinedTransformMatrixMap.TryGetValue(BelleMex.Instance.LoadedFile.ActiveModel, out curCombinedTransfrom) ){
                    modelToParentCombinedTransformMatrixMap[BelleMex.Instance.LoadedFile.ActiveModel] = curCombinedTransfrom * value.TransformMatrix;
                }else{
                    modelToParentCombinedTransformMatrixMap[BelleMex.Instance.LoadedFile.ActiveModel] = value.TransformMatrix;
                }
                // Adds the part only if it is not already last, so the chain holds no repeated
                // neighbors.
                if(curMultiLevel.Count > 0){
                    if(curMultiLevel[curMultiLevel.Count-1] != curTop)
                        curMultiLevel.Add(curTop);
                }else{
                    curMultiLevel.Add(curTop);
                }
            }
            modelToPartMap[BelleMex.Instance.LoadedFile.ActiveModel] = curTop;

            // The first callback runs before the previous part's model is marked modified and the
            // second runs after it; the wrapper is told last.
            NotifyEditingSubModelChanged();
            if(prev != null){
                prev.Model.notifyModified();
            }
            NotifyPostEditingSubModelChanged();
            
            if(curTop == null){
                BelleMexWrapper.Instance.endEditingSubmodel();
            }else{
                // Passes the live chain list, which this class keeps changing on later sets.
                BelleMexWrapper.Instance.editSubmodel(curMultiLevel);
            }
        }
    }

    public void updateParentCombinedTransfom(){
        // This rebuilds the combined transform from scratch as each chain entry in order. The
        // setter instead adds one level at a time. Neither stores the assembly transform.
        Matrix4x4 curCombinedTransfrom = Matrix4x4.identity;
        if(EditingPartHList != null){
            foreach(var part in EditingPartHList){
                curCombinedTransfrom *= part.TransformMatrix;
            }
        }
        modelToParentCombinedTransformMatrixMap[BelleMex.Instance.LoadedFile.ActiveModel] = curCombinedTransfrom;
    }

    /// <summary>
    /// Null until EditingPart has been set at least once for the active model.
    /// </summary>
    public List<LDrawPart> EditingPartHList {
        get {
            if(modelToEditingPartHMap.ContainsKey(BelleMex.Instance.LoadedFile.ActiveModel)){
                return modelToEditingPartHMap[BelleMex.Instance.LoadedFile.ActiveModel];
            }else{
                return null;
            }
        }
    }

    public Matrix4x4 ParentCombinedTransformMatrix {
        get {
            Matrix4x4 mat;
            if(EditingPart == null){
                // With no submodel being edited, only the assembly editing part's transform
                // applies, or identity if none.
                return AssemblyManager.Instance.EditingPart == null ? Matrix4x4.identity : AssemblyManager.Instance.EditingPart.TransformMatrix;
            }
            if(!modelToParentCombinedTransformMatrixMap.ContainsKey(BelleMex.Instance.LoadedFile.ActiveModel)){
                return AssemblyManager.Instance.EditingPart == null ? Matrix4x4.identity : AssemblyManager.Instance.EditingPart.TransformMatrix;
            }else{
                mat = modelToParentCombinedTransformMatrixMap[BelleMex.Instance.LoadedFile.ActiveModel];
            }
            // The assembly transform is applied before the stored submodel chain here, which
            // holds only the chain itself.
            return AssemblyManager.Instance.EditingPart == null ? mat : AssemblyManager.Instance.EditingPart.TransformMatrix * mat;
        }
    }

    public List<LDrawPart> AllSubBricks {
        get {
            // Null when no submodel is being edited.
            if(EditingPart == null) return null;
            return EditingPart.AllSubBricks;
        }
    }

    static SubModelEditingManager _instance = null;
    static object syncRoot = new object();
    public static SubModelEditingManager Instance {
        get {
            // Locked so the maps are created exactly once even when Instance is first read from
            // several threads.
            lock (syncRoot) {
                if (_instance == null) {
                    SubModelEditingManager newManager = new SubModelEditingManager();
                    newManager.modelToPartMap = new Dictionary<LDrawModel, LDrawPart>();
                    newManager.modelToParentCombinedTransformMatrixMap = new Dictionary<LDrawModel, Matrix4x4>();
                    newManager.modelToEditingPartHMap = new Dictionary<LDrawModel, List<LDrawPart>>();
                    _instance = newManager;
                }
            }
            return _instance;
        }
    }
    public delegate void VoidDelegate();
    /// <summary>
    /// Raised from the EditingPart setter before the previous model is marked modified.
    /// </summary>
    public VoidDelegate onEditingSubModelChanged;
    public void NotifyEditingSubModelChanged(){
        if( onEditingSubModelChanged != null ){
            onEditingSubModelChanged();
        }
    }
    /// <summary>
    /// Raised after the previous model is marked modified, before the wrapper is told.
    /// </summary>
    public VoidDelegate onPostEditingSubModelChanged;
    public void NotifyPostEditingSubModelChanged(){
        if( onPostEditingSubModelChanged != null ){
            onPostEditingSubModelChanged();
        }
    }
    public bool IsEditingPart{
        get{
            return EditingPart != null;
        }
    }
    /// <summary>
    /// True when editing either a submodel here or a part in AssemblyManager.
    /// </summary>
    public bool IsEditingSubmodelOrAssembly{
        get{
            return EditingPart != null || AssemblyManager.Instance.EditingPart != null;
        }
    }
}
