/*
 * Runs four PreferenceTest checks when the component starts, logging a message for each one that
 * returns false; a failure does not stop the later checks.
 */
using UnityEngine ;


public class TestMain : MonoBehaviour 
{
	// Use this for initialization

	void Start () 
	{
		if (!PreferenceTest.Instance.WindowSize ()) {
			Debug.Log ("Fail to Test: PreferenceTest.Instance.WindowSize ()") ;
		}
		if (!PreferenceTest.Instance.LayoutInfo ()) {
			Debug.Log ("Fail to Test: PreferenceTest.Instance.LayoutInfo ()") ;
		}
		if (!PreferenceTest.Instance.ViewportLayoutInfo ()) {
			Debug.Log ("Fail to Test: PreferenceTest.Instance.ViewportLayoutInfo ()") ;
		}
		if (!PreferenceTest.Instance.PathInfo ()) {
			Debug.Log ("Fail to Test: PreferenceTest.Instance.PathInfo ()") ;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
