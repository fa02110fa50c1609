using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Page data for one step: the step item data, cached preview textures, and per-model per-color
/// part counts. It relays data and style change events to its own delegates and to the parent page.
/// </summary>
public class Ins_PageDesign_StepItemMeta : Ins_IPageDesign_ContentItemMeta
{
	/// <summary>
	/// StepItemMeta's delegate.
	/// </summary>
	public delegate void VoidDelegate();

	/// <summary>
	/// Changed
	/// </summary>
	public VoidDelegate onChanged = null;
	
	/// <summary>
	/// Changed Component Depth
	/// </summary>
	public VoidDelegate onChangedComponentDepth = null;

	/// <summary>
	/// Changed Step Preview
	/// </summary>
	public VoidDelegate onChangedStepPreview = null;

	/// <summary>
	/// Changed Step Layout
	/// </summary>
	public VoidDelegate onChangedStepLayout = null;

	/// <summary>
	/// Changed Step Number
	/// </summary>
	public VoidDelegate onChangedStepNumberStyle = null;
	
	/// <summary>
	/// Changed part list style
	/// </summary>
	public VoidDelegate onChangedPartListStyle = null;

	/// <summary>
	/// Changed Part List
	/// </summary>
	public VoidDelegate onChangedPartList = null;

	/// <summary>
	/// Changed Sub model 
	/// </summary>
	public VoidDelegate onChangedSubModelStyle = null;

	/// <summary>
	/// Changed Sub model 
	/// </summary>
	public VoidDelegate onChangedSubModel = null;
	
	/// <summary>
	/// Changed PartSizeGuideStyle
	/// </summary>
	public VoidDelegate onChangedPartSizeGuideStyle = null;

	/// <summary>
	/// Changed PartSizeGuide
	/// </summary>
	public VoidDelegate onChangedPartSizeGuide = null;
	
	/// <summary>
	/// Changed callout
	/// </summary>
	public VoidDelegate onChangedCalloutStyle = null;

	/// <summary>
	/// Changed callout
	/// </summary>
	public VoidDelegate onChangedCallout = null;

	/// <summary>
	///  On Changed Rotation Indicator
	/// </summary>
	public VoidDelegate onChangedRotationIndicator = null;
	
	/// <summary>
	/// On selection state changed, it is used for callout. Callout may appear in many different pages
	/// </summary>
	public VoidDelegate onSelectionStateChanged = null;
	
	private bool m_isSelected = false;
	
	/// <summary>
	/// Parent slot meta
	/// </summary>
	public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }
	
	/// <summary>
	/// Setting ContentsItemData runs NotifyChanged, which sets LDrawStep again. The assignment
	/// after it then changes nothing unless the step differs.
	/// </summary>
	public Ins_PageDesign_StepItemMeta(Ins_StepItemData stepItemData)
	{
		ContentsItemData = stepItemData;
		
		this.LDrawStep = stepItemData.SerializedStep.LDrawStep;
    }
	
	/// <summary>
	/// Step index related to slot item
	/// </summary>
	public int Index
	{
		get
		{
			// Returns -1 when the content is not step data.
			return ContentsItemData is Ins_StepItemData ? (ContentsItemData as Ins_StepItemData).SerializedStepIndex : -1;
		}
	}
	
	/// <summary>
	/// if this item is selected or not.
	/// </summary>
	public bool IsSelected
	{
		get
		{
			return m_isSelected;
		}
		set
		{
			// Fires only when the value actually changes.
			if (m_isSelected == value)
				return;
			
			m_isSelected = value;
			
			// callout may appear in different page, update it
			NotifyChangedSelectionState();
		}
	}
	
	/// <summary>
	/// Cached CachedStepPreviewBorderRect, in pixel
	/// Note: 1, y direction, 2, it is scale-based
	/// </summary>
	public Rect CachedStepPreviewBorderRect { get; set; }
	
	private Texture m_CachedStepPreview = null;
	
	/// <summary>
	/// Cached Step Preview
	/// </summary>
	public Texture CachedStepPreview
	{
		get
		{
			return m_CachedStepPreview;
		}
		set
		{
			// The new texture is stored and listeners are told before the old one is destroyed, so
			// handlers see the new texture. Assigning the same texture again destroys the texture
			// that is now current.
			Texture toDestroyTexture = m_CachedStepPreview;
			
			m_CachedStepPreview = value;
			
			IsCachedStepPreviewDirty = false;
			
			if (onStepPreviewChanged != null)
			{
				onStepPreviewChanged();
			}
			
			if (toDestroyTexture != null)
			{
				GameObject.DestroyImmediate(toDestroyTexture, true); // Destroy old one
			}
		}
	}
	
	/// <summary>
	/// Captured Step preview changed
	/// </summary>
	public VoidDelegate onStepPreviewChanged = null;
	
	private bool m_isCachedStepPreviewDirty = true;
	
	/// <summary>
	/// Is Captured Step Preview dirty or not. if it is true, all of cached items are useless and need to recaculated.
	/// </summary>
	public bool IsCachedStepPreviewDirty
	{
		get
		{
			// A null texture always counts as dirty, whatever the flag says.
			return CachedStepPreview == null || m_isCachedStepPreviewDirty;
		}
		set
		{
			m_isCachedStepPreviewDirty = value;
		}
	}
	
	private Texture m_CachedSubModelPreview = null;
	
	/// <summary>
	/// Cached SubModel Preview
	/// </summary>
	public Texture CachedSubModelPreview
	{
		get
		{
			return m_CachedSubModelPreview;
		}
		set
		{
			Texture toDestroyTexture = m_CachedSubModelPreview;
			
			m_CachedSubModelPreview = value;
			
			IsCachedSubModelPreviewDirty = false;
			
			if (onSubModelPreviewChanged != null)
			{
				onSubModelPreviewChanged();
			}
			
			if (toDestroyTexture != null)
			{
				GameObject.DestroyImmediate(toDestroyTexture, true); // Destroy old one
			}
		}
	}
	
	private bool m_isCachedSubModelPreviewDirty = true;
	
	/// <summary>
	/// Is cached Submodel preview is dirty dirty 
	/// </summary>
	public bool IsCachedSubModelPreviewDirty
	{
		get
		{
			return CachedSubModelPreview == null || m_isCachedSubModelPreviewDirty;
		}
		set
		{
			m_isCachedSubModelPreviewDirty = value;
		}
	}
	
	/// <summary>
	/// Calcaued submodel preview changed
	/// </summary>
	public VoidDelegate onSubModelPreviewChanged = null;

	private Dictionary<Ins_StepItemData, Texture> m_cachedCalloutTextures = new Dictionary<Ins_StepItemData, Texture>();

	/// <summary>
	/// Cached Call out textures.
	/// </summary>
	public Dictionary<Ins_StepItemData, Texture> CachedCalloutTextures
	{
		get
		{
			return m_cachedCalloutTextures;
		}
		set
		{
			m_cachedCalloutTextures = value;
		}
	}
	
	
	/// <summary>
	/// Content item data setting.
	/// </summary>
	public Ins_IContentItemData ContentsItemData
	{
		get
		{
			return m_CachedStepItemData;
		}
		set
		{
			// Same value: handlers stay as they are and no change is announced.
			if (m_CachedStepItemData == value)
				return;
			
			if (m_CachedStepItemData != null)
			{
				// Remove Event Handlers
				RemoveEventHandler();
			}
			
			// A value that is not step data becomes null here, which clears the cache and
			// LDrawStep.
			m_CachedStepItemData = value as Ins_StepItemData;
			
			// Notified before the handlers are hooked up, so the rebuild uses the new data.
			NotifyChanged();
			
			if (m_CachedStepItemData != null)
			{
				// Add Event Handlers
				AddEventHandler();
			}
		}
	}
	
	Ins_StepItemData m_CachedStepItemData = null;
	
	/// <summary>
	/// Cached step item data.
	/// </summary>
	public Ins_StepItemData CachedStepItemData
	{
		get
		{
			return m_CachedStepItemData;
		}
	}
	
	private LDrawStep m_LDrawStep = null;

	/// <summary>
	/// StepData
	/// </summary>
	public LDrawStep LDrawStep
	{
		get
		{
			return m_LDrawStep;
		}
		set
		{
			if (m_LDrawStep == value)
				return;
			
			if (m_LDrawStep != null)
			{
				m_LDrawStep.onChangedSubPrimitive -= HandleChangedLDrawStepSubPrimitive;	
			}
			
			m_LDrawStep = value;

			if (m_LDrawStep != null)
			{
				m_LDrawStep.onChangedSubPrimitive += HandleChangedLDrawStepSubPrimitive;
			}
		}
	}
	
	void HandleChangedLDrawStepSubPrimitive(LDrawPrimitive p)
	{
		NotifyChanged();
	}

	/// <summary>
	/// Add event handlers for event handler deadlock resolve.
	/// </summary>
	void AddEventHandler()
	{
		m_CachedStepItemData.onDataChanged += NotifyChanged;
		m_CachedStepItemData.onComponentDepthChanged += NotifyComponentDepthChanged;
		
		m_CachedStepItemData.onStepLayoutChanged += NotifyChangedStepLayout;
		
		m_CachedStepItemData.onStepNumDataChanged	      += NotifyChangedStepNumberStyle;
		
		m_CachedStepItemData.onPartListDataChanged += NotifyChangedPartList;
		
		m_CachedStepItemData.onPartListStyleDataChanged   += NotifyChangedPartListStyle;
		
		m_CachedStepItemData.onSubModelDataChanged         += NotifyChangedSubModelAll;
		
		m_CachedStepItemData.onSubModelStyleChanged      += NotifyChangedSubModelStyle;
		
		m_CachedStepItemData.onCalloutDataChanged          += NotifyChangedCalloutAll;
		
		m_CachedStepItemData.onCalloutStyleChanged       += NotifyChangedCalloutStyle;

		m_CachedStepItemData.onRotationIndicatorChanged      += NotifyChangedRotationIndicator;
		
		// Global
		EventDelegate.Add(Ins_StyleData.onChanged, NotifyChanged);
		EventDelegate.Add(Ins_StyleData.onChangedStepPreview, NotifyChangedStepPreview);
		EventDelegate.Add(Ins_StyleData.onChangedStepLayout, NotifyChangedStepLayout);
		EventDelegate.Add(Ins_StyleData.onChangedPartList, NotifyChangedPartList);
		EventDelegate.Add(Ins_StyleData.onChangedPartListStyle, NotifyChangedPartListStyle);
		EventDelegate.Add(Ins_StyleData.onChangedStepNumber, NotifyChangedStepNumberStyle);
		EventDelegate.Add(Ins_StyleData.onChangedSubModelStyle, NotifyChangedSubModelStyle);
		EventDelegate.Add(Ins_StyleData.onChangedSubModel, NotifyChangedSubModelAll);
		EventDelegate.Add(Ins_StyleData.onChangedCalloutStyle, NotifyChangedCalloutStyle);
		// The global callout change is sent to the style notifier, unlike the per-step callout
		// data event.
		EventDelegate.Add(Ins_StyleData.onChangedCallout, NotifyChangedCalloutStyle);
	}
	
	/// <summary>
	/// Remove event handler
	/// </summary>
	void RemoveEventHandler()
	{
		m_CachedStepItemData.onDataChanged -= NotifyChanged;
		m_CachedStepItemData.onComponentDepthChanged -= NotifyComponentDepthChanged;
		
		m_CachedStepItemData.onStepLayoutChanged -= NotifyChangedStepLayout;
		
		m_CachedStepItemData.onStepNumDataChanged	      -= NotifyChangedStepNumberStyle;
		
		m_CachedStepItemData.onPartListDataChanged -= NotifyChangedPartList;
		
		m_CachedStepItemData.onPartListStyleDataChanged   -= NotifyChangedPartListStyle;
		
		m_CachedStepItemData.onSubModelDataChanged         -= NotifyChangedSubModelAll;
		
		m_CachedStepItemData.onSubModelStyleChanged      -= NotifyChangedSubModelStyle;
		
		m_CachedStepItemData.onCalloutDataChanged          -= NotifyChangedCalloutAll;
		
		m_CachedStepItemData.onCalloutStyleChanged       -= NotifyChangedCalloutStyle;

		m_CachedStepItemData.onRotationIndicatorChanged    -= NotifyChangedRotationIndicator;
		
		// Global
		EventDelegate.Remove(Ins_StyleData.onChanged, NotifyChanged);
		EventDelegate.Remove(Ins_StyleData.onChangedStepPreview, NotifyChangedStepPreview);
		EventDelegate.Remove(Ins_StyleData.onChangedStepLayout, NotifyChangedStepLayout);
		EventDelegate.Remove(Ins_StyleData.onChangedPartList, NotifyChangedPartList);
		EventDelegate.Remove(Ins_StyleData.onChangedPartListStyle, NotifyChangedPartListStyle);
		EventDelegate.Remove(Ins_StyleData.onChangedStepNumber, NotifyChangedStepNumberStyle);
		EventDelegate.Remove(Ins_StyleData.onChangedSubModelStyle, NotifyChangedSubModelStyle);
		EventDelegate.Remove(Ins_StyleData.onChangedSubModel, NotifyChangedSubModelAll);
		EventDelegate.Remove(Ins_StyleData.onChangedCalloutStyle, NotifyChangedCalloutStyle);
		EventDelegate.Remove(Ins_StyleData.onChangedCallout, NotifyChangedCalloutStyle);
		
		// Also unhooks the step, though the LDrawStep field keeps its reference.
		if (m_LDrawStep != null)
		{
			m_LDrawStep.onChangedSubPrimitive -= HandleChangedLDrawStepSubPrimitive;	
		}
	}
	
	private Dictionary<LDrawModel, Dictionary<int, int>> m_partCount = new Dictionary<LDrawModel, Dictionary<int, int>>();
	
	private List<LDrawPart> m_partList = new List<LDrawPart>();
	
	/// <summary>
	/// Rebuild cached part counts and part list from the step item data.
	/// </summary>
	public void OnUpdateCachedStepItemData()
	{
		// Any rebuild marks every cached texture dirty and drops the callout textures.
		ClearCachedTexture();
		
		m_partCount.Clear();
		
		m_partList.Clear();

		if (m_CachedStepItemData == null
		    || m_CachedStepItemData.SerializedStep == null
		    || m_CachedStepItemData.SerializedStep.LDrawStep == null)
		{
			// default parameter
			LDrawStep = null;
			
			return;
		}

		LDrawStep = m_CachedStepItemData.SerializedStep.LDrawStep;
		
		List<LDrawStep> allSteps = new List<LDrawStep>();
		
		List<int> stepPartMultipliers = new List<int>();
		
		allSteps.Add(LDrawStep);
		
		// The main step's parts count once. Callout step parts count the callout's multiplier
		// times, so a callout with multiplier 3 holding one brick adds 3.
		stepPartMultipliers.Add(1);
		
		// If callout steps inserted, include it.
		foreach (Ins_CallOutItemData callout in m_CachedStepItemData.GetCallouts())
		{
			foreach (Ins_StepItemData calloutStep in callout.GetCalloutSteps())
			{
				allSteps.Add(calloutStep.SerializedStep.LDrawStep);

				stepPartMultipliers.Add(callout.MultiplierValue);
			}
		}
		
		for (int i=0; i<allSteps.Count; i++)
		{
			LDrawStep step = allSteps[i];
			
			int multiplierScale = stepPartMultipliers[i];
			
			foreach (LDrawPrimitive lp in step.SubPrimitives)
			{
				if (!(lp is LDrawPart))
					continue;
				
				LDrawPart lp_part = lp as LDrawPart;
				
				LDrawModel refModel = lp_part.Model;
				
				// machs to entities in ModelLibrary
				if (!string.IsNullOrEmpty(refModel.OriginalFilename))
					refModel = ModelLibrary.Instance.getModelForFileName(refModel.OriginalFilename);
				
				// Count 
				Dictionary<int, int> colorDirectory = null;
				if (m_partCount.TryGetValue(refModel, out colorDirectory))
				{
					int partCount = 0;
					if (colorDirectory.TryGetValue(lp_part.ColorCode, out partCount))
					{
						colorDirectory[lp_part.ColorCode] = partCount + multiplierScale;
					}
					else
					{
						colorDirectory[lp_part.ColorCode] = multiplierScale;
						
						// The part list keeps only the first part of each model and color pair, in
						// the order found.
						m_partList.Add(lp_part);
					}
				}
				else
				{
					m_partCount[refModel] = new Dictionary<int, int>();
					
					m_partCount[refModel][lp_part.ColorCode] = multiplierScale;
					
					m_partList.Add(lp_part);
				}
			}
		}
	}

	/// <summary>
	/// Notify changed.
	/// </summary>
	public void NotifyChanged()
	{
		// Rebuilds the counts before listeners run, so they read fresh counts and part list.
		OnUpdateCachedStepItemData();
		
		if (onChanged != null)
		{
			onChanged();
		}
		
		if (ParentSlotMeta != null
		    && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}

	/// <summary>
	/// Notify Changed ComponentDepth
	/// </summary>
	public void NotifyComponentDepthChanged()
	{
		if (onChangedComponentDepth != null)
		{
			onChangedComponentDepth();
		}
		
		if (ParentSlotMeta != null
		    && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}

	/// <summary>
	/// Notify changed.
	/// </summary>
	public void NotifyChangedStepPreview()
	{
		// Marked dirty before listeners run, so they re-render instead of using the old texture.
		IsCachedStepPreviewDirty = true;
		
		if (onChangedStepPreview != null)
		{
			onChangedStepPreview();
		}
		
		if (ParentSlotMeta != null
		    && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}
	
	/// <summary>
	/// Notify changed step layout.
	/// </summary>
	public void NotifyChangedStepLayout()
	{
		if (onChangedStepLayout != null)
		{
			onChangedStepLayout();
		}

		if (ParentSlotMeta != null
		    && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}

	/// <summary>
	/// Notify changed style
	/// </summary>
	public void NotifyChangedStepNumberStyle()
	{
		if (onChangedStepNumberStyle != null)
		{
			onChangedStepNumberStyle();
		}
		
		if (ParentSlotMeta != null
		    && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}
	
	/// <summary>
	/// Notify changed part list
	/// </summary>
	public void NotifyChangedPartList()
	{
		if (onChangedPartList != null)
		{
			onChangedPartList();
		}
		
		if (ParentSlotMeta != null
		    && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}

	/// <summary>
	/// Notify changed style
	/// </summary>
	public void NotifyChangedPartListStyle()
	{
		if (onChangedPartListStyle != null)
		{
			onChangedPartListStyle();
		}
		
		if (ParentSlotMeta != null
		    && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}

	/// <summary>
	/// Notify changed style
	/// </summary>
	public void NotifyChangedSubModelStyle()
	{
		if (onChangedSubModelStyle != null)
		{
			onChangedSubModelStyle();
		}
		
		if (ParentSlotMeta != null
		    && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}

	/// <summary>
	/// Notify changed.
	/// </summary>
	public void NotifyChangedSubModelAll()
	{
		// Marked dirty before listeners run, so a redraw renders the preview again.
		IsCachedSubModelPreviewDirty = true;
		
		if (onChangedSubModel != null)
		{
			onChangedSubModel();
		}
		
		if (ParentSlotMeta != null
		    && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}
	
	/// <summary>
	/// Notify changed callout style
	/// </summary>
	public void NotifyChangedCalloutStyle()
	{
		if (onChangedCalloutStyle != null)
		{
			onChangedCalloutStyle();
		}
		
		if (ParentSlotMeta != null
		    && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}

	/// <summary>
	/// Notify changed at all.
	/// </summary>
	public void NotifyChangedCalloutAll()
	{
		if (onChangedCallout != null)
		{
			onChangedCallout();
		}
	
		if (ParentSlotMeta != null
		    && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}

	/// <summary>
	/// Notify changed rotation indicator components.
	/// </summary>
	public void NotifyChangedRotationIndicator()
	{
		if (onChangedRotationIndicator != null)
		{
			onChangedRotationIndicator();
		}
		
		if (ParentSlotMeta != null
		    && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}
	
	/// <summary>
	/// Notify Changed selection state.
	/// </summary>
	public void NotifyChangedSelectionState()
	{
		// Not passed up to the page. Selection is relayed only to direct subscribers.
		if (onSelectionStateChanged != null)
		{
			onSelectionStateChanged();
		}
	}

	public bool IsEmptyStep()
	{
		return LDrawStep == null;
	}

	/// <summary>
	/// get part reference count from this step.
	/// </summary>
	/// <returns>The part count.</returns>
	/// <param name="part">Part.</param>
	public int GetPartCount(LDrawPart part)
	{
		LDrawModel refModel = part.Model;
		
		// Must resolve the model the same way as the counting loop, or lookups miss and return 0.
		if (!string.IsNullOrEmpty(part.Model.OriginalFilename))
			refModel = ModelLibrary.Instance.getModelForFileName(refModel.OriginalFilename);
		
		Dictionary<int, int> colorDirectory = null;
		if (m_partCount.TryGetValue(refModel, out colorDirectory))
		{
			int partCount = 0;
			if (colorDirectory.TryGetValue(part.ColorCode, out partCount))
			{
				return partCount;
			}
			else
			{
				return 0;
			}
		}
		else
		{
			// Returns 0 for a model or color not in this step, including before any rebuild.
			return 0;
		}
	}

	/// <summary>
	///  Get part list.
	/// </summary>
	public List<LDrawPart> PartList
	{
		get
		{
			return m_partList;
		}
	}
	
	/// <summary>
	/// Clear cached step preview
	/// </summary>
	public void ClearCachedStepPreview()
	{
		// Only flags the texture. The texture itself is kept until a new one replaces it.
		IsCachedStepPreviewDirty = true;
	}
	
	/// <summary>
	/// Clear cached step preview
	/// </summary>
	public void ClearCachedTexture()
	{
		IsCachedStepPreviewDirty = true;
		
		IsCachedSubModelPreviewDirty = true;
		
		CachedCalloutTextures.Clear();
	}

	/// <summary>
	/// Destroy this instance.
	/// </summary>
	public void Destroy()
	{
		if (m_CachedStepItemData != null)
			RemoveEventHandler();
	}
}
