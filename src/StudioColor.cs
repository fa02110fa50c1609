/*
 * Holds one color's codes, names, 0..1 RGB floats, YUV values and alpha, plus optional separate
 * RGB and CMYK values kept in the "Ins" arrays. Color families are derived from a hue group index,
 * and brightness and category index are computed on first read and then cached. Hex and CMYK
 * setters fill the float arrays, and toRGBHexString turns the chosen source back into a six-digit
 * hex string. The static helpers parse color strings written as decimal codes, "#RRGGBB" or
 * "0x2RRGGBB".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StudioColor
{

    // enum value for current color
    public static int CurrentColor = 16; // LDraw Color Code
    public static int CustomColor = -100; //Special value not in color code
    public enum ColorFamilyT
    {
        All = 0,
        Neutral =1,
        Red,
        Orange,
        Yellow,
        Green,
        Cyan,
        Blue,
        Violet,
        Magenta
    }
    private List<ColorFamilyT> colorFamilyList;

    // For ui 
    private int m_categoryNameIndex = -100;
    public bool IsShowOnColorPalette { get; set; }
    public int CategoryIndex
    {
        get
        {
            if (m_categoryNameIndex == -100) {
                m_categoryNameIndex = ColorLibrary.IndexOfCategoryName(CategoryName);
            }
            return m_categoryNameIndex;
        }
    }
    private float m_brightness = -1;
    public float Brightness
    {
        get {
            // Weighted sum of the channels plus 1/Alpha, so more transparent colors rank brighter;
            // opaque white gives 0.2127+0.7152+0.0722+1 = 2.0001, and black at alpha 0.5 gives 2.
            // RGBValue and Alpha must be set before the first read, because the value is cached
            // after that.
            if (m_brightness == -1){
                m_brightness = (RGBValue[0] * 0.2127f + RGBValue[1] * 0.7152f + RGBValue[2] * 0.0722f + (1 / Alpha));
            }
            return m_brightness;
        }
    }


    private int colorGroupIndex;
    /// <summary>
    /// The setter appends families without clearing the list, so setting it more than once
    /// accumulates entries.
    /// </summary>
    public int ColorGroupIndex { get { return colorGroupIndex; } set { colorGroupIndex = value; updateColorFamilyList(); } }
    private int colorCode;
    private string colorName;

    // for LDDP
    private float[] rgbValue;
    private float[] yuvValue;

    private float[] rgbValueForIns;
    private float[] cmykValueForIns;

    private float alpha;
    private string categoryName;
    private int blColorId;
    private int ldrawColorCode;
    private int lddColorCode;

    public int BLColorID { get { return blColorId; } set { blColorId = value; } }
    public int LDrawColorCode { get { return ldrawColorCode; } set { ldrawColorCode = value; } }
    public int LDDColorCode { get { return lddColorCode; } set { lddColorCode = value; } }

    public int ColorCode { get { return colorCode; } set { colorCode = value; } }
    public string ColorName { get { return colorName; } set { colorName = value; } }
    public float[] RGBValue { get { return rgbValue; } }
    public float[] YUVValue { get { return yuvValue; } set { yuvValue = value; } }
    public ColorUtils.rgbColor RGBColor { get; set; }

    public float[] InsRGBValue { get { return rgbValueForIns; } }
    public float[] InsCMYKValue { get { return cmykValueForIns; } }

    public float Alpha { get { return alpha; } set { alpha = value; } }
    public string CategoryName { get { return categoryName; } set { categoryName = value; } }
    public string CategoryNickName { get; set; }
    public bool IsCustomColor { get; set; }

    public List<ColorFamilyT> ColorFamilyList { get { return colorFamilyList; } }

    public StudioColor()
    {
        rgbValue = new float[3];
        colorFamilyList = new List<ColorFamilyT>();
    }

    public bool IsInColorFamily(ColorFamilyT colorFamily)
    {
        return colorFamilyList.Contains(colorFamily);
    }

    /// <summary>
    /// Groups 0 to 21 step around the hue wheel from magenta-red through orange, yellow, green,
    /// cyan and blue back to magenta. Boundary groups join two or three families, -1 maps to
    /// Neutral, and any other value adds nothing. All is never added, so IsInColorFamily(All) is
    /// false.
    /// </summary>
    public void updateColorFamilyList()
    {
        switch (colorGroupIndex)
        {
            case -1: // Special
                colorFamilyList.Add(ColorFamilyT.Neutral);
                break;
            case 0:
                colorFamilyList.Add(ColorFamilyT.Magenta);
                colorFamilyList.Add(ColorFamilyT.Red);
                break;
            case 1:
                colorFamilyList.Add(ColorFamilyT.Red);
                break;
            case 2:
            case 3:
            case 4:
                colorFamilyList.Add(ColorFamilyT.Red);
                colorFamilyList.Add(ColorFamilyT.Orange);
                break;
            case 5:
                colorFamilyList.Add(ColorFamilyT.Orange);
                break;
            case 6:
            case 7:
                colorFamilyList.Add(ColorFamilyT.Orange);
                colorFamilyList.Add(ColorFamilyT.Yellow);
                break;
            case 8:
                colorFamilyList.Add(ColorFamilyT.Yellow);
                break;
            case 9:
            case 10:
            case 11:
                colorFamilyList.Add(ColorFamilyT.Yellow);
                colorFamilyList.Add(ColorFamilyT.Green);
                break;
            case 12:
                colorFamilyList.Add(ColorFamilyT.Green);
                break;
            case 13:
                colorFamilyList.Add(ColorFamilyT.Green);
                colorFamilyList.Add(ColorFamilyT.Cyan);
                break;
            case 14:
                colorFamilyList.Add(ColorFamilyT.Cyan);
                break;
            case 15:
            case 16:
                colorFamilyList.Add(ColorFamilyT.Cyan);
                colorFamilyList.Add(ColorFamilyT.Blue);
                break;
            case 17:
                colorFamilyList.Add(ColorFamilyT.Blue);
                break;
            case 18:
            case 19:
                colorFamilyList.Add(ColorFamilyT.Blue);
                colorFamilyList.Add(ColorFamilyT.Violet);
                colorFamilyList.Add(ColorFamilyT.Magenta);
                break;
            case 20:
                colorFamilyList.Add(ColorFamilyT.Violet);
                colorFamilyList.Add(ColorFamilyT.Magenta);
                break;
            case 21:
                colorFamilyList.Add(ColorFamilyT.Magenta);
                break;
        }
    }

    public void setRGBByHexString(string rgbInHexStr, bool isForIns = false)
    {
        // Strings longer than six characters are taken to carry a leading character such as "#"
        // that is skipped; for example, "#FF8000" gives 1.0, 128/255 ≈ 0.502 and 0.0.
        if (rgbInHexStr.Length > 6)
        {
            if (!isForIns)
            {
                rgbValue[0] = Convert.ToInt32(rgbInHexStr.Substring(1, 2), 16) / 255.0f;
                rgbValue[1] = Convert.ToInt32(rgbInHexStr.Substring(3, 2), 16) / 255.0f;
                rgbValue[2] = Convert.ToInt32(rgbInHexStr.Substring(5, 2), 16) / 255.0f;
            }
            else
            {
                // The separate array is allocated only on first use, so it stays null until an Ins
                // value is set.
                if (rgbValueForIns == null)
                {
                    rgbValueForIns = new float[3];
                }
                rgbValueForIns[0] = Convert.ToInt32(rgbInHexStr.Substring(1, 2), 16) / 255.0f;
                rgbValueForIns[1] = Convert.ToInt32(rgbInHexStr.Substring(3, 2), 16) / 255.0f;
                rgbValueForIns[2] = Convert.ToInt32(rgbInHexStr.Substring(5, 2), 16) / 255.0f;
            }

        }
        else
        {
            if (!isForIns)
            {
                rgbValue[0] = Convert.ToInt32(rgbInHexStr.Substring(0, 2), 16) / 255.0f;
                rgbValue[1] = Convert.ToInt32(rgbInHexStr.Substring(2, 2), 16) / 255.0f;
                rgbValue[2] = Convert.ToInt32(rgbInHexStr.Substring(4, 2), 16) / 255.0f;
            }
            else
            {
                if (rgbValueForIns == null)
                {
                    rgbValueForIns = new float[3];
                }
                rgbValueForIns[0] = Convert.ToInt32(rgbInHexStr.Substring(0, 2), 16) / 255.0f;
                rgbValueForIns[1] = Convert.ToInt32(rgbInHexStr.Substring(2, 2), 16) / 255.0f;
                rgbValueForIns[2] = Convert.ToInt32(rgbInHexStr.Substring(4, 2), 16) / 255.0f;
            }
        }
    }
    public void setCMYKByString(string cmykString)
    {
        if (cmykValueForIns == null)
        {
            // The array is allocated before the count check, so a string without exactly four
            // parts leaves zeros or earlier values in place.
            cmykValueForIns = new float[4];
        }
        string[] cmykArray = cmykString.Split(',');
        if (cmykArray.Length != 4)
        {
            return;
        }
        // Inputs are percentages; for example, "0,50,100,0" becomes 0, 0.5, 1 and 0.
        cmykValueForIns[0] = float.Parse(cmykArray[0]) / 100.0f;
        cmykValueForIns[1] = float.Parse(cmykArray[1]) / 100.0f;
        cmykValueForIns[2] = float.Parse(cmykArray[2]) / 100.0f;
        cmykValueForIns[3] = float.Parse(cmykArray[3]) / 100.0f;
    }
    public string toRGBHexString(bool isForIns = false, bool useCMYK = false)
    {
        // The main RGB is used when Ins output is not requested or the chosen Ins source was never
        // set.
        if (!isForIns || ((!useCMYK && rgbValueForIns == null) || (useCMYK && cmykValueForIns == null)))
        {
            return String.Format("{0:X2}{1:X2}{2:X2}",
                Mathf.RoundToInt(rgbValue[0] * 255.0f),
                Mathf.RoundToInt(rgbValue[1] * 255.0f),
                Mathf.RoundToInt(rgbValue[2] * 255.0f)
                );
        }

        if (useCMYK) {
            // Standard CMYK conversion, channel = (1 − ink) × (1 − K); for example, C=M=Y=0 and
            // K=0.2 give 0.8 × 255 = 204 per channel, or "CCCCCC".
            float red = (1.0f - cmykValueForIns[0]) * (1.0f - cmykValueForIns[3]);
            float green = (1.0f - cmykValueForIns[1]) * (1.0f - cmykValueForIns[3]);
            float blue = (1.0f - cmykValueForIns[2]) * (1.0f - cmykValueForIns[3]);
            return String.Format("{0:X2}{1:X2}{2:X2}",
                Mathf.RoundToInt(red * 255.0f),
                Mathf.RoundToInt(green * 255.0f),
                Mathf.RoundToInt(blue * 255.0f)
                );
        } else {
            return String.Format("{0:X2}{1:X2}{2:X2}",
                Mathf.RoundToInt(rgbValueForIns[0] * 255.0f),
                Mathf.RoundToInt(rgbValueForIns[1] * 255.0f),
                Mathf.RoundToInt(rgbValueForIns[2] * 255.0f)
                );
        }
    }

    public static int parseColorCodeFromString(string colorString)
    {
        int outColorCode = 16;
        // Contains matches anywhere in the string, and Substring(2) passes everything after the
        // first two characters, including the "2", to the library lookup.
        if (colorString.Contains("0x2"))
        {
            outColorCode = ColorLibrary.Instance.GetLDrawColorCodeForCustomColor(colorString.Substring(2));
        }
        else if (colorString.Contains("#"))
        {
            outColorCode = ColorLibrary.Instance.GetLDrawColorCodeForCustomColor(colorString.Substring(1));
        }
        else
        {
            // Plain decimal codes are parsed directly, and int.Parse throws on anything
            // non-numeric.
            outColorCode = int.Parse(colorString); 
        }
        return outColorCode;
    }

    public static int[] parseColorFromString(string colorString)
    {
        if (colorString.Contains("0x2"))
        {
            // Channels start after the three-character prefix; for example, "0x2FF8000" yields
            // 255, 128 and 0.
            return new int[]{ Convert.ToInt32(colorString.Substring(3, 2), 16),
                                Convert.ToInt32(colorString.Substring(5, 2), 16),
                                Convert.ToInt32(colorString.Substring(7, 2), 16)};
        }
        else if (colorString.Contains("#"))
        {
            return new int[]{ Convert.ToInt32(colorString.Substring(1, 2), 16),
                                Convert.ToInt32(colorString.Substring(3, 2), 16),
                                Convert.ToInt32(colorString.Substring(5, 2), 16)};
        }
        else
        {
            // Null signals a plain color code with no RGB components.
            return null;
        }
    }
}
