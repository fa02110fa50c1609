/*
 * Drives one collapsible category row in the building palette: a title label with an optional
 * result count, a collapse icon, a flow container holding nested sub-category rows, a favorite
 * toggle, and a popup menu for hiding, restoring or removing parts. Instantiate clones the prefab,
 * and the caller then assigns Bucket, which sets the label. Start must run getComponents before
 * initEventHandler, because the handlers are attached to the cached children. Collapsing and
 * adding children change the row's height, and updateLayout reports that through onUpdateSize.
 * Press and drag events on the title are passed to dragDropItem when one is assigned.
 */
using UnityEngine;

public class BuildingPalette_CategoryItem : MonoBehaviour {
	public delegate void VoidDelegate();
	public VoidDelegate onUpdateSize;

	private Bucket mBucket;
	private Transform titleTr;
	private SBButtonColor buttonColor;
	private SBPopupListRoot popUpListRoot;
	
	private UILabel textLabel;
	private UISprite collapseIcon;
	
	
	/// <summary>
	/// Loads the prefab from Resources, clones it, and resets its local scale and position; the
	/// caller parents it afterwards, for example through addSubCategory on another row.
	/// </summary>
	public static BuildingPalette_CategoryItem Instantiate() {
		GameObject go = GameObject.Instantiate(Resources.Load ("BuildingPalette_CategoryItem")) as GameObject;
		var item = go.GetComponent<BuildingPalette_CategoryItem>();

		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;

		return item;
	}

	public CollapsableWidget collapsableWidget;
	public UIFlow flowLayout;

	/// <summary>
	/// Both accessors fetch the child components on first use, so the label can be read or written
	/// on a freshly cloned row before Start has run.
	/// </summary>
	public string Text {
		get {
			if(textLabel == null) {
				getComponents();
			}
			return textLabel.text;
		}
		set {
			if(textLabel == null) {
				getComponents();
			}
			textLabel.text = value;
		}
	}

	/// <summary>
	/// Assigning Text first makes sure textLabel is cached, so the direct label writes below cannot
	/// find it null; the plain name is replaced by one with a count only when a search keyword is
	/// active and the bucket is not the master palette.
	/// </summary>
	public Bucket Bucket {
		get {
			return mBucket;
		}
		set {
			mBucket = value;
			if(mBucket != null) {
				Text = mBucket.BucketName;
				if(string.IsNullOrEmpty(BuildingPaletteSearch.Instance.SearchKeyword) || mBucket == BucketLibrary.Instance.MasterPalette) {
					textLabel.text = Bucket.BucketName;
				}
				else {
					// For a meta category the sub-categories' cached items are added in, so 3 own
					// items plus sub-categories holding 2 and 4 items produce "Name ( 9 results
					// )".
					int count = Bucket.CachedBucketItemList.Count;
					if(mBucket.IsMetaCategory) {
						var subCategories = BucketLibrary.Instance.getSubCategories(mBucket.Index);
						if(subCategories != null) {
							foreach(Bucket subCat in subCategories) {
								count+=subCat.CachedBucketItemList.Count;
							}
						}
					}
					textLabel.text = Bucket.BucketName + " ( " + count + " results )"; 
				}
			}
		}
	}

	public int SubCategoryCount {get;set;}

	public SBPopupListRoot popupListRoot;


	private SBButton m_favoriteButton;
	public GameObject m_favoriteGo;
	public UIDragDropItem_BuildingPalette_Category_Item dragDropItem;

	#region Add subcategory in database mode
	/// <summary>
	/// Requires subCategory.Bucket to be set already, because its name is used for the GameObject;
	/// the child is moved into the flow container, its scale and position are reset after
	/// reparenting, and its label gets two leading spaces.
	/// </summary>
	public void addSubCategory(BuildingPalette_CategoryItem subCategory) {
		GameObject subCategoryGO = subCategory.gameObject;
		subCategoryGO.name = subCategory.Bucket.BucketName;
		subCategoryGO.transform.SetParent(flowLayout.transform);
		subCategoryGO.transform.localScale = Vector3.one;
		subCategoryGO.transform.localPosition = Vector3.zero;
		subCategory.Text = "  " +  subCategory.Text;
		SubCategoryCount++;
	}
	#endregion

	/// <summary>
	/// The icon is shown only when the flow container holds at least one child, and its sprite
	/// follows the collapse state.
	/// </summary>
	private void updateIndicatorSprite() {
		if(flowLayout.transform.childCount == 0) {
			collapseIcon.gameObject.SetActive(false);
		}
		else {
			collapseIcon.gameObject.SetActive(true);
		}

		if(collapsableWidget.isCollapsed) {
			collapseIcon.spriteName = "expand-collapsed";
		}
		else {
			collapseIcon.spriteName = "expand-down";
		}
	}

	/// <summary>
	/// The flow is repositioned before the widget records its height, so the height includes the
	/// new layout; only when asked does it notify listeners, so parent rows can relayout in turn.
	/// </summary>
	public void updateLayout(bool propagateToParent = false) {
		flowLayout.Reposition();
		collapsableWidget.updateOriginalHeight();

		if(propagateToParent) {
			if(onUpdateSize != null) {
				onUpdateSize();
			}
		}
	}

	private void OnClick(GameObject obj) {
		if(mBucket != null && GalleryPanel.current != null) {
			if(mBucket.IsMetaCategory) { //scroll ot first sub category
				GalleryPanel.current.ScrollToCategory(BucketLibrary.Instance.getFirstSubCategory(mBucket.Index));
			}
			else {
				GalleryPanel.current.ScrollToCategory(mBucket);
			}
		}
	}


	private void OnHover(bool isOver) {
		if(isOver) {
			buttonColor.SetState(SBButtonColor.State.Hover);
			if(!Bucket.IsMetaCategory) {
				m_favoriteGo.SetActive(true);
			}
		}
		else {
			if(popupListRoot.isOpen) { //do not do anything while popup is open
				return;
			}
			// The hover state is cleared only if the pointer has not moved onto the title or onto
			// the favorite button, so moving between the two keeps the highlight; a favorite
			// bucket keeps its star visible.
			if(UICamera.currentTouch == null || (UICamera.currentTouch.current != titleTr.gameObject && UICamera.currentTouch.current != m_favoriteGo)) {
				buttonColor.SetState(SBButtonColor.State.Normal);
				if(!mBucket.IsFavoriteBucket) {
					m_favoriteGo.SetActive(false);
				}
			}
		}

	}

	/// <summary>
	/// The favorite object is visible only for non-meta buckets marked as favorite, and the
	/// button's disabled color matches its pressed color when the bucket is a favorite.
	/// </summary>
	void updateState () {
		if(Bucket == null) {
			return;
		}

		if(!Bucket.IsMetaCategory && Bucket.IsFavoriteBucket) {
			m_favoriteGo.SetActive(true);
		}
		else {
			m_favoriteGo.SetActive(false);
		}
		buttonColor.SetState(SBButtonColor.State.Normal);

		if(Bucket.IsFavoriteBucket) {
			m_favoriteButton.disabledColor = m_favoriteButton.pressed;
		}
		else {
			m_favoriteButton.disabledColor = m_favoriteButton.defaultColor;
		}
	}



	private void OnPress(bool isPressed) {
		if(dragDropItem == null) {
			return;
		}
		dragDropItem.OnPress(isPressed);
	}

	/// <summary>
	/// The drag component is enabled only while the title is held down, and every press or release
	/// is passed on to it.
	/// </summary>
	private void OnPress(GameObject obj, bool isPressed) {
		if(dragDropItem == null) {
			return;
		}
		dragDropItem.enabled = isPressed;
		dragDropItem.OnPress(isPressed);
	}	

	private void OnDragStart() {
		if(dragDropItem == null) {
			return;
		}
		dragDropItem.OnDragStart();
	}

	private void OnDragStart(GameObject obj) {
		if(dragDropItem == null) {
			return;
		}
		dragDropItem.OnDragStart();
	}
	
	private void OnDragEnd() {
		if(dragDropItem == null) {
			return;
		}
		dragDropItem.OnDragEnd();
	}
	
	private void OnDragEnd(GameObject obj) {
		if(dragDropItem == null) {
			return;
		}
		dragDropItem.OnDragEnd();
	}


	/// <summary>
	/// isCollapsed is read before toggling, so doExpand is true when the row was collapsed; the
	/// result is stored on the bucket, then the icon is refreshed and the size change is passed to
	/// the parents.
	/// </summary>
	private void OnToggleCollapse(GameObject obj) {
		bool doExpand = collapsableWidget.isCollapsed;
		if(doExpand) {
			collapsableWidget.expand();
		}
		else {
			collapsableWidget.collapse();
		}
		Bucket.IsExpanding = doExpand;
		updateIndicatorSprite();
		updateLayout(true);
	}

	/// <summary>
	/// Expects the children Title/Label, Title/CollapseIcon and Container/Flow, and needs
	/// m_favoriteGo set beforehand; it also overwrites the public collapsableWidget and flowLayout
	/// fields.
	/// </summary>
	private void getComponents() {
		titleTr = transform.Find("Title");
		buttonColor = GetComponent<SBButtonColor>();
		textLabel = titleTr.Find("Label").GetComponent<UILabel>();
		collapseIcon = titleTr.Find("CollapseIcon").GetComponent<UISprite>();
		collapsableWidget = GetComponent<CollapsableWidget>();
		flowLayout = transform.Find("Container").Find("Flow").GetComponent<UIFlow>();
		m_favoriteButton = m_favoriteGo.GetComponent<SBButton>();
	}


	/// <summary>
	/// The collapse icon's click, the title's drag start and the title's press handlers are
	/// assigned with '=', which replaces earlier handlers; click and hover handlers are added with
	/// '+='.
	/// </summary>
	private void initEventHandler() {
		collapseIcon.GetComponent<UIEventListener>().onClick = OnToggleCollapse; 

		//Title Event Listener
		var titleEventListener = titleTr.GetComponent<UIEventListener>();
		titleEventListener.onClick += OnClick;
		titleEventListener.onHover += delegate(GameObject obj, bool isOver) {
			OnHover(isOver);
		};

		titleEventListener.onDragStart = OnDragStart;

		titleEventListener.onPress = OnPress;



		// The button's checked state is flipped first and copied to the bucket, then the bucket is
		// added to or removed from the favorites of the current palette mode.
		EventDelegate.Add(m_favoriteButton.onClick, delegate() {
			m_favoriteButton.IsChecked = !m_favoriteButton.IsChecked;
			Bucket.IsFavoriteBucket = m_favoriteButton.IsChecked;
			if(Bucket.IsFavoriteBucket) {
				BucketLibrary.Instance.AddToFavorite(mBucket, Preferences.Instance.BelleMexConfig.BuildingPaletteMode);
			}
			else {
				BucketLibrary.Instance.RemoveFromFavorite(mBucket, Preferences.Instance.BelleMexConfig.BuildingPaletteMode);
			}
		});

		m_favoriteGo.GetComponent<UIEventListener>().onHover += delegate(GameObject obj, bool isOver) {
			OnHover(isOver);
		};

		//Popuplist event handler
		popupListRoot.onCancel += delegate() {
			if(UICamera.currentTouch == null || (UICamera.currentTouch.current != titleTr.gameObject && UICamera.currentTouch.current != m_favoriteGo)) {
				buttonColor.SetState(SBButtonColor.State.Normal);
				if(!mBucket.IsFavoriteBucket) {
					m_favoriteGo.SetActive(false);
				}
			}
		};

		// Clears the hover state first; any of the three listed menu labels leads to the same
		// handler.
		popupListRoot.onSelectMenuItem += delegate(SBMenuItem item) {
			OnHover(false);
			if(item.OriginalText == "Delete all" || item.OriginalText == "Hide all" || item.OriginalText == "Restore all") {
				OnClickDeleleteAll();
			}	
		};
	}

	/// <summary>
	/// In the master palette the part is hidden, and an alert appears unless it was turned off; the
	/// alert's checkbox stores that choice. In the hidden-parts palette the part is restored.
	/// Category palettes stop there. Otherwise, holding Shift or Command removes the items at once,
	/// and without them a confirmation dialog asks first.
	/// </summary>
	private void OnClickDeleleteAll() {
		Debug.Log ("OnClickDeleleteAll");
		if(BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
			BucketLibrary.Instance.HidePartFromMasterPalette(Bucket);
			
			if(!Preferences.Instance.BelleMexConfig.DontShowAlertOnHidePartFromMasterPalette) {
				AlertWindowWithCheckBox alertWindow = AlertWindowWithCheckBox.Instantiate(
					"The selected part has been hidden successfully. \n" +
					"You can browse all hidden parts in \"Hidden Parts\" palette and restore",
					"Alert", "Don't show this again", false);

				alertWindow.onSubmit += delegate(bool isYes, bool isChecked) {
					Preferences.Instance.BelleMexConfig.DontShowAlertOnHidePartFromMasterPalette = isChecked;
				};	
			}
		}
		else if(BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.HiddenParts) {
			BucketLibrary.Instance.RemovePartFromHiddenPalette(Bucket);
		}

		if(BucketLibrary.Instance.CurrentPalette.IsCategory)
			return;
		
		if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand) {
			OnSubmit (true, null);		
		} else {
			DeleteCancelMessageDialog dialog = DeleteCancelMessageDialog.Instantiate();
			dialog.Text = "Are you sure you want to remove this part from the palette?";
			dialog.GetComponent<UIWidget>().width = dialog.GetComponent<UIWidget>().width + 40;
			dialog.onSubmit += OnSubmit;
			GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
			if(panelForOverlay != null) {
				dialog.transform.SetParent(panelForOverlay.transform);
			}
			// Scale and position are reset after SetParent, because reparenting keeps the world
			// transform and would change the local values.
			dialog.transform.localScale = Vector3.one;
			dialog.transform.localPosition = Vector3.zero;
		}
		
	}
	
	/// <summary>
	/// Every item of the bucket is removed from the current palette, and listeners are notified
	/// only once, after the loop.
	/// </summary>
	private void OnSubmit(bool result, string strValue) {
		if(result) {
			foreach(var it in Bucket.AllBucketItemList) {
				BucketLibrary.Instance.CurrentPalette.removeItem(it);
			}
			BucketLibrary.Instance.CurrentPalette.NotifyOnChanged();
		}
	}



	// Use this for initialization
	void Start () {
		getComponents();
		initEventHandler();
		updateIndicatorSprite();

		if(Bucket != null)
			m_favoriteButton.IsChecked = Bucket.IsFavoriteBucket;
		updateState();
	}
}
