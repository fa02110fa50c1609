/// <summary>
/// A set's inventory as the studio service answers it: name, year, preview image address and parts.
/// </summary>
public class SimpleBLSubsetsResDT
{
	public string name;
	public int releaseYear;
	public string previewImage;
	public BLSubsetsDT[] parts;
}
