/*
 * Builds the modal dialog that collects a model name, description, tags and draft flag and hands
 * them to the menu handler for export to Sketchfab. The static current field keeps one dialog at a
 * time: Instantiate returns the live one or loads the prefab, and OnDestroy clears it. Start must
 * find the child widgets before it wires handlers and fills defaults; it also adds the popup event
 * filter and overlay shadow that OnDestroy removes. Typing, arrow keys and drag selection in the
 * description all go to OnDescCursorMove, which scrolls so the cursor line stays visible, and
 * Update throttles this during drags.
 */
using UnityEngine;

public class SketchfabExporterDialog : MonoBehaviour
{
    public static SketchfabExporterDialog current = null;
    private UILabel m_loggedInMessage;
    private UIButton m_logOut;
    private UIInput m_modelName;
    private UIInput m_desc;
    private UILabel m_descLabel;
    private UIFlow m_descFlow;
    private UIScrollView m_descScrollView;
    private UIPanel m_descPanel;
    private UIInput m_tags;
    private SBButton m_draftCheckBox;
    private UIButton m_upload;
    private UILabel m_errorMsg;

    /// <summary>
    /// True while a selection drag has left the description input; Update uses it to keep following
    /// the cursor.
    /// </summary>
    private bool m_descDraggingOut;
    /// <summary>
    /// Seconds left before Update may scroll again during a drag-out.
    /// </summary>
    private float m_descDraggingNext;

    /// <summary>
    /// Instantiate exporter dialog. If instance already exist, return it.
    /// </summary>
    /// <returns></returns>
    public static SketchfabExporterDialog Instantiate()
    {
        if (current != null)
        {
            return current;
        }

        // The prefab's root must carry this component, a UIDragObject and a UIWidget, because the
        // lines below use all three without checks.
        GameObject dialog = Instantiate(Resources.Load("UI Elements/Sketchfab/SketchfabExporterDialog")) as GameObject;
        SketchfabExporterDialog dialogScript = dialog.GetComponent<SketchfabExporterDialog>();

        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
        {
            dialog.transform.SetParent(panelForOverlay.transform);
        }
        dialog.transform.localScale = Vector3.one;
        dialog.transform.localPosition = Vector3.zero;

        UIDragObject dragObj = dialog.GetComponent<UIDragObject>();
        dragObj.restrictWithinPanel = true;
        dragObj.contentRect = dialog.GetComponent<UIWidget>();
        dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        current = dialogScript;

        return dialogScript;
    }

    private void Start()
    {
        getComponents();
        initEventHandler();

        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        init();

        PanelForOverlay.ShowShadow();
    }

    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");

        current = null;

        PanelForOverlay.HideShadow();
    }

    private void getComponents()
    {
        Transform atform;

        // Login info
        atform = transform.Find("LoggedInAs");
        m_loggedInMessage = atform.Find("Label").GetComponent<UILabel>();
        m_logOut = atform.Find("LogOut").GetComponent<UIButton>();

        // Model name
        m_modelName = transform.Find("ModelNameInputField").GetComponent<UIInput>();

        // Description
        atform = transform.Find("DescInput").Find("Input");
        m_desc = atform.GetComponent<UIInput>();
        m_descLabel = atform.Find("ScrollView").Find("FlowLayout").Find("Label").GetComponent<UILabel>();
        m_descFlow = atform.Find("ScrollView").Find("FlowLayout").GetComponent<UIFlow>(); ;
        m_descScrollView = atform.Find("ScrollView").GetComponent<UIScrollView>();
        m_descPanel = atform.Find("ScrollView").GetComponent<UIPanel>();

        // Tags
        m_tags = transform.Find("TagsInputField").GetComponent<UIInput>();

        // Draft
        m_draftCheckBox = transform.Find("DraftCheckBox").GetComponent<SBButton>();

        // Upload
        m_upload = transform.Find("Upload").GetComponent<UIButton>();
        m_errorMsg = transform.Find("ErrorMsg").GetComponent<UILabel>();
    }

    private void initEventHandler()
    {
        // Login info
        EventDelegate.Add(m_logOut.onClick, OnClickLogOut);

        // Upload
        EventDelegate.Add(m_upload.onClick, OnClickUpload);

        // Draft
        EventDelegate.Add(m_draftCheckBox.onClick, OnClickDraftCheckBox);

        // Description
        UIEventListener descHandler =  m_desc.GetComponent<UIEventListener>();
        // Only the vertical arrow keys are handled here, because they move the cursor to another
        // line without changing the text, so onChange does not fire for them.
        descHandler.onKey += (go, key) =>
        {
            if (key == KeyCode.UpArrow || key == KeyCode.DownArrow)
            {
                OnDescCursorMove(m_desc.selectionEnd);
            }
        };
        descHandler.onDragOut += (go) =>
        {
            if (m_desc.isSelected)
            {
                m_descDraggingOut = true;
            }
        };
        descHandler.onDragEnd += (go) =>
        {
            m_descDraggingOut = false;
        };
        descHandler.onScroll += (go, delta) =>
        {
            m_descScrollView.Scroll(delta);
        };
        // After each text change the flow layout and scrollbars are refreshed first, so the
        // cursor-follow step measures the new label.
        EventDelegate.Add(m_desc.onChange, () =>
        {
            m_descFlow.Reposition();
            m_descScrollView.UpdateScrollbars();
            OnDescCursorMove(m_desc.selectionEnd);
        });

        // Close
        transform.Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (obj) =>
        {
            Destroy(this.gameObject);
        };
    }

    /// <summary>
    /// Initialize the dialog.
    /// </summary>
    private void init()
    {
        // Assign model name
        LDrawModel ldModel = BelleMex.Instance.LoadedFile.ActiveModel;
        m_modelName.value = ldModel == null ? "Untitled" : ldModel.ModelName;
        m_modelName.isSelected = true;
        m_modelName.characterLimit = 48;

        // Set description limit
        m_desc.characterLimit = 1024;

        // Assign logged in user name
        m_loggedInMessage.text = Preferences.Instance.SketchfabPref.UserId;
        // Measures the user name with an almost unlimited print width so it does not wrap, then
        // places the left anchor that far from the right anchor. A right anchor at -10 with a
        // 120-wide name puts the left anchor at -130, sizing the label to its text.
        m_loggedInMessage.UpdateNGUIText();
        NGUIText.rectWidth = 1000000;
        NGUIText.regionWidth = 1000000;
        NGUIText.Update();
        float textWidth = NGUIText.CalculatePrintedSize(m_loggedInMessage.text).x;
        m_loggedInMessage.leftAnchor.absolute = m_loggedInMessage.rightAnchor.absolute - (int)textWidth;
        m_loggedInMessage.UpdateAnchors();

        // Description
        m_descDraggingOut = false;
        m_descDraggingNext = 0;

        // Draft checkbox
        if (Preferences.Instance.SketchfabPref.IsDraft)
        {
            m_draftCheckBox.SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            m_draftCheckBox.SetState(SBButtonColor.State.Normal, false);
        }

        // Hide error message
        m_errorMsg.enabled = false;
    }

    /// <summary>
    /// Handler for draft check box clicked.
    /// </summary>
    private void OnClickDraftCheckBox()
    {
        // The checkbox starts from the saved draft preference, and each toggle is written straight
        // back to it, so the choice persists even if the dialog is closed without uploading.
        if (m_draftCheckBox.state == SBButtonColor.State.Normal)
        {
            m_draftCheckBox.SetState(SBButtonColor.State.Pressed, false);
            Preferences.Instance.SketchfabPref.IsDraft = true;
        }
        else
        {
            m_draftCheckBox.SetState(SBButtonColor.State.Normal, false);
            Preferences.Instance.SketchfabPref.IsDraft = false;
        }
    }

    /// <summary>
    /// Handler for "Log out" button clicked.
    /// </summary>
    private void OnClickLogOut()
    {
        SketchfabManager.Instance.Logout();
        // After logging out, the dialog re-runs the Export to Sketchfab menu entry before
        // destroying itself.
        MenuHandler.Current.handleMenuSelection("Export to Sketchfab");

        Destroy(gameObject);
    }

    /// <summary>
    /// Handler for "Upload" button clicked.
    /// </summary>
    private void OnClickUpload()
    {
        // The name is trimmed before the empty check, so an all-space name is rejected, focus
        // returns to the name field and an error is shown.
        string name = m_modelName.value.Trim();

        // Validate name
        if (name.Length == 0)
        {
            m_modelName.isSelected = true;
            m_errorMsg.text = "Please enter a model name.";
            m_errorMsg.enabled = true;
            return;
        }
        m_errorMsg.enabled = false;

        string desc = m_desc.value;
        string tags = m_tags.value;
        bool isDraft = m_draftCheckBox.state == SBButtonColor.State.Pressed;
        MenuHandler.Current.ExportModelToSketchfab(name, desc, tags, isDraft);

        Destroy(gameObject);
    }

    /// <summary>
    /// Adjust scrollbar for description input.
    /// Move the input label in the scroll view so its part around the cursor position is visible.
    /// </summary>
    /// <param name="targetIndex"></param>
    private void OnDescCursorMove(int targetIndex)
    {
        float panelHeight = m_descPanel.GetViewSize().y;

        // Count number of newline character
        string sub = m_desc.value.Substring(0, targetIndex);
        // targetIndex must not exceed the text length, since the prefix up to it is cut with
        // Substring. Lines counted in that prefix start at 1.
        int numLine = 1;  // start with 1
        foreach (char c in sub)
        {
            if (c == '\n')
            {
                ++numLine;
            }
        }

        float scrollOffset = m_descPanel.clipOffset.y;

        // Works in label units: each line is fontSize plus the label's vertical spacing tall. With
        // fontSize 20 and spacing 4, a cursor on the third line has cursorTop 72.
        float charHeight = m_descLabel.fontSize + m_descLabel.effectiveSpacingY;
        float cursorTop = numLine * charHeight;

        // With the cursor at the end and the whole label shorter than the view, the view simply
        // snaps back to its start.
        if (targetIndex == m_descLabel.text.Length && m_descLabel.height < panelHeight)
        {
            m_descScrollView.ResetPosition();
        }
        else
        {
            // Count number of newline character
            int numLabelLine = 1;  // start with 1
            foreach (char c in m_descLabel.text)
            {
                if (c == '\n')
                {
                    ++numLabelLine;
                }
            }
            float labelHeight = numLabelLine * charHeight;

            // If the text's bottom sits above the view's bottom, the view moves by that negative
            // gap to close it. Otherwise it scrolls only when the cursor line leaves the view:
            // with a view 100 high, offset 0 and cursorTop 120 it moves by 20, and when
            // cursorAbsoluteTop drops below one line height it moves back by the shortfall.
            if (scrollOffset + labelHeight < panelHeight)
            {
                m_descScrollView.MoveRelative(new Vector3(0, scrollOffset + labelHeight - panelHeight, 0));
            }
            else
            {
                float cursorAbsoluteTop = scrollOffset + cursorTop;
                if (cursorAbsoluteTop > panelHeight)
                {
                    m_descScrollView.MoveRelative(new Vector3(0, cursorAbsoluteTop - panelHeight, 0));
                }
                else if (cursorAbsoluteTop < charHeight)
                {
                    m_descScrollView.MoveRelative(new Vector3(0, cursorAbsoluteTop - charHeight, 0));
                }
            }
        }
    }

    private void Update()
    {
        // While a drag is outside the input, the cursor follow runs at most every 0.3 seconds; the
        // countdown is clamped so it stops exactly at zero.
        if (m_descDraggingNext > 0)
        {
            m_descDraggingNext -= Mathf.Min(m_descDraggingNext, Time.deltaTime);
        }
        else
        {
            if (m_descDraggingOut)
            {
                OnDescCursorMove(m_desc.selectionEnd);
                m_descDraggingNext = 0.3f;
            }
        }
    }
}
