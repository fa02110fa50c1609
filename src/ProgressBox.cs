using UnityEngine;

/// <summary>
/// Modal progress dialog: a text, a bar with "current / total" and, when abortable, a Cancel
/// button. Only one is open at a time (current). Counts and text may be set from loader threads;
/// they are shown by Update. A box made with isShowImmediately false stays hidden for a moment, so
/// short work finishes without it ever appearing.
/// </summary>
public class ProgressBox : MonoBehaviour
{
	public delegate void VoidDelegate();

	/// <summary>
	/// Raised when the user cancels; the worker sees IsAborted and calls Complete.
	/// </summary>
	public VoidDelegate onAbort;

	public static ProgressBox current = null;

	// seconds a delayed box waits before it appears
	private const float DelayToShow = 0.5f;

	public GameObject m_contents;
	public UILabel m_label;
	public UILabel m_countLabel;
	public UISlider m_progressBar;
	public UIButton m_cancelButton;

	private ProgressBoxStateT m_state = ProgressBoxStateT.WaitToInstantiate;
	private bool m_isAbortable;
	private float m_createdTime;
	private bool m_isShadowShown = false;

	private volatile string m_text = string.Empty;
	private long m_currentCount;
	private long m_totalCount;

	/// <summary>
	/// Opens the box, or reuses the one that is open. isAbortable shows the Cancel button.
	/// </summary>
	public static ProgressBox Instance(bool isAbortable, bool isShowImmediately)
	{
		if (current == null)
		{
			GameObject obj = Instantiate(Resources.Load("Dialogs/ProgressBox")) as GameObject;
			current = obj.GetComponent<ProgressBox>();

			GameObject overlayObj = GameObject.Find("PanelForOverlay");
			if (overlayObj != null)
			{
				obj.transform.parent = overlayObj.transform;
			}
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;

			current.m_createdTime = Time.realtimeSinceStartup;
			current.m_contents.SetActive(false);
			if (isShowImmediately)
			{
				current.show();
			}
		}
		current.m_isAbortable = isAbortable;
		current.m_cancelButton.gameObject.SetActive(isAbortable);
		return current;
	}

	public string Text
	{
		get { return m_text; }
		set { m_text = value ?? string.Empty; }
	}

	public long CurrentCount
	{
		get { return System.Threading.Interlocked.Read(ref m_currentCount); }
		set { System.Threading.Interlocked.Exchange(ref m_currentCount, value); }
	}

	public long TotalCount
	{
		get { return System.Threading.Interlocked.Read(ref m_totalCount); }
		set { System.Threading.Interlocked.Exchange(ref m_totalCount, value); }
	}

	public bool IsAborted
	{
		get { return m_state == ProgressBoxStateT.Abort; }
	}

	public void setProgressInfo(string text)
	{
		Text = text;
	}

	public void setProgressInfo(long currentCount, long totalCount)
	{
		CurrentCount = currentCount;
		TotalCount = totalCount;
	}

	public void setProgressInfo(long currentCount, long totalCount, string text)
	{
		setProgressInfo(currentCount, totalCount);
		Text = text;
	}

	/// <summary>
	/// Ends the work: the box closes on the next frame and a new one can be opened at once.
	/// </summary>
	public void Complete()
	{
		m_state = ProgressBoxStateT.Completed;
		if (current == this)
		{
			current = null;
		}
	}

	private void show()
	{
		m_state = ProgressBoxStateT.Show;
		m_contents.SetActive(true);
		if (!m_isShadowShown)
		{
			m_isShadowShown = true;
			UICamera.filterEventNotifyByTag.Add("PopUpMessage");
			PanelForOverlay.ShowShadow();
		}
	}

	private void Start()
	{
		EventDelegate.Add(m_cancelButton.onClick, OnClickCancel);
	}

	private void Update()
	{
		if (m_state == ProgressBoxStateT.Completed)
		{
			Destroy(gameObject);
			return;
		}
		if (m_state == ProgressBoxStateT.WaitToInstantiate)
		{
			if (Time.realtimeSinceStartup - m_createdTime < DelayToShow)
			{
				return;
			}
			show();
		}

		long total = TotalCount;
		long count = CurrentCount;
		m_label.text = m_text;
		if (total > 0)
		{
			m_progressBar.value = Mathf.Clamp01((float)count / total);
			m_countLabel.text = count + " / " + total;
		}
		else
		{
			m_progressBar.value = 0f;
			m_countLabel.text = string.Empty;
		}
	}

	private void OnClickCancel()
	{
		if (!m_isAbortable || m_state == ProgressBoxStateT.Completed)
		{
			return;
		}
		m_state = ProgressBoxStateT.Abort;
		if (onAbort != null)
		{
			onAbort();
		}
	}

	private void OnDestroy()
	{
		if (current == this)
		{
			current = null;
		}
		if (m_isShadowShown)
		{
			UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
			PanelForOverlay.HideShadow();
		}
	}
}
