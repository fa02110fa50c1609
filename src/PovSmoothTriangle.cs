/*
 * Represents one triangle during normal smoothing. It holds vertex indices, one line key per edge,
 * per-edge normals and hard-edge flags, a per-corner normal keyed by position, a colour code and a
 * smoothing pass number. initSmoothTriangle fills a fresh triangle from three points, computes the
 * face normal and registers the triangle under each corner in a shared point-to-triangles map.
 * setNormal later replaces a corner normal. A triangle whose edge keys fail is never added to that
 * map.
 */
using UnityEngine;
using System.Collections.Generic;

public class PovSmoothTriangle
{
	public int[] vertexIndices = new int[3];
	public int[] normalIndices = new int[3];
	public PovLineKey[] lineKeys = new PovLineKey[3];
	public Vector3[] edgeNormals = new Vector3[3];
	public bool[] hardEdges = new bool[3];
	public Dictionary<Vector3, Vector3> normals = new Dictionary<Vector3, Vector3>();
	public int colorCode;
	public int smoothPass;

	public PovSmoothTriangle()
	{
	}

	/// <summary>
	/// The point must already be a key of normals, as set by initSmoothTriangle, or the indexer
	/// throws. When PovHelper.shouldFlipNormal reports true for the new normal against the stored
	/// one, the negated normal is stored instead.
	/// </summary>
	public void setNormal(Vector3 point, Vector3 normal)
	{
		if (PovHelper.shouldFlipNormal(normal, normals[point]))
		{
			normals[point] = -normal;
		}
		else
		{
			normals[point] = normal;
		}
	}

	public bool initLineKeys(ref Dictionary<int, Vector3> indexToVert, float epsilon, float invEpsilon)
	{
		for (int i = 0; i < 3; i++)
		{
			// Edge i runs from corner i to the next corner with wrap-around, giving edges 0-1, 1-2
			// and 2-0.
			int ii = (i + 1) % 3;
			try
			{
				lineKeys[i] = new PovLineKey(indexToVert[vertexIndices[i]], indexToVert[vertexIndices[ii]], epsilon, invEpsilon);
			}
			catch (System.Exception)
			{
				Debug.Log("Invalid triangle.");
				return false;
			}
		}
		return true;
	}

	public static bool initSmoothTriangle(
		ref PovSmoothTriangle triangle,
		ref Dictionary<Vector3, int> vertices,
		ref Dictionary<Vector3, List<PovSmoothTriangle>> trianglePoints,
		ref Dictionary<int, Vector3> indexToVert,
		Vector3 point1, Vector3 point2, Vector3 point3,
		float epsilon, float invEpsilon)
	{
		triangle.smoothPass = 0;
		// Each point must be a key in vertices, or the lookup throws.
		triangle.vertexIndices[0] = vertices[point1];
		triangle.vertexIndices[1] = vertices[point2];
		triangle.vertexIndices[2] = vertices[point3];
		if (!triangle.initLineKeys(ref indexToVert, epsilon, invEpsilon))
		{
			return false;
		}
		// For the points (0,0,0), (1,0,0) and (0,1,0), the cross product of (0,1,0) and (1,0,0)
		// gives (0,0,-1). If two points were equal, the second normals.Add would throw on the
		// duplicate key.
		Vector3 normal = Vector3.Cross(point3 - point1, point2 - point1).normalized;
		triangle.normals.Add(point1, normal);
		triangle.normals.Add(point2, normal);
		triangle.normals.Add(point3, normal);
		triangle.edgeNormals[0] = normal;
		triangle.edgeNormals[1] = normal;
		triangle.edgeNormals[2] = normal;
		triangle.hardEdges[0] = false;
		triangle.hardEdges[1] = false;
		triangle.hardEdges[2] = false;

		// Registration happens only after the edge keys succeeded, so every triangle in
		// trianglePoints has all three line keys.
		Vector3[] points = new Vector3[] {point1, point2, point3};
		for (int i = 0; i < points.Length; i++)
		{
			List<PovSmoothTriangle> list;
			if (trianglePoints.TryGetValue(points[i], out list))
			{
				list.Add(triangle);
			}
			else
			{
				trianglePoints.Add(points[i], new List<PovSmoothTriangle>() {triangle});
			}
		}
		return true;
	}
}
