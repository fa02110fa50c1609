/*
 * Keeps the part-palette catalogue as one shared instance: the saved palettes (folder, contest,
 * custom-parts, new-parts, recent and hidden-parts palettes) and, for whichever palette is
 * current, the category buckets shown in the BL, XP, Easy and Color views. The constructor loads
 * the palettes, picks the current one from Preferences, then builds the categories.
 * loadCategoryList makes the empty category buckets from a tab-separated definition file. Either
 * loadCategoriesForMaster or loadCategoriesForCustomPalette fills them and prunes the empty ones,
 * and custom orders from Preferences set their sort order. Any change event on the current palette
 * tears down and rebuilds every category through ReloadPalette.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class BucketLibrary
{
	/// <summary>
	/// Signature shared by all five notification fields; they are plain delegate fields, so every
	/// raise is guarded by a null check.
	/// </summary>
	public delegate void VoidDelegate ();

	/// <summary>
	/// Raised by the CurrentPalette setter only when the palette reference actually changes.
	/// </summary>
	public VoidDelegate onCurrentPaletteChanged;
	public VoidDelegate onBucketLibraryChanged;
	public VoidDelegate onPaletteReloaded;
	public VoidDelegate onCategoryBucketLibraryChanged;
	public VoidDelegate onCachedSearchResultUpdated;

	/// <summary>
	/// Created lazily by Instance under syncRoot, so the constructor's file loading runs once per
	/// process.
	/// </summary>
	private static BucketLibrary _instance = null;

	private static object syncRoot = new System.Object ();

	/// <summary>
	/// Every saved palette keyed by its lower-cased BucketName, which makes getPalette and
	/// isNewPaletteName case-insensitive; when two files share a name this way, the first one found
	/// is kept.
	/// </summary>
	private Dictionary<string, Bucket> loadedPaletteMap;
	/// <summary>
	/// Index to (SubIndex to bucket) for BL categories whose SubIndex is not 0; buckets with
	/// SubIndex 0 are meta categories and are kept only in the list, never in the inner maps.
	/// </summary>
	public Dictionary<int, Dictionary<int, Bucket>> indexToSubCategoryDicForBLMode;
	/// <summary>
	/// Same layout as the BL map, for XP categories; an empty XP subindex in the definition file is
	/// stored as -1.
	/// </summary>
	public Dictionary<int, Dictionary<int, Bucket>> indexToSubCategoryDicForXPMode;
	/// <summary>
	/// Keyed by the Easy-detail index and filled with the Easy-mode category buckets;
	/// loadCategoryList also uses it to skip an Easy index it has already seen.
	/// </summary>
	public Dictionary<int, Bucket> indexToCategoryDicForShapeMode;
	/// <summary>
	/// Color-mode buckets keyed by the item's color code; filled only by
	/// loadCategoriesForCustomPalette, one bucket for each distinct code.
	/// </summary>
	public Dictionary<int, Bucket> colorCodeToCategoryDicForColorMode;

	/// <summary>
	/// Saved palettes in load order; Palettes exposes this list, and writeFolderToLocal walks it
	/// when saving.
	/// </summary>
	private List<Bucket> m_loadedPalettes;
	/// <summary>
	/// Every category bucket built for the current palette, including the Color-mode ones;
	/// ReloadPalette calls OnDestroy on each entry and then clears the list.
	/// </summary>
	private List<Bucket> m_loadedBuckets;
	private List<Bucket> m_loadedCategoriesForBLMode;
	private List<Bucket> m_loadedCategoriesForEasyMode;
	private List<Bucket> m_loadedCategoriesForXPMode;
	private List<Bucket> m_loadedCategoriesForColorMode;

	/// <summary>
	/// Holds no items of its own; when it is current, categories are filled from the part-info
	/// tables instead of from a palette's item list.
	/// </summary>
	private Bucket m_masterPalette;
	/// <summary>
	/// Capped at 200 items with IgnoreSorting set; its contents come from the "Recent" file in
	/// loadPalettes.
	/// </summary>
	private Bucket m_RecentPalette;
	private Bucket m_HiddenPartsPalette;
	private Bucket m_CustomPartsPalette;
	private Bucket m_NewPartsPalette;

	/// <summary>
	/// Backing field for CurrentPalette; while a palette is current, this class is subscribed to
	/// its onChange.
	/// </summary>
	private Bucket m_CurrentPalette;

	//File manager
	private StudioArchiveManager m_archiveManager;

	//Favorite Buckets
	List<Bucket> m_favoriteBucketList_shape;
	/// <summary>
	/// Favorite caches for the four modes, including the shape list above; each is filled on first
	/// read of its FavoriteBuckets_* getter and reset to null by ReloadPalette, so the next read
	/// fetches it from Preferences again.
	/// </summary>
	List<Bucket> m_favoriteBucketList_bl;
	List<Bucket> m_favoriteBucketList_xp;
	List<Bucket> m_favoriteBucketList_color;
	
	//constructor
	private BucketLibrary () {

		// Fetched before loadBuckets, which reads the category definition file through it.
		m_archiveManager = StudioArchiveManager.Instance;
		
		loadedPaletteMap = new Dictionary<string, Bucket>();
		indexToSubCategoryDicForBLMode = new Dictionary<int, Dictionary<int, Bucket>>();
		indexToCategoryDicForShapeMode = new Dictionary<int, Bucket>();
		indexToSubCategoryDicForXPMode = new Dictionary<int, Dictionary<int, Bucket>>();
		colorCodeToCategoryDicForColorMode = new Dictionary<int, Bucket>();

		m_loadedBuckets = new List<Bucket>();
		m_loadedPalettes = new List<Bucket>();
		m_loadedCategoriesForBLMode = new List<Bucket>();
		m_loadedCategoriesForEasyMode = new List<Bucket>();
		m_loadedCategoriesForXPMode = new List<Bucket>();
		m_loadedCategoriesForColorMode = new List<Bucket>();

		m_masterPalette = new Bucket();
		m_masterPalette.BucketName = "Master";
		m_masterPalette.IsCategory = true;
		m_masterPalette.IsLoaded = true;
		m_masterPalette.IsMetaCategory = true;

		m_RecentPalette = new Bucket();
		m_RecentPalette.BucketName = "Recent";
		m_RecentPalette.Capacity = 200;
		m_RecentPalette.IsLoaded = true;
		m_RecentPalette.IsCategory = true;
		m_RecentPalette.IsMetaCategory = true;
		m_RecentPalette.IgnoreSorting = true;

		// Must run before getPalette so that loadedPaletteMap already holds the palette named in
		// the preferences.
		loadPalettes();

		// An unknown, null or empty stored name gives null here, which makes the master palette
		// current.
		Bucket currentPalette = getPalette(Preferences.Instance.BelleMexConfig.DefaultPalette);
		if (currentPalette == null) {
			m_CurrentPalette = m_masterPalette;
		} else {
			m_CurrentPalette = currentPalette;
		}

		// Runs after m_CurrentPalette is set, because the category loaders copy
		// IsHavingColoredBricks and IsUsingBrickCounting from CurrentPalette and choose their fill
		// path by it.
		loadBuckets();

		if ( m_CurrentPalette != null )
		{
			// The constructor sets the field directly rather than through the setter, so this
			// subscription is made here and no onCurrentPaletteChanged is raised at startup.
			m_CurrentPalette.onChange += new Bucket.VoidDelegate(handleCurrentPaletteUpdated);
		}
	}

    public Bucket CurrentPalette
    {
        get
        {
            // Falls back to the master palette when nothing is current, so the getter never
            // returns null.
            if (m_CurrentPalette == null)
            {
                m_CurrentPalette = MasterPalette;
            }

            // Reading this property has a side effect: if the palette has no colored bricks, a
            // stored Color mode is switched to Shape in the preferences.
            if (!m_CurrentPalette.IsHavingColoredBricks && Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color)
            {
                Preferences.Instance.BelleMexConfig.BuildingPaletteMode = BuildingPaletteMode.Shape;
            }

            return m_CurrentPalette;
        }

        set
        {
            // Unsubscribing with a new delegate instance works because delegate equality compares
            // target and method; this keeps one subscription per current palette.
            if (m_CurrentPalette != null && m_CurrentPalette != value)
            {
                m_CurrentPalette.onChange -= new Bucket.VoidDelegate(handleCurrentPaletteUpdated);
            }

            // Assigning the same palette again does nothing. The setter does not rebuild
            // categories itself; it only moves the subscription, stores the name as DefaultPalette
            // (null when cleared) and raises onCurrentPaletteChanged.
            if (m_CurrentPalette != value)
            {

                m_CurrentPalette = value;

                if (m_CurrentPalette != null)
                {
                    m_CurrentPalette.onChange += new Bucket.VoidDelegate(handleCurrentPaletteUpdated);
                    Preferences.Instance.BelleMexConfig.DefaultPalette = m_CurrentPalette.BucketName;
                }
                else
                {
                    Preferences.Instance.BelleMexConfig.DefaultPalette = null;
                }

                if (onCurrentPaletteChanged != null)
                {
                    onCurrentPaletteChanged();
                }

            }
        }
    }
	

	/// <summary>
	/// Subscribed to the current palette's onChange, so any change reported by that palette
	/// rebuilds every category bucket.
	/// </summary>
	void handleCurrentPaletteUpdated()
	{
		ReloadPalette();
	}

	public Bucket MasterPalette {
		get {
			return m_masterPalette;
		}
	}
	/// <summary>
	/// Returns the list object held by the preferences config, so Add and Remove on it change that
	/// same list.
	/// </summary>
	public List<Bucket> FavoriteBuckets_Shape {
		get {
			if (m_favoriteBucketList_shape == null) {
				m_favoriteBucketList_shape = Preferences.Instance.BucketLibrary_FavoriteConfig.FavoriteBuckets_Shape;
			}
			return m_favoriteBucketList_shape;
		}
	}

	public List<Bucket> FavoriteBuckets_BL {
		get {
			if (m_favoriteBucketList_bl == null) {
				m_favoriteBucketList_bl = Preferences.Instance.BucketLibrary_FavoriteConfig.FavoriteBuckets_BL;
			}
			return m_favoriteBucketList_bl;
		}
	}

	public List<Bucket> FavoriteBuckets_XP {
		get {
			if (m_favoriteBucketList_xp == null) {
				m_favoriteBucketList_xp = Preferences.Instance.BucketLibrary_FavoriteConfig.FavoriteBuckets_XP;
			}
			return m_favoriteBucketList_xp;
		}
	}

	public List<Bucket> FavoriteBuckets_Color {
		get {
			if (m_favoriteBucketList_color == null) {
				m_favoriteBucketList_color = Preferences.Instance.BucketLibrary_FavoriteConfig.FavoriteBuckets_Color;
			}
			return m_favoriteBucketList_color;
		}
	}

	public Bucket Recent {
		get {
			return m_RecentPalette;
		}
	}

	public Bucket CustomParts {
		get {
			return m_CustomPartsPalette;
		}
	}

	public Bucket NewParts {
		get {
			return m_NewPartsPalette;
		}
	}

	public Bucket HiddenParts {
		get {
			return m_HiddenPartsPalette;
		}
	}

	/// <summary>
	/// Returned as the non-generic ICollection view of the live list, so callers see later reloads.
	/// </summary>
	public ICollection Buckets {
		get {
			return m_loadedBuckets;
		}
	}

	public ICollection Palettes {
		get {
			return m_loadedPalettes;
		}
	}

	public bool IsCurrentRecent ( )
	{
		return m_CurrentPalette == m_RecentPalette;
	}

	public bool IsCurrentCustomPalette ( )
	{
		// True for any palette other than the master, including Recent, Custom Parts and the
		// contest palettes.
		return ! (m_CurrentPalette == MasterPalette);
	}

	public List<Bucket> CategoriesForBLMode {
		get {
			return m_loadedCategoriesForBLMode;
		}
	}

    public List<Bucket> CategoriesForXPMode
    {
        get
        {
            return m_loadedCategoriesForXPMode;
        }
    }

    public List<Bucket> CategoriesForEasyMode {
		get {
			return m_loadedCategoriesForEasyMode;
		}
	}

    public List<Bucket> CategoriesForColorMode
    {
        get
        {
            return m_loadedCategoriesForColorMode;
        }
    }

    /// <summary>
    /// Works on the backing fields directly, so the matching FavoriteBuckets_* getter must have
    /// been read first or the field is still null. Shape mode goes to the XP list and config; BL
    /// goes to the BL list; any other mode is keyed by the bucket's color code. Adding a bucket
    /// that Contains already finds does nothing and raises no event.
    /// </summary>
    public void AddToFavorite (Bucket bucket, BuildingPaletteMode mode) {
		if (mode == BuildingPaletteMode.Shape) {
			if (m_favoriteBucketList_xp.Contains (bucket))
				return;
			m_favoriteBucketList_xp.Add (bucket);
			Preferences.Instance.BucketLibrary_FavoriteConfig.AddToFavorite_XP (bucket.Index, bucket.SubIndex);
		} else if (mode == BuildingPaletteMode.BL) {
			if (m_favoriteBucketList_bl.Contains (bucket))
				return;
			m_favoriteBucketList_bl.Add (bucket);
			Preferences.Instance.BucketLibrary_FavoriteConfig.AddToFavorite_BL (bucket.Index, bucket.SubIndex);
		} else {
			if (m_favoriteBucketList_color.Contains (bucket))
				return;
			m_favoriteBucketList_color.Add (bucket);
			Preferences.Instance.BucketLibrary_FavoriteConfig.AddToFavorite_Color (bucket.StudioColor.LDrawColorCode);
		}
		NotifyCategoryChanged ();
	}

	/// <summary>
	/// Public so that other code can trigger a category redraw after changing category state.
	/// </summary>
	public void NotifyCategoryChanged (){

		if (onCategoryBucketLibraryChanged != null) {
			onCategoryBucketLibraryChanged ();
		}

	}

	/// <summary>
	/// Matches by BucketName rather than by reference, so every cached entry with that name loses
	/// IsFavoriteBucket and is removed. The preferences are then updated by Index and SubIndex, or
	/// by color code in Color mode, and listeners are notified even if nothing matched.
	/// </summary>
	public void RemoveFromFavorite (Bucket bucket, BuildingPaletteMode mode) {
		if (mode == BuildingPaletteMode.Shape) {

			foreach(Bucket b in m_favoriteBucketList_xp){
				if(b.BucketName.Equals(bucket.BucketName)){
					b.IsFavoriteBucket = false;
				}
			}


			m_favoriteBucketList_xp.RemoveAll(item => item.BucketName.Equals(bucket.BucketName));
			Preferences.Instance.BucketLibrary_FavoriteConfig.RemoveToFavorite_XP (bucket.Index, bucket.SubIndex);

		}
		else if(mode == BuildingPaletteMode.BL )
		{

			foreach(Bucket b in m_favoriteBucketList_bl){
				if(b.BucketName.Equals(bucket.BucketName)){
					b.IsFavoriteBucket = false;
				}
			}


			m_favoriteBucketList_bl.RemoveAll(item => item.BucketName.Equals(bucket.BucketName));
			Preferences.Instance.BucketLibrary_FavoriteConfig.RemoveToFavorite_BL (bucket.Index, bucket.SubIndex);
		}
		else{

			foreach(Bucket b in m_favoriteBucketList_color){
				if(b.BucketName.Equals(bucket.BucketName)){
					b.IsFavoriteBucket = false;
				}
			}

			m_favoriteBucketList_color.RemoveAll(item => item.BucketName.Equals(bucket.BucketName));
			Preferences.Instance.BucketLibrary_FavoriteConfig.RemoveToFavorite_Color (bucket.StudioColor.LDrawColorCode);
		}
		NotifyCategoryChanged ();
	}

	/// <summary>
	/// Returns the live Values view of the subcategory map for the current mode. It returns null
	/// for an index with no map and for any mode other than BL or Shape, including Color.
	/// </summary>
	public ICollection getSubCategories(int index) {

		Dictionary<int, Bucket> subCategoryList;

		if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BL)
		{
			if (indexToSubCategoryDicForBLMode.TryGetValue(index, out subCategoryList)) {
				return subCategoryList.Values;
			}
		}else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
		{
			if (indexToSubCategoryDicForXPMode.TryGetValue(index, out subCategoryList)) {
				return subCategoryList.Values;
			}
		}



		return null;

	}

    /// <summary>
    /// Picks the subcategory with the smallest SortingIndex. For SortingIndex values 5, 2 and 9 it
    /// returns the bucket with 2; on a tie the first one the dictionary enumerates wins. An empty
    /// inner map, an unknown index or another mode gives null.
    /// </summary>
    public Bucket getFirstSubCategory(int index)
    {

        Dictionary<int, Bucket> subCategoryList;

        if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BL)
        {
            if (indexToSubCategoryDicForBLMode.TryGetValue(index, out subCategoryList))
            {
                int i = int.MaxValue;
                Bucket theBucket = null;
                foreach (Bucket bucket in subCategoryList.Values)
                {
                    if (i > bucket.SortingIndex)
                    {
                        i = bucket.SortingIndex;
                        theBucket = bucket;
                    }
                }
                return theBucket;

            }
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
        {
            if (indexToSubCategoryDicForXPMode.TryGetValue(index, out subCategoryList))
            {
                int i = int.MaxValue;
                Bucket theBucket = null;
                foreach (Bucket bucket in subCategoryList.Values)
                {
                    if (i > bucket.SortingIndex)
                    {
                        i = bucket.SortingIndex;
                        theBucket = bucket;
                    }
                }
                return theBucket;
            }
        }

        return null;

    }

	/// <summary>
	/// The check is case-insensitive through the lower-cased map keys, but "Delete" is rejected
	/// only with this exact casing; a null name throws on ToLower.
	/// </summary>
	public bool isNewPaletteName ( string newName ) {
		if ( loadedPaletteMap.ContainsKey(newName.ToLower()) ) {
			return false;
		}
		if ( newName.Equals( "Delete" ) ) {
			return false;
		}
		return true;
	}

	
	public static BucketLibrary Instance {
		get {
			// The lock makes sure only one thread runs the constructor; later reads still take the
			// lock before returning the cached instance.
			lock (syncRoot) {
				if (_instance == null) {
					_instance = new BucketLibrary ();
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// False while loadBuckets runs and true once it finishes; if loading throws partway, the flag
	/// stays false.
	/// </summary>
	public bool IsPaletteReady { get; set; }
	
	/// <summary>
	/// Requires the category maps and lists to be empty, as they are after construction or after
	/// ReloadPalette's clears. The master palette takes the part-info fill and loads its
	/// hidden-part filter first; any other palette is loaded if needed and its own items are spread
	/// over the categories.
	/// </summary>
	private void loadBuckets () {

		IsPaletteReady = false;

		loadCategoryList ();
		if (CurrentPalette == MasterPalette) {

			// Must precede loadCategoriesForMaster, which drops every part whose file name is in
			// m_HiddenPartFileNameSet.
			LoadHiddenPartsPalette ();
			loadCategoriesForMaster ();
		} else {

			if (!CurrentPalette.IsLoaded) {
				CurrentPalette.loadFromLocal (null);
			}
			loadCategoriesForCustomPalette ();
		}

		//BL mode sorting
		List<KeyValuePair<int,int>> sortedBucket_BL = Preferences.Instance.BucketLibrary_CustomOrderConfig.CustomOrderBuckets_BL;
		// The custom order is a list of (Index, SubIndex) pairs, and a bucket's position in it
		// becomes its SortingIndex. For [(3,1),(1,2)], bucket (3,1) gets 0 and (1,2) gets 1.
		// Buckets not in the list keep the sort id from the definition file, so their values can
		// equal custom positions.
		if (sortedBucket_BL.Count != 0) {
			Dictionary<KeyValuePair<int, int>, Bucket> tempMap = new Dictionary<KeyValuePair<int, int>, Bucket> ();
			foreach (Bucket tempBucket in m_loadedCategoriesForBLMode) {
				// Dictionary.Add throws if two loaded categories share an (Index, SubIndex) pair,
				// so the pairs must be unique here.
				tempMap.Add (new KeyValuePair<int,int>(tempBucket.Index, tempBucket.SubIndex), tempBucket);
			}

			for (int i = 0; i < sortedBucket_BL.Count; i++) {
				Bucket destBucket;
				if (tempMap.TryGetValue (sortedBucket_BL [i], out destBucket)) {
					destBucket.SortingIndex = i;
				}
			}
		}
		// Ascending by SortingIndex; List.Sort is not stable, so buckets with equal values may
		// come out in any order.
		m_loadedCategoriesForBLMode.Sort ((x, y) => {
			return x.SortingIndex - y.SortingIndex;
		});

		//Xp mode sorting
		sortedBucket_BL = Preferences.Instance.BucketLibrary_CustomOrderConfig.CustomOrderBuckets_XP;
		if (sortedBucket_BL.Count != 0) {
			Dictionary<KeyValuePair<int, int>, Bucket> tempMap = new Dictionary<KeyValuePair<int, int>, Bucket> ();
			foreach (Bucket tempBucket in m_loadedCategoriesForXPMode) {
				tempMap.Add (new KeyValuePair<int,int>(tempBucket.Index, tempBucket.SubIndex), tempBucket);
			}

			for (int i = 0; i < sortedBucket_BL.Count; i++) {
				Bucket destBucket;
				if (tempMap.TryGetValue (sortedBucket_BL [i], out destBucket)) {
					destBucket.SortingIndex = i;
				}
			}
		}
		m_loadedCategoriesForXPMode.Sort ((x, y) => {
			return x.SortingIndex - y.SortingIndex;
		});

		//Easy mode sort
		m_loadedCategoriesForEasyMode.Sort ((x, y) => {
			if ((x.Index == y.Index)) {
				return x.SubIndex - y.SubIndex;
			} else {
				return x.Index - y.Index;
			}
		});

		//Color mode sort
		m_loadedCategoriesForColorMode.Sort((x,y) => {
			int temp = 0;

			temp = x.StudioColor.CategoryIndex - y.StudioColor.CategoryIndex;
			if ( temp != 0 )
				return temp;

			temp = x.StudioColor.ColorGroupIndex - y.StudioColor.ColorGroupIndex;
			if ( temp != 0 )
				return temp;

			float bright = x.StudioColor.Brightness - y.StudioColor.Brightness;
			if ( bright > 0.0f ) return 1;
			if ( bright < 0.0f ) return -1;
			return 0;
		});

		IsPaletteReady = true;
	}

	/// <summary>
	/// Resets the BL and XP sort indexes to the values in the definition file, reapplies the custom
	/// orders from Preferences and re-sorts both lists, without rebuilding any bucket. If the file
	/// is missing it returns before notifying listeners.
	/// </summary>
	public void ReloadCategoryForDefaultSortingIndex () {

		string filePath = StudioPathInfoManager.AppFolderPath + "data/StudioCategoryDefinition.txt";
		if (!m_archiveManager.Exists (filePath)) {
			return;
		}

		string[] lineArray = m_archiveManager.ReadAllLines (filePath);
		Dictionary<KeyValuePair<int, int>, Bucket> MapBL = new Dictionary<KeyValuePair<int, int>, Bucket> ();
		foreach (Bucket tempBucket in m_loadedCategoriesForBLMode) {
			MapBL.Add (new KeyValuePair<int,int>(tempBucket.Index, tempBucket.SubIndex), tempBucket);
		}

		Dictionary<KeyValuePair<int, int>, Bucket> MapXP = new Dictionary<KeyValuePair<int, int>, Bucket> ();
		foreach (Bucket tempBucket in m_loadedCategoriesForXPMode) {
			MapXP.Add (new KeyValuePair<int,int>(tempBucket.Index, tempBucket.SubIndex), tempBucket);
		}
		// Row 0 is skipped as a header. Each later row must have at least 11 tab-separated fields,
		// or the index access throws.
		for (int i = 1; i < lineArray.Length; i++) {
			string tempLine = lineArray [i];
			string[] categoryStringArray = tempLine.Split ('\t');

			string bucketName = categoryStringArray [0].Trim ();
			string bucketEasyName = categoryStringArray [1].Trim ();
			string bucketXPName = categoryStringArray [2].Trim ();
			string bucketXPMetaName = categoryStringArray [3].Trim ();
			string indexInLowDetail = categoryStringArray [4].Trim ();
			string subIndexInLowDetail = categoryStringArray [5].Trim ();
			string indexInEasyDetail = categoryStringArray [6].Trim ();
			string indexInHighDetail = categoryStringArray [7].Trim ();
			string subIndexInHighDetail = categoryStringArray [8].Trim ();
			string sortIdInHighDetail = categoryStringArray [9].Trim ();
			string sortId = categoryStringArray [10].Trim ();

			// A BL row takes part only when both its index and its sort id are present, and only
			// if a loaded bucket with that (Index, SubIndex) exists.
			if (!string.IsNullOrEmpty (indexInLowDetail) && !string.IsNullOrEmpty (sortId)) {
				Bucket targetBucket = null;
				if (MapBL.TryGetValue (new KeyValuePair<int, int> (int.Parse (indexInLowDetail), int.Parse (subIndexInLowDetail)), out targetBucket)) {
					targetBucket.SortingIndex = int.Parse (sortId);
				}
			}
			if (!string.IsNullOrEmpty (indexInHighDetail)) {				
				//XP Mode indexing
				int subIndex = 0;
				// An empty XP subindex becomes -1, the same value loadCategoryList gives it, so
				// the pair matches the bucket built from this row.
				if (string.IsNullOrEmpty (subIndexInHighDetail))
					subIndexInHighDetail = "-1";
				subIndex = int.Parse(subIndexInHighDetail);
				Bucket targetBucket = null;
				if (MapXP.TryGetValue (new KeyValuePair<int, int> (int.Parse (indexInHighDetail), subIndex), out targetBucket)) {
					targetBucket.SortingIndex = int.Parse (sortIdInHighDetail);
				}
			}

		}

		//BL mode sorting
		List<KeyValuePair<int,int>> sortedBucket_BL = Preferences.Instance.BucketLibrary_CustomOrderConfig.CustomOrderBuckets_BL;
		if (sortedBucket_BL.Count != 0) {
			Dictionary<KeyValuePair<int, int>, Bucket> tempMap = new Dictionary<KeyValuePair<int, int>, Bucket> ();
			foreach (Bucket tempBucket in m_loadedCategoriesForBLMode) {
				tempMap.Add (new KeyValuePair<int,int>(tempBucket.Index, tempBucket.SubIndex), tempBucket);
			}

			for (int i = 0; i < sortedBucket_BL.Count; i++) {
				Bucket destBucket;
				if (tempMap.TryGetValue (sortedBucket_BL [i], out destBucket)) {
					destBucket.SortingIndex = i;
				}
			}
		}
		m_loadedCategoriesForBLMode.Sort ((x, y) => {
			return x.SortingIndex - y.SortingIndex;
		});

		//XP mode sorting
		sortedBucket_BL = Preferences.Instance.BucketLibrary_CustomOrderConfig.CustomOrderBuckets_XP;
		if (sortedBucket_BL.Count != 0) {
			Dictionary<KeyValuePair<int, int>, Bucket> tempMap = new Dictionary<KeyValuePair<int, int>, Bucket> ();
			foreach (Bucket tempBucket in m_loadedCategoriesForXPMode) {
				tempMap.Add (new KeyValuePair<int,int>(tempBucket.Index, tempBucket.SubIndex), tempBucket);
			}

			for (int i = 0; i < sortedBucket_BL.Count; i++) {
				Bucket destBucket;
				if (tempMap.TryGetValue (sortedBucket_BL [i], out destBucket)) {
					destBucket.SortingIndex = i;
				}
			}
		}
		m_loadedCategoriesForXPMode.Sort ((x, y) => {
			return x.SortingIndex - y.SortingIndex;
		});


		// Goes through Instance rather than this; by the time this method can be called the
		// singleton already exists, so the same object is notified.
		Instance.NotifyCategoryChanged ();
	}

	/// <summary>
	/// Orders palettes by name with the culture-sensitive string.CompareTo.
	/// </summary>
	void sortLoadedPalettes () {
		m_loadedPalettes.Sort ((x, y) => {
			return x.BucketName.CompareTo(y.BucketName);
		});
	}

	private void loadPalettes () {

		// Palette files live under BucketFolderDirectory in "Folders/", one file per palette,
		// named after the palette.
		string paletteFolderPath = StudioPathInfoManager.BucketFolderDirectory + "Folders/";

		if (!Directory.Exists (paletteFolderPath)) {

			// First run at this location: the folder is created and any files under
			// BucketDirectory's "Folders/" are copied in, with copy errors ignored. In this branch
			// only the custom parts palette is loaded; the copied files are not read into
			// loadedPaletteMap during this call.
			Directory.CreateDirectory (paletteFolderPath);
			if (Directory.Exists (StudioPathInfoManager.BucketDirectory + "Folders/")) {
				try {
					string[] allPaletteFiles = Directory.GetFiles (StudioPathInfoManager.BucketDirectory + "Folders/");
					foreach (string palettePath in allPaletteFiles) {
						File.Copy (palettePath, paletteFolderPath + Path.GetFileName (palettePath));
					}

				} catch {}
			}

			LoadCustomPartsPalette ();

		} else {

			// Loaded before the folder files, so its lower-cased name already occupies the map and
			// a folder file with the same name is skipped.
			LoadCustomPartsPalette ();

			string[] files = Directory.GetFiles (paletteFolderPath);
			foreach ( string f in files ) {
				// Paths come from a folder path that ends in "/", so the text after the last "/"
				// is the file name, which is used as the palette name.
				string displayName = f.Substring(f.LastIndexOf("/")+1 ).Trim();
				if (displayName.StartsWith ("My Favorites")) {
					continue;
				}

				Bucket newBucket = new Bucket();
				newBucket.BucketName = displayName;
				newBucket.PalettePath       = f;
                
				// Only files that CheckFileIsValid accepts become palettes; files with a name
				// already in the map are dropped.
				if ( newBucket.CheckFileIsValid(f) ) {
					if (!loadedPaletteMap.ContainsKey (newBucket.BucketName.ToLower ())) {
						loadedPaletteMap.Add (newBucket.BucketName.ToLower (), newBucket);
						m_loadedPalettes.Add (newBucket);
					}
				}
			}
		}

		LoadNewPartsPalette ();

		//Load ContestPalettes
		string contestDirectory = StudioPathInfoManager.ContestPaletteDirectory;
        
		string[] files1 = Directory.GetFiles ( contestDirectory );
		foreach ( string f in files1 ) {
			// Here the name is cut at the platform's directory separator rather than "/".
			string displayName = f.Substring(f.LastIndexOf(Path.DirectorySeparatorChar)+1 ).Trim();
			Bucket newBucket = new Bucket();
			newBucket.IsAContestPalette = true;
			newBucket.BucketName = displayName;
			newBucket.PalettePath       = f;
			if (newBucket.CheckFileIsValid (f)) {
				// A contest palette whose name is already in the map is skipped; the first one
				// found is kept.
				if (!loadedPaletteMap.ContainsKey (newBucket.BucketName.ToLower ())) {
					loadedPaletteMap.Add (newBucket.BucketName.ToLower (), newBucket);
					m_loadedPalettes.Add (newBucket);
				}
			}
		}
        
		// Recent is filled from its own file at the BucketFolderDirectory root when that file
		// exists; otherwise it starts empty.
		if ( File.Exists (StudioPathInfoManager.BucketFolderDirectory + "Recent" ) ) {
			Recent.loadFromLocal (StudioPathInfoManager.BucketFolderDirectory + "Recent");
		}

	}

	/// <summary>
	/// Fills each non-meta category with a SubIndex other than 0 from the part-info tables. A part
	/// is kept only if its PartInfo is the first mapping for its ldrawItemNo, which lists each part
	/// file once, if it has a blItemNo, and if it is not hidden. Empty categories are then removed
	/// from the lists and maps and destroyed, and each remaining bucket's items are sorted.
	/// </summary>
	private void loadCategoriesForMaster () {

		string categoryKey;
		List<PartInfo> partInfoList;
		foreach( Bucket categoryBucket in m_loadedCategoriesForBLMode ) {
			if (categoryBucket.IsMetaCategory) {
				continue;
			}

			// The lookup key is built from the category's Index and SubIndex, so a category with
			// no entry in blCategoryIndexToPartInfo stays empty and is pruned below.
			categoryKey = PartIdInfoManager.Instance.GenerateKeyForCategoryItem (categoryBucket.Index, categoryBucket.SubIndex);

			if ((categoryBucket.SubIndex != 0) 
				&& (PartIdInfoManager.Instance.blCategoryIndexToPartInfo.TryGetValue (categoryKey, out partInfoList))
			) {
				foreach (PartInfo partInfo in partInfoList) {
					if (PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw (partInfo.ldrawItemNo) != partInfo) {
						continue;
					}
					if (string.IsNullOrEmpty (partInfo.blItemNo)) {
						continue;
					}
					if (m_HiddenPartFileNameSet.Contains (partInfo.ldrawItemNo)) {
						continue;
					}
					BucketItem tempItem = new BucketItem ();
					tempItem.ModelName = partInfo.blItemNo;
					tempItem.Description = partInfo.description;
					tempItem.ModelFileName = partInfo.ldrawItemNo;
					categoryBucket.addItem (tempItem, false, true); 
				}
			}
			categoryBucket.loadFromCode ();
			categoryBucket.IsCategory = true;
		}

		foreach (Bucket categoryBucket in m_loadedCategoriesForXPMode)
		{
			if (categoryBucket.IsMetaCategory) {
				continue;
			}

			categoryKey = PartIdInfoManager.Instance.GenerateKeyForCategoryItem (categoryBucket.Index, categoryBucket.SubIndex);

			if ((categoryBucket.SubIndex != 0) 
				&& (PartIdInfoManager.Instance.xpCategoryIndexToPartInfo.TryGetValue (categoryKey, out partInfoList))
				)
			{
				foreach (PartInfo partInfo in partInfoList) {
					if (PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw (partInfo.ldrawItemNo) != partInfo) {
						continue;
					}
					if (string.IsNullOrEmpty (partInfo.blItemNo)) {
						continue;
					}
					if (m_HiddenPartFileNameSet.Contains (partInfo.ldrawItemNo)) {
						continue;
					}
					BucketItem tempItem = new BucketItem ();
					tempItem.ModelName = partInfo.blItemNo;
					tempItem.Description = partInfo.description;
					tempItem.ModelFileName = partInfo.ldrawItemNo;
					categoryBucket.addItem (tempItem, false, true); 
				}
			}
			categoryBucket.loadFromCode ();
			categoryBucket.IsCategory = true;
			
		}

		// Easy categories are keyed by Index alone, with no SubIndex and no meta-category skip.
		foreach( Bucket categoryBucket in m_loadedCategoriesForEasyMode ) {
			if (PartIdInfoManager.Instance.easyCategoryIndexToPartInfo.TryGetValue (categoryBucket.Index, out partInfoList)) {
				foreach (PartInfo partInfo in partInfoList) {
					if (PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw (partInfo.ldrawItemNo) != partInfo) {
						continue;
					}
					if (string.IsNullOrEmpty (partInfo.blItemNo)) {
						continue;
					}
					if (m_HiddenPartFileNameSet.Contains (partInfo.ldrawItemNo)) {
						continue;
					}
					BucketItem tempItem = new BucketItem ();
					tempItem.ModelName = partInfo.blItemNo;
					tempItem.Description = partInfo.description;
					tempItem.ModelFileName = partInfo.ldrawItemNo;
					categoryBucket.addItem (tempItem, false, true); 
				}
			}
			categoryBucket.loadFromCode ();
			categoryBucket.IsCategory = true;
		}


		//Remove empty categories for BL mode
		List<Bucket> bucketToRemoveBLList = new List<Bucket>();
		// Pass one drops empty subcategories from the list and from their inner map. Pass two can
		// then find meta categories whose inner map has become empty, so the order of the passes
		// matters.
		foreach (Bucket bucket in m_loadedCategoriesForBLMode) {
			if ((bucket.IsMetaCategory == false) && (bucket.AllBucketItemList.Count == 0)) {
				bucketToRemoveBLList.Add (bucket);
			} else {
				bucket.loadFromCode ();
			}
		}

		foreach (Bucket bucket in bucketToRemoveBLList) {
			m_loadedCategoriesForBLMode.Remove (bucket);
			Dictionary<int, Bucket> tempMap;
			if (indexToSubCategoryDicForBLMode.TryGetValue (bucket.Index, out tempMap)) {
				tempMap.Remove (bucket.SubIndex);
			}
			bucket.OnDestroy ();
		}

        bucketToRemoveBLList.Clear();
		foreach( Bucket bucket in m_loadedCategoriesForBLMode ) {
			Dictionary<int,Bucket> tempMap;
			// A meta category whose Index has no inner map at all fails TryGetValue and is kept.
			if ((bucket.IsMetaCategory==true)
				&& indexToSubCategoryDicForBLMode.TryGetValue(bucket.Index, out tempMap)
				&& (tempMap.Count == 0)
				)
			{
				bucketToRemoveBLList.Add (bucket);
			}
		}
		foreach (Bucket bucket in bucketToRemoveBLList) {
			m_loadedCategoriesForBLMode.Remove (bucket);
			// The whole Index entry is removed, so getSubCategories returns null for it
			// afterwards.
			indexToSubCategoryDicForBLMode.Remove (bucket.Index);
			bucket.OnDestroy ();
		}





		//Remove empty categories for XP mode
		bucketToRemoveBLList.Clear();
		foreach (Bucket bucket in m_loadedCategoriesForXPMode) {
			if ((bucket.IsMetaCategory == false) && (bucket.AllBucketItemList.Count == 0)) {
				bucketToRemoveBLList.Add (bucket);
			} else {
				bucket.loadFromCode ();
			}
		}
		
		foreach (Bucket bucket in bucketToRemoveBLList) {
			m_loadedCategoriesForXPMode.Remove (bucket);
			Dictionary<int, Bucket> tempMap;
			if (indexToSubCategoryDicForXPMode.TryGetValue (bucket.Index, out tempMap)) {
				tempMap.Remove (bucket.SubIndex);
			}
			bucket.OnDestroy ();
		}
		
		bucketToRemoveBLList.Clear ();
		foreach (Bucket bucket in m_loadedCategoriesForXPMode) {
			Dictionary<int, Bucket> tempMap;
			if ((bucket.IsMetaCategory == true)
				&& indexToSubCategoryDicForXPMode.TryGetValue (bucket.Index, out tempMap)
				&& (tempMap.Count == 0)
			)
			{
				bucketToRemoveBLList.Add (bucket);
			}
		}
		foreach (Bucket bucket in bucketToRemoveBLList) {
			m_loadedCategoriesForXPMode.Remove (bucket);
			indexToSubCategoryDicForXPMode.Remove (bucket.Index);
			bucket.OnDestroy ();
		}



		//Remove empty categories for Easy mode
		bucketToRemoveBLList.Clear ();
		foreach (Bucket bucket in m_loadedCategoriesForEasyMode) {
			if (bucket.AllBucketItemList.Count == 0) {
				bucketToRemoveBLList.Add (bucket);
			} else {
				bucket.loadFromCode ();
			}
		}

		foreach (Bucket bucket in bucketToRemoveBLList) {
			m_loadedCategoriesForEasyMode.Remove (bucket);
			indexToCategoryDicForShapeMode.Remove (bucket.Index);
			bucket.OnDestroy ();
		}

		//Bucket Sorting when reload and getBucketItemList are not perform in ui thread
		foreach (Bucket bucket in m_loadedCategoriesForBLMode) {
			bucket.AllBucketItemList.Sort (Bucket.BucketCompare);
		}
		foreach (Bucket bucket in m_loadedCategoriesForXPMode) {
			bucket.AllBucketItemList.Sort (Bucket.BucketCompare);
		}
		foreach (Bucket bucket in m_loadedCategoriesForEasyMode) {
			bucket.AllBucketItemList.Sort (Bucket.BucketCompare);
		}

	}

	/// <summary>
	/// Rebuilds all category buckets for the current palette; saved palettes and loadedPaletteMap
	/// are not touched. The favorite caches are reset so that the next read fetches them from
	/// Preferences. After the rebuild, search caches are refreshed with the current keyword before
	/// onPaletteReloaded is raised.
	/// </summary>
	public void ReloadPalette(){

		foreach( Bucket bucket in m_loadedBuckets ) {
			bucket.OnDestroy ();
		}

		m_favoriteBucketList_shape = null;
		m_favoriteBucketList_bl = null;
		m_favoriteBucketList_color = null;
		m_favoriteBucketList_xp = null;

		indexToSubCategoryDicForBLMode.Clear ();
		indexToCategoryDicForShapeMode.Clear ();
		indexToSubCategoryDicForXPMode.Clear ();
		colorCodeToCategoryDicForColorMode.Clear ();
		m_loadedBuckets.Clear ();
		m_loadedCategoriesForBLMode.Clear ();
		m_loadedCategoriesForXPMode.Clear ();
		m_loadedCategoriesForEasyMode.Clear ();
		m_loadedCategoriesForColorMode.Clear ();
		loadBuckets ();
		updateCachedSearchResult (BuildingPaletteSearch.Instance.SearchKeyword);

		if (onPaletteReloaded != null) {
			onPaletteReloaded ();
		}
	}

	/// <summary>
	/// Creates the empty category buckets for every row of the definition file. Each row can give
	/// one BL bucket, one Easy bucket and one XP bucket. A parse failure on any numeric column
	/// throws, and the rows after it are not processed.
	/// </summary>
	private void loadCategoryList () {

		string filePath = StudioPathInfoManager.AppFolderPath + "data/StudioCategoryDefinition.txt";
		if (!m_archiveManager.Exists (filePath)) {
			return;
		}
		string[] lineArray = m_archiveManager.ReadAllLines (filePath);

		for (int i = 1; i < lineArray.Length; i++) {
			string tempLine = lineArray [i];
			string[] categoryStringArray = tempLine.Split ('\t');
			
			string bucketName = categoryStringArray[0].Trim();
			string bucketEasyName = categoryStringArray[1].Trim ();
			string bucketXPName = categoryStringArray[2].Trim ();
			string bucketXPMetaName = categoryStringArray [3].Trim ();
			string indexInLowDetail = categoryStringArray[4].Trim();
			string subIndexInLowDetail = categoryStringArray[5].Trim();
			string indexInEasyDetail = categoryStringArray[6].Trim();
			string indexInHighDetail = categoryStringArray[7].Trim();
			string subIndexInHighDetail = categoryStringArray[8].Trim();
			string sortIdInHighDetail = categoryStringArray[9].Trim();
			string sortId = categoryStringArray [10].Trim ();

			//Load buckets for BL mode
			if (!string.IsNullOrEmpty (indexInLowDetail)) {
				Bucket newBucket = new Bucket ();
				newBucket.IsCategory = true;
				newBucket.BucketName = bucketName;
				newBucket.Index = int.Parse (indexInLowDetail);
				newBucket.SubIndex = int.Parse (subIndexInLowDetail);
				// With no sort id the bucket keeps its default SortingIndex.
				if (!string.IsNullOrEmpty (sortId))
					newBucket.SortingIndex = int.Parse (sortId);
				newBucket.loadFromCode ();

				newBucket.IsCategory = true;
				newBucket.IsHavingColoredBricks = CurrentPalette.IsHavingColoredBricks;
				newBucket.IsUsingBrickCounting = CurrentPalette.IsUsingBrickCounting;
				// Only buckets that report IsLoaded after loadFromCode enter the lists, but the
				// subcategory map below gets the bucket either way.
				if (newBucket.IsLoaded) {
					m_loadedBuckets.Add (newBucket);
					m_loadedCategoriesForBLMode.Add (newBucket);
				}

				if (newBucket.SubIndex == 0) {
					newBucket.IsMetaCategory = true;
				}

				if (newBucket.SubIndex != 0) {
					Dictionary<int, Bucket> tempMap;
					if (!indexToSubCategoryDicForBLMode.TryGetValue (newBucket.Index, out tempMap)) {
						tempMap = new Dictionary<int, Bucket> ();
						indexToSubCategoryDicForBLMode.Add (newBucket.Index, tempMap);
					}
					// Dictionary.Add throws if the file repeats a BL (Index, SubIndex) pair; the
					// XP branch instead checks for repeats and keeps the first.
					tempMap.Add (newBucket.SubIndex, newBucket);
				}
			}

			//Load buckets for Easy mode if exist
			if (!string.IsNullOrEmpty (bucketEasyName) && !indexToCategoryDicForShapeMode.ContainsKey(int.Parse(indexInEasyDetail))) {
				Bucket newBucket;
				newBucket = new Bucket ();
				newBucket.IsCategory = true;
				newBucket.BucketName = bucketEasyName;
				newBucket.Index = int.Parse (indexInEasyDetail);
				if (newBucket.Index == 0) {
					// This continue leaves the whole row, so the XP columns of a row whose Easy
					// index is 0 are not read.
					continue;
				}
				indexToCategoryDicForShapeMode.Add (newBucket.Index, newBucket);

				newBucket.loadFromCode ();
				newBucket.IsCategory = true;
				newBucket.IsHavingColoredBricks = CurrentPalette.IsHavingColoredBricks;
				newBucket.IsUsingBrickCounting = CurrentPalette.IsUsingBrickCounting;
				if (newBucket.IsLoaded) {
					m_loadedBuckets.Add (newBucket);
					m_loadedCategoriesForEasyMode.Add (newBucket);
				}
			}

			//Load buckets for XP mode
			if (!string.IsNullOrEmpty (indexInHighDetail)) {
				Bucket newBucket;
				newBucket = new Bucket ();
				newBucket.IsCategory = true;
				// A non-empty XP meta name replaces the XP name as the bucket's display name.
				if (string.IsNullOrEmpty (bucketXPMetaName)) {
					newBucket.BucketName = bucketXPName;
				} else {
					newBucket.BucketName = bucketXPMetaName;
				}
				newBucket.Index = int.Parse (indexInHighDetail);
				if (string.IsNullOrEmpty (subIndexInHighDetail)) {
					subIndexInHighDetail = "-1";
				}
				newBucket.SubIndex = int.Parse (subIndexInHighDetail);
				if (!string.IsNullOrEmpty (sortIdInHighDetail))
					newBucket.SortingIndex = int.Parse (sortIdInHighDetail);
				newBucket.loadFromCode ();
				newBucket.IsCategory = true;
				newBucket.IsHavingColoredBricks = CurrentPalette.IsHavingColoredBricks;
				newBucket.IsUsingBrickCounting = CurrentPalette.IsUsingBrickCounting;

				if (newBucket.SubIndex == 0) {
					newBucket.IsMetaCategory = true;
				}

				bool hasBucketExisted = false;
				if (newBucket.SubIndex != 0) {
					Dictionary<int, Bucket> tempMap;
					if (!indexToSubCategoryDicForXPMode.TryGetValue (newBucket.Index, out tempMap)) {
						tempMap = new Dictionary<int, Bucket> ();
						indexToSubCategoryDicForXPMode.Add (newBucket.Index, tempMap);
					}

					if (!tempMap.ContainsKey (newBucket.SubIndex))
						tempMap.Add (newBucket.SubIndex, newBucket);
					else {
						hasBucketExisted = true;
					}
				}

				// A repeated XP (Index, SubIndex) pair sets hasBucketExisted, so only the first
				// bucket for a pair is listed; meta rows with SubIndex 0 are never checked for
				// repeats.
				if (newBucket.IsLoaded && !hasBucketExisted) {
					m_loadedBuckets.Add (newBucket);
					m_loadedCategoriesForXPMode.Add (newBucket);
				}
			}
		}
	}

	/// <summary>
	/// Spreads the current palette's own items over the categories built by loadCategoryList, using
	/// each item's first part mapping. An item with no mapping lands in no category. Color-mode
	/// buckets are created here on demand, one for each distinct color code. Pruning then follows
	/// the same two-pass rule as the master path.
	/// </summary>
	private void loadCategoriesForCustomPalette () {

		Bucket categoryBucket;
		Dictionary<int, Bucket> subCategoryList;

		foreach (BucketItem item in CurrentPalette.AllBucketItemList) {

			PartInfo result = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw (item.ModelFileName);

			if ( result != null ) {

				if ( indexToSubCategoryDicForBLMode.TryGetValue (result.blCategoryIndex, out subCategoryList) ) {
					if (subCategoryList.TryGetValue (result.blCategorySubIndex, out categoryBucket)) {
						categoryBucket.addItem (item, false, true);
					}
				}

				if ( indexToSubCategoryDicForXPMode.TryGetValue (result.xpCategoryIndex, out subCategoryList) ) {
					if (subCategoryList.TryGetValue (result.xpCategorySubIndex, out categoryBucket)) {
						categoryBucket.addItem (item, false, true);
					}
				}

				if ( indexToCategoryDicForShapeMode.TryGetValue (result.easyCategoryIndex, out categoryBucket) ) {
					categoryBucket.addItem (item, false, true);
				}

				// if you have custom shape palette, your custom part under Color mode is shown in Color mode
				if ( item.ColorCode == 16 ) continue;
				StudioColor sc = ColorLibrary.Instance.GetStudioColorForLDrawCode(item.ColorCode);
				if ( colorCodeToCategoryDicForColorMode.TryGetValue(item.ColorCode, out categoryBucket) == false ) {
					categoryBucket = new Bucket();

					// The new bucket takes its name from the StudioColor for the item's code, and
					// it is added to both the Color list and m_loadedBuckets, so ReloadPalette
					// destroys it too.
					categoryBucket.BucketName = sc.ColorName;
					categoryBucket.IsHavingColoredBricks = CurrentPalette.IsHavingColoredBricks;
					categoryBucket.IsUsingBrickCounting = CurrentPalette.IsUsingBrickCounting;
					categoryBucket.IsCategory = true;
					categoryBucket.loadFromCode();
					colorCodeToCategoryDicForColorMode.Add(item.ColorCode, categoryBucket);
					categoryBucket.StudioColor = sc;
					m_loadedCategoriesForColorMode.Add( categoryBucket );
					m_loadedBuckets.Add(categoryBucket);
				}
				categoryBucket.addItem (item, false, false);
			}
		}

		List<Bucket> bucketToRemoveBLList = new List<Bucket> ();

		foreach (Bucket bucket in m_loadedCategoriesForBLMode) {
			if ((bucket.IsMetaCategory == false) && (bucket.AllBucketItemList.Count == 0)) {
				bucketToRemoveBLList.Add (bucket);
			}
			else {
				bucket.loadFromCode ();
			}
		}

		foreach (Bucket bucket in bucketToRemoveBLList) {
			m_loadedCategoriesForBLMode.Remove (bucket);
			Dictionary<int,Bucket> tempMap;
			if(indexToSubCategoryDicForBLMode.TryGetValue(bucket.Index, out tempMap)){
				tempMap.Remove(bucket.SubIndex);
			}
			bucket.OnDestroy ();
		}
		
		bucketToRemoveBLList.Clear ();
		foreach( Bucket bucket in m_loadedCategoriesForBLMode ) {
			Dictionary<int,Bucket> tempMap;
			if ((bucket.IsMetaCategory == true)
			    && indexToSubCategoryDicForBLMode.TryGetValue(bucket.Index, out tempMap)
			    && (tempMap.Count == 0)
			    ){
				bucketToRemoveBLList.Add (bucket);
			}
			
		}
		foreach (Bucket bucket in bucketToRemoveBLList) {
			m_loadedCategoriesForBLMode.Remove (bucket);
			indexToSubCategoryDicForBLMode.Remove (bucket.Index);
			bucket.OnDestroy ();
		}


		//for XP mode

		bucketToRemoveBLList.Clear ();
		
		foreach (Bucket bucket in m_loadedCategoriesForXPMode) {
			if ((bucket.IsMetaCategory == false) && (bucket.AllBucketItemList.Count == 0)) {
				bucketToRemoveBLList.Add (bucket);
			} else {
				bucket.loadFromCode ();
			}
		}
		
		foreach (Bucket bucket in bucketToRemoveBLList) {
			m_loadedCategoriesForXPMode.Remove (bucket);
			Dictionary<int, Bucket> tempMap;
			if (indexToSubCategoryDicForXPMode.TryGetValue (bucket.Index, out tempMap)) {
				tempMap.Remove (bucket.SubIndex);
			}
			bucket.OnDestroy ();
		}
		
		bucketToRemoveBLList.Clear ();
		foreach (Bucket bucket in m_loadedCategoriesForXPMode) {
			Dictionary<int, Bucket> tempMap;
			if ((bucket.IsMetaCategory == true)
				&& indexToSubCategoryDicForXPMode.TryGetValue (bucket.Index, out tempMap)
				&& (tempMap.Count == 0)
			)
			{
				bucketToRemoveBLList.Add (bucket);
			}
			
		}
		foreach (Bucket bucket in bucketToRemoveBLList) {
			m_loadedCategoriesForXPMode.Remove (bucket);
			indexToSubCategoryDicForXPMode.Remove (bucket.Index);
			bucket.OnDestroy ();
		}




		bucketToRemoveBLList.Clear ();
		foreach (Bucket bucket in m_loadedCategoriesForEasyMode) {
			if (bucket.AllBucketItemList.Count == 0) {
				bucketToRemoveBLList.Add (bucket);
			} else {
				bucket.loadFromCode ();
			}
		}

		foreach (Bucket bucket in bucketToRemoveBLList) {
			m_loadedCategoriesForEasyMode.Remove (bucket);
			indexToCategoryDicForShapeMode.Remove (bucket.Index);
			bucket.OnDestroy ();
		}

		// Color buckets skip the empty-bucket pruning, since each one is created only when an item
		// needs it.
		foreach( Bucket bucket in m_loadedCategoriesForColorMode ) {
			bucket.UpdateCache();
		}
	}



	/// <summary>
	/// The map key is removed first and the new name is stored even if File.Move fails, because
	/// errors are ignored. In the new file name "/" becomes "&amp;". The caller must check the name
	/// first (isNewPaletteName), as Dictionary.Add throws if the lower-cased name already exists.
	/// </summary>
	public void renamePalette ( Bucket bucket, string newName ) {
		loadedPaletteMap.Remove(bucket.BucketName.ToLower());
		try {
			bucket.PalettePath = StudioPathInfoManager.BucketFolderDirectory + "Folders/" + newName.Replace('/', '&');
			File.Move( StudioPathInfoManager.BucketFolderDirectory + "Folders/" + bucket.BucketName, bucket.PalettePath);
		}
		catch { }
		bucket.BucketName = newName;
		loadedPaletteMap.Add (newName.ToLower(), bucket); 

		if ( onBucketLibraryChanged != null ) {
			onBucketLibraryChanged ();
		}
	}

	public void notifyBucketLibraryChanged (){
		if ( onBucketLibraryChanged != null ) {
			onBucketLibraryChanged ();
		}
	}

	/// <summary>
	/// Saves each changed palette to the "Folders/" directory, skipping categories, the custom
	/// parts palette and contest palettes. Recent and Hidden Parts are always written to the
	/// BucketFolderDirectory root. Each write has its own try, so one failure doesn't stop the
	/// rest.
	/// </summary>
	public void writeFolderToLocal () {

		string paletteFolderPath = StudioPathInfoManager.BucketFolderDirectory + "Folders/";
		if (!Directory.Exists (paletteFolderPath)) {
			Directory.CreateDirectory (paletteFolderPath);
		}

		foreach ( Bucket bucket in Palettes) {

				if ( bucket.IsChanged == false )
					continue;
				
				if ( bucket.IsCategory )
					continue;
				
				if( bucket == CustomParts ) {
					continue;
				}

				if (bucket.IsAContestPalette) {
					continue;
				}

				try {
						File.WriteAllText(paletteFolderPath + bucket.BucketName.Replace('/', '&'), bucket.write());
				} catch {  }
			}

		try {
			if (Recent != null) {
				File.WriteAllText (StudioPathInfoManager.BucketFolderDirectory + Recent.BucketName.Replace ('/', '&'), Recent.write ());
			}
		} catch {  }

		try {
			File.WriteAllText (StudioPathInfoManager.BucketFolderDirectory + HiddenParts.BucketName.Replace ('/', '&'), HiddenParts.write ());
		} catch { }
	}

	/// <summary>
	/// Returns null for a taken name or "Delete". New palettes start loaded, not a category, and
	/// with IsHavingColoredBricks set.
	/// </summary>
	public Bucket createNewPalette ( string newName ) {
		if ( ! isNewPaletteName(newName) ) {
			return null;
		}

		Bucket newBucket = new Bucket();
		newBucket.IsLoaded = true;
		newBucket.BucketName = newName;
		newBucket.IsCategory = false;
		newBucket.IsHavingColoredBricks = true;

		addPalette (newBucket);
		return newBucket;
	}

	public void addPalette( Bucket newBucket ) {
		if ( m_loadedPalettes.Contains(newBucket) ) {
			return;
		}
		m_loadedPalettes.Add (newBucket);
		loadedPaletteMap.Add (newBucket.BucketName.ToLower(), newBucket);
		// Index becomes the 1-based position at insertion: with three palettes loaded, the new one
		// gets 4. The value is not updated when palettes are later removed or sorted.
		newBucket.Index = m_loadedPalettes.Count;

		if ( onBucketLibraryChanged != null ) {
			onBucketLibraryChanged ();
		}
	}

	/// <summary>
	/// Deletes the palette's file when it exists under "Folders/", using the raw BucketName as the
	/// file name, and raises onBucketLibraryChanged even if the palette was unknown.
	/// </summary>
	public void removePalette ( Bucket bucket ) {
		if ( m_loadedPalettes.Contains(bucket) ) {
			m_loadedPalettes.Remove (bucket);
		}
		if ( loadedPaletteMap.ContainsKey(bucket.BucketName.ToLower()) ) {
			loadedPaletteMap.Remove(bucket.BucketName.ToLower());
		}

		string paletteFolderPath = StudioPathInfoManager.BucketFolderDirectory + "Folders/";
		if (Directory.Exists (paletteFolderPath) && File.Exists (paletteFolderPath + bucket.BucketName)) {
			File.Delete (paletteFolderPath + bucket.BucketName);
		}

		if ( onBucketLibraryChanged != null ) {
			onBucketLibraryChanged ();
		}
	}

	/// <summary>
	/// Lookup ignores case; null or empty names return null instead of throwing.
	/// </summary>
	public Bucket getPalette ( string bucketName ) {
		if ( string.IsNullOrEmpty(bucketName) == true ) {
			return null;
		}
		Bucket ret;
		if ( loadedPaletteMap.TryGetValue(bucketName.ToLower(), out ret) == true ) {
			return ret;
		}
		return null;
	}

	/// <summary>
	/// getBucketItemList is called only for its side effect of refreshing each bucket's filtered
	/// list; the result is discarded. Custom Parts and submodel palettes are not in
	/// m_loadedBuckets, so when one of them is current it is refreshed separately.
	/// </summary>
	public void updateCachedSearchResult ( string text ) {

		foreach( Bucket bucket in Buckets) {
			bucket.getBucketItemList (text);
		}

		if ( CustomParts == CurrentPalette ) {
			CustomParts.getBucketItemList (text);
		}

		if ( CurrentPalette != null && CurrentPalette.IsASubmodelPalette ) {
			// resourcesMap change event is trigger by model change event.
			CurrentPalette.getBucketItemList (text);
		}

		if ( onCachedSearchResultUpdated != null ) {
			onCachedSearchResultUpdated ();
		}
	}

	/*
	 * New Parts Palette Item number list
	 */
	public void LoadNewPartsPalette () {
		// Built only once; it joins the palette map and list only if newparts.txt loaded, but
		// NewParts is non-null after the first call either way.
		if (m_NewPartsPalette == null) {
			Bucket newBucket = new Bucket ();
			newBucket.BucketName = "New Parts";
			newBucket.IsCategory = true;
			newBucket.IsMetaCategory = true;
			newBucket.loadFromLocal (StudioPathInfoManager.NewPartsPaletteDirectory + "newparts.txt");
			if (newBucket.IsLoaded) {
				loadedPaletteMap.Add (newBucket.BucketName.ToLower (), newBucket);
				m_loadedPalettes.Add (newBucket);
			}
			m_NewPartsPalette = newBucket;
		}
	}

	/*
	 * Custom Parts Palette list
	 */
	public void LoadCustomPartsPalette () {
		// isShown records whether the existing bucket had items before this call; on the first
		// call it stays false.
		bool isShown = false;
		if (m_CustomPartsPalette == null) {
			Bucket newBucket = new Bucket ();
			newBucket.BucketName = "Custom Parts";
			newBucket.IsCategory = true;
			newBucket.IsCustomBricks = true;
			newBucket.IsMetaCategory = true;
			newBucket.loadFromCode ();
			if (newBucket.IsLoaded) {
				loadedPaletteMap.Add (newBucket.BucketName.ToLower (), newBucket);
				m_loadedPalettes.Add (newBucket);
			}
			m_CustomPartsPalette = newBucket;
		} else {
			isShown = m_CustomPartsPalette.AllBucketItemList.Count > 0;
		}

		bool newIsShown = false;
		// When custom parts exist, the bucket is cleared and rebuilt from each file's header, with
		// the file name (without folder) as ModelFileName.
		if (CustomPartsManager.Instance.GetCustomPartsNameList ().Count != 0) {
			Bucket customPartsBucket = m_CustomPartsPalette;
			customPartsBucket.clear (false);
			LDrawModel ldrawModel;
			List<string> retPathList = CustomPartsManager.Instance.GetCustomPartsPathList ();

			foreach (string retPath in retPathList) {
				ldrawModel = new LDrawModel ();
				ldrawModel.initHeaderWithLines (File.ReadAllLines (retPath));
				BucketItem partItem = new BucketItem ();
				partItem.ModelName = ldrawModel.ModelName;
				partItem.Description = ldrawModel.Description;
				partItem.ModelFileName = System.IO.Path.GetFileName (retPath);
				customPartsBucket.addItem (partItem, false, true);
			}
			newIsShown = true;
		}
		// The event fires only when visibility flips: a first call that finds two custom parts
		// gives false to true and raises onBucketLibraryChanged.
		if (isShown != newIsShown) {
			if (onBucketLibraryChanged != null) {
				onBucketLibraryChanged ();
			}
		}
	}

	/// <summary>
	/// File names of hidden parts; loadCategoriesForMaster skips any part listed here.
	/// ReloadPalette does not clear it, so it lasts across rebuilds.
	/// </summary>
	private HashSet<string> m_HiddenPartFileNameSet = new HashSet<string>();

	public void LoadHiddenPartsPalette () {
		// Built and seeded from its file only once. IsLoaded is forced true, so the bucket is
		// usable even with no file, and every loaded item's file name goes into the set.
		if (m_HiddenPartsPalette == null) {
			Bucket newBucket = new Bucket ();
			newBucket.BucketName = "Hidden Parts";
			newBucket.IsCategory = true;
			newBucket.IsMetaCategory = true;
			newBucket.loadFromLocal (StudioPathInfoManager.BucketFolderDirectory + newBucket.BucketName.Replace('/', '&'));
			newBucket.IsLoaded = true;
			m_HiddenPartsPalette = newBucket;

			foreach (BucketItem bucketItem in newBucket.AllBucketItemList) {
				m_HiddenPartFileNameSet.Add (bucketItem.ModelFileName);
			}
		}
	}

	/*
	 * Remove a part from Master Palette
	 * This action will move the part to Hidden Palette automatically
	 */
	public void HidePartFromMasterPalette (BucketItem item) {
		// The item leaves its category and joins Hidden Parts with notification on, and its file
		// name is recorded so later master rebuilds leave it out.
		item.ParentCategory.removeItem (item, true);
		HiddenParts.addItem (item, true, true);
		m_HiddenPartFileNameSet.Add (item.ModelFileName);

		MasterPalette.NotifyOnChanged ();
		// onBucketLibraryChanged is raised only when this item makes Hidden Parts go from empty to
		// one item.
		if (HiddenParts.AllBucketItemList.Count == 1) {
			notifyBucketLibraryChanged ();
		}
	}

	public void HidePartFromMasterPalette (Bucket bucket) {
		// True when Hidden Parts was empty before the move; used below to raise
		// onBucketLibraryChanged only when Hidden Parts goes from empty to non-empty.
		bool isPartExisted = HiddenParts.AllBucketItemList.Count == 0;
		List<BucketItem> listToMove = new List<BucketItem> ();
		// For a meta category (SubIndex 0), items are gathered from every subcategory under the
		// same Index in the current mode's map. The indexer throws if that Index has no map, and
		// in any other mode the list stays empty.
		if (bucket.SubIndex == 0) {
			listToMove = new List<BucketItem> ();

			if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape) {
				foreach (KeyValuePair<int, Bucket> tempItem in indexToSubCategoryDicForXPMode [bucket.Index]) {
					listToMove.AddRange (tempItem.Value.AllBucketItemList);
				}
			} else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BL) {
				foreach (KeyValuePair<int, Bucket> tempItem in indexToSubCategoryDicForBLMode [bucket.Index]) {
					listToMove.AddRange (tempItem.Value.AllBucketItemList);
				}
			}
		} else {
			listToMove.AddRange (bucket.AllBucketItemList);
		}

		//Remove them one by one
		foreach (BucketItem item in listToMove) {
			// Moves are made without per-item notification; one notification per affected bucket
			// follows the loop.
			bucket.removeItem (item, false);
			HiddenParts.addItem (item, false, true);
			m_HiddenPartFileNameSet.Add (item.ModelFileName);
		}

		bucket.NotifyOnChanged ();
		HiddenParts.NotifyOnChanged ();
		MasterPalette.NotifyOnChanged ();
		if (HiddenParts.AllBucketItemList.Count > 0 && isPartExisted) {
			notifyBucketLibraryChanged ();
		}
	}

	/*
	 * Remove a part from Hidden Palette
	 * This action will not return the part back to Master Palette. You need to close Studio and reopen Studio to achieve this
	 */
	public void RemovePartFromHiddenPalette (BucketItem item) {
		// With the file name gone from m_HiddenPartFileNameSet, the next master category rebuild
		// no longer filters this part out.
		HiddenParts.removeItem (item, true);
		m_HiddenPartFileNameSet.Remove (item.ModelFileName);
	}

	/// <summary>
	/// Collects items the same way as the Bucket overload of HidePartFromMasterPalette. Each item
	/// is removed from Hidden Parts and from the hidden-name set, and only Hidden Parts is
	/// notified.
	/// </summary>
	public void RemovePartFromHiddenPalette (Bucket bucket) {
		List<BucketItem> listToMove = new List<BucketItem> ();
		if (bucket.SubIndex == 0) {
			listToMove = new List<BucketItem> ();

			if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape) {
				foreach (KeyValuePair<int, Bucket> tempItem in indexToSubCategoryDicForXPMode [bucket.Index]) {
					listToMove.AddRange (tempItem.Value.AllBucketItemList);
				}
			} else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BL) {
				foreach (KeyValuePair<int, Bucket> tempItem in indexToSubCategoryDicForBLMode [bucket.Index]) {
					listToMove.AddRange (tempItem.Value.AllBucketItemList);
				}
			}
		} else {
			listToMove.AddRange (bucket.AllBucketItemList);
		}

		foreach (BucketItem item in listToMove) {
			HiddenParts.removeItem (item, false);
			m_HiddenPartFileNameSet.Remove (item.ModelFileName);
		}

		HiddenParts.NotifyOnChanged ();
	}
}
