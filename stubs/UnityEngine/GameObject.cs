// Stand-in for UnityEngine.GameObject, Component and Behaviour: hierarchy, components, activation, messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		// every live GameObject of the scene (assets such as loaded prefabs are not in it)
		internal static readonly List<GameObject> s_Scene = new List<GameObject>();
		internal static bool s_SceneDirty;
		/// <summary>Drops destroyed objects from the scene list (the player loop calls it once a frame).</summary>
		internal static void CompactScene()
		{
			if (!s_SceneDirty) return;
			s_SceneDirty = false;
			s_Scene.RemoveAll(g => g.m_Destroyed);
		}

		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal string m_Tag = "Untagged";
		internal int m_Layer;
		internal bool m_InScene;
		internal bool m_DontDestroyOnLoad;
		internal bool m_Blank;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}
		GameObject(string name, bool inScene)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (inScene) { m_InScene = true; s_Scene.Add(this); }
		}

		/// <summary>An object outside the scene (a prefab asset, or a clone under construction): no life cycle.</summary>
		internal static GameObject CreateDetached(string name) => new GameObject(name, false);

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		public bool activeSelf => m_ActiveSelf;
		/// <summary>Stand-in only: a blank object the prefab loader made for a field the prefab leaves unset (it takes no
		/// input from the host; its children may).</summary>
		public bool isBlank => m_Blank;
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
					if (!t.gameObject.m_ActiveSelf) return false;
				return true;
			}
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		/// <summary>
		/// Any string is accepted and stored here; Unity throws a UnityException when the tag is
		/// not defined in the project's tag list.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value; } }
		/// <summary>
		/// Any int is stored here, including negatives or 32 and above; Unity accepts only layers 0
		/// to 31 and logs an error for other values.
		/// </summary>
		public int layer { get { return m_Layer; } set { m_Layer = value; } }
		public bool CompareTag(string tag) => m_Tag == tag;

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			if (!m_InScene) { m_ActiveSelf = value; return; }
			List<GameObject> before = new List<GameObject>();
			CollectActive(m_Transform, before);
			m_ActiveSelf = value;
			List<GameObject> after = new List<GameObject>();
			CollectActive(m_Transform, after);
			if (value) { HashSet<GameObject> b = new HashSet<GameObject>(before, RefEq<GameObject>.Instance); foreach (GameObject go in after) if (!b.Contains(go)) go.OnBecameActive(); }
			else { HashSet<GameObject> a = new HashSet<GameObject>(after, RefEq<GameObject>.Instance); foreach (GameObject go in before) if (!a.Contains(go)) go.OnBecameInactive(); }
		}

		static void CollectActive(Transform t, List<GameObject> into)
		{
			if (!t.gameObject.activeInHierarchy) return;
			into.Add(t.gameObject);
			foreach (Transform c in t.m_Children) CollectActive(c, into);
		}

		internal void OnBecameActive()
		{
			foreach (Component c in m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed || m_Destroyed || !activeInHierarchy) continue;
				mb.ActivateLifecycle();
			}
		}
		internal void OnBecameInactive()
		{
			foreach (Component c in m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				mb.StopAllCoroutines();
				if (mb.m_Awoken && mb.m_Enabled && mb.m_IsEnabledCalled) { mb.m_IsEnabledCalled = false; mb.CallMessage("OnDisable"); }
			}
		}

		/// <summary>Puts a detached tree into the scene and starts its life cycle (Awake/OnEnable), as Instantiate does.</summary>
		internal void JoinScene()
		{
			List<GameObject> all = new List<GameObject>();
			CollectAll(m_Transform, all);
			foreach (GameObject go in all) if (!go.m_InScene) { go.m_InScene = true; s_Scene.Add(go); }
			foreach (GameObject go in all)
				if (!go.m_Destroyed && go.activeInHierarchy) go.OnBecameActive();
		}
		internal static void CollectAll(Transform t, List<GameObject> into)
		{
			into.Add(t.gameObject);
			foreach (Transform c in t.m_Children) CollectAll(c, into);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		/// <summary>
		/// Only RequireComponent is honoured here, so a type marked DisallowMultipleComponent can
		/// be added twice; Unity refuses the second one, logs an error and returns null.
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) return m_Transform;
			foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				RequireComponent rc = (RequireComponent)a;
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && GetComponent(req) == null) AddComponent(req);
			}
			Component c = CreateComponent(componentType);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && m_InScene && activeInHierarchy) mb.ActivateLifecycle();
			return c;
		}
		public Component AddComponent(string className)
		{
			Type t = TypeByName(className);
			return t == null ? null : AddComponent(t);
		}

		internal Component CreateComponent(Type componentType)
		{
			if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
				throw new ArgumentException("AddComponent asking for invalid type " + componentType.FullName);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			c.OnAttached();
			return c;
		}

		static readonly Dictionary<string, Type> s_TypeCache = new Dictionary<string, Type>();
		/// <summary>A Component type found by its name (or full name) in the loaded assemblies.</summary>
		public static Type TypeByName(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Type found;
			lock (s_TypeCache)
				if (s_TypeCache.TryGetValue(name, out found)) return found;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && (t.FullName == name || t.Name == name) && typeof(Object).IsAssignableFrom(t))
					{ found = t; if (t.FullName == name) break; }
				if (found != null && found.FullName == name) break;
			}
			lock (s_TypeCache) s_TypeCache[name] = found;
			return found;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && c is T) return (T)(object)c;
			return default(T);
		}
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
		public T[] GetComponents<T>()
		{
			List<T> r = new List<T>();
			foreach (Component c in m_Components) if (!c.m_Destroyed && c is T) r.Add((T)(object)c);
			return r.ToArray();
		}
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
		public Component[] GetComponents(Type type)
		{
			List<Component> r = new List<Component>();
			foreach (Component c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) r.Add(c);
			return r.ToArray();
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}
		public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component[] all = GetComponentsInChildren(type, includeInactive);
			return all.Length > 0 ? all[0] : null;
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> r = new List<T>();
			CollectInChildren(m_Transform, includeInactive, r);
			return r.ToArray();
		}
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); CollectInChildren(m_Transform, includeInactive, result); }
		public void GetComponentsInChildren<T>(List<T> result) { GetComponentsInChildren(false, result); }
		public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> r = new List<Component>();
			CollectInChildren(m_Transform, includeInactive, r);
			return r.FindAll(c => type.IsInstanceOfType(c)).ToArray();
		}
		static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> into)
		{
			GameObject go = t.gameObject;
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components) if (!c.m_Destroyed && c is T) into.Add((T)(object)c);
			foreach (Transform ch in t.m_Children) if (!ch.m_Destroyed) CollectInChildren(ch, includeInactive, into);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}
		/// <summary>
		/// This overload checks every ancestor, inactive ones included, unlike the generic overload
		/// above; Unity's GetComponentInParent(Type) without includeInactive searches only active
		/// objects.
		/// </summary>
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> r = new List<T>();
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
				if (includeInactive || t.gameObject.activeInHierarchy) r.AddRange(t.gameObject.GetComponents<T>());
			return r.ToArray();
		}

		// Unity 4 shortcut properties
		public AudioSource audio => GetComponent<AudioSource>();
		public Renderer renderer => GetComponent<Renderer>();
		public Collider collider => GetComponent<Collider>();
		public Animation animation => GetComponent<Animation>();
		public Camera camera => GetComponent<Camera>();
		public ParticleSystem particleSystem => GetComponent<ParticleSystem>();

		// ---- messages ----
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			// as in Unity, messages are not sent to inactive objects (disabled behaviours do get them)
			if (m_InScene && !activeInHierarchy) return;
			bool any = Deliver(methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
				if (t.gameObject.activeInHierarchy) any |= t.gameObject.Deliver(methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			List<GameObject> all = new List<GameObject>();
			CollectActive(m_Transform, all);
			bool any = false;
			foreach (GameObject go in all) if (!go.m_Destroyed) any |= go.Deliver(methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		bool Deliver(string methodName, object value)
		{
			bool any = false;
			foreach (Component c in m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				MethodInfo m = MonoBehaviour.FindMessage(mb.GetType(), methodName, value);
				if (m == null) continue;
				any = true;
				mb.InvokeMessage(m, value);
			}
			return any;
		}

		// ---- find ----
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.IndexOf('/') >= 0)
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in s_Scene)
				{
					if (go.m_Destroyed || go.m_Transform.m_Parent != null || go.name != rootName || !go.activeInHierarchy) continue;
					if (slash < 0) return go;
					Transform t = go.m_Transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in s_Scene)
				if (!go.m_Destroyed && go.name == name && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		/// <summary>
		/// An unknown tag simply finds nothing and gives null here; Unity throws a UnityException
		/// for a tag that is not defined.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in s_Scene)
				if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> r = new List<GameObject>();
			foreach (GameObject go in s_Scene)
				if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy) r.Add(go);
			return r.ToArray();
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (m_InScene && activeInHierarchy) OnBecameInactiveTree(m_Transform);
			DestroyTree(m_Transform);
			Transform p = m_Transform.m_Parent;
			if (p != null) { RefEq<Transform>.Remove(p.m_Children, m_Transform); m_Transform.m_Parent = null; }
		}
		static void OnBecameInactiveTree(Transform t)
		{
			if (!t.gameObject.m_ActiveSelf) return;
			t.gameObject.OnBecameInactive();
			foreach (Transform c in t.m_Children.ToArray()) OnBecameInactiveTree(c);
		}
		static void DestroyTree(Transform t)
		{
			foreach (Transform c in t.m_Children.ToArray()) DestroyTree(c);
			GameObject go = t.gameObject;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c.m_Destroyed) continue;
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) mb.DestroyBehaviour(false);
				c.m_Destroyed = true;
			}
			go.m_Destroyed = true;
			s_SceneDirty = true;
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		/// <summary>Called once when the component is put on its object (engine stand-ins set defaults here).</summary>
		internal virtual void OnAttached() { }

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject == null ? null : m_GameObject.transform;
		public override string name
		{
			get { return m_GameObject == null ? base.name : m_GameObject.name; }
			set { if (m_GameObject == null) base.name = value; else m_GameObject.name = value; }
		}
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
		public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public Component GetComponent(string type) => m_GameObject.GetComponent(type);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
		public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type) => m_GameObject.GetComponentInChildren(type);
		public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { m_GameObject.GetComponentsInChildren(includeInactive, result); }
		public void GetComponentsInChildren<T>(List<T> result) { m_GameObject.GetComponentsInChildren(result); }
		public Component[] GetComponentsInChildren(Type type) => m_GameObject.GetComponentsInChildren(type);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) => m_GameObject.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
		public Component GetComponentInParent(Type type) => m_GameObject.GetComponentInParent(type);
		public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);

		// Unity 4 shortcut properties
		public AudioSource audio => GetComponent<AudioSource>();
		public Renderer renderer => GetComponent<Renderer>();
		public Collider collider => GetComponent<Collider>();
		public Animation animation => GetComponent<Animation>();
		public Camera camera => GetComponent<Camera>();
		public ParticleSystem particleSystem => GetComponent<ParticleSystem>();

		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
		public void SendMessageUpwards(string methodName) { m_GameObject.SendMessageUpwards(methodName); }
		public void SendMessageUpwards(string methodName, object value) { m_GameObject.SendMessageUpwards(methodName, value); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { m_GameObject.SendMessageUpwards(methodName, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessageUpwards(methodName, value, options); }
		public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { m_GameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, parameter, options); }

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (this is Transform) { m_GameObject.DestroyNow(); return; }
			MonoBehaviour mb = this as MonoBehaviour;
			if (mb != null) mb.DestroyBehaviour(true);
			m_Destroyed = true;
			if (m_GameObject != null) RefEq<Component>.Remove(m_GameObject.m_Components, this);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		public virtual bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}
		public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
	}
}
