/// <summary>
/// How the building palette groups parts: by shape category, by the BrickLink category tree, or by
/// colour. Stored by name in BelleMexConfig. LDraw, BricksLife and BricksAndLogic are other names
/// callers use for the BrickLink category mode.
/// </summary>
public enum BuildingPaletteMode
{
	Shape,
	BL,
	Color,
	LDraw = BL,
	BricksLife = BL,
	BricksAndLogic = BL,
}
