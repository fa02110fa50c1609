/*
 * Describes where one step component sits: either snapped into a corner with an orientation, or
 * free (corner None) with an offset, plus margins in both cases. It is read from and written to a
 * "StepCompLayoutElem" element, and which attributes appear depends on the corner: FreeOffset for
 * None, IsVertical otherwise, and Padding always.
 */
using System;
using System.Xml;
using UnityEngine;

public class Ins_StepItem_LayoutElemData
{
    // content preset이 없는 경우 기본 컴포넌트 레이아웃 값들..
    public Ins_StepItem_ComponentT stepComponentType;

    public Ins_StepItem_CornerT snapIn;
    public bool isVertical;
    public int marginX;
    public int marginY;
    public Vector2 freeOffset;      // 페이지 전체 사이즈 기준으로 offset값을 갖는다.

    public Ins_StepItem_LayoutElemData()
    { }

    // copy constructor
    public Ins_StepItem_LayoutElemData(Ins_StepItem_LayoutElemData elemData)
    {
        stepComponentType = elemData.stepComponentType;
        snapIn = elemData.snapIn;
        isVertical = elemData.isVertical;
        marginX = elemData.marginX;
        marginY = elemData.marginY;
        freeOffset = elemData.freeOffset;
    }

    public Ins_StepItem_LayoutElemData(XmlElement xmlElem, Ins_StepItem_CornerT snapIn)
    {
        this.snapIn = snapIn;

        string xmlValStr;
        xmlValStr = xmlElem.GetAttribute("ComponentT");
        if (!string.IsNullOrEmpty(xmlValStr))
        {
            // Enum.Parse throws when the name matches no component type.
            stepComponentType = (Ins_StepItem_ComponentT)Enum.Parse(typeof(Ins_StepItem_ComponentT), xmlValStr);
        }

        if (snapIn == Ins_StepItem_CornerT.None)
        {
            xmlValStr = xmlElem.GetAttribute("FreeOffset");
            if (!string.IsNullOrEmpty(xmlValStr))
            {
                // The value must be two numbers separated by one space, for example "0.25 0.5"
                // gives x 0.25 and y 0.5. Any other count of parts leaves the offset at zero.
                // float.Parse uses the current culture, as the writer's string.Format does.
                string[] strParts = xmlValStr.Split(' ');
                if (strParts.Length == 2)
                {
                    freeOffset.x = float.Parse(strParts[0]);
                    freeOffset.y = float.Parse(strParts[1]);
                }
            }
        }
        else
        {
            xmlValStr = xmlElem.GetAttribute("IsVertical");
            if (!string.IsNullOrEmpty(xmlValStr))
            {
                // bool.Parse ignores case, so the "True" or "False" text written by WriteToXML
                // reads back correctly.
                isVertical = bool.Parse(xmlValStr);
            }
        }

        xmlValStr = xmlElem.GetAttribute("Padding");
        if (!string.IsNullOrEmpty(xmlValStr))
        {
            string[] strParts = xmlValStr.Split(' ');
            if (strParts.Length == 2)
            {
                // For example, "8 8" sets both margins to 8, while a value that does not split
                // into exactly two parts leaves them at 0.
                marginX = int.Parse(strParts[0]);
                marginY = int.Parse(strParts[1]);
            }
        }
        
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement elemDataElement = xmlDoc.CreateElement("StepCompLayoutElem");
        parentNode.AppendChild(elemDataElement);

        elemDataElement.SetAttribute("ComponentT", stepComponentType.ToString());
        // A free entry stores only its offset and a snapped entry only its orientation, so the
        // other field reads back as its default.
        if (snapIn == Ins_StepItem_CornerT.None)
        {
            elemDataElement.SetAttribute("FreeOffset", string.Format("{0} {1}", freeOffset.x, freeOffset.y));
        }
        else
        {
            elemDataElement.SetAttribute("IsVertical", isVertical.ToString());
        }
        elemDataElement.SetAttribute("Padding", string.Format("{0} {1}", marginX, marginY));
    }

}
