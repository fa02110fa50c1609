/*
 * Fills the Open Recent menu from the saved recent-model paths and handles its clicks. Paths are
 * listed from the last list entry to the first. Each shows only the text after its final directory
 * separator, while the full path is kept as the item value. Clicking an entry opens that path, and
 * Clear Recent List empties the saved list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class OpenRecentMenuItem : MonoBehaviour
{
	void Start()
	{
		SBMenuItem_Style6 menuItem = GetComponent<SBMenuItem_Style6>();
		for (int i = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count - 1; i >= 0; i--)
		{
			string fileName = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList[i];
			string showingFileName;
			// For example, with separator / the path folder/sub/car displays as car; a path with
			// no separator is shown whole.
			if (fileName.Contains("" + Path.DirectorySeparatorChar))
			{
				showingFileName = fileName.Substring(fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
			} else {
				showingFileName = fileName;
			}
			SBMenuItemInfo itemInfo = new SBMenuItemInfo(showingFileName, false, false);
			itemInfo.Value = fileName;
			menuItem.subItems.Add(itemInfo);
		}

		if (Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count > 0)
		{
			SBMenuItemInfo separateLine = new SBMenuItemInfo(string.Empty, true, false);
			menuItem.subItems.Add(separateLine);

			SBMenuItemInfo itemInfo = new SBMenuItemInfo("Clear Recent List", false, false);
			menuItem.subItems.Add(itemInfo);
		}
		else
		{
			SBMenuItemInfo itemInfo = new SBMenuItemInfo("Clear Recent List", false, false,true);
			menuItem.subItems.Add(itemInfo);
		}

		menuItem.init();

		menuItem.onClickItem += OnClickSubItem;
	}

	void OnClickSubItem(SBMenuItem item)
	{
		if (item.HasChild)
		{
			return;
		}

		RecentlyOpenedModels recentlyOpened = Preferences.Instance.RecentlyOpenedModels;
		if (item.OriginalText == "Clear Recent List")
		{
			
			recentlyOpened.Clear();	
			return;
		}

		BelleMexWrapper.Instance.openModelByPath(item.mValue,false);
	}
}
