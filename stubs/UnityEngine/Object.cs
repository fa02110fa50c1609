// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour, MonoBehaviour).
// Destroy marks an object and removes it at the end of the frame (PlayerLoopHost.RunFrame); DestroyImmediate
// removes it at once. A destroyed object compares equal to null, as in Unity.
// AddComponent fills each public or [SerializeField] field of a Component or GameObject type that is still
// null after construction with a new blank child GameObject (named after the field) holding that type, so
// that code written for fields wired in the editor runs; a type already being built up the chain, a chain
// deeper than 8, and fields typed plainly Component, Behaviour or MonoBehaviour are left null. A blank
// made for a control a pointer clicks (a class named in s_Clickable, or one derived from it) also gets a
// BoxCollider and, when it has none, a UIWidget, as a control is a widget with a collider in a prefab, so
// that the pointer can reach it (and a colour tile can place the picker it opens beside itself). A blank
// input (UIInput) is a one-line field: its blank label holds one line (mMaxLineCount 1), so Return submits it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public enum PrimitiveType
	{
		Sphere = 0,
		Capsule = 1,
		Cylinder = 2,
		Cube = 3,
		Plane = 4,
		Quad = 5
	}

	public class Object
	{
		static int s_NextId = 1;
		internal bool m_Destroyed;
		internal bool m_DestroyQueued;
		int m_InstanceID = s_NextId++;
		string m_Name = "";

		public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() => m_InstanceID;
		public override int GetHashCode() => m_InstanceID;
		public override bool Equals(object other) => CompareBaseObjects(this, other as Object) && (other is Object || other == null);
		public override string ToString() => name + " (" + GetType().FullName + ")";

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
		static bool CompareBaseObjects(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an && bn) return true;
			if (an || bn) return false;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
		public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
		public static implicit operator bool(Object exists) => !IsNull(exists);

		// Destroy --------------------------------------------------------------------------------------------

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj) || obj.m_DestroyQueued) return;
			PlayerLoopHost.QueueDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		/// <summary>
		/// allowDestroyingAssets is ignored, so this stub destroys any object it is given. Unity
		/// refuses to destroy an asset unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			obj.DestroyNow();
		}
		public static void DontDestroyOnLoad(Object target) => SceneManagement.SceneManager.Keep(target);

		internal virtual void DestroyNow() { m_Destroyed = true; }

		// Instantiate ----------------------------------------------------------------------------------------

		public static Object Instantiate(Object original) => Instantiate(original, null, false);
		public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null) return original.CloneAsset();
			Transform src = go.transform;
			return CloneGameObject(original, go, parent, instantiateInWorldSpace ? src.position : src.localPosition, instantiateInWorldSpace ? src.rotation : src.localRotation, parent != null && instantiateInWorldSpace);
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate(original, position, rotation, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null) return original.CloneAsset();
			return CloneGameObject(original, go, parent, position, rotation, true);
		}
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

		// Copy of a non-GameObject object (material, texture, mesh...).
		internal virtual Object CloneAsset()
		{
			Object o = (Object)MemberwiseClone();
			o.m_InstanceID = s_NextId++;
			o.m_Destroyed = false;
			o.m_DestroyQueued = false;
			o.name = name + "(Clone)";
			return o;
		}

		static Object CloneGameObject(Object original, GameObject go, Transform parent, Vector3 pos, Quaternion rot, bool worldSpace)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneStructure(go, map);
			clone.name = go.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
				if (pair.Key is Component c && !(c is Transform))
					CopySerializedFields(c, (Component)pair.Value, map);
			Transform t = clone.transform;
			if (parent != null) t.SetParentRaw(parent);
			if (worldSpace) { t.position = pos; t.rotation = rot; }
			else { t.localPosition = pos; t.localRotation = rot; }
			clone.SetAssetRoot(false);
			if (clone.activeInHierarchy) clone.ActivateTree(true);
			return map[original];
		}

		static GameObject CloneStructure(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject dst = new GameObject(src.name, true);
			map[src] = dst;
			map[src.transform] = dst.transform;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.isStatic = src.isStatic;
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.transform.localPosition = src.transform.localPosition;
			dst.transform.localRotation = src.transform.localRotation;
			dst.transform.localScale = src.transform.localScale;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform) continue;
				Component n = GameObject.NewComponent(c.GetType());
				dst.AttachComponent(n);
				map[c] = n;
				if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
				c.CopyEngineState(n);
			}
			foreach (Transform child in src.transform.m_Children)
			{
				GameObject cc = CloneStructure(child.gameObject, map);
				cc.transform.SetParentRaw(dst.transform);
				cc.m_AssetRoot = false;
			}
			return dst;
		}

		internal static IEnumerable<FieldInfo> SerializedFields(Type type, Type stopAt)
		{
			for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
					if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField), true) == null) continue;
					yield return f;
				}
			}
		}

		static void CopySerializedFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			Type stop = src is MonoBehaviour ? typeof(MonoBehaviour) : typeof(Component);
			foreach (FieldInfo f in SerializedFields(src.GetType(), stop))
			{
				object v = f.GetValue(src);
				if (TryCopyValue(v, f.FieldType, map, 0, out object copy))
					f.SetValue(dst, copy);
			}
		}

		static bool TryCopyValue(object v, Type type, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = v;
			// A null field stays null in the clone. Unity's serializer instead gives a null array,
			// List or plain serializable class field an empty array or list, or a new instance, in
			// the copy.
			if (v == null) return true;
			if (v is Object uo) { copy = map.TryGetValue(uo, out Object m) ? m : uo; return true; }
			Type vt = v.GetType();
			if (vt.IsPrimitive || vt.IsEnum || v is string || vt.IsValueType) return true;
			if (depth > 8) return false;
			if (v is Array arr)
			{
				Type et = vt.GetElementType();
				Array na = Array.CreateInstance(et, arr.Length);
				for (int i = 0; i < arr.Length; i++)
				{
					if (!TryCopyValue(arr.GetValue(i), et, map, depth + 1, out object e)) return false;
					na.SetValue(e, i);
				}
				copy = na;
				return true;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = vt.GetGenericArguments()[0];
				IList nl = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)v)
				{
					if (!TryCopyValue(item, et, map, depth + 1, out object e)) return false;
					nl.Add(e);
				}
				copy = nl;
				return true;
			}
			if (vt.IsSerializable && !typeof(Delegate).IsAssignableFrom(vt) && !(v is IDictionary))
			{
				object n;
				try { n = Activator.CreateInstance(vt, true); }
				catch (Exception) { n = FormatterServices.GetUninitializedObject(vt); }
				// Every field not marked NonSerialized is copied here, private ones included, and
				// the value keeps its runtime type. Unity copies only the public or
				// [SerializeField] fields of such a class, and rebuilds it as the field's declared
				// type.
				for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsNotSerialized && TryCopyValue(f.GetValue(v), f.FieldType, map, depth + 1, out object fc))
							f.SetValue(n, fc);
				copy = n;
				return true;
			}
			return false;
		}

		// Find -----------------------------------------------------------------------------------------------

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] r = new T[all.Length];
			for (int i = 0; i < all.Length; i++) r[i] = (T)all[i];
			return r;
		}
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> r = new List<Object>();
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) r.Add(go);
				foreach (Component c in go.m_Components)
					if (type.IsInstanceOfType(c)) r.Add(c);
			}
			return r.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		static readonly HashSet<GameObject> s_All = new HashSet<GameObject>();

		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_AssetRoot;
		readonly Transform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asAsset)
		{
			this.name = name;
			m_AssetRoot = asAsset;
			m_Transform = new Transform();
			AttachComponent(m_Transform);
			s_All.Add(this);
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in new List<GameObject>(s_All))
				if (!go.m_Destroyed && !go.isAsset) yield return go;
		}

		internal void SetAssetRoot(bool asset) => m_AssetRoot = asset;
		// An object of a prefab asset (Resources.Load) sits outside the scene: no lifecycle, not found.
		internal bool isAsset { get { Transform t = m_Transform; while (t.m_Parent != null) t = t.m_Parent; return t.gameObject.m_AssetRoot; } }

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is accepted as a tag in this stub. Unity throws when the tag is not defined
		/// in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept as the layer here. Unity accepts only layers 0 to 31 and logs an error
		/// for any other value.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed) return false;
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
					if (!t.gameObject.m_ActiveSelf) return false;
				return true;
			}
		}

		public bool CompareTag(string tag) => this.tag == tag;

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (was != now) ActivateTree(now);
		}

		// Fires Awake/OnEnable or OnDisable through this subtree after its active state changed.
		internal void ActivateTree(bool active)
		{
			if (isAsset) return;
			if (active)
			{
				List<GameObject> list = new List<GameObject>();
				CollectActive(this, list);
				// Here every Awake in the subtree runs before any OnEnable. Unity runs each
				// script's OnEnable right after that script's own Awake, before the next script's
				// Awake.
				foreach (GameObject go in list)
					foreach (Component c in go.m_Components.ToArray())
						if (c is MonoBehaviour mb && !mb.m_Destroyed) mb.EnsureAwake();
				foreach (GameObject go in list)
					foreach (Component c in go.m_Components.ToArray())
						if (c is Behaviour b && !b.m_Destroyed && go.activeInHierarchy) b.SetActiveState(b.m_Enabled);
			}
			else
			{
				List<GameObject> list = new List<GameObject>();
				CollectAll(this, list);
				foreach (GameObject go in list)
					foreach (Component c in go.m_Components.ToArray())
						if (c is Behaviour b && !b.m_Destroyed) b.SetActiveState(false);
				foreach (GameObject go in list)
					foreach (Component c in go.m_Components.ToArray())
						if (c is MonoBehaviour mb) PlayerLoopHost.StopCoroutinesOf(mb);
			}
		}

		static void CollectActive(GameObject go, List<GameObject> list)
		{
			if (!go.m_ActiveSelf || go.m_Destroyed) return;
			list.Add(go);
			foreach (Transform c in go.m_Transform.m_Children.ToArray()) CollectActive(c.gameObject, list);
		}
		static void CollectAll(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform c in go.m_Transform.m_Children.ToArray()) CollectAll(c.gameObject, list);
		}

		// Components -----------------------------------------------------------------------------------------

		internal void AttachComponent(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType) => AddComponent(componentType, new List<Type>());

		// The engine makes a component without calling a constructor with arguments; one that has
		// only such constructors is made uninitialized, as the engine would leave it.
		internal static Component NewComponent(Type type)
		{
			Func<Type, ConstructorInfo> noArguments = t => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (noArguments(type) == null)
			{
				// A class with only constructors that take arguments (ColorTile): made without one, then the
				// nearest base class's own constructor runs on it, so that the engine's fields start as they
				// should (enabled).
				object o = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
				Type t = type.BaseType;
				while (noArguments(t) == null) t = t.BaseType;
				noArguments(t).Invoke(o, null);
				return (Component)o;
			}
			return (Component)Activator.CreateInstance(type, true);
		}

		internal Component AddComponent(Type componentType, List<Type> chain)
		{
			if (componentType == typeof(Transform)) return m_Transform;
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (rt != null && rt != componentType && GetComponent(rt) == null && !rt.IsAbstract) AddComponent(rt, chain);
			Component c;
			try { c = NewComponent(componentType); }
			catch (TargetInvocationException e) { throw e.InnerException ?? e; }
			AttachComponent(c);
			chain.Add(componentType);
			try { WireFields(c, chain); }
			finally { chain.RemoveAt(chain.Count - 1); }
			if (!isAsset && activeInHierarchy)
			{
				if (c is MonoBehaviour mb) mb.EnsureAwake();
				if (c is Behaviour b && !b.m_Destroyed && activeInHierarchy) b.SetActiveState(b.m_Enabled);
			}
			return c;
		}

		// The controls (NGUI's and the program's own) whose blanks get a collider (see the file top).
		static readonly string[] s_Clickable = { "UIButtonColor", "SBButtonColor", "UIInput", "UIToggle", "UISlider", "SBPopupListRoot", "UIEventListener" };

		/// <summary>
		/// Unity never fills fields on AddComponent, so there a serialized reference that was not
		/// wired in the editor stays null.
		/// </summary>
		void WireFields(Component c, List<Type> chain)
		{
			if (chain.Count > 8) return;
			Type stop = c is MonoBehaviour ? typeof(MonoBehaviour) : typeof(Component);
			foreach (FieldInfo f in SerializedFields(c.GetType(), stop))
			{
				Type ft = f.FieldType;
				bool isGo = ft == typeof(GameObject);
				if (!isGo && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || ft.ContainsGenericParameters)) continue;
				if (ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour)) continue;
				if (!isGo && chain.Contains(ft)) continue;
				if (f.GetValue(c) is Object existing && existing != null) continue;
				GameObject child = new GameObject(f.Name, true);
				child.transform.SetParentRaw(m_Transform);
				child.m_AssetRoot = false;
				object value;
				if (isGo) value = child;
				else if (ft == typeof(Transform)) value = child.transform;
				else value = child.AddComponent(ft, chain);
				for (Type t = ft; t != null && !isGo; t = t.BaseType)
					if (Array.IndexOf(s_Clickable, t.Name) >= 0)
					{
						child.AddComponent(typeof(BoxCollider), chain);
						Type widget = Resources.FindType("UIWidget");
						if (widget != null && child.GetComponent(widget) == null) child.AddComponent(widget, chain);
						break;
					}
				if (ft.Name == "UIInput" && ft.GetField("label")?.GetValue(value) is Component label && label.transform.parent == child.transform)
					label.GetType().GetField("mMaxLineCount", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(label, 1);
				f.SetValue(c, value);
			}
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

		public T[] GetComponents<T>() => ToArray<T>(CollectComponents(typeof(T), false, false, false));
		public Component[] GetComponents(Type type) => CollectComponents(type, false, false, false).ToArray();
		public void GetComponents<T>(List<T> results) { results.Clear(); foreach (Component c in CollectComponents(typeof(T), false, false, false)) results.Add((T)(object)c); }

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> l = CollectComponents(type, true, includeInactive, false, true);
			return l.Count > 0 ? l[0] : null;
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => ToArray<T>(CollectComponents(typeof(T), true, includeInactive, false));
		public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); foreach (Component c in CollectComponents(typeof(T), true, includeInactive, false)) results.Add((T)(object)c); }
		public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) => CollectComponents(type, true, includeInactive, false).ToArray();

		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
		public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			List<Component> l = CollectComponents(type, false, includeInactive, true, true);
			return l.Count > 0 ? l[0] : null;
		}
		public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
		public T[] GetComponentsInParent<T>(bool includeInactive) => ToArray<T>(CollectComponents(typeof(T), false, includeInactive, true));
		public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); foreach (Component c in CollectComponents(typeof(T), false, includeInactive, true)) results.Add((T)(object)c); }
		public Component[] GetComponentsInParent(Type type) => GetComponentsInParent(type, false);
		public Component[] GetComponentsInParent(Type type, bool includeInactive) => CollectComponents(type, false, includeInactive, true).ToArray();

		static T[] ToArray<T>(List<Component> l)
		{
			T[] r = new T[l.Count];
			for (int i = 0; i < l.Count; i++) r[i] = (T)(object)l[i];
			return r;
		}

		List<Component> CollectComponents(Type type, bool children, bool includeInactive, bool parents, bool firstOnly = false)
		{
			List<Component> r = new List<Component>();
			if (children) CollectDown(this, type, includeInactive, r, firstOnly);
			else if (parents)
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
				{
					GameObject go = t.gameObject;
					if (!includeInactive && !go.activeInHierarchy) continue;
					AddMatching(go, type, r);
					if (firstOnly && r.Count > 0) break;
				}
			}
			else AddMatching(this, type, r);
			return r;
		}

		static void CollectDown(GameObject go, Type type, bool includeInactive, List<Component> r, bool firstOnly)
		{
			if (go.m_Destroyed) return;
			if (!includeInactive && !go.activeInHierarchy) return;
			AddMatching(go, type, r);
			if (firstOnly && r.Count > 0) return;
			foreach (Transform c in go.m_Transform.m_Children.ToArray())
			{
				CollectDown(c.gameObject, type, includeInactive, r, firstOnly);
				if (firstOnly && r.Count > 0) return;
			}
		}

		static void AddMatching(GameObject go, Type type, List<Component> r)
		{
			foreach (Component c in go.m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) r.Add(c);
		}

		// Messages -------------------------------------------------------------------------------------------

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!(activeInHierarchy && Messaging.Send(this, methodName, value)) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
				if (t.gameObject.activeInHierarchy) any |= Messaging.Send(t.gameObject, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			List<GameObject> list = new List<GameObject>();
			CollectActive(this, list);
			bool any = false;
			foreach (GameObject go in list) any |= Messaging.Send(go, methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		// Destroy --------------------------------------------------------------------------------------------

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (activeInHierarchy) ActivateTree(false);
			List<GameObject> list = new List<GameObject>();
			CollectAll(this, list);
			// As in the engine, every OnDestroy of the tree runs while its other components are alive.
			for (int i = list.Count - 1; i >= 0; i--)
				foreach (Component c in list[i].m_Components.ToArray())
					if (c is MonoBehaviour mb && !mb.m_Destroyed) mb.CallOnDestroy();
			for (int i = list.Count - 1; i >= 0; i--)
			{
				GameObject go = list[i];
				foreach (Component c in go.m_Components.ToArray())
					c.DestroyComponent(false);
			}
			foreach (GameObject go in list)
			{
				go.m_Destroyed = true;
				s_All.Remove(go);
			}
			m_Transform.SetParentRaw(null);
		}

		// Find -----------------------------------------------------------------------------------------------

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			string path = name;
			bool rooted = path.StartsWith("/");
			if (rooted) path = path.Substring(1);
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in SceneObjects())
			{
				if (!go.activeInHierarchy || go.name != first) continue;
				if (rooted && go.m_Transform.m_Parent != null) continue;
				if (slash < 0) return go;
				Transform t = go.m_Transform.Find(path.Substring(slash + 1));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in SceneObjects())
				if (go.activeInHierarchy && go.tag == tag) return go;
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> r = new List<GameObject>();
			foreach (GameObject go in SceneObjects())
				if (go.activeInHierarchy && go.tag == tag) r.Add(go);
			return r.ToArray();
		}

		/// <summary>
		/// Every primitive here gets an empty Mesh and a BoxCollider. Unity gives each shape its
		/// built-in mesh and a matching collider: SphereCollider, CapsuleCollider for capsules and
		/// cylinders, BoxCollider for cubes, MeshCollider for planes and quads.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<BoxCollider>();
			return go;
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.transform;
		public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
		public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }

		public bool CompareTag(string tag) => m_GameObject.tag == tag;

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public Component GetComponent(string type) => m_GameObject.GetComponent(type);
		public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
		public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type) => m_GameObject.GetComponentInChildren(type);
		public Component GetComponentInChildren(Type type, bool includeInactive) => m_GameObject.GetComponentInChildren(type, includeInactive);
		public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(results);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);
		public Component[] GetComponentsInChildren(Type type) => m_GameObject.GetComponentsInChildren(type);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) => m_GameObject.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
		public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
		public Component GetComponentInParent(Type type) => m_GameObject.GetComponentInParent(type);
		public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);
		public Component[] GetComponentsInParent(Type type) => m_GameObject.GetComponentsInParent(type);
		public Component[] GetComponentsInParent(Type type, bool includeInactive) => m_GameObject.GetComponentsInParent(type, includeInactive);

		public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
		public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
		public void SendMessageUpwards(string methodName) => m_GameObject.SendMessageUpwards(methodName);
		public void SendMessageUpwards(string methodName, object value) => m_GameObject.SendMessageUpwards(methodName, value);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => m_GameObject.SendMessageUpwards(methodName, options);
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessageUpwards(methodName, value, options);
		public void BroadcastMessage(string methodName) => m_GameObject.BroadcastMessage(methodName);
		public void BroadcastMessage(string methodName, object parameter) => m_GameObject.BroadcastMessage(methodName, parameter);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => m_GameObject.BroadcastMessage(methodName, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => m_GameObject.BroadcastMessage(methodName, parameter, options);

		// Engine state a clone takes over besides the serialized fields (mesh, material, collider size...).
		internal virtual void CopyEngineState(Component clone) { }

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			// Destroying a Transform destroys its whole GameObject in this stub. Unity refuses to
			// destroy a Transform component and logs an error instead.
			if (this is Transform) { m_GameObject?.DestroyNow(); return; }
			DestroyComponent(true);
		}

		internal virtual void DestroyComponent(bool single)
		{
			if (m_Destroyed) return;
			if (this is Behaviour b) b.SetActiveState(false);
			if (this is MonoBehaviour mb) mb.CallOnDestroy();
			m_Destroyed = true;
			if (single) m_GameObject?.m_Components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		internal bool m_ActiveState;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (m_GameObject != null && !m_GameObject.isAsset && m_GameObject.activeInHierarchy && (!(this is MonoBehaviour mb) || mb.m_Awoken))
					SetActiveState(value);
			}
		}
		public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;

		// Enabled-and-active state: OnEnable when it turns on, OnDisable when it turns off.
		internal void SetActiveState(bool on)
		{
			if (m_ActiveState == on) return;
			m_ActiveState = on;
			if (this is MonoBehaviour mb)
			{
				if (on) mb.CallMessage("OnEnable");
				else mb.CallMessage("OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_DestroyCalled;

		public MonoBehaviour()
		{
			PlayerLoopHost.Register(this);
		}

		public bool useGUILayout { get; set; } = true;

		public static void print(object message) => Debug.Log(message);

		internal void EnsureAwake()
		{
			if (m_Awoken || m_Destroyed) return;
			m_Awoken = true;
			CallMessage("Awake");
		}

		internal void CallOnDestroy()
		{
			if (m_DestroyCalled) return;
			m_DestroyCalled = true;
			PlayerLoopHost.StopCoroutinesOf(this);
			PlayerLoopHost.CancelInvokes(this, null);
			if (m_Awoken) CallMessage("OnDestroy");
		}

		internal void CallMessage(string method)
		{
			MethodInfo m = Messaging.FindLifecycle(GetType(), method);
			if (m == null) return;
			try
			{
				object r = m.Invoke(this, null);
				if (r is IEnumerator e && !m_Destroyed) StartCoroutine(e);
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, this); }
		}

		// Coroutines -----------------------------------------------------------------------------------------

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_GameObject != null && !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return PlayerLoopHost.StartCoroutine(this, routine, null);
		}
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messaging.FindMethod(GetType(), methodName, value);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			object r = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
			return r is IEnumerator e ? PlayerLoopHost.StartCoroutine(this, e, methodName) : null;
		}
		public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);
		public void StopCoroutine(IEnumerator routine) => PlayerLoopHost.StopCoroutine(this, routine);
		public void StopCoroutine(Coroutine routine) => PlayerLoopHost.StopCoroutine(this, routine);
		public void StopCoroutine(string methodName) => PlayerLoopHost.StopCoroutine(this, methodName);
		public void StopAllCoroutines() => PlayerLoopHost.StopCoroutinesOf(this);

		// Invoke ---------------------------------------------------------------------------------------------

		public void Invoke(string methodName, float time) => PlayerLoopHost.AddInvoke(this, methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoopHost.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => PlayerLoopHost.CancelInvokes(this, null);
		public void CancelInvoke(string methodName) => PlayerLoopHost.CancelInvokes(this, methodName);
		public bool IsInvoking() => PlayerLoopHost.IsInvoking(this, null);
		public bool IsInvoking(string methodName) => PlayerLoopHost.IsInvoking(this, methodName);
	}

	// Calls methods by name: lifecycle messages and SendMessage.
	internal static class Messaging
	{
		static readonly Dictionary<(Type, string), MethodInfo> s_Lifecycle = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindLifecycle(Type type, string name)
		{
			lock (s_Lifecycle)
			{
				if (s_Lifecycle.TryGetValue((type, name), out MethodInfo m)) return m;
				m = null;
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					if (m != null) break;
				}
				s_Lifecycle[(type, name)] = m;
				return m;
			}
		}

		static readonly Dictionary<(Type, string, Type), MethodInfo> s_Methods = new Dictionary<(Type, string, Type), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			(Type, string, Type) key = (type, name, value?.GetType());
			lock (s_Methods)
			{
				if (s_Methods.TryGetValue(key, out MethodInfo cached)) return cached;
				MethodInfo m = FindMethodUncached(type, name, value);
				s_Methods[key] = m;
				return m;
			}
		}

		static MethodInfo FindMethodUncached(Type type, string name, object value)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				MethodInfo noArg = null;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.ContainsGenericParameters) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
					if (ps.Length == 0) noArg = m;
				}
				if (noArg != null) return noArg;
			}
			return null;
		}

		internal static bool Send(GameObject go, string methodName, object value)
		{
			bool any = false;
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_Destroyed) any |= Send(mb, methodName, value);
			return any;
		}

		internal static bool Send(MonoBehaviour mb, string methodName, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), methodName, value);
			if (m == null) return false;
			try
			{
				object r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { value } : null);
				if (r is IEnumerator e && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, mb); }
			return true;
		}
	}
}
