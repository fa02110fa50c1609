/*
 * Keeps a single shared cache of collider lists, keyed by a ".col" name derived from the model
 * file name. The name-to-path map comes from the archive collider folder, then from the custom
 * collider folder, which adds only names not already present. isColliderForModelLoaded works as a
 * poll: the first call queues a read on the background loader thread and returns false until the
 * callback has stored a list, after which getColliderForModel can read it. syncRoot guards the
 * maps that this callback shares with callers.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using UnityEngine;

public class ColliderLibrary
{
    static ColliderLibrary _instance = null;

    StringLoader loaderThread;

    StudioArchiveManager m_archiveManager;

    /// <summary>
    /// Keys whose read is queued but not finished, so repeated polls do not queue the same file
    /// twice.
    /// </summary>
    Dictionary<string, bool> waitToLoadMap;
    /// <summary>
    /// A null value means no archive file exists or the read returned no data, and lookups then
    /// fall back to the custom map.
    /// </summary>
    Dictionary<string, List<ICollider>> loadedColliderMap;  //Model filename(key) - ColliderType(value) map
    public Dictionary<string, List<ICollider>> loadedCustomColliderMap;

    static object syncRoot = new object();
    Thread colliderLoaderThread;

    Dictionary<string, string> nameToPathMap;

    private ColliderLibrary()
    {
        m_archiveManager = StudioArchiveManager.Instance;

        loadedColliderMap = new Dictionary<string, List<ICollider>>();
        loadedCustomColliderMap = new Dictionary<string, List<ICollider>>();
        waitToLoadMap = new Dictionary<string, bool>();

        loaderThread = new StringLoader("Collider Library");

        // The loader runs on its own thread from the first use of Instance. terminate() asks it to
        // stop.
        colliderLoaderThread = new Thread(loaderThread.doWork);
        colliderLoaderThread.Start();

        initModelNameToPathMap();
    }

    public static ColliderLibrary Instance
    {
        get
        {
            // The lock makes the lazy creation happen only once, even when several threads ask at
            // the same time.
            lock (syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new ColliderLibrary();
                }
            }
            return _instance;
        }
    }

    public Dictionary<string, List<ICollider>> LoadedColliderMap
    {
        get
        {
            lock (syncRoot)
            {
                return loadedColliderMap;
            }
        }
    }

    public void terminate()
    {
        loaderThread.terminate();
    }

    /**
     * To free the memroy usag.
     */
    public void clear()
    {
        lock (syncRoot)
        {
            loadedColliderMap.Clear();
        }
    }

    public List<ICollider> getColliderForPart(LDrawPart part)
    {
        return getColliderForModel(part.Model);
    }

    /// <summary>
    /// Returns null for a null model or file name, or when nothing is cached under the key. A null
    /// entry, or a missing one, falls back to the custom map. Call isColliderForModelLoaded first
    /// so the entry exists.
    /// </summary>
    public List<ICollider> getColliderForModel(LDrawModel model)
    {
        if (model == null)
            return null;

        if (model.FileName == null)
            return null;

        string key = getKey(model.FileName);

        List<ICollider> res = null;
        lock (syncRoot)
        {
            if (!loadedColliderMap.TryGetValue(key, out res) || res == null)
            {
                if (loadedCustomColliderMap.TryGetValue(key, out res))
                {
                    return res;
                }
                return res;
            }
        }

        return res;
    }

    /// <summary>
    /// The .col key of a model file name. Variant parts follow the base-item chain up to the root,
    /// so they share the base part's collider file.
    /// </summary>
    string getKey(string modelFileName)
    {
        // Example: "3001.dat" becomes "3001.col". For a variant part, the loop follows
        // baseStudioItemNo until it reaches an item that is its own base or finds no mapping,
        // taking the last ldrawItemNo it found.
        PartInfo pi = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(modelFileName);
        string key = modelFileName.ToLower();

        #region Patch for variual parts
        if(pi != null)
        {
            PartInfo baseInfo = pi;
            while(baseInfo != null && baseInfo.studioItemNo.Equals(baseInfo.baseStudioItemNo) == false)
            {
                baseInfo = PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(baseInfo.baseStudioItemNo);
                if (baseInfo != null)
                    key = baseInfo.ldrawItemNo;
            }
        }
        #endregion

        if (key.EndsWith(".dat"))
            key = key.Replace(".dat", ".col");

        return key;
    }

    void initModelNameToPathMap()
    {
        nameToPathMap = new Dictionary<string, string>();
        string dirPath = StudioPathInfoManager.LDrawHomeDirectory + "collider";

        if (m_archiveManager.ExistsDirectory(dirPath))
        {
            string name;
            foreach (string path in m_archiveManager.GetFiles(dirPath))
            {
                name = LDrawPathLibrary.extractFileNameFromPath(path.Replace("\\", "/").Trim());
                nameToPathMap.Add(name, path.Replace("\\", "/").Trim());
            }
        }

        // Custom files are added after the archive files, so an archive entry wins when both have
        // the same name.
        ReadCustomCollider();
    }

    public bool isColliderForModelLoaded(string modelFileName)
    {
        // A null name counts as loaded, so callers polling for it stop waiting.
        if (modelFileName == null) return true;
        // The same key as getColliderForModel.
        string key = getKey(modelFileName);

        lock (syncRoot)
        {
            if (loadedColliderMap.ContainsKey(key))
                return true;
            if (waitToLoadMap.ContainsKey(key))
                return false;
        }

        if(nameToPathMap == null)
            initModelNameToPathMap();

        string res = null;
        if (nameToPathMap.TryGetValue(key, out res))
        {
            lock (syncRoot)
            {
                // Marked pending before the read is queued, so a poll made while the read is
                // running returns false and does not queue it again.
                waitToLoadMap.Add(key, true);
            }

            loaderThread.readAllLines(res, delegate(string data)
            {
                // An empty read still stores a null entry and clears the pending flag, so later
                // polls return true and lookups use the custom map.
                if (data == null)
                {
                    lock (syncRoot)
                    {
                        loadedColliderMap.Add(key, null);
                        waitToLoadMap.Remove(key);
                    }
                    return;
                }

                string[] tokens = data.Split('\n');
                
                List<ICollider> list = new List<ICollider>();

                foreach (string line in tokens)
                {
                    // Every line is parsed. Connectivity entries and unparsed lines are skipped,
                    // and the rest are added as colliders.
                    IPhysics p = Connectivity.parseCollider(line);
                    if (p != null && p.PhysicsType != PhysicalT.Connectivity)
                        list.Add(p as ICollider);
                }

                lock (syncRoot)
                {
                    loadedColliderMap.Add(key, list);
                    waitToLoadMap.Remove(key);
                }

                return;
            });
        }
        else
        {
            // With no file for the key, a null entry is stored right away and true is returned, so
            // lookups go straight to the custom map.
            lock (syncRoot)
            {
                //Null for custom collider
                loadedColliderMap.Add(key, null);
                return true;
            }
        }

        // The call that queued the read reports false; completion is seen by a later poll.
        return false;
    }

    public void ReadCustomCollider()
    {
        if (nameToPathMap == null)
            return;
        string dirPath = StudioPathInfoManager.CustomColliderDir;

        if (Directory.Exists(dirPath))
        {
            string name;
            foreach (string path in Directory.GetFiles(dirPath))
            {
                // Names are lowercased to match the lowercased keys, and names starting with a dot
                // are skipped.
                name = LDrawPathLibrary.extractFileNameFromPath(path.Replace("\\", "/").Trim()).ToLower();
                if (name.StartsWith("."))
                    continue;
                if (!nameToPathMap.ContainsKey(name))
                    nameToPathMap.Add(name, path.Replace("\\", "/").Trim());
            }
        }
    }

    public byte[] ReadCustomCollider(string filename)
    {
        if (!filename.EndsWith(".col"))
        {
            // A name without the ".col" ending loses its folder and extension; for example,
            // "a/part.dat" becomes "part.col". A ".col" name is used as given. Returns null if the
            // file is not in the custom folder.
            filename = Path.GetFileNameWithoutExtension(filename) + ".col";
        }
        string path = StudioPathInfoManager.CustomColliderDir + filename;

        if (File.Exists(path))
        {
            return File.ReadAllBytes(path);
        }
        return null;
    }
}
