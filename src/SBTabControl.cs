using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A row of tab buttons with one content object per tab: the active tab's button stays checked
/// and only its content is shown. A click on a tab button activates it and calls onActived.
/// </summary>
[AddComponentMenu("SB/Tab Control")]
public class SBTabControl : MonoBehaviour
{
	public delegate void IntDelegate(int index);

	/// <summary>
	/// Called with the tab index when a tab is activated by a click or by SetActiveTab with invokeEvent.
	/// </summary>
	public IntDelegate onActived;

	public List<SBButton> m_tabButtonList = new List<SBButton>();
	/// <summary>
	/// Content of each tab, by index; a tab may have none.
	/// </summary>
	public List<GameObject> m_ContentList = new List<GameObject>();

	int mActivedTabIndex = -1;
	bool mIsInitialized = false;

	public int ActivedTabIndex
	{
		get { return mActivedTabIndex < 0 ? 0 : mActivedTabIndex; }
	}

	void Start()
	{
		Init();
		if (mActivedTabIndex < 0)
		{
			SetActiveTab(0, false);
		}
	}

	void Init()
	{
		if (mIsInitialized)
		{
			return;
		}
		mIsInitialized = true;

		for (int i = 0; i < m_tabButtonList.Count; ++i)
		{
			int index = i;
			if (m_tabButtonList[i] != null)
			{
				EventDelegate.Add(m_tabButtonList[i].onClick, delegate() { SetActiveTab(index, true); });
			}
		}
	}

	/// <summary>
	/// Shows tab index; invokeEvent calls onActived as a click would.
	/// </summary>
	public void SetActiveTab(int index, bool invokeEvent = true)
	{
		Init();
		mActivedTabIndex = index;

		for (int i = 0; i < m_tabButtonList.Count; ++i)
		{
			if (m_tabButtonList[i] != null)
			{
				m_tabButtonList[i].IsChecked = (i == index);
			}
		}
		for (int i = 0; i < m_ContentList.Count; ++i)
		{
			if (m_ContentList[i] != null)
			{
				m_ContentList[i].SetActive(i == index);
			}
		}

		if (invokeEvent && onActived != null)
		{
			onActived(index);
		}
	}
}
