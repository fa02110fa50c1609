/*
 * Enumerates point orientation, the triangulation algorithm and triangulation mode options.
 */
namespace Poly2Tri
{
	public enum Orientation
	{
		CW,
		CCW,
		Collinear,
	}

	public enum TriangulationAlgorithm
	{
		DTSweep,
	}

	public enum TriangulationMode
	{
		Unconstrained,
		Constrained,
		Polygon,
	}
}
