/*
 * Fills the player's own guild season card. When a season ranking record exists, every field comes
 * from it. Otherwise the card is built from the guild info: the master's name is looked up among
 * the guild members, the score is zero, and the rank shows the no-record text.
 */
using UnityEngine;
using Assets.script.Guild.GuildWar;

public class GuildWarSeasonRecord : MonoBehaviour {
    public UITexture Emblem;
    public UILabel Level;
    public UILabel Name;
    public UILabel GuildMasterName;
    public UILabel GuildMemberCount;
    public UILabel Score;
    public UILabel Rank;

    /// <summary>
    /// rankingInfo takes priority; guildInfo is read only when rankingInfo is null, and must then
    /// be non-null.
    /// </summary>
    public void Initialize(MyGuildSeasonRankingInfo rankingInfo, GuildInfo guildInfo)
    {
        if(rankingInfo != null)
        {
            CGuildMarkData guildMarkData = GameDataTable.Instance().GetGuildMarkData(rankingInfo.emblem);
            if(guildMarkData != null)
            {
                string emblemPath = guildMarkData.EMBLEM_PATH;
                // Requested and read back at once, so the emblem is set only when the texture is
                // already loaded.
                UtilFunctions.GetTextureLoader().RequestIcon(emblemPath);

                Texture texture = UtilFunctions.GetTextureLoader().GetIcon(emblemPath);
                if(texture != null)
                { Emblem.mainTexture = texture; }
            }

            Level.text = string.Format("Lv.{0}", rankingInfo.level);
            Name.text = rankingInfo.name;
            GuildMasterName.text = rankingInfo.leader_name;
            // Member count is shown against a fixed 30, e.g. "24/30".
            GuildMemberCount.text = string.Format("{0}/{1}", rankingInfo.members, 30);
            Score.text = string.Format(Localization.Get("Text_League_Score"), rankingInfo.score);
        
            // With no wins, draws or losses there is no ranking record to show.
            if(rankingInfo.win + rankingInfo.draw + rankingInfo.lose == 0)
            {
                Rank.text = Localization.Get("Text_GuildWar_NoRankingRecord");
            }
            else
            {
                Rank.text = string.Format(Localization.Get("Text_League_Ranking"), rankingInfo.rank);
            }
        }
        else
        {
            CGuildMarkData guildMarkData = GameDataTable.Instance().GetGuildMarkData(guildInfo.emblem);
            if(guildMarkData != null)
            {
                string emblemPath = guildMarkData.EMBLEM_PATH;
                UtilFunctions.GetTextureLoader().RequestIcon(emblemPath);

                Texture texture = UtilFunctions.GetTextureLoader().GetIcon(emblemPath);
                if(texture != null)
                { Emblem.mainTexture = texture; }
            }

            Level.text = string.Format("Lv.{0}", guildInfo.level);
            Name.text = guildInfo.name;
            // Stays empty when the member list is missing or has no entry matching owner.
            GuildMasterName.text = string.Empty;
            if(guildInfo.guild_members != null)
            {
                GuildMemberInformation owner = guildInfo.guild_members.Find(member => member.nfguid == guildInfo.owner);
                if(owner != null)
                { GuildMasterName.text = owner.name; }
            }
            GuildMemberCount.text = string.Format("{0}/{1}", guildInfo.members, 30);
            Score.text = string.Format(Localization.Get("Text_League_Score"), 0);
            Rank.text = Localization.Get("Text_GuildWar_NoRankingRecord");
        }
    }
}
