/*
 * Records a change to a step's sub-model preview camera control info, taking the step's current
 * value as the old state when constructed. Undo and redo only assign the stored value after
 * ApplyCurrentSelectingItemMeta; unlike the step-view camera action, nothing is propagated through
 * Ins_StepItemDataManager.
 */
using UnityEngine;

public class Change_Ins_PageDesign_StepItem_SubModelPreviewCameraControlAction : Ins_PageDesign_UndoAction {

	private Ins_StepItemData m_itemData;
	private CameraControlInfo m_oldCameraInfo;
	private CameraControlInfo m_newCameraInfo;

	public Change_Ins_PageDesign_StepItem_SubModelPreviewCameraControlAction(Ins_StepItemData currentStepData, CameraControlInfo newControlInfo) 
	{
		m_itemData = currentStepData;
		m_oldCameraInfo = currentStepData.SubModelPreviewCameraControlInfo;
		m_newCameraInfo = newControlInfo;
	}

	public override void undo()
	{	
		ApplyCurrentSelectingItemMeta ();
		m_itemData.SubModelPreviewCameraControlInfo = m_oldCameraInfo;
	}

	public override void redo()
	{	
		ApplyCurrentSelectingItemMeta ();
		m_itemData.SubModelPreviewCameraControlInfo = m_newCameraInfo;
	}

}
