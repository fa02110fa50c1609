/*
 * Binds a settings panel to the size-guide part of the current style data. It covers the guide's
 * fill, border and typography, its padding and spacing, whether the length indicator shows, and
 * that indicator's own fill, border and typography. Start registers the control handlers once,
 * then fills the controls through initComponent, which also runs whenever the style data raises
 * its size-guide or padding-unit change event. Each handler commits by calling
 * BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide with the current values of the other
 * settings and the one new value in its slot. Text inputs and color pickers first write a live
 * value into the style data, and on deselect or close they restore the value saved when editing
 * began before committing the edited one. Lengths are stored in millimeters and shown in
 * PaddingUnit.
 */
using UnityEngine;

/// <summary>
/// Each serialized reference below is used without a null check by initEventHandler or
/// initComponent, so all of them must be assigned before Start runs.
/// </summary>
public class Ins_PageDesign_GlobalStyle_SizeGuide : MonoBehaviour {
	/// <summary>
	/// Guide fill: the checkbox commits the negated background-color flag, the tile opens a color
	/// picker whose result also turns the flag on, and the sprite shows the stored color.
	/// </summary>
	public SBButton m_Button_Colors_Fill_CheckBox;
	public SBButton m_Button_Colors_Fill_Tile;
	public UISprite m_Sprite_Colors_Fill_Tile;

	/// <summary>
	/// Guide border: thickness comes from the popup or the text input, and radius from its own
	/// popup or input. A new thickness or border color turns the border flag on, while a new radius
	/// leaves the flag as stored.
	/// </summary>
	public SBButton m_Button_Colors_Border_CheckBox;
	public SBButton m_Button_Colors_Border_Tile;
	public UISprite m_Sprite_Colors_Border_Tile;
	public SBPopupListRoot m_PopUpRoot_Colors_Border;
	public UIInput m_Input_Colors_Border;
	public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
	public UIInput m_Input_Colors_Border_Radius;

	/// <summary>
	/// Guide label typography: typeface item text is passed through unchanged, weight text must
	/// name a UnityEngine.FontStyle value, and size text must be an integer.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Typeface;
	public SBPopupListRoot m_PopUpRoot_Weight;
	public SBPopupListRoot m_PopUpRoot_Size;
	public UIInput m_Input_Size;

	/// <summary>
	/// Button that opens a color picker for PartSizeGuideFontColor, and the sprite that shows that
	/// color.
	/// </summary>
	public SBButton m_Button_Color;
	public UISprite m_Sprite_Color;

	/// <summary>
	/// Padding inputs show values in PaddingUnit. They map onto the stored millimeter Vector4 as
	/// left to x, right to y, bottom to z and top to w.
	/// </summary>
	public UIInput m_Input_PaddingLeft;
	public UIInput m_Input_PaddingRight;
	public UIInput m_Input_PaddingBottom;
	public UIInput m_Input_PaddingTop;
	public SBPopupListRoot m_PopUpRoot_PaddingUnit;

	/// <summary>
	/// Spacing inputs map to PartSizeGuideAssemblyMarginInMili.x and .y and are also shown in
	/// PaddingUnit. Their unit popup writes the same PaddingUnit as the padding popup, so choosing
	/// a unit in either one changes both groups.
	/// </summary>
	public UIInput m_Input_SpacingX;
	public UIInput m_Input_SpacingY;
	public SBPopupListRoot m_PopUpRoot_SpacingUnit;

	/// <summary>
	/// Tab index 0 stands for the length indicator being on: onActived commits index == 0, and
	/// initComponent selects tab 0 when IsPartSizeGuideUseLengthIndicator is true.
	/// </summary>
	public SBTabControl m_TabControl_Visible;
	public SBButton m_Button_Visible_On;
	public SBButton m_Button_Visible_Off;

	/// <summary>
	/// Length-indicator fill, laid out like the guide fill but writing the Length fields. Each
	/// commit from the length controls also passes true for the indicator flag, so editing any of
	/// them switches the indicator on.
	/// </summary>
	public SBButton m_Button_Length_Fill_CheckBox;
	public SBButton m_Button_Length_Fill_Tile;
	public UISprite m_Sprite_Length_Fill_Tile;

	/// <summary>
	/// Length-indicator border: color and thickness only, with no radius control. Thickness and
	/// color commits also turn the length border flag on.
	/// </summary>
	public SBButton m_Button_Length_Border_CheckBox;
	public SBButton m_Button_Length_Border_Tile;
	public UISprite m_Sprite_Length_Border_Tile;
	public SBPopupListRoot m_PopUpRoot_Length_Border;
	public UIInput m_Input_Length_Border;

	/// <summary>
	/// Length-indicator typography, with the same parsing rules as the guide's typeface, weight and
	/// size controls.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Length_Typeface;
	public SBPopupListRoot m_PopUpRoot_Length_Weight;
	public SBPopupListRoot m_PopUpRoot_Length_Size;
	public UIInput m_Input_Length_Size;

	/// <summary>
	/// Button and sprite for PartSizeGuideLengthFontColor.
	/// </summary>
	public SBButton m_Button_Length;
	public UISprite m_Sprite_Length;

	/// <summary>
	/// Flag snapshot taken when an edit begins (an input gains focus or a color picker opens) and
	/// written back just before the commit. One field serves every control, so it holds the right
	/// value only while a single edit is open.
	/// </summary>
	bool prevBoolValue;
	/// <summary>
	/// Integer snapshot shared by the border thickness, border radius and font size inputs of both
	/// groups. It is set in onSelected and read back in onDeselected.
	/// </summary>
	int prevIntValue;
	/// <summary>
	/// Padding snapshot taken when any of the four padding inputs gains focus. On deselect the
	/// whole Vector4 is restored, not just the edited side.
	/// </summary>
	Vector4 prevVector4Value;
	/// <summary>
	/// Spacing snapshot for the two spacing inputs, restored as a whole Vector2 on deselect.
	/// </summary>
	Vector2 prevVector2Value;

	/// <summary>
	/// Resolves Ins_InsData.Current on every access, so each handler acts on the style data that is
	/// current when it fires, not the one current when it was registered.
	/// </summary>
	Ins_StyleData CurrentStyleData { get { return Ins_InsData.Current.StyleData; } }

	/// <summary>
	/// Handlers are registered before the first fill, so the change events are already wired when
	/// initComponent first runs.
	/// </summary>
	void Start () {
		initEventHandler ();
		initComponent ();
	}

	void OnDestroy ()
	{
		// Both events are reached through the type rather than an instance. Their lists outlive
		// this component, so without these removals they would keep calling initComponent on a
		// destroyed panel.
		EventDelegate.Remove (Ins_StyleData.onChangedPartSizeGuide, initComponent);
		EventDelegate.Remove (Ins_StyleData.onChangedPaddingUnit, initComponent);
	}

	/// <summary>
	/// Registers one handler per control action. Checkboxes, popups and the visibility tab commit
	/// at once, while text inputs and color pickers preview during editing and commit when editing
	/// ends. Handlers added with += would be added again if this ran a second time.
	/// </summary>
	void initEventHandler () 
	{
		// Either event rebuilds the whole panel from the data, so the controls follow the style
		// data whenever it reports a size-guide or unit change.
		EventDelegate.Add (Ins_StyleData.onChangedPartSizeGuide, initComponent);
		EventDelegate.Add (Ins_StyleData.onChangedPaddingUnit, initComponent);
		// Colors //
		EventDelegate.Add (m_Button_Colors_Fill_CheckBox.onClick, delegate () {
			// Toggles the fill flag by passing its negation and leaves the style data untouched
			// here, so the checkbox shows the new state only once initComponent runs again. Every
			// handler below uses this same argument list with one slot replaced.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null,
				!CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, 
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Opens a color picker anchored to the tile's widget and seeded with the stored fill
		// color. While it is open, each pick is written straight into the style data with fill
		// turned on, as a live preview.
		EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, delegate ()
		{
			// The flag goes into the shared field, while the color is kept in a local that the
			// closures below capture for this dialog only.
			prevBoolValue = CurrentStyleData.IsPartSizeGuideUseBgColor;
			Color prevColor = CurrentStyleData.PartSizeGuideBgColor;

			Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate (m_Button_Colors_Fill_Tile.GetComponent<UIWidget> (), CurrentStyleData.PartSizeGuideBgColor);
			colorPicker.onColorChange = delegate (Color newColor) {
				CurrentStyleData.PartSizeGuideBgColor = newColor;
				CurrentStyleData.IsPartSizeGuideUseBgColor = true;
			};
			// On close, the previewed color is read, color and flag are put back, and the commit
			// then carries the previewed color with fill forced on. This runs on every close, so
			// closing without a pick still commits the stored color and turns fill on.
			colorPicker.onClose = delegate () {
				Color newColor = CurrentStyleData.PartSizeGuideBgColor;
				// Restored before the call, so the style data holds the pre-edit state while the
				// new state arrives only as arguments.
				CurrentStyleData.PartSizeGuideBgColor = prevColor;
				CurrentStyleData.IsPartSizeGuideUseBgColor = prevBoolValue;
				BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null,
					true, newColor,
					CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
					CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
					CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
					CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
					CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
					CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
					CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
			};
		});

		// Toggles the border flag. Color, thickness and radius go through unchanged.
		EventDelegate.Add (m_Button_Colors_Border_CheckBox.onClick, delegate () {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null,
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				!CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, 
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Same preview-then-commit flow as the fill tile, applied to the border color and border
		// flag.
		EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, delegate ()
		{
			prevBoolValue = CurrentStyleData.IsPartSizeGuideUseBorder;
			Color prevColor = CurrentStyleData.PartSizeGuideBorderColor;

			Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate (m_Button_Colors_Border_Tile.GetComponent<UIWidget> (), CurrentStyleData.PartSizeGuideBorderColor);
			colorPicker.onColorChange = delegate (Color newColor) {
				CurrentStyleData.PartSizeGuideBorderColor = newColor;
				CurrentStyleData.IsPartSizeGuideUseBorder = true;
			};
			colorPicker.onClose = delegate () {
				Color newColor = CurrentStyleData.PartSizeGuideBorderColor;
				CurrentStyleData.PartSizeGuideBorderColor = prevColor;
				CurrentStyleData.IsPartSizeGuideUseBorder = prevBoolValue;
				// Commits the previewed border color with the border flag on. Thickness and radius
				// are the stored values.
				BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
					CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
					true, newColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
					CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
					CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
					CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
					CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
					CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
					CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
			};
		});

		// Menu item text must be a plain integer: int.Parse throws on anything else, and no commit
		// happens. Choosing a thickness also turns the border on.
		m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate (SBMenuItem item) {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				true, CurrentStyleData.PartSizeGuideBorderColor, int.Parse (item.OriginalText), CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		};

		// Live preview on each text change. It also turns the border on at every change, including
		// text that fails to parse.
		EventDelegate.Add(m_Input_Colors_Border.onChange, delegate () {
			try {
				// Text that does not parse leaves the last valid thickness in place. The "px" suffix
				// that initComponent shows is ignored.
				CurrentStyleData.PartSizeGuideBorderThickness = int.Parse (m_Input_Colors_Border.value.Replace ("px", ""));
			} catch {}
			CurrentStyleData.IsPartSizeGuideUseBorder = true;
		});

		// Saves both the flag and the thickness at focus, because onChange alters both.
		EventDelegate.Add(m_Input_Colors_Border.onSelected, delegate () {
			prevBoolValue = CurrentStyleData.IsPartSizeGuideUseBorder;
			prevIntValue = CurrentStyleData.PartSizeGuideBorderThickness;
		});

		// Ends the edit by reading the typed thickness, putting flag and thickness back to the
		// focus snapshot, and committing the typed value with the border on. Example: stored
		// thickness 2 with the border off; the user types 5px and leaves the field; the data
		// returns to 2 and off, and the call carries 5 and on.
		EventDelegate.Add(m_Input_Colors_Border.onDeselected, delegate () {
			int newValue = CurrentStyleData.PartSizeGuideBorderThickness;

			CurrentStyleData.PartSizeGuideBorderThickness = prevIntValue;
			CurrentStyleData.IsPartSizeGuideUseBorder = prevBoolValue;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				true, CurrentStyleData.PartSizeGuideBorderColor, newValue, CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Like the thickness popup, this needs integer item text, but it passes the stored border
		// flag instead of forcing it on.
		m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate (SBMenuItem item) {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null,
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, int.Parse (item.OriginalText),
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		};

		// Unlike the other integer inputs, text that fails to parse, including an empty field,
		// sets the radius to 0 instead of keeping the last value. No px suffix is stripped here,
		// so text such as 4px also yields 0.
		EventDelegate.Add(m_Input_Colors_Border_Radius.onChange, delegate () {
			try {
				CurrentStyleData.PartSizeGuideBorderRadius = int.Parse (m_Input_Colors_Border_Radius.value);
			} catch {
				CurrentStyleData.PartSizeGuideBorderRadius = 0;
			}
		});

		// Only the radius is saved. Typing never changes the border flag, so the flag needs no
		// restore.
		EventDelegate.Add(m_Input_Colors_Border_Radius.onSelected, delegate () {
			prevIntValue = CurrentStyleData.PartSizeGuideBorderRadius;
		});

		// Puts the focus-time radius back and commits the typed one with the stored border flag.
		EventDelegate.Add(m_Input_Colors_Border_Radius.onDeselected, delegate () {
			int newValue = CurrentStyleData.PartSizeGuideBorderRadius;

			CurrentStyleData.PartSizeGuideBorderRadius = prevIntValue;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, newValue,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Typography //
		m_PopUpRoot_Typeface.onSelectMenuItem += delegate (SBMenuItem item) {
			// Item text goes through unchanged as the font family, with no parsing.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				item.OriginalText, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		};

		m_PopUpRoot_Weight.onSelectMenuItem += delegate (SBMenuItem item) {
			// Item text must match a UnityEngine.FontStyle name, or System.Enum.Parse throws
			// before the call. initComponent fills the label with FontStyle.ToString(), so label
			// and items use the same names.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, (FontStyle)System.Enum.Parse (typeof(FontStyle), item.OriginalText), CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		};

		m_PopUpRoot_Size.onSelectMenuItem += delegate (SBMenuItem item) {
			// Integer item text becomes the font size. Non-numeric text makes int.Parse throw, and
			// nothing is committed.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, int.Parse (item.OriginalText), CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		};

		// Text that fails to parse keeps the previous size during preview, so an empty field still
		// previews the last valid size.
		EventDelegate.Add(m_Input_Size.onChange, delegate () {
			try {
				CurrentStyleData.PartSizeGuideFontSize = int.Parse (m_Input_Size.value);
			} catch {}
		});

		EventDelegate.Add(m_Input_Size.onSelected, delegate () {
			prevIntValue = CurrentStyleData.PartSizeGuideFontSize;
		});

		// Restores the size saved at focus and commits the previewed one.
		EventDelegate.Add(m_Input_Size.onDeselected, delegate () {
			int newValue = CurrentStyleData.PartSizeGuideFontSize;

			CurrentStyleData.PartSizeGuideFontSize = prevIntValue;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, newValue, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Same picker flow as the fill tile, but with no flag to save or force on.
		EventDelegate.Add (m_Button_Color.onClick, delegate () {

			// Captured per click, so each dialog restores the color seen when that dialog opened.
			Color prevColor = CurrentStyleData.PartSizeGuideFontColor;

			Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate (m_Button_Color.GetComponent<UIWidget> (), CurrentStyleData.PartSizeGuideFontColor);
			colorPicker.onColorChange = delegate (Color newColor) {
				CurrentStyleData.PartSizeGuideFontColor = newColor;
			};
			// Restores the saved font color and commits the previewed one, even when no color was
			// picked.
			colorPicker.onClose = delegate () {
				Color newColor = CurrentStyleData.PartSizeGuideFontColor;
				CurrentStyleData.PartSizeGuideFontColor = prevColor;
				BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
					CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
					CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
					CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, newColor, 
					CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
					CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
					CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
					CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
					CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
			};
		});

		// Spacing //
		EventDelegate.Add(m_Input_PaddingLeft.onChange, delegate () {
			// Starts at 0, so empty or unparseable text previews the converted value of 0 for this
			// side rather than keeping the old one.
			float newValue = 0;
			try {
				newValue = float.Parse (m_Input_PaddingLeft.value);
			} catch {
			}
			// The typed number is read in PaddingUnit and converted to millimeters, the unit the
			// data stores.
			newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			// Only x is replaced. Example: stored padding (1, 2, 3, 4) and a converted left value
			// v gives (v, 2, 3, 4).
			CurrentStyleData.PartSizeGuidePaddingInMili = new Vector4 (newValue, CurrentStyleData.PartSizeGuidePaddingInMili.y, CurrentStyleData.PartSizeGuidePaddingInMili.z, CurrentStyleData.PartSizeGuidePaddingInMili.w);
		});

		// The whole padding vector is saved, since onDeselected restores it as one value.
		EventDelegate.Add(m_Input_PaddingLeft.onSelected, delegate () {
			prevVector4Value = CurrentStyleData.PartSizeGuidePaddingInMili;
		});
		// Puts the focus-time vector back and commits the previewed one, whose other three sides
		// are the stored values.
		EventDelegate.Add(m_Input_PaddingLeft.onDeselected, delegate () {
			Vector4 newValue = CurrentStyleData.PartSizeGuidePaddingInMili;
			CurrentStyleData.PartSizeGuidePaddingInMili = prevVector4Value;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				newValue, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Right padding preview. It follows the left handler but writes y.
		EventDelegate.Add(m_Input_PaddingRight.onChange, delegate () {
			float newValue = 0;
			try {
				newValue = float.Parse (m_Input_PaddingRight.value);
			} catch {
			}
			newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			// Example: (1, 2, 3, 4) with a converted right value v becomes (1, v, 3, 4).
			CurrentStyleData.PartSizeGuidePaddingInMili = new Vector4 (CurrentStyleData.PartSizeGuidePaddingInMili.x, newValue, CurrentStyleData.PartSizeGuidePaddingInMili.z, CurrentStyleData.PartSizeGuidePaddingInMili.w);
		});

		// Uses the same shared snapshot as the other padding inputs.
		EventDelegate.Add(m_Input_PaddingRight.onSelected, delegate () {
			prevVector4Value = CurrentStyleData.PartSizeGuidePaddingInMili;
		});

		// Restores the snapshot and commits the previewed vector, as the left input does.
		EventDelegate.Add(m_Input_PaddingRight.onDeselected, delegate () {
			Vector4 newValue = CurrentStyleData.PartSizeGuidePaddingInMili;
			CurrentStyleData.PartSizeGuidePaddingInMili = prevVector4Value;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				newValue, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Bottom padding preview, written to z.
		EventDelegate.Add(m_Input_PaddingBottom.onChange, delegate () {
			float newValue = 0;
			try {
				newValue = float.Parse (m_Input_PaddingBottom.value);
			} catch {
			}
			newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			// Example: (1, 2, 3, 4) with a converted bottom value v becomes (1, 2, v, 4).
			CurrentStyleData.PartSizeGuidePaddingInMili = new Vector4 (CurrentStyleData.PartSizeGuidePaddingInMili.x, CurrentStyleData.PartSizeGuidePaddingInMili.y, newValue, CurrentStyleData.PartSizeGuidePaddingInMili.w);
		});

		EventDelegate.Add(m_Input_PaddingBottom.onSelected, delegate () {
			prevVector4Value = CurrentStyleData.PartSizeGuidePaddingInMili;
		});

		// Restores the snapshot and commits the previewed vector.
		EventDelegate.Add(m_Input_PaddingBottom.onDeselected, delegate () {
			Vector4 newValue = CurrentStyleData.PartSizeGuidePaddingInMili;
			CurrentStyleData.PartSizeGuidePaddingInMili = prevVector4Value;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				newValue, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Top padding preview, written to w.
		EventDelegate.Add(m_Input_PaddingTop.onChange, delegate () {
			float newValue = 0;
			try {
				newValue = float.Parse (m_Input_PaddingTop.value);
			} catch {
			}
			newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			// Example: (1, 2, 3, 4) with a converted top value v becomes (1, 2, 3, v).
			CurrentStyleData.PartSizeGuidePaddingInMili = new Vector4 (CurrentStyleData.PartSizeGuidePaddingInMili.x, CurrentStyleData.PartSizeGuidePaddingInMili.y, CurrentStyleData.PartSizeGuidePaddingInMili.z, newValue);
		});

		EventDelegate.Add(m_Input_PaddingTop.onSelected, delegate () {
			prevVector4Value = CurrentStyleData.PartSizeGuidePaddingInMili;
		});

		// Restores the snapshot and commits the previewed vector.
		EventDelegate.Add(m_Input_PaddingTop.onDeselected, delegate () {
			Vector4 newValue = CurrentStyleData.PartSizeGuidePaddingInMili;
			CurrentStyleData.PartSizeGuidePaddingInMili = prevVector4Value;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				newValue, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator, 
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Item text must name a Ins_StyleHelper.LengthUnitT value, or System.Enum.Parse throws.
		// Padding and margin are passed in millimeters, so choosing a unit changes only how they
		// are displayed.
		m_PopUpRoot_PaddingUnit.onSelectMenuItem += delegate (SBMenuItem item) {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, (Ins_StyleHelper.LengthUnitT)System.Enum.Parse (typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);

			// Redisplays padding and spacing in whatever PaddingUnit the style data holds after
			// the commit call returns.
			OnChangeUnit ();
		};

		// Spacing X preview. As with padding, failed parsing previews the converted value of 0.
		EventDelegate.Add(m_Input_SpacingX.onChange, delegate () {
			float newValue = 0;
			try {
				newValue = float.Parse (m_Input_SpacingX.value);
			} catch {
			}
			newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			// Only x is replaced, and the stored y is kept.
			CurrentStyleData.PartSizeGuideAssemblyMarginInMili = new Vector2 (newValue, CurrentStyleData.PartSizeGuideAssemblyMarginInMili.y);
		});

		// The whole spacing vector is saved for the restore on deselect.
		EventDelegate.Add(m_Input_SpacingX.onSelected, delegate () {
			prevVector2Value = CurrentStyleData.PartSizeGuideAssemblyMarginInMili;
		});

		// Restores the focus-time vector and commits the previewed one.
		EventDelegate.Add(m_Input_SpacingX.onDeselected, delegate () {
			Vector2 newValue = CurrentStyleData.PartSizeGuideAssemblyMarginInMili;
			CurrentStyleData.PartSizeGuideAssemblyMarginInMili = prevVector2Value;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, newValue, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Spacing Y preview, written to y.
		EventDelegate.Add(m_Input_SpacingY.onChange, delegate () {
			float newValue = 0;
			try {
				newValue = float.Parse (m_Input_SpacingY.value);
			} catch {
			}
			newValue = Ins_StyleHelper.LengthUnit.ConvertUnits (newValue, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			// Only y is replaced, and the stored x is kept.
			CurrentStyleData.PartSizeGuideAssemblyMarginInMili = new Vector2 (CurrentStyleData.PartSizeGuideAssemblyMarginInMili.x, newValue);
		});

		EventDelegate.Add(m_Input_SpacingY.onSelected, delegate () {
			prevVector2Value = CurrentStyleData.PartSizeGuideAssemblyMarginInMili;
		});

		// Restores the focus-time vector and commits the previewed one.
		EventDelegate.Add(m_Input_SpacingY.onDeselected, delegate () {
			Vector2 newValue = CurrentStyleData.PartSizeGuideAssemblyMarginInMili;
			CurrentStyleData.PartSizeGuideAssemblyMarginInMili = prevVector2Value;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, newValue, CurrentStyleData.PaddingUnit,
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Writes the same PaddingUnit slot as the padding unit popup, so padding and spacing
		// always share one unit and both groups are redisplayed.
		m_PopUpRoot_SpacingUnit.onSelectMenuItem += delegate (SBMenuItem item) {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, (Ins_StyleHelper.LengthUnitT)System.Enum.Parse (typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
				CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);

			OnChangeUnit ();
		};

		// Visible //
		m_TabControl_Visible.onActived += delegate (int index) {
			// index == 0 becomes the length-indicator flag, so tab 0 means on and any other tab
			// means off, matching how initComponent selects the tab.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				index == 0,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		};

		EventDelegate.Add (m_Button_Visible_On.onClick, delegate () {
			m_TabControl_Visible.SetActiveTab (1, true);
		});

		EventDelegate.Add (m_Button_Visible_Off.onClick, delegate () {
			m_TabControl_Visible.SetActiveTab (0, true);
		});

		EventDelegate.Add (m_Button_Length_Fill_CheckBox.onClick, delegate () {
			// Toggles the length fill flag and also passes true for the length indicator, so this
			// checkbox switches the indicator on as a side effect.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				true,
				!CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Same picker flow as the guide fill tile, applied to the length fill color and flag.
		EventDelegate.Add(m_Button_Length_Fill_Tile.onClick, delegate ()
		{
			// Uses the shared flag field, while the color is kept in a captured local.
			prevBoolValue = CurrentStyleData.IsPartSizeGuideUseLengthBgColor;
			Color prevColor = CurrentStyleData.PartSizeGuideLengthBgColor;

			Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate (m_Button_Length_Fill_Tile.GetComponent<UIWidget> (), CurrentStyleData.PartSizeGuideLengthBgColor);
			colorPicker.onColorChange = delegate (Color newColor) {
				CurrentStyleData.PartSizeGuideLengthBgColor = newColor;
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor = true;
			};
			colorPicker.onClose = delegate () {
				Color newColor = CurrentStyleData.PartSizeGuideLengthBgColor;
				CurrentStyleData.PartSizeGuideLengthBgColor = prevColor;
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor = prevBoolValue;
				// Commits with the indicator on, the length fill on, and the previewed color.
				BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null,
					CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
					CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
					CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
					CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
					true,
					true, newColor,
					CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
					CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
			};
		});

		EventDelegate.Add (m_Button_Length_Border_CheckBox.onClick, delegate () {
			// Toggles the length border flag with the indicator forced on, leaving color and
			// thickness as stored.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				true,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				!CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Same picker flow for the length border color and flag.
		EventDelegate.Add(m_Button_Length_Border_Tile.onClick, delegate ()
		{
			prevBoolValue = CurrentStyleData.IsPartSizeGuideUseLengthBorder;
			Color prevColor = CurrentStyleData.PartSizeGuideLengthBorderColor;

			Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate (m_Button_Length_Border_Tile.GetComponent<UIWidget> (), CurrentStyleData.PartSizeGuideLengthBorderColor);
			colorPicker.onColorChange = delegate (Color newColor) {
				CurrentStyleData.PartSizeGuideLengthBorderColor = newColor;
				CurrentStyleData.IsPartSizeGuideUseLengthBorder = true;
			};
			// Restores the length border color and flag, then commits the previewed color with the
			// border and indicator both on.
			colorPicker.onClose = delegate () {
				Color newColor = CurrentStyleData.PartSizeGuideLengthBorderColor;
				CurrentStyleData.PartSizeGuideLengthBorderColor = prevColor;
				CurrentStyleData.IsPartSizeGuideUseLengthBorder = prevBoolValue;
				BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
					CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
					CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
					CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
					CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
					true,
					CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
					true, newColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
					CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
			};
		});

		// Integer item text becomes the length border thickness, and both the border flag and the
		// indicator are forced on.
		m_PopUpRoot_Length_Border.onSelectMenuItem += delegate (SBMenuItem item) {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				true,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				true, CurrentStyleData.PartSizeGuideLengthBorderColor, int.Parse (item.OriginalText),
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		};

		// Strips the px suffix that initComponent appends. Text that still fails to parse keeps
		// the last valid thickness.
		EventDelegate.Add(m_Input_Length_Border.onChange, delegate () {
			try {
				CurrentStyleData.PartSizeGuideLengthBorderThickness = int.Parse (m_Input_Length_Border.value.Replace ("px", ""));
			} catch {}

			// Turns the length border on at every change, so the preview shows a border while the
			// user types.
			CurrentStyleData.IsPartSizeGuideUseLengthBorder = true;
		});

		// Saves the flag and thickness, because onChange alters both.
		EventDelegate.Add(m_Input_Length_Border.onSelected, delegate () {
			prevBoolValue = CurrentStyleData.IsPartSizeGuideUseLengthBorder;
			prevIntValue = CurrentStyleData.PartSizeGuideLengthBorderThickness;
		});

		// Restores both values from the focus snapshot and commits the typed thickness with the
		// length border and the indicator on.
		EventDelegate.Add(m_Input_Length_Border.onDeselected, delegate () {
			int newValue = CurrentStyleData.PartSizeGuideLengthBorderThickness;

			CurrentStyleData.PartSizeGuideLengthBorderThickness = prevIntValue;
			CurrentStyleData.IsPartSizeGuideUseLengthBorder = prevBoolValue;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				true,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				true, CurrentStyleData.PartSizeGuideLengthBorderColor, newValue,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Typography //
		m_PopUpRoot_Length_Typeface.onSelectMenuItem += delegate (SBMenuItem item) {
			// Item text becomes the length font family unchanged, with the indicator forced on.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				true,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				item.OriginalText, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		};

		m_PopUpRoot_Length_Weight.onSelectMenuItem += delegate (SBMenuItem item) {
			// Item text must name a UnityEngine.FontStyle value, or System.Enum.Parse throws and
			// nothing is committed.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				true,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, (FontStyle)System.Enum.Parse (typeof(FontStyle), item.OriginalText), CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		};

		m_PopUpRoot_Length_Size.onSelectMenuItem += delegate (SBMenuItem item) {
			// Integer item text becomes the length font size, and non-numeric text makes int.Parse
			// throw.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				true,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, int.Parse (item.OriginalText), CurrentStyleData.PartSizeGuideLengthFontColor, true);
		};

		// Text that fails to parse keeps the previous length font size during preview.
		EventDelegate.Add(m_Input_Length_Size.onChange, delegate () {
			try {
				CurrentStyleData.PartSizeGuideLengthFontSize = int.Parse (m_Input_Length_Size.value);
			} catch {}
		});

		EventDelegate.Add(m_Input_Length_Size.onSelected, delegate () {
			prevIntValue = CurrentStyleData.PartSizeGuideLengthFontSize;
		});

		// Restores the size saved at focus and commits the previewed one with the indicator on.
		EventDelegate.Add(m_Input_Length_Size.onDeselected, delegate () {
			int newValue = CurrentStyleData.PartSizeGuideLengthFontSize;

			CurrentStyleData.PartSizeGuideLengthFontSize = prevIntValue;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
				CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
				CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
				CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
				CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
				true,
				CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
				CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
				CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, newValue, CurrentStyleData.PartSizeGuideLengthFontColor, true);
		});

		// Same picker flow as the guide font color, for the length font color. The commit also
		// forces the indicator on.
		EventDelegate.Add (m_Button_Length.onClick, delegate () {
			Color prevColor = CurrentStyleData.PartSizeGuideLengthFontColor;

			Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate (m_Button_Length.GetComponent<UIWidget> (), CurrentStyleData.PartSizeGuideLengthFontColor);
			colorPicker.onColorChange = delegate (Color newColor) {
				CurrentStyleData.PartSizeGuideLengthFontColor = newColor;
			};
			// Runs on every close, so opening and closing without a pick still commits the stored
			// color and turns the indicator on.
			colorPicker.onClose = delegate () {
				Color newColor = CurrentStyleData.PartSizeGuideLengthFontColor;
				CurrentStyleData.PartSizeGuideLengthFontColor = prevColor;
				BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide (CurrentStyleData, null, 
					CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
					CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness,CurrentStyleData.PartSizeGuideBorderRadius,
					CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor, 
					CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
					true,
					CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor, 
					CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
					CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, newColor, true);
			};
		});
	}

	/// <summary>
	/// Copies the style data into the controls. Text inputs with focus are skipped so a refresh
	/// during typing does not overwrite the text being entered, while checkboxes, sprites, popup
	/// labels and the tab are always set.
	/// </summary>
	void initComponent () 
	{
		// Colors //
		m_Button_Colors_Fill_CheckBox.IsChecked = CurrentStyleData.IsPartSizeGuideUseBgColor;
		// The tile shows the stored color even when the fill flag is off.
		m_Sprite_Colors_Fill_Tile.color = CurrentStyleData.m_PartSizeGuideBgColor;

		m_Button_Colors_Border_CheckBox.IsChecked = CurrentStyleData.IsPartSizeGuideUseBorder;
		// Example: a stored thickness of 3 is shown as 3px.
		if (!m_Input_Colors_Border.isSelected) {
			m_Input_Colors_Border.Set (CurrentStyleData.PartSizeGuideBorderThickness + "px", false);
		}
		m_Sprite_Colors_Border_Tile.color = CurrentStyleData.m_PartSizeGuideBorderColor;

		// The radius is shown as a bare integer with no suffix, which the radius onChange handler
		// parses directly.
		if (!m_Input_Colors_Border_Radius.isSelected) {
			m_Input_Colors_Border_Radius.Set (CurrentStyleData.PartSizeGuideBorderRadius + "", false);
		}

		// Typography //
		m_PopUpRoot_Typeface.valueLabel.text = CurrentStyleData.PartSizeGuideFontFamily;
		// The label shows the FontStyle name, the same form the weight items must use.
		m_PopUpRoot_Weight.valueLabel.text = CurrentStyleData.PartSizeGuideFontStyle.ToString ();
		// Skipped while focused, like the other inputs, so a refresh does not replace the size
		// being typed.
		if (!m_Input_Size.isSelected) {
			m_Input_Size.Set (CurrentStyleData.PartSizeGuideFontSize + "", false);
		}
		// This sprite takes the color from the property, not from a field.
		m_Sprite_Color.color = CurrentStyleData.PartSizeGuideFontColor;

		// Spacing //
		if (!m_Input_PaddingLeft.isSelected) {
			// Converts the stored millimeters into PaddingUnit for display. x is shown as left,
			// matching the left onChange handler.
			m_Input_PaddingLeft.Set (Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, 
				CurrentStyleData.PaddingUnit) + "", false);
		}

		if (!m_Input_PaddingRight.isSelected) {
			// y is shown as right.
			m_Input_PaddingRight.Set (Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, 
				CurrentStyleData.PaddingUnit) + "", false);
		}

		if (!m_Input_PaddingBottom.isSelected) {
			// z is shown as bottom.
			m_Input_PaddingBottom.Set (Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, 
				CurrentStyleData.PaddingUnit) + "", false);
		}

		if (!m_Input_PaddingTop.isSelected) {
			// w is shown as top.
			m_Input_PaddingTop.Set (Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, 
				CurrentStyleData.PaddingUnit) + "", false);
		}

		// The padding unit label shows the enum name, the same form its menu items are parsed
		// from.
		m_PopUpRoot_PaddingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString ();

		if (!m_Input_SpacingX.isSelected) {
			m_Input_SpacingX.Set (Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuideAssemblyMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, 
				CurrentStyleData.PaddingUnit) + "", false);
		}

		if (!m_Input_SpacingY.isSelected) {
			m_Input_SpacingY.Set (Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuideAssemblyMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, 
				CurrentStyleData.PaddingUnit) + "", false);
		}

		// Shows the same PaddingUnit, because both unit popups share it.
		m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString ();

		// Visible //
		if (CurrentStyleData.IsPartSizeGuideUseLengthIndicator) {
			// An indicator that is on selects tab 0, and one that is off selects tab 1, matching
			// the index == 0 test in onActived.
			m_TabControl_Visible.SetActiveTab (0, false);
		} else {
			m_TabControl_Visible.SetActiveTab (1, false);
		}

		// Length //
		m_Button_Length_Fill_CheckBox.IsChecked = CurrentStyleData.IsPartSizeGuideUseLengthBgColor;
		// Length fill checkbox and tile, filled the same way as the guide fill.
		m_Sprite_Length_Fill_Tile.color = CurrentStyleData.m_PartSizeGuideLengthBgColor;

		m_Button_Length_Border_CheckBox.IsChecked = CurrentStyleData.IsPartSizeGuideUseLengthBorder;
		// The length border thickness also uses the px suffix, which its onChange handler strips.
		if (!m_Input_Length_Border.isSelected) {
			m_Input_Length_Border.Set (CurrentStyleData.PartSizeGuideLengthBorderThickness + "px", false);
		}
		m_Sprite_Length_Border_Tile.color = CurrentStyleData.m_PartSizeGuideLengthBorderColor;

		// Typography //
		m_PopUpRoot_Length_Typeface.valueLabel.text = CurrentStyleData.PartSizeGuideLengthFontFamily;
		// The length weight label shows the FontStyle name, matching the length weight items.
		m_PopUpRoot_Length_Weight.valueLabel.text = CurrentStyleData.PartSizeGuideLengthFontStyle.ToString ();
		if (!m_Input_Length_Size.isSelected) {
			m_Input_Length_Size.Set (CurrentStyleData.PartSizeGuideLengthFontSize + "", false);
		}
		// Shows the length font color from the property.
		m_Sprite_Length.color = CurrentStyleData.PartSizeGuideLengthFontColor;
	}

	/// <summary>
	/// Redisplays padding and spacing in the current PaddingUnit after either unit popup commits,
	/// and updates both unit labels. Unlike initComponent, it writes every padding and spacing
	/// input even when one has focus.
	/// </summary>
	void OnChangeUnit ()
	{
		// Each side is converted from millimeters into the display unit. The stored vector is only
		// read here, never written.
		float x = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, 
			CurrentStyleData.PaddingUnit);
		float y = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, 
			CurrentStyleData.PaddingUnit);
		float z = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, 
			CurrentStyleData.PaddingUnit);
		float w = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, 
			CurrentStyleData.PaddingUnit);
		// Written in the order left, right, bottom, top, which is x, y, z, w of the stored vector.
		m_Input_PaddingLeft.Set (x + "", false);
		m_Input_PaddingRight.Set (y + "", false);
		m_Input_PaddingBottom.Set (z + "", false);
		m_Input_PaddingTop.Set (w + "", false);

		m_PopUpRoot_PaddingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString ();

		// Spacing is converted the same way as padding and uses the same unit.
		float spacingX = Ins_StyleHelper.LengthUnit.ConvertUnits (CurrentStyleData.PartSizeGuideAssemblyMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, 
			CurrentStyleData.PaddingUnit);
		float spacingY = Ins_StyleHelper.LengthUnit.ConvertUnits (CurrentStyleData.PartSizeGuideAssemblyMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, 
			CurrentStyleData.PaddingUnit);
		m_Input_SpacingX.Set (spacingX + "", false);
		m_Input_SpacingY.Set (spacingY + "", false);

		// Both unit labels are set to the one shared PaddingUnit.
		m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString ();
	}
}
