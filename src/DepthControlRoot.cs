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

	/// <summary>
	/// The controllers that belong to this root, in hierarchy order.
	/// </summary>
	public List<DepthController> GetControllers()
	{
		List<DepthController> list = new List<DepthController>();
		foreach (DepthController controller in GetComponentsInChildren<DepthController>(true))
		{
			if (controller.m_root == this)
			{
				list.Add(controller);
			}
		}
		return list;
	}
}
