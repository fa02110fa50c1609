using UnityEngine;

/// <summary>
/// A connection as seen on the screen by GlobalConnectivityManager's snapping: the connection and
/// where it shows (x and y in pixels, z the depth from the camera).
/// </summary>
public class ConnectivityInfo
{
	public IConnectivity connectivity;

	public Vector3 screenPosition;

	public ConnectivityInfo(IConnectivity connectivity, Vector3 screenPosition)
	{
		this.connectivity = connectivity;
		this.screenPosition = screenPosition;
	}
}
