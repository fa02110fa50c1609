using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A brick laid by the mosaic maker or the 3D-model import: part, size in studs, centre in grid
/// cells (posX, posY, posZ), rotation about the vertical axis in degrees, and the cells it covers.
/// </summary>
public class BrickInfo
{
    public string partName;
    public int SizeX;
    public int SizeY;
    public bool IsCorner;

    public float posX;
    public float posY;
    public float posZ;
    public int Rotation;

    /// <summary>
    /// Set once the brick has been turned into a part, since a brick is listed under each cell it covers.
    /// </summary>
    public bool isUsed;
    public bool isInTheSky;
    public int numOfConnectedBricks;
    public List<Vector3Int> PosesPosList = new List<Vector3Int>();

    public BrickInfo(string partName, int sizeX, int sizeY, bool isCorner = false)
    {
        this.partName = partName;
        SizeX = sizeX;
        SizeY = sizeY;
        IsCorner = isCorner;
    }

    /// <summary>
    /// Turned a quarter, so that its length runs along z.
    /// </summary>
    public bool IsRotated
    {
        get { return Rotation % 180 != 0; }
    }

    /// <summary>
    /// The surface cells (walls) the brick covers.
    /// </summary>
    public int NumOfWall
    {
        get { return PosesPosList.Count; }
    }

    public BrickInfo Clone()
    {
        BrickInfo clone = (BrickInfo)MemberwiseClone();
        clone.PosesPosList = new List<Vector3Int>(PosesPosList);
        return clone;
    }
}
