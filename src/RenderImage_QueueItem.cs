/*
 * Shows one render queue entry as a row of widgets and lets the user change its output format and
 * path, open the finished output, or move a canceled entry to the end of the queue. Assigning
 * ItemMeta subscribes to the meta's two change events, whose handlers only set dirty flags. Update
 * then redraws the whole row or just its selection marks at most once per frame, however many
 * notifications arrived. Each edit marks the item as RenderManager.Instance.EditingQueueItem while
 * a popup or file browser is open, rewrites the path and the manager's TargetFileNames, then calls
 * NotifyChanged and FlushInfo and clears the mark. Each edit branches on whether
 * RenderQueueItem.RenderInfo is set; otherwise the PovExporter config holds the path and format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class RenderImage_QueueItem : MonoBehaviour
{
    #region fields

    /// <summary>
    /// Queue whose m_queueuItemMetaList supplies this row's displayed number and whether it is the
    /// last row, both read in UpdateAll.
    /// </summary>
    public RenderImage_Queue m_queue;

    #region each part of the item

    public UILabel m_itemNo;
    public SBButton m_itemNo_AddToLast;
    public UIWidget m_thumbnailWidget;
    public UIEventListener m_thumbnailUiEventListener;
    public UITexture m_texture;
    public UISprite m_textureShadow;

    // for the thumbnail on-hover status
    public UIWidget m_thumbnail_OnHover;
    public UILabel m_thumbnail_OnHover_IoFileName;
    public UILabel m_thumbnail_OnHover_RendererName;

    // for the thumbnail (render) inprogress status
    public UIWidget m_thumbnail_InProgress;
    public UILabel m_thumbnail_InProgress_Label;
    public SBButton m_thumbnail_InProgress_CancelButton;
    public UISprite m_thumbnail_InProgress_Circular;
    public UIWidget m_thumbnail_Completed;

    // for the thumbnail (render) failed status
    public UIWidget m_thumbnail_Failed;
    public UILabel m_thumbnail_Failed_Label;

    /// <summary>
    /// Spinner angle in degrees, decreased every frame while the spinner is shown and reset to zero
    /// when it is hidden.
    /// </summary>
    private float m_thumbnail_InProgress_CircularRotation;

    public UILabel m_size;
    public UILabel m_saveToPath;
    public SBButton m_saveToEdit;
    public SBButton m_saveToOpen;

    public SBPopupListRoot m_formatPopupListRoot;
    public UILabel m_formatLabelForDisabled;
    public UIEventListener m_uiEventListener;

    public UISprite m_highlight;
    public UISprite m_selected;
    public UISprite m_shadow;
    public UISprite m_shadowForDrag;

    #endregion

    /// <summary>
    /// Starts true, so the first Update performs a full redraw.
    /// </summary>
    private bool m_IsNeedUpdateAll = true;

    private RenderImage_QueueItemMeta m_meta;

    #endregion

    #region properties

    public RenderImage_QueueItemMeta ItemMeta
    {
        get { return m_meta; }
        set
        {
            // Returning on the same instance keeps the handlers from being subscribed a second
            // time, which would make each notification arrive twice.
            if (m_meta == value)
            {
                return;
            }

            // The old meta is unsubscribed before being replaced, so it can no longer mark this
            // row dirty.
            RemoveEventHander();

            m_meta = value;

            AddEventHandler();

            IsNeedUpdateAll = true;
        }
    }
    public bool IsNeedUpdateAll
    {
        get { return m_IsNeedUpdateAll; }
        set { m_IsNeedUpdateAll = value; }
    }

    /// <summary>
    /// Set by the meta's selection event and cleared in UpdateSelection.
    /// </summary>
    public bool IsNeedUpdateSelectionState { get; set; }

    #endregion

    private void AddEventHandler()
    {
        if (m_meta == null)
        {
            return;
        }
        m_meta.onChanged += HandleChanged;
        m_meta.onSelectionStateChanged += HandleChangedSelectionState;
    }

    private void RemoveEventHander()
    {
        if (m_meta == null)
        {
            return;
        }
        m_meta.onChanged -= HandleChanged;
        m_meta.onSelectionStateChanged -= HandleChangedSelectionState;
    }

    private void HandleChanged()
    {
        IsNeedUpdateAll = true;
    }

    private void HandleChangedSelectionState()
    {
        IsNeedUpdateSelectionState = true;
    }

    /// <summary>
    /// If no meta is assigned by the time Start runs, it returns before wiring any listener, so
    /// ItemMeta has to be set before the first frame for the row to react to input.
    /// </summary>
    public void Start()
    {
        if (m_meta == null)
        {
            return;
        }

        m_highlight.gameObject.SetActive(false);
        m_selected.gameObject.SetActive(false);

        // The format popup opens under the scene object named PanelForOverlayDepth1, looked up by
        // name once here.
        m_formatPopupListRoot.ParentPanelGo = GameObject.Find("PanelForOverlayDepth1");

        // Opening the popup marks this item as being edited, cancelling clears the mark, and
        // choosing a format applies it and then clears the mark in OnSelectFormat.
        m_formatPopupListRoot.onPopup += SetEditingQueueItem;
        m_formatPopupListRoot.onCancel += UnsetEditingQueueItem;
        m_formatPopupListRoot.onSelectMenuItem += OnSelectFormat;

        m_thumbnailUiEventListener.onHover += (go, state) => { UpdateInfoVisibility(state); };

        EventDelegate.Add(m_thumbnail_InProgress_CancelButton.onClick, OnClickRenderCancel);
        EventDelegate.Add(m_saveToEdit.onClick, OnClickSaveToEdit);
        EventDelegate.Add(m_saveToOpen.onClick, OnClickSaveToOpen);
        EventDelegate.Add(m_itemNo_AddToLast.onClick, OnClickAddToLast);
        EventDelegate.Add(m_saveToPath.GetComponent<SBButton>().onClick, OnClickSaveToOpen);

        m_uiEventListener.onHover += CheckHover;
        // Every child listener starts a drag of the whole row and toggles the row highlight, so
        // the row behaves the same wherever on it the pointer is.
        foreach (UIEventListener item in this.transform.GetComponentsInChildren<UIEventListener>())
        {
            item.onDragStart = (go) =>
            {
                UIDragDropItem_RenderImage_QueueItem dragDropItem = GetComponent<UIDragDropItem_RenderImage_QueueItem>();

                // The drag is started on the row's drag-drop component by calling its press
                // handler and then its drag-start handler, in that order.
                dragDropItem.OnPress(true);
                dragDropItem.OnDragStart();
            };
            item.onHover += CheckHover;
        }
    }

    /// <summary>
    /// Unsubscribing here stops the meta from calling into a destroyed row.
    /// </summary>
    private void OnDestroy()
    {
        RemoveEventHander();
    }

    /// <summary>
    /// Entering the row or any child shows the highlight; leaving hides it.
    /// </summary>
    private void CheckHover(GameObject go, bool state)
    {
        m_highlight.gameObject.SetActive(state);
    }

    private void Update()
    {
        // UpdateAll calls UpdateSelection itself, which clears the selection flag, so when both
        // flags are set the second check is skipped.
        if (IsNeedUpdateAll)
        {
            UpdateAll();
        }
        if (IsNeedUpdateSelectionState)
        {
            UpdateSelection();
        }

        if (m_thumbnail_InProgress_Circular.gameObject.activeInHierarchy)
        {
            // The angle drops by 360 degrees per second, one full turn a second; at 60 frames per
            // second each frame subtracts 6 degrees.
            m_thumbnail_InProgress_CircularRotation -= 360.0f * Time.deltaTime;
            m_thumbnail_InProgress_Circular.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, m_thumbnail_InProgress_CircularRotation));
        }
        else
        {
            // Resetting means the spinner starts from zero each time it reappears.
            m_thumbnail_InProgress_CircularRotation = 0.0f;
        }
    }

    private void SetEditingQueueItem()
    {
        // Every edit path clears this again through UnsetEditingQueueItem, whether the edit is
        // applied or abandoned.
        RenderManager.Instance.EditingQueueItem = m_meta.RenderQueueItem;
    }

    private void UnsetEditingQueueItem()
    {
        RenderManager.Instance.EditingQueueItem = null;
    }

    /// <summary>
    /// NotifyChanged raises the meta's onChanged, which marks this row for a full redraw on the
    /// next Update; FlushInfo then passes the updated item to the manager.
    /// </summary>
    private void ApplyChangeSettings()
    {
        m_meta.NotifyChanged();

        RenderManager.Instance.FlushInfo(m_meta.RenderQueueItem);
    }


    private void OnClickRenderCancel()
    {
        // This cancels whatever the manager holds as its current item; the button sits on the
        // in-progress overlay.
        RenderManager.Instance.CancelCurrentQueueItem(true);
    }

    private void OnSelectFormat(SBMenuItem item)
    {
        // The chosen format is derived from the name of the selected menu item.
        RenderPref.ImageFormatT newFormat = RenderPref.GetImageFormatFromExtensionWithDesc(item.name);

        // if is eyesight
        if (m_meta.RenderQueueItem.RenderInfo != null)
        {
            string oldTargetPath = m_meta.RenderQueueItem.RenderInfo.targetFile;
            RenderPref.ImageFormatT existingFormat = m_meta.RenderQueueItem.RenderInfo.config.ImageFormat;
            // Choosing the format already set leaves the path untouched, but the label copy,
            // ApplyChangeSettings and unsetting below still run.
            if (existingFormat != newFormat)
            {
                string newTargetPath;
                if (m_meta.RenderQueueItem.RenderInfo.config.IsAnim) // when animation mode
                {
                    // In animation mode the two PNG formats mean an image sequence whose target is
                    // a directory, as OnClickSaveToOpen also assumes, while other formats target a
                    // single file.
                    bool willBeImageSequence = newFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA || newFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA;
                    bool isAlreadyImageSequence = existingFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA || existingFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA;
                    
                    string dir = Path.GetDirectoryName(oldTargetPath);
                    // Path.GetDirectoryName gives null or empty for a bare file name, in which
                    // case new names are placed in the default user home directory.
                    if (string.IsNullOrEmpty(dir))
                    {
                        dir = StudioPathInfoManager.DefaultUserHomeDirectory;
                    }
                    if (willBeImageSequence && isAlreadyImageSequence) // already image sequence to image sequence
                    {
                        newTargetPath = oldTargetPath;
                    }
                    else if (willBeImageSequence) // movie to image sequence
                    {
                        // create target dir path
                        string tmpTargetDir = Path.Combine(dir, "anim");
                        int i = 2;
                        // Example: if dir/anim exists or is claimed by a render in progress,
                        // dir/anim_2 is tried, then dir/anim_3, and so on until a free name is
                        // found.
                        while (Directory.Exists(tmpTargetDir) || RenderManager.Instance.IsDupPathWithRendersInProgress(tmpTargetDir)) // ディレクトリが存在したらリネーム
                        {
                            tmpTargetDir = Path.Combine(dir, "anim_" + (i++));
                        }
                        newTargetPath = tmpTargetDir;
                    }
                    else if (isAlreadyImageSequence) // image sequence to movie
                    {
                        // Switching to a single file always names it Untitled plus the new
                        // extension in the same directory; if Untitled.ext is taken,
                        // Untitled_2.ext, Untitled_3.ext and so on are tried.
                        string baseName = "Untitled";
                        string fileName;

                        int i = 2;
                        string fileExtension = RenderPref.GetFileExtension(newFormat);
                        fileName = Path.Combine(dir, baseName + fileExtension);

                        while (File.Exists(fileName) || RenderManager.Instance.IsDupPathWithRendersInProgress(fileName))
                        {
                            fileName = Path.Combine(dir, baseName + "_" + (i++) + fileExtension);
                        }
                        newTargetPath = fileName;
                    }
                    else
                    {
                        // Going from one single-file format to another keeps the directory and
                        // base name and swaps only the extension.
                        newTargetPath = Path.ChangeExtension(oldTargetPath, RenderPref.GetFileExtension(newFormat));
                    }
                }
                else // when still image mode
                {
                    newTargetPath = Path.ChangeExtension(oldTargetPath, RenderPref.GetFileExtension(newFormat));
                }
                
                // update the target file name table
                RenderManager.Instance.TargetFileNames.Remove(oldTargetPath);
                RenderManager.Instance.TargetFileNames.Add(newTargetPath);
                
                // set the new format
                m_meta.RenderQueueItem.RenderInfo.config.ImageFormat = newFormat;
                m_meta.RenderQueueItem.RenderInfo.targetFile = newTargetPath;
            }
        }
        // if is pov
        else
        {
            string oldTargetPath = m_meta.RenderQueueItem.PovExporter.conf.filePath;
            // The exporter config stores the format as an extension string, so it is converted to
            // the enum for comparison and converted back when written.
            RenderPref.ImageFormatT existingFormat = RenderPref.GetImageFormatFromExtension(m_meta.RenderQueueItem.PovExporter.conf.ImageFormat);
            if (existingFormat != newFormat)
            {
                var newTargetPath = Path.ChangeExtension(oldTargetPath, RenderPref.GetFileExtension(newFormat));
                
                // update the target file name table
                RenderManager.Instance.TargetFileNames.Remove(oldTargetPath);
                RenderManager.Instance.TargetFileNames.Add(newTargetPath);
                
                // set the new format
                m_meta.RenderQueueItem.PovExporter.conf.ImageFormat = RenderPref.GetFileExtension(newFormat);
                m_meta.RenderQueueItem.PovExporter.conf.filePath = newTargetPath;
            }
        }

        // The disabled label mirrors the popup's value, because UpdateStatus shows that label
        // instead of the popup for every status except None.
        m_formatLabelForDisabled.text = m_formatPopupListRoot.valueLabel.text;

        ApplyChangeSettings();
        UnsetEditingQueueItem();
    }
    

    private void OnClickSaveToEdit()
    {
        SetEditingQueueItem();

        // An animation in a PNG format picks a folder, inside which a fresh anim or anim_N
        // directory is chosen; every other case picks a single file path.
        if (m_meta.RenderQueueItem.RenderInfo != null
            && m_meta.RenderQueueItem.RenderInfo.config.IsAnim
            && (m_meta.RenderQueueItem.RenderInfo.config.ImageFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA
                || m_meta.RenderQueueItem.RenderInfo.config.ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA))
        {
            string imagePath = m_meta.RenderQueueItem.RenderInfo.targetFile;
            string initialDir = Path.GetDirectoryName(imagePath);

            FileBrowserHelper.GetInputImageFolder(initialDir, delegate(string folder)
            {
                if (!string.IsNullOrEmpty(folder))
                {
                    int i = 2;
                    string fileName = Path.Combine(folder, "anim");
                    // The duplicate check here also receives the item's current path, imagePath.
                    while (Directory.Exists(fileName) || RenderManager.Instance.IsDupPathWithRendersInProgress(fileName, imagePath))
                    {
                        fileName = Path.Combine(folder, "anim_" + (i++));
                    }

                    // update the target file name table
                    RenderManager.Instance.TargetFileNames.Remove(imagePath);
                    RenderManager.Instance.TargetFileNames.Add(fileName);
                    
                    m_meta.RenderQueueItem.RenderInfo.targetFile = fileName;
                    // The folder the user picked, not the anim subdirectory inside it, is
                    // remembered as QueueImageSaveDir.
                    RenderPref.Instance.QueueImageSaveDir = folder;
                    ApplyChangeSettings();
                    UnsetEditingQueueItem();
                }
                else
                {
                    UnsetEditingQueueItem();
                }
            });
        }
        else
        {
            string imagePath;
            RenderPref.ImageFormatT format;
            
            // eyesight
            if (m_meta.RenderQueueItem.RenderInfo != null)
            { 
                imagePath = m_meta.RenderQueueItem.RenderInfo.targetFile;
                format = m_meta.RenderQueueItem.RenderInfo.config.ImageFormat;
            }
            // pov-ray
            else
            {
                imagePath = m_meta.RenderQueueItem.PovExporter.conf.filePath;
                format = RenderPref.GetImageFormatFromExtension(m_meta.RenderQueueItem.PovExporter.conf.ImageFormat);
            }

            FileBrowserHelper.GetInputImagePath(imagePath, format, delegate(string newPath)
            {
                if (!string.IsNullOrEmpty(newPath))
                {
                    // When another render already uses the path, a message is shown and its submit
                    // reopens the browser through OnClickSaveToEdit; EditingQueueItem stays set
                    // through the message and the retry.
                    if (RenderManager.Instance.IsDupPathWithRendersInProgress(newPath, imagePath))
                    {
                        OkayWindow okayWindow = OkayWindow.Instantiate(
                            "\"" + newPath + "\"  is already taken by another render. Please choose another name", "File Name Already Taken");
                        okayWindow.onSubmit = delegate(bool ret)
                        {
                            OnClickSaveToEdit();
                        };
                    }
                    else
                    {
                        // update the target file name table
                        RenderManager.Instance.TargetFileNames.Remove(imagePath);
                        RenderManager.Instance.TargetFileNames.Add(newPath);
                        
                        // eyesight
                        if (m_meta.RenderQueueItem.RenderInfo != null)
                        {
                            m_meta.RenderQueueItem.RenderInfo.targetFile = newPath;
                        }
                        // pov-ray
                        else
                        {
                            m_meta.RenderQueueItem.PovExporter.conf.filePath = newPath;
                        }
                        // The chosen file's directory is remembered as QueueImageSaveDir.
                        RenderPref.Instance.QueueImageSaveDir = Path.GetDirectoryName(newPath);
                        ApplyChangeSettings();
                        UnsetEditingQueueItem();
                    }
                }
                else
                {
                    // An empty result, such as a dismissed browser, changes nothing and only
                    // clears the editing mark.
                    UnsetEditingQueueItem();
                }
            });
        }
    }

    private void OnClickSaveToOpen()
    {
        // The output is opened with Process.Start on its path: a directory for a PNG animation,
        // otherwise a file; if it is missing, a message box shows the path instead.
        RenderInfo info = ItemMeta.RenderQueueItem.RenderInfo;

        // eyesight
        if (info != null)
        {
            if (info.config.IsAnim && (info.config.ImageFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA || info.config.ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA))
            {
                if (Directory.Exists(info.targetFile))
                {
                    System.Diagnostics.Process.Start(info.targetFile);
                }
                else
                {
                    OkayWindow.Instantiate("The directory does not exist or has been moved.\n(" + info.targetFile + ")", "Directory Open Failure");
                }
            }
            else
            {
                if (File.Exists(info.targetFile))
                {
                    System.Diagnostics.Process.Start(info.targetFile);
                }
                else
                {
                    OkayWindow.Instantiate("The file does not exist or has been moved.\n(" + info.targetFile + ")", "File Open Failure");
                }
            }
        }
        // pov-ray
        else
        {
            string imagePath = ItemMeta.RenderQueueItem.PovExporter.conf.filePath;
            if (File.Exists(imagePath))
            {
                System.Diagnostics.Process.Start(imagePath);
            }
            else
            {
                OkayWindow.Instantiate("The file does not exist or has been moved.\n(" + imagePath + ")", "File Open Failure");
            }
        }
    }

    private void OnClickAddToLast()
    {
        // If this row is not selected, the selection is replaced by this row alone, so the move
        // below acts on it.
        if (RenderImage_Queue.Current.IsSelectedItem(ItemMeta) == false)
        {
            RenderImage_Queue.Current.ClearSelected();
            RenderImage_Queue.Current.OnClickTableRow(ItemMeta);
        }
        RenderImage_Queue.Current.OnMoveCanceledItemsToLast();
    }

    /// <summary>
    /// The move-to-last button's enabled state is refreshed only for canceled items; UpdateStatus
    /// hides that button for every other status.
    /// </summary>
    public void UpdateSelection()
    {
        IsNeedUpdateSelectionState = false;

        m_selected.gameObject.SetActive(m_meta.IsSelected);
            
        if(m_meta.RenderQueueItem.QueueItemStatus == RenderStatus.Canceled)
        {
            m_itemNo_AddToLast.isEnabled = m_meta.IsEnabledMoveToLast;
        }
    }

    private void UpdateInfoVisibility(bool isOver)
    {
        if (isOver)
        {
            // in the middle of render, keep the in-progress view
            if (!m_thumbnail_InProgress.isVisible)
            {
                m_thumbnail_OnHover.gameObject.SetActive(true);
                m_thumbnail_InProgress.gameObject.SetActive(false);
                m_thumbnail_Completed.gameObject.SetActive(false);
                m_thumbnail_Failed.gameObject.SetActive(false);
                m_textureShadow.gameObject.SetActive(true);
            }
            return;
        }

        // hide all kind of messages
        RenderStatus status = m_meta.RenderQueueItem.QueueItemStatus;
        m_thumbnail_OnHover.gameObject.SetActive(false);
        m_textureShadow.gameObject.SetActive(status != RenderStatus.None);
        switch (status)
        {
            case RenderStatus.None:
                m_thumbnail_InProgress.gameObject.SetActive(false);
                m_thumbnail_Completed.gameObject.SetActive(false);
                m_thumbnail_Failed.gameObject.SetActive(false);
                break;
            case RenderStatus.Ready:
            case RenderStatus.DataExportStarted:
            case RenderStatus.RenderStarted:
                m_thumbnail_InProgress.gameObject.SetActive(true);
                m_thumbnail_Completed.gameObject.SetActive(false);
                m_thumbnail_Failed.gameObject.SetActive(false);
                break;
            case RenderStatus.Finished:
                m_thumbnail_InProgress.gameObject.SetActive(false);
                m_thumbnail_Completed.gameObject.SetActive(true);
                m_thumbnail_Failed.gameObject.SetActive(false);
                break;
            case RenderStatus.Canceled:
                m_thumbnail_InProgress.gameObject.SetActive(false);
                m_thumbnail_Completed.gameObject.SetActive(false);
                m_thumbnail_Failed.gameObject.SetActive(true);
                break;
            // Any status value without a case here throws, so a new RenderStatus member needs its
            // own case.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// A None status leaves the row editable through the edit button and the format popup; every
    /// other status makes it read-only, with the format shown as plain text.
    /// </summary>
    private void UpdateStatus()
    {
        // hide all kind of messages
        UpdateInfoVisibility(false);

        // show normal view and clear status messages
        RenderStatus status = m_meta.RenderQueueItem.QueueItemStatus;
        if (status == RenderStatus.None)
        {
            m_shadow.gameObject.SetActive(false);
            m_saveToEdit.gameObject.SetActive(true);
            m_saveToOpen.gameObject.SetActive(false);
            m_saveToPath.GetComponent<BoxCollider>().enabled = false;
            m_saveToPath.mIsALink = false;
            m_formatPopupListRoot.gameObject.SetActive(true);
            m_formatLabelForDisabled.gameObject.SetActive(false);
        }
        else // if is not none, item view only
        {
            m_shadow.gameObject.SetActive(true);
            m_saveToEdit.gameObject.SetActive(false);
            // The open button is offered only for finished renders.
            m_saveToOpen.gameObject.SetActive(status == RenderStatus.Finished);
            if (status == RenderStatus.Finished)
            {
                m_saveToPath.GetComponent<BoxCollider>().enabled = false;
                m_saveToPath.mIsALink = false;
            }
            else
            {
                m_saveToPath.GetComponent<BoxCollider>().enabled = false;
                m_saveToPath.mIsALink = false;
            }
            m_formatPopupListRoot.gameObject.SetActive(false);
            m_formatLabelForDisabled.gameObject.SetActive(true);
        }

        // add to last is only for canceled
        if (status == RenderStatus.Canceled)
        {
            // A canceled item whose data files are missing cannot be moved to last, and its
            // overlay reads Missing Files rather than Failed.
            m_itemNo_AddToLast.gameObject.SetActive(!m_meta.IsDataFileMissing);

            m_thumbnail_Failed_Label.text = m_meta.IsDataFileMissing ? "Missing Files" : "Failed";
        }
        else
        {
            m_itemNo_AddToLast.gameObject.SetActive(false);
        }
    }

    public void UpdateDragShadow()
    {
        RenderStatus status = m_meta.RenderQueueItem.QueueItemStatus;
        // The drag shadow shows only while the queue is dragging and only on items whose status is
        // not None.
        m_shadowForDrag.gameObject.SetActive(RenderImage_Queue.Current.IsDragging && status != RenderStatus.None);
    }

    private void UpdateAll()
    {
        // The flag is cleared before redrawing, so a change notified while the redraw runs
        // triggers another redraw on the next frame.
        IsNeedUpdateAll = false;

        UpdateSelection();

        // The row number is the 1-based position in the queue list; a meta missing from the list
        // gets IndexOf -1 and shows 0.
        m_itemNo.text = (m_queue.m_queueuItemMetaList.IndexOf(m_meta) + 1).ToString();

        m_texture.mainTexture = m_meta.RenderQueueItem.CachedTexture;
        if (m_texture.mainTexture != null)
        {
            // Example: a 136 by 96 widget leaves 120 by 80; a 640 by 480 texture gives ratios 5.33
            // and 6, so height limits it and it is drawn 106 by 80.
            float thumbnailWidth = m_thumbnailWidget.width - 16; // 16 is margin
            float thumbnailHeight = m_thumbnailWidget.height - 16;
            
            float widthRatio = m_texture.mainTexture.width/thumbnailWidth;
            float heightRatio = m_texture.mainTexture.height/thumbnailHeight;

            // The larger ratio marks the side that overflows most; that side is fitted exactly and
            // the other is scaled by the same factor, keeping the aspect ratio.
            if (widthRatio > heightRatio)
            {
                m_texture.width = (int)thumbnailWidth;
                m_texture.height = (int)(m_texture.mainTexture.height * (thumbnailWidth / m_texture.mainTexture.width));
            }
            else
            {
                m_texture.width = (int)(m_texture.mainTexture.width * (thumbnailHeight / m_texture.mainTexture.height));
                m_texture.height = (int)thumbnailHeight;
            }
        }
        else
        {
            Debug.Log("queue item texture is null");
        }

        // The bottom separator is hidden only on the last row, and only while the queue shows a
        // scroll bar.
        bool isLast = m_queue.IsVisibleScrollBar() && m_queue.m_queueuItemMetaList.Last() == m_meta;
        this.transform.Find("BottomLine").gameObject.SetActive(!isLast);

        string fileName;
        string rendererTypeName;

        // if is eyesight
        if (m_meta.RenderQueueItem.RenderInfo != null)
        {
            fileName = m_meta.RenderQueueItem.RenderInfo.config.IOPath;
            rendererTypeName = m_meta.RenderQueueItem.RenderInfo.config.IsAnim ? "Animation" : "PhotoReal";
        }
        // if is pov
        else
        {
            fileName = m_meta.RenderQueueItem.PovExporter.conf.ioPath;
            rendererTypeName = "POV-Ray";
        }

        // An empty source path is shown as Untitled Model; otherwise only its file name is shown,
        // without directories.
        if (string.IsNullOrEmpty(fileName))
        {
            fileName = "Untitled Model";
        }
        else
        {
            fileName = Path.GetFileName(fileName);
        }

        m_thumbnail_OnHover_IoFileName.text = fileName;
        m_thumbnail_OnHover_RendererName.text = rendererTypeName;

        UpdateStatus();

        UpdateDragShadow();

        RenderPref.RendererT rendererType = m_meta.RenderQueueItem.RendererType;
        List<string> list = RenderPref.GetImageFormatOptionList(rendererType, true);
        // The format choices offered depend on the item's renderer type.
        m_formatPopupListRoot.subItems = list;

        RenderPref.ImageFormatT imageFormat;
        RenderPref.RendererT renderer;
        if (rendererType == RenderPref.RendererT.POVRay)
        {
            PovConfig config = m_meta.RenderQueueItem.PovExporter.conf;
            m_size.text = config.ImageWidth.ToString() + " x " + config.ImageHeight.ToString();
            m_saveToPath.text = config.filePath;
            imageFormat = RenderPref.GetImageFormatFromExtension(config.ImageFormat);
            renderer = RenderPref.RendererT.POVRay;
        }
        else
        {
            RenderInfo info = m_meta.RenderQueueItem.RenderInfo;
            m_size.text = info.config.ImageWidth.ToString() + " x " + info.config.ImageHeight.ToString();
            m_saveToPath.text = info.targetFile;
            imageFormat = info.config.ImageFormat;
            renderer = RenderPref.RendererT.Eyesight;
        }

        // For a finished item the path label's collider is sized to the printed text and shifted
        // by half the width difference; printed text 200 wide in a 300-wide label gives center.x
        // of -50.
        if (m_meta.RenderQueueItem.QueueItemStatus == RenderStatus.Finished)
        {
            BoxCollider boxCollider = m_saveToPath.GetComponent<BoxCollider>();
            boxCollider.size = m_saveToPath.printedSize;
            Vector3 center = boxCollider.center;
            center.x = (boxCollider.size.x - m_saveToPath.width)/2.0f;
            boxCollider.center = center;
        }
        // Both the popup's label and the read-only label get the same format description.
        m_formatPopupListRoot.valueLabel.text = RenderPref.ImageFormatDesc(imageFormat, renderer);
        m_formatLabelForDisabled.text = m_formatPopupListRoot.valueLabel.text;
    }
}
