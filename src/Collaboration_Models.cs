/*
 * Serializable data shapes that let model edits cross the network, plus a binder that controls
 * which types may come back out of a BinaryFormatter stream. Collaboration_Matrix4x4 flattens a
 * Unity Matrix4x4 into a float array, and Collaboration_PartData carries one part and can embed a
 * serialized Collaboration_ModelData. Those embedded bytes are deserialized through
 * Collaboration_ModelDataBinder, which throws for any type outside its allowed set.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using F = System.IO;

using Runt = System.Runtime.Serialization.Formatters;

using UnityEngine;

#region Structures

/// <summary>
/// Unity3D에서는 Matrix4x4 커스트마이징 된 구조체를 만들어야 Serialization을 JSON에 이용할수있습니다.
/// </summary>
[Serializable]
public struct Collaboration_Matrix4x4
{

    /// <summary>
    /// Row-major: element mRC sits at index R * 4 + C, so m23 is at 8 + 3 = 11. A default struct
    /// leaves this null, and getMatrix4x4 then throws.
    /// </summary>
    public float[] matrix4x4Data;

    public Collaboration_Matrix4x4(Matrix4x4 matrix)
    {
        matrix4x4Data = new float[16];

        matrix4x4Data[0] = matrix.m00;
        matrix4x4Data[1] = matrix.m01;
        matrix4x4Data[2] = matrix.m02;
        matrix4x4Data[3] = matrix.m03;

        matrix4x4Data[4] = matrix.m10;
        matrix4x4Data[5] = matrix.m11;
        matrix4x4Data[6] = matrix.m12;
        matrix4x4Data[7] = matrix.m13;

        matrix4x4Data[8] = matrix.m20;
        matrix4x4Data[9] = matrix.m21;
        matrix4x4Data[10] = matrix.m22;
        matrix4x4Data[11] = matrix.m23;

        matrix4x4Data[12] = matrix.m30;
        matrix4x4Data[13] = matrix.m31;
        matrix4x4Data[14] = matrix.m32;
        matrix4x4Data[15] = matrix.m33;
    }

    public Matrix4x4 getMatrix4x4()
    {
        return new Matrix4x4
        {
            m00 = matrix4x4Data[0],
            m01 = matrix4x4Data[1],
            m02 = matrix4x4Data[2],
            m03 = matrix4x4Data[3],
            m10 = matrix4x4Data[4],
            m11 = matrix4x4Data[5],
            m12 = matrix4x4Data[6],
            m13 = matrix4x4Data[7],
            m20 = matrix4x4Data[8],
            m21 = matrix4x4Data[9],
            m22 = matrix4x4Data[10],
            m23 = matrix4x4Data[11],
            m30 = matrix4x4Data[12],
            m31 = matrix4x4Data[13],
            m32 = matrix4x4Data[14],
            m33 = matrix4x4Data[15]
        };
    }
}


[Serializable]
public struct Collaboration_PartData
{
    /// <summary>
    /// As a struct this is copied on assignment, so calling setModelData on a local copy doesn't
    /// change the array element it came from.
    /// </summary>
    public int uid;
    public int luid;

    public string partName;
    public int colorCode;

    public Collaboration_Matrix4x4 transformMatrix;

    public bool isSubModel;

    /// <summary>
    /// 커스텀 파츠인지?
    /// </summary>
    public bool IsCustomPart;

    /// <summary>
    /// 커스텀 파츠 모델파일을
    /// </summary>
    public string customModelContents;
    public string customConnectivityContents;
    public string customColliderContents;

    /// <summary>
    /// 서브모델 데이터를 펑션 파트로 전달하기 위한 시리얼라이즈된 정보. 자신/루트로 사용 구분.
    /// </summary>
    public Byte[] modelDataInBytes;
    /// <summary>
    /// 0 if there is no structured step
    /// </summary>
    public int parentStepUid;


    /// <summary>
    /// Function : Breakout  결과를 바로 불러오는 경우.
    /// </summary>
    public Collaboration_ModelData getModelData()
    {
        // Embedded data that names a disallowed type throws SerializationException, and a null
        // modelDataInBytes throws when the stream is created.
        Runt.Binary.BinaryFormatter binaryFormatter = new Runt.Binary.BinaryFormatter();
        binaryFormatter.Binder = new Collaboration_ModelDataBinder();
        F.MemoryStream ms = new F.MemoryStream(modelDataInBytes);
        return (Collaboration_ModelData)binaryFormatter.Deserialize(ms);
    }

    public void setModelData(Collaboration_ModelData modelData)
    {
        Runt.Binary.BinaryFormatter binaryFormatter = new Runt.Binary.BinaryFormatter();
        F.MemoryStream ms = new F.MemoryStream();
        binaryFormatter.Serialize(ms, modelData);
        modelDataInBytes = ms.ToArray();
    }
}

/// <summary>
/// A model (or submodel) sent between builders: its LDraw text and the ids of its steps and parts,
/// in the order they stand in the text, so that both sides name them alike.
/// </summary>
[Serializable]
public class Collaboration_ModelData
{
    public int uid;
    public string fileName;
    public string contents;
    public Collaboration_StepData[] steps;
}

/// <summary>
/// A step sent between builders: its id and the ids of its parts, in order.
/// </summary>
[Serializable]
public class Collaboration_StepData
{
    public int uid;
    public int[] partUids;
}
#endregion

/// <summary>
/// Limits deserialized model data to this program's own types, primitives, arrays and collections.
/// </summary>
public sealed class Collaboration_ModelDataBinder : SerializationBinder
{
    public override Type BindToType(string assemblyName, string typeName)
    {
        // Resolves the pair exactly as the formatter names it; a type that can't be loaded is
        // rejected just like a disallowed one.
        Type type = Type.GetType(typeName + ", " + assemblyName);

        if (type == null || !isAllowed(type))
            throw new SerializationException("Type is not allowed in model data: " + typeName);

        return type;
    }

    /// <summary>
    /// Checks recursively: arrays by their element type, generics by every type argument and then
    /// by their open definition. For example, List&lt;Collaboration_StepData&gt; passes because
    /// Collaboration_StepData is in this assembly and List&lt;&gt; is in
    /// System.Collections.Generic; Dictionary&lt;string, int[]&gt; passes through string, int and
    /// Dictionary&lt;,&gt;.
    /// </summary>
    static bool isAllowed(Type type)
    {
        if (type.IsArray)
            return isAllowed(type.GetElementType());

        if (type.IsGenericType)
        {
            foreach (Type argument in type.GetGenericArguments())
            {
                if (!isAllowed(argument))
                    return false;
            }

            type = type.GetGenericTypeDefinition();
        }

        // Any type from the assembly that holds Collaboration_ModelData is accepted.
        if (type.Assembly == typeof(Collaboration_ModelData).Assembly)
            return true;

        if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
            || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
            return true;

        if (type.Namespace == "System.Collections" || type.Namespace == "System.Collections.Generic")
            return true;

        // Only UnityEngine value types, such as Vector3, pass here; UnityEngine classes and
        // everything else are rejected.
        return type.IsValueType && type.Namespace == "UnityEngine";
    }
}
