using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Process-wide cache of per-part connectivity lists, keyed by lowercase ".conn" file name (the
/// part's file name with ".dat" replaced). The binary .conn files are found in the "connectivity"
/// folder of the LDraw home directory and in the custom connectivity folder, and are read on a
/// background thread; every map access is guarded by syncRoot. The lists hold the library's own
/// records, which belong to no part: callers copy them for each part.
/// </summary>
public class ConnectivityLibrary
{
    static ConnectivityLibrary _instance = null;

    static object syncRoot = new object();

    StudioArchiveManager m_archiveManager;

    Dictionary<string, bool> waitToLoadMap;
    Dictionary<string, List<IConnectivity>> loadedConnectivityMap;
    public Dictionary<string, List<IConnectivity>> loadedCustomConnectivityMap;

    Dictionary<string, string> nameToPathMap;

    // Read requests for the loader thread: key and path.
    Queue<KeyValuePair<string, string>> loadQueue = new Queue<KeyValuePair<string, string>>();
    Thread connectivityLoaderThread;

    private ConnectivityLibrary()
    {
        m_archiveManager = StudioArchiveManager.Instance;

        loadedConnectivityMap = new Dictionary<string, List<IConnectivity>>();
        loadedCustomConnectivityMap = new Dictionary<string, List<IConnectivity>>();
        waitToLoadMap = new Dictionary<string, bool>();

        connectivityLoaderThread = new Thread(doWork);
        connectivityLoaderThread.IsBackground = true;
        connectivityLoaderThread.Start();

        initModelNameToPathMap();
    }

    public static ConnectivityLibrary Instance
    {
        get
        {
            lock (syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new ConnectivityLibrary();
                }
            }
            return _instance;
        }
    }

    void initModelNameToPathMap()
    {
        nameToPathMap = new Dictionary<string, string>();
        string dirPath = StudioPathInfoManager.LDrawHomeDirectory + "connectivity";

        if (m_archiveManager.ExistsDirectory(dirPath))
        {
            foreach (string path in m_archiveManager.GetFiles(dirPath))
            {
                string name = LDrawPathLibrary.extractFileNameFromPath(path.Replace("\\", "/").Trim()).ToLower();
                nameToPathMap[name] = path.Replace("\\", "/").Trim();
            }
        }

        LoadCustomConnectivity();
    }

    /// <summary>
    /// Adds the files of the custom connectivity folder; a standard file of the same name wins.
    /// </summary>
    public void LoadCustomConnectivity()
    {
        if (nameToPathMap == null)
            return;
        string dirPath = StudioPathInfoManager.CustomConnectivityDir;

        if (Directory.Exists(dirPath))
        {
            foreach (string path in Directory.GetFiles(dirPath))
            {
                string name = LDrawPathLibrary.extractFileNameFromPath(path.Replace("\\", "/").Trim()).ToLower();
                if (name.StartsWith("."))
                    continue;
                string filePath = path.Replace("\\", "/").Trim();
                lock (syncRoot)
                {
                    string knownPath;
                    if (nameToPathMap.TryGetValue(name, out knownPath) && knownPath != filePath)
                        continue;
                    nameToPathMap[name] = filePath;
                    // Read again on the next request, so a new or edited file takes effect.
                    if (!waitToLoadMap.ContainsKey(name))
                        loadedConnectivityMap.Remove(name);
                }
            }
        }
    }

    /// <summary>
    /// The .conn key of a model file name. Variant parts use their base item's file.
    /// </summary>
    string getKey(string modelFileName)
    {
        string key = modelFileName.ToLower();
        PartInfo pi = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(modelFileName);

        if (pi != null)
        {
            PartInfo baseInfo = pi;
            while (baseInfo != null && baseInfo.studioItemNo.Equals(baseInfo.baseStudioItemNo) == false)
            {
                baseInfo = PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(baseInfo.baseStudioItemNo);
                if (baseInfo != null && !string.IsNullOrEmpty(baseInfo.ldrawItemNo))
                    key = baseInfo.ldrawItemNo.ToLower();
            }
        }

        if (key.EndsWith(".dat"))
            key = key.Substring(0, key.Length - 4) + ".conn";

        return key;
    }

    /// <summary>
    /// Returns true once the entry is resolved, including a null entry for parts with no
    /// connectivity file. It returns false while a load is pending; the first call for a key
    /// queues the read.
    /// </summary>
    public bool isConnectivityForModelLoaded(string modelFileName)
    {
        if (modelFileName == null) return true;
        string key = getKey(modelFileName);

        string path = null;
        lock (syncRoot)
        {
            if (loadedConnectivityMap.ContainsKey(key))
                return true;
            if (waitToLoadMap.ContainsKey(key))
                return false;

            if (nameToPathMap.TryGetValue(key, out path))
            {
                waitToLoadMap.Add(key, true);
                loadQueue.Enqueue(new KeyValuePair<string, string>(key, path));
                return false;
            }

            // No file: the part has no connectivity, unless the opened file carries its own.
            loadedConnectivityMap.Add(key, null);
            return true;
        }
    }

    /// <summary>
    /// The connectivity of a model file name, from the standard or custom files, else from the
    /// opened file's custom parts; null when there is none or it is not loaded yet.
    /// </summary>
    public List<IConnectivity> getConnectivityForName(string modelFileName)
    {
        if (modelFileName == null)
            return null;

        string key = getKey(modelFileName);
        List<IConnectivity> res = null;
        lock (syncRoot)
        {
            if (loadedConnectivityMap.TryGetValue(key, out res) && res != null)
            {
                return res;
            }
            if (loadedCustomConnectivityMap != null && loadedCustomConnectivityMap.TryGetValue(key, out res))
            {
                return res;
            }
        }
        return null;
    }

    void doWork()
    {
        while (true)
        {
            KeyValuePair<string, string> request;
            lock (syncRoot)
            {
                if (loadQueue.Count == 0)
                {
                    request = new KeyValuePair<string, string>(null, null);
                }
                else
                {
                    request = loadQueue.Dequeue();
                }
            }

            if (request.Key == null)
            {
                Thread.Sleep(10);
                continue;
            }

            List<IConnectivity> list = null;
            try
            {
                // Custom files are loose files, also when the standard ones come from the archive.
                byte[] bytes = m_archiveManager.Exists(request.Value)
                    ? m_archiveManager.ReadAllBytes(request.Value)
                    : File.ReadAllBytes(request.Value);
                if (bytes != null)
                {
                    list = new List<IConnectivity>();
                    using (BinaryReader br = new BinaryReader(new MemoryStream(bytes)))
                    {
                        foreach (IPhysics physics in Connectivity.parseConnectivities(br))
                        {
                            list.Add(physics as IConnectivity);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A file that fails to read counts as loaded with no connectivity, so it is not
                // retried.
                Debug.Log(request.Value + ": " + ex.Message);
                list = null;
            }

            lock (syncRoot)
            {
                loadedConnectivityMap[request.Key] = list;
                waitToLoadMap.Remove(request.Key);
            }
        }
    }
}
