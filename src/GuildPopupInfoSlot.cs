/*
 * Represents one row of the guild popup lists. Each Initialize overload takes one kind of record
 * and writes into whichever labels, icons and reward slots the row prefab has assigned, mostly
 * skipping unassigned ones, so one component serves several row layouts. Emblem rows request a
 * texture by path from the shared texture loader. Update then keeps calling RewardTextureUpdate
 * until a texture arrives. The popup reads GuildID, EMBLEM and MARK_DATA back from a row when it
 * is clicked.
 */
using UnityEngine;

public class GuildPopupInfoSlot : MonoBehaviour {

	/// <summary>
	/// Set only by the GuildInfo overload; the popup's OnGuildInfo reads it.
	/// </summary>
	public long GuildID
	{
		get;
		set;
	}

	public UILabel CountLabel;

	/// <summary>
	/// Icon groups for the two attendance rewards; SetRewardIcon shows the icon whose GameObject
	/// name equals the reward type's enum name.
	/// </summary>
	public GameObject[] rewardIcon01;
	public UILabel rewardValue01;
	public GameObject[] rewardIcon02;
	public UILabel rewardValue02;

	/// <summary>
	/// Indexed 0 to 2 for ranks 1 to 3 whenever the array is assigned.
	/// </summary>
	public GameObject[] rankIcons;

	/// <summary>
	/// Filled position by position from the record's reward_0, reward_1 and reward_2 fields.
	/// </summary>
	public RewardSlot[] rewardSlots;

	public UILabel guildLevel;
	public UILabel guildName;
	public UILabel guildScore;
	public UITexture emblem;
	
	public GameObject selectedMark;

	/// <summary>
	/// The texture now on the emblem, or null while the loader has not delivered one.
	/// </summary>
	public UnityEngine.Texture EMBLEM
	{
		get
		{
			if(emblem.mainTexture != null)
				return emblem.mainTexture;
			else
				return null;
		}
	}

	public CGuildMarkData MARK_DATA
	{ 
		get;
		set;
	}

	/// <summary>
	/// Path of the requested emblem texture; RewardTextureUpdate uses it to fetch the texture once
	/// it is available.
	/// </summary>
	protected string emblemPath;

	/// <summary>
	/// The count text comes from a localization key built from checkCount; for example, 5 gives
	/// "Text_GuildAttendReward_PlayerCount_5". A reward type of NONE leaves that reward's icons and
	/// value as they are.
	/// </summary>
	public void Initialize(CGuildAttendReward attendReward)
	{
		if(attendReward == null)
			return;
			
		if(CountLabel != null)
			CountLabel.text = Localization.Get("Text_GuildAttendReward_PlayerCount_" + attendReward.checkCount);
		
		if(attendReward.rewardType01 != CSDataLibrary.REWARD_TYPE.NONE)
		{
			SetRewardIcon(attendReward.rewardType01, rewardIcon01);
			rewardValue01.text = attendReward.GiveValue01.ToString();
		}
		
		if(attendReward.rewardType02 != CSDataLibrary.REWARD_TYPE.NONE)
		{
			SetRewardIcon(attendReward.rewardType02, rewardIcon02);
			rewardValue02.text = attendReward.GiveValue02.ToString();
		}
	}
	
	/// <summary>
	/// Buff row: shows lv as the level and both buff values as percentages; for example,
	/// guildBuffValue01 of 5 shows "+ 5%".
	/// </summary>
	public void Initialize(int lv, CGuildContributionBuff contributionBuff)
	{
		if(contributionBuff == null)
			return;
		
		if(CountLabel != null)
			CountLabel.text = string.Format("Lv. {0}", lv);
		
		if(rewardValue01 != null)
			rewardValue01.text = "+ " + contributionBuff.guildBuffValue01 + "%";
			
		if(rewardValue02 != null)
			rewardValue02.text = "+ " + contributionBuff.guildBuffValue02 + "%";
	}

	/// <summary>
	/// A rank icon shows only when the minimum rank is 1, 2 or 3. In rank mode a minimum of 4 or
	/// more shows the localized min–max range. In percent mode the percent range is shown instead;
	/// for example, 10 and 20 are formatted into the percent text.
	/// </summary>
	public void Initialize(CGuildContributionRankReward contributionRankReward)
	{
		if(contributionRankReward == null)
			return;

		if(rankIcons != null)
		{
			rankIcons[0].gameObject.SetActive(contributionRankReward.guildContributionRankMin == 1);
			rankIcons[1].gameObject.SetActive(contributionRankReward.guildContributionRankMin == 2);
			rankIcons[2].gameObject.SetActive(contributionRankReward.guildContributionRankMin == 3);
		}
		
		if(CountLabel != null)
		{
			// In-rank rows for ranks 1 to 3 rely on the icon alone, so the label is hidden.
			if(contributionRankReward.IS_IN_RANK)
			{
				if(contributionRankReward.guildContributionRankMin >= 4)
				{
					CountLabel.gameObject.SetActive(true);
					CountLabel.text = string.Format(Localization.Get("Text_GuildContribution_Rank_Absolute"), contributionRankReward.guildContributionRankMin, contributionRankReward.guildContributionRankMax);
				}
				else
				{
					CountLabel.gameObject.SetActive(false);
				}
			}
			else
			{
				CountLabel.gameObject.SetActive(true);
				CountLabel.text = string.Format(Localization.Get("Text_GuildContribution_Rank_Percent"), contributionRankReward.guildContributionPercentMin, contributionRankReward.guildContributionPercentMax);
			}
		}
			
		if(rewardSlots != null)
		{
			// Gathers the three reward fields into parallel arrays, so slot i receives reward i's
			// type, first value and second value.
			CSDataLibrary.REWARD_TYPE[] rewardTypes = new CSDataLibrary.REWARD_TYPE[]{contributionRankReward.reward_0_type, contributionRankReward.reward_1_type, contributionRankReward.reward_2_type};
			string[] rewardValue0 = new string[]{contributionRankReward.reward_0_value_0, contributionRankReward.reward_1_value_0, contributionRankReward.reward_2_value_0};
			string[] rewardValue1 = new string[]{contributionRankReward.reward_0_value_1, contributionRankReward.reward_1_value_1, contributionRankReward.reward_2_value_1};
			for(int i = 0; i < rewardSlots.Length; i++)
			{
				rewardSlots[i].Initialize(rewardTypes[i], rewardValue0[i], rewardValue1[i], false);
			}
		}
	}

	/// <summary>
	/// Contribution reward row: the label formats the record's excess and under totals, and the
	/// reward slots are filled as in the rank reward row.
	/// </summary>
	public void Initialize(CGuildContributionReward contributionReward)
	{
		if(contributionReward == null)
			return;
		
		if(CountLabel != null)
		{
			CountLabel.gameObject.SetActive(true);
			CountLabel.text = string.Format(Localization.Get("Text_GuildPopup_ContributionValue"), contributionReward.totalConrtibutionExcess, contributionReward.totalConrtibutionUnder);
		}
			
		if(rewardSlots != null)
		{
			CSDataLibrary.REWARD_TYPE[] rewardTypes = new CSDataLibrary.REWARD_TYPE[]{contributionReward.reward_0_type, contributionReward.reward_1_type, contributionReward.reward_2_type};
			string[] rewardValue0 = new string[]{contributionReward.reward_0_value_0, contributionReward.reward_1_value_0, contributionReward.reward_2_value_0};
			string[] rewardValue1 = new string[]{contributionReward.reward_0_value_1, contributionReward.reward_1_value_1, contributionReward.reward_2_value_1};
			for(int i = 0; i < rewardSlots.Length; i++)
			{
				rewardSlots[i].Initialize(rewardTypes[i], rewardValue0[i], rewardValue1[i], false);
			}
		}
	}
	
	/// <summary>
	/// Ranking row: stores the guild id and uses the same rank icon rule as the reward rows. A rank
	/// of 4 or more is shown as text. The emblem's mark data is looked up from guildInfo.emblem and
	/// its path is requested from the texture loader.
	/// </summary>
	public void Initialize(GuildInfo guildInfo)
	{
		if (guildInfo == null)
			return;
			
		GuildID = guildInfo.id;
		
		if (rankIcons != null)
		{
			rankIcons[0].gameObject.SetActive(guildInfo.rank == 1);
			rankIcons[1].gameObject.SetActive(guildInfo.rank == 2);
			rankIcons[2].gameObject.SetActive(guildInfo.rank == 3);
		}
		
		if (CountLabel != null)
		{
			if(guildInfo.rank >= 4)
			{
				CountLabel.gameObject.SetActive(true);
				CountLabel.text = string.Format(Localization.Get("Text_GuildContribution_Ranking"), guildInfo.rank);
			}
			else
			{
				CountLabel.gameObject.SetActive(false);
			}
		}
			
		if (guildLevel != null)
			guildLevel.text = "Lv." + guildInfo.level;
			
		if (guildName != null)
			guildName.text = guildInfo.name;
			
		if (guildScore != null)
			guildScore.text = guildInfo.weekContributionTotal.ToString();
			
		LoadFaceIcons loadIconScript = UtilFunctions.GetTextureLoader();
		if (loadIconScript != null && emblem != null )
		{
			CGuildMarkData markData = GameDataTable.Instance().GetGuildMarkData(guildInfo.emblem);
			loadIconScript.RequestIcon(markData.EMBLEM_PATH);
			// Cleared because RewardTextureUpdate only fills an empty texture; calling it right
			// away picks up a texture the loader can already return.
			emblem.mainTexture = null;
			emblemPath = markData.EMBLEM_PATH;
			
			RewardTextureUpdate();
		}
	}

	/// <summary>
	/// Guild war reward row. In rank mode, equal min and max show a single rank (min 5 and max 5
	/// show rank 5), while different values show a range (4 to 10).
	/// </summary>
	public void Initialize(CGuildWarReward guildWarReward)
	{
		if(guildWarReward == null)
			return;

		if(rankIcons != null)
		{
			rankIcons[0].gameObject.SetActive(guildWarReward.GuildWarRankMin == 1);
			rankIcons[1].gameObject.SetActive(guildWarReward.GuildWarRankMin == 2);
			rankIcons[2].gameObject.SetActive(guildWarReward.GuildWarRankMin == 3);
		}
		
		if(CountLabel != null)
		{
			if(guildWarReward.IS_IN_RANK)
			{
				if(guildWarReward.GuildWarRankMin >= 4)
				{
					CountLabel.gameObject.SetActive(true);
					if(guildWarReward.GuildWarRankMin == guildWarReward.GuildWarRankMax)
					{
						CountLabel.text = string.Format(Localization.Get("Text_GuildContribution_Ranking"), guildWarReward.GuildWarRankMin);
					}
					else
					{
						CountLabel.text = string.Format(Localization.Get("Text_GuildContribution_Rank_Absolute"), guildWarReward.GuildWarRankMin, guildWarReward.GuildWarRankMax);
					}
				}
				else
				{
					CountLabel.gameObject.SetActive(false);
				}
			}
			else
			{
				CountLabel.gameObject.SetActive(true);
				CountLabel.text = string.Format(Localization.Get("Text_GuildContribution_Rank_Percent"), guildWarReward.GuildWarPercentMin, guildWarReward.GuildWarPercentMax);
			}
		}
			
		if(rewardSlots != null)
		{
			CSDataLibrary.REWARD_TYPE[] rewardTypes = new CSDataLibrary.REWARD_TYPE[]{guildWarReward.reward_0_type, guildWarReward.reward_1_type, guildWarReward.reward_2_type};
			string[] rewardValue0 = new string[]{guildWarReward.reward_0_value_0, guildWarReward.reward_1_value_0, guildWarReward.reward_2_value_0};
			string[] rewardValue1 = new string[]{guildWarReward.reward_0_value_1, guildWarReward.reward_1_value_1, guildWarReward.reward_2_value_1};
			for(int i = 0; i < rewardSlots.Length; i++)
			{
				rewardSlots[i].Initialize(rewardTypes[i], rewardValue0[i], rewardValue1[i], false);
			}
		}
	}
	
	/// <summary>
	/// Emblem picker row: stores the mark data for OnSelectEmblem, hides the selection marker and
	/// requests the emblem texture.
	/// </summary>
	public void Initialize(CGuildMarkData data)
	{
		MARK_DATA = data;
		
		LoadFaceIcons loadIconScript = UtilFunctions.GetTextureLoader();
		if (loadIconScript != null && emblem != null )
		{
			if(selectedMark != null)
				selectedMark.SetActive(false);
			
			loadIconScript.RequestIcon(data.EMBLEM_PATH);
			emblem.mainTexture = null;
			emblemPath = data.EMBLEM_PATH;
			
			RewardTextureUpdate();
		}
	}

	/// <summary>
	/// Runs every frame so a texture that finishes loading after Initialize still appears.
	/// </summary>
	protected void Update()
	{
		if(emblem == null)
			return;
				
		RewardTextureUpdate();
	}

	/// <summary>
	/// Asks the loader only while the texture is empty and a path is known. If the loader returns
	/// null, the texture stays empty and the next call tries again; once a texture is set, the
	/// lookups stop.
	/// </summary>
	protected void RewardTextureUpdate()
	{
		LoadFaceIcons loadIconScript = UtilFunctions.GetTextureLoader();
		
		if(emblem.mainTexture == null && !string.IsNullOrEmpty(emblemPath))
		{
			Texture tex = null;
			tex = loadIconScript.GetIcon(emblemPath);
			emblem.mainTexture = tex;
		}
	}
	
	/// <summary>
	/// Compares the enum name with each icon's GameObject name: the matching icon is shown, the
	/// others are hidden, and null entries are skipped.
	/// </summary>
	private void SetRewardIcon(CSDataLibrary.REWARD_TYPE rewardType, GameObject[] rewardIcons)
	{
		string tex = rewardType.ToString();
		
		foreach(GameObject icon in rewardIcons)
		{
			if(icon == null)
				continue;
			
			if(tex == icon.name)
			{
				icon.SetActive(true);
			}
			else
			{
				icon.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Called by the popup's OnSelectEmblem to mark or unmark this row.
	/// </summary>
	public void SetSelectedMarker(bool bActive)
	{
		selectedMark.SetActive(bActive);
	}
}
