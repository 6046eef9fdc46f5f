/*
 * Fills one defence deck panel: the remaining battle flags, five hero slots with the leader
 * marked, and the leader's skill. Initialize only starts InitializeProcess, which fills the hero
 * slots first, then waits on StartUpdateLeaderSkillDisplay with the leader slot it found.
 * heroSlots needs at least five entries and remainPoint at least three.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using SystemEx;

public class GuildWarDefenceDeckSlot : MonoBehaviour
{
	public HeroSlot[]	heroSlots;
	public GameObject	battleButton;

	public GameObject	leaderSkillContainer;
	public UITexture	leaderSkilIcon;
	public UILabel		leaderSkillName;
	public UILabel		leaderSkillDesc;
	public GameObject[]	remainPoint;

	public void Initialize(Party party, Dictionary<long, CharacterInformation> charInfos, int remainPoint)
	{
		StartCoroutine(InitializeProcess(party, charInfos, remainPoint));
	}

	IEnumerator InitializeProcess(Party party, Dictionary<long, CharacterInformation> charInfos, int remainPoint)
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();

		SetRemainPoint(remainPoint);

		// Slot ids in party order; 0 means an empty position. Every non-zero id has to be a key in
		// charInfos, or the dictionary indexer throws.
		long[]	defenceSlots	= new long[] { party.slot0, party.slot1, party.slot2, party.slot3, party.slot4 };

		HeroSlot	leaderSlot	= null;
		for (int i = 0; i < defenceSlots.Length; ++i)
		{
			if (defenceSlots[i] == 0)
			{
				heroSlots[i].Initialize((FriendInformation)null);
				heroSlots[i].SetDisable(true);
			}
			else
			{
				heroSlots[i].SetDisable(false);
				heroSlots[i].Initialize(charInfos[defenceSlots[i]]);
				// party.leader is a position from 0 to 4, compared with the loop index.
				if (party.leader == i)
				{
					heroSlots[i].SetLeader(true);
					leaderSlot	= heroSlots[i];
				}
				else
				{
					heroSlots[i].SetLeader(false);
				}
			}
		}

		// Hidden here and shown again only once StartUpdateLeaderSkillDisplay has filled in the
		// skill.
		leaderSkillContainer.SetActive(false);
		// An empty party shows a placeholder hero in the first slot as leader; party.leader is
		// written on the passed Party object itself.
		if(party.Count == 0)
		{
			CharacterInformation dummyInfo	= new CharacterInformation();
			dummyInfo.vnum	= 908500;
			dummyInfo.level	= 1;
			dummyInfo.star_rate	= 1;
			heroSlots[0].Initialize(dummyInfo);
			party.leader	= 0;
			leaderSlot	= heroSlots[0];
		}

		yield return StartCoroutine(StartUpdateLeaderSkillDisplay(leaderSlot));

		loading.SendMessage("SetDestroy");
	}

	public void SetBattleButton(bool bActive)
	{
		if (battleButton != null)
		{
			battleButton.SetActive(bActive);
		}
	}

	/// <summary>
	/// Lights the first Point of the three markers: Point 2 turns on markers 0 and 1 and hides 2; 0
	/// or less hides all, 3 or more shows all.
	/// </summary>
	void SetRemainPoint(int Point)
	{
		for (int i = 0; i < 3; i++)
		{
			if(Point <= i)
			{
				remainPoint[i].SetActive(false);
			}
			else
			{
				remainPoint[i].SetActive(true);
			}
		}
	}

	IEnumerator StartUpdateLeaderSkillDisplay(HeroSlot leader)
	{
		// With no leader or no leader skill, the panel shows the "no leader skill" text and the
		// "riddle" icon.
		var	CI	= leader != null ? leader.GetCharacterInformation() : null;
		GameDataTable.CSkillDesc skillDesc = null;
		if (CI != null)
		{
			skillDesc = GameDataTable.Instance().GetLeaderSkill(CI.vnum);
		}
		string skillNameStr = string.Empty;
		string skillDescStr = string.Empty;
		string skillDescIconPath = "riddle";

		if (skillDesc == null)
		{
			skillDescStr = Localization.Get("Text_Party_NoLeaderSkill");
		}
		else
		{
			skillNameStr = skillDesc.GetSkillName();
			// The description is built for the leader's leader_level.
			skillDescStr = skillDesc.GetSkillDesc(leader.GetCharacterInformation().leader_level, true);
			skillDescIconPath = skillDesc.IconPath;
		}

		leaderSkilIcon.mainTexture = null;
		leaderSkillName.text = skillNameStr;
		leaderSkillDesc.text = skillDescStr;
		leaderSkilIcon.mainTexture = AssetBundleManager.Instance().GetIcon("Skill/" + skillDescIconPath);
		leaderSkilIcon.mainTexture = AssetBundleManager.Instance().GetIcon("Skill/" + skillDescIconPath);
		leaderSkillContainer.SetActive(true);

		yield return null;
	}
}
