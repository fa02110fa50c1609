/*
 * Loads an XML render-settings document and lets the user edit it through NGUI widgets, then
 * writes it back to the file it came from. Open or Reload parses the file into m_xmlDocument and
 * calls init, which rebuilds every dropdown. Rebuilding a dropdown also resets the matching
 * selected-node field to its first entry. Edit handlers write input text straight into the "value"
 * attribute of the selected node. Import copies matching values from a second XML file into the
 * loaded one, logging every material, group or field found in only one of them.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Start dereferences every public widget field, so each must be assigned before the component
/// starts.
/// </summary>
public class TELBEVEXColorSettingUI : MonoBehaviour
{
	public UIButton button_Open;
	public UIButton button_Save;
	public UIButton button_ImportRGB;
	public UIButton button_Reload;
	public UIInput input_Filter;
	public SBPopupListRoot popuplist_Material;
	public UISprite colorTile;
	public UIInput input_h;
	public UIInput input_s;
	public UIInput input_l;
	public UIInput input_r;
	public UIInput input_g;
	public UIInput input_b;
	public UIInput input_telbevexRgbValue;

	public SBPopupListRoot popuplist_materialField;
	public UIInput input_materialField;

	public SBPopupListRoot popuplist_materialGroup;
	public SBPopupListRoot popuplist_materialGroup_field;
	public UIInput input_materialGroup_field;

	public SBPopupListRoot popuplist_globalCustomPath;
	public UIInput input_globalCustomValue;

	public UIInput input_globalCustomPath;
	public UIInput input_globalCustomValue2;

	/// <summary>
	/// Set only by a successful Open. Reload re-reads this path and Save writes to it; Import
	/// leaves it unchanged.
	/// </summary>
	private string recentFilePath;

	/// <summary>
	/// Null until a file is opened, and most handlers return early while it is null. It is replaced
	/// wholesale on Open and Reload, which drops any unsaved edits.
	/// </summary>
	private XmlDocument m_xmlDocument;
	/// <summary>
	/// The selected /eyesight/material element. updateMaterialDropDownList resets it to the first
	/// entry that passes the filter, or to null when none pass.
	/// </summary>
	private XmlNode m_selectingMaterialNode;
	/// <summary>
	/// The selected element under the material's shader that carries a "value" attribute; cleared
	/// whenever the material field list is rebuilt.
	/// </summary>
	private XmlNode m_selectingMaterialFieldNode;

	/// <summary>
	/// The selected /eyesight/group element, chosen by name; init defaults it to the group named
	/// SOLID-GROUP.
	/// </summary>
	private XmlNode m_selectingMaterialGroupNode;
	private XmlNode m_selectingMaterialGroupFieldNode;

	/// <summary>
	/// Import log. Each import truncates it with WriteAllText, then appends one line per mismatch.
	/// </summary>
	private string logPath = StudioPathInfoManager.DefaultCachedAppDataDirectory + "telbevexColorSetting.log";

	/// <summary>
	/// Ctrl+S, or Command+S, saves the loaded document. The handler is registered on UICamera's
	/// global key event, so it fires regardless of which widget has focus.
	/// </summary>
	private void OnKey(GameObject obj, KeyCode key)
	{
		if (key == KeyCode.S)
		{
			if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
			{
				this.handleClickSave();
			}
		}
	}

	/// <summary>
	/// Hooks each widget to its handler. Elsewhere, UIInput.Set(text, false) refreshes a field
	/// without raising onChange, so redrawing values never writes them back into the XML.
	/// </summary>
	private void Start()
	{
		UICamera.onKey += OnKey;

		EventDelegate.Add(this.button_Open.onClick, this.handleClickOpen);
		EventDelegate.Add(this.button_Save.onClick, this.handleClickSave);
		EventDelegate.Add(this.button_ImportRGB.onClick, this.handleClickImport);
		EventDelegate.Add(this.button_Reload.onClick, this.handleClickReload);
		this.popuplist_Material.onSelectMenuItem += this.handleSelectMenuItem_Material;
		EventDelegate.Add(this.input_Filter.onChange, this.updateMaterialDropDownList);
		EventDelegate.Add(this.input_telbevexRgbValue.onChange, this.handleOnChangedTelbevexRgbValue);
		EventDelegate.Add(this.input_h.onChange, this.handleOnChangedHSBColor);
		EventDelegate.Add(this.input_s.onChange, this.handleOnChangedHSBColor);
		EventDelegate.Add(this.input_l.onChange, this.handleOnChangedHSBColor);
		EventDelegate.Add(this.input_r.onChange, this.handleOnChangedRGBColor);
		EventDelegate.Add(this.input_g.onChange, this.handleOnChangedRGBColor);
		EventDelegate.Add(this.input_b.onChange, this.handleOnChangedRGBColor);

		this.popuplist_materialField.onSelectMenuItem += this.handleSelectMenuItem_MaterialField;
		EventDelegate.Add(this.input_materialField.onChange, this.handleOnChangedMaterialField);

		this.popuplist_materialGroup.onSelectMenuItem += this.handleSelectMenuItem_MaterialGroup;
		this.popuplist_materialGroup_field.onSelectMenuItem += this.handleSelectMenuItem_MaterialGroupField;
		EventDelegate.Add(this.input_materialGroup_field.onChange, this.handleOnChangedMaterialGroupField);

		// The popup label is the only place the chosen global path is stored; updateGlobalInfo and
		// handleOnChangedGlobalCustomValue both read it back from the label.
		this.popuplist_globalCustomPath.onSelectMenuItem += item =>
		{
			this.popuplist_globalCustomPath.valueLabel.text = item.OriginalText;
			this.updateGlobalInfo();
		};
		EventDelegate.Add(this.input_globalCustomValue.onChange, this.handleOnChangedGlobalCustomValue);

		// The free-text path is looked up only when its field loses focus, not on every keystroke.
		EventDelegate.Add(this.input_globalCustomPath.onDeselected, this.updateGlobalInfo2);
		EventDelegate.Add(this.input_globalCustomValue2.onChange, this.handleOnChangedGlobalCustomValue2);
	}

	/// <summary>
	/// Text that does not parse as a float is written as 0. For example, "abc" stores "0" and
	/// "12.5" stores "12.5". The lookup searches the whole document, not just the selected
	/// material.
	/// </summary>
	private void handleOnChangedGlobalCustomValue()
	{
		string path = this.popuplist_globalCustomPath.valueLabel.text;
		float fv = 0;
		try
		{
			fv = float.Parse(this.input_globalCustomValue.value);
		}
		catch { }

		XmlElement e = this.getElementByPath(path, false);
		if (e != null) e.SetAttribute("value", "" + fv);
	}

	/// <summary>
	/// Same as handleOnChangedGlobalCustomValue, but the path comes from the free-text field
	/// instead of the popup label.
	/// </summary>
	private void handleOnChangedGlobalCustomValue2()
	{
		string path = this.input_globalCustomPath.value;
		float fv = 0;
		try
		{
			fv = float.Parse(this.input_globalCustomValue2.value);
		}
		catch { }

		XmlElement e = this.getElementByPath(path, false);
		if (e != null) e.SetAttribute("value", "" + fv);
	}

	/// <summary>
	/// Unlike the global handlers, this stores the raw text with no float parsing, so any string is
	/// accepted.
	/// </summary>
	private void handleOnChangedMaterialField()
	{
		if (this.m_selectingMaterialFieldNode == null)
		{
			return;
		}
		XmlElement element = this.m_selectingMaterialFieldNode as XmlElement;
		if (element != null) element.SetAttribute("value", this.input_materialField.value);
	}

	private void handleOnChangedMaterialGroupField()
	{
		if (this.m_selectingMaterialGroupFieldNode == null)
		{
			return;
		}
		XmlElement element = this.m_selectingMaterialGroupFieldNode as XmlElement;
		if (element != null) element.SetAttribute("value", this.input_materialGroup_field.value);
	}

	#region imports

	/// <summary>
	/// Merges values from another XML file into the loaded document. It only overwrites values that
	/// already exist in the loaded document and never adds or removes elements.
	/// </summary>
	private void handleClickImport()
	{
		// ロードしているデータがない場合はimportしない
		if (this.m_xmlDocument == null) { return; }

		// The merge happens in the dialog callback, and only if the chosen path exists.
		FileBrowserHelper.OpenDialog("Open", new string[] { "xml" }, "Open", filepath =>
		{
			if (StudioArchiveManager.Instance.Exists(filepath))
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(filepath);

				File.WriteAllText(logPath, "Open: " + filepath + "\r\n");

				// integrator attribute
				XmlElement ee1 = this.m_xmlDocument.SelectSingleNode("/eyesight/integrator") as XmlElement;
				XmlElement ee2 = xmlDocument.SelectSingleNode("/eyesight/integrator") as XmlElement;
				string[] names = new string[] { "motion_blur" };
				for (int j = 0; j < names.Length; ++j)
				{
					string original_value = ee1.GetAttribute(names[j]);
					string new_value = ee2.GetAttribute(names[j]);
					if (!string.IsNullOrEmpty(original_value))
					{
						if (!string.IsNullOrEmpty(new_value))
						{
							ee1.SetAttribute(names[j], new_value);
						}
					} else
					{
						File.AppendAllText(logPath, "No Attribute is existing on new: /eyesight/integrator[@" + names[j] + "]" + "\r\n");
					}
				}

				// film attribute
				ee1 = this.m_xmlDocument.SelectSingleNode("/eyesight/film/layer") as XmlElement;
				ee2 = xmlDocument.SelectSingleNode("/eyesight/film/layer") as XmlElement;
				names = new string[] { "eyesight.denoising_temporal_radius", "eyesight.denoising_final_temporal_radius" };
				for (int j = 0; j < names.Length; ++j)
				{
					string original_value = ee1.GetAttribute(names[j]);
					string new_value = ee2.GetAttribute(names[j]);
					if (!string.IsNullOrEmpty(original_value))
					{
						if (!string.IsNullOrEmpty(new_value))
						{
							ee1.SetAttribute(names[j], new_value);
						}
					}
					else
					{
						File.AppendAllText(logPath, "No Attribute is existing on new: /eyesight/film/layer[@" + names[j] + "]" + "\r\n");
					}
				}

				// material
				XmlNodeList nodeList1 = this.m_xmlDocument.SelectNodes("/eyesight/material");
				XmlNodeList nodeList2 = xmlDocument.SelectNodes("/eyesight/material");
				Dictionary<string, XmlNode> dict1 = new Dictionary<string, XmlNode>();
				foreach (XmlNode node in nodeList1)
				{
					string name = (node as XmlElement).GetAttribute("name");
					dict1.Add(name, node);
				}
				Dictionary<string, XmlNode> dict2 = new Dictionary<string, XmlNode>();
				foreach (XmlNode node in nodeList2)
				{
					string name = (node as XmlElement).GetAttribute("name");
					dict2.Add(name, node);
					if (dict1.ContainsKey(name))
					{
						XmlNode n = dict1[name];
						// Only direct children of shader that have a value attribute are copied.
						// XPath builds an absolute path from the imported node, and evaluating it
						// from n resolves against the loaded document. Because the material names
						// match, the same path selects the corresponding element.
						XmlNodeList attrNodes = node.SelectNodes("shader/*[@value]");
						foreach (XmlNode attrNode in attrNodes)
						{
							var xpath = XPath(attrNode);
							XmlElement ee = n.SelectSingleNode(xpath) as XmlElement;
							if (ee != null)
							{
								ee.SetAttribute("value", (attrNode as XmlElement).GetAttribute("value"));
							}
							else
							{
								File.AppendAllText(logPath, "No Attribute is existing on new: " + xpath + "\r\n");
							}
						}

						// This reverse pass changes nothing. It only logs fields of the loaded
						// material that the imported one lacks.
						attrNodes = n.SelectNodes("shader/*[@value]");
						foreach (XmlNode attrNode in attrNodes)
						{
							var xpath = XPath(attrNode);
							XmlElement ee = node.SelectSingleNode(xpath) as XmlElement;
							if (ee == null)
							{
								File.AppendAllText(logPath, "No Attribute is existing on importing: " + xpath + "\r\n");
							}
						}
					}
					else
					{
						File.AppendAllText(logPath, "No Material is existing on new: " + name + "\r\n");
					}
				}
				// Materials present only in the loaded document are logged and left unchanged.
				foreach (KeyValuePair<string, XmlNode> entry in dict1)
				{
					if (!dict2.ContainsKey(entry.Key))
					{
						File.AppendAllText(logPath, "No Material is existing on importing: " + entry.Key + "\r\n");
					}
				}

				// material group
				nodeList1 = this.m_xmlDocument.SelectNodes("/eyesight/group");
				nodeList2 = xmlDocument.SelectNodes("/eyesight/group");
				dict1 = new Dictionary<string, XmlNode>();
				foreach (XmlNode node in nodeList1)
				{
					string name = (node as XmlElement).GetAttribute("name");
					if (!name.Contains("-"))
					{
						continue;
					}
					dict1.Add(name, node);
				}
				dict2.Clear();
				foreach (XmlNode node in nodeList2)
				{
					string name = (node as XmlElement).GetAttribute("name");
					if (!name.Contains("-"))
					{
						continue;
					}
					dict2.Add(name, node);
					if (dict1.ContainsKey(name))
					{
						XmlNode n = dict1[name];
						XmlNodeList attrNodes = node.SelectNodes("shader/*[@value]");
						foreach (XmlNode attrNode in attrNodes)
						{
							var xpath = XPath(attrNode);
							XmlElement ee = n.SelectSingleNode(xpath) as XmlElement;
							if (ee != null)
							{
								ee.SetAttribute("value", (attrNode as XmlElement).GetAttribute("value"));
							}
							else
							{
								File.AppendAllText(logPath, "No Attribute is existing on new: " + xpath + "\r\n");
							}
						}

						attrNodes = n.SelectNodes("shader/*[@value]");
						foreach (XmlNode attrNode in attrNodes)
						{
							var xpath = XPath(attrNode);
							XmlElement ee = node.SelectSingleNode(xpath) as XmlElement;
							if (ee == null)
							{
								File.AppendAllText(logPath, "No Attribute is existing on importing: " + xpath + "\r\n");
							}
						}
					}
					else
					{
						File.AppendAllText(logPath, "No Material Group is existing on new: " + name + "\r\n");
					}
				}
				foreach (KeyValuePair<string, XmlNode> entry in dict1)
				{
					if (!dict2.ContainsKey(entry.Key))
					{
						File.AppendAllText(logPath, "No Material Group is existing on importing: " + entry.Key + "\r\n");
					}
				}

				// re-draw
				this.init();
			}
		});
	}

	private static string XPath(XmlNode e)
	{
		if (e == null || e.Name.Equals("#document"))
		{
			return null;
		}
		string name = (e as XmlElement).GetAttribute("name");
		if (string.IsNullOrEmpty(name))
		{
			return XPath(e.ParentNode) + "/" + e.Name;
		}
		return XPath(e.ParentNode) + "/" + e.Name + "[@name=\"" + name + "\"]";
	}

	#endregion

	/// <summary>
	/// Each component that fails to parse becomes 0, and the triple is stored as "r g b". The
	/// refresh afterwards updates every other field but skips the focused one, so the text being
	/// typed is not overwritten.
	/// </summary>
	private void handleOnChangedRGBColor()
	{
		if (this.m_selectingMaterialNode == null)
		{
			return;
		}
		float r = 0, g = 0, b = 0;
		try
		{
			r = float.Parse(this.input_r.value);
		}
		catch { }
		try
		{
			g = float.Parse(this.input_g.value);
		}
		catch { }
		try
		{
			b = float.Parse(this.input_b.value);
		}
		catch { }
		XmlElement element3 = (this.m_selectingMaterialNode.SelectSingleNode("shader/color[@name=\"" + "RGB" + "\"]") as XmlElement);
		if (element3 != null) element3.SetAttribute("value", "" + r + " " + g + " " + b);
		this.updateSelectingMaterialInfo();
	}

	/// <summary>
	/// HSV is read from the h, s and l fields. Hue is in degrees and s and v are in 0–1. For
	/// example, h=120, s=1, v=1 gives pure green "0 1 0", which is then stored like the RGB handler
	/// does.
	/// </summary>
	private void handleOnChangedHSBColor()
	{
		if (this.m_selectingMaterialNode == null)
		{
			return;
		}
		float h = 0, s = 0, v = 0, r, g, b;
		try
		{
			h = float.Parse(this.input_h.value);
		}
		catch { }
		try
		{
			s = float.Parse(this.input_s.value);
		}
		catch { }
		try
		{
			v = float.Parse(this.input_l.value);
		}
		catch { }
		this.HSVToRGB(h, s, v, out r, out g, out b);
		XmlElement element3 = (this.m_selectingMaterialNode.SelectSingleNode("shader/color[@name=\"" + "RGB" + "\"]") as XmlElement);
		if (element3 != null) element3.SetAttribute("value", "" + r + " " + g + " " + b);
		this.updateSelectingMaterialInfo();
	}

	/// <summary>
	/// The raw string is stored unvalidated. updateSelectingMaterialInfo then parses it, and if the
	/// string is not three numbers the other fields show zeros.
	/// </summary>
	private void handleOnChangedTelbevexRgbValue()
	{
		if (this.m_selectingMaterialNode == null)
		{
			return;
		}
		XmlElement element3 = (this.m_selectingMaterialNode.SelectSingleNode("shader/color[@name=\"" + "RGB" + "\"]") as XmlElement);
		if (element3 != null) element3.SetAttribute("value", this.input_telbevexRgbValue.value);
		this.updateSelectingMaterialInfo();
	}

	/// <summary>
	/// Setting XmlResolver to null stops the parser from fetching external DTDs or entities
	/// referenced by the file.
	/// </summary>
	private void handleClickOpen()
	{
		FileBrowserHelper.OpenDialog("Open", new string[] { "xml" }, "Open", filepath =>
		{
			if (StudioArchiveManager.Instance.Exists(filepath))
			{
				this.recentFilePath = filepath;
				this.m_xmlDocument = new XmlDocument();
				this.m_xmlDocument.XmlResolver = null;
				this.m_xmlDocument.Load(filepath);

				this.init();
			}
		});
	}

	/// <summary>
	/// Discards every unsaved edit by re-parsing the last opened file.
	/// </summary>
	private void handleClickReload()
	{
		if (string.IsNullOrEmpty(this.recentFilePath))
		{
			return;
		}
		this.m_xmlDocument = new XmlDocument();
		this.m_xmlDocument.XmlResolver = null;
		this.m_xmlDocument.Load(this.recentFilePath);

		this.init();
	}

	/// <summary>
	/// Writes to the path the document was opened from, overwriting it.
	/// </summary>
	private void handleClickSave()
	{
		if (this.m_xmlDocument == null)
		{
			return;
		}

		this.m_xmlDocument.Save(this.recentFilePath);
	}

	/// <summary>
	/// If the item's data is not an XmlElement, the selection becomes null. The info refresh then
	/// returns early and the field list is cleared.
	/// </summary>
	private void handleSelectMenuItem_Material(SBMenuItem menuItem)
	{
		this.m_selectingMaterialNode = menuItem.mData as XmlElement;
		this.updateSelectingMaterialInfo();
		this.updateMaterialFieldDropDownList();
	}

	/// <summary>
	/// The group is looked up by the item's display text, not by its data, so the text must equal
	/// the group's name attribute.
	/// </summary>
	private void handleSelectMenuItem_MaterialGroup(SBMenuItem menuItem)
	{
		this.m_selectingMaterialGroupNode = null;

		if (this.m_xmlDocument == null)
		{
			return;
		}
		this.popuplist_materialGroup.valueLabel.text = menuItem.OriginalText;
		this.m_selectingMaterialGroupNode = this.m_xmlDocument.SelectSingleNode("/eyesight/group[@name=\"" + menuItem.OriginalText + "\"]");

		this.updateMaterialGroupFieldDropDownList();
	}

	/// <summary>
	/// The focused input keeps its text. If the item's data is not an element, "-1" is shown even
	/// while the input is focused.
	/// </summary>
	private void handleSelectMenuItem_MaterialGroupField(SBMenuItem menuItem)
	{
		this.popuplist_materialGroup_field.valueLabel.text = menuItem.OriginalText;
		this.m_selectingMaterialGroupFieldNode = menuItem.mData as XmlNode;

		XmlElement element = this.m_selectingMaterialGroupFieldNode as XmlElement;
		if (element != null && !this.input_materialGroup_field.isSelected)
		{
			this.input_materialGroup_field.Set(element.GetAttribute("value"), false);
		}
		else if (element == null)
		{
			this.input_materialGroup_field.Set("-1", false);
		}
	}

	/// <summary>
	/// Same pattern as the group field handler: show the value unless the input is focused, and
	/// show "-1" when there is no element.
	/// </summary>
	private void handleSelectMenuItem_MaterialField(SBMenuItem menuItem)
	{
		this.popuplist_materialField.valueLabel.text = menuItem.OriginalText;
		this.m_selectingMaterialFieldNode = menuItem.mData as XmlNode;

		XmlElement element = this.m_selectingMaterialFieldNode as XmlElement;
		if (element != null && !this.input_materialField.isSelected)
		{
			this.input_materialField.Set(element.GetAttribute("value"), false);
		}
		else if (element == null)
		{
			this.input_materialField.Set("-1", false);
		}
	}

	/// <summary>
	/// Requires m_xmlDocument to be loaded, because the group lookup dereferences it. The material
	/// list goes first because it sets the selected material that the field list depends on.
	/// </summary>
	private void init()
	{
		this.updateMaterialDropDownList();
		this.updateMaterialFieldDropDownList();
		this.m_selectingMaterialGroupNode = this.m_xmlDocument.SelectSingleNode("/eyesight/group[@name=\"" + "SOLID-GROUP" + "\"]");
		this.updateMaterialGroupFieldDropDownList();
		this.updateGlobalInfo();
		this.updateGlobalInfo2();
	}


	private void updateMaterialGroupFieldDropDownList()
	{
		this.popuplist_materialGroup_field.subItems.Clear();
		this.popuplist_materialGroup_field.subDatas.Clear();
		this.m_selectingMaterialGroupFieldNode = null;
		if (this.m_selectingMaterialGroupNode == null)
		{
			return;
		}
		// The selected group is known to be non-null here.
		XmlNodeList nodeList = this.m_selectingMaterialGroupNode.SelectNodes("shader//*[@value]");

		Debug.Log("updateMaterialGroupFieldDropDownList: " + nodeList.Count);
		foreach (XmlNode node in nodeList)
		{
			string text = (node as XmlElement).GetAttribute("name");
			if (!node.ParentNode.Name.Equals("shader"))
			{
				text = node.ParentNode.Name + "/" + text;
			}
			this.popuplist_materialGroup_field.subItems.Add(text);
			this.popuplist_materialGroup_field.subDatas.Add(node);
		}
		if (this.popuplist_materialGroup_field.subItems.Count != 0)
		{
			this.m_selectingMaterialGroupFieldNode = (this.popuplist_materialGroup_field.subDatas[0] as XmlElement);
		}
		else
		{
			this.m_selectingMaterialGroupFieldNode = null;
		}
		if (this.m_selectingMaterialGroupFieldNode != null)
		{
			this.popuplist_materialGroup_field.valueLabel.text = this.popuplist_materialGroup_field.subItems[0];
			if (!this.input_materialGroup_field.isSelected)
			{
				this.input_materialGroup_field.Set((this.m_selectingMaterialGroupFieldNode as XmlElement).GetAttribute("value"), false);
			}
		}
	}

	/// <summary>
	/// Mirror of updateMaterialGroupFieldDropDownList for the selected material.
	/// </summary>
	private void updateMaterialFieldDropDownList()
	{
		this.popuplist_materialField.subItems.Clear();
		this.popuplist_materialField.subDatas.Clear();
		this.m_selectingMaterialFieldNode = null;
		if (this.m_selectingMaterialNode == null)
		{
			return;
		}
		XmlNodeList nodeList = m_selectingMaterialNode.SelectNodes("shader//*[@value]");

		Debug.Log("updateMaterialFieldDropDownList: " + nodeList.Count);
		foreach (XmlNode node in nodeList)
		{
			string text = (node as XmlElement).GetAttribute("name");
			if (!node.ParentNode.Name.Equals("shader"))
			{
				text = node.ParentNode.Name + "/" + text;
			}
			this.popuplist_materialField.subItems.Add(text);
			this.popuplist_materialField.subDatas.Add(node);
		}
		if (this.popuplist_materialField.subItems.Count != 0)
		{
			this.m_selectingMaterialFieldNode = (this.popuplist_materialField.subDatas[0] as XmlElement);
		}
		else
		{
			this.m_selectingMaterialFieldNode = null;
		}
		if (this.m_selectingMaterialFieldNode != null)
		{
			this.popuplist_materialField.valueLabel.text = this.popuplist_materialField.subItems[0];
			if (!this.input_materialField.isSelected)
			{
				this.input_materialField.Set((this.m_selectingMaterialFieldNode as XmlElement).GetAttribute("value"), false);
			}
		}
	}

	/// <summary>
	/// The filter is a case-insensitive substring match on the material name, and an empty filter
	/// lists every material. Since this runs on every filter keystroke, the selection jumps to the
	/// first match each time.
	/// </summary>
	private void updateMaterialDropDownList()
	{
		this.popuplist_Material.subItems.Clear();
		this.popuplist_Material.subDatas.Clear();
		this.m_selectingMaterialNode = null;
		if (this.m_xmlDocument == null)
		{
			return;
		}
		XmlNodeList nodeList = this.m_xmlDocument.SelectNodes("/eyesight/material");
		foreach (XmlNode node in nodeList)
		{
			string text = (node as XmlElement).GetAttribute("name");
			if (!string.IsNullOrEmpty(this.input_Filter.value) && !text.ToLower().Contains(this.input_Filter.value.ToLower()))
			{
				continue;
			}
			this.popuplist_Material.subItems.Add(text);
			this.popuplist_Material.subDatas.Add(node);
		}
		if (this.popuplist_Material.subItems.Count != 0)
		{
			this.m_selectingMaterialNode = (this.popuplist_Material.subDatas[0] as XmlElement);
		}
		else
		{
			this.m_selectingMaterialNode = null;
		}
		// When nothing matches, neither refresh runs.
		if (this.m_selectingMaterialNode != null)
		{
			this.updateSelectingMaterialInfo();
			this.updateMaterialFieldDropDownList();
		}
	}

	/// <summary>
	/// Shows the value at the path in the popup label, or "-1" when no element matches, even while
	/// the input is focused.
	/// </summary>
	private void updateGlobalInfo()
	{
		XmlElement element = this.getElementByPath(this.popuplist_globalCustomPath.valueLabel.text, false);

		if (element != null && !this.input_globalCustomValue.isSelected)
		{
			this.input_globalCustomValue.Set(element.GetAttribute("value"), false);
		}
		else if (element == null)
		{
			this.input_globalCustomValue.Set("-1", false);
		}
	}

	private void updateGlobalInfo2()
	{
		XmlElement element = this.getElementByPath(this.input_globalCustomPath.value, false);

		if (element != null && !this.input_globalCustomValue2.isSelected)
		{
			this.input_globalCustomValue2.Set(element.GetAttribute("value"), false);
		}
		else if (element == null)
		{
			this.input_globalCustomValue2.Set("-1", false);
		}
	}

	/// <summary>
	/// Reads the stored "r g b" string into the text field, then derives every other field from
	/// that field's text, not from the XML. The string must split on single spaces into exactly
	/// three numbers, or everything becomes 0. For example, "1 0.5 0" gives r=1, g=0.5, b=0 and
	/// h=30, s=1, v=1.
	/// </summary>
	private void updateSelectingMaterialInfo()
	{
		if (this.m_selectingMaterialNode == null)
		{
			return;
		}
		this.popuplist_Material.valueLabel.text = (this.m_selectingMaterialNode as XmlElement).GetAttribute("name");

		XmlElement element = (this.m_selectingMaterialNode.SelectSingleNode("shader/color[@name=\"" + "RGB" + "\"]") as XmlElement);
		if (element == null)
		{
			return;
		}
		if (!this.input_telbevexRgbValue.isSelected)
		{
			this.input_telbevexRgbValue.Set(element.GetAttribute("value"), false);
		}

		var values = this.input_telbevexRgbValue.value.Trim().Split(' ');
		var r = 0f;
		var g = 0f;
		var b = 0f;
		var h = 0f;
		var s = 0f;
		var v = 0f;
		// A double space or a fourth value changes the part count, so this path also yields black.
		if (values.Length != 3)
		{
			var working = 0f;
			h = working;
			s = working;
			v = working;
			r = working;
			g = working;
			b = working;
		}
		else
		{
			try
			{
				r = float.Parse(values[0]);
				g = float.Parse(values[1]);
				b = float.Parse(values[2]);
				RGBToHSV(r, g, b, out h, out s, out v);
			}
			catch
			{
				var working = 0f;
				h = working;
				s = working;
				v = working;
				r = working;
				g = working;
				b = working;
			}
		}

		if (!this.input_r.isSelected)
		{
			this.input_r.Set("" + r, false);
		}
		if (!this.input_g.isSelected)
		{
			this.input_g.Set("" + g, false);
		}
		if (!this.input_b.isSelected)
		{
			this.input_b.Set("" + b, false);
		}
		if (!this.input_h.isSelected)
		{
			this.input_h.Set("" + h, false);
		}
		if (!this.input_s.isSelected)
		{
			this.input_s.Set("" + s, false);
		}
		if (!this.input_l.isSelected)
		{
			this.input_l.Set("" + v, false);
		}
		this.colorTile.color = new Color(r, g, b);
	}

	private XmlElement getElementByPath(string path, bool isForMaterial = true)
	{
		if (isForMaterial && this.m_selectingMaterialNode == null)
		{
			return null;
		}

		string[] parts = path.Split('\\');
		string xpathStr = "shader";
		if (!isForMaterial)
		{
			xpathStr = string.Empty;
		}
		foreach (string part in parts)
		{
			xpathStr += "//*[@name=\"" + part + "\"]";
		}

		XmlNode root = isForMaterial ? this.m_selectingMaterialNode : this.m_xmlDocument;
		if (root == null)
		{
			return null;
		}
		XmlElement element = (root.SelectSingleNode(xpathStr) as XmlElement);

		if (element == null && parts.Length > 1)
		{
			for (int i = 1; i < parts.Length; i++)
			{
				string part = parts[i];
				xpathStr += "//*[@name=\"" + part + "\"]";
			}
		}

		return element;
	}

	/// <summary>
	/// Looks for name inside an element named parentName under shader. If that fails, it falls back
	/// to the first element with that name anywhere under shader.
	/// </summary>
	private XmlElement getElementByPath(string parentName, string name)
	{
		if (this.m_selectingMaterialNode == null)
		{
			return null;
		}

		XmlElement element = (this.m_selectingMaterialNode.SelectSingleNode("shader//*[@name=\"" + parentName + "\"]//*[@name=\"" + name + "\"]") as XmlElement);
		if (element == null)
		{
			element = (this.m_selectingMaterialNode.SelectSingleNode("shader//*[@name=\"" + name + "\"]") as XmlElement);
		}

		return element;
	}


	/// <summary>
	/// v is the largest component and s is (max-min)/max, or 0 when max is 0. Hue picks a 60-degree
	/// sector by which channel is largest, and negative results wrap by adding 360. For example,
	/// r=0.2, g=0.6, b=0.4 gives h=2+(0.4-0.2)/0.4=2.5, times 60 = 150.
	/// </summary>
	private void RGBToHSV(float r, float g, float b, out float h, out float s, out float v)
	{
		float _max = Mathf.Max(r, g, b);
		float _min = Mathf.Min(r, g, b);

		v = _max;
		s = !object.Equals(_max, 0f) ? (_max - _min) / _max : 0f;
		if (object.Equals(s, 0f))
		{
			h = 0f;
		}
		else
		{
			float diff = _max - _min;
			if (r == _max)
			{
				h = (g - b) / diff;
			}
			else if (g == _max)
			{
				h = 2f + (b - r) / diff;
			}
			else
			{
				h = 4f + (r - g) / diff;
			}

			h = h * 60f;

			if (h < 0f) h = h + 360f;
		}
	}

	/// <summary>
	/// Divides the hue into six 60-degree sectors, with an exact 360 wrapped to 0. Hues from 360 up
	/// to but not including 361 also give i=6. Any i outside 0–5 skips every case, so r, g and b
	/// keep their initial 0 and the result is black.
	/// </summary>
	private void HSVToRGB(float h, float s, float v, out float r, out float g, out float b)
	{
		r = g = b = 0;
		if (object.Equals(s, 0f))
		{
			r = g = b = v;
		}
		else
		{
			float p, q, t, f;
			int i = 0;

			if (object.Equals(h, 360f))
			{
				h = 0f;
			}
			h /= 60.0f;

			i = (int)h;
			f = h - i;
			p = v * (1 - s);
			q = v * (1 - s * f);
			t = v * (1 - s * (1 - f));

			switch (i)
			{
				case 0:
					r = v; g = t; b = p;
					break;
				case 1:
					r = q; g = v; b = p;
					break;
				case 2:
					r = p; g = v; b = t;
					break;
				case 3:
					r = p; g = q; b = v;
					break;
				case 4:
					r = t; g = p; b = v;
					break;
				case 5:
					r = v; g = p; b = q;
					break;
			}
		}
	}
}
