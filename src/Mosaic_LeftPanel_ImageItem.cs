/*
 * Marks one recent-image tile as selected by showing its highlight object and making its label
 * bold, or reverses both.
 */
using UnityEngine;

public class Mosaic_LeftPanel_ImageItem : MonoBehaviour
{
    public UILabel m_UILabel_label;
    public GameObject m_GameObject_Highlight;

    public Mosaic_LeftPanel_ImageItem()
    {
    }

    public void SetHighlight(bool enable)
    {
        m_GameObject_Highlight.SetActive(enable);

        if (enable)
            m_UILabel_label.fontStyle = FontStyle.Bold;
        else
            m_UILabel_label.fontStyle = FontStyle.Normal;
    }
}
