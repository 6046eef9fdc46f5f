using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/GroundLargeShadowAnimation")]
public class GroundLargeShadowAnimation : MonoBehaviour
{
	EnvironmentScript env;
	Component[] myMeshs1;
	
	// Use this for initialization
	void Start ()
	{
		// Requires an object named "Environment" with an EnvironmentScript when Start runs.
		env = GameObject
			.Find ("Environment")
				.GetComponent<EnvironmentScript> ();
		myMeshs1 = transform.GetComponentsInChildren (typeof (MeshRenderer));
	}
	
	// Update is called once per frame
	void Update ()
	{
		// avoid NPE
		if (myMeshs1 == null)
		{
			return;
		}
		
		foreach (MeshRenderer myMesh in myMeshs1)
		{
			// Light map offset and tiling are copied to every material instance each frame, so the
			// shadow follows changes in env.
			foreach (Material mat in myMesh.materials)
			{
				// light map
				mat.SetTextureOffset ("_LightMap", env.LightMapOffset);
				mat.SetTextureScale ("_LightMap", env.LightMapTiling);
			}
		}	
	}
}
