/*
 * Drives a tower screen made of floor slots. RefreshProcess hides all slots, loads the exam
 * world's info, fills slots in order from the dungeon table, and shows the days left until reset.
 * OnEnterDungeon maps a pressed button to its slot and uses IsCheck to decide whether to show a
 * level-lock tooltip, ask for confirmation on a cleared stage, or open the battle info through the
 * WorldMapScript on the UI root.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

/// <summary>
/// The true argument makes any reference to this class a compile error rather than a warning.
/// </summary>
[Obsolete("Deprecated", true)]
public class TowerOfExamScript : MonoBehaviour
{
    public TowerOfExamSlot[] slots;
    public GameObject linePoints;
    public UILabel RemainDaysLabel;
    public GameObject nextFloor;

    public void Initialize()
    {
        OnRefresh();
    }

    public void OnRefresh()
    {
        StartCoroutine(RefreshProcess());
    }

    private IEnumerator RefreshProcess()
    {
        foreach (var v in slots)
        {
            v.gameObject.SetActive(false);
        }

        linePoints.SetActive(false);

        // The world info is requested first, and the dungeon table for the exam world is read
        // after it completes.
        yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(WORLD_TYPE.EXAM));
        WorldDungeonRewardData[] dungeonInfos = GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.EXAM);
        int count = 0;

        DUNGEON_DIFFICULTY StageType = DUNGEON_DIFFICULTY.EASY;

        // Slots are filled in table order; table entries beyond slots.Length are ignored, and
        // slots with no entry stay hidden.
        foreach (var dungeonInfo in dungeonInfos)
        {
            if (slots.Length == count)
            {
                break;
            }
            StageType = dungeonInfo.difficulty;
            slots[count].gameObject.SetActive(true);
            slots[count].Initialize(dungeonInfo);
            slots[count].SetFloor(dungeonInfo.stage.ToString());

            ++count;
        }
        linePoints.SetActive(true);
        if (RemainDaysLabel)
        {
            // resetDate defaults to the current time, so the label shows 0 days if the callback
            // never runs.
            DateTime resetDate = UserDataManager.Instance().Now;
            yield return StartCoroutine(UserDataManager.Instance().GetTowerInfo(
                delegate(TowerInfo inTowerInfo)
                {
                    resetDate = inTowerInfo.resetDate;
                }));
            // TimeSpan.Days truncates the result, so 2 days and 23 hours left shows as 2.
            int remainDays = (resetDate - UserDataManager.Instance().Now).Days;
            RemainDaysLabel.text = string.Format(Localization.Get("Text_Tower_Tip"), remainDays);
        }


        UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_EXAM);
    }

    public void OnNextStep()
    {
    }

    public void OnEnterDungeon(GameObject button)
    {
        StartCoroutine(ProcessEnterDungeon(button));
    }

    private IEnumerator ProcessEnterDungeon(GameObject button)
    {
        TowerOfExamSlot info = null;
        // The pressed button is matched to its slot by GameObject; a button that matches no slot
        // ends the coroutine without any action.
        for (int i = 0; i < slots.Length; ++i)
        {
            if (slots[i].gameObject.Equals(button))
            {
                info = slots[i];
                break;
            }
        }

        if (null == info)
        {
            yield break;
        }

        bool bLockLevel, bClear;
        IsCheck(info.dungeonData.stage, info.dungeonData.world, info.dungeonData.act, info.dungeonData.stage
            , info.dungeonData.difficulty, info.dungeonData.limited_userlevel, out bLockLevel, out bClear);
        if (bLockLevel)
        {
            UtilFunctions.CreateTooltipBox(info.transform.position, string.Format(Localization.Get("Text_Tower_LevelLock"),
                info.dungeonData.limited_userlevel), false, false, 0, 1.0f, 5.0f);
            yield break;
        }

        // For a cleared stage a yes/no box is shown; the entry stops when the callback value is
        // true.
        if (bClear)
        {
            bool bCancel = false;
            yield return MessageBox.ShowYesNo("Text_TowerOfExam_Clear",
                delegate(bool r) { bCancel = r; }, "Text_OK", "Text_Cancel");
            if (bCancel)
            {
                yield break;
            }
        }
        WorldDungeonRewardData dungeonData = info.dungeonData;
        // If the UI root or its WorldMapScript is missing, nothing opens.
        GameObject root = UtilFunctions.GetUIRoot();
        if (null != root)
        {
            WorldMapScript worldScript = root.GetComponent<WorldMapScript>();

            if (null != worldScript)
            {
                worldScript.OpenBattleInfo(dungeonData.world, dungeonData.act, dungeonData.stage, dungeonData.difficulty);
            }
        }
    }

    public void ToLobby()
    {
        WorldMapScript worldScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
        if (worldScript)
        {
            worldScript.CloseTowerOfExam();
        }
    }

    /// <summary>
    /// bLockLevel is true only when user info exists and its level is below lockLv; bClear is read
    /// directly from the stored stage record.
    /// </summary>
    public static void IsCheck(int _stage, WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, int lockLv, out bool bLockLevel, out bool bClear)
    {
        if (UserDataManager.Instance().userinfo != null)
        {
            if (UserDataManager.Instance().userinfo.level < lockLv)
            {
                bLockLevel = true;
            }
            else
            {
                bLockLevel = false;
            }
        }
        else
        {
            bLockLevel = false;
        }


        StageInfo info = UserDataManager.Instance().GetStageInfo(world, act, stage, difficult);
        bClear = info.clear;
    }

   

}
