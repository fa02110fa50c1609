/// <summary>
/// A part of a saved model that could not be loaded, with its error code (-1: model not found);
/// written as JSON into the archive.
/// </summary>
public class ErrorDataDT
{
	public string blItemNo;

	public int errorCode;
}
