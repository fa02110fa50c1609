/*
 * Tutorial step complete once any viewport reports a pan: construction enables viewport colliders,
 * subscribes to each viewport's pan event and calls Tutorial_EventGuard.BlockAllWOScene; the first
 * pan unsubscribes all viewports and sets the flag CheckMissionIsCompleted returns.
 */
using UnityEngine ;

public class Tutorial_CameraPan 
{
	private bool isCompleted = false ;
	
	public delegate bool BoolDelegate () ;
	public BoolDelegate onComplete ;
	
	public Tutorial_CameraPan ()
	{
		ConfigureInitialState () ;
	}

	public bool CheckMissionIsCompleted ()
	{
		return isCompleted ;
	}

	public void OnHandlePan ()
	{
		RestoreConfig () ;

		isCompleted = true ;
	}

	public void ConfigureInitialState ()
	{
		foreach (Viewport viewport in ViewportsManager.Instance.ViewportList)
		{
			viewport.GetComponent<BoxCollider> ().enabled = true ;
			viewport.OrbitControl.onChangePan += OnHandlePan ;
		}
		
		Tutorial_EventGuard.BlockAllWOScene () ;
	}
	
	public void RestoreConfig ()
	{
		foreach (Viewport viewport in ViewportsManager.Instance.ViewportList)
		{
			viewport.OrbitControl.onChangePan -= OnHandlePan ;
		}
	}	
}
