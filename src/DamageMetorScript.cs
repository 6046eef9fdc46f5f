/*
 * Builds and refreshes a development-only combat meter that lists each battle participant's damage
 * or healing. Initialize reads the battle's players into MemberInfos and binds one direct-hit slot
 * and one damage-over-time slot per member at matching indices. It also labels a total row, but
 * outside dev mode the object destroys itself instead. OnOpen shows the table and starts
 * DamageUpdate, which every 0.1 seconds pulls figures from the battle report table into the slots,
 * sums them and sets each slot's share of that sum. OnClose hides the table and stops that loop,
 * and SetMetorType switches between damage and heal figures for later passes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CSCommon;
using CSDataLibrary;

public class DamageMetorScript : MonoBehaviour
{
    /// <summary>
    /// Chooses which figures DamageUpdate reads; Initialize resets it to DAMAGE and SetMetorType
    /// changes it.
    /// </summary>
    public BattleReportScript.ReportType MetorType;
    public DamageMetorSlotScript TotalSlot;
    /// <summary>
    /// One slot per member for direct figures; SlotDots holds the same member's damage-over-time
    /// figures at the same index.
    /// </summary>
    public DamageMetorSlotScript[] Slots;
    public DamageMetorSlotScript[] SlotDots;
    public GameObject DataTabelObject;
    public GameObject Button;
    /// <summary>
    /// Set at the end of a successful Initialize so Start does not run it again; it stays false
    /// when the object is destroyed or no players exist.
    /// </summary>
    protected bool bInit = false;
    /// <summary>
    /// Handle kept by OnOpen so OnClose can stop the running update loop.
    /// </summary>
    protected Coroutine UpdateRoutine;

    /// <summary>
    /// Per-member data shared with the slots; id and bFriendOrScenario are the keys passed to the
    /// battle report lookups, and vnum selects the hero data for name and property.
    /// </summary>
    public struct DamagemetorInfo
    {
        public long id;
        public long vnum;
        public bool bFriendOrScenario;
        public string name;
        public PROPERTY_TYPE HeorType;

        public DamagemetorInfo(long id, long vnum, bool FriendOrScenario)
        {
            this.id = id;
            this.vnum = vnum;
            this.bFriendOrScenario = FriendOrScenario;
            this.name = string.Empty;
            this.HeorType = PROPERTY_TYPE.None;
        }
    }
    protected List<DamagemetorInfo> MemberInfos = new List<DamagemetorInfo>();
    // Use this for initialization
    public void Initialize()
    {
        //프로덕션 모드에서는 슬롯을 보여주지 않음
        if (AssetBundleManager.Instance().devMode == false)
        {
            // Outside dev mode the meter is removed entirely, so nothing below runs and bInit
            // stays false.
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }
        else
        {
            gameObject.SetActive(true);
            Button.gameObject.SetActive(true);
        }

        MemberInfos.Clear();
        MetorType = BattleReportScript.ReportType.DAMAGE;
        GameObject[] Players = Battle.Current.Players;

        // With no players the method stops before the total row or any slot is set up.
        if (Players.Length <= 0)
        {
            Debug.LogError("Initialzie Error -> Player.Length 0!!");
            return;
        }
        long nLength = 1;
        for (int i = 0; i < Players.Length; ++i)
        {
            //ID 기반으로 슬롯 또는 로컬 유저 생성
            GameObject Characters = Players[i];
            if (Characters == null)
                continue;

            PlayerController PlayInfo = Characters.GetComponent<PlayerController>();
            //Dev Mode일 경우 
            if (PlayInfo.characterInfo.Id == 0)
            {
                // Characters without an Id get sequential ids from nLength in player order, so two
                // such players become ids 1 and 2.
                AddData(nLength++, PlayInfo.characterInfo.No, (PlayInfo.Friend || PlayInfo.characterInfo.scenarioHero));
            }
            else
            { 
                AddData(PlayInfo.characterInfo.Id, PlayInfo.characterInfo.No, (PlayInfo.Friend || PlayInfo.characterInfo.scenarioHero));
            }
        }
        TotalSlot.gameObject.SetActive(true);
        // The total row is numbered 0 and uses the gray foreground, so its label reads "0. Total".
        TotalSlot.Initialize(0, PROPERTY_TYPE.None, "Total");
        // All slots are hidden first so rows from an earlier call, or rows beyond the member
        // count, stay hidden.
        for (int i = 0; i < Slots.Length; ++i)
        {
            Slots[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < SlotDots.Length; ++i)
        {
            SlotDots[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < MemberInfos.Count; ++i)
        {
            // Members beyond the number of Slots get no row; shown rows are numbered from 1 in
            // player order.
            if (Slots.Length <= i)
                continue;
            Slots[i].gameObject.SetActive(true);
            Slots[i].Initialize(i + 1, MemberInfos[i]);
            SlotDots[i].gameObject.SetActive(true);
            SlotDots[i].Initialize(i + 1, MemberInfos[i]);
        }

        bInit = true;
    }

    private void Start()
    {
        // Runs Initialize only if it was not already called before the first frame.
        if (!bInit)
            Initialize();
    }

    protected IEnumerator DamageUpdate()
    {
        // Loops until OnClose stops the coroutine; each pass rebuilds the totals from zero.
        while (true)
        {
            int TotalValue = 0;
            int TotalPS = 0;
            foreach (var slot in Slots)
            {
                if (slot.bInit == false)
                    continue;
                BattleReportScript.BattleInfo Battle_Reporter = BattleReportTableScript.Instance().GetBattleInfo(slot.DamageInfo.id, slot.DamageInfo.bFriendOrScenario, true, Battle.Current.PlayTime);
                // A member with no report entry keeps the figures from its last successful pass
                // but adds nothing to this pass's total.
                if (Battle_Reporter == null)
                    continue;
                if (MetorType == BattleReportScript.ReportType.DAMAGE)
                {
                    TotalValue += Battle_Reporter.Damage;
                    TotalPS += Battle_Reporter.Dps;

                    slot.Damage = Battle_Reporter.Damage;
                    slot.DPS = Battle_Reporter.Dps;
                }
                else if (MetorType == BattleReportScript.ReportType.HEAL)
                {
                    TotalValue += Battle_Reporter.Heal;
                    TotalPS += Battle_Reporter.Hps;

                    slot.Heal = Battle_Reporter.Heal;
                    slot.HPS = Battle_Reporter.Hps;
                }
            }

            // Damage-over-time figures are gathered only in DAMAGE mode and count toward the same
            // total as the direct figures.
            foreach (var slot in SlotDots)
            {
                if (slot.bInit == false)
                    continue;
                BattleReportScript.BattleInfo Battle_Reporter = BattleReportTableScript.Instance().GetBattleInfo_DOT(slot.DamageInfo.id, slot.DamageInfo.bFriendOrScenario, true, Battle.Current.PlayTime);
                if (Battle_Reporter == null)
                    continue;
                if (MetorType == BattleReportScript.ReportType.DAMAGE)
                {
                    TotalValue += Battle_Reporter.DamageDot;
                    TotalPS += Battle_Reporter.DpsDot;

                    slot.Damage = Battle_Reporter.DamageDot;
                    slot.DPS = Battle_Reporter.DpsDot;
                }
            }

            // The total row shows 100% whenever anything has been recorded.
            if (TotalValue == 0)
                TotalSlot.DataUpdate(TotalValue, TotalPS, 0.0f);
            else
                TotalSlot.DataUpdate(TotalValue, TotalPS, 100.0f);

            // Each share is the slot's value over the combined direct and damage-over-time total;
            // for example, direct 300 and damage-over-time 100 give a total of 400, so the rows
            // show 75% and 25%.
            foreach (var slot in Slots)
            {
                if (slot.bInit == false)
                    continue;
                if (MetorType == BattleReportScript.ReportType.DAMAGE)
                {
                    int Damage = slot.Damage;
                    // A zero value is shown as 0% without dividing.
                    if (Damage != 0)
                    {
                        float Persent = (float)Damage / TotalValue;
                        Persent *= 100.0f;
                        slot.DataUpdate(Persent, true);
                    }
                    else
                        slot.DataUpdate(0.0f, true);
                }
                else if (MetorType == BattleReportScript.ReportType.HEAL)
                {
                    int Damage = slot.Heal;
                    if (Damage != 0)
                    {
                        float Persent = (float)Damage / TotalValue;
                        Persent *= 100.0f;
                        slot.DataUpdate(Persent, false);
                    }
                    else
                        slot.DataUpdate(0.0f, false);
                }
            }

            foreach (var slot in SlotDots)
            {
                if (slot.bInit == false)
                    continue;
                if (MetorType == BattleReportScript.ReportType.DAMAGE)
                {
                    int Damage = slot.Damage;
                    if (Damage != 0)
                    {
                        float Persent = (float)Damage / TotalValue;
                        Persent *= 100.0f;
                        slot.DataUpdate(Persent, true);
                    }
                    else
                        slot.DataUpdate(0.0f, true);
                }
            }

            // Refreshes about ten times per second.
            yield return new WaitForSeconds(0.1f);
        }
    }

    protected void AddData(long id, long vnum, bool bFriendOrScenario)
    {
        DamagemetorInfo memberInfo = new DamagemetorInfo(id, vnum, bFriendOrScenario);
        // The vnum is narrowed to int for the hero table lookup; the stored name is later used by
        // the slot as a localization key.
        CHeroData HeroData = GameDataTable.Instance().GetHeroInfo((int)memberInfo.vnum);
        memberInfo.name = HeroData.NAME;
        memberInfo.HeorType = HeroData.Prop;
        MemberInfos.Add(memberInfo);
    }

    /// <summary>
    /// Matches the clicked label's text exactly; any other text leaves the mode unchanged, and a
    /// new mode applies from the next update pass.
    /// </summary>
    public void SetMetorType(UILabel name)
    {
        if (name.text == "Damage")
            MetorType = BattleReportScript.ReportType.DAMAGE;

        if (name.text == "Heal")
            MetorType = BattleReportScript.ReportType.HEAL;
    }

    public void OnOpen()
    {
        // Starting only while the table is hidden keeps a second open call from launching another
        // update loop.
        if (DataTabelObject.activeSelf == false)
        {
            DataTabelObject.SetActive(true);
            UpdateRoutine = StartCoroutine(DamageUpdate());
        }
    }

    public void OnClose()
    {
        // Stopping the loop freezes the rows at their last values.
        DataTabelObject.SetActive(false);
        if (UpdateRoutine != null)
        {
            StopCoroutine(UpdateRoutine);
            UpdateRoutine = null;
        }
    }
}
