// Stand-in for the Parabox.Stl library (pb_Stl): Importer reads an ASCII or binary STL file into
// meshes with one vertex per facet corner and the facet's normal (hard edges). A file with more
// corners than a 16 bit index buffer holds is split over several meshes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Parabox.Stl
{
	/// <summary>
	/// The handedness of the file's coordinates. STL files are normally right handed.
	/// </summary>
	public enum CoordinateSpace
	{
		Left,
		Right,
	}

	/// <summary>
	/// The file's up axis.
	/// </summary>
	public enum UpAxis
	{
		X,
		Y,
		Z,
	}

	public static class Importer
	{
		const int MaxFacetsPerMesh = 65535 / 3;

		struct Facet
		{
			public Vector3 normal;
			public Vector3 a, b, c;
		}

		/// <summary>
		/// Reads the file at path into meshes in Unity's space (left handed, Y up).
		/// </summary>
		public static Mesh[] Import(string path, CoordinateSpace space = CoordinateSpace.Right, UpAxis axis = UpAxis.Y)
		{
			byte[] bytes = File.ReadAllBytes(path);
			List<Facet> facets = IsBinary(bytes) ? ReadBinary(bytes) : ReadAscii(bytes);

			var meshes = new List<Mesh>();
			for (int start = 0; start < facets.Count; start += MaxFacetsPerMesh)
			{
				int count = Math.Min(MaxFacetsPerMesh, facets.Count - start);
				var vertices = new Vector3[count * 3];
				var normals = new Vector3[count * 3];
				var triangles = new int[count * 3];
				for (int i = 0; i < count; i++)
				{
					Facet f = facets[start + i];
					Vector3 a = ToUnitySpace(f.a, space, axis);
					Vector3 b = ToUnitySpace(f.b, space, axis);
					Vector3 c = ToUnitySpace(f.c, space, axis);
					// A mirror turns the winding round: a right handed file's corners are put in
					// the other order, so that faces seen from outside stay front faces.
					if (space == CoordinateSpace.Right)
					{
						Vector3 t = b;
						b = c;
						c = t;
					}
					int k = i * 3;
					vertices[k] = a;
					vertices[k + 1] = b;
					vertices[k + 2] = c;
					Vector3 n = Vector3.Cross(b - a, c - a);
					if (n.sqrMagnitude > 0f)
						n = n.normalized;
					else
						n = ToUnitySpace(f.normal, space, axis);
					normals[k] = normals[k + 1] = normals[k + 2] = n;
					triangles[k] = k;
					triangles[k + 1] = k + 1;
					triangles[k + 2] = k + 2;
				}
				var mesh = new Mesh();
				mesh.name = Path.GetFileNameWithoutExtension(path) + (meshes.Count > 0 ? "(" + meshes.Count + ")" : "");
				mesh.vertices = vertices;
				mesh.normals = normals;
				mesh.triangles = triangles;
				mesh.RecalculateBounds();
				meshes.Add(mesh);
			}
			return meshes.ToArray();
		}

		// Right handed files are mirrored into Unity's left handed space (one axis swap or sign
		// change), left handed ones only turned so that their up axis becomes Y.
		static Vector3 ToUnitySpace(Vector3 p, CoordinateSpace space, UpAxis axis)
		{
			if (space == CoordinateSpace.Right)
			{
				switch (axis)
				{
					case UpAxis.X: return new Vector3(p.y, p.x, p.z);
					case UpAxis.Z: return new Vector3(p.x, p.z, p.y);
					default: return new Vector3(-p.x, p.y, p.z);
				}
			}
			switch (axis)
			{
				case UpAxis.X: return new Vector3(-p.y, p.x, p.z);
				case UpAxis.Z: return new Vector3(p.x, p.z, -p.y);
				default: return p;
			}
		}

		// A binary file is an 80 byte header, a 32 bit facet count and 50 bytes a facet. An
		// ASCII file starts with "solid"; some binary headers do too, so the size decides first.
		static bool IsBinary(byte[] bytes)
		{
			if (bytes.Length >= 84)
			{
				uint count = BitConverter.ToUInt32(bytes, 80);
				if (84L + 50L * count == bytes.Length)
					return true;
			}
			string head = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 5));
			return !head.Equals("solid", StringComparison.OrdinalIgnoreCase);
		}

		static List<Facet> ReadBinary(byte[] bytes)
		{
			var facets = new List<Facet>();
			if (bytes.Length < 84)
				return facets;
			uint count = BitConverter.ToUInt32(bytes, 80);
			int offset = 84;
			for (uint i = 0; i < count && offset + 50 <= bytes.Length; i++, offset += 50)
			{
				Facet f;
				f.normal = ReadVector(bytes, offset);
				f.a = ReadVector(bytes, offset + 12);
				f.b = ReadVector(bytes, offset + 24);
				f.c = ReadVector(bytes, offset + 36);
				facets.Add(f);
			}
			return facets;
		}

		static Vector3 ReadVector(byte[] bytes, int offset)
		{
			return new Vector3(BitConverter.ToSingle(bytes, offset), BitConverter.ToSingle(bytes, offset + 4), BitConverter.ToSingle(bytes, offset + 8));
		}

		static List<Facet> ReadAscii(byte[] bytes)
		{
			var facets = new List<Facet>();
			var corners = new List<Vector3>();
			Vector3 normal = Vector3.zero;
			using (var reader = new StringReader(Encoding.ASCII.GetString(bytes)))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length == 0)
						continue;
					string keyword = parts[0].ToLowerInvariant();
					if (keyword == "facet")
					{
						corners.Clear();
						normal = parts.Length >= 5 ? ParseVector(parts, 2) : Vector3.zero;
					}
					else if (keyword == "vertex" && parts.Length >= 4)
					{
						corners.Add(ParseVector(parts, 1));
					}
					else if (keyword == "endloop" || keyword == "endfacet")
					{
						// A loop with more than three corners is taken as a fan.
						for (int i = 2; i < corners.Count; i++)
						{
							Facet f;
							f.normal = normal;
							f.a = corners[0];
							f.b = corners[i - 1];
							f.c = corners[i];
							facets.Add(f);
						}
						corners.Clear();
					}
				}
			}
			return facets;
		}

		static Vector3 ParseVector(string[] parts, int index)
		{
			return new Vector3(ParseFloat(parts[index]), ParseFloat(parts[index + 1]), ParseFloat(parts[index + 2]));
		}

		static float ParseFloat(string s)
		{
			float f;
			float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
			return f;
		}
	}
}
