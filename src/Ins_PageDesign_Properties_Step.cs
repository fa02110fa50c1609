/*
 * Keeps a properties panel matched to the step currently selected in the page view. When the
 * selection changes, the handler moves the onDataChanged subscription from the old step data to
 * the new one and refreshes the panel. The refresh sets the step-view toggle button's checked
 * state, label, hover colour and shadow, then shows or hides the call-out conversion button and
 * lays out the child widgets again. Both button handlers forward requests to BelleMexWrapper and
 * rely on CurrentStepData having been set by that selection handler.
 */
using UnityEngine;
using System.Collections.Generic;


public class Ins_PageDesign_Properties_Step : MonoBehaviour
{
	//	Sibling or Child	==============================
	public List<UIWidget>	m_WidgetList_childWidgetList;
	public UIFlow			m_Flow;
	public UIScrollView		m_ScrollView;
	public SBButton			m_Button_ToggleStepViewSetting;
	public UILabel			m_Label_Button;
	public Color			m_Color_Hover_Normal;
	public Color			m_Color_Hover_Pressed;
	public GameObject		m_GameObject_Shadow;
	public UIWidget			m_Widget_ButtonArea;
	public SBButton			m_Button_ConvertCallOut;
	//	===============================================
	
	private Ins_StepItemData CurrentStepData { get; set; }
	
	//
	//	Unity Functions
	//==============================================================================================
	
	private void Start()
	{
		// Runs before any handler is registered so the panel reflects a step that was already
		// selected when the panel started; it returns without change if nothing is selected.
		HandleOnChangeCurrentStep();
		EventDelegate.Add(m_Button_ToggleStepViewSetting.onClick,
		                  () => {
			if (CurrentStepData == null) return;
			
			// A step still on its default camera info is sent its DefaultCameraControlInfo; any
			// other step is sent null. UpdateContents then redraws the button from whatever state
			// results.
			if (CurrentStepData.IsUseDefaultCameraControlInfo())
			{
				BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepViewCameraControlInfo(CurrentStepData, CurrentStepData.DefaultCameraControlInfo, true);
			}
			else
			{
				BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepViewCameraControlInfo(CurrentStepData, null, true);
			}
			
			// Redraws the button at once instead of waiting for onDataChanged, and calls
			// UpdateColor(false) after UpdateContents has swapped the hover colour.
			UpdateContents();
			m_Button_ToggleStepViewSetting.UpdateColor(false);
		});

		EventDelegate.Add(m_Button_ConvertCallOut.onClick,
		                  () => {
			BelleMexWrapper.Instance.Ins_PageDesign_ConvertSubModelStepsIntoCallOut(CurrentStepData, true);
		});
		
		//	Static event
		Ins_PageDesign_PageView.onChangedSelectingStep += HandleOnChangeCurrentStep;
	}
	
	private void OnDestroy()
	{
		Ins_PageDesign_PageView.onChangedSelectingStep -= HandleOnChangeCurrentStep;

		if (CurrentStepData != null)
		{
			CurrentStepData.onDataChanged -= UpdateContents;
		}
	}


	
	//
	//	Event Handler
	//==============================================================================================

	private void HandleOnChangeCurrentStep()
	{
		if (Ins_PageDesign_PageView.Current == null ||
		    Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
		{
			return;
		}
	
		Ins_PageDesign_StepItemMeta stepItem = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
		// The previous step must be unsubscribed before it is replaced, or an old step would keep
		// refreshing this panel.
		if (CurrentStepData != null)
		{
			CurrentStepData.onDataChanged -= UpdateContents;
		}
		// The cast yields null when the selected item's data is not an Ins_StepItemData;
		// UpdateContents then returns without changing the panel.
		CurrentStepData = stepItem.ContentsItemData as Ins_StepItemData;
		if (CurrentStepData != null)
		{
			CurrentStepData.onDataChanged += UpdateContents;
		}
	
		UpdateContents();
	}
	
	private void UpdateChildWidgetsLayout()
	{
		if (m_WidgetList_childWidgetList == null)
			return;
		
		Ins_PageDesign_StepItemMeta stepItem = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
		if (stepItem == null)
			return;

		LDrawStep step = stepItem.LDrawStep;
		LDrawModel model = step.ParentModel;

		// The conversion button is shown only for a user-level sub model that is not the first
		// entry of the loaded file's SubModels.
		if (model.IsUserLevelSubModel && model != BelleMex.Instance.LoadedFile.SubModels[0])
		{
			//	Sub model
			m_Button_ConvertCallOut.gameObject.SetActive(true);
			// The button area grows from 62 to 108 to make room for the second button, which is
			// why Reposition must follow.
			m_Widget_ButtonArea.height = 108;
		}
		else
		{
			//	Main model
			m_Button_ConvertCallOut.gameObject.SetActive(false);
			m_Widget_ButtonArea.height = 62;
		}

		Reposition();
	}

	private void Reposition()
	{
		// Lays out the children first, then resets the scroll view so its position is computed
		// against the new layout.
		m_Flow.Reposition();
		m_ScrollView.ResetPosition();
	}
	
	private void UpdateContents()
	{
		if (CurrentStepData == null)
			return;

		if (CurrentStepData.IsUseDefaultCameraControlInfo())
		{
			m_Button_ToggleStepViewSetting.IsChecked = false;
			m_Label_Button.text = "Change Step View";
			m_Button_ToggleStepViewSetting.hover = m_Color_Hover_Normal;
			m_GameObject_Shadow.SetActive(true);
		}
		else
		{
			m_Button_ToggleStepViewSetting.IsChecked = true;
			m_Label_Button.text = "Cancel Step View Change";
			m_Button_ToggleStepViewSetting.hover = m_Color_Hover_Pressed;
			m_GameObject_Shadow.SetActive(false);
		}

		UpdateChildWidgetsLayout();
	}
}
