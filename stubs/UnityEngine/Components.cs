// Stand-in for Unity's engine components and assets (renderers, materials, textures, camera, animation, audio, physics): value holders.
// Nothing draws, plays sound or moves; Physics ray casts hit nothing; an Animator state played counts as finished on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	// ---- assets ----
	public class Texture : Object
	{
		[SerializeField] internal int m_Width = 4, m_Height = 4;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
	}
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, ETC_RGB4 = 34 }

	public class Texture2D : Texture
	{
		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
		byte[] m_Data;
		public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_Width = width; m_Height = height; this.format = format; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height, format, mipmap) { }
		/// <summary>Keeps the bytes; reads the size of a PNG or JPEG header.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null) return false;
			m_Data = data;
			int w, h;
			if (ImageSize(data, out w, out h)) { m_Width = w; m_Height = h; }
			// Any non-null bytes give true here, even when they are neither PNG nor JPEG, and the
			// size then stays as it was; Unity returns false for data it cannot decode.
			return true;
		}
		public bool LoadImage(byte[] data, bool markNonReadable) => LoadImage(data);
		internal static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF) { i++; continue; }
					byte m = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}
		/// <summary>
		/// Does nothing in this stub; Unity uploads the pixel changes to the GPU here.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		/// <summary>
		/// Does nothing in this stub, so the texture keeps its old bytes; Unity copies pixels from
		/// the active render target into the texture.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
		/// <summary>
		/// Returns the bytes last given to LoadImage unchanged (PNG bytes stay PNG), or an empty
		/// array, and the quality argument is ignored; Unity encodes the texture's pixels as JPEG.
		/// </summary>
		public byte[] EncodeToJPG() => m_Data ?? new byte[0];
		public byte[] EncodeToJPG(int quality) => m_Data ?? new byte[0];
		/// <summary>
		/// Only the reported size changes here; no pixel data is touched.
		/// </summary>
		public bool Resize(int width, int height) { m_Width = width; m_Height = height; return true; }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; set; }
		public Rect rect { get; set; }
	}

	public sealed class Font : Object
	{
		public Material material { get; set; }
		public int fontSize { get; set; }
		public bool dynamic { get; set; } = true;
		public Font() { }
		public Font(string name) { this.name = name; }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		public static int globalMaximumLOD { get; set; } = int.MaxValue;
		public int renderQueue { get; set; } = 2000;
		/// <summary>A blank shader of that name (shaders are not compiled here).</summary>
		public static Shader Find(string name) => new Shader { name = name };
		public static int PropertyToID(string name)
		{
			lock (s_Ids) { int id; if (!s_Ids.TryGetValue(name, out id)) s_Ids[name] = id = s_Ids.Count + 1; return id; }
		}
		internal static string IdName(int id)
		{
			lock (s_Ids) foreach (var kv in s_Ids) if (kv.Value == id) return kv.Key;
			return "#" + id;
		}
	}

	public class Material : Object
	{
		[SerializeField] Shader m_Shader;
		int m_RenderQueue = -1;
		Dictionary<string, object> m_Props = new Dictionary<string, object>();
		public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source) { CopyPropertiesFromMaterial(source); name = source != null ? source.name : ""; }
		public Material(string contents) { m_Shader = new Shader { name = contents }; }
		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		public int renderQueue { get { return m_RenderQueue < 0 && m_Shader != null ? m_Shader.renderQueue : m_RenderQueue; } set { m_RenderQueue = value; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		T Get<T>(string key, T def) { object v; return m_Props.TryGetValue(key, out v) && v is T ? (T)v : def; }
		/// <summary>
		/// Always true in this stub, whatever the shader; Unity returns false when the shader lacks
		/// the property.
		/// </summary>
		public bool HasProperty(string name) => true;
		public bool HasProperty(int nameID) => true;
		public void SetColor(string name, Color value) { m_Props[name] = value; }
		public void SetColor(int nameID, Color value) { SetColor(Shader.IdName(nameID), value); }
		public Color GetColor(string name) => Get(name, Color.white);
		public Color GetColor(int nameID) => GetColor(Shader.IdName(nameID));
		public void SetFloat(string name, float value) { m_Props[name] = value; }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.IdName(nameID), value); }
		public float GetFloat(string name) => Get(name, 0f);
		public float GetFloat(int nameID) => GetFloat(Shader.IdName(nameID));
		public void SetInt(string name, int value) { m_Props[name] = (float)value; }
		public int GetInt(string name) => (int)Get(name, 0f);
		public void SetVector(string name, Vector4 value) { m_Props[name] = value; }
		public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IdName(nameID), value); }
		public void SetTexture(string name, Texture value) { m_Props[name] = value; }
		public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IdName(nameID), value); }
		public Texture GetTexture(string name) => Get<Texture>(name, null);
		public Texture GetTexture(int nameID) => GetTexture(Shader.IdName(nameID));
		public void SetTextureOffset(string name, Vector2 value) { m_Props[name + "_ST_offset"] = value; }
		public Vector2 GetTextureOffset(string name) => Get(name + "_ST_offset", Vector2.zero);
		public void SetTextureScale(string name, Vector2 value) { m_Props[name + "_ST_scale"] = value; }
		public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
		public void CopyPropertiesFromMaterial(Material mat)
		{
			if (mat == null) return;
			m_Shader = mat.m_Shader;
			m_RenderQueue = mat.m_RenderQueue;
			m_Props = new Dictionary<string, object>(mat.m_Props);
		}
	}

	public class Mesh : Object
	{
		/// <summary>
		/// The getter hands back the stored array itself, so writing into it changes the mesh;
		/// Unity returns a new copy on each read.
		/// </summary>
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }
		public int vertexCount => vertices.Length;
		/// <summary>
		/// The submesh index is ignored, so every submesh shares one triangle list; Unity keeps a
		/// separate list per submesh.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; colors = new Color[0]; }
	}

	public class AudioClip : Object
	{
		public float length { get; set; }
		public int samples { get; set; }
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
		public float frameRate { get; set; } = 30f;
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; }
	}

	// ---- renderers ----
	public class Renderer : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		[SerializeField] internal Material[] m_Materials = new Material[0];
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		/// <summary>
		/// Depends only on the enabled flag and the object being active; Unity reports whether any
		/// camera actually sees the renderer.
		/// </summary>
		public bool isVisible => m_Enabled && gameObject.activeInHierarchy;
		/// <summary>
		/// Always a zero-size box at the transform's position; Unity gives the world-space box
		/// around the drawn geometry.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}
		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); } }
		/// <summary>As in Unity, reading material gives this renderer its own copy.</summary>
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0) m_Materials = new[] { new Material((Shader)null) { name = "Default-Material" } };
				Material m = m_Materials[0];
				// An instance is recognised only by the " (Instance)" name suffix, so a shared
				// material whose name already ends that way is handed out uncopied and changes to
				// it reach every user.
				if (m != null && !m.name.EndsWith(" (Instance)")) { m = new Material(m) { name = m.name + " (Instance)" }; m_Materials[0] = m; }
				return m;
			}
			set { sharedMaterial = value; }
		}
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++)
				{
					Material m = m_Materials[i];
					if (m != null && !m.name.EndsWith(" (Instance)")) m_Materials[i] = new Material(m) { name = m.name + " (Instance)" };
				}
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; }
		}
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}
	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		public bool useWorldSpace { get; set; } = true;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public void SetVertexCount(int count) { Array.Resize(ref m_Positions, Math.Max(0, count)); }
		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		public Vector3 GetPosition(int index) => m_Positions[index];
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}
	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// Returns the shared mesh itself; Unity makes this filter its own copy of a shared mesh on
		/// first access.
		/// </summary>
		public Mesh mesh { get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; } set { sharedMesh = value; } }
	}

	public sealed class TextMesh : Component
	{
		[SerializeField] string m_Text = "";
		public string text { get { return m_Text; } set { m_Text = value; } }
		public Color color { get; set; } = Color.white;
		public int fontSize { get; set; }
		public Font font { get; set; }
		public FontStyle fontStyle { get; set; }
	}

	// ---- camera ----
	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public int pixelWidth => (int)(Screen.width * rect.width);
		public int pixelHeight => (int)(Screen.height * rect.height);
		public Rect pixelRect => new Rect(Screen.width * rect.x, Screen.height * rect.y, pixelWidth, pixelHeight);
		public float aspect { get { return m_Aspect > 0 ? m_Aspect : pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } set { m_Aspect = value; } }
		float m_Aspect = -1f;
		Matrix4x4? m_Projection;

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		static Camera s_Main;
		public static Camera main
		{
			get
			{
				Camera m = s_Main;
				if (m != null && m.enabled && m.gameObject.CompareTag("MainCamera") && m.gameObject.activeInHierarchy) return m;
				s_Main = null;
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return s_Main = c;
				}
				return null;
			}
		}
		/// <summary>
		/// Always the main camera here; Unity gives the camera that is rendering right now, and
		/// null outside rendering.
		/// </summary>
		public static Camera current => main;
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> r = new List<Camera>();
				foreach (Object o in Object.FindObjectsOfType(typeof(Camera))) if (((Camera)o).enabled) r.Add((Camera)o);
				return r.ToArray();
			}
		}

		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 flip = Matrix4x4.identity; flip.m22 = -1f;
				return flip * transform.worldToLocalMatrix;
			}
		}
		public Matrix4x4 projectionMatrix
		{
			get { return m_Projection ?? DefaultProjection(); }
			set { m_Projection = value; }
		}
		public void ResetProjectionMatrix() { m_Projection = null; }
		Matrix4x4 DefaultProjection()
		{
			Matrix4x4 m = new Matrix4x4();
			float n = nearClipPlane, f = farClipPlane;
			if (orthographic)
			{
				float h = orthographicSize, w = h * aspect;
				m.m00 = 1f / w; m.m11 = 1f / h; m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f;
			}
			else
			{
				float t = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
				m.m00 = t / aspect; m.m11 = t; m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
			}
			return m;
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector4 c = projectionMatrix * (worldToCameraMatrix * new Vector4(p.x, p.y, p.z, 1f));
			float w = c.w == 0 ? 1f : c.w;
			Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(p);
			return new Vector3((c.x / w + 1f) * 0.5f, (c.y / w + 1f) * 0.5f, -cam.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Matrix4x4 inv = (projectionMatrix * worldToCameraMatrix).inverse;
			float depth = v.z;
			// clip-space z for the requested eye depth
			Vector4 eye = new Vector4(0, 0, -depth, 1);
			Vector4 clip = projectionMatrix * eye;
			float zNdc = clip.w == 0 ? 0 : clip.z / clip.w;
			Vector4 ndc = new Vector4(v.x * 2f - 1f, v.y * 2f - 1f, zNdc, 1f);
			Vector4 w = inv * ndc;
			return w.w == 0 ? (Vector3)w : new Vector3(w.x / w.w, w.y / w.w, w.z / w.w);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = WorldToViewportPoint(p);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
		public Vector3 ScreenToViewportPoint(Vector3 p)
		{
			Rect r = pixelRect;
			return new Vector3(r.width == 0 ? 0 : (p.x - r.x) / r.width, r.height == 0 ? 0 : (p.y - r.y) / r.height, p.z);
		}
		public Ray ViewportPointToRay(Vector3 v)
		{
			Vector3 a = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			Vector3 b = ViewportToWorldPoint(new Vector3(v.x, v.y, farClipPlane));
			return new Ray(a, b - a);
		}
		public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
		/// <summary>
		/// Does nothing in this stub; Unity renders the camera once on request.
		/// </summary>
		public void Render() { }
	}

	// ---- animation ----
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

	public sealed class AnimationState
	{
		public string name { get; set; }
		public AnimationClip clip { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float normalizedTime { get { return length > 0 ? time / length : 0f; } set { time = value * length; } }
		public float length => clip != null ? clip.length : 0f;
		public float weight { get; set; } = 1f;
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
		public int layer { get; set; }
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		[SerializeField] AnimationClip m_Clip;
		[SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
		readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
		string m_Playing;
		public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public WrapMode wrapMode { get; set; }
		public bool isPlaying => m_Playing != null;
		public AnimationState this[string name] => State(name);
		AnimationState State(string name)
		{
			if (name == null) return null;
			AnimationState s;
			if (!m_States.TryGetValue(name, out s))
			{
				AnimationClip c = GetClip(name) ?? new AnimationClip { name = name };
				m_States[name] = s = new AnimationState { name = name, clip = c, wrapMode = wrapMode };
			}
			return s;
		}
		public AnimationClip GetClip(string name)
		{
			if (m_Clip != null && m_Clip.name == name) return m_Clip;
			foreach (AnimationClip c in m_Clips) if (c != null && c.name == name) return c;
			return null;
		}
		public bool Play() => Play(m_Clip != null ? m_Clip.name : null);
		/// <summary>
		/// The state's time is never advanced, so isPlaying stays true until Stop even for a clip
		/// that does not loop; Unity stops a finished clip by itself.
		/// </summary>
		public bool Play(string animation) { if (animation == null) return false; m_Playing = animation; State(animation).time = 0; State(animation).enabled = true; return true; }
		public void CrossFade(string animation) { Play(animation); }
		/// <summary>
		/// The fade length is ignored and the switch is instant; Unity blends over that time.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		/// <summary>
		/// Plays at once here, replacing the current clip; Unity starts the queued clip only after
		/// the current one ends.
		/// </summary>
		public AnimationState PlayQueued(string animation) { Play(animation); return State(animation); }
		public bool IsPlaying(string name) => m_Playing == name;
		public void Stop() { m_Playing = null; }
		public void Stop(string name) { if (m_Playing == name) m_Playing = null; }
		/// <summary>
		/// Does nothing in this stub; Unity applies the current state's pose.
		/// </summary>
		public void Sample() { }
		public IEnumerator GetEnumerator()
		{
			List<AnimationState> l = new List<AnimationState>();
			if (m_Clip != null) l.Add(State(m_Clip.name));
			foreach (AnimationClip c in m_Clips) if (c != null && c != m_Clip) l.Add(State(c.name));
			return l.GetEnumerator();
		}
	}

	public struct AnimatorStateInfo
	{
		internal int m_Hash; internal float m_Length, m_NormalizedTime; internal bool m_Loop;
		public bool IsName(string name) => Animator.StringToHash(name) == m_Hash || Animator.StringToHash("Base Layer." + name) == m_Hash;
		public float length => m_Length;
		public float normalizedTime => m_NormalizedTime;
		public bool loop => m_Loop;
		public float speed => 1f;
	}

	/// <summary>A plain state holder. A state played (Play/CrossFade, a trigger named like a state or a state's trigger, a bool
	/// holding a state) is current at once; its time advances with the player loop (after Update) at speed; its normalizedTime is
	/// time / length; as its time passes an event's point the event's function is sent to the object; a one-shot state, at its
	/// end, goes on to its next state (as an exit transition), else returns to the state a set bool holds, else to "Idle". The
	/// states come from the prefab ("states": name, length, loop, trigger, holdBool, next = the state it goes on to,
	/// rootSpeed = metres a second the root moves forward while in it, events: functionName, time in seconds,
	/// intParameter/floatParameter/stringParameter); an undefined state lasts 1 s ("Idle" loops). OnAnimatorMove is sent each
	/// update with deltaPosition.</summary>
	public class Animator : Behaviour
	{
		[Serializable]
		public class State
		{
			public string name;
			public float length = 1f;
			public bool loop;
			public string trigger;
			public string holdBool;
			public string next;
			public float rootSpeed;
			public List<AnimationEvent> events = new List<AnimationEvent>();
		}

		public List<State> states = new List<State>();

		readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
		readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		readonly List<int> m_Triggers = new List<int>();
		static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
		static readonly List<Animator> s_Live = new List<Animator>();
		static readonly int s_Idle = StringToHash("Idle");
		int m_State = s_Idle; float m_Time;
		Vector3 m_DeltaPosition;
		public float speed { get; set; } = 1f;
		public bool logWarnings { get; set; } = true;
		public bool applyRootMotion { get; set; }
		public Vector3 deltaPosition => m_DeltaPosition;

		internal override void OnAttached() { s_Live.Add(this); }

		/// <summary>
		/// Uses its own FNV-1a hash, so its values differ from Unity's and ids copied from Unity
		/// will not match.
		/// </summary>
		public static int StringToHash(string name)
		{
			if (name == null) return 0;
			unchecked
			{
				uint h = 2166136261;
				foreach (char c in name) { h ^= c; h *= 16777619; }
				int id = (int)h;
				lock (s_Names) s_Names[id] = name;
				return id;
			}
		}
		static string NameOf(int id) { string n; lock (s_Names) return s_Names.TryGetValue(id, out n) ? n : null; }

		State Find(int id)
		{
			if (states == null) return null;
			foreach (State st in states) if (st != null && StringToHash(st.name) == id) return st;
			return null;
		}
		State FindBy(int param, bool trigger)
		{
			if (states == null) return null;
			foreach (State st in states)
				if (st != null && StringToHash(trigger ? (st.trigger ?? st.name) : st.holdBool) == param) return st;
			return null;
		}
		float LengthOf(State st) => st != null && st.length > 0f ? st.length : 1f;
		bool Loops(int id, State st) => st != null ? st.loop : id == s_Idle;

		public void SetFloat(string name, float value) { m_Floats[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { m_Floats[id] = value; }
		/// <summary>
		/// Damping is ignored and the value is set at once; Unity moves the value toward the target
		/// over dampTime.
		/// </summary>
		public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
		public float GetFloat(string name) => GetFloat(StringToHash(name));
		public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }
		public void SetInteger(string name, int value) { m_Ints[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { m_Ints[id] = value; }
		public int GetInteger(string name) => GetInteger(StringToHash(name));
		public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value)
		{
			m_Bools[id] = value;
			State held = FindBy(id, false);
			if (held == null) return;
			int heldId = StringToHash(held.name);
			if (value && m_State != heldId && (m_State == s_Idle || Loops(m_State, Find(m_State)))) Play(heldId);
			else if (!value && m_State == heldId) Play(s_Idle);
		}
		public bool GetBool(string name) => GetBool(StringToHash(name));
		public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id)
		{
			m_Bools[id] = true;
			if (!m_Triggers.Contains(id)) m_Triggers.Add(id);
			State st = FindBy(id, true);
			Play(st != null ? StringToHash(st.name) : id);
		}
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { m_Bools[id] = false; m_Triggers.Remove(id); }
		public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
		public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			m_State = stateNameHash;
			// The layer argument is ignored, since this stub keeps one state for the whole
			// animator.
			m_Time = Math.Max(0f, normalizedTime) * LengthOf(Find(stateNameHash));
		}
		/// <summary>
		/// The transition time is ignored and the state switches at once; Unity blends between the
		/// two states.
		/// </summary>
		public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
		public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName); }
		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { Play(stateName, layer, normalizedTime); }
		public void CrossFade(int stateNameHash, float transitionDuration) { Play(stateNameHash); }
		public void CrossFade(int stateNameHash, float transitionDuration, int layer) { Play(stateNameHash); }
		public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime) { Play(stateNameHash, layer, normalizedTime); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			State st = Find(m_State);
			// The layer index is ignored; every layer reports the single current state.
			return new AnimatorStateInfo { m_Hash = m_State, m_Length = LengthOf(st), m_NormalizedTime = m_Time / LengthOf(st), m_Loop = Loops(m_State, st) };
		}
		/// <summary>The name of the current state (for diagnostics).</summary>
		public string currentStateName => NameOf(m_State);

		/// <summary>Advances the state by deltaTime (scaled by speed), sends the events passed and OnAnimatorMove.</summary>
		public void Update(float deltaTime)
		{
			foreach (int t in m_Triggers) m_Bools[t] = false;
			m_Triggers.Clear();
			float dt = deltaTime * speed;
			int id = m_State;
			State st = Find(id);
			float from = m_Time, to = m_Time + dt, length = LengthOf(st);
			m_Time = to;
			m_DeltaPosition = st != null && st.rootSpeed != 0f ? transform.forward * (st.rootSpeed * dt) : Vector3.zero;
			if (st != null && st.events != null)
				foreach (AnimationEvent e in st.events.ToArray())
				{
					if (m_State != id || gameObject == null || !isActiveAndEnabled) break;
					float at = Math.Min(e.time, length);
					if ((from < at || (from == 0f && at == 0f)) && at <= to) Send(e);
				}
			if (m_State == id && m_Time >= length)
			{
				if (Loops(id, st)) m_Time = length > 0f ? m_Time % length : 0f;
				else
				{
					int next = st != null && !string.IsNullOrEmpty(st.next) ? StringToHash(st.next) : s_Idle;
					if (next == s_Idle && states != null)
						foreach (State h in states)
							if (h != null && !string.IsNullOrEmpty(h.holdBool) && GetBool(h.holdBool) && StringToHash(h.name) != id) { next = StringToHash(h.name); break; }
					Play(next);
				}
			}
			if (gameObject != null && isActiveAndEnabled) gameObject.SendMessage("OnAnimatorMove", SendMessageOptions.DontRequireReceiver);
		}

		void Send(AnimationEvent e)
		{
			if (string.IsNullOrEmpty(e.functionName)) return;
			object arg = null;
			foreach (Component c in gameObject.GetComponents<MonoBehaviour>())
			{
				System.Reflection.MethodInfo m = c.GetType().GetMethod(e.functionName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy);
				if (m == null || m.GetParameters().Length == 0) continue;
				Type pt = m.GetParameters()[0].ParameterType;
				arg = pt == typeof(int) ? (object)e.intParameter : pt == typeof(float) ? (object)e.floatParameter : pt == typeof(string) ? (object)e.stringParameter : pt == typeof(AnimationEvent) ? (object)e : null;
				break;
			}
			gameObject.SendMessage(e.functionName, arg, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>The player loop's animation step: every live, active animator advances by deltaTime.</summary>
		internal static void UpdateAll(float deltaTime)
		{
			s_Live.RemoveAll(a => a.m_Destroyed || a.m_GameObject == null || a.m_GameObject.m_Destroyed);
			foreach (Animator a in s_Live.ToArray())
				if (!a.m_Destroyed && a.isActiveAndEnabled) a.Update(deltaTime);
		}
	}

	[Serializable]
	public class AnimationEvent
	{
		public string functionName;
		public float time;
		public int intParameter;
		public float floatParameter;
		public string stringParameter;
	}

	// ---- audio ----
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float time { get; set; }
		public int priority { get; set; } = 128;
		public AudioRolloffMode rolloffMode { get; set; }
		bool m_Playing;
		public bool isPlaying => m_Playing && enabled;
		/// <summary>
		/// A playing source never finishes here, so isPlaying stays true until Stop even without
		/// loop; Unity clears it when the clip ends.
		/// </summary>
		public void Play() { m_Playing = clip != null; }
		/// <summary>
		/// The delay is ignored and playback counts as started at once.
		/// </summary>
		public void Play(ulong delay) { Play(); }
		/// <summary>
		/// Does nothing in this stub; Unity plays the clip once over whatever is playing.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { m_Playing = false; }
	}
	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	// ---- particles ----
	public sealed class ParticleSystem : Component
	{
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public float gravityModifier { get; set; }
		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public bool enableEmission { get; set; } = true;
		public float time { get; set; }
		bool m_Playing;
		public bool isPlaying => m_Playing;
		/// <summary>
		/// False as soon as Stop is called; Unity stays alive until the particles already emitted
		/// have died out.
		/// </summary>
		public bool IsAlive() => m_Playing;
		public bool IsAlive(bool withChildren) => m_Playing;
		public void Play() { Play(true); }
		public void Play(bool withChildren) { m_Playing = true; if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) if (p != this) { p.m_Playing = true; } }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { m_Playing = false; if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) p.m_Playing = false; }
		/// <summary>
		/// Does nothing in this stub; Unity removes the living particles.
		/// </summary>
		public void Clear() { }
		public void Clear(bool withChildren) { }
	}

	// ---- physics ----
	public class Collider : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
		/// <summary>
		/// Always a miss in this stub; Unity tests the ray against this collider's shape.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
	}
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
		/// <summary>
		/// The direction axis is ignored, so the height always runs along Y; in Unity, direction 0
		/// or 2 lays it along X or Z.
		/// </summary>
		public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(new Vector3(radius * 2, height, radius * 2), transform.lossyScale));
	}
	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		/// <summary>
		/// Scales the radius by lossyScale.x alone; Unity uses the largest absolute component of
		/// the scale.
		/// </summary>
		public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * radius * 2f * transform.lossyScale.x);
	}

	public sealed class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public float drag { get; set; }
		/// <summary>
		/// Does nothing in this stub; Unity puts the body to sleep until something wakes it.
		/// </summary>
		public void Sleep() { }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	/// <summary>No physics world: ray casts hit nothing.</summary>
	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
		public static bool Raycast(Ray ray) => false;
		public static bool Raycast(Ray ray, float maxDistance) => false;
		public static bool Raycast(Ray ray, float maxDistance, int layerMask) => false;
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction) => false;
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => false;
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => false;
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
		public static RaycastHit[] RaycastAll(Ray ray) => new RaycastHit[0];
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => new RaycastHit[0];
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => new RaycastHit[0];
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => new RaycastHit[0];
	}
}
