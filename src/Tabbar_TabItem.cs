/*
 * Drives one tab in the tab bar for a loaded LDraw file. The label shows the file name, a trailing
 * "*" while modified and a plug icon for collaborated models, and the tab widget is resized to fit
 * it. Label refreshes are deferred through a flag to Update. Closing may prompt to save, then
 * unsubscribes from the file, destroys the tab and raises onClose. While the file stays modified
 * and auto recovery is on, Update starts a background thread every 180 seconds to write a recovery
 * copy.
 */
using UnityEngine;
using System.IO;
using System.Threading;
using System;

public class Tabbar_TabItem : MonoBehaviour
{
	LDrawFile loadedFile;

	public delegate void LDrawFileDelegate(LDrawFile file);
	public LDrawFileDelegate onClose;
	public LDrawFileDelegate onClick;
	public LDrawFileDelegate onUpdateLabel;
	
	UILabel label;
	UISprite icon;

	bool mIsCollaboratedModel;
	
	bool isNeedUpdateLabel;

	const int AutoSavingTimeOut = 180; // seconds
	bool mIsNeedAutoSave;
	/// <summary>
	/// The setter acts only on a change, and stamps the time when it turns true, so the 180-second
	/// timer counts from the first unsaved change rather than the latest one.
	/// </summary>
	bool IsNeedAutoSave
	{
		get
		{
			return mIsNeedAutoSave;
		}
		set
		{
			if(mIsNeedAutoSave == value)
				return;

			mIsNeedAutoSave = value;
			if(mIsNeedAutoSave == true)
			{
				lastlySavedTime = DateTime.Now;
			}
		}
	}
	DateTime lastlySavedTime;
	string lastlySavedFilePath;

	bool PrevModificationState { get; set;}
	
	/// <summary>
	/// Setting the same file again is a no-op; a new file is labelled at once and subscribed to
	/// modification and active-model events, which OnClickCloseCommit removes.
	/// </summary>
	public LDrawFile ActiveFile
	{
		get
		{
			return loadedFile;
		}
		set
		{
			if (loadedFile == value) return;
			
			loadedFile = value;
			updateLabel();

			loadedFile.onModified += HandleFileModified;
			loadedFile.onActiveModelChanged += OnUpdateLabel;
		}
	}

	/// <summary>
	/// The label is marked dirty only when the modified state differs from the one last drawn, so
	/// repeated edits do not redraw it.
	/// </summary>
	void HandleFileModified ()
	{
		if (PrevModificationState != loadedFile.IsModified)
		{
			isNeedUpdateLabel = true;
		}

		IsNeedAutoSave = loadedFile.IsModified;
	}

	void OnUpdateLabel ()
	{
		isNeedUpdateLabel = true;
	}
	
	void OnUpdateLabel2 (LDrawModel prevModel)
	{
		isNeedUpdateLabel = true;
	}

	/// <summary>
	/// Shows the plug icon and moves the label's left anchor to 22 px (16 px without the icon),
	/// then subscribes to connection changes so the icon follows the connection state.
	/// </summary>
	public bool IsCollaboratedModel
	{
		get
		{
			return mIsCollaboratedModel;
		}
		set
		{
			if (mIsCollaboratedModel != value)
			{
				mIsCollaboratedModel = value;

				if (icon == null)
				{
					getComponents();
				}

				if (mIsCollaboratedModel)
				{
					icon.gameObject.SetActive(true);
					icon.spriteName = "plug-active@2x";
					label.GetComponent<UIWidget>().leftAnchor.absolute = 22;
					CollaborationManager.current.onConnectionStateChanged += OnConnectionStateChanged;
				}
				else
				{
					icon.gameObject.SetActive(false);
					label.GetComponent<UIWidget>().leftAnchor.absolute = 16;
				}

				updateLabel();
			}
		}
	}

	void OnConnectionStateChanged()
	{
		if (CollaborationManager.current.isConnected)
		{
			icon.spriteName = "plug-active@2x";
		}
		else
		{
			icon.spriteName = "plug-inactive@2x";
		}
	}
	
	/// <summary>
	/// Builds the text from the part of the path after the last separator, so "/a/b/car.io" becomes
	/// "car.io", or "car.io*" while modified.
	/// </summary>
	void updateLabel()
	{
		if (label == null) { getComponents(); }
		
		string text;
		if (loadedFile.FilePath == null)
		{
			text = "Untitled Model";
		}
		else
		{
			// ファイル名のみを抜粋
			if (loadedFile.FilePath.Contains("" + Path.DirectorySeparatorChar))
			{
				text = loadedFile.FilePath.Substring(loadedFile.FilePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
			}
			else
			{
				text = loadedFile.FilePath;
			}
		}

		if (IsCollaboratedModel)
		{
			label.leftAnchor.absolute = 22;
		}
		else
		{
			label.leftAnchor.absolute = 16;
		}
		
		if (loadedFile.IsModified)
		{
			text += "*";
		}
		PrevModificationState = loadedFile.IsModified;
		
		label.text = text;
		label.rightAnchor.absolute = -label.width;
		label.overflowMethod = UILabel.Overflow.ShrinkContent;
		label.ProcessText();
		label.UpdateAnchors();
		// When ShrinkContent has reduced the font, the right anchor is widened 5 px at a time, for
		// at most 100 tries, until the text fits at the default size.
		for (int i = 0; i < 100; i++)
		{
			if (label.finalFontSize == label.defaultFontSize)
			{
				break;
			}
			else
			{
				label.rightAnchor.absolute += 5;
				label.overflowMethod = UILabel.Overflow.ShrinkContent;
				label.ProcessText();
				label.UpdateAnchors();
			}
		}
		
		// Tab width is label width plus left inset plus 30 px, rounded up to even; for example 97
		// + 16 + 30 = 143 becomes 144.
		int labelWidth = label.width + label.leftAnchor.absolute + 30;
		if (labelWidth % 2 == 1) { labelWidth++; }
		GetComponent<UIWidget>().width = labelWidth;
		label.rightAnchor.absolute = -30;
		label.ProcessText();
		label.UpdateAnchors();

		// closeボタンの位置を合わせる
		foreach (Transform child in transform)
		{
			// Lets children such as the close button re-anchor to the new width; children without
			// an UpdateAnchors method are skipped.
			child.SendMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
		}
		if (onUpdateLabel != null) { onUpdateLabel(loadedFile); }
	}
	
	public void OnClick()
	{
		if (onClick != null) { onClick(loadedFile); }
	}

	/// <summary>
	/// A true result means save first. Without an existing .io path on disk the save dialog opens
	/// and the teardown runs only in its callback after a path is chosen, so the return keeps the
	/// tab alive until then.
	/// </summary>
	public void OnClickCloseCommit(bool bResult)
	{
		if (bResult)
		{
			// ファイル名を指定していなければ、名前をつける
			if (string.IsNullOrEmpty(loadedFile.FilePath)
			    || !loadedFile.FilePath.ToLower().EndsWith(".io")
			    || !File.Exists(loadedFile.FilePath))
			{
				FileBrowserHelper.SaveModel(filePath => {
					BelleMexWrapper.Instance.saveModelToLocalFileSystem(filePath);
					
					loadedFile.onModified -= HandleFileModified;
					loadedFile.onActiveModelChanged -= OnUpdateLabel;
					
					gameObject.transform.SetParent(null);
					Destroy(gameObject);
					
					if (onClose != null)
					{
						onClose(loadedFile);
					}
				});
				return;
			}
			else
			{
				// 通常保存
				BelleMexWrapper.Instance.saveModelToLocalFileSystem();
			}
		}

		loadedFile.onModified -= HandleFileModified;
		loadedFile.onActiveModelChanged -= OnUpdateLabel;

		gameObject.transform.SetParent(null);
		Destroy(gameObject);

		if (onClose != null) { onClose(loadedFile); }
	}

	/// <summary>
	/// A modified file opens a save, no-save or cancel prompt unless forced; cancel clears
	/// GameWorld's exit-routine flag, and a forced or unmodified close goes straight to teardown
	/// without saving.
	/// </summary>
	public void close (bool forceClose = false)
	{
		if (loadedFile.IsModified == true && forceClose == false)
		{
			SaveNoCancelMessageDialog confirmDialog = SaveNoCancelMessageDialog.Instantiate();
			confirmDialog.Text = "Save changes of this model before closing?";
			confirmDialog.onSubmit += OnClickCloseCommit;
			confirmDialog.onCancel += delegate(bool flag)
			{
				GameWorld.Current.IsOnExitRoutine = false;
			};
		}
		else
		{
			OnClickCloseCommit(false);
		}
	}
	
	void OnClickClose(GameObject obj)
	{
		close();
	}
	
	/// <summary>
	/// Requires child objects named "Label" and "Icon".
	/// </summary>
	void getComponents()
	{	
		label = transform.Find("Label").GetComponent<UILabel>();
		icon = transform.Find("Icon").GetComponent<UISprite>();
	}
	
	void initEventHandler()
	{
		transform.Find("Close").GetComponent<UIEventListener>().onClick = OnClickClose;
	}
	
	void OnDestroy()
	{
		if (CollaborationManager.current != null)
		{
			CollaborationManager.current.onConnectionStateChanged -= OnConnectionStateChanged;
		}
	}

	// Use this for initialization
	void Start()
	{
		if (label == null) { getComponents(); }

		initEventHandler();

		// 現在のモデルに紐づいたタブだったらそれ自身をオンにする
		if (BelleMex.Instance.LoadedFile == loadedFile)
		{
			GetComponent<UIToggle>().Set(true, true);
		}
	}
	
	void Update()
	{
		// Also refreshes while the label is still drawn below its default font size, so its width
		// keeps being corrected.
		if (isNeedUpdateLabel || label.finalFontSize != label.defaultFontSize)
		{
			updateLabel();

			isNeedUpdateLabel = false;
		}

		// Auto recovery never runs in the macOS editor and depends on the user's preference.
		if (Application.platform != RuntimePlatform.OSXEditor
			&& Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery
			&& IsNeedAutoSave == true)
		{
			if ((DateTime.Now - lastlySavedTime).TotalSeconds >= AutoSavingTimeOut)
			{
				if (!Directory.Exists(StudioPathInfoManager.AutoSaveModelDirectory))
				{
					Directory.CreateDirectory(StudioPathInfoManager.AutoSaveModelDirectory);
				}

				// The flag is cleared before the thread starts so later frames do not start
				// another; the next modification restarts the timer.
				IsNeedAutoSave = false;
				new Thread(threadWorkForAutoSave).Start();
			}
		}
	}

	/// <summary>
	/// The first run picks a name such as "Car_03_05_09.ldr" from the model name and the time of
	/// day ("hh" is the 12-hour clock), adding a random 0–9999 suffix while that file exists. Later
	/// runs delete and rewrite that same path.
	/// </summary>
	void threadWorkForAutoSave()
	{
		if (string.IsNullOrEmpty(lastlySavedFilePath) == true)
		{
			lastlySavedFilePath = StudioPathInfoManager.AutoSaveModelDirectory + loadedFile.ActiveModel.ModelName + "_" + lastlySavedTime.ToString(@"hh_mm_ss") + ".ldr";
			while(File.Exists(lastlySavedFilePath))
			{
				lastlySavedFilePath = StudioPathInfoManager.AutoSaveModelDirectory + loadedFile.ActiveModel.ModelName + "_" + lastlySavedTime.ToString(@"hh_mm_ss") + "_" + UnityEngine.Random.Range(0, 10000) + ".ldr";
			}
		}
		else if (File.Exists(lastlySavedFilePath) == true)
		{
			File.Delete(lastlySavedFilePath);
		}

		try
		{
			// 同名のファイルがあれば上書き（最初の一回は上書き不要だが、アクセス権限チェックのために一度書き込んで置く）
			using(MemoryStream stream = new MemoryStream())
			{
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(loadedFile.write(false));
				
				stream.Write(bytes, 0, bytes.Length);
				stream.Flush();
				File.WriteAllBytes(lastlySavedFilePath, stream.ToArray());
				stream.Close();
				
				lastlySavedTime = DateTime.Now;
			}
		}
		catch(Exception)
		{
			// A failed write sets the flag again, which restamps the time, so the next try comes
			// after another 180 seconds.
			IsNeedAutoSave = true;
		}
	}
}
