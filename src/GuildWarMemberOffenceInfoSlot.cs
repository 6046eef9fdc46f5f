/*
 * Fills one row of the member offence list: rank or top-rank badge, leader face, level, name,
 * remaining attacks, and today's and season's earned flags. The row remembers the member id so its
 * button can open that member's defence deck popup.
 */
using UnityEngine;
using SystemEx;
using Assets.script.Guild.GuildWar;

public class GuildWarMemberOffenceInfoSlot : MonoBehaviour
{
	public GameObject[]	TopRanker;
	public UILabel	Ranking;
	public UITexture	Face;
	public UILabel	Level;
	public UILabel	Name;
	public UILabel	RemainingBattlePoint;
	public GameObject	DefenceDeckButton;
	public UILabel	TodayEarnedPoint;
	public UILabel	SeasonEarnedPoint;
	public GuildWarDefenceDeckInfo DefenceDeckPopUp;

	long	memberId;

	public void Initialize(MemberOffenceInfo info, int oneBasedRank)
	{
		// Kept for ShowDefenceDeck.
		memberId	= info.playerInfo.nfguid;
		
		// All badges are cleared first; ranks up to the badge count light TopRanker[rank - 1] and
		// leave the number blank. With three badges, rank 2 lights TopRanker[1], and rank 4 shows
		// "4".
		for (int i = 0; i < TopRanker.Length; ++i)
		{
			TopRanker[i].SetActive(false);
		}

		if (oneBasedRank <= TopRanker.Length)
		{
			TopRanker[oneBasedRank - 1].SetActive(true);
			Ranking.text = string.Empty;
		}
		else
		{
			Ranking.text = oneBasedRank.ToString();
		}

		var player = info.playerInfo;
		Texture face	= UtilFunctions.GetTextureLoader().GetFace(player.leaderInfo.FACE);
		if (face != null)
		{
			Face.mainTexture = face;
		}
		Level.text	= string.Format("Lv.{0}", player.level);
		Name.text	= player.name;

		// 2 is constant.
		RemainingBattlePoint.text	= Localization.Format("Text_GuildWar_RemainBattleCountInfoFormat", 2 - info.memberWarInfo.attack_cnt_today, 2);
		// The deck button is hidden on the player's own row.
		DefenceDeckButton.SetActive(player.nfguid != UserDataManager.Instance().userinfo.nfguid);

		TodayEarnedPoint.text	= info.memberWarInfo.take_flags_today.ToString();
		SeasonEarnedPoint.text	= info.memberWarInfo.take_flags_season.ToString();
	}

	public void ShowDefenceDeck()
	{		
		DefenceDeckPopUp.InitializeForGuildMember(memberId);
	}
	
}
