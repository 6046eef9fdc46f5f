/*
 * Shows guild war total season rankings in one panel with a current-season tab and a
 * previous-season tab. Initialize resets both cached results and opens whichever tab's toggle is
 * on. Each toggle handler starts a coroutine that hides the old content and fetches that season's
 * ranking through UserDataManager under a loading indicator, but only when its cache is empty. The
 * coroutine then fills MyGuildRecord and RankingList. The caches last across tab switches until
 * the next Initialize, so going back to a loaded tab draws without a request.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.script.Guild.GuildWar;
using UnityEngine;

public class GuildWarTotalRankingScript : MonoBehaviour 
{
    public GuildWarSeasonRecord MyGuildRecord;
    public GuildWarSeasonGuildRankingList RankingList;
    public UILabel NoRanking;

    public UIToggle CurrentToggle;
    public UIToggle PreviousToggle;

    public GuildWarBattleInfoScript BattleInfoScript;

    /// <summary>
    /// Cached response per season; null means not fetched yet or the request returned nothing, and
    /// in both cases the next visit to that tab requests again.
    /// </summary>
    private TotalSeasonRankingInfo currentSeasonRankingInfo;
    private TotalSeasonRankingInfo previousSeasonRankingInfo;
    
    public void Initialize()
    {
        // Clearing both caches makes every Initialize fetch fresh data rather than reuse results
        // from an earlier opening.
        currentSeasonRankingInfo = null;
        previousSeasonRankingInfo = null;
        
        gameObject.SetActive(true);

        if(CurrentToggle.value)                   OnCurrentSeasonRankingMenu(CurrentToggle);
        else                                      OnPreviousSeasonRankingMenu(PreviousToggle);
    }

    public void OnCurrentSeasonRankingMenu(UIToggle toggle)
    {
        // Only a toggle that is now on starts a load; a call made with an off toggle does nothing.
        if (toggle.value)
            StartCoroutine(GetCurrentSeasonRanking());
    }

    IEnumerator GetCurrentSeasonRanking()
    {
        // Hiding the record, the list's base item and the message first keeps the other season's
        // content from showing while the request runs.
        MyGuildRecord.gameObject.SetActive(false);
        RankingList.BaseItem.SetActive(false);
        NoRanking.text = string.Empty;

        if (currentSeasonRankingInfo == null)
        {
            GameObject loading = UtilFunctions.GetLoadingProgress(0);

            TotalSeasonRankingInfo rankingInfo = null;
            // The callback only stores the response; this coroutine waits for the fetch coroutine
            // to finish before reading it.
            yield return StartCoroutine(UserDataManager.Instance()
                .GetGuildWarCurrentSeasonTotalRanking((TotalSeasonRankingInfo response) =>
                {
                    rankingInfo = response;
                }));

            loading.SendMessage("SetDestroy");

            // A null response is stored as null, so this fetch branch runs again on the next
            // visit.
            currentSeasonRankingInfo = rankingInfo;
        }

        MyGuildRecord.gameObject.SetActive(true);

        if (currentSeasonRankingInfo == null)
        {
            // With no data, MyGuildRecord still gets the guild's own info from BattleInfoScript,
            // and the list is given null.
            MyGuildRecord.Initialize(null, BattleInfoScript.MyGuildInfo);
            RankingList.Initialize(null);

            NoRanking.text = Localization.Get("Text_GuildWar_NoRecordForCurrentSeason");
        }
        else
        {
            MyGuildRecord.Initialize(currentSeasonRankingInfo.myGuildInfo, BattleInfoScript.MyGuildInfo);
            RankingList.Initialize(currentSeasonRankingInfo.top100);

            // A null or empty top100 shows the same no-record message as a missing response, while
            // the guild's own record still draws.
            if (currentSeasonRankingInfo.top100 == null || currentSeasonRankingInfo.top100.Count == 0)
            {
                NoRanking.text = Localization.Get("Text_GuildWar_NoRecordForCurrentSeason");
            }
            else
            {
                NoRanking.text = string.Empty;
            }
       
        }
    }

    public void OnPreviousSeasonRankingMenu(UIToggle toggle)
    {
        if (toggle.value)
            StartCoroutine(GetPreviousSeasonRanking());
    }

    IEnumerator GetPreviousSeasonRanking()
    {
        MyGuildRecord.gameObject.SetActive(false);
        RankingList.BaseItem.SetActive(false);
        NoRanking.text = string.Empty;

        if (previousSeasonRankingInfo == null)
        {
            GameObject loading = UtilFunctions.GetLoadingProgress(0);

            TotalSeasonRankingInfo rankingInfo = null;
            yield return StartCoroutine(UserDataManager.Instance()
                .GetGuildWarPreviousSeasonTotalRanking((TotalSeasonRankingInfo response) =>
                {
                    rankingInfo = response;
                }));

            previousSeasonRankingInfo = rankingInfo;
            loading.SendMessage("SetDestroy");
        }

        MyGuildRecord.gameObject.SetActive(true);

        if (previousSeasonRankingInfo == null)
        {
            MyGuildRecord.Initialize(null, BattleInfoScript.MyGuildInfo);
            RankingList.Initialize(null);

            NoRanking.text = Localization.Get("Text_GuildWar_NoRecordForPreviousSeason");
        }
        else
        {
            MyGuildRecord.Initialize(previousSeasonRankingInfo.myGuildInfo, BattleInfoScript.MyGuildInfo);
            RankingList.Initialize(previousSeasonRankingInfo.top100);

            if (previousSeasonRankingInfo.top100 == null || previousSeasonRankingInfo.top100.Count == 0)
            {
                NoRanking.text = Localization.Get("Text_GuildWar_NoRecordForPreviousSeason");
            }
            else
            {
                NoRanking.text = string.Empty;
            }
            
        }
    }

    /// <summary>
    /// Only hides the panel; cached rankings stay until the next Initialize.
    /// </summary>
    public void OnClose()
    {
        gameObject.SetActive(false);
    }
}
