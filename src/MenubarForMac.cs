/*
 * Bridges a native macOS menu bar plugin to the app. On a macOS player, Start builds the menu,
 * sets the version text, fills the recent-files submenu and subscribes to recent-file, login,
 * selection and undo/redo changes. Each frame, Update drains the plugin's queue of menu selections
 * through handleCommand, then refreshes item states: selection-dependent items only when a
 * selection change has flagged them, general items every frame. Items are addressed by label text
 * or a newline-separated path, so labels used here must match the native menu. Current is set only
 * at the end of Start on a macOS player and cleared in OnDestroy.
 */
using System.Runtime.InteropServices;
using UnityEngine;

using System.Collections.Generic;

public class MenubarForMac : MonoBehaviour {
	public static MenubarForMac Current = null;

	[DllImport ("MenuBar")]
	private static extern void initMenuBarForBuild();
	[DllImport ("MenuBar")]
	private static extern void initMenuBarForIns();

	[DllImport ("MenuBar")]
	private static extern int getCommandSize();

	[DllImport ("MenuBar")]
	private static extern System.IntPtr getCommand();
	
	[DllImport ("MenuBar")]
	private static extern void removeCommand();
	
	[DllImport ("MenuBar")]
	private static extern bool isInitialized();
	
	[DllImport ("MenuBar")]
	private static extern void enable( string target  );
	
	[DllImport ("MenuBar")]
	private static extern void enableAction( string target );
	
	[DllImport ("MenuBar")]
	private static extern void disable( string target );
	
	[DllImport ("MenuBar")]
	private static extern void disableAction( string target );
	
	[DllImport ("MenuBar")]
	private static extern void setCheck( string target, bool state );
	
	[DllImport ("MenuBar")]
	private static extern void setName( string target, string newName );
	
	[DllImport ("MenuBar")]
	private static extern void addMenuItem( string target, string newMenuItemName, bool isRegisterToMap );

	[DllImport ("MenuBar")]
	private static extern void addSeparator( string target );

	[DllImport ("MenuBar")]
	private static extern void clearSubMenu( string target );

	[DllImport( "MenuBar" )]
	private static extern void setVersion( string target );


	/// <summary>
	/// Set by the selection-changed event and consumed in the next Update, so several selection
	/// changes within one frame cause a single refresh.
	/// </summary>
	bool isNeedToUpdateMenuBySeletionState = false;


	/// <summary>
	/// When true, Undo and Redo menu commands still go through while a dialog is filtering UI
	/// events.
	/// </summary>
	public bool PassUndoRedoForDialog = false;

	/// <summary>
	/// In every setName call in this class the first argument is the item's original label; here
	/// the new name is either the exit label or the original label again.
	/// </summary>
	void ChangeFullScreenLabel( bool isFullScreen ) {
		string originalLabel = "Enter Full Screen";
		string fullScreenLabel = originalLabel;
		string exitFullScreenLabel = "Exit Full Screen";
		
		if( isFullScreen )
		{
			setName( originalLabel, exitFullScreenLabel );
		}
		else
		{
			setName( originalLabel, fullScreenLabel );
		}
	}
	
	// Update is called once per frame
	void Update () {
		// In the editor and on other platforms, no native calls are made.
		if( Application.isEditor || Application.platform != RuntimePlatform.OSXPlayer ) return;
		
		// The queue size is read again after each removal, so commands are handled in arrival
		// order until none remain; each string is copied with PtrToStringAnsi before removeCommand
		// is called.
		for( int n = getCommandSize(); n > 0; n = getCommandSize() ) {
			string	commnad = System.Runtime.InteropServices.Marshal.PtrToStringAnsi( getCommand() );
			removeCommand();

			handleCommand( commnad );
		}

		// Selection-dependent items are updated before the general pass, which may then override
		// Copy, Cut and Paste.
		if( isNeedToUpdateMenuBySeletionState ) {
			isNeedToUpdateMenuBySeletionState = false;
			updateMenuItemBySelectionState();
		}
		updateMenuItemGeneral();
	}



	void handleCommand( string command ) {
		if (command == null)
			return;
		
		// A command must split into exactly three colon-separated tokens with "Select" first, or
		// it is ignored. The middle token is the menu path with levels separated by newlines, and
		// its last level is the item name.
		string[] commandTokens = command.Split( new char[]{':'} );

		if (commandTokens.Length != 
		    3)
			return;
		
		string firstToken = commandTokens[ 0 ];

		if( !firstToken.Equals( "Select" ) ) return;
		
		string menuPath = commandTokens[ 1 ];
		string[] menuPathTokens = menuPath.Split( '\n' );
		string name = menuPathTokens[ menuPathTokens.Length - 1 ];

		// While the UI event filter has entries, Undo and Redo are dropped unless
		// PassUndoRedoForDialog is set.
		if( UICamera.filterEventNotifyByTag.Count > 0 ) {
			if( !PassUndoRedoForDialog ) {
				if( name == "Undo" || name == "Redo" ) return;
			}
		}

		// Items whose parent level is "Open Recent" are model paths: for a path ending "Open
		// Recent\n<model path>" that path is opened, except "Clear Recent List", which empties the
		// list. These commands never reach MenuHandler.
		if( menuPathTokens.Length > 1 ) {
			if( menuPathTokens[ menuPathTokens.Length - 2 ].Equals( "Open Recent" ) ) {
				RecentlyOpenedModels	recentlyOpendModels = Preferences.Instance.RecentlyOpenedModels;

				if( name.Equals( "Clear Recent List" ) ) {
					recentlyOpendModels.Clear();
				}
				else {
					BelleMexWrapper.Instance.openModelByPath( name, false );
				}
				return;
			}
		}

		// Every other command is forwarded by item name alone, so items with the same name in
		// different menus reach MenuHandler in the same way.
		if( MenuHandler.Current != null ) MenuHandler.Current.handleMenuSelection( name, null, true );
	}


	/// <summary>
	/// While logged in, the sign-in item shows the user id and its action is turned off; on logout
	/// it gets its own label back.
	/// </summary>
	void updateLoginState() {
		if( PriviNexManager.Instance.IsLoggedIn ) {
			setName( "Sign in...", PriviNexManager.Instance.UserId );
			enable( "Sign Out" );
			disableAction( "Sign in..." );
			enable( "Upload to My Studio..." );
			enable( "Build Together" );
		}
		else {
			setName( "Sign in...", "Sign in..." );
			disable( "Sign Out" );
			enableAction( "Sign in..." );
			disable( "Upload to My Studio..." );
			disable( "Build Together" );
		}
	}

	void updateOpenRecentMenu() {
		// The submenu is rebuilt from scratch on each change. The list is walked from its last
		// entry to its first, so the last entry appears at the top. The separator is added only
		// when there is at least one path, and Clear Recent List is disabled when the list is
		// empty.
		clearSubMenu( "Open Recent" );

		for( int n = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count-1; n >= 0; --n ) {
			string modelPath = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList[ n ];
			addMenuItem( "Open Recent", modelPath, false );
		}
		if( Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count > 0 ) {
			addSeparator( "Open Recent" );
		}
		addMenuItem( "Open Recent", "Clear Recent List", true );

		if( Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count == 0 ) {
			disable( "Clear Recent List" );
		}
	}

	void updateMenuItemByUndoRedo() {
		if( UndoRedoManager.Instance.IsEmpty_Redo ) disable( "Redo" ); else enable( "Redo" );
		if( UndoRedoManager.Instance.IsEmpty_Undo ) disable( "Undo" ); else enable( "Undo" );
	}

	/// <summary>
	/// Runs every frame. Copy and Cut are touched here only when the clipboard has content: all
	/// three items are disabled while a text box has focus; otherwise Paste is enabled, and Copy
	/// and Cut are enabled only with a non-empty selection. In other cases they keep the state set
	/// by updateMenuItemBySelectionState.
	/// </summary>
	void updateMenuItemGeneral() {
		if( PriviNexManager.Instance.IsLoggedIn ) {
			enable( "Import 3D Model" );
			enable( "Import Mosaic" );
		}
		else {
			disable( "Import 3D Model" );
			disable( "Import Mosaic" );
		}


		if( CopyNPasteManager.Instance.IsEmpty ) {
			disable( "Paste" );
		}
		else {
			if( KeyboardShortCutManager.IsFocusInTextBox() ) {
				disable( "Paste" );
				disable( "Copy" );
				disable( "Cut" );
			}
			else {
				enable( "Paste" );
				if( SelectionManager.Instance.SelectingCount > 0 ){
					enable( "Copy" );
					enable( "Cut" );
				}
			}
		}

		if( BelleMex.Instance.getNumberOfHiddenParts() > 0 ) {
			enable( "Show All" );
		}
		else {
			disable( "Show All" );
		}
		
		if( GameWorld.Current.IsHidedGround ) {
			setName( "Hide Ground", "Show Ground" );
		}
		else {
			setName( "Hide Ground", "Hide Ground" );
		}

		// Save is toggled only after the native side reports it is initialized.
		if( BelleMex.Instance.IsLoadedFileChanged ) {
			if( isInitialized() ) enable( "Save" );
		}
		else {
			if( isInitialized() ) disable( "Save" );
		}

		if( StepList.current == null || StepList.current.SelectedStepItemSetCount() == 0 ) {
			disable( "Remove Step(s)" );
		}
		else {
			enable( "Remove Step(s)" );
		}

		if( ViewportsManager.Instance.IsPossibleToAddNewViewport() ) {
			// The viewport items are addressed by a newline-separated path, in the same form as
			// the paths in incoming commands.
			enable( "Viewport\nAdd Viewport" );
		}
		else {
			disable( "Viewport\nAdd Viewport" );
		}

		if( ViewportsManager.Instance.IsPossibleToRemoveViewport() ) {
			enable( "Viewport\nDelete Viewport" );
		}
		else {
			disable( "Viewport\nDelete Viewport" );
		}

		if( RecentWidget.Current == null ) {
			setName( "Show Recently Used Parts", "Show Recently Used Parts" );
		}
		else {
			setName( "Show Recently Used Parts", "Hide Recently Used Parts" );
		}

		// Without a building palette, this item keeps its last label.
		if( BuildingPalettePanel.Current != null ) {
			if( BuildingPalettePanel.Current.IsCollapsed ) {
				setName( "Expand Building Palette", "Expand Building Palette" );
			}
			else {
				setName( "Expand Building Palette", "Collapse Building Palette" );
			}
		}

		if( Preferences.Instance.LayoutInfo.IsRightPanelMinimized && Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized ) {
			setName( "Hide All Panels", "Show All Panels" );
		}
		else {
			setName( "Hide All Panels", "Hide All Panels" );
		}

		if( Preferences.Instance.LayoutInfo.IsRightPanelMinimized ) {
			setName( "Hide Side Panel", "Show Side Panel" );
		}
		else {
			setName( "Hide Side Panel", "Hide Side Panel" );
		}

		
		ChangeFullScreenLabel( Screen.fullScreen );
	}


	/// <summary>
	/// Runs only when flagged by a selection change.
	/// </summary>
	void updateMenuItemBySelectionState() {
		if( SelectionManager.Instance.SelectingCount == 0 ) {
			disable( "Copy" );
			disable( "Cut" );
			disable( "Delete" );
		}
		else {
			enable( "Copy" );
			enable( "Cut" );
			enable( "Delete" );
		}
		
		// Hide and Show Only Selected Bricks need either selected parts or selected steps.
		if( SelectionManager.Instance.SelectingCount == 0 && ( StepList.current == null || StepList.current.SelectedStepItemSetCount() == 0 ) ) {
			disable( "Hide" );
			disable( "Show Only Selected Bricks" );
		}
		else {
			enable( "Hide" );

			// The label becomes Show only if every selected part is hidden. With steps selected
			// but no parts, the loop does not run, so isAllHided stays true and the label reads
			// Show.
			bool	isAllHided = true;
			foreach( LDrawPart brick in SelectionManager.Instance.SelectingList ) {
				if( !brick.IsHided ) {
					isAllHided = false;
					break;
				}
			}
			if( isAllHided ) setName( "Hide", "Show" );
			else setName( "Hide", "Hide" );

			enable( "Show Only Selected Bricks" );
		}

		// Release Submodel needs exactly one selected part whose model is a user-level submodel or
		// assembly; Edit Submodel also needs it to be a user-level submodel. Create into Submodel
		// needs two or more selected parts.
		if( SelectionManager.Instance.SelectingCount == 1 ) {
			if( SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModelOrAssembly() ) {
				enable( "Release Submodel" );
				if( SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModel ) enable( "Edit Submodel" );
				else disable( "Edit Submodel" );
			}
			else {
				disable( "Release Submodel" );
				disable( "Edit Submodel" );
			}
		}
		else {
			disable( "Release Submodel" );
			disable( "Edit Submodel" );
		}

		if( SelectionManager.Instance.SelectingCount > 1 ) {
			enable( "Create into Submodel" );
		}
		else {
			disable( "Create into Submodel" );
		}
	}


	void HandleSelectingBrickChanged() {
		isNeedToUpdateMenuBySeletionState = true;
	}

	// Use this for initialization
	void Start () {
		// Only the macOS player builds the native menu; elsewhere no handlers are attached and
		// Current stays null.
		if( Application.platform != RuntimePlatform.OSXPlayer ) return;

		initMenuBarForBuild();

        VersionInfoForClient    versionInfo = LocalRepository.Instance.getVersionInfo();
        if (versionInfo != null)
			setVersion( "Version " + versionInfo.version.ToStringForDisplay() );

		updateOpenRecentMenu();

		Preferences.Instance.RecentlyOpenedModels.onChanged += updateOpenRecentMenu;
		PriviNexManager.Instance.onLogInStateChanged += updateLoginState;
		EventDelegate.Add( SelectionManager.Instance.onChanged, HandleSelectingBrickChanged );

		UndoRedoManager.Instance.onChanged += updateMenuItemByUndoRedo;

		// Part Designer stays enabled only when the download URL starts with "http".
		if( !MenuHandler.PartDesignerDownloadURL.StartsWith( "http" ) ) {
			disable( "Part Designer" );
		}

		updateLoginState();
		Current = this;
	}

	/// <summary>
	/// Removes the handlers added in Start.
	/// </summary>
	void OnDestroy() {
		UndoRedoManager.Instance.onChanged -= updateMenuItemByUndoRedo;
		Preferences.Instance.RecentlyOpenedModels.onChanged -= updateOpenRecentMenu;
		PriviNexManager.Instance.onLogInStateChanged -= updateLoginState;
		EventDelegate.Remove( SelectionManager.Instance.onChanged, HandleSelectingBrickChanged );
		Current = null;
	}
}
