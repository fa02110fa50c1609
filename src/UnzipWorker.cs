using System.IO;
using Ionic.Zip;

/// <summary>
/// Installs a downloaded package: extracts the zip over the application folder, telling its
/// progress, then whether it succeeded. A file it replaces is first moved aside as name.old
/// (StudioLauncherLib.removeOldTmp deletes those), so files in use can be replaced. With
/// deleteZipWhenDone, the package is deleted once installed.
/// </summary>
public class UnzipWorker
{
	public delegate void BoolCallback(bool isSuccess);
	public delegate void FloatCallback(float percentage);
	public FloatCallback onProgressChanged;

	readonly string zipPath;
	readonly string targetFolder;
	readonly BoolCallback onComplete;
	readonly bool deleteZipWhenDone;

	public UnzipWorker(string zipPath, string targetFolder, BoolCallback onComplete, bool deleteZipWhenDone = true)
	{
		this.zipPath = zipPath;
		this.targetFolder = targetFolder;
		this.onComplete = onComplete;
		this.deleteZipWhenDone = deleteZipWhenDone;
	}

	public void doWork()
	{
		bool isSuccess = true;
		try
		{
			using (ZipFile zip = ZipFile.Read(zipPath))
			{
				int done = 0;
				foreach (ZipEntry entry in zip)
				{
					string target = Path.Combine(targetFolder, entry.FileName);
					if (!entry.IsDirectory && File.Exists(target))
					{
						File.Delete(target + ".old");
						File.Move(target, target + ".old");
					}
					entry.Extract(targetFolder, ExtractExistingFileAction.OverwriteSilently);

					done++;
					if (onProgressChanged != null)
						onProgressChanged((float)done / zip.Count);
				}
			}
			if (deleteZipWhenDone)
				File.Delete(zipPath);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogException(e);
			isSuccess = false;
		}

		if (onComplete != null)
			onComplete(isSuccess);
	}
}
