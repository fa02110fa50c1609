/*
 * Builds a wireframe box as a single mesh: each of the box's twelve edges becomes an axis-aligned
 * square bar, drawn with an unlit one-colour material. Generate reads bounds, thickness and color
 * when it runs, so set them first and call it again after any change.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the twelve edges of a box of the size of bounds, centred on the object, as bars of the
/// given thickness and colour; used to outline selected and pointed bricks in step pictures.
/// </summary>
public class BorderGenerator : MonoBehaviour
{
	public Bounds bounds;
	public float thickness = 1f;
	public Color color = Color.white;

	public static BorderGenerator Instantiate()
	{
		GameObject go = new GameObject("Border");
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		return go.AddComponent<BorderGenerator>();
	}

	public void Generate()
	{
		Vector3 e = bounds.extents;
		Vector3[] corners = new Vector3[8];
		// Bit 0 of i picks the sign of x, bit 1 of y and bit 2 of z; for example, i = 5 gives (+x,
		// -y, +z).
		for (int i = 0; i < 8; i++)
			corners[i] = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);

		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		for (int i = 0; i < 8; i++)
		{
			for (int axis = 0; axis < 3; axis++)
			{
				// Setting a clear bit gives the neighbouring corner along that axis, so each of
				// the 12 edges is made once, from its low corner. For i = 7 every j equals i, and
				// nothing is added.
				int j = i | (1 << axis);
				if (j != i)
					addBar(corners[i], corners[j], vertices, triangles);
			}
		}

		Mesh mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateBounds();
		GetComponent<MeshFilter>().mesh = mesh;

		Material material = new Material(Shader.Find("Unlit/Color"));
		material.color = color;
		GetComponent<MeshRenderer>().material = material;
	}

	void addBar(Vector3 from, Vector3 to, List<Vector3> vertices, List<int> triangles)
	{
		// The bar is the edge's box grown by half the thickness in every direction; thickness 1
		// adds 0.5 on each side.
		float h = thickness * 0.5f;
		Vector3 min = Vector3.Min(from, to) - new Vector3(h, h, h);
		Vector3 max = Vector3.Max(from, to) + new Vector3(h, h, h);
		int start = vertices.Count;
		for (int i = 0; i < 8; i++)
			vertices.Add(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
		int[] faces = new int[] {
			0, 2, 1, 1, 2, 3,   4, 5, 6, 5, 7, 6,
			0, 1, 4, 1, 5, 4,   2, 6, 3, 3, 6, 7,
			0, 4, 2, 2, 4, 6,   1, 3, 5, 3, 7, 5,
		};
		foreach (int f in faces)
			triangles.Add(start + f);
	}
}
