using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Palette panel: filters the colour library by search words and part availability, lists the
/// matching families, and fills the tile area with category containers for one family. Tiles,
/// containers and family buttons are created once, cached by key, and parked under ColorFinder's
/// hide transform between redraws.
/// </summary>
public class ColorPaletteScrollViewPanel : MonoBehaviour
{
	public delegate void BoolIntDelegate(bool isOver, int colorCode);
	public delegate void ColorTileDelegate(ColorTile colorTile);
	public ColorPaletteScrollViewPanel.BoolIntDelegate onHoverColor;
	public ColorPaletteScrollViewPanel.ColorTileDelegate onColorSelected;
	private UIFlow flowLayout_colorTiles;
	private UIFlow flowLayout_colorFamilies;
	private UIScrollView colorTileScrollView;
	private UIScrollBar verticalScrollBar;
	/// <summary>
	/// Family to matching colours from the last search. A family key exists only if at least one
	/// colour matched, so an unmatched family gets no button.
	/// </summary>
	public Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> lastSearchResult;
	private Dictionary<int, GameObject> colorCodeToColorTileGODic = new Dictionary<int, GameObject>();
	private Dictionary<string, GameObject> colorCategoryNameToCotainerGODic = new Dictionary<string, GameObject>();
	private Dictionary<StudioColor.ColorFamilyT, GameObject> colorFamilyTypeToGODic = new Dictionary<StudioColor.ColorFamilyT, GameObject>();
	private HashSet<ColorTile> updateTileSet_Price = new HashSet<ColorTile>();
	private static GameObject ColorContainerPrefab;
	private static GameObject ColorFamilyPrefab;
	private static GameObject ColorTilePrefab = null;
	/// <summary>
	/// Despite the name, false means a redraw is due: Update redraws while this is false and then
	/// sets it true.
	/// </summary>
	private bool isNeedRedraw;
	/// <summary>
	/// Hooked to each container's resize; bounds must be invalidated before the flows reposition,
	/// or the scroll view keeps stale extents.
	/// </summary>
	private void UpdateFlowLayout()
	{
		this.colorTileScrollView.InvalidateBounds();
		this.flowLayout_colorTiles.repositionNow = true;
		this.flowLayout_colorFamilies.repositionNow = true;
	}
	private void OnSelectingColorFamily(ColorPalette_ColorFamily colorFamily)
	{
		this.drawColorTile(colorFamily, this.lastSearchResult);
		this.colorTileScrollView.ResetPosition();
	}
	/// <summary>
	/// Rebuilds lastSearchResult from the colour library and then draws the first family button.
	/// With an empty result no family button exists, so the tile area is left empty.
	/// </summary>
	public void drawColorTile(string filterText)
	{
		if (this.lastSearchResult == null)
		{
			this.lastSearchResult = new Dictionary<StudioColor.ColorFamilyT, List<StudioColor>>();
		}
		else
		{
			this.lastSearchResult.Clear();
		}
		Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> dictionary = ColorLibrary.Instance.ColorFamilyDic;
		// Distinct models of the selected parts, gathered only when unavailable colours are
		// hidden; with nothing selected it stays empty and every colour passes the availability
		// test.
		List<LDrawModel> list = new List<LDrawModel>();
		if (Preferences.Instance.BelleMexConfig.IsHideUnAvailableColor)
		{
			using (List<LDrawPart>.Enumerator enumerator = SelectionManager.Instance.SelectingList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					LDrawPart current = enumerator.Current;
					if (current.Model != null)
					{
						if (!list.Contains(current.Model))
						{
							list.Add(current.Model);
						}
					}
				}
			}
		}
		string[] array = null;
		if (!string.IsNullOrEmpty(filterText))
		{
			// Splitting on single spaces yields empty words for doubled spaces; those are skipped
			// below, so "red  brick" acts as "red" and "brick".
			array = filterText.Split(new char[]
			{
				' '
			});
		}
		foreach (StudioColor.ColorFamilyT current2 in dictionary.Keys)
		{
			foreach (StudioColor current3 in dictionary[current2])
			{
				if (array != null)
				{
					bool flag = true;
					string[] array2 = array;
					for (int i = 0; i < array2.Length; i++)
					{
						string text = array2[i];
						if (!string.IsNullOrEmpty(text))
						{
							// A word passes if it matches the colour name; otherwise it must match
							// both the category nickname (when set) and the category name. Every
							// word must pass.
							if (!current3.ColorName.ToLower().Contains(text.ToLower()))
							{
								if ((!string.IsNullOrEmpty(current3.CategoryNickName) && !current3.CategoryNickName.ToLower().Contains(text.ToLower())) || !current3.CategoryName.ToLower().Contains(text.ToLower()))
								{
									flag = false;
								}
							}
						}
					}
					if (!flag)
					{
						continue;
					}
				}
				if (Preferences.Instance.BelleMexConfig.IsHideUnAvailableColor)
				{
					bool flag2 = true;
					using (List<LDrawModel>.Enumerator enumerator3 = list.GetEnumerator())
					{
						while (enumerator3.MoveNext())
						{
							LDrawModel current4 = enumerator3.Current;
							// User-level submodels are ignored; any other model without a BL item,
							// meta info or this colour's colour info hides the colour.
							if (!current4.IsUserLevelSubModel)
							{
								if (!current4.IsBLItem)
								{
									flag2 = false;
									break;
								}
								if (BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(current4.ModelName) == null)
								{
									// Meta info is not loaded yet: subscribe so that its arrival
									// clears isNeedRedraw and Update redraws. Each redraw that
									// still finds it missing adds another subscription.
									EventDelegate.Add(current4.onMetaInfoModified, new EventDelegate.Callback(this.OnHandleMetaInfoUpdated));
									flag2 = false;
									break;
								}
								if (BLBrickMetaInfoManager.Instacne.getBLBrickColorInfo(current4.ModelName, ColorLibrary.Instance.GetBLColorIdFromLDrawId(current3.LDrawColorCode)) == null)
								{
									flag2 = false;
									break;
								}
							}
						}
					}
					if (!flag2)
					{
						continue;
					}
				}
				if (!this.lastSearchResult.ContainsKey(current2))
				{
					this.lastSearchResult.Add(current2, new List<StudioColor>());
				}
				this.lastSearchResult[current2].Add(current3);
			}
		}
		// Only the first family child is drawn after the search, so a search always lands on that
		// family.
		this.drawColorFamilies(this.lastSearchResult);
		List<Transform> childList = this.flowLayout_colorFamilies.GetChildList();
		ColorPalette_ColorFamily colorFamily = null;
		using (List<Transform>.Enumerator enumerator4 = childList.GetEnumerator())
		{
			if (enumerator4.MoveNext())
			{
				Transform current5 = enumerator4.Current;
				colorFamily = current5.GetComponent<ColorPalette_ColorFamily>();
			}
		}
		this.drawColorTile(colorFamily, this.lastSearchResult);
	}
	private void OnHandleMetaInfoUpdated()
	{
		this.isNeedRedraw = false;
	}
	/// <summary>
	/// Draws the tiles of one family, grouped into category containers in list order. Every current
	/// child is parked under the hide transform first, so a null family leaves the area empty. The
	/// family must be a key of searchResult.
	/// </summary>
	public void drawColorTile(ColorPalette_ColorFamily colorFamily, Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> searchResult)
	{
		this.updateTileSet_Price.Clear();
		List<Transform> childList = this.flowLayout_colorTiles.GetChildList();
		foreach (Transform current in childList)
		{
			current.SetParent(ColorFinder.current.TempTrForHide);
		}
		if (colorFamily == null)
		{
			return;
		}
		List<StudioColor> list = searchResult[colorFamily.LDrawColorFamily];
		GameObject gameObject = null;
		string text = null;
		ColorTileContainerWidget colorTileContainerWidget = null;
		List<ColorTileContainerWidget> list2 = new List<ColorTileContainerWidget>();
		if (ColorPaletteScrollViewPanel.ColorContainerPrefab == null)
		{
			ColorPaletteScrollViewPanel.ColorContainerPrefab = (Resources.Load("ColorTileContainerPrefab") as GameObject);
		}
		if (ColorPaletteScrollViewPanel.ColorTilePrefab == null)
		{
			ColorPaletteScrollViewPanel.ColorTilePrefab = (Resources.Load("ColorTile") as GameObject);
		}
		foreach (StudioColor current2 in list)
		{
			// A new container starts whenever the category changes between neighbouring colours.
			// If colours of one category are not adjacent, its container is fetched again and its
			// earlier tiles are parked, so only the last run of that category stays shown.
			string text2 = string.IsNullOrEmpty(current2.CategoryNickName) ? current2.CategoryName : current2.CategoryNickName;
			if (text != text2)
			{
				text = text2;
				if (this.colorCategoryNameToCotainerGODic.TryGetValue(text2, out gameObject))
				{
					gameObject.transform.SetParent(this.flowLayout_colorTiles.transform);
					colorTileContainerWidget = gameObject.GetComponent<ColorTileContainerWidget>();
					foreach (Transform current3 in colorTileContainerWidget.getChildList())
					{
						current3.SetParent(ColorFinder.current.TempTrForHide);
					}
				}
				else
				{
					gameObject = UnityEngine.Object.Instantiate<GameObject>(ColorPaletteScrollViewPanel.ColorContainerPrefab);
					gameObject.transform.SetParent(this.flowLayout_colorTiles.transform);
					gameObject.transform.localScale = Vector3.one;
					gameObject.name = text2;
					colorTileContainerWidget = gameObject.GetComponent<ColorTileContainerWidget>();
					// The title is shown with "Colours" changed to "Colors"; the cache key and
					// object name keep the raw category text, and the custom sort looks up the
					// category index by that name.
					colorTileContainerWidget.setTitle(text2.Replace("Colours", "Colors"));
					colorTileContainerWidget.onResizeWidget = new ColorTileContainerWidget.VoidDelegator(this.UpdateFlowLayout);
					BoxCollider[] componentsInChildren = gameObject.GetComponent<CollapsableWidget>().goTitle.GetComponentsInChildren<BoxCollider>();
					for (int i = 0; i < componentsInChildren.Length; i++)
					{
						BoxCollider boxCollider = componentsInChildren[i];
						// Title colliders take the panel's tag, like the tiles below.
						boxCollider.tag = base.gameObject.tag;
					}
					UIWidget component = gameObject.GetComponent<UIWidget>();
					component.leftAnchor.target = this.flowLayout_colorTiles.transform.parent;
					component.rightAnchor.target = this.flowLayout_colorTiles.transform.parent;
					component.leftAnchor.absolute = 0;
					component.rightAnchor.absolute = 0;
					component.topAnchor.absolute = 0;
					component.bottomAnchor.absolute = 0;
					this.colorCategoryNameToCotainerGODic.Add(text2, gameObject);
				}
				list2.Add(colorTileContainerWidget);
			}
			GameObject gameObject2;
			if (this.colorCodeToColorTileGODic.TryGetValue(current2.LDrawColorCode, out gameObject2))
			{
				colorTileContainerWidget.addTileGO(gameObject2);
			}
			else
			{
				gameObject2 = UnityEngine.Object.Instantiate<GameObject>(ColorPaletteScrollViewPanel.ColorTilePrefab);
				gameObject2.name = string.Empty + current2.LDrawColorCode;
				gameObject2.tag = base.gameObject.tag;
				UIWidget component2 = gameObject2.GetComponent<UIWidget>();
				// A tile anchors to the container it was first created in. A cached tile keeps
				// those anchors even when it is later added to another container.
				component2.leftAnchor.target = gameObject.transform;
				component2.rightAnchor.target = gameObject.transform;
				component2.leftAnchor.absolute = 0;
				component2.rightAnchor.absolute = 0;
				UISprite component3 = gameObject2.transform.Find("Tile").GetComponent<UISprite>();
				component3.depth = 2;
				UILabel component4 = gameObject2.transform.Find("Text").GetComponent<UILabel>();
				component4.text = current2.ColorName;
				component4.depth = 3;
				gameObject2.GetComponent<ColorTile>().LDrawColorCode = current2.LDrawColorCode;
				gameObject2.GetComponent<ColorTile>().onHover += new ColorTile.BoolIntDelegate(this.OnColorHover);
				UIEventListener component5 = gameObject2.GetComponent<UIEventListener>();
				component5.onSelect = new UIEventListener.BoolDelegate(this.OnColorSelected);
				colorTileContainerWidget.addTileGO(gameObject2);
				this.colorCodeToColorTileGODic.Add(current2.LDrawColorCode, gameObject2);
			}
			ColorTile component6 = gameObject2.GetComponent<ColorTile>();
			// Price text is cleared on every draw, so a stale price from another selection never
			// shows in the tooltip.
			component6.PriceStr = null;
			if (Preferences.Instance.BelleMexConfig.IsHideUnAvailableColor)
			{
				// "-" stays as the sub-text whenever the selection is not a single BL part or its
				// price is not yet known.
				string text3 = "-";
				if (SelectionManager.Instance.SelectingCount == 1)
				{
					if (SelectionManager.Instance.SelectingList[0].Model != null && SelectionManager.Instance.SelectingList[0].Model.IsBLItem)
					{
						BLBrickPriceInfo bLBrickPriceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(SelectionManager.Instance.SelectingList[0].Model.ModelName, current2.BLColorID);
						if (bLBrickPriceInfo != null)
						{
							text3 = ColorLibrary.Instance.GetMarksForPrice((float)bLBrickPriceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock));
							CurrencyInfo defaultCurrency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
							component6.PriceStr = string.Format("Price: {0:0.###} {1}", bLBrickPriceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock) * defaultCurrency.exRate, defaultCurrency.code);
						}
						else
						{
							// The price is not loaded yet; Update keeps retrying this tile until
							// it is found.
							this.updateTileSet_Price.Add(component6);
						}
					}
				}
				// Room is left on the right for the price-mark sub-label.
				component6.m_Label_Text.rightAnchor.absolute = -32;
				component6.m_Label_SubText.text = text3;
				component6.m_Label_SubText.gameObject.SetActive(true);
			}
			else
			{
				component6.m_Label_Text.rightAnchor.absolute = 0;
				component6.m_Label_SubText.gameObject.SetActive(false);
			}
			component6.m_GO_CustomColor.SetActive(current2.IsCustomColor);
		}
		// Containers are laid out only after all their tiles are added, so each container's height
		// comes from its full tile set.
		using (List<ColorTileContainerWidget>.Enumerator enumerator5 = list2.GetEnumerator())
		{
			while (enumerator5.MoveNext())
			{
				ColorTileContainerWidget current4 = enumerator5.Current;
				current4.UpdateFlowLayout();
			}
		}
		this.flowLayout_colorTiles.Reposition();
	}
	/// <summary>
	/// Shows one button per family in searchResult, reusing cached buttons and parking the rest. It
	/// may run before Start, so child lookups are made here when missing.
	/// </summary>
	private void drawColorFamilies(Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> searchResult)
	{
		if (this.flowLayout_colorFamilies == null)
		{
			this.getChildComponents();
		}
		List<Transform> childList = this.flowLayout_colorFamilies.GetChildList();
		foreach (Transform current in childList)
		{
			current.SetParent(ColorFinder.current.TempTrForHide);
		}
		if (ColorPaletteScrollViewPanel.ColorFamilyPrefab == null)
		{
			ColorPaletteScrollViewPanel.ColorFamilyPrefab = (Resources.Load("ColorFamily") as GameObject);
		}
		foreach (StudioColor.ColorFamilyT current2 in searchResult.Keys)
		{
			GameObject gameObject;
			if (this.colorFamilyTypeToGODic.TryGetValue(current2, out gameObject))
			{
				gameObject.transform.SetParent(this.flowLayout_colorFamilies.transform);
			}
			else
			{
				gameObject = UnityEngine.Object.Instantiate<GameObject>(ColorPaletteScrollViewPanel.ColorFamilyPrefab);
				gameObject.transform.SetParent(this.flowLayout_colorFamilies.transform);
				gameObject.transform.localScale = Vector3.one;
				gameObject.tag = this.tag;
				ColorPalette_ColorFamily component = gameObject.GetComponent<ColorPalette_ColorFamily>();
				component.Text = string.Empty;
				component.LDrawColorFamily = current2;
				if (component.LDrawColorFamily == StudioColor.ColorFamilyT.All)
				{
					component.Text = "All";
					component.Color = Color.clear;
				}
				else if (component.LDrawColorFamily == StudioColor.ColorFamilyT.Neutral)
				{
					component.Color = Color.white;
					component.SpriteName = "color-palette-bw";
				}
				else
				{
					component.Color = ColorLibrary.Instance.GetColorForFamily(current2);
				}
				component.onSelected = new ColorPalette_ColorFamily.ColorFamilyDelegate(this.OnSelectingColorFamily);
				this.colorFamilyTypeToGODic.Add(current2, gameObject);
			}
		}
		this.flowLayout_colorFamilies.repositionNow = true;
		this.resetScrollBarPosition();
	}
	/// <summary>
	/// Orders category containers by ColorLibrary's category index, read from the object name,
	/// which holds the raw category text.
	/// </summary>
	private int OnCustomSortForColorCategory(Transform a, Transform b)
	{
		int num = ColorLibrary.IndexOfCategoryName(a.name);
		int num2 = ColorLibrary.IndexOfCategoryName(b.name);
		return num - num2;
	}
	private void getChildComponents()
	{
		this.colorTileScrollView = this.transform.Find("ColorTilesScrollViewParent").Find("ColorTilesScrollView").GetComponent<UIScrollView>();
		this.flowLayout_colorTiles = this.colorTileScrollView.transform.Find("flowLayout").GetComponent<UIFlow>();
		this.flowLayout_colorFamilies = this.transform.Find("ColorFamiliesScrollViewParent").Find("ColorFamiliesScrollView").Find("flowLayout").GetComponent<UIFlow>();
		this.verticalScrollBar = this.transform.Find("ColorTilesScrollViewParent").Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();
	}
	/// <summary>
	/// Puts the tile scroll bar back at the top at full size; before the child lookups run it does
	/// nothing.
	/// </summary>
	public void resetScrollBarPosition()
	{
		if (this.verticalScrollBar == null)
		{
			return;
		}
		this.verticalScrollBar.barSize = 1f;
		this.verticalScrollBar.value = 0f;
	}
	private void Start()
	{
		this.getChildComponents();
		this.flowLayout_colorTiles.sorting = UIFlow.Sorting.Custom;
		this.flowLayout_colorTiles.onCustomSort = new System.Comparison<Transform>(this.OnCustomSortForColorCategory);
	}
	private void Update()
	{
		// Draws once after the colour library loads, and again whenever isNeedRedraw is cleared by
		// a meta-info update.
		if (ColorLibrary.Instance.IsLoaded)
		{
			if (!this.isNeedRedraw)
			{
				this.drawColorTile(ColorFinder.current.mLastKeyword);
				this.isNeedRedraw = true;
			}
		}
		// Polls each frame for prices that were missing at draw time. Tiles are removed after the
		// loop because a HashSet cannot change while it is enumerated. This reads
		// SelectingList[0], so a non-empty pending set expects a selection.
		if (this.updateTileSet_Price.Count != 0)
		{
			HashSet<ColorTile> hashSet = new HashSet<ColorTile>();
			foreach (ColorTile current in this.updateTileSet_Price)
			{
				BLBrickPriceInfo bLBrickPriceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(SelectionManager.Instance.SelectingList[0].Model.ModelName, ColorLibrary.Instance.GetBLColorIdFromLDrawId(current.LDrawColorCode));
				if (bLBrickPriceInfo != null)
				{
					string marksForPrice = ColorLibrary.Instance.GetMarksForPrice((float)bLBrickPriceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock));
					CurrencyInfo defaultCurrency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
					current.PriceStr = string.Format("Price: {0:0.###} {1}", bLBrickPriceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock) * defaultCurrency.exRate, defaultCurrency.code);
					current.m_Label_SubText.text = marksForPrice;
					hashSet.Add(current);
				}
			}
			foreach (ColorTile current2 in hashSet)
			{
				this.updateTileSet_Price.Remove(current2);
			}
		}
	}
	private void OnColorHover(bool isOver, int colorCode)
	{
		if (this.onHoverColor != null)
		{
			this.onHoverColor(isOver, colorCode);
		}
	}
	private void OnColorSelected(GameObject obj, bool isSelected)
	{
		if (isSelected)
		{
			if (this.onColorSelected != null)
			{
				this.onColorSelected(obj.GetComponent<ColorTile>());
			}
		}
	}
}
