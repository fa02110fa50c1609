using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Mirroring pairs read from MirroredInfo.txt: a header line, then one line a part with the
/// columns PartNameA, PartNameB, PosDx, PosDy, PosDz, RotX, RotY, RotZ (degrees) and an optional
/// status, tab-separated. An empty PartNameB marks a part that has no mirror image.
/// </summary>
public class MirroringInfoManager
{
	private static readonly object syncRoot = new object();

	private static MirroringInfoManager _instance;

	/// <summary>
	/// Entries by lowercased PartNameA.
	/// </summary>
	public Dictionary<string, MirroringInfo> partNameToMirroringInfo;

	public static MirroringInfoManager Instacne
	{
		get
		{
			lock (MirroringInfoManager.syncRoot)
			{
				if (MirroringInfoManager._instance == null)
				{
					MirroringInfoManager._instance = new MirroringInfoManager();
				}
			}
			return MirroringInfoManager._instance;
		}
	}

	private MirroringInfoManager()
	{
		this.loadMirroredPartInfo(StudioPathInfoManager.MappingInfoDirectory + "MirroredInfo.txt");
	}

	/// <summary>
	/// Reads the developer's copy of the table (DataForBuild/MirroredInfo.txt under the working
	/// folder) in place of the data folder's.
	/// </summary>
	public void loadMirroredPartInfoFromLocal()
	{
		this.loadMirroredPartInfo(Environment.CurrentDirectory + "/DataForBuild/MirroredInfo.txt");
	}

	private void loadMirroredPartInfo(string path)
	{
		this.partNameToMirroringInfo = new Dictionary<string, MirroringInfo>();
		if (!File.Exists(path))
		{
			return;
		}
		string[] lines = File.ReadAllLines(path);
		// The first line names the columns.
		for (int i = 1; i < lines.Length; i++)
		{
			string[] tokens = lines[i].Split('\t');
			if (tokens.Length < 8 || string.IsNullOrEmpty(tokens[0].Trim()))
			{
				continue;
			}
			try
			{
				MirroringInfo info = new MirroringInfo();
				info.fromPartName = tokens[0].Trim().ToLower();
				info.toPartName = tokens[1].Trim().ToLower();
				info.isNonSymetric = string.IsNullOrEmpty(info.toPartName);
				info.posDelta = new Vector3(float.Parse(tokens[2]), float.Parse(tokens[3]), float.Parse(tokens[4]));
				info.quaternion = Quaternion.Euler(float.Parse(tokens[5]), float.Parse(tokens[6]), float.Parse(tokens[7]));
				this.partNameToMirroringInfo[info.fromPartName] = info;
			}
			catch (Exception)
			{
				Debug.Log("Mirroring line skipped: " + lines[i]);
			}
		}
	}

	public MirroringInfo GetMirroringInfo(string partName)
	{
		if (string.IsNullOrEmpty(partName))
		{
			return null;
		}
		MirroringInfo info;
		if (this.partNameToMirroringInfo.TryGetValue(partName.Trim().ToLower(), out info))
		{
			return info;
		}
		return null;
	}

	/// <summary>
	/// A copy of part mirrored across the plane x = mirrorX of the space given by parentMatrix,
	/// brought back with parentMatrixInverse. The copy is the part's mirror image from the table
	/// (or the part itself), placed by mirroring both the position and the part's own x axis, then
	/// moved by the table's offset and rotation.
	/// </summary>
	public LDrawPart GetMirroredPart(LDrawPart part, float mirrorX, Matrix4x4 parentMatrix, Matrix4x4 parentMatrixInverse)
	{
		Matrix4x4 flipX = Matrix4x4.Scale(new Vector3(-1f, 1f, 1f));
		Matrix4x4 worldMirror = Matrix4x4.Translate(new Vector3(2f * mirrorX, 0f, 0f)) * flipX;
		Matrix4x4 matrix = parentMatrixInverse * worldMirror * parentMatrix * part.TransformMatrix * flipX;
		LDrawPart newPart = new LDrawPart(part);
		MirroringInfo info = this.GetMirroringInfo(part.PartName);
		if (info != null)
		{
			if (!info.isNonSymetric && info.toPartName != part.PartName.ToLower())
			{
				newPart.PartName = info.toPartName;
				newPart.Model = null;
			}
			matrix = matrix * Matrix4x4.TRS(info.posDelta, info.quaternion, Vector3.one);
		}
		newPart.TransformMatrix = matrix;
		return newPart;
	}
}
