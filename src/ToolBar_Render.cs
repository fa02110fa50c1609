/*
 * Toolbar button that opens the image render menu and shows a small status badge for the render
 * queue. UpdateQueueStatus recomputes the badge once in Start and then whenever RenderManager
 * raises its paused, progress or queue-done events; OnDestroy removes the same handlers. Each
 * branch switches on at most one of the idle, running, completed and error icons, and the
 * m_QueueIcons container hides them all when there is nothing to show.
 */
using UnityEngine;
using System.Collections;


using System.Collections.Generic;

public class ToolBar_Render : MonoBehaviour {

    public delegate void VoidDelegate();
    public VoidDelegate OnShow;

    /// <summary>
    /// Set in Start, so it points at whichever instance started last.
    /// </summary>
    public static ToolBar_Render Current;

    public UIWidget m_QueueIcons;   // Contains all the queue icons (enabled when there is at least one item in any of the queue lists)
    public UISprite m_QueueIcon_Idle;   //No rendering is running
    public UISprite m_QueueIcon_Running;    //The queue is running
    public UILabel m_QueueIcon_Running_Label;   //text special for the running queue icon
    public UISprite m_QueueIcon_Completed;  //Render queue has completed
    public UISprite m_QueueIcon_Error;  //Render queue has errors


    void Start () {
        Current = this;

        UpdateQueueStatus();

        RenderManager.Instance.onChangeQueuePaused += UpdateQueueStatus;
        RenderManager.Instance.onChangeQueueProgress += UpdateQueueStatus;
        RenderManager.Instance.onChangeShouldShowQueueDone += UpdateQueueStatus;
    }
    
    private void OnDestroy()
    {
        RenderManager.Instance.onChangeQueuePaused -= UpdateQueueStatus;
        RenderManager.Instance.onChangeQueueProgress -= UpdateQueueStatus;
        RenderManager.Instance.onChangeShouldShowQueueDone -= UpdateQueueStatus;
    }

    void OnClick(){
        // Set to false here, the opposite of ToolBar_RenderTELBEVEX, which sets it to true before
        // its own menu selection.
        ColladaExporter.IS_FOR_CATALOG = false;

		if(MenuHandler.Current != null)
		{
			MenuHandler.Current.handleMenuSelection("Render Image", null, false);
		}
        // OnShow is an optional hook for listeners; it runs even when MenuHandler.Current is null.
        if (OnShow != null)
        {
            OnShow();
        }
	}
	
	void OnTooltip(bool isShow){
        if (isShow)
            UITooltip.Show("Render image of the current scene");
	}


    //Used to update which queue status is currently happening
    void UpdateQueueStatus()
    {
        List<RenderQueueItem> queueFullList = RenderManager.Instance.RenderQueueFullList();
        // No items in any queue list, so the whole badge is hidden.
        if (queueFullList.Count == 0)
        {
            m_QueueIcons.gameObject.SetActive(false);
        }
        else if (RenderManager.Instance.IsPaused)
        {
            // Paused with work still queued shows the idle icon.
            if (RenderManager.Instance.IsExistQueueToDo())
            {
                m_QueueIcon_Idle.gameObject.SetActive(true);
                m_QueueIcon_Running.gameObject.SetActive(false);
                m_QueueIcon_Completed.gameObject.SetActive(false);
                m_QueueIcon_Error.gameObject.SetActive(false);
                m_QueueIcons.gameObject.SetActive(true);
            }
            else if (RenderManager.Instance.ShouldShowQueueDone)
            {
                bool errorfound = false;
                // Any done item whose status is not Finished counts as an error, and the loop
                // stops at the first one. An empty done list shows the completed icon.
                foreach(RenderQueueItem renderitem in RenderManager.Instance.m_renderQueueDone)
                {
                    if (renderitem.QueueItemStatus != RenderStatus.Finished)
                    {
                        errorfound = true;
                        break;
                    }
                }

                if (errorfound)
                {
                    m_QueueIcon_Idle.gameObject.SetActive(false);
                    m_QueueIcon_Running.gameObject.SetActive(false);
                    m_QueueIcon_Completed.gameObject.SetActive(false);
                    m_QueueIcon_Error.gameObject.SetActive(true);
                }
                else
                {
                    m_QueueIcon_Idle.gameObject.SetActive(false);
                    m_QueueIcon_Running.gameObject.SetActive(false);
                    m_QueueIcon_Completed.gameObject.SetActive(true);
                    m_QueueIcon_Error.gameObject.SetActive(false);
                }
                m_QueueIcons.gameObject.SetActive(true);
            }
            else   //No Queue is running and the "Render Done!" has been shown
            {
                m_QueueIcons.gameObject.SetActive(false);
            }
        }
        else
        {
            // Not paused means running. The label shows the number of items still to do, so 3
            // pending items gives "3".
            m_QueueIcon_Running_Label.text = RenderManager.Instance.m_renderQueueToDo.Count.ToString();
            m_QueueIcon_Idle.gameObject.SetActive(false);
            m_QueueIcon_Running.gameObject.SetActive(true);
            m_QueueIcon_Completed.gameObject.SetActive(false);
            m_QueueIcon_Error.gameObject.SetActive(false);
            m_QueueIcons.gameObject.SetActive(true);
        }
    }
}
