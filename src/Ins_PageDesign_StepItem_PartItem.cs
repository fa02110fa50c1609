/*
 * Shows one parts-list cell: a part image, a count label that reads as the number followed by "x",
 * and a badge sprite for parts whose color category is 2 or 4. The owning list sets
 * TextureWidth/TextureHeight, the component scale, the font style, the count, the part and the
 * step data, then calls UpdateAll. UpdateLayout and UpdateFontStyle place the image and the label
 * inside the cell's UIWidget. Count and IsNeedUpdateAll share one dirty flag, so the label text is
 * rewritten only when the count changed or a rewrite is forced.
 */
using System;
using UnityEngine;

public class Ins_PageDesign_StepItem_PartItem : MonoBehaviour
{
    public UILabel m_count;

    public UITexture m_texture;

    public UISprite m_Material;

    private bool m_isNeedUpdateCount;

    private bool m_isForRendering;

    /// <summary>
    /// Pixel multiplier applied to the label size, insets, font offset and badge size; it changes
    /// only through SetComponentScale.
    /// </summary>
    private int m_componentScale = 1;

    /// <summary>
    /// Label font settings read by UpdateFontStyle; these defaults hold until SetFontStyle is
    /// called.
    /// </summary>
    private string m_fontFamily = "Arial";

    private FontStyle m_fontStyle = FontStyle.Bold;

    private int m_fontSize = 14;

    private Color m_fontcolor = Color.black;

    private int m_countValue;

    private LDrawPart m_part;

    /// <summary>
    /// Shared base multiplier; UpdateAll and the parts list both multiply it by the step's
    /// PartsListPartScale, so the badge and the cell texture use the same part scale.
    /// </summary>
    public static float PartItemScaleBase = 2f;

    public bool IsNeedUpdateAll
    {
        set
        {
            m_isNeedUpdateCount = value;
        }
    }

    public bool IsForRendering
    {
        get
        {
            return m_isForRendering;
        }
        set
        {
            m_isForRendering = value;
        }
    }

    public int TextureWidth
    {
        get;
        set;
    }

    public int TextureHeight
    {
        get;
        set;
    }

    public int Count
    {
        set
        {
            // An equal value leaves the flag alone, so assigning the same count again does not
            // force a label rewrite.
            if (m_countValue != value)
            {
                m_countValue = value;
                m_isNeedUpdateCount = true;
            }
        }
    }

    public Ins_StepItemData StepItemData
    {
        get;
        set;
    }

    public LDrawPart Part
    {
        get
        {
            return m_part;
        }
        set
        {
            m_part = value;
        }
    }

    public void SetComponentScale(int newScale)
    {
        // Only a changed scale triggers UpdateLayout.
        if (newScale != m_componentScale)
        {
            m_componentScale = newScale;
            UpdateLayout();
        }
    }

    public void UpdateLayout()
    {
        UIWidget widget = GetComponent<UIWidget>();
        // Centres the texture in a widget whose area runs from y=0 down to -height; e.g. widget
        // 100x80 and texture 60x40 give x=(100-60)/2=20 and y=-80+(80-40)/2=-60. Integer division
        // drops odd half pixels.
        m_texture.SetRect((widget.width - TextureWidth) / 2, -widget.height + (widget.height - TextureHeight) / 2, TextureWidth, TextureHeight);
        UpdateFontStyle();
    }

    public void SetFontStyle(string fontFamily, FontStyle fontStyle, int fontSize, Color fontcolor)
    {
        // Only stores the values; they take effect on the next UpdateFontStyle.
        m_fontFamily = fontFamily;
        m_fontStyle = fontStyle;
        m_fontSize = fontSize;
        m_fontcolor = fontcolor;
    }

    public void UpdateFontStyle()
    {
        // Without step data the label is left unchanged.
        if (StepItemData != null)
        {
            int fontSizePx = Ins_FontManager.ConvertFontSizePointsToPixels(m_fontSize) * m_componentScale;
            // The font is swapped only when its name, style or scaled pixel size differs from the
            // label's current ones.
            if (!m_count.ambigiousFont.name.Equals(m_fontFamily) || m_count.fontStyle != m_fontStyle || m_count.fontSize != fontSizePx)
            {
                Ins_FontManager.Instance.ChangeFontForLabel(m_count, m_fontFamily, m_fontStyle, fontSizePx);
            }
            // Makes sure the label ends at the scaled size whether or not the font was swapped.
            if (m_count.fontSize != fontSizePx)
            {
                m_count.fontSize = fontSizePx;
            }
            m_count.color = m_fontcolor;
            UIWidget widget = GetComponent<UIWidget>();
            float inset = 4 * m_componentScale;
            Vector2 fontOffset = (Ins_StyleHelper.LengthUnit.ConvertUnits(StepItemData.PartsListFontOffsetInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels)) * (float)m_componentScale;
            // Places the label just under the cell: with scale 1, widget height 80, a 12 px font
            // and zero offset, y=-80+4-12=-88, so the label spans -88 to -76 and overlaps the
            // cell's bottom by 4 px. Its width leaves the inset on both sides.
            m_count.SetRect(inset + fontOffset.x, -widget.height + 4 * m_componentScale - (fontSizePx + fontOffset.y), widget.width - 2f * inset, fontSizePx);
        }
    }

    /// <summary>
    /// Expects StepItemData and Part to be set, since both are read without a null check; a missing
    /// count label skips all work.
    /// </summary>
    public void UpdateAll(bool forRendering = false)
    {
        if (!(m_count == null))
        {
            if (m_isNeedUpdateCount)
            {
                m_count.text = m_countValue + "x";
                m_isNeedUpdateCount = false;
            }
            updateMaterial(m_Material, m_part, PartItemScaleBase * StepItemData.PartsListPartScale, m_componentScale);
        }
    }

    /// <summary>
    /// Shows the badge only for color categories 2 and 4, choosing the sprite by component scale;
    /// scales other than 1, 2, 4 and 8 keep the previous sprite name. The side length is
    /// 32*componentScale*partScale/2, truncated, e.g. scale 2 with partScale 2 gives 64.
    /// </summary>
    public static void updateMaterial(UISprite materialSprite, LDrawPart part, float partScale, int componentScale)
    {
        if (part.LDrawColor.CategoryIndex == 2 || part.LDrawColor.CategoryIndex == 4)
        {
            materialSprite.gameObject.SetActive(true);
            // The position comes from TextureSizeManager, using the same part scale and component
            // scale as the cell texture.
            materialSprite.transform.localPosition = TextureSizeManager.GetNonEmptyRightTopPosition(part, partScale, componentScale);
            if (part.LDrawColor.CategoryIndex == 2)
            {
                if (componentScale == 1)
                {
                    materialSprite.spriteName = "chrome";
                }
                else if (componentScale == 2)
                {
                    materialSprite.spriteName = "chrome@2x";
                }
                else if (componentScale == 4)
                {
                    materialSprite.spriteName = "chrome@4x";
                }
                else if (componentScale == 8)
                {
                    materialSprite.spriteName = "chrome@8x";
                }
            }
            else if (componentScale == 1)
            {
                materialSprite.spriteName = "metallic";
            }
            else if (componentScale == 2)
            {
                materialSprite.spriteName = "metallic@2x";
            }
            else if (componentScale == 4)
            {
                materialSprite.spriteName = "metallic@4x";
            }
            else if (componentScale == 8)
            {
                materialSprite.spriteName = "metallic@8x";
            }
            materialSprite.width = (int)(32 * componentScale * partScale / 2f);
            materialSprite.height = (int)(32 * componentScale * partScale / 2f);
        }
        else
        {
            // Every other category hides the badge.
            materialSprite.gameObject.SetActive(false);
        }
    }
}
