/*
 * Models a ball-type connection point. It accepts a partner when the base compatibility check
 * passes and the partner lies no more than one fine grid unit ahead along this connector's
 * direction. Placing a ball keeps the part's rotation and only moves the part so the two connector
 * positions meet. Optional comma-separated flex values can follow the base tokens in the text
 * form.
 */
using System;
using System.IO;
using UnityEngine;

public class Ball : Connectivity
{
    /// <summary>
    /// Null unless the text line carried a flex field. write and writeBytes do not emit it, and the
    /// binary constructor never sets it.
    /// </summary>
    float[] flexAttributes;

    public Ball()
    {
        ConnType = PhysicalT.Ball;
    }

    public Ball(string line)
        :
        this()
    {
        parseString(line);
    }

    public Ball(Ball original)
        :
        base(original)
    {
        // A new array, so changes on the copy never reach the original's values.
        if (original.flexAttributes != null)
        {
            this.flexAttributes = new float[original.flexAttributes.Length];
            for (int i = 0; i < this.flexAttributes.Length; i++)
            {
                this.flexAttributes[i] = original.flexAttributes[i];
            }
        }
    }

    public Ball(BinaryReader br)
    {
        ConnType = PhysicalT.Ball;
        parseBytes(br);
    }

    //Binary input/output functions
    void parseBytes(BinaryReader br)
    {
        base.parseBytes(br);
    }

    //Text input/output functions
    int parseString(string line)
    {
        int tokenCount = base.parseString(line);
        string[] tokens = line.Split(' ');
        // Needs more than tokenCount+2 tokens but reads only the one at tokenCount+1. For example,
        // if the base used up to token 10, at least 13 tokens are needed and token 11 is split on
        // commas. A value float.Parse cannot read throws.
        if (tokens.Length > tokenCount + 2)
        {
            string tokens2 = tokens[tokenCount + 1];
            string[] tokens3 = tokens2.Split(',');
            this.flexAttributes = new float[tokens3.Length];
            for (int i = 0; i < tokens3.Length; i++)
            {
                this.flexAttributes[i] = float.Parse(tokens3[i]);
            }
        }
        return 0;
    }

    /// <summary>
    /// Rotation does not matter for a ball, so only the type compatibility check applies.
    /// </summary>
    public override bool isConnectableWithRotation(IConnectivity toConn)
    {
        if (!isConnectable(toConn)) return false;

        return true;
    }

    public override bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
    {
        return this.isConnectableWithRotation(toConn);
    }

    /// <summary>
    /// Only an upper limit is checked: a partner more than one fine unit ahead along this direction
    /// fails, while any distance behind passes.
    /// </summary>
    public override bool isConnectableWithTransform(IConnectivity toConn)
    {
        if (this.isConnectable(toConn) == false) return false;

        //Position
        float dist = Vector3.Dot(toConn.Position - Position, DirectionVector);
        if (dist > Extenstions.UnitValueXZ(GridType.Fine))
            return false;

        return true;
    }

    public override bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
    {
        if (!isConnectableWithRotation(toConn)) return false;

        //Position
        float dist = Vector3.Dot(
            toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition),
            testTransformOfPart.MultiplyVector(LocalDirectionVector));
        if (dist > Extenstions.UnitValueXZ(GridType.Fine))
            return false;

        return true;
    }

    /// <summary>
    /// Keeps the part's current rotation and translates it so this ball sits on the partner's
    /// position. On success the result is the change relative to parentPartTransform.
    /// </summary>
    public override ConnectivityTestResult getTransformMatrixForConnection(Camera camera, float screenDepthOfToConn, Matrix4x4 parentPartTransform, IConnectivity toConn)
    {
        ConnectivityTestResult result = new ConnectivityTestResult();
        result.ConnFrom = this;
        result.ConnTo = toConn;
        result.IsSuccess = true;

        Ball toBall = toConn as Ball;
        Quaternion Q0 = Matrix4x4Utility.getQuaternionFromTransformMatrix(parentPartTransform);
        Vector3 targetPosition = toBall.Position - Q0 * LocalPosition;

        result.NewTransform = Matrix4x4.TRS(targetPosition, Q0, Vector3.one);

        if (!isConnectableWithTransform(result.NewTransform, toConn))
            result.IsSuccess = false;
        else
            result.NewTransform = result.NewTransform * parentPartTransform.inverse;

        return result;
    }

    /// <summary>
    /// The rotation stays as is; the part origin is moved so the two connector positions coincide.
    /// </summary>
    public override ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn)
    {
        ConnectivityTestResult result = new ConnectivityTestResult();
        result.ConnFrom = this;
        result.ConnTo = toConn;
        if (!isConnectableWithRotation(toConn))
            return result;

        Vector3 x0 = toConn.DirectionVector;

        Quaternion initialPartQuaternion = Matrix4x4Utility.getQuaternionFromTransformMatrix(parentPart.TransformMatrix);
        Quaternion rotatedPartQuternion = initialPartQuaternion;
        Vector3 targetPosition = toConn.Position - rotatedPartQuternion * LocalPosition;

        Matrix4x4 newTransform = Matrix4x4.TRS(targetPosition, rotatedPartQuternion, Vector3.one);
        result.IsSuccess = true;
        result.NewTransform = newTransform;

        return result;
    }

    /// <summary>
    /// Passes no extra fields, so a ball's record holds only the base data.
    /// </summary>
    public override string write()
    {
        string x0 = null;
        return write(x0);
    }

    public override byte[] writeBytes()
    {
        return writeBytes((byte[])null);
    }
}
