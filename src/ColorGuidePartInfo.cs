/*
 * Holds one part entry for a color guide: its name, color code, whether it belongs to the current
 * page, and three sizes, all filled in by the constructor.
 */
using UnityEngine;

public class ColorGuidePartInfo
{
    public string partName;
    public int colorCode;

    public bool isForCurrentPage; //for Part in current page
    public Vector2 itemSize;
    public Vector2 textureSize;
    public Vector2 labelSize;

    public ColorGuidePartInfo(string partName, int colorCode, bool isForCurrentPage, Vector2 itemSize, Vector2 textureSize, Vector2 labelSize)
    {
        this.partName = partName;
        this.colorCode = colorCode;

        this.isForCurrentPage = isForCurrentPage;
        this.itemSize = itemSize;
        this.textureSize = textureSize;
        this.labelSize = labelSize;
    }
}
