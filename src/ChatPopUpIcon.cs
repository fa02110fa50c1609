/*
 * Floating chat icon that opens or re-shows the chat window when clicked, switches to the
 * "chat-new" sprite when a message arrives while it is visible, and destroys itself when the
 * collaboration closes. Start publishes the instance in the static current field, caches the
 * sprite, subscribes to events and positions the icon, and OnDestroy reverses this.
 * getChildComponents must run before initEventHandler, because the click handler is attached to
 * iconSprite.
 */
using UnityEngine;

public class ChatPopUpIcon : MonoBehaviour
{
    public static ChatPopUpIcon current = null;
    
    private UISprite iconSprite;
    private bool isHided = false;

    public static ChatPopUpIcon Instantiate()
    {
        GameObject go = Instantiate(Resources.Load("UI Elements/ChatIcon")) as GameObject;
        ChatPopUpIcon m_ChatPopUpIcon = go.GetComponent<ChatPopUpIcon>();
        
        go.transform.localScale = Vector3.one;
        
        return m_ChatPopUpIcon;
    }

    void OnClick(GameObject obj)
    {
        // The icon hides while the window is open, and the window's close button brings it back
        // through setHide(false).
        this.gameObject.SetActive(false);
        if (ChatWindow.current == null)
        {
            ChatWindow.Instantiate();
        }
        else
        {
            ChatWindow.current.gameObject.SetActive(true);
        }
        
        // A freshly instantiated window sets ChatWindow.current only in its own Start, so this
        // check usually skips it. That window then focuses its input itself.
        if (ChatWindow.current != null)
        {
            ChatWindow.current.setFocus();
        }
    }
    
    private void handleCloseCollaboration()
    {
        Destroy(this.gameObject);
    }
    
    private void handleReceiveChatMsg(Collaboration_Chat msg)
    {
        // A hidden icon keeps its sprite, and setHide(false) resets it to "chat-default" in any
        // case.
        if (!isHided)
        {
            iconSprite.spriteName = "chat-new";
        }
    }

    public void setHide(bool isHide)
    {        
        isHided = isHide;
        
        if (isHided)
        {
            this.gameObject.SetActive(false);
        }
        else
        {            
            this.gameObject.SetActive(true);
            iconSprite.spriteName = "chat-default";
        }
    }
    
    private void getChildComponents()
    {
        iconSprite = this.transform.Find("Panel").Find("Sprite").GetComponent<UISprite>();
    }

    private void initEventHandler()
    {
        //registration of event for user interaction.
        iconSprite.GetComponent<UIEventListener>().onClick += OnClick;
        CollaborationManager.current.onClosed += handleCloseCollaboration;
        CollaborationManager.current.onReceiveChatMsg += handleReceiveChatMsg;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += resetPosition;
    }
    
    void resetPosition()
    {
        UIWidget widget = this.gameObject.GetComponent<UIWidget>();
        widget.SetAnchor(UIRoot.list[0].transform);        
        // The icon is anchored to the root's right edge, 10 units to the left of the right panel,
        // and is 32 units wide. With a RightWidth of 200, the right anchor is -210 and the left
        // anchor is -242.
        widget.rightAnchor.Set(1.0f, -(Preferences.Instance.LayoutInfo.RightWidth + 10));
        widget.leftAnchor.Set(1.0f, widget.rightAnchor.absolute - 32);
        
        // In the editor the icon occupies a 30-unit band from 100 to 130 below the top edge. In a
        // build the band runs from 130 to 160.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            widget.topAnchor.Set(1.0f, -100);
            widget.bottomAnchor.Set(1.0f, -130);
        }
        else
        {
            widget.topAnchor.Set(1.0f, -130);
            widget.bottomAnchor.Set(1.0f, -160);
        }
        widget.ResetAndUpdateAnchors();
    }

    // Use this for initialization
    void Start()
    {
        // Setting current makes the icon reachable from ChatWindow's close handler.
        current = this;
        
        getChildComponents();
        initEventHandler();
        resetPosition();
    }
    
    void OnDestroy()
    {
        current = null;
        // The handlers are removed so that the destroyed component is not called back by the
        // collaboration or layout events.
        CollaborationManager.current.onClosed -= handleCloseCollaboration;
        CollaborationManager.current.onReceiveChatMsg -= handleReceiveChatMsg;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= resetPosition;
    }
}
