/*
 * Pressing M puts target into the renderer's material slot at index.
 */
using UnityEngine;

namespace cakeslice
{
    public class MaterialSwitcher : MonoBehaviour
    {
        public Material target;
        public int index;

        // Update is called once per frame
        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.M))
            {

                Material[] mats = GetComponent<Renderer>().materials;
                mats[index] = target;
                // Writing the array back through materials is what applies the change.
                GetComponent<Renderer>().materials = mats;
            }
        }
    }
}
