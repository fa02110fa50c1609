/// <summary>
/// A catalogue item as the studio service names it: id and type.
/// </summary>
public class SimpleBLItemDT
{
	public string id;
	public string type;
}
