/*
 * Holds the data for one part's exchange displacement in an instruction step: which part it
 * targets, how far it is moved, whether an arrow is shown, and the arrow's and previous screen
 * positions. It can be built from a live LDrawPart, which records the identity fields that
 * IsTargetPart later compares against, or from XML through InitWithXml. WriteToXML emits the same
 * attributes and child elements that InitWithXml reads, and Clone relies on that round trip.
 * Setting any displacement axis raises IsNeedUpdateArrowPosition, and changing IsActivated raises
 * onActiveStateChanged.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Globalization;
using Ins_StyleHelper;

public class Ins_BufferExchangeItemData : Ins_IContentItemData
{
	/// <summary>
	/// Handlers are invoked only through the Notify methods, which skip the call when no handler is
	/// attached.
	/// </summary>
	public VoidDelegate onStyleChanged;
	public VoidDelegate onDataChanged;
	public VoidDelegate onActiveStateChanged;

	bool m_isActivated;
	float m_DisplacementX;
	float m_DisplacementY;
	float m_DisplacementZ;

	/// <summary>
	/// Set when an Arrow child element is loaded from XML.
	/// </summary>
	public bool IsInitializedArrowPosition;
    /// <summary>
    /// Set when either previous screen-space attribute is loaded from XML.
    /// </summary>
    public bool IsInitializedPrevScrrenSpacePart;

    public Vector2 PrevScreenSpacePartStart = Vector2.zero;
    public Vector2 PrevScreenSpacePartEnd = Vector2.zero;

    public Ins_BufferExchangeItemData() : base() {
    }

    /// <summary>
    /// Records the part's name, colour, position and direction so that later instances of the same
    /// part can be matched by value. The part and step references are cached but are not written to
    /// XML.
    /// </summary>
    public Ins_BufferExchangeItemData(LDrawPart part, Ins_StepItemData parentStepItemData) : this() {
        CachedParentStepItemData = parentStepItemData;
        CachedTargetPart = part;
        TargetPartName = part.PartName;
        TargetPartColorCode = part.ColorCode;
        TargetPartPosition = part.Position;
        // Uses the same transform as IsTargetPart so that the stored and compared directions are
        // computed identically.
        TargetPartDirection = GetTargetPartDirection(part);

        IsShowArrow = true;

        // init arrow item
        ArrowItemData = new Ins_ArrowItemData();
        ArrowItemData.Thickness = 2;
    }

    public Ins_BufferExchangeItemData(Ins_InsData insData, XmlElement xmlElement) : this() {
        InitWithXml(insData, xmlElement);
    }

    public void NotifyDataChanged() {
        if (onDataChanged != null) {
            onDataChanged();
        }
    }

    public void NotifyActiveStateChanged() {
        if (onActiveStateChanged != null) {
            onActiveStateChanged();
        }
    }

    Vector3 GetTargetPartDirection(LDrawPart part) {
        // MultiplyVector applies only rotation and scale, so two parts at the same spot but turned
        // differently give different results. For example, an identity matrix gives (1,1,1), and a
        // 90° turn about Y gives (1,1,-1).
        return part.TransformMatrix.MultiplyVector(Vector3.one);
    }


    #region Properties

    public bool IsActivated
    {
        get {
            return m_isActivated;
        }

        // Raises onActiveStateChanged only on a real change, so assigning the current value again
        // fires nothing.
        set {
            if (m_isActivated == value)
                return;
            m_isActivated = value;
            NotifyActiveStateChanged();
        }
    }

    /// <summary>
    /// Set by every displacement setter and never cleared in this class.
    /// </summary>
    public bool IsNeedUpdateArrowPosition { get; set; }

    public float DisplacementX
    {
        get {
            return m_DisplacementX;
        }

        set {
            m_DisplacementX = value;
            IsNeedUpdateArrowPosition = true;
        }
    }

    public float DisplacementY
    {
        get {
            return m_DisplacementY;
        }

        set {
            m_DisplacementY = value;
            IsNeedUpdateArrowPosition = true;
        }
    }

    public float DisplacementZ
    {
        get {
            return m_DisplacementZ;
        }

        set {
            m_DisplacementZ = value;
            IsNeedUpdateArrowPosition = true;
        }
    }

    /// <summary>
    /// The setter writes each axis through its own property, so one assignment raises
    /// IsNeedUpdateArrowPosition three times but changes no other state.
    /// </summary>
    public Vector3 Displacement
    {
        get {
            return new Vector3(DisplacementX, DisplacementY, DisplacementZ);
        }
        set {
            DisplacementX = value.x;
            DisplacementY = value.y;
            DisplacementZ = value.z;
        }
    }

    /// <summary>
    /// Works as an increment-only input: the getter always returns zero, and the setter adds the
    /// value to Displacement. For example, a displacement of (1,0,0) after assigning (0,2,0)
    /// becomes (1,2,0).
    /// </summary>
    public Vector3 DisplacementDiff
    {
        get {
            return Vector3.zero;
        }

        set {
            Displacement += value;
        }
    }

    public Ins_StepItemData CachedParentStepItemData { get; set; }

    public LDrawPart CachedTargetPart { get; set; }

    string TargetPartName { get; set; }

    int TargetPartColorCode { get; set; }

    Vector3 TargetPartPosition { get; set; }

    Vector3 TargetPartDirection { get; set; }

    /// <summary>
    /// Name and colour must match exactly, and position must match within 0.001. A stored direction
    /// of zero skips the direction test, as happens when the XML lacked targetPartDirection.
    /// </summary>
    public bool IsTargetPart(LDrawPart part) {
        if (part.PartName.Equals(TargetPartName) && part.ColorCode == TargetPartColorCode && Vertex.isEqual(part.Position, TargetPartPosition, 0.001f)) {
            if (TargetPartDirection == Vector3.zero || (Vertex.isEqual(GetTargetPartDirection(part), TargetPartDirection, 0.001f))) {
                return true;
            }
        }

        return false;
    }

    public bool IsShowArrow { get; set; }

    /// <summary>
    /// Each axis must lie strictly inside (-0.1, 0.1). For example, (0.05, -0.09, 0) counts as
    /// zero, but 0.1 on any axis does not.
    /// </summary>
    public bool IsZeroDisplacement
    {
        get {
            if (DisplacementX > -0.1f && DisplacementX < 0.1f
                && DisplacementY > -0.1f && DisplacementY < 0.1f
                && DisplacementZ > -0.1f && DisplacementZ < 0.1f) {
                return true;
            }

            return false;
        }
    }

    public Ins_ArrowItemData ArrowItemData { get; set; }

    #endregion


    public void Reset() {
    }

    public Ins_SlotItemData ParentSlotItemData { get; set; }

    public Ins_StepItemData StepItemData { get; set; }




    #region IO

    /// <summary>
    /// A missing or empty attribute leaves the current value unchanged. Vector attributes need at
    /// least two or three space-separated tokens, otherwise indexing throws. int.Parse and
    /// bool.Parse throw on malformed text.
    /// </summary>
    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement) {
        string strAttr = xmlElement.GetAttribute("targetPartName");
        if (!string.IsNullOrEmpty(strAttr)) {
            TargetPartName = strAttr;
        }

        strAttr = xmlElement.GetAttribute("targetPartColorCode");
        if (!string.IsNullOrEmpty(strAttr)) {
            TargetPartColorCode = int.Parse(strAttr);
        }

        strAttr = xmlElement.GetAttribute("targetPartPosition");
        string[] strVector;
        if (!string.IsNullOrEmpty(strAttr)) {
            strVector = strAttr.Split(' ');
            TargetPartPosition = new Vector3(StringFormatter.ParseFloat(strVector[0]), StringFormatter.ParseFloat(strVector[1]), StringFormatter.ParseFloat(strVector[2]));
        }

        strAttr = xmlElement.GetAttribute("targetPartDirection");
        if (!string.IsNullOrEmpty(strAttr)) {
            strVector = strAttr.Split(' ');
            TargetPartDirection = new Vector3(StringFormatter.ParseFloat(strVector[0]), StringFormatter.ParseFloat(strVector[1]), StringFormatter.ParseFloat(strVector[2]));
        }

        strAttr = xmlElement.GetAttribute("showArrow");
        if (!string.IsNullOrEmpty(strAttr)) {
            IsShowArrow = bool.Parse(strAttr);
        }
		
        strAttr = xmlElement.GetAttribute("PrevScreenSpacePartStart");
        if (!string.IsNullOrEmpty(strAttr)) {
            strVector = strAttr.Split(' ');
            PrevScreenSpacePartStart = new Vector2(
                StringFormatter.ParseFloat(strVector[0]),
                StringFormatter.ParseFloat(strVector[1]));
            IsInitializedPrevScrrenSpacePart = true;
        }

        strAttr = xmlElement.GetAttribute("PrevScreenSpacePartEnd");
        if (!string.IsNullOrEmpty(strAttr)) {
            strVector = strAttr.Split(' ');
            PrevScreenSpacePartEnd = new Vector2(
                StringFormatter.ParseFloat(strVector[0]),
                StringFormatter.ParseFloat(strVector[1]));
            IsInitializedPrevScrrenSpacePart = true;
        }

        XmlElement xmlPartElement = xmlElement.SelectSingleNode("Displacement") as XmlElement;
        if (xmlPartElement != null) {
            // The field is assigned directly rather than through IsActivated, so loading never
            // fires onActiveStateChanged.
            m_isActivated = true;
            strAttr = xmlPartElement.GetAttribute("displacement");
            if (!string.IsNullOrEmpty(strAttr)) {
                strVector = strAttr.Split(' ');
                DisplacementX = StringFormatter.ParseFloat(strVector[0]);
                DisplacementY = StringFormatter.ParseFloat(strVector[1]);
                DisplacementZ = StringFormatter.ParseFloat(strVector[2]);
            }
        }

        xmlPartElement = xmlElement.SelectSingleNode("Arrow") as XmlElement;
        if (xmlPartElement != null) {
            // Replaces any existing arrow data. Without an Arrow child, ArrowItemData keeps
            // whatever it held before.
            ArrowItemData = new Ins_ArrowItemData(insData, xmlPartElement);
            IsInitializedArrowPosition = true;
        }

    }

    /// <summary>
    /// Always appends the root element, but fills it only when activated. An inactive item is
    /// therefore written as an empty element, which reads back as not activated.
    /// </summary>
    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode) {
        const string EXCHANGE_DATA_AS_EOR = "BufferExchangeItemData";

        XmlElement xmlElementRoot = xmlDoc.CreateElement(EXCHANGE_DATA_AS_EOR);

        parentNode.AppendChild(xmlElementRoot);
        parentNode = xmlElementRoot;

        if (IsActivated) {
            xmlElementRoot.SetAttribute("targetPartName", TargetPartName);
            xmlElementRoot.SetAttribute("targetPartColorCode", TargetPartColorCode.ToString());
            // InvariantCulture keeps '.' as the decimal separator regardless of the machine
            // locale, so the space-separated values split cleanly when read back.
            xmlElementRoot.SetAttribute("targetPartPosition", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", TargetPartPosition.x, TargetPartPosition.y, TargetPartPosition.z));
            xmlElementRoot.SetAttribute("targetPartDirection", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", TargetPartDirection.x, TargetPartDirection.y, TargetPartDirection.z));
            xmlElementRoot.SetAttribute("showArrow", IsShowArrow.ToString());
            xmlElementRoot.SetAttribute("PrevScreenSpacePartStart", string.Format(CultureInfo.InvariantCulture, "{0} {1}", PrevScreenSpacePartStart.x, PrevScreenSpacePartStart.y));
            xmlElementRoot.SetAttribute("PrevScreenSpacePartEnd", string.Format(CultureInfo.InvariantCulture, "{0} {1}", PrevScreenSpacePartEnd.x, PrevScreenSpacePartEnd.y));

            XmlElement xmlPartElement = xmlDoc.CreateElement("Displacement");
            xmlElementRoot.AppendChild(xmlPartElement);
            xmlPartElement.SetAttribute("displacement", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", DisplacementX, DisplacementY, DisplacementZ));
            // The arrow is written under the same root element on which InitWithXml looks for its
            // Arrow child.
            ArrowItemData.WriteToXML(xmlDoc, xmlElementRoot);
        }
    }

    /// <summary>
    /// Copies through an XML round trip, so only serialized fields are copied. The cached part and
    /// step references are reattached by reference, while event handlers, slot and step data, and
    /// the update flag are not carried over.
    /// </summary>
    public Ins_BufferExchangeItemData Clone() {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement root = xmlDoc.CreateElement("root");
        WriteToXML(xmlDoc, root);

        // Passes null for the instruction data, which then reaches the Ins_ArrowItemData
        // constructor if an Arrow element exists.
        return new Ins_BufferExchangeItemData(null, (XmlElement)root.FirstChild) {
            CachedTargetPart = CachedTargetPart,
            CachedParentStepItemData = CachedParentStepItemData
        };
    }

    #endregion

    public delegate void VoidDelegate();

}
