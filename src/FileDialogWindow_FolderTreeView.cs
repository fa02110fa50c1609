/*
 * Builds and maintains the root level of a file dialog's folder tree. The root rows are a "My PC"
 * header, well-known user folders and one row per drive or mounted volume, all placed in a UIFlow
 * inside a scroll view. Start resolves the child components and draws the rows. Update then polls
 * twice a second and redraws everything whenever the number of drives changes. Each row is a
 * FileDialogWindow_FolderTreeView_FolderItem. Folder clicks from a row are passed on through
 * onClickFolder, and collapse events make this view lay out the flow again and refresh the
 * scrollbars.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FileDialogWindow_FolderTreeView:MonoBehaviour
{
    public delegate void StringDelegate ( string path );
    /// <summary>
    /// Receives the full path of any clicked row, including nested rows, whose clicks are relayed
    /// upward through each parent item's own handler.
    /// </summary>
    public StringDelegate onClickFolder;
    
    

    
    /// <summary>
    /// Holds the top-level rows keyed by their normalized full path; Dictionary.Add throws on a
    /// duplicate key, which is why the home-directory rows check ContainsKey first.
    /// </summary>
    Dictionary<string,FileDialogWindow_FolderTreeView_FolderItem> subFoldersMap = new Dictionary<string, FileDialogWindow_FolderTreeView_FolderItem>();
    
    
    
    /// <summary>
    /// These three are resolved by getComponents from the "Scroll View/Flow" children and are null
    /// until it runs.
    /// </summary>
    Transform trsFlow;
    UIFlow uiFlow;
    UIScrollView uiScrollView;
    
    /// <summary>
    /// Normalized path handed to each top-level row as it is created; rows drawn earlier keep the
    /// value they were given.
    /// </summary>
    string mCurrentFolderPath = string.Empty;
    
    string getFolderPath ( string driveName ,GameObject goFolderItem )
    {
        string selectedDriveName = string.Empty;
        string preName = string.Empty;
        string totalName = string.Empty;
        GameObject selectedItem = goFolderItem;
        totalName += selectedItem.name;
        while ( preName == "Scroll View" )
        {
            selectedItem = selectedItem.transform.parent.parent.gameObject;
            totalName += selectedItem.name;
            preName = selectedItem.transform.parent.parent.name;
            Debug.Log(totalName);
        }
        selectedDriveName = totalName;
        return selectedDriveName;
    }
    
    /// <summary>
    /// Rebuilds the whole root list from scratch: it clears old rows, adds the header, then adds
    /// platform folders and drives, and finally lays the flow out once.
    /// </summary>
    void drawMyPCFolders ()
    {
        // Ensures the flow references exist even if this runs before Start has resolved them.
        if ( uiFlow == null )
        {
            getComponents();
        }
        List<Transform> children = uiFlow.GetChildList();
        // DestroyImmediate removes the old rows at once rather than at frame end, so Reposition
        // below sees only the new children.
        foreach ( Transform trsChild in children )
        {
            DestroyImmediate(trsChild.gameObject);
        }
        // Cleared together with the destroyed rows so later ContainsKey checks reflect only what
        // is on screen.
        subFoldersMap.Clear();
        
        
        // add my pc item
        string title = "My PC";
        GameObject goFolderItem = null;
        // item
        goFolderItem = Instantiate(Resources.Load("UI Elements/FileDialog/FolderItem")) as GameObject;
        // The header is built by hand rather than through drawFolder: it has no folder path, no
        // click handlers and is not entered in subFoldersMap.
        goFolderItem.transform.SetParent(trsFlow);
        goFolderItem.transform.localScale = Vector3.one;
        goFolderItem.transform.localPosition = Vector3.zero;
        goFolderItem.name = title;
        UIWidget uiWidgetItem = goFolderItem.GetComponent<UIWidget>();
        uiWidgetItem.leftAnchor.target = transform;
        // A left inset of 6 here versus 2 for folder rows offsets the header slightly.
        uiWidgetItem.leftAnchor.absolute = 6;
        uiWidgetItem.rightAnchor.target = transform;
        uiWidgetItem.topAnchor.target = transform;
        uiWidgetItem.topAnchor.target = null;
        uiWidgetItem.updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;
        FileDialogWindow_FolderTreeView_FolderItem uiItem = goFolderItem.GetComponent<FileDialogWindow_FolderTreeView_FolderItem>();
        uiItem.Text = title;
        uiItem.Depth = -1;
        uiItem.showIcon();
        uiWidgetItem.BroadcastMessage("UpdateAnchors");
        
        
        
        
        // Reset before re-adding so its Count matches the drives just drawn, which is what
        // updateLogicalDirves compares against.
        addedLogicalDrivePathList.Clear();
        if ( Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor )
        {
            drawFoldersForMac();
            List<string> subFolders = FileDialogWindow.getSubFoldersPath( "/Volumes/" );
            foreach ( string path in subFolders )
            {
                string itemName = path;
                // Uses the last path segment as the label, e.g. "/Volumes/Data" gives "Data"; a
                // path without '/' keeps its full text.
                int indexOfSlash = path.LastIndexOf('/');
                if ( indexOfSlash >= 0 )
                {
                    itemName = path.Substring( indexOfSlash+1, path.Length - indexOfSlash-1 );
                }
                drawFolder(path,itemName, trsFlow, -1);
                addedLogicalDrivePathList.Add(path);
            }
        }
        else
        {
            drawFoldersForWindow();
            string[] paths = System.IO.Directory.GetLogicalDrives();
            foreach ( string driveName in paths )
            {
                string itemName = driveName;
                // Strips one trailing separator for the label, e.g. "C:\" becomes "C:", while the
                // row keeps the full drive path.
                if ( driveName.Length > 1 )
                {
                    if ( driveName.EndsWith("/") || driveName.EndsWith( @"\" ) )
                    {
                        itemName = driveName.Substring( 0, driveName.Length - 1 );
                    }
                }
                drawFolder(driveName,itemName, trsFlow, -1);
                addedLogicalDrivePathList.Add( driveName);
            }
            
            
        }

        // A single Reposition after all rows are added lays out the flow once.
        uiFlow.Reposition();
    }
    
    /// <summary>
    /// Adds Desktop, Documents, Downloads, the parent of MyDocuments and the home directory as
    /// top-level rows, each only if the directory exists; relative ".." segments are normalized by
    /// getFullPath inside drawFolder.
    /// </summary>
    void drawFoldersForMac ()
    {
        string path = Environment.GetFolderPath( Environment.SpecialFolder.Desktop );
        if ( System.IO.Directory.Exists( path ) )
        {
            drawFolder( path, trsFlow, -1 );
        }
        string path2 = Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments )+ "/..";
        string path0 = path2  + "/Documents";
        if ( System.IO.Directory.Exists( path0 ) )
        {
            drawFolder( path0, trsFlow, -1 );
        }
        path0 = path2  + "/Downloads";
        if ( System.IO.Directory.Exists( path0 ) )
        {
            drawFolder( path0, trsFlow, -1 );
        }
        path0 = path2;
        if ( System.IO.Directory.Exists( path0 ) )
        {
            drawFolder( path0, trsFlow, -1 );
        }
        
       
        
        
        path0 = StudioPathInfoManager.DefaultUserHomeDirectory;
        // Drops the last character of the home path, then skips the row if that normalized path is
        // already a key, which would otherwise make subFoldersMap.Add throw.
        path0 = path0.Substring( 0,path0.Length - 1  );
        if ( System.IO.Directory.Exists( path0 ) && !subFoldersMap.ContainsKey( FileDialogWindow.getFullPath( path0 ) ) )
        {
            drawFolder( path0, trsFlow, -1 );
        }
        
    }
    
    /// <summary>
    /// Adds Desktop, MyDocuments and a Downloads folder beside it, then the home directory, each
    /// only if it exists.
    /// </summary>
    void drawFoldersForWindow ()
    {
        
        string path = Environment.GetFolderPath( Environment.SpecialFolder.Desktop );
        if ( System.IO.Directory.Exists( path ) )
        {
            drawFolder( path, trsFlow, -1 );
        }
        string path2 = Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments );
        string path0 = path2;
        if ( System.IO.Directory.Exists( path0 ) )
        {
            drawFolder( path0, trsFlow, -1 );
        }
        // Resolves Downloads as a sibling of the documents folder, e.g.
        // "...\Documents/../Downloads".
        path0 = path2  + "/../Downloads";
        if ( System.IO.Directory.Exists( path0 ) )
        {
            drawFolder( path0, trsFlow, -1 );
        }
       
        
        
        path0 = StudioPathInfoManager.DefaultUserHomeDirectory;
        path0 = path0.Substring( 0,path0.Length - 1  );
        if ( System.IO.Directory.Exists( path0 ) && !subFoldersMap.ContainsKey( FileDialogWindow.getFullPath( path0 ) ) )
        {
            drawFolder( path0, trsFlow, -1 );
        }
        
    }
    
    
    
    /// <summary>
    /// Convenience overload; passing a null name makes the label come from the path.
    /// </summary>
    void drawFolder ( string folderPath, Transform trsParent, int parentDepth )
    {
        drawFolder( folderPath, null, trsParent, parentDepth );
    }
    
    
    
    /// <summary>
    /// Creates one top-level row: it normalizes the path, instantiates the FolderItem prefab under
    /// trsParent, anchors it to this view's width, wires its events and records it in
    /// subFoldersMap.
    /// </summary>
    void drawFolder ( string folderPath, string folderName, Transform trsParent, int parentDepth )
    {
        folderPath = FileDialogWindow.getFullPath( folderPath );
        if ( string.IsNullOrEmpty( folderName ) )
        {
            folderName =  FileDialogWindow.extractFolderNameFromPath( folderPath );
        }
        GameObject goFolderItem = null;
        // item
        goFolderItem = Instantiate(Resources.Load("UI Elements/FileDialog/FolderItem")) as GameObject;
        goFolderItem.transform.SetParent(trsParent);
        goFolderItem.transform.localScale = Vector3.one;
        goFolderItem.transform.localPosition = Vector3.zero;
        UIWidget uiWidgetItem = goFolderItem.GetComponent<UIWidget>();
        
        uiWidgetItem.leftAnchor.target = transform;
        uiWidgetItem.leftAnchor.absolute = 2;
        
        // Left and right anchors to this view make every row stretch to the tree's width,
        // re-evaluated each update.
        uiWidgetItem.rightAnchor.target = transform;
        uiWidgetItem.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
        
        goFolderItem.name = folderName;
        FileDialogWindow_FolderTreeView_FolderItem uiItem = goFolderItem.GetComponent<FileDialogWindow_FolderTreeView_FolderItem>();
        // Text is set before FolderPath because the Text setter resolves the item's child
        // components, which FolderPath's indicator update relies on.
        uiItem.Text = folderName;
        uiItem.FolderPath = folderPath;
        uiItem.CurrentFolderPath = mCurrentFolderPath;
        // Top-level rows sit at depth 0.
        uiItem.Depth = 0;
        goFolderItem.BroadcastMessage("UpdateAnchors");
        uiItem.onClickedFolder = OnClickFolder;
        // Plain assignment is enough here since each row has a single listener, this view.
        uiItem.onClickCollapse = OnClickChildCollpase;
        subFoldersMap.Add(folderPath,uiItem );
        
        
    }
    
    /// <summary>
    /// End of the collapse chain: nested items bubble their collapse events up to here, and the
    /// root flow and scrollbars are then refreshed to match the new heights.
    /// </summary>
    void OnClickChildCollpase ()
    {
        uiFlow.Reposition ();
        
        uiScrollView.UpdateScrollbars();
    }
    
    void OnClickFolder ( string path )
    {
        if ( onClickFolder != null )
        {
            onClickFolder.Invoke( path );
        }
    }
    
    /// <summary>
    /// The early return compares the raw argument with the stored normalized value, so it only
    /// short-circuits when the caller already passes a normalized path.
    /// </summary>
    public void setCurrentFolderPath ( string currentFolderPath )
    {
        if ( mCurrentFolderPath == currentFolderPath )
        {
            return;
        }
        mCurrentFolderPath = FileDialogWindow.getFullPath (currentFolderPath) ;
        
    }

    public void refresh ()
    {
    }
    
    /// <summary>
    /// Drive or volume paths drawn by the last rebuild; only its Count is compared with the live
    /// list.
    /// </summary>
    List<string> addedLogicalDrivePathList = new List<string> ();
    
    /// <summary>
    /// Redraws the whole root list when the number of drives or mounted volumes differs from the
    /// last rebuild, e.g. plugging in a drive takes 3 entries to 4.
    /// </summary>
    void updateLogicalDirves ()
    {
        if ( Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            List<string> subFolders = FileDialogWindow.getSubFoldersPath( "/Volumes/" );
            if (addedLogicalDrivePathList.Count != subFolders.Count )
            {
                drawMyPCFolders();
            }
        }
        else
        {
            string[] paths = System.IO.Directory.GetLogicalDrives();
            if (addedLogicalDrivePathList.Count != paths.Length )
            {
                drawMyPCFolders();
            }
        }
    }
    
    /// <summary>
    /// Last RealTime.time at which the drive list was polled.
    /// </summary>
    float lastlyUpdatedTime = 0;
    void updateTreeView ()
    {
    }


    /// <summary>
    /// Expects the children "Scroll View" and "Scroll View/Flow"; Find returns null if they are
    /// missing, and the chained calls would then throw.
    /// </summary>
    void getComponents ()
    {
        trsFlow = transform.Find( "Scroll View" ).Find( "Flow" );
        uiFlow = trsFlow.GetComponent<UIFlow>();
        uiScrollView = transform.Find( "Scroll View" ).GetComponent<UIScrollView>();
    }
    void initEventHandler ()
    {
    }
    // Use this for initialization
    void Start ()
    {
        // Components are resolved before drawMyPCFolders, which needs trsFlow and uiFlow.
        getComponents ();
        initEventHandler ();
        
        drawMyPCFolders ();
    }
    
    // Update is called once per frame
    void Update ()
    {
        // Limits drive polling to at most once every 0.5 seconds; RealTime.time keeps the interval
        // independent of Time.timeScale.
        if ( lastlyUpdatedTime + 0.5f < RealTime.time )
        {
            lastlyUpdatedTime = RealTime.time;
            
            updateLogicalDirves ();
        }
    }
}
