/// <summary>
/// The installed program's version, kept in version.txt in the application folder as the version's text.
/// The lines after it hold the full package the installation came from and the version last updated
/// to, when the launcher has recorded them.
/// </summary>
public class VersionInfoForClient : VersionInfo
{
	public Version_Date allInOneVersion;
	public Version_Date lastlyUpdated;

	public bool parseString(string text)
	{
		string[] lines = text.Split('\n');
		Version_Date parsed = new Version_Date();
		Version_Date parsedAllInOne = null;
		Version_Date parsedLastlyUpdated = null;
		try
		{
			parsed.SetVersion(lines[0]);
			parsedAllInOne = parseOptional(lines, 1);
			parsedLastlyUpdated = parseOptional(lines, 2);
		}
		catch (System.FormatException)
		{
			return false;
		}
		version = parsed;
		allInOneVersion = parsedAllInOne;
		lastlyUpdated = parsedLastlyUpdated;
		return true;
	}

	static Version_Date parseOptional(string[] lines, int index)
	{
		if (index >= lines.Length || lines[index].Trim().Length == 0)
			return null;
		Version_Date parsed = new Version_Date();
		parsed.SetVersion(lines[index]);
		return parsed;
	}

	public string write()
	{
		if (allInOneVersion == null && lastlyUpdated == null)
			return version.ToString();
		return version + "\n" + allInOneVersion + "\n" + lastlyUpdated;
	}
}
