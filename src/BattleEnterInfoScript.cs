/*
 * Drives the stage-entry panel. Initialize checks the stage's reward and wave data. A coroutine
 * then fills the labels, ranking and forum controls, rebuilds the monster and reward grids from
 * cloned template slots, and reveals the panel once face textures have loaded. While the panel is
 * open the world map receives OnNoInput true, and OnClose sends false. OnEnter first prompts when
 * gold, golden tickets or soul coins would pass their caps, and then OnEnterBattle opens the party
 * panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleEnterInfoScript : MonoBehaviour 
{
	public HeroSlot 		   monsterSlot;
	public CSUIElementViewGrid MonstElementViewScript;
	
	public RewardSlot          rewardSlot;
	public UITexture		   rewardIcon;
	public CSUIElementViewGrid RewardElementViewScript;
	
	// StageInfo
	public UILabel stageNumberText;
	public UILabel stageTitle;
	public UILabel gold_text;
	public UILabel exp_text;
	public UILabel difficulty_text;
	public UILabel bestPlayTime_text;
	public UILabel lastPlayTime_text;
	
	public GameObject infoContainer;
	public GameObject enterButton;
	
	public BattleRankingScript RankingScript;
	public GameObject UserForumButton;
	public StageForumScript UserForum;
	
	protected WORLD_TYPE world;
	protected int act;
	protected int stage;
	protected DUNGEON_DIFFICULTY dungeon_difficulty;
	
	public HelpScript helpScript;
	
	protected string newDiffcultyString;
	/// <summary>
	/// Unit ids forwarded to OpenBattleParty; null unless a list was passed to Initialize.
	/// </summary>
	protected List<long> ignor_uids;
	
	/// <summary>
	/// Guards against re-entry: set in Initialize, and cleared on the error paths or when
	/// InitProcess finishes.
	/// </summary>
	protected bool bInit = false;
	/// <summary>
	/// Chooses the result-screen route in OnEnterBattle: the mission party panel when true, the
	/// plain party panel when false.
	/// </summary>
	public bool bResultMissionViaToEnter = false;
	
	/// <summary>
	/// Calls made while bInit is set are ignored, so opening again before InitProcess completes
	/// does nothing.
	/// </summary>
	public void Initialize(WORLD_TYPE World, int Act, int Stage, DUNGEON_DIFFICULTY difficulty, 
		 bool bMissionToEnter = false, string  NewDiffculty = null, List<long> _ingor_uids = null)
	{
		if(bInit)
			return;
		
		bInit = true;
		
		world = World;
		act = Act;
		stage = Stage;
		dungeon_difficulty = difficulty;
		bResultMissionViaToEnter = bMissionToEnter;
		newDiffcultyString = NewDiffculty;
		ignor_uids = _ingor_uids;
		
		if(NewDiffculty == null)
		{
			if(world == WORLD_TYPE.PROP || world == WORLD_TYPE.GUERILLA || world == WORLD_TYPE.SOUL ||
				world == WORLD_TYPE.ADVENT)
			{
				// For these worlds Stage indexes this table, so Stage must be 1 to 10; for
				// example, Stage 3 gives the Text_PropDungeon_Hard text wrapped in brackets.
				string[] difficultyNames = new string[]{"Easy", "Normal", "Hard", "Hell", "Penance", "Cry", "Inferno", "Intimate", "Eternity", "Boss"};
				
				newDiffcultyString = "[" + Localization.Get("Text_PropDungeon_" + difficultyNames[Stage-1]) + "]";
			}
		}
		
		WorldDungeonRewardData reward_info = GameDataTable.Instance().GetStageRewardInfo(world, act, stage, dungeon_difficulty);
		SWaveInfo[] stageData = GameDataTable.Instance().GetStageData(world, act, stage, dungeon_difficulty);
		
		// An act of 0 is treated as a missing reward entry; the panel hides itself and clears
		// bInit so it can be opened again.
		if(reward_info.act == 0)
		{
			MessageBox.ShowOk("Text_Error_NoSettingWorldProto", delegate(bool result){ return; });
			
			gameObject.SetActive(false);
			bInit = false;
			return;
		}
		
		if(stageData == null || stageData.Length == 0)
		{
			MessageBox.ShowOk("Text_Error_NoSettingWaveData", delegate(bool result){ return; });
			
			gameObject.SetActive(false);
			bInit = false;
			return;
		}
		
		StartCoroutine(InitProcess());
	}
	
	/// <summary>
	/// Formats seconds as zero-padded minutes and seconds: 125 gives 02:05. Minutes are not capped,
	/// so 6000 gives 100:00, and 0 shows --:-- as no record.
	/// </summary>
	protected string MakePlayTimeString(int playTime)
	{
		if(playTime == 0)
			return "--:--";	
		
		int sec = playTime % 60;
		int min = playTime / 60;
		
		return string.Format("{0:D2}:{1:D2}", min, sec);
	}
	
	IEnumerator InitProcess()
	{
		if(world == WORLD_TYPE.ADVENT)
			stageNumberText.text = string.Empty;
		else
			stageNumberText.text = act.ToString() + "-" + stage.ToString();

		StageInfo dun_info = UserDataManager.Instance().GetStageInfo(world, act, stage, dungeon_difficulty);
		
		// Rank mode shows the ranking view and shifts the info container 180 units right; without
		// stage info, both rank mode and the forum button stay off.
		bool bRankMode = dun_info != null ? dun_info.useRankMode : false;
		if(RankingScript != null)
		{
			RankingScript.gameObject.SetActive(bRankMode);
			
			if(infoContainer != null)
				infoContainer.transform.localPosition = bRankMode ? new Vector3(180, 0, 0) : Vector3.zero;
			
			if(bRankMode)
			{
				RankingScript.Initialize(world, act, stage, dungeon_difficulty);
			}
		}
		
		if(UserForumButton != null)
			UserForumButton.SetActive(dun_info != null && dun_info.useUserForum && UserForum != null);
		
		stageTitle.text = Localization.Get(GameDataTable.Instance().GetStageName(world, act, stage, dungeon_difficulty));
		
		WorldDungeonRewardData reward_info = GameDataTable.Instance().GetStageRewardInfo(world, act, stage, dungeon_difficulty);
		gold_text.text = reward_info.gold.ToString();
		exp_text.text  = reward_info.exp.ToString();
		
		if(dun_info != null)
		{
			if(lastPlayTime_text != null)
				lastPlayTime_text.text = MakePlayTimeString(dun_info.lastPlayTime);
			if(bestPlayTime_text != null)
				bestPlayTime_text.text = MakePlayTimeString(dun_info.bestPlayTime);
		}
		
		// World boss stages hide the parents of both play-time labels, but only when both labels
		// exist.
		if(world == WORLD_TYPE.WORLDBOSS)
		{
			if(lastPlayTime_text != null && bestPlayTime_text != null)
			{
				lastPlayTime_text.transform.parent.gameObject.SetActive(false);
				bestPlayTime_text.transform.parent.gameObject.SetActive(false);
			}
		}
		
		if(newDiffcultyString != null)
			difficulty_text.text = Localization.Get("Text_Battle_Enter_Difficulty") + newDiffcultyString;
		else
			difficulty_text.text = Localization.Get("Text_Battle_Enter_Difficulty") +
				Localization.Get("Text_Difficulty_" + dungeon_difficulty.ToString());

		InitializeMobInfo();
		InitializeRewards();
			
		GameObject root = UtilFunctions.GetUIRoot();
		WorldMapScript mapScript = root.GetComponent<WorldMapScript>();
		if(mapScript)
		{
			mapScript.GetWorldInfo().BroadcastMessage("OnNoInput", true, SendMessageOptions.DontRequireReceiver);
		}

		// The container stays hidden until the texture loader reports completion and one more
		// frame passes; the tweens then restart from the beginning so the panel animates in.
		infoContainer.SetActive(false);
		LoadFaceIcons texLoader = UtilFunctions.GetTextureLoader();
		while(!texLoader.IsCompleteLoadings)
			yield return null;
		yield return null;
		infoContainer.SetActive(true);
		
		BroadcastMessage("ResetToBeginning");
		BroadcastMessage("PlayForward");
		
		// Clearing bInit here lets Initialize run again for the next stage.
		bInit = false;
		
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_BATTLEINFO);
	}
	
	private void InitializeMobInfo()
	{
		MonstElementViewScript.Initialize();
		HeroSlot[] slots = MonstElementViewScript.GetComponentsInChildren<HeroSlot>();

		// Old slots are hidden and renamed before Destroy, which Unity defers to the end of the
		// frame, so Reposition below already skips them; GetComponentsInChildren does not return
		// inactive objects.
		foreach(HeroSlot slot in slots)
		{
			slot.gameObject.SetActive(false);
			slot.gameObject.name = "Deleted";
			Destroy(slot.gameObject);
		}
		
		SWaveInfo[] infos = GameDataTable.Instance().GetStageData(world, act, stage, dungeon_difficulty);
		Dictionary<string, SMonsterInfo> mobInfos = new Dictionary<string, SMonsterInfo>();
		foreach(SWaveInfo info in infos)
		{
			SMonsterInfo[] aryMInfo = GameDataTable.Instance().GetMonsterInfos(info.waveNo).ToArray();
			GameDataTable.Instance().LoadPrefabs(aryMInfo);
			foreach(SMonsterInfo mInfo in aryMInfo)
			{
				// Monster number 0 is skipped. Entries are merged by number and type across all
				// waves, keeping the highest level: levels 5 and then 8 under the same key leave
				// the level 8 entry.
				if(mInfo.No == 0)
					continue;
					
				string key = mInfo.No.ToString() + "_" + mInfo.monsterType.ToString();
				if(!mobInfos.ContainsKey(key))
					mobInfos.Add(key, mInfo);
				else
				{
					SMonsterInfo combined = mobInfos[key];
					if(combined.Level < mInfo.Level)
						mobInfos[key] = mInfo;	
				}
			}
		}
		
		monsterSlot.gameObject.SetActive(false);
		List<SMonsterInfo> sortedList = new List<SMonsterInfo>();
		sortedList.AddRange(mobInfos.Values);
		// Orders by monsterType value, highest first: types 2 and 0 put the type 2 monster before
		// the type 0 one.
		sortedList.Sort(delegate(SMonsterInfo x, SMonsterInfo y){
			int nM1 = (int)x.monsterType;
			int nM2 = (int)y.monsterType;
			
			if(nM1 == nM2) 
				return 0;
			
			if(nM1 > nM2) 
				return -1;
			
			return 1;
		});
		
		// The template is active only while the clones are made and is hidden afterwards, so only
		// the clones stay in the grid.
		monsterSlot.gameObject.SetActive(true);
		foreach(SMonsterInfo mInfo in sortedList)
		{
			GameObject clone = UtilFunctions.MakeClone(monsterSlot.gameObject, false);

			HeroSlot slot = clone.GetComponent<HeroSlot>();
			if(slot != null)
			{
				mInfo.ModifyStat();
				slot.InitializeMob(mInfo);
			}
		}
		monsterSlot.gameObject.SetActive(false);
		
		MonstElementViewScript.Reposition();
		MonstElementViewScript.scrollView.ResetPosition();
	}
	
	private void InitializeRewards()
	{
		RewardElementViewScript.Initialize();
		RewardSlot[] slots = RewardElementViewScript.GetComponentsInChildren<RewardSlot>();
		
		foreach(RewardSlot slot in slots)
		{
			slot.gameObject.SetActive(false);
			slot.gameObject.name = "Deleted";
			Destroy(slot.gameObject);
		}
		
		
		WorldDungeonRewardData reward_info = GameDataTable.Instance().GetStageRewardInfo(world, act, stage, dungeon_difficulty);
		int[] drop_ids = new int[]{
			reward_info.drop_item01, reward_info.drop_item02, reward_info.drop_item03, reward_info.drop_item04, reward_info.drop_item05};
		
		List<CWorldDropData> droplist = new List<CWorldDropData>();
		
		// Zero ids among the five drop-table fields are skipped.
		foreach(int drop_id in drop_ids)
		{
			if(drop_id == 0)
				continue;
			
			List<CWorldDropData> subList = GameDataTable.Instance().GetDropList(drop_id);
			
			foreach(CWorldDropData drop in subList)
			{
				// Drops are deduplicated on a key that depends on reward type: heroes and gems by
				// RewardType01 and 02, items by 01, 02 and 03, runes and grinders by 01 and 03,
				// and any other type by 01 alone. The first drop seen for a key wins.
				switch(drop.RewardType01)
				{
				case CSDataLibrary.REWARD_TYPE.HERO:
					CWorldDropData finder1 = droplist.Find(dropItem => {
						if(dropItem.RewardType01 != drop.RewardType01) return false;

						return dropItem.RewardType02 == drop.RewardType02;
					});
					
					//이미 드롭에 포함된 항목은 스킵
					if(finder1 == null)
						droplist.Add(drop);
					break;
				
				case CSDataLibrary.REWARD_TYPE.ITEM:
					CWorldDropData finder2 = droplist.Find(dropItem => {
						if(dropItem.RewardType01 != drop.RewardType01) return false;
						if(dropItem.RewardType02 != drop.RewardType02) return false;
						
						return dropItem.RewardType03 == drop.RewardType03;
					});
					if(finder2 == null)
						droplist.Add(drop);
					break;
				case CSDataLibrary.REWARD_TYPE.RUNE:
					CWorldDropData finder3 = droplist.Find(dropItem => {
						if(dropItem.RewardType01 != drop.RewardType01) return false;
						
						return dropItem.RewardType03 == drop.RewardType03;
					});
					if(finder3 == null)
						droplist.Add(drop);
					break;
				
				case CSDataLibrary.REWARD_TYPE.GRINDER:
					CWorldDropData finder4 = droplist.Find(dropItem => {
						if(dropItem.RewardType01 != drop.RewardType01) return false;
						
						return dropItem.RewardType03 == drop.RewardType03;
					});
					
					// A new grinder drop expands into one entry per id from its grinder data, each
					// a copy of the drop with RewardType02 set to that id. RewardType03 must parse
					// as an int, or int.Parse throws; without grinder data the drop is added as
					// is.
					if(finder4 == null)
					{
						CGrinderPerData grinderPer = GameDataTable.Instance().GetGrinderPerData(int.Parse(drop.RewardType03));
						if(grinderPer != null)
						{
							int[] ids = grinderPer.GetGrinderIDs();
							foreach(int id in ids)
							{
								CWorldDropData subDrop = new CWorldDropData();
								subDrop.id = drop.id;
								subDrop.RewardType01 = drop.RewardType01;
								subDrop.RewardType02 = id.ToString();
								subDrop.RewardType03 = drop.RewardType03;
								subDrop.RewardMinValue = drop.RewardMinValue;
								subDrop.RewardMaxValue = drop.RewardMaxValue;
								subDrop.PerValue = drop.PerValue;
								droplist.Add(subDrop);
							}
						}
						else
						{
							droplist.Add(drop);
						}
					}
					break;
					
				case CSDataLibrary.REWARD_TYPE.GEM_RED:
				case CSDataLibrary.REWARD_TYPE.GEM_BLUE:
				case CSDataLibrary.REWARD_TYPE.GEM_GREEN:
				case CSDataLibrary.REWARD_TYPE.GEM_YELLOW:
				case CSDataLibrary.REWARD_TYPE.GEM_GRAY:
				case CSDataLibrary.REWARD_TYPE.GEM_RAINBOW:
					CWorldDropData finder5 = droplist.Find(dropItem => {
						return dropItem.RewardType01 == drop.RewardType01 && dropItem.RewardType02 == drop.RewardType02;	
					});
					
					if(finder5 == null)
						droplist.Add(drop);		
					break;
				default:
					CWorldDropData finder6 = droplist.Find(dropItem => {
						return dropItem.RewardType01 == drop.RewardType01;	
					});
					
					if(finder6 == null)
						droplist.Add(drop);		
					break;
				}
			}
		}

		// Rewards whose type value lies in 15 to 20 sort ahead of the rest, ordered by type and
		// then by RewardType02 as an integer. Any two other rewards compare equal, and List.Sort
		// is unstable, so their relative order is not kept.
		droplist.Sort((CWorldDropData a, CWorldDropData b)=>{
			bool aIsHero = (int)a.RewardType01 >= 15 &&
					(int)a.RewardType01 <= 20;
			bool bIsHero = (int)b.RewardType01 >= 15 &&
					(int)b.RewardType01 <= 20;
			
			if(aIsHero && !bIsHero)
				return -1;
			else if(!aIsHero && bIsHero)
				return 1;
			else if(!aIsHero && !bIsHero)
				return 0;
			
			
			
			if(a.RewardType01 != b.RewardType01)
			{
				if(a.RewardType01 < b.RewardType01)
					return -1;
				if(a.RewardType01 > b.RewardType01)
					return 1;
			}
			
			int i_x = 0;
			int j_y = 0;
			
			if(!int.TryParse(a.RewardType02, out i_x) || !int.TryParse(b.RewardType02, out j_y))
			{
				// err set to equal
				return 0;
			}
			
			if(i_x < j_y)
				return -1;
			if(i_x > j_y)
				return 1;
			
			return 0;
		});
		
		
		rewardSlot.gameObject.SetActive(true);
		foreach(CWorldDropData drop in droplist)
		{
			GameObject clone = UtilFunctions.MakeClone(rewardSlot.gameObject, false);
			RewardSlot slot = clone.GetComponent<RewardSlot>();
			slot.Initialize(drop, world);
		}
		rewardSlot.gameObject.SetActive(false);
		
		RewardElementViewScript.Reposition();
		RewardElementViewScript.scrollView.ResetPosition();
	}
	
	/// <summary>
	/// Clears both grids, then closes through the world map and restores its input with OnNoInput
	/// false; with no WorldMapScript on the UI root, the panel destroys its own object instead.
	/// </summary>
	public void OnClose()
	{		
		MonstElementViewScript.Initialize();
		RewardElementViewScript.Initialize();
		
		WorldMapScript mapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if(mapScript != null)
		{
			mapScript.CloseBattleInfo();
			mapScript.GetWorldInfo().BroadcastMessage("OnNoInput", false, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Entry always runs the cap checks first; OnEnterBattle runs only if no prompt is answered
	/// with true.
	/// </summary>
	public void OnEnter()
	{
		StartCoroutine(CheckUserDataExceed());
	}

    protected void OnEnterBattle()
    {
		///리미트 레벨 체크해서 불가능하면 안보냄
		int limitLv =	GameDataTable.Instance().GetLimited_UserLevel(world, act, stage, dungeon_difficulty);
		
		// Below the limit level, a tooltip at the enter button states the limit and nothing opens.
		if(UserDataManager.Instance().userinfo.level < limitLv)
		{
			string limitText = string.Format(Localization.Get("Text_Limited_UserLevel"), limitLv);
			UtilFunctions.CreateTooltipBox(enterButton.transform.position, limitText, false);
			return;
		}
		
		// Hard exam stage 8 opens only after stages 1 to 7 of the same act and difficulty are all
		// cleared.
		if(world == WORLD_TYPE.EXAM && dungeon_difficulty == DUNGEON_DIFFICULTY.HARD && stage == 8 && !ExamHardTowerBossStageCheck())
		{
			UtilFunctions.CreateTooltipBox(enterButton.transform.position, Localization.Get("Text_TowerHard_BossWaring"), false);
			return;
		}
		
		
        // With a world map present, the party panel opens through it; otherwise the current
        // ResultScript, if any, opens it. With neither, nothing opens, but the lines below still
        // run.
        WorldMapScript mapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if(mapScript != null)
		{
			mapScript.CloseBattleInfo();
			mapScript.OpenBattleParty(world, act, stage, dungeon_difficulty, null, ignor_uids);
		}
		else
		{
			ResultScript resultScript = ResultScript.Current;
			if(resultScript != null)
			{
				if(bResultMissionViaToEnter)
					resultScript.OpenlMissionViaPartyPane(world, act, stage, dungeon_difficulty);
				else
					resultScript.OpenPartyPanel(world, act, stage, dungeon_difficulty, false);
			}
		}
		// Reached on both routes: sets the AutoBattle preference to 1 and clears AutoRepeatInfo.
		PlayerPrefsScript.SetInt("AutoBattle", 1);
		AutoRepeatInfo.Clear();
    }

	/// <summary>
	/// Returns false at the first stage among 1 to 7 that has no stage info or is not cleared, and
	/// logs a warning when the info is missing.
	/// </summary>
	protected bool ExamHardTowerBossStageCheck()
	{
		for(int i = 1; i < 8; i++)
		{
			StageInfo curDun = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.EXAM, act, i, dungeon_difficulty);
			if(curDun == null)
			{
				Debug.LogWarning("StageInfo null " + "Exam, Act :" + act + " , Stage : " + i + ", Difficulty : " + dungeon_difficulty.ToString());
				return false;
			}
			if(!curDun.clear)
				return false;
		}
		
		return true;
	}
	
	IEnumerator CheckUserDataExceed()
	{
		WorldDungeonRewardData reward_info = GameDataTable.Instance().GetStageRewardInfo(world, act, stage, dungeon_difficulty);
		bool bOk = false;
		
		
		//Gold Check	
		int nDGgold = reward_info.gold;
		int UserGold = UserDataManager.Instance().userinfo.gold;
		
		// Prompts when the reward would lift gold past 199999999: 199999000 held plus a 1500
		// reward gives 200000500 and prompts. A true answer ends the coroutine without entering; a
		// false answer, or no prompt, continues.
		if(UserGold + nDGgold > 199999999)
		{
			yield return MessageBox.ShowYesNo(Localization.Get("Text_Exceed_UserGoldYesNo"), 
					delegate(bool ok) { bOk = ok; });
		}
		if(bOk)
			yield break;
		
		//Golden Ticket Check
		int UserGoldenTiket = UserDataManager.Instance().userinfo.goldenticket;

		// The ticket prompt appears only when the user already holds 999 or more, since the check
		// adds 1.
		if(UserGoldenTiket + 1 > 999)
		{
			yield return MessageBox.ShowYesNo(Localization.Get("Text_Exceed_UserGoldenTicketYesNo"), 
					delegate(bool ok) { bOk = ok; });
		}
		if(bOk)
			yield break;
		
		//Soul Coin Check
		int nSoulCoin = 0;
		int[] lootIds = new int[]{
			reward_info.drop_item01, reward_info.drop_item02, reward_info.drop_item03, reward_info.drop_item04, reward_info.drop_item05};
		// nSoulCoin takes the RewardMaxValue of the last soul-coin drop found across all drop
		// tables; later values overwrite earlier ones rather than adding to them.
		foreach(int loot_id in lootIds)
		{
			if(loot_id == 0)
				continue;
			
			List<CWorldDropData> droplist = GameDataTable.Instance().GetDropList(loot_id);
			foreach(CWorldDropData drop in droplist)
			{
				if(drop.RewardType01 == CSDataLibrary.REWARD_TYPE.SOUL_COIN)
				{
					nSoulCoin = drop.RewardMaxValue;
				}
			}
		}
		//월드가 소울일때만 ( 소울은 소울 코인 나옴 )
		if(world == WORLD_TYPE.SOUL)
		{
			int UserSoulCoin = UserDataManager.Instance().userinfo.soulcoin;
			
			// Holding 999500 soul coins with a 600-coin drop gives 1000100, which passes the cap
			// and prompts.
			if(UserSoulCoin + nSoulCoin > 999999)
			{
				yield return MessageBox.ShowYesNo(Localization.Get("Text_Exceed_UserSoulCoinYesNo"), 
					delegate(bool ok) { bOk = ok; });
			}
				
			if(bOk)
				yield break;
		}
		
		// Reached only when every prompt that was shown returned false.
		OnEnterBattle();
		yield return null;
	}
	
	public void BringToFront()
	{
		// Shifts the depths of this panel and its widgets by 500 through NGUITools.AdjustDepth.
		NGUITools.AdjustDepth(gameObject, 500);
		return;
	}
	
	public void OnUserForum()
	{
		if(UserForum != null)
		{
			WorldDungeonRewardData reward_info =
				GameDataTable.Instance().GetStageRewardInfo(world, act, stage, dungeon_difficulty);
			UserForum.gameObject.SetActive(true);
			UserForum.Initialize(reward_info.id);
		}
	}
}
