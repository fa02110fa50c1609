// Stands in for NGUI's UIPanel and UIRoot: the panel holds widgets, a depth and an optional clipping
// region; the root scales the interface to the screen. Plain stand-in, only what the program calls.
using System.Collections.Generic;
using UnityEngine;

public class UIDrawCall
{
	public enum Clipping
	{
		None = 0,
		TextureMask = 1,
		SoftClip = 3,
		ConstrainButDontClip = 4,
	}
}

public class UIPanel : UIRect
{
	static public List<UIPanel> list = new List<UIPanel>();

	[SerializeField] float mAlpha = 1f;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;
	[SerializeField] int mDepth = 0;
	[SerializeField] int mSortingOrder = 0;

	public override float alpha
	{
		get { return mAlpha; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mAlpha != val) { mAlpha = val; Invalidate(true); }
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
				list.Sort(CompareFunc);
			}
		}
	}

	public int sortingOrder
	{
		get { return mSortingOrder; }
		set { mSortingOrder = value; }
	}

	/// <summary>
	/// Panels of equal depth compare as 0 here, so List.Sort may leave them in any order; NGUI
	/// breaks such ties by instance ID.
	/// </summary>
	static public int CompareFunc (UIPanel a, UIPanel b)
	{
		if (a != b && a != null && b != null)
		{
			if (a.mDepth < b.mDepth) return -1;
			if (a.mDepth > b.mDepth) return 1;
		}
		return 0;
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	public bool hasClipping { get { return mClipping == UIDrawCall.Clipping.SoftClip || mClipping == UIDrawCall.Clipping.TextureMask; } }

	/// <summary>The clipping rectangle (centre x, y, width, height) before the offset.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	/// <summary>The clipping rectangle with the offset, or the screen when the panel does not clip.</summary>
	public Vector4 finalClipRegion
	{
		get
		{
			Vector2 size = GetViewSize();
			if (mClipping != UIDrawCall.Clipping.None)
				return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, size.x, size.y);
			return new Vector4(0f, 0f, size.x, size.y);
		}
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	public float width { get { return GetViewSize().x; } }
	public float height { get { return GetViewSize().y; } }

	/// <summary>The size of the clipping region, or of the screen in the interface's units.</summary>
	public Vector2 GetViewSize ()
	{
		if (mClipping != UIDrawCall.Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
		return NGUITools.screenSize * PixelSizeAdjustment();
	}

	float PixelSizeAdjustment ()
	{
		UIRoot rt = root;
		return (rt != null) ? rt.pixelSizeAdjustment : 1f;
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector3[] corners = new Vector3[4];

			if (mClipping == UIDrawCall.Clipping.None)
			{
				Vector3[] wc = worldCorners;
				Transform t = cachedTransform;
				for (int i = 0; i < 4; ++i) corners[i] = t.InverseTransformPoint(wc[i]);
			}
			else
			{
				float x0 = mClipOffset.x + mClipRange.x - 0.5f * mClipRange.z;
				float y0 = mClipOffset.y + mClipRange.y - 0.5f * mClipRange.w;
				float x1 = x0 + mClipRange.z;
				float y1 = y0 + mClipRange.w;

				corners[0] = new Vector3(x0, y0);
				corners[1] = new Vector3(x0, y1);
				corners[2] = new Vector3(x1, y1);
				corners[3] = new Vector3(x1, y0);
			}
			return corners;
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = new Vector3[4];

			if (mClipping != UIDrawCall.Clipping.None)
			{
				Vector3[] lc = localCorners;
				Transform t = cachedTransform;
				for (int i = 0; i < 4; ++i) corners[i] = t.TransformPoint(lc[i]);
				return corners;
			}

			// Without clipping the panel covers the screen, centred on the root.
			UIRoot rt = root;
			// Without clipping, NGUI takes these corners from the anchor camera's view, whereas
			// this stub centres a screen-sized rectangle (screen size times pixelSizeAdjustment)
			// on the root's transform, or on the panel's own when there is no root.
			Transform space = (rt != null) ? rt.transform : cachedTransform;
			Vector2 size = NGUITools.screenSize * PixelSizeAdjustment();
			float hx = size.x * 0.5f;
			float hy = size.y * 0.5f;
			corners[0] = space.TransformPoint(new Vector3(-hx, -hy));
			corners[1] = space.TransformPoint(new Vector3(-hx, hy));
			corners[2] = space.TransformPoint(new Vector3(hx, hy));
			corners[3] = space.TransformPoint(new Vector3(hx, -hy));
			return corners;
		}
	}

	/// <summary>How far a rectangle (min, max in the panel's space) must move to lie inside the clipping region.</summary>
	public virtual Vector3 CalculateConstrainOffset (Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;

		float offsetX = cr.z * 0.5f;
		float offsetY = cr.w * 0.5f;

		Vector2 minRect = new Vector2(min.x, min.y);
		Vector2 maxRect = new Vector2(max.x, max.y);
		Vector2 minArea = new Vector2(cr.x - offsetX, cr.y - offsetY);
		Vector2 maxArea = new Vector2(cr.x + offsetX, cr.y + offsetY);

		if (mClipping == UIDrawCall.Clipping.SoftClip)
		{
			minArea.x += mClipSoftness.x;
			minArea.y += mClipSoftness.y;
			maxArea.x -= mClipSoftness.x;
			maxArea.y -= mClipSoftness.y;
		}
		return NGUIMath.ConstrainRect(minRect, maxRect, minArea, maxArea);
	}

	/// <summary>Whether the world-space point lies inside the clipping region.</summary>
	public bool IsVisible (Vector3 worldPos)
	{
		// Only None counts as unclipped here; NGUI also returns true for ConstrainButDontClip,
		// which this stub tests against the corners instead.
		if (mClipping == UIDrawCall.Clipping.None) return true;
		Vector3[] corners = worldCorners;
		return worldPos.x >= corners[0].x && worldPos.x <= corners[2].x && worldPos.y >= corners[0].y && worldPos.y <= corners[2].y;
	}

	protected override void OnEnable ()
	{
		if (!list.Contains(this))
		{
			list.Add(this);
			list.Sort(CompareFunc);
		}
		base.OnEnable();
	}

	protected override void OnDisable ()
	{
		list.Remove(this);
		base.OnDisable();
	}

	/// <summary>Anchors move the clipping region of a clipping panel.</summary>
	protected override void OnAnchor ()
	{
		if (mClipping == UIDrawCall.Clipping.None) return;

		Transform trans = cachedTransform;
		Transform parent = trans.parent;
		Vector2 size = GetViewSize();
		Vector2 offset = trans.localPosition;

		float lt, bt, rt, tt;

		if (leftAnchor.target != null)
		{
			Vector3[] sides = leftAnchor.GetSides(parent);
			lt = (sides != null) ? NGUIMath.Lerp(sides[0].x, sides[2].x, leftAnchor.relative) + leftAnchor.absolute : GetLocalPos(leftAnchor, parent).x + leftAnchor.absolute;
		}
		else lt = mClipRange.x - 0.5f * size.x;

		if (rightAnchor.target != null)
		{
			Vector3[] sides = rightAnchor.GetSides(parent);
			rt = (sides != null) ? NGUIMath.Lerp(sides[0].x, sides[2].x, rightAnchor.relative) + rightAnchor.absolute : GetLocalPos(rightAnchor, parent).x + rightAnchor.absolute;
		}
		else rt = mClipRange.x + 0.5f * size.x;

		if (bottomAnchor.target != null)
		{
			Vector3[] sides = bottomAnchor.GetSides(parent);
			bt = (sides != null) ? NGUIMath.Lerp(sides[3].y, sides[1].y, bottomAnchor.relative) + bottomAnchor.absolute : GetLocalPos(bottomAnchor, parent).y + bottomAnchor.absolute;
		}
		else bt = mClipRange.y - 0.5f * size.y;

		if (topAnchor.target != null)
		{
			Vector3[] sides = topAnchor.GetSides(parent);
			tt = (sides != null) ? NGUIMath.Lerp(sides[3].y, sides[1].y, topAnchor.relative) + topAnchor.absolute : GetLocalPos(topAnchor, parent).y + topAnchor.absolute;
		}
		else tt = mClipRange.y + 0.5f * size.y;

		// Sides are in the parent's space; the clipping region is in the panel's (moved by its position).
		if (leftAnchor.target != null) lt -= offset.x;
		if (rightAnchor.target != null) rt -= offset.x;
		if (bottomAnchor.target != null) bt -= offset.y;
		if (topAnchor.target != null) tt -= offset.y;

		float newWidth = rt - lt;
		float newHeight = tt - bt;

		float minx = Mathf.Max(2f, mClipSoftness.x);
		float miny = Mathf.Max(2f, mClipSoftness.y);

		if (newWidth < minx) newWidth = minx;
		if (newHeight < miny) newHeight = miny;

		mClipRange = new Vector4(Mathf.Lerp(lt, rt, 0.5f) - mClipOffset.x, Mathf.Lerp(bt, tt, 0.5f) - mClipOffset.y, newWidth, newHeight);
	}

	public override void SetRect (float x, float y, float width, float height)
	{
		int finalWidth = Mathf.FloorToInt(width + 0.5f);
		int finalHeight = Mathf.FloorToInt(height + 0.5f);

		finalWidth = ((finalWidth >> 1) << 1);
		finalHeight = ((finalHeight >> 1) << 1);

		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Floor(x + 0.5f);
		pos.y = Mathf.Floor(y + 0.5f);

		if (finalWidth < 2) finalWidth = 2;
		if (finalHeight < 2) finalHeight = 2;

		baseClipRegion = new Vector4(pos.x, pos.y, finalWidth, finalHeight);

		if (isAnchored)
		{
			t = t.parent;
			if (leftAnchor.target != null) leftAnchor.SetHorizontal(t, x);
			if (rightAnchor.target != null) rightAnchor.SetHorizontal(t, x + width);
			if (bottomAnchor.target != null) bottomAnchor.SetVertical(t, y);
			if (topAnchor.target != null) topAnchor.SetVertical(t, y + height);
		}
	}
}

/// <summary>Stands in for NGUI's UIRoot: scales the interface so that one unit is one pixel of its height.</summary>
public class UIRoot : MonoBehaviour
{
	static public List<UIRoot> list = new List<UIRoot>();

	public enum Scaling
	{
		Flexible,
		Constrained,
		ConstrainedOnMobiles,
	}

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualWidth = 1280;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
	public bool fitWidth = false;
	public bool fitHeight = true;

	/// <summary>The height of the screen in the interface's units.</summary>
	public int activeHeight
	{
		get
		{
			int height = Mathf.Max(2, Screen.height);

			if (scalingStyle == Scaling.Flexible)
			{
				if (height < minimumHeight) return minimumHeight;
				if (height > maximumHeight) return maximumHeight;
				return height;
			}
			// Every style but Flexible returns manualHeight here: fitWidth, fitHeight and
			// manualWidth are never read, and ConstrainedOnMobiles acts as Constrained on every
			// platform, whereas NGUI weighs the screen's aspect against manualWidth and treats
			// ConstrainedOnMobiles as Flexible outside mobile platforms.
			return manualHeight;
		}
	}

	/// <summary>Interface units per screen pixel.</summary>
	public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

	public float GetPixelSizeAdjustment (int height)
	{
		height = Mathf.Max(2, height);
		return (float)activeHeight / height;
	}

	static public float GetPixelSizeAdjustment (GameObject go)
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(go);
		return (root != null) ? root.pixelSizeAdjustment : 1f;
	}

	protected virtual void Awake () { }

	protected virtual void OnEnable () { if (!list.Contains(this)) list.Add(this); }
	protected virtual void OnDisable () { list.Remove(this); }

	protected virtual void Start () { UpdateScale(); }

	void Update () { UpdateScale(); }

	/// <summary>Scales the root so that the screen's height is activeHeight units.</summary>
	public void UpdateScale ()
	{
		float size = 2f / activeHeight;
		Vector3 ls = transform.localScale;

		if (!(Mathf.Abs(ls.x - size) <= float.Epsilon) || !(Mathf.Abs(ls.y - size) <= float.Epsilon) || !(Mathf.Abs(ls.z - size) <= float.Epsilon))
			transform.localScale = new Vector3(size, size, size);
	}
}
