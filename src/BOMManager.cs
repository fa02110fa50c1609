using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the bill-of-materials items of the instruction pages. Items that share an ID are the
/// pages of one bill of materials, kept in the order of their Index. The parts list counts every
/// part of the main model, submodels expanded, once per part name and colour.
/// </summary>
public class BOMManager
{
    private static BOMManager _instance = null;
    private static object syncRoot = new object();
    public static BOMManager Instacne
    {
        get
        {
            lock (syncRoot)
            {
                if (_instance == null)
                    _instance = new BOMManager();
            }
            return _instance;
        }
    }

    private Dictionary<int, List<Ins_BOMItemData>> m_bomDataMap = new Dictionary<int, List<Ins_BOMItemData>>();

    private BOMManager()
    {
    }

    /// <summary>
    /// An ID one above every ID registered so far.
    /// </summary>
    public int GenerateID
    {
        get
        {
            int id = 0;
            foreach (int key in m_bomDataMap.Keys)
            {
                if (key >= id)
                    id = key + 1;
            }
            return id;
        }
    }

    /// <summary>
    /// Registering the same item twice keeps one entry.
    /// </summary>
    public void Register(Ins_BOMItemData itemData)
    {
        List<Ins_BOMItemData> list;
        if (!m_bomDataMap.TryGetValue(itemData.ID, out list))
        {
            list = new List<Ins_BOMItemData>();
            m_bomDataMap.Add(itemData.ID, list);
        }
        if (list.Contains(itemData))
            return;
        list.Add(itemData);
        list.Sort((a, b) => a.Index.CompareTo(b.Index));
    }

    /// <summary>
    /// The items of one bill of materials in Index order; an unknown ID gives an empty list.
    /// </summary>
    public List<Ins_BOMItemData> GetBomDataList(int id)
    {
        List<Ins_BOMItemData> list;
        if (m_bomDataMap.TryGetValue(id, out list))
            return new List<Ins_BOMItemData>(list);
        return new List<Ins_BOMItemData>();
    }

    /// <summary>
    /// One entry per part name and colour with its count, the part being the first one found,
    /// sorted as the item's OrderType says. Null when no model is loaded.
    /// </summary>
    public List<KeyValuePair<LDrawPart, int>> GetPartsList(Ins_BOMItemData bomData)
    {
        if (BelleMex.Instance.LoadedFile == null || BelleMex.Instance.LoadedFile.SubModels.Count == 0)
            return null;

        Dictionary<string, LDrawPart> keyToPart = new Dictionary<string, LDrawPart>();
        Dictionary<string, int> keyToCount = new Dictionary<string, int>();
        List<string> keyOrder = new List<string>();
        CountParts(BelleMex.Instance.LoadedFile.SubModels[0], 1, keyToPart, keyToCount, keyOrder, new HashSet<LDrawModel>());

        List<KeyValuePair<LDrawPart, int>> result = new List<KeyValuePair<LDrawPart, int>>();
        foreach (string key in keyOrder)
            result.Add(new KeyValuePair<LDrawPart, int>(keyToPart[key], keyToCount[key]));

        Ins_BOMItemData.OrderT order = bomData != null ? bomData.OrderType : Ins_BOMItemData.OrderT.Color_Size_Ascending;
        result.Sort((a, b) => Compare(a.Key, b.Key, order));
        return result;
    }

    private void CountParts(LDrawModel model, int multiplier, Dictionary<string, LDrawPart> keyToPart, Dictionary<string, int> keyToCount, List<string> keyOrder, HashSet<LDrawModel> visiting)
    {
        if (model == null || model.SubLDrawPartsList == null || visiting.Contains(model))
            return;
        visiting.Add(model);
        foreach (LDrawPart part in model.SubLDrawPartsList)
        {
            if (part == null || part.Model == null || part.IsRemoved)
                continue;
            if (part.Model.IsSavedAsSubModel)
            {
                CountParts(part.Model, multiplier, keyToPart, keyToCount, keyOrder, visiting);
                continue;
            }
            string key = part.PartName.ToLower() + "|" + part.ColorCode;
            if (keyToCount.ContainsKey(key))
            {
                keyToCount[key] += multiplier;
            }
            else
            {
                keyToPart.Add(key, part);
                keyToCount.Add(key, multiplier);
                keyOrder.Add(key);
            }
        }
        visiting.Remove(model);
    }

    private static float Size(LDrawPart part)
    {
        Vector3 size = part.Model.Bounds.size;
        return size.x * size.y * size.z;
    }

    private static int Compare(LDrawPart a, LDrawPart b, Ins_BOMItemData.OrderT order)
    {
        int bySize = Size(a).CompareTo(Size(b));
        int byColor = a.ColorCode.CompareTo(b.ColorCode);
        int byName = string.Compare(a.PartName, b.PartName, System.StringComparison.OrdinalIgnoreCase);
        switch (order)
        {
            case Ins_BOMItemData.OrderT.Color_Size_Descending:
                return byColor != 0 ? byColor : (bySize != 0 ? -bySize : byName);
            case Ins_BOMItemData.OrderT.Part_Size_Ascending:
                return bySize != 0 ? bySize : (byName != 0 ? byName : byColor);
            case Ins_BOMItemData.OrderT.Part_Size_Descending:
                return bySize != 0 ? -bySize : (byName != 0 ? byName : byColor);
            case Ins_BOMItemData.OrderT.Color_Size_Ascending:
            default:
                return byColor != 0 ? byColor : (bySize != 0 ? bySize : byName);
        }
    }
}
