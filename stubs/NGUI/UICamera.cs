// Stands in for NGUI's UICamera: the current event state (touch, scheme, hovered and selected object),
// the static event hooks, and Notify, which sends an event to an object by SendMessage. Nothing reads the
// mouse or the keyboard here: a caller (the start, a test) sends input with Press, Release, Click,
// Drag, Hover, Scroll and Key, which go through the same steps NGUI takes for real input.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ControlScheme
	{
		Mouse,
		Touch,
		Controller,
	}

	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	public enum EventType
	{
		World_3D,
		UI_3D,
		World_2D,
		UI_2D,
	}

	/// <summary>The state of one mouse button or touch.</summary>
	public class MouseOrTouch
	{
		public KeyCode key = KeyCode.None;
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;

		public Camera pressedCam;

		public GameObject last;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;

		public float pressTime = 0f;
		public float clickTime = 0f;

		public ClickNotification clickNotification = ClickNotification.Always;
		public bool touchBegan = true;
		public bool pressStarted = false;
		public bool dragStarted = false;
		public int ignoreDelta = 0;

		public float deltaTime { get { return RealTime.time - pressTime; } }
		public bool isOverUI { get { return current != null && NGUITools.FindInParents<UIRoot>(current) != null; } }
	}

	public delegate void OnScreenResize ();
	public delegate void OnCustomInput ();
	public delegate void MoveDelegate (Vector2 delta);
	public delegate void VoidDelegate (GameObject go);
	public delegate void BoolDelegate (GameObject go, bool state);
	public delegate void FloatDelegate (GameObject go, float delta);
	public delegate void VectorDelegate (GameObject go, Vector2 delta);
	public delegate void ObjectDelegate (GameObject go, GameObject obj);
	public delegate void KeyCodeDelegate (GameObject go, KeyCode key);

	/// <summary>Touch IDs of the mouse buttons.</summary>
	public const int kMouseLeft = -1;
	public const int kMouseRight = -2;
	public const int kMouseMiddle = -3;

	static public List<UICamera> list = new List<UICamera>();

	static public OnScreenResize onScreenResize;
	static public OnCustomInput onCustomInput;

	static public VoidDelegate onClick;
	static public VoidDelegate onDoubleClick;
	static public BoolDelegate onHover;
	static public BoolDelegate onPress;
	static public BoolDelegate onSelect;
	static public FloatDelegate onScroll;
	static public VectorDelegate onDrag;
	static public VoidDelegate onDragStart;
	static public ObjectDelegate onDragOver;
	static public ObjectDelegate onDragOut;
	static public VoidDelegate onDragEnd;
	static public ObjectDelegate onDrop;
	static public KeyCodeDelegate onKey;
	static public BoolDelegate onTooltip;
	static public MoveDelegate onMouseMove;

	/// <summary>While set, no input is handled.</summary>
	static public bool ignoreAllEvents = false;

	/// <summary>
	/// While it holds tags, Notify only reaches objects that have one of them or sit under an object that
	/// has one (a dialog that takes all input).
	/// </summary>
	static public List<string> filterEventNotifyByTag = new List<string>();

	static public ControlScheme currentScheme = ControlScheme.Mouse;
	static public KeyCode currentKey = KeyCode.None;
	static public int currentTouchID = -100;
	static public MouseOrTouch currentTouch = null;
	static public UICamera current = null;
	static public Camera currentCamera = null;

	static public RaycastHit lastHit;
	static public Vector3 lastWorldPosition = Vector3.zero;
	static public Vector2 lastEventPosition = Vector2.zero;

	static public GameObject genericEventHandler;
	static public GameObject fallThrough;

	/// <summary>Seconds the mouse rests on an object before it is sent OnTooltip(true).</summary>
	public float tooltipDelay = 1f;
	public bool showTooltips = true;

	static public float mouseClickThreshold = 10f;
	static public float dragThreshold = 4f;

	/// <summary>The three mouse buttons: left, right, middle.</summary>
	static public MouseOrTouch[] mMouse = new MouseOrTouch[] { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };

	public EventType eventType = EventType.UI_3D;
	public bool useMouse = true;
	public bool useKeyboard = true;
	public bool allowMultiTouch = true;

	/// <summary>The frame of the last press this camera handled.</summary>
	[System.NonSerialized] public int LastPressedFrameCount = -1;

	Camera mCam;
	static GameObject mHover;
	static GameObject mTooltip;
	static float mTooltipTime = 0f;
	static GameObject mSelected;
	static int mNotifying = 0;
	static int mWidth = 0;
	static int mHeight = 0;

	public Camera cachedCamera
	{
		get
		{
			if (mCam == null) mCam = GetComponent<Camera>();
			return mCam;
		}
	}

	/// <summary>The first interface camera's Camera.</summary>
	static public Camera mainCamera
	{
		get
		{
			UICamera mouse = (list.Count > 0) ? list[0] : null;
			return (mouse != null) ? mouse.cachedCamera : null;
		}
	}

	static public UICamera eventHandler { get { return (list.Count > 0) ? list[0] : null; } }

	static public bool isDragging { get { return currentTouch != null && currentTouch.dragStarted; } }

	/// <summary>
	/// The object under the mouse; during a drag, the one the dragging touch is over. Changing it sends
	/// OnHover(false) to the old and OnHover(true) to the new one.
	/// </summary>
	static public GameObject hoveredObject
	{
		get
		{
			if (currentTouch != null && currentTouch.dragStarted) return currentTouch.current;
			return mHover;
		}
		set
		{
			if (mHover == value) return;

			ShowTooltip(null);

			GameObject old = mHover;
			mHover = value;
			UICamera cam = eventHandler;
			mTooltipTime = (mHover != null && cam != null && cam.showTooltips) ? RealTime.time + cam.tooltipDelay : 0f;

			if (old != null)
			{
				if (onHover != null) onHover(old, false);
				Notify(old, "OnHover", false);
			}

			if (mHover != null)
			{
				if (onHover != null) onHover(mHover, true);
				Notify(mHover, "OnHover", true);
			}
		}
	}

	/// <summary>The object that has the keyboard. Changing it sends OnSelect(false) to the old and OnSelect(true) to the new one.</summary>
	static public GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;

			GameObject old = mSelected;
			mSelected = value;

			if (old != null)
			{
				if (onSelect != null) onSelect(old, false);
				Notify(old, "OnSelect", false);
			}

			if (mSelected != null)
			{
				if (onSelect != null) onSelect(mSelected, true);
				Notify(mSelected, "OnSelect", true);
			}
		}
	}

	/// <summary>Whether go is held down by a mouse button.</summary>
	static public bool IsPressed (GameObject go)
	{
		for (int i = 0; i < 3; ++i) if (mMouse[i].pressed == go) return true;
		return false;
	}

	static public bool IsHighlighted (GameObject go) { return hoveredObject == go; }

	static public MouseOrTouch GetMouse (int button) { return mMouse[button]; }

	/// <summary>Sends the event to go (and to the generic handler) as NGUI does, by SendMessage.</summary>
	static public void Notify (GameObject go, string funcName, object obj)
	{
		if (mNotifying > 10) return;
		if (!NGUITools.GetActive(go)) return;
		if (!PassesTagFilter(go)) return;

		++mNotifying;

		try
		{
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);

			if (genericEventHandler != null && genericEventHandler != go)
				genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
		finally
		{
			--mNotifying;
		}
	}

	static bool PassesTagFilter (GameObject go)
	{
		if (filterEventNotifyByTag.Count == 0) return true;

		for (Transform t = go.transform; t != null; t = t.parent)
			if (filterEventNotifyByTag.Contains(t.gameObject.tag)) return true;
		return false;
	}

	protected virtual void Awake () { }

	protected virtual void OnEnable ()
	{
		if (!list.Contains(this)) list.Add(this);
		if (current == null) current = this;
		if (currentCamera == null) currentCamera = cachedCamera;
	}

	protected virtual void OnDisable ()
	{
		list.Remove(this);
		if (current == this) current = (list.Count > 0) ? list[0] : null;
		if (currentCamera == cachedCamera) currentCamera = (current != null) ? current.cachedCamera : null;
	}

	/// <summary>
	/// The first interface camera handles the input of the frame, read from Input: the object under the
	/// mouse (by raycast), the buttons (press, drag, release, click), the wheel and the keys. It also tells
	/// onScreenResize when the screen's size changes.
	/// </summary>
	protected virtual void Update ()
	{
		if (list.Count == 0 || list[0] != this) return;

		if (mWidth != Screen.width || mHeight != Screen.height)
		{
			bool first = (mWidth == 0 && mHeight == 0);
			mWidth = Screen.width;
			mHeight = Screen.height;
			if (!first && onScreenResize != null) onScreenResize();
		}

		if (!ignoreAllEvents)
		{
			if (useMouse) ProcessMouse();
			if (useKeyboard) ProcessKeyboard();
		}

		if (mTooltipTime != 0f && mTooltipTime < RealTime.time && mHover != null)
		{
			mTooltipTime = 0f;
			ShowTooltip(mHover);
		}

		if (onCustomInput != null) onCustomInput();
	}

	/// <summary>Sends OnTooltip(false) to the object showing a tooltip and OnTooltip(true) to go (null: none).</summary>
	static public bool ShowTooltip (GameObject go)
	{
		if (mTooltip == go) return go != null;

		if (mTooltip != null)
		{
			if (onTooltip != null) onTooltip(mTooltip, false);
			Notify(mTooltip, "OnTooltip", false);
		}

		mTooltip = go;
		if (go == null) return false;

		mTooltipTime = 0f;
		if (onTooltip != null) onTooltip(go, true);
		Notify(go, "OnTooltip", true);
		return true;
	}

	static public bool HideTooltip () { return ShowTooltip(null); }

	static Vector2 mLastInputPos = Vector2.zero;

	/// <summary>Acts only on what Input says changed this frame, so that input sent by a caller stays.</summary>
	static void ProcessMouse ()
	{
		Vector2 pos = Input.mousePosition;
		bool moved = (pos != mLastInputPos);
		mLastInputPos = pos;

		bool buttons = false;
		for (int i = 0; i < 3; ++i)
			buttons |= Input.GetMouseButtonDown(i) || Input.GetMouseButtonUp(i);

		float wheel = Input.GetAxis("Mouse ScrollWheel");
		if (!moved && !buttons && wheel == 0f) return;

		GameObject over = Raycast(pos) ? lastHit.collider.gameObject : fallThrough;

		if (moved || (buttons && over != mHover)) MoveMouse(over, pos);

		for (int i = 0; i < 3; ++i)
		{
			if (Input.GetMouseButtonDown(i)) Press(over, i);
			if (Input.GetMouseButtonUp(i)) ReleaseOver(over, i);
		}

		if (wheel != 0f) Scroll(wheel, over);
	}

	static System.Array mKeys;

	static void ProcessKeyboard ()
	{
		if (!Input.anyKeyDown) return;
		if (mKeys == null) mKeys = System.Enum.GetValues(typeof(KeyCode));

		foreach (KeyCode key in mKeys)
		{
			if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6) continue;
			if (Input.GetKeyDown(key)) Key(key);
		}
	}

	/// <summary>
	/// Finds the interface object under the screen position: of the colliders the ray meets, the one whose
	/// widget is drawn on top (panel depth, then widget depth) and not clipped away. Sets lastHit (empty
	/// when nothing is hit).
	/// </summary>
	static public bool Raycast (Vector3 inPos)
	{
		lastHit = new RaycastHit();

		for (int i = 0; i < list.Count; ++i)
		{
			UICamera cam = list[i];
			if (cam == null || !cam.enabled || !cam.gameObject.activeInHierarchy) continue;

			Camera c = cam.cachedCamera;
			if (c == null) continue;

			Vector3 vp = c.ScreenToViewportPoint(inPos);
			if (vp.x < 0f || vp.x > 1f || vp.y < 0f || vp.y > 1f) continue;

			Ray ray = c.ScreenPointToRay(inPos);
			float dist = c.farClipPlane - c.nearClipPlane;
			RaycastHit[] hits = Physics.RaycastAll(ray, dist, c.cullingMask);

			int bestDepth = int.MinValue;
			int best = -1;

			for (int b = 0; b < hits.Length; ++b)
			{
				GameObject go = hits[b].collider.gameObject;
				UIWidget w = go.GetComponent<UIWidget>();
				if (w != null && !w.isVisible) continue;
				if (!IsVisible(hits[b].point, go)) continue;

				int depth = RaycastDepth(go);

				if (depth > bestDepth)
				{
					bestDepth = depth;
					best = b;
				}
			}

			if (best >= 0)
			{
				lastHit = hits[best];
				lastWorldPosition = hits[best].point;
				current = cam;
				currentCamera = c;
				return true;
			}
		}
		return false;
	}

	/// <summary>Whether every clipping panel above go lets the world point show.</summary>
	static bool IsVisible (Vector3 worldPoint, GameObject go)
	{
		for (UIPanel panel = NGUITools.FindInParents<UIPanel>(go); panel != null; )
		{
			if (!panel.IsVisible(worldPoint)) return false;
			Transform up = panel.cachedTransform.parent;
			panel = (up != null) ? NGUITools.FindInParents<UIPanel>(up) : null;
		}
		return true;
	}

	static int RaycastDepth (GameObject go)
	{
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null) return w.raycastDepth;

		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return 0;

		int depth = int.MaxValue;
		for (int i = 0; i < widgets.Length; ++i)
			if (widgets[i].enabled) depth = Mathf.Min(depth, widgets[i].raycastDepth);
		return (depth == int.MaxValue) ? 0 : depth;
	}

	// ---- Input, from Update or sent by a caller, handled as NGUI handles the mouse ----

	static bool BeginEvent (int button)
	{
		if (ignoreAllEvents) return false;
		if (current == null) current = eventHandler;
		if (current != null && currentCamera == null) currentCamera = current.cachedCamera;
		currentScheme = ControlScheme.Mouse;
		currentTouchID = -1 - button;
		currentTouch = mMouse[button];
		return true;
	}

	static void EndEvent ()
	{
		currentTouch = null;
		currentTouchID = -100;
	}

	static bool anyPressed { get { return mMouse[0].pressed != null || mMouse[1].pressed != null || mMouse[2].pressed != null; } }

	/// <summary>
	/// Moves the mouse to the screen position pos, over go (null: over nothing). A held button drags
	/// (OnDragStart once past the threshold, then OnDrag, OnDragOver and OnDragOut); otherwise the hovered
	/// object changes.
	/// </summary>
	static public void MoveMouse (GameObject go, Vector2 pos)
	{
		if (!BeginEvent(0)) return;

		Vector2 delta = pos - lastEventPosition;
		lastEventPosition = pos;
		bool moved = delta.sqrMagnitude > 0.001f;

		if (moved && onMouseMove != null) onMouseMove(delta);

		for (int i = 0; i < 3; ++i)
		{
			MouseOrTouch touch = mMouse[i];
			currentTouchID = -1 - i;
			currentTouch = touch;

			touch.lastPos = touch.pos;
			touch.pos = pos;
			touch.delta = delta;

			if (touch.pressed != null)
			{
				if (moved) DragStep(touch, delta);

				if (touch.dragStarted)
				{
					DragOverStep(touch, go);
					continue;
				}
			}
			touch.last = touch.current;
			touch.current = go;
		}

		currentTouchID = -1;
		currentTouch = mMouse[0];

		// While a button is held, the hovered object does not change.
		if (!anyPressed) hoveredObject = go;

		EndEvent();
	}

	static void DragStep (MouseOrTouch touch, Vector2 delta)
	{
		touch.totalDelta += delta;

		if (!touch.dragStarted && touch.totalDelta.magnitude >= dragThreshold)
		{
			touch.dragStarted = true;
			touch.dragged = touch.pressed;
			if (onDragStart != null) onDragStart(touch.dragged);
			Notify(touch.dragged, "OnDragStart", null);
		}

		if (touch.dragStarted)
		{
			if (touch.totalDelta.magnitude > mouseClickThreshold) touch.clickNotification = ClickNotification.None;
			if (onDrag != null) onDrag(touch.dragged, delta);
			Notify(touch.dragged, "OnDrag", delta);
		}
	}

	static void DragOverStep (MouseOrTouch touch, GameObject go)
	{
		if (touch.current == go) return;

		if (touch.current != null)
		{
			if (onDragOut != null) onDragOut(touch.current, touch.dragged);
			Notify(touch.current, "OnDragOut", touch.dragged);
		}

		touch.last = touch.current;
		touch.current = go;

		if (go != null)
		{
			if (onDragOver != null) onDragOver(go, touch.dragged);
			Notify(go, "OnDragOver", touch.dragged);
		}
	}

	/// <summary>Presses a mouse button (0 left, 1 right, 2 middle) on go.</summary>
	static public void Press (GameObject go, int button = 0)
	{
		if (!BeginEvent(button)) return;

		// The mouse is over what it presses.
		if (!anyPressed) hoveredObject = go;

		ShowTooltip(null);
		mTooltipTime = 0f;

		MouseOrTouch touch = currentTouch;
		touch.current = go;
		touch.pressed = go;
		touch.dragged = go;
		touch.pressStarted = true;
		touch.dragStarted = false;
		touch.touchBegan = true;
		touch.pressTime = RealTime.time;
		touch.delta = Vector2.zero;
		touch.totalDelta = Vector2.zero;
		touch.pressedCam = currentCamera;
		touch.clickNotification = ClickNotification.Always;
		if (current != null) current.LastPressedFrameCount = Time.frameCount;

		if (onPress != null) onPress(go, true);
		Notify(go, "OnPress", true);

		// A press takes the keyboard away from the object that had it.
		if (button == 0) selectedObject = go;

		EndEvent();
	}

	/// <summary>Drags with the held button by delta screen pixels (the first drag past the threshold sends OnDragStart).</summary>
	static public void Drag (Vector2 delta, int button = 0)
	{
		MoveMouse(mMouse[button].current, lastEventPosition + delta);
	}

	/// <summary>Moves a drag over go: OnDragOut to the object it leaves, OnDragOver to go.</summary>
	static public void DragOver (GameObject go, int button = 0)
	{
		MoveMouse(go, lastEventPosition);
	}

	/// <summary>
	/// Lets go of the button over go (null: where it was pressed, when not dragging): the drag's end, then
	/// OnPress(false), then OnClick (and OnDoubleClick) when released on the pressed object, or OnDrop.
	/// </summary>
	static public void Release (GameObject go = null, int button = 0)
	{
		if (go == null && !mMouse[button].dragStarted) go = mMouse[button].pressed;
		ReleaseOver(go, button);
	}

	static void ReleaseOver (GameObject go, int button)
	{
		if (!BeginEvent(button)) return;

		MouseOrTouch touch = currentTouch;
		GameObject pressed = touch.pressed;
		touch.current = go;

		if (pressed != null)
		{
			// The drag ends before the press does, as in NGUI.
			if (touch.dragStarted)
			{
				if (go != null)
				{
					if (onDragOut != null) onDragOut(go, touch.dragged);
					Notify(go, "OnDragOut", touch.dragged);
				}
				if (onDragEnd != null) onDragEnd(touch.dragged);
				Notify(touch.dragged, "OnDragEnd", null);
			}

			if (onPress != null) onPress(pressed, false);
			Notify(pressed, "OnPress", false);

			// As NGUI does for the mouse: OnHover(true) again, to restore the hover that a drag's
			// OnDragOut took away.
			if (go != null && go == mHover)
			{
				if (onHover != null) onHover(go, true);
				Notify(go, "OnHover", true);
			}

			if (go == pressed && touch.clickNotification != ClickNotification.None)
			{
				float time = RealTime.time;

				if (onClick != null) onClick(pressed);
				Notify(pressed, "OnClick", null);

				if (touch.clickTime + 0.35f > time)
				{
					if (onDoubleClick != null) onDoubleClick(pressed);
					Notify(pressed, "OnDoubleClick", null);
				}
				touch.clickTime = time;
			}
			else if (touch.dragStarted && go != null)
			{
				if (onDrop != null) onDrop(go, touch.dragged);
				Notify(go, "OnDrop", touch.dragged);
			}
		}

		touch.pressStarted = false;
		touch.dragStarted = false;
		touch.pressed = null;
		touch.dragged = null;

		if (!anyPressed && go != null) hoveredObject = go;
		EndEvent();
	}

	/// <summary>A press and release on go.</summary>
	static public void Click (GameObject go, int button = 0)
	{
		Press(go, button);
		Release(go, button);
	}

	/// <summary>Turns the mouse wheel by delta over go (null: the hovered object).</summary>
	static public void Scroll (float delta, GameObject go = null)
	{
		if (!BeginEvent(0)) return;
		if (go == null) go = hoveredObject;
		if (onScroll != null) onScroll(go, delta);
		Notify(go, "OnScroll", delta);
		EndEvent();
	}

	/// <summary>The touch that stands for the keyboard and controller.</summary>
	static public MouseOrTouch controller = new MouseOrTouch();

	/// <summary>A key press: onKey hears it with the selected object (or null), which is sent OnKey.</summary>
	static public void Key (KeyCode key)
	{
		if (ignoreAllEvents) return;
		if (current == null) current = eventHandler;
		currentTouchID = -100;
		currentTouch = controller;
		currentKey = key;

		GameObject go = selectedObject;
		if (onKey != null) onKey(go, key);
		Notify(go, "OnKey", key);

		currentKey = KeyCode.None;
		currentTouch = null;
	}
}
