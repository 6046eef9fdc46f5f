/*
 * Pushes cropStart and cropEnd into a renderer's material as _CropStart and _CropEnd every frame.
 */
using UnityEngine;

public class Effect_CropMaterial : MonoBehaviour
{
	public float cropStart;

	public float cropEnd = 1.0f;

	private Material material;

	private int cropStartID;

	private int cropEndID;

	// Use this for initialization
	void Start ()
	{
		cropStartID = Shader.PropertyToID("_CropStart");
		cropEndID = Shader.PropertyToID("_CropEnd");

		MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();

		// Without a MeshRenderer, material stays null and Update does nothing.
		if ( null == mr )
		{
			return;
		}
		
		if (Application.isPlaying)
		{
			// In play mode this renderer gets its own material copy; otherwise the shared material
			// asset is edited.
			material = mr.material;
		}
		else
		{
			material = mr.sharedMaterial;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (material)
		{
			if( Application.isPlaying )
			{
				material.SetFloat(cropStartID, cropStart);
				material.SetFloat(cropEndID, cropEnd);
			}
			else
			{
				material.SetFloat("_CropStart", cropStart);
				material.SetFloat("_CropEnd", cropEnd);
			}
		}
	}
}
