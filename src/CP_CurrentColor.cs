/*
 * Opens and closes a ColorFinder picker from the primary color indicator. The picker is created on
 * first use and subscribed to once. A picked tile goes to onColorSelected, and then the picker is
 * toggled hidden again. The indicator background shows white while the picker is hidden and dark
 * gray while it is open. Start must run before any click, because it caches colorIndicator,
 * registers the click handler and publishes Current.
 */
using UnityEngine;

public class CP_CurrentColor : MonoBehaviour
{
    public delegate void ColorTileDelegate(ColorTile colorTile);

    public static CP_CurrentColor Current = null;

    public ColorTileDelegate onColorSelected;
    
    private ColorFinder colorFinder;
    private CP_ColorIndicator colorIndicator;

    public void OnClickCurrentColor()
    {
        if (ColorFinder.current == null)
        {
            ColorFinder.Instantiate();
        }

        // The finder is cached after the first click, so OnColorSelected is added to its event
        // only once.
        if (colorFinder == null)
        {
            colorFinder = ColorFinder.current;
            colorFinder.onColorSelected += OnColorSelected;
        }

        colorFinder.IsHide = !colorFinder.IsHide;

        if (colorFinder.IsHide)
        {
            colorIndicator.BackGroundSpriteName = "background_white";
        }
        else
        {
            colorIndicator.BackGroundSpriteName = "background_darkGray";
        }
    }

    void OnFinishTween(bool isCollapsed)
    {
        // After a collapse tween ends, child layouts recompute their anchors.
        BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
    }

    void OnColorSelected(ColorTile colorTile)
    {
        if (onColorSelected != null)
        {
            onColorSelected(colorTile);
        }
        // Toggling again after a pick hides the picker, which was open when the pick happened.
        OnClickCurrentColor();
    }

    void initEventHandler()
    {
        CP_ColorIndicator colorIndacator = transform.Find("DefaultWidget").Find("PrimaryColor").GetComponent<CP_ColorIndicator>();
        colorIndacator.onClicked += OnClickCurrentColor;
    }

    void Start()
    {
        colorIndicator = transform.Find("DefaultWidget").Find("PrimaryColor").GetComponent<CP_ColorIndicator>();

        initEventHandler();
        Current = this;
    }

}
