using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The page design's properties panel as the start's instruction maker scene gives it (its rows of
// start/Program.cs), with a page view that has a text item selected; and in the whole scene, a page's
// panel as a user works it and a click on the page that leaves a selected item.
public class PagePropertiesTests : IDisposable
{
	GameObject m_uiRoot, m_pageView;

	public void Dispose()
	{
		if (m_uiRoot != null)
			UnityEngine.Object.DestroyImmediate(m_uiRoot);
		if (m_pageView != null)
			UnityEngine.Object.DestroyImmediate(m_pageView);
		Ins_PageDesign_PageView.Current = null;
	}

	[Fact]
	public void ASelectedTextItemShowsItsSettingsInTheTextTab()
	{
		string[,] scene = StartScene.Rows("InstructionMakerScene");
		List<int> rows = new List<int>();
		for (int i = 0; i < scene.GetLength(0); i++)
			if (scene[i, 0].StartsWith("UI Root/InstructionMode/PageDesign/Properties")) rows.Add(i);
		string[,] view = new string[rows.Count, 2];
		for (int i = 0; i < rows.Count; i++)
		{
			view[i, 0] = scene[rows[i], 0];
			view[i, 1] = scene[rows[i], 1];
		}
		StartScene.Build(view);
		Ins_PageDesign_Properties properties = Ins_PageDesign_Properties.current;
		m_uiRoot = properties.transform.root.gameObject;
		m_pageView = new GameObject("PageView");
		m_pageView.SetActive(false);
		Ins_PageDesign_PageView.Current = m_pageView.AddComponent<Ins_PageDesign_PageView>();
		PlayerLoopHost.RunFrame(0.02f);
		Ins_TextItemData text = new Ins_TextItemData();
		text.FontSize = 22;

		Ins_PageDesign_PageView.Current.SetSelectedComponent(new Ins_PageDesign_TextItemMeta(text));
		PlayerLoopHost.RunFrame(0.02f);

		Ins_PageDesign_Properties_Text panel = properties.GetComponentInChildren<Ins_PageDesign_Properties_Text>();
		Assert.NotNull(panel);
		Assert.Equal("22", panel.m_Input_Size.value);
		Assert.Equal("Arial", panel.m_PopUpRoot_Typeface.valueLabel.text);
		Assert.Null(properties.GetComponentInChildren<Ins_PageDesign_Properties_Page>());
	}

	// A page's text item holds several lines: Return there adds a new line (one-line fields submit).
	[Fact]
	public void ReturnInAPagesTextItemAddsANewLine()
	{
		GameObject item = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("InstructionMaker/TextItem"));
		try
		{
			UIInput input = item.GetComponentInChildren<UIInput>();
			UICamera.Click(input.gameObject);
			UIInput.selection.Insert("line one");
			UICamera.Key(KeyCode.Return);
			UIInput.selection.Insert("line two");
			Assert.Equal("line one\nline two", input.value);
		}
		finally { UnityEngine.Object.DestroyImmediate(item); }
	}

	// The page design of a model of one brick, as the instruction maker opens it.
	static void OpenOneBrickInPageDesign()
	{
		InstructionMakerTests.OpenPageDesign(() => {
			string path = System.IO.Path.GetTempFileName() + ".mpd";
			System.IO.File.WriteAllText(path, "0 FILE h.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n0 NOFILE\n");
			ExportTests.Load(path, true);
			System.IO.File.Delete(path);
		});
	}

	// The test runs in an application domain of its own.
	static void InOwnDomain(CrossAppDomainDelegate test)
	{
		AppDomain domain = AppDomain.CreateDomain("PageProperties", null, AppDomain.CurrentDomain.SetupInformation);
		try { domain.DoCallBack(test); }
		finally { AppDomain.Unload(domain); }
	}

	[Fact]
	public void ThePagePanelsFillAndBorderRadiusChangeThePageAndAStepNumbersPanelItsSize()
	{
		InOwnDomain(FillAndRadius);
	}

	static void FillAndRadius()
	{
		OpenOneBrickInPageDesign();
		Ins_PageItemData page = Ins_PageDesign_PageView.Current.CurrentPageMeta.PageData;
		Ins_PageDesign_Properties_Page panel = Ins_PageDesign_Properties.current.GetComponentInChildren<Ins_PageDesign_Properties_Page>();
		Assert.True(page.IsPageUseBgColor);

		// The fill tile opens the colour picker beside it; the colour typed there fills the page.
		UICamera.Click(panel.m_Button_Colors_Fill_Tile.gameObject);
		EmptyModelScene.Frames(2);
		Ins_ColorPickerWithImageDialog picker = UnityEngine.Object.FindObjectOfType<Ins_ColorPickerWithImageDialog>();
		picker.ColorPicker.InputFieldHexaCode.value = "FF0000";
		picker.ColorPicker.InputFieldHexaCode.Submit();
		UICamera.Click(picker.closeButton.gameObject);
		Assert.Equal(UnityEngine.Color.red, page.PageBgColor);

		UICamera.Click(panel.m_Button_Colors_Fill_CheckBox.gameObject);
		UICamera.Click(panel.m_Input_Border_Radius.gameObject);
		panel.m_Input_Border_Radius.Insert("12");
		UICamera.Click(panel.m_Input_SlotSpacingX.gameObject);
		EmptyModelScene.Frames(2);

		Assert.False(page.IsPageUseBgColor);
		Assert.Equal(12, page.PageBorderRadius);

		// A step number clicked on the page shows its panel, whose size list sets the number's size. The
		// first click ends the spacing input's edit, which lays the page out again.
		UICamera.Click(Ins_PageDesign_PageView.Current.GetComponentInChildren<Ins_PageDesign_StepItem>().m_StepNoEventListener.gameObject);
		EmptyModelScene.Frames(2);
		Ins_PageDesign_StepItem step = Ins_PageDesign_PageView.Current.GetComponentInChildren<Ins_PageDesign_StepItem>();
		UICamera.Click(step.m_StepNoEventListener.gameObject);
		EmptyModelScene.Frames(2);
		Ins_PageDesign_properties_StepNumber number = Ins_PageDesign_Properties.current.GetComponentInChildren<Ins_PageDesign_properties_StepNumber>();
		UICamera.Click(number.m_PopUpRoot_Size.gameObject);
		UICamera.Click(number.m_PopUpRoot_Size.PopUpGO.GetComponentInChildren<UIFlow>().transform.Find("24").gameObject);
		Assert.Equal(24, ((Ins_StepItemData)step.StepItemMeta.ContentsItemData).StepNumberFontSize);

		// With a text item selected, a click on the page's empty area shows the page's panel again. The
		// page lies under its slots and the items in them, so it takes no click of theirs.
		Ins_PageDesign_PageView.Current.AddTextToSelectingSlot(null);
		EmptyModelScene.Frames(2);
		Assert.Null(Ins_PageDesign_Properties.current.GetComponentInChildren<Ins_PageDesign_Properties_Page>());
		GameObject pageItem = Ins_PageDesign_PageView.Current.m_pageItem.gameObject;
		Assert.NotNull(pageItem.GetComponent<Collider>());
		Assert.True(pageItem.GetComponent<UIWidget>().raycastDepth < pageItem.GetComponentInChildren<Ins_PageDesign_SlotItem>().GetComponent<UIWidget>().raycastDepth);
		UICamera.Click(pageItem);
		EmptyModelScene.Frames(2);
		Assert.NotNull(Ins_PageDesign_Properties.current.GetComponentInChildren<Ins_PageDesign_Properties_Page>());
	}

	// An edit in the global callout style and one typed in a step number's left padding: each undo
	// takes back one whole edit, and redo puts the style's font and multiplier sizes back in their own fields.
	[Fact]
	public void EachUndoTakesBackOneWholeStyleEditAndRedoKeepsEachSizeInItsField()
	{
		InOwnDomain(UndoRedoStyleEdits);
	}

	static void UndoRedoStyleEdits()
	{
		OpenOneBrickInPageDesign();
		Ins_StyleData style = Ins_InsData.Current.StyleData;
		Transform properties = Ins_PageDesign_Properties.current.transform;

		// The callout's font size typed in the global style tab: the multiplier keeps its own size.
		UICamera.Click(properties.Find("TabControl/m_tabButtonList1").gameObject);
		EmptyModelScene.Frames(2);
		UIInput size = properties.GetComponentInChildren<Ins_PageDesign_GlobalStyle_CallOut>().m_Input_Size;
		UICamera.Click(size.gameObject);
		size.value = "40";
		size.RemoveFocus();
		UndoRedoManager.Instance.Undo();
		UndoRedoManager.Instance.Redo();
		Assert.Equal(40, style.CallOutFontSize);
		Assert.Equal(28, style.CallOutMultiplierFontSize);

		// A step number's left padding typed key by key and left: one undo takes it all back, the
		// next one the callout's size.
		UICamera.Click(properties.Find("TabControl/m_tabButtonList0").gameObject);
		Ins_PageDesign_StepItem step = Ins_PageDesign_PageView.Current.GetComponentInChildren<Ins_PageDesign_StepItem>();
		UICamera.Click(step.m_StepNoEventListener.gameObject);
		EmptyModelScene.Frames(2);
		Ins_StepItemData data = (Ins_StepItemData)step.StepItemMeta.ContentsItemData;
		Vector4 padding = data.StepNumberPaddingInMili;
		UIInput left = properties.GetComponentInChildren<Ins_PageDesign_properties_StepNumber>().m_Input_PaddingLeft;
		UICamera.Click(left.gameObject);
		left.Insert("1");
		left.Insert("2");
		left.RemoveFocus();
		Assert.NotEqual(padding, data.StepNumberPaddingInMili);
		UndoRedoManager.Instance.Undo();
		Assert.Equal(padding, data.StepNumberPaddingInMili);
		Assert.True(data.IsStepNumberUseGlobalStyle);
		UndoRedoManager.Instance.Undo();
		Assert.Equal(28, style.CallOutFontSize);
	}
}
