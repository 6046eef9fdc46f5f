/*
 * Plays or stops background music for a scenario clip, using an AudioClip that LoadAsset fetches
 * once and caches in the player's resource table under "BGM_" plus the clip identity.
 */
using UnityEngine;
using System.Collections;

public class ScenarioBGMOn : ScenarioClipBase
{
	protected AudioClip bgm = null;

	public override IEnumerator ScenarioProcess()
	{
		if (bgm)
		{
			if (clip.MainValue == CScenarioClipData.SCENE_FUNC.BGMOn)
			{
				// Looping is on only when SubValue02 reads "loop" in any letter case.
				SoundManager.Instance().PlayBGM(bgm, 1.0f, "loop" == clip.SubValue02.ToLower(), true);
			}
			else if (clip.MainValue == CScenarioClipData.SCENE_FUNC.BGMOff)
			{
				// Music stops only when the track now playing is this clip's track, so an off clip
				// never cuts music that another clip started.
				if (SoundManager.Instance().audio && SoundManager.Instance().audio.clip == bgm)
				{
					SoundManager.Instance().StopBGM();
				}
			}
		}

		yield return null;
	}
	
	public override IEnumerator LoadAsset()
	{
		Object obj = null;
		player.resources.TryGetValue ("BGM_" + clip.Identity, out obj);
		bgm = obj as AudioClip;
					
		if (null == bgm)
		{
			yield return player.StartCoroutine(AssetBundleManager.Instance().LoadScenarioSound(clip.SubValue01, (AudioClip loadedBGM) => {
				if(null == loadedBGM)
				{
					UnityEngine.Debug.LogError("[ScenarioGBMOn.LoadAsset]BGM is not loaded : " + clip.SubValue01 + " (" + clip.Identity + ")");
				}
				else
				{
					bgm = loadedBGM;
					player.resources.Add("BGM_" + clip.Identity, bgm);
					player.scenarioResources.Add(bgm);
				}
			}));
		}
			
		yield return null;
	}
}
