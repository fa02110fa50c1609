using System;
using System.IO;
using System.Net;
using System.Threading;

/// <summary>
/// The update server: its published version info (read at once, or on a worker thread started
/// with the instance), and downloads of the full package and patches. Its address is a setting
/// (STUDIO_UPDATE_URL, else the online service's).
/// </summary>
public class NetworkRepository
{
	public delegate void FloatCallback(float progress);
	public delegate void BoolStringCallback(bool isSuccess, string downloadFilePath);

	public static string UpdateURL = (Environment.GetEnvironmentVariable("STUDIO_UPDATE_URL") ?? PriviNexAPIClient.ServiceURL).TrimEnd('/');

	static NetworkRepository instance;
	static readonly object syncRoot = new object();

	public static NetworkRepository Instance
	{
		get
		{
			lock (syncRoot)
			{
				if (instance == null)
					instance = new NetworkRepository();
				return instance;
			}
		}
	}

	VersionInfoForServer versionInfo;
	bool isTerminated;

	NetworkRepository()
	{
		Thread reader = new Thread(() => { versionInfo = ReadVersionInfoSync(); });
		reader.IsBackground = true;
		reader.Start();
	}

	/// <summary>
	/// Set once the worker has read the server's version info.
	/// </summary>
	public bool IsVersionInfoValid
	{
		get { return versionInfo != null; }
	}

	public VersionInfoForServer getVersionInfo()
	{
		return versionInfo;
	}

	/// <summary>
	/// The server's version info; null when it cannot be reached or answers nonsense.
	/// </summary>
	public VersionInfoForServer ReadVersionInfoSync()
	{
		try
		{
			using (WebClient client = new WebClient())
				return VersionInfoForServer.parse(client.DownloadString(UpdateURL + "/update/versioninfo"));
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogWarning("Version info: " + e.Message);
			return null;
		}
	}

	public void downloadAllInOne(Version_Date version, FloatCallback onProgress, BoolStringCallback onComplete)
	{
		download(UpdateURL + "/update/allinone/" + version + ".zip", onProgress, onComplete);
	}

	public void downloadPatch(Version_Date version, FloatCallback onProgress, BoolStringCallback onComplete)
	{
		download(UpdateURL + "/update/patch/" + version + ".zip", onProgress, onComplete);
	}

	void download(string url, FloatCallback onProgress, BoolStringCallback onComplete)
	{
		string path = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).AbsolutePath));
		DownloadFile(url, path, onProgress, delegate (bool isSuccess, string downloadFilePath)
		{
			if (!isTerminated)
				onComplete(isSuccess, downloadFilePath);
		});
	}

	/// <summary>
	/// Downloads a file on a worker thread, telling its progress (0 to 1) and then whether it arrived.
	/// </summary>
	public static void DownloadFile(string url, string filePath, FloatCallback onProgress, BoolStringCallback onComplete)
	{
		WebClient client = new WebClient();
		client.DownloadProgressChanged += delegate (object sender, DownloadProgressChangedEventArgs e)
		{
			if (onProgress != null && e.TotalBytesToReceive > 0)
				onProgress((float)e.BytesReceived / e.TotalBytesToReceive);
		};
		client.DownloadFileCompleted += delegate (object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			client.Dispose();
			if (onComplete != null)
				onComplete(e.Error == null && !e.Cancelled, filePath);
		};
		client.DownloadFileAsync(new Uri(url), filePath);
	}

	public void Terminate()
	{
		isTerminated = true;
	}
}
