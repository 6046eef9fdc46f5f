// Stand-in for UnityEngine.MonoBehaviour: life cycle messages, coroutines, Invoke, and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Started, m_IsEnabledCalled, m_Registered;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();


		public override bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (m_Destroyed || m_GameObject == null || !m_GameObject.m_InScene || !m_Awoken || !m_GameObject.activeInHierarchy) return;
				if (value && !m_IsEnabledCalled) { m_IsEnabledCalled = true; CallMessage("OnEnable"); }
				else if (!value && m_IsEnabledCalled) { m_IsEnabledCalled = false; CallMessage("OnDisable"); }
			}
		}

		/// <summary>Awake (once) and OnEnable when the behaviour becomes live in an active object.</summary>
		internal void ActivateLifecycle()
		{
			if (!m_Awoken)
			{
				m_Awoken = true;
				PlayerLoop.Register(this);
				CallMessage("Awake");
				if (m_Destroyed || !m_GameObject.activeInHierarchy) return;
			}
			if (m_Enabled && !m_IsEnabledCalled) { m_IsEnabledCalled = true; CallMessage("OnEnable"); }
		}

		internal void DestroyBehaviour(bool single)
		{
			StopAllCoroutines();
			CancelInvoke();
			if (m_Awoken)
			{
				if (m_IsEnabledCalled) { m_IsEnabledCalled = false; CallMessage("OnDisable"); }
				CallMessage("OnDestroy");
			}
			PlayerLoop.Unregister(this);
		}

		// ---- reflection helpers ----
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
		internal static MethodInfo[] MethodsNamed(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!s_Methods.TryGetValue(type, out byName)) s_Methods[type] = byName = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] r;
			if (byName.TryGetValue(name, out r)) return r;
			List<MethodInfo> l = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && !m.IsAbstract && m.GetParameters().Length <= 1
						&& !l.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition())) l.Add(m);
			byName[name] = r = l.ToArray();
			return r;
		}
		internal static MethodInfo FindMessage(Type type, string name, object value)
		{
			MethodInfo none = null, one = null;
			foreach (MethodInfo m in MethodsNamed(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (none == null) none = m; }
				else if (one == null && (value == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
			}
			if (value != null) return one ?? none;
			return none ?? one;
		}
		/// <summary>Calls a message method; its exception is logged; an IEnumerator result starts as a coroutine.</summary>
		internal object InvokeMessage(MethodInfo m, object value)
		{
			try
			{
				object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
				object r = m.Invoke(this, args);
				IEnumerator e = r as IEnumerator;
				if (e != null) return StartCoroutine(e);
				return r;
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, this); }
			catch (Exception ex) { Debug.LogException(ex, this); }
			return null;
		}
		internal void CallMessage(string name)
		{
			MethodInfo m = FindMessage(GetType(), name, null);
			if (m != null) InvokeMessage(m, null);
		}
		internal void CallMessage(string name, object value)
		{
			MethodInfo m = FindMessage(GetType(), name, value);
			if (m != null) InvokeMessage(m, value);
		}

		// ---- coroutines ----
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_Destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine, null);
			m_Coroutines.Add(c);
			PlayerLoop.s_Coroutines.Add(c);
			c.Step();
			return c;
		}
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = FindMessage(GetType(), methodName, value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
			Coroutine c = StartCoroutine(e);
			if (c != null) c.m_MethodName = methodName;
			return c;
		}
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in m_Coroutines.ToArray()) if (c.m_Routine == routine) c.Stop();
		}
		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.m_Owner == this) routine.Stop();
		}
		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) c.Stop();
		}
		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop();
		}

		// ---- Invoke ----
		public void Invoke(string methodName, float time) { PlayerLoop.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { PlayerLoop.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { PlayerLoop.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { PlayerLoop.CancelInvoke(this, methodName); }
		public bool IsInvoking() => PlayerLoop.IsInvoking(this, null);
		public bool IsInvoking(string methodName) => PlayerLoop.IsInvoking(this, methodName);

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_WaitUntil;
		public WaitForSecondsRealtime(float time) { m_WaitUntil = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting => Time.realtimeSinceStartup < m_WaitUntil;
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	/// <summary>A running coroutine: a stack of nested IEnumerators and what the top one waits for.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Routine;
		internal string m_MethodName;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal int m_WaitFrame;
		internal float m_WaitUntil;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_Owner = owner; m_Routine = routine; m_MethodName = methodName;
			m_Stack.Push(routine);
		}

		internal void Stop()
		{
			if (m_Done && m_Stack.Count == 0 && !m_Owner.m_Coroutines.Contains(this)) return;
			m_Done = true;
			m_Stack.Clear();
			m_Owner.m_Coroutines.Remove(this);
			// as in Unity, a coroutine waiting for this one goes on in the same frame
			foreach (Coroutine c in PlayerLoop.s_Coroutines.ToArray())
				if (!c.m_Done && c.m_Wait == (object)this && !c.m_Owner.m_Destroyed) c.Step();
		}

		/// <summary>Runs the coroutine until its next yield.</summary>
		internal void Step()
		{
			if (m_Done) return;
			int guard = 0;
			while (!m_Done && m_Stack.Count > 0)
			{
				// Unity sets no such limit, so there a coroutine that never yields freezes the
				// player. This stub logs an error after 100000 steps without a yield and breaks
				// out instead. The coroutine is then left where it stopped: not done, still
				// listed, and keeping its old wait.
				if (++guard > 100000) { Debug.LogError("Coroutine made no progress"); break; }
				IEnumerator top = m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e, m_Owner);
					Stop();
					return;
				}
				if (m_Done) return;
				if (!moved)
				{
					m_Stack.Pop();
					if (m_Stack.Count == 0) { Stop(); return; }
					continue;
				}
				object cur = top.Current;
				if (cur is IEnumerator && !(cur is CustomYieldInstruction))
				{
					m_Stack.Push((IEnumerator)cur);
					continue;
				}
				m_Wait = cur;
				m_WaitFrame = Time.frameCount;
				WaitForSeconds ws = cur as WaitForSeconds;
				if (ws != null) m_WaitUntil = Time.time + ws.m_Seconds;
				return;
			}
			if (m_Stack.Count == 0) Stop();
		}

		/// <summary>True when what the coroutine waits for is over (phase: 0 update, 1 fixed, 2 end of frame).</summary>
		internal bool Ready(int phase)
		{
			object w = m_Wait;
			if (w is WaitForEndOfFrame) return phase == 2;
			if (w is WaitForFixedUpdate) return phase == 1;
			if (phase != 0) return false;
			if (Time.frameCount <= m_WaitFrame) return false;
			if (w == null) return true;
			if (w is WaitForSeconds) return Time.time >= m_WaitUntil;
			Coroutine c = w as Coroutine;
			if (c != null) return c.m_Done;
			CustomYieldInstruction cy = w as CustomYieldInstruction;
			if (cy != null) return !cy.keepWaiting;
			AsyncOperation ao = w as AsyncOperation;
			if (ao != null) return ao.isDone;
			return true;
		}
	}
}
