/*
 * Shows a guild ranking list in one of three modes: weekly contribution points, raid totals or
 * guild war season totals. Initialize and the three toggle handlers set the mode and start the
 * Refresh coroutine. Refresh clears the old rows, fetches the mode's data from UserDataManager,
 * turns it into GuildRaidTotalRankData entries in infos, sorts them by rank and clones BaseSlot
 * once per entry. The isRefreshing flag is shared by all entry points, so only one refresh runs at
 * a time and mode switches are ignored until it finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Assets.script.Guild.GuildWar;


public class GuildRankInfoScript : MonoBehaviour {



    protected enum RankMode
    {
        Point,
        Raid,
        Battle,
    }
    

    /// <summary>
    /// Selected mode; Refresh reads it to choose which request to send, so it must be set before
    /// Refresh starts.
    /// </summary>
    protected RankMode Current;
    protected RankMode CURRENT_MODE
    {
        get { return Current; }
        set { Current = value; }
    }

    public GuildRaidTotalRankingSlot BaseSlot;
    public CSUIElementViewGrid grid;
    public UIScrollView view;
    public UILabel NoRankingLabel;
    public UILabel NoBattleRanking;

    /// <summary>
    /// Set for the whole run of Refresh and cleared on every exit path, so the toggle handlers and
    /// a second Refresh do nothing while a fetch is pending.
    /// </summary>
    protected bool isRefreshing;
    /// <summary>
    /// Normalized rows for the current mode, rebuilt on each refresh; Point and Battle data are
    /// copied into this one type so a single slot type can show all modes.
    /// </summary>
    protected List<GuildRaidTotalRankData> infos = new List<GuildRaidTotalRankData>();
    /// <summary>
    /// Cloned slots now on screen, kept so Clear can destroy them.
    /// </summary>
    protected List<GuildRaidTotalRankingSlot> RankList = new List<GuildRaidTotalRankingSlot>();

    /// <summary>
    /// Resets both empty-state labels and always opens on the Point tab.
    /// </summary>
    public void Initialize()
    {
        gameObject.SetActive(true);
        NoRankingLabel.gameObject.SetActive(false);
        NoBattleRanking.gameObject.SetActive(false);
        isRefreshing = false;
        Current = RankMode.Point;

        StartCoroutine(Refresh());
  
    }

    protected IEnumerator Refresh()
    {
        // A second call while one is running returns at once, not waiting or queuing.
        if (isRefreshing)
        {
            Debug.LogWarning("Refreshing");
            yield break;
        }
       

        isRefreshing = true;

        // Without a template nothing can be built, so this exits before the loading indicator
        // exists; every later exit must destroy that indicator.
        if (BaseSlot == null)
        {
            Debug.LogWarning("BaseSlot null");
            isRefreshing = false;
            yield break;
        }
        
        Clear();

        // Loading 처리
        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        switch (Current)
        {
            case RankMode.Point:
                {
                    // Filled only inside the callback; if the request never invokes it, the value
                    // stays null and is handled as a failed fetch.
                    GuildInfo[] guildRankInfos = null;

                    // 서버로부터 정보를 받아온다.
                    yield return StartCoroutine( UserDataManager.Instance().RequestGuildRankInfo((List<GuildInfo> rankInfos) =>
                    {
                        guildRankInfos = rankInfos.ToArray();
                    }));

                    if(guildRankInfos == null)
                    {
                        Debug.LogWarning("guildRankInfos null");
                        isRefreshing = false;

                        loading.SendMessage("SetDestroy");
                        yield break;
                    }
                    
                    

                    // 구축한다
                    foreach (GuildInfo info in guildRankInfos)
                    {
                        // Point mode ranks by weekly contribution, so weekContributionTotal
                        // becomes the shown score.
                        GuildRaidTotalRankData data = new GuildRaidTotalRankData { id = info.id, name = info.name, rank = info.rank, emblem = info.emblem, level = info.level, score = info.weekContributionTotal, members=info.members };
                        infos.Add(data);
                    }
                }


                {
                    break;
                }

            case RankMode.Raid:
                {
                    // While the raid is under inspection, the generic no-ranking label is shown
                    // and no request is sent.
                    if (UserDataManager.Instance().IS_GUILD_RAID_INSPECTION)
                    {
                        isRefreshing = false;
                        NoRankingLabel.gameObject.SetActive(true);
                        NoBattleRanking.gameObject.SetActive(false);

                        loading.SendMessage("SetDestroy");
                        yield break;
                    }

                    GuildRaidTotalRankInfo rankInfo = null;
                    // 서버로부터 정보를 받아온다.
                    yield return StartCoroutine(UserDataManager.Instance().GetGuildRaidCurrentTotalRanking((GuildRaidTotalRankInfo response) =>
                    {
                        rankInfo = response;
                    }));

                    if (rankInfo == null)
                    {
                        Debug.LogWarning("GuildRaidRankInfo null");
                        isRefreshing = false;

                        loading.SendMessage("SetDestroy");
                        yield break;
                    }

                    // 구축한다
                    foreach (GuildRaidTotalRankData info in rankInfo.top100)
                    {
                        // Raid entries are already GuildRaidTotalRankData and are added without
                        // copying fields.
                        infos.Add(info);
                    }
                }

                break;
            case RankMode.Battle:
                {
                    if (UserDataManager.Instance().IS_GUILD_WAR_INSPECTION)
                    {
                        isRefreshing = false;
                        NoRankingLabel.gameObject.SetActive(true);
                        NoBattleRanking.gameObject.SetActive(false);

                        loading.SendMessage("SetDestroy");
                        yield break;
                    }

                    TotalSeasonRankingInfo rankingInfo = null;
                    yield return StartCoroutine(UserDataManager.Instance().GetGuildWarCurrentSeasonTotalRanking((TotalSeasonRankingInfo response) =>
                    {
                        rankingInfo = response;
                    }));

                    if (rankingInfo == null)
                    {
                        isRefreshing = false;
                        Debug.LogWarning("GuildBattleRankInfo null");
                        loading.SendMessage("SetDestroy");
                        yield break;
                    }

                    // An empty or missing season list is not an error here; it shows the
                    // battle-specific empty label instead of building zero rows.
                    if(rankingInfo.top100 == null || rankingInfo.top100.Count == 0)
                    {
                        NoRankingLabel.gameObject.SetActive(false);
                        NoBattleRanking.gameObject.SetActive(true);
                        isRefreshing = false;
                        loading.SendMessage("SetDestroy");
                        yield break;

                    }

                    // 구축한다
                    foreach (GuildSeasonRankingInfo info in rankingInfo.top100)
                    {
                        GuildRaidTotalRankData data = new GuildRaidTotalRankData { id = info.id, name = info.name, rank = info.rank, emblem = info.emblem, level = info.level, score = info.score, members = info.members };
                        infos.Add(data);
                    }
                }
                break;
        }

        // Ascending by rank, so ranks 3, 1, 2 come out as 1, 2, 3 and slots are cloned top to
        // bottom in that order.
        infos.Sort((GuildRaidTotalRankData a, GuildRaidTotalRankData b) =>
        {
            return a.rank.CompareTo(b.rank);
        });

        // The template is switched on only while clones are made and hidden again afterward, so
        // only the clones appear in the grid.
        BaseSlot.gameObject.SetActive(true);
        grid.Initialize();

        for (int i = 0; i < infos.Count; i++)
        {
            GameObject obj = UtilFunctions.MakeClone(BaseSlot.gameObject, false);

            GuildRaidTotalRankingSlot slot = obj.GetComponent<GuildRaidTotalRankingSlot>();

            slot.Initialize(infos[i]);

            RankList.Add(slot);
        }

        BaseSlot.gameObject.SetActive(false);
        // Lays out the new rows and scrolls back to the top, so the list does not keep the old
        // scroll offset.
        grid.Reposition();
        view.ResetPosition();
        isRefreshing = false;

        loading.SendMessage("SetDestroy");
        yield return null;
    }

    public void OnPointRank(UIToggle toggle)
    {
        if (isRefreshing)
            return;
        // Only acts when the toggle turns on, so switching tabs triggers one refresh from the
        // newly chosen toggle, not a second one from the toggle turning off.
        if (toggle.value)
        {

            Current = RankMode.Point;
            StartCoroutine(Refresh());
        }
    }

    public void OnRaidRank(UIToggle toggle)
    {
        if (isRefreshing)
            return;

        if (toggle.value)
        {
            Current = RankMode.Raid;
            StartCoroutine(Refresh());
        }
    }

    public void OnBattleRank(UIToggle toggle)
    {
        if (isRefreshing)
            return;

        if (toggle.value)
        {
            Current = RankMode.Battle;
            StartCoroutine(Refresh());
        }
    }

    protected void Clear()
    {
        infos.Clear();

        foreach (GuildRaidTotalRankingSlot slot in RankList)
        {
            // Destroy takes effect at the end of the frame, so the slot is hidden first to remove
            // it from view at once.
            slot.gameObject.SetActive(false);
            Destroy(slot.gameObject);
        }

        RankList.Clear();
    }

    /// <summary>
    /// Destroys the rows before hiding, so reopening through Initialize starts from an empty grid.
    /// </summary>
    public void OnClose()
    {
        Clear();
        gameObject.SetActive(false);
    }

}
