/// <summary>
/// A part found new by the part manager: its catalogue number, LDraw file name and description,
/// and whether it has been added to the library yet.
/// </summary>
public class NewPartInfo
{
    public string BLItemNo;
    public string LdrawFileName;
    public string Desc;
    public bool IsAdded;
}
