using System.Collections.Generic;
using LitJson;

/// <summary>
/// What the update server publishes: the full package's version, the oldest installed version it
/// still patches, and the patches after the full package, each with its release notes and whether
/// it is mandatory. JSON: {"allInOne": "...", "minimumVersion": "...", "patches": [{"version",
/// "mandatory", "features", "bugs", "improvements"}]}.
/// </summary>
public class VersionInfoForServer
{
	public Version_Date VersionOfAllInOne;
	public Version_Date MinimumVersion;
	/// <summary>Patches, oldest first.</summary>
	public List<Version_Date> patchVersionList = new List<Version_Date>();
	readonly HashSet<Version_Date> mandatoryVersions = new HashSet<Version_Date>();

	public static VersionInfoForServer parse(string json)
	{
		JsonData data = JsonMapper.ToObject(json);
		VersionInfoForServer info = new VersionInfoForServer();
		info.VersionOfAllInOne = new Version_Date();
		info.VersionOfAllInOne.SetVersion(data["allInOne"].ToString());
		info.MinimumVersion = new Version_Date();
		info.MinimumVersion.SetVersion(data["minimumVersion"].ToString());

		JsonData patches = data["patches"];
		for (int i = 0; i < patches.Count; i++)
		{
			Version_Date version = new Version_Date();
			version.SetVersion(patches[i]["version"].ToString());
			addAll(version.FeatureInfos, patches[i], "features");
			addAll(version.BugInfos, patches[i], "bugs");
			addAll(version.ImprovementInfos, patches[i], "improvements");
			if ((bool)patches[i]["mandatory"])
				info.mandatoryVersions.Add(version);
			info.patchVersionList.Add(version);
		}
		info.patchVersionList.Sort((a, b) => a.CompareTo(b));
		return info;
	}

	static void addAll(List<string> list, JsonData patch, string key)
	{
		if (!patch.Keys.Contains(key))
			return;
		for (int i = 0; i < patch[key].Count; i++)
			list.Add(patch[key][i].ToString());
	}

	/// <summary>
	/// Whether the server still patches this installed version; older ones need the full package.
	/// </summary>
	public bool isMyVersionIsValid(Version_Date myVersion)
	{
		return myVersion.CompareTo(MinimumVersion) >= 0;
	}

	/// <summary>
	/// The patches newer than the given version, oldest first.
	/// </summary>
	public List<Version_Date> getNewVersionDates(Version_Date myVersion)
	{
		return patchVersionList.FindAll(version => version.CompareTo(myVersion) > 0);
	}

	/// <summary>
	/// Whether a patch newer than the given version is mandatory.
	/// </summary>
	public bool isHaveMandatory(Version_Date myVersion)
	{
		foreach (Version_Date version in getNewVersionDates(myVersion))
		{
			if (mandatoryVersions.Contains(version))
				return true;
		}
		return false;
	}
}
