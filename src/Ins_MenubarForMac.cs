/*
 * Runs the macOS menu bar through a native "MenuBar" plugin, and only in a Mac player build. Start
 * builds the native menu and subscribes to recent-file, undo/redo and selection-change events.
 * Each Update drains the plugin's queue of command strings and routes them to recent-file handling
 * or the active menu handler, then refreshes the enabled state and titles of items. A selection
 * change only raises a flag, so the selection-based refresh runs once in the next frame. Items are
 * always addressed by their original title, even after setName has changed the visible text.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class Ins_MenubarForMac : MonoBehaviour
{
    /// <summary>
    /// Set by HandleSelectingComponentChanged and cleared by Update before the refresh runs, so
    /// many selection events in one frame cost one refresh.
    /// </summary>
    private bool isNeedToUpdateMenuBySeletionState;
	
	[DllImport("MenuBar")]
	private static extern void initMenuBarForIns();
	[DllImport("MenuBar")]
	private static extern void initMenuBarForBuild();

	[DllImport ("MenuBar")]
	private static extern int getCommandSize();
	
	[DllImport ("MenuBar")]
	private static extern IntPtr getCommand();

	[DllImport ("MenuBar")]
	private static extern void removeCommand();

	[DllImport ("MenuBar")]
	private static extern bool isInitialized();
	
	[DllImport ("MenuBar")]
	private static extern void enable (string target);
	
	[DllImport ("MenuBar")]
	private static extern void enableAction (string target);

	
	[DllImport ("MenuBar")]
	private static extern void disable (string target);

	[DllImport ("MenuBar")]
	private static extern void disableAction (string target);
	
	[DllImport ("MenuBar")]
	private static extern void setCheck (string target, bool state);
	
	[DllImport ("MenuBar")]
	private static extern void setName (string target, string newName);

	[DllImport ("MenuBar")]
	private static extern void addMenuItem (string target, string newMenuItemName, bool isRegisterToMap);

	[DllImport ("MenuBar")]
	private static extern void addSeparator (string target);

	[DllImport ("MenuBar")]
	private static extern void clearSubMenu (string target);

	[DllImport ("MenuBar")]
	private static extern void setVersion (string target);
	
	/// <summary>
	/// Called every frame from updateMenuItemGeneral with Screen.fullScreen; the target key stays
	/// "Enter Full Screen" whichever text is shown.
	/// </summary>
	private void ChangeFullScreenLabel (bool isFullScreen)
	{
		const string Target ="Enter Full Screen";
		string enterFullScreen = Target;
		string exitFullScreen = "Exit Full Screen";
		if (isFullScreen == true)
		{
			setName(Target, exitFullScreen);
		}
		else
		{
			setName(Target, enterFullScreen);
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if(Application.isEditor)
			return;
		
		// Start only initializes the native menu on OSXPlayer, so no plugin call below may run on
		// any other platform.
		if (Application.platform != RuntimePlatform.OSXPlayer)
		{
			return;
		}
	
		// コマンドの取得
		for (int size = getCommandSize();size > 0;size = getCommandSize())
		{
			// The text is copied into a managed string before removeCommand drops the entry; the
			// loop asks getCommandSize again on each pass and stops once the queue is empty.
			string command = Marshal.PtrToStringAnsi(getCommand());
			removeCommand();
			
			handleCommand(command);
		}
	    
        // The flag is cleared before the refresh, so a selection event raised during the refresh
        // is handled next frame.
        if (isNeedToUpdateMenuBySeletionState == true)
        {
            isNeedToUpdateMenuBySeletionState = false;
            updateMenuItemBySelectionState();
        }
    
        // Clipboard, page-design mode, save state and full-screen title are polled every frame
        // rather than driven by events.
        updateMenuItemGeneral();
	}

    /// <summary>
    /// Expects "Select:&lt;titles&gt;:&lt;x&gt;", with the item's title path joined by newlines;
    /// anything else is ignored, and so is every command while a tagged message box is filtering
    /// events.
    /// </summary>
    private void handleCommand(string command)
	{
		// filter
		if (command == null) { return; }

        // メッセージボックスがある場合は処理に反映しない
        // Macで選択したメニューバーを記録し、Ins_MenuHandlerで行おうかと思いましたが、
        // 上位処理に伝導することが大変過ぎるので、やめておいたほうがよいだろうと考え、暫定対応としてこちらに実装しました。
        // 本来ならやりたいです
		if (UICamera.filterEventNotifyByTag.Count != 0) return;
		
		// Exactly three colon-separated parts are required; for example "Select:File\nOpen
		// Recent\ncar.io:x" gives ["Select", "File\nOpen Recent\ncar.io", "x"].
		string[] ret = command.Split(new char[] { ':' });
		if (ret.Length != 3)
		{ return; }
		
		if (!ret[0].Equals ("Select")) { return; }
		
		// 処理に割り当てる
		string[] commandTrees = ret[1].Split (new char[] { '\n' });
		// Continuing the example, the titles are ["File", "Open Recent", "car.io"]; the
		// second-to-last is "Open Recent", so the last entry is taken as a file path, or as the
		// clear action if it is "Clear Recent List".
		if (commandTrees.Length > 1 && commandTrees[commandTrees.Length - 2].Equals("Open Recent"))
		{
			RecentlyOpenedModels recent = Preferences.Instance.RecentlyOpenedModels;
			string path = commandTrees[commandTrees.Length - 1];
			if (path.Equals("Clear Recent List"))
			{
				recent.Clear();
			}
			else
			{
				BelleMexWrapper.Instance.openModelByPath(path);
			}
		}
		else
		{
			// Other items pass only their leaf title, so "Edit\nCopy" reaches the handler as
			// "Copy"; with no current handler the command is dropped.
			string commandName = commandTrees[commandTrees.Length - 1];
			if(Ins_MenuHandler.Current != null)
				Ins_MenuHandler.Current.handleMenuSelection (commandName);
		}
	}
	
    private void updateLoginState()
	{
		if (PriviNexManager.Instance.IsLoggedIn)
		{
			setName("Log in...", PriviNexManager.Instance.UserId);
			enable("Log Out");
			disableAction("Log in...");
			enable("Upload to My Baseplate...");
			enable("Build Together");
		}
		else
		{
			setName("Log in...", "Log in...");
			disable("Log Out");
			enableAction("Log in...");
			disable("Upload to My Baseplate...");
			disable("Build Together");
		}
	}
	
	/// <summary>
	/// Rebuilds the submenu from scratch whenever the recent list changes; entries are added from
	/// the end of the list backwards, so [a, b] shows b, a, a separator, then "Clear Recent List".
	/// That item is disabled when the list is empty, and no separator is added then.
	/// </summary>
	private void updateOpenRecentMenu()
	{ 
		clearSubMenu("Open Recent");
		for (int index = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count - 1; index >= 0; --index)
		{
			string path = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList[index];
			addMenuItem("Open Recent", path, false);
		}
		
		if (Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count != 0)
		{
			addSeparator("Open Recent");
		}
		addMenuItem("Open Recent", "Clear Recent List", true);
		
		if (Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count == 0)
		{
			disable("Clear Recent List");
		}
	}

	private void updateMenuItemByUndoRedo()
	{
		if (UndoRedoManager.Instance.IsEmpty_Redo)
		{
			disable("Redo");
		}
		else
		{
			enable("Redo");
		}

		if (UndoRedoManager.Instance.IsEmpty_Undo)
		{
            disable("Undo");
		}
		else
		{
            enable("Undo");
		}
	}

	/// <summary>
	/// Paste is enabled only when the clipboard manager holds something and no text box has focus.
	/// </summary>
	private void updateMenuItemGeneral()
	{
		if (CopyNPasteManager.Instance.IsEmpty)
		{
			disable("Paste");
		}
		// focus in textbox
		else if (KeyboardShortCutManager.IsFocusInTextBox())
		{
			disable("Paste");
		}
		else
		{
            enable("Paste");
		}

		// ページデザインモードの場合だけ、ナビゲーターとアトリビュートボタンを表示する
		if (InstructionModeUIManager.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
		{
			enable("Hide Navigator");
			enable("Hide Inspector");
		}
		else
		{
			disable("Hide Navigator");
			disable("Hide Inspector");
		}

		if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Navigator.Current.IsHide)
		{
			setName("Hide Navigator", "Show Navigator");
		}
		else
		{
			setName("Hide Navigator", "Hide Navigator");
		}

		if (Ins_PageDesign_Properties.current != null && Ins_PageDesign_Properties.current.IsHide)
		{
			setName("Hide Inspector", "Show Inspector");
		}
		else
		{
			setName("Hide Inspector", "Hide Inspector");
		}

		// Save is left untouched until the plugin reports that it has finished initializing.
		if (BelleMex.Instance.IsLoadedFileChanged)
		{
            if (isInitialized())
            {
				enable("Save");
			}
		}
		else
        {
            if (isInitialized())
            {
                disable("Save");
            }
		}

		ChangeFullScreenLabel(Screen.fullScreen);
    }

    /// <summary>
    /// With no page view the items keep whatever state they were last given.
    /// </summary>
    private void updateMenuItemBySelectionState()
    {
		if (Ins_PageDesign_PageView.Current == null)
		{
			return;
		}
		
		// Bring Forward, Bring to Front, Send Backward, Send to Back
		if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.None)
		{
			disable("Bring Forward");
			disable("Bring to Front");
			disable("Send Backward");
			disable("Send to Back");
		}
		else
		{
			enable("Bring Forward");
			enable("Bring to Front");
			enable("Send Backward");
			enable("Send to Back");
		}
		
		// Copy, Cut, Delete
		if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image
		    || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text
		    || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow
		    || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide
		    || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide)
		{
			enable("Copy");
			enable("Cut");
		}
		else
		{
			disable("Copy");
			disable("Cut");
		}
		
		// Delete accepts the same types as Copy and Cut plus BOM.
		if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image
		    || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text
		    || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow
		    || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide
		    || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide
		    || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.BOM)
		{
			enable("Delete");
		}
		else
		{
			disable("Delete");
		}
    }

	private void HandleSelectingComponentChanged()
	{
		isNeedToUpdateMenuBySeletionState = true;
	}

	// Use this for initialization
	void Start ()
	{
		// Mac のプレイヤー以外で呼ばれたら何もしない
		if (Application.platform != RuntimePlatform.OSXPlayer)
		{		
			// On other platforms no handlers are subscribed, so Update and these handlers never
			// touch the plugin.
			return;
		}

		// 初期化
		initMenuBarForIns();

		// 自動更新対象を保存

        Preferences.Instance.RecentlyOpenedModels.onChanged += updateOpenRecentMenu;
		UndoRedoManager.Instance.onChanged += updateMenuItemByUndoRedo;
		Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
	}

	/// <summary>
	/// Unsubscribes whether or not Start subscribed; removing a handler that was never added leaves
	/// a delegate unchanged.
	/// </summary>
	void OnDestroy()
	{
		UndoRedoManager.Instance.onChanged -= updateMenuItemByUndoRedo;
		Preferences.Instance.RecentlyOpenedModels.onChanged -= updateOpenRecentMenu;
		Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
	}
}
