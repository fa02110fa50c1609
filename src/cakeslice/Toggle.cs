using UnityEngine;

namespace cakeslice
{
    public class Toggle : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.K))
            {
                // Each K press flips this object's Outline component, which must be present.
                GetComponent<Outline>().enabled = !GetComponent<Outline>().enabled;
            }
        }
    }
}
