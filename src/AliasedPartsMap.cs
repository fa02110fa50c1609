/*
 * Maps model file names to a shared base name by cutting a variant marker out of the name, and
 * caches each result. getTypicalModelFileName lowercases the name and splits off the text after
 * the last dot. It then returns a cached base if there is one, or else tries four patterns in
 * order and takes the first one whose first match is not at the start. The cache lives on the
 * lazily created Instance and is keyed without the extension, so names that differ only in
 * extension share one entry.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Text.RegularExpressions;

public class  AliasedPartsMap {
    static AliasedPartsMap _instance = null;
    static object syncRoot = new object();
    Dictionary<string, string> knownedMaping;
    AliasedPartsMap() {
        knownedMaping = new Dictionary<string, string>();
    }
    public static AliasedPartsMap Instance {
        get {
            lock (syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new AliasedPartsMap();
                }
            }
            return _instance;
        }
    }
    /// <summary>
    /// Cuts from the last dot on, so "a.b.dat" gives "a.b" and ".dat" gives an empty string;
    /// fileName must not be null, since Contains is called on it.
    /// </summary>
    public static string excludeExt(string fileName)
    {
        if (fileName.Contains("."))
        {
            return fileName.Substring(0, fileName.LastIndexOf("."));
        }
        else
            return fileName;
    }




    //converts cache file (p06d11),  new variant headlights in privinex  (p15) to main existed file name (p06)
    public string getTypicalModelFileName(string modelFileName)
    {
        if (modelFileName == null) return null;
        if (modelFileName.Equals(String.Empty)) return String.Empty;

        string coreName = modelFileName.ToLower();
        string result = coreName;
        string suffix = coreName;
        string extention = null;

        // Only the text after the last dot becomes the extension, so "3001.dat" splits into "3001"
        // and ".dat".
        if (coreName.Contains("."))  //it may be may be .dat or may be .dat.xx123456...xx
        {
            extention = coreName.Substring(coreName.LastIndexOf("."), coreName.Length - coreName.LastIndexOf("."));
            coreName = coreName.Substring(0, coreName.LastIndexOf("."));
        }
        suffix = coreName;


        if (knownedMaping.ContainsKey(coreName))
        {
            if (extention == null) return knownedMaping[coreName];
            return knownedMaping[coreName] + extention;
        }

        // Removes the whole six-character pNNdNN block, so "3001p06d11.dat" gives "3001" plus
        // ".dat"; only the first match is tested, so a match at index 0 skips this branch.
        MatchCollection matches = Regex.Matches(coreName, @"[p][0-9][0-9][d][0-9][0-9]");
        if (matches.Count > 0 && matches[0].Index != 0)
        {
            suffix = coreName.Substring(0, matches[0].Index) + coreName.Substring(matches[0].Index+6, coreName.Length-matches[0].Index-6);
            knownedMaping[coreName] = suffix;
            if (extention == null) return suffix;
            return suffix + extention;
        }

        
        matches = Regex.Matches(coreName, @"[p][0-9][0-9]");
        if (matches.Count > 0 && matches[0].Index != 0)
        {
            suffix = coreName.Substring(0, matches[0].Index) + coreName.Substring(matches[0].Index + 3, coreName.Length - matches[0].Index-3);
            knownedMaping[coreName] = suffix;
            if (extention == null) return suffix;
            return suffix + extention;
        }

        
        // Truncates at the first p followed by a letter or digit, so "3626bpx1" becomes "3626b".
        matches = Regex.Matches(coreName, @"[p][a-z0-9]");
        if (matches.Count > 0 && matches[0].Index != 0)
        {
            suffix = coreName.Substring(0, matches[0].Index);
            knownedMaping[coreName] = suffix;
            if (extention == null) return suffix;
            return suffix + extention;
        }

        // A first match that starts with p and is not at index 0 was already handled above, so
        // this branch cuts at a d, as "3001d2" becomes "3001".
        matches = Regex.Matches(coreName, @"[pd][a-z0-9]");
        if (matches.Count > 0 && matches[0].Index != 0)
        {
            suffix = coreName.Substring(0, matches[0].Index);
            knownedMaping[coreName] = suffix;
            if (extention == null) return suffix;
            return suffix + extention;
        }

       //nothing is found - returning initial loweredcase fileName
        knownedMaping[coreName] = suffix;
        return modelFileName.ToLower();
    }
}
