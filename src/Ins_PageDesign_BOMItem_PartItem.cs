using UnityEngine;

/// <summary>
/// The BOMItem part item, 6x 3001 for example. it can be treated as 'sub item' of BOMItem.
/// the part item is used to show each part of BomList.
/// A LDrawPart instance indicates the corresponding part.
/// It contains two main components.
/// First text indicate number.
/// Second textur indictes the part model.
///
/// </summary>
public class Ins_PageDesign_BOMItem_PartItem : MonoBehaviour {
    public UILabel m_count;
    public UITexture m_texture;

    public UISprite m_Material;

    #region parameter about dirty data which need to update

    private bool m_isNeedUpdateCount;
    private bool m_isNeedUpdateTexture;

    #endregion

    private Ins_BOMItemData.IdStyleT m_IdStyle;
    private bool m_isForRendering;
    private int m_countValue;
    private LDrawPart m_part;
    private int m_componentScale = 1;

    #region Properties

    /// <summary>
    /// Sets both the count and texture dirty flags; UpdateAll clears only the count flag, and
    /// texture redraws are driven by that flag elsewhere.
    /// </summary>
    public bool IsNeedUpdateAll {
        set {
            m_isNeedUpdateCount = value;
            m_isNeedUpdateTexture = value;
        }
    }

    /// <summary>
    /// Gets or sets the bom id icon style.
    /// id icon of every bom item should follow the style in setting.
    /// </summary>
    /// <value>The id style.</value>
    public Ins_BOMItemData.IdStyleT IdStyle {
        get { return m_IdStyle; }
        set {
            // An equal style returns early so the count label is not rebuilt for nothing.
            if (m_IdStyle == value)
                return;

            m_IdStyle = value;
            m_isNeedUpdateCount = true;
        }
    }

    public bool IsForRendering {
        get { return m_isForRendering; }
        set { m_isForRendering = value; }
    }

    public int TextureWidth { get; set; }
    public int TextureHeight { get; set; }

    public int Count {
        set {
            // Setting the same count leaves the flag alone, so repeated assignments cost nothing.
            if (m_countValue == value)
                return;
            m_countValue = value;
            m_isNeedUpdateCount = true;
        }
    }

    public LDrawPart Part {
        get {
            return m_part;
        }
        set {
            // Assigning always marks the texture dirty, even for the same part or null.
            m_part = value;
            m_isNeedUpdateTexture = true;
        }
    }

    public Ins_BOMItemData BomData { get; set; }

    #endregion

    private string m_fontFamily = "Arial";
    private FontStyle m_fontStyle = FontStyle.Bold;
    private int m_fontSize = 14;
    private Color m_fontcolor = Color.black;

    public void SetComponentScale(int newScale) {
        // Only stores the scale; nothing is redrawn until UpdateLayout runs.
        if(newScale == m_componentScale)
            return;
        m_componentScale = newScale;
    }

    public void UpdateLayout() {
        UIWidget widget = GetComponent<UIWidget>();
        
        // Centres the texture inside the widget. NGUI y grows upward, so the offset starts at
        // -height (the bottom edge). With a 100x80 widget and a 60x40 texture this gives x = 20, y
        // = -60.
        m_texture.SetRect((widget.width - TextureWidth) / 2, -widget.height + (widget.height - TextureHeight) / 2, TextureWidth, TextureHeight);

        UpdateFontStyle();
    }

    public void SetFontStyle(string fontFamily, FontStyle fontStyle, int fontSize, Color fontcolor) {
        m_fontFamily = fontFamily;
        m_fontStyle = fontStyle;
        m_fontSize = fontSize;
        m_fontcolor = fontcolor;
    }

    private void UpdateFontStyle() {
        // Point size in pixels, times the scale, times two. For example, 14 pt at scale 1 becomes
        // twice the converted value.
        int fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(m_fontSize) * m_componentScale * 2;
        UIWidget widget = GetComponent<UIWidget>();

        // specific the size of count label.
        // a wider label width is used so the count and the catalogue id both fit.
        m_count.SetRect(4 * m_componentScale, -widget.height + 4 * m_componentScale - fontSize, fontSize * 6, fontSize);

        // The font is reloaded only when the family, style or pixel size differ, which avoids an
        // expensive swap on every layout.
        if ((!m_count.ambigiousFont.name.Equals(m_fontFamily)) ||
            m_count.fontStyle != m_fontStyle ||
            m_count.fontSize != fontSize) {
            Ins_FontManager.Instance.ChangeFontForLabel(m_count, m_fontFamily, m_fontStyle, fontSize);
        }
        m_count.color = m_fontcolor;

        // Runs after the label is resized, so the text is refreshed with the new font.
        UpdateAll();
    }

    public void UpdateAll(bool forRendering = false) {
        // Returns before any work if the label is not wired up, so the dirty flags stay set.
        if(m_count == null)
            return;
        if (m_isNeedUpdateCount) {
            string bomCountString = m_countValue.ToString()+"x";
            m_count.text = bomCountString;

            // Only ItemNo_ColorCode-style items get a second line with the model name and colour id.
            // m_part is dereferenced here, so a count change needs Part set first.
            if(IdStyle != Ins_BOMItemData.IdStyleT.DoNotShow && m_part.Model.IsBLItem && IdStyle == Ins_BOMItemData.IdStyleT.ItemNo_ColorCode)
                bomCountString = m_countValue.ToString() + "x" + "\r\n" + m_part.Model.ModelName + ", " + m_part.LDrawColor.BLColorID;

            m_count.text = bomCountString ;

            m_isNeedUpdateCount = false;
        }

        // update m_material
        if(this.Part != null && BomData != null)
            Ins_PageDesign_StepItem_PartItem.updateMaterial(m_Material, this.Part, Ins_PageDesign_BOMItem.BOMItemScaleBase * BomData.ItemScale, m_componentScale);
    }
}
