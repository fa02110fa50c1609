using UnityEngine;

/// <summary>
/// Sets a step's camera rotation: the view angles (degrees, from the current viewport's camera)
/// can be edited; Set turns the camera to them and stores its rotation in the step.
/// </summary>
public class SetCameraAngleWindow : MonoBehaviour
{
	public UIInput angleXInput;
	public UIInput angleYInput;
	public UIButton setButton;
	public UIButton cancelButton;

	LDrawStep step;

	public static SetCameraAngleWindow Instantiate(LDrawStep step)
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/SetCameraAngleWindow");

		SetCameraAngleWindow window = go.GetComponent<SetCameraAngleWindow>();
		window.step = step;
		// The step keeps x as -fai and y as theta, in degrees.
		OrbitControl orbitControl = ViewportsManager.Instance.CurrentViewport.OrbitControl;
		window.angleXInput.value = (-orbitControl.fai * Mathf.Rad2Deg).ToString("0.##");
		window.angleYInput.value = (orbitControl.theta * Mathf.Rad2Deg).ToString("0.##");
		EventDelegate.Add(window.setButton.onClick, window.OnClickSet);
		EventDelegate.Add(window.cancelButton.onClick, () => Destroy(window.gameObject));
		return window;
	}

	void OnClickSet()
	{
		float x, y;
		if (!float.TryParse(angleXInput.value, out x) || !float.TryParse(angleYInput.value, out y))
			return;

		OrbitControl orbitControl = ViewportsManager.Instance.CurrentViewport.OrbitControl;
		orbitControl.fai = -x * Mathf.Deg2Rad;
		orbitControl.theta = y * Mathf.Deg2Rad;
		step.ApplyCurrentCameraRotation(orbitControl);
		Destroy(gameObject);
	}
}
