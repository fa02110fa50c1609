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

	/// <summary>The object under the mouse. Changing it sends OnHover(false) to the old and OnHover(true) to the new one.</summary>
	static public GameObject hoveredObject
	{
		get { return mHover; }
		set
		{
			if (mHover == value) return;

			GameObject old = mHover;
			mHover = value;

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

	/// <summary>Tells onScreenResize when the screen's size changes.</summary>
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

		if (onCustomInput != null) onCustomInput();
	}

	// ---- Input sent by a caller, handled as NGUI handles the mouse ----

	static bool BeginEvent (int button)
	{
		if (ignoreAllEvents) return false;
		current = eventHandler;
		currentCamera = (current != null) ? current.cachedCamera : currentCamera;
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

	/// <summary>Moves the mouse over go (null: over nothing) at the screen position pos.</summary>
	static public void MoveMouse (GameObject go, Vector2 pos)
	{
		if (ignoreAllEvents) return;

		Vector2 delta = pos - lastEventPosition;
		lastEventPosition = pos;

		for (int i = 0; i < 3; ++i)
		{
			mMouse[i].lastPos = mMouse[i].pos;
			mMouse[i].pos = pos;
			mMouse[i].delta = delta;
			mMouse[i].last = mMouse[i].current;
			mMouse[i].current = go;
		}

		if (delta.sqrMagnitude > 0.001f && onMouseMove != null)
		{
			currentTouch = mMouse[0];
			onMouseMove(delta);
			currentTouch = null;
		}

		// While a button is held and dragging, the hovered object does not change.
		if (!mMouse[0].dragStarted && !mMouse[1].dragStarted && !mMouse[2].dragStarted)
			hoveredObject = go;
	}

	/// <summary>Presses a mouse button (0 left, 1 right, 2 middle) on go.</summary>
	static public void Press (GameObject go, int button = 0)
	{
		if (!BeginEvent(button)) return;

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

	/// <summary>Drags with the held button by delta screen pixels; the first drag sends OnDragStart.</summary>
	static public void Drag (Vector2 delta, int button = 0)
	{
		if (!BeginEvent(button)) return;

		MouseOrTouch touch = currentTouch;

		if (touch.pressed != null)
		{
			touch.lastPos = touch.pos;
			touch.pos += delta;
			touch.delta = delta;
			touch.totalDelta += delta;
			lastEventPosition = touch.pos;

			if (!touch.dragStarted)
			{
				if (touch.totalDelta.magnitude >= dragThreshold || touch.clickNotification == ClickNotification.None)
				{
					touch.dragStarted = true;
					touch.dragged = touch.pressed;
					if (onDragStart != null) onDragStart(touch.dragged);
					Notify(touch.dragged, "OnDragStart", null);
				}
			}

			if (touch.dragStarted)
			{
				if (touch.totalDelta.magnitude > mouseClickThreshold) touch.clickNotification = ClickNotification.None;
				if (onDrag != null) onDrag(touch.dragged, delta);
				Notify(touch.dragged, "OnDrag", delta);
			}
		}
		EndEvent();
	}

	/// <summary>Moves a drag over go: OnDragOut to the object it leaves, OnDragOver to go.</summary>
	static public void DragOver (GameObject go, int button = 0)
	{
		if (!BeginEvent(button)) return;

		MouseOrTouch touch = currentTouch;

		if (touch.dragStarted && touch.current != go)
		{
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
		EndEvent();
	}

	/// <summary>Lets go of the button over go (null: where it was pressed): OnPress(false), then OnClick or the drag's end and drop.</summary>
	static public void Release (GameObject go = null, int button = 0)
	{
		if (!BeginEvent(button)) return;

		MouseOrTouch touch = currentTouch;
		GameObject pressed = touch.pressed;
		if (go == null && !touch.dragStarted) go = pressed;
		touch.current = go;

		if (pressed != null)
		{
			if (onPress != null) onPress(pressed, false);
			Notify(pressed, "OnPress", false);

			if (touch.dragStarted)
			{
				if (onDragOut != null && go != null) onDragOut(go, touch.dragged);
				Notify(go, "OnDragOut", touch.dragged);
				if (onDragEnd != null) onDragEnd(touch.dragged);
				Notify(touch.dragged, "OnDragEnd", null);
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

	/// <summary>A key press, sent to the selected object (or the hovered one when none is selected).</summary>
	static public void Key (KeyCode key)
	{
		if (ignoreAllEvents) return;
		current = eventHandler;
		currentKey = key;

		GameObject go = (selectedObject != null) ? selectedObject : hoveredObject;
		if (onKey != null) onKey(go, key);
		Notify(go, "OnKey", key);

		currentKey = KeyCode.None;
	}
}
