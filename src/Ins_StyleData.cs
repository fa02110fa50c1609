/*
 * Holds one complete set of display settings for a page: page background and separators, step
 * number, parts list, new-part highlight, submodel preview, size and colour guides, and callouts.
 * The parameterless constructor copies the per-instance default* fields into the m_* fields. The
 * byte[] and XmlElement constructors then lay whatever InitWithXml can parse over those values,
 * and WriteToXML writes the same element layout back out. Each property setter ignores a value
 * equal to the stored one; otherwise it stores the value and fires one of the static EventDelegate
 * lists, so every instance shares the same listeners. Loading assigns fields directly and
 * therefore raises no notifications; NotifyChangedAll fires the lists in a single pass.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Style data contains User Interface's style setting.
/// This class contains some getter/ setter methods for safe variable assignment for optimization.
/// You could directly access the internal member variable if you want.
/// If you want to control style with this class, please change the variable with setter methods.
/// </summary>
public class Ins_StyleData {

	// Style Name
	public static string 					INS_STYLEDATA_STYLE_NAME_DEFAULT 		= "Default Style";
	/// <summary>
	/// LoadIdAndName gives this name to a style whose ID is unknown and whose stored name was empty
	/// or the default name. UpdateStyleNameToSave also gives it to a modified style just before it
	/// is written out.
	/// </summary>
	public static string 					INS_STYLEDATA_STYLE_NAME_TEMP 			= "(Unknown)";
	public static string 					INS_STYLEDATA_STYLE_NAME_UNTITLED 		= "Untitled Style";
	/// <summary>
	/// Version suffix for the default ID. Changing it changes the ID that every new instance starts
	/// with; see GetDefaultStyleId.
	/// </summary>
	public static int 						INS_STYLEDATA_STYLE_NAME_DEFAULT_VERSION = 1;

	/// <summary>
	/// The lists are static, so a change on any instance reaches every subscriber, and the event
	/// alone does not say which instance raised it. Within this class onChanged fires only when
	/// IsModified actually flips, through NotifyChanged, or from NotifyChangedAll.
	/// </summary>
	public static List<EventDelegate> 		onChanged = new List<EventDelegate>();
	/// <summary>
	/// Raised by the ID and Name setters and by NotifyChangedAll. LoadIdAndName writes the fields
	/// directly and never reaches it.
	/// </summary>
	public static List<EventDelegate> 		onChangedStyleName = new List<EventDelegate>();
	/// <summary>
	/// Raised only by the three new-part highlight setters and by NotifyChangedAll.
	/// </summary>
	public static List<EventDelegate> 		onChangedStepPreview = new List<EventDelegate>();
	/// <summary>
	/// Raised after the section's own list by StepNumberPaddingInMili and by the parts-list font
	/// offset, padding and spacing setters, because those values change how a step is laid out.
	/// </summary>
	public static List<EventDelegate> 		onChangedStepLayout = new List<EventDelegate>();
	public static List<EventDelegate> 		onChangedPageBackground = new List<EventDelegate>();
	/// <summary>
	/// Every step number setter raises this list. StepNumberPaddingInMili also raises
	/// onChangedStepLayout afterwards.
	/// </summary>
	public static List<EventDelegate> 		onChangedStepNumber = new List<EventDelegate>();
	/// <summary>
	/// The parts list has two lists. onChangedPartListStyle receives appearance-only changes
	/// through NotifyChangedPartList's default argument. This list receives the calls that pass
	/// false: part scale, font offset, padding and spacing, plus NotifyChangedAll.
	/// </summary>
	public static List<EventDelegate> 		onChangedPartList = new List<EventDelegate>();
	public static List<EventDelegate> 		onChangedPartListStyle = new List<EventDelegate>();
	/// <summary>
	/// The submodel pair splits the same way, but every submodel setter uses the default argument,
	/// so this content list is reached only through NotifyChangedAll or a direct call with false.
	/// </summary>
	public static List<EventDelegate> 		onChangedSubModel = new List<EventDelegate>();
	/// <summary>
	/// Every submodel preview setter lands here, including padding, which unlike parts-list padding
	/// raises no layout event.
	/// </summary>
	public static List<EventDelegate> 		onChangedSubModelStyle = new List<EventDelegate>();
	/// <summary>
	/// Size guide and length indicator setters share this single list; this section has no
	/// style/content split.
	/// </summary>
	public static List<EventDelegate> 		onChangedPartSizeGuide = new List<EventDelegate>();
	/// <summary>
	/// All colour guide setters share this list, including padding and assembly margin.
	/// </summary>
	public static List<EventDelegate> 		onChangedPartColorGuide = new List<EventDelegate>();
	/// <summary>
	/// Only CalloutItemScale and NotifyChangedAll reach this content list. Every other callout
	/// setter, including arrow, padding and margin, goes to onChangedCalloutStyle.
	/// </summary>
	public static List<EventDelegate> 		onChangedCallout = new List<EventDelegate>();
	public static List<EventDelegate> 		onChangedCalloutStyle = new List<EventDelegate>();
	/// <summary>
	/// Raised by the PaddingUnit setter. No stored *InMili value is converted when it fires.
	/// </summary>
	public static List<EventDelegate> 		onChangedPaddingUnit = new List<EventDelegate>();

	/// <summary>
	/// Per-instance defaults that only the constructor copies. When InitWithXml meets a missing or
	/// unparsable attribute it leaves the field as it is. Enum attributes are the exception: their
	/// catch blocks assign a fixed value (Pixels, Center or FontStyle.Normal), and only the arrow
	/// style falls back to its default field.
	/// </summary>
	private Ins_StyleHelper.LengthUnitT 	defaultPaddingUnit = Ins_StyleHelper.LengthUnitT.Pixels;
	/// <summary>
	/// Page background is on by default, so the PageBgColor getter returns the stored colour,
	/// initially white.
	/// </summary>
	private bool 							defaultIsPageUseBackground = true;
	private Color 							defaultPageBackgroundColor = Color.white;
	private string 							defaultPageBackgroundImage = string.Empty;
	private Ins_ImageDisplayT				defaultPageBackgroundImageDisplayType = Ins_ImageDisplayT.Center;
	private float 							defaultPageBackgroundImageScale = 1f;
	/// <summary>
	/// Page border is off by default. WriteToXML therefore omits the page border colour and
	/// thickness until it is enabled.
	/// </summary>
	private bool							defaultIsPageUseBorder = false;
	private Color 							defaultPageBorderColor = Color.black;
	private int 							defaultPageBorderThickness = 8;
	private int 							defaultPageBorderRadius = 0;
	private Color 							defaultPageLineSepratorColor = Color.black;
	private int 							defaultPageLineSeparatorThickness = 4;
	private Vector2 						defaultPageSlotSpacingInMili = new Vector2 (0f, 0f);
	private bool 							defaultIsVisibleStepNumber = true;
	private int 							defaultStepNumberFontSize = 60;
	private Color 							defaultStepNumberFontColor = Color.black;
	private string 							defaultStepNumberFontFamily = "Arial";
	private FontStyle						defaultStepNumberFontStyle = FontStyle.Bold;
	private Vector4 						defaultStepNumberPaddingInMili = new Vector4 (0f, 0f, 0f, 0f);
	private bool							defaultIsVisiblePartsList = true;
	private bool 							defaultIsPartsListUseBackground = true;
	private Color 							defaultPartsListBgColor = new Color(0.839f, 0.937f, 1f, 1f);
	private bool							defaultIsPartsListUseBorder = true;
	private int 							defaultPartsListBorderThickness = 2;
	private Color 							defaultPartsListBorderColor = Color.black;
	private int 							defaultPartsListBorderRadius = 0;
	private float							defaultPartsListPartScale = 1f;
	private int 							defaultPartsListFontSize = 14;
	private Color 							defaultPartsListFontColor = Color.black;
	private string 							defaultPartsListFontFamily = "Arial";
	private FontStyle 						defaultPartsListFontStyle = FontStyle.Normal;
	private Vector2 						defaultPartsListFontOffsetInMili = new Vector2(0f, 0f);
	private Vector4 						defaultPartsListPaddingInMili = new Vector4(2.54f, 2.54f, 2.54f, 2.54f);
	private Vector2							defaultPartsListSpacingInMili = new Vector2(0f, 0f);
	private bool 							defaultIsVisibleSubmodelPreview = true;
	private bool 							defaultIsSubmodelPreviewUseBackground = true;
	private Color 							defaultSubmodelPreviewBgColor = new Color(1f, 0.96f, 0.855f, 1f);
	private bool 							defaultIsSubmodelPreviewUseBorder = true;
	private int 							defaultSubmodelPreviewBorderThickness = 2;
	private Color 							defaultSubmodelPreviewBorderColor = Color.black;
	private int 							defaultSubmodelPreviewBorderRadius = 0;
	private int 							defaultSubmodelPreviewFontSize = 28;
	private bool							defaultIsVisibleSubmodelPreviewMultiplier = true;
	private Color 							defaultSubmodelPreviewFontColor = Color.black;
	private string 							defaultSubmodelPreviewFontFamily = "Arial";
	private FontStyle 						defaultSubmodelPreviewFontStyle = FontStyle.Bold;
	private Vector4 						defaultSubmodelPreviewPaddingInMili = new Vector4(2.54f, 2.54f, 2.54f, 2.54f);
	private bool 							defaultIsPartSizeGuideUseBackground = true;
	private Color 							defaultPartSizeGuideBgColor = new Color(1f, 1f, 1f, 1f);
	private bool							defaultIsPartSizeGuideUseBorder = true;
	private int 							defaultPartSizeGuideBorderThickness = 2;
	private Color 							defaultPartSizeGuideBorderColor = Color.black;
	private int 							defaultPartSizeGuideBorderRadius = 0;
	private int 							defaultPartSizeGuideFontSize = 24;
	private Color 							defaultPartSizeGuideFontColor = Color.black;
	private string 							defaultPartSizeGuideFontFamily = "Arial";
	private FontStyle 						defaultPartSizeGuideFontStyle = FontStyle.Normal;
	private Vector4							defaultPartSizeGuidePaddingInMili = new Vector4(2.54f, 2.54f, 2.54f, 2.54f);
	private Vector2							defaultPartSizeGuideAssemblyMarginInMili = new Vector2(2.54f, 2.54f);
	private bool 							defaultIsPartSizeGuideUseLengthIndicator = true;
	private bool 							defaultIsPartSizeGuideUseLengthBackground = false;
	private Color 							defaultPartSizeGuideLengthBgColor = new Color(1f, 1f, 1f, 1f);
	private bool							defaultIsPartSizeGuideUseLengthBorder = true;
	private int 							defaultPartSizeGuideLengthBorderThickness = 2;
	private Color 							defaultPartSizeGuideLengthBorderColor = Color.black;
	private int 							defaultPartSizeGuideLengthFontSize = 18;
	private Color 							defaultPartSizeGuideLengthFontColor = new Color(0f, 0.57f, 1f);
	private string 							defaultPartSizeGuideLengthFontFamily = "Arial";
	private FontStyle 						defaultPartSizeGuideLengthFontStyle = FontStyle.Normal;
	private bool 							defaultIsPartColorGuideUseBackground = true;
	private Color 							defaultPartColorGuideBgColor = new Color(1f, 1f, 1f, 1f);
	private bool							defaultIsPartColorGuideUseBorder = true;
	private int 							defaultPartColorGuideBorderThickness = 2;
	private Color 							defaultPartColorGuideBorderColor = Color.black;
	private int 							defaultPartColorGuideBorderRadius = 0;
	private bool 							defaultIsVisiblePartColorGuideColorName = true;
	private int 							defaultPartColorGuideFontSize = 14;
	private Color 							defaultPartColorGuideFontColor = Color.black;
	private string 							defaultPartColorGuideFontFamily = "Arial";
	private FontStyle 						defaultPartColorGuideFontStyle = FontStyle.Normal;
	private Vector4							defaultPartColorGuidePaddingInMili = new Vector4(2.54f, 2.54f, 2.54f, 2.54f);
	private Vector2 						defaultPartColorGuideAssemblyMarginInMili = new Vector2 (2.54f, 2.54f);
	private bool 							defaultIsCalloutUseBackground = true;
	private Color 							defaultCalloutBgColor = new Color(1f, 0.96f, 0.855f, 1f);
	private bool							defaultIsCalloutUseBorder = true;
	private Color 							defaultCalloutBorderColor = Color.black;
	private int								defaultCalloutBorderThickness = 2;
	private int								defaultCalloutBorderRaidus = 0;
	private bool 							defaultIsCalloutShowDivider = true;
	private Color 							defaultCalloutDividerColor = Color.black;
	private int 							defaultCalloutDividerThickness = 2;
	private int 							defaultCalloutFontSize = 28;
	private Color 							defaultCalloutFontColor = Color.black;
	private string 							defaultCalloutFontFamily = "Arial";
	private FontStyle 						defaultCalloutFontStyle = FontStyle.Bold;
	private bool							defaultIsVisibleCalloutMultiplier = true;
	private int 							defaultCalloutMultiplierFontSize = 28;
	private Color 							defaultCalloutMultiplierFontColor = Color.black;
	private string 							defaultCalloutMultiplierFontFamily = "Arial";
	private FontStyle 						defaultCalloutMultiplierFontStyle = FontStyle.Bold;
	private Ins_StyleHelper.ArrowStyleT 	defaultCalloutArrowStyle = Ins_StyleHelper.ArrowStyleT.TriangleEmpty;
	private int 							defaultCalloutArrowThickness = 2;
	private Color 							defaultCalloutArrowColor = Color.black;
	private Vector4 						defaultCalloutPaddingInMili = new Vector4(2.54f, 2.54f, 2.54f, 2.54f);
	private Vector2 						defaultCalloutMarginInMili = new Vector2(0f, 0f);

	/// <summary>
	/// Backing field for IsModified. It starts false, and within this class only the IsModified
	/// setter changes it.
	/// </summary>
	private bool 							m_IsModified = false;

	/// <summary>
	/// The constructor overwrites this from defaultPaddingUnit and InitWithXml overwrites it again.
	/// An unparsable PaddingUnit attribute there falls back to Pixels.
	/// </summary>
	private Ins_StyleHelper.LengthUnitT 	m_paddingUnit = Ins_StyleHelper.LengthUnitT.Pixels;

	// ==================== PAGE BACKGROUND ====================

	private string							m_id;
	private string							m_name;
	private bool 							m_isPageUseBgColor;
	private bool							m_isPageUseBorder;
	/// <summary>
	/// Several colour fields are public. Assigning them directly skips the equality check and
	/// raises no notification, so listeners keep the old value until some other event fires.
	/// </summary>
	public Color 							m_pageBgColor;
	private string 							m_pageBgImage;
	private Ins_ImageDisplayT				m_pageBgImageDisplayType;
	private float							m_pageBgImageScale;
	public Color 							m_pageBorderColor;
	private int 							m_pageBorderThickness;
	private int 							m_pageBorderRadius;
	/// <summary>
	/// The two separator flags have no default* counterpart and the constructor does not set them,
	/// so they start false until InitWithXml or the setters change them.
	/// </summary>
	private bool							m_isPageUseLineSeparator_Columns;
	private bool							m_isPageUseLineSeparator_Rows;
	public  Color		 					m_pageLineSepratorColor;
	private int 							m_pageLineSeparatorThickness;
	/// <summary>
	/// The constructor replaces this initializer with defaultPageSlotSpacingInMili; both are zero.
	/// </summary>
	private Vector2 						m_pageSlotSpacingInMili = new Vector2 (0f, 0f);

	// ==================== STEP NUMBER ====================

	private bool 							m_isVisibleStepNumber;

	private int								m_stepNumberFontSize;
	private Color							m_stepNumberFontColor;
	private string							m_stepNumberFontFamily;
	private FontStyle						m_stepNumberFontStyle;
	/// <summary>
	/// The constructor overwrites this from defaultStepNumberPaddingInMili. InitWithXml may then
	/// change individual components, keeping the others.
	/// </summary>
	private Vector4 						m_stepNumberPaddingInMili = new Vector4 (0f, 0f, 0f, 0f);

	// ==================== PARTS LIST ====================

	private bool							m_isVisiblePartsList;

	private bool 							m_isPartsListUseBackground;
	private bool							m_isPartsListUseBorder;
	public Color 							m_partsListBgColor;
	private int								m_partsListBorderThickness;
	public Color							m_partsListBorderColor;
	private int								m_partsListBorderRadius;
	/// <summary>
	/// The constructor replaces the 1f initializer with defaultPartsListPartScale. The setter
	/// clamps anything below 0.1f, but the XML loader does not.
	/// </summary>
	private float							m_partsListPartScale		= 1f;

	private int								m_partsListFontSize;
	private Color							m_partsListFontColor;
	private string							m_partsListFontFamily;
	private FontStyle						m_partsListFontStyle;
	/// <summary>
	/// Parts-list vectors are written per component by InitWithXml, so a partial attribute set
	/// leaves the untouched components at the constructor defaults.
	/// </summary>
	private Vector2 						m_partsListFontOffsetInMili = new Vector2 (0f, 0f);
	private Vector4 						m_partsListPaddingInMili = new Vector4 (0f, 0f, 0f, 0f);
	private Vector2							m_partsListSpacingInMili = new Vector2 (0f, 0f);

	//New Part Highlight
	private bool							m_isHighlightNewPart		= true;
	/// <summary>
	/// The constructor does not set the new-part highlight fields, so these initializers are what a
	/// fresh instance uses: enabled, red, thickness 2.
	/// </summary>
	private Color							m_highlightNewPartColor		= Color.red;
	private int								m_highlightNewPartThickness	= 2;

	// ==================== SUB MODEL PREVIEW ====================

	private bool							m_isVisibleSubmodelPreview;

	private bool 							m_isSubmodelPreviewUseBackground;
	private bool							m_isSubmodelPreviewUseBorder;
	/// <summary>
	/// The true initializer is replaced by defaultIsVisibleSubmodelPreviewMultiplier in the
	/// constructor; both are true.
	/// </summary>
	private bool							m_isVisibleSubmodelPreviewMultiplier		= true;
	public Color 							m_submodelPreviewBgColor;
	private int								m_submodelPreviewBorderThickness;
	public Color							m_submodelPreviewBorderColor;
	public int								m_submodelPreviewBorderRadius;

	private int								m_submodelPreviewFontSize;
	private Color							m_submodelPreviewFontColor;
	private string							m_submodelPreviewFontFamily;
	private FontStyle						m_submodelPreviewFontStyle;
	private Vector4 						m_submodelPreviewPaddingInMili = new Vector4 (0f, 0f, 0f, 0f);

	// ========== Callout ==========

	private bool							m_isSubmodelCalloutAsRows;

	/// <summary>
	/// Set from defaultCalloutArrowStyle in the constructor, and reset to that default when
	/// InitWithXml cannot parse the Style attribute.
	/// </summary>
	private Ins_StyleHelper.ArrowStyleT 	m_calloutArrowStyle;
	private int 							m_calloutArrowThickness 	= 2;
	/// <summary>
	/// The constructor overwrites this initializer with defaultCalloutArrowColor; InitWithXml
	/// replaces it only when the Color attribute parses.
	/// </summary>
	private Color 							m_CalloutArrowColor = Color.black;
	public static readonly Vector4 			defaultCalloutArrowPosition = new Vector4 (-1f, -1f, -1f, -1f);

	/// <summary>
	/// The constructor replaces this initializer and the callout colours below with the matching
	/// default* values, so their effective starting values come from those fields.
	/// </summary>
	private bool 							m_isCallOutUseBackground = true;
	private bool							m_isCallOutUseBorder;
	bool									m_isCallOutShowDivider		= true;
	public Color 							m_calloutBgColor = new Color(1f, 0.96f, 0.855f, 1f);
	private int								m_calloutBorderThickness	= 2;
	public Color							m_calloutBorderColor 		= Color.black;
	private int								m_calloutBorderRadius;
	/// <summary>
	/// The constructor does not set this field and InitWithXml does not read it. It holds 1 until
	/// CalloutItemScale is assigned.
	/// </summary>
	private float							m_calloutPreviewItemScale	= 1;
	private int 							m_calloutDividerThickness 	= 2;
	public Color							m_calloutDividerColor 		= Color.black;

	// ==================== StepNumber Label Font Style Setting ====================
	private int								m_callOutFontSize			= 26;
	private Color							m_callOutFontColor 			= Color.black;
	private string							m_callOutFontFamily 		= "Arial";
	private FontStyle						m_callOutFontStyle 			= FontStyle.Bold;

	// ==================== StepNumber Label Font Style Setting ====================
	private bool							m_isVisibleCallOutMultiplier;
	/// <summary>
	/// As with the callout step-number font above, the constructor replaces these initializers:
	/// size 22 becomes 28 and style Normal becomes Bold from the default* fields.
	/// </summary>
	private int								m_callOutMultiplierFontSize	= 22;
	private Color							m_callOutMultiplierFontColor= Color.black;
	private string							m_callOutMultiplierFontFamily= "Arial";
	private FontStyle						m_callOutMultiplierFontStyle= FontStyle.Normal;

	// ========== Padding & Margin ==========

	private Vector4 						m_calloutPaddingInMili 		= new Vector4 (0f, 0f, 0f, 0f);
	/// <summary>
	/// Margin is a two-component vector: x is loaded from the Horizontal attribute and y from
	/// Vertical.
	/// </summary>
	private Vector2 						m_calloutMarginInMili 		= new Vector2 (0f, 0f);

	// ========== Size Guide ==========

	private bool 							m_isPartSizeGuideUseBackground 	= true;
	/// <summary>
	/// The initializer is false, but the constructor copies defaultIsPartSizeGuideUseBorder, which
	/// is true, so new instances draw the size guide border.
	/// </summary>
	private bool							m_isPartSizeGuideUseBorder 		= false;
	public Color 							m_PartSizeGuideBgColor 	= new Color(1f, 1f, 1f, 1f);
	private int								m_PartSizeGuideBorderThickness 	= 2;
	public Color							m_PartSizeGuideBorderColor 		= Color.black;
	private int								m_PartSizeGuideBorderRadius;

	private int						m_PartSizeGuideFontSize		= 24;
	private Color					m_PartSizeGuideFontColor	= Color.black;
	private string					m_PartSizeGuideFontFamily	= "Arial";
	private FontStyle				m_PartSizeGuideFontStyle	= FontStyle.Normal;

	// ==================== Padding & Margin ====================

	private Vector4				m_PartSizeGuidePaddingInMili = new Vector4 (0f, 0f, 0f, 0f);
	private Vector2				m_PartSizeGuideAssemblyMarginInMili = new Vector2 (0f, 0f);

	// ========== Size Guide Length Indicator ==========

	private bool				m_isPartSizeGuideUseLengthIndicator	= true;
	/// <summary>
	/// The initializer is true, but the constructor copies
	/// defaultIsPartSizeGuideUseLengthBackground, which is false, so the length indicator
	/// background starts off.
	/// </summary>
	private bool 				m_isPartSizeGuideUseLengthBackground	= true;
	private bool				m_isPartSizeGuideUseLengthBorder		= true;
	public Color 				m_PartSizeGuideLengthBgColor 			= new Color(1f, 1f, 1f, 1f);
	private int					m_PartSizeGuideLengthBorderThickness 	= 2;
	public Color				m_PartSizeGuideLengthBorderColor		= Color.black;

	private int					m_PartSizeGuideLengthFontSize		= 18;
	private Color				m_PartSizeGuideLengthFontColor 		= new Color(0f, 0.57f, 1f);
	private string				m_PartSizeGuideLengthFontFamily		= "Arial";
	private FontStyle			m_PartSizeGuideLengthFontStyle		= FontStyle.Normal;

	// ========== Color Guide ==========

	private bool				m_isPartColorGuideUseBackground = true;
	private bool				m_isPartColorGuideUseBorder = true;
	public Color				m_PartColorGuideBgColor = new Color(1f, 1f, 1f, 1f);
	private int					m_PartColorGuideBorderThickness = 2;
	public Color				m_PartColorGuideBorderColor = Color.black;
	private int					m_PartColorGuideBorderRadius = 0;

	/// <summary>
	/// The constructor replaces this initializer from defaultIsVisiblePartColorGuideColorName.
	/// InitWithXml reads it from the Font element's IsVisible attribute.
	/// </summary>
	private bool				m_IsVisiblePartColorGuideColorName = true;
	private int					m_PartColorGuideFontSize = 14;
	private Color				m_PartColorGuideFontColor = Color.black;
	private string				m_PartColorGuideFontFamily = "Arial";
	private FontStyle			m_PartColorGuideFontStyle = FontStyle.Normal;

	// ==================== Padding & Margin ====================

	private Vector4 			m_PartColorGuidePaddingInMili = new Vector4 (0f, 0f, 0f, 0f);
	private Vector2 			m_PartColorGuideAssemblyMarginInMili = new Vector2 (0f, 0f);

	// ========== Constructors ==========

	public Ins_StyleData () {
		// m_IsModified is already false here, so the setter returns early and onChanged is not
		// raised during construction.
		IsModified = false;

		// initial style id and name.
		m_id = GetDefaultStyleId();
		// m_id has just received "Default Style_1" from GetDefaultStyleId. InitWithXml later
		// replaces both the ID and the name through LoadIdAndName.
		m_name = INS_STYLEDATA_STYLE_NAME_DEFAULT;

		m_paddingUnit = defaultPaddingUnit;

		// PageBackground
		m_isPageUseBgColor		= defaultIsPageUseBackground;
		// Copying every default here means a loader that skips an element still leaves a complete
		// style. Apart from the arrow-style fallback, nothing in this class reads the default*
		// fields again.
		m_pageBgColor			= defaultPageBackgroundColor;
		m_pageBgImage			= defaultPageBackgroundImage;
		m_pageBgImageDisplayType= defaultPageBackgroundImageDisplayType;
		m_pageBgImageScale		= defaultPageBackgroundImageScale;
		m_isPageUseBorder		= defaultIsPageUseBorder;
		m_pageBorderColor 		= defaultPageBorderColor;
		m_pageBorderThickness	= defaultPageBorderThickness;
		m_pageBorderRadius		= defaultPageBorderRadius;
		// The line separator colour and thickness are set here, but the two separator flags are
		// not; they keep their false field initial values.
		m_pageLineSepratorColor = defaultPageLineSepratorColor;
		m_pageLineSeparatorThickness= defaultPageLineSeparatorThickness;
		m_pageSlotSpacingInMili = defaultPageSlotSpacingInMili;

		// StepNumber
		m_isVisibleStepNumber	= defaultIsVisibleStepNumber;
		m_stepNumberFontSize	= defaultStepNumberFontSize;
		// Colours are structs and strings are immutable, so later changes to these m_ fields never
		// affect the default* fields.
		m_stepNumberFontColor	= defaultStepNumberFontColor;
		m_stepNumberFontFamily	= defaultStepNumberFontFamily;
		m_stepNumberFontStyle	= defaultStepNumberFontStyle;
		m_stepNumberPaddingInMili= defaultStepNumberPaddingInMili;

		// PartsList
		m_isVisiblePartsList		= defaultIsVisiblePartsList;
		m_isPartsListUseBackground	= defaultIsPartsListUseBackground;
		m_partsListBgColor			= defaultPartsListBgColor;
		m_isPartsListUseBorder		= defaultIsPartsListUseBorder;
		m_partsListBorderColor 		= defaultPartsListBorderColor;
		m_partsListBorderThickness	= defaultPartsListBorderThickness;
		m_partsListBorderRadius		= defaultPartsListBorderRadius;
		m_partsListPartScale		= defaultPartsListPartScale;
		m_partsListFontSize			= defaultPartsListFontSize;
		m_partsListFontColor		= defaultPartsListFontColor;
		m_partsListFontFamily		= defaultPartsListFontFamily;
		m_partsListFontStyle		= defaultPartsListFontStyle;
		m_partsListFontOffsetInMili = defaultPartsListFontOffsetInMili;
		m_partsListPaddingInMili	= defaultPartsListPaddingInMili;
		m_partsListSpacingInMili	= defaultPartsListSpacingInMili;

		// SubModelPreview
		m_isVisibleSubmodelPreview				= defaultIsVisibleSubmodelPreview;
		// Submodel defaults turn on both background and border, so WriteToXML emits both colours
		// for a fresh style.
		m_isSubmodelPreviewUseBackground		= defaultIsSubmodelPreviewUseBackground;
		m_submodelPreviewBgColor				= defaultSubmodelPreviewBgColor;
		m_isSubmodelPreviewUseBorder			= defaultIsSubmodelPreviewUseBorder;
		m_submodelPreviewBorderColor 			= defaultSubmodelPreviewBorderColor;
		m_submodelPreviewBorderThickness		= defaultSubmodelPreviewBorderThickness;
		m_submodelPreviewBorderRadius			= defaultSubmodelPreviewBorderRadius;
		m_isVisibleSubmodelPreviewMultiplier	= defaultIsVisibleSubmodelPreviewMultiplier;
		m_submodelPreviewFontColor				= defaultSubmodelPreviewFontColor;
		m_submodelPreviewFontFamily				= defaultSubmodelPreviewFontFamily;
		m_submodelPreviewFontSize				= defaultSubmodelPreviewFontSize;
		m_submodelPreviewFontStyle				= defaultSubmodelPreviewFontStyle;
		m_submodelPreviewPaddingInMili			= defaultSubmodelPreviewPaddingInMili;

		//Length, Color, Size guides.
		m_isPartSizeGuideUseBackground 		= defaultIsPartSizeGuideUseBackground;
		// Size-guide fields mix m_is* and m_Part* capitalisation; each assignment pairs a field
		// with its same-named default.
		m_PartSizeGuideBgColor 					= defaultPartSizeGuideBgColor;
		m_isPartSizeGuideUseBorder			= defaultIsPartSizeGuideUseBorder;
		m_PartSizeGuideBorderColor 			= defaultPartSizeGuideBorderColor;
		m_PartSizeGuideBorderThickness 			= defaultPartSizeGuideBorderThickness;
		m_PartSizeGuideBorderRadius 			= defaultPartSizeGuideBorderRadius;
		m_PartSizeGuideFontSize 				= defaultPartSizeGuideFontSize;
		m_PartSizeGuideFontColor 				= defaultPartSizeGuideFontColor;
		m_PartSizeGuideFontFamily 				= defaultPartSizeGuideFontFamily;
		m_PartSizeGuideFontStyle 				= defaultPartSizeGuideFontStyle;
		m_PartSizeGuidePaddingInMili 			= defaultPartSizeGuidePaddingInMili;
		m_PartSizeGuideAssemblyMarginInMili 	= defaultPartSizeGuideAssemblyMarginInMili;
		//Length Indicator
		m_isPartSizeGuideUseLengthIndicator		= defaultIsPartSizeGuideUseLengthIndicator;
		m_isPartSizeGuideUseLengthBackground 	= defaultIsPartSizeGuideUseLengthBackground;
		m_PartSizeGuideLengthBgColor			= defaultPartSizeGuideLengthBgColor;
		m_isPartSizeGuideUseLengthBorder		= defaultIsPartSizeGuideUseLengthBorder;
		m_PartSizeGuideLengthBorderColor		= defaultPartSizeGuideLengthBorderColor;
		m_PartSizeGuideLengthBorderThickness	= defaultPartSizeGuideLengthBorderThickness;
		m_PartSizeGuideLengthFontSize			= defaultPartSizeGuideLengthFontSize;
		m_PartSizeGuideLengthFontColor 			= defaultPartSizeGuideLengthFontColor;
		m_PartSizeGuideLengthFontFamily			= defaultPartSizeGuideLengthFontFamily;
		m_PartSizeGuideLengthFontStyle			= defaultPartSizeGuideLengthFontStyle;

		// ColorGuide
		m_isPartColorGuideUseBackground	= defaultIsPartColorGuideUseBackground;
		// The colour guide background, border and name flags all start true.
		m_PartColorGuideBgColor 				= defaultPartColorGuideBgColor;
		m_isPartColorGuideUseBorder 			= defaultIsPartColorGuideUseBorder;
		m_PartColorGuideBorderColor 			= defaultPartColorGuideBorderColor;
		m_PartColorGuideBorderThickness			= defaultPartColorGuideBorderThickness;
		m_PartColorGuideBorderRadius			= defaultPartColorGuideBorderRadius; 
		m_IsVisiblePartColorGuideColorName 		= defaultIsVisiblePartColorGuideColorName;
		m_PartColorGuideFontSize				= defaultPartColorGuideFontSize;
		m_PartColorGuideFontColor				= defaultPartColorGuideFontColor;
		m_PartColorGuideFontFamily				= defaultPartColorGuideFontFamily;
		m_PartColorGuideFontStyle				= defaultPartColorGuideFontStyle;
		m_PartColorGuidePaddingInMili 			= defaultPartColorGuidePaddingInMili;
		m_PartColorGuideAssemblyMarginInMili 	= defaultPartColorGuideAssemblyMarginInMili;

		// Callout
		m_isCallOutUseBackground				= defaultIsCalloutUseBackground;
		// Callout fields come last. Their initializers above are replaced here, so the effective
		// callout font size is 28, not 26.
		m_calloutBgColor						= defaultCalloutBgColor;
		m_isCallOutUseBorder					= defaultIsCalloutUseBorder;
		m_calloutBorderColor 					= defaultCalloutBorderColor;
		m_calloutBorderThickness				= defaultCalloutBorderThickness;
		m_calloutBorderRadius					= defaultCalloutBorderRaidus;
		m_isCallOutShowDivider					= defaultIsCalloutShowDivider;
		m_calloutDividerColor 					= defaultCalloutDividerColor;
		m_calloutDividerThickness				= defaultCalloutDividerThickness;
		m_callOutFontColor						= defaultCalloutFontColor;
		m_callOutFontFamily						= defaultCalloutFontFamily;
		m_callOutFontSize						= defaultCalloutFontSize;
		m_callOutFontStyle						= defaultCalloutFontStyle;
		m_isVisibleCallOutMultiplier			= defaultIsVisibleCalloutMultiplier;
		m_callOutMultiplierFontColor			= defaultCalloutMultiplierFontColor;
		m_callOutMultiplierFontFamily			= defaultCalloutMultiplierFontFamily;
		m_callOutMultiplierFontSize				= defaultCalloutMultiplierFontSize;
		m_callOutMultiplierFontStyle			= defaultCalloutMultiplierFontStyle;
		m_calloutArrowStyle						= defaultCalloutArrowStyle;
		// The arrow style, thickness and colour are the only callout settings that InitWithXml
		// loads without any gating flag.
		m_calloutArrowThickness					= defaultCalloutArrowThickness;
		m_CalloutArrowColor						= defaultCalloutArrowColor;
		m_calloutPaddingInMili					= defaultCalloutPaddingInMili;
		m_calloutMarginInMili 					= defaultCalloutMarginInMili;
	}

	/// <summary>
	/// Parses a serialized style. this() runs first, so the instance holds full defaults before any
	/// XML is applied. Malformed bytes or a root other than GlobalStyle leave those defaults in
	/// place. An exception thrown partway through InitWithXml leaves the fields assigned before it,
	/// with defaults for the rest.
	/// </summary>
	public Ins_StyleData(byte[] bytes) : this() {
		// Load xml
		XmlDocument xmlDoc = new XmlDocument();
		// With no resolver, the XmlDocument does not fetch external DTDs or entities named in the
		// input.
		xmlDoc.XmlResolver = null;
		// The using statement sits outside the try. A null array makes the MemoryStream
		// constructor throw there, and that exception reaches the caller.
		using (MemoryStream ms = new MemoryStream(bytes)) {
			try {
				xmlDoc.Load(ms);
				
				// A bare name evaluated from the document node matches only the root element, so
				// Count is 1 exactly when the root is named GlobalStyle.
				XmlNodeList styleMangerNodeList = xmlDoc.SelectNodes("GlobalStyle");
				if(styleMangerNodeList.Count == 1){ // pass only if there is an important node only.
					XmlElement rootElement = styleMangerNodeList.Item(0) as XmlElement;
					InitWithXml(rootElement);
				}
			}
			catch {

			}
		}
	}

	/// <summary>
	/// Unlike the byte[] overload there is no catch here. A FormatException from a malformed
	/// space-separated value, or any other throw in InitWithXml, propagates out of the constructor.
	/// The element passed must be the GlobalStyle-level element itself, not its document.
	/// </summary>
	public Ins_StyleData(XmlElement xmlElement) : this() {
		InitWithXml (xmlElement);
	}

	// ========== Methods for Setting Variables ==========

	public static string GetDefaultStyleId () {
		// "Default Style" + "_" + 1 gives "Default Style_1"; the int is converted with its own
		// ToString during concatenation.
		return INS_STYLEDATA_STYLE_NAME_DEFAULT + "_" + INS_STYLEDATA_STYLE_NAME_DEFAULT_VERSION;
	}

	/// <summary>
	/// Keeps the stored ID only if the preferences know it. Traced: an unknown ID with name
	/// "Default Style" or "" becomes ID "" and name "(Unknown)". An unknown ID with name "Roof"
	/// becomes ID "" and name "Roof". A known ID keeps both values unchanged. Fields are written
	/// directly, so no style-name notification fires.
	/// </summary>
	private void LoadIdAndName (string id, string name) {
		// id와 name이 둘 다 있어도 preference에 있는 id인지 판단하여 있으면 id가 정답. 없으면 Unknown style로..
		if (!Preferences.Instance.InstructionMakerPref.IsExistCustomStyleId (id)) {
			id = string.Empty;
			// name comes from GetAttribute, which returns an empty string rather than null for a
			// missing attribute, so Equals is never called on null here.
			if(name.Equals (INS_STYLEDATA_STYLE_NAME_DEFAULT) || string.IsNullOrEmpty (name))
			{
				name = INS_STYLEDATA_STYLE_NAME_TEMP;
			}
		}
		// And Default 이기 때문에, 저장없이 load 한다면 무조건 Unkown.. 이렇게로..
		m_id = id;
		m_name = name;
	}

	/// <summary>
	/// Setting the current value does nothing; only a real flip raises onChanged, so listeners see
	/// one event per transition. UpdateStyleNameToSave reads this flag to decide whether a save
	/// renames the style.
	/// </summary>
	public bool IsModified {
		get {
			return m_IsModified;
		}
		set {
			if(m_IsModified == value) {
				return; 
			}
			m_IsModified = value;
			NotifyChanged();
		}
	}

	/// <summary>
	/// Compared with m_id.Equals. A different ID raises onChangedStyleName, the same list the Name
	/// setter uses. Within this class m_id comes from GetDefaultStyleId or an attribute value, so
	/// it is never null here.
	/// </summary>
	public string ID {
		set {
			if (m_id.Equals (value)) {
				return;
			}
			m_id = value;
			NotifyChangedStyleName ();
		}
		get {
			return m_id;
		}
	}
	/// <summary>
	/// Same no-op rule as ID. WriteToXML writes this value as the Name attribute after
	/// UpdateStyleNameToSave may have replaced it.
	/// </summary>
	public string Name {
		set {
			if (m_name.Equals (value)) {
				return;
			}
			m_name = value;
			NotifyChangedStyleName ();
		}
		get {
			return m_name;
		}
	}

	// Padding Unit
	public Ins_StyleHelper.LengthUnitT PaddingUnit {
		// Only the unit changes here. No stored *InMili value is rescaled, and
		// onChangedPaddingUnit listeners receive the event with those values untouched.
		set {
			if(m_paddingUnit == value){
				return;
			}
			m_paddingUnit = value;
			NotifyChangedPaddingUnit();
		}
		get {
			return m_paddingUnit;
		}
	}

	// Page Background
	public bool IsPageUseBgColor {
		// Also decides what the PageBgColor and PageBgImage getters return, and whether
		// InitWithXml and WriteToXML handle the colour, image, display type and scale at all.
		set {
			if (m_isPageUseBgColor == value) {
				return;
			}
			m_isPageUseBgColor = value;
			NotifyChangedPageBackground();
		}
		get {
			return m_isPageUseBgColor;
		}
	}	public bool IsPageUseBorder {
		// Gates only the page border colour and thickness in XML I/O. PageBorderRadius is read and
		// written whatever this flag holds.
		set {
			if (m_isPageUseBorder == value) {
				return;
			}
			m_isPageUseBorder = value;
			NotifyChangedPageBackground ();
		}
		get {
			return m_isPageUseBorder;
		}
	}
	/// <summary>
	/// Unity's Color equality is approximate, so a change too small to register is ignored and
	/// raises nothing.
	/// </summary>
	public Color PageBgColor {
		set {
			if(m_pageBgColor == value){
				return;
			}
			m_pageBgColor = value;
			NotifyChangedPageBackground();
		}
		get {
			// Returns white while the background flag is off, whatever the stored colour is. The
			// stored colour survives and reappears when the flag is turned back on.
			if(m_isPageUseBgColor){
				return m_pageBgColor;
			}
			return Color.white;
		}
	}
	/// <summary>
	/// String == compares values, and null and "" count as different, so moving between them stores
	/// the new value and notifies once.
	/// </summary>
	public string PageBgImage {
		set {
			if(m_pageBgImage == value){
				return;
			}
			m_pageBgImage = value;
			NotifyChangedPageBackground();
		}
		get {
			// The image is tied to the background colour flag rather than to a flag of its own.
			// With the flag off this returns null; WriteToXML reads the image only inside its
			// flag-on branch.
			if(m_isPageUseBgColor){
				return m_pageBgImage;
			}
			return null;
		}
	}
	public Ins_ImageDisplayT PageBgImageDisplayType {
		set {
			if (m_pageBgImageDisplayType == value) {
				return;
			}
			m_pageBgImageDisplayType = value;
			NotifyChangedPageBackground ();
		}
		get {
			return m_pageBgImageDisplayType;
		}
	}
	/// <summary>
	/// float equality is exact, so any different value, however close, is stored and notifies.
	/// </summary>
	public float PageBgImageScale {
		set {
			if (m_pageBgImageScale == value) {
				return;
			}
			m_pageBgImageScale = value;
			NotifyChangedPageBackground ();
		}
		get {
			return m_pageBgImageScale;
		}
	}
	/// <summary>
	/// Returned unconditionally, unlike PageBgColor; the border flag does not mask the stored
	/// colour.
	/// </summary>
	public Color PageBorderColor {
		set {
			if(m_pageBorderColor == value){
				return;
			}
			m_pageBorderColor = value;
			NotifyChangedPageBackground();
		}
		get {
			return m_pageBorderColor;
		}
	}
	/// <summary>
	/// No range check: zero or negative thicknesses are stored as given and written out as is.
	/// </summary>
	public int PageBorderThickness {
		set {
			if(m_pageBorderThickness == value){
				return;
			}
			m_pageBorderThickness = value;
			NotifyChangedPageBackground();
		}
		get {
			return m_pageBorderThickness;
		}
	}
	/// <summary>
	/// The page border radius is saved and loaded regardless of IsPageUseBorder.
	/// </summary>
	public int PageBorderRadius {
		set {
			if(m_pageBorderRadius == value){
				return;
			}
			m_pageBorderRadius = value;
			NotifyChangedPageBackground();
		}
		get {
			return m_pageBorderRadius;
		}
	}
	/// <summary>
	/// Columns and rows share one colour and thickness. InitWithXml and WriteToXML handle those two
	/// values only when at least one of the flags is true.
	/// </summary>
	public bool IsPageUseLineSeparator_Columns {
		set {
			if (m_isPageUseLineSeparator_Columns == value) {
				return;
			}
			m_isPageUseLineSeparator_Columns = value;
			NotifyChangedPageBackground ();
		}
		get {
			return m_isPageUseLineSeparator_Columns;
		}
	}
	public bool IsPageUseLineSeparator_Rows {
		set {
			if (m_isPageUseLineSeparator_Rows == value) {
				return;
			}
			m_isPageUseLineSeparator_Rows = value;
			NotifyChangedPageBackground ();
		}
		get {
			return m_isPageUseLineSeparator_Rows;
		}
	}
	public Color PageLineSeparatorColor {
		set {
			if (m_pageLineSepratorColor == value) {
				return;
			}
			m_pageLineSepratorColor = value;
			NotifyChangedPageBackground();
		}
		get {
			return m_pageLineSepratorColor;
		}
	}
	/// <summary>
	/// The thickness is kept when both separator flags are off, but it is then left out of the
	/// saved file.
	/// </summary>
	public int PageLineSeparatorThickness {
		set {
			if (m_pageLineSeparatorThickness == value) {
				return;
			}
			m_pageLineSeparatorThickness = value;
			NotifyChangedPageBackground();
		}
		get {
			return m_pageLineSeparatorThickness;
		}
	}
	/// <summary>
	/// Unity's Vector2 equality is approximate. A spacing change notifies the page background list;
	/// no layout event is raised.
	/// </summary>
	public Vector2 PageSlotSpacingInMili {
		set {
			if (m_pageSlotSpacingInMili == value) {
				return;
			}
			m_pageSlotSpacingInMili = value;
			NotifyChangedPageBackground ();
		}
		get {
			return m_pageSlotSpacingInMili;
		}
	}

	// StepNumber
	public bool IsVisibleStepNumber {
		// Hiding the step number also drops its font and padding from the next save, because
		// WriteToXML writes only IsVisible for a hidden number.
		set {
			if (m_isVisibleStepNumber == value) {
				return;
			}
			m_isVisibleStepNumber = value;
			NotifyChangedStepNumber();
		}
		get {
			return m_isVisibleStepNumber;
		}
	}
	public int StepNumberFontSize {
		set {
			if(m_stepNumberFontSize == value){
				return;
			}
			m_stepNumberFontSize = value;
			NotifyChangedStepNumber();
		}
		get {
			return m_stepNumberFontSize;
		}
	}
	public Color StepNumberFontColor {
		set {
			if(m_stepNumberFontColor == value){
				return;
			}
			m_stepNumberFontColor = value;
			NotifyChangedStepNumber();
		}
		get {
			return m_stepNumberFontColor;
		}
	}
	/// <summary>
	/// String equality is by value. An empty family would be stored, but InitWithXml ignores an
	/// empty FontFamily attribute on reload.
	/// </summary>
	public string StepNumberFontFamily {
		set {
			if(m_stepNumberFontFamily == value){
				return;
			}
			m_stepNumberFontFamily = value;
			NotifyChangedStepNumber();
		}
		get {
			return m_stepNumberFontFamily;
		}
	}
	/// <summary>
	/// Saved with ToString as the member name and restored with Enum.Parse. An attribute that fails
	/// to parse becomes Normal rather than this property's Bold default.
	/// </summary>
	public FontStyle StepNumberFontStyle {
		set {
			if( m_stepNumberFontStyle == value){
				return;
			}
			m_stepNumberFontStyle = value;
			NotifyChangedStepNumber();
		}
		get {
			return m_stepNumberFontStyle;
		}
	}	public Vector4 StepNumberPaddingInMili {
		// Padding affects both the number's own rendering and the step layout, so both lists fire,
		// step number first.
		set {
			if (m_stepNumberPaddingInMili == value) {
				return;
			}
			m_stepNumberPaddingInMili = value;
			NotifyChangedStepNumber ();
			NotifyStepLayoutChanged ();
		}
		get {
			return m_stepNumberPaddingInMili;
		}
	}

	// PartsList

	public bool IsVisiblePartsList {
		// When false, InitWithXml skips every parts-list child element, and WriteToXML writes none
		// of them.
		set {
			if (m_isVisiblePartsList == value) {
				return;
			}
			m_isVisiblePartsList = value;
			NotifyChangedPartList ();
		}
		get {
			return m_isVisiblePartsList;
		}
	}
	/// <summary>
	/// The value is clamped after it is stored. Setting 0.05 stores 0.1. The equality check
	/// compares the raw value, so setting 0.05 again still reaches the clamp and notifies again.
	/// Setting 0.5 stores 0.5 unchanged. It raises onChangedPartList rather than the style list.
	/// </summary>
	public float PartsListPartScale {
		set {
			if(m_partsListPartScale == value){
				return;
			}
			m_partsListPartScale = value;
			if(m_partsListPartScale < 0.1f) {
				m_partsListPartScale = 0.1f;
			}
			NotifyChangedPartList(false);
		}
		get {
			return m_partsListPartScale;
		}
	}
	public bool IsPartsListUseBgColor {
		set {
			if(m_isPartsListUseBackground == value){
				return;
			}
			m_isPartsListUseBackground = value;
			NotifyChangedPartList();
		}
		get {
			return m_isPartsListUseBackground;
		}
	}
	public bool IsPartsListUseBorder {
		set {
			if (m_isPartsListUseBorder == value) {
				return;
			}
			m_isPartsListUseBorder = value;
			NotifyChangedPartList ();
		}
		get {
			return m_isPartsListUseBorder;
		}
	}
	public Color PartsListBgColor {
		set {
			if(m_partsListBgColor == value){
				return;
			}
			m_partsListBgColor = value;
			NotifyChangedPartList();
		}
		get {
			return m_partsListBgColor;
		}
	}
	/// <summary>
	/// Saved only when IsPartsListUseBorder is true, so a thickness set while the border is off
	/// reloads as the default 2.
	/// </summary>
	public int PartsListBorderThickness {
		set {
			if(m_partsListBorderThickness == value){
				return;
			}
			m_partsListBorderThickness = value;
			NotifyChangedPartList();
		}
		get {
			return m_partsListBorderThickness;
		}
	}
	public Color PartsListBorderColor {
		set {
			if(m_partsListBorderColor == value){
				return;
			}
			m_partsListBorderColor = value;
			NotifyChangedPartList();
		}
		get {
			return m_partsListBorderColor;
		}
	}
	public int PartsListBorderRadius {
		set {
			if(m_partsListBorderRadius == value){
				return;
			}
			m_partsListBorderRadius = value;
			NotifyChangedPartList();
		}
		get {
			return m_partsListBorderRadius;
		}
	}

	public int PartsListFontSize {
		set {
			if(m_partsListFontSize == value){
				return;
			}
			m_partsListFontSize = value;
			NotifyChangedPartList();
		}
		get {
			return m_partsListFontSize;
		}
	}		public Color PartsListFontColor {
		set {
			if(m_partsListFontColor == value){
				return;
			}
			m_partsListFontColor = value;
			NotifyChangedPartList();
		}
		get {
			return m_partsListFontColor;
		}
	}
	public string PartsListFontFamily {
		set {
			if(m_partsListFontFamily == value){
				return;
			}
			m_partsListFontFamily = value;
			NotifyChangedPartList();
		}
		get {
			return m_partsListFontFamily;
		}
	}
	public FontStyle PartsListFontStyle {
		set {
			if (m_partsListFontStyle == value) {
				return;
			}
			m_partsListFontStyle = value;
			NotifyChangedPartList ();
		}
		get {
			return m_partsListFontStyle;
		}
	}
	/// <summary>
	/// Offset, padding and spacing change sizes, so these three setters raise onChangedPartList,
	/// not the style list, and then onChangedStepLayout.
	/// </summary>
	public Vector2 PartsListFontOffsetInMili {
		set {
			if (m_partsListFontOffsetInMili == value) {
				return;
			}
			m_partsListFontOffsetInMili = value;
			NotifyChangedPartList (false);
			NotifyStepLayoutChanged ();
		}
		get {
			return m_partsListFontOffsetInMili;
		}
	}	public Vector4 PartsListPaddingInMili {
		set {
			if (m_partsListPaddingInMili == value) {
				return;
			}
			m_partsListPaddingInMili = value;
			NotifyChangedPartList (false);
			NotifyStepLayoutChanged ();
		}
		get {
			return m_partsListPaddingInMili;
		}
	}
	public Vector2 PartsListSpacingInMili {
		set {
			if (m_partsListSpacingInMili == value) {
				return;
			}
			m_partsListSpacingInMili = value;
			NotifyChangedPartList (false);
			NotifyStepLayoutChanged ();
		}
		get {
			return m_partsListSpacingInMili;
		}
	}

	//New Part Highlight
	public bool IsHighlightNewPart {
		// The highlight settings belong to the step preview, so all three setters notify
		// onChangedStepPreview rather than the parts list.
		set {
			if(m_isHighlightNewPart == value){
				return;
			}
			m_isHighlightNewPart = value;
			NotifyChangedStepPreview();
		}
		get {
			return m_isHighlightNewPart;
		}
	}
	public Color HighlightNewPartColor {
		set {
			if(m_highlightNewPartColor == value){
				return;
			}
			m_highlightNewPartColor = value;
			NotifyChangedStepPreview();
		}
		get {
			return m_highlightNewPartColor;
		}
	}
	/// <summary>
	/// Saved only while highlighting is on. On load, a missing or non-integer Thickness becomes 1.
	/// </summary>
	public int HighlightNewPartThickness {
		set {
			if(m_highlightNewPartThickness == value){
				return;
			}
			m_highlightNewPartThickness = value;
			NotifyChangedStepPreview();
		}
		get {
			return m_highlightNewPartThickness;
		}
	}

	//SubModel Preview
	public bool IsVisibleSubmodelPreview {
		// When false, InitWithXml skips the submodel Colors, Multiplier and Padding elements, and
		// WriteToXML writes only IsVisible.
		set {
			if (m_isVisibleSubmodelPreview == value) {
				return;
			}
			m_isVisibleSubmodelPreview = value;
			NotifyChangedSubModel ();
		}
		get {
			return m_isVisibleSubmodelPreview;
		}
	}	public bool IsVisibleSubmodelPreviewMultiplier {
		// Saved and loaded inside the Multiplier element. The font attributes beside it are kept
		// whatever value this flag holds.
		set {
			if (m_isVisibleSubmodelPreviewMultiplier == value) {
				return;
			}
			m_isVisibleSubmodelPreviewMultiplier = value;
			NotifyChangedSubModel ();
		}
		get {
			return m_isVisibleSubmodelPreviewMultiplier;
		}
	}
	/// <summary>
	/// Gates only the background colour in XML I/O; the border and radius have their own handling.
	/// </summary>
	public bool IsSubmodelPreviewUseBgColor {
		set {
			if(m_isSubmodelPreviewUseBackground == value){
				return;
			}
			m_isSubmodelPreviewUseBackground = value;
			NotifyChangedSubModel();
		}
		get {
			return m_isSubmodelPreviewUseBackground;
		}
	}
	/// <summary>
	/// Backs m_isSubmodelPreviewUseBorder. InitWithXml and WriteToXML use it to gate the submodel
	/// border colour and thickness.
	/// </summary>
	public bool IsSubmodelPreviewUseBorderColor {
		set {
			if (m_isSubmodelPreviewUseBorder == value) {
				return;
			}
			m_isSubmodelPreviewUseBorder = value;
			NotifyChangedSubModel ();
		}
		get {
			return m_isSubmodelPreviewUseBorder;
		}
	}
	public Color SubmodelPreviewBgColor {
		set {
			if(m_submodelPreviewBgColor == value){
				return;
			}
			m_submodelPreviewBgColor = value;
			NotifyChangedSubModel();
		}
		get {
			return m_submodelPreviewBgColor;
		}
	}
	public int SubmodelPreviewBorderThickness {
		set {
			if(m_submodelPreviewBorderThickness == value){
				return;
			}
			m_submodelPreviewBorderThickness = value;
			NotifyChangedSubModel();
		}
		get {
			return m_submodelPreviewBorderThickness;
		}
	}
	public Color SubmodelPreviewBorderColor {
		set {
			if(m_submodelPreviewBorderColor == value){
				return;
			}
			m_submodelPreviewBorderColor = value;
			NotifyChangedSubModel();
		}
		get {
			return m_submodelPreviewBorderColor;
		}
	}
	public int SubmodelPreviewBorderRadius {
		set {
			if(m_submodelPreviewBorderRadius == value){
				return;
			}
			m_submodelPreviewBorderRadius = value;
			NotifyChangedSubModel();
		}
		get {
			return m_submodelPreviewBorderRadius;
		}
	}	public int SubModelPreviewFontSize {
		// These four font setters back the submodel multiplier's font, which is stored in the
		// Multiplier element.
		set {
			if (m_submodelPreviewFontSize == value) {
				return;
			}
			m_submodelPreviewFontSize = value;
			NotifyChangedSubModel ();
		}
		get {
			return m_submodelPreviewFontSize;
		}
	}
	public Color SubModelPreviewFontColor {
		set {
			if (m_submodelPreviewFontColor == value) {
				return;
			}
			m_submodelPreviewFontColor = value;
			NotifyChangedSubModel ();
		}
		get {
			return m_submodelPreviewFontColor;
		}
	}
	public string SubModelPreviewFontFamily {
		set {
			if (m_submodelPreviewFontFamily == value) {
				return;
			}
			m_submodelPreviewFontFamily = value;
			NotifyChangedSubModel ();
		}
		get {
			return m_submodelPreviewFontFamily;
		}
	}
	public FontStyle SubModelPreviewFontStyle {
		set {
			if (m_submodelPreviewFontStyle == value) {
				return;
			}
			m_submodelPreviewFontStyle = value;
			NotifyChangedSubModel ();
		}
		get {
			return m_submodelPreviewFontStyle;
		}
	}
	/// <summary>
	/// Unlike parts-list padding, submodel padding notifies only the submodel style list and raises
	/// no step layout event.
	/// </summary>
	public Vector4 SubmodelPreviewPaddingInMili {
		set {
			if (m_submodelPreviewPaddingInMili == value) {
				return;
			}
			m_submodelPreviewPaddingInMili = value;
			NotifyChangedSubModel ();
		}
		get {
			return m_submodelPreviewPaddingInMili;
		}
	}

	/// <summary>
	/// Starts false in every new instance; within this class only this property sets it.
	/// </summary>
	public bool IsSubmodelCalloutAsRows {
		set {
			if (m_isSubmodelCalloutAsRows == value) {
				return;
			}
			m_isSubmodelCalloutAsRows = value;
			NotifyChangedCallout ();
		}
		get {
			return m_isSubmodelCalloutAsRows;
		}
	}
	public Ins_StyleHelper.ArrowStyleT CalloutArrowStyle {
		set {
			if (m_calloutArrowStyle == value) {
				return;
			}
			m_calloutArrowStyle = value;
			NotifyChangedCallout ();
		}
		get {
			return m_calloutArrowStyle;
		}
	}
	/// <summary>
	/// Loaded from ArrowStyle Thickness when it parses as an integer; otherwise the current value
	/// stays.
	/// </summary>
	public int CalloutArrowThickness {
		set {
			if (m_calloutArrowThickness == value) {
				return;
			}
			m_calloutArrowThickness = value;
			NotifyChangedCallout ();
		}
		get {
			return m_calloutArrowThickness;
		}
	}
	public Color CalloutArrowColor {
		set {
			if (m_CalloutArrowColor == value) {
				return;
			}
			m_CalloutArrowColor = value;
			NotifyChangedCallout ();
		}
		get {
			return m_CalloutArrowColor;
		}
	}
	public bool IsCallOutUseBgColor {
		set {
			if (m_isCallOutUseBackground == value) {
				return;
			}
			m_isCallOutUseBackground = value;
			NotifyChangedCallout ();
		}
		get {
			return m_isCallOutUseBackground;
		}
	}
	/// <summary>
	/// The divider colour and thickness are saved and loaded only while this is true.
	/// </summary>
	public bool IsCallOutShowDivider {
		set {
			if (m_isCallOutShowDivider == value) {
				return;
			}
			m_isCallOutShowDivider = value;
			NotifyChangedCallout ();
		}
		get {
			return m_isCallOutShowDivider;
		}
	}
	/// <summary>
	/// The field starts false, but the constructor sets it from defaultIsCalloutUseBorder, which is
	/// true.
	/// </summary>
	public bool IsCallOutUseBorder {
		set {
			if (m_isCallOutUseBorder == value) {
				return;
			}
			m_isCallOutUseBorder = value;
			NotifyChangedCallout ();
		}
		get {
			return m_isCallOutUseBorder;
		}
	}
	public Color CalloutBgColor {
		set {
			if (m_calloutBgColor == value) {
				return;
			}
			m_calloutBgColor = value;
			NotifyChangedCallout ();
		}
		get {
			return m_calloutBgColor;
		}
	}
	public int CalloutBorderThickness {
		set {
			if (m_calloutBorderThickness == value) {
				return;
			}
			m_calloutBorderThickness = value;
			NotifyChangedCallout ();
		}
		get {
			return m_calloutBorderThickness;
		}
	}
	public Color CalloutBorderColor {
		set {
			if (m_calloutBorderColor == value) {
				return;
			}
			m_calloutBorderColor = value;
			NotifyChangedCallout ();
		}
		get {
			return m_calloutBorderColor;
		}
	}
	/// <summary>
	/// Radius sits outside the border flag in XML I/O, so it is saved even when no border is drawn.
	/// </summary>
	public int CalloutBorderRadius {
		set {
			if (m_calloutBorderRadius == value) {
				return;
			}
			m_calloutBorderRadius = value;
			NotifyChangedCallout ();
		}
		get {
			return m_calloutBorderRadius;
		}
	}
	/// <summary>
	/// This is the only callout setter that passes false, so it alone raises onChangedCallout.
	/// </summary>
	public float CalloutItemScale {
		set {
			if (m_calloutPreviewItemScale == value) {
				return;
			}
			m_calloutPreviewItemScale = value;
			NotifyChangedCallout (false);
		}
		get {
			return m_calloutPreviewItemScale;
		}
	}	public int CalloutDividerThickness {
		set {
			if (m_calloutDividerThickness == value) {
				return;
			}
			m_calloutDividerThickness = value;
			NotifyChangedCallout ();
		}
		get {
			return m_calloutDividerThickness;
		}
	}
	/// <summary>
	/// The public m_calloutDividerColor field can also be changed directly, without this
	/// notification.
	/// </summary>
	public Color CalloutDividerColor {
		set {
			if (m_calloutDividerColor == value) {
				return;
			}
			m_calloutDividerColor = value;
			NotifyChangedCallout ();
		}
		get {
			return m_calloutDividerColor;
		}
	}



	public int CallOutFontSize {
		set {
			if(m_callOutFontSize == value){
				return;
			}
			m_callOutFontSize = value;
			NotifyChangedCallout();
		}
		get {
			return m_callOutFontSize;
		}
	}
	public Color CallOutFontColor {
		set {
			if(m_callOutFontColor == value){
				return;
			}
			m_callOutFontColor = value;
			NotifyChangedCallout();
		}
		get {
			return m_callOutFontColor;
		}
	}		public string CallOutFontFamily {
		set {
			if(m_callOutFontFamily == value){
				return;
			}
			m_callOutFontFamily = value;
			NotifyChangedCallout();
		}
		get {
			return m_callOutFontFamily;
		}
	}
	public FontStyle CallOutFontStyle {
		set {
			if (m_callOutFontStyle == value) {
				return;
			}
			m_callOutFontStyle = value;
			NotifyChangedCallout ();
		}
		get {
			return m_callOutFontStyle;
		}
	}
	/// <summary>
	/// Decides both whether WriteToXML writes the multiplier's font attributes and whether
	/// InitWithXml reads them.
	/// </summary>
	public bool IsVisibleCallOutMultiplier {
		set {
			if (m_isVisibleCallOutMultiplier == value) {
				return;
			}
			m_isVisibleCallOutMultiplier = value;
			NotifyChangedCallout ();
		}
		get {
			return m_isVisibleCallOutMultiplier;
		}
	}
	public int CallOutMultiplierFontSize {
		set {
			if(m_callOutMultiplierFontSize == value){
				return;
			}
			m_callOutMultiplierFontSize = value;
			NotifyChangedCallout();
		}
		get {
			return m_callOutMultiplierFontSize;
		}
	}
	public Color CallOutMultiplierFontColor {
		set {
			if(m_callOutMultiplierFontColor == value){
				return;
			}
			m_callOutMultiplierFontColor = value;
			NotifyChangedCallout();
		}
		get {
			return m_callOutMultiplierFontColor;
		}
	}
	/// <summary>
	/// Saved only while IsVisibleCallOutMultiplier is true, so a hidden multiplier reloads with the
	/// default family.
	/// </summary>
	public string CallOutMultiplierFontFamily {
		set {
			if(m_callOutMultiplierFontFamily == value){
				return;
			}
			m_callOutMultiplierFontFamily = value;
			NotifyChangedCallout();
		}
		get {
			return m_callOutMultiplierFontFamily;
		}
	}
	public FontStyle CallOutMultiplierFontStyle {
		set {
			if (m_callOutMultiplierFontStyle == value) {
				return;
			}
			m_callOutMultiplierFontStyle = value;
			NotifyChangedCallout ();
		}
		get {
			return m_callOutMultiplierFontStyle;
		}
	}

	/// <summary>
	/// Callout padding and margin notify only the callout style list; no step layout event is
	/// raised for them.
	/// </summary>
	public Vector4 CalloutPaddingInMili {
		set {
			if (m_calloutPaddingInMili == value) {
				return;
			}
			m_calloutPaddingInMili = value;
			NotifyChangedCallout ();
		}
		get {
			return m_calloutPaddingInMili;
		}
	}
	public Vector2 CalloutMarginInMili {
		set {
			if (m_calloutMarginInMili == value) {
				return;
			}
			m_calloutMarginInMili = value;
			NotifyChangedCallout ();
		}
		get {
			return m_calloutMarginInMili;
		}
	}

	// Length, Color, Size guides.
	public bool IsPartSizeGuideUseBgColor {
		set {
			if (m_isPartSizeGuideUseBackground == value) {
				return;
			}
			m_isPartSizeGuideUseBackground = value;
			NotifyChangedPartSizeGuide ();
		}
		get {
			return m_isPartSizeGuideUseBackground;
		}
	}
	/// <summary>
	/// Gates the size guide border colour and thickness in XML; the radius is handled separately.
	/// </summary>
	public bool IsPartSizeGuideUseBorder {
		set {
			if (m_isPartSizeGuideUseBorder == value) {
				return;
			}
			m_isPartSizeGuideUseBorder = value;
			NotifyChangedPartSizeGuide ();
		}
		get {
			return m_isPartSizeGuideUseBorder;
		}
	}
	public Color PartSizeGuideBgColor {
		set {
			if(m_PartSizeGuideBgColor == value){
				return;
			}
			m_PartSizeGuideBgColor = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideBgColor;
		}
	}
	public int PartSizeGuideBorderThickness {
		set {
			if(m_PartSizeGuideBorderThickness == value){
				return;
			}
			m_PartSizeGuideBorderThickness = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideBorderThickness;
		}
	}
	public Color PartSizeGuideBorderColor {
		set {
			if(m_PartSizeGuideBorderColor == value){
				return;
			}
			m_PartSizeGuideBorderColor = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideBorderColor;
		}
	}
	public int PartSizeGuideBorderRadius {
		set {
			if(m_PartSizeGuideBorderRadius == value){
				return;
			}
			m_PartSizeGuideBorderRadius = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideBorderRadius;
		}
	}

	/// <summary>
	/// Size guide fonts are saved unconditionally in the Font element, since this section has no
	/// visibility flag.
	/// </summary>
	public int PartSizeGuideFontSize {
		set {
			if(m_PartSizeGuideFontSize == value){
				return;
			}
			m_PartSizeGuideFontSize = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideFontSize;
		}
	}
	public Color PartSizeGuideFontColor {
		set {
			if(m_PartSizeGuideFontColor == value){
				return;
			}
			m_PartSizeGuideFontColor = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideFontColor;
		}
	}
	public string PartSizeGuideFontFamily {
		set {
			if(m_PartSizeGuideFontFamily == value){
				return;
			}
			m_PartSizeGuideFontFamily = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideFontFamily;
		}
	}
	public FontStyle PartSizeGuideFontStyle {
		set {
			if (m_PartSizeGuideFontStyle == value) {
				return;
			}
			m_PartSizeGuideFontStyle = value;
			NotifyChangedPartSizeGuide ();
		}
		get {
			return m_PartSizeGuideFontStyle;
		}
	}

	public Vector4 PartSizeGuidePaddingInMili {
		set {
			if (m_PartSizeGuidePaddingInMili == value) {
				return;
			}
			m_PartSizeGuidePaddingInMili = value;
			NotifyChangedPartSizeGuide ();
		}
		get {
			return m_PartSizeGuidePaddingInMili;
		}
	}
	public Vector2 PartSizeGuideAssemblyMarginInMili {
		set {
			if (m_PartSizeGuideAssemblyMarginInMili == value) {
				return;
			}
			m_PartSizeGuideAssemblyMarginInMili = value;
			NotifyChangedPartSizeGuide ();
		}
		get {
			return m_PartSizeGuideAssemblyMarginInMili;
		}
	}

// Length Indicator

	public bool IsPartSizeGuideUseLengthIndicator {
		// When false, InitWithXml skips every other LengthIndicator attribute and WriteToXML
		// writes only IsUseIndicator, so the background, border and font settings reload at their
		// defaults.
		set {
			if (m_isPartSizeGuideUseLengthIndicator == value) {
				return;
			}
			m_isPartSizeGuideUseLengthIndicator = value;
			NotifyChangedPartSizeGuide ();
		}
		get {
			return m_isPartSizeGuideUseLengthIndicator;
		}
	}

	public bool IsPartSizeGuideUseLengthBgColor {
		set {
			if (m_isPartSizeGuideUseLengthBackground == value) {
				return;
			}
			m_isPartSizeGuideUseLengthBackground = value;
			NotifyChangedPartSizeGuide ();
		}
		get {
			return m_isPartSizeGuideUseLengthBackground;
		}
	}
	public bool IsPartSizeGuideUseLengthBorder {
		set {
			if (m_isPartSizeGuideUseLengthBorder == value) {
				return;
			}
			m_isPartSizeGuideUseLengthBorder = value;
			NotifyChangedPartSizeGuide ();
		}
		get {
			return m_isPartSizeGuideUseLengthBorder;
		}
	}
	/// <summary>
	/// The length indicator background starts off, so this colour is not saved until
	/// IsPartSizeGuideUseLengthBgColor is turned on.
	/// </summary>
	public Color PartSizeGuideLengthBgColor {
		set {
			if(m_PartSizeGuideLengthBgColor == value){
				return;
			}
			m_PartSizeGuideLengthBgColor = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideLengthBgColor;
		}
	}
	public int PartSizeGuideLengthBorderThickness {
		set {
			if(m_PartSizeGuideLengthBorderThickness == value){
				return;
			}
			m_PartSizeGuideLengthBorderThickness = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideLengthBorderThickness;
		}
	}
	public Color PartSizeGuideLengthBorderColor {
		set {
			if(m_PartSizeGuideLengthBorderColor == value){
				return;
			}
			m_PartSizeGuideLengthBorderColor = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideLengthBorderColor;
		}
	}



	public int PartSizeGuideLengthFontSize {
		set {
			if(m_PartSizeGuideLengthFontSize == value){
				return;
			}
			m_PartSizeGuideLengthFontSize = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideLengthFontSize;
		}
	}
	/// <summary>
	/// The default (0, 0.57, 1) differs from the other guide fonts, which default to black.
	/// </summary>
	public Color PartSizeGuideLengthFontColor {
		set {
			if(m_PartSizeGuideLengthFontColor == value){
				return;
			}
			m_PartSizeGuideLengthFontColor = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideLengthFontColor;
		}
	}
	public string PartSizeGuideLengthFontFamily {
		set {
			if(m_PartSizeGuideLengthFontFamily == value){
				return;
			}
			m_PartSizeGuideLengthFontFamily = value;
			NotifyChangedPartSizeGuide();
		}
		get {
			return m_PartSizeGuideLengthFontFamily;
		}
	}

	public FontStyle PartSizeGuideLengthFontStyle {
		set {
			if (m_PartSizeGuideLengthFontStyle == value) {
				return;
			}
			m_PartSizeGuideLengthFontStyle = value;
			NotifyChangedPartSizeGuide ();
		}
		get {
			return m_PartSizeGuideLengthFontStyle;
		}
	}

	/// <summary>
	/// Colour guide setters all share onChangedPartColorGuide; this section has no style/content
	/// split.
	/// </summary>
	public bool IsPartColorGuideUseBgColor {
		set {
			if (m_isPartColorGuideUseBackground == value) {
				return;
			}
			m_isPartColorGuideUseBackground = value;
			NotifyChangedPartColorGuide ();
		}
		get {
			return m_isPartColorGuideUseBackground;
		}
	}
	/// <summary>
	/// Gates the colour guide border colour and thickness in XML I/O.
	/// </summary>
	public bool IsPartColorGuideUseBorder {
		set {
			if (m_isPartColorGuideUseBorder == value) {
				return;
			}
			m_isPartColorGuideUseBorder = value;
			NotifyChangedPartColorGuide ();
		}
		get {
			return m_isPartColorGuideUseBorder;
		}
	}
	public Color PartColorGuideBgColor {
		set {
			if(m_PartColorGuideBgColor == value){
				return;
			}
			m_PartColorGuideBgColor = value;
			NotifyChangedPartColorGuide();
		}
		get {
			return m_PartColorGuideBgColor;
		}
	}
	public int PartColorGuideBorderThickness {
		set {
			if(m_PartColorGuideBorderThickness == value){
				return;
			}
			m_PartColorGuideBorderThickness = value;
			NotifyChangedPartColorGuide();
		}
		get {
			return m_PartColorGuideBorderThickness;
		}
	}
	public Color PartColorGuideBorderColor {
		set {
			if(m_PartColorGuideBorderColor == value){
				return;
			}
			m_PartColorGuideBorderColor = value;
			NotifyChangedPartColorGuide();
		}
		get {
			return m_PartColorGuideBorderColor;
		}
	}
	/// <summary>
	/// Stored without range checks; negative radii are kept and written as given.
	/// </summary>
	public int PartColorGuideBorderRadius {
		set {
			if(m_PartColorGuideBorderRadius == value){
				return;
			}
			m_PartColorGuideBorderRadius = value;
			NotifyChangedPartColorGuide();
		}
		get {
			return m_PartColorGuideBorderRadius;
		}
	}

	/// <summary>
	/// Read and written independently of the neighbouring font attributes, so hiding the name still
	/// keeps its font settings in the saved file.
	/// </summary>
	public bool IsVisiblePartColorGuideColorName {
		set {
			if(m_IsVisiblePartColorGuideColorName == value){
				return;
			}
			m_IsVisiblePartColorGuideColorName = value;
			NotifyChangedPartColorGuide();
		}
		get {
			return m_IsVisiblePartColorGuideColorName;
		}
	}
	public int PartColorGuideFontSize {
		set {
			if(m_PartColorGuideFontSize == value){
				return;
			}
			m_PartColorGuideFontSize = value;
			NotifyChangedPartColorGuide();
		}
		get {
			return m_PartColorGuideFontSize;
		}
	}
	public Color PartColorGuideFontColor {
		set {
			if(m_PartColorGuideFontColor == value){
				return;
			}
			m_PartColorGuideFontColor = value;
			NotifyChangedPartColorGuide();
		}
		get {
			return m_PartColorGuideFontColor;
		}
	}
	public string PartColorGuideFontFamily {
		set {
			if(m_PartColorGuideFontFamily == value){
				return;
			}
			m_PartColorGuideFontFamily = value;
			NotifyChangedPartColorGuide();
		}
		get {
			return m_PartColorGuideFontFamily;
		}
	}
	/// <summary>
	/// As elsewhere, a missing FontStyle attribute loads as Normal, which matches this property's
	/// default.
	/// </summary>
	public FontStyle PartColorGuideFontStyle {
		set {
			if (m_PartColorGuideFontStyle == value) {
				return;
			}
			m_PartColorGuideFontStyle = value;
			NotifyChangedPartColorGuide ();
		}
		get {
			return m_PartColorGuideFontStyle;
		}
	}

	// Padding & Margin
	public Vector4 PartColorGuidePaddingInMili {
		set {
			if (m_PartColorGuidePaddingInMili == value) {
				return;
			}
			m_PartColorGuidePaddingInMili = value;
			NotifyChangedPartColorGuide();
		}
		get {
			return m_PartColorGuidePaddingInMili;
		}
	}
	/// <summary>
	/// Not a padding vector: x and y come from separate Horizontal and Vertical attributes.
	/// </summary>
	public Vector2 PartColorGuideAssemblyMarginInMili {
		set {
			if (m_PartColorGuideAssemblyMarginInMili == value) {
				return;
			}
			m_PartColorGuideAssemblyMarginInMili = value;
			NotifyChangedPartColorGuide ();
		}
		get {
			return m_PartColorGuideAssemblyMarginInMili;
		}
	}


	// ========== Methods for Sending Changed Messages ==========

	public void NotifyChangedAll () {
		// Fires twelve notifications in a fixed order. The three sections with a style/content
		// split are called with false, so onChangedPartList, onChangedSubModel and
		// onChangedCallout fire while their *Style lists do not.
		NotifyChanged ();
		NotifyChangedStyleName ();
		NotifyChangedPaddingUnit ();
		NotifyStepLayoutChanged ();
		NotifyChangedStepPreview ();
		NotifyChangedPageBackground ();
		NotifyChangedStepNumber ();
		NotifyChangedPartList (false);
		NotifyChangedSubModel (false);
		NotifyChangedPartSizeGuide ();
		NotifyChangedPartColorGuide ();
		NotifyChangedCallout (false);
	}

	/// <summary>
	/// Each Notify* method hands one static list to EventDelegate.Execute; nothing here records
	/// which instance raised it.
	/// </summary>
	public void NotifyChanged () {
		EventDelegate.Execute (onChanged);
	}

	/// <summary>
	/// Fired by both the ID and the Name setter, so a save that renames a modified style can raise
	/// it twice.
	/// </summary>
	public void NotifyChangedStyleName () {
		EventDelegate.Execute (onChangedStyleName);
	}

	public void NotifyChangedPaddingUnit () {
		EventDelegate.Execute (onChangedPaddingUnit);
	}

	/// <summary>
	/// Also fired from four setters after their section's own list, never before it.
	/// </summary>
	public void NotifyStepLayoutChanged () {
		EventDelegate.Execute (onChangedStepLayout);
	}

	public void NotifyChangedStepPreview () {
		EventDelegate.Execute (onChangedStepPreview);
	}

	public void NotifyChangedPageBackground () {
		EventDelegate.Execute (onChangedPageBackground);
	}

	public void NotifyChangedStepNumber () {
		EventDelegate.Execute (onChangedStepNumber);
	}

	/// <summary>
	/// styleOnly true (the default) raises onChangedPartListStyle; false raises onChangedPartList.
	/// Each call fires exactly one of the two lists.
	/// </summary>
	public void NotifyChangedPartList (bool styleOnly = true) {
		if (styleOnly) {
			EventDelegate.Execute (onChangedPartListStyle);
		} else {
			EventDelegate.Execute (onChangedPartList);
		}
	}

	/// <summary>
	/// Same split as the parts list: true reaches onChangedSubModelStyle and false reaches
	/// onChangedSubModel.
	/// </summary>
	public void NotifyChangedSubModel (bool styleOnly = true) {
		if (styleOnly) {
			EventDelegate.Execute (onChangedSubModelStyle);
		} else {
			EventDelegate.Execute (onChangedSubModel);
		}
	}

	public void NotifyChangedPartSizeGuide () {
		EventDelegate.Execute (onChangedPartSizeGuide);
	}

	public void NotifyChangedPartColorGuide () {
		EventDelegate.Execute (onChangedPartColorGuide);
	}

	/// <summary>
	/// Same split as the parts list: CalloutItemScale and NotifyChangedAll pass false, and every
	/// other caller uses the default.
	/// </summary>
	public void NotifyChangedCallout (bool styleOnly = true) {
		if (styleOnly) {
			EventDelegate.Execute (onChangedCalloutStyle);
		} else {
			EventDelegate.Execute (onChangedCallout);
		}
	}

	// ========== STYLE XML I/O ==========

	//Parses an XML element and initializes the style settings
	private void InitWithXml (XmlElement parentElement) {

		// ID and Name go through LoadIdAndName first, so an ID the preferences do not know is
		// blanked before any other attribute is applied. Every section below assigns fields
		// directly rather than through setters, so the whole load raises no notifications.
		LoadIdAndName (parentElement.GetAttribute ("ID"),
			parentElement.GetAttribute ("Name"));

		// PaddingUnit must name a member. Enum.Parse throws on an empty string, so a file without
		// the attribute loads as Pixels.
		string att = parentElement.GetAttribute ("PaddingUnit");
		try{
			m_paddingUnit = (Ins_StyleHelper.LengthUnitT)Enum.Parse (typeof(Ins_StyleHelper.LengthUnitT), att);
		}
		catch{
			m_paddingUnit = Ins_StyleHelper.LengthUnitT.Pixels;
		}

		XmlElement element;
		XmlElement subElement;

		// Scratch values for the TryParse calls. Each is reused across sections and copied into a
		// field only when its own parse succeeds.
		bool 	valueBool;
		float 	valueFloat;
		int		valueInt;
		Color 	valueColor;

		// Sections are independent: a missing element is skipped and its fields keep their
		// constructor defaults.
		element = parentElement.SelectSingleNode ("Page") as XmlElement;
		if (element != null) {
			// page bgcolor
			subElement = element.SelectSingleNode ("Colors") as XmlElement;
			// Inside Colors, each flag is applied first, and the attributes that depend on it are
			// read only if the flag, as just loaded, is true.
			if (subElement != null) {
				att = subElement.GetAttribute ("IsUseBgColor");
				if(bool.TryParse(att, out valueBool)){
					m_isPageUseBgColor = valueBool;
				}
				// The getter reads the field set just above. A file with IsUseBgColor False leaves
				// the colour, image, display type and scale at their defaults even if those
				// attributes are present.
				if (IsPageUseBgColor) {
					att = subElement.GetAttribute ("BgColor");
					// MyColorUtil decides which text format is accepted; on failure the previous
					// colour stays.
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_pageBgColor = valueColor;
					}
					att = subElement.GetAttribute ("BgImage");
					if(!string.IsNullOrEmpty(att)){
						// The path is kept only if a file exists there when loading, with relative
						// paths resolved against the process's current directory. Otherwise
						// m_pageBgImage stays empty.
						if(File.Exists(att)) {
							m_pageBgImage = att;
						}
					}
					att = subElement.GetAttribute ("BgImageDisplayT");
					// WriteToXML omits BgImageDisplayT when there is no image. Enum.Parse then
					// throws on the empty string and the catch sets Center.
					try{
						Ins_ImageDisplayT imageDisplayT = (Ins_ImageDisplayT)Enum.Parse(typeof(Ins_ImageDisplayT), att);
						m_pageBgImageDisplayType = imageDisplayT;
					}
					catch{
						m_pageBgImageDisplayType = Ins_ImageDisplayT.Center;
					}
					att = subElement.GetAttribute ("BgImageScale");
					// float.TryParse uses the current culture, the same culture float.ToString
					// used when WriteToXML wrote the scale.
					if (float.TryParse (att, out valueFloat)) {
						m_pageBgImageScale = valueFloat;
					}
				}
				//page boarder
				att = subElement.GetAttribute ("IsUseBorder");
				// An absent IsUseBorder leaves the default false, which also skips the border
				// colour and thickness below.
				if(bool.TryParse(att, out valueBool)){
					m_isPageUseBorder = valueBool;
				}
				// Border colour and thickness load only when IsUseBorder is true; the radius below
				// loads regardless.
				if(IsPageUseBorder){
					att = subElement.GetAttribute ("BorderColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_pageBorderColor = valueColor;
					}
					att = subElement.GetAttribute ("BorderThickness");
					if(int.TryParse(att, out valueInt)){
						m_pageBorderThickness = valueInt;
					}
				}
				// Read unconditionally within Colors, matching WriteToXML, which always writes
				// BorderRadius.
				att = subElement.GetAttribute ("BorderRadius");
				if(int.TryParse(att, out valueInt)){
					m_pageBorderRadius = valueInt;
				}
				// enable separetor and color
					att = subElement.GetAttribute ("IsUseLineSeparatorColumns");
					// Both separator flags load unconditionally. An absent attribute leaves the
					// flag false from field initialization.
					if(bool.TryParse(att, out valueBool)){
						m_isPageUseLineSeparator_Columns = valueBool;
					}
					att = subElement.GetAttribute ("IsUseLineSeparatorRows");
					if(bool.TryParse(att, out valueBool)){
						m_isPageUseLineSeparator_Rows = valueBool;
					}
					// One shared colour and thickness serve both columns and rows; they are read
					// if either flag is on.
					if(IsPageUseLineSeparator_Columns || IsPageUseLineSeparator_Rows){
						att = subElement.GetAttribute ("LineSeperatorColor");
						if(MyColorUtil.TryParseStringToColor(att, out valueColor)){
							m_pageLineSepratorColor = valueColor;
						}
						att = subElement.GetAttribute ("LineSeperatorThickness");
						if(int.TryParse(att, out valueInt)){
							m_pageLineSeparatorThickness = valueInt;
						}
					}
				
			}
			// SlotSpacing is an attribute of Page itself, so it loads even when Colors is missing.
			att = element.GetAttribute ("SlotSpacing");
			if(!string.IsNullOrEmpty(att)){
				string[] pidArr = att.Split (' ');
				// Exactly two space-separated tokens are required. "3 4" gives (3, 4). "3", or "3
				// 4" with two spaces (three tokens), is ignored. float.Parse throws on a
				// non-numeric token, which ends the load at this point.
				if(pidArr.Length == 2){
					m_pageSlotSpacingInMili.x = float.Parse(pidArr[0]);
					m_pageSlotSpacingInMili.y = float.Parse (pidArr [1]);
				}
			}
		}
		// Step number
		element = parentElement.SelectSingleNode ("StepNumber") as XmlElement;
		if (element != null) {
			// An absent or non-boolean IsVisible keeps the current flag, true by default, so the
			// children below are still read.
			att = element.GetAttribute ("IsVisible");
			if (bool.TryParse (att, out valueBool)) {
				m_isVisibleStepNumber = valueBool;
			}
			// Nothing below is read while the step number is hidden, matching WriteToXML, which
			// writes no children in that case.
			if(IsVisibleStepNumber) {
				// The child is also named StepNumber. SelectSingleNode on element searches its
				// children, so this finds the inner element, not element itself.
				subElement = element.SelectSingleNode ("StepNumber") as XmlElement;
				if (subElement != null) {
					att = subElement.GetAttribute ("FontFamily");
					if (!string.IsNullOrEmpty (att)) {
						m_stepNumberFontFamily = att;
					}
					att = subElement.GetAttribute ("FontStyle");
					// A missing FontStyle throws in Enum.Parse and sets Normal, not the Bold of
					// defaultStepNumberFontStyle. The same pattern recurs in every font block
					// below.
					try{
						m_stepNumberFontStyle = (FontStyle)Enum.Parse (typeof(FontStyle), att);
					}
					catch{
						m_stepNumberFontStyle = FontStyle.Normal;
					}
					// int.TryParse rejects decimals, so "60.5" leaves the size unchanged rather
					// than truncating it.
					att = subElement.GetAttribute ("FontSize");
					if(int.TryParse(att, out valueInt)){
						m_stepNumberFontSize = valueInt;
					}
					att = subElement.GetAttribute ("FontColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_stepNumberFontColor = valueColor;
					}
				}
				subElement = element.SelectSingleNode ("Padding") as XmlElement;
				if (subElement != null) {
					// LRBT takes precedence. When it is present, only the four-token form is
					// accepted, and Horizontal and Vertical are not consulted even if the token
					// count is wrong.
					att = subElement.GetAttribute ("LRBT");
					if (!string.IsNullOrEmpty (att)) {
						string[] ssArr = att.Split (' ');
						// Tokens go to x, y, z and w in order: "1 2 3 4" gives (1, 2, 3, 4).
						if (ssArr.Length == 4) {
							m_stepNumberPaddingInMili.x = float.Parse (ssArr [0]);
							m_stepNumberPaddingInMili.y = float.Parse (ssArr [1]);
							m_stepNumberPaddingInMili.z = float.Parse (ssArr [2]);
							m_stepNumberPaddingInMili.w = float.Parse (ssArr [3]);
						}
					}else {
						// Fallback form: Horizontal fills x and y and Vertical fills z and w, each
						// with the full value. Horizontal 5 gives x = y = 5.
						att = subElement.GetAttribute ("Horizontal");
						if(float.TryParse(att, out valueFloat)){
							m_stepNumberPaddingInMili.x = m_stepNumberPaddingInMili.y = valueFloat;
						}
						att = subElement.GetAttribute ("Vertical");
						if(float.TryParse(att, out valueFloat)){
							m_stepNumberPaddingInMili.z = m_stepNumberPaddingInMili.w = valueFloat;
						}
					}
				}
			}
		}

		// PartsList
		element = parentElement.SelectSingleNode ("PartsList") as XmlElement;
		if (element != null) {
			// Parts-list visibility gates every child element below, the same way the step number
			// flag does.
			att = element.GetAttribute ("IsVisible");
			if (bool.TryParse (att, out valueBool)) {
				m_isVisiblePartsList = valueBool;
			}
			if (IsVisiblePartsList) {
				subElement = element.SelectSingleNode ("Colors") as XmlElement;
				if (subElement != null) {
					att = subElement.GetAttribute ("IsUseBgColor");
					if(bool.TryParse(att, out valueBool)){
						m_isPartsListUseBackground = valueBool;
					}

					// Uses the just-loaded background flag; with it false, any BgColor in the file
					// is ignored.
					if(IsPartsListUseBgColor){
						att = subElement.GetAttribute ("BgColor");
						if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
							m_partsListBgColor = valueColor;
						}
					}
					att = subElement.GetAttribute ("IsUseBorder");
					if(bool.TryParse(att, out valueBool)){
						m_isPartsListUseBorder = valueBool;
					}

					// Border colour and thickness depend on the just-loaded border flag; the
					// radius below does not.
					if(IsPartsListUseBorder){
						att = subElement.GetAttribute ("BorderColor");
						if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
							m_partsListBorderColor = valueColor;
						}
						att = subElement.GetAttribute ("BorderThickness");
						if(int.TryParse(att, out valueInt)){
							m_partsListBorderThickness = valueInt;
						}
					}
					att = subElement.GetAttribute ("BorderRadius");
					if(int.TryParse(att, out valueInt)){
						m_partsListBorderRadius = valueInt;
					}
				}
				// PartSize holds only the Scale attribute.
				subElement = element.SelectSingleNode ("PartSize") as XmlElement;
				if(subElement != null){
					// Scale is stored as read, without the 0.1 lower clamp that the
					// PartsListPartScale setter applies: a file with Scale 0.05 loads 0.05.
					att = subElement.GetAttribute ("Scale");
					if(float.TryParse(att, out valueFloat)){
						m_partsListPartScale = valueFloat;
					}
				}

				// Font settings for the parts list live in the PartCount element, together with
				// the FontOffset vector.
				subElement = element.SelectSingleNode ("PartCount") as XmlElement;
				if (subElement != null) {
					att = subElement.GetAttribute ("FontFamily");
					if (!string.IsNullOrEmpty (att)) {
						m_partsListFontFamily = att;
					}
					att = subElement.GetAttribute ("FontStyle");
					try{
						m_partsListFontStyle = (FontStyle)Enum.Parse (typeof(FontStyle), att);
					}
					catch{
						m_partsListFontStyle = FontStyle.Normal;
					}
					att = subElement.GetAttribute ("FontSize");
					if(int.TryParse(att, out valueInt)){
						m_partsListFontSize = valueInt;
					}
					att = subElement.GetAttribute ("FontColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_partsListFontColor = valueColor;
					}
					// FontOffset uses the same two-token, space-separated form as SlotSpacing:
					// "0.5 -1" gives (0.5, -1).
					att = subElement.GetAttribute ("FontOffset");
					if(!string.IsNullOrEmpty(att)){
						string[] offArr = att.Split (' ');
						if(offArr.Length == 2){
							m_partsListFontOffsetInMili.x = float.Parse(offArr[0]);
							m_partsListFontOffsetInMili.y = float.Parse(offArr[1]);
						}
					}
				}
				subElement = element.SelectSingleNode ("Padding") as XmlElement;
				if (subElement != null) {
					att = subElement.GetAttribute ("LRBT");
					if (!string.IsNullOrEmpty (att)) {
						string[] lrArr = att.Split (' ');
						if (lrArr.Length == 4) {
							m_partsListPaddingInMili.x = float.Parse (lrArr [0]);
							m_partsListPaddingInMili.y = float.Parse (lrArr [1]);
							m_partsListPaddingInMili.z = float.Parse (lrArr [2]);
							m_partsListPaddingInMili.w = float.Parse (lrArr [3]);
						}
					}else {
						// Unlike the other fallbacks, the parts list halves each value across its
						// two sides: Horizontal 5 gives x = y = 2.5, and Vertical 3 gives z = w =
						// 1.5.
						att = subElement.GetAttribute ("Horizontal");
						if(float.TryParse(att, out valueFloat)){
							m_partsListPaddingInMili.x = valueFloat / 2f;
							m_partsListPaddingInMili.y = valueFloat / 2f;
						}
						att = subElement.GetAttribute ("Vertical");
						if(float.TryParse(att, out valueFloat)){
							m_partsListPaddingInMili.z = valueFloat / 2f;
							m_partsListPaddingInMili.w = valueFloat / 2f;
						}
					}
				}
				subElement = element.SelectSingleNode ("Spacing") as XmlElement;
				if(subElement != null){
					att = subElement.GetAttribute ("Horizontal");
					if(float.TryParse(att, out valueFloat)){
						m_partsListSpacingInMili.x = valueFloat;
					}
					// Spacing x and y come from separate attributes, and either may be missing on
					// its own.
					att = subElement.GetAttribute ("Vertical");
					if(float.TryParse(att, out valueFloat)){
						m_partsListSpacingInMili.y = valueFloat;
					}
				}
			}
		}

		//New part highlight
		element = parentElement.SelectSingleNode ("NewPartHighlight") as XmlElement;
		// Highlight settings sit one level down, in NewPartHighlight/Highlight. If either element
		// is missing, the block is skipped and the field initializers stay.
		subElement = (element != null) ? element.SelectSingleNode ("Highlight") as XmlElement : null;
		if (subElement != null) {
			att = subElement.GetAttribute ("IsUseHighlight");
			if (bool.TryParse (att, out valueBool)) {
				m_isHighlightNewPart = valueBool;
			}
			if(IsHighlightNewPart) {
				att = subElement.GetAttribute ("Thickness");
				// While highlighting is on, a missing or non-integer Thickness sets 1, not the
				// initializer's 2.
				if(!int.TryParse(att, out valueInt)){
					valueInt = 1;
				}
				m_highlightNewPartThickness = valueInt;
				// The colour is read only while highlighting is on; otherwise the red initializer,
				// or an earlier value, stays.
				att = subElement.GetAttribute ("Color");
				if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
					m_highlightNewPartColor = valueColor;
				}
			}
		}

		// SubModel Preview
		element = parentElement.SelectSingleNode ("SubModelPreview") as XmlElement;
		if (element != null) {
			att = element.GetAttribute ("IsVisible");
			if (bool.TryParse (att, out valueBool)) {
				m_isVisibleSubmodelPreview = valueBool;
			}
			// When hidden, none of the Colors, Multiplier or Padding elements are read, leaving
			// constructor defaults.
			if (IsVisibleSubmodelPreview) {
				// background
				subElement = element.SelectSingleNode ("Colors") as XmlElement;
				if (subElement != null) {
					att = subElement.GetAttribute ("IsUseBgColor");
					if(bool.TryParse(att, out valueBool)){
						m_isSubmodelPreviewUseBackground = valueBool;
					}

					if(IsSubmodelPreviewUseBgColor){
						att = subElement.GetAttribute ("BgColor");
						if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
							m_submodelPreviewBgColor = valueColor;
						}
					}
					att = subElement.GetAttribute ("IsUseBorder");
					if(bool.TryParse(att, out valueBool)){
						m_isSubmodelPreviewUseBorder = valueBool;
					}

					// The just-loaded border flag gates the colour and thickness; the radius is
					// read just after, regardless.
					if(IsSubmodelPreviewUseBorderColor){
						att = subElement.GetAttribute ("BorderColor");
						if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
							m_submodelPreviewBorderColor = valueColor;
						}
						att = subElement.GetAttribute ("BorderThickness");
						if(int.TryParse(att, out valueInt)){
							m_submodelPreviewBorderThickness = valueInt;
						}
					}
					att = subElement.GetAttribute ("BorderRadius");
					if(int.TryParse(att, out valueInt)){
						m_submodelPreviewBorderRadius = valueInt;
					}
				}

				// The multiplier's IsVisible does not gate the font attributes after it; they load
				// either way, unlike the callout multiplier further down.
				subElement = element.SelectSingleNode ("Multiplier") as XmlElement;
				if (subElement != null) {
					att = subElement.GetAttribute ("IsVisible");
					if (bool.TryParse (att, out valueBool)) {
						m_isVisibleSubmodelPreviewMultiplier = valueBool;
					}
					att = subElement.GetAttribute ("FontFamily");
					if (!string.IsNullOrEmpty (att)) {
						m_submodelPreviewFontFamily = att;
					}
					att = subElement.GetAttribute ("FontStyle");
					try{
						m_submodelPreviewFontStyle = (FontStyle)Enum.Parse (typeof(FontStyle), att);
					}
					catch{
						m_submodelPreviewFontStyle = FontStyle.Normal;
					}
					att = subElement.GetAttribute ("FontSize");
					if(int.TryParse(att, out valueInt)){
						m_submodelPreviewFontSize = valueInt;
					}
					att = subElement.GetAttribute ("FontColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_submodelPreviewFontColor = valueColor;
					}
				}
				subElement = element.SelectSingleNode ("Padding") as XmlElement;
				if (subElement != null) {
					// The submodel padding keeps the same LRBT-first rule as the step number.
					att = subElement.GetAttribute ("LRBT");
					if (!string.IsNullOrEmpty (att)) {
						string[] lrArr = att.Split (' ');
						if (lrArr.Length == 4) {
							m_submodelPreviewPaddingInMili.x = float.Parse (lrArr [0]);
							m_submodelPreviewPaddingInMili.y = float.Parse (lrArr [1]);
							m_submodelPreviewPaddingInMili.z = float.Parse (lrArr [2]);
							m_submodelPreviewPaddingInMili.w = float.Parse (lrArr [3]);
						}
					}else {
						// The submodel fallback copies each value whole to both sides, without
						// halving: Horizontal 4 gives x = y = 4.
						att = subElement.GetAttribute ("Horizontal");
						if(float.TryParse(att, out valueFloat)){
							m_submodelPreviewPaddingInMili.x = valueFloat;
							m_submodelPreviewPaddingInMili.y = valueFloat;
						}
						att = subElement.GetAttribute ("Vertical");
						if(float.TryParse(att, out valueFloat)){
							m_submodelPreviewPaddingInMili.z = valueFloat;
							m_submodelPreviewPaddingInMili.w = valueFloat;
						}
					}
				}

			}
		}

		// SizeGuide
		element = parentElement.SelectSingleNode ("SizeGuide") as XmlElement;
		// The size guide has no visibility flag, so all its sub-elements load whenever SizeGuide
		// exists.
		if (element != null) {
			subElement = element.SelectSingleNode ("Colors") as XmlElement;
			if (subElement != null) {
				att = subElement.GetAttribute ("IsUseBgColor");
				if (bool.TryParse (att, out valueBool)) {
					m_isPartSizeGuideUseBackground = valueBool;
				}

				// The background colour follows the just-loaded flag, as in the other Colors
				// blocks.
				if (IsPartSizeGuideUseBgColor) {
					att = subElement.GetAttribute ("BgColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_PartSizeGuideBgColor = valueColor;
					}
				}
				att = subElement.GetAttribute ("IsUseBorder");
				if (bool.TryParse (att, out valueBool)) {
					m_isPartSizeGuideUseBorder = valueBool;
				}

				if (IsPartSizeGuideUseBorder) {
					att = subElement.GetAttribute ("BorderColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_PartSizeGuideBorderColor = valueColor;
					}
					att = subElement.GetAttribute ("BorderThickness");
					if (int.TryParse (att, out valueInt)) {
						m_PartSizeGuideBorderThickness = valueInt;
					}
				}
				att = subElement.GetAttribute ("BorderRadius");
				if (int.TryParse (att, out valueInt)) {
					m_PartSizeGuideBorderRadius = valueInt;
				}
			}

			// The guide's own Font element. Length indicator fonts are stored separately, in
			// LengthIndicator.
			subElement = element.SelectSingleNode ("Font") as XmlElement;
			if (subElement != null) {
				att = subElement.GetAttribute ("FontFamily");
				if (!string.IsNullOrEmpty (att)) {
					m_PartSizeGuideFontFamily = att;
				}
				att = subElement.GetAttribute("FontStyle");
				try{
					m_PartSizeGuideFontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), att);
				}
				catch{
					m_PartSizeGuideFontStyle = FontStyle.Normal;
				}
				att = subElement.GetAttribute ("FontSize");
				if (int.TryParse (att, out valueInt)) {
					m_PartSizeGuideFontSize = valueInt;
				}
				att = subElement.GetAttribute ("FontColor");
				if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
					m_PartSizeGuideFontColor = valueColor;
				}
			}
			// Same LRBT-first rule as the other sections, with full-value fallback.
			subElement = element.SelectSingleNode ("Padding") as XmlElement;
			if (subElement != null) {
				att = subElement.GetAttribute ("LRBT");
				if (!string.IsNullOrEmpty (att)) {
					string[] lrArr = att.Split (' ');
					if (lrArr.Length == 4) {
						m_PartSizeGuidePaddingInMili.x = float.Parse (lrArr [0]);
						m_PartSizeGuidePaddingInMili.y = float.Parse (lrArr [1]);
						m_PartSizeGuidePaddingInMili.z = float.Parse (lrArr [2]);
						m_PartSizeGuidePaddingInMili.w = float.Parse (lrArr [3]);
					}
				} else {
					att = subElement.GetAttribute ("Horizontal");
					if (float.TryParse (att, out valueFloat)) {
						m_PartSizeGuidePaddingInMili.x = valueFloat;
						m_PartSizeGuidePaddingInMili.y = valueFloat;
					}
					att = subElement.GetAttribute ("Vertical");
					if (float.TryParse (att, out valueFloat)) {
						m_PartSizeGuidePaddingInMili.z = valueFloat;
						m_PartSizeGuidePaddingInMili.w = valueFloat;
					}
				}
			}

			// AssemblyMargin loads Horizontal into x and Vertical into y; each attribute is
			// optional on its own.
			subElement = element.SelectSingleNode ("AssemblyMargin") as XmlElement;
			if (subElement != null) {
				att = subElement.GetAttribute ("Horizontal");
				if (float.TryParse (att, out valueFloat)) {
					m_PartSizeGuideAssemblyMarginInMili.x = valueFloat;
				}
				att = subElement.GetAttribute ("Vertical");
				if (float.TryParse (att, out valueFloat)) {
					m_PartSizeGuideAssemblyMarginInMili.y = valueFloat;
				}
			}
			
			// Length Indicator SizeGuide
			subElement = element.SelectSingleNode ("LengthIndicator") as XmlElement;
			// Nested in SizeGuide. Its font attributes belong to the length indicator and are
			// independent of the guide's Font element.
			if (subElement != null) {
				att = subElement.GetAttribute ("IsUseIndicator");
				if (bool.TryParse (att, out valueBool)) {
					m_isPartSizeGuideUseLengthIndicator = valueBool;
				}
				// IsUseIndicator false skips everything else in this element, including the font
				// settings.
				if (IsPartSizeGuideUseLengthIndicator) {
					att = subElement.GetAttribute ("IsUseBgColor");
					if (bool.TryParse (att, out valueBool)) {
						m_isPartSizeGuideUseLengthBackground = valueBool;
					}
					// The length background defaults to off, so BgColor here is read only when the
					// file sets IsUseBgColor True.
					if (IsPartSizeGuideUseLengthBgColor) {
						att = subElement.GetAttribute ("BgColor");
						if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
							m_PartSizeGuideLengthBgColor = valueColor;
						}
					}
					att = subElement.GetAttribute ("IsUseBorder");
					if (bool.TryParse (att, out valueBool)) {
						m_isPartSizeGuideUseLengthBorder = valueBool;
					}

					if (IsPartSizeGuideUseLengthBorder) {
						att = subElement.GetAttribute ("BorderColor");
						if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
							m_PartSizeGuideLengthBorderColor = valueColor;
						}
						att = subElement.GetAttribute ("BorderThickness");
						if (int.TryParse (att, out valueInt)) {
							m_PartSizeGuideLengthBorderThickness = valueInt;
						}
					}

					att = subElement.GetAttribute ("FontFamily");
					if (!string.IsNullOrEmpty (att)) {
						m_PartSizeGuideLengthFontFamily = att;
					}
					att = subElement.GetAttribute("FontStyle");
					try{
						m_PartSizeGuideLengthFontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), att);
					}
					catch{
						m_PartSizeGuideLengthFontStyle = FontStyle.Normal;
					}
					att = subElement.GetAttribute ("FontSize");
					if (int.TryParse (att, out valueInt)) {
						m_PartSizeGuideLengthFontSize = valueInt;
					}
					att = subElement.GetAttribute ("FontColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_PartSizeGuideLengthFontColor = valueColor;
					}
				}
			}
		}
			
		// ColorGuide
		element = parentElement.SelectSingleNode ("ColorGuide") as XmlElement;
		// The colour guide, like the size guide, is always loaded when present; it has no
		// visibility flag.
		if (element != null) {
			subElement = element.SelectSingleNode ("Colors") as XmlElement;
			if (subElement != null) {
				att = subElement.GetAttribute ("IsUseBgColor");
				if(bool.TryParse(att, out valueBool)){
					m_isPartColorGuideUseBackground = valueBool;
				}

				if(IsPartColorGuideUseBgColor){
					att = subElement.GetAttribute ("BgColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_PartColorGuideBgColor = valueColor;
					}
				}
				att = subElement.GetAttribute ("IsUseBorder");
				if(bool.TryParse(att, out valueBool)){
					m_isPartColorGuideUseBorder = valueBool;
				}

				if(IsPartColorGuideUseBorder){
					att = subElement.GetAttribute ("BorderColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_PartColorGuideBorderColor = valueColor;
					}
					att = subElement.GetAttribute ("BorderThickness");
					if(int.TryParse(att, out valueInt)){
						m_PartColorGuideBorderThickness = valueInt;
					}
				}
				att = subElement.GetAttribute ("BorderRadius");
				if(int.TryParse(att, out valueInt)){
					m_PartColorGuideBorderRadius = valueInt;
				}
			}

			subElement = element.SelectSingleNode ("Font") as XmlElement;
			if (subElement != null) {
				// Loads regardless of the other font attributes, which are read even when the name
				// is hidden.
				att = subElement.GetAttribute ("IsVisible");
				if(bool.TryParse(att, out valueBool)){
					m_IsVisiblePartColorGuideColorName = valueBool;
				}
				att = subElement.GetAttribute ("FontFamily");
				if (!string.IsNullOrEmpty (att)) {
					m_PartColorGuideFontFamily = att;
				}
				att = subElement.GetAttribute("FontStyle");
				try{
					m_PartColorGuideFontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), att);
				}
				catch{
					m_PartColorGuideFontStyle = FontStyle.Normal;
				}
				att = subElement.GetAttribute ("FontSize");
				if (int.TryParse (att, out valueInt)) {
					m_PartColorGuideFontSize = valueInt;
				}
				att = subElement.GetAttribute ("FontColor");
				if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
					m_PartColorGuideFontColor = valueColor;
				}
			}
			// Same LRBT-first padding rule as the size guide.
			subElement = element.SelectSingleNode ("Padding") as XmlElement;
			if (subElement != null) {
				att = subElement.GetAttribute ("LRBT");
				if (!string.IsNullOrEmpty (att)) {
					string[] lrArr = att.Split (' ');
					if (lrArr.Length == 4) {
						m_PartColorGuidePaddingInMili.x = float.Parse (lrArr [0]);
						m_PartColorGuidePaddingInMili.y = float.Parse (lrArr [1]);
						m_PartColorGuidePaddingInMili.z = float.Parse (lrArr [2]);
						m_PartColorGuidePaddingInMili.w = float.Parse (lrArr [3]);
					}
				}else {
					att = subElement.GetAttribute ("Horizontal");
					if(float.TryParse(att, out valueFloat)){
						m_PartColorGuidePaddingInMili.x = valueFloat;
						m_PartColorGuidePaddingInMili.y = valueFloat;
					}
					att = subElement.GetAttribute ("Vertical");
					if(float.TryParse(att, out valueFloat)){
						m_PartColorGuidePaddingInMili.z = valueFloat;
						m_PartColorGuidePaddingInMili.w = valueFloat;
					}
				}
			}
			// The colour guide assembly margin mirrors the size guide one: separate Horizontal and
			// Vertical attributes.
			subElement = element.SelectSingleNode ("AssemblyMargin") as XmlElement;
			if (subElement != null) {
				att = subElement.GetAttribute ("Horizontal");
				if (float.TryParse (att, out valueFloat)) {
					m_PartColorGuideAssemblyMarginInMili.x = valueFloat;
				}
				att = subElement.GetAttribute ("Vertical");
				if (float.TryParse (att, out valueFloat)) {
					m_PartColorGuideAssemblyMarginInMili.y = valueFloat;
				}
			}
		}
			
		// Callout
		element = parentElement.SelectSingleNode ("CallOut") as XmlElement;
		// The element is named CallOut, with a capital O, in both reader and writer. XPath names
		// are case-sensitive, so a differently cased name is not matched.
		if (element != null) {
			subElement = element.SelectSingleNode ("Colors") as XmlElement;
			if (subElement != null) {
				att = subElement.GetAttribute ("IsUseBgColor");
				if (bool.TryParse (att, out valueBool)) {
					m_isCallOutUseBackground = valueBool;
				}
				// The callout background flag defaults to true, so BgColor is read unless the file
				// sets IsUseBgColor False.
				if (IsCallOutUseBgColor) {
					att = subElement.GetAttribute ("BgColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_calloutBgColor = valueColor;
					}
				}
				att = subElement.GetAttribute ("IsUseBorder");
				if (bool.TryParse (att, out valueBool)) {
					m_isCallOutUseBorder = valueBool;
				}
				if (IsCallOutUseBorder) {
					att = subElement.GetAttribute ("BorderColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_calloutBorderColor = valueColor;
					}
					att = subElement.GetAttribute ("BorderThickness");
					if (int.TryParse (att, out valueInt)) {
						m_calloutBorderThickness = valueInt;
					}
				}
				att = subElement.GetAttribute ("BorderRadius");
				if (int.TryParse (att, out valueInt)) {
					m_calloutBorderRadius = valueInt;
				}
			}

			// Divider colour and thickness load when IsVisible parses true, or, when it is absent,
			// when the current flag is already true (the default).
			subElement = element.SelectSingleNode ("Divider") as XmlElement;
			if (subElement != null) {
				att = subElement.GetAttribute ("IsVisible");
				if (bool.TryParse (att, out valueBool)) {
					m_isCallOutShowDivider = valueBool;
				}
				if (IsCallOutShowDivider) {
					att = subElement.GetAttribute ("DividerColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_calloutDividerColor = valueColor;
					}
					att = subElement.GetAttribute ("DividerThickness");
					if (int.TryParse (att, out valueInt)) {
						m_calloutDividerThickness = valueInt;
					}
				}
			}

			// The callout step number font has no visibility flag and always loads.
			subElement = element.SelectSingleNode ("StepNumber") as XmlElement;
			if (subElement != null) {
				att = subElement.GetAttribute ("FontFamily");
				if (!string.IsNullOrEmpty (att)) {
					m_callOutFontFamily = att;
				}
				att = subElement.GetAttribute ("FontStyle");
				try{
					m_callOutFontStyle = (FontStyle)Enum.Parse (typeof(FontStyle), att);
				}
				catch{
					m_callOutFontStyle = FontStyle.Normal;
				}
				att = subElement.GetAttribute ("FontSize");
				if(int.TryParse(att, out valueInt)){
					m_callOutFontSize = valueInt;
				}
				att = subElement.GetAttribute ("FontColor");
				if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
					m_callOutFontColor = valueColor;
				}
			}
			subElement = element.SelectSingleNode ("Multiplier") as XmlElement;
			if (subElement != null) {
				att = subElement.GetAttribute ("IsVisible");
				if (bool.TryParse (att, out valueBool)) {
					m_isVisibleCallOutMultiplier = valueBool;
				}
				// Unlike the submodel multiplier, the callout multiplier's fonts load only while
				// it is visible.
				if(IsVisibleCallOutMultiplier) {
					att = subElement.GetAttribute ("FontFamily");
					if (!string.IsNullOrEmpty (att)) {
						m_callOutMultiplierFontFamily = att;
					}
					att = subElement.GetAttribute ("FontStyle");
					try{
						m_callOutMultiplierFontStyle = (FontStyle)Enum.Parse (typeof(FontStyle), att);
					}
					catch{
						m_callOutMultiplierFontStyle = FontStyle.Normal;
					}
					att = subElement.GetAttribute ("FontSize");
					if(int.TryParse(att, out valueInt)){
						m_callOutMultiplierFontSize = valueInt;
					}
					att = subElement.GetAttribute ("FontColor");
					if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
						m_callOutMultiplierFontColor = valueColor;
					}
				}
			}



			subElement = element.SelectSingleNode ("ArrowStyle") as XmlElement;
			if(subElement != null) {
				att = subElement.GetAttribute ("Style");
				try{
					m_calloutArrowStyle = (Ins_StyleHelper.ArrowStyleT)Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), att);
				}
				catch {
					// The only catch in this method that restores a default* field rather than a
					// fixed enum value; with the defaults shown that is TriangleEmpty.
					m_calloutArrowStyle = defaultCalloutArrowStyle;
				}
				att = subElement.GetAttribute ("Thickness");
				if (int.TryParse (att, out valueInt)) {
					m_calloutArrowThickness = valueInt;
				}
				att = subElement.GetAttribute ("Color");
				if (MyColorUtil.TryParseStringToColor (att, out valueColor)) {
					m_CalloutArrowColor = valueColor;
				}
			}
			subElement = element.SelectSingleNode ("Padding") as XmlElement;
			if (subElement != null) {
				// Same four-token LRBT rule, with full-value fallback for Horizontal and Vertical.
				att = subElement.GetAttribute ("LRBT");
				if (!string.IsNullOrEmpty (att)) {
					string[] lrArr = att.Split (' ');
					if (lrArr.Length == 4) {
						m_calloutPaddingInMili.x = float.Parse (lrArr [0]);
						m_calloutPaddingInMili.y = float.Parse (lrArr [1]);
						m_calloutPaddingInMili.z = float.Parse (lrArr [2]);
						m_calloutPaddingInMili.w = float.Parse (lrArr [3]);
					}
				}else {
					att = subElement.GetAttribute ("Horizontal");
					if(float.TryParse(att, out valueFloat)){
						m_calloutPaddingInMili.x = valueFloat;
						m_calloutPaddingInMili.y = valueFloat;
					}
					att = subElement.GetAttribute ("Vertical");
					if(float.TryParse(att, out valueFloat)){
						m_calloutPaddingInMili.z = valueFloat;
						m_calloutPaddingInMili.w = valueFloat;
					}
				}
			}
			// Margin x and y come from separate attributes; an unparsable one keeps its previous
			// value independently of the other.
			subElement = element.SelectSingleNode ("Margin") as XmlElement;
			if (subElement != null) {
				att = subElement.GetAttribute ("Horizontal");
				if (float.TryParse (att, out valueFloat)) {
					m_calloutMarginInMili.x = valueFloat;
				}
				att = subElement.GetAttribute ("Vertical");
				if (float.TryParse (att, out valueFloat)) {
					m_calloutMarginInMili.y = valueFloat;
				}
			}
		}
	}

	/// <summary>
	/// Runs at the start of every save. A modified style is written under the temporary name with
	/// an empty ID. The change goes through the setters, so onChangedStyleName can fire up to
	/// twice, and IsModified itself stays true.
	/// </summary>
	private void UpdateStyleNameToSave () {
		if (IsModified == true) {
			Name 	= Ins_StyleData.INS_STYLEDATA_STYLE_NAME_TEMP;
			ID 		= string.Empty;
		}
	}

	/// <summary>
	/// Writes attributes onto parentNode and appends one child element per section, in the same
	/// order InitWithXml reads them, from Page to CallOut. parentNode must be an XmlElement created
	/// by xmlDoc. Calling this twice on one node appends a second set of sections, and InitWithXml
	/// would read only the first.
	/// </summary>
	public void WriteToXML (XmlDocument xmlDoc, XmlNode parentNode) {
		// Must run before the ID and Name attributes are written; otherwise a modified style would
		// be saved under its old identity.
		UpdateStyleNameToSave ();

		(parentNode as XmlElement).SetAttribute ("ID", ID);
		(parentNode as XmlElement).SetAttribute ("Name", Name);
		(parentNode as XmlElement).SetAttribute ("PaddingUnit", PaddingUnit.ToString ());

		XmlElement element;
		XmlElement subElement;

		// Page
		element = xmlDoc.CreateElement ("Page");
		parentNode.AppendChild (element);
		subElement = xmlDoc.CreateElement ("Colors");
		element.AppendChild (subElement);
		subElement.SetAttribute ("IsUseBgColor", IsPageUseBgColor.ToString ());
		// Dependent attributes are written only when their flag is true. On reload the missing
		// attributes leave those fields at constructor defaults, so a colour chosen while its flag
		// was off is not kept in the file.
		if (IsPageUseBgColor) {
			subElement.SetAttribute ("BgColor", MyColorUtil.ColorToString (PageBgColor));
			// Image, display type and scale travel together. Without an image, neither display
			// type nor scale is saved, and the reader falls back to Center and the default scale.
			if (!string.IsNullOrEmpty (PageBgImage)) {
				subElement.SetAttribute ("BgImage", PageBgImage);
				subElement.SetAttribute ("BgImageDisplayT", PageBgImageDisplayType.ToString ());
				subElement.SetAttribute ("BgImageScale", PageBgImageScale.ToString());
			}
		}
		// Flags are written as bool.ToString ("True" or "False"), which bool.TryParse in
		// InitWithXml accepts.
		subElement.SetAttribute ("IsUseBorder", IsPageUseBorder.ToString ());
		if (IsPageUseBorder) {
			subElement.SetAttribute ("BorderColor", MyColorUtil.ColorToString (PageBorderColor));
			subElement.SetAttribute ("BorderThickness", PageBorderThickness.ToString ());
		}
		subElement.SetAttribute ("BorderRadius", PageBorderRadius.ToString());
		subElement.SetAttribute ("IsUseLineSeparatorColumns", IsPageUseLineSeparator_Columns.ToString());
		subElement.SetAttribute ("IsUseLineSeparatorRows", IsPageUseLineSeparator_Rows.ToString());
		if(IsPageUseLineSeparator_Columns || IsPageUseLineSeparator_Rows){
			subElement.SetAttribute("LineSeperatorColor", MyColorUtil.ColorToString(PageLineSeparatorColor));
			subElement.SetAttribute("LineSeperatorThickness", PageLineSeparatorThickness.ToString());
		}
		// The reader splits this value on a single space and requires exactly two parts.
		element.SetAttribute ("SlotSpacing", Ins_StyleHelper.StringFormatter.Vector2 (PageSlotSpacingInMili));
		
		// Step number
		element = xmlDoc.CreateElement ("StepNumber");
		parentNode.AppendChild (element);
		element.SetAttribute ("IsVisible", IsVisibleStepNumber.ToString ());
		// A hidden step number writes only IsVisible, so its font and padding are left out of the
		// file.
		if (IsVisibleStepNumber) {
			subElement = xmlDoc.CreateElement ("StepNumber");
			element.AppendChild (subElement);
			subElement.SetAttribute ("FontFamily", StepNumberFontFamily);
			subElement.SetAttribute ("FontStyle", StepNumberFontStyle.ToString());
			subElement.SetAttribute ("FontColor", MyColorUtil.ColorToString (StepNumberFontColor));
			subElement.SetAttribute ("FontSize", StepNumberFontSize.ToString ());
			subElement = xmlDoc.CreateElement ("Padding");
			element.AppendChild (subElement);
			// Padding is saved in the LRBT form, which InitWithXml checks before its
			// Horizontal/Vertical fallback.
			subElement.SetAttribute ("LRBT", Ins_StyleHelper.StringFormatter.Vector4 (StepNumberPaddingInMili)); 	
		}
		// PartsList
		element = xmlDoc.CreateElement ("PartsList");
		parentNode.AppendChild (element);
		// A hidden parts list writes only IsVisible, so its colours, scale, fonts, padding and
		// spacing are not saved.
		element.SetAttribute ("IsVisible", IsVisiblePartsList.ToString ());
		if (IsVisiblePartsList) {
			subElement = xmlDoc.CreateElement ("Colors");
			element.AppendChild (subElement);
			subElement.SetAttribute ("IsUseBgColor", IsPartsListUseBgColor.ToString ());
			if (IsPartsListUseBgColor) {
				subElement.SetAttribute ("BgColor", MyColorUtil.ColorToString (PartsListBgColor));
			}
			subElement.SetAttribute ("IsUseBorder", IsPartsListUseBorder.ToString ());
			if(IsPartsListUseBorder){
				subElement.SetAttribute ("BorderColor", MyColorUtil.ColorToString (PartsListBorderColor));
				subElement.SetAttribute ("BorderThickness", PartsListBorderThickness.ToString ());
			}
			subElement.SetAttribute ("BorderRadius", PartsListBorderRadius.ToString ());
			subElement = xmlDoc.CreateElement ("PartSize");
			element.AppendChild (subElement);
			// Scale is written with float.ToString in the current culture, matching the culture
			// float.TryParse uses on load.
			subElement.SetAttribute ("Scale", PartsListPartScale.ToString ());
			subElement = xmlDoc.CreateElement ("PartCount");
			element.AppendChild (subElement);
			subElement.SetAttribute ("FontSize", PartsListFontSize.ToString ());
			subElement.SetAttribute ("FontColor", MyColorUtil.ColorToString (PartsListFontColor));
			subElement.SetAttribute ("FontFamily", PartsListFontFamily);
			subElement.SetAttribute ("FontStyle", PartsListFontStyle.ToString());
			// FontOffset goes out as a two-part value, which the reader splits on a single space.
			subElement.SetAttribute ("FontOffset", Ins_StyleHelper.StringFormatter.Vector2 (PartsListFontOffsetInMili));
			subElement = xmlDoc.CreateElement ("Padding");
			element.AppendChild (subElement);
			// Written as LRBT, the form InitWithXml checks before its halving fallback, so the
			// padding is read back per side rather than halved.
			subElement.SetAttribute ("LRBT", Ins_StyleHelper.StringFormatter.Vector4 (PartsListPaddingInMili));
			subElement = xmlDoc.CreateElement ("Spacing");
			element.AppendChild (subElement);
			subElement.SetAttribute ("Horizontal", PartsListSpacingInMili.x.ToString());
			subElement.SetAttribute ("Vertical", PartsListSpacingInMili.y.ToString());
		}

		//New part highlight
		element = xmlDoc.CreateElement ("NewPartHighlight");
		parentNode.AppendChild (element);
		// The Highlight child is always written, so IsUseHighlight is present on reload even when
		// highlighting is off.
		subElement = xmlDoc.CreateElement ("Highlight");
		element.AppendChild (subElement);
		subElement.SetAttribute ("IsUseHighlight", IsHighlightNewPart.ToString ());
		if(IsHighlightNewPart) {
			// Thickness and colour are saved only while highlighting is on; otherwise the reader
			// keeps its initializers.
			subElement.SetAttribute ("Thickness", HighlightNewPartThickness.ToString());
			subElement.SetAttribute ("Color", MyColorUtil.ColorToString (HighlightNewPartColor));
		}

		// SubModel Preview
		element = xmlDoc.CreateElement ("SubModelPreview");
		parentNode.AppendChild (element);
		// A hidden submodel preview writes only IsVisible, mirroring the reader's gate.
		element.SetAttribute ("IsVisible", IsVisibleSubmodelPreview.ToString ());
		if (IsVisibleSubmodelPreview) {
			subElement = xmlDoc.CreateElement ("Colors");
			element.AppendChild (subElement);
			subElement.SetAttribute ("IsUseBgColor", IsSubmodelPreviewUseBgColor.ToString ());
			if(IsSubmodelPreviewUseBgColor){
				subElement.SetAttribute ("BgColor", MyColorUtil.ColorToString (SubmodelPreviewBgColor));
			}
			subElement.SetAttribute ("IsUseBorder", IsSubmodelPreviewUseBorderColor.ToString ());
			if(IsSubmodelPreviewUseBorderColor){
				subElement.SetAttribute ("BorderColor", MyColorUtil.ColorToString (SubmodelPreviewBorderColor));
				subElement.SetAttribute ("BorderThickness", SubmodelPreviewBorderThickness.ToString ());
			}
			// Radius is saved regardless of the border flag, as in every Colors block.
			subElement.SetAttribute ("BorderRadius", SubmodelPreviewBorderRadius.ToString());
			subElement = xmlDoc.CreateElement ("Multiplier");
			element.AppendChild (subElement);
			// Multiplier fonts are written even when the multiplier is hidden, matching the
			// reader, which loads them either way.
			subElement.SetAttribute ("IsVisible", IsVisibleSubmodelPreviewMultiplier.ToString ());
			subElement.SetAttribute ("FontSize", SubModelPreviewFontSize.ToString ());
			subElement.SetAttribute ("FontColor", MyColorUtil.ColorToString (SubModelPreviewFontColor));
			subElement.SetAttribute ("FontFamily", SubModelPreviewFontFamily);
			subElement.SetAttribute ("FontStyle", SubModelPreviewFontStyle.ToString());
			subElement = xmlDoc.CreateElement ("Padding");
			element.AppendChild (subElement);
			subElement.SetAttribute ("LRBT", Ins_StyleHelper.StringFormatter.Vector4 (SubmodelPreviewPaddingInMili));
		}

		// SizeGuide
		element = xmlDoc.CreateElement ("SizeGuide");
		parentNode.AppendChild (element);
		
		// The size guide, colour guide and callout sections have no visibility flag and are always
		// written in full, apart from their flag-gated colours.
		subElement = xmlDoc.CreateElement ("Colors");
		element.AppendChild (subElement);
		subElement.SetAttribute ("IsUseBgColor", IsPartSizeGuideUseBgColor.ToString ());
		if (IsPartSizeGuideUseBgColor) {
			subElement.SetAttribute ("BgColor", MyColorUtil.ColorToString (PartSizeGuideBgColor));
		}
		subElement.SetAttribute ("IsUseBorder", IsPartSizeGuideUseBorder.ToString ());
		if (IsPartSizeGuideUseBorder) {
			subElement.SetAttribute ("BorderColor", MyColorUtil.ColorToString (PartSizeGuideBorderColor));
			subElement.SetAttribute ("BorderThickness", PartSizeGuideBorderThickness.ToString ());
		}
		subElement.SetAttribute ("BorderRadius", PartSizeGuideBorderRadius.ToString ());

		subElement = xmlDoc.CreateElement ("Font");
		element.AppendChild (subElement);
		subElement.SetAttribute ("FontSize", PartSizeGuideFontSize.ToString ());
		subElement.SetAttribute ("FontColor", MyColorUtil.ColorToString (PartSizeGuideFontColor));
		subElement.SetAttribute ("FontFamily", PartSizeGuideFontFamily);
		subElement.SetAttribute ("FontStyle", PartSizeGuideFontStyle.ToString());

		subElement = xmlDoc.CreateElement ("Padding");
		element.AppendChild (subElement);
		subElement.SetAttribute ("LRBT", Ins_StyleHelper.StringFormatter.Vector4 (PartSizeGuidePaddingInMili));

		subElement = xmlDoc.CreateElement ("AssemblyMargin");
		element.AppendChild (subElement);
		// Margin components use plain float.ToString rather than the LRBT formatter; the reader
		// parses them with float.TryParse.
		subElement.SetAttribute ("Horizontal", PartSizeGuideAssemblyMarginInMili.x.ToString());
		subElement.SetAttribute ("Vertical", PartSizeGuideAssemblyMarginInMili.y.ToString());

		// Length Indicator
		subElement = xmlDoc.CreateElement ("LengthIndicator");
		// LengthIndicator is a child of SizeGuide, matching the reader's nested lookup.
		element.AppendChild (subElement);
		subElement.SetAttribute ("IsUseIndicator", IsPartSizeGuideUseLengthIndicator.ToString ());
		if (IsPartSizeGuideUseLengthIndicator) {
			subElement.SetAttribute ("IsUseBgColor", IsPartSizeGuideUseLengthBgColor.ToString ());
			if (IsPartSizeGuideUseLengthBgColor) {
				subElement.SetAttribute ("BgColor", MyColorUtil.ColorToString (PartSizeGuideLengthBgColor));
			}
			subElement.SetAttribute ("IsUseBorder", IsPartSizeGuideUseLengthBorder.ToString ());
			if (IsPartSizeGuideUseLengthBorder) {
				subElement.SetAttribute ("BorderColor", MyColorUtil.ColorToString (PartSizeGuideLengthBorderColor));
				subElement.SetAttribute ("BorderThickness", PartSizeGuideLengthBorderThickness.ToString ());
			}

			subElement.SetAttribute ("FontSize", PartSizeGuideLengthFontSize.ToString ());
			subElement.SetAttribute ("FontColor", MyColorUtil.ColorToString (PartSizeGuideLengthFontColor));
			subElement.SetAttribute ("FontFamily", PartSizeGuideLengthFontFamily);
			subElement.SetAttribute ("FontStyle", PartSizeGuideLengthFontStyle.ToString());
		}

		//ColorGuide
		element = xmlDoc.CreateElement ("ColorGuide");
		parentNode.AppendChild (element);
		subElement = xmlDoc.CreateElement ("Colors");
		element.AppendChild (subElement);
		// The colour guide Colors block follows the same flag-gating pattern as the size guide
		// block above.
		subElement.SetAttribute ("IsUseBgColor", IsPartColorGuideUseBgColor.ToString ());
		if (IsPartColorGuideUseBgColor) {
			subElement.SetAttribute ("BgColor", MyColorUtil.ColorToString (PartColorGuideBgColor));
		}
		subElement.SetAttribute ("IsUseBorder", IsPartColorGuideUseBorder.ToString ());
		if (IsPartColorGuideUseBorder) {
			subElement.SetAttribute ("BorderColor", MyColorUtil.ColorToString (PartColorGuideBorderColor));
			subElement.SetAttribute ("BorderThickness", PartColorGuideBorderThickness.ToString ());
		}
		subElement.SetAttribute ("BorderRadius", PartColorGuideBorderRadius.ToString ());
		
		subElement = xmlDoc.CreateElement ("Font");
		element.AppendChild (subElement);
		// The colour-name visibility is written next to the font settings, which are saved
		// whatever its value is.
		subElement.SetAttribute ("IsVisible", IsVisiblePartColorGuideColorName.ToString ());
		subElement.SetAttribute ("FontSize", PartColorGuideFontSize.ToString ());
		subElement.SetAttribute ("FontColor", MyColorUtil.ColorToString (PartColorGuideFontColor));
		subElement.SetAttribute ("FontFamily", PartColorGuideFontFamily);
		subElement.SetAttribute ("FontStyle", PartColorGuideFontStyle.ToString());
		subElement = xmlDoc.CreateElement ("Padding");
		element.AppendChild (subElement);
		subElement.SetAttribute ("LRBT", Ins_StyleHelper.StringFormatter.Vector4 (PartColorGuidePaddingInMili));
		subElement = xmlDoc.CreateElement ("AssemblyMargin");
		element.AppendChild (subElement);
		subElement.SetAttribute ("Horizontal", PartColorGuideAssemblyMarginInMili.x.ToString());
		subElement.SetAttribute ("Vertical", PartColorGuideAssemblyMarginInMili.y.ToString());

		// Callout
		element = xmlDoc.CreateElement ("CallOut");
		parentNode.AppendChild (element);
		subElement = xmlDoc.CreateElement ("Colors");
		element.AppendChild (subElement);
		// The callout background colour is saved only while the background flag is true.
		subElement.SetAttribute ("IsUseBgColor", IsCallOutUseBgColor.ToString ());
		if (IsCallOutUseBgColor) {
			subElement.SetAttribute ("BgColor", MyColorUtil.ColorToString (CalloutBgColor));
		}
		subElement.SetAttribute ("IsUseBorder", IsCallOutUseBorder.ToString ());
		if (IsCallOutUseBorder) {
			subElement.SetAttribute ("BorderColor", MyColorUtil.ColorToString (CalloutBorderColor));
			subElement.SetAttribute ("BorderThickness", CalloutBorderThickness.ToString ());
		}
		subElement.SetAttribute ("BorderRadius", CalloutBorderRadius.ToString ());
	
		subElement = xmlDoc.CreateElement ("Divider");
		element.AppendChild (subElement);
		// The divider colour and thickness are saved only while the divider is shown, matching the
		// reader.
		subElement.SetAttribute ("IsVisible", IsCallOutShowDivider.ToString ());
		if (IsCallOutShowDivider) {
			subElement.SetAttribute ("DividerColor", MyColorUtil.ColorToString (CalloutDividerColor));
			subElement.SetAttribute ("DividerThickness", CalloutDividerThickness.ToString ());
		}
		subElement = xmlDoc.CreateElement ("StepNumber");
		element.AppendChild (subElement);
		// The callout step number font is always written; the reader has no flag for it.
		subElement.SetAttribute ("FontSize", CallOutFontSize.ToString ());
		subElement.SetAttribute ("FontColor", MyColorUtil.ColorToString (CallOutFontColor));
		subElement.SetAttribute ("FontFamily", CallOutFontFamily);
		subElement.SetAttribute ("FontStyle", CallOutFontStyle.ToString());
		subElement = xmlDoc.CreateElement ("Multiplier");
		element.AppendChild (subElement);
		subElement.SetAttribute ("IsVisible", IsVisibleCallOutMultiplier.ToString ());
		// Only the callout multiplier drops its font attributes when hidden; the reader loads them
		// only when IsVisible is true.
		if(IsVisibleCallOutMultiplier) {
			subElement.SetAttribute ("FontSize", CallOutMultiplierFontSize.ToString ());
			subElement.SetAttribute ("FontColor", MyColorUtil.ColorToString (CallOutMultiplierFontColor));
			subElement.SetAttribute ("FontFamily", CallOutMultiplierFontFamily);
			subElement.SetAttribute ("FontStyle", CallOutMultiplierFontStyle.ToString());
		}
		subElement = xmlDoc.CreateElement ("ArrowStyle");
		element.AppendChild (subElement);
		// ArrowStyleT.ToString writes the member name, which Enum.Parse in InitWithXml turns back
		// into the same value.
		subElement.SetAttribute ("Style", CalloutArrowStyle.ToString ());
		subElement.SetAttribute ("Thickness", CalloutArrowThickness.ToString ());
		subElement.SetAttribute ("Color", MyColorUtil.ColorToString (CalloutArrowColor));
		subElement = xmlDoc.CreateElement ("Padding");
		element.AppendChild (subElement);
		subElement.SetAttribute ("LRBT", Ins_StyleHelper.StringFormatter.Vector4 (CalloutPaddingInMili));
		subElement = xmlDoc.CreateElement ("Margin");
		element.AppendChild (subElement);
		// Margin components use the default float format for the current culture, which
		// float.TryParse on load reads in the same culture.
		subElement.SetAttribute ("Horizontal", CalloutMarginInMili.x.ToString ());
		subElement.SetAttribute ("Vertical", CalloutMarginInMili.y.ToString ());
	}

}
