/// <summary>
/// Holds a start index and a length. EndIndex is inclusive, so start 3 with length 4 gives 6, and
/// the default of start -1 with length 0 gives -2.
/// </summary>
public class Range
{
	private int startIndex;		
	private int length;
	
	public Range ()
	{
		this.startIndex = -1;
		this.length = 0;
	}
	
	public Range (int startIndex, int length)
	{
	    this.startIndex = startIndex;
		this.length = length;
	}
	
	public int StartIndex
    {
        get
        {
            return this.startIndex;
        }
		set 
		{
			this.startIndex = value;
		}
    }
	
	public int Length
    {
        get
        {
            return this.length;
        }
		set 
		{
			this.length = value;
		}
    }
	
	public int EndIndex
    {
        get
        {
            return startIndex + length - 1;
        }
    }
}
