/*
 * Runs the guild war records screen. It shows both guilds' names, emblems, attack counts and flag
 * totals, plus the offence or defence battle list for one day, from today back to six days ago.
 * Changing the day or the tab starts SetBattleRecords, which fetches the records and war
 * summaries, fills in missing summaries for today from the current war info, picks the empty-list
 * message, and then passes the data to SetWarInfos and the record list. Initialize forces the
 * first load.
 */
using System;
using System.Collections;
using Assets.script.Guild.GuildWar;
using UnityEngine;

public class GuildWarBattleRecordsScript : MonoBehaviour
{
	[Serializable]
	public class GuildWarInfoUI
	{
		public UITexture Emblem;
		public UILabel Name;
		public UILabel BattleCount;
		public UILabel TotalFlagCount;
	}
	public GuildWarBattleRecordList BattleRecordList;
	public UILabel NoRecord;

	public UIToggle OffenceToggle;
	public UIToggle DefenceToggle;

	public GuildWarInfoUI MyGuild;
	public GuildWarInfoUI OpponentGuild;

	public UILabel DateLabel;
	public GameObject PrevDateButton;
	public GameObject NextDateButton;

	/// <summary>
	/// Days back from today, kept between 0 and 6. 0 means today.
	/// </summary>
	int prevDate;

	public void Initialize()
	{
		gameObject.SetActive(true);

		var info = UserDataManager.Instance().userinfo;
		MyGuild.Name.text = info.guildName;
		var guildMarkInfo = GameDataTable.Instance().GetGuildMarkData(info.guildEmblem);
		if (guildMarkInfo != null)
		{
			string path = guildMarkInfo.EMBLEM_PATH;
			UtilFunctions.GetTextureLoader().RequestIcon(path);
			Texture tex = UtilFunctions.GetTextureLoader().GetIcon(path);
			if (tex != null)
				MyGuild.Emblem.mainTexture = tex;
		}

		// The load is forced so that it runs even though the stored day is already 0.
		SetPrevDate(0, true);
	}

	void SetPrevDate(int prevDate, bool bForce = false)
	{
		// Clamping means a press at either edge reloads nothing. For example, 7 becomes 6, which
		// equals the stored 6, so the method returns.
		if (prevDate < 0) prevDate = 0;
		else if (prevDate > 6) prevDate = 6;

		if (bForce == false)
		if (this.prevDate == prevDate) return;

		this.prevDate = prevDate;

		PrevDateButton.SetActive(true);
		NextDateButton.SetActive(true);

		// At 6 only the newer-day button shows. At 0 only the older-day button shows and the label
		// reads today. At 3 both buttons show and the label uses the day format with 3.
		if (prevDate == 6)
		{
			PrevDateButton.SetActive(false);
		}

		if (prevDate == 0)
		{
			NextDateButton.SetActive(false);
			DateLabel.text = Localization.Get("Text_Today");
		}
		else
		{
			DateLabel.text = Localization.Format("Text_PrevDateFormat", prevDate);
		}

		// If the offence tab is off, the defence handler runs, and it loads nothing unless its own
		// toggle is on.
		if (OffenceToggle.value)
			OnOffenceMenu(OffenceToggle);
		else
			OnDefenceMenu(DefenceToggle);
	}

	public void OnPrevDate()
	{
		// Moves one day further back.
		SetPrevDate(prevDate + 1);
	}

	public void OnNextDate()
	{
		// Moves one day closer to today.
		SetPrevDate(prevDate - 1);
	}

	public void OnOffenceMenu(UIToggle offence)
	{
		if (offence.value)
			StartCoroutine(SetBattleRecords(false));
	}

	public void OnDefenceMenu(UIToggle defence)
	{
		if (defence.value)
			StartCoroutine(SetBattleRecords(true));
	}

	private IEnumerator SetBattleRecords(bool isDefenceRecord)
	{
		// The template slot is hidden and the message is cleared before the fetch, so stale text
		// does not show while loading.
		BattleRecordList.BaseItem.SetActive(false);
		NoRecord.text = string.Empty;
		GameObject loading = UtilFunctions.GetLoadingProgress();


		GuildWarGuildDetailInfo currentOpponentGuildInfo = null;
		BattleRecordInfo[] records = null;
		GuildWarInfo[] warInfos = null;

		if (isDefenceRecord == true)
		{
			yield return StartCoroutine(UserDataManager.Instance().GetGuildWarDefenceBattleRecords(prevDate,
			(GuildWarGuildDetailInfo r1, BattleRecordInfo[] r2, GuildWarInfo[] r3) =>
			{
				currentOpponentGuildInfo = r1;
				records = r2;
				warInfos = r3;
			}));
		}
		else
		{
			yield return StartCoroutine(UserDataManager.Instance().GetGuildWarOffenceBattleRecords(prevDate,
			(GuildWarGuildDetailInfo r1, BattleRecordInfo[] r2, GuildWarInfo[] r3) =>
			{
				currentOpponentGuildInfo = r1;
				records = r2;
				warInfos = r3;
			}));
		}

		GuildWarInfo myGuildWarInfo = null;
		GuildWarInfo opponentGuildWarInfo = null;

		// Only for today, when the record call returns no war summaries, is the current war info
		// fetched. It supplies both summaries and the opponent's id, emblem and name.
		if (prevDate == 0 && (warInfos == null || warInfos.Length == 0))
		{
			WarInfo warInfo = null;
			yield return StartCoroutine(UserDataManager.Instance().GetGuildWarInfo((WarInfo response) => { warInfo = response; }));
			if (warInfo != null)
			{
				if (warInfo.opponentGuildInfo != null)
				{
					currentOpponentGuildInfo = new GuildWarGuildDetailInfo()
					{
						id = warInfo.opponentGuildInfo.id,
						emblem = warInfo.opponentGuildInfo.emblem,
						name = warInfo.opponentGuildInfo.name
					};
				}
				myGuildWarInfo = warInfo.myGuildWarInfo;
				opponentGuildWarInfo = warInfo.opponentGuildWarInfo;
			}
		}
		else if (warInfos != null)
		{
			// The summary carrying the player's guild id is ours. Any other summary is the
			// opponent's, and the last one wins if there are several.
			long userGuildId = UserDataManager.Instance().userinfo.guildId;

			for (int i = 0; i < warInfos.Length; i++)
			{
				var warInfo = warInfos[i];
				if (warInfo.guild_id == userGuildId)
					myGuildWarInfo = warInfo;
				else
					opponentGuildWarInfo = warInfo;
			}
		}

		loading.SendMessage("SetDestroy");

		// No opponent is assumed when our summary is missing, when its opponent id is 0, or when
		// it is the negative of our own guild id (for example, guild 42 with opponent -42).
		// SetWarInfos repeats this test.
		if (myGuildWarInfo == null || myGuildWarInfo.opponent_guild_id == 0 || myGuildWarInfo.opponent_guild_id == -myGuildWarInfo.guild_id)
		{
			OpponentGuild.Name.text = string.Empty;
			OpponentGuild.Emblem.mainTexture = null;
			if (records == null || records.Length == 0)
			{
				NoRecord.text = Localization.Get("Text_NoGuildWar");
			}
		}
		else if (records == null || records.Length == 0)
		{
			if (isDefenceRecord == true)
				NoRecord.text = Localization.Get("Text_GuildWar_NoDefenceRecord");
			else
				NoRecord.text = Localization.Get("Text_GuildWar_NoOffenceRecord");
		}
		else
		{
			NoRecord.text = string.Empty;
		}

		SetWarInfos(myGuildWarInfo, opponentGuildWarInfo, currentOpponentGuildInfo);
		// Null records are passed as an empty array, so the list hides all of its slots.
		BattleRecordList.Initialize(isDefenceRecord, records != null ? records : new BattleRecordInfo[0]);
	}

	void SetWarInfos(GuildWarInfo myGuildWarInfo, GuildWarInfo opponentGuildWarInfo, GuildWarGuildDetailInfo opponentGuildInfo)
	{
		if (myGuildWarInfo == null || myGuildWarInfo.opponent_guild_id == 0 || myGuildWarInfo.opponent_guild_id == -myGuildWarInfo.guild_id)
		{
			OpponentGuild.Name.text = string.Empty;
			OpponentGuild.Emblem.mainTexture = null;

			MyGuild.BattleCount.text = "-/-";
			MyGuild.TotalFlagCount.text = "0";
			OpponentGuild.BattleCount.text = "-/-";
			OpponentGuild.TotalFlagCount.text = "0";
		}
		else
		{
			if (myGuildWarInfo != null)
			{
				// Battle count is attacks over twice the member count: 17 attacks by 15 members
				// reads 17/30. The flag total is kept flags plus taken flags.
				MyGuild.BattleCount.text = string.Format("{0}/{1}", myGuildWarInfo.attack_cnt, myGuildWarInfo.members*2);
				MyGuild.TotalFlagCount.text = string.Format("{0}", myGuildWarInfo.keep_flags + myGuildWarInfo.take_flags);
			}
			else
			{
				MyGuild.BattleCount.text = "-/-";
				MyGuild.TotalFlagCount.text = "0";
			}

			if (opponentGuildWarInfo != null)
			{
				OpponentGuild.BattleCount.text = string.Format("{0}/{1}", opponentGuildWarInfo.attack_cnt, opponentGuildWarInfo.members*2);
				OpponentGuild.TotalFlagCount.text = string.Format("{0}", opponentGuildWarInfo.keep_flags + opponentGuildWarInfo.take_flags);
			}
			else
			{
				OpponentGuild.BattleCount.text = "-/-";
				OpponentGuild.TotalFlagCount.text = "0";
			}

			if (opponentGuildInfo == null)
			{
				// A war that has an opponent but no opponent details shows the disappeared-guild
				// text and no emblem.
				OpponentGuild.Name.text = Localization.Get("Text_DisappearedGuild");
				OpponentGuild.Emblem.mainTexture = null;
			}
			else
			{
				OpponentGuild.Name.text = opponentGuildInfo.name;
				CGuildMarkData guildMarkInfo = GameDataTable.Instance().GetGuildMarkData(opponentGuildInfo.emblem);
				if (guildMarkInfo != null)
				{
					string path = guildMarkInfo.EMBLEM_PATH;
					// The icon is requested and then read right away. If it is not loaded yet, the
					// emblem keeps whatever texture it already had.
					UtilFunctions.GetTextureLoader().RequestIcon(path);
					Texture tex = UtilFunctions.GetTextureLoader().GetIcon(path);
					if (tex != null)
						OpponentGuild.Emblem.mainTexture = tex;
				}
			}
		}
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}
}
