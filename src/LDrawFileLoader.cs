/*
 * Loads a model file, chosen by its extension, into an LDrawFile and passes the result or null to
 * a callback. Zip-based .io and .mo archives are opened with a password and their entries are
 * sorted by name. Custom part geometry, connectivity and collider data are parsed into the file's
 * dictionaries before the main model is read, and then the save version, thumbnail and instruction
 * data are attached. If any of that throws, the archive is reopened without a password and only
 * model.ldr is read. .lxf and .lxfml files go through the LDD converter with progress forwarded,
 * and .ldr and .mpd files are read directly. Files with no save version, or one below 2.1.3_2,
 * have a fixed set of colour codes remapped before the callback runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Ionic.Zip;
using LitJson;

public class LDrawFileLoader {
	/// <summary>
	/// Receives the loaded file, or null when no model could be read or the extension is not
	/// recognised.
	/// </summary>
	public delegate void LDrawFileCallback(LDrawFile file);
    /// <summary>
    /// Matches the converter's progress event: a text label and two long values, passed on
    /// unchanged.
    /// </summary>
    public delegate void StringLongLongDelegate(string text, long a, long b);
    public StringLongLongDelegate onProgressChanged;

    /// <summary>
    /// Set only by set; doWork calls ToLower on it, so set must run before doWork.
    /// </summary>
    private string path = null;
    private LDrawFileCallback callback;
    /// <summary>
    /// Assigned only in the .lxf/.lxfml branch, so Terminate has a converter to cancel only after
    /// such a load has started.
    /// </summary>
    private LDDLDrawConverter lddLDrawConverter = null;
    private bool m_IsTerminated = false;

    public LDrawFileLoader() { }

    /// <summary>
    /// Only stores the arguments; nothing is read until doWork is called.
    /// </summary>
    public void set(string path, LDrawFileCallback callback) {

        this.path = path;
        this.callback = callback;
    }

    /// <summary>
    /// Runs synchronously on the calling thread and picks a branch from the lowercased extension.
    /// When nothing matches, file stays null and the callback receives null.
    /// </summary>
    public void doWork() {

        LDrawFile file = null;
        if (path.ToLower().EndsWith(".io") || path.ToLower().EndsWith(".mo") ) {

            try
            {
                ZipFile iofile = new ZipFile(path);
                // The first attempt opens the archive with a password. Any exception thrown
                // anywhere in this try block drops into the outer catch, which retries without
                // one.
                iofile.Password = "<zip-password>";
                ZipEntry infoEntry = null;
				ZipEntry thumbnailEntry = null;
				ZipEntry modelEntry = null;
				ZipEntry insEntry = null;
				List<ZipEntry> ltrImageEntries = null;
				List<ZipEntry> customPartsEntries = null;

                // Entries are matched by exact name or by prefix. Any name not listed here is
                // ignored.
                foreach (ZipEntry entry in iofile.Entries)
                {
                    if (entry.FileName.Equals("thumbnail.png"))
                    {
                        thumbnailEntry = entry;
                    }
                    else if (entry.FileName.Equals("modelv1.ldr"))
                    {
                        // modelv1.ldr replaces any earlier choice, but model.ldr (next branch)
                        // only fills an empty slot, so modelv1.ldr wins in either entry order.
                        modelEntry = entry;
                    }
                    else if (modelEntry == null && entry.FileName.Equals("model.ldr"))
                    {
                        modelEntry = entry;
                    }
                    else if (entry.FileName.Equals("model.ins"))
                    {
                        insEntry = entry;
                    }
                    else if (entry.FileName.Equals(".info")) {

                        infoEntry = entry;
                    }
                    else if (entry.FileName.StartsWith("ImageResource"))
                    {
                        if (ltrImageEntries == null)
                        {
                            ltrImageEntries = new List<ZipEntry>();
                        }

                        ltrImageEntries.Add(entry);
                    }
                    else if (entry.FileName.StartsWith("CustomParts"))
                    {
                        if (customPartsEntries == null)
                        {
                            customPartsEntries = new List<ZipEntry>();
                        }

                        // Directory entries under CustomParts are skipped, but the list is still
                        // created, so it can be non-null and empty.
                        if (!entry.IsDirectory)
                        {
                            customPartsEntries.Add(entry);
                        }
                    }
                }

                // Without a model entry the callback gets null and doWork returns before the
                // version remap and the final callback.
                if (modelEntry == null)
                {
                    callback(null);
                    return;
                }
				
				MemoryStream memStream = null;

				file = new LDrawFile();
                // The shared libraries are pointed at this file's own dictionaries before anything
                // is parsed. The custom parts added below therefore land in the same dictionary
                // objects the libraries hold.
                ModelLibrary.Instance.LoadedCustomLDrawModels = file.CustomModelDic;
                ConnectivityLibrary.Instance.loadedCustomConnectivityMap = file.CustomConnectivityDic;
                ColliderLibrary.Instance.loadedCustomColliderMap = file.CustomColliderDic;
                LDrawPathLibrary.Instance.customNameToPathTypeMap = file.CustomNameToPathTypeMap;

                //read creator box custom parts datas.
                if (customPartsEntries != null)
                {
                    // An exception in this loop is logged and skips the remaining custom parts.
                    // The main model below still loads.
                    try
                    {
                        string partName;
                        foreach (ZipEntry entry in customPartsEntries)
                        {
                            memStream = new MemoryStream();
                            partName = entry.FileName;
                            entry.Extract(memStream);

                            // The name is lowercased after extraction, so the extension tests, the
                            // /s/ and /p/ checks and the dictionary keys are all lowercase.
                            partName = partName.ToLower();
                            if (partName.EndsWith(".dat"))
                            {
                                LDrawModel model = new LDrawModel();
                                model.IsCustomModelInIO = true;
                                string[] lines = System.Text.Encoding.UTF8.GetString(memStream.ToArray()).Split('\n');

                                // Only a .dat that parses is registered. Its key comes from
                                // extractFileNameFromPath, so "customparts/parts/s/abc.dat"
                                // becomes "s/abc.dat" and "customparts/parts/abc.dat" becomes
                                // "abc.dat".
                                if (model.initWithLines(lines, new Range(0, lines.Length)))
                                {
                                    model.FileName = LDrawPathLibrary.extractFileNameFromPath(partName);
                                    file.CustomModelDic[model.FileName] = model;

                                    // The folder sets the type: "/s/" is tested first and gives
                                    // Parts_S, then "/p/" gives P, and anything else gives Parts.
                                    if (partName.Contains("/s/"))
                                    {
                                        model.ModelType = LDrawPathLibrary.PathType.Parts_S;
                                        file.CustomNameToPathTypeMap[model.FileName] = LDrawPathLibrary.PathType.Parts_S;
                                    }
                                    else if (partName.Contains("/p/"))
                                    {
                                        model.ModelType = LDrawPathLibrary.PathType.P;
                                        file.CustomNameToPathTypeMap[model.FileName] = LDrawPathLibrary.PathType.P;
                                    }
                                    else
                                    {
                                        model.ModelType = LDrawPathLibrary.PathType.Parts;
                                        file.CustomNameToPathTypeMap[model.FileName] = LDrawPathLibrary.PathType.Parts;
                                    }
                                }
                            }
                            else if (partName.EndsWith(".conn")) {

                                // Extract leaves the stream positioned at its end, so it is
                                // rewound before the binary parse.
                                memStream.Position = 0;
                                BinaryReader br = new BinaryReader(memStream);
                                var iphysicsList = Connectivity.parseConnectivities(br);
                                br.Close();

                                List<IConnectivity> tmpList = new List<IConnectivity>();
                                foreach (var iphysics in iphysicsList)
                                {
                                    // The `as` cast stores null for any parsed element that is not
                                    // an IConnectivity.
                                    tmpList.Add(iphysics as IConnectivity);
                                }

                                // Add throws when two .conn entries share a key, and the catch
                                // above then ends custom-part loading.
                                file.CustomConnectivityDic.Add(LDrawPathLibrary.extractFileNameFromPath(partName), tmpList);

                            }
                            else if (partName.EndsWith(".col"))
                            {
                                // Each line is parsed on its own. Null results and results of type
                                // Connectivity are dropped, and only colliders are kept.
                                string[] lines = System.Text.Encoding.UTF8.GetString(memStream.ToArray()).Split('\n');

                                List<ICollider> colliders = new List<ICollider>();
                                for (int i = 0; i < lines.Length; i++)
                                {
                                    string lineStr = lines[i];
                                    IPhysics iCollider = Connectivity.parseCollider(lineStr);

                                    if (iCollider != null && iCollider.PhysicsType != PhysicalT.Connectivity)
                                    {
                                        colliders.Add(iCollider as ICollider);
                                    }
                                }

                                file.CustomColliderDic.Add(LDrawPathLibrary.extractFileNameFromPath(partName), colliders);
                            }
                            memStream.Close(); 
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.Log(ex);
                    }
                }

                memStream = new MemoryStream();
                modelEntry.Extract(memStream);

                // The main model is parsed only after the custom-part dictionaries have been
                // filled.
                file.initWithLines(System.Text.Encoding.UTF8.GetString(memStream.ToArray()).Split('\n'));
                memStream.Close();           
				

                // Every part inside a flexible-brick submodel is forced to colour code 16,
                // whatever colour it was saved with.
                foreach (LDrawModel model in file.SubModels) {

                    if (model.IsFlexibleBrick) {

                        int ltrColorCode = 16;
                        foreach (LDrawPart ldrPart in model.SubLDrawPartsList) {

                            ldrPart.ColorCode = ltrColorCode;
                        }
                    }
                }

                // .info is read as JSON and only its "version" field is used. Malformed JSON or a
                // missing key is swallowed and leaves SaveVersion unassigned here.
                if (infoEntry != null) {

                    memStream = new MemoryStream();
                    infoEntry.Extract(memStream);

                    string jsonInfoStr = System.Text.Encoding.UTF8.GetString(memStream.ToArray());
                    try
                    {
                        JsonData jdata = JsonMapper.ToObject(jsonInfoStr);

                        var version = new Version_Date();

                        version.SetVersion(jdata["version"].ToString());
                        file.SaveVersion = version;
                    }
                    catch
                    {
                    }
                    
                    memStream.Close();
                }

				 
				if (thumbnailEntry != null) {

					memStream = new MemoryStream();
					thumbnailEntry.Extract(memStream);

					// FilePath is set in this branch only when a thumbnail entry exists.
					file.ThumbnailBytes = memStream.ToArray();
					file.FilePath = path;

					memStream.Close();
				}


				if (insEntry != null) {

                    // Image resources are loaded and the rebuild flag is cleared before
                    // InitWithByteArray runs, so the dictionary is already filled when the
                    // instruction bytes are parsed.
                    file.InsData = new Ins_InsData();

					if (ltrImageEntries != null) {

						foreach (ZipEntry imageEntry in ltrImageEntries) {

							memStream = new MemoryStream();
							imageEntry.Extract(memStream);

							// Keys are the full entry names, such as the ImageResource-prefixed
							// path. Add throws on a duplicate name.
							file.InsData.ImageResourceDic.Add(imageEntry.FileName, memStream.ToArray());
							memStream.Close();
						}
					}

                    file.InsData.IsNeedBuildUpImageResourceDic = false;

					memStream = new MemoryStream();
					insEntry.Extract(memStream);
				
					file.InsData.InitWithByteArray(file, memStream.ToArray());
					memStream.Close();
				}
				
				iofile.Dispose();
			}
			catch {
				
				// The fallback opens the archive with no password and recognises only model.ldr,
				// not modelv1.ldr. It also does no custom-part, version or instruction handling.
				try
                { 
					ZipFile iofile = new ZipFile(path);
					
					ZipEntry thumbnailEntry = null;
					ZipEntry modelEntry = null;
					
					foreach (ZipEntry entry in iofile.Entries)
                    {
						if (entry.FileName.Equals("thumbnail.png"))
                        {
							thumbnailEntry = entry;

						}
                        else if (entry.FileName.Equals("model.ldr"))
                        {
							modelEntry = entry;
						}
					}
					
					if (modelEntry == null) {
						callback(null);
						return;
					}
					
					MemoryStream memStream = new MemoryStream();
					modelEntry.Extract(memStream);
					
					file = new LDrawFile();
					// This replaces any partly built file left over from the failed first attempt.
					file.initWithLines(System.Text.Encoding.UTF8.GetString(memStream.ToArray()).Split('\n'));
					memStream.Close();
					
					file.FilePath = path;
					
					iofile.Dispose();
				}
                catch
                {
					// Any failure in the fallback as well leaves file null, so the callback
					// receives null.
					file = null;
				}
			}
		}

       
        else if (path.ToLower().EndsWith(".lxf") || path.ToLower().EndsWith(".lxfml"))
        {

            lddLDrawConverter = LDDLDrawConverter.Instacne;
            // Converter progress is forwarded only while a handler is attached to this loader's
            // onProgressChanged.
            lddLDrawConverter.onProgressChanged += (string text, long c, long t) =>
            {
                if (this.onProgressChanged != null)
                {
                    this.onProgressChanged(text, c, t);
                }
            };
            file = new LDrawFile();
            // The converter returns LDraw text, which is split into lines like the archive models.
            file.initWithLines(lddLDrawConverter.convertLxfToLdr(path).Split('\n'));
            file.FilePath = path;
           
        }
        else if (path.ToLower().EndsWith(".ldr") || path.ToLower().EndsWith(".mpd"))
        {
            // Plain LDraw text files are read by the LDrawFile constructor from the path directly.
            file = new LDrawFile(path);
        }

        // Applies to every loaded format. For a file with no version, or one comparing below
        // 2.1.3_2, codes 10001–10011 are rewritten and other codes are left alone. For example, a
        // part saved with 10004 becomes 302.
        if (file != null && (file.SaveVersion == null || Ins_VersionChecker.Compare(file.SaveVersion, "2.1.3_2") < 0))
        {
            foreach (LDrawModel model in file.SubModels)
            {

                var subPartList = model.SubLDrawPartsList;

                foreach (var part in subPartList)
                {
                    switch (part.ColorCode)
                    {
                
                        case 10001:
                            part.ColorCode = 329;
                            break;

                        case 10002:
                            part.ColorCode = 509;
                            break;

                        case 10003:
                            part.ColorCode = 100003;
                            break;

                        case 10004:
                            part.ColorCode = 302;
                            break;

                        case 10005:
                            part.ColorCode = 339;
                            break;

                        case 10006:
                            part.ColorCode = 231;
                            break;

                        case 10007:
                            part.ColorCode = 100007;
                            break;

                        case 10008:
                            part.ColorCode = 353;
                            break;

                        case 10009:
                            part.ColorCode = 100009;
                            break;

                        case 10010:
                            part.ColorCode = 285;
                            break;

                        case 10011:
                            part.ColorCode = 366;
                            break;
                            
                    }
                }
            }
        }

        callback(file);
        
    }

    /// <summary>
    /// Only a converter that doWork has already fetched is cancelled. The archive and plain-file
    /// branches of doWork do not read the flag.
    /// </summary>
    public void Terminate()
    {
        this.m_IsTerminated = true;
        if (lddLDrawConverter != null)
        {
            lddLDrawConverter.Cancel();
        }
    }
    
	
}
