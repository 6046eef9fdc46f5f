/*
 * On each enable, copies texture, UV rect, type and flip from target onto this object's UITexture,
 * plus colour, material and shader when their flags are set. It does nothing when target or the
 * local UITexture is missing.
 */
using UnityEngine;

public class NGUI_CloneTexture : MonoBehaviour {
    
    public UITexture target = null;
    public bool withMaterial = true;
    public bool withShader = true;
    public bool withColor = true;
    
	/// <summary>
	/// Runs on every enable, so the copy refreshes whenever the object is reactivated but not per
	/// frame.
	/// </summary>
	void OnEnable() {
        if (target == null)
        {
            return;
        }
        UITexture ut = gameObject.GetComponent<UITexture>();

        if (ut == null)
        {
            return;
        }

        ut.mainTexture = target.mainTexture;
        ut.uvRect = target.uvRect;
        ut.type = target.type;
        ut.flip = target.flip;
        if (withColor)
            ut.color = target.color;

        if(withMaterial)
            ut.material = target.material;

        if(withShader)
            ut.shader = target.shader;
        
    }
}
