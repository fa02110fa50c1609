/*
 * Keeps the page-design editor's selection state and shows the single page being edited.
 * SetSelectedComponent is the main entry point. It maps a content meta to a component type, sets
 * the matching Selecting* property, then clears the ones that no longer apply. Each property
 * setter also selects the item's parent, walking callout arrow or callout step to callout to step
 * to slot to page. Changes are announced through static delegates. Redraws and screen-size changes
 * are only flagged, and Update does the work one frame later. New content always goes into the
 * selected slot, one depth above the highest item on the current page.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ins_PageDesign_PageView : MonoBehaviour {

	public GameObject PageItemPrefab;
	public UISprite	m_highlightRect;
	public UISprite	m_highlightRectSub;
	public UISprite	m_hoverRect;
	public UIWidget m_highlightArrow;
	public UIWidget m_highlightArrowHover;
	public GameObject m_GameObject_Shadow;

	/// <summary>
	/// What the inspector is editing. For most metas SetSelectedComponent derives this from the
	/// meta's class. Step metas keep the caller's value, such as StepPrview, PartList or
	/// StepNumber. Lock replaces any value while the current page is locked.
	/// </summary>
	public enum SelectingComponentT {
		None,
		StepPrview,
		PartList,
		StepNumber,
		SubmodelPreview,
		CallOut,
		CallOutArrow,
		CallOutStep,
		Image,
		Text,
		Arrow,
		SizeGuide,
		ColorGuide,
		BOM,
		Lock,
		BufferExchange
	}

	/// <summary>
	/// Static events, so every handler is shared by all instances. Each one is null-checked before
	/// it is raised.
	/// </summary>
	public delegate void VoidDelegate ();
	public static VoidDelegate onChangedSelectingCalloutStep;
	public static VoidDelegate onChangedSelectingBufferExchange;
	public static VoidDelegate onChangedSelectingStep;
	public static VoidDelegate onChangedSelectingSlot;
	public static VoidDelegate onChangedCurrentPage;
	public static VoidDelegate onChangedSelectingComponent;

	/// <summary>
	/// Assigned at the end of Start, after the page item has been created and the handlers
	/// registered.
	/// </summary>
	static public Ins_PageDesign_PageView Current;
	/// <summary>
	/// Lets Update skip its first frame entirely. Flags raised during that frame are handled on the
	/// next one.
	/// </summary>
	bool m_isStarted = false;
	/// <summary>
	/// Deferred-work flags. SetPanelVisibility and the CurrentPageMeta setter set the first one,
	/// HandleScreenSizeChanged sets the second, and Update clears both.
	/// </summary>
	bool m_isNeedReDrawAll = false;
	bool m_isNeedHandleScreenSizeChange = false;

	public Ins_PageDesign_PageItem m_pageItem;

	public Ins_PageDesign_CallOutItemMeta m_selectedCallOutItemMeta;
	public Ins_PageDesign_CalloutArrowItemMeta m_selectedCalloutArrowItemMeta;
	public Ins_PageDesign_CalloutStepItemMeta m_selectedCalloutStepItemMeta;
	public Ins_PageDesign_ImageItemMeta m_selectedImageItemMeta;
	public Ins_PageDesign_TextItemMeta m_selectedTextItemMeta;
	public Ins_PageDesign_ArrowItemMeta m_selectedArrowItemMeta;
	public Ins_PageDesign_SizeGuideItemMeta m_selectedSizeGuideItemMeta;
	public Ins_PageDesign_ColorGuideItemMeta m_selectedColorGuideItemMeta;
	public Ins_PageDesign_BOMItemMeta m_selectedBOMItemMeta;
	public Ins_PageDesign_StepItemMeta m_selectedStepItemMeta;
	public Ins_PageDesign_SlotItemMeta m_selectedSlotMeta;
	public Ins_PageDesign_PageItemMeta m_currentPageMeta;
	public Ins_IPageDesign_ContentItemMeta m_currentContentMeta;

	/// <summary>
	/// Exposed as a live list. Callers edit it and then call NotifySelectingBufferExchangeItemData.
	/// </summary>
	public System.Collections.Generic.List<Ins_BufferExchangeItemData> m_selectedBufferExchangeItemDataList = new System.Collections.Generic.List<Ins_BufferExchangeItemData>();

	private SelectingComponentT m_SelectingComponentType = SelectingComponentT.None;

	/// <summary>
	/// The setter stores the value, then replaces it with Lock if the current page is locked. Even
	/// None becomes Lock on a locked page.
	/// </summary>
	public SelectingComponentT SelectingComponentType {
		get { return m_SelectingComponentType; }
		set { 
			m_SelectingComponentType = value; 
			if (CurrentPageMeta != null && CurrentPageMeta.PageData.IsLocked) {
				m_SelectingComponentType = SelectingComponentT.Lock;
			}
		}
	}

	private UIWidget m_mainWidget = null;
	/// <summary>
	/// Shifts this widget's left and right anchors by 300 to make room for the side panels. The
	/// page is redrawn on the next Update.
	/// </summary>
	public void SetPanelVisibility (bool isShowNavigator, bool isShowInspector) {
		if (m_mainWidget == null) { 
			m_mainWidget = GetComponent<UIWidget> ();
		}

		m_mainWidget.leftAnchor.absolute = isShowNavigator ? 300 : 0;
		m_mainWidget.rightAnchor.absolute = isShowInspector ? -300 : 0;
		m_isNeedReDrawAll = true;
	}

	public DepthController SelectingComponentDepthController {
		get;
		set;
	}

	/// <summary>
	/// Uses the current content meta, so the "already selected" early return in the overload below
	/// applies.
	/// </summary>
	public void SetSelectedComponent (SelectingComponentT componentType) {
		SetSelectedComponent (m_currentContentMeta, componentType);
	}

	/// <summary>
	/// Returns early when meta is already current. For a step meta this happens only if the type is
	/// also unchanged; for other metas it happens when the type is neither Lock nor None. A null
	/// meta with None clears everything. A new meta selects its matching property and overrides
	/// componentType. The final type then decides which non-step selections are dropped below.
	/// </summary>
	public void SetSelectedComponent (Ins_IPageDesign_ContentItemMeta meta, SelectingComponentT componentType = SelectingComponentT.None, DepthController depthController = null) {
		if (m_currentContentMeta == meta) {
			if (meta is Ins_PageDesign_StepItemMeta) {
				if (m_SelectingComponentType == componentType) {
					return;
				}
			}
			else if (m_SelectingComponentType != SelectingComponentT.Lock && m_SelectingComponentType != SelectingComponentT.None) {
				// 既に選択中である
				return;
			}
		}


		if (meta == null && componentType == SelectingComponentT.None)
		{
			// 全ての選択をUnselectする
			SelectingStepItemMeta = null;
			// The slot selection is left as it is, so later adds still have a target slot.
			SelectingImageItemMeta = null;
			SelectingTextItemMeta = null;
			SelectingArrowItemMeta = null;
			SelectingSizeGuideItemMeta = null;
			SelectingColorGuideItemMeta = null;
			SelectingBOMItemMeta = null;
			SelectingCallOutItemMeta = null;
			SelectingCalloutArrowItemMeta = null;
			SelectingCalloutStepItemMeta = null;
			m_currentContentMeta = null;
			// Set through the property, so on a locked page this becomes Lock, not None.
			SelectingComponentType = SelectingComponentT.None;

			if (onChangedSelectingComponent != null) onChangedSelectingComponent ();
			return;
		}
		else if (m_currentContentMeta != meta)
		{
			// A null meta with a type other than None also lands here: it clears the current meta,
			// and none of the class branches match.
			m_currentContentMeta = meta;
			// Step metas leave componentType as the caller passed it, so the same step can be
			// selected in different sub-parts.
			if (meta is Ins_PageDesign_StepItemMeta)
			{
				SelectingStepItemMeta = meta as Ins_PageDesign_StepItemMeta;
			}
			else if (meta is Ins_PageDesign_CallOutItemMeta)
			{
				SelectingCallOutItemMeta = meta as Ins_PageDesign_CallOutItemMeta;
				componentType = SelectingComponentT.CallOut;
			}
			else if (meta is Ins_PageDesign_CalloutStepItemMeta)
			{
				SelectingCalloutStepItemMeta = meta as Ins_PageDesign_CalloutStepItemMeta;
				componentType = SelectingComponentT.CallOutStep;
			}
			else if (meta is Ins_PageDesign_CalloutArrowItemMeta)
			{
				SelectingCalloutArrowItemMeta = meta as Ins_PageDesign_CalloutArrowItemMeta;
				componentType = SelectingComponentT.CallOutArrow;
			}
			else if (meta is Ins_PageDesign_ImageItemMeta)
			{
				SelectingImageItemMeta = meta as Ins_PageDesign_ImageItemMeta;
				componentType = SelectingComponentT.Image;
			}
			else if (meta is Ins_PageDesign_TextItemMeta)
			{
				SelectingTextItemMeta = meta as Ins_PageDesign_TextItemMeta;
				componentType = SelectingComponentT.Text;
			}
			else if (meta is Ins_PageDesign_ArrowItemMeta)
			{
				SelectingArrowItemMeta = meta as Ins_PageDesign_ArrowItemMeta;
				componentType = SelectingComponentT.Arrow;
			}
			else if (meta is Ins_PageDesign_SizeGuideItemMeta)
			{
				SelectingSizeGuideItemMeta = meta as Ins_PageDesign_SizeGuideItemMeta;
				componentType = SelectingComponentT.SizeGuide;
			}
			else if (meta is Ins_PageDesign_ColorGuideItemMeta)
			{
				SelectingColorGuideItemMeta = meta as Ins_PageDesign_ColorGuideItemMeta;
				componentType = SelectingComponentT.ColorGuide;
			}
			else if (meta is Ins_PageDesign_BOMItemMeta)
			{
				SelectingBOMItemMeta = meta as Ins_PageDesign_BOMItemMeta;
				componentType = SelectingComponentT.BOM;
			}
		}

		// If the page is locked, Lock is stored here, and every check below then clears its
		// selection.
		SelectingComponentType = componentType;

		// The callout stays selected for its arrow and step parts, because those parts were
		// reached through it. The callout-arrow and callout-step fields are not cleared here.
		if (m_SelectingComponentType != SelectingComponentT.CallOut &&
			m_SelectingComponentType != SelectingComponentT.CallOutArrow &&
			m_SelectingComponentType != SelectingComponentT.CallOutStep)
		{
			SelectingCallOutItemMeta = null;
		}

		if (m_SelectingComponentType != SelectingComponentT.Image)
		{
			SelectingImageItemMeta = null;
		}

		if (m_SelectingComponentType != SelectingComponentT.Text)
		{
			SelectingTextItemMeta = null;
		}

		if (m_SelectingComponentType != SelectingComponentT.Arrow)
		{
			SelectingArrowItemMeta = null;
		}

		if (m_SelectingComponentType != SelectingComponentT.SizeGuide)
		{
			SelectingSizeGuideItemMeta = null;
		}

		if (m_SelectingComponentType != SelectingComponentT.ColorGuide)
		{
			SelectingColorGuideItemMeta = null;
		}

		if (m_SelectingComponentType != SelectingComponentT.BOM)
		{
			SelectingBOMItemMeta = null;
		}

		if (onChangedSelectingComponent != null) onChangedSelectingComponent ();
	}

	/// <summary>
	/// A non-null step also selects its parent slot, which can switch the current page.
	/// onChangedSelectingStep fires on every real change, including a change to null.
	/// </summary>
	public Ins_PageDesign_StepItemMeta SelectingStepItemMeta {
		get {
			return m_selectedStepItemMeta;	
		}
		set {
			if (m_selectedStepItemMeta == value) return;
			m_selectedStepItemMeta = value;

			if (m_selectedStepItemMeta != null) {
				SelectingSlotMeta = m_selectedStepItemMeta.ParentSlotMeta;
			}
			if (onChangedSelectingStep != null)	onChangedSelectingStep ();
		}
	}

	/// <summary>
	/// Selecting a callout also selects its parent step. This setter raises no event of its own.
	/// </summary>
	public Ins_PageDesign_CallOutItemMeta SelectingCallOutItemMeta {
		get {
			return m_selectedCallOutItemMeta;	
		}
		set {
			if (m_selectedCallOutItemMeta == value) {
				return;
			}
			m_selectedCallOutItemMeta = value;

			if (m_selectedCallOutItemMeta != null) {
				SelectingStepItemMeta = m_selectedCallOutItemMeta.ParentStepMeta;
			}
		}
	}

	/// <summary>
	/// Walks up through the parent callout, which then selects its step, slot and page.
	/// </summary>
	public Ins_PageDesign_CalloutArrowItemMeta SelectingCalloutArrowItemMeta {
		get {
			return m_selectedCalloutArrowItemMeta;	
		}
		set {
			if (m_selectedCalloutArrowItemMeta == value) {
				return;
			}
			m_selectedCalloutArrowItemMeta = value;

			if (m_selectedCalloutArrowItemMeta != null) {
				SelectingCallOutItemMeta = m_selectedCalloutArrowItemMeta.ParentCalloutMeta;
			}
		}
	}

	/// <summary>
	/// Same parent walk as the arrow setter, but this one also raises
	/// onChangedSelectingCalloutStep.
	/// </summary>
	public Ins_PageDesign_CalloutStepItemMeta SelectingCalloutStepItemMeta {
		get {
			return m_selectedCalloutStepItemMeta;	
		}
		set {
			if (m_selectedCalloutStepItemMeta == value) {
				return;
			}
			m_selectedCalloutStepItemMeta = value;

			if (m_selectedCalloutStepItemMeta != null) {
				SelectingCallOutItemMeta = m_selectedCalloutStepItemMeta.ParentCalloutMeta;
			}
			if (onChangedSelectingCalloutStep != null) {
				onChangedSelectingCalloutStep ();
			}
		}
	}
	public List<Ins_BufferExchangeItemData> SelectingBufferExchangeItemDataList {
		get {
			return m_selectedBufferExchangeItemDataList;
		}
	}
	/// <summary>
	/// Raises the event only. The list itself is changed by the caller.
	/// </summary>
	public void NotifySelectingBufferExchangeItemData () {
		if (onChangedSelectingBufferExchange != null) {
			onChangedSelectingBufferExchange ();
		}
	}

	/// <summary>
	/// The image, text, arrow, size-guide and color-guide setters all follow one pattern: store the
	/// value, then select the parent slot if it is non-null.
	/// </summary>
	public Ins_PageDesign_ImageItemMeta SelectingImageItemMeta {
		get {
			return m_selectedImageItemMeta;	
		}
		set {
			if (m_selectedImageItemMeta == value) return;
			m_selectedImageItemMeta = value;

			if (m_selectedImageItemMeta != null) {
				SelectingSlotMeta = m_selectedImageItemMeta.ParentSlotMeta;
			}
		}
	}

	public Ins_PageDesign_TextItemMeta SelectingTextItemMeta {
		get {
			return m_selectedTextItemMeta;	
		}
		set {
			if (m_selectedTextItemMeta == value) return;
			m_selectedTextItemMeta = value;

			if (m_selectedTextItemMeta != null) {
				SelectingSlotMeta = m_selectedTextItemMeta.ParentSlotMeta;
			}
		}
	}

	public Ins_PageDesign_ArrowItemMeta SelectingArrowItemMeta {
		get {
			return m_selectedArrowItemMeta;	
		}
		set {
			if (m_selectedArrowItemMeta == value) return;
			m_selectedArrowItemMeta = value;

			if (m_selectedArrowItemMeta != null) {
				SelectingSlotMeta = m_selectedArrowItemMeta.ParentSlotMeta;
			}
		}
	}

	public Ins_PageDesign_SizeGuideItemMeta SelectingSizeGuideItemMeta {
		get {
			return m_selectedSizeGuideItemMeta;	
		}
		set {
			if (m_selectedSizeGuideItemMeta == value) return;
			m_selectedSizeGuideItemMeta = value;

			if (m_selectedSizeGuideItemMeta != null) {
				SelectingSlotMeta = m_selectedSizeGuideItemMeta.ParentSlotMeta;
			}
		}
	}

	public Ins_PageDesign_ColorGuideItemMeta SelectingColorGuideItemMeta {
		get {
			return m_selectedColorGuideItemMeta;	
		}
		set {
			if (m_selectedColorGuideItemMeta == value) return;
			m_selectedColorGuideItemMeta = value;

			if (m_selectedColorGuideItemMeta != null) {
				SelectingSlotMeta = m_selectedColorGuideItemMeta.ParentSlotMeta;
			}
		}
	}

	/// <summary>
	/// Unlike the other content setters, this one sets the component type to BOM instead of
	/// selecting a parent slot.
	/// </summary>
	public Ins_PageDesign_BOMItemMeta SelectingBOMItemMeta {
		get {
			return m_selectedBOMItemMeta;	
		}
		set {
			if (m_selectedBOMItemMeta == value) return;
			m_selectedBOMItemMeta = value;

			if (m_selectedBOMItemMeta != null) {
				SelectingComponentType = SelectingComponentT.BOM;
			}
		}
	}

	/// <summary>
	/// Lets outside code announce a step change that did not go through the setter, for example an
	/// edit made inside the step.
	/// </summary>
	public void NotifySelectingStepChanged () {
		if (onChangedSelectingStep != null) {
			onChangedSelectingStep ();
		}
	}

	/// <summary>
	/// The getter has side effects. If nothing is selected and the current page has slots, it
	/// selects slot 0 through the setter, which raises onChangedSelectingSlot. It returns null when
	/// there is no page or the page has no slots.
	/// </summary>
	public Ins_PageDesign_SlotItemMeta SelectingSlotMeta {
		get {
			if (m_selectedSlotMeta == null && CurrentPageMeta != null && CurrentPageMeta.SlotMetaList.Count > 0) {
				SelectingSlotMeta = CurrentPageMeta.SlotMetaList[0];
			}
			return m_selectedSlotMeta;	
		}
		set {
			if (m_selectedSlotMeta == value) return;

			if (value != null) {
				// A slot from another page switches the current page first. That setter sets
				// SelectingSlotMeta back to null, then the new slot value is stored below.
				CurrentPageMeta = value.ParentPageMeta;
			}

			// Only one slot carries IsSelected = true at any time.
			if (m_selectedSlotMeta != null) {
				m_selectedSlotMeta.IsSelected = false;
			}
			m_selectedSlotMeta = value;
			if (m_selectedSlotMeta != null) {
				m_selectedSlotMeta.IsSelected = true;
			}

			if (onChangedSelectingSlot != null)	onChangedSelectingSlot ();
		}
	}

	/// <summary>
	/// Switching pages clears the slot selection and all content selections, marks the new page and
	/// requests a redraw. m_currentPageMeta is assigned first, so the slot setter called from here
	/// does not re-enter this setter. SetSelectedComponent(null, None) also clears any content
	/// selection made by a setter chain that ended in this page switch.
	/// </summary>
	public Ins_PageDesign_PageItemMeta CurrentPageMeta {
		get {
			return m_currentPageMeta;
		}
		set {
			if (m_currentPageMeta == value) {
				return;
			}

			if (m_currentPageMeta != null) {
				m_currentPageMeta.IsSelected = false;
			}
			m_currentPageMeta = value;

			SelectingSlotMeta = null;
			SetSelectedComponent(null, SelectingComponentT.None);

			// A null page gets no redraw, so the page item keeps showing whatever it last drew.
			if (m_currentPageMeta != null) {
				m_currentPageMeta.IsSelected = true;
				m_isNeedReDrawAll = true;
			}
			if (onChangedCurrentPage != null)	onChangedCurrentPage ();
		}
	}

	void ClearSelection () {
		SelectingStepItemMeta = null;
	}

	/// <summary>
	/// The two offsets are the room kept around the page card outside its frame. The page item fits
	/// the paper size and margins into this widget's local size less that room. It is then shown,
	/// having been hidden by getComponents.
	/// </summary>
	public void SetPageSize (Vector2 pageSize, Vector4 pageMargins) {
		int CARD_SHADOW_OFFSET_X = 40; // 枠以外のサイズ
		int CARD_SHADOW_OFFSET_Y = 64; // 枠以外のサイズ

		m_pageItem.AdjustPageSize (pageSize, pageMargins, GetComponent<UIWidget>().localSize, CARD_SHADOW_OFFSET_X, CARD_SHADOW_OFFSET_Y);
		m_pageItem.gameObject.SetActive (true);
	}

	/// <summary>
	/// May be raised at any time, so the resize waits for Update.
	/// </summary>
	void HandleScreenSizeChanged () {
		m_isNeedHandleScreenSizeChange = true;
	}

	public void AddImageToSelectingSlot (byte[] imageBytes, bool selectAfterInsert = true) {
		Ins_ImageItemData imageData = new Ins_ImageItemData ();
		imageData.CachedImageData = imageBytes;
		AddImageToSelectingSlot (imageData, selectAfterInsert);
	}

	/// <summary>
	/// Loads a texture from Resources under "InstructionMaker/" and re-encodes it as PNG. The
	/// content rect is positioned at initialPosX and initialPosY, with its size converted from
	/// pixels; a 200-pixel-wide texture at scale 0.5 sends 100 to ConvertUnitsFromPixelToMili.
	/// </summary>
	public void AddImageFromLibraryToSelectingSlot (string imageName, float scale = 1f, bool selectAfterInsert = true, float initialPosX = 0.5f, float initialPosY = 0.5f) {
		string path = "InstructionMaker/" + imageName;
		Texture2D texture = Resources.Load<Texture2D> (path);
		byte[] bytes = texture.EncodeToPNG ();

		Ins_ImageItemData imageData = new Ins_ImageItemData ();
		imageData.CachedImageData = bytes;
		imageData.ContentRect = new Rect (initialPosX, initialPosY, Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili (texture.width * scale), Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili (texture.height * scale));

		AddImageToSelectingSlot (imageData, selectAfterInsert);
	}

	/// <summary>
	/// Adds the content to SelectingSlotMeta, which may lazily pick slot 0. It then flags the
	/// loaded file so its image resource dictionary is rebuilt, and places the image above
	/// everything else on the page.
	/// </summary>
	public void AddImageToSelectingSlot (Ins_ImageItemData imageData = null, bool selectAfterInsert = true) {
		if (imageData == null) {
			imageData = new Ins_ImageItemData ();	
		}

		Ins_IPageDesign_ContentItemMeta meta = SelectingSlotMeta.AddContent (imageData, true);
		(meta as Ins_PageDesign_ImageItemMeta).IsSelected = true;

		BelleMex.Instance.LoadedFile.InsData.IsNeedBuildUpImageResourceDic = true;
		// The depth is worked out after AddContent, so the scan sees the new item with whatever
		// depth it had before.
		imageData.Depth = GetDepthForNewContent ();

		if (selectAfterInsert) {
			SetSelectedComponent(meta, SelectingComponentT.Image);
		}
	}

	/// <summary>
	/// Text is put straight into editing mode, not just marked selected, and it is always selected
	/// after insertion.
	/// </summary>
	public void AddTextToSelectingSlot (Ins_TextItemData textData = null) {
		if (textData == null) {
			textData = new Ins_TextItemData ();
		}
		Ins_IPageDesign_ContentItemMeta meta = SelectingSlotMeta.AddContent (textData, true);
		(meta as Ins_PageDesign_TextItemMeta).IsEditing = true;
		textData.Depth = GetDepthForNewContent ();
		SetSelectedComponent(meta, SelectingComponentT.Text);
	}

	public void AddArrowToSelectingSlot (Ins_ArrowItemData arrowData = null) {
		if (arrowData == null) {
			arrowData = new Ins_ArrowItemData ();
		}

		Ins_IPageDesign_ContentItemMeta meta = SelectingSlotMeta.AddContent (arrowData, true);
		(meta as Ins_PageDesign_ArrowItemMeta).IsSelected = true;
		arrowData.Depth = GetDepthForNewContent ();
		SetSelectedComponent(meta, SelectingComponentT.Arrow);
	}

	/// <summary>
	/// The dialog reports its result through onClose. A null or empty part list adds nothing.
	/// </summary>
	public void AddSizeGuideToSelectingPage () {
		Ins_PageDesign_SizeGuideSelectionDialog sizeGuideSelectionDialog = Ins_PageDesign_SizeGuideSelectionDialog.Instantiate ();
		sizeGuideSelectionDialog.onClose = (List<LDrawPart> ret) =>
		{
			if (ret != null && ret.Count > 0)
			{
				Ins_SizeGuideItemData itemData = new Ins_SizeGuideItemData (ret);
				AddSizeGuideToSelectingPage (itemData);
			}
		};
	}

	public void AddSizeGuideToSelectingPage (Ins_SizeGuideItemData itemData) {
		Ins_IPageDesign_ContentItemMeta meta = SelectingSlotMeta.AddContent (itemData, true);
		(meta as Ins_PageDesign_SizeGuideItemMeta).IsSelected = true;
		itemData.Depth = GetDepthForNewContent ();
		SetSelectedComponent(meta, SelectingComponentT.SizeGuide);
	}

	/// <summary>
	/// Same flow as the size guide: content is added only when the dialog returns at least one
	/// part.
	/// </summary>
	public void AddColorGuideToSelectingPage () {
		Ins_PageDesign_ColorGuideSelectionDialog colorGuideSelectionDialog = Ins_PageDesign_ColorGuideSelectionDialog.Instantiate ();
		colorGuideSelectionDialog.onClose = (List<ColorGuidePartInfo> partInfoList) =>
		{
			if (partInfoList != null && partInfoList.Count > 0)
			{
				Ins_ColorGuideItemData itemData = new Ins_ColorGuideItemData (partInfoList);
				AddColorGuideToSelectingPage (itemData);
			}
		};
	}

	public void AddColorGuideToSelectingPage (Ins_ColorGuideItemData itemData) {
		Ins_IPageDesign_ContentItemMeta meta = SelectingSlotMeta.AddContent (itemData, true);
		(meta as Ins_PageDesign_ColorGuideItemMeta).IsSelected = true;
		itemData.Depth = GetDepthForNewContent ();
		SetSelectedComponent(meta, SelectingComponentT.ColorGuide);
	}

	/// <summary>
	/// The BOM gets its ID from BOMManager and is registered there before it is added to the slot.
	/// </summary>
	public void AddBOMToSelectingPage () {
		Ins_BOMItemData itemData = new Ins_BOMItemData ();
		itemData.ID = BOMManager.Instacne.GenerateID;
		BOMManager.Instacne.Register (itemData);

		Ins_IPageDesign_ContentItemMeta meta = SelectingSlotMeta.AddContent (itemData, true);
		(meta as Ins_PageDesign_BOMItemMeta).IsSelected = true;
		itemData.Depth = GetDepthForNewContent ();
		SetSelectedComponent(meta, SelectingComponentT.BOM);
	}

	/// <summary>
	/// Returns the highest Depth among the listed content kinds in all slots of the current page,
	/// plus one. For depths 3, 7 and 5 it returns 8; for an empty page it returns 1. tempDepth is
	/// not reset, so an unlisted kind repeats the previous value, which cannot change the maximum.
	/// Because topDepth starts at 0, the result is never below 1.
	/// </summary>
	int GetDepthForNewContent () {
		int topDepth = 0;
		int tempDepth = 0;

		foreach (Ins_PageDesign_SlotItemMeta slotMeta in CurrentPageMeta.SlotMetaList) {
			foreach (Ins_IPageDesign_ContentItemMeta contentMeta in slotMeta.Contents.ContentsList) {
				if (contentMeta is Ins_PageDesign_CallOutItemMeta) {
					tempDepth = (contentMeta as Ins_PageDesign_CallOutItemMeta).ItemData.Depth;
				} else if (contentMeta is Ins_PageDesign_ImageItemMeta) {
					tempDepth = (contentMeta as Ins_PageDesign_ImageItemMeta).ItemData.Depth;
				} else if (contentMeta is Ins_PageDesign_TextItemMeta) {
					tempDepth = (contentMeta as Ins_PageDesign_TextItemMeta).ItemData.Depth;
				} else if (contentMeta is Ins_PageDesign_ArrowItemMeta) {
					tempDepth = (contentMeta as Ins_PageDesign_ArrowItemMeta).ItemData.Depth;
				} else if (contentMeta is Ins_PageDesign_SizeGuideItemMeta) {
					tempDepth = (contentMeta as Ins_PageDesign_SizeGuideItemMeta).ItemData.Depth;
				} else if (contentMeta is Ins_PageDesign_ColorGuideItemMeta) {
					tempDepth = (contentMeta as Ins_PageDesign_ColorGuideItemMeta).ItemData.Depth;
				} else if (contentMeta is Ins_PageDesign_BOMItemMeta) {
					tempDepth = (contentMeta as Ins_PageDesign_BOMItemMeta).ItemData.Depth;
				}
				if (tempDepth > topDepth) {
					topDepth = tempDepth;
				}
			}
		}
		topDepth++;
		return topDepth;
	}

	/// <summary>
	/// Rebuilds the page view from the page setup in pixels, then binds the current page meta and
	/// its page number.
	/// </summary>
	void RedrawAll () {
		if (m_currentPageMeta == null) {
			return;
		}
		Ins_PageSetupData pageSetup = Ins_InsData.Current.PageSetupData;
		SetPageSize (pageSetup.GetPaperSize (Ins_StyleHelper.LengthUnitT.Pixels), pageSetup.GetMargins (Ins_StyleHelper.LengthUnitT.Pixels));
		m_pageItem.ItemMeta = m_currentPageMeta;
		m_pageItem.PageNumber (m_currentPageMeta.PageNum);
	}

	/// <summary>
	/// Moves the lock-change subscription from the old page to the new one. It then applies the new
	/// page's lock state straight away, since no lock event fires just because the page changed.
	/// </summary>
	public void HandleCurrentPageChanged () {
		if (CurrentPageMeta != null) {
			CurrentPageMeta.onLockChanged -= HandlePageLockStateChanged;
		}
		CurrentPageMeta = Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta.PageItemMeta;
		SelectingStepItemMeta = null;
		if (CurrentPageMeta != null) {
			CurrentPageMeta.onLockChanged += HandlePageLockStateChanged;
		}
		HandlePageLockStateChanged ();
	}

	/// <summary>
	/// A locked page selects Lock and shows the shadow overlay. An unlocked page hides the shadow
	/// and clears all selection.
	/// </summary>
	void HandlePageLockStateChanged () {
		if (CurrentPageMeta != null && CurrentPageMeta.PageData.IsLocked) {
			SetSelectedComponent (SelectingComponentT.Lock);
			m_GameObject_Shadow.SetActive (true);
		} else {
			m_GameObject_Shadow.SetActive (false);
			SetSelectedComponent (null, SelectingComponentT.None);
		}
	}
	
	/// <summary>
	/// Creates the page item as a child at this widget's center. It stays hidden until SetPageSize
	/// activates it.
	/// </summary>
	void getComponents () {
		// slotView
		GameObject slotView = GameObject.Instantiate(PageItemPrefab) as GameObject;
		slotView.transform.SetParent (this.transform);
		slotView.transform.localPosition = GetComponent<UIWidget>().localCenter;
		slotView.transform.localScale = Vector3.one;

		m_pageItem = slotView.GetComponent<Ins_PageDesign_PageItem> ();
		m_pageItem.gameObject.SetActive (false);
	}

	/// <summary>
	/// The same three handlers are removed in OnDestroy.
	/// </summary>
	void initEventHandler () {
		Preferences.Instance.onScreenSizeChanged += HandleScreenSizeChanged;
		Ins_PageDesign_PageCardList.onChangedCurrentPageCard += HandleCurrentPageChanged;
		Ins_PageDesign_PageCardList.onChangedMultipleSelection += UpdatePageStackedEffects;
	}

	/// <summary>
	/// A click on the view background clears the content selection.
	/// </summary>
	void OnClick() {
		SetSelectedComponent (null, SelectingComponentT.None);
	}

	void OnDestroy () {
		Preferences.Instance.onScreenSizeChanged -= HandleScreenSizeChanged;
		Ins_PageDesign_PageCardList.onChangedCurrentPageCard -= HandleCurrentPageChanged;
		Ins_PageDesign_PageCardList.onChangedMultipleSelection -= UpdatePageStackedEffects;
	}

	// Use this for initialization
	void Start () {
		// Selection is cleared before the page item exists. Current is published last, after the
		// handlers are registered.
		SetSelectedComponent (null, SelectingComponentT.None);
		SelectionManager.Instance.clearSelection ();
		getComponents ();
		initEventHandler ();

		Current = this;
	}
	
	// Update is called once per frame
	void Update () {
		if (!m_isStarted) {
			m_isStarted = true;
			return;
		}

		if (m_isNeedReDrawAll) {
			m_isNeedReDrawAll = false;
			RedrawAll ();
		}

		// A screen-size change only refits the page size. It does not rebind the page meta the way
		// RedrawAll does.
		if (m_isNeedHandleScreenSizeChange) {
			m_isNeedHandleScreenSizeChange = false;
			Ins_PageSetupData pageSetup = Ins_InsData.Current.PageSetupData;
			SetPageSize (pageSetup.GetPaperSize (Ins_StyleHelper.LengthUnitT.Pixels), pageSetup.GetMargins (Ins_StyleHelper.LengthUnitT.Pixels));
		}
	}

	/// <summary>
	/// Forwarded only while the page item is shown. The call is skipped before the first
	/// SetPageSize.
	/// </summary>
	public void UpdatePageStackedEffects (ref List<Ins_PageDesign_PageCardItemMeta> selectedPageCardItemMetas) {
		if (m_pageItem.gameObject.activeSelf) {
			m_pageItem.UpdatePageStackedEffects (ref selectedPageCardItemMetas);
		}
	}
}
