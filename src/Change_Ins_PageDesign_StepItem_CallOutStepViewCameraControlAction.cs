/// <summary>
/// Swaps one callout step's camera control info between the value it held when the action was built
/// and the new value passed in. Build the action before applying the new info.
/// </summary>
public class Change_Ins_PageDesign_StepItem_CallOutStepViewCameraControlAction : Ins_PageDesign_UndoAction
{
	Ins_CalloutStepItemData m_callOutStepItemData;

	CameraControlInfo m_oldCameraInfo;
	CameraControlInfo m_newCameraInfo;


	public Change_Ins_PageDesign_StepItem_CallOutStepViewCameraControlAction(Ins_CalloutStepItemData callOutStepItemData, CameraControlInfo newControlInfo)
	{
		m_callOutStepItemData = callOutStepItemData;
		m_oldCameraInfo = callOutStepItemData.CameraControlInfo;
		m_newCameraInfo = newControlInfo;
	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta();

		m_callOutStepItemData.CameraControlInfo = m_oldCameraInfo;
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();

		m_callOutStepItemData.CameraControlInfo = m_newCameraInfo;
	}
}
