using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Base of the collider shapes read from .col files. Text form, one shape a line:
/// "type x y z a b c d e f g h i" (type is the PhysicalT number, x y z the position and a..i the
/// rotation rows, as in an LDraw type 1 line), followed by the shape's own values.
/// </summary>
public class ColliderShape : ICollider
{
    protected PhysicalT colliderType = PhysicalT.Collider;
    protected Matrix4x4 transformMatrix = Matrix4x4.identity;

    public PhysicalT PhysicsType
    {
        get { return PhysicalT.Collider; }
    }

    public PhysicalT ColliderType
    {
        get { return colliderType; }
        protected set { colliderType = value; }
    }

    public Matrix4x4 TransformMatrix
    {
        get { return transformMatrix; }
        set { transformMatrix = value; }
    }

    protected static float parseFloat(string token)
    {
        return float.Parse(token, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads the common tokens and returns the index of the last one read, so a shape's own values
    /// start at the returned index + 1.
    /// </summary>
    protected int parseString(string line)
    {
        string[] tokens = line.Split(' ');
        Matrix4x4 m = Matrix4x4.identity;
        m.m03 = parseFloat(tokens[1]);
        m.m13 = parseFloat(tokens[2]);
        m.m23 = parseFloat(tokens[3]);
        m.m00 = parseFloat(tokens[4]);
        m.m01 = parseFloat(tokens[5]);
        m.m02 = parseFloat(tokens[6]);
        m.m10 = parseFloat(tokens[7]);
        m.m11 = parseFloat(tokens[8]);
        m.m12 = parseFloat(tokens[9]);
        m.m20 = parseFloat(tokens[10]);
        m.m21 = parseFloat(tokens[11]);
        m.m22 = parseFloat(tokens[12]);
        transformMatrix = m;
        return 12;
    }

    public virtual string writeString()
    {
        Matrix4x4 m = transformMatrix;
        return String.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12}",
            (int)colliderType,
            m.m03, m.m13, m.m23,
            m.m00, m.m01, m.m02,
            m.m10, m.m11, m.m12,
            m.m20, m.m21, m.m22);
    }
}
