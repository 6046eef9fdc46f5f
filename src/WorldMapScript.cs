/*
 * Runs the lobby scene. When the scene starts it reopens the screen named by the static
 * currentMenu, and after that it opens and closes the lobby's panels (town, world map,
 * inventories, dungeons, guild, shops, events) as buttons call in. Panels are prefabs found by
 * asset name through the prefab load manager each time a property is read. Most Open methods fade
 * out with StartFading, which then runs a named Show method through Invoke once the fade time has
 * passed; that method fades back in, opens the panel through UILoadManager and hides the town
 * menus. Closing runs the same pattern backwards and usually ends in ReturnMap or a submenu, plus
 * a Release of the panel's asset name. Static fields hold the current menu, visit mode, the
 * festival flag and notice bookkeeping so they live past a scene reload, and Initialize has to
 * finish loading data, theme and party before it dispatches to a menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Assets.script.Guild.GuildWar;
using UnityEngine;

public class WorldMapScript : MonoBehaviour
{
    /// <summary>
    /// The screen the lobby is on, or the one it should return to. The value lives in the static
    /// currentMenu, so it can be set before this scene loads (see SetWorldMapForDungeon) and
    /// Initialize reopens that screen. Every OpenHero*Inventory method and OpenItemInventory store
    /// plain Inventory, so the finer inventory values mostly matter when the scene is entered.
    /// </summary>
    public enum ECurrentMenu
    {
        NONE = 0,
        Town = 1,
        Inventory = 2,
        Inventory_HeroFusion = 3,
        Inventory_HeroAwake = 4,
        Inventory_HeroTrans = 5,
        Inventory_HeroLimitBreak = 6,
        Inventory_Item = 7,
        Inventory_Grinder = 8,
        Craft = 9,
        Craft_SoulExtract = 10,
        Quest = 11,
        Guild = 12,
        Friend = 13,
        Shop = 14,
        Dungeon = 15,
        Adventure = 16,
        PropDungeon = 17,
        Arena = 18,
        Guerilla = 19,
        Soul = 20,
        TowerOfExam = 21,
        Culvert = 22,
        GoldenCat = 23,
        HeroAdvent = 24,
        Summon = 25,
        Store = 26,
        CrystalShop = 27,
        CrystalShop_Summon = 28,
        HeroMix = 29,
        WorldGacha = 30,
        GuildRaid = 31,
        CostumeShop = 32,
        GuildWar = 33,
        GuildWarBattle = 34,
        WorldBoss = 35,
        ScenarioReplay = 36,
        EventBingo = 37,
        EventChallenge = 38,
        EventBoard = 39
    }

    /// <summary>
    /// Static, so it lasts across scene loads. Initialize reads it to choose the first screen, and
    /// most Open and Show methods overwrite it. A fresh process starts at Town.
    /// </summary>
    public static WorldMapScript.ECurrentMenu currentMenu = WorldMapScript.ECurrentMenu.Town;

    /// <summary>
    /// Keys under which the prefab load manager holds each panel. The protected properties near the
    /// end look panels up by these strings, Release frees them and ClearObjects clears them. All
    /// three paths must use the same string for a panel.
    /// </summary>
    public static string startEnterAssetName = "StartEnterPanel";
    public static string mailAssetName = "MailPanel";
    public static string inventoryAssetName = "NewInventory";
    public static string optionAssetName = "OptionPanel";
    public static string chatAssetName = "Chatting";
    public static string storeAssetName = "Store";
    public static string propAssetName = "PropDungeon";
    public static string heroAdventAssetName = "HeroAdvent";
    public static string friendsAssetName = "Friends";
    public static string arenaAssetName = "Arena";
    public static string questAssetName = "Quest";
    public static string craftAssetName = "Craft";
    public static string myInfoPopupAssetName = "MyInfoPanel";
    public static string worldDropInfoAssetName = "WorldDropInfo";
    public static string battleInfoAssetName = "EnterGamePanel";
    public static string partyAssetName = "PartySetupPanel";
    public static string worldInfoAssetName = "WorldUI";
    public static string userForumAssetName = "UserForum";
    public static string chapterRewardAssetName = "ChapterMission";
    public static string culverAssetName = "Culvert";
    public static string towerAssetName = "TowerOfExam_r";
    public static string guildObjectAssetName = "Guild";
    public static string guildWarLobbyAssetName = "GuildWarLobby";
    public static string heroMixAssetName = "HeroMix";
    public static string worldGachaAssetName = "WorldGacha";
    public static string guildRaidAssetName = "GuildRaid";
    public static string guildForumAssetName = "GuildForum";
    public static string costumeShopAssetName = "CostumeShop";
    public static string worldBossAssetName = "WorldBoss";
    public static string worldMapAssetName = "World";
    public static string festivalAssetName = "FestivalPanel";
    public static string bingoAssetName = "EventBingoPanel";
    public static string eventEventChallenge = "EventChallengePanel";
    public static string eventEventBoard = "EventLuckyNumberPanel";

    /// <summary>
    /// Visit mode is set by OpenOtherUser and cleared by CloseOtherUserProcess. While it is on,
    /// Initialize skips loading the player's own data, SetMiddleMenu keeps the middle menu hidden,
    /// chat does not connect and OpenMyInfoPopup does nothing.
    /// </summary>
    public static bool bVisitOtherUserMode;
    /// <summary>
    /// Id of the user being visited. GoOtherUser passes it to GetUserInfo, and the friend
    /// information in the next field is filled by that request's callback.
    /// </summary>
    public static long visitOtherUserNID;
    public static FriendInformation visitOtherUserFI;

    [SerializeField] protected MyInfoScript myInfoScript;
    [SerializeField] protected GameObject ShopSubMenu;
    [SerializeField] protected GameObject DungeonSubMenus;
    [SerializeField] protected GameObject middleMenu;
    [SerializeField] protected SummonScript summonScript;
    [SerializeField] protected StartFadeScript fadePanel;
    [SerializeField] protected SummonCardScript summonCardPrefab;
    [SerializeField] protected ElevenSummonScript summonCard10Prefab;
    /// <summary>
    /// Not serialized. The guildWarScript property fills it the first time it is read.
    /// </summary>
    private GuildWarScript guildWarScriptObj;
    [SerializeField] protected GameObject ItemNotify;
    [SerializeField] protected GameObject HeroNotify;
    [SerializeField] protected GameObject FriendNotify;
    [SerializeField] protected GameObject MailNotify;
    [SerializeField] protected GameObject QuestNotify;
    [SerializeField] protected GameObject ShopNotify;
    [SerializeField] protected GameObject GuildNotify;
    [SerializeField] protected GameObject DungeonNotify;
    [SerializeField] protected GameObject NewGuildMessageNotify;
    [SerializeField] protected UILabel NewGuildMessage;
    [SerializeField] protected AudioClip BGM;
    [SerializeField] protected GameObject bottomLeftMenu;
    [SerializeField] protected GameObject TownMap;
    [SerializeField] protected GameObject GuildIcon;
    [SerializeField] protected GameObject GuildLockIcon;
    [SerializeField] protected GameObject mainCam;
    [SerializeField] protected GameObject previewCamForInv;
    [SerializeField] protected GameObject previewModelForInv;
    [SerializeField] protected GameObject CBTSurveyButton;
    [SerializeField] protected GameObject returnMyWorldBtn;
    [SerializeField] protected TutorialGuideMaker[] TutorialGuideMakers;

    /// <summary>
    /// The submenu (shop or dungeon) now on screen. CloseSubMenu compares it with DungeonSubMenus
    /// to decide whether to fade first. The Direct and Go paths set it to null before
    /// UILoadManager.AllClose so no closed submenu stays recorded.
    /// </summary>
    protected GameObject currentSubMenus = null;
    /// <summary>
    /// Carries the difficulty from OpenTowerOfExam to ShowTowerOfExam. Invoke calls a method by
    /// name and passes no arguments, so the value waits here until the fade ends.
    /// </summary>
    protected DUNGEON_DIFFICULTY TowerOfExamDifficulty;
    /// <summary>
    /// True once the town theme and party models have been loaded or a load has started. It gates
    /// the first LoadThemeProcess in ShowTownMapProcess, SwitchWorldToTownMap,
    /// SwitchWorldToQuestProcess and TownSkipToInventoryProcess.
    /// </summary>
    bool InitializeThemeAndParty = false;
    /// <summary>
    /// Static, so the limited goods and pending payment checks at the end of Initialize run only on
    /// the first lobby entry of the process.
    /// </summary>
    static bool bFirstPlay = true;

    public GameObject InvLockIcon;
    public GameObject friendLockIcon;

    public GameObject[] LockIcons;

    public GameObject testUpdateObject;
    public GameObject[] hero_positions;
    public GameObject novisitContainer;

	public UILabel DailyQuestClearStatus;

    /// <summary>
    /// Town backdrop created by LoadThemeProcess. TownSkipToInventoryProcess loads a theme while
    /// this is still null and the theme flag is unset.
    /// </summary>
    protected GameObject loadedTheme;
    /// <summary>
    /// Re-entry guards. A second LoadThemeProcess or LoadPaties started while one is running
    /// returns at once instead of waiting for it. For that reason GoQuestMenuProcess and
    /// GoFestivalMenuProcess poll bLoadingTheme themselves.
    /// </summary>
    protected bool bLoadingTheme;
    protected bool bLoadingPaties;
    /// <summary>
    /// Hero vnum placed in the town for each dungeon party slot, with 0 for an empty or unknown
    /// slot. LoadPaties compares the current party against this array to decide whether to rebuild.
    /// </summary>
    long[] loadedParty;
    /// <summary>
    /// Hero models now standing in the town. Every LoadPaties pass that does not return early
    /// destroys and refills them.
    /// </summary>
    public List<GameObject> prev_heroes = new List<GameObject>();
    public string     goldenCatAssetName       = "GoldenCat";
    /// <summary>
    /// Set when the catalogue transition starts. Once it is true, OnGoCatalogue ignores further
    /// calls on this instance.
    /// </summary>
    bool bEnterCatalogue = false;

    /// <summary>
    /// Static, so the dev-mode tutorial question in Initialize is asked at most once per process.
    /// </summary>
    static bool bShowTutorial = false;

    /// <summary>
    /// Static flag that the festival panel is open or should be. ShowTownMapProcess reopens the
    /// festival while it is set, Update drops completed-quest popups while it is set, and
    /// GoFestivalMenuProcess returns at once when it is already set.
    /// </summary>
    public static bool IsActivedFestivalObj = false;

    /// <summary>
    /// Party handed from SwitchToScenario to EnterScenario across the Invoke delay. EnterScenario
    /// sets it back to null after use.
    /// </summary>
    protected EnterStageScript.CScenarioPartyInfo currentScenarioPartyInfo;

    /// <summary>
    /// World, act, stage and difficulty of the scenario to enter. They are kept here for the same
    /// reason as currentScenarioPartyInfo: the Invoke that starts EnterScenario can pass no
    /// arguments.
    /// </summary>
    protected struct ScenarioInvokeInfo
    {
        public WORLD_TYPE world;
        public int act;
        public int stage;
        public DUNGEON_DIFFICULTY difficult;
    }
    protected ScenarioInvokeInfo scenarioEnterInfo;
    /// <summary>
    /// Set by HideMap. ShowPrevMap uses it to bring back the map hidden under a panel, then clears
    /// it.
    /// </summary>
    bool bSavedMapMode = false;
    /// <summary>
    /// The single-summon card on screen. StartSummmonCard destroys it before creating the next
    /// card, so at most one single card exists.
    /// </summary>
    protected SummonCardScript summonCardInstance = null;

    /// <summary>
    /// The quest-complete popup on screen. While it is set, Update shows no new popup and empties
    /// the completed list. CompleteQuestEnd destroys the popup and clears this field.
    /// </summary>
    protected GameObject currentQuestComplete = null;

    /// <summary>
    /// Quest id the festival panel should focus on next. OpenFestival passes it to the panel and
    /// resets it to -1.
    /// </summary>
    public int FestivalQuestId = -1;


    /// <summary>
    /// Removes a ScenarioPlayer object that is still present from before this scene, before
    /// anything else in the lobby starts.
    /// </summary>
    private void Awake()
    {
        GameObject go = GameObject.Find("ScenarioPlayer");
        if (go != null)
        {
            // Destroy takes effect only at the end of the frame, so the object is deactivated
            // first to stop it at once.
            go.SetActive(false);
            MonoBehaviour.Destroy(go);
        }
    }

    public void OnCBTSurvey()
    {
        // Opens the survey page in an in-game web view with a localized title.
        UtilFunctions.OpenWebView("http://survey.example/cbt", Localization.Get("Text_WebView_CBTSurvey"));
    }

    void Start()
    {
        // The survey button is shown at level 5 or more, and also when user info is not loaded.
        // Example: at level 3 the test 5 <= 3 is false and the button hides. With no userinfo the
        // level defaults to 5, and the flag is then also forced to true.
        if (CBTSurveyButton)
        {
            bool bMore5 = 5 <= (UserDataManager.Instance().userinfo != null ? UserDataManager.Instance().userinfo.level : 5);
            if (UserDataManager.Instance().userinfo == null)
                bMore5 = true;

            CBTSurveyButton.SetActive(bMore5);
        }

        var Player = SoundManager.Instance();
        Player.PlayBGM(BGM, 1.0f, true, true);

        // Lights the hero badge when the user data reports rewarded heroes.
        if (0 < UserDataManager.Instance().nRewardedHeroes && HeroNotify)
        {
            HeroNotify.SetActive(true);
        }

        // Covers the screen black so the scene builds out of sight. The first fade-in, from
        // SetFadePanel or ShowWorldMap, reveals it.
        fadePanel.GetComponent<UITexture>().color = Color.black;

        // Clears the asset manager's pending cache-out flag before startup loading begins.
        AssetBundleManager.Instance().PENDING_CACHEOUT_FOR_LEVEL = false;
        StartCoroutine(Initialize());
    }

    /// <summary>
    /// Maps a dungeon world type to the menu Initialize should reopen. Example: WORLD_TYPE.CULVERT
    /// sets Culvert, and Initialize then calls OpenCulvert. All three guild raid and practice
    /// worlds map to GuildRaid. Any other world type leaves currentMenu as it was.
    /// </summary>
    public static void SetWorldMapForDungeon(WORLD_TYPE world)
    {
        switch (world)
        {
            case WORLD_TYPE.DUNGEON: currentMenu = ECurrentMenu.Adventure; break;
            case WORLD_TYPE.PROP: currentMenu = ECurrentMenu.PropDungeon; break;
            case WORLD_TYPE.GUERILLA: currentMenu = ECurrentMenu.Guerilla; break;
            case WORLD_TYPE.ADVENT: currentMenu = ECurrentMenu.HeroAdvent; break;
            case WORLD_TYPE.ARENA_OFFENSE: currentMenu = ECurrentMenu.Arena; break;
            case WORLD_TYPE.GOLDENCAT: currentMenu = ECurrentMenu.GoldenCat; break;
            case WORLD_TYPE.SOUL: currentMenu = ECurrentMenu.Soul; break;
            case WORLD_TYPE.EXAM: currentMenu = ECurrentMenu.TowerOfExam; break;
            case WORLD_TYPE.CULVERT: currentMenu = ECurrentMenu.Culvert; break;
            case WORLD_TYPE.GUILDRAID:
            case WORLD_TYPE.GUILDPRACTICE:
            case WORLD_TYPE.GUILDPRACTICE_CONTINUE: currentMenu = ECurrentMenu.GuildRaid; break;
            case WORLD_TYPE.GUILDARENA: currentMenu = ECurrentMenu.GuildWarBattle; break;
            case WORLD_TYPE.WORLDBOSS: currentMenu = ECurrentMenu.WorldBoss; break;
            default: break;
        }
    }

    /// <summary>
    /// Startup sequence. It runs in order: icon preload; clean-up of battle leftovers; visit-mode
    /// UI; the player's data and dungeon info; UI registration; theme and party for town-side
    /// menus; tutorial locks and badges; and the town behind certain screens. Then it opens the
    /// menu named by currentMenu, connects chat and, on the first entry of the process, runs the
    /// purchase checks. Each yield waits for the step before it, so later steps can rely on loaded
    /// data.
    /// </summary>
    private IEnumerator Initialize()
    {
        // Icons must be ready before any panel is built, so the first entry waits for the preload
        // to finish.
        if (AssetBundleManager.Instance().PRELOADICON_COMPLETED == false)
            yield return StartCoroutine(AssetBundleManager.Instance().PreLoadIconAssets());

        //전투자료정보 삭제
        GameObject battleInfo = GameObject.Find("enterBattleInfo");
        if (battleInfo != null)
        {
            // The battle-entry object is destroyed immediately rather than at frame end, so the
            // unused-asset sweep that follows no longer sees it referenced.
            GameObject.DestroyImmediate(battleInfo);
            yield return StartCoroutine(AssetBundleManager.Instance().UnloadUnusedAssets(true));
        }
		
		// Visit mode hides the player's own lobby content and shows the button to return home.
		// Outside visit mode that content is shown again.
		if (bVisitOtherUserMode)
		{
			if (novisitContainer != null)
				novisitContainer.SetActive(false);
			if (returnMyWorldBtn != null)
				returnMyWorldBtn.SetActive(true);
		}
		else
		{
			if (novisitContainer != null)
				novisitContainer.SetActive(true);
		}

        // Reset so that the theme and party are loaded afresh in this scene, either below or on
        // the first trip to town.
        InitializeThemeAndParty = false;
        // Skipped in visit mode, so the visited player's characters, items and party that
        // GoOtherUser placed in UserDataManager stay in use.
        if (!bVisitOtherUserMode)
        {
            yield return StartCoroutine(InitializeUserData());
            yield return StartCoroutine(InitializeDungeons());
        }

        // Hands the lobby's own UI objects to UILoadManager. The Open and Close calls throughout
        // this class go through that manager.
        GameObject[] UIObjects = new GameObject[]{bottomLeftMenu, middleMenu, myInfoScript.gameObject};
        UILoadManager.Instance().OnWorldMapScene(UIObjects);


        // A battle-info holder found through UtilFunctions is also removed before the lobby shows.
        var battleInfoScript = UtilFunctions.GetBattleInfo();
        if (battleInfoScript != null)
        {
            GameObject.Destroy(battleInfoScript.gameObject);
        }


        // Adventure goes straight to the world map. Town-side screens need the 3D town behind
        // them, so the theme and party models are loaded first, and then ClearObjects and
        // ClearUtilAssets clear the cached panels.
        if (currentMenu == ECurrentMenu.Adventure)
            ShowWorldMap();
        else if (currentMenu == ECurrentMenu.Town ||
                 currentMenu == ECurrentMenu.Guild ||
                currentMenu == ECurrentMenu.GuildRaid ||
                currentMenu == ECurrentMenu.GuildWar ||
                currentMenu == ECurrentMenu.GuildWarBattle ||
                currentMenu == ECurrentMenu.WorldBoss ||
                currentMenu == ECurrentMenu.Friend)
        {
            InitializeThemeAndParty = true;
            yield return StartCoroutine(LoadThemeProcess());
            yield return StartCoroutine(LoadPaties(false));
            ClearObjects();
            UtilFunctions.ClearUtilAssets();
        }

        // When a defeat result sent the player to an inventory screen, the flag is used up here
        // and the town theme is loaded, because those menus skip the theme load above.
        if (WorldInventoryScript.IsDefeatResultGo)
        {
            if (currentMenu == ECurrentMenu.Inventory ||
                currentMenu == ECurrentMenu.Inventory_HeroFusion ||
                currentMenu == ECurrentMenu.Inventory_HeroAwake ||
                currentMenu == ECurrentMenu.Inventory_HeroTrans ||
                currentMenu == ECurrentMenu.Inventory_Item ||
                currentMenu == ECurrentMenu.Inventory_Grinder)
            {
                WorldInventoryScript.IsDefeatResultGo = false;
                yield return StartCoroutine(LoadThemeProcess());
            }
        }

        // Dev builds only, once per process, and not in visit mode or during a running tutorial: a
        // yes/no prompt sets TutorialScript.bNoTutorial from the answer.
        if(AssetBundleManager.Instance().devMode && !bVisitOtherUserMode && !bShowTutorial && !TutorialScript.IsPlayingTutorial)
        {
            yield return MessageBox.ShowYesNo("우듀라익섬띵튜토리얼?",delegate(bool r){
                TutorialScript.bNoTutorial = r;
            });
            bShowTutorial = true;
        }

        // Lock badges, tutorial guide markers and the daily quest counter are refreshed before any
        // screen opens, so the first screen already shows the right state.
        LockIconInit();
        TutorialGuildMakerInit();

		UpdateDailyQuestClearStatus();

        // These screens open over the town, so the town is built first. ShowTownMapProcess sets
        // currentMenu to Town, so the saved value is put back for the dispatch below. Example:
        // coming back from a world boss fight builds the town, restores WorldBoss, then calls
        // OpenWorldBoss.
        switch(currentMenu)
        {
            case ECurrentMenu.GuildRaid:
            case ECurrentMenu.WorldBoss:
            case ECurrentMenu.ScenarioReplay:
            case ECurrentMenu.Guerilla:
            case ECurrentMenu.HeroAdvent:
            var HistoryMenu = currentMenu;
            yield return StartCoroutine(ShowTownMapProcess());
            currentMenu = HistoryMenu;
            break;
            default: break;
        }
        

        // Opens the screen currentMenu names. Guild sub-screens open the guild first and then
        // their own panel on top of it. TowerOfExam reopens at the difficulty stored under the
        // TowerLastDifficult pref, which defaults to value 0. Menus not listed, such as Adventure
        // (already shown above), open nothing here.
        switch (currentMenu)
        {
            case ECurrentMenu.Town:
                // On the first data table load, the download file list is checked before the town
                // is shown.
                if (GameDataTable.isFirstLoadDownDataTable)
                {
                    yield return StartCoroutine(GameDataTable.Instance().CheckDownloadFileList());
                }
                ShowTownMap();
                break;
            case ECurrentMenu.Inventory:
                ShowHeroInventory(true);
                break;
            case ECurrentMenu.Inventory_HeroFusion:
                OpenHeroFusionInventory();
                break;
            case ECurrentMenu.Inventory_HeroAwake:
                OpenHeroAwakeInventory();
                break;
            case ECurrentMenu.Inventory_HeroTrans:
                OpenHeroTransInventory();
                break;
            case ECurrentMenu.Inventory_HeroLimitBreak:
                OpenHeroLimitBreakInventory();
                break;
            case ECurrentMenu.Inventory_Item:
                OpenItemInventory();
                break;
            case ECurrentMenu.Inventory_Grinder:
                OpenItemGrinderInventory();
                break;
            case ECurrentMenu.Craft:
                OpenCraft(CraftScript.BackTo.Lobby);
                break;
            case ECurrentMenu.Craft_SoulExtract:
                OpenSoulExtract();
                break;
            case ECurrentMenu.Quest:
                OpenQuest();
                break;
            case ECurrentMenu.Friend:
                OpenFriends();
                break;
            case ECurrentMenu.PropDungeon:
                OpenPropDungeon();
                break;
            case ECurrentMenu.Arena:
                OpenArena();
                break;
            case ECurrentMenu.Guerilla:
                OpenGuerillaDungeon();
                break;
            case ECurrentMenu.HeroAdvent:
                OpenHeroAdventDungeon();
                break;
            case ECurrentMenu.GoldenCat:
                OpenGoldenCat();
                break;
            case ECurrentMenu.Soul:
                OpenSoulDungeon();
                break;
            case ECurrentMenu.TowerOfExam:
                OpenTowerOfExam((DUNGEON_DIFFICULTY)PlayerPrefsScript.GetInt("TowerLastDifficult", 0));
                break;
            case ECurrentMenu.Culvert:
                OpenCulvert();
                break;
            case ECurrentMenu.Summon:
                OpenSummonHero();
                break;
            case ECurrentMenu.Store:
                OpenStore();
                break;
            case ECurrentMenu.CrystalShop:
                OpenCrystalShop(CrystalShopScript.OpendCondition.Worldmap_ShopFrom, CrystalShopScript.OpenPageType.SUMMON);
                break;
            // Both CrystalShop_Summon and Summon lead to OpenSummonHero.
            case ECurrentMenu.CrystalShop_Summon:
                OpenSummonHero();
                break;
            case ECurrentMenu.GuildRaid:
                OpenGuild();
                OpenGuildRaid();
                break;
            case ECurrentMenu.CostumeShop:
                OpenCostumeShop();
                break;
            case ECurrentMenu.GuildWar:
                OpenGuild();
                OpenGuildWar();
                break;
            case ECurrentMenu.GuildWarBattle:
                OpenGuild();
                OpenGuildWar(true);
                break;
            case ECurrentMenu.WorldBoss:
                OpenWorldBoss();
                break;
            case ECurrentMenu.ScenarioReplay:
                OpenScenarioReplay();
                break;
            case ECurrentMenu.EventBingo:
                OpenBingo();
                break;
            case ECurrentMenu.EventChallenge:
                OpenEventChallenge();
                break;
            case ECurrentMenu.EventBoard:
                OpenEventBoard();
                break;
            case ECurrentMenu.Guild:
                OpenGuild();
                break;
            default:
                break;
        }

        if(!bVisitOtherUserMode) // do not connect when user is visiting other user
        {
            ChatManager.Instance().TryConnect();
        }

        // Waits one frame before the first-entry checks.
        yield return null;

        // Runs once per process, and only when the user data manager is the networked kind. It
        // refreshes limited goods and checks payments still pending; the callback ignores the
        // result.
        if(bFirstPlay)
        {
            bFirstPlay = false;
            var userDataMrgNetwork = UserDataManager.Instance() as UserDataManagerNetwork;
            if( userDataMrgNetwork != null)
            {
                yield return StartCoroutine(userDataMrgNetwork.GetLimitedGoodsInfo());
                yield return StartCoroutine(userDataMrgNetwork.CheckPendingPayment(true, (success) => { }));
            }
        }
    }


    /// <summary>
    /// Matches the lock badges to the tutorial's lock state. The friend badge and each entry of
    /// LockIcons follow the ETC lock, and the inventory badge follows HERO_INV. Everything is
    /// hidden first, so a feature unlocked since the last call loses its badge.
    /// </summary>
    protected void LockIconInit()
    {
        InvLockIcon.SetActive(false);
        friendLockIcon.SetActive(false);

        string l_str = "";
        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_str)){
            friendLockIcon.SetActive(true);
        }

        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.HERO_INV, out l_str)){
            InvLockIcon.SetActive(true);
        }

        for(int i=0; i<LockIcons.Length; i++){
            if(LockIcons[i] != null) LockIcons[i].SetActive(false);
        }

        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_str)){
            for(int i=0; i<LockIcons.Length; i++){
                if(LockIcons[i] != null)
                    LockIcons[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Runs Initialize again on each assigned tutorial guide marker and skips empty array slots.
    /// </summary>
    protected void TutorialGuildMakerInit()
    {
        foreach (TutorialGuideMaker guideMaker in TutorialGuideMakers)
        {
            if (null == guideMaker) continue;
            guideMaker.Initialize();
        }
    }


    /// <summary>
    /// Switches rendering between the main camera and the inventory preview camera, so exactly one
    /// of the two is active afterwards.
    /// </summary>
    public void SetInvPreviewMode(bool bTurnOn)
    {
        mainCam.SetActive(bTurnOn == false);
        previewCamForInv.SetActive(bTurnOn);
    }


    /// <summary>
    /// Loads the town backdrop that matches the dungeon stage last chosen. ShowWorldMap(act, stage,
    /// difficulty) writes the LastAct, LastStage and LastDifficult prefs that are read here.
    /// </summary>
    protected IEnumerator LoadThemeProcess()
    {
        if (bLoadingTheme)
        {
            yield break;
        }
        bLoadingTheme = true;
        GameObject loading = UtilFunctions.GetLoadingProgress();
        // With no saved prefs the lookup uses act 1, stage 1 and difficulty value 0.
        int lastAct = PlayerPrefsScript.GetInt("LastAct", 1);
        int lastStage = PlayerPrefsScript.GetInt("LastStage", 1);
        DUNGEON_DIFFICULTY lastDifficulty = (DUNGEON_DIFFICULTY)PlayerPrefsScript.GetInt("LastDifficult", 0);
        // The act is clamped to at least 1, so a saved 0 still finds a scene.
        string theme_name = GameDataTable.Instance().GetSceneName(WORLD_TYPE.DUNGEON, Mathf.Max(1, lastAct), lastStage, lastDifficulty);
        // When the table has no scene for the saved stage, this fixed stage is used instead.
        if (string.IsNullOrEmpty(theme_name))
            theme_name = "001_GoblinForest/Stage_01_01";
        // Only the part before the first '/' names the theme prefab, so the fallback above loads
        // 001_GoblinForest.
        yield return StartCoroutine(AssetBundleManager.Instance().LoadThemePrefab(theme_name.Split('/')[0], (result) =>
        {
            loadedTheme = GameObject.Instantiate(result) as GameObject;
        }));
        // Removes the loading indicator taken above, once the prefab has been created.
        loading.SendMessage("SetDestroy");
        bLoadingTheme = false;
        yield return null;
    }

    /// <summary>
    /// Places 3D models of the dungeon party's heroes in the town. Unless forced, it first compares
    /// each slot's hero vnum with loadedParty and returns without work when all four match.
    /// Costumed heroes use their FACE prefab, but that check compares vnums only, which is why
    /// InvokeCloseInventory passes true after a costume change.
    /// </summary>
    public IEnumerator LoadPaties(bool bForceLoad = false)
    {
        if (bLoadingPaties)
        {
            yield break;
        }
        bLoadingPaties = true;
        // Uses party 0 of the dungeon party type. Slot values are character uids looked up in
        // charInfo, with 0 for an empty slot.
        Party party = UserDataManager.Instance().GetParty(PARTY_TYPE.DUNGEON, 0);
        long[] slots = new long[] { party.slot0, party.slot1, party.slot2, party.slot3 };
        if ((bForceLoad == false) && (loadedParty != null) && (slots.Length == loadedParty.Length))
        {
            bool bEqual = true;
            for (int i = 0; i < slots.Length; ++i)
            {
                // A uid missing from charInfo counts as vnum 0, the same way loadedParty records
                // empty slots.
                long id = 0;
                if (UserDataManager.Instance().charInfo.ContainsKey(slots[i]) == true)
                {
                    var info = UserDataManager.Instance().charInfo[slots[i]];
                    id = info.vnum;
                }
                if (id != loadedParty[i])
                {
                    bEqual = false;
                    break;
                }
            }

            if (bEqual == true)
            {
                bLoadingPaties = false;
                yield break;
            }
        }

        // The old models are destroyed before new prefabs are requested, so the town shows no
        // heroes while loading.
        GameObject loading = UtilFunctions.GetLoadingProgress();
        foreach (var v in prev_heroes)
        {
            GameObject.Destroy(v);
        }
        prev_heroes.Clear();

        // A hero whose show_style is not NONE loads its FACE prefab; other heroes load their stat
        // prefab path. Empty or unknown slots add nothing, so the list holds between 0 and 4
        // paths.
        List<string> prefabPaths = new List<string>();
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i] != 0 && UserDataManager.Instance().charInfo.ContainsKey(slots[i]))
            {
                CharacterInformation info = UserDataManager.Instance().charInfo[slots[i]];
                if (info.show_style != CostumeState.NONE)
                    prefabPaths.Add(info.FACE);
                else
                    prefabPaths.Add(info.STAT.prefab_path);
            }
        }
        // With no heroes no load is requested and no models are placed, but the old models are
        // already gone.
        GameObject[] prefabs = prefabPaths.Count > 0 ? new GameObject[prefabPaths.Count] : null;
        if (prefabs != null)
            yield return StartCoroutine(AssetBundleManager.Instance().LoadHeros(prefabPaths.ToArray(), (inPrefabs) => { prefabs = inPrefabs; }, false));

        if (prefabs != null)
        {
            // Orders the loaded prefabs by capsule collider radius, smallest first. Null entries
            // go to the front, and pairs where either has no collider are ordered by hash code.
            Array.Sort<GameObject>(prefabs, delegate(GameObject x, GameObject y)
            {
                if (x == null) return -1;
                if (y == null) return 1;

                var xCollider = x.GetComponent<CapsuleCollider>();
                var yCollider = y.GetComponent<CapsuleCollider>();
                if (xCollider && yCollider)
                {
                    return xCollider.radius.CompareTo(yCollider.radius);
                }

                return x.GetHashCode().CompareTo(y.GetHashCode());
            });

            // Placement starts at hero_positions[1] and wraps around. Example with 4 positions and
            // 3 heroes: indices (1+0)%4=1, then 2, then 3. A fourth hero would land on (1+3)%4=0.
            int prefabIdx = 0;
            int offset = 1;
            for (int i = 0; i < prefabs.Length; ++i)
            {
                GameObject prefab = prefabs[prefabIdx];
                if (prefab == null)
                    continue;

                int arrIndex = (offset + prefabIdx) % hero_positions.Length;
                GameObject heroPosition = hero_positions[arrIndex];
                GameObject newHero = GameObject.Instantiate(prefab) as GameObject;
                newHero.AddComponent<ModelTouchAnimSlot>();
                newHero.AddComponent<SetupEnvironmentMaterial>();
                newHero.transform.position = heroPosition.transform.position;
                // The model combines its own prefab rotation and scale with those of the marker it
                // stands on.
                newHero.transform.rotation = prefab.transform.rotation * heroPosition.transform.rotation;
                newHero.transform.localScale = Vector3.Scale(heroPosition.transform.localScale, prefab.transform.localScale);
                newHero.AddComponent<SetupEnvironmentMaterial>();

                prev_heroes.Add(newHero);
                prefabIdx++;
            }
        }
        yield return null;

        // Models are parented under the markers' shared parent. The map methods show and hide that
        // parent through hero_positions[0].
        foreach (var v in prev_heroes)
        {
            v.transform.parent = hero_positions[0].transform.parent;
        }
        loading.SendMessage("SetDestroy");
        bLoadingPaties = false;
        // Records what was placed, in slot order, for the next comparison. An empty or unknown
        // slot is stored as 0.
        loadedParty = new long[slots.Length];
        for (int i = 0; i < slots.Length; i++)
        {
            long id = 0;
            if (slots[i] != 0 && UserDataManager.Instance().charInfo.ContainsKey(slots[i]))
            {
                CharacterInformation info = UserDataManager.Instance().charInfo[slots[i]];
                id = info.vnum;
            }
            loadedParty[i] = id;
        }

        yield return null;
    }

	/// <summary>
	/// Public entry point that reloads the player's data outside startup, as a coroutine on this
	/// component.
	/// </summary>
	public void StartInitializeUserData()
	{
		StartCoroutine(InitializeUserData());
	}

    /// <summary>
    /// Loads the player's data in a fixed order: base init, info update, guerilla and advent open
    /// times, hot-time events, then lobby news. UpdateNotifies runs last, after every request has
    /// finished, so the badges reflect the fresh state.
    /// </summary>
    private IEnumerator InitializeUserData()
    {
        yield return StartCoroutine(UserDataManager.Instance().Initialize());
        yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());

        yield return StartCoroutine(UserDataManager.Instance().GetDungeonOpenInfo(WORLD_TYPE.GUERILLA));
        yield return StartCoroutine(UserDataManager.Instance().GetDungeonOpenInfo(WORLD_TYPE.ADVENT));
        yield return StartCoroutine(UserDataManager.Instance().GetHotTimeEvents(delegate(bool r) { }));

		yield return StartCoroutine(UserDataManager.Instance().GetLobbyNewInfo());

        UpdateNotifies();
    }

    /// <summary>
    /// Sets each lobby badge from UserDataManager flags and skips any badge not assigned in the
    /// scene. The hero badge covers new heroes or new items. The shop badge covers a store refresh
    /// or an obtained scroll. The dungeon badge covers the soul dungeon, an arena reward, or news
    /// from the tower or culvert.
    /// </summary>
    public void UpdateNotifies()
    {
        if (FriendNotify)
            FriendNotify.SetActive(UserDataManager.Instance().hasNewFriendEvent);
        if (MailNotify)
            MailNotify.SetActive(UserDataManager.Instance().hasNewMailEvent);
        if (HeroNotify)
            HeroNotify.SetActive(UserDataManager.Instance().HasNewHeroEvent || UserDataManager.Instance().HasNewItemEvent);
        if (QuestNotify)
            QuestNotify.SetActive(UserDataManager.Instance().IS_NEWQUEST(QUEST_CATEGORY.NONE));
        if (ShopNotify)
            ShopNotify.SetActive(UserDataManager.Instance().IS_STOREREFRESH || UserDataManager.Instance().userSummonResourceInformation.bScrollGet);
        UpdateGuildNofity();
        if (DungeonNotify)
        {
            UserDataManager userDataManager = UserDataManager.Instance();
            DungeonNotify.SetActive(userDataManager.CAN_PLAY_SOULDUNGEON || userDataManager.HAS_ARENA_REWARD || userDataManager.IS_TOWER_NEW || userDataManager.IS_CULVERT_NEW);
        }
        if (NewGuildMessageNotify && NewGuildMessage)
        {
            if (UserDataManager.Instance().HAS_GUILD_NEW_MESSAGE)
            {
                NewGuildMessageNotify.SetActive(true);
                string message = UserDataManager.Instance().userinfo.lastUpdatedGuildInfo.guildBoardRecentMessage;
                // Removes UTF-16 surrogate code units, which drops characters outside the Basic
                // Multilingual Plane such as most emoji, before the text is split and cut.
                string eventEraseMessage = Regex.Replace(message, @"\p{Cs}", "");
                // A "nickname:body" message is shown as the nickname over a short body. Example:
                // "Nick: hello everyone" splits into two parts, and the body "hello everyone" has
                // 14 characters, more than 8, so it becomes "hello e...". Text with no colon, or
                // with several, is shown whole.
                string[] nicknameMessages = eventEraseMessage.Split(':');
                if (nicknameMessages.Length == 2)
                {
                    string nickname = nicknameMessages[0];
                    string messageBody = nicknameMessages[1].Trim();
                    int messageBodyLength = messageBody.Length;
                    if (messageBodyLength > 8)
                    {
                        messageBody = string.Format("{0}...", messageBody.Substring(0, 7));
                    }
                    eventEraseMessage = string.Format("{0} -\n{1}", nickname, messageBody);
                }
                // Shows how long ago the board was last updated. An empty span string is replaced
                // by the localized text for now.
                string time = UtilFunctions.MakeTimeSpanString(UserDataManager.Instance().userinfo.lastUpdatedGuildInfo.guildBoardLastUpdate);
                if (string.IsNullOrEmpty(time))
                {
                    time = Localization.Get("Text_Now");
                }
                NewGuildMessage.text = string.Format("{0} ({1})", eventEraseMessage, time);
            }
            else
            {
                NewGuildMessageNotify.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Guild badge: hidden without a guild (guildId 0). Otherwise it is lit when any of these is
    /// pending: attendance, a new raid, a new war, a reward or warehouse stock.
    /// </summary>
    public void UpdateGuildNofity()
    {
        if (GuildNotify)
        {
            if (UserDataManager.Instance().userinfo.guildId == 0)
            {
                GuildNotify.SetActive(false);
            }
            else
            {
                UserDataManager userDataManager = UserDataManager.Instance();
                bool bGuildAttendance = userDataManager.CAN_GUILD_ATTENDANCE;
                bool bNewGuildRaid = userDataManager.IS_NEW_GUILDRAID;
                bool bNewGuildWar = userDataManager.IS_NEW_GUILDWAR;
                bool bGuildReward = userDataManager.HAS_GUILD_REWARD;
                bool bWarehouse = userDataManager.IS_GUILD_WAREHOUSE_STOCK_ITEM;
                GuildNotify.SetActive(bGuildAttendance || bNewGuildRaid || bNewGuildWar || bGuildReward || bWarehouse);
            }
        }
    }

    /// <summary>
    /// Loads the dungeon world info first. It then loads world boss info at level 10 or above when
    /// the boss is not under inspection, and guild raid info when the player has a guild and raids
    /// are not under inspection. The callbacks are empty, so nothing here uses the results
    /// directly.
    /// </summary>
    private IEnumerator InitializeDungeons()
    {
        yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(WORLD_TYPE.DUNGEON));
        if (UserDataManager.Instance().IS_WORLD_BOSS_INSPECTION == false && UserDataManager.Instance().userinfo.level >= 10)
        {
            yield return StartCoroutine(UserDataManager.Instance().GetWorldBossInfo((bool bOk, WorldBossInfo info) => { }));
        }
        if (UserDataManager.Instance().IS_GUILD_RAID_INSPECTION == false && UserDataManager.Instance().userinfo.guildId != 0L)
        {
            yield return StartCoroutine(UserDataManager.Instance().GetGuildRaidInfo(UserDataManager.Instance().userinfo.guildId, (gr) => { }, false));
        }
    }

    public void OpenOptionMenu()
    {
        // The option panel is found by asset name each time and its own script opens the menu.
        optionPanel.GetComponent<OptionScript>().OpenOptionMenu();
    }

    public void OpenMailMenu()
    {
        mailScript.OpenMailMenu();
    }

    /// <summary>
    /// Closing mail only refreshes the mail badge from the current new-mail flag.
    /// </summary>
    public void CloseMailMenu()
    {
        if (MailNotify)
        {
            MailNotify.SetActive(UserDataManager.Instance().hasNewMailEvent);
        }
    }

    /// <summary>
    /// StartUp runs before every Open. chatBtn may be null.
    /// </summary>
    public void OpenChatMenu(GameObject chatBtn = null)
    {
        ChatScript chatScript = chatPanel.GetComponent<ChatScript>();
        chatScript.StartUp();
        chatScript.Open(chatBtn);
    }

    /// <summary>
    /// Map toggle handler. If a map was hidden under a panel, ShowPrevMap restores it, and in town
    /// the toggle is switched back off. Otherwise, switching the toggle on while in town opens the
    /// world map. Switching it off does nothing here.
    /// </summary>
    public void OnMap(UIToggle toggle)
    {
        if (toggle.value && ShowPrevMap())
        {
            if (currentMenu == ECurrentMenu.Town)
                toggle.value = false;
        }
        else if (toggle.value && currentMenu == ECurrentMenu.Town)
        {
            ShowWorldMap();
        }
    }

    /// <summary>
    /// While HERO_INV is locked and a button made the call, the lock text is shown as a tooltip at
    /// that button instead. Calls with no button open the inventory even when it is locked.
    /// </summary>
    public void OnOpenHeroInventory(GameObject Button = null)
    {
        string l_str;

        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.HERO_INV, out l_str)
            && Button != null)
        {
            UtilFunctions.CreateTooltipBox(Button.transform.position,l_str, false, false, 0,1.0f, 5.0f);
            return;
        }
        else
        {
            currentMenu = ECurrentMenu.Inventory;
            ShowHeroInventory(true);
        }
    }

    /// <summary>
    /// true starts the animated open of the hero tab. false closes the inventory panel through
    /// UILoadManager right away.
    /// </summary>
    public void ShowHeroInventory(bool bShow)
    {
        if (bShow)
        {
            StartCoroutine(StartOpenInventory(INVENTORY_TYPE.HERO));
        }
        else
        {
            UILoadManager.Instance().Close(inventoryScript.gameObject);
        }
    }

    /// <summary>
    /// Each inventory entry point sets currentMenu to Inventory and runs StartOpenInventory with
    /// its own tab.
    /// </summary>
    public void OpenHeroFusionInventory()
    {
        currentMenu = ECurrentMenu.Inventory;
        StartCoroutine(StartOpenInventory(INVENTORY_TYPE.HERO_FUSION));
    }

    /// <summary>
    /// A nonzero uid preselects that hero on the awake tab.
    /// </summary>
    public void OpenHeroAwakeInventory(long awakeHeroTargetUID = 0)
    {
        currentMenu = ECurrentMenu.Inventory;
        StartCoroutine(StartOpenInventory(INVENTORY_TYPE.HERO_AWAKE, awakeHeroTargetUID));
    }

    public void OpenHeroLimitBreakInventory()
    {
        currentMenu = ECurrentMenu.Inventory;
        StartCoroutine(StartOpenInventory(INVENTORY_TYPE.HERO_LIMIT_BREAK));
    }

    public void OpenHeroTransInventory()
    {
        currentMenu = ECurrentMenu.Inventory;
        StartCoroutine(StartOpenInventory(INVENTORY_TYPE.HERO_TRANS));
    }

    /// <summary>
    /// Toggle handler: switching it on opens the item tab with a fade, and switching it off closes
    /// the inventory without one.
    /// </summary>
    public void OnOpenItemInventory(UIToggle toggle)
    {
        if (toggle.value == true)
            StartCoroutine(StartOpenInventory(INVENTORY_TYPE.ITEM));
        else
            inventoryScript.CloseInventory();
    }

    public void OpenItemInventory()
    {
        currentMenu = ECurrentMenu.Inventory;
        StartCoroutine(StartOpenInventory(INVENTORY_TYPE.ITEM));
    }

    public void OpenRuneInventory()
    {
        currentMenu = ECurrentMenu.Inventory;
        StartCoroutine(StartOpenInventory(INVENTORY_TYPE.RUNE));
    }

    public void OpenItemGrinderInventory()
    {
        currentMenu = ECurrentMenu.Inventory;
        StartCoroutine(StartOpenInventory(INVENTORY_TYPE.ITEM_GRINDER));
    }

    /// <summary>
    /// Starts a fade and returns how long it takes, for use as an Invoke or wait delay. reverse
    /// true fades to black and false fades back in. When the fader has already finished that
    /// direction it returns 0 without playing, so chained callers go on at once. Example: a second
    /// fade-out right after the first returns 0.
    /// </summary>
    protected float SetFadePanel(bool enable, bool reverse, float speed = 10.0f)
    {
        StartFadeScript fader = fadePanel.GetComponent<StartFadeScript>();
        if (fader != null)
        {
            if (reverse == true && fader.CompleteFadeOut() == true)
                return 0.0f;
            else if (reverse == false && fader.CompleteFadeIn() == true)
                return 0.0f;

            fader.enabled = enable;
            fader.Reverse = reverse;
            fader.Speed = speed;
            return fader.Play();
        }
        return 0.0f;
    }


    /// <summary>
    /// Fades out, and InvokeCloseInventory runs after the returned fade time. The new-hero and
    /// new-item marks and the hero badge are cleared right away, and the guide markers are
    /// initialized again.
    /// </summary>
    public void CloseInventory()
    {
        float gap = SetFadePanel(true, true, 10.0f);
        Invoke("InvokeCloseInventory", gap);

		UserDataManager.Instance().ClearHeroItemNew();
		if (HeroNotify)
		{
			HeroNotify.SetActive(false);
		}

        foreach (TutorialGuideMaker guideMaker in TutorialGuideMakers)
        {
            guideMaker.Initialize();
        }
    }

    /// <summary>
    /// Called by name through Invoke (and directly by the Go menu paths), so renaming it breaks
    /// CloseInventory without a compile error.
    /// </summary>
    public void InvokeCloseInventory()
    {
        inventoryScript.CloseInventory();

        // A costume change forces a party rebuild, because LoadPaties' vnum check would not notice
        // a different FACE prefab.
        if (inventoryScript.CHANGE_COSTUME)
        {
            StartCoroutine(LoadPaties(true));
            inventoryScript.ClearCostume();
        }

        // Gives rendering back to the main camera after the preview camera.
        mainCam.SetActive(true);
        previewCamForInv.SetActive(false);

        ShowHeroInventory(false);
        ShowTownMap();
        myInfoScript.SendMessage("TogglePortrait", true);

        // Frees the inventory prefab. The next read of inventoryScript looks it up again.
        UtilFunctions.GetPrefabLoadManager().Release(inventoryAssetName);
    }

    /// <summary>
    /// Fades out and waits for the fade, then hides the town menus and map so the swap happens
    /// behind black. An open guild raid panel is closed first. The tab comes from the inventory
    /// type; a type not listed opens the panel without calling Initialize.
    /// </summary>
    private IEnumerator StartOpenInventory(INVENTORY_TYPE type, long targetUID = 0)
    {
        float wait = SetFadePanel(true, true, 10.0f);
        yield return new WaitForSeconds(wait);
        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
        HideMap();
        
        // IsInstantiate is tested first, so the raid panel is only looked up when it already
        // exists.
        if(UtilFunctions.GetPrefabLoadManager().IsInstantiate(guildRaidAssetName) && guildRaidScript.gameObject.activeSelf)
        {
            CloseGuildRaid();
        }

        currentMenu = ECurrentMenu.Inventory;
        UILoadManager.Instance().Open(inventoryScript.gameObject);
        switch (type)
        {
            case INVENTORY_TYPE.HERO:
                //default open
                inventoryScript.Initialize(WorldInventoryScript.CurrentMenu.INFO);
                break;
            case INVENTORY_TYPE.ITEM:
                inventoryScript.Initialize(WorldInventoryScript.CurrentMenu.EQUIP);
                break;
            case INVENTORY_TYPE.RUNE:
                inventoryScript.Initialize(WorldInventoryScript.CurrentMenu.RUNE);
                break;
            case INVENTORY_TYPE.HERO_FUSION:
                inventoryScript.Initialize(WorldInventoryScript.CurrentMenu.ENHANCE);
                break;
            case INVENTORY_TYPE.HERO_AWAKE:
                inventoryScript.Initialize(WorldInventoryScript.CurrentMenu.AWAKE);
                // Only a nonzero uid selects a hero; 0 leaves the panel's default.
                if(targetUID != 0) inventoryScript.SetHeroByUID(targetUID, false);
                break;
            case INVENTORY_TYPE.HERO_TRANS:
                inventoryScript.Initialize(WorldInventoryScript.CurrentMenu.TRANSCENDENCE);
                break;
            case INVENTORY_TYPE.ITEM_GRINDER:
                inventoryScript.Initialize(WorldInventoryScript.CurrentMenu.GRINDER);
                break;
            case INVENTORY_TYPE.HERO_LIMIT_BREAK:
                inventoryScript.Initialize(WorldInventoryScript.CurrentMenu.LIMITBREAK);
                break;
            default:
                break;
        }

        myInfoScript.SendMessage("TogglePortrait", false);
    }

    /// <summary>
    /// Guarded by bEnterCatalogue, so repeated taps start the transition only once.
    /// </summary>
    public void OnGoCatalogue()
    {
        if (bEnterCatalogue == false)
        {
            StartCoroutine(GoToHeroCatalogue());
            bEnterCatalogue = true;
        }
    }

    /// <summary>
    /// Moves to the catalogue stage through the page door, using the world info's current world,
    /// act and difficulty with stage 0.
    /// </summary>
    private IEnumerator GoToHeroCatalogue()
    {
        GameObject loading = UtilFunctions.GetLoadingProgress();

        GameObject Door_Inst = UtilFunctions.GetPageDoor();
        if (Door_Inst)
        {
            Door_Inst.SetActive(true);
            Door_Inst.GetComponent<PageDoorScript>().Initialize(worldInfoScript.WORLD, worldInfoScript.ACT, 0, worldInfoScript.DIFFICULT);
            Door_Inst.GetComponent<PageDoorScript>().MoveToStage("Catalogue/CatalogueStageWithN2");
        }
        yield return null;
    }

    /// <summary>
    /// The first switch to town loads theme and party behind a fade in
    /// InitializeThemeAndPartyProcess. Later switches only fade out and invoke ShowTownMap when the
    /// fade ends.
    /// </summary>
    public void SwitchWorldToTownMap()
    {
        if (InitializeThemeAndParty == false)
        {
            InitializeThemeAndParty = true;
            StartCoroutine(InitializeThemeAndPartyProcess());
        }
        else
        {
            float wait = SetFadePanel(true, true, 10.0f);
            Invoke("ShowTownMap", wait);
        }
    }

    /// <summary>
    /// Goes from the world map to quests. It shows a loading indicator and waits half a second,
    /// loads theme and party if this scene has not yet, and hides the world map. It then shows the
    /// town with its menus and heroes and opens quests over it.
    /// </summary>
    IEnumerator SwitchWorldToQuestProcess()
    {
        GameObject loader = UtilFunctions.GetLoadingProgress();
        yield return new WaitForSeconds(0.5f);

        if (InitializeThemeAndParty == false)
        {
            InitializeThemeAndParty = true;
            yield return StartCoroutine(LoadThemeProcess());
            yield return StartCoroutine(LoadPaties(false));
        }
        if (UtilFunctions.GetPrefabLoadManager().IsInstantiate(worldMapAssetName))
        {
            WorldMap.SetActive(false);
            worldInfoScript.gameObject.SetActive(false);
        }
        if (TownMap)
        {
            TownMap.SetActive(true);
            bottomLeftMenu.SetActive(true);
            SetMiddleMenu(true);
            if (hero_positions[0] != null)
            {
                hero_positions[0].transform.parent.gameObject.SetActive(true);
            }
        }

        currentMenu = ECurrentMenu.Town;
        ShowQuest();

        loader.SendMessage("SetDestroy");
    }

    public void ShowTownMap()
    {
        StartCoroutine(ShowTownMapProcess());
    }

    /// <summary>
    /// Brings the lobby to town. It loads theme and party if needed, fades in, hides the world map
    /// and the costume shop, and shows the town. When the player is not in tutorial it then runs
    /// the popup chain. The world map and world info prefabs are released at the end.
    /// </summary>
    private IEnumerator ShowTownMapProcess()
    {
        // Set first because the TownMap block below runs only while currentMenu is still Town. An
        // Open call made during the loads, which changes currentMenu, therefore keeps the town
        // hidden.
        currentMenu = ECurrentMenu.Town;
        myInfoScript.SendMessage("TogglePortrait", true);
        myInfoScript.SendMessage("SetBasePortrait");

        if (UtilFunctions.GetPrefabLoadManager().IsInstantiate(worldInfoAssetName))
        {//Townmap now //WorldInfo will be removed
            UtilFunctions.GetPrefabLoadManager().Release(worldInfoAssetName);
        }

        // The party is checked on every call, which is cheap when it is unchanged; the theme is
        // loaded only on the first trip.
        if (InitializeThemeAndParty == false)
        {
            yield return StartCoroutine(LoadThemeProcess());
        }
        yield return StartCoroutine(LoadPaties(false));
        InitializeThemeAndParty = true;

        SetFadePanel(true, false);
        if (UtilFunctions.GetPrefabLoadManager().IsInstantiate(worldMapAssetName))
        {
            WorldMap.SetActive(false);
            worldInfoScript.gameObject.SetActive(false);
        }
        if (UtilFunctions.GetPrefabLoadManager().IsInstantiate(costumeShopAssetName) && costumeShopScript.gameObject.activeSelf)
        {
            UILoadManager.Instance().Close(costumeShopScript.gameObject);
        }
        if (TownMap && currentMenu == ECurrentMenu.Town)
        {
            TownMap.SetActive(true);
            bottomLeftMenu.SetActive(true);

            string l_str;
            if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_str)){
                SetMiddleMenu(false);
            }
            else{
                SetMiddleMenu(true);
            }

            if (hero_positions[0] != null)
            {
                hero_positions[0].transform.parent.gameObject.SetActive(true);
            }
        }

        // A festival that was open, or was requested by GoFestivalMenuProcess, is shown again over
        // the town.
        if (IsActivedFestivalObj)
        {
            OpenFestival(true);
        }



        UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_LOBBY);

        // Each popup step checks the ETC lock and tutorial state again, so none of these popups
        // appear while the lobby is locked or a tutorial runs. The order is notices, attendance,
        // limited goods refresh, purchase popups, then event info.
        string l_str2 = string.Empty;
        if(!TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_str2)
            && !TutorialScript.IsPlayingTutorial)
        yield return StartCoroutine(CheckNotice());
        if (!TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_str2)
            && !TutorialScript.IsPlayingTutorial)
            yield return StartCoroutine(CheckAttendance());
        if (!TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_str2)
            && !TutorialScript.IsPlayingTutorial)
        {
            yield return StartCoroutine(CheckRefreshLimitedGoodsInfo());

            // One settings object is reused, and its AssetName and check function are swapped
            // between popups.
            var popupSettings = new PackagePurchasePopupScript.PackagePopupSettings();
            
            popupSettings.AssetName = UtilFunctions.characterPackagePurchaseAssetName;
            // Shows the character package once per login. It shows when no check time is stored,
            // or when the stored check time compares at or before the login time. The check time
            // is then set to now, so a later call in the same login finds it after the login time
            // and declines.
            popupSettings.AdditionalOptionCheckFunction = () => {
                bool bCheckTimeStampTest = false;
                if (UtilFunctions.HasStoredDateTime(Constants.CHAR_PACK_CHECK_TIMESTAMP_KEY) == false)
                {
                    bCheckTimeStampTest = true;
                }
                else
                {
                    bCheckTimeStampTest = UtilFunctions.CompareTwoStoredDateTime(Constants.CHAR_PACK_CHECK_TIMESTAMP_KEY, Constants.LOGIN_TIMESTAMP_KEY) <= 0;
                }

                UtilFunctions.StoreNowDateTime(Constants.CHAR_PACK_CHECK_TIMESTAMP_KEY);
                return bCheckTimeStampTest;
            };
            yield return StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(popupSettings));
            // Cleared so that the event and season popups below are not held to the once-per-login
            // check.
            popupSettings.AdditionalOptionCheckFunction = null;

            yield return StartCoroutine(CheckLuckMallPackagePopUp());


            popupSettings.AssetName = UtilFunctions.eventPackageAssetName;
			yield return StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(popupSettings));
            
            popupSettings.AssetName = UtilFunctions.eventPackageThreeAssetName;
            yield return StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(popupSettings));

            popupSettings.AssetName = UtilFunctions.season3PackageAssetName;
			yield return StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(popupSettings));

			yield return StartCoroutine(CheckSequentialPackagePopUp());

            popupSettings.AssetName = UtilFunctions.starterPackageAssetName;
            // Starter package: shown only from level 2 to level 40. Example: level 1 and level 41
            // return false, and level 40 returns true.
            popupSettings.AdditionalOptionCheckFunction = () => {
                UserDataManager userDataManager = UserDataManager.Instance();
                int userLevel = userDataManager.userinfo.level;
                if(userLevel < 2) {
                    return false;
                }
                if(userLevel > 40)
                {
                    return false;
                }

                return true;
            };
            yield return StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(popupSettings));
            popupSettings.AdditionalOptionCheckFunction = null;


			// Event info is requested once for each time the flag is raised; the flag is cleared
			// before the request.
			if (GameDataTable.Instance().bRequestEventInfo)
			{
                GameDataTable.Instance().bRequestEventInfo = false;
				yield return StartCoroutine(this.CheckActivateEventInfo_co());
			}
			yield return StartCoroutine(AssetBundleManager.Instance().UnloadUnusedAssets(true));
        }

        // Coming back to town frees the world map prefab and the world info prefab together.
        PrefabLoadManager pm = UtilFunctions.GetPrefabLoadManager();
        if (pm.IsInstantiate(worldMapAssetName))
        {
            pm.Release(worldMapAssetName);
            pm.Release(worldInfoAssetName);
        }
    }

    /// <summary>
    /// Shows one popup for each attendance package that has no entry in
    /// attendanceProductsInformation, waiting for each popup before the next.
    /// </summary>
    protected IEnumerator CheckLuckMallPackagePopUp()
    {
        Type typeOfProductType = typeof(CProductData.PRODUCT_TYPE);
        UserDataManager userDataManager = UserDataManager.Instance();
        foreach (var kv in userDataManager.attendancePackageInformation)
        {
            var productType = kv.Key;
            if (userDataManager.attendanceProductsInformation.ContainsKey(productType))
                continue;

            var packageInfo = kv.Value;
            // The sales period uses 12-hour values. Example: hour 0 shows as 12 with the AM text,
            // and hour 15 shows as 3 with the PM text. Only the close time carries minutes.
            var salesPeriodText = Localization.Format("Text_DAY_ATTENDANCE_PACKAGE_1", 
                                                     packageInfo.opendate.Month, 
                                                     packageInfo.opendate.Day, 
                                                     Localization.Get(packageInfo.opendate.Hour < 12 ? "Text_GuerillaOpenCloseAM" : "Text_GuerillaOpenClosePM"),
                                                     packageInfo.opendate.Hour < 12 ? (packageInfo.opendate.Hour == 0 ? 12 : packageInfo.opendate.Hour) : packageInfo.opendate.Hour - 12,
                                                     packageInfo.closedate.Month,
                                                     packageInfo.closedate.Day,
                                                     Localization.Get(packageInfo.closedate.Hour < 12 ? "Text_GuerillaOpenCloseAM" : "Text_GuerillaOpenClosePM"),
                                                     packageInfo.closedate.Hour < 12 ? (packageInfo.closedate.Hour == 0 ? 12 : packageInfo.closedate.Hour) : packageInfo.closedate.Hour - 12,
                                                     packageInfo.closedate.Minute);
            
            // When the middle menu has a button for this product, the settings are stored on that
            // button and shown from there. Otherwise, including when the middle menu has no
            // MiddleMenuScript, a one-off settings object is shown.
            bool bCreate = false;

            MiddleMenuScript middle = middleMenu.GetComponent<MiddleMenuScript>();
            if (middle != null)
            {
                AttendancePackageMiddleMenuButton attPackageMiddle = null;
                middle.AttendancePacakge.TryGetValue(productType, out attPackageMiddle);
                if (attPackageMiddle != null)
                {
                    attPackageMiddle.popupInfo = new PackagePurchasePopupScript.PackagePopupSettings(){
                        AssetName = UtilFunctions.attendancePackagePurchaseAssetName,
                        OverwriteProductTypes = new CProductData.PRODUCT_TYPE[]{productType},
                        SalesPeriodText = salesPeriodText
                    };
                    yield return StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(attPackageMiddle.popupInfo));
                }
                else
                {
                    bCreate = true;
                }
            }
            else
            {
                bCreate = true;
            }

            if (bCreate)
            {
                yield return StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(new PackagePurchasePopupScript.PackagePopupSettings { 
                    AssetName = UtilFunctions.attendancePackagePurchaseAssetName,
                    OverwriteProductTypes = new CProductData.PRODUCT_TYPE[]{productType},
                    SalesPeriodText = salesPeriodText
                }));
            }
        }
    }

    /// <summary>
    /// At most once per day, using CheckAnotherDay on the key, this shows the four sequential
    /// packages in order. One settings object is used, with its product type and texture swapped
    /// for each. The day is stored only after the fourth popup returns, so a coroutine stopped
    /// earlier shows the set again on the next town visit.
    /// </summary>
    protected IEnumerator CheckSequentialPackagePopUp()
    {
        string popupCheckKey = "LastCheckedSequentialPackagePurchase";

        if (UtilFunctions.CheckAnotherDay(popupCheckKey) == false)
            yield break;

        var popupSettings = new PackagePurchasePopupScript.PackagePopupSettings() { 
            AssetName = UtilFunctions.sequentialPackageAssetName,
            OverwriteProductTypes = new CProductData.PRODUCT_TYPE[]{CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1},
            OverwriteTexName = "sequential_package_1.jpg",
        };
        yield return StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(popupSettings));

        yield return null;
        
        popupSettings.OverwriteProductTypes = new CProductData.PRODUCT_TYPE[]{CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2};
        popupSettings.OverwriteTexName = "sequential_package_2.jpg";
        yield return StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(popupSettings));

        yield return null;
        
        popupSettings.OverwriteProductTypes = new CProductData.PRODUCT_TYPE[]{CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL3};
        popupSettings.OverwriteTexName = "sequential_package_3.jpg";
        yield return StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(popupSettings));

        yield return null;

        popupSettings.OverwriteProductTypes = new CProductData.PRODUCT_TYPE[]{CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL4};
        popupSettings.OverwriteTexName = "sequential_package_4.jpg";
        yield return StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(popupSettings));

        UtilFunctions.StoreNowDateTime(popupCheckKey);
    }

    public IEnumerator CheckActivateEventInfo_co()
    {
        // Waits for the event info request to finish so the caller's next step sees the result.
        yield return StartCoroutine(UserDataManager.Instance().GetEventInfo());
    }

    public void SwitchTownToWorldMap()
    {
        StartCoroutine(ShowWorldMapProcess());
    }

    protected IEnumerator ShowWorldMapProcess()
    {//TownMap to Worldmap :: ADVENTURE! =)
        currentMenu = ECurrentMenu.Adventure;
        ShowWorldMap();

        yield return null;
    }

    /// <summary>
    /// Fades out and stores the arguments in fields, since Invoke passes none. EnterScenario reads
    /// them when the fade ends.
    /// </summary>
    public void SwitchToScenario(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, EnterStageScript.CScenarioPartyInfo scenarioPartyInfo)
    {
        float wait = SetFadePanel(true, true, 10.0f);

        currentScenarioPartyInfo = scenarioPartyInfo;
        scenarioEnterInfo.world = world;
        scenarioEnterInfo.act = act;
        scenarioEnterInfo.stage = stage;
        scenarioEnterInfo.difficult = difficult;
        Invoke("EnterScenario", wait);
    }

    /// <summary>
    /// Invoked by name from SwitchToScenario. It starts the stage from the stored info, then drops
    /// the party reference so it is not reused.
    /// </summary>
    protected void EnterScenario()
    {
        startEnterScript.Initialize(
            scenarioEnterInfo.world,
            scenarioEnterInfo.act,
            scenarioEnterInfo.stage,
            scenarioEnterInfo.difficult,
            currentScenarioPartyInfo.enterParty,
            currentScenarioPartyInfo.charInfos,
            currentScenarioPartyInfo.friend,
            currentScenarioPartyInfo.bFriendLeader,
            currentScenarioPartyInfo.friendSlot,
            currentScenarioPartyInfo.scenarioHeroes);
        currentScenarioPartyInfo = null;
    }

    /// <summary>
    /// Waits out the fade using unscaled time, so the wait does not depend on Time.timeScale. It
    /// then loads theme and party and shows the town.
    /// </summary>
    private IEnumerator InitializeThemeAndPartyProcess()
    {
        float wait = SetFadePanel(true, true, 10.0f);

        float goalTime = Time.unscaledTime + wait;
        while (goalTime > Time.unscaledTime)
        {
            yield return null;
        }

        yield return StartCoroutine(LoadThemeProcess());
        yield return StartCoroutine(LoadPaties(false));
        ShowTownMap();
    }

    /// <summary>
    /// Saves act, stage and difficulty, which LoadThemeProcess later reads to pick the town theme,
    /// and shows the world map. It then opens the stage on the first rail container whose ACT
    /// matches and that is not closed. Example: act 3, stage 5 finds the container with ACT 3 and
    /// calls OpenStageFromTouch(5). If act 3 is closed, no stage opens.
    /// </summary>
    public void ShowWorldMap(int act, int stage, int difficulty)
    {
        PlayerPrefsScript.SetInt("LastAct", act);
        PlayerPrefsScript.SetInt("LastStage", stage);
        PlayerPrefsScript.SetInt("LastDifficult", difficulty);
        ShowWorldMap();

        WorldMapGrid worldMap = WorldMap.GetComponentInChildren<WorldMapGrid>();
        for (int wi = 0; wi < worldMap.worldMapActs.Length; wi++)
        {
            WorldMapRailContainer raiContainer = worldMap.worldMapActs[wi].GetComponent<WorldMapRailContainer>();
            if (raiContainer.ACT == act && !raiContainer.CLOSED)
            {
                raiContainer.OpenStageFromTouch(stage);
                return;
            }
        }
    }

    /// <summary>
    /// Fades in, shows the world map with its info panel and grid, hides the town menus and hero
    /// models, and sets Adventure. Unlike SetFadePanel it plays the fade even when the screen is
    /// already faded in.
    /// </summary>
    public void ShowWorldMap()
    {
        StartFadeScript fader = fadePanel.GetComponentInChildren<StartFadeScript>();
        if (fader != null)
        {
            fader.enabled = true;
            fader.Reverse = false;
            fader.Play();
        }
        if (WorldMap)
        {
            WorldMap.SetActive(true);
            bottomLeftMenu.SetActive(false);
            SetMiddleMenu(false);
            if (worldInfoScript)
            {
                worldInfoScript.Initialize();
            }
            WorldMapGrid worldMap = WorldMap.GetComponentInChildren<WorldMapGrid>();
            worldMap.Initialize(true);
        }
        if (TownMap)
        {
            TownMap.SetActive(false);
            if (hero_positions[0] != null)
            {
                hero_positions[0].transform.parent.gameObject.SetActive(false);
            }
        }
        currentMenu = ECurrentMenu.Adventure;
        myInfoScript.SendMessage("TogglePortrait", false);
        UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_ADVENTURE);
    }

    /// <summary>
    /// Hides whichever map is up while a full-screen panel covers it. bSavedMapMode lets
    /// ShowPrevMap bring the map back.
    /// </summary>
    public void HideMap()
    {
        bSavedMapMode = true;
        if (UtilFunctions.GetPrefabLoadManager().IsInstantiate(worldMapAssetName))
        {
            WorldMap.SetActive(false);
            worldInfoScript.gameObject.SetActive(false);
        }
        if (TownMap)
        {
            TownMap.SetActive(false);
            if (hero_positions[0] != null)
            {
                hero_positions[0].transform.parent.gameObject.SetActive(false);
            }
        }
        myInfoScript.SendMessage("TogglePortrait", true);
    }

    /// <summary>
    /// Returns true only when HideMap had hidden a map. In that case Adventure reopens the world
    /// map and Town reopens the town. Any other menu only clears the flag.
    /// </summary>
    public bool ShowPrevMap()
    {
        if (bSavedMapMode == true)
        {
            if (currentMenu == ECurrentMenu.Adventure)
                ShowWorldMap();
            else
                if (currentMenu == ECurrentMenu.Town)
                ShowTownMap();

            bSavedMapMode = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The heart of the open/close pattern: it fades and, when a method name is given, invokes that
    /// method on this component after the fade time. The names are plain strings, so each Show and
    /// Switch method passed here must keep its name.
    /// </summary>
    public void StartFading(bool bReverse, string invokeMethod)
    {
        float wait = SetFadePanel(true, bReverse);
        if (string.IsNullOrEmpty(invokeMethod) == false)
        {
            Invoke(invokeMethod, wait);
        }
    }

    /// <summary>
    /// Returns to town and refreshes every badge, since the screen just left may have changed their
    /// flags.
    /// </summary>
    public void ReturnMap()
    {
        currentMenu = ECurrentMenu.Town;
        ShowTownMap();
        UpdateNotifies();
    }

    public void OpenBattleInfo(WORLD_TYPE world, int Act, int Stage, DUNGEON_DIFFICULTY difficulty, string DungenNewDiffculty = null, List<long> ignore_ids = null)
    {
        // When the panel is already showing, the call is ignored with a warning, so a double tap
        // does not initialize it twice.
        if(battleInfoScript != null)
        {
            if(battleInfoScript.gameObject.activeSelf)
            {
                Debug.LogWarning("battleInfoScript.gameObject ActiveSelf true");
                return;
            }

            UILoadManager.Instance().Open(battleInfoScript.gameObject);

            if(DungenNewDiffculty != null)
            {
                battleInfoScript.Initialize(world, Act, Stage, difficulty, false, DungenNewDiffculty, ignore_ids);
            }
            else
            {
                battleInfoScript.Initialize(world, Act, Stage, difficulty, false, null, ignore_ids);
            }
        }
    }

    public void CloseBattleInfo()
    {
        if (battleInfoScript != null)
        {
            UILoadManager.Instance().Close(battleInfoScript.gameObject);
        }
    }

    public void OpenBattleParty(WORLD_TYPE world, int Act, int Stage, DUNGEON_DIFFICULTY difficulty, PartyScript.EnterFunc function_enter = null, List<long> ignore_ids = null, List<int> used_vnums = null, List<int> banned_vnums = null
        , bool bUseWorldMapData = true, bool bNoCost = false, bool bIgnoreFriendScenario = false)
    {
        // Opens party setup for the given stage. The optional lists and flags are passed through
        // to PartyScript unchanged.
        if (partyScript != null)
        {
            UILoadManager.Instance().Open(partyScript.gameObject);
            partyScript.Initialize(world, Act, Stage, difficulty, function_enter, ignore_ids, used_vnums, banned_vnums, bUseWorldMapData, bNoCost, bIgnoreFriendScenario);
        }
    }

    public void CloseBattleParty()
    {
        if (partyScript != null)
        {
            UILoadManager.Instance().Close(partyScript.gameObject);
        }
    }

    public void ShowNotYet()
    {
        MessageBox.ShowOk("Text_NotYet", (_) => { });
    }

    public void OpenUserForum(int vnum)
    {
        UILoadManager.Instance().Open(userForumScript.gameObject);
        userForumScript.Initialize(vnum);
    }

    /// <summary>
    /// Opens the costume shop with no fade, hiding the town menus and map first.
    /// </summary>
    public void OpenCostumeShop()
    {
        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
        HideMap();

        currentMenu = ECurrentMenu.CostumeShop;
        UILoadManager.Instance().Open(costumeShopScript.gameObject);
        costumeShopScript.Initialize();

        myInfoScript.SendMessage("TogglePortrait", false);
    }


    /// <summary>
    /// Refreshes costume info in the background, closes and frees the shop, and returns to town.
    /// </summary>
    public void CloseCostumeShop()
    {
        StartCoroutine(UserDataManager.Instance().GetCostumeInformation());
        UILoadManager.Instance().Close(costumeShopScript.gameObject);
        UtilFunctions.GetPrefabLoadManager().Release(costumeShopAssetName);
        ShowTownMap();
    }

    /// <summary>
    /// Debounces the level-up result. Each call cancels any pending run and schedules a new one 0.5
    /// s later, so calls 0.2 s apart show the result once, 0.5 s after the last call.
    /// </summary>
    private void CheckUserLevelUpResult()
    {
        if (IsInvoking("DoCheckUserLevelUpResult"))
        {
            CancelInvoke("DoCheckUserLevelUpResult");
        }

        Invoke("DoCheckUserLevelUpResult", 0.5f);
    }
    private void DoCheckUserLevelUpResult()
    {
        UserDataManager.Instance().ShowUserLevelUpResult();
    }

    /// <summary>
    /// The ten-pull types use the ten-card prefab with all heroes. Every other type shows a single
    /// card for the first hero, parented under the UI root with the prefab's local transform, and
    /// plays a rare or normal sound.
    /// </summary>
    public void StartSummmonCard(CharacterInformation[] newHeroes, SUMMON_TYPE summonType)
    {
        if(summonType == SUMMON_TYPE.CRYSTAL_SCROLL_10 || summonType == SUMMON_TYPE.NORMAL_SCROLL_10 || summonType == SUMMON_TYPE.CRYSTAL_SCROLL_10_1)
        {
            if (summonCard10Prefab)
            {
                var v = GameObject.Instantiate(summonCard10Prefab.gameObject) as GameObject;
                if (v != null)
                {
                    var summonCard10Controller = v.GetComponent<ElevenSummonScript>();
                    if (summonCard10Controller)
                    {
                        summonCard10Controller.Initialize(newHeroes, summonType);
                    }
                    v.SetActive(true);
                }
            }
        }
        else 
        {
            CharacterInformation newHero = null;
            if (0 < newHeroes.Length)
            {
                newHero = newHeroes[0];
            }
            if (summonCardInstance != null)
            {
                summonCardInstance.gameObject.SetActive(false);
                GameObject.Destroy(summonCardInstance.gameObject);
            }
            GameObject go = GameObject.Instantiate(summonCardPrefab.gameObject) as GameObject;
            go.transform.parent = UtilFunctions.GetUIRoot().transform;
            go.transform.localScale = summonCardPrefab.gameObject.transform.localScale;
            go.transform.localRotation = summonCardPrefab.gameObject.transform.localRotation;
            go.transform.localPosition = summonCardPrefab.gameObject.transform.localPosition;

            summonCardInstance = go.GetComponent<SummonCardScript>();
            summonCardInstance.Initialize(newHero, summonType);
            // Rare threshold: 3 stars for CRYSTAL_SCROLL_3 and for every type that falls to the
            // default. Example: a 3-star hero from such a summon plays the rare sound, and a
            // 2-star hero plays the normal sound.
            int needRareHeroStarRate = 1;
            switch(summonType){
                case SUMMON_TYPE.CRYSTAL_SCROLL_3:
                needRareHeroStarRate = 3;
                break;
                case SUMMON_TYPE.CRYSTAL_SCROLL_10:
                needRareHeroStarRate = 4;
                break;
                default:
                needRareHeroStarRate = 3;
                break;
            }

            if(newHero.star_rate < needRareHeroStarRate){
                UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_NomalSummon, Vector3.zero, 1.0f);
            }
            else{
                UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_RareSummon, Vector3.zero, 1.0f);
            }
        }
    }
    

    /// <summary>
    /// Does nothing unless the raid panel resolves. Otherwise it marks GuildRaid, opens and
    /// initializes the panel, hides the portrait and fades in.
    /// </summary>
    public void OpenGuildRaid()
    {
        if (guildRaidScript != null)
        {
            currentMenu = ECurrentMenu.GuildRaid;
            UILoadManager.Instance().Open(guildRaidScript.gameObject);
            guildRaidScript.Initialize();
            myInfoScript.SendMessage("TogglePortrait", false);
			StartFading(false, null);
        }
    }


    public void OpenGuildForum()
    {
        if (guildForumScript != null)
        {
            UILoadManager.Instance().Open(guildForumScript.gameObject);
            guildForumScript.Initialize();
        }
    }


    /// <summary>
    /// The forum asset is released even when the panel did not resolve.
    /// </summary>
    public void CloseGuildForum()
    {
        if (guildForumScript != null)
        {
            UILoadManager.Instance().Close(guildForumScript.gameObject);
        }
        UtilFunctions.GetPrefabLoadManager().Release(guildForumAssetName);
    }


    /// <summary>
    /// The portrait comes back only when the guild screen is not showing under the raid. The raid
    /// asset is released in every case.
    /// </summary>
    public void CloseGuildRaid()
    {
        if (guildRaidScript)
        {
            currentMenu = ECurrentMenu.Town;
            UILoadManager.Instance().Close(guildRaidScript.gameObject);
            if (UtilFunctions.GetPrefabLoadManager().IsInstantiate(guildObjectAssetName))
            {
                if (GuildObject.activeSelf == false)
                    myInfoScript.SendMessage("TogglePortrait", true);
            }
            else
            {
                myInfoScript.SendMessage("TogglePortrait", true);
            }
        }
        UtilFunctions.GetPrefabLoadManager().Release(guildRaidAssetName);
    }

    /// <summary>
    /// With openWarBattle, the lobby opens and OpenGuildWarBattle is invoked by name once the
    /// fade-in time has passed.
    /// </summary>
    public void OpenGuildWar(bool openWarBattle = false)
    {
        if (guildWarLobbyScript != null)
        {
            currentMenu = openWarBattle ? ECurrentMenu.GuildWarBattle : ECurrentMenu.GuildWar;
            UILoadManager.Instance().Open(guildWarLobbyScript.gameObject);
            guildWarLobbyScript.Open();
            myInfoScript.SendMessage("TogglePortrait", false);
            if (openWarBattle)
            {
                StartFading(false, "OpenGuildWarBattle");
            }
            else
            {
                StartFading(false, null);
            }
        }
    }

    /// <summary>
    /// Resets the base portrait when the lobby really closed. The portrait is shown again unless
    /// the guild screen is still up.
    /// </summary>
    public void CloseGuildWar()
    {
        if (guildWarLobbyScript)
        {
            currentMenu = ECurrentMenu.Town;
            UILoadManager.Instance().Close(guildWarLobbyScript.gameObject);
            if (guildWarLobbyScript.gameObject.activeSelf == false)
            {
                myInfoScript.SendMessage("SetBasePortrait");
            }
            if (UtilFunctions.GetPrefabLoadManager().IsInstantiate(guildObjectAssetName))
            {
                if (GuildObject.activeSelf == false)
                    myInfoScript.SendMessage("TogglePortrait", true);
            }
            else
            {
                myInfoScript.SendMessage("TogglePortrait", true);
            }
        }
    }

    /// <summary>
    /// Opens the battle panel only while the guild war is in its offence time. In any other state
    /// it shows a message and keeps the lobby.
    /// </summary>
    private void OpenGuildWarBattle()
    {
        if(UserDataManager.Instance().GuildWarOpenState != GuildWarOpenState.OffenceTime)
        {
            MessageBox.ShowOk("Text_GuildWar_NotAvailableTimeToAttack", (bOk) => { });
            return;
        }

        if (guildWarScript != null)
        {
            UILoadManager.Instance().Open(guildWarScript.gameObject);
            guildWarScript.Initialize(false);
            StartFading(false, null);
        }
    }

    /// <summary>
    /// Scenario replay lives inside the info popup, so the popup opens first.
    /// </summary>
    public void OpenScenarioReplay()
    {
        OpenMyInfoPopup();
        myInfoPopup.OnScenarioReplay();
    }

    /// <summary>
    /// While the ETC lock is on, only a tooltip at the guild icon appears. Otherwise it fades in,
    /// opens and initializes the guild screen, and hides the portrait and bottom-left menu.
    /// </summary>
    public void OpenGuild()
    {
        string l_str;
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_str)
            )
        {
            UtilFunctions.CreateTooltipBox(GuildIcon.transform.position,l_str, false,false,0,1.0f, 5.0f);
        }
        else{
            currentMenu = ECurrentMenu.Guild;
            StartFading(false, null);
            if (GuildObject)
            {
                UILoadManager.Instance().Open(GuildObject);
                GuildScript guildScript = GuildObject.GetComponent<GuildScript>();
                if (guildScript)
                {
                    guildScript.Initialize();
                }
            }
            myInfoScript.SendMessage("TogglePortrait", false);

            bottomLeftMenu.SetActive(false);
        }
    }

    /// <summary>
    /// Returns to town through ReturnMap and frees the guild prefab.
    /// </summary>
    public void CloseGuild()
    {
        if (GuildObject)
        {
            UILoadManager.Instance().Close(GuildObject);
        }
        ReturnMap();
        myInfoScript.SendMessage("TogglePortrait", true);
        bottomLeftMenu.SetActive(true);

        UtilFunctions.GetPrefabLoadManager().Release(guildObjectAssetName);
    }

    public void OpenWorldBoss()
    {
        if (worldBossScript != null)
        {
            currentMenu = ECurrentMenu.WorldBoss;
            UILoadManager.Instance().Open(worldBossScript.gameObject);
            worldBossScript.Initialize();
            myInfoScript.SendMessage("TogglePortrait", false);
            StartFading(false, null);
        }
    }

    public void CloseWorldBoss()
    {
        if (worldBossScript != null)
        {
            currentMenu = ECurrentMenu.Town;
            UILoadManager.Instance().Close(worldBossScript.gameObject);
            myInfoScript.SendMessage("TogglePortrait", true);
        }
    }

    /// <summary>
    /// Shows at most one quest-complete popup, for the newest completed quest, then empties the
    /// list, so older completions from the same batch get no popup. Nothing runs while a loading
    /// indicator is counted. Nothing runs while an event completion UI is up either: the else
    /// belongs to the inner if, so the list is kept until then. Mission-category and login-type
    /// quests are cleared without a popup.
    /// </summary>
    void Update()
    {
        if (LoadingProgressScript.LoadingCount > 0)
            return;

        if(EventUtility.CheckDisplayEventCompleteUI() == false)
        if (currentQuestComplete == null)
        {
            // In the quest menu or with the festival open, completions are discarded without a
            // popup.
            if(currentMenu == WorldMapScript.ECurrentMenu.Quest || IsActivedFestivalObj)
            {
                UserDataManager.Instance().completedQuestInfos.Clear();
            }
            else if (UserDataManager.Instance().completedQuestInfos.Count > 0)
            {
                var infos = UserDataManager.Instance().completedQuestInfos;
                var info = infos[infos.Count - 1];

                if(info.proto.category != QUEST_CATEGORY.MISSION && info.proto.type != QUEST_TYPE.LOGIN)
                    currentQuestComplete = UtilFunctions.CreateQuestCompletePopup(info);
                UserDataManager.Instance().completedQuestInfos.Clear();
            }
        }
        else 
        {
            UserDataManager.Instance().completedQuestInfos.Clear();
        }
    }

    /// <summary>
    /// Counts daily quests and the finished ones for the lobby counter. Example: 5 daily quests
    /// with 3 in FINISH give the format arguments (3, 5).
    /// </summary>
    public void UpdateDailyQuestClearStatus()
	{
		if (DailyQuestClearStatus == null)
			return;

		int _total = 0;
		int _complete = 0;
		foreach (QuestInformation _info in UserDataManager.Instance().questInfos.Values)
		{
			if (_info.proto.category != QUEST_CATEGORY.DAILY)
				continue;

			++_total;
			if (_info.status == QUEST_STATUS.FINISH)
			{
				++_complete;
			}
		}

		DailyQuestClearStatus.text = Localization.Format("Text_DailyQuestCompleteStatus", _complete, _total);
	}

    /// <summary>
    /// Called when the popup is dismissed. Clearing the field lets Update show the next completion.
    /// </summary>
    public void CompleteQuestEnd()
    {
        currentQuestComplete.SetActive(false);
        GameObject.Destroy(currentQuestComplete);
        currentQuestComplete = null;
    }
    /// <summary>
    /// Static ids of notices shown in this process. CheckNotice skips them unless forced.
    /// </summary>
    static List<long> AlreadyShowNotice = new List<long>();

    /// <summary>
    /// Shows each notice that applies, one at a time, waiting for each panel to close and unloading
    /// unused assets after it. Then it opens the web notice page once per process, or every time
    /// when OpenNotice forces it.
    /// </summary>
    private IEnumerator CheckNotice(bool bForceOpen = false)
    {
        List<NoticeInformation> notices = null;
        yield return StartCoroutine(UserDataManager.Instance().RequestNotice((r) => { notices = r; }));
        if (notices != null)
        {
            if (0 < notices.Count)
            {
                bool bFirstOpen = false;
                foreach (NoticeInformation info in notices)
                {
                    // apply_version_less is an upper bound and apply_version_more a lower bound,
                    // compared by major and then minor; a missing part takes the game's own value.
                    // Example with game 1.4: less "1.3" is skipped (3 < 4), less "2" is kept, more
                    // "1.5" is skipped and more "1.4" is kept.
                    if(string.IsNullOrEmpty(info.apply_version_less) == false)
                    {
                        var splited = info.apply_version_less.Split('.');
                        int leMajor = GameVersion.Major;
                        int leMinor = GameVersion.Minor;
                        if(0 < splited.Length) 
                        {
                            leMajor = System.Int32.Parse(splited[0]);
                        }
                        if(1 < splited.Length) 
                        {
                            leMinor = System.Int32.Parse(splited[1]);
                        }

                        if(leMajor < GameVersion.Major) 
                        {
                            continue;
                        }

                        if(leMajor == GameVersion.Major &&
                           leMinor < GameVersion.Minor) 
                        {
                            continue;
                        }
                    }

                    if(string.IsNullOrEmpty(info.apply_version_more) == false)
                    {
                        var splited = info.apply_version_more.Split('.');
                        int meMajor = GameVersion.Major;
                        int meMinor = GameVersion.Minor;
                        if(0 < splited.Length) 
                        {
                            meMajor = System.Int32.Parse(splited[0]);
                        }
                        if(1 < splited.Length) 
                        {
                            meMinor = System.Int32.Parse(splited[1]);
                        }

                        if(meMajor > GameVersion.Major) 
                        {
                            continue;
                        }

                        if(meMajor == GameVersion.Major &&
                           meMinor > GameVersion.Minor) 
                        {
                            continue;
                        }
                    }

                    // When not forced, notices the player hid for today and notices already shown
                    // this process are skipped. Forcing shows every notice in the version range.
                    if (bForceOpen == false && NoticeScript.IsNotToday(info))
                    {
                        continue;
                    }
                    if (AlreadyShowNotice.Contains(info.id) && bForceOpen == false)
                    {
                        continue;
                    }
                    GameObject noticePanel = UtilFunctions.CreateNoticePanel();
                    noticePanel.SetActive(true);
                    NoticeScript noticeScript = noticePanel.GetComponent<NoticeScript>();
                    noticeScript.gameObject.SetActive(true);
                    noticeScript.Initialize(info, bFirstOpen);
                    AlreadyShowNotice.Add(info.id);
                    // The panel closes itself, and the coroutine polls once per frame until it is
                    // inactive.
                    while (noticeScript.gameObject.activeSelf)
                    {
                        yield return null;
                    }
                    GameObject.Destroy(noticePanel);
                    yield return AssetBundleManager.Instance().UnloadUnusedAssets(false);
                    bFirstOpen = false;
                }
            }
        }

        // The static bOpendNotice limits the web page to the first check of the process.
        if (bForceOpen || bOpendNotice == false)
        {
            string url = UserDataManager.Instance().NOTICE_URL;
            GameObject noticeWebView = UtilFunctions.OpenWebView(url, Localization.Get("Text_Option_Notice"));
            bOpendNotice = true;
            while (noticeWebView != null && noticeWebView.activeSelf)
            {
                yield return null;
            }
            noticeWebView = null;
            yield return StartCoroutine(AssetBundleManager.Instance().UnloadUnusedAssets(false));
        }
    }

    static bool bOpendNotice = false;

    public void OpenNotice()
    {
        StartCoroutine(CheckNotice(true));
    }

    /// <summary>
    /// Shows the attendance screens when a new attendance event is pending or when forced. It
    /// refreshes the data first if needed and stops early when any attendance info is missing.
    /// </summary>
    private IEnumerator CheckAttendance(bool bForce = false)
    {
        UserDataManager userDataMrg = UserDataManager.Instance();

        // Attendance info is fetched again when marked for refresh, unless a new event is already
        // pending.
        if (userDataMrg.attendanceInfomation.NEED_REFRESH && !userDataMrg.attendanceInfomation.new_event)
        {
            yield return StartCoroutine(UserDataManager.Instance().GetAttendenceInfo());
        }

        if (userDataMrg.attendanceInfomation == null || userDataMrg.comboAttendanceInformation == null || userDataMrg.newbieAttendanceInformation == null)
        {
            Debug.Log("[CheckAttendance]AttendanceInformation is null.");
            yield break;
        }

        // The newbie panel comes first while that program is not finished, then the regular
        // attendance panel. new_event is cleared as soon as the panel is initialized, so the next
        // town visit does not show it again.
        if (userDataMrg.attendanceInfomation.new_event || bForce)
        {
            //show newbiePanel
            if (userDataMrg.newbieAttendanceInformation.END_NEWBIE_ATTENDANCE == false)
            {
                GameObject newbieAttendance = UtilFunctions.CreateNewbieAttendancePanel();
                if (newbieAttendance != null)
                {
                    NewbieAttendanceScript newbieAttendanceScript = newbieAttendance.GetComponent<NewbieAttendanceScript>();
                    if (newbieAttendanceScript != null)
                    {
                        newbieAttendance.SetActive(true);
                        newbieAttendanceScript.Initialize();

                        // Waits until the newbie panel is destroyed or hidden, whichever happens
                        // first.
                        while (true)
                        {
                            if (newbieAttendance == null)
                                break;
                            if (newbieAttendance.activeSelf == false)
                                break;
                            yield return null;
                        }
                        GameObject.Destroy(newbieAttendance);
                        yield return AssetBundleManager.Instance().UnloadUnusedAssets(false);
                    }
                }
            }

            GameObject attenedPanel = UtilFunctions.CreateAttendancePanel();
            UILoadManager.Instance().Open(attenedPanel, true);
            AttendanceScript attendanceScript = attenedPanel.GetComponent<AttendanceScript>();
            attendanceScript.Initialize();
            userDataMrg.attendanceInfomation.new_event = false;
            while (attendanceScript != null && attendanceScript.gameObject.activeSelf)
            {
                yield return null;
            }
            UILoadManager.Instance().Close(attenedPanel);
            GameObject.Destroy(attenedPanel);
            yield return AssetBundleManager.Instance().UnloadUnusedAssets(false);
        }
    }

    public void OpenAttendance()
    {
        StartCoroutine(CheckAttendance(true));
    }

	/// <summary>
	/// Refreshes limited goods before the purchase popups, with a loading indicator shown for the
	/// duration of the request.
	/// </summary>
	private IEnumerator CheckRefreshLimitedGoodsInfo()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());
		loading.SendMessage("SetDestroy");
	}

    /// <summary>
    /// Opens the help panel built from info at the tab given by ToggleActiveNumber. Nothing happens
    /// if the panel or its script is missing.
    /// </summary>
    public void OpenHelp(HelpScript.HelpInfo info)
    {
        GameObject go = UtilFunctions.CreateHelp(info);
		if (go != null)
		{
			HelpScript help = go.GetComponent<HelpScript>();
			if (help != null)
			{
                UILoadManager.Instance().Open(help.gameObject);
				help.Initialize(info.ToggleActiveNumber);
			}
		}
    }

    public void RefreshMyInfo()
	{
		myInfoScript.SendMessage("RefreshInfo");
	}

	public MyInfoScript GetMyInfo()
    {
        return myInfoScript;
    }

	public PartyScript GetPartyScript()
	{
		return partyScript;
	}

    public GameObject GetMainCamera()
    {
        return mainCam;
    }

    public PropDungeonScript GetPropDungeon()
    {
        return propScript;
    }


    /// <summary>
    /// True while the fader component is enabled, which is how a running fade shows itself.
    /// </summary>
    public bool IsFading()
    {
        return fadePanel.GetComponent<StartFadeScript>().enabled;
    }

    public WorldInfoScript GetWorldInfo()
    {
        return worldInfoScript;
    }

    public GameObject GetWorldMap()
    {
        return WorldMap;
    }


    public GameObject GetPreviewModelForInv()
    {
        return previewModelForInv;
    }

    public GameObject GetPreviewCamForInv()
    {
        return previewCamForInv;
    }

    public bool IsLoadedWorldMap()
    {
        return false;
    }

    public void OpenPolicy()
    {
        UtilFunctions.OpenWebView("https://cs.example/policy/terms?companyCd=EXAMPLE&langCd=ko", Localization.Get("Text_Option_TermOfUse"));
    }

    /// <summary>
    /// Closes every UILoadManager panel and goes straight to town and then to the inventory.
    /// </summary>
    public void DirectToInventory_Dungeon()
    {
        UILoadManager.Instance().AllClose();
        StartCoroutine(TownSkipToInventoryProcess());
    }

    /// <summary>
    /// Same as the dungeon variant, but also forgets the current submenu so CloseSubMenu does not
    /// act on it later.
    /// </summary>
    public void DirectToInventory_SubDungen()
    {
        UILoadManager.Instance().AllClose();
        currentSubMenus = null;
        StartCoroutine(TownSkipToInventoryProcess());
    }

    /// <summary>
    /// Goes straight to town without the popup chain of ShowTownMapProcess, then opens the
    /// inventory whose full flag is set. Priority is hero, then item, then rune; only the chosen
    /// flag is reset.
    /// </summary>
    IEnumerator TownSkipToInventoryProcess()
    {
        if (loadedTheme == null && InitializeThemeAndParty == false)
        {

            yield return StartCoroutine(LoadThemeProcess());
            InitializeThemeAndParty = true;
        }

        currentMenu = WorldMapScript.ECurrentMenu.Town;
        myInfoScript.SendMessage("TogglePortrait", true);
        myInfoScript.SendMessage("SetBasePortrait");

        // A speed of 1000, far above the default of 10 used elsewhere, for a much shorter fade-in.
        SetFadePanel(true, false,1000.0f);
        if (WorldMap)
        {
            WorldMap.SetActive(false);
            worldInfoScript.gameObject.SetActive(false);
        }
        if (TownMap)
        {
            TownMap.SetActive(true);
            bottomLeftMenu.SetActive(true);

            SetMiddleMenu(true);

            if (hero_positions[0] != null)
            {
                hero_positions[0].transform.parent.gameObject.SetActive(true);
            }
        }

        if (bHasHeroFullChecher)
        {
            OnOpenHeroInventory();
            bHasHeroFullChecher = false;            
            yield break;
        }
        else if (bHasItemFullChecker)
        {
            OpenItemInventory();
            bHasItemFullChecker = false;            
            yield break;
        }
        else if (bHasRuneFullChecker)
        {
            OpenRuneInventory();
            bHasRuneFullChecker = false;            
            yield break;
        }
    }

    /// <summary>
    /// Read and reset by TownSkipToInventoryProcess to choose which inventory to open.
    /// </summary>
    public bool bHasHeroFullChecher = false;
    public bool bHasItemFullChecker = false;
    public bool bHasRuneFullChecker = false;

    /// <summary>
    /// Jumps from a quest or festival entry to the screen the shortcut names. A tutorial lock
    /// returns false, with local_str filled by IsLock; guild arena and raid return false with their
    /// own localized text. Otherwise it closes the festival (for festival quests) or the quest
    /// panel, opens the target and returns true with local_str null.
    /// </summary>
    public bool QuestShortCut(QUEST_CATEGORY category, QUEST_SHORTCUT shortcut, out string local_str)
    {
        // CloseQuest goes through SwitchQuestToMap and may call ReturnMap. CloseQuest_DirectClose
        // only closes and frees the quest panel, and is used before the inventory and advent
        // targets. A shortcut not listed returns true without changing any screen.
        switch (shortcut)
        {
            case QUEST_SHORTCUT.GOLDENCAT:
                if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.CAT_DUNGEON, out local_str))
                    return false;
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenGoldenCat();
                break;
            case QUEST_SHORTCUT.ADVENT:
                if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.HEROADVENT, out local_str))
                    return false;
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest_DirectClose();
                OpenHeroAdventDungeon();
                break;
            case QUEST_SHORTCUT.ARENA_OFFENSE:
                if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ARENA, out local_str))
                    return false;
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenArena();
                break;
            case QUEST_SHORTCUT.WORLDBOSS:
                if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.WROLD_BOSS, out local_str))
                    return false;
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenWorldBoss();
                break;
            case QUEST_SHORTCUT.PROP:
                if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.PROP_DUNGEON, out local_str))
                    return false;
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenPropDungeon();
                break;
            case QUEST_SHORTCUT.SOUL:
                if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.SOUL_DUNGEON, out local_str))
                    return false;
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenSoulDungeon();
                break;
            case QUEST_SHORTCUT.FRIENDSHIP:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenFriends();
                break;
            case QUEST_SHORTCUT.HERO_FUSION:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest_DirectClose();
                OpenHeroFusionInventory();
                break;
            case QUEST_SHORTCUT.HERO_AWAKE:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest_DirectClose();
                OpenHeroAwakeInventory();
                break;
            case QUEST_SHORTCUT.HERO_TRANS:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest_DirectClose();
                OpenHeroTransInventory();
                break;
            case QUEST_SHORTCUT.HERO_TRANS_FUSION:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest_DirectClose();
                OpenHeroLimitBreakInventory();
                break;
            case QUEST_SHORTCUT.HERO_SUMMON:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenCrystalShop(CrystalShopScript.OpendCondition.Worldmap_ShopFrom,CrystalShopScript.OpenPageType.SUMMON);
                break;
            case QUEST_SHORTCUT.HERO_MIX:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenHeroMix();
                break;
            case QUEST_SHORTCUT.ITEM_FUSION:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest_DirectClose();
                OpenItemInventory();
                break;
            case QUEST_SHORTCUT.ITEM_GRINDER:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest_DirectClose();
                OpenItemGrinderInventory();
                break;
            case QUEST_SHORTCUT.EXAM_HARD:
                if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.TOWER_OF_EXAM, out local_str))
                    return false;
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenTowerOfExam(DUNGEON_DIFFICULTY.HARD);
                break;
            case QUEST_SHORTCUT.EXAM:
                if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.TOWER_OF_EXAM, out local_str))
                    return false;
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenTowerOfExam(DUNGEON_DIFFICULTY.EASY);
                break;
            case QUEST_SHORTCUT.CULVERT:
                if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.TOWER_OF_EXAM, out local_str))
                    return false;
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenCulvert();
                break;
            case QUEST_SHORTCUT.SOUL_EXTRACT:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenSoulExtract();
                break;
            case QUEST_SHORTCUT.GUILDARENA:
                if (UserDataManager.Instance().CAN_GUILDWAR == false)
                {
                    local_str = Localization.Get("Text_QuestShortcut_CannotMoveGuildArena");
                    return false;
                }
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenGuildWar();
                break;
            case QUEST_SHORTCUT.GUILDRAID:
                if (UserDataManager.Instance().CAN_GUILDRAID == false)
                {
                    local_str = Localization.Get("Text_QuestShortcut_CannotMoveGuildRaid");
                    return false;
                }
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenGuildRaid();
                break;
            case QUEST_SHORTCUT.GUERILLA:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenGuerillaDungeon();
                break;
            case QUEST_SHORTCUT.JEWELRY_WORKSHOP:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenCraft(CraftScript.BackTo.Lobby);
                break;
            case QUEST_SHORTCUT.COMBINATION:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenHeroMix();
                break;
            case QUEST_SHORTCUT.RUNE_FUSION:
                if (FestivalFunctions.IsFestivalQuest(category))
                    CloseFestival();
                else
                    CloseQuest();
                OpenRuneInventory();
                break;
            default:
                break;
        }

        local_str = null;
        return true;
    }

    /// <summary>
    /// This and the following panel properties look up their prefab on every read and cache
    /// nothing, so each read follows the prefab manager's current instance for that asset name.
    /// </summary>
    protected EnterStageScript startEnterScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(startEnterAssetName).GetComponent<EnterStageScript>(); }
    }

	/// <summary>
	/// Clones the enter-stage panel and moves the copy to the scene root, giving the caller its own
	/// instance.
	/// </summary>
	public EnterStageScript BuildEnterStageScript()
	{
		GameObject go = UtilFunctions.MakeClone(startEnterScript.gameObject);
		go.transform.parent = null;
		return go.GetComponent<EnterStageScript>();
	}

    protected MailScript mailScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(mailAssetName).GetComponent<MailScript>(); }
    }

    protected WorldInventoryScript inventoryScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(inventoryAssetName).GetComponent<WorldInventoryScript>(); }
    }

    protected GameObject optionPanel
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(optionAssetName); }
    }

    protected GameObject chatPanel
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(chatAssetName); }
    }

    protected StoreScript storeScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(storeAssetName).GetComponent<StoreScript>(); }
    }

    protected PropDungeonScript propScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(propAssetName).GetComponent<PropDungeonScript>(); }
    }

    protected HeroAdventScript heroAdventScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(heroAdventAssetName).GetComponent<HeroAdventScript>(); }
    }

    protected FriendInfoScript friendScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(friendsAssetName).GetComponent<FriendInfoScript>(); }
    }

    protected ArenaScript arenaScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(arenaAssetName).GetComponent<ArenaScript>(); }
    }

    protected QuestInfoScript questScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(questAssetName).GetComponent<QuestInfoScript>(); }
    }

    protected CraftScript craftScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(craftAssetName).GetComponent<CraftScript>(); }
    }
    protected GoldenCatScript goldenCatScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(goldenCatAssetName).GetComponent<GoldenCatScript>(); }
    }
    protected MyInfoPopup myInfoPopup
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(myInfoPopupAssetName).GetComponent<MyInfoPopup>(); }
    }
    protected WorldDropInfoScript worldDropInfoScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(worldDropInfoAssetName).GetComponent<WorldDropInfoScript>(); }
    }
    protected BattleEnterInfoScript battleInfoScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(battleInfoAssetName).GetComponent<BattleEnterInfoScript>(); }
    }
    protected PartyScript partyScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(partyAssetName).GetComponent<PartyScript>(); }
    }
    protected WorldInfoScript worldInfoScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(worldInfoAssetName).GetComponent<WorldInfoScript>(); }
    }
    protected UserForumScript userForumScript { 
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(userForumAssetName).GetComponent<UserForumScript>(); }
    }
    protected ChapterRewardScript chapterRewardScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(chapterRewardAssetName).GetComponent<ChapterRewardScript>();  }
    }
    protected TowerOfExamCulvertScript towerOfExamCulbertScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(culverAssetName).GetComponent<TowerOfExamCulvertScript>(); }
    }
    protected TowerScript towerScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(towerAssetName).GetComponent<TowerScript>();  }
    }
    protected GameObject GuildObject
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(guildObjectAssetName); }
    }


    protected GuildWarLobbyScript guildWarLobbyScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(guildWarLobbyAssetName).GetComponent<GuildWarLobbyScript>(); }
    }

    /// <summary>
    /// Looks through this object's children, including inactive ones, the first time it is read,
    /// and keeps the first GuildWarScript found. Returns null while none exists.
    /// </summary>
    protected GuildWarScript guildWarScript
    {
        get
        {
            if(guildWarScriptObj == null)
            {
                GuildWarScript[] gws = GetComponentsInChildren<GuildWarScript>(true);
                if(gws.Length >= 1)
                {
                    guildWarScriptObj = gws[0];
                }
            }
            return guildWarScriptObj;
        }
    }



    protected HeroMixScript heroMixScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(heroMixAssetName).GetComponent<HeroMixScript>(); }
    }

    protected WorldGachaScript worldGachaScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(worldGachaAssetName).GetComponent<WorldGachaScript>(); }
    }


    protected EventBingoScript bingoScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(bingoAssetName).GetComponent<EventBingoScript>(); }
    }

    protected GuildRaidScript guildRaidScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(guildRaidAssetName).GetComponent<GuildRaidScript>(); }
    }

    protected GuildForumScript guildForumScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(guildForumAssetName).GetComponent<GuildForumScript>(); }
    }

	protected CostumeShopScript costumeShopScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(costumeShopAssetName).GetComponent<CostumeShopScript>(); }
    }

    protected WorldBossScript worldBossScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(worldBossAssetName).GetComponent<WorldBossScript>(); }
    }

	protected FestivalEventScript festvialScript
	{
		get { return UtilFunctions.GetPrefabLoadManager().GetAsset(festivalAssetName).GetComponent<FestivalEventScript>();  }
	}

    protected EventChallenge.EventChallengeScript eventChallengeScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(eventEventChallenge).GetComponent<EventChallenge.EventChallengeScript>(); }
    }

    protected EventLuckyNumberScript eventBoardScript
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(eventEventBoard).GetComponent<EventLuckyNumberScript>(); }
    }

    protected GameObject WorldMap
    {
        get { return UtilFunctions.GetPrefabLoadManager().GetAsset(worldMapAssetName); }
    }

    /// <summary>
    /// Clears every panel named in the list through UtilFunctions.ClearObject, skipping null or
    /// empty names.
    /// </summary>
    public void ClearObjects()
    {
        string[] removeList = {

            startEnterAssetName,
            mailAssetName,
            inventoryAssetName,
            optionAssetName,
            chatAssetName,
            storeAssetName,
            propAssetName,
            heroAdventAssetName,
            friendsAssetName,
            arenaAssetName,
            questAssetName,
            craftAssetName,
            goldenCatAssetName,
            myInfoPopupAssetName,
            worldDropInfoAssetName,
            battleInfoAssetName,
            partyAssetName,
            worldInfoAssetName,
            userForumAssetName,
            chapterRewardAssetName,
            culverAssetName,
            towerAssetName,
            guildObjectAssetName,
            guildWarLobbyAssetName,
            heroMixAssetName,
            guildRaidAssetName,
            costumeShopAssetName,
            worldMapAssetName,
            worldBossAssetName,
            festivalAssetName,
            bingoAssetName,
        };

        PrefabLoadManager pm = UtilFunctions.GetPrefabLoadManager();
        for (int i = 0; i < removeList.Length; ++i)
        {
            string name = removeList[i];
            if (!string.IsNullOrEmpty(name))
            {
                UtilFunctions.ClearObject(name);
            }
        }
    }

    /// <summary>
    /// BroadcastMessage reaches every component on the object and its children, so each tween under
    /// it restarts from the beginning and plays forward.
    /// </summary>
    private void PlayTweens(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }
        obj.BroadcastMessage("ResetToBeginning");
        obj.BroadcastMessage("PlayForward");
    }

    private void PlayReverseTweens(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }
        obj.BroadcastMessage("PlayReverse");
    }

    /// <summary>
    /// Opens the shop submenu without a fade, replays its tweens, hides the portrait, sends the
    /// shop tutorial event and initializes the guide markers again.
    /// </summary>
    public void OpenShopSubMenu(GameObject Button = null)
    {
        currentMenu = ECurrentMenu.Shop;
        if (ShopSubMenu != null && ShopSubMenu.activeSelf == false)
        {
            UILoadManager.Instance().Open(ShopSubMenu);
        }
        currentSubMenus = ShopSubMenu;
        PlayTweens(currentSubMenus);

        myInfoScript.SendMessage("TogglePortrait", false);

        UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_SHOP_SUBMENU_OPEN);
        SubmenuScript submenuScript = DungeonSubMenus.GetComponentInParent<SubmenuScript>();
        if(submenuScript)
            submenuScript.Initialize();

        TutorialGuildMakerInit();
    }

    /// <summary>
    /// With the ETC lock on and a button making the call, only a tooltip appears. From town the
    /// screen fades out before ShowDungeonSubMenu runs. From other screens, which have already
    /// faded out, it shows immediately.
    /// </summary>
    public void OpenDungeonSubMenu(GameObject Button = null)
    {
        string l_lockStr;
        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_lockStr)
           && Button != null){
            UtilFunctions.CreateTooltipBox(Button.transform.position,l_lockStr, false, false, 0,1.0f, 5.0f);
            return;
        }
        
        if (currentMenu != ECurrentMenu.Town)
        {
            currentMenu = ECurrentMenu.Dungeon;
            ShowDungeonSubMenu();
        }
        else
        {
            currentMenu = ECurrentMenu.Dungeon;
            StartFading(true, "ShowDungeonSubMenu");
        }

        UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_DUNGEON);
        SubmenuScript submenuScript = DungeonSubMenus.GetComponentInParent<SubmenuScript>();
        if(submenuScript)
            submenuScript.Initialize();

    }

    /// <summary>
    /// Fades out and then runs SwitchDungeonSubMenuToMap by name.
    /// </summary>
    public void CloseDungeonSubMenu()
    {
        StartFading(true, "SwitchDungeonSubMenuToMap");
    }

    private void SwitchDungeonSubMenuToMap()
    {
        StartFading(false, null);
        myInfoScript.gameObject.SetActive(true);
        CloseSubMenu();
    }

    /// <summary>
    /// Fades in, opens the dungeon submenu if it is hidden, records it as current, and hides the
    /// portrait and the bottom and middle menus.
    /// </summary>
    private void ShowDungeonSubMenu()
    {
        StartFading(false, null);
        if (DungeonSubMenus != null && DungeonSubMenus.activeSelf == false)
        {
            UILoadManager.Instance().Open(DungeonSubMenus);
        }
        currentSubMenus = DungeonSubMenus;
        myInfoScript.SendMessage("TogglePortrait", false);

        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
    }

    /// <summary>
    /// Unchecks every active toggle under the dungeon submenu, so none stays on when the screen
    /// changes.
    /// </summary>
    private void CloseDungeonToolTip()
    {
        var toggleList = DungeonSubMenus.GetComponentsInChildren<UIToggle>();
        foreach(UIToggle tog in toggleList)
        {
            if(tog.value)
            {
                tog.value = false;
            }
        }
    }

    /// <summary>
    /// The dungeon submenu fades out before returning to town. Any other submenu switches at once.
    /// </summary>
    public void CloseSubMenu()
    {
        if (currentSubMenus == DungeonSubMenus)
        {
            StartFading(true, "SwitchSubMenuToShowTownMap");
        }
        else
        {
            SwitchSubMenuToShowTownMap();
        }
    }

    /// <summary>
    /// Closes the current submenu, brings the town menus and portrait back, shows the town and
    /// refreshes the badges.
    /// </summary>
    public void SwitchSubMenuToShowTownMap()
    {
        CloseDungeonToolTip();
        if (currentSubMenus != null)
        {
            UILoadManager.Instance().Close(currentSubMenus);
        }
        currentSubMenus = null;
        myInfoScript.SendMessage("TogglePortrait", true);
        bottomLeftMenu.SetActive(true);
        SetMiddleMenu(true);
        ShowTownMap();

        UpdateNotifies();
    }

    /// <summary>
    /// Opens the summon page of the crystal shop and hides the town hero models and the portrait.
    /// </summary>
    public void OpenSummonHero()
    {
        currentMenu = ECurrentMenu.Summon;
        StartFading(false, null);


        CrystalShopPanel.Initialize(CrystalShopScript.OpendCondition.Result_DefeatPanelFrom,CrystalShopScript.OpenPageType.SUMMON);
        hero_positions[0].transform.parent.gameObject.SetActive(false);
        myInfoScript.SendMessage("TogglePortrait", false);
    }

    /// <summary>
    /// Shows the hero models and portrait again before returning to town.
    /// </summary>
    public void CloseSummonHero()
    {
        myInfoScript.SendMessage("TogglePortrait", true);
        hero_positions[0].transform.parent.gameObject.SetActive(true);
        ReturnMap();
    }

    /// <summary>
    /// Closes all panels and opens the hero inventory, for a summon that filled the hero slots.
    /// </summary>
    public void CloseSummonHeroToInventroy()
    {
        UILoadManager.Instance().AllClose();
        myInfoScript.SendMessage("TogglePortrait", true);

        OnOpenHeroInventory();
    }

    /// <summary>
    /// While the ETC lock is on, a tooltip appears at the Store tab of the shop submenu. Otherwise
    /// it fades out and invokes ShowStore.
    /// </summary>
    public void OpenStore()
    {
        string l_lockStr;
        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_lockStr)){
            Transform tabBtn = ShopSubMenu.transform.FindChild("SubMenuShopContainer").FindChild("Store");
            UtilFunctions.CreateTooltipBox(tabBtn.transform.position,l_lockStr, false, false, 0,1.0f, 5.0f);
            return;
        }
        
        currentMenu = ECurrentMenu.Store;

        StartFading(true, "ShowStore");
    }

    /// <summary>
    /// Fades in and opens and initializes the store with the town menus and portrait hidden.
    /// </summary>
    private void ShowStore()
    {
        StartFading(false, null);

        UILoadManager.Instance().Open(storeScript.gameObject);
        storeScript.Initialize();

        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
        myInfoScript.SendMessage("TogglePortrait", false);

        if (PlayerPrefsScript.GetInt("Tutor_Basic", 0) == 1) PlayerPrefsScript.SetInt("Tutor_Basic", 1);

    }

    public void CloseStore()
    {
        StartFading(true, "SwitchStoreToMap");
    }

    /// <summary>
    /// Leaves the store for an inventory. It closes the store, returns to town, and opens and then
    /// closes the shop submenu. It then opens the hero inventory if heroes are full, otherwise the
    /// item inventory if items are full, and frees the store prefab.
    /// </summary>
    public void CloseStoreToInventroy()
    {

        UILoadManager.Instance().Close(storeScript.gameObject);
        bottomLeftMenu.SetActive(true);
        SetMiddleMenu(true);
        ReturnMap();
        myInfoScript.SendMessage("TogglePortrait", true);
        OpenShopSubMenu();
        hero_positions[0].transform.parent.gameObject.SetActive(true);

        CloseSubMenu();

        if (UserDataManager.Instance().HasHeroFull == true)
        {
            OnOpenHeroInventory();
        }
        else if(UserDataManager.Instance().HasItemFull == true)
        {
            OpenItemInventory();
        }
        UtilFunctions.GetPrefabLoadManager().Release(storeAssetName);
    }

    /// <summary>
    /// Invoked by CloseStore after the fade. It closes and frees the store and goes back to the
    /// shop submenu in town.
    /// </summary>
    private void SwitchStoreToMap()
    {
        UILoadManager.Instance().Close(storeScript.gameObject);
        bottomLeftMenu.SetActive(true);
        SetMiddleMenu(true);
        myInfoScript.SendMessage("TogglePortrait", true);
        ReturnMap();
        OpenShopSubMenu();
        UtilFunctions.GetPrefabLoadManager().Release(storeAssetName);
    }

    /// <summary>
    /// The prop, guerilla and soul screens share one panel, which Initialize sets to the matching
    /// world type.
    /// </summary>
    public void OpenPropDungeon()
    {
        StartFading(true, "ShowPropDungeon");
    }

    public void CloseEventDungeon()
    {
        StartFading(true, "SwitchEventDungeonToMap");
    }

    /// <summary>
    /// Prop and soul go back to the dungeon submenu, guerilla to town, and advent closes its own
    /// panel and goes to town. Both the prop and advent prefabs are released whichever screen was
    /// open.
    /// </summary>
    private void SwitchEventDungeonToMap()
    {
        StartFading(false, null);
        UILoadManager.Instance().Close(propScript.gameObject);
        if (currentMenu == ECurrentMenu.PropDungeon || currentMenu == ECurrentMenu.Soul)
        {
            OpenDungeonSubMenu();
        }
        else if (currentMenu == ECurrentMenu.Guerilla)
        {
            ReturnMap();
        }
        else if (currentMenu == ECurrentMenu.HeroAdvent)
        {
            UILoadManager.Instance().Close(heroAdventScript.gameObject);
            ReturnMap();
        }
        UtilFunctions.GetPrefabLoadManager().Release(propAssetName);
        UtilFunctions.GetPrefabLoadManager().Release(heroAdventAssetName);
    }

    /// <summary>
    /// Fades in, closes the dungeon submenu, opens the shared panel for the prop world and hides
    /// the town menus.
    /// </summary>
    private void ShowPropDungeon()
    {
        currentMenu = ECurrentMenu.PropDungeon;
        StartFading(false, null);
        if (DungeonSubMenus != null)
        {
            UILoadManager.Instance().Close(DungeonSubMenus);
        }
        UILoadManager.Instance().Open(propScript.gameObject);
        propScript.Initialize(WORLD_TYPE.PROP);
        CloseDungeonToolTip();
        myInfoScript.SendMessage("TogglePortrait", false);
        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
    }

    /// <summary>
    /// While guerilla dungeons are locked, a tooltip appears at the middle menu. Otherwise it fades
    /// out and invokes ShowGuerillaDungeon.
    /// </summary>
    public void OpenGuerillaDungeon()
    {
        string l_str = string.Empty;
        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.GUERILLA_DUNGEON, out l_str)){
            UtilFunctions.CreateTooltipBox(middleMenu.transform.position, l_str, false,false,0,1.0f, 5.0f);
            return;
        }
        currentMenu = ECurrentMenu.Guerilla;

        StartFading(true, "ShowGuerillaDungeon");
    }

    private void ShowGuerillaDungeon()
    {
        currentMenu = ECurrentMenu.Guerilla;
        StartFading(false, null);
        SetMiddleMenu(false);
        UILoadManager.Instance().Open(propScript.gameObject);
        propScript.Initialize(WORLD_TYPE.GUERILLA);
        myInfoScript.SendMessage("TogglePortrait", false);
        bottomLeftMenu.SetActive(false);
    }

    /// <summary>
    /// While hero advent is locked, a tooltip appears at the middle menu. Otherwise it fades out
    /// and invokes ShowHeroAdventDungeon.
    /// </summary>
    public void OpenHeroAdventDungeon()
    {
        string l_str = string.Empty;
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.HEROADVENT, out l_str))
        {
            UtilFunctions.CreateTooltipBox(middleMenu.transform.position, l_str, false, false, 0, 1.0f, 5.0f);
            return;
        }
        currentMenu = ECurrentMenu.HeroAdvent;
        
        StartFading(true, "ShowHeroAdventDungeon");
    }

    private void ShowHeroAdventDungeon()
    {
        currentMenu = ECurrentMenu.HeroAdvent;
        StartFading(false, null);
        // Switches the portrait to its advent expression before the panel opens.
        myInfoScript.SetAdventExpression();
        SetMiddleMenu(false);
        UILoadManager.Instance().Open(heroAdventScript.gameObject);
        heroAdventScript.Initialize();
        myInfoScript.SendMessage("TogglePortrait", false);

        bottomLeftMenu.SetActive(false);
    }

    public void OpenSoulDungeon()
    {
        currentMenu = ECurrentMenu.Soul;
        StartFading(true, "ShowSoulDungeon");
    }

    /// <summary>
    /// Same steps as ShowPropDungeon, for the soul world.
    /// </summary>
    private void ShowSoulDungeon()
    {
        currentMenu = ECurrentMenu.Soul;
        StartFading(false, null);
        if (DungeonSubMenus != null)
        {
            UILoadManager.Instance().Close(DungeonSubMenus);
        }
        UILoadManager.Instance().Open(propScript.gameObject);
        propScript.Initialize(WORLD_TYPE.SOUL);
        CloseDungeonToolTip();
        this.myInfoScript.SendMessage("TogglePortrait", false);
        this.bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
    }

    /// <summary>
    /// Opens the soul page of the crystal shop directly, with no fade and no menu change.
    /// </summary>
    public void OpenSoulShop()
    {
        CrystalShopPanel.Initialize(CrystalShopScript.OpendCondition.ETC, CrystalShopScript.OpenPageType.SOUL);
    }

    /// <summary>
    /// Stores the difficulty for ShowTowerOfExam, because the invoked method takes no arguments.
    /// </summary>
    public void OpenTowerOfExam(DUNGEON_DIFFICULTY difficulty = DUNGEON_DIFFICULTY.EASY)
    {
        TowerOfExamDifficulty = difficulty;
        currentMenu = ECurrentMenu.TowerOfExam;
        StartFading(true, "ShowTowerOfExam");
    }

    public void CloseTowerOfExam()
    {
        StartFading(true, "SwitchTowerOfExamToMap");
    }

    /// <summary>
    /// Hides the town while the tower panel is open. SwitchTowerOfExamToMap shows the town again.
    /// </summary>
    private void ShowTowerOfExam()
    {
        currentMenu = ECurrentMenu.TowerOfExam;
        StartFading(false, null);
        if (DungeonSubMenus != null)
        {
            UILoadManager.Instance().Close(DungeonSubMenus);
        }
        if (towerScript)
        {
            UILoadManager.Instance().Open(towerScript.gameObject);
            TownMap.gameObject.SetActive(false);
            towerScript.Initialize(TowerOfExamDifficulty);
        }
        CloseDungeonToolTip();
        myInfoScript.SendMessage("TogglePortrait", false);
        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
    }

    /// <summary>
    /// Closes the tower, shows the town and portrait, returns to the dungeon submenu and frees the
    /// tower prefab.
    /// </summary>
    private void SwitchTowerOfExamToMap()
    {
        StartFading(false, null);
        if (towerScript)
        {
            UILoadManager.Instance().Close(towerScript.gameObject);
            TownMap.gameObject.SetActive(true);
        }
        myInfoScript.SendMessage("TogglePortrait", true);
        OpenDungeonSubMenu();

        UtilFunctions.GetPrefabLoadManager().Release(towerAssetName);
    }

    public void OpenCulvert()
    {
        currentMenu = ECurrentMenu.Culvert;
        StartFading(true, "ShowCulvert");
    }

    public void CloseCulvert()
    {
        StartFading(true, "SwitchCulvertToMap");
    }

    /// <summary>
    /// Fades in, closes the dungeon submenu, opens and initializes the culvert panel if it
    /// resolves, and hides the town menus.
    /// </summary>
    private void ShowCulvert()
    {
        currentMenu = ECurrentMenu.Culvert;
        StartFading(false, null);
        if (DungeonSubMenus != null)
        {
            UILoadManager.Instance().Close(DungeonSubMenus);
        }
        if (towerOfExamCulbertScript)
        {
            UILoadManager.Instance().Open(towerOfExamCulbertScript.gameObject);
            towerOfExamCulbertScript.Initialize();
        }
        CloseDungeonToolTip();
        myInfoScript.SendMessage("TogglePortrait", false);
        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
    }

    private void SwitchCulvertToMap()
    {
        StartFading(false, null);
        if (towerOfExamCulbertScript)
        {
            UILoadManager.Instance().Close(towerOfExamCulbertScript.gameObject);
        }
        myInfoScript.SendMessage("TogglePortrait", true);
        OpenDungeonSubMenu();

        UtilFunctions.GetPrefabLoadManager().Release(culverAssetName);
    }

    /// <summary>
    /// While the ETC lock is on, a tooltip appears at the friend lock badge. Otherwise the friend
    /// panel opens without a fade-out.
    /// </summary>
    public void OpenFriends()
    {
        string l_str;
        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_str))
        {
            UtilFunctions.CreateTooltipBox(friendLockIcon.transform.position, l_str, false, false, 0, 1.0f, 5.0f);
        }
        else{
            currentMenu = ECurrentMenu.Friend;
            
            ShowFriend();
        }
    }

    /// <summary>
    /// The friend badge goes out only when no new friend event remains.
    /// </summary>
    public void CloseFriends()
    {
		if (FriendNotify)
		{
			UserDataManager _mgr = UserDataManager.Instance();
			if (_mgr.hasNewFriendEvent == false)
			{
				FriendNotify.SetActive(false);
			}
		}
		SwitchFriendToMap();
    }

    private void ShowFriend()
    {
        StartFading(false, null);
        UILoadManager.Instance().Open(friendScript.gameObject);
        friendScript.Initialize();
        myInfoScript.SendMessage("TogglePortrait", false);
    }

    /// <summary>
    /// Clears the list entries before closing and freeing the friend panel.
    /// </summary>
    private void SwitchFriendToMap()
    {
        friendScript.ClearElement();
        UILoadManager.Instance().Close(friendScript.gameObject);
        ReturnMap();
        myInfoScript.SendMessage("TogglePortrait", true);

        UtilFunctions.GetPrefabLoadManager().Release(friendsAssetName);
    }

    public void OpenArena()
    {
        StartFading(true, "ShowArena");
    }

    public void CloseArena()
    {
        StartFading(true, "SwitchArenaToMap");
    }

    public void OpenArenaOppenentDeck()
    {
        arenaScript.OpenOpponentBattleDeckInfo();
    }

    /// <summary>
    /// Shows the opponent's defence deck only when the guild war panel and its deck view both
    /// exist.
    /// </summary>
    public void OpenGuildArenaOppenentDeck()
    {
        if(guildWarScript != null && guildWarScript.defenceDeckScript != null)
        {
            guildWarScript.defenceDeckScript.ShowOpponentDefenceDeckInfo();
        }
    }

    /// <summary>
    /// Fades in, closes the dungeon submenu, opens the arena and shows the arena cost on the info
    /// bar instead of the portrait.
    /// </summary>
    private void ShowArena()
    {
        currentMenu = ECurrentMenu.Arena;
        StartFading(false, null);
        if (DungeonSubMenus != null)
        {
            UILoadManager.Instance().Close(DungeonSubMenus);
        }
        UILoadManager.Instance().Open(arenaScript.gameObject);
        arenaScript.Initialize(false);
        CloseDungeonToolTip();
        myInfoScript.SendMessage("ToggleArenaCost", true);
        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
    }

    /// <summary>
    /// Hides the arena cost again, returns to the dungeon submenu and frees the arena prefab.
    /// </summary>
    private void SwitchArenaToMap()
    {
        StartFading(false, null);
        UILoadManager.Instance().Close(arenaScript.gameObject);
        myInfoScript.SendMessage("ToggleArenaCost", false);
        OpenDungeonSubMenu();

        UtilFunctions.GetPrefabLoadManager().Release(arenaAssetName);
    }

    /// <summary>
    /// With the ETC lock on and a button making the call, only a tooltip appears. Otherwise any
    /// submenu closes and the quest panel opens.
    /// </summary>
    public void OpenQuest(GameObject Button = null)
    {
        string l_str;
        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_str)
            && Button != null){
            UtilFunctions.CreateTooltipBox(Button.transform.position,l_str, false, false, 0,1.0f, 5.0f);
            return;
        }

        CloseSubMenu();
        currentMenu = ECurrentMenu.Quest;
        ShowQuest();
    }

    public void CloseQuest()
    {
        SwitchQuestToMap();
    }

    /// <summary>
    /// Closes and frees the quest panel without returning to town, for shortcuts whose target
    /// handles the screen itself.
    /// </summary>
    public void CloseQuest_DirectClose()
    {
        UILoadManager.Instance().Close(questScript.gameObject);
        UtilFunctions.GetPrefabLoadManager().Release(questAssetName);
    }
    private void ShowQuest()
    {
        currentMenu = ECurrentMenu.Quest;
        StartFading(false, null);
        UILoadManager.Instance().Open(questScript.gameObject);
        questScript.Initialize();
        myInfoScript.SendMessage("TogglePortrait", false);
    }

    /// <summary>
    /// The portrait comes back only when one back button remains. The town is shown again unless
    /// the friend panel is still open under the quest panel.
    /// </summary>
    private void SwitchQuestToMap()
    {
        UILoadManager.Instance().Close(questScript.gameObject);
        if(BackBtnComponent.BackBtnsCount() == 1)
        {
            myInfoScript.SendMessage("TogglePortrait", true);
        }
        
        if (UtilFunctions.GetPrefabLoadManager().IsInstantiate(friendsAssetName))
        {
            if (friendScript.gameObject.activeSelf == false)
                ReturnMap();
        }
        else
            ReturnMap();

        UtilFunctions.GetPrefabLoadManager().Release(questAssetName);
    }

    /// <summary>
    /// Marks the festival open, fades in, opens the panel on the current festival category (NONE
    /// without festival info), focuses the queued quest id and then resets it.
    /// </summary>
    public void OpenFestival(bool fromCompletePopUp)
    {
        IsActivedFestivalObj = true;

        StartFading(false, null);
        UILoadManager.Instance().Open(festvialScript.gameObject, true);
        UserDataManager userData = UserDataManager.Instance();
        if (userData.FESTIVAL_INFO != null)
        {
            this.festvialScript.OpenedFestivalCategory = userData.FESTIVAL_INFO.CurrentFestivalCategory;
        }
        else
        {
            this.festvialScript.OpenedFestivalCategory = QUEST_CATEGORY.NONE;
        }

        festvialScript.Initialize(this.FestivalQuestId);
        this.FestivalQuestId = -1;

        myInfoScript.SendMessage("TogglePortrait", false);

    }
    /// <summary>
    /// Clears the static flag so ShowTownMapProcess stops reopening the festival.
    /// </summary>
    public void CloseFestival()
    {
        IsActivedFestivalObj = false;
        UILoadManager.Instance().Close(festvialScript.gameObject);
        UtilFunctions.GetPrefabLoadManager().Release(festivalAssetName);
    }
    /// <summary>
    /// Closes and frees the festival panel but leaves IsActivedFestivalObj as it is.
    /// </summary>
    public void SwitchFestivalToMap()
    {
        UILoadManager.Instance().Close(festvialScript.gameObject);
        if(BackBtnComponent.BackBtnsCount() == 1)
        {
            myInfoScript.SendMessage("TogglePortrait", true);
        }
        
        UtilFunctions.GetPrefabLoadManager().Release(festivalAssetName);
    }

    /// <summary>
    /// While the ETC lock is on, a tooltip appears at the shop submenu's Craft tab. Otherwise the
    /// return target and awake hero go into CraftScript's statics, the screen fades out and
    /// ShowCraft is invoked.
    /// </summary>
    public void OpenCraft(CraftScript.BackTo backTo = CraftScript.BackTo.Lobby, long awakeHeroTargetUID = -1)
    {
        string l_str;
        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_str)
           ){
            Transform tabBtn = ShopSubMenu.transform.FindChild("SubMenuShopContainer").FindChild("Craft");
            UtilFunctions.CreateTooltipBox(tabBtn.transform.position,l_str, false, true,0,1.0f, 5.0f);
            return;
        }
            
        CraftScript.backTo = backTo;
        CraftScript.awakeHeroTargetUID = awakeHeroTargetUID;

        currentMenu = ECurrentMenu.Craft;
        StartFading(true, "ShowCraft");
    }

    public void ShowCraft()
    {
        StartFading(false, null);
        UILoadManager.Instance().Open(craftScript.gameObject);
        craftScript.Initialize(CraftScript.Menu.CRAFT);

        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
        myInfoScript.SendMessage("TogglePortrait", false);
    }

    public void CloseCraft()
    {
        StartFading(true, "SwitchCraftToMap");
    }

    /// <summary>
    /// Returns to the shop submenu only when craft was opened from the lobby, then resets the
    /// statics to Lobby and 0 so the next opening starts clean.
    /// </summary>
    public void SwitchCraftToMap()
    {
        UILoadManager.Instance().Close(craftScript.gameObject);
        bottomLeftMenu.SetActive(true);
        SetMiddleMenu(true);
        ReturnMap();
        myInfoScript.SendMessage("TogglePortrait", true);
        if (CraftScript.backTo == CraftScript.BackTo.Lobby)
        {
            OpenShopSubMenu();
        }

        CraftScript.backTo = CraftScript.BackTo.Lobby;
        CraftScript.awakeHeroTargetUID = 0;

        UtilFunctions.GetPrefabLoadManager().Release(craftAssetName);
    }

    /// <summary>
    /// Same entry as OpenCraft, but always with the lobby as return target and no awake hero, then
    /// it opens the soul extract menu.
    /// </summary>
    public void OpenSoulExtract()
    {
        string l_str;
        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_str)
           ){
            Transform tabBtn = ShopSubMenu.transform.FindChild("SubMenuShopContainer").FindChild("Craft");
            UtilFunctions.CreateTooltipBox(tabBtn.transform.position,l_str, false, true,0,1.0f, 5.0f);
            return;
        }

        CraftScript.backTo = CraftScript.BackTo.Lobby;
        CraftScript.awakeHeroTargetUID = 0;

        currentMenu = ECurrentMenu.Craft;
        StartFading(true, "ShowSoulExtract");
    }

    public void ShowSoulExtract()
    {
        StartFading(false, null);
        UILoadManager.Instance().Open(craftScript.gameObject);
        craftScript.Initialize(CraftScript.Menu.SOUL_EXTRACT);

        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
        myInfoScript.SendMessage("TogglePortrait", false);
    }

    public void OpenGoldenCat()
    {
        StartFading(true, "ShowGoldenCat");
    }

    /// <summary>
    /// Fades in, closes the dungeon submenu, opens the golden cat panel and shows its cost on the
    /// info bar.
    /// </summary>
    public void ShowGoldenCat()
    {
        currentMenu = ECurrentMenu.GoldenCat;
        StartFading(false, null);
        if (DungeonSubMenus != null)
        {
            UILoadManager.Instance().Close(DungeonSubMenus);
        }
        UILoadManager.Instance().Open(goldenCatScript.gameObject);
        goldenCatScript.Initialize();
        CloseDungeonToolTip();
        myInfoScript.SendMessage("ToggleGoldenCatCost", true);
        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
    }

    public void CloseGoldenCat()
    {
        StartFading(true, "SwitchGoldenCatToMap");
    }

    public void SwitchGoldenCatToMap()
    {
        StartFading(false, null);
        UILoadManager.Instance().Close(goldenCatScript.gameObject);
        myInfoScript.SendMessage("ToggleGoldenCatCost", false);
        OpenDungeonSubMenu();

        UtilFunctions.GetPrefabLoadManager().Release(goldenCatAssetName);
    }

    /// <summary>
    /// Creates the crystal shop panel the first time it is read and reuses it afterwards.
    /// </summary>
    public CrystalShopScript CrystalShopPanel
    {
        get{
            if(CrystalShopPanelScript == null){
                CrystalShopPanelScript = UtilFunctions.CreateCrystalShopPanel().GetComponent<CrystalShopScript>();
            }
            return CrystalShopPanelScript;
        }
    }

    protected CrystalShopScript CrystalShopPanelScript;
    /// <summary>
    /// Does nothing while the panel is already showing, so it is not initialized twice.
    /// </summary>
    public void OpenCrystalShop(CrystalShopScript.OpendCondition openCondition = CrystalShopScript.OpendCondition.Worldmap_ShopFrom,CrystalShopScript.OpenPageType openType = CrystalShopScript.OpenPageType.Default  ){

        if (CrystalShopPanel.gameObject.activeSelf) return;
        
        CrystalShopPanel.Initialize(openCondition,openType);
        
        myInfoScript.SendMessage("TogglePortrait", false);
    }

    /// <summary>
    /// Does nothing in visit mode or while the popup is already open. With the ETC lock on and a
    /// button making the call, only a tooltip appears.
    /// </summary>
    public void OpenMyInfoPopup(GameObject Portriatbtn = null)
    {
        
        if (bVisitOtherUserMode)
        {
            return;
        }

        string l_lockStr;
        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_lockStr)
            && Portriatbtn != null){
            UtilFunctions.CreateTooltipBox(Portriatbtn.transform.position, l_lockStr, true,false,0,1.0f, 5.0f);
            return;
        }
        
        if (myInfoPopup.gameObject.activeSelf)
            return;

        UILoadManager.Instance().Open(myInfoPopup.gameObject);

        myInfoPopup.Initialize();
    }

    public void CloseMyInfoPopup()
    {
        UILoadManager.Instance().Close(myInfoPopup.gameObject);

        UtilFunctions.GetPrefabLoadManager().Release(myInfoPopupAssetName);
    }

    /// <summary>
    /// Opens drop info for the world, act and difficulty shown in the world info. While it is open,
    /// the world map is told to ignore input.
    /// </summary>
    public void OpenWorldDropInfo()
    {
        UILoadManager.Instance().Open(worldDropInfoScript.gameObject);
        worldDropInfoScript.Initialize(worldInfoScript.WORLD, worldInfoScript.ACT, worldInfoScript.DIFFICULT);
        WorldMap.BroadcastMessage("OnNoInput",true,SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Gives input back to the world map before freeing the drop info prefab.
    /// </summary>
    public void CloseWorldDropInfo()
    {
        UILoadManager.Instance().Close(worldDropInfoScript.gameObject);
        WorldMap.BroadcastMessage("OnNoInput", false, SendMessageOptions.DontRequireReceiver);
        UtilFunctions.GetPrefabLoadManager().Release(worldDropInfoAssetName);
    }

    /// <summary>
    /// While the ETC lock is on, a tooltip appears at the shop submenu's Craft tab. Otherwise it
    /// fades out and invokes ShowHeroMix.
    /// </summary>
    public void OpenHeroMix()
    {
        string l_lockStr;
        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_lockStr)){
            Transform tabBtn = ShopSubMenu.transform.FindChild("SubMenuShopContainer").FindChild("Craft");
            UtilFunctions.CreateTooltipBox(tabBtn.transform.position,l_lockStr, false, true,0,1.0f, 5.0f);
            return;
        }

        currentMenu = ECurrentMenu.HeroMix;
        StartFading(true, "ShowHeroMix");
    }

    public void ShowHeroMix()
    {
        StartFading(false, null);
        UILoadManager.Instance().Open(heroMixScript.gameObject);
        heroMixScript.Initialize();

        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
        myInfoScript.SendMessage("TogglePortrait", false);
    }

    public void CloseHeroMix()
    {
        StartFading(true, "SwitchHeroMixToMap");
    }

    /// <summary>
    /// Closes and frees the hero mix panel, returns to town and reopens the shop submenu.
    /// </summary>
    public void SwitchHeroMixToMap()
    {
        UILoadManager.Instance().Close(heroMixScript.gameObject);
        bottomLeftMenu.SetActive(true);
        SetMiddleMenu(true);
        ReturnMap();
        myInfoScript.SendMessage("TogglePortrait", true);
        OpenShopSubMenu();
        UtilFunctions.GetPrefabLoadManager().Release(heroMixAssetName);
    }

    /// <summary>
    /// While the ETC lock is on, a tooltip appears at the WorldGacha tab. Otherwise it fades out
    /// and invokes ShowWorldGacha.
    /// </summary>
    public void OpenWorldGacha()
    {
        string l_lockStr;
        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out l_lockStr)){
            Transform tabBtn = ShopSubMenu.transform.FindChild("SubMenuShopContainer").FindChild("WorldGacha");
            UtilFunctions.CreateTooltipBox(tabBtn.transform.position,l_lockStr, false, true,0,1.0f, 5.0f);
            return;
        }

        currentMenu = ECurrentMenu.WorldGacha;
        StartFading(true, "ShowWorldGacha");
    }

    public void ShowWorldGacha()
    {
        StartFading(false, null);
        UILoadManager.Instance().Open(worldGachaScript.gameObject);
        worldGachaScript.Initialize();

        bottomLeftMenu.SetActive(false);
        SetMiddleMenu(false);
        myInfoScript.SendMessage("TogglePortrait", false);
    }

    public void CloseWorldGacha()
    {
        StartFading(true, "SwitchWorldGachaToMap");
    }

    public void SwitchWorldGachaToMap()
    {
        UILoadManager.Instance().Close(worldGachaScript.gameObject);
        bottomLeftMenu.SetActive(true);
        SetMiddleMenu(true);
        ReturnMap();
        myInfoScript.SendMessage("TogglePortrait", true);
        OpenShopSubMenu();
        UtilFunctions.GetPrefabLoadManager().Release(worldGachaAssetName);
    }

    public void OpenBingo()
    {
        currentMenu = ECurrentMenu.EventBingo;
        StartFading(true, "ShowBingo");
    }

    /// <summary>
    /// The bingo panel always shows the event opened last.
    /// </summary>
    public void ShowBingo()
    {
        StartFading(false, null);
        UILoadManager.Instance().Open(bingoScript.gameObject);
		this.bingoScript.SelectedEventID = EventUtility.LatestOpenEventID;
        bingoScript.Initialize();

        SetMiddleMenu(false);
        myInfoScript.SendMessage("TogglePortrait", false);
    }

    public void CloseBingo()
    {
        StartFading(true, "SwitchBingoToMap");
    }

    /// <summary>
    /// Returns to town and closes any submenu before freeing the bingo prefab.
    /// </summary>
    public void SwitchBingoToMap()
    {
        UILoadManager.Instance().Close(bingoScript.gameObject);

        SetMiddleMenu(true);
        ReturnMap();
        this.CloseSubMenu();
        myInfoScript.SendMessage("TogglePortrait", true);
        UtilFunctions.GetPrefabLoadManager().Release(bingoAssetName);
    }

    /// <summary>
    /// Closes and frees bingo without touching the town, for exits that lead elsewhere.
    /// </summary>
    public void SwitchBingoToWorldMap()
    {
        UILoadManager.Instance().Close(bingoScript.gameObject);
        UtilFunctions.GetPrefabLoadManager().Release(bingoAssetName);
    }
    
    public void OpenEventChallenge()
    {
        currentMenu = ECurrentMenu.EventChallenge;
        StartFading(true, "ShowEventChallenge");
    }
    public void ShowEventChallenge()
    {
        StartFading(false, null);
        UILoadManager.Instance().Open(eventChallengeScript.gameObject);
        // Challenge passes its kind twice, because only one kind applies to it.
        this.eventChallengeScript.Open(OpenEventIDOf(EVENT_KIND.CHALLENGE, EVENT_KIND.CHALLENGE));

        SetMiddleMenu(false);
        myInfoScript.SendMessage("TogglePortrait", false);
    }
    /// <summary>
    /// The event an event screen shows: the one EventOpen opened last when it is of the screen's kind, else (the
    /// screen opened from the lobby's menu while another event is in front) the first open event of that kind.
    /// </summary>
    static string OpenEventIDOf(EVENT_KIND kind, EVENT_KIND otherKind)
    {
        // Example: with a BOARD_REPEAT event opened last, the board screen shows it. With a bingo
        // event opened last, the first active BOARD or BOARD_REPEAT event is used. With none
        // active, the last opened id is passed as is.
        EventInfoData latest = GameDataTable.Instance().GetEventInfoData(EventUtility.LatestOpenEventID);
        if (latest != null && (latest.EventKind == kind || latest.EventKind == otherKind))
            return latest.EventID;
        EventInfoData open = UserDataManager.Instance().activateEventInfos.Find(e => e.EventKind == kind || e.EventKind == otherKind);
        return open != null ? open.EventID : EventUtility.LatestOpenEventID;
    }

    public void CloseEventChallenge()
    {
        StartFading(true, "SwitchEventChallengeToMap");
    }

    public void SwitchEventChallengeToMap()
    {
        UILoadManager.Instance().Close(eventChallengeScript.gameObject);

        SetMiddleMenu(true);
        ReturnMap();
        this.CloseSubMenu();
        myInfoScript.SendMessage("TogglePortrait", true);
        UtilFunctions.GetPrefabLoadManager().Release(eventEventChallenge);
    }

    public void SwitchEventChallengeToWorldMap()
    {
        UILoadManager.Instance().Close(eventChallengeScript.gameObject);
        UtilFunctions.GetPrefabLoadManager().Release(eventEventChallenge);
    }

    public void OpenEventBoard()
    {
        currentMenu = ECurrentMenu.EventBoard;
        StartFading(true, "ShowEventBoard");
    }
    public void ShowEventBoard()
    {
        StartFading(false, null);
        UILoadManager.Instance().Open(eventBoardScript.gameObject);
        // The board screen accepts both the one-time and the repeating board kinds.
        this.eventBoardScript.Initialize(OpenEventIDOf(EVENT_KIND.BOARD, EVENT_KIND.BOARD_REPEAT));

        SetMiddleMenu(false);
        myInfoScript.SendMessage("TogglePortrait", false);
    }
    public void CloseEventBoard()
    {
        StartFading(true, "SwitchEventBoardToMap");
    }

    public void SwitchEventBoardToMap()
    {
        UILoadManager.Instance().Close(eventBoardScript.gameObject);

        SetMiddleMenu(true);
        ReturnMap();
        this.CloseSubMenu();
        myInfoScript.SendMessage("TogglePortrait", true);
        UtilFunctions.GetPrefabLoadManager().Release(eventEventBoard);
    }

    public void SwitchEventBoardToWorldMap()
    {
        UILoadManager.Instance().Close(eventBoardScript.gameObject);
        UtilFunctions.GetPrefabLoadManager().Release(eventEventBoard);
    }

	/// <summary>
	/// Closes the guild screen through its own OnClose, opens the hero inventory and frees the
	/// guild prefab.
	/// </summary>
	public void CloseGuildShopToInventroy()
	{
        currentMenu = ECurrentMenu.Town;
        if (GuildObject)
        {
            GuildScript guildScript = GuildObject.GetComponent<GuildScript>();
            if (guildScript)
            {
                guildScript.OnClose();
            }
        }
        OnOpenHeroInventory();
        UtilFunctions.GetPrefabLoadManager().Release(guildObjectAssetName);
	}


    /// <summary>
    /// Opens chapter rewards for the given world, act and difficulty, passing true as the second
    /// argument to Open.
    /// </summary>
    public void OpenChapterReward(WORLD_TYPE world, int act, DUNGEON_DIFFICULTY difficult)
    {
        UILoadManager.Instance().Open(chapterRewardScript.gameObject, true);
        chapterRewardScript.Initialize(world, act, difficult);
    }

    /// <summary>
    /// Stops the info bar's coroutines, enters visit mode for the given id and fades out.
    /// ShowOtherUser then runs by name.
    /// </summary>
    public void OpenOtherUser(long nfguid)
    {
        if (myInfoScript)
        {
            myInfoScript.StopAllCoroutines();
        }

        bVisitOtherUserMode = true;
        visitOtherUserNID = nfguid;
        visitOtherUserFI = null;

        StartFading(true, "ShowOtherUser");
    }

    /// <summary>
    /// Replaces the player's data in UserDataManager with the visited user's: characters, party 0
    /// of the dungeon type, and the items and runes of whichever character the dictionary yields
    /// first. It then reloads the world through ToWorld(true).
    /// </summary>
    protected IEnumerator GoOtherUser()
    {
        GameObject loading = UtilFunctions.GetLoadingProgress();
        yield return StartCoroutine(UserDataManager.Instance().GetUserInfo(visitOtherUserNID, (friendinfo, characters, party) =>
        {
            visitOtherUserFI = friendinfo;
            UserDataManager.Instance().charInfo = characters;
            Dictionary<long, NewItemInformation> itemInfo = null;
            Dictionary<long, RuneInformation> runeInfo = null;
            foreach (CharacterInformation ci in characters.Values)
            {
                itemInfo = ci.ITEMS != null ? ci.ITEMS : new Dictionary<long, NewItemInformation>();
                runeInfo = ci.RUNES != null ? ci.RUNES : new Dictionary<long, RuneInformation>();
                break;
            }
            UserDataManager.Instance().newItemInfo = itemInfo;
            UserDataManager.Instance().runeInfo = runeInfo;
            UserDataManager.Instance().partyInfo.Clear();
            UserDataManager.Instance().partyInfo.Add(PARTY_TYPE.DUNGEON, new Dictionary<int, Party>() { { 0, party } });
        }));
        loading.SendMessage("SetDestroy");

        startEnterScript.ToWorld(true);
        yield return null;
    }

    protected void ShowOtherUser()
    {
        StartCoroutine(GoOtherUser());
    }

    /// <summary>
    /// Clears the visited data, fetches the player's own items, grinder info, runes, characters and
    /// party in that order, leaves visit mode and reloads the world.
    /// </summary>
    protected IEnumerator CloseOtherUserProcess()
    {
        GameObject loading = UtilFunctions.GetLoadingProgress();

        UserDataManager.Instance().newItemInfo.Clear();
        UserDataManager.Instance().GrinderInfos.Clear();
        UserDataManager.Instance().runeInfo.Clear();
        UserDataManager.Instance().charInfo.Clear();
        UserDataManager.Instance().partyInfo.Clear();
        yield return StartCoroutine(UserDataManager.Instance().GetItems());
        yield return StartCoroutine(UserDataManager.Instance().GetGrinderInformation());
        yield return StartCoroutine(UserDataManager.Instance().GetRunes());
        yield return StartCoroutine(UserDataManager.Instance().GetCharacterInfo());
        yield return StartCoroutine(UserDataManager.Instance().GetPartyInfo());

        bVisitOtherUserMode = false;
        visitOtherUserNID = 0;
        visitOtherUserFI = null;
        loading.SendMessage("SetDestroy");

        startEnterScript.ToWorld(true);
    }

    /// <summary>
    /// Fades out, then runs SwitchOtherUser by name.
    /// </summary>
    public void CloseOtherUser()
    {
        StartFading(true, "SwitchOtherUser");
    }

    protected void SwitchOtherUser()
    {
        StartCoroutine(CloseOtherUserProcess());
    }

    public void GoQuestMenu(QUEST_CATEGORY desiredCate)
    {
        StartCoroutine(GoQuestMenuProcess(desiredCate));
    }

    /// <summary>
    /// Goes to quests from any screen. It does nothing when already there and waits for any theme
    /// load in progress. It sets the quest tab, fades out for half a second, closes all panels, and
    /// either takes the world-map route or closes the inventory and opens quests.
    /// </summary>
    protected IEnumerator GoQuestMenuProcess(QUEST_CATEGORY desiredCate)
    {
        if (currentMenu == ECurrentMenu.Quest)
        {
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress();
        while (bLoadingTheme == true)
            yield return null;
        loading.SendMessage("SetDestroy");

        QuestInfoScript.shortcutCategory = desiredCate;
        StartFading(true, null);
        yield return new WaitForSeconds(0.5f);

        currentSubMenus = null;
        UILoadManager.Instance().AllClose();

        if (currentMenu == ECurrentMenu.Adventure)
        {
            yield return StartCoroutine(SwitchWorldToQuestProcess());
        }
        else
        {
            if (currentMenu == ECurrentMenu.Inventory)
            {
                UserDataManager.Instance().ClearHeroItemNew();
                if (HeroNotify)
		{
			HeroNotify.SetActive(false);
		}
                InvokeCloseInventory();
            }

            currentMenu = ECurrentMenu.Quest;
            ShowQuest();
        }
    }

    public void GoFestivalMenu(int questId)
    {
        StartCoroutine(GoFestivalMenuProcess(questId));
    }

    /// <summary>
    /// Goes to the festival from any screen. It sets IsActivedFestivalObj before reaching town, so
    /// ShowTownMapProcess opens the festival on arrival. From the inventory, InvokeCloseInventory
    /// calls ShowTownMap, which does the same.
    /// </summary>
    protected IEnumerator GoFestivalMenuProcess(int questId)
    {

        if (IsActivedFestivalObj == true)
        {
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress();
        while (bLoadingTheme == true)
            yield return null;
        loading.SendMessage("SetDestroy");

        StartFading(true, null);
        yield return new WaitForSeconds(0.5f);

        IsActivedFestivalObj = true;
        this.FestivalQuestId = questId;

        currentSubMenus = null;
        UILoadManager.Instance().AllClose();

        if (currentMenu == ECurrentMenu.Adventure)
        {
            yield return StartCoroutine(ShowTownMapProcess());
        }
        else
        {
            if (currentMenu == ECurrentMenu.Inventory)
            {
                UserDataManager.Instance().ClearHeroItemNew();
                if (HeroNotify)
		{
			HeroNotify.SetActive(false);
		}
                InvokeCloseInventory();
                yield break;
            }

            currentMenu = ECurrentMenu.Town;
            ShowTownMap();
            yield return null;
        }
    }

    /// <summary>
    /// Visit mode keeps the middle menu hidden whatever is asked.
    /// </summary>
    public void SetMiddleMenu(bool bActive)
    {
        if (bVisitOtherUserMode)
        {
            middleMenu.SetActive(false);
        }
        else
        {
            middleMenu.SetActive(bActive);
        }
    }
}
