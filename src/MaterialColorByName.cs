/*
 * Each frame sets the colour property named colorName to color times intensity on the first
 * material of the renderers of targetObjects, or of this object when none are given. With
 * isWithchild, every MeshRenderer and SkinnedMeshRenderer in each target's hierarchy is set;
 * otherwise only the target's own renderer, with a skinned one taking priority.
 */
using UnityEngine;

public class MaterialColorByName : MonoBehaviour {
	
	public Color color = Color.white;
	public float intensity = 1.0f;
	
	public string colorName = "_Color";
	public GameObject[] targetObjects;

	public bool isWithchild = false;		// 子供も対象にする
	
	void Update(){
		if (targetObjects==null || targetObjects.Length==0)
		{
			targetObjects = new GameObject[1];
			targetObjects[0] = gameObject;
		}
		foreach( GameObject t in targetObjects )
		{
			if (isWithchild == true) {
				MeshRenderer[] meshes = t.GetComponentsInChildren<MeshRenderer> ();
				SkinnedMeshRenderer[] skinnedMeshes = t.GetComponentsInChildren<SkinnedMeshRenderer> ();
				foreach(SkinnedMeshRenderer skinnedMesh in skinnedMeshes){
					skinnedMesh.material.SetColor(colorName, color * intensity);
				}
				foreach(MeshRenderer mesh in meshes){
					mesh.material.SetColor(colorName, color * intensity);
				}
			}else{
				MeshRenderer mr = t.GetComponent<MeshRenderer>();
				SkinnedMeshRenderer smr = t.GetComponent<SkinnedMeshRenderer>();
				if(smr) {
					smr.material.SetColor(colorName, color * intensity);
				}else if(mr) {
					mr.material.SetColor(colorName, color * intensity);
				}
			}
		}
	}
}
