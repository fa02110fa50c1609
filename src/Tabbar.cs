/*
 * Shows one tab per open LDraw file. TabbarManager holds the shared ordered file list and the
 * current file, and this component maps each file to its tab item. Opening a file is a two-phase
 * handshake: the prepare event saves state and sets isNeedUpdate, model completion promotes it to
 * isNeedUpdate2, and Update then calls OnOpenLDrawFile. Arrow, tab-click and close handlers switch
 * the current file through openModelByLDrawFile and then call updateTabButton, which sets the
 * arrow states, scrolls the current tab into view and places the new-model button. Start rebuilds
 * the tabs from the manager's list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tabbar : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start and read through Current.
    /// </summary>
    public static Tabbar _instance;
    public static Tabbar Current
    {
        get
        {
            return _instance;
        }
    }

    public Dictionary<LDrawFile, Tabbar_TabItem> OpenedTabMap
    {
        get
        {
            return tabbedLdrawFileToItem;
        }
    }

    public SBButton newModelButton;
    private UIFlow flowLayout;
    private TabBar_PrevTab prevTabButton;
    private TabBar_NextTab nextTabButton;
    private UIScrollView scrollView;
    /// <summary>
    /// Created in getComponents. It must stay in step with TabbarManager.tabbedLDrawFileList:
    /// entries are added in instantiateTabItem and removed in OnCloseTabItem.
    /// </summary>
    private Dictionary<LDrawFile, Tabbar_TabItem> tabbedLdrawFileToItem;
    private BelleMex belleMex;

    /// <summary>
    /// Set when a file open is being prepared, and consumed by HandleOnCompleteOpenModel.
    /// </summary>
    private bool isNeedUpdate;
    /// <summary>
    /// Set once the prepared open completes, and consumed in Update.
    /// </summary>
    private bool isNeedUpdate2;

    /// <summary>
    /// Does nothing for a file without a tab.
    /// </summary>
    public void UpdateTabbarItemForCollaboration(LDrawFile targetFile, bool isCollaborated = true)
    {
        if (tabbedLdrawFileToItem.ContainsKey(targetFile))
        {
            tabbedLdrawFileToItem[targetFile].IsCollaboratedModel = isCollaborated;
        }
    }

    /// <summary>
    /// Does nothing on an empty list or when the first tab is current; otherwise it opens the
    /// previous file.
    /// </summary>
    private void OnClickPrevTab()
    {
        if (TabbarManager.Instance.tabbedLDrawFileList.Count == 0) return;
        int findIndex = TabbarManager.Instance.tabbedLDrawFileList.IndexOf(TabbarManager.Instance.currentOpeningLDrawFile);
        if (findIndex == 0) return;
        TabbarManager.Instance.currentOpeningLDrawFile = TabbarManager.Instance.tabbedLDrawFileList[findIndex - 1];
        belleMex.openModelByLDrawFile(TabbarManager.Instance.currentOpeningLDrawFile);
        updateTabButton();
    }

    /// <summary>
    /// Does nothing on an empty list or when the last tab is current; otherwise it opens the next
    /// file.
    /// </summary>
    private void OnClickNextTab()
    {
        if (TabbarManager.Instance.tabbedLDrawFileList.Count == 0) return;
        int findIndex = TabbarManager.Instance.tabbedLDrawFileList.IndexOf(TabbarManager.Instance.currentOpeningLDrawFile);
        if (findIndex == TabbarManager.Instance.tabbedLDrawFileList.Count - 1) return;
        TabbarManager.Instance.currentOpeningLDrawFile = TabbarManager.Instance.tabbedLDrawFileList[findIndex + 1];
        belleMex.openModelByLDrawFile(TabbarManager.Instance.currentOpeningLDrawFile);
        updateTabButton();
    }

    /// <summary>
    /// If the loaded file already has a tab, that tab is only toggled on. Otherwise the file is
    /// appended, made current and given a tab, and then every part flagged IsHided in any submodel
    /// is passed to hideBricks.
    /// </summary>
    private void OnOpenLDrawFile()
    {
        if (TabbarManager.Instance.tabbedLDrawFileList.Contains(belleMex.LoadedFile))
        {
            Tabbar_TabItem findItem;
            if (tabbedLdrawFileToItem.TryGetValue(belleMex.LoadedFile, out findItem))
                findItem.GetComponent<UIToggle>().Set(true);
        }
        else
        {
            TabbarManager.Instance.tabbedLDrawFileList.Add(belleMex.LoadedFile);
            instantiateTabItem(belleMex.LoadedFile);
            TabbarManager.Instance.currentOpeningLDrawFile = belleMex.LoadedFile;
            updateTabButton();

            List<LDrawPart> hideLists = new List<LDrawPart>();
            foreach (var subModel in belleMex.LoadedFile.SubModels)
            {
                foreach (var part in subModel.SubLDrawPartsList)
                {
                    if (part.IsHided)
                    {
                        hideLists.Add(part);
                    }
                }
            }

            belleMex.hideBricks(hideLists, true);
        }
    }

    /// <summary>
    /// Clicking the tab of the already loaded file does nothing.
    /// </summary>
    private void OnClickTabItem(LDrawFile ldrawFile)
    {
        if (this.belleMex.LoadedFile != ldrawFile)
        {
            belleMex.openModelByLDrawFile(ldrawFile);
            TabbarManager.Instance.currentOpeningLDrawFile = ldrawFile;
            updateTabButton();
        }
    }

    /// <summary>
    /// Drops the file from the list, the map, the hidden-part registry and the POV export map. If
    /// no tabs remain, it clears the current file, shows the welcome screen unless the game is
    /// exiting, and closes all. If the closed file was the loaded one, the last remaining tab is
    /// opened.
    /// </summary>
    private void OnCloseTabItem(LDrawFile ldrawFile)
    {
        TabbarManager.Instance.tabbedLDrawFileList.Remove(ldrawFile);
        tabbedLdrawFileToItem.Remove(ldrawFile);
        TabbarManager.Instance.unregisterHiddenParts(ldrawFile);
        TabbarManager.Instance.tabbedLdrawFileToPovExportDir.Remove(ldrawFile);

        if (TabbarManager.Instance.tabbedLDrawFileList.Count == 0)
        {
            TabbarManager.Instance.currentOpeningLDrawFile = null;
            if (!GameWorld.Current.IsOnExitRoutine)
            {
                WelcomeScreen.Instantiate();
            }
            BelleMex.Instance.OnCloseAll();
        }
        else if (belleMex.LoadedFile == ldrawFile)
        {
            // For example, closing the active B among tabs A, B, C opens C.
            TabbarManager.Instance.currentOpeningLDrawFile
                = TabbarManager.Instance.tabbedLDrawFileList[TabbarManager.Instance.tabbedLDrawFileList.Count - 1];
            belleMex.openModelByLDrawFile(TabbarManager.Instance.currentOpeningLDrawFile);
        }

        flowLayout.Reposition();
        scrollView.UpdatePosition();
        updateTabButton();

        // End the matching and disconnect the synchronization connection.
        if (CollaborationManager.current != null && CollaborationManager.current.TargetFile == ldrawFile)
        {
            CollaborationManager.current.Close();
        }
    }

    private void OnUpdateTabItem(LDrawFile ldrawFile)
    {
        updateTabButton();
    }

    /// <summary>
    /// SetParent keeps the world scale, so the local scale is reset to one afterwards.
    /// Dictionary.Add throws if the file already has a tab, which is why OnOpenLDrawFile checks the
    /// list first.
    /// </summary>
    private void instantiateTabItem(LDrawFile newFile)
    {
        var go = Instantiate(Resources.Load("Tabbar/TabItem")) as GameObject;
        go.transform.SetParent(flowLayout.transform);
        go.transform.localScale = Vector3.one;

        var item = go.GetComponent<Tabbar_TabItem>();
        item.ActiveFile = newFile;

        go.GetComponent<UIToggle>().Set(true);

        item.onClose += OnCloseTabItem;
        item.onClick += OnClickTabItem;
        item.onUpdateLabel += OnUpdateTabItem;

        flowLayout.Reposition();

        tabbedLdrawFileToItem.Add(newFile, item);

        // In the case of a model that is being tutored, mark the object for later distinction.
        if (CollaborationManager.current != null && newFile == CollaborationManager.current.TargetFile && newFile != null)
        {
            item.IsCollaboratedModel = true;
        }
    }

    /// <summary>
    /// Expects child objects ScrollView/flowlayout and Navigation/PrevTab and Navigation/NextTab.
    /// </summary>
    private void getComponents()
    {
        tabbedLdrawFileToItem = new Dictionary<LDrawFile, Tabbar_TabItem>();

        belleMex = BelleMex.Instance;

        scrollView = transform.Find("ScrollView").GetComponent<UIScrollView>();
        flowLayout = scrollView.transform.Find("flowlayout").GetComponent<UIFlow>();

        prevTabButton = transform.Find("Navigation").Find("PrevTab").GetComponent<TabBar_PrevTab>();
        nextTabButton = transform.Find("Navigation").Find("NextTab").GetComponent<TabBar_NextTab>();
    }

    private void initEventHandler()
    {
        belleMex.onPrepareOpenLDrawFile += HandleOpenLDrawFile;
        belleMex.onCompleteOpenModel += HandleOnCompleteOpenModel;

        prevTabButton.onClicked += OnClickPrevTab;
        nextTabButton.onClicked += OnClickNextTab;
        EventDelegate.Add(newModelButton.onClick, new EventDelegate.Callback(delegate { MenuHandler.Current.HandleNew(); }));

        Preferences.Instance.onScreenSizeChanged += updateTabButton;
    }

    private void HandleOpenLDrawFile()
    {
        TabbarManager.Instance.saveBelleMexState();
        isNeedUpdate = true;
    }

    /// <summary>
    /// Promotes the flag only when a prepare event preceded this completion, so completions without
    /// a prepare add no tab.
    /// </summary>
    private void HandleOnCompleteOpenModel()
    {
        if (isNeedUpdate)
        {
            isNeedUpdate2 = true;
        }
        isNeedUpdate = false;
    }

    /// <summary>
    /// Sets the arrow states, scrolls the current tab into the panel, then moves the new-model
    /// button to just after the last tab. Returns early if the current file has no tab.
    /// </summary>
    private void updateTabButton()
    {
        // Only the new model button is displayed when there is no model in the tab.
        if (TabbarManager.Instance.tabbedLDrawFileList.Count == 0)
        {
            newModelButton.transform.localPosition = new Vector3(0, newModelButton.transform.localPosition.y, newModelButton.transform.localPosition.z);
            return;
        }

        flowLayout.transform.localPosition = Vector3.zero;

        int findIndex = TabbarManager.Instance.tabbedLDrawFileList.IndexOf(TabbarManager.Instance.currentOpeningLDrawFile);
        if (findIndex == 0)
            prevTabButton.SetState(SBButtonColor.State.Disabled, false);
        else
            prevTabButton.SetState(SBButtonColor.State.Normal, false);

        if (findIndex == TabbarManager.Instance.tabbedLDrawFileList.Count - 1)
            nextTabButton.SetState(SBButtonColor.State.Disabled, false);
        else
            nextTabButton.SetState(SBButtonColor.State.Normal, false);

        Tabbar_TabItem foundItem;
        if (!tabbedLdrawFileToItem.TryGetValue(TabbarManager.Instance.currentOpeningLDrawFile, out foundItem))
            return;

        Vector3 localPos = scrollView.transform.localPosition;
        int panelWidth = (int)scrollView.GetComponent<UIPanel>().width;
        Vector3 currentPos = foundItem.transform.localPosition;
        int currentWidth = foundItem.GetComponent<UIWidget>().width;

        // The tab lies left of the visible range, so its left edge is aligned to the panel.
        if (currentPos.x < -localPos.x)
        {
            localPos.x = -currentPos.x;
            scrollView.transform.localPosition = localPos;
        }
        else if (currentPos.x + currentWidth > -localPos.x + panelWidth)
        {
            // The right edge overflows. With localPos.x -100, panel width 400, tab x 450 and width
            // 120, the shift is 450+120-100-400=70, so localPos.x becomes -170 and the tab ends
            // exactly at the panel's right edge.
            localPos.x -= (currentPos.x + currentWidth + localPos.x - panelWidth);
            scrollView.transform.localPosition = localPos;
        }

        flowLayout.Reposition();

        if (tabbedLdrawFileToItem.TryGetValue(TabbarManager.Instance.tabbedLDrawFileList[TabbarManager.Instance.tabbedLDrawFileList.Count - 1], out foundItem))
        {
            // The button sits at the last tab's right edge, but no further right than the
            // Navigation group's x minus 62.
            Vector3 newPosition = new Vector3(Mathf.Min(localPos.x + foundItem.transform.localPosition.x + foundItem.GetComponent<UIWidget>().width, prevTabButton.transform.parent.localPosition.x - 62), 0, 0);
            newModelButton.transform.localPosition = newPosition;
        }

        // Make a callback to reposition internally for the tool popup.
        if (belleMex.onPostChangeHide != null)
        {
            belleMex.onPostChangeHide();
        }
    }

    /// <summary>
    /// ReloadPrevTabbar restores tabs that TabbarManager still lists when this component starts
    /// again.
    /// </summary>
    private void Start()
    {
        getComponents();
        initEventHandler();

        _instance = this;

        ReloadPrevTabbar();
    }

    private void OnDestroy()
    {
        Preferences.Instance.onScreenSizeChanged -= updateTabButton;
        belleMex.onPrepareOpenLDrawFile -= HandleOpenLDrawFile;
        belleMex.onCompleteOpenModel -= HandleOnCompleteOpenModel;
    }

    /// <summary>
    /// Each instantiateTabItem call toggles its tab on, so the loaded file's tab is toggled again
    /// afterwards.
    /// </summary>
    private void ReloadPrevTabbar()
    {
        foreach (LDrawFile ldrawFile in TabbarManager.Instance.tabbedLDrawFileList)
        {
            instantiateTabItem(ldrawFile);
        }

        if (TabbarManager.Instance.tabbedLDrawFileList.Contains(belleMex.LoadedFile))
        {
            Tabbar_TabItem findItem;
            if (tabbedLdrawFileToItem.TryGetValue(belleMex.LoadedFile, out findItem))
                findItem.GetComponent<UIToggle>().Set(true);

            updateTabButton();
        }
    }

    void Update()
    {
        // While no file is loaded, a pending isNeedUpdate2 waits here.
        if (belleMex.LoadedFile == null) return;

        if (isNeedUpdate2)
        {
            OnOpenLDrawFile();
            isNeedUpdate2 = false;
        }
    }
}
