using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

/// <summary>
/// The parts catalog: one PartInfo per line of the data folder's StudioPartDefinition2.txt (the
/// tab-separated columns PartInfo.initWithLine reads; lines it cannot read, such as a header, are
/// skipped), looked up by studio, BL, LDraw and LDD numbers and by category. Element weights come
/// from elementInfoList.json and render angles from renderRotationInfo.txt in the same folder.
/// </summary>
public class PartIdInfoManager
{
	private static readonly object syncRoot = new object();

	private static PartIdInfoManager _instance;

	/// <summary>
	/// Entries by studio item number.
	/// </summary>
	public Dictionary<string, PartInfo> mappingMap;

	public Dictionary<string, List<PartInfo>> mappingsMapFromBLItemNo;

	private Dictionary<string, List<PartInfo>> mappingsMapFromBLItemKey;

	/// <summary>
	/// Entries by LDraw file name, such as "3001.dat".
	/// </summary>
	public Dictionary<string, List<PartInfo>> mappingsMapFromLDraw;

	public Dictionary<string, List<PartInfo>> mappingsMapFromLDD;

	/// <summary>
	/// Entries by GenerateKeyForCategoryItem of their BL category and sub-category.
	/// </summary>
	public Dictionary<string, List<PartInfo>> blCategoryIndexToPartInfo;

	public Dictionary<string, List<PartInfo>> xpCategoryIndexToPartInfo;

	public Dictionary<int, List<PartInfo>> easyCategoryIndexToPartInfo;

	/// <summary>
	/// Elements by "blItemNo_blColorCode".
	/// </summary>
	public Dictionary<string, ElementInfo> blItemToElementInfoDic;

	public static PartIdInfoManager Instance
	{
		get
		{
			lock (PartIdInfoManager.syncRoot)
			{
				if (PartIdInfoManager._instance == null)
				{
					PartIdInfoManager._instance = new PartIdInfoManager();
				}
			}
			return PartIdInfoManager._instance;
		}
	}

	private PartIdInfoManager()
	{
		this.loadMappingData(null);
		this.loadElementInfo();
		this.loadRenderRotationInfo();
	}

	private static string DefaultMappingDataPath
	{
		get
		{
			return StudioPathInfoManager.MappingInfoDirectory + "StudioPartDefinition2.txt";
		}
	}

	public string GenerateKeyForCategoryItem(int index, int subIndex)
	{
		return index + "_" + subIndex;
	}

	private static void addToList<TKey>(Dictionary<TKey, List<PartInfo>> map, TKey key, PartInfo info)
	{
		List<PartInfo> list;
		if (!map.TryGetValue(key, out list))
		{
			list = new List<PartInfo>();
			map.Add(key, list);
		}
		list.Add(info);
	}

	/// <summary>
	/// Reads the catalog from path, or from the data folder when path is null; every map is
	/// rebuilt. A missing file leaves the catalog empty.
	/// </summary>
	public void loadMappingData(string path)
	{
		if (path == null)
		{
			path = PartIdInfoManager.DefaultMappingDataPath;
		}
		this.mappingMap = new Dictionary<string, PartInfo>();
		this.mappingsMapFromBLItemNo = new Dictionary<string, List<PartInfo>>();
		this.mappingsMapFromBLItemKey = new Dictionary<string, List<PartInfo>>();
		this.mappingsMapFromLDraw = new Dictionary<string, List<PartInfo>>();
		this.mappingsMapFromLDD = new Dictionary<string, List<PartInfo>>();
		this.blCategoryIndexToPartInfo = new Dictionary<string, List<PartInfo>>();
		this.xpCategoryIndexToPartInfo = new Dictionary<string, List<PartInfo>>();
		this.easyCategoryIndexToPartInfo = new Dictionary<int, List<PartInfo>>();
		string[] lines;
		try
		{
			if (StudioArchiveManager.Instance.Exists(path))
			{
				lines = StudioArchiveManager.Instance.ReadAllLines(path);
			}
			else if (File.Exists(path))
			{
				lines = File.ReadAllLines(path);
			}
			else
			{
				return;
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return;
		}
		foreach (string line in lines)
		{
			if (string.IsNullOrEmpty(line.Trim()))
			{
				continue;
			}
			PartInfo info = new PartInfo();
			if (!info.initWithLine(line))
			{
				continue;
			}
			this.mappingMap[info.studioItemNo] = info;
			if (!string.IsNullOrEmpty(info.blItemNo))
			{
				PartIdInfoManager.addToList(this.mappingsMapFromBLItemNo, info.blItemNo, info);
			}
			if (!string.IsNullOrEmpty(info.blItemKey))
			{
				PartIdInfoManager.addToList(this.mappingsMapFromBLItemKey, info.blItemKey, info);
			}
			if (!string.IsNullOrEmpty(info.ldrawItemNo))
			{
				PartIdInfoManager.addToList(this.mappingsMapFromLDraw, info.ldrawItemNo, info);
			}
			if (!string.IsNullOrEmpty(info.lddItemNo))
			{
				PartIdInfoManager.addToList(this.mappingsMapFromLDD, info.lddItemNo, info);
			}
			PartIdInfoManager.addToList(this.blCategoryIndexToPartInfo, this.GenerateKeyForCategoryItem(info.blCategoryIndex, info.blCategorySubIndex), info);
			PartIdInfoManager.addToList(this.xpCategoryIndexToPartInfo, this.GenerateKeyForCategoryItem(info.xpCategoryIndex, info.xpCategorySubIndex), info);
			PartIdInfoManager.addToList(this.easyCategoryIndexToPartInfo, info.easyCategoryIndex, info);
		}
	}

	/// <summary>
	/// Reads elementInfoList.json: an array of objects with elementId, blItemNo, blColorCode and
	/// weight.
	/// </summary>
	private void loadElementInfo()
	{
		this.blItemToElementInfoDic = new Dictionary<string, ElementInfo>();
		string path = StudioPathInfoManager.MappingInfoDirectory + "elementInfoList.json";
		if (!File.Exists(path))
		{
			return;
		}
		try
		{
			JsonData jsonData = JsonMapper.ToObject(File.ReadAllText(path));
			for (int i = 0; i < jsonData.Count; i++)
			{
				ElementInfo elementInfo = new ElementInfo();
				elementInfo.elementId = jsonData[i]["elementId"].ToString().ToLower();
				elementInfo.blItemNo = jsonData[i]["blItemNo"].ToString().ToLower();
				elementInfo.blColorCode = jsonData[i]["blColorCode"].ToString().ToLower();
				elementInfo.weight = jsonData[i]["weight"].ToString().ToLower();
				string key = elementInfo.blItemNo + "_" + elementInfo.blColorCode;
				if (!this.blItemToElementInfoDic.ContainsKey(key))
				{
					this.blItemToElementInfoDic.Add(key, elementInfo);
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	/// <summary>
	/// Reads renderRotationInfo.txt, lines of "studioItemNo ldrawItemNo x y z", into the entries'
	/// renderAngleOffset.
	/// </summary>
	public void loadRenderRotationInfo()
	{
		string path = StudioPathInfoManager.MappingInfoDirectory + "renderRotationInfo.txt";
		if (!File.Exists(path))
		{
			return;
		}
		foreach (string line in File.ReadAllLines(path))
		{
			string[] tokens = line.Trim().Split(new char[]
			{
				' ',
				'\t'
			}, StringSplitOptions.RemoveEmptyEntries);
			if (tokens.Length < 5)
			{
				continue;
			}
			PartInfo info;
			if (!this.mappingMap.TryGetValue(tokens[0].ToLower(), out info))
			{
				continue;
			}
			try
			{
				info.renderAngleOffset = new Vector3(float.Parse(tokens[2]), float.Parse(tokens[3]), float.Parse(tokens[4]));
			}
			catch
			{
				Debug.Log(line);
			}
		}
	}

	/// <summary>
	/// "S\3001.DAT" and "3001" both become "3001.dat" ("s/3001.dat" for a subpart).
	/// </summary>
	private static string ldrawKey(string ldrawItemNo)
	{
		string key = LDrawPathLibrary.extractFileNameFromPath(ldrawItemNo.Replace("\\", "/").Trim().ToLower());
		if (!key.EndsWith(".dat"))
		{
			key += ".dat";
		}
		return key;
	}

	public List<PartInfo> GetMappingInfoFromLDraw(string ldrawItemNo)
	{
		if (string.IsNullOrEmpty(ldrawItemNo))
		{
			return null;
		}
		List<PartInfo> list;
		if (this.mappingsMapFromLDraw.TryGetValue(PartIdInfoManager.ldrawKey(ldrawItemNo), out list))
		{
			return list;
		}
		return null;
	}

	public PartInfo GetFirstMappingInfoFromLDraw(string ldrawItemNo)
	{
		List<PartInfo> list = this.GetMappingInfoFromLDraw(ldrawItemNo);
		if (list == null || list.Count == 0)
		{
			return null;
		}
		return list[0];
	}

	public PartInfo GetFirstMappingInfoFromBLItemNo(string blItemNo)
	{
		if (string.IsNullOrEmpty(blItemNo))
		{
			return null;
		}
		List<PartInfo> list;
		if (this.mappingsMapFromBLItemNo.TryGetValue(blItemNo.Trim().ToLower(), out list) && list.Count > 0)
		{
			return list[0];
		}
		return null;
	}

	public PartInfo GetFirstMappingInfoFromBLItemKey(string blItemKey)
	{
		if (string.IsNullOrEmpty(blItemKey))
		{
			return null;
		}
		List<PartInfo> list;
		if (this.mappingsMapFromBLItemKey.TryGetValue(blItemKey.Trim().ToLower(), out list) && list.Count > 0)
		{
			return list[0];
		}
		return null;
	}

	public PartInfo GetMappingInfoFromStudioItemNo(string studioItemNo)
	{
		if (string.IsNullOrEmpty(studioItemNo))
		{
			return null;
		}
		PartInfo info;
		if (this.mappingMap.TryGetValue(studioItemNo.Trim().ToLower(), out info))
		{
			return info;
		}
		return null;
	}

	/// <summary>
	/// The BL number of the part; a part the catalog lacks keeps its own name without ".dat".
	/// </summary>
	public string GetBLItemNoFromLDraw(string ldrawItemNo)
	{
		PartInfo info = this.GetFirstMappingInfoFromLDraw(ldrawItemNo);
		if (info != null && !string.IsNullOrEmpty(info.blItemNo))
		{
			return info.blItemNo;
		}
		if (ldrawItemNo == null)
		{
			return null;
		}
		string name = LDrawPathLibrary.extractFileNameFromPath(ldrawItemNo.Replace("\\", "/").Trim());
		if (name.ToLower().EndsWith(".dat"))
		{
			name = name.Substring(0, name.Length - 4);
		}
		return name;
	}

	public string GetBLDescriptionFromLDrawItemNo(string ldrawItemNo)
	{
		PartInfo info = this.GetFirstMappingInfoFromLDraw(ldrawItemNo);
		if (info == null)
		{
			return string.Empty;
		}
		return info.description;
	}

	/// <summary>
	/// The LDraw file name of a BL number; an unknown number becomes "number.dat".
	/// </summary>
	public string GetLDrawItemNoFromBL(string blItemNo)
	{
		PartInfo info = this.GetFirstMappingInfoFromBLItemNo(blItemNo);
		if (info != null && !string.IsNullOrEmpty(info.ldrawItemNo))
		{
			return info.ldrawItemNo;
		}
		if (string.IsNullOrEmpty(blItemNo))
		{
			return blItemNo;
		}
		return blItemNo.Trim().ToLower() + ".dat";
	}

	/// <summary>
	/// A model that failed to load has nothing to carry into a file embedding its parts.
	/// </summary>
	public bool CanRemovedInEmbeddingFile(LDrawModel model)
	{
		return model == null || model.isNullModel;
	}
}
