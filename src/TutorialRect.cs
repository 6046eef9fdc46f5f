/*
 * Every frame, this passes the target sprite's screen rectangle to the UITexture material as
 * "_Rect", then turns the texture off and on again.
 */
using UnityEngine;

public class TutorialRect : MonoBehaviour {
	public UISprite TargetSpr;
	
	protected UITexture myTex;
	
	// Use this for initialization
	void Start () {
		myTex = GetComponent<UITexture>();
	}
	
	// Update is called once per frame
	void Update () {
		if(myTex && TargetSpr && UICamera.mainCamera) {
			Material material = myTex.material;
			if(material) {
				//ターゲットスプライトの座標
				Vector3 posTarget = UICamera.mainCamera.WorldToScreenPoint(TargetSpr.transform.position);
				
				//ターゲットスプライトの高さ・幅を計算
				float w,h;
				// In NGUI, corners 0 and 2 are the bottom-left and top-right corners, so their
				// difference on screen gives the width and height.
				Vector3[] corners = TargetSpr.worldCorners;
				for (int i = 0; i < corners.Length; i++)
				{
					corners[i] = UICamera.mainCamera.WorldToScreenPoint(corners[i]);
				}
				
				w = corners[2].x - corners[0].x;
				h = corners[2].y - corners[0].y;
				
				// A centre of (400, 300) with a width of 100 and a height of 50 gives (350, 275,
				// 100, 50).
				Vector4 parameter = new Vector4(posTarget.x - w*0.5f, posTarget.y - h*0.5f, w, h);
				
				material.SetVector("_Rect", parameter);
				myTex.material = material;
				
				myTex.enabled = false;
				myTex.enabled = true;
			}
		}
	}
}
