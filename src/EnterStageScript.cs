/*
 * Moves the player from the world map or lobby into a battle scene. The Initialize* entry points
 * record the target and refuse to start while bEnteringLevel is set. Each one then either hands
 * off to a scenario player or starts the StartEntering coroutine. That coroutine refreshes the
 * friend leader, asks the server for entry through UserDataManager, and builds or reuses the
 * persistent "enterBattleInfo" object. It then loads hero, mob, opponent and friend prefabs into
 * that object, instantiates the party, loads the scene, and runs post-load server checks. The
 * static Build/Apply helpers turn CharacterInformation records into configured hero GameObjects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ARENA_TIER = CSDataLibrary.CArenaDefine.ARENA_TIER;

/// <summary>
/// On a successful entry, StartEntering marks this object DontDestroyOnLoad so the coroutine
/// survives the scene change, and destroys it once the post-load checks pass.
/// </summary>
public class EnterStageScript : MonoBehaviour {

	/// <summary>
	/// Carries Initialize's party arguments unchanged to ScenarioPlayer.Initialize when a stage
	/// scenario plays in place of entering the battle directly.
	/// </summary>
	public class CScenarioPartyInfo
	{
		public Party enterParty;
		public Dictionary<long, CharacterInformation> charInfos;
		public FriendInformation friend;
		public bool bFriendLeader;
		/// <summary>
		/// Party slot index, 0 to 7, that StartEntering fills with the friend's leader instead of
		/// the party's own hero id.
		/// </summary>
		public int friendSlot;
		/// <summary>
		/// Indexed by party slot; StartEntering treats it as eight entries, and a non-null entry
		/// takes the place of an empty party slot.
		/// </summary>
		public CharacterInformationScenario[] scenarioHeroes;
	}
	
	/// <summary>
	/// Cloned by DoScenario when no object named "ScenarioPlayer" exists yet; if unset, DoScenario
	/// only logs an error.
	/// </summary>
	public GameObject scenarioPrefab = null;
	/// <summary>
	/// Set true at the start of StartEntering and reset to false before each of its yield breaks
	/// and at its end; a second entry request is rejected while it is true.
	/// </summary>
	private bool bEnteringLevel = false;

	/// <summary>
	/// Read-only view of bEnteringLevel for other scripts.
	/// </summary>
	public bool ENTERING_LEVEL { get { return bEnteringLevel; } }

	// Enter Params
	protected WORLD_TYPE world;
	/// <summary>
	/// Together with world, these hold the target last given to Initialize or InitializeWorldBoss.
	/// The arena and friend battle entry points leave them unchanged, so ToWorld after such an
	/// entry reuses the earlier values.
	/// </summary>
	protected int act;
	protected int stage;
	protected DUNGEON_DIFFICULTY difficult;
	/// <summary>
	/// Receives OnCancelEnterStage when the friend leader changed. Initialize and
	/// InitializeWorldBoss reset it to null, so SetEventReciever has to be called after them.
	/// </summary>
	protected GameObject eventObject = null;

	/// <summary>
	/// Sends the page door back to the world map, initialised with the stored target. With goTown
	/// the static current menu is switched to Town before the move starts.
	/// </summary>
	public void ToWorld(bool goTown = false)
	{
		GameObject Door_Inst = UtilFunctions.GetPageDoor();

		PageDoorScript pageScript = Door_Inst.GetComponent<PageDoorScript>();

		if (goTown)
		{
			WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Town;
		}

		pageScript.MoveToWorldMap();
		pageScript.Initialize (world, act, stage, difficult);
	}

	/// <summary>
	/// Stores the target, then picks STAGE_POST when bBattlePost is set and STAGE_PRE otherwise. If
	/// bOnlyBattle is false and the data table has a scenario for that scene type, the party
	/// arguments are packed and the scenario plays. Otherwise StartEntering runs with no arena or
	/// world boss data. Example: bBattlePost false, and the table has a STAGE_PRE entry for act 2,
	/// stage 3; DoScenario runs and no server entry happens here. The same call with bOnlyBattle
	/// true skips the table lookup and starts entering at once.
	/// </summary>
	public void Initialize(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty, Party enterParty, Dictionary<long, CharacterInformation> charInfos, FriendInformation friend, bool bFriendLeader, int friendSlot, CharacterInformationScenario[] scenarioHeroes, bool bBattlePost = false, bool bOnlyBattle = false, List<long> ignore_uids = null)
	{
		// Cleared before the entering check, so the receiver set by an earlier call does not carry
		// over to this entry.
		eventObject = null;
		this.world = world;
		this.act = act;
		this.stage = stage;
		this.difficult = difficulty;
		if(!bEnteringLevel)
		{
			// Set on both branches before any scenario or scene loading begins.
			AssetBundleManager.Instance().PENDING_CACHEOUT_FOR_LEVEL = true;
			
			CScenarioClipData.SCENE_TYPE sceneType = bBattlePost ? CScenarioClipData.SCENE_TYPE.STAGE_POST : CScenarioClipData.SCENE_TYPE.STAGE_PRE;

			if(!bOnlyBattle && GameDataTable.Instance().HasScenario(world, difficulty, act, stage, sceneType))
			{
				CScenarioPartyInfo partyInfo = new CScenarioPartyInfo();
				partyInfo.enterParty = enterParty;
				partyInfo.charInfos = charInfos;
				partyInfo.friend = friend;
				partyInfo.bFriendLeader = bFriendLeader;
				partyInfo.friendSlot = friendSlot;
				partyInfo.scenarioHeroes = scenarioHeroes;

				DoScenario(world, act, stage, difficulty, sceneType, partyInfo);
			}
			else
			{
				// The arena arguments get their neutral values: UNRANK tier, zero battle and
				// target ids, no opponent party, and no world boss parties. ignore_uids is carried
				// through to EnterBattleInfo.
				StartCoroutine(StartEntering(world, act, stage, difficulty, enterParty, charInfos, friend, bFriendLeader, friendSlot,
				                             scenarioHeroes, false, ARENA_TIER.UNRANK, 0, 0, null, null, null, null, ignore_uids));
			}
		}
		else
		{
			Debug.LogWarning("Already enter stage");
		}
	}
	
	/// <summary>
	/// Enters ARENA_OFFENSE with act 1 and the tier cast to int as the stage. StartEntering later
	/// passes that stage to EnterArena. The stored world, act and stage fields are not updated
	/// here.
	/// </summary>
	public void InitializeArena(ARENA_TIER tier, Party enterParty, Dictionary<long, CharacterInformation> charInfos, Party opponentParty, Dictionary<long, CharacterInformation> opponentInfo, bool bRevenge, long battleID, long targetNFGUID, string targetName, int targetLV)
	{
		if(!bEnteringLevel)
		{
			AssetBundleManager.Instance().PENDING_CACHEOUT_FOR_LEVEL = true;
			
			StartCoroutine(StartEntering(WORLD_TYPE.ARENA_OFFENSE, 1, (int)tier, DUNGEON_DIFFICULTY.EASY, enterParty, charInfos, null, false, 0, null,
			                             bRevenge, tier, battleID, targetNFGUID, opponentParty, opponentInfo, targetName, null, null, targetLV));
		}
		else
		{
			Debug.LogWarning("Already enter arena");
		}
	}

	/// <summary>
	/// Uses fixed act and stage 1. StartEntering makes no server entry call for ARENATWO and treats
	/// it as succeeded.
	/// </summary>
	public void InitializeArenaTwo(Party enterParty, Dictionary<long, CharacterInformation> charInfos, Party opponentParty,
	                               Dictionary<long, CharacterInformation> opponentInfo, string targetName, int targetLV)
	{
		if(!bEnteringLevel)
		{
			AssetBundleManager.Instance().PENDING_CACHEOUT_FOR_LEVEL = true;
			
			StartCoroutine(StartEntering(WORLD_TYPE.ARENATWO, 1, 1, DUNGEON_DIFFICULTY.EASY, enterParty, charInfos, null, false, 0, null,
			                             false, ARENA_TIER.UNRANK, 0, 0, opponentParty, opponentInfo, targetName, null, null, targetLV));
		}
		else
		{
			Debug.LogWarning("Already enter arenaTwo");
		}
	}

	/// <summary>
	/// bHallOfArana ends up in EnterBattleInfo.bHallOfAnena. FRIEND_BATTLE is not among the worlds
	/// StartEntering lists, so when the server step runs, it uses the generic DungeonEnter call.
	/// </summary>
	public void InitializeFriendBattle(Party enterParty, Dictionary<long, CharacterInformation> charInfos, Party opponentParty,
	                               Dictionary<long, CharacterInformation> opponentInfo, string targetName, int targetLV, bool bHallOfArana)
	{
		if(!bEnteringLevel)
		{
			AssetBundleManager.Instance().PENDING_CACHEOUT_FOR_LEVEL = true;
			
			StartCoroutine(StartEntering(WORLD_TYPE.FRIEND_BATTLE, 1, 1, DUNGEON_DIFFICULTY.EASY, enterParty, charInfos, null, false, 0, null,
			                             false, ARENA_TIER.UNRANK, 0, 0, opponentParty, opponentInfo, targetName, null, null, targetLV, bHallOfArana));
		}
		else
		{
			Debug.LogWarning("Already enter arena");
		}
	}

	/// <summary>
	/// defencePartyIndex travels in the arenaBattleID position of StartEntering. It is cast back to
	/// int for EnterGuildWarBattle before loading and for EnterCheckGuildWarBattle after loading.
	/// </summary>
	public void InitializeGuildArena(Party enterParty, Dictionary<long, CharacterInformation> charInfos, long targetNFGUID,
	                                 int defencePartyIndex, string targetName, int targetLV, Party targetParty, Dictionary<long, CharacterInformation> targetCharInfos)
	{
		if(!bEnteringLevel)
		{
			AssetBundleManager.Instance().PENDING_CACHEOUT_FOR_LEVEL = true;
			
			StartCoroutine(StartEntering(WORLD_TYPE.GUILDARENA, 1, 1, DUNGEON_DIFFICULTY.EASY, enterParty, charInfos, null, false, 0, null,
			                             false, ARENA_TIER.UNRANK, defencePartyIndex, targetNFGUID, targetParty, targetCharInfos, targetName, null, null, targetLV));
		}
		else
		{
			Debug.LogWarning("Already enter arena");
		}
	}

	/// <summary>
	/// Only enterParties[0] becomes the main party; the whole array is passed on as
	/// WorldBossParties. StartEntering reads entries 1 and 2 of that array, so it needs at least
	/// three parties. Unlike Initialize, there is no scenario lookup and no cache-out flag.
	/// </summary>
	public void InitializeWorldBoss(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty, Party[] enterParties, Dictionary<long, CharacterInformation> charInfos)
	{
		eventObject = null;
		this.world = world;
		this.act = act;
		this.stage = stage;
		this.difficult = difficulty;
		
		Party enterParty = null;
		// The array must have at least one element. A null first party leaves enterParty null, and
		// entry is then not started.
		if (enterParties[0] != null)
		{
			enterParty = enterParties[0];
		}

		if (!bEnteringLevel && enterParty != null)
		{
			StartCoroutine(StartEntering(world, act, stage, difficulty, enterParty, charInfos, null, false, 0, null, false, ARENA_TIER.UNRANK, 0, 0, null, null, null, enterParties, null, 0, false));
		}
		else
		{
			Debug.LogWarning("Already enter stage");
		}
	}
	
	/// <summary>
	/// Reuses an existing "ScenarioPlayer" object or clones scenarioPrefab under that name, so at
	/// most one player is found by name. The lobby heroes are removed first. partyInfo may be null
	/// when a scenario plays without a following battle.
	/// </summary>
	public void DoScenario(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty, CScenarioClipData.SCENE_TYPE sceneType, CScenarioPartyInfo partyInfo = null)
	{
		if(scenarioPrefab != null)
		{
			GameObject prevScenarioPlayer = GameObject.Find ("ScenarioPlayer");

			CleanupLobbyParty();
			
			AssetBundleManager.Instance().PENDING_CACHEOUT_FOR_LEVEL = true;
			
			if(prevScenarioPlayer == null)
			{
				prevScenarioPlayer = UtilFunctions.MakeClone(scenarioPrefab, false);

				prevScenarioPlayer.name = "ScenarioPlayer";
			}
			
			ScenarioPlayer scenario = prevScenarioPlayer.GetComponent<ScenarioPlayer>();
			scenario.Initialize(world, difficulty, act, stage, sceneType, partyInfo);
		}
		else
		{
			Debug.LogError("ScenarioPrefab is null!");
		}
	}

	/// <summary>
	/// Runs the whole entry in this order: friend leader refresh, server entry, scenario hero use,
	/// level name, EnterBattleInfo setup, page door close, prefab loading, hero building, scene
	/// load, post-load server checks. Any failure before the scene load puts the player back on the
	/// world map or just drops the loading screen; failures after the load only clear the flag or
	/// go to the world map.
	/// </summary>
	private System.Collections.IEnumerator StartEntering(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty, Party enterParty, Dictionary<long, CharacterInformation> characterDict,
	                                                       FriendInformation friend, bool bFriendLeader, int friendSlot, CharacterInformationScenario[] scenarioHeroes,
	                                                       bool bArenaRevenge = false, ARENA_TIER arenaTier = ARENA_TIER.UNRANK, long arenaBattleID = 0,
	                                                       long arenaTargetNFGUID = 0, Party arenaParty = null, Dictionary<long, CharacterInformation> arenaInfo = null,
	                                                       string arenaTargetName = null, Party[] WorldBossParties = null, List<long> ignore_uids = null, int arenaTargetLV = 0, bool bHallOfAnena = false)
	{
		if(scenarioHeroes == null)
		{
			// Eight empty slots, so the per-slot loop below can index scenarioHeroes by slot
			// without null checks.
			scenarioHeroes = new CharacterInformationScenario[8];
		}

		bEnteringLevel = true;

		AsyncOperation sceneAsyncOp = null;

		bool bSucceed = false;

		if(enterParty == null)
		{
			Debug.LogError("[EnterStageScript] enterParty is null!");
		}

		// NOTE: 친구의 리더카드 정보를 받아옴
		CharacterInformationFriend friendCharInfo = null;
		if(friend != null)
		{
			// Kept so that a leader swapped on the server since the friend list was fetched can be
			// detected after the refetch.
			int prev_leader_vnum = friend.leaderInfo.vnum;

			// Guild worlds take the leader from guild member data; every other world uses the
			// friend leader lookup.
			if(world == WORLD_TYPE.GUILDRAID || world == WORLD_TYPE.GUILDPRACTICE
                || world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
			{
				yield return StartCoroutine(UserDataManager.Instance().GetGuildMemberLeaderInfo(friend.nfguid,
					                          (CharacterInformation info, Dictionary<long, NewItemInformation> items, Dictionary<long, RuneInformation> runes) =>
					{
						friendCharInfo = info as CharacterInformationFriend;
						friendCharInfo.ITEMS = items;
						friendCharInfo.RUNES = runes;
						Debug.Log("get guild member leader " + friendCharInfo.vnum);
					}));
			}
			else
			{
				yield return StartCoroutine(UserDataManager.Instance().GetFriendLeaderInfo(friend.nfguid, (CharacterInformation info,
		                                                                                         Dictionary<long, NewItemInformation> items, Dictionary<long, RuneInformation> runes) =>
				{
					friendCharInfo = info as CharacterInformationFriend;
					friendCharInfo.ITEMS = items;
					friendCharInfo.RUNES = runes;
				}));
			}
			// Example: the cached leader vnum is 1001 and the refetched proto vnum is 1002. The
			// user is told, the flag is cleared, the receiver is notified, and the coroutine ends
			// before any server entry or loading.
			if(friendCharInfo.proto.vnum != prev_leader_vnum)
			{
				Debug.LogError(string.Format("Friend leader changed : {0} -> {1}", prev_leader_vnum, friendCharInfo.vnum));
				yield return MessageBox.ShowOk("Text_FriendLeaderChanged", (bool _result)=>{}, null);
				bEnteringLevel = false;
				if(eventObject != null)
				{
					eventObject.SendMessage("OnCancelEnterStage", SendMessageOptions.DontRequireReceiver);
				}
				yield break;
			}
		}
		// The loading object gets SetDestroy on the early guild raid and world boss failures, when
		// entry is refused, and on success just before the page door takes over.
		GameObject loading = UtilFunctions.GetLoadingProgress();
		// chekcing UserData is ready
		if(UserDataManager.Instance ().userinfo != null && UserDataManager.Instance().charInfo == characterDict)
		{
            string msg = string.Empty;
            MessageBox.PopupType msg_type = MessageBox.PopupType.POPUP_OK;

            // The cost check comes first. Its failure shows the returned message and skips every
            // server entry call, leaving bSucceed false.
            if (UtilFunctions.CheckDungeonCost( world, act, stage, difficult, out msg, out msg_type ) == false )
            {
                yield return MessageBox.ShowOk ( msg, (bool _result) => {} );
                bSucceed = false;
            }
            else if (world == WORLD_TYPE.ARENA_OFFENSE)
			{
				// stage here is the arena tier, as set by InitializeArena.
				yield return StartCoroutine(UserDataManager.Instance().EnterArena(arenaTargetNFGUID, stage, bArenaRevenge, arenaBattleID, (bool r) => bSucceed = r));
			}
			else if (world == WORLD_TYPE.GOLDENCAT)
			{
				// Same call as the default branch. The flag passed is whether the AutoBattle
				// preference equals 0, and the golden cat result is ignored.
				yield return StartCoroutine(UserDataManager.Instance().DungeonEnter(world, act, stage, enterParty, difficulty,
			                                                                  PlayerPrefsScript.GetInt("AutoBattle") == 0,
			                                                                  (bool isSuccess, bool goldencatIsEmergence) => bSucceed = isSuccess));
			}
			else if (world == WORLD_TYPE.ADVENT)
			{
				yield return StartCoroutine(UserDataManager.Instance().DungeonEnter(world, act, stage, enterParty, difficulty,
			                                                                  PlayerPrefsScript.GetInt("AutoBattle") == 0,
			                                                                  (bool isSuccess, bool goldencatIsEmergence) => bSucceed = isSuccess));
			}
			else if (world == WORLD_TYPE.GUILDRAID)
			{
                string err_msg = string.Empty;
				
				// friend is cast with as, so a friend that is not a GuildMemberInformation is
				// passed as null.
				yield return StartCoroutine(UserDataManager.Instance().EnterGuildRaid(enterParty,friend as GuildMemberInformation,
				                                                                      (bool isSuccess, string error_code) => {bSucceed = isSuccess; err_msg = error_code;}));
				// A failed guild raid entry returns to the world map and leaves the error in
				// static fields for GuildRaidScript to show.
				if (bSucceed == false)
				{
					loading.SendMessage("SetDestroy");
					bEnteringLevel = false;
					
					WorldMapScript.SetWorldMapForDungeon(WORLD_TYPE.GUILDRAID);
					
					GameObject Door_Inst = UtilFunctions.GetPageDoor();
					if (Door_Inst)
					{
						Door_Inst.SetActive(true);
						Door_Inst.GetComponent<PageDoorScript>().MoveToWorldMap();
						Door_Inst.GetComponent<PageDoorScript>().Initialize(world, act, stage, difficult);
					}
					
					GuildRaidScript.bGuildRaidEnterError = true;
                    GuildRaidScript.GuildRaidEnterError_msg = err_msg;

					yield break;
				}
			}
			else if(world == WORLD_TYPE.GUILDPRACTICE || world == WORLD_TYPE.ARENATWO || world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
			{
				// These worlds need no server entry call before loading.
				bSucceed = true;
			}
			else if(world == WORLD_TYPE.GUILDARENA)
			{
				// arenaBattleID holds the defence party index from InitializeGuildArena.
				yield return StartCoroutine(UserDataManager.Instance().EnterGuildWarBattle(arenaTargetNFGUID, (int)arenaBattleID, enterParty,
				                                                                                 (bool response) => {bSucceed = response;}));
			}
			else if (world == WORLD_TYPE.WORLDBOSS)
			{
				string err_msg = string.Empty;
				
				yield return StartCoroutine(UserDataManager.Instance().EnterWorldBoss(act, WorldBossParties,
				                                                                      (bool isSuccess, string error_code) => {bSucceed = isSuccess; err_msg = error_code;}));
				// Same recovery as the guild raid path, without an error message.
				if (!bSucceed)
				{
					loading.SendMessage("SetDestroy");
					bEnteringLevel = false;
					
					GameObject Door_Inst = UtilFunctions.GetPageDoor();
					if (Door_Inst)
					{
						Door_Inst.SetActive(true);
						Door_Inst.GetComponent<PageDoorScript>().MoveToWorldMap();
						Door_Inst.GetComponent<PageDoorScript>().Initialize(world, act, stage, difficult);
					}
					
					yield break;
				}
			}
			else
			{
                yield return StartCoroutine(UserDataManager.Instance().DungeonEnter(world, act, stage, enterParty, difficulty,
			                                                            PlayerPrefsScript.GetInt("AutoBattle") == 0,
			                                                            (bool isSuccess, bool goldencatIsEmergence) => bSucceed = isSuccess));
			}
		}
		else
		{
			// The server step is skipped when user info is not loaded or characterDict is not the
			// user's own charInfo dictionary; the comparison is by reference.
			bSucceed = true;
		}
		
		// starting enter
		if(bSucceed)
		{
			// scenario hero ready
			if(scenarioHeroes != null)
			{
				// Collects the ids of the scenario heroes actually placed. The server is told only
				// when there is at least one, and its reply is ignored.
				List<int> useScenarioHeroes = new List<int>();

				foreach(CharacterInformationScenario scenario in scenarioHeroes)
				{
					if(scenario != null)
					{
						useScenarioHeroes.Add((int)scenario.id);
					}
				}

				if(useScenarioHeroes.Count > 0)
				{
					yield return StartCoroutine(UserDataManager.Instance().UseScenarioHero(world, act, stage, difficulty, useScenarioHeroes, (bool r) => {}));
				}
			}

			if(world == WORLD_TYPE.STAGE)
			{
				// Only STAGE entries remember the last act, stage and difficulty; ADVENT stores
				// its act under a separate key.
				PlayerPrefsScript.SetInt("LastAct", act);
				PlayerPrefsScript.SetInt("LastStage", stage);
				PlayerPrefsScript.SetInt("LastDifficult", (int)difficulty);
			}
			else if(world == WORLD_TYPE.ADVENT)
			{
				PlayerPrefsScript.SetInt("LastAdventTap", act);
			}
			
			// setup level name
			string levelName = string.Empty;
			// Arena-style worlds use fixed scene names. Guild practice looks its scene up in the
			// GUILDRAID table. Every other world uses its own table entry.
			if(world == WORLD_TYPE.ARENA_OFFENSE || world == WORLD_TYPE.FRIEND_BATTLE)
			{
				levelName = "Arena/ArenaStage";
			}
			else if(world == WORLD_TYPE.ARENATWO)
			{
				levelName = "Arena/ArenaTwoStage";
			}
			else if(world == WORLD_TYPE.GUILDARENA)
			{
				levelName = "GuildWar/GuildWarBattleStage";
			}
			else if(world == WORLD_TYPE.GUILDPRACTICE || world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
			{
				levelName = GameDataTable.Instance().GetSceneName(WORLD_TYPE.GUILDRAID, act, stage, difficulty);
			}
			else
			{
				levelName = GameDataTable.Instance().GetSceneName(world, act, stage, difficulty);
			}

			// make enterBattleInfoObj
			GameObject oldBattleInfo = GameObject.Find("enterBattleInfo");

			Dictionary<string, GameObject> heroLoadedPrefabs = null;

			if (oldBattleInfo != null)
			{
				EnterBattleInfo oldEnterScript = oldBattleInfo.GetComponent<EnterBattleInfo>();

				if(oldEnterScript == null 
				   || oldEnterScript.world != world
				   || oldEnterScript.Act != act 
				   || oldEnterScript.Stage != stage 
				   || oldEnterScript.difficult != difficult)
				{
					heroLoadedPrefabs = oldEnterScript.LoadedPrefabs;
					Destroy (oldBattleInfo);
					oldBattleInfo = null;
				}
			}

			GameObject enterBattleInfoObj = oldBattleInfo == null ? new GameObject("enterBattleInfo") : oldBattleInfo;

			// A fresh object needs the component added; a kept one already has it, along with its
			// earlier data.
			EnterBattleInfo enterInfo = oldBattleInfo == null 
										? enterBattleInfoObj.AddComponent<EnterBattleInfo>() 
										: enterBattleInfoObj.GetComponent<EnterBattleInfo>();
			enterInfo.world = world;
			enterInfo.difficult = difficulty;
			enterInfo.world = world;
			enterInfo.Act = act;
			enterInfo.Stage = stage;
			enterInfo.ignore_uids = ignore_uids;
			
			// Every world except GUILDPRACTICE starts at zone 1; GUILDPRACTICE_CONTINUE is reset
			// as well.
			if(world != WORLD_TYPE.GUILDPRACTICE)
			{
				Battle.Zone = 1;
			}

            if (world == WORLD_TYPE.GUILDRAID ||
                world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
			{
				// Raid state is fetched into EnterBattleInfo for the raid and the continued
				// practice before loading.
				yield return StartCoroutine(UserDataManager.Instance().GetGuildRaidInfo(UserDataManager.Instance().userinfo.guildId, (gr)=>{enterInfo.raidInfo = gr;}, false));
			}
			if(world == WORLD_TYPE.WORLDBOSS)
			{
				// The score table is stored only when the request succeeded and returned a table;
				// a failure only logs a warning.
				Dictionary<long,long> ScoreTable = null;
				bool IsSucceed = false;
				yield return StartCoroutine(UserDataManager.Instance().GetWorldBossScore(act, (bool succed, Dictionary<long, long> table) => {IsSucceed = succed; ScoreTable = table;}));

				if (IsSucceed)
				{
					if (ScoreTable != null)
					{
						enterInfo.WorldBossScoreTable = ScoreTable;
					}
				}
				else
				{
					Debug.LogWarning("Can't Get WorldBossScoreTable");
				}

				enterInfo.WorldBossParties = WorldBossParties;
				enterInfo.nextPartyFace = new Dictionary<KeyValuePair<int,int>, string>();
				// Only parties 1 and 2 are handled here. A leader index outside 0 to 7 skips the
				// party, and the leader skill lookup (102) uses a level of at least 1. When that
				// data exists, the leader buff and every member's passive buff are applied;
				// otherwise only faces are recorded. Faces are keyed by (party index, slot).
				// Example: party 2, slot 5 gives the key (2, 5).
				for(int i = 1; i<3 ; i++)
				{
					Party party = enterInfo.WorldBossParties[i];
					int leaderIndex = party.leader;
					if(leaderIndex > -1 && leaderIndex < 8)
					{
						long heroNum = party[party.leader];
						CharacterInformation leader = UserDataManager.Instance().charInfo[heroNum];

						var data = GameDataTable.Instance().GetSkillLevelData(leader.vnum, 102, System.Math.Max(1, leader.leader_level)); //leader skill is 102
						if (data != null)
						{
							enterInfo.ApplyLeaderBuff(data, i, world);

							for(int j = 0; j < 8; ++j)
							{
								CharacterInformation heroInfo;
								if(party[j] != 0 && UserDataManager.Instance().charInfo.TryGetValue(party[j], out heroInfo))
								{
									enterInfo.ApplyPassiveBuff(heroInfo.proto, i);
									var key_value = new KeyValuePair<int, int>(i, j);
									enterInfo.nextPartyFace.Add(key_value, heroInfo.FACE);
								}
							}
						}
						else
						{
							for(int j = 0; j < 8; ++j)
							{
								if(party[j] != 0)
								{
									long _key = party[j];
									CharacterInformation heroInfo;
									if(UserDataManager.Instance().charInfo.TryGetValue(_key, out heroInfo))
									{
										var key_value = new KeyValuePair<int, int>(i, j);
										enterInfo.nextPartyFace.Add(key_value, heroInfo.FACE);
									}
								}
							}
						}
					}
				}
			}
			else if(world == WORLD_TYPE.FRIEND_BATTLE)
			{
				enterInfo.bHallOfAnena = bHallOfAnena;
			}

			// The info object, this object and the page door must survive the scene change that
			// follows.
			DontDestroyOnLoad(enterBattleInfoObj);
			
			// enter battle info
			DontDestroyOnLoad(this.gameObject);
			
			loading.SendMessage("SetDestroy");
			
			GameObject pageDoor = UtilFunctions.GetPageDoor ();
			pageDoor.SetActive(true);
			DontDestroyOnLoad(pageDoor);
			PageDoorScript pageScript = pageDoor.GetComponent<PageDoorScript>();
			pageScript.Initialize(world, act, stage, difficulty);
			
			// Polls every 0.1 seconds until the door reports closed. A destroyed door also ends
			// the wait.
			while(pageScript && !pageScript.IsClosed())
			{
				yield return new WaitForSeconds(0.1f);
			}

			// Reset before the scene load starts. OnLevelWasLoaded sets it, and the wait after
			// activation depends on it.
			bTransLevelWasLoaded = false;
			// Only DUNGEON lets LoadHeros cache the party hero prefabs; every other world passes
			// true.
			bool bNoCache = world != WORLD_TYPE.DUNGEON;

            yield return StartCoroutine(LoadCharacterPrefabs(enterInfo, enterParty, scenarioHeroes, characterDict, bNoCache, heroLoadedPrefabs));

			// Each finished load group adds 0.1 to the door's progress: party, mobs, then opponent
			// and friend when present, so at most 0.4 in total.
			PageDoorScript.NewProgressValue += 0.1f;
			
			// prefab load
			yield return StartCoroutine(LoadMobPrefabs(enterInfo));

			PageDoorScript.NewProgressValue += 0.1f;
			
			if(arenaParty != null)
			{
				// Opponent heroes go into the same LoadedPrefabs with caching off and no reuse
				// dictionary. BuildCharacterPartyArray then throws if an opponent slot id is
				// missing from arenaInfo.
				yield return StartCoroutine(LoadCharacterPrefabs(enterInfo, arenaParty, null, arenaInfo, true, null));
				
				// arena opponent battle info
				CharacterInformation[] infos = BuildCharacterPartyArray(arenaParty, arenaInfo);
				enterInfo.arenaTier = arenaTier;
				enterInfo.arenaOpponentLeaderSlot = arenaParty.leader;
				enterInfo.arenaOpponentHeroes = infos;
				enterInfo.arenaOpponentName = arenaTargetName;
				enterInfo.arenaOpponentLV = arenaTargetLV;
				enterInfo.arenaOpponentNFGUID = arenaTargetNFGUID;

				PageDoorScript.NewProgressValue += 0.1f;
			}
			
			if(friend != null)
			{
				// The refreshed leader replaces the stale one before its prefab is loaded.
				friend.leaderInfo = friendCharInfo;

				yield return StartCoroutine(LoadFriendPrefabs(enterInfo, friend));

				PageDoorScript.NewProgressValue += 0.1f;
			}
			
			// party heroes ready and modify
			long[] ids = {enterParty.slot0, enterParty.slot1, enterParty.slot2, enterParty.slot3, enterParty.slot4, enterParty.slot5, enterParty.slot6, enterParty.slot7};
			CharacterInformation[] characterInfos = new CharacterInformation[8];
			bool[] scenarioFlags = new bool[8];

			for(int slot_idx = 0; slot_idx < 8; ++slot_idx)
			{
				if(friend != null && slot_idx == friendSlot)
				{
					if(friendCharInfo != null)
					{
						bool bSuccessUseFriend = true;

						if(world != WORLD_TYPE.GUILDRAID && world != WORLD_TYPE.GUILDPRACTICE && world != WORLD_TYPE.GUILDPRACTICE_CONTINUE)
						{
							yield return StartCoroutine(UserDataManager.Instance().UseFriendLeader(friend.nfguid, (bool r) => bSuccessUseFriend = r));
						}
						if(bSuccessUseFriend)
						{
							characterInfos[slot_idx] = friendCharInfo;
						}
					}
					else
					{
						Debug.LogError("friendCharInfo is null!");
					}
				}
				else if(ids[slot_idx] != 0 || scenarioHeroes[slot_idx] != null)
				{
					if(scenarioHeroes[slot_idx] != null)
					{
						characterInfos[slot_idx] = scenarioHeroes[slot_idx];
						scenarioFlags[slot_idx] = true;
					}

					if(characterDict.ContainsKey(ids[slot_idx]))
					{
						characterInfos[slot_idx] = characterDict[ids[slot_idx]];
					}
				}
			}
			
			// Lobby heroes are removed before the battle heroes are instantiated.
			CleanupLobbyParty();
			
			// The list has one entry per slot, with null for empty slots, so index 4 below is slot
			// 4.
			List<GameObject> joinedPlayers = BuildHeroes(enterInfo.LoadedPrefabs, characterInfos, enterParty.leader, world);
			enterInfo.heroes = joinedPlayers;

			// In these worlds the hero in slot 4 is also flagged as leader, in addition to the
			// party's leader slot.
			if(world == WORLD_TYPE.GUILDRAID || world == WORLD_TYPE.ADVENT || world == WORLD_TYPE.GUILDPRACTICE
                || world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
			{
				if(joinedPlayers.Count > 4 && joinedPlayers[4] != null)
				{
					PlayerController pc = joinedPlayers[4].GetComponent<PlayerController>();
					if(pc != null)
					{
						pc.Leader = true;
					}
					else
					{
						Debug.LogError("[StartEntering] Not found PlayerController in GuildMember's character");
					}
				}
			}
			
			// load scene
			yield return StartCoroutine (AssetBundleManager.Instance ().LoadScene (levelName, (AsyncOperation asyncOp) => {
				sceneAsyncOp = asyncOp;
			}));
			
			// sceneAsyncOp is filled by the LoadScene callback. Activation is allowed only after
			// the heroes exist, and the loop waits for OnLevelWasLoaded rather than the operation
			// itself.
			sceneAsyncOp.allowSceneActivation = true;
			
			while (bTransLevelWasLoaded == false)
			{
				yield return null;
			}

			// Guild war entry is checked again after the scene is loaded. On failure only the flag
			// is cleared, and this object stays alive. On success, one message announcing the
			// attack goes to the player's own guild chat, and another goes to the opponent guild
			// by its id.
			if(world == WORLD_TYPE.GUILDARENA)
			{
				bSucceed = false;
				yield return StartCoroutine(UserDataManager.Instance().EnterCheckGuildWarBattle(arenaTargetNFGUID, (int)arenaBattleID, enterParty,
				                                                                                    (bool response) => {bSucceed = response;}));
				if(false == bSucceed)
				{
					bEnteringLevel = false;
					yield break;
				}

				ChatManager.Instance().SendChat(Localization.Format("Text_GuildChat_GuildWarAttack", 
				                                                    UserDataManager.Instance().userinfo.username, arenaTargetName), ChatManager.MessageInfo.Type.GuildChat);

				ChatManager.Instance().SendChat(Localization.Get("Text_GuildChat_GuildWarDefence"), 
				                                ChatManager.MessageInfo.Type.OtherGuildChat,UserDataManager.Instance().userinfo.guildWarOpponent.ToString());
			}

			if(world == WORLD_TYPE.WORLDBOSS)
			{
				string err_msg = string.Empty;
				// Reset so that only this check's reply decides the outcome.
				bSucceed = false;
				
				yield return StartCoroutine(UserDataManager.Instance().EnterCheckWorldBoss(act,
				                                                                           (bool IsSucced, string error_code) => {bSucceed = IsSucced; err_msg = error_code;}));
				// A failed post-load world boss check sends the player back to the world map and
				// posts the error for WorldBossScript.
				if (!bSucceed)
				{
					bEnteringLevel = false;
					WorldMapScript.SetWorldMapForDungeon(WORLD_TYPE.WORLDBOSS);
					
					GameObject Door_Inst = UtilFunctions.GetPageDoor();
					if (Door_Inst)
					{
						Door_Inst.SetActive(true);
						Door_Inst.GetComponent<PageDoorScript>().MoveToWorldMap();
						Door_Inst.GetComponent<PageDoorScript>().Initialize(world, act, stage, difficult);
					}
					
					WorldBossScript.bWorldBossEnterError = true;
					WorldBossScript.bWorldBossEnterError_msg = err_msg;

					yield break;
				}
			}

			// Same recovery as the pre-load guild raid failure, except the loading object was
			// already destroyed earlier.
			if(world == WORLD_TYPE.GUILDRAID)
			{
                string err_msg = string.Empty;
				
				yield return StartCoroutine(UserDataManager.Instance().EnterGuildRaidCheck(enterParty,friend as GuildMemberInformation,
				                                                                           (bool isSuccess, string error_code) => {bSucceed = isSuccess; err_msg = error_code;}));
				if (bSucceed == false)
				{
					bEnteringLevel = false;
					WorldMapScript.SetWorldMapForDungeon(WORLD_TYPE.GUILDRAID);
					
					GameObject Door_Inst = UtilFunctions.GetPageDoor();
					if (Door_Inst)
					{
						Door_Inst.SetActive(true);
						Door_Inst.GetComponent<PageDoorScript>().MoveToWorldMap();
						Door_Inst.GetComponent<PageDoorScript>().Initialize(world, act, stage, difficult);
					}
					
					GuildRaidScript.bGuildRaidEnterError = true;
                    GuildRaidScript.GuildRaidEnterError_msg = err_msg;

					yield break;
				}
			}
			
			// This object was made DontDestroyOnLoad above, so it has to be destroyed explicitly
			// once entry is complete.
			gameObject.SetActive(false);
			Destroy(this.gameObject);
		}
		else
		{
			// Entry was refused or failed a server step, so only the loading screen is removed.
			loading.SendMessage("SetDestroy");
		}
	
		bEnteringLevel = false;
		yield return null;
	}

	/// <summary>
	/// Does nothing when there is no UI root. With a WorldMapScript, it destroys that script's
	/// prev_heroes and empties the list. Without one, it destroys every "Player"-tagged object that
	/// has a PlayerController. Because Unity defers Destroy to the end of the frame, those objects
	/// are renamed and untagged first, so tag and name lookups made in the meantime skip them.
	/// </summary>
	void CleanupLobbyParty()
	{
		
		GameObject eventScriptObj = UtilFunctions.GetUIRoot();
		if(eventScriptObj != null)
		{
			WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
			
			if(worldMapScript)
			{
				// prev prefabs actions
				
				if(worldMapScript.prev_heroes != null)
				{
					// Entries already destroyed test false and are skipped.
					for(int i = 0; i < worldMapScript.prev_heroes.Count; ++i)
					{
						GameObject findPlayer = worldMapScript.prev_heroes[i];
						if(findPlayer)
						{
							findPlayer.SetActive(false);
							Destroy(findPlayer);
						}
					}
					
					worldMapScript.prev_heroes.Clear();
				}
			}
			else
			{
				GameObject[] prevPlayers = GameObject.FindGameObjectsWithTag("Player");
				
				foreach(GameObject oldPlayer in prevPlayers)
				{
					if(oldPlayer == null || oldPlayer.GetComponent<PlayerController>() == null)
					{
						Debug.Log("[CleanupLobbyParty] Invalid oldPlayer");
						continue;
					}
					
					// Releases the hero from surviving scene loads before it is destroyed.
					oldPlayer.GetComponent<PlayerController>().SetDontDestroyOnLoad(false);
					oldPlayer.name = "Deleted";
					oldPlayer.tag = "Untagged";
					oldPlayer.SetActive(false);
					Destroy(oldPlayer);
				}
			}
		}
	}

	/// <summary>
	/// Bridges the Unity scene-loaded message to the wait loop in StartEntering.
	/// </summary>
	bool bTransLevelWasLoaded= false;

	/// <summary>
	/// Unity message sent after a scene loads. This object receives it because StartEntering marked
	/// it DontDestroyOnLoad before loading.
	/// </summary>
	void OnLevelWasLoaded()
	{
		bTransLevelWasLoaded = true;
	}

	/// <summary>
	/// Collects the prefab path of every monster in every wave of the stage and loads the ones not
	/// yet in LoadedMobPrefabs in a single request. A missing stat row or a null loaded prefab
	/// throws, aborting the entry. Two monsters sharing a prefab add the same path twice; the
	/// callback skips the second copy because the first was just added.
	/// </summary>
	IEnumerator LoadMobPrefabs(EnterBattleInfo enterInfo)
	{
		List<string> prefabPaths = new List<string>();
		SWaveInfo[] waves = null;
		
		if(enterInfo.world == WORLD_TYPE.GUILDPRACTICE || world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
		{
			// Guild practice stages read their waves from the GUILDRAID table.
			waves = GameDataTable.Instance().GetStageData(WORLD_TYPE.GUILDRAID, enterInfo.Act, enterInfo.Stage, enterInfo.difficult);
		}
		else
		{
			waves = GameDataTable.Instance().GetStageData(enterInfo.world, enterInfo.Act, enterInfo.Stage, enterInfo.difficult);
		}
		
		foreach(SWaveInfo wave in waves)
		{
			List<SMonsterInfo> mobs = GameDataTable.Instance().GetMonsterInfos(wave.waveNo);

			foreach(SMonsterInfo mob in mobs)
			{
				if(mob != null)
				{
					// The stat lookup uses the monster's number and level, and its prefab_path is
					// the asset name to load.
					CharacterStatInfo stat = GameDataTable.Instance().GetCharacterInfo(0, mob.No, mob.Level);
					if(stat == null)
					{
						string error_msg = "[LoadMobInfos]Not found mob info\n";
						error_msg += "\tVnum : " + mob.No;
						error_msg += "\tWorld:" + enterInfo.world + " Act:" + enterInfo.Act + " Stage:" + enterInfo.Stage + " Zone:" + wave.Zone + " Wave:" + wave.waveRound;
						throw new System.Exception(error_msg);
					}
					
					if(!enterInfo.LoadedMobPrefabs.ContainsKey(stat.prefab_path))
					{
						prefabPaths.Add(stat.prefab_path);//asset name
					}
				}
			}
		}

		// Results are matched to prefabPaths by index, and caching is not disabled for mobs.
		yield return StartCoroutine(AssetBundleManager.Instance ().LoadHeros (prefabPaths.ToArray (), (GameObject[] prefabs) =>
		{
			for (int i = 0; i < prefabPaths.Count; ++i) 
			{
				if (enterInfo.LoadedMobPrefabs.ContainsKey (prefabPaths [i])) 
				{
					continue;
				}

				GameObject mobPrefab = prefabs [i];

				if (mobPrefab == null) 
				{
					string error_msg = "[LoadMobInfos]Prefab load error path:" + prefabPaths [i];
					throw new System.Exception (error_msg);
				}

				enterInfo.LoadedMobPrefabs.Add (prefabPaths [i], mobPrefab);
			}
		}, false));
	}
	
	/// <summary>
	/// Walks all eight slots. Each slot resolves to its scenario hero when present, or else to
	/// heroInfos by party id. A prefab already in LoadedPrefabs is skipped; one found in
	/// cachePrefabs is copied in without loading; any other is queued. A hero shown in a style
	/// other than NONE also needs its FACE prefab. Everything queued is fetched in one LoadHeros
	/// call and added under its path.
	/// </summary>
	IEnumerator LoadCharacterPrefabs(EnterBattleInfo enterInfo, Party party, CharacterInformationScenario[] scenarioHeroes, 
	                                 Dictionary<long,CharacterInformation> heroInfos, bool bNoCache = false, Dictionary<string,GameObject> cachePrefabs = null)
	{
		bool TRUE = true;

		List<string> prefabPaths = new List<string>();
		
		for(int partyIndex = 0; partyIndex < 8; ++partyIndex)
		{
			if(party[partyIndex] != 0 || (scenarioHeroes != null && scenarioHeroes[partyIndex] != null))
			{
				// Only checked when scenarioHeroes is given; with null, a missing id fails at the
				// dictionary indexer below instead.
				if(scenarioHeroes != null && scenarioHeroes[partyIndex] == null && !heroInfos.ContainsKey(party[partyIndex])) 
				{
					string msg = "[LoadCharacterPrefabs]Not found hero id: " + party[partyIndex];
					throw new System.Exception(msg);
				}

				CharacterInformation heroInfo = null;

				if(scenarioHeroes != null && scenarioHeroes[partyIndex] != null)
				{
					heroInfo = scenarioHeroes[partyIndex];
				}
				else
				{
					heroInfo = heroInfos[party[partyIndex]];
				}

				// cachePrefabs is the LoadedPrefabs of a discarded EnterBattleInfo, so its entries
				// can be reused as they are.
				bool bCachedHero = (cachePrefabs != null && cachePrefabs.ContainsKey(heroInfo.proto.PREFAB) == TRUE);
				bool bLoadedHero = enterInfo.LoadedPrefabs.ContainsKey(heroInfo.proto.PREFAB) == TRUE;

				if(!bCachedHero && !bLoadedHero)
				{
					prefabPaths.Add(heroInfo.proto.PREFAB);
				}
				else if(!bLoadedHero && bCachedHero)
				{
					enterInfo.LoadedPrefabs.Add(heroInfo.proto.PREFAB, cachePrefabs[heroInfo.proto.PREFAB]);
				}
				
				if(heroInfo.show_style != CostumeState.NONE)
				{
					string costumeName = heroInfo.FACE;

					bool bCachedCostumeHero = (cachePrefabs != null && cachePrefabs.ContainsKey(costumeName) == TRUE);
					bool bLoadedCostumeHero = enterInfo.LoadedPrefabs.ContainsKey(costumeName) == TRUE;

					if(!bCachedCostumeHero && !bLoadedCostumeHero)
					{
						prefabPaths.Add(costumeName);
					}
					else if(!bLoadedCostumeHero && bCachedCostumeHero)
					{
						enterInfo.LoadedPrefabs.Add(costumeName, cachePrefabs[costumeName]);
					}
				}
			}
		}
		
		yield return StartCoroutine(AssetBundleManager.Instance().LoadHeros(prefabPaths.ToArray(), (GameObject[] prefabs) =>
		{
			for(int i = 0; i < prefabPaths.Count; ++i)
			{
				// A path queued twice for two heroes is added once; later copies are skipped here.
				if(enterInfo.LoadedPrefabs.ContainsKey(prefabPaths[i]))
				{
					continue;
				}
				
				GameObject heroPrefab = prefabs[i];
				
				if(heroPrefab == null)
				{
					string error_msg = "[LoadCharacterPrefabs]Prefab load error path:" + prefabPaths[i];
					throw new System.Exception(error_msg);
				}

				enterInfo.LoadedPrefabs.Add(prefabPaths[i], heroPrefab);
			}
		}, bNoCache));
	}
	
	/// <summary>
	/// Loads the friend leader's base prefab and, for a non-NONE style, its FACE prefab, one
	/// request each, skipping what is already loaded. A null result throws.
	/// </summary>
	IEnumerator LoadFriendPrefabs(EnterBattleInfo enterInfo, FriendInformation friend)
	{
		if(!enterInfo.LoadedPrefabs.ContainsKey(friend.leaderInfo.proto.PREFAB))
		{
			GameObject prefab = null;
			yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(friend.leaderInfo.proto.PREFAB, (GameObject inPrefab) => {prefab = inPrefab;}, true));
			
			if(prefab == null)
			{
				string error_msg = "[LoadMobInfos]Prefab load error path:" + friend.leaderInfo.proto.PREFAB;
				throw new System.Exception(error_msg);
			}
			
			enterInfo.LoadedPrefabs.Add(friend.leaderInfo.proto.PREFAB, prefab);
		}
		
		if(friend.leaderInfo.show_style != CostumeState.NONE)
		{
			GameObject prefab = null;
			
			if(!enterInfo.LoadedPrefabs.ContainsKey(friend.leaderInfo.FACE))
			{
				yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(friend.leaderInfo.FACE, (GameObject inPrefab) => {prefab = inPrefab;}, true));
				
				if(prefab == null)
				{
					string error_msg = "[LoadMobInfos]Prefab load error path:" + friend.leaderInfo.FACE;
					throw new System.Exception(error_msg);
				}
				
				enterInfo.LoadedPrefabs.Add(friend.leaderInfo.FACE, prefab);
			}
		}
	}

	// Statics

	// for friend heroes
	public static GameObject BuildHero(Dictionary<string, GameObject> loadedPrefabs, CharacterInformation info, bool bLeader, int place_Index, int party_Index, WORLD_TYPE world)
	{
		GameObject heroObject = InstantiateHero(loadedPrefabs, info);

		heroObject.tag = "Player";
		heroObject.layer = LayerMask.NameToLayer("Player");
		heroObject.transform.localRotation = Quaternion.Euler(new Vector3(0f, 90f, 0f));
		
		PlayerController controlScript = heroObject.GetComponent<PlayerController>();

		if(info is CharacterInformationScenario)
		{
			controlScript.characterInfo.scenarioHero = true;
		}
		
		heroObject.SendMessage("SetDontDestroyOnLoad", true);
		
		if(info is CharacterInformationFriend)
		{
			controlScript.Friend = true;
		}

		controlScript.Leader = bLeader;

		ApplyStat(heroObject, info, place_Index, party_Index, world);

		return heroObject;
	}

	/// <summary>
	/// Builds one list entry per characterInfos element, null for empty slots, so list indexes
	/// equal slot indexes. Only the slot equal to leaderIDX is flagged leader. Stats are applied
	/// after all heroes exist, with each slot index becoming PLACE_INDEX. The capacity of 4 is only
	/// an initial size.
	/// </summary>
	public static List<GameObject> BuildHeroes(Dictionary<string, GameObject> loadedPrefabs, CharacterInformation[] characterInfos, int leaderIDX, WORLD_TYPE world)
	{
		List<GameObject> joinedPlayers = new List<GameObject>(4);

		for(int i = 0; i < characterInfos.Length; ++i)
		{
			CharacterInformation info = characterInfos[i];

			if(info == null)
			{
				joinedPlayers.Add(null); 	continue;
			}

			GameObject playerObject = InstantiateHero(loadedPrefabs, info);

			playerObject.tag = "Player";
			playerObject.layer = LayerMask.NameToLayer("Player");
			playerObject.transform.localRotation = Quaternion.Euler(new Vector3(0f, 90f, 0f));
			
			PlayerController controlScript = playerObject.GetComponent<PlayerController>();

			if(info is CharacterInformationScenario)
			{
				controlScript.characterInfo.scenarioHero = true;
			}
			
			playerObject.SendMessage("SetDontDestroyOnLoad", true);
			
			if(info is CharacterInformationFriend)
			{
				controlScript.Friend = true;
			}
			
			if(leaderIDX == i)
			{
				controlScript.Leader = true;
			}
			
			joinedPlayers.Add(playerObject);
		}
		
		ApplyBattleStat(joinedPlayers.ToArray(), characterInfos, leaderIDX, world);
		
		return joinedPlayers;
	}

	/// <summary>
	/// Returns null when the base prefab was not loaded. A costume with nonzero cnum, or any awaken
	/// style, clones the FACE prefab and copies costume data from the base prefab; that FACE prefab
	/// must be in loadedPrefabs. Otherwise the base prefab is cloned.
	/// </summary>
	protected static GameObject InstantiateHero(Dictionary<string,GameObject> loadedPrefabs, CharacterInformation info)
	{
		if(loadedPrefabs.ContainsKey(info.proto.PREFAB))
		{
			GameObject heroPrefab = loadedPrefabs[info.proto.PREFAB];

			GameObject playerObject = null;
			
			if((info.cnum != 0 && info.show_style == CostumeState.COSTUME) || info.show_style == CostumeState.AWAKEN_0 || info.show_style == CostumeState.AWAKEN_1 || info.show_style == CostumeState.AWAKEN_2)
			{
				GameObject costumePrefab = loadedPrefabs[info.FACE];
				playerObject = UtilFunctions.MakeClone(costumePrefab, true);
				UtilFunctions.ApplyCostume(heroPrefab, playerObject);
			}
			else
			{
				playerObject = UtilFunctions.MakeClone(heroPrefab, true);
			}

			playerObject.SendMessage("SetDontDestroyOnLoad", true);
			
			ApplySkills(info, playerObject);

			return playerObject;
		}

		return null;
	}
	
	/// <summary>
	/// Skill levels get the rune bonus but never exceed each skill's max. Example: level 4, bonus
	/// 2, max 5 gives 5. index advances only for enabled Skill components, so the first three
	/// enabled ones take levels 0, 1 and 2; the level list holds three entries. Passive scripts use
	/// slot 101 and leader scripts slot 102 in the lookup.
	/// </summary>
	protected static void ApplySkills(CharacterInformation info, GameObject player)
	{
		Skill[] skillScripts = player.GetComponents<Skill>();
		
		// Apply Skill Data
		int SkillLivelUP = info.SPECIAL_RUNE_STAT.SkillLevelUp;
		int[] skillLevelList = null;
		if (SkillLivelUP == 0)
		{
			skillLevelList = new int[] { info.skill_level_0, info.skill_level_1, info.skill_level_2 };
		}
		else
		{
			skillLevelList = new int[] { System.Math.Min(info.skill_level_0 + SkillLivelUP, info.skill_max_level_0), System.Math.Min(info.skill_level_1 + SkillLivelUP, info.skill_max_level_1), System.Math.Min(info.skill_level_2 + SkillLivelUP, info.skill_max_level_2) };
		}
		
		int index = 0;
		
		for(int i = 0; skillScripts != null && i < skillScripts.Length; ++i)
		{
			Skill skillScript = skillScripts[i];
			 
			if(skillScript != null && skillScript.enabled)
			{
				CSDataLibrary.CHeroSkillLevelData skillData = GameDataTable.Instance().GetSkillLevelData(info.vnum, skillScript.Slot, skillLevelList[index]);
				if (skillData != null)
				{
					skillScript.ApplySkillData(skillData);
					// Level is set only when data exists; a missing row leaves the component as it
					// was and only warns.
					skillScript.Level = skillLevelList[index];
				}
				else
				{
					Debug.LogWarning(string.Format("Skill data not found. Vnum:{0}, Slot:{1}, Level:{2}", info.vnum, skillScript.Slot, skillLevelList[index]));
				}
				++index;
			}
		}
		
		PassiveScript[] passiveScripts = player.GetComponents<PassiveScript>();
		
		for(int i = 0; passiveScripts != null && i < passiveScripts.Length; ++i)
		{
			PassiveScript passiveScript = passiveScripts[i];
			
			if(passiveScript != null && passiveScript.enabled)
			{
				// The lookup level is at least 1, but Level keeps the raw value. Example:
				// passive_level 0 looks up level 1 and sets Level 0.
				int passiveLevel = System.Math.Max(1, info.passive_level);
				CSDataLibrary.CHeroSkillLevelData skillData = GameDataTable.Instance().GetSkillLevelData(info.vnum, 101, passiveLevel);

				if (skillData != null)
				{
					passiveScript.ApplySkillData(skillData);
					passiveScript.Level = info.passive_level;
				}
				else
				{
					Debug.LogWarning(string.Format("Skill data not found. Vnum:{0}, Slot:{1}, Level:{2}", info.vnum, 101, info.passive_level));
				}
			}
		}
		
		LeaderScript[] leaderSkillScripts = player.GetComponents<LeaderScript>();

		for(int i = 0; leaderSkillScripts != null && i < leaderSkillScripts.Length; ++i)
		{
			LeaderScript leaderSkillScript = leaderSkillScripts[i];
			
			if(leaderSkillScript != null && leaderSkillScript.enabled)
			{
				// Same rule as the passive level: at least 1 for the lookup, raw value for Level.
				int leaderSkillLevel = System.Math.Max(1, info.leader_level);
				CSDataLibrary.CHeroSkillLevelData leaderSkillData = GameDataTable.Instance().GetSkillLevelData(info.vnum, 102, leaderSkillLevel);

				if (leaderSkillData != null)
				{
					leaderSkillScript.ApplySkillData(leaderSkillData);
					leaderSkillScript.Level = info.leader_level;
				}
				else
				{
					Debug.LogWarning(string.Format("Skill data not found. Vnum:{0}, Slot:{1}, Level:{2}", info.vnum, 102, info.leader_level));
				}
			}
		}
	}
	
	/// <summary>
	/// partyObjects and infos are parallel arrays indexed by slot, and null objects are skipped.
	/// GetStat builds a fresh stat object that replaces the controller's characterInfo; a null
	/// result throws. Friend and scenario heroes take vnum as Id, while the user's own heroes take
	/// their id.
	/// </summary>
	protected static void ApplyBattleStat(GameObject[] partyObjects, CharacterInformation[] infos, int leaderIDX, WORLD_TYPE world)
	{
		// stat apply by infos
		for(int i = 0; i < partyObjects.Length; ++i)
		{
			GameObject partyObject = partyObjects[i];
			CharacterInformation info = infos[i];
			
			if(partyObject == null)
			{
				continue;
			}
			
			PlayerController controlScript = partyObject.GetComponent<PlayerController>();
			long[] itemIDs = {info.itemSlot0, info.itemSlot1, info.itemSlot2, info.itemSlot3, info.itemSlot4, info.itemSlot5};
			long[] runeIDs = {info.runeSlot0, info.runeSlot1, info.runeSlot2};
			controlScript.characterInfo = info.GetStat(itemIDs, runeIDs, true);
			
			if(controlScript.characterInfo == null)
			{
				string msg = "[LoadMobInfos]Not found hero info " + info.vnum;
				throw new System.Exception (msg);
			}
			
			bool bFriend = info is CharacterInformationFriend;
			bool bScenario = info is CharacterInformationScenario;
			
			if(bFriend || bScenario)
			{
				controlScript.characterInfo.Id = info.vnum;
				controlScript.Friend = bFriend;
				controlScript.characterInfo.scenarioHero = bScenario;
				controlScript.characterInfo.friendHero = bFriend;
			}
			else
			{
				controlScript.characterInfo.Id = info.id;
			}
			
			// The array index is the hero's place in the formation.
			controlScript.characterInfo.PLACE_INDEX = i;
			controlScript.characterInfo.xdata = 0;
			controlScript.characterInfo.xdata_count = 0;
			controlScript.characterInfo.TRANSCE = info.trans_level;
			controlScript.characterInfo.LIMITBREAK = info.trans_fusion_level;
			controlScript.characterInfo.Cnum = info.cnum;
			controlScript.characterInfo.face_path = info.FACE;

			// An optional component adjusts the stats for the world type, after all the fields
			// above are set.
			AddStatus_WorldType statusAdder = partyObject.GetComponent<AddStatus_WorldType>();
			if(statusAdder)
			{
				statusAdder.Apply(world, controlScript.characterInfo);
			}
		}
	}
	
	/// <summary>
	/// Same steps as ApplyBattleStat for one object, with the place given by the caller and
	/// partyIndex set as well.
	/// </summary>
	protected static void ApplyStat(GameObject partyObject, CharacterInformation info, int place_Index, int party_Index, WORLD_TYPE world)
	{
		GameObject playerObject = partyObject;
		CharacterInformation characterInfo = info;
		
		PlayerController controlScript = playerObject.GetComponent<PlayerController> ();
		long[] itemIDs = {characterInfo.itemSlot0, characterInfo.itemSlot1, characterInfo.itemSlot2, characterInfo.itemSlot3, characterInfo.itemSlot4, characterInfo.itemSlot5};
		long[] runeIDs = {characterInfo.runeSlot0, characterInfo.runeSlot1, characterInfo.runeSlot2};
		controlScript.characterInfo = characterInfo.GetStat(itemIDs, runeIDs, true);
		
		if (controlScript.characterInfo == null)
		{
			string msg = "[LoadMobInfos]Not found hero info " + characterInfo.vnum;
			throw new System.Exception (msg);
		}
		
		bool bFriend = info is CharacterInformationFriend;
		bool bScenario = info is CharacterInformationScenario;
		
		if(bFriend || bScenario)
		{
			controlScript.characterInfo.Id = characterInfo.vnum;
			controlScript.Friend = bFriend;
			controlScript.characterInfo.scenarioHero = bScenario;
			controlScript.characterInfo.friendHero = bFriend;
		}
		else
		{
			controlScript.characterInfo.Id = characterInfo.id;
		}
		
		controlScript.characterInfo.PLACE_INDEX = place_Index;
		controlScript.characterInfo.partyIndex = party_Index;
		controlScript.characterInfo.xdata = 0;
		controlScript.characterInfo.xdata_count = 0;
		controlScript.characterInfo.TRANSCE = characterInfo.trans_level;
		controlScript.characterInfo.LIMITBREAK = characterInfo.trans_fusion_level;
		controlScript.characterInfo.Cnum = characterInfo.cnum;
		controlScript.characterInfo.face_path = characterInfo.FACE;

		AddStatus_WorldType statusAdder = playerObject.GetComponent<AddStatus_WorldType>();
		if(statusAdder)
		{
			statusAdder.Apply(world, controlScript.characterInfo);
		}
	}

	// for arena, friends
	public static CharacterInformation[] BuildCharacterPartyArray(Party party, Dictionary<long, CharacterInformation> infos)
	{
		CharacterInformation[] partyArray = new CharacterInformation[8];
		
		for (int i = 0; i < 8; ++i)
		{
			if(party[i] != 0)
			{
				if(infos.ContainsKey(party[i]))
				{
					partyArray[i] = infos[party[i]];
				}
				else
				{
					string msg = "[BuildCharacterPartyArray] Not found hero info vnum:" + party[i];
					throw new System.Exception(msg);
				}
			}
		}
		
		return partyArray;
	}
	
	/// <summary>
	/// Must be called after Initialize or InitializeWorldBoss, since both clear the receiver.
	/// </summary>
	public void SetEventReciever(GameObject evtObj)
	{
		eventObject = evtObj;
	}
}
