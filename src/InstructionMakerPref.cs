/*
 * Keeps the instruction-maker settings in PlayerPrefs under keys prefixed "InstructionMaker." and
 * mirrors each one in a field. Getters read the field, and most setters write through to
 * PlayerPrefs only when the value changes. The constructor loads every setting and must run before
 * use. It also rebuilds the custom layout and custom style registries; each registry pairs an
 * id-to-name map saved in PlayerPrefs with one XML file per id in its layout or style directory.
 * The add, remove and replace methods keep the in-memory collections, the saved map and the files
 * in step. flush rewrites every stored value from the fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class InstructionMakerPref : KeyValuePreferences
{
	/// <summary>
	/// Each member's name, through ToString, becomes the key suffix, so renaming a member moves its
	/// setting to a new key and the old stored value is no longer read.
	/// </summary>
	private enum InstructionMakerPrefType
	{
		AutoFillOnTemplateChange,
		SaveCompPositionWithCustomLayout,
		CustomLayoutIdToName,
		CustomStyleIdToName,
		DefaultLengthUnit,
		PageSetupPaperType,
		PageSetupOrientation,
		PageSetupCustomSize,
		PageSetupCustomSizeUnit,
		PageSetupMargins,
		PageSetupMarginsUnit,
		ExportFormat,
		ExportFormatTransBg,
		ExportSize,
		ExportDir
	}

	private bool m_isAutoFillOnTemplateChange;

	private bool m_isSaveCompPositionWithCustomLayout;

	/// <summary>
	/// Maps custom layout id to name and is filled only together with m_customLayoutDataList. Name
	/// lookups and uniqueness checks use this map, but the saved map text is built from the list.
	/// </summary>
	private Dictionary<string, string> m_customLayoutIdToName = new Dictionary<string, string>();

	private List<Ins_CustomLayoutData> m_customLayoutDataList = new List<Ins_CustomLayoutData>();

	/// <summary>
	/// Maps custom style id to name. It always holds the default style entry added on load, and
	/// that entry is left out whenever the map is saved.
	/// </summary>
	private Dictionary<string, string> m_customStyleIdToName = new Dictionary<string, string>();

	private Ins_PageSetupData.PaperT m_pageSetupPaperType;

	private Ins_StyleHelper.LengthUnitT m_defaultLengthUnit;

	private bool m_pageSetupIsPortrait;

	private Vector2 m_pageSetupCustomSize;

	private Ins_StyleHelper.LengthUnitT m_pageSetupCustomSizeUnit;

	private Vector4 m_pageSetupMargins;

	private Ins_StyleHelper.LengthUnitT m_pageSetupMarginsUnit;

	private string m_exportFormat;

	private bool m_exportFormatIsTransBg;

	private int m_exportSize;

	private string m_exportDir;

	public bool IsAutoFillOnTemplateChange
	{
		get
		{
			return m_isAutoFillOnTemplateChange;
		}
		set
		{
			if (m_isAutoFillOnTemplateChange != value)
			{
				m_isAutoFillOnTemplateChange = value;
				SetPlayerPrefBool(InstructionMakerPrefType.AutoFillOnTemplateChange.ToString(), value);
			}
		}
	}

	public bool IsSaveCompPositionWithCustomLayout
	{
		get
		{
			return m_isSaveCompPositionWithCustomLayout;
		}
		set
		{
			if (m_isSaveCompPositionWithCustomLayout != value)
			{
				m_isSaveCompPositionWithCustomLayout = value;
				SetPlayerPrefBool(InstructionMakerPrefType.SaveCompPositionWithCustomLayout.ToString(), value);
			}
		}
	}

	public List<Ins_CustomLayoutData> CustomLayoutDataList => m_customLayoutDataList;

	public Dictionary<string, string> CustomStyleIdToName => m_customStyleIdToName;

	public Ins_PageSetupData.PaperT PageSetupPaperType
	{
		get
		{
			return m_pageSetupPaperType;
		}
		set
		{
			if (m_pageSetupPaperType != value)
			{
				m_pageSetupPaperType = value;
				SetPlayerPrefInt(InstructionMakerPrefType.PageSetupPaperType.ToString(), (int)value);
			}
		}
	}

	public Ins_StyleHelper.LengthUnitT DefaultLengthUnit
	{
		get
		{
			return m_defaultLengthUnit;
		}
		set
		{
			if (m_defaultLengthUnit != value)
			{
				m_defaultLengthUnit = value;
				SetPlayerPrefInt(InstructionMakerPrefType.DefaultLengthUnit.ToString(), (int)value);
			}
		}
	}

	public bool IsPagePortrait
	{
		get
		{
			return m_pageSetupIsPortrait;
		}
		set
		{
			if (m_pageSetupIsPortrait != value)
			{
				m_pageSetupIsPortrait = value;
				SetPlayerPrefBool(InstructionMakerPrefType.PageSetupOrientation.ToString(), value);
			}
		}
	}

	public Vector2 PageSetupCustomSize
	{
		get
		{
			return m_pageSetupCustomSize;
		}
		// Unlike most setters this writes on every assignment, storing the two components as
		// space-separated text that the constructor splits back into a Vector2.
		set
		{
			m_pageSetupCustomSize = value;
			SetPlayerPrefString(InstructionMakerPrefType.PageSetupCustomSize.ToString(), $"{value.x} {value.y}");
		}
	}

	public Vector4 PageSetupMargins
	{
		get
		{
			return m_pageSetupMargins;
		}
		// Writes on every assignment as four space-separated numbers; the constructor reads them
		// back only when exactly four parts are present.
		set
		{
			m_pageSetupMargins = value;
			SetPlayerPrefString(InstructionMakerPrefType.PageSetupMargins.ToString(), $"{value.x} {value.y} {value.z} {value.w}");
		}
	}

	public string ExportFormat
	{
		get
		{
			return m_exportFormat;
		}
		set
		{
			if (!m_exportFormat.Equals(value))
			{
				m_exportFormat = value;
				SetPlayerPrefString(InstructionMakerPrefType.ExportFormat.ToString(), value);
			}
		}
	}

	public bool ExportFormatIsTransBg
	{
		get
		{
			return m_exportFormatIsTransBg;
		}
		set
		{
			if (m_exportFormatIsTransBg != value)
			{
				m_exportFormatIsTransBg = value;
				SetPlayerPrefBool(InstructionMakerPrefType.ExportFormatTransBg.ToString(), value);
			}
		}
	}

	/// <summary>
	/// Suggests the largest export size factor (4, 2 or 1) for the current document's paper; with
	/// no current document it returns the stored ExportSize. The paper size in pixels is scaled by
	/// 8 and its long side is compared with SystemInfo.maxTextureSize. With a 16384 limit, a 1000
	/// px side becomes 8000 and gives 4. With an 8192 limit, 2000 px becomes 16000, ratio 0.512,
	/// giving 2, and 5000 px becomes 40000, ratio about 0.2, giving 1.
	/// </summary>
	public int MaxExportSizeForCurrentPaperSize
	{
		get
		{
			if (Ins_InsData.Current == null)
			{
				return m_exportSize;
			}
			Vector2 paperSize = Ins_InsData.Current.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels);
			paperSize *= 8f;
			float longSide = Math.Max(paperSize.x, paperSize.y);
			if (longSide > SystemInfo.maxTextureSize)
			{
				float fitRatio = SystemInfo.maxTextureSize / longSide;
				if (fitRatio < 0.5f)
				{
					return 1;
				}
				if (fitRatio < 1f)
				{
					return 2;
				}
			}
			return 4;
		}
	}

	public int ExportSize
	{
		get
		{
			return m_exportSize;
		}
		set
		{
			if (m_exportSize != value)
			{
				m_exportSize = value;
				SetPlayerPrefInt(InstructionMakerPrefType.ExportSize.ToString(), value);
			}
		}
	}

	public string ExportDir
	{
		get
		{
			return m_exportDir;
		}
		set
		{
			if (!m_exportDir.Equals(value))
			{
				m_exportDir = value;
				SetPlayerPrefString(InstructionMakerPrefType.ExportDir.ToString(), value);
			}
		}
	}

	/// <summary>
	/// Loads every setting, using the defaults given here when a key is absent, and casts stored
	/// ints straight to their enum types. Custom layouts and style names are loaded first, which
	/// reads their files from disk.
	/// </summary>
	public InstructionMakerPref()
		: base("InstructionMaker")
	{
		m_isAutoFillOnTemplateChange = GetPlayerPrefBool(InstructionMakerPrefType.AutoFillOnTemplateChange.ToString(), defaultValue: true);
		m_isSaveCompPositionWithCustomLayout = GetPlayerPrefBool(InstructionMakerPrefType.SaveCompPositionWithCustomLayout.ToString());
		LoadCustomLayouts(GetPlayerPrefString(InstructionMakerPrefType.CustomLayoutIdToName.ToString()));
		LoadCustomStyleNames(GetPlayerPrefString(InstructionMakerPrefType.CustomStyleIdToName.ToString()));
		m_pageSetupPaperType = (Ins_PageSetupData.PaperT)GetPlayerPrefInt(InstructionMakerPrefType.PageSetupPaperType.ToString(), 5);
		m_defaultLengthUnit = (Ins_StyleHelper.LengthUnitT)GetPlayerPrefInt(InstructionMakerPrefType.DefaultLengthUnit.ToString(), 2);
		m_pageSetupIsPortrait = GetPlayerPrefBool(InstructionMakerPrefType.PageSetupOrientation.ToString(), defaultValue: false);
		string savedValue = GetPlayerPrefString(InstructionMakerPrefType.PageSetupCustomSize.ToString());
		// An absent key yields "", which splits into one part, so the table's A4 entry is used;
		// only exactly two parts are parsed as a size.
		string[] parts = savedValue.Split(' ');
		if (parts.Length == 2)
		{
			m_pageSetupCustomSize = new Vector2(float.Parse(parts[0]), float.Parse(parts[1]));
		}
		else
		{
			m_pageSetupCustomSize = Ins_PageSetupData.PaperSizeTable_mm[Ins_PageSetupData.PaperT.A4];
		}
		m_pageSetupCustomSizeUnit = (Ins_StyleHelper.LengthUnitT)GetPlayerPrefInt(InstructionMakerPrefType.PageSetupCustomSizeUnit.ToString(), 1);
		savedValue = GetPlayerPrefString(InstructionMakerPrefType.PageSetupMargins.ToString());
		parts = savedValue.Split(' ');
		if (parts.Length == 4)
		{
			m_pageSetupMargins = new Vector4(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]), float.Parse(parts[3]));
		}
		else
		{
			m_pageSetupMargins = Vector4.zero;
		}
		m_pageSetupMarginsUnit = (Ins_StyleHelper.LengthUnitT)GetPlayerPrefInt(InstructionMakerPrefType.PageSetupMarginsUnit.ToString(), 2);
		m_exportFormat = GetPlayerPrefString(InstructionMakerPrefType.ExportFormat.ToString(), "pdf");
		m_exportFormatIsTransBg = GetPlayerPrefBool(InstructionMakerPrefType.ExportFormatTransBg.ToString());
		m_exportSize = GetPlayerPrefInt(InstructionMakerPrefType.ExportSize.ToString(), 1);
		m_exportDir = GetPlayerPrefString(InstructionMakerPrefType.ExportDir.ToString());
	}

	/// <summary>
	/// Writes every field back under its key, including both id-to-name maps rebuilt from memory.
	/// The two unit fields have no setter and are written to PlayerPrefs only here.
	/// </summary>
	public void flush()
	{
		SetPlayerPrefBool(InstructionMakerPrefType.AutoFillOnTemplateChange.ToString(), m_isAutoFillOnTemplateChange);
		SetPlayerPrefBool(InstructionMakerPrefType.SaveCompPositionWithCustomLayout.ToString(), m_isSaveCompPositionWithCustomLayout);
		SetPlayerPrefString(InstructionMakerPrefType.CustomLayoutIdToName.ToString(), ToStringCustomLayoutIdToNameMap());
		SetPlayerPrefString(InstructionMakerPrefType.CustomStyleIdToName.ToString(), ToStringCustomStyleIdToNameMap());
		SetPlayerPrefInt(InstructionMakerPrefType.PageSetupPaperType.ToString(), (int)m_pageSetupPaperType);
		SetPlayerPrefInt(InstructionMakerPrefType.DefaultLengthUnit.ToString(), (int)m_defaultLengthUnit);
		SetPlayerPrefBool(InstructionMakerPrefType.PageSetupOrientation.ToString(), IsPagePortrait);
		SetPlayerPrefString(InstructionMakerPrefType.PageSetupCustomSize.ToString(), $"{m_pageSetupCustomSize.x} {m_pageSetupCustomSize.y}");
		SetPlayerPrefInt(InstructionMakerPrefType.PageSetupCustomSizeUnit.ToString(), (int)m_pageSetupCustomSizeUnit);
		SetPlayerPrefString(InstructionMakerPrefType.PageSetupMargins.ToString(), $"{m_pageSetupMargins.x} {m_pageSetupMargins.y} {m_pageSetupMargins.z} {m_pageSetupMargins.w}");
		SetPlayerPrefInt(InstructionMakerPrefType.PageSetupMarginsUnit.ToString(), (int)m_pageSetupMarginsUnit);
		SetPlayerPrefString(InstructionMakerPrefType.ExportFormat.ToString(), m_exportFormat);
		SetPlayerPrefBool(InstructionMakerPrefType.ExportFormatTransBg.ToString(), m_exportFormatIsTransBg);
		SetPlayerPrefInt(InstructionMakerPrefType.ExportSize.ToString(), m_exportSize);
		SetPlayerPrefString(InstructionMakerPrefType.ExportDir.ToString(), m_exportDir);
	}

	/// <summary>
	/// Linear search by exact id; returns null when no layout matches.
	/// </summary>
	public Ins_CustomLayoutData GetCustomLayoutData(string id)
	{
		foreach (Ins_CustomLayoutData customLayoutData in m_customLayoutDataList)
		{
			if (customLayoutData.id.Equals(id))
			{
				return customLayoutData;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the id of the first layout whose name matches exactly (case-sensitive), or an empty
	/// string when none does.
	/// </summary>
	public string GetCustomLayoutId(string name)
	{
		foreach (Ins_CustomLayoutData customLayoutData in m_customLayoutDataList)
		{
			if (customLayoutData.name.Equals(name))
			{
				return customLayoutData.id;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Generates a fresh id, registers the layout in both collections and saves the rebuilt map,
	/// then writes the layout file. An exception from the file write leaves this method after the
	/// map has already been saved.
	/// </summary>
	public string AddCustomLayout(string name, List<Vector4> rectRefs)
	{
		string newCustomLayoutId = GetNewCustomLayoutId();
		Ins_CustomLayoutData layoutData = new Ins_CustomLayoutData(newCustomLayoutId, name, rectRefs);
		m_customLayoutIdToName.Add(newCustomLayoutId, name);
		m_customLayoutDataList.Add(layoutData);
		SetPlayerPrefString(InstructionMakerPrefType.CustomLayoutIdToName.ToString(), ToStringCustomLayoutIdToNameMap());
		WriteCustomLayoutToFile(layoutData);
		return newCustomLayoutId;
	}

	/// <summary>
	/// Drops the id from both collections and from the saved map, then deletes the file named by
	/// the id. A failed delete is ignored, so the file can remain after the layout has left the
	/// map.
	/// </summary>
	public void RemoveCustomLayout(string id)
	{
		m_customLayoutIdToName.Remove(id);
		m_customLayoutDataList.Remove(GetCustomLayoutData(id));
		SetPlayerPrefString(InstructionMakerPrefType.CustomLayoutIdToName.ToString(), ToStringCustomLayoutIdToNameMap());
		string path = StudioPathInfoManager.InstructionCustomLayoutDirectory + id;
		if (File.Exists(path))
		{
			try
			{
				File.Delete(path);
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Finds the existing layout by exact name, removes it and adds the new rectangles under a
	/// newly generated id, so callers must use the returned id rather than the old one.
	/// </summary>
	public string ReplaceCustomLayout(string name, List<Vector4> rectList)
	{
		string customLayoutId = GetCustomLayoutId(name);
		RemoveCustomLayout(customLayoutId);
		return AddCustomLayout(name, rectList);
	}

	public bool IsExistCustomLayoutName(string name)
	{
		return m_customLayoutIdToName.ContainsValue(name);
	}

	/// <summary>
	/// Tries "prefix 1", "prefix 2" and so on and returns the first name not already used
	/// (case-sensitive). For example, prefix "Layout" with "Layout 1" taken returns "Layout 2".
	/// </summary>
	public string GetNewCustomLayoutName(string prefix)
	{
		int number = 1;
		string candidate;
		do
		{
			candidate = prefix + " " + number;
			number++;
		}
		while (IsExistCustomLayoutName(candidate));
		return candidate;
	}

	/// <summary>
	/// Ids combine the device identifier with the UTC time to the second. A second layout created
	/// in the same second gets "_1" appended, and a third gets "_2".
	/// </summary>
	public string GetNewCustomLayoutId()
	{
		string baseId = "Layout_" + SystemInfo.deviceUniqueIdentifier + "_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
		string id = baseId;
		int suffix = 1;
		while (m_customLayoutIdToName.ContainsKey(id))
		{
			id = baseId + "_" + suffix++;
		}
		return id;
	}

	/// <summary>
	/// Stamps the given style object with the new id and name and clears its modified flag before
	/// writing its file. The name is registered and the map saved only after the write succeeds.
	/// Any exception returns null, and the object keeps the changed id and name.
	/// </summary>
	public string AddCustomStyle(string name, Ins_StyleData customStyleData)
	{
		string newCustomStyleId = GetNewCustomStyleId();
		customStyleData.ID = newCustomStyleId;
		customStyleData.Name = name;
		customStyleData.IsModified = false;
		try
		{
			WriteCustomStyleToFile(customStyleData);
			m_customStyleIdToName.Add(newCustomStyleId, name);
			SetPlayerPrefString(InstructionMakerPrefType.CustomStyleIdToName.ToString(), ToStringCustomStyleIdToNameMap());
			return newCustomStyleId;
		}
		catch
		{
		}
		return null;
	}

	public void RemoveCustomStyle(string id)
	{
		m_customStyleIdToName.Remove(id);
		SetPlayerPrefString(InstructionMakerPrefType.CustomStyleIdToName.ToString(), ToStringCustomStyleIdToNameMap());
		string path = StudioPathInfoManager.InstructionCustomStyleDirectory + id;
		if (File.Exists(path))
		{
			try
			{
				File.Delete(path);
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Removal comes before the add, so if writing the new file fails, the old style is already
	/// gone and null is returned. The replacement always gets a new id.
	/// </summary>
	public string ReplaceCustomStyle(string name, Ins_StyleData customStyleData)
	{
		string customStyleId = GetCustomStyleId(name);
		if (customStyleId != null)
		{
			RemoveCustomStyle(customStyleId);
		}
		return AddCustomStyle(name, customStyleData);
	}

	/// <summary>
	/// Returns the key of the first entry whose name matches exactly, or null. Unlike
	/// IsExistCustomStyleName, this comparison is case-sensitive.
	/// </summary>
	public string GetCustomStyleId(string name)
	{
		foreach (KeyValuePair<string, string> entry in m_customStyleIdToName)
		{
			if (entry.Value.Equals(name))
			{
				return entry.Key;
			}
		}
		return null;
	}

	public bool IsExistCustomStyleId(string id)
	{
		return m_customStyleIdToName.ContainsKey(id);
	}

	/// <summary>
	/// Case-insensitive check that lowercases both sides, so "Blue" and "blue" count as the same
	/// name.
	/// </summary>
	public bool IsExistCustomStyleName(string name)
	{
		string lowerName = name.ToLower();
		foreach (KeyValuePair<string, string> entry in m_customStyleIdToName)
		{
			string lowerEntryName = entry.Value.ToLower();
			if (lowerName.Equals(lowerEntryName))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Uses the same scheme as layout ids, but collisions within the same second start at "_2".
	/// </summary>
	public string GetNewCustomStyleId()
	{
		string baseId = "Style_" + SystemInfo.deviceUniqueIdentifier + "_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
		string id = baseId;
		int suffix = 2;
		while (m_customStyleIdToName.ContainsKey(id))
		{
			id = baseId + "_" + suffix;
			suffix++;
		}
		return id;
	}

	/// <summary>
	/// Saved layout map format: one "id&lt;TAB&gt;name" line per list entry, each ending in a
	/// newline. An empty list yields an empty string.
	/// </summary>
	private string ToStringCustomLayoutIdToNameMap()
	{
		string lines = string.Empty;
		for (int i = 0; i < m_customLayoutDataList.Count; i++)
		{
			lines = lines + m_customLayoutDataList[i].id + "\t" + m_customLayoutDataList[i].name + "\n";
		}
		return lines;
	}

	/// <summary>
	/// Keeps a saved layout only when its file exists and parses, has a non-empty id, and has a
	/// name not already taken. The map entry takes its id and name from the saved line, while the
	/// list holds the object read from the file. A line without a tab, a duplicate id or an
	/// unreadable file throws inside the try, and only that line is skipped.
	/// </summary>
	private void LoadCustomLayouts(string savedMap)
	{
		string[] lines = savedMap.Split('\n');
		if (lines.Length < 1)
		{
			return;
		}
		foreach (string line in lines)
		{
			if (line.Length == 0)
			{
				continue;
			}
			try
			{
				// The split is capped at two fields so a name containing a tab stays whole.
				string[] fields = line.Split(new char[1]
				{
					'\t'
				}, 2);
				string key = fields[0];
				string value = fields[1];
				string path = StudioPathInfoManager.InstructionCustomLayoutDirectory + key;
				if (File.Exists(path))
				{
					Ins_CustomLayoutData layoutData = new Ins_CustomLayoutData(File.ReadAllBytes(path));
					if (!string.IsNullOrEmpty(layoutData.id) && !IsExistCustomLayoutName(layoutData.name))
					{
						m_customLayoutIdToName.Add(key, value);
						m_customLayoutDataList.Add(layoutData);
					}
				}
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Skips any entry carrying the default style name, so the default added at load time is never
	/// saved and is added again on the next load.
	/// </summary>
	private string ToStringCustomStyleIdToNameMap()
	{
		string lines = string.Empty;
		foreach (KeyValuePair<string, string> entry in m_customStyleIdToName)
		{
			if (!entry.Value.Equals(Ins_StyleData.INS_STYLEDATA_STYLE_NAME_DEFAULT))
			{
				lines = lines + entry.Key + "\t" + entry.Value + "\n";
			}
		}
		return lines;
	}

	/// <summary>
	/// Rebuilds the style map in three steps: add the default style, add saved entries whose file
	/// exists, then adopt style files in the directory that no entry names yet. It expects an empty
	/// map, since the default entry is added with Add outside any try.
	/// </summary>
	public void LoadCustomStyleNames(string savedMap)
	{
		string defaultStyleId = Ins_StyleData.GetDefaultStyleId();
		m_customStyleIdToName.Add(defaultStyleId, Ins_StyleData.INS_STYLEDATA_STYLE_NAME_DEFAULT);
		string[] lines = savedMap.Split('\n');
		foreach (string line in lines)
		{
			if (line.Length == 0)
			{
				continue;
			}
			try
			{
				string[] fields = line.Split(new char[1]
				{
					'\t'
				}, 2);
				string id = fields[0];
				string name = fields[1];
				// Saved lines carrying the default name are ignored because the default entry was
				// already added above.
				if (name.Equals(Ins_StyleData.INS_STYLEDATA_STYLE_NAME_DEFAULT))
				{
					continue;
				}
				string path = StudioPathInfoManager.InstructionCustomStyleDirectory + id;
				if (File.Exists(path))
				{
					m_customStyleIdToName.Add(id, name);
				}
			}
			catch
			{
			}
		}
		if (!Directory.Exists(StudioPathInfoManager.InstructionCustomStyleDirectory))
		{
			return;
		}
		string[] files = Directory.GetFiles(StudioPathInfoManager.InstructionCustomStyleDirectory);
		bool isAnyAdopted = false;
		// Each unmatched file must parse as XML and hold exactly one GlobalStyle element, which is
		// the root WriteCustomStyleToFile produces; other files are skipped.
		foreach (string filePath in files)
		{
			string fileName = Path.GetFileName(filePath);
			if (m_customStyleIdToName.ContainsKey(fileName))
			{
				continue;
			}
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load(filePath);
				XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("GlobalStyle");
				if (elementsByTagName.Count != 1)
				{
					continue;
				}
				XmlElement xmlElement = elementsByTagName.Item(0) as XmlElement;
				string storedId = xmlElement.GetAttribute("ID");
				string styleName = xmlElement.GetAttribute("Name");
				// An empty name becomes the untitled name. Then " (2)", " (3)" and so on are
				// appended until no existing name matches case-insensitively; for example, "Blue"
				// with "blue" present becomes "Blue (2)".
				if (styleName.Length == 0)
				{
					styleName = Ins_StyleData.INS_STYLEDATA_STYLE_NAME_UNTITLED;
				}
				string uniqueName = styleName;
				int suffix = 2;
				while (IsExistCustomStyleName(uniqueName))
				{
					uniqueName = styleName + " (" + suffix + ")";
					suffix++;
				}
				// The file is rewritten only when its name had to change or its stored ID differs
				// from the file name. Afterwards, the file name, the ID attribute and the map key
				// agree.
				if (!styleName.Equals(uniqueName) || !storedId.Equals(fileName))
				{
					xmlElement.SetAttribute("ID", fileName);
					xmlElement.SetAttribute("Name", uniqueName);
					xmlDocument.Save(filePath);
				}
				m_customStyleIdToName.Add(fileName, uniqueName);
				isAnyAdopted = true;
			}
			catch
			{
			}
		}
		// The map is saved only if at least one file was adopted.
		if (isAnyAdopted)
		{
			SetPlayerPrefString(InstructionMakerPrefType.CustomStyleIdToName.ToString(), ToStringCustomStyleIdToNameMap());
		}
	}

	/// <summary>
	/// Returns the parsed style for a known id whose file exists. An unknown id, a missing file or
	/// any read or parse error yields a new Ins_StyleData instead, so the result is never null.
	/// </summary>
	public Ins_StyleData LoadCustomStyle(string styleId)
	{
		try
		{
			if (m_customStyleIdToName.TryGetValue(styleId, out var styleName))
			{
				string path = StudioPathInfoManager.InstructionCustomStyleDirectory + styleId;
				if (File.Exists(path))
				{
					return new Ins_StyleData(File.ReadAllBytes(path));
				}
			}
		}
		catch
		{
		}
		return new Ins_StyleData();
	}

	/// <summary>
	/// Creates the layout directory if needed, deletes any existing file for this id, and saves the
	/// XML that the layout writes into a fresh document. Errors propagate to the caller.
	/// </summary>
	public void WriteCustomLayoutToFile(Ins_CustomLayoutData customLayoutData)
	{
		string path = StudioPathInfoManager.InstructionCustomLayoutDirectory + customLayoutData.id;
		FileInfo fileInfo = new FileInfo(path);
		if (!fileInfo.Directory.Exists)
		{
			fileInfo.Directory.Create();
		}
		if (File.Exists(path))
		{
			File.Delete(path);
		}
		XmlDocument xmlDocument = new XmlDocument();
		customLayoutData.WriteToXML(xmlDocument, xmlDocument);
		xmlDocument.Save(path);
	}

	/// <summary>
	/// Wraps the style's XML in a GlobalStyle root element, the shape LoadCustomStyleNames accepts
	/// when adopting files. Errors propagate, and AddCustomStyle catches them to skip registering
	/// the style.
	/// </summary>
	public void WriteCustomStyleToFile(Ins_StyleData styleData)
	{
		string path = StudioPathInfoManager.InstructionCustomStyleDirectory + styleData.ID;
		FileInfo fileInfo = new FileInfo(path);
		if (!fileInfo.Directory.Exists)
		{
			fileInfo.Directory.Create();
		}
		if (File.Exists(path))
		{
			File.Delete(path);
		}
		XmlDocument xmlDocument = new XmlDocument();
		XmlElement xmlElement = xmlDocument.CreateElement("GlobalStyle");
		xmlDocument.AppendChild(xmlElement);
		styleData.WriteToXML(xmlDocument, xmlElement);
		xmlDocument.Save(path);
	}
}
