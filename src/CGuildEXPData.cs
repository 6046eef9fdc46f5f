/// <summary>
/// One row per guild level, holding its experience, member cap, buff level and reward level.
/// </summary>
public class CGuildEXPData
{
	// 길드 레벨
	public int guildLevel;
	// 길드 경험치
	public int guildExp;
	// 길드원 최대 수
	public int guildPlayerMaxCount;
    // 버프 레벨
    public int buffLevel;
    // 보상 레벨
    public int rewardLevel;
}
