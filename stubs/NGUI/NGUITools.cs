// Replacement for NGUI's helper statics (NGUITools, NGUIMath, RealTime) with their plain meaning.
using UnityEngine;

public static class RealTime
{
	/// <summary>Time that ignores the time scale.</summary>
	public static float time { get { return Time.unscaledTime; } }

	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}

public static class NGUITools
{
	private static AudioListener mListener;

	/// <summary>Plays the clip once on the scene's audio listener (or the main camera).</summary>
	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
	{
		if (clip == null || volume <= 0.01f) return null;
		if (mListener == null) mListener = Object.FindObjectOfType<AudioListener>();
		GameObject host = mListener != null ? mListener.gameObject : (Camera.main != null ? Camera.main.gameObject : null);
		if (host == null) return null;
		AudioSource source = host.GetComponent<AudioSource>();
		if (source == null) source = host.AddComponent<AudioSource>();
		source.pitch = pitch;
		source.PlayOneShot(clip, volume);
		return source;
	}

	/// <summary>Hands Describe to the engine's text screen when the stand-in assembly loads.</summary>
#pragma warning disable CA2255
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void RegisterDescriber()
	{
		ScreenText.Describers.Add(Describe);
	}
#pragma warning restore CA2255

	/// <summary>One line telling what an NGUI component shows or holds (label text, sprite name, toggle, input or bar value, button state); null for other components.</summary>
	public static string Describe(Component c)
	{
		if (c is UIWidget) return ((UIWidget)c).Describe();
		if (c is UIButton) return ((UIButton)c).Describe();
		if (c is UIToggle) return ((UIToggle)c).Describe();
		if (c is UIInput) return ((UIInput)c).Describe();
		if (c is UIProgressBar) return ((UIProgressBar)c).Describe();
		return null;
	}

	/// <summary>A new empty child of the parent, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>A copy of the prefab placed under the parent with a reset local transform, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>A new child holding a widget of type T at the given depth.</summary>
	public static T AddWidget<T>(GameObject go, int depth) where T : UIWidget
	{
		GameObject child = AddChild(go);
		child.name = typeof(T).Name;
		T widget = child.AddComponent<T>();
		widget.width = 100;
		widget.height = 100;
		widget.depth = depth;
		return widget;
	}

	/// <summary>Shifts the depth of the panels under the object (1), or else of its widgets (2); 0 when there are none.</summary>
	public static int AdjustDepth(GameObject go, int adjustment)
	{
		if (go == null) return 0;
		UIPanel panel = go.GetComponent<UIPanel>();
		if (panel != null)
		{
			UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
			for (int i = 0; i < panels.Length; ++i)
				panels[i].depth = panels[i].depth + adjustment;
			return 1;
		}
		UIPanel parentPanel = FindInParents<UIPanel>(go);
		if (parentPanel == null) return 0;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
		for (int i = 0; i < widgets.Length; ++i)
			widgets[i].depth = widgets[i].depth + adjustment;
		return 2;
	}

	/// <summary>Destroys the object; a GameObject leaves its parent at once.</summary>
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		return FindInParents<T>(go.transform);
	}

	/// <summary>The first T on the object or its ancestors.</summary>
	public static T FindInParents<T>(Transform trans) where T : Component
	{
		while (trans != null)
		{
			T comp = trans.GetComponent<T>();
			if (comp != null) return comp;
			trans = trans.parent;
		}
		return null;
	}
}

public static class NGUIMath
{
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return CalculateRelativeWidgetBounds(trans, trans, false);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		return CalculateRelativeWidgetBounds(relativeTo, content, false);
	}

	/// <summary>Bounds of the enabled widgets under content (with their rectangles), in relativeTo's space.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);
		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>(considerInactive);
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		for (int i = 0; i < widgets.Length; ++i)
		{
			UIWidget w = widgets[i];
			if (!considerInactive && !w.enabled) continue;
			Vector3[] corners = w.worldCorners;
			for (int j = 0; j < 4; ++j)
			{
				Vector3 v = relativeTo.InverseTransformPoint(corners[j]);
				if (!any)
				{
					b = new Bounds(v, Vector3.zero);
					any = true;
				}
				else b.Encapsulate(v);
			}
		}
		return b;
	}
}
