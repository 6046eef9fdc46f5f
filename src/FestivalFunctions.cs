/*
 * Maps festival name strings to localized menu texts and quest categories, and checks whether a
 * festival's final reward is still unclaimed.
 */
using System.Collections.Generic;

public static class FestivalFunctions
{
	/// <summary>
	/// With next set it returns the following festival's text, so FESTIVAL1 gives the FESTIVAL_2
	/// text; names without a mapping give an empty string.
	/// </summary>
	public static string GetMiddleMenuFestivalNameText(string festivalName, bool next)
	{
		if (next)
		{
			switch (festivalName)
			{
			case "FESTIVAL1":
				return Localization.Get("Text_MiddleMenu_FESTIVAL_2");
			case "FESTIVAL2":
				return Localization.Get("Text_MiddleMenu_FESTIVAL_3");
			}
		}
		else
		{
			switch (festivalName)
			{
			case "FESTIVAL1":
				return Localization.Get("Text_MiddleMenu_FESTIVAL_1");
			case "FESTIVAL2":
				return Localization.Get("Text_MiddleMenu_FESTIVAL_2");
			case "FESTIVAL3":
				return Localization.Get("Text_MiddleMenu_FESTIVAL_3");
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Only FESTIVAL1 and FESTIVAL2 have lock texts; any other name returns empty.
	/// </summary>
	public static string GetMiddleMenuFestivalLockText(string festivalName)
	{
		switch (festivalName)
		{
		case "FESTIVAL1":
			return Localization.Get("Text_MiddleMenu_Lock_FESTIVAL_1");
		case "FESTIVAL2":
			return Localization.Get("Text_MiddleMenu_Lock_FESTIVAL_2");
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Unknown names, including the empty string, map to NONE.
	/// </summary>
	public static QUEST_CATEGORY GetFestivalCategory(string festivalName)
	{
		switch (festivalName)
		{
		case "FESTIVAL":
			return QUEST_CATEGORY.FESTIVAL;
		case "FESTIVAL1":
			return QUEST_CATEGORY.FESTIVAL1;
		case "FESTIVAL2":
			return QUEST_CATEGORY.FESTIVAL2;
		case "FESTIVAL3":
			return QUEST_CATEGORY.FESTIVAL3;
		default:
			return QUEST_CATEGORY.NONE;
		}
	}

	public static bool IsFestivalQuest(QUEST_CATEGORY category)
	{
		switch (category)
		{
		case QUEST_CATEGORY.FESTIVAL:
		case QUEST_CATEGORY.FESTIVAL1:
		case QUEST_CATEGORY.FESTIVAL2:
		case QUEST_CATEGORY.FESTIVAL3:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Returns false for an empty name, or once a FESTIVAL_COMPLETE quest of that category is
	/// FINISH; otherwise true, even when no such quest exists.
	/// </summary>
	public static bool CheckRemainFestivalQuest(string festivalName)
	{
		if (string.IsNullOrEmpty(festivalName))
		{
			return false;
		}
		QUEST_CATEGORY category = GetFestivalCategory(festivalName);
		Dictionary<long, QuestInformation> questInfos = UserDataManager.Instance().questInfos;
		foreach (QuestInformation info in questInfos.Values)
		{
			CQuestData protoData = GameDataTable.Instance().GetQuestData(info.proto_id);
			if (protoData != null && protoData.category == category && info.proto.type == QUEST_TYPE.FESTIVAL_COMPLETE && info.status == QUEST_STATUS.FINISH)
			{
				return false;
			}
		}
		return true;
	}
}
