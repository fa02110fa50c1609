/*
 * Shows a short-lived text popup near the last UI pointer position. Show creates a single shared
 * instance under the overlay panel if none exists, moves it, fits its width to the text, and
 * restarts a countdown that Update advances until the popup destroys itself.
 */
using UnityEngine;


public class ProgressMsg : MonoBehaviour
{
    private UILabel m_text;
    public static ProgressMsg current;
    /// <summary>
    /// Countdown state is static and shared with the single instance; each Show restarts it, so
    /// calling Show("Saving", 0.5f) twice 0.3 seconds apart keeps the popup until 0.5 seconds after
    /// the second call.
    /// </summary>
    private static float _timer = 0.3f;
    private static float deltaT;

    public static ProgressMsg Instance()
    {
        GameObject popupMsg = (GameObject)GameObject.Instantiate(Resources.Load("ProgressMsg"));
        popupMsg.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        popupMsg.transform.localScale = Vector3.one;
        popupMsg.transform.localPosition = Vector3.zero;
        ProgressMsg msg = popupMsg.GetComponent<ProgressMsg>();
        msg.Init();
        return msg;
    }    

    public static void Show(string str = null, float timer=0.3f)
    {
        if (current == null)
        {
            current = Instance();
            current.gameObject.SetActive(true);
        }

        current.transform.position = UICamera.lastWorldPosition;
        current.transform.localPosition = new Vector3(Mathf.RoundToInt(current.transform.localPosition.x), Mathf.RoundToInt(current.transform.localPosition.y), Mathf.RoundToInt(current.transform.localPosition.z));

        if (str != null)
        {
            current.m_text.text = str;
            current.m_text.UpdateNGUIText();
            Vector2 size = NGUIText.CalculatePrintedSize(str);
            current.GetComponent<UIWidget>().width = (int)(size.x + 4);
        }
        _timer = timer;
        deltaT = 0; 
    }

    void OnDestroy()
    {
        current = null;
    }

    public void Init()
    {
        m_text = transform.Find("text").GetComponent<UILabel>();
    }

    // Update is called once per frame
    void Update()
    {
        deltaT += Time.deltaTime;
        if (deltaT > _timer)
        {
            Object.Destroy(gameObject);
        }
    }
}
