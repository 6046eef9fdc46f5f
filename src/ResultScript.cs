using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Text = System.Text.StringBuilder;
using Debug = UnityEngine.Debug;

public class ResultScript : MonoBehaviour {
	/// <summary>
	/// The numeric values matter: OpenResultProcess casts the result to int and sends it to the
	/// arena and guild war leave calls, so LOSE is sent as 0, WIN as 1 and DRAW as 2.
	/// </summary>
	public enum eRESULT {
		LOSE = 0,
		WIN = 1,
		DRAW = 2
	}
	
	/// <summary>
	/// Tells OpenBattleEnterPanel which button opened it; only NEXT_BUTTON makes the tower branch
	/// look up a user-level lock.
	/// </summary>
	public enum BUTTONTYPE {
		NONE = 0,
		PREV_BUTTON = 1,
		NEXT_BUTTON = 2,
	}
	
	/// <summary>
	/// Template for the party row: ResultProcess activates it, clones one copy per party member,
	/// then hides it again so the template itself does not appear in heroGrid.
	/// </summary>
	public HeroSlot heroBaseSlot = null;
	public UIGrid heroGrid = null;
	public UIWidget heroes_bg_widget = null;
	/// <summary>
	/// Width given to heroes_bg_widget when the result has four or fewer players; heroes_5_width is
	/// used for five or more.
	/// </summary>
	public int heroes_4_width;
	public int heroes_5_width;
	
	/// <summary>
	/// Reward slots cloned by InitializeRewardSlot are laid out by this grid; it is repositioned
	/// and its scroll view reset after all clones exist.
	/// </summary>
	public UIGrid rewardGrid = null;
	public UIGrid battleInfoGrid = null;
	public UIScrollView rewardScrollView = null;
	public UIScrollView battleInfoScrollView = null;

	public UILabel ExpLabel = null;
	/// <summary>
	/// ExpLength and PlayTimeLableLength are not read by the animation loop; the gold, EXP, guild
	/// score and play time count-ups all use CoinLengthT.
	/// </summary>
	public float ExpLength = 1.0f;
	public UILabel PlayTimeLabel = null;
	public float PlayTimeLableLength = 1.0f;
	public GameObject PlayTimeBestScoreObj = null;
	// guild score
	public GameObject guildScoreContainer = null;
	/// <summary>
	/// Filled in by the count-up loop only when the player is in a guild and the reward carries a
	/// nonzero GuildContribution; otherwise guildScoreContainer stays hidden.
	/// </summary>
	public UILabel guildScoreLabel = null;
	/// <summary>
	/// Its parent object is shown only for guild raid and guild practice results, where it replaces
	/// the gold and EXP rows with the summed boss and elite damage.
	/// </summary>
	public UILabel totalDamageScoreLabel = null;
	public List<int> NewRewardSlot = new List<int>();
	/// <summary>
	/// Templates for the reward row. InitializeRewardSlot activates all four, clones one per reward
	/// entry, then deactivates the templates so only the clones remain visible.
	/// </summary>
	public HeroSlot rewardHeroSlot = null;
	public ItemSlot rewardItemSlot = null;
	public RuneSlot rewardRuneSlot = null;
	public RewardETCSlot rewardEtcSlot = null;
	public UILabel rewardsAmountLabel = null;
	
	public UILocalize battleSceneName = null;

	public GameObject partyPrefab = null;
	/// <summary>
	/// Created on first use by OpenPartyPanelProcess, GetPartyWidget or OpenlMissionViaPartyPane
	/// and reused afterwards; the repeat path in ResultProcess waits on its bAutoReady flag before
	/// calling OnEnterDungeon.
	/// </summary>
	protected PartyScript partyScript = null;
	public GameObject battleEnterPrefab = null;
	/// <summary>
	/// Created on first use by OpenBattleEnterPanel from battleEnterPrefab and reused for later
	/// previous or next stage requests.
	/// </summary>
	protected BattleEnterInfoScript battleEnterScript = null;
	public GameObject heroPopupPanel = null;
	public GameObject ItemPopupPanel = null;
	public GameObject EtcPopupPanel = null;
	public GameObject DefeatPanel = null;
	public GameObject chapterMissionPanel = null;
	
	public UILabel Coin = null;
	/// <summary>
	/// Length in seconds of the count-up animation: each frame adds Time.deltaTime, and coinTime /
	/// CoinLengthT is the lerp factor for every animated label.
	/// </summary>
	public float CoinLengthT = 1.0f;
	
	/// <summary>
	/// Marker on the next stage button, shown only after a win when the next stage exists and is
	/// not yet cleared.
	/// </summary>
	public GameObject nextStageNewObject = null;
	
	public UIButton prevStageButton = null;
	public UIButton nextStageButton = null;
	public UIButton replayButton = null;
	public UIButton mapButton = null;
	public UIButton EqupmentButton = null;
	public UIButton battleReportButton = null;
	public UIButton townButton = null;
	
	public UILabel noItemLabel = null;
	
	public GameObject waitingPanel = null;
	public GameObject TopMenuPanel = null;
	public GameObject TopMenuMailNotify = null;
	
	/// <summary>
	/// These four lock icons and nextAreaRecommend are all hidden and then switched on again by
	/// CheckTutorialLockIcons according to the tutorial conditions.
	/// </summary>
	public GameObject ReplayLockIcon	= null;
	public GameObject PreviousLockIcon	= null;
	public GameObject NextLockIcon		= null;
	public GameObject EquipLockIcon		= null;
	
	public GameObject nextAreaRecommend = null;
	
	public BattleReportScript battleReportScript = null;
	
	public ArenaResultScript arenaResultScript = null;
	
	public WorldBossResultScript worldBossResultScript = null;
	
	/// <summary>
	/// Root of the standard result panel; hidden for arena and world boss results, which use their
	/// own result scripts instead.
	/// </summary>
	public GameObject ResultWidgetObject	= null;
	
	/// <summary>
	/// BattleResultSceneObject is shown at the start of ResultProcess, and exactly one of the Win
	/// and Lose children is turned on; DRAW uses the Lose child.
	/// </summary>
	public GameObject BattleResultSceneObject	= null;
	public GameObject BattleResultSceneWin		= null;
	public GameObject BattleResultSceneLose		= null;
	/// <summary>
	/// Seconds the banner stays on screen before ResultProcess continues; the lose timing applies
	/// to both LOSE and DRAW.
	/// </summary>
	public float ResultPanelTimingWin	= 1.5f;
	public float ResultPanelTimingLose	= 0.1f;

	/// <summary>
	/// Null until ResultProcess assigns it, or until the guild war fallback in OpenResultProcess
	/// builds a minimal one. Every button handler and SetResultButtons dereferences it.
	/// </summary>
	protected ResultPendingInfo currentResultInfo = null;
	
	/// <summary>
	/// Points at the most recently awakened instance; set in Awake and never cleared in this class.
	/// </summary>
	static public ResultScript Current = null;
	
	/// <summary>
	/// Each entry is initialized after the result buttons are set up; the array is iterated without
	/// a null check, so it must be assigned in the inspector.
	/// </summary>
	public TutorialGuideMaker[] TutorialGuildMakers = null;
	
	public GameObject BattleList = null;
	
	/// <summary>
	/// Shown on a win that carries a nonzero rank. ResultProcess polls its activeSelf every frame
	/// and moves on only once something else deactivates it.
	/// </summary>
	public GameObject RankUpObj = null;
		
	/// <summary>
	/// Set by OnMap and OnTown and never cleared here, so once a move to the world map or town
	/// starts, OnRepeat, OnPrevStage, OnNextStage, OnMap and OnTown all return at once.
	/// </summary>
	private bool bTransitionToWorld = false;

	/// <summary>
	/// Registers this instance as Current and clears any previous result so that handlers cannot
	/// act on stale data before Initialize runs.
	/// </summary>
	void Awake() {
		ResultScript.Current = this;
		currentResultInfo = null;
	}
	
	
	// Use this for initialization
	public void Initialize(ResultScript.eRESULT bWin)
	{
		// The battle script is needed only on the normal path, where its PlayTime is copied into
		// the battle report table before OpenResultProcess builds the result.
		Battle battle = UtilFunctions.GetBattleScript();
		
		currentResultInfo = null;

		// tutorial
		if (UtilFunctions.GetBattleInfo().Act == 0)
		{
			// Act 0 skips the server calls and the result panel entirely and goes straight to the
			// next prologue stage.
			StartCoroutine( DoPrologueScenario() );
		}
		else
		{
			// Pending Result Process
			GameObject pendingResultObj = GameObject.Find("PendingResultInfo");
			// A PendingResultInfo object with bPending set only exists when OpenResultProcess
			// earlier deferred a win to play a post-stage scenario and kept the object alive
			// across scene loads with DontDestroyOnLoad.
			ResultPendingInfoComp pendingResultInfo = null;
			if (pendingResultObj != null)
				pendingResultInfo = pendingResultObj.GetComponent<ResultPendingInfoComp>();
			if (pendingResultInfo != null && pendingResultInfo.info.bPending)
			{
				// The cached result is replayed without calling the leave coroutines again; the
				// holder object is then disabled and destroyed so a later Initialize does not
				// resume it a second time.
				StartCoroutine( ResultProcess(bWin, pendingResultInfo.info) );
				pendingResultObj.SetActive(false);
				Destroy(pendingResultObj);
			}
			else
			{
                BattleReportTableScript.Instance().playTime = battle.PlayTime;
				StartCoroutine( OpenResultProcess(bWin) );
			}
		}
	}
	
	/// <summary>
	/// Act 0 flow: the black board is lowered, and after one second the stage entry script opens
	/// the next prologue stage.
	/// </summary>
	private IEnumerator DoPrologueScenario()
	{
		UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
		battleHud.SetBlackBoard(false);
		
        yield return new WaitForSeconds(1.0f);

		EnterBattleInfo battleInfo = UtilFunctions.GetBattleInfo();
		// Example: Stage 2 gives nextstage 3 and bPost false; Stage 3 gives 4, which is over the
		// cap of 3, so the current stage 3 is reopened with bPost true.
		int nextstage = battleInfo.Stage + 1;
		bool bPost = false;
		if (nextstage > 3)
		{
			nextstage = battleInfo.Stage;
			bPost = true;
		}
		
		battleHud.enterStageScript.Initialize(battleInfo.world, battleInfo.Act, nextstage, battleInfo.difficult, null, null, null, false, 0, null, bPost, false);
	}
	
	/// <summary>
	/// Reports the battle through the mode-specific leave coroutine, works out whether this run is
	/// a first clear, builds the pending result, and then either starts a post-stage scenario and
	/// defers the result, or runs ResultProcess directly.
	/// </summary>
	private IEnumerator OpenResultProcess(ResultScript.eRESULT bWin)
	{		
		Battle battle = UtilFunctions.GetBattleScript();
        EnterBattleInfo battleInfo = UtilFunctions.GetBattleInfo();
		
		if (TopMenuPanel != null)
		{
			MyInfoScript myInfoScript = TopMenuPanel.GetComponent<MyInfoScript>();
			if (myInfoScript != null)
			{
                myInfoScript.SetResultExpression(battleInfo.world);
			}
		}

		// Only WIN maps to CLEAR; both LOSE and DRAW are reported as DEFEATED.
		DungeonLeaveReason reason = bWin == ResultScript.eRESULT.WIN ? DungeonLeaveReason.CLEAR : DungeonLeaveReason.DEFEATED;
		// Play data is built before any leave call so that it captures the battle state as it is
		// when the result screen opens.
		UserPlayData playData = BuildPlayData();
		
		// The clear flag is read before the leave call. After the call, the same lookup is
		// repeated, and a change from not cleared to cleared is what marks firstClear.
		bool alreadyCleared = false;
		StageInfo stageInfo = UserDataManager.Instance().GetStageInfo( battleInfo.world,
																	  battleInfo.Act,
																	  battleInfo.Stage,
																	  battleInfo.difficult);
		if (stageInfo != null && stageInfo.clear)
		{
			alreadyCleared = true;
		}
		
		bool firstClear = false;
		RewardInformation rewardInfo = null;
		ArenaResultInfomation arenaResult = null;
		Assets.script.Guild.GuildWar.BattleResultInformation guildWarBattleResult = null;
		DungeonRankInfo rankInfo = null;
		int prevBestPlayTime = 0;
		
		bool firstDefeat = false;

		// ARENA_OFFENSE and ARENATWO share the arena result view; only ARENA_OFFENSE makes a leave
		// call, and ARENATWO leaves rewardInfo and arenaResult null.
		if (battleInfo.world == WORLD_TYPE.ARENA_OFFENSE || battleInfo.world == WORLD_TYPE.ARENATWO)
		{
			if (battleInfo.world == WORLD_TYPE.ARENA_OFFENSE)
			{
				// The player's and opponent's scores are read here, before LeaveArena runs, and
				// stored on the arena result script.
				arenaResultScript.myPrevScore = UserDataManager.Instance().arenaInfomation.score;

				// The opponent is matched by nfguid; if none matches, enemyPrevScore keeps
				// whatever value the arena result script already held.
				foreach (ArenaOpponentInformation o in UserDataManager.Instance().arenaInfomation.opponents)
				{
					if (battleInfo.arenaOpponentNFGUID == o.nfguid)
					{
						arenaResultScript.enemyPrevScore = o.score;
						break;
					}
				}

				string resultString = BattleReportTableScript.Instance().ToJson();

				// Uses the eRESULT numbering: LOSE 0, WIN 1, DRAW 2.
				int arenaWin = (int)bWin;

				yield return StartCoroutine(UserDataManager.Instance().LeaveArena(arenaWin, delegate (RewardInformation reward, ArenaResultInfomation resultInfo) {
					rewardInfo = reward;
					arenaResult = resultInfo;
				}, playData, resultString));
			}
			else if (battleInfo.world == WORLD_TYPE.ARENATWO)
			{
				// ARENATWO has no server exchange here, so both previous scores are fixed at 1000.
				arenaResultScript.myPrevScore = 1000;
				arenaResultScript.enemyPrevScore = 1000;
			}
		}
		else if (battleInfo.world == WORLD_TYPE.GUILDARENA)
		{
			// The battle report is serialized to JSON and sent along with the play data.
			string resultString = BattleReportTableScript.Instance().ToJson();
			int battleWin = (int)bWin;
			bool bSuccess = false;

			yield return StartCoroutine(UserDataManager.Instance().LeaveGuildWarBattle(battleWin, delegate (RewardInformation reward, Assets.script.Guild.GuildWar.BattleResultInformation result) {
				bSuccess = true;
				rewardInfo = reward;
				guildWarBattleResult = result;
			}, playData, resultString));

			// bSuccess is set only inside the callback. If the guild-war leave never reports back,
			// a minimal result is kept so OnMap has a world to return to, and the screen leaves
			// right away. Execution stops at this point in that case.
			if (!bSuccess)
			{
				currentResultInfo = new ResultPendingInfo() { world = battleInfo.world, Act = battleInfo.Act, Stage = battleInfo.Stage, difficult = battleInfo.difficult };
				OnMap();
				yield break;
			}
		}
		else if (battleInfo.world == WORLD_TYPE.GUILDRAID)
		{
			// The guild raid leave call takes no callback; an empty RewardInformation is
			// substituted so that ResultProcess does not stop at its null-reward check and can
			// show the damage total.
			yield return StartCoroutine(UserDataManager.Instance().LeaveGuildRaid(reason, playData));
			rewardInfo = new RewardInformation();
		}
		else if (battleInfo.world == WORLD_TYPE.GUILDPRACTICE || battleInfo.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
		{
			// Guild practice makes no leave call at all and continues with an empty reward.
			rewardInfo = new RewardInformation();
		}
		else if (battleInfo.world == WORLD_TYPE.WORLDBOSS)
		{
			// The world boss leave call is passed DEFEATED and the Act, whatever bWin holds; an
			// empty reward is used afterwards.
			yield return StartCoroutine(UserDataManager.Instance().LeaveWorldBoss(DungeonLeaveReason.DEFEATED, playData, battleInfo.Act));
			rewardInfo = new RewardInformation();
		}
		else
		{
			// The callback fills the reward, the first-defeat flag, the rank information and the
			// previous best play time. If it is never invoked, these keep null, false, null and 0.
			yield return StartCoroutine(UserDataManager.Instance().DungeonLeave(reason, playData, delegate(DungeonFinishInfo inInfo) {
				rewardInfo = inInfo.reward;
				firstDefeat = inInfo.bFirstDefeat;
				rankInfo = inInfo.rankInfo;
				prevBestPlayTime = inInfo.prevBestPlayTime;
			}));

            // World info is refreshed for every world except the three listed, before the stage
            // clear flag is read again below.
            if (battleInfo.world != WORLD_TYPE.FRIEND_BATTLE
                && battleInfo.world != WORLD_TYPE.GUILDRAID
                && battleInfo.world != WORLD_TYPE.GUILDPRACTICE)
			    yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(battleInfo.world));
		}
		
		// Only stages that were not cleared before the leave call can become a first clear.
		if (!alreadyCleared)
		{
			stageInfo = UserDataManager.Instance().GetStageInfo( battleInfo.world,
																battleInfo.Act,
																battleInfo.Stage,
																battleInfo.difficult);
			if (stageInfo != null && stageInfo.clear)
			{
				firstClear = true;
			}
		}
		
		// A first clear of Act 1 Stage 2 reloads character info, and a first clear of Act 1 Stage
		// 4 adds one rare scroll locally and sets the Tutor_Basic preference.
		if( firstClear )
		{
			if ( battleInfo.Act == 1 )
			{				
				if( battleInfo.Stage == 2 )
					yield return StartCoroutine( UserDataManager.Instance().GetCharacterInfo() );	// hero summon
				else if( battleInfo.Stage == 4 )
				{
					++UserDataManager.Instance().userSummonResourceInformation.rare_scroll;			// summon scroll
					PlayerPrefsScript.SetInt("Tutor_Basic", 1);
				}
			}
		}
		
		// A new PendingResultInfo GameObject is created on every call; arena, guild war and friend
		// battle results are attached to it afterwards because BuildPendingResult does not receive
		// them.
		ResultPendingInfoComp pendingResultInfo = BuildPendingResult(rewardInfo, firstDefeat, rankInfo, prevBestPlayTime);
		if ( pendingResultInfo.info.world == WORLD_TYPE.ARENA_OFFENSE || pendingResultInfo.info.world == WORLD_TYPE.ARENATWO )
		{
			pendingResultInfo.info.arenaResult = arenaResult;
		}
		else if( pendingResultInfo.info.world == WORLD_TYPE.GUILDARENA )
		{
			pendingResultInfo.info.guildWarBattleResult = guildWarBattleResult;
		}
		else if( pendingResultInfo.info.world == WORLD_TYPE.FRIEND_BATTLE )
		{
			// Friend battles get an empty result object so the arena result view has a non-null
			// value to read.
			pendingResultInfo.info.friendBattleResult = new FriendBattleResultInformation();
		}
		
		// LOSE and DRAW both send FadeGamePanel to the UI root with the same group value.
		if (bWin == ResultScript.eRESULT.LOSE)
		{
			int need_group = 0x1;
			UtilFunctions.GetUIRoot().SendMessage("FadeGamePanel",need_group);
			
			// test for goldencat lose
			if( battleInfo.world == WORLD_TYPE.GOLDENCAT && rewardInfo != null && rewardInfo.GOLD > 0)
			{
				if (battleInfo.world == WORLD_TYPE.GOLDENCAT)
				{
					// On a golden cat loss with gold earned, a message with the gold amount is
					// shown. The call is not awaited, so the result flow continues underneath it.
					string msg = string.Format(Localization.Get("Text_Goldencat_Lose"), rewardInfo.GOLD);
				
					// popup message box!!
					MessageBox.ShowOk(msg, delegate(bool _) { }, null, 10000, true);
				}				
			}
		}
		else if (bWin == ResultScript.eRESULT.WIN)
		{
			// A post-stage scenario plays only when the table defines one for this stage and this
			// run is the first clear.
			bool bHasScenario = false;
			
			// tutorial
			UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
            EnterBattleInfo enterBattleInfo = UtilFunctions.GetBattleInfo();
			bHasScenario =  GameDataTable.Instance().HasScenario( enterBattleInfo.world, 
																	enterBattleInfo.difficult, 
																	enterBattleInfo.Act, 
																	enterBattleInfo.Stage, 
																	CScenarioClipData.SCENE_TYPE.POST);
			
			bool bDoScenario = false;
			if (bHasScenario)
				bDoScenario = firstClear;
			
			// When a scenario exists but this is not a first clear, the only effect is a
			// one-second delay before ResultProcess runs as usual.
			if (bHasScenario)
			{
				yield return new WaitForSeconds(1.0f); // wait for 1 seconds
				if (bDoScenario)
				{
					battleHud.SetBlackBoard(false);
					
					yield return new WaitForSeconds(1.0f); // wait for 1 seconds
			
					battleHud.enterStageScript.Initialize(battle.BATTLE_INFO.world, battle.BATTLE_INFO.Act, battle.BATTLE_INFO.Stage, battle.BATTLE_INFO.difficult, null, null, null, false, 0, null, true, false);
					
					// cache the post scenario.
					pendingResultInfo.info.bPending = true;
					// Marking bPending and keeping the object across the scenario's scene load
					// lets Initialize find it by its name, PendingResultInfo, and resume through
					// ResultProcess. The yield break means the result is not shown now.
					DontDestroyOnLoad(pendingResultInfo.gameObject);
					yield break;
				}
			}
		}
		else if(bWin == ResultScript.eRESULT.DRAW)
		{
			int need_group = 0x1;
			UtilFunctions.GetUIRoot().SendMessage("FadeGamePanel",need_group);
		}
		
		// The play data is passed on because the guild raid branch of ResultProcess reads its
		// damage fields; the resumed path in Initialize passes no play data.
		yield return StartCoroutine( ResultProcess(bWin, pendingResultInfo.info, playData) );
		yield return null;
	}
	
	/// <summary>
	/// Snapshots everything ResultProcess needs into a fresh GameObject named PendingResultInfo, so
	/// the result can survive a scenario scene and be shown later without the battle objects.
	/// </summary>
	private ResultPendingInfoComp BuildPendingResult(RewardInformation rewardInfo, bool bFirstDefeat, DungeonRankInfo rankInfo, int prevBestPlayTime)
	{
		Battle battle = UtilFunctions.GetBattleScript();
		
		// This name must match the GameObject.Find lookup in Initialize for a deferred result to
		// be resumed.
		GameObject newPendingResultInfo = new GameObject("PendingResultInfo");
		ResultPendingInfoComp newPendingComp = newPendingResultInfo.AddComponent<ResultPendingInfoComp>();
		newPendingComp.info.reward = rewardInfo;
		newPendingComp.info.players = new List<ResultPendingInfo.PLAYER_INFO>();
		// PlayTime is rounded to whole seconds, for example 83.6 becomes 84.
		newPendingComp.info.playTime = Mathf.RoundToInt( battle.PlayTime );
		// Any nonzero previous best play time from the leave callback turns on the best-score
		// marker.
		newPendingComp.info.playTimeBestScore = (prevBestPlayTime != 0);
		newPendingComp.info.bFirstDefeat = bFirstDefeat;
		newPendingComp.info.world = battle.BATTLE_INFO.world;
		newPendingComp.info.Act = battle.BATTLE_INFO.Act;
		newPendingComp.info.Stage = battle.BATTLE_INFO.Stage;
		newPendingComp.info.difficult = battle.BATTLE_INFO.difficult;
		
		// World boss parties come from playerInfo_worldbossMode; every other mode reads the
		// PlayerController on each entry of battle.Players.
		if (newPendingComp.info.world == WORLD_TYPE.WORLDBOSS)
		{
			if (battle.playerInfo_worldbossMode != null)
			{
				int count = battle.playerInfo_worldbossMode.Count;
				for (int i = 0; i < count; ++i)
				{
					ResultPendingInfo.PLAYER_INFO info = new ResultPendingInfo.PLAYER_INFO();
					info.id = battle.playerInfo_worldbossMode[i].statInfo.Id;
					info.vnum = battle.playerInfo_worldbossMode[i].statInfo.No;
					info.cnum = battle.playerInfo_worldbossMode[i].statInfo.Cnum;
					info.trans_level = battle.playerInfo_worldbossMode[i].statInfo.TRANSCE;
					info.trans_fusion_level = battle.playerInfo_worldbossMode[i].statInfo.LIMITBREAK;
					info.star_rate = battle.playerInfo_worldbossMode[i].statInfo.STAR_RATE;
					info.level = battle.playerInfo_worldbossMode[i].statInfo.LEVEL;
					info.bScenario = battle.playerInfo_worldbossMode[i].statInfo.scenarioHero;
					info.bFriend = battle.playerInfo_worldbossMode[i].bFriend;
					// EXP starts at 0. Only the player's own heroes, not scenario or friend
					// heroes, that are found in charInfo get their current EXP copied.
					info.exp = 0;
				
					if (info.bScenario == false && info.bFriend == false)
					{
						if (UserDataManager.Instance().charInfo != null && UserDataManager.Instance().charInfo.ContainsKey(info.id))
						{
							CharacterInformation charInfo = UserDataManager.Instance().charInfo[info.id];
							info.exp = charInfo.exp;
						}
					}
				
					newPendingComp.info.players.Add(info);
				}
			}
		} 
		else
		{
			// Each entry of battle.Players is expected to have a PlayerController; the loop does
			// not skip null entries the way BuildPlayData does.
			GameObject[] players = battle.Players;
			foreach (GameObject p in players)
			{
				PlayerController con = p.GetComponent<PlayerController>();
				ResultPendingInfo.PLAYER_INFO info = new ResultPendingInfo.PLAYER_INFO();
				info.id = con.characterInfo.Id;
				info.vnum = con.characterInfo.No;
				info.cnum = con.characterInfo.Cnum;
				info.trans_level = con.characterInfo.TRANSCE;
				info.trans_fusion_level = con.characterInfo.LIMITBREAK;
				info.star_rate = con.characterInfo.STAR_RATE;
				info.level = con.characterInfo.LEVEL;
				info.bScenario = con.characterInfo.scenarioHero;
				info.bFriend = con.Friend;
				info.exp = 0;
				
				if (info.bScenario == false && info.bFriend == false)
				{
					if (UserDataManager.Instance().charInfo != null && UserDataManager.Instance().charInfo.ContainsKey(info.id))
					{
						CharacterInformation charInfo = UserDataManager.Instance().charInfo[info.id];
						info.exp = charInfo.exp;
					}
				}
				
				newPendingComp.info.players.Add(info);
			}
		}
		
		// Without rank info the rank fields are left as they are; ResultProcess shows the rank-up
		// panel only for a nonzero rank.
		if (rankInfo != null)
		{
			newPendingComp.info.rank = rankInfo.rank;
			newPendingComp.info.rankTimespan = rankInfo.timespan;
		}
		
		return newPendingComp;
	}
	
	/// <summary>
	/// Fills the named children of RankUpObj. Each child lookup is checked, so a child that is
	/// missing is simply skipped.
	/// </summary>
	private void SetRankupInfo(ResultPendingInfo resultInfo)
	{
		UILabel rankNumberLabel = null;
		UILabel lastTimeScoreLabel = null;
		UILabel nameLabel = null;
		UITexture heroFace = null;
		UILabel stageNameLabel = null;
		UILabel titleNameLabel = null;
		UILabel descLabel = null;

		// The player's name is shown only when user info is loaded.
		if (UtilFunctions.GetChildComponentByName<UILabel>(RankUpObj, "Name", out nameLabel))
		{
			if (UserDataManager.Instance().userinfo != null)
				nameLabel.text = UserDataManager.Instance().userinfo.username;
		}
		// The face shown is the leader hero's, looked up by leaderHeroID in charInfo; the texture
		// is requested and then read straight back from the texture loader.
		if (UtilFunctions.GetChildComponentByName<UITexture>(RankUpObj, "User", out heroFace))
		{
			if (UserDataManager.Instance().userinfo != null && UserDataManager.Instance().charInfo != null)
			{
				if (UserDataManager.Instance().charInfo.ContainsKey(UserDataManager.Instance().userinfo.leaderHeroID))
				{
					CharacterInformation info = UserDataManager.Instance().charInfo[UserDataManager.Instance().userinfo.leaderHeroID];
					string faceHeroName = info.FACE;
					if (info.show_style != CostumeState.NONE)
						faceHeroName = info.FACE;
					
					UtilFunctions.GetTextureLoader().RequestHeroFace(faceHeroName);
					heroFace.mainTexture = UtilFunctions.GetTextureLoader().GetFace(faceHeroName);
				}
			}
		}
		
		// Rank and time span come from the rank info copied into the pending result by
		// BuildPendingResult.
		if (UtilFunctions.GetChildComponentByName<UILabel>(RankUpObj, "RankNumber", out rankNumberLabel))
		{
			rankNumberLabel.text = resultInfo.rank.ToString();
		}
		if (UtilFunctions.GetChildComponentByName<UILabel>(RankUpObj, "TimeLabel", out lastTimeScoreLabel))
		{
			lastTimeScoreLabel.text = FriendRankInfoSlot.MakeTimeSpanString(resultInfo.rankTimespan);
		}
		// The localization key is relaxed step by step until it exists. For example, DUNGEON Act 2
		// Stage 5 on HARD tries Text_Rank_StageName_DUNGEON_2_5_HARD, then _DUNGEON_2_0_HARD, then
		// _DUNGEON_0_0_HARD, and finally _DUNGEON_0_0_EASY. The last key is used whether or not it
		// exists.
		if (UtilFunctions.GetChildComponentByName<UILabel>(RankUpObj, "StageName", out stageNameLabel))
		{
			string locKey = string.Format("Text_Rank_StageName_{0}_{1}_{2}_{3}", resultInfo.world.ToString(), resultInfo.Act, resultInfo.Stage, resultInfo.difficult);
			if (Localization.Exists(locKey) == false)
			{
				locKey = string.Format("Text_Rank_StageName_{0}_{1}_{2}_{3}", resultInfo.world.ToString(), resultInfo.Act, 0, resultInfo.difficult);
			}
			if (Localization.Exists(locKey) == false)
			{
				locKey = string.Format("Text_Rank_StageName_{0}_{1}_{2}_{3}", resultInfo.world.ToString(), 0, 0, resultInfo.difficult);
			}
			if (Localization.Exists(locKey) == false)
			{
				locKey = string.Format("Text_Rank_StageName_{0}_{1}_{2}_{3}", resultInfo.world.ToString(), 0, 0, DUNGEON_DIFFICULTY.EASY);
			}
			
			stageNameLabel.text = Localization.Get(locKey);
		}
		if (UtilFunctions.GetChildComponentByName<UILabel>(RankUpObj, "RankDesc", out descLabel))
		{
			// The description uses the same four-step fallback as the stage name, with the
			// Text_Rank_Desc prefix.
			string locKey = string.Format("Text_Rank_Desc_{0}_{1}_{2}_{3}", resultInfo.world.ToString(), resultInfo.Act, resultInfo.Stage, resultInfo.difficult);
			if (Localization.Exists(locKey) == false)
			{
				locKey = string.Format("Text_Rank_Desc_{0}_{1}_{2}_{3}", resultInfo.world.ToString(), resultInfo.Act, 0, resultInfo.difficult);
			}
			if (Localization.Exists(locKey) == false)
			{
				locKey = string.Format("Text_Rank_Desc_{0}_{1}_{2}_{3}", resultInfo.world.ToString(), 0, 0, resultInfo.difficult);
			}
			if (Localization.Exists(locKey) == false)
			{
				locKey = string.Format("Text_Rank_Desc_{0}_{1}_{2}_{3}", resultInfo.world.ToString(), 0, 0, DUNGEON_DIFFICULTY.EASY);
			}
			
			descLabel.text = Localization.Get(locKey);
		}
		if (UtilFunctions.GetChildComponentByName<UILabel>(RankUpObj, "TitleName", out titleNameLabel))
		{
			// The title uses the same four-step fallback, with the Text_Rank_Title prefix.
			string locKey = string.Format("Text_Rank_Title_{0}_{1}_{2}_{3}", resultInfo.world.ToString(), resultInfo.Act, resultInfo.Stage, resultInfo.difficult);
			if (Localization.Exists(locKey) == false)
			{
				locKey = string.Format("Text_Rank_Title_{0}_{1}_{2}_{3}", resultInfo.world.ToString(), resultInfo.Act, 0, resultInfo.difficult);
			}
			if (Localization.Exists(locKey) == false)
			{
				locKey = string.Format("Text_Rank_Title_{0}_{1}_{2}_{3}", resultInfo.world.ToString(), 0, 0, resultInfo.difficult);
			}
			if (Localization.Exists(locKey) == false)
			{
				locKey = string.Format("Text_Rank_Title_{0}_{1}_{2}_{3}", resultInfo.world.ToString(), 0, 0, DUNGEON_DIFFICULTY.EASY);
			}
			
			titleNameLabel.text = Localization.Get(locKey);
		}
	}
	
	/// <summary>
	/// Shows the banner, then either hands off to the arena or world boss result script, or builds
	/// the standard panel: hero rows, reward slots, count-up labels, EXP bars and buttons. It ends
	/// either by repeating the stage (AutoBattle 0) or by showing the rewards and waiting for the
	/// player.
	/// </summary>
	private IEnumerator ResultProcess(ResultScript.eRESULT eWin, ResultPendingInfo resultInfo, UserPlayData playData = null)
	{
		// Both banner children are hidden first so that only the one chosen below is visible.
		BattleResultSceneObject.SetActive(true);
		BattleResultSceneWin.SetActive(false);
		BattleResultSceneLose.SetActive(false);
		if (eWin == ResultScript.eRESULT.WIN)
		{
			// rankup
			if (resultInfo.rank != 0)
			{
				// The rank-up panel is shown only if RankUpObj is assigned, and the win banner
				// waits until the panel has been deactivated.
				if (RankUpObj)
				{
					SetRankupInfo(resultInfo);
					RankUpObj.SetActive(true);
					while (RankUpObj.activeSelf)
						yield return null;
				}
			}
			
			BattleResultSceneWin.SetActive(true);
			yield return new WaitForSeconds(ResultPanelTimingWin);
		}
		else
		{
			// LOSE and DRAW both fall into this branch.
			BattleResultSceneLose.SetActive(true);
			yield return new WaitForSeconds(ResultPanelTimingLose);
		}
		
		// hide
		arenaResultScript.gameObject.SetActive(false);
		// All three result views are hidden first, and only the one that suits the world is turned
		// on below.
		worldBossResultScript.gameObject.SetActive(false);
		ResultWidgetObject.SetActive(false);
		
		// From this point the button handlers can act on this result, including for the arena and
		// world boss branches, which return early.
		currentResultInfo = resultInfo;
		// arena
		if (resultInfo.world == WORLD_TYPE.ARENA_OFFENSE
			|| resultInfo.world == WORLD_TYPE.ARENATWO
			|| resultInfo.world == WORLD_TYPE.GUILDARENA
            || resultInfo.world == WORLD_TYPE.FRIEND_BATTLE)
		{
			// ARENATWO is the only arena-type world here that does not clear the arena HP display.
			if (resultInfo.world == WORLD_TYPE.ARENA_OFFENSE
				|| resultInfo.world == WORLD_TYPE.GUILDARENA
				|| resultInfo.world == WORLD_TYPE.FRIEND_BATTLE)
				UtilFunctions.GetBattleScript().ArenaHPClear();
			
			if (TopMenuPanel != null)
			{
				TopMenuPanel.SetActive(true);
				MyInfoScript myInfoScript = TopMenuPanel.GetComponent<MyInfoScript>();
				if (myInfoScript != null)
				{
					myInfoScript.SetResultExpression(resultInfo.world);
				}
			}
			
			// The arena result script is initialized with the raw play data, which may be null
			// when the result was resumed from a scenario.
			arenaResultScript.gameObject.SetActive(true);
			arenaResultScript.Initialize(eWin, resultInfo, playData);
		
			// With ArenaBattleList at 0 after an offense battle, the battle list opens and may
			// start another arena fight automatically.
			if (resultInfo.world == WORLD_TYPE.ARENA_OFFENSE && PlayerPrefsScript.GetInt("ArenaBattleList", 0) == 0)
			{
				BattleList.SetActive(true);
				yield return StartCoroutine( BattleList.GetComponent<ArenaScript>().InitializeInfos2(true));
				
				if (BattleList.GetComponent<ArenaScript>().bAutoArenaInit)
				{
					// wait
					GameObject loading = UtilFunctions.GetLoadingProgress(0);
					// GetLoadingProgress is called for its loading screen, and there is a
					// half-second pause before the automatic arena battle begins.
					yield return new WaitForSeconds(0.5f);
				
					bool bPlay = false;
					bool bIngame = true;
					yield return StartCoroutine( BattleList.GetComponent<ArenaScript>().ArenaAutoBattleIE(bIngame, delegate(bool r) {bPlay = r;}, loading) );
					// If the automatic battle starts, the repeat count rises and the loading
					// screen is removed; if it does not, ArenaBattleList is set to 1 and the
					// auto-stop button is hidden.
					if (bPlay)
					{
						AutoRepeatInfo.PlayRepeatCount++;
						loading.SendMessage("SetDestroy");
					}
					else
					{
						// turn off
						PlayerPrefsScript.SetInt("ArenaBattleList", 1);
						UIBattleHUD hud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
						if (hud != null)
						{
							hud.SetAutoStopButton(false);
						}
					}
				}
				else
				{
					// When the battle list is not in auto mode, ArenaBattleList is set to 1, so
					// the list is not opened again after the next offense battle.
					PlayerPrefsScript.SetInt("ArenaBattleList", 1);
				}
			}
			
			yield break;
		}
		else if(resultInfo.world == WORLD_TYPE.WORLDBOSS)
		{
			// World boss results use their own script, which is given the accumulated damage from
			// the battle.
			if (TopMenuPanel != null)
			{
				TopMenuPanel.SetActive(true);
				MyInfoScript myInfoScript = TopMenuPanel.GetComponent<MyInfoScript>();
				if (myInfoScript != null)
				{
					myInfoScript.SetResultExpression(resultInfo.world);
				}
			}
			
			long damage = UtilFunctions.GetBattleScript().accumulationDamage;
			worldBossResultScript.gameObject.SetActive(true);
			worldBossResultScript.Initialize(eWin, resultInfo, playData, damage);
			
			yield break;
		}
		
		// Standard result panel for all remaining worlds.
		ResultWidgetObject.SetActive(true);
		
		// All buttons are hidden until the EXP bars finish; SetResultButtons shows the ones that
		// apply.
		nextStageButton.gameObject.SetActive( false );
		prevStageButton.gameObject.SetActive( false );
		replayButton.gameObject.SetActive( false );
		mapButton.gameObject.SetActive( false );
		EqupmentButton.gameObject.SetActive( false );
		battleReportButton.gameObject.SetActive( false );
		townButton.gameObject.SetActive( false );

		TopMenuPanel.SetActive( false );
		
		// Labels start at zero because the count-up loop below raises them to their final values.
		PlayTimeLabel.text = "00:00";
		ExpLabel.text = "0";
		Coin.text = "0";
		guildScoreLabel.text = "0";
		if (PlayTimeBestScoreObj)
			PlayTimeBestScoreObj.SetActive(false);
		
		// With no reward, the method stops here, leaving the panel with every button hidden and
		// the labels at zero.
		if (resultInfo.reward == null)
			yield break;
				
		// A loading indicator covers the slot creation and is removed once the reward slots and
		// the stage name are in place.
		GameObject load = UtilFunctions.GetLoadingProgress(0);
		
		// create heroes
		HeroLevelupSlot[] levelSlots = new HeroLevelupSlot[6];
		// Both arrays are indexed by party position and hold six entries, so any players past the
		// sixth are not shown. levelSlots stays null where there is no player, and both later
		// loops skip those nulls.
		int[] charPrevLevels = new int[6];
		heroBaseSlot.gameObject.SetActive(true);
		for (int i = 0; i < 6; ++i)
		{
			if ( i < resultInfo.players.Count )
			{
				ResultPendingInfo.PLAYER_INFO pi = resultInfo.players[i];
				
				GameObject newInst = UtilFunctions.MakeClone(heroBaseSlot.gameObject);
				HeroSlot newHeroSlot = newInst.GetComponent<HeroSlot>();
				HeroLevelupSlot newHeroLevelupSlot = newInst.GetComponent<HeroLevelupSlot>();
				
				// The player's own heroes found in charInfo are shown from live data, and their
				// bar gains reward.EXP. Own heroes missing from charInfo fall back to the
				// snapshot, and friend or scenario heroes get a zero-EXP bar and the friend or
				// scenario icon.
				if (pi.bScenario == false && pi.bFriend == false)
				{
					if (UserDataManager.Instance().charInfo != null && UserDataManager.Instance().charInfo.ContainsKey(pi.id))
					{
						CharacterInformation charInfo = UserDataManager.Instance().charInfo[pi.id];
						newHeroSlot.Initialize(charInfo);
						newHeroLevelupSlot.Initialize(charInfo.star_rate, charInfo.level, charInfo.exp, resultInfo.reward.EXP, charInfo.trans_level, charInfo.trans_fusion_level);
						// The level before the reward is kept so that the max-level check after
						// the bars finish can tell which heroes reached MAX_LEVEL in this battle.
						charPrevLevels[i] = charInfo.level;
					}
					else
					{
						newHeroSlot.Initialize(pi.vnum, pi.level, pi.star_rate, true, false, false, false, 0, 0, 0);
						newHeroLevelupSlot.Initialize(pi.vnum, pi.level, pi.exp, 100, 0, 0);
						charPrevLevels[i] = pi.level;
					}
				}
				else
				{
					CharacterInformation newCharInfo = new CharacterInformation();
					newCharInfo.vnum = pi.vnum;
					newCharInfo.cnum = pi.cnum;
					newCharInfo.trans_level = pi.trans_level;
					newCharInfo.star_rate = pi.star_rate;
					newCharInfo.level = pi.level;
					newCharInfo.trans_fusion_level = pi.trans_fusion_level;
					
					newHeroSlot.Initialize(newCharInfo);
					newHeroLevelupSlot.Initialize(pi.star_rate, pi.level, 0, 0, 0, 0);
					newHeroSlot.SetFriendOrScenarioIcon(true);
					charPrevLevels[i] = pi.level;
				}
				
				levelSlots[i] = newHeroLevelupSlot;
			}
		}//endof::for
		// The template is hidden before Reposition so the grid lays out only the clones.
		heroBaseSlot.gameObject.SetActive(false);
		heroGrid.Reposition();
		
		// Example: a three-hero party uses heroes_4_width, and a five-hero party uses
		// heroes_5_width.
		if (resultInfo.players.Count <= 4)
		{
			heroes_bg_widget.width = heroes_4_width;
		}
		else
		{
			heroes_bg_widget.width = heroes_5_width;
		}
					
		InitializeRewardSlot(resultInfo);

		if (battleSceneName != null)
		{
			// A stage with no name key clears the label text instead of localizing.
			string stageKey = GameDataTable.Instance().GetStageName(resultInfo.world, resultInfo.Act, resultInfo.Stage, resultInfo.difficult);
			if ( !string.IsNullOrEmpty(stageKey) )
			{
				battleSceneName.key = stageKey;
				battleSceneName.SendMessage("OnLocalize");
			}
			else
			{
				battleSceneName.GetComponent<UILabel>().text = string.Empty;
			}
		}
		
		load.SendMessage("SetDestroy");
		
		// The battle log is saved once the panel content exists, before the animations run.
		UserDataManager.Instance().SaveBattleLog();
	
		yield return null;
	

		float coinTime = 0.0f;
		
		// EXP is counted only for the player's own heroes. Example: reward.EXP 120 with three own
		// heroes in a five-hero party gives a total of 360.
		int realPlayerCounts = 0;
		foreach (ResultPendingInfo.PLAYER_INFO p in resultInfo.players)
		{
			if (p.bScenario == false && p.bFriend == false)
				++realPlayerCounts;
		}
		int totalEXP = resultInfo.reward.EXP * realPlayerCounts;

		// guild score update
		int guildScore = resultInfo.reward.GuildContribution;
		bool bGuildScore = false;
		// Shown only when the player belongs to a guild (guildId nonzero) and the reward gives a
		// nonzero contribution.
		if (UserDataManager.Instance().userinfo.guildId != 0 && guildScore != 0)
		{
			bGuildScore = true;
		}
			
		guildScoreContainer.SetActive(bGuildScore);
		
		// Best-time marker from BuildPendingResult: on when the previous best play time was
		// nonzero.
		if (PlayTimeBestScoreObj)
			PlayTimeBestScoreObj.SetActive(resultInfo.playTimeBestScore);
		
		bool bGuildRaidTotalDamage = false;
		int totalDamageScore = 0;
		// Guild raid and practice show the total damage instead of gold and EXP. playData is
		// dereferenced here, so this path needs the play data from OpenResultProcess.
		if (resultInfo.world == WORLD_TYPE.GUILDRAID
			|| resultInfo.world == WORLD_TYPE.GUILDPRACTICE
			|| resultInfo.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
		{
			if (totalDamageScoreLabel)
			{
				totalDamageScoreLabel.gameObject.transform.parent.gameObject.SetActive(true);
				totalDamageScoreLabel.text = "0";
				
				bGuildRaidTotalDamage = true;
				// The total is the sum of the HP removed from the boss and the four elites, as
				// computed in BuildPlayData.
				totalDamageScore = (playData.BOSS + playData.ELITE_1 + playData.ELITE_2 + playData.ELITE_3 + playData.ELITE_4);
				
				Coin.gameObject.transform.parent.gameObject.SetActive(false);
				ExpLabel.gameObject.transform.parent.gameObject.SetActive(false);
			}
		}
		else
		{
			// Every other world hides the damage row and makes sure the gold and EXP rows are
			// visible.
			if (totalDamageScoreLabel)
			{
				totalDamageScoreLabel.gameObject.transform.parent.gameObject.SetActive(false);
			}
			
			Coin.gameObject.transform.parent.gameObject.SetActive(true);
			ExpLabel.gameObject.transform.parent.gameObject.SetActive(true);
		}
		
		// The battle info scroll view and grid are reset before the animation starts.
		battleInfoScrollView.ResetPosition();
		battleInfoGrid.Reposition();
		
		// Count-up loop, one step per frame. Mathf.Lerp clamps its factor to 0 to 1, and the int
		// cast truncates. Example: with CoinLengthT 1.0 and GOLD 500, after 0.3 seconds the label
		// reads 150.
		while(true)
		{
			if(coinTime < CoinLengthT)
			{				
				coinTime += Time.deltaTime;
				
				if (bGuildScore)
				{
					guildScoreLabel.text = ( (int)Mathf.Lerp( 0, guildScore, coinTime / CoinLengthT ) ).ToString();
				}
				
				if (bGuildRaidTotalDamage)
				{
					totalDamageScoreLabel.text = ( (int)Mathf.Lerp( 0, totalDamageScore, coinTime / CoinLengthT ) ).ToString();
				}
				else
				{
					Coin.text = ( (int)Mathf.Lerp( 0, resultInfo.reward.GOLD, coinTime / CoinLengthT ) ).ToString();
					ExpLabel.text = ( (int)Mathf.Lerp( 0, totalEXP, coinTime / CoinLengthT ) ).ToString();
				}
				
				// Play time is interpolated in seconds and then split. Example: 83 seconds gives 1
				// minute and 23 seconds, shown as 01:23.
				float playTimeSeconds = Mathf.Lerp(0, resultInfo.playTime, coinTime / CoinLengthT);
				int minutes = (int)(playTimeSeconds / 60.0f);
				int seconds = (int)(playTimeSeconds % 60.0f);
				string curTime = string.Format("{0:D2}:{1:D2}", minutes, seconds);
				PlayTimeLabel.text = curTime.ToString();
				
				yield return null;
			}
			else
			{
				// Last step: the exact final values are written so that truncation in the lerp
				// never leaves a label short.
				coinTime = CoinLengthT;
				
				Coin.text = resultInfo.reward.GOLD.ToString() ;
				ExpLabel.text = totalEXP.ToString();
				if (bGuildScore)
				{
					guildScoreLabel.text = guildScore.ToString();
				}
				
				float playTimeSeconds = resultInfo.playTime;
				int minutes = (int)(playTimeSeconds / 60.0f);
				int seconds = (int)(playTimeSeconds % 60.0f);
				string curTime = string.Format("{0:D2}:{1:D2}", minutes, seconds);
				PlayTimeLabel.text = curTime.ToString();
				
				break;
			}
		}
		
		// The EXP bars start only after the count-up has finished.
		foreach (HeroLevelupSlot h in levelSlots)
		{
			if (h == null)
				continue;
			h.Play();
		}
		
		// save the level.		
		foreach (ResultPendingInfo.PLAYER_INFO pi in resultInfo.players)
		{
			// Scenario and friend heroes are skipped; only the player's own heroes found in
			// charInfo have reward.EXP pushed into their local record.
			if (pi.bScenario)
				continue;
			if (pi.bFriend)
				continue;
			
			long id = pi.id;
			if (UserDataManager.Instance().charInfo != null && UserDataManager.Instance().charInfo.ContainsKey(id))
			{
				CharacterInformation charInfo = UserDataManager.Instance().charInfo[id];
				charInfo.PushExp(resultInfo.reward.EXP);
			}
		}
		
		
		// level up result
		yield return StartCoroutine(UserDataManager.Instance().GetCharacterInfo());
		
		// The loop waits frame by frame until every bar that exists reports COMPLETED; it always
		// runs at least once, so there is at least one frame of delay.
		bool bEndLevelUp = true;
		do
		{
			bEndLevelUp = true;
			foreach (HeroLevelupSlot h in levelSlots)
			{
				if (h == null)
					continue;
				if (h.COMPLETED == false)
					bEndLevelUp = false;
			}
			yield return null;
		} while (bEndLevelUp == false);
		
		// set the buttons.
		SetResultButtons(eWin);

		// tutorial
		CheckTutorialLockIcons();
		// Buttons become visible through SetResultButtons but are disabled here; the repeat or
		// manual branch below enables them again.
		nextStageButton.enabled = false;
		prevStageButton.enabled = false;
		replayButton.enabled = false;
		mapButton.enabled = false;
		EqupmentButton.enabled = false;
		battleReportButton.enabled = false;
		townButton.enabled = false;
		foreach (TutorialGuideMaker maker in TutorialGuildMakers)
		{
			maker.Initialize();
		}
		
		// item count update.
		if (resultInfo.world == WORLD_TYPE.GUERILLA)
		{
			// Guerilla world info is fetched again after the rewards are applied.
			yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(WORLD_TYPE.GUERILLA));
		}

		UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
		// The three clauses reduce to: AutoBattle nonzero, or PopupIgnore nonzero, or HeroMaxLevel
		// zero. The max-level check is skipped only while AutoBattle is 0, PopupIgnore is 0 and
		// HeroMaxLevel is nonzero.
		if (PlayerPrefsScript.GetInt("AutoBattle", 0) != 0
			|| (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0 && PlayerPrefsScript.GetInt("PopupIgnore", 0) != 0)
			|| (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0 && PlayerPrefsScript.GetInt("HeroMaxLevel", 0) == 0))
		{
			// Heroes that reached max level in this battle are split by trans_level: 0 goes to the
			// reward list and any other value goes to the notice list.
			bool bAchieve = false;
			bool bMaxLevelTransHero = false;
			List<CharacterInformation> maxLevelRewardCharInfo = new List<CharacterInformation>();
			List<CharacterInformation> maxLevelTransCharInfo = new List<CharacterInformation>();
			for (int i = 0; i < 6; ++i)
			{
				if (i < resultInfo.players.Count)
				{
					ResultPendingInfo.PLAYER_INFO pi = resultInfo.players[i];
					if (pi.bScenario == false && pi.bFriend == false && UserDataManager.Instance().charInfo.ContainsKey(pi.id))
					{
						CharacterInformation charInfo = UserDataManager.Instance().charInfo[pi.id];
						// Reached in this battle means the level recorded before the reward was
						// below MAX_LEVEL and the refreshed level now equals it.
						if (charPrevLevels[i] < charInfo.MAX_LEVEL && charInfo.MAX_LEVEL == charInfo.LEVEL)
						{
							if (charInfo.trans_level == 0)
							{
								bAchieve = true;	
								maxLevelRewardCharInfo.Add(charInfo);
							}
							else
							{
								bMaxLevelTransHero = true;
								maxLevelTransCharInfo.Add(charInfo);
							}
						}
					}
				}
			}
			
			// Either list setting AutoBattle to 1 ends the repeat, so the AutoBattle 0 check
			// further down takes the manual branch.
			if (bAchieve)
			{
				if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0)
				{
					PlayerPrefsScript.SetInt("AutoBattle", 1);
					battleHud.SetAutoStopButton(false);
				}
				
				// With one hero the message names that hero. With more, it names the first and
				// gives the count of the rest; for example, three heroes give the first name and
				// 2.
				if (maxLevelRewardCharInfo.Count == 1)
				{
					string msg = Localization.Get("Text_MaxLevelReward");
					int totalReward = GameDataTable.Instance().GetMaxLevelTotalReward(maxLevelRewardCharInfo);
					string heroName = Localization.Get(maxLevelRewardCharInfo[0].proto.NAME);
					yield return MessageBox.ShowOk(string.Format(msg, heroName, totalReward.ToString()), delegate(bool r){});
				}
				else
				{
					string msg = Localization.Get("Text_MaxLevelReward2");
					int totalReward = GameDataTable.Instance().GetMaxLevelTotalReward(maxLevelRewardCharInfo);
					string heroName = Localization.Get(maxLevelRewardCharInfo[0].proto.NAME);
					yield return MessageBox.ShowOk(string.Format(msg, heroName, (maxLevelRewardCharInfo.Count-1), totalReward.ToString()), delegate(bool r){});
				}
				
				// Mail info is refreshed after the max-level reward message, and the mail badge on
				// the top menu is updated.
				yield return StartCoroutine(UserDataManager.Instance().UpdateMailInfo());
				TopMenuMailNotify.SetActive(UserDataManager.Instance().hasNewMailEvent);
			}
			
			if (bMaxLevelTransHero)
			{
				if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0)
				{
					PlayerPrefsScript.SetInt("AutoBattle", 1);
					battleHud.SetAutoStopButton(false);
				}
				
				if (maxLevelTransCharInfo.Count == 1)
				{
					string heroName = Localization.Get(maxLevelTransCharInfo[0].proto.NAME);
					yield return MessageBox.ShowOk(Localization.Format("Text_MaxLevelNotice", heroName), delegate(bool r){});
				}
				else
				{
					string heroName = Localization.Get(maxLevelTransCharInfo[0].proto.NAME);
					yield return MessageBox.ShowOk(Localization.Format("Text_MaxLevelNotice2", heroName, (maxLevelTransCharInfo.Count-1)), delegate(bool r){});
				}
			}
		}
				
		// This is read again after the max-level block, which may have set it to 1.
		if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0)
		{
			// The repeat statistics in AutoRepeatInfo grow with each repeated battle; the manual
			// branch clears them.
			AutoRepeatInfo.PlayRepeatCount++;

			if (eWin == ResultScript.eRESULT.WIN)
			{
				AutoRepeatInfo.PlayRepeatWin++;
			}

			if (resultInfo.reward != null)
			{
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.ARENA_KEY, resultInfo.reward.ARENA_COST);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.CASH, resultInfo.reward.CASH);
				// Keys from the dungeon and keys granted by runes are added together as one KEY
				// reward.
				int key = resultInfo.reward.DUNGEON_COST + resultInfo.reward.DUNGEON_COST_BY_RUNE;
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.KEY, key);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.FRIENDSHIP, resultInfo.reward.FRIENDSHIP);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.GOLD, resultInfo.reward.GOLD);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.GOLDEN_TICKET, resultInfo.reward.GOLDEN_TICKET);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.HONOR, resultInfo.reward.HONOR);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL, resultInfo.reward.NORMAL_SCROLL);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.RARE_SCROLL, resultInfo.reward.RARE_SCROLL);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.SOUL_COIN, resultInfo.reward.SOUL_COIN);	
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.EVENT_ITEM_00, resultInfo.reward.EVENT_ITEM_00);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.EVENT_ITEM_01, resultInfo.reward.EVENT_ITEM_01);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.EVENT_ITEM_02, resultInfo.reward.EVENT_ITEM_02);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.EVENT_ITEM_03, resultInfo.reward.EVENT_ITEM_03);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.EVENT_ITEM_04, resultInfo.reward.EVENT_ITEM_04);
				AutoRepeatInfo.AddReward(CSDataLibrary.REWARD_TYPE.EVENT_ITEM_05, resultInfo.reward.EVENT_ITEM_05);
				
				if (resultInfo.reward.HERO != null)
				{
					foreach (CharacterInformation hero in resultInfo.reward.HERO)
					{
						AutoRepeatInfo.AddHeroReward(hero);
					}
				}				

				if (resultInfo.reward.ITEM != null)
				{
					foreach (NewItemInformation item in resultInfo.reward.ITEM)
					{
						AutoRepeatInfo.AddItemReward(item);
					}
				}				
				
				if (resultInfo.reward.GRINDER != null)
				{
					foreach (GrinderInformation grinder in resultInfo.reward.GRINDER)
					{
						AutoRepeatInfo.AddGrinderReward(grinder);
					}
				}
				
				if (resultInfo.reward.RUNE != null)
				{
					foreach (RuneInformation rune in resultInfo.reward.RUNE)
					{
						AutoRepeatInfo.AddRuneReward(rune);
					}
				}	
				
				// A gem key is split on '_'. The first part, upper-cased and prefixed with GEM_,
				// must name a REWARD_TYPE member or Enum.Parse throws, and the second part is
				// passed through as text. Example: a key abc_3 gives GEM_ABC and 3.
				if (resultInfo.reward.GEM != null)
				{
					foreach (KeyValuePair<string, int> gem in resultInfo.reward.GEM)
					{
						string[] parsed_gem = gem.Key.Split('_');
						CSDataLibrary.REWARD_TYPE reward_type = (CSDataLibrary.REWARD_TYPE)System.Enum.Parse(typeof(CSDataLibrary.REWARD_TYPE), "GEM_" + parsed_gem[0].ToUpper());
						
						AutoRepeatInfo.AddGemReward(reward_type, parsed_gem[1], gem.Value);
					}
				}		
			}

			// The buttons are enabled again so the player can still act while the repeat checks
			// below run.
			nextStageButton.enabled = true;
			prevStageButton.enabled = true;
			replayButton.enabled = true;
			mapButton.enabled = true;
			EqupmentButton.enabled = true;
			battleReportButton.enabled = true;
			townButton.enabled = true;
			
			// key check!!
			UserInfo userinfo = UserDataManager.Instance().userinfo;
			// With less gold than the auto-battle requirement for this difficulty, a message is
			// shown and the method ends without starting another battle.
			if (userinfo.gold < Constants.GetAutoBattleNeedGold(resultInfo.difficult))
			{
				yield return MessageBox.ShowOk("Text_NotEnoughGold", delegate(bool _) {});
				yield break;
			}
							
			// The reward table row decides which stage is checked for access and what key cost is
			// compared below.
			WorldDungeonRewardData currentInfo = GameDataTable.Instance()
				.GetStageRewardInfo(resultInfo.world, resultInfo.Act, resultInfo.Stage, resultInfo.difficult);			

			// With PopupIgnore set, the level-up result, event completion UI and quest popup are
			// still shown, and each of them can stop the repeat by setting AutoBattle to 1.
			if (PlayerPrefsScript.GetInt("PopupIgnore", 0) != 0)
			{
				yield return StartCoroutine(UserDataManager.Instance().LevelUpResult());
				
				if (UserDataManager.Instance().bLevelUpState)
				{
					PlayerPrefsScript.SetInt("AutoBattle", 1);
				}
				
				// assert package check
				EventUtility.CheckDisplayEventCompleteUI();
				while (EventCompleteScript.IsDisplaying)
					yield return null;
				
				
				GameObject questCompletePopup = null;
				// Only the last completed quest is checked, and only when it is not a MISSION
				// quest. It is removed from the list before its popup opens so it is not shown
				// again.
				if (UserDataManager.Instance().completedQuestInfos != null && UserDataManager.Instance().completedQuestInfos.Count > 0)
				{
					List<QuestInformation> completeQuests = UserDataManager.Instance().completedQuestInfos;
					QuestInformation quest = completeQuests[completeQuests.Count-1];
					if (quest.proto.category != QUEST_CATEGORY.MISSION)
					{
						UserDataManager.Instance().completedQuestInfos.Remove(quest);
						questCompletePopup = UtilFunctions.CreateQuestCompletePopup(quest);
						PlayerPrefsScript.SetInt("AutoBattle", 1);
					}
				}
				
				if (questCompletePopup != null)
				{
					while (questCompletePopup.activeSelf)
						yield return null;
				}

				// Any popup above that switched AutoBattle to 1 ends the repeat here.
				if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 1)
				{
					battleHud.SetAutoStopButton(false);
					yield break;
				}
			}
			
			// Chapter rewards are checked while ChapterFinish is 0; ProcessChapterReward may set
			// AutoBattle to 1 when it shows a popup.
			if (PlayerPrefsScript.GetInt("ChapterFinish", 0) == 0)
			{
				yield return StartCoroutine( ProcessChapterReward() );
				if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 1)
				{
					battleHud.SetAutoStopButton(false);
					yield break;
				}
			}

			// hero, item count node
			if (UserDataManager.Instance().HasHeroFull)
			{
				// A full hero, item or rune inventory stops the repeat after one message each,
				// checked in that order.
				yield return MessageBox.ShowOk("Text_HeroFull_Message", delegate(bool _) {});
				battleHud.SetAutoStopButton(false);
				PlayerPrefsScript.SetInt("AutoBattle", 1);
				yield break;
			}
			
			if (UserDataManager.Instance().HasItemFull)
			{
				yield return MessageBox.ShowOk("Text_ItemFull_Message", delegate(bool _) {});
				battleHud.SetAutoStopButton(false);
				PlayerPrefsScript.SetInt("AutoBattle", 1);
				yield break;
			}
			
			if (UserDataManager.Instance().HasRuneFull)
			{
				yield return MessageBox.ShowOk("Text_RuneFull_Message", delegate(bool _) {});
				battleHud.SetAutoStopButton(false);
				PlayerPrefsScript.SetInt("AutoBattle", 1);
				yield break;
			}
						
			
			// If the stage from the reward table has no stage info for this player, it cannot be
			// entered and the repeat stops.
			StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(  currentInfo.world,
																  currentInfo.act,
																  currentInfo.stage,
																  currentInfo.difficulty);
			Debug.Log("[ResultProcess] world = " + currentInfo.world + " chapter = " + currentInfo.act + " stage = " + currentInfo.stage + "difficult = " + currentInfo.difficulty.ToString());

			if( stageInfo == null )
			{
				yield return MessageBox.ShowOk("TEXT_DUNGEON_NOTENTER", delegate(bool _) {});
				battleHud.SetAutoStopButton(false);
				PlayerPrefsScript.SetInt("AutoBattle", 1);
				yield break;
			}
			
			// With BattleFail at 0, a loss stops the repeat and shows the defeat panel when that
			// panel applies.
			if (PlayerPrefsScript.GetInt("BattleFail", 0) == 0 && eWin == ResultScript.eRESULT.LOSE)
			{
				yield return StartCoroutine(OpenDefeatPanel(resultInfo.bFirstDefeat));
				battleHud.SetAutoStopButton(false);
				PlayerPrefsScript.SetInt("AutoBattle", 1);
				yield break;
			}
			
			string not_enough_str = string.Empty;
			MessageBox.PopupType type;
			// CheckDungeonCost returns false when the entry cost cannot be paid, and writes out
			// the message to show.
			bool not_enough_cost = !UtilFunctions.CheckDungeonCost(resultInfo.world, resultInfo.Act, resultInfo.Stage, resultInfo.difficult, out not_enough_str, out type);
			if( not_enough_cost )
			{
				// Guerilla stages with no guerilla cost left always stop, whatever KeyNotEnough
				// holds.
				if (currentInfo.world == WORLD_TYPE.GUERILLA &&	userinfo.guerillaCost <= 0)
				{
					yield return MessageBox.ShowOk("Text_GuerillaDungeon_NotCost", delegate(bool _) {});
					battleHud.SetAutoStopButton(false);
					PlayerPrefsScript.SetInt("AutoBattle", 1);
					yield break;
				}
				
				// Golden cat stages, or a KeyNotEnough preference of 0, stop with the cost message
				// instead of waiting.
				if (currentInfo.world == WORLD_TYPE.GOLDENCAT || PlayerPrefsScript.GetInt("KeyNotEnough", 0) == 0 )
				{
					yield return MessageBox.ShowOk(not_enough_str, delegate(bool _) {});
					battleHud.SetAutoStopButton(false);
					PlayerPrefsScript.SetInt("AutoBattle", 1);
					yield break;
				}
				
				// Otherwise the method waits for keys with a tooltip on screen. Costs are
				// simulated locally every frame while currentInfo.cost is above dungeonCost. Once
				// the local count is high enough, info is fetched again and the cost checked
				// again, with 5-second gaps between failed rechecks. The tooltip is removed only
				// when a recheck passes.
				if (PlayerPrefsScript.GetInt("KeyNotEnough", 0) != 0)
				{
					GameObject waiting = UtilFunctions.CreateTooltipBox(new Vector3(transform.position.x, transform.position.y - 0.5f, transform.position.z), Localization.Get("Text_AutoBattle_Message_StandbyKey"), false, false, 0, 1.0f, 5.0f);
					while(true)
					{
						// polling
						if (currentInfo.cost > userinfo.dungeonCost)
						{
							UserDataManager.Instance().SimultedUpdateCosts();
							
							yield return null;
							continue;
						}
						
						yield return StartCoroutine( UserDataManager.Instance().UpdateInfo() );
						
						MessageBox.PopupType popupType;
						bool bRetryCheck = UtilFunctions.CheckDungeonCost(resultInfo.world, resultInfo.Act, resultInfo.Stage, resultInfo.difficult, out not_enough_str, out popupType);
						if (bRetryCheck)
						{
							if (waiting)
							{
								waiting.SetActive(false);
								Destroy(waiting);
							}
							break;
						}
						
						yield return new WaitForSeconds( 5.0f );
					}
				}
			}

			// The loading screen stays up until the party panel is ready to enter the dungeon.
			GameObject loadingProgress = UtilFunctions.GetLoadingProgress(0);
			
			// new dungeon ready
			OnRepeat();
			// OnRepeat is called with no button, so the party panel is opened with
			// ignoreAutoBattle false.
			battleHud.SetAutoStopButton(false);
			
			// wait for loading!!
			if (partyScript == null)
			{
				// partyScript is checked right after OnRepeat. If the party panel has not been
				// created by then (OnRepeat returned early, or its coroutine yielded before
				// creating the panel), the loading screen is just removed.
				loadingProgress.SendMessage("SetDestroy");
			}
			else
			{
				// Once the party script reports bAutoReady, the next battle is entered directly.
				while(partyScript.bAutoReady == false)
				{
					yield return null;
				}
				loadingProgress.SendMessage("SetDestroy");
				partyScript.OnEnterDungeon();
			}
		}
		else
		{
			// Manual branch: the accumulated repeat statistics are cleared, and the tutorial is
			// told about the result and the reward popups around PopupReward.
			AutoRepeatInfo.Clear();

			UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_BATTLE_RESULT);
			UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_BATTLE_REWARD_POPUP_OPEN);
			yield return StartCoroutine(PopupReward(resultInfo.reward, Localization.Get("Text_Reward_Loot"), resultInfo));
			UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_BATTLE_REWARD_POPUP_CLOSE);
			
			string local_Str;
			// The level-up result is shown only when the ETC tutorial lock is off.
			if (!TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out local_Str))
			{
				yield return StartCoroutine(UserDataManager.Instance().LevelUpResult());
			}
			
			yield return StartCoroutine( ProcessChapterReward() );
			
			// Buttons are enabled only after the reward popups and chapter reward have finished.
			replayButton.enabled = true;
			nextStageButton.enabled = true;
			prevStageButton.enabled = true;						
			mapButton.enabled = true;
			EqupmentButton.enabled = true;
			battleReportButton.enabled = true;
			townButton.enabled = true;
			
			EventUtility.CheckDisplayEventCompleteUI();
			while (EventCompleteScript.IsDisplaying)
				yield return null;


			// Same last-quest rule as the repeat branch, except that it does not change
			// AutoBattle.
			GameObject questCompletePopup = null;
			if (UserDataManager.Instance().completedQuestInfos != null && UserDataManager.Instance().completedQuestInfos.Count > 0)
			{
				List<QuestInformation> completeQuests = UserDataManager.Instance().completedQuestInfos;
				QuestInformation quest = completeQuests[completeQuests.Count-1];
				if (quest.proto.category != QUEST_CATEGORY.MISSION)
				{
					UserDataManager.Instance().completedQuestInfos.Remove(quest);
					questCompletePopup = UtilFunctions.CreateQuestCompletePopup(quest);
				}
			}
			
			if (questCompletePopup != null)
			{
				while (questCompletePopup.activeSelf)
					yield return null;
			}
			
			// In this branch a loss always goes through OpenDefeatPanel, with no BattleFail check;
			// that method still decides whether the panel actually shows.
			if (eWin == ResultScript.eRESULT.LOSE)
			{
				yield return StartCoroutine(OpenDefeatPanel(resultInfo.bFirstDefeat));
				battleHud.SetAutoStopButton(false);
			}
		}
	}
	
	/// <summary>
	/// Every icon starts hidden. The next-stage lock is shown while any of Tutor_3, Tutor_5 or
	/// Tutor_7 holds, and the next-area recommendation is shown in other tutorial states.
	/// </summary>
	protected void CheckTutorialLockIcons()
	{
		ReplayLockIcon.SetActive(false);
		PreviousLockIcon.SetActive(false);
		EquipLockIcon.SetActive(false);
		NextLockIcon.SetActive(false);
		nextAreaRecommend.SetActive(false);
		
		if (TutorialScript.CheckCondition("Tutor_3") 
			|| TutorialScript.CheckCondition("Tutor_5") 
			|| TutorialScript.CheckCondition("Tutor_7"))
		{
			NextLockIcon.SetActive(true);
		}
		else if (TutorialScript.IsInTutorials)
		{
			nextAreaRecommend.SetActive(true);
		}
		
		// The equipment lock is shown for Tutor_5 or for an active ETC tutorial lock.
		if (TutorialScript.CheckCondition("Tutor_5"))
		{
			EquipLockIcon.SetActive(true);
		}
		
		string str = null;
		if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out str))
		{
			EquipLockIcon.SetActive(true);
		}
	}
	
	
	/// <summary>
	/// Decides which result buttons are visible from currentResultInfo, so ResultProcess must have
	/// set it first.
	/// </summary>
	protected void SetResultButtons(ResultScript.eRESULT eWin)
	{
		mapButton.gameObject.SetActive( true );
		townButton.gameObject.SetActive( true );
		
		// These five worlds have no replay or stage navigation; the others show replay, and
		// previous and next depend on which neighbouring stages exist.
		if( currentResultInfo.world != WORLD_TYPE.ARENA_OFFENSE
			&& currentResultInfo.world != WORLD_TYPE.FRIEND_BATTLE
			&& currentResultInfo.world != WORLD_TYPE.GUILDRAID
			&& currentResultInfo.world != WORLD_TYPE.GUILDPRACTICE
			&& currentResultInfo.world != WORLD_TYPE.GUILDPRACTICE_CONTINUE )
		{
			replayButton.gameObject.SetActive( true );
			StageInfo stageinfo = null;
			// For guerilla, HARD hides previous and next and returns at once; the returns here
			// also skip the equipment, report and top-menu setup at the end of the method.
			if (currentResultInfo.world == WORLD_TYPE.GUERILLA)
			{
				if (currentResultInfo.difficult != DUNGEON_DIFFICULTY.HARD)
				{
					stageinfo = UserDataManager.Instance().GetStageInfo(	currentResultInfo.world,
					                                                   	currentResultInfo.Act,
					                                                   	currentResultInfo.Stage,
					                                                   	currentResultInfo.difficult + 1);
				}
				else
				{
					nextStageButton.gameObject.SetActive( false );
					prevStageButton.gameObject.SetActive( false );
					return;
				}
			}
			
			// The tower on HARD also has no previous or next stage and returns at once, with the
			// same skipped setup.
			if (currentResultInfo.world == WORLD_TYPE.EXAM && currentResultInfo.difficult == DUNGEON_DIFFICULTY.HARD)
			{
				nextStageButton.gameObject.SetActive( false );
				prevStageButton.gameObject.SetActive( false );
				return;
			}
			
			// The neighbours are Stage + 1 and Stage - 1 in the same act and difficulty, and a
			// button is shown only when its stage info exists. Golden cat hides both buttons.
			stageinfo = UserDataManager.Instance().GetStageInfo(	currentResultInfo.world,
			                                                            currentResultInfo.Act,
			                                                            currentResultInfo.Stage + 1,
			                                                            currentResultInfo.difficult);
			StageInfo beforeStageinfo = UserDataManager.Instance().GetStageInfo(currentResultInfo.world,
					                                                   	currentResultInfo.Act,
					                                                   	currentResultInfo.Stage - 1,
					                                                   	currentResultInfo.difficult);
			if (currentResultInfo.world != WORLD_TYPE.GOLDENCAT)
			{
				nextStageButton.gameObject.SetActive( stageinfo == null ? false : true);
				prevStageButton.gameObject.SetActive( beforeStageinfo == null ? false : true);
			}
			else
			{
				nextStageButton.gameObject.SetActive(false);
				prevStageButton.gameObject.SetActive(false);
			}
			
			// The New marker needs a visible next button, an uncleared next stage and a win; a
			// visible next button means stageinfo was found.
			if(nextStageButton.gameObject.activeSelf == true
				&& stageinfo.clear == false &&
				eWin == ResultScript.eRESULT.WIN)
			{
				nextStageNewObject.SetActive( true );	
			}
			else
			{
				nextStageNewObject.SetActive( false );
			}
			
			if (currentResultInfo.world == WORLD_TYPE.ADVENT)
			{
				nextStageButton.gameObject.SetActive( stageinfo == null ? false : true);
				prevStageButton.gameObject.SetActive( beforeStageinfo == null ? false : true);
			}
		}
		else
		{
			replayButton.gameObject.SetActive( false );
			nextStageButton.gameObject.SetActive(false);
			prevStageButton.gameObject.SetActive(false);
		}
		
		EqupmentButton.gameObject.SetActive( true );
		battleReportButton.gameObject.SetActive( true );
		// The battle report button is hidden for guild raid and practice worlds, read from the
		// current battle info rather than from currentResultInfo.
		if (UtilFunctions.GetBattleInfo().world == WORLD_TYPE.GUILDRAID
			|| UtilFunctions.GetBattleInfo().world == WORLD_TYPE.GUILDPRACTICE
			|| UtilFunctions.GetBattleInfo().world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
		{
			battleReportButton.gameObject.SetActive( false );
		}
		else
		{
			battleReportButton.gameObject.SetActive( true );
		}
		TopMenuPanel.SetActive(true);
		TopMenuMailNotify.SetActive(UserDataManager.Instance().hasNewMailEvent);
	}
	
	/// <summary>
	/// Builds one reward slot per reward entry and counts them for the label. Heroes, items, runes,
	/// soulstones and gems give one slot per entry; the other currencies give one slot when above
	/// zero.
	/// </summary>
	protected void InitializeRewardSlot(ResultPendingInfo info)
	{
		RewardInformation reward = info.reward;
		
		// Templates are activated first so the clones start active, then hidden again at the end.
		rewardEtcSlot.gameObject.SetActive(true);
		rewardHeroSlot.gameObject.SetActive(true);
		rewardItemSlot.gameObject.SetActive(true);
		rewardRuneSlot.gameObject.SetActive(true);
		
		int totalRewardCount = 0;
		
		if (reward.HERO != null)
		{
			foreach (CharacterInformation hero in reward.HERO)
			{
				GameObject slotObj = UtilFunctions.MakeClone(rewardHeroSlot.gameObject);
				HeroSlot slot = slotObj.GetComponent<HeroSlot>();
				slot.Initialize(hero);
				
				++totalRewardCount;
			}
		}
		
		if (reward.ITEM != null)
		{
			foreach (NewItemInformation item in reward.ITEM)
			{
				GameObject slotObj = UtilFunctions.MakeClone(rewardItemSlot.gameObject);
				ItemSlot slot = slotObj.GetComponent<ItemSlot>();
				slot.Initialize(item);
				// Items whose id is listed in ITEM_UPGRADE_BY_RUNE get the upgraded-by-rune
				// marker.
				if (reward.ITEM_UPGRADE_BY_RUNE != null && System.Linq.Enumerable.Contains(reward.ITEM_UPGRADE_BY_RUNE, item.id))
				{
					slot.UpgradedByRune();
				}
				
				++totalRewardCount;
			}
		}
		
		if (reward.GRINDER != null)
		{
			foreach (GrinderInformation item in reward.GRINDER)
			{
				GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
				RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
				slot.Initialize(CSDataLibrary.REWARD_TYPE.GRINDER, item.grinder_id.ToString(), string.Empty);
				
				++totalRewardCount;
			}
		}
		
		if (reward.RUNE != null)
		{
			foreach (RuneInformation rune in reward.RUNE)
			{
				GameObject slotObj = UtilFunctions.MakeClone(rewardRuneSlot.gameObject);
				RuneSlot slot = slotObj.GetComponent<RuneSlot>();
				slot.Initialize(rune);
				
				++totalRewardCount;
			}
		}
		
		if (reward.DUNGEON_COST > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.KEY, reward.DUNGEON_COST.ToString(), string.Empty);
			
			++totalRewardCount;
		}

		// Keys from runes get their own KEY slot, with the rune bonus marker, separate from the
		// ordinary key reward.
		if (reward.DUNGEON_COST_BY_RUNE > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.KEY, reward.DUNGEON_COST_BY_RUNE.ToString(), string.Empty);
			slot.GetBonusByRune();
			
			++totalRewardCount;
		}
		
		if (reward.ARENA_COST > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.ARENA_KEY, reward.ARENA_COST.ToString(), string.Empty);
			
			++totalRewardCount;
		}
		
		if (reward.NORMAL_SCROLL > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL, reward.NORMAL_SCROLL.ToString(), string.Empty);
			
			++totalRewardCount;
		}
		
		if (reward.RARE_SCROLL > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.RARE_SCROLL, reward.RARE_SCROLL.ToString(), string.Empty);
			
			++totalRewardCount;
		}
		
		// Each soulstone key must be an exact REWARD_TYPE member name, or Enum.Parse throws.
		if (reward.SOULSTONE != null)
		{
			foreach (KeyValuePair<string, int> soulstone in reward.SOULSTONE)
			{
				GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
				RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();

				CSDataLibrary.REWARD_TYPE reward_type;
				reward_type = (CSDataLibrary.REWARD_TYPE)System.Enum.Parse(typeof(CSDataLibrary.REWARD_TYPE), soulstone.Key);
				slot.Initialize(reward_type, soulstone.Value.ToString(), string.Empty);
				
				++totalRewardCount;
			}
		}
		
		if (reward.GEM != null)
		{
			foreach (KeyValuePair<string, int> gem in reward.GEM)
			{
				GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
				RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
				
				// Gem keys are parsed as in ResultProcess: the GEM_ type comes from the first
				// part, the second part is passed as text, and the count is the third argument.
				string[] parse = gem.Key.Split('_');
				string reward_str = "GEM_" + parse[0].ToUpper();
				CSDataLibrary.REWARD_TYPE reward_type;
				reward_type = (CSDataLibrary.REWARD_TYPE)System.Enum.Parse(typeof(CSDataLibrary.REWARD_TYPE), reward_str);
				slot.Initialize(reward_type, parse[1], gem.Value.ToString());
				
				++totalRewardCount;
			}
		}		
		
		
		if (reward.FRIENDSHIP > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.FRIENDSHIP, reward.FRIENDSHIP.ToString(), string.Empty);
			
			++totalRewardCount;
		}
		
		if (reward.HONOR > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.HONOR, reward.HONOR.ToString(), string.Empty);
			
			++totalRewardCount;
		}	
		
		if (reward.CASH > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.CASH, reward.CASH.ToString(), string.Empty);
			
			++totalRewardCount;
		}
		
		if (reward.GOLDEN_TICKET > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.GOLDEN_TICKET, reward.GOLDEN_TICKET.ToString(), string.Empty);
			
			++totalRewardCount;
		}		
		
		if (reward.SOUL_COIN > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.SOUL_COIN, reward.SOUL_COIN.ToString(), string.Empty);
			
			++totalRewardCount;
		}		
				
		if (reward.EVENT_ITEM_00 > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.EVENT_ITEM_00, reward.EVENT_ITEM_00.ToString(), string.Empty);

			++totalRewardCount;
		}
		
		if (reward.EVENT_ITEM_01 > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.EVENT_ITEM_01, reward.EVENT_ITEM_01.ToString(), string.Empty);

			++totalRewardCount;
		}
		
		if (reward.EVENT_ITEM_02 > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.EVENT_ITEM_02, reward.EVENT_ITEM_02.ToString(), string.Empty);

			++totalRewardCount;
		}
		
		if (reward.EVENT_ITEM_03 > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.EVENT_ITEM_03, reward.EVENT_ITEM_03.ToString(), string.Empty);

			++totalRewardCount;
		}
		
		if (reward.EVENT_ITEM_04 > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.EVENT_ITEM_04, reward.EVENT_ITEM_04.ToString(), string.Empty);

			++totalRewardCount;
		}
		
		if (reward.EVENT_ITEM_05 > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.EVENT_ITEM_05, reward.EVENT_ITEM_05.ToString(), string.Empty);

			++totalRewardCount;
		}
				
		// Gold has a slot only for tower and culvert stages, and only for the amount above the
		// table's base gold; see GetGoldReward.
		int gold = GetGoldReward (reward.GOLD, info);
		if (gold > 0)
		{
			GameObject slotObj = UtilFunctions.MakeClone(rewardEtcSlot.gameObject);
			RewardETCSlot slot = slotObj.GetComponent<RewardETCSlot>();
			slot.Initialize(CSDataLibrary.REWARD_TYPE.GOLD, gold.ToString(), string.Empty);
			
			++totalRewardCount;
		}		
		
		
		// The "no item" label is shown when nothing was added.
		if( totalRewardCount == 0 )
		{
			noItemLabel.gameObject.SetActive( true );
		}
		else
		{
			noItemLabel.gameObject.SetActive( false );
		}
		
		rewardEtcSlot.gameObject.SetActive(false);
		rewardHeroSlot.gameObject.SetActive(false);
		rewardItemSlot.gameObject.SetActive(false);
		rewardRuneSlot.gameObject.SetActive(false);
		
		// The localized text must have a {0} placeholder for the slot count.
		rewardsAmountLabel.text = string.Format( Localization.Get("Text_BattleResult_Reward"), totalRewardCount );
		
		// The grid is repositioned before the scroll view is reset.
		rewardGrid.Reposition();
		rewardScrollView.ResetPosition();
	}

	/// <summary>
	/// Only shows the Text_NotYet message.
	/// </summary>
	public void OpenInfo()
	{
		MessageBox.ShowOk("Text_NotYet", delegate(bool WantRetry) {});		
	}
	
	/// <summary>
	/// Restarts the current stage through the party panel. A missing stage info shows a message
	/// first, then an ongoing world transition blocks it. Passing a button object makes the party
	/// panel ignore auto battle; the repeat path in ResultProcess passes none.
	/// </summary>
	public void OnRepeat(GameObject Button = null)
	{	
		StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(	currentResultInfo.world,
																		currentResultInfo.Act,
																		currentResultInfo.Stage,
																		currentResultInfo.difficult);
		Debug.Log("[OnRepeat] world = " + currentResultInfo.world + " chapter = " + currentResultInfo.Act + " stage = " + currentResultInfo.Stage + "difficult = " + currentResultInfo.difficult.ToString());
		if (stageInfo == null)
		{
			MessageBox.ShowOk("TEXT_DUNGEON_NOTENTER", delegate(bool _) {});
			return;
		}
		
		if (bTransitionToWorld)
		{
			return;
		}
		
		OpenPartyPanel(currentResultInfo.world,
				   currentResultInfo.Act,
				   currentResultInfo.Stage,
				   currentResultInfo.difficult,
				   Button != null);
	}
	
	/// <summary>
	/// Opens the entry panel for Stage - 1 of the same act and difficulty; the button argument is
	/// not read.
	/// </summary>
	public void OnPrevStage(GameObject Button = null)
	{
		if (bTransitionToWorld)
		{
			return;
		}

		StartCoroutine(OpenBattleEnterPanel(currentResultInfo.world, currentResultInfo.Act, currentResultInfo.Stage - 1, currentResultInfo.difficult, false, ResultScript.BUTTONTYPE.PREV_BUTTON));
	}
	
	public void OnNextStage()
	{
		// Each listed tutorial condition blocks the next stage with its own tooltip over the next
		// button, checked in order.
		if (TutorialScript.CheckCondition("Tutor_3"))
		{
			UtilFunctions.CreateTooltipBox(nextStageButton.transform.position, Localization.Get("Text_Battle_Limit_1-2"), false, false, 0, 1.0f, 5.0f);
			return;
		}

		if (TutorialScript.CheckCondition("Tutor_5"))
		{
			UtilFunctions.CreateTooltipBox(nextStageButton.transform.position, Localization.Get("Text_Battle_Limit_1-4"), false, false, 0, 1.0f, 5.0f);
			return;
		}

		if (TutorialScript.CheckCondition("Tutor_7"))
		{
			UtilFunctions.CreateTooltipBox(nextStageButton.transform.position, Localization.Get("Text_Battle_Limit_2-8"), false, false, 0, 1.0f, 5.0f);
			return;
		}

		if (bTransitionToWorld)
		{
			return;
		}

		// Opens the entry panel for Stage + 1; OpenBattleEnterPanel may redirect dungeon and prop
		// stages through the table.
		StartCoroutine(OpenBattleEnterPanel(currentResultInfo.world, currentResultInfo.Act, currentResultInfo.Stage + 1, currentResultInfo.difficult, false, ResultScript.BUTTONTYPE.NEXT_BUTTON));
	}
	
	/// <summary>
	/// Switches from the arena result view to the battle list; OnCloseBattleWidget switches back.
	/// </summary>
	public void OnNextBattle()
	{
		arenaResultScript.gameObject.SetActive(false);
		BattleList.SetActive(true);
		BattleList.GetComponent<ArenaScript>().Initialize(true);
		return;
	}
	
	public void OnCloseBattleWidget()
	{
		BattleList.SetActive(false);
		arenaResultScript.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// The flag is set before ToWorld so repeated clicks, and the other handlers, are ignored once
	/// the move starts. OpenResultProcess also calls this when the guild war leave never reports
	/// back.
	/// </summary>
	public void OnMap()
	{
		if (bTransitionToWorld)
		{
			return;
		}
		
		bTransitionToWorld = true;
		ToWorld();
	}

	/// <summary>
	/// Saves where the player was, then sends the page door either to the world map or, for a
	/// friend battle in Hall of Arena battle mode, to the ArenaGlory stage. Nothing moves when
	/// there is no page door.
	/// </summary>
	private void ToWorld()
	{
		WorldMapScript.SetWorldMapForDungeon(currentResultInfo.world);
		
		// page door stage.
		GameObject LoadingProgressInstance = UtilFunctions.GetLoadingProgress(0); 		// waiting...
		GameObject page = UtilFunctions.GetPageDoor();
		
		if (page)
		{
			// The tower remembers only its difficulty; the dungeon remembers act, stage and
			// difficulty; advent remembers its act as LastAdventTap.
			if (currentResultInfo.world == WORLD_TYPE.EXAM)
			{
				PlayerPrefsScript.SetInt("TowerLastDifficult", (int)currentResultInfo.difficult);
			}
			
			if (currentResultInfo.world == WORLD_TYPE.DUNGEON)
			{
				PlayerPrefsScript.SetInt("LastAct", currentResultInfo.Act);
				PlayerPrefsScript.SetInt("LastStage", currentResultInfo.Stage);
				PlayerPrefsScript.SetInt("LastDifficult", (int)currentResultInfo.difficult);
			}
            else if (currentResultInfo.world == WORLD_TYPE.ADVENT)
            {
                PlayerPrefsScript.SetInt("LastAdventTap", currentResultInfo.Act);
            }
            
            if (currentResultInfo.world == WORLD_TYPE.FRIEND_BATTLE
                && HallOfArenaScript.BattleMode)
            {
                page.SetActive(true);
		        page.GetComponent<PageDoorScript>().Initialize(WORLD_TYPE.ARENA_OFFENSE, 0, 0, DUNGEON_DIFFICULTY.EASY);
                page.GetComponent<PageDoorScript>().MoveToStage("HallOfHonor/ArenaGlory");
            }
            else
            {
                // MoveToWorldMap is called before Initialize on the page door, the same order
                // ToTown uses.
                page.SetActive(true);
		        page.GetComponent<PageDoorScript>().MoveToWorldMap();
                page.GetComponent<PageDoorScript>().Initialize(currentResultInfo.world, currentResultInfo.Act, currentResultInfo.Stage, currentResultInfo.difficult);
            }
		}
	}

	public void OnTown()
	{
		if (bTransitionToWorld)
		{
			return;
		}
		
		bTransitionToWorld = true;
		ToTown();
	}
	
	/// <summary>
	/// Same as ToWorld, except that it also sets the world map's current menu to Town and has no
	/// tower or friend battle cases.
	/// </summary>
	private void ToTown()
	{
		WorldMapScript.SetWorldMapForDungeon(currentResultInfo.world);
		
		// page door stage.
		GameObject LoadingProgressInstance = UtilFunctions.GetLoadingProgress(0); 		// waiting...
		GameObject page = UtilFunctions.GetPageDoor();
		
		if (page)
		{
			if (currentResultInfo.world == WORLD_TYPE.DUNGEON)
			{
				PlayerPrefsScript.SetInt("LastAct", currentResultInfo.Act);
				PlayerPrefsScript.SetInt("LastStage", currentResultInfo.Stage);
				PlayerPrefsScript.SetInt("LastDifficult", (int)currentResultInfo.difficult);
			}
            else if (currentResultInfo.world == WORLD_TYPE.ADVENT)
            {
                PlayerPrefsScript.SetInt("LastAdventTap", currentResultInfo.Act);
            }
			
			WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Town;
			page.SetActive(true);
			page.GetComponent<PageDoorScript>().MoveToWorldMap();
			page.GetComponent<PageDoorScript>().Initialize(currentResultInfo.world, currentResultInfo.Act, currentResultInfo.Stage, currentResultInfo.difficult);
		}
	}
	
	/// <summary>
	/// Clones a prefab under this object's parent, copies the prefab's local position, scale and
	/// rotation, and activates the clone. The parent must exist, since it is dereferenced.
	/// </summary>
	private GameObject InstantiateToOthers(GameObject original)
	{		
		Transform t = base.transform.parent;
		GameObject clone = (Instantiate(original) as GameObject);
		clone.transform.parent = t.transform;
		clone.transform.localPosition = original.transform.localPosition;
		clone.transform.localScale = original.transform.localScale;
		clone.transform.localRotation = original.transform.localRotation;
		clone.SetActive(true);
		
		return clone;
	}
	
	/// <summary>
	/// Guild raid and practice never show the defeat panel. Otherwise it shows on a first defeat or
	/// when DefeatResultScript says today's panel should open, and the coroutine waits until the
	/// panel is deactivated.
	/// </summary>
	private IEnumerator OpenDefeatPanel(bool bFirstDefeat)
	{
		if (currentResultInfo.world == WORLD_TYPE.GUILDRAID
			|| currentResultInfo.world == WORLD_TYPE.GUILDPRACTICE
			|| currentResultInfo.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
			yield break;
		
		if (bFirstDefeat == true || DefeatResultScript.GetTodayDefeatPanelOpen() == true)
		{
			GameObject defeatPanel = InstantiateToOthers(DefeatPanel);
			defeatPanel.SetActive(true);
			DefeatResultScript defeatScript = defeatPanel.GetComponent<DefeatResultScript>();
			defeatScript.Initialize(bFirstDefeat);
			
			while (defeatPanel.activeSelf)
				yield return null;
		}
	}
	
	/// <summary>
	/// Starts OpenPartyPanelProcess as a coroutine. Code that checks partyScript right after this
	/// call sees it set only if the coroutine created it before its first yield.
	/// </summary>
	public void OpenPartyPanel(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, bool ignoreAutoBattle)
	{
		StartCoroutine(OpenPartyPanelProcess(world, act, stage, difficult, ignoreAutoBattle));
	}
	
	/// <summary>
	/// Checks that the hero inventory is not full and that guerilla is open, fetches the hard
	/// tower's list of used characters if needed, creates the party panel on first use, then opens
	/// and initializes it.
	/// </summary>
	protected IEnumerator OpenPartyPanelProcess(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, bool ignoreAutoBattle)
	{
		// party select panel.
		if (UserDataManager.Instance().HasHeroFull)
		{
			MessageBox.ShowOk("Text_HeroFull_Message", delegate(bool _) {});
			yield break;
		}
		
		if (world == WORLD_TYPE.GUERILLA)
		{
			if (UserDataManager.Instance().IS_GUERILLA == false)
			{
				MessageBox.ShowOk("Text_Guerilla_Closed", delegate(bool _) {});
				yield break;
			}
		} 
		
		List<long> ignorList = null;
		// On hard tower stages, characters already used are passed to the party panel as an ignore
		// list, filled by the tower info callback.
		if (world == WORLD_TYPE.EXAM && difficult == DUNGEON_DIFFICULTY.HARD)
		{
			yield return StartCoroutine( UserDataManager.Instance().GetTowerHardInfo(delegate(TowerInfo inTowerInfo) {
				ignorList = inTowerInfo.Used_Char_Infos;
			}) );
		}
		
		if (partyScript == null)
		{
			GameObject partyPanel = InstantiateToOthers(partyPrefab);
			partyScript = partyPanel.GetComponent<PartyScript>();
		}
		
		// The panel is opened through UILoadManager and then brought to the front so it draws
		// above the result screen.
		UILoadManager.Instance().Open(partyScript.gameObject, false);
		partyScript.Initialize(world, act, stage, difficult, null, ignorList, null, null, true, false, false, ignoreAutoBattle);
		
		// fix dialog.
		partyScript.BringToFront();
		
		yield return null;
	}
	
	/// <summary>
	/// Returns the shared party panel script, creating it on first use from partyPrefab.
	/// </summary>
	public PartyScript GetPartyWidget()
	{
		if (partyScript == null)
		{
			GameObject partyPanel = InstantiateToOthers(partyPrefab);
			partyScript = partyPanel.GetComponent<PartyScript>();
		}
		
		return partyScript;
	}
	
	/// <summary>
	/// Opens the same shared party panel with no ignore list, no hero-full or guerilla checks, and
	/// false for all the trailing flags.
	/// </summary>
	public void OpenlMissionViaPartyPane(WORLD_TYPE world, int Act, int Stage, DUNGEON_DIFFICULTY difficulty)
	{
		if (partyScript == null)
		{
			GameObject partyPanel = InstantiateToOthers(partyPrefab);
			partyScript = partyPanel.GetComponent<PartyScript>();
		}
		
		UILoadManager.Instance().Open(partyScript.gameObject, false);
		partyScript.Initialize(world, Act, Stage, difficulty, null, null, null, null, false, false, false, false);
		
		// fix dialog.
		partyScript.BringToFront();
	}
	
	/// <summary>
	/// Prepares and opens the battle entry panel. Dungeon and prop stages are remapped through the
	/// table, tower stages are checked for level locks and prior clears, and a full hero inventory
	/// blocks everything.
	/// </summary>
	public IEnumerator OpenBattleEnterPanel(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, bool missionShortcut, ResultScript.BUTTONTYPE btnType)
	{
		switch (world)
		{
		case WORLD_TYPE.DUNGEON:
		case WORLD_TYPE.PROP:
			// When the table returns data, act, stage and difficulty are replaced with its values;
			// a null result leaves them unchanged.
			WorldDungeonRewardData? data = GameDataTable.Instance().GetDungeonMinMaxStageData(world, act, stage, difficult);
			if (data != null)
			{
				act = data.Value.act;
				stage = data.Value.stage;
				difficult = data.Value.difficulty;
			}
			break;

		case WORLD_TYPE.EXAM:
			int lockLevel = 0;
			// Only the next button looks up the user-level limit; the previous button passes a
			// lock level of 0.
			if (btnType == ResultScript.BUTTONTYPE.NEXT_BUTTON)
			{
				lockLevel = GameDataTable.Instance().GetLimited_UserLevel(world, act, stage, difficult);
			}
			
			bool bLockLevel, bClear;
			TowerScript.IsCheck(stage, world, act, stage, difficult, lockLevel, out bLockLevel, out bClear);
			// A level lock shows the required level and stops.
			if (bLockLevel)
			{
				MessageBox.ShowOk(string.Format(Localization.Get("Text_Tower_LevelLock"), lockLevel), delegate(bool _) {});
				yield break;
			}
			else
			{
				// For a cleared tower stage a yes/no box is shown; when its callback reports true,
				// the method stops without opening the panel.
				if (bClear)
				{
					bool bCancel = false;
					yield return MessageBox.ShowYesNo("Text_TowerOfExam_Clear", delegate(bool r) { bCancel = r; });
					if (bCancel)
						yield break;
				}
			}
			
			break;
		}
		
		if (UserDataManager.Instance().HasHeroFull)
		{
			MessageBox.ShowOk("Text_HeroFull_Message", delegate(bool _){});
			yield break;
		}
		
		if (battleEnterScript == null)
		{
			GameObject battleEnterPanel = InstantiateToOthers(battleEnterPrefab);
			battleEnterScript = battleEnterPanel.GetComponent<BattleEnterInfoScript>();
		}
		
		// The difficulty level string is computed only for HELL; other difficulties pass null.
		string DiffcultyLevel = null;
		if(difficult == DUNGEON_DIFFICULTY.HELL)
			DiffcultyLevel = UtilFunctions.CheckDungeonLevel(world, act, stage, difficult);
			
		// The panel is activated before Initialize and then brought to the front.
		battleEnterScript.gameObject.SetActive(true);
		battleEnterScript.Initialize(world, act, stage, difficult, missionShortcut, DiffcultyLevel);
		battleEnterScript.BringToFront();
	}
	
	/// <summary>
	/// Hides the waiting panel and the auto-stop button and sets AutoBattle to 1, which ends the
	/// repeat.
	/// </summary>
	public void CloseWaitingPanel()
	{
		waitingPanel.SetActive(false);
		UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
		battleHud.autoStopButton.SetActive(false);
		PlayerPrefsScript.SetInt("AutoBattle", 1);
	}
	
	/// <summary>
	/// This and the two helpers below each clone a popup, initialize it, and wait until it is
	/// deactivated, which lets PopupReward show rewards one at a time.
	/// </summary>
	private IEnumerator OpenHeroPanel(CharacterInformation heroInfo)
	{
		GameObject heroPanel = InstantiateToOthers(heroPopupPanel);
		CommonHeroPopup commonHeroScript = heroPanel.GetComponent<CommonHeroPopup>();
		commonHeroScript.Initialize(heroInfo, true);
		
		while (commonHeroScript.gameObject.activeSelf)
		{
			yield return null;
		}
	}
	
	private IEnumerator OpenItemPanel(NewItemInformation itemInfo)
	{
		GameObject itemPanel = InstantiateToOthers(ItemPopupPanel);
		CommonItemPopup commonItemScript = itemPanel.GetComponent<CommonItemPopup>();
		commonItemScript.Initialize(itemInfo);
		
		while (commonItemScript.gameObject.activeSelf)
		{
			yield return null;
		}
	}
	
	private IEnumerator OpenEtcPanel(CSDataLibrary.REWARD_TYPE type, string value0)
	{
		GameObject etcPanel = InstantiateToOthers(EtcPopupPanel);
		CommonEtcPopup commonEtcScript = etcPanel.GetComponent<CommonEtcPopup>();
		commonEtcScript.Initialize(type, value0);
		
		while (commonEtcScript.gameObject.activeSelf)
		{
			yield return null;
		}
	}
	
	/// <summary>
	/// Extra gold beyond the stage's base reward, for tower and culvert only. Example: Gold 1500
	/// with a table base of 1000 gives 500; Gold 800 gives 0. Every other world, and a table row
	/// with act 0, gives 0.
	/// </summary>
	private int GetGoldReward(int Gold, ResultPendingInfo resultInfo)
	{
		if (resultInfo.world == WORLD_TYPE.EXAM)
		{
			WorldDungeonRewardData data = GameDataTable.Instance()
					.GetStageRewardInfo(	resultInfo.world,
				         				resultInfo.Act,
				         				resultInfo.Stage,
				         				resultInfo.difficult);
			
			if (data.act != 0)
			{
				if (Gold > data.gold)
				{
					int reward_gold = Gold - data.gold;
					return reward_gold;				
				}
			}
		}
		else if (resultInfo.world == WORLD_TYPE.CULVERT)
		{			
			WorldDungeonRewardData data = GameDataTable.Instance()
					.GetStageRewardInfo(	resultInfo.world,
				         				resultInfo.Act,
				         				resultInfo.Stage,
				         				resultInfo.difficult);
			
			if (data.act != 0)
			{
				if (Gold > data.gold)
				{
					int reward_gold = Gold - data.gold;
					return reward_gold;				
				}
			}
		}
		
		return 0;
	}

	/// <summary>
	/// Shows the rewards as popups in a fixed order, waiting for each to close. Scrolls come first,
	/// then heroes, items, soulstones, gems and grinders, then the other currencies, with gold
	/// placed before soul coins.
	/// </summary>
	private IEnumerator PopupReward(RewardInformation info, string title, ResultPendingInfo resultInfo)
	{
		if (info.NORMAL_SCROLL > 0)
		{
			yield return StartCoroutine(OpenEtcPanel(CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL, info.NORMAL_SCROLL.ToString()));
		}

		if (info.RARE_SCROLL > 0)
		{
			yield return StartCoroutine(OpenEtcPanel(CSDataLibrary.REWARD_TYPE.RARE_SCROLL, info.RARE_SCROLL.ToString()));
		}

		if (info.HERO != null)
		{
			foreach (CharacterInformation hero in info.HERO)
			{
				yield return StartCoroutine(OpenHeroPanel(hero));
			}
		}
		
		if (info.ITEM != null)
		{
			foreach (NewItemInformation item in info.ITEM)
			{	
				yield return StartCoroutine(OpenItemPanel(item));
			}
		}
		
		if (info.SOULSTONE != null)
		{
			foreach (KeyValuePair<string, int> soulstone in info.SOULSTONE)
			{
				CSDataLibrary.REWARD_TYPE reward_type;
				reward_type = (CSDataLibrary.REWARD_TYPE)System.Enum.Parse(typeof(CSDataLibrary.REWARD_TYPE), soulstone.Key);
				yield return StartCoroutine(OpenEtcPanel(reward_type, soulstone.Value.ToString()));
			}
		}
		
		if (info.GEM != null)
		{
			foreach (KeyValuePair<string, int> gem in info.GEM)
			{
				// The second part of a gem key is parsed as an integer grade here, so int.Parse
				// throws if it is not numeric.
				string[] parse = gem.Key.Split('_');
				string reward_str = "GEM_" + parse[0].ToUpper();
				int grade = int.Parse(parse[1]);
				
				CSDataLibrary.REWARD_TYPE reward_type;
				reward_type = (CSDataLibrary.REWARD_TYPE)System.Enum.Parse(typeof(CSDataLibrary.REWARD_TYPE), reward_str);
				yield return StartCoroutine(OpenEtcPanel(reward_type, grade.ToString()));
			}
		}
		
		if (info.GRINDER != null)
		{
			foreach (GrinderInformation grinder in info.GRINDER)
			{
				yield return StartCoroutine(OpenEtcPanel(CSDataLibrary.REWARD_TYPE.GRINDER, grinder.grinder_id.ToString()));
			}
		}
				
		if (0 < info.GOLDEN_TICKET)
		{
			yield return StartCoroutine(OpenEtcPanel(CSDataLibrary.REWARD_TYPE.GOLDEN_TICKET, info.GOLDEN_TICKET.ToString()));
		}

		if (0 < info.DUNGEON_COST)
		{
			yield return StartCoroutine(OpenEtcPanel(CSDataLibrary.REWARD_TYPE.KEY, info.DUNGEON_COST.ToString()));
		}
		
		if (0 < info.ARENA_COST)
		{
			yield return StartCoroutine(OpenEtcPanel(CSDataLibrary.REWARD_TYPE.ARENA_KEY, info.ARENA_COST.ToString()));
		}
		
		if (0 < info.FRIENDSHIP)
		{
			yield return StartCoroutine(OpenEtcPanel(CSDataLibrary.REWARD_TYPE.FRIENDSHIP, info.FRIENDSHIP.ToString()));
		}
		
		if (0 < info.HONOR)
		{
			yield return StartCoroutine(OpenEtcPanel(CSDataLibrary.REWARD_TYPE.HONOR, info.HONOR.ToString()));
		}
		
		if (0 < info.CASH)
		{
			yield return StartCoroutine(OpenEtcPanel(CSDataLibrary.REWARD_TYPE.CASH, info.CASH.ToString()));
		}
		
		// Gold uses the same extra-over-base rule as the reward slots.
		int gold = GetGoldReward(info.GOLD, resultInfo);	
		if (gold > 0)
		{
			yield return StartCoroutine(OpenEtcPanel(CSDataLibrary.REWARD_TYPE.GOLD, gold.ToString()));
		}
						
		if (0 < info.SOUL_COIN)
		{
			yield return StartCoroutine(OpenEtcPanel(CSDataLibrary.REWARD_TYPE.SOUL_COIN, info.SOUL_COIN.ToString()));
		}
	}
	
	/// <summary>
	/// Gathers both sides' statistics from the battle report table and opens the report view with
	/// them.
	/// </summary>
	public void OnBattleReport()
	{
		BattleReportScript.BattleInfo[] inMyInfoSet = null;
		BattleReportScript.BattleInfo[] inEnemyInfoSet = null;
		BattleReportTableScript.Instance().DataReporting(out inMyInfoSet, out inEnemyInfoSet);
		
		battleReportScript.gameObject.SetActive(true);
		battleReportScript.initialize(inMyInfoSet, inEnemyInfoSet);		
	}
	
	/// <summary>
	/// Tutor_5 always blocks with a tooltip. The ETC lock blocks only when a button object is
	/// passed; without one, the inventory opens anyway.
	/// </summary>
	public void OnEquipment(GameObject Button = null)
	{
		if (TutorialScript.CheckCondition("Tutor_5"))
		{
			UtilFunctions.CreateTooltipBox(EqupmentButton.gameObject.transform.position, Localization.Get("Text_Battle_Limit_1-4"), false, false, 0, 1.0f, 5.0f);
			return;
		}

		string local_Str;
		if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out local_Str))
		{
			if (Button != null)
			{
				UtilFunctions.CreateTooltipBox(Button.transform.position, local_Str, false, false, 0, 1.0f, 5.0f);
				return;
			}
		}

		// equip open
		GameObject inventoryPanel = UtilFunctions.GetPrefabLoadManager().GetAsset("NewInventory");
		// The inventory is opened through UILoadManager; OnRune activates it directly instead.
		UILoadManager.Instance().Open(inventoryPanel.gameObject, false);
		GameObject resultWidget = null;
		// The visible result view is chosen in priority order (world boss, then arena, then the
		// standard panel), handed to the inventory and then hidden.
		if (worldBossResultScript != null && worldBossResultScript.gameObject.activeSelf)
		{
			resultWidget = worldBossResultScript.gameObject;
		}
		else if (arenaResultScript != null && arenaResultScript.gameObject.activeSelf)
		{
			resultWidget = arenaResultScript.gameObject;
		}
		else if (ResultWidgetObject != null && ResultWidgetObject.activeSelf)
		{
			resultWidget = ResultWidgetObject.gameObject;
			
			// For the standard panel the auto-stop button is also hidden, and AutoRepeatInfo.bHide
			// is set.
			UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
			battleHud.autoStopButton.SetActive(false);
			AutoRepeatInfo.bHide = true;
		}
				
		inventoryPanel.GetComponent<WorldInventoryScript>().Initialize(WorldInventoryScript.CurrentMenu.EQUIP, resultWidget);
		if(resultWidget != null)
			resultWidget.SetActive(false);
	}
	
	/// <summary>
	/// Opens crafting with the lobby as its back target. Any inventory under the UI root is handed
	/// to the craft script and hidden.
	/// </summary>
	public void OnCraft()
	{
		GameObject craftPanel = UtilFunctions.GetPrefabLoadManager().GetAsset("Craft");
		UILoadManager.Instance().Open(craftPanel, false);
		
		WorldInventoryScript worldInventory = UtilFunctions.GetUIRoot().GetComponentInChildren<WorldInventoryScript>();
		GameObject now_gameObject = (worldInventory)? worldInventory.gameObject : null;
		
		CraftScript.backTo = CraftScript.BackTo.Lobby;
		CraftScript.awakeHeroTargetUID= 0;
		
        CraftScript craft_script = craftPanel.GetComponent<CraftScript>();
		craft_script.Initialize(CraftScript.Menu.CRAFT, now_gameObject);
		if(now_gameObject != null)
			now_gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Same as OnEquipment but opens the rune tab, and activates the inventory directly instead of
	/// going through UILoadManager.
	/// </summary>
	public void OnRune(GameObject Button = null)
	{
		if (TutorialScript.CheckCondition("Tutor_5"))
		{
			UtilFunctions.CreateTooltipBox(EqupmentButton.gameObject.transform.position, Localization.Get("Text_Battle_Limit_1-4"), false, false, 0, 1.0f, 5.0f);
			return;
		}

		string local_Str;
		if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out local_Str))
		{
			if (Button != null)
			{
				UtilFunctions.CreateTooltipBox(Button.transform.position, local_Str, false, false, 0, 1.0f, 5.0f);
				return;
			}
		}

		GameObject inventoryPanel = UtilFunctions.GetPrefabLoadManager().GetAsset("NewInventory");		
		inventoryPanel.SetActive(true);
		
		GameObject resultWidget = null;
		if (worldBossResultScript != null && worldBossResultScript.gameObject.activeSelf)
		{
			resultWidget = worldBossResultScript.gameObject;
		}
		else if (arenaResultScript != null && arenaResultScript.gameObject.activeSelf)
		{
			resultWidget = arenaResultScript.gameObject;
		}
		else if (ResultWidgetObject != null && ResultWidgetObject.activeSelf)
		{
			resultWidget = ResultWidgetObject.gameObject;
			
			UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
			battleHud.autoStopButton.SetActive(false);
						
			AutoRepeatInfo.bHide = true;
		}
		
		inventoryPanel.GetComponent<WorldInventoryScript>().Initialize(WorldInventoryScript.CurrentMenu.RUNE, resultWidget);
		if(resultWidget != null)
			resultWidget.SetActive(false);
	}
	
	/// <summary>
	/// Dungeon only: user, quest and chapter reward info are refreshed in that order, then a
	/// chapter mission popup may be shown and waited for.
	/// </summary>
	private IEnumerator ProcessChapterReward()
	{
		if (currentResultInfo.world == WORLD_TYPE.DUNGEON)
		{		
			yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
			yield return StartCoroutine(UserDataManager.Instance().GetQuestInfo());
			yield return StartCoroutine(UserDataManager.Instance().GetChapterRewardInfo());
			// While a repeat is running, ChapterFinish at 1 skips the popup entirely.
			if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0 && PlayerPrefsScript.GetInt("ChapterFinish", 0) == 1)
			{
				yield break;
			}
			
			string local_str;
			// Outside the tutorial and with no ETC lock, the popup shows only if the current
			// chapter has reward info and some completed quest is a MISSION quest.
			if (TutorialScript.IsPlayingTutorial == false && TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out local_str) == false)
			{
				GameObject ChapterRewardPopup = null;
				
				ChapterMissionInformation currentInformation = null;
				currentInformation = UserDataManager.Instance().GetCpaterRewardQuestCurrent(currentResultInfo.world, currentResultInfo.Act, currentResultInfo.difficult);
				if (currentInformation != null)
				{
					List<QuestInformation> completeChapterQuests = new List<QuestInformation>(10);
					List<QuestInformation> completeQuests = UserDataManager.Instance().completedQuestInfos;
					foreach (QuestInformation q in completeQuests)
					{
						if (q.proto.category == QUEST_CATEGORY.MISSION)
							completeChapterQuests.Add(q);
					}
					
					if (completeChapterQuests.Count > 0)
					{
						// The repeat is stopped for the popup only when ChapterFinish is 0.
						if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0 && PlayerPrefsScript.GetInt("ChapterFinish", 0) == 0)
						{
							PlayerPrefsScript.SetInt("AutoBattle", 1);
						}
						
						ChapterRewardPopup = UtilFunctions.MakeClone(chapterMissionPanel);
						ChapterRewardPopup.SetActive(true);
						
						// The clone is placed under this object with the template's local
						// transform.
						ChapterRewardPopup.transform.parent = base.gameObject.transform;
						ChapterRewardPopup.transform.localPosition = chapterMissionPanel.transform.localPosition;
						ChapterRewardPopup.transform.localRotation = chapterMissionPanel.transform.localRotation;
						ChapterRewardPopup.transform.localScale = chapterMissionPanel.transform.localScale;
						
						ChapterRewardScript RewardScript = ChapterRewardPopup.GetComponent<ChapterRewardScript>();
						RewardScript.Initialize(currentResultInfo.world, currentResultInfo.Act, currentResultInfo.difficult);
						RewardScript.isResultOnLoaded = true;
						
						// The loop waits at least one frame, and stops once the popup is destroyed
						// or deactivated.
						while(true)
						{
							yield return null;
							if(ChapterRewardPopup == null || ChapterRewardPopup.activeSelf== false)
								break;
						}
						
						// The MISSION quests just shown are removed from the completed list so
						// they are not shown again; each inner loop stops right after its removal.
						foreach (QuestInformation succssive in completeChapterQuests)
						{
							foreach (QuestInformation e in completeQuests)
							{
								if (e == succssive)
								{
									completeQuests.Remove(e);
									break;
								}
							}
						}						
					}
				}
			}
			else
			{
				// During the tutorial or under the ETC lock, the Act 1 chapter reward is shown
				// instead; the loop keeps the last COMPLETED entry it finds.
				List<ChapterMissionInformation> rewards = UserDataManager.Instance().chapterRewardInfos;
				
				ChapterMissionInformation info = null;
				foreach (ChapterMissionInformation rw in rewards)
				{
					if (rw.proto.Act == 1 && rw.status == QUEST_STATUS.COMPLETED)
					{
						info = rw;
					}
				}
				if (info != null)
				{
					if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0)
					{
						PlayerPrefsScript.SetInt("AutoBattle", 1);
					}

					GameObject ChapterRewardPopup  = UtilFunctions.MakeClone(chapterMissionPanel);
					ChapterRewardPopup.SetActive(true);

					ChapterRewardPopup.transform.parent = base.gameObject.transform;
					ChapterRewardPopup.transform.localPosition = chapterMissionPanel.transform.localPosition;
					ChapterRewardPopup.transform.localRotation = chapterMissionPanel.transform.localRotation;
					ChapterRewardPopup.transform.localScale = chapterMissionPanel.transform.localScale;

					ChapterRewardScript RewardScript = ChapterRewardPopup.GetComponent<ChapterRewardScript>();
					RewardScript.Initialize(currentResultInfo.world, currentResultInfo.Act, currentResultInfo.difficult);
					RewardScript.isResultOnLoaded = true;

					while(true)
					{
						yield return null;

						if(ChapterRewardPopup == null || ChapterRewardPopup.activeSelf == false)
						{
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Packs the current battle into a UserPlayData: per-hero stats, equipment and rune strings and
	/// damage counters, recorded opponents, raid damage, kills and zone progress. Unless bNextStage
	/// is set, it also runs the tick and hero stat checks and releases the hero stats.
	/// </summary>
	public static UserPlayData BuildPlayData(bool bNextStage = false)
	{
		Battle battle = UtilFunctions.GetBattleScript();
		
		UserPlayData playData = new UserPlayData();
		// The dungeon id comes from the world dungeon table for the current world, act, stage and
		// difficulty.
		if (battle.BATTLE_INFO != null)
		{
			WorldDungeonRewardData dungeonInfo = GameDataTable.Instance().GetWorldDungeonInfo(battle.BATTLE_INFO.world, battle.BATTLE_INFO.Act, battle.BATTLE_INFO.Stage, battle.BATTLE_INFO.difficult);
			playData.dungeon_id = dungeonInfo.id;
		}
		// Play time is truncated to whole seconds here, while BuildPendingResult rounds it.
		playData.play_time = (int) battle.PlayTime;
		
		if (battle.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS)
		{
			if(battle.playerInfo_worldbossMode != null)
			{
				for (int i = 0; i < battle.playerInfo_worldbossMode.Count; ++i)
				{
					// World boss entries without stat info are logged and skipped.
					if (battle.playerInfo_worldbossMode[i].statInfo == null)
					{
						Debug.LogWarning("[BuildPlayData] Invalid player " + i);
						continue;
					}
				
					CharacterInformation charInfo = null;
					if (UserDataManager.Instance().charInfo.ContainsKey(battle.playerInfo_worldbossMode [i].statInfo.Id))
					{
						charInfo = UserDataManager.Instance().charInfo [battle.playerInfo_worldbossMode [i].statInfo.Id];
					}
				
					CharacterStatInfo statInfo = battle.playerInfo_worldbossMode[i].statInfo;
					// Item slots with id 0 give an empty string; rune slots 1 and 2 also treat -1
					// as empty. Non-empty ids must exist in newItemInfo or runeInfo, since the
					// dictionary indexer is used directly.
					UserPlayData.UserPlayCharacter chr = new UserPlayData.UserPlayCharacter {
						owner = UserDataManager.Instance().userinfo == null ? 0 : UserDataManager.Instance().userinfo.nfguid,
						id = statInfo.Id.ToString(),
						vnum = statInfo.No,
						star = statInfo.STAR_RATE,
						level = statInfo.LEVEL,
						atk = statInfo.ATK,
						def = statInfo.DEF,
						hp = statInfo.HP,
						hp_maximum = statInfo.HPMaximum,
						cri_rate = statInfo.CriRate,
						cri_dmgrate = statInfo.CriDmgRate,
						accuracy_rate = statInfo.AccuracyRate,
						resist_rate = statInfo.ResistRate,
						atk_speed = statInfo.AtkSpeed,
						move_speed = statInfo.MoveSpeed,
						recovery_rate = battle.playerInfo_worldbossMode[i].recovery_rate,
						bScenarioHero = statInfo.scenarioHero,
						bFriend = battle.playerInfo_worldbossMode[i].bFriend,
						damage_deals_normal = statInfo.xdata,
						damage_count_normal = statInfo.xdata_count,
						damage_deals = statInfo.xdata_2,
						damage_count = statInfo.xdata2_count,
						damage_hp_normal = statInfo.xdata_3,
						damage_count_hp_normal = statInfo.xdata3_count,
						damage_hp = statInfo.xdata_4,
						damage_count_hp = statInfo.xdata4_count,
						bRevive = statInfo.bRevive,
						itemInfo0 = (charInfo != null && charInfo.itemSlot0 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot0].STR : string.Empty,
						itemInfo1 = (charInfo != null && charInfo.itemSlot1 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot1].STR : string.Empty,
						itemInfo2 = (charInfo != null && charInfo.itemSlot2 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot2].STR : string.Empty,
						itemInfo3 = (charInfo != null && charInfo.itemSlot3 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot3].STR : string.Empty,
						itemInfo4 = (charInfo != null && charInfo.itemSlot4 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot4].STR : string.Empty,
						itemInfo5 = (charInfo != null && charInfo.itemSlot5 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot5].STR : string.Empty,
						runeInfo0 = (charInfo != null && charInfo.runeSlot0 != 0) ? UserDataManager.Instance().runeInfo[charInfo.runeSlot0].STR : string.Empty,
						runeInfo1 = (charInfo != null && charInfo.runeSlot1 != 0 && charInfo.runeSlot1 != -1) ? UserDataManager.Instance().runeInfo[charInfo.runeSlot1].STR : string.Empty,
						runeInfo2 = (charInfo != null && charInfo.runeSlot2 != 0 && charInfo.runeSlot2 != -1) ? UserDataManager.Instance().runeInfo[charInfo.runeSlot2].STR : string.Empty,
					};
				
					// Damage samples are appended as text, each followed by ';'; for example,
					// samples 10 and 25 append 10;25;.
					for (int j = 0; j < statInfo.xdata_sample.Count; ++j)
					{
						int v = statInfo.xdata_sample[j];
						chr.damage_info += v.ToString() + ";";
					}
				
					playData.characters.Add(chr);
				}
			}
		}
		else
		{
			for (int i = 0; i < battle.Players.Length; ++i)
			{
				// Null players, or players without a PlayerController, are logged and skipped.
				if (battle.Players[i] == null || battle.Players[i].GetComponent<PlayerController>() == null )
				{
					Debug.LogWarning("[BuildPlayData] Invalid player " + i);
					continue;
				}
				
				PlayerController player = battle.Players[i].GetComponent<PlayerController>();
				
				CharacterInformation charInfo = null;
				if (UserDataManager.Instance().charInfo.ContainsKey( player.characterInfo.Id ))
				{
					charInfo = UserDataManager.Instance().charInfo[player.characterInfo.Id];
				}
				
				UserPlayData.UserPlayCharacter chr = new UserPlayData.UserPlayCharacter {
					owner = UserDataManager.Instance().userinfo == null ? 0 : UserDataManager.Instance().userinfo.nfguid,
					id = player.characterInfo.Id.ToString(),
					vnum = player.characterInfo.No,
					star = player.characterInfo.STAR_RATE,
					level = player.characterInfo.LEVEL,
					atk = player.characterInfo.ATK,
					def = player.characterInfo.DEF,
					hp = player.characterInfo.HP,
					hp_maximum = player.characterInfo.HPMaximum,
					cri_rate = player.characterInfo.CriRate,
					cri_dmgrate = player.characterInfo.CriDmgRate,
					accuracy_rate = player.characterInfo.AccuracyRate,
					resist_rate = player.characterInfo.ResistRate,
					atk_speed = player.characterInfo.AtkSpeed,
					move_speed = player.characterInfo.MoveSpeed,
					recovery_rate = player.RecoveryRate,
					bScenarioHero = player.characterInfo.scenarioHero,
					bFriend = player.Friend,
					damage_deals_normal = player.characterInfo.xdata,
					damage_count_normal = player.characterInfo.xdata_count,
					damage_deals = player.characterInfo.xdata_2,
					damage_count = player.characterInfo.xdata2_count,
					damage_hp_normal = player.characterInfo.xdata_3,
					damage_count_hp_normal = player.characterInfo.xdata3_count,
					damage_hp = player.characterInfo.xdata_4,
					damage_count_hp = player.characterInfo.xdata4_count,
					bRevive = player.characterInfo.bRevive,
					itemInfo0 = (charInfo != null && charInfo.itemSlot0 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot0].STR : string.Empty,
					itemInfo1 = (charInfo != null && charInfo.itemSlot1 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot1].STR : string.Empty,
					itemInfo2 = (charInfo != null && charInfo.itemSlot2 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot2].STR : string.Empty,
					itemInfo3 = (charInfo != null && charInfo.itemSlot3 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot3].STR : string.Empty,
					itemInfo4 = (charInfo != null && charInfo.itemSlot4 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot4].STR : string.Empty,
					itemInfo5 = (charInfo != null && charInfo.itemSlot5 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot5].STR : string.Empty,
					runeInfo0 = (charInfo != null && charInfo.runeSlot0 != 0) ? UserDataManager.Instance().runeInfo[charInfo.runeSlot0].STR : string.Empty,
					runeInfo1 = (charInfo != null && charInfo.runeSlot1 != 0 && charInfo.runeSlot1 != -1) ? UserDataManager.Instance().runeInfo[charInfo.runeSlot1].STR : string.Empty,
					runeInfo2 = (charInfo != null && charInfo.runeSlot2 != 0 && charInfo.runeSlot2 != -1) ? UserDataManager.Instance().runeInfo[charInfo.runeSlot2].STR : string.Empty,
				};
				
				for (int j = 0; j < player.characterInfo.xdata_sample.Count; ++j)
				{
					int v = player.characterInfo.xdata_sample[j];
					chr.damage_info += v.ToString() + ";";
				}
				
				playData.characters.Add(chr);
				
				// In guild war, heroes still alive at the end are counted.
				if (battle.BATTLE_INFO.world == WORLD_TYPE.GUILDARENA)
				{
					PlayerController player_con = player.GetComponent<PlayerController>();
					if (player_con.IsDead == false)
					++playData.remainMyHeroCount;
				}
			}
		}

		// Monster entries use the same checks and layout, but have no owner, revive or scenario
		// flags.
		for(int i = 0; i < battle.Monsters.Length; i++)
		{
			if( battle.Monsters[i] == null || battle.Monsters[i].GetComponent<PlayerController>() == null )
			{
				Debug.LogWarning("[BuildPlayData] Invalid player " + i);
				continue;
			}
					
			PlayerController player = battle.Monsters[i].GetComponent<PlayerController>();
			
			// Outside ARENA_OFFENSE and GUILDARENA, only bosses and key mobs are recorded as
			// opponents.
			if (battle.BATTLE_INFO.world != WORLD_TYPE.ARENA_OFFENSE 
				&& battle.BATTLE_INFO.world != WORLD_TYPE.GUILDARENA 
				&& player.Boss == false 
				&& player.KeyMob == false)
			{
				continue;
			}
			
			CharacterInformation charInfo = null;
			if (UserDataManager.Instance().charInfo.ContainsKey( player.characterInfo.Id ))
			{
				charInfo = UserDataManager.Instance().charInfo[player.characterInfo.Id];
			}
			
			UserPlayData.UserPlayCharacter chr = new UserPlayData.UserPlayCharacter {
				id = player.characterInfo.Id.ToString(),
				vnum = player.characterInfo.No,
				star = player.characterInfo.STAR_RATE,
				level = player.characterInfo.LEVEL,
				atk = player.characterInfo.ATK,
				def = player.characterInfo.DEF,
				hp = player.characterInfo.HP,
				hp_maximum = player.characterInfo.HPMaximum,
				cri_rate = player.characterInfo.CriRate,
				cri_dmgrate = player.characterInfo.CriDmgRate,
				accuracy_rate = player.characterInfo.AccuracyRate,
				resist_rate = player.characterInfo.ResistRate,
				atk_speed = player.characterInfo.AtkSpeed,
				move_speed = player.characterInfo.MoveSpeed,
				recovery_rate = player.RecoveryRate,
				bScenarioHero = player.characterInfo.scenarioHero,
				bFriend = player.Friend,
				damage_deals_normal = player.characterInfo.xdata,
				damage_count_normal = player.characterInfo.xdata_count,
				damage_deals = player.characterInfo.xdata_2,
				damage_count = player.characterInfo.xdata2_count,
				damage_hp_normal = player.characterInfo.xdata_3,
				damage_count_hp_normal = player.characterInfo.xdata3_count,
				damage_hp = player.characterInfo.xdata_4,
				damage_count_hp = player.characterInfo.xdata4_count,
				itemInfo0 = (charInfo != null && charInfo.itemSlot0 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot0].STR : string.Empty,
				itemInfo1 = (charInfo != null && charInfo.itemSlot1 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot1].STR : string.Empty,
				itemInfo2 = (charInfo != null && charInfo.itemSlot2 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot2].STR : string.Empty,
				itemInfo3 = (charInfo != null && charInfo.itemSlot3 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot3].STR : string.Empty,
				itemInfo4 = (charInfo != null && charInfo.itemSlot4 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot4].STR : string.Empty,
				itemInfo5 = (charInfo != null && charInfo.itemSlot5 != 0) ? UserDataManager.Instance().newItemInfo[charInfo.itemSlot5].STR : string.Empty,
				runeInfo0 = (charInfo != null && charInfo.runeSlot0 != 0) ? UserDataManager.Instance().runeInfo[charInfo.runeSlot0].STR : string.Empty,
				runeInfo1 = (charInfo != null && charInfo.runeSlot1 != 0 && charInfo.runeSlot1 != -1) ? UserDataManager.Instance().runeInfo[charInfo.runeSlot1].STR : string.Empty,
				runeInfo2 = (charInfo != null && charInfo.runeSlot2 != 0 && charInfo.runeSlot2 != -1) ? UserDataManager.Instance().runeInfo[charInfo.runeSlot2].STR : string.Empty,
			};
			
			for (int k = 0; k < player.characterInfo.xdata_sample.Count; ++k)
			{
				int v = player.characterInfo.xdata_sample[k];
				chr.damage_info += v.ToString() + ";";
			}

			playData.opponents.Add(chr);
			
			// In guild war, opponents still alive at the end are counted.
			if (battle.BATTLE_INFO.world == WORLD_TYPE.GUILDARENA)
			{
				PlayerController player_con = player.GetComponent<PlayerController>();
				if (player_con.IsDead == false)
					++playData.remainOpponentHeroCount;
			}
			
		}
		
		if (battle.BATTLE_INFO.world == WORLD_TYPE.GUILDRAID
			|| battle.BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE
			|| battle.BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
		{
			// Raid damage is the HP at the start minus the current HP, for the boss and for each
			// elite slot that is not null; fields for null elites are not set.
			playData.BOSS = battle.start_raid_boss_hp - battle.RaidBoss.HP;
			if (battle.RaidElite[0] != null)
				playData.ELITE_1 = battle.start_raid_hp[0] - battle.RaidElite[0].HP;
			if (battle.RaidElite[1] != null)
				playData.ELITE_2 = battle.start_raid_hp[1] - battle.RaidElite[1].HP;
			if (battle.RaidElite[2] != null)
				playData.ELITE_3 = battle.start_raid_hp[2] - battle.RaidElite[2].HP;
			if (battle.RaidElite[3] != null)
				playData.ELITE_4 = battle.start_raid_hp[3] - battle.RaidElite[3].HP;
		}
		
		// Kills are copied from Battle.Current only when it exists.
		if (Battle.Current != null)
		{
			playData.Kills.AddRange(Battle.Current.KillMobs);
		}
		
		playData.cat_died = battle.KillTheCat;
		// Battle.Zone minus one is sent as the cleared zone.
		playData.clear_zone = Battle.Zone-1;
		playData.zone_count = GameDataTable.Instance().GetZoneCount(battle.BATTLE_INFO.world, battle.BATTLE_INFO.Act, battle.BATTLE_INFO.Stage, battle.BATTLE_INFO.difficult);
			
		// Only world boss battles send their accumulated damage as the score; all other worlds
		// send 0.
		if (battle.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS)
			playData.WorldBossScore = battle.accumulationDamage;
		else
			playData.WorldBossScore = 0;
		
        // Duplicate check: each character's vnum has its last digit dropped, so 10213 becomes
        // 1021. The first time two characters share that value, one log is written with the FACE
        // of every character found in charInfo, and the loop stops.
        bool heroCheck = false;
        List<int> heroCheckList = new List<int>();
        for (int i = 0; i < playData.characters.Count; i++)
        {
            string HeroVnum = playData.characters[i].vnum.ToString();
            HeroVnum = HeroVnum.Substring(0, HeroVnum.Length - 1);
            int TempVnum = int.Parse(HeroVnum);
            if (heroCheckList.Contains(TempVnum))
                heroCheck = true;
            else
            {
                heroCheckList.Add(TempVnum);
                heroCheck = false;
            }
            if (heroCheck)
            {
                string heroChar = string.Format("Error - {0}, count - {1} ", battle.BATTLE_INFO.world.ToString(), playData.characters.Count);
                for (int j = 0; j < playData.characters.Count; j++)
                {
                    long id = 0;
                    long.TryParse(playData.characters[j].id, out id);

                    if (UserDataManager.Instance().charInfo.ContainsKey(id))
                    {
                        heroChar += UserDataManager.Instance().charInfo[id].FACE;
                        heroChar += " / ";
                    }
                }
                UserDataManager.Instance().WriteLog(heroChar, "DungeonEnterKindHero");
                break;
            }
        }

        // These checks are skipped when bNextStage is true, and then RelaseHeroStat is not called
        // either.
        if (!bNextStage)
        {
            if (!Battle.playCheck)
            {
                long elapsedEnvTick = 0;
                // TickCount is masked to a non-negative value. When the end value is below the
                // start, the count has wrapped. Example: start 2147483000 and end 100 give 647 +
                // 100 = 747.
                int endEnvTick = System.Environment.TickCount & int.MaxValue;
                if (endEnvTick < battle.EN_Begin_Tick)
                {
                    int untilWrap = int.MaxValue - battle.EN_Begin_Tick;
                    elapsedEnvTick = untilWrap + endEnvTick;
                }
                else
                {
                    elapsedEnvTick = endEnvTick - battle.EN_Begin_Tick;
                }

                // The environment tick span and the platform tick span are compared, and a log is
                // written when they differ by more than 500.
                long endAppTick = PlatformScript.GetTickCount();
                long elapsedAppTick = endAppTick - battle.AN_Begin_Tick;
                long tickDiff = System.Math.Abs(elapsedAppTick - elapsedEnvTick);
                if (tickDiff > 500)
                {
                    UserDataManager.Instance().WriteLog(string.Format("Start E_Tick [{0}], Start A_Tick [{1}], End E_Tick [{2}], End A_Tick [{3}], Diff [{4}]", battle.EN_Begin_Tick, battle.AN_Begin_Tick, endEnvTick, endAppTick, tickDiff), "Diff TickCount");
                }

                // IsEqaulHeroStat reports through the delegate, which appends to sb; anything
                // collected is written to the log and to the console.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                System.Action<string> appendMessage = delegate(string msg) { sb.Append(msg); };
                if (battle.BATTLE_INFO != null)
                {
                    PlatformScript.IsEqaulHeroStat(battle.BATTLE_INFO.world, playData, appendMessage);
                }
                if (sb.Length > 0)
                {
                    UserDataManager.Instance().WriteLog(sb.ToString(), "Hero Equal");
                    Debug.Log(sb.ToString());
                }
            }
            // Called whenever bNextStage is false, including when Battle.playCheck skipped the
            // checks above.
            PlatformScript.RelaseHeroStat();
        }

        heroCheckList.Clear();
        heroCheckList = null;
        return playData;
	}
}
