using System.Collections.Generic;

/// <summary>
/// One state of the 3D-model import's search for bricks that cover a layer: the bricks laid so far
/// by cell (x, z packed by EncodePos), where to go on from, the walls covered, and the candidates
/// still to try here.
/// </summary>
public class WorkInfo
{
    public Dictionary<int, BrickInfo> BrickWorld;
    public int StartPos;
    public int TotalWall;
    public int Depth;
    public List<BrickInfo> childBrickInfoList;

    public WorkInfo(Dictionary<int, BrickInfo> brickWorld, int startPos, int totalWall, int depth)
    {
        BrickWorld = brickWorld;
        StartPos = startPos;
        TotalWall = totalWall;
        Depth = depth;
    }

    public WorkInfo(Dictionary<int, BrickInfo> brickWorld, int startX, int startZ, int totalWall, int depth)
        : this(brickWorld, EncodePos(startX, startZ), totalWall, depth)
    {
    }

    public void GetStartPos(out int x, out int z)
    {
        DecodePos(StartPos, out x, out z);
    }

    /// <summary>
    /// Packs a cell into one int: x in the high 16 bits, z in the low 16, each from -32768 to 32767.
    /// </summary>
    public static int EncodePos(int x, int z)
    {
        return (x << 16) | (z & 0xFFFF);
    }

    public static void DecodePos(int pos, out int x, out int z)
    {
        x = pos >> 16;
        z = (short)(pos & 0xFFFF);
    }
}
