/*
 * Keeps one slot's content metas in a list, builds the meta class that matches each kind of
 * content data, and links every added meta to this collection's parent slot. Adding a step meta
 * marks the collection as holding a step and remembers that meta. Removing content only takes it
 * out of the list and leaves IsForStep and StepMeta unchanged.
 */
using System.Collections.Generic;

public class Ins_PageDesign_ContentMetas {

	public Ins_PageDesign_ContentMetas() {
        ContentsList = new List<Ins_IPageDesign_ContentItemMeta>();
	}

    /// <summary>
    /// Gets or sets parent meta.
    /// </summary>
    /// <value>The parent meta.</value>
    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

    /// <summary>
    /// Gets or sets contents list.
    /// </summary>
    /// <value>The contents list.</value>
	public List<Ins_IPageDesign_ContentItemMeta> ContentsList { get; set; }

    public void RemoveContent(Ins_IPageDesign_ContentItemMeta contentMeta) {
        ContentsList.Remove(contentMeta);
    }
    public bool IsForStep { get; set; }
    public Ins_PageDesign_StepItemMeta StepMeta { get; set; }

    public Ins_IPageDesign_ContentItemMeta AddContent(Ins_IContentItemData contentData) {
        Ins_IPageDesign_ContentItemMeta meta = null;

        // Each check tests the runtime type of contentData, so the first listed type it is, or
        // derives from, decides which meta class is built.
        if (contentData is Ins_StepItemData) {
            meta = new Ins_PageDesign_StepItemMeta(contentData as Ins_StepItemData);
        } else if (contentData is Ins_ImageItemData) {
            meta = new Ins_PageDesign_ImageItemMeta(contentData as Ins_ImageItemData);
        } else if (contentData is Ins_TextItemData) {
            meta = new Ins_PageDesign_TextItemMeta(contentData as Ins_TextItemData);
        } else if (contentData is Ins_ArrowItemData) {
            meta = new Ins_PageDesign_ArrowItemMeta(contentData as Ins_ArrowItemData);
        } else if (contentData is Ins_SizeGuideItemData) {
            meta = new Ins_PageDesign_SizeGuideItemMeta(contentData as Ins_SizeGuideItemData);
        } else if (contentData is Ins_ColorGuideItemData) {
            meta = new Ins_PageDesign_ColorGuideItemMeta(contentData as Ins_ColorGuideItemData);
        } else if (contentData is Ins_BOMItemData) {
            meta = new Ins_PageDesign_BOMItemMeta(contentData as Ins_BOMItemData);
        }
        // Because meta is typed as the meta interface, this call goes to the other overload and
        // does not recurse.
        AddContent(meta);
        return meta;
    }
    /// <summary>
    /// Add Content
    /// </summary>
    /// <param name="meta"></param>
    public void AddContent(Ins_IPageDesign_ContentItemMeta meta) {
        ContentsList.Add(meta);
        // The parent is copied when the meta is added, so setting ParentSlotMeta on this
        // collection later does not reach metas already in the list.
        meta.ParentSlotMeta = ParentSlotMeta;

        // If several step metas are added, StepMeta ends up as the last one.
        if (meta is Ins_PageDesign_StepItemMeta) {
            IsForStep = true;
            StepMeta = meta as Ins_PageDesign_StepItemMeta;
        }
    }
}
