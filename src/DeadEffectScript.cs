/*
 * On OnDead, swaps the material of every skinned and plain mesh renderer gathered under this
 * object for deadMaterial while keeping each renderer's own _MainTex. Update then raises the
 * material's _Value from 0 toward 1 over about two seconds. Start must run before OnDead, because
 * OnDead iterates the arrays that Start fills.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/DeadEffectScript")]
public class DeadEffectScript : MonoBehaviour
{
	// -------------------------------------------------------------
	// Private fields	
	// -------------------------------------------------------------

	// private field
	private Component[] myMeshs0;
	private Component[] myMeshs1;

	// -------------------------------------------------------------
	// Public fields	
	// -------------------------------------------------------------

	// public field
	public Material deadMaterial;
	private float deadTime;

	// -------------------------------------------------------------
	// Public Method declaration
	// -------------------------------------------------------------

	// On Dead
	public void OnDead()
	{
		// At 0.5 per second in Update, a start value of 1 gives a two-second ramp.
		deadTime = 1.0f;
		foreach(SkinnedMeshRenderer mesh in myMeshs0)
		{
			// The texture is read before the swap because assigning deadMaterial replaces it along
			// with the material.
			Texture tex = mesh.material.GetTexture("_MainTex");
			mesh.material = deadMaterial;
			mesh.material.SetTexture("_MainTex", tex);
		}
		
		foreach(MeshRenderer mesh in myMeshs1)
		{
			Texture tex = mesh.material.GetTexture("_MainTex");
			mesh.material = deadMaterial;
			mesh.material.SetTexture("_MainTex", tex);
		}
	
	}
	
	// -------------------------------------------------------------
	// Protected Method declaration
	// -------------------------------------------------------------
	
	// Use this for initialization
	void Start ()
	{
		// Only renderers present and active at Start are collected, and this object's own renderer
		// is included.
		myMeshs0 = this.transform.GetComponentsInChildren(typeof(SkinnedMeshRenderer));
		myMeshs1 = this.transform.GetComponentsInChildren(typeof(MeshRenderer));
    }
	
	// Update is called once per frame
	void Update ()
	{
		if(deadTime > 0)
		{
			// At 0.02 s per frame, deadTime drops by 0.01 and _Value rises by 0.01, and the last
			// frame can overshoot past 1.
			deadTime -= Time.deltaTime * 0.5f;
			foreach(SkinnedMeshRenderer mesh in myMeshs0)
			{
				mesh.material.SetFloat("_Value", 1.0f-deadTime);
			}
			
			foreach(MeshRenderer mesh in myMeshs1)
			{
				mesh.material.SetFloat("_Value", 1.0f-deadTime);
			}
		}
	}
}
