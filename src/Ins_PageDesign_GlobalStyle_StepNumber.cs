/*
 * Drives a panel that shows and edits the step-number style held in Ins_InsData.Current.StyleData.
 * Start registers the UI handlers first and then fills the widgets through initComponent, which
 * runs again whenever Ins_StyleData raises onChangedStepNumber or onChangedPaddingUnit. Popups and
 * buttons send a complete step-number style to
 * BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber at once. Text inputs and the colour
 * picker write into the style data while editing. On deselect or close they restore the value
 * saved when editing began and pass the edited value to that same call. Padding is kept in
 * millimetres as a Vector4 (x left, y right, z bottom, w top) and is shown in the chosen unit.
 */
using UnityEngine;

public class Ins_PageDesign_GlobalStyle_StepNumber : MonoBehaviour
{
	public SBButton m_Button_Visible_On;
	public SBButton m_Button_Visible_Off;
	public SBTabControl m_TabControl_Visible;

	public SBPopupListRoot m_PopUpRoot_Typeface;
	public UILabel m_Label_Typeface;

	public SBPopupListRoot m_PopUpRoot_Weight;
	public UILabel m_Label_Weight;

	public SBPopupListRoot m_PopUpRoot_Size;
	public UIInput m_Input_Size;

	public SBButton m_Button_Color;
	public UISprite m_Sprite_Color;

	public UIInput m_Input_PaddingLeft;
	public UIInput m_Input_PaddingRight;
	public UIInput m_Input_PaddingBottom;
	public UIInput m_Input_PaddingTop;
	public SBPopupListRoot m_PopUpRoot_Unit;

		
	private bool	prevBoolValue;
	/// <summary>
	/// Font size saved when m_Input_Size gains focus; its onDeselected handler writes it back
	/// before committing the edited size.
	/// </summary>
	private int		prevIntValue;
	/// <summary>
	/// One padding snapshot is shared by all four padding inputs; each onSelected overwrites it, so
	/// it holds the vector from the field focused most recently.
	/// </summary>
	private Vector4	prevVector4Value;
		
		
		
	
	/// <summary>
	/// Ins_InsData.Current is read again on every access, so each handler works on the style data
	/// current when it runs, not when it was registered.
	/// </summary>
	private Ins_StyleData CurrentStyleData
	{
		get{return Ins_InsData.Current.StyleData;}
	}
	
	
	
	void Start()
	{
		initEventHandler();
		initComponent();
		
	}
	
	/// <summary>
	/// The two change events are reached through the Ins_StyleData type, so they outlive this
	/// component; without these removals they would keep calling initComponent after destruction.
	/// </summary>
	void OnDestroy()
	{
		EventDelegate.Remove(Ins_StyleData.onChangedStepNumber, initComponent);
		EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, initComponent);
	}


	
	private void initEventHandler()
	{
		EventDelegate.Add(Ins_StyleData.onChangedStepNumber, initComponent);
		EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, initComponent);

		
		
		// Both the On and Off buttons send the negation of the current flag, so each click flips
		// visibility whichever button was pressed.
		EventDelegate.Add(m_Button_Visible_On.onClick, delegate()
		{
			BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(CurrentStyleData,
				null,
				!CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize , 
				CurrentStyleData.StepNumberFontColor, 
				CurrentStyleData.StepNumberPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
				);
			
		});	
		
		EventDelegate.Add(m_Button_Visible_Off.onClick, delegate()
		{
			BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(CurrentStyleData,
				null,
				!CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize , 
				CurrentStyleData.StepNumberFontColor, 
				CurrentStyleData.StepNumberPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
				);
			
		});		
		
		
		
		
		
		// The menu item's OriginalText is used unchanged as the font family name.
		m_PopUpRoot_Typeface.onSelectMenuItem += delegate(SBMenuItem item)
		{
			BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				item.OriginalText,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize , 
				CurrentStyleData.StepNumberFontColor, 
				CurrentStyleData.StepNumberPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
				);
		};	
		
		
		
		
		
		// Enum.Parse needs the item text to match a FontStyle member name exactly, such as "Bold".
		// Any other text throws ArgumentException, and no style call is made.
		m_PopUpRoot_Weight.onSelectMenuItem += delegate(SBMenuItem item)
		{
			BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				(FontStyle)System.Enum.Parse(typeof(FontStyle), item.OriginalText),
				CurrentStyleData.StepNumberFontSize , 
				CurrentStyleData.StepNumberFontColor, 
				CurrentStyleData.StepNumberPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
				);
		};	
		
		
		
		
		
		// The size menu texts must be plain integers such as "12". int.Parse throws on anything
		// else, and the wrapper is then not called.
		m_PopUpRoot_Size.onSelectMenuItem += delegate(SBMenuItem item)
		{
			BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				int.Parse(item.OriginalText), 
				CurrentStyleData.StepNumberFontColor, 
				CurrentStyleData.StepNumberPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
				);
		};	
		
		
		
		
		
		// Each keystroke writes the parsed size straight into the style data as a live value.
		// Int32.Parse throws FormatException on empty or non-numeric text, for example after every
		// digit is deleted. The size then keeps its last parsed value.
		EventDelegate.Add(m_Input_Size.onChange, delegate()
		{
			CurrentStyleData.StepNumberFontSize = System.Int32.Parse(m_Input_Size.value);
		});
		
		EventDelegate.Add(m_Input_Size.onSelected, delegate()
		{
			prevIntValue = CurrentStyleData.StepNumberFontSize;
		});
		
		// For example, focus with size 12 and type 14: the style data holds 14 while editing. Here
		// tmpInt is 14, the style data goes back to 12, and the wrapper receives 14 as the new
		// size with the old state still in place.
		EventDelegate.Add(m_Input_Size.onDeselected, delegate()
		{
			int tmpInt = CurrentStyleData.StepNumberFontSize;
			CurrentStyleData.StepNumberFontSize = prevIntValue;
			BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				tmpInt, 
				CurrentStyleData.StepNumberFontColor, 
				CurrentStyleData.StepNumberPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
				);
		});		
		
		
		
		
		
		// prevColor is captured anew on each click, and both dialog callbacks below close over it.
		// The dialog is placed at the button's widget and opens with the current colour.
		EventDelegate.Add(m_Button_Color.onClick, delegate()
		{
			Color prevColor = CurrentStyleData.StepNumberFontColor;
			
			Ins_ColorPickerDialog colorDialog = 
				Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), prevColor, true); 
			
			// Each picker change goes into the style data at once as a live preview, without
			// calling the wrapper.
			colorDialog.onColorChange = delegate(Color newColor)
			{
				CurrentStyleData.StepNumberFontColor = newColor;
			};
			
			// This mirrors the size input's deselect handling: the colour is reset to the one
			// saved on open, and the picked colour is passed as an argument.
			colorDialog.onClose = delegate()
			{
				Color tmpColor = CurrentStyleData.StepNumberFontColor;
				CurrentStyleData.StepNumberFontColor = prevColor ;
				BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(CurrentStyleData,
					null,
					CurrentStyleData.IsVisibleStepNumber,
					CurrentStyleData.StepNumberFontFamily,
					CurrentStyleData.StepNumberFontStyle,
					CurrentStyleData.StepNumberFontSize , 
					tmpColor, 
					CurrentStyleData.StepNumberPaddingInMili,
					CurrentStyleData.PaddingUnit,
					true
					);	
			};						
		});
		
		
		
		
		
		// If parsing fails, the catch leaves newValue at 0, so text like "abc" becomes zero
		// padding. The value is converted from the displayed unit to millimetres before storing.
		EventDelegate.Add(m_Input_PaddingLeft.onChange, delegate()
		{
			float newValue = 0.0f;
			
			try
			{
				newValue = float.Parse(m_Input_PaddingLeft.value);
			} catch {}
			
			newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, 
				CurrentStyleData.PaddingUnit,
				Ins_StyleHelper.LengthUnitT.Millimeters,
				-1);
			
			// The whole vector is rebuilt with only x (left) replaced, keeping the other three
			// sides.
			CurrentStyleData.StepNumberPaddingInMili = new Vector4(
				newValue,
				CurrentStyleData.StepNumberPaddingInMili.y,
				CurrentStyleData.StepNumberPaddingInMili.z,
				CurrentStyleData.StepNumberPaddingInMili.w
				);
		});
		
		EventDelegate.Add(m_Input_PaddingLeft.onSelected, delegate()
		{
			prevVector4Value = CurrentStyleData.StepNumberPaddingInMili;
		});
		
		// The vector from the most recent padding onSelected is restored, and the edited vector
		// goes to the wrapper as the new padding.
		EventDelegate.Add(m_Input_PaddingLeft.onDeselected, delegate()
		{
			Vector4 tmpVector = CurrentStyleData.StepNumberPaddingInMili;
			
			CurrentStyleData.StepNumberPaddingInMili = prevVector4Value;
			
			BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize , 
				CurrentStyleData.StepNumberFontColor, 
				tmpVector,
				CurrentStyleData.PaddingUnit,
				true
				);
		});	
		
		

		
		// Same flow as the left padding, but the parsed value replaces y (right).
		EventDelegate.Add(m_Input_PaddingRight.onChange, delegate()
		{
			float newValue = 0.0f;
			
			try
			{
				newValue = float.Parse(m_Input_PaddingRight.value);
			} catch {}
			
			newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, 
				CurrentStyleData.PaddingUnit,
				Ins_StyleHelper.LengthUnitT.Millimeters,
				-1);
			
			CurrentStyleData.StepNumberPaddingInMili = new Vector4(
				CurrentStyleData.StepNumberPaddingInMili.x,
				newValue,
				CurrentStyleData.StepNumberPaddingInMili.z,
				CurrentStyleData.StepNumberPaddingInMili.w
				);
		});
		
		EventDelegate.Add(m_Input_PaddingRight.onSelected, delegate()
		{
			prevVector4Value = CurrentStyleData.StepNumberPaddingInMili;
		});
		
		EventDelegate.Add(m_Input_PaddingRight.onDeselected, delegate()
		{
			Vector4 tmpVector = CurrentStyleData.StepNumberPaddingInMili;
			
			CurrentStyleData.StepNumberPaddingInMili = prevVector4Value;
			
			BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize , 
				CurrentStyleData.StepNumberFontColor, 
				tmpVector,
				CurrentStyleData.PaddingUnit,
				true
				);
		});	
		
		
		
		

		
		// Same flow, replacing z (bottom).
		EventDelegate.Add(m_Input_PaddingBottom.onChange, delegate()
		{
			float newValue = 0.0f;
			
			try
			{
				newValue = float.Parse(m_Input_PaddingBottom.value);
			} catch {}
			
			newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, 
				CurrentStyleData.PaddingUnit,
				Ins_StyleHelper.LengthUnitT.Millimeters,
				-1);
			
			CurrentStyleData.StepNumberPaddingInMili = new Vector4(
				CurrentStyleData.StepNumberPaddingInMili.x,
				CurrentStyleData.StepNumberPaddingInMili.y,
				newValue,
				CurrentStyleData.StepNumberPaddingInMili.w
				);
		});
		
		EventDelegate.Add(m_Input_PaddingBottom.onSelected, delegate()
		{
			prevVector4Value = CurrentStyleData.StepNumberPaddingInMili;
		});
		
		EventDelegate.Add(m_Input_PaddingBottom.onDeselected, delegate()
		{
			Vector4 tmpVector = CurrentStyleData.StepNumberPaddingInMili;
			
			CurrentStyleData.StepNumberPaddingInMili = prevVector4Value;
			
			BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize , 
				CurrentStyleData.StepNumberFontColor, 
				tmpVector,
				CurrentStyleData.PaddingUnit,
				true
				);
		});	
		
		
		
		// Same flow, replacing w (top).
		EventDelegate.Add(m_Input_PaddingTop.onChange, delegate()
		{
			float newValue = 0.0f;
			
			try
			{
				newValue = float.Parse(m_Input_PaddingTop.value);
			} catch {}
			
			newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, 
				CurrentStyleData.PaddingUnit,
				Ins_StyleHelper.LengthUnitT.Millimeters,
				-1);
			
			CurrentStyleData.StepNumberPaddingInMili = new Vector4(
				CurrentStyleData.StepNumberPaddingInMili.x,
				CurrentStyleData.StepNumberPaddingInMili.y,
				CurrentStyleData.StepNumberPaddingInMili.z,
				newValue
				);
		});
		
		EventDelegate.Add(m_Input_PaddingTop.onSelected, delegate()
		{
			prevVector4Value = CurrentStyleData.StepNumberPaddingInMili;
		});
		
		EventDelegate.Add(m_Input_PaddingTop.onDeselected, delegate()
		{
			Vector4 tmpVector = CurrentStyleData.StepNumberPaddingInMili;
			
			CurrentStyleData.StepNumberPaddingInMili = prevVector4Value;
			
			BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize , 
				CurrentStyleData.StepNumberFontColor, 
				tmpVector,
				CurrentStyleData.PaddingUnit,
				true
				);
		});	
		
		
		
		
		
		
		
		// Only the unit changes here; the padding stays in millimetres as stored, so the same
		// distances are later shown converted to the new unit.
		m_PopUpRoot_Unit.onSelectMenuItem += delegate(SBMenuItem item)
		{
			BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize , 
				CurrentStyleData.StepNumberFontColor, 
				CurrentStyleData.StepNumberPaddingInMili,
				(Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
				true
				);
		};
	}
	
	
	
	
	/// <summary>
	/// Copies every style value into the widgets; tab 0 stands for visible and tab 1 for hidden.
	/// </summary>
	private void initComponent()
	{
		if(CurrentStyleData.IsVisibleStepNumber)
		{
			m_TabControl_Visible.SetActiveTab(0, true);	
		}
		else
		{
			m_TabControl_Visible.SetActiveTab(1, true);	
		}

		m_Label_Typeface.text = CurrentStyleData.StepNumberFontFamily;
		m_Label_Weight.text = CurrentStyleData.StepNumberFontStyle.ToString();

		// A focused input is skipped so that a refresh raised during editing does not overwrite
		// the text being typed.
		if(!m_Input_Size.isSelected)
		{
			m_Input_Size.value = 
				string.Empty + CurrentStyleData.StepNumberFontSize;
		}

		m_Sprite_Color.color = CurrentStyleData.StepNumberFontColor;
				
		
		// The stored millimetres are converted to the current display unit. Set with false as the
		// notify flag updates the text without running the onChange handler, which would parse it
		// and write it back.
		if(!m_Input_PaddingLeft.isSelected)
		{
			m_Input_PaddingLeft.Set(
				string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(
				CurrentStyleData.StepNumberPaddingInMili.x,
				Ins_StyleHelper.LengthUnitT.Millimeters,
				CurrentStyleData.PaddingUnit,
				3),
				false
				);
		}
		
		if(!m_Input_PaddingRight.isSelected)
		{
			m_Input_PaddingRight.Set(
				string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(
				CurrentStyleData.StepNumberPaddingInMili.y,
				Ins_StyleHelper.LengthUnitT.Millimeters,
				CurrentStyleData.PaddingUnit,
				3),
				false
				);	
		}
		
		if(!m_Input_PaddingBottom.isSelected)
		{
			m_Input_PaddingBottom.Set(
				string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(
				CurrentStyleData.StepNumberPaddingInMili.z,
				Ins_StyleHelper.LengthUnitT.Millimeters,
				CurrentStyleData.PaddingUnit,
				3),
				false
				);	
		}
		
		if(!m_Input_PaddingTop.isSelected)
		{
			m_Input_PaddingTop.Set(
				string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(
				CurrentStyleData.StepNumberPaddingInMili.w,
				Ins_StyleHelper.LengthUnitT.Millimeters,
				CurrentStyleData.PaddingUnit,
				3),
				false
				);	
		}

		// The label shows the enum member name, which is the same text form that the unit popup's
		// Enum.Parse expects.
		m_PopUpRoot_Unit.valueLabel.text = 
			CurrentStyleData.PaddingUnit.ToString();
	}
}
