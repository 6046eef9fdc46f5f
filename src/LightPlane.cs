/*
 * Draws the shadow object's mesh every frame as a flat plane just above height 0, directly under
 * this object plus an offset. It fades and optionally grows with this object's height. Start makes
 * a private copy of the shadow material, so color changes do not reach the shared one, and
 * DrawShadow needs the material, mesh and property id that Start sets.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/Light Plane")]
public class LightPlane : MonoBehaviour
{
    public float intensity = 0.7f;
	public float sizeX = 1.0f;
	public float sizeY = 1.0f;
    public GameObject shadow;
	public bool autoBrightness = true;
	public float autoBrightnessLength = 4.0f;

	public bool autoScale = false;

	public Vector3 offset = new Vector3();

	public Color color = Color.white;
	private Material shadowMaterial;

	private int intensityID;
	private Mesh mesh;

    private void DrawShadow()
    {
        Vector3 newPos = new Vector3(transform.position.x, 0.01f, transform.position.z) + offset;
		float scale = 1.0f;

		if(autoBrightness)
		{
			// With length 4 at height 1, alpha is 0.75, squared to 0.5625, then times 0.7 gives
			// about 0.39. At height 4 or above the result is 0, and below 0 it clamps to 1.
			float alpha = (autoBrightnessLength - transform.position.y) / autoBrightnessLength;
			alpha = Mathf.Pow(Mathf.Clamp(alpha, 0, 1), 2.0f) * intensity;
			shadowMaterial.SetColor(intensityID, color * alpha);
		}

		if(autoScale)
		{
			// At height 2 the plane is drawn twice its size.
			scale = transform.position.y / 2.0f + 1.0f;
		}

		Matrix4x4 matrix = new Matrix4x4();
		// The 90-degree turn about x lays the mesh flat on the ground.
		matrix.SetTRS(newPos, Quaternion.Euler(new Vector3(90.0f, 0.0f, 0.0f)), new Vector3(sizeX * scale, sizeY * scale, 1.0f));
		Graphics.DrawMesh(mesh, matrix, shadowMaterial, 0);
    }

	// Use this for initialization
	void Start ()
    {
        DestroyShadowMaterial();

		shadowMaterial = new Material(shadow.GetComponent<MeshRenderer>().renderer.sharedMaterial);
		mesh = shadow.GetComponent<MeshFilter>().sharedMesh;
		intensityID = Shader.PropertyToID("_Color");
	}

    private void Update()
    {
		DrawShadow();
    }

    private void DestroyShadowMaterial()
    {

    }

    void OnDestroy()
    {
        DestroyShadowMaterial();
    }

}
