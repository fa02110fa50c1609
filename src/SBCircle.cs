/*
 * Draws a filled disc, with an optional ring border, into a generated Texture2D and assigns it to
 * an NGUI UITexture. UpdateTexture stores the colours and border size in fields, works out the
 * radii and texture size, and widens the widget's anchors by half the border. It then calls
 * CreateTexture, which reads the colour fields rather than its parameters. CreateTexture fixes the
 * adjusted colour fields and hands each corner square to FillCorner or FillOuterCorner. Those
 * methods colour pixels by distance from a centre and send pixels near a circle edge to
 * CalculateColorForPixel for supersampled blending.
 */
using UnityEngine;
/// <summary>
/// NGUI(NGUI2.6) 의 UITexture 를 이용하여 Circle 을 만들어줍니다.
/// </summary>
public class SBCircle : MonoBehaviour
{
	public UITexture m_uiTexture;

	/// <summary>
	/// UpdateTexture copies the borderSize argument here before clamping it, so this value can
	/// exceed the shorter side that the drawing actually uses.
	/// </summary>
	public int m_borderSize = 4;	// 원 테두리 사이즈 
	public const int MIN_BORDER_SIZE = 2;	// 원 테두리가 가질 수 있는 최소 픽셀 사이즈
	/// <summary>
	/// Lower bound for the outer radius in the bordered branch of UpdateTexture. A 0x0 widget with
	/// border 1 still gets radius 2 and a 4x4 texture.
	/// </summary>
	public const int MIN_ROUND_SIZE = 2; // RoundSize가 가질 수 있는 최소 사이즈

	public Color m_bgColor;
	public Color m_borderColor;
	
	/// <summary>
	/// CreateTexture sets these before any pixel is painted, and FillCorner, FillOuterCorner and
	/// CalculateColorForPixel read them, so those methods depend on running inside a CreateTexture
	/// call.
	/// </summary>
	private Color m_adjustedBgColor;
	private Color m_adjustedBorderColor;
	
	public bool m_isInsideRect;

	/************************************************************************/
	/* 가장 최근 텍스쳐 업데이트 시점의 파라메터                                                                     */
	/************************************************************************/
	private Color currBgColor = Color.white;
	private Color currBorderColor = Color.black;
	/// <summary>
	/// -1 until the first UpdateTexture call. The curr fields are written on every call, even when
	/// m_uiTexture is null.
	/// </summary>
	private int currBorderSize = -1;
	private Texture2D m_generatedTexture;
  
	/// <summary>
	/// 리사이징 시에 텍스쳐 업데이트를 위한 callback function
	/// </summary>
	public delegate Texture TexCallback();

	/// <summary>
	/// Each result index px is split into column px % targetWidth and row px / targetWidth, and
	/// source is sampled bilinearly at those values divided by the target size. Example: with
	/// targetWidth 4, px 5 gives column 1 and row 1, so u = 0.25 and v = 1/targetHeight; sample
	/// points fall on pixel corners.
	/// </summary>
	Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
	{
		Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);

		Color[] rpixels = result.GetPixels(0);

		float incX = (1.0f / targetWidth);
		float incY = (1.0f / targetHeight);

		for(int px = 0; px < rpixels.Length; px++)
		{
			rpixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth), incY * Mathf.Floor(px / targetWidth));
		}

		result.SetPixels(rpixels, 0);
		result.Apply();
		return result;
	}

	/// <summary>
	/// 특정 파라메터에 맞춰 Texture 업데이트
	/// </summary>
	/// <param name="width"></param>
	/// <param name="height"></param>
	/// <param name="bgColor"></param>
	/// <param name="borderSize"></param>
	/// <param name="borderColor"></param>
	public void UpdateTexture(int width, int height, Color bgColor, int borderSize, Color borderColor, int offset = 0)
	{
		// The fields come first because CreateTexture reads m_bgColor and m_borderColor, not the
		// arguments; they stay stored even if the method returns early below.
		m_borderSize = currBorderSize = borderSize;
		m_bgColor = currBgColor = bgColor;
		m_borderColor = currBorderColor = borderColor;
      
        if (m_uiTexture == null)
        {
			return; //참조 못함.
        }

      

        if (borderSize > 0)
        {
            int shorterSide = Mathf.Min(width, height); // 기준이 될 짧은 길이
            int halfBorderSize = 0;
            int roundSizeInner = 0;
            int roundSizeOuter = 0;
            borderSize = Mathf.Min(borderSize, shorterSide);
            int lowerHalf = Mathf.FloorToInt(borderSize / 2.0f);
            int upperHalf = Mathf.CeilToInt(borderSize / 2.0f);

            halfBorderSize = lowerHalf;
            // Example: a 100x60 widget with border 4 gives shorterSide 60, lowerHalf 2, outer
            // radius 30 + 2 = 32, inner 32 - 4 = 28, and texSize 4 + 28 = 32, so the texture is
            // 64x64.
            int roundRadius = (int)(shorterSide / 2.0f) + lowerHalf;
            roundSizeOuter = Mathf.Max(roundRadius, MIN_ROUND_SIZE);
            roundSizeInner = Mathf.Max(roundSizeOuter - borderSize, 0);

            // 텍스쳐를 생성하고 텍스쳐 윈도우를 셋팅.
            m_uiTexture.leftAnchor.absolute = -halfBorderSize - offset;
            // With offset 0, each side moves out by lowerHalf, so the short side in the example
            // grows from 60 to 64 and matches the texture side 2 * texSize.
            m_uiTexture.rightAnchor.absolute = halfBorderSize + offset;
            m_uiTexture.bottomAnchor.absolute = -halfBorderSize - offset;
            m_uiTexture.topAnchor.absolute = halfBorderSize + offset;
            
            // This usually equals roundSizeOuter. Example where it doesn't: shorterSide 61 and
            // border 61 give outer 60, inner 0 and texSize 61, which sends CreateTexture to
            // FillOuterCorner.
            int texSize = borderSize + roundSizeInner;

            // The old generated texture is destroyed to avoid leaking one texture per resize, but
            // only a texture this component generated is ever destroyed.
            if (m_uiTexture.mainTexture != null
                && m_uiTexture.mainTexture == m_generatedTexture)
            {
                DestroyImmediate(m_uiTexture.mainTexture, true);
            }
            m_generatedTexture = CreateTexture(texSize * 2, texSize * 2, borderSize, roundSizeInner, roundSizeOuter);
            m_uiTexture.mainTexture = m_generatedTexture;
            m_uiTexture.color = Color.white;
        }
        else
        {
            m_uiTexture.leftAnchor.absolute = 0;
            m_uiTexture.rightAnchor.absolute = 0;
            m_uiTexture.bottomAnchor.absolute = 0;
            m_uiTexture.topAnchor.absolute = 0;

            // Example: 100x60 gives roundSize 30 and a 60x60 texture whose inner and outer radius
            // are both 30 with no border, so the result is a plain disc.
            int roundSize = (int)(Mathf.Min(width, height) / 2.0f);
            if (m_uiTexture.mainTexture != null
                && m_uiTexture.mainTexture == m_generatedTexture)
            {
                DestroyImmediate(m_uiTexture.mainTexture, true);
            }
            m_generatedTexture = CreateTexture(roundSize * 2, roundSize * 2, 0, roundSize, roundSize);
            m_uiTexture.mainTexture = m_generatedTexture;
            m_uiTexture.color = Color.white;
        }

	}

    /// <summary>
    /// 특정 파라메터에 맞춰 텍스쳐를 생성합니다.
    /// </summary>
    /// <param name="texWidth">텍스쳐 가로 픽셀 사이즈</param>
    /// <param name="texHeight">텍스쳐 세로 픽셀 사이즈</param>
    /// <param name="borderSize">테두리 픽셀 사이즈</param>
    /// <param name="roundSizeInner">안쪽 원 반지름</param>
    /// <param name="roundSizeOuter">바깥쪽 원 반지름</param>
    /// <returns></returns>
    Texture2D CreateTexture(int texWidth, int texHeight, int borderSize, int roundSizeInner, int roundSizeOuter)
    {
		Texture2D tex = new Texture2D(texWidth, texHeight, TextureFormat.ARGB32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;

        int texSize = borderSize + roundSizeInner;

        // The rules below give a fully transparent colour the RGB of the other colour, so blended
        // edge pixels keep one hue instead of drifting toward the transparent colour's RGB.
        m_adjustedBgColor = m_bgColor;
        m_adjustedBorderColor = m_borderColor;

        // 1. 배경색이 투명하면, 테두리색과 동일한 색상(투명)으로 변경.
        if (m_adjustedBgColor.a == 0 && m_adjustedBorderColor.a > 0)
        {
            // 배경색에 테두리색의 alpha 0
            m_adjustedBgColor = GetTransParentColor(m_adjustedBorderColor);
        }

        // 2.  테두리색이 배경색보다 투명할경우 테두리색을 배경색으로
        if (m_adjustedBorderColor.a == 0 && m_adjustedBgColor.a > 0)
        {
            // 테두리색에 배경색의 alpha 0
            m_adjustedBorderColor = GetTransParentColor(m_adjustedBgColor);
        }

        // 1. 텍스쳐 먼저 칠하고
        for (int w = 0; w < texWidth; w++)
        {
            // The X test marks the left and right texSize-wide bands, and the Y test adds the
            // bottom and top bands, so together they pick out the four corner squares that this
            // loop skips. At the 2 * texSize size UpdateTexture requests, every pixel is in a
            // corner and this loop writes nothing.
            bool isbgColX = (w < texSize || !(w < texWidth - texSize));
            bool isBorderColX = (w < borderSize || !(w < texWidth - borderSize));
            for (int h = 0; h < texHeight; h++)
            {
                bool isbgColY = isbgColX && (h < texSize || !(h < texHeight - texSize));

                if (isbgColY)
                {
                    continue;
                }

                bool isBorderColY = isBorderColX || (h < borderSize || !(h < texHeight - borderSize));

                tex.SetPixel(w, h, isBorderColY ? m_adjustedBorderColor : m_adjustedBgColor);
            }
        }

        // The outer-only path is taken when the outer radius is smaller than the corner square,
        // which happens when the border is wider than that radius.
        if (roundSizeOuter > 0 && roundSizeOuter < texSize)
        {
            FillOuterCorner(ref tex, texSize, roundSizeOuter, 0, 0, new Vector2(roundSizeOuter, roundSizeOuter), new Vector2(texSize, texSize));
            FillOuterCorner(ref tex, texSize, roundSizeOuter, tex.width - texSize, 0, new Vector2(tex.width - roundSizeOuter, roundSizeOuter), new Vector2(tex.width - texSize, texSize));
            FillOuterCorner(ref tex, texSize, roundSizeOuter, 0, tex.height - texSize, new Vector2(roundSizeOuter, tex.height - roundSizeOuter), new Vector2(texSize, tex.height - texSize));
            FillOuterCorner(ref tex, texSize, roundSizeOuter, tex.width - texSize, tex.height - texSize, new Vector2(tex.width - roundSizeOuter, tex.height - roundSizeOuter), new Vector2(tex.width - texSize, tex.height - texSize));
        }
        else
        {
            // 2. 사각 모서리들 둥근 원 모서리로 칠하기
            FillCorner(ref tex, texSize, roundSizeInner, roundSizeOuter, 0, 0, new Vector2(texSize, texSize));
            // Each centre is its corner square's inner corner. With width and height 2 * texSize,
            // all four centres are the texture's middle, so the quarters join into one ring or
            // disc.
            FillCorner(ref tex, texSize, roundSizeInner, roundSizeOuter, tex.width - texSize, 0, new Vector2(tex.width - texSize, texSize));
            FillCorner(ref tex, texSize, roundSizeInner, roundSizeOuter, 0, tex.height - texSize, new Vector2(texSize, tex.height - texSize));
            FillCorner(ref tex, texSize, roundSizeInner, roundSizeOuter, tex.width - texSize, tex.height - texSize, new Vector2(tex.width - texSize, tex.height - texSize));
        }
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Paints one cornerSize square from (startX, startY). Example with center (32,32), inner 28
    /// and outer 32: pixel (0,0) is 45.3 away and transparent, (10,10) is 31.1 away and blended,
    /// and (31,31) is 1.4 away and gets the background.
    /// </summary>
    void FillCorner(ref Texture2D tex, int cornerSize, int roundSizeInner, int roundSizeOuter, int startX, int startY, Vector2 center)
    {
        for (int w = startX; w < startX + cornerSize; w++)
        {
            for (int h = startY; h < startY + cornerSize; h++)
            {
                // Distance is measured to the pixel's integer corner. The 1.5 band around either
                // radius is tested first and wins over the plain inside and outside cases, and a
                // radius of 0 switches its circle's tests off.
                float distCurrPixToCenter = Vector2.Distance(center, new Vector2(w, h));
                
                #region FillCorner_detail1
                // 프레임 경계면에 있는 경우.
                if ((roundSizeInner > 0 && Mathf.Abs(distCurrPixToCenter - roundSizeInner) < 1.5f) || (roundSizeOuter > 0 && Mathf.Abs(distCurrPixToCenter - roundSizeOuter) < 1.5f))
                {
                    Color color = CalculateColorForPixel(w, h, center, roundSizeInner, roundSizeOuter);
                    tex.SetPixel(w, h, color);
                }
                #endregion

                #region FillCorner_detail2
                // 바깥 원 밖에 있음 - (투명한 테두리 색) 
                else if (roundSizeOuter > 0 && distCurrPixToCenter > roundSizeOuter)
                {
                    tex.SetPixel(w, h, GetTransParentColor(m_adjustedBorderColor));
                }
                #endregion

                #region FillCorner_detail3
                // 안쪽 원 안에 있음 - (배경색)
                else if (roundSizeInner > 0 && distCurrPixToCenter < roundSizeInner)
                {
                    tex.SetPixel(w, h, m_adjustedBgColor);
                }
                #endregion

                #region FillCorner_detail4
                // 원과 원 사이 테두리 영역 - (테두리 색)
                else
                {
                    tex.SetPixel(w, h, m_adjustedBorderColor);
                }
                #endregion
            }
        }
    }

    /// <summary>
    /// Columns and rows within diff = cornerSize - roundSizeOuter of cornerStart are solid border
    /// colour, and the rest is a border-coloured quarter disc around centerOuter. Example:
    /// cornerSize 61 and radius 60 at bottom-left give diff 1, so column and row 60 are solid and
    /// [0,60) x [0,60) is rounded about (60,60).
    /// </summary>
    private void FillOuterCorner(ref Texture2D tex, int cornerSize, int roundSizeOuter, int startX, int startY, Vector2 centerOuter, Vector2 cornerStart)
    {
        for (int w = startX; w < startX + cornerSize; w++)
        {
            for (int h = startY; h < startY + cornerSize; h++)
            {
                float diff = (float)(cornerSize - roundSizeOuter);
                if (Mathf.Abs(cornerStart.x - w) <= diff || Mathf.Abs(cornerStart.y - h) <= diff)
                {
                    tex.SetPixel(w, h, m_adjustedBorderColor);
                    continue;
                }

                float distCurrPixToCenter = Vector2.Distance(centerOuter, new Vector2(w, h));

                if (roundSizeOuter > 0 && Mathf.Abs(distCurrPixToCenter - roundSizeOuter) < 1.5f)
                {
                    // An inner radius of 0 means no sample counts as background, so edge pixels
                    // mix only the border colour and transparent border.
                    Color color = CalculateColorForPixel(w, h, centerOuter, 0, roundSizeOuter);
                    tex.SetPixel(w, h, color);
                }
                else if (roundSizeOuter > 0 && distCurrPixToCenter > roundSizeOuter)
                {
                    tex.SetPixel(w, h, GetTransParentColor(m_adjustedBorderColor));
                }
                else
                {
                    tex.SetPixel(w, h, m_adjustedBorderColor);
                }
            }
        }
    }

    /// <summary>
    /// Samples a 3x3 grid at offsets 1/6, 1/2 and 5/6 inside the pixel square. Each sample is
    /// classed as inside the inner circle, beyond the outer circle, or between them, and the counts
    /// become weights out of 9.
    /// </summary>
    Color CalculateColorForPixel(int x, int y, Vector2 center, int roundSizeInner, int roundSizeOuter)
    {
        int outerP = 0;
        int borderP = 0;
        int innerP = 0;

        int sArr = 3;
        float increaseStepP = 1.0f / sArr;
        for (int i = 0; i < sArr; i++)
        {
            for (int j = 0; j < sArr; j++)
            {
                Vector2 pos = new Vector2(x + increaseStepP * (i + 0.5f), y + increaseStepP * (j + 0.5f));
                float dist = Vector2.Distance(center, pos);

                if (roundSizeInner >= 0 && dist < roundSizeInner)
                {
                    innerP++; // inner
                }
                else if (roundSizeOuter >= 0 && dist > roundSizeOuter)
                {
                    outerP++; // outer
                }
                else
                {
                    borderP++; // border
                }
            }
        }

        int totalP = sArr * sArr;
        int bothInnerP = innerP + borderP;
        Color result = Color.black;

        // 1. Border Outer Area.
        if (bothInnerP > 0)
        {
            // Each channel is the root of the weighted mean of squared values, and alpha is one
            // minus the root of the weighted mean of squared (1 - a). Example: 3 opaque-white
            // border samples and 6 outside samples give RGB 1 and alpha 1 - sqrt(6/9) ≈ 0.18.
            Color tranparentBorderColor = GetTransParentColor(m_adjustedBorderColor);
            float innerR = (float)(innerP) / (float)(totalP); // bgColor
            float borderR = (float)(borderP) / (float)(totalP); // borderColor
            float outerR = (float)(outerP) / (float)(totalP); // transparentBorderColor

            float r = Mathf.Pow(m_adjustedBgColor.r, 2) * innerR + Mathf.Pow(m_adjustedBorderColor.r, 2) * borderR + Mathf.Pow(tranparentBorderColor.r, 2) * outerR;
            float g = Mathf.Pow(m_adjustedBgColor.g, 2) * innerR + Mathf.Pow(m_adjustedBorderColor.g, 2) * borderR + Mathf.Pow(tranparentBorderColor.g, 2) * outerR;
            float b = Mathf.Pow(m_adjustedBgColor.b, 2) * innerR + Mathf.Pow(m_adjustedBorderColor.b, 2) * borderR + Mathf.Pow(tranparentBorderColor.b, 2) * outerR;
            float invAlpha = Mathf.Pow(1.0f - m_adjustedBgColor.a, 2) * innerR
                        + Mathf.Pow(1.0f - m_adjustedBorderColor.a, 2) * borderR
                        + Mathf.Pow(1.0f - tranparentBorderColor.a, 2) * outerR;

            result = new Color(Mathf.Pow(r, 0.5f), Mathf.Pow(g, 0.5f), Mathf.Pow(b, 0.5f), 1.0f - Mathf.Pow(invAlpha, 0.5f));
        }
        else
        {
            // All nine samples are outside the outer circle. The pixel is transparent, taking the
            // border's RGB if its centre is at or beyond the outer radius and the background's RGB
            // otherwise.
            float distCurrPixToCenter = Vector2.Distance(center, new Vector2(x + 0.5f, y + 0.5f));
            if (roundSizeOuter >= 0 && distCurrPixToCenter >= roundSizeOuter)
            {
                result = GetTransParentColor(m_adjustedBorderColor);
            }
            else
            {
                result = GetTransParentColor(m_adjustedBgColor);
            }
        }

        return result;
    }

    Color GetTransParentColor(Color srcColor)
    {
        Color transParentColor = srcColor;
        transParentColor.a = 0;
        return transParentColor;
    }
}
