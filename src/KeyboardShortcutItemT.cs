/*
 * Defines the key groups and the full list of shortcut commands, most carrying a readable label
 * through System.ComponentModel's DescriptionAttribute. Members have no explicit values, so each
 * takes the previous value plus one starting at zero, and their numbers depend only on declaration
 * order. Reading a label takes reflection, such as getting the member's FieldInfo and its
 * DescriptionAttribute; members without the attribute have no label to read.
 */
using System.ComponentModel;

/// <summary>
/// Two key groups: Rotate is 0 and Move is 1.
/// </summary>
public enum KeySetT
{
	Rotate,
	Move,
}

/// <summary>
/// Values run upward from None at 0: ForceReleaseBrick 1, Escape 2, SelectAllBricks 3, Move_Left 4.
/// Inserting, removing or reordering a member shifts every later number, so any stored or compared
/// integer would then name a different command; adding at the end keeps earlier numbers.
/// </summary>
public enum KeyboardShortcutItemT
{
	/// <summary>
	/// None is 0, the value an unassigned field of this type holds.
	/// </summary>
	[Description( "" )]
	None,
	[Description( "Force Release Brick" )]
	ForceReleaseBrick,
	/// <summary>
	/// Escape has no Description, so code that reads labels finds no attribute here and must handle
	/// that case.
	/// </summary>
	Escape,
	[Description( "Select All Bricks" )]
	SelectAllBricks,
	/// <summary>
	/// The four Move members run 4 to 7 and the four Rotate members 8 to 11, in the same Left,
	/// Right, Forward, Backward order.
	/// </summary>
	[Description( "Move Left" )]
	Move_Left,
	[Description( "Move Right" )]
	Move_Right,
	[Description( "Move Forward" )]
	Move_Forward,
	[Description( "Move Backward" )]
	Move_Backward,
	[Description( "Rotate Left" )]
	Rotate_Left,
	[Description( "Rotate Right" )]
	Rotate_Right,
	[Description( "Rotate Forward" )]
	Rotate_Forward,
	[Description( "Rotate Backward" )]
	Rotate_Backward,
	/// <summary>
	/// The 45 variants take 12 to 15 in the same order, so each is its plain Rotate counterpart
	/// plus 4.
	/// </summary>
	[Description( "Rotate Left 45`" )]
	Rotate_Left_45,
	[Description( "Rotate Right45`" )]
	Rotate_Right_45,
	[Description( "Rotate Forward 45`" )]
	Rotate_Forward_45,
	[Description( "Rotate Backward 45`" )]
	Rotate_Backward_45,
	[Description( "Show Translation ActionPalette" )]
	ActionPalette_Translation,
	[Description( "Show Rotation ActionPalette" )]
	ActionPalette_Rotation,
	[Description( "Edit Assembly" )]
	ActionPalette_Assembly,
	/// <summary>
	/// The six Align members, 19 to 24, carry no Description.
	/// </summary>
	Align_Left,
	Align_Right,
	Align_Top,
	Align_Bottom,
	Align_Near,
	Align_Far,
	[Description( "Search in Building Palette" )]
	BuildingPalette_Search,
	/// <summary>
	/// New through Quit, 26 to 30, also have no label attribute.
	/// </summary>
	New,
	Open,
	Save,
	SaveAs,
	Quit,
	[Description( "Import a Model" )]
	ImportModel,
	[Description( "Import a Lego Set" )]
	ImportLegoSet,
	[Description( "Import a 3D Model" )]
	Import3DModel,
	[Description( "Import as Mosaic" )]
	ImportMosaic,
	[Description( "Export As Mosaic" )]
	ExportAsMosick,
	[Description( "Export As LDraw" )]
	ExportAsLDraw,
	[Description( "Export As Lxf" )]
	ExportAsLxf,
	[Description( "Export As Collada" )]
	ExportAsCollada,
	[Description( "Export To Sketchfab" )]
	ExportToSketchfab,
	[Description( "Export As PovRay" )]
	ExportAsPovRay,
	[Description( "Export Parts List As CSV" )]
	ExportPartsListAsCSV,
	[Description( "Export Parts List As WantedList XML" )]
	ExportPartsListAsWantedListXML,
	[Description( "Close Current Tab" )]
	CloseCurrentTab,
	Undo,
	Redo,
	Cut,
	Copy,
	Delete,
	Paste,
	[Description( "Copy & Mirror" )]
	CopyNMirror,
	[Description( "Add a Step" )]
	AddStep,
	[Description( "Create Into SubModel" )]
	CreateIntoSubModel,
	[Description( "Edit SubModel" )]
	EditSubModel,
	[Description( "Release SubModel" )]
	ReleaseSubModel,
	[Description( "Release SubModel Recursively" )]
	ReleaseSubModelRecursively,
	[Description( "Return To UpperModel" )]
	ReturnToUpperModel,
	[Description( "Return To MainModel" )]
	ReturnToMainModel,
	Hide,
	[Description( "Show All" )]
	ShowAll,
	[Description( "Show Only Selected Bricks" )]
	ShowOnlySelectedBricks,
	[Description( "Model Info." )]
	ModelInfo,
	[Description( "Flex Model" )]
	FlexModel,
	[Description( "Zoom In" )]
	ZoomIn,
	[Description( "Zoom Out" )]
	ZoomOut,
	[Description( "Zoom To Fit" )]
	ZoomToFit,
	[Description( "Set As Origin" )]
	SetAsOrigin,
	[Description( "Show Recent Widget" )]
	ShowRecentWidget,
	[Description( "Show / Hide Building Palette" )]
	ExpandBuildingPalette,
	[Description( "Enter Full Screen" )]
	EnterFullScreen,
	[Description( "Hide All Panels" )]
	HideAllPanels,
	[Description( "Show / Hide Side Panel" )]
	CollapseSidePanel,
	[Description( "Hide Ground" )]
	HideGround,
	[Description( "CameraView: Perspective" )]
	CameraRotation_Free,
	[Description( "CameraView: Front" )]
	CameraRotation_Front,
	[Description( "CameraView: Back" )]
	CameraRotation_Back,
	[Description( "CameraView: Left" )]
	CameraRotation_Left,
	[Description( "CameraView: Right" )]
	CameraRotation_Right,
	[Description( "CameraView: Top" )]
	CameraRotation_Top,
	[Description( "CameraView: Bottom" )]
	CameraRotation_Bottom,
	[Description( "CameraView: Orthographic" )]
	CameraRotation_Ortho,
	LogIn,
	[Description( "Upload To My Baseplate" )]
	UploadToMyBaseplate,
	[Description( "Goto My Baseplate" )]
	GotoMyBaseplate,
	[Description( "Build Together" )]
	BuildTogether,
	[Description( "Add To WantedList" )]
	AddToWantedList,
	/// <summary>
	/// These members do not follow SelectionModeType's order: Connected comes last here but is 2
	/// there, so casting between the two enums does not line up.
	/// </summary>
	[Description( "Default Select Mode" )]
	SelectMode_Default,
	[Description( "Select by Color" )]
	SelectMode_Color,
	[Description( "Select by Type" )]
	SelectMode_Type,
	[Description( "Select by Color and Type" )]
	SelectMode_Color_Type,
	[Description( "Select by Connected" )]
	SelectMode_Connected,
	[Description( "Cycle Select Mode" )]
	SelectMode_CycleMode,
	[Description( "Invert Selection" )]
	SelectMode_InvertSelection,
	[Description( "Hinge Tool" )]
	HingeTool,
	[Description( "Clone Tool" )]
	CloneTool,
	[Description( "Hide Tool" )]
	HideTool,
	[Description( "Connect Tool" )]
	ConnectTool,
	[Description( "Toggle Collision" )]
	ToggleCollision,
	[Description( "Toggle Snap" )]
	ToggleSnap,
	/// <summary>
	/// The four GridControl members are consecutive and carry no Description.
	/// </summary>
	GridControl_Coarse,
	GridControl_Medium,
	GridControl_Medium_Plate,
	GridControl_Fine,
	[Description( "Snap To Grid" )]
	SnapToGrid,
	[Description( "Developer_Command_2:Ruler" )]
	RulerTool,
	/// <summary>
	/// Render and AddToRenderQueue have no labels; the labelled entry after them is
	/// Render_TELBEVEX.
	/// </summary>
	Render,
	AddToRenderQueue,
	[Description( "Add current scene to Render Queue" )]
	Render_TELBEVEX,
	Preferences,
	[Description( "Paint Tool" )]
	PaintTool,
	[Description( "Eye Dropper Tool" )]
	EyeDropperTool,
	[Description( "Prev. Step in Show by Step Mode" )]
	MoveToPrevStepInShowByStepMode,
	[Description( "Next Step in Show by Step Mode" )]
	MoveToNextStepInShowByStepMode,
	[Description( "Toggle Step Mode" )]
	ToggleStepMode,
	/// <summary>
	/// Developer_Command_1 has no Description, unlike the two that follow it.
	/// </summary>
	Developer_Command_1,
	[Description( "Developer_Command_3:StabilityTest" )]
	Developer_Command_3,
	[Description( "Developer_Command_4:None" )]
	Developer_Command_4,
	[Description( "Toogle Mode Between Build / Instruction Mode" )]
	Ins_ToggleInstructionMode,
	[Description( "Export as..." )]
	Ins_ExportAs,
	[Description( "Bring Forward" )]
	Ins_BringForward,
	[Description( "Bring to Front" )]
	Ins_BringtoFront,
	[Description( "Send Backward" )]
	Ins_SendBackward,
	[Description( "Send to Back" )]
	Ins_SendtoBack,
	[Description( "Hide/Show Navigator" )]
	Ins_ToggleNavigator,
	[Description( "Hide/Show Inspector" )]
	Ins_ToggleInspector,
	[Description( "View Preview" )]
	Ins_Preview,
	/// <summary>
	/// The eight MoveStep and MoveBricks members carry no Description.
	/// </summary>
	MoveStepToPrev,
	MoveStepToNext,
	MoveStepToFirst,
	MoveStepToLast,
	MoveBricksToPrev,
	MoveBricksToNext,
	MoveBricksToPrevWithNewStep,
	MoveBricksToNextWithNewStep,
	[Description( "Move to Prev. Step(Page)" )]
	MoveToPrev,
	[Description( "Move to Next Step(Page)" )]
	MoveToNext,
	[Description( "Open/Close ColorPalette" )]
	OpenColorPalette,
	[Description( "Open/Close BuildingPalette ColorPalette" )]
	OpenBuildingPaletteColorPalette,
	/// <summary>
	/// Each run of nine color members is consecutive, so FavoriteColor_1 plus 4 is FavoriteColor_5,
	/// and ContentsColor_1 comes directly after FavoriteColor_9.
	/// </summary>
	FavoriteColor_1,
	FavoriteColor_2,
	FavoriteColor_3,
	FavoriteColor_4,
	FavoriteColor_5,
	FavoriteColor_6,
	FavoriteColor_7,
	FavoriteColor_8,
	FavoriteColor_9,
	ContentsColor_1,
	ContentsColor_2,
	ContentsColor_3,
	ContentsColor_4,
	ContentsColor_5,
	ContentsColor_6,
	ContentsColor_7,
	ContentsColor_8,
	ContentsColor_9,
	/// <summary>
	/// The BuildingPalette color runs repeat that layout, nine favorite members then nine contents
	/// members, each run consecutive, and end the enum.
	/// </summary>
	BuildingPalette_FavoriteColor_1,
	BuildingPalette_FavoriteColor_2,
	BuildingPalette_FavoriteColor_3,
	BuildingPalette_FavoriteColor_4,
	BuildingPalette_FavoriteColor_5,
	BuildingPalette_FavoriteColor_6,
	BuildingPalette_FavoriteColor_7,
	BuildingPalette_FavoriteColor_8,
	BuildingPalette_FavoriteColor_9,
	BuildingPalette_ContentsColor_1,
	BuildingPalette_ContentsColor_2,
	BuildingPalette_ContentsColor_3,
	BuildingPalette_ContentsColor_4,
	BuildingPalette_ContentsColor_5,
	BuildingPalette_ContentsColor_6,
	BuildingPalette_ContentsColor_7,
	BuildingPalette_ContentsColor_8,
	BuildingPalette_ContentsColor_9,
}
