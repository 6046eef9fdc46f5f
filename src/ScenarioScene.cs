/*
 * Loads the battle scene named in SubValue01 while keeping scenario state alive. The player
 * object, a fresh enterBattleInfo object holding world, difficulty, act and stage, and every
 * GameObject resource are all marked to survive the load. After the load, it waits until
 * player.loadSceneWait is cleared and then runs the new scene's ScenarioPartyLoader if one exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScenarioScene : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{
		// 전투 로드를 시작하기 때문에 스킵을 허용하지 않는다
		player.bPendingSkip = true;
		
		Object.DontDestroyOnLoad(player.gameObject);

		string levelName = clip.SubValue01;
		{
			GameObject oldBattleInfo = GameObject.Find("enterBattleInfo");
			if (null != oldBattleInfo)
			{
				// Destroy takes effect at the end of the frame, so the old object is deactivated
				// at once, before a new one with the same name is created.
				oldBattleInfo.gameObject.SetActive(false);
				Object.Destroy(oldBattleInfo);
			}
		}
		{
			GameObject enterBattleInfoObj = new GameObject("enterBattleInfo");
			EnterBattleInfo enterInfo = enterBattleInfoObj.AddComponent<EnterBattleInfo>();
			enterInfo.world = player.world;
			enterInfo.difficult = player.difficult;
			enterInfo.Act = player.act;
			enterInfo.Stage = player.stage;

			Battle.Zone = 1;

			Object.DontDestroyOnLoad(enterBattleInfoObj);
			foreach(var r in player.scenarioResources)
			{
				if (r is GameObject)
				{
					Object.DontDestroyOnLoad(r);
				}
			}
		}

		// 로딩창 에 보여줄 정보를 입력
		player.DefferedBGStageName = Localization.Get("Text_Scene_" + clip.SubValue02);

		if (!string.IsNullOrEmpty(clip.SubValue03))
		{
			player.DefferedBGStageSubName = Localization.Get("Text_Scene_" + clip.SubValue03);
		}
		else
		{
			player.DefferedBGStageSubName = string.Empty;
		}

        AsyncOperation asyncOperation = null;
        yield return player.StartCoroutine(AssetBundleManager.Instance().LoadScene(levelName, (AsyncOperation asyncOp) =>
        {
            asyncOperation = asyncOp;
        }));
        asyncOperation.allowSceneActivation = true;

		player.bPendingSkip = false;

		// This coroutine never clears the flag itself; the loop ends only when other code resets
		// it.
		player.loadSceneWait = true;
		while (player.loadSceneWait)
		{
			yield return null;
		}

		// Prepare enviroment Party
		{
			GameObject scenarioPartyLoader = GameObject.Find("ScenarioPartyLoader");
			if (scenarioPartyLoader)
			{
				ScenarioPartyLoader comp = scenarioPartyLoader.GetComponent<ScenarioPartyLoader>();
				if (comp)
				{
					yield return player.StartCoroutine(comp.Initialize());
				}
			}
		}

		yield return null;
	}
	
	public override IEnumerator LoadAsset()
	{
		yield return null;
	}
}
