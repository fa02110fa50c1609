/*
 * Component that caches the DrawableElement on its own game object at Start.
 */
using UnityEngine;

public class FlexibleNode : MonoBehaviour
{
	DrawableElement de;

	void Start ()
	{
		de = GetComponent<DrawableElement> ();
	}
}
