/// <summary>
/// One group of a set's inventory: entries that stand for one another (alternates share a group).
/// </summary>
public class BLSubsetsDT
{
	public SimpleBLSubsetEntryDT[] entries;
}
