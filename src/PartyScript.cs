/*
 * Builds a party for one stage from the player's heroes, scenario heroes, a friend's leader or a
 * guild member, then saves the deck or enters the stage. Initialize stores the stage and starts
 * InitializeProcess, which loads character data into temp_parties and lays out the slots;
 * temp_parties holds editable copies of the saved parties for the current party type. Slot clicks
 * edit the active copy and RefreshPartySlots redraws it. LastActivePartyIndex, kept in
 * PlayerPrefs, picks the active copy; used_vnums and banned_vnums hold sorted vnum/100 keys that
 * block heroes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CSProtocol;
using CSDataLibrary;
using PacketDoc;


/// <summary>
/// Most public fields are scene references. Initialize and InitializeProcess dereference many of
/// them without null checks, so an unassigned reference stops initialization partway, before
/// m_bInitialized is set.
/// </summary>
public class PartyScript : MonoBehaviour
{
    /// <summary>
    /// Sizes the three arrays in TempPartyInfo and bounds most slot loops. Several loops here use
    /// the literal 8 instead of this constant, so the two must stay equal.
    /// </summary>
    public const int MAX_SLOT = 8;

    /// <summary>
    /// Index i in each of these arrays draws slot i of the active TempPartyInfo. GetPartySlots
    /// returns one of the three arrays depending on how many heroes the current party type holds.
    /// </summary>
    public HeroSlot[] partyMembers;
    public HeroSlot[] partyMembersForGuildArena;
    public HeroSlot[] partyMembersForWorldBoss;
    /// <summary>
    /// RefreshPartySlotsLavel switches each of these off and back on after every redraw; their
    /// final active state is left unchanged.
    /// </summary>
    public GameObject[] partyLavelObjects;

    // 길드 레이드 용 용병
    public HeroSlot mercenaryMember;
    /// <summary>
    /// Shown only for the guild raid and guild practice party types, as decided by
    /// UpdateMercenaryLeaderButton.
    /// </summary>
    public GameObject mercenaryLeaderButton;
    public UILabel mercenaryPartyInfoLabel;
    /// <summary>
    /// When true, LeaderUpdate shows the leader skill of the guild member in slot 4 instead of the
    /// party's own leader. Initialize, OnDisable and OnMyLeaderToggle reset it to false.
    /// </summary>
    public bool bMercenaryLeader;

    /// <summary>
    /// Order in which party slots open as a stage allows more heroes: the first currentInfo.slots
    /// entries are shown and the rest are locked. For example, slots = 3 opens physical slots 1, 3
    /// and 0. UpdateSlots uses the same order to clear the slots that stay locked.
    /// </summary>
    private readonly int[] opened_slots = { 1, 3, 0, 2, 4, 5, 6, 7 };
    /// <summary>
    /// Keys 0 to 4, filled by InitTempParties from the saved parties. Edits stay here until a save
    /// or an entry writes them back through UserDataManager. A key that is missing makes the
    /// dictionary indexer throw, so every index used must be below 5.
    /// </summary>
    protected Dictionary<int, TempPartyInfo> temp_parties = new Dictionary<int, TempPartyInfo>();

    public UIToggle myLeaderToggle;
    /// <summary>
    /// While this toggle is on, the next click on a party slot picks the leader instead of removing
    /// the hero; OnPartySlotClick turns it off again.
    /// </summary>
    public UIToggle leaderButton;
    public GameObject partyMainContainer;
    /// <summary>
    /// OnSelectParty takes the party index from the last character of each toggle's name, so the
    /// names must end in the digit of their index.
    /// </summary>
    public UIToggle[] partyIndex;
    public UISprite[] leaderMarker;
    public UISprite[] leaderMarkerForGuildArena;
    public UISprite[] leaderMarkerForWorldBoss;
    public UISprite[] friendMarker;
    public UISprite[] lockMarker;
    public UISprite[] scenarioMarker;
    public HeroInventoryDoc heroInv;
    public UITexture leaderSkillIcon;
    public UILabel leaderSkillName;
    public UILabel leaderSkillDesc;
    public GameObject leaderContainer;

    public GameObject PartySlotContainer;
    public GameObject PartySlotContainerForGuildArena;
    public GameObject PartySlotContainerForWorldBoss;
    public GameObject BattleEnterContainer;
    public GameObject ArenaPartySaveContainer;
    public GameObject ActivePartyButtonContainer;
    public GameObject BattleWorldBossContainer;

    /// <summary>
    /// When set, StartEnterDungeon passes the built party to it and clears it instead of launching
    /// the stage. Back invokes it with null.
    /// </summary>
    protected EnterFunc enterDelegate;
    public GameObject popupContainer;
    /// <summary>
    /// Backing store for bEnterDungeon; write it through the property so the enter button follows
    /// its value.
    /// </summary>
    private bool _bEnterDungeon = false;
    public UILabel sortLabel;

    public UIToggle myHeroesToggle;
    public UIToggle friendsToggle;
    public UIToggle mercenaryToggle;

    public GameObject keyEnterObject;
    public GameObject arenaEnterObject;
    public GameObject goldenTicketEnterObject;
    public GameObject adventEnterObject;
    public UILabel keyEnterLabel;
    public UILabel arenaEnterLabel;
    public UILabel goldenTicketEnterLabel;
    public UILabel adventEnterLabel;
    public UILabel raidEnterLabel;
    //길드전 입장시 표시될 비용 표시용 레이블. raidEnterLabel를 재활용 하는 안도 검토후 기각
    public UILabel guildWarBattleEnterLabel;

    public GameObject enterButton;
    public GameObject continueButton;
    public GameObject oppenentDeckButton;

    public GameObject autoBattleButton;
    public GameObject autoBattleDisable;
    public GameObject autoBattlePopup;
    /// <summary>
    /// Each toggle's name holds a PlayerPrefs key after its first '_'. Initialize_AutoToggle reads
    /// that key to set the toggle.
    /// </summary>
    public UIToggle[] autoMenus;

    public UILabel enterPropType;

    public GameObject favoriteMenuPanel;
    public GameObject[] favoriteLocks;
    public UILabel favoriteMenuLabel;

    public GameObject WorldBossBigBackSprite;
    public UIButton WorldBossEnterButton;

    //World Boss에서 튜토리얼 예외처리 때문에 Initialize 함수가 끋까지 진행되서 Button이 눌리지 않는 경우가 있음하여 추가
    public bool bAutoReady = false;

    /// <summary>
    /// Receives the party to enter, or null when the panel is closed through Back.
    /// </summary>
    public delegate void EnterFunc(Party enterParty);

    /// <summary>
    /// Which list the hero inventory shows. The Refresh methods set it, and ChangeActivePartySlot
    /// uses it to reload the same list after a party switch.
    /// </summary>
    public enum HERO_MODE
    {
        HEROES,
        FRIENDS,
        MERCENARY
    }

    /// <summary>
    /// world, act, stage and difficult are copied from Initialize's arguments. act also selects the
    /// required property for CULVERT and the world-boss party type.
    /// </summary>
    public WORLD_TYPE world;
    public int act;
    public int stage;
    public DUNGEON_DIFFICULTY difficult;

    public ArenaOpponentDefenceDeckInfo friendOpponentDeckInfoScript;

    /// <summary>
    /// Only a real change of value has any effect. While true, the world-boss enter button or the
    /// normal enter button is disabled, which blocks a second StartEnterDungeon during an entry.
    /// The abort paths of StartEnterDungeon set it back to false so the button comes back.
    /// </summary>
    protected bool bEnterDungeon {
        get { return _bEnterDungeon; }
        set {
            if( _bEnterDungeon != value ) {
                _bEnterDungeon = value;
                if (world == WORLD_TYPE.WORLDBOSS)
                {
                    if (this.WorldBossEnterButton)
                    {
                        this.WorldBossEnterButton.isEnabled = !_bEnterDungeon;
                    }
                }
                else                
                {
                    if (this.enterButton)
                    {
                        this.enterButton.GetComponent<UIButton>().isEnabled = !_bEnterDungeon;
                    }
               }
            }
        }
    }

    /// <summary>
    /// Stage reward row for the current stage. CurrentPartyType is derived from its world field, so
    /// it must be assigned before anything reads CurrentPartyType or LastActivePartyIndex.
    /// </summary>
    protected WorldDungeonRewardData currentInfo;
    protected bool m_bInitialized = false;

    /// <summary>
    /// When true, Initialize shows the continue button instead of the enter button, and
    /// StartEnterDungeon skips the dungeon cost check.
    /// </summary>
    protected bool bNoCost = false;

    protected HERO_MODE currentMode;
    /// <summary>
    /// Hero ids that may not join. RefreshMyHeroSlots sets this field to null for worlds that do
    /// not use it, after which it no longer excludes anyone.
    /// </summary>
    protected List<long> ignore_uids;
    /// <summary>
    /// Holds vnum / 100 keys, kept sorted so CheckUsedHero can use BinarySearch. Any code that adds
    /// to this list must sort it again.
    /// </summary>
    protected List<int> used_vnums;
    /// <summary>
    /// Same key format and sort rule as used_vnums, read by CheckBannedHero.
    /// </summary>
    protected List<int> banned_vnums;

    /// <summary>
    /// Filled by InitializeProcess from the server when the stage has scenario hero data.
    /// SetMyHeroes lists these heroes ahead of the player's own.
    /// </summary>
    private List<CharacterInformationScenario> scenarioHeroes = null;
    private bool bIgnoreFriendScenario = false;
    /// <summary>
    /// Set by UpdateDisableHeroes and consumed once by RefreshMyHeroSlots, which then forces the
    /// inventory to redraw so the new disable set is applied.
    /// </summary>
    private bool bUpdatedDisableHeroes = false;

    /// <summary>
    /// Replaces the whole used list; null input gives an empty list, never null. Dividing by 100
    /// groups vnums that differ only in their last two digits: 801234 and 801299 both become 8012.
    /// </summary>
    private void SetUsedHeroesByCharacter(List<int> vnums)
    {
        used_vnums = new List<int>(10);

        if (null != vnums)
        {
            foreach (int vnum in vnums)
            {
                used_vnums.Add(vnum / 100);
            }
        }

        // Required because CheckUsedHero looks keys up with BinarySearch.
        used_vnums.Sort();
    }



    /// <summary>
    /// Adds one key and creates the list if needed. Duplicate keys are kept, and
    /// SetUsedHeroesByCharacterRemove removes only one copy per call.
    /// </summary>
    private void SetUsedHeroesByCharacter(int vnum)
    {
        if (null == used_vnums)
        {
            used_vnums = new List<int>();
        }

        used_vnums.Add(vnum / 100);
        used_vnums.Sort();
    }



    /// <summary>
    /// Turns keys back into vnums by multiplying by 100, so the last two digits come back as zeros:
    /// key 8012 gives 801200. used_vnums must not be null here; Initialize always assigns it.
    /// </summary>
    private int[] GetUsedVnums()
    {
        List<int> retVnums = new List<int>();

        for (int i = 0; i < used_vnums.Count; ++i)
        {
            retVnums.Add(used_vnums[i] * 100);
        }

        return retVnums.ToArray();
    }



    /// <summary>
    /// Removes one occurrence of the hero's vnum / 100 key; a null list or a missing key does
    /// nothing.
    /// </summary>
    private void SetUsedHeroesByCharacterRemove(int vnum)
    {
        if (null == used_vnums)
        {
            return;
        }
        
        int CutVnum = vnum / 100;
        if (used_vnums.Contains(CutVnum))
        {
            used_vnums.Remove(CutVnum);
            used_vnums.Sort();
        }
    }



    /// <summary>
    /// Same grouping and sorting as SetUsedHeroesByCharacter, for the list CheckBannedHero
    /// searches.
    /// </summary>
    private void SetBannedHeroesByCharacter(List<int> vnums)
    {
        banned_vnums = new List<int>(10);

        if( null != vnums ) {
            foreach( int vnum in vnums ) {
                banned_vnums.Add( vnum / 100 );
            }
        }

        banned_vnums.Sort();
    }

    /// <summary>
    /// Both guild practice worlds map to GUILDPRACTICE. The world-boss type depends on act through
    /// UtilFunctions. Any world not listed gives NONE.
    /// </summary>
    private PARTY_TYPE CurrentPartyType {
        get {
            switch( currentInfo.world ) {
                case WORLD_TYPE.DUNGEON : return PARTY_TYPE.DUNGEON;
                case WORLD_TYPE.PROP : return PARTY_TYPE.PROP;
                case WORLD_TYPE.GUERILLA : return PARTY_TYPE.GUERILLA;
                case WORLD_TYPE.GOLDENCAT : return PARTY_TYPE.GOLDENCAT;
                case WORLD_TYPE.ARENA_DEFENCE_DECK : return PARTY_TYPE.ARENA_DEFENCE;
                case WORLD_TYPE.ARENA_OFFENSE : return PARTY_TYPE.ARENA_OFFENSE;
                case WORLD_TYPE.ARENATWO : return PARTY_TYPE.ARENATWO;
                case WORLD_TYPE.SOUL : return PARTY_TYPE.SOUL;
                case WORLD_TYPE.EXAM : return PARTY_TYPE.EXAM;
                case WORLD_TYPE.ADVENT : return PARTY_TYPE.ADVENT;
                case WORLD_TYPE.FRIEND_BATTLE : return PARTY_TYPE.FRIEND_BATTLE;
                case WORLD_TYPE.GUILDRAID : return PARTY_TYPE.GUILDRAID;
                case WORLD_TYPE.GUILDPRACTICE :
                case WORLD_TYPE.GUILDPRACTICE_CONTINUE : return PARTY_TYPE.GUILDPRACTICE;
                case WORLD_TYPE.GUILDARENA : return PARTY_TYPE.GUILD_ARENA_OFFENCE;
                case WORLD_TYPE.GUILDARENA_DEFENCE_DECK : return PARTY_TYPE.GUILD_ARENA_DEFENCE;
                case WORLD_TYPE.CULVERT : return PARTY_TYPE.CULVERT;
                case WORLD_TYPE.WORLDBOSS: return UtilFunctions.GetWorldBossPartyType(this.act);
                default : return PARTY_TYPE.NONE;
            }
        }
    }

    // 마지막으로 선택한 파티 인덱스 (0~4 or 0~9)
    private int LastActivePartyIndex {
        get {
            string key = string.Empty;
            switch( CurrentPartyType ) {
                case PARTY_TYPE.DUNGEON :
                case PARTY_TYPE.GUERILLA :
                case PARTY_TYPE.GOLDENCAT :
                case PARTY_TYPE.ADVENT :
                case PARTY_TYPE.ARENA_OFFENSE :
                case PARTY_TYPE.FRIEND_BATTLE :
                case PARTY_TYPE.GUILD_ARENA_DEFENCE :
                case PARTY_TYPE.GUILD_ARENA_OFFENCE :
                case PARTY_TYPE.WORLDBOSS:
                case PARTY_TYPE.WORLDBOSS_FIRE:
                case PARTY_TYPE.WORLDBOSS_WATER:
                case PARTY_TYPE.WORLDBOSS_FOREST:
                case PARTY_TYPE.WORLDBOSS_DARK:
                case PARTY_TYPE.WORLDBOSS_LIGHT:
                    key = string.Format("ACTIVE_{0}_PARTY_INDEX", CurrentPartyType.ToString());
                    break;
                case PARTY_TYPE.PROP :
                case PARTY_TYPE.SOUL :
                case PARTY_TYPE.EXAM :
                case PARTY_TYPE.GUILDRAID :
                case PARTY_TYPE.GUILDPRACTICE :
                    key = string.Format("ACTIVE_{0}_{1}_PARTY_INDEX", CurrentPartyType.ToString(), currentInfo.act);
                    break;
                case PARTY_TYPE.LAST_ACTIVE_PARTY :
                case PARTY_TYPE.ARENA_DEFENCE :
                case PARTY_TYPE.ARENATWO :
                    return 0;
            }

            // For friend battle, guild and world-boss types the stored index is returned even when
            // that party is empty, because empty decks are valid there.
            if( CurrentPartyType == PARTY_TYPE.FRIEND_BATTLE
             || CurrentPartyType == PARTY_TYPE.GUILDPRACTICE
             || CurrentPartyType == PARTY_TYPE.GUILDRAID
             || CurrentPartyType == PARTY_TYPE.GUILD_ARENA_DEFENCE
             || CurrentPartyType == PARTY_TYPE.GUILD_ARENA_OFFENCE
             || UtilFunctions.IstWorldBossParty(CurrentPartyType)
            ) {
                return PlayerPrefsScript.GetInt( key, 0 );
            }

            // Other types fall back to the first non-empty saved party among 0 to 4, else 0. For
            // example, stored 3 with party 3 empty and party 1 filled returns 1.
            int ret = PlayerPrefsScript.GetInt( key, 0 );
            Party party = UserDataManager.Instance().GetParty( CurrentPartyType, ret );
            if( party.Count > 0 ) {
                return ret;
            }
            for( int i = 0; i < 5; i++ ) {
                party = UserDataManager.Instance().GetParty( CurrentPartyType, i );
                if( party.Count > 0 ) {
                    return i;
                }
            }
            return 0;
        }
        // Writes under the same key rules as the getter. The fixed-zero types ignore writes.
        set {
            string key = string.Empty;
            switch( CurrentPartyType ) {
                case PARTY_TYPE.DUNGEON :
                case PARTY_TYPE.GUERILLA :
                case PARTY_TYPE.GOLDENCAT :
                case PARTY_TYPE.ADVENT :
                case PARTY_TYPE.ARENA_OFFENSE :
                case PARTY_TYPE.FRIEND_BATTLE :
                case PARTY_TYPE.GUILD_ARENA_DEFENCE :
                case PARTY_TYPE.GUILD_ARENA_OFFENCE :
                case PARTY_TYPE.WORLDBOSS:
                case PARTY_TYPE.WORLDBOSS_FIRE:
                case PARTY_TYPE.WORLDBOSS_WATER:
                case PARTY_TYPE.WORLDBOSS_FOREST:
                case PARTY_TYPE.WORLDBOSS_DARK:
                case PARTY_TYPE.WORLDBOSS_LIGHT:
                    key = string.Format("ACTIVE_{0}_PARTY_INDEX", CurrentPartyType.ToString());
                    break;
                case PARTY_TYPE.PROP :
                case PARTY_TYPE.SOUL :
                case PARTY_TYPE.EXAM :
                case PARTY_TYPE.GUILDRAID :
                case PARTY_TYPE.GUILDPRACTICE :
                    key = string.Format("ACTIVE_{0}_{1}_PARTY_INDEX", CurrentPartyType.ToString(), currentInfo.act);
                    break;
                case PARTY_TYPE.LAST_ACTIVE_PARTY :
                case PARTY_TYPE.ARENA_DEFENCE :
                case PARTY_TYPE.ARENATWO :
                    return;
            }

            PlayerPrefsScript.SetInt( key, value );
        }
    }

    /// <summary>
    /// First clears the selection mark on every inventory entry, then marks each member of the
    /// active party. Friend and guild members are marked only while the friend or mercenary list is
    /// shown.
    /// </summary>
    private void UpdateHeroInventorySlotSelectMarker()
    {
        for (int i = 0; i < heroInv.COUNT; ++i)
        {
            CharacterInformation hi = heroInv.GetHeroInfo(i);

            bool bIsFriend = hi is CharacterInformationFriend;

            heroInv.SetSelectHeroStatus(hi.id, false, false, bIsFriend, hi is CharacterInformationScenario);
        }

        TempPartyInfo tempParty = temp_parties[LastActivePartyIndex];
        for( int i = 0; i < 8; i++ ) {
            CharacterInformation hi = tempParty.heroesInfo[i];
            if( hi != null ) {
                bool IsFriend = tempParty.IsFriend(i) || tempParty.IsGuildMember(i) ? true : false;
                bool IsScenario = tempParty.IsScenario(i) ? true : false;
                if( IsFriend && currentMode != HERO_MODE.FRIENDS && currentMode != HERO_MODE.MERCENARY )
                {
                    continue;
                }

                heroInv.SetSelectHeroStatus( hi.id, true, false, IsFriend, IsScenario );
            }
        }
    }

    /// <summary>
    /// Turns off leader-pick mode whenever the panel is shown, so a pending leader choice does not
    /// carry over.
    /// </summary>
    private void OnEnable()
    {
        if( leaderButton.GetComponent<UIToggle>().value ) {
            leaderButton.GetComponent<UIToggle>().value = false;
        }
    }

    /// <summary>
    /// Counts the first activations of the own-hero toggle, which play no sound. With the "&lt;= 2"
    /// test the first three calls are silent. OnDisable resets it.
    /// </summary>
    private int FristShowMyToggleCount = 0;

    /// <summary>
    /// Stores the arguments, resolves currentInfo, resets every cost widget and shows the one for
    /// this world, then starts InitializeProcess. Initialize returns before that coroutine
    /// finishes, and m_bInitialized stays false until it does. OnCancelEnterStage calls it again to
    /// rebuild the panel.
    /// </summary>
    public void Initialize( WORLD_TYPE world, int Act, int Stage, DUNGEON_DIFFICULTY difficulty
        , EnterFunc function_enter = null, List<long> ignore_ids = null, List<int> used_vnums = null, List<int> banned_vnums = null, bool bUseWorldMapData = true, bool bNoCost = false,bool bIgnoreFriendScenario = false, bool bIgnoreAutoBattle = false)
    {
        this.bEnterDungeon = false;
        this.bIgnoreFriendScenario = bIgnoreFriendScenario;
        this.world = world;
        act = Act;
        stage = Stage;
        difficult = difficulty;
        ignore_uids = ignore_ids;
        // The used_vnums argument here is the parameter, which shadows the field of the same name;
        // SetUsedHeroesByCharacter writes the field.
        SetUsedHeroesByCharacter(used_vnums);
        SetBannedHeroesByCharacter(banned_vnums);

        this.bNoCost = bNoCost;

        enterDelegate = function_enter;

        // Guild practice reads the GUILDRAID reward row and then sets its world, so
        // CurrentPartyType yields GUILDPRACTICE rather than GUILDRAID.
        if (world == WORLD_TYPE.GUILDPRACTICE)
        {
            currentInfo = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.GUILDRAID, Act, Stage, difficulty);
            currentInfo.world = WORLD_TYPE.GUILDPRACTICE;
        }
        else if (world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
        {
            currentInfo = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.GUILDRAID, Act, Stage, difficulty);
            currentInfo.world = WORLD_TYPE.GUILDPRACTICE_CONTINUE;
        }
        else
        {
            currentInfo = GameDataTable.Instance().GetStageRewardInfo(world, Act, Stage, difficulty);
        }


        // Drops the previous stage's scenario heroes before InitializeProcess loads the new ones.
        if (scenarioHeroes != null)
        {
            scenarioHeroes.Clear();
        }
        // Restarts the opening tweens; InitializeProcess later waits until each one reaches factor
        // 1.
        UITweener[] tweens = GetComponents<UITweener>();
        foreach(UITweener t in tweens) {
            t.ResetToBeginning();
            t.PlayForward();
        }

        if (this.continueButton)
        {
            this.continueButton.SetActive(false);
        }

        if (this.enterButton)
        {
            this.enterButton.SetActive(true);
        }

        if (myLeaderToggle.value == false)
        {
            myLeaderToggle.value = true;
        }

        if (heroInv != null)
            heroInv.Clear();

        // Hides every cost widget so that the chain below shows at most one.
        keyEnterObject.SetActive(false);
        goldenTicketEnterObject.SetActive(false);
        arenaEnterObject.SetActive(false);
        adventEnterObject.SetActive(false);

        autoBattleButton.SetActive(false);
        autoBattleDisable.SetActive(false);

        mercenaryToggle.gameObject.SetActive(false);
        raidEnterLabel.gameObject.SetActive(false);
        guildWarBattleEnterLabel.gameObject.SetActive(false);
        enterPropType.gameObject.SetActive(false);

        favoriteMenuPanel.SetActive(false);

        // For a cost of 6 this gives "-6". The SOUL, guild, WORLDBOSS and GUILDARENA branches do
        // not show it.
        string cost = "-" + currentInfo.cost.ToString();
        // The continue button replaces the enter button; StartEnterDungeon also skips the cost
        // check for this case.
        if(this.bNoCost)
        {
            continueButton.SetActive(true);
            enterButton.SetActive(false);
        }

        if( currentInfo.world == WORLD_TYPE.ARENA_OFFENSE || currentInfo.world == WORLD_TYPE.ARENATWO )
        {
            arenaEnterLabel.text = cost;
            arenaEnterObject.SetActive( true );
        }
        else if( currentInfo.world == WORLD_TYPE.GOLDENCAT )
        {
            goldenTicketEnterLabel.text = cost;
            goldenTicketEnterObject.SetActive( true );
        }
        else if ( currentInfo.world == WORLD_TYPE.ADVENT )
        {
            adventEnterLabel.text = cost;
            adventEnterObject.SetActive( true );
            
        }
        else if( currentInfo.world == WORLD_TYPE.SOUL )
        {
            // SOUL shows the remaining entry count out of Constants.MAX_SOUL_COST instead of a
            // cost, with the key sprite hidden.
            int count = UserDataManager.Instance().userinfo.soulDungeonCost;
            keyEnterLabel.text = string.Format( "{0} / {1}", count, Constants.MAX_SOUL_COST );
            keyEnterObject.SetActive( true );
            keyEnterObject.GetComponent<UISprite>().enabled = false;
        }
        else if ( currentInfo.world == WORLD_TYPE.GUILDRAID ||
                  currentInfo.world == WORLD_TYPE.GUILDPRACTICE || 
                  currentInfo.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE )
        {
            raidEnterLabel.gameObject.SetActive(true);
            raidEnterLabel.text = Localization.Get("Text_GuildRaid_EnterStage");
        }
        else if ( currentInfo.world == WORLD_TYPE.FRIEND_BATTLE )
        {
            keyEnterObject.SetActive( true );
            keyEnterLabel.text = "-0";    //결투장 비용은 0. 변경 될 경우 대비해서 우선 추가.
            keyEnterObject.GetComponent<UISprite>().enabled = true;
        } else if (currentInfo.world == WORLD_TYPE.GUILDARENA)
        {
            guildWarBattleEnterLabel.gameObject.SetActive(true); 
            guildWarBattleEnterLabel.text = Localization.Get("Text_GuildWar_Enter"); 
        }
        else if( currentInfo.world == WORLD_TYPE.CULVERT )
        {
            enterPropType.gameObject.SetActive( true );
            // The label text key depends on act, for example "Text_EnterProp_3" in act 3.
            enterPropType.text = Localization.Get( string.Format( "Text_EnterProp_{0}", act ) );
            keyEnterLabel.text = cost;
            keyEnterObject.SetActive( true );
            keyEnterObject.GetComponent<UISprite>().enabled = true;
        }
        else if (currentInfo.world == WORLD_TYPE.WORLDBOSS)
        {
            this.WorldBossBigBackSprite.SetActive(true);
        }
        else
        {
            keyEnterLabel.text = cost;
            keyEnterObject.SetActive( true );
            keyEnterObject.GetComponent<UISprite>().enabled = true;
        }

        // favorite menu
        int favoriteIndex = UserDataManager.Instance().FIRST_LOCKED_FAVORITE_SLOT_INDEX;
        for( int i = 0; i < favoriteIndex; i++ )
        {
            if( favoriteLocks.Length > i && favoriteLocks[i] ) favoriteLocks[i].SetActive( false );
        }
        for( int i = favoriteIndex; i < favoriteLocks.Length; i++ )
        {
            if( favoriteLocks[i] ) favoriteLocks[i].SetActive( true );
        }
        //파티타입이 World Boss일 경우 Party Ready를 기다리는 Code가 추가 되었기 때문에 false로 변경.
        bAutoReady = false;
        //길드 레이드 용병 초기화
        bMercenaryLeader = false;
        // Reads CurrentPartyType, so it has to run after currentInfo is assigned above.
        UpdateMercenaryLeaderButton();

       
        // The rest of the setup continues in InitializeProcess over the following frames.
        StartCoroutine( InitializeProcess( world, Act, Stage, difficulty , bIgnoreAutoBattle ) );
    }

    /// <summary>
    /// Reacts only when the toggle turns on; it shows the party's own leader skill instead of the
    /// mercenary's.
    /// </summary>
    public void OnMyLeaderToggle(UIToggle toggle)
    {
        if (toggle.value)
        {
            bMercenaryLeader = false;
            LeaderUpdate();
        }
    }

    /// <summary>
    /// Reacts only when the toggle turns on; LeaderUpdate then shows the skill of the guild member
    /// in slot 4.
    /// </summary>
    public void OnMercenaryToggle(UIToggle toggle)
    {
        if (toggle.value)
        {
            bMercenaryLeader = true;
            LeaderUpdate();
        }
    }

    private void UpdateMercenaryLeaderButton()
    {
        // 현재 파티가 길드용 파티라면
        if(CurrentPartyType == PARTY_TYPE.GUILDRAID || CurrentPartyType == PARTY_TYPE.GUILDPRACTICE)
        {
            mercenaryLeaderButton.SetActive(true);
            mercenaryPartyInfoLabel.gameObject.SetActive(true);
        }
        else
        {
            mercenaryLeaderButton.SetActive(false);
            mercenaryPartyInfoLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Resets the flags so that the next Initialize starts clean and OnSelectParty is ignored until
    /// InitializeProcess finishes.
    /// </summary>
    private void OnDisable()
    {
        m_bInitialized = false;
        bEnterDungeon = false;
        bMercenaryLeader = false;
        FristShowMyToggleCount = 0;
    }

    /// <summary>
    /// Rebuilds temp parties 0 to 4 from the saved parties of CurrentPartyType and discards unsaved
    /// edits. A uid missing from charInfo leaves its slot empty, so friend and guild entries are
    /// not restored. The leader index is copied as saved, even if its slot ends up empty.
    /// </summary>
    protected void InitTempParties()
    {
        temp_parties.Clear();
        for( int i = 0; i < 5; i++ )
        {
            Party party = UserDataManager.Instance().GetParty( CurrentPartyType, i );
            TempPartyInfo temp_info = new TempPartyInfo();
            Dictionary<long, CharacterInformation> userCharInfo = UserDataManager.Instance().charInfo;
            for( int j = 0; j < 8; j++ )
            {
                long uid = party[j];
                if( uid != 0 && userCharInfo.ContainsKey( uid ) )
                {
                    CharacterInformation ci = UserDataManager.Instance().charInfo[uid];
                    temp_info.heroesInfo[j] = ci;
                }
            }

            temp_info.leader = party.leader;
            temp_parties.Add( i, temp_info );
        }
    }

    /// <summary>
    /// Tells whether the current party type uses a deck of the given size. 4 is always true; 5 is
    /// true for the arena, guild arena and friend battle types; 6 is true for world-boss types; any
    /// other number is false.
    /// </summary>
    protected bool IsDeckAmount( int heroes_of_a_party )
    {
        switch( heroes_of_a_party )
        {
            case 5 :
                if( CurrentPartyType == PARTY_TYPE.GUILD_ARENA_DEFENCE
                 || CurrentPartyType == PARTY_TYPE.GUILD_ARENA_OFFENCE
                 || CurrentPartyType == PARTY_TYPE.ARENA_DEFENCE
                 || CurrentPartyType == PARTY_TYPE.ARENA_OFFENSE
                 || CurrentPartyType == PARTY_TYPE.FRIEND_BATTLE
                   ) {

                    return true;
                }
                break;
            case 6 :
                if( UtilFunctions.IstWorldBossParty( CurrentPartyType ) ) {
                    return true;
                }
                break;
            case 4 :
                return true;
        }
        return false;
    }

    /// <summary>
    /// Checks size 5 before size 6. Because IsDeckAmount(4) is always true, partyMembers is the
    /// fallback.
    /// </summary>
    protected HeroSlot[] GetPartySlots()
    {
        if( IsDeckAmount( 5 ) ) {
            return partyMembersForGuildArena;
        }
        if( IsDeckAmount( 6 ) ) {
            return partyMembersForWorldBoss;
        }
        return partyMembers;
    }

    /// <summary>
    /// Uses the same selection as GetPartySlots, so marker i belongs to slot i.
    /// </summary>
    protected UISprite[] GetLeaderMarkers()
    {
        if( IsDeckAmount( 5 ) ) {
            return leaderMarkerForGuildArena;
        }
        if( IsDeckAmount( 6 ) ) {
            return leaderMarkerForWorldBoss;
        }
        return leaderMarker;
    }

    /// <summary>
    /// Runs across frames: it loads data, builds temp parties, lays out the panel by world and
    /// party type, waits for the tweens, then selects the active party tab. Every exit destroys the
    /// loading indicator and sets m_bInitialized and bAutoReady.
    /// </summary>
    private IEnumerator InitializeProcess(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty , bool ignoreAuto)
    {
        var userInfo = UserDataManager.Instance().userinfo;
        // Runs only when no user is logged in. It logs in with a fixed account, initializes user
        // data and stamps every character's owner with that user's id.
        if (userInfo == null || userInfo.nfguid == 0)
        {
            //테스트
            yield return StartCoroutine(UserDataManager.Instance().Login("TEST01", true, null, r => {}));
            yield return StartCoroutine(UserDataManager.Instance().Initialize());

            var charInfo = UserDataManager.Instance().charInfo;
            foreach (var hero in charInfo)
                hero.Value.owner = UserDataManager.Instance().userinfo.nfguid;
        }

        // Hidden while loading; the containers are shown again further down.
        partyMainContainer.SetActive(false);
        heroInv.gameObject.SetActive(false);

        GameObject loader = UtilFunctions.GetLoadingProgress(0);
        // Character info is refreshed first so that InitTempParties can resolve the saved uids.
        yield return StartCoroutine(UserDataManager.Instance().GetCharacterInfo(null));
        InitTempParties();

        // Replaces the temp party at LastActivePartyIndex, which is always 0 for ARENA_DEFENCE,
        // with the defence deck fetched from the server. A null result keeps the copy built from
        // the local cache.
        if (CurrentPartyType == PARTY_TYPE.ARENA_DEFENCE) {
            // 아레나 수비덱일 때만 수비덱을 초기화
            Party arenaParty = null;
            yield return StartCoroutine(UserDataManager.Instance().GetArenaDefenceParty(result => arenaParty = result));
            if (arenaParty != null) {
                TempPartyInfo tpi = temp_parties[LastActivePartyIndex];
                tpi.Clear();

                for (int i = 0; i < MAX_SLOT; i++) {
                    long heroId = arenaParty[i];
                    if (heroId == 0) continue;

                    CharacterInformation hi = UserDataManager.Instance().charInfo[heroId];
                    tpi.heroesInfo[i] = hi;
                }

                tpi.leader = arenaParty.leader;
                tpi.RefreshLeader(currentInfo.slots);
            }
        }
        else if (CurrentPartyType == PARTY_TYPE.GUILD_ARENA_DEFENCE) {
            //길드 비무덱을 초기화
            Dictionary<int, Party> defenceParties = null;
            UserDataManager.Instance().partyInfo.TryGetValue(PARTY_TYPE.GUILD_ARENA_DEFENCE, out defenceParties);
            if (defenceParties != null)
            {
                TempPartyInfo tpi = temp_parties[0];
                tpi.Clear();
                Party deck = null;
                if (defenceParties.TryGetValue(0, out deck))
                {
                    for (int i = 0; i < MAX_SLOT; i++) {
                        long heroId = deck[i];
                        if (heroId == 0) continue;

                        CharacterInformation hi = UserDataManager.Instance().charInfo[heroId];
                        tpi.heroesInfo[i] = hi;
                    }

                    tpi.leader = deck.leader;
                    tpi.RefreshLeader(currentInfo.slots);
                }

                tpi = temp_parties[1];
                tpi.Clear();
                if (defenceParties.TryGetValue(1, out deck))
                {
                    for (int i = 0; i < MAX_SLOT; i++) {
                        long heroId = deck[i];
                        if (heroId == 0) continue;

                        CharacterInformation hi = UserDataManager.Instance().charInfo[heroId];
                        tpi.heroesInfo[i] = hi;
                    }

                    tpi.leader = deck.leader;
                    tpi.RefreshLeader(currentInfo.slots);
                }
            }
        }


        // Friend battles never load scenario heroes. Other worlds fetch them only when the stage
        // has scenario hero data.
        if (currentInfo.world != WORLD_TYPE.FRIEND_BATTLE)
        {
            CScenarioHeroData scenarioHero = GameDataTable.Instance().GetScenarioHeroData(world, act, stage, difficulty);
            if (scenarioHero != null)
            {
                yield return StartCoroutine(UserDataManager.Instance().GetScenarioHeroInfo(world, act, stage, difficulty, result => scenarioHeroes = result));
            }
        }

        // With the "AutoBattle" pref at 0 and auto battle not ignored, the panel stays hidden
        // unless the UI root holds a WorldMapScript. In that case setup ends here with the party
        // data built.
        if( PlayerPrefsScript.GetInt( "AutoBattle", 0 ) == 0 && !ignoreAuto ) {
            bool bInWorldmap = false;
            GameObject worldRoot = UtilFunctions.GetUIRoot();
            if( worldRoot != null ) {
                WorldMapScript worldScript = worldRoot.GetComponent<WorldMapScript>();
                if( worldScript ) {
                    bInWorldmap = true;
                }
            }

            if( false == bInWorldmap ) {
                m_bInitialized = true;                
                bAutoReady = true;
                loader.SendMessage("SetDestroy");
                yield break;
            }
        }

        // Arena offence with "ArenaBattleList" at 0 ends setup the same way, without showing the
        // panel.
        if( world == WORLD_TYPE.ARENA_OFFENSE && PlayerPrefsScript.GetInt( "ArenaBattleList", 0 ) == 0 )
        {
            m_bInitialized = true;
            bAutoReady = true;
            loader.SendMessage("SetDestroy");
            yield break;
        }


        partyMainContainer.SetActive(true);
        BattleEnterContainer.SetActive( true );
        ArenaPartySaveContainer.SetActive( false );
        ActivePartyButtonContainer.SetActive( true );
        oppenentDeckButton.SetActive( false );
        for( int i = 0; i < partyIndex.Length; i++ ) {
            partyIndex[i].gameObject.SetActive( true );
        }

        // For worlds in the default case, auto battle is greyed out until the stage has been
        // cleared.
        autoBattleButton.SetActive( UtilFunctions.AvailAutoButton( world, act, stage, difficult ) );
        switch( world )
        {
            case WORLD_TYPE.ARENA_DEFENCE_DECK:
            case WORLD_TYPE.ARENA_OFFENSE:
            case WORLD_TYPE.SOUL:
            case WORLD_TYPE.EXAM:
            case WORLD_TYPE.FRIEND_BATTLE:
            case WORLD_TYPE.GUILDRAID:
            case WORLD_TYPE.GUILDPRACTICE:
            case WORLD_TYPE.GUILDPRACTICE_CONTINUE:
            case WORLD_TYPE.ARENATWO:
            case WORLD_TYPE.CULVERT:
            case WORLD_TYPE.GUILDARENA:
            case WORLD_TYPE.GUILDARENA_DEFENCE_DECK:
            case WORLD_TYPE.WORLDBOSS :
                break;
            default :
            {
                var stageInfo = UserDataManager.Instance().GetStageInfo( world, act, stage, difficulty );
                autoBattleDisable.SetActive( !stageInfo.clear );
            }
            break;
        }

        if( IsDeckAmount( 5 ) ) {
            PartySlotContainer.SetActive( false );
            PartySlotContainerForWorldBoss.SetActive( false );
            PartySlotContainerForGuildArena.SetActive( true );
        }
        else if( IsDeckAmount( 6 ) ) {
            PartySlotContainer.SetActive( false );
            PartySlotContainerForWorldBoss.SetActive( true );
            PartySlotContainerForGuildArena.SetActive( false );
        }
        else {
            PartySlotContainer.SetActive( true );
            PartySlotContainerForWorldBoss.SetActive( false );
            PartySlotContainerForGuildArena.SetActive( false );
        }

        HeroSlot[] partySlots = GetPartySlots();
        // All slots are hidden and all locks shown, then the first currentInfo.slots entries of
        // opened_slots are reopened. With 4 slots, physical slots 1, 3, 0 and 2 become visible.
        foreach (HeroSlot hs in partySlots) hs.gameObject.SetActive(false);
        foreach (UISprite m in lockMarker) m.gameObject.SetActive(true);

        // 길드 레이드용 용병 초기화
        if ( world == WORLD_TYPE.GUILDRAID || 
             world == WORLD_TYPE.GUILDPRACTICE ||
             world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
        {
            // The mercenary slot appears empty for the guild raid worlds.
            mercenaryMember.gameObject.SetActive(true);
            mercenaryMember.Initialize(null);
        }
        else
        {
            mercenaryMember.gameObject.SetActive(false);
        }

        for (int i = 0; i < currentInfo.slots; ++i)
        {
            int slot = opened_slots[i];
            if (partySlots != null && partySlots.Length > slot && partySlots[slot] != null)
            {
                partySlots[slot].gameObject.SetActive(true);
            }

            if (lockMarker != null && lockMarker.Length > slot && lockMarker[slot] != null)
            {
                lockMarker[slot].gameObject.SetActive(false);
            }
        }

        // UpdateDisableHeroes fills used_vnums before UpdateSlots redraws, because
        // RefreshPartySlots greys out slots through CheckUsedHero.
        UpdateDisableHeroes();
        UpdateSlots(LastActivePartyIndex);
        heroInv.gameObject.SetActive(true);

        friendsToggle.gameObject.SetActive(true);
        mercenaryToggle.gameObject.SetActive(true);

        BattleWorldBossContainer.gameObject.SetActive(false);

        // The toggle is set only when it is off; otherwise OnMyToggle is called directly, so the
        // own-hero list loads in both cases.
        if(myHeroesToggle.value == false)
        {
            myHeroesToggle.value = true;
        } else
        {
            OnMyToggle(myHeroesToggle);
        }

        // Per-type overrides of the defaults set above: deck-save types swap the enter container
        // for the save container, and PvP types hide the friend and mercenary lists and show the
        // opponent deck button.
        switch (CurrentPartyType){
            case PARTY_TYPE.ARENA_DEFENCE:
                BattleEnterContainer.SetActive( false );
                ArenaPartySaveContainer.SetActive( true );
                ActivePartyButtonContainer.SetActive( false );
                friendsToggle.gameObject.SetActive( false );
                mercenaryToggle.gameObject.SetActive( false );
                break;
            case PARTY_TYPE.ARENA_OFFENSE:
            case PARTY_TYPE.ARENATWO:
                friendsToggle.gameObject.SetActive( false );
                oppenentDeckButton.SetActive( true );
                mercenaryToggle.gameObject.SetActive( false );
                break;
            case PARTY_TYPE.GUILD_ARENA_OFFENCE:
                friendsToggle.gameObject.SetActive(false);
                oppenentDeckButton.SetActive(true);
                mercenaryToggle.gameObject.SetActive(false);
                break;
            case PARTY_TYPE.GUILD_ARENA_DEFENCE:
                BattleEnterContainer.SetActive(false);
                ArenaPartySaveContainer.SetActive(true);    
                friendsToggle.gameObject.SetActive(false);
                mercenaryToggle.gameObject.SetActive(false);

                // Guild arena defence has only two decks, so tabs from index 2 on are hidden.
                for (int i = 2 ; i < partyIndex.Length; ++i )
                {
                    partyIndex[i].gameObject.SetActive(false);
                }
                break;
            case PARTY_TYPE.FRIEND_BATTLE:
                friendsToggle.gameObject.SetActive(false);
                oppenentDeckButton.SetActive(true);
                mercenaryToggle.gameObject.SetActive(false);
                break;
            case PARTY_TYPE.GUILDRAID:
            case PARTY_TYPE.GUILDPRACTICE:
                friendsToggle.gameObject.SetActive(false);
                mercenaryToggle.gameObject.SetActive(true);
                break;
            case PARTY_TYPE.WORLDBOSS_FIRE :
            case PARTY_TYPE.WORLDBOSS_WATER :
            case PARTY_TYPE.WORLDBOSS_FOREST :
            case PARTY_TYPE.WORLDBOSS_DARK :
            case PARTY_TYPE.WORLDBOSS_LIGHT :
                BattleEnterContainer.SetActive( false );
                BattleWorldBossContainer.SetActive( true );

                // World boss keeps tabs 0 to 2, matching the three parties EnterWorldBossProcess
                // reads.
                partyIndex[3].gameObject.SetActive( false );
                partyIndex[4].gameObject.SetActive( false );

                friendsToggle.gameObject.SetActive( false );
                mercenaryToggle.gameObject.SetActive( false );
                break;
            case PARTY_TYPE.EXAM:
                if( difficult == DUNGEON_DIFFICULTY.HARD ) 
                {
                    friendsToggle.gameObject.SetActive( false );
                    mercenaryToggle.gameObject.SetActive( false );
                }
                else
                {
                    if (bIgnoreFriendScenario == true)
                    {
                        friendsToggle.gameObject.SetActive(false);
                    }
                    else
                    {
                        friendsToggle.gameObject.SetActive(true);
                    }
                    mercenaryToggle.gameObject.SetActive( false );
                }
                break;
            default:
                if (bIgnoreFriendScenario == true)
                {
                    friendsToggle.gameObject.SetActive(false);
                }
                else
                {
                    friendsToggle.gameObject.SetActive(true);
                }
                mercenaryToggle.gameObject.SetActive( false );
                break;
        }

        // Set before the tween wait so that tab clicks work once the panel has finished appearing.
        m_bInitialized = true;

        UITweener[] tweens = GetComponents<UITweener>();
        // Waits until every tween on this object reaches factor 1, then one more frame.
        while (true)
        {
            bool bEnd = true;
            foreach (UITweener t in tweens)
            {
                if (t.tweenFactor < 1.0f)
                    bEnd = false;
            }
            if (bEnd)
                break;
            yield return null;
        }

        yield return null;

        

        // Turns on the active party's tab only if it is off.
        if (false == partyIndex[LastActivePartyIndex].value) partyIndex[LastActivePartyIndex].value = true;

        loader.SendMessage("SetDestroy");

        UtilFunctions.SendTutorialMessage( TutorialScript.EVENT.EVENT_PARTY );

        //자동 진행 Library List를 보기까지 기다려야 하기 때문에 이곳에 위치.
        bAutoReady = true;

        yield return null;
    }

    /// <summary>
    /// Shows own and scenario heroes. The inventory is rebuilt only when the list changed, a
    /// tutorial lock applies, or the disable set was just updated. The rebuild also resets the
    /// per-world disable and ban rules. Selection marks and the culvert property ban are reapplied
    /// on every call.
    /// </summary>
    private void RefreshMyHeroSlots( CharacterInformation[] data )
    {
        currentMode = HERO_MODE.HEROES;

        bool bDirty = false;

        // 인벤토리 내부의 히어로 리스트와 갯수가 다르면 다시 그린다
        if (data.Length != heroInv.COUNT)
            bDirty = true;
        else { // 갯수가 같다면 히어로들을 서로 비교한다
            for (int i = 0; i < data.Length; ++i)
            {
                if (!heroInv.HasHero(data[i].id, data[i] is CharacterInformationScenario))
                {
                    bDirty = true;
                    break;
                }
            }
        }

        string category = string.Empty;
        // While the ETC tutorial lock is active, two specific vnums are left out, the list is
        // always redrawn and inventory scrolling is disabled.
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out category) == true)
        {
            List<CharacterInformation> cis = new List<CharacterInformation>();
            cis.AddRange(data);
            for (int i = 0; i < cis.Count; ++i)
            {
                CharacterInformation ci = cis[i];
                if (ci.vnum == 802400 || ci.vnum == 803500)
                {
                    cis.RemoveAt(i);
                    // Stepping i back after RemoveAt keeps the element that moved into position i
                    // from being skipped.
                    i--;
                }
            }
            data = cis.ToArray();
            bDirty = true;

            if (heroInv.view.ScrollView != null)
            {
                heroInv.view.ScrollView.enabled = false;
            }
        }

        // Consumes the flag UpdateDisableHeroes sets, so the new disable set reaches the inventory
        // exactly once.
        if (bUpdatedDisableHeroes != false)
        {
            bUpdatedDisableHeroes = false;
            bDirty = true;
        }

        if (bDirty) {
            heroInv.Initialize( data );

            // GUILDRAID and hard EXAM disable by hero id from ignore_uids. The guild arena worlds
            // disable by used key and also ban by banned key. WORLDBOSS disables by used key only.
            // Every other world clears all three rules and drops ignore_uids.
            if (world == WORLD_TYPE.GUILDRAID)
            {
                heroInv.SetDisableHeroesByCharacter(null);

                heroInv.SetBannedHeroesByCharacter(null);

                if (null != ignore_uids)
                {
                    heroInv.SetDisableHeroes(ignore_uids.ToArray());
                }
                else
                {
                    heroInv.SetDisableHeroes(null);
                }
            }
            else if (world == WORLD_TYPE.GUILDARENA || world == WORLD_TYPE.GUILDARENA_DEFENCE_DECK)
            {
                heroInv.SetDisableHeroes(null);

                if (null != used_vnums)
                {
                    heroInv.SetDisableHeroesByCharacter(used_vnums.ToArray());
                }
                else
                {
                    heroInv.SetDisableHeroesByCharacter(null);
                }

                if (null != banned_vnums)
                {
                    heroInv.SetBannedHeroesByCharacter(banned_vnums.ToArray());
                }
                else
                {
                    heroInv.SetBannedHeroesByCharacter(null);
                }
            }
            else if (world == WORLD_TYPE.WORLDBOSS)
            {
                heroInv.SetDisableHeroes(null);

                if (null != used_vnums)
                {
                    heroInv.SetDisableHeroesByCharacter(used_vnums.ToArray());
                }
                else
                {
                    heroInv.SetDisableHeroesByCharacter(null);
                }
            }
            else if (world == WORLD_TYPE.EXAM && difficult == DUNGEON_DIFFICULTY.HARD)
            {
                heroInv.SetDisableHeroesByCharacter(null);

                heroInv.SetBannedHeroesByCharacter(null);

                if (null != ignore_uids)
                {
                    heroInv.SetDisableHeroes(ignore_uids.ToArray());
                }
                else
                {
                    heroInv.SetDisableHeroes(null);
                }
            }
            else
            {
                ignore_uids = null;

                heroInv.SetDisableHeroes(null);

                heroInv.SetDisableHeroesByCharacter(null);

                heroInv.SetBannedHeroesByCharacter(null);
            }
        }

        UpdateHeroInventorySlotSelectMarker();

        // Reapplied on every call, including when nothing was redrawn, so the property ban follows
        // act.
        if (currentInfo.world == WORLD_TYPE.CULVERT || currentInfo.IS_PROPDUNGEON_HARD)
        {
            heroInv.SetBannedHeroesByProp(UtilFunctions.EnterCulvertProp(act));
        }
    }

    /// <summary>
    /// The friend list counts as unchanged only when each position holds the same leader id as
    /// before, so a reordered list also redraws.
    /// </summary>
    private void RefreshFriendSlots( FriendInformation[] data )
    {
        currentMode = HERO_MODE.FRIENDS;

        bool bDirty = false;

        // 인벤토리 내부의 친구 리스트와 갯수가 다르면 다시 그린다
        if( data.Length != heroInv.COUNT )
            bDirty = true;
        else { // 갯수가 같다면 친구들을 서로 비교한다
            for( int i = 0; i < data.Length; ++i )
            {
                if( heroInv.COUNT <= i )
                    continue;
            
                FriendInformation friend = data[i];
                if( friend.leaderInfo.id != heroInv.GetHeroInfo( i ).id ) {
                    bDirty = true;
                    break;
                }
            }
        }

        if( bDirty ) {
            heroInv.Initialize( data );
        }

        UpdateHeroInventorySlotSelectMarker();

        currentMode = HERO_MODE.FRIENDS;

        if (currentInfo.world == WORLD_TYPE.CULVERT || currentInfo.IS_PROPDUNGEON_HARD)
        {
            heroInv.SetBannedHeroesByProp(UtilFunctions.EnterCulvertProp(act));
        }
    }

    /// <summary>
    /// Same change test as RefreshFriendSlots, applied to guild members.
    /// </summary>
    private void RefreshGuildmemberSlots( GuildMemberInformation[] data )
    {
        currentMode = HERO_MODE.MERCENARY;

        bool bDirty = false;

        // 인벤토리 내부의 친구 리스트와 갯수가 다르면 다시 그린다
        if( data.Length != heroInv.COUNT )
            bDirty = true;
        else { // 갯수가 같다면 친구들을 서로 비교한다
            for( int i = 0; i < data.Length; ++i )
            {
                if( heroInv.COUNT <= i )
                    continue;
            
                GuildMemberInformation friend = data[i];
                if( friend.leaderInfo.id != heroInv.GetHeroInfo( i ).id ) {
                    bDirty = true;
                    break;
                }
            }
        }

        if( bDirty ) {
            heroInv.Initialize( data );
        }

        UpdateHeroInventorySlotSelectMarker();

        // 길드 파티모드이고 길드스테이지일 때는 무조건 소환권을 허용한다
        if(currentInfo.world == WORLD_TYPE.GUILDPRACTICE || currentInfo.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
        {
            for (int i = 0;i < heroInv.heroInfos.Count;i++)
            {
                heroInv.SetAlwaysUseForGuild(heroInv.heroInfos[i].KEY_UID, true);
            }
        }
        currentMode = HERO_MODE.MERCENARY;
    }

    /// <summary>
    /// Ignored while the toggle turns off or before setup ends. The index comes from the last
    /// character of the toggle name: "Party2" gives 2, and a non-digit leaves 0 because TryParse
    /// sets 0 on failure.
    /// </summary>
    public void OnSelectParty(UIToggle toggle)
    {
        if (!toggle.value || !m_bInitialized)
            return;

        int nextIndex = 0;
        int.TryParse(toggle.name.Substring(toggle.name.Length - 1), out nextIndex);

        StartCoroutine( ChangeActivePartySlot( nextIndex ) );
    }

    /// <summary>
    /// For guild arena defence, switching away from an unsaved deck asks first. Cancelling
    /// reselects the old tab, while confirming reloads both decks from the cache and drops the
    /// edits. It then stores the new index, recomputes disabled heroes, redraws the slots and
    /// reloads whichever list is shown.
    /// </summary>
    private IEnumerator ChangeActivePartySlot(int slotIndex)
    {
        if (CurrentPartyType == PARTY_TYPE.GUILD_ARENA_DEFENCE && slotIndex != LastActivePartyIndex)
        {
            // 길드 수비 덱 변경시 저장되지 않은 변경사항 체크
            var userDataManager = UserDataManager.Instance();
            if (!temp_parties[LastActivePartyIndex].IsSame(userDataManager.GetParty(CurrentPartyType, LastActivePartyIndex))) {
                bool bCancel = false;
                yield return MessageBox.ShowYesNo("Text_GuildWar_NotSavedPartyWarningForSlotChanging", cancel => bCancel = cancel);
                if (bCancel) {
                    partyIndex[LastActivePartyIndex].value = true;
                    yield break;
                }
                InitTempParties();
            }
        }

        LastActivePartyIndex = slotIndex;
        
        if( UtilFunctions.IstWorldBossParty( CurrentPartyType ) )
        {
            // Removes the new party's own heroes from the used keys; UpdateDisableHeroes below
            // then rebuilds the keys from the other world-boss parties.
            CurrentPartyHeroDisableFree( slotIndex );
        }
        UpdateDisableHeroes();
        UpdateSlots( slotIndex );

        switch (currentMode)
        {
            case HERO_MODE.HEROES:
                OnMyToggle( myHeroesToggle );
                break;
            case HERO_MODE.FRIENDS:
                OnFriends( friendsToggle );
                break;
            case HERO_MODE.MERCENARY:
                OnMercenarys(mercenaryToggle);
                break;
        }
    }

    /// <summary>
    /// Heroes already placed in another deck of the same set are blocked. Guild arena defence
    /// blocks the other of decks 0 and 1. World boss blocks the other two of parties 0 to 2. Both
    /// also set the redraw flag for RefreshMyHeroSlots.
    /// </summary>
    private void UpdateDisableHeroes()
    {
        if( CurrentPartyType == PARTY_TYPE.GUILD_ARENA_DEFENCE ) {
            bUpdatedDisableHeroes = true;

            TempPartyInfo oppositeParty;
            if ( LastActivePartyIndex == 0 ) {
                oppositeParty = temp_parties[1];
            } else {
                oppositeParty = temp_parties[0];
            }

            List<int> vnums = new List<int>();
            foreach( var heroInfo in oppositeParty.heroesInfo ) {
                if( heroInfo == null ) continue;
                vnums.Add( heroInfo.vnum );
            }
            SetUsedHeroesByCharacter( vnums );
            heroInv.SetDisableHeroesByCharacter( vnums.ToArray() );
        }
        // 월드 보스에서는 2개 팀 이상 있다면 나머지 팀에 들어 있는 캐릭터를 사용 불가 처리
        if( UtilFunctions.IstWorldBossParty( CurrentPartyType ) )
        {
            bUpdatedDisableHeroes = true;
            // GetWorldBossUsedHero returns full vnums; SetUsedHeroesByCharacter divides them by
            // 100 into keys.
            List<int> vnums = GetWorldBossUsedHero( LastActivePartyIndex );
            if( vnums != null ) {
                SetUsedHeroesByCharacter( vnums );
                heroInv.SetDisableHeroesByCharacter( vnums.ToArray() );
            }
        }
    }

    /// <summary>
    /// Empties the slots that stay locked for this stage, in opened_slots order. With 3 slots, i
    /// runs from 3 to 7 and clears physical slots 2, 4, 5, 6 and 7, keeping 1, 3 and 0. The slots
    /// are emptied in the temp party only, not in the saved party.
    /// </summary>
    private void UpdateSlots(int partyIndex)
    {
        TempPartyInfo partyInfo = temp_parties[partyIndex];
        for( int i = 0; i < MAX_SLOT; i++ ) {
            if( i >= currentInfo.slots ) {
                int slot = opened_slots[i];
                partyInfo.heroesInfo[slot] = null;
                partyInfo.friendInfo[slot] = null;
                partyInfo.guildMemberInfo[slot] = null;
            }
        }

        RefreshPartySlots();
    }

    public void OnBackButton()
    {
        StartCoroutine( CheckBack() );
    }

    /// <summary>
    /// During guild war defence time, leaving asks to confirm when either deck differs from the
    /// saved one or, if both match, when either deck is empty. Cancelling keeps the panel open.
    /// World boss clears the used keys before closing, since they only describe this panel's
    /// parties.
    /// </summary>
    private IEnumerator CheckBack()
    {
        if (CurrentPartyType == PARTY_TYPE.GUILD_ARENA_DEFENCE) {
            var userDataManager = UserDataManager.Instance();
            if (userDataManager.IsGuildWarDefenceTime) {
                if ( !temp_parties[0].IsSame(userDataManager.GetParty(CurrentPartyType, 0)) ||
                        !temp_parties[1].IsSame(userDataManager.GetParty(CurrentPartyType, 1)) ) {
                    bool bCancel = false;
                    yield return MessageBox.ShowYesNo("Text_NotSavedGuildWarDefencePartyWarning", cancel => bCancel = cancel);
                    if (bCancel)
                        yield break;
                } else if( temp_parties[0].COUNT == 0 || temp_parties[1].COUNT == 0 ) {
                    bool bCancel = false;
                    yield return MessageBox.ShowYesNo("Text_SomeGuildWarDefencePartyAreEmptyWarning", cancel => bCancel = cancel);
                    if (bCancel)
                        yield break;
                }
            }
        }

        if( UtilFunctions.IstWorldBossParty( CurrentPartyType ) )
        {
            this.used_vnums.Clear();
        }
        Back();
    }

    //월드보스덱은 파티 3개라 파티 바뀔 때마다 사용제한 free 코드
    protected void CurrentPartyHeroDisableFree( int indx )
    {
        TempPartyInfo tempParty = temp_parties[ indx ];
        if( tempParty.COUNT == 0 )
        {
            return;
        }

        foreach( var heroInfo in tempParty.heroesInfo ) {
            if( heroInfo == null ) continue;
            SetUsedHeroesByCharacterRemove( heroInfo.vnum );
        }

        return;

    }

    //월드보스에서 새로운 팀으로 전환 될 때 Indx번호 파티 렌더링 될 때는 넣을 수 없어야 해서 제한을 할 리스트 리턴
    protected List<int> GetWorldBossUsedHero( int PartyIndx )
    {

        if (PartyIndx > 3)
        {
            Debug.LogWarning("WorldBossParty Indx 3 over");
            return null;
        }

        List<int> retVnums = new List<int>();

        int firstOtherIndex = 1;
        int secondOtherIndex = 2;
        switch (PartyIndx) {
            case 1: firstOtherIndex = 0; break;
            case 2: firstOtherIndex = 0; secondOtherIndex = 1; break;
        }

        TempPartyInfo firstOtherParty = temp_parties[ firstOtherIndex ];
        TempPartyInfo secondOtherParty = temp_parties[ secondOtherIndex ];

        foreach( var heroInfo in firstOtherParty.heroesInfo ) {
            if( heroInfo == null ) continue;
            retVnums.Add( heroInfo.vnum );
        }
        foreach( var heroInfo in secondOtherParty.heroesInfo ) {
            if( heroInfo == null ) continue;
            retVnums.Add( heroInfo.vnum );
        }

        return retVnums;

    }

    /// <summary>
    /// On the world map, the panel closes. Ordinary stages reopen their battle info, and hard EXAM
    /// passes ignore_uids so the exclusions carry over. Arena offence with "ArenaBattleList" at 0
    /// sets it to 1. In battle the panel is closed through UILoadManager. New-hero marks are
    /// cleared and the delegate gets null either way.
    /// </summary>
    private void Back()
    {
        WorldMapScript worldScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
        UIBattleHUD battleScripts = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
        if (worldScript != null)
        {
            worldScript.CloseBattleParty();
            if (currentInfo.world != WORLD_TYPE.ARENA_DEFENCE_DECK &&
                    currentInfo.world != WORLD_TYPE.ARENA_OFFENSE &&
                    currentInfo.world != WORLD_TYPE.ARENATWO &&
                    currentInfo.world != WORLD_TYPE.FRIEND_BATTLE &&
                    currentInfo.world != WORLD_TYPE.GUILDRAID &&
                    currentInfo.world != WORLD_TYPE.GUILDPRACTICE &&
                    currentInfo.world != WORLD_TYPE.GUILDPRACTICE_CONTINUE &&
                    currentInfo.world != WORLD_TYPE.GUILDARENA &&
                    currentInfo.world != WORLD_TYPE.GUILDARENA_DEFENCE_DECK) {

                if( currentInfo.world == WORLD_TYPE.EXAM && currentInfo.difficulty == DUNGEON_DIFFICULTY.HARD ) {
                    worldScript.OpenBattleInfo( world, act, stage, difficult, null, ignore_uids );
                } else {
                    worldScript.OpenBattleInfo( world, act, stage, difficult );
                }
            }
            else
            {
                if( currentInfo.world == WORLD_TYPE.ARENA_OFFENSE && PlayerPrefsScript.GetInt( "ArenaBattleList", 0 ) == 0 ) {
                    PlayerPrefsScript.SetInt( "ArenaBattleList", 1 );
                }
            }
        } else if( battleScripts != null ) {
            UILoadManager.Instance().Close( this.gameObject );
        }

        UserDataManager.Instance().ClearHeroNew();

        if( enterDelegate != null )
            enterDelegate.Invoke( null );
    }

    /// <summary>
    /// In normal mode a click on a party slot removes its occupant. A friend or guild member that
    /// is not in the party is added instead, while own heroes are only ever removed. In leader mode
    /// the click picks the leader and ends leader mode. Either way the leader is then refreshed and
    /// the slots redrawn.
    /// </summary>
    public void OnPartySlotClick( HeroSlot slot )
    {
        TempPartyInfo temp_party = temp_parties[LastActivePartyIndex];
        HeroSlot[] partySlots = GetPartySlots();

        if( leaderButton.value == false ) {
            if( slot.IS_FRIEND ) {   // 친구 리스트일 때
                int idx = temp_party.FindIndexFriend( slot.FRIEND_GUID );   // 이미 포함된 친구임?
                if( idx != -1 ) {
                    temp_party.RemoveAt( idx );
                    if( currentMode == HERO_MODE.FRIENDS ) {
                        heroInv.SetSelectHeroStatus( slot.FRIEND_GUID, false, false, false, false );
                        slot.Initialize( null );
                        UISoundManager.Instance().PlaySound( UISoundManager.UISOUNDKEY.UI_SlotOff );
                    }
                }
                else {  // 포함되지 않은 친구
                    temp_party.AddFriend( slot.FRIEND_INFO );
                    if( currentMode == HERO_MODE.FRIENDS )
                        heroInv.SetSelectHeroStatus( slot.FRIEND_GUID, true, false, false, false );
                }
            }
            else if( slot.IS_GUILD )
            {
                int idx = temp_party.FindIndexMercenary( slot.GUILDMEMBER_GUID );
                if( idx != -1 )
                {
                    temp_party.RemoveAt( idx );
                    if( currentMode == HERO_MODE.MERCENARY )
                    {
                        heroInv.SetSelectHeroStatus( slot.GUILDMEMBER_GUID, false, false, false, false );
                        slot.Initialize( null );
                        UISoundManager.Instance().PlaySound( UISoundManager.UISOUNDKEY.UI_SlotOff );
                    }
                }
                else
                {
                    // GUILDRAID pins a mercenary to slot 4; other types take the first empty slot.
                    temp_party.AddMercenery( slot.GUILDMEMBER_INFO, CurrentPartyType == PARTY_TYPE.GUILDRAID ? 4 : -1);
                    if( currentMode == HERO_MODE.MERCENARY )
                        heroInv.SetSelectHeroStatus( slot.GUILDMEMBER_GUID, true, false, false, false );
                }
            }
            else {      // 내 캐릭터 리스트일 때
                // HeroSlot에서 UID를 가진 변수는 UID(히어로 개체의 것), FRIEND_GUID(친구 개체의 것) 두 가지가 있다
                // 그러니까 한 쪽이 0이라면 나머지 한쪽은 없다고 간주해도 된다. FRIEND_GUID == 0 이면 slot은 히어로 슬롯이다
                int idx = temp_party.FindIndex( slot.UID );
                if (slot.IS_SCENARIO) {
                    idx = temp_party.FindIndexScenario(slot.UID);
                }

                if( idx != -1 ) {
                    temp_party.RemoveAt( idx );
                    if( currentMode == HERO_MODE.HEROES ) {
                        if(UtilFunctions.IstWorldBossParty(CurrentPartyType) )
                        {
                            SetUsedHeroesByCharacterRemove(slot.GetCharacterInformation().proto.vnum);
                        }

                        heroInv.SetSelectHeroStatus( slot.UID, false, false, false, slot.IS_SCENARIO );
                        slot.Initialize( null );
                        UISoundManager.Instance().PlaySound( UISoundManager.UISOUNDKEY.UI_SlotOff );
                        UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_PARTY_REMOVE);
                    }
                }
            }
        }
        else {      // 리더 선택 상태일 때
            // 길드 원정대일 시 길드 파견대원으로 강제 된 슬롯에서는 선택 해제를 제한
            leaderButton.value = false;
            // Slot 4 holds the forced guild member in guild raid and practice, so it cannot become
            // the leader here.
            if(CurrentPartyType == PARTY_TYPE.GUILDRAID || CurrentPartyType == PARTY_TYPE.GUILDPRACTICE)
            {
                if(slot == partySlots[4])
                {
                    return;
                }
            }
            if( slot.isEmpty == false ) {
                // 인벤토리 슬롯이 아니라 파티 슬롯이 클릭된 상태이므로, 여기서 UID를 잡으면 안 되고
                // 슬롯의 히어로 인포로 원하는 값을 얻은 다음 temp_party에 있는 값과 검색해야 정상적으로 완료 된다
                for( int i = 0; i < 8; i++ ) {
                    CharacterInformation ci = temp_party.heroesInfo[i];

                    if( ci == slot.GetCharacterInformation() ) {
                        temp_party.leader = i;
                        break;
                    }
                }
                UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_PARTY_LEADER_CHANGE);
            }
        }

        temp_party.RefreshLeader( currentInfo.slots );
        RefreshPartySlots();
    }

    /// <summary>
    /// Same family means the same vnum / 10, so 801231 and 801235 match through 80123. This
    /// grouping is finer than the vnum / 100 keys used for the used and banned lists.
    /// </summary>
    protected bool CheckSameFamily(int vnum, int dest_vnum)
    {
        if (vnum / 10 == dest_vnum / 10)
            return true;
        return false;
    }

    /// <summary>
    /// True when any member of the active party is in the same family as the slot's hero, which
    /// blocks two versions of one hero.
    /// </summary>
    protected bool CheckDuplicateHero(HeroSlot slot)
    {
        int vnum = 0;
        vnum = slot.GetCharacterInformation().proto.vnum;
        
        TempPartyInfo tempParty = temp_parties[LastActivePartyIndex];
        for( int i = 0; i < 8; ++i )
        {
            var info = tempParty.heroesInfo[i];
            if( info == null )
                continue;
            if( CheckSameFamily( info.proto.vnum, vnum ) )
            {
                return true;
            }
        }

        return false;
    }

    protected bool CheckBannedHero(HeroSlot slot)
    {
        return CheckBannedHero(slot.GetCharacterInformation());
    }

    /// <summary>
    /// A hero is banned when its vnum / 100 key is found in the sorted banned list; a null list
    /// bans nothing.
    /// </summary>
    protected bool CheckBannedHero(CharacterInformation charInfo)
    {
        int vnum = 0;
        vnum = charInfo.proto.vnum / 100;

        return ( null != banned_vnums && (banned_vnums.BinarySearch(vnum) >= 0));
    }

    protected bool CheckUsedHero(HeroSlot slot)
    {
        return CheckUsedHero(slot.GetCharacterInformation());
    }

    /// <summary>
    /// Same lookup as CheckBannedHero, on used_vnums.
    /// </summary>
    protected bool CheckUsedHero(CharacterInformation charInfo)
    {
        int vnum = 0;
        vnum = charInfo.proto.vnum / 100;

        return (null != used_vnums && (used_vnums.BinarySearch(vnum) >= 0));
    }

    /// <summary>
    /// Applies only to CULVERT and hard prop dungeons. Acts 1 to 5 map to Water, Forest, Fire, Dark
    /// and Light, and a hero is banned when its property differs. Any other act leaves the required
    /// property at None, so every hero whose property is not None is banned.
    /// </summary>
    protected bool CheckCulvertBannedHero( HeroSlot slot )
    {
        if( world != WORLD_TYPE.CULVERT && false == currentInfo.IS_PROPDUNGEON_HARD ) {
            return false;
        }

        PROPERTY_TYPE itemProp = slot.GetCharacterInformation().proto.Prop;
        PROPERTY_TYPE dungeonProp = PROPERTY_TYPE.None;
        switch( act ) {
            case 1 : dungeonProp = PROPERTY_TYPE.Water; break;
            case 2 : dungeonProp = PROPERTY_TYPE.Forest; break;
            case 3 : dungeonProp = PROPERTY_TYPE.Fire; break;
            case 4 : dungeonProp = PROPERTY_TYPE.Dark; break;
            case 5 : dungeonProp = PROPERTY_TYPE.Light; break;
        }

        if( itemProp != dungeonProp ) {
            return true;
        }
        return false;
    }


    /// <summary>
    /// For an active object, switching it off and on fires OnDisable then OnEnable, so its
    /// components refresh their display without ending up in a different state.
    /// </summary>
    protected void RefreshPartySlotsLavel()
    {
        for( int i = 0; i < partyLavelObjects.Length; ++i )
        {
            bool Toggle = partyLavelObjects[i].activeSelf;
            partyLavelObjects[i].SetActive(!Toggle);
            partyLavelObjects[i].SetActive(Toggle);
        }
    }


    /// <summary>
    /// Draws each temp party slot into the slot with the same index and may also remove members. A
    /// wrong property in a hard prop dungeon, an id in ignore_uids, or a banned or culvert-banned
    /// hero is dropped. A used hero is only greyed out. World boss skips all marking and these
    /// removals.
    /// </summary>
    protected void RefreshPartySlots()
    {
        TempPartyInfo temp_party = temp_parties[LastActivePartyIndex];
        HeroSlot[] partySlots = GetPartySlots();

        for( int i = 0; i < 8; ++i ) {
            // The guild arena and world-boss slot arrays can be shorter than 8; slots past their
            // length are not drawn.
            if( i >= partySlots.Length )
                break;

            HeroSlot slot = partySlots[i];
            if( temp_party.heroesInfo[i] == null ) {
                slot.Initialize( null );
            }
            else {
                CharacterInformation ci = temp_party.heroesInfo[i];
                if( temp_party.IsMyHero( i ) || temp_party.IsScenario( i ) )
                    slot.Initialize( ci );
                else if( temp_party.IsFriend( i ) )
                    slot.Initialize( temp_party.friendInfo[i] );
                else if( temp_party.IsGuildMember( i ) ) {
                    slot.Initialize( temp_party.guildMemberInfo[i] );
                    if( world == WORLD_TYPE.GUILDPRACTICE || world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
                    {
                        slot.SetAlwaysAvailUseForGuild( true );
                    }
                    else
                    {
                        slot.SetAlwaysAvailUseForGuild( false );
                    }
                }

                //시공의 틈이 false 일때 true를 리턴하면 파티에서 강제 제거
                if( currentInfo.IS_PROPDUNGEON_HARD && CheckCulvertBannedHero( slot ) )
                {
                    temp_party.RemoveAt( i );
                    slot.Initialize( null );
                }
                else
                { 
                    bool markHeroes = true;
                    // 월드 보스시에는 HERO 표시가 전혀 안나오게 해야한다.
                    if ( world == WORLD_TYPE.WORLDBOSS)
                    {
                        markHeroes = false;
                    }

                    if (markHeroes )
                    {
                        if (temp_party.IsScenario(i))
                        {
                            slot.SetFriendMarker(true);
                        }
                        else if (temp_party.IsMyHero(i))
                        {
                            #region 이미 파티에 포함된 케릭터
                            if ( ignore_uids != null && ignore_uids.Contains( ci.id ) )
                            {
                                temp_party.RemoveAt( i );
                                slot.Initialize( null );
                            }
                            else
                            #endregion
                            {
                                if ( CheckUsedHero( slot ) )
                                {
                                    slot.SetDisable( true );
                                }

                                if ( CheckBannedHero( slot ) || CheckCulvertBannedHero( slot ))
                                {
                                    temp_party.RemoveAt( i );
                                    slot.Initialize( null );
                                }
                            }
                        }
                    }
                }
            }
        }
        // 비무 덱은 무조건 5자리를 모두 채워야한다
        if ( temp_party.COUNT == 0 && CurrentPartyType == PARTY_TYPE.GUILD_ARENA_DEFENCE )
        {
            // An empty guild defence deck shows a fixed character in slot 0 as a display
            // placeholder; the temp party itself stays empty.
            partySlots[0].Initialize(908500, 1, 1, false, false, false, false, 0, 0, 0);
        }

        // Runs after the removals above so that a removed leader is replaced.
        temp_party.RefreshLeader( currentInfo.slots );

        RefreshPartySlotsLavel();
        LeaderUpdate();

        UpdateNextSlot();
    }

    /// <summary>
    /// Removes the clicked hero if it is already in the active party; otherwise checks capacity and
    /// the hero's eligibility and adds it. Each refusal returns early, some with a message. Finally
    /// the leader is refreshed and the slots redrawn.
    /// </summary>
    public void OnHeroInventorySlotClick( HeroSlot slot )
    {
        if (!temp_parties.ContainsKey(LastActivePartyIndex))
        {
            Debug.LogWarning("Not found key " + LastActivePartyIndex);
        }
        WorldDungeonRewardData stageInfo;
        // Guild practice reads the GUILDRAID row, as in Initialize, so the capacity comes from the
        // same slot count.
        if (world == WORLD_TYPE.GUILDPRACTICE || world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
        {
            stageInfo = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.GUILDRAID, act, stage, difficult);
        }
        else
        {
            stageInfo = GameDataTable.Instance().GetStageRewardInfo(world, act, stage, difficult);
        }

        TempPartyInfo temp_party = temp_parties[LastActivePartyIndex];

        bool expanded = false;
        // Looks the hero up with the search that matches its kind, because friend and guild
        // entries are keyed by account id rather than hero id.
        int idx = -1;
        if (slot.IS_SCENARIO) {
            idx = temp_party.FindIndexScenario(slot.UID);
        }
        else if (slot.IS_FRIEND) {
            idx = temp_party.FindIndexFriend(slot.FRIEND_GUID);
        }
        else if (slot.IS_GUILD) {
            idx = temp_party.FindIndexMercenary(slot.GUILDMEMBER_GUID);
        }
        else {
            idx = temp_party.FindIndex(slot.UID);
        }

        if( idx != -1 ) { // 포함된 경우
            expanded = true;
            heroInv.SetSelectHeroStatus( slot.UID, false, false, slot.IS_FRIEND || slot.IS_GUILD , slot.IS_SCENARIO);
            if (UtilFunctions.IstWorldBossParty(CurrentPartyType))
            {
                SetUsedHeroesByCharacterRemove(slot.GetCharacterInformation().proto.vnum);
            }
            temp_party.RemoveAt( idx );
            UISoundManager.Instance().PlaySound( UISoundManager.UISOUNDKEY.UI_SlotOff );
        }
        else {      // 포함되지 않은 경우
            // A mercenary does not count toward capacity. With 5 slots and 4 own heroes plus a
            // mercenary, 5 - 1 = 4 is below 5, so the add goes ahead.
            if( temp_party.COUNT - (temp_party.HAS_MERCENERY ? 1 : 0 ) >= stageInfo.slots )
            {
                // 길드 원정대일때는 첫 슬롯에 용병이 들어가있을 수도 있기 때문에 예외처리
                if(CurrentPartyType == PARTY_TYPE.GUILDRAID || CurrentPartyType == PARTY_TYPE.GUILDPRACTICE)
                {
                    if(temp_party.IsGuildMember(5))
                    {
                        return;
                    }
                    if(slot.IS_GUILD)
                    {
                        // 허용
                    }else
                    {
                        return;
                    }
                }else
                {
                    return;
                }
            }

            if (slot.IS_SCENARIO) {
                var scenarioInfo = slot.GetCharacterInformation() as CharacterInformationScenario;
                if (scenarioInfo.CAN_USE == false)
                    return;
            }
            else if (slot.IS_FRIEND || slot.IS_GUILD) {
                FriendInformation friend = slot.IS_FRIEND ? slot.FRIEND_INFO : slot.GUILDMEMBER_INFO;
                // Guild practice ignores the guild member's cooldown, matching the always-usable
                // marks set by RefreshGuildmemberSlots.
                if (friend.CAN_USE == false && this.world != WORLD_TYPE.GUILDPRACTICE && this.world != WORLD_TYPE.GUILDPRACTICE_CONTINUE)
                    return;

                // At most one friend and one guild member can be in a party at a time.
                if (slot.IS_FRIEND && temp_party.HAS_FRIEND)
                {
                    MessageBox.ShowOk("Text_UseFriendOnlyOneChoice", _ => { }, "Text_OK"
                        , 10000 );
                    return;
                }
                else if (slot.IS_GUILD && temp_party.HAS_MERCENERY)
                {
                    MessageBox.ShowOk("Text_UseGuildOnlyOneChoice", _ => { }, "Text_OK"
                        ,10000);
                    return;
                }
            }

            // ignore_uids is checked only while the own-hero list is shown, where the slot UID is
            // a hero id.
            if (currentMode == HERO_MODE.HEROES && ignore_uids != null && ignore_uids.Contains(slot.UID))
            {
                return;
            }

            if (CheckDuplicateHero(slot))
            {
                MessageBox.ShowOk("Text_CannotAddToParty_Duplicated_Vnum", _ => { }, "Text_OK"
                    , 10000);
                return;
            }

            if( CheckBannedHero( slot ) )
            {
                MessageBox.ShowOk( "Text_CannotAddToParty_BannedVnum", _ => { }, "Text_OK"
                    ,10000);
                return;
            }

            // A used hero is always refused, but only guild arena and world-boss types explain
            // why.
            if( CheckUsedHero( slot ) )
            {
                if( CurrentPartyType == PARTY_TYPE.GUILD_ARENA_DEFENCE )
                {
                    MessageBox.ShowOk( "Text_CannotAddToParty_UsedAnotherDefenceParty", _ => { }, "Text_OK"
                        ,10000);
                } else if( CurrentPartyType == PARTY_TYPE.GUILD_ARENA_OFFENCE ) {
                    MessageBox.ShowOk("Text_CannotAddToParty_UsedAnotherOffenceParty", _ => { }, "Text_OK"
                        ,10000);
                } else if( UtilFunctions.IstWorldBossParty( CurrentPartyType ) ) {
                    MessageBox.ShowOk( "Text_CannotAddToParty_UsedAnotherWorldBossParty", _ => { }, "Text_OK"
                        , 10000 );
                }
                
                return;
            }

            // World boss records the new hero's key at once, so the other two parties cannot take
            // the same hero.
            if( UtilFunctions.IstWorldBossParty( CurrentPartyType ) )
            {
                CharacterInformation Cinfo = slot.GetCharacterInformation();
                if( Cinfo != null )
                {
                    this.SetUsedHeroesByCharacter( Cinfo.proto.vnum );
                }
            }

            if (slot.IS_FRIEND)
                temp_party.AddFriend(slot.FRIEND_INFO);
            else if (slot.IS_GUILD)
                temp_party.AddMercenery(slot.GUILDMEMBER_INFO, (CurrentPartyType == PARTY_TYPE.GUILDRAID || CurrentPartyType == PARTY_TYPE.GUILDPRACTICE) ? 4 : -1);
            else
                temp_party.Add(slot.GetCharacterInformation());

            heroInv.SetSelectHeroStatus(slot.UID, true, false, slot.IS_FRIEND, slot.IS_SCENARIO);
            UtilFunctions.SendTutorialMessage( TutorialScript.EVENT.EVENT_PARTY_ADD );

            UISoundManager.Instance().PlaySound( UISoundManager.UISOUNDKEY.UI_SlotOn );
        }
        
        // After an add, a leader without a leader skill is cleared. RefreshLeader then picks the
        // first hero with leader_level above 0.
        if( expanded == false ) {
            if( temp_party.leader != -1 ) {
                if(temp_party.HasLeaderSkill(temp_party.leader)==false)
                    temp_party.leader = -1;
            }
        }

        temp_party.RefreshLeader( currentInfo.slots );
        RefreshPartySlots();
    }

    /// <summary>
    /// Clears every marker, then marks the first empty slot in array order.
    /// </summary>
    public void UpdateNextSlot()
    {
        HeroSlot[] partySlots = GetPartySlots();
        foreach (HeroSlot slot in partySlots)
            slot.ShowSelectMarker(false);

        foreach (HeroSlot slot in partySlots)
        {
            if (slot.isEmpty)
            {
                slot.ShowSelectMarker(true);
                break;
            }
        }
    }

    // 자동 시작
    public void OnAutoBattleEnter()
    {
        StartCoroutine(StartAutoBattleEnter());
    }

    /// <summary>
    /// Runs only when the "AutoBattle" pref is 0, and needs the difficulty's gold price. The dialog
    /// callback gets true for cancel, so bSuccese is its negation. Confirming sets the per-world
    /// "_AutoSkill" and "_SpeedMode" prefs, for example "DUNGEON_AutoSkill", and enters the stage.
    /// </summary>
    private IEnumerator StartAutoBattleEnter()
    {
        // 자동 진행을 처음 선택해서 들어왔다면,
        if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0)
        {
            int needGold = Constants.GetAutoBattleNeedGold(difficult);

            if (UserDataManager.Instance().userinfo.gold < needGold)
            {
                MessageBox.ShowOk("Text_NotEnoughGold", _ => { }, "Text_OK");
                yield break;
            }

            string msg_str = string.Format(Localization.Get( "Text_AutoBattle_Notice" ), needGold);

            bool bSuccese = false;
            yield return MessageBox.ShowYesNo(msg_str, success => bSuccese = !success, "Text_OK", "Text_Cancel" );
            
            // 그래도 진행되면,
            if (bSuccese)
            {
                string dungeonType_AutoSkill = world.ToString() + "_AutoSkill";
                string dungeonType_Speed = world.ToString() + "_SpeedMode";

                PlayerPrefsScript.SetInt(dungeonType_AutoSkill, 1);
                PlayerPrefsScript.SetInt(dungeonType_Speed, 1);

                yield return StartCoroutine(StartEnterDungeon());
            }
            // 근데 자동 진행을 끄면 입장 중지
            else
                yield break;
        }
    }

    /// <summary>
    /// The tutorial event is sent before StartEnterDungeon runs any of its checks.
    /// </summary>
    public void OnEnterDungeon()
    {
        UtilFunctions.SendTutorialMessage( TutorialScript.EVENT.EVENT_BATTLE_ENTER );

        StartCoroutine( StartEnterDungeon() );
    }

    /// <summary>
    /// Party types other than the two defence types do nothing here.
    /// </summary>
    public void SaveArenaDefenceDeck()
    {
        if( CurrentPartyType == PARTY_TYPE.ARENA_DEFENCE )
        {
            StartCoroutine( ProcessSaveArenaDeck() );
        }
        else if(CurrentPartyType == PARTY_TYPE.GUILD_ARENA_DEFENCE)
        {
            StartCoroutine(ProcessSaveGuildArenaDeck());
        }

    }

    /// <summary>
    /// An empty deck is refused; an under-filled deck and a full deck each ask for confirmation
    /// with their own message. Only slots 0 to 4 and the leader are sent, then the panel is hidden.
    /// </summary>
    private IEnumerator ProcessSaveArenaDeck() {
        TempPartyInfo activeParty = temp_parties[LastActivePartyIndex];

        if( activeParty.COUNT == 0 ) {
            yield return MessageBox.ShowOk( "Text_League_ArenaDeck_NoOrganization", x => { } );
            yield break;
        }

        if( activeParty.COUNT < currentInfo.slots ) {
            bool bCancel = false;
            yield return MessageBox.ShowYesNo( "Text_League_ArenaDeck_NotEnough", cancel => bCancel = cancel );
            if( bCancel ) {
                yield break;
            }
        }
        else {
            bool bCancel = false;
            yield return MessageBox.ShowYesNo( "Text_League_ArenaSave", cancel => bCancel = cancel );
            if( bCancel ) {
                yield break;
            }
        }

        Party arenaParty = new Party();
        arenaParty.slot0 = activeParty.GetUID( 0 );
        arenaParty.slot1 = activeParty.GetUID( 1 );
        arenaParty.slot2 = activeParty.GetUID( 2 );
        arenaParty.slot3 = activeParty.GetUID( 3 );
        arenaParty.slot4 = activeParty.GetUID( 4 );
        arenaParty.leader = activeParty.leader;

        yield return StartCoroutine(UserDataManager.Instance().SetArenaDefenceParty(arenaParty));

        this.gameObject.SetActive( false );
        yield return null;
    }

    /// <summary>
    /// An under-filled deck, including an empty one, only asks for confirmation. After the save the
    /// temp parties are reloaded from the cache, and IsSame shows whether the saved deck matches
    /// what was sent. A mismatch redraws the lists and slots from the cached data.
    /// </summary>
    private IEnumerator ProcessSaveGuildArenaDeck()
    {
        TempPartyInfo activeParty = temp_parties[LastActivePartyIndex];

        if( activeParty.COUNT < currentInfo.slots ) {
            bool bCancel = false;
            yield return MessageBox.ShowYesNo("Text_SomeGuildWarDefencePartyAreNotFullySetWarning", cancel => bCancel = cancel);
            if( bCancel ) {
                yield break;
            }
        }

        Party defenceParty = new Party();
        defenceParty.slot0 = activeParty.GetUID( 0 );
        defenceParty.slot1 = activeParty.GetUID( 1 );
        defenceParty.slot2 = activeParty.GetUID( 2 );
        defenceParty.slot3 = activeParty.GetUID( 3 );
        defenceParty.slot4 = activeParty.GetUID( 4 );
        defenceParty.leader = activeParty.leader;

        GameObject loading = UtilFunctions.GetLoadingProgress();
        yield return StartCoroutine(UserDataManager.Instance().SetGuildWarDefenceParty(defenceParty, LastActivePartyIndex));
        loading.SendMessage("SetDestroy");

        InitTempParties();

        activeParty = temp_parties[LastActivePartyIndex];
        if (activeParty.IsSame(defenceParty))
        {
            var message = string.Format(Localization.Get("Text_GuildWarDefencePartySavedFormat"), LastActivePartyIndex + 1);
            MessageBox.ShowOk(message, b => { });
        }
        else
        {
            //서버에서 덱 설정에 문제가 발생하는 경우 대비하여 UI 갱신.
            RefreshMyHeroSlots(UserDataManager.Instance().charInfo.Values.ToArray());
            RefreshPartySlots();
        }
    }

    /// <summary>
    /// Hides every leader marker, then shows the current leader's marker and skill. A leader index
    /// past the marker array shows no marker or skill. In mercenary-leader mode the skill shown is
    /// the guild member's in slot 4, or none if that slot is empty.
    /// </summary>
    protected void LeaderUpdate()
    {
        TempPartyInfo tempParty = temp_parties[LastActivePartyIndex];
        UISprite[] leaderMarkers = GetLeaderMarkers();
        HeroSlot[] partySlots = GetPartySlots();

        foreach( var marker in leaderMarkers ) {
            marker.gameObject.SetActive( false );
        }

        if( tempParty.leader != -1 ) {
            if( tempParty.leader < leaderMarkers.Length ) {
                leaderMarkers[tempParty.leader].gameObject.SetActive( true );
                if (bMercenaryLeader == false)
                {
                    StartCoroutine(StartUpdateLeaderSkillDisplay(partySlots[tempParty.leader]));
                }
            }
        }
        else
        {
            if (bMercenaryLeader == false)
            {
                StartCoroutine(StartUpdateLeaderSkillDisplay(null));
            }
        }

        if(bMercenaryLeader == true)
        {
            if(tempParty.IsGuildMember(4) == false)
            {
                StartCoroutine(StartUpdateLeaderSkillDisplay(null));
            }
            else
            {
                StartCoroutine(StartUpdateLeaderSkillDisplay(partySlots[4]));
            }
        }
    }

    /// <summary>
    /// Checks run in order: repeat guard, battle report, full inventories, entry cost, dungeon
    /// open, then world boss or party rules and guild raid state. If all pass, it saves the party
    /// and starts the stage or pre-scenario, or hands the party to enterDelegate. Abort paths reset
    /// bEnterDungeon; a successful entry leaves it true.
    /// </summary>
    private IEnumerator StartEnterDungeon() {
        if (bEnterDungeon) {
            Debug.LogWarning("Already entering dungeon");
            yield break;
        }
        bEnterDungeon = true;

        bool IsBattleReportClear = true;

        // 리소스 데이터가 아직 해제되지 않았다면
        if (Battle.Current != null)
        {
            if ( Battle.Current.IsContinueGame == true  )
            {
                IsBattleReportClear = false;
                PlatformScript.RelaseHeroStat();
            }
        }

        if (IsBattleReportClear == true)
        {
            BattleReportTableScript.Instance().BattleReportClear();
        }

        // PvP worlds skip the full-inventory check. Grinder space matters only in CULVERT and rune
        // space only in DUNGEON and WORLDBOSS, matching OnAutoBattlePanel.
        if( currentInfo.world != WORLD_TYPE.ARENA_OFFENSE &&
            currentInfo.world != WORLD_TYPE.FRIEND_BATTLE && 
            currentInfo.world != WORLD_TYPE.ARENATWO &&
            currentInfo.world != WORLD_TYPE.GUILDARENA   )
        {

            bool HasGrinderFull = false;
            bool HasRuneFull = false;
            if( currentInfo.world == WORLD_TYPE.CULVERT )
            {
                HasGrinderFull = UserDataManager.Instance().HasGrinderFull;
            }
            if( currentInfo.world == WORLD_TYPE.DUNGEON || currentInfo.world == WORLD_TYPE.WORLDBOSS  )
            {
                HasRuneFull = UserDataManager.Instance().HasRuneFull;
            }

            if ( UserDataManager.Instance().HasHeroFull|| 
                UserDataManager.Instance().HasItemFull || 
                HasGrinderFull || 
                HasRuneFull )
            {
                StartCoroutine(CheckInventoryFull());

                bEnterDungeon = false;
                yield break;
            }
        }

        if( this.bNoCost == false )
        {
            string msg = string.Empty;
            MessageBox.PopupType popupType;
            if( !UtilFunctions.CheckDungeonCost( world, act, stage, difficult, out msg, out popupType ) ) {
                // With an OK-type cost failure in battle and "ArenaBattleList" at 0, it stops auto
                // repeat, sets the pref, hides the battle list and closes this panel before
                // showing the message.
                if( popupType == MessageBox.PopupType.POPUP_OK ) {
                    if( PlayerPrefsScript.GetInt( "ArenaBattleList", 0 ) == 0 ) {
                        UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
                        if( battleHud != null ) {
                            battleHud.SetAutoStopButton( false );
                            PlayerPrefsScript.SetInt( "ArenaBattleList", 1 );
                            if( ResultScript.Current != null && ResultScript.Current.BattleList != null ) {
                                ResultScript.Current.BattleList.SetActive( false );
                            }
                            OnBackButton();
                        }
                    }
                    yield return MessageBox.ShowOk( msg, _ => { } );
                    bEnterDungeon = false;
                }
                else if( popupType == MessageBox.PopupType.POPUP_YESNO ) {
                    bool bOK = false;
                    yield return MessageBox.ShowYesNo( msg, r => bOK = !r );
                    if( !bOK ) {
                        bEnterDungeon = false;
                        yield break;
                    }
                    if( world == WORLD_TYPE.SOUL ) {
                        if( UserDataManager.Instance().userinfo.cash < 100 ) {
                            yield return MessageBox.ShowOk( "Text_NotEnoughCash", _ => { } );
                            bEnterDungeon = false;
                            yield break;
                        }

                        bool bSuccessSoulDungeonCost = false;
                        yield return StartCoroutine( UserDataManager.Instance().BuyResource( CProductData.PRODUCT_TYPE.SOULDUNGEONCOST_1, ( r ) => bSuccessSoulDungeonCost = r ) );
                        bEnterDungeon = false;
                        if( bSuccessSoulDungeonCost ) {
                            yield return MessageBox.ShowOk( "Text_CrystalShop_BuySuccess", success => bSuccessSoulDungeonCost = !success, "Text_OK", 10001 );
                        }
                        else {
                            yield return MessageBox.ShowOk( "Unknown Error!", _ => { } );
                            yield break;
                        }

                        WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
                        if( worldmapScript ) {
                            worldmapScript.GetPropDungeon().UpdateSoulDungeonInfo();
                        }

                        int count = UserDataManager.Instance().userinfo.soulDungeonCost;
                        keyEnterLabel.text = string.Format( "{0} / {1}", count, Constants.MAX_SOUL_COST );

                    }
                    else if( world == WORLD_TYPE.GUERILLA ) {
                        if( UserDataManager.Instance().userinfo.cash < 300 ) {
                            yield return MessageBox.ShowOk( "Text_NotEnoughCash", _ => { } );
                            bEnterDungeon = false;
                            yield break;
                        }

                        bool isSuscess = false;
                        yield return StartCoroutine( UserDataManager.Instance().BuyResource( CProductData.PRODUCT_TYPE.GUERRILLACOST_1, ( r ) => isSuscess = r ) );
                        bEnterDungeon = false;
                        if( isSuscess ) {
                            yield return MessageBox.ShowOk( "Text_CrystalShop_BuySuccess", _ => { }, "Text_OK", 10001 );
                        }
                        else {
                            yield return MessageBox.ShowOk( "Text_NotResetGuerilla", _ => { } );
                            yield break;
                        }

                        WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
                        if( worldmapScript ) {
                            yield return StartCoroutine(worldmapScript.GetPropDungeon().UpdateGuerillaDungeonInfo());
                        }
                    }
                }
                yield break;
            }
        }

        {
            string msg = string.Empty;
            if( UtilFunctions.CheckDungeonOpen( world, act, stage, difficult, out msg ) == false ) {
                yield return MessageBox.ShowOk( msg, _ => { } );
                bEnterDungeon = false;
                yield break;
            }
        }


        // World boss entry starts EnterWorldBossProcess without waiting for it, leaving
        // bEnterDungeon true for that process to reset.
        if (world == WORLD_TYPE.WORLDBOSS)
        {
            bool IsSucced = false;
            WorldBossInfo WorldbossInfo = null;
            yield return StartCoroutine(UserDataManager.Instance().GetWorldBossInfo((isSucce, info) =>
            {
                IsSucced = isSucce;
                WorldbossInfo = info;
            }));

            if( !IsSucced || WorldbossInfo == null )
            {
                yield return MessageBox.ShowOk("Text_WorldBoss_Closed", _ => { });
                bEnterDungeon = false;
                yield break;
            }
            
            StartCoroutine(this.EnterWorldBossProcess());
            yield break;
        }

        
        TempPartyInfo temp_party = temp_parties[LastActivePartyIndex];
        // The party must contain someone other than a lone friend or guild member. One friend
        // alone is refused; one own hero plus a friend is accepted.
        if( temp_party.COUNT == 0 || (temp_party.COUNT == 1 && (temp_party.HAS_MERCENERY || temp_party.HAS_FRIEND)) ) {
            yield return MessageBox.ShowOk( "Text_Party_SelectParty_Plz", _ => { }, "Text_OK" );
            bEnterDungeon = false;
            yield break;
        }


        // Own heroes in the first currentInfo.slots slots whose key is in used_vnums block entry.
        Dictionary<long, CharacterInformation> charInfos = UserDataManager.Instance().charInfo;
        for (int i = 0; i < currentInfo.slots; ++i)
        {
            if (!temp_party.IsMyHero(i))
            {
                continue;
            }

            long charId = temp_party.GetUID(i);
            if (charId != 0)
            {
                if (CheckUsedHero(charInfos[charId]))
                {
                    MessageBox.ShowOk("Text_GuildWar_NotAvailableHeroInOffenceParty", b => {});
                    bEnterDungeon = false;
                    yield break;
                }
            }
        }


        // The guild raid checks need fresh guild and raid data. Another member's run in progress
        // blocks GUILDRAID, and the message shows that member's name and start time. An empty slot
        // 4 asks whether to enter without a guild member.
        if ( currentInfo.world == WORLD_TYPE.GUILDRAID ||
             currentInfo.world == WORLD_TYPE.GUILDPRACTICE ||
             currentInfo.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE )
        {
            GuildInfo guildInfo = null;
            yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(UserDataManager.Instance().userinfo.guildId, gi => guildInfo = gi));

            if ( guildInfo == null )
            {
                yield return MessageBox.ShowOk("Text_GuildInfo_Failed", _ => { });
                bEnterDungeon = false;
                yield break;
            }

            GuildRaidInfo raidInfo = null;
            yield return StartCoroutine(UserDataManager.Instance().GetGuildRaidInfo(UserDataManager.Instance().userinfo.guildId, gr => raidInfo = gr, false));


            if ( raidInfo != null && raidInfo.currentJoinUserNFGUID != 0 && this.currentInfo.world == WORLD_TYPE.GUILDRAID)
            {
                GuildMemberInformation currentMember = null;
                foreach (GuildMemberInformation member in guildInfo.guild_members)
                {
                    if (member.nfguid == raidInfo.currentJoinUserNFGUID)
                    {
                        currentMember = member;
                        break;
                    }
                }

                System.DateTime enterTime = raidInfo.currentJoinUserStartDate;
                yield return MessageBox.ShowOk(string.Format(Localization.Get("Text_GuildRaid_MemberJoining"), currentMember != null ? currentMember.name : "", enterTime.Hour, enterTime.Minute) , r => {});
                bEnterDungeon = false;
                yield break;
            }

            if ( temp_party.IsGuildMember(4) == false )
            {
                bool bCancel = false;
                yield return MessageBox.ShowYesNo("Text_Party_NoGuildMember", cancel => bCancel = cancel);
                if ( bCancel )
                {
                    bEnterDungeon = false;
                    yield break;
                }
            }
        }


        // Splits the party by kind. Own heroes keep their slot in original_heroes, scenario heroes
        // go to usingScenarioHeroes, and the friend or guild member is passed separately with its
        // slot. Only the last such entry found is kept.
        long[] original_heroes = new long[8];
        int friend_slot = 0;
        FriendInformation friend = null;
        CharacterInformationScenario[] usingScenarioHeroes = new CharacterInformationScenario[8];
        for( int i = 0; i < 8; i++ ) {
            if( temp_party.heroesInfo[i] == null ) continue;
            if( temp_party.IsFriend( i ) ) {
                friend = temp_party.friendInfo[i];
                friend_slot = i;
            }
            else if (temp_party.IsGuildMember(i) ) {
                friend = temp_party.guildMemberInfo[i];
                friend_slot = i;
            }
            else if (temp_party.IsScenario(i)) {
                
                usingScenarioHeroes[i] = temp_party.heroesInfo[i] as CharacterInformationScenario;
            }
            else {
                original_heroes[i] = temp_party.heroesInfo[i].id;
            }
        }

        // The party built here has zeros in the friend, guild and scenario slots but keeps the
        // temp party's leader index; the stage receives those members separately.
        Party party = new Party( temp_party.leader, original_heroes );
        Party org_party = UserDataManager.Instance().GetParty( CurrentPartyType, LastActivePartyIndex );
        Party newParty = new Party( party );
        newParty.RefreshLeader();
        // The copy gets RefreshLeader and is saved under the current type and index before the
        // stage starts.
        yield return StartCoroutine( UserDataManager.Instance().SetParty( CurrentPartyType, LastActivePartyIndex, newParty ) );

        if( enterDelegate == null ) {
            // A stage with a pre-scenario that has not been cleared plays the scenario first.
            // Stage 1 plays the act's stage 0 scenario when one exists.
            if (GameDataTable.Instance().HasScenario(world, difficult, act, stage, CScenarioClipData.SCENE_TYPE.PRE)) {

                StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(world, act, stage, difficult);
                bool bDoScenario = false;
                if (stageInfo != null) {
                    bDoScenario = !stageInfo.clear;
                }

                if (bDoScenario) {
                    UserDataManager.Instance().ClearHeroNew();

                    WorldMapScript worldScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
                    UIBattleHUD BattleHUD = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
                    if( BattleHUD != null )
                    {
                        BattleHUD.ClosePauseMenu();
                    }

                    int realStage = stage;
                    if( stage == 1 ) {
                        bool bHasScenario = GameDataTable.Instance().HasScenario( world, difficult, act, 0, CScenarioClipData.SCENE_TYPE.PRE );
                        if( bHasScenario ) {
                            realStage = 0;
                        }
                    }

                    if (worldScript != null)
                    {
                        EnterStageScript.CScenarioPartyInfo partyInfo = new EnterStageScript.CScenarioPartyInfo();
                        partyInfo.enterParty = party;
                        partyInfo.charInfos = UserDataManager.Instance().charInfo;
                        partyInfo.friend = friend;
                        partyInfo.bFriendLeader = temp_party.IS_FRIEND_LEADER;
                        partyInfo.friendSlot = friend_slot;
                        partyInfo.scenarioHeroes = usingScenarioHeroes;
                        worldScript.SwitchToScenario(world, act, realStage, difficult, partyInfo);
                    }
                    else if( BattleHUD )
                    {
                        BattleHUD.enterStageScript.Initialize( world, act, realStage, difficult, party, UserDataManager.Instance().charInfo
                            , friend, temp_party.IS_FRIEND_LEADER, friend_slot , usingScenarioHeroes);
                    }
                    else
                    {
                        Debug.LogError(string.Concat("[EnterDungeon] lost in ", Application.loadedLevelName));
                    }
                    yield break;
                }
            }


            WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
            UIBattleHUD BattleScript = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
            if( BattleScript != null ) {
                BattleScript.ClosePauseMenu();
            }
            EnterStageScript source = null;
            if ( worldmapScript != null)
            {
                source = worldmapScript.BuildEnterStageScript();
            }
            else if(BattleScript)
            {
                source = BattleScript.enterStageScript;
            }
            // The stage is launched from a detached clone of the source EnterStageScript, and this
            // panel receives its events.
            GameObject newEnterInst = UtilFunctions.MakeClone(source.gameObject,false);
            newEnterInst.transform.parent = null;
            EnterStageScript enterStageScript = newEnterInst.GetComponent<EnterStageScript>();
            enterStageScript.Initialize(world, act, stage, difficult, party, UserDataManager.Instance().charInfo
                , friend, temp_party.IS_FRIEND_LEADER || temp_party.IS_MERCENARY_LEADER, friend_slot ,usingScenarioHeroes, false ,true, ignore_uids );
            enterStageScript.SetEventReciever(this.gameObject);
        }
        else {
            // Cleared after the call so the delegate fires only once per Initialize.
            enterDelegate.Invoke( party );
            enterDelegate = null;
        }

        UserDataManager.Instance().ClearHeroNew();
    }
    

    /// <summary>
    /// Builds three parties from temp parties 0 to 2. All empty is refused, and party 0 must hold 6
    /// heroes. Parties 1 and 2 under 6 only ask for confirmation: counts 6, 6 and 3 ask, while 5, 6
    /// and 6 are refused. The flow then follows StartEnterDungeon, but the world-map scenario path
    /// passes only party 0.
    /// </summary>
    private IEnumerator EnterWorldBossProcess()
    {
        var Parties = new Party[3];

        for ( int i = 0; i < Parties.Length;++i)
        {
            TempPartyInfo TempParty = temp_parties[i];
            // GetPartyIds copies every occupied slot's id, unlike the own-hero-only party built in
            // StartEnterDungeon.
            Party party = new Party(TempParty.leader, TempParty.GetPartyIds());
            Parties[i] = party;
        }

        // 파티가 모두 비었음.
        if (Parties[0].Count ==0 && Parties[1].Count == 0 && Parties[2].Count == 0 )
        {
            yield return MessageBox.ShowOk("Text_WorldBossParty_Empty_Warring", _ => { }, "Text_OK");
            bEnterDungeon = false;
            yield break;
        }


        // 파티 1이 6명 꽉차지않음
        if (Parties[0].Count < 6 )
        {
            yield return MessageBox.ShowOk("Text_WorldBossParty1slot_Empty_Warring", _ => { }, "Text_OK");
            bEnterDungeon = false;
            yield break;
        }

        // 파티 2, 3 더하면 6명 꽉차지않아도 입장 가능, 
        if (Parties[1].Count < 6 || Parties[2].Count < 6)
        {
            bool bOk = false;
            yield return MessageBox.ShowYesNo("Text_WorldBossParty23slot_Empty_Warring", r => bOk = !r);
            if (!bOk)
            {
                bEnterDungeon = false;
                yield break;
            }
        }


        if (enterDelegate == null)
        {
            if (GameDataTable.Instance().HasScenario(world, difficult, act, stage, CScenarioClipData.SCENE_TYPE.PRE)) {

                StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(world, act, stage, difficult);
                bool bDoScenario = false;
                if (stageInfo != null) {
                    bDoScenario = !stageInfo.clear;
                }

                if (bDoScenario) {
                    UserDataManager.Instance().ClearHeroNew();

                    WorldMapScript worldScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
                    UIBattleHUD BattleHUD = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
                    if (BattleHUD != null) {
                        BattleHUD.ClosePauseMenu();
                    }

                    int realStage = stage;
                    if (stage == 1) {
                        bool bHasScenario = GameDataTable.Instance().HasScenario(world, difficult, act, 0, CScenarioClipData.SCENE_TYPE.PRE);
                        if (bHasScenario) {
                            realStage = 0;
                        }
                    }

                    if (worldScript != null) {
                        EnterStageScript.CScenarioPartyInfo partyInfo = new EnterStageScript.CScenarioPartyInfo();
                        partyInfo.enterParty = Parties[0];
                        partyInfo.charInfos = UserDataManager.Instance().charInfo;

                        worldScript.SwitchToScenario(world, act, realStage, difficult, partyInfo);
                    }
                    else if (BattleHUD) {
                        BattleHUD.enterStageScript.InitializeWorldBoss(world, act, realStage, difficult, Parties, UserDataManager.Instance().charInfo);
                    }
                    else {
                        Debug.LogError(string.Concat("[EnterDungeon] lost in ", Application.loadedLevelName));
                    }
                    yield break;
                }
            }


            WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
            UIBattleHUD BattleScript = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
            if (BattleScript != null) {
                BattleScript.ClosePauseMenu();
            }
            EnterStageScript source = null;
            if (worldmapScript != null) {
                source = worldmapScript.BuildEnterStageScript();
            }
            else if (BattleScript) {
                source = BattleScript.enterStageScript;
            }
            GameObject newEnterInst = UtilFunctions.MakeClone(source.gameObject, false);
            newEnterInst.transform.parent = null;
            EnterStageScript enterStageScript = newEnterInst.GetComponent<EnterStageScript>();

            enterStageScript.InitializeWorldBoss(world, act, stage, difficult, Parties, UserDataManager.Instance().charInfo);
            enterStageScript.SetEventReciever(this.gameObject);
        }
        else
        {
            enterDelegate = null;
        }

        UserDataManager.Instance().ClearHeroNew();
        yield return null;
    }

    /// <summary>
    /// Contains no yield before its end, so StartCoroutine runs it to completion at once. A null
    /// slot clears the display. A hero without a leader skill shows the no-skill text with the
    /// fallback icon path.
    /// </summary>
    private IEnumerator StartUpdateLeaderSkillDisplay(HeroSlot leader)
    {
        if (leader == null)
        {
            leaderSkillIcon.mainTexture = null;
            leaderSkillName.text = string.Empty;
            leaderSkillDesc.text = string.Empty;
            yield break;
        }
        CharacterInformation CI = leader.GetCharacterInformation();

        GameDataTable.CSkillDesc skillDesc = null;
        if (CI != null)
        {
            skillDesc = GameDataTable.Instance().GetLeaderSkill(CI.vnum);
        }
        
        var skillNameStr = string.Empty;
        var skillDescStr = string.Empty;
        string skillDescIconPath = "riddle";
        if (skillDesc == null)
            skillDescStr = Localization.Get("Text_Party_NoLeaderSkill");
        else
        {
            skillNameStr = skillDesc.GetSkillName();
            // The description depends on the hero's leader_level.
            skillDescStr = skillDesc.GetSkillDesc(leader.GetCharacterInformation().leader_level, true);
            skillDescIconPath = skillDesc.IconPath;
        }

        leaderSkillIcon.mainTexture = null;
        leaderSkillName.text = skillNameStr;
        leaderSkillDesc.text = skillDescStr;

        leaderSkillIcon.mainTexture = AssetBundleManager.Instance().GetIcon("Skill/" + skillDescIconPath);
        leaderContainer.SetActive(true);
        
    }

    /// <summary>
    /// Grid 0 holds own heroes. The favorite index comes from PlayerPrefs, and -1 means the full
    /// roster.
    /// </summary>
    public void OnMyToggle( UIToggle toggle )
    {
        if( toggle.value ) {
            if( FristShowMyToggleCount <= 2 ) {
                FristShowMyToggleCount++;
            }
            else {
                UISoundManager.Instance().PlaySound( UISoundManager.UISOUNDKEY.UI_BtTouch );
            }

            heroInv.SELECTED_GRID = 0;

            int selectedFavoriteIndex = PlayerPrefsScript.GetInt("SelectedFavoriteIndex", -1);
            SetMyHeroes(selectedFavoriteIndex);
        }
    }

    /// <summary>
    /// Stores the choice, then builds the list. Scenario heroes come first unless ignored or an
    /// arena type is active. Then come all own heroes, or only those in the chosen favorite group,
    /// leaving out every hero whose Job is JOB_TYPE.Skill. A locked favorite index yields scenario
    /// heroes only, and its label shows index + 1.
    /// </summary>
    protected void SetMyHeroes(int favoriteIndex)
    {
        PlayerPrefsScript.SetInt("SelectedFavoriteIndex", favoriteIndex);
        var ciList = new List<CharacterInformation>(100);

        if (bIgnoreFriendScenario == false)
        {
            if (this.CurrentPartyType != PARTY_TYPE.ARENA_DEFENCE && this.CurrentPartyType != PARTY_TYPE.ARENA_OFFENSE &&
            this.CurrentPartyType != PARTY_TYPE.ARENATWO && null != scenarioHeroes)
            {
                ciList.AddRange(scenarioHeroes.ToArray());
            }
        }

        if (favoriteIndex == -1)
        {
            foreach (var ci in UserDataManager.Instance().charInfo.Values)
            {
                if (ci.proto.Job == JOB_TYPE.Skill)
                    continue;
                ciList.Add(ci);
            }
            favoriteMenuLabel.text = Localization.Get("Text_FavoriteMenu");
        }
        else
        {
            var charInfos = UserDataManager.Instance().charInfo;
            if (UserDataManager.Instance().FIRST_LOCKED_FAVORITE_SLOT_INDEX > favoriteIndex)
            {
                foreach (var nfguid in UserDataManager.Instance().heroFavorites[favoriteIndex])
                {
                    var ci = charInfos[nfguid];
                    if (ci.proto.Job == JOB_TYPE.Skill)
                        continue;
                    ciList.Add(ci);
                }
            }
            favoriteMenuLabel.text = (favoriteIndex + 1).ToString();
        }

        RefreshMyHeroSlots(ciList.ToArray());
        UIScrollView scrollView = heroInv.GetComponent<UIScrollView>();
        if (scrollView != null)
            scrollView.ResetPosition();
        heroInv.ApplyGrid(false);
    }


    /// <summary>
    /// Grid 1 is shared by the friend and mercenary lists.
    /// </summary>
    public void OnMercenarys(UIToggle toggle)
    {
        if (toggle.value)
        {
            favoriteMenuPanel.SetActive(false);
            UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch);
            heroInv.SELECTED_GRID = 1;
            StartCoroutine( MercenarysProcess() );
        }
    }

    public void OnFriends( UIToggle toggle )
    {
        if( toggle.value ) {
            favoriteMenuPanel.SetActive(false);
            UISoundManager.Instance().PlaySound( UISoundManager.UISOUNDKEY.UI_BtTouch );
            heroInv.SELECTED_GRID = 1;
            StartCoroutine( FriendsProcess() );
        }
    }

    public void OnLeaderBtn( UIToggle toggle )
    {
        if( toggle.value ) {
            UtilFunctions.SendTutorialMessage( TutorialScript.EVENT.EVENT_PARTY_LEADER_BTN_ON );
        }
    }

    /// <summary>
    /// Flips between the own leader and the slot-4 guild member for the skill display.
    /// </summary>
    public void OnMercenaryLeaderView()
    {
        bMercenaryLeader = !bMercenaryLeader;
        UpdateMercenaryLeaderButton();
        LeaderUpdate();
    }

    /// <summary>
    /// Arena types refuse friends and switch back to own heroes. The friend list is fetched only
    /// when not cached. Each friend leader's id is overwritten with the friend's key, so inventory
    /// ids match FriendInformation keys for the friend searches.
    /// </summary>
    private IEnumerator FriendsProcess() {
        if( currentInfo.world == WORLD_TYPE.ARENA_DEFENCE_DECK || currentInfo.world == WORLD_TYPE.ARENA_OFFENSE || currentInfo.world == WORLD_TYPE.ARENATWO ) {
            yield return MessageBox.ShowOk( "Text_League_Deck_NoFriends", _ => { } );
            myHeroesToggle.value = true;
            yield break;
        }

        if( UserDataManager.Instance().friendInfos == null ) {
            GameObject loading = UtilFunctions.GetLoadingProgress();
            yield return StartCoroutine( UserDataManager.Instance().GetGameFriendList() );
            loading.SendMessage( "SetDestroy" );
        }

        var friends = UserDataManager.Instance().friendInfos;
        
        var filteredFriend = new List<FriendInformation>();

        foreach( var fr in friends )
        {
            if (fr.Value.leaderInfo.proto.Job == JOB_TYPE.Skill)
                continue;
            fr.Value.leaderInfo.id = fr.Key;
            filteredFriend.Add(fr.Value);
        }

        RefreshFriendSlots( filteredFriend.ToArray() );
        UIScrollView scrollView = heroInv.GetComponent<UIScrollView>();
        if( scrollView != null )
            scrollView.ResetPosition();
        heroInv.ApplyGrid( false );
    }


    /// <summary>
    /// Fetches fresh guild and raid data, then gives members already used in the raid a cooldown
    /// until one day from now. The list leaves out the player and Skill-job leaders and sets each
    /// leader's id to the member's account id.
    /// </summary>
    private IEnumerator MercenarysProcess()
    {
        UserInfo user = UserDataManager.Instance().userinfo;

        GuildInfo guildInfo = null;
        GameObject loading = UtilFunctions.GetLoadingProgress();

        yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(user.guildId, gi => guildInfo = gi));

        // 원정대 데이터와 동기화를 해서 최신 데이터를 불러 용병을 제한
        GuildRaidInfo raidInfo = null;
        yield return StartCoroutine(UserDataManager.Instance().GetGuildRaidInfo(user.guildId, gr => raidInfo = gr, false));

        // 원정대에서 사용한 유저의 쿨타임을 24시간으로 변경
        // ex) 08시에 원정대를 도전한 유저가 23시에 새로고침 하여 용병탭을 눌렀을 때
        //     현재 시간 + 24시간 후 08시가 되기 전 까지는 동료 소환권으로 불러오지 못하게함
        foreach(var v in raidInfo.used_member_nfguid)
        {
            foreach(var member in guildInfo.guild_members)
            {
                if (member.nfguid == v)
                {
                    member.nextFriendUsableDate = UserDataManager.Instance().Now.AddDays(1);
                    break;
                }
            }
        }

        loading.SendMessage("SetDestroy");

        var guildMembers = guildInfo.guild_members;
        
        var filteredMember = new List<GuildMemberInformation>();

        foreach (var gm in guildMembers)
        {
            if (gm.leaderInfo.proto.Job == JOB_TYPE.Skill)
                continue;
            //길드원 본인은 결투장에 들어가면 안됨.
            if (gm.nfguid == UserDataManager.Instance().userinfo.nfguid)
                continue;
            gm.leaderInfo.id = gm.nfguid;
            filteredMember.Add(gm);
        }

        RefreshGuildmemberSlots(filteredMember.ToArray());
        UIScrollView scrollView = heroInv.GetComponent<UIScrollView>();
        if (scrollView != null)
            scrollView.ResetPosition();
        heroInv.ApplyGrid(false);

    }

    /// <summary>
    /// Guild arena offence opens the opponent's deck on the world map. Friend battle reads the
    /// opponent from the "targetFriendNFGUID" pref and does nothing if it is missing, unparsable or
    /// zero. Other types open the arena opponent deck on the world map or the result screen.
    /// </summary>
    public void OnArenaOppenentDeck()
    {
        if(CurrentPartyType == PARTY_TYPE.GUILD_ARENA_OFFENCE)
        {
            WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
            if (worldMapScript)
            {
                worldMapScript.OpenGuildArenaOppenentDeck();
            }
            else
            {
                Debug.LogError("[PartyScript.OnArenaOppenentDeck]worldmapScript is null");
            }
        }
        else if( CurrentPartyType == PARTY_TYPE.FRIEND_BATTLE )
        {
            if( !friendOpponentDeckInfoScript )
            {
                return;
            }

            long FriendGUID;
            if( !long.TryParse( PlayerPrefsScript.GetString( "targetFriendNFGUID", null ), out FriendGUID ) )
            {
                return;
            }

            if( FriendGUID == 0 )
            {
                return;
            }

            friendOpponentDeckInfoScript.Initialize( FriendGUID, true );
        }
        else
        {
            WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
            if (worldMapScript)
            {
                worldMapScript.OpenArenaOppenentDeck();
            }
            else if (ResultScript.Current != null)
            {
                ResultScript.Current.BattleList.GetComponent<ArenaScript>().OpenOpponentBattleDeckInfo();
            }
        }
    }


    /// <summary>
    /// Asks only about the first full category, in the order hero, item, grinder, rune. As in the
    /// other ShowYesNo calls, false means the first button, here the move to inventory. From the
    /// world map it goes through GoToInventory; on the result screen it closes the entry panel and
    /// opens the matching screen.
    /// </summary>
    private IEnumerator CheckInventoryFull()
    {

        bool bSuccess = false;

        // Hero 수용이 안됨
        if (UserDataManager.Instance().HasHeroFull)
        {
            yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Hero", (isSuccess) =>
            {
                bSuccess = isSuccess;
            }, "Text_SlotSceenMove", "Text_Close");
        }
        // 아이템 수용이 안됨
        else if (UserDataManager.Instance().HasItemFull)
        {
            yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Item", (isSuccess) =>
            {
                bSuccess = isSuccess;
            }, "Text_SlotSceenMove", "Text_Close");
        }
        // 그라인더 수용이 안됨
        else if (UserDataManager.Instance().HasGrinderFull)
        {
            yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Grinder", (isSuccess) =>
            {
                bSuccess = isSuccess;
            }, "Text_SlotSceenMove", "Text_Close");
        }
        else if (UserDataManager.Instance().HasRuneFull)
        {
            yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Rune", (isSuccess) =>
            {
                bSuccess = isSuccess;
            }, "Text_SlotSceenMove", "Text_Close");
        }

        if (bSuccess == false)
        {
            WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
            if (worldmapScript) {
                GoToInventory();
            }
            else
            {
                ResultScript resultScript = ResultScript.Current;

                if (resultScript == null)
                    yield break;

                if( UserDataManager.Instance().HasItemFull || UserDataManager.Instance().HasGrinderFull ) {
                    Transform others = resultScript.transform.parent;
                    BattleEnterInfoScript enterClone = others.GetComponentInChildren<BattleEnterInfoScript>();
                    if( enterClone != null ) {
                        enterClone.OnClose();
                        UITweener[] tweens = GetComponents<UITweener>();
                        foreach( UITweener t in tweens ) {
                            t.PlayReverse();
                        }
                        // Gives the reversed tweens time to play before this object is destroyed.
                        yield return new WaitForSeconds( 0.35f );
                        Destroy( this.gameObject );
                    }
                    resultScript.OnEquipment( null );
                }
                else if( UserDataManager.Instance().HasRuneFull ) {
                    Transform others = resultScript.transform.parent;
                    BattleEnterInfoScript enterClone = others.GetComponentInChildren<BattleEnterInfoScript>();
                    if( enterClone != null ) {
                        enterClone.OnClose();
                        UITweener[] tweens = GetComponents<UITweener>();
                        foreach( UITweener t in tweens ) {
                            t.PlayReverse();
                        }
                        yield return new WaitForSeconds( 0.35f );
                        Destroy( this.gameObject );
                    }
                    resultScript.OnRune( null );
                }
                else if( UserDataManager.Instance().HasHeroFull ) {
                    resultScript.OnMap();
                    PlayerPrefsScript.SetInt( "ResultToInventroy", 1 );
                }
            }

            this.gameObject.SetActive( false );
        }

        yield return null;
    }

    /// <summary>
    /// Sets the world-map flag for the first full category, hides the panel and opens the inventory
    /// route for the party type. An unlisted type restores the panel and clears all three flags.
    /// </summary>
    protected void GoToInventory()
    {
        WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
        if( worldmapScript ) {
            // 인벤토리에 가기 전에 플래그 설정을 하고, 리턴할 때 그 플래그를 참조해서 인벤토리에 간다
            if (UserDataManager.Instance().HasHeroFull)
                worldmapScript.bHasHeroFullChecher = true;
            else if (UserDataManager.Instance().HasItemFull || UserDataManager.Instance().HasGrinderFull)
                worldmapScript.bHasItemFullChecker = true;
            else if (UserDataManager.Instance().HasRuneFull)
                worldmapScript.bHasRuneFullChecker = true;

            this.gameObject.SetActive( false );

            if( CurrentPartyType == PARTY_TYPE.DUNGEON ) {
                worldmapScript.DirectToInventory_Dungeon();
            }
            else if( CurrentPartyType == PARTY_TYPE.PROP 
                  || CurrentPartyType == PARTY_TYPE.GUERILLA 
                  || CurrentPartyType == PARTY_TYPE.SOUL
                  || CurrentPartyType == PARTY_TYPE.EXAM
                  || CurrentPartyType == PARTY_TYPE.ADVENT ) {
                worldmapScript.DirectToInventory_SubDungen();
            }
            else if( CurrentPartyType == PARTY_TYPE.GOLDENCAT ) {
                worldmapScript.DirectToInventory_SubDungen();
            }
            else if( CurrentPartyType == PARTY_TYPE.ARENA_DEFENCE ) {
                worldmapScript.DirectToInventory_SubDungen();
            }
            else if( CurrentPartyType == PARTY_TYPE.ARENA_OFFENSE ) {
                worldmapScript.DirectToInventory_SubDungen();
            }
            else if( CurrentPartyType == PARTY_TYPE.EXAM ) {
                worldmapScript.DirectToInventory_SubDungen();
            }
            else if( CurrentPartyType == PARTY_TYPE.ADVENT ) {
                worldmapScript.DirectToInventory_SubDungen();
            }
            else if( CurrentPartyType == PARTY_TYPE.GUILDRAID
                  || CurrentPartyType == PARTY_TYPE.GUILDPRACTICE ) {
                worldmapScript.DirectToInventory_SubDungen();
            }
            else if( CurrentPartyType == PARTY_TYPE.CULVERT ) {
                worldmapScript.DirectToInventory_SubDungen();
            }
            else if( UtilFunctions.IstWorldBossParty( CurrentPartyType ) ) {
                worldmapScript.DirectToInventory_SubDungen();
            }
            else {
                this.gameObject.SetActive( true );
                worldmapScript.bHasHeroFullChecher = false;
                worldmapScript.bHasItemFullChecker = false;
                worldmapScript.bHasRuneFullChecker = false;
                Debug.LogWarning( "Not Finde PartyType : " + CurrentPartyType.ToString() );
            }
        }
    }

    private Party ArenaTwoPartyProcess()
    {
        return null;
    }

    /// <summary>
    /// For a toggle name such as "Auto_BattleFail", the key is "BattleFail". A stored 0 turns the
    /// toggle on, matching the handlers below, which write 0 for on and 1 for off.
    /// </summary>
    public void Initialize_AutoToggle()
    {
        foreach( var toggle in autoMenus )
        {
            string[] tempScinrary = toggle.name.Split( '_' );
            if( PlayerPrefsScript.GetInt( tempScinrary[1], 0 ) == 0)
            {
                toggle.value = true;
            }
            else
            {
                toggle.value = false;
            }
        }
    }
    public void OnAutoDisableToolTip()
    {
        UtilFunctions.CreateTooltipBox( autoBattleDisable.transform.position, Localization.Get( "Text_AutoBattle_Disable" ) );
    }
    /// <summary>
    /// Runs the same full-inventory check as StartEnterDungeon. Opening the popup sets "AutoBattle"
    /// to 0, which InitializeProcess and StartAutoBattleEnter read.
    /// </summary>
    public void OnAutoBattlePanel() {
        bool IsFullCulvert = false;
        bool IsFullRune = false;
        if( currentInfo.world == WORLD_TYPE.CULVERT )
        {
            IsFullCulvert = UserDataManager.Instance().HasGrinderFull;
        }
        if(currentInfo.world == WORLD_TYPE.DUNGEON || currentInfo.world == WORLD_TYPE.WORLDBOSS)
        {
            IsFullRune = UserDataManager.Instance().HasRuneFull;
        }
        if( UserDataManager.Instance().HasHeroFull || UserDataManager.Instance().HasItemFull || IsFullCulvert || IsFullRune )
        {
            StartCoroutine( CheckInventoryFull() );
            return;
        }

        this.autoBattlePopup.SetActive( true );
        Initialize_AutoToggle();

        PlayerPrefsScript.SetInt( "AutoBattle", 0);
    }

    /// <summary>
    /// Setting "AutoBattle" to 1 makes StartAutoBattleEnter skip its gold prompt.
    /// </summary>
    public void CloseAutoBattlePanel()
    {
        this.autoBattlePopup.SetActive( false );
        PlayerPrefsScript.SetInt( "AutoBattle", 1);
    }
    /// <summary>
    /// The stored value is inverted: an on toggle writes 0 and an off toggle writes 1, so
    /// Initialize_AutoToggle can restore it.
    /// </summary>
    public void OnBattleFail( UIToggle toggle ) {
        if( toggle.value ) {
            PlayerPrefsScript.SetInt( "BattleFail", 0 );
        }
        else { 
            PlayerPrefsScript.SetInt( "BattleFail", 1 );
        }
    }
    public void OnChapterFinish( UIToggle toggle ) {
        if( toggle.value ) {
            PlayerPrefsScript.SetInt( "ChapterFinish", 0 );
        }
        else {
            PlayerPrefsScript.SetInt( "ChapterFinish", 1 );
        }
    }
    public void OnHeroMaxLevel( UIToggle toggle ) {
        if( toggle.value ) {
            PlayerPrefsScript.SetInt( "HeroMaxLevel", 0 );
        }
        else {
            PlayerPrefsScript.SetInt( "HeroMaxLevel", 1 );
        }
    }
    public void OnKeyNotEnough( UIToggle toggle ) {
        if( toggle.value ) {
            PlayerPrefsScript.SetInt( "KeyNotEnough", 0 );
        } else {
            PlayerPrefsScript.SetInt( "KeyNotEnough", 1 );
        }
    }
    public void OnRetryAfter20MinElapsed( UIToggle toggle ) {
        if( toggle.value ) {
            PlayerPrefsScript.SetInt( "RetryAfter20Min", 0 );
        }
        else {
            PlayerPrefsScript.SetInt( "RetryAfter20Min", 1 );
        }
    }

    public void OnPopupIgnore( UIToggle toggle ) {
        if( toggle.value ) {
            PlayerPrefsScript.SetInt( "PopupIgnore", 0 );
        }
        else {
            PlayerPrefsScript.SetInt( "PopupIgnore", 1 );
        }
    }

    /// <summary>
    /// Clears the inventory selection, then re-marks the members of the active party.
    /// </summary>
    private void OnRefreshHeroes()
    {
        heroInv.ClearSelectedInfo();
        UpdateHeroInventorySlotSelectMarker();
    }

    public void BringToFront()
    {
        // Raises the depth of every widget under this object by 1000.
        NGUITools.AdjustDepth( this.gameObject, 1000 );
    }

    /// <summary>
    /// Rebuilds the panel for the same stage. Because currentInfo.world already holds the guild
    /// practice value, CurrentPartyType comes out the same. Null used and banned lists become empty
    /// lists, so those restrictions are cleared.
    /// </summary>
    public void OnCancelEnterStage( )
    {
        Initialize(currentInfo.world, 
                    currentInfo.act, 
                    currentInfo.stage, 
                    currentInfo.difficulty, 
                    enterDelegate, 
                    ignore_uids
                    ,null,null,  
                    true,
                    this.bNoCost,
                    this.bIgnoreFriendScenario,
                    false );
    }

    /// <summary>
    /// Only opens while the own-hero list is shown.
    /// </summary>
    public void OnFavoriteMenu()
    {
        if (this.myHeroesToggle.value == false)
            return;
        
        favoriteMenuPanel.SetActive(!favoriteMenuPanel.activeSelf);
    }

    public void OnNoFavorite()
    {
        SetMyHeroes(-1);
        favoriteMenuPanel.SetActive(false);
    }

    /// <summary>
    /// The third '_'-separated part of the button name is a 1-based number, so a part of 3 gives
    /// favorite index 2.
    /// </summary>
    public void OnFavoriteSelect(UIButton button)
    {
        string[] parsedStr = button.name.Split('_');

        int favoriteIndex = int.Parse(parsedStr[2]) - 1;
        SetMyHeroes(favoriteIndex);
        favoriteMenuPanel.SetActive(false);
    }

    /// <summary>
    /// One editable party. heroesInfo holds every occupant, including a friend's or guild member's
    /// leader, while friendInfo and guildMemberInfo mark which slots hold friends or guild members.
    /// A leader of -1 means none. The three arrays share slot indices.
    /// </summary>
    protected class TempPartyInfo
    {
        public int leader;
        public CharacterInformation[] heroesInfo = new CharacterInformation[MAX_SLOT];
        public FriendInformation[] friendInfo = new FriendInformation[MAX_SLOT];
        public GuildMemberInformation[] guildMemberInfo = new GuildMemberInformation[MAX_SLOT];

        /// <summary>
        /// Empties every slot and sets the leader to -1.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < MAX_SLOT; ++i)
            {
                heroesInfo[i] = null;
                friendInfo[i] = null;
                guildMemberInfo[i] = null;
            }
            leader = -1;
        }

        /// <summary>
        /// A leader whose slot is occupied is kept, even outside maxCount. Otherwise the first slot
        /// below maxCount with leader_level above 0 is chosen, else the first occupied slot, else
        /// -1. For empty, level 0, level 2, the leader becomes 2.
        /// </summary>
        public void RefreshLeader(int maxCount)
        {
            if (leader != -1 && heroesInfo[leader] != null)
                return;
            leader = -1;
            for (int i = 0; i < maxCount; ++i)
            {
                if (heroesInfo[i] != null && heroesInfo[i].leader_level > 0)
                {
                    leader = i;
                    break;
                }
            }
            if (leader == -1)
            {
                for (int i = 0; i < maxCount; ++i)
                {
                    if (heroesInfo[i] != null)
                    {
                        leader = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for an index past the array or an empty slot, matching how Party marks empty
        /// slots.
        /// </summary>
        public long GetUID( int index )
        {
            if( heroesInfo.Length <= index )
                return 0;
            if( heroesInfo[index] == null )
                return 0;
            return heroesInfo[index].id;
        }

        // 일단 null 체크여부 확인 이후에
        // 친구 캐릭터 정보인지 확인하여헤당 detail쪽으로 파라미터를 넘긴게 아닌
        // 각 세부 함수에서 다시 null 체크
        public bool IsMyHero( int index )
        {
            // A slot holds the player's own hero when it is occupied and is not a friend, scenario
            // or guild entry.
            return IsFriend(index) == false && 
                IsScenario(index) == false && 
                IsGuildMember(index) == false &&
                heroesInfo[index] != null;
        }
        public bool IsFriend( int index )
        {
            return friendInfo[index] != null;
        }

        public bool IsScenario( int index ) {
            if( heroesInfo[index] == null )
                return false;
            // Scenario heroes are recognised only by their runtime type.
            return heroesInfo[index] as CharacterInformationScenario != null;
        }

        public bool IsGuildMember( int index )
        {
            return guildMemberInfo[index] != null;
        }

        /// <summary>
        /// Searches own-hero slots only; -1 when absent.
        /// </summary>
        public int FindIndex( long id )
        {
            for( int i = 0; i < MAX_SLOT; ++i ) {
                if( IsMyHero( i ) == false )
                    continue;
                if( heroesInfo[i].id == id )
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Matches by the friend's account id; -1 when absent.
        /// </summary>
        public int FindIndexFriend( long nfguid )
        {
            for( int i = 0; i < MAX_SLOT; ++i ) {
                if( IsFriend( i ) == false )
                    continue;
                if( friendInfo[i].nfguid == nfguid )
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Searches scenario slots by hero id; -1 when absent.
        /// </summary>
        public int FindIndexScenario( long scenarioHeroID  ) {
            for( int i = 0; i < MAX_SLOT; ++i ) {
                if( IsScenario( i ) == false )
                    continue;
                if( heroesInfo[i].id == scenarioHeroID )
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Matches by the guild member's account id; -1 when absent.
        /// </summary>
        public int FindIndexMercenary( long nfguid )
        {
            for( int i = 0; i < MAX_SLOT; ++i ) {
                if( IsGuildMember( i ) == false )
                    continue;
                if( guildMemberInfo[i].nfguid == nfguid )
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Fills the first empty index, whatever slots are open for the stage, and returns it. Null
        /// input or a full party returns -1.
        /// </summary>
        public int Add( CharacterInformation ci )
        {
            if( ci == null )
                return -1;
            for( int i = 0; i < MAX_SLOT; ++i ) {
                if( heroesInfo[i] == null ) {
                    heroesInfo[i] = ci;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The friend's leader takes the first empty slot, and the friend record is stored at the
        /// same index.
        /// </summary>
        public int AddFriend( FriendInformation fi )
        {
            for( int i = 0; i < MAX_SLOT; ++i ) {
                if( heroesInfo[i] == null ) {
                    heroesInfo[i] = fi.leaderInfo;
                    friendInfo[i] = fi;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// With a fixed slot, only that slot is tried; if it is occupied the result is -1, with no
        /// fallback.
        /// </summary>
        public int AddMercenery( GuildMemberInformation gm, int slot )
        {
            if( slot != -1 )
            {
                if (heroesInfo[slot] == null)
                {
                    heroesInfo[slot] = gm.leaderInfo;
                    guildMemberInfo[slot] = gm;
                    return slot;
                }
                else
                {
                    return -1;
                }
            }
            
            for (int i = 0; i < MAX_SLOT; ++i)
            {
                if (heroesInfo[i] == null)
                {
                    heroesInfo[i] = gm.leaderInfo;
                    guildMemberInfo[i] = gm;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Indices of MAX_SLOT or more are ignored. The leader index is not changed, so callers run
        /// RefreshLeader afterwards.
        /// </summary>
        public void RemoveAt( int Index )
        {
            if( Index >= MAX_SLOT )
                return;
            heroesInfo[Index] = null;
            friendInfo[Index] = null;
            guildMemberInfo[Index] = null;
        }
        /// <summary>
        /// True when the slot is occupied and GameDataTable has a leader skill for its vnum.
        /// </summary>
        public bool HasLeaderSkill( int Index )
        {
            if( heroesInfo[Index] == null )
                return false;

            if (GameDataTable.Instance().GetLeaderSkill(heroesInfo[Index].vnum) == null)
                return false;

            return true;
        }


        /// <summary>
        /// Counts every occupied slot, friend and guild members included.
        /// </summary>
        public int COUNT
        {
            get
            {
                int count = 0;
                foreach( CharacterInformation ci in heroesInfo )
                {
                    if( ci != null )
                        count++;
                }
                return count;
            }
        }

        public bool IS_FRIEND_LEADER
        {
            get {
                if( leader == -1 )
                    return false;
                return IsFriend( leader );
            }
        }

        public bool IS_SCENARIO_LEADER {
            get {
                if( leader == -1 )
                    return false;

                return IsScenario( leader );
            }
        }
        public bool IS_MERCENARY_LEADER
        {
            get {
                if( leader == -1 )
                    return false;

                return IsGuildMember( leader );
            }
        }

        public bool HAS_FRIEND
        {
            get {
                for( int i = 0; i < MAX_SLOT; i++ ) {
                    if( friendInfo[i] != null )
                        return true;
                }
                return false;
            }
        }

        public bool HAS_MERCENERY
        {
            get
            {
                for( int i = 0; i < MAX_SLOT; ++i )
                {
                    if( guildMemberInfo[i] != null )
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Equal when every slot's id matches the saved party, with empty matching 0, and the
        /// leaders match. A friend in a slot never matches because saved parties hold only own
        /// heroes there.
        /// </summary>
        public bool IsSame(Party party)
        {
            for (int i = 0;i < MAX_SLOT;i++)
            {
                var heroInfo = heroesInfo[i];
                var heroId = party[i];
                if (heroInfo == null)
                {
                    if (heroId == 0)
                        continue;
                }
                else
                {
                    if (heroId == heroInfo.id)
                        continue;
                }
                return false;
            }
            return party.leader == leader;
        }

        public long[] GetPartyIds()
        {
            long[] RetParty = new long[8];
            for( int i = 0; i < MAX_SLOT; ++i )
            {
                CharacterInformation hinfo = heroesInfo[i];
                if (hinfo == null)
                {
                    RetParty[i] = 0;
                }
                else
                {
                    RetParty[i] = hinfo.id;
                }
            }
            return RetParty;
        }
    }
}
