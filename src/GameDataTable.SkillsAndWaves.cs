/*
 * Loads game tables from CSV text supplied by AssetBundleManager into GameDataTable's collections
 * and answers lookups on them: skills per id, slot-extension prices, soul-stone production per
 * grade, tutorial steps grouped by condition, scenario heroes per stage, user level experience and
 * repeat rewards, wave definitions per stage, and world boss rewards. Each Initialize_ method
 * forces a garbage collection, parses its CSV through CSVReader and fills its collection, and the
 * matching getters read that collection afterwards. Wave data is stored under a string key built
 * by GetStageID, and the stage, zone and name queries split that key back into its parts. Some
 * loaders log and skip a row on FormatException, while others let one bad row end the whole load.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using CSDataLibrary;
using GameDataExtension;

public partial class GameDataTable : MonoBehaviour
{
    /// <summary>
    /// skill data 초기화.
    /// </summary>
    public void Initialize_SkillData()
    {
        // Forces a full collection before the new table is allocated.
        System.GC.Collect();
        Debug.LogWarning("[Initialize_SkillData] Load csv file");

        // If the source comes back null or empty, the skill table is left as it was and only
        // BuildSkillData runs. Unlike most loaders here, no exception is thrown.
        string _skill_data_source = AssetBundleManager.Instance().LoadGameData("skill_data");
        if (!String.IsNullOrEmpty(_skill_data_source))
        {
            CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(_skill_data_source, true);
            if (reader != null)
            {
                // The capacity is the row count, but there can be fewer entries, because rows that
                // share an id merge into one container.
                _skill_datas = new Dictionary<int, CSkillContainer>(reader.ROWS);

                for (int i = 0; i < reader.ROWS; i++)
                {
                    CSkillDesc desc = new CSkillDesc();
                    // int.Parse throws on a malformed id. This loader has no per-row catch, so one
                    // bad row ends the whole load.
                    desc.id = int.Parse(reader[i, "id"]);
                    String str = reader[i, "SkillType"];
                    // The match is case-sensitive. Any other text, including an empty cell, throws
                    // and stops the load.
                    switch (str)
                    {
                        case "Leader":
                            desc.SkillType = CSkillDesc.ESkillType.Leader;
                            break;
                        case "Active":
                            desc.SkillType = CSkillDesc.ESkillType.Active;
                            break;
                        case "Passive":
                            desc.SkillType = CSkillDesc.ESkillType.Passive;
                            break;
                        default:
                            throw new Exception("[Initialize_SkillData] skill type error : " + str);
                    }
                    desc.SkillName = reader[i, "SkillName"];
                    desc.SkillDesc = reader[i, "SkillDesc"];
                    desc.IconPath = reader[i, "IconPath"];

                    // Rows with the same id gather into one container. For example, rows (100,
                    // Leader), (100, Active), (100, Active) give a single container with one
                    // leader skill and two active skills.
                    CSkillContainer data = null;
                    if (_skill_datas.ContainsKey(desc.id))
                    {
                        data = _skill_datas[desc.id];
                    }
                    else
                    {
                        data = new CSkillContainer();
                        _skill_datas.Add(desc.id, data);
                    }

                    // A later Leader or Passive row for the same id replaces the earlier one,
                    // while Active rows are appended in file order.
                    switch (desc.SkillType)
                    {
                        case CSkillDesc.ESkillType.Leader:
                            data.leaderSkill = desc;
                            break;
                        case CSkillDesc.ESkillType.Passive:
                            data.passiveSkill = desc;
                            break;
                        case CSkillDesc.ESkillType.Active:
                            data.activeSkills.Add(desc);
                            break;
                    }
                }
            }
        }
        // Runs even when no source was loaded, so it then works on whatever _skill_datas already
        // held.
        BuildSkillData();
    }

    /// <summary>
    /// 스킬 데이터.
    /// </summary>
    /// <param name="no"></param>
    /// <returns></returns>
    public CSkillContainer GetSkills(int no)
    {
        // Returns null for an id that no row produced.
        if (_skill_datas.ContainsKey(no))
        {
            return _skill_datas[no];
        }
        return null;
    }

    /// <summary>
    /// Null when the id is unknown or when no Leader row was given for it.
    /// </summary>
    public CSkillDesc GetLeaderSkill(int no)
    {
        CSkillContainer container = GetSkills(no);
        if (container != null)
        {
            return container.leaderSkill;
        }
        return null;
    }

    /// <summary>
    /// Null when the id is unknown or when no Passive row was given for it.
    /// </summary>
    public CSkillDesc GetPassiveSkill(int no)
    {
        CSkillContainer container = GetSkills(no);
        if (container != null)
        {
            return container.passiveSkill;
        }
        return null;
    }

    public CSkillDesc[] GetActiveSkill(int no)
    {
        CSkillContainer container = GetSkills(no);
        if (container != null)
        {
            // ToArray builds a new array on each call, so callers cannot add or remove entries in
            // the container's list through it, though the CSkillDesc objects themselves are
            // shared.
            return container.activeSkills.ToArray();
        }
        return null;
    }

    /// <summary>
    /// @brief 유저가 보유 하는 무기의 스킬레벨 데이터를 가져오기 
    /// </summary>
    /// <param name="Vnum"></param>
    /// <param name="Slot"></param>
    /// <param name="Level"></param>
    /// <returns></returns>
    public CHeroSkillLevelData GetSkillLevelData(int Vnum, int Slot, int Level)
    {
        // The hero is fetched through the Instance() singleton. Its skillLevelData maps a slot
        // number to that slot's list of level rows.
        CHeroData hero = Instance().GetHeroInfo(Vnum);
        if (!hero.skillLevelData.ContainsKey(Slot))
        {
            return null;
        }
        List<CHeroSkillLevelData> levelData = hero.skillLevelData[Slot];
        // Linear search that returns the first entry whose Level equals the request. The result is
        // null when either the slot or the level is absent.
        foreach (CHeroSkillLevelData data in levelData)
        {
            if (Level == data.Level)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// @breif skill level max를 구하기 위해
    /// </summary>
    /// <param name="Vnum"></param>
    /// <param name="Slot"></param>
    /// <returns></returns>
    public int GetSkillLevelMax(int Vnum, int Slot)
    {
        // Result is 0 when the slot is absent or its list is empty. Otherwise it is the highest
        // Level in any order: levels 1, 5, 2 give 5.
        int returnValue = 0;
        CHeroData hero = Instance().GetHeroInfo(Vnum);
        if (hero.skillLevelData.ContainsKey(Slot))
        {
            var levelData = hero.skillLevelData[Slot];
            foreach (var data in levelData)
            {
                returnValue = Mathf.Max(returnValue, data.Level);
            }
        }
        return returnValue;
    }

    /// <summary>
    /// @breif 슬롯 확장 데이터 
    /// </summary>
    public void Initialize_SlotsDataTable()
    {
        System.GC.Collect();
        Debug.LogWarning("[Initialize_SlotsDataTable] Load csv file");

        // Clear keeps the same list object, so any reference held elsewhere sees the reloaded
        // rows.
        SlotsDatas.Clear();

        string SlotsData_source = AssetBundleManager.Instance().LoadGameData("SlotsData");
        // A missing source throws here, unlike the skill loader.
        if (String.IsNullOrEmpty(SlotsData_source))
            throw new System.Exception("SlotsData.csv is null");
        CSDataLibrary.CSVReader skillListCSV = CSDataLibrary.CSVReader.LoadCSV(SlotsData_source, true);


        for (int i = 0; i < skillListCSV.ROWS; i++)
        {
            // A FormatException raised while reading any column drops only that row after logging
            // it. Other exception types are not caught and end the load.
            try
            {
                SlotsData slotData = new SlotsData();
                slotData.id = skillListCSV.GetDataInt(i, "id");
                slotData.slotType = skillListCSV.GetDataEnum<SLOT_TYPE>(i, "Slot_type");
                // The OpenCounter column is stored in the OpneCounter field, which is what
                // GetSlotDatas matches on.
                slotData.OpneCounter = skillListCSV.GetDataInt(i, "OpenCounter");
                slotData.sellType = skillListCSV.GetDataEnum<SlotsData.SELL_TYPE>(i, "Sell_type");
                slotData.SellPrice = skillListCSV.GetDataInt(i, "SellPrice");
                slotData.OpenSlots = skillListCSV.GetDataInt(i, "OpenSlot");
                SlotsDatas.Add(slotData);
            }
            catch (FormatException e)
            {
                Debug.LogError(e.ToString());
                continue;
            }
        }
    }

    public SlotsData GetSlotDatas(SLOT_TYPE slotType, int OpenCnt)
    {
        SlotsData returnSlotData = null;

        // Scans every row without stopping, so when several rows match, the last one in file order
        // is returned. The result is the stored row object itself, not a copy. It is null when
        // nothing matches.
        foreach(var si in SlotsDatas)
        {
            if(si.slotType == slotType&& si.OpneCounter == OpenCnt)
            {
                returnSlotData = new SlotsData();
                returnSlotData = si;
            }
        }

        return returnSlotData;
    }


    protected void Initialize_SoulStoneProductDatas()
    {
        System.GC.Collect();
        Debug.LogWarning("[Initialize_SoulStoneProductDatas] Load csv file");

        string SoulStoneProduct_source = AssetBundleManager.Instance().LoadGameData("SoulStoneProduct");
        if (String.IsNullOrEmpty(SoulStoneProduct_source))
            throw new System.Exception("SoulStoneProduct.csv is null");
        // Calls the private LoadCSV helper below, not CSVReader.LoadCSV.
        LoadCSV(SoulStoneProduct_source);
    }

    private void LoadCSV(string productDataCSV)
    {
        CSDataLibrary.CSVReader productDataTable = CSDataLibrary.CSVReader.LoadCSV(productDataCSV, true);
        // A new dictionary is built on each load. Add throws ArgumentException on a repeated
        // Grade, and nothing here catches it.
        SoulStoneProductTable = new Dictionary<int, CSDataLibrary.CSoulStoneProductData>();

        for (int i = 0; i < productDataTable.ROWS; i++)
        {
            CSDataLibrary.CSoulStoneProductData data = new CSDataLibrary.CSoulStoneProductData();
            data.Grade = productDataTable.GetDataInt(i, "Grade");
            data.SoulStoneDrop = productDataTable.GetDataInt(i, "SoulStoneDrop");
            data.NeedGold = productDataTable.GetDataInt(i, "NeedGold");
            SoulStoneProductTable.Add(data.Grade, data);
        }
    }

    public CSDataLibrary.CSoulStoneProductData GetSoulStoneProductData(int grade)
    {
        // The indexer throws KeyNotFoundException for an unknown grade instead of returning null.
        return SoulStoneProductTable[grade];
    }

    /// <summary>
    /// @breif 튜토리얼 초기화..
    /// </summary>
    void Initialize_Tutorial()
    {
        System.GC.Collect();
        Debug.LogWarning("[Initialize_Tutorial] Load csv file");

        string TutorialData_source = AssetBundleManager.Instance().LoadGameData("TutorialData");
        if (String.IsNullOrEmpty(TutorialData_source))
            throw new System.Exception("TutorialData.csv is null");

        CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(TutorialData_source, true);
        // Keyed by the Condition text. The number of keys is at most the row count used as
        // capacity.
        tutorialData = new Dictionary<string, List<TutorialData>>(reader.ROWS);
        for (int i = 0; i < reader.ROWS; i++)
        {
            try
            {
                TutorialData data = new TutorialData();
                data.ID = reader.GetDataInt(i, "ID");
                data.TriggerEvent = reader.GetData(i, "TriggerEvent");
                data.Condition = reader.GetData(i, "Condition");
                data.Description_Nimue = reader.GetData(i, "Description_Nimue");
                data.NimueType = reader.GetData(i, "NimueType");
                data.Description_Hand = reader.GetData(i, "Description_Hand");
                data.Description_Banner = reader.GetData(i, "Description_Banner");
                data.Behavior = reader.GetData(i, "Behavior");
                data.BehaviorValue = reader.GetData(i, "BehaviorArg");
                data.TouchType = reader.GetData(i, "TouchType");
                data.AutoNext = reader.GetDataBool(i, "AutoNext");
                data.HideEvent = reader.GetData(i, "HideEvent");
                data.ScreenData = reader.GetData(i, "RoundBoxData");
                // Rows are grouped by Condition in file order. For example, three rows that share
                // one Condition value end up as one list of three entries under that key.
                List<TutorialData> data_list = null;
                if (tutorialData.ContainsKey(data.Condition))
                {
                    data_list = tutorialData[data.Condition];
                }
                else
                {
                    data_list = new List<TutorialData>(10);
                    tutorialData.Add(data.Condition, data_list);
                }
                data_list.Add(data);
            }
            catch (FormatException e)
            {
                // The malformed row is logged and skipped, and later rows still load.
                Debug.LogError(e.ToString());
                continue;
            }
        }
    }

    public Dictionary<string, List<TutorialData>> GetTutorialData()
    {
        // Returns the live dictionary, so a caller that changes it changes the table.
        return tutorialData;
    }

    /// <summary>
    /// @breif 사용가능 NPC 데이터 로드
    /// </summary>
    protected void Initialize_UsableNPCData()
    {
        System.GC.Collect();
        Debug.LogWarning("[Initialize_UsableNPCData] Load csv file");

        string scenarioherodata_source = AssetBundleManager.Instance().LoadGameData("scenarioherodata");
        if (String.IsNullOrEmpty(scenarioherodata_source))
            throw new System.Exception("scenarioherodata.csv is null");
        CSDataLibrary.CSVReader skillListCSV = CSDataLibrary.CSVReader.LoadCSV(scenarioherodata_source, true);

        // Add throws on a repeated id. This loader has no per-row catch, so that or a malformed
        // number ends the load.
        scenarioHeroData = new Dictionary<int, CScenarioHeroData>(skillListCSV.ROWS);
        for (int i = 0; i < skillListCSV.ROWS; i++)
        {
            CScenarioHeroData data = new CScenarioHeroData();
            // Each of the five hero slots reads the same five columns. The column names spell "LV"
            // where the field names use "Lv".
            data.id = skillListCSV.GetDataInt(i, "id");
            data.ScenarioHero01Id = skillListCSV.GetDataInt(i, "ScenarioHero01Id");
            data.ScenarioHero01Star = skillListCSV.GetDataInt(i, "ScenarioHero01Star");
            data.ScenarioHero01Level = skillListCSV.GetDataInt(i, "ScenarioHero01Level");
            data.ScenarioHero01SkillLv01 = skillListCSV.GetDataInt(i, "ScenarioHero01SkillLV01");
            data.ScenarioHero01SkillLv02 = skillListCSV.GetDataInt(i, "ScenarioHero01SkillLV02");

            data.ScenarioHero02Id = skillListCSV.GetDataInt(i, "ScenarioHero02Id");
            data.ScenarioHero02Star = skillListCSV.GetDataInt(i, "ScenarioHero02Star");
            data.ScenarioHero02Level = skillListCSV.GetDataInt(i, "ScenarioHero02Level");
            data.ScenarioHero02SkillLv01 = skillListCSV.GetDataInt(i, "ScenarioHero02SkillLV01");
            data.ScenarioHero02SkillLv02 = skillListCSV.GetDataInt(i, "ScenarioHero02SkillLV02");

            data.ScenarioHero03Id = skillListCSV.GetDataInt(i, "ScenarioHero03Id");
            data.ScenarioHero03Star = skillListCSV.GetDataInt(i, "ScenarioHero03Star");
            data.ScenarioHero03Level = skillListCSV.GetDataInt(i, "ScenarioHero03Level");
            data.ScenarioHero03SkillLv01 = skillListCSV.GetDataInt(i, "ScenarioHero03SkillLV01");
            data.ScenarioHero03SkillLv02 = skillListCSV.GetDataInt(i, "ScenarioHero03SkillLV02");

            data.ScenarioHero04Id = skillListCSV.GetDataInt(i, "ScenarioHero04Id");
            data.ScenarioHero04Star = skillListCSV.GetDataInt(i, "ScenarioHero04Star");
            data.ScenarioHero04Level = skillListCSV.GetDataInt(i, "ScenarioHero04Level");
            data.ScenarioHero04SkillLv01 = skillListCSV.GetDataInt(i, "ScenarioHero04SkillLV01");
            data.ScenarioHero04SkillLv02 = skillListCSV.GetDataInt(i, "ScenarioHero04SkillLV02");

            data.ScenarioHero05Id = skillListCSV.GetDataInt(i, "ScenarioHero05Id");
            data.ScenarioHero05Star = skillListCSV.GetDataInt(i, "ScenarioHero05Star");
            data.ScenarioHero05Level = skillListCSV.GetDataInt(i, "ScenarioHero05Level");
            data.ScenarioHero05SkillLv01 = skillListCSV.GetDataInt(i, "ScenarioHero05SkillLV01");
            data.ScenarioHero05SkillLv02 = skillListCSV.GetDataInt(i, "ScenarioHero05SkillLV02");

            data.ScenarioHeroCoolTime = skillListCSV.GetDataInt(i, "ScenarioHeroCoolTime");

            scenarioHeroData.Add(data.id, data);
        }
    }

    public CScenarioHeroData GetScenarioHeroData(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty)
    {
        // Guild practice, its continue variant and guild arena return null before any table
        // lookup.
        if (world == WORLD_TYPE.GUILDPRACTICE || world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
            return null;

        else if (world == WORLD_TYPE.GUILDARENA)    return null;

        // The stage is resolved through the stage reward table. An act of 0 in the returned row is
        // taken to mean that no row was found.
        WorldDungeonRewardData worldProto = Instance().GetStageRewardInfo(world, act, stage, difficulty);
        if (worldProto.act == 0)
        {
            // LogException reports the missing stage without throwing, and the method then returns
            // null.
            Debug.LogException(new Exception(string.Format("[GetScenarioHeroData]Not found worldProto World:{0}, Act:{1}, Stage:{2}, Difficulty:{3}", world, act, stage, difficulty.ToString())));
            return null;
        }

        // The scenario hero table is keyed by the reward row's id, not by world, act and stage
        // directly.
        if (!scenarioHeroData.ContainsKey(worldProto.id)) return null;
        return scenarioHeroData[worldProto.id];
    }

    public CScenarioHeroData GetScenarioHeroDataForID(int id)
    {
        if (scenarioHeroData.ContainsKey(id))
            return scenarioHeroData[id];
        else
            return null;
    }

    protected void Initialize_UserExpData()
    {
        System.GC.Collect();
        Debug.LogWarning("[Initialize_UserExpData] Load csv file");

        string userExpDataProto_source = AssetBundleManager.Instance().LoadGameData("userExpDataProto");
        if (String.IsNullOrEmpty(userExpDataProto_source))
            throw new System.Exception("userExpDataProto.csv is null");

        CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(userExpDataProto_source, true);
        // Keyed by Level. A repeated level makes Add throw, which ends the load.
        userExpData = new Dictionary<int, CUserExpData>(reader.ROWS);
        for (int i = 0; i < reader.ROWS; i++)
        {
            CUserExpData data = new CUserExpData();
            data.Level = reader.GetDataInt(i, "Level");
            data.NeedExp = reader.GetDataInt(i, "NeedExp");
            data.MaxKeyValue = reader.GetDataInt(i, "MaxKeyValue");
            data.reward_0_type = reader.GetDataEnum<REWARD_TYPE>(i, "reward_0_type");
            // Reward values are kept as raw strings.
            data.reward_0_value_0 = reader.GetData(i, "reward_0_value_0");
            data.reward_0_value_1 = reader.GetData(i, "reward_0_value_1");
            userExpData.Add(data.Level, data);
        }
    }

    protected void Initialize_UserExpRepeatData()
    {
        System.GC.Collect();
        Debug.LogWarning("[Initialize_UserExpRepeatData] Load csv file");

        string UserExpRepeatRewardData_source = AssetBundleManager.Instance().LoadGameData("UserExpRepeatRewardData");
        if (String.IsNullOrEmpty(UserExpRepeatRewardData_source))
            throw new System.Exception("UserExpRepeatRewardData.csv is null");

        CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(UserExpRepeatRewardData_source, true);
        userExpRepeatData = new Dictionary<int, CUserExpRepeatData>(reader.ROWS);

        for (int i = 0; i < reader.ROWS; i++)
        {
            CUserExpRepeatData data = new CUserExpRepeatData();
            // The MaxLevel column is stored in Level, which forms the first part of the key below.
            data.Level = reader.GetDataInt(i, "MaxLevel");
            data.TurnNumber = reader.GetDataInt(i, "TurnNumber");
            data.NeedExp = reader.GetDataInt(i, "NeedExp");
            data.reward_0_type = reader.GetDataEnum<REWARD_TYPE>(i, "reward_0_type1");
            data.reward_0_type_1 = reader.GetData(i, "reward_0_type2");
            data.reward_0_type_2 = reader.GetData(i, "reward_0_type3");
            data.reward_0_value = reader.GetData(i, "reward_0_value");
            
            // Composite key level * 10 + turn. For example, level 50 and turn 3 give 503. The key
            // stays distinct only while TurnNumber is 0 to 9, because level 50 turn 10 and level
            // 51 turn 0 both give 510.
            int key = data.Level * 10;
            key += data.TurnNumber;

            // A repeated composite key makes Add throw, which ends the load.
            userExpRepeatData.Add(key, data);
        }
    }

    public CUserExpData GetUserExpData(int Level)
    {
        if (userExpData.ContainsKey(Level)) 
        {
            return userExpData[Level];
        }
        // An unknown level throws instead of returning null, so callers must pass a level present
        // in the table.
        throw new Exception("[GetUserExpData] Level is not found : " + Level);
    }

    public CUserExpRepeatData GetUserExpRepeatData(int level, int turnNumber = 1)
    {
        // Must use the same formula as the loader. With the default turn of 1,
        // GetUserExpRepeatData(50) looks up key 501.
        int key = level * 10;
        key += turnNumber;

        if (userExpRepeatData.ContainsKey(key))
        {
            return userExpRepeatData[key];
        }

        // A missing key throws rather than returning null.
        throw new Exception("[GetUserExpRepeatData] not found data key : " + key);
    }

    /// <summary>
    /// With UserMaxLevel 0, every row is returned. Otherwise only rows whose Level (the MaxLevel
    /// column) equals it are returned. The order follows dictionary enumeration and is not sorted.
    /// </summary>
    public CUserExpRepeatData[] GetUserExpRepeatDataArr(int UserMaxLevel = 0)
    {
        List<CUserExpRepeatData> result = new List<CUserExpRepeatData>();
        foreach(var v in userExpRepeatData)
        {
            if(UserMaxLevel != 0 && v.Value.Level != UserMaxLevel)
            {
                continue;
            }

            result.Add(v.Value);
        }
        return result.ToArray();
    }

    public CUserExpData[] GetUserExpDataArr()
    {
        List<CUserExpData> sortList = new List<CUserExpData>();
        foreach (var v in userExpData)
        {
            sortList.Add(v.Value);
        }
        // Sorts ascending by Level, so index 0 holds the lowest level.
        sortList.Sort((a, b) =>
        {
            if (a.Level > b.Level) return 1;
            else if (a.Level < b.Level) return -1;
            else return 0;
        });
        return sortList.ToArray();
    }

    public int GetUserMaxLevel()
    {
        // Starts at 1, so an empty table reports 1. Otherwise the result is the largest Level key.
        int userMaxLevel = 1;
        foreach(var user in userExpData)
        {
            if(user.Key > userMaxLevel)
            {
                userMaxLevel = user.Key;
            }
        }

        return userMaxLevel;
    }

    /// <summary>
    /// Comparison for descending Level order: a higher level returns -1 and sorts first.
    /// </summary>
    protected int CompaerForLevel(CUserExpData a, CUserExpData b)
    {
        if (a.Level > b.Level)
        {
            return -1;
        }
        else if (a.Level < b.Level)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    private string GetStageID(WORLD_TYPE world, int Act, int Stage, int Zone, DUNGEON_DIFFICULTY difficulty)
    {
        // Joins world, act, stage, zone and difficulty with underscores. The getters below split
        // on '_' and read parts 0 to 4 in this order, so the order must stay the same.
        return world.ToString() + "_" +
               Act.ToString() + "_" +
               Stage.ToString() + "_" +
               Zone.ToString() + "_" +
               difficulty.ToString();
    }

    public void Initialize_WaveDataTable()
    {
        System.GC.Collect();
        string wave_CSV_source = AssetBundleManager.Instance().LoadGameData("wave_table");

        // An empty source leaves waveInfos as it was and throws nothing.
        if(!String.IsNullOrEmpty(wave_CSV_source))
        {
            CSDataLibrary.CSVReader csv = CSDataLibrary.CSVReader.LoadCSV(wave_CSV_source, true);
            waveInfos = new Dictionary<string, List<SWaveInfo>>(csv.ROWS);
            // These keys carry forward. A blank cell takes the value from the last row that filled
            // that column, so a stage's World, Act and similar columns need only appear on its
            // first row, and following rows can fill just WaveRound and the condition columns.
            string key_world_type = String.Empty;
            string key_act = String.Empty;
            string key_stage = String.Empty;
            string key_zone = String.Empty;
            string key_wave_round = String.Empty;
            string key_difficulty = String.Empty;

            for (int i = 0; i < csv.ROWS; i++)
            {
                try
                {
                    string world = csv[i, "World"];
                    string act = csv[i, "Act"];
                    string stage = csv[i, "Stage"];
                    string zone = csv[i, "Zone"];
                    string wave_round = csv[i, "WaveRound"];
                    string diff = csv[i, "Difficult"];

                    if (!String.IsNullOrEmpty(world))
                    {
                        key_world_type = world;
                    }
                    if (!String.IsNullOrEmpty(act))
                    {
                        key_act = act;
                    }
                    if (!String.IsNullOrEmpty(stage))
                    {
                        key_stage = stage;
                    }
                    if (!String.IsNullOrEmpty(zone))
                    {
                        key_zone = zone;
                    }
                    if (!String.IsNullOrEmpty(wave_round))
                    {
                        key_wave_round = wave_round;
                    }
                    if (!String.IsNullOrEmpty(diff))
                    {
                        key_difficulty = diff;
                    }

                    // ADVENT rows with an act of 900000 or more are skipped. An act that is still
                    // blank at this point makes int.Parse throw FormatException, which drops the
                    // row.
                    if (key_world_type == "ADVENT" && int.Parse(key_act) >= 900000)
                        continue;

                    // Enum.Parse ignores case, but an unknown name throws ArgumentException. That
                    // is not a FormatException, so it escapes the row catch and ends the load.
                    WORLD_TYPE world_type = (WORLD_TYPE)Enum.Parse(typeof(WORLD_TYPE), key_world_type, true);
                    DUNGEON_DIFFICULTY difficulty = (DUNGEON_DIFFICULTY)Enum.Parse(typeof(DUNGEON_DIFFICULTY), key_difficulty, true);
                    string key = GetStageID(world_type,
                                            int.Parse(key_act),
                                            int.Parse(key_stage),
                                            int.Parse(key_zone),
                                            difficulty);

                    int _wave_round = int.Parse(key_wave_round);

                    // Rows with the same stage key and wave round merge into one SWaveInfo, and
                    // each row adds one checker. For example, two rows for round 2 of a stage give
                    // one wave with two checkers.
                    SWaveInfo waveInfo = null;
                    if (waveInfos.ContainsKey(key))
                    {
                        List<SWaveInfo> waves = waveInfos[key];
                        foreach (SWaveInfo info in waves)
                        {
                            if (info.waveRound == _wave_round)
                            {
                                waveInfo = info;
                                break;
                            }
                        }
                        if (waveInfo == null)
                        {
                            waveInfo = new SWaveInfo();
                            waveInfos[key].Add(waveInfo);
                        }
                    }
                    else
                    {
                        waveInfo = new SWaveInfo();
                        List<SWaveInfo> waves = new List<SWaveInfo>();
                        waves.Add(waveInfo);
                        waveInfos.Add(key, waves);
                    }
                    if (waveInfo != null)
                    {
                        waveInfo.world_type = world_type;
                        waveInfo.Act = int.Parse(key_act);
                        waveInfo.Stage = int.Parse(key_stage);
                        waveInfo.Zone = int.Parse(key_zone);
                        waveInfo.waveRound = _wave_round;
                        waveInfo.difficulty = difficulty;

                        // WaveNo is taken from the first row of a merged wave that gives a nonzero
                        // value, and later rows cannot change it.
                        if (waveInfo.waveNo == 0)
                        {
                            waveInfo.waveNo = int.Parse(csv[i, "WaveNo"]);
                        }

                        string condition = csv[i, "Condition"];
                        string relatedWave = csv[i, "RelatedWaveNo"];
                        string argument = csv[i, "ConditionArgument"];
                        string value = csv[i, "ConditionValue"];

                        // A blank RelatedWaveNo defaults to the previous round: round 3 gives "2",
                        // and round 1 gives "0".
                        if (String.IsNullOrEmpty(relatedWave))
                        {
                            relatedWave = (_wave_round - 1).ToString();
                        }
                        else
                        {
                            // "all", in any case and with spaces trimmed, expands to "*" followed
                            // by rounds 1 to round-1 joined by '/'. Round 4 gives "*1/2/3", and
                            // round 1 gives just "*".
                            if (relatedWave.ToLower().Trim() == "all")
                            {
                                relatedWave = "*";
                                for(int j = 1; j < _wave_round; j++)
                                {
                                    relatedWave += j.ToString();
                                    if (j < _wave_round - 1)
                                    {
                                        relatedWave += "/";
                                    }
                                }
                            }
                        }

                        WaveConditionChecker checker = null;
                        bool valid = true;
                        string validArg = "NONE";
                        // checker 선언
                        switch (condition.ToUpper())
                        {
                            case "FIRST":
                                checker = new WaveFirstChecker();
                                valid = checker.Initialize(_wave_round, relatedWave, argument, value, out validArg);
                                break;
                            case "HP":
                                checker = new WaveHPChecker();
                                valid = checker.Initialize(_wave_round, relatedWave, argument, value, out validArg);
                                break;
                            case "DIE":
                                checker = new WaveDieChecker();
                                valid = checker.Initialize(_wave_round, relatedWave, argument, value, out validArg);
                                break;
                            case "TIME":
                                checker = new WaveTimeChecker();
                                valid = checker.Initialize(_wave_round, relatedWave, argument, value, out validArg);
                                break;
                        }
                        if (!valid)
                        {
                            Exception ex = new Exception(string.Format("WAVE PARSE ERROR({0}), Key({1}), Wave({2})", validArg, key, _wave_round));
                        }
                        waveInfo.checkers.Add(checker);

                        // 방향
                        waveInfo.Direction = new List<float>();
                        string direction = csv[i, "Direction"];
                        if (!string.IsNullOrEmpty(direction))
                        {
                            // A blank cell or exactly "RANDOM" leaves the list empty. Otherwise
                            // the cell is slash-separated numbers: "90/180" gives [90, 180]. A bad
                            // number throws FormatException partway through, after this row's
                            // checker was already added.
                            if (direction != "RANDOM")
                            {
                                string[] rot = direction.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                                if (rot.Length > 0)
                                {
                                    foreach (string s in rot)
                                    {
                                        waveInfo.Direction.Add(float.Parse(s));
                                    }
                                }
                            }
                        }
                        // These fields are overwritten on every row, so for a merged wave the last
                        // row's values win.
                        waveInfo.LevelName = csv[i, "LevelName"];
                        waveInfo.SceneName = csv[i, "SceneName"];
                        waveInfo.waveDelayTime = csv.GetDataFloat(i, "WaveDelay");
                        waveInfo.checkerGroupType = csv.GetDataEnum<SWaveInfo.ECheckerGroupType>(i, "CheckerType");
                    }
                }
                catch (FormatException e)
                {
                    // The row is dropped, but any changes it already made to a wave, such as an
                    // added checker, remain.
                    Debug.LogError(e.ToString());
                    continue;
                }
            }

            // Sorts each stage's list by waveRound, since rounds are appended in file order, which
            // may not be round order.
            foreach (KeyValuePair<string, List<SWaveInfo>> iter in waveInfos)
            {
                iter.Value.Sort(delegate(SWaveInfo x, SWaveInfo y)
                {
                    return x.waveRound.CompareTo(y.waveRound);
                });
            }
        }
    }

    public SWaveInfo[] GetWaveData(WORLD_TYPE world, int Act, int Stage, int Zone, DUNGEON_DIFFICULTY difficulty)
    {
        // Returns clones, so callers can change waves without altering the table. The result is
        // null for a stage with no rows.
        string key = GetStageID(world, Act, Stage, Zone, difficulty);
        if (waveInfos.ContainsKey(key))
        {
            List<SWaveInfo> wave = waveInfos[key];
            List<SWaveInfo> waveClone = new List<SWaveInfo>();
            foreach (SWaveInfo info in wave)
            {
                waveClone.Add(info.Clone());
            }
            return waveClone.ToArray();
        }
        return null;
    }

    /// <summary>
    /// Counts matching keys whose stage differs from the stage of the last counted key, in
    /// dictionary enumeration order. Keys for stage 1 zone 1, stage 1 zone 2 and stage 2 zone 1
    /// give 2.
    /// </summary>
    public int GetStageCount(WORLD_TYPE inWorld, int inAct, DUNGEON_DIFFICULTY inDifficulty)
    {
        int max = 0;
        int prevStage = -1;
        foreach (KeyValuePair<string, List<SWaveInfo>> iter in waveInfos)
        {
            string[] keySplit = iter.Key.Split(new char[] { '_' });
            string world = keySplit[0];
            // Every key part in the table is parsed, including those of other worlds, before the
            // filter is applied.
            int act = int.Parse(keySplit[1]);
            int stage = int.Parse(keySplit[2]);
            string difficulty = keySplit[4];
            if (world == inWorld.ToString() &&
                inAct == act &&
                difficulty == inDifficulty.ToString() && 
                prevStage != stage)
            {
                max++;
                prevStage = stage;
            }
        }
        return max;
    }

    public int GetZoneCount(WORLD_TYPE inWorld, int inAct, int inStage, DUNGEON_DIFFICULTY inDifficulty)
    {
        // The two arena worlds report one zone without looking at the table.
        if (inWorld == WORLD_TYPE.ARENA_OFFENSE || inWorld == WORLD_TYPE.ARENATWO) return 1;

        // Counts matching keys whose zone differs from the zone of the last counted key, in the
        // same way GetStageCount counts stages.
        int zoneCount = 0;
        int prevZone = -1;
        foreach (KeyValuePair<string, List<SWaveInfo>> iter in waveInfos)
        {
            string[] keySplit = iter.Key.Split(new char[] { '_' });
            string world = keySplit[0];
            int act = int.Parse(keySplit[1]);
            int stage = int.Parse(keySplit[2]);
            int zone = int.Parse(keySplit[3]);
            string difficulty = keySplit[4];
            if (world == inWorld.ToString() &&
                inAct == act &&
                inStage == stage &&
                difficulty == inDifficulty.ToString() && 
                prevZone != zone)
            {
                zoneCount++;
                prevZone = zone;
            }
        }
        return zoneCount;
    }

    /// <summary>
    /// Collects the waves of every zone of the stage into one array, ignoring the zone part of each
    /// key. The entries are the stored objects, not clones.
    /// </summary>
    public SWaveInfo[] GetStageData(WORLD_TYPE inWorld, int inAct, int inStage, DUNGEON_DIFFICULTY inDifficulty)
    {
        List<SWaveInfo> retVal = new List<SWaveInfo>();
        foreach (KeyValuePair<string, List<SWaveInfo>> iter in waveInfos)
        {
            string[] keySplit = iter.Key.Split(new char[] { '_' });
            string world = keySplit[0];
            int act = int.Parse(keySplit[1]);
            int stage = int.Parse(keySplit[2]);
            string difficulty = keySplit[4];
            if (world == inWorld.ToString() &&
                inAct == act &&
                inStage == stage &&
                difficulty == inDifficulty.ToString())
            {
                retVal.AddRange(iter.Value);
            }
        }
        return retVal.ToArray();
    }

    public string GetStageName(WORLD_TYPE world, int inAct, int stage, DUNGEON_DIFFICULTY difficulty)
    {
        // Returns the first non-empty LevelName among the stage's waves, or null if none has one.
        SWaveInfo[] waves = GetStageData(world, inAct, stage, difficulty);
        foreach (SWaveInfo info in waves)
        {
            if (!String.IsNullOrEmpty(info.LevelName))
            {
                return info.LevelName;
            }
        }
        return null;
    }

    public string GetSceneName(WORLD_TYPE world, int inAct, int stage, DUNGEON_DIFFICULTY difficulty)
    {
        // Returns the first non-empty SceneName among the stage's waves, or null if none has one.
        SWaveInfo[] waves = GetStageData(world, inAct, stage, difficulty);
        foreach (SWaveInfo info in waves)
        {
            if (!String.IsNullOrEmpty(info.SceneName))
            {
                return info.SceneName;
            }
        }
        return null;
    }

    public Dictionary<string, List<SWaveInfo>> WAVE_INFOS
    {
        // Exposes the live dictionary rather than clones, unlike GetWaveData.
        get { return waveInfos; }
    }

    /// <summary>
    /// 길드 레이드 보상을 나타낸다.
    /// </summary>
    public void Initialize_WorldBossRewardTable()
    {
        System.GC.Collect();
        Debug.LogWarning("[Initialize_GuildRaidRewardTable] Load csv file");

        string WorldBossRewardData_source = AssetBundleManager.Instance().LoadGameData("WorldBossRewardData");
        if (String.IsNullOrEmpty(WorldBossRewardData_source))
            throw new System.Exception("WorldBossRewardData.csv is null");

        CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(WorldBossRewardData_source, true);
        WorldBossRewardDatas = new Dictionary<int, CWorldBossReward>(reader.ROWS);
        for (int i = 0; i < reader.ROWS; i++)
        {
            try
            {
                CWorldBossReward data = new CWorldBossReward();
                data.id = reader.GetDataInt(i, "id");
                data.RankMin = reader.GetDataInt(i, "RankMin");
                data.RankMax = reader.GetDataInt(i, "RankMax");
                data.PercentMin = reader.GetDataInt(i, "PercentMin");
                data.PercentMax = reader.GetDataInt(i, "PercentMax");
                data.Reward_0_Type1 = reader.GetDataEnum<REWARD_TYPE>(i, "Reward_0_Type1");
                data.Reward_0_Type2 = reader.GetData(i, "Reward_0_Type2");
                data.Reward_0_Type3 = reader.GetData(i, "Reward_0_Type3");
                data.Reward_0_Value = reader.GetData(i, "Reward_0_Value");
                data.Reward_1_Type1 = reader.GetDataEnum<REWARD_TYPE>(i, "Reward_1_Type1");
                data.Reward_1_Type2 = reader.GetData(i, "Reward_1_Type2");
                data.Reward_1_Type3 = reader.GetData(i, "Reward_1_Type3");
                data.Reward_1_Value = reader.GetData(i, "Reward_1_Value");
                data.Reward_2_Type1 = reader.GetDataEnum<REWARD_TYPE>(i, "Reward_2_Type1");
                data.Reward_2_Type2 = reader.GetData(i, "Reward_2_Type2");
                data.Reward_2_Type3 = reader.GetData(i, "Reward_2_Type3");
                data.Reward_2_Value = reader.GetData(i, "Reward_2_Value");

                // A repeated id is logged and the later row is dropped, so the first row with each
                // id is kept.
                if (!WorldBossRewardDatas.ContainsKey(data.id))
                    WorldBossRewardDatas.Add(data.id, data);
                else
                    Debug.Log("[Initialize_WorldBossRewardTable] Duplicate key (WorldBossReward id:" + data.id + ")");
            }
            catch (FormatException e)
            {
                Debug.LogError(e.ToString());
                continue;
            }
        }
    }

    public CWorldBossReward[] GetWorldBossRewardArr()
    {
        // Returns null rather than an empty array when the table is missing or has no rows, so
        // callers must check for null.
        if (WorldBossRewardDatas == null || WorldBossRewardDatas.Count == 0)
        {
            Debug.LogWarning("WorldBossRewardDatas Is Null or Empty");
            return null;
        }
        var arr = new List<CWorldBossReward>();
        // The order follows dictionary enumeration and is not sorted by rank.
        foreach(var v in WorldBossRewardDatas)
        {
            arr.Add(v.Value);
        }
        return arr.ToArray();
    }
}
