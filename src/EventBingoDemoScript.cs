/*
 * Runs an idle demo that shows each TargetTweens object in turn, restarts every UITweener under it
 * and waits for all of them to report finished. It then hides the object and holds until
 * DelayStepTime of real time has passed since it was shown. Update starts the demo after five
 * seconds of idling, and any mouse press stops it, disabling the tweens and hiding every target.
 */
using UnityEngine;
using System.Collections;

public class EventBingoDemoScript : MonoBehaviour
{
	public float DelayStepTime = 2.0f;
	public GameObject[] TargetTweens;
	private bool isPlaying;
	/// <summary>
	/// Number of tweens started by PlayTweens whose finish callback has not yet fired; the
	/// coroutine moves to the next target when it drops to zero.
	/// </summary>
	private int playTweenCount;
	private float demoRepeatTime;
	public bool IsPlaying
	{
		get { return isPlaying; }
	}
	public void Initialize()
	{
		for(int i = 0; i < TargetTweens.Length; i++)
		{
			TargetTweens[i].SetActive(false);
		}
	}
	private void Update()
	{
		if(Input.GetMouseButton(0))
		{
			StopDemo();
        }
		
		if(!IsPlaying)
		{
			demoRepeatTime += Time.deltaTime;
			// The timer only accumulates while idle, and StopDemo resets it, so a replay starts
			// five seconds after the last stop.
			if(demoRepeatTime > 5.0f)
			{
				demoRepeatTime = 0.0f;
				PlayDemo();
			}
		}
	}
	private void OnMouseDown()
	{
		StopDemo();
	}
	private IEnumerator Playing_co()
	{
		for(int i = 0; i < TargetTweens.Length; i++)
		{
			GameObject targetTween = TargetTweens[i];
			if(targetTween == null)
            {
                continue;
			}
			
			// Real time is unaffected by Time.timeScale. The delay is counted from when the object
			// was shown, so tweens that outlast DelayStepTime add no further wait.
			float time = Time.realtimeSinceStartup;
			targetTween.SetActive(true);
			playTweenCount = 0;
			UITweener[] tweens = PlayTweens(targetTween);
			// A target with no tweens skips the wait entirely and is hidden on the same frame it
			// was shown.
			while(tweens != null && tweens.Length > 0)
			{
				if(playTweenCount == 0)
				{
					break;
				}
				
				yield return null;
			}

			targetTween.SetActive(false);
			while(Time.realtimeSinceStartup - time < DelayStepTime)
			{
				yield return null;
			}
		}

		// Reaching the end of the list goes through StopDemo, which clears isPlaying so Update can
		// count toward the next replay.
		StopDemo();
	}
	public void PlayDemo()
	{
		if(!isPlaying)
		{
			isPlaying = true;
			// The coroutine is started by name because the string form of StopCoroutine only stops
			// coroutines that were started by name.
			StopCoroutine("Playing_co");
			StartCoroutine("Playing_co");
		}
	}
	public void StopDemo()
	{
		if(isPlaying)
		{
			isPlaying = false;
			demoRepeatTime = 0.0f;
			StopCoroutine("Playing_co");
			SuspendTweens();
		}
	}
	private UITweener[] PlayTweens(GameObject tweenParent)
	{
		if(tweenParent == null)
        {
            return null;
        }

		UITweener[] tweens = tweenParent.GetComponentsInChildren<UITweener>();
		for(int i = 0; i < tweens.Length; i++)
		{
			UITweener tween = tweens[i];
			if(tweens[i])
			{
				tweens[i].enabled = true;
				playTweenCount++;
				// Each callback decrements the shared counter once and then clears the tween's
				// onFinished list, so a later PlayTweens call does not stack old callbacks.
				tween.SetOnFinished(() => 
                {
                    playTweenCount--;
                    tween.onFinished.Clear();
                });
				tween.ResetToBeginning();
				tween.PlayForward();
			}
		}
		return tweens;
	}
	private void SuspendTweens()
	{
		for(int i = 0; i < TargetTweens.Length; i++)
		{
			GameObject TargetTweenRoundCard = TargetTweens[i];
			if(TargetTweenRoundCard == null)
            {
                continue;
			}
			
			UITweener[] tweens = TargetTweenRoundCard.GetComponentsInChildren<UITweener>();
			foreach(UITweener tween in tweens)
            {
                tween.enabled = false;
			}

			TargetTweenRoundCard.SetActive(false);
		}
	}
}
