/*
 * Holds the user's favorite buckets for four palette modes (shape, BL, XP, color) and turns the
 * stored ids into Bucket lists. Every getter, AddToFavorite_* and RemoveToFavorite_* method first
 * picks a list. It uses its own fields when BucketLibrary's CurrentPalette is the MasterPalette,
 * and otherwise the current palette's FavoriteCategoryList_* lists, which the add and remove
 * methods also flag IsChanged. Only the own lists are written by ToString and read by the string
 * constructor, which tells the four kinds apart by the number of colon-separated parts.
 */
using System.Collections.Generic;

/// <summary>
/// display/hide user favorites preference for BucketLibrary.
/// </summary>

public class BucketLibrary_FavoritePref
{
	// assure not null list.
	public BucketLibrary_FavoritePref ()
	{
		m_favoriteBucketIndexList_Shape = new List<int>();
		m_favoriteBucketIndexList_BL = new List<KeyValuePair<int, int> >();
		m_favoriteBucketIndexList_XP = new List<KeyValuePair<int, int>>();
		m_favoriteBucketIndexList_Color = new List<int>();
	}

	// assure not null string.
	public BucketLibrary_FavoritePref (string contents) : this() {
		if (string.IsNullOrEmpty (contents)) {
			return;
		}
		
		string[] lineParts = contents.Split (new char[]{','});
		if (lineParts.Length < 1) {
			return;
		}
		
		foreach (string part in lineParts) {
			string[] nums = part.Split (new char[]{':'});
			if (nums.Length < 1) {
				continue;
			}
			try {
				if (nums.Length == 2) {
					m_favoriteBucketIndexList_BL.Add (new KeyValuePair<int, int> (int.Parse (nums[0]), int.Parse (nums[1])));
				}
				else if (nums.Length == 3) {
					m_favoriteBucketIndexList_Color.Add (int.Parse (nums[0]));
				}
				else if (nums.Length == 4) {
					m_favoriteBucketIndexList_XP.Add (new KeyValuePair<int, int> (int.Parse (nums[0]), int.Parse (nums[1])));
				}
				else {
					m_favoriteBucketIndexList_Shape.Add (int.Parse (nums[0]));
				}

			} catch {
				continue;
			}
		}
	}

	#region public interface
	/// <summary>
	/// Maps each stored shape index to its bucket through indexToCategoryDicForShapeMode and skips
	/// indexes with no bucket. It sets IsFavoriteBucket on each returned Bucket object itself, so
	/// reading the property has that side effect.
	/// </summary>
	public List<Bucket> FavoriteBuckets_Shape {
		get {
			List<int> favorites;
			if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
				favorites = m_favoriteBucketIndexList_Shape;
			}
			else {
				favorites = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_Shape;
			}

			List<Bucket> categories = new List<Bucket>();
			Bucket category;
			foreach (int index in favorites) {
				if (BucketLibrary.Instance.indexToCategoryDicForShapeMode.TryGetValue (index, out category)) {
					category.IsFavoriteBucket = true;
					categories.Add (category);					
				}
			}
			return categories;
		}		
	}
	
	public List<Bucket> FavoriteBuckets_BL {
		get {
			List<KeyValuePair<int, int>> favorites;
			if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
				favorites = m_favoriteBucketIndexList_BL;
			}
			else {
				favorites = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_BL;
			}
			
			List<Bucket> categories = new List<Bucket>();
			
			// A BL favorite is found in two steps: Key selects a sub-category dictionary, then its
			// values are scanned for buckets whose SubIndex equals Value. Every match is added,
			// and none is added if the Key is unknown.
			foreach (KeyValuePair<int, int> favorite in favorites) {
				Dictionary<int, Bucket> dic;
				if (BucketLibrary.Instance.indexToSubCategoryDicForBLMode.TryGetValue (favorite.Key, out dic)) {
					foreach (Bucket category in dic.Values) {
						if (category.SubIndex == favorite.Value) {
							category.IsFavoriteBucket = true;
							categories.Add (category);
						}
					}
				}
			}
			return categories;
		}		
	}

	public List<Bucket> FavoriteBuckets_XP {
		get {
			List<KeyValuePair<int, int>> favorites;
			if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
				favorites = m_favoriteBucketIndexList_XP;
			}
			else {
				favorites = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_XP;
			}
			
			List<Bucket> categories = new List<Bucket>();
			
			// Same two-step lookup as FavoriteBuckets_BL, against the XP-mode dictionary.
			foreach (KeyValuePair<int, int> favorite in favorites) {
				Dictionary<int, Bucket> dic;
				if (BucketLibrary.Instance.indexToSubCategoryDicForXPMode.TryGetValue (favorite.Key, out dic)) {
					foreach (Bucket category in dic.Values) {
						if (category.SubIndex == favorite.Value) {
							category.IsFavoriteBucket = true;
							categories.Add (category);
						}
					}
				}
			}
			return categories;
		}		
	}

	public List<Bucket> FavoriteBuckets_Color {
		get {
			List<int> favorites;
			if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
				favorites = m_favoriteBucketIndexList_Color;
			}
			else {
				favorites = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_Color;
			}
			
			List<Bucket> categories = new List<Bucket>();
			Bucket category;
			// Color favorites are stored and looked up by color code rather than by index, and
			// codes with no bucket are left out.
			foreach (int colorCode in favorites) {
				if (BucketLibrary.Instance.colorCodeToCategoryDicForColorMode.TryGetValue (colorCode, out category)) {
					category.IsFavoriteBucket = true;
					categories.Add (category);					
				}
			}
			return categories;
		}		
	}

	public void AddToFavorite_Shape (int index) {
		List<int> list_Shape;
		if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
			list_Shape = m_favoriteBucketIndexList_Shape;
		}
		else {
			list_Shape = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_Shape;
			// The flag is set before the list is checked, so the palette is marked changed even
			// when the index was already present.
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
				
		// Keeps the list free of duplicates; adding an index that is already present leaves the
		// list unchanged.
		if (!list_Shape.Contains (index)) {
			list_Shape.Add (index);
		}
	}
	
	public void RemoveToFavorite_Shape (int index) {
		List<int> list_Shape;
		if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
			list_Shape = m_favoriteBucketIndexList_Shape;
		}
		else {
			list_Shape = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_Shape;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
		
		// List.Remove drops only the first match and does nothing when the index is absent.
		list_Shape.Remove (index);	
	}

	public void AddToFavorite_BL (int index, int subIndex) {
		List<KeyValuePair<int, int>> list_BL;
		if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
			list_BL = m_favoriteBucketIndexList_BL;
		}
		else {
			list_BL = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_BL;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
		
		// KeyValuePair is a struct compared by Key and Value, so Contains finds an equal pair even
		// though this one is a new instance.
		if (!list_BL.Contains (new KeyValuePair<int, int> (index, subIndex))) {
			list_BL.Add (new KeyValuePair<int, int> (index, subIndex));
		}
	}
	
	public void RemoveToFavorite_BL (int index, int subIndex) {
		List<KeyValuePair<int, int>> list_BL;
		if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
			list_BL = m_favoriteBucketIndexList_BL;
		}
		else {
			list_BL = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_BL;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
		
		// Removes the pair equal to (index, subIndex) by value; an absent pair leaves the list as
		// it was.
		list_BL.Remove (new KeyValuePair<int, int> (index, subIndex));	
	}
	
	public void AddToFavorite_XP (int index, int subIndex) {
		List<KeyValuePair<int, int>> list_XP;
		if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
			list_XP = m_favoriteBucketIndexList_XP;
		}
		else {
			list_XP = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_XP;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
		
		if (!list_XP.Contains (new KeyValuePair<int, int> (index, subIndex))) {
			list_XP.Add (new KeyValuePair<int, int> (index, subIndex));
		}
	}
	
	public void RemoveToFavorite_XP (int index, int subIndex) {
		List<KeyValuePair<int, int>> list_XP;
		if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
			list_XP = m_favoriteBucketIndexList_XP;
		}
		else {
			list_XP = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_XP;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
		
		// Same by-value removal as RemoveToFavorite_BL, on the XP list.
		list_XP.Remove (new KeyValuePair<int, int> (index, subIndex));	
	}

	public void AddToFavorite_Color (int colorCode) {
		List<int> list_Color;
		if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
			list_Color = m_favoriteBucketIndexList_Color;
		}
		else {
			list_Color = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_Color;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
				
		// Color favorites follow the same no-duplicate rule, keyed by color code.
		if (!list_Color.Contains (colorCode)) {
			list_Color.Add (colorCode);
		}
	}
	
	public void RemoveToFavorite_Color (int colorCode) {
		List<int> list_Color;
		if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette) {
			list_Color = m_favoriteBucketIndexList_Color;
		}
		else {
			list_Color = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_Color;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
		
		list_Color.Remove (colorCode);	
	}
	#endregion

	#region private[]
	/// <summary>
	/// Master-palette favorites; these four lists are the only ones ToString persists.
	/// </summary>
	private List<int>  m_favoriteBucketIndexList_Shape;
	private List<KeyValuePair<int, int> >  m_favoriteBucketIndexList_BL;
	private List<KeyValuePair<int, int>> m_favoriteBucketIndexList_XP;
	private List<int> m_favoriteBucketIndexList_Color;
	#endregion

	/// <summary>
	/// Writes shape, BL, color, then XP entries, padding color and XP entries with ':0' parts so
	/// each kind has the part count the string constructor expects. For example, Shape [12] and
	/// Color [200] give "12,200:0:0". The last comma is cut off, and when all lists are empty the
	/// result is an empty string.
	/// </summary>
	public override string ToString ()
	{
		string ret = string.Empty;

		foreach (int aIndex in m_favoriteBucketIndexList_Shape) {
			ret += aIndex + ",";
		}
		foreach (KeyValuePair<int, int> aPair in m_favoriteBucketIndexList_BL) {
			ret += aPair.Key + ":" + aPair.Value + ",";
		}
		foreach (int colorCode in m_favoriteBucketIndexList_Color) {
			ret += colorCode + ":0:0,";
		}
		foreach (KeyValuePair<int, int> aPair in m_favoriteBucketIndexList_XP) {
			ret += aPair.Key + ":" + aPair.Value + ":0:0,";
		}



		if (ret.Length > 0) {
			return ret.Substring (0, ret.Length - 1);
		}
		
		return ret;
	}
}
