/*
 * Shows one modal dialog for uploading the loaded file under a name of the user's choosing.
 * Instantiate returns the existing dialog if there is one; otherwise it loads the prefab onto the
 * overlay panel and makes it draggable. Start fills the name field with the first sub-model's name
 * and wires the upload, Enter-to-submit, cancel and close controls. It also adds the PopUpDialog
 * event filter and shows the overlay shadow, and OnDestroy removes both and clears current. Upload
 * reports its result to event tracking, destroys the dialog, then runs onSuccessUpload with the
 * name or runs onFail.
 */
using UnityEngine;

public class UploadToMyModelsDialog : MonoBehaviour
{
	/// <summary>
	/// This is set in Instantiate rather than Start, so a second call in the same frame gets the
	/// same dialog back.
	/// </summary>
	public static UploadToMyModelsDialog current = null;
	
	/// <summary>
	/// These delegates belong to each instance, so callers subscribe on the dialog that Instantiate
	/// returns.
	/// </summary>
	public VoidDelegate onCancel;
	public StringDelegate onSuccessUpload;
	public  VoidDelegate onFail;
	
	private UIInput nameTextInput;
    private UIButton uploadButton;
    private UIButton cancelButton;

    public delegate void VoidDelegate();
    public delegate void StringDelegate(string modelName);

    public static UploadToMyModelsDialog Instantiate()
    {
        if (current != null)
        {
            return current;
        }

        GameObject obj = Instantiate(Resources.Load("UI Elements/UploadToMyModelsDialog")) as GameObject;
        UploadToMyModelsDialog dlg = obj.GetComponent<UploadToMyModelsDialog>();

        // overlay theme.
        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
        {
            obj.transform.SetParent(panelForOverlay.transform);
        }
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;

        // dialog.
        UIDragObject dragObj = obj.GetComponent<UIDragObject>();
        dragObj.restrictWithinPanel = true;
        dragObj.contentRect = obj.GetComponent<UIWidget>();
        dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        current = dlg;

        return dlg;
    }

    void OnUpLoad()
    {
        string progressJson;
        // Success is decided only by the returned bool; progressJson is not read here.
        if (PriviNexManager.Instance.uploadToMyModels(out progressJson, nameTextInput.value, null))
        {
            EventTrackingHelper.Instance.reportUploadMoc(true);
            // Destroy is deferred until the end of the frame, so nameTextInput.value can still be
            // read by the callback below.
            Destroy(this.gameObject);
            if (this.onSuccessUpload != null)
            {
                this.onSuccessUpload(nameTextInput.value);
            }
        }
        else
        {
            EventTrackingHelper.Instance.reportUploadMoc(false);
            Destroy(this.gameObject);
			if( this.onFail != null )
			{
				this.onFail();			
			}
        }
    }

    void OnCancel()
    {
        if (this.onCancel != null)
        {
            this.onCancel();
        }
        Destroy(this.gameObject);
    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        current = null;

        PanelForOverlay.HideShadow();
    }

    void getComponents()
    {
        nameTextInput = transform.Find("NameInputField").GetComponent<UIInput>();
        uploadButton = transform.Find("Upload").GetComponent<UIButton>();
        cancelButton = transform.Find("Cancel").GetComponent<UIButton>();
        // LoadedFile must have at least one sub-model, or indexing element 0 throws.
        nameTextInput.value = BelleMex.Instance.LoadedFile.SubModels[ 0 ].ModelName;
    }

    void initEventHandler()
    {
        EventDelegate.Add(uploadButton.onClick, OnUpLoad);
        EventDelegate.Add(cancelButton.onClick, OnCancel);

        // Pressing Enter in the name field runs the same upload as the Upload button.
        EventDelegate.Add(nameTextInput.onSubmit, OnUpLoad);

        // The title bar's Close control behaves exactly like Cancel.
        transform.Find("Title").Find("Close").GetComponent <UIEventListener>().onClick += delegate(GameObject obj)
        {
            OnCancel();
        };
    }

    void Start()
    {
        getComponents();
        initEventHandler();
        
        // stop mouse event from Game.
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        PanelForOverlay.ShowShadow();
    }
}
