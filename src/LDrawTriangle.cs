/*
 * Parses, inverts, copies and writes one LDraw triangle line, which may be followed by three
 * texture UV pairs. Points and UVs are stored in the reverse of file order with z negated, and
 * writeToBuilder undoes both on output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class LDrawTriangle : LDrawPrimitive
{
    private bool m_hasUV = false;
    private Vector2[] m_uvs = null;

    public LDrawTriangle()
    {
        vertices = new Vector3[3];
    }

    /// <summary>
    /// The UV array is cloned element by element, so inverting the copy leaves the original's UVs
    /// unchanged.
    /// </summary>
    public LDrawTriangle(LDrawTriangle original): base(original)
    {
        m_hasUV = original.m_hasUV;
        if (original.m_uvs != null)
        {
            m_uvs = new Vector2[original.m_uvs.Length];
            for (int i = 0; i < m_uvs.Length; i++)
            {
                m_uvs[i] = original.m_uvs[i];
            }
        }
    }

    public Vector2[] UVs
    {
        get
        {
            return m_uvs;
        }
    }

    public bool HasUV
    {
        get
        {
            return m_hasUV;
        }
    }

    /// <summary>
    /// Expects tokens separated by single spaces: colour at index 1, three points at 2–10, and
    /// optionally three UV pairs at 11–16. Fewer than 11 tokens throws, and a doubled space shifts
    /// every index. A null line returns false.
    /// </summary>
    public override bool initWithLine(string line)
    {
        if (line == null)
        {
            return false;
        }

        string[] elementArray = line.Split(' ');

        colorCode = StudioColor.parseColorCodeFromString(elementArray[1]);
        
        Vector3 v;
        // The last file point becomes vertices[0]. Negating z mirrors the triangle, which flips
        // its winding, and reversing the order flips it back.
        v = new Vector3(parseFloat(elementArray[8]), parseFloat(elementArray[9]), -parseFloat(elementArray[10]));
        vertices[0] = v;

        v = new Vector3(parseFloat(elementArray[5]), parseFloat(elementArray[6]), -parseFloat(elementArray[7]));
        vertices[1] = v;

        v = new Vector3(parseFloat(elementArray[2]), parseFloat(elementArray[3]), -parseFloat(elementArray[4]));
        vertices[2] = v;

        // UVs are read only when all six values are present (17 or more tokens); otherwise m_hasUV
        // stays false and m_uvs stays null.
        if (elementArray.Length < 17)
            return true;

        m_uvs = new Vector2[3];

        Vector2 uv = new Vector2(parseFloat(elementArray[15]), parseFloat(elementArray[16]));
        m_uvs[0] = uv;

        uv = new Vector2(parseFloat(elementArray[13]), parseFloat(elementArray[14]));
        m_uvs[1] = uv;

        uv = new Vector2(parseFloat(elementArray[11]), parseFloat(elementArray[12]));
        m_uvs[2] = uv;

        m_hasUV = true;

        return true;
    }

    /// <summary>
    /// Swapping the first and last point reverses the winding. UVs are swapped in step so each
    /// stays with its point.
    /// </summary>
    public override void invert()
    {
        Vector3 swap = vertices[2];
        vertices[2] = vertices[0];
        vertices[0] = swap;

        if (m_uvs != null)
        {
            Vector2 uvSwap = m_uvs[2];
            m_uvs[2] = m_uvs[0];
            m_uvs[0] = uvSwap;
        }
    }

    public override void writeToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        string colorCodeString = string.Empty + colorCode;
        if (withBLId)
        {
            colorCodeString = string.Empty + ColorLibrary.Instance.GetBLColorIdFromLDrawId(colorCode);
        }

        // Negative colour codes are written as a hex RGB colour with the prefix 0x2, overriding
        // the PriviNex id as well.
        if (colorCode < 0)
        {
            colorCodeString = "0x2" + ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).toRGBHexString(false, false);
        }

        // Points are written back in file order with z negated again, at three decimals under
        // invariant culture, so a decimal comma never appears.
        stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "3 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3}", colorCodeString, vertices[2].x, vertices[2].y, -vertices[2].z, vertices[1].x, vertices[1].y, -vertices[1].z, vertices[0].x, vertices[0].y, -vertices[0].z);
        if (m_hasUV)
        {
            stringBuilder.AppendFormat(CultureInfo.InvariantCulture, " {0:f3} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3}", m_uvs[2].x, m_uvs[2].y, m_uvs[1].x, m_uvs[1].y, m_uvs[0].x, m_uvs[0].y);
        }
    }
}
