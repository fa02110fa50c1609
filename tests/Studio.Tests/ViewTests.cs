/*
 * Exercises views the program builds from prefabs by clicking them through UICamera, running a
 * frame of the player loop after each click, then checking the palette, preference or window state
 * that results. Most tests pair Scene, which saves the UICamera event filter and builds a fresh UI
 * root with an overlay panel, with Done in a finally block, which destroys the root and puts the
 * filter back. Tests also undo palettes, preferences or objects they changed themselves. Scene and
 * Done must stay paired, since the saved filter sits in one static field that each Scene call
 * overwrites. The submodel test uses EmptyModelScene.In and a temporary model file instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Views built from the prefab table as the program opens them: popup entries, the preference pages, the
// chat window's builder list, captions and the contest build button, and the part a click in the
// builder's view finds (in the empty model scene). Clicks go through UICamera as a user's would
// (button 1: a right-click).
public class ViewTests : IClassFixture<EmptyModelScene>
{
	/// <summary>
	/// Copy of UICamera.filterEventNotifyByTag taken by Scene, so Done can restore the list as it
	/// was before the test, whatever the test's windows did to it.
	/// </summary>
	static List<string> s_Filter;

	// The root panel and the overlay the windows and popup lists go under; no window that another test
	// left open holds the input.
	static GameObject[] Scene()
	{
		s_Filter = new List<string>(UICamera.filterEventNotifyByTag);
		TestWindows.CloseAll();
		// The lists go under the first "PanelForOverlay" found: only this scene's.
		foreach (GameObject other in UnityEngine.Object.FindObjectsOfType<GameObject>())
			if (other != null && other.name == "PanelForOverlay") UnityEngine.Object.DestroyImmediate(other);
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		root.AddComponent<UIPanel>();
		// The overlay is a child of the root, so destroying the root in Done also removes the
		// overlay and every popup list placed under it.
		GameObject overlay = new GameObject("PanelForOverlay");
		overlay.AddComponent<UIPanel>();
		overlay.transform.SetParent(root.transform);
		// Only the root is returned; tests parent their instantiated prefabs to scene[0] so Done
		// destroys them along with it.
		return new[] { root };
	}

	/// <summary>
	/// Skips objects already destroyed, which Unity's null comparison reports as null; Clear then
	/// AddRange refills the same list instance that UICamera reads, rather than replacing it.
	/// </summary>
	static void Done(GameObject[] objects)
	{
		foreach (GameObject go in objects)
			if (go != null) UnityEngine.Object.DestroyImmediate(go);
		UICamera.filterEventNotifyByTag.Clear();
		UICamera.filterEventNotifyByTag.AddRange(s_Filter);
	}

	static void Click(GameObject go, int button = 0)
	{
		UICamera.Click(go, button);
		// One frame after the click lets its effects show before the test looks for the next
		// object.
		PlayerLoopHost.RunFrame();
	}

	static GameObject Under(string root, string path)
	{
		// GameObject.Find returns the first active object with that name, then the slash-separated
		// path is followed below it; a missing root throws NullReferenceException instead of
		// returning null.
		return GameObject.Find(root).transform.Find(path).gameObject;
	}

	[Fact]
	public void GalleryPartPopupAddsThePartToANewPalette()
	{
		GameObject[] scene = Scene();
		GameObject texture = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Texture_Collapsable"));
		texture.transform.SetParent(scene[0].transform);
		string name = "View test palette";
		try
		{
			texture.GetComponent<BrickTexture>().BucketItem = new BucketItem { ModelFileName = "3001.dat", ColorCode = 4 };
			PlayerLoopHost.RunFrame();
			// The right-click opens the texture's popup, named after the instance (with its
			// "(Clone)" suffix), whose AddToFolder entry lists the palettes under the overlay.
			Click(texture, 1);
			Click(texture.transform.Find(texture.name + "_PopUp/FlowLayout/AddToFolder").gameObject);
			Click(Under("PanelForOverlay", "PopUpList(Clone)/FlowLayout/New Palette..."));
			CreateNewPaletteWindow window = UnityEngine.Object.FindObjectOfType<CreateNewPaletteWindow>();
			window.input.value = name;
			window.input.Submit();
			PlayerLoopHost.RunFrame();

			Bucket palette = BucketLibrary.Instance.getPalette(name);
			// The new palette must hold exactly one entry, 3001.dat in colour 4, written as file
			// name, space, colour code.
			Assert.Equal(new[] { "3001.dat 4" }, palette.AllBucketItemList.ConvertAll(item => item.ModelFileName + " " + item.ColorCode));
		}
		finally
		{
			// Runs even when an assertion failed, so a later run does not find a palette of this
			// name already there.
			if (BucketLibrary.Instance.getPalette(name) != null) BucketLibrary.Instance.removePalette(BucketLibrary.Instance.getPalette(name));
			Done(scene);
		}
	}

	[Fact]
	public void FavouriteColourTileDeletesThroughItsPopup()
	{
		GameObject[] scene = Scene();
		GameObject tile = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("ColorTile_Mini"));
		tile.transform.SetParent(scene[0].transform);
		List<ColorTile> deleted = new List<ColorTile>();
		try
		{
			// As the favourites list sets each of its tiles up.
			tile.GetComponent<ColorTile>().onClickDelete += deleted.Add;
			tile.transform.Find("Tile").GetComponent<SBPopupListRoot>().openOn = SBPopupListRoot.OpenOn.RightClick;
			PlayerLoopHost.RunFrame();
			Click(tile.transform.Find("Tile").gameObject, 1);
			Click(Under("PanelForOverlay", "Tile_PopUp/FlowLayout/Delete"));
			// Delete must raise onClickDelete exactly once, with the tile's own ColorTile.
			Assert.Equal(new[] { tile.GetComponent<ColorTile>() }, deleted);
		}
		finally
		{
			Done(scene);
		}
	}

	// A toolbar submenu entry built disabled is greyed out and takes no click.
	[Fact]
	public void ToolbarSubmenuEntryBuiltDisabledStaysDisabled()
	{
		GameObject[] scene = Scene();
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
		go.transform.SetParent(scene[0].transform);
		try
		{
			SBMenuItem_Style1 item = go.GetComponent<SBMenuItem_Style1>();
			item.subItems.Add(new SBMenuItemInfo("Open", false, false));
			// Clear differs from Open only by the fourth argument, true, and the test expects only
			// Clear's BoxCollider to be disabled.
			item.subItems.Add(new SBMenuItemInfo("Clear", false, false, true));
			PlayerLoopHost.RunFrame();
			item.ShowChild();
			PlayerLoopHost.RunFrame();

			Transform list = Under("PanelForOverlay", "PopUpList(Clone)/FlowLayout").transform;
			Assert.True(list.Find("Open").GetComponent<BoxCollider>().enabled);
			Assert.False(list.Find("Clear").GetComponent<BoxCollider>().enabled);
		}
		finally
		{
			Done(scene);
		}
	}

	// Inside an edited red submodel, a click on its part of inherited colour finds that part, and no
	// part with a colour of its own on the way (the paint bucket and eyedropper then take the
	// clicked part, not the edited submodel).
	[Fact]
	public void AClickInAnEditedSubmodelFindsThePartNotTheSubmodelsColour()
	{
		EmptyModelScene.In(() => {
			string path = System.IO.Path.GetTempFileName() + ".mpd";
			// The main model m.ldr places submodel tower in colour 4 (red); tower places 3001.dat
			// in colour 16, the LDraw code for the inherited colour.
			System.IO.File.WriteAllText(path, "0 FILE m.ldr\n0 Name: m.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 tower\n0 NOFILE\n" +
				"0 FILE tower\n0 Name: tower\n1 16 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n");
			BelleMexWrapper.Instance.openModelByPath(path, false);
			// Until it has opened and its progress window has gone.
			for (int i = 0; i < 3000 && (BelleMex.Instance.LoadedFile.FilePath != path || UICamera.filterEventNotifyByTag.Count > 0); i++) { System.Threading.Thread.Sleep(10); EmptyModelScene.Frames(1); }
			// tower is the first primitive of the main model's last step, and brick the first part
			// of tower's own model.
			LDrawPart tower = (LDrawPart)BelleMex.Instance.LoadedFile.ActiveModel.LastStep.SubPrimitives[0];
			LDrawPart brick = tower.Model.SubLDrawPartsList[0];
			SubModelEditingManager.Instance.EditingPart = tower;
			try
			{
				LDrawPart coloured, hit;
				// The search starts from the brick's drawn transform; coloured must stay null
				// because the brick has no colour of its own and the red tower is the submodel
				// being edited.
				Transform found = Viewport_BrickControl.findPartTransform(GameWorld.Current.LDrawPartToDrawableElementDic[brick].transform, out coloured, out hit);
				Assert.Same(brick, found.GetComponent<DrawableElement>().LDrawPart);
				Assert.Null(coloured);
			}
			finally
			{
				SubModelEditingManager.Instance.EditingPart = null;
				System.IO.File.Delete(path);
			}
		});
	}

	[Fact]
	public void PreferencePagesChangeGeneralAndAppearanceSettings()
	{
		GameObject[] scene = Scene();
		BelleMexConfig config = Preferences.Instance.BelleMexConfig;
		// Both settings are saved first so the finally block puts them back whatever the
		// assertions did.
		bool recovery = config.IsEnableAutoRecovery, outline = Preferences.Instance.Appearance.OutlineEdge;
		try
		{
			PreferencesWindow window = PreferencesWindow.Instantiate();
			PlayerLoopHost.RunFrame();
			Transform contents = window.transform.Find("Contents");
			Assert.False(contents.Find("AppearanceContent").gameObject.activeSelf);
			Click(contents.Find("GeneralContent/Auto Recovery/CheckBox").gameObject);
			Click(contents.Find("Appearance").gameObject);
			Assert.False(contents.Find("GeneralContent").gameObject.activeSelf);
			Click(contents.Find("AppearanceContent/OutlineEdge/CheckBox").gameObject);
			// The Appearance checkbox does not change the setting yet; only Okay applies it, along
			// with the Auto Recovery change.
			Assert.Equal(outline, Preferences.Instance.Appearance.OutlineEdge);
			Click(contents.Find("Okay").gameObject);

			Assert.Equal(!recovery, config.IsEnableAutoRecovery);
			Assert.Equal(!outline, Preferences.Instance.Appearance.OutlineEdge);
		}
		finally
		{
			config.IsEnableAutoRecovery = recovery;
			Preferences.Instance.Appearance.OutlineEdge = outline;
			Done(scene);
		}
	}

	[Fact]
	public void ChatWindowListsTheSessionsBuilders()
	{
		GameObject[] scene = Scene();
		CollaborationManager manager = new GameObject("GameWorld").AddComponent<CollaborationManager>();
		try
		{
			manager.idToBuilderNameDic["host"] = "Test Builder";
			manager.idToBuilderNameDic["guest"] = "Second Builder";
			ChatWindow window = ChatWindow.Instantiate();
			window.transform.SetParent(scene[0].transform);
			PlayerLoopHost.RunFrame();
			List<string> names = new List<string>();
			foreach (Builder builder in window.GetComponentsInChildren<Builder>())
				names.Add(builder.transform.Find("Name").GetComponent<UILabel>().text);
			// The expected names follow the order in which the two ids were added to the
			// dictionary.
			Assert.Equal(new[] { "Test Builder", "Second Builder" }, names);
		}
		finally
		{
			Done(scene);
			// The manager's object was not parented to the root, so Done leaves it and it is
			// destroyed here.
			UnityEngine.Object.DestroyImmediate(manager.gameObject);
		}
	}

	[Fact]
	public void SaveWindowShowsItsCaptions()
	{
		GameObject[] scene = Scene();
		try
		{
			SaveNoCancelMessageDialog dialog = SaveNoCancelMessageDialog.Instantiate();
			// Captions are compared in button order: save, no, cancel.
			Assert.Equal(new[] { "Save", "Don't Save", "Cancel" }, Array.ConvertAll(new[] { dialog.saveButton, dialog.noButton, dialog.cancelButton },
				b => b.GetComponentInChildren<UILabel>().text));
		}
		finally
		{
			Done(scene);
		}
	}

	[Fact]
	public void WelcomeScreensContestButtonOpensTheContestWindow()
	{
		GameObject[] scene = Scene();
		bool dontShow = Preferences.Instance.ContestConfig.DontShowADPDialog;
		try
		{
			// Cleared so the contest button opens the window; the value saved above is restored in
			// the finally block.
			Preferences.Instance.ContestConfig.DontShowADPDialog = false;
			WelcomeScreen screen = WelcomeScreen.Instantiate();
			PlayerLoopHost.RunFrame();
			Click(screen.transform.Find("NewBuildWithContest").gameObject);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<ADPWindow>());
		}
		finally
		{
			Preferences.Instance.ContestConfig.DontShowADPDialog = dontShow;
			Done(scene);
		}
	}
}
