/*
 * Each frame writes every element's color times intensity into the shader colour property named by
 * that element, on this object's MeshRenderer material: the renderer's own copy while playing, the
 * shared asset otherwise. While playing, the property IDs are looked up once in Start and used in
 * place of the names.
 */
using UnityEngine;


/**
 * 指定シェーダー固有の名前のカラープロパティをカスタマイズ出来る
 * */

//描きたいカラーの数だけ指定
[System.Serializable]
public class MaterialColorCustom_Element {
	public string name;	//対象シェーダーのカラー名を指定
	public int propID;
	public Color color = Color.gray;
	public float intensity = 1.0f;
	
}


public class MaterialCustomMultiColor : MonoBehaviour {
	
	public MaterialColorCustom_Element[] elements;
	private Material material;

	
	void Start () {
		MeshRenderer mesh = gameObject.GetComponent<MeshRenderer>();
		if ( null == mesh ) {
			return;
		}
		if (Application.isPlaying) {
			material = mesh.material;
			//プロパティのIDを設定する
			foreach( MaterialColorCustom_Element ele in elements)
			{
				ele.propID = Shader.PropertyToID(ele.name);
			}
		} else {
			material = mesh.sharedMaterial;
		}
	}
	void Update(){
		if (material) {
			if (Application.isPlaying) {
				foreach( MaterialColorCustom_Element ele in elements)
				{
					material.SetColor(ele.propID, ele.color * ele.intensity ); 
				}
			} else {
				foreach( MaterialColorCustom_Element ele in elements)
				{
					material.SetColor(ele.name, ele.color * ele.intensity); 
				}
			}
		}
	}
}
