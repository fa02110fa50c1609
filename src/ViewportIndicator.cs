/*
 * Shows a label with the number of hidden parts over the viewport, plus a button that shows them
 * all. Model events only set a dirty flag: hide changes, sub-model or active-model changes, and
 * primitives added or removed. Update then recounts once the active model is fully loaded, so many
 * events in one frame cause one recount. Anchors are refreshed on the first Update and whenever
 * the right panel size changes.
 */
using UnityEngine;

public class ViewportIndicator : MonoBehaviour {
	
	private GameObject hideIndicator_go;
	private UIWidget uiWidget;
	
	private UILabel labelHiddenPart;
	
	private UIButton btnHiddenPartShowAll;
	
	private bool m_isNeedUpdate = false;
	private bool m_isNeedUpdateAnchor = true;
	
	void SetIsNeedUpdateTrue () {
		m_isNeedUpdate = true;
	}
	
	/// <summary>
	/// SetIsNeedUpdateTrue2 and SetIsNeedUpdateTrue3 only match the signatures of the add and
	/// remove primitive events; their arguments are ignored.
	/// </summary>
	void SetIsNeedUpdateTrue2 (LDrawPrimitive p) {
		m_isNeedUpdate = true;
	}
	
	void SetIsNeedUpdateTrue3 (LDrawStep step, LDrawPrimitive p) {
		m_isNeedUpdate = true;
	}
	
	void getComponents(){
		hideIndicator_go = transform.gameObject;
		uiWidget = hideIndicator_go.transform.GetComponent<UIWidget>();
		labelHiddenPart = hideIndicator_go.transform.Find("label").GetComponent<UILabel>();
		btnHiddenPartShowAll = hideIndicator_go.transform.Find("ShowAll").GetComponent<UIButton>();
		
		// The indicator stays invisible until a recount finds hidden parts.
		uiWidget.alpha = 0;
	}
	
	void initEventHandler(){
		EventDelegate.Add( btnHiddenPartShowAll.onClick, this.OnClickHiddenPartShowAll );
		
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize += UpdateAnchors;
		BelleMex.Instance.onPostChangeHide += SetIsNeedUpdateTrue;
		SubModelEditingManager.Instance.onPostEditingSubModelChanged += SetIsNeedUpdateTrue;
		BelleMex.Instance.onActiveModelChanged += SetIsNeedUpdateTrue;
		BelleMex.Instance.onAddPrimitivie += SetIsNeedUpdateTrue2;
		BelleMex.Instance.onRemovePrimitivie += SetIsNeedUpdateTrue3;
	}
	
	/// <summary>
	/// Removes every handler that initEventHandler added, so the singletons stop calling into this
	/// destroyed object.
	/// </summary>
	void OnDestroy () {
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= UpdateAnchors;
		BelleMex.Instance.onPostChangeHide -= SetIsNeedUpdateTrue;
		SubModelEditingManager.Instance.onPostEditingSubModelChanged -= SetIsNeedUpdateTrue;
		BelleMex.Instance.onActiveModelChanged -= SetIsNeedUpdateTrue;
		BelleMex.Instance.onAddPrimitivie -= SetIsNeedUpdateTrue2;
		BelleMex.Instance.onRemovePrimitivie -= SetIsNeedUpdateTrue3;
	}
	
	void Awake () {
		getComponents();
		initEventHandler();
	}

	void Start () {
	}
	
	void Update () {
		// While the active model is still loading, the flag stays set and the recount runs on a
		// later frame.
		if (m_isNeedUpdate && BelleMex.Instance.LoadedFile.ActiveModel.IsFullyLoaded) {
			m_isNeedUpdate = false;
			OnChangeHiddenPart ();
		}
		
		if (m_isNeedUpdateAnchor) {
			UpdateAnchors ();
		}
	}

	private void OnChangeHiddenPart (){
		
		int num = TabbarManager.Instance.getNumberOfHiddenParts();
		int countFromLastChanged = 0;
		
		if (num == 0) {
			uiWidget.alpha = 0f;
		} else {
			
			string hidedParts = string.Empty;
			if( num != 0) {
				// The singular form is used only for exactly one part: 1 gives "1 item hidden" and
				// 3 gives "3 items hidden".
				string itemString = num == 1 ? " item hidden" : " items hidden";
				hidedParts += num + itemString;
				countFromLastChanged = hidedParts.Length;
			}
			labelHiddenPart.text = hidedParts;
			uiWidget.alpha = 1f;
		}
	}
	
	private void OnClickHiddenPartShowAll () {
		MenuHandler.Current.HandleShowAll (null);
	}
	
	private void UpdateAnchors () {
		uiWidget.UpdateAnchors ();
		m_isNeedUpdateAnchor = false;
	}
}
