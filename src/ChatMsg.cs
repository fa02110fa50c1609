/*
 * Wraps one chat entry prefab: the Header and Msg setters write into the two child labels.
 * updateSize fits the message label to its text and sizes the widget to the given width and to the
 * combined label heights.
 */
using UnityEngine;

public class ChatMsg : MonoBehaviour
{
    public string Header {
        set {
            this.transform.Find("Header").GetComponent<UILabel>().text = value;
        }
    }
    
    public string Msg {
        set {
            this.transform.Find("Msg").GetComponent<UILabel>().text = value;
        }
    }

    public static ChatMsg Instantiate(){
        GameObject go = Instantiate(Resources.Load("UI Elements/ChatMsg")) as GameObject;
        ChatMsg m_ChatMsg = go.GetComponent<ChatMsg>();

        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        
        return m_ChatMsg;
    }

    public void updateSize(int width)
    {
        UILabel headLabel = this.transform.Find("Header").GetComponent<UILabel>();
        UILabel msgLabel = this.transform.Find("Msg").GetComponent<UILabel>();
        
        headLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
        
        // The loop makes up to 100 attempts. While the rendered font size differs from the
        // default, which means the label is shrinking text to fit, the bottom anchor moves 10
        // units lower and the text is reprocessed. After three steps, for example, the bottom
        // anchor sits at -30.
        for (int i = 0; i < 100; i++)
        {
            if (msgLabel.finalFontSize == msgLabel.defaultFontSize)
            {
                break;
            }
            
            msgLabel.bottomAnchor.absolute -= 10;
            msgLabel.overflowMethod = UILabel.Overflow.ResizeHeight;            
            msgLabel.ProcessText();
        }
        
        UIWidget widget = this.GetComponent<UIWidget>();
        // The widget takes the heights measured with the lowered anchor. The anchor is then reset
        // to 0 and ClampContent is restored, so the label fits inside the newly sized widget.
        widget.height = headLabel.height + msgLabel.height;
        widget.width = width;
        
        msgLabel.bottomAnchor.absolute = 0;
        msgLabel.overflowMethod = UILabel.Overflow.ClampContent;
        msgLabel.ProcessText();
    }
}
