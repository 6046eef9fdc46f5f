/*
 * Shows one guild member on the guild war board and holds that member's info for other scripts.
 * Initialize stores the player and member info exposed through NUMBER, MEMBER_INFO and
 * PLAYER_INFO, which GuildWarDefenceDeckScript reads, and draws the name, leader, flag markers and
 * the defending state. SetBattleEffect reads the stored member info, so Initialize must run first.
 */
using UnityEngine;
using SystemEx;
using Assets.script.Guild.GuildWar;

public class GuildWarMemberSlot : MonoBehaviour
{
	public	UILabel		numberLabel;
	public	UILabel		nameLabel;
	public	HeroSlot	slot;
	public	GameObject[]	remainPoint1;
	public	GameObject[]	remainPoint2;
	public	GameObject	battleObj;
	public	GameObject	battleEffect;

	protected	int 			number;
	protected	GuildWarMemberInfo	curMemberInfo		= null;
	protected	GuildWarPlayerInfo	curPlayerInfo		= null;


	public int NUMBER
	{
		get { return number; }
	}

	public GuildWarMemberInfo MEMBER_INFO
	{
		get { return curMemberInfo; }
	}

	public GuildWarPlayerInfo PLAYER_INFO
	{
		get { return curPlayerInfo; }
	}

	public void Initialize(GuildWarPlayerInfo playerInfo, GuildWarMemberInfo memberInfo, int number)
	{
		curMemberInfo		= memberInfo;
		curPlayerInfo		= playerInfo;
	
		this.number			= number;
	
		if (numberLabel != null)
		{
			numberLabel.text = number.ToString();
		}

		if (nameLabel != null)
		{
			// Names longer than four characters are cut: "Alexander" shows as "Alex...".
			if(playerInfo.name.Length > 4)
			{
				nameLabel.text = playerInfo.name.Substring(0, 4) + "...";
			}
			else
			{
				nameLabel.text = playerInfo.name;
			}
		}

		SetRemainPoint(memberInfo.defence_deck_flags0, memberInfo.defence_deck_flags1);
		slot.Initialize((BaseInformation)playerInfo.leaderInfo);

		if (battleObj != null)
		{
			// The battle marker and effect show only while the member is defending.
			battleObj.SetActive(memberInfo.is_defence);
		}

		if (battleEffect != null)
		{
			battleEffect.SetActive(memberInfo.is_defence);
		}
	}

	/// <summary>
	/// Each row of three markers lights the first PointN of them, one row per defence deck.
	/// </summary>
	void SetRemainPoint(int Point1, int Point2)
	{
		for (int i = 0; i < 3; i++)
		{
			if(Point1 <= i)
			{
				remainPoint1[i].SetActive(false);
			}
			else
			{
				remainPoint1[i].SetActive(true);
			}

			if(Point2 <= i)
			{
				remainPoint2[i].SetActive(false);
			}
			else
			{
				remainPoint2[i].SetActive(true);
			}
		}
	}

	/// <summary>
	/// Only a defending member's effect is toggled; the others stay off.
	/// </summary>
	public void SetBattleEffect(bool bActive)
	{
		if (curMemberInfo.is_defence && battleEffect != null)
		{
			battleEffect.SetActive(bActive);
		}
	}

}
