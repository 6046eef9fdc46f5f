/*
 * Fills a guild's score panel: name and emblem from the guild info, and season ranking, record,
 * winning streak and today's points from the war info. Either argument may be null, and each null
 * case resets its labels.
 */
using UnityEngine;
using SystemEx;
using Assets.script.Guild.GuildWar;

public class GuildWarGuildScore : MonoBehaviour
{
	public UILabel		GuildName;
	public UITexture	GuildMark;
	public GameObject	WinningStreakContainer;
	public UILabel		WinningStreakRecord;
	public UILabel		ScoreAndRank;
	public UILabel		WarRecord;
	public UILabel		TodayBattlePoint;

	public void Initialize(GuildWarGuildInfo guildInfo, GuildWarInfo warInfo)
	{
		if (guildInfo == null)
		{
			GuildName.text		= string.Empty;
			GuildMark.mainTexture	= null;
		}
		else
		{
			GuildName.text = guildInfo.name;
			CGuildMarkData data = GameDataTable.Instance().GetGuildMarkData(guildInfo.emblem);
			if (data != null)
			{
				string texturePath = data.EMBLEM_PATH;
				// The icon is requested and read at once; if it is not yet available the mark
				// keeps whatever texture it already had.
				UtilFunctions.GetTextureLoader().RequestIcon(texturePath);
				Texture texture	= UtilFunctions.GetTextureLoader().GetIcon(texturePath);
				if (texture != null)
				{
					GuildMark.mainTexture = texture;
				}
			}			
		}

		WinningStreakContainer.SetActive(false);
		if (warInfo == null)
		{
			ScoreAndRank.text	= Localization.Get("Text_GuildWar_NoRankingRecord");
			WarRecord.text		= Localization.Get("Text_GuildWar_NoBattleRecord");
			TodayBattlePoint.text	= "0";
		}
		else
		{
			// A guild that has played no matches gets the same "no record" texts as missing war
			// info, but today's points are still shown.
			if (warInfo.win + warInfo.draw + warInfo.lose == 0)
			{
				ScoreAndRank.text	= Localization.Get("Text_GuildWar_NoRankingRecord");
				WarRecord.text		= Localization.Get("Text_GuildWar_NoBattleRecord");
			}
			else
			{
				ScoreAndRank.text	= string.Format(Localization.Get("Text_GuildWar_SeasonScoreAndRankFormat"), warInfo.score, warInfo.rank);
				// The record format receives wins, losses, then draws.
				WarRecord.text		= string.Format(Localization.Get("Text_GuildWar_SeasonBattleRecordFormat"), warInfo.win, warInfo.lose, warInfo.draw);
			}
			
			// The streak badge only appears from three consecutive victories up.
			if (warInfo.victories >= 3)
			{
				WinningStreakContainer.SetActive(true);
				WinningStreakRecord.text = string.Format(Localization.Get("Text_GuildWar_WinningStreakRecordFormat"), warInfo.victories);
			}
			
			// Today's points are kept plus taken flags, so keep_flags 2 and take_flags 3 show "5".
			TodayBattlePoint.text	= string.Format("{0}", warInfo.keep_flags + warInfo.take_flags);
		}
	}
}
