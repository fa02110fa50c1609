/*
 * Draws one size-guide item on a design page. It renders each part in the item's data to a trimmed
 * orthographic texture, stacks those textures vertically with optional round length badges, puts a
 * label to their right, and sizes a rounded background around all of it. Change events from the
 * meta only set dirty flags, and Update does the pending work once per frame: a full rebuild
 * first, otherwise a style pass, otherwise a selection pass. Clicks, drags, hover and context-menu
 * commands go through the page view, the menu handler and the wrapper singleton. ItemMeta must be
 * set before Start, because Start reads its depth.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Ins_PageDesign_SizeGuideItem : MonoBehaviour {

	#region Variables set in Inspector
	/// <summary>
	/// Its width and height are the reference size for converting between the stored content-rect
	/// fractions and local positions.
	/// </summary>
	public UIWidget m_MainWidget;

	public UIEventListener m_EventListener;

	/// <summary>
	/// The movable box holding the textures, label and background; its pivotOffset enters every
	/// position conversion below.
	/// </summary>
	public UIWidget m_Rect;
	/// <summary>
	/// Parent of the per-part items created in UpdateTextures; UpdateSize sets its anchors to the
	/// padding.
	/// </summary>
	public UIWidget m_Container;

	/// <summary>
	/// Cloned once per part; the code expects it to have children named Texture and
	/// LengthIndicator, and the latter a child named Label.
	/// </summary>
	public GameObject m_ItemPrefab;

	public SBRoundedRect m_Background;
	public UILabel m_Label;

	/// <summary>
	/// Shown while the item is selected or hovered; see UpdateSelectionState.
	/// </summary>
	public GameObject m_GameObject_OverlayPanel;


	/// <summary>
	/// Menu entries are told apart by their OriginalText in initEventListner.
	/// </summary>
	public SBPopupListRoot m_PopUpListRoot_ContextMenu;
	#endregion

	#region Members for implmentation

	private Ins_PageDesign_SizeGuideItemMeta m_ItemMeta;
	/// <summary>
	/// Assigning the same meta does nothing. Otherwise the old meta's four events are unhooked
	/// before the new meta is hooked, so the old one can no longer set flags here, and a full
	/// rebuild is queued for the next Update.
	/// </summary>
	public Ins_PageDesign_SizeGuideItemMeta ItemMeta {
		get { return m_ItemMeta; }
		set {
			if (m_ItemMeta == value) {
				return;
			}
			RemoveEventHander();
			m_ItemMeta = value;
			AddEventHandler();

			IsNeedUpdateAll = true;
		}
	}
	/// <summary>
	/// onChanged and onStyleChanged both map to a style pass only, so data events never rebuild the
	/// textures; only IsNeedUpdateAll does that.
	/// </summary>
	private void AddEventHandler() {
		if (m_ItemMeta == null) {
			return;
		}
		m_ItemMeta.onChanged += HandleChangedStyle;
		m_ItemMeta.onStyleChanged += HandleChangedStyle;
		m_ItemMeta.onDepthChanged += HandleDepthChanged;
		m_ItemMeta.onSelectionStateChanged += HandleChangedSelectionState;
	}
	private void RemoveEventHander() {
		if (m_ItemMeta == null) {
			return;
		}

		m_ItemMeta.onChanged -= HandleChangedStyle;
		m_ItemMeta.onStyleChanged -= HandleChangedStyle;
		m_ItemMeta.onDepthChanged -= HandleDepthChanged;
		m_ItemMeta.onSelectionStateChanged -= HandleChangedSelectionState;
	}
	private void HandleChangedStyle() {
		IsNeedUpdateStyle = true;
	}
	private void HandleDepthChanged() {
		IsNeedUpdateDepth = true;
	}
	private void HandleChangedSelectionState() {
		IsNeedUpdateSelectionState = true;
	}

	private string prevStringValue = null;
	private float prevFloatValue = 0f;

	public Ins_PageDesign_SlotItem ParentSlot { get; set; }

	bool IsHover { get; set; }

	public bool IsForRendering { get; set; }
	int m_componentScale = 1;
	/// <summary>
	/// Multiplies every pixel size (padding, fonts, borders, textures) and is divided out of sizes
	/// stored back into the data, so stored values stay at scale 1; with scale 2, a 100 px texture
	/// width is stored as 50.
	/// </summary>
	public int ComponentScale {
		get { return m_componentScale; }
		set { m_componentScale = value; }
	}

	/// <summary>
	/// Both flags start true, so the first Update after a meta is assigned does a full build.
	/// </summary>
	bool m_IsNeedUpdateAll = true;
	public bool IsNeedUpdateAll {
		get{ return m_IsNeedUpdateAll; }
		set{ m_IsNeedUpdateAll = value; }
	}
	bool m_IsNeedUpdateStyle = true;
	public bool IsNeedUpdateStyle {
		get{ return m_IsNeedUpdateStyle; }
		set{ m_IsNeedUpdateStyle = value; }
	}

	public bool IsNeedUpdateDepth{ get; set; }
	public bool IsNeedUpdateSelectionState{ get; set; }
	#endregion

	#region Initialize and Finalize
	/// <summary>
	/// Hooks the listeners, copies the data's depth into the DepthController, queues a depth
	/// recalculation and then syncs selection with the page view's current selection.
	/// </summary>
	void Start() {
		initEventListner();

		GetComponent<DepthController>().m_depth = ItemMeta.ItemData.Depth;
		IsNeedUpdateDepth = true;

		HandleSelectingComponentChanged();
	}


	void OnDestroy() {
		RemoveEventHander();
		// The page view event is static and would keep referring to this component after
		// destruction if it were not removed here.
		Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
	}
	#endregion



	#region Handling EventListner
	void initEventListner() {
		Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;

		// A click selects this item's meta on the current page view with no sub-component.
		m_EventListener.onClick += delegate(GameObject obj) {
			Ins_PageDesign_PageView.Current.SetSelectedComponent((Ins_IPageDesign_ContentItemMeta)ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
		};
		// A drag start also selects the item and gives m_Rect to the page item as the dragged
		// widget.
		m_EventListener.onDragStart += delegate(GameObject obj) {
			Ins_PageDesign_PageView.Current.SetSelectedComponent((Ins_IPageDesign_ContentItemMeta)ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);

			Ins_PageDesign_PageView.Current.m_pageItem.DraggingComponents = m_Rect;
		};
		m_EventListener.onDragEnd += delegate(GameObject obj) {
			// The dropped position is written back before the dragged widget is cleared.
			HandleUpdateLayout();

			Ins_PageDesign_PageView.Current.m_pageItem.DraggingComponents = null;
		};
		m_EventListener.onHover += (GameObject obj, bool isOver) => {
			IsHover = isOver;
			IsNeedUpdateSelectionState = true;
		};


		m_PopUpListRoot_ContextMenu.onSelectMenuItem += delegate(SBMenuItem item) {
			// The four clipboard commands go to the menu handler only when one exists; any other
			// text is passed to the DepthController as a depth command.
			switch (item.OriginalText) {
			case "Copy":
				if (Ins_MenuHandler.Current != null) {
					Ins_MenuHandler.Current.HandleCopy(null);
				}
				break;
			case "Cut":
				if (Ins_MenuHandler.Current != null) {
					Ins_MenuHandler.Current.HandleCut(null);
				}
				break;
			case "Paste":
				if (Ins_MenuHandler.Current != null) {
					Ins_MenuHandler.Current.HandlePaste(null);
				}
				break;
			case "Delete":
				if (Ins_MenuHandler.Current != null) {
					Ins_MenuHandler.Current.HandleDelete(null);
				}
				break;
			default:
				// Depth is read before and after the command so the wrapper gets a range around
				// the move: 3 to 5 passes 2 and 6, 3 to 1 passes 4 and 0, and an unchanged 3 takes
				// the else branch and passes 4 and 2.
				int currentDepth = m_ItemMeta.ItemData.Depth;
				GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
				int newDepth = m_ItemMeta.ItemData.Depth;
				if (newDepth > currentDepth) {
					BelleMexWrapper.Instance.Ins_PageDesign_SizeGuide_ChangeDepth(m_ItemMeta.ItemData, currentDepth - 1, newDepth + 1, true);
				} else {
					BelleMexWrapper.Instance.Ins_PageDesign_SizeGuide_ChangeDepth(m_ItemMeta.ItemData, currentDepth + 1, newDepth - 1, true);
				}
				break;
			}
		};

	}
	#endregion

	#region Update and LateUpdate
	/// <summary>
	/// UpdateAll includes the style pass and the style pass includes the selection pass, so at most
	/// one branch runs per frame. Each pass clears its flag first, so an event raised during the
	/// pass is handled on the next frame.
	/// </summary>
	void Update() {
		if (m_ItemMeta == null) {
			return;
		}
		if (IsNeedUpdateAll) {
			UpdateAll();
		} else if (IsNeedUpdateStyle) {
			UpdateStyle();
		} else if (IsNeedUpdateSelectionState) {
			UpdateSelectionState();
		}

		if (IsNeedUpdateDepth) {
			IsNeedUpdateDepth = false;
			GetComponent<DepthController>().m_depth = m_ItemMeta.ItemData.Depth;
			GetComponent<DepthController>().RecaulateDepth();
		}
	}

	void HandleSelectingComponentChanged() {
		// Items built for rendering ignore selection. The selected item publishes its
		// DepthController to the page view; a deselected item clears it only if it is still the
		// published one, so another item's controller is kept.
		if (!IsForRendering) {
			ItemMeta.IsSelected = ItemMeta == Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta;
			if (ItemMeta.IsSelected) {
				Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
			} else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>()) {
				Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
			}
			IsNeedUpdateSelectionState = true;
		}
	}

	void UpdateSelectionState() {
		IsNeedUpdateSelectionState = false;
		// The overlay is shown for either selection or hover.
		if (ItemMeta.IsSelected || IsHover) {
			m_GameObject_OverlayPanel.SetActive(true);
		} else {
			m_GameObject_OverlayPanel.SetActive(false);
		}
	}


	/// <summary>
	/// Sends every current style value unchanged along with the rect from CalcuateContentRect, so
	/// only the position and size change through the wrapper.
	/// </summary>
	void HandleUpdateLayout() {
		Ins_SizeGuideItemData itemData = ItemMeta.ItemData;
		Rect rect = CalcuateContentRect();
		BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(itemData, itemData.IsPartSizeGuideUseGlobalStyle, rect, itemData.IsPartSizeGuideUseBackground, itemData.PartSizeGuideBgColor, itemData.IsPartSizeGuideUseBorder, itemData.PartSizeGuideBorderColor, itemData.PartSizeGuideBorderThickness, itemData.PartSizeGuideBorderRadius, itemData.PartSizeGuideFontFamily, itemData.PartSizeGuideFontStyle, itemData.PartSizeGuideFontSize, itemData.PartSizeGuideFontColor, itemData.PartSizeGuidePaddingInMili, itemData.PartSizeGuideAssemblyMarginInMili, itemData.PaddingUnit, itemData.IsPartSizeGuideUseLengthIndicator, itemData.IsPartSizeGuideUseLengthBackground, itemData.PartSizeGuideLengthBgColor, itemData.IsPartSizeGuideUseLengthBorder, itemData.PartSizeGuideLengthBorderColor, itemData.PartSizeGuideLengthBorderThickness, itemData.PartSizeGuideLengthFontFamily, itemData.PartSizeGuideLengthFontStyle, itemData.PartSizeGuideLengthFontSize, itemData.PartSizeGuideLengthFontColor, true);
	}


	void UpdateAll() {
		IsNeedUpdateAll = false;
		// Textures are built first because the style pass measures the children created here.
		UpdateTextures();
		UpdateStyle();
	}
	void UpdateStyle() {
		IsNeedUpdateStyle = false;
		UpdateFont();
		UpdateLengthIndicator();
		UpdateSize();
		UpdateSelectionState();

		Ins_SizeGuideItemData itemData = m_ItemMeta.ItemData;
		// A zero-width or zero-height stored rect puts the box so that its right edge lies at the
		// main widget's width and its bottom edge at y 0, then saves that placement as the content
		// rect.
		if (Vertex.FastApproximately(itemData.ContentRect.height, 0f) || Vertex.FastApproximately(itemData.ContentRect.width, 0f)) {
			m_Rect.transform.localPosition = new Vector2(m_MainWidget.width - m_Rect.width * (1f - m_Rect.pivotOffset.x), m_Rect.height * m_Rect.pivotOffset.y);
			itemData.ContentRect = CalcuateContentRect();
		}

		// Inverse of CalcuateContentRect for position: with main width 800, x 0.25, rect width 200
		// and pivot 0.5, the local x is 200 + 100 = 300.
		m_Rect.transform.localPosition = new Vector2(itemData.ContentRect.x * m_MainWidget.width + m_Rect.width * m_Rect.pivotOffset.x, itemData.ContentRect.y * m_MainWidget.height + m_Rect.height * m_Rect.pivotOffset.y);
		GetComponent<DepthController>().Refesh();
	}

	Rect CalcuateContentRect() {
		// Position becomes a fraction of the main widget measured from the box's pivot-corrected
		// corner, and size becomes millimetres divided by ComponentScale; local x 300, width 200,
		// pivot 0.5 and main width 800 give (300 − 100) / 800 = 0.25.
		return new Rect((m_Rect.transform.localPosition.x - m_Rect.width * m_Rect.pivotOffset.x) / m_MainWidget.width, (m_Rect.transform.localPosition.y - m_Rect.height * m_Rect.pivotOffset.y) / m_MainWidget.height, Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.width) / ComponentScale, Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.height) / ComponentScale);
	}

	void UpdateTextures() {
		// Removes all existing children, then adds one child per part in Parts order; UpdateSize
		// stacks them in that order and TextureSizeList uses the same indices.
		NGUITools.DestroyChildren(m_Container.transform);
		if (m_ItemMeta == null) {
			return;
		}
		Ins_SizeGuideItemData size_guide = m_ItemMeta.ItemData;

		CameraControlInfo cci = new CameraControlInfo();
		cci.isOrthographicMode = true;

		// 4 px times the scale; the generator is given half of it.
		float padding = 4f * ComponentScale;

		foreach (LDrawPart part in size_guide.Parts) {
			Vector3 modelSizeforOrth = part.Model.Bounds.size;

			cci.rotationForModel_z = 0f;
			// Picks camera angles and model rotation by the longest bounding-box axis, with ties
			// going to x and then z, and reorders the size so its x holds that longest axis;
			// bounds (2, 5, 3) take the last branch and become (5, 3, 2).
			if (modelSizeforOrth.x >= Mathf.Max(modelSizeforOrth.y, modelSizeforOrth.z)) {
				cci.fai = -90f * Mathf.Deg2Rad;
				cci.theta = 0;
				cci.rotationForModel_y = 0f;
				cci.rotationForModel_z = 0f;
			} else if (modelSizeforOrth.z >= Mathf.Max(modelSizeforOrth.x, modelSizeforOrth.y) ) {
				cci.fai = -90f * Mathf.Deg2Rad;
				cci.theta = 0;
				cci.rotationForModel_y = -90f * Mathf.Deg2Rad;
				cci.rotationForModel_z = 0f;
				modelSizeforOrth = new Vector3(modelSizeforOrth.z, modelSizeforOrth.y, modelSizeforOrth.x);
			} else {
				cci.fai = 0f;
				cci.theta = 0;
				cci.rotationForModel_y = 0f;
				cci.rotationForModel_z = -90f * Mathf.Deg2Rad;
				modelSizeforOrth = new Vector3(modelSizeforOrth.y, modelSizeforOrth.z, modelSizeforOrth.x);
			}

			Vector2 size = Ins_StyleHelper.PreviewTexture.CalculateTextureSize(modelSizeforOrth, padding);

			Texture texture_unperted = RenderTextureGenerator.makeTexture(part, (int)size.x, (int)size.y, false, true, padding / 2f, cci, false);
			Vector2 offset;
			// The render is trimmed to its content, and the untrimmed texture is destroyed at
			// once.
			Texture2D texture_trimmed = RenderTextureGenerator.TrimTexture((Texture2D)texture_unperted, out offset);
			Object.DestroyImmediate(texture_unperted, true);
			Texture texture = texture_trimmed;

			// The displayed width is 40% of the longest extent, treated as millimetres, converted
			// to scaled pixels; a 50 mm extent gives 20 mm, and if that is 80 px against a 160 px
			// texture, the scale is 0.5.
			float ParentPadding = modelSizeforOrth.x * 0.4f;
			float parentPaddngInPixel = Ins_StyleHelper.LengthUnit.ConvertUnits(ParentPadding, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * ComponentScale;
			float parentScale = parentPaddngInPixel / texture.width;

			GameObject item = (GameObject)GameObject.Instantiate(m_ItemPrefab);
			item.SetActive(true);

			Transform item_transform = item.transform;
			// Scale and position are reset after reparenting so the clone sits at the container
			// origin at unit scale.
			item_transform.parent = m_Container.transform;
			item_transform.localScale = Vector3.one;
			item_transform.localPosition = Vector3.zero;

			//Texture
			UITexture uiTexture = item_transform.Find("Texture").GetComponent<UITexture>();
			uiTexture.mainTexture = texture;
			uiTexture.width = texture.width;
			uiTexture.height = texture.height;
			uiTexture.transform.localScale = new Vector2(parentScale, parentScale);
		}
	}

	/// <summary>
	/// Disabled background or border options become clear colours and zero thickness, and the
	/// object is hidden when both are off.
	/// </summary>
	void UpdateBackground() {
		if (m_ItemMeta == null) {
			return;
		}
		Ins_SizeGuideItemData itemData = m_ItemMeta.ItemData;
		m_Background.UpdateTexture(
			m_Rect.width, m_Rect.height,
			itemData.IsPartSizeGuideUseBackground ? itemData.PartSizeGuideBgColor : Color.clear,
			itemData.IsPartSizeGuideUseBorder ? itemData.PartSizeGuideBorderThickness * ComponentScale : 0,
			itemData.IsPartSizeGuideUseBorder ? itemData.PartSizeGuideBorderColor : Color.clear,
			itemData.PartSizeGuideBorderRadius * ComponentScale);
		if (!itemData.IsPartSizeGuideUseBackground && !itemData.IsPartSizeGuideUseBorder) {
			m_Background.gameObject.SetActive(false);
		} else {
			m_Background.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Calls ChangeFontForLabel only when the family name, style or pixel size differ, assigns the
	/// size directly if it still differs, and always sets the colour.
	/// </summary>
	void UpdateFont() {
		if (m_ItemMeta == null) {
			return;
		}
		Ins_SizeGuideItemData itemData = m_ItemMeta.ItemData;
		int fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(itemData.PartSizeGuideFontSize) * ComponentScale;
		if (!m_Label.ambigiousFont.name.Equals(itemData.PartSizeGuideFontFamily) || 
			m_Label.fontStyle != itemData.PartSizeGuideFontStyle || 
			m_Label.fontSize != fontSize) {
			Ins_FontManager.Instance.ChangeFontForLabel(m_Label, itemData.PartSizeGuideFontFamily, itemData.PartSizeGuideFontStyle, fontSize);
		}
		if (m_Label.fontSize != fontSize) {
			m_Label.fontSize = fontSize;
		}
		m_Label.color = itemData.PartSizeGuideFontColor;
	}

	/// <summary>
	/// For each child it measures the scaled texture, stores it in TextureSizeList (adding entries
	/// as needed) and builds a circle badge (font size + 8) × scale across.
	/// </summary>
	void UpdateLengthIndicator() {
		Ins_SizeGuideItemData itemData = m_ItemMeta.ItemData;
		int nIndivisual = m_Container.transform.childCount;
		for (int i = 0; i < nIndivisual; i++) {
			Transform item_transform = m_Container.transform.GetChild(i);
			UIWidget item_widget = item_transform.GetComponent<UIWidget>();

			if (itemData.TextureSizeList.Count <= i) {
				itemData.TextureSizeList.Add(Vector2.zero);
			}

			UITexture uiTexture = item_transform.Find("Texture").GetComponent<UITexture>();
			int width = Mathf.CeilToInt(uiTexture.width * uiTexture.transform.localScale.x);
			int height = Mathf.CeilToInt(uiTexture.height * uiTexture.transform.localScale.y);
			// Rounded up, then stored at scale 1: a 101 × 50 px texture at scale 2 is stored as
			// (50.5, 25).
			itemData.TextureSizeList[i] = new Vector2(width, height) / ComponentScale;
			Vector2 viewSize = itemData.TextureSizeList[i] * ComponentScale;

			GameObject lengthIndicatorObj = item_transform.Find("LengthIndicator").gameObject;
			lengthIndicatorObj.SetActive(itemData.IsPartSizeGuideUseLengthIndicator);
			UIWidget lengthIndicatorObj_widget = lengthIndicatorObj.GetComponent<UIWidget>();
			lengthIndicatorObj_widget.width = (itemData.PartSizeGuideLengthFontSize + 8) * ComponentScale;
			lengthIndicatorObj_widget.height = (itemData.PartSizeGuideLengthFontSize + 8) * ComponentScale;

			SBCircle lengthIndicatorObj_image = lengthIndicatorObj.GetComponent<SBCircle>();
			lengthIndicatorObj_image.UpdateTexture(
				lengthIndicatorObj_widget.width, lengthIndicatorObj_widget.height,
				itemData.IsPartSizeGuideUseLengthBackground ? itemData.PartSizeGuideLengthBgColor : Color.clear,
				itemData.PartSizeGuideLengthBorderThickness * ComponentScale,
				itemData.IsPartSizeGuideUseLengthBorder ? itemData.PartSizeGuideLengthBorderColor : Color.clear, 0);

			UILabel lengthIndicatorObj_label = lengthIndicatorObj.transform.Find("Label").GetComponent<UILabel>();
			float xSize = uiTexture.transform.localScale.x * uiTexture.width;
			float l = Ins_StyleHelper.LengthUnit.ConvertUnits(xSize, Ins_StyleHelper.LengthUnitT.Pixels, Ins_StyleHelper.LengthUnitT.Millimeters);
			// The badge shows the texture width in millimetres divided by 8 and by the scale,
			// rounded: 40 mm at scale 1 shows 5.
			lengthIndicatorObj_label.text = Mathf.RoundToInt(l / 8f / ComponentScale).ToString();
			int fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(itemData.PartSizeGuideLengthFontSize) * ComponentScale;
			if (!lengthIndicatorObj_label.ambigiousFont.name.Equals(itemData.PartSizeGuideLengthFontFamily) || 
				lengthIndicatorObj_label.fontStyle != itemData.PartSizeGuideLengthFontStyle || 
				lengthIndicatorObj_label.fontSize != fontSize) {
				Ins_FontManager.Instance.ChangeFontForLabel(lengthIndicatorObj_label, itemData.PartSizeGuideLengthFontFamily, itemData.PartSizeGuideLengthFontStyle, fontSize);
			}
			if (lengthIndicatorObj_label.fontSize != fontSize) {
				lengthIndicatorObj_label.fontSize = fontSize;
			}
			lengthIndicatorObj_label.color = itemData.PartSizeGuideLengthFontColor;
			if (itemData.PartSizeGuideLengthFontFamily == "Arial") {
				// For Arial the label's bottom anchor is lowered by 20% of the pixel size, so a 20
				// px font gives −4.
				lengthIndicatorObj_label.bottomAnchor.absolute = -(int)(fontSize * 0.2f);
			}
			lengthIndicatorObj.transform.localScale = Vector3.one;
			// The badge sits right of the texture, 8 × scale px past its edge plus half its own
			// width, at half the texture's height below the top.
			lengthIndicatorObj.transform.localPosition = new Vector2(xSize + lengthIndicatorObj_widget.width / 2 + 8 * ComponentScale, -uiTexture.transform.localScale.y * uiTexture.height / 2f);
		}
	}

	/// <summary>
	/// Stacks the children downward from y 0, with margin y between items but not after the last.
	/// Each child's width adds (length font size + 18) × scale when badges are on. The label goes
	/// right of the widest child, and the box is sized to stack plus label plus padding. Heights 30
	/// and 40 with margin 5 give positions 0 and −35 and a ySize of −75.
	/// </summary>
	void UpdateSize() {
		if (m_ItemMeta == null) {
			return;
		}
		Ins_SizeGuideItemData itemData = m_ItemMeta.ItemData;
		int nIndivisual = m_Container.transform.childCount;

		// Padding components are used as left, right, bottom and top in that order.
		Vector4 padding_sizeInMili = Ins_StyleHelper.LengthUnit.ConvertUnits(itemData.PartSizeGuidePaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3) * ComponentScale;
		float paddingLeft = padding_sizeInMili.x;
		float paddingRight = padding_sizeInMili.y;
		float paddingBottom = padding_sizeInMili.z;
		float paddingTop = padding_sizeInMili.w;

		Vector2 margin_internal = Ins_StyleHelper.LengthUnit.ConvertUnits(itemData.PartSizeGuideAssemblyMarginInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3) * ComponentScale;

		float xMaxSize = 0;
		float ySize = 0;

		for (int i = 0; i < nIndivisual; i++) {
			Transform item_transform = m_Container.transform.GetChild(i);
			UIWidget item_widget = item_transform.GetComponent<UIWidget>();

			if (itemData.TextureSizeList.Count <= i) {
				itemData.TextureSizeList.Add(Vector2.zero);
			}
			// Inside the style pass UpdateLengthIndicator has already refreshed the list, so this
			// only fills entries that are still zero.
			if (itemData.TextureSizeList[i].Equals(Vector2.zero)) {
				UITexture uiTexture = item_transform.Find("Texture").GetComponent<UITexture>();
				int width = Mathf.CeilToInt(uiTexture.width * uiTexture.transform.localScale.x);
				int height = Mathf.CeilToInt(uiTexture.height * uiTexture.transform.localScale.y);
				itemData.TextureSizeList[i] = new Vector2(width, height) / ComponentScale;
			}
			Vector2 viewSize = itemData.TextureSizeList[i] * ComponentScale;

			if (itemData.IsPartSizeGuideUseLengthIndicator) {
				viewSize += new Vector2((itemData.PartSizeGuideLengthFontSize + 10 + 8) * ComponentScale, 0f);
			}

			item_widget.width = (int)viewSize.x;
			item_widget.height = (int)viewSize.y;

			item_widget.transform.localPosition = new Vector2(0, ySize);
			ySize -= (int)viewSize.y;
			if (i < nIndivisual - 1) {
				ySize -= margin_internal.y;
			}

			xMaxSize = Mathf.Max(xMaxSize, item_widget.width);
		}

		// With one child the label is right-pivoted and vertically centred against it; if the
		// label is taller, the child moves down instead, so label height 40 and child height 20
		// put the child at −10. With more children the label's bottom lines up with the bottom of
		// the stack.
		if (nIndivisual == 1) {
			m_Label.pivot = UIWidget.Pivot.Right;

			UIWidget item_widget = m_Container.transform.GetChild(0).GetComponent<UIWidget>();
			float prevLabelHeight = m_Label.height / 2f;
			float curLabelHeight = item_widget.height / 2f;
			if (item_widget.height > m_Label.height) {
				// The label's x is its right edge, because of the Right pivot: padding, widest
				// child, margin x and its own width.
				m_Label.transform.localPosition = new Vector2(paddingLeft + xMaxSize + margin_internal.x + m_Label.width, -paddingTop - curLabelHeight);
			} else {
				item_widget.transform.localPosition = new Vector2(0, -(prevLabelHeight - curLabelHeight));
				m_Label.transform.localPosition = new Vector2(paddingLeft + xMaxSize + margin_internal.x + m_Label.width, -paddingTop - prevLabelHeight);
			}
		} else {
			m_Label.pivot = UIWidget.Pivot.BottomRight;
			m_Label.transform.localPosition = new Vector2(paddingLeft + xMaxSize + margin_internal.x + m_Label.width, -paddingTop + ySize);
		}


		// The label size is measured only while the cache is zero and is then reused; it is stored
		// at scale 1, rounded up, with one extra unit each way.
		if (itemData.LabelSizeCached.Equals(Vector2.zero)) {
			itemData.LabelSizeCached = new Vector2(Mathf.CeilToInt(m_Label.localSize.x / ComponentScale + 1f), Mathf.CeilToInt(m_Label.localSize.y / ComponentScale) + 1);
		}
		xMaxSize += margin_internal.x + itemData.LabelSizeCached.x * ComponentScale;
		// ySize is negative, so Min makes the height at least the label's height.
		ySize = Mathf.Min(ySize, -m_Label.height);


		m_Container.leftAnchor.absolute = Mathf.CeilToInt(paddingLeft);
		m_Container.rightAnchor.absolute = Mathf.CeilToInt(-paddingRight);
		m_Container.bottomAnchor.absolute = Mathf.CeilToInt(paddingBottom);
		m_Container.topAnchor.absolute = Mathf.CeilToInt(-paddingTop);

		// Widest 200, left padding 10 and right padding 12 give a box width of 222.
		m_Rect.width = Mathf.CeilToInt(xMaxSize + paddingLeft + paddingRight);
		m_Rect.height = Mathf.CeilToInt(-ySize + paddingBottom + paddingTop);

		UpdateBackground();
	}
	#endregion
}
