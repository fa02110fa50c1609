/*
 * Drives the style panel for the selected step item's sub-assembly preview. It fills the fill,
 * border, multiplier visibility, font and padding controls from CurrentStepItemData, and sends
 * user edits through BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview. When
 * the page view's selection changes, HandleOnChangedSelectingComponent swaps the edited item,
 * moves the item's change subscriptions to it and calls initComponent; initComponent also runs on
 * the static style events and relays out the rows through UpdateStyleWidgets. Text boxes and color
 * pickers edit the item directly for a live preview and keep the pre-edit values in the prev
 * fields. When editing ends they put those values back and send the new value in one call with
 * isRecord true.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ins_PageDesign_StepProperties_SubModel_Style : MonoBehaviour
{
	/// <summary>
	/// Rows of the panel, stacked top to bottom by UpdateStyleWidgets in list order. The entry at
	/// index 2 is the row hidden when the selected item's multiplier count is below 2, so
	/// reordering this list in the scene changes which row that rule hides.
	/// </summary>
	public List<UIWidget> m_WidgetList_childWidgetList;
	
	/// <summary>
	/// Enabled by initComponent only while the item has its own style, that is while
	/// IsSubModelPreviewUseGlobalStyle is false; disabled otherwise, together with
	/// m_Button_UpdateGlobal.
	/// </summary>
	public SBButton m_Button_Revert;
	public SBButton m_Button_UpdateGlobal;
	
	//	Colors
	public SBButton m_Button_Colors_Fill_CheckBox;
	/// <summary>
	/// Opens the fill color picker; the sprite below only shows the stored background color and is
	/// repainted by initComponent.
	/// </summary>
	public SBButton m_Button_Colors_Fill_Tile;
	public UISprite m_Sprite_Colors_Fill_Tile;

	public SBButton m_Button_Colors_Border_CheckBox;
	/// <summary>
	/// Opens the border color picker; the sprite below shows the stored border color.
	/// </summary>
	public SBButton m_Button_Colors_Border_Tile;
	public UISprite m_Sprite_Colors_Border_Tile;
	public SBPopupListRoot m_PopUpRoot_Colors_Border;
	/// <summary>
	/// Border thickness text box. initComponent shows the value with a "px" suffix, and the change
	/// handler strips that suffix before parsing.
	/// </summary>
	public UIInput m_Input_Colors_Border;

    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    /// <summary>
    /// Border radius text box. It is shown and parsed as a bare integer, with no "px" suffix.
    /// </summary>
    public UIInput m_Input_Border_Radius;

    // Visiblity
    public SBTabControl m_TabControl_Visiblity;
	public SBButton m_Button_Visiblity_On;
	public SBButton m_Button_Visiblity_Off;
	
	//	Font
	public SBPopupListRoot m_PopUpRoot_Typeface;
	public SBPopupListRoot m_PopUpRoot_Weight;
	public SBPopupListRoot m_PopUpRoot_Size;
	/// <summary>
	/// Font size text box, edited live on the item and committed when it loses focus.
	/// </summary>
	public UIInput m_Input_Size;
	public SBButton m_Button_Color;
	public UISprite m_Sprite_Color;

	//	Padding
	public UIInput m_Input_PaddingLeft;
	/// <summary>
	/// Together with the left box above, the four padding boxes map to SubmodelPreviewPaddingInMili
	/// as x left, y right, z bottom and w top. Each box shows its side converted from millimetres
	/// into PaddingUnit.
	/// </summary>
	public UIInput m_Input_PaddingRight;
	public UIInput m_Input_PaddingBottom;
	public UIInput m_Input_PaddingTop;
	/// <summary>
	/// Chooses PaddingUnit. Padding stays stored in millimetres, so this choice changes only the
	/// unit used to show and parse the boxes.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Unit;

	/// <summary>
	/// Snapshot of IsSubModelPreviewUseGlobalStyle, taken when a text box gains focus or a color
	/// picker opens, and written back before the commit call. One field serves every editor, so it
	/// holds the value from the most recent focus or picker open.
	/// </summary>
	bool prevUseGlobal;
	/// <summary>
	/// Pre-edit values taken in the onSelected handlers and restored in the onDeselected handlers.
	/// Restoring them means the item is in its prior state when the change call runs, while the
	/// typed value travels as an argument.
	/// </summary>
	bool prevUseBorder;
	int prevBorderThickness;
	int prevBorderRadius;
	int prevFontSize;
	/// <summary>
	/// Whole padding vector before editing. Each side's box takes and restores all four components,
	/// not only its own side.
	/// </summary>
	Vector4 prevPadding;
	
	/// <summary>
	/// Step item whose sub-assembly preview is being edited. It is null until a sub-assembly
	/// preview has been selected, and while one with no step item is selected, and every handler
	/// below dereferences it.
	/// </summary>
	Ins_StepItemData CurrentStepItemData { get; set; }
	
	/// <summary>
	/// Lays the child rows out as a vertical stack and resizes this panel to fit them. Each visible
	/// row's top anchor is set to minus the running height and its bottom anchor to minus the
	/// running height plus the row's own height. A hidden row adds nothing to the total.
	/// </summary>
	void UpdateStyleWidgets()
	{
		// With no list assigned, the rows and the panel height are left as they are.
		if(m_WidgetList_childWidgetList == null) { return; }
		int currentHeight = 0;
		
		for(int i=0; i<m_WidgetList_childWidgetList.Count; ++i)
		{
            // Row 2 is hidden only when an item is selected and its multiplier count is below 2;
            // with no item selected it stays visible. Every other row is switched back on each
            // time, so a row hidden earlier reappears once the count reaches 2.
            if(i == 2 && CurrentStepItemData != null && CurrentStepItemData.SubmMdelPreivewMultiplierCount < 2)
            {
                m_WidgetList_childWidgetList[i].gameObject.SetActive(false);
                continue;
            }

            m_WidgetList_childWidgetList[i].gameObject.SetActive(true);

            // Anchors are negative offsets from the top. With row heights 40, 30, 50 and 20 and
            // row 2 hidden: row 0 spans 0 to -40, row 1 spans -40 to -70, row 3 spans -70 to -90,
            // and the panel height becomes 90.
            m_WidgetList_childWidgetList[i].topAnchor.absolute = -currentHeight;
			currentHeight += m_WidgetList_childWidgetList[i].height;
			m_WidgetList_childWidgetList[i].bottomAnchor.absolute = -currentHeight;
			// BroadcastMessage calls UpdateAnchors on every component of the row and of its
			// children, so nested widgets pick up the new anchor offsets at once.
			m_WidgetList_childWidgetList[i].BroadcastMessage("UpdateAnchors");
		}
		
		
		// Sets the panel's own widget to the sum of the visible row heights, so a parent layout
		// sees the shrunk or grown size.
		GetComponent<UIWidget>().height = currentHeight;
	}
	
	
	
	//	Main
	void Start()
	{
		// Reads the selection that already exists before this panel subscribes to selection
		// changes, so a preview chosen earlier is shown. This call also subscribes to that item
		// and runs initComponent.
		HandleOnChangedSelectingComponent();
		
		// Handlers are attached after the first refresh. initComponent fills text boxes with
		// Set(..., false), which in NGUI changes the text without raising onChange, so a refresh
		// never writes back into the item.
		initEventHandler();
		// Refreshes again now that the handlers are in place; it returns at once if no item is
		// selected.
		initComponent();
	}
	/// <summary>
	/// Detaches from the static Ins_StyleData events, the static page view event and the current
	/// item's events. These sources hold references to this component's methods and would otherwise
	/// call them after the component is destroyed.
	/// </summary>
	void OnDestroy()
	{
		EventDelegate.Remove(Ins_StyleData.onChangedSubModel, initComponent);
		EventDelegate.Remove(Ins_StyleData.onChangedSubModelStyle, initComponent);
		EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, initComponent);
		Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleOnChangedSelectingComponent;

        if (CurrentStepItemData != null)
        {
            CurrentStepItemData.onSubModelDataChanged -= initComponent;
            CurrentStepItemData.onSubModelStyleChanged -= initComponent;
        }
	}
	
	/// <summary>
	/// Wires every control to CurrentStepItemData. Checkboxes, popups and plain buttons send one
	/// change call at once. Text boxes and color pickers first change the item for a live preview
	/// and send the change call when editing ends. Most calls resend every stored field of the item
	/// with one field replaced, and pass isUseGlobal false, so any edit moves the item onto its own
	/// style.
	/// </summary>
	void initEventHandler()
	{
		// Swaps the edited item whenever the page view's selection changes.
		Ins_PageDesign_PageView.onChangedSelectingComponent += HandleOnChangedSelectingComponent;
		
		// A change to the sub-model style, sub-model data or padding unit in Ins_StyleData
		// refreshes the controls from the current item.
		EventDelegate.Add(Ins_StyleData.onChangedSubModel, initComponent);
		EventDelegate.Add(Ins_StyleData.onChangedSubModelStyle, initComponent);
		EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, initComponent);
		
		//	Colors
		EventDelegate.Add(m_Button_Revert.onClick, delegate
		{
			// Sends the item's own stored values unchanged with isUseGlobal true, putting the item
			// back on the global style. Once IsSubModelPreviewUseGlobalStyle reads true,
			// initComponent disables this button and Update Global.
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
				stepItem: CurrentStepItemData,
				isUseGlobal:				true,
				isUseBackground:			CurrentStepItemData.IsSubModelUseBackground,
				bgColor:					CurrentStepItemData.SubmodelPreviewBgColor,
				isUseBorder:				CurrentStepItemData.IsSubModelUseBorder,
				borderColor:				CurrentStepItemData.SubmodelPreviewBorderColor,
				borderThickness:			CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius:               CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier:			CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
				multiplierPos:				CurrentStepItemData.SubModelPreviewMultiplierPos,
				fontFamily:					CurrentStepItemData.SubModelPreviewFontFamily,
				fontStyle:					CurrentStepItemData.SubModelPreviewFontStyle,
				fontSize:					CurrentStepItemData.SubModelPreviewFontSize,
				fontColor:					CurrentStepItemData.SubModelPreviewFontColor,
				paddingInMili:				CurrentStepItemData.SubmodelPreviewPaddingInMili,
				paddingUnit:				CurrentStepItemData.PaddingUnit,
				isRecord:					true
			);
		});
		
		EventDelegate.Add(m_Button_UpdateGlobal.onClick, delegate
		{
			// Passes the document's global style data from Ins_InsData.Current together with the
			// item's current values, including IsShowSubmodelPreview. Unlike the per-item call, it
			// takes no multiplier position and no isUseGlobal flag.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_SubModelPreview(
				data:						Ins_InsData.Current.StyleData,
				stepItem:					CurrentStepItemData,
				isShowPreview:				CurrentStepItemData.IsShowSubmodelPreview,
				isUseBackground:			CurrentStepItemData.IsSubModelUseBackground,
				bgColor:					CurrentStepItemData.SubmodelPreviewBgColor,
				isUseBorder:				CurrentStepItemData.IsSubModelUseBorder,
				borderColor:				CurrentStepItemData.SubmodelPreviewBorderColor,
				borderThickness:			CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius:               CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier:			CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
				fontFamily:					CurrentStepItemData.SubModelPreviewFontFamily,
				fontStyle:					CurrentStepItemData.SubModelPreviewFontStyle,
				fontSize:					CurrentStepItemData.SubModelPreviewFontSize,
				fontColor:					CurrentStepItemData.SubModelPreviewFontColor,
				paddingInMili:				CurrentStepItemData.SubmodelPreviewPaddingInMili,
				paddingUnit:				CurrentStepItemData.PaddingUnit,
				isRecord:					true
			);
		});
		
		EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, delegate
		{
			// Toggles the fill by sending the negation of IsSubModelUseBackground: true is sent as
			// false and false as true. Every other field is sent as stored.
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
				stepItem: CurrentStepItemData,
				isUseGlobal:				false,
				isUseBackground:			!CurrentStepItemData.IsSubModelUseBackground,
				bgColor:					CurrentStepItemData.SubmodelPreviewBgColor,
				isUseBorder:				CurrentStepItemData.IsSubModelUseBorder,
				borderColor:				CurrentStepItemData.SubmodelPreviewBorderColor,
				borderThickness:			CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius:               CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier:			CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
				multiplierPos:				CurrentStepItemData.SubModelPreviewMultiplierPos,
				fontFamily:					CurrentStepItemData.SubModelPreviewFontFamily,
				fontStyle:					CurrentStepItemData.SubModelPreviewFontStyle,
				fontSize:					CurrentStepItemData.SubModelPreviewFontSize,
				fontColor:					CurrentStepItemData.SubModelPreviewFontColor,
				paddingInMili:				CurrentStepItemData.SubmodelPreviewPaddingInMili,
				paddingUnit:				CurrentStepItemData.PaddingUnit,
				isRecord:					true
			);
		});
		
		EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, delegate
		{
            // prevColor and prevUseBG are locals captured by this dialog's close handler, so each
            // opened picker restores its own values; prevUseGlobal is the shared field.
            Color prevColor = CurrentStepItemData.SubmodelPreviewBgColor;
            bool prevUseBG = CurrentStepItemData.IsSubModelUseBackground;
            prevUseGlobal = CurrentStepItemData.IsSubModelPreviewUseGlobalStyle;

            // Turning the fill on before the dialog opens lets the picked color show in the
            // preview even when the fill was off.
            CurrentStepItemData.IsSubModelUseBackground = true;

            // The picker is placed at the tile's widget and starts from the stored background
            // color.
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), CurrentStepItemData.SubmodelPreviewBgColor);
			dialog.onColorChange = delegate(Color newColor)
			{
				// Live preview only: this writes straight to the item and makes no change call.
				CurrentStepItemData.SubmodelPreviewBgColor = newColor;
                CurrentStepItemData.IsSubModelUseBackground = true;
            };
			dialog.onClose = delegate
			{
                // Takes the last picked color, then restores the color, fill flag and global flag
                // from before the picker opened. The change call then starts from the item as it
                // was and carries the new color with the fill on as arguments.
                Color newColor = CurrentStepItemData.SubmodelPreviewBgColor;

                CurrentStepItemData.SubmodelPreviewBgColor = prevColor;
                CurrentStepItemData.IsSubModelUseBackground = prevUseBG;
                CurrentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
                    stepItem: CurrentStepItemData,
                    isUseGlobal: false,
                    isUseBackground: true,
                    bgColor: newColor,
                    isUseBorder: CurrentStepItemData.IsSubModelUseBorder,
                    borderColor: CurrentStepItemData.SubmodelPreviewBorderColor,
                    borderThickness: CurrentStepItemData.SubmodelPreviewBorderThickness,
                    borderRadius: CurrentStepItemData.SubmodelPreviewBorderRadius,
                    isShowMultiplier: CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
                    multiplierPos: CurrentStepItemData.SubModelPreviewMultiplierPos,
                    fontFamily: CurrentStepItemData.SubModelPreviewFontFamily,
                    fontStyle: CurrentStepItemData.SubModelPreviewFontStyle,
                    fontSize: CurrentStepItemData.SubModelPreviewFontSize,
                    fontColor: CurrentStepItemData.SubModelPreviewFontColor,
                    paddingInMili: CurrentStepItemData.SubmodelPreviewPaddingInMili,
                    paddingUnit: CurrentStepItemData.PaddingUnit,
                    isRecord: true);
            };
        });
		
		// Toggles the border by sending the negation of IsSubModelUseBorder, with the fill and
		// every other field sent as stored.
		EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, delegate
		{
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
				stepItem: CurrentStepItemData,
				isUseGlobal:				false,
				isUseBackground:			CurrentStepItemData.IsSubModelUseBackground,
				bgColor:					CurrentStepItemData.SubmodelPreviewBgColor,
				isUseBorder:				!CurrentStepItemData.IsSubModelUseBorder,
				borderColor:				CurrentStepItemData.SubmodelPreviewBorderColor,
				borderThickness:			CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius:               CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier:			CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
				multiplierPos:				CurrentStepItemData.SubModelPreviewMultiplierPos,
				fontFamily:					CurrentStepItemData.SubModelPreviewFontFamily,
				fontStyle:					CurrentStepItemData.SubModelPreviewFontStyle,
				fontSize:					CurrentStepItemData.SubModelPreviewFontSize,
				fontColor:					CurrentStepItemData.SubModelPreviewFontColor,
				paddingInMili:				CurrentStepItemData.SubmodelPreviewPaddingInMili,
				paddingUnit:				CurrentStepItemData.PaddingUnit,
				isRecord:					true
			);
		});

		EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, delegate
		{
            // Same pattern as the fill picker, but for the border: prevUseBG holds the border flag
            // here. The border is turned on for the preview, and on close the old color, border
            // flag and global flag are put back before the new color is sent with the border on.
            Color prevColor = CurrentStepItemData.SubmodelPreviewBorderColor;
            bool prevUseBG = CurrentStepItemData.IsSubModelUseBorder;
            prevUseGlobal = CurrentStepItemData.IsSubModelPreviewUseGlobalStyle;

            CurrentStepItemData.IsSubModelUseBorder = true;

            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), CurrentStepItemData.SubmodelPreviewBorderColor);
			dialog.onColorChange = delegate(Color newColor)
			{
				// Live preview of the border color; the border flag is forced on with each pick.
				CurrentStepItemData.SubmodelPreviewBorderColor = newColor;
                CurrentStepItemData.IsSubModelUseBorder = true;
            };
			dialog.onClose = delegate
			{
                // Reads the last picked border color before restoring the pre-picker values, so
                // the new color is not lost when prevColor is written back.
                Color newColor = CurrentStepItemData.SubmodelPreviewBorderColor;

                CurrentStepItemData.SubmodelPreviewBorderColor = prevColor;
                CurrentStepItemData.IsSubModelUseBorder = prevUseBG;
                CurrentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
                    stepItem: CurrentStepItemData,
                    isUseGlobal: false,
                    isUseBackground: CurrentStepItemData.IsSubModelUseBackground,
                    bgColor: CurrentStepItemData.SubmodelPreviewBgColor,
                    isUseBorder: true,
                    borderColor: newColor,
                    borderThickness: CurrentStepItemData.SubmodelPreviewBorderThickness,
                    borderRadius: CurrentStepItemData.SubmodelPreviewBorderRadius,
                    isShowMultiplier: CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
                    multiplierPos: CurrentStepItemData.SubModelPreviewMultiplierPos,
                    fontFamily: CurrentStepItemData.SubModelPreviewFontFamily,
                    fontStyle: CurrentStepItemData.SubModelPreviewFontStyle,
                    fontSize: CurrentStepItemData.SubModelPreviewFontSize,
                    fontColor: CurrentStepItemData.SubModelPreviewFontColor,
                    paddingInMili: CurrentStepItemData.SubmodelPreviewPaddingInMili,
                    paddingUnit: CurrentStepItemData.PaddingUnit,
                    isRecord: true);
            };
        });
		
		m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate(SBMenuItem item)
		{
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
				stepItem: CurrentStepItemData,
				isUseGlobal:				false,
				isUseBackground:			CurrentStepItemData.IsSubModelUseBackground,
				bgColor:					CurrentStepItemData.SubmodelPreviewBgColor,
				isUseBorder:				CurrentStepItemData.IsSubModelUseBorder,
				borderColor:				CurrentStepItemData.SubmodelPreviewBorderColor,
				borderThickness:			CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius:               CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier:			CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
				multiplierPos:				CurrentStepItemData.SubModelPreviewMultiplierPos,
				fontFamily:					CurrentStepItemData.SubModelPreviewFontFamily,
				fontStyle:					CurrentStepItemData.SubModelPreviewFontStyle,
				fontSize:					CurrentStepItemData.SubModelPreviewFontSize,
				fontColor:					CurrentStepItemData.SubModelPreviewFontColor,
				paddingInMili:				CurrentStepItemData.SubmodelPreviewPaddingInMili,
				paddingUnit:				CurrentStepItemData.PaddingUnit,
				isRecord:					true
			);
		};
		// Runs as the text changes. "px" is removed and the rest parsed: "3px" gives 3, and "3 px"
		// becomes "3 ", which int.Parse also reads as 3 because trailing spaces are allowed. Empty
		// or non-numeric text such as "thick" throws and stores 0. The border is turned on so the
		// live thickness shows.
		EventDelegate.Add(m_Input_Colors_Border.onChange, delegate
		{
            try {
                CurrentStepItemData.SubmodelPreviewBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            } catch {
                CurrentStepItemData.SubmodelPreviewBorderThickness = 0;
            }

            CurrentStepItemData.IsSubModelUseBorder = true;
        });
		
		// Snapshot taken when the box gains focus; onDeselected puts these values back before
		// committing.
		EventDelegate.Add(m_Input_Colors_Border.onSelected, delegate
		{
            prevUseBorder = CurrentStepItemData.IsSubModelUseBorder;
            prevBorderThickness = CurrentStepItemData.SubmodelPreviewBorderThickness;
            prevUseGlobal = CurrentStepItemData.IsSubModelPreviewUseGlobalStyle;
        });

        EventDelegate.Add(m_Input_Colors_Border.onDeselected, delegate
        {
            // Reads the typed thickness first, then restores the pre-edit thickness, border flag
            // and global flag. One change call sends the typed value with the border on.
            int newVal = CurrentStepItemData.SubmodelPreviewBorderThickness;

            CurrentStepItemData.SubmodelPreviewBorderThickness = prevBorderThickness;
            CurrentStepItemData.IsSubModelUseBorder = prevUseBorder;
            CurrentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
                stepItem: CurrentStepItemData,
                isUseGlobal: false,
                isUseBackground: CurrentStepItemData.IsSubModelUseBackground,
                bgColor: CurrentStepItemData.SubmodelPreviewBgColor,
                isUseBorder:  true,
                borderColor: CurrentStepItemData.SubmodelPreviewBorderColor,
                borderThickness: newVal,
                borderRadius: CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier: CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
                multiplierPos: CurrentStepItemData.SubModelPreviewMultiplierPos,
                fontFamily: CurrentStepItemData.SubModelPreviewFontFamily,
                fontStyle: CurrentStepItemData.SubModelPreviewFontStyle,
                fontSize: CurrentStepItemData.SubModelPreviewFontSize,
                fontColor: CurrentStepItemData.SubModelPreviewFontColor,
                paddingInMili: CurrentStepItemData.SubmodelPreviewPaddingInMili,
                paddingUnit: CurrentStepItemData.PaddingUnit,
                isRecord: true);
        });

        // The chosen entry's OriginalText must be a plain integer for int.Parse, e.g. "4" gives a
        // radius of 4. Choosing a radius also turns the border on.
        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate (SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
                stepItem: CurrentStepItemData,
                isUseGlobal: false,
                isUseBackground: CurrentStepItemData.IsSubModelUseBackground,
                bgColor: CurrentStepItemData.SubmodelPreviewBgColor,
                isUseBorder: true,
                borderColor: CurrentStepItemData.SubmodelPreviewBorderColor,
                borderThickness: CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius: int.Parse(item.OriginalText),
                isShowMultiplier: CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
                multiplierPos: CurrentStepItemData.SubModelPreviewMultiplierPos,
                fontFamily: CurrentStepItemData.SubModelPreviewFontFamily,
                fontStyle: CurrentStepItemData.SubModelPreviewFontStyle,
                fontSize: CurrentStepItemData.SubModelPreviewFontSize,
                fontColor: CurrentStepItemData.SubModelPreviewFontColor,
                paddingInMili: CurrentStepItemData.SubmodelPreviewPaddingInMili,
                paddingUnit: CurrentStepItemData.PaddingUnit,
                isRecord: true);
        };
        // Unlike the thickness box, nothing is stripped here: "5" gives 5, while "5px" or empty
        // text throws and stores 0. The border is turned on so the live radius shows.
        EventDelegate.Add(m_Input_Border_Radius.onChange, delegate 
        {
            try {
                CurrentStepItemData.SubmodelPreviewBorderRadius = int.Parse(m_Input_Border_Radius.value);
            } catch {
                CurrentStepItemData.SubmodelPreviewBorderRadius = 0;
            }

            CurrentStepItemData.IsSubModelUseBorder = true;
        });

        // Snapshot taken when the radius box gains focus, restored in onDeselected.
        EventDelegate.Add(m_Input_Border_Radius.onSelected, delegate
        {
            prevUseBorder = CurrentStepItemData.IsSubModelUseBorder;
            prevBorderRadius = CurrentStepItemData.SubmodelPreviewBorderRadius;
            prevUseGlobal = CurrentStepItemData.IsSubModelPreviewUseGlobalStyle;
        });

        EventDelegate.Add(m_Input_Border_Radius.onDeselected, delegate
        {
            // Reads the typed radius, restores the pre-edit radius, border flag and global flag,
            // and sends the typed radius with the border on in one change call.
            int newVal = CurrentStepItemData.SubmodelPreviewBorderRadius;

            CurrentStepItemData.SubmodelPreviewBorderRadius = prevBorderRadius;
            CurrentStepItemData.IsSubModelUseBorder = prevUseBorder;
            CurrentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
                stepItem: CurrentStepItemData,
                isUseGlobal: false,
                isUseBackground: CurrentStepItemData.IsSubModelUseBackground,
                bgColor: CurrentStepItemData.SubmodelPreviewBgColor,
                isUseBorder: true,
                borderColor: CurrentStepItemData.SubmodelPreviewBorderColor,
                borderThickness: CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius: newVal,
                isShowMultiplier: CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
                multiplierPos: CurrentStepItemData.SubModelPreviewMultiplierPos,
                fontFamily: CurrentStepItemData.SubModelPreviewFontFamily,
                fontStyle: CurrentStepItemData.SubModelPreviewFontStyle,
                fontSize: CurrentStepItemData.SubModelPreviewFontSize,
                fontColor: CurrentStepItemData.SubModelPreviewFontColor,
                paddingInMili: CurrentStepItemData.SubmodelPreviewPaddingInMili,
                paddingUnit: CurrentStepItemData.PaddingUnit,
                isRecord: true);
        });

        //	Visiblity
        EventDelegate.Add(m_Button_Visiblity_On.onClick, delegate
		{
			// Each visibility button resends every stored field and replaces only isShowMultiplier
			// with a fixed value, so clicking the same button again sends the same state.
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
				stepItem: CurrentStepItemData,
				isUseGlobal:				false,
				isUseBackground:			CurrentStepItemData.IsSubModelUseBackground,
				bgColor:					CurrentStepItemData.SubmodelPreviewBgColor,
				isUseBorder:				CurrentStepItemData.IsSubModelUseBorder,
				borderColor:				CurrentStepItemData.SubmodelPreviewBorderColor,
				borderThickness:			CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius:               CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier:			false,
				multiplierPos:				CurrentStepItemData.SubModelPreviewMultiplierPos,
				fontFamily:					CurrentStepItemData.SubModelPreviewFontFamily,
				fontStyle:					CurrentStepItemData.SubModelPreviewFontStyle,
				fontSize:					CurrentStepItemData.SubModelPreviewFontSize,
				fontColor:					CurrentStepItemData.SubModelPreviewFontColor,
				paddingInMili:				CurrentStepItemData.SubmodelPreviewPaddingInMili,
				paddingUnit:				CurrentStepItemData.PaddingUnit,
				isRecord:					true
			);
		});
		
		EventDelegate.Add(m_Button_Visiblity_Off.onClick, delegate
		{
			// Sends the opposite fixed isShowMultiplier value to the other visibility button.
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
				stepItem: CurrentStepItemData,
				isUseGlobal:				false,
				isUseBackground:			CurrentStepItemData.IsSubModelUseBackground,
				bgColor:					CurrentStepItemData.SubmodelPreviewBgColor,
				isUseBorder:				CurrentStepItemData.IsSubModelUseBorder,
				borderColor:				CurrentStepItemData.SubmodelPreviewBorderColor,
				borderThickness:			CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius:               CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier:			true,
				multiplierPos:				CurrentStepItemData.SubModelPreviewMultiplierPos,
				fontFamily:					CurrentStepItemData.SubModelPreviewFontFamily,
				fontStyle:					CurrentStepItemData.SubModelPreviewFontStyle,
				fontSize:					CurrentStepItemData.SubModelPreviewFontSize,
				fontColor:					CurrentStepItemData.SubModelPreviewFontColor,
				paddingInMili:				CurrentStepItemData.SubmodelPreviewPaddingInMili,
				paddingUnit:				CurrentStepItemData.PaddingUnit,
				isRecord:					true
			);
		});

		//	Font
		m_PopUpRoot_Typeface.onSelectMenuItem += delegate(SBMenuItem item)
		{
			// Uses the chosen entry's OriginalText as the font family name, as it stands.
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
				stepItem: CurrentStepItemData,
				isUseGlobal:				false,
				isUseBackground:			CurrentStepItemData.IsSubModelUseBackground,
				bgColor:					CurrentStepItemData.SubmodelPreviewBgColor,
				isUseBorder:				CurrentStepItemData.IsSubModelUseBorder,
				borderColor:				CurrentStepItemData.SubmodelPreviewBorderColor,
				borderThickness:			CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius:               CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier:			CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
				multiplierPos:				CurrentStepItemData.SubModelPreviewMultiplierPos,
				fontFamily:					item.OriginalText,
				fontStyle:					CurrentStepItemData.SubModelPreviewFontStyle,
				fontSize:					CurrentStepItemData.SubModelPreviewFontSize,
				fontColor:					CurrentStepItemData.SubModelPreviewFontColor,
				paddingInMili:				CurrentStepItemData.SubmodelPreviewPaddingInMili,
				paddingUnit:				CurrentStepItemData.PaddingUnit,
				isRecord:					true
			);
		};
		
		m_PopUpRoot_Weight.onSelectMenuItem += delegate(SBMenuItem item)
		{
			// Enum.Parse needs OriginalText to be a FontStyle member name in matching case, such
			// as Bold. initComponent shows the stored style through ToString, which yields the
			// same names.
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
				stepItem: CurrentStepItemData,
				isUseGlobal:				false,
				isUseBackground:			CurrentStepItemData.IsSubModelUseBackground,
				bgColor:					CurrentStepItemData.SubmodelPreviewBgColor,
				isUseBorder:				CurrentStepItemData.IsSubModelUseBorder,
				borderColor:				CurrentStepItemData.SubmodelPreviewBorderColor,
				borderThickness:			CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius:               CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier:			CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
				multiplierPos:				CurrentStepItemData.SubModelPreviewMultiplierPos,
				fontFamily:					CurrentStepItemData.SubModelPreviewFontFamily,
				fontStyle:					(FontStyle)System.Enum.Parse(typeof(FontStyle), item.OriginalText),
				fontSize:					CurrentStepItemData.SubModelPreviewFontSize,
				fontColor:					CurrentStepItemData.SubModelPreviewFontColor,
				paddingInMili:				CurrentStepItemData.SubmodelPreviewPaddingInMili,
				paddingUnit:				CurrentStepItemData.PaddingUnit,
				isRecord:					true
			);
		};
		
		m_PopUpRoot_Size.onSelectMenuItem += delegate(SBMenuItem item)
		{
			// OriginalText must parse as an integer, e.g. "14" gives a font size of 14.
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
				stepItem: CurrentStepItemData,
				isUseGlobal:				false,
				isUseBackground:			CurrentStepItemData.IsSubModelUseBackground,
				bgColor:					CurrentStepItemData.SubmodelPreviewBgColor,
				isUseBorder:				CurrentStepItemData.IsSubModelUseBorder,
				borderColor:				CurrentStepItemData.SubmodelPreviewBorderColor,
				borderThickness:			CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius:               CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier:			CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
				multiplierPos:				CurrentStepItemData.SubModelPreviewMultiplierPos,
				fontFamily:					CurrentStepItemData.SubModelPreviewFontFamily,
				fontStyle:					CurrentStepItemData.SubModelPreviewFontStyle,
				fontSize:					int.Parse(item.OriginalText),
				fontColor:					CurrentStepItemData.SubModelPreviewFontColor,
				paddingInMili:				CurrentStepItemData.SubmodelPreviewPaddingInMili,
				paddingUnit:				CurrentStepItemData.PaddingUnit,
				isRecord:					true
			);
		};
		
		EventDelegate.Add(m_Input_Size.onChange, delegate
		{
			// Live preview of the typed size. The pre-edit size is put back, and the typed size
			// committed, when the box loses focus.
			CurrentStepItemData.SubModelPreviewFontSize = int.Parse(m_Input_Size.value);
		});
		
		EventDelegate.Add(m_Input_Size.onSelected, delegate
		{
            // Snapshot taken on focus; only the size and the global flag are restored later.
            prevUseGlobal = CurrentStepItemData.IsSubModelPreviewUseGlobalStyle;
            prevFontSize = CurrentStepItemData.SubModelPreviewFontSize;
        });

        EventDelegate.Add(m_Input_Size.onDeselected, delegate
        {
            // Reads the typed size, restores the pre-edit size and global flag, and sends the
            // typed size in one change call.
            int newVal = CurrentStepItemData.SubModelPreviewFontSize;
            CurrentStepItemData.SubModelPreviewFontSize = prevFontSize;
            CurrentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
				stepItem: CurrentStepItemData,
				isUseGlobal:				false,
				isUseBackground:			CurrentStepItemData.IsSubModelUseBackground,
				bgColor:					CurrentStepItemData.SubmodelPreviewBgColor,
				isUseBorder:				CurrentStepItemData.IsSubModelUseBorder,
				borderColor:				CurrentStepItemData.SubmodelPreviewBorderColor,
				borderThickness:			CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius:               CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier:			CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
				multiplierPos:				CurrentStepItemData.SubModelPreviewMultiplierPos,
				fontFamily:					CurrentStepItemData.SubModelPreviewFontFamily,
				fontStyle:					CurrentStepItemData.SubModelPreviewFontStyle,
				fontSize:					newVal,
				fontColor:					CurrentStepItemData.SubModelPreviewFontColor,
				paddingInMili:				CurrentStepItemData.SubmodelPreviewPaddingInMili,
				paddingUnit:				CurrentStepItemData.PaddingUnit,
				isRecord:					true
			);
		});

		EventDelegate.Add(m_Button_Color.onClick, delegate
		{
            // Font color picker. It follows the fill picker's pattern but sets no use flag, so
            // only the font color and the global flag are restored on close.
            Color prevColor = CurrentStepItemData.SubModelPreviewFontColor;
            prevUseGlobal = CurrentStepItemData.IsSubModelPreviewUseGlobalStyle;

            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), CurrentStepItemData.SubModelPreviewFontColor);
			dialog.onColorChange = delegate(Color newColor)
			{
				// Live preview of the font color, with no change call.
				CurrentStepItemData.SubModelPreviewFontColor = newColor;
			};
			dialog.onClose = delegate
			{
                // Keeps the last picked font color, puts back the pre-picker color and global
                // flag, then sends the new color.
                Color newColor = CurrentStepItemData.SubModelPreviewFontColor;

                CurrentStepItemData.SubModelPreviewFontColor = prevColor;
                CurrentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
                    stepItem: CurrentStepItemData,
                    isUseGlobal: false,
                    isUseBackground: CurrentStepItemData.IsSubModelUseBackground,
                    bgColor: CurrentStepItemData.SubmodelPreviewBgColor,
                    isUseBorder: CurrentStepItemData.IsSubModelUseBorder,
                    borderColor: CurrentStepItemData.SubmodelPreviewBorderColor,
                    borderThickness: CurrentStepItemData.SubmodelPreviewBorderThickness,
                    borderRadius: CurrentStepItemData.SubmodelPreviewBorderRadius,
                    isShowMultiplier: CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
                    multiplierPos: CurrentStepItemData.SubModelPreviewMultiplierPos,
                    fontFamily: CurrentStepItemData.SubModelPreviewFontFamily,
                    fontStyle: CurrentStepItemData.SubModelPreviewFontStyle,
                    fontSize: CurrentStepItemData.SubModelPreviewFontSize,
                    fontColor: newColor,
                    paddingInMili: CurrentStepItemData.SubmodelPreviewPaddingInMili,
                    paddingUnit: CurrentStepItemData.PaddingUnit,
                    isRecord: true);
            };
        });
		
		//	Padding
		EventDelegate.Add(m_Input_PaddingLeft.onChange, delegate
		{
			// A failing parse, including empty text, leaves toSet at 0. The typed number is read
			// in PaddingUnit and converted to millimetres before storing. A new vector is built so
			// that only x, the left side, changes and y, z and w keep their stored values.
			float toSet = 0;
			try { toSet = float.Parse(m_Input_PaddingLeft.value); } catch {}
			toSet = Ins_StyleHelper.LengthUnit.ConvertUnits(toSet, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			CurrentStepItemData.SubmodelPreviewPaddingInMili = new Vector4(toSet, CurrentStepItemData.SubmodelPreviewPaddingInMili.y, CurrentStepItemData.SubmodelPreviewPaddingInMili.z, CurrentStepItemData.SubmodelPreviewPaddingInMili.w);
        });

        EventDelegate.Add(m_Input_PaddingLeft.onSelected, delegate
        {
            // Snapshot of the whole padding vector and the global flag, taken on focus.
            prevPadding = CurrentStepItemData.SubmodelPreviewPaddingInMili;
            prevUseGlobal = CurrentStepItemData.IsSubModelPreviewUseGlobalStyle;
        });

        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, delegate
        {
            // Reads the edited vector, restores the pre-edit vector and global flag, and sends the
            // edited vector in one change call.
            Vector4 newVal = CurrentStepItemData.SubmodelPreviewPaddingInMili;
            CurrentStepItemData.SubmodelPreviewPaddingInMili = prevPadding;
            CurrentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
                stepItem: CurrentStepItemData,
                isUseGlobal: false,
                isUseBackground: CurrentStepItemData.IsSubModelUseBackground,
                bgColor: CurrentStepItemData.SubmodelPreviewBgColor,
                isUseBorder: CurrentStepItemData.IsSubModelUseBorder,
                borderColor: CurrentStepItemData.SubmodelPreviewBorderColor,
                borderThickness: CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius: CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier: CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
                multiplierPos: CurrentStepItemData.SubModelPreviewMultiplierPos,
                fontFamily: CurrentStepItemData.SubModelPreviewFontFamily,
                fontStyle: CurrentStepItemData.SubModelPreviewFontStyle,
                fontSize: CurrentStepItemData.SubModelPreviewFontSize,
                fontColor: CurrentStepItemData.SubModelPreviewFontColor,
                paddingInMili: newVal,
                paddingUnit: CurrentStepItemData.PaddingUnit,
                isRecord: true);
        });

        EventDelegate.Add(m_Input_PaddingRight.onChange, delegate
		{
			// Right padding goes into y; parsing, the fallback to 0 and the unit conversion match
			// the left box.
			float toSet = 0;
			try { toSet = float.Parse(m_Input_PaddingRight.value); } catch {}
			toSet = Ins_StyleHelper.LengthUnit.ConvertUnits(toSet, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			CurrentStepItemData.SubmodelPreviewPaddingInMili = new Vector4(CurrentStepItemData.SubmodelPreviewPaddingInMili.x, toSet, CurrentStepItemData.SubmodelPreviewPaddingInMili.z, CurrentStepItemData.SubmodelPreviewPaddingInMili.w);
        });

        EventDelegate.Add(m_Input_PaddingRight.onSelected, delegate
        {
            // Same snapshot as the left box, of the whole vector.
            prevPadding = CurrentStepItemData.SubmodelPreviewPaddingInMili;
            prevUseGlobal = CurrentStepItemData.IsSubModelPreviewUseGlobalStyle;
        });

        EventDelegate.Add(m_Input_PaddingRight.onDeselected, delegate
        {
            // Restores the whole pre-edit vector before sending the edited one, as the left box
            // does.
            Vector4 newVal = CurrentStepItemData.SubmodelPreviewPaddingInMili;
            CurrentStepItemData.SubmodelPreviewPaddingInMili = prevPadding;
            CurrentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
                stepItem: CurrentStepItemData,
                isUseGlobal: false,
                isUseBackground: CurrentStepItemData.IsSubModelUseBackground,
                bgColor: CurrentStepItemData.SubmodelPreviewBgColor,
                isUseBorder: CurrentStepItemData.IsSubModelUseBorder,
                borderColor: CurrentStepItemData.SubmodelPreviewBorderColor,
                borderThickness: CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius: CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier: CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
                multiplierPos: CurrentStepItemData.SubModelPreviewMultiplierPos,
                fontFamily: CurrentStepItemData.SubModelPreviewFontFamily,
                fontStyle: CurrentStepItemData.SubModelPreviewFontStyle,
                fontSize: CurrentStepItemData.SubModelPreviewFontSize,
                fontColor: CurrentStepItemData.SubModelPreviewFontColor,
                paddingInMili: newVal,
                paddingUnit: CurrentStepItemData.PaddingUnit,
                isRecord: true);
        });

        EventDelegate.Add(m_Input_PaddingBottom.onChange, delegate
		{
			// Bottom padding goes into z, with the same parsing and conversion as the other sides.
			float toSet = 0;
			try { toSet = float.Parse(m_Input_PaddingBottom.value); } catch {}
			toSet = Ins_StyleHelper.LengthUnit.ConvertUnits(toSet, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			CurrentStepItemData.SubmodelPreviewPaddingInMili = new Vector4(CurrentStepItemData.SubmodelPreviewPaddingInMili.x, CurrentStepItemData.SubmodelPreviewPaddingInMili.y, toSet, CurrentStepItemData.SubmodelPreviewPaddingInMili.w);
        });

        EventDelegate.Add(m_Input_PaddingBottom.onSelected, delegate
        {
            prevPadding = CurrentStepItemData.SubmodelPreviewPaddingInMili;
            prevUseGlobal = CurrentStepItemData.IsSubModelPreviewUseGlobalStyle;
        });

        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, delegate
        {
            // Restores the whole pre-edit vector before sending the edited one.
            Vector4 newVal = CurrentStepItemData.SubmodelPreviewPaddingInMili;
            CurrentStepItemData.SubmodelPreviewPaddingInMili = prevPadding;
            CurrentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
                stepItem: CurrentStepItemData,
                isUseGlobal: false,
                isUseBackground: CurrentStepItemData.IsSubModelUseBackground,
                bgColor: CurrentStepItemData.SubmodelPreviewBgColor,
                isUseBorder: CurrentStepItemData.IsSubModelUseBorder,
                borderColor: CurrentStepItemData.SubmodelPreviewBorderColor,
                borderThickness: CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius: CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier: CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
                multiplierPos: CurrentStepItemData.SubModelPreviewMultiplierPos,
                fontFamily: CurrentStepItemData.SubModelPreviewFontFamily,
                fontStyle: CurrentStepItemData.SubModelPreviewFontStyle,
                fontSize: CurrentStepItemData.SubModelPreviewFontSize,
                fontColor: CurrentStepItemData.SubModelPreviewFontColor,
                paddingInMili: newVal,
                paddingUnit: CurrentStepItemData.PaddingUnit,
                isRecord: true);
        });

        EventDelegate.Add(m_Input_PaddingTop.onChange, delegate
		{
			// Top padding goes into w, with the same parsing and conversion as the other sides.
			float toSet = 0;
			try { toSet = float.Parse(m_Input_PaddingTop.value); } catch {}
			toSet = Ins_StyleHelper.LengthUnit.ConvertUnits(toSet, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			CurrentStepItemData.SubmodelPreviewPaddingInMili = new Vector4(CurrentStepItemData.SubmodelPreviewPaddingInMili.x, CurrentStepItemData.SubmodelPreviewPaddingInMili.y, CurrentStepItemData.SubmodelPreviewPaddingInMili.z, toSet);
        });

        EventDelegate.Add(m_Input_PaddingTop.onSelected, delegate
        {
            prevPadding = CurrentStepItemData.SubmodelPreviewPaddingInMili;
            prevUseGlobal = CurrentStepItemData.IsSubModelPreviewUseGlobalStyle;
        });

        EventDelegate.Add(m_Input_PaddingTop.onDeselected, delegate
        {
            // Restores the whole pre-edit vector before sending the edited one.
            Vector4 newVal = CurrentStepItemData.SubmodelPreviewPaddingInMili;
            CurrentStepItemData.SubmodelPreviewPaddingInMili = prevPadding;
            CurrentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
                stepItem: CurrentStepItemData,
                isUseGlobal: false,
                isUseBackground: CurrentStepItemData.IsSubModelUseBackground,
                bgColor: CurrentStepItemData.SubmodelPreviewBgColor,
                isUseBorder: CurrentStepItemData.IsSubModelUseBorder,
                borderColor: CurrentStepItemData.SubmodelPreviewBorderColor,
                borderThickness: CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius: CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier: CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
                multiplierPos: CurrentStepItemData.SubModelPreviewMultiplierPos,
                fontFamily: CurrentStepItemData.SubModelPreviewFontFamily,
                fontStyle: CurrentStepItemData.SubModelPreviewFontStyle,
                fontSize: CurrentStepItemData.SubModelPreviewFontSize,
                fontColor: CurrentStepItemData.SubModelPreviewFontColor,
                paddingInMili: newVal,
                paddingUnit: CurrentStepItemData.PaddingUnit,
                isRecord: true);
        });

        m_PopUpRoot_Unit.onSelectMenuItem += delegate(SBMenuItem item)
		{
			// OriginalText must name a LengthUnitT member, such as Millimeters. Only the unit is
			// sent as changed; the stored millimetre values stay, and initComponent shows each
			// side converted into the new unit.
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
				stepItem: CurrentStepItemData,
				isUseGlobal:				false,
				isUseBackground:			CurrentStepItemData.IsSubModelUseBackground,
				bgColor:					CurrentStepItemData.SubmodelPreviewBgColor,
				isUseBorder:				CurrentStepItemData.IsSubModelUseBorder,
				borderColor:				CurrentStepItemData.SubmodelPreviewBorderColor,
				borderThickness:			CurrentStepItemData.SubmodelPreviewBorderThickness,
                borderRadius:               CurrentStepItemData.SubmodelPreviewBorderRadius,
                isShowMultiplier:			CurrentStepItemData.IsShowSubmodelPreviewMultiplier,
				multiplierPos:				CurrentStepItemData.SubModelPreviewMultiplierPos,
				fontFamily:					CurrentStepItemData.SubModelPreviewFontFamily,
				fontStyle:					CurrentStepItemData.SubModelPreviewFontStyle,
				fontSize:					CurrentStepItemData.SubModelPreviewFontSize,
				fontColor:					CurrentStepItemData.SubModelPreviewFontColor,
				paddingInMili:				CurrentStepItemData.SubmodelPreviewPaddingInMili,
				paddingUnit:				(Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
				isRecord:					true
			);
		};
	}
	
	/// <summary>
	/// Copies the item's stored style into every control and relays out the rows. With no item
	/// selected it returns at once and leaves the controls and layout as they were.
	/// </summary>
	void initComponent()
	{
		if(CurrentStepItemData == null) { return; }
		
		//	ButtonSet
		if(!CurrentStepItemData.IsSubModelPreviewUseGlobalStyle)
		{
			// Revert and Update Global only make sense while the item has its own style, so both
			// follow the global flag together.
			m_Button_Revert.isEnabled = true;
			m_Button_UpdateGlobal.isEnabled = true;
		}
		else
		{
			m_Button_Revert.isEnabled = false;
			m_Button_UpdateGlobal.isEnabled = false;
		}

        //	Colors
        m_Button_Colors_Fill_CheckBox.IsChecked = CurrentStepItemData.IsSubModelUseBackground;
		m_Sprite_Colors_Fill_Tile.color = CurrentStepItemData.SubmodelPreviewBgColor;
		m_Button_Colors_Border_CheckBox.IsChecked = CurrentStepItemData.IsSubModelUseBorder;
		// Text boxes that have focus are skipped so a refresh does not replace text being typed.
		// Set with false changes the text without raising onChange, so the refresh does not write
		// back into the item.
		if(!m_Input_Colors_Border.isSelected) { m_Input_Colors_Border.Set("" + CurrentStepItemData.SubmodelPreviewBorderThickness + "px", false); }
		m_Sprite_Colors_Border_Tile.color = CurrentStepItemData.SubmodelPreviewBorderColor;
        // The radius is shown without a suffix, matching the radius change handler, which parses
        // it bare.
        if (!m_Input_Border_Radius.isSelected) { m_Input_Border_Radius.Set("" + CurrentStepItemData.SubmodelPreviewBorderRadius, false); }

        //	Tab
        m_TabControl_Visiblity.SetActiveTab((CurrentStepItemData.IsShowSubmodelPreviewMultiplier) ? 0 : 1, false);
		
		//	Font
		m_PopUpRoot_Typeface.valueLabel.text = CurrentStepItemData.SubModelPreviewFontFamily;
		// ToString yields the FontStyle member name, the same text the weight popup's handler
		// parses.
		m_PopUpRoot_Weight.valueLabel.text = CurrentStepItemData.SubModelPreviewFontStyle.ToString();
		// The focus guard protects typed text, as with the border boxes.
		if(!m_Input_Size.isSelected) { m_Input_Size.Set("" + CurrentStepItemData.SubModelPreviewFontSize, false); }
		m_Sprite_Color.color = CurrentStepItemData.SubModelPreviewFontColor;
		
		//	Padding
		if(!m_Input_PaddingLeft.isSelected) { m_Input_PaddingLeft.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.SubmodelPreviewPaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false); }
		// Stored millimetres are converted into PaddingUnit for display: the left box above uses
		// x, and these use y, z and w in turn.
		if(!m_Input_PaddingRight.isSelected) { m_Input_PaddingRight.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.SubmodelPreviewPaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false); }
		if(!m_Input_PaddingBottom.isSelected) { m_Input_PaddingBottom.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.SubmodelPreviewPaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false); }
		if(!m_Input_PaddingTop.isSelected) { m_Input_PaddingTop.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.SubmodelPreviewPaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false); }
		// Shows the unit's enum name, the same text the unit popup's handler parses.
		m_PopUpRoot_Unit.valueLabel.text = CurrentStepItemData.PaddingUnit.ToString();
		
		//	Gui
		UpdateStyleWidgets();
	}
	/// <summary>
	/// Follows the page view's selection. It ignores other component types and a reselection of the
	/// current item. Otherwise it moves the item's two change subscriptions from the old item to
	/// the new one and refreshes the controls.
	/// </summary>
	void HandleOnChangedSelectingComponent()
	{
		// With no page view, or with another kind of component selected, the previous item stays
		// current and subscribed, and the controls keep its values.
		if(Ins_PageDesign_PageView.Current == null ||
			Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview)
		{
			return;
		}
		
		// Reselecting the same item returns early, so its handlers are not attached a second time
		// and initComponent would not run twice per change.
		if(Ins_PageDesign_PageView.Current.SelectingStepItemMeta != null && CurrentStepItemData == Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData)
		{
			return;
		}
		
		
		// Unsubscribes before replacing, so the old item's changes no longer refresh this panel.
		if(CurrentStepItemData != null)
		{
			CurrentStepItemData.onSubModelDataChanged -= initComponent;
			CurrentStepItemData.onSubModelStyleChanged -= initComponent;
		}
		
		// With a sub-assembly preview selected but no step item, the panel drops the old item and
		// returns here, so selecting that item again subscribes it anew.
		if(Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
		{
			CurrentStepItemData = null;
			return;
		}
		
		// CachedStepItemData may be null; then no events are attached, and initComponent returns
		// at once.
		CurrentStepItemData = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData;
		if(CurrentStepItemData != null)
		{
			CurrentStepItemData.onSubModelDataChanged += initComponent;
			CurrentStepItemData.onSubModelStyleChanged += initComponent;
		}
		
		// Fills the controls from the newly selected item and relays out the rows.
		initComponent();
	}
}
