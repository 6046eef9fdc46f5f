/*
 * Shows one guild in the total ranking list: rank, emblem, level and name, score and turn count. A
 * detail button opens that guild's info using the stored id.
 */
using UnityEngine;
using CSNetwork;

public class GuildRaidTotalRankingSlot : MonoBehaviour {

    public GameObject[] TopRanker;

    public UILabel Ranking;

    public UITexture Emblem;

    public UILabel LevelName;

    public UILabel Score;

	public UILabel turnCount;

    public UIButton btnGuildDetailInfo;

    /// <summary>
    /// Stored for OnGuildDetailInfo, the button handler.
    /// </summary>
    private long guildId;

    public void Initialize(GuildRaidTotalRankData guildTotalRankInfo) {
        guildId = guildTotalRankInfo.id;

        if(btnGuildDetailInfo != null) {
            // Cleared before adding, so a reused row does not stack handlers.
            btnGuildDetailInfo.onClick.Clear();
            btnGuildDetailInfo.onClick.Add(new EventDelegate(OnGuildDetailInfo));
        }

        for(int i = 0; i < TopRanker.Length; ++i) {
            TopRanker[i].SetActive(false);
        }

        // Ranks up to the number of TopRanker badges show badge rank − 1 instead of text. For
        // example, with 3 badges, rank 2 shows TopRanker[1] and rank 4 shows the localized rank
        // text.
        if(guildTotalRankInfo.rank <= TopRanker.Length) {
            TopRanker[guildTotalRankInfo.rank - 1].SetActive(true);
            Ranking.text = string.Empty;
        }
        else {
            Ranking.text = string.Format(Localization.Get("Text_League_Ranking"), guildTotalRankInfo.rank);
        }

        // 엠블럼 정보 
        CGuildMarkData guildMarkData = GameDataTable.Instance().GetGuildMarkData(guildTotalRankInfo.emblem);
        if(guildMarkData != null) {
            string emblemPath = guildMarkData.EMBLEM_PATH;

            UtilFunctions.GetTextureLoader().RequestIcon(emblemPath);
            Texture emblem_t = UtilFunctions.GetTextureLoader().GetIcon(emblemPath);
            
            if(emblem_t != null)
                Emblem.mainTexture = emblem_t;
        }

        LevelName.text = string.Format("Lv.{0} {1}", guildTotalRankInfo.level, guildTotalRankInfo.name);
        Score.text = UtilFunctions.GetMoneyUnit(guildTotalRankInfo.score);
		// turnCount is optional on this row; the own-guild row in the ranking window builds the
		// same format.
		if(turnCount != null) {
			string turnCountFormat = string.Format("({0})", Localization.Get("Text_ComboAttendanceInfo_Count"));
			turnCount.text = string.Format(turnCountFormat, guildTotalRankInfo.turnCount);
		}
    }

    public void OnGuildDetailInfo() {
        // Searches the UI root for a GuildScript; nothing happens if none is found.
        GuildScript guildScript = UtilFunctions.GetUIRoot().GetComponentInChildren<GuildScript>();
        if(guildScript != null)
            guildScript.OnGuildInfoFromID(guildId);
    }
}
