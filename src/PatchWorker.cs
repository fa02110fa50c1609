/// <summary>
/// Installs a downloaded patch: a zip of the files that changed since the version before it,
/// extracted over the application folder as a full package is.
/// </summary>
public class PatchWorker : UnzipWorker
{
	public PatchWorker(string zipPath, string targetFolder, BoolCallback onComplete, bool deleteZipWhenDone = true)
		: base(zipPath, targetFolder, onComplete, deleteZipWhenDone)
	{
	}
}
