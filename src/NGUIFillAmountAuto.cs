/*
 * Drives a UIBasicSprite's fillAmount from elapsed time each frame, filling over totalTimeLength
 * seconds, wrapping when bLoop is set and inverting when bReverse is set.
 */
using UnityEngine;

public class NGUIFillAmountAuto : MonoBehaviour 
{
	// true면 시작시 full 상태, false면 empty
	public bool bReverse;
	public bool bLoop;
	
	void Start () {
	
	}

	protected float currentDT = 0f;
	public float totalTimeLength = 1f;

	void Reset() {
		currentDT = 0f;
	}

	void Update() 
	{

		UIBasicSprite sprite = GetComponent<UIBasicSprite>();
		
		if( sprite == null ) return;

		if( totalTimeLength < 0f )
			return;

		float fRatio = currentDT / totalTimeLength;
		
		if( bLoop ) {
			// Wraps elapsed time, e.g. 2.5s over a 1s length gives 0.5.
			fRatio = (currentDT%totalTimeLength) / totalTimeLength;
		}

		fRatio = Mathf.Clamp01(fRatio);

		if( bReverse ) {
			fRatio = 1f - fRatio;
		}
		sprite.fillAmount = fRatio;
		
		// Time advances after the write, so the first frame shows 0.
		currentDT += Time.deltaTime;		
	}
}
