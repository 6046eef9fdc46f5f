/*
 * Shows the guild raid total ranking window with two layers, ALL and PREV, each chosen by a
 * toggle. Initialize clears the cached results, binds every toggle to OnChangeToggle and switches
 * the ALL toggle on. OnChangeToggle starts the fetch for whichever toggle turns on.
 * GetCurrentSeasonRanking requests a layer only when it has no cached result, stores it in
 * raidRankInfos indexed by layer, then fills the own-guild row and the grid of ranked guilds,
 * reusing earlier row clones. Loading indicators are tracked in activeLoadings so OnDisable can
 * remove any that a stopped coroutine left behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameDataEnum;

public class GuildRaidTotalRankingScript : MonoBehaviour {
    /// <summary>
    /// Pairs a toggle with the ranking layer it selects.
    /// </summary>
    [Serializable]
    public class BindRankLayer {
        public UIToggle toggle;
        public E_LayerType layerType;
    }

    [Serializable]
    public class MyRankInfo {
        public UITexture Emblem;
        public UILabel Level;
        public UILabel Name;
        public UILabel GuildMasterName;
        public UILabel GuildMemberCount;
        public UILabel Score;
        public UILabel Rank;
        public UILabel turnCount;
    }

    /// <summary>
    /// ALL and PREV double as indices into raidRankInfos, whose two entries match them. MAX is not
    /// a selectable layer.
    /// </summary>
    public enum E_LayerType {
        ALL = 0,
        PREV,
        MAX
    }
    
    public UIButton closeButton;
    public List<BindRankLayer> lstBindLayer;
    public MyRankInfo myrankInfo;
    public GameObject myRankInfoRoot;

    public CSUIElementViewGrid Grid;
    public GameObject BaseItem;
    public UILabel NoRanking;

    private GuildInfo guildInfo;

    /// <summary>
    /// Filled in Initialize and maps each bound toggle back to its layer when its change event
    /// fires.
    /// </summary>
    private Dictionary<UIToggle, E_LayerType> dicToggle = new Dictionary<UIToggle, E_LayerType>();
    private GuildRaidTotalRankInfo[] raidRankInfos = new GuildRaidTotalRankInfo[2];
    /// <summary>
    /// Pool of row clones that grows as needed and never shrinks. Rows beyond the current list are
    /// hidden, not destroyed.
    /// </summary>
    private List<GameObject> gridItemList = new List<GameObject>(100);
    /// <summary>
    /// Indicators owned by fetches still in progress; each fetch removes its own indicator when it
    /// finishes.
    /// </summary>
    private List<GameObject> activeLoadings = new List<GameObject>();
    
	public void Initialize(GuildInfo guildInfo)
    {
        // Builds an EventDelegate that calls OnChangeToggle by name with the toggle itself as its
        // argument. Clearing onChange first keeps repeated Initialize calls from stacking
        // handlers.
        Action<UIToggle> SetEvent = (toggle) =>
        {
            EventDelegate ed = new EventDelegate(this, "OnChangeToggle");
            ed.parameters[0] = new EventDelegate.Parameter(toggle, "this");

            toggle.onChange.Clear();
            toggle.onChange.Add(ed);
        };

        // The object is activated before any toggle changes, because Unity cannot start a
        // coroutine on an inactive object.
        Show();

        // Clearing the cache makes each Initialize fetch both layers afresh.
        for (int i = 0; i < raidRankInfos.Length; i++)
        {
            raidRankInfos[i] = null;
        }

        dicToggle.Clear();
        for (int i = 0; i < lstBindLayer.Count; i++)
        {
            BindRankLayer bindlayer = lstBindLayer[i];
            dicToggle.Add(bindlayer.toggle, bindlayer.layerType);

            // 토글들 기본으로 초기화.
            bindlayer.toggle.Set(false);
            // 토글 이벤트 모두 등록
            SetEvent(bindlayer.toggle);
        }

        // 현재 시즌 토글 활성화.
        BindRankLayer defaultLayer = lstBindLayer.Find((wnd) => wnd.layerType == E_LayerType.ALL);
        if (defaultLayer != null)
            defaultLayer.toggle.Set(true);

        // 닫기 버튼 이벤트.
        if (closeButton != null)
        {
            closeButton.onClick.Clear();
            closeButton.onClick.Add(new EventDelegate(Hide));
        }

        this.guildInfo = guildInfo;
    }

    void OnChangeToggle(UIToggle toggle)
    {
        // Toggles on inactive objects are ignored.
        if (!toggle.gameObject.activeSelf)
            return;

        E_LayerType type = dicToggle[toggle];
        // The event fires on both on and off changes; only switching on starts a fetch.
        if (toggle.value)
            StartCoroutine(GetCurrentSeasonRanking(type));
    }

    public void Show() {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    void OnDisable() {
        // Coroutines stop with the object, so any loading indicators they own are removed here.
        for (int i = 0; i < activeLoadings.Count; i++) {
            if (activeLoadings[i] != null)
                activeLoadings[i].SendMessage("SetDestroy");
        }
        activeLoadings.Clear();
    }

    IEnumerator GetCurrentSeasonRanking(E_LayerType type) {
        // The own-guild row and the template are hidden, and the empty message cleared, while the
        // fetch runs.
        myRankInfoRoot.SetActive(false);
        BaseItem.SetActive(false);
        NoRanking.text = string.Empty;

        GameObject loading = UtilFunctions.GetLoadingProgress();
        activeLoadings.Add(loading);
        // A cached result skips the request. For example, switching from ALL to PREV and back to
        // ALL reuses ALL's first response.
        GuildRaidTotalRankInfo data = raidRankInfos[(int)type];
        // 이미 받은 데이타가 있으면, 처리 X
        if(data == null) {
            GuildRaidTotalRankInfo rankInfo = null;
            if(type == E_LayerType.ALL) {
                yield return StartCoroutine(UserDataManager.Instance().GetGuildRaidCurrentTotalRanking((GuildRaidTotalRankInfo response) => {
                    rankInfo = response;
                }));
            } 
            else if(type == E_LayerType.PREV) {
                yield return StartCoroutine(UserDataManager.Instance().GetGuildRaidPrevTotalRanking((GuildRaidTotalRankInfo response) => {
                    rankInfo = response;
                }));
            }

            // A null response is cached as null, so that layer is requested again the next time
            // its toggle turns on.
            raidRankInfos[(int)type] = rankInfo;
            data = raidRankInfos[(int)type];
        }
        
        myRankInfoRoot.SetActive(true);
        // With no data, the own-guild row falls back to the local GuildInfo, and the list is
        // emptied.
        if(data == null) {
            UpdateMyRankInfo(null, guildInfo);
            UpdateRankingList(null);
            NoRanking.text = Localization.Get("Text_GuildWar_NoRecordForCurrentSeason");
        }
        else {
            UpdateMyRankInfo(data.myGuildInfo, guildInfo);
            UpdateRankingList(data.top100);
            if(data.top100 == null || data.top100.Count == 0) {
                NoRanking.text = Localization.Get("Text_GuildWar_NoRecordForCurrentSeason");
            }
            else {
                NoRanking.text = string.Empty;
            }
        }

        // The indicator is removed from the list before being destroyed, so OnDisable does not
        // signal it again.
        activeLoadings.Remove(loading);
        loading.SendMessage("SetDestroy");
    }

    /// <summary>
    /// Fills the own-guild row from the server's rank entry when there is one, and otherwise from
    /// the local GuildInfo with a score of 0 and no rank.
    /// </summary>
    void UpdateMyRankInfo(GuildRaidTotalRankData rankData, GuildInfo guildInfo) {
        if(rankData != null) {
            // 엠블럼 정보 
            CGuildMarkData guildMarkData = GameDataTable.Instance().GetGuildMarkData(rankData.emblem);
            if(guildMarkData != null) {
                string emblemPath = guildMarkData.EMBLEM_PATH;

                // The icon is requested and then read straight away. If it is not ready yet,
                // GetIcon gives null and the previous texture stays.
                UtilFunctions.GetTextureLoader().RequestIcon(emblemPath);
                Texture emblem_t = UtilFunctions.GetTextureLoader().GetIcon(emblemPath);

                if(emblem_t != null)
                    myrankInfo.Emblem.mainTexture = emblem_t;
            }

            myrankInfo.Name.text = rankData.name;
            // The localized text is wrapped in parentheses and then used as the format string for
            // turnCount.
            string turnCountFormat = string.Format("({0})", Localization.Get("Text_ComboAttendanceInfo_Count"));
            myrankInfo.turnCount.text = string.Format(turnCountFormat, rankData.turnCount);
            myrankInfo.Level.text = string.Format("Lv.{0}", rankData.level);
            myrankInfo.GuildMasterName.text = rankData.leader_name;
            // The member cap is shown as a fixed 30.
            myrankInfo.GuildMemberCount.text = string.Format("{0}/{1}", rankData.members, 30);
            myrankInfo.Score.text = string.Format(Localization.Get("Text_League_Score"), UtilFunctions.GetMoneyUnit(rankData.score));

            // A rank of 0 means the guild has no ranking record.
            if(rankData.rank == 0) {
                myrankInfo.Rank.text = Localization.Get("Text_GuildWar_NoRankingRecord");
            }
            else {
                myrankInfo.Rank.text = string.Format(Localization.Get("Text_League_Ranking"), rankData.rank);
            }
        }
        else {
            // 엠블럼 정보 
            CGuildMarkData guildMarkData = GameDataTable.Instance().GetGuildMarkData(guildInfo.emblem);
            if(guildMarkData != null) {
                string emblemPath = guildMarkData.EMBLEM_PATH;

                UtilFunctions.GetTextureLoader().RequestIcon(emblemPath);
                Texture emblem_t = UtilFunctions.GetTextureLoader().GetIcon(emblemPath);

                if(emblem_t != null)
                    myrankInfo.Emblem.mainTexture = emblem_t;
            }

            myrankInfo.Level.text = string.Format("Lv.{0}", guildInfo.level);
            myrankInfo.Name.text = guildInfo.name;
            myrankInfo.GuildMasterName.text = string.Empty;
            myrankInfo.turnCount.text = string.Empty;
            if(guildInfo.guild_members != null) {
                // The guild master is the member whose nfguid equals owner. If no member matches,
                // the name stays empty.
                GuildMemberInformation owner = guildInfo.guild_members.Find(member => member.nfguid == guildInfo.owner);
                if(owner != null) {
                    myrankInfo.GuildMasterName.text = owner.name;
                }
            }

            myrankInfo.GuildMemberCount.text = string.Format("{0}/{1}", guildInfo.members, 30);
            
            // 점수 0
            myrankInfo.Score.text = string.Format(Localization.Get("Text_League_Score"), 0);

            myrankInfo.Rank.text = Localization.Get("Text_GuildWar_NoRankingRecord");
        }
    }

    /// <summary>
    /// Rows are reused from gridItemList by index, and new clones are made only past its end.
    /// BaseItem is active while cloning so new clones start active, and it is hidden again
    /// afterwards.
    /// </summary>
    public void UpdateRankingList(List<GuildRaidTotalRankData> sortedRanking) {
        if(sortedRanking == null)
            sortedRanking = new List<GuildRaidTotalRankData>();

        BaseItem.SetActive(true);
        for(int i = 0; i < sortedRanking.Count; i++) {
            GuildRaidTotalRankData rankData = sortedRanking[i];
            if(i < gridItemList.Count) {
                GameObject obj = gridItemList[i];
                obj.SetActive(true);
                GuildRaidTotalRankingSlot slot = obj.GetComponent<GuildRaidTotalRankingSlot>();
                slot.Initialize(rankData);
            }
            else {
                GameObject newObj = UtilFunctions.MakeClone(BaseItem);
                gridItemList.Add(newObj);
                GuildRaidTotalRankingSlot slot = newObj.GetComponent<GuildRaidTotalRankingSlot>();
                slot.Initialize(rankData);
            }
        }

        // Hides pooled rows left over from a longer earlier list.
        for(int i = sortedRanking.Count; i < gridItemList.Count; i++) {
            GameObject obj = gridItemList[i];
            obj.SetActive(false);
        }

        BaseItem.SetActive(false);

        Grid.Clear();
        Grid.Reposition();
        Grid.scrollView.ResetPosition();
    }
}
