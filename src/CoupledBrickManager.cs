using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Parts that are used together (the halves of a hinge, a turntable's top and base): the data
/// folder's coupledBricks.txt holds one group a line, LDraw file names separated by tabs. A part's
/// coupled items are the other parts of every group it is in.
/// </summary>
public class CoupledBrickManager
{
	private static readonly object syncRoot = new object();

	private static CoupledBrickManager _instance;

	private Dictionary<string, HashSet<string>> coupledItemsMap;

	public static CoupledBrickManager Instacne
	{
		get
		{
			lock (CoupledBrickManager.syncRoot)
			{
				if (CoupledBrickManager._instance == null)
				{
					CoupledBrickManager._instance = new CoupledBrickManager();
				}
			}
			return CoupledBrickManager._instance;
		}
	}

	private CoupledBrickManager()
	{
		this.coupledItemsMap = new Dictionary<string, HashSet<string>>();
		string path = StudioPathInfoManager.MappingInfoDirectory + "coupledBricks.txt";
		if (!File.Exists(path))
		{
			return;
		}
		foreach (string line in File.ReadAllLines(path))
		{
			string[] names = line.Trim().ToLower().Split(new char[]
			{
				'\t'
			}, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < names.Length; i++)
			{
				HashSet<string> items;
				if (!this.coupledItemsMap.TryGetValue(names[i], out items))
				{
					items = new HashSet<string>();
					this.coupledItemsMap.Add(names[i], items);
				}
				for (int j = 0; j < names.Length; j++)
				{
					if (j != i)
					{
						items.Add(names[j]);
					}
				}
			}
		}
	}

	/// <summary>
	/// The LDraw file names coupled with the part, or null for a part without any.
	/// </summary>
	public ICollection<string> getCoupledItems(string ldrawItemNo)
	{
		if (string.IsNullOrEmpty(ldrawItemNo))
		{
			return null;
		}
		HashSet<string> items;
		if (this.coupledItemsMap.TryGetValue(ldrawItemNo.Trim().ToLower(), out items))
		{
			return items;
		}
		return null;
	}
}
