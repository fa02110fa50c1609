using UnityEngine;

/// <summary>
/// Panel with the result of the ADP filter. Current is the one shown, if any; the stability test
/// hides it when its own results come up.
/// </summary>
public class ADPFilterResultInfo : MonoBehaviour
{
	public static ADPFilterResultInfo Current = null;

	private void Awake()
	{
		Current = this;
	}

	private void OnDestroy()
	{
		if (Current == this)
		{
			Current = null;
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
