using UnityEngine;

/// <summary>
/// An undirected edge between two points, used as a key: the points are snapped to the epsilon
/// grid and kept in comparePoints order, so the edge from a to b equals the edge from b to a.
/// Two points that snap together make no edge and throw.
/// </summary>
public class PovLineKey
{
	public Vector3 point1;
	public Vector3 point2;

	public PovLineKey(Vector3 p1, Vector3 p2, float epsilon, float invEpsilon)
	{
		Vector3 r1 = PovHelper.epRound(p1, epsilon, invEpsilon);
		Vector3 r2 = PovHelper.epRound(p2, epsilon, invEpsilon);
		int order = PovHelper.comparePoints(r1, r2, 0, 0);
		if (order == 0)
		{
			throw new System.ArgumentException("A line key needs two different points.");
		}
		if (order < 0)
		{
			point1 = r1;
			point2 = r2;
		}
		else
		{
			point1 = r2;
			point2 = r1;
		}
	}

	public static bool operator ==(PovLineKey a, PovLineKey b)
	{
		if (System.Object.ReferenceEquals(a, b))
			return true;
		if ((object)a == null || (object)b == null)
			return false;
		return a.point1.Equals(b.point1) && a.point2.Equals(b.point2);
	}

	public static bool operator !=(PovLineKey a, PovLineKey b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return this == (obj as PovLineKey);
	}

	public override int GetHashCode()
	{
		return point1.GetHashCode() * 31 + point2.GetHashCode();
	}
}
