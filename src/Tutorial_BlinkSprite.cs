/*
 * Creates a sprite from a Resources prefab on top of a given widget and keeps every live instance
 * in a static list, so DestroyAll can remove them together.
 */
using UnityEngine ;
using System.Collections.Generic ;

public class Tutorial_BlinkSprite : MonoBehaviour 
{
	static List<GameObject> objectList = new List<GameObject> () ;
		
	public static Tutorial_BlinkSprite Instantiate (UIWidget targetWidget)
	{
		Object resource = Resources.Load ("Tutorial/Tutorial_BlinkSprite") ;
		GameObject obj = Instantiate(resource) as GameObject ;
		
		Tutorial_BlinkSprite script = obj.GetComponent<Tutorial_BlinkSprite> () ;
		
		obj.GetComponent<UISprite> ().width = targetWidget.width ;
		obj.GetComponent<UISprite> ().height = targetWidget.height ;
		
		// One above the target's depth so the sprite draws over it.
		obj.GetComponent<UISprite> ().depth = targetWidget.depth + 1 ;
		obj.transform.SetParent (targetWidget.transform) ;
		
		obj.transform.localScale = Vector3.one ;
		obj.transform.position = targetWidget.transform.position ;
		
		objectList.Add (obj) ;
		
		return script ;
	}

	void OnDestroy ()
	{
		objectList.Remove (this.gameObject) ;
	}
	
	public static void DestroyAll ()
	{
		foreach (GameObject obj in objectList)
		{
			Destroy(obj);
		}
	}
}
