// Stands in for NGUI's UIButtonMessage: a prefab's way to wire a button to a method of another object.
// A click on its object sends the message functionName to target (its own object when none), with the
// clicked object as the argument, as SendMessage does (a method without parameters takes it too).
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick ()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		(target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
