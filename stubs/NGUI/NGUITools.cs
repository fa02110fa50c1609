// Stands in for NGUI's helpers NGUITools, NGUIMath and RealTime. Plain stand-in, only what the program
// and the rest of this stand-in call.
using System.Collections.Generic;
using UnityEngine;

static public class NGUITools
{
	/// <summary>The screen's size in pixels.</summary>
	static public Vector2 screenSize { get { return new Vector2(Screen.width, Screen.height); } }

	/// <summary>A random number from min to max, both included.</summary>
	static public int RandomRange (int min, int max)
	{
		if (min == max) return min;
		return UnityEngine.Random.Range(min, max + 1);
	}

	static public bool GetActive (Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	static public bool GetActive (GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	static public void SetActive (GameObject go, bool state) { SetActive(go, state, true); }

	/// <summary>
	/// Activates or deactivates go. In compatibility mode, activating an object whose children are all
	/// inactive activates them too, down the tree.
	/// </summary>
	static public void SetActive (GameObject go, bool state, bool compatibilityMode)
	{
		if (go == null) return;
		if (state) Activate(go.transform, compatibilityMode);
		else go.SetActive(false);
	}

	static void Activate (Transform t, bool compatibilityMode)
	{
		SetActiveSelf(t.gameObject, true);

		if (compatibilityMode)
		{
			for (int i = 0, imax = t.childCount; i < imax; ++i)
				if (t.GetChild(i).gameObject.activeSelf) return;

			for (int i = 0, imax = t.childCount; i < imax; ++i)
				Activate(t.GetChild(i), true);
		}
	}

	static public void SetActiveSelf (GameObject go, bool state)
	{
		if (go != null && go.activeSelf != state) go.SetActive(state);
	}

	static public void SetActiveChildren (GameObject go, bool state)
	{
		Transform t = go.transform;
		for (int i = 0, imax = t.childCount; i < imax; ++i)
			t.GetChild(i).gameObject.SetActive(state);
	}

	/// <summary>A new empty child of parent, on the parent's layer.</summary>
	static public GameObject AddChild (GameObject parent) { return AddChild(parent, true); }

	static public GameObject AddChild (GameObject parent, bool undo)
	{
		GameObject go = new GameObject();

		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>A copy of prefab under parent, placed at the parent's origin.</summary>
	static public GameObject AddChild (GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;

		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	static public T AddChild<T> (GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	static public T AddWidget<T> (GameObject go) where T : UIWidget
	{
		int depth = CalculateNextDepth(go);
		T widget = AddChild<T>(go);
		widget.width = 100;
		widget.height = 100;
		widget.depth = depth;
		return widget;
	}

	static public int CalculateNextDepth (GameObject go)
	{
		int depth = -1;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		for (int i = 0, imax = widgets.Length; i < imax; ++i)
			depth = Mathf.Max(depth, widgets[i].depth);
		return depth + 1;
	}

	/// <summary>The component on go or on the nearest object above it.</summary>
	static public T FindInParents<T> (GameObject go) where T : Component
	{
		if (go == null) return null;
		return FindInParents<T>(go.transform);
	}

	static public T FindInParents<T> (Transform trans) where T : Component
	{
		while (trans != null)
		{
			T comp = trans.GetComponent<T>();
			if (comp != null) return comp;
			trans = trans.parent;
		}
		return null;
	}

	/// <summary>Destroys the object; a component's or transform's whole object goes, taken off its parent first.</summary>
	static public void Destroy (Object obj)
	{
		if (obj == null) return;

		if (obj is Transform)
		{
			GameObject go = (obj as Transform).gameObject;
			go.transform.parent = null;
			Object.Destroy(go);
		}
		else if (obj is GameObject)
		{
			GameObject go = obj as GameObject;
			go.transform.parent = null;
			Object.Destroy(go);
		}
		else Object.Destroy(obj);
	}

	static public void DestroyImmediate (Object obj)
	{
		if (obj != null) Object.DestroyImmediate(obj);
	}

	/// <summary>Destroys every child of t, taking each off t at once.</summary>
	static public void DestroyChildren (this Transform t)
	{
		while (t.childCount != 0)
		{
			Transform child = t.GetChild(0);
			child.parent = null;
			Object.Destroy(child.gameObject);
		}
	}

	/// <summary>Tells the rectangles under go that they have a new parent.</summary>
	static public void MarkParentAsChanged (GameObject go)
	{
		UIRect[] rects = go.GetComponentsInChildren<UIRect>();
		for (int i = 0, imax = rects.Length; i < imax; ++i)
			rects[i].ParentHasChanged();
	}

	/// <summary>Gives go a trigger box collider (if it has none) fitted to its widget or to the widgets under it.</summary>
	static public BoxCollider AddWidgetCollider (GameObject go) { return AddWidgetCollider(go, false); }

	static public BoxCollider AddWidgetCollider (GameObject go, bool considerInactive)
	{
		if (go == null) return null;

		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null) box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;

		UIWidget w = go.GetComponent<UIWidget>();

		if (w != null) w.ResizeCollider();
		else
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, considerInactive);
			box.center = b.center;
			box.size = new Vector3(b.size.x, b.size.y, 0f);
		}
		return box;
	}

	/// <summary>Fits the box collider on go to its widget.</summary>
	static public void UpdateWidgetCollider (GameObject go)
	{
		if (go == null) return;
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null) w.ResizeCollider();
	}

	/// <summary>The first interface camera that draws the given layer.</summary>
	static public Camera FindCameraForLayer (int layer)
	{
		int layerMask = 1 << layer;

		for (int i = 0; i < UICamera.list.Count; ++i)
		{
			Camera cam = UICamera.list[i].cachedCamera;
			if (cam != null && (cam.cullingMask & layerMask) != 0) return cam;
		}
		return UICamera.mainCamera;
	}
}

static public class NGUIMath
{
	static public float Lerp (float from, float to, float factor) { return from * (1f - factor) + to * factor; }

	static public int ClampIndex (int val, int max) { return (val < 0) ? 0 : (val < max ? val : max - 1); }

	/// <summary>Where the pivot sits in the rectangle: (0, 0) bottom-left to (1, 1) top-right.</summary>
	static public Vector2 GetPivotOffset (UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;

		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		else v.x = 0f;

		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		else v.y = 0f;

		return v;
	}

	/// <summary>How far the rectangle (minRect, maxRect) must move to lie in the area (or to cover it, when bigger).</summary>
	static public Vector2 ConstrainRect (Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		Vector2 offset = Vector2.zero;

		float contentX = maxRect.x - minRect.x;
		float contentY = maxRect.y - minRect.y;

		float areaX = maxArea.x - minArea.x;
		float areaY = maxArea.y - minArea.y;

		if (contentX > areaX)
		{
			float diff = contentX - areaX;
			minArea.x -= diff;
			maxArea.x += diff;
		}

		if (contentY > areaY)
		{
			float diff = contentY - areaY;
			minArea.y -= diff;
			maxArea.y += diff;
		}

		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;

		return offset;
	}

	/// <summary>The bounds of the active widgets under content, in relativeTo's space.</summary>
	static public Bounds CalculateRelativeWidgetBounds (Transform relativeTo, Transform content) { return CalculateRelativeWidgetBounds(relativeTo, content, false); }

	static public Bounds CalculateRelativeWidgetBounds (Transform relativeTo, Transform content, bool considerInactive)
	{
		if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);

		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>(considerInactive);
		bool found = false;
		Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

		for (int i = 0; i < widgets.Length; ++i)
		{
			UIWidget w = widgets[i];
			if (!considerInactive && !w.enabled) continue;

			Vector3[] corners = w.worldCorners;

			for (int j = 0; j < 4; ++j)
			{
				Vector3 v = relativeTo.InverseTransformPoint(corners[j]);
				vMin = Vector3.Min(vMin, v);
				vMax = Vector3.Max(vMax, v);
			}
			found = true;
		}

		if (!found) return new Bounds(Vector3.zero, Vector3.zero);

		Bounds b = new Bounds(vMin, Vector3.zero);
		b.Encapsulate(vMax);
		return b;
	}

	static public Bounds CalculateRelativeWidgetBounds (Transform trans) { return CalculateRelativeWidgetBounds(trans, trans, false); }

	static public Bounds CalculateRelativeWidgetBounds (Transform trans, bool considerInactive) { return CalculateRelativeWidgetBounds(trans, trans, considerInactive); }

	/// <summary>Moves the widget's sides by the given amounts (in its parent's space), keeping its size within the limits.</summary>
	static public void AdjustWidget (UIWidget w, float left, float bottom, float right, float top, int minWidth, int minHeight, int maxWidth, int maxHeight)
	{
		Vector2 po = w.pivotOffset;
		Vector3 pos = w.cachedTransform.localPosition;
		float x0 = pos.x - po.x * w.width;
		float y0 = pos.y - po.y * w.height;
		float x1 = x0 + w.width;
		float y1 = y0 + w.height;

		x0 += left;
		x1 += right;
		y0 += bottom;
		y1 += top;

		minWidth = Mathf.Max(minWidth, w.minWidth);
		minHeight = Mathf.Max(minHeight, w.minHeight);
		if (maxWidth <= 0) maxWidth = 100000;
		if (maxHeight <= 0) maxHeight = 100000;

		float wd = x1 - x0;
		if (wd < minWidth) { if (left != 0f) x0 = x1 - minWidth; else x1 = x0 + minWidth; }
		else if (wd > maxWidth) { if (left != 0f) x0 = x1 - maxWidth; else x1 = x0 + maxWidth; }

		float ht = y1 - y0;
		if (ht < minHeight) { if (bottom != 0f) y0 = y1 - minHeight; else y1 = y0 + minHeight; }
		else if (ht > maxHeight) { if (bottom != 0f) y0 = y1 - maxHeight; else y1 = y0 + maxHeight; }

		w.SetRect(x0, y0, x1 - x0, y1 - y0);
	}

	/// <summary>Moves the side or corner named by pivot by (x, y) in the parent's space; the centre moves every side.</summary>
	static public void ResizeWidget (UIWidget w, UIWidget.Pivot pivot, float x, float y, int minWidth, int minHeight, int maxWidth, int maxHeight)
	{
		switch (pivot)
		{
			case UIWidget.Pivot.BottomLeft: AdjustWidget(w, x, y, 0, 0, minWidth, minHeight, maxWidth, maxHeight); break;
			case UIWidget.Pivot.Left: AdjustWidget(w, x, 0, 0, 0, minWidth, minHeight, maxWidth, maxHeight); break;
			case UIWidget.Pivot.TopLeft: AdjustWidget(w, x, 0, 0, y, minWidth, minHeight, maxWidth, maxHeight); break;
			case UIWidget.Pivot.Top: AdjustWidget(w, 0, 0, 0, y, minWidth, minHeight, maxWidth, maxHeight); break;
			case UIWidget.Pivot.TopRight: AdjustWidget(w, 0, 0, x, y, minWidth, minHeight, maxWidth, maxHeight); break;
			case UIWidget.Pivot.Right: AdjustWidget(w, 0, 0, x, 0, minWidth, minHeight, maxWidth, maxHeight); break;
			case UIWidget.Pivot.BottomRight: AdjustWidget(w, 0, y, x, 0, minWidth, minHeight, maxWidth, maxHeight); break;
			case UIWidget.Pivot.Bottom: AdjustWidget(w, 0, y, 0, 0, minWidth, minHeight, maxWidth, maxHeight); break;
			case UIWidget.Pivot.Center: AdjustWidget(w, x, y, x, y, minWidth, minHeight, maxWidth, maxHeight); break;
		}
	}

	/// <summary>Places trans over the point worldPos seen by worldCam, on the interface camera that draws trans.</summary>
	static public void OverlayPosition (this Transform trans, Vector3 worldPos, Camera worldCam)
	{
		Camera myCam = NGUITools.FindCameraForLayer(trans.gameObject.layer);
		if (myCam != null) trans.OverlayPosition(worldPos, worldCam, myCam);
	}

	static public void OverlayPosition (this Transform trans, Vector3 worldPos, Camera worldCam, Camera myCam)
	{
		worldPos = worldCam.WorldToViewportPoint(worldPos);
		worldPos = myCam.ViewportToWorldPoint(worldPos);
		Transform parent = trans.parent;
		trans.localPosition = (parent != null) ? parent.InverseTransformPoint(worldPos) : worldPos;
	}

	/// <summary>Moves value towards target: strength is how fast, deltaTime the time gone.</summary>
	static public float SpringLerp (float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		deltaTime = 0.001f * strength;
		float cumulative = 0f;
		for (int i = 0; i < ms; ++i) cumulative = Mathf.Lerp(cumulative, 1f, deltaTime);
		return cumulative;
	}

	static public Vector3 SpringLerp (Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
	}
}

/// <summary>Stands in for NGUI's RealTime: the frame clock unaffected by the time scale.</summary>
public class RealTime : MonoBehaviour
{
	static public float time { get { return Time.unscaledTime; } }
	static public float deltaTime { get { return Time.unscaledDeltaTime; } }
}
