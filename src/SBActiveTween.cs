using UnityEngine;

/// <summary>
/// Hides its object a short while after IsSetToTween is set, unless it is cleared again first
/// (for example a sub-menu that stays while the pointer moves from its opener onto it).
/// </summary>
public class SBActiveTween : MonoBehaviour
{
	/// <summary>
	/// Seconds between IsSetToTween and hiding.
	/// </summary>
	public float delay = 0.3f;

	bool mIsSetToTween = false;
	float mElapsed = 0f;

	public bool IsSetToTween
	{
		get { return mIsSetToTween; }
		set
		{
			mIsSetToTween = value;
			mElapsed = 0f;
		}
	}

	void Update()
	{
		if (!mIsSetToTween) return;

		mElapsed += Time.unscaledDeltaTime;
		if (mElapsed >= delay)
		{
			mIsSetToTween = false;
			gameObject.SetActive(false);
		}
	}
}
