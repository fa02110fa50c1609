/*
 * Holds the layout and style settings of one BOM item block and reads and writes them as a "BOM"
 * XML element. These are rect, order, row layout, part scale, background, border, label font,
 * padding and margin, spread over PartSize, Colors, Label, Padding and AssemblyMargin children.
 * Setters skip unchanged values and otherwise raise one of two callbacks: onStyleChanged for
 * background, border, font face, font style and font color, and onDataChanged for the rest. Depth
 * changes raise onComponentDepthChanged. The padding unit is not stored per item but forwarded to
 * the parent document's style data.
 */
using System.ComponentModel;
using System.Xml;
using UnityEngine;

/// <summary>
/// bom item data
/// </summary>
public class Ins_BOMItemData : Ins_IContentItemData
{
	public delegate void VoidDelegate();

	/// <summary>
	/// Label identifier modes; each Description attribute carries a display text for its value.
	/// </summary>
	public enum IdStyleT
	{
		[DescriptionAttribute("ItemNo, ColorCode")] ItemNo_ColorCode,
		[DescriptionAttribute("Do Not Show")] DoNotShow,
	}

	/// <summary>
	/// Stored and saved by name under the OrderBy attribute.
	/// </summary>
	public enum OrderT
	{
		Color_Size_Ascending,
		Color_Size_Descending,
		Part_Size_Ascending,
		Part_Size_Descending
	}

	// parent
	public Ins_SlotItemData ParentSlotItemData
	{
		get;
		set;
	}

	/// <summary>
	/// Null when there is no parent slot or the slot has no parent InsData.
	/// </summary>
	public Ins_InsData ParentInsData => ParentSlotItemData?.ParentInsData;

	// notify data change
	public VoidDelegate onDataChanged;
	public VoidDelegate onComponentDepthChanged;
	public VoidDelegate onStyleChanged;
	/// <summary>
	/// Raised only when NotifyPartsListChanged is called; no member of this class calls it.
	/// </summary>
	public VoidDelegate onPartsListChanged;

	// update
	public void NotifyDataChanged()
	{
		if (onDataChanged != null) onDataChanged();
	}

	public void NotifyComponenetDepthChanged()
	{
		if (onComponentDepthChanged != null) onComponentDepthChanged();
	}

	public void NotifyPartsListChanged()
	{
		if (onPartsListChanged != null) onPartsListChanged();
	}

	public void NotifyStyleChanged()
	{
		if (onStyleChanged != null) onStyleChanged();
	}

	#region public properties

	/// <summary>
	/// Reads and writes the parent document's StyleData, so ParentSlotItemData and its
	/// ParentInsData must be set, or a NullReferenceException results.
	/// </summary>
	public Ins_StyleHelper.LengthUnitT PaddingUnit
	{
		get { return ParentInsData.StyleData.PaddingUnit; }
		set { ParentInsData.StyleData.PaddingUnit = value; }
	}

	#region private variant

	private Rect m_ContentRect;
	private bool m_IsUseBackground;
	private Color m_bgColor = Color.white;
	private bool m_IsUseBorder;
	private bool m_isShownAsRows;
	private Color m_borderColor = Color.black;
	private int m_borderThickness = 2;
	private int m_borderRadius;
	private float m_itemScale = 1;
	private IdStyleT m_IdStyle;
	/// <summary>
	/// Public field: writing it directly skips the OrderType setter and its onDataChanged.
	/// </summary>
	public OrderT m_OrderType;
	private int m_fontSize = 12;
	private Color m_fontColor = Color.black;
	private string m_fontFamily = "Arial";
	private FontStyle m_fontStyle = FontStyle.Bold;
	private Vector4 m_paddingSize = new Vector4(2.54f, 2.54f, 2.54f, 2.54f);
	private Vector2 m_marginSize = new Vector2(0, 0);

	#endregion
	
	public OrderT OrderType
	{
		get {
			return m_OrderType;
		}
		set
		{
			if (m_OrderType == value)
				return;

			m_OrderType = value;
			NotifyDataChanged();
		}
	}

	// Identify
	public int ID { get; set; }
	/// <summary>
	/// Index is saved and loaded but, unlike ID, not copied by the copy constructor.
	/// </summary>
	public int Index { get; set; }

	// content depth
	private int m_Depth = -20;

	/// <summary>
	/// Defaults to -20.
	/// </summary>
	public int Depth
	{
		get { return m_Depth; }
		set
		{
			if (m_Depth == value) return;
			m_Depth = value;
			NotifyComponenetDepthChanged();
		}
	}

	// get/set content
	public Rect ContentRect
	{
		get { return m_ContentRect; }
		// Unlike the other setters, this one always raises onDataChanged, even for an unchanged
		// rect.
		set
		{
			m_ContentRect = value;
			NotifyDataChanged();
		}
	}

	// is show as row
	public bool IsShownAsRow
	{
		get { return m_isShownAsRows; }
		set
		{
			if (m_isShownAsRows == value)
				return;
			m_isShownAsRows = value;
			NotifyDataChanged();
		}
	}

	// is use background
	public bool IsUseBackground
	{
		// When false, WriteToXML omits BgColor and InitWithXml skips it, so the color held in
		// memory is not saved.
		get { return m_IsUseBackground; }
		set
		{
			if (m_IsUseBackground == value)
				return;
			m_IsUseBackground = value;
			NotifyStyleChanged();
		}
	}

	// background color
	public Color BackgroundColor
	{
		get { return m_bgColor; }
		set
		{
			if (m_bgColor == value)
				return;
			m_bgColor = value;
			NotifyStyleChanged();
		}
	}

	// is use border
	public bool IsUseBorder
	{
		// Border color, thickness and radius are likewise saved and loaded only while this is
		// true.
		get { return m_IsUseBorder; }
		set
		{
			if (m_IsUseBorder == value)
				return;
			m_IsUseBorder = value;
			NotifyStyleChanged();
		}
	}

	// border color
	public Color BorderColor
	{
		get { return m_borderColor; }
		set
		{
			if (m_borderColor == value)
				return;
			m_borderColor = value;
			NotifyStyleChanged();
		}
	}

	// border thickness
	public int BorderThickness
	{
		get { return m_borderThickness; }
		set
		{
			if (m_borderThickness == value)
				return;
			m_borderThickness = value;
			NotifyStyleChanged();
		}
	}

	// border radius
	public int BorderRadius
	{
		get { return m_borderRadius; }
		set
		{
			if (m_borderRadius == value)
				return;
			m_borderRadius = value;
			NotifyStyleChanged();
		}
	}

	// item scale
	public float ItemScale
	{
		get { return m_itemScale; }
		set
		{
			if (m_itemScale == value)
				return;
			m_itemScale = value;
			NotifyDataChanged();
		}
	}

	// identity style
	public IdStyleT IdStyle
	{
		get { return m_IdStyle; }
		set
		{
			if (m_IdStyle == value)
				return;
			m_IdStyle = value;
			NotifyDataChanged();
		}
	}

	// font name
	public string FontFamilty
	{
		get { return m_fontFamily; }
		set
		{
			if (m_fontFamily == value)
				return;
			m_fontFamily = value;
			NotifyStyleChanged();
		}
	}

	// font bold state
	public FontStyle FontStyle
	{
		get { return m_fontStyle; }
		set
		{
			if (m_fontStyle == value)
				return;
			m_fontStyle = value;
			NotifyStyleChanged();
		}
	}

	// font size
	public int FontSize
	{
		get { return m_fontSize; }
		set
		{
			if (m_fontSize == value)
				return;
			m_fontSize = value;
			NotifyDataChanged();
		}
	}

	// font color
	public Color FontColor
	{
		get { return m_fontColor; }
		set
		{
			if (m_fontColor == value)
				return;
			m_fontColor = value;
			NotifyStyleChanged();
		}
	}

	// padding in mili
	public Vector4 PaddingInMili
	{
		// Loaded from LRBT into x, y, z, w in order; defaults to 2.54 on every side.
		get { return m_paddingSize; }
		set
		{
			if (m_paddingSize == value)
				return;
			m_paddingSize = value;
			NotifyDataChanged();
		}
	}

	// margin in mili
	public Vector2 MarginInMili
	{
		get { return m_marginSize; }
		set
		{
			if (m_marginSize == value)
				return;
			m_marginSize = value;
			NotifyDataChanged();
		}
	}

	// is has new appended bom data
	public bool IsHasNewlyAddedFollowingBOMData
	{
		// Not read, written or copied anywhere in this class.
		get;
		set;
	}

	#endregion

	#region inner methods

	public Ins_BOMItemData()
	{
		m_ContentRect = new Rect();
	}

	/// <summary>
	/// Copies style and layout fields, OrderType, ID and Depth. Index,
	/// IsHasNewlyAddedFollowingBOMData, the parent and the callbacks keep their defaults, and the
	/// copy is not registered with BOMManager.
	/// </summary>
	public Ins_BOMItemData(Ins_BOMItemData original)
	{
		this.m_ContentRect = original.ContentRect;
		this.m_bgColor = original.m_bgColor;
		this.m_borderColor = original.m_borderColor;
		this.m_borderRadius = original.m_borderRadius;
		this.m_borderThickness =original.m_borderThickness;
		this.m_fontColor = original.m_fontColor;
		this.m_fontFamily = original.m_fontFamily;
		this.m_fontSize = original.m_fontSize;
		this.m_fontStyle = original.m_fontStyle;
		this.m_isShownAsRows = original.m_isShownAsRows;
		this.m_IsUseBackground = original.m_IsUseBackground;
		this.m_IsUseBorder = original.m_IsUseBorder;
		this.m_itemScale = original.m_itemScale;
		this.m_paddingSize = original.m_paddingSize;
		this.m_marginSize = original.m_marginSize;
		this.m_IdStyle = original.m_IdStyle;
		this.m_OrderType = original.m_OrderType;
		this.ID = original.ID;
		this.Depth = original.Depth;
	}

	/// <summary>
	/// Runs the parameterless constructor, then loads the XML, then registers the object with
	/// BOMManager.Instacne; of the three constructors, only this one registers.
	/// </summary>
	public Ins_BOMItemData(Ins_InsData insData, XmlElement xmlElement) : this()
	{
		InitWithXml(insData, xmlElement);
		BOMManager.Instacne.Register(this);
	}

	#endregion

	#region implement IContentItemData

	public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
	{
		string attributeValueStr = xmlElement.GetAttribute("id");
		int attributeValue;
		float floatValue;
		// An attribute that is missing or fails to parse leaves the current value, so defaults
		// survive partial XML. The names id, index and rect are lowercase here.
		if (int.TryParse(attributeValueStr, out attributeValue))
			ID = attributeValue;

		attributeValueStr = xmlElement.GetAttribute("index");
		if (int.TryParse(attributeValueStr, out attributeValue))
			Index = attributeValue;

		attributeValueStr = xmlElement.GetAttribute("Depth");
		if (int.TryParse(attributeValueStr, out attributeValue))
			Depth = attributeValue;

		attributeValueStr = xmlElement.GetAttribute("rect");
		string[] splitValues = attributeValueStr.Split(' ');
		if (splitValues.Length == 4)
			m_ContentRect = new Rect(float.Parse(splitValues[0]), float.Parse(splitValues[1]), float.Parse(splitValues[2]), float.Parse(splitValues[3]));

		bool boolValue;
		attributeValueStr = xmlElement.GetAttribute("IsShownAsRow");
		// Goes through the property, so a change raises onDataChanged during loading. Most other
		// fields here are set directly.
		if (bool.TryParse(attributeValueStr, out boolValue))
			IsShownAsRow = boolValue;

		attributeValueStr = xmlElement.GetAttribute("OrderBy");
		try
		{
			// A missing or unknown name throws and is ignored, keeping the current order.
			m_OrderType = (OrderT)System.Enum.Parse(typeof(OrderT), attributeValueStr);
		}
		catch
		{
		}

		XmlElement xmlElement2;
		xmlElement2 = xmlElement.SelectSingleNode("PartSize") as XmlElement;
		if (xmlElement2 != null)
		{
			attributeValueStr = xmlElement2.GetAttribute("Scale");
			if (float.TryParse(attributeValueStr, out floatValue))
				m_itemScale = floatValue;
		}

		xmlElement2 = xmlElement.SelectSingleNode("Colors") as XmlElement;
		if (xmlElement2 != null)
		{
			attributeValueStr = xmlElement2.GetAttribute("IsUseBgColor");
			if (bool.TryParse(attributeValueStr, out boolValue))
				this.m_IsUseBackground = boolValue;

			// BgColor is read only while background use is on, which matches WriteToXML writing it
			// only in that case.
			if (m_IsUseBackground)
			{
				attributeValueStr = xmlElement2.GetAttribute("BgColor");
				Color newColor;
				if(MyColorUtil.TryParseStringToColor(attributeValueStr, out newColor))
					m_bgColor = newColor;
			}

			attributeValueStr = xmlElement2.GetAttribute("IsUseBorder");
			if (bool.TryParse(attributeValueStr, out boolValue))
				this.m_IsUseBorder = boolValue;

			if (m_IsUseBorder)
			{
				attributeValueStr = xmlElement2.GetAttribute("BorderColor");
				Color newColor;
				if (MyColorUtil.TryParseStringToColor(attributeValueStr, out newColor))
					m_borderColor = newColor;

				attributeValueStr = xmlElement2.GetAttribute("BorderThickness");
				if (int.TryParse(attributeValueStr, out attributeValue))
					m_borderThickness = attributeValue;

				attributeValueStr = xmlElement2.GetAttribute("BorderRadius");
				if (int.TryParse(attributeValueStr, out attributeValue))
					m_borderRadius = attributeValue;
			}

			// The Label section is read only inside the Colors block, so without a Colors element
			// the id style and font fields keep their defaults. A missing Label is replaced by a
			// detached empty element, so every lookup returns an empty string.
			xmlElement2 = (xmlElement.SelectSingleNode("Label") as XmlElement) ?? xmlElement.OwnerDocument.CreateElement("Label");
			attributeValueStr = xmlElement2.GetAttribute("IdStyle");
			try
			{
				m_IdStyle = (IdStyleT)System.Enum.Parse(typeof(IdStyleT), attributeValueStr);
			}
			catch
			{
				// Unlike the other enum reads, a failed parse resets IdStyle to ItemNo_ColorCode
				// instead of keeping the current value.
				m_IdStyle = IdStyleT.ItemNo_ColorCode;
			}

			attributeValueStr = xmlElement2.GetAttribute("FontFamily");
			if (!string.IsNullOrEmpty(attributeValueStr))
				m_fontFamily = attributeValueStr;

			attributeValueStr = xmlElement2.GetAttribute("FontStyle");
			try
			{
				m_fontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), attributeValueStr);
			}
			catch
			{
			}

			attributeValueStr = xmlElement2.GetAttribute("FontSize");
			if (int.TryParse(attributeValueStr, out attributeValue))
				this.m_fontSize = attributeValue;

			attributeValueStr = xmlElement2.GetAttribute("FontColor");
			Color tmpColor;
			if (MyColorUtil.TryParseStringToColor(attributeValueStr, out tmpColor))
				m_fontColor = tmpColor;

		}

		xmlElement2 = xmlElement.SelectSingleNode("Padding") as XmlElement;
		if (xmlElement2 != null)
		{
			attributeValueStr = xmlElement2.GetAttribute("LRBT");
			// LRBT takes precedence. If present it must have exactly four tokens; any other count
			// leaves padding unchanged rather than falling back.
			if (!string.IsNullOrEmpty(attributeValueStr))
			{
				splitValues = attributeValueStr.Split(' ');
				if (splitValues.Length == 4)
				{
					m_paddingSize.x = float.Parse(splitValues[0]);
					m_paddingSize.y = float.Parse(splitValues[1]);
					m_paddingSize.z = float.Parse(splitValues[2]);
					m_paddingSize.w = float.Parse(splitValues[3]);
				}
			}
			else
			{
				// Without LRBT, each total is split evenly between its two sides, e.g. Horizontal
				// 5 gives x and y 2.5, and Vertical 3 gives z and w 1.5.
				attributeValueStr = xmlElement2.GetAttribute("Horizontal");
				if (float.TryParse(attributeValueStr, out floatValue))
					m_paddingSize.x = m_paddingSize.y = floatValue/2;

				attributeValueStr = xmlElement2.GetAttribute("Vertical");
				if (float.TryParse(attributeValueStr, out floatValue))
					m_paddingSize.z = m_paddingSize.w = floatValue/2;
			}
		}

		xmlElement2 = xmlElement.SelectSingleNode("AssemblyMargin") as XmlElement;
		if (xmlElement2 != null)
		{
			attributeValueStr = xmlElement2.GetAttribute("Horizontal");
			if (float.TryParse(attributeValueStr, out floatValue))
				m_marginSize.x = floatValue;

			attributeValueStr = xmlElement2.GetAttribute("Vertical");
			if (float.TryParse(attributeValueStr, out floatValue))
				m_marginSize.y = floatValue;
		}
	}

	public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
	{
		// Uses the same element and attribute names InitWithXml reads. Every child element is
		// always created, even when its optional attributes are left out.
		XmlElement dataElement = xmlDoc.CreateElement("BOM");
		parentNode.AppendChild(dataElement);

		dataElement.SetAttribute("id", ID.ToString());
		dataElement.SetAttribute("index", Index.ToString());
		dataElement.SetAttribute("Depth", Depth.ToString());

		Rect rt = ContentRect;
		dataElement.SetAttribute("rect", string.Format("{0} {1} {2} {3}", rt.x, rt.y, rt.width, rt.height));

		dataElement.SetAttribute("IsShownAsRow", IsShownAsRow.ToString());
		dataElement.SetAttribute("OrderBy", OrderType.ToString());

		XmlElement settingElement;
		settingElement = xmlDoc.CreateElement("PartSize");
		dataElement.AppendChild(settingElement);
		settingElement.SetAttribute("Scale", ItemScale.ToString());

		settingElement = xmlDoc.CreateElement("Colors");
		dataElement.AppendChild(settingElement);
		settingElement.SetAttribute("IsUseBgColor", IsUseBackground.ToString());
		if (IsUseBackground)
			settingElement.SetAttribute("BgColor", MyColorUtil.ColorToString(BackgroundColor));

		settingElement.SetAttribute("IsUseBorder", IsUseBorder.ToString());
		if (IsUseBorder)
		{
			settingElement.SetAttribute("BorderColor", MyColorUtil.ColorToString(BorderColor));
			settingElement.SetAttribute("BorderThickness", BorderThickness.ToString());
			settingElement.SetAttribute("BorderRadius", BorderRadius.ToString());
		}

		// Colors is always written just above, so on load the Label lookup inside the Colors block
		// finds this element.
		settingElement = xmlDoc.CreateElement("Label");
		dataElement.AppendChild(settingElement);
		settingElement.SetAttribute("IdStyle", IdStyle.ToString());
		settingElement.SetAttribute("FontSize", FontSize.ToString());
		settingElement.SetAttribute("FontColor", MyColorUtil.ColorToString(FontColor));
		settingElement.SetAttribute("FontFamily", FontFamilty);
		settingElement.SetAttribute("FontStyle", FontStyle.ToString());

		settingElement = xmlDoc.CreateElement("Padding");
		dataElement.AppendChild(settingElement);
		// Padding is always written as LRBT; the Horizontal/Vertical form is only ever read.
		settingElement.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(PaddingInMili));

		settingElement = xmlDoc.CreateElement("AssemblyMargin");
		dataElement.AppendChild(settingElement);
		settingElement.SetAttribute("Horizontal", MarginInMili.x.ToString());
		settingElement.SetAttribute("Vertical", MarginInMili.y.ToString());
	}
	#endregion
}
