using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The builder's command hub. The menus, toolbars and popups send the text of the chosen entry to
/// handleMenuSelection; the keyboard shortcuts and the panels call the Handle* methods. Each one
/// hands on to the code that does the work (BelleMexWrapper, FileBrowserHelper, CopyNPasteManager,
/// the windows). One lives in the builder's scene; Current is set in Awake.
/// </summary>
public class MenuHandler : MonoBehaviour
{
	public static MenuHandler Current;

	/// <summary>
	/// The scene of the instruction maker, loaded by HandleInstMaker2.
	/// </summary>
	public static string InstructionMakerSceneName = "InstructionMaker";

	/// <summary>
	/// Where the Part Designer is downloaded from (a setting, STUDIO_PART_DESIGNER_URL). Anything
	/// not starting with "http", the empty default included, disables the Part Designer entries.
	/// </summary>
	public static string PartDesignerDownloadURL = Environment.GetEnvironmentVariable("STUDIO_PART_DESIGNER_URL") ?? string.Empty;

	/// <summary>
	/// The port a Build Together host listens on (a setting, STUDIO_BUILD_TOGETHER_PORT).
	/// </summary>
	public static int BuildTogetherPort = int.Parse(Environment.GetEnvironmentVariable("STUDIO_BUILD_TOGETHER_PORT") ?? "6021");

	/// <summary>
	/// The name of the contest palette a contest build uses.
	/// </summary>
	const string ContestPaletteName = "ADP palette";

	/// <summary>
	/// Set while a tutorial runs: menu clicks (handleMenuSelection with isFromMenu) are dropped.
	/// </summary>
	public bool IgnoreEvent { get; set; }

	void Awake()
	{
		Current = this;
	}

	void OnDestroy()
	{
		if (Current == this)
			Current = null;
	}

	/// <summary>
	/// BelleMex tracks a POV-Ray export or render until it ends; each frame the ended ones are let
	/// go (before the coroutines resume, so a render's image step may track its exporter anew), and
	/// a failed render that is not a queue job is told.
	/// </summary>
	void Update()
	{
		List<PovExporter.PovError> errors;
		List<string> errorLogFiles;
		List<bool> isQueueItem;
		BelleMexWrapper.Instance.checkPovExport(out errors, out errorLogFiles, out isQueueItem);
		for (int i = 0; i < errors.Count; i++)
			if (!isQueueItem[i] && errors[i] != PovExporter.PovError.None)
				OkayWindow.Instantiate("The POV-Ray render failed (" + errors[i] + ").", "Render Image", false);
	}

	#region Menu selection

	/// <summary>
	/// Runs the command named by a menu entry's text. Case, surrounding spaces and a trailing "..."
	/// or "." do not matter ("Save As..." and "save as" are the same). callback runs once the
	/// command has done its work where the command takes one (opening a file). isFromMenu marks a
	/// click in a menu; such clicks are dropped while IgnoreEvent is set.
	/// </summary>
	public void handleMenuSelection(string menuText, FileBrowserHelper.VoidDelegator callback = null, bool isFromMenu = false)
	{
		if (menuText == null)
			return;
		if (isFromMenu && IgnoreEvent)
			return;

		switch (NormalizeMenuText(menuText))
		{
		// File
		case "new":
		case "new model":
			HandleNew();
			break;
		case "open":
		case "open file":
		case "open model":
			HandleOpen(callback);
			break;
		case "open io file":
			FileBrowserHelper.OpenModelIO(callback);
			break;
		case "clear recent list":
			Preferences.Instance.RecentlyOpenedModels.Clear();
			break;
		case "import model":
		case "import a model":
			HandleImportModel(callback);
			break;
		case "import official lego set":
		case "import a lego set":
		case "import lego set":
			HandleImportLegoSet(callback);
			break;
		case "import 3d model":
		case "import a 3d model":
			HandleImport3DModel(callback);
			break;
		case "import mosaic":
		case "import as mosaic":
		case "mosaic":
			HandleImportMosaic();
			break;
		case "save":
			HandleSaveModel();
			break;
		case "save as":
			HandleSaveAsModel();
			break;
		case "export as mosaic":
			HandleExportAsMosick();
			break;
		case "export as ldraw":
			HandleExportAsLDraw();
			break;
		case "export as lxf":
		case "export as ldd":
			HandleExportAsLxf();
			break;
		case "export as collada":
			HandleExportAsCollada();
			break;
		case "export to sketchfab":
			HandleExportToSketchFab();
			break;
		case "export as povray":
		case "export as pov-ray":
			HandleExportAsPovRay();
			break;
		case "export parts list as csv":
		case "export as csv":
			HandleExportAsCSV();
			break;
		case "export parts list as wantedlist xml":
		case "export parts list as wanted list xml":
		case "export as wanted list xml":
		case "export as xml":
			HandleExportAsWantedListXML();
			break;
		case "quit":
		case "exit":
			HandleExit(callback);
			break;

		// Edit
		case "undo":
			HandleUndo(callback);
			break;
		case "redo":
			HandleRedo(callback);
			break;
		case "cut":
			HandleCut(callback);
			break;
		case "copy":
			HandleCopy(callback);
			break;
		case "paste":
			HandlePaste(callback);
			break;
		case "delete":
			HandleDelete(callback);
			break;
		case "select all":
		case "select all bricks":
			SelectAllParts();
			break;
		case "invert selection":
			InvertSelection();
			break;
		case "hide":
		case "show":
			HandleHideOrShow();
			break;
		case "show all":
			HandleShowAll(callback);
			break;
		case "show only selected bricks":
			HandleShowOnlySelectedBricks();
			break;
		case "preferences":
			HandlePreferences();
			break;

		// Model
		case "add step":
		case "add a step":
			HandleAddStep();
			break;
		case "remove step(s)":
		case "remove steps":
		case "remove step":
			HandleRemoveStep(callback);
			break;
		case "create into submodel":
			HandleCreateIntoSubmodel();
			break;
		case "edit submodel":
			HandleEditSubmodel();
			break;
		case "view submodel":
			HandleViewSubmodel();
			break;
		case "release submodel":
			HandleReleaseSubmodel(false);
			break;
		case "release submodel recursively":
			HandleReleaseSubmodel(true);
			break;
		case "unlink submodel":
			HandleUnlinkSubmodel();
			break;
		case "return to upper model":
		case "return to uppermodel":
			HandleReturnToUpperModel(callback);
			break;
		case "return to main model":
		case "return to mainmodel":
			HandleReturnToMainModel(callback);
			break;
		case "model info":
			HandleModelInfo();
			break;
		case "stability test":
			HandleStablityTest(0, callback);
			break;

		// View
		case "zoom in":
			HandleZoomIn();
			break;
		case "zoom out":
			HandleZoomOut();
			break;
		case "zoom to fit":
			HandleZoomToFit();
			break;
		case "set as origin":
			if (ViewportsManager.Instance.CurrentViewport != null)
			{
				Viewport viewport = ViewportsManager.Instance.CurrentViewport;
				HandleSetAsOrigin(viewport.OrbitControl, SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(viewport.ViewportBrickControl.LastHittedPos), callback);
			}
			break;
		case "enter full screen":
			HandleEnterFullScreen(callback);
			break;
		case "exit full screen":
			HandleExitFullScreen(callback);
			break;
		case "hide all panels":
			HandleHideAllPanels();
			break;
		case "show all panels":
			HandleShowAllPanels();
			break;
		case "hide side panel":
			HandleShowHideSidePanelPanels(false);
			break;
		case "show side panel":
			HandleShowHideSidePanelPanels(true);
			break;
		case "hide ground":
			HandleHideGround();
			break;
		case "show ground":
			HandleShowGround();
			break;
		case "show recently used parts":
			HandleSetRecentWidget(true);
			break;
		case "hide recently used parts":
			HandleSetRecentWidget(false);
			break;
		case "expand building palette":
			if (BuildingPalettePanel.Current != null)
				BuildingPalettePanel.Current.expand();
			break;
		case "collapse building palette":
			if (BuildingPalettePanel.Current != null)
				BuildingPalettePanel.Current.collapse();
			break;
		case "add viewport":
			if (ViewportsManager.Instance.CurrentViewport != null && ViewportsManager.Instance.IsPossibleToAddNewViewport())
				ViewportsManager.Instance.AddNewViewport(ViewportsManager.Instance.CurrentViewport.LocalIndex);
			break;
		case "delete viewport":
			if (ViewportsManager.Instance.CurrentViewport != null && ViewportsManager.Instance.IsPossibleToRemoveViewport())
				ViewportsManager.Instance.removeViewport(ViewportsManager.Instance.CurrentViewport.LocalIndex);
			break;
		case "perspective":
		case "free":
			HandlePerspective();
			break;
		case "front":
		case "back":
		case "left":
		case "right":
		case "top":
		case "bottom":
		case "orthogonal":
		case "orthographic":
			HandleSetCameraOrientation(menuText.Trim());
			break;

		// Render
		case "render image":
		case "render":
			HandleRenderImage_Eyesight();
			break;
		case "render telbevex":
			HandleRenderImage_TELBEVEX();
			break;
		case "render for catalog":
			TELBEVEXRenderForSoho.Instantiate();
			break;

		// Online
		case "sign in":
		case "log in":
			HandleLogIn();
			break;
		case "sign out":
		case "log out":
			HandleLogOut();
			break;
		case "upload to my studio":
		case "upload to my baseplate":
			HandleUploadToMyBaseplate();
			break;
		case "go to my studio":
		case "goto my baseplate":
		case "go to my baseplate":
			HandleGotoMyBaseplate();
			break;
		case "build together":
			HandleBuildTogether();
			break;
		case "add to wanted list":
		case "add to wantedlist":
			HandleAddToWantedList();
			break;

		// Tools
		case "instruction maker":
		case "instructions":
			HandleInstMaker();
			break;
		case "part designer":
			if (PartDesignerDownloadURL.StartsWith("http"))
				Application.OpenURL(PartDesignerDownloadURL);
			break;

		default:
			if (!HandleExportOrImportByKeyword(NormalizeMenuText(menuText), callback))
				Debug.Log("MenuHandler: no command for \"" + menuText + "\"");
			break;
		}
	}

	/// <summary>
	/// Export and import entries worded otherwise ("Export as LDraw File...", "Import LDD
	/// Model...") are told apart by the format they name. False when the text names none.
	/// </summary>
	bool HandleExportOrImportByKeyword(string command, FileBrowserHelper.VoidDelegator callback)
	{
		if (command.StartsWith("export"))
		{
			if (command.Contains("sketchfab"))
				HandleExportToSketchFab();
			else if (command.Contains("csv"))
				HandleExportAsCSV();
			else if (command.Contains("xml") || command.Contains("wanted"))
				HandleExportAsWantedListXML();
			else if (command.Contains("ldraw"))
				HandleExportAsLDraw();
			else if (command.Contains("lxf") || command.Contains("ldd"))
				HandleExportAsLxf();
			else if (command.Contains("collada") || command.Contains("dae"))
				HandleExportAsCollada();
			else if (command.Contains("pov"))
				HandleExportAsPovRay();
			else if (command.Contains("mosaic") || command.Contains("mosick"))
				HandleExportAsMosick();
			else
				return false;
			return true;
		}
		if (command.StartsWith("import"))
		{
			if (command.Contains("lego set") || command.Contains("official"))
				HandleImportLegoSet(callback);
			else if (command.Contains("3d"))
				HandleImport3DModel(callback);
			else if (command.Contains("mosaic"))
				HandleImportMosaic();
			else
				HandleImportModel(callback);
			return true;
		}
		return false;
	}

	/// <summary>
	/// "  Save As... " gives "save as"; "Model Info." gives "model info".
	/// </summary>
	static string NormalizeMenuText(string text)
	{
		return text.Trim().TrimEnd('.', '\u2026').Trim().ToLower();
	}

	#endregion

	#region File

	public void HandleNew()
	{
		BelleMexWrapper.Instance.newEmptyModel();
	}

	public void HandleOpen(FileBrowserHelper.VoidDelegator callback = null)
	{
		FileBrowserHelper.OpenModel(callback);
	}

	public void HandleSaveModel()
	{
		SaveLoadedModel();
	}

	/// <summary>
	/// Saves in place when the model has a path ending in ".io" that still exists; otherwise asks
	/// for one. The instruction maker saves the same way.
	/// </summary>
	public static void SaveLoadedModel()
	{
		string filePath = BelleMex.Instance.LoadedFile.FilePath;
		if (filePath == null || !filePath.ToLower().EndsWith(".io") || !File.Exists(filePath))
		{
			FileBrowserHelper.SaveModel();
		}
		else
		{
			BelleMexWrapper.Instance.saveModelToLocalFileSystem();
		}
	}

	public void HandleSaveAsModel()
	{
		FileBrowserHelper.SaveModel();
	}

	/// <summary>
	/// Starts the program's exit, which asks about every modified tab before it quits.
	/// </summary>
	public void HandleExit(FileBrowserHelper.VoidDelegator callback = null)
	{
		if (GameWorld.Current != null)
		{
			GameWorld.Current.handApplicationExit();
		}
		else
		{
			Application.Quit();
		}
		if (callback != null)
			callback();
	}

	/// <summary>
	/// Adds a model file to the current model as one submodel placed at the origin, in a new step
	/// when the last step already holds parts.
	/// </summary>
	public void HandleImportModel(FileBrowserHelper.VoidDelegator callback = null)
	{
		FileBrowserHelper.ImportModel(delegate (string filePath)
		{
			LDrawFileForImport importFile = new LDrawFileForImport(filePath);
			LDrawModel importedModel = importFile.ActiveModel;
			if (importedModel == null)
			{
				OkayWindow.Instantiate("The file \"" + Path.GetFileName(filePath) + "\" holds no model.", "Import Model");
				return;
			}
			// Every model of the file becomes a submodel of the current one, so the nested ones
			// are registered with it when the part is added.
			foreach (LDrawModel model in importFile.SubModels)
				model.IsSubModel = true;

			LDrawPart part = new LDrawPart();
			part.Model = importedModel;
			part.PartName = importedModel.FileName;
			part.ColorCode = 16;
			part.TransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse;

			if (BelleMex.Instance.LoadedFile.ActiveModel.LastStep.SubPrimitives.Count != 0)
			{
				BelleMexWrapper.Instance.addEmptyStep();
			}
			BelleMexWrapper.Instance.addBrick(part);

			SelectionManager.Instance.clearSelection();
			SelectionManager.Instance.addToSelection(part);
			if (callback != null)
				callback();
		});
	}

	public void HandleImportLegoSet(FileBrowserHelper.VoidDelegator callback = null)
	{
		GameWorld.Current.importLegoSet();
		if (callback != null)
			callback();
	}

	/// <summary>
	/// 3D model import needs a signed-in user, as the menus show; signed out, the sign-in panel
	/// comes up instead. The generated bricks are selected.
	/// </summary>
	public void HandleImport3DModel(FileBrowserHelper.VoidDelegator callback = null)
	{
		if (!IsLoggedInOrAsk())
			return;

		Import3DModelDialog dialog = Import3DModelDialog.Instantiate();
		dialog.onSubmit += delegate (bool isImported, List<LDrawPart> partList)
		{
			if (isImported && partList != null && partList.Count != 0)
			{
				SelectionManager.Instance.clearSelection();
				SelectionManager.Instance.addToSelection(partList);
			}
			if (callback != null)
				callback();
		};
	}

	/// <summary>
	/// Opens the mosaic window (or brings back the open one). filePath, when given, is an image
	/// the window opens. Mosaic import needs a signed-in user unless ignoreLogIn is set.
	/// </summary>
	public void HandleImportMosaic(string filePath = null, bool ignoreLogIn = false)
	{
		if (!ignoreLogIn && !IsLoggedInOrAsk())
			return;

		MosaicWindow window = MosaicWindow.Current;
		if (window == null)
		{
			window = MosaicWindow.Instantiate();
			window.forceToOpenFile = filePath;
			return;
		}

		window.Show();
		if (!string.IsNullOrEmpty(filePath))
		{
			if (window.IsStarted && Mosaic_LeftPanel.Current != null)
				Mosaic_LeftPanel.Current.OpenFile(filePath);
			else
				window.forceToOpenFile = filePath;
		}
	}

	#endregion

	#region Export

	public void HandleExportAsMosick()
	{
		FileBrowserHelper.ExportAsMosic(delegate (string filePath)
		{
			BelleMexWrapper.Instance.exportModelToLocalFileSystemAsMosaic(filePath);
		});
	}

	public void HandleExportAsLDraw()
	{
		FileBrowserHelper.ExportAsLDraw(delegate (string filePath)
		{
			BelleMexWrapper.Instance.exportModelToLocalFileSystemAsLDraw(filePath);
		});
	}

	public void HandleExportAsLxf()
	{
		FileBrowserHelper.ExportAsLxf(delegate (string filePath)
		{
			if (!filePath.ToLower().EndsWith(".lxfml"))
				filePath += ".lxfml";
			BelleMexWrapper.Instance.exportModelToLocalFileSystemAsLxf(filePath);
		});
	}

	public void HandleExportAsCollada()
	{
		FileBrowserHelper.ExportAsCollada(delegate (string filePath)
		{
			StartCoroutine(ExportWithProgress(BelleMexWrapper.Instance.exportModelToLocalFileSystemAsCollada(filePath)));
		});
	}

	public void HandleExportAsPovRay()
	{
		FileBrowserHelper.ExportAsPovRay(delegate (PovConfig povConf)
		{
			StartCoroutine(BelleMexWrapper.Instance.exportPOVModelToLocalFileSystem(povConf));
		});
	}

	public void HandleExportAsCSV()
	{
		FileBrowserHelper.ExportAsCSV(delegate (string filePath)
		{
			BelleMexWrapper.Instance.exportPartsListToLocalFileSystemAsCSV(filePath);
		});
	}

	/// <summary>
	/// Writes the parts of the current model (through its submodels) as a wanted list XML.
	/// </summary>
	public void HandleExportAsWantedListXML()
	{
		FileBrowserHelper.ExportAsXML(delegate (string filePath)
		{
			if (!filePath.ToLower().EndsWith(".xml"))
				filePath += ".xml";
			File.WriteAllText(filePath, PriviNexManager.GetWantedListString(PartQuantitiesOfActiveModel()));
		});
	}

	/// <summary>
	/// Signed in with Sketchfab, the export dialog opens; otherwise the sign-in dialog first.
	/// </summary>
	public void HandleExportToSketchFab()
	{
		if (SketchfabManager.Instance.IsLoggedIn)
		{
			SketchfabExporterDialog.Instantiate();
			return;
		}

		SketchfabLoginDialog loginDialog = SketchfabLoginDialog.Instantiate();
		loginDialog.onSuccessLogIn = delegate ()
		{
			SketchfabExporterDialog.Instantiate();
		};
	}

	/// <summary>
	/// Exports the model as Collada into a folder of its own, zips what the export wrote and
	/// uploads the zip to Sketchfab.
	/// </summary>
	public void ExportModelToSketchfab(string name, string desc, string tags, bool isDraft)
	{
		StartCoroutine(ExportModelToSketchfab_CO(name, desc, tags, isDraft));
	}

	IEnumerator ExportModelToSketchfab_CO(string name, string desc, string tags, bool isDraft)
	{
		ProgressCircular.Show("Exporting to Sketchfab...");
		yield return null;

		string exportDirectory = StudioPathInfoManager.DefaultCachedAppDataDirectory + "Sketchfab/";
		if (Directory.Exists(exportDirectory))
			Directory.Delete(exportDirectory, true);
		Directory.CreateDirectory(exportDirectory);

		string fileName = SafeFileName(name);
		string daeFilePath = exportDirectory + fileName + ".dae";
		yield return BelleMexWrapper.Instance.exportModelToLocalFileSystemAsCollada(daeFilePath);

		string zipFilePath = StudioPathInfoManager.DefaultCachedAppDataDirectory + fileName + ".zip";
		if (File.Exists(zipFilePath))
			File.Delete(zipFilePath);
		using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
		{
			foreach (string file in Directory.GetFiles(exportDirectory))
				zip.AddFile(file, string.Empty);
			zip.Save(zipFilePath);
		}

		HttpStatusCode status;
		bool isUploaded = SketchfabManager.Instance.Upload(zipFilePath, name, desc, tags, isDraft, out status);
		ProgressCircular.Hide();

		if (isUploaded)
			OkayWindow.Instantiate("\"" + name + "\" was uploaded to Sketchfab.", "Export to Sketchfab");
		else
			OkayWindow.Instantiate("The upload to Sketchfab failed (" + (int)status + " " + status + ").", "Export to Sketchfab");
	}

	/// <summary>
	/// "My car: blue/red" gives "My car_ blue_red".
	/// </summary>
	static string SafeFileName(string name)
	{
		foreach (char c in Path.GetInvalidFileNameChars())
			name = name.Replace(c, '_');
		return name.Length == 0 ? "Untitled" : name;
	}

	IEnumerator ExportWithProgress(IEnumerator export)
	{
		ProgressCircular.Show("Exporting...");
		yield return null;
		yield return export;
		ProgressCircular.Hide();
	}

	#endregion

	#region Edit

	public void HandleUndo(FileBrowserHelper.VoidDelegator callback = null)
	{
		UndoRedoManager.Instance.Undo();
		if (callback != null)
			callback();
	}

	public void HandleRedo(FileBrowserHelper.VoidDelegator callback = null)
	{
		UndoRedoManager.Instance.Redo();
		if (callback != null)
			callback();
	}

	public void HandleCut(FileBrowserHelper.VoidDelegator callback = null)
	{
		CopyNPasteManager.Instance.Cut();
		if (callback != null)
			callback();
	}

	public void HandleCopy(FileBrowserHelper.VoidDelegator callback = null)
	{
		CopyNPasteManager.Instance.Copy(false);
		if (callback != null)
			callback();
	}

	public void HandlePaste(FileBrowserHelper.VoidDelegator callback = null)
	{
		CopyNPasteManager.Instance.Paste(true);
		if (callback != null)
			callback();
	}

	/// <summary>
	/// Removes the selected bricks.
	/// </summary>
	public void HandleDelete(FileBrowserHelper.VoidDelegator callback = null)
	{
		if (SelectionManager.Instance.SelectingCount != 0)
		{
			BelleMexWrapper.Instance.removeBricks(new List<LDrawPart>(SelectionManager.Instance.SelectingList));
		}
		if (callback != null)
			callback();
	}

	void SelectAllParts()
	{
		SelectionManager.Instance.addToSelection(SelectableParts());
	}

	/// <summary>
	/// The parts a selection can take: those of the assembly or submodel being edited, or else the
	/// visible parts of the model.
	/// </summary>
	static List<LDrawPart> SelectableParts()
	{
		if (AssemblyManager.Instance.EditingPart != null)
			return AssemblyManager.Instance.EditingPart.AllSubBricks;
		if (SubModelEditingManager.Instance.EditingPart != null)
			return SubModelEditingManager.Instance.AllSubBricks;
		return BelleMex.Instance.getAllBricks(true);
	}

	/// <summary>
	/// Selects every selectable part that is not selected and drops the ones that were.
	/// </summary>
	public void InvertSelection()
	{
		List<LDrawPart> inverted = new List<LDrawPart>();
		foreach (LDrawPart part in SelectableParts())
		{
			if (!SelectionManager.Instance.isAlreadySelecting(part))
				inverted.Add(part);
		}
		SelectionManager.Instance.clearSelection();
		SelectionManager.Instance.addToSelection(inverted);
	}

	/// <summary>
	/// The selected bricks, or with none selected the parts of the steps selected in the step list.
	/// </summary>
	static List<LDrawPart> SelectedOrStepParts()
	{
		List<LDrawPart> parts = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
		if (parts.Count == 0 && StepList.current != null)
		{
			foreach (LDrawStep step in StepList.current.SelectedStepItemSet)
			{
				foreach (LDrawPrimitive primitive in step.SubPrimitives)
				{
					if (primitive is LDrawPart)
						parts.Add(primitive as LDrawPart);
				}
			}
		}
		return parts;
	}

	/// <summary>
	/// Shows the bricks when all of them are hidden, and hides them otherwise.
	/// </summary>
	public void HandleHideOrShow()
	{
		List<LDrawPart> parts = SelectedOrStepParts();
		if (parts.Count == 0)
			return;

		bool isAllHided = true;
		foreach (LDrawPart part in parts)
		{
			if (!part.IsHided)
			{
				isAllHided = false;
				break;
			}
		}
		if (isAllHided)
			BelleMexWrapper.Instance.showBricks(parts);
		else
			BelleMexWrapper.Instance.hideBricks(parts);
	}

	public void HandleShowAll(FileBrowserHelper.VoidDelegator callback = null)
	{
		BelleMexWrapper.Instance.showAllBricks();
		if (callback != null)
			callback();
	}

	public void HandleShowOnlySelectedBricks()
	{
		List<LDrawPart> parts = SelectedOrStepParts();
		if (parts.Count == 0)
			return;
		BelleMexWrapper.Instance.showOnlySelectedBricks(parts);
	}

	public void HandlePreferences()
	{
		PreferencesWindow.Instantiate();
	}

	#endregion

	#region Steps and submodels

	public void HandleAddStep()
	{
		BelleMexWrapper.Instance.addEmptyStep();
	}

	/// <summary>
	/// Removes the steps selected in the step list.
	/// </summary>
	public void HandleRemoveStep(FileBrowserHelper.VoidDelegator callback = null)
	{
		if (StepList.current != null && StepList.current.SelectedStepItemSetCount() != 0)
		{
			HashSet<LDrawStep> steps = new HashSet<LDrawStep>(StepList.current.SelectedStepItemSet);
			StepList.current.clearSelctingStepList();
			BelleMexWrapper.Instance.removeSteps(steps);
		}
		if (callback != null)
			callback();
	}

	/// <summary>
	/// A submodel is made of two or more selected parts.
	/// </summary>
	public void HandleCreateIntoSubmodel()
	{
		if (SelectionManager.Instance.SelectingCount > 1)
			BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
	}

	/// <summary>
	/// Edits the one selected submodel in place, or the one selected assembly.
	/// </summary>
	public void HandleEditSubmodel()
	{
		if (SelectionManager.Instance.SelectingCount != 1)
			return;

		LDrawPart part = SelectionManager.Instance.HeaderBrick;
		if (part.Model.IsUserLevelSubModel)
			SubModelEditingManager.Instance.EditingPart = part;
		else if (part.Model.IsModifiedAssemblyBrick)
			BelleMexWrapper.Instance.EditAssemblyBrick(part);
	}

	/// <summary>
	/// Makes the selected submodel the model shown and built on.
	/// </summary>
	void HandleViewSubmodel()
	{
		if (SelectionManager.Instance.SelectingCount != 1)
			return;

		LDrawPart part = SelectionManager.Instance.HeaderBrick;
		if (part.Model.IsUserLevelSubModel)
			BelleMex.Instance.LoadedFile.ActiveModel = part.Model;
	}

	/// <summary>
	/// Puts the parts of the selected submodels (and assemblies) back into the model; recursively
	/// also those of the submodels inside them.
	/// </summary>
	public void HandleReleaseSubmodel(bool isReleaseRecursively)
	{
		List<LDrawPart> submodelParts = new List<LDrawPart>();
		foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
		{
			if (part.Model != null && part.Model.IsUserLevelSubModelOrAssembly())
				submodelParts.Add(part);
		}
		if (submodelParts.Count == 0)
			return;
		BelleMexWrapper.Instance.partsOutSubmodels(submodelParts, true, isReleaseRecursively, true);
	}

	/// <summary>
	/// Gives the selected submodel a model of its own, so changing it no longer changes the other
	/// copies.
	/// </summary>
	void HandleUnlinkSubmodel()
	{
		if (SelectionManager.Instance.SelectingCount != 1)
			return;

		LDrawPart part = SelectionManager.Instance.HeaderBrick;
		if (part.Model.IsUserLevelSubModel)
			BelleMexWrapper.Instance.unlinkSubModel(part);
	}

	/// <summary>
	/// Leaves every submodel and assembly being edited, and shows the main model again after View
	/// Submodel.
	/// </summary>
	public void HandleReturnToMainModel(FileBrowserHelper.VoidDelegator callback = null)
	{
		if (AssemblyManager.Instance.EditingPart != null)
			BelleMexWrapper.Instance.EndEditAssemblyBrick();
		if (SubModelEditingManager.Instance.EditingPart != null)
			SubModelEditingManager.Instance.EditingPart = null;
		if (BelleMex.Instance.LoadedFile != null)
			BelleMex.Instance.LoadedFile.ActiveModel = BelleMex.Instance.LoadedFile.SubModels[0];
		if (callback != null)
			callback();
	}

	/// <summary>
	/// Leaves the assembly being edited, or else the innermost submodel being edited: editing
	/// starts again from the main model down to its parent. A submodel shown by View Submodel
	/// goes back to the main model.
	/// </summary>
	public void HandleReturnToUpperModel(FileBrowserHelper.VoidDelegator callback = null)
	{
		if (AssemblyManager.Instance.EditingPart != null)
		{
			BelleMexWrapper.Instance.EndEditAssemblyBrick();
		}
		else if (SubModelEditingManager.Instance.EditingPart != null)
		{
			List<LDrawPart> path = new List<LDrawPart>(SubModelEditingManager.Instance.EditingPartHList);
			path.RemoveAt(path.Count - 1);
			SubModelEditingManager.Instance.EditingPart = null;
			foreach (LDrawPart part in path)
				SubModelEditingManager.Instance.EditingPart = part;
		}
		else if (BelleMex.Instance.LoadedFile != null)
			BelleMex.Instance.LoadedFile.ActiveModel = BelleMex.Instance.LoadedFile.SubModels[0];
		if (callback != null)
			callback();
	}

	public void HandleModelInfo()
	{
		ModelInfoWindow.Instantiate();
	}

	/// <summary>
	/// Starts the stability test of the given kind, or ends the one running.
	/// </summary>
	public void HandleStablityTest(int testIndex, FileBrowserHelper.VoidDelegator callback = null)
	{
		if (StablitySimulator.Instance.IsSimulationOn)
		{
			StablitySimulator.Instance.TerminateSimulation();
		}
		else
		{
			if (ADPFilterResultInfo.Current != null)
				ADPFilterResultInfo.Current.Hide();
			StablitySimulator.Instance.SimulateStablity(testIndex);
		}
		if (callback != null)
			callback();
	}

	#endregion

	#region View

	public void HandleZoomIn()
	{
		if (ViewportsManager.Instance.CurrentViewport != null)
			ViewportsManager.Instance.CurrentViewport.zoomIn();
	}

	public void HandleZoomOut()
	{
		if (ViewportsManager.Instance.CurrentViewport != null)
			ViewportsManager.Instance.CurrentViewport.zoomOut();
	}

	public void HandleZoomToFit()
	{
		if (ViewportsManager.Instance.CurrentViewport != null)
			ViewportsManager.Instance.CurrentViewport.zoomToFit();
	}

	/// <summary>
	/// The camera turns about pos from now on.
	/// </summary>
	public void HandleSetAsOrigin(OrbitControl orbitControl, Vector3 pos, FileBrowserHelper.VoidDelegator callback = null)
	{
		orbitControl.TargetPos = pos;
		orbitControl.IsNeedToSetTransform = true;
		if (callback != null)
			callback();
	}

	public void HandleEnterFullScreen(FileBrowserHelper.VoidDelegator callback = null)
	{
		Screen.fullScreen = true;
		if (callback != null)
			callback();
	}

	public void HandleExitFullScreen(FileBrowserHelper.VoidDelegator callback = null)
	{
		Screen.fullScreen = false;
		if (callback != null)
			callback();
	}

	/// <summary>
	/// isShow true shows the recently used parts widget, false closes it.
	/// </summary>
	public void HandleSetRecentWidget(bool isShow)
	{
		if (isShow)
		{
			Preferences.Instance.RecentWidgetConfig.IsHide = false;
			RecentWidget.Instance();
		}
		else if (RecentWidget.Current != null)
		{
			RecentWidget.Current.Close();
		}
		else
		{
			Preferences.Instance.RecentWidgetConfig.IsHide = true;
		}
	}

	/// <summary>
	/// isShow true opens the side panel, false minimizes it.
	/// </summary>
	public void HandleShowHideSidePanelPanels(bool isShow)
	{
		Preferences.Instance.LayoutInfo.IsRightPanelMinimized = !isShow;
	}

	public void HandleHideAllPanels()
	{
		Preferences.Instance.LayoutInfo.IsRightPanelMinimized = true;
		Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized = true;
	}

	public void HandleShowAllPanels()
	{
		Preferences.Instance.LayoutInfo.IsRightPanelMinimized = false;
		Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized = false;
	}

	public void HandleHideGround()
	{
		GameWorld.Current.IsHidedGround = true;
	}

	public void HandleShowGround()
	{
		GameWorld.Current.IsHidedGround = false;
	}

	public void HandlePerspective()
	{
		if (ViewportsManager.Instance.CurrentViewport != null)
			ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Free);
	}

	/// <summary>
	/// orientation names a CameraOrientationT ("Front", "Top", "Orthogonal"...); "Orthographic"
	/// is taken for "Orthogonal". Other names change nothing.
	/// </summary>
	public void HandleSetCameraOrientation(string orientation)
	{
		if (ViewportsManager.Instance.CurrentViewport == null)
			return;
		if (orientation.Equals("Orthographic", StringComparison.OrdinalIgnoreCase))
			orientation = "Orthogonal";

		CameraOrientationT orientationT;
		try
		{
			orientationT = (CameraOrientationT)Enum.Parse(typeof(CameraOrientationT), orientation, true);
		}
		catch (ArgumentException)
		{
			return;
		}
		ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(orientationT);
	}

	#endregion

	#region Render

	public void HandleRenderImage_Eyesight()
	{
		RenderImageWindow window = RenderImageWindow.Instantiate();
		window.onSubmitPov = delegate (PovConfig povConf) { StartCoroutine(BelleMexWrapper.Instance.renderModelByPov(povConf, true)); };
		window.onSubmitEyesight = delegate (string fileName, byte[] geometryData, TELBEVEXRendererConfig conf, TELBEVEXCameraInfo cameraInfo)
		{
			StartCoroutine(BelleMexWrapper.Instance.renderModelByEyesight(fileName, geometryData, conf, cameraInfo, true));
		};
		window.onAddToQueuePov = OnHandleRenderQueueByPov;
		window.onAddToQueueEyesight = OnHandleRenderQueueByEyesight;
	}

	/// <summary>
	/// Without a callback, opens the photo-real render dialog. With one, exports the model's
	/// geometry for the open dialog (its DaeData) and then calls back.
	/// </summary>
	public void HandleRenderImage_TELBEVEX(FileBrowserHelper.VoidDelegator callback = null)
	{
		if (callback == null)
		{
			TELBEVEXRenderDialog.Instantiate();
			return;
		}
		StartCoroutine(PrepareTELBEVEXGeometry_CO(callback));
	}

	IEnumerator PrepareTELBEVEXGeometry_CO(FileBrowserHelper.VoidDelegator callback)
	{
		if (!Directory.Exists(StudioPathInfoManager.PhotoRealisticRendererCachedDataDirectory))
			Directory.CreateDirectory(StudioPathInfoManager.PhotoRealisticRendererCachedDataDirectory);
		string daeFilePath = StudioPathInfoManager.GetTempFilePath(StudioPathInfoManager.PhotoRealisticRendererCachedDataDirectory, ".dae");

		byte[] geometryData = null;
		// No config, as the scene exports that paste this geometry have: both then take the stud logo
		// from the render settings, so each logo the scene places has its geometry.
		yield return BelleMex.Instance.exportModelGeometryAsCollada_Eyesight(daeFilePath, null, delegate (byte[] data)
		{
			geometryData = data;
		});

		// Without geometry the dialog would ask again and again, so the callback is skipped.
		if (geometryData == null || TELBEVEXRenderDialog.current == null)
			yield break;
		TELBEVEXRenderDialog.current.DaeData = geometryData;
		callback();
	}

	public void OnHandleRenderByTELBEVEX(string modelName, string mailTo, byte[] geometryData)
	{
		StartCoroutine(BelleMexWrapper.Instance.renderModelByTELBEVEX(modelName, mailTo, geometryData));
	}

	public void OnHandleRenderByTELBEVEXWithSteps(string modelName, string mailTo, byte[] geometryData)
	{
		StartCoroutine(BelleMexWrapper.Instance.renderModelByTELBEVEXWithSteps(modelName, mailTo, geometryData));
	}

	public void OnHandleRenderByTELBEVEXWithRotation(string modelName, string mailTo, byte[] geometryData)
	{
		StartCoroutine(BelleMexWrapper.Instance.renderModelByTELBEVEXWithRotation(modelName, mailTo, geometryData));
	}

	/// <summary>
	/// Queues a POV-Ray render of the current scene.
	/// </summary>
	public void OnHandleRenderQueueByPov(PovConfig povConf)
	{
		StartCoroutine(BelleMexWrapper.Instance.renderModelByPov(povConf, false));
	}

	/// <summary>
	/// Queues a photo-real render of the current scene into fileName.
	/// </summary>
	public void OnHandleRenderQueueByEyesight(string fileName, byte[] geometryData, TELBEVEXRendererConfig conf, TELBEVEXCameraInfo cameraInfo)
	{
		StartCoroutine(BelleMexWrapper.Instance.renderModelByEyesight(fileName, geometryData, conf, cameraInfo, false));
	}

	/// <summary>
	/// Catalogue renders, one image a part. Each row of the tab-separated input file after its
	/// header names a part: catalogue item number, then optionally the LDraw file name (looked up
	/// from the item number when empty) and an LDraw colour code (the building palette's colour
	/// when missing). The part, turned by its render angle offset, is framed so that its diagonal
	/// covers diagonalBase pixels for a 1x1 brick and diagonalIncr more for each further 1x1
	/// diagonal of its size, within the image less the padding. The images go as
	/// "&lt;item&gt;_&lt;colour&gt;.png" into a folder named after the input file, beside it.
	/// </summary>
	public void OnHandleRenderForSoho(string inputFilePath, int sampleNum, int width, int height, int paddingX, int paddingY, int diagonalBase, int diagonalIncr, bool showLogo, bool isOrthographic, Color floorColor)
	{
		StartCoroutine(RenderForSoho_CO(inputFilePath, sampleNum, width, height, paddingX, paddingY, diagonalBase, diagonalIncr, showLogo, isOrthographic, floorColor));
	}

	IEnumerator RenderForSoho_CO(string inputFilePath, int sampleNum, int width, int height, int paddingX, int paddingY, int diagonalBase, int diagonalIncr, bool showLogo, bool isOrthographic, Color floorColor)
	{
		Viewport viewport = ViewportsManager.Instance.CurrentViewport;
		if (viewport == null)
			yield break;

		string[] lines = File.ReadAllLines(inputFilePath);
		string outputDirectory = Path.Combine(Path.GetDirectoryName(inputFilePath), Path.GetFileNameWithoutExtension(inputFilePath) + "_renders");
		Directory.CreateDirectory(outputDirectory);
		if (!Directory.Exists(StudioPathInfoManager.PhotoRealisticRendererCachedDataDirectory))
			Directory.CreateDirectory(StudioPathInfoManager.PhotoRealisticRendererCachedDataDirectory);
		string daeFilePath = StudioPathInfoManager.GetTempFilePath(StudioPathInfoManager.PhotoRealisticRendererCachedDataDirectory, ".dae");

		TELBEVEXRendererConfig conf = new TELBEVEXRendererConfig();
		conf.ImageWidth = width;
		conf.ImageHeight = height;
		conf.Samples = sampleNum;
		conf.IsUsingLegoLogoOnStud = showLogo;
		conf.IsTransBg = floorColor.a == 0f;
		conf.IsShowGround = floorColor.a != 0f;
		conf.GroundColor = floorColor;

		// The viewport's camera frames each part and is put back afterwards.
		CameraControlInfo savedCamera = new CameraControlInfo();
		viewport.OrbitControl.exportTo(savedCamera);
		bool savedOrthographic = viewport.IsOrthogonalViewMode;
		Camera camera = viewport.ViewportCamera_go.GetComponent<Camera>();
		float savedOrthographicSize = camera.orthographicSize;

		float diagonal1x1 = ModelLibrary.Instance.getModelForFileName("3005.dat").Bounds.size.magnitude;
		float usableDiagonal = new Vector2(width - 2 * paddingX, height - 2 * paddingY).magnitude;

		ProgressBox.Instance(true, true);
		ProgressBox.current.Text = "Rendering for catalog...";
		for (int i = 1; i < lines.Length && ProgressBox.current != null && !ProgressBox.current.IsAborted; i++)
		{
			ProgressBox.current.setProgressInfo(i, lines.Length - 1);
			string[] tokens = lines[i].Split('\t');
			string itemNo = tokens[0].Trim();
			if (itemNo.Length == 0)
				continue;
			string ldrawName = tokens.Length > 1 ? tokens[1].Trim() : string.Empty;
			if (ldrawName.Length == 0)
				ldrawName = PartIdInfoManager.Instance.GetLDrawItemNoFromBL(itemNo);
			if (string.IsNullOrEmpty(ldrawName))
			{
				Debug.Log("Catalog render: no LDraw part for " + itemNo);
				continue;
			}
			if (!ldrawName.ToLower().EndsWith(".dat"))
				ldrawName += ".dat";
			int colorCode;
			if (tokens.Length < 3 || !int.TryParse(tokens[2].Trim(), out colorCode))
				colorCode = BelleMex.Instance.BuildingPaletteColor.LDrawColorCode;

			LDrawModel partModel = ModelLibrary.Instance.getModelForFileName(ldrawName);
			Vector3 angle = (partModel.PartInfo != null) ? partModel.PartInfo.renderAngleOffset : Vector3.zero;
			Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(angle), Vector3.one);
			LDrawFile catalogFile = new LDrawFile();
			catalogFile.initWithLines(new string[] {
				"0 FILE catalog_render.ldr",
				"0 catalog_render",
				"0 Name: catalog_render.ldr",
				string.Format(System.Globalization.CultureInfo.InvariantCulture, "1 {0} 0 0 0 {1} {2} {3} {4} {5} {6} {7} {8} {9} {10}",
					colorCode, m.m00, m.m01, m.m02, m.m10, m.m11, m.m12, m.m20, m.m21, m.m22, ldrawName)
			});
			Bounds bounds = catalogFile.ActiveModel.Bounds;

			float sizeRatio = diagonal1x1 > 0f ? bounds.size.magnitude / diagonal1x1 : 1f;
			float pixelDiagonal = Mathf.Min(diagonalBase + diagonalIncr * Mathf.Max(0f, sizeRatio - 1f), usableDiagonal);
			// World units per pixel, so the part's diagonal covers pixelDiagonal pixels.
			float unitsPerPixel = bounds.size.magnitude / Mathf.Max(1f, pixelDiagonal);

			CameraControlInfo cameraControl = new CameraControlInfo();
			cameraControl.targetPos = bounds.center;
			cameraControl.zoomDistance = (height * unitsPerPixel / 2f) / Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2f);
			viewport.OrbitControl.apply(cameraControl, false, true);
			viewport.IsOrthogonalViewMode = isOrthographic;
			camera.orthographicSize = height * unitsPerPixel / 2f;
			yield return null;

			TELBEVEXCameraInfo cameraInfo = new TELBEVEXCameraInfo(camera);
			byte[] image = null;
			string name = itemNo + "_" + colorCode;
			yield return BelleMex.Instance.exportModelAsCollada_Eyesight(daeFilePath, catalogFile, null, conf, cameraInfo, delegate (byte[] data)
			{
				image = TELBEVEXRenderDialog.RequestRenderForSoho(name, null, data, width, sampleNum, conf);
			});
			if (image != null)
				File.WriteAllBytes(Path.Combine(outputDirectory, SafeFileName(name) + ".png"), image);
		}
		if (ProgressBox.current != null)
			ProgressBox.current.Complete();

		viewport.OrbitControl.apply(savedCamera, false, true);
		viewport.IsOrthogonalViewMode = savedOrthographic;
		camera.orthographicSize = savedOrthographicSize;
	}

	#endregion

	#region Online

	/// <summary>
	/// True when signed in; otherwise shows the sign-in panel and gives false.
	/// </summary>
	bool IsLoggedInOrAsk()
	{
		if (PriviNexManager.Instance.IsLoggedIn)
			return true;
		HandleLogIn();
		return false;
	}

	public void HandleLogIn()
	{
		if (Toolbar_LogIntoPriviNex.Current != null)
			Toolbar_LogIntoPriviNex.Current.ShowLoginPanel();
	}

	public void HandleLogOut()
	{
		PriviNexManager.Instance.logOut();
	}

	public void HandleUploadToMyBaseplate()
	{
		if (!IsLoggedInOrAsk())
			return;
		AnswerUpload(UploadToMyModelsDialog.Instantiate());
	}

	/// <summary>
	/// What the upload dialog tells when it is done: the uploaded message, or that it failed.
	/// </summary>
	public static void AnswerUpload(UploadToMyModelsDialog dialog)
	{
		dialog.onSuccessUpload = delegate(string modelName) { UploadToMyModelsMessage.Instantiate().ModelName = modelName; };
		dialog.onFail = delegate { OkayWindow.Instantiate("The model could not be uploaded to My Studio.", "Upload to My Studio"); };
	}

	/// <summary>
	/// Opens the signed-in user's models on the service's site.
	/// </summary>
	public void HandleGotoMyBaseplate()
	{
		if (!IsLoggedInOrAsk())
			return;
		Application.OpenURL(PriviNexAPIClient.ServiceURL + "/mymodels");
	}

	/// <summary>
	/// Sends the parts of the current model (through its submodels) as a new wanted list, under a
	/// name the user gives.
	/// </summary>
	public void HandleAddToWantedList()
	{
		if (!IsLoggedInOrAsk())
			return;

		TextInputWindow window = TextInputWindow.Instantiate("Wanted list name", "Add to Wanted List", BelleMex.Instance.LoadedFile.ActiveModel.ModelName);
		window.onSubmit += delegate (string name)
		{
			if (PriviNexManager.Instance.AddToWantedList(name.Trim(), PartQuantitiesOfActiveModel()))
				OkayWindow.Instantiate("The wanted list \"" + name.Trim() + "\" was added.", "Add to Wanted List");
			else
				OkayWindow.Instantiate("The wanted list could not be added.", "Add to Wanted List");
		};
	}

	static Dictionary<LDrawPart, int> PartQuantitiesOfActiveModel()
	{
		return ModelInfoWindow.calculateQtyOfPart(ModelInfoWindow.partsoutModel(BelleMex.Instance.LoadedFile.ActiveModel));
	}

	/// <summary>
	/// With a session open, offers to leave it. Otherwise asks whether to host the current model or
	/// join another builder, then for the host name and the session's password. Building together
	/// needs a signed-in user, as the menus show.
	/// </summary>
	public void HandleBuildTogether()
	{
		CollaborationManager collaboration = CollaborationManager.current;
		if (collaboration == null || !IsLoggedInOrAsk())
			return;

		if (collaboration.TargetFile != null)
		{
			YesNoWindow leaveWindow = YesNoWindow.Instantiate("Leave the Build Together session?", "Build Together", "Leave", "Stay", true);
			leaveWindow.onSubmit += delegate (bool isYes)
			{
				if (isYes)
					collaboration.Close();
			};
			return;
		}

		YesNoWindow window = YesNoWindow.Instantiate("Host the current model for others to join, or join another builder's session?", "Build Together", "Host", "Join", true);
		window.onSubmit += delegate (bool isHost)
		{
			if (isHost)
			{
				TextInputWindow passwordWindow = TextInputWindow.Instantiate("Password for the session", "Host Build Together");
				passwordWindow.onSubmit += delegate (string password)
				{
					collaboration.host(BuildTogetherPort, password);
				};
			}
			else
			{
				TextInputWindow hostWindow = TextInputWindow.Instantiate("Host name", "Join Build Together");
				hostWindow.onSubmit += delegate (string hostname)
				{
					TextInputWindow passwordWindow = TextInputWindow.Instantiate("Password for the session", "Join Build Together");
					passwordWindow.onSubmit += delegate (string password)
					{
						collaboration.join(hostname.Trim(), password);
					};
				};
			}
		};
	}

	#endregion

	#region Instruction maker and contest

	/// <summary>
	/// Switches to the instruction maker, after the notice unless it was turned off.
	/// </summary>
	public void HandleInstMaker()
	{
		if (!Preferences.Instance.BelleMexConfig.DontShowSwitchingToInstructionModeDialog2)
			SwitchingToInstructionMakerDialog.Instantiate();
		else
			HandleInstMaker2();
	}

	/// <summary>
	/// Loads the instruction maker's scene; the loaded model goes along (BelleMex lives on). The
	/// settings are saved first, as at quit, since the instruction maker reads them back.
	/// </summary>
	public void HandleInstMaker2()
	{
		SelectionManager.Instance.clearSelection();
		UndoRedoManager.Instance.clear();
		Preferences.Instance.SaveAll();
		SceneManager.LoadScene(InstructionMakerSceneName);
	}

	/// <summary>
	/// Starts a new contest build: a new empty model with the contest palette in the building
	/// palette.
	/// </summary>
	public void handleADP()
	{
		Bucket contestPalette = BucketLibrary.Instance.getPalette(ContestPaletteName);
		if (contestPalette == null || !contestPalette.IsAContestPalette)
		{
			OkayWindow.Instantiate("The contest palette \"" + ContestPaletteName + "\" is not installed.", "Contest");
			return;
		}

		BelleMexWrapper.Instance.newEmptyModel();
		BucketLibrary.Instance.CurrentPalette = contestPalette;
		BucketLibrary.Instance.ReloadPalette();
	}

	#endregion

	#region Palettes

	/// <summary>
	/// The palette entry of a part: its library file and, when withColor, its colour (16, the
	/// inherited colour, otherwise).
	/// </summary>
	static BucketItem BucketItemOf(LDrawPart part, bool withColor)
	{
		BucketItem item = new BucketItem();
		item.ModelFileName = part.PartName;
		string blItemNo = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(part.PartName);
		item.ModelName = string.IsNullOrEmpty(blItemNo) ? Path.GetFileNameWithoutExtension(part.PartName) : blItemNo;
		item.Description = part.Model != null ? part.Model.Description : part.PartName;
		item.ColorCode = withColor ? part.ColorCode : 16;
		return item;
	}

	/// <summary>
	/// Puts the selected bricks at the front of the recently used parts. Submodels are not library
	/// parts and are left out.
	/// </summary>
	public static void HandleAddSelectedBricksToRecent()
	{
		Bucket recent = BucketLibrary.Instance.Recent;
		if (recent == null)
			return;
		foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
		{
			if (part.Model == null || part.Model.IsSavedAsSubModel)
				continue;
			recent.addItemToFirst(BucketItemOf(part, true));
		}
	}

	/// <summary>
	/// Adds the selected bricks to a palette, with their colours when withColor. Submodels are
	/// left out (they go to submodel palettes).
	/// </summary>
	public static void HandleAddSelectedBricksToFolder(Bucket bucket, bool withColor)
	{
		foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
		{
			if (part.Model == null || part.Model.IsSavedAsSubModel)
				continue;
			bucket.addItem(BucketItemOf(part, withColor));
		}
		BucketLibrary.Instance.writeFolderToLocal();
		BucketLibrary.Instance.notifyBucketLibraryChanged();
	}

	/// <summary>
	/// Adds the selected submodels to a submodel palette. Each is written, with the submodels it
	/// holds, as a model file into the submodel palettes' folder, where the model library finds it
	/// when the palette places it.
	/// </summary>
	public static void HandleAddSelectedBricksToSubmodelFolder(Bucket bucket)
	{
		string directory = StudioPathInfoManager.DefaultSubmodelPaletteModelDataDirectory;
		if (!Directory.Exists(directory))
			Directory.CreateDirectory(directory);

		foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
		{
			if (part.Model == null || !part.Model.IsUserLevelSubModel)
				continue;

			string fileName = FreeSubmodelFileName(directory, part.Model.FileName);
			File.WriteAllText(directory + fileName, WriteSubmodelFile(part.Model, fileName));

			BucketItem item = new BucketItem();
			item.ModelFileName = fileName;
			item.ModelName = part.Model.ModelName;
			item.Description = part.Model.ModelName;
			item.ColorCode = 16;
			bucket.addItem(item);
		}
		BucketLibrary.Instance.writeFolderToLocal();
		BucketLibrary.Instance.notifyBucketLibraryChanged();
	}

	/// <summary>
	/// "car.ldr" when that file does not exist yet, else "car 2.ldr", "car 3.ldr"...
	/// </summary>
	static string FreeSubmodelFileName(string directory, string fileName)
	{
		string baseName = Path.GetFileNameWithoutExtension(fileName);
		string extension = Path.GetExtension(fileName);
		if (string.IsNullOrEmpty(extension))
			extension = ".ldr";
		string candidate = baseName + extension;
		for (int n = 2; File.Exists(directory + candidate); ++n)
			candidate = baseName + " " + n + extension;
		return candidate;
	}

	/// <summary>
	/// The model under fileName as the first "0 FILE" section, then every submodel it holds, each
	/// once.
	/// </summary>
	static string WriteSubmodelFile(LDrawModel model, string fileName)
	{
		Dictionary<string, string> nameConversion = new Dictionary<string, string>();
		nameConversion[model.FileName.ToLower()] = fileName;

		List<LDrawModel> models = new List<LDrawModel>();
		CollectSubmodels(model, models);

		StringBuilder stringBuilder = new StringBuilder();
		foreach (LDrawModel m in models)
			m.writeToBuilder(false, stringBuilder, true, nameConversion);
		return stringBuilder.ToString();
	}

	static void CollectSubmodels(LDrawModel model, List<LDrawModel> models)
	{
		if (models.Contains(model))
			return;
		models.Add(model);
		if (model.SubLDrawPartsList == null)
			return;
		foreach (LDrawPart part in model.SubLDrawPartsList)
		{
			if (part.Model != null && part.Model.IsSavedAsSubModel)
				CollectSubmodels(part.Model, models);
		}
	}

	#endregion
}
