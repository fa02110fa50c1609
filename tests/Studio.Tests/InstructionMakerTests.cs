using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;
using Xunit;

// Issue 26: the instruction maker's page view from its prefabs, its layout dialog and a read custom
// layout.
public class InstructionMakerTests
{
	[Fact]
	public void PageItemDrawsItsSlotsIntoItsOwnContainers()
	{
		GameObject go = Object.Instantiate(Resources.Load<GameObject>("InstructionMaker/PageItem"));
		try
		{
			Ins_PageDesign_PageItem page = go.GetComponent<Ins_PageDesign_PageItem>();
			// Not the page's own widget, which a full redraw would empty.
			Assert.NotSame(go, page.m_slotContainer.gameObject);
			Assert.NotSame(page.m_slotContainer, page.m_resizeBarContainer);
			Ins_PageDesign_SlotItem slot = page.SlotPrefab.GetComponent<Ins_PageDesign_SlotItem>();
			Assert.NotNull(slot.StepItemPrefab.GetComponent<Ins_PageDesign_StepItem>());
			Assert.NotNull(page.ResizeBarPrefab.GetComponent<Resizebar>());
			Assert.NotNull(go.transform.Find("StackedEffects/2").GetComponent<UISprite>());
		}
		finally { Object.DestroyImmediate(go); }
	}

	[Fact]
	public void LayoutDialogOffersOnlyLayoutsThePagesAccept()
	{
		Ins_PageDesign_PageLayoutDialog dialog = Ins_PageDesign_PageLayoutDialog.Instantiate(Ins_PageDesign_TemplateT.OneByOne, "");
		try
		{
			Assert.NotEmpty(dialog.layoutPopup.subDatas);
			foreach (KeyValuePair<Ins_PageDesign_TemplateT, string> layout in dialog.layoutPopup.subDatas)
				Assert.True(layout.Key.NumSubItems(layout.Value) > 0, layout.Key + " has no slot");
		}
		finally { Object.DestroyImmediate(dialog.gameObject); }
	}

	[Fact]
	public void ReadCustomLayoutKeepsItsBarsAndSlotRefs()
	{
		// Two slots either side of one vertical bar, written and read back as a layout file is.
		Ins_CustomLayoutData layout = new Ins_CustomLayoutData("id1", "halves", new List<Vector4> { new Vector4(-1, 0, -1, -1), new Vector4(0, -1, -1, -1) });
		layout.resizeBars.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.5f));
		XmlDocument doc = new XmlDocument();
		layout.WriteToXML(doc, doc);

		Ins_CustomLayoutData read = new Ins_CustomLayoutData(Encoding.UTF8.GetBytes(doc.OuterXml));
		Assert.Equal(2, read.rectRefs.Count);
		Assert.Equal(new Vector4(0, -1, -1, -1), read.rectRefs[1]);
		Ins_PageItemData_ResizeBar bar = Assert.Single(read.resizeBars);
		Assert.True(bar.isVertical);
		Assert.Equal(0.5f, bar.offset);
	}
}
