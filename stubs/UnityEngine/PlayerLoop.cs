// Stand-in for the engine's player loop and UnityEngine.Time: the host drives frames.
//
// Host hooks:
//  - PlayerLoop.RunFrame() / RunFrame(float deltaSeconds): one frame. Order: time advances; FixedUpdate steps
//    (+ WaitForFixedUpdate coroutines); Start for new behaviours; Update; animators (Animator.UpdateAll); Invoke timers; coroutines (yield null,
//    WaitForSeconds, WWW, AsyncOperation, Coroutine, CustomYieldInstruction); LateUpdate; WaitForEndOfFrame
//    coroutines; pending Destroy; a pending scene load (Application.LoadLevel*). Exceptions are logged, never thrown.
//  - PlayerLoop.DefaultDeltaTime: seconds one RunFrame() advances (default 1/30).
//  - PlayerLoop.UnloadScene(): destroys scene objects not kept by DontDestroyOnLoad; PlayerLoop.Clear(): destroys all.
//  - PlayerLoop.Broadcast(message, value): e.g. "OnApplicationPause" true/false to every live behaviour.
//  - PlayerLoop.GetRootObjects(): the scene's root objects.
//  - Time is simulated: time, unscaledTime and realtimeSinceStartup advance only with frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		public static float DefaultDeltaTime = 1f / 30f;
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();

		sealed class InvokeEntry { public MonoBehaviour owner; public string method; public float time; public float rate; public bool cancelled; }
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

		static bool s_BehavioursDirty;
		internal static void Register(MonoBehaviour mb) { if (!mb.m_Registered) { mb.m_Registered = true; s_Behaviours.Add(mb); } }
		internal static void Unregister(MonoBehaviour mb) { if (mb.m_Registered) { mb.m_Registered = false; s_BehavioursDirty = true; } }

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
		}

		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
		{
			s_Invokes.Add(new InvokeEntry { owner = mb, method = method, time = Time.time + time, rate = rate });
		}
		internal static void CancelInvoke(MonoBehaviour mb, string method)
		{
			foreach (InvokeEntry e in s_Invokes)
				if (e.owner == (object)mb && (method == null || e.method == method)) e.cancelled = true;
			s_Invokes.RemoveAll(e => e.cancelled);
		}
		internal static bool IsInvoking(MonoBehaviour mb, string method)
		{
			foreach (InvokeEntry e in s_Invokes)
				if (!e.cancelled && e.owner == (object)mb && (method == null || e.method == method)) return true;
			return false;
		}

		public static void RunFrame() { RunFrame(DefaultDeltaTime); }
		public static void RunFrame(float deltaSeconds)
		{
			Time.Advance(deltaSeconds);

			// fixed steps
			int fixedSteps = 0;
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time && fixedSteps < 10)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				fixedSteps++;
				ForEachLive(mb => mb.CallMessage("FixedUpdate"));
				RunCoroutines(1);
			}
			if (fixedSteps == 10) Time.fixedTime = Time.time;

			// Start for behaviours that have not started
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (mb.m_Started || !Alive(mb) || !mb.isActiveAndEnabled) continue;
					mb.m_Started = true;
					any = true;
					mb.CallMessage("Start");
				}
				if (!any) break;
			}
			ForEachLive(mb => { if (mb.m_Started) mb.CallMessage("Update"); });
			Animator.UpdateAll(Time.deltaTime);
			RunInvokes();
			RunCoroutines(0);
			ForEachLive(mb => { if (mb.m_Started) mb.CallMessage("LateUpdate"); });
			RunCoroutines(2);
			RunDestroys();
			Application.ProcessPendingLoad();
			if (s_BehavioursDirty) { s_BehavioursDirty = false; s_Behaviours.RemoveAll(mb => !mb.m_Registered); }
			GameObject.CompactScene();
		}

		static bool Alive(MonoBehaviour mb) => mb.m_Registered && OwnerAlive(mb);
		static bool OwnerAlive(MonoBehaviour mb) => !mb.m_Destroyed && mb.m_GameObject != null && !mb.m_GameObject.m_Destroyed;

		static void ForEachLive(Action<MonoBehaviour> act)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (Alive(mb) && mb.isActiveAndEnabled && mb.m_Awoken) act(mb);
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (e.cancelled || e.time > Time.time) continue;
				if (!OwnerAlive(e.owner)) { e.cancelled = true; continue; }
				if (e.rate > 0f) e.time += Math.Max(e.rate, 1e-4f); else e.cancelled = true;
				e.owner.CallMessage(e.method);
			}
			s_Invokes.RemoveAll(e => e.cancelled);
		}

		static void RunCoroutines(int phase)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done) continue;
				if (!OwnerAlive(c.m_Owner)) { c.Stop(); continue; }
				if (c.Ready(phase)) c.Step();
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		static void RunDestroys()
		{
			if (s_PendingDestroy.Count == 0) return;
			List<KeyValuePair<Object, float>> due = s_PendingDestroy.FindAll(p => p.Value <= Time.time);
			s_PendingDestroy.RemoveAll(p => p.Value <= Time.time);
			foreach (KeyValuePair<Object, float> p in due)
				if (p.Key) p.Key.DestroyNow();
		}

		/// <summary>Destroys every scene object not kept by DontDestroyOnLoad (used when a scene is loaded).</summary>
		public static void UnloadScene()
		{
			foreach (GameObject go in GameObject.s_Scene.ToArray())
				if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad) go.DestroyNow();
		}

		/// <summary>Destroys every scene object (DontDestroyOnLoad ones too) and drops pending coroutines, invokes and
		/// destroys: a clean world for the next test or run. Time is not reset.</summary>
		public static void Clear()
		{
			foreach (GameObject go in GameObject.s_Scene.ToArray())
				if (!go.m_Destroyed && go.transform.parent == null) go.DestroyNow();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_PendingDestroy.Clear();
			foreach (MonoBehaviour mb in s_Behaviours) mb.m_Registered = false;
			s_Behaviours.Clear();
			GameObject.CompactScene();
		}

		/// <summary>Sends a message (e.g. OnApplicationPause, OnApplicationQuit, OnLevelWasLoaded) to every live behaviour.</summary>
		public static void Broadcast(string message, object value)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (Alive(mb) && mb.m_Awoken && mb.m_GameObject.activeInHierarchy)
				{
					if (value == null) mb.CallMessage(message); else mb.CallMessage(message, value);
				}
		}

		/// <summary>All root objects of the scene, in creation order.</summary>
		public static GameObject[] GetRootObjects()
		{
			List<GameObject> r = new List<GameObject>();
			foreach (GameObject go in GameObject.s_Scene) if (!go.m_Destroyed && go.transform.parent == null) r.Add(go);
			return r.ToArray();
		}
	}

	public static class Time
	{
		static float s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime, s_LevelLoadTime;
		static int s_FrameCount;
		public static float time => s_Time;
		public static float deltaTime => s_DeltaTime;
		public static float unscaledTime => s_UnscaledTime;
		public static float unscaledDeltaTime => s_UnscaledDeltaTime;
		public static float realtimeSinceStartup => s_UnscaledTime;
		public static float timeSinceLevelLoad => s_Time - s_LevelLoadTime;
		public static int frameCount => s_FrameCount;
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; internal set; }
		public static float maximumDeltaTime { get; set; } = 0.3333333f;

		internal static void Advance(float dt)
		{
			if (dt < 0) dt = 0;
			s_FrameCount++;
			s_UnscaledDeltaTime = dt;
			s_UnscaledTime += dt;
			s_DeltaTime = Math.Min(dt, maximumDeltaTime) * timeScale;
			s_Time += s_DeltaTime;
		}
		internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }
	}
}
