/*
 * Fades the alpha of the OutlineEffect's first line colour between 0 and 1 at one unit per second,
 * reversing direction at each end. Each frame it pushes the new colour to the effect's materials.
 */
using UnityEngine;

namespace cakeslice
{
    public class OutlineAnimation : MonoBehaviour
    {
        private bool pingPong;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            var color = GetComponent<OutlineEffect>().lineColor0;

            if (pingPong)
            {
                color.a += Time.deltaTime;
                if (color.a >= 1f)
                {
                    pingPong = false;
                }
            }
            else
            {
                color.a -= Time.deltaTime;
                if (color.a <= 0f)
                {
                    pingPong = true;
                }
            }
            // Clamping keeps alpha within 0 to 1 when a frame's step overshoots a limit.
            color.a = Mathf.Clamp01(color.a);

            GetComponent<OutlineEffect>().lineColor0 = color;
            GetComponent<OutlineEffect>().UpdateMaterialsPublicProperties();
        }
    }
}
