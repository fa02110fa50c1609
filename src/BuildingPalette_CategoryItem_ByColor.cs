/*
 * Drives a color-mode palette row showing a bucket's name, a color tile and an optional material
 * sprite, with a favorite toggle stored under the Color palette mode. Instantiate clones the
 * prefab and the caller assigns Bucket and Color. The Text and Color setters fetch components on
 * demand, so they work before Start. updateState does nothing until Start has set isStarted,
 * because the favorite button is cached only there.
 */
using UnityEngine;

public class BuildingPalette_CategoryItem_ByColor : MonoBehaviour {
	private Bucket mBucket;
	private SBButtonColor buttonColor;
	
	private UILabel textLabel;
	private UISprite colorTile;
	
	public static BuildingPalette_CategoryItem_ByColor Instantiate() {
		GameObject go = GameObject.Instantiate(Resources.Load ("BuildingPalette_CategoryItem_ByColor")) as GameObject;
		var item = go.GetComponent<BuildingPalette_CategoryItem_ByColor>();
		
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
	
	/// <summary>
	/// Write-only; sets the tint of the "Sprite" child.
	/// </summary>
	public Color Color {
		set {
			if(colorTile == null) {
				getComponents();
			}
			colorTile.color = value;
		}
	}
	
	/// <summary>
	/// Unlike the meta-aware row, the count is only this bucket's own cached items, for example
	/// "Red ( 12 results )" while a search keyword is active.
	/// </summary>
	public Bucket Bucket {
		get {
			return mBucket;
		}
		set {
			mBucket = value;
			if(mBucket != null) {
				Text = mBucket.BucketName;
				if(BuildingPaletteSearch.Instance.SearchKeyword == null || BuildingPaletteSearch.Instance.SearchKeyword == string.Empty ||
				   mBucket == BucketLibrary.Instance.MasterPalette) {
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
	private void OnHover(bool isOver) {
		if(isOver) {
			buttonColor.SetState(SBButtonColor.State.Hover);
			m_favoriteGo.SetActive(true);
		}
		else {
			// The highlight is cleared only if the pointer is not on this row or on the favorite
			// button; non-favorite buckets hide the star again.
			if(UICamera.currentTouch == null || (UICamera.currentTouch.current != this.gameObject && UICamera.currentTouch.current != m_favoriteGo)) {
				buttonColor.SetState(SBButtonColor.State.Normal);
				if(!mBucket.IsFavoriteBucket) {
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

	GameObject material_GO;
	/// <summary>
	/// Components are fetched if not yet cached. Nothing changes when there is no bucket or no
	/// studio color, and the material overlay is hidden when ColorTile.MaterialSpriteName returns
	/// null for the color.
	/// </summary>
	void updateTile() {
		if(material_GO == null) {
			getComponents();
		}

		if(Bucket == null) {
			return;
		}
		var sc = Bucket.StudioColor;
		if(sc == null) {
			return;
		}
		if(material_GO != null) {
			string spriteName = ColorTile.MaterialSpriteName(sc);
			if(spriteName == null) {
				material_GO.SetActive(false);
				return;
			}
			material_GO.SetActive(true);
			var spriteUI = material_GO.GetComponent<UISprite>();
			spriteUI.spriteName = spriteName;
		}
	}
	
	
	private SBButton m_favoriteButton;
	
	/// <summary>
	/// Expects Label, Sprite and Material children and needs m_favoriteGo assigned before it runs.
	/// </summary>
	private void getComponents() {
		buttonColor = GetComponent<SBButtonColor>();
		textLabel = transform.Find("Label").GetComponent<UILabel>();
		colorTile = transform.Find("Sprite").GetComponent<UISprite>();
		material_GO = transform.Find ("Material").gameObject;
		m_favoriteButton = m_favoriteGo.GetComponent<SBButton>();
	}
	
	
	private void initEventHandler() {
		// Flips the checked state and copies it to the bucket, which is then added to or removed
		// from the Color-mode favorites.
		EventDelegate.Add(m_favoriteButton.onClick, delegate() {
			m_favoriteButton.IsChecked = !m_favoriteButton.IsChecked;
			Bucket.IsFavoriteBucket = m_favoriteButton.IsChecked;
			if(Bucket.IsFavoriteBucket) {
				BucketLibrary.Instance.AddToFavorite(mBucket, BuildingPaletteMode.Color);
			}
			else {
				BucketLibrary.Instance.RemoveFromFavorite(mBucket, BuildingPaletteMode.Color);
			}
		});
		
		m_favoriteGo.GetComponent<UIEventListener>().onHover += delegate(GameObject obj, bool isOver) {
			OnHover(isOver);
		};
	}
	
	private bool isStarted = false;
	// Use this for initialization
	void Start () {
		// Set before the calls below, so the updateState call at the end of Start takes effect.
		isStarted = true;
		getComponents();
		initEventHandler();
		
		if(Bucket != null)
			m_favoriteButton.IsChecked = Bucket.IsFavoriteBucket;
		updateState();
		updateTile();
	}
}
