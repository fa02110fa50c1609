using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Stacking order of one page-design content (an item, or one component of a step). m_depth is the
/// content's depth from its data; RecaulateDepth gives the widgets of every content in the same
/// group NGUI depths in m_depth order, each content in a band of its own and each widget keeping
/// its depth within the content. The group is the contents of m_root (a page) or, without a root,
/// the other root-less controllers under the same parent controller or panel.
/// HandleDepthControlCmd carries out "Bring to Front", "Bring Forward", "Send Backward" and
/// "Send to Back" on the content's data depth.
/// </summary>
public class DepthController : MonoBehaviour
{
	public const string CMD_BRING_TO_FRONT = "Bring to Front";
	public const string CMD_BRING_FORWARD = "Bring Forward";
	public const string CMD_SEND_BACKWARD = "Send Backward";
	public const string CMD_SEND_TO_BACK = "Send to Back";

	/// <summary>
	/// Depth band of one content in a top-level group, and of one content nested in another.
	/// </summary>
	const int BAND = 1000;
	const int NESTED_BAND = 50;

	public int m_depth = 0;

	DepthControlRoot m_depthRoot = null;

	/// <summary>
	/// The page whose contents this one stacks with; null for a group of siblings.
	/// </summary>
	public DepthControlRoot m_root
	{
		get { return m_depthRoot; }
		set
		{
			if (m_depthRoot == value)
			{
				return;
			}
			if (m_depthRoot != null)
			{
				m_depthRoot.Unregister(this);
			}
			m_depthRoot = value;
			if (m_depthRoot != null)
			{
				m_depthRoot.Register(this);
			}
		}
	}

	/// <summary>
	/// Each widget's depth as the prefab made it, taken the first time this controller sees it.
	/// </summary>
	Dictionary<UIWidget, int> m_originalDepths = new Dictionary<UIWidget, int>();
	int m_lastOffset = 0;
	bool m_isApplied = false;

	/// <summary>
	/// Controller of the nearest ancestor that has one, or null.
	/// </summary>
	DepthController ParentController
	{
		get
		{
			Transform t = transform.parent;
			while (t != null)
			{
				DepthController c = t.GetComponent<DepthController>();
				if (c != null) return c;
				t = t.parent;
			}
			return null;
		}
	}

	/// <summary>
	/// The controllers stacked together with this one (itself included), in hierarchy order.
	/// </summary>
	List<DepthController> Group()
	{
		if (m_root != null)
		{
			return m_root.GetControllers();
		}

		DepthController parent = ParentController;
		Transform scope = (parent != null) ? parent.transform : null;
		if (scope == null)
		{
			UIPanel panel = GetComponentInParent<UIPanel>();
			scope = (panel != null) ? panel.transform : transform.root;
		}

		List<DepthController> list = new List<DepthController>();
		foreach (DepthController c in scope.GetComponentsInChildren<DepthController>(true))
		{
			if (c != parent && c.m_root == null && c.ParentController == parent)
			{
				list.Add(c);
			}
		}
		if (!list.Contains(this))
		{
			list.Add(this);
		}
		return list;
	}

	/// <summary>
	/// Sorted by m_depth, ties in hierarchy order.
	/// </summary>
	static List<DepthController> SortByDepth(List<DepthController> group)
	{
		List<DepthController> sorted = new List<DepthController>(group);
		for (int i = 1; i < sorted.Count; ++i)
		{
			DepthController item = sorted[i];
			int j = i - 1;
			while (j >= 0 && sorted[j].m_depth > item.m_depth)
			{
				sorted[j + 1] = sorted[j];
				--j;
			}
			sorted[j + 1] = item;
		}
		return sorted;
	}

	/// <summary>
	/// Gives the whole group its NGUI depths from the m_depth order.
	/// </summary>
	public void RecaulateDepth()
	{
		List<DepthController> sorted = SortByDepth(Group());
		int baseDepth;
		int band;
		DepthController parent = (m_root == null) ? ParentController : null;
		if (parent != null)
		{
			baseDepth = parent.m_lastOffset + BAND / 2;
			band = NESTED_BAND;
		}
		else
		{
			baseDepth = (m_root != null) ? m_root.m_baseDepth : 0;
			band = BAND;
		}

		for (int i = 0; i < sorted.Count; ++i)
		{
			sorted[i].Apply(baseDepth + i * band);
		}
	}

	/// <summary>
	/// Widgets were added or remade under this content: they take their place in its band.
	/// </summary>
	public void Refesh()
	{
		if (m_isApplied)
		{
			Apply(m_lastOffset);
		}
		else
		{
			RecaulateDepth();
		}
	}

	/// <summary>
	/// Moves the content's data depth for the command: to the depth of the content it has to pass
	/// (the one right above or below, or the top or bottom one). The caller then records the move
	/// one step past that depth. With nothing to pass the depth goes one step on.
	/// </summary>
	public void HandleDepthControlCmd(string cmd)
	{
		int above = int.MaxValue;
		int below = int.MinValue;
		int top = int.MinValue;
		int bottom = int.MaxValue;
		foreach (DepthController c in Group())
		{
			if (c == this) continue;
			if (c.m_depth >= m_depth && c.m_depth < above) above = c.m_depth;
			if (c.m_depth <= m_depth && c.m_depth > below) below = c.m_depth;
			if (c.m_depth > top) top = c.m_depth;
			if (c.m_depth < bottom) bottom = c.m_depth;
		}

		int newDepth;
		switch (cmd)
		{
			case CMD_BRING_TO_FRONT:
				newDepth = (top >= m_depth) ? top : m_depth + 1;
				break;
			case CMD_BRING_FORWARD:
				newDepth = (above != int.MaxValue) ? above : m_depth + 1;
				break;
			case CMD_SEND_BACKWARD:
				newDepth = (below != int.MinValue) ? below : m_depth - 1;
				break;
			case CMD_SEND_TO_BACK:
				newDepth = (bottom <= m_depth) ? bottom : m_depth - 1;
				break;
			default:
				return;
		}

		m_depth = newDepth;
		SetContentDepth(newDepth);
		RecaulateDepth();
	}

	/// <summary>
	/// Writes the depth into the data of the content this controller belongs to.
	/// </summary>
	void SetContentDepth(int depth)
	{
		Ins_PageDesign_BOMItem bomItem = GetComponent<Ins_PageDesign_BOMItem>();
		if (bomItem != null) { bomItem.ItemMeta.ItemData.Depth = depth; return; }
		Ins_PageDesign_ArrowItem arrowItem = GetComponent<Ins_PageDesign_ArrowItem>();
		if (arrowItem != null) { arrowItem.ItemMeta.ItemData.Depth = depth; return; }
		Ins_PageDesign_TextItem textItem = GetComponent<Ins_PageDesign_TextItem>();
		if (textItem != null) { textItem.ItemMeta.ItemData.Depth = depth; return; }
		Ins_PageDesign_ColorGuideItem colorGuideItem = GetComponent<Ins_PageDesign_ColorGuideItem>();
		if (colorGuideItem != null) { colorGuideItem.ItemMeta.ItemData.Depth = depth; return; }
		Ins_PageDesign_ImageItem imageItem = GetComponent<Ins_PageDesign_ImageItem>();
		if (imageItem != null) { imageItem.ItemMeta.ItemData.Depth = depth; return; }
		Ins_PageDesign_SizeGuideItem sizeGuideItem = GetComponent<Ins_PageDesign_SizeGuideItem>();
		if (sizeGuideItem != null) { sizeGuideItem.ItemMeta.ItemData.Depth = depth; return; }
		Ins_PageDesign_StepItem_Callout calloutItem = GetComponent<Ins_PageDesign_StepItem_Callout>();
		if (calloutItem != null) { calloutItem.CallOutItemMeta.ItemData.Depth = depth; return; }

		// Components of a step.
		Ins_PageDesign_StepItem stepItem = GetComponentInParent<Ins_PageDesign_StepItem>();
		if (stepItem == null || stepItem.StepItemMeta == null)
		{
			return;
		}
		Ins_StepItemData stepData = stepItem.StepItemMeta.CachedStepItemData;
		if (stepItem.m_StepNoDepthContoller == this)
		{
			stepData.StepNumberDepth = depth;
		}
		else if (stepItem.m_StepPreview != null && stepItem.m_StepPreview.gameObject == gameObject)
		{
			stepData.StepPreviewDepth = depth;
		}
		else if (stepItem.m_PartList != null && stepItem.m_PartList.gameObject == gameObject)
		{
			stepData.PartsListDepth = depth;
		}
		else if (stepItem.m_SubmodelPreview != null && stepItem.m_SubmodelPreview.gameObject == gameObject)
		{
			stepData.SubModelPreviewDepth = depth;
		}
	}

	/// <summary>
	/// Puts this content's own widgets (not those of nested controllers) at offset plus their
	/// prefab depth, then restacks the nested contents inside the band.
	/// </summary>
	void Apply(int offset)
	{
		m_lastOffset = offset;
		m_isApplied = true;

		List<UIWidget> widgets = new List<UIWidget>();
		List<DepthController> nested = new List<DepthController>();
		CollectOwn(transform, widgets, nested);

		foreach (UIWidget w in widgets)
		{
			int original;
			if (!m_originalDepths.TryGetValue(w, out original))
			{
				original = w.depth;
				m_originalDepths[w] = original;
			}
			w.depth = offset + original;
		}

		if (nested.Count > 0)
		{
			nested[0].RecaulateDepth();
		}
	}

	void OnDestroy()
	{
		if (m_depthRoot != null)
		{
			m_depthRoot.Unregister(this);
		}
	}

	/// <summary>
	/// Widgets under t that no nested controller owns, and the nested controllers met.
	/// </summary>
	void CollectOwn(Transform t, List<UIWidget> widgets, List<DepthController> nested)
	{
		if (t != transform)
		{
			DepthController c = t.GetComponent<DepthController>();
			if (c != null)
			{
				if (c.m_root == null) nested.Add(c);
				return;
			}
		}
		foreach (UIWidget w in t.GetComponents<UIWidget>())
		{
			widgets.Add(w);
		}
		for (int i = 0; i < t.childCount; ++i)
		{
			CollectOwn(t.GetChild(i), widgets, nested);
		}
	}
}
