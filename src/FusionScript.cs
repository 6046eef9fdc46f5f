/*
 * Runs a hero and item fusion screen with two modes, fusion and awake. In fusion mode, inventory
 * taps go to AddFusionMaterial: the first pick becomes the base (targetFusionBase), later picks
 * fill material slots, and their FUSION_EXP is summed into current_exp. UpdateExpGuageAndLevel
 * turns that sum into a projected level (current_next_level), which SetHeroResult or SetItemResult
 * draws as a before/after preview. The Request* coroutines show confirmation dialogs, call
 * UserDataManager, re-read the base from its table, refresh the inventory and end in ResetSlots.
 * ResetSlots empties the material slots, so current_exp goes back to zero. InitializeHero or
 * InitializeItem must run first, because targetType selects which table UIDs are read from.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// InitializeItem, InitializeGem, AddFusionMaterial, ResetSlots, FusionEffect and the three process
/// coroutines are virtual, so a subclass can replace them; InitializeGem throws in this class.
/// </summary>
public class FusionScript : MonoBehaviour {
    /// <summary>
    /// Shows the base's stored exp as a fraction of MAX_EXP; it is set only in ResetSlots.
    /// </summary>
    public UISprite baseExpGuage = null;
    /// <summary>
    /// Holds either the projected exp percentage or, for an evolvable hero, the evolve cost text
    /// written by SetHeroEvolveResult.
    /// </summary>
    public UILabel baseExp = null;
    /// <summary>
    /// Shows stored plus slotted-material exp against the current level's MAX_EXP.
    /// </summary>
    public UISprite addExpGuage = null;
    //slots
    public SlotBase[] materialSlots = null;
    public InventoryScript inventoryScript = null;
    public SlotBase MainSlot = null;
    public UILabel NeedMoney = null;
    public UILabel LEVEL_Value = null;
    public UILabel LEVELResult_Value = null;

    public UILabel StatLebel = null;
    public UILabel OriginalStat = null;
    public UILabel ResultStat = null;

    public GameObject ItemStatContainer = null;
    public UILabel ItemStatMainLabel;
    public UILabel ItemStatMainValueLabel;
    public UILabel ItemStatOpt1Label;
    public UILabel ItemStatOpt1ValueLabel;
    public UILabel ItemStatOpt2Label;
    public UILabel ItemStatOpt2ValueLabel;
    public UILabel ItemStatOpt3Label;
    public UILabel ItemStatOpt3ValueLabel;
    public UILabel ItemStatOpt4Label;
    public UILabel ItemStatOpt4ValueLabel;
    /// <summary>
    /// Filled in order with the stats that change across the projected level-ups; entries past the
    /// last used one are disabled.
    /// </summary>
    public UILabel[] ItemStatNextLevelupLabel;

    /// <summary>
    /// Returns 0 when no base is chosen; otherwise the key used to read the base item's BUILD_PRICE
    /// from ITEMS.
    /// </summary>
    public long FUSION_BASE { get { return targetFusionBase == null ? 0 : targetFusionBase.id; } }

    public GameObject backBtn;
    public GameObject evolveBtn;
    public GameObject fusionBtn;
    /// <summary>
    /// CaptureSkills is called before a server fusion or promotion and ProcessSkillLevelUp after
    /// it, so the two states can be compared.
    /// </summary>
    public SkillLevelUpScript levelupScript;

    /// <summary>
    /// Activated and its tweens replayed when the hero fusion callback reports a critical result.
    /// </summary>
    public GameObject criticalExp;

    public GameObject evolveContainer;
    public SlotBase ResultSlot;
    public GameObject CanEvolveText;
    //use when grade up
    public bool IsMaterial(long UID) {
        foreach(SlotBase slot in materialSlots){
            if(slot != null && slot.UID == UID)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Counts non-empty slots; fusion cost is BUILD_PRICE times this count.
    /// </summary>
    public int MaterialCount { get { int res = 0; foreach(SlotBase slot in materialSlots){ if(!slot.isEmpty) res++; } return res; } }
    //자격증 관련
    public GameObject evolveFusionBottomContainer;
    public GameObject awkaeBottomContainer;

    /// <summary>
    /// The selected base, or null when nothing is chosen. Fusion, evolve and awake replace it with
    /// the fresh record from UserDataManager once the server call finishes.
    /// </summary>
    protected BaseInformation targetFusionBase = null;
    /// <summary>
    /// Selects the table (charInfo or ITEMS) that UIDs are looked up in and which result panel is
    /// drawn.
    /// </summary>
    protected BASE_TYPE targetType = BASE_TYPE.NONE;
    protected enum BASE_TYPE { NONE, HERO, ITEM, GEM };

    //awake
    public GameObject AwakeInfoPanel;
	/// <summary>
	/// Holds one cloned GemSlot per gem requirement; awakeGemBase is the hidden template the clones
	/// are copied from.
	/// </summary>
	public UIGrid awakeGemGrid;
	public GemSlot awakeGemBase;
    public GameObject CantAwake;

    /// <summary>
    /// Template star effect, cloned once per material star in FusionEffect.
    /// </summary>
    public GameObject fusionEffectBase;
    public GameObject fusionEffectMainSlot;
    /// <summary>
    /// When true, AddFusionMaterial only swaps the base, CancelTargetBase does nothing, and
    /// ResetSlots builds the awake preview instead of the fusion preview.
    /// </summary>
    protected bool isAwake = false;

    /// <summary>
    /// Sum of FUSION_EXP over the slotted materials, added on top of the base's own exp; material
    /// removal subtracts from it and ResetSlots sets it back to zero.
    /// </summary>
    private int current_exp;
    /// <summary>
    /// Projected level from UpdateExpGuageAndLevel, capped at MAX_LEVEL and passed to the result
    /// panels.
    /// </summary>
    private int current_next_level;

    void OnEnable(){
        backBtn.SetActive(true);

        // Points the template effect from the first material slot toward the main slot, so its
        // clones start with the same path.
        fusionEffectBase.GetComponent<EffectSpriteStarDest>().Init(materialSlots[0].transform.position,MainSlot.transform.position);
    }
    void OnDisable(){
        backBtn.SetActive(false);
    }
    /// <summary>
    /// targetType is set before ResetSlots because ResetSlots uses it to pick the hero result
    /// panel.
    /// </summary>
    public void InitializeHero(long UID)
    {
        targetFusionBase = UserDataManager.Instance().charInfo[UID];
        targetType = BASE_TYPE.HERO;
        ResetSlots();
    }
    public virtual void InitializeItem(long UID)
    {
        targetFusionBase = UserDataManager.Instance().ITEMS[UID];
        targetType = BASE_TYPE.ITEM;
        ResetSlots();
    }
    public virtual void InitializeGem(long UID)
    {
        // Any call throws; gem fusion goes through a different component.
        throw new System.Exception("FusionScript can't gem fusion(using GemCraft component");
    }

    //compound된 item을 먼저 리스트에서 제거해 주어야 한다!
    public void CancelTargetBase() {
        if (isAwake) {
            return;
        }
        if (MainSlot != null)
        {
            if (targetFusionBase != null)
            {
                inventoryScript.ShowItemSelectMarker(targetFusionBase.id, false);
                targetFusionBase = null;
            }
            MainSlot.Initialize(null);
            ResetSlots();
        }
        // DontRequireReceiver lets these messages pass silently when no component on this object
        // handles ResetToBeginning or PlayForward.
        gameObject.SendMessage("ResetToBeginning",SendMessageOptions.DontRequireReceiver);
        gameObject.SendMessage("PlayForward",SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>
    /// Acts as a toggle for one tapped inventory entry. Checks run in this order: equipped item
    /// refused, awake mode swaps the base, tapping the base again deselects it, no base makes this
    /// the base, leader hero refused, a slotted material is removed, otherwise the entry fills the
    /// first empty slot.
    /// </summary>
    public virtual void AddFusionMaterial(long itemUID)
    {
        // UID 0 is what empty slots report, so it is never a real pick.
        if (itemUID == 0) return;

        gameObject.SendMessage("ResetToBeginning", SendMessageOptions.DontRequireReceiver);
        gameObject.SendMessage("PlayForward", SendMessageOptions.DontRequireReceiver);

        BaseInformation information = null;
        if (targetType == BASE_TYPE.HERO) {
            information = UserDataManager.Instance().charInfo[itemUID];
        } else if (targetType == BASE_TYPE.ITEM) {
            information = UserDataManager.Instance().ITEMS[itemUID];
            NewItemInformation info_item = information as NewItemInformation;
            // This check runs before base selection, so an equipped item can be neither a base nor
            // a material.
            if (info_item != null && info_item.equip_char_id != 0) {
                MessageBox.ShowOk("Text_TheItemHasBeenEquipped", delegate(bool _) { return; }, "Text_OK");
                //이미 장착된 아이템은 강화에 사용할수 없습니다! 죄송합니다..
                return;
            }
        }


        //Main Slot(자격증 대상)의 경우
        if (isAwake)
        {
            // Reference comparison against the object from the same dictionary; picking the
            // current base again leaves the awake preview unchanged.
            if (targetFusionBase != information)
            {
                targetFusionBase = information;
                ResetSlots();
            }

            return;
        }
    

        //MainSlot을 다시 누르는 경우 취소
        if (MainSlot != null && targetFusionBase == information)
        {
            // Deselects the base; ResetSlots also empties every material slot, so the chosen
            // materials are dropped too.
            targetFusionBase = null;
            ResetSlots();
            return;
        }
        
        //메인 슬롯 세팅
        if (MainSlot != null && targetFusionBase == null) {
            // The first pick after a reset becomes the base, and nothing is added as material.
            targetFusionBase = information;
            ResetSlots();
            return;
        }

        //리더 해제 불가
        if (targetType == BASE_TYPE.HERO && UserDataManager.Instance().userinfo.leaderHeroID == itemUID){
            // Only the hero whose id equals userinfo.leaderHeroID is refused; items never hit this
            // branch.
            MessageBox.ShowOk("Text_LeaderCantBeMtl", delegate(bool _) { return; }, "Text_OK");
            //리더 영웅은 게 눈 감추듯 사라질 수 없습니다.
            return;
        }

        //재료 슬록 세팅(만약 이미 재료 슬롯에 있다면, 제거해야 함)
        BaseInformation toBeMtl = information;
        // A second tap on a slotted material removes it. The negative exp passed to ProcessAddExp
        // undoes its earlier contribution and redraws the preview.
        if (IsMaterial(itemUID))
        {
            foreach (SlotBase slot in materialSlots)
            {
                if (!slot.isEmpty && slot.UID == itemUID)
                {
                    // The marker is cleared before Initialize(null) resets the slot's UID, because
                    // the UID is needed to find the marker.
                    inventoryScript.ShowItemSelectMarker(slot.UID, false);
                    slot.Initialize((BaseInformation)null);
                    //exp, money remove
                    ProcessAddExp(-toBeMtl.FUSION_EXP);
                    break;
                }
            }
        }
        else
        {
            //재료 슬롯에 등록
            foreach (SlotBase slot in materialSlots)
            {
                // Only the first empty slot takes the material. When every slot is full the tap
                // changes nothing except the cost text below.
                if (slot.isEmpty)
                {
                    slot.Initialize(toBeMtl);
                    ProcessAddExp(toBeMtl.FUSION_EXP);
                    break;
                }
            }
        }

        if (NeedMoney != null)
        {
            int NeedMoneyByItem = 0;
            if (targetType == BASE_TYPE.ITEM)
            {
                NewItemInformation baseItem = UserDataManager.Instance().ITEMS[FUSION_BASE];
                // Heroes keep NeedMoneyByItem at 0, so hero fusion always shows a cost of 0.
                NeedMoneyByItem = baseItem.BUILD_PRICE;
            }
            // Cost scales with material count: a BUILD_PRICE of 300 with 3 slotted materials shows
            // 900 after the localized prefix.
            NeedMoney.text = Localization.Get("Text_NeedMoney") + ": " + (NeedMoneyByItem * MaterialCount);
        }


    }
    /// <summary>
    /// Simulates level-ups from stored exp plus current_exp, table by table. Example: level 5
    /// holding 40 of 100 exp, with 150 exp of materials, gives 190; subtracting 100 reaches level 6
    /// with 90 left. If level 6 needs 120, the loop stops and the text is 100 + 75 = "175.00%".
    /// </summary>
    private void UpdateExpGuageAndLevel()
    {
        //최종 업데이트
        if (targetFusionBase.MAX_LEVEL == targetFusionBase.LEVEL) {
            // At max level no exp can be gained, so the gauge, the sum and the text are zeroed and
            // the projected level stays at the current one.
            addExpGuage.fillAmount = 0.0f;
            current_exp = 0;
            current_next_level = targetFusionBase.LEVEL;
            baseExp.text = "0.00%";
            return;
        }
        // Measured against the current level's MAX_EXP only, so materials worth several levels
        // give a fraction above 1.
        addExpGuage.fillAmount = (float)(current_exp + targetFusionBase.exp) / (float)targetFusionBase.MAX_EXP; 
        int _TEST_MAX_EXP = targetFusionBase.MAX_EXP;
        int _TEST_EXP = targetFusionBase.exp + current_exp;
        int _TEST_LEVEL = targetFusionBase.LEVEL;
        int STAR_RATE = 0;
        if (targetType == BASE_TYPE.HERO)
        {
            // Hero max exp depends on star rate, so the star rate is read here for the table
            // lookups inside the loop.
            _TEST_LEVEL = (targetFusionBase as CharacterInformation).LEVEL;
            STAR_RATE = (targetFusionBase as CharacterInformation).star_rate;
        }
        int cur_level = _TEST_LEVEL;
        // A level whose MAX_EXP is 0 also counts as passed, so zero-requirement levels are skipped
        // through until one with a real requirement or MAX_LEVEL.
        while (_TEST_EXP >= _TEST_MAX_EXP || _TEST_MAX_EXP == 0)
        {
            _TEST_EXP -= _TEST_MAX_EXP;
            _TEST_LEVEL += 1;

            // Reaching MAX_LEVEL stops the loop; the leftover exp is then measured against the
            // last requirement used.
            if (_TEST_LEVEL >= targetFusionBase.MAX_LEVEL)
            {
                _TEST_LEVEL = targetFusionBase.MAX_LEVEL;
                break;
            }

            switch (targetType)
            {
                case BASE_TYPE.HERO:
                    // Each new level's requirement comes from the table for heroes (star rate,
                    // level) or items (level, star rate, grade); any other type keeps the old
                    // requirement.
                    _TEST_MAX_EXP = GameDataTable.Instance().GetMaxExp(STAR_RATE, _TEST_LEVEL);
                    break;
                case BASE_TYPE.ITEM:
                    NewItemInformation item = (NewItemInformation)targetFusionBase;
                    _TEST_MAX_EXP = GameDataTable.Instance().GetItemMaxExp(_TEST_LEVEL, item.star_rate, item.grade);
                    break;
            }
        }
        int next_level = _TEST_LEVEL;
        current_next_level = Mathf.Min(targetFusionBase.MAX_LEVEL, next_level);

        //업데이트
        float pp = (next_level - cur_level) * 100.0f;
        // The cast truncates the fraction before it is added, so the "F2" text always ends in
        // ".00".
        pp = pp + (int)((float)_TEST_EXP / (float)_TEST_MAX_EXP * 100.0f);

        baseExp.text = string.Format("{0:F2}", pp) + "%";
    }

    /// <summary>
    /// exp is negative when a material is removed. The gauge is recomputed first so the result
    /// panel receives the updated projected level.
    /// </summary>
    private void ProcessAddExp(int exp)
    {
        
        current_exp += exp;

        UpdateExpGuageAndLevel();

        switch (targetType)
        {
            case BASE_TYPE.HERO:
                SetHeroResult(current_next_level);
                break;
            case BASE_TYPE.ITEM:
            	SetItemResult(current_next_level);
                break;
        }
    }

    //영웅 승급 결과
    bool SetHeroEvolveResult(){
        CharacterInformation result_info = targetFusionBase as CharacterInformation;
        //test condition (result_info == null, star == 6) 
        bool bCanEvolveTestCond = true;
        if(result_info == null) { bCanEvolveTestCond = false; }
        else {
            if(result_info.star_rate == 6) { bCanEvolveTestCond = false; }
            if(result_info.LEVEL != result_info.MAX_LEVEL) { bCanEvolveTestCond = false; }
        }
        //승급 불가능한 조건
        if(!bCanEvolveTestCond) {
            StatLebel.gameObject.SetActive(true);
            
            //효과
            evolveContainer.SetActive(false);
            evolveBtn.SetActive(false);
            fusionBtn.SetActive(true);
            
            return false;   
        }
        
        StatLebel.gameObject.SetActive(false);
        evolveContainer.SetActive(true);
        fusionBtn.SetActive(false);
        evolveBtn.SetActive(true);
        
        StatLebel.gameObject.SetActive(false);
        evolveContainer.SetActive(true);
        
        // The preview reuses the current hero's data but shows level 1 and one more star.
        HeroSlot slot = ResultSlot as HeroSlot;
        slot.Initialize(result_info);
        
	            slot.SetLevel(1);

        // Awakened protos add 6 to the marker count: a 4-star hero with Awaken > 0 shows 4 + 1 + 6
        // = 11.
        slot.SetStarMarker(result_info.star_rate + 1
            + (result_info.proto.Awaken>0?6:0));
        
        CanEvolveText.SetActive(true);
        

        // Evolve cost is star_rate × 2500, e.g. 7500 for a 3-star hero; this overwrites the exp
        // percentage text.
        baseExp.text = string.Format("{0}: {1}", Localization.Get("Text_EvolveMoney"), result_info.star_rate * 2500);
       
        return true;
    }

    
    /// <summary>
    /// next_level is -1 when there is no base, which fills the panel with zeros; otherwise it is
    /// the level to preview. A hero that qualifies for evolution is handed to SetHeroEvolveResult,
    /// and nothing else is drawn.
    /// </summary>
    private void SetHeroResult(int next_level)
    {
        //승급을 먼저 체크해본다
        if(SetHeroEvolveResult()){
            return;
        }
        
        
        //영웅 합성 결과
        if (StatLebel != null)
        {
            // Row order HP, ATK, DEF, CRITICAL must match the rows built for OriginalStat and
            // ResultStat below.
            string result = string.Empty;
          
            result = result + Localization.Get("Text_HP") + "\n";
            result = result + Localization.Get("Text_ATK") + "\n";
            result = result + Localization.Get("Text_DEF") + "\n";
            result = result + Localization.Get("Text_CRITICAL") + "\n";
            StatLebel.text = result;
        }

        //현재 합성 진행에 따른 영웅의 stat level
        if (next_level != -1)
        {
            //전후 레벨 표현
            CharacterInformation to_info = targetFusionBase as CharacterInformation;
            // A max-level hero below six stars shows the evolve preview instead of a stat
            // comparison.
            if(to_info.level == to_info.MAX_LEVEL && to_info.star_rate < 6){
                //승급 대상 영웅....
                SetHeroEvolveResult();
                return;
            }

            // Both rows use the same star and vnum; only the level differs (stored level versus
            // projected level), so the difference is what the materials would add.
            CharacterStatInfo pre_info = GameDataTable.Instance().GetCharacterInfo(to_info.star_rate, to_info.vnum, to_info.level, false);
            CharacterStatInfo result_info = GameDataTable.Instance().GetCharacterInfo(to_info.star_rate, to_info.vnum, next_level, false);


            if ((LEVEL_Value != null) && (LEVELResult_Value != null))
            {
                LEVEL_Value.text = "Lv. " + pre_info.LEVEL.ToString();
                LEVELResult_Value.text = "Lv. " + result_info.LEVEL.ToString();
            }

            //전후 스텟 표현
            if ((OriginalStat != null) && (ResultStat != null))
            {
                string result = string.Empty;
                result = result + " " + pre_info.HP + "\n";
                result = result + " " + pre_info.ATK + "\n";
                result = result + " " + pre_info.DEF + "\n";
                result = result + " " + pre_info.CriRate;
                OriginalStat.text = result;

                result = string.Empty;
                result = result + " " + result_info.HP + "\n";
                result = result + " " + result_info.ATK + "\n";
                result = result + " " + result_info.DEF + "\n";
                result = result + " " + result_info.CriRate;
                ResultStat.text = result;
            }
        }
        else
        {
            //전후 레벨 표현
            if ((LEVEL_Value != null) && (LEVELResult_Value != null))
            {
                // With no base, both panels show zeros; the critical row ends with a percent sign.
                LEVEL_Value.text = "Lv. 0";
                LEVELResult_Value.text = "Lv. 0";
            }

            //전후 스텟 표현
            if ((OriginalStat != null) && (ResultStat != null))
            {
                string result;
                result = string.Empty;
                result = result + " 0" + "\n";
                result = result + " 0" + "\n";
                result = result + " 0" + "\n";
                result = result + " 0" + "%";
                OriginalStat.text = result;

                result = string.Empty;
                result = result + " 0" + "\n";
                result = result + " 0" + "\n";
                result = result + " 0" + "\n";
                result = result + " 0" + "%";
                ResultStat.text = result;
            }
        }
        return;
    }
    /// <summary>
    /// next_level -1 hides the whole item panel. Otherwise it shows the item's current main stat
    /// and up to four options, the before/after levels, and which stats change across the projected
    /// level-ups.
    /// </summary>
    private void SetItemResult(int next_level)
    {
        ItemStatContainer.SetActive(true);
        //현재 합성 진행에 따른 아이템의 stat level
        if (next_level != -1)
        {
            NewItemInformation result_info = (NewItemInformation)targetFusionBase;
            if ((ItemStatMainLabel != null) && (ItemStatMainValueLabel != null))
            {
                // Label keys are built from the stat enum's name, so each stat needs a matching
                // "Text_Item_ITEMSTAT_" entry.
                ItemStatMainLabel.text = Localization.Get("Text_Item_ITEMSTAT_" + result_info.main_stat);
                ItemStatMainValueLabel.text = result_info.MAIN_VALUE_STR;
            }
            if ((ItemStatOpt1Label != null) && (ItemStatOpt1ValueLabel != null))
            {
                // An option whose stat equals NONE (compared through an enum cast) hides both its
                // labels instead of showing an empty row.
                if (result_info.opt1_stat != (CSDataLibrary.ITEM_STAT)CSDataLibrary.ITEM_ENHANCEMENT_TYPE.NONE)
                {
                    ItemStatOpt1Label.text = Localization.Get("Text_Item_ITEMSTAT_" + result_info.opt1_stat);
                    ItemStatOpt1ValueLabel.text = result_info.OPT1_VALUE_STR;
                    ItemStatOpt1Label.enabled = true;
                    ItemStatOpt1ValueLabel.enabled = true;
                }
                else
                {
                    ItemStatOpt1Label.enabled = false;
                    ItemStatOpt1ValueLabel.enabled = false;
                }
            }
            if ((ItemStatOpt2Label != null) && (ItemStatOpt2ValueLabel != null))
            {
                if (result_info.opt2_stat != (CSDataLibrary.ITEM_STAT)CSDataLibrary.ITEM_ENHANCEMENT_TYPE.NONE)
                {
                    ItemStatOpt2Label.text = Localization.Get("Text_Item_ITEMSTAT_" + result_info.opt2_stat);
                    ItemStatOpt2ValueLabel.text = result_info.OPT2_VALUE_STR;
                    ItemStatOpt2Label.enabled = true;
                    ItemStatOpt2ValueLabel.enabled = true;
                }
                else
                {
                    ItemStatOpt2Label.enabled = false;
                    ItemStatOpt2ValueLabel.enabled = false;
                }
            }
            if ((ItemStatOpt3Label != null) && (ItemStatOpt3ValueLabel != null))
            {
                if (result_info.opt3_stat != (CSDataLibrary.ITEM_STAT)CSDataLibrary.ITEM_ENHANCEMENT_TYPE.NONE)
                {
                    ItemStatOpt3Label.text = Localization.Get("Text_Item_ITEMSTAT_" + result_info.opt3_stat);
                    ItemStatOpt3ValueLabel.text = result_info.OPT3_VALUE_STR;
                    ItemStatOpt3Label.enabled = true;
                    ItemStatOpt3ValueLabel.enabled = true;
                }
                else
                {
                    ItemStatOpt3Label.enabled = false;
                    ItemStatOpt3ValueLabel.enabled = false;
                }
            }
            if ((ItemStatOpt4Label != null) && (ItemStatOpt4ValueLabel != null))
            {
                if (result_info.opt4_stat != (CSDataLibrary.ITEM_STAT)CSDataLibrary.ITEM_ENHANCEMENT_TYPE.NONE)
                {
                    ItemStatOpt4Label.text = Localization.Get("Text_Item_ITEMSTAT_" + result_info.opt4_stat);
                    ItemStatOpt4ValueLabel.text = result_info.OPT4_VALUE_STR;
                    ItemStatOpt4Label.enabled = true;
                    ItemStatOpt4ValueLabel.enabled = true;
                }
                else
                {
                    ItemStatOpt4Label.enabled = false;
                    ItemStatOpt4ValueLabel.enabled = false;
                }
            }
            
            //전후 레벨 표현
            if ((LEVEL_Value != null) && (LEVELResult_Value != null))
            {
                //NewItemInformation.level은 target + 1이 아니라 target이다
                LEVEL_Value.text = "LV. " + result_info.level.ToString();
                // With no materials the result level equals the current one; otherwise it is the
                // projected level from UpdateExpGuageAndLevel.
                if(MaterialCount == 0){
                    LEVELResult_Value.text = "LV." + result_info.level.ToString();
                }else{
                    LEVELResult_Value.text = "LV." + current_next_level;
                }
            }

            //레벨업시 변화하는 옵션들
            System.Array enumArr = System.Enum.GetValues(typeof(CSDataLibrary.ITEM_ENHANCEMENT_TYPE));
            // Indexed by each enum member's numeric value, so every value used in the build data
            // must be below the member count.
            bool[] stats = new bool[enumArr.Length];   //stat type을 순회하면서 해당하는 애들을 집어 넣는다
            // Visits each level gained, up to and including the projected one. Level 3 projected
            // to 5 reads the rows for levels 4 and 5; with no gain the loop does not run.
            for (int i = result_info.level+1; i <= current_next_level; i++)
            {
                CSDataLibrary.CItemBuildData data = GameDataTable.Instance().GetItemBuildData(result_info.grade, i);
                // Each stat is marked at most once however many levels touch it; NONE entries are
                // skipped.
                if (data.Main != CSDataLibrary.ITEM_ENHANCEMENT_TYPE.NONE) { stats[(int)data.Main] = true; }
                if (data.Option1 != CSDataLibrary.ITEM_ENHANCEMENT_TYPE.NONE) { stats[(int)data.Option1] = true; }
                if (data.Option2 != CSDataLibrary.ITEM_ENHANCEMENT_TYPE.NONE) { stats[(int)data.Option2] = true; }
                if (data.Option3 != CSDataLibrary.ITEM_ENHANCEMENT_TYPE.NONE) { stats[(int)data.Option3] = true; }
                if (data.Option4 != CSDataLibrary.ITEM_ENHANCEMENT_TYPE.NONE) { stats[(int)data.Option4] = true; }
            }
            //걸린 스탯들을 표현한다
            int cnt = 0;
            // Starts at index 1, so index 0 is never shown. Stats are listed in enum order until
            // the label array runs out.
            for (int i = 1; i < stats.Length; i++)
            {
                if (stats[i])
                {
                    string name = Localization.Get("Text_Item_ITEMSTAT_LEVELUP_" + (CSDataLibrary.ITEM_ENHANCEMENT_TYPE)enumArr.GetValue(i));
                    if(cnt < ItemStatNextLevelupLabel.Length && ItemStatNextLevelupLabel[cnt] != null)
                    {
                        ItemStatNextLevelupLabel[cnt].text = name;
                        ItemStatNextLevelupLabel[cnt].enabled = true;
                        ++cnt;
                    }
                }
            }
            //나머지는 감춰 버린다
            for (int i = cnt; i < ItemStatNextLevelupLabel.Length; ++i){
                ItemStatNextLevelupLabel[i].enabled = false;
            }
            
        }
        else
        {
            ItemStatContainer.SetActive(false);
        }
    }
    //Called by <MaterialSlot>
    public void RemoveMaterialSlot(SlotBase materialSlot)
    {
        if (materialSlot.UID == 0) return;

        gameObject.SendMessage("ResetToBeginning", SendMessageOptions.DontRequireReceiver);
        gameObject.SendMessage("PlayForward", SendMessageOptions.DontRequireReceiver);

        inventoryScript.SetSelectStatus(materialSlot.UID, false, true);
        // Only the first inventory slot with this UID has its marker cleared.
        foreach (SlotBase slot in inventoryScript.GetComponentsInChildren<SlotBase>())
        {
            if (slot.UID == materialSlot.UID)
            {
                slot.ShowSelectMarker(false);
                break;
            }
        }
        // Any other target type leaves toBeMtl null.
        BaseInformation toBeMtl = null;
        switch (targetType)
        {
            case BASE_TYPE.HERO:
                toBeMtl = UserDataManager.Instance().charInfo[materialSlot.UID];
                break;
            case BASE_TYPE.ITEM:
                toBeMtl = UserDataManager.Instance().ITEMS[materialSlot.UID];
                break;
        }

        // The slot is cleared before MaterialCount is read below, so the cost already leaves out
        // this material.
        materialSlot.Initialize((BaseInformation)null);
        //수치 업데이트
        current_exp -= toBeMtl.FUSION_EXP;
        // Same steps as ProcessAddExp with a negative amount: exp first, then the projected level,
        // then the panels.
        UpdateExpGuageAndLevel();
        

        int NeedMoneyByItem = 0;
        if (targetType == BASE_TYPE.ITEM)
        {
            NewItemInformation information = UserDataManager.Instance().ITEMS[FUSION_BASE];
            NeedMoneyByItem = information.BUILD_PRICE;
        }
        if (NeedMoney != null)
        {
            NeedMoney.text = Localization.Get("Text_NeedMoney") + ": " + (NeedMoneyByItem * MaterialCount);
        }

        switch(targetType)
        {
            case BASE_TYPE.HERO:
                SetHeroResult(current_next_level);
                break;
            case BASE_TYPE.ITEM:
                SetItemResult(current_next_level);
                break;
        }
    }

    /// <summary>
    /// Needs a base first. It flips isAwake and replays every child tween in group 100; the layout
    /// itself is switched by SetSeeAwake and SetSeeFusion.
    /// </summary>
    public void OnSeeAwake()
    {
        if (targetFusionBase == null)
        {
            MessageBox.ShowOk("Text_SelectBaseMaterialPlease", delegate(bool _) { return; }, "Text_OK");
            //합성할 대상을 먼저 선택해야 합니다.
            return;
        }
        if (isAwake == false || isAwake == true)
        {
            isAwake = !isAwake;
            // GetComponentsInChildren also returns components on this object, so its own group-100
            // tweens replay as well.
            UITweener[] tweens = GetComponentsInChildren<UITweener>();
            foreach (UITweener t in tweens)
            {
                if (t.tweenGroup == 100)
                {
                    t.ResetToBeginning();
                    t.PlayForward();
                }
            }
        }
    }
    /// <summary>
    /// Enters awake mode: reverses group-100 tweens, shows the awake bottom container and rebuilds
    /// the slots through the awake path.
    /// </summary>
    public void SetSeeAwake()
    {
        // Set before ResetSlots so that ResetSlots takes the ResetAwakeSlots branch, which
        // requires a hero base.
        isAwake = true;

        UITweener[] tweens = GetComponentsInChildren<UITweener>();
        foreach (UITweener t in tweens)
        {
            if (t.tweenGroup == 100)
            {
                t.PlayReverse();
            }
        }

        if (!isAwake)
        {
            evolveFusionBottomContainer.SetActive(true);
            awkaeBottomContainer.SetActive(false);
            ResetSlots();
        }
        else
        {
            evolveFusionBottomContainer.SetActive(false);
            awkaeBottomContainer.SetActive(true);
            
            ResetSlots();
        }

        
    }

    /// <summary>
    /// Mirrors SetSeeAwake for fusion mode. ResetSlots empties the material slots and draws the
    /// fusion preview for the current base.
    /// </summary>
    public void SetSeeFusion()
    {
        isAwake = false;

        UITweener[] tweens = GetComponentsInChildren<UITweener>();
        foreach (UITweener t in tweens)
        {
            if (t.tweenGroup == 100)
            {
                t.PlayReverse();
            }
        }

        if (!isAwake)
        {
            evolveFusionBottomContainer.SetActive(true);
            awkaeBottomContainer.SetActive(false);
            ResetSlots();
        }
        else
        {
            evolveFusionBottomContainer.SetActive(false);
            awkaeBottomContainer.SetActive(true);
            
            ResetSlots();
        }
    }

    /// <summary>
    /// Requires a hero base, because targetFusionBase.id and the CharacterInformation cast are used
    /// directly. It highlights the base in the hero inventory, then shows either CantAwake (no
    /// awake data) or a preview of the awake result with its gem costs and gold cost.
    /// </summary>
    protected void InitializeAwakeResult()
    {
        //강화 모드에서의 영웅 리스트 이름이 자격증 모드에서 인벤토리 UID가 다를 수있으므로
        //그에 대한 오프셋을 적용해야 한다
        HeroSlot[] slots = inventoryScript.heroInventory.GetComponentsInChildren<HeroSlot>();
        foreach (HeroSlot slot in slots)
        {
            if (slot.UID != targetFusionBase.id)
            {
                slot.ShowSelectMarker(false);
            }
            else
            {
                // Marker variant 1 marks the awake target, distinct from the plain marker cleared
                // on every other hero slot.
                slot.ShowSelectMarker(1, true);
            }
        }



        CharacterInformation target = (CharacterInformation)targetFusionBase;
        if (target.proto.awakeDatas.Count == 0)
        {
            evolveContainer.SetActive(false);
            CantAwake.SetActive(true);
            AwakeInfoPanel.SetActive(false);
            return;
        }
        else {
            evolveContainer.SetActive(true);
            CanEvolveText.SetActive(false);
            CantAwake.SetActive(false);
            AwakeInfoPanel.SetActive(true);
        }

        ResultSlot.gameObject.SetActive(true);
        CharacterInformation t = targetFusionBase as CharacterInformation;
        // Preview-only record: id 0, vnum taken from AwakeDest, star and level copied from the
        // base, so the result slot can draw the awakened form.
        CharacterInformation dest = new CharacterInformation();
        dest.id = 0;
        dest.vnum = t.proto.AwakeDest;
        dest.star_rate = t.star_rate;
        dest.level = t.level;
		

        ResultSlot.Initialize(dest);
        
        //Material을 set
        GemSlot[] gems = awakeGemGrid.gameObject.GetComponentsInChildren<GemSlot>();
        foreach (GemSlot g in gems)
        {
            // The template is kept; every other GemSlot left from an earlier preview is removed.
            if (g == awakeGemBase) continue;
            // Destroy takes effect only at the end of the frame, so the clone is also renamed and
            // deactivated at once to keep it out of this frame's grid layout.
            Destroy(g.gameObject);
            g.name = "Deleted";
            g.gameObject.SetActive(false);
        }
        // The template is active while clones are made, then hidden at the end so only the clones
        // show in the grid.
        awakeGemBase.gameObject.SetActive(true);
        for(int i = 0; i < target.proto.awakeDatas.Count; ++i)
        {
            CSDataLibrary.CHeroAwakeData d = target.proto.awakeDatas[i];
            // Requirements with gem type NONE get no slot; each other entry gets one clone showing
            // type, grade and amount.
            if(d.GemType != (CSDataLibrary.REWARD_TYPE)CSDataLibrary.GEM_TYPE.NONE)
            {
                GameObject inst = Instantiate(awakeGemBase.gameObject) as GameObject;
                // Copies the template's transform values after reparenting so each clone matches
                // the template's placement before the grid repositions it.
                inst.transform.parent = awakeGemBase.transform.parent;
                inst.transform.position = awakeGemBase.transform.position;
                inst.transform.localScale = awakeGemBase.transform.localScale;
                inst.transform.localRotation = awakeGemBase.transform.localRotation;

                inst.GetComponent<GemSlot>().Initialize(d.GemType, d.Grade, d.Amount);
                inst.gameObject.SetActive(true);
            }
        }
        awakeGemBase.gameObject.SetActive(false);
        awakeGemGrid.Reposition();
        if (NeedMoney != null)
        {
            // Named heroes cost 100000 and others 50000; StartAwakeProcess checks gold against the
            // same values.
            NeedMoney.text = Localization.Get("Text_NeedMoney") + ": " + (target.IS_NAMED ? 100000 : 50000);
        }
        

    }

    /// <summary>
    /// Button entry points; each runs its process as a coroutine because the dialogs and server
    /// calls yield.
    /// </summary>
    public void RequestFusion() {
        StartCoroutine( StartFusionProcess() );
    }

    public void RequestEvolve()
    {
        StartCoroutine(StartEvolveProcess());
    }

    public void RequestAwake() {
        StartCoroutine( StartAwakeProcess() );
    }
    /// <summary>
    /// Clears each material slot and flies one star per material star from that slot to the main
    /// slot, 0.2 s apart. It waits for every star to finish before destroying it and the loading
    /// indicator. Two materials of 3 and 2 stars spawn 5 stars over about one second.
    /// </summary>
    protected virtual IEnumerator FusionEffect() {
        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        List<GameObject> stars = new List<GameObject>(30);
        foreach (SlotBase mtl in materialSlots) {
            if(mtl.isEmpty)
                continue;
            //정보를 얻어둔다
            BaseInformation info;
            // The record is read before Initialize(null) because clearing the slot loses its UID.
            if(targetType  == BASE_TYPE.HERO){
                info = UserDataManager.Instance().charInfo[mtl.UID];
            }else{
                info = UserDataManager.Instance().ITEMS[mtl.UID];
            }
            mtl.Initialize(null);//슬롯을 정리하고

            for(int i = 0; i < info.star_rate; i++){
                GameObject star = UtilFunctions.MakeClone(fusionEffectBase,false);
                star.GetComponent<EffectSpriteStarDest>().Init(mtl.transform.position,MainSlot.transform.position);
                star.gameObject.SetActive(true);
                stars.Add(star);
                yield return new WaitForSeconds(0.2f);
            }           
       }
        // Stars are waited on in spawn order; each is destroyed once its bStart flag reads false.
        foreach(GameObject star in stars){
            while(true){
                if(!star.GetComponent<EffectSpriteStarDest>().bStart){
                    Destroy(star);
                    break;
                }
                yield return null;
            }
        }
        loading.SendMessage("SetDestroy");
    }
    /// <summary>
    /// Restarts the main slot's tween and the main-slot effect tween, each only when that component
    /// exists.
    /// </summary>
    void EndStar(){
            UITweener t = MainSlot.GetComponent<UITweener>();
            if(t != null){
                t.enabled = true;
                t.ResetToBeginning();
                t.PlayForward();
            }
            UITweener t2 = fusionEffectMainSlot.GetComponent<UITweener>();
            if(t2){
                t2.enabled = true;
                t2.ResetToBeginning();
                t2.PlayForward();
            }
    }

    /// <summary>
    /// Checks run in order: base chosen, max-level handling, gold, at least one material, deletion
    /// confirmed. Only then does it play the effect, call the server and refresh everything from
    /// the updated user data.
    /// </summary>
    protected virtual IEnumerator StartFusionProcess()
    {
        if (targetFusionBase == null) {
            yield return MessageBox.ShowOk("Text_SelectBaseMaterialPlease", delegate(bool _) { return; }, "Text_OK");
            //합성할 대상을 먼저 선택해야 합니다.
            yield break;
        }
        
        //합성 대상이 MAX_LEVEL이고 HERO인 경우 승급 대상으로 옮겨질 수 있는가?
        if(targetFusionBase.LEVEL >= targetFusionBase.MAX_LEVEL){
            // A max-level hero can still be fused after a confirmation (the message key implies
            // skill level-up only); a max-level item is refused outright.
            if (targetType == BASE_TYPE.HERO)
            {
                //스킬 레벨업 가능한가?
                CharacterInformation targetHero = targetFusionBase as CharacterInformation;
                bool bCancelSkillLevelup = false;
                string msg = string.Format(Localization.Get("Text_FusionOnlySkillLevelUp"), targetHero.star_rate, targetHero.star_rate); 
                if(targetFusionBase is CharacterInformation && 
                    (targetFusionBase as CharacterInformation).star_rate == 6){
                        msg = string.Format(Localization.Get("Text_FusionOnlySkillLevelUp2"), targetHero.star_rate, targetHero.star_rate); 
                }
                yield return MessageBox.ShowYesNo(
                        msg
                        , delegate (bool bNoEvolve) { bCancelSkillLevelup = bNoEvolve; return; }
                        , "Text_OK", "Text_Cancel"
                        , true);

                // The dialog callback's true value ends the process, matching how bCancel is used
                // below.
                if (bCancelSkillLevelup == true) { yield break; }
            }else if(targetType == BASE_TYPE.ITEM){
                yield return MessageBox.ShowOk("Text_FusionItem_NoMoreFusion", delegate (bool _) { return; }, "Text_OK");
                yield break;
            }
        }

        int fusion_cost = 0;
        if (targetType == BASE_TYPE.ITEM)
        {
            NewItemInformation itemInfo = UserDataManager.Instance().ITEMS[FUSION_BASE];
            fusion_cost = itemInfo.BUILD_PRICE;
        }
        // Example: 4 materials with a BUILD_PRICE of 250 cost 1000, refused when gold is 900.
        // Heroes cost 0 here.
        if (MaterialCount * fusion_cost > UserDataManager.Instance().userinfo.gold)
        {
            yield return MessageBox.ShowOk("Text_FusionNotEnoughMoney", delegate(bool _) { return; }, "Text_OK");
            //합성 비용이 부족하여 합성할 수 없습니다! 게임에서 더 벌고오셔요. 알림 끝.
            yield break;
        }

        //합성할 재료를 준비
        var materials = from v in materialSlots
          where !v.isEmpty
          select v.UID;
        //합성할 재료가 없는 경우 상태 체크
        if (materials.Count() <= 0){
            // Message key depends on targetType, so the hint names hero or item materials.
            string msg = (targetType == BASE_TYPE.HERO) ? "Text_NoMaterialHero" : "Text_NoMaterialItem";
            yield return MessageBox.ShowOk(msg , 
                    delegate(bool _) { return; }, "Text_OK");
            //합성 재료가 아무것도 없습니다. 합성을 진행할 수 없습니다. 합성을 원하시면 하단에 합성 재료를 장착해 주셔요.
            yield break;                    
        }

        //확정
        bool bCancel = false;
        // The callback's result true means cancel; false goes on to the server request.
        yield return MessageBox.ShowYesNo("Text_FusionMaterialDelete",
            delegate(bool result)
            {
                bCancel = result;
            }, "Text_OK", "Text_Cancel");
        if (bCancel) yield break;

        //Request To Server
        switch (targetType)
        {
            case BASE_TYPE.HERO:
                CharacterInformation charInfo = targetFusionBase as CharacterInformation;
                // Skills are captured before the fusion changes the hero, so ProcessSkillLevelUp
                // can compare afterward.
                levelupScript.CaptureSkills(charInfo.id);
                // The materials query is lazy, and FusionEffect empties the slots, so the UIDs
                // must be copied to an array before the effect runs.
                long[] material_uids = materials.ToArray();
                yield return StartCoroutine(FusionEffect());
                bool bCritical = false;
                yield return StartCoroutine(UserDataManager.Instance().FusionHero(targetFusionBase.id, material_uids,
                    delegate(bool critial)
                    {
                        bCritical = critial;

                    }));
                // The callback sets the critical flag during the server coroutine; on a critical
                // result the banner plays for 2 seconds before the refresh.
                if (bCritical)
                {
                    Debug.Log("[StartFusionProcess]Critical exp up!!!");
                    criticalExp.SetActive(true);
                    UITweener[] tweens = criticalExp.GetComponents<UITweener>();
                    foreach (UITweener t in tweens)
                    {
                        t.ResetToBeginning();
                        t.PlayForward();
                    }

                    yield return new WaitForSeconds(2.0f);
                }
                //업데이트
                
                targetFusionBase = UserDataManager.Instance().charInfo[targetFusionBase.id];
                {
                    // Sends every hero record so the inventory rebuilds from the post-fusion data,
                    // with consumed materials gone.
                    var data = UserDataManager.Instance().charInfo.Values;
                    inventoryScript.SendMessage("RefreshHeroInventory", data.ToArray());
                }
                if (MainSlot != null)
                {
                    MainSlot.Initialize(targetFusionBase);
                }
                inventoryScript.SetFusionMode(true, false, true);
                
                // Runs after MainSlot is reloaded so the gauges and result panel use the updated
                // level and exp.
                ResetSlots();
                levelupScript.ProcessSkillLevelUp();
                
                break;
            case BASE_TYPE.ITEM:
                // Copied before FusionEffect clears the slots, for the same reason as the hero
                // branch.
                long[] itemMaterialUids = materials.ToArray();
                yield return StartCoroutine( FusionEffect() );
                yield return StartCoroutine(UserDataManager.Instance().FusionItem(targetFusionBase.id, itemMaterialUids ));
                //업데이트
                targetFusionBase = UserDataManager.Instance().ITEMS[targetFusionBase.id];
                {
                    var data = UserDataManager.Instance().ITEMS.Values;
                    inventoryScript.SendMessage("RefreshItemInventory", data.ToArray());
                }
                if (MainSlot != null)
                {
                    MainSlot.Initialize(targetFusionBase);
                }
                if (ResultSlot != null)
                {
                    // The result slot shows the updated item, since item fusion has no separate
                    // evolve preview.
                    ResultSlot.Initialize(targetFusionBase);
                }
                ResetSlots();
                break;
        }
        
    }
    //승급 가능한? - 만렙 체크는 버튼을 눌렀을때 체크한다
    protected bool CanEvolveMaterial(){
        CharacterInformation targetHero = targetFusionBase as CharacterInformation;
        if(targetFusionBase.LEVEL == targetFusionBase.MAX_LEVEL){
            //gradeup가능 영웅이 슬롯에 등록되어있는가
            List<long> heroIds = new List<long>();
            foreach(var slot in materialSlots){
                HeroSlot s = slot as HeroSlot;
                // Only slots that are HeroSlot and hold a hero of the base's star rate are
                // candidates.
                if(s != null && !s.isEmpty && s.GetCharacterInformation().star_rate == targetHero.star_rate)
                    heroIds.Add(s.UID);
            }
            //재료 영웅을 확인하면서 필요한 재료 영웅을 채워나간다
            foreach(long heroName in heroIds){
                if (heroName != 0)
                {
                    CharacterInformation material = UserDataManager.Instance().charInfo[heroName];
                    if(material.level == material.MAX_LEVEL && material.star_rate == targetHero.star_rate)
                        return true;
                }
            }
        }
        return false;

    }

    /// <summary>
    /// Promotes the base using the slotted heroes. Without a qualifying material it runs the full
    /// fusion process instead, including that process's own dialogs.
    /// </summary>
    protected virtual IEnumerator StartEvolveProcess()
    {
        // The as-cast gives null for a missing base, and the null check follows before any member
        // is read.
        CharacterInformation targetHero = targetFusionBase as CharacterInformation;
        
        if(targetFusionBase == null) {
            yield return MessageBox.ShowOk("Text_SelectBaseMaterialPlease", delegate(bool _) { return; }, "Text_OK");
            //합성할 대상을 먼저 선택해야 합니다.
            yield break;
        }
        //승급 비용이 부족시
        if (targetHero.star_rate*0 > UserDataManager.Instance().userinfo.gold)
        {
            yield return MessageBox.ShowOk("Text_Evolve_NotEnoughMoney", delegate(bool _) { return; }, "Text_OK");
            //승급 비용이 부족하여 승급할 수 없습니다! 게임에서 더 벌고오셔요. 알림 끝.
            yield break;
        }
        // The fallback coroutine runs to completion before this one ends.
        if(!CanEvolveMaterial()){
            //승급 재료가 슬롯에 없으면 합성 모드로 진행 가능 여부 확인
            yield return StartCoroutine( StartFusionProcess()  );    
            yield break;
        }

        // Every non-empty hero slot is sent, including ones that did not qualify in
        // CanEvolveMaterial.
        List<long> material_heroes = new List<long>();
        foreach(var slot in materialSlots){
            HeroSlot hero = slot as HeroSlot;
            if(hero != null && !hero.isEmpty)
                material_heroes.Add(hero.GetCharacterInformation().id);
        }

        bool bCancel = false;
        yield return MessageBox.ShowYesNo("Text_FusionMaterialDelete",
                delegate(bool result)
                {
                    bCancel = result;
                }, "Text_OK", "Text_Cancel");
        if (bCancel) yield break;
        
        CharacterInformation charInfo = targetFusionBase as CharacterInformation;
        // Captured before PromoteHero so the later ProcessSkillLevelUp compares against the
        // pre-promotion skills.
        levelupScript.CaptureSkills(charInfo.id);
        yield return StartCoroutine(UserDataManager.Instance().PromoteHero(targetFusionBase.id, material_heroes.ToArray<long>()));
        // Re-read by id so the base reflects its promoted state.
        targetFusionBase = UserDataManager.Instance().charInfo[targetFusionBase.id];

        {
            var data = UserDataManager.Instance().charInfo.Values;
            inventoryScript.SendMessage("RefreshHeroInventory", data.ToArray());
        }

        if (MainSlot != null)
        {
            MainSlot.Initialize(targetFusionBase);
        }

        // Clears the consumed material slots and redraws the panels for the promoted hero.
        ResetSlots();

        levelupScript.ProcessSkillLevelUp();
    }
    /// <summary>
    /// Checks CAN_AWAKE, then gold (100000 for named heroes, 50000 otherwise), then asks for
    /// confirmation. AwakeHero reports the resulting hero's UID, and that hero becomes the new
    /// base.
    /// </summary>
    protected virtual IEnumerator StartAwakeProcess() {
        CharacterInformation targetHero = targetFusionBase as CharacterInformation;

        if (!targetHero.CAN_AWAKE)
        {
            yield return MessageBox.ShowOk("Text_AwakeNotEnoughMaterial", delegate(bool _) { return; }, "Text_OK");
            //자격증 재료가 부족합니다!!!!
            yield break;
        }
        //자격증 비용이 부족시
        if (UserDataManager.Instance().userinfo.gold < (targetHero.IS_NAMED ? 100000 : 50000))
        {
            yield return MessageBox.ShowOk("Text_Awake_NotEnoughMoney", delegate(bool _) { return; }, "Text_OK");
            //자격증 비용이 부족하여 자격증을 받을 수 없습니다! 게임에서 더 벌고오셔요. 알림 끝.
            yield break;
        }

        //확정
        bool bCancel = false;
        yield return MessageBox.ShowYesNo("Text_FusionMaterialDelete",
                delegate(bool result)
                {
                    bCancel = result;
                }, "Text_OK", "Text_Cancel");
        if (bCancel) yield break;



        long resultHeroUID = 0;
        // resultHeroUID is filled by the callback during the server coroutine and read only after
        // it finishes.
        yield return StartCoroutine(UserDataManager.Instance().AwakeHero(targetFusionBase.id, delegate (long result_hero) { resultHeroUID = result_hero; }));
        // The base switches to the record under the returned UID, which can differ from the
        // original hero's id.
        targetFusionBase = UserDataManager.Instance().charInfo[resultHeroUID];

        {
            var data = UserDataManager.Instance().charInfo.Values;
            inventoryScript.SendMessage("RefreshHeroInventory", data.ToArray());
        }

        if (MainSlot != null)
        {
            MainSlot.Initialize(targetFusionBase);
        }

        ResetSlots();
    }

    /// <summary>
    /// Awake-mode refresh: hides the stat label, shows the base in MainSlot and rebuilds the awake
    /// preview, leaving material slots as they are.
    /// </summary>
    private void ResetAwakeSlots()
    {
        StatLebel.gameObject.SetActive(false);

        if (MainSlot != null)
        {
            MainSlot.Initialize(targetFusionBase);
        }

        InitializeAwakeResult();
    }

    /// <summary>
    /// Central refresh after any base change or completed request. It shows the base, resets cost
    /// and gauges from stored exp, clears every material slot and its marker, draws the
    /// unchanged-level preview and zeroes current_exp.
    /// </summary>
    protected virtual void ResetSlots()
    {
        if (isAwake)
        {
            ResetAwakeSlots();
            return;
        }

        if (MainSlot != null)
        {
            MainSlot.Initialize(targetFusionBase);
        }

        if (NeedMoney != null)
        {
            // No materials remain after this reset, so the cost is 0.
            NeedMoney.text = Localization.Get("Text_NeedMoney") + ": " + 0;
        }
        
            
        // Gauges and the base marker apply to heroes and items; a GEM target skips them.
        if (targetType != BASE_TYPE.GEM)
        {
            
            if (targetFusionBase != null && targetFusionBase.LEVEL < targetFusionBase.MAX_LEVEL)
            {
                // Example: 30 of 120 exp gives "25.00%", and both gauges are set to 0.25.
                baseExp.text = string.Format("{0:F2}", ((float)targetFusionBase.exp / (float)targetFusionBase.MAX_EXP) * 100) + "%";
                addExpGuage.fillAmount = (float)targetFusionBase.exp / (float)targetFusionBase.MAX_EXP;
                baseExpGuage.fillAmount = (float)targetFusionBase.exp / (float)targetFusionBase.MAX_EXP;

                if (targetType == BASE_TYPE.HERO)
                {
                    //승급이 필요한지 체크하자
                    CharacterInformation resultInfo = targetFusionBase as CharacterInformation;
                    if (resultInfo != null && resultInfo.star_rate < 6 && resultInfo.LEVEL == resultInfo.MAX_LEVEL)
                    {
                        SetHeroEvolveResult();
                    }
                }
                
            }
            else
            {
                // With no base, or a base at max level, there is nothing to gain, so gauges are
                // zeroed and the evolve button is hidden.
                baseExp.text = "0.00%";
                addExpGuage.fillAmount = 0;
                baseExpGuage.fillAmount = 0;
                if(evolveBtn != null){
                    evolveBtn.SetActive(false);
                }
            }
            if (targetFusionBase != null)
            {
                // Marks the base in the inventory so it shows as selected.
                inventoryScript.ShowItemSelectMarker(targetFusionBase.id, true);
            }
          
        }

        //Material slot reset
        foreach (SlotBase slot in materialSlots)
        {
            // The marker is cleared while the slot still holds its UID; Initialize(null) then
            // resets it.
            inventoryScript.ShowItemSelectMarker(slot.UID, false);
            slot.Initialize(null);
        }

        switch (targetType)
        {
            case BASE_TYPE.HERO:
                if (targetFusionBase != null)
                {
                    // The stored level is passed as the result, so the preview shows no gain until
                    // materials are added; -1 draws the empty state.
                    SetHeroResult(targetFusionBase.level);
                }
                else
                {
                    SetHeroResult(-1);
                }
                break;
            case BASE_TYPE.ITEM:
            	if (targetFusionBase != null)
            	{
                	SetItemResult(targetFusionBase.level);
            	}
            	else
            	{
            	    SetItemResult(-1);
            	}
            	break;
        }

        // Zeroed last because every material slot was just emptied; later additions start from
        // zero.
        current_exp = 0;
    }
}
