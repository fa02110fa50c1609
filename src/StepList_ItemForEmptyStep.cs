using UnityEngine;

/// <summary>
/// Placeholder row under an expanded step that has no parts; it is indented like the step's parts
/// and takes dropped bricks for that step.
/// </summary>
public class StepList_ItemForEmptyStep : MonoBehaviour
{
	public UIWidget m_ContentWidget;

	private StepList_PartItemMeta m_partItemMeta;

	public StepList_PartItemMeta PartItemMeta
	{
		get { return m_partItemMeta; }
		set
		{
			m_partItemMeta = value;
			UpdateLayout();
		}
	}

	/// <summary>
	/// The step that a drop on this row goes to.
	/// </summary>
	public StepList_StepItemMeta ParentStepItemMeta
	{
		get { return (m_partItemMeta != null) ? m_partItemMeta.ParentStepItemMeta : null; }
	}

	private void UpdateLayout()
	{
		if (m_ContentWidget == null || m_partItemMeta == null || m_partItemMeta.ParentStepItemMeta == null)
		{
			return;
		}
		// Indented one level below its step, as the step's parts are.
		m_ContentWidget.leftAnchor.absolute = 23 + (m_partItemMeta.ParentStepItemMeta.Depth + 1) * 15;
		m_ContentWidget.UpdateAnchors();
	}
}
