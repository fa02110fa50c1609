/*
 * Drives the step number style panel for the step item selected in the page view: typeface,
 * weight, size, colour, four paddings and their unit. While a field is being edited, each change
 * is written straight into CurrentStepItemData as a preview. When the field is deselected or the
 * colour dialog closes, the old value and use-global flag are put back and the new value is
 * submitted through BelleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber; popup menus submit
 * at once. initComponent redraws the controls from the data on style events and on the item's
 * onStepNumDataChanged, skipping any input that has focus. Padding is stored in millimetres and
 * shown in the item's PaddingUnit.
 */
using System;
using UnityEngine;


public class Ins_PageDesign_properties_StepNumber : MonoBehaviour
{
	//	Configure ========================
	public SBButton m_Button_Revert;
	public SBButton m_Button_UpdateGlobal;
	
	public SBPopupListRoot m_PopUpRoot_Typeface;
	public SBPopupListRoot m_PopUpRoot_Weight;
	public SBPopupListRoot m_PopUpRoot_Size;
	public UIInput 		 m_Input_Size;
	public SBButton 	 m_Button_Color;
	public UISprite		 m_Sprite_Color;
	public UIInput 		 m_Input_PaddingLeft;
	public UIInput 		 m_Input_PaddingRight;
	public UIInput 		 m_Input_PaddingBottom;
	public UIInput 		 m_Input_PaddingTop;
	public SBPopupListRoot m_PopUpRoot_Unit;
	//	==================================
	
	//	Cached Value
	private int			prevStepNumberFontSize;
	/// <summary>
	/// Millimetre padding captured when a padding input gains focus and restored on deselect; all
	/// four padding inputs share this one field.
	/// </summary>
	private Vector4		prevPadding;
	/// <summary>
	/// Use-global flag captured when a size, colour or padding edit begins; those editors all share
	/// this one field.
	/// </summary>
	private bool		prevUseGlobal;

	
	//
	private Ins_StepItemData CurrentStepItemData { get; set; }

	
	//
	//	Control
	//==============================================================================================
	
	void Start()
	{
		// Picks up the current selection first, then registers handlers, then fills the controls;
		// initComponent does nothing until a step item has been chosen.
		HandleOnChangedSelectingComponent();
		initEventHandler();
		initComponent();
	}

	void OnDestroy()
	{
		// Removes the subscriptions made on static and shared events and on the current item; the
		// handlers attached to this panel's own buttons and inputs are not removed.
		EventDelegate.Remove(Ins_StyleData.onChangedStepNumber, initComponent);
		EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, initComponent);
		
		Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleOnChangedSelectingComponent;

		if (CurrentStepItemData != null)
		{
			CurrentStepItemData.onStepNumDataChanged -= initComponent;
		}
	}

	
	//
	//	Private Methods
	//==============================================================================================
	
	private void initEventHandler()
	{
		//	for Static Event
		Ins_PageDesign_PageView.onChangedSelectingComponent += HandleOnChangedSelectingComponent;

		//	Revert
		EventDelegate.Add(m_Button_Revert.onClick, () => {
			// Revert passes true as the second argument together with the item's current values,
			// whereas every editing handler passes false.
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepNumber(CurrentStepItemData,
			                                                              true,
			                                                              CurrentStepItemData.StepNumberFontFamily,
			                                                              CurrentStepItemData.StepNumberFontStyle,
			                                                              CurrentStepItemData.StepNumberFontSize,
			                                                              CurrentStepItemData.StepNumberFontColor,
			                                                              CurrentStepItemData.StepNumberPaddingInMili,
			                                                              CurrentStepItemData.PaddingUnit,
			                                                              true);
		});
		
		//	Update Gobal
		EventDelegate.Add(m_Button_UpdateGlobal.onClick, () =>{
			// Pushes the item's current step number settings into the document's StyleData;
			// initComponent disables this button while the item already uses the global style.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(Ins_InsData.Current.StyleData,
			                                                         CurrentStepItemData,
			                                                              true,
			                                                              CurrentStepItemData.StepNumberFontFamily,
			                                                              CurrentStepItemData.StepNumberFontStyle,
			                                                              CurrentStepItemData.StepNumberFontSize,
			                                                              CurrentStepItemData.StepNumberFontColor,
			                                                              CurrentStepItemData.StepNumberPaddingInMili,
			                                                              CurrentStepItemData.PaddingUnit,
			                                                              true);
		});

		// A change to the global step number style or to the padding unit redraws the whole panel.
		EventDelegate.Add(Ins_StyleData.onChangedStepNumber, initComponent);
		EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, initComponent);
		
		//	Typeface PopUp Menu
		m_PopUpRoot_Typeface.onSelectMenuItem += (SBMenuItem item) =>
		{
			// The menu item's OriginalText becomes the font family name; every other setting is
			// passed through unchanged.
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepNumber(CurrentStepItemData,
			                                                              false,
			                                                              item.OriginalText,
			                                                              CurrentStepItemData.StepNumberFontStyle,
			                                                              CurrentStepItemData.StepNumberFontSize,
			                                                              CurrentStepItemData.StepNumberFontColor,
			                                                              CurrentStepItemData.StepNumberPaddingInMili,
			                                                              CurrentStepItemData.PaddingUnit,
			                                                              true);
		};
		
		//	Weight PopUp Menu
		m_PopUpRoot_Weight.onSelectMenuItem += (SBMenuItem item) =>
		{
			// Enum.Parse throws if the menu text is not a FontStyle name such as Bold or Italic.
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepNumber(CurrentStepItemData,
			                                                              false,
			                                                              CurrentStepItemData.StepNumberFontFamily,
			                                                              (FontStyle) Enum.Parse(typeof(FontStyle), item.OriginalText),
			                                                              CurrentStepItemData.StepNumberFontSize,
			                                                              CurrentStepItemData.StepNumberFontColor,
			                                                              CurrentStepItemData.StepNumberPaddingInMili,
			                                                              CurrentStepItemData.PaddingUnit,
			                                                              true);
		};
		
		//	Size PopUp Menu
		m_PopUpRoot_Size.onSelectMenuItem += (SBMenuItem item) =>
		{
			// int.Parse throws on menu text that is not a whole number.
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepNumber(CurrentStepItemData,
			                                                              false,
			                                                              CurrentStepItemData.StepNumberFontFamily,
			                                                              CurrentStepItemData.StepNumberFontStyle,
			                                                              int.Parse(item.OriginalText),
			                                                              CurrentStepItemData.StepNumberFontColor,
			                                                              CurrentStepItemData.StepNumberPaddingInMili,
			                                                              CurrentStepItemData.PaddingUnit,
			                                                              true);

		};
		
		//	Size Input
		EventDelegate.Add(m_Input_Size.onChange, () => {
			// Only typing by the user counts as an edit; a value placed in the field while it is
			// unfocused is ignored here.
			if (! m_Input_Size.isSelected)
			{
				//	ignore the change by setting "value" and "text" of UIInput
				return;
			}

			int fontSize;
			// Invalid text such as "12a" leaves the size as it was; a valid number is written
			// straight to the data as a preview and is not yet submitted.
			if (int.TryParse(m_Input_Size.value, out fontSize))
			{
				CurrentStepItemData.StepNumberFontSize = fontSize;
			}
		});

		EventDelegate.Add(m_Input_Size.onSelected, () => {
			// Snapshot taken before any preview write, so the deselect handler can restore the
			// state from when focus was gained.
			prevUseGlobal = CurrentStepItemData.IsStepNumberUseGlobalStyle;
			prevStepNumberFontSize = CurrentStepItemData.StepNumberFontSize;
		});

		EventDelegate.Add(m_Input_Size.onDeselected, () => {
			//	Restore temporal state
			int newStepNumberFontSize = CurrentStepItemData.StepNumberFontSize;
			// The previewed size is read out first, then the data is put back to its state at
			// focus, so the wrapper call receives the change from the old state to
			// newStepNumberFontSize. If the size never changed, the same value is still submitted.
			CurrentStepItemData.StepNumberFontSize = prevStepNumberFontSize;
			CurrentStepItemData.IsStepNumberUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepNumber(CurrentStepItemData,
			                                                              false,
			                                                              CurrentStepItemData.StepNumberFontFamily,
			                                                              CurrentStepItemData.StepNumberFontStyle,
			                                                              newStepNumberFontSize,
			                                                              CurrentStepItemData.StepNumberFontColor,
			                                                              CurrentStepItemData.StepNumberPaddingInMili,
			                                                              CurrentStepItemData.PaddingUnit,
			                                                              true);
		});

		//	Color
		EventDelegate.Add(m_Button_Color.onClick, () => {
			// prevColor is a local captured by both dialog callbacks, so each click keeps its own
			// starting colour, while prevUseGlobal is the shared field.
			Color prevColor = CurrentStepItemData.StepNumberFontColor;
			prevUseGlobal = CurrentStepItemData.IsStepNumberUseGlobalStyle;
			                  
			Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), prevColor, true );
			dialog.onColorChange = (Color newColor) =>
			{
				// Each colour picked in the open dialog is previewed by writing it straight to the
				// data.
				CurrentStepItemData.StepNumberFontColor = newColor;
			};
			dialog.onClose = () =>
			{
				//	Restore temporal state
				Color newColor = CurrentStepItemData.StepNumberFontColor;
				// On close the last previewed colour is taken, the data is returned to the colour
				// from when the dialog opened, and the previewed colour is then submitted.
				CurrentStepItemData.StepNumberFontColor = prevColor;
				CurrentStepItemData.IsStepNumberUseGlobalStyle = prevUseGlobal;
				
				BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepNumber(CurrentStepItemData,
				                                                              false,
				                                                              CurrentStepItemData.StepNumberFontFamily,
				                                                              CurrentStepItemData.StepNumberFontStyle,
				                                                              CurrentStepItemData.StepNumberFontSize,
				                                                              newColor,
				                                                              CurrentStepItemData.StepNumberPaddingInMili,
				                                                              CurrentStepItemData.PaddingUnit,
				                                                              true);
			};
		});
		
		//	Padding Left
		EventDelegate.Add(m_Input_PaddingLeft.onChange, () => {
			// Text that does not parse, including an empty field, falls into the empty catch and
			// stays 0, so clearing the field previews a left padding of 0 mm.
			float paddingLeft = 0;
			try {
				paddingLeft = float.Parse(m_Input_PaddingLeft.value);
			} catch {
			}
			// The typed value is in the item's PaddingUnit and is converted to millimetres before
			// storing, matching what initComponent converts back for display.
			paddingLeft = Ins_StyleHelper.LengthUnit.ConvertUnits(paddingLeft, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);

			// x holds left; y, z and w are copied from the current value so only one side changes.
			CurrentStepItemData.StepNumberPaddingInMili = new Vector4(paddingLeft,
			                                                       CurrentStepItemData.StepNumberPaddingInMili.y,
			                                                       CurrentStepItemData.StepNumberPaddingInMili.z,
			                                                       CurrentStepItemData.StepNumberPaddingInMili.w);
		});
		
		EventDelegate.Add(m_Input_PaddingLeft.onSelected, () => {
			// Taken at focus so the deselect handler can undo the previews before submitting.
			prevPadding = CurrentStepItemData.StepNumberPaddingInMili;
			prevUseGlobal = CurrentStepItemData.IsStepNumberUseGlobalStyle;
		});
		
		EventDelegate.Add(m_Input_PaddingLeft.onDeselected, () => {
			//	Restore
			Vector4 newPadding = CurrentStepItemData.StepNumberPaddingInMili;
			// Same restore-then-submit order as the size input: newPadding carries all four sides
			// as previewed, while the data returns to its state at focus.
			CurrentStepItemData.StepNumberPaddingInMili = prevPadding;
			CurrentStepItemData.IsStepNumberUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepNumber(CurrentStepItemData,
			                                                              false,
			                                                              CurrentStepItemData.StepNumberFontFamily,
			                                                              CurrentStepItemData.StepNumberFontStyle,
			                                                              CurrentStepItemData.StepNumberFontSize,
			                                                              CurrentStepItemData.StepNumberFontColor,
			                                                              newPadding,
			                                                              CurrentStepItemData.PaddingUnit,
			                                                              true);
		});
		
		
		//	Padding Right
		EventDelegate.Add(m_Input_PaddingRight.onChange, () => {
			// Parsed the same way as the left padding; a failed parse gives 0.
			float paddingRight = 0;
			try {
				paddingRight = float.Parse(m_Input_PaddingRight.value);
			} catch {
			}
			
			paddingRight = Ins_StyleHelper.LengthUnit.ConvertUnits(paddingRight, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);

			// Right padding goes into y; the other three sides are kept.
			CurrentStepItemData.StepNumberPaddingInMili = new Vector4(CurrentStepItemData.StepNumberPaddingInMili.x,
			                                                       paddingRight,
			                                                       CurrentStepItemData.StepNumberPaddingInMili.z,
			                                                       CurrentStepItemData.StepNumberPaddingInMili.w);
		});
		
		EventDelegate.Add(m_Input_PaddingRight.onSelected, () => {
			// Overwrites the same shared snapshot that the other padding inputs use.
			prevPadding = CurrentStepItemData.StepNumberPaddingInMili;
			prevUseGlobal = CurrentStepItemData.IsStepNumberUseGlobalStyle;
		});
		
		EventDelegate.Add(m_Input_PaddingRight.onDeselected, () => {
			//	Restore
			Vector4 newPadding = CurrentStepItemData.StepNumberPaddingInMili;
			CurrentStepItemData.StepNumberPaddingInMili = prevPadding;
			CurrentStepItemData.IsStepNumberUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepNumber(CurrentStepItemData,
			                                                              false,
			                                                              CurrentStepItemData.StepNumberFontFamily,
			                                                              CurrentStepItemData.StepNumberFontStyle,
			                                                              CurrentStepItemData.StepNumberFontSize,
			                                                              CurrentStepItemData.StepNumberFontColor,
			                                                              newPadding,
			                                                              CurrentStepItemData.PaddingUnit,
			                                                              true);
		});
		
		
		//	Padding Bottom
		EventDelegate.Add(m_Input_PaddingBottom.onChange, () => {
			float paddingBottom = 0;
			try {
				paddingBottom = float.Parse(m_Input_PaddingBottom.value);
			} catch {
			}
			
			// Converted from the item's PaddingUnit to millimetres like the other sides.
			paddingBottom = Ins_StyleHelper.LengthUnit.ConvertUnits(paddingBottom, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);

			// Bottom padding goes into z; the other three sides are kept.
			CurrentStepItemData.StepNumberPaddingInMili = new Vector4(CurrentStepItemData.StepNumberPaddingInMili.x,
			                                                       CurrentStepItemData.StepNumberPaddingInMili.y,
			                                                       paddingBottom,
			                                                       CurrentStepItemData.StepNumberPaddingInMili.w);
		});
		
		EventDelegate.Add(m_Input_PaddingBottom.onSelected, () => {
			prevPadding = CurrentStepItemData.StepNumberPaddingInMili;
			prevUseGlobal = CurrentStepItemData.IsStepNumberUseGlobalStyle;
		});
		
		EventDelegate.Add(m_Input_PaddingBottom.onDeselected, () => {
			//	Restore
			Vector4 newPadding = CurrentStepItemData.StepNumberPaddingInMili;
			CurrentStepItemData.StepNumberPaddingInMili = prevPadding;
			CurrentStepItemData.IsStepNumberUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepNumber(CurrentStepItemData,
			                                                              false,
			                                                              CurrentStepItemData.StepNumberFontFamily,
			                                                              CurrentStepItemData.StepNumberFontStyle,
			                                                              CurrentStepItemData.StepNumberFontSize,
			                                                              CurrentStepItemData.StepNumberFontColor,
			                                                              newPadding,
			                                                              CurrentStepItemData.PaddingUnit,
			                                                              true);
		});


		
		//	Padding Top
		EventDelegate.Add(m_Input_PaddingTop.onChange, () => {
			float paddingTop = 0;
			try {
				paddingTop = float.Parse(m_Input_PaddingTop.value);
			} catch {
			}
			
			paddingTop = Ins_StyleHelper.LengthUnit.ConvertUnits(paddingTop, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);

			// Top padding goes into w; the other three sides are kept.
			CurrentStepItemData.StepNumberPaddingInMili = new Vector4(CurrentStepItemData.StepNumberPaddingInMili.x,
			                                                       CurrentStepItemData.StepNumberPaddingInMili.y,
			                                                       CurrentStepItemData.StepNumberPaddingInMili.z,
			                                                       paddingTop);
		});
		
		EventDelegate.Add(m_Input_PaddingTop.onSelected, () => {
			prevPadding = CurrentStepItemData.StepNumberPaddingInMili;
			prevUseGlobal = CurrentStepItemData.IsStepNumberUseGlobalStyle;
		});
		
		EventDelegate.Add(m_Input_PaddingTop.onDeselected, () => {
			//	Restore
			Vector4 newPadding = CurrentStepItemData.StepNumberPaddingInMili;
			CurrentStepItemData.StepNumberPaddingInMili = prevPadding;
			CurrentStepItemData.IsStepNumberUseGlobalStyle = prevUseGlobal;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepNumber(CurrentStepItemData,
			                                                              false,
			                                                              CurrentStepItemData.StepNumberFontFamily,
			                                                              CurrentStepItemData.StepNumberFontStyle,
			                                                              CurrentStepItemData.StepNumberFontSize,
			                                                              CurrentStepItemData.StepNumberFontColor,
			                                                              newPadding,
			                                                              CurrentStepItemData.PaddingUnit,
			                                                              true);
		});


		//	Unit
		m_PopUpRoot_Unit.onSelectMenuItem += (SBMenuItem item) => {
			//	Force change all the padding values
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepNumber(CurrentStepItemData,
			                                                              false,
			                                                              CurrentStepItemData.StepNumberFontFamily,
			                                                              CurrentStepItemData.StepNumberFontStyle,
			                                                              CurrentStepItemData.StepNumberFontSize,
			                                                              CurrentStepItemData.StepNumberFontColor,
			                                                              CurrentStepItemData.StepNumberPaddingInMili,
			                                                              (Ins_StyleHelper.LengthUnitT) Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
			                                                              true);
		};
	}
	
	/// <summary>
	/// Redraws all controls from CurrentStepItemData and returns if no item is selected.
	/// </summary>
	private void initComponent()
	{
		if (CurrentStepItemData == null)
			return;

		// Revert and Update Global are enabled only while the item has its own step number style
		// rather than the global one.
		if (! CurrentStepItemData.IsStepNumberUseGlobalStyle)
		{
			m_Button_Revert.isEnabled = true;
			m_Button_UpdateGlobal.isEnabled = true;
		}
		else
		{
			m_Button_Revert.isEnabled = false;
			m_Button_UpdateGlobal.isEnabled = false;
		}
		
		
		m_PopUpRoot_Typeface.valueLabel.text = CurrentStepItemData.StepNumberFontFamily;
		// Shows the FontStyle name, the same form the weight menu parses back with Enum.Parse.
		m_PopUpRoot_Weight.valueLabel.text = CurrentStepItemData.StepNumberFontStyle.ToString();
		
		// A focused input is not overwritten, so text being typed is kept when the panel is
		// redrawn during editing.
		if (! m_Input_Size.isSelected)
		{
			m_Input_Size.Set( ""+CurrentStepItemData.StepNumberFontSize, false);
		}
		m_Sprite_Color.color = CurrentStepItemData.StepNumberFontColor;
		
		if (! m_Input_PaddingLeft.isSelected)
		{
			// Stored millimetres are converted to the item's PaddingUnit for display, with 3
			// passed as the conversion's last argument; x, y, z and w fill left, right, bottom and
			// top.
			m_Input_PaddingLeft.Set(""+ Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.StepNumberPaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false);
		}
		if (! m_Input_PaddingRight.isSelected)
		{
			m_Input_PaddingRight.Set(""+ Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.StepNumberPaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false);
		}
		if (! m_Input_PaddingBottom.isSelected)
		{
			m_Input_PaddingBottom.Set(""+ Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.StepNumberPaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false);
		}
		if (! m_Input_PaddingTop.isSelected)
		{
			m_Input_PaddingTop.Set(""+ Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.StepNumberPaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false);
		}
		
		// Shows the enum name, the same text the unit menu parses back into LengthUnitT.
		m_PopUpRoot_Unit.valueLabel.text = CurrentStepItemData.PaddingUnit.ToString();
	}

	private void HandleOnChangedSelectingComponent()
	{
		// Only a selection of type StepNumber is handled; any other selection leaves the panel on
		// its previous item.
		if (Ins_PageDesign_PageView.Current == null ||
		    Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.StepNumber)
		{
			return;
		}
		
		//	Identical name component
		if (CurrentStepItemData == Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData)
		{
			// Returning here avoids subscribing initComponent to the same item a second time and a
			// needless redraw.
			return;
		}
		
		// The onStepNumDataChanged subscription moves from the old item to the new one so only the
		// item shown redraws this panel.
		if (CurrentStepItemData != null)
		{
			CurrentStepItemData.onStepNumDataChanged -= initComponent;
		}
		// CachedStepItemData may be null; then no handler is attached and initComponent returns
		// without touching the controls.
		CurrentStepItemData = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData;
		if (CurrentStepItemData != null)
		{
			CurrentStepItemData.onStepNumDataChanged += initComponent;
		}
		initComponent();
	}
}
