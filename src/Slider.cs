using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Sliding connection: a segment of Length running from Position against DirectionVector (as an
/// axle does), that joins a partner lying on the same line, either way round, wherever the two
/// segments overlap. Text adds "startCapped endCapped length" (length in units of 25, as Axle
/// writes it); binary adds the two caps as Boolean and the length as Single.
/// </summary>
public class Slider : Connectivity
{
    private bool isStartCapped;
    private bool isEndCapped;
    private float length;

    public Slider()
    {
        ConnType = PhysicalT.Slider;
    }

    public Slider(string line)
    {
        ConnType = PhysicalT.Slider;
        parseString(line);
    }

    public Slider(Slider original)
        :
        base(original)
    {
        this.isStartCapped = original.isStartCapped;
        this.isEndCapped = original.isEndCapped;
        this.length = original.length;
    }

    public Slider(BinaryReader br)
    {
        ConnType = PhysicalT.Slider;
        parseBytes(br);
    }

    public bool IsStartCapped { get { return isStartCapped; } }
    public bool IsEndCapped { get { return isEndCapped; } }
    public override float Length { get { return length; } }

    private void parseBytes(BinaryReader br)
    {
        base.parseBytes(br);
        isStartCapped = br.ReadBoolean();
        isEndCapped = br.ReadBoolean();
        length = LDrawPrimitive.roundFloat(br.ReadSingle(), 0.0001f);
    }

    private int parseString(string line)
    {
        int tokenCount = base.parseString(line);
        string[] tokens = line.Split(' ');
        isStartCapped = int.Parse(tokens[tokenCount + 1]) == 1;
        isEndCapped = int.Parse(tokens[tokenCount + 2]) == 1;
        length = float.Parse(tokens[tokenCount + 3], System.Globalization.CultureInfo.InvariantCulture) * 25f;
        return 0;
    }

    public override bool isConnectableWithRotation(IConnectivity toConn)
    {
        if (!isConnectable(toConn)) return false;

        float dot = Vector3.Dot(DirectionVector, toConn.DirectionVector);
        return dot >= 0.7f || dot <= -0.7f;
    }

    public override bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
    {
        if (!isConnectable(toConn)) return false;

        float dot = Vector3.Dot(testQuaternionOfPart * LocalDirectionVector, toConn.DirectionVector);
        return dot >= 0.000001f || dot <= -0.000001f;
    }

    public override bool isConnectableWithTransform(IConnectivity toConn)
    {
        if (!isConnectable(toConn)) return false;

        return isOverlapping(Position, DirectionVector, toConn);
    }

    public override bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
    {
        if (!isConnectable(toConn)) return false;

        return isOverlapping(testTransformOfPart.MultiplyPoint3x4(LocalPosition),
            testTransformOfPart.MultiplyVector(LocalDirectionVector).normalized,
            toConn);
    }

    /// <summary>
    /// True when toConn lies on the line through position along direction (within one fine grid
    /// step), is parallel to it either way, and the two segments share at least a point.
    /// </summary>
    private bool isOverlapping(Vector3 position, Vector3 direction, IConnectivity toConn)
    {
        float dot = Vector3.Dot(direction, toConn.DirectionVector);
        if (dot < 0.9999f && dot > -0.9999f) return false;

        Vector3 diff = toConn.Position - position;
        float along = Vector3.Dot(diff, direction);
        if ((diff - direction * along).magnitude > Extenstions.UnitValueXZ(GridType.Fine)) return false;

        // Both segments measured along -direction from this start: this one covers 0..length.
        float toStart = -along;
        float toEnd = toStart + (dot > 0 ? toConn.Length : -toConn.Length);
        float toMin = Mathf.Min(toStart, toEnd);
        float toMax = Mathf.Max(toStart, toEnd);
        float tolerance = Extenstions.UnitValueXZ(GridType.Fine);

        return toMax >= -tolerance && toMin <= length + tolerance;
    }

    /// <summary>
    /// The smaller of the two turns that lay this direction on toConn's, either way round.
    /// </summary>
    public override Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
    {
        Vector3 x0 = initialPartQuaternion * LocalDirectionVector;
        Quaternion rot = Quaternion.FromToRotation(x0, toConn.DirectionVector);
        Quaternion minusRot = Quaternion.FromToRotation(-x0, toConn.DirectionVector);

        if ((rot * x0 - x0).magnitude < (minusRot * x0 - x0).magnitude)
            return rot;
        return minusRot;
    }

    public override string write()
    {
        string args = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}",
            isStartCapped ? 1 : 0,
            isEndCapped ? 1 : 0,
            length / 25f);
        return write(args);
    }

    public override byte[] writeBytes()
    {
        MemoryStream memStream = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(memStream);

        bw.Write(isStartCapped);
        bw.Write(isEndCapped);
        bw.Write(length);
        bw.Flush();

        return writeBytes(memStream.ToArray());
    }
}
