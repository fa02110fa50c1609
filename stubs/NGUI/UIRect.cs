// Stands in for NGUI's UIRect: the base of widgets and panels, with four anchors that tie the rectangle's
// sides to other objects. Plain stand-in, only the members the program calls; nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint () { }
		public AnchorPoint (float relative) { this.relative = relative; }

		/// <summary>The rectangle on the target, if it has one.</summary>
		public UIRect rect { get { return (target != null) ? target.GetComponent<UIRect>() : null; } }

		public void Set (float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		public void Set (Transform target, float relative, float absolute)
		{
			this.target = target;
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		/// <summary>Keeps the side where it is (localPos in the parent's space) by working out the absolute offset.</summary>
		public void SetHorizontal (Transform parent, float localPos)
		{
			UIRect r = rect;

			if (r != null)
			{
				Vector3[] sides = r.GetSides(parent);
				float targetPos = Mathf.Lerp(sides[0].x, sides[2].x, relative);
				absolute = Mathf.FloorToInt(localPos - targetPos + 0.5f);
			}
			else
			{
				Vector3 targetPos = target.position;
				if (parent != null) targetPos = parent.InverseTransformPoint(targetPos);
				absolute = Mathf.FloorToInt(localPos - targetPos.x + 0.5f);
			}
		}

		public void SetVertical (Transform parent, float localPos)
		{
			UIRect r = rect;

			if (r != null)
			{
				Vector3[] sides = r.GetSides(parent);
				float targetPos = Mathf.Lerp(sides[3].y, sides[1].y, relative);
				absolute = Mathf.FloorToInt(localPos - targetPos + 0.5f);
			}
			else
			{
				Vector3 targetPos = target.position;
				if (parent != null) targetPos = parent.InverseTransformPoint(targetPos);
				absolute = Mathf.FloorToInt(localPos - targetPos.y + 0.5f);
			}
		}

		/// <summary>The target rectangle's sides (left, top, right, bottom) in relativeTo's space, or null.</summary>
		public Vector3[] GetSides (Transform relativeTo)
		{
			UIRect r = rect;
			return (r != null) ? r.GetSides(relativeTo) : null;
		}
	}

	public enum AnchorUpdate
	{
		OnEnable,
		OnUpdate,
		OnStart,
		/// <summary>Follows the anchor targets whenever they move or resize.</summary>
		OnUpdateParentAnchors,
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	public delegate void OnUpdateParentAnchors ();

	/// <summary>Called when following the anchors has moved or resized the rectangle.</summary>
	public OnUpdateParentAnchors onUpdateParentAnchors;

	[System.NonSerialized] protected bool mChanged = true;
	[System.NonSerialized] protected bool mUpdateAnchors = true;
	[System.NonSerialized] protected int mUpdateFrame = -1;
	[System.NonSerialized] bool mAnchoring = false;

	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }

	/// <summary>The nearest rectangle above this one.</summary>
	public UIRect parent { get { Transform p = cachedTransform.parent; return (p != null) ? NGUITools.FindInParents<UIRect>(p) : null; } }

	public UIRoot root { get { return NGUITools.FindInParents<UIRoot>(gameObject); } }

	public bool isAnchored { get { return leftAnchor.target != null || rightAnchor.target != null || topAnchor.target != null || bottomAnchor.target != null; } }
	public virtual bool isAnchoredHorizontally { get { return leftAnchor.target != null || rightAnchor.target != null; } }
	public virtual bool isAnchoredVertically { get { return bottomAnchor.target != null || topAnchor.target != null; } }

	public abstract float alpha { get; set; }

	/// <summary>Alpha times the alpha of every rectangle above.</summary>
	public virtual float finalAlpha
	{
		get
		{
			UIRect p = parent;
			return (p != null) ? alpha * p.finalAlpha : alpha;
		}
	}

	public abstract Vector3[] localCorners { get; }
	public abstract Vector3[] worldCorners { get; }

	public virtual bool canBeAnchored { get { return true; } }

	public virtual void Invalidate (bool includeChildren)
	{
		mChanged = true;

		if (includeChildren)
		{
			UIRect[] rects = GetComponentsInChildren<UIRect>();
			for (int i = 0; i < rects.Length; ++i)
				if (rects[i] != this) rects[i].Invalidate(false);
		}
	}

	/// <summary>The sides (left, top, right, bottom) in relativeTo's space.</summary>
	public virtual Vector3[] GetSides (Transform relativeTo)
	{
		Vector3[] corners = worldCorners;
		Vector3[] sides = new Vector3[4];
		sides[0] = Vector3.Lerp(corners[0], corners[1], 0.5f);
		sides[1] = Vector3.Lerp(corners[1], corners[2], 0.5f);
		sides[2] = Vector3.Lerp(corners[2], corners[3], 0.5f);
		sides[3] = Vector3.Lerp(corners[3], corners[0], 0.5f);

		if (relativeTo != null)
			for (int i = 0; i < 4; ++i)
				sides[i] = relativeTo.InverseTransformPoint(sides[i]);
		return sides;
	}

	protected Vector3 GetLocalPos (AnchorPoint ac, Transform trans)
	{
		if (trans == null) return ac.target.position;
		return trans.InverseTransformPoint(ac.target.position);
	}

	protected virtual void OnEnable ()
	{
		mUpdateFrame = -1;
		if (updateAnchors == AnchorUpdate.OnEnable) mUpdateAnchors = true;
		OnInit();
	}

	protected virtual void OnInit () { mChanged = true; }

	protected virtual void OnDisable () { }

	protected virtual void Awake () { }

	protected void Start ()
	{
		OnStart();
	}

	protected virtual void OnStart () { }

	/// <summary>
	/// Follows the anchors as set by updateAnchors (every frame, once at start or once when enabled), then
	/// does the rectangle's own work.
	/// </summary>
	public void Update ()
	{
		int frame = Time.frameCount;

		if (mUpdateFrame != frame)
		{
			mUpdateFrame = frame;

			if (updateAnchors == AnchorUpdate.OnUpdate || updateAnchors == AnchorUpdate.OnUpdateParentAnchors || mUpdateAnchors)
			{
				mUpdateAnchors = false;
				UpdateAnchors();
			}
			OnUpdate();
		}
	}

	protected virtual void OnUpdate () { }

	/// <summary>Moves and resizes the rectangle after its anchor targets.</summary>
	public void UpdateAnchors ()
	{
		if (!isAnchored || mAnchoring) return;
		mAnchoring = true;

		try
		{
			UpdateTarget(leftAnchor);
			UpdateTarget(rightAnchor);
			UpdateTarget(bottomAnchor);
			UpdateTarget(topAnchor);

			Vector3 pos = cachedTransform.localPosition;
			Vector3[] before = localCorners;
			OnAnchor();
			Vector3[] after = localCorners;

			bool changed = (pos != cachedTransform.localPosition);
			for (int i = 0; i < 4 && !changed; ++i) changed = (before[i] != after[i]);
			if (changed && onUpdateParentAnchors != null) onUpdateParentAnchors();
		}
		finally
		{
			mAnchoring = false;
		}
	}

	/// <summary>Brings the target rectangle up to date for this frame first (once a frame, as its own Update would).</summary>
	void UpdateTarget (AnchorPoint ap)
	{
		UIRect r = ap.rect;
		if (r != null && r != this && r.mUpdateFrame != Time.frameCount) r.Update();
	}

	protected abstract void OnAnchor ();

	public void SetAnchor (Transform t)
	{
		leftAnchor.target = t;
		rightAnchor.target = t;
		topAnchor.target = t;
		bottomAnchor.target = t;

		ResetAnchors();
		UpdateAnchors();
	}

	public void SetAnchor (GameObject go)
	{
		SetAnchor((go != null) ? go.transform : null);
	}

	/// <summary>Stretches over go with the given pixel offsets from its sides.</summary>
	public void SetAnchor (GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = (go != null) ? go.transform : null;

		leftAnchor.target = t;
		rightAnchor.target = t;
		topAnchor.target = t;
		bottomAnchor.target = t;

		leftAnchor.relative = 0f;
		rightAnchor.relative = 1f;
		bottomAnchor.relative = 0f;
		topAnchor.relative = 1f;

		leftAnchor.absolute = left;
		rightAnchor.absolute = right;
		bottomAnchor.absolute = bottom;
		topAnchor.absolute = top;

		ResetAnchors();
		UpdateAnchors();
	}

	/// <summary>Anchors each side to go at a relative place (0 to 1 across go) plus a pixel offset.</summary>
	public void SetAnchor (GameObject go, float left, int leftOffset, float bottom, int bottomOffset, float right, int rightOffset, float top, int topOffset)
	{
		Transform t = (go != null) ? go.transform : null;

		leftAnchor.target = t;
		rightAnchor.target = t;
		topAnchor.target = t;
		bottomAnchor.target = t;

		leftAnchor.relative = left;
		rightAnchor.relative = right;
		bottomAnchor.relative = bottom;
		topAnchor.relative = top;

		leftAnchor.absolute = leftOffset;
		rightAnchor.absolute = rightOffset;
		bottomAnchor.absolute = bottomOffset;
		topAnchor.absolute = topOffset;

		ResetAnchors();
		UpdateAnchors();
	}

	public void SetAnchor (Transform t, float left, float bottom, float right, float top)
	{
		leftAnchor.target = t;
		rightAnchor.target = t;
		topAnchor.target = t;
		bottomAnchor.target = t;

		leftAnchor.relative = left;
		rightAnchor.relative = right;
		bottomAnchor.relative = bottom;
		topAnchor.relative = top;

		leftAnchor.absolute = 0;
		rightAnchor.absolute = 0;
		bottomAnchor.absolute = 0;
		topAnchor.absolute = 0;

		ResetAnchors();
		UpdateAnchors();
	}

	public void ResetAnchors ()
	{
		mUpdateFrame = -1;
	}

	public void ResetAndUpdateAnchors ()
	{
		ResetAnchors();
		UpdateAnchors();
	}

	public abstract void SetRect (float x, float y, float width, float height);

	/// <summary>Forgets what it knew of its parents, after being moved under another object.</summary>
	public virtual void ParentHasChanged ()
	{
		mChanged = true;
	}
}
