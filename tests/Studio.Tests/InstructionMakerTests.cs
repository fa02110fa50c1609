using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// Issue 26: the instruction maker's page view from its prefabs, its layout dialog and a read custom
// layout; the step editor viewport's right-click menu.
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

	[Fact]
	public void StepEditorViewportRightClickOpensTheEntriesItsHandlerCompares()
	{
		string[,] scene = StartScene.Rows("InstructionMakerScene");
		string path = "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport", row = null;
		for (int i = 0; i < scene.GetLength(0); i++)
			if (scene[i, 0] == path) row = scene[i, 1];
		// The row's popup settings, without the step editor's own views, which need a loaded model.
		string[,] view = { { path, row.Substring(0, row.IndexOf(" Ins_StepEditor_Viewport")) } };
		StartScene.Build(view);
		GameObject viewport = GameObject.Find("ViewportArea").transform.Find("Viewport").gameObject;
		try
		{
			TestWindows.CloseAll();
			UICamera.Click(viewport, 1);
			SBPopupListRoot root = viewport.GetComponent<SBPopupListRoot>();
			Assert.True(root.isOpen);
			Func<GameObject, string[]> texts = list => list.transform.Find("FlowLayout").GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();
			Assert.Subset(new HashSet<string>(texts(root.PopUpGO)), new HashSet<string> { "Move To", "Submodel", "Orientation", "Set as origin", "Reset origin" });
			SBMenuItem_Style4 submodel = root.PopUpGO.transform.Find("FlowLayout/SubModel").GetComponent<SBMenuItem_Style4>();
			Assert.Subset(new HashSet<string>(texts(Resources.Load<GameObject>(submodel.subPopUpListPreFabName))), new HashSet<string> { "View", "Create", "Release", "Unlink", "Link" });
			SBMenuItem_Style4 moveTo = root.PopUpGO.transform.Find("FlowLayout/Move To").GetComponent<SBMenuItem_Style4>();
			Assert.Contains("Step Before", texts(Resources.Load<GameObject>(moveTo.subPopUpListPreFabName)));
		}
		finally { Object.DestroyImmediate(viewport.transform.root.gameObject); }
	}
}
