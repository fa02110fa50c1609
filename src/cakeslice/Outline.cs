using cakeslice;
using UnityEngine;

namespace cakeslice
{
    /// <summary>
    /// Awake and OnEnable also run in the editor, so outlines register with the effect manager
    /// outside play mode too.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(Renderer))]  // Make outliner require a renderer component
    public class Outline : MonoBehaviour
    {
        // The color index of the outline
        public int color;

        public bool eraseRenderer;

        // Public read-only accessor of the outline's mesh renderer
        public Renderer Renderer { get; private set; }

        private void Awake()
        {
            // Get the renderer of the selected object, so we can determine when to render the outline.
            Renderer = GetComponent<Renderer>();
        }

        private void OnEnable()
        {
            // Add this outline object to the singleton effect manager
            if (OutlineEffect.Instance != null)
            {
                // This registers only when the manager already exists; an outline enabled before
                // it is not added by this call.
                OutlineEffect.Instance.AddOutline(this);
            }
        }

        private void OnDisable()
        {
            // Remove this outline object from the singleton effect manager
            if (OutlineEffect.Instance != null)
            {
                OutlineEffect.Instance.RemoveOutline(this);
            }
        }
    }
}
