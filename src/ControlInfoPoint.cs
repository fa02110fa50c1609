using UnityEngine;

/// <summary>
/// A marker the connect tool shows at a connection point (a cube or a sphere) or along a length
/// of one (a cylinder from Position towards -direction). Markers of the first-picked connection
/// (isFrom) have their own colour; Highlight marks the one nearest the cursor. They sit on the
/// "Ignore Raycast" layer so that picking parts passes through them.
/// </summary>
public class ControlInfoPoint : MonoBehaviour
{
	private const int IGNORE_RAYCAST_LAYER = 2;

	private static readonly Color s_normalColor = new Color(1f, 0.85f, 0f, 0.6f);
	private static readonly Color s_fromColor = new Color(0.2f, 0.8f, 0.2f, 0.8f);
	private static readonly Color s_highlightColor = new Color(1f, 0.2f, 0.1f, 1f);

	/// <summary>
	/// The connection the marker stands for.
	/// </summary>
	public IConnectivity Conn { get; set; }

	/// <summary>
	/// The point the marker was placed at, in the world.
	/// </summary>
	public Vector3 Position { get; private set; }

	public static ControlInfoPoint InstantiateCube(Vector3 position, bool isFrom)
	{
		return instantiate(PrimitiveType.Cube, position, position, Quaternion.identity, Vector3.one * 4f, isFrom);
	}

	public static ControlInfoPoint InstantiateSphere(Vector3 position, bool isFrom)
	{
		return instantiate(PrimitiveType.Sphere, position, position, Quaternion.identity, Vector3.one * 4f, isFrom);
	}

	public static ControlInfoPoint InstantiateCylinder(Vector3 position, float length, Vector3 direction, bool isFrom)
	{
		return instantiateCylinder(position, length, direction, 3f, isFrom);
	}

	public static ControlInfoPoint InstantiateThinCylinder(Vector3 position, float length, Vector3 direction, bool isFrom)
	{
		return instantiateCylinder(position, length, direction, 1f, isFrom);
	}

	/// <summary>
	/// A primitive cylinder is 2 high along y about its centre, so it is scaled by half the
	/// length and centred half the length from position.
	/// </summary>
	private static ControlInfoPoint instantiateCylinder(Vector3 position, float length, Vector3 direction, float diameter, bool isFrom)
	{
		Vector3 dir = direction.normalized;
		return instantiate(PrimitiveType.Cylinder,
			position,
			position - dir * (length / 2f),
			Quaternion.FromToRotation(Vector3.up, dir),
			new Vector3(diameter, length / 2f, diameter),
			isFrom);
	}

	private static ControlInfoPoint instantiate(PrimitiveType type, Vector3 position, Vector3 center, Quaternion rotation, Vector3 scale, bool isFrom)
	{
		GameObject go = GameObject.CreatePrimitive(type);
		go.name = "ControlInfoPoint";
		go.layer = IGNORE_RAYCAST_LAYER;
		go.transform.position = center;
		go.transform.rotation = rotation;
		go.transform.localScale = scale;

		ControlInfoPoint point = go.AddComponent<ControlInfoPoint>();
		point.Position = position;
		point.setColor(isFrom ? s_fromColor : s_normalColor);
		return point;
	}

	private void setColor(Color color)
	{
		Renderer renderer = GetComponent<Renderer>();
		if (renderer != null)
		{
			renderer.material.color = color;
		}
	}

	public void Highlight()
	{
		setColor(s_highlightColor);
	}
}
