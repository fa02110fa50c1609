/*
 * Parses and writes an LDraw type-5 line, keeping its color code and two points, with the z axis
 * negated on reading and again on writing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class LDrawConditionalLine : LDrawPrimitive
{
    public LDrawConditionalLine()
    {
        vertices = new Vector3[2];
    }

    public LDrawConditionalLine(LDrawConditionalLine original) : base(original)
    {
    }

    public override void invert()
    {
    }

    public override bool initWithLine(String line)
    {
        if (line == null)
        {
            return false;
        }

        // Split is on single spaces, so components[1] is the color, 2–4 the first point and 5–7
        // the second; repeated spaces would shift these positions.
        String[] components = line.Split(' ');
        colorCode = int.Parse(components[1]);

        Vector3 v = new Vector3(parseFloat(components[2]), parseFloat(components[3]), -parseFloat(components[4]));
        vertices[0] = v;

        v = new Vector3(parseFloat(components[5]), parseFloat(components[6]), -parseFloat(components[7]));
        vertices[1] = v;

        return true;
    }

    public override void writeToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        int colorId = colorCode;
        if (withBLId)
        {
            colorId = ColorLibrary.Instance.GetBLColorIdFromLDrawId(colorCode);
        }
        // Fixed three decimals in invariant culture, so 1.23456 is written as 1.235 whatever the
        // locale.
        stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "5 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3}", colorId, vertices[0].x, vertices[0].y, -vertices[0].z, vertices[1].x, vertices[1].y, -vertices[1].z);
    }
}
