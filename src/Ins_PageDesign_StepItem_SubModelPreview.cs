/*
 * Shows a step's sub-model preview as a draggable page component, reading its texture and settings
 * from an Ins_PageDesign_StepItemMeta and its step item data. UpdateStyle either reuses the meta's
 * cached sub-model texture or renders a new one, then sizes the widget from texture plus padding,
 * draws the background and border, and places the multiplier label. Sizes are multiplied by
 * ComponentScale, while positions written back to the data are divided by it, so stored values
 * stay in scale-1 units. StepItemMeta must be assigned before Start, which reads it to set depth
 * and selection. Drags, the context menu and the page view's selection event feed changes back
 * through the step data and the wrapper.
 */
using UnityEngine;

public class Ins_PageDesign_StepItem_SubModelPreview : MonoBehaviour
{
	/// <summary>
	/// Container Width For SubModel Preview, Size is different to StepPreview
	/// </summary>
	public static float ContainerWidthForSubModelPreview
	{
		get
		{
			// Base size in pixels; UpdateStyle multiplies it by the camera's orthographic scale
			// and by ComponentScale, e.g. ortho 0.5 at scale 2 gives 2 * (int)(300 * 0.5) = 300.
			return 300;
		}
	}
	
	/// <summary>
	/// Container Height For SubModel Preview, Size is different to StepPreview
	/// </summary>
	public static float ContainerHeightForSubModelPreview
	{
		get
		{
			return 300;
		}
	}
	
	/// <summary>
	/// Is selected by user or not.
	/// </summary>
	public bool IsSelected { get; set; }
	
	/// <summary>
	/// Is user hover or not.
	/// </summary>
	public bool IsHover { get; set; }
	
	/// <summary>
	/// OverlayPanel which is rendered above preview. for changing background color.
	/// </summary>
	public GameObject m_GameObject_OverlayPanel = null;
	
	/// <summary>
	/// Rounded Rect.
	/// </summary>
	public SBRoundedRect m_RoundedRect = null;
	
	/// <summary>
	/// Label Multiplier
	/// </summary>
	public UILabel m_Label_Multiplier = null;

	/// <summary>
	/// Pop-up list 
	/// </summary>
	public SBPopupListRoot m_PopUpListRoot_ContextMenu = null;
	
	/// <summary>
	/// When true, HandleSelectingComponentChanged and UpdateSelectionState do nothing, so this
	/// instance never reads or changes the current page view's selection.
	/// </summary>
	private bool m_isForRendering = false;
	
	/// <summary>
	/// For offline render
	/// </summary>
	public bool IsForRendering
	{
		get
		{
			return m_isForRendering;
		}
		set
		{
			m_isForRendering = value;
		}
	}
	
	private Ins_PageDesign_StepItemMeta m_StepItemMeta = null;
	
	/// <summary>
	/// StepItem meta.
	/// </summary>
	public Ins_PageDesign_StepItemMeta StepItemMeta
	{
		get
		{
			return m_StepItemMeta;
		}
		set
		{
			// Returning on the same meta keeps the handler from being added twice; otherwise the
			// subscription moves from the old meta to the new one.
			if (m_StepItemMeta == value)
				return;
			
			if (m_StepItemMeta != null)
			{
				m_StepItemMeta.onSubModelPreviewChanged -= HandleCachedSubModelPreviewChanged;
			}
			
			m_StepItemMeta = value;
			
			m_StepItemMeta.onSubModelPreviewChanged += HandleCachedSubModelPreviewChanged;
		}
	}

	private void HandleCachedSubModelPreviewChanged()
	{
		// Only scale-1 instances react to cache changes, because scaled instances render their own
		// texture in UpdateStyle and never store it in the meta.
		if (ComponentScale != 1)
			return;
		
		if (transform.Find("Texture").GetComponent<UITexture>().mainTexture != StepItemMeta.CachedStepPreview)
		{
			UpdateStyle();
		}
	}
	
	/// <summary>
	/// Multiplies every pixel size, padding, border and font size in UpdateStyle; positions are
	/// stored divided by it.
	/// </summary>
	private int m_componentScale = 1;
	
	/// <summary>
	/// This value indicates what scales the components of StepItem are. default value is 1
	/// </summary>
	public int ComponentScale
	{
		get
		{
			return m_componentScale;
		}
		set
		{
			m_componentScale = value;
		}
	}

	/// <summary>
	/// Unity MonoBehaviour's Start event
	/// </summary>
	void Start()
	{
		// Handlers are registered first, then the depth comes from the data, then the selection
		// state is applied.
		initEventHandler();
		
		GetComponent<DepthController>().m_depth = StepItemMeta.CachedStepItemData.SubModelPreviewDepth;
		
		HandleSelectingComponentChanged();
	}
	
	/// <summary>
	/// UI event handler - hover state changed
	/// </summary>
	/// <param name="isOver">true if user hover on this instance, else false</param>
	void OnHover(bool isOver)
	{
		IsHover = isOver;
		
		// The overlay is recomputed at once so hover shows without waiting for a selection change.
		UpdateSelectionState();
	}

	/// <summary>
	/// UI event handler - OnClick
	/// </summary>
	void OnClick()
	{
		if (Ins_PageDesign_PageView.Current != null)
		{
			// Selecting goes through the page view, which then raises onChangedSelectingComponent
			// and so reaches HandleSelectingComponentChanged here.
			Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview, null);
		}
	}
	
	void OnDragStart()
	{
        if (Ins_PageDesign_PageView.Current != null)
        {
            // Starting a drag selects the component the same way a click does.
            Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview, null);
        }
	}
	
	/// <summary>
	/// Register event handlers
	/// </summary>
	void initEventHandler()
	{
		// Stored in scale-1 units: a local position of (200, 100) at scale 2 is saved as (100,
		// 50).
		GetComponent<UIEventListener>().onDragEnd += (GameObject obj) =>
		{
			// Record position in StepItemData
			StepItemMeta.CachedStepItemData.SubModelPreviewPos = transform.localPosition / ComponentScale;
		};
		
		// Resubmits every current sub-model preview setting unchanged except the multiplier
		// position, which is taken from the dragged label and divided by ComponentScale.
		m_Label_Multiplier.GetComponent<UIEventListener>().onDragEnd += (GameObject obj) =>
		{
			Vector3 multiplierPos = m_Label_Multiplier.transform.localPosition / ComponentScale;
			
			Ins_StepItemData stepItemData = StepItemMeta.CachedStepItemData;
			
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(stepItemData
			                                                                       , stepItemData.IsSubModelPreviewUseGlobalStyle
			                                                                       , stepItemData.IsSubModelUseBackground
			                                                                       , stepItemData.SubmodelPreviewBgColor
			                                                                       , stepItemData.IsSubModelUseBorder
			                                                                       , stepItemData.SubmodelPreviewBorderColor
			                                                                       , stepItemData.SubmodelPreviewBorderThickness
			                                                                       , stepItemData.SubmodelPreviewBorderRadius
			                                                                       , stepItemData.IsShowSubmodelPreviewMultiplier
			                                                                       , multiplierPos
			                                                                       , stepItemData.SubModelPreviewFontFamily
			                                                                       , stepItemData.SubModelPreviewFontStyle
			                                                                       , stepItemData.SubModelPreviewFontSize
			                                                                       , stepItemData.SubModelPreviewFontColor
			                                                                       , stepItemData.SubmodelPreviewPaddingInMili
			                                                                       , stepItemData.PaddingUnit 
			                                                                       , true);
		};
		
			// The depth is read before and after the DepthController handles the menu text; the
			// two values decide which bounds are passed to the wrapper.
			m_PopUpListRoot_ContextMenu.onSelectMenuItem += (SBMenuItem item) =>
			{
				int depthCurr = StepItemMeta.CachedStepItemData.SubModelPreviewDepth;
				
				// Set depth
				GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
				
				int depthNext = StepItemMeta.CachedStepItemData.SubModelPreviewDepth;
				
				if (depthNext > depthCurr)
				{
					// Moving up from 3 to 5 passes 2 and 6; moving down from 5 to 3 takes the else
					// branch and passes 6 and 2.
					BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.SubModelPreview, depthCurr - 1, depthNext + 1, true);
				}
				else
				{
					BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.SubModelPreview, depthCurr + 1, depthNext - 1, true);
				}
			};
			
			// A static event, so OnDestroy must remove this handler or the event keeps a reference
			// to a destroyed component.
			Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
	}
	
	/// <summary>
	/// Unity MonoBehaviour's OnDestroy event
	/// </summary>
	void OnDestroy()
	{
		// Undoes both subscriptions made by initEventHandler and the StepItemMeta setter.
		Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
		
		if (m_StepItemMeta != null)
		{
			m_StepItemMeta.onSubModelPreviewChanged -= HandleCachedSubModelPreviewChanged;
		}
	}
	
	/// <summary>
	/// When selecting component changed
	/// </summary>
	void HandleSelectingComponentChanged()
	{
		if (!IsForRendering)
		{
			// Selected only when the page view's selected meta is this one and the selected
			// component type is the sub-model preview.
			IsSelected = (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == StepItemMeta) && Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview;
			
			if (IsSelected)
			{
				// The selected instance claims the page view's depth controller slot; an
				// unselected one clears it only if it holds its own controller, so another
				// component's claim is kept.
				Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
			}
			else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>())
			{
				Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
			}
			
			UpdateSelectionState();
		}
	}

	/// <summary>
	/// Update all things.
	/// </summary>
	public void UpdateAll()
	{
		// Restyling is the whole update; UpdateStyle ends by reapplying the selection state.
		UpdateStyle();
	}
	
	/// <summary>
	/// Update style of this instance.
	/// </summary>
	public void UpdateStyle()
	{
		Ins_StepItemData stepItemData = StepItemMeta.CachedStepItemData;
		
		UITexture texture = transform.Find("Texture").GetComponent<UITexture>();
		
		// Update step preview texture
		Texture texturePreview = StepItemMeta.CachedSubModelPreview;
		
		UIWidget widget = GetComponent<UIWidget>();
		
		// Padding order, as the anchors below show: x left, y right, z bottom, w top.
		Vector4 pading = stepItemData.SubmodelPreviewPaddingInPixel;
		
		// Update instance's texture
		if (StepItemMeta.IsCachedSubModelPreviewDirty || ComponentScale != 1)
		{
			// Camera Control Info
			CameraControlInfo cameraControlInfo = stepItemData.SubModelPreviewCameraControlInfo;
			// Without camera info the base scale of 1 gives the plain 300 x 300 container size.
			float baseOrthoScale = 1f;
			if (cameraControlInfo != null)
			{
				baseOrthoScale = cameraControlInfo.NormalizedOrthoScale;
			}

			// Rendering works from shared BelleMex state, so the step's parent model is made
			// active and all bricks shown first; this method does not restore either.
			BelleMex.Instance.LoadedFile.ActiveModel = StepItemMeta.LDrawStep.ParentModel;
			BelleMex.Instance.showAllBricks();
			// Requested size is ComponentScale * (int)(300 * baseOrthoScale); at scale 1 with
			// ortho 1.2 that is 360 x 360.
			texturePreview = RenderTextureGenerator.makeTextureForSubModelPreview(StepItemMeta.LDrawStep.ParentModel
		                                                                        , ComponentScale * (int)(ContainerWidthForSubModelPreview * baseOrthoScale)
		                                                                        , ComponentScale * (int)(ContainerHeightForSubModelPreview * baseOrthoScale)
		                                                                        , cameraControlInfo
        		                                                                , out cameraControlInfo
		                                                                        );
			
			// The camera info produced by the render is written back only when the data had none,
			// so the first render fixes it.
			if (stepItemData.SubModelPreviewCameraControlInfo == null)
			{
				// Change camera info
				stepItemData.SubModelPreviewCameraControlInfoWONotification = cameraControlInfo;
			}
			
			// Only scale-1 textures go into the meta cache; that setter destroys the previous
			// texture, clears the dirty flag and raises onSubModelPreviewChanged.
			if (ComponentScale == 1)
			{
				StepItemMeta.CachedSubModelPreview = texturePreview;
			}
		}

		texture.mainTexture = texturePreview;
		
		UIWidget container = GetComponent<UIWidget>();
		// Size is texture plus scaled padding: a 300 x 300 texture with padding (10, 10, 5, 5) at
		// scale 1 gives a 320 x 310 widget.
		container.SetRect(stepItemData.SubModelPreviewPos.x * ComponentScale
		                  , stepItemData.SubModelPreviewPos.y * ComponentScale
		                  , texture.mainTexture.width + ComponentScale * (int)(pading.x+pading.y)
		                  , texture.mainTexture.height + ComponentScale * (int)(pading.z+pading.w)
		                 );
		// Anchors inset the texture from the widget edges by the scaled padding; right and top are
		// negative because they measure inward from those edges.
		texture.leftAnchor.absolute = m_componentScale * (int)pading.x;
		texture.rightAnchor.absolute = m_componentScale * (int)(-pading.y);
		texture.bottomAnchor.absolute = m_componentScale * (int)pading.z;
		texture.topAnchor.absolute = m_componentScale * (int)(-pading.w);
		
		// Update dash or background
		m_RoundedRect.UpdateTexture(widget.width
		                            , widget.height
		                            , stepItemData.IsSubModelUseBackground ? stepItemData.SubmodelPreviewBgColor : Color.clear
		                            , stepItemData.IsSubModelUseBorder ? stepItemData.SubmodelPreviewBorderThickness * ComponentScale : 0
		                            , stepItemData.IsSubModelUseBorder ? stepItemData.SubmodelPreviewBorderColor : Color.clear
		                            , stepItemData.SubmodelPreviewBorderRadius * ComponentScale
		                            );
		
		// With neither background nor border, the rounded rect is hidden instead of drawn clear.
		if (!stepItemData.IsSubModelUseBackground && !stepItemData.IsSubModelUseBorder)
		{
			m_RoundedRect.gameObject.SetActive(false);
		}
		else
		{
			m_RoundedRect.gameObject.SetActive(true);
		}
		
		// Update Multiplier
		if (stepItemData.SubmMdelPreivewMultiplierCount > 1 && stepItemData.IsShowSubmodelPreviewMultiplier)
		{
			// Reached only when the count is above 1 and the multiplier is enabled; a count of 3
			// shows "3x".
			m_Label_Multiplier.gameObject.SetActive(true);
			
			// Set text
			m_Label_Multiplier.text = stepItemData.SubmMdelPreivewMultiplierCount + "x";
			
			// Set font
			int toSize = Ins_FontManager.ConvertFontSizePointsToPixels(stepItemData.SubModelPreviewFontSize) * ComponentScale;

			// The font is reloaded only when family, style or size differ from the label's current
			// ones.
			if (m_Label_Multiplier.ambigiousFont.name.Equals(stepItemData.SubModelPreviewFontFamily)
			    && m_Label_Multiplier.fontStyle == stepItemData.SubModelPreviewFontStyle
			    && m_Label_Multiplier.fontSize == toSize)
			{
				// do nothing
			}
			else
			{
				// change font
				Ins_FontManager.Instance.ChangeFontForLabel(m_Label_Multiplier
				                                            , stepItemData.SubModelPreviewFontFamily
				                                            , stepItemData.SubModelPreviewFontStyle
				                                            , toSize
				                                           );
			}
			
			// Size is applied again if the label still differs after the font check.
			if (m_Label_Multiplier.fontSize != toSize)
			{
				m_Label_Multiplier.fontSize = toSize;
			}
			
			// Set color
			m_Label_Multiplier.color = stepItemData.SubModelPreviewFontColor;
			
			// Set position, if not initialized, initialize it.
			if (!stepItemData.IsInitializedSubModelPreviewMultiplierPos)
			{
				// Set default position, at lower-right conner.
				Vector3 positionV = new Vector3(widget.localSize.x * (1 - widget.pivotOffset.x), widget.localSize.y * -widget.pivotOffset.y, 0);
				
				// Default position is the widget's lower-right corner, moved in by the label's
				// printed size per its pivot and 4 pixels more vertically, then stored in scale-1
				// units.
				Vector2 originalSize = m_Label_Multiplier.printedSize;
				int defaultDistToConner = 4;
				positionV -= new Vector3(originalSize.x
				                         * (1 - m_Label_Multiplier.pivotOffset.x)
				                         , originalSize.y * (1 - m_Label_Multiplier.pivotOffset.y)
				                         + defaultDistToConner
				                         , 0
				                         );
				
				stepItemData.SubModelPreviewMultiplierPos = positionV / ComponentScale;
			}
				
			// Set position
			m_Label_Multiplier.transform.localPosition = stepItemData.SubModelPreviewMultiplierPos * ComponentScale;
		}
		else
		{
			m_Label_Multiplier.gameObject.SetActive(false);
		}
		
		// Restyling ends by reapplying selection, so the overlay and depth controller slot match
		// the page view.
		HandleSelectingComponentChanged();
	}
	
	/// <summary>
	/// Update selection state.
	/// </summary>
	void UpdateSelectionState()
	{
		if (!IsForRendering)
		{
			// The overlay shows for either selection or hover and hides only when both are off.
			if (IsSelected || IsHover)
			{
				m_GameObject_OverlayPanel.SetActive(true);
			}
			else
			{
				m_GameObject_OverlayPanel.SetActive(false);
			}
		}
	}
}
