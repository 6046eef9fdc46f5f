/*
 * Shows one guild's season ranking row: a rank badge or rank text, the emblem, level with name,
 * and score. Clicking it opens that guild's detail view.
 */
using UnityEngine;
using Assets.script.Guild.GuildWar;

public class GuildWarSeasonGuildRankingSlot : MonoBehaviour {
    public GameObject[] TopRanker;
    public UILabel Ranking;
    public UITexture Emblem;
    public UILabel LevelName;
    public UILabel Score;

    /// <summary>
    /// Kept from Initialize for OnGuildDetailInfo.
    /// </summary>
    private long guildId;

    public void Initialize(GuildSeasonRankingInfo guildWarSeasonInfo)
    {
        guildId = guildWarSeasonInfo.id;

        for(int i=0; i<TopRanker.Length; i++)
        {
            TopRanker[i].SetActive(false);
        }

        // With no wins, draws or losses, the no-record text is shown. Ranks 1 to TopRanker.Length
        // light badge rank - 1 with an empty label, e.g. rank 2 lights TopRanker[1]. Any other
        // rank uses the formatted ranking text.
        if(guildWarSeasonInfo.win + guildWarSeasonInfo.draw + guildWarSeasonInfo.lose == 0)
        {
            Ranking.text = Localization.Get("Text_GuildWar_NoRankingRecord");
        }
        else if(guildWarSeasonInfo.rank <= TopRanker.Length)
        {
            TopRanker[guildWarSeasonInfo.rank - 1].SetActive(true);
            Ranking.text = string.Empty;
        }
        else
        {
            Ranking.text = string.Format(Localization.Get("Text_League_Ranking"), guildWarSeasonInfo.rank);
        }

        CGuildMarkData guildMarkData = GameDataTable.Instance().GetGuildMarkData(guildWarSeasonInfo.emblem);
        if(guildMarkData != null)
        {
            string emblemPath = guildMarkData.EMBLEM_PATH;
            // The icon is requested and read back at once, so the emblem is set only if the loader
            // already holds the texture; otherwise Emblem keeps its previous texture.
            UtilFunctions.GetTextureLoader().RequestIcon(emblemPath);

            Texture texture = UtilFunctions.GetTextureLoader().GetIcon(emblemPath);
            if(texture != null)
            { Emblem.mainTexture = texture; }
        }

        LevelName.text = string.Format("Lv.{0} {1}", guildWarSeasonInfo.level, guildWarSeasonInfo.name);
        Score.text = string.Format(Localization.Get("Text_League_Score"), guildWarSeasonInfo.score);
    }

    public void OnGuildDetailInfo()
    {
        GuildScript guildScript = UtilFunctions.GetUIRoot().GetComponentInChildren<GuildScript>();
        if(guildScript != null)
        { guildScript.OnGuildInfoFromID(guildId); }
    }
}
