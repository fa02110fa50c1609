using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class Bucket
{
	public const string PALETTE_FLAG_FINISHED_CONTEST = "#";
	public const string PALETTE_FLAG0_NON_COLORED = "-";
	public const string PALETTE_FLAG0_COLORED = "~";
	public const string PALETTE_FLAG1_GROUPED = "+";
	public const string PALETTE_FLAG1_SUBMODEL = "-";
	public const string PALETTE_FLAG1_COUNTING = "*";
	public Bucket.VoidDelegate onChange;
	private List<int> m_favoriteCategoryList_Shape;
	private List<KeyValuePair<int, int>> m_favoriteCategoryList_BL;
	private List<KeyValuePair<int, int>> m_favoriteCategoryList_XP;
	private List<int> m_favoriteCategoryList_Color;
	private List<BucketItem> m_compatibleItemList;
	private Dictionary<string, HashSet<int>> m_AvailableColorDic;
	private bool isChanged = true;
	private List<BucketItem> m_defaultItemList;
	private List<BucketItem> m_allBucketItemList;
	private List<BucketItem> m_allBucketItemListWODecorated;
	private List<BucketItem> m_allBucketItemListWOUnAvailable;
	private List<BucketItem> m_allBucketItemListWODecoratedNUnAvailable;
	private Dictionary<BucketItem, List<BucketItem>> m_GroupedBucketItemList;
	private string bucketName;
	private bool isLoaded;
	private int mSubIndex = -1;
	private int mSortingIndex = -1;
	private string lastKeyword;
	private Dictionary<string, List<BucketItem>> cachedSearchResultMap;
	private List<BucketItem> cachedBucketItemList;
	private bool isCategory;
	private int mIndex;
	private bool isMetaCategory;
	private bool isCoupledBrickBucket;
	private bool m_IsFavoriteBucket;
	private int m_nonPinStartIndex = -1;
	public int Capacity = -1;
	private static object syncRoot = new object();

	public delegate void VoidDelegate();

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

	public Bucket()
	{
		this.m_allBucketItemList = new List<BucketItem>();
		this.cachedBucketItemList = new List<BucketItem>();
		this.cachedSearchResultMap = new Dictionary<string, List<BucketItem>>();
		this.onChange += new Bucket.VoidDelegate(this.OnChanged);
		// These subscriptions hold this bucket alive; OnDestroy removes two of them.
		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += new BelleMexConfig.VoidDelegate(this.OnChanged);
		BelleMex.Instance.onChangedBuildingPaletteColor += new BelleMex.IntDelegate(this.OnHandleCurrentColorChaged);
	}

	/// <summary>
	/// Shares, not copies, the item lists and search cache with original, so changes through either
	/// bucket affect both.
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

	private void buildAvailableColorDic()
	{
		// Maps each model file to the set of colour codes it appears in, across all items.
		this.m_AvailableColorDic = new Dictionary<string, HashSet<int>>();
		using (List<BucketItem>.Enumerator enumerator = this.AllBucketItemList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BucketItem current = enumerator.Current;
				HashSet<int> hashSet;
				if (!this.m_AvailableColorDic.TryGetValue(current.ModelFileName, out hashSet))
				{
					hashSet = new HashSet<int>();
					this.m_AvailableColorDic.Add(current.ModelFileName, hashSet);
				}
				hashSet.Add(current.ColorCode);
			}
		}
	}

	public List<BucketItem> DefaultBucketItemList
	{
		get
		{
			if (this.m_defaultItemList == null)
			{
				// The combined filter is chosen only when both hide options are on and the palette
				// is neither custom nor coloured. Otherwise hiding decorated parts takes priority,
				// and availability filtering also skips custom and coloured palettes.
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
						BucketItem current = enumerator.Current;
						PartInfo firstMappingInfoFromLDraw = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(current.ModelFileName);
						if (firstMappingInfoFromLDraw == null || !firstMappingInfoFromLDraw.isDecorated)
						{
							this.m_allBucketItemListWODecorated.Add(current);
						}
					}
				}
			}
			return this.m_allBucketItemListWODecorated;
		}
	}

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
						BucketItem current = enumerator.Current;
						// Colour 16 marks an uncoloured item. It is kept if the part's metadata
						// lists the current palette colour among its available colours; a coloured
						// item is kept only if its colour equals the current palette colour.
						if (current.ColorCode == 16)
						{
							if (BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(current.ModelName) != null && BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(current.ModelName).AvailableColors != null)
							{
								using (List<BLBrickColorInfo>.Enumerator enumerator2 = BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(current.ModelName).AvailableColors.GetEnumerator())
								{
									while (enumerator2.MoveNext())
									{
										BLBrickColorInfo current2 = enumerator2.Current;
										if (current2.colorId == BelleMex.Instance.BuildingPaletteColor.BLColorID)
										{
											this.m_allBucketItemListWOUnAvailable.Add(current);
											break;
										}
									}
								}
							}
						}
						else if (current.ColorCode == BelleMex.Instance.BuildingPaletteColor.LDrawColorCode)
						{
							this.m_allBucketItemListWOUnAvailable.Add(current);
						}
					}
				}
			}
			return this.m_allBucketItemListWOUnAvailable;
		}
	}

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
						BucketItem current = enumerator.Current;
						PartInfo firstMappingInfoFromLDraw = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(current.ModelFileName);
						// Unlike AllBucketItemListWODecorated, parts without a mapping are dropped
						// here, not kept.
						if (firstMappingInfoFromLDraw != null)
						{
							if (!firstMappingInfoFromLDraw.isDecorated)
							{
								if (current.ColorCode == 16)
								{
									if (BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(current.ModelName) != null && BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(current.ModelName).AvailableColors != null)
									{
										using (List<BLBrickColorInfo>.Enumerator enumerator2 = BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(current.ModelName).AvailableColors.GetEnumerator())
										{
											while (enumerator2.MoveNext())
											{
												BLBrickColorInfo current2 = enumerator2.Current;
												if (current2.colorId == BelleMex.Instance.BuildingPaletteColor.BLColorID)
												{
													this.m_allBucketItemListWODecoratedNUnAvailable.Add(current);
													break;
												}
											}
										}
									}
								}
								else if (current.ColorCode == BelleMex.Instance.BuildingPaletteColor.LDrawColorCode)
								{
									this.m_allBucketItemListWODecoratedNUnAvailable.Add(current);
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
	/// Groups the current view by base part number. Each group gets a synthetic representative
	/// item, coloured 47 when no member is opaque and 15 otherwise. Items without a mapping are
	/// left out.
	/// </summary>
	public Dictionary<BucketItem, List<BucketItem>> GroupedBucketItemList
	{
		get
		{
			if (this.m_GroupedBucketItemList == null)
			{
				this.m_GroupedBucketItemList = new Dictionary<BucketItem, List<BucketItem>>();
				Dictionary<string, List<BucketItem>> dictionary = new Dictionary<string, List<BucketItem>>();
				List<BucketItem> list;
				int num = 0;
				foreach (BucketItem current in this.CachedBucketItemList)
				{
					PartInfo firstMappingInfoFromLDraw = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(current.ModelFileName);
					if (firstMappingInfoFromLDraw != null)
					{
						if (!dictionary.TryGetValue(firstMappingInfoFromLDraw.baseStudioItemNo, out list))
						{
							list = new List<BucketItem>();
							dictionary.Add(firstMappingInfoFromLDraw.baseStudioItemNo, list);
						}
						list.Add(current);
						num++;
					}
				}
				foreach (KeyValuePair<string, List<BucketItem>> current2 in dictionary)
				{
					BucketItem bucketItem = new BucketItem();
					bool flag = true;
					for (int i = 0; i < current2.Value.Count; i++)
					{
						BucketItem bucketItem2 = current2.Value[i];
						// An alpha of exactly 1 counts as opaque; one opaque member is enough to
						// show the group with colour 15.
						if (ColorLibrary.Instance.GetColorForLDrawCode(bucketItem2.ColorCode).a == 1f)
						{
							flag = false;
							break;
						}
					}
					if (flag)
					{
						bucketItem.ColorCode = 47;
					}
					else
					{
						bucketItem.ColorCode = 15;
					}
					bucketItem.IsGroupRepresentative = true;
					PartInfo mappingInfoFromStudioItemNo = PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(current2.Key);
					if (mappingInfoFromStudioItemNo != null && !string.IsNullOrEmpty(mappingInfoFromStudioItemNo.ldrawItemNo))
					{
						bucketItem.ModelFileName = mappingInfoFromStudioItemNo.ldrawItemNo;
						bucketItem.Description = mappingInfoFromStudioItemNo.description;
					}
					else
					{
						bucketItem.ModelFileName = current2.Value[0].ModelFileName;
					}
					// The representative is a new object used as a dictionary key, so Add can
					// throw only if BucketItem equality makes two representatives equal. The error
					// is logged and that group is skipped.
					try
					{
						this.m_GroupedBucketItemList.Add(bucketItem, current2.Value);
					}
					catch (Exception exception)
					{
						Debug.LogException(exception);
						Debug.Log(this.bucketName + ": " + bucketItem.ModelFileName);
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
				// In coupled mode every selection change rebuilds the list from the parts coupled
				// to the single selected part, or empties it when the selection is not exactly one
				// part.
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
									string current = enumerator.Current;
									BucketItem bucketItem = new BucketItem();
									bucketItem.ModelFileName = current;
									PartInfo firstMappingInfoFromLDraw = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(current);
									if (firstMappingInfoFromLDraw != null)
									{
										bucketItem.ModelName = firstMappingInfoFromLDraw.blItemNo;
										bucketItem.Description = firstMappingInfoFromLDraw.description;
									}
									this.DefaultBucketItemList.Add(bucketItem);
								}
							}
						}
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

	public List<BucketItem> CachedBucketItemList
	{
		get
		{
			// When counting against a loaded model, this returns a fresh list each time, holding
			// only items whose stored qty is still above the quantity used in the model. usedQty
			// is written onto the shared items as a side effect.
			lock (Bucket.syncRoot)
			{
				if (BelleMex.Instance.LoadedFile != null && this.IsUsingBrickCounting)
				{
					Dictionary<string, int> itemToQtyDic = LoadedModelPartManager.Instance.itemToQtyDic;
					List<BucketItem> list = new List<BucketItem>();
					for (int i = 0; i < this.cachedBucketItemList.Count; i++)
					{
						int num = 0;
						itemToQtyDic.TryGetValue(this.cachedBucketItemList[i].ModelFileName + "_" + this.cachedBucketItemList[i].ColorCode, out num);
						this.cachedBucketItemList[i].usedQty = num;
						if (this.cachedBucketItemList[i].qty > num)
						{
							list.Add(this.cachedBucketItemList[i]);
						}
					}
					return list;
				}
			}
			return this.cachedBucketItemList;
		}
	}

	private void OnChanged()
	{
		this.cachedSearchResultMap.Clear();
		this.m_defaultItemList = null;
		this.getBucketItemList(this.lastKeyword);
	}

	/// <summary>
	/// Sort order for palette items. Items with different model files are ordered by category
	/// index, then plain before "pattern" descriptions, then by the numbers in the description,
	/// then non-"~" before "~", then by description. Items are then ordered by colour category,
	/// group, brightness and code.
	/// </summary>
	public static int BucketCompare(BucketItem x, BucketItem y)
	{
		int num = 0;
		if (!x.ModelFileName.Equals(y.ModelFileName))
		{
			if (x.ParentCategory != null && y.ParentCategory != null)
			{
				num = x.ParentCategory.Index - y.ParentCategory.Index;
				if (num != 0)
				{
					return num;
				}
			}
			bool flag = x.DescriptionLowerCase.Contains("pattern");
			bool flag2 = y.DescriptionLowerCase.Contains("pattern");
			if (!flag && flag2)
			{
				return -1;
			}
			if (flag && !flag2)
			{
				return 1;
			}
			// Numbers are compared pairwise only up to the shorter list, so "2 x 4" and "2 x 4 x
			// 3" tie here and fall through to the later checks.
			int num2 = Mathf.Min(x.NumberList.Count, y.NumberList.Count);
			for (int i = 0; i < num2; i++)
			{
				num = x.NumberList[i] - y.NumberList[i];
				if (num != 0)
				{
					return num;
				}
			}
			bool flag3 = x.DescriptionLowerCase.StartsWith("~");
			bool flag4 = y.DescriptionLowerCase.StartsWith("~");
			if (!flag3 && flag4)
			{
				return -1;
			}
			if (flag3 && !flag4)
			{
				return 1;
			}
			num = x.DescriptionLowerCase.CompareTo(y.DescriptionLowerCase);
			if (num != 0)
			{
				return num;
			}
		}
		// Any item without a StudioColor compares equal on colour, so the order among those items
		// is left to the sort.
		if (x.StudioColor == null || y.StudioColor == null)
		{
			return 0;
		}
		num = x.StudioColor.CategoryIndex - y.StudioColor.CategoryIndex;
		if (num != 0)
		{
			return num;
		}
		num = x.StudioColor.ColorGroupIndex - y.StudioColor.ColorGroupIndex;
		if (num != 0)
		{
			return num;
		}
		num = ((x.StudioColor.Brightness - y.StudioColor.Brightness <= 0f) ? ((x.StudioColor.Brightness - y.StudioColor.Brightness >= 0f) ? 0 : -1) : 1);
		if (num != 0)
		{
			return num;
		}
		num = x.ColorCode - y.ColorCode;
		if (num != 0)
		{
			return num;
		}
		return 0;
	}

	private void OnHandleCurrentColorChaged(int colorCode)
	{
		bool flag = false;
		// Reference comparison: the cached default list only needs rebuilding when it is one of
		// the colour-dependent lists. Both of those lists are always dropped so they are
		// recomputed for the new colour.
		if (this.DefaultBucketItemList == this.m_allBucketItemListWOUnAvailable || this.DefaultBucketItemList == this.m_allBucketItemListWODecoratedNUnAvailable)
		{
			this.m_defaultItemList = null;
			flag = true;
		}
		this.m_allBucketItemListWOUnAvailable = null;
		this.m_allBucketItemListWODecoratedNUnAvailable = null;
		if (flag && this.onChange != null)
		{
			this.onChange();
		}
	}

	public void OnDestroy()
	{
		BelleMex.Instance.onChangedBuildingPaletteColor -= new BelleMex.IntDelegate(this.OnHandleCurrentColorChaged);
		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= new BelleMexConfig.VoidDelegate(this.OnChanged);
	}

	public void addItem(BucketItem item, bool updateCached = true, bool updateParent = true)
	{
		// A duplicate is never added twice. In counting mode its quantity grows by item.qty, or by
		// 1 when qty is not positive; otherwise the call does nothing.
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
				// Any change to the item list invalidates every derived filtered list so they are
				// rebuilt from m_allBucketItemList.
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
		// With a positive Capacity the last entry is removed once the list overflows. In addItem
		// that is the item just appended, before the sort in UpdateCache.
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

	public void UpdateCache()
	{
		this.m_allBucketItemList.Sort(new Comparison<BucketItem>(Bucket.BucketCompare));
		this.m_AvailableColorDic = null;
		if (this.onChange != null)
		{
			this.onChange();
		}
	}

	private int NonPinStartIndex
	{
		get
		{
			// -1 means stale. Callers reset it after moving pins so the next read rescans the
			// list.
			if (this.m_nonPinStartIndex < 0)
			{
				this.UpdatePinIndex();
			}
			return this.m_nonPinStartIndex;
		}
	}

	/// <summary>
	/// A newly pinned item moves to the end of the pinned block. An unpinned item is moved to the
	/// front of the non-pinned items through addItemToFirst.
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

	public void addItemToFirst(BucketItem item)
	{
		if (this.m_allBucketItemList.Contains(item))
		{
			// Pinned items keep their place; only non-pinned items move to the front of the
			// unpinned section.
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
			// Over capacity, the last (oldest non-front) entry is dropped.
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

	public void removeItem(BucketItem item, bool notifyEvent = true)
	{
		// Derived lists are pruned in place rather than dropped, but m_defaultItemList is not
		// reset, so a default list that is m_allBucketItemList already reflects the removal.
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
	/// Reads only the first two bytes: byte 0 must be '~' (coloured) or '-' (plain), and byte 1
	/// selects submodel, grouped or counting mode.
	/// </summary>
	public bool CheckFileIsValid(string path)
	{
		if (!StudioArchiveManager.Instance.Exists(path))
		{
			return false;
		}
		byte[] array;
		if (!StudioArchiveManager.Instance.ReadBytes(path, out array, 2))
		{
			return false;
		}
		if (array[0] != Bucket.PALETTE_FLAG0_COLORED[0] && array[0] != Bucket.PALETTE_FLAG0_NON_COLORED[0])
		{
			return false;
		}
		this.isChanged = false;
		if (array[0] == Bucket.PALETTE_FLAG0_COLORED[0])
		{
			this.IsHavingColoredBricks = true;
		}
		else
		{
			this.IsHavingColoredBricks = false;
		}
		// PALETTE_FLAG1_SUBMODEL and PALETTE_FLAG0_NON_COLORED are both "-". They are told apart
		// only by position: byte 1 here, byte 0 above.
		if (array[1] == Bucket.PALETTE_FLAG1_SUBMODEL[0])
		{
			this.IsASubmodelPalette = true;
		}
		if (array[1] == Bucket.PALETTE_FLAG1_GROUPED[0])
		{
			this.IsUsingGroupedBrick = true;
		}
		if (array[1] == Bucket.PALETTE_FLAG1_COUNTING[0])
		{
			this.IsUsingBrickCounting = true;
		}
		return true;
	}

	public static bool CheckShouldCopyFinishedContestToCustom(string path)
	{
		if (!StudioArchiveManager.Instance.Exists(path))
		{
			return false;
		}
		byte[] array;
		if (!StudioArchiveManager.Instance.ReadBytes(path, out array, 2))
		{
			return false;
		}
		if (array[0] != Bucket.PALETTE_FLAG_FINISHED_CONTEST[0])
		{
			return false;
		}
		return !Preferences.Instance.ContestConfig.IsFinishedContestCopied(path);
	}

	public void loadFromLocal(string path = null)
	{
		if (path == null)
		{
			path = this.PalettePath;
			if (path == null)
			{
				// '/' in a bucket name would create a subfolder, so it is stored as '&' in the
				// file name.
				path = StudioPathInfoManager.BucketFolderDirectory + "Folders/" + this.BucketName.Replace('/', '&');
			}
		}
		if (!StudioArchiveManager.Instance.Exists(path))
		{
			return;
		}
		int num = 0;
		BucketItem bucketItem = null;
		string[] array = StudioArchiveManager.Instance.ReadAllLines(path);
		if (array.Length == 0)
		{
			return;
		}
		if (!array[num].StartsWith(Bucket.PALETTE_FLAG0_COLORED) && !array[num].StartsWith(Bucket.PALETTE_FLAG0_NON_COLORED))
		{
			return;
		}
		if (array[num].StartsWith(Bucket.PALETTE_FLAG0_COLORED + Bucket.PALETTE_FLAG1_GROUPED) || array[num].StartsWith(Bucket.PALETTE_FLAG0_NON_COLORED + Bucket.PALETTE_FLAG1_GROUPED))
		{
			this.IsUsingGroupedBrick = true;
		}
		if (array[num].StartsWith(Bucket.PALETTE_FLAG0_COLORED + Bucket.PALETTE_FLAG1_SUBMODEL) || array[num].StartsWith(Bucket.PALETTE_FLAG0_NON_COLORED + Bucket.PALETTE_FLAG1_SUBMODEL))
		{
			this.IsASubmodelPalette = true;
		}
		if (array[num].StartsWith(Bucket.PALETTE_FLAG0_COLORED + Bucket.PALETTE_FLAG1_COUNTING) || array[num].StartsWith(Bucket.PALETTE_FLAG0_NON_COLORED + Bucket.PALETTE_FLAG1_COUNTING))
		{
			this.IsUsingBrickCounting = true;
		}
		if (string.IsNullOrEmpty(this.bucketName))
		{
			// The name starts after the two flag characters; write emits a space in the second
			// slot when no mode flag applies.
			this.bucketName = array[num].Substring(2);
		}
		num = 1;
		// Index lines are optional. A parse failure leaves the default and num unchanged, so that
		// line is then read as content.
		try
		{
			this.mIndex = int.Parse(array[num]);
			num++;
		}
		catch
		{
		}
		try
		{
			this.mSubIndex = int.Parse(array[num]);
			num++;
		}
		catch
		{
		}
		HashSet<string> hashSet = new HashSet<string>();
		string[] array3;
		for (int i = num; i < array.Length; i++)
		{
			string text = array[i];
			if (text.StartsWith("Favorite_"))
			{
				// The values follow the first space; an empty tail after the final ';' is skipped.
				// A non-numeric entry throws from int.Parse and aborts the load.
				string[] array2 = text.Substring(text.IndexOf(' ')).Split(new char[]
				{
					';'
				});
				if (text.StartsWith("Favorite_Shape "))
				{
					array3 = array2;
					for (int j = 0; j < array3.Length; j++)
					{
						string text2 = array3[j];
						if (!string.IsNullOrEmpty(text2))
						{
							this.FavoriteCategoryList_Shape.Add(int.Parse(text2));
						}
					}
				}
				else if (text.StartsWith("Favorite_BL "))
				{
					array3 = array2;
					for (int j = 0; j < array3.Length; j++)
					{
						string text2 = array3[j];
						if (!string.IsNullOrEmpty(text2))
						{
							string[] array4 = text2.Split(new char[]
							{
								','
							});
							if (array4.Length == 2)
							{
								this.FavoriteCategoryList_BL.Add(new KeyValuePair<int, int>(int.Parse(array4[0]), int.Parse(array4[1])));
							}
						}
					}
				}
				else if (text.StartsWith("Favorite_Color "))
				{
					array3 = array2;
					for (int j = 0; j < array3.Length; j++)
					{
						string text2 = array3[j];
						if (!string.IsNullOrEmpty(text2))
						{
							this.FavoriteCategoryList_Color.Add(int.Parse(text2));
						}
					}
				}
			}
			else if (text.StartsWith("0 "))
			{
				if (bucketItem != null)
				{
					string bLItemNoFromLDraw = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(bucketItem.ModelFileName);
					string bLDescriptionFromLDrawItemNo = PartIdInfoManager.Instance.GetBLDescriptionFromLDrawItemNo(bucketItem.ModelFileName);
					if (!string.IsNullOrEmpty(bLItemNoFromLDraw))
					{
						bucketItem.ModelName = bLItemNoFromLDraw;
						bucketItem.Description = bLDescriptionFromLDrawItemNo;
					}
					// Duplicates of the same file and colour are dropped. The check lower-cases
					// the file name, which the "0 " handler already made lower case.
					if (!hashSet.Contains(bucketItem.ModelFileName.ToLower() + "_" + bucketItem.ColorCode))
					{
						hashSet.Add(bucketItem.ModelFileName + "_" + bucketItem.ColorCode);
						bucketItem.IsASubmodelItem = this.IsASubmodelPalette;
						this.m_allBucketItemList.Add(bucketItem);
					}
					bucketItem = null;
				}
				bucketItem = new BucketItem();
				bucketItem.ModelFileName = text.Substring(2).ToLower();
			}
			else if (text.StartsWith("1 "))
			{
				if (bucketItem != null)
				{
					bucketItem.Description = text.Substring(2).Replace("  ", " ");
				}
			}
			else if (text.StartsWith("2 "))
			{
				if (bucketItem != null)
				{
					bucketItem.ColorCode = int.Parse(text.Substring(2).ToLower().Replace("  ", " "));
				}
			}
			else if (text.StartsWith("3 "))
			{
				if (bucketItem != null)
				{
					bucketItem.ColorCode = int.Parse(text.Substring(2).ToLower().Replace("  ", " "));
				}
			}
			else if (text.StartsWith("4 "))
			{
				if (bucketItem != null)
				{
					bucketItem.qty = int.Parse(text.Substring(2).ToLower().Replace("  ", " "));
				}
			}
			else if (text.StartsWith("5 ") && bucketItem != null)
			{
				string[] array5 = text.Substring(2).ToLower().Trim().Split(new char[]
				{
					' '
				});
				string[] array6 = array5;
				for (int k = 0; k < array6.Length; k++)
				{
					string a = array6[k];
					if (a == "pin")
					{
						bucketItem.IsPin = true;
					}
				}
			}
		}
		// Flushes the last record, which has no following "0 " line. Unlike in-loop records it
		// skips the duplicate check and applies the BL mapping whenever it is non-null.
		if (bucketItem != null)
		{
			string bLItemNoFromLDraw2 = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(bucketItem.ModelFileName);
			string bLDescriptionFromLDrawItemNo2 = PartIdInfoManager.Instance.GetBLDescriptionFromLDrawItemNo(bucketItem.ModelFileName);
			if (bLItemNoFromLDraw2 != null)
			{
				bucketItem.ModelName = bLItemNoFromLDraw2;
				bucketItem.Description = bLDescriptionFromLDrawItemNo2;
			}
			bucketItem.IsASubmodelItem = this.IsASubmodelPalette;
			this.m_allBucketItemList.Add(bucketItem);
		}
		// Resets the current view to the default list before sorting. The view may share the item
		// list, so the sort also reorders it.
		this.getBucketItemList(null);
		bucketItem = null;
		this.isLoaded = true;
		this.isChanged = false;
		if (!this.IgnoreSorting)
		{
			this.m_allBucketItemList.Sort(new Comparison<BucketItem>(Bucket.BucketCompare));
		}
	}

	public void loadFromCode()
	{
		this.isLoaded = true;
		this.isChanged = false;
		this.UpdateCache();
	}

	public List<BucketItem> getBucketItemList(string keyword)
	{
		this.lastKeyword = keyword;
		// An empty keyword shows the default list and drops the grouped view so it is rebuilt from
		// the new list.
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
		// "=compatible(x)" lists items coupled to part x. The prefix "=compatible(" has 12
		// characters, so Substring(12) and then dropping the last character leaves x.
		matchCollection = Regex.Matches(input, "^=compatible\\(\\w+\\)$");
		if (matchCollection.Count >= 1)
		{
			if (this.m_compatibleItemList == null)
			{
				this.m_compatibleItemList = new List<BucketItem>();
			}
			// Both special queries reuse m_compatibleItemList and clear it, so a list returned
			// earlier by either query is emptied by the next one.
			this.cachedBucketItemList = this.m_compatibleItemList;
			this.cachedBucketItemList.Clear();
			this.m_GroupedBucketItemList = null;
			string itemNo = input.Substring(12);
			itemNo = itemNo.Substring(0, itemNo.Length - 1);
			PartInfo firstMappingInfoFromBLItemNo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(itemNo);
			if (firstMappingInfoFromBLItemNo != null && !string.IsNullOrEmpty(firstMappingInfoFromBLItemNo.ldrawItemNo))
			{
				ICollection<string> coupledItems = CoupledBrickManager.Instacne.getCoupledItems(firstMappingInfoFromBLItemNo.ldrawItemNo);
				if (coupledItems != null)
				{
					using (List<BucketItem>.Enumerator enumerator = this.DefaultBucketItemList.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							BucketItem current = enumerator.Current;
							if (coupledItems.Contains(current.ModelFileName))
							{
								this.cachedBucketItemList.Add(current);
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
			// "=id(x)" keeps items whose file name equals the LDraw number mapped from x.
			// Substring(4, Length - 5) drops the 4-character "=id(" and the closing ")".
			string text = input.Substring(4, input.Length - 5);
			if (string.IsNullOrEmpty(text))
			{
				return this.cachedBucketItemList;
			}
			PartInfo firstMappingInfoFromBLItemNo2 = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(text);
			if (firstMappingInfoFromBLItemNo2 != null && !string.IsNullOrEmpty(firstMappingInfoFromBLItemNo2.ldrawItemNo))
			{
				using (List<BucketItem>.Enumerator enumerator = this.DefaultBucketItemList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BucketItem current2 = enumerator.Current;
						if (firstMappingInfoFromBLItemNo2.ldrawItemNo.Equals(current2.ModelFileName))
						{
							this.cachedBucketItemList.Add(current2);
						}
					}
				}
			}
			return this.cachedBucketItemList;
		}
		string[] array = keyword.Split(new char[]
		{
			' '
		});
		keyword = string.Empty;
		for (int i = 0; i < array.Length; i++)
		{
			// Inserts spaces around an "x" that follows a digit, so "2x4" becomes "2 x 4" and
			// matches descriptions written with spaced dimensions.
			matchCollection = Regex.Matches(array[i], "[0-9][x]");
			foreach (Match match in matchCollection)
			{
				array[i] = array[i].Replace(match.Value, match.Value.Replace("x", " x "));
			}
			keyword += array[i];
			if (i + 1 != array.Length)
			{
				keyword += " ";
			}
		}
		List<BucketItem> list;
		// Results are cached by the normalised keyword; OnChanged and clear empty this cache
		// whenever the source list can change.
		if (this.cachedSearchResultMap.TryGetValue(keyword, out list))
		{
			this.cachedBucketItemList = list;
			this.m_GroupedBucketItemList = null;
			return this.cachedBucketItemList;
		}
		this.cachedBucketItemList = new List<BucketItem>();
		// The new list is stored in the cache before it is filled; updateCachedBucketItems clears
		// and refills this same instance.
		this.cachedSearchResultMap[keyword] = this.cachedBucketItemList;
		array = keyword.Split(new char[]
		{
			' '
		});
		// Maps each distinct word to how many times it occurs in the query. Example: "2 x 2" gives
		// {"2":2, "x":1}.
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		int num = 1;
		string[] array2 = array;
		for (int i = 0; i < array2.Length; i++)
		{
			string key = array2[i];
			if (dictionary.TryGetValue(key, out num))
			{
				num++;
			}
			// TryGetValue sets num to 0 when the key is missing, so it is reset to 1 for a word
			// seen for the first time.
			if (num < 1)
			{
				num = 1;
			}
			dictionary[key] = num;
		}
		Dictionary<string, int> keywordNumberMap = new Dictionary<string, int>();
		matchCollection = Regex.Matches(keyword, "\\d+");
		foreach (Match match2 in matchCollection)
		{
			string key2 = match2.Value;
			if (keywordNumberMap.TryGetValue(key2, out num))
			{
				keywordNumberMap[key2] = num + 1;
			}
			else
			{
				keywordNumberMap[key2] = 1;
			}
		}
		// For multi-word queries the search starts from the smallest cached result of any single
		// word, since every match must also contain that word. num2 starts one above the default
		// list size so any cached list can win.
		if (dictionary.Count > 1)
		{
			List<BucketItem> list2;
			int num2 = this.DefaultBucketItemList.Count + 1;
			List<BucketItem> list3 = null;
			using (Dictionary<string, int>.KeyCollection.Enumerator enumerator2 = dictionary.Keys.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					string current3 = enumerator2.Current;
					if (this.cachedSearchResultMap.TryGetValue(current3, out list2) && num2 > list2.Count)
					{
						num2 = list2.Count;
						list3 = list2;
					}
				}
			}
			if (list3 != null)
			{
				lock (Bucket.syncRoot)
				{
					this.updateCachedBucketItems(list3, dictionary, keywordNumberMap);
				}
			}
			else
			{
				lock (Bucket.syncRoot)
				{
					this.updateCachedBucketItems(this.DefaultBucketItemList, dictionary, keywordNumberMap);
				}
			}
		}
		else
		{
			lock (Bucket.syncRoot)
			{
				this.updateCachedBucketItems(this.DefaultBucketItemList, dictionary, keywordNumberMap);
			}
		}
		return this.cachedBucketItemList;
	}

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
		foreach (string current in keywordMap.Keys)
		{
			bucketItems = this.getBucketItems(bucketItems, keywordMap.Count, current, keywordMap[current], keywordNumberMap);
		}
		this.cachedBucketItemList.AddRange(bucketItems);
	}

	/// <summary>
	/// Applies one keyword to the repository and returns a new list; an item passes if its
	/// description, model file name, model name or colour name matches. Model name and file name
	/// are checked only for single-word searches. count is how many times the keyword appeared in
	/// the query, so "2 2" needs two occurrences.
	/// </summary>
	private List<BucketItem> getBucketItems(List<BucketItem> repository, int numOfKeyword, string keyword, int count, Dictionary<string, int> keywordNumberMap)
	{
		bool flag = false;
		bool flag2 = false;
		bool flag3 = false;
		bool flag4 = false;
		List<BucketItem> list = new List<BucketItem>();
		foreach (BucketItem current in repository)
		{
			flag = false;
			flag2 = false;
			flag3 = false;
			flag4 = false;
			if (current.Description != null)
			{
				flag = true;
			}
			if (numOfKeyword == 1 && current.ModelName != null)
			{
				flag2 = true;
			}
			if (numOfKeyword == 1 && current.ModelFileName != null)
			{
				flag3 = true;
			}
			// Colour code 16 and -1 have no specific colour to match, so only concretely coloured
			// items can match by colour name.
			if (current.ColorCode != 16 && current.ColorCode != -1 && ColorLibrary.Instance.GetStudioColorForLDrawCode(current.ColorCode) != null)
			{
				flag4 = true;
			}
			if (current.Description != null && flag)
			{
				if (!current.DescriptionLowerCase.Contains(keyword))
				{
					flag = false;
				}
				else if (current.DescriptionLowerCase.Split(new string[]
				{
					keyword
				}, StringSplitOptions.None).Length <= count)
				{
					flag = false;
				}
				// The description also has to satisfy the per-number counts gathered from the
				// whole query, not only this keyword.
				if (flag && !current.isValidForNumberCount(keywordNumberMap))
				{
					flag = false;
				}
			}
			if (current.ModelFileName != null && flag3)
			{
				if (!current.ModelFileName.Contains(keyword))
				{
					flag3 = false;
				}
				else if (current.ModelFileName.Split(new string[]
				{
					keyword
				}, StringSplitOptions.None).Length <= count)
				{
					flag3 = false;
				}
			}
			if (current.ModelName != null && flag2)
			{
				if (!current.ModelName.Contains(keyword))
				{
					flag2 = false;
				}
				else if (current.ModelName.Split(new string[]
				{
					keyword
				}, StringSplitOptions.None).Length <= count)
				{
					flag2 = false;
				}
			}
			if (flag4)
			{
				string colorName = ColorLibrary.Instance.GetStudioColorForLDrawCode(current.ColorCode).ColorName;
				colorName = colorName.ToLower();
				// A colour matches on an exact name or on any occurrence of the keyword, since "<=
				// 1" needs at least one split.
				if (!colorName.Equals(keyword) && colorName.Split(new string[]
				{
					keyword
				}, StringSplitOptions.None).Length <= 1)
				{
					flag4 = false;
				}
			}
			if (flag3 || flag || flag2 || flag4)
			{
				list.Add(current);
			}
		}
		return list;
	}

	public string write()
	{
		// Writes the format read by loadFromLocal. Only one mode flag fits in the second
		// character, so grouped takes priority over submodel and submodel over counting.
		string text = this.IsHavingColoredBricks ? Bucket.PALETTE_FLAG0_COLORED : Bucket.PALETTE_FLAG0_NON_COLORED;
		if (this.IsUsingGroupedBrick)
		{
			text += Bucket.PALETTE_FLAG1_GROUPED;
		}
		else if (this.IsASubmodelPalette)
		{
			text += Bucket.PALETTE_FLAG1_SUBMODEL;
		}
		else if (this.IsUsingBrickCounting)
		{
			text += Bucket.PALETTE_FLAG1_COUNTING;
		}
		else
		{
			text += " ";
		}
		text = text + this.bucketName + "\r\n";
		string text2 = text;
		text = string.Concat(new object[]
		{
			text2,
			string.Empty,
			this.mIndex,
			"\r\n"
		});
		text2 = text;
		text = string.Concat(new object[]
		{
			text2,
			string.Empty,
			this.mSubIndex,
			"\r\n"
		});
		if (this.FavoriteCategoryList_Shape.Count != 0)
		{
			text += "Favorite_Shape ";
			foreach (int current in this.FavoriteCategoryList_Shape)
			{
				text = text + current + ";";
			}
			text += "\r\n";
		}
		if (this.FavoriteCategoryList_BL.Count != 0)
		{
			text += "Favorite_BL ";
			foreach (KeyValuePair<int, int> current2 in this.FavoriteCategoryList_BL)
			{
				text2 = text;
				text = string.Concat(new object[]
				{
					text2,
					current2.Key,
					",",
					current2.Value,
					";"
				});
			}
			text += "\r\n";
		}
		if (this.FavoriteCategoryList_Color.Count != 0)
		{
			text += "Favorite_Color ";
			foreach (int current3 in this.FavoriteCategoryList_Color)
			{
				text = text + current3 + ";";
			}
			text += "\r\n";
		}
		using (List<BucketItem>.Enumerator enumerator4 = this.m_allBucketItemList.GetEnumerator())
		{
			while (enumerator4.MoveNext())
			{
				BucketItem current4 = enumerator4.Current;
				text = text + "0 " + current4.ModelFileName + "\r\n";
				if (current4.Description != null)
				{
					text = text + "1 " + current4.Description + "\r\n";
				}
				// Colour 16 is the default and is omitted; the reader leaves ColorCode at its
				// default when no colour line appears.
				if (current4.ColorCode != 16)
				{
					text2 = text;
					text = text2 + "2 " + current4.ColorCode + "\r\n";
				}
				if (current4.qty > 0)
				{
					text2 = text;
					text = text2 + "4 " + current4.qty + "\r\n";
				}
				if (current4.IsPin)
				{
					text += "5 Pin\r\n";
				}
			}
		}
		this.isChanged = false;
		return text;
	}
}
