/*
 * Drives a shape-mode thumbnail row whose label and thumbnail sprite both come from the bucket
 * name, with a favorite indicator stored under the Shape palette mode. Assigning Bucket sets the
 * text and calls OnCurrentBucketChanged. Start caches components, subscribes to the library's
 * current-palette event, and refreshes the state. OnDestroy removes that subscription. updateState
 * has no effect before Start because isStarted guards it.
 */
using UnityEngine;

public class BuildingPalette_CategoryItem_EasyMode_Thumbnail : MonoBehaviour {
	private Bucket mBucket;
	private SBButtonColor buttonColor;
	
	private UILabel textLabel;
	
	public static BuildingPalette_CategoryItem_EasyMode_Thumbnail Instantiate() {
		GameObject go = GameObject.Instantiate(Resources.Load ("BuildingPalette_CategoryItem_EasyMode_Thumbnail")) as GameObject;
		var item = go.GetComponent<BuildingPalette_CategoryItem_EasyMode_Thumbnail>();
		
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
			// The thumbnail sprite name is the text with '/' replaced by ':', so "Bricks/Round"
			// selects the sprite "Bricks:Round".
			m_Sprite.spriteName = value.Replace('/', ':');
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
				// The Text assignment above already set the sprite from the plain name; only the
				// label gets the result count, for example "Plates ( 7 results )".
				if(BuildingPaletteSearch.Instance.SearchKeyword == null || BuildingPaletteSearch.Instance.SearchKeyword == string.Empty || 
				   mBucket == BucketLibrary.Instance.MasterPalette) {
					textLabel.text = Bucket.BucketName;
				}
				else {
					textLabel.text = Bucket.BucketName + " ( " + Bucket.CachedBucketItemList.Count + " results )";
				}
			}
			OnCurrentBucketChanged();
		}
	}
	/// <summary>
	/// Renames only when the library reports the name as new, then reloads the text from the
	/// bucket, which also updates the sprite.
	/// </summary>
	void OnSubmitRenameFolder(string text) {
		if(BucketLibrary.Instance.isNewPaletteName(text)) {
			BucketLibrary.Instance.renamePalette(mBucket, text);
			Text = mBucket.BucketName;
		}
	}
	
	private void OnClick() {
		if(mBucket != null && GalleryPanel.current != null) {
			GalleryPanel.current.ScrollToCategory(mBucket);
		}
	}
	
	private void OnHover(bool isOver) {
		if(isOver) {
			buttonColor.SetState(SBButtonColor.State.Hover);
		}
		else {
			buttonColor.SetState(SBButtonColor.State.Normal);
		}
		
	}
	
	void OnCurrentBucketChanged() {
		updateState();
	}
	
	void updateState () {
		if(!isStarted) {
			return;
		}
		if(Bucket == null) {
			return;
		}
		
		if(!Bucket.IsMetaCategory && Bucket.IsFavoriteBucket) {
			if(m_favoriteSprite != null) {
				m_favoriteSprite.enabled = true;
			}
		}
		else {
			if(m_favoriteSprite != null) {
				m_favoriteSprite.enabled = false;
			}
		}
		buttonColor.SetState(SBButtonColor.State.Normal);
		
		// With the collider disabled, NGUI no longer sends input to the indicator, so it only
		// displays the favorite state.
		if(m_favoriteSprite != null)
			m_favoriteSprite.GetComponent<BoxCollider>().enabled = false;
		if(Bucket.IsFavoriteBucket) {
			m_favoriteButton.disabledColor = m_favoriteButton.pressed;
		}
		else {
			m_favoriteButton.disabledColor = m_favoriteButton.defaultColor;
		}
	}

	void OnDestroy() {
		// Removing a handler that was never added, as when Start never ran, has no effect.
		BucketLibrary.Instance.onCurrentPaletteChanged -= OnCurrentBucketChanged;
	}
	
	private SBButton m_favoriteButton;
	private UISprite m_favoriteSprite;
	private UISprite m_Sprite;
	
	private void getComponents() {
		buttonColor = GetComponent<SBButtonColor>();
		textLabel = transform.Find("Label").GetComponent<UILabel>();
		// The favorite button and its sprite live on the same FavoriteSprite child.
		m_favoriteButton = transform.Find("FavoriteSprite").GetComponent<SBButton>();
		m_favoriteSprite = m_favoriteButton.GetComponent<UISprite>();
		m_Sprite = transform.Find("Sprite").GetComponent<UISprite>();
	}
	
	
	private void initEventHandler() {
		// Subscribing here means every change of the current palette refreshes this row until
		// OnDestroy unsubscribes.
		BucketLibrary.Instance.onCurrentPaletteChanged += OnCurrentBucketChanged;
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
	}
	
	private bool isStarted = false;
	// Use this for initialization
	void Start () {
		isStarted = true;
		getComponents();
		initEventHandler();
		
		if(Bucket != null)
			m_favoriteButton.IsChecked = Bucket.IsFavoriteBucket;
		OnCurrentBucketChanged();
	}
}
