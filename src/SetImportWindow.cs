/*
 * Drives a draggable overlay dialog where the user enters a set number and a sequence number,
 * picks import options, and triggers an import through the onClickImport delegate. Instance loads
 * the prefab and registers it as Current. Start then finds the child widgets, wires their
 * handlers, loads the three option flags from Preferences and starts a polling coroutine. Edits to
 * the set number field mark a change, and the coroutine waits about 20 frames after the last edit
 * before asking SetImport_PreviewArea to refresh. The option properties write through to
 * Preferences and repaint the check buttons.
 */
using UnityEngine;
using System.Collections;

public class SetImportWindow : MonoBehaviour {
	
	public static SetImportWindow Current = null;
	public delegate void VoidDelegate();
	public VoidDelegate onClickImport;

	SBButton m_intoSceneButton;
	SBButton m_intoMyFolderButton;
	SBButton m_withMinifigButton;
	SBButton m_withExtraPartsButton;

	UIInput m_setNumberInput;
	UIInput m_seqNumberInput;

	UIButton m_closeBtn;
	UIButton m_importBtn;

	UILabel m_warningMsgLabel;

	SetImport_PreviewArea m_previewArea;

	bool m_isImportToScene = true;
	bool m_isImportMinifigParts = false;
	bool m_isImportExtraParts = false;

	/// <summary>
	/// Instantiates the "SetImportWindow" resource under the "PanelForOverlay" object and resets
	/// its local position and scale. Dragging by the "Title" child is kept inside the first
	/// UIRoot's panel, and the newest instance replaces Current.
	/// </summary>
	public static SetImportWindow Instance()
	{
		GameObject go = (GameObject)GameObject.Instantiate (Resources.Load ("SetImportWindow")) as GameObject;
		go.transform.SetParent (GameObject.Find ("PanelForOverlay").transform);
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;

		UIDragObject uiDragObj = go.transform.Find ("Title").GetComponent<UIDragObject> ();
		uiDragObj.restrictWithinPanel = true;
		uiDragObj.contentRect = go.GetComponent<UIWidget> ();
		uiDragObj.panelRegion = UIRoot.list [0].GetComponent<UIPanel> ();

		SetImportWindow window = go.transform.GetComponent<SetImportWindow>();
		Current = window;

		return window;
	}
		
	public bool IsImportToScene
	{
		get
		{
			return m_isImportToScene;
		}
		set
		{
			// Preferences are written and buttons repainted only when the value really changes, so
			// a click that sets the same value does nothing.
			if(m_isImportToScene != value)
			{
				m_isImportToScene = value;
				Preferences.Instance.BelleMexConfig.IsImportLegoSetToScene = m_isImportToScene;
				updateRadioButtons();
			}
		}
	}

	public bool IsImportMinifigParts
	{
		get
		{
			return m_isImportMinifigParts;
		}
		set
		{
			if(m_isImportMinifigParts != value)
			{
				m_isImportMinifigParts = value;
				Preferences.Instance.BelleMexConfig.IsImportMinifigParts = m_isImportMinifigParts;
				updateRadioButtons();
			}
		}
	}

	public bool IsImportExtraParts
	{
		get
		{
			return m_isImportExtraParts;
		}
		set
		{
			if(m_isImportExtraParts != value)
			{
				m_isImportExtraParts = value;
				Preferences.Instance.BelleMexConfig.IsImportExtraParts = m_isImportExtraParts;
				updateRadioButtons();
			}
		}
	}

	public string SetNumber
	{
		get{
			return m_setNumberInput.value;
		}
	}

	public string SeqNumber
	{
		get{
			return m_seqNumberInput.value;
		}
	}

	/// <summary>
	/// The scene and folder buttons show the two states of one flag, so exactly one of them is
	/// checked. The minifig and extra-parts buttons each mirror their own flag.
	/// </summary>
	private void updateRadioButtons()
	{
		m_intoSceneButton.IsChecked = m_isImportToScene;
		m_intoMyFolderButton.IsChecked = !m_isImportToScene;

		m_withMinifigButton.IsChecked = m_isImportMinifigParts;
		m_withExtraPartsButton.IsChecked = m_isImportExtraParts;
	}

	public void showWarningMsg(bool isShow = true)
	{
		if(isShow) {
			m_warningMsgLabel.enabled = true;
		}
		else {
			m_warningMsgLabel.enabled = false;
		}
	}

	/// <summary>
	/// Shared by the Import button and by Enter in either input field. Nothing happens if no
	/// handler has been assigned.
	/// </summary>
	void OnClickImport()
	{
		if(onClickImport != null)
		{
			onClickImport();
		}
	}

	/// <summary>
	/// Set by every edit of the set number field and cleared by the coroutine once the preview has
	/// been refreshed.
	/// </summary>
	bool m_isSetNumChanged = false;
	/// <summary>
	/// Frame number of the last edit, taken from Time.frameCount, not a time in seconds.
	/// </summary>
	long m_lastSetNumChangedTime;
	private void OnSetNumInputValueChanged()
	{
		m_isSetNumChanged = true;
		// Without a preview area the edit is not time-stamped, though the flag stays set.
		if(m_previewArea == null) {
			return;
		}

		m_lastSetNumChangedTime = Time.frameCount;
	}

	/// <summary>
	/// Debounces preview refreshes. Example: if the last keystroke is at frame 100, UpdatePreview
	/// runs on the first checked frame at or after 120, and a further keystroke at frame 110 moves
	/// that to 130. When nothing is due the loop yields twice, so it checks only every other frame.
	/// </summary>
	IEnumerator UpdatePreview_CO()
	{
		while (true) {
			yield return null;

			// if this instance is destroyed, stop
			if (this.gameObject == null) {
				yield break;
			}

			// wait more 20 frames, before update preview
			if (m_isSetNumChanged && Time.frameCount >= m_lastSetNumChangedTime + 20) {
				m_previewArea.UpdatePreview (SetNumber, SeqNumber);
				m_isSetNumChanged = false;
			}
			else {
				yield return null;
				continue;
			}
		}
	}

	private void initEventHandler() {
		EventDelegate.Add (m_intoSceneButton.onClick, delegate() {
			IsImportToScene = true;	
		});

		EventDelegate.Add (m_intoMyFolderButton.onClick, delegate() {
			IsImportToScene = false;	
		});

		EventDelegate.Add (m_withMinifigButton.onClick, delegate() {
			IsImportMinifigParts = !IsImportMinifigParts;
		});

		EventDelegate.Add (m_withExtraPartsButton.onClick, delegate() {
			IsImportExtraParts = !IsImportExtraParts;
		});

		// Enter in either field imports at once. Only edits to the set number field schedule a
		// preview refresh; edits to the sequence field do not.
		EventDelegate.Add (m_setNumberInput.onSubmit, OnClickImport); 
		EventDelegate.Add (m_seqNumberInput.onSubmit, OnClickImport); 
		EventDelegate.Add (m_setNumberInput.onChange, OnSetNumInputValueChanged);

		// Closing destroys the whole window object.
		EventDelegate.Add (m_closeBtn.onClick, () => {
			Destroy(this.gameObject);	
		});
		EventDelegate.Add (m_importBtn.onClick, OnClickImport);

		transform.Find ("Contents").Find("ViewCatalogDesc").GetComponent<UIEventListener> ().onClick += delegate(GameObject obj) {
			Application.OpenURL ("http://www.catalog.example/catalogTree.asp?itemType=S");
		};

	}

	private void getChildComponents() {
		var content = transform.Find("Contents");

		m_setNumberInput = content.Find("SetNumber").GetComponent<UIInput>();
		m_seqNumberInput = content.Find("SetSeq").GetComponent<UIInput>();

		m_intoSceneButton = content.Find("InSceneCheckButton").GetComponent<SBButton>();
		m_intoMyFolderButton = content.Find("AsFolderCheckButton").GetComponent<SBButton>();

		m_withMinifigButton = content.Find("Minifig Parts").GetComponent<SBButton>();
		m_withExtraPartsButton = content.Find("Extra Parts").GetComponent<SBButton>();

		m_closeBtn = transform.Find("Title").Find("CloseButton").GetComponent<UIButton>();
		m_importBtn = content.Find("ImportBtn").GetComponent<UIButton>();

		m_warningMsgLabel = content.Find("WarningMsg").GetComponent<UILabel>();

		m_previewArea = content.Find("PreviewArea").GetComponent<SetImport_PreviewArea> ();
	}

	/// <summary>
	/// Children must be found before handlers are wired. The flags are assigned directly from
	/// Preferences rather than through the properties, so loading does not write the same values
	/// back; updateRadioButtons then displays them.
	/// </summary>
	void Start () {
		getChildComponents ();
		initEventHandler ();

		m_isImportToScene = Preferences.Instance.BelleMexConfig.IsImportLegoSetToScene;
		m_isImportMinifigParts = Preferences.Instance.BelleMexConfig.IsImportMinifigParts;
		m_isImportExtraParts = Preferences.Instance.BelleMexConfig.IsImportExtraParts;

		updateRadioButtons ();

		// Focuses the set number field so the user can type straight away.
		m_setNumberInput.isSelected =true;

		StartCoroutine("UpdatePreview_CO");
	}
	
	void Destroy()
	{
		Current = null;
	}
}
