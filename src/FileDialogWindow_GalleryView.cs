/*
 * Instantiates one prefab item per sub-folder and model under m_Grid and routes each item's click,
 * double-click, rename and remove callbacks back here. Selection lives in each item's IsSelected
 * flag; after every change UpdateSelectingPathList rebuilds the path list from those flags in list
 * order. m_anchorIndex ties arrow-key moves, Shift ranges and rename keys to the last item clicked
 * or moved to. setCurrentFolderPath has to run first, and it runs again after a delete, each time
 * clearing the selection and the anchor.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The file dialog's gallery view: one picture per sub-folder and model file of the current folder
/// (a model shows the thumbnail saved in it). A click selects (Ctrl, or Command on macOS, adds or
/// removes; Shift selects a range), a double click opens; keys go to the selected item (rename)
/// and the arrows move the selection.
/// </summary>
public class FileDialogWindow_GalleryView : MonoBehaviour
{
	public delegate void StringDelegate(string path);

	public StringDelegate onClickedFolder;
	public StringDelegate onClickedModel;
	public StringDelegate onDoubleClickedFolder;
	public StringDelegate onDoubleClickedModel;

	public UIGrid m_Grid;
	public UIScrollView m_ScrollView;
	public int m_ThumbnailSize = 128;

	const string ITEM_PREFAB = "UI Elements/FileDialog/GalleryItem";

	/// <summary>
	/// List index is the position that arrow keys, Shift ranges and the anchor use: folders first,
	/// then models, in creation order.
	/// </summary>
	List<FileDialogWindow_GalleryTexture> m_itemList = new List<FileDialogWindow_GalleryTexture>();
	List<string> m_selectingPathList = new List<string>();
	string m_currentFolderPath = string.Empty;
	string m_searchingKeyword = null;
	/// <summary>
	/// Item that the last plain or Ctrl click hit, where a Shift range starts.
	/// </summary>
	int m_anchorIndex = -1;

	public FileDialogWindow.FileDialogStyleT Style { get; set; }

	/// <summary>
	/// Paths of the selected items, in the order shown.
	/// </summary>
	public List<string> SelectingPathList
	{
		// Returns the live list, not a copy, so a caller holding it sees every later selection
		// change.
		get { return m_selectingPathList; }
	}

	public void setCurrentFolderPath(string folderPath, string searchingKeyword)
	{
		m_currentFolderPath = folderPath;
		m_searchingKeyword = searchingKeyword;

		foreach (FileDialogWindow_GalleryTexture item in m_itemList)
		{
			if (item != null)
			{
				// Destroyed at once rather than at the end of the frame, so Reposition below lays
				// out only the new items.
				DestroyImmediate(item.gameObject);
			}
		}
		m_itemList.Clear();
		m_selectingPathList.Clear();
		m_anchorIndex = -1;

		List<FileDialogWindow_ItemInfo> infos = new List<FileDialogWindow_ItemInfo>();
		infos.AddRange(FileDialogWindow.getSubFolderItems(folderPath, searchingKeyword));
		infos.AddRange(FileDialogWindow.getModelItems(folderPath, searchingKeyword, Style));

		foreach (FileDialogWindow_ItemInfo info in infos)
		{
			GameObject go = (GameObject)Instantiate(Resources.Load(ITEM_PREFAB));
			go.name = info.Name;
			go.transform.SetParent(m_Grid.transform);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;

			FileDialogWindow_GalleryTexture item = go.GetComponent<FileDialogWindow_GalleryTexture>();
			item.IsFolder = info.isFolder;
			item.Path = info.Path;
			item.Text = info.Name;
			if (!info.isFolder)
			{
				// Folders get no texture; a model without thumbnail bytes gets null.
				item.Texture = LoadThumbnail(info.Path);
			}
			item.IsSelected = false;
			item.onClick = OnClickItem;
			item.onDoubleClick = OnDoubleClickItem;
			item.onSelectRename = OnSelectRename;
			item.onSelectRemove = OnSelectRemove;
			m_itemList.Add(item);
		}

		m_Grid.Reposition();
		if (m_ScrollView != null)
		{
			m_ScrollView.ResetPosition();
		}
	}

	/// <summary>
	/// Selects the item at path (e.g. a folder just made) and starts editing its name.
	/// </summary>
	public void requestRename(string path)
	{
		// Folder paths may carry a trailing slash, so both forms match.
		int index = m_itemList.FindIndex(item => item.Path == path || item.Path == path + "/");
		if (index < 0)
		{
			return;
		}
		SelectOnly(index);
		m_itemList[index].startRename();
	}

	public void handleKey(KeyCode keycode)
	{
		if (m_itemList.Count == 0)
		{
			return;
		}
		// Up and Down jump a whole grid row. With 4 per line and the anchor on item 5, Up gives 1
		// and Down gives 9; a maxPerLine of 0 becomes a step of 1.
		int perLine = Mathf.Max(1, m_Grid.maxPerLine);
		// With no anchor, moves start from item 0, so Right selects item 1.
		int current = (m_anchorIndex < 0) ? 0 : m_anchorIndex;
		int next = -1;
		switch (keycode)
		{
			case KeyCode.LeftArrow: next = current - 1; break;
			case KeyCode.RightArrow: next = current + 1; break;
			case KeyCode.UpArrow: next = current - perLine; break;
			case KeyCode.DownArrow: next = current + perLine; break;
		}
		// Keys other than the arrows leave next at -1 and go on to the rename step; an arrow past
		// the last item is dropped.
		if (next >= 0)
		{
			if (next < m_itemList.Count)
			{
				SelectOnly(next);
				NotifyClicked(m_itemList[next]);
			}
			return;
		}

		// Rename keys go to the item that was clicked last.
		if (m_anchorIndex >= 0 && m_anchorIndex < m_itemList.Count && m_itemList[m_anchorIndex].IsSelected)
		{
			m_itemList[m_anchorIndex].handleKey(keycode);
		}
	}

	Texture LoadThumbnail(string path)
	{
		byte[] bytes = LDrawFile.ThumbnailBytesByPath(path);
		if (bytes == null)
		{
			return null;
		}
		// LoadImage replaces the texture's contents and size with the image's, so this size is
		// only the starting one.
		Texture2D texture = new Texture2D(m_ThumbnailSize, m_ThumbnailSize);
		texture.LoadImage(bytes);
		return texture;
	}

	void SelectOnly(int index)
	{
		for (int i = 0; i < m_itemList.Count; ++i)
		{
			m_itemList[i].IsSelected = (i == index);
		}
		m_anchorIndex = index;
		UpdateSelectingPathList();
	}

	void UpdateSelectingPathList()
	{
		m_selectingPathList.Clear();
		foreach (FileDialogWindow_GalleryTexture item in m_itemList)
		{
			if (item.IsSelected)
			{
				m_selectingPathList.Add(item.Path);
			}
		}
	}

	void NotifyClicked(FileDialogWindow_GalleryTexture item)
	{
		StringDelegate handler = item.IsFolder ? onClickedFolder : onClickedModel;
		if (handler != null)
		{
			handler(item.Path);
		}
	}

	void OnClickItem(FileDialogWindow_GalleryTexture item)
	{
		int index = m_itemList.IndexOf(item);
		if (index < 0)
		{
			return;
		}

		bool isMac = (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer);
		bool isToggle = isMac ? KeyboardShortCutManager.IsCommand : KeyboardShortCutManager.IsCtrl;

		if (isToggle)
		{
			item.IsSelected = !item.IsSelected;
			// The anchor moves even when the click deselects the item.
			m_anchorIndex = index;
			UpdateSelectingPathList();
		}
		else if (KeyboardShortCutManager.IsShift && m_anchorIndex >= 0)
		{
			// Shift replaces the whole selection with the range and keeps the anchor: with the
			// anchor on 2, a Shift click on 5 selects 2 to 5, and a later Shift click on 0 selects
			// 0 to 2. Without an anchor, Shift acts as a plain click.
			int min = Mathf.Min(m_anchorIndex, index);
			int max = Mathf.Max(m_anchorIndex, index);
			for (int i = 0; i < m_itemList.Count; ++i)
			{
				m_itemList[i].IsSelected = (i >= min && i <= max);
			}
			UpdateSelectingPathList();
		}
		else
		{
			SelectOnly(index);
		}

		// Fires after every click, including a toggle that deselected the item.
		NotifyClicked(item);
	}

	void OnDoubleClickItem(FileDialogWindow_GalleryTexture item)
	{
		StringDelegate handler = item.IsFolder ? onDoubleClickedFolder : onDoubleClickedModel;
		if (handler != null)
		{
			handler(item.Path);
		}
	}

	void OnSelectRename(FileDialogWindow_GalleryTexture item)
	{
		SelectOnly(m_itemList.IndexOf(item));
		item.startRename();
	}

	/// <summary>
	/// Asks first; a folder goes with everything in it.
	/// </summary>
	void OnSelectRemove(FileDialogWindow_GalleryTexture item)
	{
		DeleteCancelMessageDialog dialog = DeleteCancelMessageDialog.Instantiate();
		if (dialog == null)
		{
			return;
		}
		dialog.Text = "Do you want to delete \"" + item.Text + "\"?";
		dialog.StrValue = item.Path;
		// The folder flag is copied out now and the path comes back through StrValue, so the
		// callback never reads the item.
		bool isFolder = item.IsFolder;
		dialog.onSubmit += delegate(bool isYes, string strValue) {
			if (!isYes)
			{
				return;
			}
			if (isFolder)
			{
				if (Directory.Exists(strValue))
				{
					Directory.Delete(strValue, true);
				}
			}
			else if (File.Exists(strValue))
			{
				File.Delete(strValue);
			}
			// Reloading drops the deleted entry and clears the selection and the anchor.
			setCurrentFolderPath(m_currentFolderPath, m_searchingKeyword);
		};
	}
}
