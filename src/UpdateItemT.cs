/// <summary>
/// An update step: the full package, or a patch over it.
/// </summary>
public enum UpdateItemT
{
	AllInOne,
	DataPatch,
}
