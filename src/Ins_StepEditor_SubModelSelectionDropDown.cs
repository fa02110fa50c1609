/*
 * Tracks which model the step editor shows and labels this dropdown with it. Before a model switch
 * it records the current step. After the switch it pushes a SubModelInfo holding that step, with
 * the previous info as parent, forming a chain back toward the main model (SubModels[0]).
 * ReturnToParent walks that chain one level up, restoring the parent model and the step that was
 * left. Menu choices pick the model by the item's text.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ins_StepEditor_SubModelSelectionDropDown : MonoBehaviour {
    public static Ins_StepEditor_SubModelSelectionDropDown Current = null;
    public SubModelInfo m_CurrentSubModelInfo = null;
    LDrawStep prevStep;

    /// <summary>
    /// At the first level, or with no chain, it goes to the main model and the saved step and drops
    /// the chain; deeper, it pops one level. In the deeper case the info is replaced before
    /// ActiveModel changes, so if the change handler runs, it finds matching models and pushes
    /// nothing.
    /// </summary>
    public void ReturnToParent()
    {
        LDrawStep previousParentStep = null;
        if (m_CurrentSubModelInfo == null || m_CurrentSubModelInfo.parentModelInfo == null)
        {
            if (m_CurrentSubModelInfo != null)
            {
                previousParentStep = m_CurrentSubModelInfo.parentStep;
            }
            Ins_StepEditor.Current.ActiveModel = BelleMex.Instance.LoadedFile.SubModels[0];
            Ins_StepEditor.Current.CurrentStep = previousParentStep;
            m_CurrentSubModelInfo = null;
        }
        else
        {
            previousParentStep = m_CurrentSubModelInfo.parentStep;
            LDrawModel nextModel = m_CurrentSubModelInfo.parentModelInfo.model;
            m_CurrentSubModelInfo = m_CurrentSubModelInfo.parentModelInfo;
            Ins_StepEditor.Current.ActiveModel = nextModel;
            Ins_StepEditor.Current.CurrentStep = previousParentStep;
        }
        // The restored step becomes the step recorded as left behind by the next switch.
        prevStep = Ins_StepEditor.Current.CurrentStep;
    }

    /// <summary>
    /// Item data, when present, becomes the current info before the switch. "Main Model" selects
    /// SubModels[0]; any other text is matched against file names from index 1 on, and with no
    /// match the model stays.
    /// </summary>
    private void OnSelectMenuItem(SBMenuItem item)
    {
        if (item.mData != null)
        {
            m_CurrentSubModelInfo = item.mData as SubModelInfo;
        }
        if (item.OriginalText.Equals("Main Model"))
        {
            Ins_StepEditor.Current.ActiveModel = BelleMex.Instance.LoadedFile.SubModels[0];
        }
        else
        {
            for (int i = 1; i < BelleMex.Instance.LoadedFile.SubModels.Count; i++)
            {
                LDrawModel subModel = BelleMex.Instance.LoadedFile.SubModels[i];
                if (subModel.FileName.Equals(item.OriginalText))
                {
                    Ins_StepEditor.Current.ActiveModel = BelleMex.Instance.LoadedFile.SubModels[i];
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Falls back to the main model when none is active, then updates the label. A switch away from
    /// the main model with no chain starts one with no parent, a switch to a model other than the
    /// current info's pushes a level, and a switch to the same model changes nothing.
    /// </summary>
    void OnHandleActiveModelChanged()
    {
        if (Ins_StepEditor.Current.ActiveModel == null)
        {
            Ins_StepEditor.Current.ActiveModel = BelleMex.Instance.LoadedFile.SubModels[0];
        }

        if (Ins_StepEditor.Current.ActiveModel == BelleMex.Instance.LoadedFile.SubModels[0])
        {
            this.transform.Find("name").GetComponent<UILabel>().text = "Main Model";
        }
        else
        {
            this.transform.Find("name").GetComponent<UILabel>().text = Ins_StepEditor.Current.ActiveModel.FileName;
        }

        if (m_CurrentSubModelInfo == null)
        {
            if (Ins_StepEditor.Current.ActiveModel != BelleMex.Instance.LoadedFile.SubModels[0])
            {
                m_CurrentSubModelInfo = new SubModelInfo(null, prevStep, Ins_StepEditor.Current.ActiveModel, 0);
            }
        }
        else if (m_CurrentSubModelInfo.model != Ins_StepEditor.Current.ActiveModel)
        {
            m_CurrentSubModelInfo = new SubModelInfo(m_CurrentSubModelInfo, prevStep, Ins_StepEditor.Current.ActiveModel, 0);
        }
    }

    /// <summary>
    /// Runs before a switch, so prevStep holds the step being left.
    /// </summary>
    void OnHandlePreActiveModelChanged()
    {
        prevStep = Ins_StepEditor.Current.CurrentStep;
    }
    // Use this for initialization
    void Start () {
        // Registers as the shared instance and subscribes to menu selection and to both
        // model-change events.
        Current = this;
        GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItem;
        EventDelegate.Add(Ins_StepEditor.onActiveModelChanged, OnHandleActiveModelChanged);
        EventDelegate.Add(Ins_StepEditor.onPreActiveModelChanged, OnHandlePreActiveModelChanged);
    }

    void OnDestroy()
    {
        EventDelegate.Remove(Ins_StepEditor.onActiveModelChanged, OnHandleActiveModelChanged);
        EventDelegate.Remove(Ins_StepEditor.onPreActiveModelChanged, OnHandlePreActiveModelChanged);
        Current = null;
    }
}
