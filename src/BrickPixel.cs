using System;
using UnityEngine;

/// <summary>
/// Defines pixel properties
/// </summary>
[Serializable]
public class BrickPixel
{
    /// <summary>
    /// The original color
    /// </summary>
    public Color originalColor;
    /// <summary>
    /// The ldraw color code cie
    /// </summary>
    public int ldrawColorCodeCIE;
    /// <summary>
    /// is transparent?
    /// </summary>
    public bool isTransparent;
    /// <summary>
    /// The width
    /// </summary>
    public short nWidth;
    /// <summary>
    /// The height
    /// </summary>
    public short nHeight;
    /// <summary>
    /// The unit price
    /// </summary>
    public double UnitPrice;
    /// <summary>
    /// Name of the part
    /// </summary>
    public string partName;
    /// <summary>
    /// Position of the brick
    /// </summary>
    public Vector2 brickPos;
    /// <summary>
    /// Is the brick rotated?
    /// </summary>
    public bool IsRotated;
    /// <summary>
    /// Is the part's top left
    /// </summary>
    public bool isPartTopLeft = true;

    /// <summary>
    /// Determines whether this instance is large part
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance is large part; otherwise, <c>false</c>.
    /// </returns>
    public bool isLargePart()
    {
        // A cell counts as large when either side spans more than one unit, so a 1x2 brick is
        // large even though one side is 1.
        if(this.nWidth > 1 || this.nHeight > 1)
        {
            // Zero or negative sizes fall through to false, the same as a single-unit brick.
            return true;
        }
        return false;
    }
}
