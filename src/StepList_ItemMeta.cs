/// <summary>
/// Model behind one row of the step list (and of the step editor's lists): kind, row index,
/// indent depth, title and the enabled and selected flags. A change that the row must show sets
/// IsNeedUpdateState; the list then calls UpdateState while the row is visible. Changes of the
/// model's own contents set IsNeedApplyChanges, and ApplyChanges rebuilds them.
/// </summary>
public class StepList_ItemMeta : IStepList_ItemMeta
{
	public delegate void VoidDelegate();

	/// <summary>
	/// Called whenever the row is marked for repaint.
	/// </summary>
	public VoidDelegate onNeedUpdateState;

	private bool m_isNeedUpdateState = false;
	private bool m_isEnabled = true;
	private bool m_isSelected = false;
	private string m_title;

	public StepList_ItemMeta(MetaTypeT metaType)
	{
		MetaType = metaType;
	}

	public MetaTypeT MetaType { get; set; }

	/// <summary>
	/// Row number in the flattened list.
	/// </summary>
	public int Index { get; set; }

	/// <summary>
	/// Nesting level, for the indent.
	/// </summary>
	public int Depth { get; set; }

	public string Title
	{
		get { return m_title; }
		set
		{
			if (m_title == value)
			{
				return;
			}
			m_title = value;
			IsNeedUpdateState = true;
		}
	}

	public bool IsNeedApplyChanges { get; set; }

	public bool IsNeedUpdateState
	{
		get { return m_isNeedUpdateState; }
		set
		{
			m_isNeedUpdateState = value;
			if (value && onNeedUpdateState != null)
			{
				onNeedUpdateState();
			}
		}
	}

	public bool IsEnabled
	{
		get { return m_isEnabled; }
		set
		{
			if (m_isEnabled == value)
			{
				return;
			}
			m_isEnabled = value;
			IsNeedUpdateState = true;
		}
	}

	public bool IsSelected
	{
		get { return m_isSelected; }
		set
		{
			if (m_isSelected == value)
			{
				return;
			}
			m_isSelected = value;
			IsNeedUpdateState = true;
		}
	}

	/// <summary>
	/// Repaints the row; a meta with no row of its own has nothing to paint.
	/// </summary>
	public virtual void UpdateState()
	{
		IsNeedUpdateState = false;
	}

	public virtual void ApplyChanges()
	{
		IsNeedApplyChanges = false;
	}
}
