/*
 * Holds one quest row: its category and type, what must be done (require type, target ids and
 * count), a trigger for adding the quest, and up to three rewards, each with a type and two string
 * values. The name, content and summary properties build localization keys from a category letter
 * and the id. For example, a DAILY quest with id 12 gives "Text_Quest_D12_Name". The festival
 * check is handed to FestivalFunctions.
 */
using UnityEngine;
using QUEST_INFO;

public class CQuestData
{
    public int id;
    public QUEST_CATEGORY category;
    public QUEST_TYPE type;
    public CSDataLibrary.REWARD_TYPE require_type;
    public QUEST_SHORTCUT shortcut_type;
    public int[] require_type_ids;    // string[]//스태이지 //int
    public int require_cnt;

    public QUEST_ADD_TRIGGER add_trigger;
    public string add_trigger_value;

    public CSDataLibrary.REWARD_TYPE reward_0_type;
    public string reward_0_value_0;
    public string reward_0_value_1;
    public CSDataLibrary.REWARD_TYPE reward_1_type;
    public string reward_1_value_0;
    public string reward_1_value_1;
    public CSDataLibrary.REWARD_TYPE reward_2_type;
    public string reward_2_value_0;
    public string reward_2_value_1;

    /// <summary>
    /// Gives a single target only when exactly one id is listed. A null or empty array returns 0,
    /// and so does an array with two or more ids, so quests with several targets must read
    /// require_type_ids directly.
    /// </summary>
    public int require_type_id
    {
        get
        {
            if (null == require_type_ids || 0 == require_type_ids.Length)
                return 0;

            if (1 == require_type_ids.Length)
                return require_type_ids[0];

            return 0;
        }
    }

    public string NameDesc
    {
        get
        {
            return "Text_Quest_" + CATE_POSTFIX + id + "_Name";
        }
    }

    public string ContentDesc
    {
        get
        {
            return "Text_Quest_" + CATE_POSTFIX + id + "_Content";
        }
    }

    public string SummaryDesc
    {
        get
        {
            return "Text_Quest_" + CATE_POSTFIX + id + "_Summary";
        }
    }

    /// <summary>
    /// The four festival categories share the letter F. Any category not listed gives an empty
    /// postfix, so an id of 12 then yields "Text_Quest_12_Name" with no letter.
    /// </summary>
    protected string CATE_POSTFIX
    {
        get
        {
            string ret = string.Empty;

            switch( category )
            {
                case QUEST_CATEGORY.DAILY:
                    ret = "D";
                    break;
                case QUEST_CATEGORY.WEEKLY:
                    ret = "W";
                    break;
                case QUEST_CATEGORY.ACHIEVEMENT:
                    ret = "A";
                    break;
                case QUEST_CATEGORY.SCENARIO:
                    ret = "S";
                    break;
                case QUEST_CATEGORY.MISSION:
                    ret = "T";
                    break;
                case QUEST_CATEGORY.MONTHLY:
                    ret = "M";
                    break;
				case QUEST_CATEGORY.FESTIVAL:
				case QUEST_CATEGORY.FESTIVAL1:
				case QUEST_CATEGORY.FESTIVAL2:
				case QUEST_CATEGORY.FESTIVAL3:
					ret = "F";
					break;
                default:
                    return string.Empty;
            }
            return ret;
        }
    }

	/// <summary>
	/// 축제 퀘스트인가
	/// </summary>
	public bool IsFestival
	{
		get { return FestivalFunctions.IsFestivalQuest(category); }
	}
}
