/// <summary>
/// The program the launcher updates and starts.
/// </summary>
public class PatcherInfo
{
	static PatcherInfo instance;

	public static PatcherInfo Instance
	{
		get
		{
			if (instance == null)
				instance = new PatcherInfo();
			return instance;
		}
	}

	public string ProgramName = "Studio";
}
