/*
 * Keeps a static handle to the live overlay panel and uses it to place window prefabs and to stack
 * full-panel shadow sprites. Start registers the instance and loads the shared shadow prefab once,
 * and OnDestroy clears the handle, after which ShowShadow and HideShadow return early. ShowShadow
 * queues a new shadow and HideShadow destroys the oldest, so calls should be paired.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelForOverlay : MonoBehaviour
{
    /// <summary>
    /// Loaded by the first Start and shared by all instances; stays null if the resource is
    /// missing.
    /// </summary>
    public static GameObject Prefab_Shadow;

    public static PanelForOverlay Current = null;
    private Queue<GameObject> m_GameObjectQueue_shadows;

    public static bool IsShowingShadow
    {
        get;
        set;
    }

    void Start()
    {
        Current = this;

        m_GameObjectQueue_shadows = new Queue<GameObject>();

        if (Prefab_Shadow == null)
        {
            Prefab_Shadow = Resources.Load("UI Elements/shadow") as GameObject;
        }
    }

    void OnDestroy()
    {
        Current = null;
    }

    /// <summary>
    /// Makes a window from its prefab under the overlay panel, when there is one, at the panel's
    /// centre and scale.
    /// </summary>
    public static GameObject InstantiateWindow(string prefabPath)
    {
        GameObject go = Instantiate(Resources.Load(prefabPath)) as GameObject;
        GameObject overlayObj = GameObject.Find("PanelForOverlay");
        if (overlayObj != null)
            go.transform.SetParent(overlayObj.transform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    public static void ShowShadow()
    {
        if (Current == null)
        {
            return;
        }

        if (Prefab_Shadow != null)
        {
            GameObject goShadow = Instantiate(Prefab_Shadow);
            goShadow.transform.SetParent(Current.transform);
            goShadow.transform.localScale = Vector3.one;

            UISprite component = goShadow.GetComponent<UISprite>();
            // Anchoring all four edges to the panel with zero offsets stretches the shadow over
            // the whole panel, and OnUpdate keeps it fitted if the panel resizes.
            component.leftAnchor.target = component.rightAnchor.target = component.topAnchor.target = component.bottomAnchor.target = Current.transform;
            component.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
            component.rightAnchor.absolute = component.leftAnchor.absolute = 0;
            component.topAnchor.absolute = component.bottomAnchor.absolute = 0;

            Current.m_GameObjectQueue_shadows.Enqueue(goShadow);
        }

        // Set even when no prefab was loaded, so the flag can be true with nothing shown.
        IsShowingShadow = true;
    }

    public static void HideShadow()
    {
        if (Current == null)
        {
            return;
        }

        if (Current.m_GameObjectQueue_shadows.Count != 0)
        {
            // Removes only the oldest shadow, yet the flag below turns false even if others remain
            // queued.
            Destroy(Current.m_GameObjectQueue_shadows.Dequeue());
        }

        IsShowingShadow = false;
    }
}
