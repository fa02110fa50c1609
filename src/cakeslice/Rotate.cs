using UnityEngine;

namespace cakeslice
{
    public class Rotate : MonoBehaviour
    {
        private float timer;
        private const float time = 1f;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Spins at 20 degrees per second about the object's own up axis, whatever the frame
            // rate.
            transform.Rotate(Vector3.up, Time.deltaTime * 20f);

            timer -= Time.deltaTime;
            if (timer < 0f)
            {
                timer = time;
            }
        }
    }
}
