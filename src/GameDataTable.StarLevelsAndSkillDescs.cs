/*
 * Serves several lookups from loaded game tables: dungeon close times and neighbouring-stage data,
 * the star-to-level band table and its costs, localized skill descriptions, and the world gacha
 * tables. Initialize_StarLevel fills starLevel, and every level and cost helper reads it through
 * GetStarLevel, which throws for a star without a row, so that loader must run before them.
 * CSkillDesc parses a hero id and skill id out of SkillName, fetches that skill's level
 * parameters, localizes some values and fills a localized template. Initialize_WorldGachaDatas
 * loads groups before products, since each product row attaches to an existing group by id.
 */
using UnityEngine;
using System;
using LitJson;
using System.Linq;
using System.Collections.Generic;
using CSDataLibrary;

public partial class GameDataTable : MonoBehaviour 
{
    protected class GuildContributionBuffDict : CSDataLibrary.SerializableDict<int, CGuildContributionBuff> { };

    /// <summary>
    /// Finds when the world's current opening ends. The listed fixed types return DateTime.MaxValue
    /// at once; GUERILLA, ARENA_DEFENCE_DECK and any unlisted type scan the world's reward rows. A
    /// row counts only while the current time is within its date range. It then gives the end of
    /// its close day, or, if today is an open weekday and the time falls in one of its slots, that
    /// slot's end. DateTime.MinValue comes back when no row is open.
    /// </summary>
    public DateTime GetDungeonCloseDate(WORLD_TYPE world)
    {
        WorldDungeonRewardData[] worldDungeonDatas = GetDungeonInfos(world);

        switch (world)
        {
            case WORLD_TYPE.DUNGEON:
            case WORLD_TYPE.PROP:
            case WORLD_TYPE.GOLDENCAT:
            case WORLD_TYPE.ARENA_OFFENSE:
            case WORLD_TYPE.SOUL:
            case WORLD_TYPE.EXAM:                                                           // 로컬에서는 월드 최종/닫힘 설정이 없으므로 MaxValue로 계산
                {
                    return DateTime.MaxValue;
                }
            case WORLD_TYPE.GUERILLA:
                {
                    break;
                }
            case WORLD_TYPE.ARENA_DEFENCE_DECK:
                {
                    break;
                }
        }

        // Every check below uses this single snapshot of UserDataManager's clock, so one call
        // compares all rows against the same moment.
        DateTime currentTime = UserDataManager.Instance().Now;

        // Stays MinValue, and is returned as such, when every row is skipped by the date check.
        DateTime lastTime = DateTime.MinValue;

        // Rows that pass overwrite lastTime in turn, so the last open row in array order decides
        // the result.
        foreach (WorldDungeonRewardData data in worldDungeonDatas)
        {
            // open_date is inclusive and close_date exclusive, so at exactly close_date the row is
            // already skipped.
            if (currentTime < data.open_date || data.close_date <= currentTime)                     // 월드가 닫혔는지 확인
            {
                continue;
            }

            // Set before the weekday check, so a row that is open by date but not on today's
            // weekday still yields 23:59:59 on its close day.
            lastTime = new DateTime(data.close_date.Year, data.close_date.Month, data.close_date.Day, 23, 59, 59, 0);

            // DayOfWeek casts to 0 for Sunday through 6 for Saturday, so open_day is matched
            // against those numbers.
            if (data.open_day.Contains((int)currentTime.DayOfWeek) == false)                        // 던전이 오픈 요일이 아닌 경우
            {
                continue;
            }

            
            // Each open time is added to today's date, so it carries the time of day on the
            // current day; an empty string gives DateTime.MinValue.
            DateTime[] s_open_times = new DateTime[5] {         string.IsNullOrEmpty(data.open_time01_str) ? DateTime.MinValue : currentTime.Date.Add(data.open_time01),
                                                                string.IsNullOrEmpty(data.open_time02_str) ? DateTime.MinValue : currentTime.Date.Add(data.open_time02),
                                                                string.IsNullOrEmpty(data.open_time03_str) ? DateTime.MinValue : currentTime.Date.Add(data.open_time03),
                                                                string.IsNullOrEmpty(data.open_time04_str) ? DateTime.MinValue : currentTime.Date.Add(data.open_time04),
                                                                string.IsNullOrEmpty(data.open_time05_str) ? DateTime.MinValue : currentTime.Date.Add(data.open_time05),
                                                        };
            
            // Empty slots start at DateTime.MinValue; with a non-negative open_min their window
            // ends in year 1 and cannot contain the current time.
            foreach (DateTime open_start in s_open_times)
            {
                var open_end = open_start.AddMinutes(data.open_min);

                // The slot matches only when the current time lies between its start and end.
                if (open_start <= currentTime && currentTime <= open_end)
                {
                    // open_end is open_start plus open_min minutes on the current day; for example
                    // 10:00 plus 90 minutes gives 11:30 today.
                    lastTime = open_end;
                    // Only this row's first matching slot is used; the break leaves just the slot
                    // loop, so later rows can still replace lastTime.
                    break;
                }
            }
        }

        return lastTime;
    }

    /// <summary>
    /// Returns stage data for a neighbouring area of DUNGEON and PROP worlds only. A stage above 8
    /// reads next_stage_id_1 from the stage before it, and stage 0 reads openflag_stage_desc from
    /// stage 1; that string is parsed as an id for GetWorldDungeonInfo. Stages 1 through 8, other
    /// world types, empty strings and looked-up rows with act 0 all give null.
    /// </summary>
    public WorldDungeonRewardData? GetDungeonMinMaxStageData(WORLD_TYPE type, int act, int stage, DUNGEON_DIFFICULTY difficulty)
    {
        switch(type)
        {
            case WORLD_TYPE.DUNGEON:
            case WORLD_TYPE.PROP:
                break;
            default:
                return null;
        }

        Func<int, WorldDungeonRewardData?> get_next_prev_info_with_openflag = (offset) =>
        {
            var stageInfo = GetStageRewardInfo(type, act, stage + offset, difficulty);
            // An act of 0 is taken to mean the stage row was not found.
            if (stageInfo.act == 0)
            {
                return null;
            }

            var stage_string = (offset == -1 ? stageInfo.next_stage_id_1 : stageInfo.openflag_stage_desc);
            if (string.IsNullOrEmpty(stage_string))
            {
                return null;
            }

            // int.Parse throws FormatException for a non-numeric id string, and nothing here
            // catches it.
            var minMax = GetWorldDungeonInfo(int.Parse(stage_string));
            if (minMax.act == 0)
            {
                return null;
            }

            return minMax;
        };

        // Example: stage 9 uses offset -1, so stage 8's next_stage_id_1 is read; stage 0 uses
        // offset +1 and reads stage 1's openflag_stage_desc.
        if (stage > 8)       // next
        {
            return get_next_prev_info_with_openflag(-1);
        }
        else if (stage == 0)   // prev
        {
            return get_next_prev_info_with_openflag(+1);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// One starlevel row: the absolute level band from minLevel to maxLevel for a star, with the
    /// prices for fusion, promotion and limit break at that star.
    /// </summary>
    public struct SStarLevel
    {
        public int star;
        public int minLevel;
        public int maxLevel;
        public int fusion_price;
        public int promote_price;
        public int limitbreak_price;
    };

    protected class StarLevelDict : SerializableDict<int, SStarLevel> { };

    protected class FusionExpInfo
    {
        public int level;
        public int star_0;
        public int star_1;
        public int star_2;
        public int star_3;
        public int star_4;
        public int star_5;
        public int star_6;
        public int super_chick;
    }

    /// <summary>
    /// Rebuilds starLevel from the starlevel table, keyed by star. A repeated star value makes
    /// Dictionary.Add throw ArgumentException and stops the load.
    /// </summary>
    protected void Initialize_StarLevel()
    {
        CSVReader reader = LoadTable("starlevel");
        starLevel = new Dictionary<int, SStarLevel>(reader.ROWS);

        // Stars past 6 are the bands a transcended hero reaches (star rate plus transcendence).
        for (int rowIndex = 0; rowIndex < reader.ROWS; ++rowIndex)
        {
            SStarLevel info = new SStarLevel();
            info.star = reader.GetDataInt(rowIndex, "star");
            info.minLevel = reader.GetDataInt(rowIndex, "minLevel");
            info.maxLevel = reader.GetDataInt(rowIndex, "maxLevel");
            info.fusion_price = reader.GetDataInt(rowIndex, "fusion_price");
            info.promote_price = reader.GetDataInt(rowIndex, "promote_price");
            info.limitbreak_price = reader.GetDataInt(rowIndex, "limitbreak_price");
            starLevel.Add(info.star, info);
        }
    }

    /// <summary>
    /// Shared lookup behind every level and cost getter here; an unknown star throws an Exception
    /// naming it rather than returning a default.
    /// </summary>
    protected SStarLevel GetStarLevel(int star)
    {
        if (starLevel.ContainsKey(star))
        {
            return starLevel[star];
        }

        throw new Exception("[GetStarLevel] star level not found(Star:" + star + ")");
    }

    /// <summary>
    /// The lowest star whose band holds the absolute level; the highest star past every band.
    /// </summary>
    public int GetStar(int level)
    {
        // Scans bands in ascending star order and returns the first that holds the level, so with
        // overlapping bands the lower star wins. A level in no band, whether above or below all of
        // them, returns the highest star; an empty table returns 0. Example with star 1 covering 1
        // to 20 and star 2 covering 21 to 30: level 10 gives 1, level 25 gives 2, level 40 gives
        // 2.
        int lastStar = 0;
        foreach (SStarLevel info in starLevel.Values.OrderBy(data => data.star))
        {
            if (info.minLevel <= level && level <= info.maxLevel)
            {
                return info.star;
            }
            lastStar = info.star;
        }

        return lastStar;
    }

    public int GetMinLevel(int star)
    {
        return GetStarLevel(star).minLevel;
    }

    public int GetMaxLevel(int star)
    {
        return GetStarLevel(star).maxLevel;
    }

    /// <summary>
    /// Absolute level of a level counted from 1 within the star's band.
    /// </summary>
    public int ConvertLevelToRealLevel(int star, int level)
    {
        // Example: if star 2's band starts at 21, level 5 within that star gives 21 + 5 - 1 = 25;
        // level 1 maps to minLevel itself.
        return GetMinLevel(star) + level - 1;
    }

    /// <summary>
    /// Highest level counted within the star's band; transcendence moves the top to the band of
    /// star + transLevel + transFusionLevel.
    /// </summary>
    public int GetStarMaxLevel(int star, int transLevel, int transFusionLevel = 0)
    {
        // Example: star 3 with minLevel 31 and one transcendence level uses star 4's maxLevel; if
        // that is 50, the result is 50 - 31 + 1 = 20. Throws when star + transLevel +
        // transFusionLevel has no row.
        return GetMaxLevel(star + transLevel + transFusionLevel) - GetMinLevel(star) + 1;
    }

    /// <summary>
    /// Each price getter reads one column of the star's row and throws through GetStarLevel for an
    /// unknown star.
    /// </summary>
    public int GetFusionCost(int star)
    {
        return GetStarLevel(star).fusion_price;
    }

    public int GetPromoteCost(int star)
    {
        return GetStarLevel(star).promote_price;
    }

    public int GetLimitBreakCost(int star)
    {
        return GetStarLevel(star).limitbreak_price;
    }

    /// <summary>
    /// Describes one skill for display. Several methods cut SkillName at fixed offsets from its
    /// first underscore: one character is skipped, the next six digits are the hero id, one more is
    /// skipped, and the next two digits are the skill number. For a name shaped like A_x123456_07
    /// that gives hero 123456 and skill 7. A name with no underscore starts the cut at index 1, and
    /// a too-short name makes Substring throw.
    /// </summary>
    public class CSkillDesc
    {
        public enum ESkillType
        {
            Leader,
            Passive,
            Active,
        }

        public int id;
        public ESkillType SkillType;
        public string SkillName;
        public string SkillDesc;
        public string IconPath;
        private static Dictionary<string, int> bmd;

        /// <summary>
        /// Checks only the last decimal digit of id: 1003 and 13 give true, 30 gives false.
        /// </summary>
        public bool IsTranscendence()
        {
            string id = this.id.ToString();

            if (id.EndsWith("3"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fetches the skill's level data and returns the raw string value of its first Cost
        /// parameter, or null when there is no data or no Cost key. Errors from parsing SkillName
        /// are not caught here.
        /// </summary>
        public string GetSkillCoolTime(int skillLevel)
        {
            int hash = SkillName.IndexOf('_') + 1;
            int heroId = int.Parse(SkillName.Substring(hash + 1, 6));
            int skillId = int.Parse(SkillName.Substring(hash + 8, 2));

            CHeroSkillLevelData sk = GameDataTable.Instance().GetSkillLevelData(heroId, skillId, skillLevel);
            if (sk != null)
            {
                foreach (KeyValuePairString kv in sk.Params)
                {
                    if (kv.Key == "Cost")
                    {
                        return kv.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the localized description for one skill level. The per-level key is used if it
        /// exists, else the level-free key. When the level's parameters are found, some are
        /// localized or turned into name lists, active skills may get a cooldown line, and the
        /// parameters are substituted into the text through UtilFunctions.FormatPropertyDict.
        /// Missing data or any exception gives the plain localized key text.
        /// </summary>
        public string GetSkillDesc(int skillLevel, bool displayCooltime = true)
        {
            string sn = null;

            // A level of 0 is logged and treated as level 1 for both the text key and the data
            // lookup.
            if (skillLevel == 0)
            {
                Debug.LogWarning("Skill Level : 0 ??");
                skillLevel = 1;
            }

            // For level 3 this builds Text_SkillDesc_ plus SkillName plus _03_Desc.
            // Localization.Get returning the key unchanged is taken as a missing entry, which
            // switches to the key without a level.
            sn = string.Format("Text_SkillDesc_{0}_0" + skillLevel + "_Desc", SkillName);
            if (Localization.Get(sn) == sn)
            {
                sn = string.Format("Text_SkillDesc_{0}_Desc", SkillName);
            }

            // Anything thrown while parsing SkillName or building the parameter dictionary is
            // logged, and the method falls back to the unformatted localized text.
            try
            {
                int hash = SkillName.IndexOf('_') + 1;
                int heroId = int.Parse(SkillName.Substring(hash + 1, 6));
                int skillId = 0;

                // Leader and Passive skills always read skill 102 or 101 at level 1, whatever
                // level was asked for; the text key built above still carries the requested level.
                switch (SkillType)
                {
                    case ESkillType.Leader:
                        {
                            skillId = 102;
                            skillLevel = 1;
                            break;
                        }
                    case ESkillType.Passive:
                        {
                            skillId = 101;
                            skillLevel = 1;
                            break;
                        }
                    default:
                        {
                            skillId = int.Parse(SkillName.Substring(hash + 8, 2));
                            break;
                        }
                }

                CHeroSkillLevelData selectedLevel = GameDataTable.Instance().GetSkillLevelData(heroId, skillId, skillLevel);
                if (selectedLevel != null)
                {
                    Dictionary<string, string> specialDict = new Dictionary<string, string>();

                    // Each parameter is converted and stored under its name; a repeated name makes
                    // Add throw, which the catch below turns into the plain text.
                    for (int i = 0; i < selectedLevel.Params.Length; i++)
                    {
                        string specialName = selectedLevel.Params[i].Key;
                        string specialValue = selectedLevel.Params[i].Value;

                        // For leader and passive skills a Type value is swapped for its localized
                        // name under Text_Leader_ or Text_Passive_ plus the value.
                        switch (SkillType)
                        {
                            case ESkillType.Leader:
                                {
                                    if (specialName.CompareTo("Type") == 0)
                                    {
                                        string typeKey = string.Format("Text_Leader_{0}", specialValue);
                                        specialValue = Localization.Get(typeKey);
                                    }
                                }
                                break;
                            case ESkillType.Passive:
                                {
                                    if (specialName.CompareTo("Type") == 0)
                                    {
                                        string typeKey = string.Format("Text_Passive_{0}", specialValue);
                                        specialValue = Localization.Get(typeKey);
                                    }
                                }
                                break;
                        }

                        // JobFlags is colon-separated, and a 1 at position j stands for JOB_TYPE j
                        // + 1. Names are joined with a slash, and exactly five set flags become
                        // the single all-jobs text. Example: 1:0:1:0:0 lists jobs 1 and 3.
                        if (specialName.CompareTo("JobFlags") == 0)
                        {
                            string[] flags = specialValue.Split(':');
                            string names = string.Empty;
                            int count = 0;
                            for (int j = 0; j < flags.Length; j++)
                            {
                                if (flags[j] == "1")
                                {
                                    JOB_TYPE job = (JOB_TYPE)(j + 1);
                                    // 클래스 정보 추가
                                    if (!string.IsNullOrEmpty(names))
                                    {
                                        names += "/";
                                    }
                                    string key = string.Format("TextCommonCharacter_Job_{0}", job);
                                    names += Localization.Get(key);
                                    count++;
                                }
                            }
                            if (count == 5)
                            {
                                specialValue = Localization.Get("TextCommonCharacter_Job_All");
                            }
                            else
                            {
                                specialValue = names;
                            }
                        }

                        // PropertyFlags positions 0 to 4 stand for Fire, Water, Forest, Light and
                        // Dark; a 1 past position 4 keeps PROPERTY_TYPE.None and still adds that
                        // key's text. Example: 0:1:0:0:1 lists Water and Dark, and five set flags
                        // give the all-properties text.
                        if (specialName.CompareTo("PropertyFlags") == 0)
                        {
                            string[] flags = specialValue.Split(':');
                            string names = string.Empty;
                            int count = 0;
                            for (int j = 0; j < flags.Length; j++)
                            {
                                if (flags[j] == "1")
                                {
                                    PROPERTY_TYPE property = PROPERTY_TYPE.None;
                                    switch (j)
                                    {
                                        case 0: property = PROPERTY_TYPE.Fire; break;
                                        case 1: property = PROPERTY_TYPE.Water; break;
                                        case 2: property = PROPERTY_TYPE.Forest; break;
                                        case 3: property = PROPERTY_TYPE.Light; break;
                                        case 4: property = PROPERTY_TYPE.Dark; break;
                                    }

                                    if (!string.IsNullOrEmpty(names))
                                    {
                                        names += "/";
                                    }
                                    string key = string.Format("Text_Common_Prop_{0}", property);
                                    names += Localization.Get(key);
                                    count++;
                                }
                            }
                            if (count == 5)
                            {
                                specialValue = Localization.Get("Text_Common_Prop_All");
                            }
                            else
                            {
                                specialValue = names;
                            }
                        }

                        specialDict.Add(specialName, specialValue);
                    }

                    string desc = Localization.Get(sn);

                    // A Cost of exactly 1 turns the cooldown line off even when it was requested;
                    // a non-numeric Cost throws into the catch.
                    if (displayCooltime && specialDict.ContainsKey("Cost"))
                    {
                        int cool = int.Parse(specialDict["Cost"]);
                        if (cool == 1)
                        {
                            displayCooltime = false;
                        }
                    }

                    // Only active skills get the cooldown text, appended after a space before
                    // substitution, so FormatPropertyDict processes it together with the
                    // description.
                    if (SkillType == ESkillType.Active && displayCooltime)
                    {
                        desc = string.Format("{0} {1}", Localization.Get(sn), Localization.Get("Text_SkillDesc_CoolTime"));
                    }

                    return UtilFunctions.FormatPropertyDict(desc, specialDict, null);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            // Reached when no level data exists or after a logged exception.
            return Localization.Get(sn);
        }

        // 레벨별 차이 계산 스트링 제작 **
        public string GetSkillLevelDesc(int skillLevel)
        {
            // Leader and passive skills keep an empty key for the final lookup. For an active
            // skill, an existing LevelDesc entry for the level is localized as is; otherwise the
            // text is built from parameter changes between the previous level and this one.
            string desc = string.Empty;
            if (SkillType == ESkillType.Leader || SkillType == ESkillType.Passive)
            {
                desc = string.Empty;
            }
            else
            {
                // D2 pads the level to two digits, so level 3 gives the _03_LevelDesc key.
                desc = string.Format("Text_SkillDesc_{0}_{1:D2}_LevelDesc", SkillName, skillLevel);
                // This checks Localization.dictionary directly, unlike GetSkillDesc, which
                // compares the result of Get with the key.
                if (Localization.dictionary.ContainsKey(desc) == false)
                {
                    int hash = SkillName.IndexOf('_') + 1;
                    int heroId = int.Parse(SkillName.Substring(hash+1, 6));
                    int skillId = 0;

                    switch (SkillType)
                    {
                        case ESkillType.Leader:
                            {
                                skillId = 102;
                                skillLevel = 1;
                                break;
                            }
                        case ESkillType.Passive:
                            {
                                skillId = 101;
                                skillLevel = 1;
                                break;
                            }
                        default:
                            {
                                skillId = int.Parse(SkillName.Substring(hash + 8, 2));
                                break;
                            }
                    }

                    //f 만약 레벨업 스킬이라면 base 렙과 새렙을 비교해야 함
                    CHeroSkillLevelData selectedLevel_Base = GameDataTable.Instance().GetSkillLevelData(heroId, skillId, skillLevel - 1); // 기준 레벨
                    // When either level has no data, the method falls through and localizes the
                    // LevelDesc key instead.
                    CHeroSkillLevelData selectedLevel_Up = GameDataTable.Instance().GetSkillLevelData(heroId, skillId, skillLevel);      // 가변 레벨

                    if ((selectedLevel_Base != null) && (selectedLevel_Up != null))
                    {
                        desc = string.Empty;

                        Dictionary<string, string> specialDict = new Dictionary<string, string>();
                        // The previous level's parameters are the baseline; a repeated key throws
                        // here, and this method has no catch.
                        for (int i = 0; i < selectedLevel_Base.Params.Length; i++)
                        {
                            specialDict.Add(selectedLevel_Base.Params[i].Key, selectedLevel_Base.Params[i].Value);
                        }

                        // Only keys present at both levels with different string values are
                        // listed; keys new at this level are ignored.
                        for (int i = 0; i < selectedLevel_Up.Params.Length; i++)
                        {
                            KeyValuePairString keyValuePair = selectedLevel_Up.Params[i];
                            if (specialDict.ContainsKey(keyValuePair.Key))
                            {
                                string baseValue = specialDict[keyValuePair.Key];
                                if (keyValuePair.Value.CompareTo(baseValue) != 0)
                                {
                                    string specialName = keyValuePair.Key;
                                    switch (keyValuePair.Key)
                                    {
                                        case "Level":
                                            {
                                                // This continue moves on to the next parameter, so a
                                                // changed Level value is not listed.
                                                continue;
                                            }
                                        case "Status1_Rate":
                                        case "Status2_Rate":
                                        case "Status3_Rate":
                                        case "Status1_Amount":
                                        case "Status2_Amount":
                                        case "Status3_Amount":
                                        case "Status1_Duration":
                                        case "Status2_Duration":
                                        case "Status3_Duration":
                                            {
                                                // Status parameters are renamed after their matching
                                                // Type entry: Status2_Amount with Status2_Type equal
                                                // to Buff becomes Buff_Amount. A missing Type entry
                                                // in the baseline throws KeyNotFoundException.
                                                var statusNameID = keyValuePair.Key.Substring(0, keyValuePair.Key.IndexOf('_'));               // Status1
                                                var statusAttriID = keyValuePair.Key.Substring(keyValuePair.Key.IndexOf("_") + 1);       // Rate, Amount, Duration
                                                var statusType = specialDict[statusNameID + "_Type"]; //Buff, StatusEffect
                                                specialName = statusType + "_" + statusAttriID;
                                                break;
                                            }
                                        case "Amount":
                                            {
                                                // AttackType이라는 속성이 있다면 AttackType_Amount를 사용한다.
                                                if (specialDict.ContainsKey("AttackType"))
                                                {
                                                    specialName = specialDict["AttackType"] + "_" + keyValuePair.Key;
                                                }
                                                break;
                                            }
                                    }

                                    // value 값 숫자면 두 숫자의 차 표시
                                    float newValue;
                                    // Non-numeric new values are skipped; a numeric new value with
                                    // a non-numeric baseline makes float.Parse throw.
                                    if (float.TryParse(keyValuePair.Value, out newValue))
                                    {
                                        float origin = float.Parse(baseValue);
                                        float delta = newValue - origin;

                                        if (Mathf.Abs(delta) > float.Epsilon)
                                        {
                                            // The sign picks Text_Dec_ or Text_Inc_ plus the
                                            // parameter name, filled with the absolute change.
                                            // Example: baseline 10 and new 15 give delta 5 and the
                                            // Text_Inc_ entry filled with 5; several changes are
                                            // joined by commas.
                                            string format = Localization.Get(string.Format(delta < 0 ? "Text_Dec_{0}" : "Text_Inc_{0}", specialName));

                                            if (0 < desc.Length)
                                            {
                                                desc += ", ";
                                            }
                                            desc += string.Format(format, Mathf.Abs(delta));
                                        }
                                    }
                                }
                            }
                        }
                        // The built text is returned without a further lookup, and is empty when
                        // no listed value changed numerically.
                        return desc;
                    }
                }
            }

            return Localization.Get(desc);
        }

        public string GetSkillName()
        {
            return Localization.Get("Text_SkillDesc_" + SkillName);
        }
    }

    /// <summary>
    /// Groups a hero's skills: one leader and one passive slot, plus any number of actives in list
    /// order.
    /// </summary>
    public class CSkillContainer
    {
        public CSkillDesc leaderSkill;
        public CSkillDesc passiveSkill;
        public List<CSkillDesc> activeSkills = new List<CSkillDesc>();
    }

    /// <summary>
    /// One prize row of a world gacha group, read from the product CSV.
    /// </summary>
    public class CWorldGachaProductData
    {
        public string productIcon;
        public string productName;
        public int shopType;
        public int worldValue;
        public REWARD_TYPE rewardType;
        public int rewardOption1;
        public int rewardOption2;
        public int rewardCount;

        /// <summary>The prize's first reward value: the count for currencies, else the first option.</summary>
        public int RewardValue0
        {
            get
            {
                switch (rewardType)
                {
                case REWARD_TYPE.GOLD:
                case REWARD_TYPE.CASH:
                case REWARD_TYPE.SOUL_COIN:
                case REWARD_TYPE.KEY:
                    return rewardCount;
                default:
                    return rewardOption1;
                }
            }
        }
    }

    /// <summary>
    /// One world gacha group with its two cooldowns; productDatas is keyed by shopType and filled
    /// by LoadWorldGachaProductDatasFromCSV.
    /// </summary>
    public class CWorldGachaData
    {
        public int id;
        public int renewalCoolMin;      // 다시뽑기 변경 딜레이
        public int gachaCoolSec;        // 다시뽑기 구입 딜레이
        public Dictionary<int, CWorldGachaProductData> productDatas;
    }

    /// <summary>
    /// Loads the group table, then the product table; the order is required because product rows
    /// attach only to groups already in worldGachaDatas. An empty or missing asset text throws
    /// before parsing.
    /// </summary>
    protected void Initialize_WorldGachaDatas()
    {
        System.GC.Collect();     // 해제

        Debug.LogWarning("[Initialize_WorldGachaDatas] Load csv file");

        var data = AssetBundleManager.Instance().LoadGameData("neneworldgachadata");
        if (string.IsNullOrEmpty(data))
        {
            throw new System.Exception("neneworldgachadata.csv is null");
        }
        LoadWorldGachaDatasFromCSV(data);

        data = AssetBundleManager.Instance().LoadGameData("neneworldgachagroupdata");
        if (string.IsNullOrEmpty(data))
        {
            throw new System.Exception("neneworldgachagroupdata.csv is null");
        }
        LoadWorldGachaProductDatasFromCSV(data);
    }

    protected void LoadWorldGachaDatasFromCSV(string csv_data)
    {
        CSDataLibrary.CSVReader file = CSDataLibrary.CSVReader.LoadCSV(csv_data, true);

        // Replaces any earlier table; each group starts with an empty product map, and a repeated
        // id makes Add throw.
        worldGachaDatas = new Dictionary<int, CWorldGachaData>();
        for (int i = 0; i < file.ROWS; ++i)
        {
            CWorldGachaData data = new CWorldGachaData();
            data.id = file.GetDataInt(i, "id");
            data.renewalCoolMin = file.GetDataInt(i, "renewal_cooldown");
            data.gachaCoolSec = file.GetDataInt(i, "gacha_cooldown");

            data.productDatas = new Dictionary<int, CWorldGachaProductData>();

            worldGachaDatas.Add(data.id, data);
        }
    }

    /// <summary>
    /// The id column here is the owning group's id. Rows for an unknown group are logged and
    /// skipped, and a repeated shop_type within one group makes Add throw.
    /// </summary>
    protected void LoadWorldGachaProductDatasFromCSV(string csv_data)
    {
        CSDataLibrary.CSVReader file = CSDataLibrary.CSVReader.LoadCSV(csv_data, true);
        
        for (int i = 0; i < file.ROWS; ++i)
        {
            int groupId = file.GetDataInt(i, "id");

            CWorldGachaData gachaData = null;

            if (worldGachaDatas.TryGetValue(groupId, out gachaData) == false)
            {
                Debug.LogError(string.Format("Cannot find world gacha data has id [{0}]", groupId));
                continue;
            }

            CWorldGachaProductData productData = new CWorldGachaProductData();

            productData.productIcon = file.GetData(i, "product_icon");                      // 상점화면 등에 표시될 아이콘. 없으면 리워드에 명시된 값을 사용.
            productData.productName = file.GetData(i, "product_name");                      // 상점화면 등에 표시될 상품명. 없으면 리워드에 명시된 값을 사용.
            productData.shopType = file.GetDataInt(i, "shop_type");                         // 상품 id
            productData.worldValue = file.GetDataInt(i, "world_value");                     // 상품 등급(보상의 중요도)
            productData.rewardType = file.GetDataEnum<REWARD_TYPE>(i, "reward_type");       // 보상 타입
            productData.rewardOption1 = file.GetDataInt(i, "reward_option01");              // 옵션(소울코인,원소석 서브타입에 사용됨)
            productData.rewardOption2 = file.GetDataInt(i, "reward_option02");
            productData.rewardCount = file.GetDataInt(i, "reward_count");                   // 상품 개수

            gachaData.productDatas.Add(productData.shopType, productData);
        }
    }

    /// <summary>
    /// This getter and the three below throw for an id with no loaded group rather than returning a
    /// default.
    /// </summary>
    public int GetGachaCoolSec(int id)
    {
        CWorldGachaData gachaData = null;

        if (worldGachaDatas.TryGetValue(id, out gachaData) == false)
        {
            throw new System.Exception(string.Format("Cannot find world gacha data has id [{0}]", id));
        }

        return gachaData.gachaCoolSec;
    }

    public int GetRenewalCoolMin(int id)
    {
        CWorldGachaData gachaData = null;

        if (worldGachaDatas.TryGetValue(id, out gachaData) == false)
        {
            throw new System.Exception(string.Format("Cannot find world gacha data has id [{0}]", id));
        }

        return gachaData.renewalCoolMin;
    }

    public List<CWorldGachaProductData> GetWorldGachaProductDatas(int id)
    {
        CWorldGachaData gachaData = null;

        if (worldGachaDatas.TryGetValue(id, out gachaData) == false)
        {
            throw new System.Exception(string.Format("Cannot find world gacha data has id [{0}]", id));
        }

        // Returns a new list of the group's products in dictionary enumeration order, not sorted
        // by shopType.
        return gachaData.productDatas.Values.ToList<CWorldGachaProductData>();
    }

    public CWorldGachaProductData GetWorldGachaProductData(int id, int shopType)
    {
        CWorldGachaData gachaData = null;

        if (worldGachaDatas.TryGetValue(id, out gachaData) == false)
        {
            throw new System.Exception(string.Format("Cannot find world gacha data has id [{0}]", id));
        }

        // An unknown shopType in a known group throws with both values in the message.
        if (gachaData.productDatas.ContainsKey(shopType) == true)
        {
            return gachaData.productDatas[shopType];
        }
        else
        {
            throw new System.Exception(string.Format("[GetWorldGachaData]world gacha data not found(Id:{0}, ShopType:{1})", id, shopType));
        }        
    }

}
