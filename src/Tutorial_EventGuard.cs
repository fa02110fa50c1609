/*
 * Places overlay objects over parts of the user interface during tutorial steps. Each Block method
 * finds a target widget and passes its transform, a local center and a size to Instantiate.
 * Instantiate loads the Tutorial/Tutorial_EventGuard prefab, sizes its UIWidget, parents it under
 * the target and positions it. Every created object is kept in a static list shared by all guards,
 * which DestroyAll walks to destroy them together. While the pointer is over a guard, the cursor
 * switches to a not-allowed state. Methods ending in WO leave named controls uncovered.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tutorial_EventGuard : MonoBehaviour {

    /// <summary>
    /// Static, so the list spans all guards from every tutorial step until entries are removed; a
    /// guard created in one step stays listed in the next.
    /// </summary>
    static List<GameObject> objectList = new List<GameObject>();

    /// <summary>
    /// The four-argument signature keeps this method apart from the one-argument Object.Instantiate
    /// called inside it. A missing asset at the resource path, or one that is not a GameObject,
    /// leaves go null and makes the following lines throw.
    /// </summary>
    public static Tutorial_EventGuard Instantiate(Transform parentTransform, Vector3 centerInLocalPosition, int width, int height) {
        var go = Instantiate(Resources.Load("Tutorial/Tutorial_EventGuard")) as GameObject;
        var guard = go.GetComponentInChildren<Tutorial_EventGuard>();
        guard.GetComponent<UIWidget>().width = width;
        guard.GetComponent<UIWidget>().height = height;
        // SetParent keeps the world transform by default, which can change the local scale under
        // the new parent. Because of that, localScale is reset to one, and the center is then set
        // in the parent's local space.
        go.transform.SetParent(parentTransform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = centerInLocalPosition;

        // The prefab root is stored rather than the guard component, because DestroyAll destroys
        // these objects.
        Tutorial_EventGuard.objectList.Add(go);
        return guard;
    }

    void OnDestroy() {
        Tutorial_EventGuard.objectList.Remove(gameObject);
    }

    public static void DestroyAll() {
        foreach (GameObject go in Tutorial_EventGuard.objectList) {
            // Unity's Destroy takes effect at the end of the frame, so the list is not changed
            // while this loop runs.
            Destroy(go);
        }
    }

    /// <summary>
    /// NGUI sends OnHover with true when the pointer enters the object and false when it leaves.
    /// Leaving always sets the normal cursor, whatever the cursor was before.
    /// </summary>
    private void OnHover(bool isOver)
    {
        if (isOver)
        {
            MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Tutorial_NotAllowed);
        }
        else
        {
            MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
        }
    }

    /// <summary>
    /// The only Block method that checks for a missing target; when no menubar exists, no guard is
    /// made.
    /// </summary>
    public static void BlockMenubarForWindow() {
        if (MenubarForWindow.Current != null) {
            var uiWidget = MenubarForWindow.Current.GetComponent<UIWidget>();
            Tutorial_EventGuard.Instantiate(uiWidget.transform, new Vector3(0, 0, 0), uiWidget.width, uiWidget.height);
        }
    }

    public static void BlockBottomPanel() {
        var uiWidget = BuildingPalettePanel.Current.GetComponent<UIWidget>();
        Tutorial_EventGuard.Instantiate(uiWidget.transform, Vector3.zero, uiWidget.width, uiWidget.height);
    }

    public static void BlockStatusBar() {
        var uiWidget = BrickInfoWidget.Current.GetComponent<UIWidget>();
        Tutorial_EventGuard.Instantiate(uiWidget.transform, new Vector3(0, 0, 0), uiWidget.width, uiWidget.height);
    }

    public static void BlockRightPanel() {
        var uiWidget = RightPanelWidget.Current.GetComponent<UIWidget>();
        // Example with a 300 x 600 widget: the guard is centered at (-150, -300) and is 320 wide
        // and 600 high. Width and height are ints, so halving an odd size truncates toward zero:
        // -301 / 2 gives -150.
        Tutorial_EventGuard.Instantiate(uiWidget.transform, new Vector3(-uiWidget.width / 2, -uiWidget.height / 2, 0), uiWidget.width + 20, uiWidget.height);
    }

    public static void BlockTabBar() {
        var uiWidget = Tabbar.Current.GetComponent<UIWidget>();
        // The center shifts right by half the width, for example x = 200 for a tab bar 400 wide.
        Tutorial_EventGuard.Instantiate(uiWidget.transform, new Vector3(uiWidget.width / 2, 0, 0), uiWidget.width, uiWidget.height);
    }

    public static void BlockToolBar() {
        // GameObject.Find looks the toolbar up by name among active objects, so this throws if the
        // toolbar is inactive or renamed.
        var uiWidget = GameObject.Find("Toolbar").GetComponent<UIWidget>();
        Tutorial_EventGuard.Instantiate(uiWidget.transform, Vector3.zero, uiWidget.width, uiWidget.height);
    }

    /// <summary>
    /// Covers each direct child of the toolbar separately so that Hinge stays usable. The
    /// background child is skipped, children without a UIWidget get no guard, and names must match
    /// exactly, including case.
    /// </summary>
    public static void BlockToolBarWOHinge() {
        Transform transform = GameObject.Find("Toolbar").transform;
        for ( int i = 0; i < transform.childCount; i++ ) {
            Transform child = transform.GetChild(i);
            if ( child.name.Equals("background") ) {
                continue;
            }
            if ( child.name.Equals("Hinge")) {
                continue;
            }
            UIWidget uiWidget = child.GetComponent<UIWidget>();
            if ( uiWidget != null) {
                Tutorial_EventGuard.Instantiate(uiWidget.transform, Vector3.zero, uiWidget.width, uiWidget.height);
            }
        }
        
    }

    /// <summary>
    /// Same walk as BlockToolBarWOHinge, but the LogIntoPriviNex child is the one left open.
    /// </summary>
    public static void BlockToolBarWOLogIntoPriviNex() {
        Transform transform = GameObject.Find("Toolbar").transform;
        for ( int i = 0; i < transform.childCount; i++ ) {
            Transform child = transform.GetChild(i);
            if ( child.name.Equals("background") ) {
                continue;
            }
            if ( child.name.Equals("LogIntoPriviNex")) {
                continue;
            }
            UIWidget uiWidget = child.GetComponent<UIWidget>();
            if ( uiWidget != null) {
                Tutorial_EventGuard.Instantiate(uiWidget.transform, Vector3.zero, uiWidget.width, uiWidget.height);
            }
        }
        
    }

    /// <summary>
    /// Covers Container and three children of Title, one guard each. Any other control under the
    /// panel stays usable.
    /// </summary>
    public static void BlockBottomPanelWOSearchBox() {
        var uiWidget = BuildingPalettePanel.Current.transform.Find("Container").GetComponent<UIWidget>();
        Tutorial_EventGuard.Instantiate(uiWidget.transform, new Vector3(uiWidget.width / 2, 0, 0), uiWidget.width, uiWidget.height);

        uiWidget = BuildingPalettePanel.Current.transform.Find("Title").Find("ColorTile_Mini").GetComponent<UIWidget>();
        Tutorial_EventGuard.Instantiate(uiWidget.transform, new Vector3(uiWidget.width / 2, 0, 0), uiWidget.width, uiWidget.height);

        uiWidget = BuildingPalettePanel.Current.transform.Find("Title").Find("Filter").GetComponent<UIWidget>();
        Tutorial_EventGuard.Instantiate(uiWidget.transform, new Vector3(uiWidget.width / 2, 0, 0), uiWidget.width, uiWidget.height);

        uiWidget = BuildingPalettePanel.Current.transform.Find("Title").Find("TextureSize").GetComponent<UIWidget>();
        Tutorial_EventGuard.Instantiate(uiWidget.transform, Vector3.zero, uiWidget.width, uiWidget.height);
    }

    /// <summary>
    /// Blocks the Category child of Container, the same three Title children and the search box,
    /// leaving the rest of Container open.
    /// </summary>
    public static void BlockBottomPanelWOGallery() {
        var uiWidget = BuildingPalettePanel.Current.transform.Find("Container").Find("Category").GetComponent<UIWidget>();
        Tutorial_EventGuard.Instantiate(uiWidget.transform, new Vector3(uiWidget.width / 2, -uiWidget.height / 2, 0), uiWidget.width, uiWidget.height);

        uiWidget = BuildingPalettePanel.Current.transform.Find("Title").Find("ColorTile_Mini").GetComponent<UIWidget>();
        Tutorial_EventGuard.Instantiate(uiWidget.transform, new Vector3(uiWidget.width / 2, 0, 0), uiWidget.width, uiWidget.height);

        uiWidget = BuildingPalettePanel.Current.transform.Find("Title").Find("Filter").GetComponent<UIWidget>();
        Tutorial_EventGuard.Instantiate(uiWidget.transform, new Vector3(uiWidget.width / 2, 0, 0), uiWidget.width, uiWidget.height);

        uiWidget = BuildingPalettePanel.Current.transform.Find("Title").Find("TextureSize").GetComponent<UIWidget>();
        Tutorial_EventGuard.Instantiate(uiWidget.transform, Vector3.zero, uiWidget.width, uiWidget.height);

        uiWidget = SearchBox.Current.GetComponent<UIWidget>();
        Tutorial_EventGuard.Instantiate(uiWidget.transform, Vector3.zero, uiWidget.width, uiWidget.height);
    }

    /// <summary>
    /// Blocks the same six regions the individual methods cover; the scene viewports get no guard.
    /// </summary>
    public static void BlockAllWOScene() {
        Tutorial_EventGuard.BlockToolBar();
        Tutorial_EventGuard.BlockTabBar();
        Tutorial_EventGuard.BlockRightPanel();
        Tutorial_EventGuard.BlockStatusBar();
        Tutorial_EventGuard.BlockBottomPanel();
        Tutorial_EventGuard.BlockMenubarForWindow();
    }
}
