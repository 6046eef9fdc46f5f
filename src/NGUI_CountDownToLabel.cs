/*
 * Shows a countdown on labelTarget from start minus end. Every refreshSpeed seconds of game time
 * it subtracts refreshSpeed, and it stops updating once the remainder reaches zero.
 */
using UnityEngine;

public class NGUI_CountDownToLabel : MonoBehaviour {

	public GameObject targetObject;
	public UILabel labelTarget;
	public float start;
	public float end;
	public float refreshSpeed;
	public bool isRound;
    public bool isAutoReactive;

	float startTime;
	float remainedTime;

	void OnEnable() {
        startTime = Time.time;
		remainedTime = start - end;

        // For example, start 10 and end 0 show 10 here, and after the first step with refreshSpeed
        // 1 the label shows 9.
        labelTarget.text = (isRound ? Mathf.Round(remainedTime) : remainedTime).ToString();
    }



	void Update () {
		if(remainedTime <= 0) return;
		float curTime = Time.time;
		float ip = curTime - startTime;
		if(ip >= refreshSpeed) {
			startTime = Time.time;
			
			remainedTime -= refreshSpeed;
			// A remainder at or below zero is never written, so the label keeps the last positive
			// value.
			if (remainedTime <= 0)
			{
				return;
			}

			float showTime = isRound ? Mathf.Round(remainedTime) : remainedTime;
			if (isAutoReactive)
			{
				// Toggling the object off and on re-runs the enable callbacks of its components on
				// every step.
				targetObject.SetActive(false);
				targetObject.SetActive(true);
			}
			labelTarget.text = showTime.ToString();
		}
	}
}
