/*
 * Provides copy, cut and paste through a single shared instance that works in two modes. When
 * GameWorld.Current is null it handles page-design items: Copy stores a clone of the one selected
 * text, image, arrow, size-guide or color-guide item, and each Paste adds it again with a growing
 * offset. Otherwise it handles bricks: Copy stores world-space copies of the selected LDraw parts
 * and their center, and Paste adds them back into the current editing space. When the loaded file
 * has changed since the copy, Paste first recreates every submodel the parts reach into the new
 * file, renaming as needed. mirroredPaste works on the live selection instead of the stored
 * copies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CopyNPasteManager
{
    private static CopyNPasteManager _instance = null;
    public static CopyNPasteManager Instance
    {
        get
        {
            // Created lazily under the syncRoot lock. syncRoot is a static field initialized with
            // the type, so it exists before the first get.
            lock (syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new CopyNPasteManager();
                }
            }
            return _instance;
        }
    }

    public delegate void VoidDelegate();
    /// <summary>
    /// onChanged fires after a Copy or Cut that found something to take. onPreparePasted fires at
    /// the start of every Paste(Vector3, ...) call, even one that is then rejected. onPasted fires
    /// after a successful brick paste or mirroredPaste. Page-mode pastes raise none of them.
    /// </summary>
    public VoidDelegate onChanged = null;
    public VoidDelegate onPasted = null;
    public VoidDelegate onPreparePasted = null;

    /// <summary>
    /// The brick-mode clipboard: copies of parts whose transforms are in world space.
    /// </summary>
    private List<LDrawPrimitive> primitiveList = null;
    /// <summary>
    /// Compared by reference at paste time to choose between the same-file path and the path that
    /// recreates submodels.
    /// </summary>
    private LDrawFile originalFile = null;

    /// <summary>
    /// The page-mode clipboard; Copy puts at most one item in it.
    /// </summary>
    private List<Ins_IContentItemData> contentItemDataList = null;
    /// <summary>
    /// Cumulative shift applied to repeated page pastes; each Copy resets it to zero.
    /// </summary>
    private float pasteOffsetX, pasteOffsetY;

    /// <summary>
    /// Average part position at copy time. A hover paste uses it to move the copied group so its
    /// center lands under the cursor.
    /// </summary>
    private Vector3 centerPos = Vector3.zero;
    private CopyNPasteManager()
    {
        primitiveList = new List<LDrawPrimitive>();

        contentItemDataList = new List<Ins_IContentItemData>();
    }

    public bool IsEmpty
    {
        get
        {
            // Only the list for the current mode is checked, so data copied in the other mode does
            // not count.
            if (GameWorld.Current != null)
            {
                return primitiveList.Count == 0;
            }
            else
            {
                return contentItemDataList.Count == 0;
            }
        }
    }

    public Vector3 CenterPos
    {
        get
        {
            return centerPos;
        }
    }

    public bool Copy(bool ignoreEvent = false)
    {
        // Reset here so the first paste after any copy lands 0.01 away from the source.
        pasteOffsetX = pasteOffsetY = 0;

        bool isCopy = false;

        if (GameWorld.Current == null)
        {
            // The list is cleared first, so copying with nothing selected empties the page
            // clipboard. A clone is stored instead of the live item data.
            contentItemDataList.Clear();
            if (Ins_PageDesign_PageView.Current != null)
            {
                if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text)
                {
                    contentItemDataList.Add((Ins_TextItemData)Ins_PageDesign_PageView.Current.SelectingTextItemMeta.ItemData.Clone());
                    isCopy = true;
                }
                else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image)
                {
                    contentItemDataList.Add((Ins_ImageItemData)Ins_PageDesign_PageView.Current.SelectingImageItemMeta.ItemData.Clone());
                    isCopy = true;
                }
                else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow)
                {
                    contentItemDataList.Add((Ins_ArrowItemData)Ins_PageDesign_PageView.Current.SelectingArrowItemMeta.ItemData.Clone());
                    isCopy = true;
                }
                else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide)
                {
                    contentItemDataList.Add((Ins_SizeGuideItemData)Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta.ItemData.Clone());
                    isCopy = true;
                }
                else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide)
                {
                    contentItemDataList.Add((Ins_ColorGuideItemData)Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta.ItemData.Clone());
                    isCopy = true;
                }
            }
        }
        else
        {
            primitiveList.Clear();
            LDrawPart part = null;
            float avgX = 0, avgY = 0, avgZ = 0;

            originalFile = BelleMex.Instance.LoadedFile;
            List<LDrawPart> selectingList = SelectionManager.Instance.SortedSelectingList;

            for (int i = 0; i < selectingList.Count; ++i)
            {
                part = new LDrawPart(selectingList[i]);
                if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                {
                    // While a submodel is being edited, the parent transform is pre-multiplied to
                    // put the copy in world space. Paste applies the inverse of the parent
                    // transform in effect at that time, so parts keep their world placement across
                    // editing contexts.
                    part.TransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * part.TransformMatrix;
                }

                isCopy = true;

                avgX += part.Position.x;
                avgY += part.Position.y;
                avgZ += part.Position.z;

                primitiveList.Add(part);
            }

            // Position is read after the transform change, so this center is in world space. With
            // nothing selected the count is 0, each component is 0/0 (NaN), and isCopy stays
            // false.
            centerPos = new Vector3(avgX / primitiveList.Count, avgY / primitiveList.Count, avgZ / primitiveList.Count);

        }

        // Cut passes true here so it can raise onChanged once itself, based on its own check.
        if (ignoreEvent)
        {
            return isCopy;
        }

        if (isCopy && onChanged != null)
        {
            onChanged();
        }
        return isCopy;
    }

    public void Cut() //copy and remove
    {
        bool isCut = false;

        if (GameWorld.Current == null)
        {
            // Only the five item types that Copy handles count as cut. The type is read before
            // Copy runs and before the menu handler deletes the item.
            isCut = Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text ||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image ||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow ||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide;
            Copy(true);

            if (isCut && Ins_MenuHandler.Current != null)
            {
                Ins_MenuHandler.Current.HandleDelete(null);
            }
        }
        else
        {
            isCut = SelectionManager.Instance.SelectingCount != 0;
            Copy(true);
            // The parts are removed only after Copy has taken copies of them.
            BelleMexWrapper.Instance.removeBricks(SelectionManager.Instance.SelectingList);
        }

        if (isCut && onChanged != null)
        {
            onChanged();
        }
    }

    //checkSelfReferenceV==check if submodel is contained in current submodel editing.
    public bool Paste(bool checkSelfReferenceV=true)
    {
        if (GameWorld.Current == null)
        {
            if (contentItemDataList.Count != 0 && Ins_PageDesign_PageView.Current != null)
            {
                // Both offsets grow by 0.01 on each paste. Once Y passes 0.1 (with X equal to it),
                // X becomes X - Y + 0.01 = 0.01 and Y becomes 0. The next run starts at X 0.02, Y
                // 0.01, so each diagonal run begins one step further right. When X passes 0.1 it
                // goes back to 0.
                pasteOffsetX += 0.01f;
                pasteOffsetY += 0.01f;

                if (pasteOffsetY > 0.1f)
                {
                    pasteOffsetX = pasteOffsetX - pasteOffsetY + 0.01f;
                    pasteOffsetY = 0;

                    if (pasteOffsetX > 0.1f)
                    {
                        pasteOffsetX = 0;
                    }
                }
                foreach (Ins_IContentItemData data in contentItemDataList)
                {
                    if (data is Ins_TextItemData)
                    {
                        Ins_TextItemData textData = (data as Ins_TextItemData).Clone() ;
                        textData.ContentRect = new Rect(textData.ContentRect.x + pasteOffsetX, textData.ContentRect.y - pasteOffsetY, textData.ContentRect.width, textData.ContentRect.height);
                        Ins_PageDesign_PageView.Current.AddTextToSelectingSlot(textData);
                    }
                    else if (data is Ins_ImageItemData)
                    {
                        Ins_ImageItemData imageData = (data as Ins_ImageItemData).Clone();
                        imageData.ContentRect = new Rect(imageData.ContentRect.x + pasteOffsetX, imageData.ContentRect.y - pasteOffsetY, imageData.ContentRect.width, imageData.ContentRect.height);
                        Ins_PageDesign_PageView.Current.AddImageToSelectingSlot(imageData);
                    }
                    else if (data is Ins_ArrowItemData)
                    {
                        Ins_ArrowItemData arrowData = (data as Ins_ArrowItemData).Clone();
                        // Arrows ignore the cumulative offset and always shift by a fixed (20,
                        // -20).
                        arrowData.ShiftPoints(new Vector2(20, -20));
                        Ins_PageDesign_PageView.Current.AddArrowToSelectingSlot(arrowData);
                    }
                    else if (data is Ins_SizeGuideItemData)
                    {
                        Ins_SizeGuideItemData sizeGuideData = (data as Ins_SizeGuideItemData).Clone();
                        sizeGuideData.ContentRect = new Rect(sizeGuideData.ContentRect.x + pasteOffsetX, sizeGuideData.ContentRect.y - pasteOffsetY, sizeGuideData.ContentRect.width, sizeGuideData.ContentRect.height);
                        Ins_PageDesign_PageView.Current.AddSizeGuideToSelectingPage(sizeGuideData);
                    }
                    else if (data is Ins_ColorGuideItemData)
                    {
                        Ins_ColorGuideItemData colorGuideData = (data as Ins_ColorGuideItemData).Clone();
                        colorGuideData.ContentRect = new Rect(colorGuideData.ContentRect.x + pasteOffsetX, colorGuideData.ContentRect.y - pasteOffsetY, colorGuideData.ContentRect.width, colorGuideData.ContentRect.height);
                        Ins_PageDesign_PageView.Current.AddColorGuideToSelectingPage(colorGuideData);
                    }
                }
            }

            // Page mode returns false even when items were added.
            return false;
        }
        else
        {
            // When the cursor hovers a brick, the offset moves the copied center onto the hit
            // point and the one-unit shift is skipped. Otherwise the offset is zero and the unit
            // shift applies; needSnapping is passed in as pasteWithYOffset.
            bool needSnapping = true;
            Vector3 posOffset = Vector3.zero;
            if (ViewportsManager.Instance.CurrentViewport != null)
            {
                Viewport_BrickControl brickControl = ViewportsManager.Instance.CurrentViewport.GetComponent<Viewport_BrickControl>();
                if (brickControl.IsHover)
                {
                    posOffset = brickControl.LastHittedPos - centerPos;
                    needSnapping = false;
                }
            }

            return Paste(posOffset, checkSelfReferenceV, needSnapping);
        }
    }

    public bool Paste(Vector3 posOffset, bool checkSelfReferenceV = true, bool pasteWithYOffset = true)
    {
        if(onPreparePasted != null)
        {
            onPreparePasted();
        }

        // The self-reference check can be turned off by the caller. A rejection happens after
        // onPreparePasted and before the selection is cleared, so the selection stays as it was.
        if (checkSelfReferenceV && 
            !BelleMex.Instance.isPossibleToPaste(primitiveList))
        {
            OkayWindow.Instantiate("Self referencing violation error. Don't copy a submodel to it's submodel.", "Paste");
            return false;
        }
        SelectionManager.Instance.clearSelection();

        List<LDrawPart> pasteList = new List<LDrawPart>();

        var yOffset = pasteWithYOffset ? Vector3.up * Extenstions.UnitValueY() : Vector3.zero;

        // In the same file the parts are copied directly. A different file first needs the
        // submodels they use recreated in it.
        if (originalFile == BelleMex.Instance.LoadedFile)
        {
            foreach (LDrawPrimitive primitive in primitiveList)
            {
                if (primitive is LDrawPart)
                {
                    var part = new LDrawPart(primitive as LDrawPart);
                    // A flexed flexible brick is replaced by a freshly generated part instead of
                    // the plain copy.
                    if (part.Model.IsFlexedFlexibleBrick)
                    {
                        part = FlexibleBrickManager.Instance.generateNewFlexibleLDrawPart(part);
                    }

                    if (part.Model.IsSavedAsSubModel)
                    {
                        part.Model.assignPart(part);
                    }
                    // The offset is applied in world space, and the inverse parent transform then
                    // converts the part into the space currently being edited.
                    part.Position = part.Position - yOffset + posOffset;
                    part.TransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse * part.TransformMatrix;

                    pasteList.Add(part);
                }
            }
        }
        else
        {
            // Maps a submodel's lowercase old name to its recreated model's name, but only when
            // the two differ.
            Dictionary<string, string> replacementDict = new Dictionary<string, string>();

            HashSet<LDrawModel> noDuplicateModels =  new HashSet<LDrawModel>();
            // A breadth-first walk collects every submodel the copied parts reach. HashSet.Add
            // returns false for a model already seen, so each one is queued once and reference
            // cycles end.
            Queue<LDrawModel> modelQueue = new Queue<LDrawModel>();

            //Add Sub model to New File
            foreach (LDrawPrimitive primitive in primitiveList)
            {
                if (!(primitive is LDrawPart))
                {
                    continue;
                }

                LDrawPart part = primitive as LDrawPart;

                if (part.Model.IsSavedAsSubModel)
                {
                    if (noDuplicateModels.Add(part.Model))
                    {
                        modelQueue.Enqueue(part.Model);
                    }                    
                }
                // Custom models are registered with the loaded file. In the nested walk below,
                // this check runs only for parts that are not submodels.
                if (part.Model.IsCustomModelInIO)
                {
                    BelleMex.Instance.LoadedFile.addCustomModel(part.Model);
                }
            }

            while (modelQueue.Count != 0)
            {
                LDrawModel currentModel = modelQueue.Dequeue();

                foreach (LDrawPart part in currentModel.SubLDrawPartsList)
                {
                    if (part.Model.IsSavedAsSubModel)
                    {
                        if (noDuplicateModels.Add(part.Model))
                        {
                            modelQueue.Enqueue(part.Model);
                        }                        
                    }
                    else if (part.Model.IsCustomModelInIO)
                    {
                        BelleMex.Instance.LoadedFile.addCustomModel(part.Model);
                    }
                }
            }

            // Each collected submodel is recreated once in the loaded file. Models with an
            // OriginalFilename go through the flexible brick manager.
            foreach (LDrawModel model in noDuplicateModels)
            {
                LDrawModel newModel = null;
                if (!string.IsNullOrEmpty(model.OriginalFilename))
                {
                    newModel = FlexibleBrickManager.Instance.generateNewFlexibleLDrawModel(model);
                }
                else
                {
                    newModel = new LDrawModel(BelleMex.Instance.LoadedFile, model);
                }

                // Names are compared case-insensitively. Keys are lowercase because later lookups
                // lowercase PartName.
                if (newModel.FileName.ToLower() != model.FileName.ToLower())
                {
                    replacementDict.Add(model.FileName.ToLower(), newModel.FileName);
                }
                ModelLibrary.Instance.addSubModel(newModel, false);
            }

            foreach (LDrawPrimitive primitive in primitiveList)
            {
                if (primitive is LDrawPart)
                {
                    LDrawPart originalPart = primitive as LDrawPart;
                    var convertedPart = new LDrawPart(originalPart);
                    if (convertedPart.Model != null && convertedPart.Model.IsSavedAsSubModel && replacementDict.ContainsKey(convertedPart.PartName.ToLower()))
                    {
                        convertedPart.PartName = replacementDict[convertedPart.PartName.ToLower()];
                    }

                    // The reset of Model comes after the PartName remap and before Model is read
                    // again; the nested walk below repeats the same steps for inner parts.
                    if (convertedPart.Model.IsSavedAsSubModel)
                    {
                        convertedPart.Model = null;
                        convertedPart.Model.assignPart(convertedPart);

                        modelQueue.Clear();
                        modelQueue.Enqueue(convertedPart.Model);

                        // The nested walk applies the remap to submodel parts inside submodels.
                        // IsValidAssignPart serves as a visited flag and is set before enqueueing,
                        // so each model is walked once.
                        while (modelQueue.Count != 0)
                        {
                            LDrawModel currentModel = modelQueue.Dequeue();

                            foreach (LDrawPart part in currentModel.SubLDrawPartsList)
                            {
                                if (part.Model.IsSavedAsSubModel)
                                {
                                    string replacement;
                                    if (!replacementDict.TryGetValue(part.PartName.ToLower(), out replacement))
                                    {
                                        replacement = part.PartName;
                                    }

                                    part.PartName = replacement;
                                    part.Model = null;

                                    if (!part.Model.IsValidAssignPart)
                                    {
                                        part.Model.IsValidAssignPart = true;
                                        modelQueue.Enqueue(part.Model);
                                    }
                                }
                            }
                        }
                    }


                    // This path subtracts the one-unit Y shift unconditionally; pasteWithYOffset
                    // is not consulted here.
                    convertedPart.Position = convertedPart.Position - Vector3.up * Extenstions.UnitValueY() + posOffset;
                    convertedPart.TransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse * convertedPart.TransformMatrix;
                    pasteList.Add(convertedPart);
                }
            }
        }

        BelleMexWrapper.Instance.addBricks(pasteList);
        SelectionManager.Instance.addToSelection(pasteList);
        MenuHandler.HandleAddSelectedBricksToRecent();

        // Unless the cursor hovers a brick, the pointing position follows the center of the pasted
        // parts.
        if (ViewportsManager.Instance.CurrentViewport == null || !ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IsHover)
        {
            SelectionManager.Instance.PointingPosInWorld = SelectionManager.Instance.CenterOfSelectingList;
        }

        if (onPasted != null)
        {
            onPasted();
        }

        return true;
    }

    public void mirroredPaste()
    {
        // The axis comes from the UpArrow mapping for the current view. Only x == -1, z == 1 and z
        // == -1 add a move after mirroring; other axes keep GetMirroredPart's placement.
        Vector3 axis = KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.UpArrow); 

        if (SelectionManager.Instance.SelectingCount == 0)
        {
            return;
        }

        if (Application.platform == RuntimePlatform.OSXEditor)
        {        
            MirroringInfoManager.Instacne.loadMirroredPartInfoFromLocal();
        }


         // The selection and its bounds are captured before clearSelection runs.
         List<LDrawPart> copyList = new List<LDrawPart>(SelectionManager.Instance.SelectingList);

        List<LDrawPart> pasteList = new List<LDrawPart>();
        Bounds selectingBounds = SelectionManager.Instance.getBoundsOfSelectingBricks();

        SelectionManager.Instance.clearSelection();

        //mirroring the position
        for (int i = 0; i < copyList.Count; i++)
        {
            // Each part is mirrored with the bounds' max.x as reference and identity matrices.
            LDrawPart newPart = MirroringInfoManager.Instacne.GetMirroredPart(copyList[i], selectingBounds.max.x, Matrix4x4.identity, Matrix4x4.identity);

            //selection bounds of selected bricks
            if (axis.x == -1)
            {
                Vector3 oldPos = newPart.Position;
                // The part moves two bound widths left. Example: with size.x = 4, a mirrored part
                // at x = 10 ends at x = 2.
                newPart.Position = new Vector3(oldPos.x - (selectingBounds.size.x) * 2, oldPos.y, oldPos.z);
            }
            else if (axis.z == 1)
            {
                Vector3 oldPos = newPart.Position;
                // The part is turned 180 degrees about Y around the pivot (max.x, min.z), so an
                // offset (dx, dz) becomes (-dx, -dz). It is then placed back with 2 * size.z
                // added. Example: min.z = 0, size.z = 4 and a part at z = 1 give z = -1 + 8 = 7.
                oldPos =  Quaternion.Euler(0, 180, 0)* new Vector3(oldPos.x - selectingBounds.max.x, oldPos.y, oldPos.z - selectingBounds.min.z);
                Quaternion newRot = Quaternion.Euler(0, 180, 0) * newPart.Rotation;
                newPart.TransformMatrix = Matrix4x4.TRS(new Vector3(oldPos.x + selectingBounds.max.x, oldPos.y, oldPos.z + selectingBounds.min.z + selectingBounds.size.z * 2), newRot, Vector3.one);
            }
            else if (axis.z == -1)
            {
                Vector3 oldPos = newPart.Position;
                oldPos = Quaternion.Euler(0, 180, 0) * new Vector3(oldPos.x - selectingBounds.max.x, oldPos.y, oldPos.z - selectingBounds.min.z);
                Quaternion newRot = Quaternion.Euler(0, 180, 0) * newPart.Rotation;
                // Same rotation without the extra depth shift, so the part at z = 1 from the
                // example above lands at z = -1.
                newPart.TransformMatrix = Matrix4x4.TRS(new Vector3(oldPos.x + selectingBounds.max.x, oldPos.y, oldPos.z + selectingBounds.min.z), newRot, Vector3.one);
            }


            pasteList.Add(newPart);
        }

        BelleMexWrapper.Instance.addBricks(pasteList);
        SelectionManager.Instance.addToSelection(pasteList);

        // onChanged is not raised, and the clipboard lists are left untouched.
        if (onPasted != null)
        {
            onPasted();
        }
    }

    private static object syncRoot = new object();
}
