/*
 * One row of a color filter list: it shows a color's swatch, name and optional material overlay,
 * plus a check button. Clicking the button adds or removes the color's LDraw code in the shared
 * static ColorFilterWidget.s_filteredOutColorCodeSet, then notifies listeners and reloads the
 * palette. StudioColor can be assigned before Start, so the Text property, the StudioColor setter
 * and updateTile look up components lazily. Start marks the row as started, wires the handlers,
 * syncs the check state with the set, then refreshes the button look and the material tile.
 */
using UnityEngine;

public class ColorFilterItem : MonoBehaviour
{
    private SBButtonColor buttonColor;
    private UILabel textLabel;
    private UISprite colorTile;
    private SBButton m_checkButton;
    public GameObject m_favoriteGo;
    private GameObject material_GO;
    
    bool isStarted = false;

    public static ColorFilterItem Instantiate()
    {
        GameObject go = Instantiate(Resources.Load("Widgets/ColorFilterItem")) as GameObject;
        ColorFilterItem m_ColorFilterItem = go.GetComponent<ColorFilterItem>();

        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        return m_ColorFilterItem;
    }

    private string Text
    {
        // The getter and setter fetch components on first use, because the setter can run before
        // Start.
        get
        {
            if (textLabel == null)
            {
                getComponents();
            }
            return textLabel.text;
        }
        set
        {
            if (textLabel == null)
            {
                getComponents();
            }
            textLabel.text = value;
        }
    }
    
    private StudioColor m_StudioColor;
    public StudioColor StudioColor
    {
        set
        {
            // Reassigning the same color only re-syncs the check state from the shared set, so a
            // reused row picks up filter changes made elsewhere.
            if (m_StudioColor == value)
            {
                m_checkButton.IsChecked = ColorFilterWidget.s_filteredOutColorCodeSet.Contains(m_StudioColor.LDrawColorCode);
                return;
            }
            
            if (colorTile == null)
            {
                getComponents();
            }
            
            m_StudioColor = value;
            
            if (value != null)
            {
                colorTile.color = ColorLibrary.Instance.GetColorForLDrawCode(value.LDrawColorCode);
                Text = value.ColorName;
                m_checkButton.IsChecked = ColorFilterWidget.s_filteredOutColorCodeSet.Contains(m_StudioColor.LDrawColorCode);
            }
            else
            {
                // A null color leaves the swatch and text as they were and only unchecks the
                // button.
                m_checkButton.IsChecked = false;
            }
        }
    }

    void OnHover(bool isOver)
    {
        if (isOver)
        {
            buttonColor.SetState(SBButtonColor.State.Hover, false);
        }
        else
        {
            // On hover exit, the normal look returns unless a touch is active whose current object
            // matches this component or m_favoriteGo.
            if (UICamera.currentTouch == null || (UICamera.currentTouch.current != this && UICamera.currentTouch.current != m_favoriteGo))
            {
                buttonColor.SetState(SBButtonColor.State.Normal, false);
            }
        }
    }
    
    private void updateState()
    {
        // The method does nothing until Start has run, because before that the components and the
        // color may not be ready.
        if (!isStarted)
        {
            return;
        }
        
        buttonColor.SetState(SBButtonColor.State.Normal, false);
        
        // Filtered-out colors use the pressed color as the button's disabled color, and other
        // colors use the default color.
        if (ColorFilterWidget.s_filteredOutColorCodeSet.Contains(m_StudioColor.LDrawColorCode))
        {
            m_checkButton.disabledColor = m_checkButton.pressed;
        }
        else
        {
            m_checkButton.disabledColor = m_checkButton.defaultColor;
        }        
    }
    
    private void updateTile()
    {
        if (material_GO == null)
        {
            getComponents();
        }
        
        if (m_StudioColor == null)
        {
            return;
        }
        
        if (material_GO != null)
        {
            // A null sprite name hides the material overlay; any other name shows the overlay with
            // that sprite.
            string name = ColorTile.MaterialSpriteName(m_StudioColor);
            if (name == null)
            {
                material_GO.SetActive(false);
            }
            else
            {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = name;
            }
        }        
    }

    private void getComponents()
    {
        buttonColor = GetComponent<SBButtonColor>();
        textLabel = transform.Find("Label").GetComponent<UILabel>();
        colorTile = transform.Find("Sprite").GetComponent<UISprite>();
        material_GO = transform.Find("Material").gameObject;
        // The check button comes from the serialized m_favoriteGo, so that field must be assigned
        // on the prefab.
        m_checkButton = m_favoriteGo.GetComponent<SBButton>();
    }

    private void initEventHandler()
    {
        EventDelegate.Add(m_checkButton.onClick, () => {
            // The state is toggled by hand, and checked means filtered out. Clicking an unchecked
            // row for code 4 adds 4 to the set, and the palette reload then applies the filter.
            m_checkButton.IsChecked = !m_checkButton.IsChecked;
            if (m_checkButton.IsChecked)
            {
                ColorFilterWidget.s_filteredOutColorCodeSet.Add(m_StudioColor.LDrawColorCode);
            }
            else
            {
                ColorFilterWidget.s_filteredOutColorCodeSet.Remove(m_StudioColor.LDrawColorCode);
            }
            ColorFilterWidget.NotifyChangeFilteredOutColorCode();
            BucketLibrary.Instance.ReloadPalette();
        });
        
        m_favoriteGo.GetComponent<UIEventListener>().onHover += (GameObject obj, bool isOver) => {
            OnHover(isOver);
        };
    }

    // Use this for initialization
    void Start()
    {
        isStarted = true;
        
        getComponents();
        initEventHandler();
        
        // Start reads m_StudioColor, so the color must be assigned before the row's first frame.
        m_checkButton.IsChecked = ColorFilterWidget.s_filteredOutColorCodeSet.Contains(m_StudioColor.LDrawColorCode);
        
        updateState();
        updateTile();
    }
}
