/*
 * Drives the crop rectangle shown over a mosaic source image. The rectangle is stored in
 * MosaicConfig.CropRect as (x, y, width, height) in the widget's local space.
 * UpdatePositionAndSize copies the config onto the widget and its eight resize handles, and
 * ExtractPositionAndSize copies the widget back into the config. Ending a drag on the widget or on
 * any handle raises onChanged, so listeners can read the new rectangle.
 */
using UnityEngine;

public class Mosaic_CropRect : MonoBehaviour
{
    public delegate void VoidDelegate();
    /// <summary>
    /// Raised after every drag end; it carries no data, so listeners must call
    /// ExtractPositionAndSize to get the rectangle.
    /// </summary>
    public VoidDelegate onChanged;
    public UIEventListener m_EventListener_ScaleLT;
    public UIEventListener m_EventListener_ScaleRT;
    public UIEventListener m_EventListener_ScaleLB;
    public UIEventListener m_EventListener_ScaleRB;
    public UIEventListener m_EventListener_ScaleL;
    public UIEventListener m_EventListener_ScaleR;
    public UIEventListener m_EventListener_ScaleT;
    public UIEventListener m_EventListener_ScaleB;
    public UIWidget m_widget;

    /// <summary>
    /// Set in Awake; it holds the most recently awakened instance.
    /// </summary>
    public static Mosaic_CropRect Current = null;

    public Mosaic_CropRect()
    {
    }

    public void NotifyChanged()
    {
        if (onChanged != null)
            onChanged();
    }

    /// <summary>
    /// Invoked by name as a UI drag-end message when the whole rectangle has been moved.
    /// </summary>
    void OnDragEnd()
    {
        NotifyChanged();
    }

    /// <summary>
    /// Before the widget is stored, a fixed ratio is enforced using the ratio still held in the old
    /// config.
    /// </summary>
    public void ExtractPositionAndSize(MosaicConfig config)
    {
        if (!config.IsCustomRatio)
        {
            // Example: an old CropRect of width 200 and height 100 with the widget now 300 wide
            // gives a height of 300 / 200 * 100 = 150.
            m_widget.height = Mathf.RoundToInt( m_widget.width / config.CropRect[2] * config.CropRect[3] );
        }
        config.CropRect = new Vector4(m_widget.transform.localPosition.x, m_widget.transform.localPosition.y, m_widget.width, m_widget.height);
    }

    public void UpdatePositionAndSize(MosaicConfig config)
    {
        m_widget.transform.localPosition = new Vector3(config.CropRect[0], config.CropRect[1], 0);
        // Casting truncates fractional sizes, so 150.7 becomes 150.
        m_widget.width = (int)config.CropRect[2];
        m_widget.height = (int)config.CropRect[3];

        // With a fixed ratio, all eight handles keep the aspect while resizing; with a custom
        // ratio they resize freely.
        if (config.IsCustomRatio)
        {
            m_EventListener_ScaleLT.GetComponent<UIDragResize>().maintainRatio = false;
            m_EventListener_ScaleRT.GetComponent<UIDragResize>().maintainRatio = false;
            m_EventListener_ScaleLB.GetComponent<UIDragResize>().maintainRatio = false;
            m_EventListener_ScaleRB.GetComponent<UIDragResize>().maintainRatio = false;
            m_EventListener_ScaleL.GetComponent<UIDragResize>().maintainRatio = false;
            m_EventListener_ScaleR.GetComponent<UIDragResize>().maintainRatio = false;
            m_EventListener_ScaleT.GetComponent<UIDragResize>().maintainRatio = false;
            m_EventListener_ScaleB.GetComponent<UIDragResize>().maintainRatio = false;
        }
        else
        {
            m_EventListener_ScaleLT.GetComponent<UIDragResize>().maintainRatio = true;
            m_EventListener_ScaleRT.GetComponent<UIDragResize>().maintainRatio = true;
            m_EventListener_ScaleLB.GetComponent<UIDragResize>().maintainRatio = true;
            m_EventListener_ScaleRB.GetComponent<UIDragResize>().maintainRatio = true;
            m_EventListener_ScaleL.GetComponent<UIDragResize>().maintainRatio = true;
            m_EventListener_ScaleR.GetComponent<UIDragResize>().maintainRatio = true;
            m_EventListener_ScaleT.GetComponent<UIDragResize>().maintainRatio = true;
            m_EventListener_ScaleB.GetComponent<UIDragResize>().maintainRatio = true;
        }
    }

    /// <summary>
    /// Shared by all eight handles; the sender is not inspected.
    /// </summary>
    void HandleDragEndSacle(GameObject obj)
    {
        NotifyChanged();
    }

    void Start()
    {
        m_EventListener_ScaleLT.onDragEnd += HandleDragEndSacle;
        m_EventListener_ScaleRT.onDragEnd += HandleDragEndSacle;
        m_EventListener_ScaleLB.onDragEnd += HandleDragEndSacle;
        m_EventListener_ScaleRB.onDragEnd += HandleDragEndSacle;

        m_EventListener_ScaleL.onDragEnd += HandleDragEndSacle;
        m_EventListener_ScaleR.onDragEnd += HandleDragEndSacle;
        m_EventListener_ScaleT.onDragEnd += HandleDragEndSacle;
        m_EventListener_ScaleB.onDragEnd += HandleDragEndSacle;
    }

    void Awake()
    {
        Current = this;
    }
}
