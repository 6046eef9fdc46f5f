using System.Collections.Generic;
using UnityEngine;

// A scene object's start: runs the scene's wired calls once, at its first frame (as a scene's own starter object
// does in the editor's wiring).
public class SceneStart : MonoBehaviour
{
	public List<EventDelegate> onStart = new List<EventDelegate>();

	void Start()
	{
		EventDelegate.Execute(onStart);
	}
}
