/// <summary>
/// One entry of a folder listing in the file dialog: a sub-folder or a model file, with what the
/// views show and sort by.
/// </summary>
public class FileDialogWindow_ItemInfo
{
	public bool isFolder;
	public string Path { get; set; }
	public string Name { get; set; }
	/// <summary>
	/// Last write time as shown ("date, time").
	/// </summary>
	public string DateString { get; set; }
	/// <summary>
	/// Last write time as a file time, for sorting.
	/// </summary>
	public double DateFloat { get; set; }
	/// <summary>
	/// Size in bytes; 0 for folders.
	/// </summary>
	public float Size { get; set; }
}
