/*
 * Contracts for instruction content items that load from and write to XML under a parent slot,
 * their page-design views, and step-editor part rows.
 */
using System.Xml;
using UnityEngine;

public interface Ins_IContentItemData
{
	void InitWithXml( Ins_InsData insData, XmlElement xmlElement );
	void WriteToXML( XmlDocument xmlDoc, XmlNode parentNode );
	Ins_SlotItemData ParentSlotItemData { get; set; }
}

public interface Ins_IPageDesign_ContentItemMeta
{
	Ins_IContentItemData ContentsItemData { get; set; }
	Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }
	void Destroy();
}

public interface Ins_IStepEditor_PartItem
{
	Transform Transform { get; }
	Ins_StepEditor_PartItemMeta PartItemMeta { get; set; }
	Ins_StepEditor_StepCardItem ParentStepItem { get; set; }
	bool IsNeedUpdate { set; }
	bool UpdateAll();
}
