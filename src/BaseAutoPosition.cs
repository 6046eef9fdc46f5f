/*
 * Places the object once, at Start, from its stored base coordinates, adjusted for the running
 * screen against a reference resolution. With bResize set, both offsets shift by the gap between
 * the reference and screen aspect ratios. Otherwise each axis is scaled by the screen-to-reference
 * size ratio for that axis.
 */
using UnityEngine;

public class BaseAutoPosition : MonoBehaviour {

    public float oriPosX = 0;
    public float oriPosY = 0;
    public Vector2 baseAspect = new Vector2(1280, 720);
    public bool bResize = true;
	
    void Start () 
    {
        if (bResize == true)
        {
            // 변화량.
            float baseRatio = baseAspect.x / baseAspect.y;
            float screenRatio = (float)Screen.width / (float)Screen.height;
            // The factor is positive on screens narrower than the reference and negative on wider
            // ones. With 1280x720 on a 4:3 screen it is about 1.778 - 1.333 = 0.444, so x 100
            // becomes about 144.4. On a 21:9 screen the factor is negative and pulls the point
            // toward the origin.
            float ratioFactor = baseRatio - screenRatio;

            float aspectPosX = oriPosX * (ratioFactor * 1);
            float aspectPosY = oriPosY * (ratioFactor * 1);

            //마지막 위치
            gameObject.transform.localPosition = new Vector3(oriPosX + aspectPosX, oriPosY + aspectPosY);
        }
        else
        { 
            // 픽셀 단위.
            float baseRatio = (Screen.width / baseAspect.x);
            float ratioFacortY = (Screen.height / baseAspect.y);

            // Offsets scale per axis with the resolution. With a width of 1920, x 100 adds 50,
            // giving 150.
            float aspectPosX = oriPosX * (baseRatio - 1);
            float aspectPosY = oriPosY * (ratioFacortY - 1);

            aspectPosX = oriPosX + aspectPosX;
            aspectPosY = oriPosY + aspectPosY;

            // Only x and y are set, so local z is reset to 0 in both branches.
            gameObject.transform.localPosition = new Vector3(aspectPosX, aspectPosY);
        }
	}
}
