/*
 * Gives the first SkinnedMeshRenderer under this object its own material copy using FaceShader.
 * OnFace then swaps the _FaceTex texture by index. Until Start has made that copy, or when the
 * renderer or shader is missing, mat is null and SetFaceTexture does nothing.
 */
using UnityEngine;

public class ScenarioMaterial : MonoBehaviour 
{
    public Shader               FaceShader;
    public Texture[]            FaceList;
    public Vector4              FaceRect  = new Vector4(0,0,-1,-1);

    private SkinnedMeshRenderer skinned;
    private Material            mat;
    private string              ID_FaceTex = "_FaceTex";
    
    private void Start () 
    {
        skinned             = GetComponentInChildren<SkinnedMeshRenderer>();
        if( skinned &&  FaceShader )
        {        
            mat             = new Material(skinned.material);
            mat.shader      = FaceShader;
            
            SetFaceTexture(null);

            skinned.material= mat;
        }
	}
	
    public void SetFaceTexture(Texture faceTex)
    {
        if(mat)
        {
            if(skinned)
            {
                // Copying the renderer's current properties first keeps changes made to its
                // material since the last call.
                mat.CopyPropertiesFromMaterial(skinned.material);
            }

            Vector2 offset  = new Vector2(FaceRect.x, FaceRect.y);
            Vector2 scale   = new Vector2(FaceRect.z, FaceRect.w);

            // With no face, the offset is zero and the scale -1 on both axes, matching the
            // FaceRect default. An index outside FaceList in OnFace also lands here.
            if(faceTex == null)
            {
                offset      = Vector2.zero;
                scale       = -Vector2.one;
            }

            mat.SetTexture(     ID_FaceTex, faceTex);       
            mat.SetTextureOffset(ID_FaceTex, offset);
            mat.SetTextureScale( ID_FaceTex, scale);

            if(skinned)
            {
                skinned.material= mat;
            }
        }
    }

    public void OnFace(int idx)
    {
        Texture tex = null;

        if(0 <= idx && idx < FaceList.Length)
        {
            tex     = FaceList[idx];
        }

        SetFaceTexture(tex);
    }
}
