/*
 * A browsing window for picking files, used for opening, importing, saving, save-as and three
 * kinds of export. Instance builds it from a prefab; Start then caches child widgets, wires
 * handlers, sets the mode's labels and loads a folder. Setting CurrentFolderPath normalizes the
 * path and refreshes the folder tree and either the list or the gallery view. Folder path, sort
 * key, sort direction and view mode are static, so they carry over to the next window, while
 * back/forward history lives in two per-window stacks. Confirm, double-click and overwrite-prompt
 * paths hand chosen paths to onClickOpen in most branches and then destroy the window.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Lives on the prefab root and finds its widgets by child name under TitleArea, NavigationArea,
/// Contents and BottomArea, so renaming those children breaks the lookups in getChildComponents and
/// initEventHandler.
/// </summary>
public class FileDialogWindow : MonoBehaviour
{
	/// <summary>
	/// Sort keys read by getSubFolderItems and getModelItems; Type has no comparer there, so
	/// folders keep GetDirectories order and files keep getModelsPath's path-sorted order.
	/// </summary>
	public enum SortType
	{
		Type,
		Name,
		Date,
		Size
	}

	/// <summary>
	/// Callback shape for onClickOpen: the chosen full paths, usually a single entry, more only
	/// when several gallery items were selected in Open or Import mode.
	/// </summary>
	public delegate void StringArrayDelegate(string[] filePaths);

	/// <summary>
	/// The mode decides the title and button text, which extensions are listed, which extension is
	/// appended to a typed name, and what confirming does.
	/// </summary>
	public enum FileDialogStyleT {
        Open,
        Import,
        ExportAsLDraw,
        ExportPOV,
        ExportImage,
        Save,
        SaveAs
    }

    /// <summary>
    /// Every call site checks it for null, so a window with no listener still closes normally.
    /// Open/Import pass the selection; the export modes pass a one-element array holding the final
    /// name with its extension added.
    /// </summary>
    public StringArrayDelegate onClickOpen;

    protected UILabel uiLabelTitle;

    protected Transform trsBackwardFolderBtn;
    protected Transform trsForwardFolderBtn;
    protected Transform trsParentFolderBtn;
    protected UILabel uiLabelCurrentFolderPath;
    protected UIInput uiInputSearch;

    protected UIButton uiButtonBackwardFolder;
    protected UIButton uiButtonForwardFolder;
    protected UIButton uiButtonParentFolder;

    /// <summary>
    /// Back stack of folders; entries are pushed by addFolderPathToVisitHistory and by
    /// OnClickForwardFolder, and popped by OnClickBackwardFolder.
    /// </summary>
    protected Stack<string> folderVisitHistory = new Stack<string>();
    /// <summary>
    /// Forward stack; it is filled only by going back and is emptied whenever a new folder is
    /// entered through addFolderPathToVisitHistory.
    /// </summary>
    protected Stack<string> folderVisitHistoryReverse = new Stack<string>();

    protected Transform trsContents;

    protected UIToggle uiToggleListView;
    protected UIToggle uiToggleGalleryView;
    protected UILabel uiLabelSortByDropDown;

    protected FileDialogWindow_FolderTreeView folderTreeView;
    protected FileDialogWindow_ListView listView;
    protected FileDialogWindow_GalleryView galleryView;

    protected Transform trsOpenOrSaveBtn;
    protected Transform trsNewFolderBtn;
    protected Transform trsFileNameBox;

    protected UILabel uiLabelOpenOrSaveBtn;
    protected UIButton uiButtonOpenOrSave;
    protected UIInput uiInputFileName;

    /// <summary>
    /// Static, so the last chosen sort survives closing the window; the static listing helpers read
    /// it directly instead of taking it as a parameter.
    /// </summary>
    protected static SortType mSortType = SortType.Name;

    /// <summary>
    /// Null after initSearchBox; the listing helpers treat both null and empty as no filter.
    /// </summary>
    protected string mSearchingKeyword;

    /// <summary>
    /// Drives the confirm button: updateOpenOrSaveButtonState enables it only while this list is
    /// non-empty. In save/export modes it holds the folder plus the typed name; in open modes it
    /// holds clicked model paths.
    /// </summary>
    protected List<string> mSelectedItemPathList = new List<string>();

    /// <summary>
    /// Static so a new window reopens in the last folder. The setter stores it as a full path
    /// ending in a separator, which lets code build child paths by plain concatenation.
    /// </summary>
    protected static string mCurrentFolderPath;
    public FileDialogStyleT style;
    /// <summary>
    /// Static choice between list and gallery view; Start copies it into the two tab toggles.
    /// </summary>
    public static bool IsListView;

    /// <summary>
    /// Flipped when the same sort key is chosen twice in a row, reset to ascending when the key
    /// changes.
    /// </summary>
    protected static bool mIsSortReverse;

    /// <summary>
    /// Set at the end of getChildComponents; lets the folder refresh methods run before Start has
    /// cached the widgets.
    /// </summary>
    protected bool isGetChildComponents;

    /// <summary>
    /// Creates a window in the given mode. Unity runs Start later, not inside Instantiate, so the
    /// style assigned here is already in place when Start calls setSaveOrOpen.
    /// </summary>
    public static FileDialogWindow Instance(FileDialogStyleT style = FileDialogStyleT.Open)
    {
        // instance

        GameObject go = (GameObject)(GameObject.Instantiate(Resources.Load("UI Elements/FileDialog/FileDialogWindow")));
        // Requires an active object named PanelForOverlay; GameObject.Find returns null otherwise
        // and this line throws.
        go.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        // Dragging by the title bar is kept inside the first UIRoot's panel so the window cannot
        // be dragged off screen.
        UIDragObject dragObj = go.transform.Find("TitleArea").GetComponent<UIDragObject>();
        dragObj.restrictWithinPanel = true;
        dragObj.contentRect = go.GetComponent<UIWidget>();
        dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        FileDialogWindow wnd = go.transform.GetComponent<FileDialogWindow>();
        wnd.style = style;

        return wnd;
    }

    /// <summary>
    /// Assigning a folder navigates to it; the getter returns the shared static path.
    /// </summary>
    public string CurrentFolderPath  
    {
        get
        {
            return mCurrentFolderPath;
        }
        set
        {
            // Compares the raw value with the stored, normalized one, so only an exact match skips
            // the refresh.
            if (mCurrentFolderPath == value)
            {
                return;
            }

            mCurrentFolderPath = value;
            // Example: "/Users/x/Models" becomes "/Users/x/Models/" on macOS before
            // Path.GetFullPath resolves it; the trailing separator is what later concatenations
            // such as CurrentFolderPath + file name rely on.
            if (!mCurrentFolderPath.EndsWith("/") && !mCurrentFolderPath.EndsWith("\\"))
            {
                mCurrentFolderPath += Path.DirectorySeparatorChar;
            }

            mCurrentFolderPath = Path.GetFullPath(mCurrentFolderPath);

            // init selected files
            if (this.style == FileDialogStyleT.Import || this.style == FileDialogStyleT.Open)
            {
                mSelectedItemPathList.Clear();
            }

            updateCurrentFolderPath();
            updateOpenOrSaveButtonState();
        }
    }

    /// <summary>
    /// Full refresh for a new folder: the search box is cleared first so the new listing is not
    /// filtered by the keyword typed in the previous folder.
    /// </summary>
    protected void updateCurrentFolderPath()
    {
        // prepare components, processing child data refreshing
        if (!isGetChildComponents)
        {
            getChildComponents();
        }
        
        // init search box
        initSearchBox();

        uiLabelCurrentFolderPath.text = mCurrentFolderPath;
        refreshCurrentFolder(mSearchingKeyword, mSortType);
        updateNivigationButtons();
        updateOpenOrSaveButtonState();
    }

    /// <summary>
    /// Back is available only while the back stack has entries, forward only while the forward
    /// stack does; the disabled look is set explicitly along with turning the component off.
    /// </summary>
    protected void updateNivigationButtons()
    {
        if (folderVisitHistory.Count != 0)
        {
            uiButtonBackwardFolder.enabled = true;
        }
        else
        {
            uiButtonBackwardFolder.enabled = false;
            uiButtonBackwardFolder.state = UIButtonColor.State.Disabled;
        }

        if (folderVisitHistoryReverse.Count != 0)
        {
            uiButtonForwardFolder.enabled = true;
        }
        else
        {
            uiButtonForwardFolder.enabled = false;
            uiButtonForwardFolder.state = UIButtonColor.State.Disabled;
        }
    }

    /// <summary>
    /// Confirm action, chosen by style. Save modes write through BelleMexWrapper here; export modes
    /// write nothing themselves and only hand the final path to onClickOpen. An existing target
    /// opens the overwrite prompt instead, and the window then stays open until that prompt is
    /// answered.
    /// </summary>
    protected virtual void OnClickOpenOrSave()
    {
        if (this.style == FileDialogStyleT.Import || this.style == FileDialogStyleT.Open)
        {
            if (onClickOpen != null)
            {
                onClickOpen(mSelectedItemPathList.ToArray());
            }

            Close();
        }
        else if (this.style == FileDialogStyleT.Save || style == FileDialogStyleT.SaveAs)
        {
            // An empty file name does nothing and leaves the window open.
            if (!String.IsNullOrEmpty(uiInputFileName.value))
            {
                string name = CurrentFolderPath + uiInputFileName.value;

				// The check is case-sensitive: "house" becomes "<folder>house.io", and "House.IO"
				// becomes "House.IO.io".
				if (!name.EndsWith (".io")) {
					name += ".io";
				}
					
                // True for an existing file or folder of that name, so a folder with the same name
                // also triggers the overwrite prompt.
                if (checkNameDuplicationPath(name))
                {
                    showSaveCancelMessageDialog(name);
                }
                else
                {
                    BelleMexWrapper.Instance.saveModelToLocalFileSystem(name);
                    if (onClickOpen != null)
                    {
                        // Receives the selection list, not the name built above.
                        onClickOpen(mSelectedItemPathList.ToArray());
                    }
                    Close();
                }
            }
        }
        else if (this.style == FileDialogStyleT.ExportAsLDraw)
        {
            if (!String.IsNullOrEmpty(uiInputFileName.value))
            {
                string name = CurrentFolderPath + uiInputFileName.value;

                // Either LDraw extension is kept as typed; any other name gets ".ldr".
                if (!name.EndsWith(".ldr") && !name.EndsWith(".mpd"))
                {
                    name += ".ldr";
                }

                if (checkNameDuplicationPath(name))
                {
                    showSaveCancelMessageDialog(name);
                }
                else
                {
                    if (onClickOpen != null)
                    {
                        onClickOpen(new string[]{name});
                    }
                    Close();
                }
            }
        }
        else if (style == FileDialogStyleT.ExportPOV)
        {
            if (!String.IsNullOrEmpty(uiInputFileName.value))
            {
                string name = CurrentFolderPath + uiInputFileName.value;

                if (!name.EndsWith(".pov"))
                {
                    name += ".pov";
                }

                if (checkNameDuplicationPath(name))
                {
                    showSaveCancelMessageDialog(name);
                }
                else
                {
                    if (onClickOpen != null)
                    {
                        onClickOpen(new string[]{name});
                    }
                    Close();
                }
            }
        }
        else if (style == FileDialogStyleT.ExportImage)
        {
            if (!String.IsNullOrEmpty(uiInputFileName.value))
            {
                string name = CurrentFolderPath + uiInputFileName.value;
                // The extension follows the image format currently set in the render preferences,
                // the same one init used to prefill the name.
                string ie = RenderPref.ImageExtension(RenderPref.Instance.ImageFormat);
                if (!name.EndsWith(ie))
                {
                    name += ie;
                }

                if (checkNameDuplicationPath(name))
                {
                    showSaveCancelMessageDialog(name);
                }
                else
                {
                    if (onClickOpen != null)
                    {
                        onClickOpen(new string[]{name});
                    }
                    Close();
                }            
            }
        }
        else
        {
            if (mSelectedItemPathList.Count != 0)
            {
                if (onClickOpen != null)
                {
                    onClickOpen(mSelectedItemPathList.ToArray());
                }

                Close();
            }
        }
    }

    /// <summary>
    /// Re-lists on every change of the search text; the keyword is kept so view switches keep the
    /// same filter.
    /// </summary>
    protected void OnChangedSearchingText()
    {
        mSearchingKeyword = uiInputSearch.value;
        refreshCurrentFolder(mSearchingKeyword, mSortType);
    }

    /// <summary>
    /// Example: back stack [A], current B; after this, current is A and the forward stack is [B].
    /// The current folder is pushed before the setter replaces it.
    /// </summary>
    public void OnClickBackwardFolder()
    {
        if (folderVisitHistory.Count == 0)
        {
            return;
        }

        string backwardFolderPath = folderVisitHistory.Pop();
        folderVisitHistoryReverse.Push(CurrentFolderPath);

        CurrentFolderPath = backwardFolderPath;
    }

    /// <summary>
    /// Mirror of going back: the current folder goes onto the back stack and the popped one becomes
    /// current.
    /// </summary>
    public void OnClickForwardFolder()
    {
        if (folderVisitHistoryReverse.Count == 0)
        {
            return;
        }

        string forwardFolderPath = folderVisitHistoryReverse.Pop();
        folderVisitHistory.Push(CurrentFolderPath);

        CurrentFolderPath = forwardFolderPath;
    }
    /// <summary>
    /// Up-one-level button; it shares moveToParentFolder with the keyboard shortcut.
    /// </summary>
    public void OnClickParentFolder()
    {
        moveToParentFolder();
    }

    protected void OnClickCancel()
    {
        Close();
    }

    /// <summary>
    /// Also wired to folder double-clicks in both views, so every entry into a subfolder is
    /// recorded in the back history and clears the forward stack.
    /// </summary>
    protected void OnClickedFolderInFolderTreeView(string path)
    {
        addFolderPathToVisitHistory(CurrentFolderPath);

        // A path ending in "/" is used as is; otherwise a "/" is added before the setter
        // normalizes it.
        if (path.EndsWith("/"))
        {
            CurrentFolderPath = path;
        }
        else
        {
            CurrentFolderPath = path + "/";
        }
    }

    /// <summary>
    /// List view keeps a single selection; gallery view copies its own multi-selection and adds the
    /// clicked path only if it is not already there.
    /// </summary>
    protected void OnClickedModel(string path)
    {
        if (IsListView)
        {
            mSelectedItemPathList.Clear();
            mSelectedItemPathList.Add(path);
        }
        else
        {
            mSelectedItemPathList.Clear();
            mSelectedItemPathList.AddRange(galleryView.SelectingPathList);

            if (!mSelectedItemPathList.Contains(path))
            {
                mSelectedItemPathList.Add(path);
            }
        }

        // In save and export modes a click on an existing file copies its name into the file-name
        // box, so confirming targets that file.
        if (style == FileDialogStyleT.Save || style == FileDialogStyleT.SaveAs 
            || style == FileDialogStyleT.ExportAsLDraw || style == FileDialogStyleT.ExportPOV
            || style == FileDialogStyleT.ExportImage)
        {
            uiInputFileName.value = extractFolderNameFromPath(path);
        }

        updateOpenOrSaveButtonState();
    }

    /// <summary>
    /// A single click on a folder drops any file selection, which disables the confirm button.
    /// </summary>
    protected void OnClickedFolder(string path)
    {
        mSelectedItemPathList.Clear();
        updateOpenOrSaveButtonState();
    }

    /// <summary>
    /// Double-click on a file acts at once according to the mode, without the confirm button.
    /// </summary>
    protected void OnDoubleClickedModel(string path)
    {
        if (style == FileDialogStyleT.Open || style == FileDialogStyleT.Import)
        {
            if (onClickOpen != null)
            {
                string[] a = {path};
                onClickOpen(a);

                Close();
                return;

            }
        }

        // open as
        if (style == FileDialogStyleT.Open || style == FileDialogStyleT.Import)
        {
            // Reached only when onClickOpen is null, because the branch above returns when a
            // listener exists.
            BelleMexWrapper.Instance.openModelByPath(path, false);
            Close();
        }
        else if (style == FileDialogStyleT.Save || style == FileDialogStyleT.SaveAs)
        {
            string filePath = path;
            // The double-clicked file comes from the listing, so it normally still exists and this
            // leads to the overwrite prompt.
            if (checkNameDuplicationPath(path))
            {
                showSaveCancelMessageDialog(filePath); // show save dialog
            }
            else
            {
                BelleMexWrapper.Instance.saveModelToLocalFileSystem(filePath);
                Close();
            }
        }
        else if (style == FileDialogStyleT.ExportAsLDraw)
        {
            string filePath = path;
            if (checkNameDuplicationPath(path))
            {
                showSaveCancelMessageDialog(filePath); // show save dialog
            }
            else
            {
                BelleMexWrapper.Instance.exportModelToLocalFileSystemAsLDraw(path);
                Close();
            }
        }
        else if (style == FileDialogStyleT.ExportPOV)
        {
            string filePath = path;
            if (checkNameDuplicationPath(path))
            {
                showSaveCancelMessageDialog(filePath); // show save dialog
            }
            else
            {
                Close();
            }
        }
        else if (style == FileDialogStyleT.ExportImage)
        {
            string filePath = path;
            if (checkNameDuplicationPath(path))
            {
                showSaveCancelMessageDialog(filePath); // show save dialog
            }
            else
            {
                Close();
            }
        }
    }

    /// <summary>
    /// Clears the search and re-reads the folder from disk with no filter.
    /// </summary>
    protected void OnClickRefreshBtn()
    {
        // init search box
        initSearchBox();

        refreshCurrentFolder(mSearchingKeyword, mSortType);
    }

    /// <summary>
    /// Creates a uniquely named folder, then asks the active view to start renaming it. The folder
    /// must be created and the view refreshed first, otherwise the view has no item for that path
    /// to rename.
    /// </summary>
    protected void OnClickNewFolder()
    {
        string newFolderName = getNewFolderName();

        addNewFolderInCurrentFolder(newFolderName);

        if (IsListView)
        {
            listView.requestRename(mCurrentFolderPath + newFolderName);
        }
        else
        {
            galleryView.requestRename(mCurrentFolderPath + newFolderName);
        }
    }

    /// <summary>
    /// Hooked to both tab toggles; a toggle that reads false leaves IsListView unchanged. Only the
    /// newly active view is re-listed with the current keyword, and the folder tree is left as it
    /// is.
    /// </summary>
    protected void OnChangedViewStyle()
    {
        if (uiToggleListView.value)
        {
            FileDialogWindow.IsListView = true;
        }
        if (uiToggleGalleryView.value)
        {
            FileDialogWindow.IsListView = false;
        }

        if (IsListView)
        {
            listView.setCurrentFolderPath(mCurrentFolderPath, mSearchingKeyword);
        }
        else
        {
            galleryView.setCurrentFolderPath(mCurrentFolderPath, mSearchingKeyword);
        }
    }

    /// <summary>
    /// Example: folder "/Users/x/Models/" plus typed "car" gives the selection
    /// ["/Users/x/Models/car"]; a blank box empties the selection and disables the confirm button.
    /// </summary>
    protected void OnChangeNewFileName()
    {
        string path = CurrentFolderPath + uiInputFileName.value;
        mSelectedItemPathList.Clear();
        if (uiInputFileName.value != null && uiInputFileName.value.Length != 0)
        {
            mSelectedItemPathList.Add(path);
        }

        updateOpenOrSaveButtonState();
    }

    /// <summary>
    /// Any menu text other than Type, Name or Date maps to Size. Routing through OnClickCellHeader
    /// means choosing the current key again flips the direction.
    /// </summary>
    protected void OnSelectSortDropDown(SBMenuItem item)
    {
        SortType sortType;

        if (item.OriginalText.Equals("Type"))
        {
            sortType = SortType.Type;
        }
        else if (item.OriginalText.Equals("Name"))
        {
            sortType = SortType.Name;
        }
        else if (item.OriginalText.Equals("Date"))
        {
            sortType = SortType.Date;
        }
        else 
        {
            sortType = SortType.Size;
        }

        OnClickCellHeader(sortType);
    }

    /// <summary>
    /// Views and widgets anchored to the tree view re-layout when its width changes.
    /// </summary>
    protected void OnChangedFolderViewWidth ()
    {
        trsContents.BroadcastMessage("UpdateAnchors");
    }

    /// <summary>
    /// Example: Name is active and ascending; choosing Name gives descending, then choosing Date
    /// gives ascending by date. The listing helpers pick up the change through the static fields.
    /// </summary>
    protected void OnClickCellHeader(SortType sortType)
    {
        if (mSortType == sortType)
        {
            mIsSortReverse = !mIsSortReverse;
        }
        else
        {
            mSortType = sortType;
            mIsSortReverse = false;
        }

        uiLabelSortByDropDown.text = sortType.ToString();

        refreshCurrentFolder(mSearchingKeyword, mSortType);
    }

    /// <summary>
    /// Asks before overwriting path. Either answer closes the whole file window, so declining also
    /// abandons the operation. If the prompt cannot be created, nothing happens and the window
    /// stays open.
    /// </summary>
    protected void showSaveCancelMessageDialog(string path)
    {
        DeleteCancelMessageDialog dialog = DeleteCancelMessageDialog.Instantiate();
        if (dialog == null)
        {
            return;
        }
        dialog.Text = "Your input model name is already existed in this folder. Do you want to overwrite?";
        dialog.TextInYesBtn = "Yes, Save!";

        // The path travels through the dialog and returns as strValue, so the handler does not
        // depend on the file-name box still holding the same text.
        dialog.StrValue = path;
        dialog.onSubmit += delegate(bool isYes, string strValue) {
            if (isYes)
            {
                // Export modes only pass the path on; every other mode saves the model to it and
                // then reports it.
                if (style == FileDialogStyleT.ExportAsLDraw 
                    || style == FileDialogStyleT.ExportPOV
                    || style == FileDialogStyleT.ExportImage)
                {
                    if (onClickOpen != null)
                    {
                        onClickOpen(new string[] { strValue });
                    }
                }
                else
                {
                    BelleMexWrapper.Instance.saveModelToLocalFileSystem(strValue);
                    
                    if (onClickOpen != null)
                    {
                        onClickOpen(new string[] { strValue });
                    }
                }
                
            }

            Close();
        };

        // Placed on the overlay panel when one exists, then reset to unit scale at the panel's
        // centre.
        GameObject panelOverlay = GameObject.Find("PanelForOverlay");
        
        if(panelOverlay != null)
        {
            dialog.transform.SetParent(panelOverlay.transform);
        }
        
        dialog.transform.localScale = Vector3.one;
        dialog.transform.localPosition = Vector3.zero;
    }


    /// <summary>
    /// Checks the exact path for either a folder or a file.
    /// </summary>
    public static bool checkNameDuplicationPath(string path)
    {
        bool isDuplicated = false;
        if (Directory.Exists(path) || File.Exists(path))
        {
            isDuplicated = true;
        }

        return isDuplicated;
    }

    /// <summary>
    /// Same check, relative to the shared current folder, whose trailing separator makes the plain
    /// concatenation valid.
    /// </summary>
    public static bool checkNameDuplicationInCurrentFolder(string newName)
    {
        bool isDuplicated = false;

        string path = mCurrentFolderPath + newName;
        if (Directory.Exists(path) || File.Exists(path))
        {
            isDuplicated = true;
        }
        
        return isDuplicated;    
    }

    /// <summary>
    /// Example: with "new folder" present the result is "new folder (2)"; if that exists too, the 2
    /// is replaced to give "new folder (3)". Only visible folder names are compared: files and
    /// hidden or system folders are not listed, and a clash with one of those makes
    /// addNewFolderInCurrentFolder create nothing.
    /// </summary>
    public static string getNewFolderName()
    {
        string newFolderName = "new folder";

        List<string> subFolderPaths = getSubFoldersPath(mCurrentFolderPath, null);
        List<string> subFolderNames = extractFolderNamesFromPaths(subFolderPaths);
        int i = 2;
        while (subFolderNames.Contains(newFolderName))
        {
            // The first clash adds the " (n)" suffix; later ones swap the previous number for the
            // next.
            if (newFolderName.Contains("("))
            {
                newFolderName = newFolderName.Replace((i - 1).ToString(), i.ToString());
            }
            else
            {
                newFolderName = newFolderName + " (" + i + ")";
            }
            i++;
        }

        return newFolderName;
    }

    /// <summary>
    /// Null names and folders that already exist are skipped silently. Directory.CreateDirectory
    /// can throw for invalid names or missing permissions, and that exception is not caught here.
    /// </summary>
    protected void addNewFolderInCurrentFolder(string newFolderName)
    {
        if (newFolderName == null)
        {
            return;
        }

        string newFolderPath = CurrentFolderPath + newFolderName;
        if (Directory.Exists(newFolderPath))
        {
            return;
        }

        Directory.CreateDirectory(newFolderPath);

        refreshCurrentFolder(mSearchingKeyword, mSortType);
    }

    /// <summary>
    /// Builds a folder item from the directory's metadata; the date string joins local short date
    /// and time with ", ", and ToFileTime gives a number that orders by time.
    /// </summary>
    protected FileDialogWindow_ItemInfo createNewFolderInfo(string newFolderName, string path, DirectoryInfo directoryInfo)
    {
        FileDialogWindow_ItemInfo info = new FileDialogWindow_ItemInfo
        {
            isFolder = true,
            Path = path,
            Name = directoryInfo.Name, 
            DateString = directoryInfo.LastWriteTime.ToShortDateString() + ", " + directoryInfo.LastWriteTime.ToShortTimeString(), 
            DateFloat = directoryInfo.LastWriteTime.ToFileTime(), 
            Size = 0f 
        };
        
        return info;
    }

    /// <summary>
    /// Skips a push that would repeat the folder on top of the stack. A new navigation empties the
    /// forward stack, the same way a web browser does.
    /// </summary>
    protected void addFolderPathToVisitHistory(string folderPath)
    {
        if (folderVisitHistory.Count != 0 && folderVisitHistory.Peek().Equals(folderPath))
        {
            return;
        }

        folderVisitHistoryReverse.Clear();
        folderVisitHistory.Push(folderPath);
    }
    
    /// <summary>
    /// Resets both the input value and its visible label, and sets the keyword to null so the next
    /// listing is unfiltered.
    /// </summary>
    protected void initSearchBox()
    {
        if (uiInputSearch == null)
        {
            getChildComponents();
        }
        
        uiInputSearch.value = string.Empty;
        uiInputSearch.GetComponent<UILabel>().text = "Search here...";
        mSearchingKeyword = null;
    }

    /// <summary>
    /// Only the active view is re-listed; the other one catches up when OnChangedViewStyle switches
    /// to it.
    /// </summary>
    protected void refreshCurrentFolder(string searchingKeyword, SortType sortType)
    {
        if (!isGetChildComponents)
        {
            getChildComponents();
        }
        
        folderTreeView.setCurrentFolderPath(mCurrentFolderPath);
        folderTreeView.refresh();

        if (IsListView)
        {
            listView.setCurrentFolderPath(mCurrentFolderPath, searchingKeyword);
        }
        else
        {
            galleryView.setCurrentFolderPath(mCurrentFolderPath, searchingKeyword);
        }
    }

    /// <summary>
    /// Destroys the whole window object; OnDestroy then detaches the keyboard handler.
    /// </summary>
    protected void Close()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Save and export modes show the file-name box and New Folder button; Open and Import hide
    /// both. The style is also pushed into both views.
    /// </summary>
    protected void setSaveOrOpen()
    {
        if (this.style == FileDialogStyleT.Save)
        {
            uiLabelTitle.text = "Save...";
            uiLabelOpenOrSaveBtn.text = "Save";
            trsFileNameBox.gameObject.SetActive(true);
            trsNewFolderBtn.gameObject.SetActive(true);
        }
        else if (this.style == FileDialogStyleT.SaveAs)
        {
            uiLabelTitle.text = "Save As...";
            uiLabelOpenOrSaveBtn.text = "Save";
            trsFileNameBox.gameObject.SetActive(true);
            trsNewFolderBtn.gameObject.SetActive(true);
        }else if (this.style == FileDialogStyleT.ExportAsLDraw)
        {
            uiLabelTitle.text = "Export as LDraw...";
            uiLabelOpenOrSaveBtn.text = "Export";
            trsFileNameBox.gameObject.SetActive(true);
            trsNewFolderBtn.gameObject.SetActive(true);
        }else if (this.style == FileDialogStyleT.ExportPOV)
        {
            uiLabelTitle.text = "Export as POV-Ray";
            uiLabelOpenOrSaveBtn.text = "Export";
            trsFileNameBox.gameObject.SetActive(true);
            trsNewFolderBtn.gameObject.SetActive(true);
        }
        else if (this.style == FileDialogStyleT.ExportImage)
        {
            uiLabelTitle.text = "Export as an image";
            uiLabelOpenOrSaveBtn.text = "Export";
            trsFileNameBox.gameObject.SetActive(true);
            trsNewFolderBtn.gameObject.SetActive(true);
        }
        else if (this.style == FileDialogStyleT.Open)
        {
            uiLabelTitle.text = "Open...";
            uiLabelOpenOrSaveBtn.text = "Open";
            trsFileNameBox.gameObject.SetActive(false);
            trsNewFolderBtn.gameObject.SetActive(false);
        }
        else if (this.style == FileDialogStyleT.Import)
        {
            uiLabelTitle.text = "Import...";
            uiLabelOpenOrSaveBtn.text = "Import";
            trsFileNameBox.gameObject.SetActive(false);
            trsNewFolderBtn.gameObject.SetActive(false);
        }

        galleryView.Style = style;
        listView.Style = style;
    }

    /// <summary>
    /// Splits on '/' only. Examples: "/a/b" gives "b", "/a/b/" gives "" because of the trailing
    /// slash, "/" gives "/", and "name" with no slash comes back unchanged.
    /// </summary>
    public static string extractFolderNameFromPath(string folderPath)
    {
        int i = folderPath.LastIndexOf('/');

        if (i == -1)
        {
            return folderPath;
        }

        if (i == 0 && folderPath.Length == 1)
        {
            return folderPath;
        }

        return folderPath.Substring(i + 1);
    }

    /// <summary>
    /// Each path goes through getFullPath first, so backslashes become '/' before the last segment
    /// is taken; the output keeps the input order.
    /// </summary>
    public static List<string> extractFolderNamesFromPaths(List<string> folderPaths)
    {
        List<string> folderNames = new List<string>();

        for (int i = 0; i < folderPaths.Count; ++i)
        {
            string path = getFullPath(folderPaths[i]);
            string folderName = extractFolderNameFromPath(path);
            folderNames.Add(folderName);
        }

        return folderNames;
    }

    /// <summary>
    /// Example on macOS: "/Users/x/Models" stays the same, because the root "/" is put back in
    /// front of "Users/x/Models". Any backslash in the resolved path is turned into '/'.
    /// </summary>
    public static string getFullPath(string path)
    {    
        string fp = Path.GetFullPath(path);
        fp = fp.Replace("\\", "/");          
        
        if(fp.StartsWith("/"))
        {
            fp = Directory.GetDirectoryRoot(fp) + fp.Substring(1);
        }
        
        // A result starting with "." has its dot replaced by the process's current directory.
        if(fp.StartsWith(".")){
            fp = Directory.GetCurrentDirectory() + '/' + fp.Substring(1);
        }

        return fp;
    }

    /// <summary>
    /// Builds one item per visible subfolder that matches the keyword and sorts them by the shared
    /// static key. Folder sizes are always 0.
    /// </summary>
    public static List<FileDialogWindow_ItemInfo> getSubFolderItems(string folderPath, string searchingKeyword)
    {
        List<string> subfolderPaths = getSubFoldersPath(folderPath, searchingKeyword);

        List<FileDialogWindow_ItemInfo> subfolderInfos = new List<FileDialogWindow_ItemInfo>();

        foreach (string path in subfolderPaths)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            
            FileDialogWindow_ItemInfo info = new FileDialogWindow_ItemInfo();
            info.isFolder = true;
            info.Path = path;
            info.Name = directoryInfo.Name;
            info.DateString = directoryInfo.LastWriteTime.ToShortDateString() + ", " + directoryInfo.LastWriteTime.ToShortTimeString();
            info.DateFloat = directoryInfo.LastWriteTime.ToFileTime();
            info.Size = 0f;
           
            subfolderInfos.Add(info);
        }

        // Name order uses string.CompareTo; the reversed form swaps the operands.
        if (mSortType == FileDialogWindow.SortType.Name)
        {
            subfolderInfos.Sort((FileDialogWindow_ItemInfo x, FileDialogWindow_ItemInfo y) => {
                if (FileDialogWindow.mIsSortReverse)
                {
                    return y.Name.CompareTo(x.Name);
                }
                return x.Name.CompareTo(y.Name);
            });
        }
        else if (mSortType == FileDialogWindow.SortType.Date)
        {
            // Ascending puts the oldest folder first; reversed puts the newest first.
            subfolderInfos.Sort((FileDialogWindow_ItemInfo x, FileDialogWindow_ItemInfo y) => {
                if (FileDialogWindow.mIsSortReverse)
                {
                    if (x.DateFloat == y.DateFloat)
                    {
                        return 0;
                    }
                    else if (x.DateFloat > y.DateFloat)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }

                if (x.DateFloat == y.DateFloat)
                {
                    return 0;
                }
                else if (x.DateFloat > y.DateFloat)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            });
        }
        else if (mSortType == FileDialogWindow.SortType.Size)
        {
            // All folder sizes are 0, so every pair compares equal; List.Sort is not stable, so
            // the resulting order is not guaranteed.
            subfolderInfos.Sort((FileDialogWindow_ItemInfo x, FileDialogWindow_ItemInfo y) => {
                if (FileDialogWindow.mIsSortReverse)
                {
                    if (x.Size == y.Size)
                    {
                        return 0;
                    }
                    else if (x.Size > y.Size)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }

                if (x.Size == y.Size)
                {
                    return 0;
                }
                else if (x.Size > y.Size)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            });
        }

        return subfolderInfos;
    }

    /// <summary>
    /// Same as getSubFolderItems, but for files of the mode's extensions, with Size set to the file
    /// length in bytes.
    /// </summary>
    public static List<FileDialogWindow_ItemInfo> getModelItems(string folderPath, string searchingKeyword, 
        FileDialogStyleT style = FileDialogStyleT.Open)
    {
        List<string> modelPaths = getModelsPath(folderPath, searchingKeyword, style);

        List<FileDialogWindow_ItemInfo> modelInfos = new List<FileDialogWindow_ItemInfo>();

        foreach (string path in modelPaths)
        {
            FileInfo fileInfo = new FileInfo(path);
           
            FileDialogWindow_ItemInfo info = new FileDialogWindow_ItemInfo();
            info.isFolder = false;
            info.Path = path;
            info.Name = fileInfo.Name;
            info.DateString = fileInfo.LastWriteTime.ToShortDateString() + ", " + fileInfo.LastWriteTime.ToShortTimeString();
            info.DateFloat = fileInfo.LastWriteTime.ToFileTime();
            info.Size = fileInfo.Length;
           
            modelInfos.Add(info);
        }

        if (mSortType == FileDialogWindow.SortType.Name)
        {
            modelInfos.Sort((FileDialogWindow_ItemInfo x, FileDialogWindow_ItemInfo y) => {
                if (FileDialogWindow.mIsSortReverse)
                {
                    return y.Name.CompareTo(x.Name);
                }
                return x.Name.CompareTo(y.Name);
            });
        }
        else if (mSortType == FileDialogWindow.SortType.Date)
        {
            modelInfos.Sort((FileDialogWindow_ItemInfo x, FileDialogWindow_ItemInfo y) => {
                if (FileDialogWindow.mIsSortReverse)
                {
                    if (x.DateFloat == y.DateFloat)
                    {
                        return 0;
                    }
                    else if (x.DateFloat > y.DateFloat)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }

                if (x.DateFloat == y.DateFloat)
                {
                    return 0;
                }
                else if (x.DateFloat > y.DateFloat)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            });
        }
        else if (mSortType == FileDialogWindow.SortType.Size)
        {
            modelInfos.Sort((FileDialogWindow_ItemInfo x, FileDialogWindow_ItemInfo y) => {
                if (FileDialogWindow.mIsSortReverse)
                {
                    if (x.Size == y.Size)
                    {
                        return 0;
                    }
                    else if (x.Size > y.Size)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }

                if (x.Size == y.Size)
                {
                    return 0;
                }
                else if (x.Size > y.Size)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            });
        }

        return modelInfos;
    }

    /// <summary>
    /// Hidden folders are left out; system folders are always left out by the overload below.
    /// </summary>
    public static List<string> getSubFoldersPath(string folderPath, string searchingKeyword = null)
    {
        return getSubFoldersPath (folderPath, searchingKeyword, false);
    }

    /// <summary>
    /// A folder that does not exist gives an empty list. The keyword is matched case-insensitively
    /// against the folder name only, and results are absolute paths.
    /// </summary>
    public static List<string> getSubFoldersPath(string folderPath, string searchingKeyword, bool withHidden)
    {
        List<string> subfolderPaths = new List<string>();

        DirectoryInfo rootDirInfo = new DirectoryInfo(folderPath);

        if (rootDirInfo.Exists)
        {
            DirectoryInfo[] subDirInfos = rootDirInfo.GetDirectories();

            foreach (DirectoryInfo subDirInfo in subDirInfos)
            {
                if(((subDirInfo.Attributes & FileAttributes.System) > 0))
                {
                    continue;
                }
				if(!withHidden && ((subDirInfo.Attributes & FileAttributes.Hidden) > 0))
				{
					continue;
				}

                if (searchingKeyword != null && searchingKeyword != string.Empty)
                {
                    if (!subDirInfo.Name.ToLower().Contains(searchingKeyword.ToLower()))
                    {
                        continue;
                    }
                }

                subfolderPaths.Add(subDirInfo.FullName);
            }
        }

        return subfolderPaths;
    }

    /// <summary>
    /// The listed extensions depend on the mode: Open and Import list every model format.
    /// Directory.GetFiles throws if folderPath does not exist, unlike the subfolder lookup.
    /// </summary>
    public static List<string> getModelsPath(string folderPath, string searchingKeyword, 
        FileDialogStyleT style = FileDialogStyleT.Open)
    {
        List<string> modelPaths = new List<string>();
        if (style == FileDialogStyleT.Open || style == FileDialogStyleT.Import)
        {
            modelPaths.AddRange(Directory.GetFiles(folderPath, "*.io"));
            modelPaths.AddRange(Directory.GetFiles(folderPath, "*.ldr"));
            modelPaths.AddRange(Directory.GetFiles(folderPath, "*.mpd"));
            modelPaths.AddRange(Directory.GetFiles(folderPath, "*.lxf"));
            modelPaths.AddRange(Directory.GetFiles(folderPath, "*.lxfml"));
        }
        else if (style == FileDialogStyleT.Save || style == FileDialogStyleT.SaveAs)
        {
            modelPaths.AddRange(Directory.GetFiles(folderPath, "*.io"));
        }
        else if (style == FileDialogStyleT.ExportAsLDraw)
        {
            modelPaths.AddRange(Directory.GetFiles(folderPath, "*.ldr"));
            modelPaths.AddRange(Directory.GetFiles(folderPath, "*.mpd"));
        }
        else if (style == FileDialogStyleT.ExportPOV)
        {
            modelPaths.AddRange(Directory.GetFiles(folderPath, "*.pov"));
        }
        else if (style == FileDialogStyleT.ExportImage)
        {
            modelPaths.AddRange(Directory.GetFiles(folderPath, "*.png"));
            modelPaths.AddRange(Directory.GetFiles(folderPath, "*.jpg"));
            modelPaths.AddRange(Directory.GetFiles(folderPath, "*.bmp"));
        }

        // The keyword is matched against the whole path, not just the file name; in
        // "/Users/x/cars/" the keyword "car" keeps every file.
        if (searchingKeyword != null && searchingKeyword != string.Empty)
        {
            // Mismatches are collected first and removed afterwards, because removing from
            // modelPaths inside its own foreach would throw.
            List<string> notMatchedPathList = new List<string>();

            foreach (string path in modelPaths)
            {
                if (!path.ToLower().Contains(searchingKeyword.ToLower()))
                {
                    notMatchedPathList.Add(path);
                }
            }

            foreach (string notMatchedPath in notMatchedPathList)
            {
                modelPaths.Remove(notMatchedPath);
            }
        }

        // The result is sorted by full path, so files of different extensions end up mixed
        // together.
        modelPaths.Sort();

        return modelPaths;
    }

    /// <summary>
    /// Navigation shortcuts use left Command on macOS and left Alt elsewhere: Up goes to the
    /// parent, Left goes back, Right goes forward. Any key not used as a shortcut goes to the
    /// active view.
    /// </summary>
    protected void OnKey(KeyCode keycode)
    {
        bool isSpecial = false;

        if (Application.platform == RuntimePlatform.OSXEditor 
            || Application.platform == RuntimePlatform.OSXPlayer)
        {
            switch (keycode)
            {
                // Shortcut - Up : parent folder
                case KeyCode.UpArrow:
                    if (Input.GetKey(KeyCode.LeftCommand))
                    {
                        moveToParentFolder();
                        isSpecial = true;
                    }
                    break;
                
                // Shortcut - Left : Backward 
                case KeyCode.LeftArrow:
                    if (Input.GetKey(KeyCode.LeftCommand))
                    {
                        OnClickBackwardFolder();
                        isSpecial = true;
                    }
                    break;
                
                // Shortcut - Right : Forward
                case KeyCode.RightArrow:
                    if (Input.GetKey(KeyCode.LeftCommand))
                    {
                        OnClickForwardFolder();
                        isSpecial = true;
                    }
                    break;
            }

        }
        else  
        {
            switch (keycode)
            {
                // Shortcut - Left : Backward 
                case KeyCode.LeftArrow:
                    if (Input.GetKey(KeyCode.LeftAlt))
                    {
                        OnClickBackwardFolder();
                        isSpecial = true;
                    }
                    break;
                
                // Shortcut - Right : Forward
                case KeyCode.RightArrow:
                    if (Input.GetKey(KeyCode.LeftAlt))
                    {
                        OnClickForwardFolder();
                        isSpecial = true;
                    }
                    break;
                
                // Shortcut - Up : parent folder
                case KeyCode.UpArrow:
                    if (Input.GetKey(KeyCode.LeftAlt))
                    {
                        moveToParentFolder();
                        isSpecial = true;
                    }
                    break;
                    
            }
        }


        if (!isSpecial)
        {
            if (IsListView)
            {
                listView.handleKey(keycode);
            }
            else
            {
                galleryView.handleKey(keycode);
            }
        }
    }

    /// <summary>
    /// Example: "/Users/x/Models/" is trimmed to "/Users/x/Models", its parent "/Users/x" is
    /// assigned, and the setter adds the separator back. Going up does not push onto the back
    /// stack.
    /// </summary>
    protected void moveToParentFolder()
    {
        if (mCurrentFolderPath != null
            && mCurrentFolderPath.EndsWith(string.Empty + Path.DirectorySeparatorChar))
        {
            CurrentFolderPath = Directory.GetParent(mCurrentFolderPath.Substring(0, mCurrentFolderPath.Length - 1)).FullName;
        }
    }

    protected void updateOpenOrSaveButtonState()
    {
        if (mSelectedItemPathList.Count != 0)
        {
            uiButtonOpenOrSave.isEnabled = true;
        }
        else
        {
            uiButtonOpenOrSave.isEnabled = false;
        }
    }

    /// <summary>
    /// Must run after getChildComponents, because it subscribes to the cached buttons and inputs.
    /// Folder double-clicks in both views reuse the tree handler so they enter history, and only
    /// the list view reports header clicks.
    /// </summary>
    protected virtual void initEventHandler()
    {
        Transform trsTitleArea = transform.Find("TitleArea");
        Transform trsNav = transform.Find("NavigationArea");
        // This local shadows the trsContents field; both refer to the same child.
        Transform trsContents = transform.Find("Contents");
        Transform trsBottomArea = transform.Find("BottomArea");


        EventDelegate.Add(trsTitleArea.Find("CloseButton").GetComponent<UIButton>().onClick, OnClickCancel);

        EventDelegate.Add(uiButtonBackwardFolder.onClick, OnClickBackwardFolder);
        EventDelegate.Add(uiButtonForwardFolder.onClick, OnClickForwardFolder);
        EventDelegate.Add(uiButtonParentFolder.onClick, OnClickParentFolder);
            
            
        EventDelegate.Add(trsNav.Find("CurrentFolderAddress").Find("RefreshBtn").GetComponent<UIButton>().onClick, OnClickRefreshBtn);

        EventDelegate.Add(uiInputSearch.onChange, OnChangedSearchingText);

        Transform trsControlPanel = trsContents.Find("ControlPanel");

        // Subscribed with +=, so running this setup twice would call the sort handler twice for
        // one selection.
        trsControlPanel.Find("PanelForSortDropDown").Find("DropDownMenuForSort").GetComponent<DropDownList>().onItemSelect += OnSelectSortDropDown;
        
        EventDelegate.Add(trsControlPanel.Find("tab_ListView").GetComponent<UIToggle>().onChange, OnChangedViewStyle);
        EventDelegate.Add(trsControlPanel.Find("tab_GalleryView").GetComponent<UIToggle>().onChange, OnChangedViewStyle);

        // FolderTreeView
        folderTreeView.onClickFolder = OnClickedFolderInFolderTreeView;
        folderTreeView.GetComponent<UIWidget>().onChange += OnChangedFolderViewWidth;


        listView.onDoubleClickedFolder = OnClickedFolderInFolderTreeView;
        listView.onDoubleClickedModel = OnDoubleClickedModel;
        listView.onClickedModel = OnClickedModel;
        listView.onClickedFolder = OnClickedFolder;
        listView.onClickCellHeader = OnClickCellHeader;

        galleryView.onDoubleClickedFolder = OnClickedFolderInFolderTreeView;
        galleryView.onDoubleClickedModel = OnDoubleClickedModel;
        galleryView.onClickedModel = OnClickedModel;
        galleryView.onClickedFolder = OnClickedFolder;

        // new folder
        EventDelegate.Add(trsNewFolderBtn.GetComponent<UIButton>().onClick, OnClickNewFolder);

        // bottom area
        EventDelegate.Add(trsBottomArea.Find("CancelButton").GetComponent<UIButton>().onClick, OnClickCancel);
        EventDelegate.Add(trsBottomArea.Find("OpenOrSaveButton").GetComponent<UIButton>().onClick, OnClickOpenOrSave);
        EventDelegate.Add(uiInputFileName.onChange, OnChangeNewFileName);

        // Pressing Enter in the file-name box confirms, the same as the button.
        EventDelegate.Add(uiInputFileName.onSubmit, OnClickOpenOrSave);
    }
    
    /// <summary>
    /// Looks up the widgets by fixed child paths and caches them. A missing child throws here, and
    /// the flag is set only after every lookup has succeeded.
    /// </summary>
    protected virtual void getChildComponents()
    {
        if (isGetChildComponents)
        {
            return;
        }
        
        Transform trsTitleArea = transform.Find("TitleArea");
        Transform trsNav = transform.Find("NavigationArea");
        trsContents = transform.Find("Contents");

        uiLabelTitle = trsTitleArea.Find("Label").GetComponent<UILabel>();
        
        trsBackwardFolderBtn = trsNav.Find("BackwardFolder");
        uiButtonBackwardFolder = trsBackwardFolderBtn.GetComponent<UIButton>();
        trsForwardFolderBtn = trsNav.Find("ForwardFolder");
        uiButtonForwardFolder = trsForwardFolderBtn.GetComponent<UIButton>();
        trsParentFolderBtn = trsNav.Find("ParentFolder");
        uiButtonParentFolder = trsParentFolderBtn.GetComponent<UIButton>();

        uiLabelCurrentFolderPath = trsNav.Find("CurrentFolderAddress").Find("Label").GetComponent<UILabel>();
        uiInputSearch = trsNav.Find("SearchBox").Find("text").GetComponent<UIInput>();

        trsBackwardFolderBtn = trsNav.Find("BackwardFolder");
        trsForwardFolderBtn = trsNav.Find("ForwardFolder");

        Transform trsControlPanel = trsContents.Find("ControlPanel");

        trsNewFolderBtn = trsControlPanel.Find("NewFolderButton");
        uiToggleListView = trsControlPanel.Find("tab_ListView").GetComponent<UIToggle>();
        uiToggleGalleryView = trsControlPanel.Find("tab_GalleryView").GetComponent<UIToggle>();
        uiLabelSortByDropDown = trsControlPanel.Find("PanelForSortDropDown").Find("DropDownMenuForSort").Find("Label").GetComponent<UILabel>();

        folderTreeView = trsContents.Find("FolderTreeView").GetComponent<FileDialogWindow_FolderTreeView>();
        listView = trsContents.Find("Views").Find("ListView").GetComponent<FileDialogWindow_ListView>();
        galleryView = trsContents.Find("Views").Find("GalleryView").GetComponent<FileDialogWindow_GalleryView>();

        Transform trsBottomArea = transform.Find("BottomArea");
        trsOpenOrSaveBtn = trsBottomArea.Find("OpenOrSaveButton");
        trsFileNameBox = trsBottomArea.Find("FileNameBox");

        uiLabelOpenOrSaveBtn = trsOpenOrSaveBtn.Find("Label").GetComponent<UILabel>();
        uiButtonOpenOrSave = trsOpenOrSaveBtn.GetComponent<UIButton>();
        uiInputFileName = trsFileNameBox.GetComponent<UIInput>();
        
        isGetChildComponents = true;
    }

    /// <summary>
    /// Prefills the file name from the active model: for example a model named "Castle" gives
    /// "Castle_Copy.io" in Save As, "Castle.ldr" for LDraw export and "Castle.pov" for POV export.
    /// Every mode except Save, Open and Import needs a loaded model here.
    /// </summary>
    private void init()
    {
        updateOpenOrSaveButtonState();
    
        switch (style)
        {
        case FileDialogStyleT.ExportPOV:
            uiInputFileName.value = BelleMex.Instance.LoadedFile.ActiveModel.ModelName + ".pov";
            uiInputFileName.isSelected = true;
            break;
        case FileDialogStyleT.ExportImage:
            string ie = RenderPref.ImageExtension(RenderPref.Instance.ImageFormat);
            uiInputFileName.value = BelleMex.Instance.LoadedFile.ActiveModel.ModelName + ie;
            uiInputFileName.isSelected = true;
            break;
        case FileDialogStyleT.ExportAsLDraw:
            uiInputFileName.value = BelleMex.Instance.LoadedFile.ActiveModel.ModelName + ".ldr";
            uiInputFileName.isSelected = true;
            break;
        case FileDialogStyleT.SaveAs:
            uiInputFileName.value = BelleMex.Instance.LoadedFile.ActiveModel.ModelName + "_Copy.io";
            uiInputFileName.isSelected = true;
			break;
		case FileDialogStyleT.Save:
			if (uiInputFileName != null) {
				uiInputFileName.isSelected = true;
			}
            break;
        }
    }

    /// <summary>
    /// Setup order matters: widgets first, then handlers, then labels. The first window of a
    /// session starts in the app folder through the setter. Later windows re-list the stored folder
    /// directly, because assigning the same value would hit the setter's early return.
    /// </summary>
    protected void Start()
    {
        // get child components and init event handlers
        getChildComponents();
        initEventHandler();
        
        
        // set texts for save/open.
        setSaveOrOpen();
        updateNivigationButtons();
        
        // refresh current folder
        if(CurrentFolderPath == null)
        {
            CurrentFolderPath = StudioPathInfoManager.AppFolderPath;
        }
        else
        {
            updateCurrentFolderPath();
        }

        // Syncs the tabs to the remembered view mode after the folder has been listed.
        uiToggleGalleryView.value = !IsListView;
        uiToggleListView.value = IsListView;

        init();
    }

    /// <summary>
    /// Detaches OnKey from the shared key event so a destroyed window gets no further key presses.
    /// </summary>
    protected void OnDestroy()
    {
        if (KeyboardShortCutManager.onKey != null)
        {
            KeyboardShortCutManager.onKey -= this.OnKey;
        }
    }
}
