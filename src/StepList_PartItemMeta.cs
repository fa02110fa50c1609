/// <summary>
/// Model behind a part row of the step list (a sub-model row extends it). It follows the part's
/// hide, colour, selection and meta-info changes and marks the row for repaint. Built without a
/// part, it stands for the placeholder row of an empty step.
/// </summary>
public class StepList_PartItemMeta : StepList_ItemMeta
{
	protected LDrawPart m_part;
	protected bool m_isShowWarningIcon = false;

	private IStepList_PartItem m_partItem;

	public StepList_PartItemMeta()
		: base(MetaTypeT.BrickItem)
	{
	}

	public StepList_PartItemMeta(LDrawPart part, int depth = 0)
		: this()
	{
		Part = part;

		// A part with no model, or a null model, shows its part name and a warning icon.
		if (part.Model == null)
		{
			Title = part.PartName;
			m_isShowWarningIcon = true;
		}
		else if (part.Model.isNullModel)
		{
			Title = part.PartName + ": " + part.Model.Description;
			m_isShowWarningIcon = true;
		}
		else
		{
			Title = part.Model.Description;
		}

		Depth = depth;
	}

	/// <summary>
	/// The row that shows this meta, null while it is scrolled out of view.
	/// </summary>
	public IStepList_PartItem PartItem
	{
		get { return m_partItem; }
		set { m_partItem = value; }
	}

	public StepList_StepItemMeta ParentStepItemMeta { get; set; }

	/// <summary>
	/// Each set subscribes to the new part; OnDestroy unsubscribes the part held then.
	/// </summary>
	public LDrawPart Part
	{
		get { return m_part; }
		set
		{
			m_part = value;

			m_part.onHideChanged += OnHandleStateChanged;
			m_part.onSelectionStateChanged += OnHandleSelectionStateChanged;
			m_part.onColorChanged += OnHandleStateChanged;

			if (m_part.Model != null)
			{
				EventDelegate.Add(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
			}

			OnHandleStateChanged();

			if (m_part.Model != null && m_part.Model.isNullModel)
			{
				m_isShowWarningIcon = true;
			}
		}
	}

	public bool IsShowWarningIcon
	{
		get { return m_isShowWarningIcon; }
		set { m_isShowWarningIcon = value; }
	}

	protected void OnHandleSelectionStateChanged(LDrawPart part)
	{
		IsNeedUpdateState = true;
	}

	protected void OnHandleStateChanged()
	{
		IsNeedUpdateState = true;
	}

	protected void OnHandleMetaInfoModified()
	{
		IsNeedUpdateState = true;
	}

	public void OnDestroy()
	{
		if (m_part != null)
		{
			m_part.onHideChanged -= OnHandleStateChanged;
			m_part.onColorChanged -= OnHandleStateChanged;
			m_part.onSelectionStateChanged -= OnHandleSelectionStateChanged;

			if (m_part.Model != null)
			{
				EventDelegate.Remove(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
			}
		}
	}

	/// <summary>
	/// With no row attached the flag is dropped; with a row it stays until the row has started
	/// and repainted.
	/// </summary>
	public override void UpdateState()
	{
		if (PartItem != null)
		{
			if (PartItem.UpdateAll())
			{
				IsNeedUpdateState = false;
			}
		}
		else
		{
			IsNeedUpdateState = false;
		}
	}
}
