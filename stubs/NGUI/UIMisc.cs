// Stands in for NGUI's UITooltip, UIViewport and UIColorPicker. Plain stand-ins: the tooltip keeps the
// text shown, the viewport sets its camera's rectangle from two corner objects, the colour picker turns
// a position on its widget into a colour and back.
using System.Collections.Generic;
using UnityEngine;

public class UITooltip : MonoBehaviour
{
	static protected UITooltip mInstance;

	// Not serialized here, so that AddComponent leaves it null: NGUI reads null as the interface camera.
	[System.NonSerialized] public Camera uiCamera;
	public UILabel text;
	public GameObject tooltipRoot;
	public UISprite background;
	public float appearSpeed = 10f;
	public bool scalingTransitions = true;

	[System.NonSerialized] protected string mText = "";

	/// <summary>Whether a tooltip is showing.</summary>
	static public bool isVisible { get { return mInstance != null && !string.IsNullOrEmpty(mInstance.mText); } }

	/// <summary>The text of the tooltip showing, or an empty string.</summary>
	static public string currentText { get { return (mInstance != null) ? mInstance.mText : ""; } }

	protected virtual void Awake () { mInstance = this; }

	protected virtual void OnDestroy () { if (mInstance == this) mInstance = null; }

	/// <summary>Puts the text on the tooltip's label and shows it (null or empty hides it).</summary>
	protected virtual void SetText (string tooltipText)
	{
		mText = tooltipText ?? "";

		if (text != null) text.text = mText;

		GameObject root = (tooltipRoot != null) ? tooltipRoot : (text != null ? text.gameObject : null);
		if (root != null && root != gameObject) root.SetActive(!string.IsNullOrEmpty(mText));

		if (background != null && text != null && !string.IsNullOrEmpty(mText))
		{
			Vector2 size = text.printedSize;
			background.width = Mathf.RoundToInt(size.x) + 20;
			background.height = Mathf.RoundToInt(size.y) + 20;
		}
	}

	static public void Show (string text) { if (mInstance != null) mInstance.SetText(text); }

	static public void Hide () { if (mInstance != null) mInstance.SetText(null); }
}

public class UIViewport : MonoBehaviour
{
	public delegate void OnViewportUpdated ();

	/// <summary>The interface camera that sees the corner objects.</summary>
	// Not serialized here, so that AddComponent leaves it null: NGUI reads null as the main camera.
	[System.NonSerialized] public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;

	/// <summary>The camera's orthographic size when the viewport fills the screen's height.</summary>
	public float fullSize = 1f;

	/// <summary>Called when the camera's rectangle or size changes.</summary>
	public OnViewportUpdated onViewportUpdated;

	Camera mCam;

	void Start ()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate ()
	{
		if (topLeft == null || bottomRight == null || sourceCamera == null) return;
		if (mCam == null) mCam = GetComponent<Camera>();
		if (mCam == null) return;

		if (topLeft.gameObject.activeInHierarchy)
		{
			Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

			Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height,
				(br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);

			// Corners that do not span an area (not placed yet) leave the camera as it is.
			if (rect.width <= 0f || rect.height <= 0f) return;

			float size = fullSize * rect.height;
			bool changed = false;

			if (rect != mCam.rect)
			{
				mCam.rect = rect;
				changed = true;
			}

			if (mCam.orthographicSize != size)
			{
				mCam.orthographicSize = size;
				changed = true;
			}
			mCam.enabled = true;

			if (changed && onViewportUpdated != null) onViewportUpdated();
		}
		else mCam.enabled = false;
	}
}

public class UIColorPicker : MonoBehaviour
{
	/// <summary>The picker whose onChange is running.</summary>
	static public UIColorPicker current;

	/// <summary>The marker placed where the colour is on the picker.</summary>
	public UIWidget selectionWidget;

	/// <summary>Run when the colour changes.</summary>
	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>Run when the colour is picked with the pointer.</summary>
	public List<EventDelegate> onPoint = new List<EventDelegate>();

	[SerializeField] Color mValue = Color.white;

	[System.NonSerialized] Vector2 mPos = Vector2.zero;
	[System.NonSerialized] UIWidget mWidget;

	/// <summary>The colour; setting it moves the marker to the nearest place and runs onChange.</summary>
	public Color value
	{
		get { return mValue; }
		set { Select(value); }
	}

	UIWidget widget
	{
		get
		{
			if (mWidget == null) mWidget = GetComponent<UIWidget>();
			return mWidget;
		}
	}

	void OnPress (bool pressed)
	{
		if (enabled && pressed && UICamera.currentScheme != UICamera.ControlScheme.Controller) Sample();
	}

	void OnDrag (Vector2 delta)
	{
		if (enabled) Sample();
	}

	/// <summary>Picks the colour under the pointer.</summary>
	void Sample ()
	{
		Camera cam = UICamera.currentCamera;
		UIWidget w = widget;
		if (cam == null || w == null || UICamera.currentTouch == null) return;

		Vector3 world = cam.ScreenToWorldPoint(new Vector3(UICamera.currentTouch.pos.x, UICamera.currentTouch.pos.y, 0f));
		Vector3 local = w.cachedTransform.InverseTransformPoint(world);
		Vector3[] corners = w.localCorners;
		float x = Mathf.InverseLerp(corners[0].x, corners[2].x, local.x);
		float y = Mathf.InverseLerp(corners[0].y, corners[2].y, local.y);

		Select(new Vector2(x, y));
		EventDelegate.Execute(onPoint);
	}

	/// <summary>Picks the colour at (x, y) of the picker, each 0 to 1 from the bottom-left.</summary>
	public void Select (Vector2 v)
	{
		v.x = Mathf.Clamp01(v.x);
		v.y = Mathf.Clamp01(v.y);
		mPos = v;
		mValue = Sample(v.x, v.y);
		PlaceMarker();
		Notify();
	}

	/// <summary>Takes the colour and puts the marker where the picker's colour is nearest to it.</summary>
	public Vector2 Select (Color c)
	{
		mValue = c;
		float bestDistance = float.MaxValue;
		Vector2 best = mPos;
		const int steps = 64;

		for (int iy = 0; iy <= steps; ++iy)
		{
			float y = (float)iy / steps;

			for (int ix = 0; ix <= steps; ++ix)
			{
				float x = (float)ix / steps;
				Color s = Sample(x, y);
				float dr = s.r - c.r;
				float dg = s.g - c.g;
				float db = s.b - c.b;
				float d = dr * dr + dg * dg + db * db;

				if (d < bestDistance)
				{
					bestDistance = d;
					best = new Vector2(x, y);
				}
			}
		}

		mPos = best;
		PlaceMarker();
		Notify();
		return best;
	}

	void PlaceMarker ()
	{
		UIWidget w = widget;
		if (selectionWidget == null || w == null) return;

		Vector3[] corners = w.localCorners;
		Vector3 local = new Vector3(Mathf.Lerp(corners[0].x, corners[2].x, mPos.x), Mathf.Lerp(corners[0].y, corners[2].y, mPos.y), 0f);
		Vector3 world = w.cachedTransform.TransformPoint(local);
		Transform st = selectionWidget.cachedTransform;
		st.localPosition = (st.parent != null) ? st.parent.InverseTransformPoint(world) : world;
	}

	void Notify ()
	{
		if (current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = null;
		}
	}

	// The hue runs left to right through red, yellow, green, blue and magenta, ending in grey;
	// the bottom half darkens to black and the top half lightens to white.
	static readonly float[] mKeys = { 0f, 1f / 7f, 2f / 7f, 3f / 7f, 4f / 7f, 5f / 7f, 6f / 7f, 1f };
	static readonly float[] mRed = { 1f, 1f, 0f, 0f, 0f, 1f, 0.75f, 0.5f };
	static readonly float[] mGreen = { 0f, 1f, 1f, 1f, 0.5f, 0f, 0.25f, 0.5f };
	static readonly float[] mBlue = { 0f, 0f, 0f, 0f, 1f, 1f, 1f, 0.5f };

	static float Evaluate (float[] values, float x)
	{
		x = Mathf.Clamp01(x);
		for (int i = 1; i < mKeys.Length; ++i)
		{
			if (x <= mKeys[i])
			{
				float t = (x - mKeys[i - 1]) / (mKeys[i] - mKeys[i - 1]);
				return Mathf.Lerp(values[i - 1], values[i], t);
			}
		}
		return values[values.Length - 1];
	}

	/// <summary>The picker's colour at (x, y), each 0 to 1 from the bottom-left.</summary>
	static public Color Sample (float x, float y)
	{
		Vector3 v = new Vector3(Evaluate(mRed, x), Evaluate(mGreen, x), Evaluate(mBlue, x));

		if (y < 0.5f)
		{
			y *= 2f;
			v.x *= y;
			v.y *= y;
			v.z *= y;
		}
		else
		{
			v = Vector3.Lerp(v, Vector3.one, y * 2f - 1f);
		}
		return new Color(v.x, v.y, v.z, 1f);
	}
}
