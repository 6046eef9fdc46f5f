/*
 * Shows one reward tier: a label or top-rank badge describing the rank range, followed by up to
 * five reward entries laid out in a UIGrid. Initialize hides every grid child, then UpdateSlot
 * takes inactive children in turn, so a NONE reward leaves no gap. EnableRankingObjectAndLabel
 * switches between the rank badges.
 */
using UnityEngine;
using CSDataLibrary;
using CSNetwork;

public class GuildRaidTotalRewardSlot : MonoBehaviour {
    private CGuildRaidTotalRewardData data = null;
    public UILabel RankLabel;

    public GameObject[] RankingObjects;

    //슬롯 정렬용 UIGrid
    public UIGrid uiGrid;

    public void Initialize(CGuildRaidTotalRewardData info) {
        data = info;

        // A null info returns before anything is reset, so the row keeps its previous display.
        if(data == null)
            return;

        EnableRankingObjectAndLabel(0);
        // 랭킹 라벨 초기화
        RankLabel.gameObject.SetActive(true);

        // For HARD, a nonzero minimum is an absolute rank range, and minimums 1–3 show a badge
        // instead of the label. A zero minimum shows a percent range. For NORMAL, the minimum is
        // the count passed to the over-reward text.
        if(data.rewardType == CGuildRaidTotalRewardData.GuilRaidTotalRewardType.HARD) {
            if(data.GuildRaidTotalRankMin != 0) {
                // For example, a minimum of 2 hides the label and shows RankingObjects[1] with
                // rank 2 as its text.
                if(info.GuildRaidTotalRankMin < 4) {
                    RankLabel.gameObject.SetActive(false);
                    EnableRankingObjectAndLabel(info.GuildRaidTotalRankMin);
                }
                else {
                    RankLabel.text = string.Format(Localization.Get("Text_GuildContribution_Rank_Absolute"), info.GuildRaidTotalRankMin, info.GuildRaidTotalRankMax);
                }
            }
            else {
                RankLabel.text = string.Format(Localization.Get("Text_GuildContribution_Rank_Percent"), info.GuildRaidTotalPercentMin, info.GuildRaidTotalPercentMax);
            }
        }
        else if(data.rewardType == CGuildRaidTotalRewardData.GuilRaidTotalRewardType.NORMAL) {
            RankLabel.text = string.Format(Localization.Get("Text_GuildRaid_OverRewardCount"), info.GuildRaidTotalRankMin);
        }
        
        System.Collections.Generic.List<Transform> lstChild = uiGrid.GetChildList();
        // Every child is deactivated so UpdateSlot can treat inactive children as free slots.
        for(int i = 0; i < lstChild.Count; ++i) {
            Transform child = lstChild[i];
            child.gameObject.SetActive(false);
        }

        // The five reward columns are applied in order, each taking the next free child.
        UpdateSlot(lstChild, data.reward_0_type, data.reward_0_value_0, data.reward_0_value_1, data.reward_0_value_2);
        UpdateSlot(lstChild, data.reward_1_type, data.reward_1_value_0, data.reward_1_value_1, data.reward_1_value_2);
        UpdateSlot(lstChild, data.reward_2_type, data.reward_2_value_0, data.reward_2_value_1, data.reward_2_value_2);
        UpdateSlot(lstChild, data.reward_3_type, data.reward_3_value_0, data.reward_3_value_1, data.reward_3_value_2);
        UpdateSlot(lstChild, data.reward_4_type, data.reward_4_value_0, data.reward_4_value_1, data.reward_4_value_2);

        uiGrid.repositionNow = true;
        uiGrid.Reposition();
    }

    void UpdateSlot(System.Collections.Generic.List<Transform> lstChild, REWARD_TYPE type, string value0, string value1, string value2) {
        // 초기화
        Transform child = lstChild.Find(d => d.gameObject.activeSelf == false);
        if(child == null)
            return;

        child.gameObject.SetActive(true);

        // None일 경우, SetActive(false) 하고 리턴.
        if(type == REWARD_TYPE.NONE) {
            // A NONE reward hands its child back as inactive, so the next reward reuses it.
            child.gameObject.SetActive(false);
            return;
        }

        RewardSlot rewardSlot = child.GetComponent<RewardSlot>();
        rewardSlot.Initialize(type, value0, value1, value2);
    }
    
    /// <summary>
    /// Hides every badge, and for indx 0 stops there. Otherwise it shows badge indx − 1 and writes
    /// indx into its first child UILabel. An indx past the array shows no badge.
    /// </summary>
    protected void EnableRankingObjectAndLabel(int indx = 0) {
        for(int i = 0; i < RankingObjects.Length; ++i) {
            RankingObjects[i].gameObject.SetActive(false);
        }

        if(indx == 0)
            return;

        int min = indx - 1;

        for(int i = 0; i < RankingObjects.Length; ++i) {
            if(min == i) {
                RankingObjects[i].gameObject.SetActive(true);

                UILabel rankText = RankingObjects[i].GetComponentInChildren<UILabel>();
                if(rankText != null) {
                    rankText.text = string.Format(Localization.Get("Text_League_Ranking"), indx);
                }
            }
            else {
                RankingObjects[i].gameObject.SetActive(false);
            }
        }
    }
}
