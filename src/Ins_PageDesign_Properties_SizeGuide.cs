/*
 * Shows and edits the size guide style of the size guide item that the page view has selected.
 * Start resolves the selection, fills every control from the item in initComponent, and then
 * attaches the handlers. Later selection changes, item data or style events, and global style
 * events all lead back to initComponent. Edits go through
 * BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide, which receives the item's
 * full set of values with the edited value swapped in. Text inputs and colour pickers write into
 * the item for a live preview, then restore a snapshot before that call; the prev fields carry the
 * snapshot from an input's focus event to its blur event.
 */
using UnityEngine;

/// <summary>
/// The public fields are serialized widget references assigned in the Unity Inspector. Apart from
/// the current item reference and the edit snapshots, the class holds no style values of its own.
/// The item object is the only state that every handler reads and writes, and the controls are
/// refreshed only by copying back out of it in initComponent or OnChangeUnit.
/// </summary>
public class Ins_PageDesign_Properties_SizeGuide : MonoBehaviour {
	/// <summary>
	/// Laid out again by Reposition each time a new item is shown, before m_ScrollView is reset, so
	/// the scroll view measures the arranged controls rather than the old arrangement.
	/// </summary>
	public UIFlow m_Flow;
	/// <summary>
	/// Reset to its start position after every layout pass in Reposition, so the scroll offset is
	/// set against the newly arranged content.
	/// </summary>
	public UIScrollView m_ScrollView;
	/// <summary>
	/// Enabled exactly when the item does not follow the global style. Its click sends the item's
	/// current values with the second wrapper argument set to true, which no other call in this
	/// panel does.
	/// </summary>
	public SBButton m_Button_Revert;
	/// <summary>
	/// Enabled under the same rule as the revert button. Its click copies the item's current values
	/// into the project style data through Ins_PageDesign_Style_PartSizeGuide instead of the
	/// per-item wrapper method.
	/// </summary>
	public SBButton m_Button_UpdateGlobal;
	/// <summary>
	/// Check state mirrors IsPartSizeGuideUseBackground and is written only by initComponent; the
	/// click handler sends the inverted flag read from the item and never reads the checkbox
	/// itself.
	/// </summary>
	public SBButton m_Button_Colors_Fill_CheckBox;
	/// <summary>
	/// Opens a colour picker for the main fill colour, anchored on this button's UIWidget. Opening
	/// it already turns the fill flag on in the item for the preview, and the flag is restored when
	/// the dialog closes.
	/// </summary>
	public SBButton m_Button_Colors_Fill_Tile;
	/// <summary>
	/// Tinted with PartSizeGuideBgColor by initComponent, so it shows the stored colour, not the
	/// colour being picked in an open dialog.
	/// </summary>
	public UISprite m_Sprite_Colors_Fill_Tile;
	public SBButton m_Button_Colors_Border_CheckBox;
	public SBButton m_Button_Colors_Border_Tile;
	public UISprite m_Sprite_Colors_Border_Tile;
	/// <summary>
	/// Preset border thicknesses. The handler calls int.Parse on each chosen item's OriginalText
	/// without a guard, so every entry must be a plain integer string, and any choice also turns
	/// the border on.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Colors_Border;
	/// <summary>
	/// Free-text thickness field. initComponent writes the value followed by "px", e.g. 2 is shown
	/// as "2px", and the handlers remove that suffix before parsing.
	/// </summary>
	public UIInput m_Input_Colors_Border;
	/// <summary>
	/// Preset radius values. OriginalText must parse as an int. Unlike the thickness list, choosing
	/// a radius sends IsPartSizeGuideUseBorder as stored rather than forcing it on.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
	/// <summary>
	/// Radius is shown as a bare number with no "px" suffix, so its onChange handler parses the
	/// text directly without removing anything first.
	/// </summary>
	public UIInput m_Input_Border_Radius;
	/// <summary>
	/// Only the valueLabel text is written, from PartSizeGuideFontFamily; a chosen item's
	/// OriginalText is passed on as the family name unchanged.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Typeface;
	/// <summary>
	/// Label shows FontStyle.ToString(), and a choice is turned back into a FontStyle with
	/// Enum.Parse, so entries must be exact member names such as Bold or Italic.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Weight;
	public SBPopupListRoot m_PopUpRoot_Size;
	/// <summary>
	/// Main font size text, written from PartSizeGuideFontSize only while the field does not have
	/// focus.
	/// </summary>
	public UIInput m_Input_Size;
	/// <summary>
	/// Opens a colour picker for the main text colour. There is no on/off flag for text colour, so
	/// only the colour and the global flag are snapshotted.
	/// </summary>
	public SBButton m_Button_Color;
	/// <summary>
	/// Tinted with PartSizeGuideFontColor by initComponent.
	/// </summary>
	public UISprite m_Sprite_Color;
	/// <summary>
	/// Left, right, bottom and top padding map to the x, y, z and w components of
	/// PartSizeGuidePaddingInMili. The vector is stored in millimetres and each field shows it
	/// converted into the item's PaddingUnit.
	/// </summary>
	public UIInput m_Input_PaddingLeft;
	public UIInput m_Input_PaddingRight;
	public UIInput m_Input_PaddingBottom;
	public UIInput m_Input_PaddingTop;
	/// <summary>
	/// Padding unit list. Its label and the spacing unit label both show the single PaddingUnit
	/// value, so padding and spacing always share one display unit.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Unit;
	/// <summary>
	/// Spacing fields map to x and y of PartSizeGuideAssemblyMarginInMili, stored in millimetres
	/// and displayed in PaddingUnit, the same unit as padding.
	/// </summary>
	public UIInput m_Input_SpacingX;
	public UIInput m_Input_SpacingY;
	/// <summary>
	/// Choosing here changes the same PaddingUnit as m_PopUpRoot_Unit and refreshes both the
	/// padding and spacing groups through OnChangeUnit.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_SpacingUnit;
	/// <summary>
	/// Two tabs for the length indicator. initComponent selects tab 0 when
	/// IsPartSizeGuideUseLengthIndicator is true and tab 1 otherwise, and the onActived handler
	/// sends index == 0 as that flag.
	/// </summary>
	public SBTabControl m_TabControl_Visible;
	public SBButton m_Button_Visible_On;
	public SBButton m_Button_Visible_Off;
	/// <summary>
	/// Length indicator counterparts of the main fill, border, typeface, weight, size and colour
	/// controls. Every wrapper call made from their handlers sends true for
	/// IsPartSizeGuideUseLengthIndicator.
	/// </summary>
	public SBButton m_Button_Length_Fill_CheckBox;
	public SBButton m_Button_Length_Fill_Tile;
	public UISprite m_Sprite_Length_Fill_Tile;
	public SBButton m_Button_Length_Border_CheckBox;
	public SBButton m_Button_Length_Border_Tile;
	public UISprite m_Sprite_Length_Border_Tile;
	/// <summary>
	/// Thickness presets for the length indicator border. As with the main list, a choice forces
	/// that border on and needs integer item texts.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Length_Border;
	/// <summary>
	/// Uses the same "px" display and the same parsing rule as m_Input_Colors_Border, including the
	/// fallback to 0 for text that is not an integer.
	/// </summary>
	public UIInput m_Input_Length_Border;
	/// <summary>
	/// Label shows PartSizeGuideLengthFontFamily; a choice passes its OriginalText on as the length
	/// font family.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Length_Typeface;
	/// <summary>
	/// Entries must be FontStyle member names, because the choice is parsed with Enum.Parse before
	/// the wrapper call.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Length_Weight;
	/// <summary>
	/// Preset length font sizes; entries must parse as int.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Length_Size;
	public UIInput m_Input_Length_Size;
	/// <summary>
	/// Opens a colour picker for the length text colour, using the same snapshot and restore flow
	/// as the main text colour button.
	/// </summary>
	public SBButton m_Button_Length;
	public UISprite m_Sprite_Length;

	/// <summary>
	/// The selected item whose values the panel displays and edits, and whose onDataChanged and
	/// onStyleChanged events are subscribed while it is held. Only
	/// HandleOnChangedSelectingComponent assigns it. initComponent returns early while it is null,
	/// but the control handlers dereference it directly, so they rely on an item having been
	/// selected before any control is used.
	/// </summary>
	private Ins_SizeGuideItemData CurrentSizeGuideItemData {get;set;}

	/// <summary>
	/// Focus snapshot of IsPartSizeGuideUseGlobalStyle, written by every text input's onSelected
	/// and restored by that input's onDeselected. The colour handlers declare a local of the same
	/// name that hides this field, so their dialog closures keep their own copy and never overwrite
	/// this one.
	/// </summary>
	bool prevUseGlobal;
	/// <summary>
	/// Border flag snapshot shared by both thickness inputs: m_Input_Colors_Border stores
	/// IsPartSizeGuideUseBorder here and m_Input_Length_Border stores
	/// IsPartSizeGuideUseLengthBorder. Each onSelected overwrites it, so it holds only the value
	/// for the input that gained focus last.
	/// </summary>
	bool prevUseBorder;
	/// <summary>
	/// Thickness snapshot shared by the main and length thickness inputs in the same way as
	/// prevUseBorder: written on focus and read back on that input's blur.
	/// </summary>
	int prevBorderThickness;
	/// <summary>
	/// Radius held by the item when the radius input gained focus; put back on blur before the
	/// typed radius is sent.
	/// </summary>
	int prevBorderRadius;
	float prevScale;
	/// <summary>
	/// Font size snapshot shared by the main and length size inputs; each input's onSelected stores
	/// its own size here and its onDeselected restores it.
	/// </summary>
	int prevFontSize;
	/// <summary>
	/// Whole padding vector captured when any of the four padding inputs gains focus, so a blur
	/// restores all four components. Example: snapshot (1, 1, 2, 2), typing 5 in left gives a live
	/// (5, 1, 2, 2), the item is put back to (1, 1, 2, 2), and the wrapper receives (5, 1, 2, 2).
	/// </summary>
	Vector4 prevPadding;
	/// <summary>
	/// Whole spacing vector captured when either spacing input gains focus. It is restored on blur,
	/// and the live vector is sent in the same way as padding.
	/// </summary>
	Vector2 prevAssemblyMargin;

	// Use this for initialization
	void Start () {
		// Resolving the selection first sets CurrentSizeGuideItemData, so the initComponent call
		// that follows has data to show. When a new item is assigned, this call already runs
		// initComponent and Reposition itself; without a size guide selection the reference stays
		// null and initComponent does nothing.
		HandleOnChangedSelectingComponent();

		// Fills the controls from the data. When the call above has just assigned an item, this
		// repeats the same copy, which only writes widget values.
		initComponent();
		// Attaches all handlers, including the page view selection event, so later selection
		// changes arrive through that event rather than through the direct call above.
		initEventHandler();

		// Final layout pass after the controls hold their values, so the flow and scroll view
		// measure the filled panel.
		Reposition();
	}
	
	/// <summary>
	/// Detaches from events owned by other objects: the two static style events, the static page
	/// view selection event, and the held item's data and style events. Without this those sources
	/// would keep invoking initComponent or HandleOnChangedSelectingComponent on a destroyed panel.
	/// Handlers attached to the panel's own widgets are not removed here.
	/// </summary>
	void OnDestroy() {
		// Removal finds the entry because initComponent was added as a method group; an anonymous
		// lambda could not be matched here.
		EventDelegate.Remove(Ins_StyleData.onChangedPartSizeGuide, initComponent);
		EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, initComponent);

		// Pairs with the += in initEventHandler, so the static page view event no longer holds a
		// reference to this panel.
		Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleOnChangedSelectingComponent;
		// Null when no size guide item was ever assigned, in which case there are no item
		// subscriptions to undo.
		if (CurrentSizeGuideItemData != null) {
			CurrentSizeGuideItemData.onDataChanged -= initComponent;
			CurrentSizeGuideItemData.onStyleChanged -= initComponent;
		}
	}

	/// <summary>
	/// Runs the flow layout first and only then resets the scroll view, so the reset uses the
	/// content bounds from the new layout. Reversing the two would reset against the old
	/// arrangement.
	/// </summary>
	private void Reposition() {
		m_Flow.Reposition();
		m_ScrollView.ResetPosition();
	}

	/// <summary>
	/// Copies every displayed value of the current item into the controls and never writes to the
	/// item. It is the common refresh target for the item's data and style events, the global style
	/// events and selection changes, so it can run many times in a row. Each text input is skipped
	/// while it has focus, so a refresh triggered during a live edit does not replace the text
	/// being typed.
	/// </summary>
	private void initComponent() {
		// Nothing is shown until a size guide item has been selected; the widgets keep whatever
		// they last displayed.
		if (CurrentSizeGuideItemData == null)
			return;

		// Both buttons are enabled exactly when the item has its own style:
		// IsPartSizeGuideUseGlobalStyle false enables both, and true disables both.
		if (!CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle) {
			m_Button_Revert.isEnabled = true;
			m_Button_UpdateGlobal.isEnabled = true;
		}
		else {
			m_Button_Revert.isEnabled = false;
			m_Button_UpdateGlobal.isEnabled = false;
		}

		// Checkbox states and swatch colours are written whether or not anything has focus,
		// because they have no typed text to protect.
		m_Button_Colors_Fill_CheckBox.IsChecked = CurrentSizeGuideItemData.IsPartSizeGuideUseBackground;
		m_Sprite_Colors_Fill_Tile.color = CurrentSizeGuideItemData.PartSizeGuideBgColor;

		m_Button_Colors_Border_CheckBox.IsChecked = CurrentSizeGuideItemData.IsPartSizeGuideUseBorder;
		// Skipped while focused. The "px" suffix written here is what the onChange handler removes
		// again, e.g. thickness 2 is shown as "2px" and parsed back as 2.
		if (!m_Input_Colors_Border.isSelected)
			m_Input_Colors_Border.Set(CurrentSizeGuideItemData.PartSizeGuideBorderThickness + "px", false);
		m_Sprite_Colors_Border_Tile.color = CurrentSizeGuideItemData.PartSizeGuideBorderColor;

		// Shown as the bare number, e.g. radius 4 becomes "4"; concatenating with an empty string
		// turns the int into text.
		if (!m_Input_Border_Radius.isSelected)
			m_Input_Border_Radius.Set(CurrentSizeGuideItemData.PartSizeGuideBorderRadius + "", false);

		// Popup labels only show text and are not checked against the entries in their lists.
		m_PopUpRoot_Typeface.valueLabel.text = CurrentSizeGuideItemData.PartSizeGuideFontFamily;
		// FontStyle.ToString() gives the member name, the same form the weight handler later reads
		// back with Enum.Parse.
		m_PopUpRoot_Weight.valueLabel.text = CurrentSizeGuideItemData.PartSizeGuideFontStyle.ToString();
		// Font size follows the same focus rule as the other text inputs and is shown as a bare
		// integer.
		if (!m_Input_Size.isSelected)
			m_Input_Size.Set(CurrentSizeGuideItemData.PartSizeGuideFontSize + "", false);
		m_Sprite_Color.color = CurrentSizeGuideItemData.PartSizeGuideFontColor;

		// Stored padding is in millimetres and is converted into the item's PaddingUnit for
		// display. Display conversions here pass 3 as the last ConvertUnits argument, whereas the
		// input handlers convert typed values back with -1. The x component is the left padding.
		if (!m_Input_PaddingLeft.isSelected)
			m_Input_PaddingLeft.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentSizeGuideItemData.PaddingUnit, 3).ToString(), false);
		// The y component is the right padding.
		if (!m_Input_PaddingRight.isSelected)
			m_Input_PaddingRight.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentSizeGuideItemData.PaddingUnit, 3).ToString(), false);
		// The z component is the bottom padding.
		if (!m_Input_PaddingBottom.isSelected)
			m_Input_PaddingBottom.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentSizeGuideItemData.PaddingUnit, 3).ToString(), false);
		// The w component is the top padding, so the vector order is left, right, bottom, top.
		if (!m_Input_PaddingTop.isSelected)
			m_Input_PaddingTop.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentSizeGuideItemData.PaddingUnit, 3).ToString(), false);

		// The padding unit label and the spacing unit label set below both show PaddingUnit.
		m_PopUpRoot_Unit.valueLabel.text = CurrentSizeGuideItemData.PaddingUnit.ToString();

		// Spacing is also stored in millimetres and shown in PaddingUnit, since the item carries
		// no separate spacing unit. The x component is horizontal spacing.
		if (!m_Input_SpacingX.isSelected)
			m_Input_SpacingX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentSizeGuideItemData.PaddingUnit, 3).ToString(), false);
		if (!m_Input_SpacingY.isSelected)
			m_Input_SpacingY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentSizeGuideItemData.PaddingUnit, 3).ToString(), false);

		// Same value as the padding unit label, written to the second unit list.
		m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentSizeGuideItemData.PaddingUnit.ToString();

		// Tab 0 is selected when the length indicator is on and tab 1 when it is off; the
		// onActived handler maps the index back with index == 0.
		m_TabControl_Visible.SetActiveTab(CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator ? 0 : 1, false);

		// Length indicator controls are refreshed whether or not the indicator is on.
		m_Button_Length_Fill_CheckBox.IsChecked = CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground;
		m_Sprite_Length_Fill_Tile.color = CurrentSizeGuideItemData.PartSizeGuideLengthBgColor;

		m_Button_Length_Border_CheckBox.IsChecked = CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder;
		// Length border thickness uses the same "px" display as the main border, e.g. 1 shows as
		// "1px".
		if (!m_Input_Length_Border.isSelected)
			m_Input_Length_Border.Set(CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness + "px", false);
		m_Sprite_Length_Border_Tile.color = CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor;

		// Length typeface and weight labels follow the same rules as the main typeface and weight
		// labels above.
		m_PopUpRoot_Length_Typeface.valueLabel.text = CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily;
		m_PopUpRoot_Length_Weight.valueLabel.text = CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle.ToString();
		// Length font size follows the focus rule and is shown as a bare integer.
		if (!m_Input_Length_Size.isSelected)
			m_Input_Length_Size.Set(CurrentSizeGuideItemData.PartSizeGuideLengthFontSize + "", false);
		m_Sprite_Length.color = CurrentSizeGuideItemData.PartSizeGuideLengthFontColor;
	}

	/// <summary>
	/// Attaches every control handler. Nearly all of them build the full argument list for
	/// Ins_PageDesign_StepItem_ChangePartSizeGuide from the current item and replace only the value
	/// their control edits, so a new item setting has to be added to every call at the same
	/// position. The += subscriptions would be added twice if this ran a second time, and each edit
	/// would then be sent twice.
	/// </summary>
	private void initEventHandler() {
		// Subscribed here, after Start has already resolved the first selection by calling the
		// handler directly.
		Ins_PageDesign_PageView.onChangedSelectingComponent += HandleOnChangedSelectingComponent;

		// Sends the item's current values unchanged with the second argument set to true. This is
		// the only call in the panel that passes true there, so any revert behaviour comes from
		// the wrapper acting on that flag.
		EventDelegate.Add(m_Button_Revert.onClick, () => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                          CurrentSizeGuideItemData,
				                                                          true,
				                                                          CurrentSizeGuideItemData.ContentRect,
				                                                          CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                          CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                          CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                          CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                          CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                          CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                          CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                          CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                          CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                          CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                          CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                          CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                          CurrentSizeGuideItemData.PaddingUnit,
				                                                          CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                          CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                          CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                          true);
		});
		// Copies this item's current values into Ins_InsData.Current.StyleData through a separate
		// wrapper method. Unlike the item calls, it passes no ContentRect and no second-position
		// flag. No control is refreshed here directly; refreshes come only through the events that
		// call initComponent.
		EventDelegate.Add(m_Button_UpdateGlobal.onClick, () => {
			BelleMexWrapper.Instance.Ins_PageDesign_Style_PartSizeGuide(
				                                    Ins_InsData.Current.StyleData,
				                                    CurrentSizeGuideItemData,
				                                    CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                    CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                    CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                    CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                    CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                    CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                    CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                    CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                    CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                    CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                    CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                    CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                    CurrentSizeGuideItemData.PaddingUnit,
				                                    CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                    CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                    CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                    CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                    CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                    CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                    CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                    CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                    CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                    CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                    true);
		});

		// Changes to the global size guide style or to the padding unit rerun initComponent for
		// the current item. These are the two registrations that OnDestroy removes.
		EventDelegate.Add(Ins_StyleData.onChangedPartSizeGuide, initComponent);
		EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, initComponent);

		// Sends the inverted fill flag computed from the item, so the checkbox's own toggled state
		// is never read. IsChecked is written only by initComponent, from whatever the item holds.
		EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, () => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				CurrentSizeGuideItemData,
				false,
				CurrentSizeGuideItemData.ContentRect,
				!CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				CurrentSizeGuideItemData.PartSizeGuideBgColor,
				CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				CurrentSizeGuideItemData.PartSizeGuideFontSize,
				CurrentSizeGuideItemData.PartSizeGuideFontColor,
				CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				CurrentSizeGuideItemData.PaddingUnit,
				CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				true);
		});
		// Colour picker flow: the colour, fill flag and global flag are snapshotted in locals, the
		// fill is switched on for the preview, and onColorChange writes each pick straight into
		// the item. onClose restores the snapshot and then sends the last picked colour with the
		// fill forced on. Closing without picking still makes a call, with the original colour and
		// fill true.
		EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, () => {
			Color prevColor = CurrentSizeGuideItemData.PartSizeGuideBgColor;
			var prevUseBG = CurrentSizeGuideItemData.IsPartSizeGuideUseBackground;
			// This local hides the prevUseGlobal field, so text input focus snapshots and this
			// dialog's snapshot do not overwrite each other.
			var prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			// Turned on before the dialog opens, so the item reads as filled while a colour is
			// being chosen, even if it had no fill before.
			CurrentSizeGuideItemData.IsPartSizeGuideUseBackground = true;
			// The dialog starts at the stored colour, and the true argument is passed as in every
			// picker call in this panel.
			var dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), CurrentSizeGuideItemData.PartSizeGuideBgColor, true);
			// Live preview: each pick is written directly to the item with no wrapper call. The
			// fill flag is set again on every pick.
			dialog.onColorChange = (Color newColor) => {
				CurrentSizeGuideItemData.PartSizeGuideBgColor = newColor;
				CurrentSizeGuideItemData.IsPartSizeGuideUseBackground = true;
			};
			// Runs when the dialog closes. The picked colour must be read before the restore below
			// overwrites it.
			dialog.onClose = () => {
				var newColor = CurrentSizeGuideItemData.PartSizeGuideBgColor;

				// Restoring all three snapshot values returns the item to its state from before
				// the click, including the fill flag switched on above.
				CurrentSizeGuideItemData.PartSizeGuideBgColor = prevColor;
				CurrentSizeGuideItemData.IsPartSizeGuideUseBackground = prevUseBG;
				CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
				// Fill is sent as true whatever the snapshot held, e.g. an item without fill that
				// gets a new colour ends up with fill on and that colour.
				BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
					CurrentSizeGuideItemData,
					false,
					CurrentSizeGuideItemData.ContentRect,
					true,
					newColor,
					CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
					CurrentSizeGuideItemData.PartSizeGuideBorderColor,
					CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
					CurrentSizeGuideItemData.PartSizeGuideFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideFontSize,
					CurrentSizeGuideItemData.PartSizeGuideFontColor,
					CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
					CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
					CurrentSizeGuideItemData.PaddingUnit,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
					CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
					CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
					CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
					true);
			};
		});

		// Sends the inverted border flag computed from the item, in the same way as the fill
		// checkbox; thickness and radius are sent unchanged.
		EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, () => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				CurrentSizeGuideItemData,
				false,
				CurrentSizeGuideItemData.ContentRect,
				CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				CurrentSizeGuideItemData.PartSizeGuideBgColor,
				!CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				CurrentSizeGuideItemData.PartSizeGuideFontSize,
				CurrentSizeGuideItemData.PartSizeGuideFontColor,
				CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				CurrentSizeGuideItemData.PaddingUnit,
				CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				true);
		});
		// Same flow as the fill colour picker, applied to PartSizeGuideBorderColor and
		// IsPartSizeGuideUseBorder. The local prevUseBorder hides the field of the same name, so a
		// thickness input's focus snapshot is not disturbed.
		EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, () => {
			Color prevColor = CurrentSizeGuideItemData.PartSizeGuideBorderColor;
			var prevUseBorder = CurrentSizeGuideItemData.IsPartSizeGuideUseBorder;
			var prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			// Border is forced on during picking so the item shows a border while the dialog is
			// open.
			CurrentSizeGuideItemData.IsPartSizeGuideUseBorder = true;
			var dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), CurrentSizeGuideItemData.PartSizeGuideBorderColor, true);
			dialog.onColorChange = (Color newColor) => {
				CurrentSizeGuideItemData.PartSizeGuideBorderColor = newColor;
				CurrentSizeGuideItemData.IsPartSizeGuideUseBorder = true;
			};
			// Reads the last pick, restores colour, border flag and global flag, then sends the
			// pick with the border set to true.
			dialog.onClose = () => {
				var newColor = CurrentSizeGuideItemData.PartSizeGuideBorderColor;

				CurrentSizeGuideItemData.PartSizeGuideBorderColor = prevColor;
				CurrentSizeGuideItemData.IsPartSizeGuideUseBorder = prevUseBorder;
				CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
				BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
					CurrentSizeGuideItemData,
					false,
					CurrentSizeGuideItemData.ContentRect,
					CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
					CurrentSizeGuideItemData.PartSizeGuideBgColor,
					true,
					newColor,
					CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
					CurrentSizeGuideItemData.PartSizeGuideFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideFontSize,
					CurrentSizeGuideItemData.PartSizeGuideFontColor,
					CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
					CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
					CurrentSizeGuideItemData.PaddingUnit,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
					CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
					CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
					CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
					true);
			};
		});

		// A preset thickness always turns the border on, e.g. choosing 3 on an item without border
		// sends border true with thickness 3. int.Parse throws for text that is not an integer,
		// and in that case no wrapper call is made.
		m_PopUpRoot_Colors_Border.onSelectMenuItem += (SBMenuItem item) => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                          CurrentSizeGuideItemData,
				                                                          false,
				                                                          CurrentSizeGuideItemData.ContentRect,
				                                                          CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                          CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                          true,
				                                                          CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                          int.Parse(item.OriginalText),
				                                                          CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                          CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                          CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                          CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                          CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                          CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                          CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                          CurrentSizeGuideItemData.PaddingUnit,
				                                                          CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                          CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                          CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                          CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                          true);
		};

		// This only runs while the input has focus, so programmatic Set calls from initComponent
		// are ignored. The "px" suffix added for display is dropped; other text that is not an
		// integer becomes thickness 0. Typing also enables the border for the preview.
		EventDelegate.Add(m_Input_Colors_Border.onChange, () => {
			if (!m_Input_Colors_Border.isSelected) return;

			try {
				CurrentSizeGuideItemData.PartSizeGuideBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
			}
			catch {
				CurrentSizeGuideItemData.PartSizeGuideBorderThickness = 0;
			}

			CurrentSizeGuideItemData.IsPartSizeGuideUseBorder = true;
		});
		// Focus start for the main thickness input. It snapshots every value the live onChange may
		// change, including the border flag, because typing turns the border on.
		EventDelegate.Add(m_Input_Colors_Border.onSelected, () => {
			prevUseBorder = CurrentSizeGuideItemData.IsPartSizeGuideUseBorder;
			prevBorderThickness = CurrentSizeGuideItemData.PartSizeGuideBorderThickness;
			prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
		});
		// On blur, the typed thickness is read, the item is put back to its focus-time state, and
		// the wrapper receives the typed value with the border on. Example: focus at thickness 1
		// without border, type "4px"; the live state is 4 with border, it is restored to 1
		// without, and then sent as 4 with border true. Text that failed to parse is sent as 0.
		EventDelegate.Add(m_Input_Colors_Border.onDeselected, () => {
			var newThickness = CurrentSizeGuideItemData.PartSizeGuideBorderThickness;
			CurrentSizeGuideItemData.PartSizeGuideBorderThickness = prevBorderThickness;
			CurrentSizeGuideItemData.IsPartSizeGuideUseBorder = prevUseBorder;
			CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      true,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      newThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
					CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});

		// Sends the preset radius and leaves the border flag as stored. int.Parse requires integer
		// item texts and throws before the call otherwise.
		m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += (SBMenuItem item) => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      int.Parse(item.OriginalText),
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		};
		// Live radius edit, gated on focus. Text that int.Parse rejects, such as an empty field,
		// previews as radius 0 rather than keeping the last value, unlike the font size inputs.
		EventDelegate.Add(m_Input_Border_Radius.onChange, () => {
			if (!m_Input_Border_Radius.isSelected) return;

			try {
				CurrentSizeGuideItemData.PartSizeGuideBorderRadius = int.Parse(m_Input_Border_Radius.value);
			} catch {
				CurrentSizeGuideItemData.PartSizeGuideBorderRadius = 0;
			}
		});
		// Only the radius and the global flag are snapshotted, because typing a radius changes
		// nothing else in the item.
		EventDelegate.Add(m_Input_Border_Radius.onSelected, () => {
			prevBorderRadius = CurrentSizeGuideItemData.PartSizeGuideBorderRadius;
			prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
		});
		// On blur, restores radius and global flag, then sends the typed radius. Example: from 4,
		// typing 10 and blurring sends 10, while the item still holds 4 at the time of the call.
		EventDelegate.Add(m_Input_Border_Radius.onDeselected, () => {
			var newRadius = CurrentSizeGuideItemData.PartSizeGuideBorderRadius;
			CurrentSizeGuideItemData.PartSizeGuideBorderRadius = prevBorderRadius;
			CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      newRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});

		// Passes the chosen entry's OriginalText as the main font family, with no check against
		// the fonts available.
		m_PopUpRoot_Typeface.onSelectMenuItem += (SBMenuItem item) => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      item.OriginalText,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		};
		// Enum.Parse with these two arguments is case-sensitive and throws ArgumentException for a
		// name that is not a FontStyle member, e.g. "Bold" parses and "bold" does not. A throw
		// here means no wrapper call is made.
		m_PopUpRoot_Weight.onSelectMenuItem += (SBMenuItem item) => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      (FontStyle) System.Enum.Parse(typeof(FontStyle), item.OriginalText),
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		};
		// Sends the preset size parsed with int.Parse in place of the main font size; all other
		// values come from the item.
		m_PopUpRoot_Size.onSelectMenuItem += (SBMenuItem item) => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      int.Parse(item.OriginalText),
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		};
		// Focus-gated live edit, as for thickness and radius. Unparsable text, such as an empty
		// field, leaves the last valid size, as in the global size guide style.
		EventDelegate.Add(m_Input_Size.onChange, () => {
			if (!m_Input_Size.isSelected) return;

			try {
				CurrentSizeGuideItemData.PartSizeGuideFontSize = int.Parse(m_Input_Size.value);
			} catch {}
		});
		// Snapshot for the main size input; prevFontSize is shared with the length size input, and
		// each focus overwrites it.
		EventDelegate.Add(m_Input_Size.onSelected, () => {
			prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			prevFontSize = CurrentSizeGuideItemData.PartSizeGuideFontSize;
		});
		// Example: focus at 12, type 1 then 18; the live values go 1 then 18, the blur restores 12
		// and sends 18. If the field was cleared, the last successfully parsed size is sent,
		// because the onChange handler ignores parse failures.
		EventDelegate.Add(m_Input_Size.onDeselected, () => {
			var newFontSize = CurrentSizeGuideItemData.PartSizeGuideFontSize;
			CurrentSizeGuideItemData.PartSizeGuideFontSize = prevFontSize;
			CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      newFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});
		// Text colour picker. With no on/off flag for text colour, only the colour and the global
		// flag are snapshotted, and onColorChange writes just the colour.
		EventDelegate.Add(m_Button_Color.onClick, () => {
			Color prevColor = CurrentSizeGuideItemData.PartSizeGuideFontColor;
			var prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			var dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), CurrentSizeGuideItemData.PartSizeGuideFontColor, true);
			dialog.onColorChange = (Color newColor) => {
				CurrentSizeGuideItemData.PartSizeGuideFontColor = newColor;
			};
			// Restores the global flag and colour, in that order, before the call; both are
			// written before the wrapper reads the item.
			dialog.onClose = () => {
				var newColor = CurrentSizeGuideItemData.PartSizeGuideFontColor;
				CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
				CurrentSizeGuideItemData.PartSizeGuideFontColor = prevColor;

				BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
					CurrentSizeGuideItemData,
					false,
					CurrentSizeGuideItemData.ContentRect,
					CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
					CurrentSizeGuideItemData.PartSizeGuideBgColor,
					CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
					CurrentSizeGuideItemData.PartSizeGuideBorderColor,
					CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
					CurrentSizeGuideItemData.PartSizeGuideFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideFontSize,
					newColor,
					CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
					CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
					CurrentSizeGuideItemData.PaddingUnit,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
					CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
					CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
					CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
					true);
			};
		});

		// No focus check here, unlike the integer inputs. Any text that float.Parse rejects,
		// including an empty field, becomes 0 before conversion, so clearing the field previews
		// zero left padding. float.Parse follows the current culture's number format. The typed
		// value is read in PaddingUnit, converted to millimetres, and replaces x only.
		EventDelegate.Add(m_Input_PaddingLeft.onChange, () => {
			float newVal = 0;
			try {
				newVal = float.Parse(m_Input_PaddingLeft.value);
			}
			catch {
			}

			newVal = Ins_StyleHelper.LengthUnit.ConvertUnits(newVal, CurrentSizeGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			// The other three components are copied from the current vector, so only the left
			// padding changes.
			CurrentSizeGuideItemData.PartSizeGuidePaddingInMili = new Vector4(newVal, CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.y, CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.z, CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.w);
		});
		// Snapshots the whole padding vector and the global flag; see the shared prevPadding
		// field.
		EventDelegate.Add(m_Input_PaddingLeft.onSelected, () => {
			prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			prevPadding = CurrentSizeGuideItemData.PartSizeGuidePaddingInMili;
		});
		// Sends the whole live vector, so only the component typed since focus differs from the
		// restored snapshot.
		EventDelegate.Add(m_Input_PaddingLeft.onDeselected, () => {
			Vector4 newPaddingInMil = CurrentSizeGuideItemData.PartSizeGuidePaddingInMili;
			CurrentSizeGuideItemData.PartSizeGuidePaddingInMili = prevPadding;
			CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      newPaddingInMil,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});
		// Same handling as left padding, but the parsed and converted value replaces y, the right
		// padding.
		EventDelegate.Add(m_Input_PaddingRight.onChange, () => {
			float newVal = 0;
			try {
				newVal = float.Parse(m_Input_PaddingRight.value);
			}
			catch {
			}

			newVal = Ins_StyleHelper.LengthUnit.ConvertUnits(newVal, CurrentSizeGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentSizeGuideItemData.PartSizeGuidePaddingInMili = new Vector4(CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.x, newVal, CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.z, CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.w);
		});
		// Same snapshot as the other padding inputs: the whole vector and the global flag.
		EventDelegate.Add(m_Input_PaddingRight.onSelected, () => {
			prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			prevPadding = CurrentSizeGuideItemData.PartSizeGuidePaddingInMili;
		});
		// Restores the snapshot and sends the live vector with the edited right padding.
		EventDelegate.Add(m_Input_PaddingRight.onDeselected, () => {
			Vector4 newPaddingInMil = CurrentSizeGuideItemData.PartSizeGuidePaddingInMili;
			CurrentSizeGuideItemData.PartSizeGuidePaddingInMili = prevPadding;
			CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      newPaddingInMil,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});
		// Same as left padding, writing z, the bottom padding.
		EventDelegate.Add(m_Input_PaddingBottom.onChange, () => {
			float newVal = 0;
			try {
				newVal = float.Parse(m_Input_PaddingBottom.value);
			}
			catch {
			}

			newVal = Ins_StyleHelper.LengthUnit.ConvertUnits(newVal, CurrentSizeGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentSizeGuideItemData.PartSizeGuidePaddingInMili = new Vector4(CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.x, CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.y, newVal, CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.w);
		});
		// Same shared padding snapshot as the other three padding inputs.
		EventDelegate.Add(m_Input_PaddingBottom.onSelected, () => {
			prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			prevPadding = CurrentSizeGuideItemData.PartSizeGuidePaddingInMili;
		});
		// Restores the snapshot and sends the live vector with the edited bottom padding.
		EventDelegate.Add(m_Input_PaddingBottom.onDeselected, () => {
			Vector4 newPaddingInMil = CurrentSizeGuideItemData.PartSizeGuidePaddingInMili;
			CurrentSizeGuideItemData.PartSizeGuidePaddingInMili = prevPadding;
			CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      newPaddingInMil,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});
		// Same as left padding, writing w, the top padding.
		EventDelegate.Add(m_Input_PaddingTop.onChange, () => {
			float newVal = 0;
			try {
				newVal = float.Parse(m_Input_PaddingTop.value);
			}
			catch {
			}

			newVal = Ins_StyleHelper.LengthUnit.ConvertUnits(newVal, CurrentSizeGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentSizeGuideItemData.PartSizeGuidePaddingInMili = new Vector4(CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.x, CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.y, CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.z, newVal);
		});
		// Same shared padding snapshot, captured when the top field gains focus.
		EventDelegate.Add(m_Input_PaddingTop.onSelected, () => {
			prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			prevPadding = CurrentSizeGuideItemData.PartSizeGuidePaddingInMili;
		});
		// Restores the snapshot and sends the live vector with the edited top padding.
		EventDelegate.Add(m_Input_PaddingTop.onDeselected, () => {
			Vector4 newPaddingInMil = CurrentSizeGuideItemData.PartSizeGuidePaddingInMili;
			CurrentSizeGuideItemData.PartSizeGuidePaddingInMili = prevPadding;
			CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      newPaddingInMil,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});

		// Sends the chosen unit and leaves the padding and spacing vectors, which are in
		// millimetres, exactly as stored; OnChangeUnit then rewrites the inputs in the new unit.
		// Item texts must be LengthUnitT member names for Enum.Parse, which throws otherwise.
		m_PopUpRoot_Unit.onSelectMenuItem += (SBMenuItem item) => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      (Ins_StyleHelper.LengthUnitT) System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);

			// Runs after the wrapper call and reads PaddingUnit back from the item, so the
			// refreshed text uses whatever unit the item holds at that moment.
			OnChangeUnit();
		};

		// Same parsing and conversion as padding: rejected text becomes 0, and the value is
		// converted from PaddingUnit to millimetres and replaces x of the spacing vector, keeping
		// y.
		EventDelegate.Add(m_Input_SpacingX.onChange, () => {
			float newVal = 0;
			try {
				newVal = float.Parse(m_Input_SpacingX.value);
			}
			catch {
			}

			newVal = Ins_StyleHelper.LengthUnit.ConvertUnits(newVal, CurrentSizeGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili = new Vector2(newVal, CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili.y);
		});
		// Snapshots both spacing components and the global flag when the horizontal spacing field
		// gains focus.
		EventDelegate.Add(m_Input_SpacingX.onSelected, () => {
			prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			prevAssemblyMargin = CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili;
		});
		// Restores the snapshot, then sends the live spacing vector, which differs from the
		// snapshot only in x.
		EventDelegate.Add(m_Input_SpacingX.onDeselected, () => {
			Vector2 newPartSizeGuideAssemblyMarginInMili = CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili;
			CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili = prevAssemblyMargin;
			CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      newPartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});
		// As for horizontal spacing, but the converted value replaces y and x is kept.
		EventDelegate.Add(m_Input_SpacingY.onChange, () => {
			float newVal = 0;
			try {
				newVal = float.Parse(m_Input_SpacingY.value);
			}
			catch {
			}

			newVal = Ins_StyleHelper.LengthUnit.ConvertUnits(newVal, CurrentSizeGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili = new Vector2(CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili.x, newVal);
		});
		// Same spacing snapshot, captured when the vertical field gains focus.
		EventDelegate.Add(m_Input_SpacingY.onSelected, () => {
			prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			prevAssemblyMargin = CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili;
		});
		// Restores the snapshot and sends the live spacing vector with the edited y.
		EventDelegate.Add(m_Input_SpacingY.onDeselected, () => {
			Vector2 newPartSizeGuideAssemblyMarginInMili = CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili;
			CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili = prevAssemblyMargin;
			CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      newPartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});

		// Makes the same call as the padding unit list, because both lists drive the single
		// PaddingUnit, then refreshes both input groups.
		m_PopUpRoot_SpacingUnit.onSelectMenuItem += (SBMenuItem item) => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      (Ins_StyleHelper.LengthUnitT) System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);

			OnChangeUnit();
		};

		// Tab index 0 sends true for the length indicator flag and any other index sends false;
		// every other value is the item's current state.
		m_TabControl_Visible.onActived += (int index) => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      index == 0,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		};
		EventDelegate.Add(m_Button_Visible_On.onClick, () => {
			m_TabControl_Visible.SetActiveTab(1, true);
		});
		EventDelegate.Add(m_Button_Visible_Off.onClick, () => {
			m_TabControl_Visible.SetActiveTab(0, true);
		});

		// Besides sending the inverted length fill flag, this also sends the length indicator flag
		// as true.
		EventDelegate.Add(m_Button_Length_Fill_CheckBox.onClick, () => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      true,
				                                                      !CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});
		// Same picker flow as the main fill, applied to the length fill colour and
		// IsPartSizeGuideUseLengthBackground, with local snapshots hiding the fields.
		EventDelegate.Add(m_Button_Length_Fill_Tile.onClick, () => {
			Color prevColor = CurrentSizeGuideItemData.PartSizeGuideLengthBgColor;
			var prevUseBG = CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground;
			var prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground = true;
			var dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Length_Fill_Tile.GetComponent<UIWidget>(), CurrentSizeGuideItemData.PartSizeGuideLengthBgColor, true);
			dialog.onColorChange = (Color newColor) => {
				CurrentSizeGuideItemData.PartSizeGuideLengthBgColor = newColor;
				CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground = true;
			};
			// After the restore, the call sends the length indicator on, the length fill on and
			// the last picked colour.
			dialog.onClose = () => {
				var newColor = CurrentSizeGuideItemData.PartSizeGuideLengthBgColor;

				CurrentSizeGuideItemData.PartSizeGuideLengthBgColor = prevColor;
				CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground = prevUseBG;
				CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
				BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
					CurrentSizeGuideItemData,
					false,
					CurrentSizeGuideItemData.ContentRect,
					CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
					CurrentSizeGuideItemData.PartSizeGuideBgColor,
					CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
					CurrentSizeGuideItemData.PartSizeGuideBorderColor,
					CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
					CurrentSizeGuideItemData.PartSizeGuideFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideFontSize,
					CurrentSizeGuideItemData.PartSizeGuideFontColor,
					CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
					CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
					CurrentSizeGuideItemData.PaddingUnit,
					true,
					true,
					newColor,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
					CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
					CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
					true);
			};
		});

		// Sends the inverted length border flag and turns the length indicator on; the length
		// border colour and thickness are sent unchanged.
		EventDelegate.Add(m_Button_Length_Border_CheckBox.onClick, () => {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      true,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      !CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});
		// Same picker flow as the main border colour, for the length border. The local
		// prevUseBorder again hides the field.
		EventDelegate.Add(m_Button_Length_Border_Tile.onClick, () => {
			Color prevColor = CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor;
			var prevUseBorder = CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder;
			var prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder = true;
			var dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Length_Border_Tile.GetComponent<UIWidget>(), CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor, true);
			dialog.onColorChange = (Color newColor) => {
				CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor = newColor;
				CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder = true;
			};
			// After the restore, sends the length indicator on, the length border on and the
			// picked colour.
			dialog.onClose = () => {
				var newColor = CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor;

				CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor = prevColor;
				CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder = prevUseBorder;
				CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
				BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
					CurrentSizeGuideItemData,
					false,
					CurrentSizeGuideItemData.ContentRect,
					CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
					CurrentSizeGuideItemData.PartSizeGuideBgColor,
					CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
					CurrentSizeGuideItemData.PartSizeGuideBorderColor,
					CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
					CurrentSizeGuideItemData.PartSizeGuideFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideFontSize,
					CurrentSizeGuideItemData.PartSizeGuideFontColor,
					CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
					CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
					CurrentSizeGuideItemData.PaddingUnit,
					true,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
					CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
					true,
					newColor,
					CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
					true);
			};
		});
		// Parses the preset before building the call, so a non-integer entry throws before any
		// wrapper call. It sends the length border on and the length indicator on.
		m_PopUpRoot_Length_Border.onSelectMenuItem += (SBMenuItem item) => {
			var newIntValue = int.Parse(item.OriginalText);
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      true,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      true,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      newIntValue,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		};

		// Same live rule as the main thickness input: gated on focus, "px" removed, unparsable
		// text previews as 0, and typing turns the length border on.
		EventDelegate.Add(m_Input_Length_Border.onChange, () => {
			if (!m_Input_Length_Border.isSelected) return;

			try {
				CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness = int.Parse(m_Input_Length_Border.value.Replace("px", ""));
			}
			catch {
				CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness = 0;
			}

			CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder = true;
		});
		// Reuses prevUseBorder and prevBorderThickness, which the main thickness input also
		// writes; this works because each input snapshots again on focus and reads them only on
		// its own blur.
		EventDelegate.Add(m_Input_Length_Border.onSelected, () => {
			prevUseBorder = CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder;
			prevBorderThickness = CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness;
			prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
		});
		// Restores the length border thickness, length border flag and global flag, then sends the
		// typed thickness with the length border and the indicator forced on.
		EventDelegate.Add(m_Input_Length_Border.onDeselected, () => {
			var newThickness = CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness;
			CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness = prevBorderThickness;
			CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder = prevUseBorder;
			CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      true,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      true,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
					newThickness,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});

		// Copies the chosen name into newVal and sends it as the length font family with the
		// indicator on.
		m_PopUpRoot_Length_Typeface.onSelectMenuItem += (SBMenuItem item) => {
			var newVal = item.OriginalText;
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      true,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      newVal,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		};
		// The FontStyle is parsed before the call, so an invalid or wrongly cased name throws
		// before anything is sent.
		m_PopUpRoot_Length_Weight.onSelectMenuItem += (SBMenuItem item) => {
			var newVal = (FontStyle) System.Enum.Parse(typeof(FontStyle), item.OriginalText);
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      true,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      newVal,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		};
		// Parses the preset size first, then sends it as the length font size with the indicator
		// on.
		m_PopUpRoot_Length_Size.onSelectMenuItem += (SBMenuItem item) => {
			var newIntValue = int.Parse(item.OriginalText);
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      true,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      newIntValue,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		};
		// Live edit of the length font size. Unparsable text leaves the last valid size.
		EventDelegate.Add(m_Input_Length_Size.onChange, () => {
			if (!m_Input_Length_Size.isSelected) return;

			try {
				CurrentSizeGuideItemData.PartSizeGuideLengthFontSize = int.Parse(m_Input_Length_Size.value);
			} catch {}
		});
		// Stores the length font size in the prevFontSize field shared with the main size input.
		EventDelegate.Add(m_Input_Length_Size.onSelected, () => {
			prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			prevFontSize = CurrentSizeGuideItemData.PartSizeGuideLengthFontSize;
		});
		// Restores the length size and global flag, then sends the typed length size with the
		// indicator on. Example: focus at 10, type 14, blur; the item holds 10 when 14 is sent.
		EventDelegate.Add(m_Input_Length_Size.onDeselected, () => {
			var newFontSize = CurrentSizeGuideItemData.PartSizeGuideLengthFontSize;
			CurrentSizeGuideItemData.PartSizeGuideLengthFontSize = prevFontSize;
			CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
				                                                      CurrentSizeGuideItemData,
				                                                      false,
				                                                      CurrentSizeGuideItemData.ContentRect,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontStyle,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideFontColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
				                                                      CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
				                                                      CurrentSizeGuideItemData.PaddingUnit,
				                                                      true,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
				                                                      CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
				                                                      newFontSize,
				                                                      CurrentSizeGuideItemData.PartSizeGuideLengthFontColor,
				                                                      true);
		});
		// Same flow as the main text colour picker, for PartSizeGuideLengthFontColor, with no
		// on/off flag to snapshot.
		EventDelegate.Add(m_Button_Length.onClick, () => {
			Color prevColor = CurrentSizeGuideItemData.PartSizeGuideLengthFontColor;
			var prevUseGlobal = CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

			var dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Length.GetComponent<UIWidget>(), CurrentSizeGuideItemData.PartSizeGuideLengthFontColor, true);
			dialog.onColorChange = (Color newColor) => {
				CurrentSizeGuideItemData.PartSizeGuideLengthFontColor = newColor;
			};
			// Restores the global flag and length colour, then sends the last pick with the length
			// indicator on.
			dialog.onClose = () => {
				var newColor = CurrentSizeGuideItemData.PartSizeGuideLengthFontColor;
				CurrentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
				CurrentSizeGuideItemData.PartSizeGuideLengthFontColor = prevColor;

				BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartSizeGuide(
					CurrentSizeGuideItemData,
					false,
					CurrentSizeGuideItemData.ContentRect,
					CurrentSizeGuideItemData.IsPartSizeGuideUseBackground,
					CurrentSizeGuideItemData.PartSizeGuideBgColor,
					CurrentSizeGuideItemData.IsPartSizeGuideUseBorder,
					CurrentSizeGuideItemData.PartSizeGuideBorderColor,
					CurrentSizeGuideItemData.PartSizeGuideBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideBorderRadius,
					CurrentSizeGuideItemData.PartSizeGuideFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideFontSize,
					CurrentSizeGuideItemData.PartSizeGuideFontColor,
					CurrentSizeGuideItemData.PartSizeGuidePaddingInMili,
					CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili,
					CurrentSizeGuideItemData.PaddingUnit,
					true,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBackground,
					CurrentSizeGuideItemData.PartSizeGuideLengthBgColor,
					CurrentSizeGuideItemData.IsPartSizeGuideUseLengthBorder,
					CurrentSizeGuideItemData.PartSizeGuideLengthBorderColor,
					CurrentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontFamily,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontStyle,
					CurrentSizeGuideItemData.PartSizeGuideLengthFontSize,
					newColor,
					true);
			};
		});
	}

	/// <summary>
	/// Rewrites the padding and spacing inputs and both unit labels by converting the stored
	/// millimetre values into the item's current PaddingUnit. The stored values are not changed.
	/// Unlike initComponent, it writes to focused inputs too, so text being typed in one of these
	/// fields is replaced.
	/// </summary>
	private void OnChangeUnit() {
		var unit = CurrentSizeGuideItemData.PaddingUnit;

		var newPaddingL = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
		var newPaddingR= Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
		var newPaddingB = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
		var newPaddingT = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentSizeGuideItemData.PartSizeGuidePaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);

		// The same unit conversion as in initComponent, applied to all four padding fields without
		// the focus check.
		m_Input_PaddingLeft.Set(newPaddingL.ToString(), false);
		m_Input_PaddingRight.Set(newPaddingR.ToString(), false);
		m_Input_PaddingBottom.Set(newPaddingB.ToString(), false);
		m_Input_PaddingTop.Set(newPaddingT.ToString(), false);
		m_PopUpRoot_Unit.valueLabel.text = unit.ToString();

		// Spacing uses the same unit as padding, so both groups are always refreshed together.
		var newSpacingX = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
		var newSpacingY = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentSizeGuideItemData.PartSizeGuideAssemblyMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
		m_Input_SpacingX.Set(newSpacingX.ToString(), false);
		m_Input_SpacingY.Set(newSpacingY.ToString(), false);
		m_PopUpRoot_SpacingUnit.valueLabel.text = unit.ToString();
	}

	/// <summary>
	/// Switches the panel to the size guide item currently selected in the page view. It moves the
	/// item event subscriptions from the old item to the new one, then fills the controls and lays
	/// them out again. Called directly from Start and afterwards by the static selection event.
	/// </summary>
	private void HandleOnChangedSelectingComponent() {
		// Selections of any other component type, or no page view, are ignored, so the panel keeps
		// its previous item and subscriptions.
		if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.SizeGuide)
			return;

		// Selecting the item already shown again does nothing; without this return, initComponent
		// would be subscribed to the same item's events a second time.
		if(Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta != null && CurrentSizeGuideItemData == Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta.ItemData)
			return;

		// Unsubscribes before the reference is replaced; otherwise the old item would keep
		// refreshing this panel after it is no longer shown.
		if (CurrentSizeGuideItemData != null) {
			CurrentSizeGuideItemData.onDataChanged -= initComponent;
			CurrentSizeGuideItemData.onStyleChanged -= initComponent;
		}

		// With no selected size guide meta the method stops here, after the old item's
		// subscriptions have already been removed.
		if (Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta == null)
			return;

		CurrentSizeGuideItemData = Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta.ItemData;

		// ItemData may be null; the field is still assigned, and initComponent then returns at
		// once.
		if (CurrentSizeGuideItemData != null) {
			CurrentSizeGuideItemData.onDataChanged += initComponent;
			CurrentSizeGuideItemData.onStyleChanged += initComponent;
		}

		// Fills the controls first, so Reposition lays them out with the new item's values.
		initComponent();
		Reposition();
	}
}
