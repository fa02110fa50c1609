/*
 * Keeps two user-defined bucket orderings as lists of (Index, SubIndex) pairs, one for BricksLife
 * palette mode and one for the other mode, and converts them to and from one comma-separated
 * string. The string constructor parses what ToString writes: a two-part entry goes to the BL list
 * and a three-part entry to the XP list, so the trailing ':0' only marks which list an entry
 * belongs to. UpadateCustomOrder snapshots BucketLibrary's current category order for the active
 * mode, and ResetToDefaultCustomOrder empties the list for one mode.
 */
using System.Collections.Generic;

/// <summary>
/// display/hide custom order preference for BucketLibrary.
/// </summary>

public class BucketLibrary_CustomOrderPref
{
	// assure not null list.
	public BucketLibrary_CustomOrderPref ()
	{
		m_customOrderBucketList_BL = new List<KeyValuePair<int,int>> ();
		m_customOrderBucketList_XP = new List<KeyValuePair<int,int>> ();
	}

	// assure not null string.
	public BucketLibrary_CustomOrderPref (string contents) : this()
	{
		if (string.IsNullOrEmpty (contents)) {
			return;
		}

		string[] lineParts = contents.Split (new char[]{','});
		if (lineParts.Length < 1) {
			return;
		}

		// Example: "3:1,5:2:0" yields BL [(3,1)] and XP [(5,2)]. An entry with one or four parts,
		// or with a non-number, is dropped and the loop goes on.
		foreach (string part in lineParts) {
			string[] nums = part.Split (new char[]{':'});
			if (nums.Length < 1) {
				continue;
			}
			try {
				if (nums.Length == 2) {
					m_customOrderBucketList_BL.Add (new KeyValuePair<int, int> (int.Parse (nums[0]), int.Parse (nums[1])));
				}
				else if (nums.Length == 3) {
					m_customOrderBucketList_XP.Add (new KeyValuePair<int, int> (int.Parse (nums[0]), int.Parse (nums[1])));
				}
			} catch {
				continue;
			}
		}
	}

	#region public interface
	/// <summary>
	/// Returns the live list, so changes made through it show up in ToString.
	/// </summary>
	public List<KeyValuePair<int, int>> CustomOrderBuckets_BL {
		get { return m_customOrderBucketList_BL;}
	}
	
	public List<KeyValuePair<int, int>> CustomOrderBuckets_XP {
		get { return m_customOrderBucketList_XP;}
	}

	public void UpadateCustomOrder () {
		if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BricksLife) {
			m_customOrderBucketList_BL.Clear ();
			foreach (Bucket aBucket in BucketLibrary.Instance.CategoriesForBLMode) {
				m_customOrderBucketList_BL.Add (new KeyValuePair<int, int> (aBucket.Index, aBucket.SubIndex));
			}
		}
		else {
			m_customOrderBucketList_XP.Clear ();
			foreach (Bucket aBucket in BucketLibrary.Instance.CategoriesForXPMode) {
				m_customOrderBucketList_XP.Add (new KeyValuePair<int, int> (aBucket.Index, aBucket.SubIndex));
			}
		}
	}

	public void ResetToDefaultCustomOrder (BuildingPaletteMode mode)
	{
		if (mode == BuildingPaletteMode.BricksLife) {
			 m_customOrderBucketList_BL.Clear ();
		}
		else {
			 m_customOrderBucketList_XP.Clear ();
		}
	}
	#endregion

	#region private[]
	private List<KeyValuePair<int, int> > m_customOrderBucketList_BL;
	private List<KeyValuePair<int, int>> m_customOrderBucketList_XP;	
	#endregion

	//
	// convert to string
	//
	public override string ToString ()
	{
		string ret = string.Empty;
		foreach (KeyValuePair<int, int> aPair in m_customOrderBucketList_BL) {
			ret += aPair.Key + ":" + aPair.Value + ",";
		}
		foreach (KeyValuePair<int, int> aPair in m_customOrderBucketList_XP) {
			ret += aPair.Key + ":" + aPair.Value + ":0,";
		}


		if (ret.Length > 0) {
			return ret.Substring (0, ret.Length - 1);
		}

		return ret;
	}
}
