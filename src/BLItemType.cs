/// <summary>
/// Kind of a catalogue item, as the catalogue service names it (lower case in requests).
/// </summary>
public enum BLItemType
{
	PART,
	SET,
	MINIFIG,
}
