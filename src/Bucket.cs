/*
 * Keeps one building-palette bucket: a master list of BucketItem entries, read from and written to
 * a line-based palette file, plus views of it filtered by preference options, the current palette
 * color, keyword searches and brick counting. The views, default list, grouped map, color map and
 * search cache are built lazily from m_allBucketItemList and are dropped or updated when it or one
 * of their inputs changes. Each onChange call first runs OnChanged, subscribed in the constructor,
 * which drops the search cache and default view and reruns the last search. Searches flow from
 * getBucketItemList to updateCachedBucketItems to getBucketItems and leave their result in
 * cachedBucketItemList, which CachedBucketItemList and GroupedBucketItemList read.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class Bucket
{
	/// <summary>
	/// Header characters of a palette file: the first character marks a colored, non-colored or
	/// finished-contest palette, and the second marks grouped, submodel or counting mode.
	/// PALETTE_FLAG1_SUBMODEL uses the same character as PALETTE_FLAG0_NON_COLORED, so the two are
	/// told apart only by their position in the header.
	/// </summary>
	public const string PALETTE_FLAG_FINISHED_CONTEST = "#";
	public const string PALETTE_FLAG0_NON_COLORED = "-";
	public const string PALETTE_FLAG0_COLORED = "~";
	public const string PALETTE_FLAG1_GROUPED = "+";
	public const string PALETTE_FLAG1_SUBMODEL = "-";
	public const string PALETTE_FLAG1_COUNTING = "*";
	/// <summary>
	/// Raised after the item list or its views change. The constructor subscribes OnChanged first,
	/// so it runs before handlers added later and refreshes cachedBucketItemList before they read
	/// it.
	/// </summary>
	public Bucket.VoidDelegate onChange;
	private List<int> m_favoriteCategoryList_Shape;
	private List<KeyValuePair<int, int>> m_favoriteCategoryList_BL;
	private List<KeyValuePair<int, int>> m_favoriteCategoryList_XP;
	private List<int> m_favoriteCategoryList_Color;
	/// <summary>
	/// Reused result list for the =compatible(...) and =id(...) searches; both clear and refill
	/// this same instance.
	/// </summary>
	private List<BucketItem> m_compatibleItemList;
	/// <summary>
	/// Maps each model file name in the master list to the set of color codes present for it. It is
	/// null until AvailableColorDic is read, and UpdateCache sets it back to null.
	/// </summary>
	private Dictionary<string, HashSet<int>> m_AvailableColorDic;
	/// <summary>
	/// Starts true. A successful load, CheckFileIsValid or write clears it, and addItem,
	/// addItemToFirst, removeItem, clear and the BucketName setter set it, so it tracks unsaved
	/// changes.
	/// </summary>
	private bool isChanged = true;
	/// <summary>
	/// The view returned by DefaultBucketItemList. It is a reference to the master list or to one
	/// of the three filtered lists, not a copy, so clearing or adding to it changes the list it
	/// points to.
	/// </summary>
	private List<BucketItem> m_defaultItemList;
	private List<BucketItem> m_allBucketItemList;
	/// <summary>
	/// Lazily built filtered views of m_allBucketItemList; null means not built yet. Mutations
	/// either null them or remove items from them in place, so they match the master list when next
	/// read.
	/// </summary>
	private List<BucketItem> m_allBucketItemListWODecorated;
	private List<BucketItem> m_allBucketItemListWOUnAvailable;
	private List<BucketItem> m_allBucketItemListWODecoratedNUnAvailable;
	/// <summary>
	/// Representative item mapped to the items of its group; null until GroupedBucketItemList is
	/// read, and reset by every search.
	/// </summary>
	private Dictionary<BucketItem, List<BucketItem>> m_GroupedBucketItemList;
	private string bucketName;
	private bool isLoaded;
	/// <summary>
	/// Written as the third line of the palette file, after Index on the second; loadFromLocal
	/// reads both back when present.
	/// </summary>
	private int mSubIndex = -1;
	private int mSortingIndex = -1;
	/// <summary>
	/// Last keyword passed to getBucketItemList, including null. OnChanged and the coupled-brick
	/// handler rerun the search with it.
	/// </summary>
	private string lastKeyword;
	/// <summary>
	/// Search results keyed by the normalized keyword. A list is stored here before it is filled,
	/// and later multi-word searches start from the smallest entry found for one of their words.
	/// </summary>
	private Dictionary<string, List<BucketItem>> cachedSearchResultMap;
	/// <summary>
	/// Result of the latest getBucketItemList call. It may be the default view itself, a cached
	/// search result or m_compatibleItemList.
	/// </summary>
	private List<BucketItem> cachedBucketItemList;
	private bool isCategory;
	private int mIndex;
	private bool isMetaCategory;
	private bool isCoupledBrickBucket;
	private bool m_IsFavoriteBucket;
	/// <summary>
	/// Index of the first unpinned item, or -1 when it must be recomputed; pinned items are kept in
	/// a block at the front of the master list.
	/// </summary>
	private int m_nonPinStartIndex = -1;
	/// <summary>
	/// Maximum number of items kept by addItem and addItemToFirst; zero or a negative value means
	/// no limit.
	/// </summary>
	public int Capacity = -1;
	/// <summary>
	/// Static, so it is shared by every Bucket instance: counting filters and search fills in
	/// different buckets take turns on the same lock.
	/// </summary>
	private static object syncRoot = new object();

	public delegate void VoidDelegate();

	/// <summary>
	/// The favorite lists are created on first access so callers can add to them directly;
	/// loadFromLocal fills the Shape, BL and Color lists and write saves them.
	/// </summary>
	public List<int> FavoriteCategoryList_Shape
	{
		get
		{
			if (this.m_favoriteCategoryList_Shape == null)
			{
				this.m_favoriteCategoryList_Shape = new List<int>();
			}
			return this.m_favoriteCategoryList_Shape;
		}
	}

	public List<KeyValuePair<int, int>> FavoriteCategoryList_BL
	{
		get
		{
			if (this.m_favoriteCategoryList_BL == null)
			{
				this.m_favoriteCategoryList_BL = new List<KeyValuePair<int, int>>();
			}
			return this.m_favoriteCategoryList_BL;
		}
	}

	public List<KeyValuePair<int, int>> FavoriteCategoryList_XP
	{
		get
		{
			if (this.m_favoriteCategoryList_XP == null)
			{
				this.m_favoriteCategoryList_XP = new List<KeyValuePair<int, int>>();
			}
			return this.m_favoriteCategoryList_XP;
		}
	}

	public List<int> FavoriteCategoryList_Color
	{
		get
		{
			if (this.m_favoriteCategoryList_Color == null)
			{
				this.m_favoriteCategoryList_Color = new List<int>();
			}
			return this.m_favoriteCategoryList_Color;
		}
	}

	/// <summary>
	/// Built on first read from AllBucketItemList; UpdateCache resets it, while addItem with
	/// updateCached false and removeItem leave the old map in place.
	/// </summary>
	public Dictionary<string, HashSet<int>> AvailableColorDic
	{
		get
		{
			if (this.m_AvailableColorDic == null)
			{
				this.buildAvailableColorDic();
			}
			return this.m_AvailableColorDic;
		}
	}

	public bool IgnoreSorting
	{
		get;
		set;
	}

	/// <summary>
	/// Creates an empty master list, result list and search map, then subscribes to the preference
	/// filter option event and the palette color event; OnDestroy removes those two outside
	/// subscriptions.
	/// </summary>
	public Bucket()
	{
		this.m_allBucketItemList = new List<BucketItem>();
		this.cachedBucketItemList = new List<BucketItem>();
		this.cachedSearchResultMap = new Dictionary<string, List<BucketItem>>();
		this.onChange += new Bucket.VoidDelegate(this.OnChanged);
		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += new BelleMexConfig.VoidDelegate(this.OnChanged);
		BelleMex.Instance.onChangedBuildingPaletteColor += new BelleMex.IntDelegate(this.OnHandleCurrentColorChaged);
	}

	/// <summary>
	/// Runs the default constructor for fresh subscriptions, then shares the original's lists and
	/// search cache by reference, so item changes made through either bucket show in both.
	/// Auto-properties such as IsUsingBrickCounting and IsHavingColoredBricks, the favorite lists,
	/// Capacity, PalettePath, mSortingIndex and the grouped and color maps are not copied.
	/// </summary>
	public Bucket(Bucket original) : this()
	{
		this.bucketName = original.bucketName;
		this.cachedBucketItemList = original.cachedBucketItemList;
		this.cachedSearchResultMap = original.cachedSearchResultMap;
		this.isCategory = original.isCategory;
		this.isChanged = original.isChanged;
		this.isCoupledBrickBucket = original.isCoupledBrickBucket;
		this.isLoaded = original.isLoaded;
		this.isMetaCategory = original.isMetaCategory;
		this.mIndex = original.mIndex;
		this.mSubIndex = original.mSubIndex;
		this.m_allBucketItemList = original.m_allBucketItemList;
		this.m_allBucketItemListWODecorated = original.m_allBucketItemListWODecorated;
		this.m_allBucketItemListWODecoratedNUnAvailable = original.m_allBucketItemListWODecoratedNUnAvailable;
		this.m_allBucketItemListWOUnAvailable = original.m_allBucketItemListWOUnAvailable;
		this.m_compatibleItemList = original.m_compatibleItemList;
		this.m_defaultItemList = original.m_defaultItemList;
		this.m_IsFavoriteBucket = original.m_IsFavoriteBucket;
	}

	/// <summary>
	/// Example: items a.dat in colors 4 and 1 and b.dat in color 4 give {a.dat: {4, 1}, b.dat:
	/// {4}}; a repeated pair collapses in the set.
	/// </summary>
	private void buildAvailableColorDic()
	{
		this.m_AvailableColorDic = new Dictionary<string, HashSet<int>>();
		using (List<BucketItem>.Enumerator enumerator = this.AllBucketItemList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BucketItem item = enumerator.Current;
				HashSet<int> colorCodes;
				if (!this.m_AvailableColorDic.TryGetValue(item.ModelFileName, out colorCodes))
				{
					colorCodes = new HashSet<int>();
					this.m_AvailableColorDic.Add(item.ModelFileName, colorCodes);
				}
				colorCodes.Add(item.ColorCode);
			}
		}
	}

	/// <summary>
	/// Chooses the view once and caches it until m_defaultItemList is set to null. The combined
	/// filter applies only to buckets that are neither custom nor colored; such buckets fall
	/// through to the decorated-only filter if that option is on, and otherwise to the full list.
	/// Example: both hide options on with IsCustomBricks true gives AllBucketItemListWODecorated.
	/// </summary>
	public List<BucketItem> DefaultBucketItemList
	{
		get
		{
			if (this.m_defaultItemList == null)
			{
				if (Preferences.Instance.BelleMexConfig.IsHideDecoratedinBuildingPalette && Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette && !this.IsCustomBricks && !this.IsHavingColoredBricks)
				{
					this.m_defaultItemList = this.AllBucketItemListWODecoratedNUnAvailable;
				}
				else if (Preferences.Instance.BelleMexConfig.IsHideDecoratedinBuildingPalette)
				{
					this.m_defaultItemList = this.AllBucketItemListWODecorated;
				}
				else if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette && !this.IsHavingColoredBricks && !this.IsCustomBricks)
				{
					this.m_defaultItemList = this.AllBucketItemListWOUnAvailable;
				}
				else
				{
					this.m_defaultItemList = this.m_allBucketItemList;
				}
			}
			return this.m_defaultItemList;
		}
	}

	public List<BucketItem> AllBucketItemList
	{
		get
		{
			return this.m_allBucketItemList;
		}
	}

	/// <summary>
	/// Keeps items with no part mapping as well as those whose first mapping is not decorated.
	/// </summary>
	private List<BucketItem> AllBucketItemListWODecorated
	{
		get
		{
			if (this.m_allBucketItemListWODecorated == null)
			{
				this.m_allBucketItemListWODecorated = new List<BucketItem>();
				using (List<BucketItem>.Enumerator enumerator = this.m_allBucketItemList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BucketItem item = enumerator.Current;
						PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(item.ModelFileName);
						if (partInfo == null || !partInfo.isDecorated)
						{
							this.m_allBucketItemListWODecorated.Add(item);
						}
					}
				}
			}
			return this.m_allBucketItemListWODecorated;
		}
	}

	/// <summary>
	/// Depends on the current building palette color, so OnHandleCurrentColorChaged sets it to
	/// null. An item with color code 16 stays only if its meta info lists the palette color's BL
	/// color id among AvailableColors; an item with any other code stays only if that code equals
	/// the palette color's LDraw code. Code-16 items whose meta info or color list is null are left
	/// out.
	/// </summary>
	private List<BucketItem> AllBucketItemListWOUnAvailable
	{
		get
		{
			if (this.m_allBucketItemListWOUnAvailable == null)
			{
				this.m_allBucketItemListWOUnAvailable = new List<BucketItem>();
				using (List<BucketItem>.Enumerator enumerator = this.m_allBucketItemList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BucketItem item = enumerator.Current;
						if (item.ColorCode == 16)
						{
							if (BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(item.ModelName) != null && BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(item.ModelName).AvailableColors != null)
							{
								using (List<BLBrickColorInfo>.Enumerator colorEnumerator = BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(item.ModelName).AvailableColors.GetEnumerator())
								{
									while (colorEnumerator.MoveNext())
									{
										BLBrickColorInfo colorInfo = colorEnumerator.Current;
										if (colorInfo.colorId == BelleMex.Instance.BuildingPaletteColor.BLColorID)
										{
											this.m_allBucketItemListWOUnAvailable.Add(item);
											break;
										}
									}
								}
							}
						}
						else if (item.ColorCode == BelleMex.Instance.BuildingPaletteColor.LDrawColorCode)
						{
							this.m_allBucketItemListWOUnAvailable.Add(item);
						}
					}
				}
			}
			return this.m_allBucketItemListWOUnAvailable;
		}
	}

	/// <summary>
	/// Combines both filters, except that an item with no part mapping is left out here, whereas
	/// AllBucketItemListWODecorated keeps it.
	/// </summary>
	private List<BucketItem> AllBucketItemListWODecoratedNUnAvailable
	{
		get
		{
			if (this.m_allBucketItemListWODecoratedNUnAvailable == null)
			{
				this.m_allBucketItemListWODecoratedNUnAvailable = new List<BucketItem>();
				using (List<BucketItem>.Enumerator enumerator = this.m_allBucketItemList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BucketItem item = enumerator.Current;
						PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(item.ModelFileName);
						if (partInfo != null)
						{
							if (!partInfo.isDecorated)
							{
								if (item.ColorCode == 16)
								{
									if (BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(item.ModelName) != null && BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(item.ModelName).AvailableColors != null)
									{
										using (List<BLBrickColorInfo>.Enumerator colorEnumerator = BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(item.ModelName).AvailableColors.GetEnumerator())
										{
											while (colorEnumerator.MoveNext())
											{
												BLBrickColorInfo colorInfo = colorEnumerator.Current;
												if (colorInfo.colorId == BelleMex.Instance.BuildingPaletteColor.BLColorID)
												{
													this.m_allBucketItemListWODecoratedNUnAvailable.Add(item);
													break;
												}
											}
										}
									}
								}
								else if (item.ColorCode == BelleMex.Instance.BuildingPaletteColor.LDrawColorCode)
								{
									this.m_allBucketItemListWODecoratedNUnAvailable.Add(item);
								}
							}
						}
					}
				}
			}
			return this.m_allBucketItemListWODecoratedNUnAvailable;
		}
	}

	/// <summary>
	/// Groups the visible items by base item number; it reads CachedBucketItemList, so the current
	/// search and counting filter apply. Items with no part mapping are left out. Each group gets a
	/// newly created representative item as its key.
	/// </summary>
	public Dictionary<BucketItem, List<BucketItem>> GroupedBucketItemList
	{
		get
		{
			if (this.m_GroupedBucketItemList == null)
			{
				this.m_GroupedBucketItemList = new Dictionary<BucketItem, List<BucketItem>>();
				Dictionary<string, List<BucketItem>> itemsByBaseItemNo = new Dictionary<string, List<BucketItem>>();
				List<BucketItem> group;
				foreach (BucketItem item in this.CachedBucketItemList)
				{
					PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(item.ModelFileName);
					if (partInfo != null)
					{
						if (!itemsByBaseItemNo.TryGetValue(partInfo.baseStudioItemNo, out group))
						{
							group = new List<BucketItem>();
							itemsByBaseItemNo.Add(partInfo.baseStudioItemNo, group);
						}
						group.Add(item);
					}
				}
				foreach (KeyValuePair<string, List<BucketItem>> entry in itemsByBaseItemNo)
				{
					BucketItem representative = new BucketItem();
					// A group whose members all have a color alpha other than 1 gets color code 47
					// for its representative; one fully opaque member is enough to give 15.
					bool noOpaqueMember = true;
					for (int i = 0; i < entry.Value.Count; i++)
					{
						BucketItem member = entry.Value[i];
						if (ColorLibrary.Instance.GetColorForLDrawCode(member.ColorCode).a == 1f)
						{
							noOpaqueMember = false;
							break;
						}
					}
					if (noOpaqueMember)
					{
						representative.ColorCode = 47;
					}
					else
					{
						representative.ColorCode = 15;
					}
					representative.IsGroupRepresentative = true;
					PartInfo basePartInfo = PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(entry.Key);
					// The representative takes the base part's LDraw number and description when
					// that mapping exists, otherwise only the first member's file name.
					if (basePartInfo != null && !string.IsNullOrEmpty(basePartInfo.ldrawItemNo))
					{
						representative.ModelFileName = basePartInfo.ldrawItemNo;
						representative.Description = basePartInfo.description;
					}
					else
					{
						representative.ModelFileName = entry.Value[0].ModelFileName;
					}
					// If Add throws, the exception and the representative's file name are logged
					// and that group is left out of the map.
					try
					{
						this.m_GroupedBucketItemList.Add(representative, entry.Value);
					}
					catch (Exception exception)
					{
						Debug.LogException(exception);
						Debug.Log(this.bucketName + ": " + representative.ModelFileName);
					}
				}
			}
			return this.m_GroupedBucketItemList;
		}
	}

	public StudioColor StudioColor
	{
		get;
		set;
	}

	public bool IsExpanding
	{
		get;
		set;
	}

	public string PalettePath
	{
		get;
		set;
	}

	public bool IsFavoriteBucket
	{
		get
		{
			return this.m_IsFavoriteBucket;
		}
		set
		{
			if (this.m_IsFavoriteBucket != value)
			{
				this.m_IsFavoriteBucket = value;
			}
		}
	}

	public bool IsCoupledBrickBucket
	{
		get
		{
			return this.isCoupledBrickBucket;
		}
		set
		{
			this.isCoupledBrickBucket = value;
			if (this.isCoupledBrickBucket)
			{
				// With exactly one selected part, the default view's contents are replaced by one
				// item per part coupled with it, then the last search is rerun. Since
				// DefaultBucketItemList returns a shared reference, Clear and Add change whichever
				// list it points to, which may be the master list.
				EventDelegate.Add(SelectionManager.Instance.onChanged, delegate
				{
					if (SelectionManager.Instance.SelectingCount == 1)
					{
						this.DefaultBucketItemList.Clear();
						ICollection<string> coupledItems = CoupledBrickManager.Instacne.getCoupledItems(SelectionManager.Instance.SelectingList[0].PartName);
						if (coupledItems != null)
						{
							using (IEnumerator<string> enumerator = coupledItems.GetEnumerator())
							{
								while (enumerator.MoveNext())
								{
									string partName = enumerator.Current;
									// Coupled items get only a file name and, when mapped, a BL
									// number and description; their color code and qty keep
									// BucketItem's defaults.
									BucketItem bucketItem = new BucketItem();
									bucketItem.ModelFileName = partName;
									PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(partName);
									if (partInfo != null)
									{
										bucketItem.ModelName = partInfo.blItemNo;
										bucketItem.Description = partInfo.description;
									}
									this.DefaultBucketItemList.Add(bucketItem);
								}
							}
						}
						// Reruns the search before onChange so listeners see results built from
						// the new contents; onChange then runs OnChanged, which drops the default
						// view and searches again.
						this.getBucketItemList(this.lastKeyword);
						if (this.onChange != null)
						{
							this.onChange();
						}
					}
					else if (this.DefaultBucketItemList.Count != 0)
					{
						this.DefaultBucketItemList.Clear();
						this.cachedBucketItemList = this.DefaultBucketItemList;
						this.m_GroupedBucketItemList = null;
						this.cachedSearchResultMap.Clear();
						if (this.onChange != null)
						{
							this.onChange();
						}
					}
				});
			}
		}
	}

	public bool IsMetaCategory
	{
		get
		{
			return this.isMetaCategory;
		}
		set
		{
			this.isMetaCategory = value;
		}
	}

	public int Index
	{
		get
		{
			return this.mIndex;
		}
		set
		{
			this.mIndex = value;
		}
	}

	public int SubIndex
	{
		get
		{
			return this.mSubIndex;
		}
		set
		{
			this.mSubIndex = value;
		}
	}

	public int SortingIndex
	{
		get
		{
			return this.mSortingIndex;
		}
		set
		{
			this.mSortingIndex = value;
		}
	}

	public bool IsCategory
	{
		get
		{
			return this.isCategory;
		}
		set
		{
			this.isCategory = value;
		}
	}

	public bool IsChanged
	{
		get
		{
			return this.isChanged;
		}
		set
		{
			this.isChanged = value;
		}
	}

	public bool IsLoaded
	{
		get
		{
			return this.isLoaded;
		}
		set
		{
			this.isLoaded = value;
		}
	}

	public bool IsHavingColoredBricks
	{
		get;
		set;
	}

	public bool IsCustomBricks
	{
		get;
		set;
	}

	public bool IsUsingBrickCounting
	{
		get;
		set;
	}

	public bool IsUsingGroupedBrick
	{
		get;
		set;
	}

	public bool IsAContestPalette
	{
		get;
		set;
	}

	public bool IsASubmodelPalette
	{
		get;
		set;
	}

	/// <summary>
	/// Setting the name marks the bucket changed; loadFromLocal instead writes the field directly
	/// and keeps a name that is already set.
	/// </summary>
	public string BucketName
	{
		get
		{
			return this.bucketName;
		}
		set
		{
			this.bucketName = value;
			this.isChanged = true;
		}
	}

	/// <summary>
	/// Outside counting mode, or with no loaded file, returns the stored result list itself. In
	/// counting mode it writes each item's usedQty from the loaded model's usage, keyed by file
	/// name, '_' and color code, and returns a new list of items with stock left. Example: qty 3
	/// with 2 used stays with usedQty 2; with 3 used it is left out; a missing key counts as 0
	/// used.
	/// </summary>
	public List<BucketItem> CachedBucketItemList
	{
		get
		{
			// Uses the same static lock as the search fill in getBucketItemList, so the list is
			// not refilled while it is being counted.
			lock (Bucket.syncRoot)
			{
				if (BelleMex.Instance.LoadedFile != null && this.IsUsingBrickCounting)
				{
					Dictionary<string, int> itemToQtyDic = LoadedModelPartManager.Instance.itemToQtyDic;
					List<BucketItem> remainingItems = new List<BucketItem>();
					for (int i = 0; i < this.cachedBucketItemList.Count; i++)
					{
						int usedQty = 0;
						itemToQtyDic.TryGetValue(this.cachedBucketItemList[i].ModelFileName + "_" + this.cachedBucketItemList[i].ColorCode, out usedQty);
						this.cachedBucketItemList[i].usedQty = usedQty;
						if (this.cachedBucketItemList[i].qty > usedQty)
						{
							remainingItems.Add(this.cachedBucketItemList[i]);
						}
					}
					return remainingItems;
				}
			}
			return this.cachedBucketItemList;
		}
	}

	/// <summary>
	/// Drops every search result and the chosen default view, then reruns the last search so
	/// cachedBucketItemList reflects the current items and filter options.
	/// </summary>
	private void OnChanged()
	{
		this.cachedSearchResultMap.Clear();
		this.m_defaultItemList = null;
		this.getBucketItemList(this.lastKeyword);
	}

	/// <summary>
	/// Orders different parts by parent category index, then plain before 'pattern' descriptions,
	/// then NumberList values pairwise, then descriptions without a leading '~' first, then
	/// description text; equal file names go straight to the color keys. Colors sort by category,
	/// group, brightness and code, and a null StudioColor on either side makes the pair equal.
	/// Example: same category, neither patterned, NumberList [1,2] against [1,4] gives 2 - 4 = -2,
	/// so the first sorts first.
	/// </summary>
	public static int BucketCompare(BucketItem x, BucketItem y)
	{
		int result = 0;
		if (!x.ModelFileName.Equals(y.ModelFileName))
		{
			// Category order applies only when both items have a parent category; otherwise this
			// step is skipped.
			if (x.ParentCategory != null && y.ParentCategory != null)
			{
				result = x.ParentCategory.Index - y.ParentCategory.Index;
				if (result != 0)
				{
					return result;
				}
			}
			bool xHasPattern = x.DescriptionLowerCase.Contains("pattern");
			bool yHasPattern = y.DescriptionLowerCase.Contains("pattern");
			if (!xHasPattern && yHasPattern)
			{
				return -1;
			}
			if (xHasPattern && !yHasPattern)
			{
				return 1;
			}
			// Only the shared prefix of the two number lists is compared; if it ties, the longer
			// list gets no extra weight and the later steps decide.
			int sharedNumberCount = Mathf.Min(x.NumberList.Count, y.NumberList.Count);
			for (int i = 0; i < sharedNumberCount; i++)
			{
				result = x.NumberList[i] - y.NumberList[i];
				if (result != 0)
				{
					return result;
				}
			}
			bool xStartsWithTilde = x.DescriptionLowerCase.StartsWith("~");
			bool yStartsWithTilde = y.DescriptionLowerCase.StartsWith("~");
			if (!xStartsWithTilde && yStartsWithTilde)
			{
				return -1;
			}
			if (xStartsWithTilde && !yStartsWithTilde)
			{
				return 1;
			}
			result = x.DescriptionLowerCase.CompareTo(y.DescriptionLowerCase);
			if (result != 0)
			{
				return result;
			}
		}
		if (x.StudioColor == null || y.StudioColor == null)
		{
			return 0;
		}
		result = x.StudioColor.CategoryIndex - y.StudioColor.CategoryIndex;
		if (result != 0)
		{
			return result;
		}
		result = x.StudioColor.ColorGroupIndex - y.StudioColor.ColorGroupIndex;
		if (result != 0)
		{
			return result;
		}
		// Maps the float difference to -1, 0 or 1, so a brightness gap below 1 still orders the
		// pair instead of being lost in an int conversion.
		result = ((x.StudioColor.Brightness - y.StudioColor.Brightness <= 0f) ? ((x.StudioColor.Brightness - y.StudioColor.Brightness >= 0f) ? 0 : -1) : 1);
		if (result != 0)
		{
			return result;
		}
		result = x.ColorCode - y.ColorCode;
		if (result != 0)
		{
			return result;
		}
		return 0;
	}

	/// <summary>
	/// Both color-dependent lists are dropped on a palette color change. An event is raised only
	/// when the default view was one of them, because otherwise the visible list does not depend on
	/// the color.
	/// </summary>
	private void OnHandleCurrentColorChaged(int colorCode)
	{
		bool defaultListDropped = false;
		if (this.DefaultBucketItemList == this.m_allBucketItemListWOUnAvailable || this.DefaultBucketItemList == this.m_allBucketItemListWODecoratedNUnAvailable)
		{
			this.m_defaultItemList = null;
			defaultListDropped = true;
		}
		this.m_allBucketItemListWOUnAvailable = null;
		this.m_allBucketItemListWODecoratedNUnAvailable = null;
		if (defaultListDropped && this.onChange != null)
		{
			this.onChange();
		}
	}

	/// <summary>
	/// Removes the two outside subscriptions added in the constructor; the bucket's own OnChanged
	/// handler on onChange stays.
	/// </summary>
	public void OnDestroy()
	{
		BelleMex.Instance.onChangedBuildingPaletteColor -= new BelleMex.IntDelegate(this.OnHandleCurrentColorChaged);
		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= new BelleMexConfig.VoidDelegate(this.OnChanged);
	}

	/// <summary>
	/// A duplicate, found by Contains and so by BucketItem equality, changes nothing unless brick
	/// counting is on; then the stored item's qty rises by 1 when the passed qty is 0 or less, else
	/// by the passed qty. Example: stored qty 2 and passed qty 3 give 5. A new item gets qty 1 in
	/// counting mode if it has none, takes this bucket as parent unless updateParent is false, and
	/// takes the submodel flag.
	/// </summary>
	public void addItem(BucketItem item, bool updateCached = true, bool updateParent = true)
	{
		if (this.m_allBucketItemList.Contains(item))
		{
			if (this.IsUsingBrickCounting)
			{
				if (item.qty <= 0)
				{
					this.m_allBucketItemList.Find((BucketItem x) => x.Equals(item)).qty++;
				}
				else
				{
					this.m_allBucketItemList.Find((BucketItem x) => x.Equals(item)).qty += item.qty;
				}
				this.m_defaultItemList = null;
				this.m_allBucketItemListWODecorated = null;
				this.m_allBucketItemListWODecoratedNUnAvailable = null;
				this.m_allBucketItemListWOUnAvailable = null;
				this.isChanged = true;
				// With updateCached false the list stays unsorted and no event is raised until
				// UpdateCache is called.
				if (updateCached)
				{
					this.UpdateCache();
				}
			}
			return;
		}
		if (this.IsUsingBrickCounting && item.qty <= 0)
		{
			item.qty = 1;
		}
		if (updateParent)
		{
			item.ParentCategory = this;
		}
		item.IsASubmodelItem = this.IsASubmodelPalette;
		this.m_allBucketItemList.Add(item);
		// Add appends, so when the count goes over Capacity the item removed is the one just
		// added.
		if (this.Capacity > 0 && this.m_allBucketItemList.Count > this.Capacity)
		{
			this.m_allBucketItemList.RemoveAt(this.m_allBucketItemList.Count - 1);
		}
		this.m_defaultItemList = null;
		this.m_allBucketItemListWODecorated = null;
		this.m_allBucketItemListWODecoratedNUnAvailable = null;
		this.m_allBucketItemListWOUnAvailable = null;
		this.isChanged = true;
		if (updateCached)
		{
			this.UpdateCache();
		}
	}

	/// <summary>
	/// Re-sorts the whole master list with BucketCompare, drops the color map and raises onChange,
	/// which in turn rebuilds the default view and reruns the last search.
	/// </summary>
	public void UpdateCache()
	{
		this.m_allBucketItemList.Sort(new Comparison<BucketItem>(Bucket.BucketCompare));
		this.m_AvailableColorDic = null;
		if (this.onChange != null)
		{
			this.onChange();
		}
	}

	/// <summary>
	/// Recomputed lazily while the cached value is -1; code that changes pin state or empties the
	/// list sets it back to -1.
	/// </summary>
	private int NonPinStartIndex
	{
		get
		{
			if (this.m_nonPinStartIndex < 0)
			{
				this.UpdatePinIndex();
			}
			return this.m_nonPinStartIndex;
		}
	}

	/// <summary>
	/// Call after flipping item.IsPin. A newly pinned item moves to the end of the pinned block and
	/// the index is reset to count it; an unpinned item is moved by addItemToFirst to the first
	/// unpinned slot, computed after it leaves the list. Example: [P1, P2, A, B] with B pinned
	/// becomes [P1, P2, B, A], and the next non-pin start is 3.
	/// </summary>
	public void UpdatePinInfo(BucketItem item)
	{
		if (item.IsPin)
		{
			this.m_allBucketItemList.Remove(item);
			this.m_allBucketItemList.Insert(this.NonPinStartIndex, item);
			this.m_nonPinStartIndex = -1;
			if (this.onChange != null)
			{
				this.onChange();
			}
		}
		else
		{
			this.m_nonPinStartIndex = -1;
			this.addItemToFirst(item);
		}
	}

	private void UpdatePinIndex()
	{
		if (this.m_allBucketItemList.Count == 0)
		{
			this.m_nonPinStartIndex = 0;
		}
		else
		{
			// Finds the first non-pinned index; Count when every item is pinned.
			for (int i = 0; i <= this.m_allBucketItemList.Count; i++)
			{
				this.m_nonPinStartIndex = i;
				if (i == this.m_allBucketItemList.Count || !this.m_allBucketItemList[i].IsPin)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Puts an item just after the pinned block. An item already present moves there unless it is
	/// pinned, raising only an event. A new item is inserted there, the last item is trimmed when
	/// over Capacity, and the derived views are reset. The cached non-pin index is not reset, since
	/// inserting an unpinned item at it leaves the pinned count unchanged.
	/// </summary>
	public void addItemToFirst(BucketItem item)
	{
		if (this.m_allBucketItemList.Contains(item))
		{
			if (this.m_allBucketItemList[this.m_allBucketItemList.IndexOf(item)].IsPin)
			{
				return;
			}
			this.m_allBucketItemList.Remove(item);
			this.m_allBucketItemList.Insert(this.NonPinStartIndex, item);
			if (this.onChange != null)
			{
				this.onChange();
			}
		}
		else
		{
			item.ParentCategory = this;
			if (this.m_allBucketItemList.Count == 0)
			{
				this.m_allBucketItemList.Add(item);
			}
			else
			{
				this.m_allBucketItemList.Insert(this.NonPinStartIndex, item);
			}
			if (this.Capacity > 0 && this.m_allBucketItemList.Count > this.Capacity)
			{
				this.m_allBucketItemList.RemoveAt(this.m_allBucketItemList.Count - 1);
			}
			this.m_defaultItemList = null;
			this.m_allBucketItemListWODecorated = null;
			this.m_allBucketItemListWODecoratedNUnAvailable = null;
			this.m_allBucketItemListWOUnAvailable = null;
			this.isChanged = true;
			if (this.onChange != null)
			{
				this.onChange();
			}
		}
	}

	/// <summary>
	/// Removes the item from the master list and from every built filtered view in place instead of
	/// nulling them, so m_defaultItemList, which points at one of them, stays current. Search
	/// results are dropped only through onChange, so with notifyEvent false cached searches still
	/// hold the item until the next change.
	/// </summary>
	public void removeItem(BucketItem item, bool notifyEvent = true)
	{
		this.m_allBucketItemList.Remove(item);
		if (this.m_allBucketItemListWODecorated != null)
		{
			this.m_allBucketItemListWODecorated.Remove(item);
		}
		if (this.m_allBucketItemListWODecoratedNUnAvailable != null)
		{
			this.m_allBucketItemListWODecoratedNUnAvailable.Remove(item);
		}
		if (this.m_allBucketItemListWOUnAvailable != null)
		{
			this.m_allBucketItemListWOUnAvailable.Remove(item);
		}
		this.isChanged = true;
		if (this.onChange != null && notifyEvent)
		{
			this.onChange();
		}
	}

	/// <summary>
	/// Empties the master list and resets every derived view, the pin index and the search cache;
	/// with notify false the current result list and listeners are left as they were.
	/// </summary>
	public void clear(bool notify = true)
	{
		this.m_allBucketItemList.Clear();
		this.m_nonPinStartIndex = -1;
		this.m_defaultItemList = null;
		this.m_allBucketItemListWODecorated = null;
		this.m_allBucketItemListWODecoratedNUnAvailable = null;
		this.m_allBucketItemListWOUnAvailable = null;
		this.cachedSearchResultMap.Clear();
		this.isChanged = true;
		if (this.onChange != null && notify)
		{
			this.onChange();
		}
	}

	public void NotifyOnChanged()
	{
		if (this.onChange != null)
		{
			this.onChange();
		}
	}

	/// <summary>
	/// Reads only the first two bytes, each compared with the first char of a single-character
	/// flag. The first must be the colored or non-colored flag; the second sets submodel, grouped
	/// or counting mode, and a space sets none. Mode flags are only ever set to true here. Example:
	/// bytes '~' and '*' set IsHavingColoredBricks and IsUsingBrickCounting.
	/// </summary>
	public bool CheckFileIsValid(string path)
	{
		if (!StudioArchiveManager.Instance.Exists(path))
		{
			return false;
		}
		byte[] header;
		if (!StudioArchiveManager.Instance.ReadBytes(path, out header, 2))
		{
			return false;
		}
		if (header[0] != Bucket.PALETTE_FLAG0_COLORED[0] && header[0] != Bucket.PALETTE_FLAG0_NON_COLORED[0])
		{
			return false;
		}
		this.isChanged = false;
		if (header[0] == Bucket.PALETTE_FLAG0_COLORED[0])
		{
			this.IsHavingColoredBricks = true;
		}
		else
		{
			this.IsHavingColoredBricks = false;
		}
		if (header[1] == Bucket.PALETTE_FLAG1_SUBMODEL[0])
		{
			this.IsASubmodelPalette = true;
		}
		if (header[1] == Bucket.PALETTE_FLAG1_GROUPED[0])
		{
			this.IsUsingGroupedBrick = true;
		}
		if (header[1] == Bucket.PALETTE_FLAG1_COUNTING[0])
		{
			this.IsUsingBrickCounting = true;
		}
		return true;
	}

	/// <summary>
	/// True only for an existing file whose first byte is the finished-contest flag and which the
	/// contest config has not yet marked as copied.
	/// </summary>
	public static bool CheckShouldCopyFinishedContestToCustom(string path)
	{
		if (!StudioArchiveManager.Instance.Exists(path))
		{
			return false;
		}
		byte[] header;
		if (!StudioArchiveManager.Instance.ReadBytes(path, out header, 2))
		{
			return false;
		}
		if (header[0] != Bucket.PALETTE_FLAG_FINISHED_CONTEST[0])
		{
			return false;
		}
		return !Preferences.Instance.ContestConfig.IsFinishedContestCopied(path);
	}

	/// <summary>
	/// The path falls back to PalettePath, then to the Folders subdirectory of the bucket folder,
	/// named after BucketName with '/' replaced by '&amp;'; the name 'Bricks/Plates' loads
	/// 'Folders/Bricks&amp;Plates'. A missing or empty file, or one whose first line has no colored
	/// or non-colored flag, leaves the bucket untouched.
	/// </summary>
	public void loadFromLocal(string path = null)
	{
		if (path == null)
		{
			path = this.PalettePath;
			if (path == null)
			{
				path = StudioPathInfoManager.BucketFolderDirectory + "Folders/" + this.BucketName.Replace('/', '&');
			}
		}
		if (!StudioArchiveManager.Instance.Exists(path))
		{
			return;
		}
		int lineIndex = 0;
		BucketItem bucketItem = null;
		string[] lines = StudioArchiveManager.Instance.ReadAllLines(path);
		if (lines.Length == 0)
		{
			return;
		}
		if (!lines[lineIndex].StartsWith(Bucket.PALETTE_FLAG0_COLORED) && !lines[lineIndex].StartsWith(Bucket.PALETTE_FLAG0_NON_COLORED))
		{
			return;
		}
		// The header line is flag0, then flag1, then the name from index 2. Example: '~+Windows'
		// sets grouped mode and gives the name 'Windows'.
		if (lines[lineIndex].StartsWith(Bucket.PALETTE_FLAG0_COLORED + Bucket.PALETTE_FLAG1_GROUPED) || lines[lineIndex].StartsWith(Bucket.PALETTE_FLAG0_NON_COLORED + Bucket.PALETTE_FLAG1_GROUPED))
		{
			this.IsUsingGroupedBrick = true;
		}
		if (lines[lineIndex].StartsWith(Bucket.PALETTE_FLAG0_COLORED + Bucket.PALETTE_FLAG1_SUBMODEL) || lines[lineIndex].StartsWith(Bucket.PALETTE_FLAG0_NON_COLORED + Bucket.PALETTE_FLAG1_SUBMODEL))
		{
			this.IsASubmodelPalette = true;
		}
		if (lines[lineIndex].StartsWith(Bucket.PALETTE_FLAG0_COLORED + Bucket.PALETTE_FLAG1_COUNTING) || lines[lineIndex].StartsWith(Bucket.PALETTE_FLAG0_NON_COLORED + Bucket.PALETTE_FLAG1_COUNTING))
		{
			this.IsUsingBrickCounting = true;
		}
		if (string.IsNullOrEmpty(this.bucketName))
		{
			this.bucketName = lines[lineIndex].Substring(2);
		}
		lineIndex = 1;
		// Index lines are optional. A parse failure leaves the default and lineIndex unchanged, so that
		// line is then read as content.
		try
		{
			this.mIndex = int.Parse(lines[lineIndex]);
			lineIndex++;
		}
		catch
		{
		}
		try
		{
			this.mSubIndex = int.Parse(lines[lineIndex]);
			lineIndex++;
		}
		catch
		{
		}
		// Keys of items already added, as lower-case file name, '_' and color code, so a part
		// listed twice in the same color is loaded once.
		HashSet<string> addedKeys = new HashSet<string>();
		for (int i = lineIndex; i < lines.Length; i++)
		{
			string line = lines[i];
			// Favorite lines hold ';'-separated values after the first space. int.Parse accepts
			// the leading space that Substring keeps, and the empty value after the trailing ';'
			// written by write is skipped. Favorite_BL values are 'a,b' pairs, and a pair without
			// exactly two parts is skipped.
			if (line.StartsWith("Favorite_"))
			{
				string[] values = line.Substring(line.IndexOf(' ')).Split(new char[]
				{
					';'
				});
				if (line.StartsWith("Favorite_Shape "))
				{
					for (int j = 0; j < values.Length; j++)
					{
						string value = values[j];
						if (!string.IsNullOrEmpty(value))
						{
							this.FavoriteCategoryList_Shape.Add(int.Parse(value));
						}
					}
				}
				else if (line.StartsWith("Favorite_BL "))
				{
					for (int j = 0; j < values.Length; j++)
					{
						string value = values[j];
						if (!string.IsNullOrEmpty(value))
						{
							string[] pair = value.Split(new char[]
							{
								','
							});
							if (pair.Length == 2)
							{
								this.FavoriteCategoryList_BL.Add(new KeyValuePair<int, int>(int.Parse(pair[0]), int.Parse(pair[1])));
							}
						}
					}
				}
				else if (line.StartsWith("Favorite_Color "))
				{
					for (int j = 0; j < values.Length; j++)
					{
						string value = values[j];
						if (!string.IsNullOrEmpty(value))
						{
							this.FavoriteCategoryList_Color.Add(int.Parse(value));
						}
					}
				}
			}
			else if (line.StartsWith("0 "))
			{
				if (bucketItem != null)
				{
					// When a BL mapping exists its number and description replace the stored ones,
					// so the description from the file survives only for unmapped parts.
					string blItemNo = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(bucketItem.ModelFileName);
					string blDescription = PartIdInfoManager.Instance.GetBLDescriptionFromLDrawItemNo(bucketItem.ModelFileName);
					if (!string.IsNullOrEmpty(blItemNo))
					{
						bucketItem.ModelName = blItemNo;
						bucketItem.Description = blDescription;
					}
					if (!addedKeys.Contains(bucketItem.ModelFileName.ToLower() + "_" + bucketItem.ColorCode))
					{
						addedKeys.Add(bucketItem.ModelFileName + "_" + bucketItem.ColorCode);
						bucketItem.IsASubmodelItem = this.IsASubmodelPalette;
						this.m_allBucketItemList.Add(bucketItem);
					}
					bucketItem = null;
				}
				bucketItem = new BucketItem();
				// File names are lower-cased so the duplicate key built from them matches whatever
				// case the file uses.
				bucketItem.ModelFileName = line.Substring(2).ToLower();
			}
			else if (line.StartsWith("1 "))
			{
				if (bucketItem != null)
				{
					// One Replace pass turns each pair of spaces into one, so a run of four spaces
					// becomes two.
					bucketItem.Description = line.Substring(2).Replace("  ", " ");
				}
			}
			else if (line.StartsWith("2 "))
			{
				if (bucketItem != null)
				{
					bucketItem.ColorCode = int.Parse(line.Substring(2).ToLower().Replace("  ", " "));
				}
			}
			else if (line.StartsWith("3 "))
			{
				if (bucketItem != null)
				{
					bucketItem.ColorCode = int.Parse(line.Substring(2).ToLower().Replace("  ", " "));
				}
			}
			else if (line.StartsWith("4 "))
			{
				if (bucketItem != null)
				{
					bucketItem.qty = int.Parse(line.Substring(2).ToLower().Replace("  ", " "));
				}
			}
			else if (line.StartsWith("5 ") && bucketItem != null)
			{
				string[] options = line.Substring(2).ToLower().Trim().Split(new char[]
				{
					' '
				});
				for (int k = 0; k < options.Length; k++)
				{
					string option = options[k];
					if (option == "pin")
					{
						bucketItem.IsPin = true;
					}
				}
			}
		}
		// The last record has no following '0 ' line to store it, so it is stored after the loop.
		if (bucketItem != null)
		{
			string blItemNo = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(bucketItem.ModelFileName);
			string blDescription = PartIdInfoManager.Instance.GetBLDescriptionFromLDrawItemNo(bucketItem.ModelFileName);
			if (blItemNo != null)
			{
				bucketItem.ModelName = blItemNo;
				bucketItem.Description = blDescription;
			}
			bucketItem.IsASubmodelItem = this.IsASubmodelPalette;
			this.m_allBucketItemList.Add(bucketItem);
		}
		// Points the result list at the default view and drops the grouped map; loading raises no
		// onChange.
		this.getBucketItemList(null);
		bucketItem = null;
		this.isLoaded = true;
		this.isChanged = false;
		// With IgnoreSorting the file's order is kept, including pinned items where write put
		// them.
		if (!this.IgnoreSorting)
		{
			this.m_allBucketItemList.Sort(new Comparison<BucketItem>(Bucket.BucketCompare));
		}
	}

	/// <summary>
	/// Marks the bucket loaded and unchanged without reading a file, then sorts and notifies
	/// through UpdateCache.
	/// </summary>
	public void loadFromCode()
	{
		this.isLoaded = true;
		this.isChanged = false;
		this.UpdateCache();
	}

	/// <summary>
	/// A null or empty keyword selects the default view itself. Other keywords are lower-cased,
	/// trimmed and, with quotes removed, checked for the =compatible(x) and =id(x) forms; anything
	/// else becomes a word search whose result is cached under the normalized keyword.
	/// </summary>
	public List<BucketItem> getBucketItemList(string keyword)
	{
		this.lastKeyword = keyword;
		if (keyword == null || keyword.Length == 0)
		{
			this.cachedBucketItemList = this.DefaultBucketItemList;
			this.m_GroupedBucketItemList = null;
			return this.cachedBucketItemList;
		}
		keyword = keyword.ToLower();
		keyword = keyword.Replace("  ", " ");
		keyword = keyword.Trim();
		string input;
		MatchCollection matchCollection;
		input = keyword.ToLower().Replace("\"", string.Empty);
		matchCollection = Regex.Matches(input, "^=compatible\\(\\w+\\)$");
		if (matchCollection.Count >= 1)
		{
			if (this.m_compatibleItemList == null)
			{
				this.m_compatibleItemList = new List<BucketItem>();
			}
			this.cachedBucketItemList = this.m_compatibleItemList;
			this.cachedBucketItemList.Clear();
			this.m_GroupedBucketItemList = null;
			// '=compatible(' is 12 characters, so '=compatible(3001)' gives '3001)' and then
			// '3001'.
			string itemNo = input.Substring(12);
			itemNo = itemNo.Substring(0, itemNo.Length - 1);
			PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(itemNo);
			if (partInfo != null && !string.IsNullOrEmpty(partInfo.ldrawItemNo))
			{
				// Keeps default-view items whose file name is in the coupled set of that part's
				// LDraw number.
				ICollection<string> coupledItems = CoupledBrickManager.Instacne.getCoupledItems(partInfo.ldrawItemNo);
				if (coupledItems != null)
				{
					using (List<BucketItem>.Enumerator enumerator = this.DefaultBucketItemList.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							BucketItem item = enumerator.Current;
							if (coupledItems.Contains(item.ModelFileName))
							{
								this.cachedBucketItemList.Add(item);
							}
						}
					}
				}
			}
			return this.cachedBucketItemList;
		}
		matchCollection = Regex.Matches(input, "^=id\\(\\w+\\)$");
		if (matchCollection.Count >= 1)
		{
			if (this.m_compatibleItemList == null)
			{
				this.m_compatibleItemList = new List<BucketItem>();
			}
			this.cachedBucketItemList = this.m_compatibleItemList;
			this.cachedBucketItemList.Clear();
			this.m_GroupedBucketItemList = null;
			// '=id(' is 4 characters and ')' closes the form: '=id(3001)' has length 9, so
			// Substring(4, 4) gives '3001'.
			string itemNo = input.Substring(4, input.Length - 5);
			if (string.IsNullOrEmpty(itemNo))
			{
				return this.cachedBucketItemList;
			}
			PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(itemNo);
			if (partInfo != null && !string.IsNullOrEmpty(partInfo.ldrawItemNo))
			{
				using (List<BucketItem>.Enumerator enumerator = this.DefaultBucketItemList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BucketItem item = enumerator.Current;
						// The mapped LDraw number must equal the file name exactly, case included.
						if (partInfo.ldrawItemNo.Equals(item.ModelFileName))
						{
							this.cachedBucketItemList.Add(item);
						}
					}
				}
			}
			return this.cachedBucketItemList;
		}
		string[] words = keyword.Split(new char[]
		{
			' '
		});
		keyword = string.Empty;
		for (int i = 0; i < words.Length; i++)
		{
			// A digit followed by 'x' is spaced out so dimensions split into numbers: '2x4' has
			// the match '2x' and becomes '2 x 4', giving the words '2', 'x' and '4'.
			matchCollection = Regex.Matches(words[i], "[0-9][x]");
			foreach (Match match in matchCollection)
			{
				words[i] = words[i].Replace(match.Value, match.Value.Replace("x", " x "));
			}
			keyword += words[i];
			if (i + 1 != words.Length)
			{
				keyword += " ";
			}
		}
		List<BucketItem> cachedResult;
		// Repeating the same normalized keyword returns the earlier list without searching again.
		if (this.cachedSearchResultMap.TryGetValue(keyword, out cachedResult))
		{
			this.cachedBucketItemList = cachedResult;
			this.m_GroupedBucketItemList = null;
			return this.cachedBucketItemList;
		}
		// The new list is stored in the map before it is filled, so updateCachedBucketItems fills
		// the cached entry in place.
		this.cachedBucketItemList = new List<BucketItem>();
		this.cachedSearchResultMap[keyword] = this.cachedBucketItemList;
		words = keyword.Split(new char[]
		{
			' '
		});
		// Counts each distinct word. Example: 'plate 1 x 1' gives plate=1, 1=2 and x=1, so text
		// matches need '1' at least twice.
		Dictionary<string, int> wordCounts = new Dictionary<string, int>();
		int occurrences = 1;
		for (int i = 0; i < words.Length; i++)
		{
			string word = words[i];
			if (wordCounts.TryGetValue(word, out occurrences))
			{
				occurrences++;
			}
			// TryGetValue sets occurrences to 0 when the key is missing, so it is reset to 1 for a word
			// seen for the first time.
			if (occurrences < 1)
			{
				occurrences = 1;
			}
			wordCounts[word] = occurrences;
		}
		Dictionary<string, int> keywordNumberMap = new Dictionary<string, int>();
		// Counts each run of digits for BucketItem.isValidForNumberCount; '2 x 12' gives 2=1 and
		// 12=1.
		matchCollection = Regex.Matches(keyword, "\\d+");
		foreach (Match numberMatch in matchCollection)
		{
			string number = numberMatch.Value;
			if (keywordNumberMap.TryGetValue(number, out occurrences))
			{
				keywordNumberMap[number] = occurrences + 1;
			}
			else
			{
				keywordNumberMap[number] = 1;
			}
		}
		// For multi-word queries the search starts from the smallest cached result of any single
		// word, since every match must also contain that word. smallestCount starts one above the default
		// list size so any cached list can win.
		if (wordCounts.Count > 1)
		{
			List<BucketItem> wordResult;
			int smallestCount = this.DefaultBucketItemList.Count + 1;
			List<BucketItem> smallestResult = null;
			using (Dictionary<string, int>.KeyCollection.Enumerator wordEnumerator = wordCounts.Keys.GetEnumerator())
			{
				while (wordEnumerator.MoveNext())
				{
					string word = wordEnumerator.Current;
					if (this.cachedSearchResultMap.TryGetValue(word, out wordResult) && smallestCount > wordResult.Count)
					{
						smallestCount = wordResult.Count;
						smallestResult = wordResult;
					}
				}
			}
			if (smallestResult != null)
			{
				lock (Bucket.syncRoot)
				{
					this.updateCachedBucketItems(smallestResult, wordCounts, keywordNumberMap);
				}
			}
			else
			{
				lock (Bucket.syncRoot)
				{
					this.updateCachedBucketItems(this.DefaultBucketItemList, wordCounts, keywordNumberMap);
				}
			}
		}
		else
		{
			lock (Bucket.syncRoot)
			{
				this.updateCachedBucketItems(this.DefaultBucketItemList, wordCounts, keywordNumberMap);
			}
		}
		return this.cachedBucketItemList;
	}

	/// <summary>
	/// Filters the repository once per distinct word, each pass feeding the next, so an item must
	/// match every word. The result is copied into cachedBucketItemList, which is cleared first, so
	/// the repository cannot be that same list.
	/// </summary>
	private void updateCachedBucketItems(List<BucketItem> repository, Dictionary<string, int> keywordMap, Dictionary<string, int> keywordNumberMap)
	{
		this.cachedBucketItemList.Clear();
		this.m_GroupedBucketItemList = null;
		if (keywordMap == null || keywordMap.Count == 0)
		{
			this.cachedBucketItemList.AddRange(repository);
			return;
		}
		List<BucketItem> bucketItems = repository;
		foreach (string word in keywordMap.Keys)
		{
			bucketItems = this.getBucketItems(bucketItems, keywordMap.Count, word, keywordMap[word], keywordNumberMap);
		}
		this.cachedBucketItemList.AddRange(bucketItems);
	}

	/// <summary>
	/// Returns the items that match one word through the description or color name, or, for
	/// single-word searches only, through the model name or file name. A text field must hold the
	/// word at least count times: Split yields occurrences plus 1 parts, so 'Length &lt;= count'
	/// rejects fewer. Example: word '1' with count 2 and description 'plate 1 x 1' splits into 3
	/// parts, 3 &gt; 2, so it matches.
	/// </summary>
	private List<BucketItem> getBucketItems(List<BucketItem> repository, int numOfKeyword, string keyword, int count, Dictionary<string, int> keywordNumberMap)
	{
		bool descriptionMatches = false;
		bool modelNameMatches = false;
		bool fileNameMatches = false;
		bool colorMatches = false;
		List<BucketItem> matches = new List<BucketItem>();
		foreach (BucketItem item in repository)
		{
			descriptionMatches = false;
			modelNameMatches = false;
			fileNameMatches = false;
			colorMatches = false;
			if (item.Description != null)
			{
				// These flags first mean the field is present and usable, and are cleared below
				// when the field does not match.
				descriptionMatches = true;
			}
			if (numOfKeyword == 1 && item.ModelName != null)
			{
				modelNameMatches = true;
			}
			if (numOfKeyword == 1 && item.ModelFileName != null)
			{
				fileNameMatches = true;
			}
			// Items with code 16, code -1 or no known Studio color are never matched by color
			// name.
			if (item.ColorCode != 16 && item.ColorCode != -1 && ColorLibrary.Instance.GetStudioColorForLDrawCode(item.ColorCode) != null)
			{
				colorMatches = true;
			}
			if (item.Description != null && descriptionMatches)
			{
				if (!item.DescriptionLowerCase.Contains(keyword))
				{
					descriptionMatches = false;
				}
				else if (item.DescriptionLowerCase.Split(new string[]
				{
					keyword
				}, StringSplitOptions.None).Length <= count)
				{
					descriptionMatches = false;
				}
				// A description match also needs isValidForNumberCount to accept the keyword's
				// digit counts.
				if (descriptionMatches && !item.isValidForNumberCount(keywordNumberMap))
				{
					descriptionMatches = false;
				}
			}
			if (item.ModelFileName != null && fileNameMatches)
			{
				if (!item.ModelFileName.Contains(keyword))
				{
					fileNameMatches = false;
				}
				else if (item.ModelFileName.Split(new string[]
				{
					keyword
				}, StringSplitOptions.None).Length <= count)
				{
					fileNameMatches = false;
				}
			}
			if (item.ModelName != null && modelNameMatches)
			{
				if (!item.ModelName.Contains(keyword))
				{
					modelNameMatches = false;
				}
				else if (item.ModelName.Split(new string[]
				{
					keyword
				}, StringSplitOptions.None).Length <= count)
				{
					modelNameMatches = false;
				}
			}
			if (colorMatches)
			{
				string colorName = ColorLibrary.Instance.GetStudioColorForLDrawCode(item.ColorCode).ColorName;
				colorName = colorName.ToLower();
				// A color name matches when it equals the word or contains it at least once,
				// whatever the count; file and model names are compared case-sensitively with the
				// lower-case word.
				if (!colorName.Equals(keyword) && colorName.Split(new string[]
				{
					keyword
				}, StringSplitOptions.None).Length <= 1)
				{
					colorMatches = false;
				}
			}
			if (fileNameMatches || descriptionMatches || modelNameMatches || colorMatches)
			{
				matches.Add(item);
			}
		}
		return matches;
	}

	/// <summary>
	/// Builds the text loadFromLocal reads: header, index and sub-index lines, non-empty favorite
	/// lines, then one record per master-list item in list order, with CRLF line ends. Only one
	/// mode fits in the header, chosen in the order grouped, submodel, counting, and no mode writes
	/// a space. Example: colored, counting, name 'Spare' gives '~*Spare'. It clears isChanged but
	/// returns the text without saving it.
	/// </summary>
	public string write()
	{
		string contents = this.IsHavingColoredBricks ? Bucket.PALETTE_FLAG0_COLORED : Bucket.PALETTE_FLAG0_NON_COLORED;
		if (this.IsUsingGroupedBrick)
		{
			contents += Bucket.PALETTE_FLAG1_GROUPED;
		}
		else if (this.IsASubmodelPalette)
		{
			contents += Bucket.PALETTE_FLAG1_SUBMODEL;
		}
		else if (this.IsUsingBrickCounting)
		{
			contents += Bucket.PALETTE_FLAG1_COUNTING;
		}
		else
		{
			contents += " ";
		}
		contents = contents + this.bucketName + "\r\n";
		contents = string.Concat(new object[]
		{
			contents,
			string.Empty,
			this.mIndex,
			"\r\n"
		});
		contents = string.Concat(new object[]
		{
			contents,
			string.Empty,
			this.mSubIndex,
			"\r\n"
		});
		if (this.FavoriteCategoryList_Shape.Count != 0)
		{
			contents += "Favorite_Shape ";
			foreach (int shapeFavorite in this.FavoriteCategoryList_Shape)
			{
				contents = contents + shapeFavorite + ";";
			}
			contents += "\r\n";
		}
		if (this.FavoriteCategoryList_BL.Count != 0)
		{
			contents += "Favorite_BL ";
			foreach (KeyValuePair<int, int> blFavorite in this.FavoriteCategoryList_BL)
			{
				contents = string.Concat(new object[]
				{
					contents,
					blFavorite.Key,
					",",
					blFavorite.Value,
					";"
				});
			}
			contents += "\r\n";
		}
		if (this.FavoriteCategoryList_Color.Count != 0)
		{
			contents += "Favorite_Color ";
			foreach (int colorFavorite in this.FavoriteCategoryList_Color)
			{
				contents = contents + colorFavorite + ";";
			}
			contents += "\r\n";
		}
		using (List<BucketItem>.Enumerator enumerator = this.m_allBucketItemList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BucketItem item = enumerator.Current;
				contents = contents + "0 " + item.ModelFileName + "\r\n";
				if (item.Description != null)
				{
					contents = contents + "1 " + item.Description + "\r\n";
				}
				// Color 16 is left out and qty is written only when positive; '5 Pin' is read back
				// as 'pin' after lower-casing.
				if (item.ColorCode != 16)
				{
					contents = contents + "2 " + item.ColorCode + "\r\n";
				}
				if (item.qty > 0)
				{
					contents = contents + "4 " + item.qty + "\r\n";
				}
				if (item.IsPin)
				{
					contents += "5 Pin\r\n";
				}
			}
		}
		this.isChanged = false;
		return contents;
	}
}
