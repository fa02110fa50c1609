/// <summary>
/// Holds version-string constants and compares a Version_Date with another one, or with a string
/// parsed into a new Version_Date, returning the result of CompareTo.
/// </summary>
public class Ins_VersionChecker
{
	public const string Version_TextItem_UriEscape					=		"2.0.1_40";
	public const string Version_Texture_DefaultScale				=		"2.0.1_75";
    public const string Version_RubberColor                         =       "2.1.3_2";

	public static int Compare(Version_Date version1, Version_Date version2)
	{
        return version1.CompareTo(version2);
	}

	public static int Compare(Version_Date version1, string version2Str)
	{
		Version_Date version2 = new Version_Date();
		version2.SetVersion(version2Str);

		return Compare(version1, version2);
	}
}
