using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using LitJson;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// The render queue and the photo-real renderer. A queued job keeps a copy of the model as it was
/// when queued (an .io file in the queue folder) and its settings beside it (an .info file of the
/// same name), so the queue outlives the program. Jobs wait with status None, run one at a time
/// (Ready while the copy loads, DataExportStarted while the scene is written, RenderStarted while
/// the renderer runs) and end Finished or Canceled in the done list. POV-Ray jobs go through
/// their PovExporter; photo-real jobs through DoRender, which starts the renderer program on the
/// exported scene.
/// </summary>
public class RenderManager : MonoBehaviour
{
	public delegate void VoidDelegate();
	public VoidDelegate onChangeQueueList;
	public VoidDelegate onChangeQueueProgress;
	public VoidDelegate onChangeQueuePaused;
	public VoidDelegate onChangeShouldShowQueueDone;

	const string LightPresetFileName = "LightPresets.txt";
	const string CameraPresetFileName = "CameraPresets.txt";

	static RenderManager s_instance = null;

	public static RenderManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("RenderManager");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<RenderManager>();
				s_instance.init();
			}
			return s_instance;
		}
	}

	public List<RenderQueueItem> m_renderQueueToDo = new List<RenderQueueItem>();
	public List<RenderQueueItem> m_renderQueueDone = new List<RenderQueueItem>();

	public Dictionary<string, RenderBackgroundAndLightConfig> m_RendererConfigDic_Light = new Dictionary<string, RenderBackgroundAndLightConfig>();
	public Dictionary<string, RenderCameraConfig> m_RendererConfigDic_Camera = new Dictionary<string, RenderCameraConfig>();

	/// <summary>
	/// Image paths that renders not yet finished will write, so no two renders pick one path.
	/// </summary>
	public HashSet<string> TargetFileNames = new HashSet<string>();

	/// <summary>
	/// A waiting job whose settings are being edited; the queue does not start it meanwhile.
	/// </summary>
	public RenderQueueItem EditingQueueItem { get; set; }

	public bool IsQueuePausedByFileLoad { get; set; }

	bool m_isPaused = true;
	bool m_wasRunningBeforeFileLoad = false;
	RenderQueueItem m_currentItem = null;
	Coroutine m_currentCoroutine = null;
	List<RenderInfo> m_finishedImmediateRenders = new List<RenderInfo>();
	Dictionary<RenderInfo, bool> m_reportingRenders = new Dictionary<RenderInfo, bool>();
	static object s_syncRoot = new object();

	void init()
	{
		LoadPresets();
		LoadQueue();
	}

	#region queue state

	/// <summary>
	/// Unpausing starts the queue; a queue left with nothing to do pauses by itself.
	/// </summary>
	public bool IsPaused
	{
		get { return m_isPaused; }
		set
		{
			if (m_isPaused == value)
				return;
			m_isPaused = value;
			if (onChangeQueuePaused != null)
				onChangeQueuePaused();
		}
	}

	/// <summary>
	/// Whether the "queue done" mark is still to be shown; kept in the render preferences.
	/// </summary>
	public bool ShouldShowQueueDone
	{
		get { return RenderPref.Instance.ShouldShowQueueDone; }
		set
		{
			if (RenderPref.Instance.ShouldShowQueueDone == value)
				return;
			RenderPref.Instance.ShouldShowQueueDone = value;
			if (onChangeShouldShowQueueDone != null)
				onChangeShouldShowQueueDone();
		}
	}

	/// <summary>
	/// Done jobs first, then the jobs to do in the order they will run.
	/// </summary>
	public List<RenderQueueItem> RenderQueueFullList()
	{
		List<RenderQueueItem> list = new List<RenderQueueItem>(m_renderQueueDone);
		list.AddRange(m_renderQueueToDo);
		return list;
	}

	public bool IsExistQueueToDo()
	{
		return m_renderQueueToDo.Count > 0;
	}

	public bool IsExistQueueDone()
	{
		return m_renderQueueDone.Count > 0;
	}

	/// <summary>
	/// True when a render not yet finished will write path; exceptPath (the job's own path) does
	/// not count.
	/// </summary>
	public bool IsDupPathWithRendersInProgress(string path, string exceptPath = null)
	{
		if (exceptPath != null && path == exceptPath)
			return false;
		return TargetFileNames.Contains(path);
	}

	#endregion

	#region queue edits

	/// <summary>
	/// Queues a job on the model open now: a copy of the model and the job's settings are saved
	/// to the queue folder.
	/// </summary>
	public void AddQueueItem(RenderQueueItem item)
	{
		string queueDir = StudioPathInfoManager.RenderQueueCachedDataDirectory;
		if (!Directory.Exists(queueDir))
			Directory.CreateDirectory(queueDir);

		string baseName = DateTime.Now.ToString("yyyyMMddHHmmssfff");
		string ioPath = Path.Combine(queueDir, baseName + ".io");
		int dup = 1;
		while (File.Exists(ioPath) || File.Exists(Path.ChangeExtension(ioPath, ".info")))
			ioPath = Path.Combine(queueDir, baseName + "_" + (dup++) + ".io");

		item.LDrawFilePath = ioPath;
		LDrawFile loadedFile = BelleMex.Instance.LoadedFile;
		if (loadedFile != null)
		{
			try
			{
				using (Ionic.Zip.ZipFile zipFile = BelleMex.Instance.getZipFileForLDrawFile(loadedFile))
				{
					zipFile.Save(ioPath);
				}
				item.IsLdrawCopied = true;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		item.SetQueueItemStatus(RenderStatus.None, true);
		if (item.RenderInfo != null)
			item.RenderInfo.status = RenderStatus.None;
		m_renderQueueToDo.Add(item);
		FlushInfo(item);
		// The row's thumbnail is the render window's preview, when the job comes from it.
		if (RenderImageWindow.Current != null)
			RenderImageWindow.Current.m_preview.CreateQueueItemTexture(item, 256, 256);

		NotifyQueueList();
		if (IsPaused && !IsQueuePausedByFileLoad)
			IsPaused = false;
	}

	/// <summary>
	/// Writes the job's settings and status to its .info file.
	/// </summary>
	public void FlushInfo(RenderQueueItem item)
	{
		if (string.IsNullOrEmpty(item.LDrawFilePath))
			return;
		try
		{
			JsonData data = new JsonData();
			data["type"] = item.RenderInfo != null ? RenderPref.RendererT.Eyesight.ToString() : RenderPref.RendererT.POVRay.ToString();
			data["status"] = item.QueueItemStatus.ToString();
			data["info"] = item.RenderInfo != null ? item.RenderInfo.ToString() : item.PovExporter.conf.ToString();
			File.WriteAllText(Path.ChangeExtension(item.LDrawFilePath, ".info"), data.ToJson());
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Removes the rows at the given indexes of RenderQueueFullList; a running job is stopped first.
	/// </summary>
	public void DeleteQueueItems(List<int> indexes)
	{
		List<RenderQueueItem> fullList = RenderQueueFullList();
		List<RenderQueueItem> toDelete = new List<RenderQueueItem>();
		foreach (int index in indexes)
		{
			if (index >= 0 && index < fullList.Count)
				toDelete.Add(fullList[index]);
		}
		DeleteItems(toDelete);
	}

	public void DeleteCompleted()
	{
		List<RenderQueueItem> toDelete = new List<RenderQueueItem>();
		foreach (RenderQueueItem item in m_renderQueueDone)
		{
			if (item.QueueItemStatus == RenderStatus.Finished)
				toDelete.Add(item);
		}
		DeleteItems(toDelete);
	}

	public void DeleteAll()
	{
		DeleteItems(RenderQueueFullList());
	}

	void DeleteItems(List<RenderQueueItem> items)
	{
		if (items.Count == 0)
			return;
		if (m_currentItem != null && items.Contains(m_currentItem))
			CancelCurrentQueueItem(false);

		foreach (RenderQueueItem item in items)
		{
			m_renderQueueToDo.Remove(item);
			m_renderQueueDone.Remove(item);
			if (item.QueueItemStatus != RenderStatus.Finished)
				TargetFileNames.Remove(TargetPath(item));
			DeleteQueueFiles(item);
		}
		NotifyQueueList();
		CheckQueueEmpty();
	}

	/// <summary>
	/// Puts the waiting jobs of items right before target (at the end when target is null or
	/// not waiting), in the order given.
	/// </summary>
	public void MoveQueueItems(List<RenderQueueItem> items, RenderImage_QueueItemMeta target)
	{
		RenderQueueItem targetItem = target != null ? target.RenderQueueItem : null;
		List<RenderQueueItem> moving = new List<RenderQueueItem>();
		foreach (RenderQueueItem item in items)
		{
			if (item != m_currentItem && item.QueueItemStatus == RenderStatus.None && m_renderQueueToDo.Contains(item))
				moving.Add(item);
		}
		if (moving.Count == 0 || moving.Contains(targetItem))
			return;

		foreach (RenderQueueItem item in moving)
			m_renderQueueToDo.Remove(item);
		int insertIndex = targetItem != null ? m_renderQueueToDo.IndexOf(targetItem) : -1;
		if (insertIndex < 0)
			insertIndex = m_renderQueueToDo.Count;
		// Nothing is put before the job that runs now.
		if (m_currentItem != null && insertIndex <= m_renderQueueToDo.IndexOf(m_currentItem))
			insertIndex = m_renderQueueToDo.IndexOf(m_currentItem) + 1;
		m_renderQueueToDo.InsertRange(insertIndex, moving);
		NotifyQueueList();
	}

	/// <summary>
	/// Queues canceled jobs again at the end, when their model copy is still there.
	/// </summary>
	public void MoveQueueItemsToLast(List<RenderQueueItem> items)
	{
		bool moved = false;
		foreach (RenderQueueItem item in items)
		{
			if (item.QueueItemStatus != RenderStatus.Canceled || !m_renderQueueDone.Contains(item))
				continue;
			if (!File.Exists(item.LDrawFilePath))
				continue;
			m_renderQueueDone.Remove(item);
			item.IsRenderInputFormatCreated = false;
			item.LDrawFile = null;
			if (item.RenderInfo != null)
			{
				item.RenderInfo.status = RenderStatus.None;
				item.RenderInfo.errorCode = RenderErrorCode.None;
			}
			item.SetQueueItemStatus(RenderStatus.None, true);
			m_renderQueueToDo.Add(item);
			TargetFileNames.Add(TargetPath(item));
			FlushInfo(item);
			moved = true;
		}
		if (moved)
		{
			NotifyQueueList();
			if (IsPaused && !IsQueuePausedByFileLoad)
				IsPaused = false;
		}
	}

	/// <summary>
	/// Stops the job that runs now. With pause the job waits again at the head of the queue and
	/// the queue pauses; without, the job ends canceled and the queue goes on.
	/// </summary>
	public void CancelCurrentQueueItem(bool pause)
	{
		if (pause)
			IsPaused = true;

		RenderQueueItem item = m_currentItem;
		if (item == null)
			return;

		if (m_currentCoroutine != null)
			StopCoroutine(m_currentCoroutine);
		m_currentCoroutine = null;
		m_currentItem = null;

		StopItem(item);

		if (pause)
		{
			item.IsRenderInputFormatCreated = false;
			item.LDrawFile = null;
			if (item.RenderInfo != null)
				item.RenderInfo.status = RenderStatus.None;
			item.SetQueueItemStatus(RenderStatus.None, true);
			FlushInfo(item);
			NotifyQueueProgress();
		}
		else
		{
			EndItem(item, RenderStatus.Canceled);
		}
	}

	void StopItem(RenderQueueItem item)
	{
		if (item.RenderInfo != null)
		{
			RenderInfo info = item.RenderInfo;
			info.isThreadAbortedByUser = true;
			try
			{
				if (info.rendererProcess != null && !info.rendererProcess.HasExited)
					info.rendererProcess.Kill();
			}
			catch (Exception e)
			{
				Debug.Log(e);
			}
		}
		else if (item.PovExporter != null)
		{
			BelleMex.Instance.KillPovExportProcess(item.PovExporter);
		}
	}

	#endregion

	#region pause by file load

	/// <summary>
	/// Opening a model stops the queue for the time of the load; CheckAndResume_PauseQueueBy
	/// restarts it if it ran before.
	/// </summary>
	public void PauseQueueByFileLoad()
	{
		IsQueuePausedByFileLoad = true;
		m_wasRunningBeforeFileLoad = m_wasRunningBeforeFileLoad || !IsPaused;
		if (!IsPaused)
			CancelCurrentQueueItem(true);
	}

	public void CheckAndResume_PauseQueueBy()
	{
		if (IsQueuePausedByFileLoad)
			return;
		if (m_wasRunningBeforeFileLoad)
		{
			m_wasRunningBeforeFileLoad = false;
			if (IsExistQueueToDo())
				IsPaused = false;
		}
	}

	#endregion

	#region running

	void Update()
	{
		HandleFinishedImmediateRenders();

		if (IsPaused || IsQueuePausedByFileLoad || m_currentItem != null)
			return;
		if (m_renderQueueToDo.Count == 0)
		{
			CheckQueueEmpty();
			return;
		}

		RenderQueueItem next = m_renderQueueToDo[0];
		if (next == EditingQueueItem)
			return;
		m_currentItem = next;
		m_currentCoroutine = StartCoroutine(RunQueueItem(next));
	}

	IEnumerator RunQueueItem(RenderQueueItem item)
	{
		item.SetQueueItemStatus(RenderStatus.Ready, true);
		NotifyQueueProgress();

		if (!File.Exists(item.LDrawFilePath))
		{
			if (item.RenderInfo != null)
				item.RenderInfo.errorCode = RenderErrorCode.ColladaNotExist;
			EndItem(item, RenderStatus.Canceled);
			yield break;
		}

		BelleMexWrapper.RenderQueueItemDelegator onPrepared = (queueItem) =>
		{
			queueItem.SetQueueItemStatus(RenderStatus.RenderStarted, true);
			NotifyQueueProgress();
		};

		item.SetQueueItemStatus(RenderStatus.DataExportStarted, true);
		NotifyQueueProgress();

		if (item.RenderInfo != null)
		{
			RenderInfo info = item.RenderInfo;
			yield return DriveCoroutine(BelleMexWrapper.Instance.DoPrepareQueueItem_Eyesight(item, onPrepared));

			DoRender(info, true);
			while (info.status == RenderStatus.RenderStarted)
				yield return null;

			EndItem(item, info.status == RenderStatus.Finished ? RenderStatus.Finished : RenderStatus.Canceled);
		}
		else
		{
			PovExporter povExporter = item.PovExporter;
			povExporter.conf.IsQueueItem = true;
			yield return DriveCoroutine(BelleMexWrapper.Instance.DoPrepareQueueItem_Pov(item, onPrepared));

			// The scene is written: the exporter is tracked anew for the image step.
			BelleMex.Instance.povExporters.Remove(povExporter);
			BelleMex.Instance.povExportTargetFiles.Remove(povExporter);

			yield return DriveCoroutine(BelleMexWrapper.Instance.DoRenderQueueItem_Pov(item));

			EndItem(item, povExporter.Status == PovExporter.PovStatus.Finished ? RenderStatus.Finished : RenderStatus.Canceled);
		}
	}

	static IEnumerator DriveCoroutine(IEnumerator routine)
	{
		while (routine.MoveNext())
			yield return routine.Current;
	}

	void EndItem(RenderQueueItem item, RenderStatus status)
	{
		if (m_currentItem == item)
		{
			m_currentItem = null;
			m_currentCoroutine = null;
		}
		item.LDrawFile = null;
		if (item.RenderInfo != null)
			item.RenderInfo.status = status;

		m_renderQueueToDo.Remove(item);
		if (!m_renderQueueDone.Contains(item))
			m_renderQueueDone.Add(item);
		item.SetQueueItemStatus(status, true);
		if (status == RenderStatus.Finished)
			TargetFileNames.Remove(TargetPath(item));
		FlushInfo(item);

		NotifyQueueList();
		NotifyQueueProgress();
		CheckQueueEmpty();
	}

	void CheckQueueEmpty()
	{
		if (m_renderQueueToDo.Count > 0 || m_currentItem != null)
			return;
		if (!IsPaused)
		{
			if (m_renderQueueDone.Count > 0)
				ShouldShowQueueDone = true;
			IsPaused = true;
		}
	}

	/// <summary>
	/// Starts the photo-real renderer on the job's exported scene and returns; the job's status is
	/// RenderStarted until the renderer ends, then Finished or Canceled with an error code. With
	/// isReporting the result is reported to the event tracking; a render that is not a queue job
	/// opens its image when done.
	/// </summary>
	public void DoRender(RenderInfo info, bool isReporting)
	{
		info.startedAt = DateTime.UtcNow;
		info.isThreadAbortedByUser = false;
		info.errorCode = RenderErrorCode.None;
		info.status = RenderStatus.RenderStarted;
		lock (s_syncRoot)
		{
			m_reportingRenders[info] = isReporting;
		}

		string rendererPath = StudioPathInfoManager.PhotoRealisticRendererBinaryPath;
		if (!File.Exists(rendererPath))
		{
			FinishRender(info, RenderStatus.Canceled, RenderErrorCode.RendererNotFound);
			return;
		}
		if (!File.Exists(info.daeFile))
		{
			FinishRender(info, RenderStatus.Canceled, RenderErrorCode.ColladaNotExist);
			return;
		}
		string targetDir = Path.GetDirectoryName(Path.GetFullPath(info.targetFile));
		if (!Directory.Exists(targetDir))
		{
			FinishRender(info, RenderStatus.Canceled, RenderErrorCode.TargetDirNotExist);
			return;
		}

		Process process = new Process();
		process.StartInfo.FileName = rendererPath;
		process.StartInfo.Arguments = "\"" + info.daeFile + "\" \"" + info.targetFile + "\" "
			+ info.config.ImageWidth + " " + info.config.ImageHeight + " " + info.config.Samples + " "
			+ RenderPref.GetFileExtension(info.config.ImageFormat) + " " + (info.config.IsAnim ? "anim " + info.config.Anim_FPS : "still");
		process.StartInfo.UseShellExecute = false;
		process.StartInfo.CreateNoWindow = true;
		process.StartInfo.WorkingDirectory = Path.GetDirectoryName(info.daeFile);
		try
		{
			process.Start();
		}
		catch (Exception e)
		{
			Debug.Log(e);
			FinishRender(info, RenderStatus.Canceled, RenderErrorCode.RendererNotFound);
			return;
		}
		info.rendererProcess = process;
		try
		{
			process.PriorityClass = RenderPref.Instance.ProcessPriority;
		}
		catch (Exception e)
		{
			Debug.Log(e);
		}

		info.thread = new Thread(() =>
		{
			process.WaitForExit();
			if (info.isThreadAbortedByUser)
			{
				FinishRender(info, RenderStatus.Canceled, RenderErrorCode.None);
			}
			else if (process.ExitCode != 0)
			{
				FinishRender(info, RenderStatus.Canceled, RenderErrorCode.RendererError);
			}
			else if (!File.Exists(info.targetFile) && !Directory.Exists(info.targetFile))
			{
				FinishRender(info, RenderStatus.Canceled, RenderErrorCode.ImageNotFound);
			}
			else
			{
				FinishRender(info, RenderStatus.Finished, RenderErrorCode.None);
			}
		});
		info.thread.IsBackground = true;
		info.thread.Start();
	}

	void FinishRender(RenderInfo info, RenderStatus status, RenderErrorCode errorCode)
	{
		info.finishedAt = DateTime.UtcNow;
		info.errorCode = errorCode;
		if (status == RenderStatus.Finished)
		{
			try
			{
				if (File.Exists(info.daeFile))
					File.Delete(info.daeFile);
			}
			catch
			{
			}
		}
		lock (s_syncRoot)
		{
			m_finishedImmediateRenders.Add(info);
		}
		info.status = status;
	}

	/// <summary>
	/// Runs on the main thread what a render ended on its own thread: the report, the image
	/// opening, and the release of the target path of a render that was not queued.
	/// </summary>
	void HandleFinishedImmediateRenders()
	{
		List<RenderInfo> finished;
		lock (s_syncRoot)
		{
			if (m_finishedImmediateRenders.Count == 0)
				return;
			finished = new List<RenderInfo>(m_finishedImmediateRenders);
			m_finishedImmediateRenders.Clear();
		}
		foreach (RenderInfo info in finished)
		{
			bool isReporting;
			lock (s_syncRoot)
			{
				m_reportingRenders.TryGetValue(info, out isReporting);
				m_reportingRenders.Remove(info);
			}
			if (isReporting)
			{
				try
				{
					string[] data = info.GetInfoStr();
					EventTrackingHelper.Instance.reportRenderImage(data[0], data[1]);
				}
				catch (Exception e)
				{
					Debug.Log(e);
				}
			}
			if (info.config == null || info.config.IsQueueItem)
				continue;
			TargetFileNames.Remove(info.targetFile);
			if (info.status == RenderStatus.Finished)
			{
				try
				{
					Process.Start(info.targetFile);
				}
				catch (Exception e)
				{
					Debug.Log(e);
				}
			}
		}
	}

	#endregion

	#region presets

	public void UpdatePresets(string name, RenderBackgroundAndLightConfig config)
	{
		m_RendererConfigDic_Light[name] = config;
		SavePresets();
	}

	public void UpdatePresets(string name, RenderCameraConfig config)
	{
		m_RendererConfigDic_Camera[name] = config;
		SavePresets();
	}

	/// <summary>
	/// One preset a line, its name and its settings text split by a tab.
	/// </summary>
	public void SavePresets()
	{
		try
		{
			string dir = StudioPathInfoManager.RenderPresetsDirectory;
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, RenderBackgroundAndLightConfig> pair in m_RendererConfigDic_Light)
				lines.Add(pair.Key + "\t" + pair.Value.ToString());
			File.WriteAllLines(Path.Combine(dir, LightPresetFileName), lines.ToArray());
			lines.Clear();
			foreach (KeyValuePair<string, RenderCameraConfig> pair in m_RendererConfigDic_Camera)
				lines.Add(pair.Key + "\t" + pair.Value.ToString());
			File.WriteAllLines(Path.Combine(dir, CameraPresetFileName), lines.ToArray());
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	void LoadPresets()
	{
		string dir = StudioPathInfoManager.RenderPresetsDirectory;
		foreach (string[] pair in ReadPresetLines(Path.Combine(dir, LightPresetFileName)))
		{
			try
			{
				m_RendererConfigDic_Light[pair[0]] = new RenderBackgroundAndLightConfig(pair[1]);
			}
			catch (Exception e)
			{
				Debug.Log(e);
			}
		}
		foreach (string[] pair in ReadPresetLines(Path.Combine(dir, CameraPresetFileName)))
		{
			try
			{
				m_RendererConfigDic_Camera[pair[0]] = new RenderCameraConfig(pair[1]);
			}
			catch (Exception e)
			{
				Debug.Log(e);
			}
		}
	}

	static List<string[]> ReadPresetLines(string path)
	{
		List<string[]> result = new List<string[]>();
		if (!File.Exists(path))
			return result;
		foreach (string line in File.ReadAllLines(path))
		{
			int tab = line.IndexOf('\t');
			if (tab <= 0)
				continue;
			result.Add(new string[] { line.Substring(0, tab), line.Substring(tab + 1) });
		}
		return result;
	}

	#endregion

	#region persistence

	/// <summary>
	/// Reads the jobs saved in the queue folder, oldest first. Jobs that had not ended wait again.
	/// </summary>
	void LoadQueue()
	{
		string queueDir = StudioPathInfoManager.RenderQueueCachedDataDirectory;
		if (!Directory.Exists(queueDir))
			return;
		string[] infoFiles = Directory.GetFiles(queueDir, "*.info");
		Array.Sort(infoFiles, StringComparer.Ordinal);
		foreach (string infoFile in infoFiles)
		{
			try
			{
				JsonData data = JsonMapper.ToObject(File.ReadAllText(infoFile));
				string type = data["type"].ToString();
				RenderStatus status = (RenderStatus)Enum.Parse(typeof(RenderStatus), data["status"].ToString());
				string info = data["info"].ToString();

				RenderQueueItem item;
				if (type == RenderPref.RendererT.POVRay.ToString())
				{
					PovConfig conf = new PovConfig(info);
					conf.IsQueueItem = true;
					item = new RenderQueueItem(new PovExporter(conf));
				}
				else
				{
					item = new RenderQueueItem(new RenderInfo(info));
				}
				item.LDrawFilePath = Path.ChangeExtension(infoFile, ".io");
				item.IsLdrawCopied = File.Exists(item.LDrawFilePath);

				if (status == RenderStatus.Finished || status == RenderStatus.Canceled)
				{
					item.SetQueueItemStatus(status, false);
					m_renderQueueDone.Add(item);
				}
				else
				{
					item.SetQueueItemStatus(RenderStatus.None, false);
					if (item.RenderInfo != null)
						item.RenderInfo.status = RenderStatus.None;
					m_renderQueueToDo.Add(item);
					TargetFileNames.Add(TargetPath(item));
				}
			}
			catch (Exception e)
			{
				Debug.Log("Render queue: skipping " + infoFile + ": " + e.Message);
			}
		}
	}

	void DeleteQueueFiles(RenderQueueItem item)
	{
		if (string.IsNullOrEmpty(item.LDrawFilePath))
			return;
		try
		{
			if (File.Exists(item.LDrawFilePath))
				File.Delete(item.LDrawFilePath);
			string infoPath = Path.ChangeExtension(item.LDrawFilePath, ".info");
			if (File.Exists(infoPath))
				File.Delete(infoPath);
			string thumbnailPath = Path.ChangeExtension(item.LDrawFilePath, ".png");
			if (File.Exists(thumbnailPath))
				File.Delete(thumbnailPath);
		}
		catch (Exception e)
		{
			Debug.Log(e);
		}
	}

	static string TargetPath(RenderQueueItem item)
	{
		return item.RenderInfo != null ? item.RenderInfo.targetFile : item.PovExporter.conf.filePath;
	}

	/// <summary>
	/// On quit: the running job is stopped and waits again next time; every job's state is saved.
	/// </summary>
	public void terminate()
	{
		bool wasPaused = IsPaused;
		CancelCurrentQueueItem(true);
		m_isPaused = wasPaused;
		foreach (RenderQueueItem item in RenderQueueFullList())
			FlushInfo(item);
	}

	#endregion

	void NotifyQueueList()
	{
		if (onChangeQueueList != null)
			onChangeQueueList();
		NotifyQueueProgress();
	}

	void NotifyQueueProgress()
	{
		if (onChangeQueueProgress != null)
			onChangeQueueProgress();
	}

	/// <summary>
	/// Horizontal field of view, in degrees, of a picture width by height whose vertical field of
	/// view is verticalFov degrees.
	/// </summary>
	public static float GetHFov(float verticalFov, int width, int height)
	{
		if (height == 0)
			return verticalFov;
		float halfV = verticalFov * Mathf.Deg2Rad * 0.5f;
		return 2f * Mathf.Atan(Mathf.Tan(halfV) * width / height) * Mathf.Rad2Deg;
	}
}
