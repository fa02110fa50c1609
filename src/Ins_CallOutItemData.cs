/*
 * Holds one callout's data: its layout rectangle, its style overrides, the steps it shows, and its
 * arrows. It also reads and writes all of these as XML. Each style property returns the parent
 * instruction's global style while IsUseGlobalStyle is true. Setting any style property turns that
 * flag off, and turning it off first copies every global value into the local fields. Step and
 * arrow wrappers take this object and the current ParentSlotItemData when they are created, so
 * ParentSlotItemData must be set before SetCalloutSteps, InitWithXml or AddArrowData. Changes
 * reach listeners through the four delegates. The cached texture size is dropped only when data
 * changes, not when style changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Linq;

public class Ins_CallOutItemData : Ins_IContentItemData
{
	// m_CalloutRect 存的是callout layout的左上点和宽高, 单位为mm, dimention的定义是右手坐标系中的右上方
	Rect m_CalloutRect;
	/// <summary>
	/// Maximum number of callout items per line. It defaults to 0, and an unparsable XML value also
	/// resets it to 0.
	/// </summary>
	int m_calloutGridMaxPerLine = 0;
	
	/// <summary>
	/// When true, the style getters read from ParentInsData.StyleData and the m_ style fields below
	/// are ignored. InitWithXml writes this field directly, so loading does not trigger the copy
	/// from the global style.
	/// </summary>
	bool m_IsUseGlobalStyle = true;

	Ins_StyleHelper.ArrowStyleT m_arrowStyle;
	int m_arrowThickness;
	Color m_arrowColor;
	bool m_IsUseBackground = true;
	Color m_calloutBgColor;
	
	bool m_IsUseBorder = true;
	int m_borderThickness;
	Color m_borderColor;
	int m_borderRadius;

	bool m_IsShowDivider = true;
	int m_dividerThickness;
	Color m_dividerColor;

	float m_calloutItemScale;
	bool m_isSubmodelCalloutAsRows = true;

	// callout的texture size
	Vector2 m_StepItemTextureSize = new Vector2();
	/// <summary>
	/// Cached by the RootSerializedLDrawStep getter on its first non-null result. This class never
	/// clears it, so later changes to m_calloutSteps do not update it.
	/// </summary>
	Ins_SerializedLDrawStep m_RootSerializedLDrawStep;

	// step number font
	int m_fontSize;
	Color m_fontColor;
	string m_fontFamily;
	FontStyle m_fontStyle;
	
	// multiplier
	bool m_isShowMultiplier = true;
	/// <summary>
	/// Becomes true once MultiplierPos is assigned through the property. Writing the public
	/// m_multiplierPos field directly leaves this flag and the style notification untouched.
	/// </summary>
	bool m_isInitializedMultiplierPos = false;
	public Vector2 m_multiplierPos;
	int m_multiplierFontSize;
	Color m_multiplierFontColor;
	string m_multiplierFontFamily;
	FontStyle m_multiplierFontStyle;

	// padding and margin
	Vector4 m_paddingInMili = new Vector4();

	Vector2 m_marginInMili = new Vector2();
	
	// 对应的2dgl中所有的step data
	List<Ins_StepItemData> m_calloutSteps = new List<Ins_StepItemData>();  
	/// <summary>
	/// One wrapper per entry of m_calloutSteps, kept in the same order. InitWithXml and
	/// SetCalloutSteps add to both lists together.
	/// </summary>
	List<Ins_CalloutStepItemData> m_calloutStepDataList = new List<Ins_CalloutStepItemData>();
	List<Ins_CalloutArrowItemData> m_calloutArrowDataList = new List<Ins_CalloutArrowItemData>();
	
	// callout item 显示的depth,默认-90
	int m_Depth = -90;
	
	// multiplier value
	int m_multiplierValue = -1;
	
#region delegates
	public delegate void VoidDelegate();
	/// <summary>
	/// Each delegate is checked for null before it is invoked, so having no subscriber is allowed.
	/// </summary>
	public VoidDelegate onStepLayoutChanged;
	public VoidDelegate onStyleChanged;
	public VoidDelegate onDataChanged;
	public VoidDelegate onComponentDepthChanged;
#endregion
	
#region constructor
	public Ins_CallOutItemData() : base()
	{
		m_CalloutRect = new Rect();
	}

	public Ins_CallOutItemData(Ins_InsData insData, XmlElement xmlElement) : this()
	{
		InitWithXml(insData, xmlElement);
	}
#endregion
	
#region properties
	/// <summary>
	/// Returns null when no slot is attached. Every style getter in global mode, PaddingUnit and
	/// RevertToGlobal dereference this value, so they require a slot.
	/// </summary>
	public Ins_InsData ParentInsData
	{
		get
		{
			if ( ParentSlotItemData == null )
				return null;
			return ParentSlotItemData.ParentInsData;
		}
	}
	
	/// <summary>
	/// Non-null only when the parent slot exists and its IsForStep flag is true.
	/// </summary>
	public Ins_StepItemData ParentStepItemData
	{
		get {
			if ( ParentSlotItemData == null || ParentSlotItemData.IsForStep == false )
				return null;
			return ParentSlotItemData.StepItemData;
		}
	}

	public Ins_SlotItemData ParentSlotItemData
	{
		get;
		set;
	}
	
	// 已计算的texture尺寸是否有效
	public bool IsValidTextureSize
	{
		get;
		set;
	}
	
	/// <summary>
	/// Computed lazily through CalculateTextureSize and cached until NotifyCalloutDataChanged
	/// clears IsValidTextureSize. Computing it can propagate camera info into the step wrappers.
	/// </summary>
	public Vector2 StepItemTextureSize
	{
		get
		{
			if ( IsValidTextureSize == false )
			{
				m_StepItemTextureSize = CalculateTextureSize(this);
				IsValidTextureSize = true;
			}
			return m_StepItemTextureSize;
		}
	}
	
	/// <summary>
	/// Assigning the current value again does nothing. Any real change fires
	/// onComponentDepthChanged. The field starts at -90.
	/// </summary>
	public int Depth
	{
		get { return m_Depth; }
		set
		{
			if ( m_Depth == value )
				return;
			m_Depth = value;
			NotifyComponenetDepthChanged();
		}
	}
	
	public void NotifyComponenetDepthChanged()
	{
		if ( onComponentDepthChanged != null )
			onComponentDepthChanged();
	}
	
	/// <summary>
	/// Scans the steps in order. The first step becomes the candidate, and a later step replaces it
	/// when the current candidate's IsAccessPathContainAndNotEq returns true for that step. With no
	/// steps the result is null, and the scan runs again on the next read.
	/// </summary>
	public Ins_SerializedLDrawStep RootSerializedLDrawStep
	{
		get
		{
			if (m_RootSerializedLDrawStep == null)
			{
				for ( int i = 0; i < m_calloutSteps.Count; i++ )
				{
					if (m_RootSerializedLDrawStep == null 
					    || m_RootSerializedLDrawStep.IsAccessPathContainAndNotEq( m_calloutSteps[i].SerializedStep ) )
					{
						m_RootSerializedLDrawStep = m_calloutSteps[i].SerializedStep;
					}
				}
			}
			return m_RootSerializedLDrawStep;
		}
	}
	
	public bool HasCalloutSteps()
	{
		return GetCalloutSteps().Count > 0;
	}
	
	public List<Ins_StepItemData> GetCalloutSteps()
	{
		return m_calloutSteps;
	}
	
	public List<Ins_CalloutStepItemData> GetCalloutStepDataList()
	{
		return m_calloutStepDataList;
	}
	
	public List<Ins_CalloutArrowItemData> GetCalloutArrowDataList()
	{
		return m_calloutArrowDataList;
	}
	
	public int MultiplierValue
	{
		get { return m_multiplierValue; }
		set { m_multiplierValue = value; }
	}
	
	public int GetCalloutNumArrows()
	{
		return m_calloutArrowDataList.Count;
	}
	
	public int GetCalloutStepsCount()
	{
		return m_calloutStepDataList.Count;
	}
	
	/// <summary>
	/// Prefers a copy of the underlying step's used camera info, so the caller never shares that
	/// instance. If the step has none, a fresh initial camera info is built instead.
	/// </summary>
	public CameraControlInfo GetCameraInfoFromStepData( Ins_CalloutStepItemData calloutStepData )
	{
		CameraControlInfo info = null;
		Ins_StepItemData stepData = calloutStepData.StepItemData;
		info = stepData.GetUsedCameraControlInfo();
		
		if ( info != null )
		{
			info = new CameraControlInfo(info);
		}
		else
		{	
			info = InitialCameraControlInfo();
		}
		return info;
	}
	
	/// <summary>
	/// Requires at least one callout step, because both m_calloutSteps[0] and Last() throw on an
	/// empty list. The camera is generated for the last step, after every brick has been made
	/// visible.
	/// </summary>
	public CameraControlInfo InitialCameraControlInfo()
	{
		BelleMex.Instance.showAllBricks();
		LDrawPart part = new LDrawPart();
		part.Model = m_calloutSteps[0].SerializedStep.LDrawStep.ParentModel;
		LDrawStep lastStep = null;
		lastStep = m_calloutSteps.Last().SerializedStep.LDrawStep;
		
		CameraControlInfo info = RenderTextureWorld.GenerateCameraControlInfoForStep( 
			lastStep,
			null, true);
		return info;
	}
	
	/// <summary>
	/// Resolves the camera for a step wrapper. A wrapper that has its own info returns it.
	/// Otherwise the nearest earlier wrapper that has info supplies it and propagates it forward.
	/// If no earlier wrapper has any, a new initial info becomes the first wrapper's default and is
	/// propagated from there. The returned instance is shared, not copied.
	/// </summary>
	public CameraControlInfo GetCameraControlInfo( Ins_CalloutStepItemData calloutStepData )
	{
		CameraControlInfo info = calloutStepData.GetUsedCameraControlInfo();
		if ( info != null )
		{
			return info;
		}
		
		// Example: with four wrappers and a query for index 3, the search starts at 2. A wrapper
		// that is not in the list gives IndexOf of -1, so idx is -2 and the loop is skipped.
		int idx = m_calloutStepDataList.IndexOf( calloutStepData ) - 1;
		CameraControlInfo referenceInfo = null;
		Ins_CalloutStepItemData referenceData = null;
		for ( ;idx>=0;idx-- )
		{
			referenceData = m_calloutStepDataList[idx];
			referenceInfo = referenceData.GetUsedCameraControlInfo();
			if ( referenceInfo != null )
				break;
		}
		
		// referenceInfo is non-null only if the loop broke early, so referenceData is then the
		// wrapper that owns it.
		if ( referenceInfo != null )
		{
			referenceData.PropagateCameraControlInfo();
		}
		else
		{
			// This fallback indexes m_calloutStepDataList[0], so it needs a non-empty wrapper
			// list.
			referenceInfo = InitialCameraControlInfo();
			m_calloutStepDataList[0].DefaultCameraControlInfo = referenceInfo;
			m_calloutStepDataList[0].PropagateCameraControlInfo();
		}
		return referenceInfo;
	}
	
	/// <summary>
	/// A null list is ignored completely, leaving even the multiplier unchanged. Otherwise the list
	/// reference itself is stored, so later edits by the caller show up here.
	/// </summary>
	public void SetCalloutSteps(List<Ins_StepItemData> list, int multiplierValue, int numArrows)
	{
		if (list == null)
			return;
		m_multiplierValue = multiplierValue;
		this.m_calloutSteps = list;
		
		// New wrappers are appended after any wrappers already in m_calloutStepDataList.
		for ( int i = 0; i < list.Count; i++)
		{
			Ins_CalloutStepItemData calloutStepData = new Ins_CalloutStepItemData();
			calloutStepData.ParentCalloutItemData = this;
			calloutStepData.ParentSlotItemData = ParentSlotItemData;
			calloutStepData.StepItemData = list[i];
			m_calloutStepDataList.Add(calloutStepData);
			// Only the first wrapper receives explicit camera info. PropagateCameraControlInfo is
			// then relied on to pass it down to the later wrappers.
			if ( i == 0 )
			{
				CameraControlInfo cameraInfo = new CameraControlInfo( GetCameraInfoFromStepData( calloutStepData ) );
				calloutStepData.CameraControlInfo = cameraInfo;
				calloutStepData.PropagateCameraControlInfo();
			}
		}
		
		// Creates numArrows blank arrow entries owned by this callout. Zero or a negative count
		// adds none.
		for (int i = 0; i < numArrows; i++)
		{
			Ins_CalloutArrowItemData arrowData = new Ins_CalloutArrowItemData();
			arrowData.ParentCalloutItemData = this;
			arrowData.ParentSlotItemData = ParentSlotItemData;
			m_calloutArrowDataList.Add( arrowData );
		}
		
		// The root is registered before the data-changed notification fires, which also clears the
		// cached texture size.
		Ins_StepItemDataManager.Instance.AddCalloutRoot(RootSerializedLDrawStep);
		NotifyCalloutDataChanged();
	}
	
	public void RemoveFromParentStep()
	{
		if ( ParentStepItemData != null )
		{
			ParentStepItemData.RemoveCallout( this );
		}
	}
	
	/// <summary>
	/// Clearing IsValidTextureSize forces the next StepItemTextureSize read to recompute.
	/// </summary>
	public void NotifyCalloutDataChanged()
	{
		IsValidTextureSize = false;
		if ( onDataChanged != null ) onDataChanged();
	}
	
	public void NotifyCalloutStyleChanged()
	{
		if ( onStyleChanged != null ) onStyleChanged();
	}
	
	public void NotifyCalloutArrowChanged()
	{
		foreach ( Ins_CalloutArrowItemData arrowData in m_calloutArrowDataList )
		{
			arrowData.NotifyDataChanged();
		}
	}
	
	/// <summary>
	/// Stored on the instruction's shared style data, not per callout, so setting it affects every
	/// callout.
	/// </summary>
	public Ins_StyleHelper.LengthUnitT PaddingUnit
	{
		get { return ParentInsData.StyleData.PaddingUnit; }
		set { ParentInsData.StyleData.PaddingUnit = value; }
	}
	
	// bg color
	public bool IsUseBackground
	{
		get
		{ 
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.IsCallOutUseBgColor;
			
			return m_IsUseBackground;
		}
		set
		{
			// Turning the global flag off first copies all global values into the fields, so the
			// equality check below compares against the copied value.
			IsUseGlobalStyle = false;
			if ( m_IsUseBackground == value )
				return;
			
			m_IsUseBackground = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	// 分割线
	public bool IsShowDivider
	{
		get
		{
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.IsCallOutShowDivider;
			
			return m_IsShowDivider;
		}
		set
		{
			IsUseGlobalStyle = false;
			if ( m_IsShowDivider == value )
				return;
			m_IsShowDivider = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	// border
	public bool IsUseBorder
	{
		get
		{
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.IsCallOutUseBorder;
			
			return m_IsUseBorder;
		}
		set
		{
			IsUseGlobalStyle = false;
			if ( m_IsUseBorder == value )
				return;
			m_IsUseBorder = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	// callout 的 rect， 单位为mm, anchor为左上角
	public Rect CalloutRect
	{
		get
		{
			return m_CalloutRect;
		}
		// Equal rectangles are ignored. A change raises only the style notification, so the cached
		// texture size stays valid.
		set
		{
			if ( m_CalloutRect == value )
				return;
			m_CalloutRect = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	/// <summary>
	/// 设置callout最多一行显示几个
	/// </summary>
	public int CalloutGridMaxPerLine
	{
		get { return m_calloutGridMaxPerLine; }
		set 
		{ 
			if ( m_calloutGridMaxPerLine == value )
				return;
			m_calloutGridMaxPerLine = value; 
			NotifyCalloutStyleChanged();
		}
	}
	
	/// <summary>
	/// Switching from global to local runs RevertToGlobal(false) before the notification, so the
	/// local fields start as copies of the global style. Switching back to true only raises the
	/// notification and leaves the local fields as they are.
	/// </summary>
	public bool IsUseGlobalStyle
	{
		get { return m_IsUseGlobalStyle; }
		set
		{
			if ( m_IsUseGlobalStyle == value )
				return;
			m_IsUseGlobalStyle = value;
			if ( m_IsUseGlobalStyle == false )
				RevertToGlobal( false );
			NotifyCalloutDataChanged();
		}
	}
	
	/// <summary>
	/// Copies every global style value through the property setters, each of which raises its own
	/// notification. If the flag is still on, the first setter turns it off and runs a nested copy,
	/// and the outer copy then repeats the same values.
	/// </summary>
	public void RevertToGlobal( bool setUseGlobal = true )
	{
		Ins_StyleData basis = ParentInsData.StyleData;
		IsUseBackground = basis.IsCallOutUseBgColor;
		BgColor = basis.m_calloutBgColor;
		IsUseBorder = basis.IsCallOutUseBorder;
		BorderColor = basis.m_calloutBorderColor;
		BorderThickness = basis.CalloutBorderThickness;
		BorderRadius = basis.CalloutBorderRadius;
		
		CallOutFontFamily = basis.CallOutFontFamily;
		CallOutFontColor = basis.CallOutFontColor;
		CallOutFontSize = basis.CallOutFontSize;
		CallOutFontStyle = basis.CallOutFontStyle;
		
		IsShowDivider = basis.IsCallOutShowDivider;
		IsShowMultiplier = basis.IsVisibleCallOutMultiplier;
		MultiplierFontColor = basis.CallOutMultiplierFontColor;
		MultiplierFontFamily = basis.CallOutMultiplierFontFamily;
		MultiplierFontSize = basis.CallOutMultiplierFontSize;
		MultiplierFontStyle = basis.CallOutMultiplierFontStyle;
		
		// Assigned to the field directly, so no data-changed notification is raised for the scale
		// here.
		m_calloutItemScale = basis.CalloutItemScale;
		DividerColor = basis.CalloutDividerColor;
		DividerThickness = basis.CalloutDividerThickness;
		
		ArrowStyle = basis.CalloutArrowStyle;
		ArrowThickness = basis.CalloutArrowThickness;
		ArrowColor = basis.CalloutArrowColor;
		
		PaddingInMili = basis.CalloutPaddingInMili;
		MarginInMili = basis.CalloutMarginInMili;

		// Restored through the field rather than the property, so the property's copy and
		// data-changed notification do not run again.
		if ( setUseGlobal == true )
			m_IsUseGlobalStyle = true;
	}
	
	/// <summary>
	/// 是否以行的形式放置callout items
	/// </summary>
	public bool IsCalloutAsRows
	{
		// Not part of the global style: the getter always reads the local field, yet the setter
		// still turns global style off.
		get { return m_isSubmodelCalloutAsRows; }
		set 
		{
			IsUseGlobalStyle = false;
			m_isSubmodelCalloutAsRows = value; 
			NotifyCalloutStyleChanged();
		}
	}
		
	/// <summary>
	/// Arrow style, thickness and colour changes notify each arrow rather than raising the
	/// callout's own style event.
	/// </summary>
	public Ins_StyleHelper.ArrowStyleT ArrowStyle
	{
		get
		{
			if ( m_IsUseGlobalStyle )
				return ParentInsData.StyleData.CalloutArrowStyle;
			
			return m_arrowStyle;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_arrowStyle = value;
			NotifyCalloutArrowChanged();
		}
	}
	
	public int ArrowThickness
	{
		get
		{
			if ( m_IsUseGlobalStyle )
				return ParentInsData.StyleData.CalloutArrowThickness;
			
			return m_arrowThickness;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_arrowThickness = value;
			NotifyCalloutArrowChanged();
		}
	}
	
	public Color ArrowColor
	{
		get
		{
			if ( m_IsUseGlobalStyle )
				return ParentInsData.StyleData.CalloutArrowColor;
			
			return m_arrowColor;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_arrowColor = value;
			NotifyCalloutArrowChanged();
		}
	}
	
	/// <summary>
	/// Like the other style setters, this has no equality check, so assigning an unchanged value
	/// still turns global style off and raises a notification.
	/// </summary>
	public Color BgColor
	{
		get 
		{
			if ( m_IsUseGlobalStyle )
				return ParentInsData.StyleData.CalloutBgColor;
			
			return m_calloutBgColor; 
		}
		set
		{
			IsUseGlobalStyle = false;
			m_calloutBgColor = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public int BorderThickness
	{
		get
		{
			if ( m_IsUseGlobalStyle )
				return ParentInsData.StyleData.CalloutBorderThickness;
			
			return m_borderThickness;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_borderThickness = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public Color BorderColor
	{
		get
		{
			if ( m_IsUseGlobalStyle )
				return ParentInsData.StyleData.CalloutBorderColor;
			
			return m_borderColor;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_borderColor = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public int BorderRadius
	{
		get
		{
			if ( m_IsUseGlobalStyle )
				return ParentInsData.StyleData.CalloutBorderRadius;
			
			return m_borderRadius;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_borderRadius = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public int DividerThickness
	{
		get
		{
			if ( m_IsUseGlobalStyle )
				return ParentInsData.StyleData.CalloutDividerThickness;
				
			return m_dividerThickness;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_dividerThickness = value;
			NotifyCalloutStyleChanged();
		}
	}
			
	public Color DividerColor
	{
		get
		{
			if ( m_IsUseGlobalStyle )
				return ParentInsData.StyleData.CalloutDividerColor;
			
			return m_dividerColor;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_dividerColor = value;
			NotifyCalloutStyleChanged();
		}
	}

	// step number font
	public int CallOutFontSize
	{
		get
		{
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.CallOutFontSize;
			return m_fontSize;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_fontSize = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public Color CallOutFontColor
	{
		get
		{
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.CallOutFontColor;
			
			return m_fontColor;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_fontColor = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public string CallOutFontFamily
	{
		get
		{
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.CallOutFontFamily;
			
			return m_fontFamily;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_fontFamily = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public FontStyle CallOutFontStyle
	{
		get
		{
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.CallOutFontStyle;
			
			return m_fontStyle;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_fontStyle = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public bool IsShowMultiplier
	{
		get
		{
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.IsVisibleCallOutMultiplier;
			
			return m_isShowMultiplier;
		}
		// The global flag is turned off before the equality check, so the comparison sees the
		// local field after the global values have been copied in.
		set
		{
			IsUseGlobalStyle = false;
			if ( m_isShowMultiplier == value )
				return;
			m_isShowMultiplier = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public bool IsInitializedMultiplierPos
	{
		get { return m_isInitializedMultiplierPos; }
	}
	
	public Vector2 MultiplierPos
	{
		get { return m_multiplierPos; }
		// Also marks the position as initialized, which the public field alone does not do.
		set { m_multiplierPos = value; m_isInitializedMultiplierPos = true; NotifyCalloutStyleChanged();  }
	}
	
	public int MultiplierFontSize
	{
		get
		{
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.CallOutMultiplierFontSize;
			return m_multiplierFontSize;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_multiplierFontSize = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public Color MultiplierFontColor
	{
		get
		{
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.CallOutMultiplierFontColor;
			
			return m_multiplierFontColor;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_multiplierFontColor = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public string MultiplierFontFamily
	{
		get
		{
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.CallOutMultiplierFontFamily;
			
			return m_multiplierFontFamily;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_multiplierFontFamily = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public FontStyle MultiplierFontStyle
	{
		get
		{
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.CallOutMultiplierFontStyle;
			
			return m_multiplierFontStyle;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_multiplierFontStyle = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	public float ItemScale
	{
		get
		{
			if ( IsUseGlobalStyle )
				return ParentInsData.StyleData.CalloutItemScale;
			
			return m_calloutItemScale;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_calloutItemScale = value;
			// The scale raises the data-changed notification rather than the style one, so the
			// cached texture size is recomputed.
			NotifyCalloutDataChanged();
		}
	}
	
	// padding, 沿毫米的左右上下
	public Vector4 PaddingInMili
	{
		// Holds four millimetre values in x, y, z, w order. XML stores them as a single
		// four-number attribute.
		get
		{
			if ( m_IsUseGlobalStyle )
				return ParentInsData.StyleData.CalloutPaddingInMili;
			
			return m_paddingInMili;
		}
		set 
		{ 
			IsUseGlobalStyle = false;
			m_paddingInMili = value; 
			NotifyCalloutStyleChanged();
		}
	}
	
	/// <summary>
	/// margin沿毫米的水平垂直
	/// </summary>
	public Vector2 MarginInMili
	{
		get
		{
			if ( m_IsUseGlobalStyle )
				return ParentInsData.StyleData.CalloutMarginInMili;
			
			return m_marginInMili;
		}
		set
		{
			IsUseGlobalStyle = false;
			m_marginInMili = value;
			NotifyCalloutStyleChanged();
		}
	}
	
	/// <summary>
	/// 沿横左右上下的padding
	/// </summary>
	public Vector4 PaddingInPixel
	{
		// Converts the effective millimetre padding to pixels each time it is read. Nothing is
		// cached.
		get { return Ins_StyleHelper.LengthUnit.ConvertUnits( PaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3 ); }
	}
	
	/// <summary>
	/// 横竖方向的margin
	/// </summary>
	public Vector2 MarginInPixel
	{
		get { return Ins_StyleHelper.LengthUnit.ConvertUnits( MarginInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3 ); }
	}
#endregion
	
#region methods	
	/// <summary>
	/// Clears only the rectangle. Steps, arrows and style are left unchanged.
	/// </summary>
	public void Reset()
	{
		m_CalloutRect.Set( 0, 0, 0, 0 );
	}
	
	/// <summary>
	/// A missing entry is ignored, and no notification is raised in that case.
	/// </summary>
	public void RemoveArrowData( Ins_CalloutArrowItemData arrowData )
	{
		if ( m_calloutArrowDataList.Contains( arrowData ) )
		{
			m_calloutArrowDataList.Remove( arrowData );
			NotifyCalloutDataChanged();
		}
	}
	
	/// <summary>
	/// Raises at most one notification for the whole batch, and only if at least one entry was
	/// actually removed.
	/// </summary>
	public void RemoveArrowData( List<Ins_CalloutArrowItemData> arrowDataList )
	{
		bool isRemoved = false;
		foreach ( Ins_CalloutArrowItemData arrowData in arrowDataList )
		{
			if ( m_calloutArrowDataList.Contains( arrowData ) )
			{
				m_calloutArrowDataList.Remove( arrowData );
				isRemoved = true;
			}
		}
		
		if ( isRemoved == true )
			NotifyCalloutDataChanged();
	}
	
	/// <summary>
	/// Example: with two arrows, index 1 inserts before the current second arrow, while -1 or 5
	/// appends at the end.
	/// </summary>
	public void AddArrowData( Ins_CalloutArrowItemData arrowData, int index = -1 )
	{
		arrowData.ParentCalloutItemData = this;
		arrowData.ParentSlotItemData = ParentSlotItemData;
		if ( index < 0 || index >= m_calloutArrowDataList.Count )
		{
			m_calloutArrowDataList.Add( arrowData );
		}
		else
		{
			m_calloutArrowDataList.Insert( index, arrowData );
		}
		
		NotifyCalloutDataChanged();
	}
	
	/// <summary>
	/// Adopts every arrow and appends them in order, then notifies once, even for an empty list.
	/// </summary>
	public void AddArrowData( List<Ins_CalloutArrowItemData> arrowDataList )
	{
		foreach ( Ins_CalloutArrowItemData arrowData in arrowDataList )
		{
			arrowData.ParentCalloutItemData = this;
			arrowData.ParentSlotItemData = ParentSlotItemData;
			m_calloutArrowDataList.Add( arrowData );
		}
		
		NotifyCalloutDataChanged();
	}
	
	/// <summary>
	/// Non-style attributes are read first, many of them through properties that raise
	/// notifications. The local style children are read only when IsUseGlobalStyle is false. Step
	/// and arrow children are then read in document order. At least one CallOutStepItemData child
	/// is required.
	/// </summary>
	public void InitWithXml(Ins_InsData insData, System.Xml.XmlElement xmlElement) 
	{
		string content;
		string[] contents;
		
		int intValue;
		// Goes through the Depth property, so a value other than -90 fires
		// onComponentDepthChanged.
		if ( int.TryParse( xmlElement.GetAttribute( "Depth" ), out intValue ) )
			Depth = intValue;
		
		content = xmlElement.GetAttribute("Rect");
		if ( string.IsNullOrEmpty(content) == false )
		{
			contents = content.Split( new char[] { ' ' } );
			if ( contents.Length == 4 )
			{
				CalloutRect = new Rect( float.Parse( contents[0] ), float.Parse( contents[1] ), 
					float.Parse( contents[2] ), float.Parse( contents[3] ) );
			}
		}

		// A missing attribute keeps the current value, while an unparsable one resets it to 0.
		content = xmlElement.GetAttribute("CalloutGridMaxPerLine");
		if ( string.IsNullOrEmpty(content) == false )
		{
			if ( int.TryParse( content , out intValue ) )
				m_calloutGridMaxPerLine = intValue;
			else
				m_calloutGridMaxPerLine = 0;
		}
			
		bool boolValue;
		// A missing attribute keeps the current value, while an unparsable one resets it to true.
		content = xmlElement.GetAttribute("IsCalloutAsRows");
		if ( string.IsNullOrEmpty(content) == false )
		{
			if ( bool.TryParse(content, out boolValue ) )
				m_isSubmodelCalloutAsRows = boolValue;
			else
				m_isSubmodelCalloutAsRows = true;
		}
		
		// Only exactly two space-separated numbers are accepted. Any other count leaves the
		// position uninitialized.
		content = xmlElement.GetAttribute("MultiplierPosition");
		if ( string.IsNullOrEmpty(content) == false )
		{
			contents = content.Split( new char[] {' '} );
			if ( contents.Length == 2 )
			{
				MultiplierPos = new Vector2( float.Parse(contents[0]), float.Parse(contents[1]) );
				m_isInitializedMultiplierPos = true;
			}
		}
		
		if ( int.TryParse( xmlElement.GetAttribute("MultiplierValue"), out intValue ) == true )
			MultiplierValue = intValue;
		
		// A missing or invalid attribute keeps the current flag, which is true by default.
		content = xmlElement.GetAttribute("IsUseGlobalStyle");
		if ( bool.TryParse( content, out boolValue ) )
		{
			m_IsUseGlobalStyle = boolValue;
		}
		
		// read specialized style data
		if ( m_IsUseGlobalStyle == false )
		{
			// Colors, StepNumber, Arrow, Padding and Margin are dereferenced without a null check,
			// so they must exist whenever local style is saved. Divider and Multiplier may be
			// absent.
			XmlElement element = xmlElement.SelectSingleNode("Colors") as XmlElement;
			content = element.GetAttribute("IsUseBgColor");
			if ( bool.TryParse( content, out boolValue ) )
			{
				m_IsUseBackground = boolValue;
			}
			
			Color colorValue;
			// BgColor is read only when the background is enabled, which mirrors WriteToXML
			// writing it only in that case. The border attributes follow the same rule.
			if ( m_IsUseBackground == true )
			{
				content = element.GetAttribute("BgColor");
				if ( MyColorUtil.TryParseStringToColor( content, out colorValue ) )
				{
					m_calloutBgColor = colorValue;
				}
			}

			content = element.GetAttribute("IsUseBorder");
			if ( bool.TryParse( content, out boolValue ) )
			{
				m_IsUseBorder = boolValue;
			}
			if ( m_IsUseBorder == true )
			{
				content = element.GetAttribute("BorderColor");
				if ( MyColorUtil.TryParseStringToColor( content, out colorValue ) )
				{
					m_borderColor = colorValue;
				}
				
				content = element.GetAttribute("BorderThickness");
				if ( int.TryParse( content, out intValue ) )
				{
					m_borderThickness = intValue;
				}
				
				content = element.GetAttribute("BorderRadius");
				if ( int.TryParse( content, out intValue ) )
				{
					m_borderRadius = intValue;
				}
			}
				
			// 分割线
			element = xmlElement.SelectSingleNode("Divider") as XmlElement;
			if ( element != null )
			{
				content = element.GetAttribute("IsShowDivider");
				if ( bool.TryParse( content, out boolValue ) )
				{
					m_IsShowDivider = boolValue;
				}
				if ( m_IsShowDivider == true )
				{
					content = element.GetAttribute("DividerColor");
					if ( MyColorUtil.TryParseStringToColor( content, out colorValue ) )
					{
						m_dividerColor = colorValue;
					}
					
					content = element.GetAttribute("DividerThickness");
					if ( int.TryParse( content, out intValue ) )
					{
						m_dividerThickness = intValue;
					}
				}
			}
			
			element = xmlElement.SelectSingleNode("StepNumber") as XmlElement;
			content = element.GetAttribute("FontFamily");
			if ( string.IsNullOrEmpty( content) == false )
				m_fontFamily = content;
			content = element.GetAttribute("FontStyle");
			// A missing or unknown font style name throws inside Enum.Parse and is swallowed here,
			// so the field keeps its previous value.
			try
			{
				m_fontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), content);
			}
			catch ( Exception )	{
			}
			content = element.GetAttribute("FontSize");
			if ( int.TryParse( content, out intValue ) )
				m_fontSize = intValue;
			content = element.GetAttribute("FontColor");
			Color color;
			if ( MyColorUtil.TryParseStringToColor( content, out color ) )
				m_fontColor = color;
			
			element = xmlElement.SelectSingleNode("Multiplier") as XmlElement;
			if ( element != null )
			{
				content = element.GetAttribute("IsShowMultiplier");
				if ( bool.TryParse( content, out boolValue ) )
					m_isShowMultiplier = boolValue;
				
				content = element.GetAttribute("FontFamily");
				if ( string.IsNullOrEmpty( content) == false )
					m_multiplierFontFamily = content;
					
				content = element.GetAttribute("FontStyle");
				try
				{
					m_multiplierFontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), content);
				}
				catch ( Exception )
				{
				}
				
				content = element.GetAttribute("FontSize");
				if ( int.TryParse( content, out intValue ) )
					m_multiplierFontSize = intValue;
					
				content = element.GetAttribute("FontColor");
				if ( MyColorUtil.TryParseStringToColor( content, out color ) )
					m_multiplierFontColor = color;
			}
			
			element = xmlElement.SelectSingleNode("Arrow") as XmlElement;
			content = element.GetAttribute("Style");
			try 
			{
				m_arrowStyle = (Ins_StyleHelper.ArrowStyleT)Enum.Parse( typeof( Ins_StyleHelper.ArrowStyleT ), content );
			}
			catch ( Exception )
			{
			}
			content = element.GetAttribute("Thickness");
			if ( int.TryParse( content, out intValue ) )
				m_arrowThickness = intValue;
			content = element.GetAttribute("Color");
			if ( MyColorUtil.TryParseStringToColor( content, out color ) )
				m_arrowColor = color;
			
			// padding, margin
			float floatValue;
			// The four-value attribute takes priority. Without it, Horizontal fills x and y and
			// Vertical fills z and w. For example, Horizontal "2" and Vertical "3" give (2, 2, 3,
			// 3).
			element = xmlElement.SelectSingleNode("Padding") as XmlElement;
			content = element.GetAttribute("LRBT");
			if ( string.IsNullOrEmpty( content ) != true )
			{
				contents = content.Split( new char[]{ ' ' } );
				if ( contents.Length == 4 )
				{
					m_paddingInMili.x = float.Parse( contents[0] );
					m_paddingInMili.y = float.Parse( contents[1] );
					m_paddingInMili.z = float.Parse( contents[2] );
					m_paddingInMili.w = float.Parse( contents[3] );
				}
			}
			else
			{
				content = element.GetAttribute("Horizontal");
				if ( float.TryParse( content, out floatValue ) )
					m_paddingInMili.x = m_paddingInMili.y = floatValue;
				
				content = element.GetAttribute("Vertical");
				if ( float.TryParse( content, out floatValue ) )
					m_paddingInMili.z = m_paddingInMili.w = floatValue;
			}
			
			element = xmlElement.SelectSingleNode("Margin") as XmlElement;
			content = element.GetAttribute("Horizontal");
			if ( float.TryParse( content, out floatValue ) )
				m_marginInMili.x = floatValue;
			
			content = element.GetAttribute("Vertical");
			if ( float.TryParse( content, out floatValue ) )
				m_marginInMili.y = floatValue;
		}
		
		// 读callout items
		XmlNodeList itemList = xmlElement.SelectNodes("CallOutStepItemData");
		// Each step child produces a wrapper and also adds that wrapper's StepItemData to
		// m_calloutSteps, which keeps the two lists parallel.
		for ( int i = 0; i < itemList.Count; i++ )
		{
			Ins_CalloutStepItemData calloutItemData = new Ins_CalloutStepItemData( insData, itemList.Item(i) as XmlElement );
			calloutItemData.ParentCalloutItemData = this;
			calloutItemData.ParentSlotItemData = ParentSlotItemData;
			m_calloutStepDataList.Add( calloutItemData );
			m_calloutSteps.Add( calloutItemData.StepItemData );
		}
		
		// 读callout arrows
		XmlNodeList arrowList = xmlElement.SelectNodes("CallOutArrowItemData");
		for ( int i = 0; i < arrowList.Count; i++ )
		{
			Ins_CalloutArrowItemData arrowItemData = new Ins_CalloutArrowItemData( insData, arrowList.Item(i) as XmlElement );
			arrowItemData.ParentCalloutItemData = this;
			arrowItemData.ParentSlotItemData = ParentSlotItemData;
			m_calloutArrowDataList.Add( arrowItemData );
		}
		
		// The multiplier stays at -1 when the attribute is absent. In that case it falls back to
		// the arrow count, so three arrows give a multiplier of 3.
		if ( MultiplierValue < 0 )
			MultiplierValue = m_calloutArrowDataList.Count;
		
		// Registers the first step's serialized step directly rather than the
		// RootSerializedLDrawStep scan. This throws when no step children were read.
		Ins_StepItemDataManager.Instance.AddCalloutRoot( m_calloutSteps[0].SerializedStep );
	}
	
	/// <summary>
	/// Writes a CallOutItemData element under parentNode whose attributes and children match what
	/// InitWithXml reads. Values come through the properties, so in global mode the effective
	/// global values are used.
	/// </summary>
	public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode) 
	{
		XmlElement element = xmlDoc.CreateElement("CallOutItemData");
		parentNode.AppendChild(element);
		parentNode = element;
		
		element.SetAttribute("Depth", Depth.ToString() );
		element.SetAttribute("Rect", string.Format("{0} {1} {2} {3}", CalloutRect.position.x, CalloutRect.position.y,
			CalloutRect.width, CalloutRect.height) );
		element.SetAttribute("CalloutGridMaxPerLine", CalloutGridMaxPerLine.ToString() );
		element.SetAttribute("IsCalloutAsRows", IsCalloutAsRows.ToString() );
		// The position is written only when the effective multiplier visibility is on. When it is
		// off, a reload leaves the position uninitialized.
		if ( IsShowMultiplier == true )
			element.SetAttribute("MultiplierPosition", string.Format("{0} {1}", MultiplierPos.x, MultiplierPos.y ) );
		element.SetAttribute("MultiplierValue", MultiplierValue.ToString() );
		element.SetAttribute("IsUseGlobalStyle", IsUseGlobalStyle.ToString() );
		
		// write specialized styles
		if ( IsUseGlobalStyle == false )
		{
			// The rest of this block mirrors InitWithXml's conditions: colour and thickness
			// attributes are skipped when their feature is disabled.
			XmlElement subElement = xmlDoc.CreateElement("Colors");
			element.AppendChild( subElement );
			subElement.SetAttribute("IsUseBgColor", IsUseBackground.ToString() );
			if ( IsUseBackground == true )
				subElement.SetAttribute("BgColor", MyColorUtil.ColorToString( BgColor ) );
			
			subElement.SetAttribute("IsUseBorder", IsUseBorder.ToString() );
			if ( IsUseBorder == true )
			{
				subElement.SetAttribute("BorderColor", MyColorUtil.ColorToString(BorderColor) );
				subElement.SetAttribute("BorderThickness", BorderThickness.ToString() );
				subElement.SetAttribute("BorderRadius", BorderRadius.ToString() );
			}
			
			subElement = xmlDoc.CreateElement("Divider");
			element.AppendChild( subElement );
			subElement.SetAttribute("IsShowDivider", IsShowDivider.ToString() );
			if ( IsShowDivider == true )
			{
				subElement.SetAttribute("DividerColor", MyColorUtil.ColorToString(DividerColor) );
				subElement.SetAttribute("DividerThickness", DividerThickness.ToString() );
			}
			
			subElement = xmlDoc.CreateElement("StepNumber");
			element.AppendChild( subElement );
			subElement.SetAttribute("FontSize", CallOutFontSize.ToString());
			subElement.SetAttribute("FontColor", MyColorUtil.ColorToString( CallOutFontColor ) );
			subElement.SetAttribute("FontFamily", CallOutFontFamily );
			subElement.SetAttribute("FontStyle", CallOutFontStyle.ToString() );
			
			subElement = xmlDoc.CreateElement("Multiplier");
			element.AppendChild( subElement );
			subElement.SetAttribute("IsShowMultiplier", IsShowMultiplier.ToString() );
			subElement.SetAttribute("FontSize", MultiplierFontSize.ToString() );
			subElement.SetAttribute("FontColor", MyColorUtil.ColorToString( MultiplierFontColor) );
			subElement.SetAttribute("FontFamily", MultiplierFontFamily );
			subElement.SetAttribute("FontStyle", MultiplierFontStyle.ToString() );
			
			subElement = xmlDoc.CreateElement("Arrow");
			element.AppendChild( subElement );
			subElement.SetAttribute("Style", ArrowStyle.ToString() );
			subElement.SetAttribute("Thickness", ArrowThickness.ToString() );
			subElement.SetAttribute("Color", MyColorUtil.ColorToString( ArrowColor ) );
			
			subElement = xmlDoc.CreateElement("Padding");
			element.AppendChild(subElement);
			// Padding is always written in the four-value form, so the reader's Horizontal and
			// Vertical fallback is never needed for files written here.
			subElement.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(PaddingInMili) );
			subElement = xmlDoc.CreateElement("Margin");
			element.AppendChild(subElement);
			subElement.SetAttribute("Horizontal", MarginInMili.x.ToString());
			subElement.SetAttribute("Vertical", MarginInMili.y.ToString());
		}
		
		// wirte data of callout items
		foreach ( Ins_CalloutStepItemData calloutStepData in m_calloutStepDataList )
		{
			// Steps and then arrows are written in list order, and InitWithXml reads them back in
			// that same order.
			calloutStepData.WriteToXML( xmlDoc, element );
		}	
		
		// write data of callout arrows
		foreach ( Ins_CalloutArrowItemData arrowData in m_calloutArrowDataList )
		{
			arrowData.WriteToXML( xmlDoc, element );
		}
	}	
	
	/// <summary>
	/// Copies by serializing to a temporary XML document and reading it back. The clone is built
	/// before any slot is attached, so it and its wrappers have a null ParentSlotItemData.
	/// Delegates are not carried over, and loading registers a callout root again.
	/// </summary>
	public Ins_CallOutItemData Clone()
	{
		XmlDocument xmlDoc = new XmlDocument();
		XmlElement rootNode = xmlDoc.CreateElement("root");
		WriteToXML( xmlDoc, rootNode );
		
		Ins_CallOutItemData cloneData = new Ins_CallOutItemData( ParentInsData, rootNode.FirstChild as XmlElement );
		return cloneData;
	}
	
	/// <summary>
	/// Measures each step's on-screen rectangle with its resolved camera and keeps the largest
	/// width and height separately. For example, rectangles of 100x50 and 80x90 give (100, 90). An
	/// empty step list gives zero.
	/// </summary>
	public static Vector2 CalculateTextureSize( Ins_CallOutItemData calloutData )
	{
		List<Ins_CalloutStepItemData> calloutStepDataList = calloutData.GetCalloutStepDataList();
		Vector2 maxSize = Vector2.zero;
		
		for ( int i = 0; i < calloutStepDataList.Count; i++ )
		{
			Ins_CalloutStepItemData calloutStepData = calloutStepDataList[i];
			// Copied because GetCameraControlInfo returns a shared instance and targetPos is
			// overwritten below.
			CameraControlInfo info = new CameraControlInfo( calloutData.GetCameraControlInfo( calloutStepData ) );
			// Buffer-exchange displacement is applied only while measuring and is turned off again
			// after GetScreenRectForStep, so the parts return to their normal state.
			if ( calloutStepData.StepItemData.m_BufferExchanges.Count != 0 )
			{
				Ins_CalloutStepItemData.SetBufferExchangeDisplacementToPart(calloutStepData, true);
			}
			
			info.targetPos = calloutStepData.StepItemData.SerializedStep.LDrawStep.CalculateBounds().center;
			
			Vector3 boundsPos;
			Rect screenRect = RenderTextureWorld.current.GetScreenRectForStep( 
				calloutStepData.StepItemData.SerializedStep.LDrawStep,
				info, 1, out boundsPos );
			if ( calloutStepData.StepItemData.m_BufferExchanges.Count != 0 )
			{
				Ins_CalloutStepItemData.SetBufferExchangeDisplacementToPart(calloutStepData, false);
			}
			
			if ( screenRect.width > maxSize.x )
				maxSize.x = screenRect.width;
			if ( screenRect.height > maxSize.y )
				maxSize.y = screenRect.height;
		}
		
		// 这里的texture是乘上与视图中texture区域值的比例
		Vector2 sizeRatio = maxSize * (BelleMex.Instance.LoadedFile.InsData.PageSetupData.GetPaperSize( Ins_StyleHelper.LengthUnitT.Pixels ).y / Screen.height );
		// The result is maxSize scaled by the loaded file's paper height in pixels divided by
		// Screen.height. For example, a paper height of 1000 px on a 500 px screen doubles (100,
		// 90) to (200, 180). This uses the globally loaded file, not calloutData's own parent.
		return sizeRatio;
	}
#endregion
}
