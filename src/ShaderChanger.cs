/*
 * Start collects the mesh and skinned mesh renderers, either on this object alone or including its
 * children. Change then sets each renderer's material shader to the entry at the given index of
 * shaders.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShaderChanger : MonoBehaviour {

	Component[] skinnedMeshs;
	Component[] meshs;

	public List<Shader> shaders;
	public List<string> properties;

	// 서브 오브젝트까지 몽땅 어사인.
	public bool withSubObjects = true;

	void Start() {
		if (withSubObjects) {
			skinnedMeshs = transform.GetComponentsInChildren(typeof(SkinnedMeshRenderer));
			meshs = transform.GetComponentsInChildren(typeof(MeshRenderer));
		} else {
			skinnedMeshs = transform.GetComponents(typeof(SkinnedMeshRenderer));
			meshs = transform.GetComponents(typeof(MeshRenderer));
		}
	}

	/// <summary>
	/// idx must be a valid index into shaders. Reading Renderer.material gives each renderer its
	/// own material copy before the shader is set.
	/// </summary>
	void Change(int idx) {
		foreach(SkinnedMeshRenderer s in skinnedMeshs) {
			s.material.shader = shaders[idx];
		}
		foreach(MeshRenderer m in meshs) {
			m.material.shader = shaders[idx];
		}
	}
}
