/*
 * Drives the step navigator: previous and next buttons, a step label and a description edit
 * button. Button handlers move the editor's current step one place within its parent model and
 * clear the selection. The editor's current-step event then relabels the step and enables or
 * disables the buttons at either end. Editing writes the description to the current step and marks
 * the loaded file as modified.
 */
using UnityEngine;

public class Ins_StepEditor_Navigator : MonoBehaviour 
{
    public SBButton m_PrevStep;
    public SBButton m_NextStep;
    public SBButton m_Edit;
    public UILabel m_prevLabel;
    public UILabel m_NextLabel;
    public UILabel m_StepLabel;

	//---------------------------------------------------------------------------------------------
    //-- LifeCycle Func
    //-- 
    //---------------------------------------------------------------------------------------------
    void Start()
    {
        EventDelegate.Add(m_Edit.onClick, HandleEdit);
        EventDelegate.Add(m_PrevStep.onClick, HandleGotoPrevStep);
        EventDelegate.Add(m_NextStep.onClick, HandleGotoNextStep);
        EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
    }
    void OnDestroy()
    {
        EventDelegate.Remove(m_Edit.onClick, HandleEdit);
        EventDelegate.Remove(m_PrevStep.onClick, HandleGotoPrevStep);
        EventDelegate.Remove(m_NextStep.onClick, HandleGotoNextStep);
        EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
    }	

    //---------------------------------------------------------------------------------------------
    //-- Private Funcs
    //-- 
    //---------------------------------------------------------------------------------------------
    void HandleEdit()
    {
        // Opens a text window pre-filled with the current description; the step is changed only
        // when the text is submitted.
        TextInputWindow.Instantiate("Description: ", "Step Desc.",
            Ins_StepEditor.Current.CurrentStep.Desc, 0).onSubmit += delegate(string text)
            {
                Ins_StepEditor.Current.CurrentStep.Desc = text;                
                BelleMex.Instance.LoadedFile.IsModified = true;
                HandleUpdateStepText();                
            };
    }
    /// <summary>
    /// At the first step nothing happens. Otherwise the step before becomes current and the
    /// selection is cleared.
    /// </summary>
    void HandleGotoPrevStep()
    {
        LDrawStep step = Ins_StepEditor.Current.CurrentStep;
        if (step != null)
        {
            int index = step.ParentModel.Steps.IndexOf(step);
                if (index == 0)
                {
                    return;
                }
                LDrawStep stepToModify = step.ParentModel.Steps[index - 1];
                Ins_StepEditor.Current.CurrentStep = stepToModify;
                SelectionManager.Instance.clearSelection();           
        }
    }
    /// <summary>
    /// At the last step nothing happens. Otherwise the step after becomes current and the selection
    /// is cleared.
    /// </summary>
    void HandleGotoNextStep()
    {
        LDrawStep step = Ins_StepEditor.Current.CurrentStep;
        if (step != null)
        {
            int index = step.ParentModel.Steps.IndexOf(step);
                if (index == step.ParentModel.Steps.Count - 1)
                {
                    return;
                }
                LDrawStep stepToModify = step.ParentModel.Steps[index + 1];
                Ins_StepEditor.Current.CurrentStep = stepToModify;
                SelectionManager.Instance.clearSelection();           
        }
    }

    /// <summary>
    /// Label is the 1-based index, plus ": " and the description when there is one, e.g. "Step 3:
    /// Attach wheels" or just "Step 3".
    /// </summary>
    void HandleUpdateStepText()
    {
        LDrawStep currentStep = Ins_StepEditor.Current.CurrentStep;
        int index = currentStep.ParentModel.Steps.IndexOf(currentStep);
        m_StepLabel.text = "Step " + (index + 1) + (string.IsNullOrEmpty(currentStep.Desc) ? string.Empty 
            : ": " +currentStep.Desc);
    }

    /// <summary>
    /// Both buttons are first reset to enabled, then disabled at the ends, so a model with a single
    /// step disables both. With no step, or a step with no parent model, only the label is cleared
    /// and the buttons keep their last state.
    /// </summary>
    void HandleCurrentStepChanged()
    {
        LDrawStep currentStep = Ins_StepEditor.Current.CurrentStep;     
        if (currentStep != null && currentStep.ParentModel != null)
        {
            int index = currentStep.ParentModel.Steps.IndexOf(currentStep);
            HandleUpdateStepText();
            m_PrevStep.SetState(SBButtonColor.State.Normal, false);
            m_NextStep.SetState(SBButtonColor.State.Normal, false);
            m_PrevStep.GetComponent<BoxCollider>().enabled = true;
            m_NextStep.GetComponent<BoxCollider>().enabled = true;
            m_prevLabel.alpha = 1;
            m_NextLabel.alpha = 1;
            if (index == 0)
            {
                m_PrevStep.SetState(SBButtonColor.State.Disabled, true);
                m_PrevStep.GetComponent<BoxCollider>().enabled = false;
                m_prevLabel.alpha = 0.5f;
            }
            if (index == currentStep.ParentModel.Steps.Count - 1)
            {
                m_NextStep.SetState(SBButtonColor.State.Disabled, true);
                m_NextStep.GetComponent<BoxCollider>().enabled = false;
                m_NextLabel.alpha = 0.5f;
            }
        }
        else
        {
            m_StepLabel.text = string.Empty;
        }  
    }
}
