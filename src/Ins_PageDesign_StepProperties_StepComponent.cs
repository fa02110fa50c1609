/*
 * Keeps the step properties panel in sync with whichever step item the page view has selected.
 * Selection changes from the page view rebind the panel to that step's data, tracking that step's
 * layout-change event, and every binding or layout change redraws the controls through
 * UpdateContents. Global step-layout style changes also trigger a redraw. Buttons never edit the
 * step data directly: each builds a full visibility triple and hands it to BelleMexWrapper, and
 * the redraw follows from the resulting change events.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Properties panel for the selected build step. It mirrors the step's three visibility flags onto
/// tab controls and sends every change through BelleMexWrapper rather than setting the flags itself.
/// </summary>
public class Ins_PageDesign_StepProperties_StepComponent : MonoBehaviour
{

	public SBButton m_Button_Revert;
	public SBButton m_Button_UpdateGlobal;
	public SBButton m_Button_StepNumberVisible_On;
	public SBButton m_Button_StepNumberVisible_Off;
	public SBTabControl m_TabControl_StepNumberVisible;
	public SBButton m_Button_StepNumberConfig;
	public SBButton m_Button_PartsListVisible_On;
	public SBButton m_Button_PartsListVisible_Off;
	public SBTabControl m_TabControl_PartsListVisible;
	public SBButton m_Button_PartsListConfig;
	public SBButton m_Button_SubModelVisible_On;
	public SBButton m_Button_SubModelVisible_Off;
	public SBTabControl m_TabControl_SubModelVisible;
	public SBButton m_Button_SubModelConfig;
	public GameObject m_GameObject_Submodel;

	/// <summary>
	/// The step currently shown; null until a step preview has been selected, and UpdateContents
	/// does nothing while it is null.
	/// </summary>
	Ins_StepItemData CurrentStepItemData
	{
		set; get;
	}

	void Start()
	{
		// Binds to the current selection before wiring events; on the first enable OnEnable runs
		// before Start, so its UpdateContents returns early on a null step.
		HandleOnChangeSelectingComponent();
		initEventHandler();
	}

	void OnEnable()
	{
		UpdateContents();
	}
	
	void initEventHandler()
	{
		Ins_PageDesign_PageView.onChangedSelectingComponent += HandleOnChangeSelectingComponent;
		EventDelegate.Add(Ins_StyleData.onChangedStepLayout, UpdateContents);

		// Revert passes true as its second argument along with the step's current three flags,
		// while every visibility button below passes false there.
		EventDelegate.Add(m_Button_Revert.onClick, () =>
		{
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponenetVisibility(CurrentStepItemData, true, CurrentStepItemData.IsShowStepNumber, CurrentStepItemData.IsShow_PartList, CurrentStepItemData.IsShowSubmodelPreview,true);
		});

		EventDelegate.Add(m_Button_UpdateGlobal.onClick, () =>
		{
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Step_Components(Ins_InsData.Current.StyleData, CurrentStepItemData, CurrentStepItemData.IsShowStepNumber, CurrentStepItemData.IsShow_PartList, CurrentStepItemData.IsShowSubmodelPreview, true);
		});

		// Each visibility button copies the other two current flags unchanged and supplies a fixed
		// value only for its own flag, so one click never alters the other components.
		EventDelegate.Add(m_Button_StepNumberVisible_On.onClick, () =>
		{
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponenetVisibility(CurrentStepItemData, false, false, CurrentStepItemData.IsShow_PartList, CurrentStepItemData.IsShowSubmodelPreview, true);
		});

		EventDelegate.Add(m_Button_StepNumberVisible_Off.onClick, () =>
		{
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponenetVisibility(CurrentStepItemData, false, true, CurrentStepItemData.IsShow_PartList, CurrentStepItemData.IsShowSubmodelPreview, true);
		});

		// Config buttons only switch the page view's selected component; editing happens in
		// whichever panel handles that selection.
		EventDelegate.Add(m_Button_StepNumberConfig.onClick, () =>
		{
			Ins_PageDesign_PageView.Current.SetSelectedComponent(Ins_PageDesign_PageView.SelectingComponentT.StepNumber);
		});

		EventDelegate.Add(m_Button_PartsListVisible_On.onClick, () =>
		{
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponenetVisibility(CurrentStepItemData, false, CurrentStepItemData.IsShowStepNumber, false, CurrentStepItemData.IsShowSubmodelPreview, true);
		});

		EventDelegate.Add(m_Button_PartsListVisible_Off.onClick, () =>
		{
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponenetVisibility(CurrentStepItemData, false, CurrentStepItemData.IsShowStepNumber, true, CurrentStepItemData.IsShowSubmodelPreview, true);
		});

		EventDelegate.Add(m_Button_PartsListConfig.onClick, () =>
		{
			Ins_PageDesign_PageView.Current.SetSelectedComponent(Ins_PageDesign_PageView.SelectingComponentT.PartList);
		});



		//SubModel
		EventDelegate.Add(m_Button_SubModelVisible_On.onClick, () =>
		{
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponenetVisibility(CurrentStepItemData, false, CurrentStepItemData.IsShowStepNumber, CurrentStepItemData.IsShow_PartList, false, true);
		});

		EventDelegate.Add(m_Button_SubModelVisible_Off.onClick, () =>
		{
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponenetVisibility(CurrentStepItemData, false, CurrentStepItemData.IsShowStepNumber, CurrentStepItemData.IsShow_PartList, true, true);
		});

		EventDelegate.Add(m_Button_SubModelConfig.onClick, () =>
		{
			Ins_PageDesign_PageView.Current.SetSelectedComponent(Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview);
		});
	}

	void OnDestroy()
	{
		Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleOnChangeSelectingComponent;
		EventDelegate.Remove(Ins_StyleData.onChangedStepLayout, UpdateContents);

		// The step's own event was subscribed separately in HandleOnChangeSelectingComponent, so
		// it is detached here too.
		if (CurrentStepItemData != null)
		{
			CurrentStepItemData.onStepLayoutChanged -= UpdateContents;
		}
	}

	void UpdateContents()
	{
		if(CurrentStepItemData == null)
		{
			return;
		}

		// Revert and update-global only make sense when the step has overridden the global style,
		// so they are enabled only then.
		if (CurrentStepItemData.IsStepComponentsUseGlobalStyle == false)
		{
			m_Button_Revert.isEnabled = true;
			m_Button_UpdateGlobal.isEnabled = true;
		}
		else
		{
			m_Button_Revert.isEnabled = false;
			m_Button_UpdateGlobal.isEnabled = false;
		}

		if (CurrentStepItemData.IsShowStepNumber)
		{
			// Tab 0 means shown and tab 1 hidden, and the config button is usable only while the
			// component is shown.
			m_TabControl_StepNumberVisible.SetActiveTab(0, true);
			m_Button_StepNumberConfig.isEnabled = true;
		}
		else
		{
			m_TabControl_StepNumberVisible.SetActiveTab(1, true);
			m_Button_StepNumberConfig.isEnabled = false;
		}

		if (CurrentStepItemData.IsShow_PartList)
		{
			m_TabControl_PartsListVisible.SetActiveTab(0, true);
			m_Button_PartsListConfig.isEnabled = true;
		}
		else
		{
			m_TabControl_PartsListVisible.SetActiveTab(1, true);
			m_Button_PartsListConfig.isEnabled = false;
		}
		//SUbmodel
		if (CurrentStepItemData.IsShowSubmodelPreview)
		{
			m_TabControl_SubModelVisible.SetActiveTab(0, true);
			m_Button_SubModelConfig.isEnabled = true;
		}
		else
		{
			m_TabControl_SubModelVisible.SetActiveTab(1, true);
			m_Button_SubModelConfig.isEnabled = false;
		}

		// The submodel section is hidden when no step is selected or the step's parent model is
		// the first entry of the loaded file's SubModels list.
		if(Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null || Ins_PageDesign_PageView.Current.SelectingStepItemMeta.LDrawStep.ParentModel == BelleMex.Instance.LoadedFile.SubModels[0])
		{
			m_GameObject_Submodel.SetActive(false);
		}
		else
		{
			m_GameObject_Submodel.SetActive(true);
		}
	}

	void HandleOnChangeSelectingComponent()
	{
		if(CurrentStepItemData != null)
		{
			// Detach from the previous step first so a step that is no longer shown cannot redraw
			// this panel.
			CurrentStepItemData.onStepLayoutChanged -= UpdateContents;
		}

		if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
		{
			return;
		}
		// Only a step preview selection rebinds the panel; any other component type leaves the
		// previous step bound but detached from its event.
		if(Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.StepPrview)
		{
			return;
		}

		Ins_PageDesign_StepItemMeta stepMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;

		if(stepMeta == null)
		{
			return;
		}

		if(stepMeta.ContentsItemData != null)
		{
			// If the contents are not an Ins_StepItemData the cast yields null and the panel goes
			// blank; if ContentsItemData is null the previous step is kept and re-subscribed
			// below.
			CurrentStepItemData = stepMeta.ContentsItemData as Ins_StepItemData;
		}

		if (CurrentStepItemData != null)
		{
			CurrentStepItemData.onStepLayoutChanged += UpdateContents;
		}

		UpdateContents();
	}
}
