/*
 * Shows a folder's contents in an SBTable and routes row clicks, key presses and header clicks to
 * delegates set by the owning window. Sub-folders come first, then model files filtered by Style
 * and an optional search keyword. m_itemInfoList holds the data behind the rows, m_selectedIndex
 * indexes into it, and rows are matched back to entries by their names. The table is built once by
 * init, which runs from Start or from the first setCurrentFolderPath, whichever comes first.
 * Header clicks only report a SortType.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The file dialog's list view: one table row per sub-folder and model file of the current folder
/// with its name, date and size. A click selects a row, a double click (or Return) opens it, the
/// arrow keys move the selection, and a click on a column title asks the window to sort by it.
/// </summary>
public class FileDialogWindow_ListView : MonoBehaviour
{
	public delegate void StringDelegate(string path);
	public delegate void SortTypeDelegate(FileDialogWindow.SortType sortType);

	public StringDelegate onClickedFolder;
	public StringDelegate onClickedModel;
	public StringDelegate onDoubleClickedFolder;
	public StringDelegate onDoubleClickedModel;
	public SortTypeDelegate onClickCellHeader;

	public SBTable m_Table;
	public int m_RowHeight = 22;

	const string COLUMN_NAME = "Name";
	const string COLUMN_DATE = "Date Modified";
	const string COLUMN_SIZE = "Size";

	/// <summary>
	/// Replaced in full on each reload; m_selectedIndex points into this list.
	/// </summary>
	List<FileDialogWindow_ItemInfo> m_itemInfoList = new List<FileDialogWindow_ItemInfo>();
	string m_currentFolderPath = string.Empty;
	string m_searchingKeyword = null;
	/// <summary>
	/// -1 means nothing is selected, and every reload resets it to -1.
	/// </summary>
	int m_selectedIndex = -1;
	bool m_isInitialized = false;

	/// <summary>
	/// Which model files are listed (the window's open, import, save or export style).
	/// </summary>
	public FileDialogWindow.FileDialogStyleT Style { get; set; }

	/// <summary>
	/// Rebuilds the list and the table from disk, and keeps the folder and keyword so a rename can
	/// reload the same view.
	/// </summary>
	public void setCurrentFolderPath(string folderPath, string searchingKeyword)
	{
		init();
		m_currentFolderPath = folderPath;
		m_searchingKeyword = searchingKeyword;

		m_itemInfoList.Clear();
		m_itemInfoList.AddRange(FileDialogWindow.getSubFolderItems(folderPath, searchingKeyword));
		m_itemInfoList.AddRange(FileDialogWindow.getModelItems(folderPath, searchingKeyword, Style));
		// The selection is cleared because indices into the old list no longer apply.
		m_selectedIndex = -1;

		m_Table.resetTableContents();
		foreach (FileDialogWindow_ItemInfo info in m_itemInfoList)
		{
			List<SBTable_CellData> row = new List<SBTable_CellData>();

			SBTable_CellData cell = new SBTable_CellData(info.Name);
			cell.CellType = SBTable.CellType.TextWithIcon;
			cell.SpriteName = info.isFolder ? "folder" : null;
			row.Add(cell);

			row.Add(new SBTable_CellData(info.DateString));

			// Folders show "--" but still carry their Size as the sort value.
			cell = new SBTable_CellData(info.isFolder ? "--" : SizeText(info.Size));
			cell.CellType = SBTable.CellType.Number;
			// Sorting uses the raw byte count, not the text, so "900 B" sorts below "1.5 KB".
			cell.ValueForSorting = info.Size;
			row.Add(cell);

			m_Table.addRow(row);
		}
	}

	/// <summary>
	/// Asks for a new name of the item at path (e.g. a folder just made) and renames it on disk.
	/// </summary>
	public void requestRename(string path)
	{
		// Both forms are tried because a listed folder path may end in a slash.
		int index = m_itemInfoList.FindIndex(info => info.Path == path || info.Path == path + "/");
		// If the item is not in the list, for example because the keyword filters it out, its name
		// and kind are read from the disk instead.
		string oldName = (index >= 0) ? m_itemInfoList[index].Name : Path.GetFileName(path.TrimEnd('/'));
		bool isFolder = (index >= 0) ? m_itemInfoList[index].isFolder : Directory.Exists(path);
		if (index >= 0)
		{
			Select(index);
		}

		TextInputWindow window = TextInputWindow.Instantiate("New name", "Rename");
		window.DefaultText = oldName;
		window.onSubmit += (string newName) =>
		{
			newName = newName.Trim();
			// An empty or unchanged name closes the prompt without touching the disk.
			if (string.IsNullOrEmpty(newName) || newName == oldName)
			{
				return;
			}
			string oldPath = path.TrimEnd('/');
			// The path "a/b/" is trimmed to "a/b", so the new name is placed in the same parent
			// folder "a".
			string newPath = Path.Combine(Path.GetDirectoryName(oldPath), newName);
			// If a file or folder already has the new name, nothing is renamed and no message is
			// shown.
			if (Directory.Exists(newPath) || File.Exists(newPath))
			{
				return;
			}
			if (isFolder)
			{
				Directory.Move(oldPath, newPath);
			}
			else
			{
				File.Move(oldPath, newPath);
			}
			// Reloading re-reads the folder so the new name appears; this also clears the
			// selection.
			setCurrentFolderPath(m_currentFolderPath, m_searchingKeyword);
		};
	}

	public void handleKey(KeyCode keycode)
	{
		if (m_itemInfoList.Count == 0)
		{
			return;
		}
		switch (keycode)
		{
			case KeyCode.UpArrow:
				// With nothing selected (-1), both Up and Down select row 0; both keys stop at the
				// ends of the list.
				Select(Mathf.Max(0, m_selectedIndex - 1));
				// A keyboard move reports like a click, so the same click handlers run.
				NotifyClicked();
				break;
			case KeyCode.DownArrow:
				Select(Mathf.Min(m_itemInfoList.Count - 1, m_selectedIndex + 1));
				NotifyClicked();
				break;
			case KeyCode.Return:
			case KeyCode.KeypadEnter:
				// Does nothing when no row is selected.
				NotifyDoubleClicked();
				break;
		}
	}

	/// <summary>
	/// Uses 1024-based units with at most one decimal: 1023 stays "1023 B" and 1536 becomes "1.5
	/// KB".
	/// </summary>
	static string SizeText(float size)
	{
		if (size < 1024f)
		{
			return size.ToString("0") + " B";
		}
		if (size < 1024f * 1024f)
		{
			return (size / 1024f).ToString("0.#") + " KB";
		}
		return (size / (1024f * 1024f)).ToString("0.#") + " MB";
	}

	/// <summary>
	/// Rows are named by their data index.
	/// </summary>
	int IndexOfRow(SBTable_Row row)
	{
		int index;
		// A non-numeric or out-of-range name gives -1, which callers treat as no row.
		if (int.TryParse(row.name, out index) && index >= 0 && index < m_itemInfoList.Count)
		{
			return index;
		}
		return -1;
	}

	void Select(int index)
	{
		m_selectedIndex = index;
		// Only each row's selection sprite is switched on or off; rows without one are skipped.
		foreach (SBTable_Row row in m_Table.RowList)
		{
			if (row == null)
			{
				continue;
			}
			Transform selection = row.transform.Find("SpriteForSelection");
			if (selection != null)
			{
				selection.gameObject.SetActive(IndexOfRow(row) == index);
			}
		}
	}

	void NotifyClicked()
	{
		if (m_selectedIndex < 0)
		{
			return;
		}
		FileDialogWindow_ItemInfo info = m_itemInfoList[m_selectedIndex];
		// The folder or the model handler is chosen by the entry's kind, and a null handler drops
		// the event.
		StringDelegate handler = info.isFolder ? onClickedFolder : onClickedModel;
		if (handler != null)
		{
			handler(info.Path);
		}
	}

	void NotifyDoubleClicked()
	{
		if (m_selectedIndex < 0)
		{
			return;
		}
		FileDialogWindow_ItemInfo info = m_itemInfoList[m_selectedIndex];
		StringDelegate handler = info.isFolder ? onDoubleClickedFolder : onDoubleClickedModel;
		if (handler != null)
		{
			handler(info.Path);
		}
	}

	void OnClickRow(SBTable_Row row)
	{
		int index = IndexOfRow(row);
		if (index < 0)
		{
			return;
		}
		Select(index);
		NotifyClicked();
	}

	void OnDoubleClickRow(SBTable_Row row)
	{
		int index = IndexOfRow(row);
		if (index < 0)
		{
			return;
		}
		Select(index);
		NotifyDoubleClicked();
	}

	/// <summary>
	/// The window sorts (the table's own sort is replaced).
	/// </summary>
	void OnClickHeader(SBTable_CellHeader cellHeader)
	{
		// Any header other than date or size, the name column included, requests a name sort.
		if (onClickCellHeader == null)
		{
			return;
		}
		string text = cellHeader.HeaderData.Text;
		if (text == COLUMN_DATE)
		{
			onClickCellHeader(FileDialogWindow.SortType.Date);
		}
		else if (text == COLUMN_SIZE)
		{
			onClickCellHeader(FileDialogWindow.SortType.Size);
		}
		else
		{
			onClickCellHeader(FileDialogWindow.SortType.Name);
		}
	}

	void init()
	{
		// This guard makes the columns and callbacks get set up only once.
		if (m_isInitialized)
		{
			return;
		}
		m_isInitialized = true;

		if (m_Table == null)
		{
			m_Table = GetComponentInChildren<SBTable>();
		}
		// The column order here must match the cell order built in setCurrentFolderPath: name,
		// date, size.
		m_Table.createTable(
			new List<string> { COLUMN_NAME, COLUMN_DATE, COLUMN_SIZE },
			new List<int> { 320, 160, 100 },
			new List<SBTable.CellType> { SBTable.CellType.TextWithIcon, SBTable.CellType.Text, SBTable.CellType.Number },
			new List<NGUIText.Alignment> { NGUIText.Alignment.Left, NGUIText.Alignment.Left, NGUIText.Alignment.Right },
			m_RowHeight, true);
		// These are assignments, so they replace any earlier callbacks on the table.
		m_Table.onClickedRow = OnClickRow;
		m_Table.onDoubleClickedRow = OnDoubleClickRow;
		m_Table.onClickHeaderCell = OnClickHeader;
	}

	void Start()
	{
		init();
	}
}
