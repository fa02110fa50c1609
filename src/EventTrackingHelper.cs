using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LitJson;

/// <summary>
/// Reports usage events (launches, renders, uploads, sculptures, the machine's spec) and the
/// exception log to the analytics service, on a worker thread so that no caller waits.
/// </summary>
public class EventTrackingHelper
{
	static EventTrackingHelper instance;

	public static EventTrackingHelper Instance
	{
		get
		{
			if (instance == null)
				instance = new EventTrackingHelper();
			return instance;
		}
	}

	/// <summary>
	/// Set once the launch of this run has been reported.
	/// </summary>
	public bool IsReportLaunch;

	readonly Queue<string> events = new Queue<string>();
	Thread worker;
	bool isTerminated;

	public void reportLaunch(string text)
	{
		reportLaunch(EventCodeForTracking_Launch.Studio, text);
	}

	public void reportLaunch(EventCodeForTracking_Launch code, string text)
	{
		report("launch", code.ToString() + (string.IsNullOrEmpty(text) ? "" : ": " + text));
	}

	public void reportRenderImage(string renderInfo, string sceneInfo)
	{
		report("render", renderInfo + ", " + sceneInfo);
	}

	public void reportUploadMoc(bool isSuccess)
	{
		report("upload", isSuccess ? "success" : "fail");
	}

	public void reportSculpture(string text)
	{
		report("sculpture", text);
	}

	public void reportMachineSpec()
	{
		report("machine", string.Format("{0}, {1} cores, {2}, {3} MB", SystemInfo.operatingSystem, SystemInfo.processorCount,
			SystemInfo.graphicsDeviceName, SystemInfo.graphicsMemorySize));
	}

	/// <summary>
	/// Sends the player's log of this run, where exceptions are written.
	/// </summary>
	public void sendExceptionLog()
	{
		string logPath = Path.Combine(Application.persistentDataPath, "Player.log");
		report("exception", File.Exists(logPath) ? File.ReadAllText(logPath) : string.Empty);
	}

	void report(string category, string text)
	{
		JsonData body = new JsonData();
		body["category"] = category;
		body["text"] = text ?? string.Empty;
		body["machine"] = SystemInfo.deviceUniqueIdentifier;

		lock (events)
		{
			events.Enqueue(body.ToJson());
			if (worker == null)
			{
				worker = new Thread(work);
				worker.IsBackground = true;
				worker.Start();
			}
		}
	}

	void work()
	{
		while (true)
		{
			string body;
			lock (events)
			{
				if (events.Count == 0 || isTerminated)
				{
					worker = null;
					return;
				}
				body = events.Dequeue();
			}
			PriviNexAPIClient.Instance.request("POST", "/events", body);
		}
	}

	public void terminate()
	{
		lock (events)
		{
			isTerminated = true;
		}
	}
}
