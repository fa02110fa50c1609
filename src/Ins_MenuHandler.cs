using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The instruction maker's command hub, as MenuHandler is the builder's: the menus send the text of
/// the chosen entry to handleMenuSelection, the shortcuts and the page items call the Handle*
/// methods. One lives in the instruction maker's scene; Current is set in Awake.
/// </summary>
public class Ins_MenuHandler : MonoBehaviour
{
	public static Ins_MenuHandler Current;

	/// <summary>
	/// The builder's scene, loaded again by HandleReturnToBuildMode.
	/// </summary>
	public static string BuilderSceneName = "Main";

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
	/// Runs the command named by a menu entry's text; case, surrounding spaces and a trailing "..."
	/// do not matter. callback runs once the command has done its work where the command takes one
	/// (opening a file). isFromMenu marks a click in a menu.
	/// </summary>
	public void handleMenuSelection(string menuText, FileBrowserHelper.VoidDelegator callback = null, bool isFromMenu = false)
	{
		if (menuText == null)
			return;

		string command = menuText.Trim().TrimEnd('.', '\u2026').Trim().ToLower();
		switch (command)
		{
		// File
		case "open":
		case "open file":
			HandleOpen(callback);
			break;
		case "open io file":
			FileBrowserHelper.OpenModelIO(callback);
			break;
		case "clear recent list":
			Preferences.Instance.RecentlyOpenedModels.Clear();
			break;
		case "save":
			HandleSaveModel();
			break;
		case "save as":
			HandleSaveAsModel();
			break;
		case "export":
		case "export as":
			if (Ins_MainMenu.Current != null)
				Ins_MainMenu.Current.OnClickExport();
			break;
		case "preferences":
			Ins_PreferencesWindow.Instantiate();
			break;
		case "build mode":
		case "return to build mode":
			HandleReturnToBuildMode();
			break;
		case "exit instruction maker":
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
		case "invert selection":
			InvertSelection();
			break;

		// Arrange
		case "bring forward":
		case "bring to front":
		case "send backward":
		case "send to back":
			HandleDepthCommand(command);
			break;

		// View
		case "hide navigator":
		case "show navigator":
			HandleToggleNavigatorPanel();
			break;
		case "hide inspector":
		case "show inspector":
			HandleToggleInspectorPanel();
			break;
		case "enter full screen":
			HandleEnterFullScreen(callback);
			break;
		case "exit full screen":
			HandleExitFullScreen(callback);
			break;

		// Online
		case "log in":
		case "sign in":
			if (Toolbar_LogIntoPriviNex.Current != null)
				Toolbar_LogIntoPriviNex.Current.ShowLoginPanel();
			break;
		case "log out":
		case "sign out":
			PriviNexManager.Instance.logOut();
			break;
		case "upload to my baseplate":
		case "upload to my studio":
			if (PriviNexManager.Instance.IsLoggedIn)
				MenuHandler.AnswerUpload(UploadToMyModelsDialog.Instantiate());
			break;

		default:
			Debug.Log("Ins_MenuHandler: no command for \"" + menuText + "\"");
			break;
		}
	}

	/// <summary>
	/// Moves the selected page item one step or all the way to the front or the back. For images,
	/// texts, arrows, size and colour guides and parts lists the change is recorded for undo the
	/// way their own context menus record it.
	/// </summary>
	void HandleDepthCommand(string command)
	{
		Ins_PageDesign_PageView pageView = Ins_PageDesign_PageView.Current;
		if (pageView == null || pageView.SelectingComponentDepthController == null)
			return;

		string cmd;
		switch (command)
		{
		case "bring forward":
			cmd = DepthController.CMD_BRING_FORWARD;
			break;
		case "bring to front":
			cmd = DepthController.CMD_BRING_TO_FRONT;
			break;
		case "send backward":
			cmd = DepthController.CMD_SEND_BACKWARD;
			break;
		case "send to back":
			cmd = DepthController.CMD_SEND_TO_BACK;
			break;
		default:
			return;
		}

		System.Func<int> depthOf = null;
		System.Action<int, int> recordDepth = null;
		switch (pageView.SelectingComponentType)
		{
		case Ins_PageDesign_PageView.SelectingComponentT.Image:
			Ins_ImageItemData imageData = pageView.SelectingImageItemMeta.ItemData;
			depthOf = () => imageData.Depth;
			recordDepth = (oldDepth, newDepth) => BelleMexWrapper.Instance.Ins_PageDesign_ImageItem_ChangeDepth(imageData, oldDepth, newDepth, true);
			break;
		case Ins_PageDesign_PageView.SelectingComponentT.Text:
			Ins_TextItemData textData = pageView.SelectingTextItemMeta.ItemData;
			depthOf = () => textData.Depth;
			recordDepth = (oldDepth, newDepth) => BelleMexWrapper.Instance.Ins_PageDesign_TextItem_ChangeDepth(textData, oldDepth, newDepth, true);
			break;
		case Ins_PageDesign_PageView.SelectingComponentT.Arrow:
			Ins_ArrowItemData arrowData = pageView.SelectingArrowItemMeta.ItemData;
			depthOf = () => arrowData.Depth;
			recordDepth = (oldDepth, newDepth) => BelleMexWrapper.Instance.Ins_PageDesign_ArrowItem_ChangeDepth(arrowData, oldDepth, newDepth, true);
			break;
		case Ins_PageDesign_PageView.SelectingComponentT.SizeGuide:
			Ins_SizeGuideItemData sizeGuideData = pageView.SelectingSizeGuideItemMeta.ItemData;
			depthOf = () => sizeGuideData.Depth;
			recordDepth = (oldDepth, newDepth) => BelleMexWrapper.Instance.Ins_PageDesign_SizeGuide_ChangeDepth(sizeGuideData, oldDepth, newDepth, true);
			break;
		case Ins_PageDesign_PageView.SelectingComponentT.ColorGuide:
			Ins_ColorGuideItemData colorGuideData = pageView.SelectingColorGuideItemMeta.ItemData;
			depthOf = () => colorGuideData.Depth;
			recordDepth = (oldDepth, newDepth) => BelleMexWrapper.Instance.Ins_PageDesign_ColorGuide_ChangeDepth(colorGuideData, oldDepth, newDepth, true);
			break;
		case Ins_PageDesign_PageView.SelectingComponentT.BOM:
			Ins_BOMItemData bomData = pageView.SelectingBOMItemMeta.ItemData;
			depthOf = () => bomData.Depth;
			recordDepth = (oldDepth, newDepth) => BelleMexWrapper.Instance.Ins_PageDesign_BOMItem_ChangeDepth(bomData, oldDepth, newDepth, true);
			break;
		}

		if (depthOf == null)
		{
			pageView.SelectingComponentDepthController.HandleDepthControlCmd(cmd);
			return;
		}

		int prevDepth = depthOf();
		pageView.SelectingComponentDepthController.HandleDepthControlCmd(cmd);
		int nextDepth = depthOf();
		// As the items' context menus do: each depth is passed one further in the direction of
		// the move, so 3 to 5 records 2 and 6.
		if (nextDepth > prevDepth)
			recordDepth(prevDepth - 1, nextDepth + 1);
		else
			recordDepth(prevDepth + 1, nextDepth - 1);
	}

	#region File

	public void HandleOpen(FileBrowserHelper.VoidDelegator callback = null)
	{
		FileBrowserHelper.OpenModel(callback);
	}

	public void HandleSaveModel()
	{
		MenuHandler.SaveLoadedModel();
	}

	public void HandleSaveAsModel()
	{
		FileBrowserHelper.SaveModel();
	}

	/// <summary>
	/// Starts the program's exit, which asks about every modified file before it quits.
	/// </summary>
	public void HandleExit(FileBrowserHelper.VoidDelegator callback = null)
	{
		if (Ins_GameWorldForRenderStepPreview.Current != null)
			Ins_GameWorldForRenderStepPreview.Current.handApplicationExit();
		else
			Application.Quit();
		if (callback != null)
			callback();
	}

	/// <summary>
	/// The Exit button's command: the program's exit, as the menu's Exit.
	/// </summary>
	public void HandleExitInstMaker()
	{
		HandleExit();
	}

	/// <summary>
	/// Goes back to the builder's scene; the model goes along (BelleMex lives on).
	/// </summary>
	public void HandleReturnToBuildMode()
	{
		SelectionManager.Instance.clearSelection();
		UndoRedoManager.Instance.clear();
		BelleMex.Instance.LoadedFile.ActiveModel = BelleMex.Instance.LoadedFile.SubModels[0];
		SceneManager.LoadScene(BuilderSceneName);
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
		if (Ins_PageDesign_PageView.Current != null)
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
	/// Deletes the selected page item (image, text, arrow, size guide, colour guide or parts list)
	/// from its slot, and clears the selection.
	/// </summary>
	public void HandleDelete(FileBrowserHelper.VoidDelegator callback = null)
	{
		Ins_PageDesign_PageView pageView = Ins_PageDesign_PageView.Current;
		if (pageView != null)
		{
			Ins_IPageDesign_ContentItemMeta meta = null;
			switch (pageView.SelectingComponentType)
			{
			case Ins_PageDesign_PageView.SelectingComponentT.Image:
				meta = pageView.SelectingImageItemMeta;
				break;
			case Ins_PageDesign_PageView.SelectingComponentT.Text:
				meta = pageView.SelectingTextItemMeta;
				break;
			case Ins_PageDesign_PageView.SelectingComponentT.Arrow:
				meta = pageView.SelectingArrowItemMeta;
				break;
			case Ins_PageDesign_PageView.SelectingComponentT.SizeGuide:
				meta = pageView.SelectingSizeGuideItemMeta;
				break;
			case Ins_PageDesign_PageView.SelectingComponentT.ColorGuide:
				meta = pageView.SelectingColorGuideItemMeta;
				break;
			case Ins_PageDesign_PageView.SelectingComponentT.BOM:
				meta = pageView.SelectingBOMItemMeta;
				break;
			}

			if (meta != null && meta.ParentSlotMeta != null)
			{
				pageView.SetSelectedComponent(null, Ins_PageDesign_PageView.SelectingComponentT.None);
				meta.ParentSlotMeta.RemoveContent(meta);
				meta.Destroy();
			}
		}
		if (callback != null)
			callback();
	}

	/// <summary>
	/// In the step editor, selects the parts of the current step that are not selected and drops
	/// the ones that were.
	/// </summary>
	public void InvertSelection()
	{
		if (Ins_StepEditor.Current == null || Ins_StepEditor.Current.CurrentStep == null)
			return;

		List<LDrawPart> inverted = new List<LDrawPart>();
		foreach (LDrawPrimitive primitive in Ins_StepEditor.Current.CurrentStep.SubPrimitives)
		{
			LDrawPart part = primitive as LDrawPart;
			if (part != null && !SelectionManager.Instance.isAlreadySelecting(part))
				inverted.Add(part);
		}
		SelectionManager.Instance.clearSelection();
		SelectionManager.Instance.addToSelection(inverted);
	}

	#endregion

	#region View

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
	/// Shows or hides the page design's navigator; the page view takes the room.
	/// </summary>
	public void HandleToggleNavigatorPanel()
	{
		Ins_PageDesign_Navigator navigator = Ins_PageDesign_Navigator.Current;
		if (navigator == null)
			return;

		if (navigator.IsHide)
			navigator.Show();
		else
			navigator.Hide();
		UpdatePageViewPanels();
	}

	/// <summary>
	/// Shows or hides the page design's inspector; the page view takes the room.
	/// </summary>
	public void HandleToggleInspectorPanel()
	{
		Ins_PageDesign_Properties inspector = Ins_PageDesign_Properties.current;
		if (inspector == null)
			return;

		if (inspector.IsHide)
			inspector.Show();
		else
			inspector.Hide();
		UpdatePageViewPanels();
	}

	void UpdatePageViewPanels()
	{
		if (Ins_PageDesign_PageView.Current == null)
			return;
		bool isShowNavigator = Ins_PageDesign_Navigator.Current != null && !Ins_PageDesign_Navigator.Current.IsHide;
		bool isShowInspector = Ins_PageDesign_Properties.current != null && !Ins_PageDesign_Properties.current.IsHide;
		Ins_PageDesign_PageView.Current.SetPanelVisibility(isShowNavigator, isShowInspector);
	}

	#endregion
}
