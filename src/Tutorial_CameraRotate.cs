/*
 * Tutorial step complete once any viewport reports a rotation: construction enables viewport
 * colliders, subscribes to each viewport's rotation event and calls
 * Tutorial_EventGuard.BlockAllWOScene; the first rotation unsubscribes all viewports and sets the
 * flag CheckMissionIsCompleted returns.
 */
using UnityEngine ;

public class Tutorial_CameraRotate 
{
	private bool isCompleted = false ;
	
	public delegate bool BoolDelegate () ;
	public BoolDelegate onComplete ;
	
	public Tutorial_CameraRotate ()
	{
		ConfigureInitialState () ;
	}

	public bool CheckMissionIsCompleted ()
	{
		return isCompleted ;
	}

	public void OnHandleRotation ()
	{
		RestoreConfig () ;

		isCompleted = true ;
	}

	public void ConfigureInitialState ()
	{
		foreach (Viewport viewport in ViewportsManager.Instance.ViewportList)
		{
			viewport.GetComponent<BoxCollider> ().enabled = true ;
			viewport.OrbitControl.onChangeRotation += OnHandleRotation ;
		}
		
		Tutorial_EventGuard.BlockAllWOScene () ;
	}
	
	public void RestoreConfig ()
	{
		foreach (Viewport viewport in ViewportsManager.Instance.ViewportList)
		{
			viewport.OrbitControl.onChangeRotation -= OnHandleRotation ;
		}
	}	
}
