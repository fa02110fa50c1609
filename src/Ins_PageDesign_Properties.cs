/*
 * Keeps the page-design properties panel in step with whichever component the page view has
 * selected, and re-anchors the panel's children after a screen-size change. Start subscribes to
 * the page view's selection event and to the Preferences screen-size event, then applies the
 * current selection once; OnDestroy removes both subscriptions. The selection handler resets the
 * outer tab, picks an inner properties tab from the selected component type and raises a flag.
 * Update consumes that flag on the next frame by broadcasting UpdateAnchors through the children.
 */
using UnityEngine;

public class Ins_PageDesign_Properties : MonoBehaviour
{

    public SBTabControl TabControl;
    public SBTabControl ProperticesTabControl;

    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened instance and is null until one has
    /// awoken.
    /// </summary>
    public static Ins_PageDesign_Properties current; 

    private void Awake()
    {
        current = this;
    }
    
    /// <summary>
    /// Deferred flag set by both event handlers and cleared by Update, so several events within one
    /// frame lead to a single re-anchor pass.
    /// </summary>
    private bool IsScreenSizeChanged { get; set; }

    public bool IsHide { get; set; }

    public void Hide()
    {
        IsHide = true;
        gameObject.SetActive(false);
    }

    public void Show()
    {
        IsHide = false;
        gameObject.SetActive(true);
    }

	// Use this for initialization
	private void Start () {
        Ins_PageDesign_PageView.onChangedSelectingComponent += this.HandleOnChangeSelectingItem;

        Preferences.Instance.onScreenSizeChanged += this.HandleOnScreenSizeChanged;
        // Called once directly so the tabs match a selection that was made before this Start ran.
        HandleOnChangeSelectingItem();
	}

    void OnDestroy()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent -= this.HandleOnChangeSelectingItem;
        Preferences.Instance.onScreenSizeChanged -= this.HandleOnScreenSizeChanged;
    }

    private void HandleOnScreenSizeChanged()
    {
        IsScreenSizeChanged = true;
    }

    private void HandleOnChangeSelectingItem()
    {
        // With no page view there is nothing to map, so the tabs and the re-anchor flag are left
        // as they were.
        if (Ins_PageDesign_PageView.Current == null)
            return;

        // The outer tab is reset to 0 on every selection change, whatever the component type.
        TabControl.SetActiveTab(0, true);
        switch (Ins_PageDesign_PageView.Current.SelectingComponentType)
        {
                case Ins_PageDesign_PageView.SelectingComponentT.None:
                    ProperticesTabControl.SetActiveTab(0,true);
                    break;
                case Ins_PageDesign_PageView.SelectingComponentT.StepPrview:
                    ProperticesTabControl.SetActiveTab(1, true);
                    break;
                case Ins_PageDesign_PageView.SelectingComponentT.PartList:
                    ProperticesTabControl.SetActiveTab(2, true);
                    break;
                case Ins_PageDesign_PageView.SelectingComponentT.StepNumber:
                    ProperticesTabControl.SetActiveTab(3, true);
                    break;
                case Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview:
                    ProperticesTabControl.SetActiveTab(4, true);
                    break;
                // CallOutArrow and CallOut share tab 5; unlisted types fall to the default and get
                // tab 0, the same tab as None.
                case Ins_PageDesign_PageView.SelectingComponentT.CallOutArrow:
                case Ins_PageDesign_PageView.SelectingComponentT.CallOut:
                    ProperticesTabControl.SetActiveTab(5, true);
                    break;
            case Ins_PageDesign_PageView.SelectingComponentT.CallOutStep:
                    ProperticesTabControl.SetActiveTab(6, true);
                    break;
                case Ins_PageDesign_PageView.SelectingComponentT.Image:
                    ProperticesTabControl.SetActiveTab(7, true);
                    break;
                case Ins_PageDesign_PageView.SelectingComponentT.Text:
                    ProperticesTabControl.SetActiveTab(8, true);
                    break;
                case Ins_PageDesign_PageView.SelectingComponentT.Arrow:
                    ProperticesTabControl.SetActiveTab(9, true);
                    break;
                case Ins_PageDesign_PageView.SelectingComponentT.SizeGuide:
                    ProperticesTabControl.SetActiveTab(10, true);
                    break;
                case Ins_PageDesign_PageView.SelectingComponentT.BOM:
                    ProperticesTabControl.SetActiveTab(11, true);
                    break;
                case Ins_PageDesign_PageView.SelectingComponentT.Lock:
                    ProperticesTabControl.SetActiveTab(12, true);
                    break;

            case Ins_PageDesign_PageView.SelectingComponentT.BufferExchange:
                    ProperticesTabControl.SetActiveTab(13, true);
                    break;
                case Ins_PageDesign_PageView.SelectingComponentT.ColorGuide:
                    ProperticesTabControl.SetActiveTab(14, true);
                    break;
                default:
                    ProperticesTabControl.SetActiveTab(0, true);
                    break;
        }

        // Switching tabs can change the layout, so a re-anchor pass is requested for the next
        // Update.
        IsScreenSizeChanged = true;
    }

	// Update is called once per frame
	void Update () {
        if(IsScreenSizeChanged == true)
        {
            IsScreenSizeChanged = false;

            // Only direct children are iterated; BroadcastMessage then reaches each child's
            // descendants, and DontRequireReceiver stops objects without an UpdateAnchors method
            // from raising an error.
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
            }
        }
	}
}
