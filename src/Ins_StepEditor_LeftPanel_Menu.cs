/*
 * Keeps the step editor's left menu in line with the active model: a "/ N Steps" count, an
 * editable current-step number and a new-step button. It listens to the editor's active-model and
 * current-step events, and to the active model's step-index event. prevActiveModel records which
 * model it is subscribed to, so the subscription moves on model change and is removed on destroy.
 * Typed step numbers are parsed, clamped and turned into the editor's current step.
 */
using System;
using UnityEngine;

public class Ins_StepEditor_LeftPanel_Menu : MonoBehaviour
{
    public UILabel m_UILabel_numOfSteps;
    public SBButton m_Button_newStep;
    public UIInput m_UIInput_currentStep;
    /// <summary>
    /// The model whose onStepIndexModified currently calls HandleStepIndexModified.
    /// </summary>
    LDrawModel prevActiveModel;

    //---------------------------------------------------------------------------------------------
    //-- LifeCycle Funcs
    //-- 
    //---------------------------------------------------------------------------------------------
    void Start()
    {
        // The loaded file's active model is set to the editor's model first, so the wrapper acts
        // on that model. With no current step an empty step is added. Otherwise the new step is
        // inserted right after the current one.
        EventDelegate.Add(m_Button_newStep.onClick, delegate()
        {
            if (Ins_StepEditor.Current.CurrentStep == null)
            {
                BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
                BelleMexWrapper.Instance.addEmptyStep();      
            }
            else
            {
                BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
                BelleMexWrapper.Instance.insertStep(BelleMex.Instance.LoadedFile.ActiveModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) + 1,
                    new LDrawStep(), true, true);
            }
        });	    

        EventDelegate.Add(Ins_StepEditor.onActiveModelChanged, HandleActiveModelChanged);
        EventDelegate.Add(m_UIInput_currentStep.onSubmit, HandleCurrentStepInputFieldChanged);
        EventDelegate.Add(m_UIInput_currentStep.onDeselected, HandleCurrentStepInputFieldChanged);
        EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
        // Runs once at start so the count, the number field and the subscription exist before any
        // event fires.
        HandleActiveModelChanged();
    }

    void OnDestroy()
    {
        EventDelegate.Remove(Ins_StepEditor.onActiveModelChanged, HandleActiveModelChanged);
        EventDelegate.Remove(m_UIInput_currentStep.onSubmit, HandleCurrentStepInputFieldChanged);
        EventDelegate.Remove(m_UIInput_currentStep.onDeselected, HandleCurrentStepInputFieldChanged);
        EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
        if (prevActiveModel != null)
        {
            EventDelegate.Remove(prevActiveModel.onStepIndexModified, HandleStepIndexModified);
        }
        prevActiveModel = null;
    }
    //---------------------------------------------------------------------------------------------
    //-- Callback Funcs
    //-- 
    //---------------------------------------------------------------------------------------------
    void HandleActiveModelChanged()
    {
        // Moves the step-index subscription from the old model to the new one. The count and
        // number are refreshed even when no model is loaded.
        if (BelleMex.Instance.LoadedFile != null && BelleMex.Instance.LoadedFile.ActiveModel != null)
        {
            if (prevActiveModel != null)
            {
                EventDelegate.Remove(prevActiveModel.onStepIndexModified, HandleStepIndexModified);
            }
            prevActiveModel = BelleMex.Instance.LoadedFile.ActiveModel;
            EventDelegate.Add(prevActiveModel.onStepIndexModified, HandleStepIndexModified);        
        }
        HandleStepIndexModified();
        HandleCurrentStepChanged();        
    }
    /// <summary>
    /// Shows the step count of the loaded file's active model, or "/ 0 Steps" when no file is
    /// loaded.
    /// </summary>
    void HandleStepIndexModified()
    {
        if (BelleMex.Instance.LoadedFile != null)
        {
            m_UILabel_numOfSteps.text = "/ " + BelleMex.Instance.LoadedFile.ActiveModel.Steps.Count + " Steps";
        }
        else
        {
            m_UILabel_numOfSteps.text = "/ 0 Steps";
        }
    }

    /// <summary>
    /// Shows the 1-based index of the current step, so no current step shows 1. Set with false, the
    /// field is filled without firing its own change events.
    /// </summary>
    void HandleCurrentStepChanged()
    {
        int currentStepNumber = 0;

        if (Ins_StepEditor.Current.CurrentStep != null)
        {
            currentStepNumber = Ins_StepEditor.Current.ActiveModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep);
        }
        m_UIInput_currentStep.Set(string.Empty + (currentStepNumber + 1), false);      
    }

    /// <summary>
    /// Runs on submit and on losing focus. Text that doesn't parse falls back to the current
    /// 1-based number. The result is clamped to 1 through the step count, so "0" selects step 1 and
    /// "99" with 12 steps selects step 12.
    /// </summary>
    void HandleCurrentStepInputFieldChanged()
    {
        int currentStepNumber = 0;

        if (!int.TryParse(m_UIInput_currentStep.value, out currentStepNumber))
        {
            currentStepNumber = Ins_StepEditor.Current.ActiveModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) + 1;
        }

        if (currentStepNumber < 1)
        {
            currentStepNumber = 1;
        }

        if (currentStepNumber > Ins_StepEditor.Current.ActiveModel.Steps.Count)
        {
            currentStepNumber = Ins_StepEditor.Current.ActiveModel.Steps.Count;
        }
        Ins_StepEditor.Current.CurrentStep = Ins_StepEditor.Current.ActiveModel.Steps[currentStepNumber - 1];      
    }
}
