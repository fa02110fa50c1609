/*
 * Switches the instruction editor between step editing and page design by showing one panel and
 * hiding the other. Setting Mode records the previous mode, updates the panels, clears undo
 * history and runs the onModeChanged delegates, in that order. Start registers this object as
 * Current, hooks model-open completion, and turns the outline-edge preference off after saving it;
 * OnDestroy restores it.
 */
using UnityEngine;
using System.Collections.Generic;

public class InstructionModeUIManager : MonoBehaviour {
	public enum ModeT
	{
		StandBy = 0,
		StepEditor,
		PageDesign
	};

	public static InstructionModeUIManager Current = null;

	private ModeT m_Mode = ModeT.StepEditor;
	private bool m_IsUsingGhostModeInBuildingSteps = true;

	public static List<EventDelegate> onModeChanged = new List<EventDelegate>();

	public bool UseGhostModeInBuildingSteps
	{
		get
		{
			return m_IsUsingGhostModeInBuildingSteps;
		}
		set
		{
			m_IsUsingGhostModeInBuildingSteps = value;
		}
	}

	public ModeT PrevMode
	{
		get;
		set;
	}

	public ModeT Mode
	{
		set
		{
			// Assigning the current mode again does nothing, so listeners fire only on a real
			// change and undo history is kept.
			if (m_Mode != value)
			{
				PrevMode = m_Mode;
				m_Mode = value;
				UpdatePanels();
				UndoRedoManager.Instance.clear();

				EventDelegate.Execute(onModeChanged);
			}
		}
		get
		{
			return m_Mode;
		}
	}

	private void UpdatePanels()
	{
		switch (m_Mode)
		{
		case ModeT.StepEditor:
			StepEdit.SetActive(true);
			PageDesign.SetActive(false);
			break;
		case ModeT.PageDesign:
			StepEdit.SetActive(false);
			PageDesign.SetActive(true);
			if (Ins_PageDesign_PageCardList.Current != null)
			{
				Ins_PageDesign_PageCardList.Current.SetIsNeedRebuildAll(false);
			}
			break;
		// StandBy leaves both panels as they are.
		default:
			break;
		}
	}

	void HandleOnActiveModelChanged()
	{
		Ins_StepEditor.Current.ActiveModel = BelleMex.Instance.LoadedFile.ActiveModel;
		// Resets page design to its first tab only while that panel is shown.
		if (PageDesign.activeSelf)
		{
			PageDesignTabControl.SetActiveTab(0, true);
		}
	}

	void Start()
	{
		Current = this;
		UpdatePanels();
		BelleMex.Instance.onCompleteOpenModel += HandleOnActiveModelChanged;
        m_useOutlineEdgeOnBuildMode = Preferences.Instance.Appearance.OutlineEdge;
        Preferences.Instance.Appearance.OutlineEdge = false;

        this.StepEdit.SetActive(true);
        this.PageDesign.SetActive(false);
	}

	void OnDestroy()
	{
		BelleMex.Instance.onCompleteOpenModel -= HandleOnActiveModelChanged;
		Preferences.Instance.Appearance.OutlineEdge = m_useOutlineEdgeOnBuildMode;
	}

	
	public GameObject StepEdit;
	public GameObject PageDesign;
	public SBTabControl PageDesignTabControl;

	public bool m_useOutlineEdgeOnBuildMode;
}
