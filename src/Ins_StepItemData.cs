/*
 * Holds the layout and styling state of one instruction step: camera framing, component depths,
 * step number, parts list, submodel preview, callouts and buffer exchanges. It reads this state
 * from a Step XML element and writes it back. Styles come in groups, each guarded by a "use global
 * style" flag. While the flag is set, the group's getters return the shared value from
 * ParentInsData.StyleData. The first local edit clears the flag, which copies the shared values
 * into the local fields before the new value is stored. InitWithXml assigns through these setters
 * and WriteToXML writes group styles only for local groups, so the flags survive a save and
 * reload.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

using debug = UnityEngine.Debug;

public class Ins_StepItemData : Ins_IContentItemData {
	/// <summary>
	/// Change events, one per component. Each is fired in this class by its own null-checked Notify
	/// method, so a listener can subscribe to just the component it draws.
	/// </summary>
	public VoidDelegate onDataChanged;
	public VoidDelegate onComponentDepthChanged;
	public VoidDelegate onStepLayoutChanged;
	public VoidDelegate onPartListDataChanged;
	public VoidDelegate onPartListStyleDataChanged;
	public VoidDelegate onStepNumDataChanged;
	public VoidDelegate onSubModelStyleChanged;
	public VoidDelegate onSubModelDataChanged;
	public VoidDelegate onCalloutStyleChanged;
	public VoidDelegate onCalloutDataChanged;
	public VoidDelegate onRotationIndicatorChanged;
	public VoidDelegate onBufferExchangeStateChanged;
	/// <summary>
	/// Per-step content rectangle offset. As a public field, direct writes skip the slot-size
	/// notification that ContentRectOffset raises. It is persisted in the RectOffset attribute in
	/// the order xMin xMax yMin yMax.
	/// </summary>
	public Rect m_rectOffset;
	// Drag
	Rect m_SubmodelPreviewRect;	   // unit: 3D unit
	Vector2 m_SubmodelPreviewPos;	   // unit: 3D unit
	/// <summary>
	/// Position of the multiplier label in the submodel preview. It is rescaled whenever the
	/// preview camera is replaced, and InitWithXml loads it straight into this field.
	/// </summary>
	Vector2 m_SubmodelPreviewMultiplierPos;	   // unit: 3D unit
	bool m_IsInitializedSubmodelPreviewMultiplierPos; // when initialize, set center position
	Rect m_PartListRect; // unit: 3D unit
	Rect m_RotationIndicatorRect;
	/// <summary>
	/// Explicit camera for the step preview. Null means the step follows DefaultCameraControlInfo
	/// (see GetUsedCameraControlInfo), and only steps in that state qualify for
	/// CanSnapinToPrevStepPreview.
	/// </summary>
	CameraControlInfo m_cameraControlInfo;
	bool m_IsForcedTargetPosOffset = false; // Force to use targetPosOffset in next step (eventhough later move camera is performed)
	/// <summary>
	/// Camera of the submodel preview. Its orthographicScale is the reference used to rescale the
	/// multiplier position when the camera is swapped.
	/// </summary>
	CameraControlInfo m_subModelPreviewCameraControlInfo;

	// Font
	// StepNumber
	int m_stepNumberFontSize;
	Color m_stepNumberFontColor;
	string m_stepNumberFontFamily;
	FontStyle m_stepNumberFontStyle;
	// PartsList
	Color m_partsListBgColor;
	int m_partsListBorderThickness;
	Color m_partsListBorderColor;
	int m_partsListBorderRadius;
	int m_partsListFontSize; //unit: pixel.
	Vector2 m_partsListFontMargin;
	Color m_partsListFontColor;
	string m_partsListFontFamily;
	FontStyle m_partsListFontStyle;
	// SubmodelPreview
	Color m_submodelPreviewBgColor;
	int m_submodelPreviewBorderThickness;
	Color m_submodelPreviewBorderColor;
	int m_submodelPreviewBorderRadius;
	int m_submodelPreviewFontSize;
	Color m_submodelPreviewFontColor;
	FontStyle m_submodelPreviewFontStyle;
	/// <summary>
	/// Marks a step that sits inside a callout. CanSnapinToPrevStepPreview skips such steps when it
	/// walks backwards.
	/// </summary>
	bool m_IsStepInCallOut;
	/// <summary>
	/// Stays null when no instruction data was supplied, letting the ParentInsData getter fall back
	/// to the current one.
	/// </summary>
	Ins_InsData m_parentInsData;
	/// <summary>
	/// Only prepares defaults: zero rectangles, no explicit camera, and a local parts list
	/// visibility of true. That visibility takes effect only once the step-components group becomes
	/// local.
	/// </summary>
	public Ins_StepItemData(){
		m_rectOffset=new Rect(0,0,0,0);
		m_isShowPartList=true;
		m_cameraControlInfo=null;
		m_PartListRect=new Rect();
		m_RotationIndicatorRect=new Rect();
		m_SubmodelPreviewRect=new Rect();
	}
	/// <summary>
	/// Chains to the defaults, then parses. With a null insData, as Clone passes, ParentInsData
	/// later resolves to Ins_InsData.Current and the save-version conversion of camera scales is
	/// skipped.
	/// </summary>
	public Ins_StepItemData(Ins_InsData insData, XmlElement xmlElement):this(){
		ParentInsData=insData;
		InitWithXml(insData,xmlElement);
	}
    /// <summary>
    /// Plain flag with no change notification.
    /// </summary>
    public bool IsStepInCallOut {
        get {
            return m_IsStepInCallOut;
        }
        set {
            m_IsStepInCallOut = value;
        }
    }
	
	/// <summary>
	/// Binds lazily to Ins_InsData.Current the first time no parent is set, then keeps that
	/// instance. Every global-style getter and every Revert and Update method reads StyleData
	/// through here.
	/// </summary>
	public Ins_InsData ParentInsData{
		get{
			if (m_parentInsData == null) {
				m_parentInsData = Ins_InsData.Current;
			}
			return m_parentInsData;
		}
		set	{
			m_parentInsData = value;
		}
	}
    /// <summary>
    /// Slot hosting this step. ContentRectOffset and CanSnapinToPrevStepPreview dereference it, and
    /// new callouts and buffer exchanges copy it at creation time.
    /// </summary>
    public Ins_SlotItemData ParentSlotItemData {
        get;
        set;
    }

	// ------------ CallOut --------------
	public bool HasCalloutSteps()
	{
		// True when at least one callout is attached; WriteToXML emits a CallOut element only in
		// that case.
		return GetCallouts().Count > 0;
	}
	/// <summary>
	/// Callouts in insertion order, which is also the order WriteToXML writes them.
	/// </summary>
	List<Ins_CallOutItemData> m_callouts = new List<Ins_CallOutItemData>();

	public List<Ins_CallOutItemData> GetCallouts()
	{
		// Returns the live list, so additions or removals made through it raise no callout
		// notification.
		return m_callouts;
	}
	
	/// <summary>
	/// Hands the callout this step's slot before storing it, then raises a single callout data
	/// notification.
	/// </summary>
	public void AddCalloutSteps(Ins_CallOutItemData callOutItemData)
	{
		if (m_callouts == null) {
			m_callouts = new List<Ins_CallOutItemData>();
		}
        callOutItemData.ParentSlotItemData = ParentSlotItemData;
        m_callouts.Add(callOutItemData);
		NotifyCalloutDataChanged();
	}

    /// <summary>
    /// All buffer exchange entries of the step. The list is public, so entries added directly are
    /// neither subscribed for state changes nor cached by part.
    /// </summary>
    public List<Ins_BufferExchangeItemData> m_BufferExchanges = new List<Ins_BufferExchangeItemData>();
    /// <summary>
    /// Cache from part to matched entry. AddBufferExchange fills it when an entry already knows its
    /// part, and GetBufferExchange fills it lazily. GetBufferExchange never maps an entry that some
    /// part has already claimed.
    /// </summary>
    Dictionary<LDrawPart, Ins_BufferExchangeItemData> m_PartToBufferExchangeDataDic = new Dictionary<LDrawPart, Ins_BufferExchangeItemData>();
    
    /// <summary>
    /// Acts only when this part has a cached entry. An entry whose part was never resolved through
    /// the cache stays in the list. Unsubscribing stops the removed entry's state changes from
    /// reaching this step's listeners.
    /// </summary>
    public void RemoveBufferExchangeFor(LDrawPart part) {
        Ins_BufferExchangeItemData target = null;
        if (m_PartToBufferExchangeDataDic.TryGetValue(part, out target)) {
            m_PartToBufferExchangeDataDic.Remove(part);
            m_BufferExchanges.Remove(target);
            target.onActiveStateChanged -= NotifyBufferExchangeStateChanged;
        }
    }
    
    /// <summary>
    /// Appends the entry, pre-caches it when it already carries a target part, and forwards its
    /// active-state changes to onBufferExchangeStateChanged. Dictionary.Add throws if another entry
    /// is already cached under the same part.
    /// </summary>
    public void AddBufferExchange(Ins_BufferExchangeItemData bufferExchangeData) {
        m_BufferExchanges.Add(bufferExchangeData);
        if (bufferExchangeData.CachedTargetPart != null)
        {
            m_PartToBufferExchangeDataDic.Add(bufferExchangeData.CachedTargetPart, bufferExchangeData);
        }
        bufferExchangeData.onActiveStateChanged += NotifyBufferExchangeStateChanged;
    }

    /// <summary>
    /// Relays an entry's state change. Every entry added through AddBufferExchange is subscribed to
    /// this method.
    /// </summary>
    public void NotifyBufferExchangeStateChanged(){
        if (onBufferExchangeStateChanged != null) {
            onBufferExchangeStateChanged();
        }
    }
    
    /// <summary>
    /// Forgets every part association, both on the entries and in the cache, while keeping the
    /// entries themselves. The next GetBufferExchange call matches them afresh through
    /// IsTargetPart.
    /// </summary>
    public void ClearCachedBufferExchangeData() {
        foreach (var b in m_BufferExchanges)
        {
            b.CachedTargetPart = null;
        }
        m_PartToBufferExchangeDataDic.Clear();
    }
    
    /// <summary>
    /// Checks the cache first. On a miss it scans entries in list order and claims the first one
    /// that IsTargetPart accepts and no other part has claimed, recording the link on both sides.
    /// Example: if entries A and B both accept parts P1 and P2, asking for P1 claims A, and asking
    /// for P2 then skips A and claims B. Returns null when nothing matches.
    /// </summary>
    public Ins_BufferExchangeItemData GetBufferExchange(LDrawPart part) {
        Ins_BufferExchangeItemData bd = null;
        
        if (!m_PartToBufferExchangeDataDic.TryGetValue(part, out bd))
        {
            foreach (var b in m_BufferExchanges)
            {
                if (b.IsTargetPart(part) && !m_PartToBufferExchangeDataDic.ContainsValue(b))
                {
                    // Partを見つけて返す場合は、m_PartToBufferExchangeDataDicにストアする
                    m_PartToBufferExchangeDataDic.Add(part, b);
                    // Storing the part on the entry too lets ClearCachedBufferExchangeData undo
                    // the link and lets AddBufferExchange re-cache it.
                    b.CachedTargetPart = part;
                    return b;
                }
            }
        }
        
        return bd;
    }
	
    /// <summary>
    /// Wraps the given steps into a new callout, attaches it and returns it. A negative numArrows
    /// means one arrow per multiplier. Example: multiplierValue 3 with numArrows omitted passes 3
    /// and 3 to SetCalloutSteps. Listeners are notified once after the callout is added.
    /// </summary>
    public Ins_CallOutItemData AddCalloutSteps(List<Ins_StepItemData> list, int multiplierValue, int numArrows = -1)
	{
        if (numArrows < 0) {
            numArrows = multiplierValue;
		}
        Ins_CallOutItemData calloutItemData = new Ins_CallOutItemData ();
        //depends on serializedStepData, so inject same ParentSerialziedLDrawModel, see ApproxUtil
        calloutItemData.ParentSlotItemData = ParentSlotItemData;
		calloutItemData.SetCalloutSteps (list, multiplierValue, numArrows);
        if (m_callouts == null) {
            m_callouts = new List<Ins_CallOutItemData> ();
        }
        m_callouts.Add (calloutItemData);
        NotifyCalloutDataChanged ();
        return calloutItemData;
	}

	/// <summary>
	/// Empties the list. Passing notify as false lets a caller clear and refill the list and then
	/// raise one notification itself.
	/// </summary>
	public void ClearCallout(bool notify = true)
	{
		m_callouts.Clear ();
		if (notify) {
			NotifyCalloutDataChanged ();
		}
	}
	
	/// <summary>
	/// Removes by reference and notifies even when the callout was not in the list.
	/// </summary>
	public void RemoveCallout(Ins_CallOutItemData callOutItemData)
	{
		m_callouts.Remove (callOutItemData);
		NotifyCalloutDataChanged ();
	}

	/// <summary>
	/// True only when the bound serialized step is a submodel-preview step and the preview is
	/// visible under the current step-components setting. It is false when no serialized step is
	/// bound.
	/// </summary>
	public bool HasSubmodelPreview()
	{
		return IsStepForSubmodelPreview && IsShowSubmodelPreview;
	}

	#region Step Comonents
	/// <summary>
	/// Copies the three global visibility flags into this step. Each assignment goes through a
	/// setter that clears IsStepComponentsUseGlobalStyle, so the step is briefly local. With
	/// setUseGlobal true it is switched back to global at the end. With false, which is how the
	/// flag setter calls it, the copied values remain as the local baseline.
	/// </summary>
	public void RevertToGlobal_StepComponents(bool setUseGlobal = true)
	{
		IsShowStepNumber = ParentInsData.StyleData.IsVisibleStepNumber;
		IsShow_PartList = ParentInsData.StyleData.IsVisiblePartsList;
		IsShowSubmodelPreview = ParentInsData.StyleData.IsVisibleSubmodelPreview;

		if (setUseGlobal) {
			IsStepComponentsUseGlobalStyle = true;
		}
	}

	/// <summary>
	/// Publishes this step's effective visibilities to the shared style, which changes every step
	/// still following it. It can then reattach this step. The values are read before the flag
	/// changes, so a local step publishes its local values.
	/// </summary>
	public void UpdateToGlobal_StepComponents(bool setUseGlobal = true)
	{
		ParentInsData.StyleData.IsVisibleStepNumber = IsShowStepNumber;
		ParentInsData.StyleData.IsVisiblePartsList = IsShow_PartList;
		ParentInsData.StyleData.IsVisibleSubmodelPreview = IsShowSubmodelPreview;

		if (setUseGlobal) {
			IsStepComponentsUseGlobalStyle = true;
		}
	}
	#endregion

	#region StepNumber
	/// <summary>
	/// Seeds the step number font and padding from the global style. It handles the flag the same
	/// way as RevertToGlobal_StepComponents, but for IsStepNumberUseGlobalStyle.
	/// </summary>
	public void RevertToGlobal_StepNumber(bool setUseGlobal = true)
	{
		StepNumberFontFamily = ParentInsData.StyleData.StepNumberFontFamily;
		StepNumberFontColor = ParentInsData.StyleData.StepNumberFontColor;
		StepNumberFontSize = ParentInsData.StyleData.StepNumberFontSize;
		StepNumberFontStyle = ParentInsData.StyleData.StepNumberFontStyle;
		StepNumberPaddingInMili = ParentInsData.StyleData.StepNumberPaddingInMili;

		if (setUseGlobal) {
			IsStepNumberUseGlobalStyle = true;
		}
	}

	/// <summary>
	/// Makes this step's step number font and padding the global style for every step using it.
	/// </summary>
	public void UpdateGlobal_StepNumber(bool setUseGlobal = true)
	{
		ParentInsData.StyleData.StepNumberFontFamily = StepNumberFontFamily;
		ParentInsData.StyleData.StepNumberFontColor = StepNumberFontColor;
		ParentInsData.StyleData.StepNumberFontSize = StepNumberFontSize;
		ParentInsData.StyleData.StepNumberFontStyle = StepNumberFontStyle;
		ParentInsData.StyleData.StepNumberPaddingInMili = StepNumberPaddingInMili;

		if (setUseGlobal) {
			IsStepNumberUseGlobalStyle = true;
		}
	}
	#endregion

	#region PartsList
	/// <summary>
	/// Seeds the whole parts list group from the global style: background, border, part scale,
	/// font, font offset, padding and spacing. The part scale still passes through its 0.1 minimum.
	/// </summary>
	public void RevertToGlobal_PartsList(bool setUseGlobal = true)
	{
		// Style
		IsPartsListUseBackground = ParentInsData.StyleData.IsPartsListUseBgColor;
		PartsListBgColor = ParentInsData.StyleData.m_partsListBgColor;
		IsPartsListUseBorder = ParentInsData.StyleData.IsPartsListUseBorder;
		PartsListBorderColor = ParentInsData.StyleData.m_partsListBorderColor;
		PartsListBorderThickness = ParentInsData.StyleData.PartsListBorderThickness;
		PartsListBorderRadius = ParentInsData.StyleData.PartsListBorderRadius;
		PartsListPartScale = ParentInsData.StyleData.PartsListPartScale;
		// Font
		PartsListFontFamily = ParentInsData.StyleData.PartsListFontFamily;
		PartsListFontColor = ParentInsData.StyleData.PartsListFontColor;
		PartsListFontSize = ParentInsData.StyleData.PartsListFontSize;
		PartsListFontStyle = ParentInsData.StyleData.PartsListFontStyle;
		PartsListFontOffsetInMili = ParentInsData.StyleData.PartsListFontOffsetInMili;
		PartsListPaddingInMili = ParentInsData.StyleData.PartsListPaddingInMili;
		PartsListSpacingInMili = ParentInsData.StyleData.PartsListSpacingInMili;

		if (setUseGlobal) {
			IsPartsListUseGlobalStyle = true;
		}
	}

	/// <summary>
	/// Publishes every parts list value, including part scale, offset, padding and spacing, as the
	/// global style.
	/// </summary>
	public void UpdateGlobal_PartsList(bool setUseGlobal = true)
	{
		// Style
		ParentInsData.StyleData.IsPartsListUseBgColor = IsPartsListUseBackground;
		ParentInsData.StyleData.PartsListBgColor = PartsListBgColor;
		ParentInsData.StyleData.IsPartsListUseBorder = IsPartsListUseBorder;
		ParentInsData.StyleData.PartsListBorderColor = PartsListBorderColor;
		ParentInsData.StyleData.PartsListBorderThickness = PartsListBorderThickness;
		ParentInsData.StyleData.PartsListBorderRadius = PartsListBorderRadius;
		ParentInsData.StyleData.PartsListPartScale = PartsListPartScale;
		// Font
		ParentInsData.StyleData.PartsListFontFamily = PartsListFontFamily;
		ParentInsData.StyleData.PartsListFontColor = PartsListFontColor;
		ParentInsData.StyleData.PartsListFontSize = PartsListFontSize;
		ParentInsData.StyleData.PartsListFontStyle = PartsListFontStyle;
		ParentInsData.StyleData.PartsListFontOffsetInMili = PartsListFontOffsetInMili;
		ParentInsData.StyleData.PartsListPaddingInMili = PartsListPaddingInMili;
		ParentInsData.StyleData.PartsListSpacingInMili = PartsListSpacingInMili;

		if (setUseGlobal) {
			IsPartsListUseGlobalStyle = true;
		}
	}
	#endregion

	#region SubmodelPreview
	/// <summary>
	/// Seeds the submodel preview group from the global style. This includes multiplier visibility,
	/// which belongs to this group rather than to the step-components group.
	/// </summary>
	public void RevertToGlobal_SubModelPreview(bool setUseGlobal = true)
	{
		// Style
		IsSubModelUseBackground = ParentInsData.StyleData.IsSubmodelPreviewUseBgColor;
		SubmodelPreviewBgColor = ParentInsData.StyleData.m_submodelPreviewBgColor;
		IsSubModelUseBorder = ParentInsData.StyleData.IsSubmodelPreviewUseBorderColor;
		SubmodelPreviewBorderColor = ParentInsData.StyleData.m_submodelPreviewBorderColor;
		SubmodelPreviewBorderThickness = ParentInsData.StyleData.SubmodelPreviewBorderThickness;
		SubmodelPreviewBorderRadius = ParentInsData.StyleData.SubmodelPreviewBorderRadius;
		IsShowSubmodelPreviewMultiplier = ParentInsData.StyleData.IsVisibleSubmodelPreviewMultiplier;
		// Font
		SubModelPreviewFontFamily = ParentInsData.StyleData.SubModelPreviewFontFamily;
		SubModelPreviewFontStyle = ParentInsData.StyleData.SubModelPreviewFontStyle;
		SubModelPreviewFontSize = ParentInsData.StyleData.SubModelPreviewFontSize;
		SubModelPreviewFontColor = ParentInsData.StyleData.SubModelPreviewFontColor;
		SubmodelPreviewPaddingInMili = ParentInsData.StyleData.SubmodelPreviewPaddingInMili;
		if (setUseGlobal) {
			IsSubModelPreviewUseGlobalStyle = true;
		}
	}

	/// <summary>
	/// Publishes every submodel preview value, including multiplier visibility, as the global
	/// style.
	/// </summary>
	public void UpdateGlobal_SubModelPreview(bool setUseGlobal = true)
	{
		// Style
		ParentInsData.StyleData.IsSubmodelPreviewUseBgColor = IsSubModelUseBackground;
		ParentInsData.StyleData.SubmodelPreviewBgColor = SubmodelPreviewBgColor;
		ParentInsData.StyleData.IsSubmodelPreviewUseBorderColor = IsSubModelUseBorder;
		ParentInsData.StyleData.SubmodelPreviewBorderColor = SubmodelPreviewBorderColor;
		ParentInsData.StyleData.SubmodelPreviewBorderThickness = SubmodelPreviewBorderThickness;
		ParentInsData.StyleData.SubmodelPreviewBorderRadius = SubmodelPreviewBorderRadius;
		ParentInsData.StyleData.IsVisibleSubmodelPreviewMultiplier = IsShowSubmodelPreviewMultiplier;
		// Font
		ParentInsData.StyleData.SubModelPreviewFontFamily = SubModelPreviewFontFamily;
		ParentInsData.StyleData.SubModelPreviewFontStyle = SubModelPreviewFontStyle;
		ParentInsData.StyleData.SubModelPreviewFontSize = SubModelPreviewFontSize;
		ParentInsData.StyleData.SubModelPreviewFontColor = SubModelPreviewFontColor;
		ParentInsData.StyleData.SubmodelPreviewPaddingInMili = SubmodelPreviewPaddingInMili;
		if (setUseGlobal) {
			IsSubModelPreviewUseGlobalStyle = true;
		}
	}
	#endregion

	/// <summary>
	/// Parameterless callback type for all change events. It is nested, so outside code names it
	/// Ins_StepItemData.VoidDelegate.
	/// </summary>
	public delegate void VoidDelegate();
	/// <summary>
	/// Each Notify method fires its delegate only when it has a subscriber. They are public, so
	/// other code can raise them as well.
	/// </summary>
	public void NotifyStepDataChanged(){
		if (onDataChanged != null) {
			onDataChanged ();
		}
	}
	public void NotifyStepLayoutChanged(){
		if (onStepLayoutChanged != null) {
			onStepLayoutChanged ();
		}
	}
	public void NotifyPartListDataChanged(){
		if (onPartListDataChanged != null) {
			onPartListDataChanged ();
		}
	}
	public void NotifyPartListStyleDataChanged(){
		if (onPartListStyleDataChanged != null) {
			onPartListStyleDataChanged ();
		}
	}
	public void NotifyStepNumDataChanged(){
		if (onStepNumDataChanged != null) {
			onStepNumDataChanged ();
		}
	}
	public void NotifySubModelDataChanged(){
		if (onSubModelDataChanged != null) {
			onSubModelDataChanged ();
		}
	}
	public void NotifySubModelStyleChanged(){
		if (onSubModelStyleChanged != null) {
			onSubModelStyleChanged ();
		}
	}
	public void NotifyCalloutDataChanged(){
		if (onCalloutDataChanged != null) {
			onCalloutDataChanged ();
		}
	}
	public void NotifyCalloutStyleChanged(){
		if (onCalloutStyleChanged != null) {
			onCalloutStyleChanged ();
		}
	}
	public void NotifyRotationIndicatorDataChanged(){
		if (onRotationIndicatorChanged != null) {
			onRotationIndicatorChanged ();
		}
	}

	/// <summary>
	/// Starting depths for the step preview (-100), step number (-30), parts list (-70) and
	/// submodel preview (-80). They are saved in each component's Depth attribute.
	/// </summary>
	int m_StepPreivewDepth = -100;
	int m_StepNumberDepth = -30;
	int m_PartsListDepth = -70;
	int m_SubModelPreviewDepth = -80;

	/// <summary>
	/// Depth setters ignore equal values. Any real change to one of the four depths fires
	/// onComponentDepthChanged.
	/// </summary>
	public int StepPreviewDepth {
		get {
			return m_StepPreivewDepth;
		}
		set {
			if (m_StepPreivewDepth == value) {
				return;
			}
			m_StepPreivewDepth = value;
			NotifyComponenetDepthChanged ();
		}
	}

	public int StepNumberDepth {
		get {
			return m_StepNumberDepth;
		}
		set {
			if (m_StepNumberDepth == value) {
				return;
			}
			m_StepNumberDepth = value;
			NotifyComponenetDepthChanged ();
		}
	}

	public int PartsListDepth {
		get {
			return m_PartsListDepth;
		}
		set {
			if (m_PartsListDepth == value) {
				return;
			}
			m_PartsListDepth = value;
			NotifyComponenetDepthChanged ();
		}
	}

	public int SubModelPreviewDepth {
		get {
			return m_SubModelPreviewDepth;
		}
		set {
			if (m_SubModelPreviewDepth == value) {
				return;
			}
			m_SubModelPreviewDepth = value;
			NotifyComponenetDepthChanged ();
		}
	}

	/// <summary>
	/// There is no per-step copy. Reads and writes go straight to the shared style, so a change
	/// here applies to all steps and raises no event.
	/// </summary>
	public Ins_StyleHelper.LengthUnitT PaddingUnit {
		get {
			return ParentInsData.StyleData.PaddingUnit;
		}
		set {
			if (ParentInsData.StyleData.PaddingUnit == value) {
				return;
			}
			ParentInsData.StyleData.PaddingUnit = value;
		}
	}

	/// <summary>
	/// One flag covers the visibility of the step number, the parts list and the submodel preview
	/// together.
	/// </summary>
	bool m_stepComponentsUseGlobalStyle = true;

	/// <summary>
	/// When the flag is cleared, the field is assigned first and the locals are then seeded from
	/// global. The seeding runs through visibility setters that assign this property false again;
	/// those calls return at the equality check instead of recursing. Setting the flag only
	/// notifies, and the local values are overwritten from global the next time it is cleared.
	/// </summary>
	public bool IsStepComponentsUseGlobalStyle {
		get {
			return m_stepComponentsUseGlobalStyle;
		}
		set {
			if (m_stepComponentsUseGlobalStyle == value) {
				return;
			}
			m_stepComponentsUseGlobalStyle = value;
			if (!m_stepComponentsUseGlobalStyle) {
				RevertToGlobal_StepComponents (false);
			}
			NotifyStepLayoutChanged ();
		}
	}

	/// <summary>
	/// Shared by all four depth setters.
	/// </summary>
	public void NotifyComponenetDepthChanged(){
		if (onComponentDepthChanged != null) {
			onComponentDepthChanged ();
		}
	}
	/// <summary>
	/// Zeroes the parts list, rotation indicator and submodel preview rectangles in place without
	/// raising any event.
	/// </summary>
	public void Reset ()
	{

		m_PartListRect.Set (0, 0, 0, 0);
		m_RotationIndicatorRect.Set (0, 0, 0, 0);
		m_SubmodelPreviewRect.Set (0, 0, 0, 0);
	}
	/// <summary>
	/// A change is reported to the hosting page as a slot size change, not through this step's
	/// delegates. ParentSlotItemData and its page must therefore be set before assigning.
	/// </summary>
	public Rect ContentRectOffset{
		get{ 
			return m_rectOffset;
		}
		set	{ 
			if(m_rectOffset == value){
				return;
			}
			m_rectOffset = value;
			ParentSlotItemData.ParentPageItemData.NotifySlotSizeChanged();
		}
	}
	/// <summary>
	/// A change fires submodel data listeners; equal values are ignored.
	/// </summary>
	public Rect SubmodelPreviewRect{
		get{ 
			return m_SubmodelPreviewRect;
		}
		set	{ 
			if(m_SubmodelPreviewRect == value){
				return;
			}
			m_SubmodelPreviewRect = value;
			NotifySubModelDataChanged ();
		}
	}
	bool m_isShowPartList;
	/// <summary>
	/// Returns the global parts list visibility while the step-components group is global, and the
	/// local field otherwise.
	/// </summary>
	public bool IsShow_PartList{
		get{
			if (IsStepComponentsUseGlobalStyle) {
				return ParentInsData.StyleData.IsVisiblePartsList;
			}
			return m_isShowPartList;
		}
		set	{ 
			// The global flag is cleared before the equality check, so even assigning the current
			// local value switches this step to local visibility.
			IsStepComponentsUseGlobalStyle = false;
			if(m_isShowPartList == value){
				return;
			}
			IsStepComponentsUseGlobalStyle = false;
			m_isShowPartList = value;
			NotifyStepLayoutChanged ();
		}
	}
	/// <summary>
	/// There is no equality check, so every assignment, including the one in InitWithXml, notifies
	/// part list data listeners.
	/// </summary>
	public Rect PartListRect{
		get{ 
			return m_PartListRect;
		}
		set	{
			m_PartListRect=value;
			NotifyPartListDataChanged ();
		}
	}
	bool m_isShowRotationIndicator;
	/// <summary>
	/// Local only, with no global counterpart. WriteToXML emits a FlipIndicator element with
	/// RotationIndicationRect only while this is true.
	/// </summary>
	public bool IsShowRotationIndicator{
		get{ 
			return m_isShowRotationIndicator;
		}
		set	{ 
			if(m_isShowRotationIndicator == value){
				return;
			}
			m_isShowRotationIndicator=value;
			NotifyRotationIndicatorDataChanged ();
		}
	}
	public Rect RotationIndicationRect{
		get{ 
			return m_RotationIndicatorRect;
		}
		set	{ 
			if(m_RotationIndicatorRect == value){
				return;
			}
			m_RotationIndicatorRect=value;
			NotifyRotationIndicatorDataChanged ();
		}
	}

    /// <summary>
    /// The serialized step bound to this item. While it is null, SerializedStepIndex and
    /// IsStepForSubmodelPreview fall back to defaults. SubmMdelPreivewMultiplierCount and
    /// CanSnapinToPrevStepPreview need it set.
    /// </summary>
    public Ins_SerializedLDrawStep SerializedStep {
        get;
        set;
    }

	/// <summary>
	/// Index taken from the SerializedIndex attribute; it stays -1 when never loaded.
	/// </summary>
	int m_initialSerializedStepIndex = -1;

    /// <summary>
    /// Prefers the live serialized step's Index. Before one is bound, it returns the loaded value,
    /// so a step that was only read from XML writes the same index back.
    /// </summary>
    public int SerializedStepIndex{ 
        get	{
				if(SerializedStep==null){
					return m_initialSerializedStepIndex;
				}
				return SerializedStep.Index; 
            }
    }
	/// <summary>
	/// Starts at -1 until assigned. A change notifies step number listeners.
	/// </summary>
	int m_stepNumber=-1;
	public int StepNumber{
		get{ 
			return m_stepNumber;
		}
		set{
			if(m_stepNumber==value){
				return;
			}
			m_stepNumber=value;
			NotifyStepNumDataChanged ();
		}
	}
	public bool IsStepForSubmodelPreview{
		get{
			if (SerializedStep == null) {
				return false;
			}
			return SerializedStep.IsForSubModelPreview;
		}
	}
	/// <summary>
	/// Reads SerializedStep without a null check, so a serialized step must already be bound.
	/// </summary>
	public int SubmMdelPreivewMultiplierCount{
		get{
			return SerializedStep.SubModelPreviewMultiplier;
		}
	}
	/// <summary>
	/// Assigning an explicit camera discards the default one. It always notifies, even when the
	/// same instance is assigned again. Assigning null leaves GetUsedCameraControlInfo returning
	/// null until a default is set again.
	/// </summary>
	public CameraControlInfo CameraControlInfo {
		get { 
			return m_cameraControlInfo;
		}
		set{
			m_cameraControlInfo=value;
            DefaultCameraControlInfo = null;
			NotifyStepDataChanged ();
		}
	}
    /// <summary>
    /// Fallback camera used while no explicit camera exists. WriteToXML saves it under the
    /// DefaultCameraControlInfo_ attribute names only in that case.
    /// </summary>
    public CameraControlInfo DefaultCameraControlInfo {
        get;
        set;
    }

	/// <summary>
	/// The explicit camera wins, otherwise the default is used; either may be null.
	/// </summary>
	public CameraControlInfo GetUsedCameraControlInfo(){
		if (m_cameraControlInfo != null) {
			return m_cameraControlInfo;
		}
		return DefaultCameraControlInfo;
	}

	/// <summary>
	/// True when the step follows its default camera, which CanSnapinToPrevStepPreview requires.
	/// </summary>
	public bool IsUseDefaultCameraControlInfo()
	{
		return m_cameraControlInfo == null;
	}

	Vector3 m_targetPosOffset = Vector3.zero;
	/// <summary>
	/// Saved as the targetPosOffset attribute of StepPreview; a change notifies step data
	/// listeners.
	/// </summary>
	public Vector3 TargetPosOffset{
		get { 
			return m_targetPosOffset;
		}
		set {
			if (m_targetPosOffset == value) {
				return;
			}
			m_targetPosOffset=value;
			NotifyStepDataChanged ();
		}
	}

	/// <summary>
	/// Saved on StepPreview alongside targetPosOffset; a change notifies step data listeners.
	/// </summary>
	public bool IsForcedTargetPosOffset{
		get {
			return m_IsForcedTargetPosOffset;
		}
		set {
			if (m_IsForcedTargetPosOffset == value) {
				return;
			}
			m_IsForcedTargetPosOffset = value;
			NotifyStepDataChanged ();
		}
	}

	/// <summary>
	/// Governs the step number's font family, color, size, style and padding. Clearing it seeds
	/// those locals from global before notifying step number listeners.
	/// </summary>
	bool m_IsStepNumberUseGlobalStyle = true;
	public bool IsStepNumberUseGlobalStyle{
		get { 
			return m_IsStepNumberUseGlobalStyle;
		}
		set {
			if (m_IsStepNumberUseGlobalStyle == value) {
				return;
			}
			m_IsStepNumberUseGlobalStyle = value;
			if (!m_IsStepNumberUseGlobalStyle) {
				RevertToGlobal_StepNumber (false);
			}
			NotifyStepNumDataChanged ();
		}
	}

	/// <summary>
	/// Governs every parts list style value. Clearing it seeds them from global before notifying
	/// parts list style listeners.
	/// </summary>
	bool m_IsPartsListUseGlobalStyle = true;
	public bool IsPartsListUseGlobalStyle{
		get { 
			return m_IsPartsListUseGlobalStyle;
		}
		set {
			if (m_IsPartsListUseGlobalStyle == value) {
				return;
			}
			m_IsPartsListUseGlobalStyle = value;
			if (!m_IsPartsListUseGlobalStyle) {
				RevertToGlobal_PartsList (false);
			}
			NotifyPartListStyleDataChanged ();
		}
	}

	/// <summary>
	/// Governs submodel preview style and multiplier visibility. Clearing it seeds them from global
	/// before notifying submodel data listeners.
	/// </summary>
	bool m_IsSubModelPreviewUseGlobalStyle = true;
	public bool IsSubModelPreviewUseGlobalStyle{
		get { 
			return m_IsSubModelPreviewUseGlobalStyle;
		}
		set {
			if (m_IsSubModelPreviewUseGlobalStyle == value) {
				return;
			}
			m_IsSubModelPreviewUseGlobalStyle = value;
			if (!m_IsSubModelPreviewUseGlobalStyle) {
				RevertToGlobal_SubModelPreview (false);
			}
			NotifySubModelDataChanged();
		}
	}

#region Step number
	bool m_IsShowStepNumber = true;
	/// <summary>
	/// Follows the step-components flag, not IsStepNumberUseGlobalStyle. Its setter always detaches
	/// that group, even when the value is unchanged.
	/// </summary>
	public bool IsShowStepNumber
	{
		get { 
			if (IsStepComponentsUseGlobalStyle) {
				return ParentInsData.StyleData.IsVisibleStepNumber;
			}
			return m_IsShowStepNumber;
		}
		set	{ 
			IsStepComponentsUseGlobalStyle = false;
			if(m_IsShowStepNumber == value){
				return;
			}
			m_IsShowStepNumber = value;
			NotifyStepLayoutChanged ();
		}
	}
			
	/// <summary>
	/// Getters test the field directly, while setters go through the property so the first local
	/// edit seeds the rest of the group. Example: with a global size of 10 and a black global
	/// color, setting the size to 14 first copies 10 and black into the locals, then stores 14 and
	/// notifies.
	/// </summary>
	public int StepNumberFontSize
	{
		get {
			if (m_IsStepNumberUseGlobalStyle) {
				return ParentInsData.StyleData.StepNumberFontSize;
			}
			return m_stepNumberFontSize;
		}
		set	{
			IsStepNumberUseGlobalStyle = false;
			if(m_stepNumberFontSize == value){
				return;
			}
			m_stepNumberFontSize = value;
			NotifyStepNumDataChanged ();
		}
	}
			
	public Color StepNumberFontColor
	{
		get {
			if (m_IsStepNumberUseGlobalStyle) {
				return ParentInsData.StyleData.StepNumberFontColor;
			}
			return m_stepNumberFontColor;
		}
		set	{
			IsStepNumberUseGlobalStyle = false;
			if(m_stepNumberFontColor == value){
				return;
			}
			m_stepNumberFontColor = value;
			NotifyStepNumDataChanged ();
		}
	}
			
	public string StepNumberFontFamily
	{
		get {
			if (m_IsStepNumberUseGlobalStyle) {
				return ParentInsData.StyleData.StepNumberFontFamily;
			}
			return m_stepNumberFontFamily;
		}
		set	{
			IsStepNumberUseGlobalStyle = false;
			if(m_stepNumberFontFamily == value){
				return;
			}
			m_stepNumberFontFamily = value;
			NotifyStepNumDataChanged ();
		}
	}
			
	public FontStyle StepNumberFontStyle
	{
		get {
			if (m_IsStepNumberUseGlobalStyle) {
				return ParentInsData.StyleData.StepNumberFontStyle;
			}
			return m_stepNumberFontStyle;
		}
		set	{
			IsStepNumberUseGlobalStyle = false;
			if(m_stepNumberFontStyle == value){
				return;
			}
			m_stepNumberFontStyle = value;
			NotifyStepNumDataChanged ();
		}
	}

	Vector4 m_stepNumberPaddingInMili;
	/// <summary>
	/// Padding changes the step's arrangement, so both step number and layout listeners are
	/// notified.
	/// </summary>
	public Vector4 StepNumberPaddingInMili
	{
		get {
			if (m_IsStepNumberUseGlobalStyle) {
				return ParentInsData.StyleData.StepNumberPaddingInMili;
			}
			return m_stepNumberPaddingInMili;
		}
		set	{
			IsStepNumberUseGlobalStyle = false;
			if(m_stepNumberPaddingInMili == value){
				return;
			}
			m_stepNumberPaddingInMili = value;
			NotifyStepNumDataChanged ();
			NotifyStepLayoutChanged ();
		}
	}

#endregion

#region Parts list
	/// <summary>
	/// Copies the effective, still global, parts list values into the local fields. It writes them
	/// directly, without clearing the flag or notifying, and does nothing once the group is local.
	/// It leaves font offset, padding and spacing untouched.
	/// </summary>
	void InitPartsListLocalStyle ()
	{
		if (!m_IsPartsListUseGlobalStyle) {
			return;
		}
		// Style
		m_partsListPartScale = PartsListPartScale;
		m_partsListBgColor = PartsListBgColor;
		m_partsListBorderThickness = PartsListBorderThickness;
		m_partsListBorderColor = PartsListBorderColor;
		m_partsListBorderRadius = PartsListBorderRadius;
		// Font
		m_partsListFontFamily = PartsListFontFamily;
		m_partsListFontStyle = PartsListFontStyle;
		m_partsListFontSize = PartsListFontSize;
		m_partsListFontColor = PartsListFontColor;
	}

	// Style
	bool m_isPartsListUseBackground = true;
	/// <summary>
	/// Together with the border toggle below, this checks the group flag through the property
	/// rather than the field; both behave the same.
	/// </summary>
	public bool IsPartsListUseBackground
	{
		get {
			if (IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.IsPartsListUseBgColor;
			}
			return m_isPartsListUseBackground;
		}
		set	{
			IsPartsListUseGlobalStyle = false;
			if(m_isPartsListUseBackground == value){
				return;
			}
			m_isPartsListUseBackground = value;
			NotifyPartListStyleDataChanged ();
		}
	}

	bool m_partsListUseBorder = true;
	public bool IsPartsListUseBorder{
		get {
			if (IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.IsPartsListUseBorder;
			}
			return m_partsListUseBorder;
		}
		set { 
			IsPartsListUseGlobalStyle = false;
			if(m_partsListUseBorder == value){
				return;
			}
			m_partsListUseBorder = value;
			NotifyPartListStyleDataChanged ();
		}
	}

	float m_partsListPartScale = 1.0f;
	/// <summary>
	/// Values below 0.1 are stored as 0.1; for example, 0.05 becomes 0.1. The clamp runs after the
	/// equality check. A change is reported to part list data listeners, not to style listeners.
	/// </summary>
	public float PartsListPartScale
	{
		get {
			if (m_IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.PartsListPartScale;
			}
			return m_partsListPartScale;
		}
		set	{
			IsPartsListUseGlobalStyle = false;
			if(m_partsListPartScale == value){
				return;
			}
			m_partsListPartScale = value;
			if (m_partsListPartScale < 0.1f) {
				m_partsListPartScale = 0.1f;
			}
			NotifyPartListDataChanged ();
		}
	}

	public Color PartsListBgColor{
		get {
			if (m_IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.PartsListBgColor;
			}
			return m_partsListBgColor;
		}
		set { 
			IsPartsListUseGlobalStyle = false;
			if(m_partsListBgColor == value){
				return;
			}
			m_partsListBgColor = value;
			NotifyPartListStyleDataChanged ();
		}
	}

	public int PartsListBorderThickness{
		get {
			if (m_IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.PartsListBorderThickness;
			}
			return m_partsListBorderThickness;
		}
		set { 
			IsPartsListUseGlobalStyle = false;
			if(m_partsListBorderThickness == value){
				return;
			}
			m_partsListBorderThickness = value;
			NotifyPartListStyleDataChanged ();
		}
	}

	public Color PartsListBorderColor{
		get {
			if (m_IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.PartsListBorderColor;
			}
			return m_partsListBorderColor;
		}
		set { 
			IsPartsListUseGlobalStyle = false;
			if(m_partsListBorderColor == value){
				return;
			}
			m_partsListBorderColor = value;
			NotifyPartListStyleDataChanged ();
		}
	}

	public int PartsListBorderRadius{
		get {
			if (m_IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.PartsListBorderRadius;
			}
			return m_partsListBorderRadius;
		}
		set { 
			IsPartsListUseGlobalStyle = false;
			if(m_partsListBorderRadius == value){
				return;
			}
			m_partsListBorderRadius = value;
			NotifyPartListStyleDataChanged ();
		}
	}
	//Font
	public int PartsListFontSize{
		get {
			if (m_IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.PartsListFontSize;
			}
			return m_partsListFontSize;
		}
		set	{ 
			IsPartsListUseGlobalStyle = false;
			if(m_partsListFontSize == value){
				return;
			}
			m_partsListFontSize = value;
			NotifyPartListStyleDataChanged ();
		}
	}

	public Color PartsListFontColor{
		get { 
			if (m_IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.PartsListFontColor;
			}
			return m_partsListFontColor;
		}
		set { 
			IsPartsListUseGlobalStyle = false;
			if(m_partsListFontColor == value){
				return;
			}
			m_partsListFontColor = value;
			NotifyPartListStyleDataChanged ();
		}
	}
	public string PartsListFontFamily{
		get { 
			if (m_IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.PartsListFontFamily;
			}
			return m_partsListFontFamily;
		}
		set { 
			IsPartsListUseGlobalStyle = false;
			if(m_partsListFontFamily == value){
				return;
			}
			m_partsListFontFamily = value;
			NotifyPartListStyleDataChanged ();
		}
	}
	public FontStyle PartsListFontStyle{
		get {
			if (m_IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.PartsListFontStyle;
			}
			return m_partsListFontStyle;
		}
		set {
			IsPartsListUseGlobalStyle = false;
			if(m_partsListFontStyle == value){
				return;
			}
			m_partsListFontStyle = value;
			NotifyPartListStyleDataChanged ();
		}
	}

	Vector2 m_partsListFontOffsetInMili = new Vector2 ();
	/// <summary>
	/// Offset, padding and spacing notify both part list data and step layout listeners, not parts
	/// list style listeners.
	/// </summary>
	public Vector2 PartsListFontOffsetInMili{
		get {
			if (m_IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.PartsListFontOffsetInMili;
			}
			return m_partsListFontOffsetInMili;
		}
		set { 
			IsPartsListUseGlobalStyle = false;
			if(m_partsListFontOffsetInMili == value){
				return;
			}
			m_partsListFontOffsetInMili = value;
			NotifyPartListDataChanged ();
			NotifyStepLayoutChanged ();
		}
	}

	Vector4 m_partsListPaddingInMili = new Vector4 ();
	public Vector4 PartsListPaddingInMili
	{
		get {
			if (m_IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.PartsListPaddingInMili;
			}
			return m_partsListPaddingInMili;
		}
		set	{
			IsPartsListUseGlobalStyle = false;
			if(m_partsListPaddingInMili == value){
				return;
			}
			m_partsListPaddingInMili = value;
			NotifyPartListDataChanged ();
			NotifyStepLayoutChanged ();
		}
	}

	Vector2 m_partsListSpacingInMili = new Vector2 ();
	public Vector2 PartsListSpacingInMili
	{
		get {
			if (m_IsPartsListUseGlobalStyle) {
				return ParentInsData.StyleData.PartsListSpacingInMili;
			}
			return m_partsListSpacingInMili;
		}
		set	{
			IsPartsListUseGlobalStyle = false;
			if(m_partsListSpacingInMili == value){
				return;
			}
			m_partsListSpacingInMili = value;
			NotifyPartListDataChanged ();
			NotifyStepLayoutChanged ();
		}
	}

#endregion

#region Submodel Preview
	bool m_IsShowSubmodelPreview = true;
	/// <summary>
	/// Part of the step-components group. A change notifies both submodel style and step layout
	/// listeners.
	/// </summary>
	public bool IsShowSubmodelPreview
	{
		get { 
			if (IsStepComponentsUseGlobalStyle) {
				return ParentInsData.StyleData.IsVisibleSubmodelPreview;
			}
			return m_IsShowSubmodelPreview;
		}
		set	{ 
			IsStepComponentsUseGlobalStyle = false;
			if(m_IsShowSubmodelPreview == value){
				return;
			}
			m_IsShowSubmodelPreview = value;
			NotifySubModelStyleChanged ();
			NotifyStepLayoutChanged ();
		}
	}

	bool m_IsShowSubmodelPreviewMultiplier = true;
	/// <summary>
	/// Belongs to the submodel preview group, so its first local edit seeds every submodel style
	/// value.
	/// </summary>
	public bool IsShowSubmodelPreviewMultiplier
	{
		get { 
			if (IsSubModelPreviewUseGlobalStyle) {
				return ParentInsData.StyleData.IsVisibleSubmodelPreviewMultiplier;
			}
			return m_IsShowSubmodelPreviewMultiplier;
		}
		set	{ 
			IsSubModelPreviewUseGlobalStyle = false;
			if(m_IsShowSubmodelPreviewMultiplier == value){
				return;
			}
			m_IsShowSubmodelPreviewMultiplier = value;
			NotifySubModelStyleChanged ();
		}
	}

	// rect.x, rect.y max value is 0.5 (relative to triangle center)
	public Vector2 SubModelPreviewPos
	{
		get{ 
			return m_SubmodelPreviewPos;
		}
		// A change fires submodel style listeners. WriteToXML always saves this value with a
		// visible preview, whether the group is global or local.
		set	{ 
			if(m_SubmodelPreviewPos == value){
				return;
			}
			m_SubmodelPreviewPos=value;
			NotifySubModelStyleChanged ();
		}
	}


	/// <summary>
	/// Becomes true once a multiplier position is assigned through the property or loaded from XML.
	/// Nothing in this class clears it.
	/// </summary>
	public bool IsInitializedSubModelPreviewMultiplierPos {
		get {
			return m_IsInitializedSubmodelPreviewMultiplierPos;
		}
	}

	// unit: 3D unit
	public Vector2 SubModelPreviewMultiplierPos {
		get {
			return m_SubmodelPreviewMultiplierPos;
		}
		// Any different value marks the position as initialized before listeners are told.
		set {
			if (m_SubmodelPreviewMultiplierPos == value) {
				return;
			}
			m_SubmodelPreviewMultiplierPos = value;
			m_IsInitializedSubmodelPreviewMultiplierPos = true;
			NotifySubModelStyleChanged ();
		}
	}

	/// <summary>
	/// Replacing the preview camera scales the multiplier position by the old scale divided by the
	/// new one. Example: old scale 2, new scale 4 and position (10, 6) give a ratio of 0.5 and a
	/// position of (5, 3). There is no rescale when no camera was set before. Otherwise the new
	/// value must be non-null, because its scale is read.
	/// </summary>
	public CameraControlInfo SubModelPreviewCameraControlInfo {
		get {
			return m_subModelPreviewCameraControlInfo;
		}
		set {
			if (m_subModelPreviewCameraControlInfo == value) {
				return;
			}

			if (m_subModelPreviewCameraControlInfo != null) {
				float scaleRatio = m_subModelPreviewCameraControlInfo.orthographicScale / value.orthographicScale;
				m_SubmodelPreviewMultiplierPos *= scaleRatio;
			}

			m_subModelPreviewCameraControlInfo = value;
			NotifySubModelDataChanged ();
		}
	}

	/// <summary>
	/// Same rescaling and replacement as SubModelPreviewCameraControlInfo, but raises no event.
	/// </summary>
	public CameraControlInfo SubModelPreviewCameraControlInfoWONotification {
		set {
			if (m_subModelPreviewCameraControlInfo == value) {
				return;
			}

			if (m_subModelPreviewCameraControlInfo != null) {
				float scaleRatio = m_subModelPreviewCameraControlInfo.orthographicScale / value.orthographicScale;
				m_SubmodelPreviewMultiplierPos *= scaleRatio;
			}

			m_subModelPreviewCameraControlInfo = value;
		}
	}

	bool m_IsSubModelUseBackground = true;
	/// <summary>
	/// Background and border toggles of the submodel preview group. They check the group flag
	/// through the property; the style values below check the field.
	/// </summary>
	public bool IsSubModelUseBackground{
		get {
			if (IsSubModelPreviewUseGlobalStyle) {
				return ParentInsData.StyleData.IsSubmodelPreviewUseBgColor;
			}
			return m_IsSubModelUseBackground;
		}
		set { 
			IsSubModelPreviewUseGlobalStyle = false;
			if(m_IsSubModelUseBackground == value){
				return;
			}
			m_IsSubModelUseBackground = value;
			NotifySubModelStyleChanged ();
		}
	}

	bool m_IsSubModelUseBorder = true;
	public bool IsSubModelUseBorder{
		get {
			if (IsSubModelPreviewUseGlobalStyle) {
				return ParentInsData.StyleData.IsSubmodelPreviewUseBorderColor;
			}
			return m_IsSubModelUseBorder;
		}
		set	{ 
			IsSubModelPreviewUseGlobalStyle = false;
			if(m_IsSubModelUseBorder == value){
				return;
			}
			m_IsSubModelUseBorder = value;
			NotifySubModelStyleChanged ();
		}
	}

	/// <summary>
	/// Like the parts list properties: the global value is used while
	/// m_IsSubModelPreviewUseGlobalStyle is set. The first local edit seeds every submodel value,
	/// including multiplier visibility, before storing the new one.
	/// </summary>
	public Color SubmodelPreviewBgColor{
		get { 
			if (m_IsSubModelPreviewUseGlobalStyle) {
				return ParentInsData.StyleData.SubmodelPreviewBgColor;
			}
			return m_submodelPreviewBgColor;
		}
		set {
			IsSubModelPreviewUseGlobalStyle = false;
			if(m_submodelPreviewBgColor == value){
				return;
			}
			m_submodelPreviewBgColor = value;
			NotifySubModelStyleChanged ();
		}
	}
	public int SubmodelPreviewBorderThickness
	{
		get { 
			if (m_IsSubModelPreviewUseGlobalStyle) {
				return ParentInsData.StyleData.SubmodelPreviewBorderThickness;
			}
			return m_submodelPreviewBorderThickness;
		}
		set {
			IsSubModelPreviewUseGlobalStyle = false;
			if(m_submodelPreviewBorderThickness == value){
				return;
			}
			m_submodelPreviewBorderThickness = value;
			NotifySubModelStyleChanged ();
		}
	}
	public Color SubmodelPreviewBorderColor
	{
		get { 
			if (m_IsSubModelPreviewUseGlobalStyle) {
				return ParentInsData.StyleData.SubmodelPreviewBorderColor;
			}
			return m_submodelPreviewBorderColor;
		}
		set {
			IsSubModelPreviewUseGlobalStyle = false;
			if(m_submodelPreviewBorderColor == value){
				return;
			}
			m_submodelPreviewBorderColor = value;
			NotifySubModelStyleChanged ();
		}
	}
	public int SubmodelPreviewBorderRadius
	{
		get
		{ 
			if (m_IsSubModelPreviewUseGlobalStyle) {
				return ParentInsData.StyleData.SubmodelPreviewBorderRadius;
			}
			return m_submodelPreviewBorderRadius;
		}
		set
		{
			IsSubModelPreviewUseGlobalStyle = false;
			if(m_submodelPreviewBorderRadius == value){
				return;
			}
			m_submodelPreviewBorderRadius = value;
			NotifySubModelStyleChanged ();
		}
	}

	public int SubModelPreviewFontSize{
		get {
			if (m_IsSubModelPreviewUseGlobalStyle) {
				return ParentInsData.StyleData.SubModelPreviewFontSize;
			}
			return m_submodelPreviewFontSize;
		}
		set {
			IsSubModelPreviewUseGlobalStyle = false;
			if(m_submodelPreviewFontSize == value){
				return;
			}
			m_submodelPreviewFontSize = value;
			NotifySubModelStyleChanged ();
		}
	}
	public Color SubModelPreviewFontColor{
		get { 
			if (m_IsSubModelPreviewUseGlobalStyle) {
				return ParentInsData.StyleData.SubModelPreviewFontColor;
			}
			return m_submodelPreviewFontColor;
		}
		set { 
			IsSubModelPreviewUseGlobalStyle = false;
			if(m_submodelPreviewFontColor == value){
				return;
			}
			m_submodelPreviewFontColor = value;
			NotifySubModelStyleChanged ();
		}
	}
    /// <summary>
    /// The local default only matters until the group goes local, when seeding overwrites it with
    /// the global family.
    /// </summary>
    string m_submodelPreviewFontFamily = "Arial";
	public string SubModelPreviewFontFamily{
		get { 
			if (m_IsSubModelPreviewUseGlobalStyle) {
				return ParentInsData.StyleData.SubModelPreviewFontFamily;
			}
			return m_submodelPreviewFontFamily;
		}
		set { 
			IsSubModelPreviewUseGlobalStyle = false;
			if(m_submodelPreviewFontFamily == value){
				return;
			}
			m_submodelPreviewFontFamily = value;
			NotifySubModelStyleChanged ();
		}
	}
	public FontStyle SubModelPreviewFontStyle{
		get {
			if (m_IsSubModelPreviewUseGlobalStyle) {
				return ParentInsData.StyleData.SubModelPreviewFontStyle;
			}
			return m_submodelPreviewFontStyle;
		}
		set {
			IsSubModelPreviewUseGlobalStyle = false;
			if(m_submodelPreviewFontStyle == value){
				return;
			}
			m_submodelPreviewFontStyle = value;
			NotifySubModelStyleChanged ();
		}
	}

	Vector4 m_submodelPreviewPaddingInMili = new Vector4();
	/// <summary>
	/// Padding notifies both submodel style and step layout listeners.
	/// </summary>
	public Vector4 SubmodelPreviewPaddingInMili
	{
		get {
			if (m_IsSubModelPreviewUseGlobalStyle) {
				return ParentInsData.StyleData.SubmodelPreviewPaddingInMili;
			}
			return m_submodelPreviewPaddingInMili;
		}
		set	{
			IsSubModelPreviewUseGlobalStyle = false;
			if(m_submodelPreviewPaddingInMili == value){
				return;
			}
			m_submodelPreviewPaddingInMili = value;
			NotifySubModelStyleChanged ();
			NotifyStepLayoutChanged ();
		}
	}
	/// <summary>
	/// Recomputed on every read from the effective millimeter padding, so it follows the global
	/// style while the group is global.
	/// </summary>
	public Vector4 SubmodelPreviewPaddingInPixel{
		get { 
			return Ins_StyleHelper.LengthUnit.ConvertUnits (SubmodelPreviewPaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3);
		}
	}
#endregion

	/// <summary>
	/// Returns the previous step's data when it matches this step closely enough, else null. Only a
	/// step on its default camera that is not the first step of its model qualifies. It walks
	/// backwards past callout steps, then requires the same parent model, normalized orthographic
	/// scales within 0.001, and slot width and height each differing by less than 20. Example:
	/// slots of 300×200 and 315×210 differ by 15 and 10, so they pass.
	/// </summary>
	public Ins_StepItemData CanSnapinToPrevStepPreview ()
	{
		// The first step is detected by position in the parent model's step list, not by the
		// absence of Prev.
		bool isFirstStep = SerializedStep.LDrawStep.ParentModel.Steps.IndexOf (SerializedStep.LDrawStep) == 0;
		if (!isFirstStep && IsUseDefaultCameraControlInfo ()) {
			Ins_SerializedLDrawStep prevSerializedStepData = SerializedStep;
			Ins_StepItemData prevStepItemData = null;
			// Stops at the first earlier step that is not inside a callout. Running past the start
			// returns null.
			while (true) {
				prevSerializedStepData = prevSerializedStepData.Prev;
				if (prevSerializedStepData == null) {
					return null;
				}
				prevStepItemData = Ins_StepItemDataManager.Instance.GetStepItemData (prevSerializedStepData);
				if (!prevStepItemData.IsStepInCallOut) {
					break;
				}
			}

			// The comparisons use the cameras actually in use, so either step may be on an
			// explicit or a default camera.
			if (prevStepItemData != null
				&& prevStepItemData.SerializedStep.LDrawStep.ParentModel == SerializedStep.LDrawStep.ParentModel
				&& Vertex.FastApproximately(prevStepItemData.GetUsedCameraControlInfo().NormalizedOrthoScale, GetUsedCameraControlInfo().NormalizedOrthoScale, 0.001f)
				&& Mathf.Abs(prevStepItemData.ParentSlotItemData.Width - ParentSlotItemData.Width) < 20
				&& Mathf.Abs(prevStepItemData.ParentSlotItemData.Height - ParentSlotItemData.Height) < 20) {
				return prevStepItemData;
			}
		}
		return null;
	}


#region XML
/*
<Step SerializedIndex="3" >
	<FlipIndicator rect="x y width height" />
	<StepPreview Depth="-100" targetPosOffset="x y z" cameraScale="scale" IsForcedTargetPosOffset="0" >
		<PartsList Rect="x y width height" />
		<TargetPos x="x" y="y" z="z" />
		<cameraAngle fai="fai" theta="theta" />
		<modelAngle x="x" y="y" z="z" />
	</StepPreview>
	<StepNumber Depth="-30">
		<StepNumber FontFamily="Arial" FontStyle="Normal" FontColor="#1C232BFF" FontSize="10" />
		<Padding LRBT="1.25 1.25 1.25 1.25" />
	</StepNumber>
	<PartList Rect="0 0 0.001 0.0008125" Depth="-70">
		<Colors IsUseBgColor="True" BgColor="#EBEFF3FF" IsUseBorder="False" BorderColor="#DFE2E6FF" BorderThickness="0" BorderRadius="0" />
		<PartSize Scale="1" />
		<PartCount FontSize="11" FontColor="#000000FF" FontFamily="Arial" FontStyle="Normal" FontOffset="0 0" />
		<Padding LRBT="1.25 1.25 1.25 1.25" />
		<Spacing Horizontal="1.25" Vertical="1.25" />
	</PartList>
	<SubmodelPreview Depth="-80" Position="0.2 0.2">
		<Orientation cameraScale="scale" TargetPos="x y z" cameraAngle="fai theta" modelAngle="x y z" />
		<Colors IsUseBgColor="True" BgColor="#EBEFF3FF" IsUseBorder="False" BorderColor="#DFE2E6FF" BorderThickness="0" BorderRadius="0" />
		<Multiplier IsVisible="True" Position="x y" FontSize="10" FontColor="#444444FF" FontFamily="Arial" FontStyle="Normal" />
		<Padding LRBT="1.25 1.25 1.25 1.25" />
	</SubmodelPreview>
	<CallOut LastStepPosition="x y">
		<CallOutItemData position="x y" IsParametic="True or False" angle="180.0" showSeparationLine="True or False" stepCount="int">
			<Page Width="240" IsLandscape="True or False" />
			<Size WidthInMili="14.718985" />
			<CameraInfo Type="Global or Local" cameraScale="scale" TargetPos="x y z" cameraAngle="fai theta" modelAngle="x y z" />
			<ArrowStartPoint ArrowOrigin="6" LocalPosition="36.80442 24.09177" GlobalPosition="36.80442 24.09177" />
			<Step SerializedIndex="1" >
				<StepPreview Depth="-100" >
					<PartsList Rect="48.38245 41.25258 23.33915 32.03653" />
				</StepPreview>
				<ArrowTip ArrowTail="1" LocalPosition="16.88348 11.54918" GlobalPosition="16.88348 11.54918"/>
			</Step>
			<Step SerializedIndex="2" >
				<StepPreview Depth="-100" >
					<PartsList Rect="0 0 0.001 0.0008125" />
				</StepPreview>
				<ArrowTip ArrowTail="2" LocalPosition="14.503 -29.83675" GlobalPosition="14.503 -29.83675" />
			</Step>
		</CallOutItemData>
	</CallOut>
	<BufferExchange>
		<BufferExchangeItemData target="y" state="on"/>
		<BufferExchangeItemData target="y" state="off"/>
	</BufferExchange>
</Step>
*/

    public void InitWithXml(Ins_InsData insData, XmlElement parentElement)
	{
		// Set first so that setters seeding local values from global read this instruction set's
		// style.
		ParentInsData=insData;
//STEP
		string strTmp=parentElement.GetAttribute("SerializedIndex");
		int iTmp;
		bool bTmp;
		float fTmp;
		string[] arrayTmp;
		// Kept only as the fallback for SerializedStepIndex. A missing or non-numeric value leaves
		// -1.
		if(int.TryParse(strTmp,out iTmp)){
			m_initialSerializedStepIndex=iTmp;
		}

		// Read in the order xMin xMax yMin yMax, matching WriteToXML. It is stored in the field,
		// so no slot-size event fires, and it is ignored unless there are exactly four
		// space-separated values.
		strTmp=parentElement.GetAttribute("RectOffset");
		if (!string.IsNullOrEmpty (strTmp)) {
			arrayTmp=	strTmp.Split (' ');
			if(arrayTmp.Length == 4){
				m_rectOffset.xMin = Ins_StyleHelper.StringFormatter.ParseFloat(arrayTmp[0]);
				m_rectOffset.xMax  = Ins_StyleHelper.StringFormatter.ParseFloat(arrayTmp[1]);
				m_rectOffset.yMin  = Ins_StyleHelper.StringFormatter.ParseFloat(arrayTmp[2]);
				m_rectOffset.yMax  = Ins_StyleHelper.StringFormatter.ParseFloat(arrayTmp[3]);
			}
		}
		// These attributes exist only when the step-components group was local at save time.
		// Assigning any of them through its setter makes the group local again; without them the
		// group stays global.
		strTmp=parentElement.GetAttribute("IsVisibleStepNumber");
		if (bool.TryParse (strTmp, out bTmp)) {
			IsShowStepNumber= bTmp;
		}
		strTmp=parentElement.GetAttribute("IsVisiblePartsList");
		if (bool.TryParse (strTmp, out bTmp)) {
			IsShow_PartList = bTmp;
		}
		strTmp=parentElement.GetAttribute("IsVisibleSubModelPreview");
		if (bool.TryParse (strTmp, out bTmp)) {
			IsShowSubmodelPreview = bTmp;
		}
//StepPreview
		XmlElement stepPreviewElement= parentElement.SelectSingleNode ("StepPreview") as XmlElement;
		if (stepPreviewElement != null) {
			if(int.TryParse(stepPreviewElement.GetAttribute ("Depth"),out iTmp)){
				StepPreviewDepth=iTmp;
			}
			strTmp = stepPreviewElement.GetAttribute ("targetPosOffset");
			if (!string.IsNullOrEmpty (strTmp)) {
				arrayTmp = strTmp.Split (' ');
				if (arrayTmp.Length == 3) {
					TargetPosOffset = new Vector3 (Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [2]));
				}
			}
			strTmp = stepPreviewElement.GetAttribute ("IsForcedTargetPosOffset");
			if (bool.TryParse (strTmp, out bTmp)) {
				IsForcedTargetPosOffset = bTmp;
			}
			// For files whose SaveVersion compares below 2.0.1_75, the stored scale is divided by
			// 1.7647059, so a saved 3.0 loads as 1.7. The conversion is skipped when insData or
			// its SaveVersion is null, as in Clone.
			strTmp = stepPreviewElement.GetAttribute ("cameraScale");
			if (!string.IsNullOrEmpty (strTmp)) {
				if(m_cameraControlInfo==null){
					m_cameraControlInfo=new CameraControlInfo();
				}
				fTmp = Ins_StyleHelper.StringFormatter.ParseFloat(strTmp);
                if (insData != null && insData.SaveVersion != null && Ins_VersionChecker.Compare(insData.SaveVersion, "2.0.1_75") < 0) {
                    fTmp /= 1.7647059f;
                }
                m_cameraControlInfo.orthographicScale = fTmp;
			}
			strTmp = stepPreviewElement.GetAttribute ("TargetPos");
			if (!string.IsNullOrEmpty (strTmp)) {
				arrayTmp = strTmp.Split (' ');
				if (arrayTmp.Length == 3) {
					m_cameraControlInfo.targetPos = new Vector3 (Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [2]));
				}
			}
			// Expects exactly two numbers, fai then theta; any other count is ignored.
			strTmp = stepPreviewElement.GetAttribute ("cameraAngle");
			if (!string.IsNullOrEmpty (strTmp)) {
				arrayTmp = strTmp.Split (' ');
				if (arrayTmp.Length == 2) {
					if(m_cameraControlInfo==null){
						m_cameraControlInfo=new CameraControlInfo();
					}
					m_cameraControlInfo.fai = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]);
					m_cameraControlInfo.theta = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]);
				}
			}
			strTmp = stepPreviewElement.GetAttribute ("modelAngle");
			if (!string.IsNullOrEmpty (strTmp)) {
				arrayTmp = strTmp.Split (' ');
				if (arrayTmp.Length == 3) {
					if(m_cameraControlInfo==null){
						m_cameraControlInfo=new CameraControlInfo();
					}
					m_cameraControlInfo.rotationForModel_x = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]);
					m_cameraControlInfo.rotationForModel_y = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]);
					m_cameraControlInfo.rotationForModel_z = Ins_StyleHelper.StringFormatter.ParseFloat(arrayTmp [2]);
				}
			}


			// The default camera attributes are only written when no explicit camera existed. They
			// are restored into DefaultCameraControlInfo with the same version conversion, so
			// IsUseDefaultCameraControlInfo reloads with its saved value.
			strTmp = stepPreviewElement.GetAttribute ("DefaultCameraControlInfo_cameraScale");
			if (!string.IsNullOrEmpty (strTmp)) {
				if(DefaultCameraControlInfo==null){
					DefaultCameraControlInfo=new CameraControlInfo();
				}
				fTmp = Ins_StyleHelper.StringFormatter.ParseFloat(strTmp);
                if (insData != null && insData.SaveVersion != null && Ins_VersionChecker.Compare(insData.SaveVersion, "2.0.1_75") < 0) {
                    fTmp /= 1.7647059f;
                }
                DefaultCameraControlInfo.orthographicScale = fTmp;
			}
			strTmp = stepPreviewElement.GetAttribute ("DefaultCameraControlInfo_TargetPos");
			if (!string.IsNullOrEmpty (strTmp)) {
				arrayTmp = strTmp.Split (' ');
				if (arrayTmp.Length == 3) {
					if(DefaultCameraControlInfo==null){
						DefaultCameraControlInfo=new CameraControlInfo();
					}
					DefaultCameraControlInfo.targetPos = new Vector3 (Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [2]));
				}
			}
			strTmp = stepPreviewElement.GetAttribute ("DefaultCameraControlInfo_cameraAngle");
			if (!string.IsNullOrEmpty (strTmp)) {
				arrayTmp = strTmp.Split (' ');
				if (arrayTmp.Length == 2) {
					if(DefaultCameraControlInfo==null){
						DefaultCameraControlInfo=new CameraControlInfo();
					}
					DefaultCameraControlInfo.fai = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]);
					DefaultCameraControlInfo.theta = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]);
				}
			}
			strTmp = stepPreviewElement.GetAttribute ("DefaultCameraControlInfo_modelAngle");
			if (!string.IsNullOrEmpty (strTmp)) {
				arrayTmp = strTmp.Split (' ');
				if (arrayTmp.Length == 3) {
					if(DefaultCameraControlInfo==null){
						DefaultCameraControlInfo=new CameraControlInfo();
					}
					DefaultCameraControlInfo.rotationForModel_x = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]);
					DefaultCameraControlInfo.rotationForModel_y = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]);
					DefaultCameraControlInfo.rotationForModel_z = Ins_StyleHelper.StringFormatter.ParseFloat(arrayTmp [2]);
				}
			}
		}
//StepNumber
		XmlElement stepNumElement = parentElement.SelectSingleNode ("StepNumber") as XmlElement;
		if (stepNumElement != null) {
			if(int.TryParse(stepNumElement.GetAttribute ("Depth"),out iTmp)){
				StepNumberDepth=iTmp;
			}
			XmlElement stepNumberStyleNode = stepNumElement.SelectSingleNode ("StepNumber") as XmlElement;
			if (stepNumberStyleNode != null) {
				strTmp = stepNumberStyleNode.GetAttribute ("FontFamily");
				if (!string.IsNullOrEmpty (strTmp)) {
					StepNumberFontFamily=strTmp;
				}
				strTmp = stepNumberStyleNode.GetAttribute ("FontStyle");
				// Enum.Parse throws on a missing or unknown name; the empty catch keeps the
				// current style.
				try{
					StepNumberFontStyle= (FontStyle)Enum.Parse( typeof(FontStyle), strTmp);
				}catch{
				}
				strTmp = stepNumberStyleNode.GetAttribute ("FontSize");
				if(int.TryParse(strTmp,out iTmp)){
					StepNumberFontSize= iTmp;
				}
				strTmp = stepNumberStyleNode.GetAttribute ("FontColor");
				Color cTmp;
				if(MyColorUtil.TryParseStringToColor(strTmp,out cTmp)){
					StepNumberFontColor=cTmp;
				}
			}
			// With four LRBT numbers they are stored in that order. Otherwise the legacy
			// Horizontal and Vertical pair is used, and Horizontal 2 with Vertical 1 gives (2, 2,
			// 1, 1).
			XmlElement stepNumberPaddingNode = stepNumElement.SelectSingleNode ("Padding") as XmlElement;
			if (stepNumberPaddingNode != null) {
				strTmp = stepNumberPaddingNode.GetAttribute ("LRBT");
				if (!string.IsNullOrEmpty (strTmp)) {
					arrayTmp = strTmp.Split (' ');
					if (arrayTmp.Length == 4) {
						StepNumberPaddingInMili = new Vector4 (Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [2]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [3]));
					}
				} else {// Version DF1.3と古いバージョン
					// A missing Horizontal or Vertical leaves that pair at 0. The padding is
					// assigned even then, which still turns the group local.
					Vector4 v4 = new Vector4 ();
					strTmp = stepNumberPaddingNode.GetAttribute ("Horizontal");
					if (Ins_StyleHelper.StringFormatter.TryParseFloat (strTmp, out fTmp)) {
						v4.x = v4.y = fTmp; 
					}
					strTmp = stepNumberPaddingNode.GetAttribute ("Vertical");
					if (Ins_StyleHelper.StringFormatter.TryParseFloat (strTmp, out fTmp)) {
						v4.z = v4.w = fTmp; 
					}
					StepNumberPaddingInMili = v4;
				}
			}
		}
//PartList
		XmlElement partListElement = parentElement.SelectSingleNode ("PartList") as XmlElement;
		// Depth and Rect are always saved. The style children appear only when the parts list
		// group was local and the list visible.
		if (partListElement != null) {
			if(int.TryParse(partListElement.GetAttribute ("Depth"),out iTmp)){
				PartsListDepth=iTmp;
			}
			strTmp = partListElement.GetAttribute ("Rect");
			if (!string.IsNullOrEmpty (strTmp)) {
				arrayTmp = strTmp.Split (' ');
				if (arrayTmp.Length == 4) {
					// Rect is read as x y width height, unlike RectOffset's min and max order.
					PartListRect = new Rect (Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [2]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [3]));
				}
			}
			XmlElement partListStyleNode = partListElement.SelectSingleNode ("Colors") as XmlElement;
			if (partListStyleNode != null) {
				strTmp = partListStyleNode.GetAttribute ("IsUseBgColor");
				if (bool.TryParse (strTmp, out bTmp)) {
					IsPartsListUseBackground= bTmp;
				}
				// BgColor is read only if the local background flag is true. The field holds the
				// value just parsed, or its seeded or default value when the attribute was absent.
				if (m_isPartsListUseBackground) {
					strTmp = partListStyleNode.GetAttribute ("BgColor");
					Color cTmp;
					if (MyColorUtil.TryParseStringToColor (strTmp, out cTmp)) {
						PartsListBgColor=cTmp;
					}
				}
				strTmp = partListStyleNode.GetAttribute ("IsUseBorder");
				if (bool.TryParse (strTmp, out bTmp)) {
					IsPartsListUseBorder=bTmp;
				}
				if (m_partsListUseBorder) {
					strTmp = partListStyleNode.GetAttribute ("BorderColor");
					Color cTmp;
					if (MyColorUtil.TryParseStringToColor (strTmp, out cTmp)) {
						PartsListBorderColor=cTmp;
					}
					strTmp = partListStyleNode.GetAttribute ("BorderThickness");
					if(int.TryParse(strTmp,out iTmp)){
						PartsListBorderThickness=iTmp;
					}
					strTmp = partListStyleNode.GetAttribute ("BorderRadius");
					if(int.TryParse(strTmp,out iTmp)){
						PartsListBorderRadius=iTmp;
					}
				}
			}
			// PartCount is looked up only when PartSize exists; WriteToXML always writes the two
			// together.
			XmlElement partListPartSizeNode = partListElement.SelectSingleNode ("PartSize") as XmlElement;
			if (partListPartSizeNode != null) {
				strTmp = partListPartSizeNode.GetAttribute ("Scale");
				if(Ins_StyleHelper.StringFormatter.TryParseFloat(strTmp,out fTmp)){
					PartsListPartScale=fTmp;
				}

				partListPartSizeNode = partListElement.SelectSingleNode ("PartCount") as XmlElement;
				strTmp = partListPartSizeNode.GetAttribute ("FontFamily");
				if (!string.IsNullOrEmpty (strTmp)) {
					PartsListFontFamily=strTmp;
				}
				// An unknown or missing style name is swallowed and the current style kept, as
				// with the step number.
				strTmp = partListPartSizeNode.GetAttribute ("FontStyle");
				try{
					PartsListFontStyle= (FontStyle)Enum.Parse( typeof(FontStyle), strTmp);
				}catch{
				}
				strTmp = partListPartSizeNode.GetAttribute ("FontSize");
				if(int.TryParse(strTmp,out iTmp)){
					PartsListFontSize= iTmp;
				}
				strTmp = partListPartSizeNode.GetAttribute ("FontColor");
				Color cTmp;
				if(MyColorUtil.TryParseStringToColor(strTmp,out cTmp)){
					PartsListFontColor=cTmp;
				}
				strTmp = partListPartSizeNode.GetAttribute ("FontOffset");
				if (!string.IsNullOrEmpty (strTmp)) {
					arrayTmp = strTmp.Split (' ');
					if (arrayTmp.Length == 2) {
						PartsListFontOffsetInMili = new Vector2 (Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]));
					}
				}
			}
			XmlElement partListPaddingNode = partListElement.SelectSingleNode ("Padding") as XmlElement;
			if (partListPaddingNode != null) {
				strTmp = partListPaddingNode.GetAttribute ("LRBT");
				if (!string.IsNullOrEmpty (strTmp)) {
					arrayTmp = strTmp.Split (' ');
					if (arrayTmp.Length == 4) {
						PartsListPaddingInMili = new Vector4 (Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [2]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [3]));
					}
				} else { // Version DF1.3 と古いバージョン
					// Legacy parts list padding is halved, unlike the step number and submodel
					// preview: Horizontal 2.5 gives 1.25 on each of x and y.
					Vector4 v4 = new Vector4 ();
					strTmp = partListPaddingNode.GetAttribute ("Horizontal");
					if (Ins_StyleHelper.StringFormatter.TryParseFloat (strTmp, out fTmp)) {
						v4.x = v4.y = fTmp / 2; 
					}
					strTmp = partListPaddingNode.GetAttribute ("Vertical");
					if (Ins_StyleHelper.StringFormatter.TryParseFloat (strTmp, out fTmp)) {
						v4.z = v4.w = fTmp / 2; 
					}
					PartsListPaddingInMili = v4;
				}
			}

			XmlElement partListSpacingNode = partListElement.SelectSingleNode ("Spacing") as XmlElement;
			if (partListSpacingNode != null) {
				// Missing attributes leave that axis at 0, and the assignment turns the group
				// local.
				Vector2 v2 = new Vector2 ();
				strTmp = partListSpacingNode.GetAttribute ("Horizontal");
				if (Ins_StyleHelper.StringFormatter.TryParseFloat (strTmp, out fTmp)) {
					v2.x = fTmp;
				}
				strTmp = partListSpacingNode.GetAttribute ("Vertical");
				if (Ins_StyleHelper.StringFormatter.TryParseFloat (strTmp, out fTmp)) {
					v2.y = fTmp;
				}
				PartsListSpacingInMili = v2;
			} else {//for legacy data
				// Files without a Spacing element get zero spacing written straight into the
				// field, without changing the group flag or notifying.
				m_partsListSpacingInMili = Vector2.zero;
			}
		}
//SubModePreview
		XmlElement submodelPreviewElement = parentElement.SelectSingleNode ("SubmodelPreview") as XmlElement;
		// Present only when the preview was visible at save time. Position goes through its
		// setter, so submodel style listeners fire.
		if (submodelPreviewElement != null) {
			if(int.TryParse(submodelPreviewElement.GetAttribute ("Depth"),out iTmp)){
				SubModelPreviewDepth=iTmp;
			}
			strTmp = submodelPreviewElement.GetAttribute ("Position");
			if (!string.IsNullOrEmpty (strTmp)) {
				arrayTmp = strTmp.Split (' ');
				if (arrayTmp.Length == 2) {
					SubModelPreviewPos = new Vector2 (Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]));
				}
			}
			// Stored in the field directly, so the multiplier position is not rescaled and no
			// event fires; the same version conversion applies to cameraScale.
			XmlElement subModePreviewOrientationElement = submodelPreviewElement.SelectSingleNode ("Orientation") as XmlElement;
			if (subModePreviewOrientationElement != null) {
				strTmp = subModePreviewOrientationElement.GetAttribute ("cameraScale");
				if (!string.IsNullOrEmpty (strTmp)) {
					if(m_subModelPreviewCameraControlInfo==null){
						m_subModelPreviewCameraControlInfo=new CameraControlInfo();
					}
					fTmp = Ins_StyleHelper.StringFormatter.ParseFloat(strTmp);
                    if (insData != null && insData.SaveVersion != null && Ins_VersionChecker.Compare(insData.SaveVersion, "2.0.1_75") < 0) {
                        fTmp /= 1.7647059f;
                    }
                    m_subModelPreviewCameraControlInfo.orthographicScale = fTmp;
				}
				strTmp = subModePreviewOrientationElement.GetAttribute ("TargetPos");
				if (!string.IsNullOrEmpty (strTmp)) {
					arrayTmp = strTmp.Split (' ');
					if (arrayTmp.Length == 3) {
						if(m_subModelPreviewCameraControlInfo==null){
							m_subModelPreviewCameraControlInfo=new CameraControlInfo();
						}
						m_subModelPreviewCameraControlInfo.targetPos = new Vector3 (Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [2]));
					}
				}
				strTmp = subModePreviewOrientationElement.GetAttribute ("cameraAngle");
				if (!string.IsNullOrEmpty (strTmp)) {
					arrayTmp = strTmp.Split (' ');
					if (arrayTmp.Length == 2) {
						if(m_subModelPreviewCameraControlInfo==null){
							m_subModelPreviewCameraControlInfo=new CameraControlInfo();
						}
						m_subModelPreviewCameraControlInfo.fai = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]);
						m_subModelPreviewCameraControlInfo.theta = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]);
					}
				}
				strTmp = subModePreviewOrientationElement.GetAttribute ("modelAngle");
				if (!string.IsNullOrEmpty (strTmp)) {
					arrayTmp = strTmp.Split (' ');
					if (arrayTmp.Length == 3) {
						if(m_subModelPreviewCameraControlInfo==null){
							m_subModelPreviewCameraControlInfo=new CameraControlInfo();
						}
						m_subModelPreviewCameraControlInfo.rotationForModel_x = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]);
						m_subModelPreviewCameraControlInfo.rotationForModel_y = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]);
						m_subModelPreviewCameraControlInfo.rotationForModel_z = Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [2]);
					}
				}
			}

			// Only written for a local group, so assigning these values turns the submodel preview
			// group local again.
			XmlElement subModelPreviewColorStyleNode = submodelPreviewElement.SelectSingleNode ("Colors") as XmlElement;
			if (subModelPreviewColorStyleNode != null) {
				strTmp = subModelPreviewColorStyleNode.GetAttribute ("IsUseBgColor");
				if (bool.TryParse (strTmp, out bTmp)) {
					IsSubModelUseBackground = bTmp;
				}
				if (m_IsSubModelUseBackground) {
					strTmp = subModelPreviewColorStyleNode.GetAttribute ("BgColor");
					Color cTmp;
					if (MyColorUtil.TryParseStringToColor (strTmp, out cTmp)) {
						SubmodelPreviewBgColor=cTmp;
					}
				}
				strTmp = subModelPreviewColorStyleNode.GetAttribute ("IsUseBorder");
				if (bool.TryParse (strTmp, out bTmp)) {
					IsSubModelUseBorder = bTmp;
				}
				if (m_IsSubModelUseBorder) {
					strTmp = subModelPreviewColorStyleNode.GetAttribute ("BorderColor");
					Color cTmp;
					if (MyColorUtil.TryParseStringToColor (strTmp, out cTmp)) {
						SubmodelPreviewBorderColor=cTmp;
					}
					strTmp = subModelPreviewColorStyleNode.GetAttribute ("BorderThickness");
					if(int.TryParse(strTmp,out iTmp)){
						SubmodelPreviewBorderThickness=iTmp;
					}
					strTmp = subModelPreviewColorStyleNode.GetAttribute ("BorderRadius");
					if(int.TryParse(strTmp,out iTmp)){
						SubmodelPreviewBorderRadius=iTmp;
					}
				}
			}

			// Position is written to the field and marked initialized, bypassing the setter and
			// its notification. In the global-style form only Position is saved, so no visibility,
			// font family, style or size is applied from it.
			XmlElement subModelPreviewMultiplierNode = submodelPreviewElement.SelectSingleNode ("Multiplier") as XmlElement;
			if (subModelPreviewMultiplierNode != null) {
				strTmp = subModelPreviewMultiplierNode.GetAttribute ("Position");
				if (!string.IsNullOrEmpty (strTmp)) {
					arrayTmp = strTmp.Split (' ');
					if (arrayTmp.Length == 2) {
						m_SubmodelPreviewMultiplierPos = new Vector2 (Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]));
						m_IsInitializedSubmodelPreviewMultiplierPos = true;
					}
				}
				strTmp = subModelPreviewMultiplierNode.GetAttribute ("IsVisible");
				if (bool.TryParse (strTmp, out bTmp)) {
					IsShowSubmodelPreviewMultiplier = bTmp;
				}
				strTmp = subModelPreviewMultiplierNode.GetAttribute ("FontFamily");
				if (!string.IsNullOrEmpty (strTmp)) {
					SubModelPreviewFontFamily=strTmp;
				}
				strTmp = subModelPreviewMultiplierNode.GetAttribute ("FontStyle");
				try{
					SubModelPreviewFontStyle= (FontStyle)Enum.Parse( typeof(FontStyle), strTmp);
				}catch{
				}
				strTmp = subModelPreviewMultiplierNode.GetAttribute ("FontSize");
				if(int.TryParse(strTmp,out iTmp)){
					SubModelPreviewFontSize= iTmp;
				}
				strTmp = subModelPreviewMultiplierNode.GetAttribute ("FontColor");
				Color cTmp;
				if(MyColorUtil.TryParseStringToColor(strTmp,out cTmp)){
					SubModelPreviewFontColor=cTmp;
				}
			}

			// Legacy Horizontal and Vertical values are copied unhalved here, as for the step
			// number.
			XmlElement subModelPreviewPaddingNode = submodelPreviewElement.SelectSingleNode ("Padding") as XmlElement;
			if (subModelPreviewPaddingNode != null) {
				strTmp = subModelPreviewPaddingNode.GetAttribute ("LRBT");
				if (!string.IsNullOrEmpty (strTmp)) {
					arrayTmp = strTmp.Split (' ');
					if (arrayTmp.Length == 4) {
						SubmodelPreviewPaddingInMili = new Vector4 (Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [0]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [1]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [2]), Ins_StyleHelper.StringFormatter.ParseFloat (arrayTmp [3]));
					}
				} else {// Version DF1.3 と古いバージョン
					Vector4 v4 = new Vector4 ();
					strTmp = subModelPreviewPaddingNode.GetAttribute ("Horizontal");
					if (Ins_StyleHelper.StringFormatter.TryParseFloat (strTmp, out fTmp)) {
						v4.x = v4.y = fTmp; 
					}
					strTmp = subModelPreviewPaddingNode.GetAttribute ("Vertical");
					if (Ins_StyleHelper.StringFormatter.TryParseFloat (strTmp, out fTmp)) {
						v4.z = v4.w = fTmp; 
					}
					SubmodelPreviewPaddingInMili = v4;
				}
			}
		}
//CallOut
		XmlElement callOutElement = parentElement.SelectSingleNode ("CallOut") as XmlElement;
		// Each CallOutItemData becomes a new callout that receives this step's current slot and
		// the same insData. It is added without a callout notification.
		if (callOutElement != null) {
			XmlNodeList calloutItemDataNodeList=callOutElement.SelectNodes("CallOutItemData");
			foreach (XmlNode calloutItemDataElementNode in calloutItemDataNodeList) {
				Ins_CallOutItemData calloutItemData = new Ins_CallOutItemData ();
                calloutItemData.ParentSlotItemData = ParentSlotItemData;
                calloutItemData.InitWithXml (insData, calloutItemDataElementNode as XmlElement);
				m_callouts.Add (calloutItemData);
			}
		}
//BufferExchange
        XmlElement bufferExchangeDataElement = parentElement.SelectSingleNode("BufferExchange") as XmlElement;
        // Entries go through AddBufferExchange so they are subscribed for state changes and cached
        // when their target part is already known.
        if (bufferExchangeDataElement != null) {
            XmlNodeList bednl = bufferExchangeDataElement.SelectNodes("BufferExchangeItemData");
            foreach (XmlNode bedn in bednl) {
                Ins_BufferExchangeItemData bd = new Ins_BufferExchangeItemData();
                bd.ParentSlotItemData = ParentSlotItemData;
                bd.InitWithXml(insData, bedn as XmlElement);
                AddBufferExchange(bd);
            }
        }
	}
	
	/// <summary>
	/// Appends a Step element and points parentNode at it so that every later element nests inside.
	/// Floats use the invariant culture so they parse back on any locale. Group styles are emitted
	/// only for local groups, which is what lets InitWithXml tell local from global.
	/// </summary>
	public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
	{
//STEP
		XmlElement stepElement=xmlDoc.CreateElement("Step");
		parentNode.AppendChild (stepElement);
		parentNode = stepElement;

		// Taken from SerializedStepIndex, so a step with no bound serialized step writes back the
		// index it loaded.
		stepElement.SetAttribute ("SerializedIndex", string.Format("{0}",SerializedStepIndex));
		stepElement.SetAttribute ("RectOffset", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}",m_rectOffset.xMin,m_rectOffset.xMax,m_rectOffset.yMin,m_rectOffset.yMax));
		// Omitting the visibility attributes for a global group makes InitWithXml leave the group
		// global.
		if(!m_stepComponentsUseGlobalStyle){
			stepElement.SetAttribute ("IsVisibleStepNumber", string.Format("{0}",IsShowStepNumber));
			stepElement.SetAttribute ("IsVisiblePartsList", string.Format("{0}",IsShow_PartList));
			stepElement.SetAttribute ("IsVisibleSubModelPreview", string.Format("{0}",IsShowSubmodelPreview));
		}

		// Saved only while the rotation indicator is shown, as x y width height.
		if (IsShowRotationIndicator) {
			XmlElement flipIndicationElement= xmlDoc.CreateElement ("FlipIndicator");
			parentNode.AppendChild (flipIndicationElement);
			flipIndicationElement.SetAttribute ("rect", string.Format (CultureInfo.InvariantCulture, "{0} {1} {2} {3}", RotationIndicationRect.x, RotationIndicationRect.y, RotationIndicationRect.width, RotationIndicationRect.height));
		}


		XmlElement stepPreviewElement = xmlDoc.CreateElement ("StepPreview");
		parentNode.AppendChild (stepPreviewElement);
		stepPreviewElement.SetAttribute ("Depth", string.Format ("{0}", StepPreviewDepth));
		stepPreviewElement.SetAttribute ("targetPosOffset", string.Format (CultureInfo.InvariantCulture, "{0} {1} {2}", TargetPosOffset.x, TargetPosOffset.y, TargetPosOffset.z));
		stepPreviewElement.SetAttribute ("IsForcedTargetPosOffset", string.Format("{0}",IsForcedTargetPosOffset));
		// The explicit camera takes precedence; the default is saved under prefixed names only
		// when there is no explicit one, and nothing is saved when both are null.
		if (m_cameraControlInfo != null) {
			stepPreviewElement.SetAttribute ("cameraScale", string.Format (CultureInfo.InvariantCulture, "{0}", m_cameraControlInfo.orthographicScale));
			stepPreviewElement.SetAttribute ("TargetPos", string.Format (CultureInfo.InvariantCulture, "{0} {1} {2}", m_cameraControlInfo.targetPos.x, m_cameraControlInfo.targetPos.y, m_cameraControlInfo.targetPos.z));
			stepPreviewElement.SetAttribute ("cameraAngle", string.Format (CultureInfo.InvariantCulture, "{0} {1}", m_cameraControlInfo.fai, m_cameraControlInfo.theta));
			stepPreviewElement.SetAttribute ("modelAngle", string.Format (CultureInfo.InvariantCulture, "{0} {1} {2}", m_cameraControlInfo.rotationForModel_x, m_cameraControlInfo.rotationForModel_y, m_cameraControlInfo.rotationForModel_z));
		} else if (DefaultCameraControlInfo != null) {
			stepPreviewElement.SetAttribute ("DefaultCameraControlInfo_cameraScale", string.Format (CultureInfo.InvariantCulture, "{0}", DefaultCameraControlInfo.orthographicScale));
			stepPreviewElement.SetAttribute ("DefaultCameraControlInfo_TargetPos", string.Format (CultureInfo.InvariantCulture, "{0} {1} {2}", DefaultCameraControlInfo.targetPos.x, DefaultCameraControlInfo.targetPos.y, DefaultCameraControlInfo.targetPos.z));
			stepPreviewElement.SetAttribute ("DefaultCameraControlInfo_cameraAngle", string.Format (CultureInfo.InvariantCulture, "{0} {1}", DefaultCameraControlInfo.fai, DefaultCameraControlInfo.theta));
			stepPreviewElement.SetAttribute ("DefaultCameraControlInfo_modelAngle", string.Format (CultureInfo.InvariantCulture, "{0} {1} {2}", DefaultCameraControlInfo.rotationForModel_x, DefaultCameraControlInfo.rotationForModel_y, DefaultCameraControlInfo.rotationForModel_z));
		}

		XmlElement stepNumElement = xmlDoc.CreateElement ("StepNumber");
		parentNode.AppendChild (stepNumElement);
		stepNumElement.SetAttribute ("Depth", string.Format ("{0}", StepNumberDepth));
		// A local step number that is hidden is saved without style children, so on reload its
		// style group comes back as global.
		if(!m_IsStepNumberUseGlobalStyle && IsShowStepNumber){
			XmlElement stepNumberStyleNode=xmlDoc.CreateElement ("StepNumber");
			stepNumElement.AppendChild (stepNumberStyleNode);
			stepNumberStyleNode.SetAttribute ("FontFamily", StepNumberFontFamily);
			stepNumberStyleNode.SetAttribute ("FontStyle", StepNumberFontStyle.ToString());
			stepNumberStyleNode.SetAttribute ("FontColor", MyColorUtil.ColorToString(StepNumberFontColor));
			stepNumberStyleNode.SetAttribute ("FontSize", StepNumberFontSize.ToString());

			XmlElement stepNumberPaddingNode = xmlDoc.CreateElement ("Padding");
			stepNumElement.AppendChild (stepNumberPaddingNode);
			stepNumberPaddingNode.SetAttribute ("LRBT", Ins_StyleHelper.StringFormatter.Vector4 (StepNumberPaddingInMili));
		}

		XmlElement partListElement = xmlDoc.CreateElement ("PartList");
		parentNode.AppendChild (partListElement);
		partListElement.SetAttribute ("Rect", string.Format (CultureInfo.InvariantCulture, "{0} {1} {2} {3}", PartListRect.x, PartListRect.y, PartListRect.width, PartListRect.height));
		partListElement.SetAttribute ("Depth", string.Format ("{0}", PartsListDepth));
		// Same rule as the step number: no style children unless the parts list group is local and
		// the list is visible.
		if(!m_IsPartsListUseGlobalStyle && IsShow_PartList){
			XmlElement partListStyleNode=xmlDoc.CreateElement ("Colors");
			partListElement.AppendChild (partListStyleNode);
			partListStyleNode.SetAttribute ("IsUseBgColor", IsPartsListUseBackground.ToString());
			if (IsPartsListUseBackground) {
				partListStyleNode.SetAttribute ("BgColor", MyColorUtil.ColorToString (PartsListBgColor));
			}
			partListStyleNode.SetAttribute ("IsUseBorder", IsPartsListUseBorder.ToString());
			if (IsPartsListUseBorder) {
				partListStyleNode.SetAttribute ("BorderColor", MyColorUtil.ColorToString (PartsListBorderColor));
				partListStyleNode.SetAttribute ("BorderThickness", PartsListBorderThickness.ToString ());
				partListStyleNode.SetAttribute ("BorderRadius", PartsListBorderRadius.ToString ());
			}

			XmlElement partListPartSizeNode=xmlDoc.CreateElement ("PartSize");
			partListElement.AppendChild (partListPartSizeNode);
			// Written with the invariant culture so the decimal separator matches TryParseFloat on
			// reload.
			partListPartSizeNode.SetAttribute ("Scale", PartsListPartScale.ToString(CultureInfo.InvariantCulture));

			partListPartSizeNode=xmlDoc.CreateElement ("PartCount");
			partListElement.AppendChild (partListPartSizeNode);
			partListPartSizeNode.SetAttribute ("FontSize", PartsListFontSize.ToString ());
			partListPartSizeNode.SetAttribute ("FontColor", MyColorUtil.ColorToString (PartsListFontColor));
			partListPartSizeNode.SetAttribute ("FontFamily", PartsListFontFamily);
			partListPartSizeNode.SetAttribute ("FontStyle", PartsListFontStyle.ToString());
			partListPartSizeNode.SetAttribute ("FontOffset", Ins_StyleHelper.StringFormatter.Vector2 (PartsListFontOffsetInMili));

			XmlElement partListPaddingNode = xmlDoc.CreateElement ("Padding");
			partListElement.AppendChild (partListPaddingNode);
			partListPaddingNode.SetAttribute ("LRBT", Ins_StyleHelper.StringFormatter.Vector4 (PartsListPaddingInMili));

			//Spacing
			XmlElement partListSpacingNode = xmlDoc.CreateElement ("Spacing");
			partListElement.AppendChild (partListSpacingNode);
			partListSpacingNode.SetAttribute ("Horizontal", PartsListSpacingInMili.x.ToString (CultureInfo.InvariantCulture));
			partListSpacingNode.SetAttribute ("Vertical", PartsListSpacingInMili.y.ToString (CultureInfo.InvariantCulture));
		}

		// Saved only while visible. The global branch stores just orientation and the multiplier
		// position; the local branch also stores colors, multiplier font and padding.
		if (IsShowSubmodelPreview) {
			XmlElement submodelPreviewElement=xmlDoc.CreateElement ("SubmodelPreview");
			parentNode.AppendChild (submodelPreviewElement);
			submodelPreviewElement.SetAttribute ("Depth",  string.Format ("{0}", SubModelPreviewDepth));
			submodelPreviewElement.SetAttribute ("Position", string.Format (CultureInfo.InvariantCulture, "{0} {1}", SubModelPreviewPos.x, SubModelPreviewPos.y));
			if (m_IsSubModelPreviewUseGlobalStyle) {
				if (m_subModelPreviewCameraControlInfo != null) {
					XmlElement submodePreviewOrientationElement = xmlDoc.CreateElement ("Orientation");
					submodelPreviewElement.AppendChild (submodePreviewOrientationElement);
					submodePreviewOrientationElement.SetAttribute ("cameraScale", m_subModelPreviewCameraControlInfo.orthographicScale.ToString (CultureInfo.InvariantCulture));
					submodePreviewOrientationElement.SetAttribute ("TargetPos", string.Format (CultureInfo.InvariantCulture, "{0} {1} {2}", m_subModelPreviewCameraControlInfo.targetPos.x, m_subModelPreviewCameraControlInfo.targetPos.y, m_subModelPreviewCameraControlInfo.targetPos.z));
					submodePreviewOrientationElement.SetAttribute ("cameraAngle", string.Format (CultureInfo.InvariantCulture, "{0} {1}", m_subModelPreviewCameraControlInfo.fai, m_subModelPreviewCameraControlInfo.theta));
					submodePreviewOrientationElement.SetAttribute ("modelAngle", string.Format (CultureInfo.InvariantCulture, "{0} {1} {2}",  m_subModelPreviewCameraControlInfo.rotationForModel_x,  m_subModelPreviewCameraControlInfo.rotationForModel_y,  m_subModelPreviewCameraControlInfo.rotationForModel_z));
				}
					
				XmlElement subModelPreviewMultiplierNode = xmlDoc.CreateElement ("Multiplier");
				submodelPreviewElement.AppendChild (subModelPreviewMultiplierNode);
				subModelPreviewMultiplierNode.SetAttribute ("Position", string.Format (CultureInfo.InvariantCulture, "{0} {1}", SubModelPreviewMultiplierPos.x, SubModelPreviewMultiplierPos.y));


			} else {
				if (m_subModelPreviewCameraControlInfo != null) {
					XmlElement submodePreviewOrientationElement = xmlDoc.CreateElement ("Orientation");
					submodelPreviewElement.AppendChild (submodePreviewOrientationElement);
					submodePreviewOrientationElement.SetAttribute ("cameraScale", m_subModelPreviewCameraControlInfo.orthographicScale.ToString (CultureInfo.InvariantCulture));
					submodePreviewOrientationElement.SetAttribute ("TargetPos", string.Format (CultureInfo.InvariantCulture, "{0} {1} {2}", m_subModelPreviewCameraControlInfo.targetPos.x, m_subModelPreviewCameraControlInfo.targetPos.y, m_subModelPreviewCameraControlInfo.targetPos.z));
					submodePreviewOrientationElement.SetAttribute ("cameraAngle", string.Format (CultureInfo.InvariantCulture, "{0} {1}", m_subModelPreviewCameraControlInfo.fai, m_subModelPreviewCameraControlInfo.theta));
					submodePreviewOrientationElement.SetAttribute ("modelAngle", string.Format (CultureInfo.InvariantCulture, "{0} {1} {2}",  m_subModelPreviewCameraControlInfo.rotationForModel_x,  m_subModelPreviewCameraControlInfo.rotationForModel_y,  m_subModelPreviewCameraControlInfo.rotationForModel_z));
				}

				// In this branch the group is local, so reading the fields gives the same values
				// as the properties.
				XmlElement submodePreviewColorStyleNode = xmlDoc.CreateElement ("Colors");
				submodelPreviewElement.AppendChild (submodePreviewColorStyleNode);
				submodePreviewColorStyleNode.SetAttribute ("IsUseBgColor", m_IsSubModelUseBackground.ToString());
				if (m_IsSubModelUseBackground) {
					submodePreviewColorStyleNode.SetAttribute ("BgColor", MyColorUtil.ColorToString(SubmodelPreviewBgColor));
				}
				submodePreviewColorStyleNode.SetAttribute ("IsUseBorder", IsSubModelUseBorder.ToString());
				if (IsSubModelUseBorder) {
					submodePreviewColorStyleNode.SetAttribute ("BorderColor", MyColorUtil.ColorToString (SubmodelPreviewBorderColor));
					submodePreviewColorStyleNode.SetAttribute ("BorderThickness", SubmodelPreviewBorderThickness.ToString ());
					submodePreviewColorStyleNode.SetAttribute ("BorderRadius", SubmodelPreviewBorderRadius.ToString ());
				}

				XmlElement subModelPreviewMultiplierNode = xmlDoc.CreateElement ("Multiplier");
				submodelPreviewElement.AppendChild (subModelPreviewMultiplierNode);
				// A hidden multiplier saves only IsVisible as False, so its position and font are
				// not written.
				subModelPreviewMultiplierNode.SetAttribute ("IsVisible", m_IsShowSubmodelPreviewMultiplier.ToString());
				if (m_IsShowSubmodelPreviewMultiplier) {
					subModelPreviewMultiplierNode.SetAttribute ("Position", string.Format (CultureInfo.InvariantCulture, "{0} {1}", SubModelPreviewMultiplierPos.x, SubModelPreviewMultiplierPos.y));
					subModelPreviewMultiplierNode.SetAttribute ("FontSize", SubModelPreviewFontSize.ToString ());
					subModelPreviewMultiplierNode.SetAttribute ("FontColor", MyColorUtil.ColorToString (SubModelPreviewFontColor));
					subModelPreviewMultiplierNode.SetAttribute ("FontFamily", SubModelPreviewFontFamily);
					subModelPreviewMultiplierNode.SetAttribute ("FontStyle", SubModelPreviewFontStyle.ToString ());
				}
					
				XmlElement subModelPreviewPaddingNode = xmlDoc.CreateElement ("Padding");
				submodelPreviewElement.AppendChild (subModelPreviewPaddingNode);
				subModelPreviewPaddingNode.SetAttribute ("LRBT", Ins_StyleHelper.StringFormatter.Vector4 (SubmodelPreviewPaddingInMili));
			}
		}

		// All callouts share one CallOut element, each writing its own child in list order.
		if (HasCalloutSteps ()) {
			XmlElement calloutElement = xmlDoc.CreateElement ("CallOut");
			parentNode.AppendChild (calloutElement);
			foreach (Ins_CallOutItemData calloutItemData in GetCallouts()) {
				calloutItemData.WriteToXML (xmlDoc, calloutElement);
			}
		}
        // All entries share one BufferExchange element and are written in list order.
        if (m_BufferExchanges.Count != 0) {
            XmlElement bufferExchangeElement = xmlDoc.CreateElement("BufferExchange");
            parentNode.AppendChild(bufferExchangeElement);
            
            foreach (var b in m_BufferExchanges) {
                b.WriteToXML(xmlDoc, bufferExchangeElement);
            }
        }
	}

	/// <summary>
	/// Serializes into a throwaway document and parses it back with null insData. The copy
	/// therefore reads ParentInsData from Ins_InsData.Current and skips save-version scaling.
	/// Callouts and buffer exchanges are rebuilt as new objects. Delegates, SerializedStep (only
	/// its index survives), ParentSlotItemData and IsStepInCallOut are not carried over.
	/// </summary>
	public Ins_StepItemData Clone()
	{
		XmlDocument xmlDoc=new XmlDocument ();
		XmlElement rootElement=xmlDoc.CreateElement ("root");

		WriteToXML (xmlDoc, rootElement);

		// Finds the Step element that WriteToXML appended under the temporary root.
		Ins_StepItemData cloned = new Ins_StepItemData (null, rootElement.SelectSingleNode ("Step") as XmlElement);

		return cloned;
	}
#endregion
}
