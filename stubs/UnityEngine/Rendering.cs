// Stand-in for the Unity engine: cameras, renderers, colliders and physics queries. Nothing is drawn.
// Camera keeps its settings and answers the screen/viewport/world conversions from its real projection
// (perspective or orthographic, from its transform, fieldOfView, aspect from pixelRect, near/far planes).
// Physics.Raycast tests rays against the world bounds of the enabled BoxColliders and MeshColliders of
// active scene objects. The frame's physics step (PlayerLoopHost) sends OnTriggerEnter, OnTriggerStay and
// OnTriggerExit between two enabled colliders of active objects whose world bounds overlap, at least one
// of them a trigger and one with a Rigidbody (not the same one), to the scripts on each collider's object and on its
// Rigidbody's object; a collider disabled or destroyed while touching sends no OnTriggerExit.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	[Flags]
	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1,
		DepthNormals = 2,
		MotionVectors = 4
	}

	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		VertexLit = 0,
		Forward = 1,
		DeferredLighting = 2,
		DeferredShading = 3
	}

	public sealed class Camera : Behaviour
	{
		static readonly List<Camera> s_Cameras = new List<Camera>();

		public Camera() { s_Cameras.Add(this); }

		public static Camera main
		{
			get
			{
				foreach (Camera c in allCameras) if (c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}
		public static Camera current => null;
		public static Camera[] allCameras
		{
			get
			{
				s_Cameras.RemoveAll(c => c.m_Destroyed);
				List<Camera> r = new List<Camera>();
				foreach (Camera c in s_Cameras)
					if (c.m_GameObject != null && c.enabled && c.m_GameObject.activeInHierarchy && !c.m_GameObject.isAsset) r.Add(c);
				r.Sort((a, b) => a.depth.CompareTo(b.depth));
				return r.ToArray();
			}
		}
		public static int allCamerasCount => allCameras.Length;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public int eventMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public DepthTextureMode depthTextureMode { get; set; }
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public bool useOcclusionCulling { get; set; } = true;
		public bool allowHDR { get; set; }
		public bool hdr { get; set; }
		public bool allowMSAA { get; set; } = true;
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		float m_Aspect = -1f;
		public float aspect
		{
			get { if (m_Aspect > 0f) return m_Aspect; Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; }
			set => m_Aspect = value;
		}
		public void ResetAspect() => m_Aspect = -1f;

		float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
		float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public Rect pixelRect
		{
			get { Rect r = rect; float w = TargetWidth, h = TargetHeight; return new Rect(r.x * w, r.y * h, r.width * w, r.height * h); }
			set { float w = TargetWidth, h = TargetHeight; rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h); }
		}
		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;
		public int scaledPixelWidth => pixelWidth;
		public int scaledPixelHeight => pixelHeight;

		Matrix4x4? m_Projection;
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_Projection.HasValue) return m_Projection.Value;
				if (orthographic)
				{
					float h = orthographicSize, w = h * aspect;
					return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
				}
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set => m_Projection = value;
		}
		public void ResetProjectionMatrix() => m_Projection = null;

		// World to camera space: camera space looks down -z (OpenGL convention, as Unity's worldToCameraMatrix).
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 flip = Matrix4x4.Scale(new Vector3(1f, 1f, -1f));
				return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
			}
		}
		public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
			float w = clip.w == 0f ? 1f : clip.w;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cam.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect p = pixelRect;
			return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			// position.z is the distance in front of the camera.
			Matrix4x4 invProj = projectionMatrix.inverse;
			float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
			Vector3 nearP = invProj.MultiplyPoint(new Vector3(nx, ny, -1f));
			Vector3 farP = invProj.MultiplyPoint(new Vector3(nx, ny, 1f));
			Vector3 camPoint;
			if (orthographic) camPoint = new Vector3(nearP.x, nearP.y, -position.z);
			else
			{
				Vector3 dir = farP - nearP;
				float t = Math.Abs(dir.z) > 1E-12f ? (-position.z - nearP.z) / dir.z : 0f;
				camPoint = nearP + dir * t;
			}
			return cameraToWorldMatrix.MultiplyPoint3x4(camPoint);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}
		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 a = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			// The far plane, not a unit past the near one: far from the origin the difference of two
			// close points loses the direction to float rounding.
			Vector3 b = ViewportToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
			return new Ray(a, b - a);
		}
		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

		public void Render()
		{
			// This stub's Render only clears targetTexture to backgroundColor, and only for the
			// SolidColor and Skybox flags. No scene content is drawn, whereas Unity renders the
			// camera's view into the target.
			if (targetTexture != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox))
				targetTexture.Clear(backgroundColor);
		}
		public void RenderWithShader(Shader shader, string replacementTag) => Render();
		/// <summary>
		/// These calls have empty bodies in this stub, so replacement shaders and target buffers
		/// never affect anything. RenderWithShader above also ignores its shader and tag and just
		/// calls Render.
		/// </summary>
		public void SetReplacementShader(Shader shader, string replacementTag) { }
		public void ResetReplacementShader() { }
		public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { }
		public void SetTargetBuffers(RenderBuffer[] colorBuffer, RenderBuffer depthBuffer) { }

		public void CopyFrom(Camera other)
		{
			if (other == null) return;
			fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
			orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
			cullingMask = other.cullingMask; eventMask = other.eventMask; backgroundColor = other.backgroundColor; clearFlags = other.clearFlags;
			depthTextureMode = other.depthTextureMode; renderingPath = other.renderingPath; targetTexture = other.targetTexture;
			rect = other.rect; m_Aspect = other.m_Aspect; m_Projection = other.m_Projection; allowHDR = other.allowHDR; hdr = other.hdr;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			transform.localScale = other.transform.localScale;
		}

		internal override void CopyEngineState(Component clone)
		{
			Camera c = (Camera)clone;
			Vector3 p = c.transform.localPosition; Quaternion q = c.transform.localRotation; Vector3 s = c.transform.localScale;
			c.CopyFrom(this);
			c.transform.localPosition = p; c.transform.localRotation = q; c.transform.localScale = s;
		}
	}

	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool m_Instanced;

		public bool enabled { get; set; } = true;
		/// <summary>
		/// This stub reports visible whenever the renderer is enabled and its object is active in
		/// the hierarchy. No camera culling is done, unlike Unity, where isVisible is true only
		/// while some camera sees the renderer.
		/// </summary>
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		public Transform probeAnchor { get; set; }
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public bool useLightProbes { get; set; } = true;
		public int lightmapIndex { get; set; } = -1;

		public Material sharedMaterial
		{
			get => m_Materials.Length > 0 ? m_Materials[0] : null;
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; else m_Materials = (Material[])m_Materials.Clone(); m_Materials[0] = value; m_Instanced = false; }
		}
		public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; } }

		// Reading material(s) gives this renderer its own copies, as in Unity.
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set => sharedMaterial = value;
		}
		public Material[] materials
		{
			get { Instance(); return (Material[])m_Materials.Clone(); }
			set => sharedMaterials = value;
		}

		void Instance()
		{
			if (m_Instanced) return;
			m_Instanced = true;
			for (int i = 0; i < m_Materials.Length; i++)
				if (m_Materials[i] != null)
				{
					Material m = new Material(m_Materials[i]);
					m.name = m_Materials[i].name + " (Instance)";
					m_Materials[i] = m;
				}
		}

		public virtual Bounds bounds
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				if (mf != null && mf.sharedMesh != null) return Physics.WorldBounds(mf.sharedMesh.bounds, transform);
				return new Bounds(transform.position, Vector3.zero);
			}
		}

		/// <summary>
		/// Both property block calls do nothing in this stub. GetPropertyBlock leaves the block
		/// unchanged and SetPropertyBlock stores nothing. In Unity, GetPropertyBlock fills the
		/// block with the values last set on the renderer, and SetPropertyBlock applies them.
		/// </summary>
		public void GetPropertyBlock(MaterialPropertyBlock properties) { }
		public void SetPropertyBlock(MaterialPropertyBlock properties) { }

		internal override void CopyEngineState(Component clone)
		{
			Renderer r = (Renderer)clone;
			r.m_Materials = (Material[])m_Materials.Clone();
			r.enabled = enabled;
			r.shadowCastingMode = shadowCastingMode; r.receiveShadows = receiveShadows;
			r.reflectionProbeUsage = reflectionProbeUsage; r.probeAnchor = probeAnchor;
		}
	}

	public class MaterialPropertyBlock
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
		public void SetColor(string name, Color value) => m_Values[name] = value;
		public void SetFloat(string name, float value) => m_Values[name] = value;
		public void SetTexture(string name, Texture value) => m_Values[name] = value;
		public void SetVector(string name, Vector4 value) => m_Values[name] = value;
		public void Clear() => m_Values.Clear();
	}

	public class MeshRenderer : Renderer
	{
		public Mesh additionalVertexStreams { get; set; }
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_Mesh;
		public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
		public Mesh mesh
		{
			// This stub returns the shared mesh itself and creates a new empty Mesh only when none
			// is set. Edits through mesh therefore reach every user of that shared mesh. Unity
			// instead gives the filter its own copy of a shared mesh the first time mesh is read.
			get { if (m_Mesh == null) m_Mesh = new Mesh(); return m_Mesh; }
			set => m_Mesh = value;
		}
		internal override void CopyEngineState(Component clone) => ((MeshFilter)clone).m_Mesh = m_Mesh;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
		public bool useWorldSpace { get; set; } = true;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
		public Vector3 GetPosition(int index) => m_Positions[index];
		public void SetPositions(Vector3[] positions) => m_Positions = (Vector3[])positions.Clone();
		public void SetVertexCount(int count) => positionCount = count;
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Material sharedMaterial { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
		/// <summary>
		/// The base collider, CapsuleCollider and Collider2D are not overridden. Their bounds are
		/// therefore an empty box at the transform position, which is what the trigger step in
		/// Physics.Step tests them with. Unity instead gives the collider's real world-space
		/// extent.
		/// </summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
		public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!bounds.IntersectRay(ray, out float d) || d > maxDistance) return false;
			// This stub tests only the world axis-aligned bounds and reports the reversed ray
			// direction as the normal. Unity tests the actual collider shape and returns its
			// surface normal at the hit point.
			hitInfo = new RaycastHit { m_Collider = this, point = ray.GetPoint(d), distance = d, normal = -ray.direction };
			return true;
		}
		internal override void CopyEngineState(Component clone)
		{
			Collider c = (Collider)clone;
			c.enabled = enabled; c.isTrigger = isTrigger; c.sharedMaterial = sharedMaterial;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds => Physics.WorldBounds(new Bounds(center, size), transform);
		internal override void CopyEngineState(Component clone)
		{
			base.CopyEngineState(clone);
			((BoxCollider)clone).center = center; ((BoxCollider)clone).size = size;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public override Bounds bounds => Physics.WorldBounds(new Bounds(center, Vector3.one * radius * 2f), transform);
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }
		public override Bounds bounds => sharedMesh != null ? Physics.WorldBounds(sharedMesh.bounds, transform) : new Bounds(transform.position, Vector3.zero);
		internal override void CopyEngineState(Component clone)
		{
			base.CopyEngineState(clone);
			((MeshCollider)clone).sharedMesh = sharedMesh; ((MeshCollider)clone).convex = convex;
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
	}

	/// <summary>
	/// Nothing in this stub simulates a Rigidbody. Gravity, velocity, angularVelocity and mass
	/// never move anything, unlike Unity's physics. Rigidbodies only decide which collider pairs
	/// Physics.Step counts for trigger messages.
	/// </summary>
	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool detectCollisions { get; set; } = true;
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;
		public Collider collider => m_Collider;
		public Transform transform => m_Collider != null ? m_Collider.transform : null;
		public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		/// <summary>
		/// This stub always gives -1 and a zero texture coordinate. Unity fills in the hit triangle
		/// and its UV when the hit collider is a MeshCollider.
		/// </summary>
		public int triangleIndex => -1;
		public Vector2 textureCoord => Vector2.zero;
		public Vector3 barycentricCoordinate { get; set; }
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int IgnoreRaycastLayer = 4;
		public const int AllLayers = -1;
		public static bool queriesHitTriggers { get; set; } = true;

		// The axis-aligned world box around local bounds seen through a transform.
		internal static Bounds WorldBounds(Bounds local, Transform t)
		{
			Matrix4x4 m = t.localToWorldMatrix;
			Vector3 c = m.MultiplyPoint3x4(local.center);
			Vector3 e = local.extents;
			Vector3 we = new Vector3(
				Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
				Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
				Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
			return new Bounds(c, we * 2f);
		}

		static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if (!go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0) continue;
				foreach (Component comp in go.m_Components)
				{
					if (!(comp is BoxCollider) && !(comp is MeshCollider)) continue;
					Collider c = (Collider)comp;
					if (c.m_Destroyed || !c.enabled) continue;
					if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) continue;
					Bounds b = c.bounds;
					if (!b.IntersectRay(ray, out float d) || d > maxDistance) continue;
					Vector3 p = ray.GetPoint(d);
					hits.Add(new RaycastHit { m_Collider = c, point = p, distance = d, normal = BoxNormal(b, p, ray.direction) });
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		/// <summary>
		/// The normal is the axis of the bounds face nearest the hit point. For example, with
		/// bounds from (0,0,0) to (2,2,2) and a hit at (0,1,1), the x distance to min is 0, so the
		/// normal is (-1,0,0). A MeshCollider's triangles are never consulted, unlike Unity.
		/// </summary>
		static Vector3 BoxNormal(Bounds b, Vector3 p, Vector3 dir)
		{
			Vector3 lo = b.min, hi = b.max;
			float best = float.MaxValue; Vector3 n = -dir;
			for (int i = 0; i < 3; i++)
			{
				float dl = Math.Abs(p[i] - lo[i]), dh = Math.Abs(p[i] - hi[i]);
				if (dl < best) { best = dl; n = Vector3.zero; n[i] = -1f; }
				if (dh < best) { best = dh; n = Vector3.zero; n[i] = 1f; }
			}
			return n;
		}

		public static bool Raycast(Ray ray) => Raycast(ray, out RaycastHit h, float.PositiveInfinity, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray, out RaycastHit h, maxDistance, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray, out RaycastHit h, maxDistance, layerMask);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			List<RaycastHit> hits = Cast(ray, maxDistance, layerMask, queryTriggerInteraction);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(new Ray(origin, direction));
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(new Ray(origin, direction), maxDistance);
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), maxDistance, layerMask);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(new Ray(origin, direction), out hitInfo);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

		public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers);
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray, maxDistance, DefaultRaycastLayers);
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => Cast(ray, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal).ToArray();
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => RaycastAll(new Ray(origin, direction), maxDistance, layerMask);

		// The trigger pairs touching at the last step, the collider of lower instance id first.
		static HashSet<KeyValuePair<Collider, Collider>> s_Touching = new HashSet<KeyValuePair<Collider, Collider>>();

		internal static void Step()
		{
			List<Collider> colliders = new List<Collider>();
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component comp in go.m_Components)
					if (comp is Collider c && !c.m_Destroyed && c.enabled) colliders.Add(c);
			}
			colliders.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
			Bounds[] bounds = colliders.ConvertAll(c => c.bounds).ToArray();
			Rigidbody[] bodies = colliders.ConvertAll(c => c.attachedRigidbody).ToArray();
			HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < colliders.Count; i++)
				if (colliders[i].isTrigger)
					for (int j = 0; j < colliders.Count; j++)
					{
						if ((colliders[j].isTrigger && j <= i) || (bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j] || !bounds[i].Intersects(bounds[j])) continue;
						touching.Add(new KeyValuePair<Collider, Collider>(colliders[Math.Min(i, j)], colliders[Math.Max(i, j)]));
					}
			HashSet<Collider> live = new HashSet<Collider>(colliders);
			foreach (KeyValuePair<Collider, Collider> pair in s_Touching)
				if (!touching.Contains(pair) && live.Contains(pair.Key) && live.Contains(pair.Value)) SendTrigger("OnTriggerExit", pair);
			foreach (KeyValuePair<Collider, Collider> pair in touching)
				SendTrigger(s_Touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter", pair);
			s_Touching = touching;
		}

		static void SendTrigger(string message, KeyValuePair<Collider, Collider> pair)
		{
			SendTrigger(message, pair.Key, pair.Value);
			SendTrigger(message, pair.Value, pair.Key);
		}

		static void SendTrigger(string message, Collider to, Collider other)
		{
			if (to.m_Destroyed || other.m_Destroyed) return;
			Messaging.Send(to.gameObject, message, other);
			Rigidbody body = to.attachedRigidbody;
			if (body != null && body.gameObject != to.gameObject) Messaging.Send(body.gameObject, message, other);
		}
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest)
		{
			if (dest != null) dest.CopyFrom(source);
		}
		/// <summary>
		/// In this stub the material and pass are ignored, so these overloads only copy the source.
		/// Blit to the screen with a material does nothing. Unity runs the material's shader over
		/// the source into the destination.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => Blit(source, dest);
		public static void Blit(Texture source, Material mat) { }
		public static void CopyTexture(Texture src, Texture dst)
		{
			if (dst is RenderTexture rt) rt.CopyFrom(src);
			else if (dst is Texture2D t && src is Texture2D s && s.width == t.width && s.height == t.height) t.SetPixels32(s.GetPixels32());
			else if (dst is Texture2D t2 && src is RenderTexture r)
			{
				RenderTexture prev = RenderTexture.active;
				RenderTexture.active = r;
				t2.ReadPixels(new Rect(0, 0, Math.Min(r.width, t2.width), Math.Min(r.height, t2.height)), 0, 0);
				RenderTexture.active = prev;
			}
		}
		public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight, Texture dst, int dstElement, int dstMip, int dstX, int dstY)
		{
			for (int j = 0; j < srcHeight; j++)
				for (int i = 0; i < srcWidth; i++)
				{
					Color32 c = src is Texture2D s ? (Color32)s.GetPixel(srcX + i, srcY + j) : src is RenderTexture r ? r.PixelAt(srcX + i, srcY + j) : new Color32();
					if (dst is Texture2D d) d.SetPixel(dstX + i, dstY + j, c);
					else if (dst is RenderTexture dr) dr.SetPixelAt(dstX + i, dstY + j, c);
				}
		}
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
		public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
	}

	// Immediate-mode drawing: draws nothing, keeps the matrix stack balanced.
	public static class GL
	{
		public const int LINES = 1;
		public const int LINE_STRIP = 2;
		public const int TRIANGLES = 4;
		public const int TRIANGLE_STRIP = 5;
		public const int QUADS = 7;
		static int s_Depth;
		public static void PushMatrix() => s_Depth++;
		public static void PopMatrix() { if (s_Depth > 0) s_Depth--; }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void LoadOrtho() { }
		public static void LoadIdentity() { }
		public static void MultMatrix(Matrix4x4 m) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			if (clearColor && RenderTexture.active != null) RenderTexture.active.Clear(backgroundColor);
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static float ambientIntensity { get; set; } = 1f;
		public static Color fogColor { get; set; } = Color.gray;
		public static bool fog { get; set; }
		public static Material skybox { get; set; }
	}

	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3
	}

	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2
	}

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public LightShadows shadows { get; set; }
		public float shadowStrength { get; set; } = 1f;
		public int cullingMask { get; set; } = -1;
	}

	public class LODGroup : Component
	{
		public bool enabled { get; set; } = true;
	}

	public sealed class ReflectionProbe : Behaviour
	{
		public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
		public Vector3 center { get; set; }
		public ReflectionProbeMode mode { get; set; }
		public ReflectionProbeRefreshMode refreshMode { get; set; }
		public int resolution { get; set; } = 128;
		public float intensity { get; set; } = 1f;
		public int RenderProbe() => 1;
		public int RenderProbe(RenderTexture targetTexture) => 1;
		public bool IsFinishedRendering(int renderId) => true;
	}

	public static class StaticBatchingUtility
	{
		/// <summary>
		/// Both Combine calls do nothing in this stub. Unity merges the static meshes under the
		/// root into batches.
		/// </summary>
		public static void Combine(GameObject staticBatchRoot) { }
		public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
	}
}

namespace UnityEngine.Rendering
{
	public enum BlendMode
	{
		Zero = 0,
		One = 1,
		DstColor = 2,
		SrcColor = 3,
		OneMinusDstColor = 4,
		SrcAlpha = 5,
		OneMinusSrcColor = 6,
		DstAlpha = 7,
		OneMinusDstAlpha = 8,
		SrcAlphaSaturate = 9,
		OneMinusSrcAlpha = 10
	}

	public enum ReflectionProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		BlendProbesAndSkybox = 2,
		Simple = 3
	}

	public enum ReflectionProbeMode
	{
		Baked = 0,
		Realtime = 1,
		Custom = 2
	}

	public enum ReflectionProbeRefreshMode
	{
		OnAwake = 0,
		EveryFrame = 1,
		ViaScripting = 2
	}

	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3
	}

	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		UseProxyVolume = 2
	}
}
