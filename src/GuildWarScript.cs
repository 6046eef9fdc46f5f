/*
 * Drives the guild war battle screen. It fetches the current war situation, splits the joined
 * members into the player's guild and the opponent guild, fills the score header, and lays out
 * member slots for the selected camp. Refresh runs ProcessRefresh as a coroutine. A camp switch
 * sets bChangeCamp, so the next refresh reuses the cached lists instead of fetching again. Picking
 * a slot opens the defence deck panel, next and previous cycle through the shown slots, and emblem
 * textures requested for the header are polled in Update until they arrive.
 */
using UnityEngine;
using System.Collections;
using Assets.script.Guild.GuildWar;
using System.Collections.Generic;
using System.Linq;

public class GuildWarScript : MonoBehaviour {
    public enum CAMP {
        MY_GUILD = 0,
        OPPONENT_GUILD
    }

    public UILabel myGuildEarnedPoint;
    public UILabel opponentGuildEarnedPoint;
    public UILabel myGuildName;
    public UILabel opponentGuildName;
    public UILabel myGuildJoinCount;
    public UILabel opponentGuildJoinCount;
    public UITexture myGuildEmblem;
    public UITexture opponentGuildEmblem;
    public UILabel myJoinCount;

    public UILabel campLabel;
    public GameObject myGuildCampIcon;
    public GameObject opponentGuildCampIcon;
    public GameObject myGuildEffect;
    public GameObject opponentGuildEffect;
    public GameObject mySlotObj;
    public UISprite myGuildGauge;
    public UISprite opponentGuildGauge;

    public GameObject slotContainer;

    public GuildWarMemberSlot[] memberSlot;
    public GuildWarDefenceDeckScript defenceDeckScript;

    /// <summary>
    /// The slot whose defence deck is open; OnNextMember and OnPrevMemeber look it up in slotList,
    /// so it must be one of the slots currently shown.
    /// </summary>
    protected GuildWarMemberSlot currentSlot;
    protected List<GuildWarMemberSlot> slotList = new List<GuildWarMemberSlot>();
    /// <summary>
    /// ProcessRefresh reads entry i of a member list together with entry i of the matching player
    /// list to fill slot i; both are filled in join_members order.
    /// </summary>
    protected List<GuildWarMemberInfo> myGuildWarMemberInfos = new List<GuildWarMemberInfo>();
    protected List<GuildWarMemberInfo> opponentGuildWarMemberInfos = new List<GuildWarMemberInfo>();
    protected List<GuildWarPlayerInfo> myGuildWarPlayerInfos = new List<GuildWarPlayerInfo>();
    protected List<GuildWarPlayerInfo> opponentGuildWarPlayerInfos = new List<GuildWarPlayerInfo>();

    /// <summary>
    /// Starts on the opponent camp; Initialize resets it to that as well.
    /// </summary>
    protected CAMP currentCamp = CAMP.OPPONENT_GUILD;

    /// <summary>
    /// Today's attack count for the signed-in user, used for the remaining battles label in
    /// SetWarSituation.
    /// </summary>
    private int myAtkCount;
    /// <summary>
    /// An emblem path stays set while its texture is pending; UpdateGuildEmblem clears it once the
    /// texture has been applied.
    /// </summary>
    private string myGuildEmblemPath = null;
    private string opponentGuildEmblemPath = null;
    private MyInfoScript topMyInfoScript;
    private bool fromLobby = false;
    /// <summary>
    /// Set by OnCampChange so the next ProcessRefresh skips the server fetch and only lays out the
    /// slots again; cleared at the end of every refresh.
    /// </summary>
    private bool bChangeCamp = false;

    private GuildWarMemberInfo myGuildWarMemberInfo;

    public void Initialize(bool fromLobby)
    {
        // The top info bar is taken from the world map when one exists, else searched under the UI
        // root. It is hidden while this screen is open, and OnClose restores it.
        WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
        if(worldMapScript != null)
        { topMyInfoScript = worldMapScript.GetMyInfo(); }
        else
        { topMyInfoScript = UtilFunctions.GetUIRoot().GetComponentInChildren<MyInfoScript>(); }
        if(topMyInfoScript != null)
        {
            topMyInfoScript.ToggleAll(false);
        }
        else
        { Debug.LogError("[GuildWarLobbyScript.Initialize] Not found MyInfoScript component from UIRoot."); }

        this.fromLobby = fromLobby;
        currentCamp = CAMP.OPPONENT_GUILD;
        Refresh(CAMP.OPPONENT_GUILD);
    }

    public void Refresh(CAMP camp) {
        StartCoroutine(ProcessRefresh(camp));
    }

    IEnumerator ProcessRefresh(CAMP camp) {
        // The loading indicator is destroyed on both exit paths: the early close when there is no
        // situation, and the end of the refresh.
        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        if(slotContainer != null)
            slotContainer.SetActive(false);
        if(mySlotObj != null)
            mySlotObj.gameObject.SetActive(false);
        // The lists are cleared and rebuilt only on a real refresh; after a camp change they still
        // hold the previous fetch.
        if(!bChangeCamp)
        {
            myGuildWarMemberInfos.Clear();
            opponentGuildWarMemberInfos.Clear();
            myGuildWarPlayerInfos.Clear();
            opponentGuildWarPlayerInfos.Clear();

            GuildWarSituation warSituation = null;
            yield return StartCoroutine(UserDataManager.Instance().GetGuildWarBattleInfo(GUILD_WAR_TYPES.GUILD_WAR_TYPES_CURRENT, warInfo => {
                warSituation = warInfo;
            }));

            // With no situation from the server, the screen closes itself.
            if(warSituation == null) {
                loading.SendMessage("SetDestroy");
                OnClose();
                yield break;
            }

            foreach(string joinMember in warSituation.myGuildWarInfo.join_members)
            {
                // Joined ids arrive as strings and are parsed to long; a non-numeric id makes
                // long.Parse throw.
                long nfguid = long.Parse(joinMember);
                foreach(GuildWarMemberInfo memberInfo in warSituation.memberInfos)
                {
                    if(nfguid == UserDataManager.Instance().userinfo.nfguid) {
                        myAtkCount = memberInfo.attack_cnt_today;
                    }
                    if(nfguid == memberInfo.member)
                    {
                        myGuildWarMemberInfos.Add(memberInfo);
                        break;
                    }
                }

                foreach(GuildWarPlayerInfo playerInfo in warSituation.playerInfos)
                {
                    if(playerInfo.nfguid == nfguid)
                    {
                        myGuildWarPlayerInfos.Add(playerInfo);
                        break;
                    }
                }
            }

            foreach(string opponentMember in warSituation.opponentGuildWarInfo.join_members)
            {
                long nfguid = long.Parse(opponentMember);
                foreach(GuildWarMemberInfo memberInfo in warSituation.memberInfos)
                {
                    if(nfguid == memberInfo.member)
                    {
                        opponentGuildWarMemberInfos.Add(memberInfo);
                        break;
                    }
                }

                foreach(GuildWarPlayerInfo playerInfo in warSituation.playerInfos)
                {
                    if(playerInfo.nfguid == nfguid)
                    {
                        opponentGuildWarPlayerInfos.Add(playerInfo);
                        break;
                    }
                }
            }

            SetWarSituation(warSituation);
        }

        SetCampInfo();
        if(slotContainer != null)
            slotContainer.SetActive(true);

        int currentCampCount = 0;
        // Slots past the camp's member count are hidden. For example, with 10 memberSlot objects
        // and 7 opponent members, slots 0 to 6 are filled and numbered 1 to 7, and slots 7 to 9
        // are hidden. Members beyond the slot count get no slot.
        if(camp == CAMP.MY_GUILD)
        { currentCampCount = myGuildWarMemberInfos.Count; }
        else
        { currentCampCount = opponentGuildWarMemberInfos.Count; }

        // slotList holds only the slots shown for this camp, so navigation stays on them.
        slotList.Clear();
        for (int i = 0; i < memberSlot.Length; i++) {
            if(i >= currentCampCount)
            {
                memberSlot[i].gameObject.SetActive(false);
            }
            else
            {
                memberSlot[i].gameObject.SetActive(true);
                memberSlot[i].Initialize((camp == CAMP.MY_GUILD) ? myGuildWarPlayerInfos[i] : opponentGuildWarPlayerInfos[i],
                    (camp == CAMP.MY_GUILD) ? myGuildWarMemberInfos[i] : opponentGuildWarMemberInfos[i], i + 1);

                slotList.Add(memberSlot[i]);

                // On the player's own camp, the highlight object is moved onto the user's own
                // slot.
                if(camp == CAMP.MY_GUILD && myGuildWarPlayerInfos[i].nfguid == UserDataManager.Instance().userinfo.nfguid && mySlotObj != null)
                {
                    mySlotObj.gameObject.SetActive(true);
                    mySlotObj.transform.localPosition = memberSlot[i].transform.localPosition;
                }
            }
        }
        bChangeCamp = false;

        // The user's own member info is kept for the defence deck panel; Find returns null when
        // the user has not joined.
        myGuildWarMemberInfo = myGuildWarMemberInfos.Find(info => info.member == UserDataManager.Instance().userinfo.nfguid);
        loading.SendMessage("SetDestroy");
    }

    public void OnDefenceDeck(GuildWarMemberSlot slot)
    {
        StartCoroutine(ProcessDefenceDeck(slot));
    }

    IEnumerator ProcessDefenceDeck(GuildWarMemberSlot slot)
    {
        // A member already in a defence battle only gets a message, and the panel is not opened.
        if(slot.MEMBER_INFO.is_defence)
        {
            yield return MessageBox.ShowOk("Text_GuildWarEnter_CurrentBattle", b => {});

            yield break;
        }

        // Battle effects on all shown slots are switched off while the panel is open.
        SetSlotsBattleEffect(false);

        currentSlot = slot;

        defenceDeckScript.gameObject.SetActive(true);
        // The second argument tells the panel whether the slot belongs to the player's own guild.
        defenceDeckScript.Initialize(slot, currentCamp == CAMP.MY_GUILD, myGuildWarMemberInfo);
    }

    public void SetSlotsBattleEffect(bool bActive) {
        foreach(GuildWarMemberSlot slot in slotList)
            slot.SetBattleEffect(bActive);
    }

    /// <summary>
    /// Moves to the next shown slot and wraps from the last slot to the first; with 3 slots, index
    /// 2 goes to 0. The panel and currentSlot change only while the defence deck panel is active.
    /// </summary>
    public void OnNextMember() {
        int nextIndex = 0;
        int currentIndex = slotList.IndexOf(currentSlot);
        if(slotList[currentIndex] == slotList.Last())
        {
            nextIndex = 0;
        }
        else
        {
            nextIndex = slotList.IndexOf(currentSlot) + 1;
        }

        GuildWarMemberSlot nextSlot = slotList[nextIndex];
        if(defenceDeckScript.gameObject.activeSelf)
        {
            defenceDeckScript.OnRefresh(nextSlot, currentCamp == CAMP.MY_GUILD, myGuildWarMemberInfo);
            currentSlot = nextSlot;
        }
    }

    /// <summary>
    /// Mirrors OnNextMember, so index 0 wraps to Count - 1.
    /// </summary>
    public void OnPrevMemeber() {
        int nextIndex = 0;
        int currentIndex = slotList.IndexOf(currentSlot);
        if(slotList[currentIndex] == slotList.First())
        {
            nextIndex = slotList.Count() - 1;
        }
        else
        {
            nextIndex = slotList.IndexOf(currentSlot) - 1;
        }

        GuildWarMemberSlot nextSlot = slotList[nextIndex];
        if(defenceDeckScript.gameObject.activeSelf)
        {
            defenceDeckScript.OnRefresh(nextSlot, currentCamp == CAMP.MY_GUILD, myGuildWarMemberInfo);
            currentSlot = nextSlot;
        }
    }

    private void SetWarSituation(GuildWarSituation info)
    {
        // Both member counts come from join_members, and each is used for its own guild's attack
        // total and for the other guild's gauge.
        int myMemberCount = info.myGuildWarInfo.join_members.Count;
        int oppoMemberCount = info.opponentGuildWarInfo.join_members.Count;

        if(myGuildEarnedPoint != null)
        { myGuildEarnedPoint.text = info.myGuildWarInfo.take_flags.ToString(); }

        if(opponentGuildEarnedPoint != null)
        { opponentGuildEarnedPoint.text = info.opponentGuildWarInfo.take_flags.ToString(); }

        // Attacks are shown against two per joined member, e.g. 5 attacks with 8 members reads
        // "5/16".
        if(myGuildJoinCount != null)
        { myGuildJoinCount.text = info.myGuildWarInfo.attack_cnt.ToString() + "/" + (2 * myMemberCount).ToString(); }

        if(opponentGuildJoinCount != null)
        { opponentGuildJoinCount.text = info.opponentGuildWarInfo.attack_cnt.ToString() + "/" + (2 * oppoMemberCount).ToString(); }
        
        if(myGuildName != null)
        { myGuildName.text = info.myGuildWarGuildInfo.name.ToString(); }
        
        if(opponentGuildName != null)
        { opponentGuildName.text = info.opponentGuildWarGuildInfo.name.ToString(); }

        // Remaining battles today are 2 minus the user's attack count, out of 2.
        if(myJoinCount != null)
        { myJoinCount.text = Localization.Format("Text_GuildWar_RemainBattleCountInfoFormat", 2 - myAtkCount, 2); }

        if(myGuildGauge != null) {
            // Each gauge is a guild's taken flags over six times the other guild's member count,
            // e.g. 9 flags against 3 opponents fills 9/18 = 0.5.
            myGuildGauge.fillAmount = (float)info.myGuildWarInfo.take_flags / (float)(6 * oppoMemberCount);
        }
        if(opponentGuildGauge != null) {
            opponentGuildGauge.fillAmount = (float)info.opponentGuildWarInfo.take_flags / (float)(6 * myMemberCount);
        }

        if(myGuildEmblem != null)
        {
            // Here loading is only requested; UpdateGuildEmblem applies the texture once the
            // loader has it.
            CGuildMarkData myGuildMarkData = GameDataTable.Instance().GetGuildMarkData(info.myGuildWarGuildInfo.emblem);
            if(myGuildMarkData != null)
            {
                myGuildEmblemPath = myGuildMarkData.EMBLEM_PATH;
                UtilFunctions.GetTextureLoader().RequestIcon(myGuildEmblemPath);
            }
        }

        if(opponentGuildEmblem != null)
        {
            CGuildMarkData opponentGuildMarkData = GameDataTable.Instance().GetGuildMarkData(info.opponentGuildWarGuildInfo.emblem);
            if(opponentGuildMarkData != null)
            {
                opponentGuildEmblemPath = opponentGuildMarkData.EMBLEM_PATH;
                UtilFunctions.GetTextureLoader().RequestIcon(opponentGuildEmblemPath);
            }
        }
    }

    void Update() {
        UpdateGuildEmblem();
    }

    /// <summary>
    /// Polls the texture loader every frame; once a texture comes back it is applied and its path
    /// is cleared, which stops further polling for that emblem.
    /// </summary>
    void UpdateGuildEmblem() {
        if(!string.IsNullOrEmpty(myGuildEmblemPath) && myGuildEmblem)
        {
            Texture texture = UtilFunctions.GetTextureLoader().GetIcon(myGuildEmblemPath);
            if(texture != null)
            {
                myGuildEmblem.mainTexture = texture;
                myGuildEmblemPath = null;
            }
        }
        if(!string.IsNullOrEmpty(opponentGuildEmblemPath) && opponentGuildEmblem)
        {
            Texture texture = UtilFunctions.GetTextureLoader().GetIcon(opponentGuildEmblemPath);
            if(texture != null)
            {
                opponentGuildEmblem.mainTexture = texture;
                opponentGuildEmblemPath = null;
            }
        }
    }

    /// <summary>
    /// Label, icons and effects all follow currentCamp: the opponent camp shows the my-guild camp
    /// text and icon with the opponent effect, and the my-guild camp shows the reverse set.
    /// </summary>
    private void SetCampInfo() {
        if(campLabel != null)
        {
            if(currentCamp == CAMP.OPPONENT_GUILD)
            {
                campLabel.text = Localization.Get("Text_GuildWarEnter_MyGuildCamp");
            }
            else
            {
                campLabel.text = Localization.Get("Text_GuildWarEnter_OpponentGuildCamp");
            }
        }
        if(myGuildCampIcon != null)
            myGuildCampIcon.SetActive(currentCamp == CAMP.OPPONENT_GUILD);
        if(opponentGuildCampIcon != null)
            opponentGuildCampIcon.SetActive(currentCamp == CAMP.MY_GUILD);
        if(myGuildEffect != null)
            myGuildEffect.SetActive(currentCamp == CAMP.MY_GUILD);
        if(opponentGuildEffect != null)
            opponentGuildEffect.SetActive(currentCamp == CAMP.OPPONENT_GUILD);
    }

    public void OnRefresh() {
        Refresh(currentCamp);
    }

    /// <summary>
    /// Flips the camp and refreshes; bChangeCamp makes that refresh reuse the cached lists.
    /// </summary>
    public void OnCampChange() {
        if(currentCamp == CAMP.OPPONENT_GUILD)
        {
            currentCamp = CAMP.MY_GUILD;
        }
        else
        {
            currentCamp = CAMP.OPPONENT_GUILD;
        }

        bChangeCamp = true;
        Refresh(currentCamp);
    }

    public void OnClose() {
        // Undoes Initialize's hiding of the top info bar. Coming from the lobby it also shows the
        // guild war cost, otherwise it resets the base portrait; the UI load manager then closes
        // the screen.
        if(fromLobby)
        {
            if(topMyInfoScript != null)
            {
                topMyInfoScript.ToggleAll(true);
                topMyInfoScript.ToggleGuildWarCost(true);
            }
        }
        else
        {
            if(topMyInfoScript != null)
            {
                topMyInfoScript.ToggleAll(true);
                topMyInfoScript.SetBasePortrait();
            }
        }
        UILoadManager.Instance().Close(gameObject);
    }
}
