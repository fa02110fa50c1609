using System.Collections.Generic;
using UnityEngine;

public partial class Ins_PageDesign_StepItem_StepPreview
{
    /// <summary>
    /// Gives every following step of the same model and access path a copy of this step's
    /// camera, each change undoable; steps of submodels placed in between are passed over.
    /// </summary>
    void ApplyCurrentCameraToFollowings()
    {
        Ins_StepItemData currentData = StepItemMeta.CachedStepItemData;
        if (currentData == null || currentData.SerializedStep == null)
            return;
        CameraControlInfo cameraInfo = currentData.GetUsedCameraControlInfo();
        if (cameraInfo == null)
            return;

        Ins_SerializedLDrawStep current = currentData.SerializedStep;
        List<Ins_SerializedLDrawStep> stepList = Ins_StepItemDataManager.Instance.SerializedStepList;
        for (int i = current.Index + 1; i < stepList.Count; i++)
        {
            Ins_SerializedLDrawStep next = stepList[i];
            if (!next.IsAccessPathSame(current))
            {
                if (next.IsAccessPathContainAndNotEq(current))
                    continue;
                break;
            }
            if (next.LDrawStep.ParentModel != current.LDrawStep.ParentModel)
                break;
            Ins_StepItemData nextData = Ins_StepItemDataManager.Instance.GetStepItemData(next);
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepViewCameraControlInfo(nextData, new CameraControlInfo(cameraInfo), true);
        }
    }
}
