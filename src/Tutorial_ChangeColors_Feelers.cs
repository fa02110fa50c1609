/*
 * Tutorial step in which the four lever parts must end up with colour code 0 while all parts still
 * pass Tutorial_PlaceFeelers.checkMission. Construction reopens viewport, keyboard, search box and
 * colour indicator input, puts a blink sprite over the colour indicator, adds eleven parts in
 * colour code 15, selects the four lever parts and blocks the other UI areas. Each time the colour
 * finder is hidden it runs checkMission; on success it sets the flag CheckMissionIsCompleted
 * returns and RestoreConfig removes the hook and sprite.
 */
using UnityEngine ;

public class Tutorial_ChangeColors_Feelers
{
	// state process
	private bool m_isCompleted = false ;
	
	public delegate bool BoolDelegate () ;
	public BoolDelegate onComplete ;	
	
	// pattern 1 property
	private LDrawPart m_1x2Brick_1, m_1x2Brick_2 ;
	private LDrawPart m_2x3Plate ;
	private LDrawPart m_inverted2x2Brick ;
	private LDrawPart m_1x3Slope_1, m_1x3Slope_2 ;
	private LDrawPart m_3x2Slope ;
	
	// pattern 2 property
	private LDrawPart m_lever_Base_1, m_lever_Base_2 ;
	private LDrawPart m_lever_Stick_1, m_lever_Stick_2 ;
	
	// graphics
	Tutorial_BlinkSprite m_blinkSprite ;

	public Tutorial_ChangeColors_Feelers ()
	{
		ConfigureInitialState () ;
	}
	
	public bool CheckMissionIsCompleted ()
	{
		return m_isCompleted ;
	}

	public void ConfigureInitialState ()
	{
		foreach (Viewport viewport in ViewportsManager.Instance.ViewportList)
		{
			// Lets each viewport's brick control react to input again.
			viewport.ViewportBrickControl.IgnoreEvent = false ;
		}

		KeyboardShortCutManager.current.IgnoreEvent = false ;

		Transform textBox = SearchBox.Current.transform.Find ("text") ;
		textBox.GetComponent<BoxCollider> ().enabled = true ;

		Transform searchBoxDelete = SearchBox.Current.transform.Find ("Delete") ;
		searchBoxDelete.GetComponent<BoxCollider> ().enabled = true ;
		
		CP_ColorIndicator.Current.GetComponent<BoxCollider> ().enabled = true ;

		// Paired with the removal in RestoreConfig; until then the handler runs on every colour
		// finder show or hide.
		ColorFinder.current.onShowStateChanged += OnHandleColorFinderStateChanged ;
	
        UIWidget targetWidget = CP_ColorIndicator.Current.GetComponent<UIWidget> () ;
		m_blinkSprite = Tutorial_BlinkSprite.Instantiate (targetWidget) ;
		
		// Each part is stored in its field and in refPart in one statement so its colour and
		// transform can be set before addBrick.
		LDrawPart refPart ;
		
		// pattern 1
		m_1x2Brick_1 = refPart = new LDrawPart ("3004.dat") ;
		refPart.ColorCode = 15 ;
		refPart.TransformMatrix = Matrix4x4.TRS (new Vector3 (-50.0f, -32.0f, 0.0f), Quaternion.Euler (0.0f, 90.0f, 0.0f), Vector3.one) ;
		BelleMex.Instance.addBrick (refPart) ;
		
		m_2x3Plate = refPart = new LDrawPart ("3021.dat") ;
		refPart.ColorCode = 15 ;
		refPart.TransformMatrix = Matrix4x4.TRS (new Vector3 (-50.0f, -8.0f, 0.0f), Quaternion.identity, Vector3.one) ;
		BelleMex.Instance.addBrick (refPart) ;
		
		m_inverted2x2Brick = refPart = new LDrawPart ("3660.dat") ;
		refPart.ColorCode = 15 ;
		refPart.TransformMatrix = Matrix4x4.TRS (new Vector3 (-70.0f, -32.0f, 0.0f), Quaternion.Euler (0.0f, -90.0f, 0.0f), Vector3.one) ;
		BelleMex.Instance.addBrick (refPart) ;
		
		m_1x3Slope_1 = refPart = new LDrawPart ("4286.dat") ;
		refPart.ColorCode = 15 ;
		refPart.TransformMatrix = Matrix4x4.TRS (new Vector3 (-30.0f, -32.0f, -10.0f), Quaternion.Euler (0.0f, 90.0f, 0.0f), Vector3.one) ;
		BelleMex.Instance.addBrick (refPart) ;
		
		m_1x3Slope_2 = refPart = new LDrawPart ("4286.dat") ;
		refPart.ColorCode = 15 ;
		refPart.TransformMatrix = Matrix4x4.TRS (new Vector3 (-30.0f, -32.0f, 10.0f), Quaternion.Euler (0.0f, 90.0f, 0.0f), Vector3.one) ;
		BelleMex.Instance.addBrick (refPart) ;
		
		m_1x2Brick_2 = refPart = new LDrawPart ("3004.dat") ;
		refPart.ColorCode = 15 ;
		refPart.TransformMatrix = Matrix4x4.TRS (new Vector3 (-90.0f, -56.0f, 0.0f), Quaternion.Euler (0.0f, 90.0f, 0.0f), Vector3.one) ;
		BelleMex.Instance.addBrick (refPart) ;

		m_3x2Slope = refPart = new LDrawPart ("3298.dat") ;
		refPart.ColorCode = 15 ;
		refPart.TransformMatrix = Matrix4x4.TRS (new Vector3 (-30.0f, -56.0f, 0.0f), Quaternion.Euler (0.0f, -90.0f, 0.0f), Vector3.one) ;
		BelleMex.Instance.addBrick (refPart) ;
		
		// patttern 2
		m_lever_Base_1 = refPart = new LDrawPart ("4592.dat") ;
		refPart.ColorCode = 15 ;
		refPart.TransformMatrix = Matrix4x4.TRS (new Vector3 (-90.0f, -64.0f, -10.0f), Quaternion.Euler (0.0f, 0.0f, 0.0f), Vector3.one) ;
		BelleMex.Instance.addBrick (refPart) ;
		
		m_lever_Base_2 = refPart = new LDrawPart ("4592.dat") ;
		refPart.ColorCode = 15 ;
		refPart.TransformMatrix = Matrix4x4.TRS (new Vector3 (-90.0f, -64.0f, 10.0f), Quaternion.Euler (0.0f, 0.0f, 0.0f), Vector3.one) ;
		BelleMex.Instance.addBrick (refPart) ;
		
		m_lever_Stick_1 = refPart = new LDrawPart ("4593.dat") ;
		refPart.ColorCode = 15 ;
		refPart.TransformMatrix = Matrix4x4.TRS (new Vector3 (-90.0f, -64.0f, -10.0f), Quaternion.Euler (0.0f, 0.0f, 0.0f), Vector3.one) ;
		BelleMex.Instance.addBrick (refPart) ;
		
		m_lever_Stick_2 = refPart = new LDrawPart ("4593.dat") ;
		refPart.ColorCode = 15 ;
		refPart.TransformMatrix = Matrix4x4.TRS (new Vector3 (-90.0f, -64.0f, 10.0f), Quaternion.Euler (0.0f, 0.0f, 0.0f), Vector3.one) ;
		BelleMex.Instance.addBrick (refPart) ;
		
		// select parts
		SelectionManager.Instance.addToSelection (m_lever_Base_1, false) ;
		SelectionManager.Instance.addToSelection (m_lever_Base_2, false) ;
		SelectionManager.Instance.addToSelection (m_lever_Stick_1, false) ;
		SelectionManager.Instance.addToSelection (m_lever_Stick_2, false) ;
		
		// Blocks toolbar, tab bar, status bar, bottom panel and window menu bar so only the inputs
		// re-enabled above stay usable.
		Tutorial_EventGuard.BlockToolBar () ;
		Tutorial_EventGuard.BlockTabBar () ;
		Tutorial_EventGuard.BlockStatusBar () ;
		Tutorial_EventGuard.BlockBottomPanel () ;
		Tutorial_EventGuard.BlockMenubarForWindow () ;

		Tutorial_EventGuard.BlockToolBar () ;
		Tutorial_EventGuard.BlockTabBar () ;
		Tutorial_EventGuard.BlockStatusBar () ;
		Tutorial_EventGuard.BlockBottomPanel () ;
		Tutorial_EventGuard.BlockMenubarForWindow () ;
	}
	
	/// <summary>
	/// Static and given every part as an argument; returns false as soon as the placement check
	/// fails or any lever part's colour code is not 0.
	/// </summary>
	public static bool checkMission (LDrawPart m_1x2Brick_1, LDrawPart m_1x2Brick_2, LDrawPart m_2x3Plate, LDrawPart m_inverted2x2Brick, LDrawPart m_1x3Slope_1, LDrawPart m_1x3Slope_2, LDrawPart m_3x2Slope, LDrawPart m_lever_Base_1, LDrawPart m_lever_Base_2, LDrawPart m_lever_Stick_1, LDrawPart m_lever_Stick_2)
	{
		// check depende tutorial
		if (!Tutorial_PlaceFeelers.checkMission (m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope, m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2)) {
			return false ;
		}
		
		// check specific Mission
		if (m_lever_Base_1.ColorCode != 0) {
			return false ;
		}
		
		if (m_lever_Base_2.ColorCode != 0) {
			return false ;
		}
		
		if (m_lever_Stick_1.ColorCode != 0) {
			return false ;
		}
		
		if (m_lever_Stick_2.ColorCode != 0) {
			return false ;
		}

		return true ;
	}

	private void OnHandleColorFinderStateChanged ()
	{
		// Changes made while a brick is being dragged are ignored.
		if (SelectionManager.Instance.IsOnDraggingBrick) {
			return ;
		}

		// Only the hidden state counts, so the check runs when the colour finder closes, not when
		// it opens.
		if (!ColorFinder.current.IsHide) {
			return ;
		}
		
		if (!checkMission (m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope, m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2)) {
			return ;
		}
		
		// Set before RestoreConfig, which removes this handler so no further check runs.
		m_isCompleted = true ;
		
		RestoreConfig () ;
	}

	/// <summary>
	/// Destroying the sprite's game object runs its OnDestroy, which drops it from
	/// Tutorial_BlinkSprite's static list.
	/// </summary>
	public void RestoreConfig ()
	{
		ColorFinder.current.onShowStateChanged -= OnHandleColorFinderStateChanged ;
		
		if (m_blinkSprite != null) {
			GameObject.Destroy (m_blinkSprite.gameObject) ;
		}
	}	
}
