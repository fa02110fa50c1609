using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Metadata about a brick usable in a mosaic
/// </summary>
internal class MosaicBrickInfo
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MosaicBrickInfo"/> class
    /// </summary>
    /// <param name="name">Name of the part.</param>
    /// <param name="sizeX">Size in x.</param>
    /// <param name="sizeY">Size in y.</param>
    /// <param name="isCorner">if set to <c>true</c> [is corner].</param>
    public MosaicBrickInfo(string name, int sizeX, int sizeY, bool isCorner = false)
    {
        // The part name is stored as given; null or empty names are not rejected here.
        this.partName = name;
        this.SizeX = sizeX;
        this.SizeY = sizeY;
        // MetaInfo and UnitPrice are not set by the constructor and stay null until assigned.
        this.IsCorner = isCorner;
    }

    /// <summary>
    /// Gets or sets the name of the part.
    /// </summary>
    /// <value>
    /// The name of the part.
    /// </value>
    public string partName
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the size x.
    /// </summary>
    /// <value>
    /// The size x.
    /// </value>
    public int SizeX
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the size y.
    /// </summary>
    /// <value>
    /// The size y.
    /// </value>
    public int SizeY
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is corner.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is corner; otherwise, <c>false</c>.
    /// </value>
    public bool IsCorner
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the meta information.
    /// </summary>
    /// <value>
    /// The meta information.
    /// </value>
    public BLBrickMetaInfo MetaInfo
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the unit price.
    /// </summary>
    /// <value>
    /// The unit price.
    /// </value>
    public Dictionary<int, double> UnitPrice
    {
        // The dictionary is keyed by an int, presumably a colour code, so a lookup for an absent
        // key will throw.
        get;
        set;
    }

    /// <summary>
    /// Gets the size.
    /// </summary>
    /// <value>
    /// The size.
    /// </value>
    public int Size
    {
        get
        {
            if (!this.IsCorner)
            {
                // Plain bricks fill their full footprint, for example 2x4 gives 8 cells.
                return SizeX * SizeY;
            }
            else
            {
                // Corner bricks cover three quarters of their bounding box; integer division
                // truncates, so 2x2 gives 4*3/4 = 3, but 1x1 gives 3/4 = 0.
                return (SizeX * SizeY) * 3 / 4;
            }
        }
    }
}
