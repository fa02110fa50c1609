using UnityEngine;

/// <summary>
/// What one table cell shows: a text or a texture (of a part), with the kind of cell that draws
/// it. Width, Height and Alignment are filled from the column when the cell is drawn.
/// </summary>
public class SBTable_CellData
{
	public SBTable.CellType CellType { get; set; }
	public string Text { get; set; }
	public Texture Texture { get; set; }
	/// <summary>
	/// Part whose picture an Image cell shows when it has no Texture yet.
	/// </summary>
	public LDrawPart Part { get; set; }
	public string SpriteName { get; set; }
	/// <summary>
	/// A flag of the row's data that the cell shows (for the colour cell: the colour is not
	/// available).
	/// </summary>
	public bool IsBoolValue { get; set; }
	public bool IsChecked { get; set; }
	/// <summary>
	/// Sort key of Number columns.
	/// </summary>
	public double ValueForSorting { get; set; }
	public int Width { get; set; }
	public int Height { get; set; }
	public NGUIText.Alignment Alignment { get; set; }
	/// <summary>
	/// Handler of a Button cell.
	/// </summary>
	public EventDelegate.Callback onClickButton;

	public SBTable_CellData(string text)
	{
		this.CellType = SBTable.CellType.Text;
		this.Text = text;
	}

	public SBTable_CellData(Texture texture)
	{
		this.CellType = SBTable.CellType.Image;
		this.Texture = texture;
		this.Text = string.Empty;
	}
}
