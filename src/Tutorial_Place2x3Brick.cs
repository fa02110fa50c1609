/*
 * Sets up a placement step. The constructor stages a brick apart from a plate and enables viewport
 * and keyboard input. Each time SelectionManager reports a change in dragging state, the static
 * checkMission tests whether the brick now sits at the required spot on the plate with the
 * required orientation. On success the completion flag is set and RestoreConfig unsubscribes the
 * handler.
 */
using UnityEngine;

public class Tutorial_Place2x3Brick {
	public delegate bool BoolDelegate ();
	
	public BoolDelegate onComplete = null;

	private bool isCompleted = false;

	public Tutorial_Place2x3Brick () {
		ConfigureInitialState ();
	}

	public bool CheckMissionIsCompleted() {
		
		return this.isCompleted;
	}

	private LDrawPart m_brick1x2 = null;
	private LDrawPart m_plate2x3 = null;
	
	public void ConfigureInitialState() {
		LDrawPart part = null;
		m_brick1x2 = part = new LDrawPart("3004.dat");
		part.ColorCode = 15;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(10, -24, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		m_plate2x3 = part = new LDrawPart("3021.dat");
		part.ColorCode = 15;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-50, -8, 0), Quaternion.identity, Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		foreach(Viewport viewport in ViewportsManager.Instance.ViewportList) {
			viewport.ViewportBrickControl.IgnoreEvent = false;
		}
		
		KeyboardShortCutManager.current.IgnoreEvent = false;

		SelectionManager.Instance.onPostChangeDraggingState += OnHandleDraggingStateChanged;
	}
	
	/// <summary>
	/// Tests in order: no brick is being dragged; the brick's position equals the plate's position
	/// plus (0, -24, 0) within 0.001; the brick's up axis is aligned with both world up and the
	/// plate's up; the brick's forward is not aligned with the plate's left but is aligned with its
	/// right. With the plate staged at (-50, -8, 0), the brick must reach (-50, -32, 0), so the
	/// staged brick at (10, -24, 0) fails the first position test.
	/// </summary>
	public static bool checkMission(LDrawPart m_1x2Brick, LDrawPart m_2x3Plate) {
		if (SelectionManager.Instance.IsOnDraggingBrick) {
			return false;
		}

		bool isCompleted = true;
		
		// Check 1x2 center
		Vector3 position = m_2x3Plate.Position + new Vector3(0, -24, 0);
		if (!Vertex.isEqual (position, m_1x2Brick.Position, 0.001f)) {
			isCompleted = false;
		}
		if (!isCompleted) {
			return false;
		}
		
		// Check vertical
		if (!Vertex.FastApproximately(Vector3.Dot(m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.up), Vector3.up), 1, 0.001f)) {
			isCompleted = false;
		}
		if (!isCompleted) {
			return false;
		}
		
		// Check same direction
		if (!Vertex.FastApproximately(Vector3.Dot(m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.up), m_2x3Plate.TransformMatrix.MultiplyVector(Vector3.up)), 1, 0.001f)) {
			isCompleted = false;
		}
		if (!isCompleted) {
			return false;
		}
		
		// Check different direction
		if (Vertex.FastApproximately(Vector3.Dot(m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.forward), m_2x3Plate.TransformMatrix.MultiplyVector(Vector3.left)), 1, 0.001f)) {
			isCompleted = false;
		}
		// The staged Y rotation of 90 maps the brick's forward (0, 0, 1) to (1, 0, 0), which
		// matches an unrotated plate's right, so keeping that rotation passes this test.
		if (!Vertex.FastApproximately(Vector3.Dot(m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.forward), m_2x3Plate.TransformMatrix.MultiplyVector(Vector3.right)), 1, 0.001f)) {
			isCompleted = false;
		}
		if (!isCompleted) {
			return false;
		}

		return true;
	}
	
	private void OnHandleDraggingStateChanged() {
		// Check if mission is completed.
		if (!checkMission(m_brick1x2, m_plate2x3)) {
			return;
		}

		// Complete
		this.isCompleted = true;
		
		// Unsubscribing here stops later drag-state changes from re-running the check.
		this.RestoreConfig();
	}
	
	public void RestoreConfig() {
		SelectionManager.Instance.onPostChangeDraggingState -= OnHandleDraggingStateChanged;
	}
}
