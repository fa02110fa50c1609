/*
 * Keeps, per corner value, the list of snappable step components placed there, with each entry
 * holding orientation, margins and offset. A static constructor builds one shared default layout:
 * step number and parts list in LeftTop, submodel preview in RightTop, all horizontal with 8 by 8
 * margins. Instances are read from and written to a "StepCompLayout" element with one child per
 * corner, and the copy constructor copies every entry. Replacing DefaultLayoutData runs the
 * callbacks in onDefaultLayoutDataChanged. RefCount is a stored counter that callers set; it is
 * saved and loaded with the layout.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Ins_StepItem_LayoutData
{
    public static List<EventDelegate> onDefaultLayoutDataChanged = new List<EventDelegate>();

    /// <summary>
    /// Entries at the same index in SnappableComponentTypes and DefaultSnapInCorners belong
    /// together when the default is built.
    /// </summary>
    public static Ins_StepItem_ComponentT[] SnappableComponentTypes = { Ins_StepItem_ComponentT.StepNumber, Ins_StepItem_ComponentT.PartsList, Ins_StepItem_ComponentT.SubModelPreview };
    public static Ins_StepItem_CornerT[] DefaultSnapInCorners = { Ins_StepItem_CornerT.LeftTop, Ins_StepItem_CornerT.LeftTop, Ins_StepItem_CornerT.RightTop };
    public const int DEFAULT_MARGIN_SIZE = 8;

    private static Ins_StepItem_LayoutData s_defaultLayoutData = null;
    private Dictionary<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>> m_elemListPerCorner = null;
    private int m_refCount = 0;

    /// <summary>
    /// Static field initializers run before this body, so the component and corner arrays are
    /// already filled here. The loop runs over SnappableComponentTypes.Length, so the corner,
    /// direction and margin arrays need at least that many entries; the fourth direction and margin
    /// entries go unused.
    /// </summary>
    static Ins_StepItem_LayoutData()
    {
        // 기본 StepItem 레이아웃 데이터 정보 작성
        bool[] defaultComponentDirection = { false, false, false, false };
        Vector2[] defaultComponentMargins = { new Vector2(DEFAULT_MARGIN_SIZE, DEFAULT_MARGIN_SIZE),
                                               new Vector2(DEFAULT_MARGIN_SIZE, DEFAULT_MARGIN_SIZE),
                                               new Vector2(DEFAULT_MARGIN_SIZE, DEFAULT_MARGIN_SIZE),
                                               new Vector2(DEFAULT_MARGIN_SIZE, DEFAULT_MARGIN_SIZE) };

        Ins_StepItem_LayoutData layoutData = new Ins_StepItem_LayoutData();
        for (int i = 0; i < SnappableComponentTypes.Length; i++)
        {
            var elemList = layoutData.GetElemList(DefaultSnapInCorners[i]);

            Ins_StepItem_LayoutElemData elemData = new Ins_StepItem_LayoutElemData();
            elemData.stepComponentType = SnappableComponentTypes[i];
            elemData.snapIn = DefaultSnapInCorners[i];
            elemData.isVertical = defaultComponentDirection[i];
            elemData.marginX = (int) defaultComponentMargins[i].x;
            elemData.marginY = (int) defaultComponentMargins[i].y;
            elemList.Add(elemData);
        }
        s_defaultLayoutData = layoutData;
    }

    /// <summary>
    /// Every corner value, None included, gets an empty list up front, so GetElemList and GetElem
    /// find a key for any defined corner.
    /// </summary>
    public Ins_StepItem_LayoutData()
    {
        // 스텝 레이아웃 정보를 2차 Dictionary테이블 형태로 구성한다.
        m_elemListPerCorner = new Dictionary<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>>();
        foreach (var cornerTypeVal in Enum.GetValues(typeof(Ins_StepItem_CornerT)))
        {
            Ins_StepItem_CornerT cornerType = (Ins_StepItem_CornerT)cornerTypeVal;
            m_elemListPerCorner[cornerType] = new List<Ins_StepItem_LayoutElemData>();
        }
    }


    // 데이터 복사 생성자
    public Ins_StepItem_LayoutData(Ins_StepItem_LayoutData layoutData) : this()
    {
        // Each entry is rebuilt through the element copy constructor, so editing the copy leaves
        // the source's entries unchanged.
        foreach (var elemList in layoutData.m_elemListPerCorner)
        {
            for(int i = 0; i < elemList.Value.Count; ++i)
            {
                var srcElem = elemList.Value[i];
                Ins_StepItem_LayoutElemData elemData = new Ins_StepItem_LayoutElemData(srcElem);
                m_elemListPerCorner[elemList.Key].Add(elemData);
            }
        }
        m_refCount = layoutData.m_refCount;
    }

    public Ins_StepItem_LayoutData(XmlElement xmlElement) : this()
    {
        InitWithXml(xmlElement);
    }

    public static Ins_StepItem_LayoutData DefaultLayoutData
    {
        get
        {
            return s_defaultLayoutData;
        }
        set
        {
            // Reference comparison: assigning the current default again raises no event.
            if (s_defaultLayoutData == value)
            {
                return;
            }

            s_defaultLayoutData = value;
            EventDelegate.Execute(onDefaultLayoutDataChanged);
        }
    }

    public int RefCount
    {
        get
        {
            return m_refCount;
        }
        set
        {
            m_refCount = value;
        }
    }
    /// <summary>
    /// Empties each corner's list but keeps the keys, so lookups still succeed afterwards.
    /// </summary>
    public void Clear()
    {
        foreach (var elemList in m_elemListPerCorner)
        {
            elemList.Value.Clear();
        }

        m_refCount = 0;
    }

    /// <summary>
    /// Searches only the given corner and returns the first entry of that component type, or null
    /// if there is none.
    /// </summary>
    public Ins_StepItem_LayoutElemData GetElem(Ins_StepItem_CornerT cornerType, Ins_StepItem_ComponentT componentType)
    {
        foreach (var elemData in m_elemListPerCorner[cornerType])
        {
            if (elemData.stepComponentType == componentType)
            {
                return elemData;
            }
        }
        return null;
    }

    public List<Ins_StepItem_LayoutElemData> GetElemList(Ins_StepItem_CornerT cornerType)
    {
        return m_elemListPerCorner[cornerType];
    }

    /// <summary>
    /// Entries are appended to the existing lists, so calling this on a filled instance adds
    /// duplicates.
    /// </summary>
    public void InitWithXml(XmlElement xmlElem)
    {
        string refCountStr = xmlElem.GetAttribute("refCount");
        if (!string.IsNullOrEmpty(refCountStr))
        {
            m_refCount = int.Parse(refCountStr);
        }

        foreach (var cornerTypeVal in Enum.GetValues(typeof(Ins_StepItem_CornerT)))
        {
            Ins_StepItem_CornerT cornerType = (Ins_StepItem_CornerT)cornerTypeVal;
            XmlNodeList cornerElems = xmlElem.SelectNodes(cornerType.ToString());
            // Corner child elements are named by the enum's ToString, matching WriteToXml. A
            // corner is read only when exactly one such child exists.
            if (cornerElems.Count == 1)
            {
                XmlNodeList elemDataNodes = (cornerElems.Item(0) as XmlElement).SelectNodes("StepCompLayoutElem");
                foreach (var n in elemDataNodes)
                {
                    // The corner comes from the enclosing element, so an entry's snapIn always
                    // matches the list it is stored in.
                    var elem = new Ins_StepItem_LayoutElemData(n as XmlElement, cornerType);
                    m_elemListPerCorner[cornerType].Add(elem);
                }
            }
        }
    }

    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement tableElement = xmlDoc.CreateElement("StepCompLayout");
        tableElement.SetAttribute("refCount", m_refCount.ToString());
        parentNode.AppendChild(tableElement);

        // Writes a child element for every corner, empty ones included, so InitWithXml finds a
        // single element per corner.
        foreach (var elemList in m_elemListPerCorner)
        {
            Ins_StepItem_CornerT cornerType = elemList.Key;
            XmlElement cornerElement = xmlDoc.CreateElement(cornerType.ToString());
            tableElement.AppendChild(cornerElement);

            for (int i = 0; i < elemList.Value.Count; ++i)
            {
                elemList.Value[i].WriteToXML(xmlDoc, cornerElement);
            }

        }
    }


}
