/*
 * Drives the world boss lobby panel. InitializePorcess closes the panel during maintenance.
 * Otherwise it fetches WorldBossInfo from the server, then fills in the reward button state, boss
 * picture, remaining time, score, rank and remaining entries. Last, it shows any entry error left
 * in the static fields. The reward, ranking and entry handlers use the WorldBossInfo stored here.
 * OnEnter blocks repeat taps with IsEnterInit and checks maintenance and the two-entry limit. It
 * then opens the battle info for the dungeon row whose act matches the boss id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class WorldBossScript : MonoBehaviour
{
    //보상 버튼
    public GameObject RewardbtnOn;
    /// <summary>
    /// The two reward buttons are swapped as a pair: On while the reward is unclaimed, Off once it
    /// is claimed.
    /// </summary>
    public GameObject RewardbtnOff;

    //보스 이미지
    public UITexture bossTexture;
    //진행시간
    public UILabel remainTime;
    //점수
    public UILabel currentScore;
    //순위
    public UILabel currentRanking;
    //이용 기회
    public UILabel EnterCount;

    /// <summary>
    /// The "On" entry button is shown while fewer than two entries are used; "Off" is shown at two.
    /// </summary>
    public GameObject EnterBtnOn;
    public GameObject EnterBtnOff;

    //랭킹 확인 리스트 열기
    public WorldBossRankListScript RankListScript;
    

    /// <summary>
    /// Null until the server request succeeds. OnReward, OnEnter and OnRankingCheck read it.
    /// </summary>
    protected WorldBossInfo WorldBossInfo;

    /// <summary>
    /// Static, so it persists across panel instances. The end of InitializePorcess reads and clears
    /// it, showing a retry message built from bWorldBossEnterError_msg.
    /// </summary>
    public static bool bWorldBossEnterError;

    /// <summary>
    /// Stays false while an entry attempt runs, so repeat taps are ignored. Every exit path of
    /// StartEnterWorldBoss sets it back to true.
    /// </summary>
    bool IsEnterInit = true;

    /// <summary>
    /// Holds either a localization key or raw text. A key is translated; anything else is shown
    /// wrapped in parentheses.
    /// </summary>
    public static string bWorldBossEnterError_msg = string.Empty;

    public void Initialize()
    {
        StartCoroutine(InitializePorcess());
    }

    protected IEnumerator InitializePorcess()
    {
        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        // Maintenance is checked before any server request. The loading indicator is removed first
        // so the message box is not covered.
        if(IsInspectionDungeon())
        {
            loading.SendMessage("SetDestroy");

            yield return MessageBox.ShowOk("Text_WorldBoss_Inspection", (bool ret) => { });
            OnClose();
            yield break;
        }

        bool IsSucced = false;

        WorldBossInfo = null;

        // The callback hands back the success flag and the info, which are used after the request
        // finishes.
        yield return StartCoroutine(UserDataManager.Instance().GetWorldBossInfo((bool isSucce, WorldBossInfo info) =>
        {
            IsSucced = isSucce;
            WorldBossInfo = info;
        }));

        if (!IsSucced)
        {
            loading.SendMessage("SetDestroy");

            OnClose();
            yield break;
        }

        //보상버튼
        if (WorldBossInfo.bReward == false)
        {
            RewardbtnOn.SetActive(true);
            RewardbtnOff.SetActive(false);
        }
        else
        {
            RewardbtnOn.SetActive(false);
            RewardbtnOff.SetActive(true);
        }

        // The boss picture path is built from the boss id.
        Texture texture = AssetBundleManager.Instance().LoadCommonResource<Texture>(string.Format("Assets/data/WorldBossTextures/WorldBoss_{0}.png",WorldBossInfo.boss_id), true);

        bossTexture.mainTexture = texture;

        TimeSpan remain = UserDataManager.Instance().WORLD_BOOS_REMAIN;

        // Only days, hours and minutes of the remaining time are shown.
        remainTime.text = Localization.Format("Text_WorldBoss_RemainTime", remain.Days, remain.Hours, remain.Minutes);

        string score = "-";
        string rank = "-";

        // A zero score or rank is shown as "-".
        if (WorldBossInfo.MyScore != 0)
        {
            score = UtilFunctions.GetMoneyUnit(WorldBossInfo.MyScore);
        }
        if (WorldBossInfo.MyRank != 0)
        {
            rank = UtilFunctions.GetMoneyUnit(WorldBossInfo.MyRank);
        }

        currentScore.text = score;
        currentRanking.text = rank;

        // Two entries are allowed. For example, an EnterCount of 1 shows 1 remaining out of 2.
        EnterCount.text = Localization.Format("Text_WorldBoss_EnterCount", 2 - WorldBossInfo.EnterCount, 2);

        if (WorldBossInfo.EnterCount == 2)
        {
            EnterBtnOn.SetActive(false);
            EnterBtnOff.SetActive(true);
        }
        else
        {
            EnterBtnOn.SetActive(true);
            EnterBtnOff.SetActive(false);
        }

        loading.SendMessage("SetDestroy");

        //입장 오류 안내
        if (bWorldBossEnterError)
        {
            if (string.IsNullOrEmpty(bWorldBossEnterError_msg))
            {
                bWorldBossEnterError_msg = string.Empty;
            }
            // A known key shows its translation, while unknown text X is shown as "(X)". The
            // result fills the Text_WorldBoss_Retry format.
            string local_msg = Localization.Exists(bWorldBossEnterError_msg) ? Localization.Get(bWorldBossEnterError_msg) : "(" + bWorldBossEnterError_msg + ")";
            string msg = string.Format(Localization.Get("Text_WorldBoss_Retry"), local_msg);
            // The flags are cleared only after the OK box is closed, so each error is shown once.
            yield return MessageBox.ShowOk(msg, (bool ret) => { }, null, 1000000, true);
            bWorldBossEnterError = false;
            bWorldBossEnterError_msg = string.Empty;
        }

        yield return null;
    }

    /// <summary>
    /// 도움말 버튼
    /// </summary>
    public void OnHelp()
    {
        HelpScript.HelpInfo info = new HelpScript.HelpInfo();
        info.HelpType = HelpScript.HELP_TYPE.WORLDBOSS;
        // Opens the world boss help on its first toggle tab.
        info.ToggleActiveNumber = 1;
        GameObject newHelp = UtilFunctions.CreateHelp(info);

        if (newHelp != null)
        {
            HelpScript script = newHelp.GetComponent<HelpScript>();
            if (script != null)
            {
                UILoadManager.Instance().Open(script.gameObject, false);
                script.Initialize(info.ToggleActiveNumber);
            }
        }
    }

    /// <summary>
    /// 보상획득
    /// </summary>
    public void OnReward()
    {
        // Does nothing once the reward has already been claimed.
        if(WorldBossInfo.bReward == true)
        {
            return;
        }

        StartCoroutine(GetRewardProcess());
    }
   
    protected IEnumerator GetRewardProcess()
    {
        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        bool Succed = false;

        long score = 0;
        double percent = 0;
        long rank = 0;

        // The callback returns rank, percent and score, in that order.
        yield return StartCoroutine(UserDataManager.Instance().GetWorldBossReward(WorldBossInfo.boss_id,(bool succe, long value1, double value2, long value3) =>
            {
                Succed = succe;
                rank = value1;
                percent = value2;
                score = value3;
            }));   

        if(!Succed)
        {
            // On failure, the buttons are left as they were and the loading indicator is removed
            // after the message.
            yield return MessageBox.ShowOk("Get Reawrd Fail", (bool ret) => { });
            loading.SendMessage("SetDestroy");
            yield break;
        }

        loading.SendMessage("SetDestroy");

        // The percent keeps one decimal, so 12.34 becomes "12.3%".
        string PerStr = string.Format("{0:F1}%", percent);
        string ScoreStr = UtilFunctions.GetMoneyUnit(score);

        yield return MessageBox.ShowOk(Localization.Format("Text_WorldBoss_RewardPopup", ScoreStr, rank, PerStr), (bool ret) => { });

        // Switches the buttons to the claimed state after the popup is closed.
        RewardbtnOn.SetActive(false);
        RewardbtnOff.SetActive(true);

       yield return null;
    }

    public void OnRankingCheck()
    {
        if (RankListScript)
        {
            RankListScript.gameObject.SetActive(true);
            // The list is activated before Initialize so it is visible when it fills.
            RankListScript.Initialize(WorldBossInfo);
        }
    }

    /// <summary>
    /// 입장 버튼 처리
    /// </summary>
    public void OnEnter()
    {
        // Ignores taps while an earlier entry attempt is still running.
        if (IsEnterInit == false)
            return;

        IsEnterInit = false;
        StartCoroutine(StartEnterWorldBoss());
    }

    protected IEnumerator StartEnterWorldBoss()
    {
        if (IsInspectionDungeon())
        {
            yield return MessageBox.ShowOk("Text_WorldBoss_Inspection", (bool ret) => { });
            OnClose();
            yield break;
        }

        // The entry limit is checked here even though the Off button already blocks entry at two.
        if (WorldBossInfo.EnterCount == 2)
        {
            yield return MessageBox.ShowOk(Localization.Get("Text_WorldBoss_EnterFail"), (bool ret) => { });
            IsEnterInit = true;
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        // 월드맵 찾기
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript == null)
        {
            loading.SendMessage("SetDestroy");
            IsEnterInit = true;
            yield break;
        }
        BOSS.BOSS_ID bossId = this.WorldBossInfo.boss_id;

        WorldDungeonRewardData[] WorldBossInfos = GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.WORLDBOSS);

        bool IsGetInfo = false;

        //해당 보스id 찾아서 입장
        foreach (WorldDungeonRewardData info in WorldBossInfos)
        {
            // The first dungeon row whose act equals the boss id decides the world, stage and
            // difficulty to open.
            if (info.act == bossId)
            {
                IsGetInfo = true;
                worldMapScript.OpenBattleInfo(info.world, info.act, info.stage, info.difficulty);
                break;
            }
        }

        if (IsGetInfo == false)
        {
            Debug.LogWarning("Not Find WorldBoss Info");
            loading.SendMessage("SetDestroy");
            IsEnterInit = true;
            yield break;
        }

        IsEnterInit = true;
        loading.SendMessage("SetDestroy");
    }

    public void OnClose()
    {
        // Closes an open ranking list before the panel itself is closed.
        if (RankListScript.gameObject.activeSelf)
        {
            RankListScript.gameObject.SetActive(false);
        }
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript)
        {
            worldMapScript.CloseWorldBoss();
        }
    }

    //현재 보스전 점검중인지 확인
    //지금 시각이 점검 요일의 0시대(0:00 ~ 0:59)면 true
    public bool IsInspectionDungeon()
    {
        // DayOfWeek counts Sunday as 0. With inspection days {1}, Monday 00:30 returns true and
        // Monday 01:00 returns false. A null day list is treated as maintenance.
        DateTime now = UserDataManager.Instance().Now;
        List<int> weeknum = UserDataManager.Instance().worldBossInspectionDay;

        if (weeknum == null)
        {
            return true;
        }

        if (weeknum.Contains((int)now.DayOfWeek) && now.Hour == 0)
        {
            return true;
        }

        return false;
    }
}
