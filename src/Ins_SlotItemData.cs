/*
 * Holds what one layout slot of a page contains: a list of content items, an optional step-only
 * layout, and four indices into the parent page's resize bar list that mark the slot's edges.
 * Every content item enters through AddContentData, which links the item back to this slot and
 * remembers it if it is a step item. The XML constructor reads the edge indices, the step layout
 * and the content elements, and WriteToXML writes the same parts back as a "Slot" element. Width
 * and Height turn the bounding bar offsets into sizes using the document dimensions. Listeners are
 * told of changes through onDataChanged, which fires only when NotifySlotDataChanged is called,
 * and through onStepLayoutChanged.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Ins_SlotItemData
{
	public delegate void VoidDelegate();
	public VoidDelegate onDataChanged;
    public VoidDelegate onStepLayoutChanged;

    private Ins_StepItem_LayoutData m_stepItem_LayoutData;
	private List<Ins_IContentItemData>		m_contentDataList;		// 스텝이나 부품 리스트, 이미지 등의 컨텐츠들..

	private Ins_StepItemData				m_stepItemData;			// 스텝아이템이 들어있으면 0번째 원소에 위치한다. (1개 이하만 가능하다)
	private bool							m_userCreatedEmptySlot;		// 사용자가 만든 빈 슬롯인지 나누기 위함.


	public int						m_refResizebarIndex_Left = -1;	// PageItemData에서 이 슬롯이 어떤 리사이즈바에 의해서 경계가 정해지는지를 표시하는 인덱스.
	public int						m_refResizebarIndex_Right = -1;
	public int						m_refResizebarIndex_Top = -1;
	public int						m_refResizebarIndex_Bottom = -1;

	/// <summary>
	/// Filled lazily by the ParentInsData getter when no value was given.
	/// </summary>
	private Ins_InsData				m_parentInsData;

	public Ins_SlotItemData()
	{
		m_contentDataList = new List<Ins_IContentItemData>();
	}

	public Ins_SlotItemData(Ins_IContentItemData contentData) : this()
	{
		AddContentData(contentData);
	}

	public Ins_SlotItemData(Ins_InsData insData, XmlElement xmlElement) : this()
	{
		ParentInsData = insData;

		InitWithXml(insData, xmlElement);
	}

	/// <summary>
	/// The first read with no value set falls back to Ins_InsData.Current and keeps it, so later
	/// changes to Current do not move this slot.
	/// </summary>
	public Ins_InsData ParentInsData
	{
		get
		{
			if (m_parentInsData == null)
			{
				m_parentInsData = Ins_InsData.Current;
			}
			return m_parentInsData;
		}
		set
		{
			m_parentInsData = value;
		}
	}

	public Ins_PageItemData ParentPageItemData
	{
		get;
		set;
	}

	/// <summary>
	/// Assigns the source's list object itself rather than copying it, so afterwards both slots
	/// hold the same list. Its items now point back to this slot. The resize bar indices and the
	/// step layout are not copied.
	/// </summary>
	public void	CopyContents(Ins_SlotItemData data)
	{
		// 이전것은 지운다.
		m_contentDataList = data.m_contentDataList;
		foreach (Ins_IContentItemData contentData in m_contentDataList)
		{
			contentData.ParentSlotItemData = this;
		}
		m_stepItemData = data.m_stepItemData;
		m_userCreatedEmptySlot = data.m_userCreatedEmptySlot;
	}

	/// <summary>
	/// Installs a new empty list instead of clearing the old one, so a list shared through
	/// CopyContents is left intact. The step layout and the empty-slot flag are kept.
	/// </summary>
	public void ClearContents()
	{
		m_contentDataList = new List<Ins_IContentItemData>();
		m_stepItemData = null;
	}

	/// <summary>
	/// Resize bar offsets act as fractions of the document width, and a missing left or right bar
	/// counts as 0 or 1. For example, left offset 0.25, no right bar and DocumentWidth 800 give
	/// (int)(800 * 0.75) = 600.
	/// </summary>
	public int Width
	{
		get
		{
			float left = m_refResizebarIndex_Left == -1 ? 0 : ParentPageItemData.ResizebarList[m_refResizebarIndex_Left].offset;
			float right = m_refResizebarIndex_Right == -1 ? 1 : ParentPageItemData.ResizebarList[m_refResizebarIndex_Right].offset;
			int width = (int)(ParentPageItemData.ParentInsData.DocumentWidth * (right - left));
			return width;
		}
	}

	/// <summary>
	/// A missing bottom bar counts as 0 and a missing top bar as 1, so the top offset is expected
	/// to exceed the bottom one. With top 0.5, no bottom bar and DocumentHeight 600, the result is
	/// 300. The value is cut to an int, not rounded.
	/// </summary>
	public int Height
	{
		get
		{
			float bottom = m_refResizebarIndex_Bottom == -1 ? 0 : ParentPageItemData.ResizebarList[m_refResizebarIndex_Bottom].offset;
			float top = m_refResizebarIndex_Top == -1 ? 1 : ParentPageItemData.ResizebarList[m_refResizebarIndex_Top].offset;
			int height = (int)(ParentPageItemData.ParentInsData.DocumentHeight * (top - bottom));
			return height;
		}
	}

    public Ins_StepItem_LayoutData StepItem_LayoutData
    {
        get
        {
            return m_stepItem_LayoutData;
        }
        // The event fires only when a different reference is stored. InitWithXml writes the field
        // directly, so loading raises no event.
        set
        {
            if (m_stepItem_LayoutData == value)
            {
                return;
            }
            m_stepItem_LayoutData = value;

            if (onStepLayoutChanged != null)
            {
                onStepLayoutChanged();
            }
        }
    }

	public List<Ins_IContentItemData> ContentDataList
	{
		get 
		{
			return m_contentDataList;
		}
	}

	public Ins_StepItemData StepItemData
	{
		get
		{
			return m_stepItemData;
		}
	}

    /// <summary>
    /// Slots with no layout of their own share the one static default, so edits to that object
    /// reach all such slots.
    /// </summary>
    public Ins_StepItem_LayoutData GetApplyingStepLayoutData()
    {
        if (StepItem_LayoutData != null)
        {
            return StepItem_LayoutData;
        }

        return Ins_StepItem_LayoutData.DefaultLayoutData;
    }

	public void NotifySlotDataChanged()
	{
		if (onDataChanged != null)
		{
			onDataChanged();
		}
	}

	public void ClearResizeBarIndex()
	{
		m_refResizebarIndex_Left	= -1;	
		m_refResizebarIndex_Right	= -1;
		m_refResizebarIndex_Top		= -1;
		m_refResizebarIndex_Bottom = -1;	
	}

	/// <summary>
	/// Looks only at the content list, so a slot that holds just a step layout still counts as
	/// empty.
	/// </summary>
	public bool IsEmptySlot
	{
		get
		{
			return m_contentDataList.Count == 0;
		}
	}

	public bool IsForStep
	{
		get
		{
			return StepItemData != null;
		}
	}

	public int RefResizebarIndex_Left
	{
		get
		{
			return m_refResizebarIndex_Left;
		}
		set
		{
			m_refResizebarIndex_Left = value;
		}
	}

	public int RefResizebarIndex_Right
	{
		get
		{
			return m_refResizebarIndex_Right;
		}
		set
		{
			m_refResizebarIndex_Right = value;
		}
	}

	public int RefResizebarIndex_Top
	{
		get
		{
			return m_refResizebarIndex_Top;
		}
		set
		{
			m_refResizebarIndex_Top = value;
		}
	}

	public int RefResizebarIndex_Bottom
	{
		get
		{
			return m_refResizebarIndex_Bottom;
		}
		set
		{
			m_refResizebarIndex_Bottom = value;
		}
	}

	/// <summary>
	/// The list and the kept step item are cleared, then refilled from the meta.
	/// </summary>
	public void InitWithMeta(Ins_PageDesign_SlotItemMeta slotMeta)
	{
		m_contentDataList.Clear();
		m_stepItemData = null;
		
		// Each item goes through AddContentData, which sets its parent and remembers a step item
		// again.
		foreach (var contentMeta in slotMeta.Contents.ContentsList)
		{
			AddContentData(contentMeta.ContentsItemData);
		}
	}

	private void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
	{
		// A missing or empty attribute leaves the index at its current value, which is -1 in a new
		// slot. Non-numeric text makes int.Parse throw.
		string resizebarIndexStr = xmlElement.GetAttribute("refResizeBarLeft");
		if (!string.IsNullOrEmpty(resizebarIndexStr))
			RefResizebarIndex_Left = int.Parse(resizebarIndexStr);
		resizebarIndexStr =xmlElement.GetAttribute("refResizeBarRight");
		if (!string.IsNullOrEmpty(resizebarIndexStr))
			RefResizebarIndex_Right = int.Parse(resizebarIndexStr);
		resizebarIndexStr = xmlElement.GetAttribute("refResizeBarTop");
		if (!string.IsNullOrEmpty(resizebarIndexStr))
			RefResizebarIndex_Top = int.Parse(resizebarIndexStr);
		resizebarIndexStr = xmlElement.GetAttribute("refResizeBarBottom");
		if (!string.IsNullOrEmpty(resizebarIndexStr))
			RefResizebarIndex_Bottom = int.Parse(resizebarIndexStr);

        // 슬롯 안에 들어있는 스텝 전용 레이아웃 저장 정보 읽기
        XmlNodeList stepLayoutElementList = xmlElement.SelectNodes("StepCompLayout");
        // The layout is read only when exactly one StepCompLayout child exists; zero or several
        // leave it null.
        if (stepLayoutElementList.Count == 1)
        {
            m_stepItem_LayoutData = new Ins_StepItem_LayoutData(stepLayoutElementList.Item(0) as XmlElement);
        }

		// 슬롯 내용물 읽기
		XmlNodeList childElements;

		// case 1. 스텝이면..
		childElements = xmlElement.SelectNodes("Step");
		// A step is read only if there is exactly one Step child. It is added before its own
		// InitWithXml runs, so its parent slot is already set while it parses.
		if (childElements.Count == 1)
		{
			Ins_StepItemData stepItemData = new Ins_StepItemData();
			AddContentData(stepItemData);
			stepItemData.ParentSlotItemData = this;
			stepItemData.InitWithXml(insData, childElements.Item(0) as XmlElement);
		}

		// case 2. 이미지면..
		childElements = xmlElement.SelectNodes("Image");
		// Items are added grouped by element kind (step, images, texts, arrows, size guides, color
		// guides, BOM), not in document order, so a write after a load emits them in that grouped
		// order.
		for (int i = 0; i < childElements.Count; ++i)
		{
			Ins_ImageItemData	imageItemData = new Ins_ImageItemData(insData, childElements.Item(i) as XmlElement);
			AddContentData(imageItemData);
			imageItemData.ParentSlotItemData = this;
		}

		// case 3. 텍스트면...
		childElements = xmlElement.SelectNodes("Text");
		for (int i = 0; i < childElements.Count; ++i)
		{
			Ins_TextItemData	textItemData = new Ins_TextItemData(insData, childElements.Item(i) as XmlElement);
			AddContentData(textItemData);
			textItemData.ParentSlotItemData = this;
		}
		// case 4. 화살표면..
		childElements = xmlElement.SelectNodes("Arrow");
		for (int i = 0; i < childElements.Count; ++i)
		{
			Ins_ArrowItemData	arrowItemData = new Ins_ArrowItemData(insData, childElements.Item(i) as XmlElement);
			AddContentData(arrowItemData);
			arrowItemData.ParentSlotItemData = this;
		}
		// case 5. Size Guide
		childElements = xmlElement.SelectNodes("SizeGuide");
		for (int i = 0; i < childElements.Count; ++i)
		{
			var sizeGuideData = new Ins_SizeGuideItemData();
			AddContentData(sizeGuideData);
			sizeGuideData.ParentSlotItemData = this;
			sizeGuideData.InitWithXml(insData, childElements.Item(i) as XmlElement);
		}
		// case 6. Color Guide
		childElements = xmlElement.SelectNodes("ColorGuide");
		for (int i = 0; i < childElements.Count; ++i)
		{
			var colorGuideData = new Ins_ColorGuideItemData();
			AddContentData(colorGuideData);
			colorGuideData.ParentSlotItemData = this;
			colorGuideData.InitWithXml(insData, childElements.Item(i) as XmlElement);
		}

		// case 7. BOM
		childElements = xmlElement.SelectNodes("BOM");
		for (int i = 0; i < childElements.Count; ++i)
		{
			Ins_BOMItemData	bomItemData = new Ins_BOMItemData(insData, childElements.Item(i) as XmlElement);
			AddContentData(bomItemData);
			bomItemData.ParentSlotItemData = this;
		}
	}

	public void	RemoveContentData(Ins_IContentItemData contentData)
	{
		m_contentDataList.Remove(contentData);
	}

	/// <summary>
	/// The item's parent is set to this slot even if another slot still lists it.
	/// </summary>
	public void AddContentData(Ins_IContentItemData contentData)
	{
		m_contentDataList.Add(contentData);
		contentData.ParentSlotItemData = this;

		// 스텝 아이템이면 별도로 속성을 가지고 있다가 데이터를 쓸 때 다시 넣어준다.
		if (contentData is Ins_StepItemData)
		{
			// Keeps the most recently added step item; an earlier one stays in the list but is no
			// longer returned by StepItemData.
			m_stepItemData = contentData as Ins_StepItemData;
		}

		// Adding any content marks the slot as no longer a user-made empty slot.
		m_userCreatedEmptySlot = false;
	}

	public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
	{
		// 슬롯 정보 먼저 추가
		XmlElement slotElement = xmlDoc.CreateElement("Slot");
		parentNode.AppendChild(slotElement);
		// Only non-negative indices are written, so an unbound edge (-1) is omitted and reads back
		// as -1.
		if (RefResizebarIndex_Left >= 0)
			slotElement.SetAttribute("refResizeBarLeft", string.Empty + RefResizebarIndex_Left);
		if (RefResizebarIndex_Right >= 0)
			slotElement.SetAttribute("refResizeBarRight", string.Empty + RefResizebarIndex_Right);
		if (RefResizebarIndex_Top >= 0)
			slotElement.SetAttribute("refResizeBarTop", string.Empty + RefResizebarIndex_Top);
		if (RefResizebarIndex_Bottom >= 0) 
			slotElement.SetAttribute("refResizeBarBottom", string.Empty + RefResizebarIndex_Bottom);

        // 스텝 컴포넌트 레이아웃 정보 저장
        if (m_stepItem_LayoutData != null)
        {
            m_stepItem_LayoutData.WriteToXml(xmlDoc, slotElement);
        }

        // The layout element is written before the content, and each content item appends its own
        // child element under the slot.
        for (int contIdx = 0; contIdx < ContentDataList.Count; ++contIdx)
		{
			ContentDataList[contIdx].WriteToXML(xmlDoc, slotElement);
		}
	}
}
