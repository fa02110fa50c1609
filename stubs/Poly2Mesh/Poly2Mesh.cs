// Stand-in for the Poly2Mesh library (built on Poly2Tri): Triangulate cuts one planar polygon,
// given as its outline in order, into triangles by ear clipping. The triangles keep the
// outline's turning direction; their corners are indices into the given array.
using System;
using System.Collections.Generic;
using Poly2Tri;
using UnityEngine;

public static class Poly2Mesh
{
	public static int[] Triangulate(Vector3[] polygon)
	{
		int n = polygon == null ? 0 : polygon.Length;
		if (n < 3)
			return new int[0];

		// Newell's normal; the polygon is laid flat on the plane across its largest component.
		Vector3 normal = Vector3.zero;
		for (int i = 0; i < n; i++)
		{
			Vector3 cur = polygon[i];
			Vector3 next = polygon[(i + 1) % n];
			normal.x += (cur.y - next.y) * (cur.z + next.z);
			normal.y += (cur.z - next.z) * (cur.x + next.x);
			normal.z += (cur.x - next.x) * (cur.y + next.y);
		}
		float ax = Math.Abs(normal.x), ay = Math.Abs(normal.y), az = Math.Abs(normal.z);
		var points = new Vector2[n];
		for (int i = 0; i < n; i++)
		{
			Vector3 p = polygon[i];
			if (ax >= ay && ax >= az)
				points[i] = new Vector2(p.y, p.z);
			else if (ay >= az)
				points[i] = new Vector2(p.z, p.x);
			else
				points[i] = new Vector2(p.x, p.y);
		}

		// The outline's own direction on that plane; ears turn the same way.
		float area = 0f;
		for (int i = 0; i < n; i++)
		{
			Vector2 cur = points[i];
			Vector2 next = points[(i + 1) % n];
			area += cur.x * next.y - next.x * cur.y;
		}
		Orientation winding = area >= 0f ? Orientation.CCW : Orientation.CW;

		var remaining = new List<int>(n);
		for (int i = 0; i < n; i++)
			remaining.Add(i);
		var triangles = new List<int>((n - 2) * 3);

		while (remaining.Count > 3)
		{
			int count = remaining.Count;
			bool clipped = false;
			for (int i = 0; i < count; i++)
			{
				int prev = remaining[(i + count - 1) % count];
				int cur = remaining[i];
				int next = remaining[(i + 1) % count];
				if (Orient(points[prev], points[cur], points[next]) != winding)
					continue;
				bool inside = false;
				for (int j = 0; j < count && !inside; j++)
				{
					int other = remaining[j];
					if (other == prev || other == cur || other == next)
						continue;
					inside = InTriangle(points[other], points[prev], points[cur], points[next], winding);
				}
				if (inside)
					continue;
				triangles.Add(prev);
				triangles.Add(cur);
				triangles.Add(next);
				remaining.RemoveAt(i);
				clipped = true;
				break;
			}
			// A degenerate or self-crossing outline has no clean ear left: the rest is cut as a fan.
			if (!clipped)
			{
				for (int i = 1; i < remaining.Count - 1; i++)
				{
					triangles.Add(remaining[0]);
					triangles.Add(remaining[i]);
					triangles.Add(remaining[i + 1]);
				}
				remaining.Clear();
			}
		}
		if (remaining.Count == 3)
		{
			triangles.Add(remaining[0]);
			triangles.Add(remaining[1]);
			triangles.Add(remaining[2]);
		}
		return triangles.ToArray();
	}

	static Orientation Orient(Vector2 a, Vector2 b, Vector2 c)
	{
		float cross = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
		if (Math.Abs(cross) < 1e-12f)
			return Orientation.Collinear;
		return cross > 0f ? Orientation.CCW : Orientation.CW;
	}

	// Points on an edge count as inside, so that no ear swallows a touching corner.
	static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c, Orientation winding)
	{
		Orientation o1 = Orient(a, b, p);
		Orientation o2 = Orient(b, c, p);
		Orientation o3 = Orient(c, a, p);
		return o1 != Opposite(winding) && o2 != Opposite(winding) && o3 != Opposite(winding);
	}

	static Orientation Opposite(Orientation o)
	{
		return o == Orientation.CCW ? Orientation.CW : Orientation.CCW;
	}
}
