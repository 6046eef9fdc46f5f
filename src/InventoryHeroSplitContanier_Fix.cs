/*
 * Shows a list of heroes, or friends' leader heroes, as slots in a scrollable grid, sorted by a
 * saved sort key and order, and in inventory mode adds empty and lock slots after the heroes.
 * Initialize turns the input into an object list, reads the saved sort settings, sorts with
 * ApplySort, copies the selected cell layout onto whichever grid views are assigned, and builds
 * one slot per entry through InitializeHeroSlot and AddHeroSlot. Each slot is stored in heroSlots
 * under the hero id as a string, with an "S" prefix for scenario heroes, and the per-hero setters
 * and queries look slots up by that key. Slot objects are cloned from the template objects or
 * taken from the pools, depending on POOL_MODE, and Clear gives them back the same way. The
 * disable and banned lists are read while slots are built, so they must be set before Initialize
 * runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class InventoryHeroSplitContanier_Fix : MonoBehaviour {

    /// <summary>
    /// Describes how the list ends up: ApplySort first builds a descending order, and ASCENDING
    /// then reverses the whole list.
    /// </summary>
    public enum OrderType
    {
        ASCENDING,
        DESCENDING
    }

    /// <summary>
    /// Chooses the comparison chain in ApplySort. Names are saved as strings under "HeroSortType"
    /// and read back with Enum.Parse, which throws on a string that is not a member name, so
    /// renaming a member breaks saved settings and sort menu objects named after it.
    /// </summary>
    public enum SortType
    {
        DEFAULT,
        ATK,
        HP,
        DEF,
        LATEST,
        GRADE,
        PROP,
        JOB,
		KIND
    }


	#region Contariner Settings
	/// <summary>
	/// One grid layout preset. Initialize copies all six values of the entry picked by
	/// SELECTED_GRID onto each assigned grid view.
	/// </summary>
	[System.Serializable]
	public struct CellWidthHeight
    {
        public int width;
        public int height;
        public int columns;
        public int offset_x;
        public int offset_y;
        public int countPerPage;
    }

	public HeroSlot slotBase;
    public GameObject slotEmpty;
    public LockSlotScript slotLock;
    public CSUIElementViewGrid elementViewScript;
    public CSUIElementView_Split elementViewSplitScript;
    public GameObject sortMenu;
    public UILabel sortMenuLabel;
    public UIToggle orderToggle;
    /// <summary>
    /// Kept so SelectSortMenu and OnOrderSort can call Initialize again in the same mode.
    /// </summary>
    protected bool isInventory = false; //인벤토리 컨테이너일경우 true
    /// <summary>
    /// Property filter set by SetBannedHeroesByProp and used by BannedHeropByProp; OnDisable clears
    /// the flag.
    /// </summary>
    protected CSDataLibrary.PROPERTY_TYPE EnterType;
    protected bool bEnterType = false;
	#endregion
	#region Inventory Basic Settings
    public int width;
    public int height;
    public int cols;
    #endregion 
    #region Memory Pool Settings
    public CSUIElementPool heroBasePools;
    public CSUIElementPool emptyBasePools;
    public CSUIElementPool lockBasePools;
    #endregion
    #region Sorting Filter Settings
    /// <summary>
    /// Initialize overwrites this from saved settings, so the inspector value only holds until the
    /// first Initialize.
    /// </summary>
    public OrderType orderType = OrderType.DESCENDING;
    public bool bSortAsc = true;
    /// <summary>
    /// Also overwritten in Initialize from "HeroSortType", or set to DEFAULT when nothing is saved.
    /// </summary>
    public SortType sortType = SortType.DEFAULT;
    #endregion
    public GameObject[] refreshNorifiers;

    /// <summary>
    /// Indexed only through SELECTED_GRID, which keeps the index inside the array.
    /// </summary>
    public CellWidthHeight[] cellSizes;
    protected int selected_grid = 0;

    /// <summary>
    /// Holds CharacterInformation or FriendInformation objects in display order, after sorting and
    /// any reversal.
    /// </summary>
    protected List<object> heroInfos = new List<object>();
    /// <summary>
    /// Key is the hero id as a string, with "S" in front for scenario heroes, so a scenario hero
    /// and a normal hero with the same id get separate entries.
    /// </summary>
    protected Dictionary<string, HeroSlot> heroSlots = new Dictionary<string, HeroSlot>();
    protected List<GameObject> EmptySlots = new List<GameObject>();
    protected List<GameObject> LockSlots = new List<GameObject>();

    /// <summary>
    /// Kept sorted ascending by SetDisableHeroes, because InitializeHeroSlot looks ids up with
    /// BinarySearch.
    /// </summary>
    protected List<long> disableHeroUIDs = new List<long>();
    /// <summary>
    /// Holds vnum / 100 values, sorted, and matched with BinarySearch against each hero's vnum /
    /// 100.
    /// </summary>
    protected List<int> disableHeroVNums = new List<int>();
    protected List<int> bannedHeroVNums = new List<int>();

    public int COUNT { get { return heroInfos.Count; } }
    /// <summary>
    /// Indices past the end give null; a friend entry gives its leader hero rather than the friend
    /// record.
    /// </summary>
    public CharacterInformation GetHeroInfo(int idx) {
        if (idx >= heroInfos.Count) return null;

        object obj = heroInfos[idx];
        if (obj is FriendInformation) {
            return (obj as FriendInformation).leaderInfo;
        } else {
            return obj as CharacterInformation;
        }
    }

    public HeroSlot[] GetHeroSlots() { return heroSlots.Values.ToArray(); }
    public long[] GetDisableHeroUIDs() { return disableHeroUIDs.ToArray();  }
	/// <summary>
	/// Pool mode depends only on heroBasePools being assigned; the empty and lock pools are then
	/// used for the other slot kinds.
	/// </summary>
	public bool POOL_MODE  { get { return heroBasePools != null; } }
	/// <summary>
	/// The setter only caps the upper end. With three presets, setting 5 stores 2; with no presets
	/// it always stores 0.
	/// </summary>
	public int SELECTED_GRID { 
        get { return selected_grid; }
        set {
            if (cellSizes == null || cellSizes.Length == 0) { selected_grid = 0; return; }
            selected_grid = Mathf.Min(cellSizes.Length - 1, value);
        }
    }


    /// <summary>
    /// Both public overloads pass typed arrays into the shared object[] path.
    /// </summary>
    public void Initialize(CharacterInformation[] infos, bool bInventory = false, bool bFixedScrollView = false)
    {
        Initialize<CharacterInformation>(infos, bInventory, bFixedScrollView);
    }

    public void Initialize(FriendInformation[] infos, bool bInventory = false, bool bFixedScrollView = false)
    {
        Initialize<FriendInformation>(infos, bInventory, bFixedScrollView);
    }

    /// <summary>
    /// Returns the position in the sorted heroInfos, or -1 when absent; for friend entries the
    /// leader's id is compared.
    /// </summary>
    public int FindIndex(long UID)
    {
        int idx = heroInfos.FindIndex( _ =>
        {
            CharacterInformation hero = null;
            if (_ is FriendInformation) hero = (_ as FriendInformation).leaderInfo;
            else hero = _ as CharacterInformation;

            return hero.id == UID;
        } );

        return idx;
    }

    /// <summary>
    /// Copies the typed array into a List&lt;object&gt; so the shared overload receives a real
    /// object[].
    /// </summary>
    protected void Initialize<T>(T[] infos, bool bInventory = false, bool bFixedScrollView = false) where T : class
    {
        List<object> extInfos = new List<object>(infos.Length);
        extInfos.AddRange(infos);

        Initialize(extInfos.ToArray(), bInventory, bFixedScrollView);
    }

    /// <summary>
    /// Clear runs first and empties heroInfos. Re-sort callers pass heroInfos.ToArray(), a copy
    /// made before this call, so their data survives the clear.
    /// </summary>
    protected void Initialize(object[] infos, bool bInventory, bool bFixedScrollView)
    {
        isInventory = bInventory;

        Clear();

        heroInfos.AddRange(infos);

        // The saved string must name a SortType member, or Enum.Parse throws.
        if (PlayerPrefsScript.HasKey("HeroSortType"))
            sortType = (SortType)System.Enum.Parse(typeof(SortType), PlayerPrefsScript.GetString("HeroSortType"));
        else
            sortType = SortType.DEFAULT;

        if (PlayerPrefsScript.HasKey("HeroOrderType"))
            orderType = (OrderType)System.Enum.Parse(typeof(OrderType), PlayerPrefsScript.GetString("HeroOrderType"));
        else
            orderType = OrderType.DESCENDING;

        //튜토리얼중일때는 최신순으로 소트한다
        if (TutorialScript.IsPlayingTutorial) 
        {
            sortType = SortType.LATEST;
            orderType = OrderType.ASCENDING;
        }

        // Sorts the incoming array and then replaces heroInfos, so heroInfos, GetHeroInfo and
        // FindIndex all follow the display order.
        object[] sorted_infos = ApplySort(infos.ToArray());
        heroInfos.Clear();
        heroInfos.AddRange(sorted_infos);


        
        // Layout values are set before the views' own Initialize is called below.
        if (cellSizes != null && cellSizes.Length > 0)
        {
            if(elementViewScript != null)
            {
                elementViewScript.width = cellSizes[SELECTED_GRID].width;
                elementViewScript.height = cellSizes[SELECTED_GRID].height;
                elementViewScript.column = cellSizes[SELECTED_GRID].columns;
                elementViewScript.offsetX = cellSizes[SELECTED_GRID].offset_x;
                elementViewScript.offsetY = cellSizes[SELECTED_GRID].offset_y;
                elementViewScript.countPerPage = cellSizes[SELECTED_GRID].countPerPage;
            }

            if(elementViewSplitScript != null)
            {
                elementViewSplitScript.width = cellSizes[SELECTED_GRID].width;
                elementViewSplitScript.height = cellSizes[SELECTED_GRID].height;
                elementViewSplitScript.column = cellSizes[SELECTED_GRID].columns;
                elementViewSplitScript.offsetX = cellSizes[SELECTED_GRID].offset_x;
                elementViewSplitScript.offsetY = cellSizes[SELECTED_GRID].offset_y;
                elementViewSplitScript.countPerPage = cellSizes[SELECTED_GRID].countPerPage;
            }

        }



        if(elementViewScript != null)
        {
            elementViewScript.Initialize();
        }
        
		if(elementViewSplitScript != null)
		{
			elementViewSplitScript.Initialize();
		}



        // Passes the disable and banned lists as they stand now; calling the Set methods after
        // this has no effect on these slots until the next Initialize.
        InitializeHeroSlot(heroInfos.ToArray(), disableHeroUIDs, disableHeroVNums, bannedHeroVNums);

        // Empty and lock slots are created after every hero slot, so they follow the heroes.
        if (bInventory)
        {
            InitializeForInv();
        }

        // The scroll position is kept when bFixedScrollView is true, which is how the sort menu
        // and order toggle re-sort without jumping back to the top.
        if(elementViewScript != null)
        {
            elementViewScript.Reposition();
            if (!bFixedScrollView) elementViewScript.scrollView.ResetPosition();
        }
        
        if(elementViewSplitScript != null)
        {
            if (!bFixedScrollView && elementViewSplitScript.scrollView != null) elementViewSplitScript.scrollView.ResetPosition();
        }

        // Runs last, so when a property filter is set it replaces the banned flag from
        // bannedHeroVNums on every slot that has character info.
        BannedHeropByProp();
    }

    /// <summary>
    /// The template is shown while clones are made and hidden again at the end.
    /// </summary>
    protected void InitializeHeroSlot(object[] infos,List<long> ignore_uids,List<int> used_vnums, List<int> banned_vnums)
    {
        if (slotBase != null)
            slotBase.gameObject.SetActive(true);

        // Collects the member ids of the arena defence party and both guild arena defence parties;
        // heroes found in any of these slots get the arena icon.
        Party arena_defence_party = UserDataManager.Instance().GetParty(PARTY_TYPE.ARENA_DEFENCE, 0);
        Party guild_arena_defence_attack = UserDataManager.Instance().GetParty(PARTY_TYPE.GUILD_ARENA_DEFENCE, 0);
        Party guild_arena_defence_def = UserDataManager.Instance().GetParty(PARTY_TYPE.GUILD_ARENA_DEFENCE, 1);
        List<long> arenaJoined = new List<long>()
        {
            arena_defence_party.slot0,
            arena_defence_party.slot1,
            arena_defence_party.slot2,
            arena_defence_party.slot3,
            arena_defence_party.slot4,
            guild_arena_defence_attack.slot0,
            guild_arena_defence_attack.slot1,
            guild_arena_defence_attack.slot2,
            guild_arena_defence_attack.slot3,
            guild_arena_defence_attack.slot4,
            guild_arena_defence_def.slot0,
            guild_arena_defence_def.slot1,
            guild_arena_defence_def.slot2,
            guild_arena_defence_def.slot3,
            guild_arena_defence_def.slot4
        };

        HeroSlot slot = null;
        for (int i = 0; i < infos.Length; i++)
        {
            object obj = infos[i];

            CharacterInformation ci = null;
            if (obj is FriendInformation) ci = (obj as FriendInformation).leaderInfo;
            else ci = obj as CharacterInformation;

            // BinarySearch gives a non-negative index only on an exact match, and relies on the
            // list being sorted ascending.
            int uid_idx = ignore_uids.BinarySearch(ci.id);

            // Integer division groups vnums: for example 12345 / 100 = 123, so any vnum from 12300
            // to 12399 matches entry 123, which SetDisableHeroesByCharacter stores with the same
            // division.
            int char_vnum = ci.vnum / 100;
            int vnum_idx = used_vnums.BinarySearch(char_vnum);
            int banned_vnum_idx = banned_vnums.BinarySearch(char_vnum);

            // A slot is disabled when either its id or its vnum group is listed. The banned flag
            // comes only from the banned list.
            slot = AddHeroSlot(obj, uid_idx >= 0 || vnum_idx >= 0, banned_vnum_idx >= 0);


            //아레나 참여 여부를 체크
            int arenaIdx = arenaJoined.FindIndex(_ => ci.id == _);
            if( arenaIdx >= 0)
            {
                slot.SetArenaIcon(true);
            }
        }

        if (slotBase != null)
            slotBase.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds one slot, picking the Initialize overload from the runtime type of info. It registers
    /// the slot in heroSlots and, when present, in the split view.
    /// </summary>
    protected HeroSlot AddHeroSlot(object info, bool bDisable, bool bBanned)
    {
        CharacterInformation ci = null;
        if (info is CharacterInformation)
            ci = (info as CharacterInformation);
        else if (info is GuildMemberInformation || info is FriendInformation)
            ci = (info as FriendInformation).leaderInfo;

        HeroSlot slot = null;
		// Without pools each slot is a clone of slotBase, which InitializeHeroSlot keeps active
		// meanwhile. With pools the object is taken from heroBasePools and activated here.
		if ( !POOL_MODE)
        {
			GameObject clone = null;
			clone = UtilFunctions.MakeClone(slotBase.gameObject, false);
			slot = clone.GetComponent<HeroSlot>();
		}
        else
        {
			GameObject obj = heroBasePools.GetObject();
            slot = obj.GetComponent<HeroSlot>();

            obj.SetActive(true);
		}
        
        if (info is FriendInformation)
        {
            slot.Initialize(info as FriendInformation);
        }
        else if (info is GuildMemberInformation)
        {
            slot.Initialize(info as GuildMemberInformation);
        }
        else
        {
            slot.Initialize(ci);
        }

        // Only the player's own heroes get the party-join mark and can carry the representative
        // icon; friend leaders never show it.
        if (info is CharacterInformation)
        {
            slot.SetRepresentativeIcon(ci.id == UserDataManager.Instance().userinfo.leaderHeroID);
            slot.SetJoin(!(UserDataManager.Instance().GetHeroParty(ci) == PARTY_TYPE.NONE));
        }
        else
        {
            slot.SetRepresentativeIcon(false);
        }

        // A lookup miss would leave ci null here, so the input types are expected to be the ones
        // handled above.
        slot.SetLock(ci.is_lock);
        slot.SetDisable(bDisable);
        slot.SetBanned(bBanned);

        // Dictionary.Add throws on a duplicate key, so the same hero id appearing twice in the
        // input stops the build.
        if (ci is CharacterInformationScenario)
        {
            heroSlots.Add("S" + ci.id.ToString(), slot);
        }
        else
        {
            heroSlots.Add(ci.id.ToString(), slot);
        }

		// Only the split view is given the child here; the grid view is not registered in this
		// method.
		if(elementViewSplitScript != null)
		{
			elementViewSplitScript.AddChild(slot.gameObject);
		}

        return slot;
    }

    /// <summary>
    /// Syncs the sort menu label and order toggle, then, unless visiting another user, adds empty
    /// slots for free capacity and lock slots for the next purchasable step.
    /// </summary>
    protected void InitializeForInv()
    {
        //sort UI Initialize
        Initialize_HeroSort();


        if(!WorldMapScript.bVisitOtherUserMode)
        { 
            if (!POOL_MODE && slotEmpty != null)
                slotEmpty.SetActive(true);

            // Example: 50 hero slots and 42 heroes give 8 empty slots. When there are more heroes
            // than slots the count is negative and the loop does not run.
            int empty_count = UserDataManager.Instance().userinfo.HERO_SLOTS - heroSlots.Count;
            for (int i = 0; i < empty_count; i++)
            {
                GameObject obj = null;
                if( !POOL_MODE)
                {
                    if(slotEmpty != null) obj = UtilFunctions.MakeClone(slotEmpty, false);
                }
                else
                {
                    if(emptyBasePools != null)
                    {
                        obj = emptyBasePools.GetObject();

                        // When both views exist, the split view is assigned last, so it ends up as
                        // the parent.
                        if(elementViewScript != null) obj.transform.parent = elementViewScript.transform;
                        if(elementViewSplitScript != null)
                        {
                            obj.transform.parent = elementViewSplitScript.transform;
                            elementViewSplitScript.AddChild(obj);
                        }
                        obj.SetActive(true);
                    }
                }

                if (obj != null)
                    EmptySlots.Add(obj);
            }

            if (!POOL_MODE && slotEmpty != null)
                slotEmpty.SetActive(false);

            if (!POOL_MODE && slotLock != null)
                slotLock.gameObject.SetActive(true);
            // Lock slots are shown only while HERO_SLOTS is below 600. The row comes from the slot
            // data for the next purchase, buy count + 1; for example OpenSlots 60 with 50 slots
            // gives 10 lock slots, and 10 is also used when no data row exists.
            if( UserDataManager.Instance().userinfo.HERO_SLOTS < 600)
            { 
                int lockSlotOpenCount = UserDataManager.Instance().userinfo.heroSlotBuyCount + 1;
                SlotsData data = GameDataTable.Instance().GetSlotDatas(SLOT_TYPE.HERO, lockSlotOpenCount);
                int lockCount = 10;

                if(data != null)
                {
                    lockCount = data.OpenSlots - UserDataManager.Instance().userinfo.HERO_SLOTS;
                }

                for (int i = 0; i < lockCount; i++)
                {
                    GameObject obj = null;
                    if( !POOL_MODE && slotLock != null)
                    {
                        obj = UtilFunctions.MakeClone(slotLock.gameObject, false);
                    }
                    else if(lockBasePools != null)
                    {
                        obj = lockBasePools.GetObject();

                        obj.SetActive(true);

                        if (elementViewScript != null) obj.transform.parent = elementViewScript.transform;
                        if(elementViewSplitScript != null)
                        {
                            obj.transform.parent = elementViewSplitScript.transform;
                            elementViewSplitScript.AddChild(obj);
                        }
                    }

                    if (obj != null)
                    {
                        // Every lock object must carry LockSlotScript, or GetComponent returns
                        // null and the next line throws.
                        LockSlotScript script = obj.GetComponent<LockSlotScript>();
                        script.Initialize();
                        LockSlots.Add(obj);
                    }
                }
            }

            if (!POOL_MODE && slotLock != null)
                slotLock.gameObject.SetActive(false);

        }
    }

    /// <summary>
    /// Reads the saved settings directly, not the sortType and orderType fields, so during the
    /// tutorial the label shows the saved choice while the list is sorted by LATEST.
    /// </summary>
    public void Initialize_HeroSort()
    {
        if (sortMenuLabel != null)
        {
            if (PlayerPrefsScript.HasKey("HeroSortType"))
            {
                sortMenuLabel.text = Localization.Get("Text_HeroSort_" + PlayerPrefsScript.GetString("HeroSortType"));
            }
            else
            {
                sortMenuLabel.text = Localization.Get("Text_HeroSort_DEFAULT");
            }
        }

        if (orderToggle != null)
        {

            if (PlayerPrefsScript.HasKey("HeroOrderType"))
            {
                // Ascending shows the toggle off with its label enabled; descending or nothing
                // saved shows it on with the label hidden, matching OnOrderSort.
                if (string.Equals(PlayerPrefsScript.GetString("HeroOrderType"), "ASCENDING"))
                {
                    orderToggle.value = false;
                    orderToggle.gameObject.GetComponent<UILabel>().enabled = true;
                }
                else
                {
                    orderToggle.value = true;
                    orderToggle.gameObject.GetComponent<UILabel>().enabled = false;
                }
            }
            else
            {
                orderToggle.value = true;
                orderToggle.gameObject.GetComponent<UILabel>().enabled = false;
            }
        }
    }


    /// <summary>
    /// Gives each hero, empty and lock slot back to where it came from, destroying clones or
    /// releasing to the matching pool, then empties every list, heroInfos included.
    /// </summary>
    public void Clear()
    {

        
        foreach (KeyValuePair<string, HeroSlot> v in heroSlots)
        {
            // Only the grid view is told to drop the item here; the split view is not called in
            // this method.
            if(elementViewScript!=null)
                elementViewScript.RemoveItem(v.Value.gameObject);

            if (!POOL_MODE)
            {
                NGUITools.Destroy(v.Value.gameObject);
            }
            else
            {
                heroBasePools.Release(v.Value.gameObject);
            }
                
        }

        foreach (GameObject v in EmptySlots)
        {
            if(elementViewScript!=null)
                elementViewScript.RemoveItem(v);

            if (!POOL_MODE)
            {
                NGUITools.Destroy(v);
            }
            else
            {
                emptyBasePools.Release(v.gameObject);
            }
        }

        foreach (GameObject v in LockSlots)
        {
		
            if(elementViewScript!=null)
                elementViewScript.RemoveItem(v);

            if (!POOL_MODE)
            {
                NGUITools.Destroy(v);
            }
            else
            {
                lockBasePools.Release(v);
            }
        }
        
 

        heroSlots.Clear();
        heroInfos.Clear();
        EmptySlots.Clear();
        LockSlots.Clear();
    }



    /// <summary>
    /// Marker 0 is the normal selection and marker 1 the fusion selection, as used by
    /// SetSelectHeroStatus and IsSelectedHero.
    /// </summary>
    public void ClearSelectedInfo()
    {
        foreach (KeyValuePair<string, HeroSlot> v in heroSlots)
        {
            v.Value.ShowSelectMarker(0, false);
            v.Value.ShowSelectMarker(1, false);
        }
    }

    /// <summary>
    /// Builds the key the same way AddHeroSlot does and reports whether the chosen marker is
    /// active; unknown heroes give false.
    /// </summary>
    public bool IsSelectedHero(long heroUID, bool bFusionSelected, bool bFriend = false, bool bScenario = false)
    {
        string key = heroUID.ToString();
        if (bScenario) key = "S" + key;

        if (heroSlots.ContainsKey(key))
        {
            if (bFusionSelected)
                return heroSlots[key].selectMarkers[1].gameObject.activeSelf;
            else
                return heroSlots[key].selectMarkers[0].gameObject.activeSelf;
        }
        return false;
    }

    /// <summary>
    /// Shows or hides marker 1 when bFusion is set, otherwise marker 0; ids with no slot are
    /// ignored.
    /// </summary>
    public void SetSelectHeroStatus(long heroUID, bool bSelect = false, bool bFusion = false, bool bFriend = false, bool bScenario = false)
    {
        string key = heroUID.ToString();
        if (bScenario) key = "S" + key;

        if (heroSlots.ContainsKey(key))
        {
            if (bFusion)
                heroSlots[key].ShowSelectMarker(1, bSelect);
            else
                heroSlots[key].ShowSelectMarker(0, bSelect);
        }
    }

    /// <summary>
    /// Ranks jobs from Healer = 1 to Exp = 7; jobs not listed score 0.
    /// </summary>
    protected int GetScoreForTutorial(CSDataLibrary.JOB_TYPE job)
    {
        switch (job)
        {
            case CSDataLibrary.JOB_TYPE.Healer: return 1;
            case CSDataLibrary.JOB_TYPE.Support: return 2;
            case CSDataLibrary.JOB_TYPE.Ranged: return 3;
            case CSDataLibrary.JOB_TYPE.Melee: return 4;
            case CSDataLibrary.JOB_TYPE.Tanker: return 5;
            case CSDataLibrary.JOB_TYPE.Max: return 6;
            case CSDataLibrary.JOB_TYPE.Exp: return 7;
        }

        return 0;
    }

    /// <summary>
    /// Heroes in any party come before heroes in none; two in parties, or two in none, tie.
    /// </summary>
    protected int CompareForPartyDeck(CharacterInformation a, CharacterInformation b)
    {
        PARTY_TYPE a_type = UserDataManager.Instance().GetHeroParty(a);
        PARTY_TYPE b_type = UserDataManager.Instance().GetHeroParty(b);

        if (a_type != PARTY_TYPE.NONE && b_type == PARTY_TYPE.NONE) return -1;
        else if (a_type == PARTY_TYPE.NONE && b_type != PARTY_TYPE.NONE) return 1;

        return 0;
    }
    /// <summary>
    /// Like the other CompareFor methods, returns -1 when a has the larger value, so sorting puts
    /// larger values first and ApplySort starts from a descending order.
    /// </summary>
    protected int CompareForLevel(CharacterInformation a, CharacterInformation b)
    {
        if (a.level > b.level)
            return -1;
        else if (a.level < b.level)
            return 1;

        return 0;
    }

    protected int CompareForStar(CharacterInformation a, CharacterInformation b)
    {
        if (a.star_rate > b.star_rate)
            return -1;
        else if (a.star_rate < b.star_rate)
            return 1;

        return 0;
    }

    /// <summary>
    /// Uses the prototype's starting star rate, unlike CompareForStar, which uses the hero's
    /// current star_rate.
    /// </summary>
    protected int CompareForOrginStar(CharacterInformation a, CharacterInformation b)
    {
        if (a.proto.StartStarRate > b.proto.StartStarRate)
            return -1;
        else if (a.proto.StartStarRate < b.proto.StartStarRate)
            return 1;

        return 0;
    }

    /// <summary>
    /// Reads the STAT property once per hero rather than once per field.
    /// </summary>
    protected int CompareForATK(CharacterInformation a, CharacterInformation b)
    {
        CharacterStatInfo aStat = a.STAT;
        CharacterStatInfo bStat = b.STAT;
        
        if(aStat.ATK > bStat.ATK)
            return -1;
        else if (aStat.ATK < bStat.ATK)
            return 1;

        return 0;
    }

    protected int CompareForHP(CharacterInformation a, CharacterInformation b)
    {
        CharacterStatInfo aStat = a.STAT;
        CharacterStatInfo bStat = b.STAT;

        if (aStat.HP > bStat.HP)
            return -1;
        else if (aStat.HP < bStat.HP)
            return 1;

        return 0;
    }

    protected int CompareForDEF(CharacterInformation a, CharacterInformation b)
    {
        CharacterStatInfo aStat = a.STAT;
        CharacterStatInfo bStat = b.STAT;

        if (aStat.DEF > bStat.DEF)
            return -1;
        else if (aStat.DEF < bStat.DEF)
            return 1;

        return 0;
    }

    /// <summary>
    /// A higher id comes first. Every sort chain ends with this, so ties on the other keys fall
    /// back to id order.
    /// </summary>
    protected int CompareForLatestHero(CharacterInformation a, CharacterInformation b)
    {
        if (a.id > b.id)
            return -1;
        else if (a.id < b.id)
            return 1;

        return 0;
    }
		

	/// <summary>
	/// Compares the full vnum, not the vnum / 100 group used for disabling.
	/// </summary>
	protected int CompareForKindHero(CharacterInformation a, CharacterInformation b)
	{
		if (a.vnum > b.vnum)
			return -1;
		else if (a.vnum < b.vnum)
			return 1;

		return 0;
	}
        

    protected int CompareForProp(CharacterInformation a, CharacterInformation b)
    {
        int aScore = GetScoreForProp(a.proto.Prop);
        int bScore = GetScoreForProp(b.proto.Prop);

        if (aScore > bScore)
            return -1;
        else if (aScore < bScore)
            return 1;

        return 0;
    }

    /// <summary>
    /// Forest ranks highest and Dark lowest; any other property scores 0 and sorts after Dark.
    /// </summary>
    protected int GetScoreForProp(CSDataLibrary.PROPERTY_TYPE prop)
    {
        switch (prop)
        {
            case CSDataLibrary.PROPERTY_TYPE.Forest: return 5;
            case CSDataLibrary.PROPERTY_TYPE.Water:  return 4;
            case CSDataLibrary.PROPERTY_TYPE.Fire:   return 3;
            case CSDataLibrary.PROPERTY_TYPE.Light:  return 2;
            case CSDataLibrary.PROPERTY_TYPE.Dark:   return 1;
        }
        return 0;
    }

    protected int CompareForJob(CharacterInformation a, CharacterInformation b)
    {
        int aScore = GetScoreForJob(a.proto.Job);
        int bScore = GetScoreForJob(b.proto.Job);
        if (aScore > bScore)
            return -1;
        else if (aScore < bScore)
            return 1;
        
        return 0;
    }

    /// <summary>
    /// Tanker ranks highest and Support lowest; any other job scores 0.
    /// </summary>
    protected int GetScoreForJob(CSDataLibrary.JOB_TYPE job)
    {
        switch (job)
        {
            case CSDataLibrary.JOB_TYPE.Tanker: return 5;
            case CSDataLibrary.JOB_TYPE.Melee: return 4;
            case CSDataLibrary.JOB_TYPE.Ranged: return 3;
            case CSDataLibrary.JOB_TYPE.Healer: return 2;
            case CSDataLibrary.JOB_TYPE.Support: return 1;
        }
        return 0;
    }
        
    /// <summary>
    /// Sorts a copy of the input with one comparison that first puts scenario heroes ahead, then
    /// follows the sortType chain, and finally reverses the list for ASCENDING. Every comparison is
    /// computed on each call, even though a chain uses only some of them.
    /// </summary>
    protected object[] ApplySort(object[] infos)
    {
        List<object> extInfos = new List<object>(infos.Length);

        extInfos.AddRange(infos);
        
        extInfos.Sort(
            (object aObj, object bObj) =>
            {
                CharacterInformation a = null;
                CharacterInformation b = null;

                // When a is a friend, b is read as a friend too, so one call is expected to hold
                // only one kind of entry.
                if( aObj is FriendInformation)
                {
                    a = (aObj as FriendInformation).leaderInfo;
                    b = (bObj as FriendInformation).leaderInfo;
                } else {
                    if (bObj is CharacterInformation)
                    {
                        a = aObj as CharacterInformation;
                        b = bObj as CharacterInformation;
                    }
                    else
                    {
                        // Pairs that are neither both friends nor both heroes compare as equal.
                        return 0;
                    }
                }

                bool bScenarioA = a is CharacterInformationScenario;
                bool bScenarioB = b is CharacterInformationScenario;

                // Scenario heroes come before regular heroes whatever the sort key. Since the
                // reversal below flips this too, ASCENDING puts them last.
                if( bScenarioA && !bScenarioB)
                {
                    return -1;
                }
                else if(!bScenarioA && bScenarioB)
                {
                    return 1;
                }

                int atkResult = CompareForATK(a, b);
                int hpResult = CompareForHP(a, b);
                int defResult = CompareForDEF(a, b);
                int latestResult = CompareForLatestHero(a, b);
                int starResult = CompareForStar(a, b);
                int starOrginResult = CompareForOrginStar(a, b);
                int propResult = CompareForProp(a, b);
                int partyResult = CompareForPartyDeck(a, b);
                int levelResult = CompareForLevel(a, b);
                int jobResult = CompareForJob(a, b);
				int kindResult = CompareForKindHero(a, b);

                switch (sortType)
                {
                    // Example: two heroes both in a party, with 5 stars and 4 stars; partyResult
                    // is 0, starResult is -1, so the 5-star hero comes first.
                    case SortType.DEFAULT:
                        if (partyResult != 0) return partyResult;
                        if (starResult != 0) return starResult;
                        if (levelResult != 0) return levelResult;
                        if (atkResult != 0) return atkResult;
                        return latestResult;
                    case SortType.ATK:
                        if (atkResult != 0) return atkResult;
                        return latestResult;
                    case SortType.HP:
                        if (hpResult != 0) return hpResult;
                        return latestResult;
                    case SortType.DEF:
                        if (defResult != 0) return defResult;
                        return latestResult;
                    case SortType.LATEST:
                        return latestResult;
                    case SortType.GRADE:
                        if (starResult != 0) return starResult;
                        if (levelResult != 0) return levelResult;
                        if (atkResult != 0) return atkResult;
                        return latestResult;
                    case SortType.PROP:
                        if (propResult != 0) return propResult;
                        if (starResult != 0) return starResult;
                        if (levelResult != 0) return levelResult;
                        if (atkResult != 0) return atkResult;
                        return latestResult;
					case SortType.KIND:
                        if( starOrginResult != 0 ) return starOrginResult;
						if( kindResult != 0) return kindResult;
						if (propResult != 0) return propResult;
                        if (starResult != 0) return starResult;
                        if (atkResult != 0) return atkResult;
                        if (hpResult != 0) return hpResult;
                        if (defResult != 0) return defResult;
                        return latestResult;

						
                    case SortType.JOB:
                        if (jobResult != 0) return jobResult;
                        if (starResult != 0) return starResult;
                        if (levelResult != 0) return levelResult;
                        if (propResult != 0) return propResult;
                        return latestResult;
                }

                // Reached only for a SortType value not handled above, which leaves such pairs
                // equal.
                return 0;
            }
        );
        
        
        // Reverses the finished list, so every key in the chain is flipped, ids included.
        if (orderType == OrderType.ASCENDING)
            extInfos.Reverse();



        return extInfos.ToArray();
    }

    /// <summary>
    /// Returns 0 when the list is empty or the first entry is of neither handled type.
    /// </summary>
    public long GetFirstHeroId()
    {
        if (heroInfos.Count == 0) return 0;

        if( heroInfos.First() is FriendInformation )
        {
            return (heroInfos.First() as FriendInformation).leaderInfo.id;
        } else if( heroInfos.First() is CharacterInformation)
        {
            return (heroInfos.First() as CharacterInformation).id;
        }
        return 0;

    }

    /// <summary>
    /// Refreshes one slot after its hero changed: content, representative icon, lock state and
    /// arena icon. Keys are compared to the plain id, so scenario slots, whose keys start with "S",
    /// are never matched.
    /// </summary>
    public void SetRefreshHeroSlot(long heroUID)
    {
        bool bLock = true;
        foreach (KeyValuePair<string, HeroSlot> v in heroSlots)
        {
            if (v.Key == heroUID.ToString())
            {
                v.Value.Initialize(v.Value.GetCharacterInformation());
                v.Value.SetRepresentativeIcon(heroUID == UserDataManager.Instance().userinfo.leaderHeroID);
                // Comparing is_lock with true gives is_lock itself.
                v.Value.SetLock(v.Value.GetCharacterInformation().is_lock == bLock);

                //아레나에 참여여부
                Party arena_defence_party = UserDataManager.Instance().GetParty(PARTY_TYPE.ARENA_DEFENCE, 0);
                // Only the arena defence party is checked here, while InitializeHeroSlot also
                // checks both guild arena defence parties.
                List<long> arenaJoined = new List<long>()
                {
                    arena_defence_party.slot0,
                    arena_defence_party.slot1,
                    arena_defence_party.slot2,
                    arena_defence_party.slot3,
                    arena_defence_party.slot4
                };

                int arenaIdx = arenaJoined.FindIndex(_ => heroUID == _);
                v.Value.SetArenaIcon(arenaIdx >= 0);

                break;
            }
        }
    }

    /// <summary>
    /// Like the other per-hero setters below, scans heroSlots for the plain id key and stops at the
    /// first match; a missing id does nothing.
    /// </summary>
    public void SetDisableHero(long heroUID, bool bDisable)
    {
        foreach (KeyValuePair<string, HeroSlot> v in heroSlots)
        {
            if (v.Key == heroUID.ToString())
            {
                v.Value.SetDisable(bDisable);
                break;
            }
        }
    }

    public void SetArenaJoinHeroSlot(long heroUID, bool bJoin)
    {
        foreach(KeyValuePair<string, HeroSlot> v in heroSlots)
        {
            if(v.Key == heroUID.ToString())
            {
                v.Value.SetArenaIcon(bJoin);
                break;
            }
        }
    }

    public void SetJoinHeroSlot(long heroUID, bool bJoin)
    {
        foreach (KeyValuePair<string, HeroSlot> v in heroSlots)
        {
            if (v.Key == heroUID.ToString())
            {
                v.Value.SetJoin(bJoin);
                break;
            }
        }
    }

    public void SetLockHeroSlot(long heroUID, bool bLock)
    {
        foreach (KeyValuePair<string, HeroSlot> v in heroSlots)
        {
            if (v.Key == heroUID.ToString())
            {
                v.Value.SetLock(bLock);
                break;
            }
        }
    }

    /// <summary>
    /// The key is built as in AddHeroSlot, so bScenario must match how the hero was added.
    /// </summary>
    public bool HasHero(long heroUID, bool bScenario)
    {
        string key = heroUID.ToString();
        if (bScenario) key = "S" + key;

        return heroSlots.ContainsKey(key);
    }

    /// <summary>
    /// Returns null when no slot has that key.
    /// </summary>
    public HeroSlot GetHeroSlot(long heroUID, bool bScenario)
    {
        string key = heroUID.ToString();
        if (bScenario) key = "S" + key;

        return heroSlots.ContainsKey(key) ? heroSlots[key] : null;
    }

    /// <summary>
    /// Turns the current lock slots into the same number of empty slots, then adds one lock slot
    /// for the next purchasable step, and repositions both views. The empty and lock part runs only
    /// when both template objects are assigned, pool mode included.
    /// </summary>
    public void RefreshEmptyLockSlot()
    {
        int lockCount = LockSlots.Count;

        foreach (GameObject v in LockSlots)
        {
            if( !POOL_MODE)
            {
                Destroy(v);
                v.SetActive(false);
            }
            else
            {
                lockBasePools.Release(v);
            }
            

            if (elementViewScript != null)
                elementViewScript.RemoveItem(v);

            if (elementViewSplitScript != null)
                elementViewSplitScript.RemoveItem(v);
        }

        LockSlots.Clear();

        //empty
        if (slotEmpty != null && slotLock != null)
        {
            if( !POOL_MODE)
            {
                slotEmpty.SetActive(true);
            }
            

            // Each removed lock slot is replaced by one empty slot, so the grid keeps its length
            // before the new lock slot is added.
            for (int i = 0; i < lockCount; i++)
            {
                GameObject obj = null;
                if( !POOL_MODE)
                {
                    obj = UtilFunctions.MakeClone(slotEmpty, false);
                }
                else
                {
                    obj = emptyBasePools.GetObject();
                }
                
                obj.SetActive(true);
             
				if(elementViewSplitScript != null)
				{
					elementViewSplitScript.AddChild(obj);
				}

                EmptySlots.Add(obj);
            }

            if (!POOL_MODE) slotEmpty.SetActive(false);

            // Uses the same 600 limit and slot data lookup as InitializeForInv, but the object
            // code below builds a single lock slot.
            if( UserDataManager.Instance().userinfo.HERO_SLOTS < 600)
            { 
                int lockSlotOpenCount = UserDataManager.Instance().userinfo.heroSlotBuyCount + 1;
                SlotsData data = GameDataTable.Instance().GetSlotDatas(SLOT_TYPE.HERO, lockSlotOpenCount);

                int loopCount = 10;
                if (data != null)
                {
                    loopCount = data.OpenSlots - UserDataManager.Instance().userinfo.HERO_SLOTS;
                }

                if( !POOL_MODE)
                    slotLock.gameObject.SetActive(true);

                GameObject obj = null;
                if( !POOL_MODE)
                {
                    obj = UtilFunctions.MakeClone(slotLock.gameObject, false);
                }
                else
                {
                    obj = lockBasePools.GetObject();
                }

                obj.SetActive(true);
                
                LockSlotScript script = obj.GetComponent<LockSlotScript>();
                script.Initialize();
                LockSlots.Add(obj);

				if(elementViewSplitScript != null)
				{
					elementViewSplitScript.AddChild(obj);
				}
                    
                if( !POOL_MODE)
                    slotLock.gameObject.SetActive(false);
            }

        }

        if (elementViewScript != null)
            elementViewScript.Reposition();

        if(elementViewSplitScript != null)
            elementViewSplitScript.Reposition();

    }

    /// <summary>
    /// Replaces the list on each call and sorts it for the BinarySearch in InitializeHeroSlot; it
    /// only takes effect at the next Initialize. Null clears it.
    /// </summary>
    public void SetDisableHeroes(long[] uids)
    {
        disableHeroUIDs = new List<long>(100);
        if (uids != null) disableHeroUIDs.AddRange(uids);

        disableHeroUIDs.Sort();
    }

    /// <summary>
    /// Stores vnum / 100 so the lookup, which divides the hero's vnum the same way, matches by
    /// group; for example 12345 is stored as 123.
    /// </summary>
    public void SetDisableHeroesByCharacter(int[] vnums)
    {
        disableHeroVNums = new List<int>(100);
        if (vnums != null)
        {
            foreach (int v in vnums)
                disableHeroVNums.Add(v / 100);
        }

        disableHeroVNums.Sort();
    }
    /// <summary>
    /// Leaves bannedHeroVNums and the property filter as they are.
    /// </summary>
    public void ClearDisableHeroes()
    {
        disableHeroUIDs.Clear();
        disableHeroVNums.Clear();
    }

    /// <summary>
    /// Same storage as the disable list: vnum / 100, sorted, applied at the next Initialize.
    /// </summary>
    public void SetBannedHeroesByCharacter(int[] vnums)
    {
        bannedHeroVNums = new List<int>(100);
        if (vnums != null)
        {
            foreach (int v in vnums)
                bannedHeroVNums.Add(v / 100);
        }

        bannedHeroVNums.Sort();
    }

    //속성별 필터링
    public void SetBannedHeroesByProp(CSDataLibrary.PROPERTY_TYPE SelectType)
    {
        bEnterType = true;
        EnterType = SelectType;
    }

    /// <summary>
    /// When a filter is set, bans every slot whose hero property differs from it and unbans slots
    /// whose property matches. Slots without character info keep their flag.
    /// </summary>
    protected void BannedHeropByProp()
    {
        if (bEnterType == false)
            return;
        
        foreach (KeyValuePair<string, HeroSlot> v in heroSlots)
        {
            CharacterInformation ci = v.Value.GetCharacterInformation();
            if (ci != null)
            {
                if (EnterType != ci.proto.Prop)
                {
                    v.Value.SetBanned(true);
                }
                else
                {
                    v.Value.SetBanned(false);
                }
            }
        }
    }

    public void SetSortMenu(bool bActive)
    {
        if (sortMenu != null)
            sortMenu.SetActive(bActive);
    }

    /// <summary>
    /// Flips the menu; sortMenu must be assigned here, unlike in SetSortMenu.
    /// </summary>
    public void ShowSortMenu()
    {
        if (sortMenu.activeSelf == false)
        {
            SetSortMenu(true);
        }
        else
        {
            SetSortMenu(false);
        }
    }

    /// <summary>
    /// Takes the sort name from the second '_'-separated part of the clicked object's name, so a
    /// name such as "Sort_ATK" saves "ATK". A name with no '_' throws.
    /// </summary>
    public void SelectSortMenu(GameObject obj)
    {
        string[] result = obj.name.Split('_');

        PlayerPrefsScript.SetString("HeroSortType", result[1]);
        sortMenu.SetActive(false);

        string txt = "Text_HeroSort_" + result[1];
        sortMenuLabel.text = Localization.Get(txt);

        // Initialize reads the setting just saved and re-sorts a copy of the current list, keeping
        // the scroll position.
        Initialize(heroInfos.ToArray(), this.isInventory, true);

        SendRefreshMessage();
    }

    /// <summary>
    /// Any saved value other than "ASCENDING", including none, switches to ASCENDING; then the list
    /// is rebuilt from the new value.
    /// </summary>
    public void OnOrderSort(UIToggle toggle)
    {
        if (string.Equals(PlayerPrefsScript.GetString("HeroOrderType"), "ASCENDING"))
        {
            PlayerPrefsScript.SetString("HeroOrderType", "DESCENDING");
            toggle.value = true;
            toggle.gameObject.GetComponent<UILabel>().enabled = false;
        }
        else
        {
            PlayerPrefsScript.SetString("HeroOrderType", "ASCENDING");
            toggle.value = false;
            toggle.gameObject.GetComponent<UILabel>().enabled = true;
        }
        

        Initialize(heroInfos.ToArray(), this.isInventory, true);
        SendRefreshMessage();
    }

    /// <summary>
    /// DontRequireReceiver lets listeners that lack OnRefreshHeroes be skipped without an error;
    /// null entries are skipped too.
    /// </summary>
    protected void SendRefreshMessage()
    {
        if(refreshNorifiers != null)
        {
            foreach (GameObject obj in refreshNorifiers)
            {
                if (obj != null)
                    obj.SendMessage("OnRefreshHeroes", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Every frame, scrolling is turned off while the tutorial runs and back on otherwise, so the
    /// tutorial's LATEST order stays in place.
    /// </summary>
    void Update()
    {
        if(elementViewScript!=null)
        {
            if(TutorialScript.IsPlayingTutorial)
            {                
                elementViewScript.scrollView.enabled = false;
            }
            else
            {
                elementViewScript.scrollView.enabled = true;
            }
        }        

		if(elementViewSplitScript != null)
		{
			if(TutorialScript.IsPlayingTutorial)
			{
				elementViewSplitScript.scrollView.enabled = false;
			}
			else
			{
				elementViewSplitScript.scrollView.enabled = true;
			}
		}
    }

    /// <summary>
    /// Closes the sort menu and drops the property filter, so after re-enabling it is not applied
    /// again unless SetBannedHeroesByProp is called once more.
    /// </summary>
    void OnDisable()
    {
        SetSortMenu(false);
        bEnterType = false;
    }
}
