using UnityEngine;

/// <summary>
/// How to mirror one part: the part that is its mirror image (the same part when it is symmetric)
/// and the offset and rotation that place it, in the part's own space. A part without a mirror
/// image is marked non-symmetric.
/// </summary>
public class MirroringInfo
{
	public string fromPartName;

	public string toPartName;

	public Vector3 posDelta;

	public Quaternion quaternion;

	public bool isNonSymetric;
}
