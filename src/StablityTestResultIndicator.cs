/*
 * Shows a panel that sums up the result of a stability simulation run by StablitySimulator. On
 * each simulator change it hides any ADP filter result, shows itself only while a simulation is
 * on, and refreshes the tab and counts. Picking another tab runs that test, and Close ends the
 * simulation. Anchors are refreshed once on the first Update and again whenever the right panel is
 * resized.
 */
using UnityEngine;

public class StablityTestResultIndicator : MonoBehaviour
{
	public UIWidget m_Widget_MainWidget;

	public UILabel m_Label_ClutchPowerInfo;

	public UILabel m_Label_ClutchPowerWarnings;

	public UILabel m_Label_ClutchPowerCautions;

	public UILabel m_Label_StablityInfo;

	public UILabel m_Label_DetachedSections;

	public SBTabControl m_TabControl;

	public SBButton m_Button_Close;

	private bool m_isNeedUpdateAnchor = true;

	private void initEventHandler()
	{
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize += UpdateAnchors;
		StablitySimulator.onChanged += UpdateTestInfo;
		m_TabControl.onActived += handleActiveTabChanged;
		EventDelegate.Add(m_Button_Close.onClick, HandleClickClose);
	}

	private void OnDestroy()
	{
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= UpdateAnchors;
		StablitySimulator.onChanged -= UpdateTestInfo;
	}

	private void Awake()
	{
		// Starts hidden; UpdateTestInfo, hooked next, shows it when a simulation is on.
		base.gameObject.SetActive(value: false);
		initEventHandler();
	}

	private void Update()
	{
		if (m_isNeedUpdateAnchor)
		{
			UpdateAnchors();
		}
	}

	private void handleActiveTabChanged(int index)
	{
		// Reruns only for a different test, so selecting the current tab again does nothing.
		if (StablitySimulator.Instance.LastTestIndex != index)
		{
			StablitySimulator.Instance.SimulateStablity(index);
		}
	}

	private void UpdateTestInfo()
	{
		if (ADPFilterResultInfo.Current != null)
		{
			ADPFilterResultInfo.Current.Hide();
		}
		base.gameObject.SetActive(StablitySimulator.Instance.IsSimulationOn);
		if (StablitySimulator.Instance.IsSimulationOn)
		{
			// Passing invokeEvent as false stops this sync from calling handleActiveTabChanged and
			// starting another run.
			m_TabControl.SetActiveTab(StablitySimulator.Instance.LastTestIndex, invokeEvent: false);
			// Example: 3 issues reads "3 clutch power issues".
			m_Label_ClutchPowerInfo.text = StablitySimulator.Instance.NumOfClutchPowerIssues + " clutch power issues";
			m_Label_ClutchPowerWarnings.text = StablitySimulator.Instance.NumOfClutchPowerWarnings + " warnings";
			m_Label_ClutchPowerCautions.text = StablitySimulator.Instance.NumOfClutchPowerCautions + " cautions";
			m_Label_StablityInfo.text = StablitySimulator.Instance.NumOfStablityIssues + " stability issues";
			m_Label_DetachedSections.text = StablitySimulator.Instance.NumOfDetachedSections + " detached sections";
		}
	}

	private void HandleClickClose()
	{
		StablitySimulator.Instance.TerminateSimulation();
	}

	private void UpdateAnchors()
	{
		m_Widget_MainWidget.UpdateAnchors();
		m_isNeedUpdateAnchor = false;
	}
}
