/*
 * Builds and serves one lazily created catalog of brick colors keyed by LDraw color code, with
 * mappings to and from studio, BL and LDD color ids. On first access the constructor reads a
 * tab-separated definition file, then the custom color directory and an override file. These fill
 * a StudioColor table, a parallel table of Unity Color values and four id-mapping dictionaries,
 * and the constructor then sorts the palette-visible colors into family lists. Lookups fall back
 * to code 0 or to black when a code is missing, and dimmed and instruction colors are computed on
 * first request and cached. Nearest-color searches compare against Solid Colors entries in RGB,
 * YUV or CIE delta-E space.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// The constructor is private, so Instance is the only way to obtain the object, and every table
/// below belongs to that single object.
/// </summary>
public class ColorLibrary
{
	/// <summary>
	/// The order of steps matters. The archive manager is fetched first because every loader reads
	/// through it. The tables are created before LoadColorDefinitionFromLocal fills them.
	/// GenerateColorFamily runs last because it reads the filled LDraw table. The loader's bool
	/// result is ignored, so a missing definition file leaves every table and family list empty.
	/// </summary>
	private ColorLibrary()
    {
        m_studioArchiveManager = StudioArchiveManager.Instance;

        m_ldrawColorTableByCode = new Dictionary<int, StudioColor>();
        m_colorTableByCode = new Dictionary<int, Color>();
        m_insColorTableByCode = new Dictionary<int, Color>();
        m_insCMYKColorTableByCode = new Dictionary<int, Color>();
        m_disableColorTableByCode = new Dictionary<int, Color>();
        m_colorFamilyDic = new Dictionary<StudioColor.ColorFamilyT, List<StudioColor>>();

        // Keys are lowercased hex strings and values are the codes handed out by
        // GetLDrawColorCodeForCustomColor.
        m_CustomColorToCode = new Dictionary<string, int>();
                
        LoadColorDefinitionFromLocal();

        GenerateColorFamily();
    }

    public static ColorLibrary Instance
    {
        get
        {
            // The null check and the construction both sit inside the lock. Concurrent first
            // callers therefore wait, and the constructor with all its file reading runs once.
            // Every later call still takes the lock before returning the stored object.
            lock (syncRoot)
            {
                if (s_instance == null)
                {
                    s_instance = new ColorLibrary();
                }
            }
            return s_instance;
        }
    }

    public bool IsLoaded
    {
        get
        {
            return m_isLoaded;
        }
    }

    public Color ColorForCollision
    {
        get
        {
            return m_ColorForCollision;
        }
    }

    public Color DefaultDisableColor
    {
        get
        {
            return m_DefaultDisableColor;
        }
    }
    /// <summary>
    /// The edge colors have public setters, so callers may replace them at run time, and the
    /// getters return whatever was last set.
    /// </summary>
    public Color DefaultEdgeColor
    {
        get
        {
            return m_DefaultEdgeColor;
        }
        set
        {
            m_DefaultEdgeColor = value;
        }
    }
    public Color DefaultEdgeColorForBlack
    {
        get
        {
            return m_DefaultEdgeColorForBlack;
        }
        set
        {
            m_DefaultEdgeColorForBlack = value;
        }
    }
    public Color DefaultDisableEdgeColor
    {
        get
        {
            return m_DefaultDisableEdgeColor;
        }
        set
        {
            m_DefaultDisableEdgeColor = value;
        }
    }
    public Color DefaultTransparentEdgeColor
    {
        get
        {
            return m_DefaultTransparentEdgeColor;
        }
        set
        {
            m_DefaultTransparentEdgeColor = value;
        }
    }

    public Color DefaultInsTransparentEdgeColor
    {
        get
        {
            return m_DefaultInsTransparentEdgeColor;
        }
        set
        {
            m_DefaultInsTransparentEdgeColor = value;
        }
    }

    public Color Cyan
    {
        get
        {
            return m_Cyan;
        }
    }

    public Color LightCyan
    {
        get
        {
            return m_LightCyan;
        }
    }

    public Color VeryLightCyan
    {
        get
        {
            return m_VeryLightCyan;
        }
    }

    public Color Green
    {
        get
        {
            return m_Green;
        }
    }

    public Color Red
    {
        get
        {
            return m_Red;
        }
    }

    public Color White
    {
        get
        {
            return m_White;
        }
    }

    public int GetBLColorIdFromLDrawId(int ldrawColorCode) // ldraw 색상 코드값에 해당하는 레고 색상 코드 값을 돌려줌.
    {
        if (ldrawColorCode == 16) // LII으로 from_lego에 지정된 16값을 변환 과정에서 스킵. BL에없는 값(Random color, studiocolorcode: 9999999)이므로 bl값은 = -1 
            return -1; 
        else if (ldrawColorCode == 24) // LII으로 from_lego에 지정된 24 edge 값을 변환 과정에서 스킵. BL에없는 값(Random color, studiocolorcode: 9999999)이므로 bl값은 = -2
            return -2;

        ColorMappingInfo info;
        
        // The result is the BL id stored in the LDraw mapping. A row with an empty BL column
        // stores 0, so a returned 0 cannot tell an unmapped code from one mapped to no BL id.
        if (m_colorMappingMapFromLDraw.TryGetValue(ldrawColorCode, out info))
            return info.blColorId;

        return 0; // 해당 값을 못 찾을 경우 0 리턴.
    }

    /// <summary>
    /// Finds or creates a color for a hex RGB string. The lookup key is lowercased, so "FF8800" and
    /// "ff8800" share one code.
    /// </summary>
    public int GetLDrawColorCodeForCustomColor(string rgbValue)
    {
        int colorCode = 0; // 찾을 수 없으면 0 => black

        var key = rgbValue.ToLower();

        // On a miss, the new code is the current StudioColor.CustomColor value and the counter is
        // then decremented, so successive new custom colors get descending codes. The new color
        // enters the StudioColor table, the Color table and this cache, but no mapping dictionary
        // or family list, so palettes built earlier never show it.
        if (!m_CustomColorToCode.TryGetValue(key, out colorCode))
        {
            // 못찾았으면 새롭게 생성해서 넣어준다.

            // coroCode는 새로 할당한다.
            colorCode = StudioColor.CustomColor--;

            var newColor = new StudioColor();

            newColor.setRGBByHexString(rgbValue, false);
            newColor.Alpha = 1.0f;
            newColor.LDrawColorCode = colorCode;
            // The name keeps the caller's original casing, while the cache key above is the
            // lowercased form.
            newColor.ColorName = rgbValue;
            newColor.CategoryName = "Solid Colors";

            m_CustomColorToCode.Add(key, colorCode);
            m_ldrawColorTableByCode.Add(colorCode, newColor);
            // This Color entry is added alongside the StudioColor entry because
            // GetColorForLDrawCode reads only this table.
            m_colorTableByCode.Add(newColor.LDrawColorCode, new Color(newColor.RGBValue[0], newColor.RGBValue[1], newColor.RGBValue[2], newColor.Alpha));
        }

        return colorCode;
    }

    public int GetLDrawColorCodeFromBLId(int blColorId) // BL 색상 코드값에 해당하는 ldraw 색상 코드 값을 돌려줌.
    {
        ColorMappingInfo info;

        // An "o" row adds its BL id even when that id is 0, so looking up 0 can return a real
        // LDraw code. Other rows reach this map only with a nonzero BL id and no to_bl token.
        if (m_colorMappingMapFromBL.TryGetValue(blColorId, out info))
            return info.ldrawColorCode;

        return -1; // 해당 값을 못 찾을 경우 -1 리턴.
    }

    public int GetLDrawColorCodeFromLDDId(int lddColorId) // LDD 색상 코드값에 해당하는 ldraw 색상 코드 값을 돌려줌.
    {
        ColorMappingInfo info;

        // This map is filled only by rows with a nonzero LDD code, and rows whose direction lists
        // to_lego are left out.
        if (m_colorMappingMapFromLDD.TryGetValue(lddColorId, out info))
            return info.ldrawColorCode;

        return -1; // 해당 값을 못 찾을 경우 -1 리턴.
    }

    public Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> ColorFamilyDic
    {
        get
        {
            // Returns the live dictionary, so a caller that edits a list changes what every other
            // caller sees.
            return m_colorFamilyDic;
        }
    }

    /// <summary>
    /// Gives the sort rank of a category. The nine known names map to 0 through 8 in palette order,
    /// and any other string, including a different case or extra spaces, gives 100. Every loader
    /// drops rows whose category returns 100, so this list also decides which categories exist at
    /// all.
    /// </summary>
    public static int IndexOfCategoryName(string name)
    {
        if (name.Equals("Solid Colors"))
            return 0;
        if (name.Equals("Transparent Colors"))
            return 1;
        if (name.Equals("Chrome Colors"))
            return 2;
        if (name.Equals("Pearl Colors"))
            return 3;
        if (name.Equals("Metallic Colors"))
            return 4;
        if (name.Equals("Milky Colors"))
            return 5;
        if (name.Equals("Glitter Colors"))
            return 6;
        if (name.Equals("Speckle Colors"))
            return 7;
        if (name.Equals("Rubber Colors"))
            return 8;

        return 100;
    }

    public Color GetColorForFamily(StudioColor.ColorFamilyT type)
    {
        // Each hue family is shown by the Color of one fixed LDraw code, read through
        // GetColorForLDrawCode, so a code missing from the table gives black. Neutral, All and any
        // other value give the transparent Color.clear.
        switch (type)
        {
            case StudioColor.ColorFamilyT.Magenta:
                return GetColorForLDrawCode(26);
            case StudioColor.ColorFamilyT.Red:
                return GetColorForLDrawCode(4);
            case StudioColor.ColorFamilyT.Orange:
                return GetColorForLDrawCode(25);
            case StudioColor.ColorFamilyT.Yellow:
                return GetColorForLDrawCode(14);
            case StudioColor.ColorFamilyT.Green:
                return GetColorForLDrawCode(2);
            case StudioColor.ColorFamilyT.Cyan:
                return GetColorForLDrawCode(322);
            case StudioColor.ColorFamilyT.Blue:
                return GetColorForLDrawCode(1);
            case StudioColor.ColorFamilyT.Violet:
                return GetColorForLDrawCode(85);
            default: // ColorFamilyT.Neutral, ColorFamilyT.All
                return Color.clear;
        }
    }

    /// <summary>
    /// Fills m_colorFamilyDic with an All list plus one list for each family in colorFamilyTList,
    /// each holding only palette-visible colors. The lists hold the same StudioColor objects as the
    /// table, so later in-place edits show in them. It uses Add, so it must run only once on the
    /// dictionary, which the constructor does.
    /// </summary>
    private void GenerateColorFamily()
    {
        List<StudioColor.ColorFamilyT> colorFamilyTList = new List<StudioColor.ColorFamilyT>();
        colorFamilyTList.Add(StudioColor.ColorFamilyT.Neutral);
        colorFamilyTList.Add(StudioColor.ColorFamilyT.Magenta);
        colorFamilyTList.Add(StudioColor.ColorFamilyT.Red);
        colorFamilyTList.Add(StudioColor.ColorFamilyT.Orange);
        colorFamilyTList.Add(StudioColor.ColorFamilyT.Yellow);
        colorFamilyTList.Add(StudioColor.ColorFamilyT.Green);
        colorFamilyTList.Add(StudioColor.ColorFamilyT.Cyan);
        colorFamilyTList.Add(StudioColor.ColorFamilyT.Blue);
        colorFamilyTList.Add(StudioColor.ColorFamilyT.Violet);
                
        List<StudioColor> colorList = new List<StudioColor>();

        foreach (var pair in m_ldrawColorTableByCode)
        {
            if(!pair.Value.IsShowOnColorPalette)
                continue;

            colorList.Add(pair.Value);
        }

		// Sort List
		colorList.Sort(delegate (StudioColor x, StudioColor y)
        {
			// The All list is ordered by category rank from IndexOfCategoryName, then colors
			// without a nickname before colors with one, then by nickname, CategoryIndex and
			// finally ColorName. For example, a Solid color (rank 0) always comes before a
			// Transparent one (rank 1), whatever the names.
			int ret = IndexOfCategoryName(x.CategoryName) - IndexOfCategoryName(y.CategoryName);
            if (ret < 0)
                return -1;
            else if (ret > 0)
                return 1;

			// The empty first branch lets two colors that both lack a nickname fall through to the
			// CategoryIndex comparison.
			if (string.IsNullOrEmpty(x.CategoryNickName) && string.IsNullOrEmpty(y.CategoryNickName)) { }
			else
			{
				if (string.IsNullOrEmpty(x.CategoryNickName))
					return -1;
				if (string.IsNullOrEmpty(y.CategoryNickName))
					return 1;
				
				ret = x.CategoryNickName.CompareTo(y.CategoryNickName);
				if (ret != 0)
					return ret;
			}

			int ret2 = x.CategoryIndex - y.CategoryIndex;
            if (ret2 != 0)
                return ret2;
            return (x.ColorName.CompareTo(y.ColorName));
        });

        // All is added before the family loop. The Add for each family would also throw if
        // colorFamilyTList ever held the same family twice.
        m_colorFamilyDic.Add(StudioColor.ColorFamilyT.All, colorList);

        // Each family rescans the whole table and asks the color itself through IsInColorFamily,
        // so the number of family lists a color lands in depends on that method.
        foreach (var type in colorFamilyTList)
        {
            colorList = new List<StudioColor>();
            m_colorFamilyDic.Add(type, colorList);

            foreach (var pair in m_ldrawColorTableByCode)
            {
                if (!pair.Value.IsShowOnColorPalette)
                    continue;

                if (pair.Value.IsInColorFamily(type))
                {
                    colorList.Add(pair.Value);
                }
            }

            // Sort List
            colorList.Sort(delegate (StudioColor x, StudioColor y)
            {
				// Family lists share the category and nickname ordering with All, but then sort by
				// Brightness ascending instead of by CategoryIndex and name. Equal brightness
				// compares as 0, and List.Sort is not stable, so such colors may come out in any
				// relative order.
				int ret = IndexOfCategoryName(x.CategoryName) - IndexOfCategoryName(y.CategoryName);
                if (ret < 0)
                    return -1;
                else if (ret > 0)
                    return 1;

				if (string.IsNullOrEmpty(x.CategoryNickName) && string.IsNullOrEmpty(y.CategoryNickName)) { }
				else
				{
					if (string.IsNullOrEmpty(x.CategoryNickName))
						return -1;
					if (string.IsNullOrEmpty(y.CategoryNickName))
						return 1;

					ret = x.CategoryNickName.CompareTo(y.CategoryNickName);
					if (ret != 0)
						return ret;
				}

				float v1 = x.Brightness;
                float v2 = y.Brightness;

                if (v1 == v2) return 0;
                else if (v1 > v2) return 1;
                else return -1;

            });
        }

        
    }
    
    /// <summary>
    /// Reads the main definition file and turns each tab-separated row into a StudioColor and a
    /// ColorMappingInfo. The columns are 0 studio code, 1 BL id (empty gives 0), 2 LDraw code, 3
    /// LDD code (empty gives 0), 4 to 7 names, 8 RGB hex, 9 alpha, 10 category, 11 family group and
    /// 12 direction. Columns 13 (instruction RGB) and 14 (instruction CMYK) are optional. The
    /// method returns false only when the file is missing; otherwise custom colors are loaded on
    /// top and it returns true.
    /// </summary>
    private bool LoadColorDefinitionFromLocal()
    {
        m_isLoaded = true;

        // The four mapping dictionaries are created here rather than in the constructor, so they
        // exist even when the definition file is missing.
        m_colorMappingMapFromLDD = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromBL = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromLDraw = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromStudio = new Dictionary<int, ColorMappingInfo>();
                
        string colorDefPath = StudioPathInfoManager.AppFolderPath + "data/StudioColorDefinition.txt";

        // The catalog file replaces the standard one only when both flags are set and that file
        // exists. The check uses File.Exists on disk, while the read goes through the archive
        // manager.
        if (ColladaExporter.IS_FOR_CATALOG && ColladaExporter.IS_FOR_CATALOG_SOHO)
        {
            string catalogColorPath = StudioPathInfoManager.AppFolderPath + "data/StudioColorDefinition_catalog.txt";

            if (File.Exists(catalogColorPath))
                colorDefPath = catalogColorPath;
        }

        if (!m_studioArchiveManager.Exists(colorDefPath))
            return false;

        string[] lines = m_studioArchiveManager.ReadAllLines(colorDefPath);
        int colorCode = 0;
        int blColorId = 0;
        int ldrawColorCode = 0;
        int colorGroup = 0;
        int lddColorCode = 0;
        string colorName;
        string blColorName;
        string ldrawColorName;
        string lddColorName;
        string rgbString;
        float alphaValue;
        string categoryName;
        int categoryIndex;
        string directionInfo;
        string insColorString = string.Empty;
        string insCMYKcolorString = string.Empty;

        // Starting at 1 skips the header row. Each line is trimmed before splitting, so leading or
        // trailing tabs are removed and empty trailing optional columns disappear, which the
        // length checks below allow for.
        for (int i = 1; i < lines.Length; i++)
        {
            // Reset for each line so optional columns from an earlier row are not carried into a
            // row that lacks them.
            insColorString = string.Empty;
            insCMYKcolorString = string.Empty;

            string line = lines[i].Trim();
            if (string.IsNullOrEmpty(line))
            {
                continue;
            }
            string[] result = line.Split('\t');
            // A parse failure, a row with fewer than 13 columns, or a repeated key passed to Add
            // throws here. The catch logs the exception and the line, drops the rest of that row
            // and continues with the next row.
            try
            {
                colorCode = int.Parse(result[0]);

                if (string.IsNullOrEmpty(result[1]))
                    blColorId = 0;
                else
                    blColorId = int.Parse(result[1]);

                ldrawColorCode = int.Parse(result[2]);

                if (!string.IsNullOrEmpty(result[3]))
                    lddColorCode = int.Parse(result[3]);
                else
                    lddColorCode = 0;

                colorName = result[4];
                blColorName = result[5];
                ldrawColorName = result[6];
                lddColorName = result[7];
                rgbString = result[8];
                alphaValue = float.Parse(result[9]);
                categoryName = result[10];
                colorGroup = int.Parse(result[11]); // The group index among 8 color families.
                // Lowercased so "o" and the direction tokens match whatever their case in the
                // file.
                directionInfo = result[12].ToLower();

                if (result.Length > 13)
                    insColorString = result[13].ToLower();                
                if (result.Length > 14)
                    insCMYKcolorString = result[14].ToLower();

                var mappingInfo = new ColorMappingInfo();

                mappingInfo.blColorId = blColorId;
                mappingInfo.blColorName = blColorName;
                mappingInfo.ldrawColorCode = ldrawColorCode;
                mappingInfo.ldrawColorName = ldrawColorName;
                mappingInfo.lddColorCode = lddColorCode;
                mappingInfo.lddColorName = lddColorName;

                StudioColor studioColor = new StudioColor();
                studioColor.ColorCode = colorCode;
                studioColor.BLColorID = blColorId;
                studioColor.LDrawColorCode = ldrawColorCode;
                studioColor.LDDColorCode = lddColorCode;

                studioColor.ColorName = colorName;
                // The second argument false sets the main RGB. Passing true further down sets the
                // instruction RGB on the same color.
                studioColor.setRGBByHexString(rgbString, false);
                studioColor.Alpha = alphaValue;
                studioColor.CategoryName = categoryName;
                studioColor.ColorGroupIndex = colorGroup;

                if (!string.IsNullOrEmpty(insColorString))
                    studioColor.setRGBByHexString(insColorString, true);

                if (!string.IsNullOrEmpty(insCMYKcolorString))
                    studioColor.setCMYKByString(insCMYKcolorString);

                // A row with an unknown category is dropped whole: its objects are already built,
                // but no dictionary has been touched yet.
                if (IndexOfCategoryName(categoryName) == 100)
                {
                    // 정의하지 않는 색상이면 그냥 넘어간다.
                    continue;
                }

				// 포함될 컬러맵. ldrawColorCode에도 동일하게 적용
                if (colorCode >= 0)
                {
                    // color.indexOfCategoryName()에 의해서 리스트에 추가된다.
                    studioColor.IsShowOnColorPalette = true;
                }
                else
                {
                    // color.indexOfCategoryName()에 의해서 리스트에서 제거된다.
                    studioColor.IsShowOnColorPalette = false;
                }

                // A nonnegative studio code makes the color palette-visible, and a negative one
                // hides it. An "o" row then goes into every map: LDraw, BL (even with id 0), LDD
                // when nonzero, studio, and both color tables. The LDraw, BL and LDD maps and the
                // color tables use Add, so a repeated key throws. The studio map uses the indexer,
                // so the last row with a given studio code wins.
                if (directionInfo.Equals("o")) // default로 모두 mapping on.
                {
                    // PriviNex방식은 유니크 값이 아니므로."

                    m_colorMappingMapFromLDraw.Add(ldrawColorCode, mappingInfo); // 일단 LDraw 색상코드가 유니크 하므로 문제 없어야함.
                    m_colorMappingMapFromBL.Add(blColorId, mappingInfo); // from json file

                    if (lddColorCode != 0)
                        m_colorMappingMapFromLDD.Add(lddColorCode, mappingInfo); // From lif files.
                    
                    m_colorMappingMapFromStudio[colorCode] = mappingInfo;

                    m_ldrawColorTableByCode.Add(studioColor.LDrawColorCode, studioColor);
                    m_colorTableByCode.Add(studioColor.LDrawColorCode, new Color(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha));
                }
                else
                {
                    // direction에 정의된것에 따라 매핑 방향이 다르게 걸림.

                    var enabledSettings = directionInfo.Split(',');

                    // Any other direction is a comma-separated list of tokens. Each known token
                    // sets one flag and unknown tokens are ignored. A list with no known token
                    // acts like "o", except that a BL id or LDD code of 0 is not mapped.
                    bool B_Privinex_Send = false;
                    bool B_Privinex_Receive = false;

                    bool B_LEGO_Send = false;
                    bool B_LEGO_Receive = false;

                    bool B_Ignore = false;

                    foreach (string setting in enabledSettings)
                    {
                        if (setting == "from_lego") // Lego ->Studio mapping 불가.
                            B_LEGO_Receive = true;
                        if (setting == "from_bl") // PriviNex- > Studio mapping 불가.
                            B_Privinex_Receive = true;
                        if (setting == "to_lego") // Studio->Lego mapping 불가
                            B_LEGO_Send = true;
                        if (setting == "to_bl") // Studio ->PriviNex mapping 불가
                            B_Privinex_Send = true;
                        if (setting == "ignore") // 색상 팔레트 불가
                            B_Ignore = true;
                    }

                    // The ignore token can only hide a color. It never shows a color that a
                    // negative studio code has already hidden.
                    if (studioColor.IsShowOnColorPalette)
                        studioColor.IsShowOnColorPalette = !B_Ignore;

                    // 일단 ldraw쪽 모두
                    if (!B_LEGO_Receive && !B_Privinex_Receive)
                    {
                        // With from_lego or from_bl the color stays out of the LDraw map, the
                        // studio map and both color tables, so lookups by its LDraw code fall back
                        // to defaults. Its BL and LDD ids below can still map to that LDraw code.
                        m_colorMappingMapFromLDraw.Add(ldrawColorCode, mappingInfo); // 일단 LDraw 색상코드가 유니크 하므로 문제 없어야함.

                        // Unlike the "o" branch, the first row with a given studio code keeps it
                        // here.
                        if (!m_colorMappingMapFromStudio.ContainsKey(colorCode))
                            m_colorMappingMapFromStudio.Add(colorCode, mappingInfo);

                        m_ldrawColorTableByCode.Add(studioColor.LDrawColorCode, studioColor);
                        m_colorTableByCode.Add(studioColor.LDrawColorCode, new Color(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha));
                    }

                    // to_bl keeps the BL id out of the reverse map, and a BL id of 0 is never
                    // mapped in this branch.
                    if (blColorId != 0 && !B_Privinex_Send)
                        m_colorMappingMapFromBL.Add(blColorId, mappingInfo); // from json file

                    if (lddColorCode != 0 && !B_LEGO_Send)
                        m_colorMappingMapFromLDD.Add(lddColorCode, mappingInfo); // From lif files.
                }
            }
            catch (Exception e) // 해당 코드값을 가진 색상이 없을 경우 - blaster에서 코드 체계를 다르게 쓸 경우 대비한 코드.
            {
                Debug.Log(e);
                Debug.Log(line);
            }
        }

        try
        {
            // Custom colors load inside their own try, so a failure there leaves the base colors
            // already in the tables and is only logged.
            loadCustomColorDifinition();
        }
        catch(Exception e)
        {
            Debug.Log(e);
            Debug.Log(e.StackTrace);
        }

        return true;
    }

    /// <summary>
    /// Applies the override file in the cached app data directory on top of the current tables,
    /// after first adding colors from the custom color directory through
    /// loadCustomColorDifinition2. It is public, and every path returns true, including a missing
    /// file or a thrown exception, so the result says nothing about success.
    /// </summary>
    public bool loadCustomColorDifinition()
    {

        try
        {
            // Generate Custom Color from Directory.
            loadCustomColorDifinition2();

            // Load Custom Color.

            m_insCMYKColorTableByCode.Clear();
            // Both instruction-color caches are cleared first, so GetInsColorForLDrawCode
            // recomputes colors changed below instead of returning earlier results.
            m_insColorTableByCode.Clear();

            int colorCode = 0;
            int blColorId = 0;
            int ldrawColorCode = 0;
            int colorGroup = 0;
            int lddColorCode = 0;
            string colorName;
            string blColorName;
            string ldrawColorName;
            string lddColorName;
            string rgbString;
            float alphaValue;
            string categoryName;
            int categoryIndex;
            string directionInfo;
            string insColorString = string.Empty;
            string insCMYKcolorString = string.Empty;

            // This file lives in the cached app data directory, a different location from the
            // custom color directory that loadCustomColorDifinition2 reads.
            string path = StudioPathInfoManager.DefaultCachedAppDataDirectory + "CustomColorDefinition.txt";

            if (!m_studioArchiveManager.Exists(path))
                return true;

            string[] lines = m_studioArchiveManager.ReadAllLines(path);

            // Unlike the other loaders, lines here are neither trimmed nor skipped when empty, the
            // BL column must hold a number, and columns 13 and 14 are required. A row that breaks
            // any of these throws and is logged by the inner catch.
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] result = line.Split('\t');

                try
                {
                    colorCode = int.Parse(result[0]);

                    blColorId = int.Parse(result[1]);

                    ldrawColorCode = int.Parse(result[2]);

                    if (!string.IsNullOrEmpty(result[3]))
                        lddColorCode = int.Parse(result[3]);
                    else
                        lddColorCode = 0;

                    colorName = result[4];
                    blColorName = result[5];
                    ldrawColorName = result[6];
                    lddColorName = result[7];
                    rgbString = result[8];
                    alphaValue = float.Parse(result[9]);
                    categoryName = result[10];
                    colorGroup = int.Parse(result[11]); // The group index among 8 color families.
                    directionInfo = result[12].ToLower();
                    insColorString = result[13].ToLower();
                    insCMYKcolorString = result[14].ToLower();

                    var mappingInfo = new ColorMappingInfo();

                    mappingInfo.blColorId = blColorId;
                    mappingInfo.blColorName = blColorName;
                    mappingInfo.ldrawColorCode = ldrawColorCode;
                    mappingInfo.ldrawColorName = ldrawColorName;
                    mappingInfo.lddColorCode = lddColorCode;
                    mappingInfo.lddColorName = lddColorName;

                    StudioColor studioColor = new StudioColor();
                    studioColor.ColorCode = colorCode;
                    studioColor.BLColorID = blColorId;
                    studioColor.LDrawColorCode = ldrawColorCode;
                    studioColor.LDDColorCode = lddColorCode;

                    // The StudioColor built here is only a carrier for the row's RGB and alpha.
                    // When the LDraw code already exists, it takes the existing color's name
                    // instead of the row's.
                    if (m_ldrawColorTableByCode.ContainsKey(studioColor.LDrawColorCode))
                        colorName = m_ldrawColorTableByCode[studioColor.LDrawColorCode].ColorName;

                    studioColor.ColorName = colorName;
                    studioColor.setRGBByHexString(rgbString, false);
                    studioColor.Alpha = alphaValue;
                    studioColor.CategoryName = categoryName;
                    studioColor.ColorGroupIndex = colorGroup;

                    if (!string.IsNullOrEmpty(insColorString))
                        studioColor.setRGBByHexString(insColorString, true);
                    if (!string.IsNullOrEmpty(insCMYKcolorString))
                        studioColor.setCMYKByString(insCMYKcolorString);

                    if (IndexOfCategoryName(categoryName) == 100)
                    {
                        // 정의하지 않는 색상이면 그냥 넘어간다.
                        continue;
                    }

                    // Only "o" rows change the tables. Rows with any other direction are parsed
                    // and then dropped.
                    if (directionInfo.Equals("o")) // default로 모두 mapping on.
                    {
                        if (colorCode >= 0)
                        {
                            // color.indexOfCategoryName()에 의해서 리스트에 추가된다.
                            studioColor.IsShowOnColorPalette = true;
                        }
                        else
                        {
                            // color.indexOfCategoryName()에 의해서 리스트에서 제거된다.
                            studioColor.IsShowOnColorPalette = false;
                        }

						// For a known studio code, the row's ids and names are copied onto the
						// info fetched for that code, but only when the row's LDraw code already
						// has a color. An unknown studio code gets the row's info as a new entry,
						// whatever its LDraw code.
						if (m_colorMappingMapFromStudio.ContainsKey(colorCode)) // colorCode == Studio colorCode는 고유 아이디인데, 해당 값이 스튜디오에서 기존에 사용되지 않던 색상에 대한 것이라면, 기존에 아이디가 중복되었는지 여부를 확인해야한다.
                        {
                            if (m_ldrawColorTableByCode.ContainsKey(ldrawColorCode))
                            {
                                ColorMappingInfo info = m_colorMappingMapFromStudio[colorCode];
                                info.blColorId = mappingInfo.blColorId;
                                info.blColorName = mappingInfo.blColorName;

                                info.lddColorCode = mappingInfo.lddColorCode;
                                info.lddColorName = mappingInfo.lddColorName;
                                info.ldrawColorCode = mappingInfo.ldrawColorCode;
                                info.ldrawColorName = mappingInfo.ldrawColorName;
                            }
                        }
                        else
                        {
                            m_colorMappingMapFromStudio[colorCode] = mappingInfo;
                        }

                        // The existing StudioColor is changed in place, so every family list and
                        // every caller holding that object sees the new RGB, alpha and instruction
                        // values. Its name, category and ids stay as they were.
                        if (m_ldrawColorTableByCode.ContainsKey(ldrawColorCode))
                        {
                            // 덮어씌워준다.
                            StudioColor dupColor = m_ldrawColorTableByCode[ldrawColorCode];
                            dupColor.setRGBByHexString(rgbString, false);
                            dupColor.Alpha = alphaValue;

                            if (!string.IsNullOrEmpty(insColorString))
                                dupColor.setRGBByHexString(insColorString, true);
                            if (!string.IsNullOrEmpty(insCMYKcolorString))
                                dupColor.setCMYKByString(insCMYKcolorString);
                        }

                        // The Color entry is replaced only for an existing code, using the same
                        // RGB and alpha just applied. A row whose LDraw code has no color adds
                        // nothing to either table.
                        if (m_colorTableByCode.ContainsKey(ldrawColorCode))
                        {
                            // 덮어씌워준다.
                            m_colorTableByCode[studioColor.LDrawColorCode] = new Color(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha);
                        }
                    }
                }
                catch (Exception e) // 해당 코드값을 가진 색상이 없을 경우 - blaster에서 코드 체계를 다르게 쓸 경우 대비한 코드.
                {
                    Debug.Log(e);
                    Debug.Log(line);
                }
            }

            return true;
        }
        catch
        {
            // Any exception outside the per-line handler, including one from
            // loadCustomColorDifinition2, ends up here and still gives true.
            return true;
        }
    }


    /// <summary>
    /// Adds colors from the custom color directory. If that directory is missing, it is created and
    /// seeded with every file from the application's data/CustomColors folder. Any failure during
    /// that step is silently ignored, and the copy relies on DefaultCustomColorDirectory ending
    /// with a path separator.
    /// </summary>
    private bool loadCustomColorDifinition2()
    {
        // Get From Local File.
        if (!Directory.Exists(StudioPathInfoManager.DefaultCustomColorDirectory))
        {
            string folder_path = StudioPathInfoManager.DefaultCustomColorDirectory;
            try
            {
                Directory.CreateDirectory(folder_path);

                // Copy Files from the exe folder.
                string StudioCustomColorFolder = StudioPathInfoManager.AppFolderPath + "data/CustomColors/";
                foreach (string file in Directory.GetFiles(StudioCustomColorFolder))
                {
                    File.Copy(file, folder_path + Path.GetFileName(file));
                }

            }
            catch
            {
            }
        }

        // The column layout matches the main definition file, plus an optional column 15 that
        // holds a category nickname.
        string defFilePath = StudioPathInfoManager.DefaultCustomColorDirectory + "CustomColorDefinition.txt";

        if (!m_studioArchiveManager.Exists(defFilePath))
            return true;

        string[] lines = m_studioArchiveManager.ReadAllLines(defFilePath);
        int colorCode = 0;
        int blColorId = 0;
        int ldrawColorCode = 0;
        int colorGroup = 0;
        int lddColorCode = 0;
        string colorName;
        string blColorName;
        string ldrawColorName;
        string lddColorName;
        string rgbString;
        float alphaValue;
        string categoryName;
        int categoryIndex;
        string directionInfo;
        string insColorString = string.Empty;
        string insCMYKcolorString = string.Empty;
        string categoryNickName = string.Empty;

        for (int i = 1; i < lines.Length; i++)
        {
            insColorString = string.Empty;
            insCMYKcolorString = string.Empty;
            categoryNickName = string.Empty;

            string line = lines[i].Trim();
            if (string.IsNullOrEmpty(line))
            {
                continue;
            }
            string[] result = line.Split('\t');
            try
            {
                // Studio and LDraw codes are both shifted by 500000. A row with 12 in both columns
                // becomes studio code 500012 and LDraw code 500012, while BL and LDD ids are left
                // unshifted.
                colorCode = int.Parse(result[0]) + 500000;

                if (string.IsNullOrEmpty(result[1]))
                    blColorId = 0;
                else
                    blColorId = int.Parse(result[1]);

                ldrawColorCode = int.Parse(result[2]) + 500000;

                if (!string.IsNullOrEmpty(result[3]))
                    lddColorCode = int.Parse(result[3]);
                else
                    lddColorCode = 0;

                colorName = result[4];
                blColorName = result[5];
                ldrawColorName = result[6];
                lddColorName = result[7];
                rgbString = result[8];
                alphaValue = float.Parse(result[9]);
                categoryName = result[10];
                colorGroup = int.Parse(result[11]); // The group index among 8 color families.
                directionInfo = result[12].ToLower();

                if (result.Length > 13)
                    insColorString = result[13].ToLower();
                if (result.Length > 14)
                    insCMYKcolorString = result[14].ToLower();

                if(result.Length > 15)
                    categoryNickName = result[15];

                var mappingInfo = new ColorMappingInfo();

                mappingInfo.blColorId = blColorId;
                mappingInfo.blColorName = blColorName;
                mappingInfo.ldrawColorCode = ldrawColorCode;
                mappingInfo.ldrawColorName = ldrawColorName;
                mappingInfo.lddColorCode = lddColorCode;
                mappingInfo.lddColorName = lddColorName;

                StudioColor studioColor = new StudioColor();
                studioColor.ColorCode = colorCode;
                studioColor.BLColorID = blColorId;
                studioColor.LDrawColorCode = ldrawColorCode;
                studioColor.LDDColorCode = lddColorCode;

                studioColor.ColorName = colorName;
                studioColor.setRGBByHexString(rgbString, false);
                studioColor.Alpha = alphaValue;
                studioColor.CategoryName = categoryName;
                studioColor.ColorGroupIndex = colorGroup;

                if (!string.IsNullOrEmpty(insColorString))
                    studioColor.setRGBByHexString(insColorString, true);
                if (!string.IsNullOrEmpty(insCMYKcolorString))
                    studioColor.setCMYKByString(insCMYKcolorString);

                if (IndexOfCategoryName(categoryName) == 100)
                {
                    // 정의하지 않는 색상이면 그냥 넘어간다.
                    continue;
                }

                if (colorCode >= 0)
                {
                    // color.indexOfCategoryName()에 의해서 리스트에 추가된다.
                    studioColor.IsShowOnColorPalette = true;
                }
                else
                {
                    // color.indexOfCategoryName()에 의해서 리스트에서 제거된다.
                    studioColor.IsShowOnColorPalette = false;
                }

                // Every color from this file is marked custom and carries its nickname. The family
                // sort uses the nickname to place these colors after nickname-less colors of the
                // same category.
                studioColor.CategoryNickName = categoryNickName;
                studioColor.IsCustomColor = true;

                // Every insertion in this method checks ContainsKey first. A key already present
                // from the base file or an earlier load keeps its first value, and repeated calls
                // through loadCustomColorDifinition do not throw.
                if (directionInfo.Equals("o")) // default로 모두 mapping on.
                {
                    // PriviNex방식은 유니크 값이 아니므로."

                    if (!m_colorMappingMapFromLDraw.ContainsKey(ldrawColorCode))
                        m_colorMappingMapFromLDraw.Add(ldrawColorCode, mappingInfo); // 일단 LDraw 색상코드가 유니크 하므로 문제 없어야함.

                    if (!m_colorMappingMapFromBL.ContainsKey(blColorId))
                        m_colorMappingMapFromBL.Add(blColorId, mappingInfo); // from json file

                    if (lddColorCode != 0)
                    {
                        if (!m_colorMappingMapFromLDD.ContainsKey(lddColorCode))
                            m_colorMappingMapFromLDD.Add(lddColorCode, mappingInfo); // From lif files.
                    }
                    if (!m_colorMappingMapFromStudio.ContainsKey(colorCode))
                        m_colorMappingMapFromStudio.Add(colorCode, mappingInfo);

                    if (!m_ldrawColorTableByCode.ContainsKey(studioColor.LDrawColorCode))
                        m_ldrawColorTableByCode.Add(studioColor.LDrawColorCode, studioColor);

                    if (!m_colorTableByCode.ContainsKey(studioColor.LDrawColorCode))
                        m_colorTableByCode.Add(studioColor.LDrawColorCode, new Color(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha));
                }
                else
                {
                    // direction에 정의된것에 따라 매핑 방향이 다르게 걸림.

                    var enabledSettings = directionInfo.Split(',');

                    bool B_Privinex_Send = false;
                    bool B_Privinex_Receive = false;

                    bool B_LEGO_Send = false;
                    bool B_LEGO_Receive = false;

                    bool B_Ignore = false;

                    foreach (string setting in enabledSettings)
                    {
                        if (setting == "from_lego") // Lego ->Studio mapping 불가.
                            B_LEGO_Receive = true;
                        if (setting == "from_bl") // PriviNex- > Studio mapping 불가.
                            B_Privinex_Receive = true;
                        if (setting == "to_lego") // Studio->Lego mapping 불가
                            B_LEGO_Send = true;
                        if (setting == "to_bl") // Studio ->PriviNex mapping 불가
                            B_Privinex_Send = true;
                        if(setting == "ignore") // 색상 팔레트 불가
                            B_Ignore = true;
                    }

                    if (studioColor.IsShowOnColorPalette)
                        studioColor.IsShowOnColorPalette = !B_Ignore;

                    // 일단 ldraw쪽 모두
                    if (!B_LEGO_Receive && !B_Privinex_Receive)
                    {
                        if (!m_colorMappingMapFromLDraw.ContainsKey(ldrawColorCode))
                            m_colorMappingMapFromLDraw.Add(ldrawColorCode, mappingInfo); // 일단 LDraw 색상코드가 유니크 하므로 문제 없어야함.

                        if (!m_colorMappingMapFromStudio.ContainsKey(colorCode))
                            m_colorMappingMapFromStudio.Add(colorCode, mappingInfo);

                        if (!m_ldrawColorTableByCode.ContainsKey(studioColor.LDrawColorCode))
                            m_ldrawColorTableByCode.Add(studioColor.LDrawColorCode, studioColor);
                        if (!m_colorTableByCode.ContainsKey(studioColor.LDrawColorCode))
                            m_colorTableByCode.Add(studioColor.LDrawColorCode, new Color(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha));
                    }

                    if (blColorId != 0 && !B_Privinex_Send)
                    {
                        if (!m_colorMappingMapFromBL.ContainsKey(blColorId))
                            m_colorMappingMapFromBL.Add(blColorId, mappingInfo); // from json file
                    }

                    if (lddColorCode != 0 && !B_LEGO_Send)
                    {
                        if (!m_colorMappingMapFromLDD.ContainsKey(lddColorCode))
                            m_colorMappingMapFromLDD.Add(lddColorCode, mappingInfo); // From lif files.
                    }
                }
            }
            catch (Exception e) // 해당 코드값을 가진 색상이 없을 경우 - blaster에서 코드 체계를 다르게 쓸 경우 대비한 코드.
            {
                Debug.Log(e);
                Debug.Log(line);
            }
        }

        return true;
    }

    /// <summary>
    /// Returns a dimmed color for an LDraw code and caches it on first request. A known code keeps
    /// its RGB and takes the alpha of m_DefaultDisableColor (0.1); an unknown code gets gray (0.5,
    /// 0.5, 0.5) with alpha 0.1.
    /// </summary>
    public Color GetDisableColorForLDrawCode(int code)
    {
        if (!m_disableColorTableByCode.ContainsKey(code))
        {
            if (!m_colorTableByCode.ContainsKey(code))
            {
                m_disableColorTableByCode[code] = new Color(0.5f, 0.5f, 0.5f, 0.1f);
            }
            else
            {
                Color color = new Color(m_colorTableByCode[code].r, m_colorTableByCode[code].g, m_colorTableByCode[code].b, m_DefaultDisableColor.a);
                m_disableColorTableByCode[code] = color;
            }
        }

        return m_disableColorTableByCode[code];
    }

    /// <summary>
    /// An unknown code falls back to the entry for code 0, and if that entry is also missing the
    /// result is null.
    /// </summary>
    public StudioColor GetStudioColorForLDrawCode(int code)
    {
        StudioColor ret;
        if (m_ldrawColorTableByCode.TryGetValue(code, out ret))
            return ret;
        m_ldrawColorTableByCode.TryGetValue(0, out ret); // 기본 색
        return ret;
    }

    /// <summary>
    /// Reads only the Color table. An unknown code gives opaque black, unlike the code-0 fallback
    /// used for StudioColor lookups.
    /// </summary>
    public Color GetColorForLDrawCode(int code)
    {
        Color ret;
        if (m_colorTableByCode.TryGetValue(code, out ret))
            return ret;
        return Color.black;
    }
    
    /// <summary>
    /// Resolves an instruction color once for each code and mode, then serves it from the matching
    /// cache. It prefers the explicit instruction RGB, then the instruction CMYK converted to RGB,
    /// then the ordinary Color table value; the first two take their alpha from the StudioColor. An
    /// unknown code resolves through the code-0 StudioColor but is cached under the requested code.
    /// </summary>
    public Color GetInsColorForLDrawCode(int code, bool useCMYK = false)
    {
        Color ret;

        if (useCMYK && m_insCMYKColorTableByCode.TryGetValue(code, out ret))
            return ret;
        else if (!useCMYK && m_insColorTableByCode.TryGetValue(code, out ret))
            return ret;

        StudioColor color = GetStudioColorForLDrawCode(code);

        if(!useCMYK && color.InsRGBValue != null)
        {
            ret = new Color(color.InsRGBValue[0], color.InsRGBValue[1], color.InsRGBValue[2], color.Alpha);
        }
        else if (useCMYK && color.InsCMYKValue != null)
        {
            // Same formula as ConvertCMYKToRGB. For example, C=0, M=1, Y=1, K=0.2 gives r=0.8,
            // g=0, b=0.
            float r = (1.0f - color.InsCMYKValue[0]) * (1.0f - color.InsCMYKValue[3]);
            float g = (1.0f - color.InsCMYKValue[1]) * (1.0f - color.InsCMYKValue[3]);
            float b = (1.0f - color.InsCMYKValue[2]) * (1.0f - color.InsCMYKValue[3]);
            
            ret = new Color(r, g, b, color.Alpha);
        }
        else
        {
            // 기존 색상 사용
            // studio marcet에 등록된 색상이 많은 경우에는 대부분이 insrgbValue가 입력되어 있지 않다.
            ret = GetColorForLDrawCode(code);
        }

        // Add cannot hit an existing key here, because the cache lookup above has already missed
        // for this code and mode.
        if(!useCMYK)
            m_insColorTableByCode.Add(code, ret);
        else
            m_insCMYKColorTableByCode.Add(code, ret);

        return ret;
    }
    
    /// <summary>
    /// Resolves a studio code through the studio map to its LDraw code, then to the StudioColor. A
    /// mapped code whose LDraw color is missing falls back to code 0. The unmapped codes -10, -11
    /// and -12 go to the fixed LDraw codes 256, 80 and 82, and any other unmapped code goes to code
    /// 0. Each fallback yields null if that code is absent.
    /// </summary>
    public StudioColor GetStudioColor(int studioColorCode)
    {
        StudioColor ret;

        ColorMappingInfo info;
        if (m_colorMappingMapFromStudio.TryGetValue(studioColorCode, out info))
        {
            if (m_ldrawColorTableByCode.TryGetValue(info.ldrawColorCode, out ret))
                return ret;
            m_ldrawColorTableByCode.TryGetValue(0, out ret); // 기본 색            
        }
        else
        {
            if (studioColorCode == -10)
            {
                m_ldrawColorTableByCode.TryGetValue(256, out ret); // 기본 색
            }
            else if (studioColorCode == -11)
            {
                m_ldrawColorTableByCode.TryGetValue(80, out ret); // 기본 색
            }
            else if (studioColorCode == -12)
            {
                m_ldrawColorTableByCode.TryGetValue(82, out ret); // 기본 색
            }
            else
            {
                m_ldrawColorTableByCode.TryGetValue(0, out ret); // 기본 색
            }
        }

        return ret;
    }

    /// <summary>
    /// A linear scan for an exact match. Color equality compares the four floats exactly, so a
    /// color that went through any arithmetic may not match. The first match in dictionary order
    /// wins, and no match gives -1.
    /// </summary>
    public int GetLDrawCodeForColor(Color color)
    {
        ICollection values = m_colorTableByCode.Values;
        foreach (var pair in m_colorTableByCode)
        {
            if (pair.Value.Equals(color))
                return pair.Key;
        }
        return -1;
    }

    /// <summary>
    /// Both methods return the live internal collections, so changes made through them reach the
    /// library.
    /// </summary>
    public ICollection GetLDrawColors()
    {
        return m_ldrawColorTableByCode.Values;
    }

    public Dictionary<int, Color> GetLDrawColorCodeToColorDic()
    {
        return m_colorTableByCode;
    }

    /// <summary>
    /// Fades from white toward a fixed gold as price rises, on a log scale where t =
    /// log10(price*10) / log10(50). A price of 0.1 gives t=0 (white), 1 gives t≈0.59, and values
    /// near 5 approach 1. Prices of 5 or more, or of 0 or less, give plain gold.
    /// </summary>
    public Color GetColorForPrice(float price)
    {
        if (price < 5 && price > 0)
        {
            return Color.Lerp(Color.white, new Color(212.0f / 255.0f, 175.0f / 255.0f, 55.0f / 255.0f), Mathf.Log10(Mathf.Max(price * 10.0f, 0)) / Mathf.Log10(50.0f));
        }
        else
        {
            return new Color(212.0f / 255.0f, 175.0f / 255.0f, 55.0f / 255.0f);
        }
    }

    /// <summary>
    /// Uses the same log scale as GetColorForPrice, with 1 + round(2t) dollar signs. A price of
    /// 0.05 gives "$", 1 gives "$$" and 4.9 gives "$$$". A price of 5 or more, or of 0 or less,
    /// gives "-".
    /// </summary>
    public string GetMarksForPrice(float price)
    {
        if (price < 5 && price > 0)
        {
            return new string('$', 1 + Mathf.RoundToInt(Mathf.Log10(Mathf.Max(price * 10.0f, 0)) / Mathf.Log10(50.0f) * 2.0f));
        }
        else
        {
            return "-";
        }
    }

    /// <summary>
    /// Standard CMYK to RGB with all values in 0-1. For example, c=0, m=0.5, y=1, k=0 gives r=1,
    /// g=0.5, b=0.
    /// </summary>
    public static void ConvertCMYKToRGB(float c, float m, float y, float k, out float r, out float g, out float b)
    {
        r = (1.0f - c) * (1.0f - k);
        g = (1.0f - m) * (1.0f - k);
        b = (1.0f - y) * (1.0f - k);
    }

    /// <summary>
    /// The inverse of ConvertCMYKToRGB: K is one minus the largest channel, and C, M and Y are
    /// rescaled by 1 - K. For example, r=0.8, g=0.4, b=0.2 gives k=0.2, c=0, m=0.5, y=0.75.
    /// </summary>
    public static void ConvertRGBToCMYK(float r, float g, float b, out float c, out float m, out float y, out float k)
    {        
        k = 1.0f - Mathf.Max(new float[] { r, g, b });
        c = (1.0f - r - k) / (1.0f - k);
        m = (1.0f - g - k) / (1.0f - k);
        y = (1.0f - b - k) / (1.0f - k);
    }


    /// <summary>
    /// Returns the LDraw code of the Solid Colors entry nearest to the given color by squared YUV
    /// distance, or 15 if no Solid Colors entry exists. Strict less-than means the first entry at
    /// the smallest distance, in dictionary order, wins. Each candidate's YUV triple is computed
    /// once and stored on the StudioColor.
    /// </summary>
    public int getSimilarColorCodeForColor_YUV(Color color)
    {
        int baseColorCode = 15;
        float minDiff = float.MaxValue;

        // Both sides are scaled to 0-255 before the transform so that distances compare on one
        // scale. White, for example, gives Y=255 with U and V near 0.
        Vector3 yuv = yuvTransformMatrix.MultiplyPoint(new Vector3(color.r, color.g, color.b) * 255.0f);

        foreach (var colorInfo in m_ldrawColorTableByCode.Values)
        {
            if (colorInfo.CategoryName != "Solid Colors")
                continue;

            if (colorInfo.YUVValue == null)
            {
                colorInfo.YUVValue = new float[3];

                Vector3 vYUV = yuvTransformMatrix.MultiplyPoint(new Vector3(colorInfo.RGBValue[0], colorInfo.RGBValue[1], colorInfo.RGBValue[2]) * 255.0f);
                colorInfo.YUVValue[0] = vYUV.x;
                colorInfo.YUVValue[1] = vYUV.y;
                colorInfo.YUVValue[2] = vYUV.z;
               
            }

            float diff = Mathf.Pow(colorInfo.YUVValue[0] - yuv[0], 2) + Mathf.Pow(colorInfo.YUVValue[1] - yuv[1], 2) + Mathf.Pow(colorInfo.YUVValue[2] - yuv[2], 2);
            if (diff < minDiff)
            {
                minDiff = diff;
                baseColorCode = colorInfo.LDrawColorCode;
            }
        }

        return baseColorCode;
    }

    /// <summary>
    /// The same search as the YUV version, in 0-1 RGB, where color[0..2] are r, g and b. Pure red
    /// (1,0,0) against a candidate (0.8, 0.1, 0.1) gives 0.04 + 0.01 + 0.01 = 0.06.
    /// </summary>
    public int getSimilarColorCodeForColor_RGB(Color color)
    {
        int baseColorCode = 15;
        float minDiff = float.MaxValue;

        foreach (var colorInfo in m_ldrawColorTableByCode.Values)
        {
            if (colorInfo.CategoryName != "Solid Colors")
                continue;

            float diff = Mathf.Pow(colorInfo.RGBValue[0] - color[0], 2) + Mathf.Pow(colorInfo.RGBValue[1] - color[1], 2) + Mathf.Pow(colorInfo.RGBValue[2] - color[2], 2);
            if (diff < minDiff)
            {
                minDiff = diff;
                baseColorCode = colorInfo.LDrawColorCode;
            }
        }

        return baseColorCode;
    }

    /// <summary>
    /// Nearest Solid Colors entry by CIE delta E from ColorUtils, with 15 as the default. The
    /// rgbColor for each StudioColor is built on first use and stored on that color.
    /// </summary>
    public int getSimilarColorCodeForColor_CIE(Color color, bool onlyUseGrayColor = false, List<int> majorColorCodeList = null, float threshold = 0.0f)
    {
        int baseColorCode = 15;
        float minDiff = float.MaxValue;

        var myRgb = new ColorUtils.rgbColor(color.r, color.g, color.b);

        // With a major list and a positive threshold, those codes are tried first and only a delta
        // E below threshold times 100 is accepted; a threshold of 0.05, for example, accepts
        // values under 5. Any accepted code returns at once. This pass does not filter by category
        // and resolves unknown codes through the code-0 fallback.
        if(majorColorCodeList != null && threshold > 0.0f)
        {
            foreach (int code in majorColorCodeList)
            {
                var otherColor = Instance.GetStudioColorForLDrawCode(code);

                if (otherColor.RGBColor == null)
                {
                    otherColor.RGBColor = new ColorUtils.rgbColor(otherColor.RGBValue[0], otherColor.RGBValue[1], otherColor.RGBValue[2]);
                }

                float diff = ColorUtils.getColorDeltaE(myRgb, otherColor.RGBColor);

                if(diff < threshold * 100.0f && diff < minDiff)
                {
                    minDiff = diff;
                    baseColorCode = otherColor.LDrawColorCode;
                }
            }

            if(minDiff != float.MaxValue)
            {
                return baseColorCode;
            }
        }

        // Otherwise every table color is searched, or only the Neutral family list when
        // onlyUseGrayColor is set, which holds palette-visible colors alone. In both cases only
        // Solid Colors entries count.
        ICollection<StudioColor> colorInfoList = m_ldrawColorTableByCode.Values;

        if(onlyUseGrayColor)
        {
            colorInfoList = m_colorFamilyDic[StudioColor.ColorFamilyT.Neutral];
        }
        
        foreach (var colorInfo in colorInfoList)
        {
            if (colorInfo.CategoryName != "Solid Colors")
                continue;

            if(colorInfo.RGBColor == null)
            {
                colorInfo.RGBColor = new ColorUtils.rgbColor(colorInfo.RGBValue[0], colorInfo.RGBValue[1], colorInfo.RGBValue[2]);
            }

           float diff = ColorUtils.getColorDeltaE(myRgb, colorInfo.RGBColor);

            if (diff < minDiff)
            {
                minDiff = diff;
                baseColorCode = colorInfo.LDrawColorCode;
            }
        }

        return baseColorCode;
    }
    /// <summary>
    /// Created on first access to Instance, under syncRoot.
    /// </summary>
    private static ColorLibrary s_instance = null;
    private static object syncRoot = new object();
    
    private bool m_isLoaded;
    private StudioArchiveManager m_studioArchiveManager;

    /// <summary>
    /// Keyed by LDraw code. Every path that adds a StudioColor here also adds its Color to
    /// m_colorTableByCode under the same key. The two tables must stay in step because different
    /// lookups read different tables.
    /// </summary>
    private Dictionary<int, StudioColor> m_ldrawColorTableByCode;
    private Dictionary<int, Color> m_colorTableByCode;
    /// <summary>
    /// Caches filled by GetInsColorForLDrawCode and cleared by loadCustomColorDifinition.
    /// </summary>
    private Dictionary<int, Color> m_insColorTableByCode;
    private Dictionary<int, Color> m_insCMYKColorTableByCode;

    private Dictionary<int, Color> m_disableColorTableByCode; // 반투명 색상 정보들 저장.
    private Dictionary<string, int> m_CustomColorToCode;

    private Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> m_colorFamilyDic;

    /// <summary>
    /// Public maps from LDD, LDraw, BL and studio ids to ColorMappingInfo entries.
    /// LoadColorDefinitionFromLocal creates them, and any caller can change them.
    /// </summary>
    public Dictionary<int, ColorMappingInfo> m_colorMappingMapFromLDD;
    public Dictionary<int, ColorMappingInfo> m_colorMappingMapFromLDraw;
    public Dictionary<int, ColorMappingInfo> m_colorMappingMapFromBL;
    public Dictionary<int, ColorMappingInfo> m_colorMappingMapFromStudio;



    private Color m_ColorForCollision = new Color(0.5f, 0f, 0f, 0.1f);
    /// <summary>
    /// GetDisableColorForLDrawCode uses only this color's alpha.
    /// </summary>
    private Color m_DefaultDisableColor = new Color(1, 1, 1, 0.1f);

    private Color m_DefaultEdgeColor = new Color(0.3f, 0.3f, 0.3f, 0.35f);
    private Color m_DefaultEdgeColorForBlack = new Color(0.5f, 0.5f, 0.5f, 0.35f);
    private Color m_DefaultDisableEdgeColor = new Color(0.15f, 0.15f, 0.15f, 0.35f);
    private Color m_DefaultTransparentEdgeColor = new Color(0.2f, 0.2f, 0.2f, 0);
    private Color m_DefaultInsTransparentEdgeColor = new Color(0.2f, 0.2f, 0.2f, 0.40f);

    private Color m_Cyan = Color.cyan;
    private Color m_LightCyan = new Color(0.35f, 1.0f, 1f, 1);
    private Color m_VeryLightCyan = new Color(0.35f, 1.0f, 1f, 0.3f);
    private Color m_Green = Color.green;
    private Color m_Red = Color.red;
    private Color m_White = Color.white;

    #region YUV 78
    /// <summary>
    /// Unity's Matrix4x4 constructor takes columns, so the rows are (0.299, 0.587, 0.114) for Y,
    /// (-0.14713, -0.28886, 0.436) for U and (0.615, -0.51499, -0.10001) for V, the BT.601
    /// RGB-to-YUV weights. The last row keeps w at 1, so the divide in MultiplyPoint has no effect.
    /// </summary>
    private Matrix4x4 yuvTransformMatrix = new Matrix4x4(
        new Vector4(0.299f, -0.14713f, 0.615f, 0),
        new Vector4(0.587f, -0.28886f, -0.51499f, 0),
        new Vector4(0.114f, 0.436f, -0.10001f, 0),
        new Vector4(0, 0, 0, 1));
    #endregion
}
