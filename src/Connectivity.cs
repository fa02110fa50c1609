using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Base of the connection kinds a part carries (Axle, Ball, Fixed, Hinge, Hole, Slider, Stud).
/// TransformMatrix places the connection in its part's space: its translation is LocalPosition,
/// its y axis the direction and its z axis the front direction. Two joined connections point the
/// same way.
///
/// Text form, one connection a line: "type subtype x y z a b c d e f g h i", where type is the
/// PhysicalT number (a name is read too), x y z the position and a..i the rotation rows as in an
/// LDraw type 1 line, followed by the kind's own values (see each kind's write()).
/// Binary form (.conn files), records one after another: type as Int16, subtype as Int32, the
/// twelve numbers above as Single, then the kind's own values (see each kind's writeBytes()).
/// </summary>
public class Connectivity : IConnectivity, IPhysics
{
    protected PhysicalT connType;
    protected int subType;
    protected Matrix4x4 transformMatrix = Matrix4x4.identity;
    protected Vector3 localDirectionVector = Vector3.up;
    protected Vector3 localFrontDirectionVector = Vector3.forward;

    protected LDrawPart parentPart;
    protected LDrawPart originalParentPart;
    protected IConnectivity originalConn;

    // World values, as of the last updateConnectivityOrientationInfo.
    protected Vector3 m_position;
    protected Vector3 m_directionVector;
    protected Vector3 m_frontDirectionVector;
    protected bool m_isOrientationUpdated = false;

    public Connectivity()
    {
    }

    /// <summary>
    /// Copies the kind and the placement; the copy belongs to no part until ParentPart is set.
    /// </summary>
    public Connectivity(Connectivity original)
    {
        this.connType = original.connType;
        this.subType = original.subType;
        this.transformMatrix = original.transformMatrix;
        this.localDirectionVector = original.localDirectionVector;
        this.localFrontDirectionVector = original.localFrontDirectionVector;
    }

    public PhysicalT PhysicsType
    {
        get { return PhysicalT.Connectivity; }
    }

    public PhysicalT ConnType
    {
        get { return connType; }
        set { connType = value; }
    }

    public int SubType
    {
        get { return subType; }
        set { subType = value; }
    }

    public virtual float Length
    {
        get { return 0f; }
    }

    public Matrix4x4 TransformMatrix
    {
        get { return transformMatrix; }
        set
        {
            transformMatrix = value;
            localDirectionVector = transformMatrix.MultiplyVector(Vector3.up).normalized;
            localFrontDirectionVector = transformMatrix.MultiplyVector(Vector3.forward).normalized;
            m_isOrientationUpdated = false;
        }
    }

    public Vector3 LocalPosition
    {
        get { return transformMatrix.GetColumn(3); }
    }

    public Vector3 LocalDirectionVector
    {
        get { return localDirectionVector; }
        set { localDirectionVector = value; m_isOrientationUpdated = false; }
    }

    public Vector3 LocalFrontDirectionVector
    {
        get { return localFrontDirectionVector; }
        set { localFrontDirectionVector = value; m_isOrientationUpdated = false; }
    }

    public Vector3 Position
    {
        get
        {
            if (!m_isOrientationUpdated) updateConnectivityOrientationInfo();
            return m_position;
        }
    }

    public Vector3 DirectionVector
    {
        get
        {
            if (!m_isOrientationUpdated) updateConnectivityOrientationInfo();
            return m_directionVector;
        }
    }

    public Vector3 FrontDirectionVector
    {
        get
        {
            if (!m_isOrientationUpdated) updateConnectivityOrientationInfo();
            return m_frontDirectionVector;
        }
    }

    public LDrawPart ParentPart
    {
        get { return parentPart; }
        set { parentPart = value; m_isOrientationUpdated = false; }
    }

    public LDrawPart OriginalParentPart
    {
        get { return originalParentPart != null ? originalParentPart : parentPart; }
        set { originalParentPart = value; }
    }

    public IConnectivity OriginalConn
    {
        get { return originalConn != null ? originalConn : this; }
        set { originalConn = value; }
    }

    /// <summary>
    /// Places the world values by the parent part's transform (identity without a part).
    /// </summary>
    public void updateConnectivityOrientationInfo()
    {
        updateConnectivityOrientationInfo(parentPart != null ? parentPart.TransformMatrix : Matrix4x4.identity);
    }

    /// <summary>
    /// Places the world values as if the parent part had newTransform.
    /// </summary>
    public void updateConnectivityOrientationInfo(Matrix4x4 newTransform)
    {
        m_position = newTransform.MultiplyPoint3x4(LocalPosition);
        m_directionVector = newTransform.MultiplyVector(localDirectionVector).normalized;
        m_frontDirectionVector = newTransform.MultiplyVector(localFrontDirectionVector).normalized;
        m_isOrientationUpdated = true;
    }

    /// <summary>
    /// Kinds join when they are the same and their subtypes are the two halves of one pair
    /// (2k and 2k + 1, as the .conn files number them).
    /// </summary>
    public virtual bool isConnectable(IConnectivity conn)
    {
        if (conn == null || conn == this || conn.ConnType != ConnType)
        {
            return false;
        }

        return (SubType ^ 1) == conn.SubType;
    }

    public virtual bool isConnectableWithRotation(IConnectivity toConn)
    {
        if (!isConnectable(toConn)) return false;

        return Vector3.Dot(DirectionVector, toConn.DirectionVector) >= 0.7f;
    }

    public virtual bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
    {
        if (!isConnectable(toConn)) return false;

        return Vector3.Dot(testQuaternionOfPart * LocalDirectionVector, toConn.DirectionVector) >= 0.000001f;
    }

    public virtual bool isConnectableWithTransform(IConnectivity toConn)
    {
        if (!isConnectable(toConn)) return false;

        if (Vector3.Dot(DirectionVector, toConn.DirectionVector) < 0.9999f) return false;

        return (toConn.Position - Position).magnitude <= Extenstions.UnitValueXZ(GridType.Fine);
    }

    public virtual bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
    {
        if (!isConnectable(toConn)) return false;

        if (Vector3.Dot(testTransformOfPart.MultiplyVector(LocalDirectionVector).normalized, toConn.DirectionVector) < 0.9999f) return false;

        return (toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition)).magnitude <= Extenstions.UnitValueXZ(GridType.Fine);
    }

    /// <summary>
    /// The turn, applied after initialPartQuaternion, that lays this direction on toConn's.
    /// </summary>
    public virtual Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
    {
        return Quaternion.FromToRotation(initialPartQuaternion * LocalDirectionVector, toConn.DirectionVector);
    }

    /// <summary>
    /// The parent part's new transform (in the world) that puts this connection on toConn.
    /// </summary>
    public virtual ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn)
    {
        return getTransformMatrixForConnection(toConn, Vector3.zero, Vector3.zero);
    }

    /// <summary>
    /// As getTransformMatrixForConnection(toConn), with the points moved by fromOffset (from this
    /// connection, in the world) and toOffset (from toConn).
    /// </summary>
    public virtual ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset)
    {
        ConnectivityTestResult result = new ConnectivityTestResult();
        result.ConnFrom = this;
        result.ConnTo = toConn;
        if (!isConnectable(toConn))
            return result;

        Quaternion initialPartQuaternion = Matrix4x4Utility.getQuaternionFromTransformMatrix(parentPart.TransformMatrix);
        Quaternion rotatedPartQuaternion = getRotationForConnection(initialPartQuaternion, toConn) * initialPartQuaternion;
        Vector3 targetPosition = toConn.Position + toOffset - rotatedPartQuaternion * (LocalPosition + Quaternion.Inverse(initialPartQuaternion) * fromOffset);

        result.IsSuccess = true;
        result.NewTransform = Matrix4x4.TRS(targetPosition, rotatedPartQuaternion, Vector3.one);
        return result;
    }

    /// <summary>
    /// Two-point join: the part turns so that the line from this point to fromConn2 lies along the
    /// line from toConn to toConn2, then moves so that this point meets toConn.
    /// </summary>
    public virtual ConnectivityTestResult getTransformMatrixForConnection(
        IConnectivity toConn,
        Vector3 fromOffset,
        Vector3 toOffset,
        IConnectivity fromConn2,
        IConnectivity toConn2,
        Vector3 fromOffset2,
        Vector3 toOffset2)
    {
        ConnectivityTestResult result = new ConnectivityTestResult();
        result.ConnFrom = this;
        result.ConnTo = toConn;
        if (!isConnectable(toConn))
            return result;

        Quaternion initialPartQuaternion = Matrix4x4Utility.getQuaternionFromTransformMatrix(parentPart.TransformMatrix);
        Quaternion rotatedPartQuaternion = Quaternion.FromToRotation(
            fromConn2.Position + fromOffset2 - (Position + fromOffset),
            toConn2.Position + toOffset2 - (toConn.Position + toOffset)) * initialPartQuaternion;
        Vector3 targetPosition = toConn.Position + toOffset - rotatedPartQuaternion * (LocalPosition + Quaternion.Inverse(initialPartQuaternion) * fromOffset);

        result.IsSuccess = true;
        result.NewTransform = Matrix4x4.TRS(targetPosition, rotatedPartQuaternion, Vector3.one);
        return result;
    }

    /// <summary>
    /// Dragging form: turns and moves the part from parentPartInitialTransform so this connection
    /// sits on toConn. On success NewTransform is the change to apply on top of
    /// parentPartInitialTransform.
    /// </summary>
    public virtual ConnectivityTestResult getTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentPartInitialTransform, IConnectivity toConn)
    {
        ConnectivityTestResult result = new ConnectivityTestResult();
        result.ConnFrom = this;
        result.ConnTo = toConn;
        result.IsSuccess = true;

        Quaternion initialPartQuaternion = Matrix4x4Utility.getQuaternionFromTransformMatrix(parentPartInitialTransform);
        Quaternion rotatedPartQuaternion = getRotationForConnection(initialPartQuaternion, toConn) * initialPartQuaternion;
        Vector3 targetPosition = toConn.Position - rotatedPartQuaternion * LocalPosition;

        result.NewTransform = Matrix4x4.TRS(targetPosition, rotatedPartQuaternion, Vector3.one);
        if (!isConnectableWithTransform(result.NewTransform, toConn))
            result.IsSuccess = false;
        else
            result.NewTransform = result.NewTransform * parentPartInitialTransform.inverse;

        return result;
    }

    //Text input/output functions

    static PhysicalT parseType(string token)
    {
        return (PhysicalT)Enum.Parse(typeof(PhysicalT), token, true);
    }

    static float parseFloat(string token)
    {
        return float.Parse(token, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads the common tokens and returns the index of the last one read, so a kind's own values
    /// start at the returned index + 1.
    /// </summary>
    protected int parseString(string line)
    {
        string[] tokens = line.Split(' ');
        connType = parseType(tokens[0]);
        subType = int.Parse(tokens[1], CultureInfo.InvariantCulture);

        Matrix4x4 m = Matrix4x4.identity;
        m.m03 = parseFloat(tokens[2]);
        m.m13 = parseFloat(tokens[3]);
        m.m23 = parseFloat(tokens[4]);
        m.m00 = parseFloat(tokens[5]);
        m.m01 = parseFloat(tokens[6]);
        m.m02 = parseFloat(tokens[7]);
        m.m10 = parseFloat(tokens[8]);
        m.m11 = parseFloat(tokens[9]);
        m.m12 = parseFloat(tokens[10]);
        m.m20 = parseFloat(tokens[11]);
        m.m21 = parseFloat(tokens[12]);
        m.m22 = parseFloat(tokens[13]);
        TransformMatrix = m;

        return 13;
    }

    /// <summary>
    /// The common tokens followed by args (none when args is null).
    /// </summary>
    protected string write(string args)
    {
        Matrix4x4 m = transformMatrix;
        string line = String.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12} {13}",
            (int)connType,
            subType,
            m.m03, m.m13, m.m23,
            m.m00, m.m01, m.m02,
            m.m10, m.m11, m.m12,
            m.m20, m.m21, m.m22);

        if (args != null)
        {
            line += " " + args;
        }
        return line;
    }

    public virtual string write()
    {
        return write((string)null);
    }

    //Binary input/output functions

    /// <summary>
    /// Reads the common fields that follow the type (which parseConnectivities has read).
    /// </summary>
    protected void parseBytes(BinaryReader br)
    {
        subType = br.ReadInt32();

        Matrix4x4 m = Matrix4x4.identity;
        m.m03 = br.ReadSingle();
        m.m13 = br.ReadSingle();
        m.m23 = br.ReadSingle();
        m.m00 = br.ReadSingle();
        m.m01 = br.ReadSingle();
        m.m02 = br.ReadSingle();
        m.m10 = br.ReadSingle();
        m.m11 = br.ReadSingle();
        m.m12 = br.ReadSingle();
        m.m20 = br.ReadSingle();
        m.m21 = br.ReadSingle();
        m.m22 = br.ReadSingle();
        TransformMatrix = m;
    }

    /// <summary>
    /// One whole record: the type, the common fields, then extra (nothing when extra is null).
    /// </summary>
    protected byte[] writeBytes(byte[] extra)
    {
        MemoryStream memStream = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(memStream);
        Matrix4x4 m = transformMatrix;

        bw.Write((short)connType);
        bw.Write(subType);
        bw.Write(m.m03);
        bw.Write(m.m13);
        bw.Write(m.m23);
        bw.Write(m.m00);
        bw.Write(m.m01);
        bw.Write(m.m02);
        bw.Write(m.m10);
        bw.Write(m.m11);
        bw.Write(m.m12);
        bw.Write(m.m20);
        bw.Write(m.m21);
        bw.Write(m.m22);
        if (extra != null)
        {
            bw.Write(extra);
        }
        bw.Flush();

        return memStream.ToArray();
    }

    public virtual byte[] writeBytes()
    {
        return writeBytes((byte[])null);
    }

    /// <summary>
    /// One connection from its text line; null for an empty line or a kind that has no class.
    /// </summary>
    public static IPhysics parseConnectivity(string line)
    {
        if (line == null)
        {
            return null;
        }
        line = line.Trim();
        if (line.Length == 0)
        {
            return null;
        }

        switch (parseType(line.Split(' ')[0]))
        {
            case PhysicalT.Axle:
                return new Axle(line);
            case PhysicalT.Ball:
                return new Ball(line);
            case PhysicalT.Hole:
                return new Hole(line);
            case PhysicalT.Stud:
                return new Stud(line);
            case PhysicalT.Fixed:
                return new Fixed(line);
            case PhysicalT.Hinge:
                return new Hinge(line);
            case PhysicalT.Slider:
                return new Slider(line);
        }
        return null;
    }

    /// <summary>
    /// One line of a .col file: a collider shape, or a connection when the line holds one; null
    /// for an empty line or a shape that has no class.
    /// </summary>
    public static IPhysics parseCollider(string line)
    {
        if (line == null)
        {
            return null;
        }
        line = line.Trim();
        if (line.Length == 0)
        {
            return null;
        }

        switch (parseType(line.Split(' ')[0]))
        {
            case PhysicalT.ColliderBox:
                return new ColliderBox(line);
            case PhysicalT.ColliderSphere:
            case PhysicalT.ColliderCylinder:
                return null;
        }
        return parseConnectivity(line);
    }

    /// <summary>
    /// Every record of a binary .conn stream, to its end. Reading stops at a kind that has no
    /// class, since its length is unknown.
    /// </summary>
    public static ICollection<IPhysics> parseConnectivities(BinaryReader br)
    {
        List<IPhysics> list = new List<IPhysics>();
        Stream stream = br.BaseStream;

        while (stream.Position < stream.Length)
        {
            Connectivity conn = null;
            switch ((PhysicalT)br.ReadInt16())
            {
                case PhysicalT.Axle:
                    conn = new Axle(br);
                    break;
                case PhysicalT.Ball:
                    conn = new Ball(br);
                    break;
                case PhysicalT.Hole:
                    conn = new Hole(br);
                    break;
                case PhysicalT.Stud:
                    conn = new Stud(br);
                    break;
                case PhysicalT.Fixed:
                    conn = new Fixed(br);
                    break;
                case PhysicalT.Hinge:
                    conn = new Hinge(br);
                    break;
                case PhysicalT.Slider:
                    conn = new Slider(br);
                    break;
            }
            if (conn == null)
            {
                break;
            }
            list.Add(conn);
        }

        return list;
    }
}
