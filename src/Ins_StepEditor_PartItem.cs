/*
 * Drives one part row in a step card: hovering sets the pointed brick, a press selects the part,
 * and two buttons either open the part's submodel or release the part from it. Setters only raise
 * dirty flags, and Update applies them after Start has found the child widgets. UpdateAll refuses
 * to run before Start, so the owning Ins_StepEditor_PartItemMeta keeps its own flag and can retry
 * later.
 */
using UnityEngine;

public class Ins_StepEditor_PartItem : MonoBehaviour,Ins_IStepEditor_PartItem
{
    private bool m_isStarted = false;

    private bool m_isNeedUpdate;
    private bool m_isNeedUpdateSelectionState;

    private bool m_isSelected;

    private UITexture m_texture;
    private UILabel m_name;
    private SBButton m_background;
    private SBButton m_viewSteps;
    private SBButton m_release;

    private Ins_StepEditor_PartItemMeta m_partItemMeta;

    public Transform Transform
    {
        get { return this.transform; }
    }

    public Ins_StepEditor_PartItemMeta PartItemMeta
    {
        get
        {
            return m_partItemMeta;
        }

        set
        {
            if (m_partItemMeta == value)
            {
                return;
            }

            m_partItemMeta = value;

            // A null meta leaves the row as it was drawn; only a non-null meta schedules a
            // refresh.
            if (m_partItemMeta != null)
            {
                m_isNeedUpdate = true;
            }
        }
    }

    /// <summary>
    /// A selected row only updates the pointed brick and keeps its pressed look. An unselected row
    /// shows hover on enter; on exit it clears the pointed brick only if that still points at this
    /// part, so a row entered in the meantime keeps the pointer.
    /// </summary>
    void OnHover(bool isOver)
    {
        if (PartItemMeta.Part.IsSelected)
        {
            if (isOver)
            {
                SelectionManager.Instance.PointingBrick = PartItemMeta.Part;
            }
        }
        else
        {
            if (isOver)
            {
                SelectionManager.Instance.PointingBrick = PartItemMeta.Part;
                if (!PartItemMeta.Part.IsSelected)
                {
                    m_background.SetState(SBButtonColor.State.Hover, false);
                }
                    
            }
            else
            {
                if (SelectionManager.Instance.PointingBrick == PartItemMeta.Part)
                {
                    SelectionManager.Instance.PointingBrick = null;
                    if (!PartItemMeta.Part.IsSelected)
                    {
                        m_background.SetState(SBButtonColor.State.Normal, false);
                    }
                }
                    
            }
        }
    }

    public Ins_StepEditor_StepCardItem ParentStepItem
    {
        get;
        set;
    }

    public bool IsNeedUpdate
    {
        set
        {
            m_isNeedUpdate = value;
        }
    }

    public void Start()
    {
        getComponents();

        initEventHandler();

        m_isStarted = true;
    }

    private void getComponents()
    {
        m_texture = transform.Find("Texture").GetComponent<UITexture>();
        m_name = transform.Find("Name").GetComponent<UILabel>();
        m_background = transform.Find("Background").GetComponent<SBButton>();

        m_viewSteps = transform.Find("ViewSteps").GetComponent<SBButton>();
        m_release = transform.Find("Release").GetComponent<SBButton>();
    }

    private void initEventHandler()
    {
        // Acts on press down only: pressing an already selected part does nothing, and without the
        // multi-selection key the old selection is cleared first.
        GetComponent<UIEventListener>().onPress = (go, state) =>
            {
                if (state)
                {
                    if (IsSelected)
                    {
                        return;
                    }
                    
                    if (!KeyboardShortCut.GetKeyMultiSelection())
                    {
                        SelectionManager.Instance.clearSelection();
                    }
                    SelectionManager.Instance.addToSelection(PartItemMeta.Part, false);
                }
            };

        EventDelegate.Add(m_viewSteps.onClick, delegate()
        {
            if (InstructionModeUIManager.Current != null)
            {
                // Opens the part's own model in the step editor.
                Ins_StepEditor.Current.ActiveModel = PartItemMeta.Part.Model;
            }
        });

        EventDelegate.Add(m_release.onClick, delegate()
        {
            // The loaded file's active model is set to the editor's model before the part is
            // released from its submodel; afterwards the step views are told to refresh.
            BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;

            BelleMexWrapper.Instance.partsOutSubmodel(PartItemMeta.Part, false, Ins_KeyboardShortCutManager.IsShift, true);

            SelectionManager.Instance.clearSelection();

            Ins_StepEditor.Current.NotifyCurrentStepChanged();
        });
    }

    public bool IsSelected
    {
        get
        {
            return m_isSelected;
        }

        set
        {
            if (m_isSelected == value)
            {
                return;
            }

            m_isSelected = value;

            m_isNeedUpdateSelectionState = true;
        }
    }

    public bool UpdateAll()
    {
        if (!m_isStarted)
        {
            return false;
        }

        UpdateTexture();
        UpdateName();
        UpdateSelectionState();

        

        return true;
    }

    private void UpdateSelectionState()
    {
        // Reads Part.Model, so the part needs a model; the two submodel buttons show only for a
        // selected user-level submodel.
        m_background.SetState(IsSelected ? SBButtonColor.State.Pressed : SBButtonColor.State.Normal, false);

        bool isSelectedSubmodel = IsSelected && PartItemMeta.Part.Model.IsUserLevelSubModel;

        m_viewSteps.gameObject.SetActive(isSelectedSubmodel);
        m_release.gameObject.SetActive(isSelectedSubmodel);
    }
    
    private void UpdateTexture()
    {
        if (PartItemMeta != null)
        {
            // Renders the part's icon at the texture widget's current pixel size.
            Texture iconTex = RenderTextureGenerator.makeTexture(PartItemMeta.Part, (int)(m_texture.width), (int)(m_texture.height), true, false, 1.5F, null);

            m_texture.mainTexture = iconTex;
        }


        if (!m_texture.gameObject.activeSelf)
        {
            m_texture.gameObject.SetActive(true);
        }
    }

    private void UpdateName()
    {
        if (PartItemMeta == null)
        {
            return;
        }

        LDrawModel model = PartItemMeta.Part.Model;

        // Only user-level submodels show a name; for other parts the label is emptied and hidden.
        if (model.IsUserLevelSubModel)
        {
            m_name.text = model.ModelName;
            m_name.gameObject.SetActive(true);
        }
        else
        {
            m_name.text = string.Empty;
            m_name.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (m_isNeedUpdate)
        {
            // A full refresh already includes the selection state, so the selection flag is
            // cleared as well.
            m_isNeedUpdate = false;

            m_isNeedUpdateSelectionState = false;

            UpdateAll();
        }

        if (m_isNeedUpdateSelectionState)
        {
            m_isNeedUpdateSelectionState = false;
            UpdateSelectionState();
        }
    }
}
