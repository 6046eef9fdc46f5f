/*
 * Spawns a copy of this sprite on the parent at maximum depth. Each frame it grows the copy from
 * freshSize times the original scale while fading it out, and destroys it once duration has
 * passed.
 */
using UnityEngine;

public class NGUISpriteFresh : MonoBehaviour {

	Vector3 initalScale;

	GameObject freshSprite;
	
	float startTime;
    
    public float duration = 0.5f;
    public float freshSize = 1.5f;
	
	public float accelaration = 0.5f;

	void Start() {
		startTime = Time.time;
		
		initalScale = transform.localScale;
		
		// The copy is a sibling and takes this sprite's atlas, sprite name, world position, local
		// scale and rotation.
		freshSprite = NGUITools.AddWidget<UISprite>(transform.parent.gameObject, int.MaxValue).gameObject;
		UISprite sp = freshSprite.GetComponent<UISprite>();

		sp.atlas = gameObject.GetComponent<UISprite>().atlas;
		sp.spriteName = gameObject.GetComponent<UISprite>().spriteName;
		
		freshSprite.transform.position = this.transform.position;
		freshSprite.transform.localScale = this.transform.localScale;
		freshSprite.transform.rotation = this.transform.rotation;
		
		
	}

	void Update() {
		if(null == freshSprite) return;

		
		// n is the elapsed fraction raised to accelaration. With 0.5, a quarter of the way through
		// gives n 0.5, so the scale is 1.5 times freshSize and alpha is 0.5.
		float n = Mathf.Pow((Time.time - startTime) / duration, accelaration);
		
		float r = (n + 1) * freshSize;
		
		freshSprite.transform.localScale = initalScale * r;
		
		freshSprite.GetComponent<UISprite>().color = new Color( 1.0f, 1.0f, 1.0f, 1.0f - n );
		
		if(Time.time > startTime + duration) Destroy(freshSprite);
		
	}
	
}
