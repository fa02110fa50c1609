/// <summary>
/// A face or an edge: corners given as indexes into a vertex list owned elsewhere.
/// </summary>
public interface IMesh
{
	void ChangeVertexIndex(int index, int newValue);

	void Invert();
}
