/// <summary>
/// Contract for a table cell that gets and sets its cell data.
/// </summary>
public interface SBTable_ICell
{
	SBTable_CellData CellData { get; set; }
}
