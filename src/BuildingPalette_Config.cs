/*
 * Runs a floating window that lists the user's palettes and offers a menu for adding new ones. The
 * static Instantiate creates the window under PanelForOverlay. Start then hooks up the close
 * button, the add menu and BucketLibrary's change event, and fills the list. updateFolderList
 * rebuilds one BuildingPalette_FolderItem per listed palette. The add menu can start an unnamed
 * empty palette, import a wanted-list XML into a new palette, or hand off to the LEGO set import.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingPalette_Config : MonoBehaviour
{

		public UIFlow flowlayout;
		public SBPopupListRoot m_popupListRoot;

		public UIScrollView m_scrollView;

		private GameObject paletteItemPrefFab;

		/// <summary>
		/// This parameterless factory hides Object.Instantiate, and the inner call still resolves
		/// to Object.Instantiate. The title bar drags the window, which is kept inside the panel of
		/// the first UIRoot.
		/// </summary>
		public static BuildingPalette_Config Instantiate ()
		{
				
				GameObject go = (GameObject)Instantiate (Resources.Load ("PreferencesWindowForBuildingPalette"));
				
				go.transform.SetParent (GameObject.Find ("PanelForOverlay").transform);
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				UIDragObject dragPanel = go.transform.Find ("Title").GetComponent<UIDragObject> ();
				dragPanel.restrictWithinPanel = true;
				dragPanel.contentRect = go.GetComponent<UIWidget> ();
				dragPanel.panelRegion = UIRoot.list [0].GetComponent<UIPanel> ();
				return go.GetComponent<BuildingPalette_Config> ();
		}

		private void OnClickNewEmptyPalette ()
		{
				// The new bucket is not added to BucketLibrary here. The folder item's rename
				// handler adds it once a name is confirmed, because getPalette then finds no
				// palette under its name.
				Bucket newBucket = new Bucket ();
				string newBucketName = "Custom Palette";
				int i = 1;
				
				while (BucketLibrary.Instance.isNewPaletteName (newBucketName) == false) { //ensure it is a unique name
						// Tries Custom Palette, then Custom Palette 1, Custom Palette 2 and so on
						// until a name is free.
						newBucketName = "Custom Palette " + (i++);
				}
				
				newBucket.IsLoaded = true;
				newBucket.BucketName = newBucketName;
				newBucket.IsCategory = false;
				newBucket.IsHavingColoredBricks = true;
				newBucket.IsLoaded = true;
				
				instantiateFolderItem (newBucket).OnClickRename ();
				flowlayout.Reposition ();
		}

		private void OnClickImportingWantedListXml (bool withQuantity = false)
		{
				FileBrowserHelper.OpenDialog ("Import a wanted list", new string[]{ "xml" }, "Import", delegate(string filePath) {
						string xmlContents = System.IO.File.ReadAllText (filePath);
						Dictionary<LDrawPart, int> partQuantities = PriviNexManager.ParseWantedListXMLString (xmlContents);
						// A null or empty parse result is treated as invalid XML, and no palette
						// is made.
						if (partQuantities == null || partQuantities.Count == 0) {
								OkayWindow.Instantiate ("Invalid xml. \nPlease check the contents", "Error", true, null);
								return;
						}
            
						Bucket newBucket = new Bucket ();
						string folderName = System.IO.Path.GetFileNameWithoutExtension (filePath);
						int i = 1;
						
						while (BucketLibrary.Instance.isNewPaletteName (folderName) == false) { //ensure it is a unique name
								// Suffixes accumulate: a taken name "list" becomes list1, then
								// list12, then list123.
								folderName +=  (i++);
						}
						
						newBucket.IsLoaded = true;
						newBucket.BucketName = folderName;
						newBucket.IsCategory = false;
						newBucket.IsHavingColoredBricks = true;
						newBucket.IsUsingBrickCounting = withQuantity;
						
						foreach (LDrawPart part in partQuantities.Keys) {
								PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw (part.PartName);
								// Parts with no mapping info are left out of the palette.
								if (info == null) {
										continue;
								}
								
								BucketItem item = new BucketItem ();
								item.ColorCode = part.ColorCode;
								item.ModelFileName = part.PartName;
								item.Description = info.description;
								item.ModelName = info.blItemNo;
								// Without quantities, qty keeps its default value.
								if (withQuantity) {
										item.qty = partQuantities [part];
								}
								newBucket.addItem (item,false,true);
						}
						newBucket.UpdateCache ();
						BucketLibrary.Instance.addPalette (newBucket);
				});
		}

	


		private void handleAddingMethodSelected (SBMenuItem item)
		{
				// Matching on OriginalText is exact, so menu labels must equal these strings
				// character for character, trailing space included.
				if (item.OriginalText.Equals ("Create an empty palette")) {
						OnClickNewEmptyPalette ();
				} else if (item.OriginalText.Equals ("Import a store inventory")) {

				} else if (item.OriginalText.Equals ("Import a wanted list xml w/o quantity")) {
						OnClickImportingWantedListXml (false);
				} else if (item.OriginalText.Equals ("Import a wanted list xml w/ quantity")) {
						OnClickImportingWantedListXml (true);
				} else if (item.OriginalText.Equals ("Import an official LEGO set ")) {
						// The flag is cleared before HandleImportLegoSet runs, and then this
						// window closes.
						Preferences.Instance.BelleMexConfig.IsImportLegoSetToScene = false;
						MenuHandler.Current.HandleImportLegoSet (null);
						Destroy (gameObject);
                
				}
		}


		private void initEventHandler ()
		{
				EventDelegate.Add (transform.Find ("Title").Find ("CloseButton").GetComponent<UIButton> ().onClick, OnHandleClose);
				m_popupListRoot.onSelectMenuItem = this.handleAddingMethodSelected;
				BucketLibrary.Instance.onBucketLibraryChanged += updateFolderList;
		}

		private BuildingPalette_FolderItem instantiateFolderItem (Bucket bucket)
		{
				
				if (paletteItemPrefFab == null) {
						paletteItemPrefFab = Resources.Load ("BuildingPalette_PaletteItem") as GameObject;
				}
				GameObject go = (GameObject)Instantiate (paletteItemPrefFab);
				go.transform.Find ("Label").GetComponent<UILabel> ().text = bucket.BucketName;
				go.name = bucket.BucketName;
				go.transform.SetParent (flowlayout.transform);
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				
				
				BuildingPalette_FolderItem item = go.GetComponent<BuildingPalette_FolderItem> ();
				item.Bucket = bucket;
				return item;
		}
		
		private void updateFolderList ()
		{
				// Children are destroyed immediately so Reposition lays out only the new items.
				List<Transform> children = flowlayout.GetChildList ();
				foreach (Transform tran in children) {
						DestroyImmediate (tran.gameObject);
				}
				
				foreach (Bucket bucket in BucketLibrary.Instance.Palettes) {
						// Recent, NewParts, CustomParts and contest palettes are not listed.
						if (bucket == BucketLibrary.Instance.Recent
						    || bucket == BucketLibrary.Instance.NewParts
						    || bucket == BucketLibrary.Instance.CustomParts) {
						} else {
								if(bucket.IsAContestPalette == false){
										instantiateFolderItem(bucket);
								}
						}
				}
				flowlayout.Reposition ();
				m_scrollView.ResetPosition ();
				
		}

		private void OnDestroy ()
		{
				// BucketLibrary.Instance outlives this window, so the handler is removed to stop
				// it rebuilding a destroyed list.
				BucketLibrary.Instance.onBucketLibraryChanged -= updateFolderList;
				
		}
		
		public void OnHandleClose ()
		{
				Destroy (gameObject);
		}


		// Use this for initialization
		private void Start ()
		{
				initEventHandler ();
				updateFolderList ();
		}
		
}
