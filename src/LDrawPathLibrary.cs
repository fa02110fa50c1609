/*
 * Maps part file keys, as produced by extractFileNameFromPath, to file paths under the LDraw home
 * directory and to a PathType. initFromCode fills a general map, a LOD1 map and a render map by
 * scanning directory lists whose order depends on libraryMode, keeping the first file found for
 * each key. It writes the general map to a cache file tagged with the library version and mode,
 * and later builds reload that cache instead of scanning when both match. Custom-part folders go
 * into separate custom maps that lookups fall back to, and the file loader can swap in a loaded
 * file's own customNameToPathTypeMap. Changing LibraryMode rebuilds everything.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;

public class LDrawPathLibrary {
	
	/// <summary>
	/// None means no type is known. The other three are derived from the folder a file was found
	/// in.
	/// </summary>
	public enum PathType {
		
		None,
		Parts, 
		P,
		Parts_S
	}

	/// <summary>
	/// The general lookup map. For a shared key, the directory that comes first in the mode's order
	/// wins.
	/// </summary>
	private Dictionary<string, string> nameToPathMap;
	/// <summary>
	/// Filled from p/4 when libraryMode is below 4, otherwise from p. It is never stored in the
	/// cache file.
	/// </summary>
	private Dictionary<string, string> nameToPathMap_LOD1;
	/// <summary>
	/// Always built in the high-res order (48 subfolders first), whatever the mode.
	/// </summary>
	private Dictionary<string, string> nameToPathMap_Render;
    /// <summary>
    /// Keys are lowercased. It is cleared on each rebuild, while customNameToPathTypeMap is not.
    /// </summary>
    private Dictionary<string, string> customNameToPathMap;
	private Dictionary<string, LDrawPathLibrary.PathType> nameToPathTypeMap;
    /// <summary>
    /// Public so the file loader can replace it with a loaded archive's map of custom part types.
    /// </summary>
    public Dictionary<string, LDrawPathLibrary.PathType> customNameToPathTypeMap;

	private static readonly object syncRoot = new object();
	private static LDrawPathLibrary _instance = null;

	/// <summary>
	/// The lock makes sure lazy creation produces a single instance even when several threads ask
	/// at once.
	/// </summary>
	public static LDrawPathLibrary Instance {

		get {
			lock(syncRoot) {
				
				if (_instance == null) {
					
					_instance = new LDrawPathLibrary();
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// The threshold 4 separates the layouts: values of 4 and above use 48-first ordering and the
	/// plain p folder for LOD1.
	/// </summary>
	private int libraryMode = 4;

	public int LibraryMode {

		get { return this.libraryMode; }
		set {

			// Setting the current value again does nothing. A new value triggers a full rebuild,
			// which may scan the disk.
			if (libraryMode != value) {

				libraryMode = value;
				initFromCode();
			}
		}
	}

    /// <summary>
    /// Read by getPartPathInCurrentDirectory. While it is null, that method returns null.
    /// </summary>
    public string CurrentOpenDirectoryPath { set; get; }

	/// <summary>
	/// The constructor runs initFromCode, so the first access to Instance already reads the cache
	/// or scans the library.
	/// </summary>
	private LDrawPathLibrary() { 

		nameToPathMap = new Dictionary<string, string>();
		nameToPathMap_LOD1 = new Dictionary<string, string>();
		nameToPathMap_Render = new Dictionary<string, string>();
        customNameToPathMap = new Dictionary<string, string>();
		nameToPathTypeMap = new Dictionary<string, LDrawPathLibrary.PathType>();
        customNameToPathTypeMap = new Dictionary<string, LDrawPathLibrary.PathType>();
		initFromCode();
	}

    //find user software config ldraw path to cache path info
    public void initFromCode()
    {
        // customNameToPathTypeMap is not cleared, so custom part types persist across rebuilds.
        nameToPathMap.Clear();
        nameToPathMap_LOD1.Clear();
        nameToPathMap_Render.Clear();
        nameToPathTypeMap.Clear();
        customNameToPathMap.Clear();

        StudioArchiveManager fileService = StudioArchiveManager.Instance;
       
        string fileKey = string.Empty;
        string currentDirectory;

        //caching path info file
        string cachedLdrawLibraryPathInfoFilePath = StudioPathInfoManager.DefaultCachedAppDataDirectory + "cachedLibraryPath.txt";

        // On the OSX editor this is always false and forces a scan, but entries the cache already
        // loaded stay, and the scan adds only keys that are missing.
        bool isLoadedSuccess = this.loadCachedLdrawPathLibrary(cachedLdrawLibraryPathInfoFilePath) && Application.platform != RuntimePlatform.OSXEditor;

        if (!isLoadedSuccess){

            string ldrawHomeDirectory = StudioPathInfoManager.LDrawHomeDirectory;

            //A list for low res models
            if(libraryMode < 4)
            {
                currentDirectory = ldrawHomeDirectory + "p/4";
            } 
            else
            {
                currentDirectory = ldrawHomeDirectory + "p";
            }

            if (fileService.ExistsDirectory(currentDirectory))
            {
                foreach (string path in fileService.GetFiles(currentDirectory))
                {
                    // Paths are normalised to forward slashes and trimmed before the key is
                    // extracted, so Windows and Unix paths produce the same keys.
                    fileKey = extractFileNameFromPath(path.Replace("\\", "/").Trim());

                    if (!nameToPathMap_LOD1.ContainsKey(fileKey))
                    {
                        nameToPathMap_LOD1.Add(fileKey, path.Replace("\\", "/").Trim());
                    }
                }
            }
            

            //A list for render models, including 48 high res models & box models
            List<string> renderDirectoryList = new List<string>();
            // Each 48 subfolder comes before its parent, so high-res files win. For example,
            // parts/s/48/y.dat and parts/s/y.dat both give the key "s/y.dat", and the 48 path is
            // kept.
            renderDirectoryList.Add(ldrawHomeDirectory + "p/48");
            renderDirectoryList.Add(ldrawHomeDirectory + "p");
            renderDirectoryList.Add(ldrawHomeDirectory + "UnOfficial/p/48");
            renderDirectoryList.Add(ldrawHomeDirectory + "UnOfficial/p");
            renderDirectoryList.Add(ldrawHomeDirectory + "parts/s/48");
            renderDirectoryList.Add(ldrawHomeDirectory + "parts/s");
            renderDirectoryList.Add(ldrawHomeDirectory + "parts");
            renderDirectoryList.Add(ldrawHomeDirectory + "UnOfficial/parts/s/48");
            renderDirectoryList.Add(ldrawHomeDirectory + "UnOfficial/parts/s");
            renderDirectoryList.Add(ldrawHomeDirectory + "UnOfficial/parts");

            for (int i = 0; i < renderDirectoryList.Count; i++)
            {
                currentDirectory = renderDirectoryList[i];

                if (fileService.ExistsDirectory(currentDirectory))
                {
                    foreach (string path in fileService.GetFiles(currentDirectory))
                    {

                        string tmpPath = path.Replace("\\", "/").Trim();
                        fileKey = extractFileNameFromPath(tmpPath);

                        if (!nameToPathMap_Render.ContainsKey(fileKey))
                        {
                            nameToPathMap_Render.Add(fileKey, tmpPath);
                        }
                    }
                }
            }

            //LOD1, 8, and 48 will be encountered when LOD >= 4. LOD1 won't be loaded as render model, LOD1 will be reloaded after at least 1 building step before last building step
            List<string> directoryList = new List<string>();

            // Modes 4 and above use the render order. Modes 2 and 3 put each base folder before
            // its 48 subfolder so standard files win. Any other mode starts with p/8 and otherwise
            // prefers the base folders.
            if(libraryMode >= 4) {

                directoryList.Add(ldrawHomeDirectory + "p/48");
                directoryList.Add(ldrawHomeDirectory + "p");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/p/48");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/p");
                directoryList.Add(ldrawHomeDirectory + "parts/s/48");
                directoryList.Add(ldrawHomeDirectory + "parts/s");
                directoryList.Add(ldrawHomeDirectory + "parts");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/parts/s/48");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/parts/s");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/parts");
                
            } else if(libraryMode == 2 || libraryMode == 3) {
                
                directoryList.Add(ldrawHomeDirectory + "p");
                directoryList.Add(ldrawHomeDirectory + "p/48");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/p");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/p/48");
                directoryList.Add(ldrawHomeDirectory + "parts/s");
                directoryList.Add(ldrawHomeDirectory + "parts/s/48");
                directoryList.Add(ldrawHomeDirectory + "parts");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/parts/s");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/parts/s/48");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/parts");

            } else {

                directoryList.Add(ldrawHomeDirectory + "p/8");
                directoryList.Add(ldrawHomeDirectory + "p");
                directoryList.Add(ldrawHomeDirectory + "p/48");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/p/8");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/p");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/p/48");
                directoryList.Add(ldrawHomeDirectory + "parts/s");
                directoryList.Add(ldrawHomeDirectory + "parts/s/48");
                directoryList.Add(ldrawHomeDirectory + "parts");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/parts/s");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/parts/s/48");
                directoryList.Add(ldrawHomeDirectory + "UnOfficial/parts");
            }

            // The mapping-info parts folder is scanned last, so it only supplies keys that no
            // LDraw folder provided.
            directoryList.Add(StudioPathInfoManager.MappingInfoDirectory + "parts");

            for (int i = 0; i < directoryList.Count; i++)
            {
                currentDirectory = directoryList[i].Replace("\\", "/");

                if (fileService.ExistsDirectory(currentDirectory))
                {
                    foreach (string path in fileService.GetFiles(currentDirectory))
                    {
                        fileKey = extractFileNameFromPath(path.Replace("\\", "/").Trim());

                        if (!nameToPathMap.ContainsKey(fileKey))
                        {
                            nameToPathMap.Add(fileKey, path.Replace("\\", "/").Trim());
                            
                            PathType pathType = PathType.None;
                            
                            // The type comes from the directory suffix. "/s" or "/s/48" gives
                            // Parts_S, "/parts" (including UnOfficial/parts) gives Parts, and
                            // everything else, such as the p folders, gives P.
                            if(currentDirectory.EndsWith("/s") || currentDirectory.EndsWith("/s/48")) {
                                pathType = PathType.Parts_S;
                            } else if(currentDirectory.EndsWith("/parts")) {
                                pathType = PathType.Parts;
                            } else {
                                pathType = PathType.P;
                            }
                            
                            nameToPathTypeMap.Add(fileKey, pathType);
                        }
                    }
                }
            }

            // Custom parts are scanned here but are not written to the cache, so both branches
            // load them again every time.
            LoadCustomParts();

            //cache the ldraw part path info
            var info = LocalRepository.Instance.getVersionInfo();
            
            // The cache is written only when version info is available. Its header is
            // "version<TAB>mode", followed by one "name<TAB>path<TAB>type" line per entry, with
            // the type written as its enum name, such as Parts_S.
            if (info != null)
            {

                StringBuilder cachedPathInfoStrBuilder = new StringBuilder();

                //cache the version info as the first line
                cachedPathInfoStrBuilder.Append(info.version.ToString().Trim() + "\t" + libraryMode);
                cachedPathInfoStrBuilder.Append("\n");
               
                foreach (string name in nameToPathMap.Keys)
                {
                    cachedPathInfoStrBuilder.Append(name + "\t" + nameToPathMap[name] + "\t" + nameToPathTypeMap[name] + "\n");
                }

                if (!Directory.Exists(StudioPathInfoManager.DefaultCachedAppDataDirectory))
                {
                    Directory.CreateDirectory(StudioPathInfoManager.DefaultCachedAppDataDirectory);
                }

                System.IO.File.WriteAllText(cachedLdrawLibraryPathInfoFilePath, cachedPathInfoStrBuilder.ToString(), System.Text.Encoding.UTF8);
            }
        }
        else {

            // The cache does not store the LOD1 map, so it is always rescanned, using the same p/4
            // or p choice as a full build.
            string lod1Directory = StudioPathInfoManager.LDrawHomeDirectory + (libraryMode < 4 ? "p/4" : "p");

            if (fileService.ExistsDirectory(lod1Directory))
            {
                foreach (string path in fileService.GetFiles(lod1Directory))
                {
                    fileKey = extractFileNameFromPath(path.Replace("\\", "/").Trim());

                    if (!nameToPathMap_LOD1.ContainsKey(fileKey))
                    {
                        nameToPathMap_LOD1.Add(fileKey, path.Replace("\\", "/").Trim());
                    }
                }
            }

            LoadCustomParts();

             //cache loaded for a low res mode: render paths still come from the high res directories.
            if (libraryMode < 4)
            {
                 nameToPathMap_Render.Clear();
                 string ldrawHomeDirectory = StudioPathInfoManager.LDrawHomeDirectory;

                //A list for low res models
                if(libraryMode < 4)
                {
                    currentDirectory = ldrawHomeDirectory + "p/4";
                }
                else
                {
                    currentDirectory = ldrawHomeDirectory + "p";
                }
            
                List<string> renderDirectoryList = new List<string>();
                renderDirectoryList.Add(ldrawHomeDirectory + "p/48");
                renderDirectoryList.Add(ldrawHomeDirectory + "p");
                renderDirectoryList.Add(ldrawHomeDirectory + "UnOfficial/p/48");
                renderDirectoryList.Add(ldrawHomeDirectory + "UnOfficial/p");
                renderDirectoryList.Add(ldrawHomeDirectory + "parts/s/48");
                renderDirectoryList.Add(ldrawHomeDirectory + "parts/s");
                renderDirectoryList.Add(ldrawHomeDirectory + "parts");
                renderDirectoryList.Add(ldrawHomeDirectory + "UnOfficial/parts/s/48");
                renderDirectoryList.Add(ldrawHomeDirectory + "UnOfficial/parts/s");
                renderDirectoryList.Add(ldrawHomeDirectory + "UnOfficial/parts");

                for (int i = 0; i < renderDirectoryList.Count; i++)
                {
                    currentDirectory = renderDirectoryList[i];

                    if (fileService.ExistsDirectory(currentDirectory))
                    {
                        foreach (string path in fileService.GetFiles(currentDirectory))
                        {

                            string tmpPath = path.Replace("\\", "/").Trim();
                            fileKey = extractFileNameFromPath(tmpPath);

                            if (!nameToPathMap_Render.ContainsKey(fileKey))
                            {
                                nameToPathMap_Render.Add(fileKey, tmpPath);
                            }
                        }
                    }
                }

            }

        }
        
    }

    /// <summary>
    /// Returns true only when the file exists, its header matches the current version and mode,
    /// every entry is added without an exception, the first entry's path exists and at least one
    /// type was loaded. A missing file, an empty file or missing version info all end with empty
    /// maps, so the result is false.
    /// </summary>
    private bool loadCachedLdrawPathLibrary(string cachedFilePath) {

        //load path info
        if (File.Exists(cachedFilePath))
        {
            string name, path;

            var preStr = File.ReadAllLines(cachedFilePath, System.Text.Encoding.UTF8);

            if(preStr.Length > 0) {

                string lineStr = preStr[0].Trim();
                //check ldraw file version
                var info = LocalRepository.Instance.getVersionInfo();

                if (info != null) {

                    string versionStr = info.version.ToString().Trim();
                    string[] wordStrs = lineStr.Split('\t');

                    // The header must have exactly two tab-separated fields. With mode 4, for
                    // example, the second field must be the string "4".
                    if(wordStrs.Length == 2 && wordStrs[0].Equals(versionStr) && wordStrs[1].Equals(string.Empty + libraryMode))
                    {
                        try
                        {
                            for (int i = 1; i < preStr.Length; i++ )
                            {
                                lineStr = preStr[i];
                                string[] splittedNames = lineStr.Split('\t');

                                // Lines with fewer than two fields, such as an empty last line,
                                // are skipped.
                                if (splittedNames.Length < 2)
                                {
                                    continue;
                                }

                                name = splittedNames[0];
                                path = splittedNames[1];

                                string pathTypeStr = splittedNames[2];

                                // Add throws on a repeated name, and the catch then discards the
                                // whole cache.
                                nameToPathMap.Add(name, path);

                                // The render map is filled from the cache only in modes 4 and
                                // above, where the general and render directory orders are the
                                // same.
                                if (libraryMode >= 4) {
                                    nameToPathMap_Render.Add(name, path);
                                }

                                PathType pathType = PathType.None;
                                // Any type text other than Parts_S or Parts, including None, is
                                // read back as P.
                                if (pathTypeStr.Equals("Parts_S")) {
                                    pathType = PathType.Parts_S;
                                } else
                                if (pathTypeStr.Equals("Parts")) {
                                    pathType = PathType.Parts;
                                } else {
                                    pathType = PathType.P;
                                }

                                nameToPathTypeMap.Add(name, pathType);

                                // Only the first entry's path is checked on disk. If that file is
                                // missing, the whole cache is discarded and a scan follows.
                                if (i == 1 && !File.Exists(path))
                                {
                                    throw new Exception();
                                }
                            }
                            
                            
                        }
                        catch (Exception) {

                            nameToPathMap.Clear();
                            nameToPathMap_LOD1.Clear();
                            nameToPathMap_Render.Clear();
                            nameToPathTypeMap.Clear();
                            return false;
                        }
                    }else{
                        return false;
                    }
                }
            }

          
        }

        return !(nameToPathTypeMap.Count == 0);
    }

    /// <summary>
    /// Joins the open directory and the part name with the platform separator, adding one only when
    /// needed, and returns the path only if the file exists.
    /// </summary>
    public string getPartPathInCurrentDirectory(string partName)
    {
        if (CurrentOpenDirectoryPath == null)
        {
            return null;
        }

        string tempPath = null;

        if (!CurrentOpenDirectoryPath.EndsWith(Path.DirectorySeparatorChar + ""))
        {
            tempPath = CurrentOpenDirectoryPath + Path.DirectorySeparatorChar + partName;
        }
        else
        {
            tempPath = CurrentOpenDirectoryPath + partName;
        }
        
        if (!File.Exists(tempPath))
        {
            return null;
        }

        return tempPath;
    }

    public string getPartPathInSubmodelPaletteDataDirectory(string partName)
    {
        // The name is appended directly to the directory path with no separator added.
        string tempPath = StudioPathInfoManager.DefaultSubmodelPaletteModelDataDirectory + partName;

        if (!File.Exists(tempPath))
        {
            return null;
        }

        return tempPath;
    }


	/// <summary>
	/// The key is lowercased before lookup. The general map (or the LOD1 map when isLOD1 is set) is
	/// tried first, then the custom map, and null is returned if neither has the key.
	/// </summary>
	public string getPartPath(string partName, bool isLOD1 = false) {


        string key = extractFileNameFromPath(partName).ToLower();
        string tmpPartPath = null;


        if (!isLOD1) {

            if (this.nameToPathMap.TryGetValue(key, out tmpPartPath))
            {
                return tmpPartPath;
            }
            else if (this.customNameToPathMap.TryGetValue(key, out tmpPartPath))
            {
                return tmpPartPath;
            }
        }  else {

            if (this.nameToPathMap_LOD1.TryGetValue(key, out tmpPartPath))
            {
                return tmpPartPath;
            }
            else if (this.customNameToPathMap.TryGetValue(key, out tmpPartPath))
            {
                return tmpPartPath;
            }
        }


        return null;
    }
	
	
	/// <summary>
	/// The key is not lowercased here, and there is no custom-part fallback. A miss returns null.
	/// </summary>
	public string getPartPathForRender(string partName) {

		string key = extractFileNameFromPath(partName);
		string tmpPartPath = null;

		if (this.nameToPathMap_Render.TryGetValue(key, out tmpPartPath)) {

			return tmpPartPath;
		}
		
		return null;
	}
	
	/// <summary>
	/// Produces lookup keys. A path whose last "s/" starts the string or follows a '/' keeps that
	/// "s/" part, with a "48/" level removed, so "parts/s/48/y.dat" gives "s/y.dat". Otherwise the
	/// text after the last '/' is returned, so "parts/x.dat" gives "x.dat", while "x.dat" and "/"
	/// come back unchanged.
	/// </summary>
	public static string extractFileNameFromPath(string filePath)
    {
        int i = filePath.LastIndexOf("s/");
        if (i == 0)
        {
            filePath = filePath.Substring(i);
            if (filePath.StartsWith("s/48/"))
            {
                filePath = "s/" + filePath.Substring("s/48/".Length);
            }
            return filePath;
        }
        else if (i > 0 && filePath.Substring(i - 1).StartsWith("/"))
        {
            filePath = filePath.Substring(i);
            
            if (filePath.StartsWith("s/48/")) {
                filePath = "s/" + filePath.Substring("s/48/".Length);
            }
            return filePath;
        }


        i = filePath.LastIndexOf('/');

        if (i == -1)
        {
            return filePath;
        }
        else if (i == 0 && filePath.Length == 1)
        {
            return filePath;
        }

        return filePath.Substring(i + 1);
    }
	
	
	/// <summary>
	/// The standard map is searched with the extracted key, but the custom map is searched with
	/// partName exactly as given. Misses in both return None.
	/// </summary>
	public PathType getPathType(string partName) {
		 
		string key = extractFileNameFromPath(partName);
		PathType pathType = PathType.None;
		
		if (this.nameToPathTypeMap.TryGetValue(key, out pathType)) {
			
			return pathType;
		}

        if (this.customNameToPathTypeMap.TryGetValue(partName, out pathType))
        {
            return pathType;
        }

        return PathType.None;
	} 

    /// <summary>
    /// Scans each custom folder only at the top level, using System.IO directly. Keys are
    /// lowercased and the first file per key is kept, and the type comes from the same
    /// folder-suffix rules as the library scan.
    /// </summary>
    public void LoadCustomParts()
    {
        List<string> directoryList = new List<string>(CustomPartsManager.Instance.GetCustomFolderPathList());
        for (int i = 0; i < directoryList.Count; i++)
        {
            string currentDirectory = directoryList[i].Replace("\\", "/");

            if (System.IO.Directory.Exists(currentDirectory))
            {
                foreach (string path in System.IO.Directory.GetFiles(currentDirectory))
                {
                    string fileKey = extractFileNameFromPath(path.Replace("\\", "/").Trim());
                    fileKey = fileKey.ToLower();
                    if (!this.customNameToPathMap.ContainsKey(fileKey))
                    {
                        this.customNameToPathMap.Add(fileKey, path.Replace("\\", "/").Trim());

                        PathType pathType = PathType.None;

                        if (currentDirectory.EndsWith("/s") || currentDirectory.EndsWith("/s/48"))
                        {
                            pathType = PathType.Parts_S;
                        }
                        else if (currentDirectory.EndsWith("/parts"))
                        {
                            pathType = PathType.Parts;
                        }
                        else
                        {
                            pathType = PathType.P;
                        }

                        // The indexer overwrites any type left for this key from an earlier
                        // rebuild, since this map is never cleared.
                        this.customNameToPathTypeMap[fileKey] = pathType;
                    }
                }
            }
        }

    }

}
