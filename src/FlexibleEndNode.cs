/*
 * Links a part to a local anchor point and maps that point through the part's transform matrix.
 */
using UnityEngine;

public class FlexibleEndNode : MonoBehaviour
{
	public FlexibleEndNode other;

	public LDrawPart part;
	public Vector3 localAnchorPoint;

	public Vector3 AnchorPosition
	{
		get
		{
			return part.TransformMatrix.MultiplyPoint3x4(localAnchorPoint);
		}
	}
}
