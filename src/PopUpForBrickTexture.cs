using UnityEngine;

/// <summary>
/// Popup menu of a brick picture in the palette. The picture that was clicked last is the one the
/// menu acts on.
/// </summary>
public class PopUpForBrickTexture : MonoBehaviour
{
	public static BucketItem CurrentItem { get; set; }
}
