/*
 * Shows the selected mosaic image in a scroll view at a size based on 390. Images with an aspect
 * of 2:1 or more in either direction are scaled so that their shorter side is 390 and can be
 * scrolled along their long axis. Other images fit inside 390 and do not scroll. Start records the
 * panel's clip offset and position, and each UpdateTexture restores them so that every image
 * starts from the same view.
 */
using UnityEngine;

public class Mosaic_Preview : MonoBehaviour
{
    public static Mosaic_Preview Current = null;
    public UITexture m_mainTexture;
    public SBTabControl m_tabControl;
    public UIWidget m_scrollViewWidget;
    public UIScrollView m_scrollView;
    public UIPanel m_scrollViewPanel;
    public Mosaic_CropRect mosaic_CropRect;

    public const int DefaultTextureSize = 390;
    private Vector2 defaultOffsetInt;
    private Vector3 defaultPanelPosition;

    public Mosaic_Preview()
    {
    }

    /// <summary>
    /// Both branches keep the aspect ratio and differ only in which side is scaled to 390.
    /// </summary>
    public static Vector2Int GetAdjutedTetureSize(Texture cachedTexture)
    {
        float ratio = (1.0f) * cachedTexture.width / cachedTexture.height;
        int width, height;

        if (ratio >= 2f || ratio <= 0.5f)
        {
            float baseSide = Mathf.Min(cachedTexture.width, cachedTexture.height);
            width = (int)((float)cachedTexture.width / baseSide * DefaultTextureSize);
            height = (int)((float)cachedTexture.height / baseSide * DefaultTextureSize);
        }
        else
        {
            float baseSide = Mathf.Max(cachedTexture.width, cachedTexture.height);
            width = (int)((float)cachedTexture.width / baseSide * DefaultTextureSize);
            height = (int)((float)cachedTexture.height / baseSide * DefaultTextureSize);
        }

        return new Vector2Int(width, height);
    }

    public void UpdateTexture(Texture cachedTexture, bool isOriginalMode = true)
    {
        if (!isOriginalMode)
        {
            // Non-original mode hides the crop rectangle; nothing in this method shows it again.
            mosaic_CropRect.gameObject.SetActive(false);
        }

        m_scrollView.ResetPosition();
        m_mainTexture.mainTexture = cachedTexture;
        // A null texture clears the preview and returns before any sizing.
        if (cachedTexture == null)
            return;
        
        Vector2Int sizeAdjusted = GetAdjutedTetureSize(cachedTexture);
        float ratio = (1.0f) * cachedTexture.width / cachedTexture.height;
        if (ratio >= 2f || ratio <= 0.5f)
        {
            // Scrolling is allowed only along the long axis.
            if (ratio > 1f)
            {
                m_scrollView.movement = UIScrollView.Movement.Horizontal;
            }
            else
            {
                m_scrollView.movement = UIScrollView.Movement.Vertical;
            }
            m_scrollView.verticalScrollBar.gameObject.SetActive(true);
            m_scrollView.horizontalScrollBar.gameObject.SetActive(true);
        }
        else
        {
            // Custom movement with a zero vector turns off scrolling for images that fit.
            m_scrollView.movement = UIScrollView.Movement.Custom;
            m_scrollView.customMovement = Vector2.zero;
            m_scrollView.verticalScrollBar.gameObject.SetActive(false);
            m_scrollView.horizontalScrollBar.gameObject.SetActive(false);
        }

        m_mainTexture.width = sizeAdjusted.x;
        m_mainTexture.height = sizeAdjusted.y;

        m_scrollView.ResetPosition();

        // Uses values captured in Start, so calls made before Start reset the view to zero.
        m_scrollViewPanel.clipOffset = defaultOffsetInt;
        m_scrollViewPanel.transform.localPosition = defaultPanelPosition;
    }

    // Use this for initialization
    void Start()
    {
        defaultOffsetInt = m_scrollViewPanel.clipOffset;
        defaultPanelPosition = m_scrollViewPanel.transform.localPosition;
    }

    void Awake()
    {
        Current = this;
    }
}
