/*
 * Sets up the hinge tutorial step. ConfigureInitialState stages eleven parts, including two lever
 * bases and two lever sticks. It enables the viewports, keyboard, search box, color indicator and
 * hinge toolbar button, puts a blinking highlight on that button and blocks the rest of the UI.
 * Clearing the selection or confirming a rotation runs OnHandleSelectionStateChanged, which tests
 * the staged parts with the static checkMission. That test requires the earlier color-change
 * condition to still hold and at least one lever stick to be tilted from the plate's up axis. On
 * success the completion flag is set and RestoreConfig switches the tool mode back to Select,
 * drops both subscriptions and removes the highlight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial_Hinge {
	public delegate bool BoolDelegate ();

	public BoolDelegate onComplete = null;

	private bool m_isCompleted = false;

	public Tutorial_Hinge () {
		ConfigureInitialState ();
	}

	public bool CheckMissionIsCompleted() {

		return this.m_isCompleted;
	}

	/// <summary>
	/// References to the staged parts; checkMission reads their transforms after the user has moved
	/// them.
	/// </summary>
	private LDrawPart m_1x2Brick_1 = null;
	private LDrawPart m_1x2Brick_2 = null;
	private LDrawPart m_2x3Plate = null;
	private LDrawPart m_inverted2x2Brick = null;
	private LDrawPart m_1x3Slope_1 = null;
	private LDrawPart m_1x3Slope_2 = null;
	private LDrawPart m_3x2Slope = null;
	private LDrawPart m_lever_Base_1 = null;
	private LDrawPart m_lever_Base_2 = null;
	private LDrawPart m_lever_Stick_1 = null;
	private LDrawPart m_lever_Stick_2 = null;

	public void ConfigureInitialState() {
		foreach(Viewport viewport in ViewportsManager.Instance.ViewportList) {
			viewport.ViewportBrickControl.IgnoreEvent = false;
		}

		KeyboardShortCutManager.current.IgnoreEvent = false;
		SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = true;
		SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = true;
		CP_ColorIndicator.Current.GetComponent<BoxCollider>().enabled = true;

		// Both events route to the same handler, and RestoreConfig removes both using the same
		// method references.
		EventDelegate.Add(SelectionManager.Instance.onCleared, OnHandleSelectionStateChanged);
		RotationTool.onConfirmed += this.OnHandleSelectionStateChanged;
		
		ToolBar_Hinge.Current.GetComponent<BoxCollider>().enabled = true;
		// Kept so RestoreConfig can destroy it.
		m_blinkSprite = Tutorial_BlinkSprite.Instantiate(ToolBar_Hinge.Current.GetComponent<UIWidget>());
		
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
		// Unlike the other bricks, which get 15, this slope is staged with color code 4, and the
		// lever parts below get 0.
		part.ColorCode = 4;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-30, -56, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);

		// Each base and its stick share one translation and no rotation, so they start stacked at
		// the same spot: one pair at z = -10 and one at z = 10.
		m_lever_Base_1 = part = new LDrawPart("4592.dat");
		part.ColorCode = 0;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-90, -64, -10), Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);

		m_lever_Base_2 = part = new LDrawPart("4592.dat");
		part.ColorCode = 0;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-90, -64, 10), Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);

		m_lever_Stick_1 = part = new LDrawPart("4593.dat");
		part.ColorCode = 0;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-90, -64, -10), Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);

		m_lever_Stick_2 = part = new LDrawPart("4593.dat");
		part.ColorCode = 0;
		part.TransformMatrix = Matrix4x4.TRS (new Vector3(-90, -64, 10), Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);

		// Disable UI
		Tutorial_EventGuard.BlockToolBarWOHinge();
		Tutorial_EventGuard.BlockTabBar();
		Tutorial_EventGuard.BlockStatusBar();
		Tutorial_EventGuard.BlockRightPanel();
		Tutorial_EventGuard.BlockBottomPanel();
		Tutorial_EventGuard.BlockMenubarForWindow();
	}

	/// <summary>
	/// Static and reads only the parts passed in and their transforms.
	/// </summary>
	public static bool checkMission(LDrawPart m_1x2Brick_1,
	                                LDrawPart m_1x2Brick_2,
	                                LDrawPart m_2x3Plate,
	                                LDrawPart m_inverted2x2Brick,
	                                LDrawPart m_1x3Slope_1,
	                                LDrawPart m_1x3Slope_2,
	                                LDrawPart m_3x2Slope,
	                                LDrawPart m_lever_Base_1,
	                                LDrawPart m_lever_Base_2,
	                                LDrawPart m_lever_Stick_1,
	                                LDrawPart m_lever_Stick_2) {

		// Check same mission
		if (!Tutorial_ChangeColors_Shell.checkMission(m_1x2Brick_1,
			m_1x2Brick_2,
			m_2x3Plate,
			m_inverted2x2Brick,
			m_1x3Slope_1,
			m_1x3Slope_2,
			m_3x2Slope,
			m_lever_Base_1,
			m_lever_Base_2,
			m_lever_Stick_1,
			m_lever_Stick_2)) {

			// Fails as soon as the previous step's condition no longer holds, so undoing that work
			// also blocks this step.
			return false;
		}

		// Check stick not vertical
		if (Vertex.FastApproximately (Vector3.Dot (m_lever_Stick_1.TransformMatrix.MultiplyVector (Vector3.up), m_2x3Plate.TransformMatrix.MultiplyVector (Vector3.up)), 1, 0.001f)) {
			if (Vertex.FastApproximately (Vector3.Dot (m_lever_Stick_2.TransformMatrix.MultiplyVector (Vector3.up), m_2x3Plate.TransformMatrix.MultiplyVector (Vector3.up)), 1, 0.001f)) {
				return false;
			}
		}

		return true;
	}
	
	/// <summary>
	/// Events that arrive while a brick is still being dragged are ignored; the check runs when the
	/// selection clears or a rotation is confirmed.
	/// </summary>
	private void OnHandleSelectionStateChanged() {
		if (SelectionManager.Instance.IsOnDraggingBrick) {
			return;
		}
		
		// Check if mission is completed.
		if (!Tutorial_Hinge.checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope, m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2)) {
			return;
		}

		// Complete
		this.m_isCompleted = true;

		// Called here so that later selection or rotation events no longer re-run the check.
		this.RestoreConfig();
	}

	Tutorial_BlinkSprite m_blinkSprite = null;

	public void RestoreConfig() {
		// Resets the tool mode to Select whether or not the mission was completed.
		Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;

		EventDelegate.Remove(SelectionManager.Instance.onCleared, OnHandleSelectionStateChanged);
		RotationTool.onConfirmed -= this.OnHandleSelectionStateChanged;

		if (m_blinkSprite != null) {
			GameObject.Destroy(m_blinkSprite.gameObject);
		}
	}
}
