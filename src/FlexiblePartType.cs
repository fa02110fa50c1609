/// <summary>
/// Kind of flexible element a part is (column 12 of the part mapping, see PartInfo).
/// </summary>
public enum FlexiblePartType
{
	None,
	Chain,
	Hose,
	Hose_3mm,
	Hose_Tab,
	String,
	SoftAxle,
}
