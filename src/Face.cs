/*
 * Stores one triangle as three vertex indexes into a shared vertex list, and edits them in place:
 * reassigning them, shifting all three, or swapping the first and last to reverse the winding.
 */
using UnityEngine;

public class Face : IMesh
{
	public int[] vertexIndexes;

	public Face() 
	{
		vertexIndexes = new int[3];
	}


	public Face(int vIndex0, int vIndex1, int vIndex2) : this() 
	{
		vertexIndexes[0] = vIndex0;
		vertexIndexes[1] = vIndex1;
		vertexIndexes[2] = vIndex2;
	}
	
	
	/// <summary>
	/// Unit normal from the cross product of edges v0→v1 and v0→v2, so its direction follows the
	/// vertex order.
	/// </summary>
	public static Vector3 getNormal(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2) 
	{
		return Vector3.Cross(v1 - v0, v2 - v0).normalized;
    }

    public Face Set(int vIndex0, int vIndex1, int vIndex2)
    {
        vertexIndexes[0] = vIndex0;
        vertexIndexes[1] = vIndex1;
        vertexIndexes[2] = vIndex2;

        return this;
    }

	public void ChangeVertexIndex(int index, int newValue) 
	{
		vertexIndexes[index] = newValue;
	}


	public void AddVertexIndex(int value) 
	{
		vertexIndexes[0] += value;
		vertexIndexes[1] += value;
		vertexIndexes[2] += value;		
	}
	
	public void Invert()
	{
		int temp = vertexIndexes[2];		
		vertexIndexes[2] = vertexIndexes[0];		
		vertexIndexes[0] = temp;
	}


}
