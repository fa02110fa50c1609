using UnityEngine;

/// <summary>
/// A turning circle with a short text, shown over everything while a window prepares its work.
/// Show opens it (or changes its text), Hide closes it.
/// </summary>
public class ProgressCircular : MonoBehaviour
{
	private static ProgressCircular current = null;

	// degrees a second
	private const float TurnSpeed = 360f;

	public UILabel m_label;
	public UISprite m_circle;

	public static void Show(string text)
	{
		if (current == null)
		{
			GameObject obj = Instantiate(Resources.Load("Dialogs/ProgressCircular")) as GameObject;
			current = obj.GetComponent<ProgressCircular>();

			GameObject overlayObj = GameObject.Find("PanelForOverlay");
			if (overlayObj != null)
			{
				obj.transform.parent = overlayObj.transform;
			}
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
		}
		current.m_label.text = text;
	}

	public static void Hide()
	{
		if (current == null)
		{
			return;
		}
		Destroy(current.gameObject);
		current = null;
	}

	private void Update()
	{
		m_circle.transform.Rotate(0f, 0f, -TurnSpeed * Time.unscaledDeltaTime);
	}

	private void OnDestroy()
	{
		if (current == this)
		{
			current = null;
		}
	}
}
