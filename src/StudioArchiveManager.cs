/*
 * Lazily creates one shared instance that serves file reads either from the real file system or,
 * when a studio.dat zip sits in the app folder, from that archive. The constructor indexes each
 * non-directory entry by a lowercased full path and groups those paths by their directory. After
 * that, each public read or existence call checks whether pathToEntry is null and, if so, uses the
 * file system; otherwise it lowercases the argument and looks it up in these maps. Archive entries
 * are extracted into memory under the same lock that guards instance creation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

public class StudioArchiveManager
{
    private static StudioArchiveManager _instance = null;
    private static System.Object syncRoot = new System.Object();

    private Ionic.Zip.ZipFile archiveFile;
    private Dictionary<String, Ionic.Zip.ZipEntry> pathToEntry;
    private Dictionary<String, HashSet<String>> pathToSubFiles;

    // Constructor
    private StudioArchiveManager()
    {
        // Plain concatenation with no separator, so AppFolderPath must already end with one for
        // the archive to be found inside the folder.
        string archiveAndPath = StudioPathInfoManager.AppFolderPath + "studio.dat";
        if (!File.Exists(archiveAndPath))
        {
            // Leaving pathToEntry null here is what makes every later call fall back to disk.
            return;
        }

        archiveFile = new Ionic.Zip.ZipFile(archiveAndPath);
        pathToEntry = new Dictionary<String, Ionic.Zip.ZipEntry>();
        pathToSubFiles = new Dictionary<String, HashSet<String>>();
        String appFolderLower = StudioPathInfoManager.AppFolderPath.ToLower();
        foreach (var e in archiveFile.Entries)
        {
            if (e.IsDirectory)
            {
                continue;
            }
            // Keys are the full lowercased path; for example, app folder "C:/App/" and entry
            // "Parts/A.dat" give "c:/app/parts/a.dat", so callers must pass full paths.
            String path = appFolderLower + e.FileName.ToLower();
            String p = Path.GetDirectoryName(path).ToLower();
            HashSet<String> files;
            if (!pathToSubFiles.TryGetValue(p, out files))
            {
                files = new HashSet<String>();
                pathToSubFiles.Add(p, files);
            }
            files.Add(path);
            // Add throws if two entries differ only in letter case, because both map to the same
            // lowercased key.
            pathToEntry.Add(path, e);
        }

    }

    public static StudioArchiveManager Instance
    {
        get
        {
            // The lock is shared with extraction, so creating the instance and extracting entries
            // never run at the same time.
            lock (syncRoot)
            {
                if (StudioArchiveManager._instance == null)
                {
                    StudioArchiveManager._instance = new StudioArchiveManager();
                }
            }
            return StudioArchiveManager._instance;
        }
    }

    public bool ReadAByte(String path, out byte resultByte)
    {
        // Stream returns an archive copy already in memory, or a file opened for reading.
        Stream stream = Stream(path, FileMode.Open);
        byte[] readByte = new byte[1];
        int numBytes = stream.Read(readByte, 0, 1);
        stream.Close();
        resultByte = readByte[0];
        return numBytes == 1;
    }
    public bool ReadBytes(String path, out byte[] resultBytes, int length)
    {
        Stream stream = Stream(path, FileMode.Open);

        byte[] readBytes = new byte[length];
        // Only one Read call is made, so true means all requested bytes arrived in that call.
        int numBytes = stream.Read(readBytes, 0, length);
        stream.Close();
        resultBytes = readBytes;
        return numBytes == length;
    }
    public String ReadAllText(String path)
    {
        if (pathToEntry == null)
        {
            return File.ReadAllText(path);
        }
        var bytes = ReadAllBytes(path);
        if (bytes == null)
        {
            return null;
        }

        var enc = System.Text.Encoding.UTF8;

        return enc.GetString(bytes);
    }
    public string[] ReadAllLines(String path)
    {
        if (pathToEntry == null)
        {
            return File.ReadAllLines(path);
        }
        var result = ReadAllText(path);
        if (result == null)
        {
            return null;
        }
        // Removing carriage returns makes CRLF and LF text split alike; a trailing newline leaves
        // a final empty string, unlike File.ReadAllLines.
        result = result.Replace("\r", string.Empty);
        var lines = result.Split('\n');
        return lines;
    }
    public Byte[] ReadAllBytes(String path)
    {
        if (pathToEntry == null)
        {
            return File.ReadAllBytes(path);
        }

        Ionic.Zip.ZipEntry ze;
        // Returns null for a path missing from the archive, whereas the disk branch throws
        // instead.
        if (!pathToEntry.TryGetValue(path.ToLower(), out ze))
        {
            return null;
        }
        var mem = new MemoryStream();
        // The zip object is shared across threads, so extraction is serialized on syncRoot.
        lock (syncRoot)
        {
            ze.Extract(mem);
        }
        var result = mem.ToArray();
        mem.Close();

        return result;
    }
    public Stream Stream(String path, FileMode mode)
    {
        if (pathToEntry == null)
        {
            return File.Open(path, mode, FileAccess.Read);
        }

        Ionic.Zip.ZipEntry ze;
        if (!pathToEntry.TryGetValue(path.ToLower(), out ze))
        {
            return null;
        }
        var mem = new MemoryStream();
        lock (syncRoot)
        {
            ze.Extract(mem);
        }
        // Rewinding is needed because Extract leaves the position at the end, and callers read
        // from the start.
        mem.Position = 0;

        return mem;
    }
    public bool ExistsDirectory(String path)
    {
        if (pathToEntry == null)
        {
            return Directory.Exists(path);
        }
        // Only directories that directly hold files are keys, so a folder that contains only
        // subfolders reports false.
        return pathToSubFiles.ContainsKey(path.ToLower());
    }
    public bool Exists(String path)
    {
        if (pathToEntry == null)
        {
            return File.Exists(path);
        }
        return pathToEntry.ContainsKey(path.ToLower());
    }
    public ICollection<String> GetFiles(String path)
    {
        if (pathToEntry == null)
        {
            return Directory.GetFiles(path);
        }
        // The indexer throws for an unknown directory; the set returned holds only direct children
        // as full lowercased paths, and it is the index's own set.
        return pathToSubFiles[path.ToLower()];
    }
}
