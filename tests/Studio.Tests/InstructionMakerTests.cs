using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// The instruction maker's page view from its prefabs, its layout dialog and a read custom
// layout; the step editor viewport's right-click menu.
// Exit, Return to Build Mode, a custom layout's page count, the page panel and the global style.
// The settings of the session reach the instruction maker.
// The Exit button, the guide selection dialogs' check boxes, the colour picker with image.
// The Select button; the scene's UI camera gives the pointer's place, so a page card's more
// menu takes a click; a page item's drag moves it.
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
			Assert.NotNull(viewport.GetComponent<Collider>());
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

	// Three steps, the third placing two submodels of a step each: five steps, a page each.
	static LDrawFile OpenHouse()
	{
		return OpenMpd("0 FILE h.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n1 4 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n" +
			"1 16 0 -48 0 1 0 0 0 1 0 0 0 1 r1.ldr\n1 16 0 -48 40 1 0 0 0 1 0 0 0 1 r2.ldr\n0 STEP\n0 NOFILE\n" +
			"0 FILE r1.ldr\n1 1 0 0 0 1 0 0 0 1 0 0 0 1 3004.dat\n0 NOFILE\n0 FILE r2.ldr\n1 14 0 0 0 1 0 0 0 1 0 0 0 1 3023.dat\n0 NOFILE\n");
	}

	// The model text written to an .mpd file and opened, as the program opens a file.
	static LDrawFile OpenMpd(string model)
	{
		string path = Path.Combine(Path.GetTempPath(), "model-" + Guid.NewGuid().ToString("N") + ".mpd");
		File.WriteAllText(path, model);
		LDrawFile file = ExportTests.Load(path, false);
		File.Delete(path);
		BelleMex.Instance.openModelByLDrawFile(file);
		return file;
	}

	// The file's instructions, and an inactive page view (Ins_PageDesign_PageView.Current) to show them.
	internal static GameObject PageDesignOf(LDrawFile file)
	{
		file.InsData = new Ins_InsData();
		file.InsData.InitWithLDrawFile(file);
		Ins_StepItemDataManager.Instance.Rebuild(file, null);
		GameObject pageView = new GameObject("PageView");
		pageView.SetActive(false);
		Ins_PageDesign_PageView.Current = pageView.AddComponent<Ins_PageDesign_PageView>();
		return pageView;
	}

	[Fact]
	public void ExitStartsTheProgramsExitRoutineWithoutAPromptOfItsOwn()
	{
		GameObject go = new GameObject("InstructionMaker");
		go.SetActive(false);
		Ins_GameWorldForRenderStepPreview.Current = go.AddComponent<Ins_GameWorldForRenderStepPreview>();
		try
		{
			go.AddComponent<Ins_MenuHandler>().handleMenuSelection("Exit");
			Assert.True(Ins_GameWorldForRenderStepPreview.Current.IsOnExitRoutine);
			Assert.Null(Object.FindObjectOfType<YesNoWindow>());
		}
		finally { Ins_GameWorldForRenderStepPreview.Current = null; Object.DestroyImmediate(go); }
	}

	[Fact]
	public void ReturnToBuildModeShowsTheMainModel()
	{
		LDrawFile file = OpenHouse();
		// A step preview of page design rendered the second submodel last.
		file.ActiveModel = file.SubModels[2];
		GameObject go = new GameObject("InstructionMaker");
		try
		{
			go.AddComponent<Ins_MenuHandler>().handleMenuSelection("Return to Build Mode");
			Assert.Same(file.SubModels[0], file.ActiveModel);
		}
		finally { Object.DestroyImmediate(go); }
	}

	[Fact]
	public void AFileOpenedInTheSessionStaysRecentInTheInstructionMaker()
	{
		string path = "/models/opened-" + Guid.NewGuid().ToString("N") + ".io";
		Preferences.Instance.RecentlyOpenedModels.addModel(path, false);
		GameObject go = new GameObject("MenuHandler");
		go.SetActive(false);
		try
		{
			go.AddComponent<MenuHandler>().HandleInstMaker2();
			// The instruction maker's Awake reads every setting again.
			Preferences.Instance.LoadAll();
			Assert.Contains(path, Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList);
		}
		finally { Object.DestroyImmediate(go); }
	}

	[Fact]
	public void ACustomLayoutOfTwoSlotsTakesTwoStepsAndTheOthersFlowOn()
	{
		LDrawFile file = OpenHouse();
		file.InsData = new Ins_InsData();
		file.InsData.InitWithLDrawFile(file);
		Ins_StepItemDataManager.Instance.Rebuild(file, null);
		InstructionMakerPref pref = Preferences.Instance.InstructionMakerPref;
		string id = pref.AddCustomLayout("Two", new List<Vector4> { new Vector4(-1, 0, -1, -1), new Vector4(0, -1, -1, -1) });
		try
		{
			List<Ins_PageItemData> pages = file.InsData.PageDataList;
			BelleMexWrapper.Instance.Ins_PageDesign_PageItem_ApplyTemplate(new List<Ins_PageItemData> { pages[1] }, Ins_PageDesign_TemplateT.Custom, id, Color.white, true, false);
			Assert.Equal(new[] { 1, 2, 1, 1 }, file.InsData.PageDataList.ConvertAll(p => p.GetNumSlotsNonEmpty));
			// The last two steps as if added to the model since: they go on in pages of the layout.
			file.InsData.PageDataList.RemoveRange(2, 2);
			file.InsData.UpdateFromLDrawStep(file);
			Assert.Equal(new[] { "1 ", "2 " + id, "2 " + id }, file.InsData.PageDataList.ConvertAll(p => p.GetNumSlotsNonEmpty + " " + p.CustomLayoutId));
			// With the layout deleted, the steps added since are laid out again.
			pref.RemoveCustomLayout(id);
			file.InsData.PageDataList.RemoveRange(2, 1);
			file.InsData.UpdateFromLDrawStep(file);
			Assert.Equal(5, file.InsData.PageDataList.Sum(p => p.GetNumSlotsNonEmpty));
		}
		finally { pref.RemoveCustomLayout(id); }
	}

	// A page of six slots holding one step takes the two steps added since before the next page,
	// and keeps its other slots empty.
	[Fact]
	public void StepsAddedBeforeAPageFillFewerSlotsThanTheLayoutLeavesEmpty()
	{
		LDrawFile file = OpenHouse();
		GameObject pageView = PageDesignOf(file);
		try
		{
			List<Ins_PageItemData> pages = file.InsData.PageDataList;
			BelleMexWrapper.Instance.Ins_PageDesign_PageItem_ApplyTemplate(new List<Ins_PageItemData> { pages[0] }, Ins_PageDesign_TemplateT.TwoByThree, "", Color.white, false, false);
			file.InsData.PageDataList.RemoveRange(1, 2);
			file.InsData.UpdateFromLDrawStep(file);
			Assert.Equal(new[] { 3, 1, 1 }, file.InsData.PageDataList.ConvertAll(p => p.GetNumSlotsNonEmpty));
		}
		finally { Object.DestroyImmediate(pageView); Ins_PageDesign_PageView.Current = null; }
	}

	// A submodel's step alone on its page, its sub-submodel's step the third slot of the page
	// before: the callout starts at that third slot.
	[Fact]
	public void ASubmodelsCalloutStartsAtItsNestedStepOnAnEarlierPageOfMoreSlots()
	{
		LDrawFile file = OpenMpd("0 FILE m.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n1 4 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n" +
			"1 16 0 -48 0 1 0 0 0 1 0 0 0 1 s.ldr\n0 STEP\n0 NOFILE\n0 FILE s.ldr\n1 16 0 0 0 1 0 0 0 1 0 0 0 1 t.ldr\n0 STEP\n0 NOFILE\n" +
			"0 FILE t.ldr\n1 1 0 0 0 1 0 0 0 1 0 0 0 1 3004.dat\n0 NOFILE\n");
		GameObject pageView = PageDesignOf(file);
		try
		{
			// Pages [main, main, t] [s] [main].
			List<Ins_PageItemData> pages = file.InsData.PageDataList;
			BelleMexWrapper.Instance.Ins_PageDesign_PageItem_ApplyTemplate(pages.GetRange(0, 3), Ins_PageDesign_TemplateT.TwoByThree, "", Color.white, false, false);
			Ins_StepItemData sStep = file.InsData.PageDataList[1].SlotDataList[0].StepItemData;
			Ins_SerializedLDrawStep root;
			int page, slot;
			file.InsData.SimulateConvertSubmodelStepsToCallout(sStep, out root, out page, out slot);
			Assert.Equal((0, 2), (page, slot));
			Assert.Equal(2, file.InsData.ConvertSubmodelStepsToCallout(root, page, slot).GetCalloutSteps().Count);
		}
		finally { Object.DestroyImmediate(pageView); Ins_PageDesign_PageView.Current = null; }
	}

	[Fact]
	public void ThePagePanelLeavesTheShownPageInTheGlobalStyle()
	{
		GameObject pageView = new GameObject("PageView");
		pageView.SetActive(false);
		Ins_PageDesign_PageView.Current = pageView.AddComponent<Ins_PageDesign_PageView>();
		StartScene.Build("InstructionMakerScene", path => path.StartsWith("UI Root/InstructionMode/PageDesign/Properties"));
		GameObject root = Ins_PageDesign_Properties.current.transform.root.gameObject;
		try
		{
			PlayerLoopHost.RunFrame(0.02f);
			// The page design shows its first page.
			Ins_PageItemData page = new Ins_PageItemData(new Ins_InsData(), new Ins_SlotItemData());
			Ins_PageDesign_PageView.Current.CurrentPageMeta = new Ins_PageDesign_PageItemMeta(page);
			Assert.Equal("0", root.GetComponentInChildren<Ins_PageDesign_Properties_Page>().m_Input_SlotSpacingX.value);
			Assert.True(page.IsUseGlobalStyle);
		}
		finally { Object.DestroyImmediate(root); Object.DestroyImmediate(pageView); Ins_PageDesign_PageView.Current = null; }
	}

	// The global style's Save keeps an edited style whose name is not yet stored here, as one read
	// with a model made elsewhere.
	[Fact]
	public void TheGlobalStylesSaveStoresAStyleUnderANameNotYetStored()
	{
		TestWindows.CloseAll();
		string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ldr");
		File.WriteAllText(path, "0 FILE m.ldr\n1 4 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n");
		LDrawFile file = ExportTests.Load(path, true);
		GameObject pageView = PageDesignOf(file);
		string name = "Shared " + Guid.NewGuid().ToString("N");
		file.InsData.StyleData.Name = name;
		file.InsData.StyleData.IsModified = true;
		StartScene.Build("InstructionMakerScene", path => path == "UI Root/Camera_UI" || path.StartsWith("UI Root/InstructionMode/PageDesign/Properties"));
		GameObject root = Ins_PageDesign_Properties.current.transform.root.gameObject;
		InstructionMakerPref pref = Preferences.Instance.InstructionMakerPref;
		try
		{
			PlayerLoopHost.RunFrame(0.02f);
			UICamera.Click(Ins_PageDesign_Properties.current.transform.Find("TabControl/m_tabButtonList1").gameObject);
			PlayerLoopHost.RunFrame(0.02f);
			UICamera.Click(root.GetComponentInChildren<Ins_PageDesign_GlobalStyle>().m_Button_StyleSave.gameObject);
			Assert.True(pref.IsExistCustomStyleName(name));
		}
		finally { if (pref.GetCustomStyleId(name) != null) pref.RemoveCustomStyle(pref.GetCustomStyleId(name)); Object.DestroyImmediate(root); Object.DestroyImmediate(pageView); Ins_PageDesign_PageView.Current = null; File.Delete(path); }
	}

	// The Exit button starts the program's exit routine, which asks about modified models and quits.
	[Fact]
	public void TheExitButtonStartsTheProgramsExit()
	{
		StartScene.Build("InstructionMakerScene", path => path.StartsWith("UI Root/Menu"));
		GameObject menu = GameObject.Find("Menu");
		GameObject world = new GameObject("InstructionMaker");
		world.SetActive(false);
		Ins_GameWorldForRenderStepPreview.Current = world.AddComponent<Ins_GameWorldForRenderStepPreview>();
		try
		{
			PlayerLoopHost.RunFrame(0.02f);
			UICamera.Click(menu.GetComponent<Ins_MainMenu>().button_Exit.gameObject);
			Assert.True(Ins_GameWorldForRenderStepPreview.Current.IsOnExitRoutine);
		}
		finally { Ins_GameWorldForRenderStepPreview.Current = null; Object.DestroyImmediate(world); Object.DestroyImmediate(menu.transform.root.gameObject); }
	}

	// The Select button picks the Select tool, and its list the selection mode.
	[Fact]
	public void TheSelectButtonPicksTheToolAndItsListTheSelectionMode()
	{
		StartScene.Build("InstructionMakerScene", path => path.StartsWith("UI Root/Menu") || path == "UI Root/Camera_UI");
		GameObject menu = GameObject.Find("Menu");
		BelleMexConfig config = Preferences.Instance.BelleMexConfig;
		SelectionModeType mode = config.SelectionMode;
		try
		{
			PlayerLoopHost.RunFrame(0.02f);
			config.ToolMode = ToolModeT.Hinge;
			GameObject button = menu.GetComponent<Ins_MainMenu>().button_Select.gameObject;
			UICamera.Click(button);
			Assert.Equal(ToolModeT.Select, config.ToolMode);
			PlayerLoopHost.RunFrame(0.02f);
			UICamera.Click(button.GetComponent<SBPopupListRoot>().PopUpGO.transform.Find("FlowLayout/By Type and Color").gameObject);
			Assert.Equal(SelectionModeType.ColorNType, config.SelectionMode);
		}
		finally { config.SelectionMode = mode; Object.DestroyImmediate(menu.transform.root.gameObject); }
	}

	[Fact]
	public void TheGuideDialogsCheckBoxesTakeAClickAndOKGivesTheirParts()
	{
		LDrawFile file = OpenHouse();
		GameObject pageView = PageDesignOf(file);
		Ins_PageDesign_PageView.Current.CurrentPageMeta = new Ins_PageDesign_PageItemMeta(file.InsData.PageDataList[0]);
		Ins_PageDesign_SizeGuideSelectionDialog sizes = Ins_PageDesign_SizeGuideSelectionDialog.Instantiate();
		Ins_PageDesign_ColorGuideSelectionDialog colours = Ins_PageDesign_ColorGuideSelectionDialog.Instantiate();
		List<LDrawPart> parts = null;
		List<ColorGuidePartInfo> infos = null;
		sizes.onClose = list => parts = list;
		colours.onClose = list => infos = list;
		try
		{
			foreach (Component dialog in new Component[] { sizes, colours })
			{
				GameObject box = dialog.GetComponentInChildren<UIToggle>().gameObject;
				Assert.NotNull(box.GetComponent<Collider>());
				UICamera.Click(box);
			}
			UICamera.Click(sizes.okButton.gameObject);
			UICamera.Click(colours.okButton.gameObject);
			Assert.Equal("3001.dat", Assert.Single(parts).PartName);
			Assert.Equal("3001.dat", Assert.Single(infos).partName);
		}
		finally { Object.DestroyImmediate(pageView); Ins_PageDesign_PageView.Current = null; }
	}

	[Fact]
	public void TheColourPickerWithImageTakesATypedAlpha()
	{
		GameObject tile = new GameObject("Tile");
		Ins_ColorPickerWithImageDialog dialog = Ins_ColorPickerWithImageDialog.Instantiate(tile.AddComponent<UIWidget>(), Color.red, "");
		Color picked = Color.clear;
		dialog.onColorChange = color => picked = color;
		try
		{
			PlayerLoopHost.RunFrame(0.02f);
			UIInput alpha = dialog.ColorPicker.InputFieldAlpha;
			UICamera.Click(alpha.gameObject);
			alpha.value = "50";
			alpha.Submit();
			Assert.Equal(new Color(1f, 0f, 0f, 0.5f), picked);
		}
		finally { Object.DestroyImmediate(dialog.gameObject); Object.DestroyImmediate(tile); }
	}

	[Fact]
	public void APageCardsInsertAfterTakesAClickWithThePointerOnIt()
	{
		InOwnDomain("PageCard", InsertAfter);
	}

	// The test body in an application domain of its own, for a scene of its own.
	static void InOwnDomain(string name, CrossAppDomainDelegate body)
	{
		AppDomain domain = AppDomain.CreateDomain(name, null, AppDomain.CurrentDomain.SetupInformation);
		try { domain.DoCallBack(body); }
		finally { AppDomain.Unload(domain); }
	}

	// The instruction maker's scene as start/Program.cs builds it, on the model that open opens, in page design.
	internal static void OpenPageDesign(Action open)
	{
		string[,] rows = StartScene.Rows("InstructionMakerScene");
		UnityEngine.SceneManagement.SceneManager.RegisterScene("InstructionMaker", () => StartScene.Build(rows));
		StartScene.Load("Main");
		EmptyModelScene.Frames(30);
		open();
		MenuHandler.Current.HandleInstMaker2();
		PlayerLoopHost.LoadRequestedScene();
		EmptyModelScene.Frames(30);
		InstructionModeUIManager.Current.Mode = InstructionModeUIManager.ModeT.PageDesign;
		EmptyModelScene.Frames(10);
	}

	static void InsertAfter()
	{
		OpenPageDesign(() => OpenHouse());
		Ins_PageDesign_PageCardList list = Ins_PageDesign_PageCardList.Current;
		Ins_PageDesign_PageCardItem[] cards = list.GetComponentsInChildren<Ins_PageDesign_PageCardItem>();
		// The last card shown: the first one's menu holds the origin, which a perspective camera gives for any pointer.
		Ins_PageDesign_PageCardItem card = cards.Last();
		Ins_PageDesign_PageItemMeta page = card.ItemMeta.PageItemMeta;
		Assert.Equal(5, list.GetTotalNumPages());
		// Each card shows its page's number in its own label, not in its delete button's.
		Assert.Equal(new[] { "1", "2", "3", "4", "5" }, cards.Select(c => c.m_pageNumber.text));
		Assert.All(cards, c => Assert.Equal("", c.m_deleteButton.transform.Find("Label").GetComponent<UILabel>().text));
		// The pointer is on each button it clicks: the menu stays open for a click inside it.
		foreach (SBButton button in new[] { card.m_moreButton, card.m_insertAfterButton })
		{
			Input.SetMousePosition(UICamera.list[0].cachedCamera.WorldToScreenPoint(button.transform.position));
			UICamera.Click(button.gameObject);
			EmptyModelScene.Frames(2);
		}
		Assert.Equal(6, list.GetTotalNumPages());
		Assert.True(list.m_pageCardMetaList[list.GetPageIndex(page) + 1].PageItemMeta.IsEmptyPage());
	}

	// The add-page button adds a page to a document with no pages and no current card.
	[Fact]
	public void TheAddPageButtonAddsAPageToADocumentWithNone()
	{
		InOwnDomain("NoPages", AddPageToNone);
	}

	static void AddPageToNone()
	{
		LDrawFile file = null;
		OpenPageDesign(() => file = OpenHouse());
		Ins_PageDesign_PageCardList list = Ins_PageDesign_PageCardList.Current;
		// No pages, and no current card, as a change of model leaves the list until it is rebuilt.
		file.InsData.PageDataList.Clear();
		list.UpdatePageMetaList();
		list.ActiveModel = null;
		UICamera.Click(Object.FindObjectOfType<Ins_PageDesign_LeftPanel_Menu>().m_Button_newPages.gameObject);
		Assert.Equal(1, list.GetTotalNumPages());
		Assert.True(list.PageItemMetaList[0].IsEmptyPage());
	}

	// A text item follows the pointer that drags it: the page fits the page view at scale 1, its
	// items are on the page, and the pointer's place is taken back into the page's space. A step's
	// picture dragged keeps its move (the render camera is orthographic); so does an arrow's point.
	[Fact]
	public void APageItemFollowsThePointerThatDragsIt()
	{
		InOwnDomain("PageItem", DragText);
	}

	// A text item's typed text left for a field of the properties panel is kept, and the field keeps the
	// keyboard: the recorded text does not take the item back into editing.
	[Fact]
	public void ATextItemLeftForAPropertiesFieldStaysOutOfEditing()
	{
		InOwnDomain("TextItem", LeaveText);
	}

	static void LeaveText()
	{
		OpenPageDesign(() => OpenHouse());
		Ins_PageDesign_PageView.Current.AddTextToSelectingSlot(null);
		EmptyModelScene.Frames(5);
		Ins_PageDesign_TextItem text = Ins_PageDesign_PageView.Current.GetComponentInChildren<Ins_PageDesign_TextItem>();
		// A click on the selected box starts typing in it.
		UICamera.Click(text.m_Rect.gameObject);
		Assert.True(text.m_Input.isSelected);
		UIInput.selection.Insert("Hello");
		Ins_PageDesign_Properties_Text panel = Ins_PageDesign_Properties.current.GetComponentInChildren<Ins_PageDesign_Properties_Text>();
		UICamera.Click(panel.m_Input_Size.gameObject);
		EmptyModelScene.Frames(5);
		Assert.Equal("Hello", text.ItemMeta.ItemData.TextValue);
		Assert.True(panel.m_Input_Size.isSelected);
	}

	static void Drag(GameObject go)
	{
		Vector2 at = UICamera.list[0].cachedCamera.WorldToScreenPoint(go.transform.position);
		UICamera.Press(go);
		// The first move starts the drag; the item then goes with the pointer.
		foreach (Vector2 pos in new[] { at + new Vector2(-10, 0), at + new Vector2(-110, -70) })
		{
			Input.SetMousePosition(pos);
			UICamera.MoveMouse(go, pos);
			EmptyModelScene.Frames(1);
		}
		UICamera.Release(go);
		EmptyModelScene.Frames(2);
	}

	static void DragText()
	{
		OpenPageDesign(() => OpenHouse());
		Ins_PageDesign_StepItem_StepPreview preview = Ins_PageDesign_PageView.Current.GetComponentInChildren<Ins_PageDesign_StepItem_StepPreview>();
		Drag(preview.gameObject);
		Assert.NotEqual(Vector3.zero, preview.StepItemMeta.CachedStepItemData.TargetPosOffset);
		Ins_PageDesign_PageView.Current.AddTextToSelectingSlot(null);
		EmptyModelScene.Frames(5);
		GameObject rect = Ins_PageDesign_PageView.Current.GetComponentInChildren<Ins_PageDesign_TextItem>().m_Rect.gameObject;
		Vector3 from = rect.transform.localPosition;
		Drag(rect);
		Vector3 moved = rect.transform.localPosition - from;
		Assert.Equal((-100, -70), (Mathf.RoundToInt(moved.x), Mathf.RoundToInt(moved.y)));
		// An arrow's end point goes with the pointer that drags its handle.
		Ins_PageDesign_PageView.Current.AddArrowToSelectingSlot(null);
		EmptyModelScene.Frames(5);
		Ins_PageDesign_ArrowItem arrow = Ins_PageDesign_PageView.Current.GetComponentInChildren<Ins_PageDesign_ArrowItem>();
		Drag(arrow.m_EndSegment.m_EventListener_Controller2.gameObject);
		Vector2 end = arrow.ItemMeta.ItemData.PointList[1];
		Assert.Equal((-10, -120), (Mathf.RoundToInt(end.x), Mathf.RoundToInt(end.y)));
	}
}
