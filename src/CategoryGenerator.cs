/*
 * Builds category data files from three sources: a tab-separated category index, the categories.js
 * list of item categories and the part catalog's mapping from item numbers to LDraw parts. Each
 * public generator first creates fresh static dictionaries, then runs the loaders in order:
 * category index, item categories, part mapping. The later lookups join on these keys, going from
 * item number to category name and then from category name to CategoryInfo. generateCategory
 * writes one file per category listing its parts. generateBrickListPerCategory extends the
 * connectivity table with missing parts, and generateCoupledItemsList groups models by joint type
 * from the connectivity library.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using LitJson;
using System;

/// <summary>
/// One row of categoryIndex.txt, stored under its name in categoryNameToCategoryInfoDic;
/// loadCategoryIndex sets name, both BL mode fields and both easy-mode fields, and id stays null.
/// </summary>
class CategoryInfo
{
    public string id;
    public string name;
    public string blModeIndex;
    /// <summary>
    /// A value of "1" makes generateCategory also write a second category file whose name ends in
    /// "+".
    /// </summary>
    public string blModeSubIndex;
    /// <summary>
    /// Filled from the seventh column of the index file.
    /// </summary>
    public string easyModeIndex;
    public string easyModeName;

    public CategoryInfo()
    {
    }
}
/// <summary>
/// Helper/Test class.
/// Category and connectivity information are imported from files
///     ConnectivityWriting.txt
///     categories.js
/// </summary>
public class CategoryGenerator {

    /// <summary>
    /// Lowercased item number to category name, from categories.js; generators look mapping keys up
    /// here unchanged, so only keys already in lowercase match.
    /// </summary>
    static Dictionary<string, string> blItemNoToCategoryNameDic;
    /// <summary>
    /// Category name to its index row; categories with an empty BL mode index are absent, which
    /// makes the generators skip their items.
    /// </summary>
    static Dictionary<string, CategoryInfo> categoryNameToCategoryInfoDic;
    /// <summary>
    /// Lowercased item number to the index given in categoryIndexException.txt.
    /// </summary>
    static Dictionary<string, string> blItemNoToEasyModeIndexDic;
    /// <summary>
    /// Item number to the first PartInfo the part catalog holds for it, rebuilt by
    /// loadBLToLDrawMapping.
    /// </summary>
    static Dictionary<string, PartInfo> blToLDrawMappingMap;

    /// <summary>
    /// Generate category file for studio 
    /// </summary>
    public static void generateCategory()
    {
        // Fresh dictionaries are needed before loading, since the loaders use Add and would throw
        // on the first key already present from an earlier run.
        blItemNoToCategoryNameDic = new Dictionary<string, string>();
        categoryNameToCategoryInfoDic = new Dictionary<string, CategoryInfo>();
        blItemNoToEasyModeIndexDic = new Dictionary<string, string>();

        string categoryRootDirectory = StudioPathInfoManager.BucketDirectory + "Categories/BLMode/";
        // Category name to its output file path; a name is added the first time one of its parts
        // is seen, so each header is written once per run.
        Dictionary<string, string> writtenCategories = new Dictionary<string, string>();

        loadCategoryIndex();
        loadBrickToCategoryInfo();
        loadBLToLDrawMapping();
        
        //generate indexes
        string content;

        string path;
        string itemNo;
        string lDrawModelName;
        string categoryName;
        CategoryInfo categoryInfo;

        // Each mapped part with a known, indexed category gets two lines in its category file;
        // parts without a category are only logged, and parts whose category has no index row are
        // dropped.
        foreach (string blItemNoLC in blToLDrawMappingMap.Keys)
        {
            itemNo = blItemNoLC;
            lDrawModelName = blToLDrawMappingMap[blItemNoLC].description;

            if (!blItemNoToCategoryNameDic.TryGetValue(itemNo, out categoryName))
            {
                Debug.Log(itemNo + ": " + lDrawModelName);
                continue;
            }
            if (!categoryNameToCategoryInfoDic.TryGetValue(categoryName, out categoryInfo))
            {
                continue;
            }

            if (!writtenCategories.ContainsKey(categoryName))
            {
                string k = categoryName;
                // The file name is the category name with "/" turned into "-", ":" into a space
                // and "." removed, e.g. "A/B: C.D" becomes "A-B  CD".
                writtenCategories.Add(categoryName, categoryRootDirectory + k.Replace("/", "-").Replace(":", " ").Replace(".", string.Empty));

                // The header is "~ name", then the BL mode index and sub-index, each ended by
                // CRLF; appending means text already in the file from an earlier run stays ahead
                // of it.
                content = "~ " + k + "\r\n";
                content += categoryInfo.blModeIndex + "\r\n";
                content += categoryInfo.blModeSubIndex + "\r\n";

                File.AppendAllText(writtenCategories[categoryName], content);

                // E.g. "Minifig, Body Part" with sub-index "1" also gets a file "Minifig Parts+"
                // whose header has the same index and sub-index 0; only three names are shortened,
                // others keep their name.
                if (categoryInfo.blModeSubIndex == "1")
                {
                    //More specifc category
                    k = categoryName;
                    if (k.Equals("Animal, Accessory")) {
                        k = "Animal";
                    } else if (k.Equals("Minifig, Body Part")) {
                        k = "Minifig Parts";
                    } else if (k.Equals("Technic, Panel, Decorated")) {
                        k = "Technic, Decorated";
                    }
                    path = categoryRootDirectory + k.Replace("/", "-").Replace(".", string.Empty) + "+";
                    content = "~ " + k + "\r\n";
                    content += categoryInfo.blModeIndex + "\r\n";
                    content += "0" + "\r\n";
                    
                    File.AppendAllText(path, content);
                }
            }

            // Each part entry is "0 " plus the LDraw item number and "1 " plus the catalog
            // description, added in the order the mapping dictionary enumerates its keys.
            content = "0 " + blToLDrawMappingMap[blItemNoLC].ldrawItemNo + "\r\n";
            content += "1 " + lDrawModelName + "\r\n";
            
            File.AppendAllText(writtenCategories[categoryName], content);
        }
    }
    /// <summary>
    /// Loads the category: Category Name --> Category Index (e.g. Animal --> 10) 
    /// </summary>
    public static void loadCategoryIndex()
    {
        // The caller must already have created categoryNameToCategoryInfoDic and
        // blItemNoToEasyModeIndexDic; both are filled here, not reset.
        string indexFilePath = StudioPathInfoManager.MappingInfoDirectory + "categoryIndex.txt";
        string indexFilePathForException = StudioPathInfoManager.MappingInfoDirectory + "categoryIndexException.txt";

        Debug.Log("Load Category Index Info");
        // Each data row needs at least seven tab-separated columns, or indexing throws; the first
        // line is a header and is skipped.
        string[] lines = File.ReadAllLines(indexFilePath);
        for (int i = 1; i < lines.Length; i++)
        {
            string[] information = lines[i].Split('\t');
            // Quotes are stripped from the name, as they are from the category names read from
            // categories.js, so the two can match.
            string blModelName = information[0].Trim().Replace("\"", string.Empty);
            string easyModeName = information[1].Trim();
            string easyModeIndex = information[2].Trim();
            string evalRank1Plus = information[3].Trim();
            string blModeIndex = information[4].Trim();
            string blModeSubIndex = information[5].Trim();
            string restriction = information[6].Trim();

            // Rows without a BL mode index are left out, so their category later counts as having
            // no index row.
            if (string.IsNullOrEmpty(blModeIndex)) continue;
            CategoryInfo newCategoryInfo = new CategoryInfo();
            newCategoryInfo.name = blModelName;
            newCategoryInfo.blModeIndex = blModeIndex;
            newCategoryInfo.blModeSubIndex = blModeSubIndex;
            newCategoryInfo.easyModeIndex = restriction;
            newCategoryInfo.easyModeName = easyModeName;

            // A repeated category name makes Add throw and stops the load.
            categoryNameToCategoryInfoDic.Add(blModelName, newCategoryInfo);
        }
        Debug.Log("Completed Loading Name to Category Index Info: " + categoryNameToCategoryInfoDic.Count);

        // Rows here hold an index and an item number; the item number is lowercased like the keys
        // from categories.js, and a repeated one makes Add throw.
        lines = File.ReadAllLines(indexFilePathForException);
        for (int i = 1; i < lines.Length; i++)
        {
            string[] information = lines[i].Split('\t');
            string easyModeIndex = information[0].Trim();
            string blItemNo = information[1].Trim().ToLower();

            blItemNoToEasyModeIndexDic.Add(blItemNo, easyModeIndex);
        }
        Debug.Log("Completed Loading Exceptional Item to Category Index Info: " + blItemNoToEasyModeIndexDic.Count);
    }
    /// <summary>
    ///  Loads the item number: Item No. --> Category Name
    /// </summary>
    static void loadBrickToCategoryInfo()
    {
        string categoryFilePath = StudioPathInfoManager.MappingInfoDirectory + "categories.js";
        // If categories.js is missing, the dictionary stays empty and every part is later treated
        // as having no category.
        if (!File.Exists(categoryFilePath))
        {
            Debug.Log("No BL_AvailableColor File Exist");
            return;
        }

        Debug.Log("Load Category Info.: " + categoryFilePath);
        string jsText = File.ReadAllText(categoryFilePath);
        jsText = jsText.Replace("\r", string.Empty);

        string[] rows = jsText.Split('\n');
        // The first and last rows are skipped; every row between must contain ':', ',' and '}',
        // otherwise Substring gets a negative length and throws.
        for (int i = 1; i < rows.Length - 1; i++)
        {
            string st = rows[i];
            int start = 0;
            int j = st.IndexOf(':');
            string blItemNo = st.Substring(start, j - start);
            // The item number is the text before the first ':' with its first and last characters
            // dropped, remaining quotes removed and lowercased; a row starting "\"3001\":" gives
            // "3001".
            blItemNo = blItemNo.Substring(1, blItemNo.Length - 2).Replace("\"", string.Empty).ToLower();

            start = j + 2 + "categoryId:".Length;
            j = st.IndexOf(",");

            // The name runs from two characters past the first ',' plus the length of
            // "categoryName:" up to the first '}', with quotes removed and without trimming.
            start = j + 2 + "categoryName:".Length;
            j = st.IndexOf("}");
            string categoryName = st.Substring(start, j - start).Replace("\"", string.Empty);

            // A repeated item number makes Add throw.
            blItemNoToCategoryNameDic.Add(blItemNo, categoryName);
        }
        Debug.Log("Completed Loading Category Info.: " + blItemNoToCategoryNameDic.Count);
    }

    /// <summary>
    ///  Loads the part mapping: Item No. --> its first entry in the part catalog (LDraw item no., description)
    /// </summary>
    static void loadBLToLDrawMapping()
    {
        // PartIdInfoManager must already hold its mappings; item numbers are copied in the case
        // the catalog uses.
        blToLDrawMappingMap = new Dictionary<string, PartInfo>();
        foreach (string blItemNo in PartIdInfoManager.Instance.mappingsMapFromBLItemNo.Keys)
        {
            blToLDrawMappingMap.Add(blItemNo, PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo));
        }
    }

    /// <summary>
    /// Reads ConnectivityWriting.txt, adds a row for every categorized part whose LDraw number it
    /// lacks, and appends the merged table to ConnectivityWriting2.txt.
    /// </summary>
    public static void generateBrickListPerCategory()
    {
        string connectivityFilePath = StudioPathInfoManager.MappingInfoDirectory + "ConnectivityWriting.txt";
        if (!File.Exists(connectivityFilePath))
        {
            Debug.Log("No Mapping File Exist");
            return;
        }

        Debug.Log("Load Connectivity Writing State");
        // Lowercased LDraw model name to the row it came from, in its original case.
        Dictionary<string, string> existingItemDic = new Dictionary<string, string>();
        string[] lines = File.ReadAllLines(connectivityFilePath);   
        
        for (int i = 1; i < lines.Length; i++)
        {
            // Lowercasing only affects splitting and the key; each row needs at least seven
            // columns or indexing throws.
            string[] information = lines[i].ToLower().Split('\t');
            string folderType = information[0].Trim();
            string modelName = information[1].Trim();
            string moveableAxis = information[2].Trim();
            string movableJoint = information[3].Trim();
            string movableMinX = information[4].Trim();
            string movableMinY = information[5].Trim();
            string movableMinZ = information[6].Trim();
            
            // The first row for a model name wins; later rows with the same name are dropped.
            if (!existingItemDic.ContainsKey(modelName))
            {
                existingItemDic.Add(modelName, lines[i]);
            }
        }
        Debug.Log(existingItemDic.Count);

        blItemNoToCategoryNameDic = new Dictionary<string, string>();
        categoryNameToCategoryInfoDic = new Dictionary<string, CategoryInfo>();
        blItemNoToEasyModeIndexDic = new Dictionary<string, string>();

        loadCategoryIndex();
        loadBrickToCategoryInfo();
        loadBLToLDrawMapping();

        foreach (string blItemNoLC in blToLDrawMappingMap.Keys)
        {
            string categoryName;
            if (!blItemNoToCategoryNameDic.TryGetValue(blItemNoLC, out categoryName))
            {
                continue;
            }

            if (!categoryNameToCategoryInfoDic.ContainsKey(categoryName)) continue; //Pre-eliminated items
            CategoryInfo categoryInfo = categoryNameToCategoryInfoDic[categoryName];
            // The category's easy-mode name becomes the folder column of a new row.
            string folderType = categoryInfo.easyModeName;

            string lDrawModelName = blToLDrawMappingMap[blItemNoLC].ldrawItemNo;
            // The LDraw number is matched against lowercased keys as is, so a number with
            // uppercase letters never matches and gets a new row.
            if (!existingItemDic.ContainsKey(lDrawModelName))
            {
                string newLine = string.Empty;
                string v1 = folderType;
                string v2 = lDrawModelName;
                string v3 = string.Empty;
                string v4 = string.Empty;
                string v5 = string.Empty;
                string v6 = string.Empty;
                string v7 = string.Empty;
                // E.g. folder "Brick" and part "3001.dat" give "Brick\t3001.dat" followed by five
                // tabs with empty columns, the same seven-column layout as the input rows.
                newLine = v1 + "\t" + v2 + "\t" + v3 + "\t" + v4 + "\t" + v5 + "\t" + v6 + "\t" + v7;
                existingItemDic.Add(lDrawModelName, newLine);
            }
        }
        Debug.Log(existingItemDic.Count);
        
        // Rows are appended in the dictionary's enumeration order without the skipped header line;
        // an existing output file is extended, not replaced.
        string path = StudioPathInfoManager.MappingInfoDirectory + "ConnectivityWriting2.txt";
        foreach (string information in existingItemDic.Values)
        {
            File.AppendAllText(path, information + "\r\n");
        }
    }

    /// <summary>
    /// Groups LDraw model names by joint kind from the connectivity library and writes one line per
    /// joint kind.
    /// </summary>
    public static void generateCoupledItemsList()
    {
        blItemNoToCategoryNameDic = new Dictionary<string, string>();
        blItemNoToEasyModeIndexDic = new Dictionary<string, string>();
        loadBrickToCategoryInfo();

        Dictionary<string, List<string>> connectivityDictList = new Dictionary<string, List<string>>();

        // The loop walks the catalog's item numbers, each lowercased before lookup.
        List<string> lDrawNameList = new List<string>(PartIdInfoManager.Instance.mappingsMapFromBLItemNo.Keys);
        for(int i=0; i< lDrawNameList.Count; i++)
        {
            string blName = lDrawNameList[i].ToLower();

            string modelName = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blName).ldrawItemNo;
            if (string.IsNullOrEmpty(modelName)) continue;
            // While the library has not loaded a model's connectivity, i is stepped back so the
            // same item is tried again; the loop does not move on until it reports loaded.
            if (!ConnectivityLibrary.Instance.isConnectivityForModelLoaded(modelName))
            {
                i--; continue;
            }
            List<IConnectivity> connectivityList = ConnectivityLibrary.Instance.getConnectivityForName(modelName);
            if (connectivityList == null) continue;

            // Each entry is cast to Connectivity; an element of another IConnectivity type would
            // throw InvalidCastException.
            foreach (Connectivity c in connectivityList)
            {
                // Only hinge, slider, ball and fixed connections are grouped; the key is the
                // ConnType name, "_" and the SubType, and each model appears once per key.
                if( c.ConnType == PhysicalT.Hinge|| c.ConnType == PhysicalT.Slider || c.ConnType == PhysicalT.Ball || c.ConnType == PhysicalT.Fixed)
                {
                    string joint = c.ConnType + "_" + c.SubType;
                    List<string> dictList;
                    if (!connectivityDictList.TryGetValue(joint, out dictList))
                    {
                        dictList = new List<string>();
                        connectivityDictList.Add(joint, dictList);
                    }
                    if (!dictList.Contains(modelName))
                    {
                        dictList.Add(modelName);
                    }
                }
            }
        }

        string path = "/Users/exampleuser/stud.io/DataForRelease/data/CoupledItems.txt";
        string content = string.Empty;
        // The file is emptied first, so each run replaces its content.
        File.WriteAllText(path, content);
        
        List<string> jointKeys = new List<string>(connectivityDictList.Keys);
        // Keys are sorted with the default string comparer so the output order does not depend on
        // loading order.
        jointKeys.Sort();

        foreach (string s in jointKeys)
        {
            // Each line is the joint key, a tab and the model names each followed by a comma, e.g.
            // "key\ta,b," then CRLF.
            File.AppendAllText(path, s + "\t");
            foreach (string ss in connectivityDictList[s])
            {
                File.AppendAllText(path, ss + ",");
            }
            File.AppendAllText(path, "\r\n");
        }
    }
}
