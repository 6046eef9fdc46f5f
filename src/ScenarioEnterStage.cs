/*
 * Starts the battle stage when a scenario ends. Up to four SubValues each describe a scripted hero
 * that fills party slots 0–3 with ids 1–4. If any of them is given, that scripted party enters the
 * stage; otherwise the party saved in player.currentPartyInfo does. Before entering, GameObjects
 * among the scenario resources are destroyed and both resource collections are emptied.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScenarioEnterStage : ScenarioClipBase
{
	/// <summary>
	/// Parses "H&lt;vnum&gt;_…+&lt;star rate&gt;_&lt;level&gt;". For "H101_2+3_10", the card part
	/// becomes "101_2" after every 'H' is turned into a space and trimmed, which gives vnum 101,
	/// star rate 3 and level 10. A missing '+' or '_' part throws.
	/// </summary>
	protected CharacterInformation GetCharacterInfo(string info_str)
	{
		string[] tokens = info_str.Split(new char[] { '+' });
		string card_size_str = tokens[0];
		string combat_rate_str = tokens[1];
		
		// card 사이즈 파싱
		card_size_str = card_size_str.Replace('H', ' ').Trim();
		string[] card_size_tokens = card_size_str.Split(new char[] { '_' });
		
		// combat 정보 파싱
		string[] combat_rate_tokens = combat_rate_str.Split(new char[] { '_' });
		
		int vnum = int.Parse(card_size_tokens[0]);
		int star_rate = int.Parse(combat_rate_tokens[0]);
		int level = int.Parse(combat_rate_tokens[1]);
		
		CharacterInformation charInfo = new CharacterInformation();
		charInfo.vnum = vnum;
		charInfo.level = level;
		charInfo.star_rate = star_rate;
		
		// 스킬 개방여부
		SSkillLevelInfo skillSlot = GameDataTable.Instance().GetSkillSlotInfo(vnum);
		// Each skill kind whose maximum in the slot table is positive starts at level 1. A zero
		// maximum leaves that skill at its default.
		if (0 < skillSlot.active_max_0)
		{
			charInfo.skill_level_0 = 1;
			charInfo.skill_max_level_0 = skillSlot.active_max_0;
		}
		if (0 < skillSlot.active_max_1)
		{
			charInfo.skill_level_1 = 1;
			charInfo.skill_max_level_1 = skillSlot.active_max_1;
		}
		if (0 < skillSlot.passive_max)
		{
			charInfo.passive_level = 1;
			charInfo.passive_max_level = skillSlot.passive_max;
		}
		if (0 < skillSlot.leader_max)
		{
			charInfo.leader_level = 1;
			charInfo.leader_max_level = skillSlot.leader_max;
		}
		
		return charInfo;
	}

	public override IEnumerator ScenarioProcess()
	{
		Party party = new Party();
		Dictionary<long, CharacterInformation> infos = new Dictionary<long, CharacterInformation>();
		if (!string.IsNullOrEmpty(clip.SubValue01))
		{
			CharacterInformation info = GetCharacterInfo(clip.SubValue01);
			info.id = 1;
			infos.Add(1, info);

			// Slot ids match the dictionary keys, which links each party slot to its character
			// info.
			party.slot0 = 1;
		}
		if (!string.IsNullOrEmpty(clip.SubValue02))
		{
			CharacterInformation info = GetCharacterInfo(clip.SubValue02);
			info.id = 2;
			infos.Add(2, info);

			party.slot1 = 2;
		}
		if (!string.IsNullOrEmpty(clip.SubValue03))
		{
			CharacterInformation info = GetCharacterInfo(clip.SubValue03);
			info.id = 3;
			infos.Add(3, info);

			party.slot2 = 3;
		}
		if (!string.IsNullOrEmpty(clip.SubValue04))
		{
			CharacterInformation info = GetCharacterInfo(clip.SubValue04);
			info.id = 4;
			infos.Add(4, info);

			party.slot3 = 4;
		}
		{
			foreach(Object obj in player.scenarioResources)
			{
				if (obj is GameObject)
				{
					// Only GameObjects are destroyed here; textures and audio clips are just
					// dropped from the lists below.
					Object.Destroy(obj);
				}
			}
		}
		player.resources.Clear();
		player.scenarioResources.Clear();
		
		player.isPlaying = false;

		// The leader is the first party index, from 0 to 3, whose entry isn't -1.
		if (0 < party.Count)
		{
			if (-1 != party[0])
			{
				party.leader = 0;
			}
			else if (-1 != party[1])
			{
				party.leader = 1;
			}
			else if (-1 != party[2])
			{
				party.leader = 2;
			}
			else if (-1 != party[3])
			{
				party.leader = 3;
			}
			// The HUD flag is set true for the scripted party and false in the branch below for
			// the saved party.
			UIBattleHUD.bScenarioGame = true;
			EnterStageScript enterStageScript = player.enterBattleObject.GetComponent<EnterStageScript>();
			enterStageScript.Initialize(player.world, player.act, player.stage, player.difficult, party, infos, null, false, 0, null, false, true);  // 자동전투여부.
		}
		else
		{
			UIBattleHUD.bScenarioGame = false;
			EnterStageScript enterStageScript = player.enterBattleObject.GetComponent<EnterStageScript>();
			enterStageScript.Initialize(player.world, player.act, player.stage, player.difficult, player.currentPartyInfo.enterParty, player.currentPartyInfo.charInfos, player.currentPartyInfo.friend, player.currentPartyInfo.bFriendLeader, player.currentPartyInfo.friendSlot, player.currentPartyInfo.scenarioHeroes, false, true); // 자동전투여부.
		}

		yield return null;
	}
	
	public override IEnumerator LoadAsset()
	{
		yield return null;
	}
}
