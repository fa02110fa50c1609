/*
 * Reports where custom LDraw parts are kept, under two roots: a "Custom Parts/" folder in the
 * LDraw home directory and StudioPathInfoManager.CustomPartsDir. GetCustomFolderPathList returns
 * the subfolder paths without checking that they exist. The two list methods scan only each root's
 * "parts" folder, skipping missing folders and names that start with a dot. Entries from the
 * home-directory root come first, and a file present in both roots appears twice.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CustomPartsManager
{
    /// <summary>
    /// Evaluated once when an instance is constructed, from the LDraw home directory at that
    /// moment.
    /// </summary>
    private string customFolderPath = StudioPathInfoManager.LDrawHomeDirectory + "Custom Parts/";

    private static CustomPartsManager _instance = null;
    public static CustomPartsManager Instance
    {
        get
        {
            lock (syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new CustomPartsManager();
                }
            }
            return _instance;
        }
    }
    /// <summary>
    /// The constructor is public, so instances other than Instance can be created, each computing
    /// its own customFolderPath.
    /// </summary>
    public CustomPartsManager()
    {
    }

    public List<string> GetCustomFolderPathList()
    {
        List<string> customPathList = new List<string>();

        // Five subfolders per root, in the same order for both roots, giving ten paths in all.
        customPathList.Add(customFolderPath + "parts/s");
        customPathList.Add(customFolderPath + "parts");
        customPathList.Add(customFolderPath + "p");
        customPathList.Add(customFolderPath + "p/48");
        customPathList.Add(customFolderPath + "p/8");

        string path = StudioPathInfoManager.CustomPartsDir;

        customPathList.Add(path + "parts/s");
        customPathList.Add(path + "parts");
        customPathList.Add(path + "p");
        customPathList.Add(path + "p/48");
        customPathList.Add(path + "p/8");

        return customPathList;
    }

    public List<string> GetCustomPartsNameList()
    {
        string folderPath = customFolderPath + "parts";

        List<string> partsNameList = new List<string>();
        if (Directory.Exists(folderPath))
        {
            string[] files = Directory.GetFiles(folderPath);
            foreach (string file in files)
            {
                // Names starting with "." are skipped, for example hidden system files such as
                // ".DS_Store".
                if (Path.GetFileName(file).StartsWith("."))
                    continue;
                // Only the bare file name is kept; GetCustomPartsPathList returns the full paths
                // instead.
                partsNameList.Add(Path.GetFileName(file));
            }
        }

        folderPath = StudioPathInfoManager.CustomPartsDir + "parts";
        if (Directory.Exists(folderPath))
        {
            string[] files = Directory.GetFiles(folderPath);
            foreach (string file in files)
            {
                if (Path.GetFileName(file).StartsWith("."))
                    continue;
                partsNameList.Add(Path.GetFileName(file));
            }
        }

        return partsNameList;
    }

    public List<string> GetCustomPartsPathList()
    {
        string folderPath = customFolderPath + "parts";
         
        List<string> partsSourceList = new List<string>();
        if (Directory.Exists(folderPath))
        {
            string[] files = Directory.GetFiles(folderPath);
            foreach (string file in files)
            {
                if (Path.GetFileName(file).StartsWith("."))
                    continue;
                // The full path as returned by Directory.GetFiles is kept, using the same folders
                // and dot filter as GetCustomPartsNameList.
                partsSourceList.Add(file);
            }
        }
        folderPath = StudioPathInfoManager.CustomPartsDir + "parts";
        
        if (Directory.Exists(folderPath))
        {
            string[] files = Directory.GetFiles(folderPath);
            foreach (string file in files)
            {
                if (Path.GetFileName(file).StartsWith("."))
                    continue;
                partsSourceList.Add(file);
            }
        }

        return partsSourceList;
    }

    private static object syncRoot = new object();
}
