using UnityEngine;
using System.Collections.Generic;

public enum MeshShapeType
{
	Fill,
	Tube,
	Box,
	Ribbon,
}

public class MeshShape : MonoBehaviour
{

	public MeshShapeType ShapeType = MeshShapeType.Fill;

	public bool SmoothVertical = false;
	public bool Critical = false;

	public float CriticalAngle = 30.0f;

	/// <summary>
	/// MeshShapeEditor finds these four lists by field name, so renaming one breaks that editor.
	/// </summary>
	public List<int> BackTriangles;
	public List<int> FrontTriangles;
	public List<int> BackEdgeTriangles;
	public List<int> FrontEdgeTriangles;
}
