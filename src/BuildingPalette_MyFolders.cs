/*
 * Builds the "my folders" section of the building palette: one item per bucket, created from a
 * prefab under a UIFlow container, with a section height that follows its collapse state. Start
 * finds the children, wires events and builds the list. Library changes rebuild at once, while
 * search-result and palette-reload events set a flag that Update consumes, so those rebuild at
 * most once per frame. The New button adds an item for a bucket with an unused name and starts
 * renaming it.
 */
using UnityEngine;

public class BuildingPalette_MyFolders : MonoBehaviour {
	
	GameObject simpleTextInputDlg_Go;

	UIFlow flowlayout;
	UIWidget titleWidget;
	UISprite separator;

	bool mIsNeedToUpdate;

	void updateWidgetHeight() {
		// Collapsed shows only the title. Open adds the flow content height.
		if(transform.GetComponent<CollapsableWidget>().isCollapsed) {
			var widget = GetComponent<UIWidget>();
			widget.height = titleWidget.height;
			separator.gameObject.SetActive(false);
		}
		else {
			var widget = GetComponent<UIWidget>();
			widget.height = flowlayout.height + titleWidget.height;
			separator.gameObject.SetActive(true);
		}
		// Repositions the parent flow, so sibling sections move to fit the new height.
		transform.parent.GetComponent<UIFlow>().Reposition();
	}

	void OnClickNewFolder() {
		var newBucket = new Bucket();
		var paletteName = "Untitled Folder";
		// Uses "My First Custom Folder" when the library has no palettes, otherwise "Untitled
		// Folder". If that name is taken, it tries numbered names from 1 up; with "Untitled
		// Folder" and "Untitled Folder 1" taken, it picks "Untitled Folder 2".
		if(BucketLibrary.Instance.Palettes.Count == 0) {
			paletteName = "My First Custom Folder";
		}
		int cnt = 1;
		while(BucketLibrary.Instance.isNewPaletteName(paletteName) == false) {
			paletteName = "Untitled Folder " + (cnt++);
		}
		
		newBucket.IsLoaded = true;
		newBucket.BucketName = paletteName;
		newBucket.IsCategory = false;
		BuildingPalette_FolderItem item = instantiateFolderItem(newBucket);
		item.OnClickRename();

		flowlayout.Reposition();
		updateWidgetHeight();
		var widget = GetComponent<UIWidget>();
		var scrollview = transform.parent.parent.GetComponent<UIScrollView>();
		scrollview.ResetPosition();
		// Sets the vertical drag amount from the section height. For example, height 600,
		// BottomHeight 300 and bounds height 1000 give (600 - 300 + 80) / 1000 = 0.38.
		scrollview.SetDragAmount(0f, 1f * (widget.height - Preferences.Instance.LayoutInfo.BottomHeight + 80) / scrollview.bounds.size.y, false);
	}
	
	void getComponents() {
		flowlayout = transform.Find("Container").GetComponent<UIFlow>();
		titleWidget = transform.Find("Title").GetComponent<UIWidget>();
		separator = transform.Find("Separator").GetComponent<UISprite>();
	}

	void initEventHandler() {
		var btn = titleWidget.transform.Find("New").GetComponent<UIButton>();
		EventDelegate.Add(btn.onClick, OnClickNewFolder);

		BucketLibrary.Instance.onBucketLibraryChanged += updateFolderList;
		// These events only set the flag. Update does the rebuild.
		BucketLibrary.Instance.onCachedSearchResultUpdated += () => {
			mIsNeedToUpdate = true;
		};
		BucketLibrary.Instance.onPaletteReloaded += () => {
			mIsNeedToUpdate = true;
		};
		titleWidget.transform.Find("Sprite").GetComponent<UIEventListener>().onClick += delegate (GameObject obj) {
			transform.GetComponent<CollapsableWidget>().OnClickCollapseButton(obj);
			if(transform.GetComponent<CollapsableWidget>().isCollapsed) {
				titleWidget.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "steps-right";
			}
			else {
				titleWidget.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "steps-down";
			}
			updateWidgetHeight();
		};
	}

	BuildingPalette_FolderItem instantiateFolderItem(Bucket bucket) {
		GameObject newObject = null;

		// The item prefab is loaded from Resources by name and reset to unit scale and zero
		// position under the flow.
		newObject = (GameObject)Instantiate(Resources.Load("BuildingPalette_MyFolderItem"));

		newObject.transform.Find("Label").GetComponent<UILabel>().text = bucket.BucketName;
		newObject.name = bucket.BucketName;
		newObject.transform.SetParent(flowlayout.transform);
		newObject.transform.localScale = Vector3.one;
		newObject.transform.localPosition = Vector3.zero;
		var t = newObject.GetComponent<BuildingPalette_FolderItem>();
		t.Bucket = bucket;
		return t;
	}

	void updateFolderList() {
		var list = flowlayout.GetChildList();
		foreach(var ch in list) {
			// DestroyImmediate removes the old items at once, before the new ones are added and
			// the flow is repositioned.
			DestroyImmediate(ch.gameObject);
		}
		// The fixed entries come first. CustomParts is added only when it exists.
		instantiateFolderItem(BucketLibrary.Instance.Recent);
		instantiateFolderItem(BucketLibrary.Instance.MasterPalette);
		if(BucketLibrary.Instance.CustomParts != null) {
			instantiateFolderItem(BucketLibrary.Instance.CustomParts);
		}

		BuildingPalette_FolderItem firstFolderItem = null;
		foreach(Bucket pal in BucketLibrary.Instance.Palettes) {
			// Skips buckets already listed above, and NewParts. The first remaining item marks
			// where the custom folders begin.
			if(pal == BucketLibrary.Instance.Recent) continue;
			if(pal == BucketLibrary.Instance.NewParts) continue;
			if(pal == BucketLibrary.Instance.CustomParts) continue;
			
			var t = instantiateFolderItem(pal);
			if(firstFolderItem == null) {
				firstFolderItem = t;
			}
		}
		flowlayout.Reposition();
		updateWidgetHeight();
		transform.parent.GetComponent<UIFlow>().repositionNow = true;
		// Records the open height that CollapsableWidget uses.
		transform.GetComponent<CollapsableWidget>().originalHeight = flowlayout.height + titleWidget.height;

		// The separator sits at the first custom folder's y minus the title height. It is hidden
		// when there are no custom folders or the section is collapsed.
		if(firstFolderItem != null && !transform.GetComponent<CollapsableWidget>().isCollapsed) {
			separator.gameObject.SetActive(true);

			var pos = firstFolderItem.transform.localPosition.y;
			pos -= titleWidget.height;
			var pos2 = separator.transform.localPosition;
			pos2.y = pos;
			separator.transform.localPosition = pos2;
		}
		else {
			separator.gameObject.SetActive(false);
		}
	}

	// Use this for initialization
	void Start () {
		getComponents();
		initEventHandler();
		updateFolderList();
	}
	
	// Update is called once per frame
	void Update () {
		if(mIsNeedToUpdate == false) return;
		updateFolderList();
		mIsNeedToUpdate = false;
	}
}
