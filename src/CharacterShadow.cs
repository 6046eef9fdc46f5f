// File : CharacterShadow.cs
// Description : 캐릭터 그림자 컨트롤러

using UnityEngine;

//! @class CharacterShadow
/*! 캐릭터 그림자 컨트롤러 */
[AddComponentMenu("ZalneVan/Effect/CharacterShadow")]
public class CharacterShadow : MonoBehaviour
{
    //! 그림자로 사용할 오브젝트
    [SerializeField]
    public GameObject shadow;
    [SerializeField]
    public float intensity 	= 1.0f;	// 그림자 진하기
    [SerializeField]
	public float	sizeX 	= 1.0f; // 그림자 크기
    [SerializeField]
	public float	sizeY 	= 1.0f;
    [SerializeField]
	public bool		autoBrightness = true; // 캐릭터 높이에 따라 그림자를 옅게 할건지
    [SerializeField]
	public float	autoBrightnessLength = 4; // 캐릭터 높이에 따라 그림자를 옅게 하는 임계값
	public Vector3 	offset; // 그림자 위치 보정값;

    Material shadowMaterial;
    int     intensityID;
    Mesh    mesh;

    // 그림자 그리기
    void DrawShadow()
    {
	    // bottom out of picture with perspective camera
		if (-0.1f <= transform.position.y)
		{
			// Placed just above y=0 so the quad sits on the ground plane without z-fighting it,
			// with offset added after.
			Vector3 shadowposition = new Vector3(transform.position.x, 0.01f, transform.position.z) + offset;
			Matrix4x4 trsMat = Matrix4x4.identity;
			// Rotating 90 degrees about X lays the quad flat on the ground.
			trsMat.SetTRS(shadowposition, Quaternion.Euler(new Vector3(90, 0, 0)), new Vector3(sizeX, sizeY, 1));

		    if ( autoBrightness ) 
            {
			    // The shadow fades as the character rises: with length 4 at height 2, t=0.5,
			    // squared to 0.25, times intensity.
			    float t = ( autoBrightnessLength - transform.position.y)/autoBrightnessLength;
			    t = Mathf.Pow( Mathf.Clamp( t, 0.0f, 1.0f ), 2) * intensity;
			    shadowMaterial.SetFloat(intensityID, Mathf.Clamp( t, 0, 1 ));
		    }
			// Drawn through Graphics.DrawMesh each frame, so the shadow needs no GameObject of its
			// own.
			Graphics.DrawMesh( mesh, trsMat, shadowMaterial, 0);
		}
    }

    void Start()
    {
        DestroyShadowMaterial();

        // Copies the shared material so setting intensity here does not change other shadows using
        // the same asset.
        shadowMaterial  = new Material(shadow.GetComponent<MeshRenderer>().renderer.sharedMaterial);
        mesh            = shadow.GetComponent<MeshFilter>().sharedMesh;

        intensityID     = Shader.PropertyToID("_Intensity");
    }

    /******* CALLBACK ********************************/

    // Update is called once per frame
    void Update()
    {
        DrawShadow();
    }

    void DestroyShadowMaterial()
    {
        if (shadowMaterial != null)
        {
            Destroy(shadowMaterial);
            shadowMaterial = null;
        }
    }

    void OnDestroy()
    {
        DestroyShadowMaterial();
    }
}
