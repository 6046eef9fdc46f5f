/*
 * Each frame writes color times intensity to a second colour property of this object's
 * MeshRenderer material, named by colorName, which falls back to _Color2 when empty. While playing
 * it uses the renderer's own material copy and a cached ID; otherwise it uses the shared asset and
 * the name.
 */
using UnityEngine;

public class MaterialSecondColor : MonoBehaviour {
	
	public Color color = Color.white;
	public float intensity = 1.0f;
	
	private Material material;
	private int colorID;

	public string colorName = string.Empty;
	void Start () {
		if ( colorName == string.Empty)
		{
			colorName = "_Color2";
		}
		colorID = Shader.PropertyToID(colorName);
		MeshRenderer mesh = gameObject.GetComponent<MeshRenderer>();
		if ( null == mesh ) {
			return;
		}
		if (Application.isPlaying) {
			material = mesh.material;
		} else {
			material = mesh.sharedMaterial;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (material) {
			if (Application.isPlaying) {
				material.SetColor(colorID, color * intensity); 
			} else {
				if ( colorName == string.Empty)
				{
					colorName = "_Color2";
				}
				material.SetColor(colorName, color * intensity);
			}
		}
	}
}
