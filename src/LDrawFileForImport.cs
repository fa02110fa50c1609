/*
 * Imports a model file and chooses a reader by its extension: a zipped .io archive, an LXF/LXFML
 * file converted to LDraw text, or a plain LDraw text file. Every path hands its text lines to
 * initWithLines. initWithLines first registers each submodel header under a unique lowercase name,
 * both in this object and in ModelLibrary, and records any renames. It then parses each body and
 * points part references at the renamed submodels. For .io archives, custom part, connectivity and
 * collider entries are parsed first into dictionaries on BelleMex.Instance.LoadedFile, which the
 * global libraries are given. onImportCompleted fires at the end of DoWork unless an early return
 * for a missing file or archive entry skips it.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Ionic.Zip;



/// <summary>
/// Holds the submodels of one imported file plus the rename table built while registering them, so
/// it must be filled by a single initWithLines call on an empty instance.
/// </summary>
public class LDrawFileForImport
{
    public delegate void LDrawFileForImportDelegate(LDrawFileForImport file);
    public delegate void VoidDelegate();

    public VoidDelegate onModified;
    public VoidDelegate onActiveModelChanged;
    /// <summary>
    /// Raised by DoWork with this instance once reading ends; the path constructor runs DoWork
    /// before a caller can assign it.
    /// </summary>
    public LDrawFileForImportDelegate onImportCompleted;
    /// <summary>
    /// Ordered as the submodel blocks appear in the file; the first becomes the active model.
    /// </summary>
    List<LDrawModel> models;
    /// <summary>
    /// Keys are lowercased FileName values taken when a model is added, so later changes to
    /// FileName leave stale keys.
    /// </summary>
    Dictionary<string, LDrawModel> modelFileNameMap;
    string m_filePath;
    LDrawModel activeModel;
    /// <summary>
    /// Maps a lowercased original submodel name to the unique name it was given when it clashed
    /// with an already loaded one.
    /// </summary>
    Dictionary<string, string> modelNameConvertingMap = new Dictionary<string, string>();
    bool isModified;

    public LDrawFileForImport()
    {
        models = new List<LDrawModel>();
        modelFileNameMap = new Dictionary<string, LDrawModel>();
        onImportCompleted = null;
    }
    /// <summary>
    /// DoWork needs m_filePath, so the parameterless constructor alone leaves DoWork to throw on
    /// the null path.
    /// </summary>
    public LDrawFileForImport(string filePath):
        this()
    {
        m_filePath = filePath;
        DoWork();
    }
    /// <summary>
    /// Assigning the current value raises nothing; initWithLines sets the field directly, so the
    /// first active model also raises nothing.
    /// </summary>
    public LDrawModel ActiveModel {
        get => activeModel;
        set {
            if (activeModel != value) {
                activeModel = value;
                onActiveModelChanged?.Invoke();
            }
        }
    }
    /// <summary>
    /// onModified fires only on an actual change, so setting true twice notifies once.
    /// </summary>
    public bool IsModified {
        get => isModified;
        set {
            if (isModified == value) return;
            isModified = value;
            if (onModified != null) onModified();
        }
    }
    public string FilePath {
        get => m_filePath;
        set => m_filePath = value;
    }
    /// <summary>
    /// Returns the live list, so callers that add or remove entries bypass the name maps.
    /// </summary>
    public List<LDrawModel> SubModels => models;
    public Version_Date SaveVersion {
        get; set;
    }

    public void DoWork()
    {
        if (m_filePath.ToLower().EndsWith(".io"))
        {
            try
            {
                ZipFile zip = new ZipFile(m_filePath);
                zip.Password = "<zip-password>";
                ZipEntry infoData = null;
                ZipEntry thumbnailData = null;
                ZipEntry ldrData = null;
                List<ZipEntry> customAssets = null;//CustomPartsフォルダの中のファイル
                // modelv1.ldr always wins: if model.ldr comes first it is later overwritten, and
                // if it comes after, the null check skips it.
                foreach (ZipEntry data in zip.Entries)//ファイルの中身を読んで分類
                {
                    if (data.FileName.Equals("thumbnail.png"))
                    {
                        thumbnailData = data;
                    }
                    else if (data.FileName.Equals("modelv1.ldr"))
                    {
                        ldrData = data;
                    }
                    else if (data.FileName.Equals(".info"))
                    {
                        infoData = data;
                    }
                    else if (ldrData == null && data.FileName.Equals("model.ldr"))//前のファイルがない時
                    {
                        ldrData = data;
                    }
                    else if (data.FileName.StartsWith("CustomParts"))
                    {
                        // Directory entries are dropped, and the list is created only on first
                        // use, so null means no CustomParts entries.
                        customAssets ??= new List<ZipEntry>(); if (!data.IsDirectory) customAssets.Add(data);

                    }
                }
                // Both the thumbnail and a model entry are required; without them DoWork returns
                // and onImportCompleted is not raised.
                if (thumbnailData == null || ldrData == null)
                {
                    return;
                }
                MemoryStream ms = null;
                //カスタムパーツをメインの辞書に入れていく
                ModelLibrary.Instance.LoadedCustomLDrawModels = BelleMex.Instance.LoadedFile.CustomModelDic;
                ConnectivityLibrary.Instance.loadedCustomConnectivityMap = BelleMex.Instance.LoadedFile.CustomConnectivityDic;
                ColliderLibrary.Instance.loadedCustomColliderMap = BelleMex.Instance.LoadedFile.CustomColliderDic;
                LDrawPathLibrary.Instance.customNameToPathTypeMap = BelleMex.Instance.LoadedFile.CustomNameToPathTypeMap;
                if (customAssets != null)
                {
                    // One failing entry, for example a duplicate key rejected by Add, stops the
                    // remaining custom assets, but the main model is still read.
                    try
                    {
                        foreach (ZipEntry data in customAssets)
                        {
                            ms = new MemoryStream();
                            data.Extract(ms);//ファイルを取り出す
                            if (data.FileName.EndsWith(".dat"))//ファイルに含まれているのが.datだったら
                            {
                                LDrawModel lDrawModel = new LDrawModel();
                                lDrawModel.IsCustomModelInIO = true;
                                string[] lines = Encoding.UTF8.GetString(ms.ToArray()).Split(new char[] { '\n' });
                                // A custom .dat is registered only when its own parse reports
                                // success.
                                if (lDrawModel.initWithLines(lines, new Range(0, lines.Length)))
                                {
                                    lDrawModel.FileName = LDrawPathLibrary.extractFileNameFromPath(data.FileName);//ファイル名の更新
                                    BelleMex.Instance.LoadedFile.CustomModelDic.Add(LDrawPathLibrary.extractFileNameFromPath(data.FileName), lDrawModel);
                                    //ディレクトリを確認して、パスの種類もセット
                                    if (data.FileName.Contains("/s/"))
                                    {
                                        BelleMex.Instance.LoadedFile.CustomNameToPathTypeMap.Add(lDrawModel.FileName, LDrawPathLibrary.PathType.Parts_S);
                                    }
                                    else if (data.FileName.Contains("/p/"))
                                    {
                                        BelleMex.Instance.LoadedFile.CustomNameToPathTypeMap.Add(lDrawModel.FileName, LDrawPathLibrary.PathType.P);
                                    }
                                    else
                                    {
                                        BelleMex.Instance.LoadedFile.CustomNameToPathTypeMap.Add(lDrawModel.FileName, LDrawPathLibrary.PathType.Parts);
                                    }
                                }
                            }
                            else if (data.FileName.EndsWith(".conn"))
                            {
                                // Extract leaves the stream positioned at its end, so it must be
                                // rewound before the BinaryReader reads; the .dat and .col
                                // branches use ToArray, which ignores position.
                                ms.Position = 0;
                                BinaryReader reader = new BinaryReader(ms);
                                ICollection<IPhysics> conns = Connectivity.parseConnectivities(reader);
                                reader.Close();
                                List<IConnectivity> parsedConns = new List<IConnectivity>();
                                foreach (IPhysics conn in conns)
                                {
                                    // The as cast yields null for items that are not
                                    // IConnectivity, so such items are stored as null entries.
                                    parsedConns.Add(conn as IConnectivity);
                                }
                                BelleMex.Instance.LoadedFile.CustomConnectivityDic.Add(LDrawPathLibrary.extractFileNameFromPath(data.FileName), parsedConns);
                            }
                            else if (data.FileName.EndsWith(".col"))
                            {
                                string[] lines = Encoding.UTF8.GetString(ms.ToArray()).Split(new char[] { '\n' });
                                List<ICollider> parsedCols = new List<ICollider>();
                                foreach (string line in lines)//要素をlinesからstringに順に入れて回す
                                {
                                    IPhysics physics = Connectivity.parseCollider(line);
                                    // Lines that do not parse, and lines that parse as
                                    // connectivity rather than colliders, are left out.
                                    if (physics != null && physics.PhysicsType != PhysicalT.Connectivity)
                                    {
                                        parsedCols.Add(physics as ICollider);
                                    }
                                }
                                BelleMex.Instance.LoadedFile.CustomColliderDic.Add(LDrawPathLibrary.extractFileNameFromPath(data.FileName), parsedCols);
                            }
                            ms.Close();
                        }

                    } catch (Exception ex)
                    {
                        Debug.Log(ex);
                    }
                }
                ms = new MemoryStream();
                ldrData.Extract(ms);
                // The main model is read only after the custom dictionaries are filled.
                initWithLines(Encoding.UTF8.GetString(ms.ToArray()).Split(new char[] { '\n' }));
                ms.Close();
                if (infoData != null)
                {
                    ms = new MemoryStream();
                    infoData.Extract(ms);
                    string infoStr = Encoding.UTF8.GetString(ms.ToArray());
                    try
                    {
                        // SaveVersion comes from the "version" key of the .info JSON; bad JSON or
                        // a missing key is ignored and leaves SaveVersion as it was.
                        JsonData jsData = JsonMapper.ToObject(infoStr);
                        Version_Date ver = new Version_Date();
                        ver.SetVersion(jsData["version"].ToString());
                        SaveVersion = ver;
                    }
                    catch { }
                    ms.Close();
                }
                zip.Dispose();
            }
            catch//エラーが出たらここ
            {
                // Fallback after any failure above: the archive is reopened without a password and
                // only model.ldr is read; all errors are swallowed here, so onImportCompleted
                // still fires afterwards.
                try
                {
                    ZipFile zip = new ZipFile(m_filePath);
                    ZipEntry thumbnailData = null;
                    ZipEntry ldrData = null;
                    foreach (ZipEntry data in zip.Entries)
                    {
                        if (data.FileName.Equals("thumbnail.png"))
                        {
                            thumbnailData = data;
                        }
                        else if (data.FileName.Equals("model.ldr"))
                        {
                            ldrData = data;
                        }
                    }
                    if (thumbnailData == null || ldrData == null)
                    {
                        return;
                    }
                    MemoryStream ms = new MemoryStream();
                    ldrData.Extract(ms);
                    initWithLines(Encoding.UTF8.GetString(ms.ToArray()).Split(new char[] { '\n' }));
                    ms.Close();
                    zip.Dispose();
                }
                catch { }
            }
        }
        else if (m_filePath.ToLower().EndsWith(".lxf") || m_filePath.ToLower().EndsWith(".lxfml"))//LEGO LXF形式
        {
            LDDLDrawConverter converter = LDDLDrawConverter.Instacne;
            // Converter progress is forwarded to BelleMex listeners while the conversion runs.
            converter.onProgressChanged += delegate (string text, long c, long t)
            {
                if (BelleMex.Instance.onProgressChanged != null)
                    BelleMex.Instance.onProgressChanged(text, c, t);
            };
            initWithLines(converter.convertLxfToLdr(m_filePath).Split(new char[] { '\n' }));
        }
        else
        {//LDraw形式
            // A missing file returns without raising onImportCompleted.
            if (!File.Exists(m_filePath))
            {
                return;
            }
            // ReadAllLines strips line endings, while the archive and LXF paths split on '\n'
            // only, so CRLF text keeps a trailing '\r' on each line.
            initWithLines(File.ReadAllLines(m_filePath));
        }

        onImportCompleted?.Invoke(this);
    }
    /// <summary>
    /// Header pass first, body pass second: all submodel names, and any renames, must be known
    /// before a body's part references are rewritten, including references to submodels defined
    /// further down.
    /// </summary>
    public bool initWithLines(string[] lines)
    {
        Range rangeOfFile = new Range(0, lines.Length);

        {
            Range rangeOfSubModel;
            int idx1 = 0;
            LDrawModel subModel;

            do
            {
                // Finds the next submodel block at or after idx1; the do-while runs at least once,
                // so even an empty array adds one submodel.
                rangeOfSubModel = LDrawModel.getRangeOfModel(lines, new Range(idx1, lines.Length - idx1));
                subModel = new LDrawModel();
                subModel.initHeaderWithLines(lines, rangeOfSubModel);
                // A model with no name lines is named after its file, as LDrawFile names it.
                if (string.IsNullOrEmpty(subModel.FileName))
                    subModel.FileName = Path.GetFileName(m_filePath);
                addSubModel(subModel);

                // The next search starts just past the block, and the loop ends once idx1 reaches
                // the end of the file range.
                idx1 = (rangeOfSubModel.EndIndex + 1);

            } while (idx1 < rangeOfFile.EndIndex);
        }

        {
            Range rangeOfSubModel;
            int idx1 = 0;
            LDrawModel subModel;
            // Recomputes the same block ranges in the same order, so models[i] matches block i
            // only if models was empty before this call.
            for (int i = 0; i < models.Count; ++i)
            {
                rangeOfSubModel = LDrawModel.getRangeOfModel(lines, new Range(idx1, lines.Length - idx1));
                subModel = models[i];

                subModel.initWithLines(lines, rangeOfSubModel);

                foreach (LDrawStep step in subModel.Steps)
                {
                    foreach (LDrawPrimitive prim in step.SubPrimitives)
                    {
                        string newName;
                        // Part names are compared lowercased, and a renamed part drops its Model
                        // because that belonged to the old name.
                        if (prim is LDrawPart && modelNameConvertingMap.TryGetValue((prim as LDrawPart).PartName.ToLower(), out newName))
                        {
                            (prim as LDrawPart).PartName = newName;
                            (prim as LDrawPart).Model = null;
                        }
                    }
                }
                idx1 = (rangeOfSubModel.EndIndex + 1);
            }

            while (idx1 < rangeOfFile.EndIndex)
            {

            }
        }
        // Any submodel whose FileName is a key in the rename table gets the new name in all four
        // of its name fields.
        for (int i = 0; i < models.Count; ++i)
        {
            string newName;
            if (modelNameConvertingMap.TryGetValue(models[i].FileName.ToLower(), out newName))
            {
                (models[i].ModelName, models[i].Description, models[i].FileName, models[i].ldrawModelName) = (newName, newName, newName, newName);
            }
        }
        if (models.Count > 0)
        {
            activeModel = models[0];
        }

        return false;
    }
    /// <summary>
    /// A single submodel is written with writeModel; several are concatenated with write. One
    /// trailing CRLF is then removed, so "x\r\n" becomes "x".
    /// </summary>
    public string write(bool withBLId)
    {
        string contents = string.Empty;
        if (SubModels.Count == 1)
        {
            contents = SubModels[0].writeModel(withBLId);
        }
        else
        {
            foreach (LDrawModel m in SubModels)
            {
                contents += m.write(withBLId, null);
            }
        }

        if (contents.EndsWith("\r\n"))
        {
            return contents.Substring(0, contents.Length - 2);
        }
        return contents;
    }
    /// <summary>
    /// A name already in ModelLibrary, or one renamed earlier in this file, gets a new unique name.
    /// Example: with "a.ldr" loaded, this model becomes "a.ldr Copy", or "a.ldr Copy 2" if that is
    /// taken, and the table maps "a.ldr" to it.
    /// </summary>
    public void addSubModel(LDrawModel model)
    {
        models.Add(model);

        if (ModelLibrary.Instance.LoadedSubModels.ContainsKey(model.FileName.ToLower()) || modelNameConvertingMap.TryGetValue(model.FileName.ToLower(), out _))
        {
            model.FileName = modelNameConvertingMap[model.FileName.ToLower()] = newSubModelName(model.FileName);
        }

        modelFileNameMap[model.FileName.ToLower()] = model;
        ModelLibrary.Instance.addSubModel(model, false);
    }
    /// <summary>
    /// Keys are derived from the current FileName, so the model must not have been renamed since it
    /// was added.
    /// </summary>
    public void removeSubModel(LDrawModel model)
    {
        models.Remove(model);
        modelFileNameMap.Remove(model.FileName.ToLower());
        ModelLibrary.Instance.LoadedSubModels.Remove(model.FileName.ToLower());
    }

    /// <summary>
    /// Returns the first free "SubModel Group N" counting from 1, checked lowercased against both
    /// the library and this file.
    /// </summary>
    public string newSubModelName()
    {
        int idx = 1;
        string candi = "SubModel Group " + idx;

        while (ModelLibrary.Instance.LoadedSubModels.ContainsKey(candi.ToLower()) || modelFileNameMap.ContainsKey(candi.ToLower()))
        {
            idx++;
            candi = "SubModel Group " + idx;
        }
        return candi;
    }
    /// <summary>
    /// Numbering skips 1: "X Copy", then "X Copy 2", "X Copy 3", until no lowercase clash remains.
    /// </summary>
    public string newSubModelName(string originalName)
    {
        int idx = 1;
        string candi = originalName + " Copy";
        string candiLower = candi.ToLower();
        while (ModelLibrary.Instance.LoadedSubModels.ContainsKey(candiLower) || modelFileNameMap.ContainsKey(candiLower))
        {
            idx++;
            candi = originalName + " Copy " + idx;
            candiLower = candi.ToLower();
        }
        return candi;
    }

    /// <summary>
    /// Lookup is case-insensitive through lowercasing; it returns null when the name is absent and
    /// throws on a null name.
    /// </summary>
    public LDrawModel getSubModelForModelFileName(string modelFileName)
    {
        if (modelFileNameMap.TryGetValue(modelFileName.ToLower(), out LDrawModel val))
        {
            return val;
        }
        return null;
    }
}
