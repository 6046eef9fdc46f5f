/*
 * Holds labels and a texture for the player's own world boss score. Initialize looks up the user
 * info and the leader hero's character record.
 */
using UnityEngine;

public class WorldBossMyScoreInfo : MonoBehaviour {
	public UILabel Ranking;
	public UILabel RankingPercent;
	public UITexture Texture;
	public UILabel Level;
	public UILabel Name;
	public UILabel currentScore;
	public UILabel MaxScore;

	public void Initialize(long Rank, float Percent, long Score, long MaxScore)
	{
		UserInfo info = UserDataManager.Instance ().userinfo;
		CharacterInformation Leader = UserDataManager.Instance ().charInfo[info.leaderHeroID];
	}
}
