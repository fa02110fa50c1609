/*
 * Builds the color palette: a row of color-family buttons and, for one family, scrollable category
 * containers of color tiles. drawColorTile(string) filters the library colors by search words and,
 * when enabled, by availability for the selected parts. It stores the matches per family in
 * lastSearchResult, draws the family buttons, then draws tiles for the first family button. Tiles,
 * containers and family buttons are instantiated once from Resources prefabs, cached by color
 * code, category name and family, and hidden by reparenting to ColorFinder.current.TempTrForHide
 * instead of being destroyed. Update performs the first draw once the library loads and keeps
 * retrying prices that were not yet known. Tile hover and selection are passed on through
 * onHoverColor and onColorSelected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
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
	/// Holds keys only for families with at least one matching color, each list in library order.
	/// </summary>
	public Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> lastSearchResult;
	private Dictionary<int, GameObject> colorCodeToColorTileGODic = new Dictionary<int, GameObject>();
	private Dictionary<string, GameObject> colorCategoryNameToCotainerGODic = new Dictionary<string, GameObject>();
	private Dictionary<StudioColor.ColorFamilyT, GameObject> colorFamilyTypeToGODic = new Dictionary<StudioColor.ColorFamilyT, GameObject>();
	/// <summary>
	/// Tiles whose price info was missing at draw time; Update polls them until a price appears.
	/// </summary>
	private HashSet<ColorTile> updateTileSet_Price = new HashSet<ColorTile>();
	/// <summary>
	/// The prefab fields are static, so the Resources.Load in the draw methods happens once and is
	/// shared by all panels.
	/// </summary>
	private static GameObject ColorContainerPrefab;
	private static GameObject ColorFamilyPrefab;
	private static GameObject ColorTilePrefab = null;
	/// <summary>
	/// The sense is inverted: false means Update should redraw, once the library is loaded, with
	/// ColorFinder.current.mLastKeyword. It starts false and is set true after each redraw.
	/// </summary>
	private bool isNeedRedraw;
	/// <summary>
	/// Invoked by containers when they resize or collapse, so the scroll bounds and both layouts
	/// get recomputed.
	/// </summary>
	private void UpdateFlowLayout()
	{
		this.colorTileScrollView.InvalidateBounds();
		this.flowLayout_colorTiles.repositionNow = true;
		this.flowLayout_colorFamilies.repositionNow = true;
	}
	/// <summary>
	/// Reuses the cached search result instead of filtering again, then scrolls the tiles back to
	/// the top.
	/// </summary>
	private void OnSelectingColorFamily(ColorPalette_ColorFamily colorFamily)
	{
		this.drawColorTile(colorFamily, this.lastSearchResult);
		this.colorTileScrollView.ResetPosition();
	}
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
		Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> colorFamilyDic = ColorLibrary.Instance.ColorFamilyDic;
		// Distinct models of the selected parts, gathered only when unavailable colors are hidden.
		// With an empty selection every color passes the availability test.
		List<LDrawModel> selectedModels = new List<LDrawModel>();
		if (Preferences.Instance.BelleMexConfig.IsHideUnAvailableColor)
		{
			using (List<LDrawPart>.Enumerator partEnumerator = SelectionManager.Instance.SelectingList.GetEnumerator())
			{
				while (partEnumerator.MoveNext())
				{
					LDrawPart part = partEnumerator.Current;
					if (part.Model != null)
					{
						if (!selectedModels.Contains(part.Model))
						{
							selectedModels.Add(part.Model);
						}
					}
				}
			}
		}
		string[] filterWords = null;
		// The text is split on single spaces. Empty pieces from repeated spaces are skipped below,
		// so every non-empty word must match.
		if (!string.IsNullOrEmpty(filterText))
		{
			filterWords = filterText.Split(new char[]
			{
				' '
			});
		}
		foreach (StudioColor.ColorFamilyT family in colorFamilyDic.Keys)
		{
			foreach (StudioColor color in colorFamilyDic[family])
			{
				if (filterWords != null)
				{
					bool matchesAllWords = true;
					for (int i = 0; i < filterWords.Length; i++)
					{
						string word = filterWords[i];
						if (!string.IsNullOrEmpty(word))
						{
							// A word matches when the color name contains it, ignoring case.
							// Otherwise it needs the category name to contain it and, if a
							// nickname exists, the nickname as well. Example: "trans" against a
							// color in "Transparent Colors" with no nickname passes, but fails
							// when the nickname is "Clear".
							if (!color.ColorName.ToLower().Contains(word.ToLower()))
							{
								if ((!string.IsNullOrEmpty(color.CategoryNickName) && !color.CategoryNickName.ToLower().Contains(word.ToLower())) || !color.CategoryName.ToLower().Contains(word.ToLower()))
								{
									matchesAllWords = false;
								}
							}
						}
					}
					if (!matchesAllWords)
					{
						continue;
					}
				}
				// A color stays only if each selected model that is not a user-level submodel is a
				// BL item with known meta info and with color info for this color's BL id.
				if (Preferences.Instance.BelleMexConfig.IsHideUnAvailableColor)
				{
					bool isAvailable = true;
					using (List<LDrawModel>.Enumerator modelEnumerator = selectedModels.GetEnumerator())
					{
						while (modelEnumerator.MoveNext())
						{
							LDrawModel model = modelEnumerator.Current;
							if (!model.IsUserLevelSubModel)
							{
								if (!model.IsBLItem)
								{
									isAvailable = false;
									break;
								}
								// Missing meta info hides the color for now. The subscription lets
								// OnHandleMetaInfoUpdated trigger a redraw when the info arrives.
								if (BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(model.ModelName) == null)
								{
									EventDelegate.Add(model.onMetaInfoModified, new EventDelegate.Callback(this.OnHandleMetaInfoUpdated));
									isAvailable = false;
									break;
								}
								if (BLBrickMetaInfoManager.Instacne.getBLBrickColorInfo(model.ModelName, ColorLibrary.Instance.GetBLColorIdFromLDrawId(color.LDrawColorCode)) == null)
								{
									isAvailable = false;
									break;
								}
							}
						}
					}
					if (!isAvailable)
					{
						continue;
					}
				}
				if (!this.lastSearchResult.ContainsKey(family))
				{
					this.lastSearchResult.Add(family, new List<StudioColor>());
				}
				this.lastSearchResult[family].Add(color);
			}
		}
		// drawColorFamilies resolves the child components when they are still missing, which the
		// tile drawing below depends on.
		this.drawColorFamilies(this.lastSearchResult);
		List<Transform> childList = this.flowLayout_colorFamilies.GetChildList();
		ColorPalette_ColorFamily colorFamily = null;
		using (List<Transform>.Enumerator childEnumerator = childList.GetEnumerator())
		{
			// Takes the first family child, if any. With no matches colorFamily stays null and the
			// tile area is left empty.
			if (childEnumerator.MoveNext())
			{
				Transform firstChild = childEnumerator.Current;
				colorFamily = firstChild.GetComponent<ColorPalette_ColorFamily>();
			}
		}
		this.drawColorTile(colorFamily, this.lastSearchResult);
	}
	/// <summary>
	/// Re-arms the redraw in Update.
	/// </summary>
	private void OnHandleMetaInfoUpdated()
	{
		this.isNeedRedraw = false;
	}
	/// <summary>
	/// Hides every current container first. The family's key must exist in searchResult; visible
	/// family buttons are built from that same dictionary's keys.
	/// </summary>
	public void drawColorTile(ColorPalette_ColorFamily colorFamily, Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> searchResult)
	{
		this.updateTileSet_Price.Clear();
		List<Transform> childList = this.flowLayout_colorTiles.GetChildList();
		foreach (Transform child in childList)
		{
			child.SetParent(ColorFinder.current.TempTrForHide);
		}
		if (colorFamily == null)
		{
			return;
		}
		List<StudioColor> colors = searchResult[colorFamily.LDrawColorFamily];
		GameObject containerGO = null;
		string lastCategoryName = null;
		ColorTileContainerWidget colorTileContainerWidget = null;
		List<ColorTileContainerWidget> shownContainers = new List<ColorTileContainerWidget>();
		if (ColorPaletteScrollViewPanel.ColorContainerPrefab == null)
		{
			ColorPaletteScrollViewPanel.ColorContainerPrefab = (Resources.Load("ColorTileContainerPrefab") as GameObject);
		}
		if (ColorPaletteScrollViewPanel.ColorTilePrefab == null)
		{
			ColorPaletteScrollViewPanel.ColorTilePrefab = (Resources.Load("ColorTile") as GameObject);
		}
		foreach (StudioColor color in colors)
		{
			// The nickname, when present, names the container. A container is switched only when
			// the category differs from the previous color's, so each category's colors must come
			// consecutively. A category seen again later would reuse its container and clear it.
			string categoryName = string.IsNullOrEmpty(color.CategoryNickName) ? color.CategoryName : color.CategoryNickName;
			if (lastCategoryName != categoryName)
			{
				lastCategoryName = categoryName;
				if (this.colorCategoryNameToCotainerGODic.TryGetValue(categoryName, out containerGO))
				{
					containerGO.transform.SetParent(this.flowLayout_colorTiles.transform);
					colorTileContainerWidget = containerGO.GetComponent<ColorTileContainerWidget>();
					// A reused container still holds tiles from its last draw, so they are hidden
					// before this family's tiles are added.
					foreach (Transform tile in colorTileContainerWidget.getChildList())
					{
						tile.SetParent(ColorFinder.current.TempTrForHide);
					}
				}
				else
				{
					containerGO = UnityEngine.Object.Instantiate<GameObject>(ColorPaletteScrollViewPanel.ColorContainerPrefab);
					containerGO.transform.SetParent(this.flowLayout_colorTiles.transform);
					containerGO.transform.localScale = Vector3.one;
					containerGO.name = categoryName;
					colorTileContainerWidget = containerGO.GetComponent<ColorTileContainerWidget>();
					// Only the shown title changes spelling. The container name keeps the raw
					// category, which OnCustomSortForColorCategory looks up.
					colorTileContainerWidget.setTitle(categoryName.Replace("Colours", "Colors"));
					colorTileContainerWidget.onResizeWidget = new ColorTileContainerWidget.VoidDelegator(this.UpdateFlowLayout);
					BoxCollider[] titleColliders = containerGO.GetComponent<CollapsableWidget>().goTitle.GetComponentsInChildren<BoxCollider>();
					for (int i = 0; i < titleColliders.Length; i++)
					{
						BoxCollider boxCollider = titleColliders[i];
						// Colliders take the panel's tag, as tiles and family buttons do.
						boxCollider.tag = base.gameObject.tag;
					}
					UIWidget containerUIWidget = containerGO.GetComponent<UIWidget>();
					// Anchored with zero offsets to the parent of the tile layout, so the
					// container spans its width.
					containerUIWidget.leftAnchor.target = this.flowLayout_colorTiles.transform.parent;
					containerUIWidget.rightAnchor.target = this.flowLayout_colorTiles.transform.parent;
					containerUIWidget.leftAnchor.absolute = 0;
					containerUIWidget.rightAnchor.absolute = 0;
					containerUIWidget.topAnchor.absolute = 0;
					containerUIWidget.bottomAnchor.absolute = 0;
					this.colorCategoryNameToCotainerGODic.Add(categoryName, containerGO);
				}
				shownContainers.Add(colorTileContainerWidget);
			}
			GameObject tileGO;
			// Each color code has one tile object for the panel's lifetime; a cached tile is only
			// moved into the container.
			if (this.colorCodeToColorTileGODic.TryGetValue(color.LDrawColorCode, out tileGO))
			{
				colorTileContainerWidget.addTileGO(tileGO);
			}
			else
			{
				tileGO = UnityEngine.Object.Instantiate<GameObject>(ColorPaletteScrollViewPanel.ColorTilePrefab);
				tileGO.name = string.Empty + color.LDrawColorCode;
				tileGO.tag = base.gameObject.tag;
				UIWidget tileUIWidget = tileGO.GetComponent<UIWidget>();
				tileUIWidget.leftAnchor.target = containerGO.transform;
				tileUIWidget.rightAnchor.target = containerGO.transform;
				tileUIWidget.leftAnchor.absolute = 0;
				tileUIWidget.rightAnchor.absolute = 0;
				UISprite tileSprite = tileGO.transform.Find("Tile").GetComponent<UISprite>();
				tileSprite.depth = 2;
				UILabel tileLabel = tileGO.transform.Find("Text").GetComponent<UILabel>();
				tileLabel.text = color.ColorName;
				tileLabel.depth = 3;
				// The LDrawColorCode setter tints the tile and sets its material badge
				// immediately.
				tileGO.GetComponent<ColorTile>().LDrawColorCode = color.LDrawColorCode;
				// Handlers are attached only when the tile is created, so a reused tile is not
				// subscribed twice.
				tileGO.GetComponent<ColorTile>().onHover += new ColorTile.BoolIntDelegate(this.OnColorHover);
				UIEventListener tileListener = tileGO.GetComponent<UIEventListener>();
				tileListener.onSelect = new UIEventListener.BoolDelegate(this.OnColorSelected);
				colorTileContainerWidget.addTileGO(tileGO);
				this.colorCodeToColorTileGODic.Add(color.LDrawColorCode, tileGO);
			}
			ColorTile colorTile = tileGO.GetComponent<ColorTile>();
			// Cleared on every draw so the tooltip never shows a price from an earlier selection.
			colorTile.PriceStr = null;
			if (Preferences.Instance.BelleMexConfig.IsHideUnAvailableColor)
			{
				// The placeholder stays unless exactly one part is selected and its model is a BL
				// item.
				string priceMarks = "-";
				if (SelectionManager.Instance.SelectingCount == 1)
				{
					if (SelectionManager.Instance.SelectingList[0].Model != null && SelectionManager.Instance.SelectingList[0].Model.IsBLItem)
					{
						BLBrickPriceInfo priceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(SelectionManager.Instance.SelectingList[0].Model.ModelName, color.BLColorID);
						if (priceInfo != null)
						{
							// The marks use the raw price, while the tooltip text is converted at
							// the currency's exchange rate and shows at most three decimals.
							// Example: price 0.5 with exRate 1.2 and code "EUR" gives "Price: 0.6
							// EUR".
							priceMarks = ColorLibrary.Instance.GetMarksForPrice((float)priceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock));
							CurrencyInfo defaultCurrency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
							colorTile.PriceStr = string.Format("Price: {0:0.###} {1}", priceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock) * defaultCurrency.exRate, defaultCurrency.code);
						}
						else
						{
							this.updateTileSet_Price.Add(colorTile);
						}
					}
				}
				// Narrows the name label by 32 to make room for the price marks.
				colorTile.m_Label_Text.rightAnchor.absolute = -32;
				colorTile.m_Label_SubText.text = priceMarks;
				colorTile.m_Label_SubText.gameObject.SetActive(true);
			}
			else
			{
				colorTile.m_Label_Text.rightAnchor.absolute = 0;
				colorTile.m_Label_SubText.gameObject.SetActive(false);
			}
			colorTile.m_GO_CustomColor.SetActive(color.IsCustomColor);
		}
		// Each shown container lays out its tiles and resizes before the outer layout repositions
		// at once.
		using (List<ColorTileContainerWidget>.Enumerator containerEnumerator = shownContainers.GetEnumerator())
		{
			while (containerEnumerator.MoveNext())
			{
				ColorTileContainerWidget container = containerEnumerator.Current;
				container.UpdateFlowLayout();
			}
		}
		this.flowLayout_colorTiles.Reposition();
	}
	/// <summary>
	/// May run before Start, so child components are resolved lazily here.
	/// </summary>
	private void drawColorFamilies(Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> searchResult)
	{
		if (this.flowLayout_colorFamilies == null)
		{
			this.getChildComponents();
		}
		List<Transform> childList = this.flowLayout_colorFamilies.GetChildList();
		foreach (Transform child in childList)
		{
			child.SetParent(ColorFinder.current.TempTrForHide);
		}
		if (ColorPaletteScrollViewPanel.ColorFamilyPrefab == null)
		{
			ColorPaletteScrollViewPanel.ColorFamilyPrefab = (Resources.Load("ColorFamily") as GameObject);
		}
		foreach (StudioColor.ColorFamilyT family in searchResult.Keys)
		{
			GameObject familyGO;
			if (this.colorFamilyTypeToGODic.TryGetValue(family, out familyGO))
			{
				familyGO.transform.SetParent(this.flowLayout_colorFamilies.transform);
			}
			else
			{
				familyGO = UnityEngine.Object.Instantiate<GameObject>(ColorPaletteScrollViewPanel.ColorFamilyPrefab);
				familyGO.transform.SetParent(this.flowLayout_colorFamilies.transform);
				familyGO.transform.localScale = Vector3.one;
				familyGO.tag = this.tag;
				ColorPalette_ColorFamily familyButton = familyGO.GetComponent<ColorPalette_ColorFamily>();
				familyButton.Text = string.Empty;
				familyButton.LDrawColorFamily = family;
				// Button appearance is set only at creation. "All" gets text and a clear tint,
				// Neutral a white tint with its own sprite, and every other family the library's
				// family color.
				if (familyButton.LDrawColorFamily == StudioColor.ColorFamilyT.All)
				{
					familyButton.Text = "All";
					familyButton.Color = Color.clear;
				}
				else if (familyButton.LDrawColorFamily == StudioColor.ColorFamilyT.Neutral)
				{
					familyButton.Color = Color.white;
					familyButton.SpriteName = "color-palette-bw";
				}
				else
				{
					familyButton.Color = ColorLibrary.Instance.GetColorForFamily(family);
				}
				familyButton.onSelected = new ColorPalette_ColorFamily.ColorFamilyDelegate(this.OnSelectingColorFamily);
				this.colorFamilyTypeToGODic.Add(family, familyGO);
			}
		}
		this.flowLayout_colorFamilies.repositionNow = true;
		this.resetScrollBarPosition();
	}
	/// <summary>
	/// Orders containers by the library index of their object names, which are category names or
	/// nicknames.
	/// </summary>
	private int OnCustomSortForColorCategory(Transform a, Transform b)
	{
		int indexA = ColorLibrary.IndexOfCategoryName(a.name);
		int indexB = ColorLibrary.IndexOfCategoryName(b.name);
		return indexA - indexB;
	}
	private void getChildComponents()
	{
		this.colorTileScrollView = this.transform.Find("ColorTilesScrollViewParent").Find("ColorTilesScrollView").GetComponent<UIScrollView>();
		this.flowLayout_colorTiles = this.colorTileScrollView.transform.Find("flowLayout").GetComponent<UIFlow>();
		this.flowLayout_colorFamilies = this.transform.Find("ColorFamiliesScrollViewParent").Find("ColorFamiliesScrollView").Find("flowLayout").GetComponent<UIFlow>();
		this.verticalScrollBar = this.transform.Find("ColorTilesScrollViewParent").Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();
	}
	/// <summary>
	/// Returns the bar to the top at full size; before child lookup it does nothing.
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
		if (ColorLibrary.Instance.IsLoaded)
		{
			if (!this.isNeedRedraw)
			{
				this.drawColorTile(ColorFinder.current.mLastKeyword);
				this.isNeedRedraw = true;
			}
		}
		// Queued tiles are priced against the first selected part's model, since the queue is only
		// filled when exactly one BL-item part was selected.
		if (this.updateTileSet_Price.Count != 0)
		{
			// Priced tiles are collected first and removed afterwards, because the set cannot
			// change while it is being enumerated.
			HashSet<ColorTile> pricedTiles = new HashSet<ColorTile>();
			foreach (ColorTile tile in this.updateTileSet_Price)
			{
				BLBrickPriceInfo priceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(SelectionManager.Instance.SelectingList[0].Model.ModelName, ColorLibrary.Instance.GetBLColorIdFromLDrawId(tile.LDrawColorCode));
				if (priceInfo != null)
				{
					string marksForPrice = ColorLibrary.Instance.GetMarksForPrice((float)priceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock));
					CurrencyInfo defaultCurrency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
					tile.PriceStr = string.Format("Price: {0:0.###} {1}", priceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock) * defaultCurrency.exRate, defaultCurrency.code);
					tile.m_Label_SubText.text = marksForPrice;
					pricedTiles.Add(tile);
				}
			}
			foreach (ColorTile tile in pricedTiles)
			{
				this.updateTileSet_Price.Remove(tile);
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
	/// <summary>
	/// Only the selecting transition is forwarded; deselection is ignored.
	/// </summary>
	private void OnColorSelected(GameObject tileGO, bool isSelected)
	{
		if (isSelected)
		{
			if (this.onColorSelected != null)
			{
				this.onColorSelected(tileGO.GetComponent<ColorTile>());
			}
		}
	}
}
