/*
 * Scrolls the UV rects of four UITextures each frame at speed units per second. Left and right
 * move in opposite directions along y, and top and bottom in opposite directions along x.
 */
using UnityEngine;

public class NGUI_Stitche : MonoBehaviour {
	public UITexture stitche_Left;
	public UITexture stitche_Right;
	
	public UITexture stitche_Top;
	public UITexture stitche_Bottom;

	public float speed = 1;
	
	void Start() {
    
	}
    
    void Update() {
    	// Scaling by deltaTime makes the scroll independent of frame rate, and it follows
    	// timeScale.
    	float deltaTime = Time.deltaTime;
    	
    	
    	
    	Rect uvRect;
		
		
		uvRect = stitche_Left.uvRect;
		uvRect.y -= deltaTime * speed;
		stitche_Left.uvRect = uvRect;

		uvRect = stitche_Right.uvRect;
		uvRect.y += deltaTime * speed;
		stitche_Right.uvRect = uvRect;

		uvRect = stitche_Top.uvRect;
		uvRect.x -= deltaTime * speed;
		stitche_Top.uvRect = uvRect;

		uvRect = stitche_Bottom.uvRect;
		uvRect.x += deltaTime * speed;
		stitche_Bottom.uvRect = uvRect;

    }


}
