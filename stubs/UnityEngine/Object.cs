// Stand-in for UnityEngine.Object: identity, the destroyed-equals-null rule, Destroy, Find and Instantiate (deep copy of an object tree).
//
// Public hooks for the host and the other stand-ins (see also PlayerLoop.cs, Application.cs, Resources.cs, ScreenText.cs):
//  - Instantiate copies a tree as Unity's serializer would: on MonoBehaviours (game, NGUI) only public or
//    [SerializeField] fields of serializable types (primitives, enums, strings, structs, UnityEngine.Object
//    references, arrays/List<T> of these, [Serializable] classes) are copied; other fields keep their initializer.
//    Engine components (Transform, Renderer, Camera, ...) copy all their fields. References to objects inside
//    the copied tree point to the copies. Stand-ins that keep state in private fields should mark them [SerializeField].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Gives engine objects an identity and a destroyed-equals-null rule, which ==, the bool
	/// conversion and Equals all share. Find returns live scene objects, and also loaded resources
	/// when inactive objects are included. Instantiate copies a GameObject tree in two passes:
	/// CloneTree builds the objects and maps each original to its copy, then CopyComponent copies
	/// fields through that map so references inside the tree land on the copies. Only after both
	/// passes does the root join the scene. Destroy only schedules the work for the player loop.
	/// </summary>
	public class Object
	{
		static int s_NextId = 1;
		internal int m_InstanceID = s_NextId++;
		internal bool m_Destroyed;
		string m_Name = "";

		public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
		public int GetInstanceID() => m_InstanceID;

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (other != null && o == null) return false;
			return this == o;
		}
		public override int GetHashCode() => m_InstanceID;
		public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

		// ---- Destroy ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			PlayerLoop.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// This stub ignores allowDestroyingAssets and destroys any object at once; Unity refuses
		/// to destroy an asset unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			obj.DestroyNow();
		}

		internal virtual void DestroyNow() { m_Destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go == null) return;
			go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		// ---- Find ----
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in FindObjectsOfType(type)) return o;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object[] FindObjectsOfType(Type type) => Collect(type, false).ToArray();
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> l = Collect(typeof(T), false);
			T[] r = new T[l.Count];
			for (int i = 0; i < r.Length; i++) r[i] = (T)l[i];
			return r;
		}

		internal static List<Object> Collect(Type type, bool includeInactive)
		{
			List<Object> result = new List<Object>();
			HashSet<Object> seen = new HashSet<Object>(RefEq<Object>.Instance);
			foreach (GameObject go in GameObject.s_Scene)
			{
				if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) { if (seen.Add(go)) result.Add(go); continue; }
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c) && seen.Add(c)) result.Add(c);
			}
			if (includeInactive)
				foreach (Object o in Resources.s_Loaded)
					if (!IsNull(o) && type.IsInstanceOfType(o) && seen.Add(o)) result.Add(o);
			return result;
		}

		// ---- Instantiate ----
		public static Object Instantiate(Object original) => CloneObject(original, null, false, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object clone = CloneObject(original, null, false, null);
			Transform t = TransformOf(clone);
			if (t != null) { t.position = position; t.rotation = rotation; }
			return clone;
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			Object clone = CloneObject(original, parent, false, null);
			Transform t = TransformOf(clone);
			if (t != null) { t.position = position; t.rotation = rotation; }
			return clone;
		}
		public static Object Instantiate(Object original, Transform parent) => CloneObject(original, parent, false, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => CloneObject(original, parent, instantiateInWorldSpace, null);
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

		static Transform TransformOf(Object o)
		{
			if (o is GameObject) return ((GameObject)o).transform;
			if (o is Component) return ((Component)o).transform;
			return null;
		}

		internal static Object CloneObject(Object original, Transform parent, bool worldStays, string nameOverride)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject;
			if (srcRoot == null && original is Component) srcRoot = ((Component)original).gameObject;
			if (srcRoot == null)
			{
				Object copy;
				if (original is Material) copy = new Material((Material)original);
				else { copy = (Object)original.MemberwiseClone(); copy.m_InstanceID = s_NextId++; }
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(srcRoot, map);
			foreach (KeyValuePair<Object, Object> kv in map)
			{
				Component sc = kv.Key as Component;
				if (sc != null) CopyComponent(sc, (Component)kv.Value, map);
			}
			root.name = nameOverride ?? srcRoot.name + "(Clone)";
			if (parent != null) root.transform.SetParent(parent, worldStays);
			// the clone joins the scene: life cycle starts
			root.JoinScene();
			Object result;
			map.TryGetValue(original, out result);
			return result;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject dst = GameObject.CreateDetached(src.name);
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.m_Blank = src.m_Blank;
			dst.m_Tag = src.m_Tag;
			dst.m_Layer = src.m_Layer;
			map[src] = dst;
			map[src.transform] = dst.transform;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component nc = dst.CreateComponent(c.GetType());
				map[c] = nc;
			}
			Transform st = src.transform, dt = dst.transform;
			dt.m_LocalPosition = st.m_LocalPosition;
			dt.m_LocalRotation = st.m_LocalRotation;
			dt.m_LocalScale = st.m_LocalScale;
			foreach (Transform child in st.m_Children.ToArray())
			{
				if (child.m_Destroyed) continue;
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.m_Parent = dt;
				dt.m_Children.Add(cc.transform);
			}
			return dst;
		}

		const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, FieldInfo[]> s_CopiedFields = new Dictionary<Type, FieldInfo[]>();

		/// <summary>The fields Instantiate copies for a component type (cached).</summary>
		static FieldInfo[] CopiedFields(Type type)
		{
			FieldInfo[] r;
			if (s_CopiedFields.TryGetValue(type, out r)) return r;
			bool script = typeof(MonoBehaviour).IsAssignableFrom(type);
			List<FieldInfo> l = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(AllInstance))
				{
					if (f.IsLiteral || f.IsInitOnly) continue;
					if (t == typeof(Behaviour) || t == typeof(MonoBehaviour)) { if (f.Name != "m_Enabled") continue; }
					else if (script && !IsSerialized(f)) continue;
					l.Add(f);
				}
			s_CopiedFields[type] = r = l.ToArray();
			return r;
		}

		static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
		{
			if (src is Transform) return;
			bool script = src is MonoBehaviour;
			foreach (FieldInfo f in CopiedFields(src.GetType()))
				f.SetValue(dst, CloneValue(f.GetValue(src), map, script, 0));
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return IsSerializableType(f.FieldType);
		}

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsValueType) return !t.IsGenericType;
			if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CloneValue(object v, Dictionary<Object, Object> map, bool serializedOnly, int depth)
		{
			if (v == null) return null;
			Object uo = v as Object;
			if (uo != null)
			{
				Object m;
				return map.TryGetValue(uo, out m) ? m : uo;
			}
			Type t = v.GetType();
			// a struct holding engine objects (a [Serializable] one is copied below, its references mapped) is no plain value
			if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && Array.TrueForAll(t.GetFields(AllInstance), f => !typeof(Object).IsAssignableFrom(f.FieldType)))) return v;
			if (depth > 12) return v;
			Array arr = v as Array;
			if (arr != null)
			{
				if (arr.Rank != 1) return arr.Clone();
				Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) na.SetValue(CloneValue(arr.GetValue(i), map, serializedOnly, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v, nl = (IList)Activator.CreateInstance(t);
				foreach (object e in src) nl.Add(CloneValue(e, map, serializedOnly, depth + 1));
				return nl;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate) && !t.IsGenericType)
			{
				object n;
				try { n = Activator.CreateInstance(t, true); }
				catch { n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					foreach (FieldInfo f in bt.GetFields(AllInstance))
					{
						if (f.IsLiteral || f.IsInitOnly) continue;
						if (serializedOnly && !IsSerialized(f)) continue;
						f.SetValue(n, CloneValue(f.GetValue(v), map, serializedOnly, depth + 1));
					}
				return n;
			}
			return v;
		}
	}

	/// <summary>Identity comparison for engine objects (Object.Equals follows the destroyed-is-null rule and is slow).</summary>
	internal sealed class RefEq<T> : IEqualityComparer<T> where T : class
	{
		public static readonly RefEq<T> Instance = new RefEq<T>();
		public bool Equals(T a, T b) => ReferenceEquals(a, b);
		public int GetHashCode(T o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
		internal static bool Remove(List<T> list, T item)
		{
			for (int i = 0; i < list.Count; i++) if (ReferenceEquals(list[i], item)) { list.RemoveAt(i); return true; }
			return false;
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public enum Space { World = 0, Self = 1 }

	// ---- attributes ----
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public string componentMenu;
		public AddComponentMenu(string menuName) { componentMenu = menuName; }
		/// <summary>
		/// This stub drops the order argument; Unity keeps it as componentOrder.
		/// </summary>
		public AddComponentMenu(string menuName, int order) { componentMenu = menuName; }
	}
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute { public int order { get; set; } }
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}
	/// <summary>
	/// This stub drops the item name; Unity keeps it as menuItem.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}
