/*
 * Shows a localized stage caption. It fades in over FadeTime, holds for TimeLength and fades out
 * over FadeTime, then deactivates its own GameObject. Play stops any running sequence first, so a
 * new call restarts from the fade-in. The UIWidget must be on the same GameObject, and the label
 * must be assigned.
 */
using UnityEngine;
using System.Collections;

public class ScenarioStageCaption : MonoBehaviour
{
	public UILabel label;

	public float FadeTime = 0.5f;
	public float TimeLength = 1.0f;

	public void Play(string local_str)
	{
		StopAllCoroutines ();
		StartCoroutine (PlayProcess(local_str));
	}

	IEnumerator PlayProcess(string local_str)
	{
		label.text = Localization.Get ("Text_Scenario_" + local_str);
		UIWidget widget = GetComponent<UIWidget> ();

        float fadeLength = FadeTime;
        while(fadeLength > 0.0f){
        	yield return null;

			fadeLength -= Time.deltaTime;
			// Factor is the share of fade time still left, so the fade-in alpha rises by that
			// share. With FadeTime 0.5 and frames of 0.1 seconds, alpha goes 0.2, 0.4, 0.6, 0.8,
			// 1. With FadeTime 0, the loop is skipped.
			float factor = Mathf.Max(0.0f, fadeLength) / FadeTime;
			widget.alpha = 1.0f - factor;

		}

		// Alpha is forced to exactly 1, so the hold starts fully visible whatever the last frame's
		// value was.
		widget.alpha = 1.0f;

		float wait_t = TimeLength;
		while (wait_t > 0.0f) 
		{
			yield return null;
			wait_t -= Time.deltaTime;
		}

		fadeLength = FadeTime;
        while(fadeLength > 0.0f){
        	yield return null;

			fadeLength -= Time.deltaTime;
			float factor = Mathf.Max(0.0f, fadeLength) / FadeTime;
			widget.alpha = factor;

		}
		widget.alpha = 0.0f;

		// Deactivating the GameObject also ends this coroutine. ScenarioStageCaptionClip activates
		// it again before the next Play.
		gameObject.SetActive (false);

		yield return null;
	}

}
