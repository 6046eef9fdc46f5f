/*
 * Shows the arena tier panel: the selected tier's promotion, stay and demotion point thresholds
 * and a ranked list of reward slots. Initialize selects the player's current tier toggle.
 * OnToggleTier maps a toggle's name to a tier, and InitializeTierInfo fills the labels and
 * rebuilds the grid by cloning a template slot. The bFristShow flag lets the first programmatic
 * selection through, while later calls only react to a toggle being switched on.
 */
using UnityEngine;
using System;
using CSProtocol;
using ARENA_TIER = CSDataLibrary.CArenaDefine.ARENA_TIER;

public class ArenaRewardsInfoScript : MonoBehaviour
{
    public UIScrollView arenaRewardScrollView;
    public UIGrid arenaRewardGrid;
    public ArenaRewardInfoSlot baseSlot;
    public UIToggle[] arenaKindToggles;

    public UILabel TierLabel;
    public UILabel RankUpLabel;
    public UILabel ResidualLabel;
    public UILabel DemotingLabel;

    protected bool bFirstInitialize = false;
    bool bInGame = false;

    bool bFristShow = true;

    public void Initialize(bool _bIngame)
    {
        bInGame = _bIngame;
        bFirstInitialize = true;

        ArenaInfomation info = UserDataManager.Instance().arenaInfomation;
        // With no arena info, the LINEN tier is shown.
        ARENA_TIER tier = info != null ? info.grade : ARENA_TIER.LINEN;

        // Toggles are indexed by tier value minus one, so arenaKindToggles must be ordered by
        // tier, with the first tier at enum value 1.
        int index = (int)tier - 1;
        // If the toggle is already on, nothing is rebuilt; otherwise bFristShow makes OnToggleTier
        // skip its toggle.value check.
        if (!arenaKindToggles[index].value)
        {
            bFristShow = true;
            arenaKindToggles[index].value = true;
            OnToggleTier(arenaKindToggles[index]);
        }
    }
    public void InitializeTierInfo(ARENA_TIER tier)
    {
        // In game, only the reward list is refreshed and the tier labels are left unchanged.
        if (!bInGame)
        {
            TierLabel.text = string.Format(Localization.Get("Text_League_Rank_Tier"), Localization.Get("Text_League_Tier_" + tier.ToString()));
            CSDataLibrary.CArenaDefine define = GameDataTable.Instance().GetArenaInfo(tier);
            if (tier == ARENA_TIER.CHROME)
            {
                RankUpLabel.text = string.Format(Localization.Get("Text_League_Rank_Best"));
            }
            else
            {
                RankUpLabel.text = string.Format(Localization.Get("Text_League_Rank_LeagueUp"), define.UpPoint);
            }
            ResidualLabel.text = string.Format(Localization.Get("Text_League_Rank_Residual"), define.StayPoint);
            if (tier == ARENA_TIER.LINEN)
            {
                DemotingLabel.text = Localization.Get("Text_League_Rank_Worst");
            }
            else
            {
                // Demotion happens below the stay threshold, so with StayPoint 100 the label shows
                // 99.
                DemotingLabel.text = string.Format(Localization.Get("Text_League_Rank_Demoting"), define.StayPoint - 1);
            }
        }

        CSDataLibrary.CArenaReward[] arenaRewards = GameDataTable.Instance().GetArenaRewards(tier);

        ArenaRewardInfoSlot[] existSlots = arenaRewardGrid.GetComponentsInChildren<ArenaRewardInfoSlot>();

        // Removes the clones from earlier calls but keeps the baseSlot template; Unity destroys
        // objects at frame end, so deactivating them first hides them at once.
        foreach (ArenaRewardInfoSlot slot in existSlots)
        {
            if (slot == baseSlot)
                continue;
            slot.gameObject.SetActive(false);
            GameObject.Destroy(slot.gameObject);
        }

        // The template is active only while cloning, so the clones start active.
        baseSlot.gameObject.SetActive(true);

        // Ranks follow table order, so the first reward is rank 1.
        int rank = 1;
        foreach (CSDataLibrary.CArenaReward reward in arenaRewards)
        {
            GameObject rewardSlotObj = UtilFunctions.MakeClone(baseSlot.gameObject);
            ArenaRewardInfoSlot rewardSlot = rewardSlotObj.GetComponent<ArenaRewardInfoSlot>();
            rewardSlot.Initialize(reward,rank++);
        }
        baseSlot.gameObject.SetActive(false);
        arenaRewardGrid.Reposition();
        arenaRewardGrid.repositionNow = true;
        arenaRewardScrollView.ResetPosition();
    }

    public void OnToggleTier(UIToggle toggle)
    {
        // Names must split on an underscore into exactly two parts, the first an upper-case tier
        // name; for example, CHROME_x gives CHROME, and an unmatched name leaves LINEN.
        string[] splits = toggle.name.Split(new char[] { '_' });
        if (splits.Length != 2)
            return;
        ARENA_TIER arenaTier = ARENA_TIER.LINEN;
        Array arrayFormats = Enum.GetValues(typeof(ARENA_TIER));
        foreach (object format in arrayFormats)
        {
            if (format.ToString().ToUpper() == splits[0])
            {
                arenaTier = (ARENA_TIER)((int)format);
                break;
            }
        }
        // After the first show, calls for a toggle being switched off return early, so only the
        // newly selected toggle rebuilds the panel.
        if (!bFristShow)
        {
            if (!toggle.value)
                return;
        }
        UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);
        InitializeTierInfo(arenaTier);
        bFristShow = false;
    }
}
