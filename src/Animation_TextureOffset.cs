using UnityEngine;

/// <summary>
/// 텍스쳐 오프셋 애니메이션
/// </summary>
public class Animation_TextureOffset : MonoBehaviour {

	//-----------------------------------------------------------------------------------------------------
	//
	// members

	/// <summary>
	/// 조정할 텍스쳐 이름
	/// </summary>
	public string textureName = "_MainTex";

	/// <summary>
	/// 텍스쳐 조정 스피드
	/// </summary>
	public Vector2 speed = new Vector2(0.1f, 0.0f);

	/// <summary>
	/// 참조할 머테리얼
	/// </summary>
	private Material mat = null;

	/// <summary>
	/// 텍스쳐 오프셋
	/// </summary>
	private Vector2 offset;

	//
	// members
	//
	//----------------------------------------------------------------------------------------------------
	
	private void Start() {
		// Renderer.material gives this renderer its own material instance, so the scrolling leaves
		// other objects that share the material untouched.
		mat = GetComponent<MeshRenderer>().material;
		offset = mat.GetTextureOffset(textureName);
	}

	private void Update () {
		// The offset is applied before it advances, so the first frame shows the material's
		// starting offset.
		mat.SetTextureOffset(textureName, offset);
		offset += speed * Time.deltaTime;
	}
}
