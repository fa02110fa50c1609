/*
 * Holds a whole LDraw document as a list of models whose first entry is the main model, with later
 * submodels indexed by lowercase file name and separate catalogs for custom models. Loading splits
 * the lines into model ranges in two passes: all headers first, then every body. Writing either
 * emits the models in list order or walks every referenced part model breadth-first and embeds
 * them. Setting IsModified or changing ActiveModel invokes the delegates, and a static helper
 * reads a thumbnail out of a .io archive.
 */
using System;
using System.Text;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using Ionic.Zip;
using LitJson;

public class LDrawFile
{
    public delegate void VoidDelegate();

    /// <summary>
    /// Invoked on every IsModified assignment, including one that sets the same value or false.
    /// </summary>
    public VoidDelegate onModified;
    public VoidDelegate onPrepareActiveModelChanged;
    public VoidDelegate onActiveModelChanged;

    /// <summary>
    /// Index 0 is the main model; this order is the output order of writeToBuilder.
    /// </summary>
    private List<LDrawModel> models;
    /// <summary>
    /// Keyed by lowercase file name; a model added while the list is empty is not entered, because
    /// addSubModel and replaceSubModel map only when the list already held a model.
    /// </summary>
    private Dictionary<String, LDrawModel> modelFileNameMap;


    private Dictionary<string, LDrawModel> loadedCustomModelsDic;
    private Dictionary<string, List<IConnectivity>> loadedCustomConnDic;
    private Dictionary<string, List<ICollider>> loadedCustomColliderDic;

    private Dictionary<string, LDrawPathLibrary.PathType> nameToPathTypeMap;

    private string filePath;
    private LDrawModel activeModel;

    private byte[] thumbnailBytes;
    private Ins_InsData m_InsData;

    private bool isModified;

    public Version_Date SaveVersion { get; set; }

    public LDrawFile()
    {
        models = new List<LDrawModel>();
        loadedCustomModelsDic = new Dictionary<string, LDrawModel>();
        loadedCustomConnDic = new Dictionary<string, List<IConnectivity>>();
        loadedCustomColliderDic = new Dictionary<string, List<ICollider>>();
        modelFileNameMap = new Dictionary<string, LDrawModel>();
        nameToPathTypeMap = new Dictionary<string, LDrawPathLibrary.PathType>();
        // SaveVersion stays unset when no version info is available.
        if (LocalRepository.Instance.getVersionInfo() != null)
        {
            SaveVersion = LocalRepository.Instance.getVersionInfo().version;
        }
    }
    
    public LDrawFile(string filePath) : this()
    {
        // A missing file leaves the object empty: no path, no models, no active model.
        if (!File.Exists(filePath))
        {
            return;
        }
        this.filePath = filePath;
        initWithLines(File.ReadAllLines(filePath));
    }

    public LDrawFile(LDrawFile original) : this()
    {
        // The original's main model and its saved-as-submodel parts are added as the same objects,
        // so both files share them; addSubModel(part) recurses into nested submodels.
        addSubModel(original.models[0]);
        foreach (LDrawPart part in models[0].SubLDrawPartsList)
        {
            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                addSubModel(part);
            }
        }
    }

    public byte[] ThumbnailBytes
    {
        get
        {
            return thumbnailBytes;
        }
        set
        {
            this.thumbnailBytes = value;
        }
    }

    public Ins_InsData InsData
    {
        get
        {
            return m_InsData;
        }

        set
        {
            m_InsData = value;
            IsModified = true;
        }
    }
    
    public static byte[] ThumbnailBytesByPath(string path)
    {
        // Only paths ending in .io, in any letter case, are read; anything else gets null.
        if (!path.ToLower().EndsWith(".io"))
        {
            return null;
        }
        byte[] imageByte = null;
        using (MemoryStream ms = new MemoryStream())
        {
            ZipFile zip;

            zip = new ZipFile(path);
            {
                try
                {
                    zip.Password = "<zip-password>";
                    // Only the first entry named exactly "thumbnail.png" is extracted.
                    foreach (ZipEntry e in zip.Entries)
                    {
                        if (e.FileName.Equals("thumbnail.png"))
                        {
                            e.Extract(ms);
                            break;
                        }
                    }
                }
                finally
                {
                    // The bytes are taken in the finally block, so an archive without that entry
                    // yields an empty array rather than null; an exception still propagates after
                    // disposal.
                    zip.Dispose();
                    imageByte = ms.ToArray();
                }
            }
        }
        return imageByte;
    }

    public static string GetMetaString(LDrawFile ldrawFile)
    {
        JsonData jsonData = new JsonData();
        if (LocalRepository.Instance.getVersionInfo() != null)
        {
            jsonData["version"] = LocalRepository.Instance.getVersionInfo().version.ToString();
        }
        if (ldrawFile.ActiveModel != null)
        {
            jsonData["total_parts"] = ldrawFile.ActiveModel.TotalBricks;
        }
        return jsonData.ToJson();
    }

    public LDrawModel ActiveModel
    {
        get
        {
            return activeModel;
        }
        set
        {
            // The same reference fires neither delegate; otherwise prepare runs before the swap
            // and changed after it. initWithLines assigns the field directly and fires neither.
            if (activeModel != value)
            {
                if (onPrepareActiveModelChanged != null)
                    onPrepareActiveModelChanged();
                activeModel = value;
                if (onActiveModelChanged != null)
                    onActiveModelChanged();
            }
        }

    }

    public bool IsModified
    {
        get
        {
            return isModified;
        }
        set
        {
            isModified = value;
            if (onModified != null)
                onModified();
        }
    }

    public string FilePath
    {
        get
        {
            return filePath;
        }
        set
        {
            filePath = value;
            int startIndex = 0;
            int length = filePath.Length;
            // The name runs from after the last directory separator up to the last dot: with
            // separator '/', "/a/house.io" gives ModelName "house" and FileName "house.io".
            startIndex = filePath.LastIndexOf(Path.DirectorySeparatorChar) + 1;
            length = filePath.LastIndexOf('.');
            if (length == -1)
            {
                length = filePath.Length;
            }
            length = length - startIndex;

            // If the last dot comes before the last separator, the length turns negative; that
            // exception, like one from an empty model list, is swallowed, and both names stay as
            // they were.
            try
            {
                SubModels[0].ModelName = filePath.Substring(startIndex, length);
                SubModels[0].FileName = Path.GetFileName(filePath);
            }
            catch
            {

            }
        }
    }

    public List<LDrawModel> SubModels
    {
        get
        {
            return models;
        }
    }

    /// <summary>
    /// loaded custom submodel dic, <custom model file name(lower case), custom model >, sub model req filename need to match with this dic's key
    /// of custom connectivity and collider catalog
    /// </summary>
    public Dictionary<string, LDrawModel> CustomModelDic
    {
        get
        {
            return loadedCustomModelsDic;
        }
    }

    /// <summary>
    /// loaded sub model's connectivity catalog
    /// </summary>
    public Dictionary<string, List<IConnectivity>> CustomConnectivityDic
    {
        get
        {
            return loadedCustomConnDic;
        }
    }

    /// <summary>
    /// loaded sub model's collider catalog
    /// </summary>
    public Dictionary<string, List<ICollider>> CustomColliderDic
    {
        get
        {
            return loadedCustomColliderDic;
        }
    }

    /// <summary>
    /// loaded sub model's name to custom type map, used to distinguish submodel as 8/4831.dat's  PathType
    /// </summary>
    public Dictionary<string, LDrawPathLibrary.PathType> CustomNameToPathTypeMap
    {
        get
        {
            return nameToPathTypeMap;
        }
    }

    /// <summary>
    /// Duplicates by lowercase file name are ignored; the other keys replace ".dat", so "Foo.DAT"
    /// is stored as "foo.dat", "foo.conn" and "foo.col".
    /// </summary>
    public void addCustomModel(LDrawModel model)
    {
        if (CustomModelDic.ContainsKey(model.FileName.ToLower()))
            return;
        CustomModelDic.Add(model.FileName.ToLower(), model);
        CustomConnectivityDic.Add(model.FileName.ToLower().Replace(".dat", ".conn"), model.ConnectivityList);
        CustomColliderDic.Add(model.FileName.ToLower().Replace(".dat", ".col"), model.ColliderList);
        nameToPathTypeMap.Add(model.FileName.ToLower(), model.ModelType);
    }


    public bool initWithLines(string[] lines)
    {
        Range fileRange = new Range(0, lines.Length);

        // Limit current file's range
        Range modelRange;
        LDrawModel model;

        // pre-process
        // Insert a new model into models list for every "0 FILE <modelname>"
        int pos = 0;
        // The first pass creates one model per range with only its header parsed and registers it,
        // so every model is in the list and map before any body is loaded; the do-while means even
        // an empty line array yields one model.
        do
        {
            modelRange = LDrawModel.getRangeOfModel(lines, new Range(pos, lines.Length - pos));
            model = new LDrawModel();
            model.initHeaderWithLines(lines, modelRange);
            model.IsSubModel = true;
            addSubModel(model); // Insert new model into models list
            // Each next range starts one line past the previous range's end index.
            pos = modelRange.EndIndex + 1;

        } while (pos < fileRange.EndIndex);

        // load main part and each subpart
        pos = 0;
        // load every submodel into corresponding model
        for (int i = 0; i < models.Count; i++)
        {
            modelRange = LDrawModel.getRangeOfModel(lines, new Range(pos, lines.Length - pos));
            model = models[i];
            model.initWithLines(lines, modelRange);
            pos = modelRange.EndIndex + 1;
        }
        while (pos < fileRange.EndIndex) { }

        // INITIALIZE VARS
        if (models.Count > 0)
        {
            activeModel = models[0];
        }
        return false;
    }

    public void GenerateThumbnail()
    {
        // Bounding-box line drawers on both viewport cameras are switched off only while the
        // thumbnail renders.
        Camera editViewportMaincamera = null;
        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            editViewportMaincamera = ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<Camera>();
            ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<BoundBoxes_drawLines>().enabled = false;
            ViewportsManager.Instance.CurrentViewport.CameraForActionPaletteTrs.GetComponent<BoundBoxes_drawLines>().enabled = false;
        }

        RenderTexture rt = RenderTextureGenerator.generateRenderTexture(Screen.width, Screen.height, 8, 24);
        // This flag stays set on the active model after the call.
        ActiveModel.IsSubModel = true;
        CameraControlInfo existingCameraControlInfo = null;
        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            // The current orbit camera state is copied and passed to the renderer together with
            // the viewport camera; both stay null when there is no current viewport.
            existingCameraControlInfo = new CameraControlInfo();
            ViewportsManager.Instance.CurrentViewport.OrbitControl.exportTo(existingCameraControlInfo);
        }
        byte[] thumbnailBytes = RenderTextureWorld.current.RenderToByte(ActiveModel, rt, false, existingCameraControlInfo, editViewportMaincamera);
        this.ThumbnailBytes = thumbnailBytes;
        rt.Release();

        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<BoundBoxes_drawLines>().enabled = true;
            ViewportsManager.Instance.CurrentViewport.CameraForActionPaletteTrs.GetComponent<BoundBoxes_drawLines>().enabled = true;
        }
    }

    /// <summary>
    /// A model is swapped only when the quality setting is below 3, it is not saved as a submodel,
    /// and its lowercase name starts with "8/" and ends with ".dat"; it is then reloaded from the
    /// library by the file name extracted from that path. Otherwise the model comes back unchanged,
    /// and null stays null.
    /// </summary>
    public static LDrawModel GetModelForWeb(LDrawModel model)
    {
        if (model == null)
        {
            return null;
        }
        if (Preferences.Instance.Appearance.RenderingQuality >= 3)
        {
            return model;
        }
        if (model.IsSavedAsSubModel)
        {
            return model;
        }
        string modelName = model.ldrawModelName.ToLower();
        if (!modelName.EndsWith(".dat"))
        {
            return model;
        }
        if (!modelName.StartsWith("8/"))
        {
            return model;
        }
        modelName = LDrawPathLibrary.extractFileNameFromPath(modelName);
        return ModelLibrary.Instance.getModelForFileNameReload(modelName, false);
    }

    private LDrawModel getModelForPart(LDrawPart part)
    {
        // Tries the part's own model first, passed through GetModelForWeb; if that yields null or
        // the part has no model, it looks up the part name in the library, and if that also fails
        // it returns part.Model, which may itself be null.
        LDrawModel model = part.Model;
        if (model != null)
        {
            model = GetModelForWeb(model);
            if (model != null)
            {
                return model;
            }
        }

        model = ModelLibrary.Instance.getModelForFileNameReload(part.PartName, false);
        if (model == null)
        {
            return part.Model;
        }
        else
        {
            return model;
        }
    }

    public string writeWithEmbeddingPartsLibrary(bool withBLId)
    {
        // Part file names already resolved, so each name is looked up once even when many models
        // reference it; .dat names are reduced to their file name first.
        HashSet<string> hashedModelNames = new HashSet<string>();
        // Shadows the models field: every model reached by the walk, which becomes the output set.
        HashSet<LDrawModel> models = new HashSet<LDrawModel>();
        // Items are taken from the front and appended at the back, giving breadth-first order from
        // the main model.
        List<LDrawModel> queue = new List<LDrawModel>();

        queue.Add(this.SubModels[0]);
        HashSet<LDrawModel> atlasModels = new HashSet<LDrawModel>();

        // Below quality 2 the path library is switched to mode 2 for the walk and set back to the
        // quality value afterwards.
        if (Preferences.Instance.Appearance.RenderingQuality < 2)
        {
            LDrawPathLibrary.Instance.LibraryMode = 2;
        }

        while (queue.Count != 0)
        {
            LDrawModel lDrawModel = queue[0];
            queue.RemoveAt(0);

            // A model reached twice through different names is processed once.
            if (models.Contains(lDrawModel))
            {
                continue;
            }

            // Models with an atlas are collected but not expanded or added here;
            // ReplaceModelWithAtlasForWeb later receives them together with the walked set.
            if (lDrawModel.Atlas != null)
            {
                atlasModels.Add(lDrawModel);
                continue;
            }

            foreach (LDrawStep step in lDrawModel.Steps)
            {
                foreach (LDrawPrimitive sub in step.SubPrimitives)
                {
                    if (sub is LDrawPart)
                    {
                        LDrawPart part = sub as LDrawPart;
                        string modelFile = part.PartName.ToLower();

                        if (modelFile.EndsWith(".dat"))
                        {
                            modelFile = LDrawPathLibrary.extractFileNameFromPath(modelFile);
                        }

                        if (hashedModelNames.Contains(modelFile))
                        {
                            continue;
                        }
                        hashedModelNames.Add(modelFile);
                        LDrawModel partModel = getModelForPart(part);
                        if (partModel != null)
                        {
                            queue.Add(partModel);
                        }
                    }
                }
            }
            models.Add(lDrawModel);
        }

        if (atlasModels.Count > 0)
        {
            LDrawTextureAtlas.ReplaceModelWithAtlasForWeb(atlasModels, models);
        }

        if (Preferences.Instance.Appearance.RenderingQuality < 2)
        {
            LDrawPathLibrary.Instance.LibraryMode = Preferences.Instance.Appearance.RenderingQuality;
        }

        System.Text.StringBuilder stringBuilder = new StringBuilder();

        foreach (LDrawModel lDrawModel in models)
        {
            // Models that PartIdInfoManager marks as removable are left out of the text.
            if (PartIdInfoManager.Instance.CanRemovedInEmbeddingFile(lDrawModel))
            {
                continue;
            }
            lDrawModel.writeToBuilder(withBLId, stringBuilder);
        }

        // trim off the new line at the end
        string ret = stringBuilder.ToString();
        // Only one trailing CRLF is removed.
        if (ret.EndsWith("\r\n"))
        {
            return ret.Substring(0, ret.Length - 2);
        }
        return ret;
    }

    public string write(bool withBLId, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        StringBuilder stringBuilder = new StringBuilder();
        writeToBuilder(withBLId, stringBuilder, oldVersion, nameConversionDic);
        return stringBuilder.ToString();
    }

    public void writeToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        // A lone model is written through writeModelToBuilder; with several, each model's
        // writeToBuilder runs in list order, main model first.
        if (SubModels.Count == 1)
        {
            SubModels[0].writeModelToBuilder(withBLId, stringBuilder, oldVersion, nameConversionDic);
            return;
        }
        foreach (LDrawModel m in SubModels)
        {
            m.writeToBuilder(withBLId, stringBuilder, oldVersion, nameConversionDic);
        }
    }

    #region Submodel Features
	

    /// <summary>
    /// called from main model, if can't found, create
    /// </summary>
    public void addSubModel(LDrawPart part)
    {
        // A model not yet listed is renamed when its file name is already mapped: part name, model
        // name, file name and description all become the newSubModelName value, such as "Door
        // Copy". It is then added, and its own saved-as-submodel parts are handled recursively,
        // with the Contains check stopping repeats. For a model that is already listed, only the
        // part name is synced to the model's file name when the two differ ignoring case.
        if (!models.Contains(part.Model))
        {
            // if the submodel name is already taken
            if (!isNewSubModel(part.Model))
            {
                // make the submodel name unique
                part.PartName = part.Model.ModelName = part.Model.FileName = part.Model.Description = newSubModelName(part.Model.ModelName);
            }

            addSubModel(part.Model);
            if (part.Model.SubLDrawPartsList != null)
            {
                foreach (LDrawPart subPart in part.Model.SubLDrawPartsList)
                {
                    if (subPart.Model != null && subPart.Model.IsSavedAsSubModel)
                    {
                        addSubModel(subPart);
                    }
                }
            }
        }
        else if (part.PartName.ToLower() != part.Model.FileName.ToLower())
        {
            // for keep the 1.1 format name
            part.PartName = part.Model.FileName;
        }
    }


    /// <summary>
    /// Unlike addSubModel, a model whose lowercase file name is already mapped takes over the map
    /// entry, and the earlier model is removed from the list; the library receives it with true
    /// instead of false.
    /// </summary>
    public void replaceSubModel(LDrawModel model, bool registerToModelLibrary = true)
    {
        if (models.Contains(model) || model == null)
        {
            return;
        }
        models.Add(model);

        if (models.Count > 1)
        {
            if (modelFileNameMap.ContainsKey(model.FileName.ToLower()))
            {
                LDrawModel existedModel = modelFileNameMap[model.FileName.ToLower()];
                models.Remove(existedModel);
            }

            modelFileNameMap[model.FileName.ToLower()] = model;
            if (registerToModelLibrary)
                ModelLibrary.Instance.addSubModel(model, true);
        }
        IsModified = true;
    }

    /// <summary>
    /// 1) register to model library 2)use filename(lower case) as key, save in models, modelFileNameMap and ModelLibrary.Instance.LoadModelMap or ModelLibrary.Instance.LoadedSubModels
    /// </summary>
    public void addSubModel(LDrawModel model, bool registerToModelLibrary = true)
    {
        // Null and already listed models are ignored without touching IsModified.
        if (models.Contains(model) || model == null)
        {
            return;
        }
        models.Add(model);

        if (models.Count > 1)
        {
            // On a file name clash the new model is still listed, but the map keeps the first one
            // and the library is not told.
            if (!modelFileNameMap.ContainsKey(model.FileName.ToLower()))
            {
                modelFileNameMap.Add(model.FileName.ToLower(), model);

                if (registerToModelLibrary)
                    ModelLibrary.Instance.addSubModel(model, false);
            }
        }
        // Fires onModified during loading too, since initWithLines adds each model through here.
        IsModified = true;
    }

    public void removeSubModel(LDrawModel model, bool removeFromModelLibrary = true)
    {
        // IsModified is not set here; the library entry is removed by the same lowercase key.
        models.Remove(model);
        modelFileNameMap.Remove(model.FileName.ToLower());
        if (removeFromModelLibrary)
            ModelLibrary.Instance.LoadedSubModels.Remove(model.FileName.ToLower());
    }

    /// <returns>check the key is in modelFileNameMap</returns>
    public bool isNewSubModel(LDrawModel model)
    {
        return !modelFileNameMap.ContainsKey(model.FileName.ToLower());
    }


    /// <summary>
    /// generate new unique subModel group name in format "SubModel Group X"
    /// </summary>
    public string newSubModelName()
    {
        // Counting starts at 1 and checks lowercase keys: with "submodel group 1" and "submodel
        // group 2" taken, the result is "SubModel Group 3".
        int counter = 1;
        string name = "SubModel Group " + counter;
        while (modelFileNameMap.ContainsKey(name.ToLower()))
        {
            counter += 1;
            name = "SubModel Group " + counter;
        }
        return name;
    }

    public string newSubModelName(string originalName)
    {
        // "Door" yields "Door Copy", then "Door Copy 2", "Door Copy 3"; there is no "Copy 1".
        int counter = 1;
        string name = originalName + " Copy";
        while (modelFileNameMap.ContainsKey(name.ToLower()))
        {
            counter += 1;
            name = originalName + " Copy " + counter;
        }
        return name;
    }

    /// <summary>
    /// wrapper of modelFileNameMap[modelFileName]
    /// </summary>
    /// <param name="modelFileName">lower cased model file name, name of 8/4831.dat is 4831.dat without 8/</param>
    public LDrawModel getSubModelForModelFileName(string modelFileName)
    {
        // An exact, case-sensitive match; a model that entered an empty list is absent from the
        // map and gives null.
        if (modelFileNameMap.ContainsKey(modelFileName))
        {
            return modelFileNameMap[modelFileName];
        }
        return null;
    }


    #endregion

}
