/*
 * Converts font point sizes to pixels, indexes the operating system's installed fonts by family
 * and style, and applies either a bundled resource font or a dynamic OS font to a UILabel. The
 * lazily created Instance fills the family list, the per-family style lists and the
 * family-and-style to OS name map once through LoadFontLists. The lookup getters and the OS path
 * of ChangeFontForLabel read those maps afterwards, and two caches let repeated label updates
 * reuse the same Font objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Ins_FontManager
{
	/// <summary>
	/// Scales by PaperSize_PPI over PointsPerInch and rounds to the nearest int; with illustrative
	/// values of 12 points, 144 PPI and 72 points per inch the result is 24.
	/// </summary>
	public static int ConvertFontSizePointsToPixels(float points)
	{
		float pointsPerInch = Ins_StyleHelper.LengthUnit.PointsPerInch;
		float ppi = Ins_StyleHelper.LengthUnit.PaperSize_PPI;

		return Mathf.RoundToInt(points * ppi / pointsPerInch);
	}

	private static Ins_FontManager _instance = null;

    public static Ins_FontManager Instance
    {
        get
        {
            // The first access builds the instance and scans the installed fonts; LoadFontLists
            // appends without clearing, so this path fills the maps once.
            if(_instance == null)
            {
                _instance = new Ins_FontManager();
                _instance.LoadFontLists();
            }
                
            return _instance;
        }
    }
        
    private List<string> m_fontFamilyList = new List<string>();
	public List<string> FontFamilyList{
		get{
			return m_fontFamilyList;
		}
	}

    private Dictionary<string, List<FontStyle>> m_fontStylesPerFamily = new Dictionary<string, List<FontStyle>>();
    private Dictionary<KeyValuePair<string, FontStyle>, string> m_fontNamePerFamilyAndStyle = new Dictionary<KeyValuePair<string, FontStyle>, string>();

    public List<FontStyle> GetFontStyles(string fontFamily)
    {
        // The indexers throw KeyNotFoundException for a family or pair the scan did not record;
        // each recorded family's list starts with one style, so index 0 exists.
        return m_fontStylesPerFamily[fontFamily];
    }

    public FontStyle GetFirstFontStyle(string fontFamily)
    {
        return m_fontStylesPerFamily[fontFamily][0];
    }

    public string GetFontName(string fontFamily, FontStyle fontStyle)
    {
        return m_fontNamePerFamilyAndStyle[new KeyValuePair<string, FontStyle>(fontFamily, fontStyle)];
    }


    /// <summary>
    /// Resource fonts are keyed by family and OS fonts by OS name plus size; both caches are
    /// created on first use.
    /// </summary>
    Dictionary<string, Font> cachedFontdic;
    Dictionary<string, Font> cachedDynamicFontdic;
    public void ChangeFontForLabel(UILabel label,
        string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16)
    {
        {
            if (string.IsNullOrEmpty(fontFamily))
                return;

            if (cachedFontdic == null)
                cachedFontdic = new Dictionary<string, Font>();

            Font newFont = null;
            // A failed Resources.Load is cached as null as well, so later calls for that family
            // skip the resource lookup and go straight to the OS font path below.
            if (!cachedFontdic.TryGetValue(fontFamily, out newFont))
            {
                newFont = Resources.Load("Font/" + fontFamily) as Font;
                cachedFontdic.Add(fontFamily, newFont);
            }

            if (newFont != null)
            {
                label.ambigiousFont = newFont;
                label.fontStyle = fontStyle;
                label.fontSize = fontSize;
                label.Invalidate(true);
                return;
            }
        }

        {
            if (cachedDynamicFontdic == null)
                cachedDynamicFontdic = new Dictionary<string, Font>();

            List<FontStyle> fontStyleList;
            if (!m_fontStylesPerFamily.TryGetValue(fontFamily, out fontStyleList))
            {
                // Falls back to Arial and then to the first scanned family; the style check below
                // needs a list, so at least one family must have been scanned.
                fontFamily = "Arial";
                if (!m_fontStylesPerFamily.TryGetValue(fontFamily, out fontStyleList))
                {
                    fontFamily = m_fontStylesPerFamily.Keys.First();
                    m_fontStylesPerFamily.TryGetValue(fontFamily, out fontStyleList);
                }
            }

            // A style the family lacks is replaced by its first listed style; an empty list only
            // updates the label's size.
            if (!fontStyleList.Contains(fontStyle))
            {
                if (fontStyleList.Count > 0)
                    fontStyle = fontStyleList[0];
                else
                {
                    label.fontSize = fontSize;
                    label.Invalidate(true);
                    return;
                }
            }
            // OS fonts are created per name and size, so "Arial Bold" at 16 is cached as "Arial
            // Bold_16" and shared by every label using that pair.
            var cacheID = GetFontName(fontFamily, fontStyle) + "_" + fontSize;
            Font newFont;
            if (!cachedDynamicFontdic.TryGetValue(cacheID, out newFont))
            {
                newFont = Font.CreateDynamicFontFromOSFont(GetFontName(fontFamily, fontStyle), fontSize);
                cachedDynamicFontdic.Add(cacheID, newFont);
            }

            label.ambigiousFont = newFont;
            label.fontStyle = fontStyle;
            label.fontSize = fontSize;
            label.Invalidate(true);
        }
    }

    public void LoadFontLists()
    {
        string[] installedFonts = Font.GetOSInstalledFontNames();
        for (int i = 0; i < installedFonts.Length; i++)
        {
            if (installedFonts[i].StartsWith("."))
                continue;

            string installedFontName = installedFonts[i];
            string fontFamily;
            FontStyle fontStyle;
            // The combined suffix is tested first because a name ending in " Bold Italic" also
            // ends in " Italic"; for example "Verdana Bold Italic" becomes family "Verdana" with
            // BoldAndItalic, not family "Verdana Bold".
            if (installedFontName.EndsWith(" Bold Italic"))
            {
                fontStyle = FontStyle.BoldAndItalic;
                fontFamily = installedFontName.Substring(0, installedFontName.Length - " Bold Italic".Length);
            }
            else if (installedFontName.EndsWith(" Bold"))
            {
                fontStyle = FontStyle.Bold;
                fontFamily = installedFontName.Substring(0, installedFontName.Length - " Bold".Length);
            }
            else if (installedFontName.EndsWith(" Italic"))
            {
                fontStyle = FontStyle.Italic;
                fontFamily = installedFontName.Substring(0, installedFontName.Length - " Italic".Length);
            }
            else
            {
                fontStyle = FontStyle.Normal;
                fontFamily = installedFontName;
            }

            var fontFamilyAndStyle = new KeyValuePair<string, FontStyle>(fontFamily, fontStyle);

            // A repeated family-and-style pair overwrites the stored name and adds the style to
            // that family's list again.
            m_fontNamePerFamilyAndStyle[fontFamilyAndStyle] = installedFontName;
            if (m_fontFamilyList.Contains(fontFamily))
                m_fontStylesPerFamily[fontFamily].Add(fontStyle);
            else
            {
                m_fontFamilyList.Add(fontFamily);
                m_fontStylesPerFamily[fontFamily] = new List<FontStyle>() { fontStyle };
            }
        }
    }
}
