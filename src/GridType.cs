/// <summary>
/// Snapping grids. The step each one stands for, across (x and z) and up (y), in LDraw units, is
/// given by the Extenstions helpers UnitValueXZ and UnitValueY.
/// </summary>
public enum GridType
{
	Coarse,
	CoarseX2,
	Medium,
	Medium_Plate,
	Fine,
}
