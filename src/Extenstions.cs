using UnityEngine;

/// <summary>
/// Grid helpers. Steps in LDraw units, across (x and z) and up (y):
/// Coarse 20 and 24 (a stud, a brick), CoarseX2 40 and 48, Medium 10 and 24 (half a stud, a
/// brick), Medium_Plate 10 and 8 (half a stud, a plate), Fine 1 and 1.
/// </summary>
public static class Extenstions
{
    public static int UnitValueXZ(this GridType gridType)
    {
        switch (gridType)
        {
            case GridType.Coarse:
                return 20;
            case GridType.CoarseX2:
                return 40;
            case GridType.Medium:
            case GridType.Medium_Plate:
                return 10;
            default:
                return 1;
        }
    }

    public static int UnitValueY(this GridType gridType)
    {
        switch (gridType)
        {
            case GridType.Coarse:
            case GridType.Medium:
                return 24;
            case GridType.CoarseX2:
                return 48;
            case GridType.Medium_Plate:
                return 8;
            default:
                return 1;
        }
    }

    /// <summary>
    /// The y step of the grid chosen in the preferences.
    /// </summary>
    public static int UnitValueY()
    {
        return UnitValueY(Preferences.Instance.BelleMexConfig.GridType);
    }

    /// <summary>
    /// One grid cell: (x step, y step, z step).
    /// </summary>
    public static Vector3 UnitValue(this GridType gridType)
    {
        return new Vector3(UnitValueXZ(gridType), UnitValueY(gridType), UnitValueXZ(gridType));
    }

    public static float RoundToGridUnit(this GridType gridType, float value)
    {
        int unit = UnitValueXZ(gridType);
        return Mathf.Round(value / unit) * unit;
    }

    static float FloorToGridUnit(GridType gridType, float value)
    {
        int unit = UnitValueXZ(gridType);
        return Mathf.Floor(value / unit) * unit;
    }

    static float CeilToGridUnit(GridType gridType, float value)
    {
        int unit = UnitValueXZ(gridType);
        return Mathf.Ceil(value / unit) * unit;
    }

    public static float RoundToGridUnitY(this GridType gridType, float value)
    {
        int unit = UnitValueY(gridType);
        return Mathf.Round(value / unit) * unit;
    }

    public static int CeilToGridUnitY(this GridType gridType, float value)
    {
        int unit = UnitValueY(gridType);
        return Mathf.CeilToInt(value / unit) * unit;
    }

    /// <summary>
    /// x and z to the across step, y to the up step.
    /// </summary>
    public static Vector3 RoundToGridUnit(this GridType gridType, Vector3 value)
    {
        return new Vector3(RoundToGridUnit(gridType, value.x), RoundToGridUnitY(gridType, value.y), RoundToGridUnit(gridType, value.z));
    }

    public static Vector3 FloorToGridUnit(this GridType gridType, Vector3 value)
    {
        int unitY = UnitValueY(gridType);
        return new Vector3(FloorToGridUnit(gridType, value.x), Mathf.Floor(value.y / unitY) * unitY, FloorToGridUnit(gridType, value.z));
    }

    public static Vector3 CeilToGridUnit(this GridType gridType, Vector3 value)
    {
        return new Vector3(CeilToGridUnit(gridType, value.x), CeilToGridUnitY(gridType, value.y), CeilToGridUnit(gridType, value.z));
    }
}
