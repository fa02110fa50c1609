/// <summary>
/// One row of the maker's active element list, with the catalogue and LDraw numbers found for it.
/// </summary>
public class LegoActiveElementInfo
{
	public string elementId;
	public string designId;
	public string description;
	public string previous;
	public string next;
	public string materialGroup;
	public string launchDate;
	public string exitDate;
	public string status;
	public string color;
	public string colorDesc;
	public string mainGroupTop;
	public string mainGroup;
	public string mainGroupSub;
	public string etc;
	public string blItemNo;
	public string ldrawItemNo;
}
