using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Groups the depth controllers of a page's contents (those whose m_root is this root), so the
/// contents of all slots stack in one order.
/// </summary>
public class DepthControlRoot : MonoBehaviour
{
	/// <summary>
	/// NGUI depth where the lowest content starts.
	/// </summary>
	public int m_baseDepth = 0;

	List<DepthController> m_controllers = new List<DepthController>();

	/// <summary>
	/// The live controllers that belong to this root, in the order they joined.
	/// </summary>
	public List<DepthController> GetControllers()
	{
		m_controllers.RemoveAll(c => c == null || c.m_root != this);
		return new List<DepthController>(m_controllers);
	}

	public void Register(DepthController controller)
	{
		if (!m_controllers.Contains(controller))
		{
			m_controllers.Add(controller);
		}
	}

	public void Unregister(DepthController controller)
	{
		m_controllers.Remove(controller);
	}
}
