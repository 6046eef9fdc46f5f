/*
 * Shows a loading overlay that fades in one second after it is enabled, and keeps a static count
 * of active overlays. The count is decremented once per enable, whether the overlay is disabled or
 * destroyed. SetDestroy fades the panel out before destroying the object.
 */
using UnityEngine;
using System.Collections;

public class LoadingProgressScript : MonoBehaviour {
	
	/// <summary>
	/// Rises by one on each enable and falls by one at most once per enable.
	/// </summary>
	public static int LoadingCount = 0;
	
	void OnEnable()
	{
		panel = GetComponent<UIPanel>();
		if(panel){
			panel.alpha = 0.004f;
		}
		LoadingCount ++;
		bAlreadyDecCount = false;
		enableTime = RealTime.time;
	}
	
	void LateUpdate () {
		if(!bAlreadyDecCount)
		{	// OnDisable 이후 LateUpdate 가 호출 되기 때문에
			// Fade-in starts one second after enabling and takes half a second; at 1.25 s, t =
			// (1.25 - 1) * 2 = 0.5.
			float t = Mathf.Clamp01((RealTime.time - (enableTime + 1f)) * 2);
			panel.alpha = Mathf.Max(0.004f, t);
		}
	}
	
	void OnDisable(){
		DecCount();
	}
	
	/// <summary>
	/// DecCount runs first, so LateUpdate stops raising alpha and cannot undo the fade-out below.
	/// </summary>
	void SetDestroy()
	{
		DecCount();
		
		StopAllCoroutines();
		StartCoroutine(DoDestroy());
	}
	
	IEnumerator DoDestroy()
	{
		if(panel)
		{
			if(this.collider){
				this.collider.enabled = false;
			}
			float time = 0f;
			float baseAlpha = panel.alpha;
			while (time < 1f)
			{
				panel.alpha = Mathf.Max(0.1f, Mathf.Clamp01(baseAlpha - time));
				// Doubling deltaTime makes the loop last about half a second; with baseAlpha 1,
				// alpha is 0.5 halfway through, and it never drops below 0.1.
				time += RealTime.deltaTime * 2f;
				
				yield return null;
			}
		}

		Destroy(gameObject);
	}

	void DecCount(){
		if(bAlreadyDecCount == false)
		{
			LoadingCount -- ;
			bAlreadyDecCount = true;
		}
	}
	
	private UIPanel panel;
	private float enableTime ;
	private bool bAlreadyDecCount = false;
}
