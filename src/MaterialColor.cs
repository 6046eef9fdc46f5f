/*
 * Each frame writes color times intensity to the _Color property of this object's MeshRenderer
 * material: the renderer's own material copy while playing, the shared material asset otherwise.
 */
using UnityEngine;

public class MaterialColor : MonoBehaviour {

	// Use this for initialization
	
	public Color color = Color.white;
	public float intensity = 1.0f;
	
	private Material material;
	private int colorID;
	
	void Start () {
		colorID = Shader.PropertyToID("_Color");
		MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
		if ( null == mr ) {
			return;
		}
		if (Application.isPlaying) {
			material = mr.material;
		} else {
			material = mr.sharedMaterial;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (material) {
			if (Application.isPlaying) {
				material.SetColor(colorID, color * intensity); 
			} else {
				material.SetColor("_Color", color * intensity);
			}
		}
	}
}
