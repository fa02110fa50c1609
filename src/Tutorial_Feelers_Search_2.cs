/*
 * Sets up a follow-up step that runs the search for "lever small" itself and makes matching
 * gallery entries blink. ConfigureInitialState enables the current viewport and the search box,
 * subscribes to GalleryPanel.onGalleryPanelUpdated, issues the search, applies the blink flags and
 * then stages the same fixed parts as the previous step. Whenever the gallery updates,
 * OnHandleGalleryPanelUpdated reapplies the blink flags so new grid entries follow the same rule.
 * RestoreConfig reverses this by unsubscribing, clearing the blink flag on every grid entry and
 * issuing an empty search.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tutorial_Feelers_Search_2 {
	public delegate bool BoolDelegate ();

	public BoolDelegate onComplete = null;

	private bool m_isCompleted = false;

	public Tutorial_Feelers_Search_2 () {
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

		ViewportsManager.Instance.CurrentViewport.GetComponent<BoxCollider>().enabled = true;

		ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IgnoreEvent = false;

		KeyboardShortCutManager.current.IgnoreEvent = false;
		SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = true;
		SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = true;

		// Subscribed before Search so that later gallery updates reapply the blink; RestoreConfig
		// removes it.
		GalleryPanel.current.onGalleryPanelUpdated += OnHandleGalleryPanelUpdated;

		SearchBox.Current.Search ("lever small");

		// Applied right after the search so entries already in the grid blink; entries that arrive
		// later are handled by OnHandleGalleryPanelUpdated.
		SetBlinkBrickTexture (true);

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
	}

	// Blink module
	// lever_small_body 
	// lever_small_base 
	void SetBlinkBrickTexture(bool isEnable) {
		// Walks every child of the gallery's Grid and enables its collider in both modes. With
		// isEnable true, an entry blinks only when its BucketItem's ModelFileName equals
		// "4592.dat" or "4593.dat" exactly (case-sensitive), and an entry with no BucketItem stops
		// blinking. With false, every entry stops blinking.
		for (int i = 0; i < GalleryPanel.current.transform.Find ("Grid").childCount; i++) {
			BrickTexture tex = GalleryPanel.current.transform.Find ("Grid").GetChild (i).GetComponent<BrickTexture> ();
			tex.GetComponent<BoxCollider> ().enabled = true;
			
			if (isEnable) {
				if (tex.BucketItem != null) {
					tex.IsBlinking = tex.BucketItem.ModelFileName.Equals ("4592.dat") || GalleryPanel.current.transform.Find ("Grid").GetChild (i).GetComponent<BrickTexture> ().BucketItem.ModelFileName.Equals ("4593.dat");
				} else {
					tex.IsBlinking = false;
				}
			} else {
				tex.IsBlinking = false;
			}
		}
	}

	/// <summary>
	/// Reapplies the flags after each gallery update, so entries shown after the initial search get
	/// the same treatment.
	/// </summary>
	void OnHandleGalleryPanelUpdated() {
		SetBlinkBrickTexture (true);
	}

	public void RestoreConfig() {
		GalleryPanel.current.onGalleryPanelUpdated -= OnHandleGalleryPanelUpdated;

		SetBlinkBrickTexture (false);

		// The empty search runs after the unsubscribe, so any gallery update it causes does not
		// turn blinking back on.
		SearchBox.Current.Search ("");
	}
}
