// The start: does the part Unity does for the program. It creates the scene's objects with the
// UnityEngine stand-in (the scenes below: a path of named objects and the components each holds),
// wakes them, and runs the player loop until the program quits. The program's two scenes, the
// builder ("Main", opened first) and the instruction maker ("InstructionMaker"), are given to the
// stand-in's SceneManager, which builds the one SceneManager.LoadScene asks for. The command line
// is left as it is: GameWorld reads the files to open from Environment.GetCommandLineArgs
// (StudioLauncherLib).
// Ctrl+C, or the line "quit" on the standard input, asks the program to quit, as closing the window
// does in a player.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs the program with no engine player of its own. The four string tables describe every scene.
/// Main registers a builder for each scene with SceneManager, loads the first one and then drives
/// the frames itself. Build and its helpers turn a table into objects, components and field values.
/// Within one build they all share the made dictionary, which maps each row path to its object;
/// this is how a field value written as a path finds its object. Nothing carries over between
/// builds: each call to Build starts from an empty dictionary, so loading a scene twice creates new
/// objects.
/// </summary>
static class Program
{
	// The scene: one row an object, "Parent/Child" paths, then its components by
	// class name (looked up in the program, NGUI and UnityEngine); "Field=Path" after a component sets
	// that field to a prefab from src/Resources/Prefabs.txt or a scene object, or to a value (see
	// SetPrefab); "active=false" makes the object start hidden (a tab control's other tabs). Component and GameObject fields a
	// component leaves null get blank children (the stand-in's AddComponent); children that code
	// finds by name are listed here.
	static readonly string[,] Scene =
	{
		{ "Main Camera", "Camera" },
		{ "BasePlatePlane", "MeshFilter MeshRenderer" },
		{ "GameWorld", "GameWorld CollaborationManager KeyboardShortCutManager MouseCursorManager MeshGenerator" },
		{ "RenderTextureWorld", "RenderTextureWorld" },
		{ "RenderTextureWorld/RenderTextureCamera", "Camera orthographic=true" },
		{ "UI Root", "UIRoot UIPanel layer=UI" },
		{ "UI Root/Camera_UI", "Camera orthographic=true orthographicSize=1 nearClipPlane=-10 farClipPlane=10 cullingMask=32 UICamera" },
		{ "UI Root/Viewports", "UIWidget leftAnchor.target=UI_Root rightAnchor.target=UI_Root bottomAnchor.target=UI_Root topAnchor.target=UI_Root ViewportsPanel" },
		{ "UI Root/Menu", "UIWidget MenubarForWindow MenuHandler" },
		{ "UI Root/Tabbar", "UIWidget Tabbar" },
		{ "UI Root/Tabbar/Navigation", "UIWidget" },
		{ "UI Root/Tabbar/Navigation/PrevTab", "UIWidget BoxCollider SBButtonColor TabBar_PrevTab" },
		{ "UI Root/Tabbar/Navigation/NextTab", "UIWidget BoxCollider SBButtonColor TabBar_NextTab" },
		{ "UI Root/Tabbar/ScrollView", "UIPanel UIScrollView" },
		{ "UI Root/Tabbar/ScrollView/flowlayout", "UIWidget UIFlow" },
		{ "UI Root/Toolbar", "UIWidget" },
		{ "UI Root/Toolbar/SnapTool", "UIWidget BoxCollider SBButton ToolBar_SnapTool" },
		{ "UI Root/Toolbar/Hinge", "UIWidget BoxCollider SBButton ToolBar_Hinge" },
		{ "UI Root/Toolbar/Clone", "UIWidget BoxCollider SBButton ToolBar_Clone" },
		{ "UI Root/Toolbar/Hide", "UIWidget BoxCollider SBButton ToolBar_Hide" },
		{ "UI Root/Toolbar/Render", "UIWidget BoxCollider SBButton ToolBar_Render" },
		{ "UI Root/Toolbar/Render/QueueIcons", "UIWidget" },
		{ "UI Root/Toolbar/Render/QueueIcons/QueueIcon_Idle", "UISprite" },
		{ "UI Root/Toolbar/Render/QueueIcons/QueueIcon_Running", "UISprite" },
		{ "UI Root/Toolbar/Render/QueueIcons/QueueIcon_Running_Label", "UILabel" },
		{ "UI Root/Toolbar/Render/QueueIcons/QueueIcon_Completed", "UISprite" },
		{ "UI Root/Toolbar/Render/QueueIcons/QueueIcon_Error", "UISprite" },
		{ "UI Root/Toolbar/SearchBox", "UIWidget SearchBox" },
		{ "UI Root/Toolbar/SearchBox/text", "UIWidget BoxCollider UIInput" },
		{ "UI Root/Toolbar/SearchBox/Delete", "UIWidget BoxCollider UIButton" },
		{ "UI Root/Toolbar/PaintBucket", "UIWidget BoxCollider SBButtonColor PaintBucket" },
		{ "UI Root/Toolbar/EyeDropper", "UIWidget BoxCollider SBButtonColor EyeDropper" },
		{ "UI Root/Toolbar/LogIntoPriviNex", "UIWidget Toolbar_LogIntoPriviNex" },
		{ "UI Root/Toolbar/LogIntoPriviNex/LogInToPriviNex", "UIWidget BoxCollider UIButton" },
		{ "UI Root/Toolbar/LogIntoPriviNex/UserNameDropDown", "UIWidget BoxCollider SBPopupListRoot" },
		{ "UI Root/Toolbar/LogIntoPriviNex/UserNameDropDown/userNameLabel", "UILabel" },
		{ "UI Root/Toolbar/LogIntoPriviNex/loginPanel", "UIWidget" },
		{ "UI Root/Toolbar/LogIntoPriviNex/loginPanel/userIdInput", "UIWidget BoxCollider UIInput" },
		{ "UI Root/Toolbar/LogIntoPriviNex/loginPanel/userIdInput/label", "UILabel mMaxLineCount=1" },
		{ "UI Root/Toolbar/LogIntoPriviNex/loginPanel/passwordInput", "UIWidget BoxCollider UIInput inputType=Password" },
		{ "UI Root/Toolbar/LogIntoPriviNex/loginPanel/passwordInput/label", "UILabel mMaxLineCount=1" },
		{ "UI Root/Toolbar/LogIntoPriviNex/loginPanel/errorLabel", "UILabel" },
		{ "UI Root/Toolbar/LogIntoPriviNex/loginPanel/signInButton", "UIWidget BoxCollider UIButton" },
		{ "UI Root/Toolbar/LogIntoPriviNex/loginPanel/cancelButton", "UIWidget BoxCollider UIButton" },
		{ "UI Root/BuildingPalette", "UIWidget leftAnchor.target=UI_Root rightAnchor.target=UI_Root rightAnchor.relative=0 bottomAnchor.target=UI_Root topAnchor.target=UI_Root BuildingPalettePanel" },
		{ "UI Root/BuildingPalette/resizeBar", "UIWidget BoxCollider UIDragResize target=UI_Root/BuildingPalette pivot=Right updateAnchors=true" },
		{ "UI Root/BuildingPalette/StatusBar", "UIWidget" },
		{ "UI Root/BuildingPalette/Title", "UIWidget" },
		{ "UI Root/BuildingPalette/Title/ColorTile_Mini", "UIWidget" },
		{ "UI Root/BuildingPalette/Title/Filter", "UIWidget" },
		{ "UI Root/BuildingPalette/Title/Filter/m_Button_Filter", "UIWidget BoxCollider SBButton" },
		{ "UI Root/BuildingPalette/Title/TextureSize", "UIWidget" },
		{ "UI Root/BuildingPalette/category_Widget", "UIWidget" },
		{ "UI Root/BuildingPalette/category_Widget/Icon_Collapse", "UISprite" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel", "UIWidget UIPanel BuildingPalette_Category" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView", "UIPanel UIScrollView" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/HighlightBox", "UISprite" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/HighlightLineCategory", "UISprite" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/HighlightLineSubCategory", "UISprite" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/flowlayout", "UIWidget UIFlow" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/Folders", "UIWidget UIFlow" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/Folders/MyFolders", "UIWidget CollapsableWidget BuildingPalette_MyFolders" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/Folders/MyFolders/Title", "UIWidget" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/Folders/MyFolders/Title/Label", "UILabel" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/Folders/MyFolders/Title/New", "UIWidget BoxCollider UIButton" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/Folders/MyFolders/Title/Sprite", "UISprite BoxCollider UIEventListener" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/Folders/MyFolders/Container", "UIWidget UIFlow" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/Folders/MyFolders/Separator", "UISprite" },
		{ "UI Root/BuildingPalette/category_Widget/OverlayPanelForScrollBar", "UIPanel" },
		{ "UI Root/BuildingPalette/category_Widget/collapsingCategory_Sprite", "UISprite BoxCollider UIEventListener" },
		{ "UI Root/BuildingPalette/Container", "UIWidget" },
		{ "UI Root/BuildingPalette/Container/Category", "UIWidget" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget", "UIWidget BoxCollider" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery", "UIPanel UIScrollView GalleryPanel" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/Grid", "UIWidget UIGrid" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/CategoryTitleContainer", "UIWidget UIGrid" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/DescriptionArea", "UIWidget" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/DescriptionArea/Description", "UILabel" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/DescriptionArea/Title", "UILabel" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/DescriptionArea/Icon", "UISprite" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/PartDesigner", "UIWidget" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/PartDesigner/Button", "UIWidget BoxCollider SBButton" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/OverlayPanelForScrollBar/Scrollbar", "UIScrollBar" },
		{ "UI Root/RightPanel", "UIWidget leftAnchor.target=UI_Root leftAnchor.relative=1 rightAnchor.target=UI_Root bottomAnchor.target=UI_Root topAnchor.target=UI_Root RightPanelWidget" },
		{ "UI Root/RightPanel/resizeBar", "UIWidget BoxCollider UIDragResize target=UI_Root/RightPanel pivot=Left updateAnchors=true" },
		{ "UI Root/RightPanel/FlowLayout", "UIWidget UIFlow" },
		{ "UI Root/RightPanel/FlowLayout/StepList", "UIWidget CollapsableWidget StepList StepItemPreFab=StepList/StepItem SubModelItemPreFab=StepList/SubModelItem BrickItemPreFab=StepList/PartItem AddStepItemPreFab=StepList/AddStep EmptyStepItemPreFab=StepList/EmptyStep" },
		{ "UI Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea", "UIWidget" },
		{ "UI Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea/Scroll View", "UIPanel UIScrollView" },
		{ "UI Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea/Scroll View/Flow", "UIWidget UIFlow" },
		{ "UI Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea/Scroll View/HighlightBox", "UISprite" },
		{ "UI Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea/Scroll View/HighlightLineItem", "UISprite" },
		{ "UI Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea/Scroll View/HighlightLineStep", "UISprite" },
		{ "UI Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea/OverlayPanelForScrollBar", "UIPanel depth=1" },
		{ "UI Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea/OverlayPanelForScrollBar/Scrollbar", "UISprite leftAnchor.target=UI_Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea leftAnchor.relative=1 leftAnchor.absolute=-10 rightAnchor.target=UI_Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea bottomAnchor.target=UI_Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea topAnchor.target=UI_Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea autoResizeBoxCollider=true BoxCollider UIScrollBar mBG=Scrollbar mFG=Foreground mFill=TopToBottom" },
		{ "UI Root/RightPanel/FlowLayout/StepList/Container/ScrollViewArea/OverlayPanelForScrollBar/Scrollbar/Foreground", "UISprite width=10 depth=1 BoxCollider" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)", "UIWidget CollapsableWidget ColorPalette" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Title", "UIWidget" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container", "UIWidget" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout", "UIWidget UIFlow" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/CurrentColor", "UIWidget CP_CurrentColor" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/CurrentColor/DefaultWidget", "UIWidget" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/CurrentColor/DefaultWidget/PrimaryColor", "UISprite BoxCollider UIEventListener CP_ColorIndicator" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/CurrentColor/DefaultWidget/PrimaryColor/ColorTile/Color", "UISprite" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/CurrentColor/DefaultWidget/PrimaryColor/ColorTile/Material", "UISprite" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/CurrentColor/DefaultWidget/PrimaryColor/Label", "UILabel" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/My Favorite Colors", "UIWidget CollapsableWidget ColorPalette_MyFavoriteColors" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/My Favorite Colors/Title", "UIWidget" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/My Favorite Colors/Title/Icon_Collapse", "UISprite BoxCollider UIEventListener" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/My Favorite Colors/Container", "UIWidget" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/My Favorite Colors/Container/Grid", "UIWidget UIGrid" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/Content Colors", "UIWidget CollapsableWidget ColorPalette_ContentColors" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/Content Colors/Title", "UIWidget" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/Content Colors/Title/Icon_Collapse", "UISprite BoxCollider UIEventListener" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/Content Colors/Container", "UIWidget" },
		{ "UI Root/RightPanel/FlowLayout/ColorPalette(CP)/Container/FlowLayout/Content Colors/Container/Grid", "UIWidget UIGrid" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget", "UIWidget BrickInfoWidget" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget/biStandbyView", "UIWidget BrickInfo_StandbyView" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget/biStandbyView/Bricks Info", "UILabel" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget/biStandbyView/ReturnToMainModel", "UIWidget BoxCollider UIButton" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget/biStandbyView/ReturnOneLevelUp", "UIWidget BoxCollider UIButton" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget/biAssemblySelectionView", "UIWidget BrickInfo_AssemblySelectionView" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget/biAssemblySelectionView/labelPartNo", "UILabel BoxCollider UIEventListener" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget/biAssemblySelectionView/labelBrickInfo", "UILabel" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget/biSingleBrickSelectionView", "UIWidget BrickInfo_SingleBrickSelectionView" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget/biSingleBrickSelectionView/labelBrickPartNo", "UILabel BoxCollider UIEventListener" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget/biSingleBrickSelectionView/labelBrickName", "UILabel" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget/biFlexibleElementSelectionView", "UIWidget BrickInfo_FlexibleElementSelectionView" },
		{ "UI Root/RightPanel/FlowLayout/BrickInfoWidget/biFlexibleElementSelectionView/BrickInfo", "UILabel" },
		{ "UI Root/StablityTestResult", "UIWidget StablityTestResultIndicator" },
		{ "UI Root/StablityTestResult/m_Widget_MainWidget", "UIWidget" },
		{ "UI Root/StablityTestResult/m_Widget_MainWidget/m_Label_ClutchPowerInfo", "UILabel" },
		{ "UI Root/StablityTestResult/m_Widget_MainWidget/m_Label_ClutchPowerWarnings", "UILabel" },
		{ "UI Root/StablityTestResult/m_Widget_MainWidget/m_Label_ClutchPowerCautions", "UILabel" },
		{ "UI Root/StablityTestResult/m_Widget_MainWidget/m_Label_StablityInfo", "UILabel" },
		{ "UI Root/StablityTestResult/m_Widget_MainWidget/m_Label_DetachedSections", "UILabel" },
		{ "UI Root/StablityTestResult/m_Widget_MainWidget/m_TabControl", "UIWidget SBTabControl" },
		{ "UI Root/StablityTestResult/m_Widget_MainWidget/m_Button_Close", "UIWidget BoxCollider SBButton" },
		{ "ColorFinder", "UIPanel ColorFinder" },
		{ "ColorFinder/Background", "UISprite" },
		{ "ColorFinder/CP_Filter", "UIWidget CPFilter UIEventListener" },
		{ "ColorFinder/CP_Filter/filterTextInput", "UILabel BoxCollider UIInput" },
		{ "ColorFinder/CP_Scroll View Parent", "UIWidget ColorPaletteScrollViewPanel" },
		{ "ColorFinder/CP_Scroll View Parent/ColorFamiliesScrollViewParent", "UIWidget" },
		{ "ColorFinder/CP_Scroll View Parent/ColorFamiliesScrollViewParent/ColorFamiliesScrollView", "UIPanel UIScrollView" },
		{ "ColorFinder/CP_Scroll View Parent/ColorFamiliesScrollViewParent/ColorFamiliesScrollView/flowLayout", "UIWidget UIFlow" },
		{ "ColorFinder/CP_Scroll View Parent/ColorTilesScrollViewParent", "UIWidget" },
		{ "ColorFinder/CP_Scroll View Parent/ColorTilesScrollViewParent/ColorTilesScrollView", "UIPanel UIScrollView" },
		{ "ColorFinder/CP_Scroll View Parent/ColorTilesScrollViewParent/ColorTilesScrollView/flowLayout", "UIWidget UIFlow" },
		{ "ColorFinder/CP_Scroll View Parent/ColorTilesScrollViewParent/OverlayPanelForScrollBar", "UIPanel" },
		{ "ColorFinder/CP_Scroll View Parent/ColorTilesScrollViewParent/OverlayPanelForScrollBar/Scrollbar", "UIWidget UIScrollBar" },
		{ "ColorFinder/HideUnAvailableColor", "UIWidget" },
		{ "ColorFinder/HideUnAvailableColor/CheckBox", "UISprite BoxCollider SBButton" },
		{ "ColorFinder/TempForHide", "" },
		{ "UI Root/PanelForOverlay", "UIPanel PanelForOverlay" },
		{ "UI Root/PanelForOverlayDepth1", "UIPanel" },
	};

	// The instruction maker's scene, in the same form: its world (Ins_GameWorldForRenderStepPreview,
	// the program's part of the scene: settings, quitting, the step previews' parts) and the step
	// editor's parts (Ins_GameWorldForStepEditor), the main menu and the two modes' panels that
	// InstructionModeUIManager switches (StepEdit, PageDesign).
	static readonly string[,] InstructionMakerScene =
	{
		{ "Main Camera", "Camera" },
		{ "BasePlatePlane", "MeshFilter MeshRenderer" },
		{ "Ins_GameWorld", "Ins_GameWorldForRenderStepPreview partPrefab=InstructionMaker/PartForRenderStepPreview Ins_KeyboardShortCutManager CollaborationManager" },
		{ "GameWorldForStepEditor", "Ins_GameWorldForStepEditor partPrefab=InstructionMaker/PartForRenderStep" },
		{ "RenderTextureWorld", "RenderTextureWorld" },
		{ "RenderTextureWorld/RenderTextureCamera", "Camera orthographic=true" },
		{ "RenderTextureWorld/InsRenderTextureCamera", "Camera orthographic=true cakeslice.OutlineEffect" },
		{ "UI Root", "UIRoot UIPanel" },
		{ "UI Root/Camera_UI", "Camera orthographic=true orthographicSize=1 nearClipPlane=-10 farClipPlane=10 UICamera" },
		{ "UI Root/Menu", "UIWidget Ins_MenuHandler Ins_MainMenu" },
		{ "UI Root/Menu/button_Select", "UIWidget BoxCollider SBButton SBPopupListRoot subPopUpListPreFabName=UI_Elements/Toolbar/SelectPopUpList Ins_ToolBar_Select" },
		{ "UI Root/Menu/m_TabControlForMode", "UIWidget SBTabControl" },
		{ "UI Root/Menu/m_TabControlForMode/m_tabButtonList0", "UIWidget BoxCollider SBButton" },
		{ "UI Root/Menu/m_TabControlForMode/m_tabButtonList1", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode", "UIWidget InstructionModeUIManager" },
		{ "UI Root/InstructionMode/StepEdit", "UIWidget Ins_StepEditor" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel", "UIWidget Ins_StepEditor_LeftPanel_Menu" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel/StepCardList", "UIWidget Ins_StepEditor_StepCardList StepEditItemPrefab=InstructionMaker/StepCardItem" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel/StepCardList/Scroll View", "UIPanel UIScrollView" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel/StepCardList/Scroll View/Flow", "UIWidget UIFlow" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel/StepCardList/Scroll View/HighlightBox", "UISprite" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel/StepCardList/Scroll View/HighlightLinePart", "UISprite" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel/StepCardList/OverlayPanelForScrollBar/Scrollbar", "BoxCollider UIScrollBar" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea", "UIWidget" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport", "UIWidget BoxCollider SBPopupListRoot openOn=RightClick subPopUpListPreFabName=UI_Elements/PopUpList/PopUpForInsViewport Ins_StepEditor_Viewport Ins_StepEditor_Viewport_BrickControl" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/ViewportCamera", "Camera UIViewport OrbitControl" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/AreaSelectionBox", "UISprite mPivot=TopLeft" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/BoundingBoxes", "BoundBoxes_drawLines" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI", "UIWidget Ins_StepEditor_Viewport_UI" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/MoveToPrev", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/MoveToNext", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/InsertToPrev", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/InsertToNext", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/CreateSubModel", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/PartsOutASubModel", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/DivideIntoSteps", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/DivideIntoStepsChunk", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/LinkSubmodels", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/SubModelSelection", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=UI_Elements/PopUpList/SubModelPopUpList Ins_StepEditor_SubModelSelectionDropDown" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/SubModelSelection/name", "UILabel" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/Navigator", "UIWidget Ins_StepEditor_Navigator" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/Navigator/PrevStep", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/Navigator/NextStep", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/Navigator/Edit", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign", "UIWidget" },
		{ "UI Root/InstructionMode/PageDesign/PageDesignTabControl", "UIWidget SBTabControl" },
		{ "UI Root/InstructionMode/PageDesign/LeftPanel", "UIWidget Ins_PageDesign_LeftPanel_Menu" },
		{ "UI Root/InstructionMode/PageDesign/LeftPanel/m_Button_newPages", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/LeftPanel/PageCardList", "UIWidget Ins_PageDesign_PageCardList PageCardItemPrefab=InstructionMaker/PageCardItem" },
		{ "UI Root/InstructionMode/PageDesign/LeftPanel/PageCardList/scrollViewWidget", "UIWidget leftAnchor.target=UI_Root rightAnchor.target=UI_Root rightAnchor.relative=0 rightAnchor.absolute=300 bottomAnchor.target=UI_Root topAnchor.target=UI_Root" },
		{ "UI Root/InstructionMode/PageDesign/LeftPanel/PageCardList/info", "UIWidget" },
		{ "UI Root/InstructionMode/PageDesign/LeftPanel/PageCardList/info/Trash", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/PageView", "UIWidget leftAnchor.target=UI_Root leftAnchor.absolute=300 rightAnchor.target=UI_Root rightAnchor.absolute=-300 bottomAnchor.target=UI_Root topAnchor.target=UI_Root Ins_PageDesign_PageView PageItemPrefab=InstructionMaker/PageItem" },
		{ "UI Root/InstructionMode/PageDesign/PageView/FloatingMenu", "UIWidget Ins_PageDesign_PageView_FloatingMenu" },
		{ "UI Root/InstructionMode/PageDesign/PageView/FloatingMenu/Button_LockPage", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/PageView/FloatingMenu/Button_ChangeLayout", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/PageView/FloatingMenu/PopUpRoot_Insert", "UIWidget BoxCollider SBPopupListRoot subItems=Image...|Text|Arrow|Flip|Size_Guide|Color_Guide|Bill_of_Materials" },
		{ "UI Root/InstructionMode/PageDesign/Navigator", "UIWidget Ins_PageDesign_Navigator" },
		{ "UI Root/InstructionMode/PageDesign/Properties", "UIWidget Ins_PageDesign_Properties" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl", "UIWidget SBTabControl" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_tabButtonList0", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_tabButtonList1", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0", "UIWidget" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl", "UIWidget SBTabControl" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList0", "UIWidget Ins_PageDesign_Properties_Page" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList0/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList0/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList0/m_PopUpRoot_LineSeparator", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList0/m_PopUpRoot_SlotSpacingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1", "UIWidget Ins_PageDesign_Properties_Step m_WidgetList_childWidgetList=StepComponent|StepScale|CameraSetup|ModelOrientation active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent", "UIWidget Ins_PageDesign_StepProperties_StepComponent" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_StepNumberVisible", "UIWidget SBTabControl m_tabButtonList=m_Button_StepNumberVisible_On|m_Button_StepNumberVisible_Off m_ContentList=m_Button_StepNumberVisible_On|m_Button_StepNumberVisible_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_StepNumberVisible/m_Button_StepNumberVisible_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_StepNumberVisible/m_Button_StepNumberVisible_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_StepNumberVisible/m_Button_StepNumberVisible_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_StepNumberVisible/m_Button_StepNumberVisible_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_PartsListVisible", "UIWidget SBTabControl m_tabButtonList=m_Button_PartsListVisible_On|m_Button_PartsListVisible_Off m_ContentList=m_Button_PartsListVisible_On|m_Button_PartsListVisible_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_PartsListVisible/m_Button_PartsListVisible_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_PartsListVisible/m_Button_PartsListVisible_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_PartsListVisible/m_Button_PartsListVisible_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_PartsListVisible/m_Button_PartsListVisible_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_SubModelVisible", "UIWidget SBTabControl m_tabButtonList=m_Button_SubModelVisible_On|m_Button_SubModelVisible_Off m_ContentList=m_Button_SubModelVisible_On|m_Button_SubModelVisible_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_SubModelVisible/m_Button_SubModelVisible_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_SubModelVisible/m_Button_SubModelVisible_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_SubModelVisible/m_Button_SubModelVisible_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepComponent/m_TabControl_SubModelVisible/m_Button_SubModelVisible_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/StepScale", "UIWidget Ins_PageDesign_StepProperties_StepScale" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/CameraSetup", "UIWidget Ins_PageDesign_StepPreviewProperties_CameraSetup" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/CameraSetup/m_cameraThetaTextField", "UIWidget BoxCollider UIInput" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/CameraSetup/m_cameraFaiTextField", "UIWidget BoxCollider UIInput" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList1/ModelOrientation", "UIWidget Ins_PageDesign_StepPreviewProperties_ModelOrientation" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList2", "UIWidget Ins_PageDesign_Properties_PartsList active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList2/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList2/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList2/m_PopUpRoot_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList2/m_PopUpRoot_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList2/m_PopUpRoot_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList2/m_PopUpRoot_FontOffsetUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList2/m_PopUpRoot_Unit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList2/m_PopUpRoot_SpacingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList3", "UIWidget Ins_PageDesign_properties_StepNumber active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList3/m_PopUpRoot_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList3/m_PopUpRoot_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList3/m_PopUpRoot_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList3/m_PopUpRoot_Unit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4", "UIWidget Ins_PageDesign_StepProperties_SubModel_Style active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/m_PopUpRoot_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/m_PopUpRoot_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/m_PopUpRoot_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/m_PopUpRoot_Unit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/m_TabControl_Visiblity", "UIWidget SBTabControl m_tabButtonList=m_Button_Visiblity_On|m_Button_Visiblity_Off m_ContentList=m_Button_Visiblity_On|m_Button_Visiblity_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/m_TabControl_Visiblity/m_Button_Visiblity_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/m_TabControl_Visiblity/m_Button_Visiblity_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/m_TabControl_Visiblity/m_Button_Visiblity_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/m_TabControl_Visiblity/m_Button_Visiblity_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/StepScale", "UIWidget Ins_PageDesign_StepProperties_StepScale IsForSubModelPreviewPreview=true" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/CameraSetup", "UIWidget Ins_PageDesign_StepPreviewProperties_CameraSetup IsForSubModelPreviewPreview=true" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/CameraSetup/m_cameraThetaTextField", "UIWidget BoxCollider UIInput" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/CameraSetup/m_cameraFaiTextField", "UIWidget BoxCollider UIInput" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList4/ModelOrientation", "UIWidget Ins_PageDesign_StepPreviewProperties_ModelOrientation IsForSubModelPreviewPreview=true" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5", "UIWidget Ins_PageDesign_CallOutProperties active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_Divider_Thickness", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_StepNumber_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_StepNumber_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_StepNumber_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_Multiplier_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_Multiplier_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_Multiplier_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_NumArrows", "UIWidget BoxCollider SBPopupListRoot subItems=1|2|3|4|5|6" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_ArrowThickness", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_PaddingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_PopUpRoot_MarginUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_CallOutLayout", "UIWidget SBTabControl" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_CallOutLayout/m_tabButtonList0", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_CallOutLayout/m_tabButtonList0/Label", "UILabel text=Rows" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_CallOutLayout/m_tabButtonList1", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_CallOutLayout/m_tabButtonList1/Label", "UILabel text=Columns" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_Multiplier_Visiblity", "UIWidget SBTabControl m_tabButtonList=m_Button_Multiplier_Visiblity_On|m_Button_Multiplier_Visiblity_Off m_ContentList=m_Button_Multiplier_Visiblity_On|m_Button_Multiplier_Visiblity_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_Multiplier_Visiblity/m_Button_Multiplier_Visiblity_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_Multiplier_Visiblity/m_Button_Multiplier_Visiblity_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_Multiplier_Visiblity/m_Button_Multiplier_Visiblity_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_Multiplier_Visiblity/m_Button_Multiplier_Visiblity_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_ArrowStyle", "UIWidget SBTabControl" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_ArrowStyle/m_tabButtonList0", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_ArrowStyle/m_tabButtonList0/Label", "UILabel text=Empty_Head" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_ArrowStyle/m_tabButtonList1", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_ArrowStyle/m_tabButtonList1/Label", "UILabel text=Filled_Head" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_ArrowStyle/m_tabButtonList2", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_ArrowStyle/m_tabButtonList2/Label", "UILabel text=No_Heads" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_ArrowStyle/m_tabButtonList3", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_TabControl_ArrowStyle/m_tabButtonList3/Label", "UILabel text=None" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList5/m_Widget_Multiplier", "UIWidget" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList6", "UIWidget Ins_PageDesign_Properties_CalloutStep active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList6/StepScale", "UIWidget Ins_PageDesign_StepProperties_StepScale IsForCalloutStepPreview=true" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList6/CameraSetup", "UIWidget Ins_PageDesign_StepPreviewProperties_CameraSetup IsForCalloutStepPreview=true" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList6/CameraSetup/m_cameraThetaTextField", "UIWidget BoxCollider UIInput" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList6/CameraSetup/m_cameraFaiTextField", "UIWidget BoxCollider UIInput" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList6/ModelOrientation", "UIWidget Ins_PageDesign_StepPreviewProperties_ModelOrientation IsForCalloutStepPreview=true" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList7", "UIWidget Ins_PageDesign_Properties_Image active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8", "UIWidget Ins_PageDesign_Properties_Text active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_PopUpRoot_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_PopUpRoot_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_PopUpRoot_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_HorizontalAlignment", "UIWidget SBTabControl" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_HorizontalAlignment/m_tabButtonList0", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_HorizontalAlignment/m_tabButtonList0/Label", "UILabel text=Left" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_HorizontalAlignment/m_tabButtonList1", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_HorizontalAlignment/m_tabButtonList1/Label", "UILabel text=Center" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_HorizontalAlignment/m_tabButtonList2", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_HorizontalAlignment/m_tabButtonList2/Label", "UILabel text=Right" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_HorizontalAlignment/m_tabButtonList3", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_HorizontalAlignment/m_tabButtonList3/Label", "UILabel text=Justify" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_VerticalAlignment", "UIWidget SBTabControl" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_VerticalAlignment/m_tabButtonList0", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_VerticalAlignment/m_tabButtonList0/Label", "UILabel text=Top" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_VerticalAlignment/m_tabButtonList1", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_VerticalAlignment/m_tabButtonList1/Label", "UILabel text=Center" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_VerticalAlignment/m_tabButtonList2", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList8/m_TabControl_VerticalAlignment/m_tabButtonList2/Label", "UILabel text=Bottom" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList9", "UIWidget Ins_PageDesign_Properties_Arrow active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList9/m_PopUpRoot_StartHead", "UIWidget BoxCollider SBPopupListRoot subItems=NoHeads|TriangleEmpty|TriangleFilled|RectangleEmpty|RectangleFilled|CircleEmpty|CircleFilled|Line" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList9/m_PopUpRoot_EndHead", "UIWidget BoxCollider SBPopupListRoot subItems=NoHeads|TriangleEmpty|TriangleFilled|RectangleEmpty|RectangleFilled|CircleEmpty|CircleFilled|Line" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList9/m_PopUpRoot_Thickness", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10", "UIWidget Ins_PageDesign_Properties_SizeGuide active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_PopUpRoot_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_PopUpRoot_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_PopUpRoot_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_PopUpRoot_Unit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_PopUpRoot_SpacingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_PopUpRoot_Length_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_PopUpRoot_Length_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_PopUpRoot_Length_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_PopUpRoot_Length_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_TabControl_Visible", "UIWidget SBTabControl m_tabButtonList=m_Button_Visible_On|m_Button_Visible_Off m_ContentList=m_Button_Visible_On|m_Button_Visible_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_TabControl_Visible/m_Button_Visible_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_TabControl_Visible/m_Button_Visible_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_TabControl_Visible/m_Button_Visible_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList10/m_TabControl_Visible/m_Button_Visible_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11", "UIWidget Ins_PageDesign_BOMProperties active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_PopUpRoot_LayoutOrder", "UIWidget BoxCollider SBPopupListRoot subItems=Color,_Size_Ascending|Color,_Size_Descending|Part,_Size_Ascending|Part,_Size_Descending" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_PopUpRoot_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_PopUpRoot_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_PopUpRoot_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_PopUpRoot_PaddingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_PopUpRoot_IdStyle", "UIWidget BoxCollider SBPopupListRoot subItems=ItemNo_ColorCode|DoNotShow" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_PopUpRoot_MarginUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_TabControl_Layout", "UIWidget SBTabControl" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_TabControl_Layout/m_tabButtonList0", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_TabControl_Layout/m_tabButtonList0/Label", "UILabel text=Rows" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_TabControl_Layout/m_tabButtonList1", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList11/m_TabControl_Layout/m_tabButtonList1/Label", "UILabel text=Columns" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList12", "UIWidget Ins_PageDesign_Properties_Lock active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList13", "UIWidget Ins_PageDesign_Properties_BufferExchange active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList13/m_PopUpRoot_StartHead", "UIWidget BoxCollider SBPopupListRoot subItems=NoHeads|TriangleEmpty|TriangleFilled|RectangleEmpty|RectangleFilled|CircleEmpty|CircleFilled|Line" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList13/m_PopUpRoot_EndHead", "UIWidget BoxCollider SBPopupListRoot subItems=NoHeads|TriangleEmpty|TriangleFilled|RectangleEmpty|RectangleFilled|CircleEmpty|CircleFilled|Line" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList13/m_PopUpRoot_Thickness", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList13/m_TabControl_ArrowVisible", "UIWidget SBTabControl m_tabButtonList=m_Button_ArrowVisible_On|m_Button_ArrowVisible_Off m_ContentList=m_Button_ArrowVisible_On|m_Button_ArrowVisible_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList13/m_TabControl_ArrowVisible/m_Button_ArrowVisible_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList13/m_TabControl_ArrowVisible/m_Button_ArrowVisible_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList13/m_TabControl_ArrowVisible/m_Button_ArrowVisible_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList13/m_TabControl_ArrowVisible/m_Button_ArrowVisible_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14", "UIWidget Ins_PageDesign_Properties_ColorGuide active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14/m_PopUpRoot_FontTypeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14/m_PopUpRoot_FontWeight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14/m_PopUpRoot_FontSize", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14/m_PopUpRoot_Unit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14/m_PopUpRoot_SpacingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14/m_TabControl_FontVisibility", "UIWidget SBTabControl m_tabButtonList=m_Button_FontVisibility_On|m_Button_FontVisibility_Off m_ContentList=m_Button_FontVisibility_On|m_Button_FontVisibility_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14/m_TabControl_FontVisibility/m_Button_FontVisibility_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14/m_TabControl_FontVisibility/m_Button_FontVisibility_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14/m_TabControl_FontVisibility/m_Button_FontVisibility_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList0/ProperticesTabControl/m_ContentList14/m_TabControl_FontVisibility/m_Button_FontVisibility_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1", "UIWidget Ins_PageDesign_GlobalStyle active=false" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PopupRoot_StyleName", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/StyleListPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_Page", "UIWidget CollapsableWidget Ins_PageDesign_GlobalStyle_Page" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_Page/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_Page/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_Page/m_PopUpRoot_LineSeparator", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_Page/m_PopUpRoot_SlotSpacingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_StepNumber", "UIWidget CollapsableWidget Ins_PageDesign_GlobalStyle_StepNumber" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_StepNumber/m_PopUpRoot_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_StepNumber/m_PopUpRoot_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_StepNumber/m_PopUpRoot_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_StepNumber/m_PopUpRoot_Unit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_StepNumber/m_TabControl_Visible", "UIWidget SBTabControl m_tabButtonList=m_Button_Visible_On|m_Button_Visible_Off m_ContentList=m_Button_Visible_On|m_Button_Visible_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_StepNumber/m_TabControl_Visible/m_Button_Visible_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_StepNumber/m_TabControl_Visible/m_Button_Visible_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_StepNumber/m_TabControl_Visible/m_Button_Visible_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_StepNumber/m_TabControl_Visible/m_Button_Visible_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList", "UIWidget CollapsableWidget Ins_PageDesign_GlobalStyle_PartList" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_PopUpRoot_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_PopUpRoot_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_PopUpRoot_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_PopUpRoot_FontOffsetUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_PopUpRoot_Unit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_PopUpRoot_SpacingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_TabControl_Visible", "UIWidget SBTabControl m_tabButtonList=m_Button_Visible_On|m_Button_Visible_Off m_ContentList=m_Button_Visible_On|m_Button_Visible_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_TabControl_Visible/m_Button_Visible_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_TabControl_Visible/m_Button_Visible_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_TabControl_Visible/m_Button_Visible_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_PartsList/m_TabControl_Visible/m_Button_Visible_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_NewPartHighlight", "UIWidget CollapsableWidget Ins_PageDesign_GlobalStyle_NewPartHighlight" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_NewPartHighlight/m_PopUpRoot_Thickness", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_NewPartHighlight/m_TabControl_Visible", "UIWidget SBTabControl m_tabButtonList=m_Button_Visible_On|m_Button_Visible_Off m_ContentList=m_Button_Visible_On|m_Button_Visible_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_NewPartHighlight/m_TabControl_Visible/m_Button_Visible_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_NewPartHighlight/m_TabControl_Visible/m_Button_Visible_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_NewPartHighlight/m_TabControl_Visible/m_Button_Visible_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_NewPartHighlight/m_TabControl_Visible/m_Button_Visible_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview", "UIWidget CollapsableWidget Ins_PageDesign_GlobalStyle_SubmodelPreview" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_PopUpRoot_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_PopUpRoot_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_PopUpRoot_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_PopUpRoot_Unit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_TabControl_Visible", "UIWidget SBTabControl m_tabButtonList=m_Button_Visible_On|m_Button_Visible_Off m_ContentList=m_Button_Visible_On|m_Button_Visible_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_TabControl_Visible/m_Button_Visible_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_TabControl_Visible/m_Button_Visible_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_TabControl_Visible/m_Button_Visible_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_TabControl_Visible/m_Button_Visible_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_TabControl_Visiblity", "UIWidget SBTabControl m_tabButtonList=m_Button_Visiblity_On|m_Button_Visiblity_Off m_ContentList=m_Button_Visiblity_On|m_Button_Visiblity_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_TabControl_Visiblity/m_Button_Visiblity_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_TabControl_Visiblity/m_Button_Visiblity_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_TabControl_Visiblity/m_Button_Visiblity_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SubmodelPreview/m_TabControl_Visiblity/m_Button_Visiblity_Off/Label", "UILabel text=Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut", "UIWidget CollapsableWidget Ins_PageDesign_GlobalStyle_CallOut" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_PopUpRoot_Colors_Divider", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_PopUpRoot_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_PopUpRoot_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_PopUpRoot_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_PopUpRoot_Arrow_Thickness", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_PopUpRoot_PaddingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_PopUpRoot_SpacingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_TabControl_ArrowStyle", "UIWidget SBTabControl" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_TabControl_ArrowStyle/m_tabButtonList0", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_TabControl_ArrowStyle/m_tabButtonList1", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_TabControl_ArrowStyle/m_tabButtonList2", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_CallOut/m_TabControl_ArrowStyle/m_tabButtonList3", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide", "UIWidget CollapsableWidget Ins_PageDesign_GlobalStyle_SizeGuide" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_PopUpRoot_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_PopUpRoot_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_PopUpRoot_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_PopUpRoot_PaddingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_PopUpRoot_SpacingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_PopUpRoot_Length_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_PopUpRoot_Length_Typeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_PopUpRoot_Length_Weight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_PopUpRoot_Length_Size", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_TabControl_Visible", "UIWidget SBTabControl" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_TabControl_Visible/m_ContentList0/m_Button_Visible_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/m_SizeGuide/m_TabControl_Visible/m_ContentList1/m_Button_Visible_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide", "UIWidget CollapsableWidget Ins_PageDesign_GlobalStyle_ColorGuide" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide/m_PopUpRoot_Colors_Border", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide/m_PopUpRoot_Colors_Border_Radius", "UIWidget BoxCollider SBPopupListRoot subItems=0|1|2|3|4|5|6|7|8|9|10" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide/m_PopUpRoot_FontTypeface", "UIWidget BoxCollider SBPopupListRoot subPopUpListPreFabName=InstructionMaker/FontFamilyPopUp" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide/m_PopUpRoot_FontWeight", "UIWidget BoxCollider SBPopupListRoot subItems=Normal|Bold|Italic|BoldAndItalic" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide/m_PopUpRoot_FontSize", "UIWidget BoxCollider SBPopupListRoot subItems=6|7|8|9|10|11|12|14|18|24|30|36|48|60|72|96" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide/m_PopUpRoot_PaddingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide/m_PopUpRoot_SpacingUnit", "UIWidget BoxCollider SBPopupListRoot subItems=Inches|Millimeters|Pixels" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide/m_TabControl_FontVisibility", "UIWidget SBTabControl m_tabButtonList=m_Button_FontVisibility_On|m_Button_FontVisibility_Off m_ContentList=m_Button_FontVisibility_On|m_Button_FontVisibility_Off" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide/m_TabControl_FontVisibility/m_Button_FontVisibility_On", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide/m_TabControl_FontVisibility/m_Button_FontVisibility_On/Label", "UILabel text=On" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide/m_TabControl_FontVisibility/m_Button_FontVisibility_Off", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/Properties/TabControl/m_ContentList1/ColorGuide/m_TabControl_FontVisibility/m_Button_FontVisibility_Off/Label", "UILabel text=Off" },
		{ "UI Root/PanelForOverlay", "UIPanel PanelForOverlay" },
		{ "UI Root/PanelForOverlayDepth1", "UIPanel" },
	};

	// The launcher's two pages (a program of its own, started as Launcher.exe: see Main), in the same
	// form: the update offer (Launcher_Page1) and the download and install (Launcher_Page2).
	static readonly string[,] LauncherPage1Scene =
	{
		{ "UI Root", "UIRoot UIPanel" },
		{ "UI Root/Camera_UI", "Camera orthographic=true orthographicSize=1 nearClipPlane=-10 farClipPlane=10 UICamera" },
		{ "UI Root/Launcher_Page1", "UIWidget Launcher_Page1" },
		{ "UI Root/Launcher_Page1/Contents/msgText1", "UILabel" },
		{ "UI Root/Launcher_Page1/Contents/msgText2", "UILabel" },
		{ "UI Root/Launcher_Page1/Contents/Not Now", "UIWidget BoxCollider UIButton" },
		{ "UI Root/Launcher_Page1/Contents/Not Now/Label", "UILabel" },
		{ "UI Root/Launcher_Page1/Contents/Update Now", "UIWidget BoxCollider UIButton" },
		{ "UI Root/Launcher_Page1/Contents/Update Now/Label", "UILabel" },
	};

	/// <summary>
	/// Rows for the download page, in the same form. The progress bar, the remaining-time and
	/// message labels, the release-note scroll view and the Updating button all sit under Contents.
	/// Contents has no row of its own, so Make creates it as an empty object on the way. No entry
	/// here sets a field, so Launcher_Page2 finds these objects itself. The page's objects are a
	/// single root, UI Root, which is woken after every component is in place.
	/// </summary>
	static readonly string[,] LauncherPage2Scene =
	{
		{ "UI Root", "UIRoot UIPanel" },
		{ "UI Root/Camera_UI", "Camera orthographic=true orthographicSize=1 nearClipPlane=-10 farClipPlane=10 UICamera" },
		{ "UI Root/Launcher_Page2", "UIWidget Launcher_Page2" },
		{ "UI Root/Launcher_Page2/Contents/ProgressBox/ProgressBar", "UIWidget UIProgressBar" },
		{ "UI Root/Launcher_Page2/Contents/ProgressBox/RemainingTimeLabel", "UILabel" },
		{ "UI Root/Launcher_Page2/Contents/ProgressBox/MsgLabel", "UILabel" },
		{ "UI Root/Launcher_Page2/Contents/ReleaseNoteArea/ScrollView", "UIPanel UIScrollView" },
		{ "UI Root/Launcher_Page2/Contents/Updating", "UIWidget BoxCollider UIButton" },
		{ "UI Root/Launcher_Page2/Contents/Label", "UILabel" },
	};

	/// <summary>
	/// Starts the program and ends only through Environment.Exit. First it looks for the prefab
	/// table. It starts at the application folder and tries each folder upward; the first folder
	/// that holds src/Resources/Prefabs.txt sets STUDIO_PREFABS. A value set before start is kept,
	/// because the loop condition stops the walk at once. For an application folder at
	/// checkout/bin/Debug, the folders tried are Debug, then bin, then checkout, where the table is
	/// found. Since the variable is set on this process, the programs it starts later inherit it.
	/// No folder up to the root holding the table leaves the variable unset.
	/// </summary>
	static int Main(string[] args)
	{
		// The programs it starts from the application folder (the launcher, the program again) read
		// the prefab table this one reads (src/Resources, found above the start).
		for (System.IO.DirectoryInfo d = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null && Environment.GetEnvironmentVariable("STUDIO_PREFABS") == null; d = d.Parent)
			if (System.IO.File.Exists(d.FullName + "/src/Resources/Prefabs.txt"))
				Environment.SetEnvironmentVariable("STUDIO_PREFABS", d.FullName + "/src/Resources/Prefabs.txt");
		// Registering only records how to build each scene. Build runs when a scene is loaded, and
		// each load creates a fresh set of objects from its table.
		SceneManager.RegisterScene("Main", delegate() { Build(Scene); });
		// InstructionMaker is registered but not loaded at start; it is built when the program
		// asks SceneManager for it by name.
		SceneManager.RegisterScene("InstructionMaker", delegate() { Build(InstructionMakerScene); });
		// The two launcher pages are used only by the copy running as Launcher.exe. The names here
		// must match the names passed to LoadScene.
		SceneManager.RegisterScene("Launcher_Page1", delegate() { Build(LauncherPage1Scene); });
		SceneManager.RegisterScene("Launcher_Page2", delegate() { Build(LauncherPage2Scene); });
		// Start.csproj copies the start into the application folder as the program (Studio.exe) and
		// as the launcher (Launcher.exe), which StudioLauncherLib starts; the launcher opens its pages.
		SceneManager.LoadScene(System.IO.Path.GetFileName(Environment.GetCommandLineArgs()[0]) == "Launcher.exe" ? "Launcher_Page1" : "Main");
		// The first command-line argument is the program's own path, so a copy named Launcher.exe
		// opens Launcher_Page1 and any other name opens Main. LoadRequestedScene builds that scene
		// now, so its objects exist and are awake before the first frame. The quit handling below
		// is installed only after the scene is up.
		PlayerLoopHost.LoadRequestedScene();

		// Ctrl+C asks for a quit instead of ending the process, so the loop below can still call
		// every OnApplicationQuit, which may cancel the quit.
		Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e) {
			// Cancel keeps the process running. Without it the runtime ends the program at once,
			// and no quit handler would run.
			e.Cancel = true;
			// This only asks for the quit. The frame loop sees it at its next check, after the
			// current frame has finished.
			Application.Quit();
		};
		// Without a terminal (Ctrl+C reaches Mono only through one), the line "quit" on the standard
		// input does the same.
		System.Threading.Thread input = new System.Threading.Thread(delegate() {
			// Runs on a separate thread, so a read waiting for input never holds up the frames.
			string line;
			// ReadLine returns null when the standard input is closed, which ends the thread. Any
			// line other than quit, after trimming spaces, is ignored and the loop reads on.
			while ((line = Console.In.ReadLine()) != null)
				if (line.Trim() == "quit") Application.Quit();
		});
		// A background thread does not keep the process alive, so a read still waiting at quit
		// does not block the exit.
		input.IsBackground = true;
		// Reading starts after the scene is built; a line typed earlier waits in the input and is
		// read then.
		input.Start();

		// As in a player, a behaviour's OnApplicationQuit may call Application.CancelQuit and quit
		// later itself (GameWorld closes the open files first).
		for (;;)
		{
			// One frame per pass, until Ctrl+C, the input thread or program code calls
			// Application.Quit.
			while (!PlayerLoopHost.QuitRequested)
			{
				// Frame start time, taken in UTC so that a change of local time during the frame
				// does not distort the wait.
				DateTime start = DateTime.UtcNow;
				// Does one frame's work. The time it takes is what the wait below subtracts.
				PlayerLoopHost.RunFrame();
				// A targetFrameRate of zero or below means no target, and 60 frames a second is
				// used instead.
				int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
				// The frame's share of a second minus the time it took. At 60 fps the share is
				// about 16.7 ms, so a frame that took 5 ms waits about 11.7 ms; at a target of 30
				// the same frame waits about 28.3 ms.
				double wait = 1.0 / fps - (DateTime.UtcNow - start).TotalSeconds;
				// A frame that ran over its share gets no wait and no catch-up; the next frame
				// starts at once.
				if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
			// Quit was requested: every behaviour found now gets its OnApplicationQuit, in the
			// order FindObjectsOfType returns them. Handlers run before any object is destroyed,
			// so they can still use the scene.
			foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			{
				// Private and protected handlers are found as well as public ones. GetMethod
				// returns a private method only when the behaviour's own class declares it, not
				// when a base class does.
				MethodInfo m = mb.GetType().GetMethod("OnApplicationQuit", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				// A behaviour without the method, or with one that takes parameters, is skipped.
				if (m == null || m.GetParameters().Length != 0) continue;
				// Invoke wraps whatever the handler throws in TargetInvocationException. The inner
				// exception is logged, and the remaining behaviours still get their call.
				try { m.Invoke(mb, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
			// A handler that called Application.CancelQuit leaves QuitRequested false, so frames
			// resume. The next quit calls every handler again, including those that ran before.
			if (PlayerLoopHost.QuitRequested) break;
		}
		// Only root objects are destroyed, and each takes its children with it. Entries that
		// already compare equal to null are skipped.
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
			if (go != null && go.transform.parent == null) UnityEngine.Object.DestroyImmediate(go);
		// Runs after the scene is gone, as the last step before the process ends.
		PlayerLoopHost.Quit();
		// A player's process ends with it, with the program's loader threads.
		Environment.Exit(0);
		// Never reached, because Environment.Exit does not return; Main's int result makes the
		// statement necessary.
		return 0;
	}

	// Makes a scene's objects from its rows and wakes them.
	static void Build(string[,] scene)
	{
		// Every named object first, then the components (so that the blank children AddComponent gives
		// to fields left null come after the named ones, which transform.Find then finds).
		List<GameObject> roots = new List<GameObject>();
		// Maps the path of every row, and of every object made on the way to one, to its object.
		// Make fills it, and the component, field and list steps below look objects up in it.
		// Empty children that AddComponent creates are never entered, so name lookups through this
		// map find only table objects, never those empty children.
		Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();
		// First pass: every row's object is made, ancestors included, before any component exists.
		// For "UI Root/Toolbar/Render/QueueIcons/QueueIcon_Idle" that means UI Root, Toolbar,
		// Render, QueueIcons and QueueIcon_Idle. Each is made once, however many rows name it, and
		// later rows under Render reuse the same objects.
		for (int i = 0; i < scene.GetLength(0); i++)
			Make(scene[i, 0], made, roots);
		// Deepest objects first, so that a component finds the named objects under it with theirs.
		List<int> rows = new List<int>();
		// Sorting row numbers rather than rows keeps each row's index for the tie-break below and
		// for reading its second column.
		for (int i = 0; i < scene.GetLength(0); i++) rows.Add(i);
		// Deeper paths come first. Rows at the same depth keep table order through the a - b
		// tie-break, because List.Sort does not keep equal items in order. Depth counts path
		// parts, so "UI Root/Camera_UI" (2) gets its components before "UI Root" (1). "UI
		// Root/Menu" comes before "UI Root/Tabbar" because both are depth 2 and Menu's row is
		// earlier. A path made only as an ancestor has no row, so it gets no components at all.
		rows.Sort((a, b) => Depth(scene[b, 0]) != Depth(scene[a, 0]) ? Depth(scene[b, 0]) - Depth(scene[a, 0]) : a - b);
		// The most recently added component. A "Field=value" entry applies to it, which is the
		// component named just before the entry on its row; "BrickItemPreFab=StepList/PartItem" on
		// the StepList row sets a field of StepList.
		Component last = null;
		// "Field=" entries are set once every component is there, so that one may name a component of
		// an object above it (a resize bar's target, its panel).
		List<Action> fields = new List<Action>();
		// Each row's second column is split at spaces into entries, so no entry may contain a
		// space; an underscore in a value stands for one. Empty pieces from doubled spaces are
		// dropped, and a row with an empty column, such as ColorFinder/TempForHide, only makes its
		// object.
		foreach (int i in rows)
			foreach (string name in scene[i, 1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// The flag is set now, while every root is still inactive, so the object stays
				// inactive when its root wakes. Later entries on the same row still add components
				// to it.
				if (name == "active=false")
				{
					made[scene[i, 0]].SetActive(false);
					continue;
				}
				// In Scene only UI Root has a layer entry. Its row comes last in its tree, and the
				// entry follows its components, so every object below it, including any empty
				// children those components made, already exists when the layer is spread.
				if (name.StartsWith("layer="))
				{
					// Substring(6) removes the six characters of "layer=", leaving the layer name
					// for LayerMask.NameToLayer.
					SetLayer(made[scene[i, 0]].transform, LayerMask.NameToLayer(name.Substring(6)));
					continue;
				}
				// Any other entry with '=' after its first character sets a field or member.
				// Entries without one, such as cakeslice.OutlineEffect or UIWidget, are component
				// class names.
				int eq = name.IndexOf('=');
				if (eq > 0)
				{
					// A copy of last for the closure: the action runs after this loop, when last
					// holds a later component.
					Component c = last;
					// The name before '=' is kept as written, underscores included
					// (m_tabButtonList). The value has every underscore turned into a space:
					// "target=UI_Root/BuildingPalette" sets target from "UI Root/BuildingPalette",
					// and "subItems=Color,_Size_Ascending|..." gives "Color, Size Ascending". The
					// action is only collected here; it runs after every row has its components.
					fields.Add(() => SetPrefab(c, name.Substring(0, eq), name.Substring(eq + 1).Replace('_', ' '), made));
					continue;
				}
				// Looked up by class name alone, in the assemblies FindType tries.
				Type type = FindType(name);
				// An unknown class is logged and the row continues. last keeps its earlier value,
				// so a following "Field=" entry goes to the component added before. A known class
				// is added, and UseNamedChildren at once points its object fields at the named
				// objects below it. Those objects already have their own components, because
				// deeper rows came first.
				if (type == null)
					Debug.LogError("Start: no component class " + name + " for " + scene[i, 0]);
				else
					UseNamedChildren(last = made[scene[i, 0]].AddComponent(type), made);
			}
		// The field actions run in the order their entries were read, deepest rows first. Each one
		// can reach any object in the scene, since all objects exist by now.
		foreach (Action set in fields)
			set();
		// As in a loaded scene, every root is active before the first wakes, so that an Awake finds
		// the objects of later rows (GameObject.Find).
		foreach (GameObject root in roots)
			root.m_ActiveSelf = true;
		// Each root's tree is woken in turn, in the order the roots were listed by Make. For Scene
		// that is Main Camera, BasePlatePlane, GameWorld, RenderTextureWorld, UI Root, then
		// ColorFinder. Objects switched off by active=false stay off.
		foreach (GameObject root in roots)
			root.ActivateTree(true);
	}

	// The object at path, made (with blank objects on the way that have no row of their own) when not
	// yet there. Roots start inactive: they are woken together once every object has its components.
	static GameObject Make(string path, Dictionary<string, GameObject> made, List<GameObject> roots)
	{
		GameObject go;
		// A path already made, by its own row or as an ancestor of an earlier row, returns that
		// object, so no path is ever made twice.
		if (made.TryGetValue(path, out go)) return go;
		// The last slash splits the object's name from its parent's path. "UI Root/Menu" gives
		// slash 7, the name "Menu" and the parent path "UI Root". A path with no slash gives -1,
		// and the whole path becomes the name.
		int slash = path.LastIndexOf('/');
		go = new GameObject(path.Substring(slash + 1));
		// No slash: a root, made inactive and listed for Build to wake. Otherwise the parent is
		// made first by the same method, and the object is placed under it with its local position
		// kept. Intermediate objects such as Contents in the launcher pages come from this branch.
		if (slash < 0)
		{
			go.SetActive(false);
			// roots keeps the order of first appearance, which is the order Build wakes the trees
			// in.
			roots.Add(go);
		}
		else
			go.transform.SetParent(Make(path.Substring(0, slash), made, roots).transform, false);
		// Entered after its ancestors, which the recursive call has already entered.
		made[path] = go;
		return go;
	}

	// As the stand-in does for a prefab's named children: a field that AddComponent gave a blank child
	// (named after the field) takes the scene object under the component's object named like the field
	// (case, spaces and a leading "m_" ignored) that holds the field's type, else the one that
	// Resources.OnlyHolder finds; the blank child goes.
	static void UseNamedChildren(Component c, Dictionary<string, GameObject> made)
	{
		// Walks from the component's own class up through its base classes, stopping before
		// MonoBehaviour or Component, so fields declared by a base class are handled too.
		// DeclaredOnly lists each field once, at the class that declares it.
		for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Only fields a scene could set are handled: public fields and fields marked
				// SerializeField.
				if (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
				// List fields are handled by FillList alone, whether or not it filled them.
				if (FillList(c, f, made)) continue;
				// The field's current value as an object: itself if it is a GameObject, its object
				// if it is a component, otherwise null.
				GameObject blank = f.GetValue(c) is GameObject g ? g : f.GetValue(c) is Component fc ? fc.gameObject : null;
				// Handled only when that object is an empty child named exactly like the field and
				// sitting directly under the component's object. A field the component set itself,
				// or one left null, is left alone.
				if (blank == null || blank.name != f.Name || blank.transform.parent != c.transform) continue;
				object value = null;
				// Every table object below the component's object, not counting that object, for
				// the single-holder search below.
				List<GameObject> under = new List<GameObject>();
				// Only table objects are tried, in made's order, and the first one that fits wins.
				foreach (GameObject named in made.Values)
				{
					// IsChildOf is also true for the component's own object, so that object can
					// match by name, but it is never added to under.
					if (!named.transform.IsChildOf(c.transform)) continue;
					if (named != c.gameObject) under.Add(named);
					// Names are compared after Plain: a field named m_BricksInfo would match the
					// object "Bricks Info", since both become "bricksinfo". The value depends on
					// the field's type: the object itself, its Transform, or its component of that
					// type. An object without that component gives null, and the search continues
					// with later matches.
					if (value == null && Plain(named.name) == Plain(f.Name))
						value = f.FieldType == typeof(GameObject) ? (object)named : f.FieldType == typeof(Transform) ? named.transform : (object)named.GetComponent(f.FieldType);
				}
				// Else, by the prefab table's own rule, the one object holding the field's type among the
				// component's and those under it (a UIInput's label on its own UILabel object).
				GameObject holder = value == null ? Resources.OnlyHolder(c, f.FieldType, under) : null;
				// Used only when no name matched and the search finds a single object; the field
				// then takes that object's component of its type.
				if (holder != null) value = holder.GetComponent(f.FieldType);
				// Nothing was found: the empty child stays in the field.
				if (value == null) continue;
				// The field is pointed at the scene object first. The empty child is then
				// destroyed at once, so it is gone before any object wakes.
				f.SetValue(c, value);
				UnityEngine.Object.DestroyImmediate(blank);
			}
	}

	// As the stand-in does for a prefab: an empty List<T> field (T GameObject or a component) takes the
	// scene objects under the component's object named like the field plus a number, in the numbers'
	// order (m_tabButtonList0, m_tabButtonList1 ... for m_tabButtonList); those under a nested component
	// of the same class (a tab control in a tab) are that one's.
	static bool FillList(Component c, FieldInfo f, Dictionary<string, GameObject> made)
	{
		// et is the element type of a List<T> field, or null otherwise; arrays and other
		// collections are not treated as lists here.
		Type ft = f.FieldType, et = ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
		// Returning false tells the caller this is not a list of objects, so the caller goes on to
		// the empty-child step.
		if (et == null || (et != typeof(GameObject) && !typeof(Component).IsAssignableFrom(et))) return false;
		System.Collections.IList list = f.GetValue(c) as System.Collections.IList;
		// A list that already holds entries is kept as it is and counts as handled.
		if (list != null && list.Count > 0) return true;
		// Keyed by the number after the name, so items come out in numeric order: 2 before 10,
		// where text order would put 10 first.
		SortedDictionary<int, object> items = new SortedDictionary<int, object>();
		// For m_tabButtonList the key is "tabbuttonlist"; for m_ContentList it is "contentlist".
		string key = Plain(f.Name);
		foreach (GameObject named in made.Values)
		{
			string n = Plain(named.name);
			// An object counts only if its parent is the component's object or below it, so the
			// component's own object never counts. Its plain name must also be the key followed by
			// an integer: m_tabButtonList1 gives "tabbuttonlist1" and index 1. Objects at any
			// depth below qualify, not just direct children.
			if (named.transform.parent == null || !named.transform.parent.IsChildOf(c.transform) || !n.StartsWith(key) || !int.TryParse(n.Substring(key.Length), out int index)) continue;
			// Resources.OwnsNumbered decides objects that sit under a nested component of the same
			// class. An example is m_ContentList0 inside ProperticesTabControl, which is itself
			// under the outer TabControl.
			if (!Resources.OwnsNumbered(c, named)) continue;
			// The object itself, or its component of the element type; an object without that
			// component is left out.
			object item = et == typeof(GameObject) ? (object)named : named.GetComponent(et);
			// If two objects have the same number, the one met later replaces the earlier one.
			if (item != null) items[index] = item;
		}
		// Nothing numbered was found: the field stays as it was, null or empty, and still counts
		// as handled.
		if (items.Count == 0) return true;
		// A null field gets a new list of its own declared type before the items are added.
		if (list == null) f.SetValue(c, list = (System.Collections.IList)Activator.CreateInstance(ft));
		foreach (object item in items.Values) list.Add(item);
		return true;
	}

	// A "Field=Path" entry: the field of the component before it refers to the prefab Resources.Load
	// gives for Path (an underscore in Path stands for a space), as a scene refers to a prefab asset,
	// or to the scene's object at Path when there is one (SceneObject); a List<T> of objects, to the scene's
	// objects at the paths between '|' (one object in two lists: a tab control whose tab buttons are its
	// contents). A field or property of another type takes
	// the value as a prefab line's (Resources.ParseValue: a number, bool, enum name or string; a
	// List<string> the parts between '|', menu entries), as the scene holds a camera's settings; "Field.Member"
	// is a member of the object in the field (a widget's anchor: leftAnchor.target=UI_Root).
	static void SetPrefab(Component c, string field, string path, Dictionary<string, GameObject> made)
	{
		// owner is the object whose member is set: the component itself, or, for a dotted name,
		// the object held in each field along the way.
		object owner = c;
		string[] names = field.Split('.');
		// For leftAnchor.target, the loop reads the component's leftAnchor field, and target is
		// then looked up on that object. A name with no field on the way leaves owner null, and
		// the entry is logged below as unset.
		for (int i = 0; i < names.Length - 1 && owner != null; i++)
			owner = owner.GetType().GetField(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(owner);
		// NonPublic lets entries reach private fields, such as mMaxLineCount=1 on a label or
		// mPivot=TopLeft on a sprite.
		FieldInfo f = owner?.GetType().GetField(names[names.Length - 1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		// A property is tried only when no field has the name. NGUI's width and depth and a
		// label's text are properties, set from entries such as width=10 and text=On.
		PropertyInfo p = f == null ? owner?.GetType().GetProperty(names[names.Length - 1]) : null;
		// If neither is found, type stays null and no branch below can give a value.
		Type type = f != null ? f.FieldType : p?.PropertyType;
		object value = null;
		// For a list of objects, ObjectList splits the value at '|' and resolves each part with
		// SceneObject; for any other type it gives null.
		// m_WidgetList_childWidgetList=StepComponent|StepScale|CameraSetup|ModelOrientation
		// resolves each part against the objects under the Ins_PageDesign_Properties_Step row's
		// object.
		System.Collections.IList list = type == null ? null : Resources.ObjectList(type, path, part => SceneObject(c, part, made));
		// A single part that does not resolve makes the whole value null, so the field is never
		// set to a partial list.
		if (list != null)
			value = list.Contains(null) ? null : list;
		else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
		{
			// A scene object at the path comes first, then a prefab. target=UI_Root/RightPanel
			// names a scene object, while StepItemPreFab=StepList/StepItem has no scene object and
			// comes from Resources.Load.
			GameObject scene = SceneObject(c, path, made);
			value = scene != null ? scene : (object)(Resources.Load(path) as GameObject);
			// A component-typed field takes that type's component from the object, or null if the
			// object has none.
			if (value != null && type != typeof(GameObject)) value = ((GameObject)value).GetComponent(type);
		}
		else if (type != null && !typeof(UnityEngine.Object).IsAssignableFrom(type))
			value = Resources.ParseValue(path, type);
		else if (type != null)
			value = Resources.Load(path);
		// Values of plain types come from Resources.ParseValue: orthographicSize=1 a number,
		// IsForCalloutStepPreview=true a bool, inputType=Password an enum name,
		// subItems=Inches|Millimeters|Pixels a List<string>. Other engine object types come
		// straight from Resources.Load. Whichever branch ran, a null value is logged and skipped,
		// and the field keeps what it had.
		if (value == null)
		{
			Debug.LogError("Start: cannot set " + field + " to " + path);
			return;
		}
		// Read before the field is overwritten. The object AddComponent put there, recognised by
		// its name matching the field's, is destroyed once the field points elsewhere.
		// Component-typed fields give null here.
		GameObject blank = f == null ? null : f.GetValue(owner) as GameObject;
		if (f != null) f.SetValue(owner, value);
		else p.SetValue(owner, value, null);
		if (blank != null && blank.name == f.Name) UnityEngine.Object.DestroyImmediate(blank);
	}

	// The scene's object at a row's path (an underscore there a space or itself), from the scene's top or
	// under the component's object (a tab control's On and Off buttons: m_tabButtonList=On|Off).
	static GameObject SceneObject(Component c, string path, Dictionary<string, GameObject> made)
	{
		// Row keys are compared with their underscores turned into spaces, as the value's were in
		// Build. A key equal to the path matches from the top of the scene, as with "UI
		// Root/RightPanel". Otherwise an object at or under the component's object matches by the
		// end of its path: on the Scrollbar row, mBG=Scrollbar finds that Scrollbar object itself,
		// and mFG=Foreground finds its Foreground child. The first match in made wins.
		foreach (KeyValuePair<string, GameObject> m in made)
			if (m.Key.Replace('_', ' ') == path || (m.Value.transform.IsChildOf(c.transform) && m.Key.Replace('_', ' ').EndsWith("/" + path))) return m.Value;
		// null lets the caller fall back to a prefab.
		return null;
	}

	// A "layer=NAME" entry: the object and everything under it are on that layer (the interface's
	// objects on "UI", the layer its camera's cullingMask, 1 << 5, sees).
	static void SetLayer(Transform t, int layer)
	{
		// Sets the layer on this object, then recurses into each child as the hierarchy stands at
		// the time of the call.
		t.gameObject.layer = layer;
		foreach (Transform child in t)
			SetLayer(child, layer);
	}

	/// <summary>
	/// Number of parts in a path: "UI Root" is 1 and "UI Root/Camera_UI" is 2; spaces make no
	/// difference.
	/// </summary>
	static int Depth(string path) => path.Split('/').Length;

	static string Plain(string name)
	{
		// Spaces are removed and letters lowered, then one leading "m_" and any leading
		// underscores are dropped: "m_Button_Close" becomes "button_close", and "Scroll View"
		// becomes "scrollview".
		string s = name.Replace(" ", "").ToLowerInvariant();
		if (s.StartsWith("m_")) s = s.Substring(2);
		// Only leading underscores are dropped; those inside the name, as in button_close, stay.
		return s.TrimStart('_');
	}

	static Type FindType(string name)
	{
		// Assemblies are tried in this order, the program's own first, so a program class wins
		// over a library class of the same name.
		foreach (string assembly in new[] { "Studio", "NGUI", "UnityEngine", "cakeslice" })
		{
			// Each assembly is tried with the bare name and then with UnityEngine. in front, so
			// Camera or BoxCollider is found without the namespace. A name that already includes
			// its namespace, such as cakeslice.OutlineEffect, matches as written. Type.GetType
			// returns null for a type it cannot find.
			Type t = Type.GetType(name + ", " + assembly) ?? Type.GetType("UnityEngine." + name + ", " + assembly);
			if (t != null) return t;
		}
		// No assembly holds the name; Build logs it and skips the entry.
		return null;
	}
}
