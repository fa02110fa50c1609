/*
 * Opens the general preferences window from the PreferencesWindow prefab on the overlay panel and
 * signals the result through the static onOkay and onCancel delegates. Okay runs onOkay and then
 * destroys the window. Close destroys it directly when IsChanged is false; otherwise it asks
 * whether to save and runs onOkay for yes or onCancel for no before destroying. Current points to
 * the live window from Start until OnDestroy.
 */
using UnityEngine;

public class PreferencesWindow : MonoBehaviour
{
	public delegate void VoidDelegate();
	/// <summary>
	/// Static, so every window shares the same subscribers, and they outlive any one window.
	/// </summary>
	public static VoidDelegate onOkay;
	public static VoidDelegate onCancel;
    public static PreferencesWindow Current;

    public bool IsChanged { get; set; }

	public static PreferencesWindow Instantiate()
	{
		GameObject obj = (GameObject)Instantiate( Resources.Load( "PreferencesWindow" ) );

		obj.transform.SetParent( GameObject.Find( "PanelForOverlay" ).transform );
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;

		UIDragObject dragObj = obj.transform.Find( "Title" ).GetComponent< UIDragObject >();
		dragObj.restrictWithinPanel = true;
		dragObj.contentRect = obj.GetComponent< UIWidget >();
		// Dragging the Title child moves the whole window, clamped to the first UIRoot's panel.
		dragObj.panelRegion = UIRoot.list[0].GetComponent< UIPanel >();

		return obj.GetComponent< PreferencesWindow >();
	}

	public void OnHandleOkay()
	{			
		if( onOkay != null )
		{
			onOkay();
		}
		Destroy( this.gameObject );
	}

	public void OnHandleClose()
	{
        // With no pending change, no prompt is shown and neither delegate runs.
        if( !IsChanged )
        {
		    Destroy( this.gameObject );
            return;
        }

        SaveNoCancelMessageDialog saveDiag = SaveNoCancelMessageDialog.Instantiate();
        saveDiag.Text = "Do you want to save any changes?";
        saveDiag.onSubmit += ( isSave ) => {
            if( isSave ) {
                if( onOkay != null ) {
                    onOkay();
                }
            } else {
                if( onCancel != null ) {
                    onCancel();
                }
            }
            Destroy( this.gameObject );
        };
	}

	private void initEventListener()
	{
		// title
		EventDelegate.Add( transform.Find( "Title" ).Find( "CloseButton" ).GetComponent< UIButton >().onClick, new EventDelegate.Callback( OnHandleClose ) );
		EventDelegate.Add( transform.Find( "Contents" ).Find( "Okay" ).GetComponent< UIButton >().onClick, new EventDelegate.Callback( OnHandleOkay ) );
	}

	private void Start()
	{
		initEventListener();
        Current = this;
	}

    private void OnDestroy() {
        // Clearing IsChanged here means nothing is carried over, because each Instantiate builds a
        // new component.
        IsChanged = false;
        Current = null;
    }
}
