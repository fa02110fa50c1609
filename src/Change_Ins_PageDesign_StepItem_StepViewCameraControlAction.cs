/*
 * Records a change to a step's camera control info for undo and redo, taking the step's current
 * value as the old state at construction. After each write, undo and redo pass the step's
 * SerializedStep to Ins_StepItemDataManager.Instance.PropagateUpdateCameraControlInfo, so the
 * change is handed on beyond this one data object.
 */
using UnityEngine;

public class Change_Ins_PageDesign_StepItem_StepViewCameraControlAction : Ins_PageDesign_UndoAction {

	private Ins_StepItemData m_itemData;
	private CameraControlInfo m_oldCameraInfo;
	private CameraControlInfo m_newCameraInfo;

	public Change_Ins_PageDesign_StepItem_StepViewCameraControlAction(Ins_StepItemData currentStepData, CameraControlInfo newControlInfo) 
	{
		m_itemData = currentStepData;
		m_oldCameraInfo = currentStepData.CameraControlInfo;
		m_newCameraInfo = newControlInfo;
	}

	public override void undo()
	{	
		ApplyCurrentSelectingItemMeta ();

		m_itemData.CameraControlInfo = m_oldCameraInfo;
		Ins_StepItemDataManager.Instance.PropagateUpdateCameraControlInfo(m_itemData.SerializedStep);
	}

	public override void redo()
	{	
		ApplyCurrentSelectingItemMeta ();

		m_itemData.CameraControlInfo = m_newCameraInfo;
		Ins_StepItemDataManager.Instance.PropagateUpdateCameraControlInfo(m_itemData.SerializedStep);
	}

}
