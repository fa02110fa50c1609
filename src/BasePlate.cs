/*
 * Stores the base plate's auto-resize flag, a default size and a current size counted in studs,
 * plus a hidden flag. Only the auto-resize flag, the default size and the hidden flag go into the
 * comma-separated string that ToString writes and the string constructor reads back, so the
 * current size starts at 12 by 12 on every load. Every setter except IsHidden skips unchanged
 * values and then invokes its delegate.
 */
using UnityEngine;

public class BasePlate
{
	public delegate void IntDelegate(int sizeX, int sizeZ);
	public delegate void BoolDelegate(bool isAutoResize);
	public delegate void VoidDelegate();

	public VoidDelegate onChangedAutoResize;
	public VoidDelegate onChangedDefaultSize;
	/// <summary>
	/// Both CurrentStudSizeX and CurrentStudSizeZ fire this delegate, so changing both axes raises
	/// it twice.
	/// </summary>
	public VoidDelegate onChangedCurrentBasePlateSizebyStud;

	private int defaultStudSizeX = 12;
	private int defaultStudSizeZ = 12;

	private int currentStudSizeX = 12;
	private int currentStudSizeZ = 12;

	private bool isAutoResizable = true;
    
    public BasePlate()
	{ }

	public BasePlate(string contents)
		: this()
	{
		if (string.IsNullOrEmpty(contents))
			return;

		string[] pairs = contents.Split(',');
		// With fewer than three fields, the 12-by-12 defaults are kept. A fourth field, as written
		// by ToString, sets IsHidden.
		if (pairs.Length < 3)
		{
			return;
		}
		isAutoResizable = bool.Parse(pairs[0]);
		// Sizes are stored exactly as read. They bypass the setters' mapping of 0 to 1 and do not
		// fire onChangedDefaultSize.
		defaultStudSizeX = int.Parse(pairs[1]);
		defaultStudSizeZ = int.Parse(pairs[2]);
        if (pairs.Length >= 4)
        {
            this.IsHidden = bool.Parse(pairs[3]);
        }
	}

    public bool IsHidden { get; set; }

    
	public int CurrentStudSizeX
	{
		get { return currentStudSizeX; }
		set {
			if (value == currentStudSizeX)
			{
				return;
			}

			currentStudSizeX = value;
			if (onChangedCurrentBasePlateSizebyStud != null) 
			{
				onChangedCurrentBasePlateSizebyStud();
			}
		}
	}

	public int CurrentStudSizeZ
	{
		get { return currentStudSizeZ; }
		set{
			if (value == currentStudSizeZ)
			{
				return;
			}

			currentStudSizeZ = value;
			if (onChangedCurrentBasePlateSizebyStud != null) 
			{
				onChangedCurrentBasePlateSizebyStud();
			}
		}
	}

	
	public bool IsAutoResizable
	{
		get { return isAutoResizable;}
		set {
			if(value == isAutoResizable)
			{
				return;
			}
			
			isAutoResizable = value;
			if (onChangedAutoResize != null)
			{
				onChangedAutoResize();
			}
		}
	}

	public int DefaultStudSizeX
	{
		get { return defaultStudSizeX; }
		set {
			if(value == defaultStudSizeX)
			{
				return;
			}
			// Zero becomes 1, and any other value, negatives included, is stored as given. For
			// example, setting 0 while the size is 5 stores 1 and fires onChangedDefaultSize.
			if (value == 0)
				defaultStudSizeX = 1;
			else
				defaultStudSizeX = value;
			
			if (onChangedDefaultSize != null)
			{
				onChangedDefaultSize();
			}
		}
	}

	public int DefaultStudSizeZ
	{
		get { return defaultStudSizeZ; }
		set {
			if(value == defaultStudSizeZ)
			{
				return;
			}
			if (value == 0)
				defaultStudSizeZ = 1;
			else
				defaultStudSizeZ = value;
			
			if (onChangedDefaultSize != null)
			{
				onChangedDefaultSize();
			}
		}
	}

    override public string ToString()
    {
        string ret = this.isAutoResizable.ToString()
            + "," + this.defaultStudSizeX.ToString()
            + "," + this.defaultStudSizeZ.ToString()
            + "," + IsHidden;
        return ret;
    }
}
