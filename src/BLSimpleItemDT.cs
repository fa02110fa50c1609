/// <summary>
/// A catalogue item as the catalogue service sends it: number, type and name.
/// </summary>
public class BLSimpleItemDT
{
	public string no;
	public string type;
	public string name;
}
