using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// A size guide added to a page (Insert > Size Guide) is drawn by the slot's item prefab.
// The global style panels of the start's instruction maker scene take a user's clicks.
public class InstructionGuideTests
{
	[Fact]
	public void InsertedSizeGuideDrawsItsPartsWithTheirLengthMarkers()
	{
		string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(dir);
		string path = Path.Combine(dir, "guide.ldr");
		File.WriteAllText(path, "0 Guide\r\n0 Name: guide.ldr\r\n0 Author: tester\r\n1 4 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\r\n0 STEP\r\n");
		ModelLibrary.Instance.clearSubModelLibrary();
		LDrawFile file = null;
		LDrawFileLoader loader = new LDrawFileLoader();
		loader.set(path, f => file = f);
		loader.doWork();

		Ins_SizeGuideItemData data = new Ins_SizeGuideItemData(new List<LDrawPart> { file.SubModels[0].SubLDrawPartsList[0] });
		Ins_PageDesign_SlotItem slot = Resources.Load<GameObject>("InstructionMaker/SlotItem").GetComponent<Ins_PageDesign_SlotItem>();
		GameObject go = Object.Instantiate(slot.SizeGuideItemPrefab);
		try
		{
			Ins_PageDesign_SizeGuideItem item = go.GetComponent<Ins_PageDesign_SizeGuideItem>();
			// As the export draws it: no page view to select in; the style is the document's.
			item.IsForRendering = true;
			new Ins_SlotItemData(data).ParentInsData = new Ins_InsData();
			item.ItemMeta = new Ins_PageDesign_SizeGuideItemMeta(data);
			PlayerLoopHost.RunFrame();
			PlayerLoopHost.RunFrame();

			Assert.Equal(1, item.m_Container.transform.childCount);
			Transform part = item.m_Container.transform.GetChild(0);
			Assert.False(string.IsNullOrEmpty(part.Find("LengthIndicator/Label").GetComponent<UILabel>().text));
			// The layout after the markers has run: the guide has its place on the page.
			Assert.True(data.ContentRect.width > 0);
		}
		finally { Object.DestroyImmediate(go); }
	}

	// The model opened in page design, with its properties and left panels built from the scene; body
	// runs after a frame, given the file and the properties panel, and all of it is taken down after.
	static void InPageDesign(string model, System.Action<LDrawFile, Transform> body)
	{
		TestWindows.CloseAll();
		string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ldr");
		File.WriteAllText(path, model);
		LDrawFile file = ExportTests.Load(path, true);
		GameObject pageView = InstructionMakerTests.PageDesignOf(file);
		StartScene.Build("InstructionMakerScene", p => p == "UI Root/Camera_UI" || p.StartsWith("UI Root/InstructionMode/PageDesign/Properties") || p.StartsWith("UI Root/InstructionMode/PageDesign/LeftPanel"));
		Transform properties = Ins_PageDesign_Properties.current.transform;
		try
		{
			PlayerLoopHost.RunFrame(0.02f);
			body(file, properties);
		}
		finally { Object.DestroyImmediate(properties.root.gameObject); Object.DestroyImmediate(pageView); Ins_PageDesign_PageView.Current = null; File.Delete(path); }
	}

	[Fact]
	public void PartsListGlobalStyleSwitchedOffHidesThePartsListsAndItsWeightPopupSetsTheirWeight()
	{
		InPageDesign("0 FILE m.ldr\n1 4 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n1 1 0 -48 0 1 0 0 0 1 0 0 0 1 3023.dat\n0 STEP\n", (file, properties) =>
		{
			GameObject root = properties.root.gameObject;
			UICamera.Click(properties.Find("TabControl/m_tabButtonList1").gameObject);
			PlayerLoopHost.RunFrame(0.02f);
			Ins_PageDesign_GlobalStyle_PartList panel = root.GetComponentInChildren<Ins_PageDesign_GlobalStyle_PartList>();
			// The switch shows On; a click on it turns the parts lists off and shows Off.
			UICamera.Click(panel.m_Button_Visible_On.gameObject);
			PlayerLoopHost.RunFrame(0.02f);
			Assert.True(panel.m_Button_Visible_Off.gameObject.activeInHierarchy);
			Assert.False(panel.m_Button_Visible_On.gameObject.activeInHierarchy);
			Assert.All(file.InsData.PageDataList.SelectMany(p => p.SlotDataList), slot => Assert.False(slot.StepItemData.IsShow_PartList));
			// Its weight popup opens its list; the weight chosen there is the parts lists' style.
			UICamera.Click(panel.m_PopUpRoot_Weight.gameObject);
			UICamera.Click(panel.m_PopUpRoot_Weight.PopUpGO.transform.Find("FlowLayout/Bold").gameObject);
			Assert.Equal(FontStyle.Bold, file.InsData.StyleData.PartsListFontStyle);
			// The border field shows "2px"; the user types 5 in place of the 2 and leaves the field.
			UIInput thickness = panel.m_Input_Colors_Border;
			Assert.Equal("2px", thickness.value);
			UICamera.Click(thickness.gameObject);
			thickness.value = "5px";
			thickness.RemoveFocus();
			Assert.Equal(5, file.InsData.StyleData.PartsListBorderThickness);
		});
	}

	[Fact]
	public void ASelectedColourGuidesFieldsTakeTheThicknessTypedBesideItsPxSuffixAndASizeTypedAfterClearing()
	{
		InPageDesign("0 FILE m.ldr\n1 4 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n", (file, properties) =>
		{
			GameObject root = properties.root.gameObject;
			Ins_ColorGuideItemData guide = new Ins_ColorGuideItemData();
			guide.ParentSlotItemData = file.InsData.PageDataList[0].SlotDataList[0];
			Ins_PageDesign_PageView.Current.SetSelectedComponent(new Ins_PageDesign_ColorGuideItemMeta(guide), Ins_PageDesign_PageView.SelectingComponentT.ColorGuide);
			PlayerLoopHost.RunFrame(0.02f);
			// The field shows "2px"; the user types 5 in place of the 2 and leaves the field.
			UIInput thickness = root.GetComponentInChildren<Ins_PageDesign_Properties_ColorGuide>().m_Input_Colors_Border;
			Assert.Equal("2px", thickness.value);
			UICamera.Click(thickness.gameObject);
			thickness.value = "5px";
			thickness.RemoveFocus();
			Assert.Equal(5, guide.PartColorGuideBorderThickness);
			// The font size field cleared and a new size typed in it.
			TypeAfterClearing(root.GetComponentInChildren<Ins_PageDesign_Properties_ColorGuide>().m_Input_FontSize, "20");
			Assert.Equal(20, guide.PartColorGuideFontSize);
		});
	}

	// The user clicks the field, deletes its text, types the new text key by key and leaves it;
	// no change handler throws on the way.
	static void TypeAfterClearing(UIInput input, string text)
	{
		List<string> thrown = new List<string>();
		Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) thrown.Add(message); };
		Application.logMessageReceived += log;
		try
		{
			UICamera.Click(input.gameObject);
			input.value = "";
			foreach (char c in text) input.Insert(c.ToString());
			input.RemoveFocus();
		}
		finally { Application.logMessageReceived -= log; }
		Assert.Empty(thrown);
	}

	[Fact]
	public void FontSizeFieldsOfASelectedSizeGuideAndTheSubmodelPreviewStyleTakeASizeTypedAfterClearing()
	{
		InPageDesign("0 FILE m.ldr\n1 4 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n", (file, properties) =>
		{
			GameObject root = properties.root.gameObject;
			Ins_SizeGuideItemData guide = new Ins_SizeGuideItemData(new List<LDrawPart> { file.SubModels[0].SubLDrawPartsList[0] });
			guide.ParentSlotItemData = file.InsData.PageDataList[0].SlotDataList[0];
			Ins_PageDesign_PageView.Current.SetSelectedComponent(new Ins_PageDesign_SizeGuideItemMeta(guide), Ins_PageDesign_PageView.SelectingComponentT.SizeGuide);
			PlayerLoopHost.RunFrame(0.02f);
			Ins_PageDesign_Properties_SizeGuide panel = root.GetComponentInChildren<Ins_PageDesign_Properties_SizeGuide>();
			TypeAfterClearing(panel.m_Input_Size, "30");
			Assert.Equal(30, guide.PartSizeGuideFontSize);
			TypeAfterClearing(panel.m_Input_Length_Size, "12");
			Assert.Equal(12, guide.PartSizeGuideLengthFontSize);
			// The global style tab's submodel preview size.
			UICamera.Click(properties.Find("TabControl/m_tabButtonList1").gameObject);
			PlayerLoopHost.RunFrame(0.02f);
			TypeAfterClearing(root.GetComponentInChildren<Ins_PageDesign_GlobalStyle_SubmodelPreview>().m_Input_Size, "16");
			Assert.Equal(16, file.InsData.StyleData.SubModelPreviewFontSize);
		});
	}

	[Fact]
	public void ASubmodelPreviewStylePanelFollowsItsStepAgainWhenTheStepIsReselectedAfterAPreviewWithNoStep()
	{
		InPageDesign("0 FILE m.ldr\n1 4 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n", (file, properties) =>
		{
			GameObject root = properties.root.gameObject;
			Ins_PageDesign_PageView view = Ins_PageDesign_PageView.Current;
			Ins_PageDesign_StepItemMeta step = new Ins_PageDesign_StepItemMeta(file.InsData.PageDataList[0].SlotDataList[0].StepItemData);
			view.SetSelectedComponent(step, Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview);
			PlayerLoopHost.RunFrame(0.02f);
			// The step is dropped while the submodel preview stays selected, then the step is selected again.
			view.SelectingStepItemMeta = null;
			view.SetSelectedComponent(null, Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview);
			view.SetSelectedComponent(step, Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview);
			PlayerLoopHost.RunFrame(0.02f);
			Ins_PageDesign_StepProperties_SubModel_Style panel = root.GetComponentInChildren<Ins_PageDesign_StepProperties_SubModel_Style>();
			Assert.False(panel.m_Button_Revert.isEnabled);
			// The fill switched on the step's own style: the panel offers to revert it to the global one.
			UICamera.Click(panel.m_Button_Colors_Fill_CheckBox.gameObject);
			Assert.False(step.CachedStepItemData.IsSubModelPreviewUseGlobalStyle);
			Assert.True(panel.m_Button_Revert.isEnabled);
		});
	}
}
