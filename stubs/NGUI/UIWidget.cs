// Stands in for NGUI's UIWidget: a rectangle of a given size, pivot, depth and colour placed by its
// transform and anchors. Plain stand-in, only the members the program calls; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public delegate void OnDimensionsChanged ();

	/// <summary>Called when the width or height changes.</summary>
	public OnDimensionsChanged onChange;

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public bool autoResizeBoxCollider = false;
	public bool hideIfOffScreen = false;

	public int width
	{
		get { return mWidth; }
		set
		{
			int min = minWidth;
			if (value < min) value = min;

			if (mWidth != value)
			{
				mWidth = value;
				KeepAnchorsWhereTheyAre(true, false);
				DimensionsChanged();
			}
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			int min = minHeight;
			if (value < min) value = min;

			if (mHeight != value)
			{
				mHeight = value;
				KeepAnchorsWhereTheyAre(false, true);
				DimensionsChanged();
			}
		}
	}

	public Color color
	{
		get { return mColor; }
		set
		{
			// NGUI tells Invalidate whether the alpha changed; this stub always passes true.
			if (mColor != value)
			{
				mColor = value;
				Invalidate(true);
			}
		}
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			if (mColor.a != value)
			{
				mColor.a = value;
				Invalidate(true);
			}
		}
	}

	public bool isVisible { get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; } }

	/// <summary>Changing the pivot keeps the rectangle where it is on screen.</summary>
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot != value)
			{
				Vector3 before = worldCorners[0];
				mPivot = value;
				mChanged = true;
				Vector3 after = worldCorners[0];

				Transform t = cachedTransform;
				Vector3 pos = t.position;
				float z = t.localPosition.z;
				pos.x += (before.x - after.x);
				pos.y += (before.y - after.y);
				t.position = pos;

				pos = t.localPosition;
				pos.x = Mathf.Round(pos.x);
				pos.y = Mathf.Round(pos.y);
				pos.z = z;
				t.localPosition = pos;
			}
		}
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth != value)
			{
				mDepth = value;
				mChanged = true;
			}
		}
	}

	/// <summary>
	/// This stub searches the parents again on every read. NGUI's UIWidget caches the panel it
	/// finds.
	/// </summary>
	public UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(gameObject); } }

	/// <summary>The depth that decides which widget takes the mouse: the panel's depth first, then the widget's.</summary>
	public int raycastDepth
	{
		get
		{
			UIPanel p = panel;
			return (p != null) ? mDepth + p.depth * 1000 : mDepth;
		}
	}

	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	public virtual int minWidth { get { return 2; } }
	public virtual int minHeight { get { return 2; } }

	/// <summary>
	/// The setters here ignore the value. In NGUI's UIWidget, these setters throw
	/// NotImplementedException on a widget type that has no texture or material of its own.
	/// </summary>
	public virtual Texture mainTexture { get { return null; } set { } }
	public virtual Material material { get { return null; } set { } }

	/// <summary>Left, bottom, right and top of the rectangle in its own space.</summary>
	public virtual Vector4 drawingDimensions
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
		}
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;

			return new Vector3[]
			{
				new Vector3(x0, y0, 0f),
				new Vector3(x0, y1, 0f),
				new Vector3(x1, y1, 0f),
				new Vector3(x1, y0, 0f),
			};
		}
	}

	public virtual Vector2 localSize
	{
		get
		{
			Vector3[] cr = localCorners;
			return cr[2] - cr[0];
		}
	}

	public Vector3 localCenter
	{
		get
		{
			Vector3[] cr = localCorners;
			return Vector3.Lerp(cr[0], cr[2], 0.5f);
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector3[] cr = localCorners;
			Transform t = cachedTransform;
			for (int i = 0; i < 4; ++i) cr[i] = t.TransformPoint(cr[i]);
			return cr;
		}
	}

	public Vector3 worldCenter { get { return cachedTransform.TransformPoint(localCenter); } }

	public virtual void MarkAsChanged ()
	{
		mChanged = true;
	}

	protected virtual void DimensionsChanged ()
	{
		MarkAsChanged();
		if (autoResizeBoxCollider) ResizeCollider();
		if (onChange != null) onChange();
	}

	/// <summary>Fits the box collider on this object to the rectangle.</summary>
	public void ResizeCollider ()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null) return;

		Vector4 d = drawingDimensions;
		Vector3 c = box.center;
		box.center = new Vector3((d.x + d.z) * 0.5f, (d.y + d.w) * 0.5f, c.z);
		box.size = new Vector3(d.z - d.x, d.w - d.y, 0f);
	}

	public Bounds CalculateBounds () { return CalculateBounds(null); }

	/// <summary>The rectangle's bounds in relativeParent's space (its own space when null).</summary>
	public Bounds CalculateBounds (Transform relativeParent)
	{
		if (relativeParent == null)
		{
			Vector3[] corners = localCorners;
			Bounds b = new Bounds(corners[0], Vector3.zero);
			for (int j = 1; j < 4; ++j) b.Encapsulate(corners[j]);
			return b;
		}
		else
		{
			Vector3[] corners = worldCorners;
			Bounds b = new Bounds(relativeParent.InverseTransformPoint(corners[0]), Vector3.zero);
			for (int j = 1; j < 4; ++j) b.Encapsulate(relativeParent.InverseTransformPoint(corners[j]));
			return b;
		}
	}

	public override Vector3[] GetSides (Transform relativeTo)
	{
		Vector2 offset = pivotOffset;
		float x0 = -offset.x * mWidth;
		float y0 = -offset.y * mHeight;
		float x1 = x0 + mWidth;
		float y1 = y0 + mHeight;
		float cx = (x0 + x1) * 0.5f;
		float cy = (y0 + y1) * 0.5f;

		Transform trans = cachedTransform;
		Vector3[] sides = new Vector3[]
		{
			trans.TransformPoint(new Vector3(x0, cy, 0f)),
			trans.TransformPoint(new Vector3(cx, y1, 0f)),
			trans.TransformPoint(new Vector3(x1, cy, 0f)),
			trans.TransformPoint(new Vector3(cx, y0, 0f)),
		};

		if (relativeTo != null)
			for (int i = 0; i < 4; ++i)
				sides[i] = relativeTo.InverseTransformPoint(sides[i]);
		return sides;
	}

	/// <summary>
	/// Places the rectangle: x and y are its bottom-left corner in the parent's space. Anchored sides take
	/// offsets that keep it there.
	/// </summary>
	public override void SetRect (float x, float y, float width, float height)
	{
		Vector2 po = pivotOffset;

		float fx = Mathf.Lerp(x, x + width, po.x);
		float fy = Mathf.Lerp(y, y + height, po.y);

		int finalWidth = Mathf.FloorToInt(width + 0.5f);
		int finalHeight = Mathf.FloorToInt(height + 0.5f);

		if (po.x == 0.5f) finalWidth = ((finalWidth >> 1) << 1);
		if (po.y == 0.5f) finalHeight = ((finalHeight >> 1) << 1);

		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Floor(fx + 0.5f);
		pos.y = Mathf.Floor(fy + 0.5f);

		if (finalWidth < minWidth) finalWidth = minWidth;
		if (finalHeight < minHeight) finalHeight = minHeight;

		t.localPosition = pos;
		this.width = finalWidth;
		this.height = finalHeight;

		if (isAnchored)
		{
			t = t.parent;

			if (leftAnchor.target != null) leftAnchor.SetHorizontal(t, x);
			if (rightAnchor.target != null) rightAnchor.SetHorizontal(t, x + width);
			if (bottomAnchor.target != null) bottomAnchor.SetVertical(t, y);
			if (topAnchor.target != null) topAnchor.SetVertical(t, y + height);
		}
	}

	public void SetDimensions (int w, int h)
	{
		width = w;
		height = h;
	}

	/// <summary>After a size change made by hand, moves the anchor offsets so that anchoring keeps it.</summary>
	void KeepAnchorsWhereTheyAre (bool horizontal, bool vertical)
	{
		if (!isAnchored) return;

		Vector2 po = pivotOffset;
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		float x0 = pos.x - po.x * mWidth;
		float y0 = pos.y - po.y * mHeight;
		Transform p = t.parent;

		if (horizontal)
		{
			if (leftAnchor.target != null) leftAnchor.SetHorizontal(p, x0);
			if (rightAnchor.target != null) rightAnchor.SetHorizontal(p, x0 + mWidth);
		}

		if (vertical)
		{
			if (bottomAnchor.target != null) bottomAnchor.SetVertical(p, y0);
			if (topAnchor.target != null) topAnchor.SetVertical(p, y0 + mHeight);
		}
	}

	protected override void OnAnchor ()
	{
		float lt, bt, rt, tt;
		Transform trans = cachedTransform;
		Transform parent = trans.parent;
		Vector3 pos = trans.localPosition;
		Vector2 pvt = pivotOffset;

		if (leftAnchor.target != null)
		{
			Vector3[] sides = leftAnchor.GetSides(parent);
			if (sides != null) lt = NGUIMath.Lerp(sides[0].x, sides[2].x, leftAnchor.relative) + leftAnchor.absolute;
			else lt = GetLocalPos(leftAnchor, parent).x + leftAnchor.absolute;
		}
		else lt = pos.x - pvt.x * mWidth;

		if (rightAnchor.target != null)
		{
			Vector3[] sides = rightAnchor.GetSides(parent);
			if (sides != null) rt = NGUIMath.Lerp(sides[0].x, sides[2].x, rightAnchor.relative) + rightAnchor.absolute;
			else rt = GetLocalPos(rightAnchor, parent).x + rightAnchor.absolute;
		}
		else rt = pos.x - pvt.x * mWidth + mWidth;

		if (bottomAnchor.target != null)
		{
			Vector3[] sides = bottomAnchor.GetSides(parent);
			if (sides != null) bt = NGUIMath.Lerp(sides[3].y, sides[1].y, bottomAnchor.relative) + bottomAnchor.absolute;
			else bt = GetLocalPos(bottomAnchor, parent).y + bottomAnchor.absolute;
		}
		else bt = pos.y - pvt.y * mHeight;

		if (topAnchor.target != null)
		{
			Vector3[] sides = topAnchor.GetSides(parent);
			if (sides != null) tt = NGUIMath.Lerp(sides[3].y, sides[1].y, topAnchor.relative) + topAnchor.absolute;
			else tt = GetLocalPos(topAnchor, parent).y + topAnchor.absolute;
		}
		else tt = pos.y - pvt.y * mHeight + mHeight;

		Vector3 newPos = new Vector3(Mathf.Lerp(lt, rt, pvt.x), Mathf.Lerp(bt, tt, pvt.y), pos.z);
		newPos.x = Mathf.Round(newPos.x);
		newPos.y = Mathf.Round(newPos.y);

		int w = Mathf.FloorToInt(rt - lt + 0.5f);
		int h = Mathf.FloorToInt(tt - bt + 0.5f);

		if (w < minWidth) w = minWidth;
		if (h < minHeight) h = minHeight;

		if ((pos - newPos).sqrMagnitude > 0.001f)
		{
			cachedTransform.localPosition = newPos;
			mChanged = true;
		}

		if (mWidth != w || mHeight != h)
		{
			mWidth = w;
			mHeight = h;
			DimensionsChanged();
		}
	}
}
