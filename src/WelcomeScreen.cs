/*
 * Builds the start-up welcome window as a single instance under the overlay panel. It shows the
 * app version and up to four of the most recently opened models, each with a thumbnail read from
 * the model file and a short info line. Clicking a recent model opens it. Other buttons start an
 * empty model, open or import files through whichever menu handler exists, start the tutorial, or
 * open help and web pages, and several of them close the window. Current tracks the open instance
 * and is cleared in OnDestroy, so Instantiate refuses to create a second window.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ionic.Zip;
using LitJson;

public class WelcomeScreen : MonoBehaviour
{
	public static WelcomeScreen Current;
	
	public SBButton m_Button_Close;
	
	public SBButton m_Button_Help;
	public SBButton m_Button_Gallery;
	public SBButton m_Button_UserForum;
	
	public UILabel m_VersionLabel;
	public UISprite m_checkBoxSprite;
	public UIEventListener m_checkBoxEventListener;
	
	public SBButton m_Button_New;
	public SBButton m_Button_Open;
	public SBButton m_Button_Import;
	
	
	public List<UITexture> m_Texutre_RecentCreation;
	public List<UILabel> m_UILabel_RecentCreationFileName;
	public List<UILabel> m_UILabel_RecentCreationInfo;
	public List<GameObject> m_GameObject_RecentCreationNoPreview;
	public List<GameObject> m_GameObject_RecentCreationHover;
	public List<UIEventListener> m_EventListener_RecentCreation;
	public UIButton m_Button_StartTutorial;
	public UIButton m_Button_CreateNew;
	
	/// <summary>
	/// Returns null without creating anything while a window is already open. Otherwise it loads
	/// the prefab, parents it to the overlay panel with unit scale and zero position, and limits
	/// dragging to the panel of the first UIRoot.
	/// </summary>
	public static WelcomeScreen Instantiate ()
	{
		if ( Current != null ) {
			return null;
		}
		
		GameObject go = Instantiate( ( GameObject )Resources.Load( "UI Elements/WelcomeScreen" ) ) as GameObject;
		go.transform.SetParent( GameObject.Find( "PanelForOverlay" ).transform );
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		UIDragObject dragComp = go.transform.GetComponent<UIDragObject>();
		dragComp.restrictWithinPanel = true;
		dragComp.contentRect = go.GetComponent<UIWidget>();
		dragComp.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
		
		Current = go.GetComponent<WelcomeScreen>();
		return Current;
	}
	
	void initComponents ()
	{
		VersionInfoForClient versionInfo = LocalRepository.Instance.getVersionInfo();
		string versionString = "v" + ( versionInfo != null ? versionInfo.version.ToStringForDisplay() : "null" );
		m_VersionLabel.text = versionString;
		
		RecentlyOpenedModels recentlyOpenedModels = Preferences.Instance.RecentlyOpenedModels;
		int count = recentlyOpenedModels.RecentlyOpenedModelPathList.Count;
		// At most four models are shown, which is the number of UI slots.
		int showCount = Mathf.Min(4, recentlyOpenedModels.RecentlyOpenedModelPathList.Count);
		
		int countOfShow = 0;
		List<string> invalidModels = new List<string>();
		for ( int i = 0 ; i < count ; i++ ) {
			// The list is walked from its end so the newest entries come first. For example, with
			// 6 paths the loop reads indices 5, 4, 3 and 2 and then stops because four slots are
			// filled.
			int idx = recentlyOpenedModels.RecentlyOpenedModelPathList.Count - 1 - i;
			string modelPath = recentlyOpenedModels.RecentlyOpenedModelPathList[idx];
			try {
				string fileName;
				// Keeps only the text after the last directory separator, so ".../name.io" shows
				// "name.io"; a path with no separator is shown whole.
				if (modelPath.Contains(string.Empty + Path.DirectorySeparatorChar))
					fileName = modelPath.Substring(modelPath.LastIndexOf( Path.DirectorySeparatorChar ) + 1);
				else
					fileName = modelPath;
				
				// The slot is chosen by countOfShow, not i, so an entry that fails does not leave
				// a gap in the slots.
				UITexture tempTexutre = m_Texutre_RecentCreation[countOfShow];
				Texture thumbnailData = GetThumbnailFromModelFile ( modelPath, tempTexutre.width );
				if ( thumbnailData != null ) {
					tempTexutre.mainTexture = thumbnailData;
					tempTexutre.color = Color.white;
				} else {
					m_GameObject_RecentCreationNoPreview[countOfShow].SetActive( true );
				}
				
				m_UILabel_RecentCreationFileName[countOfShow].text = fileName;
				m_UILabel_RecentCreationInfo[countOfShow].text = GetInfo( modelPath );
				
				UIEventListener tempEvent = m_EventListener_RecentCreation[countOfShow];
				
				if(tempEvent != null) {
					tempEvent.onClick += delegate(GameObject obj) {
						// modelPath is declared inside the loop body, so each click handler
						// captures its own path.
						OnClickRecentCreation( modelPath );
					};
					GameObject hoverItem = m_GameObject_RecentCreationHover[countOfShow];
					tempEvent.onHover += delegate(GameObject obj, bool value) {
						hoverItem.SetActive ( value );
					};
				}
				
				countOfShow ++;
			} catch {
				invalidModels.Add(modelPath);
				continue;
			}
			
			
			// showCount ends the loop early; when there are fewer than four paths, the loop ends
			// by running out of the list instead.
			if(countOfShow == showCount) break;
		}
		// Invalid paths are dropped from the recent list only after the loop has finished reading
		// it.
		foreach(string invalidModelPath in invalidModels) {
			recentlyOpenedModels.RemoveModel(invalidModelPath);
		}
		
		// Each unused slot gets an empty name, a hidden info label and a disabled listener.
		for ( int i = countOfShow ; i < 4 ; i++ ) {
			m_UILabel_RecentCreationFileName[i].text = string.Empty;
			m_UILabel_RecentCreationInfo[i].gameObject.SetActive( false );
			(m_EventListener_RecentCreation[i] as UIEventListener).enabled = false;
		}
		
		UpdateCheckBoxShowOnStart();
	}
	
	void initEventListener () 
	{
		EventDelegate.Add(m_Button_CreateNew.onClick, this.OnClickStartNewBuild);
		EventDelegate.Add(m_Button_Close.onClick, this.OnClickClose);
		
		EventDelegate.Add(m_Button_StartTutorial.onClick, this.OnClickTutorial);
		
		// The buttons below are wired only when one of the two menu handlers exists; create-new,
		// close and tutorial work without either.
		if(MenuHandler.Current == null && Ins_MenuHandler.Current == null) return;
		EventDelegate.Add(m_Button_New.onClick, this.OnClickStartNewBuild);
		EventDelegate.Add(m_Button_Open.onClick, this.OnClickOpenFile);
		EventDelegate.Add(m_Button_Import.onClick, this.OnClickImportLDDLDraw);
		
		EventDelegate.Add(m_Button_Help.onClick, this.OnClickStudioHelp);
		EventDelegate.Add(m_Button_Gallery.onClick, this.OnClickGallery);
		EventDelegate.Add(m_Button_UserForum.onClick, this.OnClickUserForum);
		
		m_checkBoxEventListener.onClick += delegate(GameObject obj) {
			// Flips the stored preference, then redraws the checkbox sprite from the new value.
			bool lastValue = Preferences.Instance.BelleMexConfig.ShowWelcomeScreenOnStart;
			Preferences.Instance.BelleMexConfig.ShowWelcomeScreenOnStart = !lastValue;
			UpdateCheckBoxShowOnStart();
		};
	}
	
	void Start ()
	{
		initComponents();
		initEventListener();
	}
	
	public void OnClickClose ()
	{
		// Closing when there is no tab bar or no open file creates an empty model first, so a
		// model exists after the window is gone.
		if ( Tabbar.Current == null || TabbarManager.Instance.OpenedLDrawFileList.Count == 0 ) {
			BelleMex.Instance.newEmptyModel ();
		}
		Destroy( gameObject );
	}
	
	void OnClickStartNewBuild ()
	{
		BelleMex.Instance.newEmptyModel ();
		
		Destroy( gameObject );
	}
	
	void OnClickStartNewBuildWithContest () 
	{
		if(!Preferences.Instance.ContestConfig.DontShowADPDialog) {
			ADPWindow.Instantiate();
		} else {
			MenuHandler.Current.handleADP();			
		}
		Destroy( gameObject );
	}
	
	void OnClickOpenFile ()
	{
		if(MenuHandler.Current != null) {
			// The window is destroyed in the callback passed to the menu handler rather than right
			// away, so it stays open until that handler calls back.
			MenuHandler.Current.handleMenuSelection ("Open IO File", delegate() {
				Destroy ( gameObject );
			}, true);
		} else if(Ins_MenuHandler.Current != null) {
			Ins_MenuHandler.Current.handleMenuSelection ("Open IO File", delegate() {
				Destroy ( gameObject );
			}, true);
		}
	}
	
	void OnClickImportLDDLDraw ()
	{
		if(MenuHandler.Current != null) {
			MenuHandler.Current.handleMenuSelection ("Open File", delegate() {
				Destroy ( gameObject );
			}, true);
		} else if(Ins_MenuHandler.Current != null) {
			Ins_MenuHandler.Current.handleMenuSelection ("Open File", delegate() {
				Destroy ( gameObject );
			}, true);
		}
	}
	
	void OnClickRecentCreation ( string filePath )
	{
		BelleMexWrapper.Instance.openModelByPath( filePath, false );
		Destroy( gameObject );
	}
	
	/// <summary>
	/// Returns null when the file gives no thumbnail bytes. Otherwise it returns a square texture
	/// the width of the slot, which LoadImage resizes to the decoded image.
	/// </summary>
	Texture GetThumbnailFromModelFile ( string path, int size )
	{
		byte[] bytes = LDrawFile.ThumbnailBytesByPath( path );
		if ( bytes == null ) {
			return null; 
		}
		
		Texture2D targetTexture = new Texture2D( size , size );
		targetTexture.LoadImage( bytes );
		return targetTexture;
	}
	
	/// <summary>
	/// The info line is chosen by file extension: .io files read a part count from a ".info" entry
	/// inside the zip, LDraw and LDD extensions get fixed labels, and any other path gets an empty
	/// string.
	/// </summary>
	string GetInfo ( string modelPath )
	{
		string info = string.Empty;
		if( modelPath.EndsWith( ".io" ) ) {
			using ( MemoryStream ms = new MemoryStream() ) {
				ZipFile zip = new ZipFile( modelPath );
				// Read failures are swallowed here, and whatever was extracted, possibly nothing,
				// is passed on to the JSON step.
				try {
					zip.Password = "<zip-password>";
					foreach ( ZipEntry e in zip ) {
						if ( e.FileName.Equals( ".info" ) ) {
							e.Extract( ms );
						}
					}
					zip.Dispose();
				} catch {
					/* Do nothing */
				}
				
				string str = Encoding.UTF8.GetString( ms.ToArray() );
				// A missing or unparsable total_parts gives the old-file label; a total_parts of
				// 120 gives "120 Parts".
				try {
					JsonData jsonData = JsonMapper.ToObject( str );
					info = jsonData["total_parts"].ToString() + " Parts";
				} catch (System.Exception ) {
					Debug.Log("Old .io file (total_parts not given)");
					info = "Old .io file";
				}
			}
		} else if ( modelPath.EndsWith( ".ldr" ) || modelPath.EndsWith( ".mpd" ) ) {
			info = "LDraw file";
		} else if ( modelPath.EndsWith( ".lxf" ) ) {
			info = "LDD file";
		}
		return info;
	}
	
	void OnClickTutorial ()
	{
		TutorialManager.Instance.StartTutorial();
	}
	
	void OnClickStudioHelp ()
	{
		string url =  "file://" + StudioPathInfoManager.ManualDirectory  + "introduction.html";
		// On the macOS editor and player, spaces in the manual path are escaped as %20 before the
		// URL is opened.
		if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
				url = url.Replace(" ", "%20");
		Application.OpenURL ( url );
	}
	
	void OnClickGallery ()
	{
			Application.OpenURL ( "http://studio.example/v2/build/gallery.page" );
	}
	
	void OnClickUserForum ()
	{
		Application.OpenURL ( "http://forum.example/" );
	}
	
	void UpdateCheckBoxShowOnStart ()
	{
		if ( Preferences.Instance.BelleMexConfig.ShowWelcomeScreenOnStart ) {
			m_checkBoxSprite.spriteName = "checkbox-checked";
		} else {
			m_checkBoxSprite.spriteName = "checkbox-unchecked";
		}
	}
	
	void OnDestroy ()
	{
		WelcomeScreen.Current = null;
	}
}
