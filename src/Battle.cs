/*
 * Runs one battle scene. It keeps hero and monster GameObjects in two lists, reads the shared
 * EnterBattleInfo to learn the world type, and from Start launches one of three coroutines: Wave
 * for ordinary stages, ArenaChecker for arena-style worlds, or UpdateWorldBoss for the world boss.
 * The wave coroutines load mob prefabs, build waves from the data table, fire later waves once
 * their condition checkers pass, and decide win or loss by polling IsDead. To move to the next
 * zone, NextStage marks this object DontDestroyOnLoad and loads the next scene; OnLevelWasLoaded
 * then copies timers and counters into that scene's Battle and destroys itself. At the end of a
 * battle the result goes to the UI root. PlayTime drives time limits and the arena attack and heal
 * schedules, and Update owns Time.timeScale for pause, slow motion and speed mode.
 */
using UnityEngine;
using System.Collections;


using System;
using System.Collections.Generic;

/// <summary>
/// Other scripts reach the running instance through Battle.Current or
/// UtilFunctions.GetBattleScript, and talk to it mostly through SendMessage handlers such as
/// OnDead.
/// </summary>
public class Battle : MonoBehaviour
{
    /// <summary>
    /// One step of a time-ordered schedule: once PlayTime reaches startT, Rate becomes the global
    /// multiplier. GlobalAttackRate and GlobalHealRate walk their lists forward and expect entries
    /// sorted by ascending startT.
    /// </summary>
    [System.Serializable]
    public struct GlobalStatModifier
    {
        public float startT;
        public float Rate;
    };
    ///////////////////////////////////
    // CONSTANS
    public const float GameSpeed = 1.5f;

    ///////////////////////////////////
    // TEST MEMBERS
    public bool TestGame = false;
    /// <summary>
    /// Set in OnDead when the golden-cat mob dies, and copied into the next scene's Battle in
    /// OnLevelWasLoaded so it survives zone travel.
    /// </summary>
    public bool KillTheCat = false;
    /// <summary>
    /// Static so it survives scene loads between zones. Start picks it once in zone 1 of a
    /// golden-cat battle. Wave and LoadMobPrefabs compare it with Zone to decide where the cat
    /// prefab is loaded and spawned.
    /// </summary>
    protected static int GoldenCatZone;
    public bool AllowSpeedMode = true;
    public bool AllowAuto = true;
    public bool bNoDamage = false;
    public float TestAttackTerm = 0f;
    public bool TestScenarioMode = false;
    public CScenarioClipData.SCENE_TYPE TestScenarioType = CScenarioClipData.SCENE_TYPE.PRE;
    /// <summary>
    /// When true, HasNextWave keeps reporting more waves and the wave loop wraps currentWaveNo back
    /// to 1 once it reaches the end of waveInfos.
    /// </summary>
    public bool bTestInfinite = false;
    public WORLD_TYPE TestWorldType;
    public int TestAct = 1;
    public int TestStage = 1;
    public int TestZone = 1;
    public DUNGEON_DIFFICULTY TestDifficulty;
    public static bool bShowDPS = false;

    ///////////////////////////////////
    // PROPERTIES
    public float StartSkillTime = 5f;
    /// <summary>
    /// Radius used to place portal spawns, golden-cat placement, the selection ring and the hexagon
    /// points. The wave coroutines double it once after a zone is won.
    /// </summary>
    public float GroundSize = 5;
    public GameObject WinPrefab;
    public GameObject SelectionRing;
    public AudioClip FootstepSound = null;
    public bool bFootstepPlaying;

    /// <summary>
    /// Volumes passed to SoundManager.PlayBGM with the matching clip: win and lose music at the end
    /// of a battle, BGM in zone 1 only.
    /// </summary>
    private float WinBGMVolume = 1.0f;
    public AudioClip WinBGM = null;
    private float LoseBGMVolume = 1.0f;
    public AudioClip LoseBGM = null;
    private float BGMVolume = 1.0f;
    public AudioClip BGM = null;

	public bool AILogEnable = false;

    public bool friendUsed = false;

    /// <summary>
    /// Static 1-based zone index inside the current stage. Being static, it carries over when
    /// NextStage loads the next scene. Wave increments it just before travel, and BuildBattleInfo
    /// overwrites it with raidInfo.current_zone + 1 in guild raid and practice-continue worlds.
    /// </summary>
    public static int Zone;
    /// <summary>
    /// When above zero, guild raid and practice bosses are rebuilt through
    /// GuildRaidScript.GetModifyBossInfo with this count, both in BuildWave and when Draw_GuildRaid
    /// prepares the next zone.
    /// </summary>
    public static int RaidRageCount;

    ///////////////////////////////////
    public GameObject TreasureBox;
    public GameObject GoldencatTreasureBox;
    public GameObject PortalEffect;

    ///////////////////////////////////
    private static string battle_key = "battleObject";
    /// <summary>
    /// Looks up the battle object cached in CHGlobalGO under battle_key. On a miss it searches the
    /// scene by name and caches what it finds, so later calls skip the scene search. Returns null
    /// when no such object exists.
    /// </summary>
    public static Battle Current
    {
        get
        {
            GameObject battle = CHGlobalGO.Instance().GetGlobalGO(battle_key);
            if (battle == null)
            {
                battle = GameObject.Find("battleObject");
                if (battle == null)
                    return null;
                CHGlobalGO.Instance().SetGlobalGO(battle_key, battle);
            }
            return battle.GetComponent<Battle>();
        }
    }

    /// <summary>
    /// True for the five arena-like world types. It halves StartSkillTime in Awake, makes Start run
    /// ArenaChecker instead of Wave, enables the global attack and heal schedules, and makes
    /// ShowLeaderSkill also run for the opposing side.
    /// </summary>
    public bool ArenaMode
    {
        get
        {
            if (UtilFunctions.GetBattleInfo() != null
                && (UtilFunctions.GetBattleInfo().world == WORLD_TYPE.ARENA_OFFENSE
                || UtilFunctions.GetBattleInfo().world == WORLD_TYPE.ARENATWO
                || UtilFunctions.GetBattleInfo().world == WORLD_TYPE.ARENA_DEFENCE_DECK
                || UtilFunctions.GetBattleInfo().world == WORLD_TYPE.FRIEND_BATTLE
                || UtilFunctions.GetBattleInfo().world == WORLD_TYPE.GUILDARENA))
                return true;
            return false;
        }
    }
    /// <summary>
    /// Recomputed on each access by scanning UserDataManager.battleRewards for a golden ticket
    /// reward. A null or empty reward list gives false.
    /// </summary>
    public bool GoldenCatMode
    {
        get
        {
	        List<RewardInfo> rewards = UserDataManager.Instance().battleRewards;
	        if(rewards != null)
            {
                foreach(RewardInfo reward in rewards)
                {
                    if (reward.reward == CSDataLibrary.REWARD_TYPE.GOLDEN_TICKET)
                        return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Backing field for the private enterBattleInfo cache. Once a non-null info has been fetched
    /// it is kept, whereas BATTLE_INFO calls UtilFunctions.GetBattleInfo on every access.
    /// </summary>
    private EnterBattleInfo _enterBattleInfo = null;
    private EnterBattleInfo enterBattleInfo
    {
        get
        {
            if (_enterBattleInfo == null)
                _enterBattleInfo = UtilFunctions.GetBattleInfo();
            return _enterBattleInfo;
        }
    }

    public EnterBattleInfo BATTLE_INFO { get { return UtilFunctions.GetBattleInfo(); } }
    /// <summary>
    /// Heroes registered through AddPlayer. The "Player" tag decides membership, and the initial
    /// capacity of 100 only presizes the list.
    /// </summary>
    protected List<GameObject> players_objects = new List<GameObject>(100);

    private bool bDefenseMode = false;
    /// <summary>
    /// World boss mode only: UpdateWorldBoss destroys each entry once its dieCheckTime has passed
    /// and removes it from this list.
    /// </summary>
    public List<PlayerController> dieHeroCheckTime = new List<PlayerController>(16);
    /// <summary>
    /// Ids of heroes added through AddPlayer that are neither friends nor scenario heroes.
    /// ContinueGame hands this list to the party dialog.
    /// </summary>
    List<long> used_hero_ids = new List<long>(100);
    public List<sPlayerResultInfo> playerInfo_worldbossMode;
    /// <summary>
    /// Read at the 600 second world boss timeout, where each surviving hero whose id is present is
    /// removed from the set and recorded in playerInfo_worldbossMode. It must be non-null by then.
    /// </summary>
    public HashSet<long> remindHero;

    /// <summary>
    /// ToArray returns a snapshot, so loops over it stay valid while AddPlayer, RemovePlayer or
    /// Destroy change the underlying list, as ContinueGame does when it replaces the party.
    /// </summary>
    public GameObject[] Players
    {
        get { return players_objects.ToArray(); }
    }

    /// <summary>
    /// Sorts by tag: "Player" objects go to the hero list and any other tag to the monster list.
    /// Callers such as InstantiateMob and ArenaChecker therefore set the tag to "Monster" before
    /// calling. An object already in its list is not added twice, and a null argument only logs a
    /// warning.
    /// </summary>
    public void AddPlayer(GameObject player)
    {
        if (player == null)
        {
            Debug.LogWarning("[Battle] AddPlayer (null)");
            return;
        }
        // Only a newly added hero with a PlayerController that is neither a friend nor a scenario
        // hero has its id recorded for the continue dialog.
        if (player.tag == "Player")
        {
            if (players_objects.Contains(player) == false)
            {
                players_objects.Add(player);
                PlayerController pc = player.GetComponent<PlayerController>();
                if (pc != null && pc.Friend == false && pc.characterInfo.scenarioHero == false)
                    used_hero_ids.Add(pc.characterInfo.Id);
            }
        }
        else
        {
            if (monsters_objects.Contains(player) == false)
            {
                monsters_objects.Add(player);
            }
        }
    }
    /// <summary>
    /// The tag at removal time picks the list, so an object whose tag changed after AddPlayer is
    /// looked for in the other list. There is no null guard here, unlike AddPlayer.
    /// </summary>
    public void RemovePlayer(GameObject player)
    {
        if (player.tag == "Player")
        {
            if (players_objects.Contains(player))
            {
                players_objects.Remove(player);
            }
        }
        else
        {
            if (monsters_objects.Contains(player))
            {
                monsters_objects.Remove(player);
            }
        }
    }

    protected List<GameObject> monsters_objects = new List<GameObject>(100);
    public GameObject[] Monsters
    {
        get { return monsters_objects.ToArray(); }
    }

    public GameObject EmotionPrefab;

    /// <summary>
    /// Static counter that counts down to give spawned mobs unique negative ids, for example -1,
    /// -2, -3. Wave and UpdateWorldBoss reset it to -1 only in zone 1, so ids keep decreasing
    /// across zones and AlreadyKilledMobs entries from earlier zones are not reused.
    /// </summary>
    public static long mobCreateID = -1L;

    /// <summary>
    /// Speed mode is read from PlayerPrefs under the key of the world name followed by
    /// "_SpeedMode", where 1 means on. It is off without battle info or while CAN_AUTO_B2XMODE is
    /// false.
    /// </summary>
    public bool b2xMode
    {
        get 
        {
            if (BATTLE_INFO == null)
                return false;
            if (!CAN_AUTO_B2XMODE)
                return false;
            string Key = BATTLE_INFO.world.ToString() + "_SpeedMode";
            if (PlayerPrefsScript.GetInt(Key, 0) == 1)
                return true;
            return false;
        }
    }
    /// <summary>
    /// Blocks speed mode in act 0, stage 1, zone 1 of the story while any hero is under tutorial
    /// control. It reads BATTLE_INFO without a null check, so b2xMode tests for null before calling
    /// it.
    /// </summary>
    public bool CAN_AUTO_B2XMODE
    {
        get 
        {
            if (BATTLE_INFO.world == WORLD_TYPE.STORY && BATTLE_INFO.Act == 0 && BATTLE_INFO.Stage == 1 && Zone == 1)
            {
                foreach(var players in Players)
                {
                    var PC = players.GetComponent<PlayerController>();
                    if(PC!=null)
                    {
                        if(PC.bTutorialControl == true)
                            return false;
                    }
                }
            }
            return true;
        }
    }
    /// <summary>
    /// Monster numbers (No) in kill order, appended by OnDead. The list object itself is handed to
    /// the next scene's Battle, so both share it.
    /// </summary>
    public List<int> KillMobs = new List<int>();
    /// <summary>
    /// Ids of monsters already counted by OnDead. A second death report for the same id is ignored,
    /// so a key mob cannot be counted twice.
    /// </summary>
    public HashSet<long> AlreadyKilledMobs = new HashSet<long>();
    /// <summary>
    /// Becomes true once when a zone is won. It gates the travel or result branch at the end of
    /// Wave and UpdateWorldBoss, and keeps GroundSize from being doubled a second time.
    /// </summary>
    private bool bNextLevel = false;
    private float ActiveLeaderSkillTime = 0f;

    //keyMob management
    private int keyMobLength;
    /// <summary>
    /// Counts key-mob deaths in this zone. When it reaches keyMobLength, OnDead kills the remaining
    /// monsters and sets bKeyMobAllDeath, which makes HasNextWave false and stops new waves from
    /// firing.
    /// </summary>
    private int keyMobCount;
    private bool bKeyMobAllDeath = false;
    /// <summary>
    /// Set in the last zone when no mob in the zone's waves is flagged as a key mob; InstantiateMob
    /// then flags every spawned mob as a key mob.
    /// </summary>
    private bool bAllKeyMob = false;

    /// <summary>
    /// Arena schedules of attack and heal multipliers, each with a forward-only cursor index. They
    /// only apply while ArenaMode is true.
    /// </summary>
    public List<GlobalStatModifier> GlobalAttackRates = new List<GlobalStatModifier>();
    protected int globalAttackModifierIdx = 0;
    public List<GlobalStatModifier> GlobalHealRates = new List<GlobalStatModifier>();
    protected int globalHealModifierIdx = 0;

    /// <summary>
    /// Set by ArenaChecker when a timeout with equal survivors is decided by comparing
    /// ArenaOwnerDeals with ArenaEnemyDeals. Both deal totals are read there and are not written in
    /// this class.
    /// </summary>
    public bool ArenaResultByDeals = false;
    public int ArenaOwnerDeals = 0;
    public int ArenaEnemyDeals = 0;
    /// <summary>
    /// One past the current schedule step, that is, the index of the next attack step.
    /// </summary>
    public int CurrentGlobalAttackMode { get { return globalAttackModifierIdx + 1; } }
    /// <summary>
    /// Seconds until the first attack step begins, negative once it has passed. For example, a
    /// first startT of 60 with PlayTime 45 gives 15. It is zero outside arena or with an empty
    /// schedule.
    /// </summary>
    public float GlobalAttackRemainTime
    {
        get
        {
            if (!ArenaMode || GlobalAttackRates.Count == 0)
                return 0f;
            return GlobalAttackRates[0].startT - PlayTime;
        }
    }
    /// <summary>
    /// Zero before the first step. After that it counts down to the next step. Past the last step
    /// it counts down to the match end: 300 seconds in guild arena, 180 otherwise. For example,
    /// with steps at 60 and 120, cursor 0 and PlayTime 90, it returns 120 - 90 = 30. With the
    /// cursor on step 1 there is no next step, so it returns 180 - PlayTime.
    /// </summary>
    public float GlobalAttackModiRemainTime
    {
        get
        {
            if (!ArenaMode || GlobalAttackRemainTime > 0f)
                return 0f;
            int globalAttackModifierIdx = CurrentGlobalAttackMode;
            if (GlobalAttackRates.Count <= globalAttackModifierIdx)
            {
                if (BATTLE_INFO != null && BATTLE_INFO.world == WORLD_TYPE.GUILDARENA)
                    return 300f - PlayTime;
                else
                    return 180f - PlayTime;
            }
            else
            return GlobalAttackRates[globalAttackModifierIdx].startT - PlayTime;
        }
    }
    public bool GlobalAttackUpMode
    {
        get { if (!ArenaMode || GlobalAttackRates.Count == 0)return false; return PlayTime >= GlobalAttackRates[0].startT; }
    }
    /// <summary>
    /// Returns 1 until PlayTime reaches the first step. After that it moves the cursor forward to
    /// the last step whose startT is at or below PlayTime and returns that step's Rate. For
    /// example, with steps (60, 1.2) and (120, 1.5) at PlayTime 130, the cursor ends on index 1 and
    /// the result is 1.5. The cursor is never moved back.
    /// </summary>
    public float GlobalAttackRate
    {
        get
        {
            if (!GlobalAttackUpMode)
                return 1f;
            if (globalAttackModifierIdx < GlobalAttackRates.Count)
            {
                for (int i = globalAttackModifierIdx; i < GlobalAttackRates.Count; i++)
                {
                    if (GlobalAttackRates[i].startT <= PlayTime)
                        globalAttackModifierIdx = i;
                    else
                        break;
                }
            }
            return GlobalAttackRates[globalAttackModifierIdx].Rate;
        }
    }
    public bool GlobalHealDownMode
    {
        get { if (!ArenaMode || GlobalHealRates.Count == 0)return false; return PlayTime >= GlobalHealRates[0].startT; }
    }
    /// <summary>
    /// Same forward-only walk as GlobalAttackRate, applied to GlobalHealRates and
    /// globalHealModifierIdx. It returns 1 before the first heal step.
    /// </summary>
    public float GlobalHealRate
    {
        get
        {
            if (!GlobalHealDownMode)
                return 1f;
            if (globalHealModifierIdx < GlobalHealRates.Count)
            {
                for (int i = globalHealModifierIdx; i < GlobalHealRates.Count; i++)
                {
                    if (GlobalHealRates[i].startT <= PlayTime)
                        globalHealModifierIdx = i;
                    else
                        break;
                }
            }
            return GlobalHealRates[globalHealModifierIdx].Rate;
        }
    }

    private bool bBossTarget = false;
    private PlayerController BossPC = null;

    /// <summary>
    /// slomo is the time scale chosen by the last SetSlomo call, and slomoTime is the Time.time at
    /// which Update starts easing back to normal speed.
    /// </summary>
    private float slomo = 1f;
    private float slomoTime = 0f;
    protected float playTime;
    /// <summary>
    /// Guild arena, raid and practice worlds measure play time on the wall clock from
    /// startRealTime, minus startRealTimeGap for time spent loading between zones. It reads 0
    /// before the clock starts and the frozen endRealTimePlayTime after the battle ends. Other
    /// worlds return playTime, which Update advances by scaled deltaTime, so slow motion and speed
    /// mode change its rate. The setter only writes playTime, which guild worlds ignore on read.
    /// </summary>
    public float PlayTime
    {
        get
        {
            if (BATTLE_INFO != null)
            {
                WORLD_TYPE world = BATTLE_INFO.world;
                if (world == WORLD_TYPE.GUILDARENA || world == WORLD_TYPE.GUILDRAID || world == WORLD_TYPE.GUILDPRACTICE || world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
                {
                    if (bSetStartRealTime == false)
                        return 0f;
                    if (bSetEndRealTime)
                        return endRealTimePlayTime;
                    // For example, with startRealTime 100, a gap of 4 and realtimeSinceStartup
                    // 130, play time is 26 seconds.
                    return Mathf.Max(0f, Time.realtimeSinceStartup - (startRealTime + startRealTimeGap));
                }
            }
            return playTime;
        }
        protected set { playTime = value; }
    }
    /// <summary>
    /// Remaining seconds under each world's time limit: 90 for golden cat, 600 for guild raid,
    /// guild practice and world boss, 180 for arena offense and 300 for guild arena. Any other
    /// world returns the elapsed PlayTime instead. The result is clamped at 0, and it is 0 without
    /// a battle or battle info.
    /// </summary>
    public static float GetRemainTime()
    {
        Battle battle = UtilFunctions.GetBattleScript();
        if (battle == null)
            return 0f;
        if (battle.BATTLE_INFO == null)
            return 0f;

        float p = battle.PlayTime;
        if (battle.BATTLE_INFO.world == WORLD_TYPE.GOLDENCAT) p = 90f - battle.PlayTime;
        else if (battle.BATTLE_INFO.world == WORLD_TYPE.GUILDRAID || battle.BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE || battle.BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
            p = 600f - battle.PlayTime;
        else if (battle.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE)
            p = 180f - battle.PlayTime;
        else if (battle.BATTLE_INFO.world == WORLD_TYPE.GUILDARENA)
            p = 300f - battle.PlayTime;
        else if (battle.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS)
            p = 600f - battle.PlayTime;
        return Mathf.Max(0, p);
    }

    public bool IsLevelTraveled { get { return bLevelTraveled; } }
    private bool bLevelTraveled = false;

    public bool IsAutoCamMode { get { return bAutoCamera; } }
    private bool bAutoCamera = false;

    /// <summary>
    /// Guild arena and world boss are always automatic. Arena offense and friend battles are
    /// automatic when the global ARENA_AUTOMODE setting is on.
    /// </summary>
    public bool ForceAutoMode
    {
        get
        {
            if (BATTLE_INFO == null)
                return false;

            if (BATTLE_INFO.world == WORLD_TYPE.GUILDARENA
                || BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS
                || (BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE
                    && CHGlobalSettings.Instance().ARENA_AUTOMODE == true)
                || (BATTLE_INFO.world == WORLD_TYPE.FRIEND_BATTLE
                    && CHGlobalSettings.Instance().ARENA_AUTOMODE == true))
                return true;

            return false;
        }
    }

    /// <summary>
    /// A forced auto mode wins first. Hard exams are never automatic here. Otherwise the player's
    /// choice is read from PlayerPrefs under the world name followed by "_AutoSkill".
    /// </summary>
    public bool IsAutoMode
    {
        get
        {
            if (ForceAutoMode == true)
                return true;

            if (BATTLE_INFO == null)
                return false;

            if (BATTLE_INFO.world == WORLD_TYPE.EXAM && BATTLE_INFO.difficult == DUNGEON_DIFFICULTY.HARD)
                return false;

            string Key = BATTLE_INFO.world.ToString() + "_AutoSkill";
            if (PlayerPrefsScript.GetInt(Key, 0) == 1)
                return true;

            return false;
        }
    }

    public float LeaderSkillTime { get { return ActiveLeaderSkillTime; } }
    public bool IsDefenseMode { get { return bDefenseMode; } }
    private bool bGameStart = false;
    /// <summary>
    /// True in test games, or between GameStart and the end of the wave or arena loop, which clears
    /// bGameStart. Update only advances PlayTime while this is true.
    /// </summary>
    public bool IsPlaying { get { return TestGame || bGameStart; } }
    

    /// <summary>
    /// Returns the chosen boss target only while it still has HP above zero; otherwise null.
    /// </summary>
    public GameObject GetTargetMonster()
    {
        if (bBossTarget && BossPC && 0 < BossPC.characterInfo.HP)
            return BossPC.gameObject;
        return null;
    }

    bool bPause = false;
    private float saveTimeScale = 1f;
    /// <summary>
    /// Saves the current time scale for UnpauseGame. While bPause is set, Update pins
    /// Time.timeScale to 0. Wave sets bPause directly around the continue dialog, without going
    /// through these methods.
    /// </summary>
    private void PauseGame()
    {
        bPause = true;
        saveTimeScale = Time.timeScale;
    }
    private void UnpauseGame()
    {
        bPause = false;
        Time.timeScale = saveTimeScale;
    }

    bool bLevelEnded = false;
    /// <summary>
    /// OnDestroy checks this flag to decide whether to clean up characters and assets, which
    /// separates a finished battle from a zone transition.
    /// </summary>
    void SetLevelEnded()
    {
        bLevelEnded = true;
    }

    public bool LEVEL_ENDED
    {
        get { return bLevelEnded; }
    }

    /// <summary>
    /// Restores the default time scale and physics step, since this object owns both during play.
    /// After a finished battle it clears DontDestroyOnLoad on characters, destroys dead heroes and
    /// every monster that has a PlayerController, empties both lists, drops the music clips and
    /// unloads unused assets. When the object is destroyed during zone travel instead, characters
    /// are left alone for the next scene.
    /// </summary>
    void OnDestroy()
    {
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
        // DestroyPlayers for scene destroy.
        if (bLevelEnded == true)
        {
            foreach (GameObject player in Players)
            {
                if (player == null)
                    continue;
                PlayerController pc = player.GetComponent<PlayerController>();
                if (pc)
                {
                    pc.SetDontDestroyOnLoad(false);
                    if (pc.IsDead == true)
                        Destroy(player);
                }
            }

            foreach (GameObject monster in Monsters)
            {
                if (monster == null)
                    continue;

                PlayerController pc = monster.GetComponent<PlayerController>();
                if (pc)
                {
                    pc.SetDontDestroyOnLoad(false);
                    Destroy(monster);
                }
            }
            players_objects.Clear();
            monsters_objects.Clear();

            BGM = null;
            LoseBGM = null;
            WinBGM = null;
            Resources.UnloadUnusedAssets();
            PlatformScript.RelaseHeroStat();
        }
    }

    protected int boxCount = 0;
    private GameObject lastHitPlayer;
    private GameObject goldenTicketMob;
    /// <summary>
    /// Invoked one second after the last key mob dies. When the reward list exists and is non-empty
    /// but holds only gold, no box is shown: [GOLD, GOLD] counts 0 non-gold rewards and returns,
    /// while [GOLD, ITEM] counts 1 and shows a box. A null or empty list still shows one. boxCount
    /// is raised before the HUD call, so the first box sends 1.
    /// </summary>
    void InvokeTreasureBox()
    {
        if (UserDataManager.Instance().battleRewards != null && 0 < UserDataManager.Instance().battleRewards.Count)
        {
            // 골드는 보물상자에 담지 않음.
            List<RewardInfo> rewards = UserDataManager.Instance().battleRewards;
            int rewardCount = 0;
            for (int i = 0; i < rewards.Count; i++)
            {
                if (rewards[i].reward == CSDataLibrary.REWARD_TYPE.GOLD)
                    continue;
                rewardCount++;
            }
            if (rewardCount == 0)
                return;
        }
        boxCount++;

        GameObject ui_root = UtilFunctions.GetUIRoot();
        if (ui_root)
        {
            UIBattleHUD hud = ui_root.GetComponent<UIBattleHUD>();
            if (hud)
            {
                hud.SendMessage("OpenBox", boxCount, SendMessageOptions.DontRequireReceiver);
            }
        }
        // Spawns at the monster stored in lastHitPlayer by OnDead just before the Invoke.
        Instantiate(TreasureBox, lastHitPlayer.transform.position, lastHitPlayer.transform.rotation);
    }
    /// <summary>
    /// Same flow for the golden cat, except boxCount only advances when the HUD is found. It spawns
    /// at goldenTicketMob, which OnDead sets.
    /// </summary>
    void InvokeGoldencatTreasureBox()
    {
        GameObject ui_root = UtilFunctions.GetUIRoot();
        if (ui_root)
        {
            UIBattleHUD hud = ui_root.GetComponent<UIBattleHUD>();
            if (hud)
            {
                boxCount++;
                hud.SendMessage("OpenBox", boxCount, SendMessageOptions.DontRequireReceiver);
            }
        }
        Instantiate(GoldencatTreasureBox, goldenTicketMob.transform.position, goldenTicketMob.transform.rotation);
    }
    /// <summary>
    /// Message handler for a character death. Only objects tagged "Monster" are processed: the kill
    /// is recorded once per id, key-mob progress is counted, and a golden-cat death is flagged and
    /// rewarded.
    /// </summary>
    void OnDead(GameObject player)
    {
        if (player == null)
            return;

        if (player.CompareTag("Monster"))
        {
            PlayerController target = player.GetComponent<PlayerController>();
            if (target)
            {
                // A repeated death report for a mob already counted returns here. Minion deaths
                // (objects with AI_Minion) are skipped without a warning.
                if (AlreadyKilledMobs.Contains(target.characterInfo.Id))
                {
                    if (target.GetComponent<AI_Minion>() == null)
                    {
                        Debug.LogWarning("[OnDead]Already killed mob id : " + target.characterInfo.Id + ", vnum : " + target.characterInfo.No);
                    }
                    return;
                }
                AlreadyKilledMobs.Add(target.characterInfo.Id);
                KillMobs.Add(target.characterInfo.No);
            }

            if (target != null && target.KeyMob)
            {
                ++keyMobCount;
                // When the kill count reaches the zone total, for example the third death with
                // keyMobLength 3, every other living monster except the golden cat has its HP
                // zeroed and is pushed into its hit state with a zero-damage HitInfo. After that
                // the treasure box is scheduled.
                if (keyMobLength <= keyMobCount)
                {
                    var monsters = UtilFunctions.GetPlayers("Monster");
                    foreach (var mob in monsters)
                    {
                        var monster = mob.GetComponent<PlayerController>();

                        if (this == monster || mob == null || monster == null || monster.IsDead || monster.Goldencat)
                            continue;
                        HitInfo info = new HitInfo(target, monster, 0);
                        monster.characterInfo.HP = 0;
                        monster.SetState(monster.Hit(info));
                    }
                    player.BroadcastMessage("OnLastHit", SendMessageOptions.DontRequireReceiver);

                    if (TreasureBox)
                    {
                        lastHitPlayer = player;
                        Invoke("InvokeTreasureBox", 1f);
                    }
                    // From here on HasNextWave returns false and the wave loop drops any delayed
                    // waves.
                    bKeyMobAllDeath = true;
                }
            }
            // The golden cat sets KillTheCat and schedules its own treasure box one second later.
            if (target.Goldencat)
            {
                KillTheCat = true;
                if (GoldencatTreasureBox)
                {
                    goldenTicketMob = player;
                    Invoke("InvokeGoldencatTreasureBox", 1f);
                }
            }
        }
    }
    /// <summary>
    /// Clears the previous target and detaches the ring first, so it does not stay parented to the
    /// old boss. A new target is accepted only when it has a PlayerController with HP above zero.
    /// The ring is then moved onto it, scaled to GameSpeed times its collider radius and parented
    /// so it follows. Passing null just clears the target and hides the ring.
    /// </summary>
    public void SetTargetMonster(GameObject newMonster)
    {
        bBossTarget = false;
        if (selectionRing)
            selectionRing.transform.parent = null;

        if (newMonster)
        {
            PlayerController pc = newMonster.GetComponent<PlayerController>();
            if (pc && 0 < pc.characterInfo.HP)
            {
                BossPC = pc;
                bBossTarget = true;
                if (selectionRing)
                {
                    selectionRing.transform.position = BossPC.gameObject.transform.position;
                    selectionRing.transform.localScale = Vector3.one * GameSpeed * BossPC.skinCollider.radius;
                    selectionRing.transform.parent = BossPC.gameObject.transform;
                }
            }
        }

        if (selectionRing)
            selectionRing.SetActive(bBossTarget);
    }
    /// <summary>
    /// Counts characters with HP at or below zero. An object without a PlayerController also counts
    /// as dead.
    /// </summary>
    int GetDeathCount(GameObject[] Characters)
    {
        int count = 0;
        foreach (GameObject character in Characters)
        {
            PlayerController pc = character.GetComponent<PlayerController>();
            if (pc)
            {
                if (pc.characterInfo.HP <= 0)
                    count++;
            }
            else
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// True when every character that has a PlayerController is either out of HP or in the
    /// "Victory" state. Objects without a controller are ignored, and an empty array gives true.
    /// </summary>
    bool CheckAllState(GameObject[] Characters)
    {
        foreach (GameObject character in Characters)
        {
            PlayerController pc = character.GetComponent<PlayerController>();
            if (pc)
            {
                if (0 < pc.characterInfo.HP && (pc.LastStateName != "Victory"))
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Runs on the Battle that NextStage marked DontDestroyOnLoad, after the next zone's scene
    /// loads. It does nothing while a scenario is playing. After travel it finds the new scene's
    /// Battle by the shared GameObject name, copies timers, counters and flags into it, rebuilds
    /// that Battle's zone data, and then deactivates and destroys itself, leaving one Battle in the
    /// scene.
    /// </summary>
    void OnLevelWasLoaded()
    {
        GameObject scenarioPlayer = GameObject.Find("ScenarioPlayer");
        if (scenarioPlayer != null && scenarioPlayer.GetComponent<ScenarioPlayer>().isPlaying == true)
        {
            return;
        }

        //로딩 ui를 보여주기 위해 사용
        UILoadManager.Instance().SetChangeScene();

        if (bLevelTraveled == true)
        {
            // The new scene's Battle carries the same GameObject name, so this object is excluded
            // by reference and only the first other match is used.
            GameObject[] battleObjects = UnityEngine.Object.FindObjectsOfType<GameObject>();
            foreach (GameObject go in battleObjects)
            {
                if (go.name == this.gameObject.name && go != this.gameObject)
                {
                    Battle b = go.GetComponent<Battle>();
                    if (b)
                    {
                        // make data persistent
                        b.bAutoCamera = bAutoCamera;
                        // The copied PlayTime goes through the setter into playTime. The real-time
                        // fields copied below keep guild-world PlayTime continuous across the
                        // load.
                        b.PlayTime = PlayTime;
                        b.friendUsed = friendUsed;
                        b.BuildBattleInfo();
                        b.boxCount = boxCount;
                        b.KillMobs = KillMobs;
                        b.KillTheCat = KillTheCat;
                        b.bSetStartRealTime = bSetStartRealTime;
                        b.startRealTime = startRealTime;
                        b.loadStartTime = loadStartTime;
                        b.startRealTimeGap = startRealTimeGap;
                    }
                    break;
                }
            }

            this.gameObject.SetActive(false);
            GameObject.Destroy(this.gameObject);
        }
    }
    /// <summary>
    /// Registers the "Player" objects already in the scene, such as heroes carried over from the
    /// previous zone. Arena halves StartSkillTime, for example 5 to 2.5. While a scenario plays it
    /// stops before battle setup; an idle ScenarioPlayer is destroyed. World boss battles map party
    /// slots before BuildBattleInfo loads the zone data. BATTLE_INFO must be non-null by the world
    /// boss check.
    /// </summary>
    void Awake()
    {
        var pcs = UtilFunctions.GetPlayers("Player");
        foreach (var pc in pcs)
        {
            AddPlayer(pc);
        }

        // 아레나만 스킬 딜레이 시간을 절반으로 변경
        if (ArenaMode)
            StartSkillTime /= 2;

        GameObject scenarioPlayer = GameObject.Find("ScenarioPlayer");
        if (scenarioPlayer != null && scenarioPlayer.GetComponent<ScenarioPlayer>().isPlaying == true)
        {
            return;
        }
        if (scenarioPlayer != null)
        {
            scenarioPlayer.SetActive(false);
            GameObject.Destroy(scenarioPlayer);
        }

        if (BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS)
        {
            WorldBossPartySlot = new Dictionary<long, sWorldBossPartySlot>();
            SetWorldBossPartySlot();
        }

        BuildBattleInfo();
    }

    /// <summary>
    /// TickCount is masked with Int32.MaxValue so the stored value stays non-negative after the
    /// counter wraps.
    /// </summary>
    public int EN_Begin_Tick { get; set; }
    public Int64 AN_Begin_Tick { get; set; }

    private TestCenter testCenter = null;
    private GameObject selectionRing = null;
    public GameObject partyPrefab = null;

    /// <summary>
    /// Runs after Awake has loaded the zone data. It creates a hidden selection ring, hides heroes
    /// with no HP and announces living ones to the UI, picks a boss candidate by name, starts music
    /// in zone 1, picks the golden-cat zone, and starts the coroutine for the world type unless
    /// this is a test game.
    /// </summary>
    void Start()
    {
        GameObject scenarioPlayer = GameObject.Find("ScenarioPlayer");
        if (scenarioPlayer != null && scenarioPlayer.GetComponent<ScenarioPlayer>().isPlaying == true)
        {
            return;
        }
        testCenter = GetComponent<TestCenter>();
        if (SelectionRing)
        {
            selectionRing = Instantiate(SelectionRing, SelectionRing.transform.position, SelectionRing.transform.rotation) as GameObject;
            selectionRing.SetActive(false);
        }
        foreach (GameObject player in Players)
        {
            if (player == null)
                continue;
            PlayerController pc = player.GetComponent<PlayerController>();
            if (pc && pc.characterInfo.HP <= 0)
            {
                player.SetActive(false);
            }

            if (pc && pc.IsDead == false)
            {
                GameObject ui_root = UtilFunctions.GetUIRoot();
                if (ui_root)
                {
                    ui_root.SendMessage("OnNewCharacter", pc, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        foreach (GameObject monster in Monsters)
        {
            // A monster whose name contains "_Troll" becomes BossPC. A "_GoblinKing" name is only
            // taken while no boss has been found yet.
            if (monster.name.IndexOf("_Troll") != -1)
                BossPC = monster.GetComponent<PlayerController>();

            if (null == BossPC)
            {
                if (monster.name.IndexOf("_GoblinKing") != -1)
                    BossPC = monster.GetComponent<PlayerController>();
            }
        }

        if (WinPrefab)
            WinPrefab.SetActive(false);

        // Music starts only in zone 1, so later zones keep the track that is already playing.
        if (Zone == 1)
            SoundManager.Instance().PlayBGM(BGM, BGMVolume);

	    if (GoldenCatMode)
		    if (Zone == 1)
		    {
                EnterBattleInfo info = UtilFunctions.GetBattleInfo();
                int zonecount = GameDataTable.Instance().GetZoneCount(info.world, info.Act, info.Stage, info.difficult);
                // Random.Range with integers excludes the upper bound, so the +1 makes the last
                // zone possible: with 3 zones the pick is 1, 2 or 3.
                GoldenCatZone = UnityEngine.Random.Range(1, zonecount + 1);
            }

        if (TestGame == false)
        {
            if (UtilFunctions.GetBattleInfo().world == WORLD_TYPE.WORLDBOSS)
                StartCoroutine(UpdateWorldBoss());
            else
            {
                if (ArenaMode == false)
                    StartCoroutine(Wave());
                else
                    StartCoroutine(ArenaChecker());
            }
        }

        // Six points around the origin at radius GroundSize - 1. The side points are pulled in
        // along z by 0.58 of the radius. With GroundSize 5: radius 4 and offset 2.32, giving
        // (0,0,4), (4,0,1.68), (4,0,-1.68), (0,0,-4), (-4,0,-1.68) and (-4,0,1.68).
        if (IsHexagonMake)
        {
            hexagonPosList.Clear();
            hexagonPosList = new List<Vector3>(6);

            float _radius = 0;
            float _cosRadius = 0;
            float _cornerRate = 0.58f;

            _radius = GroundSize - 1;
            _cosRadius = _cornerRate * _radius;

            hexagonPosList.Add(new Vector3(0, 0, _radius));
            hexagonPosList.Add(new Vector3(_radius, 0, (_radius - _cosRadius)));
            hexagonPosList.Add(new Vector3(_radius, 0, -_radius + _cosRadius));
            hexagonPosList.Add(new Vector3(0, 0, -_radius));
            hexagonPosList.Add(new Vector3(-_radius, 0, -_radius + _cosRadius));
            hexagonPosList.Add(new Vector3(-_radius, 0, _radius - _cosRadius));
        }
        EN_Begin_Tick = System.Environment.TickCount & Int32.MaxValue;
        AN_Begin_Tick = PlatformScript.GetTickCount();
        // Restarts the periodic hero stat check that Update runs while playCheck is false.
        playCheck = false;
        checkTime = 0f;
    }

    private bool bDragSlomo = false;
    public void SetDragSlomo(bool enable)
    {
        bDragSlomo = enable;
    }

    /// <summary>
    /// Normal speed is GameSpeed (1.5) in speed mode and 1 otherwise; any other time scale counts
    /// as slow motion.
    /// </summary>
    public bool IsSlomo
    {
        get { return b2xMode ? Time.timeScale != GameSpeed : Time.timeScale != 1f; }
    }

    /// <summary>
    /// scale multiplies the current normal speed. Time.time itself runs scaled, so slomoTime = now
    /// + times * scale makes the slow phase last about times real seconds: scale 0.2 with times 1
    /// ends after 0.2 game seconds, roughly one real second. When asked, it also plays the first
    /// particle system under the main camera.
    /// </summary>
    public void SetSlomo(float scale, float times, bool useParticleEffect = true)
    {
        slomo = scale;
        slomoTime = Time.time + times * slomo;
        Time.timeScale = slomo * (b2xMode ? GameSpeed : 1f);
        if(useParticleEffect)
        {
            GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
            if (mainCamera)
            {
                ParticleSystem ps = mainCamera.GetComponentInChildren<ParticleSystem>();
                if (ps)
                {
                    ps.particleSystem.Play();
                }
            }
        }
    }
    public static bool playCheck = false;
    protected float checkTime;
    /// <summary>
    /// Time-scale owner. Pause pins it to 0. Once slomoTime has passed it lerps from slomo back to
    /// normal speed with t = elapsed / slomo * 2: with slomo 0.5, full speed returns 0.25 game
    /// seconds later. With the defaults (slomo 1, slomoTime 0) it just sets normal speed each
    /// frame. Dragging pins 0.05 during play.
    /// </summary>
    void Update()
    {
        if (bPause)
        {
            Time.timeScale = 0f;
        }
        else if (Time.time > slomoTime)
        {
            Time.timeScale = Mathf.Lerp(slomo, b2xMode ? GameSpeed : 1f, (Time.time - slomoTime) / slomo * 2f);
            if (IsPlaying && bDragSlomo)
                Time.timeScale = 0.05f;
        }

        if (IsPlaying == true)
        {
            PlayTime += Time.deltaTime;

            if (!playCheck)
            {
                checkTime += Time.deltaTime;
                if (checkTime > 3f)
                {
                    // While playCheck stays false, the hero stat check runs about every 3 seconds
                    // of scaled play time.
                    PlatformScript.IsEqaulHeroStatPlaying(Players, enterBattleInfo.world);
                    checkTime = 0f;
                }
            }
        }
        // The physics step follows the time scale but is capped at the default: 0.05 gives 0.001,
        // while speed mode's 1.5 clamps to 1 and keeps 0.02.
        Time.fixedDeltaTime = 0.02f * Mathf.Clamp01(Time.timeScale);
    }

    /// <summary>
    /// Acts only on a change of mode. It stamps the switch time and forwards SetDefenseMode to
    /// heroes that are active; inactive heroes miss the message.
    /// </summary>
    public void SetActiveLeaderSkill(bool inDefenseMode)
    {
        if (bDefenseMode != inDefenseMode)
        {
            ActiveLeaderSkillTime = Time.time;
            bDefenseMode = inDefenseMode;
            foreach (GameObject player in Players)
            {
                if (player.activeSelf == true)
                    player.SendMessage("SetDefenseMode", bDefenseMode);
            }
        }
    }

    /// <summary>
    /// GUI is scaled from a 1280x720 layout. The camera toggle button only exists when a TestCenter
    /// is on this object, and it sends SetTarget or UnsetTarget for the test center's current
    /// player to the main camera.
    /// </summary>
    void OnGUI()
    {
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Screen.width / 1280f, Screen.height / 720f, 1f));
        if (testCenter)
        {
            if (GUI.Button(new Rect(10, 650, 100, 50), bAutoCamera ? "CAMERA" : "ZOOM CAM"))
            {
                GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
                bAutoCamera = !bAutoCamera;
                if (bAutoCamera == false)
                {
                    if (mainCamera && testCenter)
                        mainCamera.SendMessage("UnsetTarget", testCenter.CurPlayer, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    if (mainCamera && testCenter)
                        mainCamera.SendMessage("SetTarget", testCenter.CurPlayer, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    // Battle Mode WorldBoss
    public CharacterStatInfo RaidBoss = null;
    public int start_raid_boss_hp = 0;
    // Battle_ -1~ -4 : Elite
    public CharacterStatInfo[] RaidElite = new CharacterStatInfo[4];
    /// <summary>
    /// Raid boss and elite HP at spawn, or after resuming from saved raid damage. Up to four elites
    /// fill slots 0 to 3 in wave order.
    /// </summary>
    public int[] start_raid_hp = new int[4];
    // WorldBoss Party Slot Info - List PlayerController -> Not children objects 
    public Dictionary<long, sWorldBossPartySlot> WorldBossPartySlot = null;
    /// <summary>
    /// Position of a world boss hero: group is the party index and index is the slot 0 to 5 inside
    /// that party.
    /// </summary>
    public struct sWorldBossPartySlot
    {
        public int group;
        public int index;
    }
    public struct sPlayerResultInfo
    {
        public CharacterStatInfo statInfo;
        public double recovery_rate;
        public bool bFriend;
    }
    public long accumulationDamage = 0;
    public GameObject goReviveFx = null;

    /// <summary>
    /// Maps each world boss hero id (ids above zero) to its party and slot. Dictionary.Add throws
    /// if one id appears in two slots.
    /// </summary>
    private void SetWorldBossPartySlot()
    {
        for (int x = 0; x < BATTLE_INFO.WorldBossParties.Length; x++)
        {
            for (int y = 0; y < 6; y++)
            {
                long _id = GetWorldBossParty(x, y);
                if (_id > 0)
                {
                    sWorldBossPartySlot partySlot;

                    partySlot.group = x;
                    partySlot.index = y;

                    WorldBossPartySlot.Add(_id, partySlot);
                }
            }
        }
    }
    /// <summary>
    /// Returns -1 when the group is past the end of the party array or the slot is outside 0 to 5.
    /// For example, with two parties, group 2 fails 2 &lt; 3 and gives -1.
    /// </summary>
    private long GetWorldBossParty(int _group, int _index)
    {
        long _id = -1;

        if (enterBattleInfo.WorldBossParties.Length < _group + 1)   // group idx < worldboss party length
            return _id;

        switch(_index)
        {
            case 0: { _id = enterBattleInfo.WorldBossParties[_group].slot0; break; }
            case 1: { _id = enterBattleInfo.WorldBossParties[_group].slot1; break; }
            case 2: { _id = enterBattleInfo.WorldBossParties[_group].slot2; break; }
            case 3: { _id = enterBattleInfo.WorldBossParties[_group].slot3; break; }
            case 4: { _id = enterBattleInfo.WorldBossParties[_group].slot4; break; }
            case 5: { _id = enterBattleInfo.WorldBossParties[_group].slot5; break; }
        }
        return _id;
    }

    // Battle HP Info (Arena Mode)
    private Dictionary<int, int> arenaCurHP;
    private Dictionary<int, int> arenaEnemyCurHP;
    /// <summary>
    /// Stores a slot's HP for one side, creating that side's dictionary on first use and replacing
    /// any earlier value.
    /// </summary>
    public void SetBattleHP(bool bEnemy, int _slot, int _hp)
    {
        if (!bEnemy)
        {
            if (arenaCurHP == null)
                arenaCurHP = new Dictionary<int, int>();
            if (arenaCurHP.ContainsKey(_slot))
                arenaCurHP[_slot] = _hp;
            else
                arenaCurHP.Add(_slot, _hp);
        }
		else
        {
            if (arenaEnemyCurHP == null)
                arenaEnemyCurHP = new Dictionary<int, int>();
            if (arenaEnemyCurHP.ContainsKey(_slot))
                arenaEnemyCurHP[_slot] = _hp;
            else
                arenaEnemyCurHP.Add(_slot, _hp);
        }
    }
    /// <summary>
    /// Only updates slots already stored by SetBattleHP, then pushes the side's new total to the
    /// HUD. The enemy side also skips unchanged values. Both dictionaries must already exist.
    /// </summary>
    public void SetBattleCurHP(bool bEnemy, int slot, int _hp)
    {
        if (bEnemy)
        {
            if (arenaEnemyCurHP.ContainsKey(slot) && arenaEnemyCurHP[slot] != _hp)
            {
                arenaEnemyCurHP[slot] = _hp;
                int cur_hp = GetBattleHP(true);
                UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>().SetBattleCurHP(true, cur_hp);
            }
        }
        else
        {
            if (arenaCurHP.ContainsKey(slot))
            { 
                arenaCurHP[slot] = _hp;
                int cur_hp = GetBattleHP(false);
                UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>().SetBattleCurHP(false, cur_hp);
            }                
        }
    }
    /// <summary>
    /// Sums one side's stored slot HP: slots 0:100 and 1:250 give 350.
    /// </summary>
    public int GetBattleHP(bool bEnemy)
    {
        int i = 0;
        if (bEnemy)
        {
            foreach (int hp in arenaEnemyCurHP.Keys)
            {
                i += arenaEnemyCurHP[hp];
            }
        }
        else
        {
            foreach (int hp in arenaCurHP.Keys)
            {
                i += arenaCurHP[hp];
            }
        }
        return i;
    }

    public void ArenaHPClear()
    {
        if (arenaCurHP != null)
            arenaCurHP.Clear();
        if (arenaEnemyCurHP != null)
            arenaEnemyCurHP.Clear();
    }
    
    /// <summary>
    /// Falls back to 1 while no wave data is loaded.
    /// </summary>
    public int MaxWave { get { return waveInfos != null ? waveInfos.Length : 1; } }

    /// <summary>
    /// Scene spawn markers by place index: placemap for enemies, arena_placemap for arena opponents
    /// and player_placemap for heroes. They are filled once per scene by BuildEnemyTransforms.
    /// </summary>
    private Dictionary<int, Transform> placemap = new Dictionary<int, Transform>();
    public Dictionary<int, Transform> arena_placemap = new Dictionary<int, Transform>();
    public Dictionary<int, Transform> player_placemap = new Dictionary<int, Transform>();

    /// <summary>
    /// Collects objects tagged "Place" into the three maps by place type, keeping the first marker
    /// on a duplicate index and logging the rest, then deactivates every marker.
    /// FindGameObjectsWithTag only returns active objects, so a second call in the same scene finds
    /// none and leaves the maps as they were.
    /// </summary>
    void BuildEnemyTransforms()
    {
        GameObject[] places = GameObject.FindGameObjectsWithTag("Place");

        foreach (GameObject place in places)
        {
            CharacterPlace cp = place.GetComponent<CharacterPlace>();
            if (cp.PlaceType == CharacterPlace.EPLACE_TYPE.ENEMY)
            {
                if (placemap.ContainsKey(cp.PlaceIndex) == false)
                {
                    placemap.Add(cp.PlaceIndex, place.transform);
                }
                else
                {
                    Debug.LogError("Duplicate enemy place index: " + cp.PlaceIndex);
                }
            }
            else if (cp.PlaceType == CharacterPlace.EPLACE_TYPE.PLAYER)
            {
                if (player_placemap.ContainsKey(cp.PlaceIndex) == false)
                {
                    player_placemap.Add(cp.PlaceIndex, place.transform);
                }
                else
                {
                    Debug.LogError("Duplicate enemy place index: " + cp.PlaceIndex);
                }
            }
            else if (cp.PlaceType == CharacterPlace.EPLACE_TYPE.ARENA_ENEMY)
            {
                if (arena_placemap.ContainsKey(cp.PlaceIndex) == false)
                {
                    arena_placemap.Add(cp.PlaceIndex, place.transform);
                }
                else
                {
                    Debug.LogError("Duplicate enemy place index: " + cp.PlaceIndex);
                }
            }
        }
        foreach (GameObject place in places)
        {
            place.SetActive(false);
        }
    }

    [HideInInspector]
    public bool bSideView;
    private int currentWaveNo = 0;
    private SWaveInfo[] waveInfos = null;
    protected HashSet<SWaveInfo> firedWaveInfo = new HashSet<SWaveInfo>();
    /// <summary>
    /// Loads the current zone's setup. It sets Zone from the raid info in guild raid worlds, builds
    /// the spawn maps and picks side view. Unless testing, it loads wave data for Zone (practice
    /// reads the guild raid tables), fills each wave's mobs, clears its checkers and loads the
    /// prefabs. It runs in Awake and again when the previous zone's Battle hands over.
    /// </summary>
    public void BuildBattleInfo()
    {
        EnterBattleInfo BATTLE_INFO = UtilFunctions.GetBattleInfo();

        if (BATTLE_INFO == null)
            return;
        if (BATTLE_INFO.world == WORLD_TYPE.GUILDRAID || BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
            Zone = BATTLE_INFO.raidInfo.current_zone + 1;
        BuildEnemyTransforms();

        // Side view is switched off for the second zone of the prop world and for act 11, stage 8,
        // zone 1 of the story.
        if (BATTLE_INFO.world == WORLD_TYPE.PROP && Zone == 2)
            bSideView = false;
        else if (BATTLE_INFO.world == WORLD_TYPE.STORY && BATTLE_INFO.Act == 11 && BATTLE_INFO.Stage == 8 && Zone == 1)
            bSideView = false;
        else
            bSideView = true;

        if (TestGame == true)
            return;

        GameDataTable gdt = GameDataTable.Instance();
        if (BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE || BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
            waveInfos = gdt.GetWaveData(WORLD_TYPE.GUILDRAID, BATTLE_INFO.Act, BATTLE_INFO.Stage, Zone, BATTLE_INFO.difficult);
        else
            waveInfos = gdt.GetWaveData(BATTLE_INFO.world, BATTLE_INFO.Act, BATTLE_INFO.Stage, Zone, BATTLE_INFO.difficult);
        if (waveInfos != null)
        {
            foreach (var wave in waveInfos)
            {
                wave.mobs = gdt.GetMonsterInfos(wave.waveNo).ToArray();
                foreach (WaveConditionChecker checker in wave.checkers)
                {
                    checker.Clear();
                }
                gdt.LoadPrefabs(wave.mobs);
            }
        }
    }

    /// <summary>
    /// Direction is counted in twelfths of a turn: yaw = -90 + 30 * Direction, so 3 gives 0 degrees
    /// and 6 gives 90. outRot adds a further -120 degree turn. The position that is returned comes
    /// from the last assignment, outRot * forward * GroundSize, which puts it on the GroundSize
    /// circle along the facing direction.
    /// </summary>
    public void GetEnemyPositionLook(float Direction, int place, out Vector3 outPos, out Quaternion outRot)
    {
        Quaternion rot = Quaternion.AngleAxis(-90 + (360 / 12) * Direction, Vector3.up);
        if (Direction > 0)
        {
            rot = Quaternion.AngleAxis(-90 + (360 / 12) * Direction, Vector3.up);
        }

        Transform place_transform = placemap[place];
        Vector3 original_position = rot * place_transform.position;

        outRot = rot * Quaternion.AngleAxis(-120, Vector3.up);
        outPos = original_position - outRot * Vector3.forward * GroundSize * 2;
        if (PortalEffect != null)
        {
            outPos = outPos.normalized * GroundSize;
        }
        outPos = outRot * Vector3.forward * GroundSize;
    }
    protected bool bFirstWave = false;
    public bool IsFirstWave { get { return bFirstWave; } }
    /// <summary>
    /// Coroutine that spawns one wave and hands the new monsters to onBuild. Test games get null,
    /// and a missing wave table gives an empty list. Later waves first show portal effects and wait
    /// half a second. Raid first waves record boss and elite HP, and all wave checkers are told
    /// about each new mob.
    /// </summary>
    public IEnumerator BuildWave(SWaveInfo wave, Action<List<GameObject>> onBuild)
    {
        List<GameObject> newMonsters = new List<GameObject>();

        if (TestGame == true)
        {
            onBuild(null);
            yield break;
        }
        #region older version
        if (waveInfos == null || waveInfos.Length == 0)
        {
            Debug.LogWarning("WaveInfo not found.");
            onBuild(newMonsters);
            yield break;
        }
        
        float Direction = 0f;
        if (wave.Direction.Count == 0)
        {
            // Waves without their own directions get a random direction from 1 to 10, since the
            // integer Random.Range excludes 11.
            Direction = UnityEngine.Random.Range(1, 11);
        }
        else
        {
            int rand_idx = UnityEngine.Random.Range(0, wave.Direction.Count - 1);
            Direction = wave.Direction[rand_idx];
        }
        Battle battleScript = UtilFunctions.GetBattleScript();
        EnterBattleInfo battleInfo = UtilFunctions.GetBattleInfo();

        // A wave holding a WaveFirstChecker counts as the first wave: its mobs stand on their
        // markers, and no portals are shown.
        bFirstWave = false;
        foreach (WaveConditionChecker checker in wave.checkers)
        {
            if (checker is WaveFirstChecker)
            {
                bFirstWave = true;
                break;
            }
        }
        if (PortalEffect)
        {
            bool needPortals = false;
            for (int mob_idx = 0; mob_idx < wave.mobs.Length; ++mob_idx)
            {
                SMonsterInfo mob = wave.mobs[mob_idx];
                
                if (mob != null && placemap.ContainsKey(mob.PLACE))
                {
                    Transform place_transform = placemap[mob.PLACE];
                    Vector3 position = place_transform.position;
                    Quaternion look_rot = Quaternion.identity;

                    if (bFirstWave == false)
                    {
                        Quaternion rot = Quaternion.AngleAxis(-90 + (360 / 12) * Direction, Vector3.up);
                        if (mob.Direction > 0)
                        {
                            rot = Quaternion.AngleAxis(-90 + (360 / 12) * mob.Direction, Vector3.up);
                        }
                        Vector3 original_position = rot * position;

                        look_rot = rot * Quaternion.AngleAxis(-120, Vector3.up);
                        position = original_position - look_rot * Vector3.forward * battleScript.GroundSize * 2;
                        if (PortalEffect != null)
                        {
                            position = position.normalized * battleScript.GroundSize;
                            Instantiate(PortalEffect, position, Quaternion.LookRotation(-position.normalized));
                            needPortals = true;
                        }
                    }
                }
            }

            // The portal pause applies only when at least one portal was spawned.
            if (needPortals)
                yield return new WaitForSeconds(0.5f);
        }
        int currentRaidEliteSlot = 0;
        GameObject raidBoss = null;
        GameObject[] raidElite = new GameObject[4];
        for (int mob_idx = 0; mob_idx < wave.mobs.Length; ++mob_idx)
        {
            SMonsterInfo mob = wave.mobs[mob_idx];
            bool bModifiedMobInfo = false;
            // In guild raid and practice, a boss facing a rage count above zero gets boosted
            // stats. bModifiedMobInfo stops InstantiateMob from applying the additional abilities
            // on top of the boost.
            if (mob.monsterType == SMonsterInfo.MonsterType.Boss && battleInfo != null)
            {
                if (battleInfo.world == WORLD_TYPE.GUILDRAID || battleInfo.world == WORLD_TYPE.GUILDPRACTICE || battleInfo.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
                {
                    if (RaidRageCount > 0)
                    {
                        int raidClearCount = RaidRageCount;
                        mob.ModifyStat();
                        mob = GuildRaidScript.GetModifyBossInfo(mob, raidClearCount);
                        bModifiedMobInfo = true;
                    }
                }
            }

            Debug.Log("[BattlInfo.cs] mob.PLACE : "+ mob.PLACE);
            GameObject mob_instance = InstantiateMob(wave, mob, Direction, bModifiedMobInfo);
            // On the first raid wave, the boss and up to four elites keep references to their stat
            // objects, so later HP changes to those objects are seen here and by
            // Reconfirm_GuildRaid.
            if (bFirstWave && battleInfo != null)
            {
                if (battleInfo.world == WORLD_TYPE.GUILDRAID || battleInfo.world == WORLD_TYPE.GUILDPRACTICE || battleInfo.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
                {
                    if (mob.monsterType == SMonsterInfo.MonsterType.Boss)
                    {
                        RaidBoss = mob_instance.GetComponent<PlayerController>().characterInfo;
                        raidBoss = mob_instance;
                        start_raid_boss_hp = RaidBoss.HP;
                    }
                    else if (mob.monsterType == SMonsterInfo.MonsterType.Elite)
                    {
                        RaidElite[currentRaidEliteSlot] = mob_instance.GetComponent<PlayerController>().characterInfo;
                        start_raid_hp[currentRaidEliteSlot] = RaidElite[currentRaidEliteSlot].HP;
                        raidElite[currentRaidEliteSlot] = mob_instance;
                        currentRaidEliteSlot++;
                    }
                }
            }
            if (PortalEffect != null && bFirstWave == false)
            {
                mob_instance.SendMessage("OnImpactTime", 0.5f, SendMessageOptions.DontRequireReceiver);
            }
            newMonsters.Add(mob_instance);

            // 미리 인스턴스를 만들어 알려주자.
            foreach (SWaveInfo waveInfo in waveInfos)
            {
                foreach (WaveConditionChecker checker in waveInfo.checkers)
                {
                    checker.InMonster(wave.waveRound, mob_instance.GetComponent<PlayerController>());
                }
            }
        }
        // When resuming a raid zone, HP becomes maximum minus the damage already saved in
        // raidInfo: 10000 max with 2500 saved gives 7500. Mobs that are already at zero are
        // removed and destroyed, and keyMobLength is lowered for key mobs so the zone can still
        // complete.
        if (bFirstWave && battleInfo.world == WORLD_TYPE.GUILDRAID || bFirstWave && battleInfo.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
        {
            if (RaidBoss != null)
            {
                RaidBoss.HP = RaidBoss.HPMaximum - BATTLE_INFO.raidInfo.current_boss_hp;
                start_raid_boss_hp = RaidBoss.HP;
                if (start_raid_boss_hp <= 0 && raidBoss != null)
                {
                    newMonsters.Remove(raidBoss);
                    if (raidBoss.GetComponent<PlayerController>().KeyMob) keyMobLength -= 1;
                    raidBoss.SetActive(false);
                    Destroy(raidBoss);
                }

                if (RaidElite[0] != null)
                {
                    RaidElite[0].HP = RaidElite[0].HPMaximum - BATTLE_INFO.raidInfo.current_elite_1;
                    start_raid_hp[0] = RaidElite[0].HP;
                    if (start_raid_hp[0] <= 0 && raidElite[0] != null)
                    {
                        newMonsters.Remove(raidElite[0]);
                        if (raidElite[0].GetComponent<PlayerController>().KeyMob) keyMobLength -= 1;
                        raidElite[0].SetActive(false);
                        Destroy(raidElite[0]);
                    }
                }
                if (RaidElite[1] != null)
                {
                    RaidElite[1].HP = RaidElite[1].HPMaximum - BATTLE_INFO.raidInfo.current_elite_2;
                    start_raid_hp[1] = RaidElite[1].HP;
                    if (start_raid_hp[1] <= 0 && raidElite[1] != null)
                    {
                        newMonsters.Remove(raidElite[1]);
                        if (raidElite[1].GetComponent<PlayerController>().KeyMob) keyMobLength -= 1;
                        raidElite[1].SetActive(false);
                        Destroy(raidElite[1]);
                    }
                }
                if (RaidElite[2] != null)
                {
                    RaidElite[2].HP = RaidElite[2].HPMaximum - BATTLE_INFO.raidInfo.current_elite_3;
                    start_raid_hp[2] = RaidElite[2].HP;
                    if (start_raid_hp[2] <= 0 && raidElite[2] != null)
                    {
                        newMonsters.Remove(raidElite[2]);
                        if (raidElite[2].GetComponent<PlayerController>().KeyMob) keyMobLength -= 1;
                        raidElite[2].SetActive(false);
                        Destroy(raidElite[2]);
                    }
                }
                if (RaidElite[3] != null)
                {
                    RaidElite[3].HP = RaidElite[3].HPMaximum - BATTLE_INFO.raidInfo.current_elite_4;
                    start_raid_hp[3] = RaidElite[3].HP;
                    if (start_raid_hp[3] <= 0 && raidElite[3] != null)
                    {
                        newMonsters.Remove(raidElite[3]);
                        if (raidElite[3].GetComponent<PlayerController>().KeyMob) keyMobLength -= 1;
                        raidElite[3].SetActive(false);
                        Destroy(raidElite[3]);
                    }
                }
            }
        }

        onBuild(newMonsters);
        #endregion
    }
    /// <summary>
    /// Spawns one monster. It resolves the spawn marker and prefab, places it on the marker for
    /// first waves or on the ring for later ones, clones its stats so instances do not share them,
    /// assigns a new negative id, registers it, and scales it by 1 + additional_scale, so 0.2 gives
    /// 1.2 times the size. It then sets up skills or AI, passive and leader scripts, and multiplies
    /// in any additional abilities.
    /// </summary>
    protected GameObject InstantiateMob(SWaveInfo wave, SMonsterInfo mob, float Direction, bool bAlreadyModifiedMobStat = false)
    {
        Battle b = UtilFunctions.GetBattleScript();
        // A missing place falls back to the first key in placemap, and an error is logged. With an
        // empty map the place stays missing and null is returned.
        if (placemap.ContainsKey(mob.PLACE) == false)
        {
            foreach (var item in placemap)
            {
                mob.PLACE = item.Key;
                break;
            }
            Debug.LogError("[InstantiateMob] Not found place: " + mob.PLACE + " vnum:" + mob.No);
        }

        if (mob != null && placemap.ContainsKey(mob.PLACE))
        {
            Transform place_transform = placemap[mob.PLACE];
            GameObject obj = null;
            Dictionary<string, GameObject> prefabs = BATTLE_INFO.LoadedMobPrefabs;
            if (prefabs.ContainsKey(mob.statInfo.prefab_path))
                obj = prefabs[mob.statInfo.prefab_path];
            else
            {
                Debug.LogError("[BattleInfo]Not found mob prefab : " + mob.statInfo.prefab_path);
            }
            
            Vector3 position = place_transform.position;
            Quaternion look_rot = Quaternion.identity;

            bFirstWave = false;
            foreach (WaveConditionChecker checker in wave.checkers)
            {
                if (checker is WaveFirstChecker)
                {
                    bFirstWave = true;
                    break;
                }
            }
            if (bFirstWave == false)
            {
                // Later waves are rotated around the origin by the wave direction, or the mob's
                // own direction when it is positive, then pushed back along the facing by twice
                // GroundSize. With portals the position is snapped onto the GroundSize circle.
                Quaternion rot = Quaternion.AngleAxis(-90 + (360 / 12) * Direction, Vector3.up);
                if (mob.Direction > 0)
                {
                    rot = Quaternion.AngleAxis(-90 + (360 / 12) * mob.Direction, Vector3.up);
                }
                Vector3 original_position = rot * position;

                look_rot = rot * Quaternion.AngleAxis(-120, Vector3.up);
                position = original_position - look_rot * Vector3.forward * b.GroundSize * 2;
                if (PortalEffect != null)
                {
                    position = position.normalized * b.GroundSize;
                }
                Vector3 directionVector = look_rot * Vector3.forward * b.GroundSize;
                // The main camera is told the spawn direction through OnSelectTarget.
                Camera.main.SendMessage("OnSelectTarget", directionVector, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                // First-wave mobs keep their marker position and face -90 degrees.
                look_rot = Quaternion.AngleAxis(-90, Vector3.up);
            }

            GameObject mob_instance = Instantiate(obj, position, look_rot) as GameObject;
            mob_instance.tag = "Monster";
            mob_instance.layer = LayerMask.NameToLayer("Monster");
            mob_instance.AddComponent<SetupEnvironmentMaterial>();

            PlayerController pc = mob_instance.GetComponent<PlayerController>();
            pc.Leader = false;
            pc.characterInfo = CharacterStatInfo.Clone(mob.statInfo);
            pc.characterInfo.HP = mob.statInfo.HPMaximum;
            pc.characterInfo.PLACE_INDEX = mob.PLACE;
            pc.characterInfo.Id = (mobCreateID--);
            pc.Boss = mob.monsterType == SMonsterInfo.MonsterType.Boss;
            // In a last zone with no flagged key mobs, bAllKeyMob makes every mob a key mob.
            pc.KeyMob = bAllKeyMob ? true : mob.bKeyMob;

            AddPlayer(mob_instance);
            mob_instance.transform.localScale *= (1 + mob.additional_scale);

            // Without an AI pattern, a mob that lists used skills keeps only the Skill components
            // whose slot + 1 is in the list, with Cost taken from the matching cooldown. For
            // example, usedSkills [1,3] with cooldowns [10,20]: slot 0 gets cost 10, slot 1 is
            // destroyed and slot 2 gets 20. The passive is kept only if listed, and Leader is set
            // when the leader skill number is listed. Other mobs lose all skill, passive and
            // leader scripts.
            if (mob.statInfo.AIPattern == 0 && mob.ai_index == 0)
            {
                if (mob.monsterType != SMonsterInfo.MonsterType.Custom
                  && mob.usedSkills != null && 0 < mob.usedSkills.Length)
                {
                    List<int> lightSkills = new List<int>(mob.usedSkills);

                    Skill[] skills = mob_instance.GetComponents<Skill>();
                    for (int i = 0; i < skills.Length; i++)
                    {
                        Skill skill = skills[i];

                        int humanSlot = (1 + skill.Slot);
                        if (lightSkills.Contains(humanSlot) == false)
                        {
                            Destroy(skills[i]);
                            continue;
                        }

                        int index = lightSkills.FindIndex(s => s == (humanSlot));
                        skills[i].Cost = mob.usedSkillCooltime[index];
                        Debug.Log(string.Format("{0} {1}", pc.name, mob.usedSkillCooltime[index]));
                    }
                    PassiveScript passive = mob_instance.GetComponent<PassiveScript>();
                    if (lightSkills.Contains((int)PassiveScript.FIXED_SKILLNO.PASSIVE) == false)
                    {
                        Destroy(passive);
                    }
                    pc.Leader = lightSkills.Contains((int)LeaderScript.FIXED_SKILLNO.LEADER);

                    if (null == mob_instance.GetComponent<AI_Base>())
                        mob_instance.AddComponent<AI_Base>();
                }
                else
                {
                    foreach (var skill in mob_instance.GetComponents<Skill>())
                    {
                        Destroy(skill);
                    }
                    PassiveScript passive = mob_instance.GetComponent<PassiveScript>();
                    if (passive)
                    {
                        Destroy(passive);
                    }
                    LeaderScript leader = mob_instance.GetComponent<LeaderScript>();
                    if (leader)
                    {
                        Destroy(leader);
                    }
                }
            }
            else
            {
                // With an AI pattern, a non-zero ai_index overrides the stat's pattern, and the
                // loaded AI data is applied to an AI_Base added if missing.
                if (null == mob_instance.GetComponent<AI_Base>())
                    mob_instance.AddComponent<AI_Base>();

                AI_Base ai = mob_instance.GetComponent<AI_Base>();
                int aiIndex = mob.ai_index == 0 ? mob.statInfo.AIPattern : mob.ai_index;
                CSDataLibrary.CHeroAIData ai_data = GameDataTable.Instance().GetAI(aiIndex);
                if (ai_data != null)
                    ai.ApplyData(ai_data);
                else
                    Debug.LogError("Failed to load ai pattern " + aiIndex);
            }

            // For AI-pattern mobs the level data is cleared, so skills receive only their property
            // values.
            bool IS_AI_PATTERN = (mob.statInfo.AIPattern != 0 || mob.ai_index != 0);
            // Apply Skills
            Skill[] skillScripts = mob_instance.GetComponents<Skill>();
            foreach (var c in skillScripts)
            {
                if (c != null && c.enabled)
                {
                    // Defaults when the skill is not listed: level 1, no slot and no cost
                    // override. The listed cooldown replaces Cost only when it is above zero.
                    int skillLevel = 1;
                    float totalCostPercent = 0;
                    int slot = -1;
                    if (mob.usedSkills != null)
                    {
                        for (int i = 0; i < mob.usedSkills.Length; ++i)
                        {
                            int humanSlot = (1 + c.Slot);
                            if (mob.usedSkills[i] == humanSlot)
                            {
                                skillLevel = mob.usedSkillLevel[i];
                                slot = i;
                                totalCostPercent = mob.usedSkillCooltime[i];
                                break;
                            }
                        }
                    }

                    CSDataLibrary.CHeroSkillLevelData levelData = GameDataTable.Instance().GetSkillLevelData(mob.statInfo.No, c.Slot, skillLevel);
                    if (IS_AI_PATTERN)
                        levelData = null;
                    if (levelData != null || IS_AI_PATTERN)
                    {
                        List<KeyValuePair<string, string>> propValue = null;
                        if (slot != -1 && mob.usedSkillPropValues != null
                            && slot < mob.usedSkillPropValues.Length && mob.usedSkillPropValues[slot] != null)
                            propValue = mob.usedSkillPropValues[slot];

                        c.ApplySkillData(levelData, propValue);
                        if (totalCostPercent > 0)
                            c.Cost = totalCostPercent;
                    }
                }
            }
            // The passive takes property values from the first used-skill entry equal to the
            // passive skill number that has values, plus its level-1 data. It is applied when
            // either of the two exists.
            if (null != mob_instance.GetComponent<PassiveScript>())
            {
                PassiveScript passive = mob_instance.GetComponent<PassiveScript>();
                if (passive != null && passive.enabled)
                {
                    List<KeyValuePair<string, string>> propValue = null;
                    for (int i = 0; mob.usedSkills != null && i < mob.usedSkills.Length; ++i)
                    {
                        if (mob.usedSkills[i] == (int)PassiveScript.FIXED_SKILLNO.PASSIVE)
                        {
                            if (mob.usedSkillPropValues != null && mob.usedSkillPropValues[i] != null)
                            {
                                propValue = mob.usedSkillPropValues[i];
                                break;
                            }
                        }
                    }
                    CSDataLibrary.CHeroSkillLevelData levelData = GameDataTable.Instance().GetSkillLevelData(mob.statInfo.No
                        , (int)PassiveScript.FIXED_SKILLNO.PASSIVE, 1);

                    if (levelData != null || propValue != null)
                    {
                        passive.ApplySkillData(levelData, propValue);
                    }
                }
            }
            if (null != mob_instance.GetComponent<LeaderScript>())
            {
                LeaderScript leader = mob_instance.GetComponent<LeaderScript>();
                if (leader != null && leader.enabled)
                {
                    CSDataLibrary.CHeroSkillLevelData levelData = GameDataTable.Instance().GetSkillLevelData(mob.statInfo.No
                        , (int)LeaderScript.FIXED_SKILLNO.LEADER, 1);

                    if (levelData != null)
                    {
                        leader.ApplySkillData(levelData);
                    }
                }
            }

            // Multiplies the listed stats. ATK, DEF and HP are rounded to integers, so ATK 120
            // times 1.25 gives 150. HpPercent also sets the maximum to the new HP, so 1000 times
            // 1.5 gives 1500 for both. This is skipped when the boss was already modified for raid
            // rage.
            if (bAlreadyModifiedMobStat == false && mob.addAbilities != null && mob.addAbilities.Count > 0)
            {
                foreach (KeyValuePair<SMonsterInfo.AdditionalAbility, float> abil in mob.addAbilities)
                {
                    switch (abil.Key)
                    {
                        case SMonsterInfo.AdditionalAbility.AtkPercent:
                            {
                                pc.characterInfo.ATK = Mathf.RoundToInt(pc.characterInfo.ATK * abil.Value);
                                break;
                            }
                        case SMonsterInfo.AdditionalAbility.DefPercent:
                            {
                                pc.characterInfo.DEF = Mathf.RoundToInt(pc.characterInfo.DEF * abil.Value);
                                break;
                            }
                        case SMonsterInfo.AdditionalAbility.HpPercent:
                            {
                                pc.characterInfo.HP = Mathf.RoundToInt(pc.characterInfo.HP * abil.Value);
                                pc.characterInfo.HPMaximum = pc.characterInfo.HP;
                                break;
                            }
                        case SMonsterInfo.AdditionalAbility.CriRate:
                            {
                                pc.characterInfo.CriRate *= abil.Value;
                                break;
                            }
                        case SMonsterInfo.AdditionalAbility.CriDmg:
                            {
                                pc.characterInfo.CriDmgRate *= abil.Value;
                                break;
                            }
                        case SMonsterInfo.AdditionalAbility.AccuracyRate:
                            {
                                pc.characterInfo.AccuracyRate *= abil.Value;
                                break;
                            }
                        case SMonsterInfo.AdditionalAbility.ResistRate:
                            {
                                pc.characterInfo.ResistRate *= abil.Value;
                                break;
                            }
                        case SMonsterInfo.AdditionalAbility.AtkSpeed:
                            {
                                pc.characterInfo.AtkSpeed *= abil.Value;
                                break;
                            }
                        case SMonsterInfo.AdditionalAbility.MoveSpeed:
                            {
                                pc.characterInfo.MoveSpeed *= abil.Value;
                                break;
                            }
                        case SMonsterInfo.AdditionalAbility.RecoveryRate:
                            {
                                pc.characterInfo.RecoveryRate *= abil.Value;
                                break;
                            }
                        case SMonsterInfo.AdditionalAbility.AtkRange:
                            {
                                pc.characterInfo.AtkRange *= abil.Value;
                                break;
                            }
                    }
                }
            }

            return mob_instance;
        }
        return null;
    }

    /// <summary>
    /// More waves remain while fewer have fired than exist. Test games report none, infinite tests
    /// report more, and a finished key-mob count ends the waves. firedWaveInfo is a set, so a wave
    /// cannot be counted twice.
    /// </summary>
    public bool HasNextWave()
    {
        if (TestGame)
            return false;
        if( bTestInfinite )
            return true;
        if (bKeyMobAllDeath)
            return false;
        return firedWaveInfo.Count < waveInfos.Length;
    }

    /// <summary>
    /// A next zone exists when the data table has wave data for Zone + 1.
    /// </summary>
    public bool HasNextStage()
    {
        if (TestGame)
            return false;
        EnterBattleInfo info = UtilFunctions.GetBattleInfo();
        GameDataTable gdt = GameDataTable.Instance();
        SWaveInfo[] nextWaves = gdt.GetWaveData(info.world,
                                                info.Act,
                                                info.Stage,
                                                Zone + 1,
                                                info.difficult);
        return nextWaves != null;
    }
    /// <summary>
    /// Uses the first player-controlled leader that has a LeaderScript. It spawns the leader effect
    /// on every living character the leader's apply index targets, labelled with Type for index 1
    /// and Type2 otherwise. Nothing is shown without a leader or with apply index 0.
    /// </summary>
    private static void ShowLeaderSkillImpl(GameObject[] Players, GameObject leaderSkillEffect)
    {
        LeaderScript ls = null;
        for (int i = 0; i < Players.Length; i++)
        {
            GameObject Player = Players[i];
            if (Player == null)
                continue;
            PlayerController pc = Player.GetComponent<PlayerController>();
            if (pc == null || pc.Leader == false)
                continue;
            ls = Player.GetComponent<LeaderScript>();
            if (ls)
                break;
        }

        for (int i = 0; i < Players.Length; ++i)
        {
            GameObject Player = Players[i];
            if (Player == null)
                continue;
            PlayerController pc = Player.GetComponent<PlayerController>();
            if (pc == null || pc.IsDead)
                continue;
            if (ls && leaderSkillEffect && ls.LeaderApplyIndex > 0 && ls.IsTarget(pc, ls.LeaderApplyIndex))
            {
                GameObject effect = Instantiate(leaderSkillEffect, Player.transform.position, Player.transform.rotation) as GameObject;
                effect.BroadcastMessage("SetTarget", Player, SendMessageOptions.DontRequireReceiver);

                TextMesh textMesh = effect.GetComponentInChildren<TextMesh>();
                if (textMesh)
                {
                    textMesh.text = Localization.Get(string.Format("Text_{0}", ls.LeaderApplyIndex == 1 ? ls.Type : ls.Type2));
                }
            }
        }
    }

    /// <summary>
    /// Shows a party buff effect on one world boss hero when its job and property match the buff's
    /// flags.
    /// </summary>
    private static void ShowLeaderSkillParty(PlayerController Players, GameObject leaderSkillEffect, EnterBattleInfo.PartyBuffInfo leaderBuff)
    {
        if(LeaderScript.IsJobCheck(Players.characterInfo.Job, leaderBuff.JobFlags) && LeaderScript.IsPropertyCheck(Players.characterInfo.Type, leaderBuff.PropertyFlags))
        {
            GameObject effect = Instantiate(leaderSkillEffect, Players.transform.position, Players.transform.rotation) as GameObject;
            effect.BroadcastMessage("SetTarget", Players.gameObject, SendMessageOptions.DontRequireReceiver);

            TextMesh textMesh = effect.GetComponentInChildren<TextMesh>();
            if (textMesh)
            {
                textMesh.text = Localization.Get(string.Format("Text_{0}", leaderBuff.Type));
            }
        }

    }

    public GameObject leaderSkillEffect;
    /// <summary>
    /// In arena the opposing side is made of real heroes too, so their leader effects are shown on
    /// the monster list as well.
    /// </summary>
    public void ShowLeaderSkill()
    {
        ShowLeaderSkillImpl(Players, leaderSkillEffect);

        if (ArenaMode)
        {
            ShowLeaderSkillImpl(Monsters, leaderSkillEffect);
        }
    }

    /// <summary>
    /// The wave and arena coroutines wait on this flag before starting their clocks and their win
    /// or lose checks.
    /// </summary>
    public void GameStart()
    {
        bGameStart = true;
    }

    /// <summary>
    /// Sends living heroes back to their end positions and polls each frame until the heroes report
    /// the BackToEnd state or time out. Then it waits half a second, raises the blackboard for a
    /// second, switches to the win camera, calls SetBackToEndLast on survivors and lowers the
    /// blackboard.
    /// </summary>
    private IEnumerator WinProcess()
    {
        foreach (GameObject player in Players)
        {
            PlayerController PC = player.GetComponent<PlayerController>();
            if (PC != null && PC.IsDead == false)
            {
                player.SendMessage("SetBackToEnd", SendMessageOptions.DontRequireReceiver);
            }
        }
        bool bAllSetBackToEnd = false;
        while (!bAllSetBackToEnd)
        {
            bAllSetBackToEnd = true;
            foreach (GameObject player in Players)
            {
                PlayerController PC = player.GetComponent<PlayerController>();
                if (PC != null && PC.IsDead == false)
                {
                    if (PC.StateName != "BackToEnd" && PC.IsBackToEndTimeOut == false)
                        bAllSetBackToEnd = false;
                    break;
                }
            }
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);

        UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>().PlayBlackBoard(true);
        yield return new WaitForSeconds(1f);

        Camera.main.SendMessage("SetWinCamera", SendMessageOptions.DontRequireReceiver);
        foreach (GameObject player in Players)
        {
            PlayerController PC = player.GetComponent<PlayerController>();
            if (PC != null && PC.IsDead == false)
            {
                PC.SetBackToEndLast();
            }
        }

        UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>().PlayBlackBoard(false);
    }

    /// <summary>
    /// Arena coroutine. It builds the opponent heroes as monsters, waits for GameStart, starts the
    /// real-time clock, then checks both sides each frame. The first side to lose everyone loses,
    /// and both at once is a draw. At the time limit, 180 seconds in arena offense and 300 in guild
    /// arena, more survivors wins (3 against 2 is a win), and equal survivors fall back to damage
    /// dealt, with a draw when that is equal too.
    /// </summary>
    private IEnumerator ArenaChecker()
    {
        EnterBattleInfo enterInfo = UtilFunctions.GetBattleInfo();
        if (enterInfo != null && enterInfo.arenaOpponentHeroes != null)
        {
            List<GameObject> arenaOpponent = EnterStageScript.BuildHeroes(enterInfo.LoadedPrefabs, enterInfo.arenaOpponentHeroes
                , enterInfo.arenaOpponentLeaderSlot, enterInfo.world);

            foreach (GameObject v in arenaOpponent)
            {
                if (v == null)
                    continue;

                v.tag = "Monster";
                v.layer = LayerMask.NameToLayer("Monster");
                AddPlayer(v);
            }
        }

        while (bGameStart == false)
            yield return null;

        // Starts the wall clock used by PlayTime in guild arena.
        bSetStartRealTime = true;
        startRealTime = Time.realtimeSinceStartup;

        ResultScript.eRESULT eResult = ResultScript.eRESULT.LOSE;

        ArenaResultByDeals = false;
        while (true)
        {
            bool bPlayerAllDie = true;
            foreach (GameObject player in Players)
            {
                PlayerController PC = player.GetComponent<PlayerController>();
                if (PC.IsDead == false)
                {
                    bPlayerAllDie = false;
                    break;
                }
            }

            bool bEnemyAllDie = true;
            foreach (GameObject player in Monsters)
            {
                PlayerController PC = player.GetComponent<PlayerController>();
                if (PC.IsDead == false)
                {
                    bEnemyAllDie = false;
                    break;
                }
            }

            if (bEnemyAllDie && bPlayerAllDie == false)
            {
                eResult = ResultScript.eRESULT.WIN;
                break;
            }
            else if (bPlayerAllDie && bEnemyAllDie == false)
            {
                eResult = ResultScript.eRESULT.LOSE;
                break;
            }
            else if (bPlayerAllDie && bEnemyAllDie)
            {
                eResult = ResultScript.eRESULT.DRAW;
                break;
            }

            int timeoverPlayerAlives = 0;
            int timeoverMonsterAlives = 0;

            if (BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE)
            {
                if (PlayTime >= 180f)
                {
                    foreach (GameObject player in Players)
                    {
                        PlayerController PC = player.GetComponent<PlayerController>();
                        if (PC != null && PC.IsDead == false)
                        {
                            PC.SetBackToEnd();
                            timeoverPlayerAlives++;
                        }
                    }
                    foreach (GameObject monster in Monsters)
                    {
                        PlayerController PC = monster.GetComponent<PlayerController>();
                        if (PC != null && PC.IsDead == false)
                        {
                            PC.SetBackToEnd();
                            timeoverMonsterAlives++;
                        }
                    }

                    // 사망캐릭터가 같다면 데미지로 승패를 가른다.
                    eResult = ResultScript.eRESULT.DRAW;
                    if (timeoverMonsterAlives > timeoverPlayerAlives)
                        eResult = ResultScript.eRESULT.LOSE;
                    else if (timeoverMonsterAlives < timeoverPlayerAlives)
                        eResult = ResultScript.eRESULT.WIN;
                    else
                    {
                        ArenaResultByDeals = true;
                        if (ArenaOwnerDeals > ArenaEnemyDeals)
                            eResult = ResultScript.eRESULT.WIN;
                        else if (ArenaOwnerDeals < ArenaEnemyDeals)
                            eResult = ResultScript.eRESULT.LOSE;
                    }
                    break;
                }
            }
            else if(BATTLE_INFO.world == WORLD_TYPE.GUILDARENA && PlayTime >= 300f)
            {
                foreach (GameObject player in Players)
                {
                    PlayerController PC = player.GetComponent<PlayerController>();
                    if (PC != null && PC.IsDead == false)
                    {
                        PC.SetBackToEnd();
                        timeoverPlayerAlives++;
                    }
                }
                foreach (GameObject monster in Monsters)
                {
                    PlayerController PC = monster.GetComponent<PlayerController>();
                    if (PC != null && PC.IsDead == false)
                    {
                        PC.SetBackToEnd();
                        timeoverMonsterAlives++;
                    }
                }

                // 사망캐릭터가 같다면 데미지로 승패를 가른다.
                eResult = ResultScript.eRESULT.DRAW;
                if (timeoverMonsterAlives > timeoverPlayerAlives)
                    eResult = ResultScript.eRESULT.LOSE;
                else if (timeoverMonsterAlives < timeoverPlayerAlives)
                    eResult = ResultScript.eRESULT.WIN;
                else
                {
                    ArenaResultByDeals = true;
                    if (ArenaOwnerDeals > ArenaEnemyDeals)
                        eResult = ResultScript.eRESULT.WIN;
                    else if (ArenaOwnerDeals < ArenaEnemyDeals)
                        eResult = ResultScript.eRESULT.LOSE;
                }
                break;
            }
            yield return null;
        }
        // Stops play and freezes PlayTime at the value that decided the match.
        bGameStart = false;
        endRealTimePlayTime = PlayTime;
        bSetEndRealTime = true;
        if (eResult == ResultScript.eRESULT.WIN)
        {
            yield return StartCoroutine(WinProcess());
        }
        else
        {
            foreach (GameObject enemy in Monsters)
            {
                PlayerController PC = enemy.GetComponent<PlayerController>();
                if (PC != null && PC.IsDead == false)
                {
                    enemy.SendMessage("SetBackToEnd", SendMessageOptions.DontRequireReceiver);
                }
            }
            while (true)
            {
                bool bAllPlayerBackToEndComplete = true;
                foreach (GameObject enemy in Monsters)
                {
                    PlayerController PC = enemy.GetComponent<PlayerController>();
                    if (PC == null || PC.IsDead) continue;
                    if (PC.IsCompleteBackToEnd == false)
                    {
                        bAllPlayerBackToEndComplete = false;
                    }
                }
                if (bAllPlayerBackToEndComplete)
                    break;
                yield return null;
            }
        }
        foreach (GameObject player in Players)
        {
            if (player != null)
            {
                PlayerController PC = player.GetComponent<PlayerController>();
                if (PC != null && PC.IsDead == false)
                    PC.ResetBackToEndTime();
            }
        }
        foreach (GameObject enemy in Monsters)
        {
            if (enemy != null)
            {
                PlayerController ePC = enemy.GetComponent<PlayerController>();
                if (ePC != null && ePC.IsDead == false)
                    ePC.ResetBackToEndTime();
            }
        }

        // Before the victory pose it waits, one fixed step at a time, until no hero is playing a
        // skill. A random surviving hero then plays the win sound.
        if (eResult == ResultScript.eRESULT.WIN)
        {
            SoundManager.Instance().PlayBGM(WinBGM, WinBGMVolume, false, false);
            List<PlayerController> winPlayers = new List<PlayerController>();
            while (true)
            {
                bool bAllVictoryState = true;
                foreach (GameObject player in Players)
                {
                    PlayerController PC = player.GetComponent<PlayerController>();
                    if (PC.IsPlayingSkill)
                    {
                        bAllVictoryState = false;
                        break;
                    }
                }
                if (bAllVictoryState)
                    break;
                yield return new WaitForFixedUpdate();
            }
            foreach (GameObject player in Players)
            {
                PlayerController PC = player.GetComponent<PlayerController>();
                if (PC && PC.IsDead == false)
                {
                    player.SendMessage("OnVictory", HasNextStage(), SendMessageOptions.DontRequireReceiver);
                    winPlayers.Add(PC);
                }
            }
            if (0 < winPlayers.Count)
            {
                PlayerController PC = UtilFunctions.GetRandValue<PlayerController>(winPlayers);
                PC.SendMessage("OnWinSound", SendMessageOptions.DontRequireReceiver);
                winPlayers.Clear();
            }
        }
        SetLevelEnded();
        if (eResult == ResultScript.eRESULT.LOSE)
            SoundManager.Instance().PlayBGM(LoseBGM, LoseBGMVolume, false, false);
        GameObject uiRoot = GameObject.FindGameObjectWithTag("UIRoot");
        if (uiRoot)
        {
            uiRoot.SendMessage("ShowResult", eResult, SendMessageOptions.DontRequireReceiver);
        }
        yield return null;
    }

    /// <summary>
    /// Real-time bookkeeping for guild-world PlayTime. startRealTime is when the clock started,
    /// loadStartTime is when a zone transition began, and startRealTimeGap sums those load times.
    /// For example, leaving at 200 and resuming at 206 adds 6. These fields are copied across zone
    /// loads by OnLevelWasLoaded.
    /// </summary>
    protected bool bSetStartRealTime = false;
    protected float startRealTime = 0f;
    protected float loadStartTime = 0f;
    protected float startRealTimeGap = 0f;
    
    protected bool bSetEndRealTime = false;
    protected float endRealTimePlayTime = 0f;
    /// <summary>
    /// Main coroutine for ordinary stages. It loads prefabs, counts key mobs, builds the first
    /// wave, waits for GameStart, then on each fixed step checks win and loss, time limits and wave
    /// triggers. When the loop ends it plays the ending and either travels to the next zone or
    /// shows the result.
    /// </summary>
    private IEnumerator Wave()
    {
        yield return StartCoroutine(LoadMobPrefabs());
        bool bBattleWin = false;
        if (Zone == 1)
            mobCreateID = -1L;
        if (waveInfos == null || waveInfos.Length == 0)
            yield break;

        // Key mobs are counted for this zone only. In the last zone, when none is flagged, every
        // mob counts: two waves of four mobs give keyMobLength 8.
        keyMobLength = 0;
        keyMobCount = 0;
        bKeyMobAllDeath = false;
        foreach (SWaveInfo wave in waveInfos)
        {
            foreach (SMonsterInfo mob in wave.mobs)
            {
                if (mob.bKeyMob) ++keyMobLength;
            }
        }
        int zone_count = GameDataTable.Instance().GetZoneCount(BATTLE_INFO.world, BATTLE_INFO.Act, BATTLE_INFO.Stage, BATTLE_INFO.difficult);

        if (keyMobLength == 0 && Zone == zone_count)
        {
            foreach (SWaveInfo wave in waveInfos)
            {
                foreach (SMonsterInfo mob in wave.mobs)
                {
                    ++keyMobLength;
                }
            }
            bAllKeyMob = true;
        }


        // The first wave is spawned before GameStart, so its mobs are in place during the intro.
        SWaveInfo firstWave = waveInfos[0];
        firedWaveInfo.Add(firstWave);
        yield return StartCoroutine(BuildWave(firstWave, (List<GameObject> monsters) => { }));
        UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_BATTLE_START);

        while (bGameStart == false)
            yield return null;
        // The clock starts in the first zone. In later zones the loading time since loadStartTime
        // is added to the gap, so it is not counted as play time.
        if (bSetStartRealTime == false)
        {
            startRealTime = Time.realtimeSinceStartup;
            bSetStartRealTime = true;
        }
        else
            startRealTimeGap += Time.realtimeSinceStartup - loadStartTime;

		bool bHasAppearanceGoldenCat = false;

        // Waves whose conditions have passed, each with its remaining delay. The delay is reduced
        // by fixedDeltaTime on each loop, and the wave is built once it reaches zero.
        Dictionary<SWaveInfo, float> firedDelayWave = new Dictionary<SWaveInfo, float>(waveInfos.Length);
        while (true)
        {
            yield return new WaitForFixedUpdate();

			// The golden cat appears at most once per zone, after 3 seconds of play in the chosen
			// zone. It uses place 1 and direction 3 and a fixed id outside the mobCreateID
			// sequence. It is not a key mob, and the win check ignores it.
			if( GoldenCatMode && (GoldenCatZone == Zone) && !bHasAppearanceGoldenCat && PlayTime > 3.0f )
			{
				bHasAppearanceGoldenCat = true;

				Dictionary<string, GameObject> LoadedPrefabs = BATTLE_INFO.LoadedMobPrefabs;
				if (LoadedPrefabs.ContainsKey("H902301_ThiefCatOn"))
				{
					GameObject obj = LoadedPrefabs["H902301_ThiefCatOn"];

                    Vector3 pos; Quaternion rot;
                    GetEnemyPositionLook(3, 1, out pos, out rot);
                    GameObject mob_instance = (GameObject)Instantiate(obj, pos, rot);
					mob_instance.tag = "Monster";
					mob_instance.layer = LayerMask.NameToLayer("Monster");
					mob_instance.AddComponent<SetupEnvironmentMaterial>();

                    AddPlayer(mob_instance);

                    CharacterStatInfo stat = GameDataTable.Instance().GetCharacterInfo(1, 902301, 1, false);

                    PlayerController mobPC = mob_instance.GetComponent<PlayerController>();
					mobPC.Leader = false;
					mobPC.characterInfo = CharacterStatInfo.Clone(stat);
					mobPC.characterInfo.HP = mobPC.characterInfo.HPMaximum;
					mobPC.characterInfo.PLACE_INDEX = 1;
					mobPC.Boss = false;
					mobPC.KeyMob = false;
                    mobPC.Goldencat = true;
					mobPC.characterInfo.Id = -1000000;

					GameObject uiRoot = UtilFunctions.GetUIRoot();
					if (uiRoot)
					{
						UIBattleHUD hud = uiRoot.GetComponent<UIBattleHUD>();
						if (hud)
						{
							hud.SendMessage("OnAppearanceCat", SendMessageOptions.DontRequireReceiver);
						}
					}
				}
				else
				{
					Debug.LogError("[Wave]Error goldencat loading!");
				}
			}

            // The zone is won when all monsters other than the cat are dead, no waves remain and
            // none is waiting on its delay.
            bool bMonstersAllDie = true;
            foreach (GameObject enemy in Monsters)
            {
                if (enemy == null)
                    continue;

                PlayerController enemyPC = enemy.GetComponent<PlayerController>();
                if (enemyPC == null)
                    continue;

                if (enemyPC.IsDead == false && enemyPC.Goldencat == false)
                {
                    bMonstersAllDie = false;
                    break;
                }
            }

            if (bMonstersAllDie && false == HasNextWave() && firedDelayWave.Count == 0 && TestGame == false)
            {
                bBattleWin = true;
                break;
            }

            // If every hero appears dead, the check is repeated each frame for up to 5 game
            // seconds before defeat is decided. Once any living hero is seen the flag stays false.
            bool bPlayersAllDie = true;
            //바텀 드래곤때문에 win/lose가 돌재생됨
            float checkTime = Time.time + 5f;
            while (true)
            {
                foreach (GameObject player in Players)
                {
                    if (player == null)
                        continue;

                    PlayerController PC = player.GetComponent<PlayerController>();
                    if (PC == null)
                        continue;

                    if (PC.IsDead == false)
                    {
                        bPlayersAllDie = false;
                        break;
                    }
                }
                if (bPlayersAllDie && Time.time < checkTime)
                {
                    yield return null;
                    continue;
                }
                break;
            }
            if (bPlayersAllDie)
            {
                // These worlds lose at once on a wipe. Elsewhere a continue is offered only when
                // the AutoBattle preference is set.
                if ((BATTLE_INFO.world == WORLD_TYPE.ARENA_DEFENCE_DECK)
                  || (BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE)
                  || (BATTLE_INFO.world == WORLD_TYPE.GUILDRAID)
                  || (BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE)
                  || (BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
                  || (BATTLE_INFO.world == WORLD_TYPE.ARENATWO)
                  || (BATTLE_INFO.world == WORLD_TYPE.EXAM && BATTLE_INFO.difficult == DUNGEON_DIFFICULTY.HARD))
                {
                    bBattleWin = false;
                    break;
                }

                if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0)
                {
                    bBattleWin = false;
                    break;
                }

                // While the continue dialog is open, bPause makes Update hold the time scale at 0.
                bPause = true;

                bool bContinue = false;
                yield return StartCoroutine(CheckAndContinue((bool r) => { bContinue = r; }));

                bPause = false;

                if (bContinue == false)
                {
                    bBattleWin = false;
                    break;
                }
            }
            // Golden-cat battles end as a loss at 90 seconds, sending the monsters back. From 80
            // seconds the UI gets a time warning on each loop.
            if (BATTLE_INFO.world == WORLD_TYPE.GOLDENCAT)
            {
                if (PlayTime >= 90f)
                {
                    bBattleWin = false;
                    foreach (GameObject monster in Monsters)
                    {
                        PlayerController PC = monster.GetComponent<PlayerController>();
                        if (PC == null || PC.IsDead) continue;
                        PC.SetBackToEnd();
                    }
                    break;
                }
                else if (PlayTime >= 80f)
                {
                    UtilFunctions.GetUIRoot().SendMessage("SetGoldencatTimeWarn");
                }
            }
            // Guild raid and practice end as a loss at 600 seconds of play.
            if (BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE || BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE || BATTLE_INFO.world == WORLD_TYPE.GUILDRAID)
            {
                if (PlayTime >= 600f)
                {
                    bBattleWin = false;
                    foreach (GameObject monster in Monsters)
                    {
                        if (monster == null) continue;
                        PlayerController PC = monster.GetComponent<PlayerController>();
                        if (PC == null || PC.IsDead) continue;
                        PC.SetBackToEnd();
                    }
                    break;
                }
            }
            
            // Unfired waves test their checkers. An AND group starts true and any failing check
            // clears it, so [true, false] does not fire. An OR group fires on the first passing
            // check. An AND group with no checkers fires at once, and an OR group with none never
            // fires. Passing waves are marked fired and get their delay.
            if ((HasNextWave()) || (firedDelayWave.Count > 0))
            {
                if (bTestInfinite && (currentWaveNo + 1 >= waveInfos.Length))
                {
                    currentWaveNo = 1;
                }

                // Once every key mob is dead, pending delayed waves are dropped and no new ones
                // fire.
                if (bKeyMobAllDeath == true)
                    firedDelayWave.Clear();

                foreach (SWaveInfo waveInfo in waveInfos)
                {
                    if (bKeyMobAllDeath == true)
                        continue;

                    if (firedWaveInfo.Contains(waveInfo))
                    {
                        if (firedDelayWave.ContainsKey(waveInfo))
                        {
                            firedDelayWave[waveInfo] -= Time.fixedDeltaTime;

                            if (firedDelayWave[waveInfo] <= 0)
                            {
                                firedDelayWave.Remove(waveInfo);

                                // Building a wave suspends this loop, including the portal pause.
                                yield return StartCoroutine(BuildWave(waveInfo, (List<GameObject> inMonsters) => { }));
                            }
                        }
                        continue;
                    }

                    bool bCheckerSuccess = false;
                    if (waveInfo.checkerGroupType == SWaveInfo.ECheckerGroupType.ECheckGroupType_And)
                        bCheckerSuccess = true;

                    foreach (WaveConditionChecker checker in waveInfo.checkers)
                    {
                        if (waveInfo.checkerGroupType == SWaveInfo.ECheckerGroupType.ECheckGroupType_Or)
                        {
                            if (checker.Check())
                            {
                                bCheckerSuccess = true;
                                break;
                            }
                        }
                        else
                        {
                            if (checker.Check() == false)
                            {
                                bCheckerSuccess = false;
                            }
                        }
                    }

                    if (bCheckerSuccess)
                    {
                        firedWaveInfo.Add(waveInfo);
                        firedDelayWave.Add(waveInfo, waveInfo.waveDelayTime);
                    }
                }
            }
        }
        // The clock freezes on a loss or after the last zone is won. An intermediate win leaves it
        // running across the zone load.
        bGameStart = false;
        if (HasNextStage() == false && bBattleWin == true || bBattleWin == false)
        {
            endRealTimePlayTime = PlayTime;
            bSetEndRealTime = true;
        }

		// Clear Zone
		if( bBattleWin == true )
		{
			// Ground objects are told which zone was cleared.
			GameObject[] zones = GameObject.FindGameObjectsWithTag("Ground");
			foreach( GameObject zone in zones )
			{
				if (zone == null)
					continue;
				zone.SendMessage("OnClearZone", Zone, SendMessageOptions.DontRequireReceiver);
			}
		}

        yield return new WaitForSeconds(2f);

        // After the last zone is won: the win sequence runs, then the coroutine waits until every
        // living hero has finished returning.
        if (HasNextStage() == false && bBattleWin)
        {
            if (bBattleWin)
            {
                yield return StartCoroutine(WinProcess());
            }
            while (true)
            {
                bool bAllPlayerBackToEndComplete = true;
                foreach (GameObject player in Players)
                {
                    PlayerController PC = player.GetComponent<PlayerController>();
                    if (PC == null || PC.IsDead) continue;
                    if (PC.IsCompleteBackToEnd == false)
                    {
                        bAllPlayerBackToEndComplete = false;
                    }
                }
                if (bAllPlayerBackToEndComplete)
                    break;

                yield return null;
            }
        }
        // Back-to-end timers of both sides are reset before the victory or travel steps.
        foreach (GameObject player in Players)
        {
            if (player != null)
            {
                PlayerController PC = player.GetComponent<PlayerController>();
                if (PC != null && PC.IsDead == false)
                    PC.ResetBackToEndTime();
            }
        }
        foreach (GameObject enemy in Monsters)
        {
            if (enemy != null)
            {
                PlayerController ePC = enemy.GetComponent<PlayerController>();
                if (ePC != null && ePC.IsDead == false)
                    ePC.ResetBackToEndTime();
            }
        }
        if (bBattleWin && HasNextStage() == false)
        {
            SoundManager.Instance().PlayBGM(WinBGM, WinBGMVolume, false, false);
            List<PlayerController> winPlayers = new List<PlayerController>();
            while (true)
            {
                bool bAllVictoryState = true;
                foreach (GameObject player in Players)
                {
                    PlayerController PC = player.GetComponent<PlayerController>();
                    if (PC.IsPlayingSkill)
                    {
                        bAllVictoryState = false;
                        break;
                    }
                }
                if (bAllVictoryState)
                    break;
                yield return new WaitForFixedUpdate();
            }
            foreach (GameObject player in Players)
            {
                PlayerController PC = player.GetComponent<PlayerController>();
                if (PC && PC.IsDead == false)
                {
                    player.SendMessage("OnVictory", HasNextStage(), SendMessageOptions.DontRequireReceiver);
                    winPlayers.Add(PC);
                }
            }
            if (0 < winPlayers.Count)
            {
                PlayerController PC = UtilFunctions.GetRandValue<PlayerController>(winPlayers);
                PC.SendMessage("OnWinSound", SendMessageOptions.DontRequireReceiver);
                winPlayers.Clear();
            }
        }
        else if (bBattleWin)
        {
            // An intermediate zone win only switches to the win camera.
            Camera.main.SendMessage("SetWinCamera", SendMessageOptions.DontRequireReceiver);
        }

        if (bBattleWin == false)
        {
            // A guild raid loss where no boss or elite is left alive plays the win music when this
            // is the last zone, and the lose music otherwise.
            if (BATTLE_INFO.world == WORLD_TYPE.GUILDRAID && Reconfirm_GuildRaid() == false)
            {
                if (HasNextStage())
                    SoundManager.Instance().PlayBGM(LoseBGM, LoseBGMVolume, false, false);
                else
                    SoundManager.Instance().PlayBGM(WinBGM, WinBGMVolume, false, false);
            }
            else
                SoundManager.Instance().PlayBGM(LoseBGM, LoseBGMVolume, false, false);
        }
        // GroundSize is doubled once per battle, and bNextLevel switches the tail to the travel or
        // result branch.
        if (bBattleWin && bNextLevel == false)
        {
            GroundSize *= 2.0f;
            bNextLevel = true;
        }

        if (bNextLevel == true)
        {
            // Marks the start of loading, so the next zone can add this time to startRealTimeGap.
            loadStartTime = Time.realtimeSinceStartup;

            bool bLastStage = !HasNextStage();
            EnterBattleInfo enterBattleInfo = UtilFunctions.GetBattleInfo();
            // Guild raid reports the cleared zone to the server, announces it in guild chat and
            // resets the saved raid damage for the next zone. If the server rejects it, the player
            // is sent back to the world map.
            if (enterBattleInfo != null && enterBattleInfo.world == WORLD_TYPE.GUILDRAID)
            {
                UserPlayData playData = ResultScript.BuildPlayData(true);
                playData.clear_zone++;

                GameObject loading = UtilFunctions.GetLoadingProgress(0);

                bool bError = false;
                yield return StartCoroutine(UserDataManager.Instance().ClearGuildRaidZone((bool r) => { bError = !r; }, playData));

                loading.SendMessage("SetDestroy");
                ChatManager.Instance().SendChat(Localization.Format("Text_GuildChat_LeaveGuildRaid", new object[]{
                                                                                                    UserDataManager.Instance().userinfo.username,
                                                                                                    enterBattleInfo.raidInfo.current_zone + 1,
                                                                                                    (playData.BOSS + playData.ELITE_1 + playData.ELITE_2 + playData.ELITE_3 + playData.ELITE_4)}), ChatManager.MessageInfo.Type.GuildChat);
                ChatManager.Instance().SendChat(Localization.Format("Text_GuildChat_ClearRaidZone", new object[]{
                                                                                                    UserDataManager.Instance().userinfo.username,
                                                                                                    enterBattleInfo.raidInfo.current_zone + 1}), ChatManager.MessageInfo.Type.GuildChat);

                enterBattleInfo.raidInfo.current_boss_hp = 0;
                enterBattleInfo.raidInfo.current_elite_1 = 0;
                enterBattleInfo.raidInfo.current_elite_2 = 0;
                enterBattleInfo.raidInfo.current_elite_3 = 0;
                enterBattleInfo.raidInfo.current_elite_4 = 0;
                enterBattleInfo.raidInfo.current_zone += 1;

                //데이터 불일치시 돌아가기
                if (bError)
                {
                    WorldMapScript.SetWorldMapForDungeon(enterBattleInfo.world);
                    UtilFunctions.GetLoadingProgress(0);

                    GameObject Door_Inst = UtilFunctions.GetPageDoor();
                    if (Door_Inst)
                    {
                        Door_Inst.SetActive(true);
                        Door_Inst.GetComponent<PageDoorScript>().MoveToWorldMap();
                        Door_Inst.GetComponent<PageDoorScript>().Initialize(enterBattleInfo.world, enterBattleInfo.Act, enterBattleInfo.Stage, enterBattleInfo.difficult);
                    }
                }
            }

            // Intermediate zone: heroes that are not already moving get OnNextStage, the camera
            // fades out once and the blackboard is lowered. The zone progress bar starts from Zone
            // - 1, with bar index 1 for three-zone stages.
            if (bLastStage == false)
            {
                foreach (GameObject player in Players)
                {
                    PlayerController PC = player.GetComponent<PlayerController>();
                    if (PC && PC.IsDead == false && PC.StateName != "MoveNextStage")
                    {
                        player.SendMessage("OnNextStage");
                    }
                }

                if (bCalledFadeOut == false)
                {
                    Camera.main.SendMessage("DoFadeOut", Battle.GameSpeed, SendMessageOptions.DontRequireReceiver);
                    bCalledFadeOut = true;
                }
                yield return new WaitForSeconds(1f);

                UtilFunctions.GetUIRoot().SendMessage("SetBlackBoard", false, SendMessageOptions.DontRequireReceiver);

                yield return new WaitForSeconds(0.5f);

                GameObject zoneProgress = UtilFunctions.GetBattleZoneProgress();
                if (zoneProgress)
                {
                    BattleZoneProgressScript zone = zoneProgress.GetComponent<BattleZoneProgressScript>();
                    if (zone)
                    {
                        zone.startZone = Zone - 1;
                        zone.zoneBarIndex = GameDataTable.Instance().GetZoneCount(BATTLE_INFO.world, BATTLE_INFO.Act, BATTLE_INFO.Stage, BATTLE_INFO.difficult) == 3 ? 1 : 0;
                    }
                }
                yield return new WaitForSeconds(0.5f);
                // Zone is raised before NextStage, because NextStage looks up the scene for the
                // new zone.
                ++Zone;
                yield return StartCoroutine(NextStage(false));
            }
            else
            {
                // Last zone: WinPrefab is cleared, and after one second the WIN result is shown
                // and the level marked ended.
                if (WinPrefab)
                    WinPrefab = null;
                yield return new WaitForSeconds(1f);

                GameObject uiRoot = GameObject.FindGameObjectWithTag("UIRoot");
                if (uiRoot)
                {
                    uiRoot.SendMessage("ShowResult", ResultScript.eRESULT.WIN, SendMessageOptions.DontRequireReceiver);
                }
                SetLevelEnded();
            }
        }
        else
        {
            // On a guild raid loss where a boss or elite is still alive, LOSE is shown. If none is
            // alive, Draw_GuildRaid handles the zone change.
            GameObject uiRoot = GameObject.FindGameObjectWithTag("UIRoot");
            if (uiRoot)
            {
                if (BATTLE_INFO.world == WORLD_TYPE.GUILDRAID)
                {
                    if (Reconfirm_GuildRaid())
                        uiRoot.SendMessage("ShowResult", ResultScript.eRESULT.LOSE, SendMessageOptions.DontRequireReceiver);
                    else
                        yield return StartCoroutine(Draw_GuildRaid());
                }
                else
                    uiRoot.SendMessage("ShowResult", ResultScript.eRESULT.LOSE, SendMessageOptions.DontRequireReceiver);
            }
            SetLevelEnded();
        }
        yield return null;
    }
    /// <summary>
    /// Offers a paid continue at the dungeon's retake price. It stops with false when the player
    /// declines, lacks cash or has no stage info. Otherwise it runs ContinueGame and reports
    /// whether a new party entered.
    /// </summary>
    private IEnumerator CheckAndContinue(System.Action<bool> continueResponse)
    {
        string message_str = string.Empty;
        int retakeValue = GameDataTable.Instance().GetDungeonRetake(BATTLE_INFO.world, BATTLE_INFO.Act, BATTLE_INFO.Stage, BATTLE_INFO.difficult);
        message_str = string.Format(Localization.Get("Text_Battle_Continue"), retakeValue);

        bool bContinue = false;
        yield return MessageBox.ShowYesNo(message_str, (bool r) => { bContinue = !r; });
        if (bContinue)
        {
            retakeValue = GameDataTable.Instance().GetDungeonRetake(BATTLE_INFO.world, BATTLE_INFO.Act, BATTLE_INFO.Stage, BATTLE_INFO.difficult);
            // The price is read again before the cash check, and the cash test is a strict
            // less-than, so exact cash is enough.
            if (UserDataManager.Instance().userinfo.cash < retakeValue)
            {
                yield return MessageBox.ShowOk("Text_NotEnoughCash", (bool ok) => { });
                continueResponse(false);
                yield break;
            }

            StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(BATTLE_INFO.world, BATTLE_INFO.Act, BATTLE_INFO.Stage, BATTLE_INFO.difficult);
            if (stageInfo == null)
            {
                MessageBox.ShowOk("TEXT_DUNGEON_NOTENTER", (bool ok) => { });
                continueResponse(false);
                yield break;
            }

            bool bEnterParty = false;
            IsContinueGame = true;
            yield return StartCoroutine(ContinueGame((bool r) => { bEnterParty = r; }));
            continueResponse(bEnterParty);
        }
        else
        {
            continueResponse(false);
            yield break;
        }
    }

    public bool IsContinueGame = false;
    public List<string> IgnoreUILoadList = new List<string>();
    /// <summary>
    /// Opens the party dialog under the HUD panel with used_hero_ids, waits for a choice, and
    /// unpauses with false on cancel. Otherwise it sends the revive request, replaces the old
    /// heroes, loads missing hero and costume face prefabs, and spawns the new party at the player
    /// markers with 5 seconds of damage-free revive. Living monsters are then knocked back with a
    /// zero-damage crush, their buffs are removed and the HUD is rebuilt.
    /// </summary>
    private IEnumerator ContinueGame(System.Action<bool> continueGame)
    {
        GameObject partyDialog = UtilFunctions.MakeClone(partyPrefab);

        GameObject ui_root = UtilFunctions.GetUIRoot();
        if (ui_root)
        {
            UIBattleHUD hud = ui_root.GetComponent<UIBattleHUD>();
            if (hud)
            {
                GameObject gamePanel = hud.gamePanel;
                partyDialog.transform.parent = gamePanel.transform;
                partyDialog.transform.localPosition = partyPrefab.transform.localPosition;
                partyDialog.transform.localRotation = partyPrefab.transform.localRotation;
                partyDialog.transform.localScale = partyPrefab.transform.localScale;
            }
        }

        PartyScript partyScript = partyDialog.GetComponent<PartyScript>();
        
        bool bEnterParty = false;
        
        Party enterParty = null;
        UILoadManager.Instance().Open(partyDialog);
        partyScript.Initialize(BATTLE_INFO.world, BATTLE_INFO.Act, BATTLE_INFO.Stage, BATTLE_INFO.difficult
        , (Party _party) => { bEnterParty = true; enterParty = _party; }, used_hero_ids, null, null, true, true, false, false);

        partyScript.BringToFront();

        while (bEnterParty == false)
            yield return null;
        if (enterParty == null)
        {
            continueGame(false);
            bPause = false;
            yield break;
        }

        yield return StartCoroutine(UserDataManager.Instance().DungeonRevive((r) => { }));

        CharacterInformation[] party = EnterStageScript.BuildCharacterPartyArray(enterParty, UserDataManager.Instance().charInfo);

        EnterBattleInfo info = UtilFunctions.GetBattleInfo();

        // A snapshot is needed because RemovePlayer changes the list inside the loop.
        GameObject[] AllPlayers = Players;
        foreach (GameObject player in AllPlayers)
        {
            PlayerController PC = player.GetComponent<PlayerController>();
            PC.SetDontDestroyOnLoad(false);
            RemovePlayer(player);
            Destroy(player);
        }
        foreach (CharacterInformation info1 in party)
        {
            if (info1 == null)
                continue;

            if (info.LoadedPrefabs.ContainsKey(info1.proto.PREFAB) == false)
            {
                GameObject prefab = null;
                yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(
                                info1.proto.PREFAB,
                                (GameObject p) => { prefab = p; }
                                , true));
                info.LoadedPrefabs.Add(info1.proto.PREFAB, prefab);
            }
            if (info1.show_style != CostumeState.NONE && info.LoadedPrefabs.ContainsKey(info1.FACE) == false)
            {
                GameObject prefab = null;
                yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(
                                info1.FACE,
                                (GameObject p) => { prefab = p; }
                                , true));
                info.LoadedPrefabs.Add(info1.FACE, prefab);
            }
        }

        List<GameObject> heroes = EnterStageScript.BuildHeroes(info.LoadedPrefabs, party, enterParty.leader, BATTLE_INFO.world);
        foreach (GameObject v in heroes)
        {
            if (v == null)
                continue;
            AddPlayer(v);

            PlayerController pc = v.GetComponent<PlayerController>();
            // The player place map is keyed by PLACE_INDEX + 1, so place index 0 uses marker 1.
            if (player_placemap.ContainsKey(pc.characterInfo.PLACE_INDEX + 1))
            {
                pc.ignoreStartPosition = true;
                pc.transform.position = player_placemap[pc.characterInfo.PLACE_INDEX + 1].position;
            }
            else
            {
                Debug.LogWarning("PLACE IS NOT FOUND : " + pc.characterInfo.PLACE_INDEX);
            }
            pc.characterInfo.bRevive = true;
            pc.reviveTime = 5f;
            pc.reviveNoDamage = true;
        }

        partyScript.gameObject.SetActive(false);
        Destroy(partyScript.gameObject);

        HitInfo killInfo = new HitInfo();
        killInfo.Type = HitInfo.DamageType.Crush;
        killInfo.bForceDamageMotion = true;
        killInfo.Damage = 0;
        killInfo.ForcePushPower = new Vector3(10, 0, 0);
        GameObject[] monsters = Monsters;
        foreach (GameObject monster in monsters)
        {
            if (monster == null)
                continue;
            PlayerController pc = monster.GetComponent<PlayerController>();
            if (pc.IsDead == false)
            {
                pc.SendMessage("OnHit", killInfo, SendMessageOptions.DontRequireReceiver);
                pc.RemoveActiveBuff(true, 100);
            }
        }

        ui_root = UtilFunctions.GetUIRoot();
        UIBattleHUD uiHud = ui_root.GetComponent<UIBattleHUD>();
        uiHud.SendMessage("InitCharacters", SendMessageOptions.DontRequireReceiver);

        ShowLeaderSkill();
        continueGame(true);
    }
    private void StopFootStep()
    {
    }
    /// <summary>
    /// Reactivates heroes, optionally refills their HP, and marks heroes and this object
    /// DontDestroyOnLoad. It sets bLevelTraveled so OnLevelWasLoaded hands over to the next scene's
    /// Battle. The current scene is reloaded unless the new zone's first wave names a different
    /// scene, which is then loaded instead.
    /// </summary>
    protected IEnumerator NextStage(bool bFillHPSP)
    {
        foreach (GameObject player in Players)
        {
            player.SetActive(true);
            if (bFillHPSP)
                player.GetComponent<PlayerController>().characterInfo.HP = player.GetComponent<PlayerController>().characterInfo.HPMaximum;
            player.SendMessage("SetDontDestroyOnLoad", true, SendMessageOptions.DontRequireReceiver);
        }
        DontDestroyOnLoad(gameObject);
        bLevelTraveled = true;
        string sceneName = Application.loadedLevelName;
        GameDataTable GDT = GameDataTable.Instance();
        SWaveInfo[] infos = GDT.GetWaveData(BATTLE_INFO.world,
                            BATTLE_INFO.Act,
                            BATTLE_INFO.Stage,
                            Zone,
                            BATTLE_INFO.difficult);
        if (infos != null && string.IsNullOrEmpty(infos[0].LevelName) == false
            && infos[0].SceneName.EndsWith(Application.loadedLevelName) == false)
        {
            sceneName = infos[0].SceneName;
        }

        yield return StartCoroutine(AssetBundleManager.Instance().LoadScene(sceneName,
            (AsyncOperation op) =>
            {
                op.allowSceneActivation = true;
            }));

        yield return null;
    }

    public SWaveInfo[] GetWaveInfo()
    {
        return waveInfos;
    }

    /// <summary>
    /// Collects prefab paths for every wave of the whole stage, throwing if a monster has no stat
    /// entry. The golden-cat prefab is added when this is its zone. Paths missing from
    /// LoadedMobPrefabs are loaded in one batch and stored in request order, with duplicates kept
    /// out so Dictionary.Add does not throw.
    /// </summary>
    protected IEnumerator LoadMobPrefabs()
    {
		EnterBattleInfo enterInfo = BATTLE_INFO;
        List<string> prefabPaths = new List<string>();
        int zoneCount = 0;
        if (enterInfo.world == WORLD_TYPE.GUILDPRACTICE || enterInfo.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE) zoneCount = GameDataTable.Instance().GetZoneCount(WORLD_TYPE.GUILDRAID, enterInfo.Act, enterInfo.Stage, enterInfo.difficult);
        else zoneCount = GameDataTable.Instance().GetZoneCount(enterInfo.world, enterInfo.Act, enterInfo.Stage, enterInfo.difficult);
        SWaveInfo[] waves = null;
        if (enterInfo.world == WORLD_TYPE.GUILDPRACTICE || enterInfo.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE) waves = GameDataTable.Instance().GetStageData(WORLD_TYPE.GUILDRAID, enterInfo.Act, enterInfo.Stage, enterInfo.difficult);
        else waves = GameDataTable.Instance().GetStageData(enterInfo.world, enterInfo.Act, enterInfo.Stage, enterInfo.difficult);
        foreach (SWaveInfo wave in waves)
        {
            List<SMonsterInfo> mobs = GameDataTable.Instance().GetMonsterInfos(wave.waveNo);
            foreach (SMonsterInfo mob in mobs)
            {
                if (mob != null)
                {
                    CharacterStatInfo stat = GameDataTable.Instance().GetCharacterInfo(0, mob.No, mob.Level, false);
                    if (stat == null)
                    {
                        string error_msg = "[LoadMobInfos]Not found mob info\n";
                        error_msg += "\tVnum : " + mob.No;

                        error_msg += "\tWorld:" + enterInfo.world.ToString() + " Act:" + enterInfo.Act + " Stage:" + enterInfo.Stage + " Zone:" + wave.Zone + " Wave:" + wave.waveRound;
                        throw new System.Exception(error_msg);
                    }
                    prefabPaths.Add(stat.prefab_path);
                }
            }
        }

		if( GoldenCatMode && (GoldenCatZone == Zone) && !enterInfo.LoadedMobPrefabs.ContainsKey("H902301_ThiefCatOn") )
		{
			prefabPaths.Add("H902301_ThiefCatOn");
		}

		List<string> needPrefabs = new List<string>();
		foreach (string prefabPath in prefabPaths)
        {
			if( !enterInfo.LoadedMobPrefabs.ContainsKey(prefabPath) )
			{
				Debug.LogWarning("[LoadMobPrefabs]Not found prefab " + prefabPath + ". Now loading...");
				if(needPrefabs.Contains(prefabPath) == false)
					needPrefabs.Add(prefabPath);
				continue;
			}
		}
		yield return StartCoroutine(AssetBundleManager.Instance().LoadHeros(needPrefabs.ToArray(),
				(GameObject[] prefabs) =>
				{
					for(int i = 0 ; i < needPrefabs.Count ; ++i )
						enterInfo.LoadedMobPrefabs.Add(needPrefabs[i], prefabs[i]);
				}
				, false));
    }

    private bool bCalledFadeOut = false;

    [HideInInspector]
	public BATTLE_FLOOR_CONDITION eFloorCondition;
    [HideInInspector]
	public GameObject floorConditionFX;
	/// <summary>
	/// Stores the floor condition and its effect. When it is not NONE it is pushed to every hero
	/// and monster, each of which must have a PlayerController.
	/// </summary>
	public void SetBattleFloorCondition(BATTLE_FLOOR_CONDITION _eFlag, GameObject _goFX)
	{
		eFloorCondition = _eFlag;
		floorConditionFX = _goFX;
		if(eFloorCondition != BATTLE_FLOOR_CONDITION.NONE )
		{
			if(players_objects.Count > 0 )
			{
				for(int i = 0; i < players_objects.Count ; ++i )
				{
					PlayerController pc = players_objects[i].GetComponent<PlayerController>();
					pc.SetFloorCondition(eFloorCondition);
				}
			}
			if(monsters_objects.Count > 0 )
			{
				for(int i = 0; i < monsters_objects.Count ; ++i )
				{
					PlayerController pc = monsters_objects[i].GetComponent<PlayerController>();
					pc.SetFloorCondition(eFloorCondition);
				}
			}
		}
	}
    /// <summary>
    /// True while the raid boss or any elite slot still has HP. RaidBoss is read without a null
    /// check, so the first raid wave must have been built.
    /// </summary>
    bool Reconfirm_GuildRaid()
    {
        bool bAnyAlive = false;
        Battle Get = UtilFunctions.GetBattleScript();
        if (Get.RaidBoss.HP > 0)
            bAnyAlive = true;
        if (Get.RaidElite[0] != null && Get.RaidElite[0].HP > 0)
            bAnyAlive = true;
        if (Get.RaidElite[1] != null && Get.RaidElite[1].HP > 0)
            bAnyAlive = true;
        if (Get.RaidElite[2] != null && Get.RaidElite[2].HP > 0)
            bAnyAlive = true;
        if (Get.RaidElite[3] != null && Get.RaidElite[3].HP > 0)
            bAnyAlive = true;

        return bAnyAlive;
    }
    /// <summary>
    /// Handles a raid loss where no boss or elite is left alive. With zones left, it reports the
    /// zone clear as on a win, preloads the next zone's first wave, resets boss and elite HP to the
    /// next zone's values and shows LOSE. In the last zone it shows WIN.
    /// </summary>
    IEnumerator Draw_GuildRaid()
    {
        GameObject uiRoot = GameObject.FindGameObjectWithTag("UIRoot");
        if (HasNextStage())
        {
            EnterBattleInfo enterBattleInfo = UtilFunctions.GetBattleInfo();
            if (enterBattleInfo != null)
            {
                UserPlayData playData = ResultScript.BuildPlayData();
                playData.clear_zone++;

                GameObject loading = UtilFunctions.GetLoadingProgress(0);

                bool bError = false;
                yield return StartCoroutine(UserDataManager.Instance().ClearGuildRaidZone((bool r) => { bError = !r; }, playData));

                loading.SendMessage("SetDestroy");

                ChatManager.Instance().SendChat(Localization.Format("Text_GuildChat_LeaveGuildRaid", new object[]{
                                                                                                    UserDataManager.Instance().userinfo.username,
                                                                                                    enterBattleInfo.raidInfo.current_zone + 1,
                                                                                                    (playData.BOSS + playData.ELITE_1 + playData.ELITE_2 + playData.ELITE_3 + playData.ELITE_4)}), ChatManager.MessageInfo.Type.GuildChat);
                ChatManager.Instance().SendChat(Localization.Format("Text_GuildChat_ClearRaidZone", new object[]{
                                                                                                    UserDataManager.Instance().userinfo.username,
                                                                                                    enterBattleInfo.raidInfo.current_zone + 1}), ChatManager.MessageInfo.Type.GuildChat);

                enterBattleInfo.raidInfo.current_boss_hp = 0;
                enterBattleInfo.raidInfo.current_elite_1 = 0;
                enterBattleInfo.raidInfo.current_elite_2 = 0;
                enterBattleInfo.raidInfo.current_elite_3 = 0;
                enterBattleInfo.raidInfo.current_elite_4 = 0;
                enterBattleInfo.raidInfo.current_zone += 1;

                //데이터 불일치시 돌아가기
                if (bError)
                {
                    WorldMapScript.SetWorldMapForDungeon(enterBattleInfo.world);
                    UtilFunctions.GetLoadingProgress(0);

                    GameObject Door_Inst = UtilFunctions.GetPageDoor();
                    if (Door_Inst)
                    {
                        Door_Inst.SetActive(true);
                        Door_Inst.GetComponent<PageDoorScript>().MoveToWorldMap();
                        Door_Inst.GetComponent<PageDoorScript>().Initialize(enterBattleInfo.world, enterBattleInfo.Act, enterBattleInfo.Stage, enterBattleInfo.difficult);
                    }
                }
                else
                {
                    GameDataTable GDT = GameDataTable.Instance();
                    // current_zone was just incremented, so + 1 is the next zone's 1-based number:
                    // after zone 1 it becomes 1 and zone 2 is loaded.
                    waveInfos = GDT.GetWaveData(enterBattleInfo.world, enterBattleInfo.Act, enterBattleInfo.Stage, enterBattleInfo.raidInfo.current_zone + 1, enterBattleInfo.difficult);

                    if (waveInfos != null)
                    {
                        waveInfos[0].mobs = GDT.GetMonsterInfos(waveInfos[0].waveNo).ToArray();
                        GDT.LoadPrefabs(waveInfos[0].mobs);
                        Battle battle = UtilFunctions.GetBattleScript();

                        int eliteSlot = 0;
                        for (int mob_idx = 0; mob_idx < waveInfos[0].mobs.Length; ++mob_idx)
                        {
                            SMonsterInfo mob = waveInfos[0].mobs[mob_idx];
                            int hp = mob.statInfo.HPMaximum;
                            if (mob.addAbilities != null && mob.addAbilities.Count > 0)
                            {
                                foreach (KeyValuePair<SMonsterInfo.AdditionalAbility, float> abil in mob.addAbilities)
                                {
                                    if (abil.Key == SMonsterInfo.AdditionalAbility.HpPercent)
                                    {
                                        // Elite HP includes the HpPercent ability. The boss
                                        // instead takes the rage-modified maximum.
                                        hp = Mathf.RoundToInt(hp * abil.Value);
                                        break;
                                    }
                                }
                            }
                            if (mob.monsterType == SMonsterInfo.MonsterType.Boss)
                            {
                                mob = GuildRaidScript.GetModifyBossInfo(mob, RaidRageCount);
                                hp = mob.statInfo.HPMaximum;
                                battle.RaidBoss.HP = hp;
                                battle.start_raid_boss_hp = hp;
                            }
                            else if (mob.monsterType == SMonsterInfo.MonsterType.Elite)
                            {
                                battle.RaidElite[eliteSlot].HP = hp;
                                start_raid_hp[eliteSlot] = hp;
                                eliteSlot++;
                            }
                        }
                        // Clears elite slots past the ones filled: with two elites, slots 3 and 2
                        // become null and slots 0 and 1 stay.
                        int arrIndex = 3;
                        while (arrIndex > eliteSlot - 1)
                        {
                            battle.RaidElite[arrIndex] = null;
                            arrIndex--;
                        }
                    }
                    uiRoot.SendMessage("ShowResult", ResultScript.eRESULT.LOSE, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        else
        {
            uiRoot.SendMessage("ShowResult", ResultScript.eRESULT.WIN, SendMessageOptions.DontRequireReceiver);
        }
        
        yield return new WaitForSeconds(1f);
    }
    #region WorldBoss
    [HideInInspector]
    public List<Vector3> hexagonPosList = null;
    public bool IsHexagonMake = false;
    /// <summary>
    /// Queue of (party, slot) heroes to bring in. SetDeadHero_WorldBossMode fills it, and
    /// UpdateWorldBoss drains it.
    /// </summary>
    protected List<sWorldBossPartySlot> nextPartyHero = null;
    /// <summary>
    /// Brings in the world boss hero from a party slot. It loads missing hero and costume face
    /// prefabs, builds the hero as leader when the slot is that party's leader, places it on the
    /// player marker with a 5 second damage-free revive and plays the revive effect. The callback
    /// gets the object, or null if building failed; no callback is made when the slot has no known
    /// hero.
    /// </summary>
    private IEnumerator SetNextPartyHero(int partyIndex, int slotIndex, System.Action<GameObject, int, int> _pc)
    {
        long heroNum = GetWorldBossParty(partyIndex, slotIndex);
        if (heroNum > 0 && UserDataManager.Instance().charInfo.ContainsKey(heroNum))
        {
            CharacterInformation hero = UserDataManager.Instance().charInfo[heroNum];

            if (enterBattleInfo.LoadedPrefabs.ContainsKey(hero.proto.PREFAB) == false)
            {
                GameObject prefab = null;
                yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(
                                                hero.proto.PREFAB,
                                                (GameObject p) => { prefab = p; }
                                                , true));
                enterBattleInfo.LoadedPrefabs.Add(hero.proto.PREFAB, prefab);
            }
            if (hero.show_style != CostumeState.NONE && enterBattleInfo.LoadedPrefabs.ContainsKey(hero.FACE) == false)
            {
                GameObject prefab = null;
                yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(
                                                hero.FACE,
                                                (GameObject p) => { prefab = p; }
                                                , true));
                enterBattleInfo.LoadedPrefabs.Add(hero.FACE, prefab);
            }

            bool bLeader = enterBattleInfo.WorldBossParties[partyIndex].leader == slotIndex ? true : false;

            GameObject hero_object = EnterStageScript.BuildHero(enterBattleInfo.LoadedPrefabs, hero, bLeader, slotIndex, partyIndex, BATTLE_INFO.world);
            if (hero_object != null)
            {
                AddPlayer(hero_object);
                PlayerController pc = hero_object.GetComponent<PlayerController>();
                if (player_placemap.ContainsKey(pc.characterInfo.PLACE_INDEX + 1))
                {
                    pc.ignoreStartPosition = true;
                    pc.transform.position = player_placemap[pc.characterInfo.PLACE_INDEX + 1].position;
                }
                else
                {
                    Debug.LogWarning("PLACE IS NOT FOUND : " + pc.characterInfo.PLACE_INDEX);
                }
                pc.reviveTime = 5f;
                pc.reviveNoDamage = true;

                if (goReviveFx)
                {
                    Instantiate(goReviveFx, pc.transform.position, goReviveFx.transform.rotation);
                }
                _pc(hero_object, partyIndex, slotIndex);
            }
            else
            {
                _pc(null, partyIndex, slotIndex);
            }
        }
    }
    /// <summary>
    /// When a world boss hero dies, the same slot in the following parties is searched and the
    /// first occupied one is queued. For a death at party 0, slot 2, that is party 1, then 2, then
    /// 3. The dead hero's prefab entry is then removed from LoadedPrefabs.
    /// </summary>
    public void SetDeadHero_WorldBossMode(long id, string prefab_path)
    {
        if (WorldBossPartySlot.ContainsKey(id))
        {
            int i = WorldBossPartySlot[id].group;
            int j = WorldBossPartySlot[id].index;

            while (i < 3)
            {
                long next_id = GetWorldBossParty(++i, j);
                if (next_id > 0)
                {
                    if (nextPartyHero == null)
                        nextPartyHero = new List<sWorldBossPartySlot>();

                    sWorldBossPartySlot next_pc;
                    next_pc.group = i;
                    next_pc.index = j;

                    nextPartyHero.Add(next_pc);
                    break;
                }
            }

            if (enterBattleInfo.LoadedPrefabs.ContainsKey(prefab_path))
            {
                enterBattleInfo.LoadedPrefabs[prefab_path] = null;
                enterBattleInfo.LoadedPrefabs.Remove(prefab_path);
            }

            if (enterBattleInfo.LoadedPrefabs.Count == 0)
            {
                enterBattleInfo.LoadedPrefabs.Clear();
            }
        }
    }
    /// <summary>
    /// World boss coroutine. Setup matches Wave. On each fixed step it advances monster special
    /// timers, destroys heroes whose death delay has passed, brings in queued replacements and
    /// checks for a wipe with the 5 second grace. At 600 seconds the battle ends, survivors are
    /// recorded, and no new waves are fired. There is no zone travel: bNextLevel leads to WIN,
    /// anything else to LOSE.
    /// </summary>
    private IEnumerator UpdateWorldBoss()
    {
        yield return StartCoroutine(LoadMobPrefabs());
        bool bBattleWin = false;
        if (Zone == 1)
            mobCreateID = -1L;
        if (waveInfos == null || waveInfos.Length == 0)
            yield break;

        keyMobLength = 0;
        keyMobCount = 0;
        bKeyMobAllDeath = false;
        foreach (SWaveInfo wave in waveInfos)
        {
            foreach (SMonsterInfo mob in wave.mobs)
            {
                if (mob.bKeyMob) ++keyMobLength;
            }
        }
        int zone_count = GameDataTable.Instance().GetZoneCount(BATTLE_INFO.world, BATTLE_INFO.Act, BATTLE_INFO.Stage, BATTLE_INFO.difficult);

        if (keyMobLength == 0 && Zone == zone_count)
        {
            foreach (SWaveInfo wave in waveInfos)
            {
                foreach (SMonsterInfo mob in wave.mobs)
                {
                    ++keyMobLength;
                }
            }
            bAllKeyMob = true;
        }

        SWaveInfo firstWave = waveInfos[0];
        firedWaveInfo.Add(firstWave);
        yield return StartCoroutine(BuildWave(firstWave, (List<GameObject> monsters) => { }));

        while (bGameStart == false)
            yield return null;
        if (bSetStartRealTime == false)
        {
            startRealTime = Time.realtimeSinceStartup;
            bSetStartRealTime = true;
        }
        else
            startRealTimeGap += Time.realtimeSinceStartup - loadStartTime;

        Dictionary<SWaveInfo, float> firedDelayWave = new Dictionary<SWaveInfo, float>(waveInfos.Length);
        while (true)
        {
            yield return new WaitForFixedUpdate();

            foreach (GameObject enemy in Monsters)
            {
                if (enemy == null)
                    continue;

                PlayerController enemyPC = enemy.GetComponent<PlayerController>();
                if (enemyPC == null)
                    continue;

                enemyPC.CheckSpecialTime(PlayTime);
            }

            bool bPlayersAllDie = true;
            float checkTime = Time.time + 5f;
            while (true)
            {
                // 사망한 캐릭터 제거
                bool bRemoveHero = false;
                // Walks backwards so RemoveAt does not skip entries. Each hero's skills are ended
                // before the object is destroyed.
                for (int i = dieHeroCheckTime.Count - 1; i >= 0; i--)
                {
                    if (dieHeroCheckTime[i].dieCheckTime < Time.time)
                    {
                        if (dieHeroCheckTime[i].Skills != null)
                        {
                            int skillLen = dieHeroCheckTime[i].Skills.Length;

                            for (int b = 0; b < skillLen; b++)
                            {
                                dieHeroCheckTime[i].Skills[b].DeleteHero_EndSkill();
                            }
                        }
                        GameObject dieObj = dieHeroCheckTime[i].gameObject;
                        // DestroyImmediate removes the hero before the asset unload that follows.
                        DestroyImmediate(dieObj);
                        dieHeroCheckTime.RemoveAt(i);
                        bRemoveHero = true;
                    }
                }
                if (bRemoveHero)
                    yield return StartCoroutine(AssetBundleManager.Instance().UnloadUnusedAssets(true));

                foreach (GameObject player in Players)
                {
                    if (player == null)
                        continue;

                    PlayerController PC = player.GetComponent<PlayerController>();
                    if (PC == null)
                        continue;

                    if (PC.IsDead == false)
                    {
                        bPlayersAllDie = false;
                        break;
                    }
                }

                if (nextPartyHero!=null && nextPartyHero.Count>0)
                {
                    //사망 캐릭터 다음파티 영웅소환
                    for (int i = 0; i < nextPartyHero.Count; i++)
                    {
                        // Replacement heroes load in coroutines that are not awaited, so they
                        // arrive over the following frames. The callback updates the HUD slot with
                        // the saved face for (party + 1, slot) and shows that party's leader buff.
                        StartCoroutine(SetNextPartyHero(nextPartyHero[i].group, nextPartyHero[i].index, (GameObject PCObj, int GroupIndex, int PartyIndex) =>
                        {
                            KeyValuePair<int, int> partySlotSet = new KeyValuePair<int, int>(GroupIndex + 1, PartyIndex);
                            if (enterBattleInfo.nextPartyFace != null && enterBattleInfo.nextPartyFace.ContainsKey(partySlotSet))
                            {
                                string heroFace = enterBattleInfo.nextPartyFace[partySlotSet];
                                UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>().ResetPlayer(PartyIndex, PCObj, heroFace);
                            }
                            else
                            {
                                UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>().ResetPlayer(PartyIndex, PCObj, null);
                            }

                            if(enterBattleInfo.partyBuffInfo != null && enterBattleInfo.partyBuffInfo.ContainsKey(GroupIndex))
                            {
                                ShowLeaderSkillParty(PCObj.GetComponent<PlayerController>(), leaderSkillEffect, enterBattleInfo.partyBuffInfo[GroupIndex]);
                            }
                        }));

                        // A pending replacement counts as a living hero, so the wipe check does
                        // not end the battle while heroes are loading.
                        bPlayersAllDie = false;
                    }
                    for (int i = nextPartyHero.Count-1; i > -1; i--)
                    {
                        nextPartyHero.RemoveAt(i);
                    }
                    nextPartyHero.Clear();
                }

                if (bPlayersAllDie && Time.time < checkTime)
                {
                    yield return null;
                    continue;
                }
                break;
            }
            
            if (bPlayersAllDie)
            {
                bBattleWin = false;
                break;
            }

            //10분 체크하기.
            if(PlayTime >= 600f)
            {
                // At the 600 second limit, each surviving non-summoned hero still in remindHero
                // gets a cloned stat snapshot, friend flag and recovery rate recorded, and is
                // removed from the set.
                if (playerInfo_worldbossMode == null)
                    playerInfo_worldbossMode = new List<sPlayerResultInfo>(32);

                foreach (GameObject player in Players)
                {
                    if (player == null) continue;
                    PlayerController pc = player.GetComponent<PlayerController>();
                    if (pc.summon_Hero) continue;

                    if (remindHero.Contains(pc.characterInfo.Id))
                    {
                        remindHero.Remove(pc.characterInfo.Id);

                        sPlayerResultInfo playerInfo;
                        playerInfo = new sPlayerResultInfo();
                        playerInfo.statInfo = CharacterStatInfo.Clone(pc.characterInfo);
                        playerInfo.bFriend = pc.Friend;
                        playerInfo.recovery_rate = pc.RecoveryRate;

                        playerInfo_worldbossMode.Add(playerInfo);
                    }
                }
                bBattleWin = false;
                foreach (GameObject monster in Monsters)
                {
                    if (monster == null) continue;
                    PlayerController PC = monster.GetComponent<PlayerController>();
                    if (PC == null || PC.IsDead) continue;
                    PC.SetBackToEnd();
                }
                break;
            }

            // This loop only drops delayed waves once key mobs are gone; it never fires new waves.
            if ((HasNextWave()) || (firedDelayWave.Count > 0))
            {
                if (bTestInfinite && (currentWaveNo + 1 >= waveInfos.Length))
                {
                    currentWaveNo = 1;
                }

                if (bKeyMobAllDeath == true)
                    firedDelayWave.Clear();
            }
        }
        bGameStart = false;
        endRealTimePlayTime = PlayTime;
        bSetEndRealTime = true;
        if (bBattleWin)
        {
            GameObject[] zones = GameObject.FindGameObjectsWithTag("Ground");
            foreach (GameObject zone in zones)
            {
                if (zone == null)
                    continue;
                zone.SendMessage("OnClearZone", Zone, SendMessageOptions.DontRequireReceiver);
            }
        }

        yield return new WaitForSeconds(2f);

        if (HasNextStage() == false && bBattleWin)
        {
            if (bBattleWin)
            {
                yield return StartCoroutine(WinProcess());
            }
            while (true)
            {
                bool bAllPlayerBackToEndComplete = true;
                foreach (GameObject player in Players)
                {
                    PlayerController PC = player.GetComponent<PlayerController>();
                    if (PC == null || PC.IsDead) continue;
                    if (PC.IsCompleteBackToEnd == false)
                    {
                        bAllPlayerBackToEndComplete = false;
                    }
                }
                if (bAllPlayerBackToEndComplete)
                    break;

                yield return null;
            }
        }
        foreach (GameObject player in Players)
        {
            if (player != null)
            {
                PlayerController PC = player.GetComponent<PlayerController>();
                if (PC != null && PC.IsDead == false)
                    PC.ResetBackToEndTime();
            }
        }
        foreach (GameObject enemy in Monsters)
        {
            if (enemy != null)
            {
                PlayerController ePC = enemy.GetComponent<PlayerController>();
                if (ePC != null && ePC.IsDead == false)
                    ePC.ResetBackToEndTime();
            }
        }
        // UI
        if (bBattleWin && HasNextStage() == false)
        {
            SoundManager.Instance().PlayBGM(WinBGM, WinBGMVolume, false, false);

            List<PlayerController> winPlayers = new List<PlayerController>();
            while (true)
            {
                bool bAllVictoryState = true;
                foreach (GameObject player in Players)
                {
                    PlayerController PC = player.GetComponent<PlayerController>();
                    if (PC.IsPlayingSkill)
                    {
                        bAllVictoryState = false;
                        break;
                    }
                }
                if (bAllVictoryState)
                    break;
                yield return new WaitForFixedUpdate();
            }
            foreach (GameObject player in Players)
            {
                PlayerController PC = player.GetComponent<PlayerController>();
                if (PC && PC.IsDead == false)
                {
                    player.SendMessage("OnVictory", HasNextStage(), SendMessageOptions.DontRequireReceiver);
                    winPlayers.Add(PC);
                }
            }
            if (0 < winPlayers.Count)
            {
                PlayerController PC = UtilFunctions.GetRandValue<PlayerController>(winPlayers);
                PC.SendMessage("OnWinSound", SendMessageOptions.DontRequireReceiver);
                winPlayers.Clear();
            }
        }
        else if (bBattleWin)
        {
            Camera.main.SendMessage("SetWinCamera", SendMessageOptions.DontRequireReceiver);
        }

        if (bBattleWin == false)
        {
            SoundManager.Instance().PlayBGM(LoseBGM, LoseBGMVolume, false, false);
        }

        //자동 전진
        if (bBattleWin && bNextLevel == false)
        {
            GroundSize *= 2.0f;
            bNextLevel = true;
        }

        if (bNextLevel == true)
        {
            loadStartTime = Time.realtimeSinceStartup;
            if (WinPrefab)
                WinPrefab = null;
            yield return new WaitForSeconds(1f);

            GameObject uiRoot = GameObject.FindGameObjectWithTag("UIRoot");
            if (uiRoot)
            {
                uiRoot.SendMessage("ShowResult", ResultScript.eRESULT.WIN, SendMessageOptions.DontRequireReceiver);
            }
            SetLevelEnded();
        }
        else
        {
            GameObject uiRoot = GameObject.FindGameObjectWithTag("UIRoot");
            if (uiRoot)
            {
                uiRoot.SendMessage("ShowResult", ResultScript.eRESULT.LOSE, SendMessageOptions.DontRequireReceiver);
            }
            SetLevelEnded();
        }
        yield return null;
    }
    #endregion
}
