/*
 * Shows a render setup window for the loaded model and sends a render either straight away or into
 * a render queue. Start applies the stored render preferences to the controls and then wires the
 * controls so that each change writes back to RenderPref or RenderPrefAnim. It also suspends
 * assembly and submodel editing and subscribes to RenderManager queue events; OnDestroy reverses
 * each of these steps. A render click chooses an output file or animation folder, reserves it in
 * RenderManager.TargetFileNames, builds a PovConfig or TELBEVEXRendererConfig and passes it to one
 * of the public submit delegates. A queued submit plays a short thumbnail animation, driven frame
 * by frame from Update, and the render buttons stay disabled until it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

public class RenderImageWindow : MonoBehaviour 
{
	/// <summary>
	/// Base name of the output folder for transparent-PNG animation renders. When that folder is
	/// taken, the numbered names anim_2, anim_3 and so on are tried.
	/// </summary>
	public const string RENDER_ANIM_FOLDER_PREFIX = "anim";
	
	public SBTabControl m_tabControl;
	public SBTabControl m_rendererTabControl;

	/// <summary>
	/// The window does no rendering itself. It fills in a config and calls one of these delegates,
	/// and if the chosen delegate is null the submission is skipped without notice.
	/// </summary>
	public delegate void SubmitEyesightDelegate(string targetFilePath, byte[] geometryData, TELBEVEXRendererConfig conf, TELBEVEXCameraInfo cameraInfo); 
	public delegate void SubmitPovDelegate(PovConfig povConf);
	public delegate void VoidDelegate();

	/// <summary>
	/// Raised by OnChangeImageFormat after the format label is updated. initEventListener adds a
	/// handler that refreshes the floor colour of whichever renderer tab is active.
	/// </summary>
	public VoidDelegate onChangeImageFormat;
	public SubmitPovDelegate onSubmitPov;
	public SubmitEyesightDelegate onSubmitEyesight;
	
	/// <summary>
	/// Queue counterparts of onSubmitPov and onSubmitEyesight, used whenever a render is not
	/// immediate.
	/// </summary>
	public SubmitPovDelegate onAddToQueuePov;
	public SubmitEyesightDelegate onAddToQueueEyesight;

	public RenderImage_Contents_Pov m_contentsPov;
	public RenderImage_Contents_Eyesight m_contentsEyesight;
	public RenderImage_Contents_Animation m_contentsAnimation;

	public Camera m_camera;
	public OrbitControl m_orbitControl;
	public RenderImage_Preview m_preview;
	public UIWidget m_NoVisibleParts;

	public Transform m_format_DropDownMenu_Tr;
	public UILabel m_formatLabel;
	
	public SBButton m_closeOnRenderCheckBox;
	public UIButton m_renderButton;
	public SBButton m_addToQueueButton;
	public UIButton m_closeButton;
	
	public SBPopupListRoot m_ImageSizeType, m_ImageSize;
	public UIWidget m_CustomSize;
	public UIInput m_CustomSizeInputX, m_CustomSizeInputY;
	public SBTabControl m_Orientation;
	
	public UITexture m_QueuedEffectTex;
	public UISprite m_QueueEffectTransBg;

	public UIWidget m_QueueIcons;
	public UISprite m_QueueIcon_Idle;
	public UISprite m_QueueIcon_Running;
	public UILabel m_QueueIcon_Running_Label;
	public UISprite m_QueueIcon_Completed;
	public UISprite m_QueueIcon_Error;

	/// <summary>
	/// Static, so it outlives each window. For each LDrawFile it keeps the last path picked in an
	/// immediate render, and that path seeds the next file browser. For animations it stores the
	/// chosen folder joined with the earlier file name.
	/// </summary>
	public static Dictionary<LDrawFile, string> m_prevImagePathDict = new Dictionary<LDrawFile,string>();

	/// <summary>
	/// Set by Instantiate and cleared in OnDestroy.
	/// </summary>
	public static RenderImageWindow Current { get; set; }
		
	public static RenderImageWindow Instantiate()
	{
		GameObject obj = Instantiate(Resources.Load("UI Elements/RenderImageWindow")) as GameObject;
		RenderImageWindow res = obj.GetComponent<RenderImageWindow>();
		// When no PanelForOverlay object exists, the window stays at the scene root.
		GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
		if (panelForOverlay != null)
		{
			obj.transform.SetParent(panelForOverlay.transform);
		}
		// SetParent keeps the world transform by default, so local scale and position are reset
		// afterwards to sit the window at the panel's origin.
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;
		
		// Paired with QuitLoadingModelsForRendering in OnDestroy.
		PovHelper.LoadModelsForRendering (BelleMex.Instance.LoadedFile);
		
		Current = res;
		return res;
	}

	private void OnDestroy()
	{
		PovHelper.QuitLoadingModelsForRendering ();
        // Removes the tag filter that Start added, along with the three queue event subscriptions.
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        RenderManager.Instance.onChangeQueuePaused -= UpdateQueueStatusIcon;
        RenderManager.Instance.onChangeQueueProgress -= UpdateQueueStatusIcon;
        RenderManager.Instance.onChangeShouldShowQueueDone -= UpdateQueueStatusIcon;
		PanelForOverlay.HideShadow();
		//Restore EditingPart
		if (submodelEditingHList != null && submodelEditingHList.Count > 0)
		{
			// Puts back the submodel editing state saved in Start by assigning each saved part, in
			// list order, to EditingPart.
			foreach (LDrawPart hide in submodelEditingHList)
			{
				SubModelEditingManager.Instance.EditingPart = hide;
			}
		}
		if (assemblyEditingPart != null)
		{
			AssemblyManager.Instance.EditingPart = assemblyEditingPart;
		}
		// If the user saw the finished-queue status while on the queue tab, the done indicator is
		// cleared so it is not shown again.
		if (m_IsConfirmed)
		{
			RenderManager.Instance.ShouldShowQueueDone = false;
			m_IsConfirmed = false;
		}
		Current = null;
	}
	
	void Start()
	{
		// Components are set up before the listeners are attached, so the initial tab, size and
		// orientation values are applied before any change handlers exist.
		initComponenets();
		initEventListener();
		m_QueuedEffectTex.gameObject.SetActive(false);
		// Paints the queue icon once now, because the subscriptions below only react to later
		// changes.
		UpdateQueueStatusIcon();
		RenderManager.Instance.onChangeQueuePaused += UpdateQueueStatusIcon;
        RenderManager.Instance.onChangeQueueProgress += UpdateQueueStatusIcon;
        RenderManager.Instance.onChangeShouldShowQueueDone += UpdateQueueStatusIcon;

        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
		
		// Editing is suspended while the window is open, and the part is saved so OnDestroy can
		// restore it.
		if (AssemblyManager.Instance.EditingPart != null)
		{
			assemblyEditingPart = AssemblyManager.Instance.EditingPart;
			AssemblyManager.Instance.EditingPart = null;
		}
		else
		{
			assemblyEditingPart = null;
		}
		if (SubModelEditingManager.Instance.EditingPartHList != null)
		{
			// A copy is taken so the saved parts stay as they were once the manager's editing part
			// is cleared on the next line.
			submodelEditingHList = new List<LDrawPart>(SubModelEditingManager.Instance.EditingPartHList);
			SubModelEditingManager.Instance.EditingPart = null;
		}
		else
		{
			submodelEditingHList = null;
		}
		PanelForOverlay.ShowShadow();
	}
	
	private int GetTabIndex()
	{
		switch (RenderPref.Instance.RendererType)
		{
		// The renderer tab listener casts the tab index straight back to RendererT, so this
		// mapping and the enum's numeric values have to agree. Any other type falls back to tab 0.
		case RenderPref.RendererT.Eyesight: return 0;
		case RenderPref.RendererT.POVRay: return 1;
		case RenderPref.RendererT.EyesightAnim: return 2;
		default: return 0;
		}
	}

	private void initComponenets()
	{
		bool isExistsVisibleParts = BelleMex.Instance.LoadedFile.ActiveModel.HasVisibleParts();

		m_NoVisibleParts.gameObject.SetActive(isExistsVisibleParts == false);
		// Opens the second main tab, which the queued effect also uses as its target, only when
		// the model has no visible parts and the queue holds done or pending items. For example,
		// an empty model with two queued renders opens on tab 1, while any model with visible
		// parts opens on tab 0.
		int tabIndex = (!isExistsVisibleParts && (RenderManager.Instance.IsExistQueueDone () || RenderManager.Instance.IsExistQueueToDo ())) ? 1 : 0;
		m_tabControl.SetActiveTab (tabIndex, false);
		
		int rendererTabIndex = GetTabIndex ();
		
		// Falls back to tab 0 if the stored renderer maps past the last existing tab button.
		m_rendererTabControl.SetActiveTab( rendererTabIndex < m_rendererTabControl.m_tabButtonList.Count ? rendererTabIndex : 0, false );
		m_camera.gameObject.SetActive(true);
		// For a custom size, orientation comes from the dimensions, so 800x1200 counts as
		// portrait; a preset uses the stored IsPortrait flag.
		bool bIsPortrait = RenderPref.Instance.IsCustomSize ? 
			RenderPref.Instance.CustomWidth < RenderPref.Instance.CustomHeight : 
			RenderPref.Instance.IsPortrait;
		SetImageOrientation(bIsPortrait);
		UpdateFormat();
		UpdateCloseOnRender();
		// Start and end points of the queued animation, measured in this window's space: from the
		// centre of the preview to the centre of the queue tab button.
		m_queuedEffectStartPos = m_preview.m_texture.CalculateBounds (transform).center;
		m_queuedEffectEndPos = m_tabControl.m_tabButtonList[1].GetComponent<UIWidget>().CalculateBounds (transform).center;
		UpdateQueueLabel ();
	}
	
	private void UpdateFormat()
	{
		switch (RenderPref.Instance.RendererType)
		{
		case RenderPref.RendererT.Eyesight:
		case RenderPref.RendererT.POVRay:
			// Still renderers take their label from ImageFormat and the animation renderer from
			// Anim_ImageFormat; any other renderer type leaves the label unchanged.
			m_formatLabel.text = RenderPref.ImageFormatDesc(RenderPref.Instance.ImageFormat, RenderPref.Instance.RendererType);
			break;
		case RenderPref.RendererT.EyesightAnim:
			m_formatLabel.text = RenderPref.ImageFormatDesc(RenderPrefAnim.Instance.Anim_ImageFormat, RenderPref.Instance.RendererType);
			break;
		}
	}
	
	private void initEventListener()
	{
		m_tabControl.onActived += (int index) =>
		{
			// Returning to the first tab after the finished queue status was seen marks it as
			// acknowledged.
			if (index == 0 && m_IsConfirmed)
			{
				RenderManager.Instance.ShouldShowQueueDone = false;
				m_IsConfirmed = false;
			}
		};
		
		m_rendererTabControl.onActived += (int index) =>
		{
			// Stores the renderer type before refreshing, because UpdateFormat and the preview
			// both read RenderPref.Instance.RendererType.
			RenderPref.Instance.RendererType = (RenderPref.RendererT)index;
			if (m_rendererTabControl.ActivedTabIndex == 0)
			{
				m_contentsEyesight.UpdateFloorColor();
			}
			else if (m_rendererTabControl.ActivedTabIndex == 1)
			{
				m_contentsPov.UpdateFloorColor();
			}
			else if (m_rendererTabControl.ActivedTabIndex == 2)
			{
				m_contentsAnimation.UpdateFloorColor();
			}
			UpdateFormat();
			m_preview.UpdateRenderTexture();
		};
		
		m_ImageSizeType.onSelectMenuItem += (SBMenuItem menuItem) =>
		{
			string name = menuItem.name;
            // Only the menu item named "Custom" turns on custom sizing; any other item switches
            // back to presets.
            bool isCustom = menuItem.name.Equals("Custom");
			RenderPref.Instance.IsCustomSize = isCustom;
			OnChangeImageSize();
		};
		m_ImageSize.GetComponent<RenderImage_ImageSize>().onChange += (SBMenuItem menuItem) =>
		{
			int w = 0, h = 0;
			// Parses the preset item's name into a width and height, which become the stored
			// preset size.
			RenderImage_ImageSize.getSizeFromString(menuItem.name, ref w, ref h);
			RenderPref.Instance.ImageWidth = w;
			RenderPref.Instance.ImageHeight = h;
			OnChangeImageSize();
		};
		

		// Both losing focus and pressing submit commit a custom size field, so leaving a field
		// applies whatever was typed in it.
		EventDelegate.Add(m_CustomSizeInputX.onDeselected, OnSubmitCustomWidth);
        EventDelegate.Add(m_CustomSizeInputX.onSubmit, OnSubmitCustomWidth);
		EventDelegate.Add(m_CustomSizeInputY.onDeselected, OnSubmitCustomHeight);
		EventDelegate.Add(m_CustomSizeInputY.onSubmit, OnSubmitCustomHeight);

        // Orientation
		m_Orientation.onActived = (index) =>
		{
			bool isPortrait = index == 1;
            // In custom mode the orientation follows from the dimensions, so IsPortrait is left
            // alone; SetImageOrientation swaps the width and height in either mode.
            if (RenderPref.Instance.IsCustomSize)
            {
                // do nothing
            }
            else
            {
                RenderPref.Instance.IsPortrait = isPortrait;
            }
			SetImageOrientation(isPortrait);
		};

		m_format_DropDownMenu_Tr.GetComponent<RenderImage_Format>().onChange += (SBMenuItem menuItem) =>
		{
			string formatDesc = menuItem.name;
			// The format is written to the animation preferences or to the still-image
			// preferences, depending on IsAnim.
			RenderPref.ImageFormatT imgFormat = RenderPref.GetImageFormatFromExtensionWithDesc(formatDesc);
			if (RenderPref.Instance.IsAnim)
			{
				RenderPrefAnim.Instance.Anim_ImageFormat = imgFormat;
			}
			else
			{
				RenderPref.Instance.ImageFormat = imgFormat;
			}
			OnChangeImageFormat();
		};

		EventDelegate.Add(m_renderButton.onClick, OnClickRenderImmediate );		
		EventDelegate.Add(m_addToQueueButton.onClick, OnClickAddToQueue );
		EventDelegate.Add(m_closeButton.onClick, OnClickCancel );
		
		EventDelegate.Add(m_closeOnRenderCheckBox.onClick, 
		    delegate()
		    {
			    // Flips the stored preference first and then syncs the checkbox from it.
			    RenderPref.Instance.IsCloseOnRender = !RenderPref.Instance.IsCloseOnRender;
			    UpdateCloseOnRender ();
		    }
		);
		onChangeImageFormat += () =>
		{
			if (m_rendererTabControl.ActivedTabIndex == 0)
			{
				m_contentsEyesight.UpdateFloorColor();
			}
			else if (m_rendererTabControl.ActivedTabIndex == 1)
			{
				m_contentsPov.UpdateFloorColor();
			}
			else if (m_rendererTabControl.ActivedTabIndex == 2)
			{
				m_contentsAnimation.UpdateFloorColor();
			}
		};

		m_contentsPov.onChangeFloorColor += UpdateViewPortBackgroundColor;
        m_contentsEyesight.onChangeFloorColor += UpdateViewPortBackgroundColor;
		m_contentsAnimation.onChangeFloorColor += delegate(Color color)
		{
			// Only the animation tab adjusts its floor colour before it reaches the preview.
			color = m_contentsAnimation.AdjustFloorColor(color);
			UpdateViewPortBackgroundColor(color);
		};
	}

	private void OnClickRenderImmediate()
	{
		OnClickRender(true);
	}
	
	private void OnClickAddToQueue()
	{
		OnClickRender(false);
	}

	private void RunQueuedEffect()
	{
		// Decides whether a transparency background is shown behind the flying thumbnail. Eyesight
		// uses its background type, EyesightAnim checks whether ImageFormat is one of the two RGBA
		// PNG formats, and POV-Ray uses the floor transparency setting.
		bool isTrans = false;
		if (RenderPref.Instance.RendererType == RenderPref.RendererT.Eyesight)
		{
			isTrans = RenderPref.Instance.Eyesight_BackgroundType == RenderPref.BackgroundT.Transparent;
		}
		else if (RenderPref.Instance.RendererType == RenderPref.RendererT.EyesightAnim)
		{
			RenderPref.ImageFormatT imgFormat = RenderPref.Instance.ImageFormat;
			isTrans = (imgFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA || imgFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA);
		}
		else
		{
			isTrans = Preferences.Instance.PovrayPref.IsFloorTrans;
		}
		
		m_QueueEffectTransBg.gameObject.SetActive(isTrans);
		
		// Copies the preview pixels into a new texture, so the animation shows a fixed snapshot
		// while the live preview keeps changing.
		Texture2D copy = new Texture2D(m_preview.m_texture.mainTexture.width, m_preview.m_texture.mainTexture.height);
		copy.SetPixels(((Texture2D)m_preview.m_texture.mainTexture).GetPixels());
		copy.Apply();
		
		m_QueuedEffectTex.mainTexture = copy;
		m_QueuedEffectTex.width = m_preview.m_texture.width;
		m_QueuedEffectTex.height = m_preview.m_texture.height;
		m_QueuedEffectTex.transform.localScale = Vector3.one * QUEUED_EFFECT_INIT_SCALE;
		m_QueuedEffectTex.transform.localPosition = m_queuedEffectStartPos;
		m_QueuedEffectTex.color = new Color(1, 1, 1, 1);
		m_QueuedEffectTex.gameObject.SetActive(true);
		
		// From here Update runs the effect. The render buttons stay disabled until the
		// ShrinkAndMove phase ends.
		m_queuedEffectState = QueuedEffectState.ScaleUp;
		m_queuedEffectSec = 0;
		
		SetEnableButtons(false);
	}
	
	/// <summary>
	/// Timeline of the queued effect: scale grows from 1 to 1.1 over 0.3 s, holds for 0.2 s, then
	/// over 0.5 s shrinks to 0.05 while moving to the queue tab and fading out, about 1 s in total.
	/// </summary>
	const float QUEUED_EFFECT_INIT_SCALE = 1f;
	const float QUEUED_EFFECT_MAX_SCALE = 1.1f;
	const float QUEUED_EFFECT_FINAL_SCALE = 0.05f;
	
	const float QUEUED_EFFECT_SCALE_UP_DUR = 0.3f;
	const float QUEUED_EFFECT_HOLD_DUR = 0.2f;
	const float QUEUED_EFFECT_SHRINK_AND_MOVE_DUR = 0.5f;
	
	Vector3 m_queuedEffectStartPos;
	Vector3 m_queuedEffectEndPos;
	
	enum QueuedEffectState
	{
		None, ScaleUp, Hold, ShrinkAndMove
	}
	
	QueuedEffectState m_queuedEffectState;
	float m_queuedEffectSec;

	/// <summary>
	/// Set when the finished or error status is shown while the queue tab is active. Leaving for
	/// tab 0, or closing the window, clears it and also clears ShouldShowQueueDone.
	/// </summary>
	bool m_IsConfirmed;

    /// <summary>
    /// Picks a single queue icon: hidden when the queue list is empty; running while not paused;
    /// idle when paused with pending items. When paused with nothing pending, it shows error if any
    /// done item is not Finished, completed otherwise, or hides the icons when ShouldShowQueueDone
    /// is off.
    /// </summary>
    void UpdateQueueStatusIcon()
    {
        UpdateQueueLabel();

        List<RenderQueueItem> fullList = RenderManager.Instance.RenderQueueFullList();

        if (fullList.Count == 0)
        {
            // none
            m_QueueIcons.gameObject.SetActive(false);
        }
        else if (RenderManager.Instance.IsPaused)
        {
            if (RenderManager.Instance.IsExistQueueToDo())
            {
                m_QueueIcon_Idle.gameObject.SetActive(true);
 				m_QueueIcon_Running.gameObject.SetActive(false);
                m_QueueIcon_Completed.gameObject.SetActive(false);
                m_QueueIcon_Error.gameObject.SetActive(false);
                m_QueueIcons.gameObject.SetActive(true);
            }
            else
            {
                if (RenderManager.Instance.ShouldShowQueueDone)
                {
                    // Analyze status
                    bool bError = false;
                    foreach (RenderQueueItem item in RenderManager.Instance.m_renderQueueDone)
                    {
                        if (item.QueueItemStatus != RenderStatus.Finished)
                        {
                            bError = true;
                            break;
                        }
                    }
                    if (bError)
                    {
                        m_QueueIcon_Idle.gameObject.SetActive(false);
                        m_QueueIcon_Running.gameObject.SetActive(false);
                        m_QueueIcon_Completed.gameObject.SetActive(false);
                        m_QueueIcon_Error.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_QueueIcon_Idle.gameObject.SetActive(false);
                        m_QueueIcon_Running.gameObject.SetActive(false);
                        m_QueueIcon_Completed.gameObject.SetActive(true);
                        m_QueueIcon_Error.gameObject.SetActive(false);
                    }
                    m_QueueIcons.gameObject.SetActive(true);
                    if (m_tabControl.ActivedTabIndex == 1)
					{
						m_IsConfirmed = true;
					}
                }
                else
                {
                    m_QueueIcons.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            m_QueueIcon_Idle.gameObject.SetActive(false);
            m_QueueIcon_Running.gameObject.SetActive(true);
            m_QueueIcon_Completed.gameObject.SetActive(false);
            m_QueueIcon_Error.gameObject.SetActive(false);
            m_QueueIcons.gameObject.SetActive(true);
        }
    }

	private void SetEnableButtons(bool value)
	{
		m_renderButton.isEnabled = value;
		m_addToQueueButton.isEnabled = value;
	}
	
	private void OnClickRender(bool isImmediate)
	{
		// Buttons are re-enabled in the file browser callbacks for immediate renders, or by Update
		// when the queued effect ends. The taken-name branch leaves them disabled and runs this
		// method again.
		SetEnableButtons(false);
		LDrawFile loadedFile = BelleMex.Instance.LoadedFile;
		string imagePath = string.Empty;
		// Animation settings supply the format only when IsAnim is set; the extension is derived
		// from that same format.
		RenderPref.ImageFormatT imgFormat = RenderPref.Instance.IsAnim ? RenderPrefAnim.Instance.Anim_ImageFormat : RenderPref.Instance.ImageFormat;
		string ext = RenderPref.GetFileExtension(imgFormat);
		// Only an animation with transparent PNG output writes into a folder. Every other case,
		// including non-transparent animations, takes the single-file path further down.
		if (RenderPref.Instance.IsAnim && RenderPrefAnim.Instance.IsTransPng())
		{
			if (isImmediate && m_prevImagePathDict.TryGetValue(loadedFile, out imagePath))
			{
				// An immediate render starts from the previous path with its extension swapped;
				// otherwise it starts from the first submodel's name.
				imagePath = Path.ChangeExtension(imagePath, ext);
			}
			else
			{
				imagePath = BelleMex.Instance.LoadedFile.SubModels[0].ModelName;
			}

			string initialPath = System.IO.Path.GetDirectoryName(imagePath);
			if (isImmediate)
			{
				// get export folder from the user
				FileBrowserHelper.GetInputImageFolder(initialPath, delegate(string folder)
				{
					if (!string.IsNullOrEmpty(folder))
					{
						// Tries anim, then anim_2, anim_3 and so on, skipping any name that
						// already exists on disk or is reserved by a pending render.
						int i = 2;
						string final_path = System.IO.Path.Combine(folder, RENDER_ANIM_FOLDER_PREFIX);
						while (Directory.Exists(final_path) || IsDupPathWithRendersInProgress(final_path))
						{
							final_path = System.IO.Path.Combine(folder, "anim_"+(i++));
						}
						try
						{
							// Remembers the chosen folder with the earlier file name, so the next
							// browser opens in this folder.
							m_prevImagePathDict[loadedFile] = System.IO.Path.Combine(folder, System.IO.Path.GetFileName(imagePath));
							// The path is reserved before submitting so later renders see it as
							// taken. An UnauthorizedAccessException produces the permission
							// message, and any other exception produces the directory message with
							// the path.
							RenderManager.Instance.TargetFileNames.Add(final_path);					
							_OnClickRender(final_path, isImmediate);
						}
						catch (System.UnauthorizedAccessException)
						{
							OkayWindow.Instantiate("You don't have permission to save in this directory.", "Access Denied", false, null);
						}
						catch
						{
							OkayWindow.Instantiate("Couldn't create a directory. Please check the path is correct. (" + final_path + ")", "Directory creation failed", false, null);
						}
					}
					// Runs whether or not a folder was chosen, so cancelling the browser also
					// re-enables the buttons.
					SetEnableButtons(true);
				});
			}
			else
			{
				string sub_dir = RenderPref.Instance.QueueImageSaveDir;
				// Queued animations go into a folder named after the file name without extension,
				// under QueueImageSaveDir. For example, a model named Car gives
				// QueueImageSaveDir/Car/anim, then Car/anim_2.
				string anim_dir = System.IO.Path.Combine(sub_dir, System.IO.Path.GetFileNameWithoutExtension(imagePath));
				int i = 2;
				string final_path = System.IO.Path.Combine(anim_dir, RENDER_ANIM_FOLDER_PREFIX);
				while (Directory.Exists(final_path) || IsDupPathWithRendersInProgress(final_path))
				{
					final_path = System.IO.Path.Combine(anim_dir, "anim_"+(i++));
				}

				try
				{
					RenderManager.Instance.TargetFileNames.Add(final_path);
					_OnClickRender(final_path, isImmediate);
				}
				catch (System.UnauthorizedAccessException)
				{
					OkayWindow.Instantiate("You don't have permission to save in this directory.", "Access Denied", false, null);
				}
				catch
				{
					OkayWindow.Instantiate("Couldn't create a directory. Please check the path is correct. (" + final_path + ")", "Directory creation failed", false, null);
				}
				
				// The effect runs even when submitting threw, since the catches above do not
				// return.
				RunQueuedEffect();
			}
		}
		else
		{
			if (isImmediate && m_prevImagePathDict.TryGetValue(loadedFile, out imagePath))
			{
				imagePath = System.IO.Path.ChangeExtension(imagePath, ext);
				// When the remembered path is taken, a numeric suffix is bumped to suggest a new
				// name. This is only a suggestion: the path the user picks is checked again in the
				// callback.
				if (File.Exists(imagePath) || IsDupPathWithRendersInProgress(imagePath))
				{
					string dir = System.IO.Path.GetDirectoryName(imagePath);
					string name = System.IO.Path.GetFileNameWithoutExtension(imagePath);
					// get lastly used index
					int lastIdx = 2;
					// Examples: scene_3.png becomes scene_4.png; scene.png has no underscore and
					// becomes scene_2.png; my_car.png ends in a non-number and becomes
					// my_car_2.png; _5.png has its underscore at index 0, so it becomes _5_2.png.
					int delimeterIdx = name.LastIndexOf('_');
					if (delimeterIdx > 0)
					{
						string lastIdxStr = name.Substring(delimeterIdx+1);
						if (int.TryParse(lastIdxStr, out lastIdx))
						{
							lastIdx ++;
							name = name.Substring(0, delimeterIdx);
						}
						else
						{
							lastIdx = 2;
						}
					}
					imagePath = System.IO.Path.Combine(dir, name + "_" + lastIdx + ext);
				}
			}
			else
			{
				imagePath = System.IO.Path.GetFileNameWithoutExtension(BelleMex.Instance.LoadedFile.SubModels[0].ModelName);
			}
			
			if (isImmediate)
			{
				FileBrowserHelper.GetInputImagePath(imagePath, imgFormat, delegate(string newPath)
				{
					if (!string.IsNullOrEmpty(newPath))
					{
						// A name reserved by a pending render is refused. Dismissing the message
						// restarts the whole flow, with the buttons still disabled.
						if (IsDupPathWithRendersInProgress(newPath))
						{
							OkayWindow window = OkayWindow.Instantiate(string.Format("\"{0}\"  is already taken by another render. Please choose another name", newPath), "File Name Already Taken", false, null);
							window.onSubmit = delegate(bool ret) 
							{
								OnClickRender(isImmediate);
							};
						}
						else
						{
							// Remembers, reserves and submits in that order, so the path is marked
							// taken before the renderer sees it.
							m_prevImagePathDict[loadedFile] = newPath;
							RenderManager.Instance.TargetFileNames.Add(newPath);
							_OnClickRender(newPath, isImmediate);
							SetEnableButtons(true);
						}
					}
					else
					{
						SetEnableButtons(true);
					}
				});
			}
			else
			{
				string sub_dir = RenderPref.Instance.QueueImageSaveDir;
				// Builds QueueImageSaveDir/modelname plus extension. The predicate accepts a
				// candidate only if no such file exists and no pending render has reserved it.
				imagePath = System.IO.Path.Combine(sub_dir, imagePath) + ext;
				string resultPath = StudioPathInfoManager.GetNewFilePathWithDupCheck(imagePath, delegate(string str)
				{
					return !System.IO.File.Exists(str) && !IsDupPathWithRendersInProgress(str);
				});
				RenderManager.Instance.TargetFileNames.Add(resultPath);
				_OnClickRender(resultPath, isImmediate);
				RunQueuedEffect();
			}
		}
	}

	/// <summary>
	/// Queues the current scene from the main viewport camera without opening a window, using the
	/// same naming as a queued still render. It returns before doing anything when the renderer is
	/// EyesightAnim.
	/// </summary>
	public static void AddToQueue()		
	{
		if (RenderPref.Instance.RendererType == RenderPref.RendererT.EyesightAnim)
		{
			// we're not going to process this...
			return;
		}

		LDrawFile loadedFile = BelleMex.Instance.LoadedFile;
		string imagePath = string.Empty;
		RenderPref.ImageFormatT imgFormat = RenderPref.Instance.IsAnim ? RenderPrefAnim.Instance.Anim_ImageFormat : RenderPref.Instance.ImageFormat;
		string ext = RenderPref.GetFileExtension(imgFormat);
		imagePath = System.IO.Path.GetFileNameWithoutExtension(BelleMex.Instance.LoadedFile.SubModels[0].ModelName);
		string sub_dir = RenderPref.Instance.QueueImageSaveDir;
		imagePath = System.IO.Path.Combine(sub_dir, imagePath) + ext;
		string resultPath = StudioPathInfoManager.GetNewFilePathWithDupCheck(imagePath, delegate(string str)
		{
			return !System.IO.File.Exists(str) && !IsDupPathWithRendersInProgress(str);
		});
		RenderManager.Instance.TargetFileNames.Add(resultPath);
		if (RenderPref.Instance.RendererType == RenderPref.RendererT.POVRay)
		{
			PovrayPref pref = Preferences.Instance.PovrayPref;
			PovConfig povConf = new PovConfig();
			povConf.ioPath = BelleMex.Instance.LoadedFile.FilePath;
			if (povConf.ioPath == null)
			{
				povConf.ioPath = string.Empty;
			}
			povConf.filePath = resultPath;
			povConf.ImageFormat = RenderPref.ImageExtension(RenderPref.Instance.ImageFormat);
			if (RenderPref.Instance.IsCustomSize)
			{
				povConf.ImageWidth = RenderPref.Instance.CustomWidth;
				povConf.ImageHeight = RenderPref.Instance.CustomHeight;
			}
			else
			{
				povConf.ImageWidth = RenderPref.Instance.ImageWidth;
				povConf.ImageHeight = RenderPref.Instance.ImageHeight;
			}
			povConf.SetCameraSetting(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<Camera>(), ViewportsManager.Instance.CurrentViewport.OrbitControl);
			povConf.RenderQuality = pref.RenderQuality;
			povConf.SetDetails(pref.IsUseLgeo, pref.IsStudLogo, pref.ShadowSoftness, pref.MaxTraceLevel);
			povConf.LightPositionType = pref.LightPositionType;
			povConf.m_floorColor = RenderPref.Instance.Eyesight_FloorColor;
			// The floor is drawn unless the floor is transparent and the output is PNG. For
			// example, IsFloorTrans with a .jpg path still draws the floor, while IsFloorTrans
			// with .png drops it.
			povConf.m_floor = pref.IsFloorTrans == false || imagePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase)==false;
			povConf.IsQueueItem = true;
			MenuHandler.Current.OnHandleRenderQueueByPov(povConf);
		}
		else
		{
			TELBEVEXRendererConfig eyeConfig = new TELBEVEXRendererConfig();
			RenderPref.Instance.FlushToTELBEVEXConfig(eyeConfig);
			eyeConfig.IsQueueItem = true;
			eyeConfig.IOPath = BelleMex.Instance.LoadedFile.FilePath;
			if (eyeConfig.IOPath == null)
			{
				eyeConfig.IOPath = string.Empty;
			}
			// Unlike the window path, this calls MenuHandler directly, passes null geometry data,
			// and always uses the still-image preferences.
			MenuHandler.Current.OnHandleRenderQueueByEyesight(resultPath, null, eyeConfig, new TELBEVEXCameraInfo(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<Camera>()));
		}
		ProgressMsg.Show("Current scene is added to queue.", 0.5f);
	}

	private static bool IsDupPathWithRendersInProgress(string imagePath)
	{
		// A path counts as taken only if this exact string is in TargetFileNames, checked with the
		// collection's Contains.
		bool ret = RenderManager.Instance.TargetFileNames.Contains(imagePath);
		
		return ret;
	}
	
	private void _OnClickRender(string imagePath, bool isImmediate)
	{
		// Tab 1 goes to POV-Ray; tabs 0 and 2, still and animation, both go to the Eyesight path.
		if (m_rendererTabControl.ActivedTabIndex == 1) // POV
		{
			_OnClickRender_Pov(imagePath, isImmediate);
		}
		else
		{
			_OnClickRender_Eyesight(imagePath, isImmediate);
		}
		// Only immediate renders close the window, and only when close-on-render is set; queued
		// renders keep it open for the effect.
		if (isImmediate && RenderPref.Instance.IsCloseOnRender)
		{
			Destroy(gameObject);
		}
	}
	
	private void _OnClickRender_Pov(string imagePath, bool isImmediate)
	{
		SubmitPovDelegate del = isImmediate ? onSubmitPov : onAddToQueuePov;
		// With no subscriber for the chosen mode, nothing is submitted.
		if (del == null)				return;
		
		
		PovrayPref pref = Preferences.Instance.PovrayPref;
		PovConfig povConf = new PovConfig();
		povConf.ioPath = BelleMex.Instance.LoadedFile.FilePath;
		if (povConf.ioPath == null)
		{
			povConf.ioPath = string.Empty;
		}
		povConf.filePath = imagePath;
		// POV output always uses the still-image format, not the animation one.
		povConf.ImageFormat = RenderPref.ImageExtension(RenderPref.Instance.ImageFormat);
		if (RenderPref.Instance.IsCustomSize)
		{
			povConf.ImageWidth = RenderPref.Instance.CustomWidth;
			povConf.ImageHeight = RenderPref.Instance.CustomHeight;
		}
		else
		{
			povConf.ImageWidth = RenderPref.Instance.ImageWidth;
			povConf.ImageHeight = RenderPref.Instance.ImageHeight;
		}
		// Uses the window's own preview camera and orbit control, so the render matches what the
		// preview shows.
		povConf.SetCameraSetting(m_camera, m_orbitControl);
		povConf.RenderQuality = pref.RenderQuality;
		povConf.SetDetails(pref.IsUseLgeo, pref.IsStudLogo, pref.ShadowSoftness, pref.MaxTraceLevel);
		povConf.LightPositionType = pref.LightPositionType;
		povConf.m_floorColor = RenderPref.Instance.Eyesight_FloorColor;
		// Same floor rule as AddToQueue: the floor is left out only for a transparent floor
		// written to a .png file.
		povConf.m_floor = pref.IsFloorTrans == false || imagePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase)==false;
		povConf.IsQueueItem = !isImmediate;
		del(povConf);
	}
	
	private void _OnClickRender_Eyesight(string imagePath, bool isImmediate)
	{
		SubmitEyesightDelegate del = isImmediate ? onSubmitEyesight : onAddToQueueEyesight;
		if (del == null) 	return;

		bool isAnim = RenderPref.Instance.IsAnim;
		TELBEVEXRendererConfig eyeConfig = new TELBEVEXRendererConfig();
		// Animation settings fill the config when IsAnim is set; otherwise the still-image
		// settings do.
		if (isAnim)
		{
			RenderPrefAnim.Instance.FlushToTELBEVEXConfig(eyeConfig);
		}
		else
		{
			RenderPref.Instance.FlushToTELBEVEXConfig(eyeConfig);
		}
		eyeConfig.IsQueueItem = !isImmediate;
		eyeConfig.IOPath = BelleMex.Instance.LoadedFile.FilePath;
		if (eyeConfig.IOPath == null)
		{
			eyeConfig.IOPath = string.Empty;
		}
		// No geometry data is passed; the camera info is taken from the window's preview camera.
		del(imagePath, null, eyeConfig, new TELBEVEXCameraInfo(m_camera));
	}
	
	private void OnClickCancel()
	{
		Destroy(gameObject);
	}
	
	private void OnChangeImageFormat()
	{
		UpdateFormat();
		if (onChangeImageFormat != null)
		{
			onChangeImageFormat();
		}
	}
	
	/// <summary>
	/// Swaps the width and height of the active size mode when they disagree with the requested
	/// orientation. For example, preset 1920x1080 with portrait becomes 1080x1920. Square sizes are
	/// never swapped. The UI is then refreshed.
	/// </summary>
	private void SetImageOrientation(bool isPortrait)
	{
		RenderPref pref = RenderPref.Instance;
		if (pref.IsCustomSize)
		{
			float w, h;
			w = pref.CustomWidth;
			h = pref.CustomHeight;
			if (((isPortrait && w > h) || (!isPortrait && w < h)))
			{
				float tmp = w;
				w = h;
				h = tmp;
				pref.CustomWidth = (int)w;
				pref.CustomHeight = (int)h;
			}
		}
		else
		{
			float w, h;
			w = pref.ImageWidth;
			h = pref.ImageHeight;
			if (((isPortrait && w > h) || (!isPortrait && w < h)))
			{
				float tmp = w;
				w = h;
				h = tmp;
				pref.ImageWidth = (int)w;
				pref.ImageHeight = (int)h;
			}
		}
		OnChangeImageSize();
	}
	
	private void OnSubmitCustomWidth()
	{
		int v;
		// Text that is not an integer is ignored and the stored width stays as it was.
		if (int.TryParse(m_CustomSizeInputX.value, out v))
		{
			RenderPref.Instance.CustomWidth = v;
			OnChangeImageSize();
		}
	}
	
	private void OnSubmitCustomHeight()
	{
		int v;
		// Text that is not an integer is ignored and the stored height stays as it was.
		if (int.TryParse(m_CustomSizeInputY.value, out v))
		{
			RenderPref.Instance.CustomHeight = v;
			OnChangeImageSize();
		}
	}
	
	/// <summary>
	/// Syncs every size control from RenderPref: the mode label, which panel is visible, the field
	/// values, the orientation tab and the preview size. For custom sizes the orientation tab
	/// follows width &lt; height; for presets it follows IsPortrait.
	/// </summary>
	private void OnChangeImageSize()
	{
		m_ImageSizeType.transform.Find("name").GetComponent<UILabel>().text = RenderPref.Instance.IsCustomSize ? "Custom" : "Preset";
		if (RenderPref.Instance.IsCustomSize)
		{
			m_ImageSize.gameObject.SetActive(false);
			m_CustomSize.gameObject.SetActive(true);
			m_CustomSizeInputX.Set(RenderPref.Instance.CustomWidth.ToString(), false);
			m_CustomSizeInputY.Set(RenderPref.Instance.CustomHeight.ToString(), false);
            bool isPortrait = RenderPref.Instance.CustomWidth < RenderPref.Instance.CustomHeight;
            m_Orientation.SetActiveTab(isPortrait ? 1 : 0, false);
			m_preview.OnChangeImageSize( RenderPref.Instance.CustomWidth, RenderPref.Instance.CustomHeight, false);
		}
		else
		{
			m_ImageSize.gameObject.SetActive(true);
			m_CustomSize.gameObject.SetActive(false);
			string sizeText = RenderImage_ImageSize.getStringFromImageSize(RenderPref.Instance.ImageWidth, RenderPref.Instance.ImageHeight);
			m_ImageSize.transform.Find("name").GetComponent<UILabel>().text = sizeText;
            m_Orientation.SetActiveTab(RenderPref.Instance.IsPortrait ? 1 : 0, false);
			m_preview.OnChangeImageSize(RenderPref.Instance.ImageWidth, RenderPref.Instance.ImageHeight, false);
		}
	}
	
	private void UpdateCloseOnRender()
	{
		m_closeOnRenderCheckBox.IsChecked = RenderPref.Instance.IsCloseOnRender;
	}
	
	private void UpdateViewPortBackgroundColor(Color color)
	{
		m_preview.OnChangeBackgroundColor(color);
		
		// After recolouring the preview, the orbit control's position callback is invoked if one
		// is set, so its listeners run as if the camera had moved.
		if (m_orbitControl.onChangePosition != null)
		{
			m_orbitControl.onChangePosition();
		}
	}

	/// <summary>
	/// Editing state saved in Start and restored in OnDestroy.
	/// </summary>
	private List<LDrawPart> submodelEditingHList;
	LDrawPart assemblyEditingPart;

	public void UpdateQueueLabel()
	{
		// The running icon's label shows the number of pending queue items.
		int count = RenderManager.Instance.m_renderQueueToDo.Count; 
		m_QueueIcon_Running_Label.text = count.ToString();

	}

	/// <summary>
	/// Runs the queued-effect state machine from the per-frame delta time. Each phase transition
	/// resets the timer to zero, and any time left over is dropped. In the None state the timer
	/// still counts up, but nothing changes.
	/// </summary>
	void Update()
	{
		if (m_QueuedEffectTex != null)
		{
			m_queuedEffectSec += Time.deltaTime;
			if (m_queuedEffectState == QueuedEffectState.ScaleUp)
			{
				if (m_queuedEffectSec < QUEUED_EFFECT_SCALE_UP_DUR)
				{
					// For example, 0.15 s into ScaleUp gives a ratio of 0.5 and a scale of 1.05.
					float ratio = m_queuedEffectSec / QUEUED_EFFECT_SCALE_UP_DUR;
					m_QueuedEffectTex.transform.localScale = (QUEUED_EFFECT_INIT_SCALE + (QUEUED_EFFECT_MAX_SCALE - QUEUED_EFFECT_INIT_SCALE) * ratio) * Vector3.one;
				}
				else
				{
					m_queuedEffectSec = 0;
					m_queuedEffectState = QueuedEffectState.Hold;
				}
			}
			else if (m_queuedEffectState == QueuedEffectState.Hold)
			{
				if (m_queuedEffectSec < QUEUED_EFFECT_HOLD_DUR)
				{
				}
				else
				{
					m_queuedEffectSec = 0;
					m_queuedEffectState = QueuedEffectState.ShrinkAndMove;
				}
			}
			else if (m_queuedEffectState == QueuedEffectState.ShrinkAndMove)
			{
				if (m_queuedEffectSec < QUEUED_EFFECT_SHRINK_AND_MOVE_DUR)
				{
					// For example, 0.25 s into this phase gives a ratio of 0.5: scale 0.575,
					// halfway between the two points, and alpha 0.5.
					float ratio = m_queuedEffectSec / QUEUED_EFFECT_SHRINK_AND_MOVE_DUR;
					m_QueuedEffectTex.transform.localScale = (QUEUED_EFFECT_MAX_SCALE + (QUEUED_EFFECT_FINAL_SCALE - QUEUED_EFFECT_MAX_SCALE) * ratio) * Vector3.one;
					m_QueuedEffectTex.transform.localPosition = m_queuedEffectStartPos + (m_queuedEffectEndPos - m_queuedEffectStartPos) * ratio;
					m_QueuedEffectTex.color = new Color(1, 1, 1, (float)(1-ratio));
				}
				else
				{
					// Ending the effect hides the texture, refreshes the pending count and
					// re-enables the buttons that were disabled when the effect started.
					m_QueuedEffectTex.gameObject.SetActive(false);
					UpdateQueueLabel();
					SetEnableButtons(true);
					m_queuedEffectSec = 0;
					m_queuedEffectState = QueuedEffectState.None;
				}
			}
		}
	}
}
