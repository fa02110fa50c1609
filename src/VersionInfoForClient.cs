/// <summary>
/// The installed program's version, kept in version.txt in the application folder as the version's text.
/// </summary>
public class VersionInfoForClient : VersionInfo
{
	public bool parseString(string text)
	{
		Version_Date parsed = new Version_Date();
		try
		{
			parsed.SetVersion(text);
		}
		catch (System.FormatException)
		{
			return false;
		}
		version = parsed;
		return true;
	}

	public string write()
	{
		return version.ToString();
	}
}
