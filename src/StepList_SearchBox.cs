using UnityEngine;

/// <summary>
/// Search field of the step list (on the UIInput). The text typed (trimmed) is the list's filter
/// keyword; the list listens to onChanged.
/// </summary>
public class StepList_SearchBox : MonoBehaviour
{
	public delegate void VoidDelegate();
	public static VoidDelegate onChanged;

	private static string s_searchKeyword = string.Empty;

	private UIInput m_Input;

	public static string SearchKeyword
	{
		get { return s_searchKeyword; }
		set
		{
			string keyword = (value == null) ? string.Empty : value.Trim();
			// Listeners run only on a real change.
			if (s_searchKeyword != keyword)
			{
				s_searchKeyword = keyword;
				if (onChanged != null)
				{
					onChanged();
				}
			}
		}
	}

	private void OnChangeInput()
	{
		SearchKeyword = m_Input.value;
	}

	private void Start()
	{
		m_Input = GetComponent<UIInput>();
		EventDelegate.Add(m_Input.onChange, OnChangeInput);
	}

	/// <summary>
	/// A closed list leaves no filter behind for the next one.
	/// </summary>
	private void OnDestroy()
	{
		SearchKeyword = string.Empty;
	}
}
