using UnityEngine;
using System.Collections;


public class SetRenderQueue : MonoBehaviour
{
	public int Queue = 3000;

	// Use this for initialization
	void Start () 
	{
		foreach(ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
		{
			// Accessing .material creates a per-renderer material copy. Inactive children are
			// included.
			ps.renderer.material.renderQueue = Queue;
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
