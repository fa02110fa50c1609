/*
 * Drives one row of the folder tree, which has a title with label, icon and expand indicator plus
 * a nested flow container for child rows. Child component lookups are deferred until first needed,
 * so Text and Depth can be set right after Instantiate, before Start runs. Setting FolderPath
 * probes the directory to show or hide the expander. Toggling the indicator collapses or expands
 * the container, and child rows are created only on the first expand. Child rows report title
 * clicks and collapse changes to their parent, and each level passes them upward to the tree view.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(CollapsableWidget))]
public class FileDialogWindow_FolderTreeView_FolderItem : MonoBehaviour
{

    public delegate void VoidDelegate ();
    public VoidDelegate onClickCollapse;
    
    public delegate void StringDelegate ( string path );
    public StringDelegate onClickedFolder;

    public delegate void TransformDelegate ( Transform trs );
    /// <summary>
    /// Fired by OnChangedIndicator with this row's transform.
    /// </summary>
    public TransformDelegate onChangeIndicator;
    
    Transform title_tr;
    UIButton title_button;
    UIFlow flowLayout;
    CollapsableWidget collapsableWidget;
    UILabel uiLabelFolderName;
    
    UIWidget uiWidgetIndicator;
    UIToggle uiToggleIndicator;
    
    /// <summary>
    /// Path of the folder currently open in the dialog; expandPathToCurrentFolderPath compares it
    /// with this row's path and pushes it down to child rows.
    /// </summary>
    string mCurrentFolderPath;
    public string CurrentFolderPath
    {
        get
        {
            return mCurrentFolderPath;
        }
        set
        {
            mCurrentFolderPath = value;
        }
    }
    
    string mFolderPath;
    /// <summary>
    /// Child rows created by drawSubFolder, walked by expandPathToCurrentFolderPath and emptied by
    /// clear.
    /// </summary>
    List<FileDialogWindow_FolderTreeView_FolderItem> subFolders = new List<FileDialogWindow_FolderTreeView_FolderItem>();
    
    public string FolderPath
    {
        get
        {
            return mFolderPath;
        }
        set
        {
            mFolderPath = value;
            
            updateIndiciator ();
        }
    }
    
    /// <summary>
    /// Shows the expander only when the folder has at least one subdirectory; any exception, such
    /// as a denied directory, is swallowed and leaves dirs null, so the row shows no expander.
    /// </summary>
    void updateIndiciator ()
    {
        string[] dirs = null;
        try
        {
            dirs = System.IO.Directory.GetDirectories( mFolderPath );
        }
        catch{}
        
        if ( dirs == null || dirs.Length == 0 )
        {
            hideIndicator ();
        }
        else
        {
            showIndicator ();
        }
    }
    
    /// <summary>
    /// The setter returns early on an unchanged value; mDepth starts at 0, so assigning Depth = 0
    /// keeps the prefab's own offsets.
    /// </summary>
    int mDepth;
    public int Depth
    {
        get
        {
            return mDepth;
        }
        set
        {
            if ( mDepth == value )
            {
                return;
            }
            mDepth = value;
            
            updateDepth ();
        }
    }
    
    
    /// <summary>
    /// Indents the title parts by 8 units per level, e.g. depth 2 puts the label at 43, the
    /// indicator at 23 to 35 and the icon at 21 to 41.
    /// </summary>
    void updateDepth ()
    {
        if ( isNeedGetChildComponent )
        {
            getChildComponent ();
        }
        UIWidget widgetLabel = title_tr.Find("Label").GetComponent<UIWidget>();
        UIWidget widgetIcon = title_tr.Find("Icon").GetComponent<UIWidget>();
        
        widgetLabel.leftAnchor.absolute = 27 + mDepth * 8;
        
        uiWidgetIndicator.leftAnchor.absolute = 7 + mDepth * 8;
        uiWidgetIndicator.rightAnchor.absolute = 19 + mDepth * 8;
        
        widgetIcon.leftAnchor.absolute = 5 + mDepth * 8;
        widgetIcon.rightAnchor.absolute = 25 + mDepth * 8;
    }
    
    public void showIcon ()
    {
        transform.Find("Title").Find("Icon").gameObject.SetActive(true);
    }
    
    public void hideIcon ()
    {
        transform.Find("Title").Find("Icon").gameObject.SetActive(false);
    }
    
    public void showIndicator ()
    {
        uiWidgetIndicator.gameObject.SetActive ( true );
    }
    
    public void hideIndicator ()
    {
        uiWidgetIndicator.gameObject.SetActive ( false );
    }
    
    void OnChangedIndicator ()
    {
        if ( onChangeIndicator != null )
        {
            onChangeIndicator ( transform );
        }
    }
    
    /// <summary>
    /// When the current path starts with this row's path, the toggle is set to false, which NGUI's
    /// onChange turns into an expand through OnToggleCollapse; the row is marked selected only on
    /// an exact match with a trailing "/", and then the same check runs on every existing child.
    /// </summary>
    public void expandPathToCurrentFolderPath ()
    {
        if ( mCurrentFolderPath.StartsWith ( mFolderPath ) )
        {
            uiToggleIndicator.value = false;
        }
        if ( mCurrentFolderPath.Equals ( mFolderPath + "/" ) )
        {
            setSelected ( true );
        }
        else
        {
            setSelected ( false );
        }
        foreach ( FileDialogWindow_FolderTreeView_FolderItem  uiItem in subFolders )
        {
            uiItem.CurrentFolderPath = mCurrentFolderPath;
            uiItem.expandPathToCurrentFolderPath();
        }
    }

    
    /// <summary>
    /// Lists the subfolders, creating nothing if the listing throws, then records the container's
    /// new height so later collapse and expand use it.
    /// </summary>
    void drawSubFolders ()
    {
        List<string> subFoldersPath = null;
        try
        {
            subFoldersPath = FileDialogWindow.getSubFoldersPath ( mFolderPath );
        }
        catch{}
        if ( subFoldersPath == null )
        {
            return;
        }
        for ( int i = 0; i < subFoldersPath.Count; i++ )
        {
            string subPath = subFoldersPath[i];
            drawSubFolder ( subPath );
        }
        collapsableWidget.updateOriginalHeight();
    }
    
    /// <summary>
    /// Creates one child row one level deeper under this row's flow, anchored to this row's width.
    /// </summary>
    void drawSubFolder ( string folderPath )
    {
        folderPath = FileDialogWindow.getFullPath ( folderPath );
        
        string folderName =  FileDialogWindow.extractFolderNameFromPath ( folderPath );
        
        GameObject goFolderItem = null;
        // item
        goFolderItem = Instantiate(Resources.Load("UI Elements/FileDialog/FolderItem")) as GameObject;
        goFolderItem.transform.SetParent(flowLayout.transform);
        goFolderItem.transform.localScale = Vector3.one;
        goFolderItem.transform.localPosition = Vector3.zero;
        UIWidget uiWidgetItem = goFolderItem.GetComponent<UIWidget>();
        uiWidgetItem.leftAnchor.target = transform;
        uiWidgetItem.leftAnchor.absolute = 2;
        uiWidgetItem.rightAnchor.target = transform;
        uiWidgetItem.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
        goFolderItem.name = folderName;
        FileDialogWindow_FolderTreeView_FolderItem uiItem = goFolderItem.GetComponent<FileDialogWindow_FolderTreeView_FolderItem>();
        uiItem.Text = folderName;
        uiItem.FolderPath = folderPath;
        uiItem.Depth = mDepth + 1;
        uiItem.CurrentFolderPath = mCurrentFolderPath;
        goFolderItem.BroadcastMessage("UpdateAnchors");
        uiItem.onClickedFolder = OnClickFolder;
        // Subscribing the child's collapse event lets a nested expand resize every ancestor in
        // turn.
        uiItem.onClickCollapse += OnClickChildCollapse;
        subFolders.Add(uiItem);
    }
    /// <summary>
    /// Lays out this level first, stores the new height, then passes the event up so outer levels
    /// resize against the updated size.
    /// </summary>
    void OnClickChildCollapse ()
    {
        flowLayout.Reposition ();
        collapsableWidget.updateOriginalHeight();
        
        if ( onClickCollapse != null )
        {
            onClickCollapse ();
        }
    }
    void OnClickFolder ( string path )
    {
        if ( onClickedFolder != null )
        {
            onClickedFolder ( path );
        }
    }
    
    /// <summary>
    /// A toggle value of true means collapsed; expanding rotates the indicator by -90 degrees and
    /// builds child rows only on the first expand, while the flow is still empty.
    /// </summary>
    void OnToggleCollapse ()
    {
        bool isCollapsed = uiToggleIndicator.value;
        if ( isCollapsed )
        {
            collapsableWidget.collapse();
        }
        else
        {
            collapsableWidget.expand();
        }
        
        if ( isCollapsed )
        {
            uiWidgetIndicator.transform.localRotation = Quaternion.identity;
        }
        else
        {
            uiWidgetIndicator.transform.localRotation = Quaternion.Euler( 0, 0, -90 );
            if ( flowLayout.transform.childCount == 0 )
            {
                drawSubFolders ();
            }
        }
        // Laid out before notifying the parent, so the parent measures this row's final size.
        flowLayout.Reposition ();
        
        if ( onClickCollapse != null )
        {
            onClickCollapse ();
        }
    }
    
    
    public void updateFlowLayout ()
    {
        flowLayout.Reposition ();
    }
    
    
    /// <summary>
    /// Records the now-empty container's height.
    /// </summary>
    public void clear ()
    {
        // The flow's children are destroyed and the subFolders list drops their references.
        NGUITools.DestroyChildren(flowLayout.transform);
        subFolders.Clear();
        collapsableWidget.updateOriginalHeight();
    }
    
    void OnClickTitle ( GameObject obj )
    {
        if ( onClickedFolder != null )
        {
            onClickedFolder ( mFolderPath );
        }
    }
    
    /// <summary>
    /// Gray marks the selected row's title and white restores it.
    /// </summary>
    public void setSelected ( bool isSelected )
    {
        if ( isSelected == true )
        {
            title_button.defaultColor = Color.gray;
        }
        else
        {
            if ( title_button != null )
            {
                title_button.defaultColor = Color.white;
            }
        }
    }
    
    /// <summary>
    /// Reports whether the "Container/Flow" child holds any child rows.
    /// </summary>
    bool getExistItemInContainer ()
    {
        bool result = false;
        if ( transform.Find( "Container" ).Find( "Flow" ).childCount != 0 )
        {
            result = true;
        }
        return result;
    }
    
    
    /// <summary>
    /// Cleared by getChildComponent so the Find lookups run once per item.
    /// </summary>
    bool isNeedGetChildComponent = true;
    /// <summary>
    /// Caches child lookups under "Title", "Container/Flow" and the Label and Indicator inside
    /// Title; setters call it on demand because they run right after Instantiate, before Start.
    /// </summary>
    void getChildComponent()
    {
        if ( !isNeedGetChildComponent )
        {
            return;
        }
        
        title_tr = transform.Find( "Title" );
        
        title_button = title_tr.GetComponent<UIButton>();
        
        flowLayout = transform.Find( "Container" ).Find( "Flow" ).GetComponent<UIFlow>();
        
        collapsableWidget = GetComponent<CollapsableWidget>();
        
        uiLabelFolderName = title_tr.Find("Label").GetComponent<UILabel>();
        uiWidgetIndicator = title_tr.Find("Indicator").GetComponent<UIWidget>();
        uiToggleIndicator = uiWidgetIndicator.GetComponent<UIToggle>();
        
        isNeedGetChildComponent = false;
    }
    
    
    public string Text
    {
        get
        {
            if ( isNeedGetChildComponent )
            {
                getChildComponent ();
            }
            return uiLabelFolderName.text;
        }
        set
        {
            if ( isNeedGetChildComponent )
            {
                getChildComponent ();
            }
            uiLabelFolderName.text = value;
        }
    }

    /// <summary>
    /// Runs in Start after components are cached: title clicks report this row's path, and toggle
    /// changes drive collapse and expand.
    /// </summary>
    void initEventHandler ()
    {
        UIEventListener titleEventListener = title_tr.GetComponent<UIEventListener>();
        titleEventListener.onClick += OnClickTitle;
        EventDelegate.Add ( uiToggleIndicator.onChange, OnToggleCollapse );
    }
    
    // Use this for initialization
    void Start ()
    {
        // Lookups usually already ran through the Text setter, so this call returns at once via
        // the flag.
        getChildComponent ();
        initEventHandler ();
    }
}
