// Stand-in for UnityEngine.Resources, TextAsset, AssetBundle and AsyncOperation: assets read from a data folder on this machine.
//
// Host hooks:
//  - Resources.DataRoot: the "data" folder (settable). Default: the first folder named "data" found searching upward
//    from the current directory, then from AppContext.BaseDirectory. Resources.Load reads DataRoot/Resources/<path>.<ext>.
//  - Files: <path>.prefab or <path>.prefab.json = a prefab (JSON, format in Prefab.cs); .png/.jpg = Texture2D;
//    .ogg/.wav/.mp3 = AudioClip (blank); anything else (.txt .json .csv .bytes .xml ...) = TextAsset.
//  - An asset of an art type (Texture, Texture2D, Sprite, Material, Shader, AudioClip, Font, Mesh, AnimationClip)
//    that is not there loads as a blank placeholder of that type named after the path; a missing prefab or text is null.
//  - AssetBundle: a zip file; asset name = entry file name without its extension(s), case-insensitive; entries are
//    read with the same rules as Resources files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Loads assets from files under a data folder. Resources.Load finds the file with FindFile and
	/// turns its bytes into an asset by extension with AssetReader. It caches the result by path
	/// and by path plus type, and records it in s_Loaded for FindObjectsOfTypeAll. AssetBundle
	/// reads every zip entry into memory when opened and serves the entries through the same
	/// reader, with a cache of its own.
	/// </summary>
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		string m_Text;
		public TextAsset() : this(new byte[0]) { }
		public TextAsset(string text) { m_Text = text ?? ""; m_Bytes = Encoding.UTF8.GetBytes(m_Text); }
		public TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
		public byte[] bytes => m_Bytes;
		public string text
		{
			get
			{
				if (m_Text == null)
				{
					int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
					m_Text = Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
				}
				return m_Text;
			}
		}
		public override string ToString() => text;
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_Done;
		internal float m_Progress;
		public AsyncOperation() { }
		internal AsyncOperation(bool done) { m_Done = done; m_Progress = done ? 1f : 0f; }
		public bool isDone => m_Done;
		public float progress => m_Progress;
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	public static class Resources
	{
		internal static readonly HashSet<Object> s_Loaded = new HashSet<Object>(RefEq<Object>.Instance);
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static string s_DataRoot;

		public static string DataRoot
		{
			get
			{
				if (s_DataRoot == null) s_DataRoot = FindData(Directory.GetCurrentDirectory()) ?? FindData(AppContext.BaseDirectory) ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
				return s_DataRoot;
			}
			set { s_DataRoot = value; lock (s_Cache) s_Cache.Clear(); }
		}
		static string FindData(string start)
		{
			for (DirectoryInfo d = string.IsNullOrEmpty(start) ? null : new DirectoryInfo(start); d != null; d = d.Parent)
			{
				string p = Path.Combine(d.FullName, "data");
				if (Directory.Exists(p)) return p;
			}
			return null;
		}
		public static string ResourcesFolder => Path.Combine(DataRoot, "Resources");

		static readonly Type[] s_ArtTypes = { typeof(Texture), typeof(Texture2D), typeof(Sprite), typeof(Material), typeof(Shader), typeof(AudioClip), typeof(Font), typeof(Mesh), typeof(AnimationClip) };
		internal static bool IsArt(Type t) => Array.IndexOf(s_ArtTypes, t) >= 0;
		/// <summary>A blank placeholder asset of an art type.</summary>
		public static Object Placeholder(Type type, string name)
		{
			Object o;
			if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(4, 4);
			else if (type == typeof(Material)) o = new Material((Shader)null);
			else o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			Type type = systemTypeInstance ?? typeof(Object);
			string plainKey = path.Replace('\\', '/');
			string key = plainKey + "|" + type.FullName;
			lock (s_Cache)
			{
				Object cached;
				if (s_Cache.TryGetValue(plainKey, out cached) && cached)
				{
					if (type.IsInstanceOfType(cached)) return cached;
					if (cached is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)cached).GetComponent(type);
				}
				if (s_Cache.TryGetValue(key, out cached) && cached) return cached;
			}
			Object asset = null;
			string file = FindFile(ResourcesFolder, path);
			if (file != null)
			{
				try { asset = AssetReader.Read(Path.GetFileName(file), () => File.ReadAllBytes(file), type, Short(path)); }
				catch (Exception e) { Debug.LogError("Resources.Load(" + path + "): " + e.Message); }
			}
			Object raw = asset;
			if (asset != null && !type.IsInstanceOfType(asset))
			{
				if (asset is GameObject && typeof(Component).IsAssignableFrom(type)) asset = ((GameObject)asset).GetComponent(type);
				else asset = null;
			}
			// In this case Unity's Resources.Load returns null, not a placeholder.
			if (asset == null && IsArt(type)) asset = Placeholder(type, Short(path));
			if (asset == null) return null;
			lock (s_Cache) { s_Cache[key] = asset; if (raw != null && !s_Cache.ContainsKey(plainKey)) s_Cache[plainKey] = raw; s_Loaded.Add(raw ?? asset); }
			return asset;
		}
		public static Object[] LoadAll(string path, Type type)
		{
			List<Object> r = new List<Object>();
			string dir = Path.Combine(ResourcesFolder, path ?? "");
			if (Directory.Exists(dir))
				foreach (string f in Directory.GetFiles(dir))
				{
					string rel = (string.IsNullOrEmpty(path) ? "" : path.TrimEnd('/') + "/") + StripExt(Path.GetFileName(f));
					Object o = Load(rel, type);
					if (o != null && !r.Contains(o)) r.Add(o);
				}
			return r.ToArray();
		}
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static T[] LoadAll<T>(string path) where T : Object => Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);
		/// <summary>Editor-only in Unity; here it reads the same data folder with the "Assets/" path.</summary>
		public static Object LoadAssetAtPath(string assetPath, Type type)
		{
			string p = assetPath ?? "";
			if (p.StartsWith("Assets/")) p = p.Substring(7);
			string file = File.Exists(Path.Combine(DataRoot, p)) ? Path.Combine(DataRoot, p) : FindFile(DataRoot, StripExt(p));
			if (file == null) return IsArt(type) ? Placeholder(type, Short(p)) : null;
			Object o = AssetReader.Read(Path.GetFileName(file), () => File.ReadAllBytes(file), type, Short(StripExt(p)));
			return o != null && type.IsInstanceOfType(o) ? o : null;
		}
		public static T LoadAssetAtPath<T>(string assetPath) where T : Object => LoadAssetAtPath(assetPath, typeof(T)) as T;
		/// <summary>
		/// This stub returns an operation that is already done and frees nothing; Unity unloads
		/// unreferenced assets over time.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(true);
		public static Object[] FindObjectsOfTypeAll(Type type) => Object.Collect(type, true).ToArray();
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Array.ConvertAll(FindObjectsOfTypeAll(typeof(T)), o => (T)o);

		internal static string Short(string path)
		{
			string p = path.Replace('\\', '/');
			return p.Substring(p.LastIndexOf('/') + 1);
		}
		internal static string StripExt(string fileName)
		{
			string n = fileName;
			foreach (string e in new[] { ".prefab.json", ".prefab" }) if (n.EndsWith(e, StringComparison.OrdinalIgnoreCase)) return n.Substring(0, n.Length - e.Length);
			int dot = n.LastIndexOf('.');
			int slash = n.LastIndexOf('/');
			return dot > slash && dot > 0 ? n.Substring(0, dot) : n;
		}
		/// <summary>The file for a resource path: "path.ext" (any extension; exact case first), else the path itself.</summary>
		internal static string FindFile(string root, string path)
		{
			string full = Path.Combine(root, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			string name = Path.GetFileName(full);
			if (dir == null || !Directory.Exists(dir)) return null;
			string exact = null, withExt = null, withExtAnyCase = null;
			foreach (string f in Directory.GetFiles(dir))
			{
				string fn = Path.GetFileName(f);
				if (fn.Length > name.Length && fn[name.Length] == '.' && string.Equals(fn.Substring(0, name.Length), name, StringComparison.OrdinalIgnoreCase))
				{
					if (fn.StartsWith(name + ".", StringComparison.Ordinal)) { if (withExt == null) withExt = f; }
					else if (withExtAnyCase == null) withExtAnyCase = f;
				}
				else if (string.Equals(fn, name, StringComparison.OrdinalIgnoreCase) && exact == null) exact = f;
			}
			return withExt ?? withExtAnyCase ?? exact;
		}
	}

	/// <summary>Turns a file's bytes into an asset by its extension.</summary>
	internal static class AssetReader
	{
		internal static bool IsPrefabFile(string fileName) =>
			fileName.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".prefab.json", StringComparison.OrdinalIgnoreCase);

		internal static Object Read(string fileName, Func<byte[]> bytes, Type wanted, string assetName)
		{
			string ext = Path.GetExtension(fileName).ToLowerInvariant();
			Object o;
			if (IsPrefabFile(fileName)) o = Prefab.Build(Encoding.UTF8.GetString(bytes()), assetName);
			else if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
			{
				if (wanted == typeof(TextAsset)) o = new TextAsset(bytes());
				else
				{
					Texture2D t = new Texture2D(4, 4);
					t.LoadImage(bytes());
					o = t;
					if (wanted == typeof(Sprite)) o = new Sprite { texture = t, rect = new Rect(0, 0, t.width, t.height) };
				}
			}
			else if (ext == ".ogg" || ext == ".wav" || ext == ".mp3") o = new AudioClip();
			else o = new TextAsset(bytes());
			o.name = assetName;
			return o;
		}
	}

	/// <summary>A zip file of named assets.</summary>
	public sealed class AssetBundle : Object
	{
		readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, string> m_FileNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		bool m_Unloaded;
		static readonly List<AssetBundle> s_Open = new List<AssetBundle>();

		AssetBundle(byte[] zip, string name)
		{
			this.name = name;
			using (ZipArchive a = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
				foreach (ZipArchiveEntry e in a.Entries)
				{
					if (e.FullName.EndsWith("/")) continue;
					using (Stream s = e.Open())
					using (MemoryStream m = new MemoryStream())
					{
						s.CopyTo(m);
						string full = e.FullName.Replace('\\', '/');
						string shortName = Resources.StripExt(Path.GetFileName(full));
						string longName = Resources.StripExt(full);
						m_Entries[shortName] = m.ToArray();
						m_FileNames[shortName] = Path.GetFileName(full);
						if (longName != shortName) { m_Entries[longName] = m_Entries[shortName]; m_FileNames[longName] = m_FileNames[shortName]; }
					}
				}
		}

		static AssetBundle Open(byte[] bytes, string name)
		{
			try
			{
				AssetBundle b = new AssetBundle(bytes, name);
				s_Open.Add(b);
				return b;
			}
			catch (Exception e)
			{
				Debug.LogError("AssetBundle '" + name + "' cannot be read: " + e.Message);
				return null;
			}
		}
		public static AssetBundle CreateFromFile(string path)
		{
			if (!File.Exists(path)) { Debug.LogError("AssetBundle file not found: " + path); return null; }
			return Open(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path));
		}
		public static AssetBundle CreateFromMemoryImmediate(byte[] binary) => binary == null ? null : Open(binary, "memory");

		public bool Contains(string name) => m_Entries.ContainsKey(name);

		public Object Load(string name) => Load(name, typeof(Object));
		public Object Load(string name, Type type) => Load(name, type, true);
		Object Load(string name, Type type, bool placeholder)
		{
			if (m_Unloaded || name == null) return null;
			type = type ?? typeof(Object);
			string key = name + "|" + type.FullName;
			Object o;
			if (m_Loaded.TryGetValue(key, out o) && o) return o;
			byte[] data;
			string n = Resources.Short(name);
			if (!m_Entries.TryGetValue(name, out data) && !m_Entries.TryGetValue(n, out data)) data = null;
			if (data == null && (m_Entries.TryGetValue(Resources.StripExt(n), out data))) n = Resources.StripExt(n);
			if (data != null)
			{
				string file = m_FileNames.ContainsKey(name) ? m_FileNames[name] : m_FileNames[n];
				o = AssetReader.Read(file, () => data, type, Resources.StripExt(Path.GetFileName(file)));
				if (o != null && !type.IsInstanceOfType(o))
					o = o is GameObject && typeof(Component).IsAssignableFrom(type) ? ((GameObject)o).GetComponent(type) : null;
			}
			// Unity's AssetBundle load gives null for a name the bundle lacks, not a placeholder.
			if (o == null && placeholder && Resources.IsArt(type)) o = Resources.Placeholder(type, n);
			if (o != null) { m_Loaded[key] = o; lock (Resources.s_Loaded) Resources.s_Loaded.Add(o); }
			return o;
		}
		public T Load<T>(string name) where T : Object => Load(name, typeof(T)) as T;
		public Object LoadAsset(string name) => Load(name, typeof(Object));
		public Object LoadAsset(string name, Type type) => Load(name, type);
		public T LoadAsset<T>(string name) where T : Object => Load(name, typeof(T)) as T;
		public Object[] LoadAll() => LoadAll(typeof(Object));
		public Object[] LoadAll(Type type)
		{
			List<Object> r = new List<Object>();
			HashSet<byte[]> seen = new HashSet<byte[]>();
			foreach (KeyValuePair<string, byte[]> kv in m_Entries)
			{
				if (!seen.Add(kv.Value)) continue;
				Object o = Load(kv.Key, type, false);
				if (o != null && type.IsInstanceOfType(o) && !r.Contains(o)) r.Add(o);
			}
			return r.ToArray();
		}
		public void Unload(bool unloadAllLoadedObjects)
		{
			// With true, this stub skips GameObjects and only marks the other objects destroyed;
			// Unity destroys every object loaded from the bundle.
			if (unloadAllLoadedObjects)
				foreach (Object o in m_Loaded.Values) if (o && !(o is GameObject)) o.m_Destroyed = true;
			m_Loaded.Clear();
			m_Unloaded = true;
			s_Open.Remove(this);
		}
	}
}
