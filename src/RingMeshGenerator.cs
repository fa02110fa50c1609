/*
 * Builds a flat ring mesh in the local XZ plane on Start: Slice points on an inner circle and
 * Slice on an outer one, joined segment by segment into quads. Each quad is emitted as two
 * triangles in both windings so the ring can be seen from above and below, and a MeshCollider is
 * then added from the finished mesh.
 */
using UnityEngine;

public class RingMeshGenerator : MonoBehaviour {

	/// <summary>
	/// 内外半径
	/// </summary>
    public float RingInnerRadius = 1.0f;
    /// <summary>
    /// Outer radius in local units; the ring's width is the difference from the inner radius.
    /// </summary>
    public float RingOutterRadius = 2.0f;
    /// <summary>
    /// 环的分段数
    /// </summary>
    public int Slice = 24;
   
   

	// Use this for initialization
	void Start () 
    {
        // p1 holds inner-circle points and p2 outer ones. The angle step is 2π/(Slice-1), so with
        // Slice 24 the step is 2π/23 and point 23 falls on the same spot as point 0.
        Vector3[] p1 = new Vector3[Slice];
        Vector3[] p2 = new Vector3[Slice];
        // Write cursor into the triangle index array.
        int triangleCount = 0;

        //Drawing points
        for (int i = 0; i < Slice; i++)
        {
            //First ring
            p1[i] = new Vector3(RingInnerRadius * Mathf.Cos(i * Mathf.PI * 2 / (Slice - 1)), 0, RingInnerRadius * Mathf.Sin(i * Mathf.PI * 2 / (Slice - 1)));

            //Second ring
            p2[i] = new Vector3(RingOutterRadius * Mathf.Cos(i * Mathf.PI * 2 / (Slice - 1)), 0, RingOutterRadius * Mathf.Sin(i * Mathf.PI * 2 / (Slice - 1)));
        }

       MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
       // Accessing .mesh gives this object its own mesh instance; Clear drops any earlier data
       // before the new arrays are assigned.
       Mesh mesh = meshFilter.mesh;
       mesh.Clear();

       // Index i is inner point i and index Slice+i is outer point i.
       Vector3[] vertices = new Vector3[Slice * 2];
       for (int i = 0; i < Slice; i++)
       {
           vertices[i] = p1[i];
           vertices[Slice + i] = p2[i];
       }

        // 12 indices per segment, two triangles in each winding; with Slice 24 that is 288
        // entries, all written by the loop.
        int[] triangles = new int[(Slice * 2) * 3 * 2];
        triangleCount = 0;
        for (int i = 0; i < Slice; i++)
        {
            // First winding of quad i over inner i, inner i+1, outer i+1 and outer i; the modulo
            // wraps any index past the array end back to 0.
            triangles[triangleCount++] = i;
            triangles[triangleCount++] = (i + 1) % vertices.Length;
            triangles[triangleCount++] = (i + 1 + Slice) % vertices.Length;

            triangles[triangleCount++] = (i + 1 + Slice) % vertices.Length;
            triangles[triangleCount++] = (i + Slice) % vertices.Length;
            triangles[triangleCount++] = i;

            
            // The same two triangles with reversed vertex order, so they face the opposite side.
            triangles[triangleCount++] = (i + 1 + Slice) % vertices.Length;
            triangles[triangleCount++] = (i + 1) % vertices.Length;
            triangles[triangleCount++] = i;

            triangles[triangleCount++] = i;
            triangles[triangleCount++] = (i + Slice) % vertices.Length;
            triangles[triangleCount++] = (i + 1 + Slice) % vertices.Length;
        }


        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();

        // Added only after the mesh is filled, so the collider is built from the finished ring.
        gameObject.AddComponent<MeshCollider>();
	}
}
