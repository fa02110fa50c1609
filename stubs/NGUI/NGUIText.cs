// Stands in for NGUI's NGUIText: the shared text settings and text measuring. Without font data every
// character is taken as half the font size wide (a full-width character as the whole size), and a line
// as the font size plus the line spacing high.
using System.Text;
using UnityEngine;

static public class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}

	public enum SymbolStyle
	{
		None,
		Normal,
		Colored,
	}

	static public Font dynamicFont;
	static public int fontSize = 16;
	static public float fontScale = 1f;
	static public float pixelDensity = 1f;
	static public FontStyle fontStyle = FontStyle.Normal;
	static public Alignment alignment = Alignment.Left;
	static public Color tint = Color.white;

	static public int rectWidth = 1000000;
	static public int rectHeight = 1000000;
	static public int regionWidth = 1000000;
	static public int regionHeight = 1000000;
	static public int maxLines = 0;

	static public bool encoding = false;
	static public float spacingX = 0f;
	static public float spacingY = 0f;

	static public int finalSize = 0;
	static public float finalSpacingX = 0f;
	static public float finalLineHeight = 0f;

	/// <summary>Works out the final values from the settings above.</summary>
	static public void Update () { Update(true); }

	static public void Update (bool request)
	{
		finalSize = Mathf.RoundToInt(fontSize / pixelDensity);
		finalSpacingX = spacingX * fontScale;
		finalLineHeight = (fontSize + spacingY) * fontScale;
	}

	/// <summary>The width of one character at the given size.</summary>
	static public float GetGlyphWidth (int ch, int prev, float size)
	{
		if (ch < ' ') return 0f;
		float w = (ch >= 0x1100) ? size : Mathf.Round(size * 0.5f);
		return w * fontScale;
	}

	/// <summary>Removes [...] colour and style codes when encoding is on.</summary>
	static public string StripSymbols (string text)
	{
		if (text == null || !encoding) return text;

		StringBuilder sb = new StringBuilder(text.Length);

		for (int i = 0; i < text.Length; )
		{
			char c = text[i];

			if (c == '[')
			{
				int end = text.IndexOf(']', i + 1);

				if (end > i && IsSymbol(text.Substring(i + 1, end - i - 1)))
				{
					i = end + 1;
					continue;
				}
			}
			sb.Append(c);
			++i;
		}
		return sb.ToString();
	}

	static bool IsSymbol (string s)
	{
		if (s == "-" || s == "b" || s == "/b" || s == "i" || s == "/i" || s == "u" || s == "/u" || s == "s" || s == "/s" ||
			s == "sub" || s == "/sub" || s == "sup" || s == "/sup" || s == "/c" || s == "/url" || s == "c") return true;
		if (s.StartsWith("url=")) return true;
		if (s.Length == 6 || s.Length == 8)
		{
			for (int i = 0; i < s.Length; ++i)
				if (System.Uri.IsHexDigit(s[i]) == false) return false;
			return true;
		}
		return false;
	}

	/// <summary>Width and height that the text takes, wrapped at regionWidth.</summary>
	static public Vector2 CalculatePrintedSize (string text)
	{
		Vector2 v = Vector2.zero;

		if (!string.IsNullOrEmpty(text))
		{
			text = StripSymbols(text);
			Update(false);

			float x = 0f, y = 0f, maxX = 0f;
			int prev = 0;

			for (int i = 0; i < text.Length; ++i)
			{
				int ch = text[i];

				if (ch == '\n')
				{
					if (x > maxX) maxX = x;
					x = 0f;
					y += finalLineHeight;
					prev = 0;
					continue;
				}

				if (ch < ' ') { prev = 0; continue; }

				float w = GetGlyphWidth(ch, prev, finalSize);

				if (w != 0f)
				{
					w += finalSpacingX;

					if (Mathf.RoundToInt(x + w) > regionWidth)
					{
						if (x > maxX) maxX = x - finalSpacingX;
						x = w;
						y += finalLineHeight;
					}
					else x += w;

					prev = ch;
				}
			}

			v.x = ((x > maxX) ? x - finalSpacingX : maxX);
			v.y = (y + finalLineHeight);
		}
		return v;
	}

	/// <summary>How many characters must go from the start of the text for the rest to fit in regionWidth.</summary>
	static public int CalculateOffsetToFit (string text)
	{
		if (string.IsNullOrEmpty(text) || regionWidth < 1) return 0;

		Update(false);

		int prev = 0;
		float[] sizes = new float[text.Length];

		for (int i = 0; i < text.Length; ++i)
		{
			int ch = text[i];
			sizes[i] = finalSpacingX + GetGlyphWidth(ch, prev, finalSize);
			prev = ch;
		}

		float remainingWidth = regionWidth;
		int currentCharacterIndex = sizes.Length;

		while (currentCharacterIndex > 0 && remainingWidth > 0)
			remainingWidth -= sizes[--currentCharacterIndex];

		if (remainingWidth < 0) ++currentCharacterIndex;
		return currentCharacterIndex;
	}

	/// <summary>
	/// Breaks the text into lines that fit rectWidth (between words where it can) and keeps as many lines
	/// as rectHeight and maxLines allow. Returns false when some text did not fit.
	/// </summary>
	static public bool WrapText (string text, out string finalText, bool wrapLineColors = false)
	{
		if (rectWidth < 1 || rectHeight < 1 || finalLineHeight < 1f)
		{
			finalText = "";
			return false;
		}

		float height = (maxLines > 0) ? Mathf.Min(rectHeight, maxLines * finalLineHeight) : rectHeight;
		int maxLineCount = (maxLines > 0) ? maxLines : 1000000;
		maxLineCount = Mathf.FloorToInt(Mathf.Min(maxLineCount, height / finalLineHeight) + 0.01f);

		if (maxLineCount == 0)
		{
			finalText = "";
			return false;
		}

		if (string.IsNullOrEmpty(text)) text = " ";
		Update(false);

		StringBuilder sb = new StringBuilder();
		int lineCount = 1;
		bool fits = true;
		string[] paragraphs = text.Split('\n');

		for (int p = 0; p < paragraphs.Length; ++p)
		{
			if (p > 0)
			{
				if (lineCount == maxLineCount) { fits = false; break; }
				sb.Append('\n');
				++lineCount;
			}

			string para = paragraphs[p];
			float x = 0f;
			int lineStart = sb.Length;
			int lastSpace = -1;

			for (int i = 0; i < para.Length; ++i)
			{
				char ch = para[i];
				float w = GetGlyphWidth(ch, 0, finalSize);
				if (w == 0f) continue;
				w += finalSpacingX;

				if (x > 0f && Mathf.RoundToInt(x + w) > rectWidth)
				{
					// Start a new line, after the last space when there is one.
					if (lineCount == maxLineCount) { fits = false; break; }

					if (ch == ' ')
					{
						sb.Append('\n');
						++lineCount;
						lineStart = sb.Length;
						lastSpace = -1;
						x = 0f;
						continue;
					}

					if (lastSpace >= 0)
					{
						string rest = sb.ToString(lastSpace + 1, sb.Length - lastSpace - 1);
						sb.Length = lastSpace;
						sb.Append('\n');
						lineStart = sb.Length;
						sb.Append(rest);
						x = 0f;
						for (int k = 0; k < rest.Length; ++k) x += GetGlyphWidth(rest[k], 0, finalSize) + finalSpacingX;
					}
					else
					{
						sb.Append('\n');
						lineStart = sb.Length;
						x = 0f;
					}
					++lineCount;
					lastSpace = -1;
				}

				if (ch == ' ') lastSpace = sb.Length;
				sb.Append(ch);
				x += w;
			}

			if (!fits) break;
		}

		finalText = sb.ToString();
		return fits;
	}
}
