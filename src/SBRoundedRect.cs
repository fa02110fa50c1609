/*
 * Generates rounded-rectangle textures at runtime and assigns them to a UITexture as nine-sliced
 * images. UpdateTexture records the requested look and clamps the border and corner radii to the
 * target size. It then sets the widget's anchor offsets and slice border and calls CreateTexture,
 * which paints a small square texture whose flat middle stretches and whose corners hold the
 * rounded parts. CreateTexture paints the edges and centre itself and hands each corner square to
 * FillCorner or FillOuterCorner, which call CalculateColorForPixel for anti-aliased pixels near a
 * circle. The adjusted colour fields are set at the start of CreateTexture and read by every
 * painting helper, so those helpers must only run after it.
 */
using UnityEngine;

public class SBRoundedRect : MonoBehaviour
{
    public delegate Texture TexCallback ();

    public UITexture m_uiTexture;
    public const int MIN_BORDER_SIZE = 2;
    public const int MIN_ROUND_SIZE = 2;
    public int m_roundSize = 8;
    public int m_borderSize = 4;
    public Color m_bgColor;
    public Color m_borderColor;

    /// <summary>
    /// Written alongside the public settings in UpdateTexture with the last values passed in; a
    /// size of -1 is their value before any update has run.
    /// </summary>
    Color currBgColor = Color.white;
    Color currBorderColor = Color.black;
    int currRoundSize = -1;
    int currBorderSize = -1;

    /// <summary>
    /// Copies of the two colours prepared by CreateTexture. When one of them is fully transparent
    /// it takes the other's RGB with alpha 0, so bilinear blends between them fade out instead of
    /// shading toward the transparent colour's RGB.
    /// </summary>
    Color m_adjustedBgColor;
    Color m_adjustedBorderColor;

    public bool m_isInsideRect;
    bool currIsInsideRect;

    /// <summary>
    /// The last texture CreateTexture produced here, kept so UpdateTexture can tell it apart from
    /// textures it must not destroy.
    /// </summary>
    Texture2D m_generatedTex;

    /// <summary>
    /// Resamples source to the target size with bilinear lookups, filling the result's base mip
    /// level row by row from the bottom. Pixel index px maps to column px % targetWidth and row px
    /// / targetWidth, and each sample is taken at that pixel's lower-left corner in normalised
    /// coordinates.
    /// </summary>
    private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
        Color[] rpixels = result.GetPixels(0);
        float incX = 1f / targetWidth;
        float incY = 1f / targetHeight;
        for (int px = 0; px < rpixels.Length; px++)
        {
            rpixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth),
              incY * ((float)Mathf.Floor(px / targetWidth)));
        }
        result.SetPixels(rpixels, 0);
        result.Apply();
        return result;
    }

    /// <summary>
    /// Stores the requested settings, then rebuilds the widget's texture for a width by height
    /// area; offset widens all four anchors further outward. With no UITexture assigned, only the
    /// settings are stored.
    /// </summary>
    public void UpdateTexture(int width, int height, Color bgColor, int borderSize, Color borderColor, int roundSize, bool withinRectAndFillOutsideCorner = false, int offset = 0)
    {
        m_roundSize = currRoundSize = roundSize;
        m_borderSize = currBorderSize = borderSize;
        m_isInsideRect = currIsInsideRect = withinRectAndFillOutsideCorner;
        m_bgColor = currBgColor = bgColor;
        m_borderColor = currBorderColor = borderColor;

        if (m_uiTexture == null)
            return;
        if (borderSize > 0)
        {
            int minWidthHeight = Mathf.Min(width, height);
            int innerOffset = 0;
            int realRoundSizeOuter = 0;
            int realRoundSizeInner = 0;
            // In fill-outside mode the outer radius is -1, which makes the corner painters put
            // border colour everywhere outside the inner curve, so the outside stays square and
            // only the inside is rounded. The inner radius is capped at half the short side minus
            // the border: 60 high, border 4 and round 8 give min(8, 26) = 8.
            if (withinRectAndFillOutsideCorner)
            {
                borderSize = Mathf.Min(borderSize, minWidthHeight);
                realRoundSizeOuter = -1;
                int spaceFromEdgeToInnerCircle = (int)(minWidthHeight / 2f) - borderSize;
                realRoundSizeInner = Mathf.Min(roundSize, spaceFromEdgeToInnerCircle);
            }
            else
            {
                borderSize = Mathf.Min(borderSize, minWidthHeight);
                int floorBorderWidth = Mathf.FloorToInt(borderSize / 2f);
                int ceilBorderWidth = Mathf.CeilToInt(borderSize / 2f);
                // Half the border, rounded down, is pushed outside the widget by the anchors
                // below, so the stroke straddles its edge.
                innerOffset = floorBorderWidth;
                if (roundSize > 0)
                {
                    int spaceFromBorderToRoundSizeOuter = (int)(minWidthHeight / 2f) + floorBorderWidth;
                    // The outer radius is at least MIN_ROUND_SIZE, and the inner one follows it
                    // inward by the border width. Example: short side 60, border 4 and round 8
                    // give floor 2, outer min(8, 32) = 8, inner 4.
                    realRoundSizeOuter = Mathf.Max(Mathf.Min(roundSize, spaceFromBorderToRoundSizeOuter), MIN_ROUND_SIZE);
                    realRoundSizeInner = Mathf.Max(realRoundSizeOuter - borderSize, 0);
                }
            }
            m_uiTexture.leftAnchor.absolute = -innerOffset - offset;
            m_uiTexture.rightAnchor.absolute = innerOffset + offset;
            m_uiTexture.bottomAnchor.absolute = -innerOffset - offset;
            m_uiTexture.topAnchor.absolute = innerOffset + offset;
            // The slice border covers the border plus the inner curve, plus one pixel. Continuing
            // the example, sliceOffset 8 gives a slice border of 9 and a 24 by 24 texture, which
            // leaves 6 flat pixels in the middle to stretch.
            int sliceOffset = borderSize + realRoundSizeInner;
            int sliceFix = 1;
            m_uiTexture.border = new Vector4(sliceOffset + sliceFix, sliceOffset + sliceFix, sliceOffset + sliceFix, sliceOffset + sliceFix);
            // Only a texture this component generated is freed before it is replaced, never the
            // shared built-in white texture or one set from outside.
            if (m_uiTexture.mainTexture != null && m_uiTexture.mainTexture == m_generatedTex)
            {
                DestroyImmediate(m_uiTexture.mainTexture, true);
            }
            m_uiTexture.mainTexture = m_generatedTex = CreateTexture(sliceOffset * 2 + 8, sliceOffset * 2 + 8, borderSize, realRoundSizeInner, realRoundSizeOuter);
            m_uiTexture.color = Color.white;
        }
        else
        {

            // Without a border nothing extends past the widget's edges.
            m_uiTexture.leftAnchor.absolute = 0;
            m_uiTexture.rightAnchor.absolute = 0;
            m_uiTexture.bottomAnchor.absolute = 0;
            m_uiTexture.topAnchor.absolute = 0;
            if (roundSize > 0)
            {
                // The radius is raised to MIN_ROUND_SIZE and then capped at half the shorter side.
                // The cap wins, so an area 3 pixels high gives radius 1.
                int maxPossibleRoundSize = (int)((float)Mathf.Min(width, height) / 2f);
                roundSize = Mathf.Min(Mathf.Max(roundSize, MIN_ROUND_SIZE), maxPossibleRoundSize);

                int sliceFix = 1;
                m_uiTexture.border = new Vector4(roundSize + sliceFix, roundSize + sliceFix, roundSize + sliceFix, roundSize + sliceFix);
                if (m_uiTexture.mainTexture != null && m_uiTexture.mainTexture == m_generatedTex)
                {
                    DestroyImmediate(m_uiTexture.mainTexture, true);
                }
                // A border width of 0 with equal inner and outer radii makes CreateTexture paint a
                // filled rounded shape: background inside the circle, transparent outside it.
                m_uiTexture.mainTexture = m_generatedTex = CreateTexture(roundSize * 2 + 8, roundSize * 2 + 8, 0, roundSize, roundSize);
                m_uiTexture.color = Color.white;

            }
            else
            {
                // With no rounding, the shared white texture tinted with the background colour
                // draws a plain rectangle.
                m_uiTexture.mainTexture = Texture2D.whiteTexture;
                m_uiTexture.color = m_bgColor;
            }
        }
    }

    /// <summary>
    /// Builds an unmipmapped RGBA texture in which corner squares of side joinPoint (border plus
    /// inner radius) hold the rounded parts, and everything between them is flat border or
    /// background colour. Clamp wrapping keeps bilinear filtering at the edges from sampling the
    /// opposite side.
    /// </summary>
    private Texture2D CreateTexture(int texWidth, int texHeight, int borderSize, int roundSizeInner, int roundSizeOuter)
    {
        Texture2D tex = new Texture2D(texWidth, texHeight, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;

        int joinPoint = borderSize + roundSizeInner;
        m_adjustedBgColor = m_bgColor;
        m_adjustedBorderColor = m_borderColor;
        if (m_adjustedBgColor.a == 0 && m_adjustedBorderColor.a > 0)
        {
            m_adjustedBgColor = GetTransParentColor(m_adjustedBorderColor);
        }
        if (m_adjustedBorderColor.a == 0 && m_adjustedBgColor.a > 0)
        {
            m_adjustedBorderColor = GetTransParentColor(m_adjustedBgColor);
        }
        // Pixels inside any of the four corner squares are skipped here and painted by the corner
        // helpers below. The rest are border colour within borderSize of an edge and background
        // otherwise.
        for (int i = 0; i < texWidth; i++)
        {
            bool cornerX = (i < joinPoint) || (i >= texWidth - joinPoint);
            bool isBorderX = (i < borderSize || i >= texWidth - borderSize);
            for (int j = 0; j < texHeight; j++)
            {
                bool inCorner = (cornerX && ((j < joinPoint) || j >= texHeight - joinPoint));
                if (inCorner) continue;
                bool isBorder = (isBorderX || (j < borderSize || j >= texHeight - borderSize));
                tex.SetPixel(i, j, isBorder ? m_adjustedBorderColor : m_adjustedBgColor);
            }
        }

        // The outer radius is below joinPoint only when it is smaller than the border, because the
        // inner radius is then clamped to 0 and joinPoint equals the border width; border 6 with
        // radius 2 gives joinPoint 6 and goes to FillOuterCorner. Otherwise the circle centres sit
        // at the inner corner of each square, and FillCorner draws both curves around them.
        if (roundSizeOuter > 0 && roundSizeOuter < joinPoint)
        {
            FillOuterCorner(ref tex, joinPoint, roundSizeOuter, 0, 0, new Vector2(roundSizeOuter, roundSizeOuter), new Vector2(joinPoint, joinPoint));
            FillOuterCorner(ref tex, joinPoint, roundSizeOuter, tex.width - joinPoint, 0, new Vector2(tex.width - roundSizeOuter, roundSizeOuter), new Vector2(tex.width - joinPoint, joinPoint));
            FillOuterCorner(ref tex, joinPoint, roundSizeOuter, 0, tex.height - joinPoint, new Vector2(roundSizeOuter, tex.height - roundSizeOuter), new Vector2(joinPoint, tex.height - joinPoint));
            FillOuterCorner(ref tex, joinPoint, roundSizeOuter, tex.width - joinPoint, tex.height - joinPoint, new Vector2(tex.width - roundSizeOuter, tex.height - roundSizeOuter), new Vector2(tex.width - joinPoint, tex.height - joinPoint));
        }
        else
        {
            FillCorner(ref tex, joinPoint, roundSizeInner, roundSizeOuter, 0, 0, new Vector2(joinPoint, joinPoint));
            FillCorner(ref tex, joinPoint, roundSizeInner, roundSizeOuter, tex.width - joinPoint, 0, new Vector2(tex.width - joinPoint, joinPoint));
            FillCorner(ref tex, joinPoint, roundSizeInner, roundSizeOuter, 0, tex.height - joinPoint, new Vector2(joinPoint, tex.height - joinPoint));
            FillCorner(ref tex, joinPoint, roundSizeInner, roundSizeOuter, tex.width - joinPoint, tex.height - joinPoint, new Vector2(tex.width - joinPoint, tex.height - joinPoint));
        }
        tex.Apply();

        return tex;
    }

    /// <summary>
    /// Paints one cornerSize square around a shared centre. Pixels within 1.5 of either radius are
    /// anti-aliased, pixels beyond the outer radius are transparent, pixels inside the inner radius
    /// are background and the rest are border. A radius of 0 or -1 disables its test, so with outer
    /// -1 everything outside the inner curve stays border.
    /// </summary>
    private void FillCorner(ref Texture2D tex, int cornerSize, int roundSizeInner, int roundSizeOuter, int startX, int startY, Vector2 center)
    {
        for (int i = startX; i < (startX + cornerSize); i++)
        {
            for (int j = startY; j < (startY + cornerSize); j++)
            {
                float distanceFromCenter = Vector2.Distance(center, new Vector2(i, j));
                if ((roundSizeInner > 0 && Mathf.Abs(distanceFromCenter - roundSizeInner) < 1.5f) || (roundSizeOuter > 0 && Mathf.Abs(distanceFromCenter - roundSizeOuter) < 1.5f))
                {
                    Color colorEdge = CalculateColorForPixel(i, j, center, roundSizeInner, roundSizeOuter);
                    tex.SetPixel(i, j, colorEdge);
                }
                else
                {
                    if (roundSizeOuter > 0 && distanceFromCenter > roundSizeOuter)
                    {
                        tex.SetPixel(i, j, GetTransParentColor(m_adjustedBorderColor));
                    }
                    else if (roundSizeInner > 0 && distanceFromCenter < roundSizeInner)
                    {
                        tex.SetPixel(i, j, m_adjustedBgColor);
                    }
                    else
                    {
                        tex.SetPixel(i, j, m_adjustedBorderColor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles a corner whose outer radius is smaller than the border. Pixels within cornerSize -
    /// roundSizeOuter of the square's inner corner along either axis are solid border. Only the
    /// small remaining patch near the texture corner is rounded, around centerOuter and with no
    /// inner curve.
    /// </summary>
    private void FillOuterCorner(ref Texture2D tex, int cornerSize, int roundSizeOuter, int startX, int startY, Vector2 centerOuter, Vector2 cornerStart)
    {
        for (int i = startX; i < (startX + cornerSize); i++)
        {
            for (int j = startY; j < (startY + cornerSize); j++)
            {
                float dist = cornerSize - roundSizeOuter;
                if (Mathf.Abs(cornerStart.x - i) <= dist || Mathf.Abs(cornerStart.y - j) <= dist)
                {
                    tex.SetPixel(i, j, m_adjustedBorderColor);
                    continue;
                }

                float distanceFromOuterCenter = Vector2.Distance(centerOuter, new Vector2(i, j));
                if (roundSizeOuter > 0 && Mathf.Abs(distanceFromOuterCenter - roundSizeOuter) < 1.5f)
                {
                    Color colorEdge = CalculateColorForPixel(i, j, centerOuter, 0, roundSizeOuter);
                    tex.SetPixel(i, j, colorEdge);
                }
                else
                {
                    if (roundSizeOuter > 0 && distanceFromOuterCenter > roundSizeOuter)
                    {
                        tex.SetPixel(i, j, GetTransParentColor(m_adjustedBorderColor));
                    }
                    else
                    {
                        tex.SetPixel(i, j, m_adjustedBorderColor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Anti-aliases one pixel by testing a 3 by 3 grid of sub-samples, at offsets 1/6, 1/2 and 5/6,
    /// against the two radii, then mixing the three colours by each one's share of samples.
    /// </summary>
    Color CalculateColorForPixel(int x, int y, Vector2 center, int roundSizeInner, int roundSizeOuter)
    {
        int transpCount = 0;
        int borderCount = 0;
        int bgCount = 0;

        int subSampleSize = 3;
        float pixelInc = 1f / subSampleSize;

        for (int i = 0; i < subSampleSize; i++)
        {
            for (int j = 0; j < subSampleSize; j++)
            {
                Vector2 samplePoint = new Vector2(x + pixelInc * (i + 0.5f), y + pixelInc * (j + 0.5f));
                float distance = Vector2.Distance(center, samplePoint);

                if (roundSizeInner >= 0 && distance < roundSizeInner)
                {
                    bgCount++;
                }
                else if (roundSizeOuter >= 0 && distance > roundSizeOuter)
                {
                    transpCount++;
                }
                else
                {
                    borderCount++;
                }
            }
        }

        int totalSamples = subSampleSize * subSampleSize;
        int visibleSamples = bgCount + borderCount;

        Color color;
        if (visibleSamples > 0)
        {
            Color transparentBorderColor = GetTransParentColor(m_adjustedBorderColor);

            float bgRatio = (float)bgCount / totalSamples;
            float borderRatio = (float)borderCount / totalSamples;
            float transparentRatio = (float)transpCount / totalSamples;

            // Each colour channel is mixed as the root of the weighted sum of squares, and alpha
            // the same way on 1 - a. Example: 4 border samples with alpha 1 and 5 transparent ones
            // give alpha 1 - sqrt(5/9), about 0.25; 5 white background and 4 black border samples
            // give red sqrt(5/9), about 0.75.
            float r = Mathf.Pow(m_adjustedBgColor.r, 2f) * bgRatio + Mathf.Pow(m_adjustedBorderColor.r, 2f) * borderRatio + Mathf.Pow(transparentBorderColor.r, 2f) * transparentRatio;
            float g = Mathf.Pow(m_adjustedBgColor.g, 2f) * bgRatio + Mathf.Pow(m_adjustedBorderColor.g, 2f) * borderRatio + Mathf.Pow(transparentBorderColor.g, 2f) * transparentRatio;
            float b = Mathf.Pow(m_adjustedBgColor.b, 2f) * bgRatio + Mathf.Pow(m_adjustedBorderColor.b, 2f) * borderRatio + Mathf.Pow(transparentBorderColor.b, 2f) * transparentRatio;
            float a = Mathf.Pow((1f - m_adjustedBgColor.a), 2f) * bgRatio + Mathf.Pow((1f - m_adjustedBorderColor.a), 2f) * borderRatio + Mathf.Pow((1f - transparentBorderColor.a), 2f) * transparentRatio;

            color = new Color(Mathf.Pow(r, 0.5f), Mathf.Pow(g, 0.5f), Mathf.Pow(b, 0.5f), 1 - Mathf.Pow(a, 0.5f));
        }
        else
        {
            // When every sample lies outside the outer radius the pixel is transparent; testing
            // its centre decides which colour's RGB it keeps.
            float distance = Vector2.Distance(center, new Vector2(x + 0.5f, y + 0.5f));

            if (roundSizeOuter >= 0 && distance >= roundSizeOuter)
            {
                color = GetTransParentColor(m_adjustedBorderColor);
            }
            else
            {
                color = GetTransParentColor(m_adjustedBgColor);
            }
        }

        return color;
    }

    /// <summary>
    /// Returns a copy of the colour with alpha 0; Color is a struct, so the argument is left
    /// unchanged.
    /// </summary>
    Color GetTransParentColor(Color srcColor)
    {
        Color color = srcColor;
        color.a = 0f;
        return color;
    }

}
