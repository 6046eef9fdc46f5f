/*
 * Runs the chapter reward panel for one act and difficulty: it finds that chapter's mission data,
 * builds one mission row per quest, fills three reward slots and lets the player claim the reward.
 * Claiming first checks that no reward would push a user value past its cap. It then requests the
 * reward, shows a popup, refreshes user and chapter data, and clears the first-view records of the
 * chapter's quests before closing. OnClose has two routes: opened from the result screen, it
 * closes the panel at once. Otherwise it plays the open tween backwards and finishes in
 * InvokeClose after the tween's duration. Mission rows call back into this panel through
 * isResultOnLoaded and OnClose.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CSDataLibrary;

public class ChapterRewardScript : MonoBehaviour
{
    /// <summary>
    /// Filled in reverse order of the chapter data: slot 2 holds reward 0 and slot 0 holds reward
    /// 2.
    /// </summary>
    public RewardSlot[] slot = new RewardSlot[3];

    /// <summary>
    /// Row templates cloned once per quest; KILL quests use the hero template, and every other type
    /// uses the plain one.
    /// </summary>
    public ChapterMissionSlot missionSlotBase;
    public ChapterMissionSlot missionSlotHeroBase;
    public UIGrid missionGrid;

    public UILabel stageNameLabel;
    public UILabel chapterRewardCountLabel;

    public UITweener opencloseTween;

    public UILabel rewardCountLabel;

    public UIButton chapterRewardBtn;

    public QuestRewardPopup questRewardPopup;

    public ChapterMissionDetailInfo missionDetailInfoScript;

    /// <summary>
    /// Chapter picked in Initialize; the claim, the cap checks and the popup all read its proto and
    /// id.
    /// </summary>
    protected ChapterMissionInformation currentInfo;

    /// <summary>
    /// Set when the panel is opened from the result screen. It makes OnClose destroy the panel
    /// immediately, and makes mission rows open stages through the result screen.
    /// </summary>
    public bool isResultOnLoaded = false;
    protected WORLD_TYPE world;
    protected int act;
    // 난이도 정보 추가
    protected DUNGEON_DIFFICULTY difficult;


    public void Initialize(WORLD_TYPE world , int Act, DUNGEON_DIFFICULTY difficult)
    {
        this.world = world;
        this.act = Act;
        this.difficult = difficult;
        // The claim button starts disabled and is enabled further down only when the chapter's
        // status is COMPLETED.
        chapterRewardBtn.isEnabled = false;

        var actStage = Localization.Get("Text_StageName_Act_" + Act);

        var difficultLocalize = Localization.Get("Text_Difficulty_" + difficult);
        stageNameLabel.text = actStage + " - " + difficultLocalize;        

        if (UserDataManager.Instance().chapterRewardInfos != null)
        {
            List<ChapterMissionInformation> chapterList = UserDataManager.Instance().chapterRewardInfos;
            foreach (var v in chapterList)
            {
                // The first chapter entry with a matching act and difficulty is used; the world is
                // not part of the match.
                if (v.proto.Act == Act && v.proto.difficulty == difficult)
                {
                    currentInfo = v;
                    break;
                }
            }
            // Templates are switched on for the cloning and switched off again afterwards, so only
            // the clones stay visible in the grid.
            missionSlotBase.gameObject.SetActive(true);
            missionSlotHeroBase.gameObject.SetActive(true);
            ChapterMissionSlot[] slots = missionGrid.GetComponentsInChildren<ChapterMissionSlot>();
            foreach (var v in slots)
            {
                if (v == missionSlotBase || v == missionSlotHeroBase)
                {
                    continue;
                }
                else
                {
                    // Destroy takes effect at the end of the frame, so the old row is also
                    // deactivated to hide it at once.
                    v.gameObject.SetActive(false);
                    Destroy(v.gameObject);
                }
            }
            // Takes up to four quests, and null entries make no row. SlotCount counts only the
            // rows created, so the first row gets index 1 for its clear-stamp delay.
            QuestInformation[] quests = new QuestInformation[] { currentInfo.QUEST_1, currentInfo.QUEST_2, currentInfo.QUEST_3, currentInfo.QUEST_4 };
            int SlotCount = 0;
            foreach (var v in quests)
            {
                if (v != null)
                {
                    ChapterMissionSlot SlotBase = missionSlotBase;
                    if (v.proto.type == QUEST_TYPE.KILL)
                        SlotBase = missionSlotHeroBase;                        
                    GameObject missionslot = UtilFunctions.MakeClone(SlotBase.gameObject);
                    if (missionslot != null)
                    {
                        ChapterMissionSlot missionslotempty = missionslot.GetComponent<ChapterMissionSlot>();
                        ++SlotCount;
                        missionslotempty.Initialize(v, world, act, difficult, SlotCount);
                    }
                }
            }
            missionSlotBase.gameObject.SetActive(false);
            missionSlotHeroBase.gameObject.SetActive(false);
            missionGrid.Reposition();

            CChapterRewardData proto = currentInfo.proto;
            // Only value_0 and value_1 of each reward are passed on, both as strings.
            slot[2].Initialize(proto.reward_0_type, proto.reward_0_value_0.ToString(), proto.reward_0_value_1.ToString());
            slot[1].Initialize(proto.reward_1_type, proto.reward_1_value_0.ToString(), proto.reward_1_value_1.ToString());
            slot[0].Initialize(proto.reward_2_type, proto.reward_2_value_0.ToString(), proto.reward_2_value_1.ToString());
            rewardCountLabel.text = Localization.Get("Text_ChapterMission_Title");

            if (currentInfo.status == QUEST_STATUS.COMPLETED)
                chapterRewardBtn.isEnabled = true;

            // Stores a player pref keyed by the chapter's proto id, marking that this chapter's
            // reward panel has been opened.
            PlayerPrefsScript.SetInt("CHAPTER_REWARD_" + currentInfo.proto_id, 1);
        }

        // The open tween and the tutorial event run even when there is no chapter reward data to
        // show.
        opencloseTween.PlayForward();
        UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_CHAPTER_REWARD_ALL_CLEAR);
    }

    public void OnRecieveReward()
    {
        StartCoroutine(RecieveRewardProcess());
    }

    /// <summary>
    /// If any reward would pass a cap, the cap message is shown and nothing is requested from the
    /// server.
    /// </summary>
    protected IEnumerator RecieveRewardProcess()
    {
        if (CheckUserDataExceed())
        {
            yield break;
        }
        GameObject loading = UtilFunctions.GetLoadingProgress();
        RewardInformation recievedRewardInfo = null;
        // Waits for the reward request; a null result means no popup is created.
        yield return StartCoroutine(UserDataManager.Instance().GetChapterReward(currentInfo.id, r => recievedRewardInfo = r));

        GameObject questRewardPopupInst = null;

        if (recievedRewardInfo != null)
        {
            questRewardPopupInst = UtilFunctions.MakeClone(questRewardPopup.gameObject);
            QuestRewardPopup comp = questRewardPopupInst.GetComponent<QuestRewardPopup>();
            questRewardPopupInst.SetActive(true);
            comp.Initialize(currentInfo);
            // The popup is kept alive so that this coroutine can watch it below and destroy it
            // itself.
            comp.SelfDestroy = false;
        }
        // User values and the chapter list are reloaded before the current chapter is looked up
        // again, so the quests below come from the fresh data.
        yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
        yield return StartCoroutine(UserDataManager.Instance().GetChapterRewardInfo());

        ChapterMissionInformation currentInformation = UserDataManager.Instance().GetCpaterRewardQuestCurrent(world, act, difficult);
        // Quests missing from the refreshed chapter are skipped.
        foreach (var q in new QuestInformation[] { currentInformation.QUEST_1, currentInformation.QUEST_2, currentInformation.QUEST_3, currentInformation.QUEST_4 })
        {
            // Removing these ids makes ChapterMissionSlot.Initialize treat the quests' clear
            // stamps as not yet seen.
            if (q != null)
                UserDataManager.Instance().RemoveQusetFirstview(q.id);
        }

        //여기서 Quest_first를 지워주고, 리스프레쉬을 해줘서 완전히 확인된 상태로 만들어줌.
        loading.SendMessage("SetDestroy");

        UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_CHAPTER_REWARD_RECEIVE_OPEN);

        if (questRewardPopupInst != null)
        {
            // Waits frame by frame until the popup deactivates itself, then destroys it and closes
            // the panel.
            while (questRewardPopupInst.activeSelf)
            {
                yield return null;
            }
            questRewardPopupInst.gameObject.SetActive(false);
            Destroy(questRewardPopupInst);
        }
        OnClose();
    }

    /// <summary>
    /// Checks one capped value at a time in a fixed order and stops at the first that would be
    /// exceeded, showing its message. The caps are 199999999 gold, 1999 keys, 5000 friendship, 99
    /// arena keys, 999 golden tickets and 999999 soul coins.
    /// </summary>
    protected bool CheckUserDataExceed()
    {
        if (UserValueExceed(REWARD_TYPE.GOLD, UserDataManager.Instance().userinfo.gold, 199999999))  //gold
        {
            MessageBox.ShowOk(Localization.Get("Text_Exceed_UserGold"), (b) => { }, "Text_OK", 10000, false, string.Empty, string.Empty, false);
            return true;
        }
        else if (UserValueExceed(REWARD_TYPE.KEY, UserDataManager.Instance().userinfo.dungeonCost, 1999)) //key
        {
            MessageBox.ShowOk(Localization.Get("Text_Exceed_UserDGCost"), (b) => { }, "Text_OK", 10000, false, string.Empty, string.Empty, false);
            return true;
        }
        else if (UserValueExceed(REWARD_TYPE.FRIENDSHIP, UserDataManager.Instance().userinfo.friendshipScore, 5000))
        {
            MessageBox.ShowOk(Localization.Get("Text_Exceed_UserFriendship"), (b) => { }, "Text_OK", 10000, false, string.Empty, string.Empty, false);
            return true;
        }
        else if (UserValueExceed(REWARD_TYPE.ARENA_KEY, UserDataManager.Instance().userinfo.arenaCost, 99))   //arena key
        {
            MessageBox.ShowOk(Localization.Get("Text_Exceed_UserArenaCost"), (b) => { }, "Text_OK", 10000, false, string.Empty, string.Empty, false);
            return true;
        }
        else if (UserValueExceed(REWARD_TYPE.GOLDEN_TICKET, UserDataManager.Instance().userinfo.goldenticket, 999)) //golden ticket
        {
            MessageBox.ShowOk(Localization.Get("Text_Exceed_UserGoldenTicket"), (b) => { }, "Text_OK", 10000, false, string.Empty, string.Empty, false);
            return true;
        }
        else if (UserValueExceed(REWARD_TYPE.SOUL_COIN, UserDataManager.Instance().userinfo.soulcoin, 999999)) //soul coin
        {
            MessageBox.ShowOk(Localization.Get("Text_Exceed_UserSoulCoin"), (b) => { }, "Text_OK", 10000, false, string.Empty, string.Empty, false);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Looks through the rewards in the order 0, 1, 2 and adds only the first one whose type
    /// matches. For example, 199999900 gold plus a 200-gold reward gives 200000100, which is above
    /// 199999999, so the result is true; with no matching reward the result is false.
    /// </summary>
    protected bool UserValueExceed(REWARD_TYPE type, int UserValue, int MaxValue)
    {
        CChapterRewardData cData = currentInfo.proto;

        if (cData.reward_0_type == type)
        {
            UserValue += cData.reward_0_value_0;
            if (UserValue > MaxValue)
            {
                return true;
            }
        }
        else if (cData.reward_1_type == type)
        {
            UserValue += cData.reward_1_value_0;
            if (UserValue > MaxValue)
            {
                return true;
            }
        }
        else if (cData.reward_2_type == type)
        {
            UserValue += cData.reward_2_value_0;
            if (UserValue > MaxValue)
            {
                return true;
            }
        }
        return false;
    }


    public void OnClose()
    {
        // Opened from the result screen, the panel is unloaded and destroyed immediately, without
        // a closing tween.
        if (isResultOnLoaded)
        {
            UILoadManager.Instance().Close(this.gameObject);
            Destroy(this.gameObject);

            isResultOnLoaded = false;
        }
        else
        {
            // The claim button is disabled right away so the reward cannot be claimed again while
            // the panel closes.
            chapterRewardBtn.isEnabled = false;
            // A pending InvokeClose means closing is already under way, so a second call returns
            // without replaying the tween.
            if (IsInvoking("InvokeClose"))
            {
                return;
            } 
            opencloseTween.PlayReverse();
            
            // InvokeClose is scheduled for when the reverse tween has run its full duration.
            Invoke("InvokeClose", opencloseTween.duration);

            WorldMapScript worldmapScript = UtilFunctions.GetWorldMapScript();
            if (worldmapScript != null)
            {
                WorldInfoScript worldInfo = worldmapScript.GetWorldInfo();
                if (worldInfo != null)
                {
                    RewardSummaryScript Rewardscript = worldInfo.RewardSummary.GetComponent<RewardSummaryScript>();
                    if(Rewardscript != null)
                    {
                        // The world-map reward summary is recalculated so that it reflects any
                        // claimed reward.
                        Rewardscript.CalculatValue();
                    }
                }
            }
        }
    }

    void InvokeClose()
    {
        // The panel is closed and its prefab released only when the UI root carries a
        // WorldMapScript.
        WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
        if (worldmapScript != null)
        {
            UILoadManager.Instance().Close(this.gameObject);
            UtilFunctions.GetPrefabLoadManager().Release(WorldMapScript.chapterRewardAssetName);
            UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_CHAPTER_REWARD_RECEIVE_CLOSE);
        }
    }

    /// <summary>
    /// Opens the detail view for the quest held by the given mission row.
    /// </summary>
    public void OnMissionDetailInfo(ChapterMissionSlot slot)
    {
        missionDetailInfoScript.gameObject.SetActive(true);
        missionDetailInfoScript.Initialize(slot.currentInfo);
    }
}
