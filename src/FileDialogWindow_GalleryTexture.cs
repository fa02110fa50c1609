/*
 * One entry of a file dialog's gallery, showing a thumbnail, a name label and a selection cursor
 * found among its children. Clicks, double clicks and the popup's Rename and Delete choices go to
 * public delegates for the owning dialog to handle. A file or folder is renamed inline through the
 * label's UIInput, and the change is applied straight to disk with File.Move or Directory.Move.
 * Each accessor calls getChildComponents first, so a caller can set properties before Start runs.
 */
using UnityEngine;
using System.IO;

public class FileDialogWindow_GalleryTexture : MonoBehaviour
{
	public delegate void GalleryTextureDelegate(FileDialogWindow_GalleryTexture texture);
	public delegate void StringStringDelegate(string str, string str1);
	
	public GalleryTextureDelegate	onClick;
	public GalleryTextureDelegate	onDoubleClick;
	public GalleryTextureDelegate	onSelectRename;
	public GalleryTextureDelegate	onSelectRemove;
	
	private UITexture		mUITexture;
	private UILabel			mUILabel;
	private UISprite		mSelectionSprite;
	private UIInput			uiInput;
	
	private string mName;
	private string mPath;
	private bool mIsSelected;
	private bool mIsFolder;
	private bool mIsNeedInitialized = true;
	
	/* properties */
	public bool IsFolder
	{
		get { return mIsFolder; }
		set { mIsFolder = value; }
	}
	public string Text
	{
		get
		{
			if(mIsNeedInitialized)
			{
				getChildComponents();
			}
			return mUILabel.text;
		}
		set
		{
			if(mIsNeedInitialized)
			{
				getChildComponents();
			}
			
			// Long names are shortened for display only: a 50-character name shows as its first 43
			// characters plus "...", 46 characters in all, while mName keeps the full value.
			if(value.Length > 45)
			{
				mUILabel.text = value.Substring(0, 43) + "...";
			}
			else
			{
				mUILabel.text = value;
			}
			
			/* 2014.08.18 수정
			 * mName 은 실제 파일의 이름을 가리켜야 하므로 mName 값과 Lable의 text 값을 구분하였음
			 */
			mName = value;
		}
	}
	public Texture Texture
	{
		get
		{
			if(mIsNeedInitialized)
			{
				getChildComponents();
			}
			return mUITexture.mainTexture;
		}
		set
		{
			if(mIsNeedInitialized)
			{
				getChildComponents();
			}
			
			mUITexture.mainTexture = value;
		}
	}
	public string Path
	{
		get
		{
			if(mIsNeedInitialized)
			{
				getChildComponents();
			}
			return mPath;
		}
		set
		{
			if(mIsNeedInitialized)
			{
				getChildComponents();
			}
			mPath = value;
		}
	}
	public bool IsSelected
	{
		get
		{
			if(mIsNeedInitialized)
			{
				getChildComponents();
			}
			
			return mIsSelected;
		}
		set
		{
			if(mIsNeedInitialized)
			{
				getChildComponents();
			}
			
			mIsSelected = value;
			// Selection also turns the input collider on or off, so only the selected entry can be
			// clicked into for renaming.
			updateSelectionState();
		}
	}
	
	/* methods */
	public void startRename()
	{
		Debug.Log("startRename");
		
		uiInput.isSelected = true;
		if (mIsFolder == false)
		{
			uiInput.value = mName;
		}
		// in case of directory , don't remove the extension.
		else
		{
			uiInput.value = mName;
		}
		
		// change event handler
		EventDelegate.Add(uiInput.onDeselected, OnDeselectedInputText);
	}
	private void cancelRename()
	{
		Debug.Log("cancelRename");
		
		EventDelegate.Remove(uiInput.onDeselected, OnDeselectedInputText);
		
		uiInput.value		= mName;
		uiInput.isSelected	= false;
		
		offDesc();
	}
	private void submitRename()
	{
		Debug.Log("submitRename");
		
		EventDelegate.Remove(uiInput.onDeselected, OnDeselectedInputText);
		
		string	newName	= uiInput.value;
		
		if(changeName(newName))
		{
			uiInput.isSelected	= false;
			offDesc();
		}
	}
	private bool changeName(string strNewName)
	{
		// The lowered copy is used only for comparison, and strNewName keeps the user's casing for
		// the path on disk.
		string	newName	= strNewName.ToLower();
		
		// The ".ldr" appended here applies to both the comparison with mName and newPath.
		if(mIsFolder == false && (newName.EndsWith(".ldr") == false && newName.EndsWith("mpd") == false))
		{
			// A file name without a known ending gets one, so "castle" is saved as "castle.ldr".
			newName += ".ldr";
			strNewName += ".ldr";
		}
		
		int lastDashIndex = mPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
		string newPath;
		if( lastDashIndex >= 0)
		{
			// Keeps mPath's directory and swaps only the last segment, so a path with no separator
			// cannot be renamed.
			newPath = mPath.Substring(0, lastDashIndex + 1) + strNewName;
		}
		else
		{
			Debug.Log("Invalid path: " + mPath);
			return false;
		}
		
		
		// A change of case alone counts as no change, so nothing is moved and true is returned.
		if(newName.ToLower().Equals(mName.ToLower()) == false)
		{
			/*
			 * 같은 이름이 이미 있는지 체크. 있으면 이름 변경을 취소함
			 */
			if(IsFolder == true)
			{
				if(Directory.Exists(newPath))
				{
					// Returning false leaves the input selected and open, and the dialog's submit
					// restarts the rename.
					showNameDuplicationMessageDialog(strNewName);
					return false;
				}
			}
			else
			{
				if(File.Exists(newPath))
				{
					showNameDuplicationMessageDialog(strNewName);
					return false;
				}
			}
			
			if(IsFolder == true)
			{
				Directory.Move(mPath, newPath);
			}
			else
			{
				File.Move(mPath, newPath);
			}
			
			// Updated only after the move, so a failed move leaves the entry pointing at the old
			// file.
			mName = strNewName;
			mPath = newPath;
		}
		
		return true;
	}
	private void showNameDuplicationMessageDialog(string strRename)
	{
		NameDuplicationMessageDialog nameDupli = NameDuplicationMessageDialog.Instantiate();
		nameDupli.Text = "This name is duplication. Please, try rename.";
		nameDupli.Rename = strRename;
		nameDupli.onSubmit += (string name) =>
		{
			startRename();
		};
	}
	private void updateSelectionState()
	{
		if(mIsNeedInitialized)
		{
			getChildComponents();
		}
		
		if(mIsSelected)
		{
			mSelectionSprite.gameObject.SetActive(true);
			uiInput.GetComponent<Collider>().enabled = true;
		}
		else
		{
			mSelectionSprite.gameObject.SetActive(false);
			uiInput.GetComponent<Collider>().enabled = false;
		}
	}
	public void handleKey(KeyCode keyCode)
	{
		// Starts a rename with Return on macOS and with F2 elsewhere, and does nothing if editing
		// is already under way. Escape always cancels.
		if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			if (keyCode == KeyCode.Return)
			{
				if(!uiInput.isSelected)
				{
					startRename();
				}
			}
			else if (keyCode == KeyCode.Escape)
			{
				cancelRename();
			}
		}
		else
		{
			if (keyCode == KeyCode.F2)
			{
				if(!uiInput.isSelected)
				{
					startRename();
				}
			}
			else if (keyCode == KeyCode.Escape)
			{
				cancelRename();
			}
		}
	}
	
	/* events */
	private void OnClick()
	{
		if(onClick != null)
		{
			onClick(this);
		}
	}
	private void OnDoubleClick()
	{
		if(onDoubleClick != null)
		{
			onDoubleClick(this);
		}
	}
	private void OnSelectMenuItemFromPopUp(SBMenuItem menuItem)
	{
		// Matches on OriginalText, so the menu entries must be named exactly "Rename" and
		// "Delete".
		if(menuItem.OriginalText.Equals("Rename"))
		{
			if(onSelectRename != null)
			{
				onSelectRename(this);
			}
		}
		else if(menuItem.OriginalText.Equals("Delete"))
		{
			if(onSelectRemove != null)
			{
				onSelectRemove(this);
			}
		}
	}
	private void OnDeselectedInputText()
	{
		Debug.Log("OnDeselectedInputText");
		offDesc();
		
		// if hitting EnterKey or not changing the text, don't try to rename.
		if(!mName.Equals(uiInput.value))
		{
			submitRename();
		}
		
		
	}
	private void OnSelectedInputText()
	{
		Debug.Log("OnSelectedInputText");
		onDesc();
	}
	private void OnSubmitInputText()
	{
		Debug.Log("OnSubmitInputText");
		submitRename();
	}
	
	private void changeDescAndDescBackgroundDepth(int descDepth, int descBgDepth, bool onOff)
	{
		Transform desc					= transform.Find("Desc");
		UILabel label						= desc.GetComponent<UILabel>();
		UISprite background		= desc.Find("Background").GetComponent<UISprite>();
		
		// While editing, the label and its background are drawn one step higher (5 and 4 rather
		// than 4 and 3), and the background and border are shown.
		label.depth					= descDepth;
		background.depth		= descBgDepth;
		background.gameObject.SetActive(onOff);
		
		desc.Find("Border").gameObject.SetActive(onOff);
	}
	public void onDesc()
	{
		changeDescAndDescBackgroundDepth(5, 4, true);
		
		if(!mIsFolder)
		{
			uiInput.selectAllTextOnFocus = false;
			uiInput.selectionStart = 0;
			// For files only the part before the last dot is selected, so in "tower.ldr" only
			// "tower" is highlighted and typing keeps the extension.
			uiInput.selectionEnd = mName.LastIndexOf('.');
		}
		
	}
	public void offDesc()
	{
		changeDescAndDescBackgroundDepth(4, 3, false);
	}
	
	/* initialize */
	private void initEventHandler()
	{
		// Subscribes to the popup and input events, so it needs uiInput already found and must run
		// after getChildComponents.
		GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItemFromPopUp;
		
		// change event handler
		EventDelegate.Add(uiInput.onSubmit, OnSubmitInputText);
		EventDelegate.Add(uiInput.onSelected, OnSelectedInputText);
		EventDelegate.Add(uiInput.onDeselected, OnDeselectedInputText);
	}
	private void getChildComponents()
	{
		if (mIsNeedInitialized == false)
		{
			return;
		}
		
		// Expects children named "Texture", "Desc" and "Cursor", and a UIInput on the Desc label.
		mUITexture		= transform.Find("Texture").GetComponent<UITexture>();
		mUILabel			= transform.Find("Desc").GetComponent<UILabel>();
		mSelectionSprite	= transform.Find("Cursor").GetComponent<UISprite>();
		uiInput				= mUILabel.GetComponent<UIInput>();
	}
	
	
	void OnDestroy()
	{
		/* 페이지 변경시 각 아이템에 등록되어 있던 onClick, onDoubleClick 이벤트를 해제함 */
		this.onClick = null;
		// Clearing the delegates drops the owner's handlers when the entry is destroyed.
		this.onDoubleClick = null;
	}
	
	/* unity events */
	void Start()
	{
		// The lookup has to come first, because initEventHandler uses uiInput.
		getChildComponents();
		initEventHandler();
	}
}
