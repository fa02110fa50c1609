using UnityEngine;

/// <summary>
/// Last row of the step list: a click adds an empty step at the end of the model being edited.
/// </summary>
public class StepList_AddStep : MonoBehaviour
{
	private void OnClick()
	{
		if (BelleMex.Instance.LoadedFile == null)
		{
			return;
		}
		BelleMexWrapper.Instance.addEmptyStep(true);
	}
}
