using UnityEngine;

/// <summary>
/// The arrow palette of the step preview that moves a buffer exchange: six arrows along the
/// axes around targetPosition. The caller hands in the pointer ray; OnMouseMove tells whether
/// an arrow is under it and OnClick gives that arrow's direction.
/// </summary>
public class ActionPaletteForBufferExchange : MonoBehaviour
{
	static ActionPaletteForBufferExchange current = null;

	static readonly Vector3[] s_directions = new Vector3[] {
		Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back
	};

	const float ArrowLength = 4f;
	const float ArrowThickness = 1f;
	const float ArrowDistance = 6f;

	public Ray targetRay;
	public Vector3 targetPosition;
	public Quaternion targetRotation = Quaternion.identity;

	Transform[] m_arrows;
	int m_hoveredArrow = -1;

	public static bool IsInstantiated { get { return current != null; } }

	public static ActionPaletteForBufferExchange Instace
	{
		get
		{
			if (current == null)
			{
				GameObject go = new GameObject("Action Palette For Buffer Exchange");
				current = go.AddComponent<ActionPaletteForBufferExchange>();
				current.createArrows();
			}
			return current;
		}
	}

	void createArrows()
	{
		m_arrows = new Transform[s_directions.Length];
		for (int i = 0; i < s_directions.Length; i++)
		{
			GameObject arrow = new GameObject("Arrow " + s_directions[i]);
			arrow.transform.SetParent(transform);
			BoxCollider collider = arrow.AddComponent<BoxCollider>();
			Vector3 d = s_directions[i];
			collider.size = new Vector3(
				Mathf.Abs(d.x) > 0 ? ArrowLength : ArrowThickness,
				Mathf.Abs(d.y) > 0 ? ArrowLength : ArrowThickness,
				Mathf.Abs(d.z) > 0 ? ArrowLength : ArrowThickness);
			m_arrows[i] = arrow.transform;
		}
	}

	/// <summary>
	/// Puts the palette at targetPosition with targetRotation; the arrows sit further out and
	/// grow with zoomDistance.
	/// </summary>
	public void repositionTranslationGuide(float zoomDistance)
	{
		transform.position = targetPosition;
		transform.rotation = targetRotation;
		for (int i = 0; i < m_arrows.Length; i++)
		{
			m_arrows[i].localRotation = Quaternion.identity;
			m_arrows[i].localScale = Vector3.one * zoomDistance;
			m_arrows[i].localPosition = s_directions[i] * ArrowDistance * zoomDistance;
		}
	}

	/// <summary>
	/// True while targetRay points at an arrow; the nearest arrow hit is remembered for OnClick.
	/// </summary>
	public bool OnMouseMove()
	{
		m_hoveredArrow = -1;
		float nearest = float.MaxValue;
		for (int i = 0; i < m_arrows.Length; i++)
		{
			RaycastHit hit;
			BoxCollider collider = m_arrows[i].GetComponent<BoxCollider>();
			if (collider != null && collider.Raycast(targetRay, out hit, float.MaxValue) && hit.distance < nearest)
			{
				nearest = hit.distance;
				m_hoveredArrow = i;
			}
		}
		return m_hoveredArrow >= 0;
	}

	/// <summary>
	/// The direction of the arrow under the pointer, turned by targetRotation; false when none.
	/// </summary>
	public bool OnClick(out Vector3 direction)
	{
		if (!OnMouseMove())
		{
			direction = Vector3.zero;
			return false;
		}
		direction = targetRotation * s_directions[m_hoveredArrow];
		return true;
	}

	void OnDestroy()
	{
		if (current == this)
			current = null;
	}

	public static void Destroy()
	{
		if (current != null)
		{
			GameObject.DestroyImmediate(current.gameObject);
		}
		current = null;
	}
}
