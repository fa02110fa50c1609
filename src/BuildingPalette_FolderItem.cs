/*
 * Drives one palette entry in the palette list: its label, its selection color, and the Rename,
 * Delete and Export buttons that appear on hover. Assigning Bucket sets the label and color, and
 * double-clicking makes the bucket the current palette. Renaming edits the label in place through
 * a UIInput. Escape restores the old name, and deselecting validates the new name and commits it
 * to BucketLibrary. Start wires up the input and button events and listens for current-palette
 * changes, and OnDestroy removes that listener.
 */
using UnityEngine;
using System;
using System.IO;

public class BuildingPalette_FolderItem : MonoBehaviour
{

		private Bucket mBucket;
		
		private UILabel textLabel;
		private UIInput uiInput_Text;
		public GameObject RenameGo;
		public GameObject DeleteGo;
		public GameObject ExportGo;
		private SBButtonColor buttonColor;

		/// <summary>
		/// Components are fetched lazily because Bucket can be assigned straight after
		/// instantiation, before Start has run.
		/// </summary>
		public string Text {
				get {
						if (textLabel == null) {
								getChildComponents ();
						}
						return textLabel.text;
				}
				set {
                    
						if (textLabel == null) {
								getChildComponents ();
						}
						textLabel.text = value;
				}
		}
		
		public Bucket Bucket {
				get{ return mBucket; }
				set {
						mBucket = value;
						if (mBucket != null) {
								Text = mBucket.BucketName;
								textLabel.text = this.Bucket.BucketName;
								OnCurrentBucketChanged ();
						}
				}
		}

		private void OnDoubleClick ()
		{
				// Double-clicking the current palette does nothing. Otherwise the palette is made
				// current, reloaded, and shown with its hover buttons as if the pointer were over
				// it.
				if (BucketLibrary.Instance.CurrentPalette == mBucket) {
						return;
				}
				BucketLibrary.Instance.CurrentPalette = mBucket;
				BucketLibrary.Instance.ReloadPalette ();
				OnHover (true);
		}
		
		private void OnHover (bool isOver)
		{
				// For the current palette, hovering shows Rename and Export but hides Delete, and
				// the button color is not changed.
				if (BucketLibrary.Instance.CurrentPalette == mBucket && mBucket != null) {
						//blue color state
						if (isOver) {
								if (mBucket.IsASubmodelPalette == false) {
										ExportGo.SetActive (true);
								}
								RenameGo.SetActive (true);
								DeleteGo.SetActive (false);
						} else {
								// Buttons are hidden only when the current touch is not over this
								// item or its buttons, so moving from the item onto a button keeps
								// them visible.
								if (UICamera.currentTouch == null
										|| (UICamera.currentTouch.current != this
										&& UICamera.currentTouch.current != RenameGo
										&& UICamera.currentTouch.current != DeleteGo
										&& UICamera.currentTouch.current != ExportGo
								)) {
										ExportGo.SetActive (false);
										RenameGo.SetActive (false);
										DeleteGo.SetActive (false);
								}
						}
				} else {
						//normal and gray color state
						if (isOver) {
								buttonColor.SetState (SBButtonColor.State.Hover, false);
								RenameGo.SetActive (true);
								DeleteGo.SetActive (true);
								// Export is never shown for a submodel palette.
								if (mBucket.IsASubmodelPalette == false) {
										ExportGo.SetActive (true);
								}
						} else {
								if (UICamera.currentTouch == null
										|| (UICamera.currentTouch.current != this
										&& UICamera.currentTouch.current != RenameGo
										&& UICamera.currentTouch.current != DeleteGo
										&& UICamera.currentTouch.current != ExportGo
								)) {
										buttonColor.SetState (SBButtonColor.State.Normal, false);
										RenameGo.SetActive (false);
										DeleteGo.SetActive (false);
										ExportGo.SetActive (false);
								}
						}
				}
		}
		
		public void OnClickRename ()
		{
				uiInput_Text.value = mBucket.BucketName;
				uiInput_Text.isSelected = true;
				
				// Adds this key handler alongside the others, so Escape can cancel the rename.
				KeyboardShortCutManager.onKey -= this.OnKey;
				// Removing first keeps at most one subscription when a rename is started again,
				// for example after a duplicate-name warning.
				KeyboardShortCutManager.onKey += this.OnKey;
		}
		
		private void OnKey (KeyCode keycode)
		{
				if (keycode == KeyCode.Escape) {
						// Escape puts back the stored name, ends editing and stops listening for
						// keys.
						uiInput_Text.value = mBucket.BucketName;
						uiInput_Text.isSelected = false;
						KeyboardShortCutManager.onKey -= this.OnKey;
				}
    
		}

		private void OnClickDelete ()
		{
				DeleteCancelMessageDialog dialog = DeleteCancelMessageDialog.Instantiate ();
				dialog.Text = "Are you sure you want to delete this palette and its contents?";
				dialog.GetComponent<UIWidget> ().width += 60;
		
				// Only a yes answer removes the palette.
				dialog.onSubmit = (bool isYes, string strValue) => {
						if (isYes) {
								BucketLibrary.Instance.removePalette (mBucket);
						}};
		}
	
		private void OnClickExport ()
		{
				FileBrowserHelper.SaveAsDialog ("Export as xml", new string[]{ "xml" }, "Export", "Palette_" + mBucket.BucketName,
						(string filePath) => {
								// An unloaded bucket is loaded first so that its item list is
								// filled.
								if (mBucket.IsLoaded == false) {
										mBucket.loadFromLocal (null);
								}
								
								var allBucketItemList = mBucket.AllBucketItemList;
								var attachedPartDic = new System.Collections.Generic.Dictionary<LDrawPart, int> ();
								foreach (var bucketItem in allBucketItemList) {
										var part = new LDrawPart (bucketItem.ModelFileName);
										part.ColorCode = bucketItem.ColorCode;
										// Every item is written with quantity 1, whatever its qty.
										attachedPartDic.Add (part, 1);
								}
								string xmlText = PriviNexManager.GetWantedListString (attachedPartDic);
								
								File.WriteAllText (filePath, xmlText);
						});

		}
	
		private void OnSubmitRename ()
		{
				uiInput_Text.isSelected = false;//it calls a uiinput delegate oninput selected,
		}
	
		private void OnOnDeselectRename ()
		{
				// A changed name that already exists is rejected, and dismissing the warning
				// reopens the rename. An unchanged name passes this test and goes on to the commit
				// branch.
				if (uiInput_Text.value.Equals (mBucket.BucketName) == false && BucketLibrary.Instance.isNewPaletteName (uiInput_Text.value) == false) {
						OkayWindow window = OkayWindow.Instantiate ("This name already exists.\r\nPlease choose a different name.", "My Folders");
						window.onSubmit = delegate(bool isCancel) {
								OnClickRename ();
						
						};
				} else {
						// A bucket not yet in the library, such as a new empty palette, is named
						// and added here. An existing bucket goes through renamePalette instead.
						if (BucketLibrary.Instance.getPalette (mBucket.BucketName) == null) {
								mBucket.BucketName = uiInput_Text.value;
								BucketLibrary.Instance.addPalette (mBucket);
						} else {
								BucketLibrary.Instance.renamePalette (mBucket, uiInput_Text.value);
						}
						uiInput_Text.isSelected = false;
						KeyboardShortCutManager.onKey -= this.OnKey;
				}
		}
		
		private void OnCurrentBucketChanged ()
		{
				// The lookup is lazy for the same reason as in Text.
				if (buttonColor == null) {
						getChildComponents ();
				}
				if (BucketLibrary.Instance.CurrentPalette == mBucket && mBucket != null) {
						buttonColor.SetState (SBButtonColor.State.Pressed, false);
                        
				} else {
						buttonColor.SetState (SBButtonColor.State.Normal, false);
				}
	
		}
	
		private void getChildComponents ()
		{
				buttonColor = GetComponent<SBButtonColor> ();
				textLabel = transform.Find ("Label").GetComponent<UILabel> ();
				uiInput_Text = textLabel.GetComponent<UIInput> ();
		}
		
		private void HandleCurrentPaletteChanged ()
		{
				// Re-evaluates button visibility and color when another palette becomes current.
				OnHover (false);
		}
	
		private void OnDestroy ()
		{
				BucketLibrary.Instance.onCurrentPaletteChanged -= HandleCurrentPaletteChanged;
		}

		// Use this for initialization
		private void Start ()
		{
				getChildComponents ();
				EventDelegate.Add (uiInput_Text.onDeselected, OnOnDeselectRename);
				EventDelegate.Add (uiInput_Text.onSubmit, OnSubmitRename);
			
				EventDelegate.Add (RenameGo.GetComponent<UIButton> ().onClick, OnClickRename);
				EventDelegate.Add (DeleteGo.GetComponent<UIButton> ().onClick, OnClickDelete);
				EventDelegate.Add (ExportGo.GetComponent<UIButton> ().onClick, OnClickExport);
			
				// The buttons forward their own hover here, so moving from the item onto a button
				// keeps the controls shown.
				RenameGo.GetComponent<UIEventListener> ().onHover += (obj, isOver) => {
						OnHover (isOver);
				};
				DeleteGo.GetComponent<UIEventListener> ().onHover += (obj, isOver) => {
						OnHover (isOver);
				};
				ExportGo.GetComponent<UIEventListener> ().onHover += (obj, isOver) => {
						OnHover (isOver);
				};
			
				BucketLibrary.Instance.onCurrentPaletteChanged += HandleCurrentPaletteChanged;
		}
}
