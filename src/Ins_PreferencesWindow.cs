/*
 * Creates the instruction-maker preferences window from a prefab under the overlay panel,
 * draggable by its title bar, and reports how it closed through the static onOkay and onCancel
 * delegates. The Okay button runs onOkay and destroys the window. The close button destroys it at
 * once unless IsChanged is set; in that case a save dialog runs onOkay or onCancel first. Start
 * wires both buttons and publishes the instance as Current, and OnDestroy clears it.
 */
using UnityEngine;

public class Ins_PreferencesWindow : MonoBehaviour
{
	public delegate void VoidDelegate();
	/// <summary>
	/// These are static, so handlers stay attached after the window is destroyed and are run again
	/// by the next window that closes.
	/// </summary>
	public static VoidDelegate onOkay;
	public static VoidDelegate onCancel;
    /// <summary>
    /// Null from Instantiate until the new window's Start runs, and again after it is destroyed.
    /// </summary>
    public static Ins_PreferencesWindow Current;

    /// <summary>
    /// Callers set this when a setting is edited; it decides whether closing asks to save.
    /// </summary>
    public bool IsChanged { get; set; }

	public static Ins_PreferencesWindow Instantiate()
	{
		GameObject obj = (GameObject)Instantiate( Resources.Load( "InstructionMaker/Ins_PreferencesWindow" ) );

		// A GameObject named PanelForOverlay must exist in the scene, or GameObject.Find returns
		// null and reading its transform throws.
		obj.transform.SetParent( GameObject.Find( "PanelForOverlay" ).transform );
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;

		// The window is dragged by its Title child and kept inside the panel of the first UIRoot.
		UIDragObject dragObj = obj.transform.Find( "Title" ).GetComponent< UIDragObject >();
		dragObj.restrictWithinPanel = true;
		dragObj.contentRect = obj.GetComponent< UIWidget >();
		dragObj.panelRegion = UIRoot.list[0].GetComponent< UIPanel >();

		return obj.GetComponent< Ins_PreferencesWindow >();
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
        if( !IsChanged )
        {
		    Destroy( this.gameObject );
            return;
        }

        // The window stays open while the dialog is shown and is destroyed in the dialog's
        // callback after either answer.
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
        IsChanged = false;
        Current = null;
    }
}
