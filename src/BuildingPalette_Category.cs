/*
 * Builds and maintains the scrollable list of part categories in the building palette, refilling
 * the rows under a flow layout whenever bucket, preference or loaded-model events fire. The event
 * handlers only set dirty flags. Update consumes those flags once per frame: updateCategories
 * destroys the old rows, fills new ones through the builder for the current palette mode, then
 * repositions the layout and refreshes the bottom panel's scroll bar. A second flag re-sends
 * UpdateAnchors to the rows after size or expanding-state changes, and waits while the panel is
 * narrower than 10. Public methods show one of three preloaded highlight sprites and work out an
 * auto-scroll direction from a pointer y.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingPalette_Category : MonoBehaviour
{
    /// <summary>
    /// The values index dragDropHighlightItemList: Box is 0, LineMainCategory 1 and LineSubCategory
    /// 2. None is -1, so it is never used as an index and marks that no highlight sprite is shown.
    /// </summary>
    public enum DragDropHighlightType
    {
        None = -1,
        Box,
        LineMainCategory,
        LineSubCategory,
    }

    /// <summary>
    /// Callback type for onAutoScrollMove; handlers are added and removed through
    /// AddOnAutoScrollMoveEvent and RemoveOnAutoScrollMoveEvent.
    /// </summary>
    public delegate void FloatInpuDelegate(float y);
    event FloatInpuDelegate onAutoScrollMove;

    /// <summary>
    /// Set in Start to the instance that started last.
    /// </summary>
    public static BuildingPalette_Category current = null;

    public const int ItemHeight = 28;

    public UIScrollView scrollView;
    public UIWidget scrollViewWidget;
    /// <summary>
    /// Parent of all top-level category rows; updateCategories empties and refills it on every
    /// rebuild.
    /// </summary>
    public UIFlow flowlayout;
    /// <summary>
    /// Anchor target for every row, and the source of the clip offset and height used by
    /// CheckAutoScrollMove.
    /// </summary>
    public UIPanel uiPanel;

    int m_scrollViewHeight = 0;
    /// <summary>
    /// Written by CheckAutoScrollMove: 1 near the top edge, -1 near the bottom edge, 0 otherwise or
    /// when forced to stop.
    /// </summary>
    int m_autoScrollDirection = 0;
    /// <summary>
    /// Snapshot of scrollView's local y, taken each time an auto-scroll handler is added or
    /// removed.
    /// </summary>
    float m_scrollPosition = 0;

    /// <summary>
    /// Dirty flag set by the event handlers and cleared by Update, so several events in one frame
    /// still cause a single rebuild.
    /// </summary>
    bool isNeedUpdateCategories = false;

    /// <summary>
    /// Records which highlight sprite is currently visible, so that unhighlightItem knows which one
    /// to hide.
    /// </summary>
    DragDropHighlightType dragDropHighlightType = DragDropHighlightType.None;
    /// <summary>
    /// Filled by GetComponent() in enum order, one sprite per highlight type.
    /// </summary>
    List<UISprite> dragDropHighlightItemList = new List<UISprite>();

    // Update categories
    void updateCategories()
    {
        // Old rows are removed with DestroyImmediate rather than Destroy, so they have left the
        // flow layout before the new rows are added and OnUpdateChildSize repositions them in this
        // same call. Deferred destruction would leave them counted until the end of the frame.
        List<Transform> children = flowlayout.GetChildList();
        foreach (Transform child in children)
        {
            DestroyImmediate(child.gameObject);
        }

        // Shape mode uses the XP category builder, LDraw mode the BL builder and Color mode the
        // color builder; any other mode leaves the list empty.
        if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
        {
            updateCateogories_XPCategory();
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.LDraw)
        {
            updateCateogories_BLCategory();
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color)
        {
            updateCateogories_colorMode();
        }
        // Repositioning happens after the rows exist so that layout height and scroll bar match
        // the new content; the scroll bar position is then reset.
        OnUpdateChildSize();

        if (BottomPanel_Category.Current != null)
        {
            BottomPanel_Category.Current.resetScrollBarPos();
        }
    }

    /// <summary>
    /// Builds the BL-mode rows in three blocks: favorites followed by a separator, then category
    /// groups holding their sub-categories, and last the custom-parts bucket when it is the current
    /// palette. Every row is anchored to uiPanel's left and right edges, so it stretches with the
    /// panel instead of taking a fixed width.
    /// </summary>
    void updateCateogories_BLCategory()
    {
        GameObject item = null;

        BuildingPalette_CategoryItem itemScript;

        string text = null;

        int favoriteItemCount = 0;
        int width = Mathf.Max((int)this.GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);
        // Favorites with no cached items are skipped and not counted, so a set of favorites that
        // are all empty produces no separator.
        foreach (Bucket bucket in BucketLibrary.Instance.FavoriteBuckets_BL)
        {
            if (bucket.CachedBucketItemList.Count == 0)
            {
                continue;
            }

            favoriteItemCount++;
            text = bucket.BucketName;

            itemScript = BuildingPalette_CategoryItem.Instantiate();
            item = itemScript.gameObject;
            item.name = text;
            item.transform.SetParent(flowlayout.transform);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;

            UIWidget itemWidget = item.GetComponent<UIWidget>();
            // A left anchor at relative 0 and a right anchor at relative 1 bind the row's edges to
            // the panel's edges, so its width follows the panel; UpdateChildWidth later re-runs
            // these anchors.
            itemWidget.leftAnchor.target = uiPanel.transform;
            itemWidget.leftAnchor.relative = 0;
            itemWidget.rightAnchor.target = uiPanel.transform;
            itemWidget.rightAnchor.relative = 1;

            // Favorite rows lose their drag-drop component, so unlike category rows they cannot be
            // dragged; Destroy removes it at the end of the frame.
            Destroy(item.GetComponent<UIDragDropItem_BuildingPalette_Category_Item>());

            // Favorites get a null Text, while category rows below get the bucket name.
            itemScript.Text = null;
            itemScript.Bucket = bucket;
        }

        // The separator exists only when at least one favorite row was made.
        if (favoriteItemCount > 0)
        {
            GameObject separator = (GameObject)Instantiate(
                (GameObject)Resources.Load("UI Elements/PopUpList/Separator_Primary"));
            separator.transform.SetParent(flowlayout.transform);
            separator.transform.localScale = Vector3.one;
            separator.transform.localPosition = Vector3.zero;

            UIWidget separatorWidget = separator.GetComponent<UIWidget>();
            separatorWidget.leftAnchor.target = uiPanel.transform;
            separatorWidget.leftAnchor.relative = 0;
            separatorWidget.rightAnchor.target = uiPanel.transform;
            separatorWidget.rightAnchor.relative = 1;
            // Absolute -4 pulls the separator's right edge 4 units in from the panel's right edge;
            // depth 7 sets its draw order.
            separatorWidget.rightAnchor.absolute = -4;
            separator.GetComponent<UIWidget>().depth = 7;
        }

        // Maps a bucket Index to its group row, the bucket with SubIndex 0. Sub-category buckets
        // with the same Index are attached to that row, so each group bucket must come before its
        // sub-categories in CategoriesForBLMode.
        Dictionary<int, BuildingPalette_CategoryItem> buckets = new Dictionary<int, BuildingPalette_CategoryItem>();
        foreach (Bucket bucket in BucketLibrary.Instance.CategoriesForBLMode)
        {
            try
            {
                // The master palette is never listed as a category.
                if (bucket == BucketLibrary.Instance.MasterPalette)
                {
                    continue;
                }

                // Empty non-meta buckets are skipped, but meta categories are kept even when they
                // have no cached items.
                if(bucket.IsMetaCategory == false && bucket.CachedBucketItemList.Count == 0)
                {
                    continue;
                }

                text = bucket.BucketName;

                itemScript = BuildingPalette_CategoryItem.Instantiate();
                itemScript.Text = text;
                itemScript.Bucket = bucket;

                // A SubIndex of 0 or below gives a top-level row under the flow layout, and only
                // SubIndex 0 can start a group. A negative SubIndex gives a plain row. A second
                // SubIndex-0 bucket with an Index already registered is shown but not registered,
                // so later sub-categories go to the first one.
                if (bucket.SubIndex <= 0)
                {
                    item = itemScript.gameObject;
                    item.name = text;
                    item.transform.SetParent(flowlayout.transform);
                    item.transform.localScale = Vector3.one;
                    item.transform.localPosition = Vector3.zero;

                    UIWidget itemWidget = item.GetComponent<UIWidget>();
                    itemWidget.leftAnchor.target = uiPanel.transform;
                    itemWidget.leftAnchor.relative = 0;
                    itemWidget.rightAnchor.target = uiPanel.transform;
                    itemWidget.rightAnchor.relative = 1;

                    if (bucket.SubIndex == 0 && buckets.ContainsKey(bucket.Index) == false)
                    {
                        buckets.Add(bucket.Index, itemScript);
                        // The group row calls OnUpdateChildSize when it reports a size change, so
                        // the outer layout and scroll bar follow it.
                        itemScript.onUpdateSize = this.OnUpdateChildSize;
                    }
                }
                else
                {
                    // Sub-categories are handed to their group through addSubCategory instead of
                    // being parented to the outer flow layout here. If no group has this Index,
                    // the dictionary lookup throws KeyNotFoundException, which the catch below
                    // logs before moving on to the next bucket.
                    buckets[bucket.Index].addSubCategory(itemScript);

                    item = itemScript.gameObject;

                    UIWidget itemWidget = item.GetComponent<UIWidget>();
                    itemWidget.leftAnchor.target = uiPanel.transform;
                    itemWidget.leftAnchor.relative = 0;
                    itemWidget.rightAnchor.target = uiPanel.transform;
                    itemWidget.rightAnchor.relative = 1;
                }
            }
            catch (Exception e)
            {
                // An exception in one bucket is logged with its stack trace and only that bucket
                // is skipped, so one bad entry does not stop the rebuild.
                Debug.Log(e);
                Debug.Log(e.StackTrace);
            }
        }

        foreach (BuildingPalette_CategoryItem itemWidget in buckets.Values)
        {
            // Groups that received no sub-categories are removed at once, so the flow layout never
            // positions an empty group row.
            if (itemWidget.SubCategoryCount == 0)
            {
                DestroyImmediate(itemWidget.gameObject);
                continue;
            }

            if (itemWidget.Bucket.IsMetaCategory)
            {
                // A meta category opens or closes according to its bucket: IsExpanding true gives
                // isCollapsed false.
                itemWidget.GetComponent<CollapsableWidget>().isCollapsed = !itemWidget.Bucket.IsExpanding;
            }
            // Layout runs only here, after every sub-category has been attached.
            itemWidget.updateLayout();
        }

        // The custom-parts row is added last, and only when custom parts is the current palette
        // and has cached items.
        if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.CustomParts)
        {
            Bucket designParts_bucket = BucketLibrary.Instance.CustomParts;
            if (designParts_bucket.CachedBucketItemList.Count > 0)
            {
                itemScript = BuildingPalette_CategoryItem.Instantiate();
                itemScript.Text = designParts_bucket.BucketName;
                itemScript.Bucket = designParts_bucket;

                item = itemScript.gameObject;
                item.name = designParts_bucket.BucketName;
                item.transform.SetParent(flowlayout.transform);
                item.transform.localScale = Vector3.one;
                item.transform.localPosition = Vector3.zero;

                UIWidget itemWidget = item.GetComponent<UIWidget>();
                itemWidget.leftAnchor.target = uiPanel.transform;
                itemWidget.leftAnchor.relative = 0;
                itemWidget.rightAnchor.target = uiPanel.transform;
                itemWidget.rightAnchor.relative = 1;
            }
        }
    }

    /// <summary>
    /// Serves Shape mode with the same steps as updateCateogories_BLCategory, but reads
    /// FavoriteBuckets_XP and CategoriesForXPMode. The two builders match line for line, so a
    /// change to one usually belongs in both.
    /// </summary>
    void updateCateogories_XPCategory()
    {
        GameObject item = null;

        BuildingPalette_CategoryItem itemScript;

        string text = null;

        int favoriteItemCount = 0;
        int width = Mathf.Max((int)this.GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);
        foreach (Bucket bucket in BucketLibrary.Instance.FavoriteBuckets_XP)
        {
            if (bucket.CachedBucketItemList.Count == 0)
            {
                continue;
            }

            favoriteItemCount++;
            text = bucket.BucketName;

            itemScript = BuildingPalette_CategoryItem.Instantiate();
            item = itemScript.gameObject;
            item.name = text;
            item.transform.SetParent(flowlayout.transform);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;

            UIWidget itemWidget = item.GetComponent<UIWidget>();
            itemWidget.leftAnchor.target = uiPanel.transform;
            itemWidget.leftAnchor.relative = 0;
            itemWidget.rightAnchor.target = uiPanel.transform;
            itemWidget.rightAnchor.relative = 1;

            Destroy(item.GetComponent<UIDragDropItem_BuildingPalette_Category_Item>());

            itemScript.Text = null;
            itemScript.Bucket = bucket;
        }

        if (favoriteItemCount > 0)
        {
            GameObject separator = (GameObject)Instantiate(
                (GameObject)Resources.Load("UI Elements/PopUpList/Separator_Primary"));
            separator.transform.SetParent(flowlayout.transform);
            separator.transform.localScale = Vector3.one;
            separator.transform.localPosition = Vector3.zero;
            
            UIWidget separatorWidget = separator.GetComponent<UIWidget>();
            separatorWidget.leftAnchor.target = uiPanel.transform;
            separatorWidget.leftAnchor.relative = 0;
            separatorWidget.rightAnchor.target = uiPanel.transform;
            separatorWidget.rightAnchor.relative = 1;
            separatorWidget.rightAnchor.absolute = -4;
            separatorWidget.depth = 7;
        }

        Dictionary<int, BuildingPalette_CategoryItem> buckets = new Dictionary<int, BuildingPalette_CategoryItem>();
        // Grouping rules are the same as in the BL builder: SubIndex 0 starts a group keyed by
        // Index, and a positive SubIndex joins the group with its Index.
        foreach (Bucket bucket in BucketLibrary.Instance.CategoriesForXPMode)
        {
            try
            {
                if (bucket == BucketLibrary.Instance.MasterPalette)
                {
                    continue;
                }

                if (bucket.IsMetaCategory == false && bucket.CachedBucketItemList.Count == 0)
                {
                    continue;
                }

                text = bucket.BucketName;

                itemScript = BuildingPalette_CategoryItem.Instantiate();
                itemScript.Text = text;
                itemScript.Bucket = bucket;

                if (bucket.SubIndex <= 0)
                {
                    item = itemScript.gameObject;
                    item.name = text;
                    item.transform.SetParent(flowlayout.transform);
                    item.transform.localScale = Vector3.one;
                    item.transform.localPosition = Vector3.zero;

                    UIWidget itemWidget = item.GetComponent<UIWidget>();
                    itemWidget.leftAnchor.target = uiPanel.transform;
                    itemWidget.leftAnchor.relative = 0;
                    itemWidget.rightAnchor.target = uiPanel.transform;
                    itemWidget.rightAnchor.relative = 1;
                    
                    if (bucket.SubIndex == 0 && buckets.ContainsKey(bucket.Index) == false)
                    {
                        buckets.Add(bucket.Index, itemScript);
                        itemScript.onUpdateSize = this.OnUpdateChildSize;
                    }
                }
                else
                {
                    // A missing group for this Index throws here; the catch logs it and the bucket
                    // is skipped.
                    buckets[bucket.Index].addSubCategory(itemScript);

                    item = itemScript.gameObject;

                    UIWidget itemWidget = item.GetComponent<UIWidget>();
                    itemWidget.leftAnchor.target = uiPanel.transform;
                    itemWidget.leftAnchor.relative = 0;
                    itemWidget.rightAnchor.target = uiPanel.transform;
                    itemWidget.rightAnchor.relative = 1;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                Debug.Log(e.StackTrace);
            }
        }

        foreach (BuildingPalette_CategoryItem itemWidget in buckets.Values)
        {
            // Empty groups are destroyed at once and the remaining groups are laid out after all
            // of their sub-categories are attached.
            if (itemWidget.SubCategoryCount == 0)
            {
                DestroyImmediate(itemWidget.gameObject);
                continue;
            }

            if (itemWidget.Bucket.IsMetaCategory)
            {
                itemWidget.GetComponent<CollapsableWidget>().isCollapsed = !itemWidget.Bucket.IsExpanding;
            }
            itemWidget.updateLayout();
        }

        if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.CustomParts)
        {
            Bucket designParts_bucket = BucketLibrary.Instance.CustomParts;
            if (designParts_bucket.CachedBucketItemList.Count > 0)
            {
                itemScript = BuildingPalette_CategoryItem.Instantiate();
                itemScript.Text = designParts_bucket.BucketName;
                itemScript.Bucket = designParts_bucket;

                item = itemScript.gameObject;
                item.name = designParts_bucket.BucketName;
                item.transform.SetParent(flowlayout.transform);
                item.transform.localScale = Vector3.one;
                item.transform.localPosition = Vector3.zero;

                UIWidget itemWidget = item.GetComponent<UIWidget>();
                itemWidget.leftAnchor.target = uiPanel.transform;
                itemWidget.leftAnchor.relative = 0;
                itemWidget.rightAnchor.target = uiPanel.transform;
                itemWidget.rightAnchor.relative = 1;
            }
        }
    }

    /// <summary>
    /// Rows here get a fixed width instead of anchors: the larger of the panel width and
    /// LayoutInfo.LeftWidth. For example, a panel 180 wide and LeftWidth 220 give rows 220 wide and
    /// a separator 216 wide. There is no grouping: each non-empty bucket from CategoriesForEasyMode
    /// except the master palette becomes one flat row, and meta categories get no exemption from
    /// the empty check.
    /// </summary>
    void updateCateogories_easyMode()
    {
        GameObject item = null;
        BuildingPalette_CategoryItem_EasyMode itemScript;

        string text = null;

        int favoriteItemCount = 0;
        int width = Mathf.Max((int)this.GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);
        foreach (Bucket bucket in BucketLibrary.Instance.FavoriteBuckets_Shape)
        {
            if (bucket.CachedBucketItemList.Count == 0)
            {
                continue;
            }

            favoriteItemCount++;
            text = bucket.BucketName;

            itemScript = BuildingPalette_CategoryItem_EasyMode.Instantiate();
            item = itemScript.gameObject;
            item.name = text;
            item.transform.SetParent(flowlayout.transform);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;

            // Favorites keep a null Text, as in the other builders.
            item.GetComponent<UIWidget>().width = width;
            itemScript.Text = null;
            itemScript.Bucket = bucket;
        }

        if (favoriteItemCount > 0)
        {
            GameObject separator = (GameObject)Instantiate(
                (GameObject)Resources.Load("UI Elements/PopUpList/Separator_Primary"));
            separator.transform.SetParent(flowlayout.transform);
            separator.transform.localScale = Vector3.one;
            separator.transform.localPosition = Vector3.zero;

            separator.GetComponent<UIWidget>().width = width - 4;
            separator.GetComponent<UIWidget>().depth = 7;
        }

        foreach (Bucket bucket in BucketLibrary.Instance.CategoriesForEasyMode)
        {
            if (bucket == BucketLibrary.Instance.MasterPalette)
            {
                continue;
            }

            if (bucket.CachedBucketItemList.Count == 0)
            {
                continue;
            }

            text = bucket.BucketName;
            itemScript = BuildingPalette_CategoryItem_EasyMode.Instantiate();
            item = itemScript.gameObject;
            item.name = text;
            item.transform.SetParent(flowlayout.transform);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;
            item.GetComponent<UIWidget>().width = width;

            itemScript.Text = text;
            itemScript.Bucket = bucket;
        }

        if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.CustomParts)
        {
            Bucket designParts_bucket = BucketLibrary.Instance.CustomParts;
            if (designParts_bucket.CachedBucketItemList.Count > 0)
            {
                text = designParts_bucket.BucketName;
                itemScript = BuildingPalette_CategoryItem_EasyMode.Instantiate();
                item = itemScript.gameObject;
                item.name = text;
                item.transform.SetParent(flowlayout.transform);
                item.transform.localScale = Vector3.one;
                item.transform.localPosition = Vector3.zero;
                item.GetComponent<UIWidget>().width = width;
                
                itemScript.Text = text;
                itemScript.Bucket = designParts_bucket;
            }
        }
    }

    /// <summary>
    /// Gives one anchored row per bucket, tinted with the color that ColorLibrary returns for the
    /// bucket's LDraw color code. Favorites are filtered on DefaultBucketItemList, while categories
    /// are filtered on CachedBucketItemList. There is no master-palette check, no grouping and no
    /// custom-parts row.
    /// </summary>
    void updateCateogories_colorMode()
    {
        GameObject item = null;
        BuildingPalette_CategoryItem_ByColor itemScript;

        int favoriteItemCount = 0;
        int width = Mathf.Max((int)this.GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);
        foreach (Bucket bucket in BucketLibrary.Instance.FavoriteBuckets_Color)
        {
            if (bucket.DefaultBucketItemList.Count == 0)
            {
                continue;
            }

            favoriteItemCount++;
            // A bucket without a StudioColor falls back to color code 0.
            int colorCode = 0;
            if (bucket.StudioColor != null)
            {
                colorCode = bucket.StudioColor.LDrawColorCode;
            }

            itemScript = BuildingPalette_CategoryItem_ByColor.Instantiate();
            item = itemScript.gameObject;
            item.name = bucket.BucketName;
            item.transform.SetParent(flowlayout.transform);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;

            UIWidget itemWidget = item.GetComponent<UIWidget>();
            itemWidget.leftAnchor.target = uiPanel.transform;
            itemWidget.leftAnchor.relative = 0;
            itemWidget.rightAnchor.target = uiPanel.transform;
            itemWidget.rightAnchor.relative = 1;

            itemScript.Text = bucket.BucketName;
            itemScript.Bucket = bucket;
            itemScript.Color = ColorLibrary.Instance.GetColorForLDrawCode(colorCode);
        }

        if (favoriteItemCount > 0)
        {
            GameObject separator = (GameObject)Instantiate(
                (GameObject)Resources.Load("UI Elements/PopUpList/Separator_Primary"));
            separator.transform.SetParent(flowlayout.transform);
            separator.transform.localScale = Vector3.one;
            separator.transform.localPosition = Vector3.zero;
            
            UIWidget itemWidget = separator.GetComponent<UIWidget>();
            itemWidget.leftAnchor.target = uiPanel.transform;
            itemWidget.leftAnchor.relative = 0;
            itemWidget.rightAnchor.target = uiPanel.transform;
            itemWidget.rightAnchor.relative = 1;
            itemWidget.rightAnchor.absolute = -4;
            
            separator.GetComponent<UIWidget>().depth = 7;
        }

        foreach (Bucket bucket in BucketLibrary.Instance.CategoriesForColorMode)
        {
            if (bucket.CachedBucketItemList.Count == 0)
            {
                continue;
            }

            // The same code-0 fallback applies to the category rows.
            int colorCode = 0;
            if (bucket.StudioColor != null)
            {
                colorCode = bucket.StudioColor.LDrawColorCode;
            }

            itemScript = BuildingPalette_CategoryItem_ByColor.Instantiate();
            item = itemScript.gameObject;
            item.name = bucket.BucketName;
            item.transform.SetParent(flowlayout.transform);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;
            
            UIWidget itemWidget = item.GetComponent<UIWidget>();
            itemWidget.leftAnchor.target = uiPanel.transform;
            itemWidget.leftAnchor.relative = 0;
            itemWidget.rightAnchor.target = uiPanel.transform;
            itemWidget.rightAnchor.relative = 1;

            itemScript.Text = bucket.BucketName;
            itemScript.Bucket = bucket;
            itemScript.Color = ColorLibrary.Instance.GetColorForLDrawCode(colorCode);
        }
    }

    /// <summary>
    /// Starts true, so the first frame with a wide enough panel re-runs the anchors. OnEnable and
    /// the panel and layout events set it again.
    /// </summary>
    bool isNeedUpdateChildWidth = true;

    /// <summary>
    /// Re-runs anchor calculation instead of setting widths. Each child row with a UIWidget gets
    /// UpdateAnchors sent through BroadcastMessage, which also reaches that row's descendants.
    /// DontRequireReceiver stops objects without that method from raising errors.
    /// </summary>
    void UpdateChildWidth()
    {
        int width = Mathf.Max((int)this.GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);

        List<Transform> children1 = flowlayout.GetChildList();
        foreach (Transform child in children1)
        {
            UIWidget childWidget = child.GetComponent<UIWidget>();
            if (childWidget == null)
            {
                continue;
            }
            childWidget.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }

        // In LDraw and Shape modes, category rows carry their own flowLayout of sub-category rows,
        // and each child there is re-anchored too.
        if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.LDraw ||
            Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
        {
            foreach (Transform child in children1)
            {
                BuildingPalette_CategoryItem itemScript = child.GetComponent<BuildingPalette_CategoryItem>();
                if (itemScript == null)
                {
                    continue;
                }

                List<Transform> children2 = itemScript.flowLayout.GetChildList();
                foreach (Transform child2 in children2)
                {
                    UIWidget childWidget = child2.GetComponent<UIWidget>();
                    if (childWidget == null)
                    {
                        continue;
                    }
                    childWidget.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// Repositions the outer flow layout and refreshes the bottom panel's scroll bar. Group rows
    /// also call it through onUpdateSize.
    /// </summary>
    void OnUpdateChildSize()
    {
        flowlayout.Reposition();
        // When the first pass leaves the height at 0, Reposition is run a second time.
        if (flowlayout.height == 0)
        {
            flowlayout.Reposition();
        }

        if (BottomPanel_Category.Current != null)
        {
            BottomPanel_Category.Current.updateScrollBar();
        }
    }

    /// <summary>
    /// Works out the auto-scroll direction by comparing the pointer y with the panel's clipped top
    /// and bottom edges. With clipOffset.y 0 and height 400, top is 16 and bottom -384. A y of 20
    /// becomes 6, which is 10 from the top, giving 1. A y of -360 becomes -374, which is 10 from
    /// the bottom, giving -1. A y of -100 gives 0. forceStop sets 0 without reading y.
    /// </summary>
    public void CheckAutoScrollMove(float y, bool forceStop = false)
    {
        if (forceStop)
        {
            m_autoScrollDirection = 0;
            return;
        }

        y = y - 14;  // 마우스 포인터 위치의 14픽셀 위쪽이 판단의 기준이 된다 
        float top = uiPanel.clipOffset.y + 16;
        float bottom = top - uiPanel.height;
        float range = 42;

        // The top is tested first, so on a panel under 84 tall, where both edges can be within 42,
        // the direction is up. Abs also counts points just outside an edge.
        if (Mathf.Abs(top - y) < range)
        {
            m_autoScrollDirection = 1;
        }
        else if (Mathf.Abs(bottom - y) < range)
        {
            m_autoScrollDirection = -1;
        }
        else
        {
            m_autoScrollDirection = 0;
        }
    }

    public void AddOnAutoScrollMoveEvent(FloatInpuDelegate func)
    {
        // Records the scroll view's current local y before the handler is subscribed.
        m_scrollPosition = scrollView.transform.localPosition.y;
        onAutoScrollMove += func;
    }

    public void RemoveOnAutoScrollMoveEvent(FloatInpuDelegate func)
    {
        m_scrollPosition = scrollView.transform.localPosition.y;
        onAutoScrollMove -= func;
    }

    public void highlightItem(DragDropHighlightType type, float y)
    {
        if (type == DragDropHighlightType.None)
        {
            return;
        }

        // The enum value is the list index; the method returns if that slot holds no sprite.
        UISprite sprite = this.dragDropHighlightItemList[(int)type];
        if (sprite == null)
        {
            return;
        }

        // The previous highlight is hidden first, so at most one highlight sprite is visible.
        this.unhighlightItem();

        dragDropHighlightType = type;

        Vector3 newPos = sprite.transform.localPosition;
        // Only y changes, set 3 above the given value; x and z keep the sprite's current position.
        newPos.y = y + 3;
        sprite.transform.localPosition = newPos;

        sprite.transform.gameObject.SetActive(true);
    }

    public void unhighlightItem()
    {
        if (dragDropHighlightType == DragDropHighlightType.None)
        {
            return;
        }

        // The stored type picks the visible sprite, and resetting it to None makes repeated calls
        // do nothing.
        UISprite sprite = this.dragDropHighlightItemList[(int)dragDropHighlightType];
        sprite.transform.gameObject.SetActive(false);

        dragDropHighlightType = DragDropHighlightType.None;
    }

    /// <summary>
    /// Handler for every event that changes the category set. It only raises the flag, so the
    /// rebuild waits for Update.
    /// </summary>
    private void HandleNeedUpdateCategories()
    {
        isNeedUpdateCategories = true;
    }

    private void HandleNeedUpdateChildWidth()
    {
        isNeedUpdateChildWidth = true;
    }

    /// <summary>
    /// Subscribes to the bucket library, preference and loaded-model events. Each of them causes a
    /// full rebuild, except the panel-expanding event, which only re-runs the anchors. OnDestroy
    /// removes exactly these subscriptions.
    /// </summary>
    void initEventHandler()
    {
        BucketLibrary.Instance.onCachedSearchResultUpdated += this.HandleNeedUpdateCategories;
        BucketLibrary.Instance.onCategoryBucketLibraryChanged += this.HandleNeedUpdateCategories;
        BucketLibrary.Instance.onPaletteReloaded += this.HandleNeedUpdateCategories;

        Preferences.Instance.BelleMexConfig.onChangedCategoryMode += this.HandleNeedUpdateCategories;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += this.HandleNeedUpdateCategories;
        Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged += this.HandleNeedUpdateChildWidth;

        LoadedModelPartManager.Instance.onChanged += this.HandleNeedUpdateCategories;
    }

    private void OnDestroy()
    {
        // Detaching from the shared Instance objects stops them calling into this component after
        // it is destroyed.
        BucketLibrary.Instance.onCachedSearchResultUpdated -= this.HandleNeedUpdateCategories;
        BucketLibrary.Instance.onCategoryBucketLibraryChanged -= this.HandleNeedUpdateCategories;
        BucketLibrary.Instance.onPaletteReloaded -= this.HandleNeedUpdateCategories;

        Preferences.Instance.BelleMexConfig.onChangedCategoryMode -= this.HandleNeedUpdateCategories;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= this.HandleNeedUpdateCategories;
        Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged -= this.HandleNeedUpdateChildWidth;

        LoadedModelPartManager.Instance.onChanged -= this.HandleNeedUpdateCategories;
    }

    void OnEnable()
    {
        // Rows are re-anchored on the first Update after the object becomes active again.
        this.isNeedUpdateChildWidth = true;
    }

    /// <summary>
    /// A parameterless method, separate from Unity's GetComponent&lt;T&gt;. It hooks the panel's
    /// onUpdateParentAnchors to request an anchor refresh, then loads the three highlight sprites
    /// from named children of scrollView.
    /// </summary>
    void GetComponent()
    {
        this.GetComponent<UIPanel>().onUpdateParentAnchors += this.HandleNeedUpdateChildWidth;

        dragDropHighlightItemList.Clear();
        // The loop runs i from 0 to 2 (LineSubCategory is 2). Clearing the list first keeps
        // repeated calls from stacking duplicates.
        for (int i = 0, end = (int)DragDropHighlightType.LineSubCategory; i <= end; ++i)
        {
            UISprite sprite = null;
            switch ((DragDropHighlightType)i)
            {
                case DragDropHighlightType.Box:
                    sprite = scrollView.transform.Find("HighlightBox").GetComponent<UISprite>();
                    break;

                case DragDropHighlightType.LineMainCategory:
                    sprite = scrollView.transform.Find("HighlightLineCategory").GetComponent<UISprite>();
                    break;

                case DragDropHighlightType.LineSubCategory:
                    sprite = scrollView.transform.Find("HighlightLineSubCategory").GetComponent<UISprite>();
                    break;
            }

            if (sprite == null)
            {
                continue;
            }
            sprite.transform.gameObject.SetActive(false);
            // Each sprite starts hidden, and inserting at i keeps its list index equal to its enum
            // value when every sprite is found.
            dragDropHighlightItemList.Insert(i, sprite);
        }
    }

    /// <summary>
    /// Consumes the dirty flags once per frame. After a rebuild on a panel wider than 10, a pending
    /// anchor refresh is dropped, because the new rows were just anchored. While the width is below
    /// 10, the refresh flag stays set and is retried next frame. A width of exactly 10 fails the
    /// first check but passes the second, so the refresh still runs.
    /// </summary>
    private void Update()
    {
        if (isNeedUpdateCategories)
        {
            updateCategories();
            isNeedUpdateCategories = false;

            if ((int)this.GetComponent<UIPanel>().width > 10)
            {
                this.isNeedUpdateChildWidth = false;
            }
        }

        if (isNeedUpdateChildWidth)
        {
            if ((int)this.GetComponent<UIPanel>().width < 10)
            {
                return;
            }

            this.isNeedUpdateChildWidth = false;
            UpdateChildWidth();
        }
    }

    // Use this for initialization
    void Start()
    {
        // Handlers are subscribed before the first rebuild is requested, and the rebuild itself
        // runs in the first Update, by which point GetComponent() has loaded the highlight
        // sprites.
        this.initEventHandler();
        this.HandleNeedUpdateCategories();
        current = this;

        this.GetComponent();
    }
}
