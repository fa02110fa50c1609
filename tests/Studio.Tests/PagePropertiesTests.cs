using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The page design's properties panel as the start's instruction maker scene gives it (its rows of
// start/Program.cs), with a page view that has a text item selected.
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
}
