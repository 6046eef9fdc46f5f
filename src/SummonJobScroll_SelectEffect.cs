/*
 * Shows or hides one selection highlight, restarting its cached tween from the beginning whenever
 * Play shows it.
 */
using UnityEngine;

public class SummonJobScroll_SelectEffect : MonoBehaviour {
	protected UITweener Tween;

	public void Initialize() {
		Tween = this.GetComponent<UITweener>();
		gameObject.SetActive(false);
	}

	public void Play() {
		gameObject.SetActive(true);
		if (Tween)
		{
			Tween.ResetToBeginning();
			Tween.PlayForward();
		}
	}

	public void Stop() {
		gameObject.SetActive(false);
	}
}
