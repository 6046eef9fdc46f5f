/*
 * Runs the guild war lobby's battle info panel. Initialize and Refresh start the Initializing
 * coroutine, which loads war info, banned heroes and the user's guild behind a loading overlay. It
 * closes the parent lobby if the war or guild info is missing or the war is closing; otherwise it
 * fills the score, member, banned-hero and cost displays. SetOpenState sets the countdown, the
 * enter buttons and autoRefreshTime from the war state, and AutoRefreshTimer calls it each second
 * until that time passes, then runs Refresh(false). The onInitializing flag and StopAllCoroutines
 * keep one load and its timer running at a time.
 */
using UnityEngine;
using CSProtocol;
using Assets.script.Guild.GuildWar;
using System;
using System.Collections;
using System.Collections.Generic;

public class GuildWarBattleInfoScript : MonoBehaviour
{
    public GuildWarMemberOffenceInfoList OffenceInfoListContainer;
    public GuildWarGuildScore MyGuildScoreInfo;
    public GuildWarGuildScore OpponentGuildScoreInfo;
    public GuildWarBannedHero BannedHero;
    public GameObject JoinInGuildWarButton;
    public GuildWarSelectJoinInPopUp SelectJoinInPopUp;
    public UILabel EnterInfoLabel;
    public GameObject EnterButtonOn;
    public GameObject EnterButtonOff;
    public UILabel GuildWarBattleCostLabel;
    public GameObject OpponentGuildInfoButton;

    PartyScript partyScript;
    /// <summary>
    /// Found through the world map on first use and cached; when no world map script exists it
    /// stays null and the lookup is retried on the next read.
    /// </summary>
    public PartyScript PartyScript
    {
        get
        {
            if (partyScript == null)
            {
                WorldMapScript worldScript = UtilFunctions.GetWorldMapScript();
                if (worldScript != null)
                {
                    partyScript = worldScript.GetPartyScript();
                }
            }
            return partyScript;
        }
    }

    public GuildWarScript GuildWar;
    public GuildWarRewardScript GuildWarRewardPopUp;
    public GuildInfo MyGuildInfo { get; private set; }

    WarInfo warInfo;

    /// <summary>
    /// The moment at which AutoRefreshTimer stops ticking and reloads; it is MinValue until
    /// SetOpenState first sets it.
    /// </summary>
    DateTime autoRefreshTime = DateTime.MinValue;

    /// <summary>
    /// True while Initializing runs, and Refresh ignores calls during that time. The early exits in
    /// Initializing leave it true, which is why Initialize clears it before refreshing.
    /// </summary>
    bool onInitializing = false;

    public void Initialize()
    {
        gameObject.SetActive(true);
        onInitializing = false;
        Refresh(true);
    }

    void CloseParent()
    {
        var thisComponent = GetComponentInParent<GuildWarLobbyScript>();
        if (thisComponent != null)
        {
            thisComponent.OnClose();
        }
    }

    IEnumerator Initializing(bool fromInit)
    {
        onInitializing = true;

        // The panels are hidden and the label emptied until the data has loaded; they are shown
        // again only on the success path.
        MyGuildScoreInfo.gameObject.SetActive(false);
        OpponentGuildScoreInfo.gameObject.SetActive(false);
        BannedHero.gameObject.SetActive(false);
        EnterInfoLabel.text = string.Empty;

        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        UserDataManager userDataManager = UserDataManager.Instance();

        WarInfo newWarInfo = null;
        yield return StartCoroutine(userDataManager.GetGuildWarInfo(
            delegate(WarInfo response)
        {
            newWarInfo = response;
        }));

        // Without war info the overlay is removed and the whole lobby closes, not only this panel.
        if (newWarInfo == null)
        {
            loading.SendMessage("SetDestroy");
            CloseParent();
            yield break;
        }

        List<int> bannedVNums = null;
        yield return StartCoroutine(UserDataManager.Instance().GetGuildWarBannedHeroesInfo(
            delegate(List<int> response)
            {
                bannedVNums = response;
            }));

        GuildInfo myGuildInfo = null;
        yield return StartCoroutine(userDataManager.GetGuildInfo(
            userDataManager.userinfo.guildId,
            delegate(GuildInfo response)
        {
            myGuildInfo = response;
        }));
        MyGuildInfo = myGuildInfo;

        loading.SendMessage("SetDestroy");

        if (myGuildInfo == null)
        {
            CloseParent();
            yield break;
        }

        // ------------------- 여기까지 네트워크 처리

        warInfo = newWarInfo;

        // The no-opponent messages appear only on the first load, since the auto refresh passes
        // fromInit false. The else branch, for a user whose nfguid string is not in join_members,
        // can show its message on any load where the first branch is not taken.
        if (fromInit && !HasOpponent)
        {
            // A non-battle day shows nothing. On a battle day, opponent_guild_id 0 shows the
            // not-joined message, and any other id without opponent guild info shows the no-match
            // message.
            if (!UserDataManager.Instance().IsGuildWarBattleDay)
            {
                // 전투일이 지금은 없다
            }
            else if (warInfo.myGuildWarInfo.opponent_guild_id == 0L)
            {
                // 소속 서버에서 길드전 오픈 여부 코드를 받아오는데 실패해서 
                // 길드전 상대 길드를 못 받아옴, 임시로 길드전 미참여 팝업을 띄워줌
                MessageBox.ShowOk("Text_GuildWar_NotJoinInGuildWar", delegate(bool b) { });
            }
            else
            {
                //Guild search failed
                MessageBox.ShowOk("Text_GuildWar_NoMatchingGuild", delegate(bool b) { });
            }
        }
        else if (warInfo.myGuildWarInfo.join_members.Contains(UserDataManager.Instance().userinfo.nfguid.ToString()) == false)
        {
            MessageBox.ShowOk("Text_GuildWar_GuildNewbieCannotEnterGuildWarMenu", delegate(bool b) { });
        }

        // When no label is assigned, the world map's top info label is used; if neither exists,
        // the count below is skipped.
        if (GuildWarBattleCostLabel == null)
        {
            WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
            if (worldMapScript != null)
            {
                GuildWarBattleCostLabel = worldMapScript.GetMyInfo().guildWarCostLabel;
            }
        }

        // A closing war state also hides an open party screen before the lobby closes.
        if (UserDataManager.Instance().GuildWarOpenState == GuildWarOpenState.Closing)
        {
            MessageBox.ShowOk("Text_GuildWar_CannotEnterGuildWarLobbyInClosingTime", delegate(bool b) { });
            if (PartyScript.gameObject.activeSelf)
            {
                PartyScript.gameObject.SetActive(false);
            }
            CloseParent();
            yield break;
        }

        MyGuildScoreInfo.gameObject.SetActive(true);
        OpponentGuildScoreInfo.gameObject.SetActive(true);
        BannedHero.gameObject.SetActive(true);

        OffenceInfoListContainer.Initialize(warInfo.members);
        MyGuildScoreInfo.Initialize(warInfo.myGuildInfo, warInfo.myGuildWarInfo);
        OpponentGuildScoreInfo.Initialize(warInfo.opponentGuildInfo, warInfo.opponentGuildWarInfo);
        OpponentGuildInfoButton.SetActive(HasOpponent);

        if (bannedVNums == null)
        {
            bannedVNums = new List<int>();
        }
        BannedHero.Initialize(bannedVNums);

        // Only the guild owner, matched by nfguid, sees the join-in button.
        JoinInGuildWarButton.SetActive(MyGuildInfo.owner == userDataManager.userinfo.nfguid);

        if (GuildWarBattleCostLabel != null)
        {
            MemberOffenceInfo myOffenceInfo = warInfo.members.Find(member => member.playerInfo.nfguid == userDataManager.userinfo.nfguid);
            if (myOffenceInfo != null)
            {
                // The remaining count is 2 minus today's attacks, out of 2; e.g. attack_cnt_today
                // 1 passes 1 and 2 to the format. A user missing from the members list gets 0 and
                // 2.
                GuildWarBattleCostLabel.text = Localization.Format("Text_GuildWar_RemainBattleCountInfoFormat", 2 - myOffenceInfo.memberWarInfo.attack_cnt_today, 2);
            }
            else
            {
                GuildWarBattleCostLabel.text = Localization.Format("Text_GuildWar_RemainBattleCountInfoFormat", 0, 2);
            }
        }

        SetOpenState();

        // The timer is started only after a full load, so a load that exits early leaves no auto
        // refresh running.
        StartCoroutine(AutoRefreshTimer());
        onInitializing = false;
    }

    /// <summary>
    /// On a battle day the target time follows the state. Inspection time sets it to now, so the
    /// next timer tick reloads, while the defence and offence states show a countdown and target
    /// its end. Other states leave the label and target unchanged. Outside battle days the target
    /// is the next battle day and entering is off.
    /// </summary>
    void SetOpenState()
    {
        UserDataManager userDataMng = UserDataManager.Instance();

        if (userDataMng.IsGuildWarBattleDay)
        {
            switch (userDataMng.GuildWarOpenState)
            {
                case GuildWarOpenState.InspectionTime:
                    {
                        autoRefreshTime = userDataMng.Now;
                    }
                    break;
                case GuildWarOpenState.DefenceSettingTime:
                    {
                        TimeSpan remain = userDataMng.RemainingTimeForGuildArenaDefence;
                        EnterInfoLabel.text = string.Format(Localization.Get("Text_GuildWar_RemainingTimeToBeginWar"), GetRemainingTimeString(remain));
                        autoRefreshTime = userDataMng.Now + remain;
                    }
                    break;
                case GuildWarOpenState.OffenceTime:
                    {
                        TimeSpan remain = userDataMng.RemainingTimeForGuildArenaOffence;
                        EnterInfoLabel.text = string.Format(Localization.Get("Text_GuildWar_RemainingTimeToEndWar"), GetRemainingTimeString(remain));
                        autoRefreshTime = userDataMng.Now + remain;
                    }
                    break;
            }

            // Entering needs offence time, an opponent and membership in join_members; exactly one
            // of the two buttons is shown.
            bool enableEnterButton = userDataMng.IsGuildWarOffenceTime && HasOpponent && !IsNewbie;

            EnterButtonOn.SetActive(enableEnterButton);
            EnterButtonOff.SetActive(!enableEnterButton);
        }
        else
        {
            autoRefreshTime = userDataMng.NextBattleDay;
            EnterButtonOn.SetActive(false);
            EnterButtonOff.SetActive(true);
            EnterInfoLabel.text = Localization.Get("Text_GuildWar_NoBattleDay");
        }
    }

    /// <summary>
    /// HasOpponent and IsNewbie read warInfo, so they are valid only after Initializing has stored
    /// it.
    /// </summary>
    bool HasOpponent
    {
        get
        {
            return warInfo.opponentGuildInfo != null; 
        }
    }

    bool IsNewbie
    {
        get
        {
            return warInfo.myGuildWarInfo.join_members.Contains(UserDataManager.Instance().userinfo.nfguid.ToString()) == false; 
        }
    }

    /// <summary>
    /// Shows the largest nonzero unit among hours and minutes together with the next smaller one,
    /// or seconds alone; e.g. 1:05:30 gives 1 hour 5 minutes and 0:00:45 gives 45 seconds.
    /// TimeSpan.Hours holds 0–23, so a whole-day part is not shown.
    /// </summary>
    string GetRemainingTimeString(TimeSpan remainingTime)
    {
        if (remainingTime.Hours > 0)
        {
            return string.Format("{0}{1} {2}{3}", remainingTime.Hours, Localization.Get("hours"), remainingTime.Minutes, Localization.Get("minutes"));
        }
        if (remainingTime.Minutes > 0)
        {
            return string.Format("{0}{1} {2}{3}", remainingTime.Minutes, Localization.Get("minutes"), remainingTime.Seconds, Localization.Get("seconds"));
        }
        return string.Format("{0}{1}", remainingTime.Seconds, Localization.Get("seconds"));
    }

    IEnumerator AutoRefreshTimer()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);

            if (this.gameObject == null || warInfo == null)
            {
                if (this.gameObject == null)
                {
                    Debug.LogError("gameObject is null");
                }
                else
                {
                    Debug.LogError("warInfo is null");
                }
                yield break;
            }

            // Before the target time, each tick re-runs SetOpenState to update the countdown. Once
            // the target is reached the loop ends, and Refresh(false) reloads everything and stops
            // this coroutine through StopAllCoroutines. In inspection time the target is reset to
            // now on each tick, so the next tick already reloads.
            if (UserDataManager.Instance().Now < autoRefreshTime)
            {
                SetOpenState();
            }
            else
            {
                break;
            }
        }

        Refresh(false);
    }

    public void ShowRewardListPopUp()
    {
        GuildWarRewardPopUp.gameObject.SetActive(true);
        GuildWarRewardPopUp.Initialize();
    }

    public void ShowJoinInGuildWarSettingPopUp()
    {
        SelectJoinInPopUp.Initialize();
    }

    public void ShowDefenceDeckSettingPopUp()
    {
        StartCoroutine(GetGuildArenaDefenceParty());
    }

    /// <summary>
    /// The banned list and the defence party are both loaded before the overlay is removed, then
    /// the party screen opens in defence-deck mode with that list.
    /// </summary>
    IEnumerator GetGuildArenaDefenceParty()
    {
        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        List<int> bannedVNums = null;
        yield return StartCoroutine(UserDataManager.Instance().GetGuildWarBannedHeroesInfo(
            delegate(List<int> response)
            {
                bannedVNums = response;
            }));
        yield return StartCoroutine(UserDataManager.Instance().GetGuildWarDefenceParty(1, null));
        loading.SendMessage("SetDestroy");

        UILoadManager.Instance().Open(PartyScript.gameObject);
        PartyScript.Initialize(WORLD_TYPE.GUILDARENA_DEFENCE_DECK, 1, 1, DUNGEON_DIFFICULTY.EASY, null, null, null, bannedVNums);
    }

    public void Refresh(bool fromInit)
    {
        if (onInitializing)
        {
            return;
        }
        // StopAllCoroutines cancels the running AutoRefreshTimer, and any defence-party load
        // started from this component, before the new load begins.
        StopAllCoroutines();
        StartCoroutine(Initializing(fromInit));
    }

    public void EnterBattle()
    {
        // The enter buttons show the state as of the last SetOpenState, so this reads the current
        // state again; attacks are allowed only in OffenceTime.
        if (UserDataManager.Instance().GuildWarOpenState != GuildWarOpenState.OffenceTime)
        {
            MessageBox.ShowOk("Text_GuildWar_NotAvailableTimeToAttack", delegate(bool b) { });
            return;
        }
        UILoadManager.Instance().Open(GuildWar.gameObject);
        GuildWar.Initialize(true);
    }

    public void ShowMyGuildInfoPopUp()
    {
        GuildScript guildScript = UtilFunctions.GetUIRoot().GetComponentInChildren<GuildScript>();
        if (guildScript != null)
        {
            guildScript.OnGuildInfoFromID(warInfo.myGuildInfo.id);
        }
    }

    public void ShowOpponentGuildInfoPopUp()
    {
        if (HasOpponent == false)
        {
            return;
        }

        GuildScript guildScript = UtilFunctions.GetUIRoot().GetComponentInChildren<GuildScript>();
        if (guildScript != null)
        {
            // The opponent's id is read from the user's own guild war info, guarded by
            // HasOpponent.
            guildScript.OnGuildInfoFromID(warInfo.myGuildWarInfo.opponent_guild_id);
        }
    }
}
