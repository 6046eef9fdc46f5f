/*
 * Shows an opposing guild member's two defence decks in a popup and starts an attack on one of
 * them. Initialize and OnRefresh both run ProcessInitialize, which loads the decks through
 * UserDataManager and stores targetSlot and myGuildWarMemberInfo only after a successful load;
 * OnBattle, EnterBattle and ShowOpponentDefenceDeckInfo all read those fields. An attack passes
 * through EnterBattle's checks on flags, ongoing defence and the daily attack count, then the
 * party picker. The picked party goes through EnterDelegate to BattleProcess, which fetches the
 * chosen deck again and hands both parties to an EnterStageScript.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using SystemEx;
using Assets.script.Guild.GuildWar;

public class GuildWarDefenceDeckScript : MonoBehaviour
{
	public GuildWarScript	guildWarScript;
	public GameObject	defenceDeckContainer;
	public GuildWarDefenceDeckSlot defenceDeckSlot1;
	public GuildWarDefenceDeckSlot defenceDeckSlot2;
	public HeroSlot 	heroSlot;
	public UILabel		nameLabel;
	public GuildWarDefenceDeckInfo defenceDeckInfo;

	/// <summary>
	/// Null until the first successful ProcessInitialize.
	/// </summary>
	private GuildWarMemberSlot targetSlot = null;
	/// <summary>
	/// Set when the party picker opens and read by ShowOpponentDefenceDeckInfo; it stays 0 until a
	/// battle has been started.
	/// </summary>
	private int targetPartyIndex = 0;
	
	GuildWarMemberInfo	myGuildWarMemberInfo;

	public void Initialize(GuildWarMemberSlot slot, bool bCamp, GuildWarMemberInfo myGuildWarMemberInfo)
	{
		// Only Initialize hides the container, so OnRefresh keeps the current decks visible while
		// it reloads.
		defenceDeckContainer.SetActive(false);
		StartCoroutine(ProcessInitialize(slot, bCamp, myGuildWarMemberInfo));
	}

	public void OnRefresh(GuildWarMemberSlot slot, bool bCamp, GuildWarMemberInfo myGuildWarMemberInfo){
		StartCoroutine(ProcessInitialize(slot, bCamp, myGuildWarMemberInfo));
	}

	IEnumerator ProcessInitialize(GuildWarMemberSlot slot, bool bCamp, GuildWarMemberInfo myGuildWarMemberInfo)
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();

		Party 		party1 = null;
		Party 		party2 = null;
		// Both callbacks below assign this shared dictionary, so whichever runs last supplies the
		// character data for both deck slots.
		Dictionary <long,  CharacterInformation>	charInfos = null;
		yield return StartCoroutine(UserDataManager.Instance().GetGuildWarDefenceDeck(slot.PLAYER_INFO.nfguid, slot.PLAYER_INFO.guildId, (Party defenceParty1, Dictionary <long, CharacterInformation> char1) => {
			party1		= defenceParty1;
			charInfos	= char1;
		}, (Party defenceParty2, Dictionary <long, CharacterInformation> char2) => {
			party2		= defenceParty2;
			charInfos	= char2;
		}));

		// With neither deck returned, the whole popup hides and targetSlot keeps its previous
		// value.
		if (party1 == null && party2 == null)
		{
			gameObject.SetActive(false);
			loading.SendMessage("SetDestroy");
			yield break;
		}

		defenceDeckContainer.SetActive(true);
		// Deck 0 shows defence_deck_flags0 and deck 1 shows defence_deck_flags1, the same pairing
		// EnterBattle checks.
		defenceDeckSlot1.Initialize(party1, charInfos, slot.MEMBER_INFO.defence_deck_flags0);
		defenceDeckSlot2.Initialize(party2, charInfos, slot.MEMBER_INFO.defence_deck_flags1);

		// In camp mode (bCamp true) both battle buttons are hidden.
		defenceDeckSlot1.SetBattleButton(!bCamp);
		defenceDeckSlot2.SetBattleButton(!bCamp);

		if (heroSlot != null)
		{
			heroSlot.Initialize(slot.PLAYER_INFO.leaderInfo);
		}

		if (nameLabel != null)
		{
			// For example, NUMBER 3 and name "Name" give "3.Name".
			nameLabel.text = slot.NUMBER.ToString() + "." + slot.PLAYER_INFO.name;
		}

		loading.SendMessage("SetDestroy");

		// Stored last, so later button handlers always work on the member whose decks are on
		// screen.
		targetSlot = slot;
		this.myGuildWarMemberInfo = myGuildWarMemberInfo;
	}

	public void OnBattle(GameObject obj)
	{
		// The deck index is the part of the button object's name before the first underscore, so
		// "1_Battle" gives 1; int.Parse throws if that prefix is not a number.
		string[] strSplit = obj.name.Split('_');
		int deckIndex = int.Parse(strSplit[0]);

		StartCoroutine(EnterBattle(deckIndex));
	}

	IEnumerator EnterBattle(int defenceDeckIndex)
	{		
		// Index 0 checks defence_deck_flags0; any other index checks defence_deck_flags1.
		if(defenceDeckIndex == 0)
		{
			if(targetSlot.MEMBER_INFO.defence_deck_flags0 == 0){
				MessageBox.ShowOk("Text_GuildWar_NoRemainingBattleFlag", delegate (bool b){});
				yield break;
			}
		}
		else
		{
			if(targetSlot.MEMBER_INFO.defence_deck_flags1 == 0){
				MessageBox.ShowOk("Text_GuildWar_NoRemainingBattleFlag", delegate (bool b){});
				yield break;
			}
		}

		// A member who is already defending a battle cannot be attacked.
		if(targetSlot.MEMBER_INFO.is_defence){
			yield return MessageBox.ShowOk("Text_GuildWarEnter_CurrentBattle", delegate (bool b){});
			yield break;
		}

		int myAtkCount = myGuildWarMemberInfo.attack_cnt_today;
		// Two attacks a day per member is the limit, the same constant the offence list shows.
		if(myAtkCount >= 2){
			MessageBox.ShowOk("Text_GuildWar_AlreadyUsedAllAttackCount", delegate (bool b) {});
			yield break;
		}

		GameObject loading = UtilFunctions.GetLoadingProgress();
		List<int> bannedVNums = null;
		// bannedVNums stays null if the callback never runs, and is passed to the picker as it is.
		yield return StartCoroutine(UserDataManager.Instance().GetGuildWarBannedHeroesInfo((List<int> response) =>{
			bannedVNums = response;
		}));	
		loading.SendMessage("SetDestroy");

		Dictionary<long, CharacterInformation>	charInfos = UserDataManager.Instance().charInfo;
		// A separate list, so the picker does not hold the member info's own id collection.
		List<int> usedCharNums = new List<int>();
		foreach(int id in myGuildWarMemberInfo.my_hero_use_ids){
			usedCharNums.Add(id);
		}

		var worldMapScript = UtilFunctions.GetWorldMapScript();
		if(worldMapScript != null)
		{
			worldMapScript.OpenBattleParty(WORLD_TYPE.GUILDARENA, 1, 1, DUNGEON_DIFFICULTY.EASY, (Party party) => {
				// A null party means the picker was closed without a choice, so no battle starts.
				if(party == null){
					// called close function
					return;
				}
				EnterDelegate(targetSlot.PLAYER_INFO.nfguid, defenceDeckIndex, party, targetSlot.PLAYER_INFO.name, targetSlot.PLAYER_INFO.level);
			}, null, usedCharNums, bannedVNums, true, false, false);
		
			// Recorded as soon as the picker opens, before any party is chosen.
			targetPartyIndex = defenceDeckIndex;
		}
		else
		{
			Debug.LogError("[GuildWarDefenceDeckScript.BattleProcess]worldmapScript is null");
		}
	}

	private void EnterDelegate(long opponentNFGUID, int defenceDeckIndex, Party myOffenceParty, string opponentName, int opponentLevel)
	{
		StartCoroutine(BattleProcess(opponentNFGUID, defenceDeckIndex, myOffenceParty, opponentName, opponentLevel));
	}

	/// <summary>
	/// Fetches the opponent's decks again instead of reusing ProcessInitialize's data; only the
	/// callback matching defenceDeckIndex stores its result.
	/// </summary>
	IEnumerator BattleProcess(long opponentNFGUID, int defenceDeckIndex, Party myOffenceParty, string opponentName, int opponentLevel)
	{
		Party		targetParty		= null;
		Dictionary <long,  CharacterInformation>	targetCharInfos = null;

		GameObject loading = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(UserDataManager.Instance().GetGuildWarDefenceDeck(targetSlot.PLAYER_INFO.nfguid, targetSlot.PLAYER_INFO.guildId, (Party defenceParty1, Dictionary <long, CharacterInformation> char1) => {
			if(defenceDeckIndex == 0)
			{
				targetParty = defenceParty1;
				targetCharInfos = char1;
			}
		}, (Party defenceParty2, Dictionary <long, CharacterInformation> char2) => {
			if(defenceDeckIndex == 1)
			{
				targetParty = defenceParty2;
				targetCharInfos = char2;
			}
		}));

		// If the chosen deck is missing, the loading indicator is removed and the battle silently
		// does not start.
		if(targetParty == null)
		{
			loading.SendMessage("SetDestroy");
			yield break;
		}

		// An empty deck is replaced by one placeholder hero with id 1 in slot0, owned by the
		// opponent, at level, star rate and skill levels 1, so the battle always has a defender.
		// GuildWarDefenceDeckSlot shows the same placeholder vnum for empty decks.
		if(targetParty.Count == 0)
		{
			targetParty.slot0	= 1;
			targetCharInfos	= new Dictionary <long, CharacterInformation>();
			CharacterInformation dummyInfo	= new CharacterInformation();
			dummyInfo.owner = opponentNFGUID;
			dummyInfo.id	= targetParty.slot0;
			dummyInfo.vnum = 908500;
			dummyInfo.level = 1;
			dummyInfo.star_rate = 1;
			dummyInfo.skill_level_0 = 1;
			dummyInfo.skill_level_1 = 1;
			targetCharInfos.Add(targetParty.slot0, dummyInfo);
		}

		loading.SendMessage("SetDestroy");

		GameObject	uiRoot	= UtilFunctions.GetUIRoot();
		if (uiRoot != null)
		{
			// From the world map the stage script is built there and the party picker is closed;
			// otherwise the battle HUD's enter stage object is cloned instead.
			WorldMapScript	worldmapScript	= uiRoot.GetComponent<WorldMapScript>();
			if(worldmapScript != null)
			{
				EnterStageScript	newEnterStageScript	= worldmapScript.BuildEnterStageScript();
				newEnterStageScript.InitializeGuildArena(myOffenceParty, UserDataManager.Instance().charInfo, opponentNFGUID, defenceDeckIndex, opponentName, opponentLevel, targetParty, targetCharInfos);
				worldmapScript.CloseBattleParty();
			}
			else
			{
				UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
				if(battleHud != null)
				{
					GameObject 		newInst					= UtilFunctions.MakeClone(battleHud.enterStageScript.gameObject);
					// Detaching the clone moves it to the scene root, out of the HUD hierarchy.
					newInst.transform.parent	= null;

					EnterStageScript newEnterStageScript		= newInst.GetComponent<EnterStageScript>();
					newEnterStageScript.InitializeGuildArena(myOffenceParty, UserDataManager.Instance().charInfo, opponentNFGUID, defenceDeckIndex, opponentName, opponentLevel, targetParty, targetCharInfos);
				}
				else
				{
					Debug.LogError("[GuildWarDefenceDeckScript.BattleProcess]worldmapScript is null");
				}
			}
		}
		else
		{
			Debug.LogError("[GuildWarDefenceDeckScript.BattleProcess]uiRoot is null");
		}
	}


	public void OnClose()
	{
		// Turns the member slots' battle effects back on when the popup closes.
		guildWarScript.SetSlotsBattleEffect(true);
		gameObject.SetActive(false);
	}

	public void ShowOpponentDefenceDeckInfo()
	{
		// Uses the deck of the last battle started from this popup, or deck 0 if none was.
		defenceDeckInfo.InitializeForOpponent(targetSlot.PLAYER_INFO.nfguid, targetSlot.PLAYER_INFO.guildId, targetPartyIndex);
	}
}
