using UnityEngine;



/// <summary>

/// This script lets a weapon attach itself to the specified attachment point, be it for the right hand or the left hand.

/// Simply attach it to an empty game object and reference it in your inventory system's weapon's 'attachments' array.

/// </summary>



[AddComponentMenu("NGUI/Examples/Item Attachment Point")]

public class InvAttachmentPoint : MonoBehaviour

{
	public InvBaseItem.Slot slot;



	GameObject mPrefab;

	GameObject mChild;


	/// <summary>

	/// Destroy the current child and instantiate a new child to go along with the equipped weapon.

	/// </summary>


	public GameObject Attach (GameObject prefab)
    {



		// The same prefab again keeps the current child and returns it. A different prefab
		// replaces the child, and a null prefab only removes it.
		if (mPrefab != prefab)
        {

			mPrefab = prefab;

			if (mChild != null)
				Destroy(mChild);


			

			if (mPrefab != null)

			{

				Transform t = transform;



				mChild = Instantiate(mPrefab, t.position, t.rotation) as GameObject;



				// The child's local transform is reset after parenting, so it sits exactly on the
				// point, turns with it and takes its scale. Any offset or scale on the prefab root
				// is discarded.
				Transform c = mChild.transform;

				c.parent = t;

				c.localPosition = Vector3.zero;

				c.localRotation = Quaternion.identity;

				c.localScale = Vector3.one;
            }
        }
        return mChild;
	}
}
