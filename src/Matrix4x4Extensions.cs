using UnityEngine;

/// <summary>
/// Instance-call form of the Matrix4x4Utility helpers that callers use on a matrix
/// (m.getQuaternionFromTransformMatrix()).
/// </summary>
public static class Matrix4x4Extensions
{
	public static Quaternion getQuaternionFromTransformMatrix(this Matrix4x4 m)
	{
		return Matrix4x4Utility.getQuaternionFromTransformMatrix(m);
	}
}
