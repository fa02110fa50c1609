/*
 * Tests that drive the program's shared singletons through the same entry points the user reaches:
 * the wrapper's brick edits, the undo stack, the selection, the menu handler and the stored
 * preferences. All of these are static and live across tests. For that reason, each model test
 * starts from NewModel, and each preferences test puts back in a finally block what it changed.
 * Bricks reads the model the way the assertions see it: only the bricks of the active model's last
 * step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ManagerTests
{
	// A new model whose one step holds the given bricks (3001.dat, colour 4), with empty undo
	// stacks and no selection.
	static List<LDrawPart> NewModel(int bricks)
	{
		// Any test may run first, so each call checks the static holder before creating the
		// manager it needs.
		if (CollaborationManager.current == null)
			new GameObject("CollaborationManager").AddComponent<CollaborationManager>();
		if (MenuHandler.Current == null)
			new GameObject("MenuHandler").AddComponent<MenuHandler>();
		BelleMexWrapper.Instance.newEmptyModel();
		SelectionManager.Instance.clearSelection();
		List<LDrawPart> parts = new List<LDrawPart>();
		for (int i = 0; i < bricks; i++)
		{
			LDrawPart part = new LDrawPart("3001.dat");
			part.ColorCode = 4;
			BelleMexWrapper.Instance.addBrick(part, false);
			parts.Add(part);
		}
		// Cleared after the setup bricks are added, so those additions can never be undone. This
		// is why the second undo in ANewActionDropsWhatCouldBeRedone leaves the brick in place at
		// colour 4 rather than removing it.
		UndoRedoManager.Instance.clear();
		return parts;
	}

	/// <summary>
	/// Only the last step counts. After an import opens a new step, this list holds just the
	/// submodel, even though NewModel had already placed a brick in the step before it.
	/// </summary>
	static List<LDrawPrimitive> Bricks
	{
		get { return BelleMex.Instance.LoadedFile.ActiveModel.LastStep.SubPrimitives; }
	}

	[Fact]
	public void UndoAndRedoReturnTheModelToEachState()
	{
		NewModel(0);
		LDrawPart part = new LDrawPart("3001.dat");
		part.ColorCode = 4;
		BelleMexWrapper.Instance.addBrick(part);
		BelleMexWrapper.Instance.translateABrick(part, new Vector3(20, 0, 0), true);
		BelleMexWrapper.Instance.changeBricksColor(new List<LDrawPart> { part }, 1);

		// The three actions come off the stack in reverse: colour 1 back to 4, then position
		// (20,0,0) back to zero, then the add itself. Redo replays them in the order they were
		// made.
		UndoRedoManager.Instance.Undo();
		Assert.Equal(4, part.ColorCode);
		UndoRedoManager.Instance.Undo();
		Assert.Equal(Vector3.zero, part.Position);
		UndoRedoManager.Instance.Undo();
		Assert.DoesNotContain(part, Bricks);
		Assert.True(UndoRedoManager.Instance.IsEmpty_Undo);

		UndoRedoManager.Instance.Redo();
		Assert.Contains(part, Bricks);
		UndoRedoManager.Instance.Redo();
		Assert.Equal(new Vector3(20, 0, 0), part.Position);
		UndoRedoManager.Instance.Redo();
		Assert.Equal(1, part.ColorCode);
		Assert.True(UndoRedoManager.Instance.IsEmpty_Redo);
	}

	[Fact]
	public void ANewActionDropsWhatCouldBeRedone()
	{
		LDrawPart part = NewModel(1)[0];
		// Colour goes 4 → 1, undo returns it to 4, and the new change sets it to 2. The new change
		// must empty the redo stack, so the following Redo has nothing to apply and the colour
		// stays 2.
		BelleMexWrapper.Instance.changeBricksColor(new List<LDrawPart> { part }, 1);
		UndoRedoManager.Instance.Undo();
		BelleMexWrapper.Instance.changeBricksColor(new List<LDrawPart> { part }, 2);

		Assert.True(UndoRedoManager.Instance.IsEmpty_Redo);
		UndoRedoManager.Instance.Redo();
		Assert.Equal(2, part.ColorCode);
		UndoRedoManager.Instance.Undo();
		Assert.Equal(4, part.ColorCode);
		// nothing left: a further undo changes nothing
		UndoRedoManager.Instance.Undo();
		Assert.Equal(4, part.ColorCode);
	}

	[Fact]
	public void PreferencesSavedAndLoadedAgainKeepTheirValues()
	{
		Preferences prefs = Preferences.Instance;
		// The current values are snapshotted as strings. SaveAll writes the altered values, and
		// the finally block rebuilds the objects from these snapshots so later tests see the
		// settings as they were.
		string config = prefs.BelleMexConfig.ToString(), recent = prefs.RecentlyOpenedModels.ToString();
		int width = prefs.RenderPref.ImageWidth;
		try
		{
			prefs.BelleMexConfig.UseSnapIn = false;
			prefs.BelleMexConfig.SelectionMode = SelectionModeType.Color;
			prefs.RecentlyOpenedModels.addModel("C:/models/house.io", false);
			// The list is copied after addModel and before saving, so the reloaded list is
			// compared with exactly what was saved.
			List<string> paths = new List<string>(prefs.RecentlyOpenedModels.RecentlyOpenedModelPathList);
			prefs.RenderPref.ImageWidth = 1234;
			prefs.SaveAll();

			// as at the next start: PlayerPrefs read again from its file
			typeof(PlayerPrefs).GetField("s_Values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			prefs.LoadAll();

			Assert.False(prefs.BelleMexConfig.UseSnapIn);
			Assert.Equal(SelectionModeType.Color, prefs.BelleMexConfig.SelectionMode);
			Assert.Equal(paths, prefs.RecentlyOpenedModels.RecentlyOpenedModelPathList);
			Assert.Equal(1234, prefs.RenderPref.ImageWidth);
		}
		finally
		{
			prefs.BelleMexConfig = new BelleMexConfig(config);
			prefs.RecentlyOpenedModels = new RecentlyOpenedModels(recent);
			prefs.RenderPref.ImageWidth = width;
		}
	}

	[Fact]
	public void StoredSettingsThatCanNotBeReadGiveTheDefaults()
	{
		// A stored config whose fields cannot be parsed must give the defaults, in which snapping
		// and collision checking are on. The key is then deleted and the settings loaded again, so
		// later tests do not read this broken value.
		PlayerPrefs.SetString("BelleMexConfig", "yes,no,Coarse,1,1,1,1,1,1");
		Preferences.Instance.LoadAll();
		Assert.True(Preferences.Instance.BelleMexConfig.UseSnapIn);
		Assert.True(Preferences.Instance.BelleMexConfig.UseCollisionCheck);
		PlayerPrefs.DeleteKey("BelleMexConfig");
		Preferences.Instance.LoadAll();
	}

	[Fact]
	public void MenuEntriesReachTheirCommands()
	{
		NewModel(2);

		MenuHandler.Current.handleMenuSelection("Select All");
		Assert.Equal(2, SelectionManager.Instance.SelectingCount);
		MenuHandler.Current.handleMenuSelection("Delete");
		Assert.Empty(Bricks);
		MenuHandler.Current.handleMenuSelection("Undo");
		Assert.Equal(2, Bricks.Count);
		// Expects padding spaces and the trailing dots to be ignored when the label is matched:
		// the step count goes from 1 to 2.
		MenuHandler.Current.handleMenuSelection("  Add Step... ");
		Assert.Equal(2, BelleMex.Instance.LoadedFile.ActiveModel.Steps.Count);

		// while a tutorial runs, clicks in the menus are dropped
		MenuHandler.Current.IgnoreEvent = true;
		MenuHandler.Current.handleMenuSelection("Add Step", null, true);
		// IgnoreEvent is switched off before the assertion, so a failing check cannot leave the
		// menu deaf for the tests after this one.
		MenuHandler.Current.IgnoreEvent = false;
		Assert.Equal(2, BelleMex.Instance.LoadedFile.ActiveModel.Steps.Count);
	}

	[Fact]
	public void ImportModelAddsTheChosenFileAsASubmodelOrSaysItHoldsNone()
	{
		NewModel(1);
		string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(dir);
		string wall = Path.Combine(dir, "wall.ldr");
		// An LDraw file with two type-1 lines, each placing 3001.dat in colour 4, at x 0 and x 40.
		// The submodel should therefore hold two parts.
		File.WriteAllText(wall, "0 wall\n0 Name: wall.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 4 40 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n");
		string broken = Path.Combine(dir, "broken.io");
		File.WriteAllText(broken, "not an archive");
		try
		{
			// The path the import is to open is handed over through this variable; the finally
			// block clears it so later imports are unaffected.
			Environment.SetEnvironmentVariable("STUDIO_FILE_DIALOG", wall);
			MenuHandler.Current.handleMenuSelection("Import Model...");
			// in a new step, as the last one held a brick
			LDrawPart submodel = Assert.IsType<LDrawPart>(Assert.Single(Bricks));
			Assert.Equal(2, submodel.Model.SubLDrawPartsList.Count);
			Assert.Same(submodel, SelectionManager.Instance.HeaderBrick);

			// the window is placed under the screen's root panel
			if (UIRoot.list.Count == 0)
				new GameObject("UI Root").AddComponent<UIRoot>().gameObject.AddComponent<UIPanel>();
			// Open message windows are counted first. A file that holds no model must then add
			// exactly one window and leave the bricks unchanged.
			int windows = UnityEngine.Object.FindObjectsOfType<OkayWindow>().Length;
			Environment.SetEnvironmentVariable("STUDIO_FILE_DIALOG", broken);
			MenuHandler.Current.handleMenuSelection("Import Model...");
			Assert.Equal(windows + 1, UnityEngine.Object.FindObjectsOfType<OkayWindow>().Length);
			Assert.Single(Bricks);
		}
		finally
		{
			Environment.SetEnvironmentVariable("STUDIO_FILE_DIALOG", null);
			Directory.Delete(dir, true);
			// The message would take the clicks of the tests after this one (its tag filter).
			foreach (OkayWindow window in UnityEngine.Object.FindObjectsOfType<OkayWindow>())
				UnityEngine.Object.DestroyImmediate(window.gameObject);
		}
	}

	[Fact]
	public void SelectionKeepsItsHeaderAndModelOrder()
	{
		List<LDrawPart> parts = NewModel(3);
		SelectionManager selection = SelectionManager.Instance;
		selection.addToSelection(parts[2]);
		selection.addToSelection(parts[0]);

		Assert.Same(parts[0], selection.HeaderBrick);
		// The sorted list follows model order (parts[0] before parts[2]), whichever part was
		// selected first.
		Assert.Equal(new List<LDrawPart> { parts[0], parts[2] }, selection.SortedSelectingList);
		selection.removeFromSelection(parts[0]);
		Assert.Same(parts[2], selection.HeaderBrick);
		Assert.False(parts[0].IsSelected);

		// With only parts[2] selected, inverting selects parts[0] and parts[1] and deselects
		// parts[2].
		MenuHandler.Current.handleMenuSelection("Invert Selection");
		Assert.Equal(new List<LDrawPart> { parts[0], parts[1] }, selection.SortedSelectingList);
		Assert.False(parts[2].IsSelected);
	}
}
