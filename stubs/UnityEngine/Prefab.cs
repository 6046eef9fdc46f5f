// Stand-in for Unity's prefab files: a prefab is a JSON text describing its object tree; loading builds the objects.
//
// Prefab JSON format (file <name>.prefab or <name>.prefab.json under data/Resources/, or an entry of an asset bundle):
//   {
//     "name": "MessagePopup",             optional, default = the asset name
//     "active": true,                     optional (activeSelf)
//     "tag": "Untagged", "layer": 5,      optional
//     "position": [0,0,0], "rotation": [0,0,0] (local euler degrees), "scale": [1,1,1],   optional, local
//     "components": [                     by type name (short or full name), in order; "UISprite" alone = no fields
//       { "type": "UILabel", "enabled": true,
//         "fields": { "text": "OK",                       public field or property (or [SerializeField] field) by name
//                     "color": [1,1,1,1],                 Vector2/3/4, Quaternion(euler [x,y,z] or [x,y,z,w]), Color, Rect: arrays
//                     "target": "@Panel/Button",          a GameObject of this prefab by path from the root ("@" = the root)
//                     "label": "@Panel/Button:UILabel",   a component on it (type optional: the field's type is used)
//                     "icon": "res:Textures/icon",        an asset from Resources, of the field's type
//                     "mode": "Fast",                     enums by name or number
//                     "items": [ ... ], "info": { ... } } } ],   arrays / List<T> / [Serializable] classes / Dictionary
//     "children": [ { ...same shape... } ]
//   }
// Prefab.Build(json, name) gives the asset (outside the scene); Prefab.Spawn(json, name) puts a copy in the scene.
// After building, as for a scene the editor wired (Prefab.Complete, also public for the host's scenes):
//  - every public or [SerializeField] field of a GameObject or Component type that is still null gets a blank child
//    object named after the field carrying that component (abstract Renderer/Collider get MeshRenderer/BoxCollider,
//    another abstract type its first concrete subclass by name),
//    whose own fields are filled the same way (depth <= 3; a type already being filled up the chain is left null);
//    (a field the JSON sets to null, "field": null, stays null: the editor's None); a blank object takes no input
//    (GameObject.isBlank: the host's input passes it by, not the objects the game puts under it) and a blank carrying a
//    game script (a screen, slot or popup the prefab does not hold) is not drawn by the screen text;
//  - null serialized strings become "", null serialized arrays/List<T> become empty, null [Serializable] class
//    fields get a new instance, as Unity's deserializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Prefab
	{
		/// <summary>Builds a prefab asset (outside the scene) from its JSON text.</summary>
		public static GameObject Build(string json, string assetName)
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				List<KeyValuePair<Component, JsonElement>> pending = new List<KeyValuePair<Component, JsonElement>>();
				GameObject root = BuildNode(doc.RootElement, null, assetName, pending);
				foreach (KeyValuePair<Component, JsonElement> p in pending) ApplyFields(p.Key, p.Value, root);
				Complete(root);
				return root;
			}
		}

		/// <summary>Builds the JSON tree straight into the scene (for a host that describes scenes the same way).</summary>
		public static GameObject Spawn(string json, string name)
		{
			GameObject asset = Build(json, name);
			return (GameObject)Object.CloneObject(asset, null, false, asset.name);
		}

		static GameObject BuildNode(JsonElement e, Transform parent, string defaultName, List<KeyValuePair<Component, JsonElement>> pending)
		{
			JsonElement v;
			string name = e.TryGetProperty("name", out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultName;
			GameObject go = GameObject.CreateDetached(name ?? "GameObject");
			if (parent != null) { go.transform.m_Parent = parent; parent.m_Children.Add(go.transform); }
			if (e.TryGetProperty("active", out v) && (v.ValueKind == JsonValueKind.False)) go.m_ActiveSelf = false;
			if (e.TryGetProperty("tag", out v) && v.ValueKind == JsonValueKind.String) go.m_Tag = v.GetString();
			if (e.TryGetProperty("layer", out v))
				go.m_Layer = v.ValueKind == JsonValueKind.Number ? v.GetInt32() : LayerMask.NameToLayer(v.GetString());
			if (e.TryGetProperty("position", out v)) go.transform.m_LocalPosition = (Vector3)ToValue(v, typeof(Vector3), null);
			if (e.TryGetProperty("rotation", out v)) go.transform.m_LocalRotation = (Quaternion)ToValue(v, typeof(Quaternion), null);
			if (e.TryGetProperty("scale", out v)) go.transform.m_LocalScale = (Vector3)ToValue(v, typeof(Vector3), null);
			if (e.TryGetProperty("components", out v) && v.ValueKind == JsonValueKind.Array)
				foreach (JsonElement ce in v.EnumerateArray())
				{
					JsonElement t;
					string typeName = ce.ValueKind == JsonValueKind.String ? ce.GetString() : ce.TryGetProperty("type", out t) ? t.GetString() : null;
					Type type = GameObject.TypeByName(typeName);
					if (type == null || !typeof(Component).IsAssignableFrom(type))
					{
						Debug.LogWarning("Prefab '" + name + "': unknown component type " + typeName);
						continue;
					}
					Component c = type == typeof(Transform) ? go.transform : go.GetComponent(type) != null && type.IsDefined(typeof(DisallowMultipleComponent), true) ? go.GetComponent(type) : go.CreateComponent(type);
					if (ce.ValueKind == JsonValueKind.Object)
					{
						if (ce.TryGetProperty("enabled", out t) && t.ValueKind == JsonValueKind.False)
						{
							if (c is Behaviour) ((Behaviour)c).m_Enabled = false;
							else if (c is Renderer) ((Renderer)c).m_Enabled = false;
							else if (c is Collider) ((Collider)c).m_Enabled = false;
						}
						if (ce.TryGetProperty("fields", out t) && t.ValueKind == JsonValueKind.Object)
							pending.Add(new KeyValuePair<Component, JsonElement>(c, t.Clone()));
					}
				}
			if (e.TryGetProperty("children", out v) && v.ValueKind == JsonValueKind.Array)
				foreach (JsonElement ch in v.EnumerateArray()) BuildNode(ch, go.transform, "GameObject", pending);
			return go;
		}

		const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static void ApplyFields(object target, JsonElement fields, GameObject root)
		{
			foreach (JsonProperty p in fields.EnumerateObject())
			{
				MemberInfo m = FindMember(target.GetType(), p.Name);
				if (m == null) { Debug.LogWarning("Prefab: " + target.GetType().Name + " has no field " + p.Name); continue; }
				if (p.Value.ValueKind == JsonValueKind.Null) s_KeptNull.GetOrCreateValue(target).Add(p.Name);
				try
				{
					FieldInfo f = m as FieldInfo;
					if (f != null) f.SetValue(target, ToValue(p.Value, f.FieldType, root));
					else { PropertyInfo pi = (PropertyInfo)m; pi.SetValue(target, ToValue(p.Value, pi.PropertyType, root)); }
				}
				catch (Exception ex) { Debug.LogWarning("Prefab: cannot set " + target.GetType().Name + "." + p.Name + ": " + ex.Message); }
			}
		}

		static MemberInfo FindMember(Type t, string name)
		{
			for (Type bt = t; bt != null; bt = bt.BaseType)
			{
				FieldInfo f = bt.GetField(name, Inst | BindingFlags.DeclaredOnly);
				if (f != null && !f.IsInitOnly) return f;
				PropertyInfo p = bt.GetProperty(name, Inst | BindingFlags.DeclaredOnly);
				if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) return p;
			}
			return null;
		}

		static float F(JsonElement a, int i, float def) => a.GetArrayLength() > i ? (float)a[i].GetDouble() : def;

		internal static object ToValue(JsonElement v, Type type, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			Type nt = Nullable.GetUnderlyingType(type);
			if (nt != null) type = nt;
			if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (type == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
			if (type.IsEnum)
				return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
			if (type.IsPrimitive || type == typeof(decimal))
			{
				double d = v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), CultureInfo.InvariantCulture) : v.GetDouble();
				return Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
			}
			if (v.ValueKind == JsonValueKind.Array && (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color) || type == typeof(Color32) || type == typeof(Quaternion) || type == typeof(Rect)))
			{
				if (type == typeof(Vector2)) return new Vector2(F(v, 0, 0), F(v, 1, 0));
				if (type == typeof(Vector3)) return new Vector3(F(v, 0, 0), F(v, 1, 0), F(v, 2, 0));
				if (type == typeof(Vector4)) return new Vector4(F(v, 0, 0), F(v, 1, 0), F(v, 2, 0), F(v, 3, 0));
				if (type == typeof(Color)) return new Color(F(v, 0, 0), F(v, 1, 0), F(v, 2, 0), F(v, 3, 1));
				if (type == typeof(Color32)) return new Color32((byte)F(v, 0, 0), (byte)F(v, 1, 0), (byte)F(v, 2, 0), (byte)F(v, 3, 255));
				if (type == typeof(Rect)) return new Rect(F(v, 0, 0), F(v, 1, 0), F(v, 2, 0), F(v, 3, 0));
				if (v.GetArrayLength() == 4) return new Quaternion(F(v, 0, 0), F(v, 1, 0), F(v, 2, 0), F(v, 3, 1));
				return Quaternion.Euler(F(v, 0, 0), F(v, 1, 0), F(v, 2, 0));
			}
			if (type == typeof(Color) && v.ValueKind == JsonValueKind.String)
			{
				string s = v.GetString().TrimStart('#');
				Func<int, float> h = i => s.Length >= i + 2 ? int.Parse(s.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
				return new Color(h(0), h(2), h(4), h(6));
			}
			if (typeof(Object).IsAssignableFrom(type) && v.ValueKind == JsonValueKind.String) return Reference(v.GetString(), type, root);
			if (type.IsArray && v.ValueKind == JsonValueKind.Array)
			{
				Type et = type.GetElementType();
				Array a = Array.CreateInstance(et, v.GetArrayLength());
				int i = 0;
				foreach (JsonElement x in v.EnumerateArray()) a.SetValue(ToValue(x, et, root), i++);
				return a;
			}
			if (type.IsGenericType && v.ValueKind == JsonValueKind.Array && typeof(IList).IsAssignableFrom(type))
			{
				Type et = type.GetGenericArguments()[0];
				IList l = (IList)Activator.CreateInstance(type);
				foreach (JsonElement x in v.EnumerateArray()) l.Add(ToValue(x, et, root));
				return l;
			}
			if (type.IsGenericType && v.ValueKind == JsonValueKind.Object && typeof(IDictionary).IsAssignableFrom(type))
			{
				Type[] ga = type.GetGenericArguments();
				IDictionary d = (IDictionary)Activator.CreateInstance(type);
				foreach (JsonProperty p in v.EnumerateObject())
				{
					object key = ga[0] == typeof(string) ? p.Name : ga[0].IsEnum ? Enum.Parse(ga[0], p.Name, true) : Convert.ChangeType(p.Name, ga[0], CultureInfo.InvariantCulture);
					d[key] = ToValue(p.Value, ga[1], root);
				}
				return d;
			}
			if (v.ValueKind == JsonValueKind.Object && !typeof(Object).IsAssignableFrom(type))
			{
				object o = type.IsValueType ? Activator.CreateInstance(type) : CreatePlain(type);
				ApplyFields(o, v, root);
				return o;
			}
			if (type == typeof(object)) return v.ValueKind == JsonValueKind.String ? (object)v.GetString() : v.ValueKind == JsonValueKind.Number ? (object)v.GetDouble() : v.GetRawText();
			throw new FormatException("cannot read " + v.ValueKind + " as " + type.Name);
		}

		static object CreatePlain(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
		}

		static Object Reference(string s, Type type, GameObject root)
		{
			if (s.StartsWith("res:")) return Resources.Load(s.Substring(4), type);
			if (!s.StartsWith("@")) return typeof(Object) == type || Resources.IsArt(type) ? Resources.Load(s, type) : null;
			string path = s.Substring(1), compType = null;
			int colon = path.IndexOf(':');
			if (colon >= 0) { compType = path.Substring(colon + 1); path = path.Substring(0, colon); }
			Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
			if (t == null) { Debug.LogWarning("Prefab: no object at " + s); return null; }
			if (type == typeof(GameObject) || (compType == null && type == typeof(Object))) return t.gameObject;
			Type ct = compType != null ? GameObject.TypeByName(compType) : type;
			return ct == null ? null : t.gameObject.GetComponent(ct);
		}

		// ---- completing the editor's wiring ----
		public static void Complete(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			GameObject.CollectAll(root.transform, all);
			foreach (GameObject go in all)
				foreach (Component c in go.m_Components.ToArray())
					if (c is MonoBehaviour) Fill(c, 0, new List<Type>());
			// blank objects added under a scene object join the scene
			if (root.m_InScene) root.JoinScene();
		}

		const int MaxDepth = 3;
		// Fields a prefab sets to null explicitly ("field": null): left unwired, as the editor's None.
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>> s_KeptNull = new System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>>();

		static void Fill(Component c, int depth, List<Type> chain)
		{
			chain.Add(c.GetType());
			for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Inst | BindingFlags.DeclaredOnly))
				{
					if (!Object.IsSerialized(f)) continue;
					HashSet<string> keptNull;
					if (s_KeptNull.TryGetValue(c, out keptNull) && keptNull.Contains(f.Name)) continue;
					if (f.GetValue(c) != null && (!typeof(Object).IsAssignableFrom(f.FieldType) || (Object)f.GetValue(c))) continue;
					object v = DefaultFor(f, c, depth, chain);
					if (v != null) f.SetValue(c, v);
				}
			chain.RemoveAt(chain.Count - 1);
		}

		static object DefaultFor(FieldInfo f, Component owner, int depth, List<Type> chain)
		{
			Type ft = f.FieldType;
			if (ft == typeof(string)) return "";
			if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
			if (ft == typeof(GameObject))
			{
				if (depth >= MaxDepth) return null;
				return BlankChild(owner, f.Name).gameObject;
			}
			if (typeof(Component).IsAssignableFrom(ft))
			{
				Type ct = ft == typeof(Renderer) ? typeof(MeshRenderer) : ft == typeof(Collider) ? typeof(BoxCollider) : ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour) ? null : ft;
				if (ct != null && ct.IsAbstract) ct = ConcreteOf(ct);
				if (ct == null || ct.IsAbstract || depth >= MaxDepth || chain.Contains(ct)) return null;
				if (ct == typeof(Transform)) return BlankChild(owner, f.Name);
				Transform child = BlankChild(owner, f.Name);
				Component nc = child.gameObject.CreateComponent(ct);
				foreach (object a in ct.GetCustomAttributes(typeof(RequireComponent), true))
				{
					RequireComponent rc = (RequireComponent)a;
					foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
						if (req != null && !req.IsAbstract && child.gameObject.GetComponent(req) == null) child.gameObject.CreateComponent(req);
				}
				if (nc is MonoBehaviour) Fill(nc, depth + 1, chain);
				return nc;
			}
			if (!typeof(Object).IsAssignableFrom(ft) && Object.IsSerializableType(ft) && !ft.IsValueType && depth < MaxDepth)
			{
				try { return CreatePlain(ft); } catch { return null; }
			}
			return null;
		}

		static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>();
		/// <summary>For an abstract component type, the first concrete subclass (by name) in its assembly.</summary>
		static Type ConcreteOf(Type t)
		{
			Type r;
			if (s_Concrete.TryGetValue(t, out r)) return r;
			Type[] types;
			try { types = t.Assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
			foreach (Type c in types)
				if (c != null && !c.IsAbstract && !c.IsGenericTypeDefinition && t.IsAssignableFrom(c) && (r == null || string.CompareOrdinal(c.Name, r.Name) < 0)) r = c;
			s_Concrete[t] = r;
			return r;
		}

		static Transform BlankChild(Component owner, string name)
		{
			GameObject go = GameObject.CreateDetached(name);
			Transform p = owner.transform;
			go.transform.m_Parent = p;
			p.m_Children.Add(go.transform);
			go.m_Layer = owner.gameObject.m_Layer;
			go.m_Blank = true;
			return go.transform;
		}
	}
}
