/*
 * Loads the game's CSV data tables for heroes, items, runes, monsters, quests, scenarios, shop
 * costumes and rewards into dictionaries and lists held by this component, and answers lookups
 * against them. Each Initialize_ method gets a table's file name from AssetBundleManager and then
 * either parses it with CSVReader or hands it to CSUtil, filling one or more fields. The Get and
 * Find methods only read those fields, so each lookup needs its loader to have run first. Loaders
 * handle missing or bad data differently: most throw when a file name is empty, the mob and
 * scenario loaders return without loading, and some skip a bad or repeated row with a log while
 * others let Dictionary.Add throw. Lookups on a missing key return null, 0, an empty result or
 * throw, depending on the table.
 */
using UnityEngine;
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using CSDataLibrary;

public partial class GameDataTable : MonoBehaviour 
{
    // The table a loader reads, with its header row; a missing table stops the load.
    protected CSVReader LoadTable(string table, [System.Runtime.CompilerServices.CallerMemberName] string loader = "")
    {
        // A full garbage collection runs on every call, so each table loaded through this helper
        // costs a collection as well as a parse.
        GC.Collect();
        // CallerMemberName fills loader with the calling method's name, so a call from
        // Initialize_HeroExpTable logs "[Initialize_HeroExpTable] Load csv file" without passing
        // anything.
        Debug.LogWarning("[" + loader + "] Load csv file");
        string fileName = AssetBundleManager.Instance().LoadGameData(table);

        // The exception message names the table, for example "heroexp.csv is null", and it leaves
        // the calling loader before that loader replaces any of its fields.
        if (string.IsNullOrEmpty(fileName))
            throw new Exception(table + ".csv is null");

        return CSVReader.LoadCSV(fileName, true);
    }

    #region Hero Data

    /// <summary>
    /// Reads eight hero tables; the first seven must be present, and the results fill five hero
    /// dictionaries that the lookups below share.
    /// </summary>
    protected void Initialize_HeroDataTable()
    {
        GC.Collect();
        Debug.LogWarning("[Initialize_HeroDataTable] Load csv file");
        // All names are fetched before any check, so a missing table throws before any of the five
        // dictionaries is replaced and the previous data stays in place.
        string heroFileName = AssetBundleManager.Instance().LoadGameData("herodata");
        string awakeFileName = AssetBundleManager.Instance().LoadGameData("heroawake");
        string skillFileName = AssetBundleManager.Instance().LoadGameData("heroskilllevel");
        string skill2FileName = AssetBundleManager.Instance().LoadGameData("heroskilllevel2");
        string aiFileName = AssetBundleManager.Instance().LoadGameData("heroai");
        string immuneFileName = AssetBundleManager.Instance().LoadGameData("heroimmune");
        string levelStateFileName = AssetBundleManager.Instance().LoadGameData("herolevelstate");
        string stateFileName = AssetBundleManager.Instance().LoadGameData("herostate");

        // The checks run in fetch order, so when several tables are missing only the first one's
        // name appears in the exception.
        if (string.IsNullOrEmpty(heroFileName))
            throw new Exception("herodata.csv is null");

        if (string.IsNullOrEmpty(awakeFileName))
            throw new Exception("heroawake.csv is null");

        if (string.IsNullOrEmpty(skillFileName))
            throw new Exception("heroskilllevel.csv is null");

        if (string.IsNullOrEmpty(aiFileName))
            throw new Exception("heroai.csv is null");

        if (string.IsNullOrEmpty(immuneFileName))
            throw new Exception("heroimmune.csv is null");

        if (string.IsNullOrEmpty(levelStateFileName))
            throw new Exception("herolevelstate.csv is null");

        if (string.IsNullOrEmpty(stateFileName))
            throw new Exception("herostate.csv is null");

        // The second skill table is optional; GetHeroSkillLevelData reads it only when present.
        heroDataDict = CSUtil.Instance().GetHeroDataFromGameTables(heroFileName, awakeFileName, skillFileName, skill2FileName);
        // These four tables are read on their own; GetHeroLevelData later joins heroDataDict with
        // heroStateDataDict by Job and with heroLevelStateDataDict by level.
        heroAIDataDict = CSUtil.Instance().GetHeroAIData(aiFileName);
        heroImmuneDict = CSUtil.Instance().GetHeroImmuneData(immuneFileName);
        heroLevelStateDataDict = CSUtil.Instance().GetHeroLevelStateData(levelStateFileName);
        heroStateDataDict = CSUtil.Instance().GetHeroStateData(stateFileName);
    }

    /// <summary>
    /// Returns null for an unknown vnum; GetAwakeFormular and GetHeroLevelData pass that null on to
    /// their callers.
    /// </summary>
    public CHeroData GetHeroInfo(int vnum)
    {
        if (heroDataDict.ContainsKey(vnum))
        {
            return heroDataDict[vnum];
        }

        return null;
    }

    public CHeroData[] GetHeroInfos()
    {
        // ToArray builds a new array each call, in dictionary enumeration order, holding the same
        // hero objects that the dictionary holds.
        return heroDataDict.Values.ToArray();
    }

    /// <summary>
    /// The least awakened hero of the kind, or null when no hero has it.
    /// </summary>
    public CHeroData GetHeroKindInfo(int kind)
    {
        CHeroData ret = null;
        foreach (CHeroData data in heroDataDict.Values)
        {
            // The strict less-than keeps the first hero met among those with the same lowest
            // Awaken. Example: heroes of kind 3 with Awaken 2, 0 and 1 give the one with Awaken 0.
            if (data.Kind == kind && (ret == null || data.Awaken < ret.Awaken))
            {
                ret = data;
            }
        }

        return ret;
    }

    /// <summary>
    /// The transcended hero whose trans_to points back at vnum, or null.
    /// </summary>
    public CHeroData GetFindTransHero(int vnum)
    {
        // The scan stops at the first match in enumeration order, so when several heroes share one
        // trans_to value, which one comes back depends on dictionary order.
        foreach (CHeroData data in heroDataDict.Values)
        {
            if (data.trans_to == vnum)
            {
                return data;
            }
        }

        return null;
    }

    /// <summary>
    /// Every form of the hero: the vnums that differ only in the last digit, in vnum order.
    /// </summary>
    public CHeroData[] GetSelectHeroAwakeInfos(int vnum)
    {
        // Integer division drops the last digit. Example: vnum 10012 gives baseVnum 1001, so vnums
        // 10010 through 10019 are gathered, vnum itself included when it is in the table.
        int baseVnum = vnum / 10;
        List<CHeroData> datas = new List<CHeroData>();
        foreach (CHeroData data in heroDataDict.Values)
        {
            if (data.vnum / 10 == baseVnum)
            {
                datas.Add(data);
            }
        }

        // The result is sorted ascending by vnum and is an empty array when no vnum shares the
        // base.
        return datas.OrderBy(data => data.vnum).ToArray();
    }

    /// <summary>
    /// Returns the hero's own awakeDatas list rather than a new one, so a change made by the caller
    /// shows up in the table data.
    /// </summary>
    public List<CHeroAwakeData> GetAwakeFormular(int vnum)
    {
        CHeroData data = GetHeroInfo(vnum);
        if (data == null)
            return null;

        return data.awakeDatas;
    }

    public CHeroAIData GetAI(int aiIndex)
    {
        // Returns null for an index that the heroai table does not hold.
        if (heroAIDataDict.ContainsKey(aiIndex))
        {
            return heroAIDataDict[aiIndex];
        }

        return null;
    }

    /// <summary>
    /// An unknown vnum returns 0, the same value a table row holding 0 gives, so callers cannot
    /// tell the two apart.
    /// </summary>
    public int GetHeroImmune(int vnum)
    {
        if (heroImmuneDict.ContainsKey(vnum))
        {
            return heroImmuneDict[vnum];
        }

        return 0;
    }

    /// <summary>
    /// Stats of the hero at an absolute level: each base stat grows by the level's state times the
    /// job's state, then by the job's wake state for the hero's awakening. For example Atk 100,
    /// AttackLevelState 10 and AttackState 0.1 give 200 before awakening.
    /// </summary>
    public CHeroLevelData GetHeroLevelData(int vnum, int level)
    {
        // An unknown hero returns null before the state tables are touched.
        CHeroData heroData = GetHeroInfo(vnum);
        if (heroData == null)
            return null;

        // Both lookups use the indexer, so a Job missing from herostate or a level missing from
        // herolevelstate throws KeyNotFoundException instead of returning null.
        CHeroStateData state = heroStateDataDict[heroData.Job];
        CHeroLevelStateData levelState = heroLevelStateDataDict[level];
        // Awaken is clamped into the WakeState array: with three entries, Awaken 5 reads index 2
        // and a negative Awaken reads index 0. An entry of 0.2 makes wake 1.2.
        float wake = 1.0f + state.WakeState[Mathf.Clamp(heroData.Awaken, 0, state.WakeState.Length - 1)];

        CHeroLevelData data = new CHeroLevelData();
        // With BaseATK 100, AttackLevelState 10, AttackState 0.1 and wake 1.2 the result is 100 ×
        // 2 × 1.2 = 240. Mathf.RoundToInt sends a value ending in .5 to the even integer.
        data.ATK = Mathf.RoundToInt(heroData.BaseATK * (1.0f + levelState.AttackLevelState * state.AttackState) * wake);
        data.DEF = Mathf.RoundToInt(heroData.BaseDEF * (1.0f + levelState.DefenseLevelState * state.DefenseState) * wake);
        data.HP = Mathf.RoundToInt(heroData.BaseHP * (1.0f + levelState.HealthLevelState * state.HealthState) * wake);
        // Only ATK, DEF and HP depend on level and awakening; the other stats are the hero's base
        // values copied unchanged.
        data.AtkSpeed = heroData.BaseAtkSpeed;
        data.MoveSpeed = heroData.BaseMoveSpeed;
        data.AtkRange = heroData.BaseAtkRange;
        data.AtkCount = heroData.BaseAtkCount;
        data.CriRate = heroData.BaseCriRate;
        data.CriDmgRate = heroData.BaseCriDmgRate;
        data.AccuracyRate = heroData.BaseAccuracyRate;
        data.ResistRate = heroData.BaseResistRate;
        data.RecoveryRate = heroData.BaseRecoveryRate;
        return data;
    }

    #endregion Hero Data

    #region Hero Exp

    /// <summary>
    /// Builds, for stars 0 to 6, a list of the exp needed at each level, read from the star_N
    /// columns of the heroexp table.
    /// </summary>
    protected void Initialize_HeroExpTable()
    {
        CSVReader reader = LoadTable("heroexp");
        // Capacity 7 matches the seven star keys 0 through 6 added below.
        heroMaxExpPerLevel = new Dictionary<int, List<int>>(7);

        // One row per level, one column per star: the list of a star holds level 1 at index 0.
        for (int star = 0; star <= 6; ++star)
        {
            // The whole table is scanned once per star, so every row is read seven times.
            List<int> exps = new List<int>(reader.ROWS);
            for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
            {
                int level = reader.GetDataInt(rowIndex, "level");
                // Padding with zeros lets rows arrive in any order and leaves 0 at any level
                // without a row. Example: rows for levels 1, 2 and 5 give [e1, e2, 0, 0, e5]. A
                // repeated level keeps the value of its last row.
                while (exps.Count < level)
                    exps.Add(0);
                // level must be at least 1; a row with level 0 or less makes the index negative
                // and the assignment throws.
                exps[level - 1] = reader.GetDataInt(rowIndex, "star_" + star);
            }
            // The star keys 0 to 6 are distinct, so this Add never meets a repeat.
            heroMaxExpPerLevel.Add(star, exps);
        }
    }

    /// <summary>
    /// Exp needed to leave the level within the star; 0 past the table's last level.
    /// </summary>
    public int GetMaxExp(int star, int level)
    {
        // Stars outside 0 to 6 return 0.
        if (!heroMaxExpPerLevel.ContainsKey(star))
            return 0;

        List<int> exps = heroMaxExpPerLevel[star];
        // Example: with 30 levels for star 2, level 30 reads exps[29] and level 31 returns 0, the
        // same value as a padded gap inside the list.
        if (level < 1 || exps.Count < level)
            return 0;

        return exps[level - 1];
    }

    protected void Initialize_HeroFusionExpTable()
    {
        // Builds, for each of eight stars, a map from level to the fusion exp of that level.
        CSVReader reader = LoadTable("herofusionexp");
        // Capacity 8 covers stars 0 through 7.
        heroFusionExp = new Dictionary<int, Dictionary<int, int>>(8);
        for (int star = 0; star <= 7; ++star)
        {
            // Every inner dictionary exists before the row loop, so the loop can index
            // heroFusionExp[star] directly.
            heroFusionExp.Add(star, new Dictionary<int, int>(reader.ROWS));
        }

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            // The row object only gathers the columns before they are split across the eight inner
            // dictionaries; it is not kept.
            FusionExpInfo info = new FusionExpInfo();
            info.level = reader.GetDataInt(rowIndex, "level");
            info.star_0 = reader.GetDataInt(rowIndex, "star_0");
            info.star_1 = reader.GetDataInt(rowIndex, "star_1");
            info.star_2 = reader.GetDataInt(rowIndex, "star_2");
            info.star_3 = reader.GetDataInt(rowIndex, "star_3");
            info.star_4 = reader.GetDataInt(rowIndex, "star_4");
            info.star_5 = reader.GetDataInt(rowIndex, "star_5");
            info.star_6 = reader.GetDataInt(rowIndex, "star_6");
            info.super_chick = reader.GetDataInt(rowIndex, "super_chick");

            // Star 7 holds the super_chick column (the exp hero 817400).
            heroFusionExp[0].Add(info.level, info.star_0);
            // Each level must appear once: a repeated level makes Add throw ArgumentException,
            // which stops the load with the dictionaries partly filled.
            heroFusionExp[1].Add(info.level, info.star_1);
            heroFusionExp[2].Add(info.level, info.star_2);
            heroFusionExp[3].Add(info.level, info.star_3);
            heroFusionExp[4].Add(info.level, info.star_4);
            heroFusionExp[5].Add(info.level, info.star_5);
            heroFusionExp[6].Add(info.level, info.star_6);
            heroFusionExp[7].Add(info.level, info.super_chick);
        }
    }

    public int GetFusionExp(int star, int level)
    {
        // Both the star and the level must be present; anything else, such as star 8 or an
        // unlisted level, returns 0.
        if (heroFusionExp.ContainsKey(star) && heroFusionExp[star].ContainsKey(level))
        {
            return heroFusionExp[star][level];
        }

        return 0;
    }

    #endregion Hero Exp

    #region Hero Skill Slot

    /// <summary>
    /// Loads one row per hero vnum with the activation value and maximum of its skill slots.
    /// </summary>
    protected void Initialize_HeroSkillSlotTable()
    {
        CSVReader reader = LoadTable("heroskillslot");
        heroMaxSkills = new Dictionary<int, SSkillLevelInfo>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            // vnum is the key, so a repeated vnum makes Add throw and stops the load.
            int vnum = reader.GetDataInt(rowIndex, "vnum");
            SSkillLevelInfo info = new SSkillLevelInfo();
            // Three active slots, one passive slot and one leader slot, each with an activation
            // column and a max column.
            info.active_activation_0 = reader.GetDataInt(rowIndex, "active_activation_0");
            info.active_max_0 = reader.GetDataInt(rowIndex, "active_max_0");
            info.active_activation_1 = reader.GetDataInt(rowIndex, "active_activation_1");
            info.active_max_1 = reader.GetDataInt(rowIndex, "active_max_1");
            info.active_activation_2 = reader.GetDataInt(rowIndex, "active_activation_2");
            info.active_max_2 = reader.GetDataInt(rowIndex, "active_max_2");
            info.passive_activation = reader.GetDataInt(rowIndex, "passive_activation");
            info.passive_max = reader.GetDataInt(rowIndex, "passive_max");
            info.leader_activation = reader.GetDataInt(rowIndex, "leader_activation");
            info.leader_max = reader.GetDataInt(rowIndex, "leader_max");
            heroMaxSkills.Add(vnum, info);
        }
    }

    /// <summary>
    /// Returns null for a hero that has no row in heroskillslot.
    /// </summary>
    public SSkillLevelInfo GetSkillSlotInfo(int vnum)
    {
        if (heroMaxSkills.ContainsKey(vnum))
        {
            return heroMaxSkills[vnum];
        }

        return null;
    }

    #endregion Hero Skill Slot

    #region Hero Item Exchange

    /// <summary>
    /// Loads the exchange pay and lock pay of each star from heroitemexchange, keyed by Star.
    /// </summary>
    protected void Initialize_HeroItemExchange()
    {
        CSVReader reader = LoadTable("heroitemexchange");
        heroItemExchange = new Dictionary<int, HeroItemExchange>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            HeroItemExchange info = new HeroItemExchange();
            info.Star = reader.GetDataInt(rowIndex, "Star");
            info.ExchangePay = reader.GetDataInt(rowIndex, "ExchangePay");
            info.ExchangeLock = reader.GetDataInt(rowIndex, "ExchangeLock");
            // Star is the key, so a repeated star makes Add throw and stops the load.
            heroItemExchange.Add(info.Star, info);
        }
    }

    /// <summary>
    /// An unknown star returns 0, which callers cannot tell apart from a table value of 0.
    /// </summary>
    public int GetItemExchangePay(int star)
    {
        if (heroItemExchange.ContainsKey(star))
        {
            return heroItemExchange[star].ExchangePay;
        }

        return 0;
    }

    /// <summary>
    /// Same lookup as GetItemExchangePay but returns the ExchangeLock column; 0 for an unknown
    /// star.
    /// </summary>
    public int GetItemExchangeLockPay(int star)
    {
        if (heroItemExchange.ContainsKey(star))
        {
            return heroItemExchange[star].ExchangeLock;
        }

        return 0;
    }

    #endregion Hero Item Exchange

    #region Hero Talk Box

    /// <summary>
    /// Loads one talk line key per hero vnum from herotalkbox.
    /// </summary>
    protected void Initialize_HeroTalkBoxTable()
    {
        CSVReader reader = LoadTable("herotalkbox");
        HeroTalkBoxTable = new Dictionary<int, TalkBoxData>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            TalkBoxData info = new TalkBoxData();
            // id and Key are kept as strings; only Key is read by GetHeroTalkBoxMsg.
            info.id = reader.GetData(rowIndex, "id");
            info.vNum = reader.GetDataInt(rowIndex, "vNum");
            info.Key = reader.GetData(rowIndex, "Key");

            // One line per hero: a repeated vNum keeps the first row.
            if (!HeroTalkBoxTable.ContainsKey(info.vNum))
            {
                HeroTalkBoxTable.Add(info.vNum, info);
            }
        }
    }

    /// <summary>
    /// The hero's localized talk line, or an empty string when the hero has none.
    /// </summary>
    public string GetHeroTalkBoxMsg(int vnum)
    {
        if (HeroTalkBoxTable.ContainsKey(vnum))
        {
            // The stored Key goes through Localization.Get on every call, so the text is looked up
            // at call time rather than at load.
            return Localization.Get(HeroTalkBoxTable[vnum].Key);
        }

        return string.Empty;
    }

    #endregion Hero Talk Box

    #region Hero Sell Price

    /// <summary>
    /// Loads the sell prices of each star, keyed by star, with one column for base price and one
    /// for each of awakenings 1 and 2.
    /// </summary>
    protected void Initialize_HeroSellPrice()
    {
        CSVReader reader = LoadTable("herosellprice");
        heroSellPrice = new Dictionary<int, HeroSellPrice>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            HeroSellPrice info = new HeroSellPrice();
            info.star = reader.GetDataInt(rowIndex, "star");
            info.base_price = reader.GetDataInt(rowIndex, "base_price");
            info.awake_1_price = reader.GetDataInt(rowIndex, "awake_1_price");
            info.awake_2_price = reader.GetDataInt(rowIndex, "awake_2_price");
            // star is the key, so a repeated star makes Add throw and stops the load.
            heroSellPrice.Add(info.star, info);
        }
    }

    /// <summary>
    /// Price of a hero of the star (star rate plus transcendence) at its awakening 0, 1 or 2.
    /// </summary>
    public int GetSellPrice(int star, int awaken)
    {
        // An unknown star returns 0 whatever the awakening.
        if (!heroSellPrice.ContainsKey(star))
            return 0;

        HeroSellPrice info = heroSellPrice[star];
        // Only awaken 1 and 2 have their own columns; 0, 3, negative values and anything else fall
        // through to base_price. Example: star 5 with awaken 2 returns awake_2_price of the star 5
        // row.
        switch (awaken)
        {
            case 1:
                return info.awake_1_price;
            case 2:
                return info.awake_2_price;
        }

        return info.base_price;
    }

    #endregion Hero Sell Price

    #region Hero Transcendence

    /// <summary>
    /// Loads the stat gains of each transcendence level of each hero into a dictionary keyed by a
    /// string built from vnum and level.
    /// </summary>
    protected void Initialize_HeroTranscendenceDataTable()
    {
        CSVReader reader = LoadTable("herotranscendence");
        HeroTranscendenceDatas = new Dictionary<string, CHeroTranscendenceData>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            CHeroTranscendenceData info = new CHeroTranscendenceData();
            info.vnum = reader.GetDataInt(rowIndex, "vnum");
            info.Transcendence = reader.GetDataInt(rowIndex, "Transcendence");
            info.ATK = reader.GetDataInt(rowIndex, "ATK");
            info.DEF = reader.GetDataInt(rowIndex, "DEF");
            info.HP = reader.GetDataInt(rowIndex, "HP");
            info.AtkSpeed = reader.GetDataFloat(rowIndex, "AtkSpeed");
            info.MoveSpeed = reader.GetDataFloat(rowIndex, "MoveSpeed");
            info.AtkRange = reader.GetDataFloat(rowIndex, "AtkRange");
            info.AtkCount = reader.GetDataInt(rowIndex, "AtkCount");
            info.CriRate = reader.GetDataFloat(rowIndex, "CriRate");
            info.CriDmgRate = reader.GetDataFloat(rowIndex, "CriDmgRate");
            info.AccuracyRate = reader.GetDataInt(rowIndex, "AccuracyRate");
            info.ResistRate = reader.GetDataInt(rowIndex, "ResistRate");
            info.RecoveryRate = reader.GetDataFloat(rowIndex, "RecoveryRate");
            // The key joins the two numbers with an underscore: vnum 1001 at Transcendence 2 gives
            // "1001_2". A repeated pair makes Add throw.
            HeroTranscendenceDatas.Add(info.vnum + "_" + info.Transcendence, info);
        }
    }

    /// <summary>
    /// Every transcendence row of the hero, in transcendence order.
    /// </summary>
    public CHeroTranscendenceData[] GetHeroTranscendence(int vnum)
    {
        // Scans every row on each call and returns an empty array, never null, when the hero has
        // no rows; level 0 rows are included here.
        return HeroTranscendenceDatas.Values.Where(data => data.vnum == vnum).OrderBy(data => data.Transcendence).ToArray();
    }

    /// <summary>
    /// The rows from transcendence 1 up to transLevel, which add up; null when there is none.
    /// </summary>
    public CHeroTranscendenceData[] GetHeroTranscendenceDatas(int vnum, int transLevel)
    {
        List<CHeroTranscendenceData> datas = new List<CHeroTranscendenceData>();
        // Looks up levels 1 to transLevel one key at a time and skips missing ones. Example: rows
        // for levels 1 and 3 with transLevel 3 give [level 1, level 3]. A level 0 row is never
        // included.
        for (int trans = 1; trans <= transLevel; ++trans)
        {
            string key = vnum + "_" + trans;
            if (HeroTranscendenceDatas.ContainsKey(key))
            {
                datas.Add(HeroTranscendenceDatas[key]);
            }
        }

        // transLevel 0 or less, or a hero with no rows in range, returns null rather than an empty
        // array.
        if (datas.Count == 0)
            return null;

        return datas.ToArray();
    }

    #endregion Hero Transcendence

    #region Hero Costume

    /// <summary>
    /// Loads costume stats keyed by costume id; each costume carries a property and a Name that tie
    /// it to heroes.
    /// </summary>
    protected void Initialize_HeroCostumeDataTable()
    {
        CSVReader reader = LoadTable("herocostumedata");
        HeroCostumeDatas = new Dictionary<int, CHeroCostumeData>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            CHeroCostumeData info = new CHeroCostumeData();
            info.id = reader.GetDataInt(rowIndex, "id");
            info.prop = reader.GetDataEnum<PROPERTY_TYPE>(rowIndex, "prop");
            info.Name = reader.GetData(rowIndex, "Name");
            info.ATK = reader.GetDataInt(rowIndex, "ATK");
            info.DEF = reader.GetDataInt(rowIndex, "DEF");
            info.HP = reader.GetDataInt(rowIndex, "HP");
            info.AtkSpeed = reader.GetDataFloat(rowIndex, "AtkSpeed");
            info.MoveSpeed = reader.GetDataFloat(rowIndex, "MoveSpeed");
            info.AtkRange = reader.GetDataFloat(rowIndex, "AtkRange");
            info.AtkCount = reader.GetDataInt(rowIndex, "AtkCount");
            info.CriRate = reader.GetDataFloat(rowIndex, "CriRate");
            info.CriDmgRate = reader.GetDataFloat(rowIndex, "CriDmgRate");
            info.AccuracyRate = reader.GetDataInt(rowIndex, "AccuracyRate");
            info.ResistRate = reader.GetDataInt(rowIndex, "ResistRate");
            info.RecoveryRate = reader.GetDataFloat(rowIndex, "RecoveryRate");
            // id is the key, so a repeated id makes Add throw and stops the load.
            HeroCostumeDatas.Add(info.id, info);
        }
    }

    /// <summary>
    /// Returns null for an id that herocostumedata does not hold.
    /// </summary>
    public CHeroCostumeData GetHeroCostumeData(int id)
    {
        if (HeroCostumeDatas.ContainsKey(id))
        {
            return HeroCostumeDatas[id];
        }

        return null;
    }

    /// <summary>
    /// The costumes made for the hero of this property and name, in id order.
    /// </summary>
    public List<CHeroCostumeData> GetHeroCostumeDatas(PROPERTY_TYPE prop, string name)
    {
        // Name must match exactly, case included; the result is a new list sorted ascending by id,
        // empty when nothing matches.
        return HeroCostumeDatas.Values.Where(data => data.prop == prop && data.Name == name).OrderBy(data => data.id).ToList();
    }

    #endregion Hero Costume

    #region Hero Mix

    /// <summary>
    /// Loads mix recipes keyed by id and, at the same time, rebuilds the reverse index from a hero
    /// vnum to the ids of the recipes that list it as a material.
    /// </summary>
    protected void Initialize_MixHeroDataTable()
    {
        CSVReader reader = LoadTable("heromixdata");
        MixHeroDatas = new Dictionary<int, CHeroMixData>(reader.ROWS);
        // The reverse index is cleared rather than replaced, so it must already exist; clearing
        // keeps a reload from mixing old recipe ids with new ones.
        lookupMixDataByMaterial.Clear();

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            CHeroMixData info = new CHeroMixData();
            info.id = reader.GetDataInt(rowIndex, "id");
            info.mixGold = reader.GetDataInt(rowIndex, "mixGold");
            // mixHeroVnum and mixHeroStar are kept as raw strings, unlike mixHeroLevel.
            info.mixHeroVnum = reader.GetData(rowIndex, "mixHeroVnum");
            info.mixHeroStar = reader.GetData(rowIndex, "mixHeroStar");
            info.mixHeroLevel = reader.GetDataInt(rowIndex, "mixHeroLevel");
            info.canOverlapMaterial = reader.GetDataBool(rowIndex, "canOverlapMaterial");

            // Up to seven materials; a blank type ends the recipe's list.
            for (int i = 1; i <= 7; ++i)
            {
                // Columns are named by slot, for example "Material3_Type" and "Material3_Index"
                // for the third material.
                string prefix = "Material" + i + "_";
                if (string.IsNullOrEmpty(reader.GetData(rowIndex, prefix + "Type")))
                    break;

                // Slots are read in order, so materialList keeps the slot order of the row.
                CHeroMixMaterial material = new CHeroMixMaterial();
                material.type = reader.GetDataEnum<CHeroMixMaterial.HeroType>(rowIndex, prefix + "Type");
                material.index = reader.GetData(rowIndex, prefix + "Index");
                material.starType = reader.GetDataEnum<CHeroMixMaterial.StarType>(rowIndex, prefix + "StarType");
                material.star = reader.GetDataInt(rowIndex, prefix + "Star");
                material.levelStr = reader.GetData(rowIndex, prefix + "Level");
                material.firstSkill = reader.GetDataInt(rowIndex, prefix + "FirstSkill");
                material.secondSkill = reader.GetDataInt(rowIndex, prefix + "SecondSkill");
                // The material joins the recipe before the reverse index is updated, so every
                // indexed material also belongs to its recipe's list.
                info.materialList.Add(material);

                // A hero named by vnum leads to the recipes it is a material of.
                if (material.type == CHeroMixMaterial.HeroType.ID)
                {
                    int vnum = material.Vnum;
                    if (!lookupMixDataByMaterial.ContainsKey(vnum))
                        lookupMixDataByMaterial.Add(vnum, new List<int>());
                    // The Contains check keeps one copy of a recipe id even when the same hero
                    // fills several slots of that recipe, so FindHeroMixDataByMaterial returns the
                    // recipe once.
                    if (!lookupMixDataByMaterial[vnum].Contains(info.id))
                        lookupMixDataByMaterial[vnum].Add(info.id);
                }
            }

            // A repeated recipe id makes Add throw after the reverse index has already recorded
            // it.
            MixHeroDatas.Add(info.id, info);
        }
    }

    /// <summary>
    /// A found recipe is the table's own object, so a change made by the caller alters the loaded
    /// data.
    /// </summary>
    public CHeroMixData GetHeroMixData(int id)
    {
        if (MixHeroDatas.ContainsKey(id))
        {
            return MixHeroDatas[id];
        }

        // No recipe chosen (id 0): a recipe without materials, as the mix screen's reset reads it.
        return new CHeroMixData { id = id };
    }

    /// <summary>
    /// New array each call, in dictionary enumeration order.
    /// </summary>
    public CHeroMixData[] GetHeroMixDatas()
    {
        return MixHeroDatas.Values.ToArray();
    }

    /// <summary>
    /// The recipes that take the hero as a material; false when there is none.
    /// </summary>
    public bool FindHeroMixDataByMaterial(int vnum, out CHeroMixData[] mixDatas)
    {
        // mixDatas is set before the first return so the out parameter holds null on the false
        // path.
        mixDatas = null;
        if (!lookupMixDataByMaterial.ContainsKey(vnum))
            return false;

        // A list is only created together with the id that fills it, so a present key always
        // brings back at least one recipe.
        mixDatas = lookupMixDataByMaterial[vnum].Select(id => MixHeroDatas[id]).ToArray();
        return mixDatas.Length > 0;
    }

    #endregion Hero Mix

    #region Item Data

    /// <summary>
    /// Loads the item build, level, stat and set tables through CSUtil; all four must be present.
    /// </summary>
    protected void Initialize_ItemDatas()
    {
        GC.Collect();
        Debug.LogWarning("[Initialize_ItemDatas] Load csv file");
        string fileName = AssetBundleManager.Instance().LoadGameData("heroitembuild");
        string levelFileName = AssetBundleManager.Instance().LoadGameData("heroitemlevel");
        string statFileName = AssetBundleManager.Instance().LoadGameData("heroitemstat");
        string setFileName = AssetBundleManager.Instance().LoadGameData("heroitemset");
        if (string.IsNullOrEmpty(fileName))
            throw new Exception("heroitembuild.csv is null");

        if (string.IsNullOrEmpty(levelFileName))
            throw new Exception("heroitemlevel.csv is null");

        if (string.IsNullOrEmpty(statFileName))
            throw new Exception("heroitemstat.csv is null");

        if (string.IsNullOrEmpty(setFileName))
            throw new Exception("heroitemset.csv is null");

        itemBuildDatas = CSUtil.Instance().GetItemBuildDatas(fileName);
        itemLevelInfos = CSUtil.Instance().GetItemInfoDatas(levelFileName);
        // The stat table comes back grouped by name; both a "main" and an "option" group must be
        // present or the indexer throws KeyNotFoundException.
        Dictionary<string, Dictionary<ITEM_STAT, CItemStatInfo>> allStatInfos = CSUtil.Instance().GetItemStatInfo(statFileName);
        mainStatInfos = allStatInfos["main"];
        optionStatInfos = allStatInfos["option"];
        itemSetInfos = CSUtil.Instance().GetItemSetInfo(setFileName);
    }

    /// <summary>
    /// bOption chooses the option stats over the main stats; an unknown stat throws an Exception
    /// naming it instead of returning null.
    /// </summary>
    public CItemStatInfo GetItemStatInfo(ITEM_STAT itemStat, bool bOption = false)
    {
        Dictionary<ITEM_STAT, CItemStatInfo> statInfos = null;
        if (!bOption)
        {
            statInfos = mainStatInfos;
        } else {
            statInfos = optionStatInfos;
        }

        if (statInfos.ContainsKey(itemStat))
        {
            return statInfos[itemStat];
        }

        throw new Exception("[GetItemStatInfo]Error:" + itemStat + " is not found.");
    }

    /// <summary>
    /// Example: value 15 gives "15%" for a PERCENT stat and "15" for an INTEGER stat; any other
    /// Expression gives an empty string. An unknown stat throws through GetItemStatInfo.
    /// </summary>
    public string GetItemValueString2(ITEM_STAT itemStat, int value, bool bOption = false)
    {
        string result = string.Empty;
        CItemStatInfo info = GetItemStatInfo(itemStat, bOption);
        switch (info.Expression)
        {
            case ITEM_EXPRESSION.INTEGER:
                result = value.ToString();
                break;
            case ITEM_EXPRESSION.PERCENT:
                result = value.ToString() + "%";
                break;
        }

        return result;
    }

    /// <summary>
    /// The key is built by CItemInfos.GetKeyString from level, star rate and grade; a combination
    /// with no row throws.
    /// </summary>
    public CItemInfos GetItemLevelInfo(int level, int starRate, ITEM_GRADE grade)
    {
        string keyString = CItemInfos.GetKeyString(level, starRate, grade);
        if (itemLevelInfos.ContainsKey(keyString))
        {
            return itemLevelInfos[keyString];
        }

        throw new Exception("[GetItemLevelInfo]item level info not found(Level:" + level + " StarRate:" + starRate + " Grade:" + grade);
    }

    /// <summary>
    /// Keyed by grade and level through CItemBuildData.GetKeyString; a missing pair throws.
    /// </summary>
    public CItemBuildData GetItemBuildData(ITEM_GRADE grade, int level)
    {
        string keyString = CItemBuildData.GetKeyString(grade, level);
        if (itemBuildDatas.ContainsKey(keyString))
        {
            return itemBuildDatas[keyString];
        }

        throw new Exception("[GetItemBuildData]item build data not found(Level:" + level + " Grade:" + grade);
    }

    /// <summary>
    /// Collects the stats whose availType includes itemType, in dictionary enumeration order,
    /// taking StatType from each info rather than from the key.
    /// </summary>
    public ITEM_STAT[] GetAvailableItemStatInfo(ITEM_TYPE itemType, bool bOption)
    {
        Dictionary<ITEM_STAT, CItemStatInfo> statInfo = null;
        if (!bOption)
        {
            statInfo = mainStatInfos;
        } else {
            statInfo = optionStatInfos;
        }

        List<ITEM_STAT> availList = new List<ITEM_STAT>();
        foreach (KeyValuePair<ITEM_STAT, CItemStatInfo> pair in statInfo)
        {
            if (pair.Value.availType.Contains(itemType))
            {
                availList.Add(pair.Value.StatType);
            }
        }

        return availList.ToArray();
    }

    /// <summary>
    /// Throws, through GetItemLevelInfo, when the level, star rate and grade have no row.
    /// </summary>
    public int GetItemMaxExp(int level, int starRate, ITEM_GRADE grade)
    {
        return GetItemLevelInfo(level, starRate, grade).NextEXP;
    }

    /// <summary>
    /// Returns null for a set type without a row, which GetItemSetCompletes skips.
    /// </summary>
    public CItemSetInfo GetItemSetInfo(ITEM_SET setType)
    {
        if (itemSetInfos.ContainsKey(setType))
        {
            return itemSetInfos[setType];
        }

        return null;
    }

    /// <summary>
    /// One entry per full set among the worn items: SetForm items of a set make one. For example
    /// five items of a SetForm 2 set give two entries.
    /// </summary>
    public CItemSetInfo[] GetItemSetCompletes(ITEM_SET[] itemSets)
    {
        List<CItemSetInfo> completes = new List<CItemSetInfo>();
        // Distinct makes each set type counted once, while Count below counts its items over the
        // whole array.
        foreach (ITEM_SET setType in itemSets.Distinct())
        {
            CItemSetInfo info = GetItemSetInfo(setType);
            // Unknown sets and sets with SetForm 0 or less give no entries, which also keeps the
            // division below from dividing by zero.
            if (info == null || info.SetForm <= 0)
                continue;

            // Integer division drops leftover items: three items of a SetForm 2 set make one
            // entry.
            int count = itemSets.Count(set => set == setType) / info.SetForm;
            for (int i = 0; i < count; ++i)
            {
                completes.Add(info);
            }
        }

        return completes.ToArray();
    }

    #endregion Item Data

    #region item percent data

    /// <summary>
    /// Loads rows of per-value weights keyed by id: six star values, five grade values and ten stat
    /// values.
    /// </summary>
    protected void Initialize_ItemPerData()
    {
        CSVReader reader = LoadTable("itemperdata");
        itemPerDatas = new Dictionary<int, CItemPerData>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            CItemPerData info = new CItemPerData();
            info.id = reader.GetDataInt(rowIndex, "id");
            // Columns named StarPerValueN are stored in fields spelled StarPerVelueN.
            info.StarPerVelue1 = reader.GetDataInt(rowIndex, "StarPerValue1");
            info.StarPerVelue2 = reader.GetDataInt(rowIndex, "StarPerValue2");
            info.StarPerVelue3 = reader.GetDataInt(rowIndex, "StarPerValue3");
            info.StarPerVelue4 = reader.GetDataInt(rowIndex, "StarPerValue4");
            info.StarPerVelue5 = reader.GetDataInt(rowIndex, "StarPerValue5");
            info.StarPerVelue6 = reader.GetDataInt(rowIndex, "StarPerValue6");
            info.NORMALPerValue = reader.GetDataInt(rowIndex, "NORMALPerValue");
            info.MAGICPerValue = reader.GetDataInt(rowIndex, "MAGICPerValue");
            info.RAREPerValue = reader.GetDataInt(rowIndex, "RAREPerValue");
            info.HEROICPerValue = reader.GetDataInt(rowIndex, "HEROICPerValue");
            info.LEGENDPerValue = reader.GetDataInt(rowIndex, "LEGENDPerValue");
            info.ATKPerValue = reader.GetDataInt(rowIndex, "ATKPerValue");
            info.DEFPerValue = reader.GetDataInt(rowIndex, "DEFPerValue");
            info.HPPerValue = reader.GetDataInt(rowIndex, "HPPerValue");
            info.CriRatePerValue = reader.GetDataInt(rowIndex, "CriRatePerValue");
            info.CriDmgPerValue = reader.GetDataInt(rowIndex, "CriDmgPerValue");
            info.RecoveryPerValue = reader.GetDataInt(rowIndex, "RecoveryPerValue");
            info.IgnoreDefPerValue = reader.GetDataInt(rowIndex, "IgnoreDefPerValue");
            info.STUNPerValue = reader.GetDataInt(rowIndex, "STUNPerValue");
            info.AtkSpeedPerValue = reader.GetDataInt(rowIndex, "AtkSpeedPerValue");
            info.PropertyPerValue = reader.GetDataInt(rowIndex, "PropertyPerValue");
            // id is the key, so a repeated id makes Add throw and stops the load.
            itemPerDatas.Add(info.id, info);
        }
    }

    /// <summary>
    /// An unknown id throws an Exception rather than returning null.
    /// </summary>
    public CItemPerData GetItemPerData(int id)
    {
        if (itemPerDatas.ContainsKey(id))
        {
            return itemPerDatas[id];
        }

        throw new Exception("[GetItemPerData] Not found id = " + id);
    }

    /// <summary>
    /// New array each call, in dictionary enumeration order.
    /// </summary>
    public CItemPerData[] GetItemPerDatas()
    {
        return itemPerDatas.Values.ToArray();
    }

    #endregion item percent data

    #region KaKao Invitable Reward

    /// <summary>
    /// Loads invite rewards keyed by the count column, each with a reward type and two values.
    /// </summary>
    protected void Initialize_KaKaoInvitableRewardTable()
    {
        CSVReader reader = LoadTable("kakaoinvitablereward");
        invitableReward = new Dictionary<int, CKaKaoInvitableReward>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            CKaKaoInvitableReward info = new CKaKaoInvitableReward();
            info.count = reader.GetDataInt(rowIndex, "count");
            info.rewardType = reader.GetDataEnum<REWARD_TYPE>(rowIndex, "rewardType");
            info.value0 = reader.GetDataInt(rowIndex, "value0");
            info.value1 = reader.GetDataInt(rowIndex, "value1");
            // count is the key, so a repeated count makes Add throw and stops the load.
            invitableReward.Add(info.count, info);
        }
    }

    #endregion KaKao Invitable Reward

    #region Max Level Reward

    /// <summary>
    /// Loads the cash reward for reaching max level, keyed by star rate.
    /// </summary>
    protected void Initialize_MaxLevelRewardDataTable()
    {
        CSVReader reader = LoadTable("maxlevelreward");
        maxLevelRewardDatas = new Dictionary<int, CMaxLevelRewardData>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            CMaxLevelRewardData info = new CMaxLevelRewardData();
            info.starRate = reader.GetDataInt(rowIndex, "starRate");
            info.rewardCash = reader.GetDataInt(rowIndex, "rewardCash");
            maxLevelRewardDatas.Add(info.starRate, info);
        }
    }

    /// <summary>
    /// Cash given to a hero of the star rate reaching its max level; 0 when the star has none.
    /// </summary>
    public int GetMaxLevelReward(int starRate)
    {
        // A star rate with no row gives 0.
        if (maxLevelRewardDatas.ContainsKey(starRate))
        {
            return maxLevelRewardDatas[starRate].rewardCash;
        }

        return 0;
    }

    /// <summary>
    /// Adds up the reward of each character's star_rate. Example: three characters at stars 5, 5
    /// and 6, with rewards 100 for star 5 and 300 for star 6, give 500. An empty list gives 0.
    /// </summary>
    public int GetMaxLevelTotalReward(List<CharacterInformation> charInfos)
    {
        int total = 0;
        foreach (CharacterInformation charInfo in charInfos)
        {
            total += GetMaxLevelReward(charInfo.star_rate);
        }

        return total;
    }

    #endregion Max Level Reward

    #region Mileage

    /// <summary>
    /// Loads mileage rewards into a list in row order; being a list, repeated ids are all kept.
    /// </summary>
    protected void Initialize_MileageDatataTable()
    {
        CSVReader reader = LoadTable("mileagedata");
        MileageDatas = new List<MileageData>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            MileageData info = new MileageData();
            info.id = reader.GetDataInt(rowIndex, "id");
            // Each row has a grade, six reward slots of a type and two string values, and a
            // PerValue.
            info.Grade = reader.GetDataEnum<MileageData.REWARD_GRADE>(rowIndex, "Grade");
            info.reward_0_type = reader.GetDataEnum<REWARD_TYPE>(rowIndex, "Reward_0_Type");
            info.reward_0_value_0 = reader.GetData(rowIndex, "Reward_0_Value_0");
            info.reward_0_value_1 = reader.GetData(rowIndex, "Reward_0_Value_1");
            info.reward_1_type = reader.GetDataEnum<REWARD_TYPE>(rowIndex, "Reward_1_Type");
            info.reward_1_value_0 = reader.GetData(rowIndex, "Reward_1_Value_0");
            info.reward_1_value_1 = reader.GetData(rowIndex, "Reward_1_Value_1");
            info.reward_2_type = reader.GetDataEnum<REWARD_TYPE>(rowIndex, "Reward_2_Type");
            info.reward_2_value_0 = reader.GetData(rowIndex, "Reward_2_Value_0");
            info.reward_2_value_1 = reader.GetData(rowIndex, "Reward_2_Value_1");
            info.reward_3_type = reader.GetDataEnum<REWARD_TYPE>(rowIndex, "Reward_3_Type");
            info.reward_3_value_0 = reader.GetData(rowIndex, "Reward_3_Value_0");
            info.reward_3_value_1 = reader.GetData(rowIndex, "Reward_3_Value_1");
            info.reward_4_type = reader.GetDataEnum<REWARD_TYPE>(rowIndex, "Reward_4_Type");
            info.reward_4_value_0 = reader.GetData(rowIndex, "Reward_4_Value_0");
            info.reward_4_value_1 = reader.GetData(rowIndex, "Reward_4_Value_1");
            info.reward_5_type = reader.GetDataEnum<REWARD_TYPE>(rowIndex, "Reward_5_Type");
            info.reward_5_value_0 = reader.GetData(rowIndex, "Reward_5_Value_0");
            info.reward_5_value_1 = reader.GetData(rowIndex, "Reward_5_Value_1");
            info.PerValue = reader.GetDataInt(rowIndex, "PerValue");
            MileageDatas.Add(info);
        }
    }

    /// <summary>
    /// Returns the rows of the grade in table row order, as a new array that is empty when none
    /// match.
    /// </summary>
    public MileageData[] GetMileageDataReward(MileageData.REWARD_GRADE grade)
    {
        return MileageDatas.Where(data => data.Grade == grade).ToArray();
    }

    #endregion Mileage

	/// <summary>
	/// Builds one monster from a slot's columns; vnum 0 marks an empty slot and gives null, as does
	/// any FormatException while parsing.
	/// </summary>
	private SMonsterInfo GetStringToMonsterInfo(int vnum, int level, SMonsterInfo.MonsterType mob_type,
		string skills, string stats, float Direction, bool keyMob, float add_scale, int AI, int place) {
		if (vnum == 0)
			return null;

		SMonsterInfo info = new SMonsterInfo();
		try {
			info.No = vnum;
			info.Level = level;
			info.monsterType = mob_type;
			info.Direction = Direction;
			info.bKeyMob = keyMob;
			info.additional_scale = add_scale;

			info.ai_index = AI;
			info.PLACE = place;

			//스킬 파싱.
			skills = skills.Trim();
			// Skill entries are separated by '/' and each is "id:cooltime[:level[:[k=v|k=v]]]".
			// Example: "1001:5.5:2:[a=1|b=2]/1002:3" gives skill 1001 at level 2 with two props,
			// and skill 1002 at level 1 with none.
			if (!string.IsNullOrEmpty(skills)) {
				// RemoveEmptyEntries drops blanks from a doubled or trailing '/', so "1001:5/"
				// gives one entry and all four arrays are sized to that count.
				string[] array_skills = skills.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				info.usedSkills = new int[array_skills.Length];
				info.usedSkillCooltime = new float[array_skills.Length];
				info.usedSkillLevel = new int[array_skills.Length];
				info.usedSkillPropValues = new List<KeyValuePair<string, string>>[array_skills.Length];

				int index = 0;
				// parsing
				foreach (string skill in array_skills) {
					// Every entry needs at least an id and a cooltime; a value that is not a
					// number throws FormatException, which turns the whole monster into null.
					string[] array_skill = skill.Split(new char[] { ':' });
					info.usedSkills[index] = int.Parse(array_skill[0]);
					info.usedSkillCooltime[index] = float.Parse(array_skill[1]);
					// A missing level means level 1.
					if (array_skill.Length > 2)
						info.usedSkillLevel[index] = int.Parse(array_skill[2]);
					else
						info.usedSkillLevel[index] = 1;

					// add prop
					if (array_skill.Length > 3) {
						// usedSkillPropValues stays null at the index of a skill without a fourth
						// part.
						info.usedSkillPropValues[index] = new List<KeyValuePair<string, string>>();
						// Only brackets at the ends are trimmed; the pairs inside are split on '|'
						// and then on '=', so keys and values cannot contain ':', '/', '|' or '='.
						string arg = array_skill[3].Trim(new char[] { '[', ']' });
						string[] prop_args = arg.Split('|');
						foreach (string prop_arg in prop_args) {
							string[] args = prop_arg.Split('=');
							info.usedSkillPropValues[index].Add(new KeyValuePair<string, string>(args[0], args[1]));
						}
					}
					index++;
				}
			}

			// 추가 능력 파싱.
			stats = stats.Trim();
			if (!string.IsNullOrEmpty(stats)) {
				// Stats use "Name:value" entries separated by '/'; addAbilities stays null when
				// the stats column is blank.
				string[] array_stats = stats.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				info.addAbilities = new List<KeyValuePair<SMonsterInfo.AdditionalAbility, float>>();
				foreach (string stat in array_stats) {
					string[] array_stat = stat.Split(new char[] { ':' });

					string abilityName = array_stat[0];
					string abilityValue = array_stat[1];

					bool bResult = false;
					// The name match ignores case, and so does Enum.Parse below.
					foreach (string name in Enum.GetNames(typeof(SMonsterInfo.AdditionalAbility))) {
						if (name.ToLower() == abilityName.ToLower()) {
							bResult = true;
							break;
						}
					}

					// A name that matches no AdditionalAbility is dropped without a log, and the
					// other entries are still read.
					if (bResult) {
						SMonsterInfo.AdditionalAbility ability = (SMonsterInfo.AdditionalAbility)Enum.Parse(typeof(SMonsterInfo.AdditionalAbility), abilityName, true);
						// A value that is not a number throws FormatException, which makes the
						// whole monster null rather than dropping only this stat.
						float value = float.Parse(abilityValue);

						KeyValuePair<SMonsterInfo.AdditionalAbility, float> stat_pair = new KeyValuePair<SMonsterInfo.AdditionalAbility, float>(ability, value);
						info.addAbilities.Add(stat_pair);
					}
				}
			}

		}
		catch (FormatException e) {
			// The FormatException is logged as a warning and the monster is returned as null,
			// which the mob loader then treats as an empty slot.
			Debug.LogWarning(e.ToString());
			return null;
		}

		return info;
	}

	/// <summary>
	/// Loads mob groups keyed by No, each a list of five slots; unlike most loaders here, a missing
	/// file or a null reader returns without loading and without an exception.
	/// </summary>
	public void Initialize_MobDataTable() {

		GC.Collect();
		Debug.LogWarning("[Initialize_MobDataTable] Load csv file");
		// mob.csv를 로드
		string fileName = AssetBundleManager.Instance().LoadGameData("mob_table");
		if (!string.IsNullOrEmpty(fileName))
		{
			CSVReader reader = CSVReader.LoadCSV(fileName, true);
			if (reader == null)
				return;

			// dic 생성.
			monsterInfos = new Dictionary<int, List<SMonsterInfo>>(reader.ROWS);
			// monsterInfos has just been replaced, so a failure later in the loop leaves only the
			// rows read so far.
			for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex) {
				try {
					int No = int.Parse(reader[rowIndex, "No"]);
					string zone_info = reader[rowIndex, "Zone_Info"];
					// Zone_Info must split on '_' into at least three parts; the second is the
					// world and the third a number. An ADVENT row whose number is 900000 or more
					// is left out.
					string[] args = zone_info.Split('_');
					string world = args[1];
					string key_num = args[2];
					// A number that int.Parse cannot read throws FormatException, which the row's
					// handler logs before going on to the next row.
					if (world == "ADVENT" && int.Parse(key_num) >= 900000)
						continue;

					// A duplicate No is logged and skipped, as the other tables in this file
					// log duplicates and keep going.
					if (monsterInfos.ContainsKey(No)) {
						Debug.LogError("mob_table.csv ID:" + No + " is duplicated");
						continue;
					}

					// The list always gets five entries, null for empty slots, so index i stays
					// tied to the Monster_(i+1) columns.
					List<SMonsterInfo> infos = new List<SMonsterInfo>(5);
					// 보스가 최대 5마리.
					for (int index = 1; index <= 5; index++) {
						// Column names are built per slot, for example "Monster_2_Skills" for the
						// second monster.
						string prefix_No = "Monster_" + index + "_No";
						string prefix_Level = "Monster_" + index + "_Level";
						string prefix_mobType = "Monster_" + index + "_MobType";
						string prefix_skill = "Monster_" + index + "_Skills";
						string prefix_stat = "Monster_" + index + "_Stats";
						string prefix_dir = "Monster_" + index + "_Dir";
						string prefix_keyMob = "Monster_" + index + "_KeyMob";
						string prefix_scale = "Monster_" + index + "_Scale";

						string prefix_ai = "Monster_" + index + "_AI";
						string prefix_place_num = "Monster_" + index + "_Place";

						int mob_vNum = reader.GetDataInt(rowIndex, prefix_No);
						int mon_level = reader.GetDataInt(rowIndex, prefix_Level);
						SMonsterInfo.MonsterType mobType = reader.GetDataEnum<SMonsterInfo.MonsterType>(rowIndex, prefix_mobType);
						string skill_args = reader[rowIndex, prefix_skill];
						string stat_args = reader[rowIndex, prefix_stat];
						float direction = reader.GetDataFloat(rowIndex, prefix_dir);
						bool keyMob = reader.GetDataBool(rowIndex, prefix_keyMob);
						float add_scale = reader.GetDataFloat(rowIndex, prefix_scale);

						// Example: slot 3 with a Place of 0 ends up with place 3.
						int AI = reader.GetDataInt(rowIndex, prefix_ai);
						int place = reader.GetDataInt(rowIndex, prefix_place_num); // 0 비어있으면 자기 자신(일반몬스터)

                        if (place == 0)
                            place = index;  // 그룹몹으로 만들어주자.

						// A null from GetStringToMonsterInfo still takes its slot in the list.
						infos.Add(GetStringToMonsterInfo(mob_vNum, mon_level, mobType, skill_args, 
							stat_args, direction, keyMob, add_scale, AI, place));
					}

					// A row whose five slots are all null is not stored, so GetMonsterInfos
					// returns null for its No.
					int validCount = 0;
					for (int j = 0; j < infos.Count; j++) {
						if (infos[j] != null)
						    validCount++;
					}

					if (validCount == 0)
					    continue;

					monsterInfos.Add(No, infos);
				}
				catch (FormatException e) {
					// The row index is appended to the log; the row is skipped and the loop goes
					// on.
					Debug.Log(e.ToString() + " Line: " + rowIndex);
				}
			}
		}
	}

	/// <summary>
	/// Returns null for an unknown ID; otherwise a new list with a Clone of each slot that is
	/// non-null with a non-zero No, so it can hold fewer than five entries.
	/// </summary>
	public List<SMonsterInfo> GetMonsterInfos(int ID) {
		if (!monsterInfos.ContainsKey(ID))
			return null;
		
		List<SMonsterInfo> new_data = new List<SMonsterInfo>(5);
		List<SMonsterInfo> data = monsterInfos[ID];
		foreach (SMonsterInfo info in data) {
			if (info != null && info.No != 0) {
				new_data.Add(info.Clone());
			}
		}

		return new_data;
	}

    /// <summary>
    /// Walks zones 1 to GetZoneCount and each wave of a zone, gathering the monsters of every wave
    /// in zone and wave order.
    /// </summary>
    public List<SMonsterInfo> GetMonsterInfosForStage(WORLD_TYPE world, DUNGEON_DIFFICULTY difficulty, int Act, int Stage)
    {
        List<SMonsterInfo> returnList = new List<SMonsterInfo>();

        int zoneMaxCnt = GetZoneCount(world, Act, Stage, difficulty);
        for (int zoneId = 1; zoneId <= zoneMaxCnt; zoneId++)
        {
            SWaveInfo[] waveInfo = GetWaveData(world, Act, Stage, zoneId, difficulty);
            for (int i = 0; i < waveInfo.Length; ++i)
            {
                // Every waveNo must be a loaded mob group: GetMonsterInfos returns null otherwise,
                // and AddRange(null) throws ArgumentNullException.
                List<SMonsterInfo> tempMobInfos = GetMonsterInfos(waveInfo[i].waveNo);
                returnList.AddRange(tempMobInfos);
            }
        }

        return returnList;
    }

    /// <summary>
    /// For each non-null monster, looks up its stats by No, Level and boss flag, then clears
    /// loaded_prefab and stores a Clone of those stats; a monster whose lookup returns null is left
    /// unchanged.
    /// </summary>
    public void LoadPrefabs(SMonsterInfo[] monsterInfos)
    {
        for (int i = 0; i < monsterInfos.Length; i++)
        {
            SMonsterInfo monsterInfo = monsterInfos[i];
            if (monsterInfo == null)
                continue;

            // Only MonsterType.Boss counts as a boss; every other type passes false.
            bool isBoss = monsterInfo.monsterType == SMonsterInfo.MonsterType.Boss ? true : false;

            CharacterStatInfo characterInfo = GetCharacterInfo(0, monsterInfo.No, monsterInfo.Level, isBoss);
            if (characterInfo != null)
            {
                monsterInfo.loaded_prefab = null;
                monsterInfo.statInfo = CharacterStatInfo.Clone(characterInfo);
            }
        }
    }

    #region quest_shortcut_Data

    /// <summary>
    /// Loads quests keyed by id; a missing file throws, while a row that raises FormatException is
    /// logged and skipped, and a repeated id keeps the first row.
    /// </summary>
    public void Initialize_QuestDataTable()
    {
        GC.Collect();
        Debug.LogWarning("[Initialize_QuestDataTable] Load csv file");
        string fileName = AssetBundleManager.Instance().LoadGameData("quest_data");

        if (string.IsNullOrEmpty(fileName))
            throw new Exception("quest_data.csv is null");

        CSVReader reader = CSVReader.LoadCSV(fileName, true);
        questDatas = new Dictionary<int, CQuestData>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            try
            {
                CQuestData info = new CQuestData();
                info.id = reader.GetDataInt(rowIndex, "id");
                info.category = reader.GetDataEnum<QUEST_CATEGORY>(rowIndex, "category");
                info.type = reader.GetDataEnum<QUEST_TYPE>(rowIndex, "type");
                info.require_type = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(rowIndex, "require_type");
                info.shortcut_type = reader.GetDataEnum<QUEST_SHORTCUT>(rowIndex, "shortcut_type");
                // require_type_id holds one id or several separated by '/', turned into an array
                // by Convert_ids.
                info.require_type_ids = Convert_ids(reader.GetData(rowIndex, "require_type_id"));
                info.require_cnt = reader.GetDataInt(rowIndex, "require_cnt");
                info.add_trigger = reader.GetDataEnum<QUEST_ADD_TRIGGER>(rowIndex, "add_trigger");
                info.add_trigger_value = reader.GetData(rowIndex, "add_trigger_value");

                info.reward_0_type = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(rowIndex, "reward_0_type");
                info.reward_0_value_0 = reader.GetData(rowIndex, "reward_0_value_0");
                info.reward_0_value_1 = reader.GetData(rowIndex, "reward_0_value_1");
                info.reward_1_type = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(rowIndex, "reward_1_type");
                info.reward_1_value_0 = reader.GetData(rowIndex, "reward_1_value_0");
                info.reward_1_value_1 = reader.GetData(rowIndex, "reward_1_value_1");
                info.reward_2_type = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(rowIndex, "reward_2_type");
                info.reward_2_value_0 = reader.GetData(rowIndex, "reward_2_value_0");
                info.reward_2_value_1 = reader.GetData(rowIndex, "reward_2_value_1");
                

                // A repeated id is only logged, so the quest defined first wins.
                if (!questDatas.ContainsKey(info.id))
                {
                    questDatas.Add(info.id, info);
                }
                else
                {
                    Debug.Log("[Initialize_QuestDataTable] Duplicate key (Quest id:" + info.id + ")");
                }
            }
            catch (FormatException e)
            {
                Debug.LogError(e.ToString());
            }
        }

    }

    /// <summary>
    /// Examples: "0" gives [0], "12" gives [12] and "3/5/7" gives [3, 5, 7]. An empty part, as in
    /// "3//5" or a blank column, throws FormatException, which the quest loader catches by skipping
    /// the row.
    /// </summary>
    protected int[] Convert_ids(string ids)
    {
        if (ids == "0")
            return new int[1] { 0 };

        List<int> list = new List<int>();
        if (ids.Contains("/"))
        {
            string[] split_ids = ids.Split('/');
            foreach (string id in split_ids)
            {
                list.Add(int.Parse(id));
            }
        }
        else
        {
            list.Add(int.Parse(ids));
        }

        return list.ToArray();
    }

    /// <summary>
    /// Copies the quests into a new array in dictionary enumeration order.
    /// </summary>
    public CQuestData[] GetQuestDatas()
    {
        List<CQuestData> datas = new List<CQuestData>();
        foreach (KeyValuePair<int, CQuestData> pair in questDatas)
        {
            datas.Add(pair.Value);
        }

        return datas.ToArray();
    }

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public CQuestData GetQuestData(int id)
    {
        if (!questDatas.ContainsKey(id))
            return null;

        return questDatas[id];
    }

    #endregion quest_shortcut

    #region Rune Data

    /// <summary>
    /// Loads the rune build, level and stat tables through CSUtil; all three must be present.
    /// </summary>
    protected void Initialize_RuneDatas()
    {
        GC.Collect();
        Debug.LogWarning("[Initialize_RuneDatas] Load csv file");
        string fileName = AssetBundleManager.Instance().LoadGameData("herorunebuild");
        string levelFileName = AssetBundleManager.Instance().LoadGameData("herorunelevel");
        string statFileName = AssetBundleManager.Instance().LoadGameData("herorunestat");
        if (string.IsNullOrEmpty(fileName))
            throw new Exception("herorunebuild.csv is null");

        if (string.IsNullOrEmpty(levelFileName))
            throw new Exception("herorunelevel.csv is null");

        if (string.IsNullOrEmpty(statFileName))
            throw new Exception("herorunestat.csv is null");

        runeBuildDatas = CSUtil.Instance().GetRuneBuildDatas(fileName);
        runeLevelInfos = CSUtil.Instance().GetRuneInfoDatas(levelFileName);
        // Both a "main" and an "option" group must be present or the indexer throws
        // KeyNotFoundException.
        Dictionary<string, Dictionary<RUNE_STAT, CRuneStatInfo>> allStatInfos = CSUtil.Instance().GetRuneStatInfo(statFileName);
        mainRuneStatInfos = allStatInfos["main"];
        optionRuneStatInfos = allStatInfos["option"];
    }

    /// <summary>
    /// bOption chooses the option rune stats; an unknown stat throws an Exception naming it.
    /// </summary>
    public CRuneStatInfo GetRuneStatInfo(RUNE_STAT runeStat, bool bOption = false)
    {
        Dictionary<RUNE_STAT, CRuneStatInfo> statInfos = null;
        if( !bOption)
        {
            statInfos = mainRuneStatInfos;
        } else {
            statInfos = optionRuneStatInfos;
        }

        if (statInfos.ContainsKey(runeStat))
        {
            return statInfos[runeStat];
        }

        throw new Exception("[GetRuneStatInfo]Error:" + runeStat + " is not found.");
    }

    /// <summary>
    /// Indexes the dictionary directly instead of going through GetRuneStatInfo, so an unknown stat
    /// throws KeyNotFoundException. Example: value 8 gives "8%" for PERCENT and "8" for INTEGER;
    /// any other Expression gives an empty string.
    /// </summary>
    public string GetRuneValueString(RUNE_STAT runeStat , int value, bool bOption=false)
    {
        Dictionary<RUNE_STAT, CRuneStatInfo> statInfos = null;
        if (!bOption)
        {
            statInfos = mainRuneStatInfos;
        }
        else
        {
            statInfos = optionRuneStatInfos;
        }

        string result = string.Empty;
        CRuneStatInfo info = statInfos[runeStat];
        switch (info.Expression)
        { 
            case RUNE_EXPRESSION.INTEGER:
                result = value.ToString();
                break;
            case RUNE_EXPRESSION.PERCENT:
                result = value.ToString() + "%";
                break;
        }

        return result;
    }

    /// <summary>
    /// The method takes grade first, while CRuneInfos.GetKeyString takes level first; a missing
    /// combination throws.
    /// </summary>
    public CRuneInfos GetRuneLevelInfo(RUNE_GRADE grade, int level)
    {
        string keyString = CRuneInfos.GetKeyString(level, grade);
        if (runeLevelInfos.ContainsKey(keyString))
        {
            return runeLevelInfos[keyString];
        }

        throw new Exception("[GetRuneLevelInfo]rune level info not found(Level:" + level + " Grade:" + grade );
    }

    /// <summary>
    /// Keyed by grade and level through CRuneBuildData.GetKeyString; a missing pair throws.
    /// </summary>
    public CRuneBuildData GetRuneBuildData( RUNE_GRADE grade, int level)
    {
        string keyString = CRuneBuildData.GetKeyString(grade, level);
        if (runeBuildDatas.ContainsKey(keyString))
        {
            return runeBuildDatas[keyString];
        }

        throw new Exception("[GetRuneBuildData]rune build data not found(Level:" + level + " Grade:" + grade );
    }

    /// <summary>
    /// Collects rune stats whose availType includes the given rune type, in dictionary enumeration
    /// order.
    /// </summary>
    public RUNE_STAT[] GetAvailableRuneStatInfo(RUNE_TYPE itemType, bool bOption )
    {
        Dictionary<RUNE_STAT, CRuneStatInfo> statInfo = null;
        if (!bOption)
        {
            statInfo = mainRuneStatInfos;
        }else
        {
            statInfo = optionRuneStatInfos;
        }

        List<RUNE_STAT> availList = new List<RUNE_STAT>();
        foreach (KeyValuePair<RUNE_STAT, CRuneStatInfo> pair in statInfo)
        {
            if (pair.Value.availType.Contains(itemType))
            {
                availList.Add(pair.Value.StatType);
            }
        }

        return availList.ToArray();

    }

    /// <summary>
    /// Throws, through GetRuneLevelInfo, when the grade and level have no row.
    /// </summary>
    public int GetRuneMaxExp( RUNE_GRADE grade, int level)
    {   
        return GetRuneLevelInfo(grade, level).NextEXP;
    }

    #endregion Rune Data

    #region rune percent data
    /// <summary>
    /// Loads rune weights keyed by id; a missing file throws and a repeated id makes Add throw.
    /// </summary>
    protected void Initialize_RunePerData()
    {
        GC.Collect();
        Debug.LogWarning("[Initialize_RunePerData] Load csv file");
        string fileName = AssetBundleManager.Instance().LoadGameData("runeperdata");

        if (string.IsNullOrEmpty(fileName))
            throw new System.Exception("runeperdata.csv is null");

        CSVReader reader = CSVReader.LoadCSV(fileName, true);
        runePerDatas = new Dictionary<int, CRunePerData>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            CRunePerData info = new CRunePerData();
            info.id = reader.GetDataInt(rowIndex, "id");
            info.NORMALPerValue = reader.GetDataInt(rowIndex, "NORMALPerValue");
            info.MAGICPerValue = reader.GetDataInt(rowIndex, "MAGICPerValue");
            info.RAREPerValue = reader.GetDataInt(rowIndex, "RAREPerValue");
            info.HEROICPerValue = reader.GetDataInt(rowIndex, "HEROICPerValue");
            info.LEGENDPerValue = reader.GetDataInt(rowIndex, "LEGENDPerValue");
            // Eleven rune columns named RuneNValue are stored in fields named RuneNPerValue.
            info.Rune1PerValue = reader.GetDataInt(rowIndex, "Rune1Value");
            info.Rune2PerValue = reader.GetDataInt(rowIndex, "Rune2Value");
            info.Rune3PerValue = reader.GetDataInt(rowIndex, "Rune3Value");
            info.Rune4PerValue = reader.GetDataInt(rowIndex, "Rune4Value");
            info.Rune5PerValue = reader.GetDataInt(rowIndex, "Rune5Value");
            info.Rune6PerValue = reader.GetDataInt(rowIndex, "Rune6Value");
            info.Rune7PerValue = reader.GetDataInt(rowIndex, "Rune7Value");
            info.Rune8PerValue = reader.GetDataInt(rowIndex, "Rune8Value");
            info.Rune9PerValue = reader.GetDataInt(rowIndex, "Rune9Value");
            info.Rune10PerValue = reader.GetDataInt(rowIndex, "Rune10Value");
            info.Rune11PerValue = reader.GetDataInt(rowIndex, "Rune11Value");
            runePerDatas.Add(info.id, info);
        }
    }

    /// <summary>
    /// An unknown id throws an Exception rather than returning null.
    /// </summary>
    public CRunePerData GetRunePerData(int id)
    {

        if (runePerDatas.ContainsKey(id))
        {
            return runePerDatas[id];
        }

        throw new Exception("[GetItemPerData] Not found id = " + id);
    }

    #endregion rune percent data


    /// <summary>
    /// New array each call, in dictionary enumeration order.
    /// </summary>
    public CRunePerData[] GetRunePerDatas() {
        return runePerDatas.Values.ToArray();
    }

    #region Scenario Time
    /// <summary>
    /// Groups scenario clips by a key of world, difficulty, act, stage and scene type; a missing
    /// file returns without loading.
    /// </summary>
    public void Initialize_Scenario() {
        GC.Collect();

        // scenario.csv를 로드
        Debug.LogWarning("[Initialize_Scenario] Load csv file");
        string fileName = AssetBundleManager.Instance().LoadGameData("scenario_new");
        if (!string.IsNullOrEmpty(fileName)) {
            CSVReader reader = CSVReader.LoadCSV(fileName, true);
            scenarioClips = new Dictionary<string, List<CScenarioClipData>>(reader.ROWS);
            for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex) {
                CScenarioClipData data = new CScenarioClipData();
                data.World = reader.GetDataEnum<WORLD_TYPE>(rowIndex, "World");
                data.Difficulty = reader.GetDataEnum<DUNGEON_DIFFICULTY>(rowIndex, "Difficulty");
                data.Act = reader.GetDataInt(rowIndex, "Act");
                data.Stage = reader.GetDataInt(rowIndex, "Stage");
                data.SceneType = reader.GetDataEnum<CScenarioClipData.SCENE_TYPE>(rowIndex, "SceneType");
                // A SceneType that parses to NONE throws and ends the load, with scenarioClips
                // holding only the rows before it.
                if (data.SceneType == CScenarioClipData.SCENE_TYPE.NONE)
                    throw new Exception("[Scenario]Unknown scenario SceneType " + reader[rowIndex, "SceneType"] + 
                        "(World:" + data.World + ", Stage:" + data.Stage + " SceneType:" + data.SceneType + " Difficulty:" + data.Difficulty);

                data.MainValue = reader.GetDataEnum<CScenarioClipData.SCENE_FUNC>(rowIndex, "MainValue");
                // A MainValue of NONE is also fatal to the load, with the same partial result.
                if (data.MainValue == CScenarioClipData.SCENE_FUNC.NONE)
                    throw new Exception("[Scenario]Unknown scenario MainValue " + reader[rowIndex, "MainValue"] +
                        "(World:" + data.World + " Act:"+data.Act + " Stage:" + data.Stage + " SceneType:" + data.SceneType + " Difficulty:" + data.Difficulty);

                data.Identity = reader[rowIndex, "Identity"];
                data.SubValue01 = reader[rowIndex, "SubValue01"];
                data.SubValue02 = reader[rowIndex, "SubValue02"];
                data.SubValue03 = reader[rowIndex, "SubValue03"];
                data.SubValue04 = reader[rowIndex, "SubValue04"];
                data.SubValue05 = reader[rowIndex, "SubValue05"];
                data.Time = reader.GetDataFloat(rowIndex, "Time");

                List<CScenarioClipData> clips = null;
                // Clips of one key are appended in CSV row order, and GetScenario returns them in
                // that order.
                if (scenarioClips.ContainsKey(data.GetMainKey())) {
                    clips = scenarioClips[data.GetMainKey()];
                } else {
                    clips = new List<CScenarioClipData>(10);
                    scenarioClips.Add(data.GetMainKey(), clips);
                }
                clips.Add(data);
            }
        }
    }

    /// <summary>
    /// Returns the stored list itself, so a change made by the caller alters the loaded clips; null
    /// when the key has no clips.
    /// </summary>
    public List<CScenarioClipData> GetScenario(WORLD_TYPE world, DUNGEON_DIFFICULTY difficult, int Act, int Stage, CScenarioClipData.SCENE_TYPE scene_type) {
        string key = CScenarioClipData.GetMainKey(world, difficult, Act, Stage, scene_type);
        if (scenarioClips.ContainsKey(key)) {
            return scenarioClips[key];
        }

        return null;
    }

    /// <summary>
    /// True only when at least one clip was loaded for the key.
    /// </summary>
    public bool HasScenario(WORLD_TYPE world, DUNGEON_DIFFICULTY difficult, int Act, int Stage, CScenarioClipData.SCENE_TYPE scene_type) {
        string key = CScenarioClipData.GetMainKey(world, difficult, Act, Stage, scene_type);

        return scenarioClips.ContainsKey(key);
    }
    #endregion Scenario_time

    #region ShopCostumeData

    /// <summary>
    /// Loads selectable heroes keyed by vnum; a missing file throws, a row that raises
    /// FormatException is logged and skipped, and a repeated vnum keeps the first row.
    /// </summary>
    public void Initialize_SelectHeroDataTable()
    {
        GC.Collect();
        Debug.LogWarning("[Initialize_SelectHeroDataTable] Load csv file");
        string fileName = AssetBundleManager.Instance().LoadGameData("heroesSelectData");

        if (string.IsNullOrEmpty(fileName))
            throw new Exception("heroesSelectData.csv is null");

        CSVReader reader = CSVReader.LoadCSV(fileName, true);
        SelectHeroDatas = new Dictionary<int, CSelectHeroData>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            try
            {
                CSelectHeroData info = new CSelectHeroData();

                info.vnum = reader.GetDataInt(rowIndex, "vnum");
                info.Grade = reader.GetDataEnum<GRADE>(rowIndex, "Grade");
                info.Name = reader.GetData(rowIndex, "Name");
                info.Job = reader.GetDataEnum<JOB_TYPE>(rowIndex, "Job");
                info.Prop = reader.GetDataEnum<PROPERTY_TYPE>(rowIndex, "Prop");
                info.StartStarRate = reader.GetDataInt(rowIndex, "StartStarRate");
                info.Visible = reader.GetDataBool(rowIndex, "Visible");


                if (!SelectHeroDatas.ContainsKey(info.vnum))
                {
                    SelectHeroDatas.Add(info.vnum, info);
                }
                else
                {
                    Debug.Log("[Initialize_SelectHeroDataTable] Duplicate key (SelectHeroData vnum:" + info.vnum + ")");
                }
            }
            catch (FormatException e)
            {
                Debug.LogError(e.ToString());
            }
        }

    }

    /// <summary>
    /// Keeps only heroes with Visible set whose StartStarRate equals star_rate, in dictionary
    /// enumeration order.
    /// </summary>
    public CSelectHeroData[] GetSelectHeroData(int star_rate)
    {
        List<CSelectHeroData> datas = new List<CSelectHeroData>();
        foreach (KeyValuePair<int, CSelectHeroData> pair in SelectHeroDatas)
        {
            if (pair.Value.Visible == false)
                continue;

            if (pair.Value.StartStarRate == star_rate)
            {
                datas.Add(pair.Value);
            }
        }

        return datas.ToArray();
    }

    /// <summary>
    /// Filters the visible heroes of the star rate by job; JOB_TYPE.NONE takes every job, and both
    /// paths return a new array.
    /// </summary>
    public CSelectHeroData[] GetSelectHeroData_Job(int star_rate, JOB_TYPE jobType)
    {
        CSelectHeroData[] selectDatas = GetSelectHeroData(star_rate);

        // 전체 보기.
        if (jobType == JOB_TYPE.NONE)
            return selectDatas.ToArray();

        List<CSelectHeroData> datas = new List<CSelectHeroData>();

        foreach (CSelectHeroData data in selectDatas)
        {
            if (data.Job == jobType)
            {
                datas.Add(data);
            }
        }

        return datas.ToArray();
    }

    /// <summary>
    /// Loads shop costumes keyed by id; OpenDate and CloseDate stay strings and are parsed only
    /// when IsSellTime checks them.
    /// </summary>
    public void Initialize_ShopCostumeDataTable()
    {
        GC.Collect();
        Debug.LogWarning("[Initialize_ShopCostumeDataTable] Load csv file");
        string fileName = AssetBundleManager.Instance().LoadGameData("ShopCostumeData");

        if (string.IsNullOrEmpty(fileName))
            throw new Exception("ShopCostumeData.csv is null");

        CSVReader reader = CSVReader.LoadCSV(fileName, true);
        ShopCostumeDatas = new Dictionary<int, CShopCostumeData>(reader.ROWS);

        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            try
            {
                CShopCostumeData info = new CShopCostumeData();

				info.id         = reader.GetDataInt(rowIndex, "id");
                // The Heroid column is stored as HeroVnum, the field the costume lists group by.
                info.HeroVnum   = reader.GetDataInt(rowIndex, "Heroid");

                info.iconName   = reader.GetData(rowIndex, "IconName");
                info.SortType   = reader.GetDataInt(rowIndex, "SortType");

                info.openDate   = reader.GetData(rowIndex, "OpenDate");
                info.closeDate  = reader.GetData(rowIndex, "CloseDate");

                info.openDay    = reader.GetData(rowIndex, "OpenDay");

                info.buyLevel   = reader.GetDataInt(rowIndex, "BuyLevel");
                info.moneyBuy_Cash  = reader.GetDataInt(rowIndex, "Cash");
                info.moneyBuy_SoulCoin = reader.GetDataInt(rowIndex, "SoulCoin");

                info.saleValue  = reader.GetDataInt(rowIndex, "SaleValue");
                info.visibleType= reader.GetDataBool(rowIndex, "VisibleType");
                info.GoodType   = reader.GetData(rowIndex, "GoodType");

                // A repeated id is only logged, so the first row wins.
                if (!ShopCostumeDatas.ContainsKey(info.id))
                {
                    ShopCostumeDatas.Add(info.id, info);
                }
                else
                {
                    Debug.Log("[Initialize_ShopCostumeDataTable] Duplicate key (Initialize_ShopCostumeDataTable Vnum:" + info.id + ")");
                }
            }
            catch (FormatException e)
            {
                Debug.LogError(e.ToString());
            }
        }


    }

    /// <summary>
    /// Copies every costume, whatever its visibility or dates, into a new array in dictionary
    /// enumeration order.
    /// </summary>
    private CShopCostumeData[] GetShopCostumeAllDatas()
    {
        CShopCostumeData[] ALLDatas = new CShopCostumeData[ShopCostumeDatas.Values.Count];
        ShopCostumeDatas.Values.CopyTo(ALLDatas, 0);
        return ALLDatas;
    }


    /// <summary>
    /// Returns at most one costume per hero: the first one in enumeration order that is visible and
    /// on sale.
    /// </summary>
    public CShopCostumeData[] GetShopCostumeDatas()
    {
        CShopCostumeData[] costumeDatas = GetShopCostumeAllDatas();

        Dictionary<int, CShopCostumeData> datas = new Dictionary<int, CShopCostumeData>();

        foreach (CShopCostumeData costumeData in costumeDatas)
        {

            if (costumeData.visibleType == false)
                continue;

            // A hero is recorded only after one of its costumes passes the sale check, so a
            // costume that is off sale does not block a later one of the same hero.
            if (datas.ContainsKey(costumeData.HeroVnum))
            {
                continue;
            }

            if (IsSellTime(costumeData) == false)
                continue;


            datas.Add(costumeData.HeroVnum, costumeData);

        }

        return datas.Values.ToArray();
    }

    /// <summary>
    /// Returns the first visible, on-sale costume whose SortType matches, or null when none does.
    /// </summary>
    public CShopCostumeData GetShopCostumeIconName_Sort(int SortType)
    {
        CShopCostumeData[] costumeDatas = GetShopCostumeAllDatas();

        foreach (CShopCostumeData costumeData in costumeDatas)
        {

            if (costumeData.visibleType == false)
                continue;

            if (IsSellTime(costumeData) == false)
                continue;


            if (costumeData.SortType == SortType)
            {
                return costumeData;
            }
        }

        return null;
    }



    /// <summary>
    /// Same rule as GetShopCostumeDatas, limited to costumes whose iconName equals key exactly.
    /// </summary>
    public CShopCostumeData[] GetShopCostumeDatas_Type(string key)
    {

        CShopCostumeData[] costumeDatas = GetShopCostumeAllDatas();

        Dictionary<int, CShopCostumeData> datas = new Dictionary<int, CShopCostumeData>();

        foreach (CShopCostumeData costumeData in costumeDatas)
        {

            if (costumeData.visibleType == false)
                continue;

            if (datas.ContainsKey(costumeData.HeroVnum))
            {
                continue;
            }

            if (costumeData.iconName != key)
                continue;

            if (IsSellTime(costumeData) == false)
                continue;


            datas.Add(costumeData.HeroVnum, costumeData);

        }

        return datas.Values.ToArray();

    }

    /// <summary>
    /// Scans for the id and returns a newly made CShopCostumeData instead of null when it is not
    /// found.
    /// </summary>
    public CShopCostumeData GetShopCostumeData(int id)
    {
        CShopCostumeData[] shoDatas = GetShopCostumeAllDatas();
        CShopCostumeData getData = new CShopCostumeData();
        foreach (CShopCostumeData data in shoDatas)
        {
            if (id == data.id)
            {
                getData = data;
                break;
            }
        }

        return getData;

    }

    /// <summary>
    /// For an unknown id the result is the iconName of a newly made CShopCostumeData.
    /// </summary>
    public string GetShopCostumeIconName(int id)
    {
        CShopCostumeData[] shoDatas = GetShopCostumeAllDatas();
        CShopCostumeData getData = new CShopCostumeData();
        foreach (CShopCostumeData data in shoDatas)
        {
            if (id == data.id)
            {
                getData = data;
                break;
            }
        }

        return getData.iconName;
    }



    /// <summary>
    /// Returns every costume of the hero, ignoring visibility and sale dates, in dictionary
    /// enumeration order.
    /// </summary>
    public CShopCostumeData[] GetHeroVnumCostum(int vnum)
    {
        List<CShopCostumeData> list = new List<CShopCostumeData>();

        foreach (KeyValuePair<int, CShopCostumeData> pair in ShopCostumeDatas)
        {
            if (pair.Value.HeroVnum == vnum)
            {
                list.Add(pair.Value);
            }
        }

        return list.ToArray();
    }


    /// <summary>
    /// A costume is on sale from openDate through closeDate, both days included, judged against the
    /// date part of UserDataManager's Now; a null costume counts as on sale.
    /// </summary>
    protected bool IsSellTime(CShopCostumeData data) {

        if( data == null)
            return true;

        bool bSellTime = false;

        DateTime check = DateTime.Parse(data.openDate);		// 오픈이 넘 느리면 false
        // Example: openDate day 5 and closeDate day 9 put days 5 through 9 on sale; day 4 fails
        // here.
        if (DateTime.Compare(UserDataManager.Instance().Now.Date, check) >= 0) {
            bSellTime = true;
        }

        check = DateTime.Parse(data.closeDate);				// 오픈이 넘 빠르면 false
        // The strict comparison keeps closeDate itself on sale; day 10 fails here.
        if (DateTime.Compare(UserDataManager.Instance().Now.Date, check) > 0) {
            bSellTime = false;
        }

        return bSellTime;
    }

    /// <summary>
    /// Resolves the id through GetShopCostumeData and applies the same date rule.
    /// </summary>
    protected bool IsSellTime( int Id ) {
        return IsSellTime(GetShopCostumeData(Id));
    }

    #endregion ShopCostumeData

    #region skill

	// 모든 스킬을 참조해야됨.
	private void BuildSkillData() {
		// After this pass, a non-null leaderSkill or passiveSkill of every container has a
		// non-zero id; id 0 entries become null.
		foreach (var data in _skill_datas) {
			const int INVALID_SKILL_ID = 0;
			CSkillContainer skill = data.Value;
			if (skill.leaderSkill != null) {
				if (skill.leaderSkill.id == INVALID_SKILL_ID) {
					skill.leaderSkill = null;
				}
			}

			if (skill.passiveSkill != null) {
				if (skill.passiveSkill.id == INVALID_SKILL_ID) {
					skill.passiveSkill = null;
				}
			}
		}
	}
	#endregion skill
}
