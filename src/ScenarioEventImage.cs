/*
 * Shows an event texture with tweened transitions. The tweens are first rewound until every tween
 * factor is zero, then played forward and held for clip.Time or a touch through
 * WaitTimeAndTouchCheck. They are then reversed until all are back at zero, and the window is
 * hidden.
 */
using UnityEngine;
using System.Collections;

public class ScenarioEventImage : ScenarioClipBase
{
	protected Texture eventImage = null;
	
	public override IEnumerator ScenarioProcess()
	{
		player.EventImageWindow.SetActive(true);
		player.EventTexture.mainTexture = eventImage;
		
		UITweener[] tweens = player.EventImageWindow.GetComponentsInChildren<UITweener>();
		bool bCompleteReverse = false;
		// This check repeats every frame because PlayReverse only starts the rewind; the loop ends
		// once every factor has reached zero.
		while(false == bCompleteReverse)
		{
			bCompleteReverse = true;
			foreach(UITweener t in tweens)
			{
				if ( t.tweenFactor > 0.0f )
				{
					t.PlayReverse();
					bCompleteReverse = false;
				}
			}
			yield return null;
		}
		foreach(UITweener t in tweens)
		{
			t.PlayForward();
		}
		
		yield return player.StartCoroutine(WaitTimeAndTouchCheck(clip.Time));
		
		foreach(UITweener t in tweens)
		{
			t.PlayReverse();
		}
		
		bCompleteReverse = false;
		while(false == bCompleteReverse)
		{
			bCompleteReverse = true;
			foreach(UITweener t in tweens)
			{
				if ( t.tweenFactor > 0.0f )
				{
					t.PlayReverse();
					bCompleteReverse = false;
				}
			}
			yield return null;
		}

		player.EventImageWindow.SetActive(false);
		yield return null;
	}
	
	public override IEnumerator LoadAsset()
	{
		Object obj = null;
		// The cache key uses the texture name in SubValue01, so clips naming the same image share
		// one texture. A failed load caches nothing.
		player.resources.TryGetValue ("EVENTIMAGE_" + clip.SubValue01, out obj);
		if (null == obj)
		{
			yield return player.StartCoroutine(AssetBundleManager.Instance().LoadScenarioTexture(clip.SubValue01, (Texture r) => {
				obj = r;
			}));
			
			eventImage = obj as Texture;
			if (eventImage) {
				player.resources.Add("EVENTIMAGE_" + clip.SubValue01, obj);
				player.scenarioResources.Add(obj);
			}
		}
		else
		{
			eventImage = obj as Texture;
		}

		yield return null;
	}
}
