/*
 * Drives a shape-mode palette row showing a bucket's name, an optional search result count and a
 * favorite toggle stored under the Shape palette mode. Instantiate clones the prefab, and
 * assigning Bucket sets the label, fetching components on demand. Start caches components,
 * attaches the favorite handlers and applies the favorite state; updateState has no effect before
 * Start because isStarted guards it.
 */
using UnityEngine;

public class BuildingPalette_CategoryItem_EasyMode : MonoBehaviour {
	private Bucket mBucket;
	private SBButtonColor buttonColor;
	
	private UILabel textLabel;
	
	public static BuildingPalette_CategoryItem_EasyMode Instantiate() {
		GameObject go = GameObject.Instantiate(Resources.Load ("BuildingPalette_CategoryItem_EasyMode")) as GameObject;
		var item = go.GetComponent<BuildingPalette_CategoryItem_EasyMode>();
		
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		
		return item;
	}
	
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
	
	public Bucket Bucket {
		get {
			return mBucket;
		}
		set {
			mBucket = value;
			if(mBucket != null) {
				Text = mBucket.BucketName;
				// With a search keyword active, the label shows only this bucket's own cached item
				// count, such as "Bricks ( 5 results )".
				if(string.IsNullOrEmpty(BuildingPaletteSearch.Instance.SearchKeyword) || mBucket == BucketLibrary.Instance.MasterPalette) {
					textLabel.text = Bucket.BucketName;
				}
				else {
					textLabel.text = Bucket.BucketName + " ( " + Bucket.CachedBucketItemList.Count + " results )";
				}
			}
		}
	}
	
	private void OnClick() {
		if(mBucket != null && GalleryPanel.current != null) {
			GalleryPanel.current.ScrollToCategory(mBucket);
		}
	}
	
	public GameObject m_favoriteGo;
	/// <summary>
	/// Meta categories never show the favorite button. When the pointer leaves, the highlight is
	/// kept if the pointer moved onto this row or the favorite button, and the star stays visible
	/// for favorites.
	/// </summary>
	private void OnHover(bool isOver) {
		if(isOver) {
			buttonColor.SetState(SBButtonColor.State.Hover);
			if(!Bucket.IsMetaCategory) {
				m_favoriteGo.SetActive(true);
			}
		}
		else {
			if(UICamera.currentTouch == null || (UICamera.currentTouch.current != this.gameObject && UICamera.currentTouch.current != m_favoriteGo)) {
				buttonColor.SetState(SBButtonColor.State.Normal);
				if(!Bucket.IsMetaCategory && !mBucket.IsFavoriteBucket) {
					m_favoriteGo.SetActive(false);
				}
			}
		}
		
	}
	
	void updateState () {
		if(!isStarted) {
			return;
		}
		if(Bucket == null) {
			return;
		}
		
		// Only non-meta buckets marked as favorite show the favorite object; the disabled color
		// matches the pressed color for favorites.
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
	
	private SBButton m_favoriteButton;
	
	/// <summary>
	/// Expects a Label child and needs m_favoriteGo assigned beforehand.
	/// </summary>
	private void getComponents() {
		buttonColor = GetComponent<SBButtonColor>();
		textLabel = transform.Find("Label").GetComponent<UILabel>();
		m_favoriteButton = m_favoriteGo.GetComponent<SBButton>();
	}
	
	
	private void initEventHandler() {
		// Flips the checked state and copies it to the bucket, then adds the bucket to or removes
		// it from the Shape-mode favorites.
		EventDelegate.Add(m_favoriteButton.onClick, delegate() {
			m_favoriteButton.IsChecked = !m_favoriteButton.IsChecked;
			Bucket.IsFavoriteBucket = m_favoriteButton.IsChecked;
			if(Bucket.IsFavoriteBucket) {
				BucketLibrary.Instance.AddToFavorite(mBucket, BuildingPaletteMode.Shape);
			}
			else {
				BucketLibrary.Instance.RemoveFromFavorite(mBucket, BuildingPaletteMode.Shape);
			}
		});
		
		m_favoriteGo.GetComponent<UIEventListener>().onHover += delegate(GameObject obj, bool isOver) {
			OnHover(isOver);
		};
	}
	
	private bool isStarted = false;
	// Use this for initialization
	void Start () {
		isStarted = true;
		getComponents();
		initEventHandler();
		
		if(Bucket != null)
			m_favoriteButton.IsChecked = Bucket.IsFavoriteBucket;
		updateState();
	}
}
