/*
 * Drives a launcher page that brings the local install up to the server's version and then starts
 * the app. Each frame, Update waits until the network repository reports valid version info. It
 * then compares server and local versions once and queues a full package and/or data patches, and
 * updateUpdatingItem takes them one at a time. Download and unzip or patch callbacks only set
 * shared fields and raise isNeedUpdateState, so the widgets change only in updateState, which
 * Update calls. The button becomes Launch when the queue empties, or Retry after an error; Retry
 * clears the flags so the next Update repeats the whole check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

using UnityEngine;

public class Launcher_Page2 : MonoBehaviour
{
    /// <summary>
    /// Item whose download or install is in progress; null once the queue is exhausted.
    /// </summary>
    private UpdateItem updatingItem = null;
    private UILabel msgLabel = null;
    private UILabel remainingTimeLabel = null;
    private UIProgressBar progressBar = null;

    private UIScrollView m_releaseNoteScrollView = null;

    private UIButton updatingBtn = null;
    private UILabel updatingBtnLabel = null;

    /// <summary>
    /// FIFO queue of pending items, filled once per check in Update and consumed from index 0 by
    /// updateUpdatingItem.
    /// </summary>
    private List<UpdateItem> updateWaitingList = new List<UpdateItem>();
    private VersionInfoForServer serverVersion = null;
    private VersionInfoForClient localVersion = null;

    /// <summary>
    /// Set once the network repository has valid version info; until then Update only refreshes the
    /// local version and the UI.
    /// </summary>
    private bool isReadyToCheckVersionInfo = false;
    /// <summary>
    /// Keeps the comparison and queue building in Update to a single pass per attempt.
    /// </summary>
    private bool isCheckedVersionInfo = false;
    private bool isCompleteUpdate = false;
    private bool isAbortWithError = false;
    private bool isTerminated = false;

    private string remainingTimeString = "calculating time...";
    private string msgString = "Downloading...";

    /// <summary>
    /// Starts just below zero so that a first reported progress of 0 differs from it and still
    /// passes the equality check in OnUpdateProgressForDownload.
    /// </summary>
    private float updateProgressValue = -0.001f;

    /// <summary>
    /// Runs for the page's whole life; startTime marks, in its milliseconds, the start of the
    /// current download or install phase for the time estimate.
    /// </summary>
    private Stopwatch sw = Stopwatch.StartNew();
    private long startTime = 0;

    private NetworkRepository networkRepository;
    private LocalRepository localRepository;

    /// <summary>
    /// Dirty flag set by callbacks and consumed in Update, which is the only place updateState is
    /// called.
    /// </summary>
    private bool isNeedUpdateState = false;
    
	/// <summary>
	/// Copies the shared strings and progress value into the widgets. It re-enables the button in
	/// the two end states, complete (Launch) or error (Retry), and gives the message label the same
	/// right-anchor offset in both.
	/// </summary>
	private void updateState()
    {
        remainingTimeLabel.text = remainingTimeString;
        msgLabel.text = msgString;
        progressBar.value = updateProgressValue;

        if (isCompleteUpdate)
        {
            updatingBtnLabel.text = "Launch";
            updatingBtn.GetComponent<Collider>().enabled = true;

			updatingBtn.SetState(UIButtonColor.State.Normal, false);
            msgLabel.rightAnchor.absolute = 220;

            updatingBtnLabel.color = Color.white;
        }
        else if (isAbortWithError)
        {
            updatingBtnLabel.text = "Retry";
            updatingBtn.GetComponent<Collider>().enabled = true;

			updatingBtn.SetState(UIButtonColor.State.Normal, false);
            msgLabel.rightAnchor.absolute = 220;

            updatingBtnLabel.color = Color.white;
        }

    }

    /// <summary>
    /// Download progress callback, passed as a fraction from 0 to 1. Remaining time is elapsed time
    /// scaled by (1 - p) / p; e.g. p = 0.25 after 60000 ms gives 0.75 * 60000 / 0.25 = 180000 ms,
    /// which is 3 min.
    /// </summary>
    private void OnUpdateProgressForDownload(float percentage)
    {
        if (Single.IsNaN(percentage))
            return;

        // Below 1% the estimate divides by a tiny fraction and would be meaningless, so a
        // placeholder is shown.
        if (percentage < 0.01f)
            remainingTimeString = "calculating time...";
        else
        {
            int remainingMinute = (int)(((1f - percentage) * (sw.ElapsedMilliseconds - startTime)) / percentage / 60000);
            if (remainingMinute == 0)
                remainingTimeString = "less than 1 min left";
            else
                remainingTimeString = string.Empty + remainingMinute + " min left";
        }

        // An unchanged value skips the refresh flag; the new time string is then shown only at the
        // next flagged refresh.
        if (updateProgressValue == percentage)
            return;

        updateProgressValue = percentage;
        isNeedUpdateState = true;
    }

	/// <summary>
	/// Completion of a full-package download. On success, old temporary files are removed and the
	/// archive is unzipped into the app folder on a new thread; on failure the page goes straight
	/// to the error state.
	/// </summary>
	private void OnCompleteDownloadAllInOne(bool state, string downloadPath)
	{
		if(state)
		{
			StudioLauncherLib.removeOldTmp ();

			UnzipWorker unzipWorker = new UnzipWorker(downloadPath, StudioLauncherLib.AppFolderPath, delegate(bool isSuccess) {
				// After OnApplicationQuit nothing more is written to version info or the UI state.
				if(isTerminated)
					return;

				if(isSuccess == false)
				{
                    setAbortedWithError();

					isNeedUpdateState = true;

					return;
				}

                // A failure to change executable permissions is only logged and does not stop the
                // update.
                try
                {
                    StudioLauncherLib.changePermissionOfExecutable();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.Log(e);
                }

                // On a first install there may be no local version yet, so it is read again after
                // the unzip.
                if (localVersion == null)
                    localVersion = localRepository.getVersionInfo();

                // The full package sets both the package version and the current version to the
                // server's; the record is saved and read back before the next queued item starts.
                localVersion.allInOneVersion = serverVersion.VersionOfAllInOne;
                localVersion.version = serverVersion.VersionOfAllInOne;
                localRepository.UpdateVersionInfo(localVersion);

                localVersion = localRepository.getVersionInfo();

                updateProgressValue = 1;
                updateUpdatingItem();
			}, true);

			// Resets the phase start so the install estimate measures unzip time only, not the
			// download before it.
			startTime = sw.ElapsedMilliseconds;

			unzipWorker.onProgressChanged += delegate(float percentage) 
			{
				if(Single.IsNaN(percentage))
                    return;
				
				updateProgressValue = percentage;
				msgString = "Installing...";
				
				if(percentage < 0.01f)
					remainingTimeString = "calculating time...";
				else
				{
                    int remainingMinute = (int)(((1f - percentage) * (sw.ElapsedMilliseconds - startTime)) / percentage / 60000);
                    if (remainingMinute == 0)
                        remainingTimeString = "less than 1 min left";
                    else
                        remainingTimeString = string.Empty + remainingMinute + " min left";
				}
				
				isNeedUpdateState = true;
			};
			
			// Unzipping runs off the main thread; its callbacks only set fields, and the widgets
			// change later in Update.
			Thread newThead = new Thread(unzipWorker.doWork);
			newThead.Start();
		}        
		else
		{
			setAbortedWithError();
		}
        
        isNeedUpdateState = true;
	}

    /// <summary>
    /// The page shows that the update stopped on an error.
    /// </summary>
    private void setAbortedWithError()
    {
        isAbortWithError = true;

        msgString = "Unknown Error";
        remainingTimeString = "Updating is aborted";
    }

    /// <summary>
    /// Completion of a patch download. Mirrors the full-package path, but applies the patch with
    /// PatchWorker and sends an exception log if applying fails.
    /// </summary>
    private void OnCompleteDownloadUpdatingData(bool state, string downloadPath)
    {
        if (state)
        {
            var patchWorker = new PatchWorker(downloadPath, StudioLauncherLib.AppFolderPath, delegate(bool isSuccess) {
                if (isTerminated)
                    return;

                if (isSuccess == false)
                {
                    setAbortedWithError();

                    isNeedUpdateState = true;
                    EventTrackingHelper.Instance.sendExceptionLog();

                    return;
                }

                // Permission-change failures are ignored here without logging.
                try
                {
                    StudioLauncherLib.changePermissionOfExecutable();
                }
                catch
                {

                }

                // Only a DataPatch item moves the local version, setting both version and
                // lastlyUpdated to the item's date; the record is saved in every successful case.
                if (updatingItem.updateItemType == UpdateItemT.DataPatch)
                {
                    localVersion.version = updatingItem.versionDate;
                    localVersion.lastlyUpdated = localVersion.version;
                }

                localRepository.UpdateVersionInfo(localVersion);

                updateProgressValue = 1;

                updateUpdatingItem();
            }, true);

            startTime = sw.ElapsedMilliseconds;

            patchWorker.onProgressChanged += delegate(float percentage) {
                msgString = "Updating...";

                if (Single.IsNaN(percentage))
                    return;

                updateProgressValue = percentage;

                if (percentage < 0.01f)
                    remainingTimeString = "calculating time...";
                else
                {
                    int remainingMinute = (int)(((1f - percentage) * (sw.ElapsedMilliseconds - startTime)) / percentage / 60000);
                    if (remainingMinute == 0)
                        remainingTimeString = "less than 1 min left";
                    else
                        remainingTimeString = string.Empty + remainingMinute + " min left";
                }

                isNeedUpdateState = true;
            };

            Thread newThead = new Thread(patchWorker.doWork);
            newThead.Start();
        }
        else
        {
            setAbortedWithError();
        }
        
        isNeedUpdateState = true;
    }


    /// <summary>
    /// Pops the next queued item and starts its download, with progress and completion routed to
    /// the handlers above. With an empty queue it marks the update complete and shows the local
    /// version. Any other item type starts nothing, and no further item is taken.
    /// </summary>
    private void updateUpdatingItem()
    {
        isNeedUpdateState = true;

        if(updateWaitingList.Count == 0)
        {
            updatingItem = null;

            msgString ="Current Version: " + localVersion.version;
            remainingTimeString= string.Empty;

            isCompleteUpdate = true;

            isNeedUpdateState = true;

            return;
        }
        
        updatingItem = updateWaitingList[0];
        updateWaitingList.RemoveAt(0);
            
        switch(updatingItem.updateItemType)
        {
        case UpdateItemT.AllInOne:
            networkRepository.downloadAllInOne(updatingItem.versionDate, 
                new NetworkRepository.FloatCallback(this.OnUpdateProgressForDownload), 
                new NetworkRepository.BoolStringCallback(this.OnCompleteDownloadAllInOne));
            break;

        case UpdateItemT.DataPatch:
            networkRepository.downloadPatch(updatingItem.versionDate, 
                new NetworkRepository.FloatCallback(this.OnUpdateProgressForDownload), 
                new NetworkRepository.BoolStringCallback(this.OnCompleteDownloadUpdatingData));
            break;
        }

        // Marks the start of the download phase for the remaining-time estimate.
        startTime = sw.ElapsedMilliseconds;
    }

    /// <summary>
    /// Button handler. In the error state it resets every flag and the queue, so the next Update
    /// repeats the version check from the start; otherwise it launches, passing true when
    /// patcherUpdate.zip exists in the app folder.
    /// </summary>
    private void OnClickLaunch()
    {
        if (isAbortWithError)
        {
            isAbortWithError = false;

            updateWaitingList.Clear();

            isReadyToCheckVersionInfo = false;
            isCheckedVersionInfo = false;
            isCompleteUpdate = false;
            isAbortWithError = false;
            isTerminated = false;

            init();

            updatingBtn.GetComponent<Collider>().enabled = false;

			updatingBtn.SetState(UIButtonColor.State.Disabled, false);
            remainingTimeString = "calculating time...";
            msgString = "Downloading...";

            updatingBtnLabel.text = "Updating";
        }
        else
        {
            string updateInfo = StudioLauncherLib.AppFolderPath + "patcherUpdate.zip";
            if (File.Exists(updateInfo))
                StudioLauncherLib.Launch(true);
            else
                StudioLauncherLib.Launch(false);
        }
    }

    /// <summary>
    /// Disables the button and flags a refresh; used at start and on retry.
    /// </summary>
    private void init()
    {
        isNeedUpdateState = true;
        updatingBtn.SetState(UIButtonColor.State.Disabled, false);
    }

    /// <summary>
    /// Resolves widgets by fixed child names under Contents; the button label is taken from
    /// Contents/Label, not from under the button.
    /// </summary>
    private void getChildComponents()
    {
        var contents = transform.Find("Contents");
        
        var progressBox = contents.Find("ProgressBox");
        
        progressBar = progressBox.Find("ProgressBar").GetComponent<UIProgressBar>();
        remainingTimeLabel = progressBox.transform.Find("RemainingTimeLabel").GetComponent<UILabel>();
        msgLabel = progressBox.transform.Find("MsgLabel").GetComponent<UILabel>();

        m_releaseNoteScrollView = contents.Find("ReleaseNoteArea").Find("ScrollView").GetComponent<UIScrollView>();

        updatingBtn = contents.Find("Updating").GetComponent<UIButton> ();
        updatingBtnLabel = contents.Find ("Label").GetComponent<UILabel>();

        EventDelegate.Add(updatingBtn.onClick, new EventDelegate.Callback(OnClickLaunch));
    }

    private void Awake()
    {
        // Fixes the window at 480x480 windowed, which matches the 480 width used to lay out
        // release notes.
        Screen.SetResolution(480, 480, false);
    }
    
	private void Start ()
    {
        // The release-note panel stays disabled from Start until the first screen-resize event
        // turns it on.
        UICamera.onScreenResize += delegate() { 
            m_releaseNoteScrollView.transform.GetComponent<UIPanel>().enabled = true;

        };

        this.getChildComponents ();

        m_releaseNoteScrollView.transform.GetComponent<UIPanel>().enabled = false;
            networkRepository = NetworkRepository.Instance;
            localRepository = LocalRepository.Instance;
        init ();
    }

    /// <summary>
    /// Per-frame state machine: wait for server version info, build the queue once, start the first
    /// item, and apply any flagged UI refresh.
    /// </summary>
    private void Update()
    {
        if(isReadyToCheckVersionInfo == false && networkRepository.IsVersionInfoValid)
        {
            isReadyToCheckVersionInfo = true;
            isNeedUpdateState = true;
        }

        if(isReadyToCheckVersionInfo == false)
        {
            localVersion = localRepository.getVersionInfo();
            
            if(isNeedUpdateState)
            {
                isNeedUpdateState = false;
                updateState();
            }
            
            return;                
        }        

        if(isCheckedVersionInfo == false)
        {
			serverVersion = networkRepository.getVersionInfo ();
            localVersion = localRepository.getVersionInfo();

            // With no local install, or with a local version the server reports as not valid, the
            // queue is the server's full package followed by every patch newer than it.
            if(localVersion == null && serverVersion != null)
            {
                UpdateItem item = new UpdateItem();
                item.updateItemType = UpdateItemT.AllInOne;
                item.versionDate = serverVersion.VersionOfAllInOne;
                
                updateWaitingList.Add(item);
                this.addPatchInfoToTextList(item.versionDate);
                
                var versionDates = serverVersion.getNewVersionDates(serverVersion.VersionOfAllInOne);
                foreach (var versionDate in versionDates)
                {
                    item = new UpdateItem();
                    item.updateItemType = UpdateItemT.DataPatch;
                    item.versionDate = versionDate;
                    
                    updateWaitingList.Add(item);
                    this.addPatchInfoToTextList(versionDate);
                }
            }
            else if(serverVersion != null)
            {


                if (!serverVersion.isMyVersionIsValid (localVersion.version))
                {
                    UpdateItem item = new UpdateItem();
                    item.updateItemType = UpdateItemT.AllInOne;
                    item.versionDate = serverVersion.VersionOfAllInOne;
                    
                    updateWaitingList.Add(item);
                    this.addPatchInfoToTextList(item.versionDate);
                    
                    var versionDates = serverVersion.getNewVersionDates(serverVersion.VersionOfAllInOne);
                    foreach (var versionDate in versionDates)
                    {
                        item = new UpdateItem();
                        item.updateItemType = UpdateItemT.DataPatch;
                        item.versionDate = versionDate;

                        updateWaitingList.Add(item);
                        this.addPatchInfoToTextList(versionDate);
                    }
               }

               else
               {
                        var versionDates = serverVersion.getNewVersionDates(localVersion.version);
                        foreach (var versionDate in versionDates)
                        {
                            UpdateItem item = new UpdateItem();
                            item.updateItemType = UpdateItemT.DataPatch;
                            item.versionDate = versionDate;

                            updateWaitingList.Add(item);
                            this.addPatchInfoToTextList(versionDate);
                        }

                }

            }

            isCheckedVersionInfo = true;
            isNeedUpdateState = true;
            
            this.updateUpdatingItem();
        }
            
        if(isNeedUpdateState)
        {
            isNeedUpdateState = false;
            updateState();
        }
    }
    
	/// <summary>
	/// Instantiates a label prefab from Resources under the scroll view at basePosition plus yDiff,
	/// indenting "Item" prefabs by 15. It then lowers yDiff by the label height plus 3; e.g. a
	/// 20-high label moves yDiff from 0 to -23 for the next label.
	/// </summary>
	private void addItemToReleaseNote(string prefabName, string text, 
                                      Vector3 basePosition, ref float yDiff)
    {
        float yPadding = 3f;
        float localXOffset = prefabName.Equals("Item") ? 15f : 0f;
        
        var label = (UnityEngine.Object.Instantiate(Resources.Load(prefabName)) as GameObject).GetComponent<UILabel>();
        label.text = text;
        label.transform.SetParent(m_releaseNoteScrollView.transform);
        label.transform.localScale = Vector3.one;
        label.transform.localPosition = (basePosition + new Vector3(localXOffset, yDiff, 0));
        yDiff -= (label.height + yPadding);        
    }
    
    /// <summary>
    /// Appends one version's release notes below what is already in the scroll view, starting at
    /// the negative of its current content height. Headings are singular or plural by count, and
    /// empty categories are skipped.
    /// </summary>
    private void addPatchInfoToTextList(Version_Date versionDate)
    {
        float initialYDiff = 0 - m_releaseNoteScrollView.bounds.size.y;
        float width = 480;
        float paddingOfXAxis = 20f;
        
        // Left-aligns notes at x = -480/2 + 20 = -220 in the view's local space.
        var basePosition = Vector3.zero + new Vector3(-width / 2 + paddingOfXAxis, 0, 0);
        
        string contents = "\nVersion " + versionDate.ToString() + " Release Notes";
        addItemToReleaseNote("Version", contents, basePosition, ref initialYDiff);
        
        if (versionDate.FeatureInfos.Count > 0){
            contents = (versionDate.FeatureInfos.Count > 1) ? "Features" : "Feature";
            addItemToReleaseNote("Section", contents, basePosition, ref initialYDiff);
        
            foreach (string info in versionDate.FeatureInfos) {
                addItemToReleaseNote("Item", info, basePosition, ref initialYDiff);
            }
        }
        
        if (versionDate.BugInfos.Count > 0){
            contents = (versionDate.BugInfos.Count > 1) ? "Bug Fixes" : "Bug Fix";
            addItemToReleaseNote("Section", contents, basePosition, ref initialYDiff);
            
            foreach (string info in versionDate.BugInfos) {
                addItemToReleaseNote("Item", info, basePosition, ref initialYDiff);
            }
        }

        if (versionDate.ImprovementInfos.Count > 0){
            contents = (versionDate.ImprovementInfos.Count > 1) ? "Improvements" : "Improvement";
            addItemToReleaseNote("Section", contents, basePosition, ref initialYDiff);
            
            foreach (string info in versionDate.ImprovementInfos) {
                addItemToReleaseNote("Item", info, basePosition, ref initialYDiff);
            }
        }
        
        // Recomputes scroll bounds and position after the labels are added.
        m_releaseNoteScrollView.UpdatePosition();
		m_releaseNoteScrollView.ResetPosition();
    }
    
	/// <summary>
	/// Sets isTerminated so pending worker callbacks return early, and stops the network
	/// repository.
	/// </summary>
	private void OnApplicationQuit()
    {
        isTerminated = true;
        networkRepository.Terminate();
    }    
}
