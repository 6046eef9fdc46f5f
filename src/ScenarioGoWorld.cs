using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScenarioGoWorld : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{
		// 스킵 허용하지 않도록 한다
		player.bPendingSkip = true;
		
		// Textures and audio clips are assets and are kept; everything else in resources is an
		// instance and is destroyed.
		foreach(KeyValuePair<string, Object> obj in player.resources)
		{
			bool staticResource = null != obj.Value as Texture;
			if (!staticResource)
			{
				staticResource = null != obj.Value as AudioClip;
			}
			if (!staticResource)
			{
				Object.Destroy (obj.Value);
			}
		}
		player.resources.Clear();

		player.isPlaying = false;

		EnterStageScript enterStageScript = player.enterBattleObject.GetComponent<EnterStageScript>();

		// Stage 0 is a story for a whole act, so the battle for stage 1 starts right after it.
		if (player.stage == 0)
		{
			// 막 전체에 대한 스토리 ( ex., 1Stage3막 )
            // 스토리 출력 이후 전투스테이지 바로 시작
            player.EndProcess();
            enterStageScript.DoScenario(player.world, player.act, 1, player.difficult, CScenarioClipData.SCENE_TYPE.PRE, player.currentPartyInfo);
            yield break;
		}
		else
		{
			if (player.act == 0 && player.scene_type == CScenarioClipData.SCENE_TYPE.PRE)
			{
				// 월드 튜토리얼 후, 드라고니아 지역으로 가기 전 실행되야하는 스토리
				if (player.stage == 3)
				{
					// 마을로 이동
					player.EndProcess();
					// Stage 3 of act 0 goes on to stage 4 on easy difficulty, whatever difficulty
					// is set.
					enterStageScript.DoScenario(player.world, 0, 4, DUNGEON_DIFFICULTY.EASY, CScenarioClipData.SCENE_TYPE.PRE, player.currentPartyInfo);
				}
				else if (player.stage == 4)
				{
					// 세계지도로 이동
					enterStageScript.ToWorld(false);
				}
				// Any other stage in act 0 PRE exits without opening a result panel.
				yield break;
			}
			else
			{
				// 모든 스토리가 완료 되었으니, 결과창을 보여준다. Stage 1 ~ 4
				player.OpenResultPanel();
			}
		}

		yield return null;
	}
	
	public override IEnumerator LoadAsset()
	{
		yield return null;
	}
}
