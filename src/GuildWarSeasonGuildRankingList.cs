/*
 * Fills a scrolling grid with one row per guild from an already sorted season ranking, and reuses
 * row objects across calls. Rows are cloned from BaseItem only when the list grows. Rows left over
 * from a longer earlier list are hidden, not destroyed.
 */
using UnityEngine;
using Assets.script.Guild.GuildWar;
using System.Collections.Generic;

public class GuildWarSeasonGuildRankingList : MonoBehaviour {
    public CSUIElementViewGrid Grid;
    public GameObject BaseItem;

    /// <summary>
    /// Rows created so far, in ranking order; row i shows ranking entry i.
    /// </summary>
    private List<GameObject> gridItemList = new List<GameObject>(100);

    public void Initialize(List<GuildSeasonRankingInfo> sortedRanking)
    {
        // A null ranking is treated as empty, which hides every existing row.
        if(sortedRanking == null)
        { sortedRanking = new List<GuildSeasonRankingInfo>(); }
        // BaseItem is active only while cloning and is hidden afterwards, so it never shows as a
        // row.
        BaseItem.SetActive(true);
        for(int i=0; i<sortedRanking.Count; i++)
        {
            GuildSeasonRankingInfo rankingInfo = sortedRanking[i];

            if(i < gridItemList.Count)
            {
                GameObject rankingObj = gridItemList[i];
                rankingObj.SetActive(true);

                GuildWarSeasonGuildRankingSlot rankingSlot = rankingObj.GetComponent<GuildWarSeasonGuildRankingSlot>();
                rankingSlot.Initialize(rankingInfo);
            }
            else
            {
                GameObject rankingObj = UtilFunctions.MakeClone(BaseItem, false);
                gridItemList.Add(rankingObj);

                GuildWarSeasonGuildRankingSlot rankingSlot = rankingObj.GetComponent<GuildWarSeasonGuildRankingSlot>();
                rankingSlot.Initialize(rankingInfo);
            }
        }

        for(int i = sortedRanking.Count; i < gridItemList.Count; i++)
        {
            GameObject rankingObj = gridItemList[i];
            rankingObj.SetActive(false);
        }
        BaseItem.SetActive(false);

        Grid.Clear();
        Grid.Reposition();
        Grid.scrollView.ResetPosition();
    }
}
