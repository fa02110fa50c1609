/*
 * Defines the concrete messages that builders exchange, one Serializable subclass of
 * Collaboration_MessageA per edit or session event. Each constructor stamps msgType with its own
 * CollaborationMsgT value, and that is the only thing the code here does to tell the kinds apart;
 * the public fields carry the payload. Several constructors also set state to 0.
 * Collaboration_EditAssembly adds helpers that turn a Collaboration_ModelData into bytes and back.
 */
using System;
using F = System.IO;

using Runt= System.Runtime.Serialization.Formatters;

using System.Linq;

[Serializable]
public class Collaboration_AddBricks : Collaboration_MessageA
{
    /// <summary>
    /// Each entry is a struct, so the array holds copies of the part data, not references shared
    /// with the sender.
    /// </summary>
    public Collaboration_PartData[] parts;

    public Collaboration_AddBricks()
    {
        // Set in every constructor, so a message built with new always reports the kind that
        // matches its class.
        msgType = CollaborationMsgT.AddBricks;
    }
}

[Serializable]
public class Collaboration_ChangeBricksColor : Collaboration_MessageA
{
    /// <summary>
    /// One colorCode applies to every uid listed.
    /// </summary>
    public int[] uids;
    public int colorCode;
    public Collaboration_ChangeBricksColor()
    {
        msgType = CollaborationMsgT.ChangeBricksColor;
    }
}

[Serializable]
public class Collaboration_Chat : Collaboration_MessageA 
{
	public string builderName;
	public string chatString;

	public Collaboration_Chat()
	{
		msgType = CollaborationMsgT.Chat;
	}
}

[Serializable]
public class Collaboration_Connect : Collaboration_MessageA
{
    public Collaboration_Connect()
    {
        msgType = CollaborationMsgT.Connect;
    }
}

[Serializable]
public class Collaboration_CreateSubModel : Collaboration_MessageA
{
    /// <summary>
    /// A struct copy whose modelDataInBytes can carry a whole serialized submodel.
    /// </summary>
    public Collaboration_PartData newPart;

    public Collaboration_CreateSubModel()
    {
        msgType = CollaborationMsgT.CreateSubModel;
    }
}

[Serializable]
public class Collaboration_DeleteBricks : Collaboration_MessageA
{
    /// <summary>
    /// A default-constructed message leaves this array null until the sender fills it.
    /// </summary>
    public int[] uid;

    public Collaboration_DeleteBricks()
    {
        msgType = CollaborationMsgT.DeleteBricks;
        // This and several other edit messages set state to 0 explicitly; the classes that don't
        // keep whatever value Collaboration_MessageA gives it.
        state = 0;
    }
}

[Serializable]
public class Collaboration_DeleteSteps : Collaboration_MessageA
{
    public int[] uids;
    public Collaboration_DeleteSteps()
    {
        msgType = CollaborationMsgT.DeleteSteps;
    }
}

[Serializable]
public class Collaboration_EditAssembly : Collaboration_MessageA
{
    public int uid;
    public int luid;
    /// <summary>
    /// Holds a BinaryFormatter image of a Collaboration_ModelData instead of the object itself;
    /// setModelData fills it and getModelData reads it.
    /// </summary>
    public Byte[] modelDataInBytes;

    public Collaboration_EditAssembly()
    {
        msgType = CollaborationMsgT.EditAssembly;
        state = 0;
    }

    /// <summary>
    /// Deserializes through Collaboration_ModelDataBinder, so a stream naming a type outside the
    /// binder's allowed set throws SerializationException. A null modelDataInBytes throws as soon
    /// as the MemoryStream is built.
    /// </summary>
    public Collaboration_ModelData getModelData()
    {
        Runt.Binary.BinaryFormatter binaryFormatter = new Runt.Binary.BinaryFormatter();
        binaryFormatter.Binder = new Collaboration_ModelDataBinder();
        F.MemoryStream ms = new F.MemoryStream(modelDataInBytes);
        return (Collaboration_ModelData)binaryFormatter.Deserialize(ms);
    }

    /// <summary>
    /// Replaces modelDataInBytes with a fresh serialization; a later getModelData returns a new
    /// object with the same content, not the instance passed here.
    /// </summary>
    public void setModelData(Collaboration_ModelData modelData)
    {
        Runt.Binary.BinaryFormatter binaryFormatter = new Runt.Binary.BinaryFormatter();
        F.MemoryStream ms = new F.MemoryStream();
        binaryFormatter.Serialize(ms, modelData);
        modelDataInBytes = ms.ToArray();
    }
}

[Serializable]
public class Collaboration_EditFlexibleElement : Collaboration_MessageA
{
    public int uid;
    public Collaboration_EditFlexibleElement()
    {
        msgType = CollaborationMsgT.EditFlexibleElement;
        state = 0;
    }
}

[Serializable]
public class Collaboration_EditSubModel : Collaboration_MessageA
{
    public int[] guids;

    public Collaboration_EditSubModel()
    {
        msgType = CollaborationMsgT.EditSubModel;
        state = 0;
    }
}

[Serializable]
public class Collaboration_EditSubModelEnd : Collaboration_MessageA
{
    public Collaboration_EditSubModelEnd()
    {
        msgType = CollaborationMsgT.EditSubModelEnd;
    }
}

[Serializable]
public class Collaboration_EndEditAssembly : Collaboration_MessageA
{
    public Collaboration_EndEditAssembly()
    {
        msgType = CollaborationMsgT.EndEditAssembly;
        state = 0;
    }
}

[Serializable]
public class Collaboration_EndEditFlexibleElement : Collaboration_MessageA
{
    public int uid;
    public int luid;
    /// <summary>
    /// The model data here is a string, unlike the byte image that Collaboration_EditAssembly
    /// carries.
    /// </summary>
    public string modelData;
    public Collaboration_EndEditFlexibleElement()
    {
        msgType = CollaborationMsgT.EndEditFlexibleElement;
        state = 0;
    }
}

[Serializable]
public class Collaboration_InsertBrick : Collaboration_MessageA
{
    public Collaboration_PartData part;
    public int index;

    public Collaboration_InsertBrick()
    {
        msgType = CollaborationMsgT.InsertBrick;
    }
}

[Serializable]
public class Collaboration_InsertStep : Collaboration_MessageA
{
    public int luid;
    public int parentModelUid;
    public int uid;
    public int index;

    public Collaboration_InsertStep()
    {
        msgType = CollaborationMsgT.InsertStep;
    }
}

[Serializable]
public class Collaboration_JoinABuilder : Collaboration_MessageA
{
	public string builderName;
	public string[] builderNameArray;
	public string[] clientId;

	public Collaboration_JoinABuilder()
	{
		msgType = CollaborationMsgT.JoinABuilder;
	}
}

[Serializable]
public class Collaboration_LeaveABuilder : Collaboration_MessageA
{
    /// <summary>
    /// Identifies the leaving builder by a string id rather than by a name.
    /// </summary>
    public string builderId;
    public Collaboration_LeaveABuilder()
    {
        msgType = CollaborationMsgT.LeaveABuilder;
    }
}

[Serializable]
public class Collaboration_LinkSubModel : Collaboration_MessageA
{
    public int partUid;
    public int newModelUid;
    public string newModelFileName;

    public Collaboration_LinkSubModel()
    {
        msgType = CollaborationMsgT.LinkSubModel;
    }
}

[Serializable]
public class Collaboration_LoadModel : Collaboration_MessageA
{
    public string contents;
    public string customPartsModelContents;
    public string customPartsConnContents;
    public string customPartsCollContents;
    /// <summary>
    /// Each Collaboration_ModelData carries its own LDraw text and step ids alongside the top-level
    /// contents strings, so a whole model can travel in one message.
    /// </summary>
    public Collaboration_ModelData[] modelDatas;

    public Collaboration_LoadModel()
    {
        msgType = CollaborationMsgT.LoadModel;
    }
}

[Serializable]
public class Collaboration_MergeSteps : Collaboration_MessageA
{
    public int[] guid;
    public Collaboration_MergeSteps()
    {
        msgType = CollaborationMsgT.MergeSteps;
    }
}

[Serializable]
public class Collaboration_PartsOutSubModel : Collaboration_MessageA
{
    /// <summary>
    /// 나가는 파트. Bricks 리스트의 해당 오브젝트
    /// </summary>
    public Collaboration_PartData targetPart;

    /// <summary>
    /// 서브분리시, 콜라보레이션에 의해, 서브분리 처리후, 업데이트후 GUID를 전송시켜서 이후 변경분은 서브에 적용되도록 합니다.
    /// </summary>
    public Collaboration_StepData[] steps;

    public bool isReleaseRecursively;

    /// <summary>
    /// 단순 서브분리시 트루로보내져, 해당 서브모델이 스탭들을 가지고 있을 경우, 분리를 할지, 말지를 결정함.
    /// </summary>
    public bool preserveSteps;

    public Collaboration_PartsOutSubModel()
    {
        msgType = CollaborationMsgT.PartsOutSubModel;
        state = 0;
    }
}

[Serializable]
public class Collaboration_RenameSubModel : Collaboration_MessageA
{
    public int modelGuid;
    public string newModelName;
    public Collaboration_RenameSubModel()
    {
        msgType = CollaborationMsgT.RenameSubModel;
    }
}

[Serializable]
public class Collaboration_SelectingBricks : Collaboration_MessageA
{
    public int[] guid;
    public Collaboration_SelectingBricks()
    {
        msgType = CollaborationMsgT.SelectingBricks;
    }
}

[Serializable]
public class Collaboration_TransformUpdatedBricks : Collaboration_MessageA
{
    public int[] uids;
    /// <summary>
    /// Two separate arrays; each transform is a Collaboration_Matrix4x4 holding 16 floats.
    /// </summary>
    public Collaboration_Matrix4x4[] newTransforms;

    public Collaboration_TransformUpdatedBricks()
    {
        msgType = CollaborationMsgT.TransformUpdatedBricks;
    }

}

[Serializable]
public class Collaboration_UnLinkSubModel : Collaboration_MessageA
{
    public int partGuid;
    /// <summary>
    /// Collaboration_ModelData is a class, so unlike the part structs this field may be null.
    /// </summary>
    public Collaboration_ModelData newModelData;

    public Collaboration_UnLinkSubModel()
    {
        msgType = CollaborationMsgT.UnlinkSubModel;
    }
}

[Serializable]
public class Collaboration_UpdateStepInfo : Collaboration_MessageA
{
    public int[] partGuids;
    public int stepGuid;
    public Collaboration_UpdateStepInfo()
    {
        msgType = CollaborationMsgT.UpdateStepInfo;
    }
}
