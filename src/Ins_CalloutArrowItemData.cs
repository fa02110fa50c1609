/*
 * Stores a callout arrow's position as four floats and raises onDataChanged when that position
 * actually changes. InitWithXml and WriteToXML read and write it as one space-separated
 * "ArrowPosition" attribute, and Clone copies the value by writing it to a temporary XML document
 * and reading it back.
 */
using UnityEngine;
using System.Xml;
using System.Globalization;
using Ins_StyleHelper;

public class Ins_CalloutArrowItemData : Ins_IContentItemData {
    public VoidDelegate onDataChanged;

    Vector4 m_calloutArrowPosition;

    public const int MIN_ARROW_THICKNESS = 2;

    public Ins_CalloutArrowItemData() : base() {
    }

    public Ins_CalloutArrowItemData(Ins_InsData insData, XmlElement xmlElement) : this() {
        InitWithXml(insData, xmlElement);
    }

    public void NotifyDataChanged() {
        if (onDataChanged != null) {
            onDataChanged();
        }
    }

    public void Reset() {
    }

    public Ins_SlotItemData ParentSlotItemData { get; set; }

    public Ins_CallOutItemData ParentCalloutItemData { get; set; }

    /// <summary>
    /// The setter compares against the stored value and notifies only on a change, so reassigning
    /// the same Vector4 fires nothing.
    /// </summary>
    public Vector4 ArrowPosition
    {
        get {
            return m_calloutArrowPosition;
        }

        set {
            if (m_calloutArrowPosition == value) {
                return;
            }
            m_calloutArrowPosition = value;
            NotifyDataChanged();
        }
    }

    #region IO

    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement) {
        string strAttr = xmlElement.GetAttribute("ArrowPosition");
        if (!string.IsNullOrEmpty(strAttr)) {
            string[] strParts = strAttr.Split(' ');
            // Only exactly four tokens are accepted, and a parse failure is swallowed. In either
            // case the previous value stays, and no notification is raised because the field is
            // set directly.
            if (strParts.Length == 4) {
                try {
                    m_calloutArrowPosition = new Vector4(StringFormatter.ParseFloat(strParts[0]), StringFormatter.ParseFloat(strParts[1]), StringFormatter.ParseFloat(strParts[2]), StringFormatter.ParseFloat(strParts[3]));
                } catch {
                }
            }
        }
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode) {
        const string CALLOUTARROW_DATA_AS_DUR = "CallOutArrowItemData";

        XmlElement xmlElementRoot = xmlDoc.CreateElement(CALLOUTARROW_DATA_AS_DUR);
        parentNode.AppendChild(xmlElementRoot);
        parentNode = xmlElementRoot;

        // InvariantCulture keeps the decimal separator as '.', which stays distinct from the space
        // separator that InitWithXml splits on.
        xmlElementRoot.SetAttribute("ArrowPosition", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", m_calloutArrowPosition.x, m_calloutArrowPosition.y, m_calloutArrowPosition.z, m_calloutArrowPosition.w));

    }

    /// <summary>
    /// The clone carries only ArrowPosition; the parent references and onDataChanged handlers are
    /// not copied.
    /// </summary>
    public Ins_CalloutArrowItemData Clone() {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement root = xmlDoc.CreateElement("root");
        WriteToXML(xmlDoc, root);

        Ins_CalloutArrowItemData arrowData = new Ins_CalloutArrowItemData(null, (XmlElement)root.FirstChild);
        return arrowData;
    }

    #endregion

    public delegate void VoidDelegate();

}
