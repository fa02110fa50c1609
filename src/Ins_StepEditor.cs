/*
 * Holds the step editor's active model and current step and broadcasts their changes through
 * static EventDelegate lists. Setting a step also switches to that step's model, and switching
 * models moves to the new model's first step when the current step belongs elsewhere, so the two
 * stay in line.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ins_StepEditor : MonoBehaviour
{
    public static List<EventDelegate> onCurrentStepChanged = new List<EventDelegate>();
    public static List<EventDelegate> onActiveModelChanged = new List<EventDelegate>();
    public static List<EventDelegate> onPreActiveModelChanged = new List<EventDelegate>();

    public static Ins_StepEditor Current;

    private LDrawModel m_ActiveModel = null;
    private LDrawStep m_CurrentStep = null;

    public LDrawModel ActiveModel
    {
        get
        {
            return m_ActiveModel;
        }

        set
        {
            // The loaded file's active model is written even when it is unchanged, before the
            // early return.
            BelleMex.Instance.LoadedFile.ActiveModel = value;

            if (m_ActiveModel == value)
            {
                return;
            }

            BelleMex.Instance.showAllBricks();

            // Pre-change listeners run while m_ActiveModel still holds the old model.
            EventDelegate.Execute(onPreActiveModelChanged);

            if (m_ActiveModel != value)
            {
                // m_ActiveModel is assigned before CurrentStep, so the CurrentStep setter's call
                // back into this setter returns early; a model with no steps fails at Steps[0].
                m_ActiveModel = value;
                if (CurrentStep == null || CurrentStep.ParentModel != value)
                {
                    CurrentStep = m_ActiveModel.Steps[0];
                }
                
                EventDelegate.Execute(onActiveModelChanged);
            }

        }
    }

    public LDrawStep CurrentStep
    {
        get
        {
            return m_CurrentStep;
        }

        set
        {
            if (m_CurrentStep == value)
            {
                return;
            }

            if (m_CurrentStep != null)
            {
                // The edit subscription moves with the current step, so only edits to the current
                // step fire onCurrentStepChanged again.
                m_CurrentStep.onChangedSubPrimitive -= HandleCurrentStepDataChanged;
            }

            m_CurrentStep = value;

            // Keeps the model in line with the step; if the model differs, onActiveModelChanged
            // fires before onCurrentStepChanged.
            ActiveModel = value.ParentModel;

            if (m_CurrentStep != null)
            {
                m_CurrentStep.onChangedSubPrimitive += HandleCurrentStepDataChanged;
            }

            NotifyCurrentStepChanged();
        }
    }

    private void HandleCurrentStepDataChanged(LDrawPrimitive p)
    {
        NotifyCurrentStepChanged();
    }

    public void NotifyCurrentStepChanged()
    {
        EventDelegate.Execute(onCurrentStepChanged);
    }

    void Awake()
    {
        Current = this;
    }

    // Use this for initialization
    void Start()
    {
        EventDelegate.Add(InstructionModeUIManager.onModeChanged, HandleInstructionModeChanged);
    }

    void OnDestroy()
    {
        EventDelegate.Remove(InstructionModeUIManager.onModeChanged, HandleInstructionModeChanged);
    }

    private void HandleInstructionModeChanged()
    {
        if (InstructionModeUIManager.Current.Mode != InstructionModeUIManager.ModeT.StepEditor)
        {
            return;
        }

        // Entering step editor mode with no active model opens the file's first submodel.
        if (ActiveModel == null)
        {
            ActiveModel = BelleMex.Instance.LoadedFile.SubModels[0];
        }
    }
}
