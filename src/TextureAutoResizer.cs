/*
 * On start, places the object at basePos times the screen's width-to-height ratio, with z at zero;
 * at 1280x720, (100, 50) becomes about (178, 89).
 */
using UnityEngine;

public class TextureAutoResizer : MonoBehaviour {
	
	public Vector2 minimumAspect = new Vector2(800.0f, 480.0f);
    public Vector2 basePos = Vector2.zero;

	
	// Use this for initialization
	void Start () {
        float pRate = Screen.width / (float)Screen.height;
        float xPos = basePos.x * pRate;
        float yPos = basePos.y * pRate;
        gameObject.transform.localPosition = new Vector3(xPos,yPos);
	}
}
