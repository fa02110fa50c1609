/*
 * Runs a step-by-step in-app tutorial as a lazily created singleton. StartTutorial saves parts of
 * the editor state, disables every enabled collider and input handler, then opens a preparation
 * screen whose completion moves the stage counter to 1. Each call to GotoNextTutorial or
 * GotoPrevTutorial shifts m_stage and lets StartTutorialForState build the mission for that stage.
 * Each mission is wired to a helper object's completion check and failure handler. Finish reverses
 * the saved state, and any stage outside 1–18 leads there through the closing screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TutorialManager
{
	/// <summary>
	/// Created on first access to Instance and kept for the rest of the process.
	/// </summary>
	private static TutorialManager _instance = null;
	private static object syncRoot = new System.Object ();
	/// <summary>
	/// Current tutorial step. StartTutorial resets it to 0 and every step change goes through
	/// StartTutorialForState, so stage 0 or anything above 18 falls into that method's default
	/// case.
	/// </summary>
	private int m_stage;
	/// <summary>
	/// Box colliders that disableAllColliders found enabled and turned off. Finish hands them to
	/// restoreColliders; already-disabled colliders are not listed, so they stay off.
	/// </summary>
	private List<BoxCollider> m_initialBoxColliders;
	private List<MeshCollider> m_initialMeshColliders;
	/// <summary>
	/// Set once the new empty model finishes opening in stage 1, so Finish can close the tab that
	/// shows it.
	/// </summary>
	private LDrawFile m_ldrawfileForTutorial;
	
	/// <summary>
	/// Vertical-palette flag as it was before StartTutorial forced it off; Finish writes it back.
	/// </summary>
	bool originalBuildingPaletteLayout;
	/// <summary>
	/// True only when the recent widget was open at start, so Finish reopens it only in that case.
	/// </summary>
	bool isNeedToShowRecentAtEnd;
	
	private TutorialManager ()
	{
	}
	
	/// <summary>
	/// Static, so other code can check it without the singleton. It is true between StartTutorial
	/// and the end of Finish.
	/// </summary>
	public static bool IsOnTutorialMode {
		get;
		set;
	}
	
	public static TutorialManager Instance {
		
		// The lock is taken on every read, not only the first. This keeps two threads from each
		// creating an instance.
		get {
			
			lock (syncRoot) {
				
				if (_instance == null) {
					_instance = new TutorialManager ();
					
				}
			}
			
			return _instance;
		}
	}
	
	public void StartTutorial ()
	{
		// Starts at 0 because the preparation screen's onComplete calls GotoNextTutorial, which
		// makes the first real stage 1.
		m_stage = 0;
		
		GameObject overlayPanel = GameObject.Find ("PanelForOverlay");
		if (overlayPanel != null) {
			
			// Clear overlays made by tutorial
			for (int i = overlayPanel.transform.childCount - 1; i >= 0; i--) {
				// Walking children from the last index down keeps the remaining indices valid
				// while DestroyImmediate removes them at once. Only children named "Shadow"
				// survive.
				if (!overlayPanel.transform.GetChild (i).gameObject.name.Equals ("Shadow")) {
					GameObject.DestroyImmediate (overlayPanel.transform.GetChild (i).gameObject);
				}
			}
		}
		
		// disable all other box collider
		m_initialBoxColliders = disableAllColliders ();
		
		// Of the settings changed here, Finish restores this flag, the event-ignore flags, the
		// colliders, the recent widget and the palette layout. Snap-in, selection mode and the
		// master palette keep the values set below.
		KeyboardShortCutManager.current.IsTutorialModeOn = true;
		
		// enable snap-in, default selection mode for tutorial
		Preferences.Instance.BelleMexConfig.UseSnapIn = true;
		Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Default;
		
		// Set Palette as Master
		if (BucketLibrary.Instance.CurrentPalette != BucketLibrary.Instance.MasterPalette) {
			// The palette is reloaded only when it actually changes, so a tutorial started on the
			// master palette skips the reload.
			BucketLibrary.Instance.CurrentPalette = BucketLibrary.Instance.MasterPalette;
			BucketLibrary.Instance.ReloadPalette ();
		}
		
		// Hide RecentWidget
		if (RecentWidget.Current != null) {
			isNeedToShowRecentAtEnd = true;
			RecentWidget.Current.Close ();
		} else {
			isNeedToShowRecentAtEnd = false;
		}
		
		// Set default building palette layout
		originalBuildingPaletteLayout = Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette;
		// The tutorial assumes the horizontal building palette. The user's choice was saved on the
		// line above.
		Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette = false;
		
		// disable all events
		disableAllEventForTutorial ();
		
		// Set flag for On Tutorial Mode
		IsOnTutorialMode = true;
		
		// Progress Tutorial
		Tutorial_PrepareTutorial prepareTutorial = Tutorial_PrepareTutorial.Instantiate ();
		
		// On success or failure
		prepareTutorial.onComplete = GotoNextTutorial;
	}
	
	/// <summary>
	/// Can be reached from the "no" answer in stage 1, from the closing screen's submit, or from
	/// other code. It expects StartTutorial to have run, because it restores the fields that method
	/// saved.
	/// </summary>
	public void Finish ()
	{
		// Close model file that is modified by tutorial.
		Tabbar_TabItem loadedTabItem;
		// TryGetValue finds the tab only while the tutorial model is still open. If the user
		// already closed it, nothing is closed and the field keeps its value.
		if (m_ldrawfileForTutorial != null && Tabbar.Current.OpenedTabMap.TryGetValue (m_ldrawfileForTutorial, out loadedTabItem)) {
			loadedTabItem.close (true);
			m_ldrawfileForTutorial = null;
		}
		
		// restore colliders
		restoreColliders (m_initialBoxColliders);
		
		// Open welcome screen
		if (GameWorld.Current != null && !GameWorld.Current.IsOnExitRoutine) {
			// The welcome screen is skipped while the game world is running its exit routine, and
			// also when no game world exists.
			WelcomeScreen.Instantiate ();
		}
		
		KeyboardShortCutManager.current.IsTutorialModeOn = false;
		// Undoes disableAllEventForTutorial. Both act on the viewport that is current at the
		// moment of the call.
		KeyboardShortCutManager.current.IgnoreEvent = false;
		MenuHandler.Current.IgnoreEvent = false;
		ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IgnoreEvent = false;
		
		// Restore building palette layout
		Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette = originalBuildingPaletteLayout;
		// An empty query resets the search box, which the search stage (11) fills.
		SearchBox.Current.Search (string.Empty);
		if (isNeedToShowRecentAtEnd) {
			RecentWidget.Instance ();
		}
		IsOnTutorialMode = false;
		// Called with false so the model's bricks are not removed. The tutorial's own model tab
		// was closed above.
		ClearScene (false);
	}

	
	public void GotoPrevTutorial ()
	{
		// Has no lower bound. From stage 1 this gives 0, which StartTutorialForState sends to the
		// default case, the closing screen.
		m_stage--;
		StartTutorialForState ();
	}
	
	public void GotoNextTutorial ()
	{
		m_stage++;
		StartTutorialForState ();
	}
	
	/// <summary>
	/// Handler for the open-model completion event, subscribed by stage 1. It unsubscribes itself,
	/// so later model openings do not advance the tutorial.
	/// </summary>
	void OnHandleOpenModel ()
	{
		// Save loaded file for future use
		m_ldrawfileForTutorial = BelleMex.Instance.LoadedFile;
		
		BelleMex.Instance.onCompleteOpenModel -= OnHandleOpenModel;
		GotoNextTutorial ();
	}

	/// <summary>
	/// Built stage by stage. Each mission is created with a rising first argument (0.100 at stage 2
	/// up to 0.950 at stage 18). Its CheckCompleteConditionMethod and OnHandleMissionFail are taken
	/// from a fresh helper object for that step.
	/// </summary>
	public void StartTutorialForState ()
	{
		// From stage 3 on, every step starts with ClearScene(): it removes blink sprites and event
		// guards, clears the selection and deletes all bricks of the active model. Stages 1 and 2
		// keep whatever is in the scene.
		if (m_stage > 2) {
			ClearScene();
		}
		
		switch (m_stage) {
		// Start Tutorial - Start
		case 1:
			{
				Tutorial_Start tutorial = Tutorial_Start.Instantiate ();
				tutorial.onSubmit += delegate(bool isStart) {
					
					// Yes clicked
					if (isStart) {
						// Create new file
						BelleMex.Instance.newEmptyModel ();
						// The handler is attached after the new model is requested. When it fires,
						// it stores the file and advances to stage 2.
						BelleMex.Instance.onCompleteOpenModel += OnHandleOpenModel;
						
						GameObject.DestroyImmediate (tutorial.gameObject);
					} else {
						// Choosing not to start ends the tutorial at once and skips the closing
						// screen.
						Finish ();
					}
				};
			}
			break;
		// Intro
		case 2:
		{
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.100f, 
				                              "camera-control-zoom",
				                              "Zoom in & out",
				                              "Using the mouse wheel, try zooming in and out.", 
				                              false, 0, false);
			// Like every mission below, this step relies on the helper's check to decide
			// completion. On failure the helper's RestoreConfig runs.
			Tutorial_CameraZoom zoomControl = new Tutorial_CameraZoom ();
			mission.CheckCompleteConditionMethod = zoomControl.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = zoomControl.RestoreConfig;
		}
			break;
		// Camera Rotation
		case 3:
		{
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.130f, "camera-control-rotation", "Camera Rotation", "Now, right click and \ndrag to rotate the camera.", false,0, true);
			Tutorial_CameraRotate rotateControl = new Tutorial_CameraRotate ();
			mission.CheckCompleteConditionMethod = rotateControl.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = rotateControl.RestoreConfig;
		}
			break;
		// Camera Pan
		case 4:
		{
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.160f, "camera-control-panning", "Camera Panning", "Holding down spacebar, \nclick and drag to pan the camera.", false,0, true);
			Tutorial_CameraPan panControl = new Tutorial_CameraPan ();
			mission.CheckCompleteConditionMethod = panControl.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = panControl.RestoreConfig;
		}
			break;
		// Build Snail - Brick build
		case 5:
			
			// Reset Camera
			foreach (Viewport v in ViewportsManager.Instance.ViewportList) {
				// disableAllColliders turned these viewport colliders off at start. They are
				// turned back on here so the viewport receives clicks for the building steps.
				v.GetComponent<BoxCollider> ().enabled = true;
				v.OrbitControl.reset (false);
			}
			
			// Show Mission Message
			Tutorial_Mission snailMission =
				Tutorial_Mission.Instantiate (0.20f, 
				                              "snail", 
				                              "", 
				                              "Next, learn basic features while \nbuilding a snail", 
				                              true,
				                              0, true);
			snailMission.BlinkNextButton = true;
			
			// Blocks all input except the scene. The guard is destroyed by the ClearScene call at
			// the start of the next stage.
			Tutorial_EventGuard.BlockAllWOScene();
			
			break;
		// Build Snail - Select 1 x 2
		case 6:
		{
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.250f, 
				                              "select-1x2", 
				                              "", 
				                              "Click the Brick 1 x 2 to select.", 
				                              true, 2, true);
			Tutorial_SelectABrick selectABrickControl = new Tutorial_SelectABrick ();
			mission.CheckCompleteConditionMethod = selectABrickControl.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = selectABrickControl.RestoreConfig;
		}	
			break;	
		// Build Snail - Rotate 1 x 2
		case 7:
		{
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.300f, 
				                              "rotate-1x2",
				                              "",
				                              "Using arrow keys, rotate \nBrick 1 x 2.", 
				                              true,
				                              1, true);
			Tutorial_RotateABrick rotateABrickControl = new Tutorial_RotateABrick ();
			mission.CheckCompleteConditionMethod = rotateABrickControl.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = rotateABrickControl.RestoreConfig;
		}
			break;
		// Build Snail - Place
		case 8:
		{
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.350f, 
				                              "place-1x2",
				                              "",
				                              "Select and drag the Brick 1 x 2\nto place on the Plate 2 x 3.", 
				                              true, 2, true);
			Tutorial_Place2x3Brick place2x3BrickControl = new Tutorial_Place2x3Brick ();
			mission.CheckCompleteConditionMethod = place2x3BrickControl.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = place2x3BrickControl.RestoreConfig;
		}
			break;
		// Build Snail - Inverted45
		case 9:
		{
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.400f, 
				                              "place-an-inverted45",
				                              "",
				                              "Now, place an inverted 45 2 x 2 \nand two 1 x 3 bricks.", 
				                              true, 2, true);
			Tutorial_PlaceInverted45_2x2 place45DegreeControl = new Tutorial_PlaceInverted45_2x2 ();
			mission.CheckCompleteConditionMethod = place45DegreeControl.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = place45DegreeControl.RestoreConfig;
		}
			break;
		// Build Snail - Slope33
		case 10:
		{
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.450f, 
				                              "place-a-brick1x2",
				                              "",
				                              "Place the Brick 1 x 2 \nand the Slope 33 3 x 2.", 
				                              true, 2, true);
			Tutorial_Place33_3x2 place33DegreeControl = new Tutorial_Place33_3x2 ();
			mission.CheckCompleteConditionMethod = place33DegreeControl.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = place33DegreeControl.RestoreConfig;
		}
			break;
		// Build Snail - Search lever
		case 11:
		{
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.510f, 
				                              "search",
				                              "",
				                              "Type in 'lever small' \nin the search field.", 
				                              true, 2, true);
			Tutorial_Feelers_Search searchFeelersControl = new Tutorial_Feelers_Search ();
			mission.CheckCompleteConditionMethod = searchFeelersControl.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = searchFeelersControl.RestoreConfig;
		}
			break;
			// Build Snail - Drag&Drop lever
		case 12:
		{
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.530f, 
				                              "drag-and-drop",
				                              "",
				                              "Drag and drop the parts \nto create feelers.", 
				                              true, 0, true);
			Tutorial_PlaceFeelers placeFeelersControl = new Tutorial_PlaceFeelers ();
			mission.CheckCompleteConditionMethod = placeFeelersControl.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = placeFeelersControl.RestoreConfig;
		}
			break;
		// Build Snail - Multi-select lever
		case 13:
			{
				Tutorial_Mission mission;
				// Only the macOS editor and player get the Cmd wording. Every other platform gets
				// Ctrl.
				if(Application.platform == RuntimePlatform.OSXEditor  || Application.platform == RuntimePlatform.OSXPlayer ) {
					mission = Tutorial_Mission.Instantiate (0.600f, 
						"multi-select-cmd",
				                              "",
						"Holding down Cmd, \nselect all the feeler parts.", 
				                              true, 2, true);
				} else {
					mission = Tutorial_Mission.Instantiate (0.600f, 
						"multi-select-ctrl",
					                              "",
						"Holding down Ctrl, \nselect all the feeler parts.", 
					                              true, 2, true);
				}
				
			Tutorial_SelectFeelers selectFeelersControl = new Tutorial_SelectFeelers ();
			mission.CheckCompleteConditionMethod = selectFeelersControl.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = selectFeelersControl.RestoreConfig;
		}
			break;
		// Build Snail - Change color of lever
		case 14:
        {
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.700f, 
				                              "choose-black",
				                              "",
				                              "Choose Black \nfrom the Color Palette.", 
				                              true, 2, true);
			Tutorial_ChangeColors_Feelers changeColor = new Tutorial_ChangeColors_Feelers ();
			mission.CheckCompleteConditionMethod = changeColor.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = changeColor.RestoreConfig;
		}
			break;
		// Build Snail - Change color of shell
		case 15:
		{
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.750f, 
				                              "shell-color-change",
				                              "",
				                              "Change the color of the shell \ninto Red.", 
				                              true, 2, true);
			Tutorial_ChangeColors_Shell changeColor = new Tutorial_ChangeColors_Shell ();
			mission.CheckCompleteConditionMethod = changeColor.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = changeColor.RestoreConfig;
		}
            break;
            
            // Build Snail - Hinge
		case 16:
        {
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.800f,
				                              "hinge",
				                              "",
				                              "Select a lever and click Hinge to create some angle.", 
				                              true, 0, true);
			Tutorial_Hinge hingeControl = new Tutorial_Hinge ();
			mission.CheckCompleteConditionMethod = hingeControl.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = hingeControl.RestoreConfig;
		}
            break;
            
            
		// Completed
		case 17:
		{
			// A null second argument here, where other stages pass a name string.
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.900f, 
				                              null, 
				                              "", 
				                              "Congrats! You just finished building a snail using Studio.", 
				                              true, 0, true);
			
			mission.BlinkNextButton = true;
			
			Tutorial_Congrat congrat = new Tutorial_Congrat ();
			mission.CheckCompleteConditionMethod = congrat.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = congrat.RestoreConfig;
		}
			break;
		// Share
		case 18:
		{
			Tutorial_Mission mission =
				Tutorial_Mission.Instantiate (0.950f, 
				                              "brickhead", 
				                              "", 
				                              "Share designs on My Studio or Wanted List on PriviNex.", 
				                              true, 0, true);
			
			mission.BlinkNextButton = true;
			
			Tutorial_Share share = new Tutorial_Share ();
			mission.CheckCompleteConditionMethod = share.CheckMissionIsCompleted;
			mission.OnHandleMissionFail = share.RestoreConfig;
		}
			break;
		// Finish Tutorial
		default:
			{
				// Reached for stage 0, for stages above 18, and for negative stages. Submitting
				// destroys this screen before Finish runs.
				Tutorial_Finish tutorial = Tutorial_Finish.Instantiate (); 
				tutorial.onSubmit += delegate() {
					GameObject.DestroyImmediate (tutorial.gameObject);
					Finish ();
				};
			}
			break;
		}
	}

	
	/// <summary>
	/// Finish sets these same three flags back to false.
	/// </summary>
	public void disableAllEventForTutorial ()
	{
		// disable KeyboardShorCutConroller's event
		KeyboardShortCutManager.current.IgnoreEvent = true;
		
		// disable menu ui click event
		MenuHandler.Current.IgnoreEvent = true;
		
		// disable viewport event
		ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IgnoreEvent = true;
	}
	
	/// <summary>
	/// Disables every enabled BoxCollider and MeshCollider in the scene. Only the box colliders are
	/// returned; the mesh colliders are kept in a field so restoreColliders can bring them back.
	/// </summary>
	public List<BoxCollider> disableAllColliders ()
	{
		// Unity's FindObjectsOfType returns components on active objects only, so colliders on
		// inactive objects are neither listed nor changed.
		List<BoxCollider> boxcolliders = new List<BoxCollider> ();
		
		foreach (BoxCollider boxcollider in GameObject.FindObjectsOfType<BoxCollider>()) {
			
			// save and disable box collider
			if (boxcollider.enabled) {
				boxcolliders.Add (boxcollider);
				boxcollider.enabled = false;
			}
		}
		
		// Replaced on every call. A second call before restoring therefore finds nothing enabled
		// and returns empty lists. For example, with 5 box colliders the first call returns 5, the
		// second returns 0, and only the second result is remembered for mesh colliders.
		m_initialMeshColliders = new List<MeshCollider> ();
		foreach (MeshCollider meshcollider in GameObject.FindObjectsOfType<MeshCollider>()) {
			
			if (meshcollider.enabled) {
				m_initialMeshColliders.Add (meshcollider);
				meshcollider.enabled = false;
			}
		}
		
		return boxcolliders;
	}
	
	public void restoreColliders (List<BoxCollider> boxCollidersBackup)
	{
		// A null list returns before the mesh colliders too, so they stay disabled in that case.
		if (boxCollidersBackup == null) {
			return;
		}
		
		// restore box colliders
		foreach (BoxCollider boxcollider in boxCollidersBackup) {
			// Colliders destroyed during the tutorial compare equal to null in Unity and are
			// skipped.
			if (boxcollider != null) {
				boxcollider.enabled = true;
			}
		}
		
		// restore mesh colliders
		if (m_initialMeshColliders != null) {
			foreach (MeshCollider meshcollider in m_initialMeshColliders) {
				if (meshcollider != null) {
					meshcollider.enabled = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Used between stages with the default true, and by Finish with false to keep the bricks.
	/// </summary>
	public void ClearScene (bool destroyAllBricks = true)
	{
		Tutorial_BlinkSprite.DestroyAll ();
		Tutorial_EventGuard.DestroyAll ();
		SelectionManager.Instance.clearSelection ();
		
		// delete model in scene
		if (destroyAllBricks == true && BelleMex.Instance.LoadedFile != null && BelleMex.Instance.LoadedFile.ActiveModel != null && BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList != null) {
			BelleMex.Instance.removeBricks (BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList);
		}
	}
}
