/// <summary>
/// Quest list a quest belongs to. NONE is 0, the unset value; NORMAL is the same value.
/// </summary>
public enum QUEST_CATEGORY
{
	NONE = 0,
	DAILY,
	WEEKLY,
	MONTHLY,
	ACHIEVEMENT,
	SCENARIO,
	MISSION,
	FESTIVAL,
	FESTIVAL1,
	FESTIVAL2,
	FESTIVAL3,
	NORMAL = NONE,
}

/// <summary>
/// Goal of a quest.
/// </summary>
public enum QUEST_TYPE
{
	CLEAR,
	KILL,
	COLLECT,
	LOGIN,
	FESTIVAL_COMPLETE,
}

/// <summary>
/// Progress of a quest, read by name from server JSON.
/// </summary>
public enum QUEST_STATUS
{
	NONE = 0,
	IN_PROGRESS,
	COMPLETED,
	FINISH,
	ACTIVE,
}

/// <summary>
/// Screen a quest's shortcut button opens. NONE, 0, is a quest without a shortcut.
/// </summary>
public enum QUEST_SHORTCUT
{
	NONE = 0,
	HERO_SUMMON,
	HERO_FUSION,
	HERO_AWAKE,
	HERO_TRANS,
	HERO_TRANS_FUSION,
	HERO_MIX,
	ITEM_FUSION,
	ITEM_GRINDER,
	RUNE_FUSION,
	COMBINATION,
	JEWELRY_WORKSHOP,
	SOUL_EXTRACT,
	FRIENDSHIP,
	PROP,
	SOUL,
	EXAM,
	EXAM_HARD,
	GUERILLA,
	ADVENT,
	GOLDENCAT,
	CULVERT,
	WORLDBOSS,
	ARENA_OFFENSE,
	GUILDRAID,
	GUILDARENA,
}

/// <summary>
/// When a quest is added; read by name from the quest table.
/// </summary>
public enum QUEST_ADD_TRIGGER
{
}
