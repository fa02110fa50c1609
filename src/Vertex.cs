using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mesh vertex while meshes are merged: position, the normal (kept in uv), a texture coordinate,
/// its colour code, and the faces or edges that use it with the corner each uses.
/// </summary>
public class Vertex
{
	public Vector3 v;

	public Vector3 uv;

	public Vector2 textureUV;

	public int colorCode;

	public List<IMesh> refIMeshList;

	public List<int> refVertexIndexList;

	public Vertex()
	{
		refIMeshList = new List<IMesh>();
		refVertexIndexList = new List<int>();
	}

	public Vertex(Vector3 v, int colorCode) : this()
	{
		this.v = v;
		this.colorCode = colorCode;
	}

	public Vertex Set(ref Vector3 v, int colorCode)
	{
		this.v = v;
		this.colorCode = colorCode;
		this.uv = Vector3.zero;
		this.textureUV = Vector2.zero;
		refIMeshList.Clear();
		refVertexIndexList.Clear();
		return this;
	}

	/// <summary>
	/// Turns the normal around, for faces whose winding was flipped.
	/// </summary>
	public void InvertUV()
	{
		uv = -uv;
	}

	/// <summary>
	/// True when a and b differ by less than threshold.
	/// </summary>
	public static bool FastApproximately(float a, float b, float threshold = 0.001f)
	{
		return ((a - b) < 0 ? ((a - b) * -1) : (a - b)) < threshold;
	}

	/// <summary>
	/// 0 when a and b differ by less than threshold, otherwise -1 or 1 as a is smaller or larger.
	/// </summary>
	public static int FastCompare(float a, float b, float threshold)
	{
		if (FastApproximately(a, b, threshold))
		{
			return 0;
		}
		return (a < b) ? -1 : 1;
	}

	/// <summary>
	/// Orders by x, then y, then z, each within threshold, so coincident vertices sort together.
	/// </summary>
	public int compare(ref Vertex other, float threshold)
	{
		int ret = FastCompare(v.x, other.v.x, threshold);
		if (ret != 0)
		{
			return ret;
		}
		ret = FastCompare(v.y, other.v.y, threshold);
		if (ret != 0)
		{
			return ret;
		}
		return FastCompare(v.z, other.v.z, threshold);
	}

	/// <summary>
	/// True when every coordinate of a and b differs by less than threshold.
	/// </summary>
	public static bool isEqual(Vector3 a, Vector3 b, float threshold)
	{
		return FastApproximately(a.x, b.x, threshold)
			&& FastApproximately(a.y, b.y, threshold)
			&& FastApproximately(a.z, b.z, threshold);
	}

	public bool isEqual(ref Vertex other, float threshold)
	{
		return FastApproximately(v.x, other.v.x, threshold)
			&& FastApproximately(v.y, other.v.y, threshold)
			&& FastApproximately(v.z, other.v.z, threshold);
	}
}
