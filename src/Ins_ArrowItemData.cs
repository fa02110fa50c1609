/*
 * Holds the editable state of one arrow and loads and saves it as an "Arrow" XML element. That
 * state is a polyline of points, start and end head styles, thickness, color, rotation, depth and
 * visibility. Property setters ignore unchanged values and otherwise raise onDataChanged, except
 * Depth, which raises onComponentDepthChanged. Every path that edits the points recomputes
 * ContentRect as their bounding box before notifying. Clone copies the values into a fresh
 * instance one step higher in depth.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// data of arrow item
/// </summary>
public class Ins_ArrowItemData : Ins_IContentItemData
{
	/// <summary>
	/// Name of the XML element WriteToXML creates for an arrow.
	/// </summary>
	public const string NodeName = "Arrow";

	public delegate void VoidDelegate();

	private Rect m_ContentRect;
	private float m_rotation;
	private Ins_StyleHelper.ArrowStyleT m_startStyle;
	private Ins_StyleHelper.ArrowStyleT m_endStyle;
	private int m_thickness;
	private Color m_color;
	/// <summary>
	/// Polyline vertices. ContentRect is derived from them, so edits should go through PointList,
	/// ReplacePoint, MovePoint or ShiftPoints, which recompute it and notify; changing the list
	/// returned by PointList directly does neither.
	/// </summary>
	private List<Vector2> m_pointList = new List<Vector2>();

	// parent
	public Ins_SlotItemData ParentSlotItemData { get; set; }

	/// <summary>
	/// Both callbacks stay null until someone subscribes, hence the null checks in the Notify
	/// methods.
	/// </summary>
	public VoidDelegate onDataChanged;
	public VoidDelegate onComponentDepthChanged;

	public void NotifyDataChanged()
	{
		if (onDataChanged != null) onDataChanged();
	}

	public void NotifyComponenetDepthChanged()
	{
		if (onComponentDepthChanged != null) onComponentDepthChanged();
	}

	// content depth
	private int m_Depth = -40;

	/// <summary>
	/// Defaults to -40.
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
	#region public properties

	/// <summary>
	/// Read-only bounding box of the points, e.g. the default points (-100,50) and (100,-50) give x
	/// -100, y -50, width 200, height 100.
	/// </summary>
	public Rect ContentRect { get { return m_ContentRect; } }

	// is visible
	private bool m_IsVisible = true;

	/// <summary>
	/// Starts true; it is neither saved to nor loaded from XML, and Clone does not copy it.
	/// </summary>
	public bool IsVisible
	{
		get { return m_IsVisible; }
		set
		{
			if (m_IsVisible == value)
				return;
			m_IsVisible = value;
			NotifyDataChanged();
		}
	}

	public float Rotation
	{
		get { return m_rotation; }
		set
		{
			if (m_rotation == value)
				return;

			m_rotation = value;
			NotifyDataChanged();
		}
	}

	public Ins_StyleHelper.ArrowStyleT StartStyle
	{
		get { return m_startStyle; }
		set
		{
			if (m_startStyle == value)
				return;

			m_startStyle = value;
			NotifyDataChanged();
		}
	}

	public Ins_StyleHelper.ArrowStyleT EndStyle
	{
		get { return m_endStyle; }
		set
		{
			if (m_endStyle == value)
				return;

			m_endStyle = value;
			NotifyDataChanged();
		}
	}

	public int Thickness
	{
		get { return m_thickness; }
		set
		{
			if (m_thickness == value)
				return;

			m_thickness = value;
			NotifyDataChanged();
		}
	}

	public Color Color
	{
		get { return m_color; }
		set
		{
			if (m_color == value)
				return;

			m_color = value;
			NotifyDataChanged();
		}
	}

	public List<Vector2> PointList
	{
		get { return m_pointList; }
		set
		{
			// For the same list instance there is nothing to do. A list with equal elements also
			// counts as no change, so ShiftPoints with a zero delta raises nothing.
			if (m_pointList == value) return;

			if (m_pointList.Count == value.Count)
			{
				bool isSame = true;
				for (int i = 0; i < m_pointList.Count; i++)
				{
					if (!m_pointList[i].Equals(value[i]))
					{
						isSame = false;
						break;
					}
				}
				if (isSame) return;
			}
			// The caller's list itself becomes the backing list without a copy, so later edits to
			// it skip the bounding-box update.
			m_pointList = value;
			RecalcuteContentRect();
			NotifyDataChanged();
		}
	}

	/// <summary>
	/// Removes and reinserts at the same index, so the count does not change. An index outside
	/// 0..Count-1 makes RemoveAt throw ArgumentOutOfRangeException.
	/// </summary>
	public void ReplacePoint(int index, Vector2 point)
	{
		m_pointList.RemoveAt(index);
		m_pointList.Insert(index, point);
		RecalcuteContentRect();
		NotifyDataChanged();
	}

	public void MovePoint(int index, Vector2 diff)
	{
		// Vector2 is a struct, so += reads the element, adds diff and stores the result back into
		// the list.
		m_pointList[index] += diff;
		RecalcuteContentRect();
		NotifyDataChanged();
	}

	/// <summary>
	/// Scans every point for the min and max x and y. With no points the rect becomes all zero, and
	/// a single point gives a zero-size rect at that point.
	/// </summary>
	private void RecalcuteContentRect()
	{
		if (m_pointList.Count == 0)
		{
			m_ContentRect = default(Rect);
			return;
		}

		float minX, maxX, minY, maxY;
		minX = maxX = m_pointList[0].x;
		minY = maxY = m_pointList[0].y;

		for (int i = 1; i < m_pointList.Count; i++)
		{
			minX = Mathf.Min(minX, m_pointList[i].x);
			maxX = Mathf.Max(maxX, m_pointList[i].x);
			minY = Mathf.Min(minY, m_pointList[i].y);
			maxY = Mathf.Max(maxY, m_pointList[i].y);
		}

		m_ContentRect = new Rect(minX, minY, maxX - minX, maxY - minY);
	}

	/// <summary>
	/// Returns a new list and leaves the current points untouched, e.g. (0,0),(10,5) with delta
	/// (2,3) give (2,3),(12,8).
	/// </summary>
	public List<Vector2> CreateShiftedPointList(Vector2 delta)
	{
		List<Vector2> new_points = new List<Vector2>();
		for (int i = 0, imax = m_pointList.Count; i < imax; ++i)
			new_points.Add(m_pointList[i] + delta);
		return new_points;
	}

	public void ShiftPoints(Vector2 delta)
	{
		// Goes through the PointList setter, so the rect is recomputed and onDataChanged fires
		// unless nothing moved.
		PointList = CreateShiftedPointList(delta);
	}

	#endregion

	#region inner methods

	public Ins_ArrowItemData()
	{
		m_ContentRect = new Rect();
		m_startStyle = Ins_StyleHelper.ArrowStyleT.NoHeads;
		m_endStyle = Ins_StyleHelper.ArrowStyleT.TriangleFilled;
		m_color = Color.black;
		m_thickness = 4;
		m_pointList.Add(new Vector2(-100, 50));
		m_pointList.Add(new Vector2(100, -50));
		RecalcuteContentRect();
	}

	/// <summary>
	/// Sets the same defaults as the parameterless constructor except the points, which start empty
	/// and come only from the XML.
	/// </summary>
	public Ins_ArrowItemData(Ins_InsData insData, XmlElement xmlElement)
	{
		m_ContentRect = new Rect();
		m_startStyle = Ins_StyleHelper.ArrowStyleT.NoHeads;
		m_endStyle = Ins_StyleHelper.ArrowStyleT.TriangleFilled;
		m_color = Color.black;
		m_thickness = 4;
		InitWithXml(insData, xmlElement);
	}

	#endregion

	#region implement IContentItemData

	public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
	{
		string attributeValueStr;
		int attributeValue;

		// Depth goes through the property, so a changed value raises onComponentDepthChanged; the
		// other fields are written directly and raise nothing.
		if (int.TryParse(xmlElement.GetAttribute("Depth"), out attributeValue))
			Depth = attributeValue;

		attributeValueStr = xmlElement.GetAttribute("Rect");
		string[] splitValues = attributeValueStr.Split(' ');
		// Needs exactly four space-separated numbers, and float.Parse throws on a non-numeric
		// token that nothing here catches. The final RecalcuteContentRect replaces this value with
		// the points' bounding box.
		if (splitValues.Length == 4)
			m_ContentRect = new Rect(float.Parse(splitValues[0]), float.Parse(splitValues[1]), float.Parse(splitValues[2]), float.Parse(splitValues[3]));

		float fValue;
		attributeValueStr = xmlElement.GetAttribute("Rotation");
		if (float.TryParse(attributeValueStr, out fValue))
			m_rotation = fValue;

		// A missing or unknown style name makes Enum.Parse throw; the exception is swallowed and
		// the constructor default stays.
		try
		{
			m_startStyle = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), xmlElement.GetAttribute("StartStyle"));
		}
		catch
		{
		}
		try
		{
			m_endStyle = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), xmlElement.GetAttribute("EndStyle"));
		}
		catch
		{
		}

		if (int.TryParse(xmlElement.GetAttribute("Thickness"), out attributeValue))
			m_thickness = attributeValue;

		attributeValueStr = xmlElement.GetAttribute("Color");
		splitValues = attributeValueStr.Split(' ');
		// Alpha is not stored; the three-argument Color constructor sets it to 1.
		if (splitValues.Length == 3)
			m_color = new Color(float.Parse(splitValues[0]), float.Parse(splitValues[1]), float.Parse(splitValues[2]));

		attributeValueStr = xmlElement.GetAttribute("PointList");
		splitValues = attributeValueStr.Split(' ');
		// Fewer than four tokens leaves the points unchanged. Pairs are read in order and an odd
		// trailing token is ignored, e.g. "0 0 10 20 5" gives (0,0) and (10,20). Points are
		// appended to any already present.
		if (splitValues.Length >= 4)
		{
			for (int i = 0; i < splitValues.Length / 2; i++)
			{
				Vector2 point = new Vector2(float.Parse(splitValues[i * 2]), float.Parse(splitValues[i * 2 + 1]));
				m_pointList.Add(point);
			}
		}
		RecalcuteContentRect();
	}

	public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
	{
		// create node
		XmlElement dataElement = xmlDoc.CreateElement(NodeName);
		parentNode.AppendChild(dataElement);

		dataElement.SetAttribute("Depth", Depth.ToString());

		// x y width height
		Rect rt = ContentRect;
		dataElement.SetAttribute("Rect", string.Format("{0} {1} {2} {3}", rt.x, rt.y, rt.width, rt.height));

		// rotation
		dataElement.SetAttribute("Rotation", Rotation.ToString());

		dataElement.SetAttribute("StartStyle", StartStyle.ToString());
		dataElement.SetAttribute("EndStyle", EndStyle.ToString());

		dataElement.SetAttribute("Thickness", Thickness.ToString());
		// Writes only r g b, the three-token form InitWithXml expects.
		dataElement.SetAttribute("Color", string.Format("{0} {1} {2}", Color.r, Color.g, Color.b));

		// point list
		string pointListStr = string.Empty;
		// Joins all coordinates with single spaces, e.g. (-100,50),(100,-50) becomes "-100 50 100
		// -50".
		foreach (Vector2 v in m_pointList)
		{
			if (pointListStr.Length > 0) pointListStr += " ";
			pointListStr += string.Format("{0} {1}", v.x, v.y);
		}
		dataElement.SetAttribute("PointList", pointListStr);
	}

	public Ins_ArrowItemData Clone()
	{
		// The parameterless constructor first adds its two default points, then the initializer
		// replaces them with a copy of this list, so the clone's points are independent. Depth is
		// set on the field, one above the source, with no notification. Callbacks, parent and
		// IsVisible are not copied.
		return new Ins_ArrowItemData()
		{
			m_ContentRect = m_ContentRect,
			m_rotation = m_rotation,
			m_startStyle = m_startStyle,
			m_endStyle = m_endStyle,
			m_thickness = m_thickness,
			m_color = m_color,
			m_pointList = new List<Vector2>(m_pointList),
			m_Depth = m_Depth + 1
		};
	}

	#endregion
}
