/*
 * Shows a floating, resizable panel of thumbnails for the items in BucketLibrary's Recent bucket,
 * laid out as a grid of square slots. Instance() creates or returns the single shared panel and
 * restores its position and size from Preferences, and OnDestroy writes them back and clears
 * Current. Each frame, Update runs a pipeline driven by dirty flags. A change in container size
 * recomputes the slot count (ReConfigTexture), a new slot count or a Recent change reassigns items
 * to slots (UpdateList), and RenderList draws each slot's model into that slot's own Texture2D,
 * retrying on later frames while models are not ready. The event handlers only set flags, so all
 * of this work happens inside Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class RecentWidget : MonoBehaviour {

    /// <summary>
    /// Single live panel, set by Instance() and cleared in OnDestroy so the next Instance() call
    /// builds a new one.
    /// </summary>
    public static RecentWidget Current = null;
    /// <summary>
    /// One render target per grid slot, kept in the same order as the grid's children so that index
    /// i in RenderList pairs texture i with child i.
    /// </summary>
    private List<Texture2D> texture2dList;
    public int m_WidgetWidth = -1;
    public int m_WidgetHeight = -1;
    /// <summary>
    /// Side length in pixels of each square slot and its texture, and the divisor that turns panel
    /// size into slot counts.
    /// </summary>
    private int m_ItemWidth = 80;

    public UIPanel m_ContainerPanel;
    public UIEventListener m_CloseListener;
    public UIGrid m_Grid;
    public UIDragResize m_resizeCorner;
    public UIDragResize m_resizeVertical;
    public UIDragResize m_resizeHorizontal;
    private int m_NumOfItem;
    private int m_NumPerRow;
    private int m_NumPerColumn;
    /// <summary>
    /// Consumed by Update in order: reconfigure the grid, then reassign items, then render.
    /// m_isNeedReRenderList makes every filled slot redraw even when its own IsNeedReDraw is false.
    /// </summary>
    private bool m_IsNeedReConfigTexture = true;
    private bool m_isNeedUpdateList = true;
    private bool m_isNeedRenderList = true;
    private bool m_isNeedReRenderList;
    /// <summary>
    /// Container size last seen by Update; any mismatch triggers a grid reconfigure.
    /// </summary>
    private int m_PrevPanelWidth;
    private int m_PrevPanelHeight;

    /// <summary>
    /// Returns the existing panel or instantiates the prefab under the first UIRoot. With
    /// IsNeedToAdjustPos set, the centre goes half the saved width in from the screen's left edge
    /// and half the saved height plus 190 px (Windows player) or 160 px (other platforms) below the
    /// top edge. Otherwise the saved PosX/PosY are restored.
    /// </summary>
    public static RecentWidget Instance() {
        if(Current != null) {
            return Current;
        }

        GameObject recentWidget = Instantiate(Resources.Load("Widgets/RecentWidget")) as GameObject;
        recentWidget.transform.SetParent(UIRoot.list[0].transform);
        recentWidget.transform.localScale = Vector3.one;
        Current = recentWidget.GetComponent<RecentWidget>();

        RecentWidgetConfig config = Preferences.Instance.RecentWidgetConfig;
        if (config.IsNeedToAdjustPos)
        {
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                recentWidget.transform.localPosition = new Vector3(-Screen.width / 2 + config.Width / 2,
                                                                Screen.height / 2 - 190 - config.Height / 2, 0.0f);
            }
            else {
                recentWidget.transform.localPosition = new Vector3(-Screen.width / 2 + config.Width / 2,
                                                                Screen.height / 2 - 160 - config.Height / 2, 0.0f);
            }
        }
        else
        {
            recentWidget.transform.localPosition = new Vector3(config.PosX,config.PosY, 0.0f);
        }


        UIWidget widget = recentWidget.GetComponent<UIWidget>();
        // Enforces a minimum of 100x140, so a saved 60x60 opens as 100x140.
        widget.width = Mathf.Max(config.Width, 100);
        widget.height = Mathf.Max(config.Height, 140);
        Current.m_WidgetWidth = widget.width;
        Current.m_WidgetHeight = widget.height;

        // Marks the panel shown and consumes the one-time placement request, so later opens use
        // the saved position.
        config.IsHide = false;
        config.IsNeedToAdjustPos = false;
        return Current;
    }

    /// <summary>
    /// Slot counts are the panel size integer-divided by m_ItemWidth, with at least 1 each; a
    /// 250x170 panel gives 3 per row and 2 per column, so 6 slots.
    /// </summary>
    private void ReConfigTexture() {
        m_NumPerRow = Mathf.Max(Mathf.FloorToInt(m_ContainerPanel.width / m_ItemWidth), 1);
        m_Grid.maxPerLine = m_NumPerRow;
        m_NumPerColumn = Mathf.Max(Mathf.FloorToInt(m_ContainerPanel.height / m_ItemWidth), 1);
        int numTotal = m_NumPerRow * m_NumPerColumn;
        // If the count is unchanged, the existing slots, textures and item assignments stay as
        // they are.
        if(m_NumOfItem == numTotal) {
            return;
        }

        // Any change in slot count means items must be reassigned to slots.
        m_isNeedUpdateList = true;
        if(m_NumOfItem > numTotal) {
            // Shrinking always removes index numTotal, because each removal shifts the next
            // surplus entry down to that index. DestroyImmediate is needed so the child is gone
            // before the next GetChild(numTotal); a deferred Destroy would leave it in place.
            for(int i = numTotal; i < m_NumOfItem; i++) {
                Destroy(texture2dList[numTotal]);
                texture2dList.RemoveAt(numTotal);
                DestroyImmediate(m_Grid.GetChild(numTotal).gameObject);
            }
        } else {
            // Growing adds a slot named by its index and sized m_ItemWidth square, plus a matching
            // Texture2D, so the texture list and the grid children stay aligned.
            for(int i = m_NumOfItem; i < numTotal; i++) {
                GameObject itemGO = (GameObject)Instantiate(Resources.Load("Texture_Recent"));
                itemGO.transform.SetParent(m_Grid.transform);
                itemGO.name = "" + i;
                UITexture itemTexture = itemGO.GetComponent<UITexture>();
                itemTexture.mainTexture = null;
                itemGO.transform.localScale = Vector3.one;
                itemGO.transform.position = Vector3.zero;
                itemTexture.depth = 1;
                UIWidget widget = itemTexture.GetComponent<UIWidget>();
                widget.width = m_ItemWidth;
                widget.height = m_ItemWidth;
                widget.BroadcastMessage("UpdateAnchors");
                texture2dList.Add(new Texture2D(m_ItemWidth, m_ItemWidth));
            }
        }
        
        // Lays the children out using the maxPerLine set above.
        m_Grid.Reposition();
        m_NumOfItem = numTotal;
    }

    /// <summary>
    /// Assigns the first min(recent count, slot count) recent items to slots in order. Slots past
    /// the recent count keep whatever BucketItem they already had.
    /// </summary>
    private void UpdateList() {
        List<BucketItem> bList = BucketLibrary.Instance.Recent.AllBucketItemList;
        List<Transform> itemGoList = m_Grid.GetChildList();
        for(int i = 0; i < bList.Count && i < m_NumOfItem; i++) {
            BrickTexture_Recent bItem = itemGoList[i].GetComponent<BrickTexture_Recent>();
            bItem.BucketItem = bList[i];
        }
    }

    /// <summary>
    /// Returns true only if no filled slot had to wait for its model. Empty slots are cleared. A
    /// filled slot is skipped unless it or the whole list needs redrawing. If the slot's model is
    /// not optimized yet, it is left for a later frame and the result becomes false, so Update
    /// keeps calling this method.
    /// </summary>
    private bool RenderList() {
        GameObject go = null;
        UITexture uiTexture;
        BucketItem bItem;
        BrickTexture_Recent renderItem;
        DragDropBrick dragDropController;
        Texture2D tt;

        List<Transform> itemGOList = m_Grid.GetChildList();
        bool isAllFinished = true;

        for(int i=0; i<m_NumOfItem; i++) {
            go = itemGOList[i].gameObject;
            renderItem = go.GetComponent<BrickTexture_Recent>();
            uiTexture = go.GetComponent<UITexture>();
            bItem = renderItem.BucketItem;
            dragDropController = go.GetComponent<DragDropBrick>();
            tt = texture2dList[i];
            if(bItem == null) {
                uiTexture.mainTexture = null;
                dragDropController.BucketItem = null;
            } else {
                if(!renderItem.IsNeedReDraw && !m_isNeedReRenderList) {
                    continue;
                }
                dragDropController.BucketItem = null;
                if (!ModelLibrary.Instance.isModelOptimized(bItem.ModelFileName))
                {
                    isAllFinished = false;
                    continue;
                }
                if(dragDropController.BucketItem == null) {
                    LDrawPart model = new LDrawPart();
                    model.PartName = bItem.ModelFileName;
                    // Items stored with colour code 16 render in the current building palette
                    // colour instead of a fixed code.
                    if(bItem.ColorCode == 16) {
                        model.ColorCode = BelleMex.Instance.BuildingPaletteColor.LDrawColorCode;
                    } else {
                        model.ColorCode = bItem.ColorCode;
                    }
                    model.Model = ModelLibrary.Instance.getModelForFileName(bItem.ModelFileName, false);
                    
                    // Draws the model into this slot's own texture, which is then shown by its
                    // UITexture.
                    RenderTextureWorld.current.RenderGameWorldToRenderTexture(model, null, tt,
                        true, null, false, 1.2f);
                }
                uiTexture.mainTexture = tt;
                go.name = bItem.ModelFileName;
                dragDropController.BucketItem = bItem;
                renderItem.BucketItem = bItem;
                renderItem.IsNeedReDraw = false;
            }
        }
        // The global redraw request is cleared after a single pass; slots that stopped early keep
        // their own IsNeedReDraw value.
        m_isNeedReRenderList = false;
        return isAllFinished;
    }

    /// <summary>
    /// Order matters: a size change can alter the slot count, which sets m_isNeedUpdateList, which
    /// in turn sets m_isNeedRenderList, all within the same frame.
    /// </summary>
    private void Update() {
        if(m_PrevPanelWidth != (int)m_ContainerPanel.width || m_PrevPanelHeight != (int)m_ContainerPanel.height) {
            m_PrevPanelWidth = (int)m_ContainerPanel.width;
            m_PrevPanelHeight = (int)m_ContainerPanel.height;
            m_IsNeedReConfigTexture = true;
        }
        if(m_IsNeedReConfigTexture) {
            m_IsNeedReConfigTexture = false;
            UIDragResize[] drList = GetComponentsInChildren<UIDragResize>();
            foreach(UIDragResize dr in drList) {
                // Taking the position as the widget centre, maxHeight is the distance from its top
                // edge down to the screen bottom and maxWidth from its left edge to the screen's
                // right side. For example, a 1000 px tall screen with y=100 and height 200 gives
                // 500+100+100=700.
                dr.maxHeight = (int)(Screen.height / 2 + transform.localPosition.y + GetComponent<UIWidget>().height / 2);
                dr.maxWidth = (int)(Screen.width / 2 - transform.localPosition.x + GetComponent<UIWidget>().width / 2);
            }

            ReConfigTexture();
        }
        if(m_isNeedUpdateList) {
            m_isNeedUpdateList = false;
            UpdateList();
            m_isNeedRenderList = true;
        }
        if(m_isNeedRenderList) {
            // Keeps rendering on later frames until RenderList reports that every filled slot's
            // model was ready.
            if (RenderList())
            {
                m_isNeedRenderList = false;
            }
        }
    }

    /// <summary>
    /// Called when the Recent bucket changes, so slots are reassigned on the next Update.
    /// </summary>
    private void HandleRecentPaletteChanged() {
        m_isNeedUpdateList = true;
    }

    /// <summary>
    /// Also subscribed to rendering-quality changes; forces every filled slot to redraw.
    /// </summary>
    private void HandleOutlineEdgeChanged() {
        m_isNeedReRenderList = true;
        m_isNeedRenderList = true;
    }

    /// <summary>
    /// Clamps the size to the screen, then shifts the panel so each axis fits on screen. For
    /// example, with an 800 px screen, x=350 and width 200, the right edge 450 exceeds 400, so the
    /// panel moves by -50.
    /// </summary>
    private void HandleScreenSizeChanged() {
        UIWidget widget = transform.GetComponent<UIWidget>();
        int width = Mathf.Min(Screen.width, widget.width);
        int height = Mathf.Min(Screen.height, widget.height);
        widget.width = width;
        widget.height = height;
        int toMovedX = 0;
        int toMovedY = 0;
        Vector3 localPos = transform.localPosition;
        if (localPos.x - width/2 < -Screen.width/2) {
            toMovedX = -Screen.width / 2 - (int)(localPos.x - width / 2);
        } else if (localPos.x + width / 2 > Screen.width / 2)
        {
            toMovedX = Screen.width / 2 - (int)(localPos.x + width / 2);
        }

        if (localPos.y - height / 2 < -Screen.height / 2)
        {
            toMovedY = -Screen.height / 2 - (int)(localPos.y - height / 2);
        }
        else if (localPos.y + height / 2 > Screen.height / 2)
        {
            toMovedY = Screen.height / 2 - (int)(localPos.y + height / 2);
        }

        if (toMovedX != 0 || toMovedY != 0) {
            transform.localPosition += new Vector3(toMovedX, toMovedY, 0);
        }

        UIDragResize[] drList = GetComponentsInChildren<UIDragResize>();
        foreach (UIDragResize dr in drList)
        {
            // After a screen change, the resize limits become the whole screen until Update
            // recomputes them at the next reconfigure.
            dr.maxHeight = Screen.height;
            dr.maxWidth = Screen.width;
        }

        // DontRequireReceiver avoids an error when no object under "Panel" handles the message.
        transform.Find("Panel").BroadcastMessage("UpdateAnchors",SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Records the panel as hidden; OnDestroy then saves its geometry.
    /// </summary>
    public void Close() {
        Preferences.Instance.RecentWidgetConfig.IsHide = true;
        Destroy(gameObject);
    }

    /// <summary>
    /// The Preferences and Recent-bucket handlers added here are removed in OnDestroy.
    /// </summary>
    private void initEventHandler() {
        m_CloseListener.onClick += (GameObject obj) => { Close(); };

        Preferences.Instance.onScreenSizeChanged +=
           new Preferences.VoidDelegate(HandleScreenSizeChanged);
        Preferences.Instance.Appearance.onOutlineEdgeChanged +=
            new Appearance.VoidDelegate(HandleOutlineEdgeChanged);
        Preferences.Instance.Appearance.onBrickRenderingQualityChanged +=
            new Appearance.VoidDelegate(HandleOutlineEdgeChanged);

      BucketLibrary.Instance.Recent.onChange +=
           new Bucket.VoidDelegate(HandleRecentPaletteChanged);
        m_resizeCorner.GetComponent<UIEventListener>().onDragEnd += OnDragEnd;
        m_resizeVertical.GetComponent<UIEventListener>().onDragEnd += OnDragEnd;
        m_resizeHorizontal.GetComponent<UIEventListener>().onDragEnd += OnDragEnd;
    }

    /// <summary>
    /// Receives the UpdateAnchors broadcast from OnDragEnd and queues a grid reconfigure for the
    /// next Update.
    /// </summary>
    private void UpdateAnchors() {
        m_IsNeedReConfigTexture = true;
    }

    /// <summary>
    /// Creates the texture list before the first Update uses it, and fits the restored geometry to
    /// the current screen.
    /// </summary>
    private void init() {
        texture2dList = new List<Texture2D>();
        HandleScreenSizeChanged();
    }

    /// <summary>
    /// Persists position and size for the next Instance() call. Removing a newly built delegate
    /// works because C# delegate removal matches by target and method.
    /// </summary>
    private void OnDestroy() {
        RecentWidgetConfig config = Preferences.Instance.RecentWidgetConfig;
        config.PosX = (int)(transform.localPosition.x);
        config.PosY = (int)(transform.localPosition.y);
        config.Width = transform.GetComponent<UIWidget>().width;
        config.Height = transform.GetComponent<UIWidget>().height;
        Preferences.Instance.RecentWidgetConfig = config;

      BucketLibrary.Instance.Recent.onChange -=
            new Bucket.VoidDelegate(HandleRecentPaletteChanged);
        // unregister user prefrence change handle functions
        Preferences.Instance.onScreenSizeChanged -=
            new Preferences.VoidDelegate(HandleScreenSizeChanged);
        Preferences.Instance.Appearance.onOutlineEdgeChanged -=
            new Appearance.VoidDelegate(HandleOutlineEdgeChanged);
        Preferences.Instance.Appearance.onBrickRenderingQualityChanged -=
            new Appearance.VoidDelegate(HandleOutlineEdgeChanged);
        Current = null;
    }

    /// <summary>
    /// Handlers are attached first, then the geometry is fitted to the screen.
    /// </summary>
    private void Start() {
        initEventHandler();
        init();
    }

    /// <summary>
    /// Snaps the size to whole slots: 20 + 80*columns + 2 wide and 60 + 80*rows + 2 high, so a 3x2
    /// grid gives 262x222. The position then shifts by the size change times pivotOffset (y
    /// negated); with a centred pivot of (0.5, 0.5), this keeps the left and top edges in place.
    /// </summary>
    private void OnDragEnd(GameObject go){
        UIWidget selfWidget = GetComponent<UIWidget>();

        int resizeSize = 2;

        int oldWidth = selfWidget.width;
        int oldHeight = selfWidget.height;
        int newWidth = 20 + m_ItemWidth * m_NumPerRow + resizeSize;
        int newHeight = 60 + m_ItemWidth * m_NumPerColumn + resizeSize;

        selfWidget.width = newWidth;
        selfWidget.height = newHeight;
        Transform selfTransform = selfWidget.transform;
        selfTransform.localPosition += new Vector3((newWidth - oldWidth) * selfWidget.pivotOffset.x, 
                                                                                -(newHeight - oldHeight) * selfWidget.pivotOffset.y, 0);
        // BroadcastMessage also reaches this component's own UpdateAnchors, which queues a
        // reconfigure.
        selfWidget.BroadcastMessage("UpdateAnchors");
    }
}
