/*
 * Lays out the right panel: a resize bar and a flow layout that holds a color palette above a step
 * list. The step list takes the height the palette leaves free, and this is recomputed in Update
 * whenever a palette height change or a screen size change raises a flag. Preferences events
 * re-anchor the panel when its size changes and recompute the resize bar's maximum width from the
 * right-side viewports, the left panel width and the building palette state. OnDestroy removes
 * every subscription that initEventHandler adds. UpdateAnchors stores the panel's even width back
 * into LayoutInfo.RightWidth.
 */
using UnityEngine;

public class RightPanelWidget : MonoBehaviour
{
    public static RightPanelWidget Current = null;

    Collider resizeBarCollider;

    UIFlow flowLayout;
    ColorPalette colorPalette;
    StepList stepList;
    CollapsableWidget stepListCollapsableWidget;
    UIWidget uiWidget_ColorPalette;
    UIWidget uiWidget_StepList;

    /// <summary>
    /// Several triggers in one frame lead to a single layout pass in the next Update.
    /// </summary>
    bool m_isNeedToAdjustStepListLayout = false;

    void OnChildHeightChanged()
    {
        m_isNeedToAdjustStepListLayout = true;
    }

    void adjustStepListLayout()
    {
        // While minimized, the resize bar's collider is off, so the panel cannot be dragged wider.
        if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized)
        {
            resizeBarCollider.enabled = false;
        }
        else
        {
            resizeBarCollider.enabled = true;
        }

        int totalHeight = GetComponent<UIWidget>().height;
        // For example, a total height of 800 and a palette height of 300 give the step list 500,
        // placed at y = -300 directly below the palette.
        int stepListHeight = totalHeight - uiWidget_ColorPalette.height;
        stepListCollapsableWidget.ChangeOriginalHeight(stepListHeight);
        
        uiWidget_StepList.transform.localPosition = new Vector3(0, -uiWidget_ColorPalette.height, 0);
        uiWidget_StepList.height = stepListHeight;
        
        flowLayout.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Sets the cap on how wide the resize bar can drag the panel.
    /// </summary>
    void onBuildingPaletteSizeChanged()
    {
        bool viewportExisted = false;
        // The loop only detects whether any viewport occupies a right-side position.
        foreach (ViewportsLayoutInfo.ViewportLayoutT position in Preferences.Instance.ViewportsLayoutInfo.Positions)
        {
            if (position == ViewportsLayoutInfo.ViewportLayoutT.Right
                || position == ViewportsLayoutInfo.ViewportLayoutT.RightBottom
                || position == ViewportsLayoutInfo.ViewportLayoutT.RightTop)
            {
                viewportExisted = true;
            }
        }
        int maxWidth =-1;
        if (viewportExisted)
        {
            // For example, a screen width of 1920, SplitPosX of 1200 and LeftWidth of 300 give
            // min(1520, 670, 1620) = 670.
            maxWidth = Mathf.Min(Screen.width - 400, Screen.width - Preferences.Instance.ViewportsLayoutInfo.SplitPosX - 50, Screen.width - Preferences.Instance.LayoutInfo.LeftWidth);
        }
        else
        {
            maxWidth = Mathf.Min(Screen.width - 400, Screen.width - Preferences.Instance.LayoutInfo.LeftWidth);
        }
        // While the building palette is expanded, the cap becomes the current RightWidth, so
        // dragging cannot widen the panel.
        if (BuildingPalettePanel.Current.IsCollapsed == false)
        {
            maxWidth = Preferences.Instance.LayoutInfo.RightWidth;
        }
        resizeBarCollider.GetComponent<UIDragResize>().maxWidth = maxWidth;
    }

    void onScreenSizeChanged()
    {
        onBuildingPaletteSizeChanged();
        m_isNeedToAdjustStepListLayout = true;

    }

    void getChildComponents()
    {
        resizeBarCollider = transform.Find("resizeBar").GetComponent<Collider>();
        flowLayout = transform.Find("FlowLayout").GetComponent<UIFlow>();
        colorPalette = flowLayout.transform.Find("ColorPalette(CP)").GetComponent<ColorPalette>();
        stepList = flowLayout.transform.Find("StepList").GetComponent<StepList>();
        stepListCollapsableWidget = stepList.GetComponent<CollapsableWidget>();
        uiWidget_ColorPalette = colorPalette.GetComponent<UIWidget>();
        uiWidget_StepList = stepList.GetComponent<UIWidget>();
    }

    void initEventHandler()
    {
        colorPalette.onHeightChanged += OnChildHeightChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += initLayout;
        // Delegates run in the order they were added, so initLayout re-anchors the panel before
        // the step list height is recomputed from its new size.
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += adjustStepListLayout;
        Preferences.Instance.onScreenSizeChanged += onScreenSizeChanged;
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize += onBuildingPaletteSizeChanged;
        Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged += onBuildingPaletteSizeChanged;


    }

    void OnDestroy()
    {
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= initLayout;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= adjustStepListLayout;
        Preferences.Instance.onScreenSizeChanged -= onScreenSizeChanged;
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize -= onBuildingPaletteSizeChanged;
        Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged -= onBuildingPaletteSizeChanged;
    }

    void Start()
    {
        // Child lookups must come first, because the handlers, initLayout and onScreenSizeChanged
        // all use the cached components.
        getChildComponents();
        initEventHandler();
        initLayout();
        m_isNeedToAdjustStepListLayout = true;
        resizeBarCollider.GetComponent<UIDragResize>().maxWidth = Screen.width - 400;

        // This sets the real cap straight away and queues a step list layout.
        onScreenSizeChanged();

        Current = this;
    }

    void Update()
    {
        if (m_isNeedToAdjustStepListLayout)
        {
            m_isNeedToAdjustStepListLayout = false;
            adjustStepListLayout();
        }
    }

    void initLayout()
    {
        Preferences pref = Preferences.Instance;
        LayoutInfo layoutInfo = pref.LayoutInfo;
        UIWidget selfWidget = transform.GetComponent<UIWidget>();
        if (layoutInfo.IsRightPanelMinimized == false)
        {
            flowLayout.gameObject.SetActive(true);
            // The left edge sits RightWidth to the left of its anchor point, and the right edge
            // sits on its anchor.
            selfWidget.leftAnchor.absolute = -layoutInfo.RightWidth;
            selfWidget.rightAnchor.absolute = 0;
            selfWidget.UpdateAnchors();
            flowLayout.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            flowLayout.gameObject.SetActive(false);
            // When minimized, the flow layout is hidden and only the 4-unit offset between the
            // edges remains.
            selfWidget.leftAnchor.absolute = 0;
            selfWidget.rightAnchor.absolute = 4;
            selfWidget.UpdateAnchors();
        }

        // The broadcast goes to the resize bar's parent, so the bar and its siblings re-anchor to
        // the new panel edges.
        resizeBarCollider.transform.parent.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
    }

    void UpdateAnchors()
    {
        Preferences pref = Preferences.Instance;
        LayoutInfo layoutInfo = pref.LayoutInfo;
        // The minimized strip's width is not saved, so RightWidth keeps the expanded width for
        // when the panel is restored.
        if (layoutInfo.IsRightPanelMinimized == true)
        {
            return;
        }
        UIWidget selfWidget = transform.GetComponent<UIWidget>();

        // An odd width is rounded down, for example 301 to 300, before it is stored.
        if (selfWidget.width % 2 == 1)
        {
            selfWidget.width--;
        }

        if (layoutInfo.IsRightPanelMinimized == false)
        {
            layoutInfo.RightWidth = selfWidget.width;
        }
    }
}
