/*
 * Tutorial step complete once any viewport reports a zoom: construction enables viewport
 * colliders, subscribes to each viewport's zoom event and calls
 * Tutorial_EventGuard.BlockAllWOScene; the first zoom unsubscribes all viewports and sets the flag
 * CheckMissionIsCompleted returns.
 */
using UnityEngine ;

public class Tutorial_CameraZoom 
{
	private bool isCompleted = false ;
	
	public delegate bool BoolDelegate () ;
	public BoolDelegate onComplete ;
	
	public Tutorial_CameraZoom ()
	{
		ConfigureInitialState () ;
	}

	public bool CheckMissionIsCompleted ()
	{
		return isCompleted ;
	}

	public void OnHandleZoom ()
	{
		RestoreConfig () ;

		isCompleted = true ;
	}

	public void ConfigureInitialState ()
	{
		foreach (Viewport viewport in ViewportsManager.Instance.ViewportList)
		{
			viewport.GetComponent<BoxCollider> ().enabled = true ;
			viewport.OrbitControl.onChangeZoom += OnHandleZoom ;
		}
		
		Tutorial_EventGuard.BlockAllWOScene () ;
	}
	
	public void RestoreConfig ()
	{
		foreach (Viewport viewport in ViewportsManager.Instance.ViewportList)
		{
			viewport.OrbitControl.onChangeZoom -= OnHandleZoom ;
		}
	}	
}
