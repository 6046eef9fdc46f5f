/*
 * Fills one ranking row from a DungeonRankInfo: user info, rank, clear time, up to
 * HeroSlots.Length heroes, a top-10 mark and a mark for the player's own row. MakeTimeSpanString
 * turns seconds into a localized hours, minutes and seconds string. OnUserInfo opens the user
 * popup from the stored entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleRankingSlot : MonoBehaviour
{
	public UILabel Timespan;

	public UILabel PlayTime;

	public UILabel Rank;

	public FriendStageInfoSlot UserInfoSlot;

	public HeroSlot[] HeroSlots;

	public GameObject Top10MarkObj;

	public GameObject MyRankObj;

	public UserInfoPopup InfoPopup;

	protected DungeonRankInfo rankInfo;

	public void Initialize(DungeonRankInfo info)
	{
		if (UserInfoSlot != null)
		{
			UserInfoSlot.Initialize(new FriendStageInfo
			{
				friendInfo = info.friendInfo
			});
		}
		if ((bool)Rank)
		{
			Rank.text = info.rank.ToString();
		}
		if ((bool)PlayTime)
		{
			PlayTime.text = MakeTimeSpanString(info.timespan);
		}
		for (int i = 0; i < HeroSlots.Length; i++)
		{
			HeroSlot heroSlot = HeroSlots[i];
			if (!(heroSlot == null))
			{
				heroSlot.gameObject.SetActive(value: false);
			}
		}
		// All heroes of the entry share these item and rune lookups keyed by id; ToDictionary
		// throws on a duplicate id, and the rune lookup stays null when the entry has no runes.
		Dictionary<long, NewItemInformation> ITEMS = info.itemInfo.ToDictionary((NewItemInformation v) => v.id, (NewItemInformation v) => v);
		Dictionary<long, RuneInformation> RUNES = (info.runeInfo != null) ? info.runeInfo.ToDictionary((RuneInformation v) => v.id, (RuneInformation v) => v) : null;
		for (int j = 0; j < info.heroInfo.Count && j < HeroSlots.Length; j++)
		{
			CharacterInformationFriend characterInformationFriend = info.heroInfo[j];
			if (characterInformationFriend != null)
			{
				characterInformationFriend.ITEMS = ITEMS;
				characterInformationFriend.RUNES = RUNES;
				HeroSlot heroSlot2 = HeroSlots[j];
				if (!(heroSlot2 == null))
				{
					// The hero's id is set to 0 before the slot is initialized with it.
					characterInformationFriend.id = 0L;
					heroSlot2.gameObject.SetActive(value: true);
					heroSlot2.Initialize(characterInformationFriend);
				}
			}
		}
		if ((bool)Top10MarkObj)
		{
			Top10MarkObj.SetActive(info.rank <= 10);
		}
		if ((bool)MyRankObj)
		{
			// With no user info, the own-row check compares against 0.
			long myGuid = (UserDataManager.Instance().userinfo != null) ? UserDataManager.Instance().userinfo.nfguid : 0;
			MyRankObj.SetActive(info.nfguid == myGuid);
		}
		rankInfo = info;
	}

	/// <summary>
	/// Splits seconds into parts: 3725 gives 1 hour, 2 minutes and 5 seconds. Hours and minutes
	/// appear only when nonzero, and seconds always appear. Spaces inside each formatted part are
	/// removed, parts are joined by single spaces, and Trim drops the leading space when there are
	/// no hours.
	/// </summary>
	public static string MakeTimeSpanString(long timespan)
	{
		long hours = timespan / 60 / 60;
		long minutes = timespan % 3600 / 60;
		long seconds = timespan % 60;
		string text = string.Empty;
		if (hours > 0)
		{
			text += string.Format(Localization.Get("Text_Hours"), hours, Localization.Get("hours")).Replace(" ", string.Empty);
		}
		if (minutes > 0)
		{
			text += " ";
			text += string.Format(Localization.Get("Text_Minutes"), minutes, Localization.Get("minutes")).Replace(" ", string.Empty);
		}
		text += " ";
		text += string.Format(Localization.Get("Text_Seconds"), seconds, Localization.Get("seconds")).Replace(" ", string.Empty);
		return text.Trim();
	}

	public void OnUserInfo()
	{
		if (InfoPopup != null && rankInfo != null)
		{
			InfoPopup.Initialize(rankInfo.friendInfo.name, rankInfo.friendInfo.leaderInfo.FACE, rankInfo.friendInfo.level, rankInfo.friendInfo.nfguid, (rankInfo.friendInfo.guildInfo != null) ? rankInfo.friendInfo.guildInfo.name : null);
		}
	}
}
