/*
 * Fills one mission row of the chapter reward panel from a quest, and lets the player jump from a
 * kill mission to the stage where its monster appears. Initialize stores the quest with its world,
 * act and difficulty, then sets the progress text, colors and icons. The first time a finished
 * quest is shown, it animates the clear stamp and records the quest id in the user data's
 * first-view list. OnOpenStage later reads the stored fields: OpenStage scans stages 1 to 8 for
 * the target monster and checks that the stage is open. It then opens the battle panel through
 * either the result screen or the world map and closes the parent ChapterRewardScript.
 */
using UnityEngine;
using System.Collections;
using CSDataLibrary;

public class ChapterMissionSlot : MonoBehaviour
{
    public UILabel missionProgressLabel;
    public UILabel missionContentsLabel;
    public Color missionCompleteColor = new Color(255f, 209f, 69f);
    public Color missionUnderwayColor = new Color(255f, 255f, 255f);
    public GameObject missionClearObject;
    /// <summary>
    /// Set in Initialize only when the quest is finished and a clear object exists; at the end of
    /// Initialize it decides whether the clear stamp is animated or shown at once.
    /// </summary>
    protected bool bMissionClear = false;
    public GameObject clearIcon;
    public GameObject goldIcon;
    public GameObject allHeroIcon;
    public GameObject heroWantedObject;
    public HeroSlot missionPortraitSlot;
    public QuestInformation currentInfo;
    public UIToggle shortCutToggle;
    /// <summary>
    /// Seconds of delay per slot index before the clear stamp animates; slot 3 waits 3 × 0.35 =
    /// 1.05 s, so stamps on several rows appear one after another.
    /// </summary>
    public float ClearObjectSpeed = 0.35f;
    /// <summary>
    /// Stage found by OpenStage for the kill target; 9 marks that no stage from 1 to 8 contains it.
    /// </summary>
    protected int HistoryStage = 0;
    /// <summary>
    /// World, act and difficulty are copied in Initialize and used later by OpenStage for the stage
    /// lookups and for opening the battle panel.
    /// </summary>
    public WORLD_TYPE world;
    public int act;
    public DUNGEON_DIFFICULTY difficult;
    
    
    public void Initialize(QuestInformation questInfo, WORLD_TYPE world, int act, DUNGEON_DIFFICULTY difficult, int SlotIndex = 0)
    {
        currentInfo = questInfo;
        this.world = world;
        this.act = act;
        this.difficult = difficult;

        if (missionProgressLabel != null)
        {
            // Progress reads like "3 / 10", built from the quest's count and its proto's required
            // count.
            missionProgressLabel.text = string.Format("{0} / {1}", questInfo.count, questInfo.proto.require_cnt);
            if (missionClearObject != null)
                missionClearObject.SetActive(false);

            // Active quests get the shortcut toggle on and the underway color; completed or
            // finished ones get it off and the complete color.
            if (questInfo.status == QUEST_STATUS.ACTIVE)
            {
                if (shortCutToggle != null)
                    shortCutToggle.value = true;
                missionProgressLabel.color = missionUnderwayColor;
            }                
            else if (questInfo.status == QUEST_STATUS.COMPLETED || questInfo.status == QUEST_STATUS.FINISH)
            {
                if (shortCutToggle != null)
                    shortCutToggle.value = false;
                missionProgressLabel.color = missionCompleteColor;
                // The clear flag needs the clear object, because both the animation and the
                // instant display switch that object on.
                if (missionClearObject != null)
                    bMissionClear = true;
            }
        }

        if (missionContentsLabel != null)
            missionContentsLabel.text = Localization.Get("Text_Quest_T" + questInfo.proto_id + "_Name");

        // Without a portrait slot, all three icons are hidden first so that only the one picked
        // below ends up visible.
        if (missionPortraitSlot == null)
        {
            clearIcon.SetActive(false);
            goldIcon.SetActive(false);
            allHeroIcon.SetActive(false);
        }
        if (missionPortraitSlot == null && questInfo.proto.type == QUEST_TYPE.COLLECT)
        {
            if (questInfo.proto.require_type == REWARD_TYPE.GOLD)
            {
                goldIcon.SetActive(true);
            }
            else if (questInfo.proto.require_type == REWARD_TYPE.HERO)
            {
                // A required hero id of 0 means any hero counts, so the generic all-hero icon is
                // shown instead of a portrait.
                if(questInfo.proto.require_type_id == 0)
                {
                    allHeroIcon.SetActive(true);
                }
                else
                {
                    // A specific hero is shown through the HeroSlot found under this row,
                    // initialized with that hero's id.
                    HeroSlot heroSlot = GetComponentInChildren<HeroSlot>();
                    heroSlot.Initialize(questInfo.proto.require_type_id, 1, 1, false, false, false, false);
                }
            }
        }
        else if(missionPortraitSlot == null && questInfo.proto.type == QUEST_TYPE.CLEAR)
        {
            clearIcon.SetActive(true);
        }
        // Kill missions are shown on rows that have a portrait slot; id 0 clears the portrait
        // texture and shows the all-hero icon, and any other id fills the portrait with that
        // target.
        if (missionPortraitSlot != null && questInfo.proto.type == QUEST_TYPE.KILL)
        {          
            if (questInfo.proto.require_type_id == 0)
            {
                allHeroIcon.SetActive(true);
                missionPortraitSlot.portrait.mainTexture = null;
            }
            else
            {
                allHeroIcon.SetActive(false);
                missionPortraitSlot.Initialize(questInfo.proto.require_type_id, 1, 1, false, false, false, false);
            }
            if(heroWantedObject != null)
                heroWantedObject.SetActive(true);
        }

        if(bMissionClear)
        {
            // The first-view list holds quest ids whose clear stamp was already animated. A new id
            // plays the delayed animation and is added to the list; a known id just shows the
            // stamp.
            var cllist = UserDataManager.Instance().GetQuestFirstView();
            if (!cllist.Contains(questInfo.id))
            {
                StartCoroutine(TweenShow(SlotIndex));
                //여기 Quest_first저장
                questInfo.FirstClearView = true;
                UserDataManager.Instance().AddQusetFirstView(questInfo.id);
            }
            else
                missionClearObject.SetActive(true);
        }
    }
    IEnumerator TweenShow(int Count)
    {
        // Delay grows with the row index passed from ChapterRewardScript, which starts at 1, so
        // even the first row waits one step.
        float Term = Count * ClearObjectSpeed;
        yield return new WaitForSeconds(Term);
        missionClearObject.SetActive(true);
        // The scale tween is optional; without it the stamp simply appears after the delay.
        TweenScale ClearTween = missionClearObject.GetComponent<TweenScale>();
        if (ClearTween != null)
        {
            ClearTween.PlayForward();            
        }
    }

    public void OnOpenStage()
    {
        if (currentInfo == null)
            return;

        StartCoroutine(OpenStage());
    }

    IEnumerator OpenStage()
    {
        //kill mob
        if (currentInfo.proto.type == QUEST_TYPE.KILL)
        {            
            int Mobid = currentInfo.proto.require_type_id;
            bool AllBreak = false;
            // Searches stages 1 to 8 in order, going through each wave's monsters, and stops at
            // the first stage that holds the target id. For example, a hit in stage 3 leaves
            // HistoryStage at 3 and breaks both loops.
            for (int stage = 1; stage <= 8; stage++)
            {
                SWaveInfo[] waveInfos = GameDataTable.Instance().GetStageData(world, act, stage, difficult);                
                
                foreach (SWaveInfo v in waveInfos)
                {
                    var mobs = GameDataTable.Instance().GetMonsterInfos(v.waveNo);
                    foreach (var mob in mobs)
                    {
                        //몹 아이디가 일치하는지 검색하는 과정                            
                        if (Mobid == mob.No)
                        {
                            HistoryStage = stage;
                            AllBreak = true;
                            break;
                        }
                    }
                    if (AllBreak)
                        break;
                }
                if (AllBreak)
                    break;
                else
                    HistoryStage = 9;
            }
            if (HistoryStage == 9)
            {
                Debug.LogWarning("Not Find MobID : " + Mobid);
                yield break;
            }

            // Looks up the user's stage state under the slot's world; null means the stage is
            // not yet open and a message is shown instead.
            StageInfo StageInfo = UserDataManager.Instance().GetStageInfo(world, act, HistoryStage, difficult);
            if (StageInfo == null)
            {
                yield return MessageBox.ShowOk(Localization.Format("Text_StageNotActive", act, HistoryStage), 
                    (b) => { }, "Text_OK");
                yield break;
            }
            
            // When count divided by the required count equals one, the player is asked to confirm
            // before going to the stage; a result of true ends the coroutine here.
            if (currentInfo.count / currentInfo.proto.require_cnt == 1f)
            {
                bool bCancel = false;
                yield return MessageBox.ShowYesNo(Localization.Get("Text_MissionCompletedGo"), 
                    (result) => { bCancel = result; }, "Text_OK", "Text_Cancel");
                if (bCancel)
                    yield break;
            }
            
            // The route depends on whether the reward panel was opened from the result screen.
            // Either way the reward panel is closed and the battle panel opens for the found
            // stage.
            ChapterRewardScript script = transform.GetComponentInParent<ChapterRewardScript>();
            if (script.isResultOnLoaded)
            {
                GameObject root = UtilFunctions.GetUIRoot();

                ResultScript resultScript = root.transform.GetComponentInChildren<ResultScript>();
                StartCoroutine(resultScript.OpenBattleEnterPanel(world, act, HistoryStage, difficult, true, ResultScript.BUTTONTYPE.NONE));
                script.OnClose();
            }
            else
            {
                WorldMapScript worldmapScript = UtilFunctions.GetWorldMapScript();
                if (worldmapScript != null)
                {
                    // The grid is looked up before the reward panel closes; after the battle info
                    // opens, it is moved to this act.
                    WorldMapGrid worldMapGridScript = worldmapScript.GetWorldMap().GetComponentInChildren<WorldMapGrid>();

                    if (worldmapScript)
                    {
                        script.OnClose();
                        worldmapScript.OpenBattleInfo(world, act, HistoryStage, difficult, null, null);
                        worldMapGridScript.SetCurrentAct(act);
                    }
                }
            }
        }
    }
}
