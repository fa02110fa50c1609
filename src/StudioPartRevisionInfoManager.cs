using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Corrections for parts whose library file moved its origin after a release: the data folder's
/// partRevisionInfo.txt holds one RevisionInfo line each (file name, position x y z, Euler angles
/// x y z in degrees, version, tab-separated). A model saved before a revision gets that revision's
/// transform.
/// </summary>
public class StudioPartRevisionInfoManager
{
	private static readonly object syncRoot = new object();

	private static StudioPartRevisionInfoManager _instance;

	private List<RevisionInfo> revisionInfoList;

	public static StudioPartRevisionInfoManager Instance
	{
		get
		{
			lock (StudioPartRevisionInfoManager.syncRoot)
			{
				if (StudioPartRevisionInfoManager._instance == null)
				{
					StudioPartRevisionInfoManager._instance = new StudioPartRevisionInfoManager();
				}
			}
			return StudioPartRevisionInfoManager._instance;
		}
	}

	private StudioPartRevisionInfoManager()
	{
		this.revisionInfoList = new List<RevisionInfo>();
		string path = StudioPathInfoManager.MappingInfoDirectory + "partRevisionInfo.txt";
		if (!File.Exists(path))
		{
			return;
		}
		foreach (string line in File.ReadAllLines(path))
		{
			if (string.IsNullOrEmpty(line.Trim()))
			{
				continue;
			}
			try
			{
				this.revisionInfoList.Add(new RevisionInfo(line.Trim()));
			}
			catch (Exception)
			{
				Debug.Log("Part revision line skipped: " + line);
			}
		}
	}

	/// <summary>
	/// For a model saved with versionString, the transform each revised part needs: the revisions
	/// newer than that version, in file order, composed per file name.
	/// </summary>
	public Dictionary<string, Matrix4x4> getTransformDic(string versionString)
	{
		Dictionary<string, Matrix4x4> dic = new Dictionary<string, Matrix4x4>();
		if (string.IsNullOrEmpty(versionString))
		{
			return dic;
		}
		Version_Date savedVersion = new Version_Date();
		savedVersion.SetVersion(versionString);
		foreach (RevisionInfo info in this.revisionInfoList)
		{
			if (savedVersion.CompareTo(info.VersionDate) >= 0)
			{
				continue;
			}
			Matrix4x4 matrix;
			if (dic.TryGetValue(info.filename, out matrix))
			{
				dic[info.filename] = matrix * info.Transform;
			}
			else
			{
				dic.Add(info.filename, info.Transform);
			}
		}
		return dic;
	}
}
