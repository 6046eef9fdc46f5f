/*
 * Shows the guild raid practice screen for one chosen zone. Initialize resets the state and starts
 * ProcessInitialize. That coroutine removes old slot clones, reads the raid's dungeon and
 * first-wave data, and clones one slot per boss or elite monster, filling each slot according to
 * whether the chosen zone is the current zone, a cleared one or one not yet reached. It then
 * stores a 0–100 gauge value in percent, and OnRaidPractice later reads it to decide whether to
 * offer the continue option. OnNewEnter and OnContinueEnter both fetch fresh raid info and open
 * the battle party setup, writing the zone to the static GUILD_PRACTICE_ZONE and to Battle.
 */
using UnityEngine;
using System.Collections;
using CSNetwork;
using System.Collections.Generic;
using System.Linq;


public class GuildRaidPracticeScript : MonoBehaviour {
    public GuildRaidPracticeSlot baseSlot;
    public CSUIElementViewGrid elementViewScript;
    public UILabel titleLabel;
    public UISprite totalGauge;
    public UILabel totalGaugeLabel;
    public GameObject practicePopup;
    public GameObject disableContinue;
    public GameObject continueButton;
    public UILabel continuePercent;

    /// <summary>
    /// Gauge value from 0 to 100, written at the end of ProcessInitialize and read by
    /// OnRaidPractice for the popup text and the continue rule.
    /// </summary>
    protected int percent;
    protected int selectedZone;
    /// <summary>
    /// Raid's current zone shifted up by one so it compares with selectedZone. Stays 0 until
    /// ProcessInitialize has data, and no zone matches 0, so continue is not offered before then.
    /// </summary>
    protected int currentZone;

    /// <summary>
    /// Shared static that StartEnterRaidPractice overwrites each time an entry starts.
    /// </summary>
    public static int GUILD_PRACTICE_ZONE = 0;

    /// <summary>
    /// Resets percent and currentZone before the coroutine runs, so a popup opened during loading
    /// never sees values left from the previous zone.
    /// </summary>
    public void Initialize(GuildRaidInfo raidInfo, int selectedZone) {
        percent = 0;

        this.selectedZone = selectedZone;
        this.currentZone = 0;

        if(practicePopup.activeSelf)
            practicePopup.SetActive(false);

        StartCoroutine(ProcessInitialize(raidInfo));
    }

    void DestroySlot() {
        // Passing true also finds inactive clones. baseSlot is skipped because it is the template
        // every clone is made from.
        GuildRaidPracticeSlot[] scrollViewSlot = this.GetComponentsInChildren<GuildRaidPracticeSlot>(true);
        foreach(GuildRaidPracticeSlot slot in scrollViewSlot) {
            if(slot == baseSlot)
                continue;

            // The object is deactivated first because Destroy only takes effect at the end of the
            // frame, and the stale slot would otherwise still be laid out by the Reposition in
            // this frame.
            slot.gameObject.SetActive(false);
            Destroy(slot.gameObject);
        }
    }

    IEnumerator ProcessInitialize(GuildRaidInfo raidInfo) {
        DestroySlot();

        // Every exit of this coroutine sends SetDestroy to this indicator: the null check, the
        // not-open check and the normal end.
        GameObject loading = UtilFunctions.GetLoadingProgress();

        // 예외처리
        if(raidInfo == null) {
            loading.SendMessage("SetDestroy");
            yield break;
        }

        // For example, a current_zone of 2 gives currentZone 3, which matches a selectedZone of 3.
        currentZone = raidInfo.current_zone + 1;

        WorldDungeonRewardData raidInfomation = GameDataTable.Instance().GetWorldDungeonInfo(raidInfo.raid_dungeon_id);
        // An act of 0 is treated as "raid not open". The indicator is removed before the message
        // box so it does not cover the box.
        if(raidInfomation.act == 0) {
            loading.SendMessage("SetDestroy");
            yield return MessageBox.ShowOk("Text_GuildRaidIsNotOpen", _ => { }, null, 10000, false);
            yield break;
        }

        if(titleLabel != null) {
            titleLabel.text = string.Format(Localization.Get("Text_GuildRaidPractice_Title"), selectedZone);
        }

        SWaveInfo[] infos = GameDataTable.Instance().GetWaveData(raidInfomation.world, raidInfomation.act, raidInfomation.stage, selectedZone, raidInfomation.difficulty);

        // The four elite HP values are handed out in the order that elite monsters appear in the
        // first wave.
        int[] eliteMobsHP = new int[] { raidInfo.current_elite_1, raidInfo.current_elite_2, raidInfo.current_elite_3, raidInfo.current_elite_4 };

        elementViewScript.Initialize();
        int mobsHPMaximum = 0;

        baseSlot.gameObject.SetActive(true);

        // Only the first wave's monsters are listed.
        SWaveInfo firstWave = infos[0];
        List<SMonsterInfo> mobs = GameDataTable.Instance().GetMonsterInfos(firstWave.waveNo);
        Dictionary<SMonsterInfo, int> mobInfos = new Dictionary<SMonsterInfo, int>();

        // Counts the elites seen so far, picking the next entry of eliteMobsHP. The boss takes
        // current_boss_hp instead, and other monster types are left out.
        int eliteCoumt = 0;
        foreach(SMonsterInfo mob in mobs) {
            if(mob.monsterType == SMonsterInfo.MonsterType.Boss || mob.monsterType == SMonsterInfo.MonsterType.Elite) {
                if(mob.monsterType == SMonsterInfo.MonsterType.Boss) {
                    mobInfos.Add(mob, raidInfo.current_boss_hp);
                }
                else {
                    mobInfos.Add(mob, eliteMobsHP[eliteCoumt]);
                    ++eliteCoumt;
                }
            }
        }

        // Boss부터 정렬
        List<SMonsterInfo> mobList = mobInfos.Keys.ToList();
        // Sorts by descending numeric monsterType, so the higher enum value comes first.
        mobList.Sort((x, y) => {
            int xVal = (int)x.monsterType;
            int yVal = (int)y.monsterType;

            // 내림 차순
            if(xVal == yVal)
                return 0;
            if(xVal > yVal)
                return -1;

            return 1;
        });

        // Loads prefabs for every first-wave monster, not only the listed boss and elites.
        GameDataTable.Instance().LoadPrefabs(mobs.ToArray());
        // Boss 몬스터 체력 업데이트.
        foreach(SMonsterInfo mobInfo in mobList) {
            SMonsterInfo mob = mobInfo;

            mob.ModifyStat();
            // HP 갱신.
            if(mob.monsterType == SMonsterInfo.MonsterType.Boss) {
                // The raid's current_number is passed to GetModifyBossInfo to get the boss info to
                // display.
                int raidClearCount = raidInfo.current_number;

                // 지금 현재 맵 레벨 X
                mob = GuildRaidScript.GetModifyBossInfo(mob, raidClearCount);

                // The saved HP is moved to the returned boss info as the new key, so the
                // mobInfos[mob] lookup below finds it even when a different object comes back.
                int savedHP = mobInfos[mobInfo];
                mobInfos.Remove(mobInfo);
                mobInfos.Add(mob, savedHP);
            }
            
            // baseSlot is active at this point, so each clone starts active.
            GameObject newInst = UtilFunctions.MakeClone(baseSlot.gameObject);
            GuildRaidPracticeSlot script = newInst.GetComponent<GuildRaidPracticeSlot>();
                        
            // The current zone shows the HP left after the damage dealt, cleared zones (below
            // current) show none left, and zones not reached show full HP.
            if(currentZone == selectedZone) {
                script.Initialize(mob, mob.statInfo.HPMaximum, mobInfos[mob]);
                // The total is summed only for the current zone; it is the denominator of the
                // gauge below.
                mobsHPMaximum += mob.statInfo.HPMaximum;
            }
            else if(currentZone > selectedZone) {
                script.Initialize(mob, 0, 0);
            }
            else {
                script.Initialize(mob, mob.statInfo.HPMaximum, 0);
            }
        }

        // Hides the template again once every clone exists.
        baseSlot.gameObject.SetActive(false);
        elementViewScript.Reposition();
        elementViewScript.scrollView.ResetPosition();

        if(currentZone == selectedZone) {
            // Zone progress is the share of total HP left, ZONE_HP being the damage dealt. For
            // example, a maximum of 1000 with ZONE_HP 250 gives 75%.
            float rate = Mathf.Clamp01((float)(mobsHPMaximum - raidInfo.ZONE_HP) / mobsHPMaximum);
            percent = Mathf.RoundToInt(rate * 100.0f);
        }
        else if(currentZone > selectedZone) {
            // A cleared zone shows 0%, and a zone not yet reached shows 100%.
            percent = 0;
        }
        else {
            percent = 100;
        }

        if(totalGauge != null) {
            totalGauge.fillAmount = percent / 100.0f;
        }

        if(totalGaugeLabel != null) {
            totalGaugeLabel.text = percent.ToString() + "%";
        }

        loading.SendMessage("SetDestroy");
    }

    public void OnRaidPractice() {
        // Blocks continue when the raid is on zone 1 with the gauge at 100, meaning no damage has
        // been dealt yet.
        bool firstSlotCheck = (currentZone == 1 && percent == 100) ? false : true;
        // Continue is offered only for the zone the raid is currently on.
        bool bContinueEnable = (currentZone == selectedZone) && firstSlotCheck;
        practicePopup.SetActive(true);
        disableContinue.SetActive(!bContinueEnable);
        continueButton.SetActive(bContinueEnable);
        continuePercent.text = percent.ToString() + "%";
    }

    public void OnCancel() {
        practicePopup.SetActive(false);
    }

    public void OnNewEnter() {
        StartCoroutine(StartEnterRaidPractice(selectedZone, WORLD_TYPE.GUILDPRACTICE, true));
    }

    public void OnContinueEnter() {
        StartCoroutine(StartEnterRaidPractice(selectedZone, WORLD_TYPE.GUILDPRACTICE_CONTINUE, true));
    }

    /// <summary>
    /// Both callers here pass true, so the party opens with null instead of used_char_infos.
    /// </summary>
    IEnumerator StartEnterRaidPractice(int Zone, WORLD_TYPE worldType, bool bPractice = false) {
        GuildRaidPracticeScript.GUILD_PRACTICE_ZONE = Zone;

        GuildRaidInfo raidInfo = null;
        GameObject loading = UtilFunctions.GetLoadingProgress();
        // raidInfo is filled by the callback before the loading indicator is removed.
        yield return StartCoroutine(UserDataManager.Instance().GetGuildRaidInfo(UserDataManager.Instance().userinfo.guildId, (GuildRaidInfo gr) => {
            raidInfo = gr;
        }));
        loading.SendMessage("SetDestroy");

        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if(worldMapScript == null)
            yield break;

        WorldDungeonRewardData currentRaid = GameDataTable.Instance().GetWorldDungeonInfo(raidInfo.raid_dungeon_id);
        worldMapScript.OpenBattleParty(worldType, currentRaid.act, currentRaid.stage, currentRaid.difficulty, null, bPractice ? null : raidInfo.used_char_infos);
        // The zone and rage count go to Battle after the party screen is opened.
        Battle.Zone = Zone;
        Battle.RaidRageCount = raidInfo.current_number;
    }

    public void OnClose() {
        base.gameObject.SetActive(false);
    }

    public void OnPopupClose() {
        practicePopup.SetActive(false);
    }
}
