/*
 * Binds the sub-model preview controls of the global style page to the current document's style
 * data, in both directions. initEventHandler wires each button, popup and input so that a user
 * action writes straight into Ins_InsData.Current.StyleData; the visible switch is the exception
 * and goes through BelleMexWrapper with a full set of values. initComponent does the reverse and
 * copies the stored values into the controls. It runs once in Start and again whenever the style
 * data raises its sub-model style or padding unit event. Padding is stored in millimetres and
 * converted to and from the chosen unit only at the input fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Ins_PageDesign_GlobalStyle_SubmodelPreview : MonoBehaviour
{
	public	SBButton							m_Button_Visible_On;
	public	SBButton							m_Button_Visible_Off;
	public	SBTabControl						m_TabControl_Visible;
	
	public	SBButton							m_Button_Colors_Fill_CheckBox;
	public	SBButton							m_Button_Colors_Fill_Tile;
	public	UISprite							m_Sprite_Colors_Fill_Tile;
	
	public	SBButton							m_Button_Colors_Border_CheckBox;
	public	SBButton							m_Button_Colors_Border_Tile;
	public	UISprite							m_Sprite_Colors_Border_Tile;
	public	SBPopupListRoot						m_PopUpRoot_Colors_Border;
	public	UIInput								m_Input_Colors_Border;
	
	public	SBPopupListRoot						m_PopUpRoot_Colors_Border_Radius;
	public	UIInput								m_Input_Colors_Border_Radius;
	
	public	SBTabControl						m_TabControl_Visiblity;
	public	SBButton							m_Button_Visiblity_On;
	public	SBButton							m_Button_Visiblity_Off;

	public	SBPopupListRoot						m_PopUpRoot_Typeface;
	
	public	SBPopupListRoot						m_PopUpRoot_Weight;
	
	public	SBPopupListRoot						m_PopUpRoot_Size;
	public	UIInput								m_Input_Size;
	
	public	SBButton							m_Button_Color;
	public	UISprite							m_Sprite_Color;
	
	public	UIInput								m_Input_PaddingLeft;
	public	UIInput								m_Input_PaddingRight;
	public	UIInput								m_Input_PaddingBottom;
	public	UIInput								m_Input_PaddingTop;
	public	SBPopupListRoot						m_PopUpRoot_Unit;
	
	//********************************************************************************
	// Property
	//********************************************************************************	
	private Ins_StyleData CurrentStyleData
	{
		// Read anew on each access, so after Ins_InsData.Current changes, every handler and
		// refresh acts on the new document's data without being wired again.
		get { return Ins_InsData.Current.StyleData; }
	}
	
	//********************************************************************************
	// Unity function implemented
	//********************************************************************************
	
	//________________________________________________________________________________
	void Start() 
	{
		// initEventHandler also subscribes initComponent to the two style events, so after this
		// first explicit refresh the controls follow later data changes.
		initEventHandler ();
		
		initComponent ();
	}
	
	void OnDestroy()
	{
		// The two style events are reached through the type, so their listener lists outlive this
		// component; without removal they would keep calling initComponent after this panel is
		// destroyed.
		EventDelegate.Remove (Ins_StyleData.onChangedSubModelStyle, initComponent);
		EventDelegate.Remove (Ins_StyleData.onChangedPaddingUnit, initComponent);
	}
	
	//********************************************************************************
	// private
	//********************************************************************************
	//________________________________________________________________________________
	private void initEventHandler()
	{
		// Event
		EventDelegate.Add (Ins_StyleData.onChangedSubModelStyle, initComponent);
		// A padding unit change redraws every control, so the padding fields show the same stored
		// millimetre values in the new unit.
		EventDelegate.Add (Ins_StyleData.onChangedPaddingUnit, initComponent);
		
		// Visible
		EventDelegate.Add (m_Button_Visible_On.onClick, delegate() {

			// Sends the full current set of sub-model preview values with only the visibility flag
			// negated, instead of setting the property directly as the other controls do.
			BelleMexWrapper.Instance.Ins_PageDesign_Style_SubModelPreview(
				CurrentStyleData,
				null,
				!CurrentStyleData.IsVisibleSubmodelPreview,
				CurrentStyleData.IsSubmodelPreviewUseBgColor, CurrentStyleData.SubmodelPreviewBgColor,
				CurrentStyleData.IsSubmodelPreviewUseBorderColor, CurrentStyleData.SubmodelPreviewBorderColor, CurrentStyleData.SubmodelPreviewBorderThickness,
				CurrentStyleData.SubmodelPreviewBorderRadius,
				CurrentStyleData.IsVisibleSubmodelPreviewMultiplier,
				CurrentStyleData.SubModelPreviewFontFamily,	CurrentStyleData.SubModelPreviewFontStyle, CurrentStyleData.SubModelPreviewFontSize, CurrentStyleData.SubModelPreviewFontColor,
				CurrentStyleData.SubmodelPreviewPaddingInMili, CurrentStyleData.PaddingUnit,
				true);
			
		});
		
		EventDelegate.Add (m_Button_Visible_Off.onClick, delegate() {

			BelleMexWrapper.Instance.Ins_PageDesign_Style_SubModelPreview(
				CurrentStyleData,
				null,
				!CurrentStyleData.IsVisibleSubmodelPreview,
				CurrentStyleData.IsSubmodelPreviewUseBgColor, CurrentStyleData.SubmodelPreviewBgColor,
				CurrentStyleData.IsSubmodelPreviewUseBorderColor, CurrentStyleData.SubmodelPreviewBorderColor, CurrentStyleData.SubmodelPreviewBorderThickness,
				CurrentStyleData.SubmodelPreviewBorderRadius,
				CurrentStyleData.IsVisibleSubmodelPreviewMultiplier,
				CurrentStyleData.SubModelPreviewFontFamily,	CurrentStyleData.SubModelPreviewFontStyle, CurrentStyleData.SubModelPreviewFontSize, CurrentStyleData.SubModelPreviewFontColor,
				CurrentStyleData.SubmodelPreviewPaddingInMili, CurrentStyleData.PaddingUnit,
				true);
			
		});
		
		// Colors - Fill
		EventDelegate.Add (m_Button_Colors_Fill_CheckBox.onClick, delegate() {

			// Only the flag is toggled and the tile colour is kept, so turning the fill back on
			// restores the last colour.
			CurrentStyleData.IsSubmodelPreviewUseBgColor = !CurrentStyleData.IsSubmodelPreviewUseBgColor;
			
		});
		
		EventDelegate.Add (m_Button_Colors_Fill_Tile.onClick, delegate() {
			
			// The picker is anchored to the tile's widget and starts from the stored fill colour.
			Ins_ColorPickerDialog newDialog = Ins_ColorPickerDialog.Instantiate (m_Button_Colors_Fill_Tile.GetComponent<UIWidget> (), CurrentStyleData.SubmodelPreviewBgColor, true);
			newDialog.onColorChange = delegate(Color newColor) {

				// Each picked colour is written at once and also switches the fill on, so choosing
				// a colour never leaves the fill disabled.
				CurrentStyleData.SubmodelPreviewBgColor = newColor;
				CurrentStyleData.IsSubmodelPreviewUseBgColor = true;
			};
			
		});
		
		// Colors - Boarders
		EventDelegate.Add (m_Button_Colors_Border_CheckBox.onClick, delegate() {
			
			CurrentStyleData.IsSubmodelPreviewUseBorderColor = !CurrentStyleData.IsSubmodelPreviewUseBorderColor;
			
		});
		
		EventDelegate.Add (m_Button_Colors_Border_Tile.onClick, delegate() {
			
			// Same pattern as the fill tile, applied to the border colour and the border flag.
			Ins_ColorPickerDialog newDialog = Ins_ColorPickerDialog.Instantiate (m_Button_Colors_Border_Tile.GetComponent<UIWidget> (), CurrentStyleData.SubmodelPreviewBorderColor, true);
			newDialog.onColorChange = delegate(Color newColor) {

				CurrentStyleData.SubmodelPreviewBorderColor = newColor;
				CurrentStyleData.IsSubmodelPreviewUseBorderColor = true;
			};
			
		});
		
		m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate(SBMenuItem item) {
			
			// Menu items must carry plain integer text, because int.Parse has no guard here and
			// any other label throws inside the handler. Choosing a thickness also switches the
			// border on.
			CurrentStyleData.SubmodelPreviewBorderThickness = int.Parse(item.OriginalText);
			CurrentStyleData.IsSubmodelPreviewUseBorderColor = true;
		};
		
		EventDelegate.Add (m_Input_Colors_Border.onChange, delegate() {
			
			try
			{

				// The field is shown as, for example, "2px"; the suffix is ignored. Other text that
				// does not parse leaves the thickness as it is.
				CurrentStyleData.SubmodelPreviewBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
				
			}
			catch{}

			// This line sits outside the try, so any edit of the field switches the border on,
			// including an edit whose text was not accepted.
			CurrentStyleData.IsSubmodelPreviewUseBorderColor = true;
			
		});
		
		// Colors - Radius
		m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate(SBMenuItem item) {

			// As with the thickness menu, the item text must parse as an integer.
			CurrentStyleData.SubmodelPreviewBorderRadius = int.Parse(item.OriginalText);
		};
		
		EventDelegate.Add (m_Input_Colors_Border_Radius.onChange, delegate() {
			
			try
			{
				// Unlike the thickness field, no "px" is stripped here, which matches
				// initComponent writing the radius without a suffix; "4px" fails to parse and the
				// radius is left as it is.
				CurrentStyleData.SubmodelPreviewBorderRadius = int.Parse(m_Input_Colors_Border_Radius.value);
			}
			catch{}
			
		});
		
		// Visibility
		EventDelegate.Add (m_Button_Visiblity_On.onClick, delegate() {
			
			CurrentStyleData.IsVisibleSubmodelPreviewMultiplier = false;
		});
		
		EventDelegate.Add (m_Button_Visiblity_Off.onClick, delegate() {
			
			CurrentStyleData.IsVisibleSubmodelPreviewMultiplier = true;
		});
		
		// Typeface
		m_PopUpRoot_Typeface.onSelectMenuItem += delegate(SBMenuItem item) {
			
			// The item text is stored unchanged as the font family, and initComponent shows it
			// again as the popup label.
			CurrentStyleData.SubModelPreviewFontFamily = item.OriginalText;
		};
		
		// Weight
		m_PopUpRoot_Weight.onSelectMenuItem += delegate(SBMenuItem item) {
			
			// Enum.Parse is case-sensitive and unguarded here, so menu texts must match FontStyle
			// names exactly, for example "Bold" or "BoldAndItalic". The label that initComponent
			// writes back is the same ToString text.
			CurrentStyleData.SubModelPreviewFontStyle = (FontStyle)System.Enum.Parse (typeof(FontStyle), item.OriginalText);
		};
		
		// Size
		m_PopUpRoot_Size.onSelectMenuItem += delegate(SBMenuItem item) {
			
			CurrentStyleData.SubModelPreviewFontSize = int.Parse (item.OriginalText);
		};
		
		EventDelegate.Add (m_Input_Size.onChange, delegate() {
			
			// As in the other fields, text that does not parse leaves the size as it is.
			try
			{
				CurrentStyleData.SubModelPreviewFontSize = int.Parse (m_Input_Size.value);
			}
			catch{}
		});
		
		// Color
		EventDelegate.Add (m_Button_Color.onClick, delegate() {
			
			Ins_ColorPickerDialog newDialog = Ins_ColorPickerDialog.Instantiate (m_Button_Color.GetComponent<UIWidget> (), CurrentStyleData.SubModelPreviewFontColor, true);
			newDialog.onColorChange = delegate(Color newColor) {
				
				// The text colour has no on/off flag, so a picked colour is simply stored.
				CurrentStyleData.SubModelPreviewFontColor = newColor;
			};
			
		});
		
		// Padding
		EventDelegate.Add (m_Input_PaddingLeft.onChange, delegate() {

			// The value starts at 0, so text that fails to parse, an empty field included, sets
			// this side to the converted value of 0 instead of keeping the old one.
			float uiConverted = 0.0f;
			
			try
			{
				uiConverted = float.Parse (m_Input_PaddingLeft.value);
			}
			catch{}

			// The typed number is in the unit shown in the unit popup. It is converted to
			// millimetres because the stored padding is kept in millimetres, both here and in
			// initComponent.
			uiConverted = Ins_StyleHelper.LengthUnit.ConvertUnits(uiConverted,
			                                                      CurrentStyleData.PaddingUnit,
			                                                      Ins_StyleHelper.LengthUnitT.Millimeters);
			
			// The Vector4 is rebuilt with only x replaced; the sides map as x left, y right, z
			// bottom and w top. For example, stored (1, 2, 3, 4) and a new left value of 5 mm
			// gives (5, 2, 3, 4).
			CurrentStyleData.SubmodelPreviewPaddingInMili = new Vector4(uiConverted, CurrentStyleData.SubmodelPreviewPaddingInMili.y, CurrentStyleData.SubmodelPreviewPaddingInMili.z, CurrentStyleData.SubmodelPreviewPaddingInMili.w);
		});
		
		EventDelegate.Add (m_Input_PaddingRight.onChange, delegate() {
			
			float uiConverted = 0.0f;
			
			try
			{
				uiConverted = float.Parse (m_Input_PaddingRight.value);
			}
			catch{}
			
			uiConverted = Ins_StyleHelper.LengthUnit.ConvertUnits(uiConverted,
			                                                      CurrentStyleData.PaddingUnit,
			                                                      Ins_StyleHelper.LengthUnitT.Millimeters);
			
			// Same as the left field, but this one replaces y, the right side.
			CurrentStyleData.SubmodelPreviewPaddingInMili = new Vector4(CurrentStyleData.SubmodelPreviewPaddingInMili.x, uiConverted, CurrentStyleData.SubmodelPreviewPaddingInMili.z, CurrentStyleData.SubmodelPreviewPaddingInMili.w);
		});
		
		EventDelegate.Add (m_Input_PaddingBottom.onChange, delegate() {
			
			float uiConverted = 0.0f;
			
			try
			{
				uiConverted = float.Parse (m_Input_PaddingBottom.value);
			}
			catch{}
			
			uiConverted = Ins_StyleHelper.LengthUnit.ConvertUnits(uiConverted,
			                                                      CurrentStyleData.PaddingUnit,
			                                                      Ins_StyleHelper.LengthUnitT.Millimeters);
			
			CurrentStyleData.SubmodelPreviewPaddingInMili = new Vector4(CurrentStyleData.SubmodelPreviewPaddingInMili.x, CurrentStyleData.SubmodelPreviewPaddingInMili.y, uiConverted, CurrentStyleData.SubmodelPreviewPaddingInMili.w);
		});
		
		EventDelegate.Add (m_Input_PaddingTop.onChange, delegate() {
			
			float uiConverted = 0.0f;
			
			try
			{
				uiConverted = float.Parse (m_Input_PaddingTop.value);
			}
			catch{}
			
			uiConverted = Ins_StyleHelper.LengthUnit.ConvertUnits(uiConverted,
			                                                      CurrentStyleData.PaddingUnit,
			                                                      Ins_StyleHelper.LengthUnitT.Millimeters);
			
			// w holds the top side; x, y and z are copied from the stored vector.
			CurrentStyleData.SubmodelPreviewPaddingInMili = new Vector4(CurrentStyleData.SubmodelPreviewPaddingInMili.x, CurrentStyleData.SubmodelPreviewPaddingInMili.y, CurrentStyleData.SubmodelPreviewPaddingInMili.z, uiConverted);
		});
		
		// Unit
		m_PopUpRoot_Unit.onSelectMenuItem += delegate(SBMenuItem item) {

			// The text must match a LengthUnitT member name exactly. initComponent shows the unit
			// back with ToString, so the label and the menu text use the same names.
			CurrentStyleData.PaddingUnit = (Ins_StyleHelper.LengthUnitT)System.Enum.Parse (typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText);
		};
	}
	
	//________________________________________________________________________________
	private void initComponent()
	{
		// Visibility
		if (CurrentStyleData.IsVisibleSubmodelPreview)
		{
			// Tab 0 is shown when the preview is visible and tab 1 otherwise.
			m_TabControl_Visible.SetActiveTab (0, true);
		}
		else 
		{
			m_TabControl_Visible.SetActiveTab (1, true);
		}
		
		// Colors - Fill
		m_Button_Colors_Fill_CheckBox.IsChecked = CurrentStyleData.IsSubmodelPreviewUseBgColor;
		m_Sprite_Colors_Fill_Tile.color = CurrentStyleData.SubmodelPreviewBgColor;
		
		// Colors - Boarders
		m_Button_Colors_Border_CheckBox.IsChecked = CurrentStyleData.IsSubmodelPreviewUseBorderColor;
		// A field that has focus is skipped, so a refresh that arrives mid-edit does not overwrite
		// the text being typed. Set is called with notify false, so writing the field does not
		// fire its onChange handler and feed back into the style data.
		if(!m_Input_Colors_Border.isSelected)
		{
			// The thickness is shown with a "px" suffix, so 2 becomes "2px", and the field's
			// handler strips the suffix again.
			m_Input_Colors_Border.Set(""+CurrentStyleData.SubmodelPreviewBorderThickness + "px", false);
		}
		m_Sprite_Colors_Border_Tile.color = CurrentStyleData.SubmodelPreviewBorderColor;
		
		// Colors - Radius
		if(!m_Input_Colors_Border_Radius.isSelected)
		{
			m_Input_Colors_Border_Radius.Set(""+CurrentStyleData.SubmodelPreviewBorderRadius, false);
		}
		
		// Visiblity
		m_TabControl_Visiblity.SetActiveTab(CurrentStyleData.IsVisibleSubmodelPreviewMultiplier ? 0 : 1, false);
		
		// Typeface
		m_PopUpRoot_Typeface.valueLabel.text = CurrentStyleData.SubModelPreviewFontFamily;
		
		// Weight
		m_PopUpRoot_Weight.valueLabel.text = CurrentStyleData.SubModelPreviewFontStyle.ToString();
		
		// Size
		if(!m_Input_Size.isSelected)
		{
			m_Input_Size.Set(""+CurrentStyleData.SubModelPreviewFontSize, false);
		}
		
		// Color
		m_Sprite_Color.color = CurrentStyleData.SubModelPreviewFontColor;
		
		// Padding
		if(!m_Input_PaddingLeft.isSelected)
		{
			// Stored millimetres are converted back to the selected unit before display, the
			// reverse of the field handlers; the extra argument 3 appears only on this display
			// path.
			m_Input_PaddingLeft.Set(""+Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.SubmodelPreviewPaddingInMili.x, 
			                                                                   Ins_StyleHelper.LengthUnitT.Millimeters, 
			                                                                   CurrentStyleData.PaddingUnit, 3), false);
		}

		if(!m_Input_PaddingRight.isSelected)
		{
			m_Input_PaddingRight.Set(""+Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.SubmodelPreviewPaddingInMili.y, 
			                                                                    Ins_StyleHelper.LengthUnitT.Millimeters, 
			                                                                    CurrentStyleData.PaddingUnit, 3), false);
		}

		if(!m_Input_PaddingBottom.isSelected)
		{
			m_Input_PaddingBottom.Set(""+Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.SubmodelPreviewPaddingInMili.z, 
			                                                                     Ins_StyleHelper.LengthUnitT.Millimeters, 
			                                                                     CurrentStyleData.PaddingUnit, 3), false);
		}

		if(!m_Input_PaddingTop.isSelected)
		{
			m_Input_PaddingTop.Set(""+Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.SubmodelPreviewPaddingInMili.w, 
			                                                                  Ins_StyleHelper.LengthUnitT.Millimeters, 
			                                                                  CurrentStyleData.PaddingUnit, 3), false);
		}
		
		// Unit
		m_PopUpRoot_Unit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
	}
}
