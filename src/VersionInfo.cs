/// <summary>
/// The version a repository reports: a dated version, read from or written to a version text by
/// the client and server kinds built on it.
/// </summary>
public class VersionInfo
{
    public Version_Date version;
}
