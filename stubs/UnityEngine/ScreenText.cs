// Stand-in for the engine's renderer: what is on screen, as text.
//
// Hooks:
//  - ScreenText.Describers: list of Func<Component, string>; each returns a short text for a component it knows
//    (e.g. the NGUI stand-in: label text, sprite name, toggle/input value, button enabled) or null.
//    The first non-null answer per component is used. TextMesh and Camera are described here.
//  - ScreenText.Render(root): the active objects under root (or every active root object when root is null),
//    one per line, indented by depth: "name  [Type: text] [Type: text]". With all=false (default) objects whose
//    subtree describes nothing are left out.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public static class ScreenText
	{
		public static readonly List<Func<Component, string>> Describers = new List<Func<Component, string>>();

		public static string Describe(Component c)
		{
			foreach (Func<Component, string> d in Describers.ToArray())
			{
				string s;
				try { s = d(c); } catch (Exception e) { s = "<" + e.GetType().Name + ">"; }
				if (s != null) return s;
			}
			TextMesh tm = c as TextMesh;
			if (tm != null) return "\"" + tm.text + "\"";
			return null;
		}

		public static string Render() => Render(null, false);
		public static string Render(GameObject root) => Render(root, false);
		public static string Render(GameObject root, bool all)
		{
			StringBuilder b = new StringBuilder();
			if (root != null) { if (root.activeInHierarchy) Node(root.transform, 0, all, b); }
			else foreach (GameObject go in PlayerLoop.GetRootObjects()) if (go.activeSelf) Node(go.transform, 0, all, b);
			return b.ToString();
		}

		// A script of the game's (not the engine's or the UI library's stand-in).
		static bool GameBehaviour(GameObject go)
		{
			foreach (Component c in go.m_Components) if (c is MonoBehaviour && c.GetType().Assembly != typeof(ScreenText).Assembly) return true;
			return false;
		}

		static bool Node(Transform t, int depth, bool all, StringBuilder b, bool hidden = false)
		{
			GameObject go = t.gameObject;
			// a blank screen, slot or popup (the prefab loader's filler carrying a game script, with the blanks under it) is
			// not drawn; what the game put under it is, and so is a blank widget the game writes in
			if (go.m_Blank && (hidden || GameBehaviour(go)))
			{
				bool any = false;
				foreach (Transform ch in t.m_Children.ToArray())
					if (ch && ch.gameObject.activeSelf) any |= Node(ch, depth, all, b, true);
				return any;
			}
			StringBuilder line = new StringBuilder();
			line.Append(' ', depth * 2).Append(go.name);
			bool described = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c == null) continue;
				Behaviour be = c as Behaviour;
				if (be != null && !be.enabled) continue;
				string d = Describe(c);
				if (d == null) continue;
				line.Append("  [").Append(c.GetType().Name).Append(": ").Append(d).Append(']');
				described = true;
			}
			StringBuilder children = new StringBuilder();
			bool childDescribed = false;
			foreach (Transform ch in t.m_Children.ToArray())
				if (ch && ch.gameObject.activeSelf) childDescribed |= Node(ch, depth + 1, all, children);
			if (!all && !described && !childDescribed) return false;
			b.Append(line).Append('\n').Append(children);
			return true;
		}
	}
}
