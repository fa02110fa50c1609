using UnityEngine;

/// <summary>
/// Name tag of one collaborator in the chat window's builder list: a colour swatch ("Color") and
/// the name ("Name"), sized to fit the name.
/// </summary>
public class Builder : MonoBehaviour
{
    public Color BuilderColor {
        set {
            this.transform.Find("Color").GetComponent<UIWidget>().color = value;
        }
    }

    public string BuilderName {
        set {
            this.transform.Find("Name").GetComponent<UILabel>().text = value;
        }
    }

    public static Builder Instantiate(){
        GameObject go = Instantiate(Resources.Load("UI Elements/Builder")) as GameObject;
        Builder m_Builder = go.GetComponent<Builder>();

        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        return m_Builder;
    }

    /// <summary>
    /// Widens the tag to the swatch plus the printed name, with 4 units of space after each.
    /// </summary>
    public void updateSize()
    {
        UIWidget colorWidget = this.transform.Find("Color").GetComponent<UIWidget>();
        UILabel nameLabel = this.transform.Find("Name").GetComponent<UILabel>();

        nameLabel.ProcessText();
        UIWidget widget = this.GetComponent<UIWidget>();
        widget.width = colorWidget.width + 4 + Mathf.CeilToInt(nameLabel.printedSize.x) + 4;
        widget.height = Mathf.Max(colorWidget.height, nameLabel.height);
    }
}
