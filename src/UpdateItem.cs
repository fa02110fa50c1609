/// <summary>
/// One download and install the launcher queues: its kind and the version it brings.
/// </summary>
public class UpdateItem
{
	public UpdateItemT updateItemType;
	public Version_Date versionDate;
}
