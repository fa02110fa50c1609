/*
 * Holds display settings (background colour, outline edges, a rendering quality level, duplex
 * ground and a 60 frame cap) and round-trips them through a comma-separated string. The string
 * constructor first takes the defaults from this() and then overwrites them from the fields, in
 * the order ToString writes them. Each property setter returns early on an unchanged value;
 * otherwise it stores the value and invokes its own delegate, so subscribers hear only real
 * changes.
 */
using UnityEngine;
using System.Globalization;
using System.Threading;

public class Appearance
{
	
	public delegate void VoidDelegate();

	/// <summary>
	/// Each delegate is invoked by its matching setter after the new value is stored. None fires
	/// while a constructor loads values, because the constructors write the fields directly.
	/// </summary>
	public VoidDelegate onBackGroundColorChanged;
	public VoidDelegate onOutlineEdgeChanged;
	public VoidDelegate onBrickRenderingQualityChanged;
    public VoidDelegate onDuplexGroundChanged;
    public VoidDelegate onMaxFrameRateChanged;

    private Color backGroundColor;
	private bool outlineEdge;
	private int brickRenderingQuality;
    private bool useDuplexGround;
    private bool use60MaxFrameRate;
    
	/// <summary>
	/// useDuplexGround is not set here and keeps its false default.
	/// </summary>
	public Appearance()
	{
		backGroundColor = new Color(0.16470589f, 0.1764706f, 0.20392157f);
		outlineEdge = false;
		brickRenderingQuality = 4;
        use60MaxFrameRate = false;
	}

	public Appearance(string contents) : this()
    {
        if (string.IsNullOrEmpty(contents))
            return;

        string[] pairs = contents.Split(',');
        // With fewer than three fields, every default from this() stays in place. A string such as
        // "<colour>,True,2" is the shortest one accepted.
        if (pairs.Length < 3)
        {
            return;
        }
        // The colour is read under the invariant culture, as ToString writes it, so a comma
        // decimal separator never splits a field.
        CultureInfo prevCulture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            // Only the first field reaches the colour parser, so the colour text written by
            // ColorToString must itself contain no comma.
            backGroundColor = MyColorUtil.ParseStringToColor(pairs[0]);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = prevCulture;
        }
        // bool.Parse and int.Parse throw on malformed text. Nothing here catches that, so a bad
        // field aborts construction.
        outlineEdge = bool.Parse(pairs[1]);
        brickRenderingQuality = int.Parse(pairs[2]);
        // Fields 3 and 4 are optional. A three-field string keeps duplex ground and the 60 frame
        // cap at false.
        if (pairs.Length > 3)
        {
            useDuplexGround = bool.Parse(pairs[3]);
        }
        if (pairs.Length > 4)
        {
            use60MaxFrameRate = bool.Parse(pairs[4]);
        }
    }

	public Color BackGroundColor 
	{
		get {
			return backGroundColor;
		}
		set {
			if(value == backGroundColor)
			{
				//same value, do nothing
				return;
			}
			
			backGroundColor = value;
			
			if(onBackGroundColorChanged != null) 
			{
				onBackGroundColorChanged();
			}
		}
	}

	public bool OutlineEdge
	{
		get {
			return outlineEdge;
		}
		set {
			
			if(value == outlineEdge)
			{
				//same value, do nothing
				return;
			}
			
			outlineEdge = value;
			
			if(onOutlineEdgeChanged != null){
				onOutlineEdgeChanged();
			}
		}
	}

	public int RenderingQuality
	{
		get {
			return brickRenderingQuality;
		}
		set
		{
			if(brickRenderingQuality == value ){
				//same values, do nothing
				return;
			}
			
			brickRenderingQuality = value;
			
			if(onBrickRenderingQualityChanged != null){
				onBrickRenderingQualityChanged();
			}
		}
	}

	public bool DuplexGround
	{
		get {
			return useDuplexGround;
		}
		set {
			if (value == useDuplexGround)
			{
				//same value, do nothing
				return;
			}

			useDuplexGround = value;

			if (onDuplexGroundChanged != null)
			{
				onDuplexGroundChanged();
			}
		}
	}

    public bool UseMaxFrameRate60
    {
        get
        {
            return use60MaxFrameRate;
        }
        set
        {
            if (value == use60MaxFrameRate)
            {
                //same value, do nothing
                return;
            }

            use60MaxFrameRate = value;

            if (onMaxFrameRateChanged != null)
            {
                onMaxFrameRateChanged();
            }
        }
    }

    /// <summary>
    /// Writes the five fields in the positions the string constructor reads. The thread runs under
    /// the invariant culture for the whole concatenation, and the caller's culture is put back
    /// before returning.
    /// </summary>
    override public string ToString()
    {
        CultureInfo prevCulture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        string ret = MyColorUtil.ColorToString(this.backGroundColor)
            + "," + outlineEdge
            + "," + brickRenderingQuality
            + "," + useDuplexGround
            + "," + use60MaxFrameRate;
        Thread.CurrentThread.CurrentCulture = prevCulture;

        return ret;
    }
}
