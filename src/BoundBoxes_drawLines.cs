using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the queued lines (bounding box outlines of pointed and selected parts, guide lines) after
/// its camera renders. The lines stay until ClearLines; a dotted drawer draws each line as dashes.
/// Box corners are indexed as LDrawPart.getBoundsVertices gives them: bit 0 picks x, bit 1 y and
/// bit 2 z, each from min (0) or max (1).
/// </summary>
public class BoundBoxes_drawLines : MonoBehaviour
{
	// Dash and gap length of a dotted line, in world units.
	private const float DashLength = 2f;

	private static Material lineMaterial;

	private List<Vector3> lineStarts = new List<Vector3>();

	private List<Vector3> lineEnds = new List<Vector3>();

	private List<Color> lineColors = new List<Color>();

	public bool IsDottedLine
	{
		get;
		set;
	}

	public void ClearLines()
	{
		this.lineStarts.Clear();
		this.lineEnds.Clear();
		this.lineColors.Clear();
	}

	public void addLine(Vector3 start, Vector3 end, Color color)
	{
		this.lineStarts.Add(start);
		this.lineEnds.Add(end);
		this.lineColors.Add(color);
	}

	/// <summary>
	/// The twelve edges of the box whose eight corners are given: each joins two corners that differ
	/// in one axis. Row i holds the two ends of edge i.
	/// </summary>
	public Vector3[,] getOutlinesForVertices(Vector3[] vertices)
	{
		Vector3[,] lines = new Vector3[12, 2];
		int count = 0;
		for (int i = 0; i < 8; i++)
		{
			for (int bit = 1; bit < 8; bit <<= 1)
			{
				if ((i & bit) == 0)
				{
					lines[count, 0] = vertices[i];
					lines[count, 1] = vertices[i | bit];
					count++;
				}
			}
		}
		return lines;
	}

	public void addOutlinesForVertices(Vector3[] vertices, Color color)
	{
		this.addOutlinesForVertices(this.getOutlinesForVertices(vertices), color);
	}

	public void addOutlinesForVertices(Vector3[,] lines, Color color)
	{
		for (int i = 0; i < lines.GetLength(0); i++)
		{
			this.addLine(lines[i, 0], lines[i, 1], color);
		}
	}

	private static void createLineMaterial()
	{
		if (BoundBoxes_drawLines.lineMaterial == null)
		{
			BoundBoxes_drawLines.lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
			BoundBoxes_drawLines.lineMaterial.hideFlags = HideFlags.HideAndDontSave;
			BoundBoxes_drawLines.lineMaterial.SetInt("_ZTest", 8);
			BoundBoxes_drawLines.lineMaterial.SetInt("_ZWrite", 0);
			BoundBoxes_drawLines.lineMaterial.SetInt("_Cull", 0);
		}
	}

	private void OnPostRender()
	{
		if (!base.enabled || this.lineStarts.Count == 0)
		{
			return;
		}
		BoundBoxes_drawLines.createLineMaterial();
		BoundBoxes_drawLines.lineMaterial.SetPass(0);
		GL.PushMatrix();
		GL.Begin(GL.LINES);
		for (int i = 0; i < this.lineStarts.Count; i++)
		{
			GL.Color(this.lineColors[i]);
			Vector3 start = this.lineStarts[i];
			Vector3 end = this.lineEnds[i];
			if (!this.IsDottedLine)
			{
				GL.Vertex(start);
				GL.Vertex(end);
				continue;
			}
			float length = Vector3.Distance(start, end);
			Vector3 direction = (length > 0f) ? ((end - start) / length) : Vector3.zero;
			for (float t = 0f; t < length; t += DashLength * 2f)
			{
				GL.Vertex(start + direction * t);
				GL.Vertex(start + direction * Mathf.Min(t + DashLength, length));
			}
		}
		GL.End();
		GL.PopMatrix();
	}
}
