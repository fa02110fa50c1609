using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shape for ray-tracer export; points are kept in the order given and used as they stand.
/// </summary>
public class PovShape
{
	/// <summary>
	/// Only a ratio for smoothing; nothing in this class reads it.
	/// </summary>
	public const float SMOOTH_THRESHOLD = .9063078f;
	public const float SMOOTH_EPSILON = .001f;

	public List<Vector3> points;

	/// <summary>
	/// Applies the matrix to every point, then throws if any two transformed points lie closer than
	/// SMOOTH_EPSILON. The pairwise check is O(n²), which suits the few points a shape has.
	/// </summary>
	public PovShape(Vector3[] pts, Matrix4x4 matrix)
	{
		points = new List<Vector3>();
		for (int i = 0; i < pts.Length; i++)
		{
			points.Add(matrix.MultiplyPoint3x4(pts[i]));
		}
		for (int i = 0; i < points.Count; i++)
		{
			for (int j = i + 1; j < points.Count; j++)
			{
				float d = Vector3.Distance(points[i], points[j]);
				if (d < SMOOTH_EPSILON)
				{
					throw new System.Exception("Shape points too close together.");
				}
			}
		}
	}

	//
	//	Transforms aren't applied automatically this way; I assume you already did that.
	//
	public PovShape(Vector3 p1, Vector3 p2)
	{
		points = new List<Vector3>() {p1, p2};
	}

	//
	//	Transforms aren't applied automatically this way; I assume you already did that.
	//
	public PovShape(Vector3 p1, Vector3 p2, Vector3 p3)
	{
		points = new List<Vector3>() {p1, p2, p3};
	}

	//
	//	Transforms aren't applied automatically this way; I assume you already did that.
	//
	public PovShape(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
	{
		points = new List<Vector3>() {p1, p2, p3, p4};
	}
}
