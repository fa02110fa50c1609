/*
 * Finds parts that the converter does not know yet and builds a palette file of newly available
 * parts. FindNewLddParts lists the entries of an asset archive, drops every entry that any of the
 * converter's three maps recognises, and logs which of the rest can be linked to a part through a
 * JSON mapping file or through PartIdInfoManager. GenerateNewPartsPalette reloads the palette
 * twice, first with an external part-definition file and then with default mapping data. It writes
 * the items that appear only in the second load. GenerateAssemblyInfoForADP is not called from
 * Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using LitJson;

public class BuildNewPartsList : MonoBehaviour
{
    private void Start()
    {
        CategoryGenerator.generateCoupledItemsList();
        
        // FindNewLddParts only logs its results, while GenerateNewPartsPalette is the step that
        // writes a file.
        FindNewLddParts();
        GenerateNewPartsPalette();
    }
        
    void FindNewLddParts()
    {
        LifExtractor e = new LifExtractor();
        // Entry names are compared after stripping ".xml", so extract is expected to return names
        // in the form "<id>.xml".
        List<string> le = e.extract("/Applications/LEGO Digital Designer.app/Contents/Resources/Assets.lif");
        LDDLDrawConverter legoConverter = LDDLDrawConverter.Instacne;
        
        // Each of the three filters keeps only the names that its map does not know, and the
        // logged counts shrink after each pass. For example, "3001.xml" is looked up as "3001"
        // here, as the pair ("3001", "") in the next map, and as "3001.dat" in the third.
        le.RemoveAll((obj) => (legoConverter.brickMapFromLDD.ContainsKey(obj.Replace(".xml", string.Empty))));
        Debug.Log("# Unknown by brickMapFromLDD: " + le.Count);
        
        // The key pairs the id with an empty second element, so only map entries stored with an
        // empty second half count as known.
        le.RemoveAll((obj) => (legoConverter.transformaionMapFromLDDToLDraw.ContainsKey(new KeyValuePair<string, string>(obj.Replace(".xml", string.Empty), string.Empty))));
        Debug.Log("# Unknown by transformaionMapFromLDDToLDraw: " + le.Count);
        
        le.RemoveAll((obj) => (legoConverter.transformaionMapFromLDD.ContainsKey(obj.Replace(".xml", ".dat"))));
        Debug.Log("# Unknown by transformaionMapFromLDD: " + le.Count);
        
        string jsonPath = "/Users/exampleuser/ExampleData/Palette/_lego_mapping_0911.json";
        string jsonString = File.ReadAllText(jsonPath);
        JsonData jObj = JsonMapper.ToObject(jsonString);
        Dictionary<string, PartInfo> lddToInfo = new Dictionary<string, PartInfo>();
        
        // The loop builds a design_id to PartInfo table in which the first row for each design id
        // wins. Later rows with the same design id are ignored even when their bl_item_no differs,
        // and a null lookup result is still stored.
        for (int i = 0; i < jObj.Count; i++)
        {
            string blItemNo = jObj[i]["bl_item_no"].ToString();
            string lddItemNo = jObj[i]["design_id"].ToString();
            PartInfo info;
            if (!lddToInfo.TryGetValue(lddItemNo, out info))
            {
                info = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo);
                lddToInfo[lddItemNo] = info;
            }
        }
        
        int c = 0;
        string s = string.Empty;
        foreach (string name in le)
        {
            string itemNo = name.Replace(".xml", string.Empty);
            if (lddToInfo.ContainsKey(itemNo))
            {
                // Null infos and empty LDraw numbers are skipped, so c counts only the unknown
                // parts that the JSON links to an LDraw item.
                if (lddToInfo[itemNo] == null || lddToInfo[itemNo].ldrawItemNo == null || lddToInfo[itemNo].ldrawItemNo == string.Empty)
                {
                    continue;
                }
                
                // The report gets one "itemNo->ldrawItemNo" line per match, each ending in CRLF,
                // and the lines are logged together below.
                s += itemNo + "->" + lddToInfo[itemNo].ldrawItemNo + "\r\n";
                c += 1;
            }
        }

        if (!string.IsNullOrEmpty(s))
        {
            Debug.Log(s);
        }

        Debug.Log("# item in ADP Palette among unknown: " + c);
        
        // The second report reuses s. It lists the unknown parts whose ".dat" name already has a
        // mapping with a non-empty blItemNo.
        s = string.Empty;
        foreach (string name in le)
        {
            string ldrawItemNo = name.Replace(".xml", ".dat");
            PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(ldrawItemNo);
            if (info != null && !string.IsNullOrEmpty(info.blItemNo))
            {
                s += ldrawItemNo + "\r\n";
            }
        }
        
        if (!string.IsNullOrEmpty(s))
        {
            Debug.Log(s);
        }
        
    }
    
    void GenerateNewPartsPalette()
    {
        Bucket bucket = new Bucket();
        bucket.BucketName = "New Parts";
        bucket.IsHavingColoredBricks = false;

        HashSet<BucketItem> skipSet = new HashSet<BucketItem>();
        
        // In the first pass, CurrentPalette is cleared and the palette is loaded with the external
        // definition file. Every easy-mode item found then goes into skipSet.
        PartIdInfoManager.Instance.loadMappingData("/Applications/Studio 2.0/data/StudioPartDefinition2.txt");
        BucketLibrary.Instance.CurrentPalette = null;
        BucketLibrary.Instance.ReloadPalette();
        foreach (Bucket cat in BucketLibrary.Instance.CategoriesForEasyMode)
        {
            foreach (BucketItem item in cat.AllBucketItemList)
            {
                skipSet.Add(item);
            }
        }
        
        // In the second pass, the palette is loaded with null (default) mapping data, and any item
        // not seen in the first pass is added. Items from the two reloads are matched through
        // BucketItem's Equals and GetHashCode.
        PartIdInfoManager.Instance.loadMappingData(null);
        BucketLibrary.Instance.ReloadPalette();
        foreach (Bucket cat in BucketLibrary.Instance.CategoriesForEasyMode)
        {
            foreach (BucketItem item in cat.AllBucketItemList)
            {
                if (!skipSet.Contains(item))
                {
                    bucket.addItem(item, false, false);
                }
            }
        }
        
        // The output file is overwritten on every run.
        File.WriteAllText(StudioPathInfoManager.NewPartsPaletteDirectory + "newparts.txt", bucket.write());
    }

    
    void GenerateAssemblyInfoForADP()
    {
        BucketLibrary.Instance.CurrentPalette = BucketLibrary.Instance.getPalette("ADP palette");
        BucketLibrary.Instance.ReloadPalette();
        PartIdInfoManager.Instance.loadMappingData(null);
        
        // The file is truncated first because the lines below are appended one at a time.
        File.WriteAllText(StudioPathInfoManager.NewPartsPaletteDirectory + "adpassemblyinfo.txt", String.Empty);
        
        HashSet<string> checkSet = new HashSet<string>();
        List<string> list = new List<string>();
        foreach (var cat in BucketLibrary.Instance.CategoriesForEasyMode)
        {
            foreach (var item in cat.AllBucketItemList)
            {
                PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(item.ModelFileName);
                // Only items whose first mapping is marked as an assembly are expanded into their
                // sub-parts.
                if (info == null || !info.isAssembly)
                {
                    continue;
                }
                
                var model = ModelLibrary.Instance.getModelForFileNameReload(item.ModelFileName, false);
                foreach (var step in model.Steps)
                {
                    foreach (var prim in step.SubPrimitives)
                    {
                        if (prim is LDrawPart)
                        {
                            // The dedup key is the lower-cased part name plus the effective color.
                            // Color code 16 means the part inherits the item's color, so a
                            // sub-part "3001.dat" with code 16 inside an item of color 4 gives the
                            // key "3001.dat4". Each part and color pair is listed only once across
                            // all items.
                            string s = (prim as LDrawPart).PartName.ToLower() + (prim.ColorCode == 16 ? item.ColorCode : prim.ColorCode).ToString();
                            if (!checkSet.Contains(s))
                            {
                                checkSet.Add(s);
                                info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw((prim as LDrawPart).PartName);
                                // The key stays in checkSet even when no mapping exists, so that
                                // pair is not looked up again.
                                if (info == null)
                                {
                                    continue;
                                }
                                // Each line holds blItemNo, a tab and the converted color id,
                                // ending in CRLF, with the same color-16 rule as in the key.
                                list.Add(info.blItemNo + '\t' + ColorLibrary.Instance.GetBLColorIdFromLDrawId(prim.ColorCode == 16 ? item.ColorCode : prim.ColorCode) + "\r\n");
                            }
                        }
                    }
                }
            }
        }
        
        // The default string sort orders the lines by blItemNo first and then by color id.
        list.Sort();
        foreach (var s in list)
        {
            File.AppendAllText(StudioPathInfoManager.NewPartsPaletteDirectory + "adpassemblyinfo.txt", s);            
        }
    }
}
