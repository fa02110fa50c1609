/*
 * Central singleton that owns the currently loaded LDrawFile and carries out edits, saves and
 * exports on it. It reports each change through the public delegate fields, which other components
 * subscribe to. A model is opened through newEmptyModel, openModelByPath (which runs an
 * LDrawFileLoader on a background thread) or openModelByLDrawFile; each replaces loadedFile and
 * hooks its active-model events. Most editing methods accept an optional target file and raise
 * events only when that target is loadedFile. They set IsModified and call notifyModified on
 * models saved as submodels so dependants refresh. Saving packs the file into a zip built by
 * getZipFileForLDrawFile and keeps a .backup of the previous file until the write succeeds, while
 * POV exports stay tracked in the three povExport collections until finalizePovExport drops them.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Ionic.Zip;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using UnityEngine;
using System.Text;
using LitJson;
using Debug = UnityEngine.Debug;

/// <summary>
/// Reached only through Instance; the constructor is private, so the single lazily created object
/// holds the loaded file, the current colours and the export bookkeeping for the whole program.
/// </summary>
public class BelleMex
{
    /// <summary>
    /// Stays null until the first read of Instance creates the object.
    /// </summary>
    private static BelleMex _instance = null;
    /// <summary>
    /// Lock object that serialises the null check and creation in Instance, so two threads reading
    /// it for the first time cannot each build their own object.
    /// </summary>
    private static System.Object syncRoot = new System.Object();

    // load file
    private LDrawFile loadedFile;

    private StudioColor currentColor;
    /// <summary>
    /// A static initializer, so Screen.dpi is sampled once when the class is first touched; later
    /// changes to the screen's DPI are not seen here.
    /// </summary>
    public static float ScreenDpi = Screen.dpi;
    /// <summary>
    /// True for both the macOS editor and the macOS player; the process lookup and kill code for
    /// POV exports branches on it.
    /// </summary>
    public static bool IsMac = Application.platform == RuntimePlatform.OSXEditor
        || Application.platform == RuntimePlatform.OSXPlayer;

    /// <summary>
    /// Set by exportPOVModelToLocalFileSystem and exportImageToLocalFileSystem only when
    /// isImmediate is true; cancelPovCreating sets it back to null.
    /// </summary>
    private PovExporter povCreating;
    public PovExporter PovCreating
    {
        get { return povCreating; }
        set { povCreating = value; }
    }

    /// <summary>
    /// Exporters are added when a POV or image export starts and removed again in
    /// finalizePovExport; existPovExporter reports whether any remain.
    /// </summary>
    public List<PovExporter> povExporters = new List<PovExporter>();
    /// <summary>
    /// Maps an exporter to the process running its render. This class only reads entries, kills
    /// their processes and removes them.
    /// </summary>
    public Dictionary<PovExporter, Process> povExportProcess = new Dictionary<PovExporter, Process>();
    /// <summary>
    /// Keyed by the same exporters as povExporters and cleared with them in finalizePovExport; the
    /// value is conf.filePath as it stood when the export was registered.
    /// </summary>
    public Dictionary<PovExporter, string> povExportTargetFiles = new Dictionary<PovExporter, string>();

    public delegate void BoundsDelegate(Bounds bounds);
    public delegate void BytesDelegate(byte[] bytes);
    public delegate void IntDelegate(int colorCode);
    public delegate void LDrawFileDelegate(LDrawFile ldrawFile);
    public delegate void LDrawPartListDelegate(ICollection<LDrawPart> parts);
    public delegate void LDrawPrimitiveDelegate(LDrawPrimitive part);
    public delegate void LDrawPrimitivesDelegate(ICollection<LDrawPrimitive> parts);
    public delegate void LDrawStepDelegate(LDrawStep step);
    public delegate void LDrawStepPrimitiveDelegate(LDrawStep step, LDrawPrimitive part);
    public delegate void StringLongLongDelegate(string text, long a, long b);
    public delegate void VoidDelegate();

    // delegate for modification(add, remove) on part
    public LDrawPrimitiveDelegate onModifiedPart;

    /// <summary>
    /// Raised per primitive by addBrick, insertBrick, addStep and the single-step insertStep, and
    /// only when the target file is loadedFile.
    /// </summary>
    public LDrawPrimitiveDelegate onAddPrimitivie;
    /// <summary>
    /// Raised once per step by the collection overload of insertStep, with that step's whole
    /// primitive list.
    /// </summary>
    public LDrawPrimitivesDelegate onAddPrimitives;
    /// <summary>
    /// Receives the step the primitive was removed from, because by the time listeners run the part
    /// is no longer in that step.
    /// </summary>
    public LDrawStepPrimitiveDelegate onRemovePrimitivie;
    public LDrawPrimitiveDelegate onTransformPrimitive;
    public LDrawPrimitiveDelegate onChangeColorPrimitive;
    public LDrawPrimitiveDelegate onChangeHidePrimitive;
    public LDrawPartListDelegate onChangeHidePrimitives;
    public VoidDelegate onPostChangeHide;
    public LDrawStepDelegate onChangeIndexPrimitive;
    /// <summary>
    /// Forwards the loader's progress arguments unchanged: a text, then the current and the total
    /// count.
    /// </summary>
    public StringLongLongDelegate onProgressChanged;
    /// <summary>
    /// Raised at the end of every partsOutSubmodel call, including each recursive one.
    /// </summary>
    public VoidDelegate onNumOfSubmodelChanged;

    public LDrawStepDelegate onAddStep;
    /// <summary>
    /// Raised only by addEmptyStep, right after onAddStep for the same step.
    /// </summary>
    public LDrawStepDelegate onAddNewEmtpyStep;
    public LDrawStepDelegate onRemoveStep;
    public LDrawStepDelegate onChangeIndexStep;

    /// <summary>
    /// Raised before loadedFile is replaced, so listeners can still reach the model being closed.
    /// </summary>
    public VoidDelegate onPrepareOpenLDrawFile;

    /// <summary>
    /// Raised after loadedFile and the library maps are set; openModelByPath also raises it when
    /// loading fails.
    /// </summary>
    public VoidDelegate onOpenLDrawFile;

    /// <summary>
    /// Raised by NotifyCompleteOpenModel, which also clears the open-directory path set by
    /// openModelByPath.
    /// </summary>
    public VoidDelegate onCompleteOpenModel;

    public VoidDelegate onCloseAll;

    public BoundsDelegate onLoadingModelBoundsUpdated;

    /// <summary>
    /// Relayed from the loaded file's own events through OnPrepareActiveModelChanged and
    /// OnActiveModelChanged; newEmptyModel also raises onActiveModelChanged directly.
    /// </summary>
    public VoidDelegate onPrepareActiveModelChanged;
    public VoidDelegate onActiveModelChanged;

    /// <summary>
    /// Both colour events pass the LDraw colour code that was requested rather than the resolved
    /// StudioColor.
    /// </summary>
    public IntDelegate onChangedCurrentColor;
    public IntDelegate onChangedBuildingPaletteColor;

    /// <summary>
    /// Used by alignSelectingBricks: Left and Right align the minimum and maximum x, Top and Bottom
    /// the minimum and maximum y, Far and Near the minimum and maximum z.
    /// </summary>
    public enum AlignDirectionT : int
    {
        Left,
        Right,
        Top,
        Bottom,
        Near,
        Far
    }

    /// <summary>
    /// Resolved from the code stored in preferences, and refreshed whenever setBuildingPaletteColor
    /// is called.
    /// </summary>
    private StudioColor m_BuildingPaletteColor;

    /// <summary>
    /// Kept so CancelFileOpen can terminate the most recent loader; it is replaced on every
    /// openModelByPath call.
    /// </summary>
    private LDrawFileLoader m_fileLoader;

    /// <summary>
    /// Restores the palette colour saved in preferences. The current colour is not set here and is
    /// resolved lazily by CurrentLDrawColor.
    /// </summary>
    private BelleMex()
    {
        var colorLibrary = ColorLibrary.Instance;
        var buildingPaletteColorCode = Preferences.Instance.BelleMexConfig.PaletteColorCode;
        m_BuildingPaletteColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(buildingPaletteColorCode);
    }

    /// <summary>
    /// Returns the step that new bricks go into. It takes the step list's current step first, then
    /// the last step of the model behind the assembly editing part, then the last step of the
    /// submodel editing part, and finally the last step of the active model. The final branch needs
    /// loadedFile to be set.
    /// </summary>
    public LDrawStep CurrentStep
    {
        get
        {
            LDrawStep ret = null;
            if (StepList.current != null) ret = StepList.current.CurrentStep;

            if (ret == null)
            {
                if (AssemblyManager.Instance.EditingPart != null) ret = AssemblyManager.Instance.EditingPart.Model.LastStep;
                else if (SubModelEditingManager.Instance.EditingPart != null) ret = SubModelEditingManager.Instance.EditingPart.Model.LastStep;
                else ret = loadedFile.ActiveModel.LastStep;
            }
            return ret;
        }
    }

    /// <summary>
    /// Clears CurrentOpenDirectoryPath before notifying, so the directory of the opened file stays
    /// visible to path lookups only while loading is in progress.
    /// </summary>
    public void NotifyCompleteOpenModel()
    {
        LDrawPathLibrary.Instance.CurrentOpenDirectoryPath = null;
        if (onCompleteOpenModel != null) onCompleteOpenModel();
    }

    /// <summary>
    /// Reports false when no file has been loaded, so callers can ask before any model exists.
    /// </summary>
    public bool IsLoadedFileChanged
    {
        get
        {
            if (loadedFile == null) return false;
            return loadedFile.IsModified;
        }
    }

    /// <summary>
    /// Falls back to colour code 15 when no palette colour has been resolved;
    /// setBuildingPaletteColor also stores that code in preferences and raises
    /// onChangedBuildingPaletteColor.
    /// </summary>
    public StudioColor BuildingPaletteColor
    {
        get
        {
            if (m_BuildingPaletteColor == null) setBuildingPaletteColor(15);
            return m_BuildingPaletteColor;
        }
    }

    /// <summary>
    /// Falls back to colour code 15 through setCurrentColor when no colour has been set yet.
    /// </summary>
    public StudioColor CurrentLDrawColor
    {
        get
        {
            if (currentColor == null) setCurrentColor(15);
            return currentColor;
        }
    }

    public LDrawFile LoadedFile
    {
        get { return loadedFile; }
    }

    /// <summary>
    /// Double checks happen under one lock: every read takes syncRoot, and only the first read
    /// finds _instance null and creates it.
    /// </summary>
    public static BelleMex Instance
    {
        get
        {
            lock (syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new BelleMex();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Relayed from the loaded file's event, so it runs whenever that file switches its active
    /// model.
    /// </summary>
    private void OnPrepareActiveModelChanged()
    {
        // change the state of editing submodel or editing assembly into False
        // WITHOUT notifying the state changed event
        AssemblyManager.Instance.EditingPart = null;
        if (onPrepareActiveModelChanged != null) onPrepareActiveModelChanged();
    }

    /// <summary>
    /// The selection is cleared before listeners run, so none of them sees parts of the previous
    /// model still selected.
    /// </summary>
    private void OnActiveModelChanged()
    {
        SelectionManager.Instance.clearSelection();
        if (onActiveModelChanged != null) onActiveModelChanged();
    }

    /// <summary>
    /// Replaces the loaded file with a fresh file holding one model, which is at once the active
    /// model and SubModels[0], and one empty step, so CurrentStep and addBrick have somewhere to
    /// put parts.
    /// </summary>
    public void newEmptyModel()
    {
        AssemblyManager.Instance.EditingPart = null;

        // Listeners are told before the submodel library is cleared and loadedFile is swapped, so
        // they can still reach the old model.
        if (onPrepareOpenLDrawFile != null) onPrepareOpenLDrawFile();
        ModelLibrary.Instance.clearSubModelLibrary();

        LDrawFile ldrawFile = new LDrawFile();
        LDrawModel ldrawModel = new LDrawModel();
        ldrawModel.IsParsed = true;
        ldrawModel.IsSubModel = true;
        ldrawModel.ModelName = "UntitledModel";
        ldrawModel.FileName = "UntitledModel.io";

        ldrawFile.ActiveModel = ldrawModel;
        ldrawFile.SubModels.Add(ldrawModel);
        LDrawStep ldrawStep = new LDrawStep();
        ldrawModel.addStep(ldrawStep);

        // The same two handlers are attached in every open path; they relay the file's
        // active-model changes to this class's events.
        loadedFile = ldrawFile;
        loadedFile.onPrepareActiveModelChanged += OnPrepareActiveModelChanged;
        loadedFile.onActiveModelChanged += OnActiveModelChanged;

        // The library singletons are pointed at the new file's own custom dictionaries, so custom
        // parts, connectivity, colliders and path types are looked up in this file.
        ModelLibrary.Instance.LoadedCustomLDrawModels = loadedFile.CustomModelDic;

        ConnectivityLibrary.Instance.loadedCustomConnectivityMap = loadedFile.CustomConnectivityDic;
        ColliderLibrary.Instance.loadedCustomColliderMap = loadedFile.CustomColliderDic;
        LDrawPathLibrary.Instance.customNameToPathTypeMap = loadedFile.CustomNameToPathTypeMap;

        if (onOpenLDrawFile != null) onOpenLDrawFile();
        // Raised directly because this path never goes through the file's own active-model change.
        if (onActiveModelChanged != null) onActiveModelChanged();

        // Cleared last so the new model starts unmodified whatever the steps above did to the
        // flag.
        loadedFile.IsModified = false;
    }

    public void OnCloseAll()
    {
        if (onCloseAll != null) onCloseAll();
    }

    /// <summary>
    /// Has no effect when no load was ever started; otherwise it terminates the last loader created
    /// by openModelByPath.
    /// </summary>
    public void CancelFileOpen()
    {
        if (m_fileLoader != null)
        {
            m_fileLoader.Terminate();
        }
    }

    /// <summary>
    /// Loads a model file on a background thread. Assembly editing is switched off, the directory
    /// is recorded, the render queue is paused and listeners are told to prepare. The loader then
    /// runs doWork on a new thread and hands the result to the callback passed to set. With
    /// isRecovery the loaded file is marked modified so it counts as unsaved.
    /// </summary>
    public void openModelByPath(String path, bool isRecovery = false)
    {
        // set assembly editing mode off.
        AssemblyManager.Instance.EditingPart = null;

        // unload all model
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            // Only in the macOS editor are the path library rebuilt and both model libraries
            // emptied before each open.
            LDrawPathLibrary.Instance.initFromCode();
            ModelLibrary.Instance.clearModelLibrary();
            ModelLibrary.Instance.clearSubModelLibrary();
        }

        // Set before the existence check, so it stays set when the file is missing;
        // NotifyCompleteOpenModel clears it.
        LDrawPathLibrary.Instance.CurrentOpenDirectoryPath = Path.GetDirectoryName(path);

        // check file exists.
        if (!File.Exists(path))
        {
            OkayWindow.Instantiate("Can not open model \"" + path + "\". The filepath does not exist.", "Open Model");
            return;
        }

        // pause renderer
        if (!RenderManager.Instance.IsQueuePausedByFileLoad) RenderManager.Instance.PauseQueueByFileLoad();

        ModelLibrary.Instance.clearSubModelLibrary();
        if (onPrepareOpenLDrawFile != null) onPrepareOpenLDrawFile();


        // open a file.
        Preferences.Instance.RecentlyOpenedModels.addModel(path, false);
        m_fileLoader = new LDrawFileLoader();

        // progress event
        m_fileLoader.onProgressChanged += (string text, long c, long t) =>
        {
            if (onProgressChanged != null)
                onProgressChanged(text, c, t);
        };

        // The callback accepts the file only if it has an active model. It then installs it, hooks
        // its events, rebuilds the step item data from it and notifies listeners.
        m_fileLoader.set(path, (LDrawFile ldrawFile) =>
        {
            if (ldrawFile != null && ldrawFile.ActiveModel != null)
            {
                loadedFile = ldrawFile;
                loadedFile.onPrepareActiveModelChanged += OnPrepareActiveModelChanged;
                loadedFile.onActiveModelChanged += OnActiveModelChanged;
                Ins_StepItemDataManager.Instance.RebuildOnModelOpen(ldrawFile);

                if (onOpenLDrawFile != null) onOpenLDrawFile();

                // A recovered file is flagged modified so it is treated as unsaved; a normal open
                // starts clean.
                if (!isRecovery)
                {
                    loadedFile.IsModified = false;
                }
                else
                {
                    loadedFile.IsModified = true;
                }

                // Runs after the modified flag is set, on every submodel of the opened file.
                ApplyPartRevisionHistory(loadedFile);
            }
            else
            {
                // On failure loadedFile keeps its previous value; listeners are still told so they
                // can leave the loading state.
                if (onOpenLDrawFile != null) onOpenLDrawFile();
            }
        });

        // The loader runs off the main thread; this method returns at once and the result arrives
        // through the callback.
        Thread fileLoader = new Thread(m_fileLoader.doWork);
        fileLoader.Start();
    }

    /// <summary>
    /// Uses the file's save version as the key for the revision history. Unlike the import overload
    /// it does not check SaveVersion for null.
    /// </summary>
    public static void ApplyPartRevisionHistory(LDrawFile targetFile)
    {
        ApplyPartRevisionHistory(targetFile.SaveVersion.ToString(), targetFile.SubModels);
    }

    /// <summary>
    /// Skips files whose SaveVersion is null, so imports without a version are left untouched.
    /// </summary>
    public static void ApplyPartRevisionHistory(LDrawFileForImport targetFile)
    {
        if (targetFile.SaveVersion != null)
        {
            ApplyPartRevisionHistory(targetFile.SaveVersion.ToString(), targetFile.SubModels);
        }
    }

    /// <summary>
    /// Fetches a part-name to matrix table for the given version, then walks every step of every
    /// submodel and adjusts each LDrawPart whose PartName has an entry. Primitives that are not
    /// parts are skipped, and nothing happens when the table is empty.
    /// </summary>
    private static void ApplyPartRevisionHistory(string versionString, List<LDrawModel> subModels)
    {
        Dictionary<string, Matrix4x4> historyDic = StudioPartRevisionInfoManager.Instance.getTransformDic(versionString);
        if (historyDic.Count > 0)
        {
            foreach (LDrawModel subModel in subModels)
            {
                foreach (LDrawStep step in subModel.Steps)
                {
                    foreach (LDrawPrimitive primitive in step.SubPrimitives)
                    {
                        if (!(primitive is LDrawPart)) continue;
                        LDrawPart part = primitive as LDrawPart;
                        Matrix4x4 moveMatrix;
                        if (historyDic.TryGetValue(part.PartName, out moveMatrix))
                        {
                            // Post-multiplying applies moveMatrix in the part's own local frame,
                            // before its existing placement; a move of 8 along local y shifts the
                            // part along its own rotated y axis.
                            part.TransformMatrix = part.TransformMatrix * moveMatrix;
                        }
                    }
                }
            }
        }
    }

    public void notifyPartModified(LDrawPart part)
    {
        if (onModifiedPart != null) onModifiedPart(part);
    }


    /// <summary>
    /// Installs an LDrawFile that is already in memory without reading from disk. The submodels
    /// after the first are registered in the submodel library, and the library singletons are
    /// pointed at the file's custom dictionaries.
    /// </summary>
    public void openModelByLDrawFile(LDrawFile ldrawFile)
    {
        // set assembly editing mode off.
        AssemblyManager.Instance.EditingPart = null;

        // pause renderer
        if (!RenderManager.Instance.IsQueuePausedByFileLoad) RenderManager.Instance.PauseQueueByFileLoad();

        ModelLibrary.Instance.clearSubModelLibrary();

        if (onPrepareOpenLDrawFile != null) onPrepareOpenLDrawFile();


        loadedFile = ldrawFile;

        // Handlers are removed before being added so that a file which was already hooked does not
        // end up calling each handler twice.
        loadedFile.onActiveModelChanged -= OnActiveModelChanged;
        loadedFile.onPrepareActiveModelChanged -= OnPrepareActiveModelChanged;

        loadedFile.onActiveModelChanged += OnActiveModelChanged;
        loadedFile.onPrepareActiveModelChanged += OnPrepareActiveModelChanged;

        // Starts at 1 because SubModels[0] is the main model, which every method here treats as
        // the top of the file.
        for (int i = 1; i < loadedFile.SubModels.Count; i++)
        {
            ModelLibrary.Instance.addSubModel(loadedFile.SubModels[i], false);
        }

        ModelLibrary.Instance.LoadedCustomLDrawModels = loadedFile.CustomModelDic;

        ConnectivityLibrary.Instance.loadedCustomConnectivityMap = loadedFile.CustomConnectivityDic;
        ColliderLibrary.Instance.loadedCustomColliderMap = loadedFile.CustomColliderDic;
        LDrawPathLibrary.Instance.customNameToPathTypeMap = loadedFile.CustomNameToPathTypeMap;

        if (onOpenLDrawFile != null) onOpenLDrawFile();
    }

    /// <summary>
    /// Saves the loaded file to its current path; a null path leads to an Untitled name in the
    /// overload below.
    /// </summary>
    public void saveModelToLocalFileSystem()
    {
        if (loadedFile != null)
        {
            saveModelToLocalFileSystem(loadedFile.FilePath, null);
        }
    }

    /// <summary>
    /// Saves targetFile, or the loaded file when none is given, as a zip at newFilePath. Only for
    /// the loaded file are unused submodels pruned and a viewport thumbnail captured. Any existing
    /// file is first renamed to .backup; that copy is deleted after a successful write and moved
    /// back when the write fails and no new file exists.
    /// </summary>
    public void saveModelToLocalFileSystem(string newFilePath, LDrawFile targetFile = null)
    {
        if (targetFile == null)
            targetFile = loadedFile;

        if (targetFile != null)
        {
            // Fills the main model's author with the signed-in user name only when it is empty.
            if (String.IsNullOrEmpty(targetFile.SubModels[0].Author) && PriviNexManager.Instance.IsLoggedIn)
            {
                targetFile.SubModels[0].Author = PriviNexManager.Instance.UserName;
            }

            // remove garbage subModel
            if (targetFile == loadedFile && targetFile.SubModels.Count > 0)
                removeGabageSubModels();

            // With no path, the method picks the first free name in the default home directory:
            // Untitled.io, then Untitled_1.io, Untitled_2.io and so on, testing each with
            // File.Exists.
            if (newFilePath == null)
            {
                newFilePath = StudioPathInfoManager.DefaultUserHomeDirectory + "Untitled.io";

                int count = 0;
                while (File.Exists(newFilePath))
                {
                    ++count;
                    newFilePath = StudioPathInfoManager.DefaultUserHomeDirectory + "Untitled_" + count + ".io";
                }
            }

            // The check ignores case, so "car.IO" is kept as is while "car" becomes "car.io".
            if (!newFilePath.ToLower().EndsWith(".io"))
            {
                newFilePath += ".io";
            }
            targetFile.FilePath = newFilePath;

            // A thumbnail is taken only for the loaded file when a game world exists; a file saved
            // without one keeps whatever ThumbnailBytes it already had.
            if (GameWorld.Current != null && targetFile == loadedFile)
            {
                // thumbnail image
                Camera cameraOfCurrentViweport = null;
                if (ViewportsManager.Instance.CurrentViewport != null)
                {
                    cameraOfCurrentViweport = ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<Camera>();

                    //hide BB when capturing image
                    ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<BoundBoxes_drawLines>().enabled = false;
                    ViewportsManager.Instance.CurrentViewport.CameraForActionPaletteTrs.GetComponent<BoundBoxes_drawLines>().enabled = false;
                }

                // The capture texture is the size of the screen, and it is released again right
                // after rendering.
                RenderTexture renderTexture = RenderTextureGenerator.generateRenderTexture((int)Screen.width, (int)Screen.height, 8, 24);
                targetFile.ActiveModel.IsSubModel = true;

                CameraControlInfo cameraInfo = null;
                if (ViewportsManager.Instance.CurrentViewport != null)
                {
                    cameraInfo = new CameraControlInfo();
                    // The camera state of the current viewport is copied, so the thumbnail is
                    // rendered from the user's view; without a viewport both the camera info and
                    // the camera stay null.
                    ViewportsManager.Instance.CurrentViewport.OrbitControl.exportTo(cameraInfo);
                }
                byte[] thumbnailBytes = RenderTextureWorld.current.RenderToByte(targetFile.ActiveModel, renderTexture, false, cameraInfo, cameraOfCurrentViweport);
                targetFile.ThumbnailBytes = thumbnailBytes;

                renderTexture.Release();

                // Turns back on the bounding-box drawing that was switched off before the capture.
                if (ViewportsManager.Instance.CurrentViewport != null)
                {
                    //recover BB when capturing image finished
                    ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<BoundBoxes_drawLines>().enabled = true;
                    ViewportsManager.Instance.CurrentViewport.CameraForActionPaletteTrs.GetComponent<BoundBoxes_drawLines>().enabled = true;
                }
                //snapshot ended
            }

            try
            {
                // The old backup is deleted and the current file renamed to .backup; if either
                // step throws, the method tells the user and returns before anything is written.
                if (File.Exists(newFilePath + ".backup"))
                    File.Delete(newFilePath + ".backup");
                if (File.Exists(newFilePath))
                    File.Move(newFilePath, newFilePath + ".backup");
            }
            catch
            {
                OkayWindow.Instantiate("Fail to save this model. "
                    + "\nYou need administrator permission to save model to this folder.", "Save");
                return;
            }

            try
            {
                // create a zip for ldraw file.
                ZipFile zipFile = getZipFileForLDrawFile(targetFile);
                // staged save
                zipFile.Save(newFilePath);
                zipFile.Dispose();

                Preferences.Instance.RecentlyOpenedModels.addModel(targetFile.FilePath, true);

                // The flag goes to true and then to false, so it ends cleared after a successful
                // save.
                targetFile.IsModified = true;
                targetFile.IsModified = false;

                if (File.Exists(newFilePath + ".backup"))
                    File.Delete(newFilePath + ".backup");
            }
            catch (Exception e)
            {
                // On failure the backup is moved back only if no file exists at the target, so a
                // partly written new file is not replaced; errors during the restore are ignored.
                Debug.LogException(e);

                try
                {
                    if (!File.Exists(newFilePath))
                        File.Move(newFilePath + ".backup", newFilePath);
                }
                catch
                {

                }
            }
        }
    }

    /// <summary>
    /// Writes the loaded model as a password-protected zip with the .mo extension. It holds a plain
    /// LDraw text, a second text with the parts library embedded, a 1024x768 thumbnail, a list of
    /// missing parts and metadata. Backup and restore around the write work as in
    /// saveModelToLocalFileSystem.
    /// </summary>
    public void exportModelToLocalFileSystemAsMosaic(string newFilePath)
    {
        if (loadedFile != null)
        {
            if (String.IsNullOrEmpty(loadedFile.SubModels[0].Author) && PriviNexManager.Instance.IsLoggedIn)
            {
                loadedFile.SubModels[0].Author = PriviNexManager.Instance.UserName;
            }

            // remove garbage subModel
            if (loadedFile.SubModels.Count > 0)
                removeGabageSubModels();

            if (newFilePath == null)
            {
                // With no path, Untitled.mo is used and an existing file of that name gets backed
                // up; no numbered name is searched for here.
                newFilePath = StudioPathInfoManager.DefaultUserHomeDirectory + "Untitled.mo";
            }

            if (!newFilePath.ToLower().EndsWith(".mo"))
            {
                newFilePath += ".mo";
            }
            // The loaded file's path is switched to the .mo file, so a later plain save writes to
            // this path.
            loadedFile.FilePath = newFilePath;

            loadedFile.ActiveModel.IsSubModel = true;

            try
            {
                if (File.Exists(newFilePath + ".backup"))
                    File.Delete(newFilePath + ".backup");
                if (File.Exists(newFilePath))
                    File.Move(newFilePath, newFilePath + ".backup");
            }
            catch
            {
                OkayWindow.Instantiate("Fail to save this model. "
                    + "\nYou need administrator permission to save model to this folder.", "Save");
                return;
            }

            // The thumbnail is rendered at a fixed 1024x768 from the current viewport's camera.
            RenderTexture renderTexture = RenderTextureGenerator.generateRenderTexture(1024, 768, 8, 24);

            CameraControlInfo cameraInfo = new CameraControlInfo();
            ViewportsManager.Instance.CurrentViewport.OrbitControl.exportTo(cameraInfo);
            byte[] thumbnailBytes = RenderTextureWorld.current.RenderToByte(loadedFile.ActiveModel, renderTexture, false, cameraInfo, null);

            try
            {
                // create a zip for model file.
                ZipFile zipFile = new ZipFile(newFilePath);

                // The same flag is false for model.ldr and true for model2.ldr; model2.ldr is
                // written from a copy of the file with the parts library embedded.
                bool isStudioMeta = false;
                zipFile.AlternateEncoding = Encoding.UTF8;
                zipFile.Password = "<zip-password>";
                zipFile.AddEntry("model.ldr", loadedFile.write(isStudioMeta, true, null), Encoding.UTF8);

                isStudioMeta = true;
                LDrawFile duplicatedLDrawFile = new LDrawFile(loadedFile);
                zipFile.AddEntry("model2.ldr", duplicatedLDrawFile.writeWithEmbeddingPartsLibrary(isStudioMeta), Encoding.UTF8);

                zipFile.AddEntry("thumbnail.png", thumbnailBytes);

                // add error info on each parts
                {
                    // Collects the names of parts whose model is a null model, each name once, all
                    // with error code -1, and stores them as JSON in errorPartList.err.
                    List<LDrawPart> partsoutList = ModelInfoWindow.partsoutModel(loadedFile.ActiveModel);
                    Dictionary<string, int> errorPartDic = new Dictionary<string, int>();

                    foreach (LDrawPart part in partsoutList)
                    {
                        if (part.Model.isNullModel && !errorPartDic.ContainsKey(part.PartName))
                        {
                            errorPartDic.Add(part.PartName, -1);
                        }
                    }

                    List<ErrorDataDT> errorList = new List<ErrorDataDT>();
                    foreach (string key in errorPartDic.Keys)
                    {
                        ErrorDataDT dt = new ErrorDataDT();
                        dt.blItemNo = key;
                        dt.errorCode = errorPartDic[key];
                        errorList.Add(dt);
                    }

                    zipFile.AddEntry("errorPartList.err", JsonMapper.ToJson(errorList));
                }

                // UTF8Encoding(false) writes the metadata text without a byte-order mark.
                zipFile.AddEntry(".info", LDrawFile.GetMetaString(loadedFile), new System.Text.UTF8Encoding(false));

                zipFile.Save(newFilePath);
                zipFile.Dispose();

                Preferences.Instance.RecentlyOpenedModels.addModel(loadedFile.FilePath, true);

                loadedFile.IsModified = true;
                loadedFile.IsModified = false;

                if (File.Exists(newFilePath + ".backup"))
                    File.Delete(newFilePath + ".backup");
            }
            catch (Exception e)
            {
                Debug.LogException(e);

                try
                {
                    if (!File.Exists(newFilePath))
                        File.Move(newFilePath + ".backup", newFilePath);
                }
                catch
                {

                }
            }

            // Released after the try/catch, so it is freed whether or not the zip was written.
            renderTexture.Release();
        }
    }

    /// <summary>
    /// Builds the zip saved for a .io file without writing it. Entries: model.ldr and modelv1.ldr
    /// (the same writer with its second argument true and false), model2.ldr with the parts library
    /// embedded, the instruction data with its images, every custom part used with its connectivity
    /// and collider data, the thumbnail, the missing-part list and .info metadata. The caller owns
    /// the returned ZipFile and must save and dispose it.
    /// </summary>
    public ZipFile getZipFileForLDrawFile(LDrawFile targetFile)
    {
        // create a zip for ldraw file.
        ZipFile zipFile = new ZipFile();

        foreach (LDrawModel subModel in targetFile.SubModels)
        {
            // For flexible bricks, each sub-part is given the colour of the last assigned part (16
            // when there are none) without notification before the texts are written. The loop
            // after the writes sets them back to 16.
            if (subModel.IsFlexibleBrick)
            {
                var color = 16;
                foreach (LDrawPart part in subModel.AssignedParts)
                {
                    color = part.ColorCode;
                }
                foreach (LDrawPart part in subModel.SubLDrawPartsList)
                {
                    part.ColorCodeWONotification = color;
                }
            }
        }

        //first only ldr
        {
            bool isStudioMeta = false;
            zipFile.Password = "<zip-password>";
            zipFile.AddEntry("model.ldr", targetFile.write(isStudioMeta, true, null), System.Text.Encoding.UTF8);
            // modelv1.ldr differs from model.ldr only by the second argument of write.
            zipFile.AddEntry("modelv1.ldr", targetFile.write(isStudioMeta, false, null), Encoding.UTF8);

            isStudioMeta = true;
            LDrawFile duplicatedLDrawFile = new LDrawFile(targetFile);
            zipFile.AddEntry("model2.ldr", duplicatedLDrawFile.writeWithEmbeddingPartsLibrary(isStudioMeta), System.Text.Encoding.UTF8);
        }

        // Puts the flexible bricks' sub-parts back to colour 16 once the three texts are written.
        foreach (LDrawModel subModel in targetFile.SubModels)
        {
            if (subModel.IsFlexibleBrick)
            {
                var color = 16;
                foreach (LDrawPart part in subModel.SubLDrawPartsList)
                {
                    part.ColorCodeWONotification = color;
                }
            }
        }

        // embedding instruction
        if (targetFile.InsData != null)
        {
            if (targetFile != loadedFile)
                Ins_StepItemDataManager.Instance.RebuildOnModelOpen(targetFile);

            targetFile.InsData.UpdateFromLDrawStep(targetFile);

            if (targetFile != loadedFile)
                Ins_StepItemDataManager.Instance.RebuildOnModelOpen();

            // image resource
            foreach (KeyValuePair<string, byte[]> item in targetFile.InsData.ImageResourceDic)
            {
                // An image entry that fails to add is logged by key and skipped, so one bad entry
                // does not stop the save.
                try
                {
                    if (item.Value != null)
                        zipFile.AddEntry(item.Key, item.Value);
                }
                catch
                {
                    Debug.Log(item.Key);
                    Debug.Log(item.Value);
                }
            }

            // csv
            zipFile.AddEntry("model.ins", targetFile.InsData.write());
        }

        // add custom parts used in the model
        List<LDrawPart> partList = ModelInfoWindow.partsoutModel(targetFile.SubModels[0]);
        Queue<LDrawModel> searchQueue = new Queue<LDrawModel>();

        for (int i = 0; i < partList.Count; i++)
        {
            LDrawPart part = partList[i] as LDrawPart;

            if (part.Model.IsSavedAsSubModel)
            {
                continue;
            }

            if (PartIdInfoManager.Instance.GetMappingInfoFromLDraw(part.PartName) == null
                && !searchQueue.Contains(part.Model))
            {
                searchQueue.Enqueue(part.Model);
            }
        }

        if (searchQueue.Count != 0)
        {
            HashSet<LDrawModel> customSubmodelSet = new HashSet<LDrawModel>();
            while (searchQueue.Count != 0)
            {
                LDrawModel subModel = searchQueue.Dequeue();
                // When the library already has a model of this file name, that loaded instance is
                // used instead of the part's own reference, so the set holds one object per file
                // name.
                if (ModelLibrary.Instance.isModelLoaded(subModel.FileName, false))
                {
                    subModel = ModelLibrary.Instance.getModelForFileName(subModel.FileName, false);
                }

                if (!customSubmodelSet.Contains(subModel))
                {
                    customSubmodelSet.Add(subModel);
                }

                // Walks the steps of each custom model and queues the models of its sub-parts that
                // are not saved as submodels. This runs without the mapping check, so everything a
                // custom part is built from is carried along.
                foreach (LDrawStep step in subModel.Steps)
                {
                    foreach (LDrawPrimitive primitive in step.SubPrimitives)
                    {
                        if (primitive is LDrawPart)
                        {
                            LDrawPart part = primitive as LDrawPart;

                            if (part.Model.IsSavedAsSubModel)
                            {
                                continue;
                            }

                            if (!searchQueue.Contains(part.Model)
                                && !customSubmodelSet.Contains(part.Model))
                                searchQueue.Enqueue(part.Model);
                        }
                    }
                }
            }

            // The entry folder follows the model's path type: Parts and unknown types go under
            // CustomParts/, P under CustomParts/p/ and Parts_S under CustomParts/s/. An entry that
            // already exists is skipped, along with the connectivity and collider entries for that
            // model.
            foreach (LDrawModel customModel in customSubmodelSet)
            {
                switch (customModel.ModelType)
                {
                    case LDrawPathLibrary.PathType.Parts:
                        if (zipFile.ContainsEntry("CustomParts/" + customModel.FileName)) continue;
                        zipFile.AddEntry("CustomParts/" + customModel.FileName, customModel.write(false));
                        break;
                    case LDrawPathLibrary.PathType.P:
                        if (zipFile.ContainsEntry("CustomParts/p/" + customModel.FileName)) continue;
                        zipFile.AddEntry("CustomParts/p/" + customModel.FileName, customModel.write(false));
                        break;
                    case LDrawPathLibrary.PathType.Parts_S:
                        if (zipFile.ContainsEntry("CustomParts/s/" + customModel.FileName)) continue;
                        zipFile.AddEntry("CustomParts/s/" + customModel.FileName, customModel.write(false));
                        break;
                    default:
                        if (zipFile.ContainsEntry("CustomParts/" + customModel.FileName)) continue;
                        zipFile.AddEntry("CustomParts/" + customModel.FileName, customModel.write(false));
                        break;
                }

                // Connectivity is written as concatenated binary records under
                // CustomParts/connectivity/, with the name changed from .dat to .conn; for example
                // "my.dat" becomes "my.conn".
                MemoryStream connectivityStream = null;
                BinaryWriter writer = null;

                List<IConnectivity> customConnList = customModel.ConnectivityList;
                if (customConnList != null)
                {
                    connectivityStream = new MemoryStream();
                    writer = new BinaryWriter(connectivityStream);

                    foreach (IConnectivity conn in customConnList)
                    {
                        // Each entry is cast to Connectivity to serialise it, so the list must
                        // hold only that type.
                        writer.Write((conn as Connectivity).writeBytes());
                    }
                    writer.Flush();

                    zipFile.AddEntry("CustomParts/connectivity/" + customModel.FileName.Replace(".dat", ".conn"), connectivityStream.ToArray());
                    writer.Close();
                    connectivityStream.Close();
                }

                List<ICollider> customColliderList = customModel.ColliderList;
                if (customColliderList != null)
                {
                    // Colliders are written one per line with CRLF endings to
                    // CustomParts/collider/ under a .col name built the same way.
                    StringBuilder sb = new StringBuilder();
                    foreach (ICollider conn in customColliderList)
                    {
                        sb.Append((conn as ColliderShape).writeString() + "\r\n");
                    }

                    zipFile.AddEntry("CustomParts/collider/" + customModel.FileName.Replace(".dat", ".col"), sb.ToString(), Encoding.UTF8);
                }
            }
        }

        // A null ThumbnailBytes means no thumbnail.png entry is written.
        if (targetFile.ThumbnailBytes != null)
        {
            zipFile.AddEntry("thumbnail.png", targetFile.ThumbnailBytes);
        }

        // add error info on each parts
        {
            // The missing-part list is built from the main model's parts, the same list used for
            // the custom part search, so parts only inside submodels saved as submodels are not
            // checked here.
            Dictionary<string, int> errorPartDic = new Dictionary<string, int>();

            foreach (LDrawPart part in partList)
            {
                if (part.Model.isNullModel && !errorPartDic.ContainsKey(part.PartName))
                {
                    errorPartDic.Add(part.PartName, -1);
                }
            }

            List<ErrorDataDT> errorList = new List<ErrorDataDT>();
            foreach (string key in errorPartDic.Keys)
            {
                ErrorDataDT dt = new ErrorDataDT();
                dt.blItemNo = key;
                dt.errorCode = errorPartDic[key];
                errorList.Add(dt);
            }

            zipFile.AddEntry("errorPartList.err", JsonMapper.ToJson(errorList));
        }

        zipFile.AddEntry(".info", LDrawFile.GetMetaString(targetFile), new System.Text.UTF8Encoding(false));


        return zipFile;
    }

    /// <summary>
    /// Exports the loaded model as plain LDraw text. A .ldr path gets one file holding every
    /// submodel; a .mpd path writes the main model to that path and each further submodel to its
    /// own file in the same folder. Any failure is logged and shown to the user, and IsModified is
    /// not changed.
    /// </summary>
    public void exportModelToLocalFileSystemAsLDraw(string newFilePath)
    {
        if (loadedFile != null)
        {
            if (String.IsNullOrEmpty(loadedFile.SubModels[0].Author) && PriviNexManager.Instance.IsLoggedIn)
            {
                loadedFile.SubModels[0].Author = PriviNexManager.Instance.UserName;
            }

            // remove garbage subModel
            if (loadedFile.SubModels.Count > 0)
                removeGabageSubModels();

            if (newFilePath == null)
            {
                newFilePath = StudioPathInfoManager.DefaultUserHomeDirectory + "Untitled.ldr";
            }
            // Both checks ignore case; a path ending in neither .ldr nor .mpd gets ".ldr"
            // appended, so "car" becomes "car.ldr".
            if (!newFilePath.ToLower().EndsWith(".ldr") && !newFilePath.ToLower().EndsWith(".mpd"))
            {
                newFilePath += ".ldr";
            }

            try
            {
                LDrawFile ldrawFile = new LDrawFile(loadedFile);
                bool isStudioMeta = false;

                if (newFilePath.ToLower().EndsWith(".mpd"))
                {
                    // Submodel file names not ending in .ldr are renamed for the write by
                    // appending ".ldr", and the map holds new name to old name. For example,
                    // "wheel" is written as "wheel.ldr" and renamed back afterwards.
                    Dictionary<string, string> submodelExtPairList = new Dictionary<string, string>();

                    List<LDrawModel> submodelList = new List<LDrawModel>();
                    submodelList.AddRange(loadedFile.SubModels);
                    for (int i = 1; i < submodelList.Count; i++)
                    {
                        if (!submodelList[i].FileName.EndsWith(".ldr"))
                        {
                            string newName = submodelList[i].FileName + ".ldr";
                            submodelExtPairList.Add(newName, submodelList[i].FileName);
                            renameModel(submodelList[i], newName);
                        }
                    }

                    try
                    {
                        for (int i = 0; i < loadedFile.SubModels.Count; i++)
                        {
                            if (i == 0)
                            {
                                File.WriteAllText(newFilePath, loadedFile.SubModels[0].write(isStudioMeta));
                            }
                            else
                            {
                                // The submodel's path is formed by putting its file name in place
                                // of the main file's name, so with "/x/car.mpd" the submodel
                                // "wheel.ldr" goes to "/x/wheel.ldr".
                                string subModelFilePath = newFilePath.Replace(LDrawPathLibrary.extractFileNameFromPath(newFilePath), loadedFile.SubModels[i].FileName);
                                File.WriteAllText(subModelFilePath, loadedFile.SubModels[i].write(isStudioMeta));
                            }
                        }
                    }
                    finally
                    {
                        // In a finally block, so the temporary names are restored even when a
                        // write throws; the same copy of the list is used so the indexes match the
                        // renames above.
                        for (int i = 1; i < submodelList.Count; i++)
                        {
                            if (submodelExtPairList.ContainsKey(submodelList[i].FileName))
                                renameModel(submodelList[i], submodelExtPairList[submodelList[i].FileName]);
                        }
                    }
                }
                else
                {
                    // The .ldr branch writes from a copy of the loaded file made by the LDrawFile
                    // copy constructor, not from loadedFile itself.
                    File.WriteAllText(newFilePath, ldrawFile.write(isStudioMeta, true));
                }
                Preferences.Instance.RecentlyOpenedModels.addModel(newFilePath, true);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                OkayWindow.Instantiate("Fail to export this model.", "Export");
            }
        }
    }

    /// <summary>
    /// Writes a parts list of the active model, or of targetModel when given, as CSV or as TSV when
    /// the path ends in .tsv. There is one row per distinct part key, then a blank row and a totals
    /// row. The totals count only BrickLink-backed items, and " +a" marks a weight sum that is
    /// missing some weights.
    /// </summary>
    public void exportPartsListToLocalFileSystemAsCSV(string newFilePath, LDrawModel targetModel = null)
    {
        if (loadedFile == null)
        {
            return;
        }

        if (newFilePath == null)
        {
            newFilePath = StudioPathInfoManager.DefaultUserHomeDirectory + "Untitled.csv";
        }
        // A path ending in neither .csv nor .tsv gets ".csv" appended; the separator is then
        // chosen from the final extension.
        if (!newFilePath.ToLower().EndsWith(".csv") && !newFilePath.ToLower().EndsWith(".tsv"))
        {
            newFilePath += ".csv";
        }

        string separateString = ",";

        if (newFilePath.ToLower().EndsWith(".tsv"))
        {
            separateString = "\t";
        }

        List<LDrawPart> plainPartList = ModelInfoWindow.partsoutModel(targetModel == null ? loadedFile.ActiveModel : targetModel);
        // Quantities are counted on the full list before it is deduplicated below, so each
        // distinct part keeps its total count.
        var partCountDic = ModelInfoWindow.calculateQtyOfPart(plainPartList);

        // The HashSet relies on LDrawPart's equality to merge duplicates, then the list is sorted
        // by part name.
        var rawPartsSet = new HashSet<LDrawPart>(plainPartList);
        plainPartList = new List<LDrawPart>(rawPartsSet);

        plainPartList.Sort((x, y) => string.Compare(x.PartName, y.PartName));

        var sb = new System.Text.StringBuilder();
        if (separateString == ",")
        {
            // Ten columns; every row below writes the same ten fields in this order.
            sb.Append("BLItemNo,ElementId,LdrawId,PartName,BLColorId,LDrawColorId,ColorName,ColorCategory,Qty,Weight" + '\n');
        }
        else
        {
            sb.Append("BLItemNo\tElementId\tLdrawId\tPartName\tBLColorId\tLDrawColorId\tColorName\tColorCategory\tQty\tWeight" + '\n');
        }
        float weightSum = 0;
        bool weightNotKnown = false;
        int totalQty = 0;

        foreach (LDrawPart part in plainPartList)
        {
            int qty = 0;
            if (!partCountDic.TryGetValue(part, out qty))
            {
                // A part with no count in partCountDic is left out of the output entirely.
                continue;
            }

            if (part.Model.IsBLItem)
            {
                // The key joins model name and BrickLink colour id with an underscore, for example
                // "abc" and 5 give "abc_5".
                string key = part.Model.ModelName + "_" + part.LDrawColor.BLColorID;
                ElementInfo elemInfo = null;
                if (!PartIdInfoManager.Instance.blItemToElementInfoDic.TryGetValue(key, out elemInfo))
                {
                    // When the element table has no entry, a new ElementInfo is built that carries
                    // only the unit weight as text, so the ElementId column is empty. A weight of
                    // 0 marks the total as incomplete.
                    double unitWeight = BLBrickMetaInfoManager.Instacne.getBLBrickWeightInfo(part.Model.ModelName);
                    elemInfo = new ElementInfo();
                    elemInfo.weight = "" + unitWeight;

                    if (unitWeight == 0)
                    {
                        weightNotKnown = true;
                    }
                }

                sb.Append(part.Model.ModelName)
                    .Append(separateString)
                    .Append(elemInfo.elementId)
                    .Append(separateString)
                    .Append(part.Model.ModelName)
                    .Append(separateString)
                    .Append(part.Model.Description)
                    .Append(separateString)
                    .Append(part.LDrawColor.BLColorID)
                    .Append(separateString)
                    .Append(part.ColorCode)
                    .Append(separateString)
                    .Append(part.LDrawColor.ColorName)
                    .Append(separateString)
                    .Append(part.LDrawColor.CategoryName)
                    .Append(separateString)
                    .Append(qty)
                    .Append(separateString)
                    .Append(elemInfo.weight);

                // The weight text is parsed and multiplied by the quantity; a row with weight
                // "1.5" and qty 3 adds 4.5 to the total.
                if (elemInfo.weight != null)
                    weightSum += float.Parse(elemInfo.weight) * qty;
                else
                    weightNotKnown = true;

                totalQty += qty;
            }
            else
            {
                // Non-BrickLink parts leave the BrickLink item, element and colour columns empty
                // and always mark the total weight as incomplete; their quantity is not added to
                // totalQty.
                sb.Append(separateString)
                    .Append(string.Empty)
                    .Append(separateString)
                    .Append(part.Model.ModelName)
                    .Append(separateString)
                    .Append(part.Model.Description)
                    .Append(separateString)
                    .Append(separateString)
                    .Append(part.ColorCode)
                    .Append(separateString)
                    .Append(part.LDrawColor.ColorName)
                    .Append(separateString)
                    .Append(part.LDrawColor.CategoryName)
                    .Append(separateString)
                    .Append(qty)
                    .Append(separateString)
                    .Append(string.Empty);

                weightNotKnown = true;
            }

            sb.Append('\n');
        }
        // For CSV, three rows end the file: an empty row, a header and a values row. With totals 5
        // and 5.5 and one unknown weight, the values row is "5,5.5 +a,,,,,,,,".
        if (separateString == ",")
        {
            sb.Append(",,,,,,,,,\n");

            sb.Append("Total qty,Total Weight,,,,,,,,\n");
            sb.Append(totalQty).Append(",")
                .Append(weightSum).Append(weightNotKnown ? " +a" : string.Empty)
                .Append(",,,,,,,,\n");
        }
        else
        {
            // The TSV rows are built from the CSV text with every comma replaced by a tab.
            sb.Append(",,,,,,,,,\n".Replace(",", separateString));

            sb.Append("Total qty,Total Weight,,,,,,,,\n".Replace(",", separateString));
            sb.Append((totalQty + "," + weightSum + (weightNotKnown ? " +a" : string.Empty) + ",,,,,,,,\n").Replace(",", separateString));
        }

        try
        {
            // Write errors are swallowed, so a failed export gives no message.
            File.WriteAllText(newFilePath, sb.ToString());
        }
        catch
        {

        }
    }

    /// <summary>
    /// Coroutine that prunes unused submodels and exports the loaded model to a .dae file,
    /// appending the extension when missing. It ends at once when there is no loaded file or the
    /// exporter cannot be created.
    /// </summary>
    public IEnumerator exportModelToLocalFileSystemAsCollada(string newFilePath)
    {
        if (loadedFile == null)
        {
            yield break;
        }

        // remove garbage subModel
        if (loadedFile.SubModels.Count > 0)
            removeGabageSubModels();

        if (newFilePath == null)
        {
            newFilePath = StudioPathInfoManager.DefaultUserHomeDirectory + "Untitled.dae";
        }
        if (!newFilePath.ToLower().EndsWith(".dae"))
        {
            newFilePath += ".dae";
        }

        ColladaExporter exporter = ColladaExporter.Instantiate(newFilePath, loadedFile, false, null, true);
        if (exporter == null)
        {
            yield break;
        }
        exporter.IsForEyeSight = false;

        // Yields the exporter's own enumerator, leaving it to the coroutine runner to step through
        // it.
        yield return exporter.DoExport();
    }

    /// <summary>
    /// Exports the given file with the supplied geometry and camera info. Unlike the overload above
    /// it steps the inner enumerator by hand and re-yields each value, so a caller driving MoveNext
    /// directly still sees every inner step.
    /// </summary>
    public IEnumerator exportModelAsCollada_Eyesight(string daeFilePath, LDrawFile ldrawFile, byte[] geometryData, TELBEVEXRendererConfig conf, TELBEVEXCameraInfo cameraInfo, bool isImmediate)
    {
        ColladaExporter exporter = ColladaExporter.Instantiate(daeFilePath, ldrawFile, true, conf, isImmediate);
        if (exporter == null)
        {
            yield break;
        }

        IEnumerator subCoroutine = exporter.DoExport(geometryData, cameraInfo);
        while (subCoroutine.MoveNext())
        {
            yield return subCoroutine.Current;
        }
    }

    /// <summary>
    /// Like the overload above but always immediate; the result bytes reach callback through a
    /// wrapper that tolerates a null callback.
    /// </summary>
    public IEnumerator exportModelAsCollada_Eyesight(string daeFilePath, LDrawFile ldrawFile, byte[] geometryData, TELBEVEXRendererConfig conf, TELBEVEXCameraInfo cameraInfo, BytesDelegate callback)
    {
        ColladaExporter exporter = ColladaExporter.Instantiate(daeFilePath, ldrawFile, true, conf, true);
        if (exporter == null)
        {
            yield break;
        }

        yield return exporter.DoExport(geometryData, cameraInfo, (byte[] data) =>
        {
            if (callback != null)
                callback(data);
        });
    }

    /// <summary>
    /// Exports only material and geometry of the loaded model and hands the bytes to callback. Here
    /// the callback is called without a null check.
    /// </summary>
    public IEnumerator exportModelGeometryAsCollada_Eyesight(string filePath, TELBEVEXRendererConfig conf, BytesDelegate callback)
    {
        if (loadedFile == null)
        {
            yield break;
        }

        if (loadedFile.SubModels.Count > 0)
            removeGabageSubModels();

        ColladaExporter exporter = ColladaExporter.Instantiate(filePath, loadedFile, true, conf, true);
        if (exporter == null)
        {
            yield break;
        }

        yield return exporter.DoExportMaterialAndGeometryOnly((byte[] data) =>
        {
            callback(data);
        });
    }

    /// <summary>
    /// Coroutine that registers the exporter in the tracking collections, makes sure povPath ends
    /// in .pov (ignoring case; "scene" becomes "scene.pov") and then steps through doPovExport,
    /// re-yielding each value. Nothing happens for a null file.
    /// </summary>
    public IEnumerator exportPOVModelToLocalFileSystem(PovExporter povExporter, LDrawFile ldrawFile, bool isImmediate)
    {
        PovConfig povConf = povExporter.conf;

        if (ldrawFile != null)
        {
            string ext = ".pov";

            // Pruning works on loadedFile even when ldrawFile is a different file; it runs only
            // when ldrawFile has any submodels.
            if (ldrawFile.SubModels.Count > 0)
                removeGabageSubModels();

            if (isImmediate) povCreating = povExporter;

            // Dictionary.Add throws if this exporter is already registered, so each exporter can
            // be started only once before finalizePovExport removes it.
            povExporters.Add(povExporter);
            povExportTargetFiles.Add(povExporter, povConf.filePath);
            PovExporter.log(PovExporter.LogType.Test, "new pov exporter added = " + povExporters.Count);

            if (!povConf.povPath.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
            {
                povConf.povPath += ext;
            }

            IEnumerator subCoroutine = povExporter.doPovExport(ldrawFile);
            while (subCoroutine.MoveNext())
            {
                yield return subCoroutine.Current;
            }
        }
    }

    /// <summary>
    /// Same registration as the POV export, but the suffix is whatever conf.ImageFormat holds,
    /// appended to filePath when missing (ignoring case), before stepping through doImageExport.
    /// </summary>
    public IEnumerator exportImageToLocalFileSystem(PovExporter povExporter, LDrawFile ldrawFile, bool isImmediate)
    {
        PovConfig povConf = povExporter.conf;

        if (ldrawFile != null)
        {
            string ext = povConf.ImageFormat;

            if (ldrawFile.SubModels.Count > 0)
                removeGabageSubModels();

            if (isImmediate) povCreating = povExporter;

            povExporters.Add(povExporter);
            // Recorded before the suffix is appended below, so the stored path can differ from the
            // final conf.filePath.
            povExportTargetFiles.Add(povExporter, povConf.filePath);
            PovExporter.log(PovExporter.LogType.Test, "new pov exporter added = " + povExporters.Count);

            if (!povConf.filePath.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
            {
                povConf.filePath += ext;
            }

            IEnumerator subCoroutine = povExporter.doImageExport(ldrawFile);
            while (subCoroutine.MoveNext())
            {
                yield return subCoroutine.Current;
            }
        }
    }

    /// <summary>
    /// Keeps only the submodels reachable from the main model. It does a breadth-first walk from
    /// SubModels[0] through parts whose model is saved as a submodel, and then replaces the file's
    /// list with the visited set. A submodel no part leads to, such as one whose last instance was
    /// deleted, is dropped.
    /// </summary>
    public void removeGabageSubModels()
    {
        if (loadedFile == null)
        {
            return;
        }

        if (loadedFile.SubModels.Count == 0)
        {
            return;
        }

        Queue<LDrawModel> searchQueue = new Queue<LDrawModel>();
        HashSet<LDrawModel> retSet = new HashSet<LDrawModel>();

        searchQueue.Enqueue(loadedFile.SubModels[0]);

        while (searchQueue.Count != 0)
        {
            LDrawModel curModel = searchQueue.Dequeue();

            retSet.Add(curModel);

            if (curModel.SubLDrawPartsList != null)
            {
                foreach (LDrawPart subPart in curModel.SubLDrawPartsList)
                {
                    // Only models saved as submodels are followed; ordinary library parts never
                    // enter the set. Both the visited set and the queue are checked, so a model
                    // used many times is visited once.
                    if (subPart.Model.IsSavedAsSubModel && !retSet.Contains(subPart.Model))
                    {
                        if (!searchQueue.Contains(subPart.Model))
                            searchQueue.Enqueue(subPart.Model);
                    }
                }
            }
        }
        // The list is rebuilt from a HashSet, so no order of the models is guaranteed by this
        // method.
        loadedFile.SubModels.Clear();
        loadedFile.SubModels.AddRange(retSet);
    }

    /// <summary>
    /// Gives one part its own copy of its current model: a new model is built from the old one, the
    /// part is relinked to it, and the copy is added to the target file and marked modified. Other
    /// parts using the old model are not touched.
    /// </summary>
    public LDrawModel unlinkFromSubModel(LDrawFile targetFile, LDrawPart part)
    {
        //1. create a new submodel
        LDrawModel newModel = new LDrawModel(targetFile, part.Model);

        //2. re-assign the submodel for this part
        linkAPartToSubModel(part, newModel);

        targetFile.addSubModel(newModel, true);

        newModel.notifyModified();
        return newModel;
    }

    /// <summary>
    /// Relinks each selected part to mainModel, even when its submodel is not identical. First it
    /// tries to find a rigid transform that lays that submodel's parts onto mainModel's by
    /// position. If none fits, it falls back to matching one pair of representative parts. Each
    /// part's transform is then corrected so it stays where it was in the world.
    /// </summary>
    public void forceLinkSubModels(LDrawFile targetFile, LDrawModel mainModel, List<LDrawPart> partList)
    {
        Dictionary<LDrawPart, Matrix4x4> modificationDic = new Dictionary<LDrawPart, Matrix4x4>();

        Dictionary<string, List<LDrawPart>> plainHierarchyDic = new Dictionary<string, List<LDrawPart>>();
        Dictionary<string, List<LDrawPart>> mainHierarchyDic = new Dictionary<string, List<LDrawPart>>();

        List<LDrawPart> tempHierarchyList = new List<LDrawPart>();
        List<LDrawPart> mainHierarchyList = new List<LDrawPart>();

        List<LDrawPart> mainList, tempList;

        // Groups mainModel's parts by generateKey, so parts of the same kind can be looked up
        // quickly below.
        foreach (LDrawPart part in mainModel.SubLDrawPartsList)
        {
            string key = part.generateKey();

            if (!mainHierarchyDic.TryGetValue(key, out mainList))
            {
                mainList = new List<LDrawPart>();
                mainHierarchyDic.Add(key, mainList);
            }
            mainList.Add(part);
        }

        mainHierarchyList.AddRange(mainModel.SubLDrawPartsList);

        // Orders by x, then y, then z, each compared with a 0.01 tolerance, and finally by part
        // name. Two lists built from the same layout therefore line up element by element.
        mainHierarchyList.Sort((x, y) =>
            {
                int ret = Vertex.FastCompare(x.Position.x, y.Position.x, 0.01f);
                if (ret != 0)
                    return ret;

                ret = Vertex.FastCompare(x.Position.y, y.Position.y, 0.01f);
                if (ret != 0)
                    return ret;

                ret = Vertex.FastCompare(x.Position.z, y.Position.z, 0.01f);
                if (ret != 0)
                    return ret;

                return x.PartName.CompareTo(y.PartName);
            });

        foreach (LDrawPart subPart in partList)
        {
            // Parts already using mainModel need no relinking.
            if (subPart.Model == mainModel)
                continue;

            plainHierarchyDic.Clear();

            foreach (LDrawPart part in subPart.Model.SubLDrawPartsList)
            {
                string key = part.generateKey();

                if (!plainHierarchyDic.TryGetValue(key, out tempList))
                {
                    tempList = new List<LDrawPart>();
                    plainHierarchyDic.Add(key, tempList);
                }
                tempList.Add(part);
            }

            string minKey = null;
            string minSubKey = null;
            int minCnt = int.MaxValue;

            // Picks the key with the fewest parts among those the main model also holds. minSubKey
            // keeps the previous candidate, giving a second key to try as the direction reference
            // when the first has no second part far enough away.
            foreach (KeyValuePair<string, List<LDrawPart>> pair in plainHierarchyDic)
            {
                if (minCnt >= pair.Value.Count && mainHierarchyDic.ContainsKey(pair.Key))
                {
                    minSubKey = minKey;
                    minCnt = pair.Value.Count;
                    minKey = pair.Key;
                }
            }

            // referencePart is the first mainModel part under the chosen key. The search below
            // looks for a second part more than 1 unit away to give a direction; first under the
            // same key, then under minSubKey.
            LDrawPart referencePart = mainHierarchyDic[minKey][0];
            LDrawPart referenceSubPart = null;

            tempList = mainHierarchyDic[minKey];
            for (int i = 1; i < tempList.Count; i++)
            {
                if ((tempList[i].Position - referencePart.Position).magnitude > 1f)
                {
                    referenceSubPart = tempList[i];
                    // When the second part is found under the same key, minSubKey is set to
                    // minKey, so the pair search below takes both parts from the same list.
                    minSubKey = minKey;
                    break;
                }
            }

            if (referenceSubPart == null && minSubKey != null)
            {
                tempList = mainHierarchyDic[minSubKey];
                for (int i = 0; i < tempList.Count; i++)
                {
                    if ((tempList[i].Position - referencePart.Position).magnitude > 1f)
                    {
                        referenceSubPart = tempList[i];
                        break;
                    }
                }
            }

            bool possibleArrangement = true;
            Matrix4x4 sourceMatrix = Matrix4x4.identity;

            // Without a second reference part there is no direction to match, and the fallback
            // transform below is used.
            if (referenceSubPart != null)
            {
                foreach (LDrawPart srcPart in plainHierarchyDic[minKey])
                {
                    foreach (LDrawPart trgPart in plainHierarchyDic[minSubKey])
                    {
                        if (srcPart == trgPart)
                            continue;

                        // Pairs of parts within 1 unit of each other give no usable direction and
                        // are skipped.
                        if ((trgPart.Position - srcPart.Position).magnitude <= 1f)
                            continue;

                        tempHierarchyList.Clear();

                        possibleArrangement = true;

                        // First guess: the transform that puts srcPart exactly onto referencePart,
                        // since sourceMatrix * src = reference.
                        sourceMatrix = referencePart.TransformMatrix * srcPart.TransformMatrix.inverse;

                        // Both directions lose their y component, so the correction below turns
                        // only about the vertical axis and does not tilt the model.
                        Vector3 targetDir = referencePart.Position - referenceSubPart.Position;
                        targetDir.y = 0;
                        Vector3 sourceDir = sourceMatrix.MultiplyVector(srcPart.Position - trgPart.Position);
                        sourceDir.y = 0;

                        // Rotates the guess so that the src-to-trg direction points like the
                        // reference direction, keeping the translation column for now.
                        sourceMatrix = Matrix4x4.TRS(sourceMatrix.GetColumn(3),
                            Quaternion.FromToRotation(sourceDir, targetDir) * sourceMatrix.rotation,
                            Vector3.one);

                        // Moves the rotated transform so that srcPart's position lands on
                        // referencePart's position again.
                        sourceMatrix = Matrix4x4.TRS((Vector3)sourceMatrix.GetColumn(3) + (referencePart.Position - sourceMatrix.MultiplyPoint3x4(srcPart.Position)),
                            sourceMatrix.rotation,
                            Vector3.one);

                        // Copies of the submodel's parts are transformed, so the candidate is
                        // tested without touching the real parts.
                        foreach (LDrawPart part in subPart.Model.SubLDrawPartsList)
                        {
                            LDrawPart copyPart = new LDrawPart(part, false);
                            copyPart.TransformMatrix = sourceMatrix * copyPart.TransformMatrix;
                            tempHierarchyList.Add(copyPart);
                        }

                        tempHierarchyList.Sort((x, y) =>
                        {
                            int ret = Vertex.FastCompare(x.Position.x, y.Position.x, 0.01f);
                            if (ret != 0)
                                return ret;

                            ret = Vertex.FastCompare(x.Position.y, y.Position.y, 0.01f);
                            if (ret != 0)
                                return ret;

                            ret = Vertex.FastCompare(x.Position.z, y.Position.z, 0.01f);
                            if (ret != 0)
                                return ret;

                            return x.PartName.CompareTo(y.PartName);
                        });

                        // Compares element by element up to the shorter list and rejects the
                        // candidate at the first pair more than 1 unit apart; only positions count
                        // here, not keys or rotations.
                        for (int i = 0; i < tempHierarchyList.Count && i < mainHierarchyList.Count; i++)
                        {
                            string hierarchyKey = tempHierarchyList[i].generateKey();
                            string mainKey = mainHierarchyList[i].generateKey();

                            if ((tempHierarchyList[i].Position - mainHierarchyList[i].Position).magnitude > 1f)
                            {
                                Debug.Log("Position is different: " + tempHierarchyList[i].Position + ", " + mainHierarchyList[i].Position);
                                possibleArrangement = false;
                                break;
                            }
                        }

                        if (possibleArrangement)
                        {
                            // The first candidate that fits is used, and both loops stop.
                            modificationDic.Add(subPart, sourceMatrix);
                            break;
                        }
                    }

                    if (possibleArrangement)
                    {
                        break;
                    }
                }
            }
            // When no candidate fit, the plain transform from the first part under minKey to
            // referencePart is used, so every selected part is relinked anyway.
            if (!modificationDic.ContainsKey(subPart))
            {
                sourceMatrix = referencePart.TransformMatrix * plainHierarchyDic[minKey][0].TransformMatrix.inverse;
                modificationDic.Add(subPart, sourceMatrix);
            }
        }

        foreach (KeyValuePair<LDrawPart, Matrix4x4> pair in modificationDic)
        {
            linkAPartToSubModel(pair.Key, mainModel);
            // With S mapping the old submodel's frame into mainModel's, multiplying the part's
            // transform by S inverse gives T·S⁻¹·(S·x) = T·x, so each brick stays where it was in
            // the world.
            pair.Key.TransformMatrix = pair.Key.TransformMatrix * pair.Value.inverse;
        }
        loadedFile.IsModified = true;
    }

    /// <summary>
    /// Relinks the selected parts to the submodel of the part whose model has the most instances.
    /// It does so only if every other selected submodel is an exact rigid copy of it. Returns -1
    /// for fewer than two parts, -2 when all share one model, -3 when part kinds or counts differ,
    /// 0 when no arrangement fits, and 1 on success. Nothing changes unless every selected part
    /// matches.
    /// </summary>
    public int linkSubModels(LDrawFile targetFile, List<LDrawPart> partList)
    {
        if (partList.Count < 2)
            return -1;

        //1. get max part
        LDrawPart maxPart = partList[0];
        bool allSameSubModel = true;
        for (int i = 1; i < partList.Count; i++)
        {
            if (maxPart.Model != partList[i].Model)
                allSameSubModel = false;

            // Takes the part whose model has the most assigned parts; on a tie the earlier part
            // stays, since the comparison is strict.
            if (maxPart.Model.AssignedParts.Count < partList[i].Model.AssignedParts.Count)
            {
                maxPart = partList[i];
            }
        }

        if (allSameSubModel)
            return -2;


        //2. check same
        Dictionary<LDrawPart, Matrix4x4> modificationDic = new Dictionary<LDrawPart, Matrix4x4>();

        Dictionary<string, List<LDrawPart>> hierarchyPartDic = new Dictionary<string, List<LDrawPart>>();
        Dictionary<string, List<LDrawPart>> maxHierarchyPartDic = new Dictionary<string, List<LDrawPart>>();

        List<LDrawPart> tempHierarchyList = new List<LDrawPart>();
        List<LDrawPart> maxHierarchyList = new List<LDrawPart>();

        foreach (LDrawPart part in maxPart.Model.SubLDrawPartsList)
        {
            string key = part.generateKey();

            List<LDrawPart> tempList;
            if (!maxHierarchyPartDic.TryGetValue(key, out tempList))
            {
                tempList = new List<LDrawPart>();
                maxHierarchyPartDic.Add(key, tempList);
            }
            tempList.Add(part);
        }

        maxHierarchyList.AddRange(maxPart.Model.SubLDrawPartsList);
        maxHierarchyList.Sort((x, y) =>
        {
            int ret = Vertex.FastCompare(x.Position.x, y.Position.x, 0.01f);
            if (ret != 0)
                return ret;

            ret = Vertex.FastCompare(x.Position.y, y.Position.y, 0.01f);
            if (ret != 0)
                return ret;

            ret = Vertex.FastCompare(x.Position.z, y.Position.z, 0.01f);
            if (ret != 0)
                return ret;

            return x.PartName.CompareTo(y.PartName);
        });

        bool canAllTransform = true;

        foreach (LDrawPart seletedPart in partList)
        {
            if (seletedPart.Model == maxPart.Model)
                continue;

            hierarchyPartDic.Clear();
            foreach (LDrawPart subPart in seletedPart.Model.SubLDrawPartsList)
            {
                string key = subPart.generateKey();

                List<LDrawPart> tempList;
                if (!hierarchyPartDic.TryGetValue(key, out tempList))
                {
                    tempList = new List<LDrawPart>();
                    hierarchyPartDic.Add(key, tempList);
                }
                tempList.Add(subPart);
            }

            // The number of distinct part kinds must match before the counts per kind are checked.
            if (hierarchyPartDic.Count != maxHierarchyPartDic.Count)
                return -3;

            string representKey = null;
            int minCnt = int.MaxValue;

            foreach (KeyValuePair<string, List<LDrawPart>> pair in hierarchyPartDic)
            {
                List<LDrawPart> tempList;
                // Every kind must exist in the target model with the same count. With equal kind
                // counts this makes both models hold the same multiset of keys, so the sorted
                // lists below have equal length and can be indexed together.
                if (!maxHierarchyPartDic.TryGetValue(pair.Key, out tempList)
                    || pair.Value.Count != tempList.Count)
                {
                    return -3; //fail
                }

                // representKey is the kind with the fewest parts, so the fewest candidate
                // placements are tried below.
                if (minCnt > pair.Value.Count)
                {
                    minCnt = pair.Value.Count;
                    representKey = pair.Key;
                }
            }

            bool possibleArragenment = true;
            Matrix4x4 sourceMatrix = Matrix4x4.identity;

            LDrawPart representSrcPart = hierarchyPartDic[representKey][0];
            // Each target part of that kind is tried as the image of the selected model's first
            // part of that kind; sourceMatrix * src = target.
            foreach (LDrawPart representTrgPart in maxHierarchyPartDic[representKey])
            {
                tempHierarchyList.Clear();

                possibleArragenment = true;

                sourceMatrix = representTrgPart.TransformMatrix * representSrcPart.TransformMatrix.inverse;

                foreach (LDrawPart part in seletedPart.Model.SubLDrawPartsList)
                {
                    LDrawPart copyPart = new LDrawPart(part, false);
                    copyPart.TransformMatrix = sourceMatrix * copyPart.TransformMatrix;
                    tempHierarchyList.Add(copyPart);
                }

                tempHierarchyList.Sort((x, y) =>
                {
                    int ret = Vertex.FastCompare(x.Position.x, y.Position.x, 0.01f);
                    if (ret != 0)
                        return ret;

                    ret = Vertex.FastCompare(x.Position.y, y.Position.y, 0.01f);
                    if (ret != 0)
                        return ret;

                    ret = Vertex.FastCompare(x.Position.z, y.Position.z, 0.01f);
                    if (ret != 0)
                        return ret;

                    return x.PartName.CompareTo(y.PartName);
                });

                // After sorting, the i-th copies must agree in key and model, lie within 1 unit,
                // and differ by at most 0.1 in Euler angles; the first mismatch rejects the
                // candidate.
                for (int i = 0; i < tempHierarchyList.Count; i++)
                {
                    var hierarchyKey = tempHierarchyList[i].generateKey();
                    var mainKey = maxHierarchyList[i].generateKey();
                    if (!hierarchyKey.Equals(mainKey))
                    {
                        possibleArragenment = false;
                        break;
                    }
                    else if (tempHierarchyList[i].Model != maxHierarchyList[i].Model)
                    {
                        possibleArragenment = false;
                        break;
                    }
                    else if ((tempHierarchyList[i].Position - maxHierarchyList[i].Position).magnitude > 1f)
                    {
                        possibleArragenment = false;
                        break;
                    }
                    else if ((tempHierarchyList[i].Rotation.eulerAngles - maxHierarchyList[i].Rotation.eulerAngles).magnitude > 0.1f)
                    {
                        possibleArragenment = false;
                        break;
                    }
                }

                if (possibleArragenment)
                {
                    modificationDic.Add(seletedPart, sourceMatrix);
                    break;
                }
            }

            // One non-matching submodel stops the loop, and nothing is relinked.
            if (!possibleArragenment)
            {
                Debug.Log("Selected submodels are not identical: " + seletedPart.PartName + "<>" + maxPart.PartName);
                canAllTransform = false;
                break;
            }
        }

        //3. apply modification
        if (canAllTransform)
        {
            foreach (KeyValuePair<LDrawPart, Matrix4x4> pair in modificationDic)
            {
                linkAPartToSubModel(pair.Key, maxPart.Model);

                // The same correction as in forceLinkSubModels, so each relinked part keeps its
                // world placement.
                pair.Key.TransformMatrix = pair.Key.TransformMatrix * pair.Value.inverse;
            }

            loadedFile.IsModified = true;
        }
        else
        {
            return 0;
        }

        return 1;
    }

    /// <summary>
    /// Moves a part from its current model to newSubModel. The part is released by its old model,
    /// renamed to the new model's file name, then assigned, and the new model is notified as both
    /// modified and renamed.
    /// </summary>
    public void linkAPartToSubModel(LDrawPart part, LDrawModel newSubModel)
    {
        if (part.Model != null)
        {
            part.Model.deassignePart(part);
        }

        part.PartName = newSubModel.FileName;
        part.Model = newSubModel;
        newSubModel.assignPart(part);
        newSubModel.notifyModified();
        newSubModel.notifyRenamed();
    }

    /// <summary>
    /// Wraps the selected parts in a new submodel of the loaded file. The new instance is placed in
    /// the earliest step that holds any of them and selected afterwards. The steps that became
    /// empty are returned through emptyStepList.
    /// </summary>
    public LDrawPart createSubmodel(List<LDrawPart> partList, out ICollection<LDrawStep> emptyStepList)
    {
        LDrawStep containingStep = null;
        int containingIndex = -1;

        // Keeps the step with the lowest index among the parts' steps; for parts in steps 3, 1 and
        // 5 the step at index 1 wins.
        foreach (LDrawPart part in partList)
        {
            if (containingIndex == -1)
            {
                containingStep = part.ParentStep;
                containingIndex = containingStep.ParentModel.Steps.IndexOf(containingStep);
            }
            else
            {
                int currentIndex = part.ParentStep.ParentModel.Steps.IndexOf(part.ParentStep);
                if (currentIndex < containingIndex)
                {
                    containingStep = part.ParentStep;
                    containingIndex = currentIndex;
                }
            }
        }

        LDrawPart newSubModel = createSubmodel(loadedFile, containingStep, loadedFile.newSubModelName(), partList, out emptyStepList);

        SelectionManager.Instance.clearSelection();
        SelectionManager.Instance.addToSelection(newSubModel, false);

        return newSubModel;
    }

    /// <summary>
    /// Builds a new model named newSubModelName from the parts. Each source step gets a step of its
    /// own that keeps its description, and the parts move into it with transforms relative to the
    /// new instance. The parts leave the target file, and one new part for the model is added to
    /// parentStep. Returns null, with an empty set, when the file, its active model or the part
    /// list is missing.
    /// </summary>
    public LDrawPart createSubmodel(LDrawFile targetFile, LDrawStep parentStep, string newSubModelName, List<LDrawPart> partList, out ICollection<LDrawStep> emptySteps)
    {
        emptySteps = new HashSet<LDrawStep>();

        if (targetFile == null)
            return null;

        if (targetFile.ActiveModel == null)
            return null;

        if (partList == null || partList.Count == 0)
            return null;

        // Hidden parts are shown first, so the hidden-part registry no longer lists parts that are
        // about to move into the new model.
        showBricks(partList);

        Dictionary<LDrawStep, List<LDrawPart>> mapStepToPartList = new Dictionary<LDrawStep, List<LDrawPart>>();
        List<LDrawStep> stepList = new List<LDrawStep>();

        // Groups the parts by their step, keeping the order in which the steps are first met.
        foreach (LDrawPart part in partList)
        {
            if (!stepList.Contains(part.ParentStep))
            {
                stepList.Add(part.ParentStep);
                mapStepToPartList.Add(part.ParentStep, new List<LDrawPart>());
            }
            mapStepToPartList[part.ParentStep].Add(part);
        }

        LDrawPart newPart = new LDrawPart();
        newPart.PartName = newSubModelName;

        LDrawModel newModel = new LDrawModel();
        newModel.ModelName = newSubModelName;
        newModel.ldrawModelName = newSubModelName;
        newModel.Description = newSubModelName;
        newModel.FileName = newSubModelName;
        newModel.ModelNameWOExt = newSubModelName;

        newModel.IsSubModel = true;
        newModel.IsParsed = true;

        // The instance origin is the average part position with y replaced by the largest y of any
        // part's right-bottom-far corner, snapped to the medium grid. For parts at x 0 and 40 the
        // origin x is 20 before snapping.
        Vector3 newPosition = Vector3.zero;
        float maxY = float.MinValue;

        foreach (LDrawPart part in partList)
        {
            if (part.getRightBottomFarCorner().y > maxY)
            {
                maxY = part.getRightBottomFarCorner().y;
            }
            newPosition += part.Position;
        }

        // Finds the rotation that snaps the first part's frame to the world axes. For up and then
        // right, the signed world axis with the largest absolute dot product is taken; maxDot
        // starts at -1, so the first axis always counts as a candidate.
        Quaternion toInitRot = Quaternion.identity;
        if (partList.Count > 0)
        {
            Quaternion rot = partList[0].Rotation;
            Vector3 up = rot * Vector3.up;
            Vector3 logicalUp = up;
            float maxDot = -1f;
            float dotValue = 0f;

            Vector3[] compareAxis = new Vector3[] { Vector3.up, Vector3.right, Vector3.forward };
            for (int i = 0; i < compareAxis.Length; i++)
            {
                dotValue = Vector3.Dot(up, compareAxis[i]);
                if (Mathf.Abs(dotValue) > maxDot)
                {
                    maxDot = Mathf.Abs(dotValue);
                    if (dotValue > 0)
                        logicalUp = compareAxis[i];
                    else logicalUp = compareAxis[i] * (-1);
                }
            }

            // An up vector of (0,-1,0) already lies on -Y, so this rotation is the identity in
            // that case.
            toInitRot = Quaternion.FromToRotation(up, logicalUp);

            Vector3 front = toInitRot * rot * Vector3.right;

            maxDot = -1f;
            for (int i = 0; i < compareAxis.Length; i++)
            {
                dotValue = Vector3.Dot(front, compareAxis[i]);
                if (Mathf.Abs(dotValue) > maxDot)
                {
                    maxDot = Mathf.Abs(dotValue);
                    if (dotValue > 0)
                        logicalUp = compareAxis[i];
                    else logicalUp = compareAxis[i] * (-1);
                }
            }

            // The right-vector correction is applied after the up correction, so both axes of the
            // first part end on world axes.
            toInitRot = Quaternion.FromToRotation(front, logicalUp) * toInitRot;
        }

        // partList is known to be non-empty here, so the division is safe.
        newPosition /= partList.Count;
        newPosition.y = maxY;
        newPosition = Extenstions.RoundToGridUnit(GridType.Medium, newPosition);

        // The instance carries the inverse rotation, so inside the new model the first part sits
        // close to axis-aligned while the instance keeps the original orientation in the world.
        Matrix4x4 submodelTransform = Matrix4x4.TRS(newPosition, Quaternion.Inverse(toInitRot), Vector3.one);
        Matrix4x4 subInverseTransform = submodelTransform.inverse;

        // unlink is false, so the removal does not drop submodels used by the parts being moved.
        foreach (LDrawStep removedStep in removeBricks(targetFile, partList, false))
        {
            emptySteps.Add(removedStep);
        }

        // parentStep receives the new instance below, so it must not be reported as empty.
        if (emptySteps.Contains(parentStep))
            emptySteps.Remove(parentStep);

        foreach (LDrawStep step in stepList)
        {
            LDrawStep newStep = new LDrawStep();
            newStep.Desc = step.Desc;
            foreach (LDrawPart part in mapStepToPartList[step])
            {
                newStep.addSubPrimitive(part);

                // Left-multiplying by the inverse instance transform makes instance · inverse · T
                // equal T, so each part keeps its world placement.
                part.TransformMatrix = subInverseTransform * part.TransformMatrix;
            }
            newModel.addStep(newStep);
        }

        newPart.Model = newModel;
        newPart.TransformMatrix = submodelTransform;

        addBrick(targetFile, parentStep, newPart);

        targetFile.IsModified = true;

        return newPart;
    }

    /// <summary>
    /// Parts out a submodel instance in the loaded file and selects all the parts that come out.
    /// For a recursive parts-out the returned steps are sorted by Index, because the recursion
    /// appends nested steps after the outer ones.
    /// </summary>
    public List<LDrawStep> partsOutSubmodel(LDrawPart originalPart, bool preserveSteps = true, bool clearSelection = true, bool recursivePartsout = false)
    {
        var generatedSteps = partsOutSubmodel(
            loadedFile, originalPart, preserveSteps, recursivePartsout);
        if (recursivePartsout)
        {
            generatedSteps.Sort((x, y) => x.Index - y.Index);
        }

        if (clearSelection) SelectionManager.Instance.clearSelection();
        // Gathers the parts of every generated step. When clearSelection is false they are added
        // to the existing selection.
        var subPartsList = new List<LDrawPart>(originalPart.Model.SubLDrawPartsList.Count);
        foreach (var step in generatedSteps)
        {
            foreach (var primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    subPartsList.Add(primitive as LDrawPart);
                }
            }
        }
        SelectionManager.Instance.addToSelection(subPartsList);
        return generatedSteps;
    }

    /// <summary>
    /// Replaces a submodel instance with copies of its model's content. With preserveSteps each
    /// step of the submodel becomes a new step inserted right after the instance's step. Otherwise
    /// only the copied parts are added to the instance's own step, and the returned steps are not
    /// placed in the model. With recursivePartsout, nested user-level submodels are parted out as
    /// well.
    /// </summary>
    public List<LDrawStep> partsOutSubmodel(LDrawFile targetFile, LDrawPart originalPart, bool preserveSteps = true, bool recursivePartsout = false)
    {
        LDrawModel parentModel = originalPart.ParentStep.ParentModel;
        LDrawStep containingStep = originalPart.ParentStep;

        // Read before the instance is removed; the step itself stays in place, so the index is
        // still valid.
        int nextIndex = parentModel.Steps.IndexOf(containingStep) + 1;

        //remove the submodel brick
        removeBrick(targetFile, originalPart, true);

        List<LDrawStep> generatedStepList = new List<LDrawStep>(parentModel.Steps.Count);

        if (preserveSteps)
        {
            foreach (LDrawStep subStep in originalPart.Model.Steps)
            {
                LDrawStep newStep = new LDrawStep(subStep);
                generatedStepList.Add(newStep);
                foreach (LDrawPrimitive primitive in newStep.SubPrimitives)
                {
                    if (primitive is LDrawPart)
                    {
                        ((LDrawPart)primitive).TransformMatrix = originalPart.TransformMatrix * ((LDrawPart)primitive).TransformMatrix;
                        ((LDrawPart)primitive).IsRemoved = false;
                        // Code 16 is LDraw's inherit-the-parent-colour code, so such parts take
                        // the instance's colour.
                        if (primitive.ColorCode == 16)
                        {
                            primitive.ColorCode = originalPart.ColorCode;
                        }
                    }
                    else if (!(primitive is LDrawComment))
                    {
                        // Non-part primitives other than comments get the instance transform
                        // applied, and comments are copied unchanged.
                        primitive.applyTransform(originalPart.TransformMatrix);
                        if (primitive.ColorCode == 16)
                        {
                            primitive.ColorCode = originalPart.ColorCode;
                        }
                    }
                }
            }

            // The steps are inserted as a block at consecutive indexes from nextIndex on.
            insertStep(targetFile, parentModel, nextIndex, generatedStepList);
        }
        else
        {
            foreach (LDrawStep subStep in originalPart.Model.Steps)
            {
                LDrawStep newStep = new LDrawStep(subStep);
                generatedStepList.Add(newStep);
                foreach (LDrawPrimitive primitive in newStep.SubPrimitives)
                {
                    if (primitive is LDrawPart)
                    {
                        ((LDrawPart)primitive).TransformMatrix = originalPart.TransformMatrix * ((LDrawPart)primitive).TransformMatrix;
                        ((LDrawPart)primitive).IsRemoved = false;
                        if (primitive.ColorCode == 16)
                        {
                            primitive.ColorCode = originalPart.ColorCode;
                        }
                        // In this mode only parts are moved; lines and other primitives of the
                        // copied steps are not added to the model.
                        addBrick(containingStep, primitive as LDrawPart);
                    }
                }
            }
        }

        if (recursivePartsout)
        {
            // The parts are gathered first because each recursive call removes the parts from the
            // generated steps, which would change the lists while they are being read.
            List<LDrawPart> subPartsList = new List<LDrawPart>(originalPart.Model.SubLDrawPartsList.Count);
            foreach (LDrawStep subStep in generatedStepList)
            {
                foreach (LDrawPrimitive primitive in subStep.SubPrimitives)
                {
                    if (primitive is LDrawPart)
                    {
                        subPartsList.Add(primitive as LDrawPart);
                    }
                }
            }
            foreach (LDrawPart subPart in subPartsList)
            {
                if (subPart.Model.IsUserLevelSubModel)
                {
                    generatedStepList.AddRange(partsOutSubmodel(targetFile, subPart, preserveSteps, recursivePartsout));
                }
            }
        }


        if (onNumOfSubmodelChanged != null) onNumOfSubmodelChanged();

        return generatedStepList;
    }

    /// <summary>
    /// targetFile is not used; the part goes to CurrentStep of the loaded file.
    /// </summary>
    public void addBrick(LDrawFile targetFile, LDrawPart part)
    {
        addBrick(part);
    }
    /// <summary>
    /// Does nothing when no file or active model is loaded; otherwise adds to CurrentStep.
    /// </summary>
    public void addBrick(LDrawPart part)
    {
        if (loadedFile == null)
        {
            return;
        }

        if (loadedFile.ActiveModel == null)
        {
            return;
        }

        addBrick(CurrentStep, part);
    }

    public void addBrick(LDrawStep step, LDrawPart part)
    {
        addBrick(loadedFile, step, part);
    }

    /// <summary>
    /// Adds a part to a step of targetFile. A part that was hidden is shown first and its removed
    /// flag is cleared. A submodel instance is reassigned to its model and its model is registered
    /// with the file. A null step leaves the part unadded and the file unflagged.
    /// </summary>
    public void addBrick(LDrawFile targetFile, LDrawStep step, LDrawPart part)
    {
        showBrick(part);

        part.IsRemoved = false;

        if (step != null)
        {
            // A part whose model is saved as a submodel is reattached, so a model dropped on
            // removal, for example during undo, comes back into the file.
            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                // re-assport
                part.Model.assignPart(part);
                targetFile.addSubModel(part);
            }

            step.addSubPrimitive(part);

            if (part.IsHided)
                TabbarManager.Instance.registerHiddePartOnCurrentLDrawFile(part);

            // Only models saved as submodels are notified, so their other instances refresh.
            if (step.ParentModel.IsSavedAsSubModel) step.ParentModel.notifyModified();

            if (targetFile == loadedFile && onAddPrimitivie != null) onAddPrimitivie(part);
            targetFile.IsModified = true;
        }
    }

    public void addBricks(LDrawStep step, List<LDrawPart> partList)
    {
        foreach (LDrawPart part in partList)
        {
            addBrick(step, part);
        }
    }

    public void addBricks(List<LDrawPart> partList)
    {
        foreach (LDrawPart part in partList)
        {
            addBrick(part);
        }
    }

    /// <summary>
    /// Inserts into a step at a position in the loaded file; unlike addBrick it does not show a
    /// hidden part first.
    /// </summary>
    public void insertBrick(LDrawStep step, LDrawPart part, int index, bool notifyModified = true)
    {
        insertBrick(loadedFile, step, part, index, notifyModified);
    }

    /// <summary>
    /// Same registration as addBrick, but the part goes in at index. notifyModified false skips
    /// only the parent model's notification; the file is still flagged.
    /// </summary>
    public void insertBrick(LDrawFile targetFile, LDrawStep step, LDrawPart part, int index, bool notifyModified = true)
    {
        if (step != null)
        {
            part.IsRemoved = false;
            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                // re-assport
                part.Model.assignPart(part);
                targetFile.addSubModel(part);
            }

            LDrawStep originalStep = part.ParentStep;
            step.insertSubPrimitive(index, part);
            // A hidden part is re-registered, since insertion does not unhide it.
            if (part.IsHided)
                TabbarManager.Instance.registerHiddePartOnCurrentLDrawFile(part);

            if (targetFile == loadedFile && onAddPrimitivie != null) onAddPrimitivie(part);

            if (notifyModified && step.ParentModel.IsSavedAsSubModel) step.ParentModel.notifyModified();
            targetFile.IsModified = true;
        }
    }

    /// <summary>
    /// Removes from the loaded file with unlink true.
    /// </summary>
    public LDrawStep removeBrick(LDrawPart part)
    {
        return removeBrick(loadedFile, part);
    }

    /// <summary>
    /// Shows the part, marks it removed and takes it out of its step and the hidden registry. When
    /// unlink is true and no instance of its submodel remains in the world, the submodel is dropped
    /// from the file. It returns the step if that step became empty and is not CurrentStep, and
    /// null otherwise or when the part had no step.
    /// </summary>
    public LDrawStep removeBrick(LDrawFile targetFile, LDrawPart part, bool unlink = true)
    {
        showBrick(part);

        part.IsRemoved = true;

        if (part.ParentStep != null)
        {
            LDrawStep parentStep = part.ParentStep;
            LDrawModel parentModel = parentStep.ParentModel;

            if (loadedFile == targetFile)
                SelectionManager.Instance.removeFromSelection(part, false);

            parentStep.removeSubPrimitive(part);
            TabbarManager.Instance.unregisterHiddenPartOnCurrentLDrawFile(part);
            if (part.Model.IsUserLevelSubModel)
            {
                // A submodel instance also takes its nested bricks out of the hidden registry.
                TabbarManager.Instance.unregisterHiddenPartOnCurrentLDrawFile(part.AllSubBricks);
            }

            if (loadedFile == targetFile && onRemovePrimitivie != null) onRemovePrimitivie(parentStep, part);

            if (part.Model != null && part.Model.IsSavedAsSubModel && unlink && !part.Model.IsHaveAssignedPartInWorld)
            {
                targetFile.removeSubModel(part.Model, (targetFile == loadedFile));
            }

            if (parentModel != null) parentModel.notifyModified();
            targetFile.IsModified = true;

            // CurrentStep is never reported as empty, so callers that delete returned steps keep
            // the step new bricks go into.
            if (parentStep.SubPrimitives.Count == 0 && parentStep != CurrentStep)
            {
                return parentStep;
            }
            return null;
        }

        return null;
    }

    public HashSet<LDrawStep> removeBricks(List<LDrawPart> partList)
    {
        return removeBricks(loadedFile, partList);
    }

    /// <summary>
    /// Batch form of removeBrick. It works on a copy of the list so changes made by selection
    /// updates or listeners cannot disturb the loop. Each affected model is notified once at the
    /// end, and the result holds every step emptied along the way except CurrentStep.
    /// </summary>
    public HashSet<LDrawStep> removeBricks(LDrawFile targetFile, List<LDrawPart> partList, bool unlink = true)
    {
        List<LDrawPart> backupList = new List<LDrawPart>(partList);
        HashSet<LDrawStep> retSet = new HashSet<LDrawStep>();
        HashSet<LDrawModel> parentModelSet = new HashSet<LDrawModel>();

        showBricks(backupList);

        foreach (LDrawPart part in backupList)
        {
            part.IsRemoved = true;

            if (part.ParentStep != null)
            {
                LDrawStep parentStep = part.ParentStep;
                LDrawModel parentModel = parentStep.ParentModel;

                if (loadedFile == targetFile)
                    SelectionManager.Instance.removeFromSelection(part, false);

                parentStep.removeSubPrimitive(part);
                TabbarManager.Instance.unregisterHiddenPartOnCurrentLDrawFile(part);
                if (part.Model.IsUserLevelSubModel)
                {
                    TabbarManager.Instance.unregisterHiddenPartOnCurrentLDrawFile(part.AllSubBricks);
                }

                if (loadedFile == targetFile && onRemovePrimitivie != null) onRemovePrimitivie(parentStep, part);

                if (part.Model != null && part.Model.IsSavedAsSubModel && unlink && !part.Model.IsHaveAssignedPartInWorld)
                {
                    targetFile.removeSubModel(part.Model, (targetFile == loadedFile));
                }

                if (parentModel != null)
                {
                    parentModelSet.Add(parentModel);
                }

                if (parentStep.SubPrimitives.Count == 0 && parentStep != CurrentStep)
                {
                    retSet.Add(parentStep);
                }
            }
        }

        foreach (LDrawModel parentModel in parentModelSet)
        {
            parentModel.notifyModified();
        }

        targetFile.IsModified = true;

        return retSet;
    }

    /// <summary>
    /// Appends an empty step to the submodel being edited, or to the active model otherwise, and
    /// raises onAddStep followed by onAddNewEmtpyStep.
    /// </summary>
    public LDrawStep addEmptyStep()
    {
        LDrawStep newStep = new LDrawStep();
        if (SubModelEditingManager.Instance.EditingPart != null)
        {
            // Add step to Submodel which bricks are in editing using mouse right-button click or + button in top bar
            SubModelEditingManager.Instance.EditingPart.Model.addStep(newStep);
            SubModelEditingManager.Instance.EditingPart.Model.notifyModified();
        }
        else
        {
            loadedFile.ActiveModel.addStep(newStep);
            loadedFile.ActiveModel.notifyModified();
        }
        loadedFile.IsModified = true;

        if (onAddStep != null) onAddStep(newStep);
        if (onAddNewEmtpyStep != null) onAddNewEmtpyStep(newStep);

        return newStep;
    }

    public void addStep(LDrawStep step)
    {
        addStep(loadedFile, step);
    }

    /// <summary>
    /// Appends a step to the submodel being edited, or else to the active model, and raises events
    /// for the step and each of its primitives. For a file other than the loaded one the step is
    /// not attached here; only the modified flag is set.
    /// </summary>
    public void addStep(LDrawFile targetFile, LDrawStep step)
    {
        if (targetFile == loadedFile)
        {
            if (SubModelEditingManager.Instance.EditingPart != null)
            {
                // Add step to Submodel which bricks are in editing using mouse right-button click or + button in top bar
                SubModelEditingManager.Instance.EditingPart.Model.addStep(step);
            }
            else
            {
                loadedFile.ActiveModel.addStep(step);
            }
        }
        targetFile.IsModified = true;

        if (targetFile == loadedFile)
        {
            if (onAddStep != null) onAddStep(step);

            if (onAddPrimitivie != null)
            {
                foreach (LDrawPrimitive primitive in step.SubPrimitives)
                {
                    onAddPrimitivie(primitive);
                }
            }
        }
    }

    public void insertStep(int index, LDrawStep step)
    {
        insertStep(loadedFile, loadedFile.ActiveModel, index, step);
    }

    /// <summary>
    /// Inserts at index in the given model. Events and the notification of a submodel model happen
    /// only when targetFile is the loaded file.
    /// </summary>
    public void insertStep(LDrawFile targetFile, LDrawModel model, int index, LDrawStep step)
    {
        model.insertStep(index, step);
        if (targetFile == loadedFile)
        {
            if (onAddStep != null) onAddStep(step);

            if (onAddPrimitivie != null)
            {
                foreach (LDrawPrimitive primitive in step.SubPrimitives)
                {
                    onAddPrimitivie(primitive);
                }
            }

            if (model.IsSavedAsSubModel)
                model.notifyModified();
        }
    }

    /// <summary>
    /// Inserts the steps at consecutive indexes from index on, in the order the collection
    /// enumerates them. A submodel model is notified once at the end, whichever file it belongs to.
    /// </summary>
    public void insertStep(LDrawFile targetFile, LDrawModel model, int index, ICollection<LDrawStep> steps)
    {
        int i = 0;
        foreach (LDrawStep step in steps)
        {
            model.insertStep(index + i, step);
            ++i;

            if (targetFile == loadedFile)
            {
                if (onAddPrimitives != null)
                {
                    onAddPrimitives(step.SubPrimitives);
                }

                if (onAddStep != null)
                {
                    onAddStep(step);
                }
            }
        }

        if (model.IsSavedAsSubModel)
            model.notifyModified();
    }

    /// <summary>
    /// The index is read after the primitive is removed, so in a step [a,b,c] moving a to index 2
    /// gives [b,c,a].
    /// </summary>
    public void changeBrickIndex(LDrawStep step, LDrawPrimitive primitive, int index)
    {
        step.removeSubPrimitive(primitive);
        step.insertSubPrimitive(index, primitive);

        loadedFile.IsModified = true;
    }

    /// <summary>
    /// Moves a step within the submodel being edited, or within the active model. The index is read
    /// after removal, so moving A to 2 in [A,B,C] gives [B,C,A].
    /// </summary>
    public void changeStepIndex(LDrawStep step, int index)
    {
        if (SubModelEditingManager.Instance.EditingPart != null)
        {
            SubModelEditingManager.Instance.EditingPart.Model.removeStep(step);
            SubModelEditingManager.Instance.EditingPart.Model.insertStep(index, step);
        }
        else
        {
            loadedFile.ActiveModel.removeStep(step);
            loadedFile.ActiveModel.insertStep(index, step);
        }

        loadedFile.IsModified = true;

        if (onChangeIndexStep != null) onChangeIndexStep(step);
    }

    public void removeStep(LDrawStep step)
    {
        removeStep(loadedFile, step);
    }

    /// <summary>
    /// Deletes a step but keeps its primitives. They are appended to the previous step or, for the
    /// first step, put at the front of the next step in their original order. A model's only step
    /// is never removed, and a step with no model, or not found in its model, is ignored.
    /// </summary>
    public void removeStep(LDrawFile targetFile, LDrawStep step)
    {
        if (step.ParentModel == null) return;
        List<LDrawStep> stepList = step.ParentModel.Steps;
        if (stepList.Count <= 1)
        {
            return;
        }

        int index = stepList.IndexOf(step);
        if (index == -1)
        {
            return;
        }

        if (targetFile == loadedFile)
        {
            // Cleared before anything moves, so the selection never refers to primitives in
            // mid-transfer.
            SelectionManager.Instance.clearSelection(); // clearSelection before removing a step
        }

        LDrawStep backwardStep;
        if (index == 0)
        {
            backwardStep = stepList[index + 1];
        }
        else
        {
            backwardStep = stepList[index - 1];
        }

        // assigning to backwardStep
        // if backwardStep doesn't exist, add to the forwardStep
        if (index == 0)
        {
            // Inserting at i keeps the original order: removing step 0 holding [a,b] in front of
            // step 1 holding [c] leaves [a,b,c].
            for (int i = 0; i < step.SubPrimitives.Count; ++i)
            {
                LDrawPrimitive primitive = step.SubPrimitives[i];
                primitive.ParentStep = backwardStep;
                backwardStep.insertSubPrimitive(i, primitive);
            }
        }
        else
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                primitive.ParentStep = backwardStep;
                backwardStep.addSubPrimitive(primitive);
            }
        }

        if (targetFile == loadedFile && onChangeIndexPrimitive != null) onChangeIndexPrimitive(backwardStep);

        // remove
        step.clearSubPrimitives();
        step.ParentModel.removeStep(step);
        targetFile.IsModified = true;

        if (targetFile == loadedFile && onRemoveStep != null) onRemoveStep(step);
    }

    public void removeSteps(ICollection<LDrawStep> stepList)
    {
        removeSteps(loadedFile, stepList);
    }

    /// <summary>
    /// Each step is removed on its own, so a step that is by then its model's only step is kept,
    /// and its primitives move to a neighbour that may be removed next.
    /// </summary>
    public void removeSteps(LDrawFile targetFile, ICollection<LDrawStep> stepList)
    {
        foreach (LDrawStep step in stepList)
        {
            removeStep(targetFile, step);
        }
    }

    public void mergeSteps(List<LDrawStep> stepList)
    {
        mergeSteps(loadedFile, stepList);
    }

    /// <summary>
    /// Appends the primitives of every later step in the list to its first step and then removes
    /// those steps. The list order, not the model order, decides which step is kept. Listeners see
    /// the kept step removed and re-added so they rebuild it.
    /// </summary>
    public void mergeSteps(LDrawFile targetFile, List<LDrawStep> stepList)
    {
        if (stepList.Count == 0) return;

        if (targetFile == loadedFile)
        {
            SelectionManager.Instance.clearSelection();
        }

        LDrawStep first = stepList[0];
        for (int i = 1; i < stepList.Count; i++)
        {
            foreach (LDrawPrimitive prim in stepList[i].SubPrimitives)
            {
                first.addSubPrimitive(prim);
            }
            stepList[i].clearSubPrimitives();

            stepList[i].ParentModel.removeStep(stepList[i]);

            if (targetFile == loadedFile && onRemoveStep != null) onRemoveStep(stepList[i]);
        }
        targetFile.IsModified = true;

        if (targetFile == loadedFile && onAddStep != null)
        {
            onRemoveStep(first);
            onAddStep(first);
        }
    }

    public void flipSteps(List<LDrawStep> stepList)
    {
        if (stepList.Count == 0) return;
    }

    /// <summary>
    /// Moves one part of the loaded file. The file is flagged and the event raised even when the
    /// position did not change.
    /// </summary>
    public void translateABrick(LDrawPart part, Vector3 newPos)
    {
        if (part.Position != newPos)
        {
            part.Position = newPos;
        }
        loadedFile.IsModified = true;
        if (onTransformPrimitive != null) onTransformPrimitive(part);

        // SubModels[0] is the main model; a part inside any other model notifies that model so its
        // instances refresh.
        if (part.ParentStep.ParentModel != loadedFile.SubModels[0])
        {
            part.ParentStep.ParentModel.notifyModified();
        }
    }

    public void translateABrick(LDrawPart part, Matrix4x4 newTransform)
    {
        translateABrick(loadedFile, part, newTransform);
    }

    /// <summary>
    /// Returns at once when the matrix is unchanged, with no flag and no event. Otherwise it sets
    /// the matrix, flags targetFile and notifies the part's model when that is not the loaded
    /// file's main model.
    /// </summary>
    public void translateABrick(LDrawFile targetFile, LDrawPart part, Matrix4x4 newTransform)
    {
        if (part.TransformMatrix == newTransform)
        {
            return;
        }
        part.TransformMatrix = newTransform;

        targetFile.IsModified = true;
        if (targetFile == loadedFile && onTransformPrimitive != null) onTransformPrimitive(part);

        if (part.ParentStep != null && part.ParentStep.ParentModel != loadedFile.SubModels[0])
        {
            part.ParentStep.ParentModel.notifyModified();
        }
    }

    /// <summary>
    /// Moves the pointed part to newPos and shifts every other selected part by the same offset.
    /// Moving from (0,0,0) to (8,0,0) adds (8,0,0) to the others.
    /// </summary>
    public void translateSelectingBricks(LDrawPart pointingPart, Vector3 newPos)
    {
        Vector3 oldPos = pointingPart.Position;
        pointingPart.Position = newPos;
        Vector3 deltaPos = newPos - oldPos;

        if (onTransformPrimitive != null) onTransformPrimitive(pointingPart);

        foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
        {
            if (part == pointingPart) continue;
            else
            {
                part.Position = part.Position + deltaPos;
                if (onTransformPrimitive != null) onTransformPrimitive(part);
            }
        }
        if (pointingPart.ParentStep != null && pointingPart.ParentStep.ParentModel != loadedFile.SubModels[0])
        {
            pointingPart.ParentStep.ParentModel.notifyModified();
        }

        loadedFile.IsModified = true;
    }

    /// <summary>
    /// Applies the pointed part's change of transform to the whole selection, so every selected
    /// part moves rigidly with it.
    /// </summary>
    public void translateSelectingBricks(LDrawPart pointingPart, Matrix4x4 newTransform)
    {
        Matrix4x4 oldTransform = pointingPart.TransformMatrix;
        pointingPart.TransformMatrix = newTransform;

        if (onTransformPrimitive != null) onTransformPrimitive(pointingPart);
        // With D = new · old⁻¹, D · old equals new, so the same D applied to each other part moves
        // it just as the pointed part moved.
        Matrix4x4 deltaTransform = newTransform * oldTransform.inverse;

        foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
        {
            if (part == pointingPart) continue;
            else
            {
                part.TransformMatrix = deltaTransform * part.TransformMatrix;
                if (onTransformPrimitive != null) onTransformPrimitive(part);
            }
        }

        loadedFile.IsModified = true;

        if (pointingPart.ParentStep != null && pointingPart.ParentStep.ParentModel != loadedFile.SubModels[0])
        {
            pointingPart.ParentStep.ParentModel.notifyModified();
        }
    }

    /// <summary>
    /// Snaps each selected part's position to the grid type set in preferences and raises a
    /// transform event per part.
    /// </summary>
    public void snapInSelectedBricks()
    {
        foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
        {
            Vector3 newPos = Extenstions.RoundToGridUnit(Preferences.Instance.BelleMexConfig.GridType, part.Position);
            Debug.Log(part.Position + ": " + newPos);
            part.Position = newPos;

            if (onTransformPrimitive != null) onTransformPrimitive(part);
        }
    }

    /// <summary>
    /// Rotates the parts by degree about an axis through center. Each part's position is moved so
    /// that center becomes the origin, the rotation is applied to the whole transform, and center
    /// is added back to the translation column. A part at (10,0,0) turned 90 degrees about +y
    /// around the origin ends at (0,0,-10).
    /// </summary>
    public void rotateBricks(List<LDrawPart> partList, Vector3 axis, float degree, Vector3 center)
    {
        Matrix4x4 newTransform;
        Quaternion deltaRotation = Quaternion.AngleAxis(degree, axis.normalized);

        // Returns without changes if the computed rotation has a NaN component.
        if (float.IsNaN(deltaRotation.w))
        {
            return;
        }

        Matrix4x4 transform = Matrix4x4.TRS(Vector3.zero, deltaRotation, Vector3.one);

        foreach (LDrawPart part in partList)
        {
            {
                part.Position -= center;
                newTransform = transform * part.TransformMatrix;
                newTransform.m03 += center.x;
                newTransform.m13 += center.y;
                newTransform.m23 += center.z;

                part.TransformMatrix = newTransform;
                if (onTransformPrimitive != null) onTransformPrimitive(part);
            }
        }

        loadedFile.IsModified = true;
    }

    public void updateStepInfo(LDrawStep step, List<LDrawPart> primitiveList)
    {
        updateStepInfo(loadedFile, step, primitiveList);
    }

    /// <summary>
    /// Makes the given list the content of step, moving each primitive out of its previous step.
    /// Changes are made with notification off and then reported once per touched step, including
    /// step itself.
    /// </summary>
    public void updateStepInfo(LDrawFile targetFile, LDrawStep step, List<LDrawPart> primitiveList)
    {
        HashSet<LDrawStep> setOfInvalidatedSteps = new HashSet<LDrawStep>();
        setOfInvalidatedSteps.Add(step);
        step.clearSubPrimitives();

        for (int i = 0; i < primitiveList.Count; i++)
        {
            LDrawPrimitive primitive = primitiveList[i];
            setOfInvalidatedSteps.Add(primitive.ParentStep);
            // The false argument turns off per-primitive notification; NotifyChangedSubPrimitive
            // below covers all of them.
            primitive.ParentStep.removeSubPrimitive(primitive, false);
            step.addSubPrimitive(primitive, false);
        }

        foreach (LDrawStep tempStep in setOfInvalidatedSteps)
        {
            tempStep.NotifyChangedSubPrimitive();
        }
        setOfInvalidatedSteps.Clear();

        if (step.ParentModel != null)
            step.ParentModel.notifyModified();
        targetFile.IsModified = true;
    }

    //--------------- color modifying
    //change building palette color
    public void setBuildingPaletteColor(int colorCode)
    {
        // The code is saved to preferences, so the palette colour survives a restart through the
        // constructor.
        Preferences.Instance.BelleMexConfig.PaletteColorCode = colorCode;
        m_BuildingPaletteColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        if (onChangedBuildingPaletteColor != null)
            onChangedBuildingPaletteColor(colorCode);
    }

    //change new brick color
    public void setCurrentColor(int colorCode)
    {
        // With a selection, the selected parts are recoloured through BelleMexWrapper only if any
        // of them differs, and the method returns without changing currentColor or raising
        // onChangedCurrentColor.
        if (SelectionManager.Instance.SelectingCount != 0)
        {
            bool changed = false;
            foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
            {
                if (part.ColorCode != colorCode)
                {
                    changed = true;
                    break;
                }
            }

            if (changed)
                BelleMexWrapper.Instance.changeBricksColor(SelectionManager.Instance.SelectingList, colorCode);
            return; // do hold the currentColor
        }

        // The StudioColor is resolved again only when the code differs from the current one.
        if (currentColor == null)
        {
            currentColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        }
        else if (currentColor != null && currentColor.LDrawColorCode != colorCode)
        {
            currentColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        }

        if (onChangedCurrentColor != null) onChangedCurrentColor(colorCode);

        if (SelectionManager.Instance.SelectingCount != 0)
            loadedFile.IsModified = true;
    }

    /// <summary>
    /// Recolours one primitive. A user-level submodel instance pushes the colour into its sub-parts
    /// and notifies its model; an ordinary part gets the code directly. Primitives that are not
    /// parts are left as they are, though the event still fires.
    /// </summary>
    public void changeBrickColor(LDrawPrimitive primitive, int colorCode)
    {
        if (primitive is LDrawPart)
        {
            LDrawPart part = primitive as LDrawPart;

            if (part.Model != null && part.Model.IsUserLevelSubModel)
            {
                part.forceUpdateSubPartsColor(colorCode);
            }
            else
            {
                primitive.ColorCode = colorCode;
            }
        }

        if (onChangeColorPrimitive != null) onChangeColorPrimitive(primitive);
        if (primitive is LDrawPart && (primitive as LDrawPart).Model != null && (primitive as LDrawPart).Model.IsUserLevelSubModel)
        {
            (primitive as LDrawPart).Model.notifyModified();
        }

        loadedFile.IsModified = true;
    }

    public void changeBricksColor(List<LDrawPart> partList, int colorCode)
    {
        foreach (LDrawPart part in partList)
        {
            changeBrickColor(part, colorCode);
        }
    }

    public int getNumberOfHiddenParts()
    {
        return TabbarManager.Instance.getNumberOfHiddenParts();
    }

    /// <summary>
    /// Does nothing for a part that is already hidden; otherwise registers it as hidden and
    /// notifies.
    /// </summary>
    public void hideBrick(LDrawPart part)
    {
        if (part.IsHided)
        {
            return;
        }

        part.IsHided = true;

        TabbarManager.Instance.registerHiddePartOnCurrentLDrawFile(part);

        if (onChangeHidePrimitive != null) onChangeHidePrimitive(part);

        if (onPostChangeHide != null) onPostChangeHide();
    }

    /// <summary>
    /// Without force, parts already hidden are not flagged again, but the whole list is still
    /// registered and passed to listeners.
    /// </summary>
    public void hideBricks(List<LDrawPart> partList, bool force = false)
    {
        foreach (LDrawPart part in partList)
        {
            if (!force && part.IsHided)
            {
                continue;
            }
            part.IsHided = true;
        }

        TabbarManager.Instance.registerHiddePartOnCurrentLDrawFile(partList);

        if (onChangeHidePrimitives != null) onChangeHidePrimitives(partList);

        if (onPostChangeHide != null) onPostChangeHide();
    }



    /// <summary>
    /// Does nothing for a visible part; otherwise unregisters it and notifies.
    /// </summary>
    public void showBrick(LDrawPart part)
    {
        if (!part.IsHided)
        {
            return;
        }

        part.IsHided = false;

        TabbarManager.Instance.unregisterHiddenPartOnCurrentLDrawFile(part);

        if (onChangeHidePrimitive != null) onChangeHidePrimitive(part);

        if (onPostChangeHide != null) onPostChangeHide();
    }

    public void showBricks(List<LDrawPart> partList)
    {
        foreach (LDrawPart part in partList)
        {
            // Visible parts are skipped unless their model is rendered as a submodel, which are
            // always reset. The whole list is unregistered and passed to listeners either way.
            if (!part.IsHided && !part.Model.IsRenderedAsSubModel)
            {
                continue;
            }
            part.IsHided = false;
        }

        TabbarManager.Instance.unregisterHiddenPartOnCurrentLDrawFile(partList);

        if (onChangeHidePrimitives != null) onChangeHidePrimitives(partList);
        if (onPostChangeHide != null) onPostChangeHide();
    }

    /// <summary>
    /// Copies the hidden list first, because showBricks changes the registry it comes from; returns
    /// the parts that were shown.
    /// </summary>
    public List<LDrawPart> showAllBricks()
    {
        List<LDrawPart> partList = new List<LDrawPart>(TabbarManager.Instance.getHiddenListOfCurrentLDrawFile());
        showBricks(partList);
        return partList;
    }

    /// <summary>
    /// Hides every part directly in the active model's steps that is not in partList, and unhides
    /// those that are. Only newly hidden parts are registered and sent to listeners; parts inside
    /// nested submodels are not touched.
    /// </summary>
    public void showOnlySelectedBricks(List<LDrawPart> partList)
    {
        HashSet<LDrawPart> targetHiddenSet = new HashSet<LDrawPart>(partList);
        HashSet<LDrawPart> newHiddenSet = new HashSet<LDrawPart>();

        foreach (LDrawStep step in loadedFile.ActiveModel.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    if (!targetHiddenSet.Contains(primitive as LDrawPart))
                    {
                        if (!primitive.IsHided)
                        {
                            primitive.IsHided = true;
                            newHiddenSet.Add(primitive as LDrawPart);
                        }
                    }
                    else
                    {
                        if (primitive.IsHided)
                        {
                            primitive.IsHided = false;
                        }
                    }
                }
            }
        }

        TabbarManager.Instance.registerHiddePartOnCurrentLDrawFile(newHiddenSet);
        TabbarManager.Instance.unregisterHiddenPartOnCurrentLDrawFile(targetHiddenSet);

        if (onChangeHidePrimitives != null) onChangeHidePrimitives(newHiddenSet);

        if (onPostChangeHide != null) onPostChangeHide();
    }

    /// <summary>
    /// Shows every hidden part anywhere inside the model. It ends early when nothing is hidden or
    /// when the model is null or not rendered as a submodel.
    /// </summary>
    public void showAllBricksInSubModel(LDrawModel model)
    {
        if (TabbarManager.Instance.getNumberOfHiddenParts() == 0)
            return;

        if (model == null || !model.IsRenderedAsSubModel)
            return;

        HashSet<LDrawPart> retSet = model.RecursiveSubLDrawPartsSet;
        var needNotify = new List<LDrawPart>();

        foreach (LDrawPart part in retSet)
        {
            if (part.IsHided)
            {
                needNotify.Add(part);
            }
        }

        showBricks(needNotify);
    }

    /// <summary>
    /// Renames in the loaded file.
    /// </summary>
    public void renameModel(LDrawModel model, string newName)
    {
        renameModel(loadedFile, model, newName);
    }

    public void renameModel(LDrawFile targetFile, LDrawModel model, string newName)
    {
        // The model is taken out of the file before its names change and put back afterwards.
        // Every name field gets the new name except ModelNameWOExt, so "wheel.ldr" gives "wheel"
        // there.
        targetFile.removeSubModel(model, (targetFile == loadedFile));

        model.FileName = newName;
        model.ModelName = newName;
        model.ModelNameWOExt = Path.GetFileNameWithoutExtension(newName);
        model.Description = newName;
        model.ldrawModelName = newName;
        targetFile.addSubModel(model, (targetFile == loadedFile));
        model.notifyRenamed();

        loadedFile.IsModified = true;
    }

    /// <summary>
    /// Lists the parts directly in the active model's steps. Parts inside submodels come back as
    /// their instance only, and with ignoreHidden hidden primitives are left out.
    /// </summary>
    public List<LDrawPart> getAllBricks(bool ignoreHidden = false)
    {
        var retList = new List<LDrawPart>();

        foreach (LDrawStep step in loadedFile.ActiveModel.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (ignoreHidden && primitive.IsHided) continue;

                if (primitive is LDrawPart)
                {
                    retList.Add(primitive as LDrawPart);
                }
            }
        }

        return retList;
    }

    public bool existPovExporter()
    {
        return povExporters.Count > 0;
    }

    /// <summary>
    /// Drops finished and canceled exporters. For each canceled one it adds an entry at the same
    /// index in errors, errorLogFiles and isQueueItem, so the three lists line up. Finished
    /// exporters add no error entry.
    /// </summary>
    public void checkPovExport(out List<PovExporter.PovError> errors, out List<string> errorLogFiles, out List<bool> isQueueItem)
    {
        List<PovExporter> toRemoveList = new List<PovExporter>();
        errors = new List<PovExporter.PovError>();
        errorLogFiles = new List<string>();
        isQueueItem = new List<bool>();
        foreach (PovExporter povExporter in povExporters)
        {
            PovExporter.PovStatus stat = povExporter.Status;
            if (stat == PovExporter.PovStatus.Finished)
            {
                toRemoveList.Add(povExporter);
            }
            else if (stat == PovExporter.PovStatus.Canceled)
            {
                toRemoveList.Add(povExporter);
                errors.Add(povExporter.Error);
                errorLogFiles.Add(povExporter.ErrorLogFileName);
                isQueueItem.Add(povExporter.conf.IsQueueItem);
                PovExporter.log(PovExporter.LogType.Test, "status canceled, error = " + povExporter.Error);
            }
        }
        // Finalizing removes from povExporters, so that is done after the loop rather than while
        // it enumerates the list.
        foreach (PovExporter existPov in toRemoveList)
        {
            finalizePovExport(existPov);
        }
    }

    private void cancelPovCreating()
    {
        povCreating = null;
    }

    /// <summary>
    /// Unregisters an exporter. With report, its render statistics are sent to EventTrackingHelper
    /// first. Its file is removed from RenderManager's target names when it is not a queue item, or
    /// when it finished. Calling it for an exporter that is not registered still runs the target
    /// name cleanup.
    /// </summary>
    public void finalizePovExport(PovExporter key, bool report = true)
    {
        int ind = povExporters.IndexOf(key);

        if (ind >= 0)
        {
            if (report)
            {
                var data = key.povStat.GetInfoStr();
                EventTrackingHelper.Instance.reportRenderImage(data[0], data[1]);
            }
            povExporters.Remove(key);
            povExportTargetFiles.Remove(key);
        }

        // A canceled queue item keeps its target name in RenderManager.
        if (!key.conf.IsQueueItem || key.Status == PovExporter.PovStatus.Finished)
        {
            if (RenderManager.Instance.TargetFileNames.Contains(key.conf.filePath))
                RenderManager.Instance.TargetFileNames.Remove(key.conf.filePath);
        }

        PovExporter.log(PovExporter.LogType.Test, "num pov exporters = " + povExporters.Count);
    }

    /// <summary>
    /// On macOS it returns without doing anything. Elsewhere it kills each tracked process,
    /// finalizes its exporter with reporting, and finally clears the process map. A process that
    /// fails to die is logged, and its exporter is not finalized.
    /// </summary>
    public void KillAllPovExportProcess()
    {
        bool isMac = (Application.platform == RuntimePlatform.OSXEditor
                   || Application.platform == RuntimePlatform.OSXPlayer);
        if (isMac)
        {
            return;
        }
        else
        {
            foreach (KeyValuePair<PovExporter, Process> pair in povExportProcess)
            {
                try
                {
                    pair.Value.Kill();
                    finalizePovExport(pair.Key);
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.Log(e);
                }
            }
            povExportProcess.Clear();
        }
    }

    /// <summary>
    /// Backslashes are escaped first, so the backslashes added for quotes are not doubled. Double
    /// quotes become \" for the awk string and single quotes become '\'' for the single-quoted
    /// shell argument; a"b turns into a\"b.
    /// </summary>
    private static string EscapeForShellAwkString(string value)
    {
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "'\\''");
    }

    /// <summary>
    /// Returns the tracked process for an exporter, or null when none is tracked. On macOS it
    /// instead looks up the bash process whose command line runs the exporter's .sh script, named
    /// after povPath, and returns that. Any failure there, including empty output or several
    /// matches that int.Parse rejects, yields null.
    /// </summary>
    public Process GetPovrayProcess(PovExporter povExporter)
    {
        Process ret;
        if (!povExportProcess.TryGetValue(povExporter, out ret))
        {
            return null;
        }

        // The helper script is written to the render cache folder and deleted after it runs.
        if (IsMac)
        {
            string shPath = Path.Combine(StudioPathInfoManager.RenderQueueCachedDataDirectory, "getpovpid.sh");
            string scriptPath = EscapeForShellAwkString(Path.ChangeExtension(povExporter.conf.povPath, ".sh"));
            using (StreamWriter shFile = new StreamWriter(shPath, false))
            {
                shFile.WriteLine("#!/bin/bash");
                // With ps x -o pid,command the third field is the script path run by /bin/bash.
                // The bracket in grep [/]bin/bash keeps grep from matching its own command line.
                shFile.WriteLine("ps x -o pid,command | grep [/]bin/bash | awk '$3 == \"" + scriptPath + "\"' | awk '{print $1}'");
                UnityEngine.Debug.Log("ps x -o pid,command | grep [/]bin/bash | awk '$3 == \"" + scriptPath + "\"' | awk '{print $1}'");

                shFile.Flush();
            }

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = "/bin/bash",
                    Arguments = shPath
                };

                Process shProc = new Process()
                {
                    StartInfo = startInfo
                };

                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;

                shProc.Start();
                shProc.WaitForExit();
                File.Delete(shPath);

                // Standard output is read only after the script has exited; a single pid such as
                // "1234" is parsed and opened.
                string pidStr = shProc.StandardOutput.ReadToEnd().Trim();
                return Process.GetProcessById(int.Parse(pidStr));
            }
            catch
            {

            }
        }
        else return ret;
        return null;
    }

    /// <summary>
    /// Stops an exporter's render and cleans up. On macOS the children of the bash that runs its
    /// script are killed first with pkill -P. Then the tracked process is killed and dropped from
    /// the map. Finally the exporter's temp files are deleted and it is finalized without a report;
    /// that cleanup also runs when no process was tracked.
    /// </summary>
    public void KillPovExportProcess(PovExporter povExporter)
    {
        Process povProcess;
        if (povExportProcess.TryGetValue(povExporter, out povProcess))
        {
            try
            {
                if (IsMac)
                {
                    string shPath = Path.Combine(StudioPathInfoManager.RenderQueueCachedDataDirectory, "killpov.sh");
                    using (StreamWriter shFile = new StreamWriter(shPath, false))
                    {
                        shFile.WriteLine("#!/bin/bash");
                        // Same lookup as GetPovrayProcess: the pid of the matching bash becomes
                        // the parent id given to pkill.
                        shFile.WriteLine("pkill -P $(ps x -o pid,command | grep [/]bin/bash | awk '$3 == \"" + EscapeForShellAwkString(Path.ChangeExtension(povExporter.conf.povPath, ".sh")) + "\"' | awk '{print $1}')");

                        shFile.Flush();
                    }

                    ProcessStartInfo startInfo = new ProcessStartInfo()
                    {
                        FileName = "/bin/bash",
                        Arguments = shPath
                    };

                    Process shProc = new Process()
                    {
                        StartInfo = startInfo
                    };

                    shProc.Start();
                    shProc.WaitForExit();
                    File.Delete(shPath);
                }

                povProcess.Kill();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.Log(e);
            }

            povExportProcess.Remove(povExporter);
        }
        try
        {
            List<string> tempFilePathList = povExporter.GetTempFileList();
            foreach (string tempFilePath in tempFilePathList)
            {
                // Each file is deleted in its own try, so one locked file does not stop the rest.
                try
                {
                    if (File.Exists(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                    }
                }
                catch { }
            }
            finalizePovExport(povExporter, false);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.Log(e);
        }
    }

    /// <summary>
    /// Decides whether copied primitives may be pasted while a submodel is being edited. It refuses
    /// when the pasted submodels, followed through all their nested user-level submodels, include
    /// the assembly being edited or any user-level model in EditingPartHList, so no model ends up
    /// inside itself. Outside submodel editing it always allows the paste.
    /// </summary>
    public bool isPossibleToPaste(List<LDrawPrimitive> primitiveList)
    {
        if (!SubModelEditingManager.Instance.IsEditingPart) // not editing
        {
            return true;
        }

        HashSet<LDrawModel> primitiveSubmodelList = new HashSet<LDrawModel>();
        foreach (LDrawPrimitive primitive in primitiveList)
        {
            if (!(primitive is LDrawPart)) continue;
            LDrawPart part = primitive as LDrawPart;

            if (part.Model == null) continue;
            //when copied primitive is not submodel, ignore
            if (!part.Model.IsUserLevelSubModel) continue;

            extractSubmodels(primitiveSubmodelList, part.Model);
        }

        if (AssemblyManager.Instance.EditingPart != null &&
            primitiveSubmodelList.Contains(AssemblyManager.Instance.EditingPart.Model))
            return false;

        foreach (LDrawPart part in SubModelEditingManager.Instance.EditingPartHList)
        {
            if (part.Model.IsUserLevelSubModel && primitiveSubmodelList.Contains(part.Model))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Adds model and, depth-first, every nested user-level submodel; models already in the set are
    /// not entered again, so shared or cyclic references end the recursion.
    /// </summary>
    private void extractSubmodels(HashSet<LDrawModel> retSet, LDrawModel model)
    {
        retSet.Add(model);

        foreach (LDrawPart part in model.SubLDrawPartsList)
        {
            if (part.Model != null
                && part.Model.IsUserLevelSubModel
                && !retSet.Contains(part.Model))
            {
                extractSubmodels(retSet, part.Model);
            }
        }
    }

    /// <summary>
    /// Aligns the selected parts on one face of their bounds. Each part's extreme along the axis is
    /// taken from its bounds vertices, the extreme across all parts becomes the reference, and each
    /// part moves by the difference. For Left, parts with minimum x 2 and 5 give a reference of 2,
    /// so the second moves by -3. During submodel or assembly editing, extremes and moves are
    /// computed in the parent's combined space and mapped back.
    /// </summary>
    public void alignSelectingBricks(AlignDirectionT direction)
    {
        float refPos;
        List<LDrawPart> selectingParts = SelectionManager.Instance.SelectingList;
        Dictionary<LDrawPart, float> mappingPosition = new Dictionary<LDrawPart, float>();

        switch (direction)
        {
            // Left uses the smallest x of each part and moves every part to the smallest of those.
            case AlignDirectionT.Left:
                refPos = float.MaxValue;
                foreach (LDrawPart part in selectingParts)
                {
                    Vector3[] vertices = part.getBoundsVertices();
                    float minV = float.MaxValue;
                    if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    {
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            float newX = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(vertices[i]).x;
                            if (newX < minV)
                            {
                                minV = newX;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            float newX = vertices[i].x;
                            if (newX < minV)
                            {
                                minV = newX;
                            }
                        }
                    }

                    if (minV < refPos)
                    {
                        refPos = minV;
                    }
                    mappingPosition.Add(part, minV);
                }

                foreach (KeyValuePair<LDrawPart, float> pair in mappingPosition)
                {
                    Vector3 deltaPos = new Vector3(refPos - pair.Value, 0, 0);
                    // The position is taken to parent space, moved there and mapped back through
                    // the inverse, so the shift happens along the world axis rather than the
                    // submodel's local one.
                    if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    {
                        pair.Key.Position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse
                            .MultiplyPoint3x4(SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(pair.Key.Position) + deltaPos);
                    }
                    else
                    {
                        pair.Key.Position += deltaPos;
                    }
                }
                break;
            // Right uses each part's largest x and aligns to the largest.
            case AlignDirectionT.Right:
                refPos = float.MinValue;
                foreach (LDrawPart part in selectingParts)
                {
                    Vector3[] vertices = part.getBoundsVertices();
                    float maxV = float.MinValue;
                    if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    {
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            float newX = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(vertices[i]).x;
                            if (newX > maxV)
                            {
                                maxV = newX;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            float newX = vertices[i].x;
                            if (newX > maxV)
                            {
                                maxV = newX;
                            }
                        }
                    }

                    if (maxV > refPos)
                    {
                        refPos = maxV;
                    }
                    mappingPosition.Add(part, maxV);
                }

                foreach (KeyValuePair<LDrawPart, float> pair in mappingPosition)
                {
                    Vector3 deltaPos = new Vector3(refPos - pair.Value, 0, 0);
                    if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    {
                        pair.Key.Position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse
                            .MultiplyPoint3x4(SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(pair.Key.Position) + deltaPos);
                    }
                    else
                    {
                        pair.Key.Position += deltaPos;
                    }
                }
                break;
            // Top uses each part's smallest y and aligns to the smallest.
            case AlignDirectionT.Top:
                refPos = float.MaxValue;
                foreach (LDrawPart part in selectingParts)
                {
                    Vector3[] vertices = part.getBoundsVertices();
                    float minV = float.MaxValue;
                    if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    {
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            float newY = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(vertices[i]).y;
                            if (newY < minV)
                            {
                                minV = newY;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            float newY = vertices[i].y;
                            if (newY < minV)
                            {
                                minV = newY;
                            }
                        }
                    }

                    if (minV < refPos)
                    {
                        refPos = minV;
                    }
                    mappingPosition.Add(part, minV);
                }

                foreach (KeyValuePair<LDrawPart, float> pair in mappingPosition)
                {
                    Vector3 deltaPos = new Vector3(0, refPos - pair.Value, 0);
                    if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    {
                        pair.Key.Position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse
                            .MultiplyPoint3x4(SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(pair.Key.Position) + deltaPos);
                    }
                    else
                    {
                        pair.Key.Position += deltaPos;
                    }
                }
                break;
            // Bottom uses each part's largest y and aligns to the largest.
            case AlignDirectionT.Bottom:
                refPos = float.MinValue;
                foreach (LDrawPart part in selectingParts)
                {
                    Vector3[] vertices = part.getBoundsVertices();
                    float maxV = float.MinValue;
                    if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    {
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            float newY = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(vertices[i]).y;
                            if (newY > maxV)
                            {
                                maxV = newY;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            float newY = vertices[i].y;
                            if (newY > maxV)
                            {
                                maxV = newY;
                            }
                        }
                    }

                    if (maxV > refPos)
                    {
                        refPos = maxV;
                    }
                    mappingPosition.Add(part, maxV);
                }

                foreach (KeyValuePair<LDrawPart, float> pair in mappingPosition)
                {
                    Vector3 deltaPos = new Vector3(0, refPos - pair.Value, 0);
                    if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    {
                        pair.Key.Position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse
                            .MultiplyPoint3x4(SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(pair.Key.Position) + deltaPos);
                    }
                    else
                    {
                        pair.Key.Position += deltaPos;
                    }
                }
                break;
            // Far uses each part's smallest z and aligns to the smallest.
            case AlignDirectionT.Far:
                refPos = float.MaxValue;
                foreach (LDrawPart part in selectingParts)
                {
                    Vector3[] vertices = part.getBoundsVertices();
                    float minV = float.MaxValue;
                    if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    {
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            float newZ = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(vertices[i]).z;
                            if (newZ < minV)
                            {
                                minV = newZ;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            float newZ = vertices[i].z;
                            if (newZ < minV)
                            {
                                minV = newZ;
                            }
                        }
                    }

                    if (minV < refPos)
                    {
                        refPos = minV;
                    }
                    mappingPosition.Add(part, minV);
                }

                foreach (KeyValuePair<LDrawPart, float> pair in mappingPosition)
                {
                    Vector3 deltaPos = new Vector3(0, 0, refPos - pair.Value);
                    if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    {
                        pair.Key.Position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse
                            .MultiplyPoint3x4(SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(pair.Key.Position) + deltaPos);
                    }
                    else
                    {
                        pair.Key.Position += deltaPos;
                    }
                }
                break;
            // Near uses each part's largest z and aligns to the largest.
            case AlignDirectionT.Near:
                refPos = float.MinValue;
                foreach (LDrawPart part in selectingParts)
                {
                    Vector3[] vertices = part.getBoundsVertices();
                    float maxV = float.MinValue;
                    if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    {
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            float newZ = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(vertices[i]).z;
                            if (newZ > maxV)
                            {
                                maxV = newZ;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            float newZ = vertices[i].z;
                            if (newZ > maxV)
                            {
                                maxV = newZ;
                            }
                        }
                    }

                    if (maxV > refPos)
                    {
                        refPos = maxV;
                    }
                    mappingPosition.Add(part, maxV);
                }

                foreach (KeyValuePair<LDrawPart, float> pair in mappingPosition)
                {
                    Vector3 deltaPos = new Vector3(0, 0, refPos - pair.Value);
                    if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    {
                        pair.Key.Position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse
                            .MultiplyPoint3x4(SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(pair.Key.Position) + deltaPos);
                    }
                    else
                    {
                        pair.Key.Position += deltaPos;
                    }
                }
                break;
        }

        // Events are raised after all parts have moved, one per part.
        foreach (KeyValuePair<LDrawPart, float> pair in mappingPosition)
        {
            if (onTransformPrimitive != null) onTransformPrimitive(pair.Key);
        }

        loadedFile.IsModified = true;
    }

    /// <summary>
    /// Turns a model's content 90 degrees about one axis and compensates every instance so the
    /// instances keep their look in the world. An unrecognised direction leaves the identity, so
    /// nothing moves.
    /// </summary>
    public void RotateModelOrientation(LDrawFile targetFile, LDrawModel targetModel, Vector3 direction)
    {
        Matrix4x4 modifyTransform = Matrix4x4.identity;
        if (direction == Vector3.up)
        {
            // The translation is -(R·p), with p the centre of the bounds face on the +x side. Then
            // M·p = R·p - R·p = 0, so that face centre ends at the model origin.
            modifyTransform = Matrix4x4.TRS(Quaternion.Euler(0, 0, 90f) * (targetModel.Bounds.center + Vector3.right * targetModel.Bounds.extents.x) * -1.0f, Quaternion.Euler(0, 0, 90f), Vector3.one);
        }
        else if (direction == Vector3.down)
        {
            modifyTransform = Matrix4x4.TRS(Quaternion.Euler(0, 0, -90) * (targetModel.Bounds.center + Vector3.left * targetModel.Bounds.extents.x) * -1.0f, Quaternion.Euler(0, 0, -90), Vector3.one);
        }
        else if (direction == Vector3.left)
        {
            modifyTransform = Matrix4x4.TRS(Quaternion.Euler(-90, 0, 0) * (targetModel.Bounds.center + Vector3.forward * targetModel.Bounds.extents.z) * -1.0f, Quaternion.Euler(-90, 0, 0), Vector3.one);
        }
        else if (direction == Vector3.right)
        {
            modifyTransform = Matrix4x4.TRS(Quaternion.Euler(90, 0, 0) * (targetModel.Bounds.center + Vector3.back * targetModel.Bounds.extents.z) * -1.0f, Quaternion.Euler(90, 0, 0), Vector3.one);
        }
        Matrix4x4 modifyInvert = modifyTransform.inverse;

        // Content is rotated by left-multiplying, which moves the parts inside the model's own
        // frame.
        List<LDrawPart> partList = targetModel.SubLDrawPartsList;
        foreach (LDrawPart part in partList)
        {
            translateABrick(part, modifyTransform * part.TransformMatrix);
        }

        // Each instance is right-multiplied by the inverse, so P·M⁻¹·M·x = P·x and the rotated
        // content looks the same in the world.
        foreach (LDrawPart part in targetModel.AssignedParts)
        {
            translateABrick(part, part.TransformMatrix * modifyInvert);
        }

        targetModel.notifyModified();
    }

}
