/*
 * Converts an image into a grid of coloured brick cells and prices the result. In createMosaic,
 * the resized image is cropped, with the crop rectangle kept in resized-image pixels and mapped
 * back onto the original. The crop is then point-scaled to one pixel per cell, given the hue,
 * saturation, value and contrast adjustments, and matched per pixel to a palette colour code by
 * CIE delta E. Finally it is rendered as a preview, priced with one-cell parts and, optionally,
 * merged into larger same-coloured parts. The part catalogues, their per-colour unit prices and
 * the custom-palette lists are static, so all instances share them: Init fills the catalogues,
 * IsBrickInfoReady attaches prices, and InitCustomPalette builds the palette lists from those
 * prices. A constructor or updateMosaic must store the settings before createMosaic runs.
 */
using B83.Image.BMP;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MosaicCreator
{

    /// <summary>
    /// Hue, saturation and value factors for ApplyImageProcess, where 1 means unchanged; the HSV
    /// pass is skipped only when all three are exactly 1.
    /// </summary>
    private float m_HSV_H = 1.0f;
    private float m_HSV_S = 1.0f;
    private float m_HSV_V = 1.0f;
    /// <summary>
    /// Contrast factor, applied squared around mid-grey; 1 leaves pixels untouched.
    /// </summary>
    private float m_Contrast = 1.0f;
    /// <summary>
    /// Passed on as 1 - m_CheapestColor, the delta E tolerance (times 100) within which a cheaper
    /// colour may replace the nearest one; at 1 the tolerance is 0 and the nearest colour is
    /// chosen.
    /// </summary>
    private float m_CheapestColor = 1.0f;
    /// <summary>
    /// Values above 0 turn on colour smoothing: pixels snap to a frequent colour whose delta E is
    /// below this value times 100.
    /// </summary>
    private float m_ColorSmoothing_Threshold;
    /// <summary>
    /// Fraction of all scaled pixels a colour code must cover to count as a frequent colour during
    /// smoothing.
    /// </summary>
    private float m_ColorSmoothing_Range;
    private MosaicConfig.BrickTypeT m_brickType;
    /// <summary>
    /// Mosaic size in cells, which is also the pixel size of the scaled image and the bounds of
    /// brickMap; the public createCroppedImage overwrites m_height to keep the crop's aspect ratio.
    /// </summary>
    private int m_width;
    private int m_height;


    /// <summary>
    /// Source file read when no textures are handed in; the path-based constructor and updateMosaic
    /// set it.
    /// </summary>
    private string imagePath = null;
    private bool bOptimizeParts = false;
    private MosaicConfig.ColorPaletteT nColorTheme;

    private bool useBaseplate = false;

    /// <summary>
    /// Crop rectangle in pixels of TextureOriginalResizedImage, with x2/y2 as the far edges;
    /// createCroppedImage scales it onto the original image and clamps it there.
    /// </summary>
    private int cropPosX1, cropPosX2, cropPosY1, cropPosY2;

    /// <summary>
    /// Memoises colour matches per RGB triple, without and with a frequent-colour list. The key
    /// holds no settings, so createMosaic clears both caches before each run.
    /// </summary>
    private Dictionary<ColorUtils.rgbColor, int> cachedSimilarColorCode_CIE = new Dictionary<ColorUtils.rgbColor, int>();
    private Dictionary<ColorUtils.rgbColor, int> cachedSimilarColorCodeColorSmoothing_CIE = new Dictionary<ColorUtils.rgbColor, int>();
    /// <summary>
    /// Cells indexed [x, y] with x &lt; m_width and y &lt; m_height; rebuilt by createMosaic and
    /// rewritten in place by OptimizeBricks.
    /// </summary>
    public BrickPixel[,] brickMap;

    static public Dictionary<int, Color> availableColorDic = null;

    /// <summary>
    /// Static part catalogues, one per brick type, filled by Init. Index 0 of each is the entry
    /// built with 1, 1, which the class treats as the single-cell base part for colour pricing and
    /// the first pricing pass.
    /// </summary>
    static private List<MosaicBrickInfo> candidateBrickInfoList = null;
    static private List<MosaicBrickInfo> candidatePlateInfoList = null;
    static private List<MosaicBrickInfo> candidateTileInfoList = null;
    static private List<MosaicBrickInfo> candidateRoundPlateInfoList = null;
    static private List<MosaicBrickInfo> candidateRoundTileInfoList = null;
    /// <summary>
    /// Points at the catalogue for the current brick type. Because it is static, the last instance
    /// to assign BrickType decides it for every instance.
    /// </summary>
    static private List<MosaicBrickInfo> candidateInfoList = null;

    /// <summary>
    /// Colour codes the custom palette offers per brick type, filled by InitCustomPalette; colour
    /// matching draws from these for palettes other than Available_BL_Color and All_BL_Color.
    /// </summary>
    static private List<int> customPaletteBrickColorList = null;
    static private List<int> customPalettePlateColorList = null;
    static private List<int> customPaletteTileColorList = null;
    static private List<int> customPaletteRoundPlateColorList = null;
    static private List<int> customPaletteRoundTileColorList = null;

    /// <summary>
    /// Per brick type, maps a colour code to the parts the custom palette holds in that colour;
    /// each list begins with that type's single-cell base part.
    /// </summary>
    static private Dictionary<int, List<MosaicBrickInfo>> customPaletteBrickListDic = null;
    static private Dictionary<int, List<MosaicBrickInfo>> customPalettePlateListDic = null;
    static private Dictionary<int, List<MosaicBrickInfo>> customPaletteTileListDic = null;
    static private Dictionary<int, List<MosaicBrickInfo>> customPaletteRoundPlateListDic = null;
    static private Dictionary<int, List<MosaicBrickInfo>> customPaletteRoundTileListDic = null;
    /// <summary>
    /// Active custom-palette map for the current brick type, chosen by UpdateCandidateList when the
    /// theme is Custom.
    /// </summary>
    static private Dictionary<int, List<MosaicBrickInfo>> customPaletteListDic = null;
    /// <summary>
    /// Name the static custom-palette lists were built from; when a config names a different
    /// palette, the brick map and colour list are nulled so the palette is rebuilt.
    /// </summary>
    static private string customPaletteName = string.Empty;

    /// <summary>
    /// Copies every config setting into the instance and leaves the crop covering the whole resized
    /// image. It loads the colour table, the part catalogues and the custom palette only if their
    /// static copies are still null. A null config is replaced by a default MosaicConfig.
    /// </summary>
    public MosaicCreator(Texture2D originalImage, Texture2D resizedImage, MosaicConfig config)
    {
        if (availableColorDic == null)
            availableColorDic = ColorLibrary.Instance.GetLDrawColorCodeToColorDic();

        if (config == null)
            config = new MosaicConfig();

        this.nColorTheme = config.ColorPalette;
        // Assigned after nColorTheme because the setter calls UpdateCandidateList, which reads the
        // theme to pick the custom-palette map.
        this.BrickType = config.BrickType;
        this.bOptimizeParts = config.OptimizeParts;

        // Clearing customPaletteBrickListDic is what makes the null check below call
        // InitCustomPalette for the newly named palette.
        if (customPaletteName != config.CustomColorPaletteName)
        {
            customPaletteBrickListDic = null;
            customPaletteBrickColorList = null;
            customPaletteName = config.CustomColorPaletteName;
        }

        this.m_width = config.Width;
        this.m_height = config.Height;
        this.useBaseplate = config.GenerateABase;

        this.m_HSV_H = config.H;
        this.m_HSV_S = config.S;
        this.m_HSV_V = config.V;
        this.m_Contrast = config.Contrast;
        this.m_ColorSmoothing_Threshold = config.ColorSmoothing_Threshold;
        this.m_ColorSmoothing_Range = config.ColorSmoothing_Range;
        this.m_CheapestColor = config.CheapestColor;

        this.TextureOriginalImage = originalImage;
        this.TextureOriginalResizedImage = resizedImage;
        // Without a resized image the crop fields stay 0; createMosaic sets them once it loads the
        // image itself.
        if (resizedImage != null)
            setMosaicCropPos(0, 0, resizedImage.width, resizedImage.height);

        if (candidateBrickInfoList == null)
            Init();

        if (nColorTheme == MosaicConfig.ColorPaletteT.Custom && customPaletteBrickListDic == null)
            InitCustomPalette();
    }

    /// <summary>
    /// Path-based setup: textures are loaded later from strImgPath, contrast is fixed at 1 and
    /// smoothing at 0, and m_CheapestColor keeps its field default of 1, so colour matching picks
    /// the nearest colour only.
    /// </summary>
    public MosaicCreator(string strImgPath, int n4MosaicWidth, int n4MosaicHeight, MosaicConfig.BrickTypeT bType, MosaicConfig.ColorPaletteT nColorTheme, List<int> selectedColors, bool bOptimizeParts, bool useBaseplate, float h, float s, float v)
    {
        if (availableColorDic == null)
            availableColorDic = ColorLibrary.Instance.GetLDrawColorCodeToColorDic();

        this.nColorTheme = nColorTheme;
        this.BrickType = bType;
        this.bOptimizeParts = bOptimizeParts;
        this.imagePath = strImgPath;
        this.m_width = n4MosaicWidth;
        this.m_height = n4MosaicHeight;
        this.useBaseplate = useBaseplate;

        this.m_HSV_H = h;
        this.m_HSV_S = s;
        this.m_HSV_V = v;

        this.m_Contrast = 1;
        this.m_ColorSmoothing_Threshold = 0;
        this.m_ColorSmoothing_Range = 0;

        if (candidateBrickInfoList == null)
            Init();

        if (nColorTheme == MosaicConfig.ColorPaletteT.Custom && customPaletteBrickListDic == null)
            InitCustomPalette();
    }


    /// <summary>
    /// Set during colour matching when the custom-palette colour list for the current brick type
    /// has no entries; every cell then gets the fallback code.
    /// </summary>
    public bool IsColorPaletteEmpty { get; set; }

    /// <summary>
    /// Price of the mosaic built from single-cell parts only, in the selected currency; -1 when any
    /// visible cell had no price for its colour.
    /// </summary>
    public double OriginalPrice { get; set; }
    
    /// <summary>
    /// Price after merging cells into larger parts, or the same value as OriginalPrice when merging
    /// is off or skipped; -1 when any visible cell ends up priced at 0.
    /// </summary>
    public double OptimizedPrice { get; set; }

    /// <summary>
    /// When true, colour matching for Available_BL_Color keeps only neutral-family colours.
    /// ApplyImageProcess sets it from the adjusted saturation, and updateMosaic clears it for any
    /// non-zero S.
    /// </summary>
    public bool IsGrayScaleImage { get; set; }

    /// <summary>
    /// Every assignment re-points candidateInfoList and, for the Custom theme, customPaletteListDic
    /// to the lists for the new type.
    /// </summary>
    private MosaicConfig.BrickTypeT BrickType
    {
        get
        {
            return m_brickType;
        }
        set
        {
            m_brickType = value;
            UpdateCandidateList();
        }
    }

    public Texture2D TextureOriginalImage { get; set; }

    /// <summary>
    /// Working copy, no shorter than 400 pixels on its short side unless the source was smaller;
    /// the crop fields are measured in its pixels.
    /// </summary>
    public Texture2D TextureOriginalResizedImage { get; set; }

    public Texture2D TexturePreProcessedImage { get; set; }

    public Texture2D TextureScaledImg { get; set; }

    /// <summary>
    /// Cut from TextureOriginalImage at full resolution, not from the resized copy.
    /// </summary>
    public Texture2D TextureCroppedImg { get; set; }

    public Texture2D TexturePreProcessedAfterScaledImg { get; set; }

    public Texture2D TextureScaledImg_Point { get; set; }

    /// <summary>
    /// One pixel per cell, coloured with each cell's matched colour and cleared where the cell is
    /// transparent.
    /// </summary>
    public Texture2D TextureMosaicImg { get; set; }

    public Texture2D TextureMosaicImg_Point { get; set; }

    /// <summary>
    /// Rebuilds the five static catalogues from scratch. Each list starts with its 1, 1 entry,
    /// which later code reads as index 0. Any UnitPrice or MetaInfo attached earlier is lost,
    /// because new MosaicBrickInfo objects replace the old ones.
    /// </summary>
    public static void Init()
    {
        candidateBrickInfoList = new List<MosaicBrickInfo>();
        candidateBrickInfoList.Add(new MosaicBrickInfo("3005.dat", 1, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3004.dat", 2, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3622.dat", 3, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3010.dat", 4, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3009.dat", 6, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3008.dat", 8, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("6111.dat", 10, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("6112.dat", 12, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("2465.dat", 16, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3003.dat", 2, 2));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3002.dat", 3, 2));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3001.dat", 4, 2));
        candidateBrickInfoList.Add(new MosaicBrickInfo("2456.dat", 6, 2));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3007.dat", 8, 2));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3006.dat", 10, 2));
        candidateBrickInfoList.Add(new MosaicBrickInfo("2356.dat", 6, 4));
        candidateBrickInfoList.Add(new MosaicBrickInfo("6212.dat", 10, 4));
        candidateBrickInfoList.Add(new MosaicBrickInfo("4202.dat", 12, 4));
        candidateBrickInfoList.Add(new MosaicBrickInfo("30400.dat", 18, 4));
        candidateBrickInfoList.Add(new MosaicBrickInfo("4201.dat", 8, 8));
        candidateBrickInfoList.Add(new MosaicBrickInfo("4204.dat", 16, 8));
        candidateBrickInfoList.Add(new MosaicBrickInfo("30072.dat", 24, 12));

        candidatePlateInfoList = new List<MosaicBrickInfo>();
        candidatePlateInfoList.Add(new MosaicBrickInfo("3024.dat", 1, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3023.dat", 2, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3623.dat", 3, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3710.dat", 4, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3666.dat", 6, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3460.dat", 8, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("4477.dat", 10, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("60479.dat", 12, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3022.dat", 2, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3021.dat", 3, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3020.dat", 4, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3795.dat", 6, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3034.dat", 8, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3832.dat", 10, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("2445.dat", 12, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("91988.dat", 14, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("4282.dat", 16, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("11212.dat", 3, 3));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3031.dat", 4, 4));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3032.dat", 6, 4));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3035.dat", 8, 4));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3030.dat", 10, 4));

        candidateTileInfoList = new List<MosaicBrickInfo>();
        candidateTileInfoList.Add(new MosaicBrickInfo("3070b.dat", 1, 1));
        candidateTileInfoList.Add(new MosaicBrickInfo("3069b.dat", 2, 1));
        candidateTileInfoList.Add(new MosaicBrickInfo("63864.dat", 3, 1));
        candidateTileInfoList.Add(new MosaicBrickInfo("2431.dat", 4, 1));
        candidateTileInfoList.Add(new MosaicBrickInfo("6636.dat", 6, 1));
        candidateTileInfoList.Add(new MosaicBrickInfo("4162.dat", 8, 1));
        candidateTileInfoList.Add(new MosaicBrickInfo("3068b.dat", 2, 2));
        candidateTileInfoList.Add(new MosaicBrickInfo("26603.dat", 3, 2));
        candidateTileInfoList.Add(new MosaicBrickInfo("87079.dat", 4, 2));
        
        // The round types have one part each, so there is nothing larger to merge into, and
        // OptimizeBricks returns early for them.
        candidateRoundPlateInfoList = new List<MosaicBrickInfo>();
        candidateRoundPlateInfoList.Add(new MosaicBrickInfo("6141.dat", 1, 1));

        candidateRoundTileInfoList = new List<MosaicBrickInfo>();
        candidateRoundTileInfoList.Add(new MosaicBrickInfo("98138.dat", 1, 1));
    }

    /// <summary>
    /// Builds the static per-type colour lists and colour-to-parts maps from the palette named
    /// customPaletteName. A bucket item counts only when its model file is in a catalogue and that
    /// type's base part has a non-zero price in its colour. This relies on IsBrickInfoReady having
    /// already filled the base parts' UnitPrice.
    /// </summary>
    public void InitCustomPalette()
    {
        if (candidateBrickInfoList == null)
            Init();

        customPaletteBrickColorList = new List<int>();
        customPalettePlateColorList = new List<int>();
        customPaletteTileColorList = new List<int>();
        customPaletteRoundPlateColorList = new List<int>();
        customPaletteRoundTileColorList = new List<int>();

        // The four parallel lists built here (colour lists, part maps, name lookups and
        // catalogues) must keep the same order, brick, tile, plate, round plate, round tile,
        // because index i ties them to one brick type.
        List<List<int>> customPaletteColorLists = new List<List<int>> {
            customPaletteBrickColorList,
            customPaletteTileColorList,
            customPalettePlateColorList,
            customPaletteRoundPlateColorList,
            customPaletteRoundTileColorList
        };

        customPaletteBrickListDic = new Dictionary<int, List<MosaicBrickInfo>>();
        customPaletteTileListDic = new Dictionary<int, List<MosaicBrickInfo>>();
        customPalettePlateListDic = new Dictionary<int, List<MosaicBrickInfo>>();
        customPaletteRoundPlateListDic = new Dictionary<int, List<MosaicBrickInfo>>();
        customPaletteRoundTileListDic = new Dictionary<int, List<MosaicBrickInfo>>();

        List<Dictionary<int, List<MosaicBrickInfo>>> customPaletteListDics = new List<Dictionary<int, List<MosaicBrickInfo>>>
        {
            customPaletteBrickListDic,
            customPaletteTileListDic,
            customPalettePlateListDic,
            customPaletteRoundPlateListDic,
            customPaletteRoundTileListDic
        };

        Dictionary<string, MosaicBrickInfo> brickNameToInfoDic = new Dictionary<string, MosaicBrickInfo>();
        Dictionary<string, MosaicBrickInfo> plateNameToInfoDic = new Dictionary<string, MosaicBrickInfo>();
        Dictionary<string, MosaicBrickInfo> tileNameToInfoDic = new Dictionary<string, MosaicBrickInfo>();
        Dictionary<string, MosaicBrickInfo> roundPlateNameToInfoDic = new Dictionary<string, MosaicBrickInfo>();
        Dictionary<string, MosaicBrickInfo> roundTileNameToInfoDic = new Dictionary<string, MosaicBrickInfo>();

        List<Dictionary<string, MosaicBrickInfo>> nameToInfoDicList = new List<Dictionary<string, MosaicBrickInfo>> {
            brickNameToInfoDic,
            tileNameToInfoDic,
            plateNameToInfoDic,
            roundPlateNameToInfoDic,
            roundTileNameToInfoDic
        };

        List<List<MosaicBrickInfo>> candidateInfoLists = new List<List<MosaicBrickInfo>>
        {
            candidateBrickInfoList ,
            candidateTileInfoList,
            candidatePlateInfoList,
            candidateRoundPlateInfoList,
            candidateRoundTileInfoList
        };

        // Name-to-part lookups so a bucket item's model file name can be resolved to the catalogue
        // entry of its type.
        for (int i = 0; i < candidateInfoLists.Count; ++i)
        {
            foreach (MosaicBrickInfo info in candidateInfoLists[i])
            {
                nameToInfoDicList[i].Add(info.partName, info);
            }
        }

        // With no palette name, the lists stay empty, and sorting and UpdateCandidateList are
        // skipped; colour matching then reports an empty palette and returns the fallback code.
        if (string.IsNullOrEmpty(customPaletteName))
            return;

        var selectedCustomPalletteBucket = BucketLibrary.Instance.getPalette(customPaletteName);

        // The bucket's items are read only after loading it from local storage when it is not yet
        // loaded.
        if (!selectedCustomPalletteBucket.IsLoaded)
            selectedCustomPalletteBucket.loadFromLocal(null);

        List<MosaicBrickInfo> candidateList = null;
        double unitPrice = 0;

        foreach (var bucketItem in selectedCustomPalletteBucket.AllBucketItemList)
        {
            for (int i = 0; i < nameToInfoDicList.Count; ++i)
            {

                // One model file can appear in more than one catalogue, so every type is checked,
                // not only the first match.
                if (nameToInfoDicList[i].ContainsKey(bucketItem.ModelFileName))
                {
                    // Colours without a price, or priced at exactly 0, for the type's base part
                    // are left out of the palette entirely, for larger parts too.
                    if (!candidateInfoLists[i][0].UnitPrice.TryGetValue(bucketItem.ColorCode, out unitPrice) || unitPrice == 0)
                        continue;

                    // The bucket's colour code is normalised through its studio colour, so the
                    // list and map keys match the codes colour matching returns.
                    var studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(bucketItem.ColorCode);
                    if (!customPaletteColorLists[i].Contains(studioColor.LDrawColorCode))
                        customPaletteColorLists[i].Add(studioColor.LDrawColorCode);

                    // The first time a colour appears for a type, its part list is created with
                    // the base part at index 0, so a colour held only in larger parts can still be
                    // priced per cell.
                    if (!customPaletteListDics[i].TryGetValue(studioColor.LDrawColorCode, out candidateList))
                    {
                        candidateList = new List<MosaicBrickInfo>();
                        customPaletteListDics[i].Add(studioColor.LDrawColorCode, candidateList);
                        candidateList.Add(candidateInfoLists[i][0]);
                    }

                    // Contains keeps a part listed once per colour even when the bucket lists it
                    // several times.
                    if (!candidateList.Contains(nameToInfoDicList[i][bucketItem.ModelFileName]))
                        candidateList.Add(nameToInfoDicList[i][bucketItem.ModelFileName]);
                }
            }
        }

        // Each colour's part list is ordered by ascending Size; MapOptimizedBrick skips index 0
        // when looking for larger parts.
        for (int i = 0; i < customPaletteListDics.Count; ++i)
        {
            foreach (var info in customPaletteListDics[i])
            {
                info.Value.Sort((MosaicBrickInfo x, MosaicBrickInfo y) => x.Size - y.Size);
            }
        }
        // Re-points customPaletteListDic at the freshly built maps, since the old reference would
        // still name the previous dictionaries.
        UpdateCandidateList();
    }

    /// <summary>
    /// Chooses the active lists for m_brickType. An unlisted brick type leaves the previous
    /// selection in place. The custom-palette map is switched only for the Custom theme, so with
    /// other themes customPaletteListDic keeps whatever it held before.
    /// </summary>
    private void UpdateCandidateList()
    {
        if (nColorTheme == MosaicConfig.ColorPaletteT.Custom)
        {
            if (m_brickType == MosaicConfig.BrickTypeT.Plate)
                customPaletteListDic = customPalettePlateListDic;
            else if (m_brickType == MosaicConfig.BrickTypeT.Tile)
                customPaletteListDic = customPaletteTileListDic;
            else if (m_brickType == MosaicConfig.BrickTypeT.Brick)
                customPaletteListDic = customPaletteBrickListDic;
            else if (m_brickType == MosaicConfig.BrickTypeT.RoundPlate)
                customPaletteListDic = customPaletteRoundPlateListDic;
            else if (m_brickType == MosaicConfig.BrickTypeT.RoundTile)
                customPaletteListDic = customPaletteRoundTileListDic;
        }
        
        if (m_brickType == MosaicConfig.BrickTypeT.Plate)
            candidateInfoList = candidatePlateInfoList;
        else if (m_brickType == MosaicConfig.BrickTypeT.Tile)
            candidateInfoList = candidateTileInfoList;
        else if (m_brickType == MosaicConfig.BrickTypeT.Brick)
            candidateInfoList = candidateBrickInfoList;
        else if (m_brickType == MosaicConfig.BrickTypeT.RoundPlate)
            candidateInfoList = candidateRoundPlateInfoList;
        else if (m_brickType == MosaicConfig.BrickTypeT.RoundTile)
            candidateInfoList = candidateRoundTileInfoList;

    }

    /// <summary>
    /// Checks that every part in all five catalogues has its metadata and a price for every
    /// available colour. Missing prices are requested and false is returned, so callers can query
    /// again later. Parts that are complete get MetaInfo and a per-colour UnitPrice once, while
    /// isReady is still true, and the base-part prices are what the rest of the class needs.
    /// </summary>
    public static bool IsBrickInfoReady
    {
        get
        {
            if (candidatePlateInfoList == null)
                Init();

            bool isReady = true;
            List<List<MosaicBrickInfo>> candidateInfoLists = new List<List<MosaicBrickInfo>>();
            candidateInfoLists.Add(candidateBrickInfoList);
            candidateInfoLists.Add(candidateTileInfoList);
            candidateInfoLists.Add(candidatePlateInfoList);
            candidateInfoLists.Add(candidateRoundPlateInfoList);
            candidateInfoLists.Add(candidateRoundTileInfoList);
            for (int i = 0; i < candidateInfoLists.Count; ++i)
            {
                foreach (MosaicBrickInfo info in candidateInfoLists[i])
                {
                    // Catalogue parts are named by their model file; the lookup goes through the
                    // mapped item number.
                    string itemNo = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(info.partName);
                    BLBrickMetaInfo metaInfo = BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(itemNo);
                    if (metaInfo == null)
                    {
                        isReady = false;
                        continue;
                    }

                    if (metaInfo.AvailableColors == null)
                    {
                        isReady = false;
                        continue;
                    }

                    // Only the first colour without price data is requested per part in each call;
                    // the break leaves the rest for later calls.
                    foreach (BLBrickColorInfo color in metaInfo.AvailableColors)
                    {
                        //here we can fetch all infos, but heavy
                        if (color.priceInfo == null)
                        {
                            BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(itemNo, color.colorId);
                            isReady = false;
                            break;
                        }
                    }

                    // Once any part is found incomplete, later parts in the same pass are still
                    // checked and may trigger requests, but none get prices attached until a call
                    // finds everything ready.
                    if (!isReady)
                        continue;

                    // Prices are attached only once, so a later change to the stock preference
                    // does not alter UnitPrice already set.
                    if (info.MetaInfo == null)
                    {
                        info.MetaInfo = metaInfo;
                        info.UnitPrice = new Dictionary<int, double>();
                        foreach (var priceInfo in metaInfo.AvailableColors)
                        {
                            // UnitPrice is keyed by colour code and holds the part's price divided
                            // by its Size; for example, a price of 0.30 with Size 2 stores 0.15.
                            // IsFit compares against this per-unit figure.
                            info.UnitPrice[ColorLibrary.Instance.GetLDrawColorCodeFromBLId(priceInfo.colorId)] = priceInfo.priceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock) / info.Size;
                        }
                    }
                }
            }

            if (isReady)
                Debug.Log("Ready!!");

            return isReady;
        }
    }

    /// <summary>
    /// Applies a new config to an existing instance and recomputes the crop rectangle; the mosaic
    /// itself is rebuilt only by a later createMosaic. Given textures replace the stored ones,
    /// while null arguments keep them. A null config changes nothing after the textures and colour
    /// table.
    /// </summary>
    public void updateMosaic(MosaicConfig config, Texture2D originalImage = null, Texture2D resizedImage = null)
    {
        if (originalImage != null)
            this.TextureOriginalImage = originalImage;
        if (resizedImage != null)
            this.TextureOriginalResizedImage = resizedImage;

        if (availableColorDic == null)
            availableColorDic = ColorLibrary.Instance.GetLDrawColorCodeToColorDic();

        if (config == null)
            return;

        this.nColorTheme = config.ColorPalette;
        this.BrickType = config.BrickType;
        this.bOptimizeParts = config.OptimizeParts;

        if (customPaletteName != config.CustomColorPaletteName)
        {
            customPaletteBrickListDic = null;
            customPaletteBrickColorList = null;
            customPaletteName = config.CustomColorPaletteName;
        }


        this.m_width = config.Width;
        this.m_height = config.Height;
        this.useBaseplate = config.GenerateABase;

        this.m_HSV_H = config.H;
        this.m_HSV_S = config.S;
        this.m_HSV_V = config.V;
        this.m_Contrast = config.Contrast;
        this.m_ColorSmoothing_Threshold = config.ColorSmoothing_Threshold;
        this.m_ColorSmoothing_Range = config.ColorSmoothing_Range;
        this.m_CheapestColor = config.CheapestColor;

        // A non-zero saturation clears the grey-only flag here; ApplyImageProcess may set it again
        // when it runs.
        if (m_HSV_S != 0)
        {
            IsGrayScaleImage = false;
        }

        if (candidateBrickInfoList == null)
            Init();

        if (nColorTheme == MosaicConfig.ColorPaletteT.Custom && customPaletteBrickListDic == null)
            InitCustomPalette();

        // CropRect holds centre x, centre y, width and height in preview units centred on 0, and
        // img_size is the preview size. For example, a preview 200 wide with a 400-pixel texture
        // and CropRect x 0, width 100 gives x1 = ((0 - 50) + 100) / 200 * 400 = 100, w = 200 and
        // x2 = 300.
        if (config.IsCrop)
        {
            var img_size = Mosaic_Preview.GetAdjutedTetureSize(TextureOriginalResizedImage);

            int crop_x1 = Mathf.RoundToInt(((config.CropRect[0] - config.CropRect[2] / 2f) + (img_size.x / 2)) / img_size.x * TextureOriginalResizedImage.width);
            int crop_w = Mathf.RoundToInt(config.CropRect[2] / img_size.x * TextureOriginalResizedImage.width);

            int crop_y1 = Mathf.RoundToInt(((config.CropRect[1] - config.CropRect[3] / 2f) + (img_size.y / 2)) / img_size.y * TextureOriginalResizedImage.height);
            int crop_h = Mathf.RoundToInt(config.CropRect[3] / img_size.y * TextureOriginalResizedImage.height);

            int crop_x2 = crop_x1 + crop_w;
            int crop_y2 = crop_y1 + crop_h;


            // Each edge is clamped into the texture separately, so a crop dragged past the border
            // shrinks instead of shifting.
            crop_x1 = Mathf.Max(0, crop_x1);
            crop_x1 = Mathf.Min(crop_x1, TextureOriginalResizedImage.width);

            crop_y1 = Mathf.Max(0, crop_y1);
            crop_y1 = Mathf.Min(crop_y1, TextureOriginalResizedImage.height);

            crop_x2 = Mathf.Max(0, crop_x2);
            crop_x2 = Mathf.Min(crop_x2, TextureOriginalResizedImage.width);

            crop_y2 = Mathf.Max(0, crop_y2);
            crop_y2 = Mathf.Min(crop_y2, TextureOriginalResizedImage.height);

            setMosaicCropPos(crop_x1, crop_y1, crop_x2, crop_y2);
        }
        else if (TextureOriginalResizedImage != null)
            setMosaicCropPos(0, 0, TextureOriginalResizedImage.width, TextureOriginalResizedImage.height);
    }

    /// <summary>
    /// Path-based update: settings are copied in, and the cached textures are dropped when the path
    /// changes so createMosaic reloads them. Contrast, smoothing and m_CheapestColor are left as
    /// they were.
    /// </summary>
    public void updateMosaic(string strImgPath, int n4MosaicWidth, int n4MosaicHeight, MosaicConfig.BrickTypeT bType, MosaicConfig.ColorPaletteT nColorTheme, List<int> selectedColors, bool bOptimizeParts, bool useBaseplate, float h, float s, float v)
    {
        if (availableColorDic == null)
            availableColorDic = ColorLibrary.Instance.GetLDrawColorCodeToColorDic();

        this.nColorTheme = nColorTheme;
        this.BrickType = bType;
        this.bOptimizeParts = bOptimizeParts;
        if (this.imagePath != strImgPath)
        {
            this.TextureOriginalImage = null;
            this.TextureOriginalResizedImage = null;
        }
        this.imagePath = strImgPath;
        this.m_width = n4MosaicWidth;
        this.m_height = n4MosaicHeight;
        this.useBaseplate = useBaseplate;

        this.m_HSV_H = h;
        this.m_HSV_S = s;
        this.m_HSV_V = v;

        if (candidateBrickInfoList == null)
            Init();

        if (nColorTheme == MosaicConfig.ColorPaletteT.Custom && customPaletteBrickListDic == null)
            InitCustomPalette();
    }

    /// <summary>
    /// Builds only the crop, loading textures first if missing, and then derives m_height from the
    /// crop's aspect ratio. TextureOriginalImage falls back to the resized texture when the file
    /// cannot be loaded.
    /// </summary>
    public void createCroppedImage()
    {
        if (TextureOriginalResizedImage == null)
            TextureOriginalResizedImage = loadImage(imagePath);
        if (TextureOriginalImage == null)
            TextureOriginalImage = LoadImage(imagePath) ?? TextureOriginalResizedImage;

        if (TextureCroppedImg != null)
            UnityEngine.Object.DestroyImmediate(TextureCroppedImg, true);
        TextureCroppedImg = createCroppedImage(TextureOriginalResizedImage);

        // The height follows the crop's shape at the current width; a 300x200 crop with m_width 48
        // gives 200 / 300 * 48 = 32.
        this.m_height = Mathf.RoundToInt(1f * TextureCroppedImg.height / TextureCroppedImg.width * this.m_width);

    }

    /// <summary>
    /// Full pipeline: crop, scale to m_width x m_height, adjust colours, map to palette codes,
    /// render the preview, then price and merge parts. Each stage replaces the previous instance's
    /// texture, destroying the old one first.
    /// </summary>
    public void createMosaic(Texture2D originalImage = null, Texture2D resizedImage = null)
    {
        // Cached matches depend on palette, brick type and thresholds that may have changed since
        // the last run, and the cache key does not include them.
        cachedSimilarColorCode_CIE.Clear();
        cachedSimilarColorCodeColorSmoothing_CIE.Clear();

        if (originalImage != null)
            this.TextureOriginalImage = originalImage;
        if (resizedImage != null)
            this.TextureOriginalResizedImage = resizedImage;

        // With no resized texture, both textures come from imagePath, and the crop is reset to the
        // whole image; ResizeImage can return the original texture itself when it is already
        // small.
        if (TextureOriginalResizedImage == null)
        {
            TextureOriginalImage = LoadImage(imagePath);
            TextureOriginalResizedImage = ResizeImage(TextureOriginalImage);
            if (TextureOriginalResizedImage != null)
                setMosaicCropPos(0, 0, TextureOriginalResizedImage.width, TextureOriginalResizedImage.height);
        }

        if (TextureCroppedImg != null)
            UnityEngine.Object.DestroyImmediate(TextureCroppedImg, true);
        TextureCroppedImg = createCroppedImage(TextureOriginalResizedImage);

        if (TextureScaledImg != null)
            UnityEngine.Object.DestroyImmediate(TextureScaledImg, true);
        // The scaled image has exactly one pixel per cell, which createMosaicMap relies on when it
        // fills an m_width x m_height map.
        TextureScaledImg = createScaledImage2(TextureCroppedImg, m_width, m_height);

        if (TexturePreProcessedAfterScaledImg != null)
            UnityEngine.Object.DestroyImmediate(TexturePreProcessedAfterScaledImg, true);
        // Colour adjustments run after scaling, so they touch only m_width x m_height pixels.
        TexturePreProcessedAfterScaledImg = ApplyImageProcess(TextureScaledImg);

        brickMap = createMosaicMap(TexturePreProcessedAfterScaledImg);

        if (TextureMosaicImg != null)
            UnityEngine.Object.DestroyImmediate(TextureMosaicImg, true);
        TextureMosaicImg = createMosaicImageCIE(brickMap);

        // Runs last because it reads the colour codes that createMosaicMap stored in brickMap.
        OptimizeBricks();
    }

    /// <summary>
    /// Produces an adjusted copy of the whole resized image, for example for a preview before any
    /// crop or scaling. ApplyImageProcess returns a new texture even when no adjustment is active.
    /// </summary>
    public void createPreProcessedImage()
    {
        StudioStopWatch.Reset(203);
        if (TextureOriginalResizedImage == null)
        {
            TextureOriginalResizedImage = LoadImageWithResize(imagePath);
            StudioStopWatch.Check(203, "LoadImage");
        }

        if (TexturePreProcessedImage != null)
            UnityEngine.Object.DestroyImmediate(TexturePreProcessedImage, true);
        TexturePreProcessedImage = ApplyImageProcess(TextureOriginalResizedImage);
    }

    /// <summary>
    /// First pass: each visible cell is priced as the base part in its colour, and transparent
    /// cells get price 0 and no part name. OriginalPrice is set from that pass. When merging is on,
    /// cells are then grouped into cheaper larger parts and the per-cell prices are summed again
    /// for OptimizedPrice.
    /// </summary>
    private void OptimizeBricks()
    {
        double brickOnlyPrice = 0;
        CurrencyInfo selectedCurrency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
        var isValidPrice = true;
        for (int i = 0; i < m_width; ++i)
        {
            for (int j = 0; j < m_height; ++j)
            {
                if (brickMap[i, j].isTransparent)
                {
                    brickMap[i, j].UnitPrice = 0;
                    brickMap[i, j].partName = string.Empty;
                    brickMap[i, j].brickPos = new Vector2(i, j);
                }
                else
                {
                    // TryGetValue writes straight into the cell's UnitPrice; a colour without a
                    // base-part price leaves 0 there and marks the total invalid.
                    if (!candidateInfoList[0].UnitPrice.TryGetValue(brickMap[i, j].ldrawColorCodeCIE, out brickMap[i, j].UnitPrice))
                    {
                        brickMap[i, j].UnitPrice = 0;
                        isValidPrice = false;
                    }
                    brickMap[i, j].partName = candidateInfoList[0].partName;
                    brickMap[i, j].brickPos = new Vector2(i, j);
                    brickOnlyPrice += brickMap[i, j].UnitPrice;
                }
            }
        }
        // The total is in base units and is multiplied by the currency's exchange rate; -1 signals
        // that at least one visible cell had no price.
        double price = (isValidPrice) ? brickOnlyPrice * selectedCurrency.exRate : -1;
        this.OriginalPrice = price;
        this.OptimizedPrice = price;

        if (!bOptimizeParts)
            return;

        if (this.BrickType == MosaicConfig.BrickTypeT.RoundTile || this.BrickType == MosaicConfig.BrickTypeT.RoundPlate)
            return;

        // Column by column, each visible cell still marked as a top-left is offered to
        // MapOptimizedBrick. Cells absorbed by an earlier part lose the mark and are skipped, so
        // merging is greedy in this scan order.
        for (int i = 0; i < m_width; ++i)
        {
            for (int j = 0; j < m_height; ++j)
            {
                if (brickMap[i, j].isPartTopLeft)
                {
                    if (brickMap[i, j].isTransparent == false)
                    {
                        MapOptimizedBrick(i, j);
                    }
                }
            }
        }

        // Cells covered by a merged part each carry that part's UnitPrice, so the new total is
        // again summed cell by cell.
        isValidPrice = true;
        brickOnlyPrice = 0;
        for (int i = 0; i < m_width; ++i)
        {
            for (int j = 0; j < m_height; ++j)
            {
                brickOnlyPrice += brickMap[i, j].UnitPrice;
                if (brickMap[i, j].UnitPrice == 0 && !brickMap[i, j].isTransparent)
                {
                    isValidPrice = false;
                }
            }
        }

        this.OptimizedPrice = (isValidPrice) ? brickOnlyPrice * selectedCurrency.exRate : -1;
    }

    /// <summary>
    /// Picks, for the cell at (x, y), the candidate with the lowest per-unit price in the cell's
    /// colour that fits with its top-left corner there, either way round. It then marks the covered
    /// cells with that price and records the part name, rotation and centre on the starting cell.
    /// Nothing changes when no larger candidate fits.
    /// </summary>
    private void MapOptimizedBrick(int x, int y)
    {
        var pixel = brickMap[x, y];
        double nearestPrice = double.MaxValue;
        MosaicBrickInfo nearestBrickInfo = null;
        bool isSelectedBrickRotated = false;
        bool isRotated = false;

        var targetInfoList = candidateInfoList;
        // With the Custom theme, the candidates are the parts the palette holds in this cell's
        // colour, rather than the whole catalogue; an empty or missing map leaves the cell as a
        // base part.
        if (nColorTheme == MosaicConfig.ColorPaletteT.Custom)
        {
            if (customPaletteListDic == null || customPaletteListDic.Count == 0)
                return;

            targetInfoList = customPaletteListDic[pixel.ldrawColorCodeCIE];

        }

        // Starting at 1 skips the base part, which every cell already uses after the first pricing
        // pass.
        for (int i = 1; i < targetInfoList.Count; ++i)
        {
            var info = targetInfoList[i];
            if (!info.UnitPrice.ContainsKey(pixel.ldrawColorCodeCIE))
                continue;

            // Candidates no cheaper per unit than the best fit so far are skipped before the more
            // costly fit test.
            if (info.UnitPrice[pixel.ldrawColorCodeCIE] >= nearestPrice)
                continue;

            if (IsFit(pixel, x, y, info, out isRotated))
            {
                nearestPrice = info.UnitPrice[pixel.ldrawColorCodeCIE];
                nearestBrickInfo = info;
                isSelectedBrickRotated = isRotated;
            }
        }

        if (nearestBrickInfo == null)
            return;

        int brickX = nearestBrickInfo.SizeX;
        int brickY = nearestBrickInfo.SizeY;

        if (isSelectedBrickRotated == true)
        {
            brickX = nearestBrickInfo.SizeY;
            brickY = nearestBrickInfo.SizeX;
        }

        // Covered cells lose their top-left mark, so IsFit rejects them for later parts and the
        // scan in OptimizeBricks skips them.
        for (int i = x; i < x + brickX; i++)
        {
            for (int j = y; j < y + brickY; j++)
            {
                brickMap[i, j].isPartTopLeft = false;
                brickMap[i, j].UnitPrice = nearestPrice;
            }
        }

        pixel.isPartTopLeft = true;
        pixel.partName = nearestBrickInfo.partName;
        pixel.IsRotated = isSelectedBrickRotated;
        // brickPos is the centre of the part in cell units; an unrotated part with SizeX 4 and
        // SizeY 2 placed at (3, 5) gets (3 + 1.5, 5 + 0.5) = (4.5, 5.5), and a rotated one swaps
        // the two sizes.
        if (isSelectedBrickRotated == false)
        {
            pixel.brickPos = new Vector2(x + (nearestBrickInfo.SizeX - 1) / 2f, y + (nearestBrickInfo.SizeY - 1) / 2f);
        }
        else
        {
            pixel.brickPos = new Vector2(x + (nearestBrickInfo.SizeY - 1) / 2f, y + (nearestBrickInfo.SizeX - 1) / 2f);
        }

    }

    /// <summary>
    /// Tests the candidate unrotated (SizeX along x), then rotated (SizeY along x). It returns true
    /// only when the area lies inside the grid and every covered cell is visible, still a top-left
    /// and the same colour as the starting cell. The cells' current prices must also add up to more
    /// than the candidate's part price.
    /// </summary>
    private bool IsFit(BrickPixel topLeftPixel, int x, int y, MosaicBrickInfo candidateBrick, out bool isRotated)
    {
        bool isFit = true;
        isRotated = false;
        double sum = 0;
        if (x + candidateBrick.SizeX <= m_width && y + candidateBrick.SizeY <= m_height)
        {
            for (int i = x; i < x + candidateBrick.SizeX; ++i)
            {
                for (int j = y; j < y + candidateBrick.SizeY; ++j)
                {
                    var p = brickMap[i, j];
                    // A cell already inside another part, a transparent cell or a colour change
                    // anywhere in the area rules out this orientation.
                    if (p.isTransparent || !p.isPartTopLeft || p.ldrawColorCodeCIE != topLeftPixel.ldrawColorCodeCIE)
                    {
                        isFit = false;
                        break;
                    }

                    sum += p.UnitPrice;
                }
                if (!isFit)
                    break;
            }

            // Because UnitPrice is part price divided by Size, this is the same as the cells'
            // total exceeding the whole part's price; for example, two cells at 0.10 each sum to
            // 0.20, which beats a part costing 0.15.
            if (isFit && sum / candidateBrick.Size > candidateBrick.UnitPrice[topLeftPixel.ldrawColorCodeCIE])
                return true;
        }

        // isRotated stays true on a false result as well, so the out value means something only
        // when the method returns true.
        isRotated = true;
        isFit = true;
        sum = 0;
        if (x + candidateBrick.SizeY <= m_width && y + candidateBrick.SizeX <= m_height)
        {
            for (int i = x; i < x + candidateBrick.SizeY; ++i)
            {
                for (int j = y; j < y + candidateBrick.SizeX; ++j)
                {
                    var p = brickMap[i, j];
                    if (p.isTransparent || !p.isPartTopLeft || p.ldrawColorCodeCIE != topLeftPixel.ldrawColorCodeCIE)
                    {
                        isFit = false;
                        break;
                    }

                    sum += p.UnitPrice;
                }
                if (!isFit)
                    break;
            }

            if (isFit && sum / candidateBrick.Size > candidateBrick.UnitPrice[topLeftPixel.ldrawColorCodeCIE])
                return true;

        }

        return false;
    }

    /// <summary>
    /// Chooses a loader by file extension: .bmp through BMPLoader, .tga through LoadTGA, and
    /// anything else through Unity's LoadImage when the file exists. It returns null for a null
    /// path or a missing file on the last branch.
    /// </summary>
    static public Texture2D LoadImage(string textureFilePath)
    {
        if (textureFilePath == null)
            return null;

        Texture2D resizedTexture = null;
        if (textureFilePath.ToLower().EndsWith(".bmp"))
        {
            B83.Image.BMP.BMPLoader bmpLoader = new B83.Image.BMP.BMPLoader();
            //Load BMP at runtime 
            BMPImage bmpImg = bmpLoader.LoadBMP(System.IO.File.ReadAllBytes(textureFilePath));
            //create a Texture2D:
            resizedTexture = bmpImg.ToTexture2D();
        }
        else if (textureFilePath.ToLower().EndsWith(".tga"))
        {
            resizedTexture = Import3DModel.LoadTGA(textureFilePath);

        }
        else if (File.Exists(textureFilePath))
        {
            // The 1x1 size is a placeholder; Texture2D.LoadImage resizes the texture to the
            // decoded image.
            resizedTexture = new Texture2D(1, 1);
            resizedTexture.LoadImage(File.ReadAllBytes(textureFilePath));
        }

        return resizedTexture;
    }

    /// <summary>
    /// Shrinks the image so its shorter side becomes scaledTo, keeping the aspect ratio. For
    /// example, 1200x800 with 400 gives scale 0.5 and 600x400. Images whose shorter side is already
    /// scaledTo or less are returned as the same object, with point filtering and clamping applied
    /// to it.
    /// </summary>
    static public Texture2D ResizeImage(Texture2D textureOriginalImg, int scaledTo = 400)
    {
        Texture2D resizedTexture = textureOriginalImg;

        if (textureOriginalImg != null && Mathf.Min(textureOriginalImg.width, textureOriginalImg.height) > scaledTo)
        {
            //temoporary RenderTexture used to render texture after resiging it.
            float scale = 1f * scaledTo / Mathf.Min(textureOriginalImg.width, textureOriginalImg.height);
            int dstTextureWith = Mathf.CeilToInt(textureOriginalImg.width * scale);
            int dstTextureHeight = Mathf.CeilToInt(textureOriginalImg.height * scale);

            // Point filtering on the source and the render target makes the blit pick nearest
            // pixels instead of blending neighbours.
            textureOriginalImg.filterMode = FilterMode.Point;

            RenderTexture tmp_rendText = new RenderTexture(dstTextureWith, dstTextureHeight, 24);
            tmp_rendText.antiAliasing = 1;
            tmp_rendText.filterMode = FilterMode.Point;
            tmp_rendText.anisoLevel = 1;
            tmp_rendText.wrapMode = TextureWrapMode.Clamp;
            // ReadPixels copies from the active render target, so it must be active before the
            // read and is reset to null afterwards.
            RenderTexture.active = tmp_rendText;

            Graphics.Blit(textureOriginalImg, tmp_rendText);
            //read values from RenderTexture to resizedTexture
            resizedTexture = new Texture2D(dstTextureWith, dstTextureHeight, textureOriginalImg.format, true);
            resizedTexture.filterMode = FilterMode.Point;
            resizedTexture.anisoLevel = 1;
            resizedTexture.wrapMode = TextureWrapMode.Clamp;
            resizedTexture.ReadPixels(new Rect(0, 0, dstTextureWith, dstTextureHeight), 0, 0);
            resizedTexture.Apply();

            RenderTexture.active = null;
            tmp_rendText.Release();
        }
        else if (textureOriginalImg != null)
        {
            textureOriginalImg.filterMode = FilterMode.Point;
            textureOriginalImg.anisoLevel = 1;
            textureOriginalImg.wrapMode = TextureWrapMode.Clamp;
        }

        return resizedTexture;
    }

    /// <summary>
    /// Loads and then shrinks in one call; a null or missing file passes null through.
    /// </summary>
    static public Texture2D LoadImageWithResize(string textureFilePath, int scaledTo = 400)
    {
        Texture2D orgTexture = LoadImage(textureFilePath);
        return ResizeImage(orgTexture, scaledTo);
    }

    /// <summary>
    /// Instance loader for the resized working image: a blank 10x10 texture stands in when loading
    /// fails, and the crop is reset to the whole image.
    /// </summary>
    private Texture2D loadImage(string textureFilePath)
    {
        Texture2D resizedTexture = LoadImageWithResize(textureFilePath);
        if (resizedTexture == null)
            resizedTexture = new Texture2D(10, 10);

        setMosaicCropPos(0, 0, resizedTexture.width, resizedTexture.height);

        return resizedTexture;
    }

    /// <summary>
    /// Only the lower edges are clamped at 0 here; the upper edges are clamped against the original
    /// image in createCroppedImage.
    /// </summary>
    public void setMosaicCropPos(int x1, int y1, int x2, int y2)
    {
        if (x1 < 0) x1 = 0;
        if (y1 < 0) y1 = 0;

        this.cropPosX1 = x1;
        this.cropPosX2 = x2;
        this.cropPosY1 = y1;
        this.cropPosY2 = y2;
    }

    /// <summary>
    /// Returns a new texture holding originalImage with the hue, saturation, value and contrast
    /// settings applied. When all factors are 1 it returns the plain copy and leaves
    /// IsGrayScaleImage untouched. The HSV pass runs before contrast, so contrast acts on the
    /// colours already shifted.
    /// </summary>
    public Texture2D ApplyImageProcess(Texture2D originalImage)
    {
        Texture2D tex = new Texture2D((int)originalImage.width, (int)originalImage.height, originalImage.format, true);
        // CopyTexture needs matching size and format, which is why the copy is created from the
        // source's width, height and format.
        Graphics.CopyTexture(originalImage, tex);
        tex.Apply();
        tex.filterMode = FilterMode.Point;
        tex.anisoLevel = 1;


        Color[] pixels = tex.GetPixels();

        float h, s, v;
        var isHSVPatched = (m_HSV_H != 1 || m_HSV_S != 1 || m_HSV_V != 1);

        var isContrastPatched = m_Contrast != 1;

        var needsPostProcess = isHSVPatched || isContrastPatched;

        if (!needsPostProcess)
            return tex;

        // With HSV active, the image starts as grey-only and stays so only if every adjusted pixel
        // ends with zero saturation, for example when S is 0.
        if (isHSVPatched)
            IsGrayScaleImage = true;

        for (int i = 0; i < pixels.Length; i++)
        {
            if (isHSVPatched)
            {
                // The next line shifts the hue by (H - 1) * 180 degrees; H of 1.5 moves a hue of
                // 100 to 100 + 270 - 180 = 190.
                ColorUtils.RGBToHSV(pixels[i].r, pixels[i].g, pixels[i].b, out h, out s, out v);
                // 360 cycle
                h = h + (m_HSV_H * 180f) - 180f;
                h = h % 360;

                // Saturation and value are scaled directly, so a factor of 0 turns S into grey and
                // V into black.
                s *= m_HSV_S;
                v *= m_HSV_V;
                if (s != 0)
                {
                    IsGrayScaleImage = false;
                }
                ColorUtils.HSVToRGB(h, s, v, out pixels[i].r, out pixels[i].g, out pixels[i].b);
            }
            
            if (isContrastPatched)
            {
                // Each RGB channel is stretched around 0.5 by the square of m_Contrast and clamped
                // to 0..1; with a contrast of 1.2 the factor is 1.44, so 0.7 becomes 0.2 * 1.44 +
                // 0.5 = 0.788, while alpha is left alone.
                for (int j = 0; j < 3; ++j)
                {
                    pixels[i][j] = pixels[i][j] - 0.5f;
                    pixels[i][j] *= m_Contrast * m_Contrast;
                    pixels[i][j] = pixels[i][j] + 0.5f;
                    if (pixels[i][j] < 0)
                        pixels[i][j] = 0;
                    if (pixels[i][j] > 1)
                        pixels[i][j] = 1;
                }
            }
            
        }

        tex.SetPixels(pixels);
        tex.Apply();

        return tex;
    }

    // crop operations ///////////////////////////////////
    private Texture2D createCroppedImage(Texture2D originalResizedImage, bool biLinear = true)
    {
        // The ratio of widths maps the crop, kept in resized-image pixels, onto the
        // full-resolution original; for example, a 1200-wide original and a 400-wide resized copy
        // give scale 3, so cropPosX1 100 becomes 300. The same width ratio is applied to y, which
        // matches because ResizeImage scales both axes alike.
        float scale = 1f * TextureOriginalImage.width / originalResizedImage.width;

        int crop_x1 = Mathf.FloorToInt(cropPosX1 * scale);
        int crop_x2 = Mathf.FloorToInt(cropPosX2 * scale);
        int crop_y1 = Mathf.FloorToInt(cropPosY1 * scale);
        int crop_y2 = Mathf.FloorToInt(cropPosY2 * scale);

        if (crop_x1 < 0) crop_x1 = 0;
        if (crop_x2 < 0) crop_x2 = 0;
        if (crop_y1 < 0) crop_y1 = 0;
        if (crop_y2 < 0) crop_y2 = 0;
        if (crop_x1 > TextureOriginalImage.width) crop_x1 = TextureOriginalImage.width;
        if (crop_x2 > TextureOriginalImage.width) crop_x2 = TextureOriginalImage.width;
        if (crop_y1 > TextureOriginalImage.height) crop_y1 = TextureOriginalImage.height;
        if (crop_y2 > TextureOriginalImage.height) crop_y2 = TextureOriginalImage.height;

        // Clamping first keeps the size and copy region inside the original; an inverted or empty
        // rectangle gives a zero or negative width here.
        var cropped_tex = new Texture2D(Mathf.Min(crop_x2 - crop_x1, TextureOriginalImage.width), Mathf.Min(crop_y2 - crop_y1, TextureOriginalImage.height), TextureOriginalImage.format, true);
        Graphics.CopyTexture(TextureOriginalImage, 0, 0, crop_x1, crop_y1, cropped_tex.width, cropped_tex.height, cropped_tex, 0, 0, 0, 0);
        cropped_tex.Apply();

        return cropped_tex;
    }

    /// <summary>
    /// Works on a copy so the input texture is never rescaled in place; the copy is scaled to the
    /// new size and set to point filtering for display.
    /// </summary>
    static public Texture2D createScaledImage(Texture2D originalImage, int newWidth, int newHeight, bool biLinear = true)
    {
        Texture2D orgCroppedImage = new Texture2D((int)originalImage.width, (int)originalImage.height, originalImage.format, true);
        Graphics.CopyTexture(originalImage, 0, 0, 0, 0, orgCroppedImage.width, orgCroppedImage.height, orgCroppedImage, 0, 0, 0, 0);
        orgCroppedImage.Apply();

        //biliean filtering to scale image to fit in mosaic
        TextureScale.ThreadedScale(orgCroppedImage, newWidth, newHeight, true);
        
        orgCroppedImage.filterMode = FilterMode.Point;
        orgCroppedImage.anisoLevel = 1;

        return orgCroppedImage;
    }

    /// <summary>
    /// Scales by blitting into a render target of the exact size and reading it back. Point
    /// filtering means each output pixel takes a nearest source pixel without averaging. The input
    /// texture's filter mode is changed to Point as a side effect.
    /// </summary>
    static public Texture2D createScaledImage2(Texture2D originalImage, int newWidth, int newHeight)
    {
        originalImage.filterMode = FilterMode.Point;

        //to use RenderTexture, must use gamma space
        RenderTexture tmp_rendText = new RenderTexture(newWidth, newHeight, 24);
        tmp_rendText.antiAliasing = 1;
        tmp_rendText.filterMode = FilterMode.Point;
        tmp_rendText.anisoLevel = 1;
        tmp_rendText.wrapMode = TextureWrapMode.Clamp;
        RenderTexture.active = tmp_rendText;
        Graphics.Blit(originalImage, tmp_rendText);
        //read values from RenderTexture to resizedTexture
        Texture2D orgCroppedImage = new Texture2D(newWidth, newHeight, originalImage.format, true);
        orgCroppedImage.filterMode = FilterMode.Point;
        orgCroppedImage.anisoLevel = 1;
        orgCroppedImage.wrapMode = TextureWrapMode.Clamp;
        orgCroppedImage.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        orgCroppedImage.Apply();
        RenderTexture.active = null;
        tmp_rendText.Release();

        return orgCroppedImage;
    }



    /// <summary>
    /// Turns each scaled pixel into a BrickPixel holding the source colour, a transparency flag and
    /// the matched colour code. The map is sized m_width x m_height, but the loop runs over the
    /// image, so the two must agree.
    /// </summary>
    private BrickPixel[,] createMosaicMap(Texture2D scaledImage)
    {
        IsColorPaletteEmpty = false;

        Color original_col;
        BrickPixel[,] mosaicMap = new BrickPixel[m_width, m_height];

        if (scaledImage == null)
            return null;

        List<int> majorColorCodes = null;
        var pixelsColors = scaledImage.GetPixels();
        // Smoothing pass: every pixel is first matched without smoothing and the codes are
        // counted, and codes reaching the share set by m_ColorSmoothing_Range become the frequent
        // list the second pass snaps to.
        if (m_ColorSmoothing_Threshold > 0)
        {
            Dictionary<int, int> colorCount = new Dictionary<int, int>();
            for (int i = 0; i < pixelsColors.Length; i++)
            {
                var code = 0;
                if (nColorTheme != MosaicConfig.ColorPaletteT.All_BL_Color)
                {
                    code = getSimilarColorCodeForColor_CIE(pixelsColors[i], IsGrayScaleImage);
                }
                else
                {
                    code = ColorLibrary.Instance.getSimilarColorCodeForColor_CIE(pixelsColors[i], IsGrayScaleImage);
                }

                int count = 0;
                if (!colorCount.TryGetValue(code, out count))
                {
                    count = 0;
                }
                colorCount[code] = count + 1;
            }

            majorColorCodes = new List<int>();
            int sum = scaledImage.width * scaledImage.height;
            // For example, a 40x30 image has 1200 pixels, and a range of 0.05 requires round(60) =
            // 60 pixels for a code to be listed; a range of 0 lists every code that occurs.
            int validCountOfPixels = Mathf.RoundToInt(sum * m_ColorSmoothing_Range);
            foreach (var kvp in colorCount)
            {
                if (kvp.Value < validCountOfPixels)
                    continue;

                majorColorCodes.Add(kvp.Key);
            }
        }

        // GetPixels returns rows from the bottom up, so pixel (x, y) sits at x + y * width.
        for (int x = 0; x < scaledImage.width; x++)
        {
            for (int y = 0; y < scaledImage.height; y++)
            {
                //find color
                original_col = pixelsColors[x + y * scaledImage.width];
                mosaicMap[x, y] = new BrickPixel();
                mosaicMap[x, y].originalColor = original_col;
                // Pixels with alpha below 0.6 become empty cells; they still get a colour code,
                // but pricing and rendering ignore it.
                mosaicMap[x, y].isTransparent = (original_col.a < 0.6f);

                if (nColorTheme != MosaicConfig.ColorPaletteT.All_BL_Color)
                {
                    // The price tolerance is 1 - m_CheapestColor, so at the default of 1 only
                    // delta E decides.
                    mosaicMap[x, y].ldrawColorCodeCIE = getSimilarColorCodeForColor_CIE(original_col, IsGrayScaleImage, majorColorCodes, m_ColorSmoothing_Threshold, 1 - m_CheapestColor);
                }
                else
                {
                    mosaicMap[x, y].ldrawColorCodeCIE = ColorLibrary.Instance.getSimilarColorCodeForColor_CIE(original_col, IsGrayScaleImage, majorColorCodes, m_ColorSmoothing_Threshold);
                }
                mosaicMap[x, y].nWidth = 1;
                mosaicMap[x, y].nHeight = 1;
            }
        }
        return mosaicMap;
    }

    /// <summary>
    /// Renders brickMap at one pixel per cell, using the colour library's colour for each code and
    /// a clear pixel for transparent cells.
    /// </summary>
    private Texture2D createMosaicImageCIE(BrickPixel[,] brickMap = null)
    {
        if (brickMap == null)
            brickMap = this.brickMap;

        Texture2D mosaicImg = new Texture2D(this.m_width, this.m_height);
        mosaicImg.filterMode = FilterMode.Point;
        mosaicImg.anisoLevel = 1;

        for (int i = 0; i < this.m_width; i++)
        {
            for (int j = 0; j < this.m_height; j++)
            {
                if (brickMap[i, j].isTransparent)
                {
                    mosaicImg.SetPixel(i, j, Color.clear);
                    continue;
                }

                var color = ColorLibrary.Instance.GetColorForLDrawCode(brickMap[i, j].ldrawColorCodeCIE);
                mosaicImg.SetPixel(i, j, color);
            }
        }

        mosaicImg.Apply();

        return mosaicImg;
    }

    /// <summary>
    /// Cached front end to getSimilarColorCodeForColor_CIE_. A null frequent-colour list uses one
    /// cache and any list uses the other, because snapping to frequent colours changes the answer
    /// for the same RGB.
    /// </summary>
    public int getSimilarColorCodeForColor_CIE(Color color, bool onlyUseGrayColor = false, List<int> majorColorCodeList = null, float threshold = 0, float threshold_price = 0)
    {
        var key = new ColorUtils.rgbColor(color.r, color.g, color.b);
        int colorCode = 0;

        if (majorColorCodeList == null)
        {
            if (!cachedSimilarColorCode_CIE.TryGetValue(key, out colorCode))
            {
                colorCode = getSimilarColorCodeForColor_CIE_(key, onlyUseGrayColor, majorColorCodeList, threshold, threshold_price);
                cachedSimilarColorCode_CIE[key] = colorCode;
            }
        }
        else
        {

            if (!cachedSimilarColorCodeColorSmoothing_CIE.TryGetValue(key, out colorCode))
            {
                colorCode = getSimilarColorCodeForColor_CIE_(key, onlyUseGrayColor, majorColorCodeList, threshold, threshold_price);
                cachedSimilarColorCodeColorSmoothing_CIE[key] = colorCode;
            }
        }

        return colorCode;
    }
    /// <summary>
    /// This function returns the LDraw color code whose color is closest
    /// to the given color, optionally preferring cheaper colors within a threshold.
    /// </summary>
    /// <param name="colorA"> The color to match </param>
    /// <returns>The LDraw color code closest to the given color </returns>
    public int getSimilarColorCodeForColor_CIE_(ColorUtils.rgbColor colorA, bool onlyUseGrayColor = false, List<int> majorColorCodeList = null, float threshold = 0, float threshold_price = 0)
    {
        // 15 is the code returned when no candidate colour is examined. The frequent-colour step
        // runs first and wins whenever a listed colour lies within threshold * 100. Otherwise the
        // method scans either the colours available for the base part (Available_BL_Color) or the
        // custom palette's colours for the brick type.
        int closestColorNum = 15;
        int lowestTotalPriceColorNum = 15;
        float nearestDelta = float.MaxValue;
        double lowestTotalPrice = double.MaxValue;

        // Among the frequent colours, the nearest one under the threshold is chosen; if none is
        // close enough, nearestDelta is still MaxValue and the full palette search follows.
        if (majorColorCodeList != null && threshold > 0)
        {
            foreach (var colorNum in majorColorCodeList)
            {
                var candidateColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorNum);
                if (candidateColor.RGBColor == null)
                    candidateColor.RGBColor = new ColorUtils.rgbColor(candidateColor.RGBValue[0], candidateColor.RGBValue[1], candidateColor.RGBValue[2]);

                float delta = ColorUtils.getColorDeltaE(colorA, candidateColor.RGBColor);
                if (delta < threshold * 100 && delta < nearestDelta)
                {
                    nearestDelta = delta;
                    closestColorNum = candidateColor.LDrawColorCode;
                }

            }

            if (nearestDelta != float.MaxValue)
                return closestColorNum;
        }

        nearestDelta = float.MaxValue;

        if (nColorTheme == MosaicConfig.ColorPaletteT.Available_BL_Color)
        {
            // Candidate colours come from the availability data of the current type's base part,
            // so this branch needs the metadata loaded by IsBrickInfoReady.
            BLBrickMetaInfo info = BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(PartIdInfoManager.Instance.GetBLItemNoFromLDraw(candidateInfoList[0].partName));
            foreach (BLBrickColorInfo colorItem in info.AvailableColors)
            {
                int colorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(colorItem.colorId);
                var candidateColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);

                // Only the solid colour category is considered.
                if (candidateColor.CategoryName != "Solid Colors")
                    continue;

                // In grey-only mode, colours outside the neutral family are skipped.
                if (onlyUseGrayColor && !ColorLibrary.Instance.ColorFamilyDic[StudioColor.ColorFamilyT.Neutral].Contains(candidateColor))
                    continue;
                
                if (candidateColor.RGBColor == null)
                    candidateColor.RGBColor = new ColorUtils.rgbColor(candidateColor.RGBValue[0], candidateColor.RGBValue[1], candidateColor.RGBValue[2]);
                
                float delta = ColorUtils.getColorDeltaE(colorA, candidateColor.RGBColor);
                //check most cheapest one
                double price;
                // A colour without a base-part price gets MaxValue, so it can still be the nearest
                // but never the cheapest.
                if (!candidateInfoList[0].UnitPrice.TryGetValue(colorCode, out price))
                {
                    price = double.MaxValue;
                }
                // lowestTotalPriceColorNum tracks the nearest colour by delta E, while
                // closestColorNum tracks the cheapest colour within threshold_price * 100. For
                // example, with a tolerance of 0.2, colours at delta E 5 costing 0.12 and at 15
                // costing 0.05 resolve to the second.
                if (delta < nearestDelta)
                {
                    nearestDelta = delta;
                    lowestTotalPriceColorNum = candidateColor.LDrawColorCode;
                }
                if (price < lowestTotalPrice && delta < threshold_price * 100)
                {
                    closestColorNum = candidateColor.LDrawColorCode;
                    lowestTotalPrice = price;
                }
            }
            // When no priced colour fell inside the tolerance, including whenever threshold_price
            // is 0, the nearest colour is used instead.
            if (lowestTotalPrice == double.MaxValue)
            {
                closestColorNum = lowestTotalPriceColorNum;
            }
            
        }
        else
        {
            // Any palette other than Available_BL_Color ends up here and draws on the
            // custom-palette colour list for the current brick type.
            List<int> candidateColorList = null;
            if (m_brickType == MosaicConfig.BrickTypeT.Brick)
                candidateColorList = customPaletteBrickColorList;
            else if (m_brickType == MosaicConfig.BrickTypeT.Plate)
                candidateColorList = customPalettePlateColorList;
            else if (m_brickType == MosaicConfig.BrickTypeT.Tile)
                candidateColorList = customPaletteTileColorList;
            else if (m_brickType == MosaicConfig.BrickTypeT.RoundPlate)
                candidateColorList = customPaletteRoundPlateColorList;
            else if (m_brickType == MosaicConfig.BrickTypeT.RoundTile)
                candidateColorList = customPaletteRoundTileColorList;

            // Recorded on every call, so after createMosaicMap the flag reflects the palette list
            // for the current brick type.
            IsColorPaletteEmpty = (candidateColorList.Count == 0);

            foreach (int colorCode in candidateColorList)
            {
                var candidateColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
                if (candidateColor.CategoryName != "Solid Colors")
                    continue;

                if (candidateColor.RGBColor == null)
                    candidateColor.RGBColor = new ColorUtils.rgbColor(candidateColor.RGBValue[0], candidateColor.RGBValue[1], candidateColor.RGBValue[2]);
                float delta = ColorUtils.getColorDeltaE(colorA, candidateColor.RGBColor);
                //check most cheapest one
                double price;
                // Same nearest-versus-cheapest choice as above, priced by the base part of the
                // current brick type.
                if (!candidateInfoList[0].UnitPrice.TryGetValue(colorCode, out price))
                {
                    price = double.MaxValue;
                }
                if (delta < nearestDelta)
                {
                    nearestDelta = delta;
                    lowestTotalPriceColorNum = candidateColor.LDrawColorCode;
                }
                if (price < lowestTotalPrice && delta < threshold_price * 100)
                {
                    closestColorNum = candidateColor.LDrawColorCode;
                    lowestTotalPrice = price;
                }
            }

            if (lowestTotalPrice == double.MaxValue)
            {
                closestColorNum = lowestTotalPriceColorNum;
            }
        }

        return closestColorNum;
    }

    /// <summary>
    /// Destroys the cropped, scaled, adjusted and mosaic textures; the loaded original and resized
    /// images and TexturePreProcessedImage are not destroyed here.
    /// </summary>
    public void ReleaseResources()
    {
        if (TextureCroppedImg != null)
            UnityEngine.Object.DestroyImmediate(TextureCroppedImg, true);
        if (TextureScaledImg != null)
            UnityEngine.Object.DestroyImmediate(TextureScaledImg, true);
        if (TexturePreProcessedAfterScaledImg != null)
            UnityEngine.Object.DestroyImmediate(TexturePreProcessedAfterScaledImg, true);
        if (TextureMosaicImg != null)
            UnityEngine.Object.DestroyImmediate(TextureMosaicImg, true);
    }
}
