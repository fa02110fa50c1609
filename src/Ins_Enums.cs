/// <summary>
/// Enumerates image display modes, page-view submenu targets, page layout templates, and step-item
/// components, corners and directions for instruction pages.
/// </summary>
public enum Ins_ImageDisplayT
{
	Fill,
	Fit,
	Stretch,
	Center,
	Tile,
}

public enum Ins_PageDesign_PageView_SubMenuT
{
	Page,
	Step,
	PartsList,
	StepNumber,
	EmptySlot,
	SubModel,
}

public enum Ins_PageDesign_TemplateT
{
	Custom,
	Empty,
	OneByOne,
	OneByTwo,
	TwoByOne,
	OneByThree,
	ThreeByOne,
	TwoByTwo,
	TwoByTwo_Col,
	TwoByThree,
	ThreeByTwo,
}

public enum Ins_StepItem_ComponentT
{
	StepNumber,
	PartsList,
	SubModelPreview,
	StepPreview,
}

public enum Ins_StepItem_CornerT
{
	/// <summary>
	/// None is -1, outside the 0 to 3 range of the four corners.
	/// </summary>
	None = -1,
	LeftTop = 0,
	LeftBottom = 1,
	RightTop = 2,
	RightBottom = 3,
}

public enum Ins_StepItem_DirectionT
{
	Left,
	Right,
	Bottom,
	Top,
}
