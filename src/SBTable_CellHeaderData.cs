/// <summary>
/// One column of a table: its title, width, kind of cells and text alignment.
/// </summary>
public class SBTable_CellHeaderData
{
	public string Text { get; set; }
	public int Width { get; set; }
	public SBTable.CellType CellType { get; set; }
	public NGUIText.Alignment Alignment { get; set; }
}
