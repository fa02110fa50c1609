/// <summary>
/// Line edge holding two indexes into a vertex array owned elsewhere; indexes are never
/// range-checked here.
/// </summary>
public class Edge : IMesh
{
	public int[] vertexIndexes;

	public Edge()
	{
		vertexIndexes = new int[2];
	}

	public Edge(int vIndex0, int vIndex1) : this()
	{
		vertexIndexes[0] = vIndex0;
		vertexIndexes[1] = vIndex1;
	}

	public Edge Set(int vIndex0, int vIndex1)
	{
		vertexIndexes[0] = vIndex0;
		vertexIndexes[1] = vIndex1;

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
	}

	/// <summary>
	/// An edge has no winding, so swapping its ends changes nothing that is drawn.
	/// </summary>
	public void Invert()
	{
		int temp = vertexIndexes[1];
		vertexIndexes[1] = vertexIndexes[0];
		vertexIndexes[0] = temp;
	}
}
