using UnityEngine;

/// <summary>
/// One row of the tower ranking: rank, friend name and level, and the clear time.
/// </summary>
public class FriendRankInfoSlot : MonoBehaviour
{
	public UILabel rankLabel;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel timeLabel;
	public UITexture portrait;

	public TowerRankInfo towerRankInfo { get; protected set; }
	public FriendInformation friendInfo { get { return towerRankInfo != null ? towerRankInfo.friendInfo : null; } }

	public void Initialize(TowerRankInfo info)
	{
		towerRankInfo = info;

		if (rankLabel != null)
			rankLabel.text = info.rank.ToString();

		if (timeLabel != null)
			timeLabel.text = MakeTimeSpanString(info.timespan);

		FriendStageInfoSlot.Fill(info.friendInfo, nameLabel, levelLabel, portrait);
	}

	/// <summary>
	/// Timespan in seconds, written the same way as the battle ranking rows.
	/// </summary>
	public static string MakeTimeSpanString(long timespan)
	{
		return BattleRankingSlot.MakeTimeSpanString(timespan);
	}

	// Button: opens the user info popup.
	public void OnUserInfo()
	{
		SendMessageUpwards("OnRankUserInfo", this);
	}
}
