using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/**
 *0 represents a LDraw Comment or META command
0 // <comment>
0 COMMENT <comment>

LDraw meta commands are a form of comment that start with a particular syntax that may be interpreted by a LDraw program while leaving other compliant LDraw programs to simply ignore the command. A list of available meta commands can be found here. LDView and LDPaint both make use of certain meta commands. LDPack is a new program that attempts to use meta commands without conflict with LDView and LDPaint.
Example: 0 this is a comment, ignored by LDraw parsers 
1 represents a sub-file reference
1 <colour> x y z a b c d e f g h i <file>

where x, y, z give the x, y, z position of the referenced subfile; a, b, ...,i is a 3 X 3 rotation matrix applied to the referenced file and <file> specifies the name of the referenced file, which may span the remainder of the line. The LDraw coordinate system is right-handed, but with Y inverted (so positive Y points downward). A program parsing a LDraw file should use the rotation matrix to transform the coordinate system of the referenced file so that this file, when placed, aligns in the local coordinate system according to the specified position.

Example: 1 16 10 -24 0 0 1 0 0 0 1 0 1 0 stud.dat
2 represents a line
2 <colour> x1 y1 z1 x2 y2 z2

where (x1, y1, z1) and (x2, y2, z2) are the coordinates of the first and second points.

Example: 2 24 3 0 0.5 7 0 1
3 represents a triangle
3 <colour> x1 y1 z1 x2 y2 z2 x3 y3 z3

where (x1, y1, z1), (x2, y2, z2) and (x3, y3, z3) are the coordinates of the first, second and third vertices.

Example: 3 16 10 0 10 0 -10 0 10 20 -10
4 represents a quadrilateral
4 <colour> x1 y1 z1 x2 y2 z2 x3 y3 z3 x4 y4 z4

where (x1, y1, z1), (x2, y2, z2), (x3, y3, z3), and (x4, y4, z4) are the coordinates of the four vertices.

Example: 4 24 0 0 0 0 -6 -4 0 -6 -4 0 6 0 0 6 0
5 represents an optional line
5 <colour> x1 y1 z1 x2 y2 z2 x3 y3 z3 x4 y4 z4

where (x1, y1, z1) and (x2, y2, z2) are the coordinates of the first and second points. The segment that joins those two points provides one of the four segments of a surrounding quadrilateral. (x3, y3, z3) and (x4, y4, z4) define the other two points of that quadrilateral.

This optional line command enables an extremely simple method of indicating polygon edges that are generally straight and sometimes curved (such as the lip of a circular head stud but not the vertical edges on such a stud). A program capable of parsing optional lines can use (x1, y1, z1) to (x2, y2, z2) as the optional line and the other points to define a quadrilateral that contains the optional line. If the optional line is deemed unnecessary on screen, the program can either ignore it or determine whether the optional line strays a few pixels outside of the two polygons sharing it. If so, then the optional line has shown itself necessary to the appearance of the model. If not, then the program will simply not draw an unnecessary optional line.

 */
public class LDrawLine : LDrawPrimitive
{
    public LDrawLine()
    {
        vertices = new Vector3[2];
    }
    public LDrawLine(LDrawLine original) : base(original) { }
    /// <summary>
    /// A line has no winding, so there is nothing to reverse.
    /// </summary>
    override public void invert()
    {
    }
    /// <summary>
    /// Expects "2 colour x1 y1 z1 x2 y2 z2" split on single spaces; repeated spaces or tabs shift
    /// the fields, and a short line throws IndexOutOfRange.
    /// </summary>
    public override bool initWithLine(string line)
    {
        if (line == null)
        {
            return false;
        }
        string[] Params = line.Split(' ');

        colorCode = StudioColor.parseColorCodeFromString(Params[1]);

        // Z is negated when reading because the Unity axes differ from the file's coordinate
        // system; writeToBuilder negates it back, so a read and write round trip keeps the sign.
        Vector3 point1 = new Vector3(LDrawPrimitive.parseFloat(Params[2]), LDrawPrimitive.parseFloat(Params[3]), -LDrawPrimitive.parseFloat(Params[4]));
        vertices[0] = point1;

        point1 = new Vector3(LDrawPrimitive.parseFloat(Params[5]), LDrawPrimitive.parseFloat(Params[6]), -LDrawPrimitive.parseFloat(Params[7]));
        vertices[1] = point1;

        return true;
    }
    public override void writeToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        string colorCodeStr = string.Empty + colorCode;
        if (withBLId)
        {
            colorCodeStr = string.Empty + ColorLibrary.Instance.GetBLColorIdFromLDrawId(colorCode);
        }
        // Negative codes are written as a direct colour, "0x2" followed by the RGB hex, and this
        // overrides the BL id even when withBLId is set.
        if (colorCode < 0)
        {
            colorCodeStr = "0x2" + ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).toRGBHexString(false, false);
        }
        // Three decimals: a coordinate of 0.5 is written as 0.500.
        stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "2 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3}", colorCodeStr,
            vertices[0].x, vertices[0].y, -vertices[0].z,
            vertices[1].x, vertices[1].y, -vertices[1].z);
    }
}
