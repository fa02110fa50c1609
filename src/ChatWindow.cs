/*
 * Chat panel for a collaboration session. It lists the connected builders in a horizontal scroll
 * list, shows messages as ChatMsg entries in a vertical flow, and sends text from the input field
 * through CollaborationManager. Start caches the child components, registers handlers, publishes
 * current, builds the builder list, positions and focuses the window, then replays chatMsgList so
 * that earlier messages appear. The close button only deactivates the window and re-shows the chat
 * icon; the object is destroyed only when the collaboration closes. OnDestroy removes every
 * manager and layout handler that initEventHandler added.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChatWindow : MonoBehaviour
{
    public static ChatWindow current = null;
    
    private Transform titleTrs;
    private Transform builderListTrs;
    private UIScrollView builderListScrollView;
    private UIFlow builderListFlowLayout;
    
    private UIScrollView chatAreaScrollView;
    private UIInput chatInputField;
    private UIFlow chatAreaFlowLayout;
    
    private List<BoxCollider> childColliderList = new List<BoxCollider>();
    
    public SBButton m_Button_Send;

    public static ChatWindow Instantiate()
    {
        GameObject go = Instantiate(Resources.Load("UI Elements/ChatWindow")) as GameObject;
        ChatWindow m_ChatWindow = go.GetComponent<ChatWindow>();

        go.transform.localScale = Vector3.one;

        // Dragging by the title bar is kept inside the root panel, with the window's own widget
        // used as the bounds being moved.
        UIDragObject dragComponent = go.transform.Find("Panel").transform.Find("Title").GetComponent<UIDragObject>();
        dragComponent.restrictWithinPanel = true;        
        dragComponent.contentRect = go.GetComponent<UIWidget>();
        dragComponent.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        
        return m_ChatWindow;
    }

    private void handleChangesOfBuilders()
    {
        //Remove All Builders Info
        List<Transform> builderChildren = builderListFlowLayout.GetChildList();
        // The list is rebuilt from scratch on every join or leave. DestroyImmediate removes the
        // old entries before Reposition lays out the new ones.
        foreach (Transform child in builderChildren)
        {
            builderListFlowLayout.RemoveChild(child);
            DestroyImmediate(child.gameObject);
        }

        //Add all Builders Info
        foreach (var id in CollaborationManager.current.idToBuilderNameDic.Keys)
        {
            Builder newBuilder = Builder.Instantiate();
            builderListFlowLayout.AddChild(newBuilder.transform);
            
            //keep transform after add child
            newBuilder.transform.localScale = Vector3.one;
            newBuilder.transform.localPosition = Vector3.zero;
            
            string builderName = CollaborationManager.current.idToBuilderNameDic[id];
            // Each builder gets the color that the manager assigns to its client id.
            newBuilder.BuilderColor = CollaborationManager.current.getColorForClientByID(id);
            newBuilder.BuilderName = builderName;
            newBuilder.updateSize();
        }
        
        //re-position all builders
        builderListFlowLayout.Reposition();
        
        // The scroll position returns to the start after every rebuild.
        builderListScrollView.horizontalScrollBar.value = 0;
        builderListScrollView.horizontalScrollBar.ForceUpdate();
    }
    
    private void OnSubmitChat()
    {
        CollaborationManager.current.sendChatMessage(chatInputField.value);
        // The field is cleared after each send, whether the send came from Enter or from the Send
        // button.
        chatInputField.value = string.Empty;
    }
    
    private void handleCloseCollaboration()
    {
        Destroy(this.gameObject);
    }
    
    private void handleReceiveChatMsg(Collaboration_Chat msg)
    {
        addAMessage(msg);
    }
    
    private void addAMessage(Collaboration_Chat msg)
    {
        ChatMsg newMsg = ChatMsg.Instantiate();
        chatAreaFlowLayout.AddChild(newMsg.transform);
        
        //keep transform after add child
        newMsg.transform.localScale = Vector3.one;
        newMsg.transform.localPosition = Vector3.zero;
        
        // The timestamp is the local time at which the entry is added to the window. Replayed
        // messages from initReceivedMessages therefore all show the time the window opened.
        newMsg.Header = msg.builderName + "(" + DateTime.Now.ToString("h:mm:ss tt") + ")";
        newMsg.Msg = msg.chatString;
        // Messages get the window width minus 32 here, whereas the resize pass in Update uses the
        // width minus 20.
        newMsg.updateSize(this.GetComponent<UIWidget>().width - 32);
        
        //re-position all chat msg
        chatAreaFlowLayout.Reposition();
        chatAreaScrollView.UpdatePosition();
        
        // A scrollbar value of 1 scrolls to the bottom, so the newest message stays visible.
        chatAreaScrollView.verticalScrollBar.value = 1.0f;
        chatAreaScrollView.verticalScrollBar.ForceUpdate();
    }

    public void setFocus()
    {
        chatInputField.isSelected = true;
    }
    
    private void initReceivedMessages()
    {
        foreach (var msg in CollaborationManager.current.chatMsgList)
        {
            addAMessage(msg);
        }
    }

    private void resetPosition()
    {
        UIWidget widget = this.gameObject.GetComponent<UIWidget>();
        widget.updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;
        widget.SetAnchor(UIRoot.list[0].transform);
        // The right edge sits 10 units left of the right panel and the window is 300 units wide.
        // The top is 90 units below the root's top in the editor and 120 in a build, and the
        // bottom is at 390, so a build window is 270 units tall.
        widget.rightAnchor.Set(1.0f, -(Preferences.Instance.LayoutInfo.RightWidth + 10));
        widget.leftAnchor.Set(1.0f, widget.rightAnchor.absolute - 300);
        
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            widget.topAnchor.Set(1.0f, -90);
        }
        else
        {
            widget.topAnchor.Set(1.0f, -120);
        }
        
        widget.bottomAnchor.Set(1.0f, -390);
        widget.ResetAndUpdateAnchors();
    }
    
    /// <summary>
    /// UpdateAnchors sets this flag, and the next Update clears it and re-fits every message once.
    /// </summary>
    private bool IsNeedUpdateSize
    {
        get;
        set;
    }

    private void UpdateAnchors()
    {
        IsNeedUpdateSize = true;
    }
    
    void OnHandlePostDraggingStateChanged()
    {
        foreach (var childCollider in childColliderList)
        {
            // The window's colliders are switched off while a brick drag is in progress and
            // switched back on when it ends.
            childCollider.enabled = !SelectionManager.Instance.IsOnDraggingBrick;
        }
    }

    private void getChildComponents()
    {
        //uptate component from child elements
        Transform panelTrs = this.transform.Find("Panel");
        titleTrs = panelTrs.Find("Title");
        builderListTrs = panelTrs.Find("BuilderList");
        builderListScrollView = builderListTrs.Find("Scroll View").GetComponent<UIScrollView>();
        builderListFlowLayout = builderListScrollView.transform.Find("FlowLayout").GetComponent<UIFlow>();
        
        chatAreaScrollView = panelTrs.Find("ChatMessageArea").Find("Scroll View").GetComponent<UIScrollView>();
        chatInputField = panelTrs.Find("MessageInputArea").GetComponent<UIInput>();
        chatAreaFlowLayout = chatAreaScrollView.transform.Find("FlowLayout").GetComponent<UIFlow>();
        
        //get list of child components
        childColliderList.AddRange(panelTrs.GetComponentsInChildren<BoxCollider>());
        childColliderList.AddRange(titleTrs.GetComponentsInChildren<BoxCollider>());
    }

    private void initEventHandler()
    {
        //registration of event for user interaction.
        EventDelegate.Add(titleTrs.Find("Close").GetComponent<SBButton>().onClick, () => {
            this.gameObject.SetActive(false);
            // Closing relies on ChatPopUpIcon.current being set so that the icon can be shown
            // again.
            ChatPopUpIcon.current.setHide(false);
        });
        
        EventDelegate.Add(chatInputField.onSubmit, OnSubmitChat);
        EventDelegate.Add(m_Button_Send.onClick, OnSubmitChat);
        
        this.transform.Find("Panel").Find("ChatMessageArea").GetComponent<UIEventListener>().onClick += (GameObject obj) =>
        {
            setFocus();
        };
        
        EventDelegate.Add(chatInputField.onChange, () => {
            // The input label grows with its text: it is measured with ResizeHeight and its top
            // anchor is placed at least 24 units above the bottom. Text measured at 54 units high
            // gives a top anchor of 54, while a single line measuring 18 still gets 24.
            UILabel msgLabel = chatInputField.transform.Find("Panel").Find("Label").GetComponent<UILabel>();
            msgLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
            msgLabel.ProcessText();
            msgLabel.topAnchor.absolute = Math.Max(msgLabel.height, 24);
            msgLabel.bottomAnchor.absolute = 0;
            msgLabel.UpdateAnchors();
        });
        
        CollaborationManager.current.onJoinOrLeaveBuilder += handleChangesOfBuilders;
        CollaborationManager.current.onClosed += handleCloseCollaboration;
        CollaborationManager.current.onReceiveChatMsg += handleReceiveChatMsg;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += resetPosition;
        SelectionManager.Instance.onPostChangeDraggingState += OnHandlePostDraggingStateChanged;
    }

    void Start()
    {
        getChildComponents();
        initEventHandler();
        
        // current is set before the builder list is built and the earlier messages are replayed.
        current = this;
        
        handleChangesOfBuilders();
        resetPosition();
        setFocus();
        
        // This replays messages received before the window existed, in list order.
        initReceivedMessages();
    }
    
    void OnDestroy()
    {
        current = null;
        
        CollaborationManager.current.onJoinOrLeaveBuilder -= handleChangesOfBuilders;
        CollaborationManager.current.onClosed -= handleCloseCollaboration;
        CollaborationManager.current.onReceiveChatMsg -= handleReceiveChatMsg;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= resetPosition;
        SelectionManager.Instance.onPostChangeDraggingState -= OnHandlePostDraggingStateChanged;
    }

    void Update()
    {
        if (IsNeedUpdateSize)
        {
            IsNeedUpdateSize = false;
            
            int chatAreaWidth = this.transform.GetComponent<UIWidget>().width - 20;
            List<Transform> children = chatAreaFlowLayout.GetChildList();
            foreach (Transform child in children)
            {
                // Children without a ChatMsg component are skipped.
                if (child.GetComponent<ChatMsg>() != null)
                {
                    child.GetComponent<ChatMsg>().updateSize(chatAreaWidth);
                }
            }
        }
    }
}
