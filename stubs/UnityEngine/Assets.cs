// Stand-in for the Unity engine: assets that hold data (Texture, Texture2D, RenderTexture, Material, Shader,
// Mesh, Font, TextAsset). Texture2D keeps real pixels (row 0 at the bottom, as in Unity); LoadImage decodes
// PNG and JPEG with StbImageSharp and EncodeToPNG/EncodeToJPG encode with StbImageWriteSharp. Nothing is
// drawn: a RenderTexture keeps a pixel buffer that Graphics.Blit fills from a texture and that Render leaves
// as it is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		R16 = 9,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		BGRA32 = 14,
		RGBAHalf = 17,
		RGBAFloat = 20
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
		Mirror = 2,
		MirrorOnce = 3
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Shadowmap = 3,
		RGB565 = 4,
		ARGB4444 = 5,
		ARGB1555 = 6,
		Default = 7,
		ARGB2101010 = 8,
		DefaultHDR = 9,
		ARGBFloat = 11,
		RGFloat = 12,
		RGHalf = 13,
		RFloat = 14,
		RHalf = 15,
		R8 = 16
	}

	public enum RenderTextureReadWrite
	{
		Default = 0,
		Linear = 1,
		sRGB = 2
	}

	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public virtual int width { get => m_Width; set => m_Width = value; }
		public virtual int height { get => m_Height; set => m_Height = value; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public int anisoLevel { get; set; } = 1;
		public float mipMapBias { get; set; }
		public Vector2 texelSize => new Vector2(1f / Math.Max(1, width), 1f / Math.Max(1, height));
		/// <summary>
		/// This always returns IntPtr.Zero because no GPU texture stands behind it. Unity returns
		/// the native texture handle.
		/// </summary>
		public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
	}

	public sealed class Texture2D : Texture
	{
		Color32[] m_Pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			format = textureFormat;
			mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
			m_Pixels = new Color32[m_Width * m_Height];
			for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color32(205, 205, 205, 205);
		}

		public TextureFormat format { get; private set; }
		public int mipmapCount { get; private set; }
		/// <summary>
		/// This is always true here, even after Apply with makeNoLongerReadable or LoadImage with
		/// markNonReadable. In Unity, both of those leave the texture unreadable, and GetPixels
		/// then throws.
		/// </summary>
		public bool isReadable => true;
		public override int width { get => m_Width; set => throw new UnityException("Texture2D.width cannot be set"); }
		public override int height { get => m_Height; set => throw new UnityException("Texture2D.height cannot be set"); }

		static Texture2D s_White, s_Black;
		public static Texture2D whiteTexture { get { if (s_White == null) { s_White = new Texture2D(4, 4); s_White.Fill(new Color32(255, 255, 255, 255)); } return s_White; } }
		public static Texture2D blackTexture { get { if (s_Black == null) { s_Black = new Texture2D(4, 4); s_Black.Fill(new Color32(0, 0, 0, 255)); } return s_Black; } }

		internal void Fill(Color32 c) { for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c; }
		internal Color32[] RawPixels => m_Pixels;

		int Wrap(int v, int size)
		{
			if (size <= 0) return 0;
			if (wrapMode == TextureWrapMode.Repeat) { v %= size; return v < 0 ? v + size : v; }
			// Mirror and MirrorOnce are clamped here. Unity's GetPixel mirrors the coordinates for
			// those wrap modes.
			return v < 0 ? 0 : (v >= size ? size - 1 : v);
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Pixels.Length == 0) return Color.clear;
			return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
		}
		public Color GetPixelBilinear(float u, float v)
		{
			if (m_Pixels.Length == 0) return Color.clear;
			float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
			int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
			float fx = x - x0, fy = y - y0;
			Color a = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color b = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.LerpUnclamped(a, b, fy);
		}
		public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
		/// <summary>
		/// The mip level is ignored and the full-size pixels come back, since no mip levels are
		/// kept. Unity returns the smaller block of that level.
		/// </summary>
		public Color[] GetPixels(int miplevel) => GetPixels();
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					r[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
			return r;
		}
		public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
		public Color32[] GetPixels32(int miplevel) => GetPixels32();

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			m_Pixels[y * m_Width + x] = color;
		}
		public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
		/// <summary>
		/// This always writes the full-size pixels, whatever the mip level. Unity writes to the
		/// level asked for.
		/// </summary>
		public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) => SetPixels(x, y, blockWidth, blockHeight, colors);
		public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, m_Width, m_Height, colors);
		public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
				{
					int px = x + i, py = y + j;
					if (px >= 0 && py >= 0 && px < m_Width && py < m_Height) m_Pixels[py * m_Width + px] = colors[j * blockWidth + i];
				}
		}

		/// <summary>
		/// These do nothing here. Unity uploads the pixels to the GPU at this point. With
		/// makeNoLongerReadable, Unity also drops the CPU copy, whereas here the pixels stay
		/// readable.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		public bool Resize(int width, int height)
		{
			m_Width = width; m_Height = height;
			m_Pixels = new Color32[width * height];
			return true;
		}
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }
		public bool Reinitialize(int width, int height) => Resize(width, height);
		public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) => Resize(width, height, format, hasMipMap);

		public bool LoadImage(byte[] data) => LoadImage(data, false);
		/// <summary>
		/// StbImageSharp also decodes formats such as BMP, TGA and GIF, which Unity's LoadImage
		/// does not load. markNonReadable is ignored.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length == 0) return false;
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { img = null; }
			if (img == null || img.Data == null)
			{
				// Unity shows a failed load as an 8x8 question-mark texture.
				Resize(8, 8);
				Fill(new Color32(255, 0, 255, 255));
				return false;
			}
			m_Width = img.Width; m_Height = img.Height;
			m_Pixels = new Color32[m_Width * m_Height];
			byte[] d = img.Data;
			for (int y = 0; y < m_Height; y++)
			{
				int src = (m_Height - 1 - y) * m_Width * 4, dst = y * m_Width;
				for (int x = 0; x < m_Width; x++, src += 4)
					m_Pixels[dst + x] = new Color32(d[src], d[src + 1], d[src + 2], d[src + 3]);
			}
			format = img.SourceComp == StbImageSharp.ColorComponents.RedGreenBlue || img.SourceComp == StbImageSharp.ColorComponents.Grey ? TextureFormat.RGB24 : TextureFormat.RGBA32;
			return true;
		}

		public void LoadRawTextureData(byte[] data)
		{
			// This copies as many whole 4-byte pixels as the array holds and leaves the rest
			// unchanged, whatever the format. Unity reads the bytes in the texture's own format
			// and throws a UnityException when the array is too small.
			for (int i = 0; i < m_Pixels.Length && i * 4 + 3 < data.Length; i++)
				m_Pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
		}
		public byte[] GetRawTextureData()
		{
			// The result is always 4 bytes per pixel in RGBA order, with no mip levels, whatever
			// format says. Unity returns the bytes in the texture's format, mip levels included.
			byte[] d = new byte[m_Pixels.Length * 4];
			for (int i = 0; i < m_Pixels.Length; i++) { d[i * 4] = m_Pixels[i].r; d[i * 4 + 1] = m_Pixels[i].g; d[i * 4 + 2] = m_Pixels[i].b; d[i * 4 + 3] = m_Pixels[i].a; }
			return d;
		}

		byte[] TopDownRGBA()
		{
			byte[] d = new byte[m_Width * m_Height * 4];
			for (int y = 0; y < m_Height; y++)
			{
				int src = (m_Height - 1 - y) * m_Width, dst = y * m_Width * 4;
				for (int x = 0; x < m_Width; x++, dst += 4)
				{
					Color32 c = m_Pixels[src + x];
					d[dst] = c.r; d[dst + 1] = c.g; d[dst + 2] = c.b; d[dst + 3] = c.a;
				}
			}
			return d;
		}

		public byte[] EncodeToPNG()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(TopDownRGBA(), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}
		public byte[] EncodeToJPG() => EncodeToJPG(75);
		public byte[] EncodeToJPG(int quality)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownRGBA(), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, Mathf.Clamp(quality, 1, 100));
				return ms.ToArray();
			}
		}

		// Copies from RenderTexture.active (whose pixels nothing draws: blank unless blitted from a texture).
		public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture rt = RenderTexture.active;
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
				{
					// With no active RenderTexture, this gives transparent black. Unity reads from
					// the screen in that case.
					Color32 c = rt != null ? rt.PixelAt((int)source.x + i, (int)source.y + j) : new Color32(0, 0, 0, 0);
					int px = destX + i, py = destY + j;
					if (px >= 0 && py >= 0 && px < m_Width && py < m_Height) m_Pixels[py * m_Width + px] = c;
				}
		}

		internal override Object CloneAsset()
		{
			Texture2D t = (Texture2D)base.CloneAsset();
			t.m_Pixels = (Color32[])m_Pixels.Clone();
			return t;
		}
	}

	public struct RenderBuffer
	{
	}

	public class RenderTexture : Texture
	{
		Color32[] m_Pixels;
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			m_Width = width; m_Height = height;
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;
		public bool useMipMap { get; set; }
		public bool autoGenerateMips { get; set; } = true;
		public bool isPowerOfTwo { get; set; }
		public RenderBuffer colorBuffer => new RenderBuffer();
		public RenderBuffer depthBuffer => new RenderBuffer();
		public bool IsCreated() => m_Pixels != null;
		public bool Create() { Buffer(); return true; }
		public void Release() { m_Pixels = null; }
		public void DiscardContents() { }
		public void MarkRestoreExpected() { }

		Color32[] Buffer()
		{
			if (m_Pixels == null || m_Pixels.Length != Math.Max(0, m_Width * m_Height)) m_Pixels = new Color32[Math.Max(0, m_Width * m_Height)];
			return m_Pixels;
		}
		internal Color32 PixelAt(int x, int y)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return new Color32(0, 0, 0, 0);
			return Buffer()[y * m_Width + x];
		}
		internal void SetPixelAt(int x, int y, Color32 c)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			Buffer()[y * m_Width + x] = c;
		}
		internal void CopyFrom(Texture source)
		{
			Color32[] dst = Buffer();
			for (int y = 0; y < m_Height; y++)
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = new Color32(0, 0, 0, 0);
					if (source is Texture2D t && t.width > 0 && t.height > 0) c = t.GetPixelBilinear((x + 0.5f) / m_Width, (y + 0.5f) / m_Height);
					else if (source is RenderTexture r && r.width > 0 && r.height > 0) c = r.PixelAt(x * r.width / Math.Max(1, m_Width), y * r.height / Math.Max(1, m_Height));
					dst[y * m_Width + x] = c;
				}
		}
		internal void Clear(Color c) { Color32 cc = c; Color32[] b = Buffer(); for (int i = 0; i < b.Length; i++) b[i] = cc; }

		static readonly List<RenderTexture> s_Temporary = new List<RenderTexture>();
		public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0, RenderTextureFormat.Default);
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
		/// <summary>
		/// This always makes a new texture. Unity keeps released temporaries in a pool and hands
		/// back a matching one when it can.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			RenderTexture rt = new RenderTexture(width, height, depthBuffer, format);
			s_Temporary.Add(rt);
			return rt;
		}
		public static void ReleaseTemporary(RenderTexture temp) { s_Temporary.Remove(temp); temp?.Release(); }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		static readonly Dictionary<string, float> s_GlobalFloats = new Dictionary<string, float>();

		public bool isSupported => true;
		public int maximumLOD { get; set; }

		public static Shader Find(string name)
		{
			if (name == null) return null;
			lock (s_Shaders)
			{
				// Any name gives a shader here, unknown names included. Unity's Shader.Find
				// returns null for a shader it cannot find.
				if (!s_Shaders.TryGetValue(name, out Shader s)) { s = new Shader { name = name }; s_Shaders[name] = s; }
				return s;
			}
		}
		public static int PropertyToID(string name)
		{
			lock (s_Ids)
			{
				if (!s_Ids.TryGetValue(name, out int id)) { id = s_Ids.Count + 1; s_Ids[name] = id; }
				return id;
			}
		}
		public static void SetGlobalFloat(string name, float value) => s_GlobalFloats[name] = value;
		public static float GetGlobalFloat(string name) => s_GlobalFloats.TryGetValue(name, out float v) ? v : 0f;
		/// <summary>
		/// Global keywords are not recorded here, so no material or shader ever sees them. Unity
		/// keeps them as global state.
		/// </summary>
		public static void EnableKeyword(string keyword) { }
		public static void DisableKeyword(string keyword) { }
	}

	public class Material : Object
	{
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
		HashSet<string> m_Keywords = new HashSet<string>();

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; m_Colors["_Color"] = Color.white; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			CopyPropertiesFromMaterial(source);
		}
		/// <summary>
		/// The contents are ignored, and the material always uses the shader found under the name
		/// Standard.
		/// </summary>
		public Material(string contents) : this(Shader.Find("Standard")) { }

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public bool enableInstancing { get; set; }
		/// <summary>
		/// This is fixed at one pass, and SetPass always returns true, whatever the shader. Unity
		/// takes both from the shader.
		/// </summary>
		public int passCount => 1;

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
		public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
		public string[] shaderKeywords { get => m_Keywords.ToArray(); set => m_Keywords = new HashSet<string>(value ?? new string[0]); }

		public void SetColor(string name, Color value) => m_Colors[name] = value;
		public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color c) ? c : Color.clear;
		public void SetFloat(string name, float value) => m_Floats[name] = value;
		public float GetFloat(string name) => m_Floats.TryGetValue(name, out float f) ? f : 0f;
		public void SetInt(string name, int value) => m_Floats[name] = value;
		public int GetInt(string name) => (int)GetFloat(name);
		public void SetVector(string name, Vector4 value) => m_Vectors[name] = value;
		public Vector4 GetVector(string name) => m_Vectors.TryGetValue(name, out Vector4 v) ? v : Vector4.zero;
		public void SetTexture(string name, Texture value) => m_Textures[name] = value;
		public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture t) ? t : null;
		public void SetTextureOffset(string name, Vector2 value) => m_Offsets[name] = value;
		public Vector2 GetTextureOffset(string name) => m_Offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;
		public void SetTextureScale(string name, Vector2 value) => m_Scales[name] = value;
		public Vector2 GetTextureScale(string name) => m_Scales.TryGetValue(name, out Vector2 v) ? v : Vector2.one;
		/// <summary>
		/// This is true only for names that have been set, plus _Color from the Shader constructor
		/// or a copied material. Unity answers from the properties the shader declares, set or not.
		/// </summary>
		public bool HasProperty(string name) => m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name) || m_Vectors.ContainsKey(name) || m_Textures.ContainsKey(name);
		public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
		public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
		public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
		public bool SetPass(int pass) => true;

		public void CopyPropertiesFromMaterial(Material mat)
		{
			m_Colors = new Dictionary<string, Color>(mat.m_Colors);
			m_Floats = new Dictionary<string, float>(mat.m_Floats);
			m_Vectors = new Dictionary<string, Vector4>(mat.m_Vectors);
			m_Textures = new Dictionary<string, Texture>(mat.m_Textures);
			m_Offsets = new Dictionary<string, Vector2>(mat.m_Offsets);
			m_Scales = new Dictionary<string, Vector2>(mat.m_Scales);
			m_Keywords = new HashSet<string>(mat.m_Keywords);
			renderQueue = mat.renderQueue;
		}

		internal override Object CloneAsset()
		{
			Material m = (Material)base.CloneAsset();
			m.CopyPropertiesFromMaterial(this);
			return m;
		}
	}

	public enum MeshTopology
	{
		Triangles = 0,
		Quads = 2,
		Lines = 3,
		LineStrip = 4,
		Points = 5
	}

	public struct BoneWeight
	{
		public float weight0, weight1, weight2, weight3;
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_UV = new Vector2[0];
		Vector2[] m_UV2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
		List<MeshTopology> m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };

		public Mesh() { name = ""; }

		public Bounds bounds { get; set; }
		public bool isReadable => true;
		public int vertexCount => m_Vertices.Length;
		public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); } }
		public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = value == null ? new Vector4[0] : (Vector4[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		public Vector2[] uv2 { get => (Vector2[])m_UV2.Clone(); set => m_UV2 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); }
		public Color32[] colors32
		{
			get { Color32[] r = new Color32[m_Colors.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Colors[i]; return r; }
			set { m_Colors = value == null ? new Color[0] : value.Select(c => (Color)c).ToArray(); }
		}
		public int[] triangles
		{
			get { List<int> all = new List<int>(); for (int i = 0; i < m_SubMeshes.Count; i++) if (m_Topologies[i] == MeshTopology.Triangles) all.AddRange(m_SubMeshes[i]); return all.ToArray(); }
			set { m_SubMeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() }; m_Topologies = new List<MeshTopology> { MeshTopology.Triangles }; RecalculateBounds(); }
		}
		public int subMeshCount
		{
			get => m_SubMeshes.Count;
			set
			{
				while (m_SubMeshes.Count < value) { m_SubMeshes.Add(new int[0]); m_Topologies.Add(MeshTopology.Triangles); }
				while (m_SubMeshes.Count > value && m_SubMeshes.Count > 1) { m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); m_Topologies.RemoveAt(m_Topologies.Count - 1); }
			}
		}
		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];

		public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
		public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
		public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
		public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
		public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh);
		public void SetTriangles(List<int> triangles, int submesh) => SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh);
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			// The submesh count grows to fit here. Unity rejects a submesh index at or past
			// subMeshCount with an error.
			if (submesh >= subMeshCount) subMeshCount = submesh + 1;
			m_SubMeshes[submesh] = indices == null ? new int[0] : (int[])indices.Clone();
			m_Topologies[submesh] = topology;
		}
		public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
		public int[] GetIndices(int submesh) => (int[])m_SubMeshes[submesh].Clone();
		public MeshTopology GetTopology(int submesh) => m_Topologies[submesh];

		public void Clear() => Clear(true);
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0];
			m_UV = new Vector2[0]; m_UV2 = new Vector2[0]; m_Colors = new Color[0];
			m_SubMeshes = new List<int[]> { new int[0] }; m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 lo = m_Vertices[0], hi = m_Vertices[0];
			foreach (Vector3 v in m_Vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
			Bounds b = new Bounds();
			b.SetMinMax(lo, hi);
			bounds = b;
		}

		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			for (int s = 0; s < m_SubMeshes.Count; s++)
			{
				if (m_Topologies[s] != MeshTopology.Triangles) continue;
				int[] t = m_SubMeshes[s];
				for (int i = 0; i + 2 < t.Length; i += 3)
				{
					Vector3 fn = Vector3.Cross(m_Vertices[t[i + 1]] - m_Vertices[t[i]], m_Vertices[t[i + 2]] - m_Vertices[t[i]]);
					n[t[i]] += fn; n[t[i + 1]] += fn; n[t[i + 2]] += fn;
				}
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}
		/// <summary>
		/// This only fills zeros. Unity computes tangents from the normals and UVs.
		/// </summary>
		public void RecalculateTangents() { m_Tangents = new Vector4[m_Vertices.Length]; }
		public void Optimize() { }
		public void MarkDynamic() { }
		/// <summary>
		/// These do nothing. After UploadMeshData(true), isReadable still says true here, while in
		/// Unity the mesh becomes unreadable.
		/// </summary>
		public void UploadMeshData(bool markNoLongerReadable) { }

		public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true);
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) => CombineMeshes(combine, mergeSubMeshes, true);
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			List<Vector2> uv = new List<Vector2>(), uv2 = new List<Vector2>();
			List<Color> col = new List<Color>();
			List<int[]> subs = new List<int[]>();
			List<int> merged = new List<int>();
			bool anyNormals = false, anyUV = false, anyUV2 = false, anyColors = false;
			foreach (CombineInstance ci in combine) { if (ci.mesh == null) continue; anyNormals |= ci.mesh.m_Normals.Length > 0; anyUV |= ci.mesh.m_UV.Length > 0; anyUV2 |= ci.mesh.m_UV2.Length > 0; anyColors |= ci.mesh.m_Colors.Length > 0; }
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null) continue;
				int baseIndex = v.Count;
				Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
				foreach (Vector3 p in m.m_Vertices) v.Add(mat.MultiplyPoint3x4(p));
				if (anyNormals) for (int i = 0; i < m.m_Vertices.Length; i++) n.Add(i < m.m_Normals.Length ? mat.MultiplyVector(m.m_Normals[i]).normalized : Vector3.zero);
				if (anyUV) for (int i = 0; i < m.m_Vertices.Length; i++) uv.Add(i < m.m_UV.Length ? m.m_UV[i] : Vector2.zero);
				if (anyUV2) for (int i = 0; i < m.m_Vertices.Length; i++) uv2.Add(i < m.m_UV2.Length ? m.m_UV2[i] : Vector2.zero);
				if (anyColors) for (int i = 0; i < m.m_Vertices.Length; i++) col.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
				int sub = Math.Min(Math.Max(ci.subMeshIndex, 0), m.m_SubMeshes.Count - 1);
				int[] idx = m.m_SubMeshes[sub].Select(i => i + baseIndex).ToArray();
				if (mergeSubMeshes) merged.AddRange(idx); else subs.Add(idx);
			}
			m_Vertices = v.ToArray(); m_Normals = n.ToArray(); m_UV = uv.ToArray(); m_UV2 = uv2.ToArray(); m_Colors = col.ToArray();
			// The source meshes' tangents are dropped. Unity's CombineMeshes carries tangents
			// over.
			m_Tangents = new Vector4[0];
			if (mergeSubMeshes) subs = new List<int[]> { merged.ToArray() };
			if (subs.Count == 0) subs.Add(new int[0]);
			m_SubMeshes = subs;
			m_Topologies = subs.Select(s => MeshTopology.Triangles).ToList();
			RecalculateBounds();
		}

		internal override Object CloneAsset()
		{
			Mesh m = (Mesh)base.CloneAsset();
			m.m_SubMeshes = m_SubMeshes.Select(s => (int[])s.Clone()).ToList();
			m.m_Topologies = new List<MeshTopology>(m_Topologies);
			return m;
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }

		public string[] fontNames { get; set; } = new string[0];
		public int fontSize { get; set; } = 16;
		public bool dynamic => true;
		public Material material { get; set; }

		public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontNames = new[] { fontname }, fontSize = size };
		public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "") { fontNames = fontnames ?? new string[0], fontSize = size };

		// The font families installed on this machine (fontconfig on Linux, the Fonts folder on Windows).
		public static string[] GetOSInstalledFontNames()
		{
			SortedSet<string> names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
			try
			{
				using (System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection())
					foreach (System.Drawing.FontFamily f in fonts.Families) names.Add(f.Name);
			}
			catch (Exception) { }
			if (names.Count == 0)
			{
				// No GDI+ here: ask fontconfig.
				try
				{
					System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("fc-list", ": family") { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true };
					using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
					{
						string line;
						while ((line = p.StandardOutput.ReadLine()) != null)
							foreach (string n in line.Split(','))
								if (n.Trim().Length > 0) names.Add(n.Trim());
						p.WaitForExit();
					}
				}
				catch (Exception) { }
			}
			return names.ToArray();
		}

		/// <summary>
		/// No glyph atlas is built, so these do nothing. HasCharacter below says yes for every
		/// character, where Unity checks the font.
		/// </summary>
		public void RequestCharactersInTexture(string characters) { }
		public void RequestCharactersInTexture(string characters, int size) { }
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
		public bool HasCharacter(char c) => true;
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}

	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
		public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
		public byte[] bytes => m_Bytes;
		public override string ToString() => text;
	}
}
