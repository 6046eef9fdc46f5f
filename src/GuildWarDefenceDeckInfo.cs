/*
 * Shows one player's guild war defence deck: the player's level, name and face, then the five hero
 * slots and the leader skill of the deck picked by a tab toggle. Both entry points store the
 * target ids and lead to the Initializing coroutine. That coroutine reuses the cached player info
 * for the same user, fetches the deck and keeps only the requested index. It then fills the slots
 * through SetPartyInfo and the leader skill display.
 */
using Assets.script.Guild.GuildWar;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildWarDefenceDeckInfo : MonoBehaviour
{
	public GameObject PlayerInfoContainer;
	public GameObject PartyInfoContainer;

	public UILabel labelUserLv;
	public UILabel labelUserName;
	public UITexture texFace;

	public UIToggle firstPartySlot;
	public HeroSlot[] heroSlots;

	public GameObject leaderSkillContainer;
	public UITexture leaderSkilIcon;
	public UILabel leaderSkillName;
	public UILabel leaderSkillDesc;

	public void InitializeForGuildMember(long targetUserId)
	{
		UILoadManager.Instance().Open(gameObject);

		// A guild member's deck is asked for with the player's own guild id.
		storedTargetUserId = targetUserId;
		storedTargetGuildId = UserDataManager.Instance().userinfo.guildId;

		// Setting a toggle that is already on changes nothing, so in that case the first deck is
		// loaded directly.
		if (firstPartySlot.value == false)
			firstPartySlot.value = true;
		else
			OnSelectParty(firstPartySlot);
	}

	public void InitializeForOpponent(long targetUserId, long targetGuildId, int defenceDeckIndex)
	{
		UILoadManager.Instance().Open(gameObject);

		storedTargetGuildId = targetGuildId;

		StartCoroutine(Initializing(targetUserId, targetGuildId, defenceDeckIndex));
	}

	private IEnumerator Initializing(long targetUserId, long targetGuildId, int deckIndexToShow)
	{
		PlayerInfoContainer.SetActive(false);
		PartyInfoContainer.SetActive(false);

		GameObject loading = UtilFunctions.GetLoadingProgress();

		// 유저 정보 얻어옴.
		if (storedPlayerInfo == null || storedPlayerInfo.nfguid != targetUserId)
		{
			FriendInformation playerInfoToShow = null;
			yield return StartCoroutine(UserDataManager.Instance().GetUserInfo(targetUserId, (FriendInformation playerInfo, Dictionary<long, CharacterInformation> c, Party p) =>
			{
				playerInfoToShow = playerInfo;
			}));

			// A failed user lookup closes the loader and leaves both containers hidden.
			if (playerInfoToShow == null)
			{
				loading.SendMessage("SetDestroy");
				MessageBox.ShowOk("ERR_FAILED_TO_GET_USER_INFO", (b) => { ;});
				yield break;
			}

			SetPlayerInfo(playerInfoToShow);
		}

		PlayerInfoContainer.SetActive(true);

		Party partyToShow = null;
		Dictionary<long, CharacterInformation> partyMembers = null;

		// 수비덱 받아옴
		yield return StartCoroutine(UserDataManager.Instance().GetGuildWarDefenceDeck(targetUserId, targetGuildId, (Party party, Dictionary<long, CharacterInformation> chars) =>
		{
			// The fetch gives separate callbacks for deck 0 and deck 1. Each keeps its result only
			// when it matches the requested index, so any other index leaves the deck null and
			// shows the error.
			if (deckIndexToShow == 0)
			{
				partyToShow = party;
				partyMembers = chars;
			}
		},
		(Party party, Dictionary<long, CharacterInformation> chars) =>
		{
			if (deckIndexToShow == 1)
			{
				partyToShow = party;
				partyMembers = chars;
			}
		}));

		loading.SendMessage("SetDestroy");

		if (partyToShow == null || partyMembers == null)
		{
			MessageBox.ShowOk("ERR_FAILED_TO_GET_GUILDWAR_DEFENCE_DECK", (b) => { ;});
			yield break;
		}

		PartyInfoContainer.SetActive(true);

		SetPartyInfo(partyToShow, partyMembers);
	}

	private void SetPlayerInfo(FriendInformation playerInfo)
	{
		labelUserLv.gameObject.SetActive(true);
		labelUserLv.text = string.Format("LV. {0}", playerInfo.level);
		labelUserName.text = playerInfo.name;

		LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
		texFace.mainTexture = loader.GetFace(playerInfo.leaderInfo.FACE);

		storedPlayerInfo = playerInfo;
	}

	private void SetPartyInfo(Party party, Dictionary<long, CharacterInformation> chars)
	{
		// Slot values are character ids that are looked up in chars. A 0 marks an empty slot,
		// which is cleared and disabled.
		long[] members = new long[] { party.slot0, party.slot1, party.slot2, party.slot3, party.slot4 };

		HeroSlot leader = null;

		for (int i = 0; i < members.Length; ++i)
		{
			if (members[i] == 0)
			{
				heroSlots[i].Initialize(null);
				heroSlots[i].SetDisable(true, null);
				continue;
			}

			heroSlots[i].SetDisable(false, null);
			heroSlots[i].Initialize(chars[members[i]]);
			
			// party.leader is a slot index from 0 to 4, not a character id.
			if (party.leader == i)
			{
				heroSlots[i].SetLeader(true);
				leader = heroSlots[i];
			}
			else
			{
				heroSlots[i].SetLeader(false);
			}
		}

		// 리더가 없으면 강제로 리더를 셋.
		if (party.Count == 0)
		{
			// When the party reports no members, slot 0 gets a level 1, one-star placeholder
			// character and becomes leader, so the skill display still has a leader.
			CharacterInformation dummyInfo = new CharacterInformation { vnum = 908500, level = 1, star_rate = 1 };
			heroSlots[0].Initialize(dummyInfo);
			party.leader = 0;
			leader = heroSlots[0];
		}

		leaderSkillContainer.SetActive(false);

		StartUpdateLeaderSkillDisplay(leader);
	}

	private void StartUpdateLeaderSkillDisplay(HeroSlot leader)
	{
		CharacterInformation leaderInfo = leader.GetCharacterInformation();

		GameDataTable.CSkillDesc skillDesc = null;
		if (leaderInfo != null)
			skillDesc = GameDataTable.Instance().GetLeaderSkill(leaderInfo.vnum);

		string leaderSkillNameText = string.Empty;
		string leaderSkillDescText = string.Empty;
		// This is the fallback icon name, kept when the leader has no skill.
		string iconPath = "riddle";

		if (skillDesc == null)
		{
			leaderSkillDescText = Localization.Get("Text_Party_NoLeaderSkill");
		}
		else
		{
			leaderSkillNameText = skillDesc.GetSkillName();
			leaderSkillDescText = skillDesc.GetSkillDesc(leader.GetCharacterInformation().leader_level);
			iconPath = skillDesc.IconPath;
		}

		leaderSkilIcon.mainTexture = null;
		leaderSkillName.text = leaderSkillNameText;
		leaderSkillDesc.text = leaderSkillDescText;

		leaderSkilIcon.mainTexture = AssetBundleManager.Instance().GetIcon("Skill/" + iconPath);

		leaderSkilIcon.mainTexture = AssetBundleManager.Instance().GetIcon("Skill/" + iconPath);

		leaderSkillContainer.SetActive(true);
	}

	public void OnClose()
	{
		UILoadManager.Instance().Close(gameObject);
	}

	public void OnSelectParty(UIToggle toggle)
	{
		if (toggle.value == false) return;

		int selectedIndex = 0;
		// The deck index is the last character of the toggle's name, so a name ending in 1 loads
		// deck 1. A non-digit fails to parse and gives 0.
		int.TryParse(toggle.name.Substring(toggle.name.Length - 1), out selectedIndex);

		StartCoroutine(Initializing(storedTargetUserId, storedTargetGuildId, selectedIndex));
	}

	long storedTargetUserId;
	long storedTargetGuildId;
	FriendInformation storedPlayerInfo;
}
