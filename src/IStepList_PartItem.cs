/*
 * Contract for a step-list part row that exposes its transform, part, metadata and title, and
 * refreshes itself.
 */
using UnityEngine;

public interface IStepList_PartItem
{
	Transform Transform { get; }
	StepList_PartItemMeta PartItemMeta { get; set; }
	LDrawPart Part { get; }
	string Title { get; set; }
	bool UpdateAll();
}
