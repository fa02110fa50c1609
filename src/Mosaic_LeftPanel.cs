/*
 * Runs the left panel of the mosaic window, which lists recently opened images as thumbnail tiles
 * after a New tile. Textures and mosaic configs are cached in static dictionaries keyed by file
 * path, so they survive panel instances. Opening a path that ends in .io loads it as a model,
 * waits for its tab to appear, imports the mosaic from the viewport, then closes that tab. Any
 * other path is reported through onOpenImage, and the tile list is rebuilt from the recent-mosaics
 * preferences.
 */
using System.IO;
using SFB;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Mosaic_LeftPanel : MonoBehaviour
{
    public delegate void BoolStringDelegate(bool isSuccess, string path);
    public BoolStringDelegate onOpenImage;

    public static Mosaic_LeftPanel Current;

    /// <summary>
    /// The resized and original dictionaries are filled together by LoadImageAndSaveToCache, so a
    /// path present in one is present in the other.
    /// </summary>
    private static Dictionary<string, Texture2D> cachedResizedImageDic = new Dictionary<string, Texture2D>(); // image path + cached texture
    private static Dictionary<string, Texture2D> cachedOriginalImageDic = new Dictionary<string, Texture2D>(); // image path + cached texture
    private static Dictionary<string, MosaicConfig> cachedMosaicConfigDic = new Dictionary<string, MosaicConfig>(); //image path + config

    public UIFlow m_flowLayout;
    public UIPanel m_uiPanel;
    public UIScrollView m_scrollView;
    public GameObject PreFab_New;
    public GameObject PreFab_Image;

    /// <summary>
    /// Maps each recent-image tile to its path; it is cleared and refilled on every rebuild because
    /// the old tiles are destroyed.
    /// </summary>
    private Dictionary<GameObject, string> m_GameObjToPathDic = new Dictionary<GameObject, string>();
    /// <summary>
    /// Compared with each tile's path to decide which tile is highlighted.
    /// </summary>
    private string currentOpendImagePath;

    public Mosaic_LeftPanel()
    {
    }

    void Awake()
    {
        Current = this;
    }

    public Texture2D GetCachedResizedTexture(string path)
    {
        Texture2D cachedTexture = null;

        // A null path returns null instead of loading anything.
        if (path == null)
            return null;

        if (!cachedResizedImageDic.TryGetValue(path, out cachedTexture))
        {
            // A miss loads the image and fills both caches, so the lookup that follows finds the
            // entry.
            LoadImageAndSaveToCache(path);

            cachedTexture = cachedResizedImageDic[path];
        }
        return cachedTexture;
    }

    public Texture2D GetCachedOriginalTexture(string path)
    {
        Texture2D cachedTexture = null;

        if (path == null)
            return null;

        if (!cachedOriginalImageDic.TryGetValue(path, out cachedTexture))
        {
            LoadImageAndSaveToCache(path);

            cachedTexture = cachedOriginalImageDic[path];
        }
        return cachedTexture;
    }

    /// <summary>
    /// Loads the full image, makes a copy resized with the argument 400, and replaces any textures
    /// already cached for the path.
    /// </summary>
    public void LoadImageAndSaveToCache(string path)
    {
        Texture2D originalMapTexture = MosaicCreator.LoadImage(path);
        Texture2D sizeAdjustedTexture = MosaicCreator.ResizeImage(originalMapTexture, 400);

        // Textures being replaced are destroyed first so the old objects do not outlive their
        // cache entry.
        if (cachedOriginalImageDic.ContainsKey(path))
            DestroyImmediate(cachedOriginalImageDic[path], true);
        if (cachedResizedImageDic.ContainsKey(path))
            DestroyImmediate(cachedResizedImageDic[path], true);

        cachedOriginalImageDic[path] = originalMapTexture;
        cachedResizedImageDic[path] = sizeAdjustedTexture;
    }

    public MosaicConfig GetCachedMosaicConfig(string path)
    {
        MosaicConfig config = null;

        // A miss creates a default config, caches it and registers the path with that config in
        // the recent list.
        if (!cachedMosaicConfigDic.TryGetValue(path, out config))
        {
            config = new MosaicConfig();
            cachedMosaicConfigDic.Add(path, config);
            Preferences.Instance.RecentlyOpenedMosaics.addMosaic(path, config, false);
        }
        return config;
    }

    /// <summary>
    /// Destroys both textures for the path, then removes the path from all three caches; a path
    /// that is absent is ignored.
    /// </summary>
    public void ClearCachedData(string path)
    {
        if (cachedOriginalImageDic.ContainsKey(path))
            DestroyImmediate(cachedOriginalImageDic[path], true);
        if (cachedResizedImageDic.ContainsKey(path))
            DestroyImmediate(cachedResizedImageDic[path], true);

        cachedResizedImageDic.Remove(path);
        cachedOriginalImageDic.Remove(path);
        cachedMosaicConfigDic.Remove(path);
    }

    public void OpenFile(string filePath)
    {
        // The extension test ignores case, so .IO also opens as a model; every other path, even
        // empty or null, is passed on as an image.
        if (!string.IsNullOrEmpty(filePath) && filePath.ToLower().EndsWith(".io"))
        {
            MosaicWindow.Current.Hide(); 
            // HandleOpenIO is subscribed just before the open and removed once it finishes, so it
            // runs for this one open.
            BelleMex.Instance.onCompleteOpenModel += HandleOpenIO;
            BelleMex.Instance.openModelByPath(filePath, false);
        }
        else
        {
            NotifyOpenImage(true, filePath);
        }
    }

    public void OnClickNew(GameObject clickedItem)
    {
        // Same routing as OpenFile, applied to the path picked in the file browser.
        FileBrowserHelper.OpenFile(new FileBrowserHelper.StringDelegator((string filePath) => 
        {
            if (!string.IsNullOrEmpty(filePath) && filePath.ToLower().EndsWith(".io"))
            {
                MosaicWindow.Current.Hide();                                  
                BelleMex.Instance.onCompleteOpenModel += HandleOpenIO;
                BelleMex.Instance.openModelByPath(filePath, false);
            } 
            else  
            {
                NotifyOpenImage(true, filePath);
            }
        }), 
        new ExtensionFilter[] { new ExtensionFilter ("Image Files", "png", "bmp", "tga", "jpg", "jpeg", "io") });
    }

    private void HandleOpenIO()
    {
        StartCoroutine(HandleOpenIO_CO());
    }

    private IEnumerator HandleOpenIO_CO() 
    {
       // Waits one frame at a time until a tab for the loaded file exists.
       while (!Tabbar.Current.OpenedTabMap.ContainsKey(BelleMex.Instance.LoadedFile))
        {
            yield return null;
        }

        // The import runs before the tab is closed, while the loaded model is still open.
        MosaicWindow.Current.ImportMosaicFromViewport();
        BelleMex.Instance.onCompleteOpenModel -= HandleOpenIO;
        Tabbar_TabItem item = Tabbar.Current.OpenedTabMap[BelleMex.Instance.LoadedFile];
        item.close(true);
        MosaicWindow.Current.Show();
    }

    void OnClickRecentImage(GameObject clickedItem)
    {
        // NGUI reports the left mouse button as touch ID -1, so other buttons and touches do
        // nothing.
        if (UICamera.currentTouchID != -1)
            return;

        string path = null;
        if (m_GameObjToPathDic.TryGetValue(clickedItem, out path))
        {
            NotifyOpenImage(true, path);
        }
        else
        {
            // An unknown tile reports failure with a null path.
            NotifyOpenImage(false, path);
        }
    }

    public void NotifyOpenImage(bool success, string path)
    {
        currentOpendImagePath = path;
        // Success adds the path to the recent list with a null config before the list is rebuilt.
        if (success)
            Preferences.Instance.RecentlyOpenedMosaics.addMosaic(path, null, false);
        
        InitComponentsAndEventHandler();
        if (onOpenImage != null)
            onOpenImage(success, path);
    }

    /// <summary>
    /// Rebuilds every tile from the recent-mosaics preferences.
    /// </summary>
    void InitComponentsAndEventHandler()
    {
        List<Transform> children = m_flowLayout.GetChildList();
        foreach (Transform child in children)
        {
            // Destroyed immediately so the old tiles are gone before the new ones are parented to
            // the layout.
            DestroyImmediate(child.gameObject);
        }

        GameObject newObj = Instantiate(PreFab_New);
        newObj.transform.SetParent(m_flowLayout.transform);
        newObj.transform.localScale = Vector3.one;
        newObj.GetComponent<UIEventListener>().onClick += OnClickNew;

        m_GameObjToPathDic.Clear();
        List<string> recentPaths = Preferences.Instance.RecentlyOpenedMosaics.RecentlyOpenedMosaicPathList;
        // Walks the list from its end, so the last recent entry becomes the first tile after New.
        for (int i = recentPaths.Count - 1; i >= 0; i--)
        {
            string path = recentPaths[i];

            newObj = Instantiate(PreFab_Image);
            newObj.transform.SetParent(m_flowLayout.transform);
            newObj.transform.localScale = Vector3.one;

            // May load the image from disk if this path has not been cached yet.
            Texture2D cachedTexture = GetCachedResizedTexture(path);
            newObj.GetComponentInChildren<UILabel>().text = Path.GetFileNameWithoutExtension(path);

            UITexture uiTexture = newObj.GetComponentInChildren<UITexture>();
            uiTexture.mainTexture = cachedTexture;
            // Fits the thumbnail by its longer side, e.g. a 400x200 texture in a 100x100 UITexture
            // gives 100 by 50.
            float maxSide = Mathf.Max(cachedTexture.width, cachedTexture.height);
            float imageWidth = cachedTexture.width / maxSide * uiTexture.width;
            float imageHeight = cachedTexture.height / maxSide * uiTexture.height;
            
            // Centres horizontally with equal insets; in that example both are 0.
            uiTexture.leftAnchor.absolute = (uiTexture.width - (int)imageWidth) / 2;
            uiTexture.rightAnchor.absolute = -(uiTexture.width - (int)imageWidth) / 2;

            // Continuing the example, the vertical insets are (100 - 50) / 2 = 25, shifted by 20:
            // top -45, bottom 45.
            uiTexture.topAnchor.absolute = -(uiTexture.width - (int)imageHeight) / 2 - 20;
            uiTexture.bottomAnchor.absolute = (uiTexture.width - (int)imageHeight) / 2 + 20;

            newObj.GetComponent<UIEventListener>().onClick += OnClickRecentImage;
            
            // Choosing any item in the tile's popup menu removes its path from the recent list and
            // rebuilds the panel.
            newObj.GetComponent<SBPopupListRoot>().onSelectMenuItem += (SBMenuItem menuItem) => 
            {
                
                // path is declared inside the loop body, so each closure keeps its own tile's
                // path.
                Preferences.Instance.RecentlyOpenedMosaics.RemoveModel(path);
                InitComponentsAndEventHandler();
            };
            m_GameObjToPathDic.Add(newObj, path);

			// Assumes the config list lines up index for index with the path list; an existing
			// cache entry is left alone.
			if (!cachedMosaicConfigDic.ContainsKey(path))
				cachedMosaicConfigDic.Add(path, Preferences.Instance.RecentlyOpenedMosaics.RecentlyOpenedMosaicConfigList[i]);

            if (currentOpendImagePath == path)
                newObj.GetComponent<Mosaic_LeftPanel_ImageItem>().SetHighlight(true);
        }

        m_flowLayout.Reposition();
    }

    // Use this for initialization
    void Start()
    {
        InitComponentsAndEventHandler();
        m_scrollView.ResetPosition();
    }
}
