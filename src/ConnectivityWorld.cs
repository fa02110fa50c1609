/*
 * Draws debug markers with immediate-mode GUI for the connection data held by
 * GlobalConnectivityManager. The three groups are connectors in the world, connectors of the part
 * being dragged, and positions that hold established connections, and each group has its own
 * toggle. Every marker is a 10-pixel box filled from a small texture whose color depends on the
 * connector type, and the GUIStyle for each type is built once and cached. Start subscribes to the
 * manager's onUpdated event, which only raises a flag; Update consumes the flag on the next frame
 * and destroys the objects listed in connectivityGOList.
 */
using UnityEngine;

using System.Collections.Generic;

public class ConnectivityWorld : MonoBehaviour {

    /// <summary>
    /// Set from GlobalConnectivityManager.Instance in Start. OnGUI reads its maps on every GUI
    /// event.
    /// </summary>
    private GlobalConnectivityManager globalConnectivityManager;

    /// <summary>
    /// inform from GlobalConnectivityManager.onUpdated that connectivity world has been updated
    /// </summary>
    bool mNeedUpdateConnectivityWorld = false;

    /// <summary>
    /// Toggles for the three marker groups drawn in OnGUI: world connectors, dragging connectors
    /// and established connections.
    /// </summary>
    public bool drawConnInWorld = true;
    public bool drawConnInDragging = true;
    public bool drawConnection = true;

    /// <summary>
    /// Maintain a list of connGO that's drawing
    /// </summary>
    List<GameObject> connectivityGOList = new List<GameObject>();

    /// <summary>
    /// a map from <see cref="PhysicalT"/> to <see cref="GUIStyle"/>
    /// </summary>
    Dictionary<PhysicalT, GUIStyle> connTypeToGUIStyleMap = new Dictionary<PhysicalT, GUIStyle>();

    // Drawing connectivity.
    private void OnGUI()
    {
        // Sets the marker size in pixels. bloxelHalfSize is 10 / 5 = 2, so each box's corner sits
        // 2 pixels up and left of the point, and the box reaches 8 pixels right and down.
        int bloxelSize = 10;
        int bloxelHalfSize = bloxelSize / 5;    // 2 as a magic number for 10/5

        GUIStyle guiStyle;  // a temporal variable to hold GUIStyle retrieved from dicitonary 'connTypeToGUIStyleMap'
        //------------------------------------ Handle World Connectors ----------------------------------------//
        int numConnectivityInWorld = 0;
        if (drawConnInWorld)
        {
            // Keys are screen positions, and each position may carry several connectors. One box
            // is drawn per connector, so boxes stack on the same spot.
            foreach (var screenPos in globalConnectivityManager.m_screenPosInMediumToConnectivityInfoListMap.Keys)
            {
                HashSet<ConnectivityInfo> connInfoSet = globalConnectivityManager.m_screenPosInMediumToConnectivityInfoListMap[screenPos];

                foreach (var connInfo in connInfoSet)
                {
                    // The cache is keyed by connector type only. A style made here at 30% alpha is
                    // therefore reused for dragging markers of the same type, and the reverse
                    // happens when the dragging section creates the style first.
                    if (!connTypeToGUIStyleMap.TryGetValue(connInfo.connectivity.ConnType, out guiStyle))
                    {
                        Color color;
                        // Hole is blue, Stud cyan, Armature red, Fixed magenta and Hinge yellow;
                        // any other type falls back to black.
                        if (connInfo.connectivity.ConnType == PhysicalT.Hole)
                        {
                            color = Color.blue;
                        }
                        else if (connInfo.connectivity.ConnType == PhysicalT.Stud)
                        {
                            color = Color.cyan;
                        }
                        else if (connInfo.connectivity.ConnType == PhysicalT.Armature)
                        {
                            color = Color.red;
                        }
                        else if (connInfo.connectivity.ConnType == PhysicalT.Fixed)
                        {
                            color = Color.magenta;
                        }
                        else if (connInfo.connectivity.ConnType == PhysicalT.Hinge)
                        {
                            color = Color.yellow;
                        }
                        else
                        {
                            color = Color.black;
                        }

                        color.a = 0.3f; // magic-number: alpha = 30%

                        // create a 2x2 texture filled with color
                        Texture2D texture = new Texture2D(2, 2);
                        // A 2×2 texture filled with one color serves as a flat background, which
                        // GUI.Box stretches over the box.
                        for (int y = 0; y < texture.height; y++)
                        {
                            for (int x = 0; x < texture.width; x++)
                            {
                                texture.SetPixel(x, y, color);
                            }
                        }
                        // Apply uploads the SetPixel changes; without it, the new pixels are not
                        // used for drawing.
                        texture.Apply();

                        // create a GUIStyle from texture
                        guiStyle = new GUIStyle();
                        guiStyle.normal.background = texture;

                        // add to map
                        connTypeToGUIStyleMap[connInfo.connectivity.ConnType] = guiStyle;
                    }

                    ++numConnectivityInWorld;
                    // Screen positions have their origin at the bottom left while GUI rectangles
                    // start at the top left, so y is flipped. With a screen height of 1080 and y
                    // 100, the box top is 1080 − 100 − 2 = 978.
                    GUI.Box(
                        new Rect(new Vector2(screenPos.x - bloxelHalfSize, Screen.height - screenPos.y - bloxelHalfSize),
                            new Vector2(bloxelSize, bloxelSize)),
                        GUIContent.none, guiStyle);
                }
            }
        }

        //------------------------- Handle Dragging Connectors ----------------------------------//
        if (drawConnInDragging)
        {
            // Draws connectors of the part being dragged the same way as above, at 10% alpha when
            // this section creates the style.
            foreach (var dragScreenPos in globalConnectivityManager.m_draggingPartScreenPosToConnectivityInfoSetMap.Keys)
            {
                HashSet<ConnectivityInfo> connInfoSet = globalConnectivityManager.m_draggingPartScreenPosToConnectivityInfoSetMap[dragScreenPos];

                foreach (var connInfo in connInfoSet)
                {
                    if (!connTypeToGUIStyleMap.TryGetValue(connInfo.connectivity.ConnType, out guiStyle))
                    {
                        Color color;
                        if (connInfo.connectivity.ConnType == PhysicalT.Hole)
                        {
                            color = Color.blue;
                        }
                        else if (connInfo.connectivity.ConnType == PhysicalT.Stud)
                        {
                            color = Color.cyan;
                        }
                        else if (connInfo.connectivity.ConnType == PhysicalT.Armature)
                        {
                            color = Color.red;
                        }
                        else if (connInfo.connectivity.ConnType == PhysicalT.Fixed)
                        {
                            color = Color.magenta;
                        }
                        else if (connInfo.connectivity.ConnType == PhysicalT.Hinge)
                        {
                            color = Color.yellow;
                        }
                        else
                        {
                            color = Color.black;
                        }

                        color.a = 0.1f; // magic-number: alpha = 10%

                        // create a 2x2 texture filled with color
                        Texture2D texture = new Texture2D(2, 2);
                        for (int y = 0; y < texture.height; y++)
                        {
                            for (int x = 0; x < texture.width; x++)
                            {
                                texture.SetPixel(x, y, color);
                            }
                        }
                        texture.Apply();

                        // create a GUIStyle from texture
                        guiStyle = new GUIStyle();
                        guiStyle.normal.background = texture;

                        // add to map
                        connTypeToGUIStyleMap[connInfo.connectivity.ConnType] = guiStyle;
                    }

                    GUI.Box(
                        new Rect(new Vector2(dragScreenPos.x - bloxelHalfSize, Screen.height - dragScreenPos.y - bloxelHalfSize),
                            new Vector2(bloxelSize, bloxelSize)),
                        GUIContent.none, guiStyle);
                }
            }
        }

        if (drawConnection)
        {
            foreach (var pos in globalConnectivityManager.connectionMap.Keys)
            {
                HashSet<IConnectivity> connSet = globalConnectivityManager.connectionMap[pos];

                // Positions whose connection set is empty are skipped.
                if (connSet.Count == 0)
                {
                    continue;
                }

                // The world position is projected with the first camera in Camera.allCameras.
                var screenPos = Camera.allCameras[0].WorldToScreenPoint(pos.Position);

                // Connection markers use an opaque black style stored in the cache under the
                // ColliderBox key.
                if (!connTypeToGUIStyleMap.TryGetValue(PhysicalT.ColliderBox, out guiStyle))
                {
                    Color color;

                    color = Color.black;
                    Texture2D texture = new Texture2D(2, 2);
                    for (int y = 0; y < texture.height; y++)
                    {
                        for (int x = 0; x < texture.width; x++)
                        {
                            texture.SetPixel(x, y, color);
                        }
                    }
                    texture.Apply();

                    // create a GUIStyle from texture
                    guiStyle = new GUIStyle();
                    guiStyle.normal.background = texture;

                    // add to map
                    connTypeToGUIStyleMap[PhysicalT.ColliderBox] = guiStyle;
                }

                GUI.Box(
                    new Rect(new Vector2(screenPos.x - bloxelHalfSize, Screen.height - screenPos.y - bloxelHalfSize),
                               new Vector2(bloxelSize, bloxelSize)),
                         GUIContent.none, guiStyle);
            }
        }
    }

    /// <summary>
    /// Update ConnectivityWorld, destroy gameObject for connectVisGO in <see cref="connectivityGOList"/>
    /// </summary>
    void OnConnectivityWorldUpdated()
    {
        // Destroys every object in connectivityGOList and then empties the list.
        foreach (GameObject connectVisGO in connectivityGOList)
        {
            Destroy(connectVisGO);
        }
        connectivityGOList.Clear();
    }

    // Use this for initialization
    private void Start()
    {
        // The handler only sets a flag, so any number of updates between frames lead to a single
        // cleanup in the next Update.
        globalConnectivityManager = GlobalConnectivityManager.Instance;

        globalConnectivityManager.onUpdated += delegate ()
        {
            mNeedUpdateConnectivityWorld = true;
        };
    }

	// Update is called once per frame
	void Update () {

        // The flag is cleared before the cleanup, so an update raised during the cleanup schedules
        // another pass.
        if (mNeedUpdateConnectivityWorld)
        {
            mNeedUpdateConnectivityWorld = false;
            OnConnectivityWorldUpdated();
        }
    }
}
