/// <summary>
/// One element: a part in one colour with its element id and weight, as read from the element list.
/// </summary>
public class ElementInfo
{
	public string elementId;

	public string blItemNo;

	public string blColorCode;

	public string weight;
}
