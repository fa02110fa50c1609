/*
 * Sets up a tutorial step in which the user must type a search keyword. The constructor stages a
 * fixed set of parts through BelleMex, re-enables the viewports and the search box, blocks most
 * other UI and places a blinking highlight on the search box. OnHandleSearchKeywordChanged listens
 * to BuildingPaletteSearch.onChanged. Once the keyword matches, it calls RestoreConfig to
 * unsubscribe and remove the highlight, then raises the flag that CheckMissionIsCompleted reports,
 * so a caller polling that method sees true only after the match.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tutorial_Feelers_Search {
	public delegate bool BoolDelegate ();

	public BoolDelegate onComplete = null;
	
	/// <summary>
	/// Set in OnHandleSearchKeywordChanged; nothing in this class resets it to false.
	/// </summary>
	private bool m_isCompleted = false;

	public Tutorial_Feelers_Search () {
		ConfigureInitialState ();
	}

	public bool CheckMissionIsCompleted() {
		
		return this.m_isCompleted;
	}

	private LDrawPart m_1x2Brick_1 = null;
	private LDrawPart m_1x2Brick_2 = null;
	private LDrawPart m_2x3Plate = null;
	private LDrawPart m_inverted2x2Brick = null;
	private LDrawPart m_1x3Slope_1 = null;
	private LDrawPart m_1x3Slope_2 = null;
	private LDrawPart m_3x2Slope = null;
	
	public void ConfigureInitialState() {
		
		GalleryPanel.current.transform.parent.GetComponent<BoxCollider>().enabled = true;

		foreach(Viewport viewport in ViewportsManager.Instance.ViewportList) {
			viewport.ViewportBrickControl.IgnoreEvent = false;
		}

		// Keyboard shortcuts stay ignored during this step, while the later steps set IgnoreEvent
		// to false.
		KeyboardShortCutManager.current.IgnoreEvent = true;
		SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = true;
		SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = true;
		// The handler added here is removed in RestoreConfig; it must be attached before any
		// keyword can complete the step.
		BuildingPaletteSearch.Instance.onChanged += OnHandleSearchKeywordChanged;

		UIWidget widget = SearchBox.Current.GetComponent<UIWidget> ();
		// Kept in a field so RestoreConfig can destroy its GameObject.
		m_blinkSprite = Tutorial_BlinkSprite.Instantiate (widget);

		// Each part is created, given color code 15 and a translation plus an optional Y rotation,
		// then added to the scene, with the field keeping the reference.
		LDrawPart part = null;
		m_1x2Brick_1 = part = new LDrawPart("3004.dat");
		part.ColorCode = 15;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-50, -32, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);

		m_2x3Plate = part = new LDrawPart("3021.dat");
		part.ColorCode = 15;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-50, -8, 0), Quaternion.identity, Vector3.one);
		BelleMex.Instance.addBrick(part);

		m_inverted2x2Brick = part = new LDrawPart("3660.dat");
		part.ColorCode = 15;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-70, -32, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);

		m_1x3Slope_1 = part = new LDrawPart("4286.dat");
		part.ColorCode = 15;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-30, -32, -10), Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);

		m_1x3Slope_2 = part = new LDrawPart("4286.dat");
		part.ColorCode = 15;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-30, -32, 10), Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);

		m_1x2Brick_2 = part = new LDrawPart("3004.dat");
		part.ColorCode = 15;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-90, -56, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);

		m_3x2Slope = part = new LDrawPart("3298.dat");
		part.ColorCode = 15;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-30, -56, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);

		// Disable UI
		Tutorial_EventGuard.BlockToolBar();
		Tutorial_EventGuard.BlockTabBar();
		Tutorial_EventGuard.BlockRightPanel();
		Tutorial_EventGuard.BlockStatusBar();
		Tutorial_EventGuard.BlockBottomPanelWOSearchBox();
		Tutorial_EventGuard.BlockMenubarForWindow();
	}

	/// <summary>
	/// The keyword is lower-cased and compared exactly, so "Lever Small" completes the step but
	/// "lever  small" or a trailing space does not. The IsNullOrEmpty test rejects a null keyword
	/// before ToLower is called.
	/// </summary>
	void OnHandleSearchKeywordChanged() {
		// lever small
		if (!string.IsNullOrEmpty(BuildingPaletteSearch.Instance.SearchKeyword) && BuildingPaletteSearch.Instance.SearchKeyword.ToLower().Equals("lever small")) {

			// Unsubscribing first means later keyword changes no longer reach this handler.
			RestoreConfig();

			this.m_isCompleted = true;
		}
	}

	Tutorial_BlinkSprite m_blinkSprite = null;

	/// <summary>
	/// Undoes only the search hook and the highlight set up in ConfigureInitialState; the staged
	/// parts stay and the UI stays blocked.
	/// </summary>
	public void RestoreConfig() {
		BuildingPaletteSearch.Instance.onChanged -= OnHandleSearchKeywordChanged;

		if (m_blinkSprite != null) {
			GameObject.Destroy(m_blinkSprite.gameObject);
		}
	}
}
