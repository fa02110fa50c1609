using System;
using System.Collections.Generic;

/// <summary>
/// A program version, written "major.minor.patch_build" (for example "2.1.3_2"), with the release
/// notes the update server gives for it. Versions order by their numbers, then by build.
/// </summary>
public class Version_Date : IComparable<Version_Date>
{
	int[] numbers = new int[0];
	int build;

	public List<string> FeatureInfos = new List<string>();
	public List<string> BugInfos = new List<string>();
	public List<string> ImprovementInfos = new List<string>();

	/// <summary>
	/// Reads "2.1.3_2" (the build part may be missing); throws FormatException on other text.
	/// </summary>
	public void SetVersion(string text)
	{
		string[] parts = text.Trim().Split('_');
		if (parts.Length > 2)
			throw new FormatException("Not a version: " + text);

		string[] fields = parts[0].Split('.');
		int[] newNumbers = new int[fields.Length];
		for (int i = 0; i < fields.Length; i++)
			newNumbers[i] = int.Parse(fields[i]);

		build = parts.Length == 2 ? int.Parse(parts[1]) : 0;
		numbers = newNumbers;
	}

	public int CompareTo(Version_Date other)
	{
		if (other == null)
			return 1;

		for (int i = 0; i < Math.Max(numbers.Length, other.numbers.Length); i++)
		{
			int a = i < numbers.Length ? numbers[i] : 0;
			int b = i < other.numbers.Length ? other.numbers[i] : 0;
			if (a != b)
				return a.CompareTo(b);
		}
		return build.CompareTo(other.build);
	}

	public override string ToString()
	{
		return string.Join(".", Array.ConvertAll(numbers, n => n.ToString())) + "_" + build;
	}

	/// <summary>
	/// "2.1.3 (2)", as the program shows its version.
	/// </summary>
	public string ToStringForDisplay()
	{
		return string.Join(".", Array.ConvertAll(numbers, n => n.ToString())) + " (" + build + ")";
	}
}
