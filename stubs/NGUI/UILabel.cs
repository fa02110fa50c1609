// Stands in for NGUI's UILabel: a widget showing text. It keeps the text and its settings and works out
// the wrapped text and its printed size with NGUIText (from the text's length); nothing is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	public enum Crispness
	{
		Never,
		OnDesktop,
		Always,
	}

	[SerializeField] Font mTrueTypeFont;
	[SerializeField] Object mFont;
	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] FontStyle mFontStyle = FontStyle.Normal;
	[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	[SerializeField] bool mEncoding = true;
	[SerializeField] int mMaxLineCount = 0;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] int mSpacingX = 0;
	[SerializeField] int mSpacingY = 0;

	/// <summary>Set by the program on labels that show a link (the cursor changes over them).</summary>
	public bool mIsALink = false;

	[System.NonSerialized] bool mShouldBeProcessed = true;
	[System.NonSerialized] string mProcessedText = null;
	[System.NonSerialized] Vector2 mCalculatedSize = Vector2.zero;
	[System.NonSerialized] int mFinalFontSize = 0;
	[System.NonSerialized] float mScale = 1f;

	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText == value) return;
			mText = value;
			MarkAsChanged();
			ProcessText();
			if (autoResizeBoxCollider) ResizeCollider();
		}
	}

	public Font trueTypeFont
	{
		get { return mTrueTypeFont; }
		set
		{
			if (mTrueTypeFont != value)
			{
				mTrueTypeFont = value;
				mFont = null;
				MarkAsChanged();
			}
		}
	}

	/// <summary>The font the label uses, whichever kind it is.</summary>
	public Object ambigiousFont
	{
		get { return (mFont != null) ? mFont : mTrueTypeFont; }
		set
		{
			Font ttf = value as Font;

			if (ttf != null) trueTypeFont = ttf;
			else if (mFont != value)
			{
				mFont = value;
				mTrueTypeFont = null;
				MarkAsChanged();
			}
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set
		{
			value = Mathf.Clamp(value, 0, 256);
			if (mFontSize != value)
			{
				mFontSize = value;
				MarkAsChanged();
				ProcessAndRequest();
			}
		}
	}

	public int defaultFontSize { get { return mFontSize; } }

	/// <summary>The font size after shrinking to fit.</summary>
	public int finalFontSize
	{
		get
		{
			if (mShouldBeProcessed) ProcessText();
			return mFinalFontSize;
		}
	}

	public FontStyle fontStyle
	{
		get { return mFontStyle; }
		set
		{
			if (mFontStyle != value)
			{
				mFontStyle = value;
				MarkAsChanged();
				ProcessAndRequest();
			}
		}
	}

	public NGUIText.Alignment alignment
	{
		get { return mAlignment; }
		set
		{
			if (mAlignment != value)
			{
				mAlignment = value;
				MarkAsChanged();
				ProcessAndRequest();
			}
		}
	}

	public bool supportEncoding
	{
		get { return mEncoding; }
		set { if (mEncoding != value) { mEncoding = value; mShouldBeProcessed = true; } }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set
		{
			if (mOverflow != value)
			{
				mOverflow = value;
				MarkAsChanged();
				ProcessAndRequest();
			}
		}
	}

	public int spacingX
	{
		get { return mSpacingX; }
		set { if (mSpacingX != value) { mSpacingX = value; MarkAsChanged(); ProcessAndRequest(); } }
	}

	public int spacingY
	{
		get { return mSpacingY; }
		set { if (mSpacingY != value) { mSpacingY = value; MarkAsChanged(); ProcessAndRequest(); } }
	}

	public float effectiveSpacingY { get { return mSpacingY * mScale; } }
	public float effectiveSpacingX { get { return mSpacingX * mScale; } }

	/// <summary>Most lines shown; 0 means no limit.</summary>
	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set
		{
			if (mMaxLineCount != value)
			{
				mMaxLineCount = Mathf.Max(value, 0);
				MarkAsChanged();
				ProcessAndRequest();
			}
		}
	}

	public bool multiLine
	{
		get { return mMaxLineCount != 1; }
		set { if ((mMaxLineCount != 1) != value) { mMaxLineCount = (value ? 0 : 1); MarkAsChanged(); ProcessAndRequest(); } }
	}

	/// <summary>
	/// Setting the effect style or colour here only stores the value and marks nothing for
	/// processing, unlike NGUI's UILabel, where a change makes the label process again.
	/// </summary>
	public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }
	public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }

	/// <summary>The text as it is shown: wrapped, and cut to what fits.</summary>
	public string processedText
	{
		get
		{
			if (mShouldBeProcessed) ProcessText();
			return mProcessedText;
		}
	}

	public Vector2 printedSize
	{
		get
		{
			if (mShouldBeProcessed) ProcessText();
			return mCalculatedSize;
		}
	}

	public override Vector2 localSize
	{
		get
		{
			if (mShouldBeProcessed) ProcessText();
			return base.localSize;
		}
	}

	public override void MarkAsChanged ()
	{
		mShouldBeProcessed = true;
		base.MarkAsChanged();
	}

	protected override void DimensionsChanged ()
	{
		mShouldBeProcessed = true;
		base.DimensionsChanged();
	}

	public override void Invalidate (bool includeChildren)
	{
		mShouldBeProcessed = true;
		base.Invalidate(includeChildren);
	}

	void ProcessAndRequest () { ProcessText(); }

	/// <summary>Wraps the text to the label's size and works out its printed size; resizing labels take that size.</summary>
	public void ProcessText ()
	{
		mShouldBeProcessed = false;
		mScale = 1f;

		bool freely = (mOverflow == Overflow.ResizeFreely);
		bool freeHeight = freely || (mOverflow == Overflow.ResizeHeight);

		int fs = mFontSize;

		for (;;)
		{
			UpdateNGUIText(fs, freely ? 1000000 : mWidth, freeHeight ? 1000000 : mHeight);
			bool fits = NGUIText.WrapText(mText, out mProcessedText);

			if (mOverflow == Overflow.ShrinkContent && !fits && fs > 1)
			{
				--fs;
				continue;
			}
			break;
		}

		mFinalFontSize = fs;
		mScale = (mFontSize > 0) ? (float)fs / mFontSize : 1f;
		mCalculatedSize = NGUIText.CalculatePrintedSize(mProcessedText);

		if (freely)
		{
			int w = Mathf.Max(minWidth, Mathf.RoundToInt(mCalculatedSize.x));
			int h = Mathf.Max(minHeight, Mathf.RoundToInt(mCalculatedSize.y));
			if (pivotOffset.x == 0.5f) w = ((w + 1) >> 1) << 1;
			if (pivotOffset.y == 0.5f) h = ((h + 1) >> 1) << 1;

			if (mWidth != w || mHeight != h)
			{
				mWidth = w;
				mHeight = h;
				base.DimensionsChanged();
			}
		}
		else if (freeHeight)
		{
			int h = Mathf.Max(minHeight, Mathf.RoundToInt(mCalculatedSize.y));
			if (pivotOffset.y == 0.5f) h = ((h + 1) >> 1) << 1;

			if (mHeight != h)
			{
				mHeight = h;
				base.DimensionsChanged();
			}
		}

		mShouldBeProcessed = false;
	}

	/// <summary>Puts this label's settings into NGUIText.</summary>
	public void UpdateNGUIText ()
	{
		UpdateNGUIText(mFinalFontSize > 0 ? mFinalFontSize : mFontSize, mWidth, mHeight);
	}

	void UpdateNGUIText (int size, int w, int h)
	{
		NGUIText.fontSize = size;
		NGUIText.fontStyle = mFontStyle;
		NGUIText.rectWidth = w;
		NGUIText.rectHeight = h;
		NGUIText.regionWidth = w;
		NGUIText.regionHeight = h;
		NGUIText.maxLines = mMaxLineCount;
		NGUIText.spacingX = mSpacingX;
		NGUIText.spacingY = mSpacingY;
		// Font scale and pixel density stay fixed at 1 here; NGUI's label sets them from its
		// shrink scale, font and UI root.
		NGUIText.fontScale = 1f;
		NGUIText.pixelDensity = 1f;
		NGUIText.encoding = mEncoding;
		NGUIText.tint = mColor;
		NGUIText.dynamicFont = mTrueTypeFont;

		NGUIText.Alignment align = mAlignment;

		if (align == NGUIText.Alignment.Automatic)
		{
			Pivot p = pivot;
			if (p == Pivot.Left || p == Pivot.TopLeft || p == Pivot.BottomLeft) align = NGUIText.Alignment.Left;
			else if (p == Pivot.Right || p == Pivot.TopRight || p == Pivot.BottomRight) align = NGUIText.Alignment.Right;
			else align = NGUIText.Alignment.Center;
		}
		NGUIText.alignment = align;
		NGUIText.Update();
	}

	/// <summary>Takes the size of the printed text.</summary>
	public void MakePixelPerfect ()
	{
		Overflow over = mOverflow;
		mOverflow = Overflow.ResizeFreely;
		ProcessText();
		mOverflow = over;
	}

	public void AssumeNaturalSize () { MakePixelPerfect(); }

	public override int minWidth { get { return 2; } }
	public override int minHeight { get { return 2; } }
}
