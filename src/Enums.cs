/// <summary>
/// Shared enums for matching, step-list item kinds, axis directions, platform, part physics,
/// progress, rendering, selection, tests, tools and world state; several give one value two or
/// three names.
/// </summary>
internal enum MatchState
{
	HasSymbol = 1,
	HasMatch = 2,
	/// <summary>
	/// 3 is HasSymbol 1 combined with HasMatch 2 (1 | 2).
	/// </summary>
	HasSymbolAndMatch = 3,
}

public enum MetaTypeT
{
	PartItem,
	SubModelItem,
	StepItem,
	AddStep,
	EmptyStep,
	// The step list calls part rows BrickItem, the step editor's part list Common.
	BrickItem = PartItem,
	Common = PartItem,
}

public enum NormalDirectionT
{
	None,
	XPlus,
	XMinus,
	YPlus,
	YMinus,
	ZPlus,
	ZMinus,
}

public enum OSType
{
	Win64 = 100,
	Win32 = 200,
	Mac = 300,
}

public enum PhysicalT
{
	Axle = 0,
	Ball = 1,
	Hole = 2,
	Stud = 3,
	Fixed = 4,
	Gear = 5,
	Hinge = 6,
	Rail = 7,
	Slider = 8,
	ColliderBox = 9,
	BoundingAABB = 10,
	Comment = 11,
	Import = 12,
	ColliderSphere = 13,
	ColliderCylinder = 14,
	Collider = 100,
	Connectivity = 200,
	Hole_Brick = 20,
	Hole_Plate = 21,
	Hole_TechPinSocket = 22,
	Hole_Bar = 23,
	Armature = 24,
	It = 25,
	Undefined = -1,
}

internal enum ProgressBoxStateT
{
	WaitToInstantiate,
	Show,
	Abort,
	Completed,
}

public enum RenderErrorCode
{
	None,
	RendererNotFound,
	TargetDirNotExist,
	ColladaNotExist,
	RendererError,
	ImageNotFound,
}

public enum RenderStatus
{
	None,
	Ready,
	DataExportStarted,
	RenderStarted,
	Finished,
	Canceled,
}

public enum SelectionModeType
{
	Default,
	Color,
	Connected,
	Type,
	ColorNType,
	// single-brick selection, as some callers name Default
	Brick = Default,
	Multi = Default,
}

public enum TestResult
{
	None,
	Success,
	Fail,
}

public enum ToolModeT
{
	Select,
	// the plain selecting tool, as some callers name Select
	Normal = Select,
	/// <summary>
	/// Hinge follows the alias Normal, which is 0, so Hinge takes 1; an alias in the middle of the
	/// list sets the count for the next member.
	/// </summary>
	Hinge,
	Clone,
	Hide,
	EyeDropper,
	PaintBucket,
	Ruler,
	ConnectTool,
	FlexibleElementTool,
}

public enum WorldStateT
{
	None,
	Outside,
	Surface,
	ESurface,
	Used,
}
