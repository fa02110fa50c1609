/*
 * Shows one image element on a page-design canvas and lets the user drag, resize, rotate, select
 * and re-layer it. Assigning ItemMeta moves the change subscriptions onto the new meta. Those
 * handlers only set dirty flags, and Update applies each raised flag (contents, selection, style,
 * depth) and clears it. Handle drags change the widget at once, and when a drag ends the new
 * rectangle, rotation or depth is sent through BelleMexWrapper as one change. Start reads
 * ItemMeta's depth and selection, so the meta must be assigned before Start runs.
 */
using UnityEngine;

public class Ins_PageDesign_ImageItem : MonoBehaviour
{
	public UIWidget m_Widget_Container;
	public UITexture m_Texture;
	public GameObject m_GameObject_OverlayPanel;
	public GameObject m_GameObject_ResizeBars;
	public GameObject	m_GameObject_RotationHandle;
	public UIWidget		m_MainWidget;
	public UIEventListener	m_EventListener_RotationHandle;
	public SBPopupListRoot 	m_PopUpListRoot_ContextMenu;
	
	private Ins_PageDesign_ImageItemMeta m_ItemMeta;
	
	/// <summary>
	/// Starts true so the first Update loads the texture and style even though no change event has
	/// fired yet.
	/// </summary>
	private bool m_IsNeedUpdateAll = true;
	public Ins_PageDesign_ImageItemMeta ItemMeta {
		get{
			return m_ItemMeta;
		}
		set{
			// Handlers are detached from the old meta before the new one is stored, so only the
			// current meta can mark this item dirty.
			if( m_ItemMeta == value) return;
			RemoveEventHander();
			m_ItemMeta = value;
			AddEventHandler();
			IsNeedUpdateAll = true;
		}
	}
	
	public bool IsNeedUpdateAll{
		get{
			return m_IsNeedUpdateAll;
		}
		set{
			m_IsNeedUpdateAll = value;
		}
	}
	
	public bool IsNeedUpdateDepth {
		get;
		set;
	}
	
	public bool IsNeedUpdateSelectionState {
		get;
		set;
	}
	
	public bool IsNeedUpdateStyle {
		get;
		set;
	}
	
	public Ins_PageDesign_SlotItem ParentSlot {
		get;
		set;
	}
	
	public bool IsForRendering{
		get;
		set;
	}
	
	public int ComponentScale{
		get;
		set;
	}
	
	
	private bool IsHover{
		get;
		set;
	}
	
	/// <summary>
	/// Each handler only raises a flag, so several changes in one frame cause one refresh in
	/// Update.
	/// </summary>
	void AddEventHandler()
	{
		if( m_ItemMeta == null ) return;
		
		m_ItemMeta.onChanged += HandleChanged;
		m_ItemMeta.onDepthChanged += HandleDepthChanged;
		m_ItemMeta.onSelectionStateChanged += HandleChangedSelectionState;
		m_ItemMeta.onStyleChanged += HandleChangedStyle;
	}	
	void RemoveEventHander()
	{
		if( m_ItemMeta == null ) return;
		
		m_ItemMeta.onChanged -= HandleChanged;	
		m_ItemMeta.onDepthChanged -= HandleDepthChanged;
		m_ItemMeta.onSelectionStateChanged -= HandleChangedSelectionState;
		m_ItemMeta.onStyleChanged -= HandleChangedStyle;
	}
	
	void HandleChangedStyle ()
	{
		IsNeedUpdateStyle = true;
	}
	
	void HandleChanged()
	{
		IsNeedUpdateAll = true;
	}
	
	void HandleDepthChanged()
	{
		IsNeedUpdateDepth = true;
	}
	
	void HandleChangedSelectionState()
	{
		IsNeedUpdateSelectionState = true;
	}
	
	// Use this for initialization
	void Start ()
	{
		initEventHandler();
		
		// Throws if ItemMeta is still null here.
		GetComponent<DepthController>().m_depth = ItemMeta.ItemData.Depth;
		IsNeedUpdateDepth = true;
		
		// Catches up with the page view's current selection, because the subscription made in
		// initEventHandler only sees later changes.
		HandleSelectingComponentChanged();
	}
	
	/// <summary>
	/// Rotation at the start of a rotation-handle drag, restored onto the data at drag end so old
	/// and new angles are both available.
	/// </summary>
	private float prevFloatValue;
	
	void initEventHandler()
	{
		var mUIEventListener = m_Texture.GetComponent<UIEventListener>();
		mUIEventListener.onDragStart += delegate(GameObject obj) {
			// The texture's collider is off for the whole drag and turned back on at drag end;
			// starting a drag also makes this item the page view's selection.
			m_Texture.GetComponent<BoxCollider>().enabled = false;
			Ins_PageDesign_PageView.Current.SelectingImageItemMeta = ItemMeta;
			Ins_PageDesign_PageView.Current.m_pageItem.DraggingComponents = m_Widget_Container;
		};
		
		mUIEventListener.onDragEnd += delegate(GameObject obj){
			m_Texture.GetComponent<BoxCollider>().enabled = true;
			// The slot highlight is cleared and the layout committed from the widget's new
			// position.
			ParentSlot.Highlight = false;
			HandleUpdateLayout();
			Ins_PageDesign_PageView.Current.m_pageItem.DraggingComponents = null;
		};
		
		mUIEventListener.onClick += delegate(GameObject obj) {
			Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
		};
		
		mUIEventListener.onHover += delegate(GameObject obj, bool isOver) {
			IsHover = isOver;
			IsNeedUpdateSelectionState = true;
		};
		
		mUIEventListener.onDrag += delegate(GameObject obj, Vector2 delta) {
		};
		
		Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
		
		// Every listener under the resize bars commits the layout when its drag ends; the resizing
		// itself happens in those bars.
		foreach( var eachButton in m_GameObject_ResizeBars.transform.GetComponentsInChildren<UIEventListener>())
		{
			eachButton.onDragEnd += delegate(GameObject obj) {
				HandleUpdateLayout();
			};
		}
		
		m_EventListener_RotationHandle.onDragStart += delegate(GameObject obj) {
			prevFloatValue = ItemMeta.ItemData.Rotation;
		};
		m_EventListener_RotationHandle.onDrag += delegate(GameObject obj, Vector2 delta) 
		{
			// The texture centre is taken to screen space with z zeroed, so the vector to the
			// mouse lies in the screen plane; e.g. a mouse directly right of centre gives a turn
			// of -90° from up, stored as eulerAngles.z = 270.
			var localposition = UICamera.currentCamera.WorldToScreenPoint(m_Texture.worldCenter);
			localposition.z = 0;
			
			var rotation = Quaternion.FromToRotation((Vector3.up), (Input.mousePosition - localposition));
			m_Widget_Container.transform.rotation = rotation;
			ItemMeta.ItemData.Rotation = rotation.eulerAngles.z;
		};
		m_EventListener_RotationHandle.onDragEnd += delegate(GameObject obj) 
		{
			// newImageItemData is the same object as ItemMeta.ItemData; its Rotation is put back
			// to the drag-start value and the new angle is passed as a separate argument.
			var newImageItemData = ItemMeta.ItemData;
			var newRotation = ItemMeta.ItemData.Rotation;
			newImageItemData.Rotation = prevFloatValue;
			BelleMexWrapper.Instance.Ins_PageDesign_ChangeImageItem(
				newImageItemData, 
				newImageItemData.ContentRect, 
				newRotation, 
				newImageItemData.IsFliped_H, 
				newImageItemData.IsFliped_V, 
				newImageItemData.Opacity, 
				newImageItemData.CachedImageData, 
				true);
		};
		
		m_PopUpListRoot_ContextMenu.onSelectMenuItem += delegate(SBMenuItem item) { 
			// "Delete" goes to the menu handler; any other item text is passed to the
			// DepthController as a depth command.
			switch (item.OriginalText)
			{
			case "Delete":
				if (Ins_MenuHandler.Current != null)
				{
					Ins_MenuHandler.Current.HandleDelete(null);
				}
				break;
			default:
				int prevDepth = m_ItemMeta.ItemData.Depth;
				GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
				int nextDepth = m_ItemMeta.ItemData.Depth;
				// E.g. depth 3 → 5 sends (2, 6); 5 → 3 sends (6, 2); unchanged depth 4 takes the
				// else branch and sends (5, 3).
				if ( nextDepth > prevDepth )
				{
					BelleMexWrapper.Instance.Ins_PageDesign_ImageItem_ChangeDepth(m_ItemMeta.ItemData, (prevDepth - 1), (nextDepth + 1), true);
				}
				else
				{
					BelleMexWrapper.Instance.Ins_PageDesign_ImageItem_ChangeDepth(m_ItemMeta.ItemData, (prevDepth + 1), (nextDepth - 1), true);
				}
				break;
			}
		};
	}
	
	void OnDestroy ()
	{
		RemoveEventHander();
		// The page-view event is static, so without this it would keep calling into a destroyed
		// item.
		Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if( m_ItemMeta == null ) return;
		
		if( IsNeedUpdateAll )
		{
			UpdateContents();
		}
		
		if( IsNeedUpdateSelectionState )
		{
			UpdateSelectionState();	
		}	
		
		if( IsNeedUpdateStyle )
		{
			UpdateStyle();
		}
		
		if( IsNeedUpdateDepth )
		{
			// Cleared first, then the controller is given the stored depth and recalculates.
			IsNeedUpdateDepth = false;
			this.GetComponent<DepthController>().m_depth = ItemMeta.ItemData.Depth;
			this.GetComponent<DepthController>().RecaulateDepth();
		}
	}
	
	/// <summary>
	/// Converts the widget's pixel rectangle back to ContentRect: x and y become the bottom-left
	/// corner as fractions of m_MainWidget (e.g. centre x 300, width 200, main width 1000 → 0.2).
	/// Width and height are divided by ComponentScale using integer division (205/2 → 102), so
	/// ComponentScale must be nonzero, and then converted to millimetres.
	/// </summary>
	private void HandleUpdateLayout()
	{
		var imageItemData = ItemMeta.ItemData;
		var newRect = new Rect(
			(m_Widget_Container.transform.localPosition.x - (m_Widget_Container.width/2))/m_MainWidget.width, 
			(m_Widget_Container.transform.localPosition.y - (m_Widget_Container.height/2))/m_MainWidget.height, 
			Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Widget_Container.width/ComponentScale, -1), 
			Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Widget_Container.height/ComponentScale, -1));
		
		BelleMexWrapper.Instance.Ins_PageDesign_ChangeImageItem(
		    imageItemData,
		    newRect,
		    imageItemData.Rotation,
		    imageItemData.IsFliped_H,
		    imageItemData.IsFliped_V,
		    imageItemData.Opacity,
		    imageItemData.CachedImageData,
		    true);
		
		
		// The widget is then rebuilt from imageItemData.ContentRect, so whatever the wrapper left
		// there decides the final placement.
		m_Widget_Container.SetRect(
			imageItemData.ContentRect.x * m_MainWidget.width, 
			imageItemData.ContentRect.y * m_MainWidget.height, 
			Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(imageItemData.ContentRect.width, -1) * ComponentScale, 
			Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(imageItemData.ContentRect.height, -1) * ComponentScale
			);
	}
	
	public void UpdateContents()
	{
		IsNeedUpdateAll = false;
		
		// Without image bytes the flag is still cleared and nothing is drawn.
		if( m_ItemMeta == null || m_ItemMeta.CahcedImageData == null ) return;
		
		// LoadImage resizes the texture to the decoded image, so the starting size does not
		// matter; the previous texture is destroyed before it is replaced.
		var cachedTexture = new Texture2D(m_Texture.width, m_Texture.height);
		cachedTexture.LoadImage(m_ItemMeta.CahcedImageData);
		
		if(m_Texture.mainTexture != null)
		{
			DestroyImmediate(m_Texture.mainTexture, true);
		}
		m_Texture.mainTexture = cachedTexture;
		
		UpdateStyle();
		UpdateSelectionState();
	}
	
	private void UpdateStyle()
	{
		IsNeedUpdateStyle = false;
		var itemData = m_ItemMeta.ItemData;
		var widget = GetComponent<UIWidget>();
		// A zero width or height (within 0.001) gets a default size. E.g. a 2000×1000 image in a
		// 1000×800 main widget: scaleRatio = min(0.5, 0.8) = 0.5, giving 1000×500 at (0, 150).
		// That rectangle is written back into itemData.
		if( Vertex.FastApproximately(itemData.ContentRect.height, 0.0f, 0.001f) || Vertex.FastApproximately(itemData.ContentRect.width, 0, 0.001f) )
		{
			var height = 0f;
			float width = Mathf.Max(50, m_Texture.mainTexture.width);
			
			var ratio = (float)m_Texture.mainTexture.height/m_Texture.mainTexture.width;
			height = width * ratio;
			
			var scaleRatio = Mathf.Min(m_MainWidget.width/width, m_MainWidget.height/height);
			if( scaleRatio < 1.0f ){
				width = width * scaleRatio;
				height = height * scaleRatio;
			}
			
			m_Widget_Container.SetRect(m_MainWidget.width/2 - width/2f, m_MainWidget.height/2 - (height/2), width, height);
			itemData.ContentRect = new Rect(
				(m_Widget_Container.transform.localPosition.x - (m_Widget_Container.width/2))/m_MainWidget.width, 
				(m_Widget_Container.transform.localPosition.y - (m_Widget_Container.height/2))/m_MainWidget.height, 
				Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Widget_Container.width/ComponentScale, -1), 
				Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Widget_Container.height/ComponentScale, -1));
		}
		
		// Position here is scaled by this object's own UIWidget, while the default-size branch and
		// HandleUpdateLayout use m_MainWidget.
		m_Widget_Container.SetRect(
			itemData.ContentRect.x * widget.width, 
			itemData.ContentRect.y * widget.height, 
			Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(itemData.ContentRect.width, -1) * ComponentScale, 
			Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(itemData.ContentRect.height, -1) * ComponentScale
			);
		
		m_Widget_Container.transform.rotation = Quaternion.Euler(new Vector3(0, 0, itemData.Rotation));
		m_Texture.alpha = itemData.Opacity;
		
		// While editing, an opacity of 0 is shown as 0.01; copies made for rendering keep the real
		// value.
		if( !IsForRendering && itemData.Opacity <= 0.0f )
		{
			m_Texture.alpha = 0.01f;
		}
		
		if( itemData.IsFliped_H && itemData.IsFliped_V )
		{
			m_Texture.flip = UIBasicSprite.Flip.Both;
		}
		else if( itemData.IsFliped_H )
		{
			m_Texture.flip = UIBasicSprite.Flip.Horizontally;
		}
		else if( itemData.IsFliped_V )
		{
			m_Texture.flip = UIBasicSprite.Flip.Vertically;
		}
		else
		{
			m_Texture.flip = UIBasicSprite.Flip.Nothing;
		}
	}
	
	private void UpdateSelectionState()
	{
		IsNeedUpdateSelectionState = false;
		
		//update selection state
		if( ItemMeta.IsSelected || IsHover)
		{
			m_GameObject_OverlayPanel.SetActive(true);
			m_GameObject_RotationHandle.SetActive(ItemMeta.IsSelected);
			m_GameObject_ResizeBars.SetActive(ItemMeta.IsSelected);
		}
		else
		{
			m_GameObject_OverlayPanel.SetActive(false);
		}
	}
	
	private void HandleSelectingComponentChanged()
	{
		// Rendering copies do not track selection. Selection is reference equality with the page
		// view's SelectingImageItemMeta, and the shared depth controller is released only if this
		// item held it.
		if( !IsForRendering )
		{
			// Setting IsSelected also fires the meta's selection event, which raises the same
			// flag.
			ItemMeta.IsSelected = this.ItemMeta == Ins_PageDesign_PageView.Current.SelectingImageItemMeta;
			if( ItemMeta.IsSelected )
			{
				Ins_PageDesign_PageView.Current.SelectingComponentDepthController = this.GetComponent<DepthController>();
			}
			else if( Ins_PageDesign_PageView.Current.SelectingComponentDepthController == this.GetComponent<DepthController>())
			{
				Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
			}
			
			IsNeedUpdateSelectionState = true;
		}
		
	}

}
