/*
 * Drives the page-wide style panel, which covers page fill, border, line separators and slot
 * spacing, by reading and writing the current document's style data. Start hooks the handlers on
 * every widget, then paints the widgets once from the data; two style-data events repaint them
 * afterwards. Pickers and text fields change the style data live while the user edits, so the page
 * previews the result. When the edit ends, the handler takes the new value, puts back the value
 * saved when the edit began, and passes the new value to
 * `BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors` with isByUserAction true. Checkboxes
 * and popups skip the live step and call that method at once.
 */
using UnityEngine;

public class Ins_PageDesign_GlobalStyle_Page : MonoBehaviour {
	/// <summary>
	/// Widget references for the fill, border, line separator and slot spacing sections. Start
	/// reads them without null checks, so any that is left unset throws when the handlers are
	/// hooked.
	/// </summary>
	public SBButton m_Button_Colors_Fill_CheckBox;
	public SBButton m_Button_Colors_Fill_Tile;
	public UISprite m_Sprite_Colors_Fill_TileColor;
	public UITexture m_Texture_Colors_Fill_TileTexture;

	public SBButton m_Button_Colors_Border_CheckBox;
	public SBButton m_Button_Colors_Border_Tile;
	public UISprite m_Sprite_Colors_Border_Tile;
	public SBPopupListRoot m_PopUpRoot_Colors_Border;
	public UIInput m_Input_Colors_Border;
	public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
	public UIInput m_Input_Border_Radius;

	public SBButton m_Button_LineSeparator_Columns;
	public SBButton m_Button_LineSeparator_Rows;
	public SBButton m_Button_LineSeparator_Tile;
	public UISprite m_Sprite_LineSeparator_Tile;
	public SBPopupListRoot m_PopUpRoot_LineSeparator;
	public UIInput m_Input_LineSeparator;

	public UIInput m_Input_SlotSpacingX;
	public UIInput m_Input_SlotSpacingY;
	public SBPopupListRoot m_PopUpRoot_SlotSpacingUnit;

	/// <summary>
	/// Edit-start snapshots shared across fields. `prevBoolValue` is used only by the border
	/// thickness input. `prevIntValue` serves the border thickness, border radius and separator
	/// thickness inputs. `prevVector2` serves both slot spacing inputs. Each onSelected overwrites
	/// the snapshot before its own onDeselected reads it back.
	/// </summary>
	bool prevBoolValue;
	int prevIntValue;
	Vector2 prevVector2;

	/// <summary>
	/// Re-read on every access, so each handler acts on whatever `Ins_InsData.Current` holds when
	/// the event fires, not when the handler was hooked.
	/// </summary>
	Ins_StyleData CurrentStyleData {
		get{ return Ins_InsData.Current.StyleData; }
	}

	/// <summary>
	/// Handlers are hooked first, then the widgets are filled once from the current style data.
	/// Later repaints come only from the two style-data events hooked in `initEventHandler`.
	/// </summary>
	void Start () {
		initEventHandler ();
		initComponent ();
	}

	/// <summary>
	/// Each handler builds the full argument list for `Ins_PageDesign_Style_Page_Colors` and copies
	/// every value from the style data except the one or two it changes. If a field is added to
	/// that call, every handler here needs it too.
	/// </summary>
	private void initEventHandler ()
	{
		// `initComponent` runs again whenever the page background or the padding unit changes.
		// This keeps the tiles, checkboxes and text fields in step with changes that do not start
		// in this panel.
		EventDelegate.Add ( Ins_StyleData.onChangedPageBackground	, initComponent );
		EventDelegate.Add ( Ins_StyleData.onChangedPaddingUnit		, initComponent );

		// Toggles the fill by passing the negation of the current flag. The style data itself is
		// not touched here. Any change shows up once the call has gone through and the panel is
		// repainted.
		EventDelegate.Add (m_Button_Colors_Fill_CheckBox.onClick			, delegate {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: !CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: CurrentStyleData.IsPageUseBorder, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
				pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
			
		});

		// The fill tile opens a combined colour and image picker, handled in `OnClickPageBgColor`.
		EventDelegate.Add (m_Button_Colors_Fill_Tile.onClick			, OnClickPageBgColor);
		// Same pattern as the fill checkbox, but it negates only `IsPageUseBorder`.
		EventDelegate.Add (m_Button_Colors_Border_CheckBox.onClick		, delegate {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: !CurrentStyleData.IsPageUseBorder, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
				pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
		});

		// Saves the border colour and the border flag before the picker opens, so both can be put
		// back when it closes.
		EventDelegate.Add (m_Button_Colors_Border_Tile.onClick			, delegate {
			Color prevColor = CurrentStyleData.PageBorderColor;
			bool prevUseBorder = CurrentStyleData.IsPageUseBorder;
			
			// The picker is anchored to the tile button's widget and starts at the current border
			// colour.
			Ins_ColorPickerDialog ColorPickerDialog = Ins_ColorPickerDialog.Instantiate
				( m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), 
				  CurrentStyleData.PageBorderColor, 
				  true);
			
			// Live preview: every colour change is written straight to the style data and switches
			// the border on, so the page shows the border while the user picks.
			ColorPickerDialog.onColorChange = delegate(Color color) {
				CurrentStyleData.PageBorderColor = color;
				CurrentStyleData.IsPageUseBorder = true;
			};
			
			// Runs on every close, even if no colour was chosen. In that case `nextColor` equals
			// `prevColor`, yet the call still passes the border as on. For example, with the
			// border off, opening and closing the picker sends isPageUseBorder true with the
			// unchanged colour.
			ColorPickerDialog.onClose = delegate() {
				Color nextColor = CurrentStyleData.PageBorderColor;
				CurrentStyleData.PageBorderColor = prevColor;
				CurrentStyleData.IsPageUseBorder = prevUseBorder;
				// The saved values are written back before this call, so the style data holds the
				// pre-edit state while the call receives the new colour and the border as on.
				BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
					styleData										: CurrentStyleData,
					pageData										: null,
					isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
					pageBgColor 									: CurrentStyleData.PageBgColor,
					pageBgImage 									: CurrentStyleData.PageBgImage, 
					pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
					pageBgScale 									: CurrentStyleData.PageBgImageScale, 
					isPageUseBorder 								: true, 
					pageBorderColor 								: nextColor, 
					pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
					pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
					isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
					isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
					pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
					pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
					pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
					pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
					isByUserAction									: true);
			};
		});

		// A thickness picked from the popup also switches the border on. The item text is parsed
		// as a whole number, so an item such as "2" gives a thickness of 2.
		m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate(SBMenuItem item) {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: true, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: int.Parse(item.OriginalText), 
				pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
		};

		EventDelegate.Add (m_Input_Colors_Border.onChange				, delegate {
			// The panel shows this field as "<n>px"; the suffix is ignored. Any text that fails
			// to parse leaves the value unchanged.
			try {
				CurrentStyleData.PageBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
			}catch {

			}
			// Runs whether or not the parse succeeded. For example, typing "abc" keeps the old
			// thickness but still turns the border on for the live preview.
			CurrentStyleData.IsPageUseBorder = true;
		});

		// Snapshots the border flag and thickness when the field gains focus. The onChange handler
		// above may change both while the user types.
		EventDelegate.Add (m_Input_Colors_Border.onSelected				, delegate
		{
			prevBoolValue = CurrentStyleData.IsPageUseBorder;
			prevIntValue = CurrentStyleData.PageBorderThickness;
		});

		// Puts the snapshot back, then passes the typed thickness and the border as on. For
		// example, going from "1px" to "4px" leaves thickness 1 in the style data and sends 4 to
		// the call.
		EventDelegate.Add (m_Input_Colors_Border.onDeselected			, delegate {
			int nextIntValue = CurrentStyleData.PageBorderThickness;
			CurrentStyleData.PageBorderThickness = prevIntValue;
			CurrentStyleData.IsPageUseBorder = prevBoolValue;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: true, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: nextIntValue, 
				pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
		});

		// Unlike the thickness popup, picking a radius leaves the border flag as it is.
		m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate(SBMenuItem item) {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: CurrentStyleData.IsPageUseBorder, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
				pageBorderRadius 								: int.Parse(item.OriginalText), 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
		};


		// The radius field is shown without a "px" suffix, so its text is parsed directly.
		EventDelegate.Add (m_Input_Border_Radius.onChange				, delegate {
			try {
				CurrentStyleData.PageBorderRadius = int.Parse(m_Input_Border_Radius.value);
			}catch {
				// Unlike the thickness fields, text that does not parse sets the radius to 0
				// rather than keeping the old value. For example, clearing the field previews a
				// radius of 0.
				CurrentStyleData.PageBorderRadius = 0;
			}
		});
		
		EventDelegate.Add (m_Input_Border_Radius.onSelected				, delegate
		{
			// Shares `prevIntValue` with the two thickness inputs. Only the border thickness field
			// also snapshots the border flag.
			prevIntValue = CurrentStyleData.PageBorderRadius;
		});
		
		// Same focus-end pattern as the thickness field: the old radius is put back and the typed
		// radius is passed to the call. The border flag is left as it is.
		EventDelegate.Add (m_Input_Border_Radius.onDeselected			, delegate {
			int nextIntValue = CurrentStyleData.PageBorderRadius;
			CurrentStyleData.PageBorderRadius = prevIntValue;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: CurrentStyleData.IsPageUseBorder, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
				pageBorderRadius 								: nextIntValue, 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
		});

		// Toggles the column separators by negating only `IsPageUseLineSeparator_Columns`.
		EventDelegate.Add (m_Button_LineSeparator_Columns.onClick		, delegate {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: CurrentStyleData.IsPageUseBorder, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
				pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
				isPageUseLineSeparator_Columns					: !CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
		});

		// Same as the column toggle, for `IsPageUseLineSeparator_Rows`.
		EventDelegate.Add (m_Button_LineSeparator_Rows.onClick			, delegate {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: CurrentStyleData.IsPageUseBorder, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
				pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: !CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
		});

		// Only the separator colour is saved. Neither separator flag is touched by the picker.
		EventDelegate.Add (m_Button_LineSeparator_Tile.onClick			, delegate {
			Color prevColor = CurrentStyleData.PageLineSeparatorColor;
			
			Ins_ColorPickerDialog ColorPickerDialog = Ins_ColorPickerDialog.Instantiate
				( m_Button_LineSeparator_Tile.GetComponent<UIWidget>(), 
				  CurrentStyleData.PageLineSeparatorColor, 
				  true);
			
			// Live preview writes the colour alone, without switching any separator on.
			ColorPickerDialog.onColorChange = delegate(Color color) {
				CurrentStyleData.PageLineSeparatorColor = color;
			};
			
			// Puts the saved colour back and passes the new one. Both separator flags are sent as
			// they currently stand.
			ColorPickerDialog.onClose = delegate() {
				Color nextColor = CurrentStyleData.PageLineSeparatorColor;
				CurrentStyleData.PageLineSeparatorColor = prevColor;
				BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
					styleData										: CurrentStyleData,
					pageData										: null,
					isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
					pageBgColor 									: CurrentStyleData.PageBgColor,
					pageBgImage 									: CurrentStyleData.PageBgImage, 
					pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
					pageBgScale 									: CurrentStyleData.PageBgImageScale, 
					isPageUseBorder 								: CurrentStyleData.IsPageUseBorder, 
					pageBorderColor 								: CurrentStyleData.PageBorderColor, 
					pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
					pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
					isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
					isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
					pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
					pageLineSeparatorColor							: nextColor, 
					pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
					pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
					isByUserAction									: true);
			};
		});

		// The separator thickness comes from the item text, parsed as a whole number. The
		// separator flags are left as they are.
		m_PopUpRoot_LineSeparator.onSelectMenuItem += delegate(SBMenuItem item) {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: CurrentStyleData.IsPageUseBorder, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
				pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: int.Parse(item.OriginalText), 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
		};

		// Only the thickness changes while typing. No separator flag is switched on, unlike the
		// border thickness field.
		EventDelegate.Add (m_Input_LineSeparator.onChange				, delegate {
			try {
				// The "px" suffix the panel writes is ignored; other text that fails to parse keeps
				// the previous separator thickness.
				CurrentStyleData.PageLineSeparatorThickness = int.Parse(m_Input_LineSeparator.value.Replace("px", ""));
			}catch {
				
			}
		});
		
		// Shares `prevIntValue` with the border thickness and radius inputs.
		EventDelegate.Add (m_Input_LineSeparator.onSelected				, delegate
		                   {
			prevIntValue = CurrentStyleData.PageLineSeparatorThickness;
		});
		
		// Puts back the thickness saved on focus and passes the typed one.
		EventDelegate.Add (m_Input_LineSeparator.onDeselected			, delegate {
			int nextIntValue = CurrentStyleData.PageLineSeparatorThickness;
			CurrentStyleData.PageLineSeparatorThickness = prevIntValue;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: CurrentStyleData.IsPageUseBorder, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
				pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: nextIntValue, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
		});

		// Slot spacing is stored in millimetres but typed in the current padding unit. Each
		// keystroke converts the text and writes only the X component.
		EventDelegate.Add (m_Input_SlotSpacingX.onChange				, delegate {
			// Text that does not parse leaves `val` at 0, so the X spacing previews as 0 mm until
			// valid text is typed.
			float val = 0;
			try {
				val = float.Parse(m_Input_SlotSpacingX.value);
			}catch {

			}
			// Converts from `PaddingUnit` to millimetres with -1 as the last argument. The display
			// path in `initComponent` converts back the other way with 3.
			val = Ins_StyleHelper.LengthUnit.ConvertUnits(val, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			// A new Vector2 is built because the stored spacing can only be replaced as a whole. Y
			// is copied over unchanged.
			CurrentStyleData.PageSlotSpacingInMili = new Vector2(val, CurrentStyleData.PageSlotSpacingInMili.y);
		});

		EventDelegate.Add (m_Input_SlotSpacingX.onSelected				, delegate
		                   {
			// Snapshots the whole spacing vector. The X and Y fields share this one field.
			prevVector2 = CurrentStyleData.PageSlotSpacingInMili;
		});

		// Puts back the saved vector and passes the edited one. Only its X component can differ
		// from the saved vector.
		EventDelegate.Add (m_Input_SlotSpacingX.onDeselected			, delegate {
			Vector2 nextVec2 = CurrentStyleData.PageSlotSpacingInMili;
			CurrentStyleData.PageSlotSpacingInMili = prevVector2;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: CurrentStyleData.IsPageUseBorder, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
				pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: nextVec2, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
		});

		// Mirror of the X handler. Invalid text also gives 0 here, before conversion.
		EventDelegate.Add (m_Input_SlotSpacingY.onChange				, delegate {
			float val = 0;
			try {
				val = float.Parse(m_Input_SlotSpacingY.value);
			}catch {
				
			}
			val = Ins_StyleHelper.LengthUnit.ConvertUnits(val, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			// Keeps X and replaces only Y.
			CurrentStyleData.PageSlotSpacingInMili = new Vector2(CurrentStyleData.PageSlotSpacingInMili.x, val);
		});
		
		EventDelegate.Add (m_Input_SlotSpacingY.onSelected				, delegate
		                   {
			prevVector2 = CurrentStyleData.PageSlotSpacingInMili;
		});
		
		// Same restore-then-pass pattern as the X field, using the shared `prevVector2`.
		EventDelegate.Add (m_Input_SlotSpacingY.onDeselected			, delegate {
			Vector2 nextVec2 = CurrentStyleData.PageSlotSpacingInMili;
			CurrentStyleData.PageSlotSpacingInMili = prevVector2;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: CurrentStyleData.IsPageUseBorder, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
				pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: nextVec2, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
		});

		// The unit is matched by name from the item text through `System.Enum.Parse`, which is
		// case-sensitive. Text that names no member of `LengthUnitT` throws.
		m_PopUpRoot_SlotSpacingUnit.onSelectMenuItem += delegate(SBMenuItem item) {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: CurrentStyleData.IsPageUseBgColor, 
				pageBgColor 									: CurrentStyleData.PageBgColor,
				pageBgImage 									: CurrentStyleData.PageBgImage, 
				pageBgImageType 								: CurrentStyleData.PageBgImageDisplayType, 
				pageBgScale 									: CurrentStyleData.PageBgImageScale, 
				isPageUseBorder 								: CurrentStyleData.IsPageUseBorder, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
				pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
				pageSlotSpacingUnit								: (Ins_StyleHelper.LengthUnitT) System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
				isByUserAction									: true);
		};
	}

	/// <summary>
	/// Unhooks only the two handlers registered on `Ins_StyleData`. The other handlers are attached
	/// to the widget fields above.
	/// </summary>
	void OnDestroy() {
		EventDelegate.Remove ( Ins_StyleData.onChangedPageBackground, initComponent );
		EventDelegate.Remove ( Ins_StyleData.onChangedPaddingUnit	, initComponent );
	}

	/// <summary>
	/// Copies the current style data into every widget. It runs from Start and again on the two
	/// style-data events.
	/// </summary>
	private void initComponent ()
	{
		m_Button_Colors_Fill_CheckBox.IsChecked			= CurrentStyleData.IsPageUseBgColor;
		m_Sprite_Colors_Fill_TileColor.color			= CurrentStyleData.m_pageBgColor;

		m_Button_Colors_Border_CheckBox.IsChecked		= CurrentStyleData.IsPageUseBorder;
		m_Sprite_Colors_Border_Tile.color				= CurrentStyleData.m_pageBorderColor;
		// A field that has focus is skipped, so a repaint does not overwrite text the user is
		// typing. Passing false to `Set` keeps the onChange handlers above from running on a
		// refresh.
		if (!m_Input_Colors_Border.isSelected)
			m_Input_Colors_Border.Set								(""+CurrentStyleData.PageBorderThickness+"px", false);
		// The radius is written without a suffix, matching the direct parse in its onChange
		// handler.
		if (!m_Input_Border_Radius.isSelected)
			m_Input_Border_Radius.Set								(""+CurrentStyleData.PageBorderRadius, false);

		m_Button_LineSeparator_Columns.IsChecked		= CurrentStyleData.IsPageUseLineSeparator_Columns;
		m_Button_LineSeparator_Rows.IsChecked			= CurrentStyleData.IsPageUseLineSeparator_Rows;
		m_Sprite_LineSeparator_Tile.color				= CurrentStyleData.PageLineSeparatorColor;
		// The separator thickness is written as "<n>px". The onChange handler strips that suffix
		// again.
		if (!m_Input_LineSeparator.isSelected)
			m_Input_LineSeparator.Set								(""+CurrentStyleData.PageLineSeparatorThickness+"px", false);

		// Spacing is stored in millimetres and shown in `PaddingUnit`, with 3 as the last
		// conversion argument. X and Y are each skipped while their own field has focus.
		if (!m_Input_SlotSpacingX.isSelected)
			m_Input_SlotSpacingX.Set								(""+Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PageSlotSpacingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);
		if (!m_Input_SlotSpacingY.isSelected)
			m_Input_SlotSpacingY.Set								(""+Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PageSlotSpacingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);
		// The unit label shows the enum member name, the same form the unit popup handler parses
		// back with `System.Enum.Parse`.
		m_PopUpRoot_SlotSpacingUnit.valueLabel.text	= CurrentStyleData.PaddingUnit.ToString();
	}

	/// <summary>
	/// Opens the fill picker, which edits colour, image, image display type and image scale
	/// together. All five fill values are saved so they can be put back when it closes.
	/// </summary>
	private void OnClickPageBgColor() {
		
		// for resetting the component to its previous state
		bool prevUseBg								= CurrentStyleData.IsPageUseBgColor;
		// All five values are read before the dialog exists, so they hold the state from before
		// any live change.
		Color prevColor								= CurrentStyleData.PageBgColor;
		string prevImage							= CurrentStyleData.PageBgImage;
		Ins_ImageDisplayT prevImageType				= CurrentStyleData.PageBgImageDisplayType;
		float prevImageScale						= CurrentStyleData.PageBgImageScale;
		
		// open the color picker
		Ins_ColorPickerWithImageDialog ColorPickerDialog = Ins_ColorPickerWithImageDialog.Instantiate
				( this.GetComponent<UIWidget>(), 
				  prevColor, 
				  prevImage);
		// The dialog starts from the current display type and scale. Colour and image are passed
		// to `Instantiate`, and the dialog is anchored to this panel's widget rather than to the
		// tile.
		ColorPickerDialog.m_imageDisplayType		= CurrentStyleData.PageBgImageDisplayType;
		ColorPickerDialog.m_imageScale				= CurrentStyleData.PageBgImageScale;
		
		// if we have received the selection
		ColorPickerDialog.onColorChange = delegate(Color color) {
				// Each of the four live callbacks writes its own value and switches the fill on.
				// For example, picking only an image still turns on a fill that was off.
				CurrentStyleData.PageBgColor									= color;
				CurrentStyleData.IsPageUseBgColor								= true;
		};
		
		ColorPickerDialog.onImageChange = delegate(string fileName){
				CurrentStyleData.PageBgImage									= fileName;
				CurrentStyleData.IsPageUseBgColor								= true;
		};
		
		// Display type and scale are previewed the same way as colour and image.
		ColorPickerDialog.onImageDisplayTypeChange = delegate(Ins_ImageDisplayT type){
			CurrentStyleData.PageBgImageDisplayType							= type;
			CurrentStyleData.IsPageUseBgColor								= true;
		};
		
		ColorPickerDialog.onImageScaleChange = delegate(float scale){
			CurrentStyleData.PageBgImageScale								= scale;
			CurrentStyleData.IsPageUseBgColor								= true;
		};
		
		// Runs on close whether or not anything changed. All four fill values are sent again
		// together with the fill as on, even if only one was edited.
		ColorPickerDialog.onClosed = delegate() {
			// store the current values
			Color nextColor												= CurrentStyleData.PageBgColor;
			// These four reads must come before the restore below, because the restore overwrites
			// them with the saved values.
			string nextImage											= CurrentStyleData.PageBgImage;
			Ins_ImageDisplayT nextImageType								= CurrentStyleData.PageBgImageDisplayType;
			float nextImageScale										= CurrentStyleData.PageBgImageScale;
			
			// reset the setting to its previous values
			CurrentStyleData.IsPageUseBgColor							= prevUseBg;
			// After the restore, the style data holds exactly the state saved when the dialog
			// opened, including the original fill flag.
			CurrentStyleData.PageBgColor								= prevColor;
			CurrentStyleData.PageBgImage								= prevImage;
			CurrentStyleData.PageBgImageDisplayType						= prevImageType;
			CurrentStyleData.PageBgImageScale							= prevImageScale;
			
			// record the action!
			BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
				styleData										: CurrentStyleData,
				pageData										: null,
				isPageUseBgColor								: true, 
				pageBgColor 									: nextColor,
				pageBgImage 									: nextImage, 
				pageBgImageType 								: nextImageType, 
				pageBgScale 									: nextImageScale, 
				isPageUseBorder 								: CurrentStyleData.IsPageUseBorder, 
				pageBorderColor 								: CurrentStyleData.PageBorderColor, 
				pageBorderThickness 							: CurrentStyleData.PageBorderThickness, 
				pageBorderRadius 								: CurrentStyleData.PageBorderRadius, 
				isPageUseLineSeparator_Columns					: CurrentStyleData.IsPageUseLineSeparator_Columns, 
				isPageUseLineSeparator_Rows						: CurrentStyleData.IsPageUseLineSeparator_Rows, 
				pageLineSeparatorThickness						: CurrentStyleData.PageLineSeparatorThickness, 
				pageLineSeparatorColor							: CurrentStyleData.PageLineSeparatorColor, 
				pageSlotSpacingInMili							: CurrentStyleData.PageSlotSpacingInMili, 
				pageSlotSpacingUnit								: CurrentStyleData.PaddingUnit, 
				isByUserAction									: true);
		};
	}
}
