/*
 * Routes editing, export and rendering requests from the rest of the app to the shared BelleMex
 * core object, and adds undo recording and collaboration sync to each change. Most editing methods
 * follow one pattern: they apply the change through the core, optionally build an undo action and
 * pass it to UndoRedoManager, then forward the change to CollaborationManager.current only when
 * its TargetFile is the file the core has loaded. Methods differ on whether the undo action is
 * built before or after the change, and that choice decides which state the action's constructor
 * sees. Render methods are coroutines that write an intermediate scene file to a temporary path,
 * then either render at once or add a RenderQueueItem that the DoPrepareQueueItem and
 * DoRenderQueueItem coroutines can process. The instruction page-design methods near the end
 * bypass the core and write new values straight onto page, step, callout, item and style data
 * objects, after recording an action.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Singleton front end over the core. Most instance methods go through the belleMex field captured
/// at construction, but a few (LXF export, the Eyesight render, setCurrentColor, and the
/// instruction page methods) read BelleMex.Instance directly instead.
/// </summary>
public class BelleMexWrapper
{
    /// <summary>
    /// Signature of the callback that both DoPrepareQueueItem coroutines invoke with the queue item
    /// once its render input has been produced and IsRenderInputFormatCreated is set.
    /// </summary>
    public delegate void RenderQueueItemDelegator(RenderQueueItem queueItem);
    
    /// <summary>
    /// Core object read once, in the private constructor. Nothing in this class refreshes it
    /// afterwards, so it keeps pointing at whatever BelleMex.Instance returned on first access.
    /// </summary>
    private BelleMex belleMex;

    /// <summary>
    /// Private so the Instance property is the only way to obtain a wrapper.
    /// </summary>
    private BelleMexWrapper()
    {
        belleMex = BelleMex.Instance;
    }

    /// <summary>
    /// Lazily created shared wrapper. It stays null until Instance is first read.
    /// </summary>
    private static BelleMexWrapper _instance = null;
    /// <summary>
    /// Lock object that serializes creation of _instance, so two threads reading Instance at the
    /// same moment cannot each construct a wrapper.
    /// </summary>
    private static object syncRoot = new object();
    public static BelleMexWrapper Instance
    {
        get
        {
            // The null check sits inside the lock, so every read of Instance takes the lock. Of
            // two concurrent first callers, the second one sees the object the first one stored
            // and reuses it.
            lock (syncRoot)
            {
                if (_instance == null)
                    _instance = new BelleMexWrapper();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The methods from here to exportPartsListToLocalFileSystemAsCSV, except the LXF export, pass
    /// their arguments to the core unchanged. They record no undo action and send nothing to
    /// collaboration.
    /// </summary>
    public void newEmptyModel()
    {
        belleMex.newEmptyModel();
    }

    public void openModelByPath(string path, bool isRecovery = false)
    {
        belleMex.openModelByPath(path, isRecovery);
    }

    public void saveModelToLocalFileSystem()
    {
        belleMex.saveModelToLocalFileSystem();
    }

    public void saveModelToLocalFileSystem(string newFilePath)
    {
        belleMex.saveModelToLocalFileSystem(newFilePath);
    }

    public void exportModelToLocalFileSystemAsMosaic(string newFilePath)
    {
        belleMex.exportModelToLocalFileSystemAsMosaic(newFilePath);
    }
    public void exportModelToLocalFileSystemAsLDraw(string newFilePath)
    {
        belleMex.exportModelToLocalFileSystemAsLDraw(newFilePath);
    }

    /// <summary>
    /// Unlike the other exports, this one bypasses the core. The LDrawConverter builds the LXFML
    /// result from the loaded file and the active model's ModelName, and that result is saved
    /// straight to newFilePath.
    /// </summary>
    public void exportModelToLocalFileSystemAsLxf(string newFilePath)
    {
        LEGOModelImporter.LDrawConverter.ConvertLDrawToLXFML(BelleMex.Instance.LoadedFile, BelleMex.Instance.LoadedFile.ActiveModel.ModelName).Save(newFilePath);

        // The converter's five static info lists are read only after ConvertLDrawToLXFML has
        // returned. If any one of them has entries, the result window is opened with all five
        // lists. If all are empty, the export ends without any dialog.
        if (LEGOModelImporter.LDrawConverter.NonExistingPartInfoList.Count != 0 || 
            LEGOModelImporter.LDrawConverter.MissingPartInfoList.Count != 0 || 
            LEGOModelImporter.LDrawConverter.MissingAssemblyInfoList.Count != 0 ||
            LEGOModelImporter.LDrawConverter.MissingDecorationsInfoList.Count != 0 ||
            LEGOModelImporter.LDrawConverter.MissingStickersInfoList.Count != 0)
        {
            ExportAsLxfResultWindow dialog = ExportAsLxfResultWindow.Instantiate();
            dialog.initContents(
                LEGOModelImporter.LDrawConverter.NonExistingPartInfoList, 
                LEGOModelImporter.LDrawConverter.MissingPartInfoList, 
                LEGOModelImporter.LDrawConverter.MissingAssemblyInfoList, 
                LEGOModelImporter.LDrawConverter.MissingDecorationsInfoList, 
                LEGOModelImporter.LDrawConverter.MissingStickersInfoList);
        }
    }

    public void exportPartsListToLocalFileSystemAsCSV(string newFilePath)
    {
        belleMex.exportPartsListToLocalFileSystemAsCSV(newFilePath);
    }

    /// <summary>
    /// When this coroutine runs under StartCoroutine, yielding the inner enumerator makes Unity
    /// wait until the core's Collada export has completed before this coroutine ends.
    /// </summary>
    public IEnumerator exportModelToLocalFileSystemAsCollada(string newFilePath)
    {
        yield return belleMex.exportModelToLocalFileSystemAsCollada(newFilePath);
    }

    /// <summary>
    /// Builds a fresh PovExporter from povConf and exports the loaded file with the immediate flag
    /// true. The output path is whatever povConf already holds; renderModelByPov, by contrast,
    /// overwrites it with a temp path.
    /// </summary>
    public IEnumerator exportPOVModelToLocalFileSystem(PovConfig povConf)
    {
        PovExporter povExporter = new PovExporter(povConf);
        yield return belleMex.exportPOVModelToLocalFileSystem(povExporter, belleMex.LoadedFile, true);
    }

    public IEnumerator renderModelByPov(PovConfig povConf, bool isImmediate)
    {
        // A temporary .pov path is taken in the POV cache directory, and any file already at that
        // path is deleted so the export starts clean.
        string povFilePath = StudioPathInfoManager.GetTempFilePath(StudioPathInfoManager.POVRayCachedDataDirectory, ".pov");
        if (System.IO.File.Exists(povFilePath))
        {
            System.IO.File.Delete(povFilePath);
        }
        // povConf is modified in place, so the caller's config object keeps the temp path
        // afterwards. The path is set before the PovExporter is constructed, so the config already
        // carries it at construction.
        povConf.povPath = povFilePath;

        PovExporter povExporter = new PovExporter(povConf);
        // In immediate mode, the scene export and the image render run back to back inside this
        // coroutine. Otherwise only a queue item wrapping the exporter is added, and nothing is
        // written here. DoPrepareQueueItem_Pov and DoRenderQueueItem_Pov run the same two exports
        // for such items, with the immediate flag false.
        if (isImmediate)
        {
            yield return belleMex.exportPOVModelToLocalFileSystem(povExporter, belleMex.LoadedFile, isImmediate);
            yield return belleMex.exportImageToLocalFileSystem(povExporter, belleMex.LoadedFile, isImmediate);
        } else
        {
            RenderQueueItem item = new RenderQueueItem(povExporter);
            RenderManager.Instance.AddQueueItem(item);
        }
    }

    /// <summary>
    /// Prepares a photo-realistic render. It makes sure the cache directory exists, picks a fresh
    /// temp .dae path, and fills a RenderInfo with the config, camera, ground flag, target image
    /// file and part count. That info is either rendered immediately or wrapped in a queue item.
    /// </summary>
    public IEnumerator renderModelByEyesight(string fileName, byte[] geometryData, TELBEVEXRendererConfig conf, TELBEVEXCameraInfo cameraInfo, bool isImmediate)
    {
        // CreateDirectory is called only when the directory is missing. The temp .dae path taken
        // next lies inside it, so the directory must exist first.
        if (!System.IO.Directory.Exists(StudioPathInfoManager.PhotoRealisticRendererCachedDataDirectory))
        {
            System.IO.Directory.CreateDirectory(StudioPathInfoManager.PhotoRealisticRendererCachedDataDirectory);
        }

        string daeFilePath = StudioPathInfoManager.GetTempFilePath(StudioPathInfoManager.PhotoRealisticRendererCachedDataDirectory, ".dae");
        if (System.IO.File.Exists(daeFilePath))
        {
            System.IO.File.Delete(daeFilePath);
        }

        // The expression -maxY > -camY holds exactly when maxY < camY, that is, when the camera's
        // y is greater than the top of the active model's bounds. Example: maxY 10 and camera y 25
        // give -10 > -25, so the flag is true. Camera y 5 gives -10 > -5, so the flag is false.
        bool shouldTurnOffGround = (-BelleMex.Instance.LoadedFile.ActiveModel.Bounds.max.y) > (-cameraInfo.position.y);

        RenderInfo renderInfo = new RenderInfo();
        renderInfo.config = conf;
        renderInfo.cameraInfo = cameraInfo;
        renderInfo.shouldTurnOffGround = shouldTurnOffGround;
        // SetTelbevexRenderInfo receives the config assigned two lines earlier, so config must be
        // set before this call. Reordering these lines would hand it a different value.
        renderInfo.SetTelbevexRenderInfo(renderInfo.config);
        renderInfo.targetFile = fileName;
        renderInfo.daeFile = daeFilePath;
        // numParts counts only the entries in the active model's SubLDrawPartsList, not parts
        // belonging to other models of the loaded file.
        renderInfo.numParts = BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList.Count;

        // Immediate mode exports the scene with the supplied geometryData and renders right after.
        // Queued mode stores only renderInfo. DoPrepareQueueItem_Eyesight later writes the .dae
        // from a reloaded file, passing null geometry data.
        if (isImmediate)
        {
            yield return belleMex.exportModelAsCollada_Eyesight(daeFilePath, belleMex.LoadedFile, geometryData, conf, cameraInfo, isImmediate);
            // The second argument is the negation of ColladaExporter.IS_FOR_CATALOG, so it is true
            // whenever that flag is false.
            RenderManager.Instance.DoRender(renderInfo, !ColladaExporter.IS_FOR_CATALOG);
        }
        else
        {
            RenderQueueItem item = new RenderQueueItem(renderInfo);
            RenderManager.Instance.AddQueueItem(item);
        }
    }

    /// <summary>
    /// Exports the loaded file as Collada to a cache path named after modelName. It passes the
    /// exported bytes to TELBEVEXRenderDialog.RequestRender from inside the export's completion
    /// callback, together with modelName and mailTo.
    /// </summary>
    public IEnumerator renderModelByTELBEVEX(string modelName, string mailTo, byte[] geometryData)
    {
        // The path is built by plain string concatenation. DefaultCachedAppDataDirectory must
        // therefore already end with a separator, and any path characters inside modelName change
        // where the file is written.
        string filePath = StudioPathInfoManager.DefaultCachedAppDataDirectory + modelName + ".dae";
        if (System.IO.File.Exists(filePath))
        {
            System.IO.File.Delete(filePath);
        }
        
        // Config and camera are passed as null here. The request's width comes from the user's
        // TELBEVEXRendererConfig preference, while its height is fixed at 512.
        yield return belleMex.exportModelAsCollada_Eyesight(filePath, belleMex.LoadedFile, geometryData, null, null, (byte[] data) =>
        {
            // TELBEVEX Rendering dialog
            TELBEVEXRenderDialog.RequestRender(modelName, mailTo, data, Preferences.Instance.TELBEVEXRendererConfig.ImageWidth, 512);
        });
    }

    /// <summary>
    /// Sends one render request per build step. It first hides every brick in scope, then for each
    /// step it shows that step's parts, orbits the camera, exports the scene and waits for the
    /// request before moving on to the next step.
    /// </summary>
    public IEnumerator renderModelByTELBEVEXWithSteps(string modelName, string mailTo, byte[] geometryData)
    {
        string filePath = StudioPathInfoManager.DefaultCachedAppDataDirectory + modelName + ".dae";
        if (System.IO.File.Exists(filePath))
        {
            System.IO.File.Delete(filePath);
        }

        // With an empty show list, showOnlySelectedBricks hides every visible brick in the current
        // editing scope. Passing false means no undo entry is recorded for this hiding.
        showOnlySelectedBricks(new List<LDrawPart>(), false);

        List<LDrawPart> listToShow = new List<LDrawPart>();
        bool isReady = false;
        for(int i = 0; i < belleMex.LoadedFile.ActiveModel.Steps.Count; i++)
        {
            // isReady is reset at the start of each step, so the wait loop below blocks until this
            // step's own export callback fires.
            isReady = false;

            listToShow.Clear();
            LDrawStep step = belleMex.LoadedFile.ActiveModel.Steps[i];
            foreach(LDrawPrimitive primitive in step.SubPrimitives)
            {
                // The as cast yields null for any primitive that is not an LDrawPart, and such
                // null entries stay in the list that is passed to showBricks.
                listToShow.Add(primitive as LDrawPart);
            }

            // Parts shown here are never hidden again inside the loop. Each pass therefore adds
            // one step's parts to those already visible, building the model up step by step. This
            // call records no undo entry.
            showBricks(listToShow, false);

            CameraControlInfo cameraInfo = new CameraControlInfo();
            // The orbit angle spreads the steps over one full turn, with the last step landing at
            // 2π. Example: 5 steps give theta = i·2π/4, which is 0, π/2, π, 3π/2 and 2π. A single
            // step divides by 1 and stays at 0 instead of dividing by zero. With no steps, the
            // loop does not run at all.
            cameraInfo.theta = i * Mathf.PI * 2f / (belleMex.LoadedFile.ActiveModel.Steps.Count == 1?1:(belleMex.LoadedFile.ActiveModel.Steps.Count - 1));
            ViewportsManager.Instance.CurrentViewport.OrbitControl.apply(cameraInfo);

            // Two frames are yielded so the visibility and camera changes have time to take effect
            // before the scene is exported.
            yield return null;
            yield return null;

            // Each request here uses a fixed size of 640 by 512, whereas renderModelByTELBEVEX
            // takes the width from preferences.
            yield return belleMex.exportModelAsCollada_Eyesight(filePath, belleMex.LoadedFile, geometryData, null, null, (byte[] data) =>
            {
                // TELBEVEX Rendering dialog
                TELBEVEXRenderDialog.RequestRender(modelName, mailTo, data, 640, 512);
                isReady = true;
            });
            // Yields frame by frame until the callback has set isReady, so the requests go out in
            // step order, one at a time.
            while(!isReady)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Uses the same request flow as the per-step version, but renders the full model from
    /// numOfDivision evenly spaced orbit angles and leaves brick visibility untouched.
    /// </summary>
    public IEnumerator renderModelByTELBEVEXWithRotation(string modelName, string mailTo, byte[] geometryData)
    {
        string filePath = StudioPathInfoManager.DefaultCachedAppDataDirectory + modelName + ".dae";
        if (System.IO.File.Exists(filePath))
        {
            System.IO.File.Delete(filePath);
        }

        bool isReady = false;

        int numOfDivision = 4;
        for (int i = 0; i < numOfDivision; i++)
        {
            isReady = false;

            CameraControlInfo cameraInfo = new CameraControlInfo();
            // With numOfDivision 4, the angles are 0, π/2, π and 3π/2, a quarter turn apart.
            // Unlike the per-step version, the last angle stops one division short of a full turn.
            cameraInfo.theta = i * Mathf.PI * 2f / numOfDivision;
            ViewportsManager.Instance.CurrentViewport.OrbitControl.apply(cameraInfo);

            // Only one frame is yielded here before exporting, whereas the per-step version yields
            // two.
            yield return null;

            yield return belleMex.exportModelAsCollada_Eyesight(filePath, belleMex.LoadedFile, geometryData, null, null, (byte[] data) =>
            {
                // TELBEVEX Rendering dialog
                TELBEVEXRenderDialog.RequestRender(modelName, mailTo, data, 640, 512);
                isReady = true;
            });
            // Blocks until the export callback sets isReady, so the requests are sent one after
            // another in angle order.
            while (!isReady)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Prepares an Eyesight queue item. It loads the item's LDraw file from LDrawFilePath, exports
    /// it as .dae to renderInfo.daeFile, marks the item's render input as created, then calls back.
    /// </summary>
    public IEnumerator DoPrepareQueueItem_Eyesight(RenderQueueItem queueItem, RenderQueueItemDelegator callback)
    {
        RenderInfo renderInfo = queueItem.RenderInfo;

        LDrawFileLoader fileLoader = new LDrawFileLoader();
        // The loader's callback stores the loaded file on the queue item. The wait loop below
        // watches that same field.
        fileLoader.set(queueItem.LDrawFilePath, (ldrawFile) =>
        {
            queueItem.LDrawFile = ldrawFile;
        });
        fileLoader.doWork();
        // Yields once per frame until the callback has stored a non-null file on the item. The
        // export below therefore always receives a loaded file.
        while (queueItem.LDrawFile == null)
        {
            yield return null;
        }

        // renderModelByEyesight places the .dae path inside this directory, so the directory is
        // created here if missing before the export writes to it.
        if (!System.IO.Directory.Exists(StudioPathInfoManager.PhotoRealisticRendererCachedDataDirectory))
        {
            System.IO.Directory.CreateDirectory(StudioPathInfoManager.PhotoRealisticRendererCachedDataDirectory);
        }
        // The inner export is driven by hand. Each MoveNext advances it and its Current is yielded
        // upward, so whatever runs this coroutine sees the same yielded values. This method
        // continues only after the inner enumerator has run to its end. Geometry data is null
        // here, and the immediate flag is false.
        IEnumerator subCoroutine = belleMex.exportModelAsCollada_Eyesight(renderInfo.daeFile, queueItem.LDrawFile, null, renderInfo.config, renderInfo.cameraInfo, false);
        while (subCoroutine.MoveNext())
        {
            yield return subCoroutine.Current;
        }

        // Set only after the export enumerator has finished, so a true value means the whole
        // export step has run.
        queueItem.IsRenderInputFormatCreated = true;

        // callback may be null. The item is still marked as prepared in that case.
        if (callback != null)
        {
            callback(queueItem);
        }
    }

    /// <summary>
    /// POV counterpart of the Eyesight preparation. It loads the item's file, exports the .pov
    /// through the item's PovExporter with the immediate flag false, marks the item as prepared,
    /// and calls back.
    /// </summary>
    public IEnumerator DoPrepareQueueItem_Pov(RenderQueueItem queueItem, RenderQueueItemDelegator callback)
    {
        PovExporter povExporter = queueItem.PovExporter;

        LDrawFileLoader fileLoader = new LDrawFileLoader();
        fileLoader.set(queueItem.LDrawFilePath, (ldrawFile) =>
        {
            queueItem.LDrawFile = ldrawFile;
        });
        fileLoader.doWork();
        while (queueItem.LDrawFile == null)
        {
            yield return null;
        }

        // Driven with the same MoveNext forwarding as the Eyesight version, so the caller waits
        // through every step of the export.
        IEnumerator subCoroutine = belleMex.exportPOVModelToLocalFileSystem(povExporter, queueItem.LDrawFile, false);
        while (subCoroutine.MoveNext())
        {
            yield return subCoroutine.Current;
        }

        queueItem.IsRenderInputFormatCreated = true;

        if (callback != null)
        {
            callback(queueItem);
        }
    }

    /// <summary>
    /// Second half of queued POV rendering. It runs the core's image export with the item's
    /// PovExporter, and expects LDrawFile to have been loaded by DoPrepareQueueItem_Pov, since that
    /// field is passed to the export as it is.
    /// </summary>
    public IEnumerator DoRenderQueueItem_Pov(RenderQueueItem queueItem)
    {
        IEnumerator subCoroutine = belleMex.exportImageToLocalFileSystem(queueItem.PovExporter, queueItem.LDrawFile, false);
        while (subCoroutine.MoveNext())
        {
            yield return subCoroutine.Current;
        }
    }

    /// <summary>
    /// Detaches a part from its shared submodel through the core and returns the model the part
    /// uses afterwards. The order is: core change, then the optional undo action, then the
    /// collaboration message.
    /// </summary>
    public LDrawModel unlinkSubModel(LDrawPart part, bool useUndo = true)
    {
        // part.Model is read before the core call, because the core call produces the part's new
        // model. The old model is needed for both the undo action and the collaboration message.
        LDrawModel oldModel = part.Model;
        LDrawModel newModel = belleMex.unlinkFromSubModel(belleMex.LoadedFile, part);

        if (useUndo)
        {
            UnlinkSubmodelAction action = new UnlinkSubmodelAction(part, oldModel, newModel);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        // This is the collaboration guard used throughout the class. A change is forwarded only
        // when the collaboration session's TargetFile is the very file object the core has loaded.
        if(CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.unlinkSubModel(part, oldModel, newModel);
        }

        return newModel;
    }

    /// <summary>
    /// Links a part to a model through the core and forwards the link to collaboration. No undo
    /// action is recorded in this method.
    /// </summary>
    public void linkAPartToSubModel(LDrawPart part, LDrawModel model, bool useUndo = false)
    {
        belleMex.linkAPartToSubModel(part, model);

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.linkSubModel(part, model);
        }
    }

    /// <summary>
    /// Links two or more selected submodel instances so they share one model. Returns false when
    /// fewer than two parts are selected, when any selected part's model is not a user-level
    /// submodel, or when the core reports a negative result.
    /// </summary>
    public bool linkSelectingSubModels(bool useUndo = true)
    {
        if (SelectionManager.Instance.SelectingCount < 2)
        {
            return false;
        }

        // The selection is copied, so later selection changes cannot alter the list handed to the
        // core and to the undo action.
        List<LDrawPart> partList = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        List<LDrawModel> oldModelList = new List<LDrawModel>();
        List<Matrix4x4> oldTransformList = new List<Matrix4x4>();

        foreach (LDrawPart part in partList)
        {
            if (!part.Model.IsUserLevelSubModel)
            {
                return false;
            }
        }

        // mainPart becomes the part whose model has the most assigned parts, and the strict <
        // keeps the earliest part on ties. Example: assigned counts 2, 5, 5 pick index 1. Old
        // models and transforms are captured in selection order before the core changes anything.
        LDrawPart mainPart = partList[0];
        oldModelList.Add(mainPart.Model);
        oldTransformList.Add(mainPart.TransformMatrix);
        for (int i = 1; i < partList.Count; i++)
        {
            if(mainPart.Model.AssignedParts.Count < partList[i].Model.AssignedParts.Count)
            {
                mainPart = partList[i];
            }
            oldModelList.Add(partList[i].Model);
            oldTransformList.Add(partList[i].TransformMatrix);
        }

        // A negative result means failure. Only -3 shows a message to the user; any other negative
        // value returns false without a message.
        int result = belleMex.linkSubModels(belleMex.LoadedFile, partList);
        if (result < 0)
        {
            if (result == -3)
            {
                OkayWindow.Instantiate("Failed to link. Selected submodels are not identical.", "Error");
            }
            return false;
        }

        // A result of 0 defers the link to a confirmation window, and the method still returns
        // true. The link itself, its undo entry and its collaboration messages come from
        // forcelinkSelectingSubModels, and only if the user confirms with a chosen model.
        if (result == 0)
        {
            LinkSubModelWindow window = LinkSubModelWindow.Instantiate();
            window.onSubmit += (isYes, mainModel) =>
            {
                if (isYes)
                {
                    forcelinkSelectingSubModels(mainModel);
                }
            };
        } else
        {
            if (useUndo)
            {
                // mainPart.Model is read after the core call, and that value is used both in the
                // undo action and in every collaboration linkSubModel message.
                LinkSubmodelsAction action = new LinkSubmodelsAction(partList, oldModelList, oldTransformList, mainPart.Model);
                UndoRedoManager.Instance.addAction(action); // add a new action
            }

            if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
            {
                for (int i = 0; i < partList.Count; i++)
                {
                    CollaborationManager.current.linkSubModel(partList[i], mainPart.Model);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Called from the confirmation window's submit handler. It re-reads the selection at that
    /// moment, so the parts linked are whatever is selected when the window submits, with the same
    /// count and submodel checks as linkSelectingSubModels.
    /// </summary>
    private bool forcelinkSelectingSubModels(LDrawModel mainModel, bool useUndo = true)
    {
        if (SelectionManager.Instance.SelectingCount < 2)
        {
            return false;
        }

        List<LDrawPart> partList = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        List<LDrawModel> oldModelList = new List<LDrawModel>();
        List<Matrix4x4> oldTransformList = new List<Matrix4x4>();

        foreach (LDrawPart part in partList)
        {
            if (!part.Model.IsUserLevelSubModel)
            {
                return false;
            }
        }
        // Old models and transforms are recorded in selection order before the core relinks the
        // parts. The undo action pairs them with the parts by index.
        for (int i = 0; i < partList.Count; i++)
        {
            oldModelList.Add(partList[i].Model);
            oldTransformList.Add(partList[i].TransformMatrix);
        }

        belleMex.forceLinkSubModels(belleMex.LoadedFile, mainModel, partList);

        if (useUndo)
        {
            LinkSubmodelsAction action = new LinkSubmodelsAction(partList, oldModelList, oldTransformList, mainModel);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            for (int i = 0; i < partList.Count; i++)
            {
                CollaborationManager.current.unlinkSubModel(partList[i], oldModelList[i], mainModel);
            }
        }

        // After linking, the selection is cleared and refilled with the same parts, in the copied
        // order.
        SelectionManager.Instance.clearSelection();
        SelectionManager.Instance.addToSelection(partList);

        return true;
    }

    /// <summary>
    /// Only notifies collaboration of the submodel editing path. Entering editing mode itself does
    /// not happen here.
    /// </summary>
    public void editSubmodel(List<LDrawPart> partPath)
    {
        if(CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.editSubModel(partPath);
        }
    }

    /// <summary>
    /// Only notifies collaboration that submodel editing has ended.
    /// </summary>
    public void endEditingSubmodel()
    {
        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.editSubModelEnd();
        }
    }

    /// <summary>
    /// Asks the user for a name, then creates the submodel with undo and renames it. The suggested
    /// default comes from the loaded file, and ModelLibrary.Instance.isNewFileName checks the text
    /// entered.
    /// </summary>
    public void createSubmodel(List<LDrawPart> partList)
    {
        TextInputWindow textInputWindow = TextInputWindow.Instantiate("Submodel name", "Create submodel");
        textInputWindow.DefaultText = belleMex.LoadedFile.newSubModelName();
        textInputWindow.onSubmit += (string name) =>
        {
            // The name is trimmed and passed through a UTF-8 round trip. This leaves valid text
            // unchanged but turns any unpaired surrogate character into the replacement character
            // U+FFFD.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(name.Trim());
            name = System.Text.Encoding.UTF8.GetString(bytes);
            // Runs of spaces collapse to single spaces. Each pass of Replace halves a run: four
            // spaces become two, then one, and three spaces become two, then one.
            while (name.Contains("  "))
            {
                name = name.Replace("  ", " ");
            }

            // The rename happens only if creation returned a part. The rename passes useUndo
            // false, so only the creation is recorded for undo, while the rename is still sent to
            // collaboration.
            LDrawPart newPart = createSubmodel(partList, true);
            if (newPart != null)
            {
                renameModel(newPart.Model, name, false, true);
            }
        };
        textInputWindow.textChecker = ModelLibrary.Instance.isNewFileName;
    }

    /// <summary>
    /// The core builds the submodel from partList and reports the steps that became empty. Those
    /// steps are removed afterwards without a separate undo entry; when undo is on, the
    /// CreateSubModelAction carries them as its RemovedStepList.
    /// </summary>
    public LDrawPart createSubmodel(List<LDrawPart> partList, bool useUndo)
    {
        LDrawPart newPart = null;

        // Copied before the core call, so collaboration receives the parts exactly as they were
        // passed in.
        List<LDrawPart> part_list = new List<LDrawPart>(partList);
        HashSet<LDrawStep> original_step = new HashSet<LDrawStep>();

        foreach (LDrawPart part in partList)
        {
            original_step.Add(part.ParentStep);
        }

        ICollection<LDrawStep> removedStepList;
        if (useUndo)
        {
            // The action is constructed before the core call, so it sees the parts still in their
            // original steps. If the core returns null, nothing is recorded and null is returned
            // at once.
            CreateSubModelAction action = new CreateSubModelAction(partList);

            newPart = belleMex.createSubmodel(partList, out removedStepList);

            if (newPart == null)
            {
                return null;
            }

            action.NewPart = newPart;
            action.RemovedStepList = removedStepList;
            UndoRedoManager.Instance.addAction(action); // add a new action			
        } else
        {
            newPart = belleMex.createSubmodel(partList, out removedStepList);
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.createSubModel(newPart, part_list);
        }

        // The emptied steps are removed with useUndo false. That removal is still forwarded to
        // collaboration, after the createSubModel message sent above.
        if(removedStepList.Count > 0)
        {
            removeSteps(removedStepList, false);
        }

        return newPart;
    }

    /// <summary>
    /// Releases the parts of a submodel instance back into its parent through the core, and returns
    /// the steps the core reports. When undo is on, the action is built before the core call and
    /// then given those steps. The same action object, or null, is passed to collaboration.
    /// </summary>
    public List<LDrawStep> partsOutSubmodel(LDrawPart part, bool preserveSteps = true, bool isReleaseRecursively = false, bool useUndo = true)
    {
        List<LDrawStep> resultList;
        PartsOutSubModelAction action = null;
        if (useUndo)
        {
            action = new PartsOutSubModelAction(part, preserveSteps);
            resultList = belleMex.partsOutSubmodel(part, preserveSteps, true, isReleaseRecursively);

            action.updatePartsOutedStep(resultList);
            UndoRedoManager.Instance.addAction(action); // add a new action
        } else
        {
            resultList = belleMex.partsOutSubmodel(part, preserveSteps, true, isReleaseRecursively);
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.partsOutSubModel(part, resultList, preserveSteps, isReleaseRecursively, action);
        }

        return resultList;
    }

    /// <summary>
    /// Releases several submodel instances. The selection is cleared first, then each part is
    /// released in order, with false as the core's third argument, and each release is reported to
    /// collaboration as it happens. With undo, one PartsOutSubModelsAction collects the steps of
    /// every part and is added once, after the loop.
    /// </summary>
    public void partsOutSubmodels(List<LDrawPart> partList, bool preserveSteps = true, bool isReleaseRecursively = false, bool useUndo = true)
    {
        List<LDrawPart> part_list = new List<LDrawPart>(partList);
        List<LDrawStep> removedStepList;
        PartsOutSubModelsAction action = null;
        if (useUndo)
        {
            action = new PartsOutSubModelsAction(part_list, preserveSteps);

            SelectionManager.Instance.clearSelection();
            foreach (LDrawPart part in part_list)
            {
                removedStepList = belleMex.partsOutSubmodel(part, preserveSteps, false, isReleaseRecursively);
                action.updatePartsOutedStep(part, removedStepList);

                CollaborationManager.current.partsOutSubModel(part, removedStepList, preserveSteps, isReleaseRecursively, action);
            }

            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        else
        {
            SelectionManager.Instance.clearSelection();
            foreach (LDrawPart part in part_list)
            {
                removedStepList = belleMex.partsOutSubmodel(part, preserveSteps, false, isReleaseRecursively);
                CollaborationManager.current.partsOutSubModel(part, removedStepList, preserveSteps, isReleaseRecursively, action);
            }
        }
    }

    /// <summary>
    /// This overload defaults to recording undo, as do most of the short overloads below. The
    /// translate overloads default to false instead.
    /// </summary>
    public void addBrick(LDrawPart part)
    {
        addBrick(part, true);
    }

    /// <summary>
    /// The order is: core add, then the undo action built from the part as added, then
    /// collaboration.
    /// </summary>
    public void addBrick(LDrawPart part, bool useUndo)
    {
        belleMex.addBrick(part);

        if (useUndo)
        {
            AddBricksAction action = new AddBricksAction(part);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.addBrick(part);
        }
    }

    public void addBrick(LDrawStep step, LDrawPart part)
    {
        addBrick(step, part, true);
    }

    /// <summary>
    /// Adds the part into the given step. Passing false for sendToCollaboration skips forwarding,
    /// even when the session targets the loaded file.
    /// </summary>
    public void addBrick(LDrawStep step, LDrawPart part, bool useUndo, bool sendToCollaboration = true)
    {
        belleMex.addBrick(step, part);

        if (useUndo)
        {
            AddBricksAction action = new AddBricksAction(part);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile && sendToCollaboration)
        {
            CollaborationManager.current.addBrick(part);
        }
    }

    public void addBricks(List<LDrawPart> partList)
    {
        addBricks(partList, true);
    }

    /// <summary>
    /// The list variant records a single AddBricksAction covering every part in partList.
    /// </summary>
    public void addBricks(List<LDrawPart> partList, bool useUndo)
    {
        belleMex.addBricks(partList);

        if (useUndo)
        {
            AddBricksAction action = new AddBricksAction(partList);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.addBricks(partList);
        }
    }

    public void addBricks(LDrawStep step, List<LDrawPart> partList)
    {
        addBricks(step, partList, true);
    }

    /// <summary>
    /// When forwarding is on, the bricks are sent to collaboration first and then their transforms,
    /// in that order. The list overload without a step sends only the bricks.
    /// </summary>
    public void addBricks(LDrawStep step, List<LDrawPart> partList, bool useUndo, bool sendToCollaboration = true)
    {
        belleMex.addBricks(step, partList);

        if (useUndo)
        {
            AddBricksAction action = new AddBricksAction(partList);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile && sendToCollaboration)
        {
            CollaborationManager.current.addBricks(partList);
            CollaborationManager.current.updateBricksTransform(partList);
        }
    }

    public void insertBrick(LDrawStep step, LDrawPart part, int index)
    {
        insertBrick(step, part, index, true);
    }

    /// <summary>
    /// index is the position within step and is passed to the core together with notifyModified.
    /// The undo action is built after the insertion.
    /// </summary>
    public void insertBrick(LDrawStep step, LDrawPart part, int index, bool useUndo, bool notifyModified = true)
    {
        belleMex.insertBrick(step, part, index, notifyModified);

        if (useUndo)
        {
            InsertBricksAction action = new InsertBricksAction(part);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.insertBrick(part);
        }
    }

    public void removeBrick(LDrawPart part)
    {
        removeBrick(part, true);
    }

    /// <summary>
    /// The undo action is registered before the removal, so its constructor runs while the part is
    /// still in the model.
    /// </summary>
    public void removeBrick(LDrawPart part, bool useUndo)
    {
        RemoveBricksAction action = null;
        if (useUndo)
        {
            action = new RemoveBricksAction(part);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            // The collaboration delete message is created before the core removes the part. If the
            // removal also deleted a step that became empty, and a message exists, a
            // RemoveStepAction for that step is attached to the message.
            Collaboration_MessageA messageA = CollaborationManager.current.deleteBrick(part, action);

            LDrawStep removedStep = belleMex.removeBrick(part);

            if (removedStep != null && messageA != null)
            {
                IUndoAction newAction = new RemoveStepAction(removedStep);
                CollaborationManager.current.AddUndoAction(messageA, newAction);
            }
        }
        else
        {
            // Outside collaboration, the step returned by the core is not used.
            belleMex.removeBrick(part);
        }
    }

    public void removeBricks(List<LDrawPart> partList)
    {
        removeBricks(partList, true);
    }

    /// <summary>
    /// removeEmptyStep does not change what the core removes. It only decides whether a
    /// RemoveStepsAction for the emptied steps is attached to the collaboration message. Passing
    /// false for sendToCollaboration sends the removal straight to the core.
    /// </summary>
    public void removeBricks(List<LDrawPart> partList, bool useUndo, bool removeEmptyStep = true, bool sendToCollaboration = true)
    {
        // The copy goes to collaboration and the original list goes to the core, so the core's
        // handling of partList cannot change what collaboration receives.
        List<LDrawPart> part_list = new List<LDrawPart>(partList);
        RemoveBricksAction action = null;
        if (useUndo)
        {
            action = new RemoveBricksAction(partList);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile && sendToCollaboration)
        {
            Collaboration_MessageA messageA = CollaborationManager.current.deleteBricks(part_list, action);

            HashSet<LDrawStep> removedStepSet = belleMex.removeBricks(partList);

            if (removeEmptyStep && removedStepSet.Count != 0 && messageA != null)
            {
                IUndoAction newAction = new RemoveStepsAction(removedStepSet);
                CollaborationManager.current.AddUndoAction(messageA, newAction);
            }
        }
        else
        {
            belleMex.removeBricks(partList);
        }
    }

    /// <summary>
    /// Reorders a primitive within its step, with no undo entry and no collaboration message.
    /// </summary>
    public void changeBrickIndex(LDrawStep step, LDrawPrimitive primitive, int index)
    {
        belleMex.changeBrickIndex(step, primitive, index);
    }

    public void addEmptyStep()
    {
        addEmptyStep(true);
    }
    
    /// <summary>
    /// The core creates and returns the new step, so the undo action can only be built after the
    /// core call.
    /// </summary>
    public LDrawStep addEmptyStep(bool useUndo)
    {
        LDrawStep newStep = belleMex.addEmptyStep();
        
        if (useUndo)
        {
            AddStepAction action = new AddStepAction(newStep);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        if(CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.insertStep(newStep);
        }

        return newStep;
    }

    public void addStep(LDrawStep step)
    {
        addStep(step, true);
    }

    /// <summary>
    /// Here the action is built before the core adds the step, the reverse of the order in
    /// addEmptyStep.
    /// </summary>
    public void addStep(LDrawStep step, bool useUndo)
    {
        if (useUndo)
        {
            AddStepAction action = new AddStepAction(step);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.addStep(step);

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.insertStep(step);
        }
    }

    /// <summary>
    /// Inserts into the submodel being edited when SubModelEditingManager has an editing part, and
    /// otherwise into the loaded file's active model.
    /// </summary>
    public void insertStep(int index, LDrawStep step, bool useUndo, bool sendToCollaboration = true)
    {
        insertStep(belleMex.LoadedFile, 
            SubModelEditingManager.Instance.EditingPart == null ? belleMex.LoadedFile.ActiveModel : SubModelEditingManager.Instance.EditingPart.Model, 
            index, step, useUndo, sendToCollaboration);
    }

    public void insertStep(LDrawFile targetFile, LDrawModel targetModel, int index, LDrawStep step)
    {
        insertStep(targetFile, targetModel, index, step, true);
    }

    /// <summary>
    /// The order is: core insert, then the optional InsertStepsAction, then the collaboration
    /// insertStep when forwarding is enabled.
    /// </summary>
    public void insertStep(LDrawFile targetFile, LDrawModel targetModel, int index, LDrawStep step, bool useUndo, bool sendToCollaboration = true)
    {
        belleMex.insertStep(targetFile, targetModel, index, step);

        if (useUndo)
        {
            InsertStepsAction action = new InsertStepsAction(step);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile && sendToCollaboration)
        {
            CollaborationManager.current.insertStep(step);
        }
    }

    public void removeStep(LDrawStep step)
    {
        removeStep(step, true);
    }

    /// <summary>
    /// Returns the recorded action, or null when useUndo is false. Collaboration receives the step
    /// wrapped in a one-element set.
    /// </summary>
    public IUndoAction removeStep(LDrawStep step, bool useUndo)
    {
        RemoveStepAction action = null;
        
        if (useUndo)
        {
            action = new RemoveStepAction(step);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.removeStep(step);

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            HashSet<LDrawStep> step_set = new HashSet<LDrawStep>();
            step_set.Add(step);
            CollaborationManager.current.deleteSteps(step_set);
        }

        return action;
    }

    public void removeSteps(HashSet<LDrawStep> stepSet)
    {
        removeSteps(stepSet, true);
    }

    /// <summary>
    /// An empty collection returns null at once, with no action, no collaboration message and no
    /// core call. Otherwise collaboration is told before the core removes the steps, the reverse of
    /// removeStep, where the core goes first.
    /// </summary>
    public IUndoAction removeSteps(ICollection<LDrawStep> steps, bool useUndo)
    {
        if(steps.Count == 0)
        {
            return null;
        }

        RemoveStepsAction action = null;
        
        if (useUndo)
        {
            action = new RemoveStepsAction(steps);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.deleteSteps(steps);
        }

        belleMex.removeSteps(steps);
        return action;
    }

    public void mergeSteps(List<LDrawStep> stepList)
    {
        mergeSteps(stepList, true);
    }

    /// <summary>
    /// The action is built from the step list before the core merges the steps, and collaboration
    /// is told after the merge.
    /// </summary>
    public void mergeSteps(List<LDrawStep> stepList, bool useUndo)
    {
        if (useUndo)
        {
            MergeStepsAction action = new MergeStepsAction(stepList);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.mergeSteps(stepList);

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.mergeSteps(stepList);
        }
    }

    public void flipSteps(List<LDrawStep> stepList)
    {
        flipSteps(stepList, true);
    }

    /// <summary>
    /// Records and flips the steps. Nothing is sent to collaboration.
    /// </summary>
    public void flipSteps(List<LDrawStep> stepList, bool useUndo)
    {
        if (useUndo)
        {
            FlipStepsAction action = new FlipStepsAction(stepList);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.flipSteps(stepList);
    }

    /// <summary>
    /// Unlike adding and removing, the short translate overloads default useUndo to false.
    /// </summary>
    public void translateABrick(LDrawPart part, UnityEngine.Vector3 newPos)
    {
        translateABrick(part, newPos, false);
    }

    public void translateABrick(LDrawPart part, UnityEngine.Vector3 newPos, bool useUndo)
    {
        if (useUndo)
        {
            // The transform is read before and after the core move, so the action holds both
            // matrices. The part is sent to collaboration as a one-element list.
            Matrix4x4 oldTransform = part.TransformMatrix;
            belleMex.translateABrick(part, newPos);

            TransformBricksAction action = new TransformBricksAction(part, oldTransform, part.TransformMatrix);

            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        else
        {
            belleMex.translateABrick(part, newPos);
        }

        List<LDrawPart> partList = new List<LDrawPart>();
        partList.Add(part);
        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.updateBricksTransform(partList);
        }
    }

    public void translateBricks(List<LDrawPart> partList, List<Matrix4x4> newTransformList)
    {
        translateBricks(partList, newTransformList, false);
    }

    /// <summary>
    /// newTransformList is matched to partList by index, so it must have at least as many entries.
    /// All old transforms are read before any part is moved.
    /// </summary>
    public void translateBricks(List<LDrawPart> partList, List<Matrix4x4> newTransformList, bool useUndo)
    {
        if (useUndo)
        {
            List<Matrix4x4> oldTransformList = new List<Matrix4x4>();

            foreach (LDrawPart part in partList)
            {
                oldTransformList.Add(part.TransformMatrix);
            }

            for (int i = 0; i < partList.Count; i++)
            {
                belleMex.translateABrick(partList[i], newTransformList[i]);
            }

            TransformBricksAction action = new TransformBricksAction(partList, oldTransformList, newTransformList);

            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        else
        {
            for (int i = 0; i < partList.Count; i++)
            {
                belleMex.translateABrick(partList[i], newTransformList[i]);
            }
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.updateBricksTransform(partList);
        }
    }

    public void translateSelectingBricks(LDrawPart pointingPart, UnityEngine.Vector3 newPos)
    {
        translateSelectingBricks(pointingPart, newPos, false);
    }

    /// <summary>
    /// Moves the whole selection by way of the pointing part. Old transforms come from
    /// SelectionManager.InitialTransformMap rather than from the parts' current matrices, and new
    /// ones are read after the core move, in the same selection order.
    /// </summary>
    public void translateSelectingBricks(LDrawPart pointingPart, UnityEngine.Vector3 newPos, bool useUndo)
    {
        if (useUndo)
        {
            List<Matrix4x4> oldTransformList = new List<Matrix4x4>();
            List<Matrix4x4> newTransformList = new List<Matrix4x4>();
            List<LDrawPart> selectingList = SelectionManager.Instance.SelectingList;

            Dictionary<LDrawPart, Matrix4x4> transformMap = SelectionManager.Instance.InitialTransformMap;
            Matrix4x4 matrix;
            foreach (LDrawPart selectedpart in selectingList)
            {
                // Identity is the fallback when the map has no entry for a selected part, so the
                // action gets identity as that part's old transform.
                if (transformMap.TryGetValue(selectedpart, out matrix))
                {
                    oldTransformList.Add(matrix);
                }
                else
                {
                    oldTransformList.Add(Matrix4x4.identity);
                }
            }

            belleMex.translateSelectingBricks(pointingPart, newPos);

            foreach (LDrawPart selectedPart in selectingList)
            {
                newTransformList.Add(selectedPart.TransformMatrix);
            }

            TransformBricksAction action = new TransformBricksAction(selectingList, oldTransformList, newTransformList);

            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        else
        {
            belleMex.translateSelectingBricks(pointingPart, newPos);
        }

        // SelectingList is read again here, after the core move, to send the moved parts'
        // transforms to collaboration.
        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.updateBricksTransform(SelectionManager.Instance.SelectingList);
        }
    }

    public void translateSelectingBricks(LDrawPart pointingPart, Matrix4x4 newTransform)
    {
        translateSelectingBricks(pointingPart, newTransform, false);
    }

    /// <summary>
    /// Same flow as the Vector3 overload, with a full matrix as the target transform.
    /// </summary>
    public void translateSelectingBricks(LDrawPart pointingPart, Matrix4x4 newTransform, bool useUndo)
    {
        if (useUndo)
        {
            List<Matrix4x4> oldTransformList = new List<Matrix4x4>();
            List<Matrix4x4> newTransformList = new List<Matrix4x4>();
            List<LDrawPart> selectingList = SelectionManager.Instance.SelectingList;

            Dictionary<LDrawPart, Matrix4x4> transformMap = SelectionManager.Instance.InitialTransformMap;
            Matrix4x4 matrix;
            foreach (LDrawPart selectedpart in selectingList)
            {
                if (transformMap.TryGetValue(selectedpart, out matrix))
                {
                    oldTransformList.Add(matrix);
                }
                else
                {
                    oldTransformList.Add(Matrix4x4.identity);
                }
            }

            belleMex.translateSelectingBricks(pointingPart, newTransform);

            foreach (LDrawPart selectedPart in selectingList)
            {
                newTransformList.Add(selectedPart.TransformMatrix);
            }

            TransformBricksAction action = new TransformBricksAction(selectingList, oldTransformList, newTransformList);

            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        else
        {
            belleMex.translateSelectingBricks(pointingPart, newTransform);
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.updateBricksTransform(SelectionManager.Instance.SelectingList);
        }
    }

    /// <summary>
    /// Alignment uses the same capture pattern as the selection moves: old transforms from the
    /// initial map, with identity as the fallback, and new ones read after the core aligns.
    /// </summary>
    public void AlignSelectingBricks(BelleMex.AlignDirectionT direction, bool useUndo = true)
    {
        if (useUndo)
        {
            List<Matrix4x4> oldTransformList = new List<Matrix4x4>();
            List<Matrix4x4> newTransformList = new List<Matrix4x4>();
            List<LDrawPart> selectingList = SelectionManager.Instance.SelectingList;

            Dictionary<LDrawPart, Matrix4x4> transformMap = SelectionManager.Instance.InitialTransformMap;
            Matrix4x4 matrix;
            foreach (LDrawPart selectedpart in selectingList)
            {
                if (transformMap.TryGetValue(selectedpart, out matrix))
                {
                    oldTransformList.Add(matrix);
                }
                else
                {
                    oldTransformList.Add(Matrix4x4.identity);
                }
            }

            belleMex.alignSelectingBricks(direction);

            foreach (LDrawPart selectedPart in selectingList)
            {
                newTransformList.Add(selectedPart.TransformMatrix);
            }

            TransformBricksAction action = new TransformBricksAction(selectingList, oldTransformList, newTransformList);

            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        else
        {
            belleMex.alignSelectingBricks(direction);
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.updateBricksTransform(SelectionManager.Instance.SelectingList);
        }
    }

    public void snapInSelectedBricks()
    {
        snapInSelectedBricks(true);
    }

    /// <summary>
    /// Snapping uses the same old and new transform capture around the core call, and this overload
    /// itself defaults to recording undo.
    /// </summary>
    public void snapInSelectedBricks(bool useUndo)
    {
        if (useUndo)
        {
            List<Matrix4x4> oldTransformList = new List<Matrix4x4>();
            List<Matrix4x4> newTransformList = new List<Matrix4x4>();
            List<LDrawPart> selectingList = SelectionManager.Instance.SelectingList;

            Dictionary<LDrawPart, Matrix4x4> transformMap = SelectionManager.Instance.InitialTransformMap;
            Matrix4x4 matrix;
            foreach (LDrawPart selectedpart in selectingList)
            {
                if (transformMap.TryGetValue(selectedpart, out matrix))
                {
                    oldTransformList.Add(matrix);
                }
                else
                {
                    oldTransformList.Add(Matrix4x4.identity);
                }
            }

            belleMex.snapInSelectedBricks();

            foreach (LDrawPart selectedPart in selectingList)
            {
                newTransformList.Add(selectedPart.TransformMatrix);
            }

            TransformBricksAction action = new TransformBricksAction(selectingList, oldTransformList, newTransformList);

            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        else
        {
            belleMex.snapInSelectedBricks();
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.updateBricksTransform(SelectionManager.Instance.SelectingList);
        }
    }

    public void rotateBricks(List<LDrawPart> partList, UnityEngine.Vector3 axis, float degree, UnityEngine.Vector3 center)
    {
        rotateBricks(partList, axis, degree, center, true);
    }

    /// <summary>
    /// Old transforms are looked up in SelectionManager's InitialTransformMap for each part of
    /// partList, whether or not those parts are selected. Parts absent from the map get identity.
    /// </summary>
    public void rotateBricks(List<LDrawPart> partList, UnityEngine.Vector3 axis, float degree, UnityEngine.Vector3 center, bool useUndo)
    {
        if (useUndo)
        {
            List<Matrix4x4> oldTransformList = new List<Matrix4x4>();
            List<Matrix4x4> newTransformList = new List<Matrix4x4>();

            Dictionary<LDrawPart, Matrix4x4> transformMap = SelectionManager.Instance.InitialTransformMap;
            Matrix4x4 matrix;
            foreach (LDrawPart selectedpart in partList)
            {
                if (transformMap.TryGetValue(selectedpart, out matrix))
                {
                    oldTransformList.Add(matrix);
                }
                else
                {
                    oldTransformList.Add(Matrix4x4.identity);
                }
            }

            belleMex.rotateBricks(partList, axis, degree, center);

            foreach (LDrawPart selectedPart in partList)
            {
                newTransformList.Add(selectedPart.TransformMatrix);
            }

            TransformBricksAction action = new TransformBricksAction(partList, oldTransformList, newTransformList);

            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        else
        {
            belleMex.rotateBricks(partList, axis, degree, center);
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.updateBricksTransform(partList);
        }
    }

    public void insertStepWithBricks(int index, List<LDrawPart> primitiveList)
    {
        insertStepWithBricks(index, primitiveList, true);
    }

    /// <summary>
    /// Creates an empty step at index through insertStep without an undo entry of its own, then
    /// fills it with the given parts. With undo, only an UpdateStepInfoAction built with its third
    /// flag true is recorded. Collaboration receives insertStep from the inner call, then
    /// updateStepInfo.
    /// </summary>
    public void insertStepWithBricks(int index, List<LDrawPart> primitiveList, bool useUndo)
    {
        LDrawStep newStep = new LDrawStep();

        insertStep(index, newStep, false);

        if(useUndo)
        {
            UpdateStepInfoAction action = new UpdateStepInfoAction(newStep, primitiveList, true);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.updateStepInfo(newStep, primitiveList);

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.updateStepInfo(newStep, primitiveList);
        }
    }

    public void updateStepInfo(LDrawStep step, List<LDrawPart> primitiveList)
    {
        updateStepInfo(step, primitiveList, true);
    }

    /// <summary>
    /// The action is built before the core updates the step, so its constructor sees the step's
    /// previous contents.
    /// </summary>
    public void updateStepInfo(LDrawStep step, List<LDrawPart> partList, bool useUndo)
    {
        if(useUndo)
        {
            UpdateStepInfoAction action = new UpdateStepInfoAction(step, partList);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.updateStepInfo(step, partList);

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.updateStepInfo(step, partList);
        }
    }

    public void changeStepIndex(LDrawStep step, int index)
    {
        changeStepIndex(step, index, true);
    }

    /// <summary>
    /// The old index comes from IndexOf before the move, and is -1 if the step is missing from its
    /// parent's list. No collaboration message is sent.
    /// </summary>
    public void changeStepIndex(LDrawStep step, int index, bool useUndo)
    {
        if (useUndo)
        {
            ChangeStepIndexAction action = new ChangeStepIndexAction(step, step.ParentModel.Steps.IndexOf(step), index);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.changeStepIndex(step, index);
    }

    public void setCurrentColor(int colorCode)
    {
        BelleMex.Instance.setCurrentColor(colorCode);
    }

    public void changeBrickColor(LDrawPart part, int colorCode)
    {
        changeBrickColor(part, colorCode, true);
    }

    /// <summary>
    /// part.ColorCode is read for the action before the core recolors the part. Collaboration
    /// receives the part as a one-element list.
    /// </summary>
    public void changeBrickColor(LDrawPart part, int colorCode, bool useUndo)
    {
        if (useUndo)
        {
            ChangeColorBricksAction action = new ChangeColorBricksAction(part, part.ColorCode, colorCode);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.changeBrickColor(part, colorCode);

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            List<LDrawPart> partList = new List<LDrawPart>();
            partList.Add(part);
            CollaborationManager.current.changeBricksColor(partList, colorCode);
        }
    }

    public void changeBricksColor(List<LDrawPart> partList, int colorCode)
    {
        changeBricksColor(partList, colorCode, true);
    }

    /// <summary>
    /// Old color codes are gathered in the same order as partList. After recoloring,
    /// HandleAddSelectedBricksToRecent runs on every call, whatever the undo and collaboration
    /// settings.
    /// </summary>
    public void changeBricksColor(List<LDrawPart> partList, int colorCode, bool useUndo)
    {
        if (useUndo)
        {
            List<int> oldColorCodeList = new List<int>();
            foreach (LDrawPart part in partList)
            {
                oldColorCodeList.Add(part.ColorCode);
            }

            ChangeColorBricksAction action = new ChangeColorBricksAction(partList, oldColorCodeList, colorCode);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.changeBricksColor(partList, colorCode);

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.changeBricksColor(partList, colorCode);
        }

        MenuHandler.HandleAddSelectedBricksToRecent();
    }
    
    public int getNumberOfHiddenParts()
    {
        return belleMex.getNumberOfHiddenParts();
    }

    public void hideBricks(List<LDrawPart> partList)
    {
        hideBricks(partList, true);
    }

    /// <summary>
    /// Hiding and showing are recorded for undo but are not forwarded to collaboration.
    /// </summary>
    public void hideBricks(List<LDrawPart> partList, bool useUndo)
    {
        if (useUndo)
        {
            HideOrShowBricksAction action = new HideOrShowBricksAction(partList, true);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.hideBricks(partList);
    }

    public void showBricks(List<LDrawPart> partList)
    {
        showBricks(partList, true);
    }

    public void showBricks(List<LDrawPart> partList, bool useUndo)
    {
        if (useUndo)
        {
            HideOrShowBricksAction action = new HideOrShowBricksAction(partList, false);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.showBricks(partList);
    }

    public void showOnlySelectedBricks(List<LDrawPart> partList)
    {
        showOnlySelectedBricks(partList, true);
    }

    /// <summary>
    /// Hides every brick in scope except partList, then shows partList. The scope is the assembly
    /// being edited if there is one, otherwise the submodel being edited, otherwise all bricks.
    /// Example: 10 bricks in scope, 3 already hidden and 2 in partList leave 5 to hide.
    /// </summary>
    public void showOnlySelectedBricks(List<LDrawPart> partList, bool useUndo)
    {
        List<LDrawPart> partToHide;
        List<LDrawPart> partToShow = new List<LDrawPart>();

        if (AssemblyManager.Instance.EditingPart != null)
        {
            partToHide = new List<LDrawPart>();
            partToHide.AddRange(AssemblyManager.Instance.EditingPart.AllSubBricks);
        } else if (SubModelEditingManager.Instance.EditingPart != null)
        {
            partToHide = new List<LDrawPart>();
            partToHide.AddRange(SubModelEditingManager.Instance.AllSubBricks);
        } else
        {
            partToHide = belleMex.getAllBricks();
        }

        foreach (LDrawPart part in partList)
        {
            partToShow.Add(part);
            // Each listed part is taken out of the hide list. Every listed part is shown
            // afterwards, even if it was never in scope.
            partToHide.Remove(part);
        }

        // Bricks that are already hidden are dropped, so the undo action covers only bricks this
        // call actually hides. The shown bricks are not part of the action.
        partToHide.RemoveAll((obj) =>
        {
            return obj.IsHided;
        });

        if (useUndo)
        {
            HideOrShowBricksAction action = new HideOrShowBricksAction(partToHide, true);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.hideBricks(partToHide);
        belleMex.showBricks(partToShow);
    }

    public void showAllBricks()
    {
        showAllBricks(true);
    }

    /// <summary>
    /// With undo, the action records only the bricks the core reports it showed. Without undo, the
    /// core's return value is not used.
    /// </summary>
    public void showAllBricks(bool useUndo)
    {
        if (useUndo)
        {
            List<LDrawPart> partToShow = belleMex.showAllBricks();
            HideOrShowBricksAction action = new HideOrShowBricksAction(partToShow, false);
            UndoRedoManager.Instance.addAction(action); // add a new action
        } else
        {
            belleMex.showAllBricks();
        }
    }

    public void renameModel(LDrawModel model, string newName)
    {
        renameModel(model, newName, true);
    }
    /// <summary>
    /// Passing false for sendToCollabo suppresses the collaboration rename. createSubmodel calls
    /// this method with undo off and forwarding on.
    /// </summary>
    public void renameModel(LDrawModel model, string newName, bool useUndo, bool sendToCollabo = true)
    {
        if (useUndo)
        {
            RenameModelAction action = new RenameModelAction(model, newName);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        belleMex.renameModel(model, newName);

        if (sendToCollabo && CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.renameSubModel(model, newName);
        }
    }

    /// <summary>
    /// The getter and the setter both read and write the core's PovCreating directly; the wrapper
    /// keeps no copy.
    /// </summary>
    public PovExporter PovCreating
    {
        get
        {
            return belleMex.PovCreating;
        }
        set
        {
            belleMex.PovCreating = value;
        }
    }
    
    public bool existPovExporter()
    {
        return belleMex.existPovExporter();
    }

    /// <summary>
    /// All three out lists are filled by the core call and returned unchanged.
    /// </summary>
    public void checkPovExport(out List<PovExporter.PovError> errors, out List<string> errorLogFiles, out List<bool> isQueueItem)
    {
        belleMex.checkPovExport(out errors, out errorLogFiles, out isQueueItem);
    }

    public void finalizePovExport(PovExporter povCreating)
    {
        belleMex.finalizePovExport(povCreating);
    }

    public void showAllBricksInSubModel(LDrawModel model)
    {
        belleMex.showAllBricksInSubModel(model);
    }

    /// <summary>
    /// Adds an empty page at index in the loaded file's instruction data and returns it. The action
    /// is built afterwards, from the new page and its index.
    /// </summary>
    public Ins_PageItemData Ins_PageDesign_AddEmptyPage(int index, bool useUndo = true)
    {
        Ins_PageItemData newPageData = BelleMex.Instance.LoadedFile.InsData.AddNewEmptyPage(index);

        if(useUndo)
        {
            Change_Ins_PageDesign_EmptyPageAction action = new Change_Ins_PageDesign_EmptyPageAction(newPageData, index);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        return newPageData;
    }

    /// <summary>
    /// The action keeps both rectangles exactly as passed. oldRect is taken from the caller and is
    /// not read from stepData.
    /// </summary>
    public void Ins_PageDesign_ChangePartsListRect(Ins_StepItemData stepData, Rect oldRect, Rect newRect, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_StepItem_PartsList_ResizeAction action = new Change_Ins_PageDesign_StepItem_PartsList_ResizeAction(stepData, oldRect, newRect);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        stepData.PartListRect = newRect;
    }

    /// <summary>
    /// Turns a callout back into ordinary steps. Without undo, it converts in place. With undo, it
    /// first swaps a cloned page tail into place, converts the clone, and records old and new
    /// tails.
    /// </summary>
    public void Ins_PageDesign_ChangeSubModelShowAsSteps(Ins_CallOutItemData calloutData, bool useUndo = true)
    {
        if (useUndo)
        {
            int pageIndex_Original = 0;
            int pageIndex_New = 0;
            // The simulation yields the first affected page (pageIndex_Original) and the target
            // index without changing any pages.
            Ins_InsData.Current.SimulateConvertCalloutToSteps(calloutData, out pageIndex_Original, out pageIndex_New);
            // The page and slot positions of the callout are taken before the page list changes.
            // They are reused afterwards to find the matching slot, which relies on the clone
            // keeping the same page and slot order.
            int pageIndex = Ins_InsData.Current.PageDataList.IndexOf(calloutData.ParentSlotItemData.ParentPageItemData);
            int slotIndex = Ins_InsData.Current.PageDataList[pageIndex].SlotDataList.IndexOf(calloutData.ParentSlotItemData);

            // Every page from pageIndex_Original to the end is snapshotted. Example: with 10 pages
            // and pageIndex_Original 3, pages 3 through 9 are taken, 7 in all. A clone of that
            // range is then handed to ChangePageDataList with the snapshot.
            List<Ins_PageItemData> oldPageDataList = Ins_InsData.Current.PageDataList.GetRange(pageIndex_Original, Ins_InsData.Current.PageDataList.Count - pageIndex_Original);
            List<Ins_PageItemData> newPageDataList = Ins_InsData.Current.ClonePageItemDataList(oldPageDataList);
            BelleMex.Instance.LoadedFile.InsData.ChangePageDataList(pageIndex_Original, oldPageDataList, newPageDataList, false);
            // The callout passed in is replaced by the one in the same slot whose
            // RootSerializedLDrawStep matches. The conversion then works on the object now held in
            // the page list.
            List<Ins_CallOutItemData> callOutList = Ins_InsData.Current.PageDataList[pageIndex].SlotDataList[slotIndex].StepItemData.GetCallouts();
            foreach (Ins_CallOutItemData call in callOutList)
            {
                if (call.RootSerializedLDrawStep == calloutData.RootSerializedLDrawStep)
                {
                    calloutData = call;
                }
            }
            Ins_InsData.Current.ConvertCalloutToSteps(calloutData, pageIndex_Original, pageIndex_New);
            // The new state is read back as the same tail range after conversion, and its length
            // can differ from the old snapshot. This action receives true where the
            // steps-to-callout conversion passes false.
            Change_Ins_PageDesign_ChangeCallOutAction action = new Change_Ins_PageDesign_ChangeCallOutAction(pageIndex_Original, oldPageDataList, Ins_InsData.Current.PageDataList.GetRange(pageIndex_Original, Ins_InsData.Current.PageDataList.Count - pageIndex_Original), calloutData.RootSerializedLDrawStep, true);
            
            UndoRedoManager.Instance.addAction(action); // add a new action
        } else
        {
            int pageIndex_Original = 0;
            int pageIndex_New = 0;
            Ins_InsData.Current.SimulateConvertCalloutToSteps(calloutData, out pageIndex_Original, out pageIndex_New);
            // Without undo, the two page indices are logged to the Unity console and the
            // conversion runs in place, with no snapshot.
            Debug.Log(pageIndex_Original+"->"+pageIndex_New);
            Ins_InsData.Current.ConvertCalloutToSteps(calloutData, pageIndex_Original, pageIndex_New);
        }
    }

    /// <summary>
    /// Mirror of the callout-to-steps conversion. The simulation returns the root step and the page
    /// range, the tail from pageIndex_Original is snapshotted and cloned when undo is on, and the
    /// callout is built from rootStep. In both branches, the page holding the new callout becomes
    /// PostCurrentPageItemData.
    /// </summary>
    public void Ins_PageDesign_ConvertSubModelStepsIntoCallOut(Ins_StepItemData stepItemData, bool useUndo = true)
    {
        int pageIndex_Original = 0;
        int pageIndex_New = 0;

        if (useUndo)
        {
            Ins_SerializedLDrawStep rootStep;
            Ins_InsData.Current.SimulateConvertSubmodelStepsToCallout(stepItemData, out rootStep, out pageIndex_Original, out pageIndex_New);
            List<Ins_PageItemData> oldPageDataList = Ins_InsData.Current.PageDataList.GetRange(pageIndex_Original, Ins_InsData.Current.PageDataList.Count - pageIndex_Original);
            List<Ins_PageItemData> newPageDataList = Ins_InsData.Current.ClonePageItemDataList(oldPageDataList);
            BelleMex.Instance.LoadedFile.InsData.ChangePageDataList(pageIndex_Original, oldPageDataList, newPageDataList, false);
            Ins_CallOutItemData newCallOutData = Ins_InsData.Current.ConvertSubmodelStepsToCallout(rootStep, pageIndex_Original, pageIndex_New);
            Change_Ins_PageDesign_ChangeCallOutAction action = new Change_Ins_PageDesign_ChangeCallOutAction(pageIndex_Original, oldPageDataList, Ins_InsData.Current.PageDataList.GetRange(pageIndex_Original, Ins_InsData.Current.PageDataList.Count - pageIndex_Original), newCallOutData.RootSerializedLDrawStep, false);

            UndoRedoManager.Instance.addAction(action); // add a new action
            Ins_PageDesign_PageCardList.Current.PostCurrentPageItemData = newCallOutData.ParentSlotItemData.ParentPageItemData;
        }
        else
        {
            Ins_SerializedLDrawStep rootStep;
            Ins_InsData.Current.SimulateConvertSubmodelStepsToCallout(stepItemData, out rootStep, out pageIndex_Original, out pageIndex_New);
            Ins_CallOutItemData newCallOutData = Ins_InsData.Current.ConvertSubmodelStepsToCallout(rootStep, pageIndex_Original, pageIndex_New);
            Ins_PageDesign_PageCardList.Current.PostCurrentPageItemData = newCallOutData.ParentSlotItemData.ParentPageItemData;
        }
    }

    /// <summary>
    /// The per-line limit and the callout rectangle are recorded and assigned together, so one undo
    /// step covers both.
    /// </summary>
    public void Ins_PageDesign_ChangeCalloutGridMaxPerLine(Ins_CallOutItemData callOutData, int newValue, Rect newRect, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_TransformCallOutItemAction action = new Change_Ins_PageDesign_TransformCallOutItemAction(callOutData, newValue, newRect);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        callOutData.CalloutGridMaxPerLine = newValue;
        callOutData.CalloutRect = newRect;
    }

    /// <summary>
    /// ArrowPosition is a Vector4 and is replaced as a whole.
    /// </summary>
    public void Ins_PageDesign_ChangeSubModelCalloutArrowPosition(Ins_CalloutArrowItemData calloutArrowData, Vector4 newValue, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_TransformCallOutArrowItemAction action = new Change_Ins_PageDesign_TransformCallOutArrowItemAction(calloutArrowData, newValue);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        calloutArrowData.ArrowPosition = newValue;
    }

    public void Ins_PageDesign_ChangeCalloutRect(Ins_CallOutItemData calloutData, Rect newRect, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_TransformCallOutItemAction action = new Change_Ins_PageDesign_TransformCallOutItemAction(calloutData, newRect);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        calloutData.CalloutRect = newRect;
    }

    /// <summary>
    /// The same action type serves both visibility and rectangle changes; only the property set on
    /// the action differs.
    /// </summary>
    public void Ins_PageDesign_ChangeRotationIndicatorVisible(Ins_StepItemData stepData, bool newValue, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_StepItem_RotationIndicatorAction action = new Change_Ins_PageDesign_StepItem_RotationIndicatorAction(stepData);
            action.IsVisible = newValue;
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        stepData.IsShowRotationIndicator = newValue;
    }

    public void Ins_PageDesign_ChangeRotationIndicatorRect(Ins_StepItemData stepData, Rect newRect, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_StepItem_RotationIndicatorAction action = new Change_Ins_PageDesign_StepItem_RotationIndicatorAction(stepData);
            action.Rect = newRect;
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        stepData.RotationIndicationRect = newRect;
    }

    /// <summary>
    /// Replaces the current instruction data's StyleData with newStyleData rather than copying
    /// fields into styleData. styleData only feeds the action.
    /// </summary>
    public void Ins_PageDesign_Style_GlobalStyle(Ins_StyleData styleData, Ins_StyleData newStyleData, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_GlobalStyleAction action = new Change_Ins_PageDesign_GlobalStyleAction(styleData, newStyleData);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        Ins_InsData.Current.StyleData = newStyleData;
    }

    /// <summary>
    /// Each key must name a public property of the page data's runtime type, and each value must be
    /// assignable to it. GetProperty returns null for an unknown name, and the SetValue call then
    /// throws. Every key is applied to every page.
    /// </summary>
    public void Ins_PageDesign_PageItems_ChangeStyle(List<Ins_PageItemData> pageDataList, Dictionary<string, object> paramsDic, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_PageItems_StyleAction action = new Change_Ins_PageDesign_PageItems_StyleAction(pageDataList, paramsDic);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        foreach (Ins_PageItemData data in pageDataList)
        {
            foreach (KeyValuePair<string, object> kvp in paramsDic)
            {
                data.GetType().GetProperty(kvp.Key).SetValue(data, kvp.Value, null);
            }
        }
    }

    /// <summary>
    /// Writes every page style field from the arguments and sets IsUseGlobalStyle last, so the flag
    /// and the values are stored together.
    /// </summary>
    public void Ins_PageDesign_PageItem_ChangeStyle(Ins_PageItemData pageData, bool newUseGlobalStyle, bool newUseColor, Color newColor, string newImage, Ins_ImageDisplayT newDisplayType, float newScale, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, bool newUseLineSeparator_Columns, bool newUseLineSeparator_Rows, int newLineSeparatorThickness, Color newLineSeparatorColor, Vector2 newSlotSpacing, Ins_StyleHelper.LengthUnitT newUnit, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_PageItem_StyleAction action = new Change_Ins_PageDesign_PageItem_StyleAction(pageData, newUseGlobalStyle, newUseColor, newColor, newImage, newDisplayType, newScale, newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, newUseLineSeparator_Columns, newUseLineSeparator_Rows, newLineSeparatorThickness, newLineSeparatorColor, newSlotSpacing, newUnit);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        pageData.IsPageUseBgColor = newUseColor;
        pageData.PageBgColor = newColor;
        pageData.PageBgImage = newImage;
        pageData.PageBgImageDisplayType = newDisplayType;
        pageData.PageBgImageScale = newScale;
        pageData.IsPageUseBorder = newUseBorder;
        pageData.PageBorderColor = newBordercolor;
        pageData.PageBorderThickness = newBorderThickness;
        pageData.PageBorderRadius = newBorderRadius;
        pageData.IsPageUseLineSeparator_Columns = newUseLineSeparator_Columns;
        pageData.IsPageUseLineSeparator_Rows = newUseLineSeparator_Rows;
        pageData.PageLineSeparatorThickness = newLineSeparatorThickness;
        pageData.PageLineSeparatorColor = newLineSeparatorColor;
        pageData.PageSlotSpacingInMili = newSlotSpacing;
        pageData.PageSlotSpacingUnit = newUnit;
        pageData.IsUseGlobalStyle = newUseGlobalStyle;
    }

    /// <summary>
    /// Writes page style into the shared style data and marks it modified. isByUserAction plays the
    /// role that useUndo plays elsewhere. When pageData is given, it is switched to follow the
    /// global style.
    /// </summary>
    public void Ins_PageDesign_Style_Page_Colors(Ins_StyleData styleData, Ins_PageItemData pageData, bool isPageUseBgColor, Color pageBgColor, string pageBgImage, Ins_ImageDisplayT pageBgImageType, float pageBgScale, bool isPageUseBorder, Color pageBorderColor, int pageBorderThickness, int pageBorderRadius, bool isPageUseLineSeparator_Columns, bool isPageUseLineSeparator_Rows, int pageLineSeparatorThickness, Color pageLineSeparatorColor, Vector2 pageSlotSpacingInMili, Ins_StyleHelper.LengthUnitT pageSlotSpacingUnit, bool isByUserAction = true)
    {
        if(isByUserAction)
        {
            Change_Ins_PageDesign_PageStyleAction action = new Change_Ins_PageDesign_PageStyleAction(styleData, pageData, isPageUseBgColor, pageBgColor, pageBgImage, pageBgImageType, pageBgScale, isPageUseBorder, pageBorderColor, pageBorderThickness, pageBorderRadius, isPageUseLineSeparator_Columns, isPageUseLineSeparator_Rows, pageLineSeparatorThickness, pageLineSeparatorColor, pageSlotSpacingInMili, pageSlotSpacingUnit);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        styleData.IsModified = true;

        // Change Page Data
        styleData.IsPageUseBgColor = isPageUseBgColor;
        styleData.PageBgColor = pageBgColor;
        styleData.PageBgImage = pageBgImage;
        styleData.PageBgImageDisplayType = pageBgImageType;
        styleData.PageBgImageScale = pageBgScale;
        styleData.IsPageUseBorder = isPageUseBorder;
        styleData.PageBorderColor = pageBorderColor;
        styleData.PageBorderThickness = pageBorderThickness;
        styleData.PageBorderRadius = pageBorderRadius;
        styleData.IsPageUseLineSeparator_Columns = isPageUseLineSeparator_Columns;
        styleData.IsPageUseLineSeparator_Rows = isPageUseLineSeparator_Rows;
        styleData.PageLineSeparatorThickness = pageLineSeparatorThickness;
        styleData.PageLineSeparatorColor = pageLineSeparatorColor;
        styleData.PageSlotSpacingInMili = pageSlotSpacingInMili;
        // The slot spacing unit is stored as styleData.PaddingUnit. That single field is written
        // by most of the style methods in this class, so the last one applied sets it for all of
        // them.
        styleData.PaddingUnit = pageSlotSpacingUnit;

        if(pageData!=null)
        {
            pageData.IsUseGlobalStyle = true;
        }
    }

    /// <summary>
    /// Applies each key and value to styleData by reflection, under the same naming rule as the
    /// page-item version, then sets every listed page to use the global style.
    /// </summary>
    public void Ins_PageDesign_Style_Pages_Colors(Ins_StyleData styleData, List<Ins_PageItemData> pageDataList,Dictionary<string,object> paramDic, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_PagesStyleAction action = new Change_Ins_PageDesign_PagesStyleAction(styleData, pageDataList, paramDic);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        foreach(KeyValuePair<string,object> kvp in paramDic)
        {
            styleData.GetType().GetProperty(kvp.Key).SetValue(styleData, kvp.Value, null);
        }

        foreach (Ins_PageItemData pageData in pageDataList)
        {
            pageData.IsUseGlobalStyle = true;
        }
    }

    public void Ins_PageDesign_PageItem_ChangeLock(Ins_PageItemData pageData, bool newLock, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_PageItem_LockAction action = new Change_Ins_PageDesign_PageItem_LockAction(pageData, newLock);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        pageData.IsLocked = newLock;
    }

    /// <summary>
    /// The list overload records one action for the whole list and gives every page the same lock
    /// value.
    /// </summary>
    public void Ins_PageDesign_PageItem_ChangeLock(List<Ins_PageItemData> pageDataList, bool newLock, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_PageItem_LockAction action = new Change_Ins_PageDesign_PageItem_LockAction(pageDataList, newLock);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        foreach (Ins_PageItemData data in pageDataList)
        {
            data.IsLocked = newLock;
        }
    }

    /// <summary>
    /// The preview offset and its forced flag are recorded and set together.
    /// </summary>
    public void Ins_PageDesign_StepItem_MoveStepPreview(Ins_StepItemData stepData, Vector3 newPos, bool newIsForced, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_MoveStepViewAction action = new Change_Ins_PageDesign_StepItem_MoveStepViewAction(stepData, newPos, newIsForced);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        stepData.TargetPosOffset = newPos;
        stepData.IsForcedTargetPosOffset = newIsForced;
    }

    /// <summary>
    /// Only the depth field matching componentType changes. A type outside the four listed leaves
    /// the step unchanged, though an action is still recorded when useUndo is true.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeComponentDepth(Ins_StepItemData stepData, Ins_StepItem_ComponentT componentType, int oldDepth, int newDepth, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_StepItem_StepComponentDepthAction action = new Change_Ins_PageDesign_StepItem_StepComponentDepthAction(stepData, componentType, oldDepth, newDepth);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        if(componentType == Ins_StepItem_ComponentT.StepPreview)
        {
            stepData.StepPreviewDepth = newDepth;
        } else if(componentType == Ins_StepItem_ComponentT.StepNumber)
        {
            stepData.StepNumberDepth = newDepth;
        } else if (componentType == Ins_StepItem_ComponentT.SubModelPreview)
        {
            stepData.SubModelPreviewDepth = newDepth;
        } else if (componentType == Ins_StepItem_ComponentT.PartsList)
        {
            stepData.PartsListDepth = newDepth;
        }
    }

    /// <summary>
    /// After storing the camera info, PropagateUpdateCameraControlInfo is called with the step's
    /// serialized step. The submodel-preview variant below performs no propagation.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeStepViewCameraControlInfo(Ins_StepItemData currentStepData, CameraControlInfo newControlInfo, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_StepItem_StepViewCameraControlAction action = new Change_Ins_PageDesign_StepItem_StepViewCameraControlAction(currentStepData, newControlInfo);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        currentStepData.CameraControlInfo = newControlInfo;
        Ins_StepItemDataManager.Instance.PropagateUpdateCameraControlInfo(currentStepData.SerializedStep);
    }

    public void Ins_PageDesign_StepItem_ChangeSubModelPreviewCameraControlInfo(Ins_StepItemData currentStepData, CameraControlInfo newControlInfo, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_StepItem_SubModelPreviewCameraControlAction action = new Change_Ins_PageDesign_StepItem_SubModelPreviewCameraControlAction(currentStepData, newControlInfo);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        currentStepData.SubModelPreviewCameraControlInfo = newControlInfo;
    }

    /// <summary>
    /// After storing the camera info, the callout step item propagates it through its own
    /// PropagateCameraControlInfo.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeCallOutStepViewCameraControlInfo(Ins_CalloutStepItemData callOutStepItemData, CameraControlInfo newControlInfo, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_CallOutStepViewCameraControlAction action = new Change_Ins_PageDesign_StepItem_CallOutStepViewCameraControlAction(callOutStepItemData, newControlInfo);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        callOutStepItemData.CameraControlInfo = newControlInfo;
        callOutStepItemData.PropagateCameraControlInfo();
    }

    /// <summary>
    /// Sets the three component visibility flags and whether the step follows the global style, all
    /// recorded in one action.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeComponenetVisibility(Ins_StepItemData stepData, bool newUseGlobalStyle, bool newStepNumber, bool newPartsList, bool newSubModelPreview, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_StepItem_StepComponentAction action = new Change_Ins_PageDesign_StepItem_StepComponentAction(stepData, newUseGlobalStyle, newStepNumber, newPartsList, newSubModelPreview);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        stepData.IsShowStepNumber = newStepNumber;
        stepData.IsShow_PartList = newPartsList;
        stepData.IsShowSubmodelPreview = newSubModelPreview;

        stepData.IsStepComponentsUseGlobalStyle = newUseGlobalStyle;
    }

    /// <summary>
    /// Unlike the item-level version, this one also sets IsModified and, when a step is given,
    /// switches it to follow the global style instead of storing a flag passed by the caller.
    /// </summary>
    public void Ins_PageDesign_Style_Step_Components(Ins_StyleData styleData, Ins_StepItemData stepData, bool newStepNumber, bool newPartsList, bool newSubModelPreview, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_StepComponentVisibilityAction action = new Change_Ins_PageDesign_StepComponentVisibilityAction(styleData, stepData, newStepNumber, newPartsList, newSubModelPreview);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        styleData.IsModified = true;

        styleData.IsVisibleStepNumber = newStepNumber;
        styleData.IsVisiblePartsList = newPartsList;
        styleData.IsVisibleSubmodelPreview = newSubModelPreview;

        if(stepData!=null)
        {
            stepData.IsStepComponentsUseGlobalStyle = true;
        }
    }

    /// <summary>
    /// Item-level step number style. IsStepNumberUseGlobalStyle is set last, from
    /// newUseGlobalStyle.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeStepNumber(Ins_StepItemData stepData, bool newUseGlobalStyle, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_StepItem_StepNumberAction action = new Change_Ins_PageDesign_StepItem_StepNumberAction(stepData, newUseGlobalStyle, newFontFamily, newFontStyle, newFontSize, newFontColor, newPadding, newPaddingUnit);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        stepData.StepNumberFontFamily = newFontFamily;
        stepData.StepNumberFontStyle = newFontStyle;
        stepData.StepNumberFontSize = newFontSize;
        stepData.StepNumberFontColor = newFontColor;
        stepData.StepNumberPaddingInMili = newPadding;
        stepData.PaddingUnit = newPaddingUnit;

        stepData.IsStepNumberUseGlobalStyle = newUseGlobalStyle;
    }

    /// <summary>
    /// Style-level step number. Visibility is stored here as well. A non-null stepData is switched
    /// to follow the global style.
    /// </summary>
    public void Ins_PageDesign_Style_StepNumber(Ins_StyleData styleData, Ins_StepItemData stepData, bool newVisible, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_StepNumberStyleAction action = new Change_Ins_PageDesign_StepNumberStyleAction(styleData, stepData, newVisible, newFontFamily, newFontStyle, newFontSize, newFontColor, newPadding, newPaddingUnit);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        styleData.IsModified = true;

        styleData.IsVisibleStepNumber = newVisible;
        styleData.StepNumberFontFamily = newFontFamily;
        styleData.StepNumberFontStyle = newFontStyle;
        styleData.StepNumberFontSize = newFontSize;
        styleData.StepNumberFontColor = newFontColor;
        styleData.StepNumberPaddingInMili = newPadding;
        styleData.PaddingUnit = newPaddingUnit;

        if(stepData!=null)
        {
            stepData.IsStepNumberUseGlobalStyle = true;
        }
    }

    /// <summary>
    /// Item-level parts list style. The use-global flag is assigned after every other field.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangePartsList(Ins_StepItemData stepData, bool newUseGlobalStyle, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, float newScale, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector2 newFontOffset, Vector4 newPadding, Vector2 newSpacing, Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_PartListAction action = new Change_Ins_PageDesign_StepItem_PartListAction(stepData, newUseGlobalStyle, newUseBGColor, newBGColor, newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, newScale, newFontFamily, newFontStyle, newFontSize, newFontColor, newFontOffset, newPadding, newSpacing, newPaddingUnit);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        stepData.IsPartsListUseBackground = newUseBGColor;
        stepData.PartsListBgColor = newBGColor;
        stepData.IsPartsListUseBorder = newUseBorder;
        stepData.PartsListBorderColor = newBordercolor;
        stepData.PartsListBorderThickness = newBorderThickness;
        stepData.PartsListBorderRadius = newBorderRadius;
        stepData.PartsListPartScale = newScale;
        stepData.PartsListFontFamily = newFontFamily;
        stepData.PartsListFontStyle = newFontStyle;
        stepData.PartsListFontSize = newFontSize;
        stepData.PartsListFontColor = newFontColor;
        stepData.PartsListFontOffsetInMili = newFontOffset;
        stepData.PartsListPaddingInMili = newPadding;
        stepData.PartsListSpacingInMili = newSpacing;
        stepData.PaddingUnit = newPaddingUnit;

        stepData.IsPartsListUseGlobalStyle = newUseGlobalStyle;
    }


    /// <summary>
    /// Style-level parts list. It marks the style modified, and switches a non-null stepData to
    /// follow the global style.
    /// </summary>
    public void Ins_PageDesign_Style_PartsList(Ins_StyleData styleData, Ins_StepItemData stepData, bool newVisible, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, float newScale, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector2 newFontOffset, Vector4 newPadding, Vector2 newSpacing, Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_PartsListStyleAction action = new Change_Ins_PageDesign_PartsListStyleAction(styleData, stepData, newVisible, newUseBGColor, newBGColor, newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, newScale, newFontFamily, newFontStyle, newFontSize, newFontColor, newFontOffset, newPadding, newSpacing, newPaddingUnit);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        styleData.IsModified = true;

        styleData.IsVisiblePartsList = newVisible;
        styleData.IsPartsListUseBgColor = newUseBGColor;
        styleData.PartsListBgColor = newBGColor;
        styleData.IsPartsListUseBorder = newUseBorder;
        styleData.PartsListBorderColor = newBordercolor;
        styleData.PartsListBorderThickness = newBorderThickness;
        styleData.PartsListBorderRadius = newBorderRadius;
        styleData.PartsListPartScale = newScale;
        styleData.PartsListFontFamily = newFontFamily;
        styleData.PartsListFontStyle = newFontStyle;
        styleData.PartsListFontSize = newFontSize;
        styleData.PartsListFontColor = newFontColor;
        styleData.PartsListFontOffsetInMili = newFontOffset;
        styleData.PartsListPaddingInMili = newPadding;
        styleData.PartsListSpacingInMili = newSpacing;
        styleData.PaddingUnit = newPaddingUnit;

        if(stepData!=null)
        {
            stepData.IsPartsListUseGlobalStyle = true;
        }
    }

    /// <summary>
    /// The highlight style takes no step or item argument, so only styleData changes.
    /// </summary>
    public void Ins_PageDesign_Style_HighLightNewParts(Ins_StyleData styleData, bool newVisible, int newThickness, Color newColor, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_NewPartsHighlightStyleAction action = new Change_Ins_PageDesign_NewPartsHighlightStyleAction(styleData, newVisible, newThickness, newColor);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        styleData.IsModified = true;

        styleData.IsHighlightNewPart = newVisible;
        styleData.HighlightNewPartThickness = newThickness;
        styleData.HighlightNewPartColor = newColor;
    }

    /// <summary>
    /// isRecord plays the role that useUndo plays elsewhere. The multiplier position exists at item
    /// level only; the style-level method below has no such argument.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeSubModelPreview(Ins_StepItemData stepItem, bool isUseGlobal, bool isUseBackground, Color bgColor, bool isUseBorder, Color borderColor, int borderThickness, int borderRadius, bool isShowMultiplier, Vector2 multiplierPos, string fontFamily, FontStyle fontStyle, int fontSize, Color fontColor, Vector4 paddingInMili, Ins_StyleHelper.LengthUnitT paddingUnit, bool isRecord = true)
    {
        if (isRecord)
        {
            Change_Ins_PageDesign_StepItem_SubModelPreviewAction action = new Change_Ins_PageDesign_StepItem_SubModelPreviewAction(stepItem, isUseGlobal, isUseBackground, bgColor, isUseBorder, borderColor, borderThickness, borderRadius, isShowMultiplier, multiplierPos, fontFamily, fontStyle, fontSize, fontColor, paddingInMili, paddingUnit); ;
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        stepItem.IsSubModelUseBackground = isUseBackground;
        stepItem.SubmodelPreviewBgColor = bgColor;
        stepItem.IsSubModelUseBorder = isUseBorder;
        stepItem.SubmodelPreviewBorderColor = borderColor;
        stepItem.SubmodelPreviewBorderThickness = borderThickness;
        stepItem.SubmodelPreviewBorderRadius = borderRadius;
        stepItem.IsShowSubmodelPreviewMultiplier = isShowMultiplier;
        stepItem.SubModelPreviewMultiplierPos = multiplierPos;
        stepItem.SubModelPreviewFontFamily = fontFamily;
        stepItem.SubModelPreviewFontStyle = fontStyle;
        stepItem.SubModelPreviewFontSize = fontSize;
        stepItem.SubModelPreviewFontColor = fontColor;
        stepItem.SubmodelPreviewPaddingInMili = paddingInMili;
        stepItem.PaddingUnit = paddingUnit;

        stepItem.IsSubModelPreviewUseGlobalStyle = isUseGlobal;
    }

    /// <summary>
    /// Style-level submodel preview. It marks the style modified, and switches a non-null stepItem
    /// to follow the global style.
    /// </summary>
    public void Ins_PageDesign_Style_SubModelPreview(Ins_StyleData data, Ins_StepItemData stepItem, bool isShowPreview, bool isUseBackground, Color bgColor, bool isUseBorder, Color borderColor, int borderThickness, int borderRadius, bool isShowMultiplier, string fontFamily, FontStyle fontStyle, int fontSize, Color fontColor, Vector4 paddingInMili, Ins_StyleHelper.LengthUnitT paddingUnit, bool isRecord = true)
    {
        if (isRecord)
        {
            Change_Ins_PageDesign_SubModelPreviewStyleAction action = new Change_Ins_PageDesign_SubModelPreviewStyleAction(data, stepItem, isShowPreview, isUseBackground, bgColor, isUseBorder, borderColor, borderThickness, borderRadius, isShowMultiplier, fontFamily, fontStyle, fontSize, fontColor, paddingInMili, paddingUnit);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        data.IsModified = true;

        data.IsVisibleSubmodelPreview = isShowPreview;
        data.IsSubmodelPreviewUseBgColor = isUseBackground;
        data.SubmodelPreviewBgColor = bgColor;
        data.IsSubmodelPreviewUseBorderColor = isUseBorder;
        data.SubmodelPreviewBorderColor = borderColor;
        data.SubmodelPreviewBorderThickness = borderThickness;
        data.SubmodelPreviewBorderRadius = borderRadius;
        data.IsVisibleSubmodelPreviewMultiplier = isShowMultiplier;
        data.SubModelPreviewFontFamily = fontFamily;
        data.SubModelPreviewFontStyle = fontStyle;
        data.SubModelPreviewFontSize = fontSize;
        data.SubModelPreviewFontColor = fontColor;
        data.SubmodelPreviewPaddingInMili = paddingInMili;
        data.PaddingUnit = paddingUnit;

        if (stepItem != null)
        {
            stepItem.IsSubModelPreviewUseGlobalStyle = true;
        }
    }

    /// <summary>
    /// Item-level callout style. The step number font arguments are stored in the CallOut font
    /// fields, and IsUseGlobalStyle is set last.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeCallOutItem(Ins_CallOutItemData callOutItemData, bool newUseGlobalStyle, bool newShowAsRow, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBorderColor, int newBorderThickness, int newBorderRadius, bool newShowDivider, Color newDividerColor, int newDividerThickness, string newStepNumberFontFamily, FontStyle newStepNumberFontStyle, int newStepNumberFontSize, Color newStepNumberFontColor, bool newIsShowMultiplier, Vector2 newMultiplierPos, string newMultiplierFontFamily, FontStyle newMultiplierFontStyle, int newMultiplierFontSize, Color newMultiplierFontColor, Ins_StyleHelper.ArrowStyleT newArrowStyle, int newArrowThickness, Color newArrowColor, Vector4 newPadding, Vector4 newMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_CallOutPropertiesAction action = new Change_Ins_PageDesign_StepItem_CallOutPropertiesAction(callOutItemData, newUseGlobalStyle, newShowAsRow, newUseBGColor, newBGColor, newUseBorder, newBorderColor, newBorderThickness, newBorderRadius, newShowDivider, newDividerColor, newDividerThickness, newStepNumberFontFamily, newStepNumberFontStyle, newStepNumberFontSize, newStepNumberFontColor, newIsShowMultiplier, newMultiplierPos, newMultiplierFontFamily, newMultiplierFontStyle, newMultiplierFontSize, newMultiplierFontColor, newArrowStyle, newArrowThickness, newArrowColor, newPadding, newMargin, newPaddingUnit);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        callOutItemData.IsCalloutAsRows = newShowAsRow;
        callOutItemData.IsUseBackground = newUseBGColor;
        callOutItemData.BgColor = newBGColor;
        callOutItemData.IsUseBorder = newUseBorder;
        callOutItemData.BorderColor = newBorderColor;
        callOutItemData.BorderThickness = newBorderThickness;
        callOutItemData.BorderRadius = newBorderRadius;
        callOutItemData.IsShowDivider = newShowDivider;
        callOutItemData.DividerColor = newDividerColor;
        callOutItemData.DividerThickness = newDividerThickness;
        callOutItemData.CallOutFontFamily = newStepNumberFontFamily;
        callOutItemData.CallOutFontStyle = newStepNumberFontStyle;
        callOutItemData.CallOutFontSize = newStepNumberFontSize;
        callOutItemData.CallOutFontColor = newStepNumberFontColor;
        callOutItemData.IsShowMultiplier = newIsShowMultiplier;
        callOutItemData.MultiplierPos = newMultiplierPos;
        callOutItemData.MultiplierFontFamily = newMultiplierFontFamily;
        callOutItemData.MultiplierFontStyle = newMultiplierFontStyle;
        callOutItemData.MultiplierFontSize = newMultiplierFontSize;
        callOutItemData.MultiplierFontColor = newMultiplierFontColor;
        callOutItemData.ArrowStyle = newArrowStyle;
        callOutItemData.ArrowThickness = newArrowThickness;
        callOutItemData.ArrowColor = newArrowColor;
        callOutItemData.PaddingInMili = newPadding;
        callOutItemData.MarginInMili = newMargin;
        callOutItemData.PaddingUnit = newPaddingUnit;

        callOutItemData.IsUseGlobalStyle = newUseGlobalStyle;
    }

    /// <summary>
    /// Style-level callout. newMargin is a Vector2 here, while the item-level method takes a
    /// Vector4. A non-null callout is switched to follow the global style.
    /// </summary>
    public void Ins_PageDesign_Style_CallOutItem(Ins_StyleData styleData, Ins_CallOutItemData callOutItemData, bool newShowAsRow, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, bool newShowDivider, Color newDividerColor, int newDividerThickness, string newStepNumberFontFamily, FontStyle newStepNumberFontStyle, int newStepNumberFontSize, Color newStepNumberFontColor, bool newIsShowMultiplier, string newMultiplierFontFamily, FontStyle newMultiplierFontStyle, int newMultiplierFontSize, Color newMultiplierFontColor, Ins_StyleHelper.ArrowStyleT newArrowStyle, int newArrowThickness, Color newArrowColor, Vector4 newPadding, Vector2 newMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true) 
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_CallOutStyleAction action = new Change_Ins_PageDesign_CallOutStyleAction(styleData, callOutItemData, newShowAsRow, newUseBGColor, newBGColor, newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, newShowDivider, newDividerColor, newDividerThickness, newStepNumberFontFamily, newStepNumberFontStyle, newStepNumberFontSize, newStepNumberFontColor, newIsShowMultiplier, newMultiplierFontFamily, newMultiplierFontStyle, newMultiplierFontSize, newMultiplierFontColor, newArrowStyle, newArrowThickness, newArrowColor, newPadding, newMargin, newPaddingUnit);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        styleData.IsModified = true;

        styleData.IsSubmodelCalloutAsRows = newShowAsRow;
        styleData.IsCallOutUseBgColor = newUseBGColor;
        styleData.CalloutBgColor = newBGColor;
        styleData.IsCallOutUseBorder = newUseBorder;
        styleData.CalloutBorderColor = newBordercolor;
        styleData.CalloutBorderThickness = newBorderThickness;
        styleData.CalloutBorderRadius = newBorderRadius;
        styleData.IsCallOutShowDivider = newShowDivider;
        styleData.CalloutDividerColor = newDividerColor;
        styleData.CalloutDividerThickness = newDividerThickness;
        styleData.CallOutFontFamily = newStepNumberFontFamily;
        styleData.CallOutFontStyle = newStepNumberFontStyle;
        styleData.CallOutFontSize = newStepNumberFontSize;
        styleData.CallOutFontColor = newStepNumberFontColor;
        styleData.IsVisibleCallOutMultiplier = newIsShowMultiplier;
        styleData.CallOutMultiplierFontFamily = newMultiplierFontFamily;
        styleData.CallOutMultiplierFontStyle = newMultiplierFontStyle;
        styleData.CallOutMultiplierFontSize = newMultiplierFontSize;
        styleData.CallOutMultiplierFontColor = newMultiplierFontColor;
        styleData.CalloutArrowStyle = newArrowStyle;
        styleData.CalloutArrowThickness = newArrowThickness;
        styleData.CalloutArrowColor = newArrowColor;
        styleData.CalloutPaddingInMili = newPadding;
        styleData.CalloutMarginInMili = newMargin;
        styleData.PaddingUnit = newPaddingUnit;

        if (callOutItemData != null)
        {
            callOutItemData.IsUseGlobalStyle = true;
        }
    }

    /// <summary>
    /// The byte arrays are compared with !=, which compares references. Passing a different array
    /// object, even with the same bytes, therefore sets IsNeedBuildUpImageResourceDic, while
    /// passing the same array does not.
    /// </summary>
    public void Ins_PageDesign_ChangeImageItem(Ins_ImageItemData itemData, Rect newRect, float newRotation, bool newIsFliped_H, bool newIsFliped_V, float newOpacity, byte[] newImageData, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ImageItemAction action = new Change_Ins_PageDesign_ImageItemAction(itemData, newRect, newRotation, newIsFliped_H, newIsFliped_V, newOpacity, newImageData);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        itemData.ContentRect = newRect;
        itemData.Rotation = newRotation;
        itemData.IsFliped_H = newIsFliped_H;
        itemData.IsFliped_V = newIsFliped_V;
        itemData.Opacity = newOpacity;
        if (itemData.CachedImageData != newImageData)
        {
            BelleMex.Instance.LoadedFile.InsData.IsNeedBuildUpImageResourceDic = true;
        }
        itemData.CachedImageData = newImageData;
    }

    /// <summary>
    /// oldDepth only feeds the action; the item's current Depth is not read. The same holds for the
    /// other ChangeDepth methods below.
    /// </summary>
    public void Ins_PageDesign_ImageItem_ChangeDepth(Ins_ImageItemData imageData, int oldDepth, int newDepth, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_ImageItem_DepthAction action = new Change_Ins_PageDesign_ImageItem_DepthAction(imageData, oldDepth, newDepth);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        imageData.Depth = newDepth;
    }

    /// <summary>
    /// Every text property is replaced from the arguments, and the whole change is recorded as one
    /// undo step.
    /// </summary>
    public void Ins_PageDesign_ChangeTextItem(Ins_TextItemData textData, string newText, Rect newRect, float newRotation, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, int newLetterSpacing, int newLineHeight, Ins_TextItemData.HorizontalAlignmentT newHorizontalAlignment, Ins_TextItemData.VerticalAlignmentT newVerticalAlignment, bool showBorder, int borderThickness, int borderRadius, Color borderColor, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_TextItemAction action = new Change_Ins_PageDesign_TextItemAction(textData, newText, newRect, newRotation, newFontFamily, newFontStyle, newFontSize, newFontColor, newLetterSpacing, newLineHeight, newHorizontalAlignment, newVerticalAlignment, showBorder, borderThickness, borderRadius, borderColor);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        textData.TextValue = newText;
        textData.ContentRect = newRect;
        textData.Rotation = newRotation;
        textData.FontFamily = newFontFamily;
        textData.FontStyle = newFontStyle;
        textData.FontSize = newFontSize;
        textData.FontColor = newFontColor;
        textData.LetterSpacing = newLetterSpacing;
        textData.LineHeight = newLineHeight;
        textData.HorizontalAlignment = newHorizontalAlignment;
        textData.VerticalAlignment = newVerticalAlignment;
        textData.ShowBorder = showBorder;
        textData.BorderColor = borderColor;
        textData.BorderThickness = borderThickness;
        textData.BorderRadius = borderRadius;
    }

    public void Ins_PageDesign_TextItem_ChangeDepth(Ins_TextItemData itemData, int oldDepth, int newDepth, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_TextItem_DepthAction action = new Change_Ins_PageDesign_TextItem_DepthAction(itemData, oldDepth, newDepth);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        itemData.Depth = newDepth;
    }

    /// <summary>
    /// Applies each key and value by reflection to every item, under the same naming rule as the
    /// page style methods. notifyDataChanged defaults to false.
    /// </summary>
    public void Ins_PageDesign_ChangeBufferExchanges(List<Ins_BufferExchangeItemData> bufferExchangeDataList,Dictionary<string,object> paramsDic, bool notifyDataChanged = false, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_BufferExchange_Action action = new Change_Ins_PageDesign_BufferExchange_Action(bufferExchangeDataList, paramsDic);
            UndoRedoManager.Instance.addAction(action);
        }

        foreach(KeyValuePair<string,object> kvp in paramsDic)
        {
            foreach(Ins_BufferExchangeItemData data in bufferExchangeDataList)
            {
                data.GetType().GetProperty(kvp.Key).SetValue(data, kvp.Value, null);
            }
        }

        // Only the first item is notified, once per call, and only when an IsShowArrow key was
        // applied. An empty list skips both notifications.
        if(bufferExchangeDataList.Count>0 && paramsDic.ContainsKey("IsShowArrow"))
        {
            bufferExchangeDataList[0].NotifyActiveStateChanged();
        }

        if(bufferExchangeDataList.Count>0 && notifyDataChanged)
        {
            bufferExchangeDataList[0].NotifyDataChanged();
        }
    }

    /// <summary>
    /// The reflection targets each item's ArrowItemData rather than the item itself, so the keys
    /// must name properties of that arrow data.
    /// </summary>
    public void Ins_PageDesign_ChangeBufferExchangeArrows(List<Ins_BufferExchangeItemData> bufferExchangeDataList, Dictionary<string, object> paramsDic, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_Arrow_Action action = new Change_Ins_PageDesign_Arrow_Action(bufferExchangeDataList, paramsDic);
            UndoRedoManager.Instance.addAction(action);
        }

        foreach (Ins_BufferExchangeItemData data in bufferExchangeDataList)
        {
            foreach (KeyValuePair<string, object> kvp in paramsDic)
            {
                data.ArrowItemData.GetType().GetProperty(kvp.Key).SetValue(data.ArrowItemData, kvp.Value, null);
            }
        }
    }

    /// <summary>
    /// All values are passed to the action before the assignments run, so the action's constructor
    /// still sees the arrow's previous state.
    /// </summary>
    public void Ins_PageDesign_ChangeArrowItem(Ins_ArrowItemData arrowData, Rect newRect, float newRotation, Ins_StyleHelper.ArrowStyleT newStartStyle,Ins_StyleHelper.ArrowStyleT newEndStyle, int newThickness, Color newColor, List<Vector2> newPointList, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_ArrowItemAction action = new Change_Ins_PageDesign_ArrowItemAction(arrowData, newRect, newRotation, newStartStyle, newEndStyle, newThickness, newColor, newPointList);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        arrowData.Rotation = newRotation;
        arrowData.StartStyle = newStartStyle;
        arrowData.EndStyle = newEndStyle;
        arrowData.Thickness = newThickness;
        arrowData.Color = newColor;
        arrowData.PointList = newPointList;
    }

    /// <summary>
    /// Changes only the points. Every other argument is read from the arrow's current values, and
    /// the call goes through the full overload.
    /// </summary>
    public void Ins_PageDesign_ChangeArrowItem(Ins_ArrowItemData arrowData, List<Vector2> newPointList, bool useUndo = true)
    {
        Ins_PageDesign_ChangeArrowItem(arrowData, arrowData.ContentRect, arrowData.Rotation, arrowData.StartStyle, arrowData.EndStyle, arrowData.Thickness, arrowData.Color, newPointList, useUndo);
    }

    public void Ins_PageDesign_ArrowItem_ChangeDepth(Ins_ArrowItemData itemData, int oldDepth, int newDepth, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ArrowItem_DepthAction action = new Change_Ins_PageDesign_ArrowItem_DepthAction(itemData, oldDepth, newDepth);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        itemData.Depth = newDepth;
    }

    /// <summary>
    /// The action is built before removal, then the slot is told that its data changed.
    /// </summary>
    public void Ins_PageDesign_DeleteContentItem(Ins_SlotItemData parentSlot, Ins_IContentItemData contentItemData, bool notifyChanges = true, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_ContentItem_AddDeleteAction action = new Change_Ins_PageDesign_ContentItem_AddDeleteAction(parentSlot, contentItemData, false);
            UndoRedoManager.Instance.addAction(action);
        }
        parentSlot.RemoveContentData(contentItemData);
        parentSlot.NotifySlotDataChanged();
    }

    /// <summary>
    /// The action is built before the content is added, then the slot is notified.
    /// </summary>
    public void Ins_PageDesign_AddContentItem(Ins_SlotItemData parentSlot, Ins_IContentItemData contentItemData, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ContentItem_AddDeleteAction action = new Change_Ins_PageDesign_ContentItem_AddDeleteAction(parentSlot, contentItemData, true);
            UndoRedoManager.Instance.addAction(action);
        }
        parentSlot.AddContentData(contentItemData);
        parentSlot.NotifySlotDataChanged();
    }

    /// <summary>
    /// The arrow's index is read before removal, so the action knows where the arrow stood.
    /// </summary>
    public void Ins_PageDesign_DeleteCalloutArrow(Ins_CallOutItemData parentCallout, Ins_CalloutArrowItemData arrowData, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_StepItem_CalloutArrowItem_AddDeleteAction action = new Change_Ins_PageDesign_StepItem_CalloutArrowItem_AddDeleteAction(parentCallout, arrowData, parentCallout.GetCalloutArrowDataList().IndexOf(arrowData), false);
            UndoRedoManager.Instance.addAction(action);
        }
        parentCallout.RemoveArrowData(arrowData);
    }

    /// <summary>
    /// Adjusts the callout's arrow count to number. An equal count returns at once with no action.
    /// A higher count creates fresh arrows, and a lower count collects the arrows to drop; the same
    /// list holds either, and the final action flag tells which.
    /// </summary>
    public void Ins_PageDesign_ChangeNumOfCalloutArrow(Ins_CallOutItemData parentCallout, int number, bool useUndo = true)
    {
        int numArrows = parentCallout.GetCalloutNumArrows();
        if (number == numArrows)
        {
            return;
        }

        List<Ins_CalloutArrowItemData> removedData = new List<Ins_CalloutArrowItemData>();
        if (numArrows < number)
        {
            //add
            for(int i=numArrows;i<number;i++)
            {
                // Example: going from 2 to 5 arrows creates 3 new arrow data objects.
                removedData.Add(new Ins_CalloutArrowItemData());
            }

            if(useUndo)
            {
                Change_Ins_PageDesign_StepItem_CallOutProperties_ChangeNumArrowsAction action = new Change_Ins_PageDesign_StepItem_CallOutProperties_ChangeNumArrowsAction(parentCallout, removedData, true);
                UndoRedoManager.Instance.addAction(action); // add a new action
            }

            parentCallout.AddArrowData(removedData);

        } else
        {
            //remove
            List<Ins_CalloutArrowItemData> arrowDataList = parentCallout.GetCalloutArrowDataList();
            // Collects arrows from the end backwards. Example: going from 5 to 2 collects indices
            // 4, 3 and 2, in that order.
            for (int i = numArrows-1; i >= number; i--)
            {
                removedData.Add(arrowDataList[i]);
            }

            if(useUndo)
            {
                Change_Ins_PageDesign_StepItem_CallOutProperties_ChangeNumArrowsAction action = new Change_Ins_PageDesign_StepItem_CallOutProperties_ChangeNumArrowsAction(parentCallout, removedData, false);
                UndoRedoManager.Instance.addAction(action); // add a new action
            }

            parentCallout.RemoveArrowData(removedData);

        }

    
    }

    /// <summary>
    /// Item-level size guide. It also moves the guide's ContentRect, and sets
    /// IsPartSizeGuideUseGlobalStyle last.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangePartSizeGuide(Ins_SizeGuideItemData sizeGuideItemData, bool newUseGlobalStyle, Rect newRect, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit, bool newUseLengthIndicator, bool newUseLengthBGColor, Color newLengthBGColor, bool newUseLengthBorder, Color newLengthBordercolor, int newLengthBorderThickness, string newLengthFontFamily, FontStyle newLengthFontStyle, int newLengthFontSize, Color newLengthFontColor, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_SizeGuideAction action = new Change_Ins_PageDesign_SizeGuideAction(sizeGuideItemData, newUseGlobalStyle, newRect, newUseBGColor, newBGColor, newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, newFontFamily, newFontStyle, newFontSize, newFontColor, newPadding, newAssemblyMargin, newPaddingUnit, newUseLengthIndicator, newUseLengthBGColor, newLengthBGColor, newUseLengthBorder, newLengthBordercolor, newLengthBorderThickness, newLengthFontFamily, newLengthFontStyle, newLengthFontSize, newLengthFontColor);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        sizeGuideItemData.IsPartSizeGuideUseBackground = newUseBGColor;
        sizeGuideItemData.ContentRect = newRect;
        sizeGuideItemData.PartSizeGuideBgColor = newBGColor;
        sizeGuideItemData.IsPartSizeGuideUseBorder = newUseBorder;
        sizeGuideItemData.PartSizeGuideBorderColor = newBordercolor;
        sizeGuideItemData.PartSizeGuideBorderThickness = newBorderThickness;
        sizeGuideItemData.PartSizeGuideBorderRadius = newBorderRadius;
        sizeGuideItemData.PartSizeGuideFontFamily = newFontFamily;
        sizeGuideItemData.PartSizeGuideFontStyle = newFontStyle;
        sizeGuideItemData.PartSizeGuideFontSize = newFontSize;
        sizeGuideItemData.PartSizeGuideFontColor = newFontColor;
        sizeGuideItemData.PartSizeGuidePaddingInMili = newPadding;
        sizeGuideItemData.PartSizeGuideAssemblyMarginInMili = newAssemblyMargin;
        sizeGuideItemData.PaddingUnit = newPaddingUnit;
        sizeGuideItemData.IsPartSizeGuideUseLengthIndicator = newUseLengthIndicator;
        sizeGuideItemData.IsPartSizeGuideUseLengthBackground = newUseLengthBGColor;
        sizeGuideItemData.PartSizeGuideLengthBgColor = newLengthBGColor;
        sizeGuideItemData.IsPartSizeGuideUseLengthBorder = newUseLengthBorder;
        sizeGuideItemData.PartSizeGuideLengthBorderColor = newLengthBordercolor;
        sizeGuideItemData.PartSizeGuideLengthBorderThickness = newLengthBorderThickness;
        sizeGuideItemData.PartSizeGuideLengthFontFamily = newLengthFontFamily;
        sizeGuideItemData.PartSizeGuideLengthFontStyle = newLengthFontStyle;
        sizeGuideItemData.PartSizeGuideLengthFontSize = newLengthFontSize;
        sizeGuideItemData.PartSizeGuideLengthFontColor = newLengthFontColor;
        sizeGuideItemData.IsPartSizeGuideUseGlobalStyle = newUseGlobalStyle;
    }

    public void Ins_PageDesign_SizeGuide_ChangeDepth(Ins_SizeGuideItemData itemData, int oldDepth, int newDepth, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_SizeGuideItem_DepthAction action = new Change_Ins_PageDesign_SizeGuideItem_DepthAction(itemData, oldDepth, newDepth);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        itemData.Depth = newDepth;
    }

    /// <summary>
    /// Style-level size guide. It marks the style modified, and switches a non-null guide to follow
    /// the global style.
    /// </summary>
    public void Ins_PageDesign_Style_PartSizeGuide(Ins_StyleData styleData, Ins_SizeGuideItemData sizeGuideData, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit, bool newUseLengthIndicator, bool newUseLengthBGColor, Color newLengthBGColor, bool newUseLengthBorder, Color newLengthBordercolor, int newLengthBorderThickness, string newLengthFontFamily, FontStyle newLengthFontStyle, int newLengthFontSize, Color newLengthFontColor, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_SizeGuideStyleAction action = new Change_Ins_PageDesign_SizeGuideStyleAction(styleData, sizeGuideData, newUseBGColor, newBGColor, newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, newFontFamily, newFontStyle, newFontSize, newFontColor, newPadding, newAssemblyMargin, newPaddingUnit, newUseLengthIndicator, newUseLengthBGColor, newLengthBGColor, newUseLengthBorder, newLengthBordercolor, newLengthBorderThickness, newLengthFontFamily, newLengthFontStyle, newLengthFontSize, newLengthFontColor);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        styleData.IsModified = true;
        styleData.IsPartSizeGuideUseBgColor = newUseBGColor;
        styleData.PartSizeGuideBgColor = newBGColor;
        styleData.IsPartSizeGuideUseBorder = newUseBorder;
        styleData.PartSizeGuideBorderColor = newBordercolor;
        styleData.PartSizeGuideBorderThickness = newBorderThickness;
        styleData.PartSizeGuideBorderRadius = newBorderRadius;
        styleData.PartSizeGuideFontFamily = newFontFamily;
        styleData.PartSizeGuideFontStyle = newFontStyle;
        styleData.PartSizeGuideFontSize = newFontSize;
        styleData.PartSizeGuideFontColor = newFontColor;
        styleData.PartSizeGuidePaddingInMili = newPadding;
        styleData.PartSizeGuideAssemblyMarginInMili = newAssemblyMargin;
        styleData.PaddingUnit = newPaddingUnit;

        styleData.IsPartSizeGuideUseLengthIndicator = newUseLengthIndicator;
        styleData.IsPartSizeGuideUseLengthBgColor = newUseLengthBGColor;
        styleData.PartSizeGuideLengthBgColor = newLengthBGColor;
        styleData.IsPartSizeGuideUseLengthBorder = newUseLengthBorder;
        styleData.PartSizeGuideLengthBorderColor = newLengthBordercolor;
        styleData.PartSizeGuideLengthBorderThickness = newLengthBorderThickness;
        styleData.PartSizeGuideLengthFontFamily = newLengthFontFamily;
        styleData.PartSizeGuideLengthFontStyle = newLengthFontStyle;
        styleData.PartSizeGuideLengthFontSize = newLengthFontSize;
        styleData.PartSizeGuideLengthFontColor = newLengthFontColor;

        if (sizeGuideData != null)
        {
            sizeGuideData.IsPartSizeGuideUseGlobalStyle = true;
        }
    }


    /// <summary>
    /// Item-level color guide. It moves the ContentRect and sets the use-global flag last.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangePartColorGuide(Ins_ColorGuideItemData colorGuideItemData, bool newUseGlobalStyle, Rect newRect, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, bool newIsShowColorName, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ColorGuideAction action = new Change_Ins_PageDesign_ColorGuideAction(colorGuideItemData, newUseGlobalStyle, newRect, newUseBGColor, newBGColor, newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, newIsShowColorName, newFontFamily, newFontStyle, newFontSize, newFontColor, newPadding, newAssemblyMargin, newPaddingUnit);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        colorGuideItemData.IsPartColorGuideUseBackground = newUseBGColor;
        colorGuideItemData.ContentRect = newRect;
        colorGuideItemData.PartColorGuideBgColor = newBGColor;
        colorGuideItemData.IsPartColorGuideUseBorder = newUseBorder;
        colorGuideItemData.PartColorGuideBorderColor = newBordercolor;
        colorGuideItemData.PartColorGuideBorderThickness = newBorderThickness;
        colorGuideItemData.PartColorGuideBorderRadius = newBorderRadius;
        colorGuideItemData.IsShowColorName = newIsShowColorName;
        colorGuideItemData.PartColorGuideFontFamily = newFontFamily;
        colorGuideItemData.PartColorGuideFontStyle = newFontStyle;
        colorGuideItemData.PartColorGuideFontSize = newFontSize;
        colorGuideItemData.PartColorGuideFontColor = newFontColor;
        colorGuideItemData.PartColorGuidePaddingInMili = newPadding;
        colorGuideItemData.PartColorGuideAssemblyMarginInMili = newAssemblyMargin;
        colorGuideItemData.PaddingUnit = newPaddingUnit;
        colorGuideItemData.IsPartColorGuideUseGlobalStyle = newUseGlobalStyle;
    }

    public void Ins_PageDesign_ColorGuide_ChangeDepth(Ins_ColorGuideItemData itemData, int oldDepth, int newDepth, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_ColorGuideItem_DepthAction action = new Change_Ins_PageDesign_ColorGuideItem_DepthAction(itemData, oldDepth, newDepth);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        itemData.Depth = newDepth;
    }

    /// <summary>
    /// Style-level color guide. It marks the style modified, and switches a non-null guide to
    /// follow the global style.
    /// </summary>
    public void Ins_PageDesign_Style_PartColorGuide(Ins_StyleData styleData, Ins_ColorGuideItemData colorGuideData, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ColorGuideStyleAction action = new Change_Ins_PageDesign_ColorGuideStyleAction(styleData, colorGuideData, newUseBGColor, newBGColor, newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, newFontFamily, newFontStyle, newFontSize, newFontColor, newPadding, newAssemblyMargin, newPaddingUnit);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        styleData.IsModified = true;

        styleData.IsPartColorGuideUseBgColor = newUseBGColor;
        styleData.PartColorGuideBgColor = newBGColor;
        styleData.IsPartColorGuideUseBorder = newUseBorder;
        styleData.PartColorGuideBorderColor = newBordercolor;
        styleData.PartColorGuideBorderThickness = newBorderThickness;
        styleData.PartColorGuideBorderRadius = newBorderRadius;
        styleData.PartColorGuideFontFamily = newFontFamily;
        styleData.PartColorGuideFontStyle = newFontStyle;
        styleData.PartColorGuideFontSize = newFontSize;
        styleData.PartColorGuideFontColor = newFontColor;
        styleData.PartColorGuidePaddingInMili = newPadding;
        styleData.PartColorGuideAssemblyMarginInMili = newAssemblyMargin;
        styleData.PaddingUnit = newPaddingUnit;

        if (colorGuideData != null)
        {
            colorGuideData.IsPartColorGuideUseGlobalStyle = true;
        }
    }


    /// <summary>
    /// Applies to every BOM item data that BOMManager returns for bomData's ID, so editing one
    /// entry changes all entries sharing that ID. The action is built from bomData alone.
    /// </summary>
    public void Ins_PageDesign_ChangeBOMItem(Ins_BOMItemData bomData, bool newIsShowAsRows, Ins_BOMItemData.OrderT newOrder, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, float newScale, Ins_BOMItemData.IdStyleT newIdStyle, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, Ins_StyleHelper.LengthUnitT newPaddingUnit, Vector4 newMargin, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_BOMItemAction action = new Change_Ins_PageDesign_BOMItemAction(bomData, newIsShowAsRows, newOrder, newUseBGColor, newBGColor, newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, newScale, newIdStyle, newFontFamily, newFontStyle, newFontSize, newFontColor, newPadding, newPaddingUnit, newMargin);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        foreach(Ins_BOMItemData itemData in BOMManager.Instacne.GetBomDataList(bomData.ID))
        {
            itemData.IsShownAsRow = newIsShowAsRows;
            itemData.OrderType = newOrder;
            itemData.IsUseBackground = newUseBGColor;
            itemData.BackgroundColor = newBGColor;
            itemData.IsUseBorder = newUseBorder;
            itemData.BorderColor = newBordercolor;
            itemData.BorderThickness = newBorderThickness;
            itemData.BorderRadius = newBorderRadius;
            itemData.ItemScale = newScale;
            itemData.IdStyle = newIdStyle;
            itemData.FontFamilty = newFontFamily;
            itemData.FontStyle = newFontStyle;
            itemData.FontSize = newFontSize;
            itemData.FontColor = newFontColor;
            itemData.PaddingInMili = newPadding;
            itemData.PaddingUnit = newPaddingUnit;
            itemData.MarginInMili = newMargin;
        }
    }

    public void Ins_PageDesign_BOMItem_ChangeDepth(Ins_BOMItemData itemData, int oldDepth, int newDepth, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_BOMItem_DepthAction action = new Change_Ins_PageDesign_BOMItem_DepthAction(itemData, oldDepth, newDepth);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        itemData.Depth = newDepth;
    }

    /// <summary>
    /// Moves the BOM item by replacing its ContentRect as a whole.
    /// </summary>
    public void Ins_PageDesign_BOMItem_Translate(Ins_BOMItemData itemData, Rect newRect, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_BOMItem_TranslationAction action = new Change_Ins_PageDesign_BOMItem_TranslationAction(itemData, newRect);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }
        itemData.ContentRect = newRect;
    }

    /// <summary>
    /// Replaces the step's ContentRectOffset as a whole.
    /// </summary>
    public void Ins_PageDesign_StepItem_Resize(Ins_StepItemData itemData, Rect newRectOffset, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_StepItem_ResizeAction action = new Change_Ins_PageDesign_StepItem_ResizeAction(itemData, newRectOffset);
            UndoRedoManager.Instance.addAction(action);
        }

        itemData.ContentRectOffset = newRectOffset;
    }

    /// <summary>
    /// Builds a new layout by appending each corner's elements to that corner's list. Later changes
    /// to the dictionary's own lists therefore do not change which elements the stored layout
    /// holds.
    /// </summary>
    public void Ins_PageDesign_SlotItem_UpdateStepCompLayout(Ins_SlotItemData slotData, Dictionary<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>> dict, bool useUndo = true)
    {
        Ins_StepItem_LayoutData newData = new Ins_StepItem_LayoutData();
        foreach(KeyValuePair<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>> kvp in dict)
        {
            Ins_StepItem_CornerT cornerType = kvp.Key;
            List<Ins_StepItem_LayoutElemData> elemList = kvp.Value;
            newData.GetElemList(cornerType).AddRange(elemList);
        }

        if(useUndo)
        {
            Change_Ins_PageDesign_SlotItem_StepLayoutAction action = new Change_Ins_PageDesign_SlotItem_StepLayoutAction(slotData, newData);
            UndoRedoManager.Instance.addAction(action);
        }

        slotData.StepItem_LayoutData = newData;
    }

    /// <summary>
    /// index must be a valid position in ResizebarList. After the offset changes, the page is
    /// notified that its slot sizes changed.
    /// </summary>
    public void Ins_PageDesign_PageItem_ResizeSlots(Ins_PageItemData itemData, int index , float newValue, bool useUndo = true)
    {
        if(useUndo)
        {
            Change_Ins_PageDesign_PageItem_ResizeSlotAction action = new Change_Ins_PageDesign_PageItem_ResizeSlotAction(itemData, index, newValue);
            UndoRedoManager.Instance.addAction(action);
        }
        itemData.ResizebarList[index].offset = newValue;
        itemData.NotifySlotSizeChanged();
    }

    /// <summary>
    /// With undo, the simulation gives the first affected page and the old pages, a clone of them
    /// is handed to ChangePageDataList, and the conversion then runs from that index over the rest
    /// of the list with autoPull false. The first convertCount pages after that index become the
    /// action's new list.
    /// </summary>
    public void Ins_PageDesign_PageItem_ApplyTemplateToFollowing(Ins_PageItemData pageData, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, bool useUndo = true)
    {
        if(useUndo)
        {
            int globalPageIndex;
            List<Ins_PageItemData> oldPageList;
            Ins_InsData.Current.SimulateConvertTemplateToFollowing(pageData, template, customLayoutId, color, out globalPageIndex, out oldPageList);

            List<Ins_PageItemData> clonedList = Ins_InsData.Current.ClonePageItemDataList(oldPageList);
            BelleMex.Instance.LoadedFile.InsData.ChangePageDataList(globalPageIndex, oldPageList, clonedList, false);

            int convertCount = 0;
            Ins_InsData.Current.ConvertTemplate(globalPageIndex, Ins_InsData.Current.PageDataList.Count - globalPageIndex, template, customLayoutId, color, false, out convertCount);
            List<Ins_PageItemData> newPageList = Ins_InsData.Current.PageDataList.GetRange(globalPageIndex, convertCount);
            if(newPageList != null && oldPageList != null)
            {
                Change_Ins_PageDesign_ChangePageDataListAction action = new Change_Ins_PageDesign_ChangePageDataListAction(globalPageIndex, oldPageList, newPageList);
                UndoRedoManager.Instance.addAction(action);
            }
            
        } else
        {
            int convertCount = 0;
            Ins_InsData.Current.ConvertTemplateToFollowing(pageData, template, customLayoutId, color, out convertCount);
        }
    }

    /// <summary>
    /// The undo path mirrors the following-pages version, but converts pageDataList.Count pages
    /// starting at the simulated index and passes autoPull through.
    /// </summary>
    public void Ins_PageDesign_PageItem_ApplyTemplate(List<Ins_PageItemData> pageDataList, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, bool autoPull, bool useUndo = true)
    {
        if (useUndo)
        {
            int globalPageIndex;
            int convertCount;
            List<Ins_PageItemData> oldPageList;
            Ins_InsData.Current.SimulateConvertTemplate(pageDataList, template, customLayoutId, color, autoPull, out globalPageIndex, out oldPageList);

            List<Ins_PageItemData> clonedList = Ins_InsData.Current.ClonePageItemDataList(oldPageList);
            BelleMex.Instance.LoadedFile.InsData.ChangePageDataList(globalPageIndex, oldPageList, clonedList, false);

            Ins_InsData.Current.ConvertTemplate(globalPageIndex, pageDataList.Count, template, customLayoutId, color, autoPull, out convertCount);
            List<Ins_PageItemData> newPageList = Ins_InsData.Current.PageDataList.GetRange(globalPageIndex, convertCount);
            if (newPageList != null && oldPageList != null)
            {
                Change_Ins_PageDesign_ChangePageDataListAction action = new Change_Ins_PageDesign_ChangePageDataListAction(globalPageIndex, oldPageList, newPageList);
                UndoRedoManager.Instance.addAction(action);
            }
        }
        else
        {
            int convertCount;
            Ins_InsData.Current.ConvertTemplate(pageDataList,template, customLayoutId, color, autoPull, out convertCount);
        }
    }

    /// <summary>
    /// Only acts on flexible parts. If no flexible brick is active, it activates this one and
    /// records the model swap, reading part.Model before and after activation. If a flexible brick
    /// is already active, it deactivates that brick instead. Collaboration is told only on
    /// activation.
    /// </summary>
    public void ActivateFlexibleBrick(LDrawPart part, bool useUndo = true)
    {
        if (part.Model.PartInfo != null && part.Model.PartInfo.isFlexible)
        {
            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
            {
                FlexModelAction action = new FlexModelAction();
                action.TagetPart = part;
                action.OldModel = part.Model;

                FlexibleBrickManager.Instance.ActivateFlexibleBrick(part);

                action.NewModel = part.Model;

                UndoRedoManager.Instance.addAction(action); // add a new action

                if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
                {
                    CollaborationManager.current.EditFlexibleElement(part);
                }
            } else
            {
                FlexibleBrickManager.Instance.DeactiveFlexibleBrick();
            }
        }
    }

    /// <summary>
    /// Only acts on assembly parts. isOneAssignedPart is true when the assembly is unmodified, or
    /// when more than one assigned part exists in the world. Example: a modified assembly with a
    /// single assigned part gives false.
    /// </summary>
    public void EditAssemblyBrick(LDrawPart part, bool useUndo = true)
    {
        if (part.Model.PartInfo != null && part.Model.PartInfo.isAssembly)
        {
            bool isOneAssignedPart = !part.Model.IsModifiedAssemblyBrick || part.Model.IsHaveMoreThanOneAssignedPartInWorld;
            AssemblyManager.Instance.EditingPart = part;

            if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
            {
                CollaborationManager.current.editAssembly(part, isOneAssignedPart);
            }
        }

    }

    /// <summary>
    /// Only notifies collaboration that assembly editing has ended.
    /// </summary>
    public void EndEditAssemblyBrick(bool useUndo = true)
    {
        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.EndEditAssembly();
        }
    }

    /// <summary>
    /// With undo, the action is built from currentStep before the division, and then receives the
    /// new steps that Ins_StepEditor_Viewport_UI.DivideSteps returns.
    /// </summary>
    public void DivideSteps(LDrawStep currentStep, List<List<LDrawPart>> dividedPartsList, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_StepEditor_DivideStepsAction action = new Change_Ins_StepEditor_DivideStepsAction(currentStep);
            List<LDrawStep> newSteps = Ins_StepEditor_Viewport_UI.DivideSteps(currentStep, dividedPartsList);
            action.SetNewStepList(newSteps);

            UndoRedoManager.Instance.addAction(action); // add a new action
        } else
        {
            Ins_StepEditor_Viewport_UI.DivideSteps(currentStep, dividedPartsList);
        }
    }

    /// <summary>
    /// Rotates the model shown in the step editor if one is open, otherwise the active model. The
    /// transforms of its AssignedParts and SubLDrawPartsList are captured in that order before the
    /// rotation and read again after it, for the undo action and for collaboration.
    /// </summary>
    public void RotateModelOrientation(Vector3 axis, bool useUndo = true)
    {
        LDrawModel model = belleMex.LoadedFile.ActiveModel;
        if (Ins_StepEditor.Current != null)
        {
            model = Ins_StepEditor.Current.ActiveModel;
        }

        List<LDrawPart> subBricks = new List<LDrawPart>();
        List<Matrix4x4> oldTransformList = new List<Matrix4x4>();

        subBricks.AddRange(model.AssignedParts);
        subBricks.AddRange(model.SubLDrawPartsList);
        foreach (LDrawPart part in subBricks)
        {
            oldTransformList.Add(part.TransformMatrix);
        }

        belleMex.RotateModelOrientation(belleMex.LoadedFile, model, axis);
        
        if (useUndo)
        {
            List<Matrix4x4> newTransformList = new List<Matrix4x4>();
            foreach (LDrawPart part in subBricks)
            {
                newTransformList.Add(part.TransformMatrix);
            }

            ChangeOrientation action = new ChangeOrientation(model, subBricks, oldTransformList, newTransformList);
            UndoRedoManager.Instance.addAction(action); // add a new action
        }

        // With the step editor open, each step is notified with a null argument after the
        // rotation.
        if (Ins_StepEditor.Current != null)
        {
            foreach(LDrawStep step in model.Steps)
            {
                step.NotifyChangedSubPrimitive(null);
            }
        }

        if (CollaborationManager.current.TargetFile == belleMex.LoadedFile)
        {
            CollaborationManager.current.updateBricksTransform(subBricks);
        }
    }
}
